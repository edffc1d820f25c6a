/*
 * Checks the Check and Require guards: on success they return the checked value without evaluating
 * their interpolated message, and on failure Check throws InvalidOperationException while Require
 * throws ArgumentNullException for null and ArgumentException otherwise.
 */
using System;
using Xunit;

namespace Google.Draroro.Utils.Tests
{
    public class CheckRequireTests
    {
        /// <summary>
        /// Counts Detail calls, which shows whether a guard formatted its message.
        /// </summary>
        private int _messagesBuilt;

        private string Detail()
        {
            _messagesBuilt++;
            return "detail";
        }

        [Fact]
        public void Passing_checks_return_the_value_and_build_no_message()
        {
            var obj = new object();

            Assert.Same(obj, Check.NotNull(obj, $"{Detail()}"));
            Assert.Equal("s", Check.NotEmpty("s", $"{Detail()}"));
            Check.True(true, $"{Detail()}");
            Assert.Same(obj, Require.NotNull(obj, $"{Detail()}"));
            Assert.Equal("s", Require.NotEmpty("s", $"{Detail()}"));
            Require.True(true, $"{Detail()}");
            Require.False(false, $"{Detail()}");

            // Zero means no passing guard ran Detail; the next test shows that a failing guard
            // does build the message, giving "detail 1".
            Assert.Equal(0, _messagesBuilt);
        }

        [Fact]
        public void Check_throws_InvalidOperationException_with_the_message()
        {
            Assert.Equal("detail 1", Assert.Throws<InvalidOperationException>(
                () => Check.NotNull<object>(null, $"{Detail()} {1}")).Message);
            Assert.Throws<InvalidOperationException>(() => Check.NotEmpty("", "empty"));
            Assert.Throws<InvalidOperationException>(() => Check.NotEmpty(null));
            Assert.Equal("false", Assert.Throws<InvalidOperationException>(() => Check.True(false, "false")).Message);
        }

        [Fact]
        public void Require_throws_argument_exceptions_with_the_message()
        {
            // StartsWith rather than Equal, since ArgumentNullException may append the parameter
            // name to its message.
            Assert.StartsWith("detail", Assert.Throws<ArgumentNullException>(
                () => Require.NotNull<object>(null, $"{Detail()}")).Message);
            Assert.Throws<ArgumentNullException>(() => Require.NotEmpty(null));
            var empty = Assert.Throws<ArgumentException>(() => Require.NotEmpty("", "empty"));
            // An empty string gets a plain ArgumentException, not the null subtype, with exactly
            // the given message.
            Assert.IsNotType<ArgumentNullException>(empty);
            Assert.Equal("empty", empty.Message);
            Assert.Equal("no", Assert.Throws<ArgumentException>(() => Require.True(false, "no")).Message);
            Assert.Equal("yes", Assert.Throws<ArgumentException>(() => Require.False(true, "yes")).Message);
        }
    }
}

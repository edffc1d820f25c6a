/*
 * Exercises small helpers one at a time: command-line argument quoting, byte-size formatting, type
 * and delegate naming, reference equality, spin waiting, and the tools data folder. It also covers
 * the cancellation and line-reading extensions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Google.Draroro.Utils.Timing;
using Xunit;

namespace Google.Draroro.Utils.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void ArgumentStringBuilder_quotes_and_escapes_only_where_needed()
        {
            var builder = new ArgumentStringBuilder();
            foreach (var argument in new[] { "plain", "", "two words", "say \"hi\"", @"dir\ x\", @"a\""b" })
            {
                builder.Append(argument);
            }

            // Arguments are joined by single spaces. A plain argument stays bare, an empty one
            // becomes a quoted pair, and a space forces quotes. Each quote gets a backslash, and
            // backslashes are doubled only before a quote or the closing quote, so dir\ x\ becomes
            // "dir\ x\\".
            Assert.Equal(@"plain """" ""two words"" ""say \""hi\"""" ""dir\ x\\"" ""a\\\""b""", builder.ToString());
            Assert.Throws<ArgumentNullException>(() => builder.Append(null));
        }

        /// <summary>
        /// 1023 bytes with no decimals is reported as 1 KB, not as bytes. Zero stays in bytes and a
        /// negative size keeps its sign.
        /// </summary>
        [Theory]
        [InlineData(0L, 1, "0.0 bytes")]
        [InlineData(1023L, 0, "1 KB")]
        [InlineData(1536L, 2, "1.50 KB")]
        [InlineData(-1536L, 1, "-1.5 KB")]
        public void ByteSizeFormatter_picks_the_unit(long value, int decimalPlaces, string expected)
        {
            Assert.Equal(expected, ByteSizeFormatter.SizeSuffix(value, decimalPlaces));
        }

        [Fact]
        public void ByteSizeFormatter_refuses_negative_decimal_places()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => ByteSizeFormatter.SizeSuffixUnsigned(1, -1));
        }

        [Fact]
        public void Namer_names_types_delegates_and_call_sites()
        {
            Assert.Equal("Int32", Namer.Name<int>());
            Assert.Equal("Dictionary<String,List<Int32>>", Namer.Name(typeof(Dictionary<string, List<int>>)));
            // A delegate over a named method is named after that method, even when no call site is
            // given.
            Assert.Equal("Namer_names_types_delegates_and_call_sites",
                Namer.Name(new Action(Namer_names_types_delegates_and_call_sites), null, null, 0));
            Func<int> lambda = () => 1;
            // A lambda with a call site is named by the file name without directory or extension,
            // then the member and the line. Without a call site it falls back to the delegate
            // type's name.
            Assert.Equal("Caller:Member:7", Namer.Name(lambda, "/src/Caller.cs", "Member", 7));
            Assert.Equal("Func<Int32>", Namer.Name(lambda, null, null, 0));
            // A missing member name yields no call-site name.
            Assert.Null(Namer.GetCallSiteName("/src/Caller.cs", null, 7));
        }

        [Fact]
        public void ReferenceEqualityComparer_compares_references()
        {
            IEqualityComparer<object> comparer = Google.Draroro.Utils.ReferenceEqualityComparer.Instance;
            // Built at run time, so it is a separate instance from the equal string made below.
            var text = new string('a', 3);

            Assert.True(comparer.Equals(text, text));
            Assert.False(comparer.Equals(text, new string('a', 3)));
        }

        [Fact]
        public void SpinUntil_calls_the_predicate_until_it_holds()
        {
            var count = 0;
            // The predicate gets the state by reference, so its increments persist. It runs until
            // it first returns true, which here is the third call.
            SpinWaitUtil.SpinUntil(ref count, (ref int value) => ++value == 3);

            Assert.Equal(3, count);
            Assert.Throws<ArgumentNullException>(() => SpinWaitUtil.SpinUntil<int>(ref count, null));
        }

        [Fact]
        public void AppDataPathTools_is_created_under_local_application_data()
        {
            var path = AppInfoShared.AppDataPathTools;

            // The returned path ends with a directory separator, and the folder exists once the
            // property has been read.
            Assert.EndsWith(Path.Combine("Google", "Play Games Tools") + Path.DirectorySeparatorChar, path);
            Assert.True(Directory.Exists(path));
        }

        [Fact]
        public async Task CancelAfterAsync_cancels_after_the_delay_and_ignores_a_disposed_source()
        {
            using var source = new CancellationTokenSource();
            await source.CancelAfterAsync(Clock.Instance, TimeSpan.FromMilliseconds(10));
            Assert.True(source.IsCancellationRequested);

            var disposed = new CancellationTokenSource();
            disposed.Dispose();
            // An already disposed source is left alone without an exception.
            await disposed.CancelAfterAsync(Clock.Instance, TimeSpan.Zero);
        }

        [Fact]
        public void A_linked_source_is_canceled_with_its_token_but_not_the_other_way()
        {
            using var parent = new CancellationTokenSource();
            using var linked = parent.Token.CreateLinkedCancellationTokenSource();
            using var other = parent.Token.CreateLinkedCancellationTokenSource();
            // Canceling a linked source does not flow back to the token it was made from.
            other.Cancel();
            Assert.False(parent.IsCancellationRequested);

            parent.Cancel();
            Assert.True(linked.IsCancellationRequested);
        }

        [Fact]
        public async Task ReadLineAsync_reads_a_line_and_stops_waiting_when_canceled()
        {
            using var reader = new StreamReader(new MemoryStream("first\nsecond"u8.ToArray()));
            using var source = new CancellationTokenSource();
            Assert.Equal("first", await StreamReaderExtensions.ReadLineAsync(reader, source.Token));
            Assert.Equal("second", await StreamReaderExtensions.ReadLineAsync(reader, CancellationToken.None));

            // Nothing has been written to this pipe yet, so the read below waits until the token
            // is canceled.
            using var server = new AnonymousPipeServerStream(PipeDirection.Out);
            using var silent = new StreamReader(new AnonymousPipeClientStream(PipeDirection.In,
                server.ClientSafePipeHandle));
            source.CancelAfter(50);
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => StreamReaderExtensions.ReadLineAsync(silent, source.Token));

            // The reader stays usable after the canceled read and returns the next line.
            server.Write("after\n"u8);
            Assert.Equal("after", await StreamReaderExtensions.ReadLineAsync(silent, CancellationToken.None));
        }
    }
}

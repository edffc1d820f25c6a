/*
 * Tests Logger against TestLog writers: the line header, the level filter, writer removal,
 * fragment joining, tagging by type, format handlers and PII hiding. Dispose removes this test's
 * writer and resets the static minimum level and debug flag, which all loggers share.
 */
using System;
using System.Threading;
using Google.Play.Games.Logging;
using Xunit;

namespace Google.Draroro.Utils.Tests
{
    public class LoggerTests : IDisposable
    {
        private readonly TestLog _log = new TestLog();
        private readonly Logger _logger = Logger.ForTag("Tag", new FixedClock());
        /// <summary>
        /// Lines carry the logging thread's managed id, at least two digits, and these tests log on
        /// the test thread.
        /// </summary>
        private readonly string _threadId = Thread.CurrentThread.ManagedThreadId.ToString("D2");

        public void Dispose()
        {
            _log.Dispose();
            Logger.MinimumOutputLevel = Severity.Info;
            LoggerFormatter.IsDebugConfig = false;
        }

        [Fact]
        public void Line_reaches_each_writer_with_its_header()
        {
            using var other = new TestLog();
            _logger.Warn($"value {42}");

            // The level is padded to five characters before the tag, hence the two spaces after
            // WARN, and a zero offset is written as +0.
            var expected = $"260102 03:04:05.678+0 {_threadId} WARN  Tag: value 42";
            Assert.Equal(new[] { expected }, _log.Lines);
            Assert.Equal(new[] { expected }, other.Lines);
        }

        [Fact]
        public void Offset_with_minutes_is_written_in_full()
        {
            // A nonzero offset is written in full as +hh:mm.
            var clock = new FixedClock { Now = new DateTimeOffset(2026, 1, 2, 3, 4, 5, 678, new TimeSpan(5, 30, 0)) };
            Logger.ForTag("Tag", clock).Error($"x");

            Assert.Equal($"260102 03:04:05.678+05:30 {_threadId} ERROR Tag: x", Assert.Single(_log.Lines));
        }

        [Fact]
        public void Messages_below_the_minimum_level_are_dropped()
        {
            // Debug is below the Info minimum, so this line is dropped; once the minimum is Fatal,
            // Error is dropped too.
            _logger.Debug($"hidden");
            Logger.MinimumOutputLevel = Severity.Debug;
            _logger.Debug($"shown");
            Logger.MinimumOutputLevel = Severity.Fatal;
            _logger.Error($"hidden");
            _logger.Fatal($"fatal");

            Assert.Collection(_log.Lines,
                line => Assert.EndsWith("DEBUG Tag: shown", line),
                line => Assert.EndsWith("FATAL Tag: fatal", line));
        }

        [Fact]
        public void A_removed_writer_gets_nothing()
        {
            // Disposing the TestLog removes it as a writer.
            _log.Dispose();
            _logger.Info($"x");

            Assert.Empty(_log.Lines);
        }

        [Fact]
        public void Fragments_are_joined_by_one_space()
        {
            // Each extra FormattableString is a fragment, joined to the one before it by one
            // space.
            _logger.Info($"one {1}", $"two", $"three");

            Assert.EndsWith("Tag: one 1 two three", Assert.Single(_log.Lines));
        }

        [Fact]
        public void ForEnclosingType_outside_a_static_initializer_throws()
        {
            Assert.Throws<InvalidOperationException>(() => Logger.ForEnclosingType());
        }

        [Fact]
        public void ForEnclosingType_in_a_static_initializer_is_tagged_with_the_type()
        {
            StaticallyLogged.Log.Info($"x");

            Assert.EndsWith("INFO  StaticallyLogged: x", Assert.Single(_log.Lines));
        }

        [Fact]
        public void Standard_handlers_format_exceptions_booleans_timestamps_and_time_spans()
        {
            var exception = new InvalidOperationException("bad");
            // A plain exception prints its type and message, and :full prints its ToString();
            // yes|no picks its first word for true and its second for false; longs print as plain
            // numbers, with ts too; a TimeSpan prints as 1500ms under a second and as 1d 02h past
            // a day, while the c format keeps the standard form.
            _logger.Info($"{exception} {exception:full} {true:yes|no} {false:yes|no} {0L:ts} {12L}",
                $"{TimeSpan.FromMilliseconds(1500)} {TimeSpan.FromHours(26)} {TimeSpan.FromMinutes(-1):c}");

            Assert.EndsWith(
                $"Tag: InvalidOperationException: bad {exception} yes no 0 12 1500ms 1d 02h -00:01:00",
                Assert.Single(_log.Lines));
        }

        [Fact]
        public void Exception_subtypes_use_the_exception_handler()
        {
            _logger.Info($"{new ArgumentNullException("p", "gone")}");

            Assert.EndsWith("Tag: ArgumentNullException: gone (Parameter 'p')", Assert.Single(_log.Lines));
        }

        [Fact]
        public void A_logger_handler_comes_before_a_global_one()
        {
            // The logger's own TimeSpan handler wins and gives 2 s, while a logger without one
            // gets the global handler's 2000ms.
            Logger.ForTag("Local", new FixedClock()).WithFormatHandler(new SecondsFormatter()).Info(
                $"{TimeSpan.FromSeconds(2)}");
            _logger.Info($"{TimeSpan.FromSeconds(2)}");

            Assert.Collection(_log.Lines,
                line => Assert.EndsWith("Local: 2 s", line),
                line => Assert.EndsWith("Tag: 2000ms", line));
        }

        [Fact]
        public void A_second_handler_for_a_type_or_one_for_an_interface_is_refused()
        {
            var handler = new SecondsFormatter();
            // Re-adding the same instance is accepted; a new TimeSpan handler, a global
            // TernaryLogFormatter and a handler for an interface type are all refused.
            _logger.WithFormatHandler(handler).WithFormatHandler(handler);

            Assert.Throws<ArgumentException>(() => _logger.WithFormatHandler(new SecondsFormatter()));
            Assert.Throws<ArgumentException>(() => Logger.AddGlobalFormatHandler(new TernaryLogFormatter()));
            Assert.Throws<ArgumentException>(() => _logger.WithFormatHandler(new InterfaceFormatter()));
        }

        [Fact]
        public void Pii_is_hidden_and_PIIR_is_shown_only_in_debug_config()
        {
            // Outside debug config, PII and PIIR both hide text as the first eight lowercase hex
            // digits of its SHA-256, so equal texts match and an empty text stays empty; F2 after
            // the slash turns 12.5 into 12.50 before hiding. In debug config only PIIR shows the
            // text.
            _logger.Info($"{"alice":PII} {"alice":PIIR} {"bob":PII} {"":PII} {12.5:PII/F2}");
            LoggerFormatter.IsDebugConfig = true;
            _logger.Info($"{"alice":PII} {"alice":PIIR} {12.5:PIIR/F2}");

            // Splitting on spaces works because the digests contain none; the empty input leaves
            // an empty entry.
            var hidden = _log.Lines[0].Split(": ")[1].Split(' ');
            Assert.Matches("^[0-9a-f]{8}$", hidden[0]);
            Assert.Equal(hidden[0], hidden[1]);
            Assert.NotEqual(hidden[0], hidden[2]);
            Assert.Equal("", hidden[3]);
            Assert.Equal(PiiObfuscator.Obfuscate("12.50"), hidden[4]);
            Assert.EndsWith($": {hidden[0]} alice 12.50", _log.Lines[1]);
        }

        private class SecondsFormatter : LogFormatHandler<TimeSpan>
        {
            protected override bool Format(TimeSpan value, string format, LogFormatHandlerOutput output)
            {
                // Two fragments, which join with a space into 2 s for two seconds.
                output.Log($"{value.TotalSeconds}", $"s");
                return true;
            }
        }

        private class InterfaceFormatter : LogFormatHandler<IDisposable>
        {
            protected override bool Format(IDisposable value, string format, LogFormatHandlerOutput output) => false;
        }
    }

    internal static class StaticallyLogged
    {
        /// <summary>
        /// Called from this static initializer, ForEnclosingType tags the logger StaticallyLogged.
        /// </summary>
        internal static readonly Logger Log = Logger.ForEnclosingType(new FixedClock());
    }
}

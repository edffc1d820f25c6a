/*
 * Captures logger output for tests. TestLog registers itself as a log writer when constructed and
 * keeps each formatted message until it is disposed. FixedClock supplies a time that a test can
 * set.
 */
using System;
using System.Collections.Generic;
using Google.Draroro.Utils.Timing;
using Google.Play.Games.Logging;
using Xunit;

// Logger's writers, format handlers and LoggerFormatter.IsDebugConfig are static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Google.Draroro.Utils.Tests
{
    /// <summary>
    /// Collects the lines that every logger writes while it is registered, with the standard format handlers.
    /// </summary>
    public sealed class TestLog : ILogWriter, IDisposable
    {
        private readonly List<string> _lines = new List<string>();

        public TestLog()
        {
            // Clearing first keeps handlers added by earlier tests from changing the format that
            // the assertions match.
            LogFormatHandlerState.ClearGlobalHandlers();
            Logger.AddStandardGlobalFormatHandlers();
            Logger.AddWriter(this);
        }

        public List<string> Lines
        {
            get
            {
                lock (_lines)
                {
                    // Returns a copy made under the lock, so a caller can enumerate it while other
                    // threads keep writing.
                    return new List<string>(_lines);
                }
            }
        }

        public void WriteMessage(ref MessageData message)
        {
            lock (_lines)
            {
                _lines.Add(message.FormattedMessage);
            }
        }

        public void Flush() { }

        /// <summary>
        /// Unregistering stops later tests from adding lines to this instance.
        /// </summary>
        public void Dispose() => Logger.RemoveWriter(this);
    }

    public sealed class FixedClock : IClock
    {
        public DateTimeOffset Now { get; set; } = new DateTimeOffset(2026, 1, 2, 3, 4, 5, 678, TimeSpan.Zero);
    }
}

/*
 * Writes the prefix of each log line into a LogBuilder: a timestamp from the injected clock, the
 * managed thread id, the severity name and the tag, separated by spaces and ending in ": ".
 */
using System.Threading;
using Google.Draroro.Utils;
using Google.Draroro.Utils.Timing;

namespace Google.Play.Games.Logging;

internal class LogHeaderFormatter
{
    private readonly IClock _clock;

    internal string Tag { get; }

    internal LogHeaderFormatter(string tag, IClock clock)
    {
        Tag = tag;
        _clock = clock;
    }

    internal void AppendHeader(LogBuilder formattedMessage, string severityName)
    {
        var now = _clock.Now;
        // Offset.Minutes is only the minutes part, so whole-hour offsets use the short form (+2)
        // and offsets such as +05:30 use the full form.
        var timestampFormat = now.Offset.Minutes == 0
            ? "yyMMdd HH:mm:ss.fffz"
            : "yyMMdd HH:mm:ss.fffzzz";
        formattedMessage.AppendLiteral(now.ToString(timestampFormat, Constants.LoggingCulture));
        formattedMessage.AppendLiteral(" ");
        formattedMessage.AppendLiteral(
            Thread.CurrentThread.ManagedThreadId.ToString("D2", Constants.LoggingCulture));
        formattedMessage.AppendLiteral(" ");
        formattedMessage.AppendLiteral(severityName);
        formattedMessage.AppendLiteral(" ");
        formattedMessage.AppendLiteral(Tag);
        formattedMessage.AppendLiteral(": ");
    }
}

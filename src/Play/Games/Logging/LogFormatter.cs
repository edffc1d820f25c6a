/*
 * Type-specific formatters that turn a value and an optional format string into log text, plus a
 * stack-only struct that assembles one log line. Each Format override writes through output.Log
 * and returns whether it handled the format. The ternary and timestamp formatters return false for
 * formats they don't recognize, while the time span and exception formatters accept every format.
 * MessageData builds its text on first access, header first and then fragments in order, and keeps
 * the result.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace Google.Play.Games.Logging;

public class TernaryLogFormatter : LogFormatHandler<bool>
{
    protected override bool Format(bool expression, string? format,
      LogFormatHandlerOutput output)
    {
        // The first pipe splits the format: "yes|no" logs "yes" for true and "no" for false. A
        // pipe at index 0 or no pipe returns false, and any later pipes stay in the false text.
        if (format?.IndexOf('|') is {} ternaryActionDelimiter && ternaryActionDelimiter > 0)
        {
            string action =
              expression ? format[..ternaryActionDelimiter]
              : format[(ternaryActionDelimiter + 1)..];
            output.Log($"{action}");
            return true;
        }
        return false;
    }
}

public class TimeSpanLogFormatter : LogFormatHandler<TimeSpan>
{
    protected override bool Format(TimeSpan timeSpan, string? format,
      LogFormatHandlerOutput output)
    {
        if (!string.IsNullOrEmpty(format))
        {
            output.Log($"{timeSpan.ToString(format)}");
            return true;
        }
        output.Log($"{Format(timeSpan)}");
        return true;
    }

    public static string Format(TimeSpan timeSpan)
    {
        var positive = timeSpan >= TimeSpan.Zero;
        var absoluteTimeSpan = positive ? timeSpan : timeSpan.Negate();
        // Spans under ten seconds are printed as milliseconds, and longer ones as
        // day/hour/minute/second components.
        string output = absoluteTimeSpan < _minTimeSpanForLargerFormat
          ? FormatSmallerValueToShortestString(absoluteTimeSpan.Ticks)
          : FormatLargerValueToShortestString(absoluteTimeSpan);
        if (positive)
        {
            return output;
        }
        // Multi-component output is parenthesized so the sign covers all of it, for example "-(1m
        // 05s)", while a single value gives "-12.34ms".
        return output.Contains(" ") ? $"-({output})" : $"-{output}";
    }

    private static string FormatSmallerValueToShortestString(long totalTicks)
    {
        // At 100 ms or more, or at zero, whole milliseconds are printed with truncation: 1,234,567
        // ticks gives "123ms".
        if (totalTicks >= 1000000 || totalTicks == 0)
        {
            return $"{totalTicks / TimeSpan.TicksPerMillisecond}ms";
        }

        // Precision narrows as the value grows. 5 ticks gives "0.0005ms". 123,456 ticks below 10
        // ms rounds down to 123,400, which gives "12.34ms".
        var (roundedTicks, format) = totalTicks switch
        {
            < 10 => (totalTicks, "0.####ms"), // show all digits
            < 100000 => (totalTicks / 10 * 10, "0.###ms"),
            _ => (totalTicks / 100 * 100, "0.##ms")
        };

        var ms = (double)roundedTicks / TimeSpan.TicksPerMillisecond;
        return ms.ToString(format, CultureInfo.InvariantCulture);
    }

    private static string FormatLargerValueToShortestString(TimeSpan absoluteTimeSpan)
    {
        // Each flag also requires all smaller components to be zero, so the code can stop once
        // nothing nonzero remains. Exactly 2 days and 3 hours gives "2d 03h".
        bool noMilliseconds = absoluteTimeSpan.Milliseconds == 0;
        bool noSeconds = noMilliseconds && absoluteTimeSpan.Seconds == 0;
        bool noMinutes = noSeconds && absoluteTimeSpan.Minutes == 0;
        bool noHours = noMinutes && absoluteTimeSpan.Hours == 0;

        var output = new StringBuilder();
        var anyComponentsAdded = false;

        AddNextComponent(output, absoluteTimeSpan.Days, 'd', ref anyComponentsAdded);

        if (noHours)
        {
            return output.ToString();
        }

        AddNextComponent(output, absoluteTimeSpan.Hours, 'h', ref anyComponentsAdded);

        if (noMinutes)
        {
            return output.ToString();
        }

        AddNextComponent(output, absoluteTimeSpan.Minutes, 'm', ref anyComponentsAdded);

        if (noSeconds)
        {
            return output.ToString();
        }

        if (noMilliseconds)
        {
            AddNextComponent(output, absoluteTimeSpan.Seconds, 's', ref anyComponentsAdded);
            return output.ToString();
        }

        // Seconds and milliseconds are written together, and FFF trims trailing zeros. 1 minute
        // 5.25 seconds gives "1m 05.25s", and 12.5 seconds alone gives "12.5s".
        output.Append(absoluteTimeSpan.ToString(
          anyComponentsAdded ? @"\ ss\.FFF\s" : @"s\.FFF\s", CultureInfo.InvariantCulture));
        return output.ToString();
    }

    private static void AddNextComponent(StringBuilder output, int component, char unit,
      ref bool anyComponentAdded)
    {
        // Don't include zero-value components that would appear before non-zero components.
        if (!anyComponentAdded && component == 0)
        {
            return;
        }

        if (anyComponentAdded)
        {
            output.Append(' ');
        }
        // Only the leading component is unpadded; later ones use two digits, so zeros between
        // nonzero components still appear, as in "1d 00h 05m".
        output.Append(component.ToString((anyComponentAdded ? "D2" : "D"), CultureInfo.InvariantCulture))
          .Append(unit);
        anyComponentAdded = true;
    }

    private static readonly TimeSpan _minTimeSpanForLargerFormat = TimeSpan.FromSeconds(10);
}

public class TimestampLogFormatter : LogFormatHandler<long>
{
    protected override bool Format(long timestampMs,
      string? format, LogFormatHandlerOutput output)
    {
        // The "ts" check ignores case. A zero timestamp logs "0" instead of being converted, and
        // other values are shown in the local time zone with its offset.
        if (format?.ToLowerInvariant() == "ts")
        {
            if (timestampMs == 0)
            {
                output.Log($"0");
            }
            else
            {
                var dateTime = DateTimeOffset.FromUnixTimeMilliseconds(timestampMs).ToLocalTime();
                output.Log($"{dateTime:yyMMdd HH:mm:ss.fffzzz}");
            }

            return true;
        }
        return false;
    }
}

public class ExceptionLogFormatter : LogFormatHandler<Exception>
{
    protected override bool Format(Exception exception, string? format,
      LogFormatHandlerOutput output)
    {
        // "full" adds the stack trace and the inner exceptions.
        var text = format == "full"
          ? exception.ToString()
          : $"{exception.GetType().Name}: {exception.Message}";
        output.Log($"{text}");
        return true;
    }
}

/// <summary>
/// A ref struct lives only on the stack, so a value can't be stored beyond the logging call that
/// creates it.
/// </summary>
public ref struct MessageData
{
    // Literal strings
    internal FormattableString MessageFragment1 { get; init; }
    internal FormattableString? MessageFragment2 { get; init; }
    internal FormattableString[]? MoreMessageFragments { get; init; }
    private string? _formattedMessage;

    public Severity Severity { get; internal init; }
    public readonly string Tag => LogHeaderFormatter.Tag;
    /// <summary>
    /// The first read builds the text and stores it, and later reads on the same variable reuse it.
    /// </summary>
    public string FormattedMessage => _formattedMessage ??= BuildMessage();
    internal string SeverityName { get; init; }
    internal LogHeaderFormatter LogHeaderFormatter { get; init; }
    internal LoggerFormatter LoggerFormatter { get; init; }

    private readonly string BuildMessage()
    {
        // The header goes in before any fragment, so it always leads the message. The optional
        // fragments follow in their declared order.
        var logBuilder = new LogBuilder(LoggerFormatter);
        LogHeaderFormatter.AppendHeader(logBuilder, SeverityName);

        logBuilder.AppendMessageFragment(MessageFragment1);
        if (MessageFragment2 != null)
        {
            logBuilder.AppendMessageFragment(MessageFragment2);
        }

        if (MoreMessageFragments is not null && MoreMessageFragments.Length > 0)
        {
            foreach (var messageFragment in MoreMessageFragments)
            {
                logBuilder.AppendMessageFragment(messageFragment);
            }
        }

        return logBuilder.ToString();
    }
}

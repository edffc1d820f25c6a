using System;
using System.Text.RegularExpressions;
using Google.Draroro.Utils;

namespace Google.Play.Games.Logging;

internal class LoggerFormatter : IFormatProvider, ICustomFormatter
{
    private readonly LogFormatHandlerState _formatHandlerState;

    private static readonly Regex _piiPattern =
        new Regex("^(?<PiiLevel>PIIR?)(/(?<InnerFormat>.*))?$",
            RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled |
            RegexOptions.CultureInvariant);
    
    internal static bool IsDebugConfig { get; set; } = false;
    
    internal LoggerFormatter(LogFormatHandlerState formatHandlerState)
    {
        _formatHandlerState = formatHandlerState;
    }

    object? IFormatProvider.GetFormat(Type? formatType)
    {
        return formatType == typeof(ICustomFormatter) ? this : null;
    }

    string ICustomFormatter.Format(string? format, object? arg, IFormatProvider? formatProvider)
    {
        var doPiiProtection = false;
        string? innerFormat;
        if (!string.IsNullOrEmpty(format))
        {
            var formatMatch = _piiPattern.Match(format);
            if (formatMatch is { Success: true })
            {
                if (IsDebugConfig)
                {
                    doPiiProtection = formatMatch.Groups["PiiLevel"].Value.ToUpper() == "PII";
                }
                else
                {
                    doPiiProtection = true;
                }

                var group = formatMatch.Groups["InnerFormat"];
                innerFormat = group.Success ? group.Value : null;
            }
            else
            {
                innerFormat = format;
            }
        }
        else
        {
            innerFormat = format;
        }
        var formattedString = InnerFormat(arg, innerFormat);
        return doPiiProtection 
            ? PiiObfuscator.Obfuscate(formattedString) 
            : formattedString;
    }

    private string InnerFormat(object? arg, string? innerFormat)
    {
        if (arg is null)
        {
            return "";
        }
        if (TryCustomFormat(arg, innerFormat) is {} customFormatResult)
        {
            return customFormatResult;
        }
        return arg is IFormattable formattableArg
            ? formattableArg.ToString(innerFormat, Constants.LoggingCulture)
            : arg.ToString() ?? "";
    }

    private string? TryCustomFormat(object? o, string? format)
    {
        var handler = _formatHandlerState.SearchForHandler(o);
        if (handler == null)
        {
            // No handler registered
            return null;
        }
        // The builder gets this formatter, so values nested in a handler's output follow the same
        // PII rules. A handler that returns false falls back to the default formatting in
        // InnerFormat.
        var output = new LogBuilder(this);
        var formatOutput = new LogFormatHandlerOutput(output);
        return handler.Format(o, format, formatOutput) ? output.ToString() : null;
    }
}

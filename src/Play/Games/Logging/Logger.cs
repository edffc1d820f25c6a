/*
 * Provides tagged loggers that turn severity calls into MessageData and hand it to a process-wide
 * set of writers. The writers, the minimum severity and the global format handlers are static and
 * shared by every Logger. Each instance owns its header formatter (tag and clock) and its own
 * format handler state for local handlers. A call below MinimumOutputLevel returns before anything
 * is built. Otherwise the unformatted fragments, severity and formatters go by reference to each
 * registered writer, which produces the output, so a message reaches only the writers registered
 * when it is sent.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using Google.Draroro.Utils;
using Google.Draroro.Utils.Timing;

namespace Google.Play.Games.Logging;

public class Logger
{
    private readonly LogHeaderFormatter _logHeaderFormatter;
    private readonly LogFormatHandlerState _logFormatHandlerState;
    private readonly LoggerFormatter _loggerFormatter;

    /// <summary>
    /// Names are padded to five characters ("INFO ", "WARN ") so the fields after the severity line
    /// up across levels.
    /// </summary>
    private const string DebugName = "DEBUG";
    private const string InfoName = "INFO ";
    private const string WarnName = "WARN ";
    private const string ErrorName = "ERROR";
    private const string FatalName = "FATAL";

    /// <summary>
    /// Process-wide: changing it affects every Logger at once, and messages whose severity compares
    /// below it are dropped in LogMessage.
    /// </summary>
    public static Severity MinimumOutputLevel { get; set; } = Severity.Info;

    public static void AddWriter(ILogWriter writer)
    {
        // The writer is the dictionary key, so adding the same instance twice keeps one entry and
        // it gets each message once.
        _writers.TryAdd(writer, 0);
    }

    public static void RemoveWriter(ILogWriter writer)
    {
        _writers.TryRemove(writer, out _);
    }

    /// <summary>
    /// Flushes each writer registered at the time of the call, one after another on the caller's
    /// thread.
    /// </summary>
    public static void Flush()
    {
        foreach (var writer in _writers.Keys)
        {
            writer.Flush();
        }
    }

    private Logger(string tag, IClock? clock)
    {
        // The tag must be non-empty; a null clock falls back to the shared Clock.Instance.
        _logHeaderFormatter = new LogHeaderFormatter(Require.NotEmpty(tag), clock ?? Clock.Instance);
        // Each Logger gets its own state, so handlers added with WithFormatHandler apply only to
        // this instance.
        _logFormatHandlerState = new LogFormatHandlerState();
        _loggerFormatter = new LoggerFormatter(_logFormatHandlerState);
    }

    public static Logger ForTag(string tag, IClock? clock = null)
    {
        return new Logger(tag, clock);
    }
    
    public static Logger For<T>(IClock? clock = null)
    {
        return new Logger(Namer.Name<T>(), clock);
    }

    public static Logger ForEnclosingType(IClock? clock = null)
    {
        // The tag is the name of the type whose static constructor called this; see
        // GetCallingType.
        return new Logger(Namer.Name(GetCallingType()), clock);
    }
    
    public static void AddGlobalFormatHandler(ILogFormatHandler handler)
    {
        LogFormatHandlerState.AddGlobalFormatHandler(handler);
    }
    
    /// <summary>
    /// Registers the four standard handlers globally, so every Logger uses them.
    /// </summary>
    public static void AddStandardGlobalFormatHandlers()
    {
        AddGlobalFormatHandler(new ExceptionLogFormatter());
        AddGlobalFormatHandler(new TernaryLogFormatter());
        AddGlobalFormatHandler(new TimestampLogFormatter());
        AddGlobalFormatHandler(new TimeSpanLogFormatter());
    }

    public Logger WithFormatHandler(ILogFormatHandler handler)
    {
        // Changes this logger and returns it, so the call can be chained after ForTag or For<T>.
        _logFormatHandlerState.AddLocalFormatHandler(handler);
        return this;
    }

    public void Debug(FormattableString message)
    {
        LogMessage(message, null, null, Severity.Debug, DebugName);
    }
    
    public void Debug(FormattableString messageFragment1, FormattableString messageFragment2)
    {
        LogMessage(messageFragment1, messageFragment2, null, Severity.Debug, DebugName);
    }
    
    public void Debug(FormattableString messageFragment, params FormattableString[] moreMessageFragments)
    {
        LogMessage(messageFragment, null, moreMessageFragments, Severity.Debug, DebugName);
    }
    
    public void Info(FormattableString message)
    {
        LogMessage(message, null, null, Severity.Info, InfoName);
    }
    
    public void Info(FormattableString messageFragment1, FormattableString messageFragment2)
    {
        LogMessage(messageFragment1, messageFragment2, null, Severity.Info, InfoName);
    }
    
    public void Info(FormattableString messageFragment, params FormattableString[] moreMessageFragments)
    {
        LogMessage(messageFragment, null, moreMessageFragments, Severity.Info, InfoName);
    }

    public void Warn(FormattableString message)
    {
        LogMessage(message, null, null, Severity.Warn, WarnName);
    }

    public void Warn(FormattableString messageFragment1, FormattableString messageFragment2)
    {
        LogMessage(messageFragment1, messageFragment2, null, Severity.Warn, WarnName);
    }

    public void Warn(FormattableString messageFragment,
        params FormattableString[] moreMessageFragments)
    {
        LogMessage(messageFragment, null, moreMessageFragments, Severity.Warn, WarnName);
    }

    public void Error(FormattableString message)
    {
        LogMessage(message, null, null, Severity.Error, ErrorName);
    }

    public void Error(FormattableString messageFragment1, FormattableString messageFragment2)
    {
        LogMessage(messageFragment1, messageFragment2, null, Severity.Error, ErrorName);
    }

    public void Error(FormattableString messageFragment,
        params FormattableString[] moreMessageFragments)
    {
        LogMessage(messageFragment, null, moreMessageFragments, Severity.Error, ErrorName);
    }

    public void Fatal(FormattableString message)
    {
        LogMessage(message, null, null, Severity.Fatal, FatalName);
    }

    public void Fatal(FormattableString messageFragment1, FormattableString messageFragment2)
    {
        LogMessage(messageFragment1, messageFragment2, null, Severity.Fatal, FatalName);
    }

    public void Fatal(FormattableString messageFragment, 
        params FormattableString[] moreMessageFragments)
    {
        LogMessage(messageFragment, null, moreMessageFragments, Severity.Fatal, FatalName);
    }

    private void LogMessage(FormattableString messageFragment1, 
        FormattableString? messageFragment2,
        FormattableString[]? moreMessageFragments,
        Severity severity, string severityName)
    {
        // Checked first, so filtered messages skip building MessageData and calling any writer.
        if (severity < MinimumOutputLevel)
        {
            return;
        }
        // Only the raw fragments and the formatters are stored; turning them into text is left to
        // each writer.
        var message = new MessageData
        {
            MessageFragment1 = messageFragment1, 
            MessageFragment2 = messageFragment2,
            MoreMessageFragments = moreMessageFragments,
            Severity = severity,
            SeverityName = severityName,
            LogHeaderFormatter = _logHeaderFormatter,
            LoggerFormatter = _loggerFormatter
        };
        // Keys returns a snapshot, so writers added or removed during the loop do not disturb it.
        foreach (var writer in _writers.Keys)
        {
            writer.WriteMessage(ref message);
        }
    }

    private static Type GetCallingType()
    {
        // ReSharper disable once InconsistentNaming
        var stackTrace = new StackTrace(false);  // We never need symbols (file/line)
        var frames = stackTrace.GetFrames() ?? [];
        // Frames run from innermost outward; Logger's own frames (GetCallingType,
        // ForEnclosingType) are skipped.
        foreach (var stackFrame in frames)
        {
            var method = stackFrame.GetMethod()!;
            var type = method.DeclaringType!;
            if (type == typeof(Logger))
            {
                continue;
            }
            // The first frame outside Logger must be a static constructor (.cctor); when called
            // from class Foo's static constructor, Foo is returned.
            Check.True(method.IsStatic && method.Name == ConstructorInfo.TypeConstructorName, 
                "Logger.ForEnclosingType can only be called from a static constructor");
            return type;
        }
        // Reached only if no frames were captured or every frame belongs to Logger.
        throw new ArgumentException("Unable to get enclosing type");
    }

    private static readonly ConcurrentDictionary<ILogWriter, byte> _writers = [];
}

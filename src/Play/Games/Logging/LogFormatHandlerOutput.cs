/*
 * Lets a format handler write output into a log message: each Log overload forwards its fragments,
 * in argument order, to the wrapped LogBuilder.
 */
using System;

namespace Google.Play.Games.Logging;

public ref struct LogFormatHandlerOutput
{
    private LogBuilder _builder;
    
    internal LogFormatHandlerOutput(LogBuilder builder)
    {
        _builder = builder;
    }

    public void Log(FormattableString output)
    {
        LogFormat(output, null, null);
    }

    public void Log(FormattableString output1, FormattableString output2)
    {
        LogFormat(output1, output2, null);
    }

    public void Log(FormattableString output, params FormattableString[] moreOutputs)
    {
        LogFormat(output, null, moreOutputs);
    }

    /// <summary>
    /// All overloads end here; a null second fragment or an empty extra array adds nothing more, so
    /// Log(a) and Log(a, []) give the same result.
    /// </summary>
    private void LogFormat(FormattableString output1, 
        FormattableString? output2,
        FormattableString[]? moreOutputs)
    {
        _builder.AppendMessageFragment(output1);
        if (output2 != null)
        {
            _builder.AppendMessageFragment(output2);
        }

        if (moreOutputs is { Length: > 0 })
        {
            foreach (var output in moreOutputs)
            {
                _builder.AppendMessageFragment(output);
            }
        }
    }
}

using System;
using System.Text;

namespace Google.Play.Games.Logging;

/// <summary>
/// Builds the text of a log message: its literals as they are, and its fragments formatted through the
/// <see cref="LoggerFormatter"/>, consecutive fragments joined by one space.
/// </summary>
internal class LogBuilder
{
    private readonly StringBuilder _text = new();
    private readonly LoggerFormatter _loggerFormatter;
    private bool _endsWithFragment;

    internal LogBuilder(LoggerFormatter loggerFormatter)
    {
        _loggerFormatter = loggerFormatter;
    }

    internal void AppendLiteral(string literal)
    {
        _text.Append(literal);
        _endsWithFragment = false;
    }

    internal void AppendMessageFragment(FormattableString fragment)
    {
        if (_endsWithFragment)
        {
            _text.Append(' ');
        }

        _text.Append(fragment.ToString(_loggerFormatter));
        _endsWithFragment = true;
    }

    public override string ToString() => _text.ToString();
}

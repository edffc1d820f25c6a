/*
 * Joins separate arguments into one command-line string, quoting and escaping each one so that the
 * usual Windows command-line parsing splits it back into the same arguments.
 */
using System;
using System.Linq;
using System.Text;
using Google.Play.Games.Logging;

namespace Google.Draroro.Utils
{
    public class ArgumentStringBuilder
    {
        private readonly StringBuilder _stringBuilder = new StringBuilder();

        public void Append(string argument)
        {
            argument = Require.NotNull(argument);
            if (_stringBuilder.Length > 0)
            {
                _stringBuilder.Append(' ');
            }

            if (argument.Length == 0)
            {
                // An empty argument has to be written as two quotes, or it would vanish when
                // parsed.
                _stringBuilder.Append("\"\"");
            }
            else if (argument.All(character => character != ' ' && character != '"'))
            {
                _stringBuilder.Append(argument);
            }
            else
            {
                _stringBuilder.Append('\"');
                // Splitting on quotes and joining with \" escapes each inner quote; backslashes
                // that end a segment are doubled so they stay literal before that quote or the
                // closing one, e.g. my dir\ becomes "my dir\\".
                var segments = argument
                    .Split('\"')
                    .Select(segment =>
                    {
                        var count = segment
                            .Reverse()
                            .TakeWhile(character => character == '\\')
                            .Count();
                        var stringBuilder = new StringBuilder();
                        stringBuilder.Append(segment.Substring(0, segment.Length - count));
                        stringBuilder.Append('\\', count * 2);
                        return stringBuilder.ToString();
                    });
                var escapedSegments = string.Join("\\\"", segments);
                _stringBuilder.Append(escapedSegments);
                _stringBuilder.Append('\"');
            }
        }

        public override string ToString() => _stringBuilder.ToString();
    }
}

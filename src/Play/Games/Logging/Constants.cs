using System.Globalization;

namespace Google.Play.Games.Logging;

internal static class Constants
{
    /// The culture in which log messages are formatted.
    internal static readonly CultureInfo LoggingCulture = CultureInfo.InvariantCulture;
}

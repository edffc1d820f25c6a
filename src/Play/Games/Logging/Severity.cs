namespace Google.Play.Games.Logging;

/// <summary>
/// The level of a log message, from the least to the most severe.
/// </summary>
public enum Severity
{
    Debug,
    Info,
    Warn,
    Error,
    Fatal,
}

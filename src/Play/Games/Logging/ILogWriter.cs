namespace Google.Play.Games.Logging;

/// <summary>
/// Writes the messages of every <see cref="Logger"/>; callers hand theirs in with <see cref="Logger.AddWriter"/>.
/// </summary>
public interface ILogWriter
{
    /// <summary>
    /// Called once for each message that reaches this writer; FormattedMessage holds the whole
    /// line.
    /// </summary>
    void WriteMessage(ref MessageData message);

    void Flush();
}

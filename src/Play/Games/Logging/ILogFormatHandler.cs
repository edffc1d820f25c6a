using System;

namespace Google.Play.Games.Logging;

/// <summary>
/// Formats the logged values of one type.
/// </summary>
public interface ILogFormatHandler
{
    Type Type { get; }

    /// <returns><c>false</c> if the value is not this handler's to format, so it is formatted the usual way.</returns>
    bool Format(object value, string? format, LogFormatHandlerOutput output);
}

/// <summary>
/// An <see cref="ILogFormatHandler"/> for the values of type <typeparamref name="T"/>.
/// </summary>
public abstract class LogFormatHandler<T> : ILogFormatHandler
{
    public Type Type => typeof(T);

    bool ILogFormatHandler.Format(object value, string? format, LogFormatHandlerOutput output) =>
        Format((T)value, format, output);

    protected abstract bool Format(T value, string? format, LogFormatHandlerOutput output);
}

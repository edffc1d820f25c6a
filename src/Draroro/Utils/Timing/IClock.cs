using System;

namespace Google.Draroro.Utils.Timing
{
    /// <summary>
    /// A source of the current time.
    /// </summary>
    public interface IClock
    {
        DateTimeOffset Now { get; }
    }
}

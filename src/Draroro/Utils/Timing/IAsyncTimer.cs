namespace Google.Draroro.Utils.Timing
{
    /// <summary>
    /// The timer that waits out debounce times.
    /// </summary>
    public interface IAsyncTimer : IDelayerLite
    {
    }
}

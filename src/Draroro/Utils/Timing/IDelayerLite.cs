using System;
using System.Threading;
using System.Threading.Tasks;

namespace Google.Draroro.Utils.Timing
{
    /// <summary>
    /// Waits for a span of time.
    /// </summary>
    public interface IDelayerLite
    {
        Task Delay(TimeSpan delay, CancellationToken cancellationToken);
    }
}

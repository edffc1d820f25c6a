using System;
using System.Threading;
using System.Threading.Tasks;

namespace Google.Draroro.Utils.Timing
{
    /// <summary>
    /// The system clock, which waits with <see cref="Task.Delay(TimeSpan, CancellationToken)"/>.
    /// </summary>
    public class Clock : IClock, IAsyncTimer
    {
        public static Clock Instance { get; } = new Clock();

        private Clock() { }

        public DateTimeOffset Now => DateTimeOffset.Now;

        public Task Delay(TimeSpan delay, CancellationToken cancellationToken) => Task.Delay(delay, cancellationToken);
    }
}

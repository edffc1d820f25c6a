/*
 * Cancels a source after a delay measured by the given delayer, passing the source's own token to
 * the delay so that an earlier cancellation can end the wait.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Google.Draroro.Utils.Timing;

namespace Google.Draroro.Utils
{
    public static class CancellationTokenSourceExtensions
    {
        [SuppressMessage("Usage", "CC0004:Catch block cannot be empty",
            Justification = "Exceptions are deliberately ignored.")]
        public static async Task CancelAfterAsync(this CancellationTokenSource cancellationTokenSource,
            IDelayerLite delayerLite, TimeSpan timeSpan)
        {
            // Cancellation during the wait, or a source that is already disposed, is swallowed, so
            // the returned task completes quietly instead of faulting.
            try
            {
                await delayerLite.Delay(timeSpan, cancellationTokenSource.Token).ConfigureAwait(false);
                cancellationTokenSource.Cancel();
            }
            catch (Exception ex) when (ex is OperationCanceledException || ex is ObjectDisposedException)
            {
                // Ignored.
            }
        }
    }
}

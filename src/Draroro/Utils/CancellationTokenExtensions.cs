/*
 * Makes a source linked to the given token: it cancels when that token does and can also be
 * cancelled separately.
 */
using System.Threading;

namespace Google.Draroro.Utils
{
    public static class CancellationTokenExtensions
    {
        public static CancellationTokenSource CreateLinkedCancellationTokenSource(
            this CancellationToken cancellationToken)
        {
            return CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, CancellationToken.None);
        }
    }
}

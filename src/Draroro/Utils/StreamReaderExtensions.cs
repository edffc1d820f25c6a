using JetBrains.Annotations;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Google.Draroro.Utils
{
    /// <summary>
    /// Extension methods for <see cref="StreamReader"/>.
    /// </summary>
    [PublicAPI]
    public static class StreamReaderExtensions
    {
        /// <summary>
        /// Asynchronously reads a line of characters from this stream reader.
        /// </summary>
        /// <param name="streamReader">The stream reader.</param>
        /// <param name="cancellationToken">
        ///     The token to monitor for cancellation requests.
        /// </param>
        /// <remarks>
        ///     This method will cause the operating system
        ///     to cancel blocking I/O requests so you should expect
        ///     <see cref="IOException" /> to occasionally be thown when
        ///     the token is canceled.
        /// </remarks>
        /// <returns>
        ///     A task that represents the asynchronous read operation.
        ///     The value of <see cref="Task{T}.Result" /> contains the next line from the stream reader,
        ///     or is <c>null</c> if all the characters have been read.
        /// </returns>
        /// <exception cref="IOException">
        ///     An I/O error occurs, such as the stream reader having been disposed.
        ///     If <see cref="CancellationToken.ThrowIfCancellationRequested()" /> subsequently
        ///     returns without throwing, then the operation canceled successfully.
        /// </exception>
        /// <exception cref="OutOfMemoryException">The buffer is too large.</exception>
        /// <exception cref="ObjectDisposedException">The stream reader has been disposed.</exception>
        /// <exception cref="InvalidOperationException">
        ///     The reader is currently in use by a pending asynchronous read operation.
        /// </exception>
        public static Task<string> ReadLineAsync(this StreamReader streamReader,
            CancellationToken cancellationToken) =>
            cancellationToken.CanBeCanceled
                ? ReadLineInternalAsync(streamReader, cancellationToken)
                : streamReader.ReadLineAsync();

        /// <summary>
        /// Only reached for tokens that can be canceled. Other tokens skip this await and try/catch
        /// entirely.
        /// </summary>
        private static async Task<string> ReadLineInternalAsync(StreamReader streamReader,
            CancellationToken cancellationToken)
        {
            try
            {
                // ConfigureAwait(false) keeps the continuation off the caller's synchronization
                // context.
                return await streamReader.ReadLineAsync(cancellationToken).ConfigureAwait(false);
            }
            catch
            {
                // Any failure while the token is canceled surfaces as OperationCanceledException,
                // so callers see cancellation rather than an IOException from the aborted read.
                cancellationToken.ThrowIfCancellationRequested();
                // The token was not canceled, so the original exception is rethrown with its stack
                // trace intact.
                throw;
            }
        }
    }
}

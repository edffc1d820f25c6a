using System;
using System.Threading;
using System.Threading.Tasks;

namespace Google.Draroro.Utils.Observables
{
    /// <summary>
    /// Extension methods for <see cref="IAsyncObservable{T}"/>
    /// </summary>
    public static class AsyncObservableExtensions
    {
        /// <summary>
        /// Waits until <see cref="IStateUpdates{T}.CurrentState"/> satisfies the given predicate,
        /// or until the cancellationToken is cancelled. Always checks the
        /// <see cref="IStateUpdates{T}.CurrentState"/> property right when the method is invoked.
        /// You can cancel the task by specifying a cancellation token in the call.
        /// </summary>
        /// <param name="stateObservable">The observable object</param>
        /// <param name="cancellationToken">Cancellation token associated w/ this particular use of the feature.</param>
        /// <param name="predicate">The predicate to test on each new state</param>
        /// <returns>Awaitable until the state is satisfied or cancellationToken expires</returns>
        /// <exception cref="OperationCanceledException"></exception>
        public static async Task WaitUntil<T>(
            this IAsyncObservable<T> stateObservable,
            Predicate<T> predicate,
            CancellationToken cancellationToken)
        {
            await foreach (T state in stateObservable
                .AllChangesAsync(cancellationToken).ConfigureAwait(false))
            {
                if (predicate(state))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Waits until the given predicate is true or task times out or the given cancellation token
        /// fires, whichever comes first. If the state is already satisfying, returns immediately.
        /// Return the evaluation of the predicate if the wait was successful.
        /// Accepts timeout in milliseconds
        /// </summary>
        public static Task<bool> WaitUntil<T>(
            this IAsyncObservable<T> stateObservable,
            Predicate<T> predicate,
            double timeoutMs,
            CancellationToken cancellationToken = default)
        {
            var timeout = TimeSpan.FromMilliseconds(timeoutMs);
            return WaitUntil(stateObservable, predicate, timeout, cancellationToken);
        }

        /// <summary>
        /// Waits until the given predicate is true or task times out or the given cancellation token
        /// fires, whichever comes first. If the state is already satisfying, returns immediately.
        /// Return the evaluation of the predicate if the wait was successful.
        /// Accepts a <see cref="TimeSpan"/> for the timeout argument.
        /// </summary>
        public static async Task<bool> WaitUntil<T>(
            this IAsyncObservable<T> stateObservable,
            Predicate<T> predicate,
            TimeSpan timeout,
            CancellationToken cancellationToken = default)
        {
            try
            {
                using var cancellationTokenSource =
                    cancellationToken.CreateLinkedCancellationTokenSource();
                cancellationTokenSource.CancelAfter(timeout);
                await WaitUntil(stateObservable, predicate, cancellationTokenSource.Token).ConfigureAwait(false);
                return true;
            }
            catch (OperationCanceledException)
            {
                cancellationToken.ThrowIfCancellationRequested();
                return false;
            }
        }

        /// <summary>
        /// Asynchronously gets the observable's current state, which is the most
        /// recent state that has been published to any <see cref="AsyncObservable{T}"/> subscription.
        /// </summary>
        /// <remarks>
        /// This method will return immediately if the observable has already published an initial value.
        /// If the observable instance hasn't started publishing yet, this method will return
        /// once the observable starts publishing.
        /// </remarks>
        /// <param name="observable">The observable to get the current state of</param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the operation.
        /// </param>
        /// <typeparam name="T">The type of state published by the observable</typeparam>
        /// <exception cref="OperationCanceledException">
        /// If the <paramref name="cancellationToken"/> is cancelled.
        /// </exception>
        public static async Task<T> GetCurrentStateAsync<T>(
            this IAsyncObservable<T> observable,
            CancellationToken cancellationToken = default)
        {
            await foreach (T currentState in observable.AllChangesAsync(
                cancellationToken: cancellationToken))
            {
                return currentState;
            }

            // This shouldn't ever happen unless allChangesAsync() starts throwing when it completes by default.
            throw new InvalidOperationException(
                $"Enumerable from {nameof(StandardSubscriptionMethods.AllChangesAsync)} unexpectedly completed.");
        }
    }
}

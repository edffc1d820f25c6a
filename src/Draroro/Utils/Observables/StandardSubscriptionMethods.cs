using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Google.Draroro.Utils.Timing;

namespace Google.Draroro.Utils.Observables {
    public static class StandardSubscriptionMethods {
        public static readonly TimeSpan DefaultDebounceTime = TimeSpan.FromMilliseconds(50);
        /// <summary>
        /// Creates a subscription that receives every state change of this observable
        /// </summary>
        /// <param name="observable">The observable whose changes we're capturing</param>
        /// <param name="cancellationToken">Optional token to cancel the subscription</param>
        /// <param name="callerFilePath"><em>[Automatically Provided]</em></param>
        /// <param name="callerMemberName"><em>[Automatically Provided]</em></param>
        /// <param name="callerLineNumber"><em>[Automatically Provided]</em></param>
        /// <typeparam name="T">The type of the state observable state.</typeparam>
        /// <returns>Asynchronously enumerable subscription that receives all changes.</returns>
        public static AsyncStateChangeEnumerable<T> AllChangesAsync<T>(
            this IAsyncObservable<T> observable,
            CancellationToken cancellationToken = default,
            Lock.CallerInfo originalCallerInfo = default,
            [CallerFilePath]string callerFilePath = null, [CallerMemberName]string callerMemberName = null,
            [CallerLineNumber]int callerLineNumber = 0) {
            return new AllChangesSubscription<T, T>(observable, WholeStateFilter<T>.Instance,
                    originalCallerInfo.Under(callerFilePath, callerMemberName, callerLineNumber))
                .PrepareForEnumeration(cancellationToken);
        }

        /// <summary>
        /// Subscribes to changes of a projection of this observable – only the projected value is captured in
        /// the changes pushed by this subscription.
        /// </summary>
        /// <param name="observable">The observable whose state changes we're projecting.</param>
        /// <param name="selector">The projection the function that transforms the full state into the projected value.
        /// This could be a member variable, or an LINQ-captured property.</param>
        /// <param name="cancellationToken">Optional token used to cancel the subscription, defaults
        /// to production of an ever-open subscription.</param>
        /// <param name="changeDetector">Optional change detector, default is to send the first value and all values that are
        /// not equal to the previous ones.</param>
        /// <param name="callerFilePath"><em>[Automatically Provided]</em></param>
        /// <param name="callerMemberName"><em>[Automatically Provided]</em></param>
        /// <param name="callerLineNumber"><em>[Automatically Provided]</em></param>
        /// <typeparam name="T">The original state type.</typeparam>
        /// <typeparam name="TValue">The type of the projected value.</typeparam>
        /// <returns>Asynchronously enumerable subscription that receives all changes of the projection.</returns>
        public static AsyncStateChangeEnumerable<TValue> AllChangesOfAsync<T, TValue>(
            this IAsyncObservable<T> observable,
            Func<T, TValue> selector,
            CancellationToken cancellationToken = default,
            ChangeDetector<TValue> changeDetector = null,
            Lock.CallerInfo originalCallerInfo = default,
            [CallerFilePath]string callerFilePath = null, [CallerMemberName]string callerMemberName = null,
            [CallerLineNumber]int callerLineNumber = 0) {
            return new AllChangesSubscription<T, TValue>(observable,
                    new SelectedValueFilter<T, TValue>(selector,
                        changeDetector),
                    originalCallerInfo.Under(callerFilePath, callerMemberName, callerLineNumber))
                .PrepareForEnumeration(cancellationToken);
        }

        /// <summary>
        /// Creates a subscription that receives the latest state changes of this observable
        /// </summary>
        /// <param name="observable">The observable whose changes we're capturing</param>
        /// <param name="cancellationToken">Optional token to cancel the subscription</param>
        /// <param name="debounceTime">Optional source change debounce time, default is 50 ms, pass 0 to disable</param>
        /// <param name="asyncTimer">Optional async timer, used for debouncing if debounceTime is non-zero.</param>
        /// <param name="callerFilePath"><em>[Automatically Provided]</em></param>
        /// <param name="callerMemberName"><em>[Automatically Provided]</em></param>
        /// <param name="callerLineNumber"><em>[Automatically Provided]</em></param>
        /// <typeparam name="T">The type of the state observable state.</typeparam>
        /// <returns>Asynchronously enumerable subscription that receives the latest changes.</returns>
        public static AsyncStateChangeEnumerable<T> LatestChangesAsync<T>(
            this IAsyncObservable<T> observable,
            CancellationToken cancellationToken = default,
            TimeSpan? debounceTime = default,
            IAsyncTimer asyncTimer = null,
            Lock.CallerInfo originalCallerInfo = default,
            [CallerFilePath]string callerFilePath = null, [CallerMemberName]string callerMemberName = null,
            [CallerLineNumber]int callerLineNumber = 0) {
            return new LatestChangesSubscription<T, T>(observable, WholeStateFilter<T>.Instance,
                    originalCallerInfo.Under(callerFilePath, callerMemberName, callerLineNumber),
                    debounceTime ?? DefaultDebounceTime, asyncTimer)
                .PrepareForEnumeration(cancellationToken);
        }

        /// <summary>
        /// Subscribes to changes of a projection of this observable – only the projected value is captured in the state
        /// deliverable by the subscription.
        /// </summary>
        /// <param name="observable">The observable whose state changes we're projecting.</param>
        /// <param name="selector">
        /// The projection the function that transforms the full state into the projected value.
        /// This could be a member variable, or a linq-captured property.
        /// </param>
        /// <param name="cancellationToken">
        /// Optional token used to cancel the subscription, defaults
        /// to production of an ever-open subscription.
        /// </param>
        /// <param name="changeDetector">Optional change detector, default is to send the first value and all values that are
        /// not equal to the previous ones.</param>
        /// <param name="debounceTime">Optional source change debounce time, default is 50 ms, pass 0 to disable</param>
        /// <param name="asyncTimer">Optional async timer, used for debouncing if debounceTime is non-zero.</param>
        /// <param name="callerFilePath"><em>[Automatically Provided]</em></param>
        /// <param name="callerMemberName"><em>[Automatically Provided]</em></param>
        /// <param name="callerLineNumber"><em>[Automatically Provided]</em></param>
        /// <typeparam name="T">The original state type.</typeparam>
        /// <typeparam name="TValue">The type of the projected value.</typeparam>
        /// <returns>Asynchronously enumerable subscription that receives all changes of the projection.</returns>
        public static AsyncStateChangeEnumerable<TValue> LatestChangesOfAsync<T, TValue>(
            this IAsyncObservable<T> observable,
            Func<T, TValue> selector,
            CancellationToken cancellationToken = default,
            ChangeDetector<TValue> changeDetector = null,
            TimeSpan? debounceTime = default,
            IAsyncTimer asyncTimer = null,
            Lock.CallerInfo originalCallerInfo = default,
            [CallerFilePath]string callerFilePath = null, [CallerMemberName]string callerMemberName = null,
            [CallerLineNumber]int callerLineNumber = 0) {
            return new LatestChangesSubscription<T, TValue>(observable,
                    new SelectedValueFilter<T, TValue>(selector,
                        changeDetector),
                    originalCallerInfo.Under(callerFilePath, callerMemberName, callerLineNumber),
                    debounceTime ?? DefaultDebounceTime, asyncTimer)
                .PrepareForEnumeration(cancellationToken);
        }
    }
}

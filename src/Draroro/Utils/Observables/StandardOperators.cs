using System;
using System.Runtime.CompilerServices;

namespace Google.Draroro.Utils.Observables {
    public static class StandardOperators {
        /// <summary>
        /// Maps an observable into one whose state is computed from the state of the original observable.
        /// </summary>
        /// <param name="observable">The observable to map to the one with the state.</param>
        /// <param name="mapFunc">The function that computes the new state from the original one.</param>
        /// <param name="skipEquals">Whether to skip notifying the observers when the computed value is equal to the
        /// previously seen one. This is useful for when the observer needs to handle
        /// new values more expensively.</param>
        /// <param name="callerFilePath"><em>[Automatically Provided]</em></param>
        /// <param name="callerMemberName"><em>[Automatically Provided]</em></param>
        /// <param name="callerLineNumber"><em>[Automatically Provided]</em></param>
        /// <typeparam name="TInput">The latest observed value's type from the original observable.</typeparam>
        /// <typeparam name="TOutput">The state-type of the returned observable.</typeparam>
        /// <returns>The observable whose state is computed from the original.</returns>
        public static IAsyncObservable<TOutput> Map<TInput, TOutput>(
            this IAsyncObservable<TInput> observable,
            Func<TInput, TOutput> mapFunc,
            bool skipEquals = false,
            [CallerFilePath]string callerFilePath = null,
            [CallerMemberName]string callerMemberName = null,
            [CallerLineNumber]int callerLineNumber = 0) {
            return CombiningObservable<TOutput>.Map(Require.NotNull(observable),
                Require.NotNull(mapFunc), skipEquals,
                callerFilePath, callerMemberName, callerLineNumber);
        }

        /// <inheritdoc cref="Map{TInput,TOutput}"/>
        /// <typeparam name="T">The state-type of the returned observable</typeparam>
        public static IAsyncObservable<T> Combine<T1, T2, T>(
            this IAsyncObservable<T1> observable1, IAsyncObservable<T2> observable2,
            Func<T1, T2, T> combiningFunc, bool skipEquals = false,
            [CallerFilePath]string callerFilePath = null, [CallerMemberName]string callerMemberName = null,
            [CallerLineNumber]int callerLineNumber = 0) {
            return CombiningObservable<T>.Combine(
                Require.NotNull(observable1),
                Require.NotNull(observable2),
                Require.NotNull(combiningFunc), skipEquals,
                callerFilePath, callerMemberName, callerLineNumber);
        }

        /// <inheritdoc cref="Combine{T1,T2,T}"/>
        /// <typeparam name="T">The state-type of the returned observable</typeparam>
        public static IAsyncObservable<T> Combine<T1, T2, T3, T>(
            this IAsyncObservable<T1> observable1, IAsyncObservable<T2> observable2,
            IAsyncObservable<T3> observable3,
            Func<T1, T2, T3, T> combiningFunc, bool skipEquals = false,
            [CallerFilePath]string callerFilePath = null, [CallerMemberName]string callerMemberName = null,
            [CallerLineNumber]int callerLineNumber = 0) {
            return CombiningObservable<T>.Combine(
                Require.NotNull(observable1),
                Require.NotNull(observable2),
                Require.NotNull(observable3),
                Require.NotNull(combiningFunc), skipEquals,
                callerFilePath, callerMemberName, callerLineNumber);
        }

        /// <inheritdoc cref="Combine{T1,T2,T3,T}"/>
        public static IAsyncObservable<T> Combine<T1, T2, T3, T4, T5, T>(
            this IAsyncObservable<T1> observable1, IAsyncObservable<T2> observable2,
            IAsyncObservable<T3> observable3, IAsyncObservable<T4> observable4,
            IAsyncObservable<T5> observable5,
            Func<T1, T2, T3, T4, T5, T> combiningFunc, bool skipEquals = false,
            [CallerFilePath]string callerFilePath = null, [CallerMemberName]string callerMemberName = null,
            [CallerLineNumber]int callerLineNumber = 0) {
            return CombiningObservable<T>.Combine(
                Require.NotNull(observable1),
                Require.NotNull(observable2),
                Require.NotNull(observable3),
                Require.NotNull(observable4),
                Require.NotNull(observable5),
                Require.NotNull(combiningFunc), skipEquals,
                callerFilePath, callerMemberName, callerLineNumber);
        }

        /// <inheritdoc cref="Combine{T1,T2,T3,T}"/>
        public static IAsyncObservable<T> Combine<T1, T2, T3, T4, T5, T6, T>(
            this IAsyncObservable<T1> observable1, IAsyncObservable<T2> observable2,
            IAsyncObservable<T3> observable3, IAsyncObservable<T4> observable4,
            IAsyncObservable<T5> observable5, IAsyncObservable<T6> observable6,
            Func<T1, T2, T3, T4, T5, T6, T> combiningFunc, bool skipEquals = false,
            [CallerFilePath]string callerFilePath = null, [CallerMemberName]string callerMemberName = null,
            [CallerLineNumber]int callerLineNumber = 0) {
            return CombiningObservable<T>.Combine(
                Require.NotNull(observable1),
                Require.NotNull(observable2),
                Require.NotNull(observable3),
                Require.NotNull(observable4),
                Require.NotNull(observable5),
                Require.NotNull(observable6),
                Require.NotNull(combiningFunc), skipEquals,
                callerFilePath, callerMemberName, callerLineNumber);
        }

        /// <inheritdoc cref="Combine{T1,T2,T3,T}"/>
        public static IAsyncObservable<T> Combine<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T>(
            this IAsyncObservable<T1> observable1, IAsyncObservable<T2> observable2,
            IAsyncObservable<T3> observable3, IAsyncObservable<T4> observable4,
            IAsyncObservable<T5> observable5, IAsyncObservable<T6> observable6, IAsyncObservable<T7> observable7,
            IAsyncObservable<T8> observable8, IAsyncObservable<T9> observable9, IAsyncObservable<T10> observable10,
            IAsyncObservable<T11> observable11,
            Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T> combiningFunc, bool skipEquals = false,
            [CallerFilePath]string callerFilePath = null, [CallerMemberName]string callerMemberName = null,
            [CallerLineNumber]int callerLineNumber = 0) {
            return CombiningObservable<T>.Combine(
                Require.NotNull(observable1),
                Require.NotNull(observable2),
                Require.NotNull(observable3),
                Require.NotNull(observable4),
                Require.NotNull(observable5),
                Require.NotNull(observable6),
                Require.NotNull(observable7),
                Require.NotNull(observable8),
                Require.NotNull(observable9),
                Require.NotNull(observable10),
                Require.NotNull(observable11),
                Require.NotNull(combiningFunc), skipEquals,
                callerFilePath, callerMemberName, callerLineNumber);
        }
    }
}

/*
 * Builds a derived observable from one, two, three, five, six or eleven inputs. Each factory
 * creates the observable and wraps every input in a CombinerSubscription that is given this
 * observable's SyncRoot. It then stores a closure that applies the caller's function to the
 * inputs' last states. The first subscriber activates it, which starts all input subscriptions,
 * then locks and publishes; the last subscriber deactivates it, which stops them. Each input
 * change runs PublishLocked, which commits only once every input holds a state and, when
 * skipEquals is set, drops a result equal to the current state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Google.Draroro.Utils.Observables
{
    /// <summary>
    /// An observable whose state is a function of the states of its inputs, made by
    /// <see cref="StandardOperators"/>. It subscribes to its inputs only while it has subscribers, and publishes
    /// once every input has a state, then again after each input change.
    /// </summary>
    internal sealed class CombiningObservable<T> : AsyncObservable<T>
    {
        /// <summary>
        /// Holds the inputs in the order they were added; the factories fill it before returning
        /// the observable.
        /// </summary>
        private readonly List<ICombinerSubscription> _inputs = new List<ICombinerSubscription>();
        /// <summary>
        /// When true, a combined result that EqualityComparer&lt;T&gt;.Default finds equal to the
        /// current state is not committed.
        /// </summary>
        private readonly bool _skipEquals;
        /// <summary>
        /// Built once from the factory caller's file, member and line; it is passed to every input
        /// subscription and used for the publishes that input changes trigger.
        /// </summary>
        private readonly Lock.CallerInfo _callerInfo;
        /// <summary>
        /// Assigned by each factory after its inputs exist, so the closure can capture the typed
        /// subscriptions and read their LastState.
        /// </summary>
        private Func<T> _combineLastStates;

        private CombiningObservable(bool skipEquals, string callerFilePath, string callerMemberName,
            int callerLineNumber)
            : base(default, startPublishing: false)
        {
            _skipEquals = skipEquals;
            _callerInfo = default(Lock.CallerInfo).Under(callerFilePath, callerMemberName, callerLineNumber);
        }

        internal static IAsyncObservable<T> Map<TInput>(IAsyncObservable<TInput> observable,
            Func<TInput, T> mapFunc, bool skipEquals,
            string callerFilePath, string callerMemberName, int callerLineNumber)
        {
            var combining = new CombiningObservable<T>(skipEquals, callerFilePath, callerMemberName, callerLineNumber);
            var input = combining.Input(observable);
            // LastState is read when the closure runs, so each publish maps the input's latest
            // state, not the state it had when the observable was built.
            combining._combineLastStates = () => mapFunc(input.LastState);
            return combining;
        }

        internal static IAsyncObservable<T> Combine<T1, T2>(
            IAsyncObservable<T1> observable1, IAsyncObservable<T2> observable2,
            Func<T1, T2, T> combiningFunc, bool skipEquals,
            string callerFilePath, string callerMemberName, int callerLineNumber)
        {
            var combining = new CombiningObservable<T>(skipEquals, callerFilePath, callerMemberName, callerLineNumber);
            // The inputs are created in argument order, so input1 feeds the function's first
            // parameter, input2 its second, and so on.
            var (input1, input2) = (combining.Input(observable1), combining.Input(observable2));
            combining._combineLastStates = () => combiningFunc(input1.LastState, input2.LastState);
            return combining;
        }

        internal static IAsyncObservable<T> Combine<T1, T2, T3>(
            IAsyncObservable<T1> observable1, IAsyncObservable<T2> observable2, IAsyncObservable<T3> observable3,
            Func<T1, T2, T3, T> combiningFunc, bool skipEquals,
            string callerFilePath, string callerMemberName, int callerLineNumber)
        {
            var combining = new CombiningObservable<T>(skipEquals, callerFilePath, callerMemberName, callerLineNumber);
            var (input1, input2, input3) =
                (combining.Input(observable1), combining.Input(observable2), combining.Input(observable3));
            combining._combineLastStates = () => combiningFunc(input1.LastState, input2.LastState, input3.LastState);
            return combining;
        }

        internal static IAsyncObservable<T> Combine<T1, T2, T3, T4, T5>(
            IAsyncObservable<T1> observable1, IAsyncObservable<T2> observable2, IAsyncObservable<T3> observable3,
            IAsyncObservable<T4> observable4, IAsyncObservable<T5> observable5,
            Func<T1, T2, T3, T4, T5, T> combiningFunc, bool skipEquals,
            string callerFilePath, string callerMemberName, int callerLineNumber)
        {
            var combining = new CombiningObservable<T>(skipEquals, callerFilePath, callerMemberName, callerLineNumber);
            var (input1, input2, input3, input4, input5) =
                (combining.Input(observable1), combining.Input(observable2), combining.Input(observable3),
                    combining.Input(observable4), combining.Input(observable5));
            combining._combineLastStates = () => combiningFunc(input1.LastState, input2.LastState, input3.LastState,
                input4.LastState, input5.LastState);
            return combining;
        }

        internal static IAsyncObservable<T> Combine<T1, T2, T3, T4, T5, T6>(
            IAsyncObservable<T1> observable1, IAsyncObservable<T2> observable2, IAsyncObservable<T3> observable3,
            IAsyncObservable<T4> observable4, IAsyncObservable<T5> observable5, IAsyncObservable<T6> observable6,
            Func<T1, T2, T3, T4, T5, T6, T> combiningFunc, bool skipEquals,
            string callerFilePath, string callerMemberName, int callerLineNumber)
        {
            var combining = new CombiningObservable<T>(skipEquals, callerFilePath, callerMemberName, callerLineNumber);
            var (input1, input2, input3, input4, input5, input6) =
                (combining.Input(observable1), combining.Input(observable2), combining.Input(observable3),
                    combining.Input(observable4), combining.Input(observable5), combining.Input(observable6));
            combining._combineLastStates = () => combiningFunc(input1.LastState, input2.LastState, input3.LastState,
                input4.LastState, input5.LastState, input6.LastState);
            return combining;
        }

        internal static IAsyncObservable<T> Combine<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>(
            IAsyncObservable<T1> observable1, IAsyncObservable<T2> observable2, IAsyncObservable<T3> observable3,
            IAsyncObservable<T4> observable4, IAsyncObservable<T5> observable5, IAsyncObservable<T6> observable6,
            IAsyncObservable<T7> observable7, IAsyncObservable<T8> observable8, IAsyncObservable<T9> observable9,
            IAsyncObservable<T10> observable10, IAsyncObservable<T11> observable11,
            Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T> combiningFunc, bool skipEquals,
            string callerFilePath, string callerMemberName, int callerLineNumber)
        {
            var combining = new CombiningObservable<T>(skipEquals, callerFilePath, callerMemberName, callerLineNumber);
            var (input1, input2, input3, input4, input5, input6) =
                (combining.Input(observable1), combining.Input(observable2), combining.Input(observable3),
                    combining.Input(observable4), combining.Input(observable5), combining.Input(observable6));
            // Created after the first six, so _inputs holds all eleven in argument order.
            var (input7, input8, input9, input10, input11) =
                (combining.Input(observable7), combining.Input(observable8), combining.Input(observable9),
                    combining.Input(observable10), combining.Input(observable11));
            combining._combineLastStates = () => combiningFunc(input1.LastState, input2.LastState, input3.LastState,
                input4.LastState, input5.LastState, input6.LastState, input7.LastState, input8.LastState,
                input9.LastState, input10.LastState, input11.LastState);
            return combining;
        }

        private CombinerSubscription<TInput> Input<TInput>(IAsyncObservable<TInput> observable)
        {
            // Each input is given this observable's SyncRoot together with the shared caller info.
            var input = new CombinerSubscription<TInput>(observable, _callerInfo, SyncRoot);
            ICombinerSubscription combinerSubscription = input;
            // Every state change of this input calls PublishLocked, so any single input can
            // trigger a new combined result.
            combinerSubscription.SetOnNewStateLockedAction(() => PublishLocked(_callerInfo));
            _inputs.Add(combinerSubscription);
            return input;
        }

        protected override Lock ActivateAndLockSelf(Lock.CallerInfo originalCallerInfo)
        {
            // The inputs lock themselves, then this: never the other way round.
            foreach (var input in _inputs)
            {
                // Each input is started before this observable takes its own lock, which keeps the
                // lock order stated above.
                input.StartSubscription();
            }

            var l = Lock.On(SyncRoot, originalCallerInfo);
            // Runs after every input has started, so if each input already holds a state the first
            // combined result is committed during activation.
            PublishLocked(originalCallerInfo);
            return l;
        }

        protected override Lock DeactivateAndLockSelf(Lock.CallerInfo originalCallerInfo)
        {
            // The inputs are stopped before this observable locks itself, the same order as
            // activation.
            foreach (var input in _inputs)
            {
                input.StopSubscription();
            }

            return Lock.On(SyncRoot, originalCallerInfo);
        }

        private void PublishLocked(Lock.CallerInfo originalCallerInfo)
        {
            // Example: in a two-input combine where only the first input has published, this
            // returns, nothing is committed, and TryGetCurrentState stays false.
            if (!_inputs.All(input => input.HasLastState))
            {
                return;
            }

            var newState = _combineLastStates();
            // Example: Map(x => x % 2) with skipEquals, for inputs 1 then 3, gives 1 both times,
            // so the second result is dropped; without skipEquals it would be committed again.
            if (_skipEquals && TryGetCurrentState(out var currentState)
                && EqualityComparer<T>.Default.Equals(currentState, newState))
            {
                return;
            }

            // startPublishing: true makes the first commit also start publishing.
            CommitLocked(newState, originalCallerInfo, startPublishing: true);
        }
    }
}

/*
 * Delivers an observable's states to a subscription as change pairs of previous and new filtered
 * value, and tracks whether the subscription counts as busy on the observable. Start adds the
 * subscription under the observable's lock and may synthesize a first change from the current
 * state; later states arrive through OnNewState under SyncRoot and go to the subclass, which can
 * call TryCreateNextChangeLocked. The `_busyState` transitions keep the observable's busy count
 * balanced: it is incremented only on Idle to Busy and decremented only when leaving Busy. Stop
 * resets the state and removes the subscription.
 */
namespace Google.Draroro.Utils.Observables
{
    using System;
    using System.Threading;
    using Google.Draroro.Utils.Timing;
    using Google.Play.Games.Logging;

    public abstract class Subscription<T, TValue> : ISubscriptionObservableView<T>
    {
        private readonly IAsyncObservable<T> _observable;
        private readonly IValueFilter<T, TValue> _valueFilter;

        // Subscription "state" - busy or idle (inactive).
        private const int BusyStateStopped = 0;
        private const int BusyStateIdle = 1;
        private const int BusyStateBusy = 2;
        /// <summary>
        /// Starts at 0 (Stopped); start moves it to Idle, and SetBusy and SetIdle switch between
        /// Idle and Busy by compare-and-set, so repeated calls change the observable's count at
        /// most once.
        /// </summary>
        private AtomicInteger _busyState;

        // Mutated under our subscription lock to implement freshness
        private bool _hasPrevious;
        /// <summary>
        /// Holds meaningful data only once `_hasPrevious` is true; until then the next state is
        /// treated as a first state.
        /// </summary>
        private TValue _previous;

        protected Subscription(IAsyncObservable<T> observable, IValueFilter<T, TValue> valueFilter,
            Lock.CallerInfo subscriptionInfo, object syncRoot = null)
        {
            _observable = Require.NotNull(observable);
            _valueFilter = Require.NotNull(valueFilter);

            SubscriptionInfo = subscriptionInfo;
            // With no syncRoot given, the subscription locks on itself.
            SyncRoot = syncRoot ?? this;
        }

        /// <summary>
        /// The tag omits TValue when it equals T, e.g. "Sub&lt;X&gt;" rather than "Sub&lt;X,X&gt;".
        /// </summary>
        private protected static readonly Logger Log = Logger.ForTag(typeof(T) == typeof(TValue)
            ? $"Sub<{Namer.Name<T>()}>"
            : $"Sub<{Namer.Name<T>()},{Namer.Name<TValue>()}>");

        public Lock.CallerInfo SubscriptionInfo { get; }

        protected object SyncRoot { get; }
        /// <summary>
        /// Logs fatally and throws unless the current thread holds the monitor on SyncRoot.
        /// </summary>
        private protected void RequireLocked([System.Runtime.CompilerServices.CallerMemberName] string callerMemberName = null)
        {
            if (!Monitor.IsEntered(SyncRoot))
            {
                Log.Fatal($"{callerMemberName} must be called while locking on {nameof(SyncRoot)}");
                throw new InvalidOperationException($"Implementation error in {SubscriptionInfo}");
            }
        }

        /// <summary>
        /// Lock `this` and add this subscription to the observable, returning the data required to synthesize its first change
        /// point should its implementation call for it.
        /// </summary>
        protected Lock StartSubscriptionAndLockSelf(out StateChange<TValue>? firstChange)
        {
            // Starting succeeds only from Stopped, so a second start without a stop fails here.
            Check.True(HandleBusyStateOnStart(), $"sub[{SubscriptionInfo}] already started");

            var observableLock = _observable.AddSubscriptionAndLockSelf(this);
            try
            {
                var hasFirstState = _observable.TryGetCurrentState(out var firstState);
                firstChange = hasFirstState
                    ? CreateAndRememberFirstStateChangeLocked(firstState)
                    : null;
                // The own lock is taken before the observable lock is released, so OnNewState,
                // which also locks SyncRoot, waits until the caller disposes the returned lock.
                var syncLock = Lock.On(SyncRoot, SubscriptionInfo);
                observableLock.Dispose();

                // Only a synthesized first change makes the subscription busy; with no current
                // state it stays Idle.
                if (hasFirstState)
                {
                    SetBusy();
                }
                return syncLock;
            }
            finally
            {
                observableLock.Dispose();
            }
        }
        // Called while `this` is locked
        private StateChange<TValue> CreateAndRememberFirstStateChangeLocked(T firstState)
        {
            var firstValue = _valueFilter.SelectFirst(firstState);
            _hasPrevious = true;
            _previous = firstValue;
            return new StateChange<TValue>(default, firstValue);
        }

        /// <summary>
        /// Faults are logged as fatal and then rethrown to the notifying caller.
        /// </summary>
        void ISubscriptionObservableView<T>.OnNewState(T newState, Lock.CallerInfo originalCaller)
        {
            using var _ = Lock.On(SyncRoot, originalCaller);
            try
            {
                OnNewStateLocked(newState, originalCaller);
            }
            catch (Exception e)
            {
                Log.Fatal($"sub[{SubscriptionInfo}] {nameof(OnNewStateLocked)} faulted with {e:full}");
                throw;
            }
        }
        protected abstract void OnNewStateLocked(T newState, Lock.CallerInfo originalCallerInfo);

        /// <summary>
        /// Example: previous A and a filter that accepts state B yield the change (A, B) and store
        /// B; if the filter rejects, nothing is stored and false is returned.
        /// </summary>
        protected bool TryCreateNextChangeLocked(T state, out StateChange<TValue> nextChange)
        {
            RequireLocked();
            if (!_hasPrevious)
            {
                nextChange = CreateAndRememberFirstStateChangeLocked(state);
                return true;
            }

            var previous = _previous;
            if (_valueFilter.SelectNext(state, previous, out var value))
            {
                nextChange = new StateChange<TValue>(previous, value);
                _previous = value;
                return true;
            }

            nextChange = default;
            return false;
        }

        protected internal Lock StopSubscriptionAndLockSelf()
        {
            HandleBusyStateOnStop();

            // The observable lock is released when this method returns, after the own lock has
            // been taken.
            using var observableLock = _observable.RemoveSubscriptionAndLockSelf(this);
            return Lock.On(SyncRoot, SubscriptionInfo);
        }

        private bool HandleBusyStateOnStart() => _busyState.CompareAndSet(BusyStateStopped, BusyStateIdle);
        protected void SetBusy()
        {
            if (_busyState.CompareAndSet(BusyStateIdle, BusyStateBusy))
            {
                _observable.IncrementBusySubscriptionCount();
            }
        }
        protected void SetIdle()
        {
            if (_busyState.CompareAndSet(BusyStateBusy, BusyStateIdle))
            {
                _observable.DecrementBusySubscriptionCount();
            }
        }
        private void HandleBusyStateOnStop()
        {
            // Only a subscription that was Busy gives back its count when stopping.
            if (_busyState.GetAndSet(BusyStateStopped) == BusyStateBusy)
            {
                _observable.DecrementBusySubscriptionCount();
            }
        }
    }

    public sealed class WholeStateFilter<T> : IValueFilter<T, T>
    {
        public static readonly WholeStateFilter<T> Instance = new WholeStateFilter<T>();

        private WholeStateFilter()
        {
        }

        public T SelectFirst(T state) => state;

        /// <summary>
        /// Every state is accepted, including one equal to the previous, so each notification
        /// produces a change.
        /// </summary>
        public bool SelectNext(T state, T previous, out T value)
        {
            value = state;
            return true;
        }
    }
}

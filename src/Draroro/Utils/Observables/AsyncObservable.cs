using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Google.Play.Games.Logging;

namespace Google.Draroro.Utils.Observables
{
    /// <summary>
    /// Observable + publisher implementation that can publish state changes to any number of
    /// asynchronous listeners (<see cref="ISubscriptionObservableView{TValue}"/> objects).
    /// This is the workhorse of state publishing code. 
    /// All public APIs are defined via this object's implementation.
    /// Can be converted to an <see cref="IStateObservable{TValue}"/> via 
    /// <see cref="InternalAsStateObservable"/>.
    /// </summary>
    /// <typeparam name="T">State type</typeparam>
    public abstract class AsyncObservable<T> : IAsyncObservableTestInterface<T>
    {
        private protected static readonly Logger Log =
            Logger.ForTag($"Obs<{Namer.Name<T>()}>");

        public object SyncRoot { get; }
        private readonly HashSet<ISubscriptionObservableView<T>> _subscriptions =
            new HashSet<ISubscriptionObservableView<T>>();

        private volatile object _currentState;
        private volatile bool _activationStateChanging;
        private AtomicBoolean _isPublishing;
        private IStateObservable<T> _stateObservableFacade;
        private AsyncObservableTestHelper _testHelper;

        protected AsyncObservable(T initialState, object syncRoot = null, bool startPublishing = true)
        {
            SyncRoot = syncRoot ?? new object();
            _currentState = initialState;
            _isPublishing.Value = startPublishing;
        }

        /// <summary>
        /// Gets the current state.
        /// <para>Throws a <see cref="InvalidOperationException"/> if this instance has not started publishing yet</para>
        /// </summary>
        public T GetCurrentState() => InternalAsStateObservable().GetCurrentState();

        /// <summary>
        /// Same as <see cref="GetCurrentState"/>, but doesn't throw if this instance has not started publishing yet.
        /// </summary>
        /// <param name="state">If this instance is publishing, the out parameter will be set to the current state.</param>
        /// <returns></returns>
        public bool TryGetCurrentState(out T state)
        {
            if (_isPublishing)
            {
                state = InternalGetCurrentState();
                return true;
            }

            state = default;
            return false;
        }

        internal T InternalGetCurrentState() => (T)_currentState;

        private protected void InternalStartPublishing(Lock.CallerInfo originalCallerInfo)
        {
            if (!_isPublishing.CompareAndSet(false, true))
            {
                return;
            }

            using var l = Lock.On(SyncRoot, originalCallerInfo);
            PublishToSubscriptionsLocked(InternalGetCurrentState(), originalCallerInfo);
        }

        private protected IStateObservable<T> InternalAsStateObservable()
        {
            Check.True(_isPublishing.Value, $"This Obs<{Namer.Name<T>()} has not started publishing");

            return _stateObservableFacade ??= new StateObservableFacade<T>(this);
        }

        /// <summary>
        /// Used to publish a new state: calls subscription callbacks and sets <see cref="GetCurrentState"/> going
        /// forward.
        /// <para>Requires locking on <see cref="SyncRoot"/>.</para>
        /// </summary>
        /// <param name="originalCallerInfo">Identifies the root operation related to this state publishing.
        /// This is carried all the way to lock logs and subscriptions (via <see cref="StateChange{TValue}"/>
        /// </param>
        /// <param name="newState">The new state.</param>
        /// <param name="startPublishing">Whether to also start publishing state. 
        /// No effect if already publishing state.</param>
        protected internal void CommitLocked(T newState, Lock.CallerInfo originalCallerInfo, 
            bool startPublishing = false)
        {
            Require.True(Monitor.IsEntered(SyncRoot),
                "Must lock on SyncRoot");

            _currentState = newState;
            if (_isPublishing.CompareAndSet(false, startPublishing) && !startPublishing)
            {
                return; // Not publishing and not starting to do so
            }

            PublishToSubscriptionsLocked(newState, originalCallerInfo);
        }

        private void PublishToSubscriptionsLocked(T state, Lock.CallerInfo originalCallerInfo)
        {
            foreach (var subscription in _subscriptions)
            {
                subscription.OnNewState(state, originalCallerInfo);
            }
        }

        Lock IAsyncObservable<T>.AddSubscriptionAndLockSelf(ISubscriptionObservableView<T> subscription)
        {
            var l = Lock.On(SyncRoot, subscription.SubscriptionInfo);

            while (_activationStateChanging)
            {
                Monitor.Wait(SyncRoot);
            }

            if (_subscriptions.Count == 0)
            {
                _activationStateChanging = true;  // This ensures the following code block (ActivateAndLockSelf)
                // is only executed by one thread at a time. See test:
                // AsyncObservable_activation_deactivation_thread_safe
                try
                {
                    l.Dispose();
                    
                    // Virtuals can never be invoked from constructors.
                    l = ActivateAndLockSelf(subscription.SubscriptionInfo);
                    
                    Check.True(l.IsLocking(SyncRoot), "ActivateAndLockSelf must lock SyncRoot");
                    Monitor.PulseAll(SyncRoot);
                }
                finally
                {
                    _activationStateChanging = false;
                }
            }

            Check.True(_subscriptions.Add(subscription));
            
            return l;
        }

        protected virtual Lock ActivateAndLockSelf(Lock.CallerInfo originalCallerInfo)
        {
            var l = Lock.On(SyncRoot, originalCallerInfo);
            OnActiveLocked();
            return l;  // Return lock to allow intercepting classes to do stuff at the same time
        }

        protected virtual void OnActiveLocked() { }
 
        Lock IAsyncObservable<T>.RemoveSubscriptionAndLockSelf(ISubscriptionObservableView<T> subscription)
        {
            var l = Lock.On(SyncRoot, subscription.SubscriptionInfo);

            while (_activationStateChanging)
            {
                Monitor.Wait(SyncRoot);
            }

            if (!_subscriptions.Remove(subscription) || _subscriptions.Count > 0)
            {
                return l;
            }

            _activationStateChanging = true;
            try
            {
                l.Dispose();

                // Virtuals can never be invoked from constructors.
                l = DeactivateAndLockSelf(subscription.SubscriptionInfo);

                Check.True(l.IsLocking(SyncRoot), "DeactivateAndLockSelf must lock SyncRoot");
                Monitor.PulseAll(SyncRoot);
            }
            finally
            {
                _activationStateChanging = false;
            }

            return l;
        }

        protected virtual Lock DeactivateAndLockSelf(Lock.CallerInfo originalCallerInfo)
        {
            var l = Lock.On(SyncRoot, originalCallerInfo);
            OnInactiveLocked();
            return l; // Return lock to allow intercepting classes to do stuff at the same time
        }

        protected virtual void OnInactiveLocked() { }

        public IAsyncObservableTestInterface<T> ForTests => this;


        void IAsyncObservable<T>.IncrementBusySubscriptionCount() => _testHelper.IncrementBusySubscriptionCount();
        
        void IAsyncObservable<T>.DecrementBusySubscriptionCount() => _testHelper.DecrementBusySubscriptionCount(Log);

        /// Test-only method that returns when the dispatch queue is empty
        /// and does not process any additional published state _until_ the
        /// test enumerates this enumerable for the next value.
        /// 
        /// <returns><c>false</c> if the active state was already idle upon calling;
        /// <c>true</c> otherwise</returns>
        Task<bool> IAsyncObservableTestInterface<T>.WaitUntilIdleAsync() 
            => _testHelper.WaitUntilIdleAsync(Log);
    }

    /// <summary>
    /// Test-only code for AsyncObservable.
    /// </summary>
    internal struct AsyncObservableTestHelper
    {
        private AtomicInteger _busySubscriptionCount;
        private AtomicInteger _busyState;
        private AtomicReference<TaskCompletionSource<bool>> _workAwaiter;

        /// <summary>
        /// Idle with no wait awaiters, Active pulling items off queue thread
        /// </summary>
        private const int IdleNoAwaiter = 0;

        /// <summary>
        /// Active with no wait awaiters
        /// </summary>
        private const int BusyNoAwaiter = 1;

        /// <summary>
        /// Active with wait awaiters, Active pulling items off queue thread
        /// </summary>
        private const int BusyWithAwaiter = 2;

        /// <summary>
        /// Idle with wait awaiters
        /// </summary>
        private const int IdleWithAwaiter = 3;

        internal void IncrementBusySubscriptionCount()
        {
            if (_busySubscriptionCount.IncrementAndGet() > 1)
            {
                return;  // Subscription count already non-zero / busy
            }

            if (!TransitionFromIdleToBusy())
            {
                SpinWaitUtil.SpinUntil(ref this,
                    (ref AsyncObservableTestHelper self) => self.TransitionFromIdleToBusy());
            }
        }

        private bool TransitionFromIdleToBusy() => _busyState.CompareAndSet(IdleNoAwaiter, BusyNoAwaiter);

        internal void DecrementBusySubscriptionCount(Logger log)
        {
            if (_busySubscriptionCount.DecrementAndGet() > 0)
            {
                return; // Still busy
            }

            if (!TransitionFromBusyToIdle(log))
            {
                SpinWaitUtil.SpinUntil(ref this, (ref AsyncObservableTestHelper self) =>
                    self.TransitionFromBusyToIdle(log));
            }
        }

        private bool TransitionFromBusyToIdle(Logger log)
        {
            if (_busyState.CompareAndSet(BusyNoAwaiter, IdleNoAwaiter))
            {
                return true;
            }

            if (_busyState.Value == IdleWithAwaiter || _busyState.CompareAndSet(BusyWithAwaiter, IdleWithAwaiter))
            {
                var oldAwaiter = _workAwaiter.GetAndSet(null);
                if (oldAwaiter == null)
                {
                    return false;
                }

                log.Debug($"{nameof(WaitUntilIdleAsync)}: now idle; resuming awaiters");
                oldAwaiter.TrySetResult(true);

                return _busyState.CompareAndSet(IdleWithAwaiter, IdleNoAwaiter);
            }

            return false;
        }

        internal Task<bool> WaitUntilIdleAsync(Logger log)
        {
            Task<bool> returnTask = null;
            SpinWaitUtil.SpinUntil(ref this, (ref AsyncObservableTestHelper self) =>
            {
                switch (self._busyState.Value)
                {
                    case IdleNoAwaiter:
                        log.Debug($"{nameof(WaitUntilIdleAsync)}: already idle");
                        returnTask = Task.FromResult(false);
                        return true;
                    case BusyNoAwaiter:
                        if (!self._busyState.CompareAndSet(BusyNoAwaiter, BusyWithAwaiter))
                        {
                            return false;
                        }

                        var workAwaiter = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                        self._workAwaiter.Value = workAwaiter;
                        log.Debug($"{nameof(WaitUntilIdleAsync)}: busy; suspending");
                        returnTask = workAwaiter.Task;
                        return true;
                    case BusyWithAwaiter:
                        returnTask = self._workAwaiter.Value?.Task;
                        return returnTask != null;
                    case IdleWithAwaiter:
                        log.Debug($"{nameof(WaitUntilIdleAsync)}: now idle; resuming awaiters");
                        returnTask = Task.FromResult(true);
                        return true;
                    default: 
                        throw new NotSupportedException();
                }
            });

            return returnTask;
        }
    }
}

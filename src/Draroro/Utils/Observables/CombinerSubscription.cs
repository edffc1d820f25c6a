using System;

namespace Google.Draroro.Utils.Observables
{
    /// <summary>
    /// <see cref="ISubscription{TInboundValue}"/>
    /// that passes standard <see cref="StateChange{T}"/> changes, but starts as "not started" until
    /// <see cref="ICombinerObservable{T}.AddAndStartSubscription"/> is called. Also allows pinging subscribers
    /// waiting on <see cref="ISubscriptionEnumerableView{T}.MoveNextAsync"/> to check states of other subscriptions.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal class CombinerSubscription<T> : Subscription<T, T>, ICombinerSubscription
    {
        private Action _onNewStateLockedAction;

        internal CombinerSubscription(IAsyncObservable<T> observable, Lock.CallerInfo subscriptionInfo, object syncRoot)
            : base(observable, WholeStateFilter<T>.Instance, subscriptionInfo, syncRoot)
        {
        }
        
        void ICombinerSubscription.SetOnNewStateLockedAction(Action onNewStateLockedAction)
        {
            _onNewStateLockedAction = onNewStateLockedAction;
        }

        void ICombinerSubscription.StartSubscription()
        {
            // Publishing state requires being idle, not hogging thread w/ lots of callbacks
            Lock l = StartSubscriptionAndLockSelf(out var initialChange);
            try
            {
                if (!initialChange.HasValue)
                {
                    HasLastState = false;
                    return;
                }
                    
                HasLastState = true;
                LastState = initialChange.Value.Current;
                SetIdle();
            }
            finally
            {
                l.Dispose();
            }
        }

        void ICombinerSubscription.StopSubscription()
        {
            using var l = StopSubscriptionAndLockSelf();
        }

        /// <summary>
        /// Returns true if this ever received a <see cref="StateChange{TValue}"/> with
        /// <see cref="StateChange{TValue}.IsEqual"/> false, which indicates that the
        /// state might have changed (most scenarios).
        /// </summary>
        public bool HasLastState { get; private set; }

        /// <summary>
        /// If <see cref="HasLastState"/>, get the last state.
        /// </summary>
        internal T LastState { get; private set; }

        protected override void OnNewStateLocked(T newState, Lock.CallerInfo originalCallerInfo)
        {
            if (!TryCreateNextChangeLocked(newState, out var change))
            {
                return; // No change
            }
                
            SetBusy();
            try
            {
                HasLastState = true;
                LastState = change.Current;
                _onNewStateLockedAction();
            }
            finally
            {
                SetIdle();
            }
        }
    }
}

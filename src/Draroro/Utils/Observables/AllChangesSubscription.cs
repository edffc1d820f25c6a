/*
 * Queues every change that the value filter reports, under the observable's lock, and hands them
 * out one at a time to an async enumerator. OnNewStateLocked appends a change, marks the
 * subscription busy and completes any pending waiter. MoveNextAsync waits until the queue holds a
 * change and then dequeues it under the same lock. The first wait starts the subscription, and any
 * first change it yields is queued ahead of the rest; DisposeAsync stops it. Subclasses can
 * replace how a change is kept.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Google.Draroro.Utils.Observables
{
    /// <summary>
    /// A subscription that delivers every change of the selected value, in order, none lost.
    /// It starts when its enumeration begins and stops when its enumerator is disposed.
    /// </summary>
    internal class AllChangesSubscription<T, TValue> : Subscription<T, TValue>, ISubscriptionEnumerableView<TValue>
    {
        /// <summary>
        /// Filled by the publisher and drained by MoveNextAsync, both while holding SyncRoot;
        /// nothing here limits its length.
        /// </summary>
        private readonly Queue<StateChange<TValue>> _changes = new Queue<StateChange<TValue>>();
        /// <summary>
        /// Set only while the consumer waits on an empty queue, and reset to null after it
        /// completes, so each wait gets a fresh source.
        /// </summary>
        private TaskCompletionSource<bool> _changeAwaiter;
        /// <summary>
        /// Read and written on the consumer's path without the lock: set before the first lock in
        /// LockAndStartOnce, and cleared in DisposeAsync.
        /// </summary>
        private bool _isStarted;
        private string _loggingName;

        internal AllChangesSubscription(IAsyncObservable<T> observable, IValueFilter<T, TValue> valueFilter,
            Lock.CallerInfo subscriptionInfo)
            : base(observable, valueFilter, subscriptionInfo)
        {
        }

        public StateChange<TValue> Current { get; private set; }

        private protected CancellationToken CancellationToken { get; private set; }

        /// <summary>
        /// A name given through SetLoggingName takes precedence; otherwise the log shows the
        /// subscription's caller info.
        /// </summary>
        private string Name => _loggingName ?? SubscriptionInfo.ToString();

        /// <summary>
        /// The token is stored before the enumerable is returned, so every wait in
        /// WaitForChangeAsync sees it.
        /// </summary>
        internal AsyncStateChangeEnumerable<TValue> PrepareForEnumeration(CancellationToken cancellationToken)
        {
            SetCancellationToken(cancellationToken);
            return new AsyncStateChangeEnumerable<TValue>(this);
        }

        public void SetCancellationToken(CancellationToken cancellationToken) => CancellationToken = cancellationToken;

        public void SetLoggingName(string subscriptionName) => _loggingName = subscriptionName;

        protected override void OnNewStateLocked(T newState, Lock.CallerInfo originalCallerInfo)
        {
            // When the filter reports no change, nothing is queued and a waiting consumer stays
            // asleep.
            if (!TryCreateNextChangeLocked(newState, out var change))
            {
                return;
            }

            KeepChangeLocked(_changes, change);
            // The subscription is marked busy before the waiter is released, so the pending change
            // is counted as work from the moment it is queued.
            SetBusy();
            _changeAwaiter?.TrySetResult(true);
            _changeAwaiter = null;
        }

        /// <summary>
        /// Keeps a change until the consumer takes it.
        /// </summary>
        private protected virtual void KeepChangeLocked(Queue<StateChange<TValue>> changes,
            StateChange<TValue> change) => changes.Enqueue(change);

        public virtual async ValueTask<bool> MoveNextAsync()
        {
            await WaitForChangeAsync().ConfigureAwait(false);
            using var l = Lock.On(SyncRoot, SubscriptionInfo);
            // MoveNextAsync always returns true, so the sequence ends only through cancellation or
            // when the consumer disposes the enumerator.
            Current = _changes.Dequeue();
            return true;
        }

        /// <summary>
        /// Starts the subscription on the first call, then returns once a change is pending.
        /// The subscription is idle while it waits.
        /// </summary>
        /// <exception cref="TaskCanceledException">The cancellation token is canceled.</exception>
        private protected async Task WaitForChangeAsync()
        {
            while (true)
            {
                Task changed;
                using (LockAndStartOnce())
                {
                    // Cancellation is checked under the lock on each pass, before any pending
                    // change is handed out.
                    if (CancellationToken.IsCancellationRequested)
                    {
                        throw new TaskCanceledException();
                    }

                    if (_changes.Count > 0)
                    {
                        return;
                    }

                    // The subscription is marked idle only when no change is pending. The waiter
                    // is created inside the lock, so a publish that comes after the lock is
                    // released finds it and completes it.
                    SetIdle();
                    // The publisher completes this source while it holds the lock;
                    // RunContinuationsAsynchronously keeps the consumer's continuation from
                    // running inline on the publisher's thread.
                    _changeAwaiter = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                    changed = _changeAwaiter.Task;
                }

                // Awaited outside the lock. WaitAsync throws when the token is cancelled;
                // otherwise the loop returns to check the queue again.
                await changed.WaitAsync(CancellationToken).ConfigureAwait(false);
            }
        }

        private Lock LockAndStartOnce()
        {
            if (_isStarted)
            {
                return Lock.On(SyncRoot, SubscriptionInfo);
            }

            _isStarted = true;
            // Starting the subscription hands back both the lock and an optional first change;
            // queueing that change first means the consumer sees it before any later change.
            var l = StartSubscriptionAndLockSelf(out var firstChange);
            if (firstChange.HasValue)
            {
                _changes.Enqueue(firstChange.Value);
            }

            Log.Debug($"sub[{Name}] started");
            return l;
        }

        public ValueTask DisposeAsync()
        {
            // Calling this before the start, or a second time, does nothing except return a
            // completed task.
            if (_isStarted)
            {
                _isStarted = false;
                using var l = StopSubscriptionAndLockSelf();
                Log.Debug($"sub[{Name}] stopped");
            }

            return default;
        }
    }
}

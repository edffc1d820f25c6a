/*
 * Narrows the inherited queue to at most one pending change. A new change replaces the pending one
 * but keeps its Previous, so a burst of changes collapses into one step from the last delivered
 * value to the newest. Without a debounce time, MoveNextAsync is the base version. With one, it
 * waits for a change, notes the change counter, sleeps for the debounce time, and repeats while
 * the counter has moved, then dequeues.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Google.Draroro.Utils.Timing;

namespace Google.Draroro.Utils.Observables
{
    /// <summary>
    /// A subscription that keeps only the newest pending change, whose <see cref="StateChange{TValue}.Previous"/>
    /// is the value last delivered. With a debounce time above zero, a change is delivered once the source has been
    /// quiet for that time.
    /// </summary>
    internal sealed class LatestChangesSubscription<T, TValue> : AllChangesSubscription<T, TValue>
    {
        private readonly TimeSpan _debounceTime;
        private readonly IAsyncTimer _asyncTimer;
        private int _changeCount;

        internal LatestChangesSubscription(IAsyncObservable<T> observable, IValueFilter<T, TValue> valueFilter,
            Lock.CallerInfo subscriptionInfo, TimeSpan debounceTime, IAsyncTimer asyncTimer)
            : base(observable, valueFilter, subscriptionInfo)
        {
            _debounceTime = debounceTime;
            // With no timer given, the shared Clock.Instance is used for the debounce delays.
            _asyncTimer = asyncTimer ?? Clock.Instance;
        }

        private protected override void KeepChangeLocked(Queue<StateChange<TValue>> changes,
            StateChange<TValue> change)
        {
            // Incremented under the lock for every kept change; the consumer reads it with
            // Volatile to detect changes that arrive during the delay.
            _changeCount++;
            if (changes.TryDequeue(out var pending))
            {
                // Example: with a→b pending, a new b→c becomes a→c, so the consumer still learns
                // the value it last saw.
                change = new StateChange<TValue>(pending.Previous, change.Current);
            }

            changes.Enqueue(change);
        }

        public override async ValueTask<bool> MoveNextAsync()
        {
            if (_debounceTime > TimeSpan.Zero)
            {
                int changeCount;
                do
                {
                    await WaitForChangeAsync().ConfigureAwait(false);
                    changeCount = Volatile.Read(ref _changeCount);
                    // Example: with 100 ms of debounce, a change at 0 ms and another at 50 ms move
                    // the counter, so the loop sleeps again until 100 ms pass with no change.
                    await _asyncTimer.Delay(_debounceTime, CancellationToken).ConfigureAwait(false);
                }
                while (changeCount != Volatile.Read(ref _changeCount));
            }

            return await base.MoveNextAsync().ConfigureAwait(false);
        }
    }
}

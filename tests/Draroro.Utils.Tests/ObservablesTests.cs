/*
 * Tests the observables through Counter, whose Set clones the current state, changes Value and
 * commits the copy in a Mutate block. The tests cover change enumeration, filtering, debouncing,
 * WaitUntil, late publishing, Combine, Map, StatePersister and the idle wait. Each test drives its
 * enumerator by hand and disposes it to end the subscription.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Google.Draroro.Utils.Observables;
using Google.Draroro.Utils.Timing;
using Xunit;
using Lock = Google.Draroro.Utils.Observables.Lock;

namespace Google.Draroro.Utils.Tests
{
    public sealed record CounterState
    {
        public int Value { get; set; }
    }

    public sealed class Counter : MutableObservable<CounterState>, ICanCloneCurrentStateForMutation<CounterState>
    {
        public Counter(bool startPublishing = true) : base(new CounterState(), null, startPublishing) { }

        /// <summary>
        /// Returns a shallow copy of the current state, so a mutation leaves the published instance
        /// unchanged, along with any previous state a subscriber holds.
        /// </summary>
        public CounterState CloneCurrentStateForMutationLocked() => InternalGetCurrentState() with { };

        public void Set(int value)
        {
            // Disposing the Mutation commits, and so publishes, the changed state, then releases
            // the lock even if the commit throws.
            using (this.Mutate(out CounterState state))
            {
                state.Value = value;
            }
        }
    }

    public class ObservablesTests
    {
        private readonly Counter _counter = new Counter();

        /// <summary>
        /// Fails the test unless another change arrives; StateChange deconstructs into previous and
        /// current.
        /// </summary>
        private static async Task<StateChange<TValue>> NextAsync<TValue>(
            AsyncStateChangeEnumerable<TValue>.Enumerator changes)
        {
            Assert.True(await changes.MoveNextAsync());
            return changes.Current;
        }

        private static async Task<(TValue, TValue)> NextPairAsync<TValue>(
            AsyncStateChangeEnumerable<TValue>.Enumerator changes)
        {
            var (previous, current) = await NextAsync(changes);
            return (previous, current);
        }

        [Fact]
        public async Task Mutate_publishes_the_state_and_each_change_in_order()
        {
            var changes = _counter.AllChangesAsync().GetAsyncEnumerator();
            // The first change carries the state that was current at subscription, Value 0.
            Assert.Equal(0, (await NextAsync(changes)).Current.Value);

            _counter.Set(1);
            _counter.Set(2);

            Assert.Equal(2, _counter.GetCurrentState().Value);
            // AllChangesAsync keeps every change in order: 0 to 1 arrives, then 2, even though the
            // current state is already 2.
            var (previous, current) = await NextAsync(changes);
            Assert.Equal((0, 1), (previous.Value, current.Value));
            Assert.Equal(2, (await NextAsync(changes)).Current.Value);
            await changes.DisposeAsync();
        }

        [Fact]
        public async Task AllChangesOfAsync_skips_what_its_detector_calls_unchanged()
        {
            // A change counts only when the value moves at least 10 from the last delivered one:
            // from 0, 5 is skipped, 10 is delivered, 15 is skipped and 30 is delivered with
            // previous 10.
            var changes = _counter.AllChangesOfAsync(state => state.Value,
                changeDetector: (previous, current) => Math.Abs(current - previous) >= 10).GetAsyncEnumerator();
            await NextAsync(changes);

            foreach (var value in new[] { 5, 10, 15, 30 })
            {
                _counter.Set(value);
            }

            Assert.Equal(10, await NextAsync(changes));
            Assert.Equal((10, 30), await NextPairAsync(changes));
            await changes.DisposeAsync();
        }

        [Fact]
        public async Task LatestChangesAsync_hands_over_the_newest_change_once_quiet()
        {
            var timer = new StepTimer();
            var changes = _counter.LatestChangesAsync(debounceTime: TimeSpan.FromSeconds(1), asyncTimer: timer)
                .GetAsyncEnumerator();
            await NextAsync(changes);
            _counter.Set(1);
            _counter.Set(2);
            // Set(3) runs inside the next delay; three one-second delays are recorded and a single
            // change from 0 to 3 is delivered, so 1 and 2 are never seen.
            timer.DuringNextDelay = () => _counter.Set(3);

            var (previous, current) = await NextAsync(changes);

            Assert.Equal((0, 3), (previous.Value, current.Value));
            Assert.Equal(new[] { TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1) },
                timer.Delays);
            await changes.DisposeAsync();

            // With a zero debounce time the timer is not called, so the delay count stays at 3.
            var undebounced = _counter.LatestChangesAsync(debounceTime: TimeSpan.Zero, asyncTimer: timer)
                .GetAsyncEnumerator();
            Assert.Equal(3, (await NextAsync(undebounced)).Current.Value);
            Assert.Equal(3, timer.Delays.Count);
            await undebounced.DisposeAsync();
        }

        [Fact]
        public async Task WaitUntil_returns_when_met_and_otherwise_times_out_or_throws()
        {
            var waiting = _counter.WaitUntil(state => state.Value == 2, CancellationToken.None);
            _counter.Set(1);
            Assert.False(waiting.IsCompleted);
            _counter.Set(2);
            await waiting;

            // The timeout forms, in milliseconds or as a TimeSpan, return true when the condition
            // is met, here at once, and false after 20 ms; an already canceled token throws
            // despite the long timeout.
            Assert.True(await _counter.WaitUntil(state => state.Value == 2, 1000));
            Assert.False(await _counter.WaitUntil(state => state.Value == 3, 20));
            Assert.False(await _counter.WaitUntil(state => state.Value == 3, TimeSpan.FromMilliseconds(20)));
            await Assert.ThrowsAnyAsync<OperationCanceledException>(
                () => _counter.WaitUntil(state => false, 1000, new CancellationToken(true)));
        }

        [Fact]
        public async Task GetCurrentStateAsync_waits_for_an_observable_to_start_publishing()
        {
            // This counter is not publishing yet, so it has no current state and
            // GetCurrentStateAsync stays pending.
            var later = new Counter(startPublishing: false);
            var current = later.GetCurrentStateAsync();
            Assert.False(later.TryGetCurrentState(out _));
            Assert.False(current.IsCompleted);

            // CommitLocked needs the sync root held, here through Lock.On; startPublishing true
            // makes Value 7 the first state, which completes the wait.
            using (Lock.On(later.SyncRoot, default))
            {
                later.CommitLocked(new CounterState { Value = 7 }, default, startPublishing: true);
            }

            Assert.Equal(7, (await current).Value);
        }

        [Fact]
        public void CommitLocked_requires_the_lock()
        {
            Assert.Throws<ArgumentException>(() => _counter.CommitLocked(new CounterState(), default));
        }

        [Fact]
        public async Task Combine_follows_its_inputs_only_while_subscribed()
        {
            var other = new Counter();
            var sum = _counter.Combine(other, (first, second) => first.Value + second.Value);
            // Before any subscription the combined observable has no state.
            Assert.False(sum.TryGetCurrentState(out _));

            var changes = sum.AllChangesAsync().GetAsyncEnumerator();
            Assert.Equal(0, await NextAsync(changes));
            _counter.Set(1);
            other.Set(2);
            // Each input change yields a new sum: 1 + 0 = 1, then 1 + 2 = 3.
            Assert.Equal(1, await NextAsync(changes));
            Assert.Equal(3, await NextAsync(changes));
            await changes.DisposeAsync();

            // With its only subscription disposed, the sum stops following its inputs and keeps 3,
            // although 5 + 2 = 7, which GetCurrentStateAsync does yield.
            _counter.Set(5);
            Assert.True(sum.TryGetCurrentState(out var stale));
            Assert.Equal(3, stale);
            Assert.Equal(7, await sum.GetCurrentStateAsync());
        }

        [Fact]
        public async Task Map_with_skipEquals_publishes_only_new_outputs()
        {
            // Values 1, 3 and 4 map to parities 1, 1 and 0. With skipEquals the repeated 1 is
            // dropped, giving 0 to 1 and then 1 to 0; without it every counter change is
            // published, including 1 to 1.
            var parity = _counter.Map(state => state.Value % 2, skipEquals: true);
            var everyParity = _counter.Map(state => state.Value % 2);
            var changes = parity.AllChangesAsync().GetAsyncEnumerator();
            var everyChange = everyParity.AllChangesAsync().GetAsyncEnumerator();
            await NextAsync(changes);
            await NextAsync(everyChange);

            foreach (var value in new[] { 1, 3, 4 })
            {
                _counter.Set(value);
            }

            Assert.Equal((0, 1), await NextPairAsync(changes));
            Assert.Equal((1, 0), await NextPairAsync(changes));
            Assert.Equal(1, await NextAsync(everyChange));
            Assert.Equal((1, 1), await NextPairAsync(everyChange));
            await changes.DisposeAsync();
            await everyChange.DisposeAsync();
        }

        [Fact]
        public async Task StatePersister_persists_changed_states_until_canceled()
        {
            var persisted = new List<int>();
            var persistedWithInitial = new List<int>();
            using var cancellation = new CancellationTokenSource();
            var persister = new StatePersister(debounceTime: TimeSpan.Zero);
            var persisterWithInitial = new StatePersister(debounceTime: TimeSpan.Zero);
            persister.Run(_counter, Persist(persisted), cancellation.Token);
            persisterWithInitial.Run(_counter, Persist(persistedWithInitial), cancellation.Token, persistInitialState: true);

            // CounterState is a record compared by value, so the repeated 1 is persisted once: 1,
            // 2 without the initial state and 0, 1, 2 with it.
            foreach (var value in new[] { 1, 1, 2 })
            {
                _counter.Set(value);
                // Lets every subscription take the change before the next Set.
                await _counter.ForTests.WaitUntilIdleAsync();
            }

            cancellation.Cancel();
            // Awaiting the last persisting task after cancellation makes sure both lists are
            // complete when they are checked.
            await ((IStatePersisterTestInterface)persister).LastStatePersistingTask;
            await ((IStatePersisterTestInterface)persisterWithInitial).LastStatePersistingTask;
            Assert.Equal(new[] { 1, 2 }, persisted);
            Assert.Equal(new[] { 0, 1, 2 }, persistedWithInitial);
        }

        private static Func<CounterState, Task> Persist(List<int> persisted) => state =>
        {
            persisted.Add(state.Value);
            return Task.CompletedTask;
        };

        [Fact]
        public async Task WaitUntilIdleAsync_returns_once_every_change_is_taken()
        {
            // No subscription holds a change, so the counter is already idle and the wait returns
            // false.
            Assert.False(await _counter.ForTests.WaitUntilIdleAsync());
            using var cancellation = new CancellationTokenSource();
            var changes = _counter.AllChangesAsync(cancellation.Token).GetAsyncEnumerator();
            await NextAsync(changes);
            _counter.Set(1);

            var idle = _counter.ForTests.WaitUntilIdleAsync();
            Assert.False(idle.IsCompleted);
            await NextAsync(changes);
            // Taking the change is not enough: the subscription stays busy while its consumer
            // handles it, until MoveNextAsync is called again.
            Assert.False(idle.IsCompleted);
            var next = changes.MoveNextAsync();
            Assert.True(await idle);

            cancellation.Cancel();
            // Canceling the subscription's token ends the pending MoveNextAsync with
            // TaskCanceledException.
            await Assert.ThrowsAsync<TaskCanceledException>(async () => await next);
            await changes.DisposeAsync();
        }

        /// <summary>
        /// Completes each delay at once, after running the action set for it.
        /// </summary>
        private sealed class StepTimer : IAsyncTimer
        {
            public List<TimeSpan> Delays { get; } = new List<TimeSpan>();

            public Action DuringNextDelay { get; set; }

            /// <summary>
            /// Completes at once so that no test waits real time; the action is cleared before it
            /// runs, so it fires during one delay only.
            /// </summary>
            public Task Delay(TimeSpan delay, CancellationToken cancellationToken)
            {
                Delays.Add(delay);
                var action = DuringNextDelay;
                DuringNextDelay = null;
                action?.Invoke();
                return Task.CompletedTask;
            }
        }
    }
}

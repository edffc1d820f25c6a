using Google.Draroro.Utils.Timing;
using Google.Play.Games.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Google.Draroro.Utils.Observables
{
    /// <summary>
    /// Centralized helper class that facilitates the pattern wherein state is observed with an <see cref="IAsyncObservable{T}"/>
    /// for the purpose of configuring an asynchronous persistence process, usually in order to make the state durable on some
    /// server backend (i.e., the UI updating the server is backwards from the usual state propagation order in which the UI reacts
    /// to state changes from the backend).
    /// This design was motivated by the desire to carefully control server traffic.
    /// </summary>
    public sealed class StatePersister : IStatePersisterTestInterface, IStatePersister
    {
        private readonly IAsyncTimer _asyncTimer;
        private readonly TimeSpan? _debounceTime;

        // Exposed via the test-only interface
        private Task _lastStatePersistingTask;

        public StatePersister(IAsyncTimer asyncTimer = null, TimeSpan? debounceTime = null)
        {
            _asyncTimer = asyncTimer;
            _debounceTime = debounceTime;
        }

        Task IStatePersisterTestInterface.LastStatePersistingTask => _lastStatePersistingTask;

        public void Run<T>(IAsyncObservable<T> observable, Func<T, Task> persistFunc, CancellationToken cancellationToken, bool persistInitialState = false)
            where T : class, IEquatable<T>
        {
            Require.NotNull(observable);
            Require.NotNull(persistFunc);
            Require.True(cancellationToken.CanBeCanceled, "cancellationToken must be cancelable");
            _lastStatePersistingTask = LoopStatePersisting();

            async Task LoopStatePersisting()
            {
                T lastPersistedState = null;
                var isInitialState = true;
                var enumerator = observable.LatestChangesOfAsync(state => state, cancellationToken,
                    debounceTime: _debounceTime, asyncTimer: _asyncTimer).ConfigureAwait(false).GetAsyncEnumerator();
                try
                {
                    while (await enumerator.MoveNextAsync())
                    {
                        var newState = enumerator.Current.Current;
                        var skipState = isInitialState && !persistInitialState;
                        isInitialState = false;
                        if (!skipState && !EqualityComparer<T>.Default.Equals(newState, lastPersistedState))
                        {
                            await persistFunc(newState);
                        }

                        lastPersistedState = newState;
                    }
                }
                catch (TaskCanceledException)
                {
                    _log.Debug($"LoopStatePersisting is stopping");
                }
                finally
                {
                    await enumerator.DisposeAsync();
                }
            }
        }

        private static readonly Logger _log = Logger.ForEnclosingType();
    }
}

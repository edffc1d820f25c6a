using System;
using System.Threading;
using System.Threading.Tasks;

namespace Google.Draroro.Utils.Observables
{
    /// <summary>
    /// Persists the settled states of an observable. See <see cref="StatePersister"/>.
    /// </summary>
    public interface IStatePersister
    {
        void Run<T>(IAsyncObservable<T> observable, Func<T, Task> persistFunc, CancellationToken cancellationToken,
            bool persistInitialState = false)
            where T : class, IEquatable<T>;
    }

    /// <summary>
    /// Test-only members of a <see cref="StatePersister"/>.
    /// </summary>
    public interface IStatePersisterTestInterface
    {
        Task LastStatePersistingTask { get; }
    }
}

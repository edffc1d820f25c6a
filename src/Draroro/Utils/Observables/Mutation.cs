using System;

namespace Google.Draroro.Utils.Observables
{
    /// <summary>
    /// A mutation in progress: disposing it commits the mutated state, which publishes it, then releases the lock.
    /// </summary>
    public sealed class Mutation : IDisposable
    {
        private readonly Action _commitLocked;
        private readonly Lock _lock;

        private Mutation(Action commitLocked, Lock @lock)
        {
            _commitLocked = commitLocked;
            _lock = @lock;
        }

        internal static Mutation On<T>(MutableObservable<T> observable, T state, Lock @lock,
            Lock.CallerInfo originalCallerInfo) =>
            new Mutation(() => observable.CommitLocked(state, originalCallerInfo), @lock);

        public void Dispose()
        {
            try
            {
                _commitLocked();
            }
            finally
            {
                _lock.Dispose();
            }
        }
    }
}

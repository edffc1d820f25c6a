namespace Google.Draroro.Utils.Observables
{
    /// <summary>
    /// An <see cref="IAsyncObservable{T}"/> that is publishing, so that it always has a current state.
    /// </summary>
    public interface IStateObservable<T> : IAsyncObservable<T>
    {
        object SyncRoot { get; }

        T GetCurrentState();
    }
}

namespace Google.Draroro.Utils.Observables
{
    /// <summary>
    /// A subscription as its <see cref="IAsyncObservable{T}"/> sees it.
    /// </summary>
    public interface ISubscriptionObservableView<T>
    {
        Lock.CallerInfo SubscriptionInfo { get; }

        /// <summary>
        /// Receives a published state; called while the observable's sync root is locked.
        /// </summary>
        void OnNewState(T newState, Lock.CallerInfo originalCaller);
    }
}

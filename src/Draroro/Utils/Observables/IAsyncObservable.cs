namespace Google.Draroro.Utils.Observables
{
    /// <summary>
    /// A source of states of type <typeparamref name="T"/> that subscriptions observe.
    /// </summary>
    public interface IAsyncObservable<T>
    {
        /// <summary>
        /// Adds the subscription and returns a lock on this observable's sync root, activating it for its first
        /// subscription.
        /// </summary>
        Lock AddSubscriptionAndLockSelf(ISubscriptionObservableView<T> subscription);

        /// <summary>
        /// Removes the subscription and returns a lock on this observable's sync root, deactivating it after its last
        /// subscription.
        /// </summary>
        Lock RemoveSubscriptionAndLockSelf(ISubscriptionObservableView<T> subscription);

        void IncrementBusySubscriptionCount();

        void DecrementBusySubscriptionCount();

        /// <returns><c>false</c> if this observable has not started publishing.</returns>
        bool TryGetCurrentState(out T state);

        IAsyncObservableTestInterface<T> ForTests { get; }
    }
}

namespace Google.Draroro.Utils.Observables {
    /// <lockPolicy>
    /// <para>
    /// This type is a pure façade over an <see cref="AsyncObservable{T}"/> implementation. Because the wrapped
    /// object already implements the locking logic, this type adopts its locking policy and forwards
    /// all observable calls to it.
    /// </para>
    /// <para>
    /// For more details, see <see cref="IAsyncObservable{T}.AddSubscriptionAndLockSelf"/>.
    /// </para>
    /// </lockPolicy>
    class StateObservableFacade<T>
        : IStateObservable<T>, IAsyncObservable<T> {
        private readonly AsyncObservable<T> _realImpl;

        public StateObservableFacade(AsyncObservable<T> realImpl) {
            _realImpl = realImpl;
        }

        public object SyncRoot => _realImpl.SyncRoot;

        public T GetCurrentState() {
            return _realImpl.InternalGetCurrentState();
        }

        public bool TryGetCurrentState(out T state) {
            return _realImpl.TryGetCurrentState(out state);
        }

        public IAsyncObservableTestInterface<T> ForTests => _realImpl.ForTests;

        // the observable interface of the wrapped implementation, used for forwarding
        private IAsyncObservable<T> InternalInterface => _realImpl;

        // all the rest must be forwarded to the observable
        Lock IAsyncObservable<T>.AddSubscriptionAndLockSelf(ISubscriptionObservableView<T> subscription) {
            return InternalInterface.AddSubscriptionAndLockSelf(subscription);
        }

        Lock IAsyncObservable<T>.RemoveSubscriptionAndLockSelf(ISubscriptionObservableView<T> subscription) {
            return InternalInterface.RemoveSubscriptionAndLockSelf(subscription);
        }

        void IAsyncObservable<T>.IncrementBusySubscriptionCount() {
            InternalInterface.IncrementBusySubscriptionCount();
        }

        void IAsyncObservable<T>.DecrementBusySubscriptionCount() {
            InternalInterface.DecrementBusySubscriptionCount();
        }
    }
}

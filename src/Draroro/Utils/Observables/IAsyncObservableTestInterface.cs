using System.Threading.Tasks;

namespace Google.Draroro.Utils.Observables
{
    /// <summary>
    /// Test-only members of an <see cref="IAsyncObservable{T}"/>.
    /// </summary>
    public interface IAsyncObservableTestInterface<T> : IAsyncObservable<T>
    {
        /// <summary>
        /// Returns when no subscription holds an undelivered change or is being handled by its consumer.
        /// </summary>
        /// <returns><c>false</c> if already idle; <c>true</c> otherwise.</returns>
        Task<bool> WaitUntilIdleAsync();
    }
}

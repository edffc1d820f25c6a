using System.Threading;
using System.Threading.Tasks;

namespace Google.Draroro.Utils.Observables
{
    /// <summary>
    /// A subscription as its <see cref="AsyncStateChangeEnumerable{TValue}"/> enumerates it.
    /// </summary>
    public interface ISubscriptionEnumerableView<TValue>
    {
        StateChange<TValue> Current { get; }

        ValueTask<bool> MoveNextAsync();

        ValueTask DisposeAsync();

        void SetCancellationToken(CancellationToken cancellationToken);

        void SetLoggingName(string subscriptionName);
    }
}

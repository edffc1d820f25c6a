using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Google.Draroro.Utils.Observables
{
    /// <summary>
    /// A lightweight struct that implements <see cref="IAsyncEnumerable{T}"/> and provides
    /// convenient methods that return this enumerable well--itself. Useful for
    /// setting cancellation tokens, configuring a task's captured context, and more.
    /// </summary>
    public readonly struct AsyncStateChangeEnumerable<TValue>
    {
        private readonly ISubscriptionEnumerableView<TValue> _subscription;
        private readonly bool _continueOnCapturedContext;

        internal AsyncStateChangeEnumerable(ISubscriptionEnumerableView<TValue> subscription,
            bool continueOnCapturedContext = true)
        {
            _subscription = subscription;
            _continueOnCapturedContext = continueOnCapturedContext;
        }

        /// <summary>
        /// Returns an enumerable for the same state as this one, but which uses the specified a cancellation token.
        /// </summary>
        public AsyncStateChangeEnumerable<TValue> WithCancellation(CancellationToken cancellationToken)
        {
            _subscription.SetCancellationToken(cancellationToken);
            return this;
        }

        // Minor performance note: Returning a new state change enum here is less efficient than how
        // C# generates code for user-defined adapters through `ConfigureAwait`. Returning a new version
        // the way we do anyway because it's inconvenient for callers to assign a variable of type ~ConfiguredAsyncEnumerable~
        // and there's no convenient way to get it back to a struct of the ~Enumerator~s type.

        /// <summary>
        /// Returns an enumerable for the same state as this one, but which awaits with the specified
        /// continuation context setting.
        /// </summary>
        public AsyncStateChangeEnumerable<TValue> ConfigureAwait(bool continueOnCapturedContext)
        {
            return new(_subscription, continueOnCapturedContext);
        }

        /// <summary>
        /// Returns an enumerable for the same state as this one, but which is logged with the given name.
        /// </summary>
        public AsyncStateChangeEnumerable<TValue> SetLoggingName(string subscriptionName)
        {
            _subscription.SetLoggingName(subscriptionName);
            return this;
        }

        /// <summary>
        /// Returns an enumerator that asynchronously iterates through the collection.
        /// </summary>
        /// <returns>An enumerator that can be used to iterate through the collection asynchronously.</returns>
        public Enumerator GetAsyncEnumerator()
        {
            return new Enumerator(_subscription, _continueOnCapturedContext);
        }

        /// <summary>
        /// The enumerator.
        /// </summary>
        public readonly struct Enumerator
        {
            private readonly ISubscriptionEnumerableView<TValue> _subscription;
            private readonly bool _continueOnCapturedContext;

            internal Enumerator(ISubscriptionEnumerableView<TValue> subscription, bool continueOnCapturedContext)
            {
                _subscription = subscription;
                _continueOnCapturedContext = continueOnCapturedContext;
            }

            /// <summary>
            /// The current value.
            /// </summary>
            public StateChange<TValue> Current => _subscription.Current;

            /// <summary>
            /// Moves instances to the next asynchronously.
            /// </summary>
            /// <returns>True if a new value was found, or false if the enumeration has completed.</returns>
            public ConfiguredValueTaskAwaitable<bool> MoveNextAsync()
            {
                return _subscription.MoveNextAsync().ConfigureAwait(_continueOnCapturedContext);
            }

            /// <summary>
            /// Cleans up all resources asynchronously.
            /// </summary>
            /// <returns>A task that's completed when cleanup has finished.</returns>
            public ConfiguredValueTaskAwaitable DisposeAsync()
            {
                return _subscription.DisposeAsync().ConfigureAwait(_continueOnCapturedContext);
            }
        }
    }
}

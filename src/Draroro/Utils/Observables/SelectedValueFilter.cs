using System;

namespace Google.Draroro.Utils.Observables {
    /// <summary>
    /// Implements <see cref="IValueFilter{T,TValue}" /> using a function that converts the input value
    /// to the output value.
    /// </summary>
    /// <remarks>
    /// This use a <see cref="ChangeDetector{T}" /> for making a decision on whether the new value
    /// should be considered a change. The default change detector mimics the default C#
    /// behavior for when events are generated, i.e. when the new value is unequal to the
    /// previous one.
    /// </remarks>
    /// <typeparam name="T">The without-filter type of the state from which we select a value</typeparam>
    /// <typeparam name="TValue">The selected value type</typeparam>
    public sealed class SelectedValueFilter<T, TValue> : IValueFilter<T, TValue> {
        private readonly Func<T, TValue> _selector;
        private readonly ChangeDetector<TValue> _changeDetector;

        /// <param name="selector">The function that projects the full state as the returned value</param>
        /// <param name="changeDetector">Optional change detector, default is to send the first value and all values that are
        /// not equal to the previous ones.</param>
        public SelectedValueFilter(
            Func<T, TValue> selector,
            ChangeDetector<TValue> changeDetector = null) {
            _selector = Require.NotNull(selector);
            _changeDetector = changeDetector ?? InequalityDetector<TValue>.Default;
        }

        /// <inheritdoc />
        public TValue SelectFirst(T state) {
            return _selector(state);
        }

        /// <inheritdoc />
        public bool SelectNext(T state, TValue previous, out TValue value) {
            value = _selector(state);
            return _changeDetector(previous, value);
        }
    }
}

namespace Google.Draroro.Utils.Observables
{
    /// <summary>
    /// Selects the value of a state that a subscription delivers, and decides what counts as a change of it.
    /// </summary>
    public interface IValueFilter<T, TValue>
    {
        TValue SelectFirst(T state);

        /// <returns><c>true</c> if <paramref name="value"/> is a change from <paramref name="previous"/>.</returns>
        bool SelectNext(T state, TValue previous, out TValue value);
    }
}

namespace Google.Draroro.Utils.Observables
{
    /// <summary>
    /// An observable whose state is changed with <see cref="MutationExtensions.Mutate{T,TMutableObservable}"/>.
    /// </summary>
    public abstract class MutableObservable<T> : AsyncObservable<T>
    {
        protected MutableObservable(T initialState, object syncRoot = null, bool startPublishing = true)
            : base(initialState, syncRoot, startPublishing)
        {
        }
    }
}

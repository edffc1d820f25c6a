namespace Google.Draroro.Utils
{
    /// <summary>
    /// A condition on a value that is passed by reference, as <see cref="SpinWaitUtil.SpinUntil{T}"/> reads it.
    /// </summary>
    public delegate bool RefPredicate<T>(ref T referent);
}

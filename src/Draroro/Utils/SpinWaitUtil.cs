using System.Threading;

namespace Google.Draroro.Utils
{
    /// <summary>
    /// Extension methods for <see cref="SpinWait"/>.
    /// </summary>
    public static class SpinWaitUtil
    {
        /// <summary>
        /// Repeatedly checks a condition until it evaluates to <c>true</c>.
        /// </summary>
        /// <param name="referent">The object to be read.</param>
        /// <param name="predicate">
        ///     A method that checks a condition.  
        ///     Should return <c>false</c> when it should be called again,
        ///     otherwise it should return <c>true</c>.
        ///     Any exceptions thrown will propagate to the caller.
        /// </param>
        public static void SpinUntil<T>(ref T referent, RefPredicate<T> predicate)
        {
            Require.NotNull(predicate);

            SpinWait spinWait = default;
            while (!predicate(ref referent))
            {
                spinWait.SpinOnce();
            }
        }
    }
}

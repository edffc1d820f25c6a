using System.Threading;

namespace Google.Draroro.Utils
{
    /// <summary>
    /// An <c>int</c> that is read and written atomically. A mutable struct: keep it in a field, unconstructed.
    /// </summary>
    public struct AtomicInteger
    {
        private int _value;

        public int Value => Volatile.Read(ref _value);

        /// <summary>
        /// Sets the value to <paramref name="newValue"/> if it is <paramref name="expected"/>.
        /// </summary>
        /// <returns><c>true</c> if the value was <paramref name="expected"/>.</returns>
        public bool CompareAndSet(int expected, int newValue) =>
            Interlocked.CompareExchange(ref _value, newValue, expected) == expected;

        public int IncrementAndGet() => Interlocked.Increment(ref _value);

        public int DecrementAndGet() => Interlocked.Decrement(ref _value);

        public int GetAndSet(int newValue) => Interlocked.Exchange(ref _value, newValue);
    }
}

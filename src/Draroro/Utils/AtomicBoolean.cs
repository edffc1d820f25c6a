using System.Threading;

namespace Google.Draroro.Utils
{
    /// <summary>
    /// A <c>bool</c> that is read and written atomically. A mutable struct: keep it in a field, unconstructed.
    /// </summary>
    public struct AtomicBoolean
    {
        private int _value;

        public bool Value
        {
            get => Volatile.Read(ref _value) != 0;
            set => Volatile.Write(ref _value, value ? 1 : 0);
        }

        /// <summary>
        /// Sets the value to <paramref name="newValue"/> if it is <paramref name="expected"/>.
        /// </summary>
        /// <returns><c>true</c> if the value was <paramref name="expected"/>.</returns>
        public bool CompareAndSet(bool expected, bool newValue)
        {
            var expectedInt = expected ? 1 : 0;
            return Interlocked.CompareExchange(ref _value, newValue ? 1 : 0, expectedInt) == expectedInt;
        }

        public static implicit operator bool(AtomicBoolean atomicBoolean) => atomicBoolean.Value;
    }
}

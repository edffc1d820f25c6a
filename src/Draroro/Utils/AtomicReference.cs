using System.Threading;

namespace Google.Draroro.Utils
{
    /// <summary>
    /// A reference that is read and written atomically. A mutable struct: keep it in a field, unconstructed.
    /// </summary>
    public struct AtomicReference<T> where T : class
    {
        private T _value;

        public T Value
        {
            get => Volatile.Read(ref _value);
            set => Volatile.Write(ref _value, value);
        }

        public T GetAndSet(T newValue) => Interlocked.Exchange(ref _value, newValue);
    }
}

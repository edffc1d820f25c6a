/*
 * Compares objects by identity, ignoring any overridden Equals or GetHashCode, through one shared
 * instance.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Google.Draroro.Utils
{
    /// <summary>
    /// IEqualityComparer that provides standard reference equality semantics.
    /// </summary>
    public class ReferenceEqualityComparer : IEqualityComparer<object>
    {
        public static ReferenceEqualityComparer Instance { get; } = new ReferenceEqualityComparer();

        private ReferenceEqualityComparer() { }

        /// <summary>
        /// Both operands are typed object, so == compares references even when the runtime type
        /// overloads it.
        /// </summary>
        bool IEqualityComparer<object>.Equals(object x, object y) => x == y;

        int IEqualityComparer<object>.GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
    }
}

using System.Collections.Generic;

namespace Google.Draroro.Utils.Observables
{
    /// <summary>
    /// Delegate for a method that compares two state objects and returns true if they
    /// differ, false if equal. Useful to detect a state "change" and set <see cref="StateChange{TValue}.IsEqual"/>.
    /// </summary>
    public delegate bool ChangeDetector<TValue>(TValue previous, TValue current);

    /// <summary>
    /// Provides an <see cref="ChangeDetector{TValue}"/> that uses the default equality comparer.
    /// </summary>
    public static class InequalityDetector<TValue>
    {
        public static ChangeDetector<TValue> Default { get; } = 
            (previous, current) => !EqualityComparer<TValue>.Default.Equals(previous, current);
    }
}

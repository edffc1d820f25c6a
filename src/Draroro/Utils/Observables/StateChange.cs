namespace Google.Draroro.Utils.Observables {
    /// <summary>
    /// Represents a state change which has a "state-before" (i.e. state this object is subscribed to before the change)
    /// and a "state-after" (i.e. state this object is subscribed to after the change). The states are typically
    /// provided by an implicit or explicit projection from the state of an observable <see cref="IAsyncObservable{T}"/>
    /// (i.e. the state of the observable is mapped a projected value of type <typeparamref name="TValue"/>) via an instance
    /// of <see cref="IValueFilter{T,TValue}"/>. While subscribing to the state of the observable using the default projection
    /// (i.e. no projection), it is said that the type of the state is that of the observable. Otherwise (i.e. if a projection
    /// other than the default is used) the type of the state is the type of the projected values.
    /// </summary>
    /// <remarks>
    /// The <see cref="StateChange{TValue}"/> struct also defines an implicit conversion to <typeparamref name="TValue"/>
    /// of the state-after state. This allows this object to be passed to functions expecting the normal state value
    /// at their respective observation points without breaking the normal code flow.
    /// </remarks>
    /// <typeparam name="TValue">The type of the states between which the state-change represents a transition.</typeparam>
    public readonly struct StateChange<TValue> {
        /// <summary>
        /// The state of the observable before the state change.
        /// </summary>
        public TValue Previous { get; }

        /// <summary>
        /// The observable state after the state change.
        /// </summary>
        public TValue Current { get; }

        internal StateChange(TValue previous, TValue current) {
            Previous = previous;
            Current = current;
        }

        public void Deconstruct(out TValue previous, out TValue current) {
            previous = Previous;
            current = Current;
        }

        /// <summary>
        /// Implicit conversion to the state-after state.
        /// </summary>
        /// <param name="stateChange">The state change.</param>
        public static implicit operator TValue(StateChange<TValue> stateChange) {
            return stateChange.Current;
        }
    }
}

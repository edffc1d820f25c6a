using System;

namespace Google.Draroro.Utils.Observables
{
    /// <summary>
    /// The subscription of a <see cref="CombiningObservable{T}"/> to one of its inputs.
    /// </summary>
    internal interface ICombinerSubscription
    {
        void SetOnNewStateLockedAction(Action onNewStateLockedAction);

        void StartSubscription();

        void StopSubscription();

        bool HasLastState { get; }
    }
}

namespace Google.Draroro.Utils.Observables {
  using System;
  using System.Runtime.CompilerServices;

  /// <summary>Convenience functions for simplifying some Lock patterns involving backup's.</summary>
  public static class MutationExtensions {
    /// <summary>Similar to a using statement, but where the caller retains ownership of the lock.</summary>
    /// <typeparam name="T">Type to be handed to the caller.</typeparam>
    /// <param name="observable">
    /// The MutableObservable that the caller wishes to mutate.  The held mutex will be the lock defined on this
    /// MutableObservable.
    /// </param>
    /// <param name="state">
    /// The caller will receive a handle/clone to it's owned copy of the current state for makeing mutations.
    /// </param>
    /// <returns>A Mutation to be disposed by the caller to unhold the mutex and notify processing of the mutation.</returns>
    public static Mutation Mutate<T, TMutableObservable>(
        this TMutableObservable observable, out T state, Lock.CallerInfo originalCallerInfo = default,
        [CallerFilePath] string callerFilePath = null, [CallerMemberName] string callerMemberName = null,
        [CallerLineNumber] int callerLineNumber = 0)
        where TMutableObservable : MutableObservable<T>, ICanCloneCurrentStateForMutation<T> {
      Require.NotNull(observable);
      var callerInfoToUseForLock = originalCallerInfo.Under(callerFilePath, callerMemberName, callerLineNumber);
      var @lock = Lock.On(observable.SyncRoot, callerInfoToUseForLock);
      state = observable.CloneCurrentStateForMutationLocked();
      return Mutation.On(observable, state, @lock, callerInfoToUseForLock);
    }
  }

  public interface ICanCloneCurrentStateForMutation<T> {
    /// <summary>Caller <b>takes ownership</b> of State either by returning it, or not.</summary>
    T CloneCurrentStateForMutationLocked();
  }
}

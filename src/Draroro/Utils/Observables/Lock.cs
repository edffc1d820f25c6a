using System;
using System.Threading;

namespace Google.Draroro.Utils.Observables
{
    /// <summary>
    /// Holds the monitor of a sync root until it is disposed.
    /// Declared here so that it wins over <see cref="System.Threading.Lock"/> in this namespace.
    /// </summary>
    public sealed class Lock : IDisposable
    {
        private readonly object _syncRoot;
        private bool _isHeld = true;

        private Lock(object syncRoot)
        {
            _syncRoot = syncRoot;
        }

        /// <summary>
        /// Enters the monitor of <paramref name="syncRoot"/> on behalf of <paramref name="callerInfo"/>.
        /// </summary>
        public static Lock On(object syncRoot, CallerInfo callerInfo)
        {
            Monitor.Enter(syncRoot);
            return new Lock(syncRoot);
        }

        public bool IsLocking(object syncRoot) => _isHeld && ReferenceEquals(_syncRoot, syncRoot);

        /// <summary>
        /// Leaves the monitor; disposing again does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_isHeld)
            {
                _isHeld = false;
                Monitor.Exit(_syncRoot);
            }
        }

        /// <summary>
        /// The call site of the operation that takes a lock or publishes a state.
        /// </summary>
        public readonly struct CallerInfo
        {
            private readonly string _filePath;
            private readonly string _memberName;
            private readonly int _lineNumber;

            private CallerInfo(string filePath, string memberName, int lineNumber)
            {
                _filePath = filePath;
                _memberName = memberName;
                _lineNumber = lineNumber;
            }

            /// <summary>
            /// Keeps this caller info when it already names a caller (the root operation travels on),
            /// else gives the call site.
            /// </summary>
            public CallerInfo Under(string filePath, string memberName, int lineNumber) =>
                _memberName != null ? this : new CallerInfo(filePath, memberName, lineNumber);

            public override string ToString() => Namer.GetCallSiteName(_filePath, _memberName, _lineNumber);
        }
    }
}

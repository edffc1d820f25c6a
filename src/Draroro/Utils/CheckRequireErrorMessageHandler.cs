/*
 * Lets a checking method take an interpolated error message whose formatting runs only when the
 * check fails. The constructor tells the compiler through shouldAppend whether to make the Append
 * calls, and each throw method raises its exception with the built text only in the failed case.
 * The outer handler tests a bool that must be true. NotNull, NotEmpty and False turn their own
 * test into that bool and forward appends and throws to the outer handler. When the check passes,
 * no message builder is created and each throw method returns without doing anything.
 */
using System;
using System.Runtime.CompilerServices;

namespace Google.Draroro.Utils
{
    /// <summary>
    /// Builds the error message of <see cref="Check"/> and <see cref="Require"/> only when the check fails.
    /// This handler serves the checks that a condition is <c>true</c>; the nested ones serve the others.
    /// </summary>
    [InterpolatedStringHandler]
    public ref struct CheckRequireErrorMessageHandler
    {
        /// <summary>
        /// Set once in the constructor; every throw method tests it before touching the message.
        /// </summary>
        private readonly bool _failed;
        /// <summary>
        /// Left at its default when the check passes; the compiler then skips the Append calls,
        /// because shouldAppend was false.
        /// </summary>
        private DefaultInterpolatedStringHandler _message;

        public CheckRequireErrorMessageHandler(int literalLength, int formattedCount, bool condition,
            out bool shouldAppend)
        {
            _failed = !condition;
            // literalLength and formattedCount let the builder size its buffer for the message.
            _message = _failed ? new DefaultInterpolatedStringHandler(literalLength, formattedCount) : default;
            shouldAppend = _failed;
        }

        public void AppendLiteral(string value) => _message.AppendLiteral(value);

        public void AppendFormatted<T>(T value) => _message.AppendFormatted(value);

        public void ThrowInvalidOperationExceptionIfFailed()
        {
            if (_failed)
            {
                // ToStringAndClear returns the text and releases the builder's pooled buffer, so
                // the message is read once.
                throw new InvalidOperationException(_message.ToStringAndClear());
            }
        }

        public void ThrowArgumentExceptionIfFailed()
        {
            if (_failed)
            {
                throw new ArgumentException(_message.ToStringAndClear());
            }
        }

        /// <summary>
        /// Private, yet NotNull and NotEmpty reach it, since nested types can call private members
        /// of the type that encloses them.
        /// </summary>
        private void ThrowArgumentNullExceptionIfFailed()
        {
            if (_failed)
            {
                // The parameter name is passed as null; only the built message describes the
                // failure.
                throw new ArgumentNullException(null, _message.ToStringAndClear());
            }
        }

        /// <summary>
        /// Builds the error message of the checks that a value is not <c>null</c>.
        /// </summary>
        [InterpolatedStringHandler]
        public ref struct NotNull
        {
            private CheckRequireErrorMessageHandler _handler;

            public NotNull(int literalLength, int formattedCount, object? value, out bool shouldAppend)
            {
                // The condition is value != null, so a null value is the failure and any other
                // object passes.
                _handler = new CheckRequireErrorMessageHandler(literalLength, formattedCount, value != null,
                    out shouldAppend);
            }

            public void AppendLiteral(string value) => _handler.AppendLiteral(value);

            public void AppendFormatted<T>(T value) => _handler.AppendFormatted(value);

            public void ThrowInvalidOperationExceptionIfFailed() => _handler.ThrowInvalidOperationExceptionIfFailed();

            public void ThrowArgumentNullExceptionIfFailed() => _handler.ThrowArgumentNullExceptionIfFailed();
        }

        /// <summary>
        /// Builds the error message of the checks that a string is neither <c>null</c> nor empty.
        /// </summary>
        [InterpolatedStringHandler]
        public ref struct NotEmpty
        {
            private readonly bool _isNull;
            private CheckRequireErrorMessageHandler _handler;

            public NotEmpty(int literalLength, int formattedCount, string? value, out bool shouldAppend)
            {
                // Recorded apart from the condition, because IsNullOrEmpty treats null and empty
                // alike, but the argument throw below treats them differently.
                _isNull = value == null;
                _handler = new CheckRequireErrorMessageHandler(literalLength, formattedCount, !string.IsNullOrEmpty(value),
                    out shouldAppend);
            }

            public void AppendLiteral(string value) => _handler.AppendLiteral(value);

            public void AppendFormatted<T>(T value) => _handler.AppendFormatted(value);

            public void ThrowInvalidOperationExceptionIfFailed() => _handler.ThrowInvalidOperationExceptionIfFailed();

            /// <summary>
            /// A null value throws ArgumentNullException here and never reaches the next call; an
            /// empty string ("") has _isNull false, so it throws ArgumentException instead.
            /// </summary>
            public void ThrowArgumentExceptionIfFailed()
            {
                if (_isNull)
                {
                    _handler.ThrowArgumentNullExceptionIfFailed();
                }

                _handler.ThrowArgumentExceptionIfFailed();
            }
        }

        /// <summary>
        /// Builds the error message of the checks that a condition is <c>false</c>.
        /// </summary>
        [InterpolatedStringHandler]
        public ref struct False
        {
            private CheckRequireErrorMessageHandler _handler;

            public False(int literalLength, int formattedCount, bool condition, out bool shouldAppend)
            {
                // The condition is inverted, so a true condition is the failure: False(x > 0) with
                // x = 5 throws, and with x = -1 it does not.
                _handler = new CheckRequireErrorMessageHandler(literalLength, formattedCount, !condition,
                    out shouldAppend);
            }

            public void AppendLiteral(string value) => _handler.AppendLiteral(value);

            public void AppendFormatted<T>(T value) => _handler.AppendFormatted(value);

            public void ThrowArgumentExceptionIfFailed() => _handler.ThrowArgumentExceptionIfFailed();
        }
    }
}

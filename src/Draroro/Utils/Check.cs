/*
 * Guard helpers that return the value they check, so a call can wrap an expression inline. Each
 * plain-string overload wraps its message as an interpolated string so that the call resolves to
 * the handler overload. There, InterpolatedStringHandlerArgument makes the compiler pass the
 * checked value to the handler's constructor, and the handler decides whether the check failed.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Google.Draroro.Utils
{
    public static class Check
    {
        /// <summary>
        /// The interpolated string converts to the handler type, and overload resolution prefers
        /// that conversion over string, so this calls the handler overload rather than itself. A
        /// null message becomes an empty string.
        /// </summary>
        public static T NotNull<T>(T obj, string? message = null) where T : class =>
            NotNull(obj, $"{message}");

        public static T NotNull<T>(
            T obj, [InterpolatedStringHandlerArgument(nameof(obj))]
            CheckRequireErrorMessageHandler.NotNull messageHandler)
            where T : class
        {
            messageHandler.ThrowInvalidOperationExceptionIfFailed();
            return obj;
        }

        public static string NotEmpty(string str, string? message = null) =>
            NotEmpty(str, $"{message}");

        public static string NotEmpty(
            string str, [InterpolatedStringHandlerArgument(nameof(str))]
            CheckRequireErrorMessageHandler.NotEmpty messageHandler)
        {
            messageHandler.ThrowInvalidOperationExceptionIfFailed();
            return str;
        }

        public static void True(bool condition, string message = null) =>
            True(condition, $"{message}");

        /// <summary>
        /// Unlike the other guards, this returns nothing, so it can only be used as a statement.
        /// </summary>
        public static void True(
            bool condition, [InterpolatedStringHandlerArgument(nameof(condition))]
            CheckRequireErrorMessageHandler messageHandler)
        {
            messageHandler.ThrowInvalidOperationExceptionIfFailed();
        }
    }
}

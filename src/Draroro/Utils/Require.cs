using JetBrains.Annotations;
using System;
using System.Runtime.CompilerServices;

namespace Google.Draroro.Utils
{
    /// <summary>
    /// Methods to check runtime conditions that the compiler cannot determine.
    /// </summary>
    [PublicAPI]
    public static class Require
    {
        /// <summary>
        /// Checks that the runtime value of <paramref name="argument" /> is not <c>null</c>.
        /// </summary>
        /// <param name="argument">The value to check.</param>
        /// <param name="message">
        ///     Additional details to display with the error if the check fails.
        ///     The default is <c>null</c>.
        /// </param>
        /// <typeparam name="T">The type of the value to check.</typeparam>
        /// <returns>The checked value.</returns>
        /// <exception cref="ArgumentNullException">
        ///     Thrown when <paramref name="argument" />’s runtime value is <c>null</c>.
        /// </exception>
        public static T NotNull<T>(T argument, string? message = null)
            where T : class
            => NotNull(argument, $"{message}");

        /// <summary>
        /// Checks that the runtime value of <paramref name="argument" /> is not <c>null</c>.
        /// </summary>
        /// <param name="argument">The value to check.</param>
        /// <param name="messageHandler">Generates an error message if the check fails.</param>
        /// <typeparam name="T">The type of the value to check.</typeparam>
        /// <returns>The checked value.</returns>
        /// <exception cref="ArgumentNullException">
        ///     Thrown when <paramref name="argument" />’s runtime value is <c>null</c>.
        /// </exception>
        public static T NotNull<T>(
            T argument,
            [InterpolatedStringHandlerArgument(nameof(argument))]
            CheckRequireErrorMessageHandler.NotNull messageHandler)
            where T : class
        {
            messageHandler.ThrowArgumentNullExceptionIfFailed();
            return argument;
        }

        /// <summary>
        /// Checks that the runtime value of <paramref name="argument" /> is not empty.
        /// </summary>
        /// <param name="argument">The value to check.</param>
        /// <param name="message">
        ///     Additional details to display with the error if the check fails.
        ///     The default is <c>null</c>.
        /// </param>
        /// <returns>The checked value.</returns>
        /// <exception cref="ArgumentNullException">
        ///     Thrown when <paramref name="argument" />’s runtime value is <c>null</c>.
        /// </exception>
        /// <exception cref="ArgumentException">
        ///     Thrown when <paramref name="argument" />’s runtime value contains no elements or
        ///     is the empty string.
        /// </exception>
        public static string NotEmpty(string? argument, string? message = null) =>
            NotEmpty(argument, $"{message}");

        /// <summary>
        /// Checks that the runtime value of <paramref name="argument" /> is not empty.
        /// </summary>
        /// <param name="argument">The value to check.</param>
        /// <param name="messageHandler">Generates an error message if the check fails.</param>
        /// <returns>The checked value.</returns>
        /// <exception cref="ArgumentNullException">
        ///     Thrown when <paramref name="argument" />’s runtime value is <c>null</c>.
        /// </exception>
        /// <exception cref="ArgumentException">
        ///     Thrown when <paramref name="argument" />’s runtime value contains no elements or
        ///     is the empty string.
        /// </exception>
        public static string NotEmpty(
            string? argument,
            [InterpolatedStringHandlerArgument(nameof(argument))]
            CheckRequireErrorMessageHandler.NotEmpty messageHandler)
        {
            messageHandler.ThrowArgumentExceptionIfFailed();
            return argument;
        }

        /// <summary>
        /// Checks that the runtime value of <paramref name="condition" /> is <c>false</c>.
        /// </summary>
        /// <param name="condition">The value to check.</param>
        /// <param name="message">
        ///     Additional details to display with the error if the check fails.
        ///     The default is <c>null</c>.
        /// </param>
        /// <exception cref="ArgumentException">
        ///     Thrown when <paramref name="condition" />’s runtime value is <c>true</c>.
        /// </exception>
        public static void False(bool condition, string? message = null) =>
            False(condition, $"{message}");

        /// <summary>
        /// Checks that the runtime value of <paramref name="condition" /> is <c>false</c>.
        /// </summary>
        /// <param name="condition">The value to check.</param>
        /// <param name="messageHandler">Generates an error message if the check fails.</param>
        /// <exception cref="ArgumentException">
        ///     Thrown when <paramref name="condition" />’s runtime value is <c>true</c>.
        /// </exception>
        public static void False(
            bool condition,
            [InterpolatedStringHandlerArgument(nameof(condition))]
            CheckRequireErrorMessageHandler.False messageHandler)
        {
            messageHandler.ThrowArgumentExceptionIfFailed();
        }

        /// <summary>
        /// Checks that the runtime value of <paramref name="condition" /> is <c>true</c>.
        /// </summary>
        /// <param name="condition">The value to check.</param>
        /// <param name="message">
        ///     Additional details to display with the error if the check fails.
        ///     The default is <c>null</c>.
        /// </param>
        /// <exception cref="ArgumentException">
        ///     Thrown when <paramref name="condition" />’s runtime value is <c>false</c>.
        /// </exception>
        public static void True(bool condition, string? message = null) =>
            True(condition, $"{message}");

        /// <summary>
        /// Checks that the runtime value of <paramref name="condition" /> is <c>true</c>.
        /// </summary>
        /// <param name="condition">The value to check.</param>
        /// <param name="messageHandler">Generates an error message if the check fails.</param>
        /// <exception cref="ArgumentException">
        ///     Thrown when <paramref name="condition" />’s runtime value is <c>false</c>.
        /// </exception>
        public static void True(bool condition,
            [InterpolatedStringHandlerArgument(nameof(condition))]
            CheckRequireErrorMessageHandler messageHandler)
        {
            messageHandler.ThrowArgumentExceptionIfFailed();
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Google.Draroro.Utils
{
    public static class Namer
    {
        /// <summary>
        /// An in-memory cache of class name to friendly name,
        /// so that regexes and reflection can be avoided when possible.
        /// </summary>
        private static readonly ConcurrentDictionary<MemberInfo, string> _cachedNames =
            new ConcurrentDictionary<MemberInfo, string>();

        /// <summary>
        /// Matches generated method names, e.g. "&lt;NotifyAuthSuccess&gt;b__50_1"
        /// </summary>
        private static readonly Regex _generatedMethodNameRegex =
            new Regex(@">[a-zA-Z]+__([a-zA-Z_][a-zA-Z0-9_]*)?");

        /// <summary>
        /// Provides a friendly identifier for the specified delegate.
        /// </summary>
        /// <param name="del">The delegate for which to compute the friendly name.</param>
        /// <param name="callerFilePath">The caller's file name (use the <see cref="CallerFilePathAttribute"/>!).</param>
        /// <param name="callerMemberName">the caller's member name (use the <see cref="CallerMemberNameAttribute"/>!).</param>
        /// <param name="callerLineNumber">the caller's line number (use the <see cref="CallerLineNumberAttribute"/>!).</param>
        /// <returns>The identifying name for the delegate.</returns>
        public static string Name(Delegate del, string callerFilePath, string callerMemberName, int callerLineNumber)
        {
            Check.NotNull(del, null);

            string methodName = GetFriendlyMethodName(del.Method);
            if (!string.IsNullOrEmpty(methodName))
            {
                return methodName;
            }

            string callSiteName = GetCallSiteName(callerFilePath, callerMemberName, callerLineNumber);
            if (!string.IsNullOrEmpty(callSiteName))
            {
                return callSiteName;
            }

            // When none of the preferred options are available return the friendly type name for the delegate instead.
            return GetFriendlyTypeName(del.GetType());
        }

        /// <summary>
        /// Provides a friendly identifier for the specified class.
        /// Generic names are formatted nicely, e.g. "Dict&lt;String,Int32&gt;"
        /// </summary>
        public static string Name(Type type)
        {
            return GetFriendlyTypeName(Check.NotNull(type, null));
        }

        /// <summary>
        /// Provides a friendly identifier for the specified class.
        /// Generic names are formatted nicely, e.g. "Dict&lt;String,Int32&gt;"
        /// </summary>
        /// <typeparam name="T">The class or struct type to name.</typeparam>
        public static string Name<T>()
        {
            return Name(typeof(T));
        }

        /// <summary>
        /// Computes a friendly identifier for the specified method.
        /// Method names are generally safe to expose in observability scenarios.
        /// </summary>
        /// <param name="method">The method whose name should be computed</param>
        /// <returns>The friendly name, or <c>null</c> if the method's name is not safe to expose.</returns>
        private static string GetFriendlyMethodName(MethodInfo method)
        {
            if (_cachedNames.TryGetValue(method, out string cachedName))
            {
                return cachedName;
            }

            string methodName = method.Name;

            Match generatedMethodMatch = _generatedMethodNameRegex.Match(methodName);
            if (generatedMethodMatch.Success)
            {
                Group generatedNameCaptureGroup = generatedMethodMatch.Groups[1];
                if (generatedNameCaptureGroup.Success)
                {
                    // E.g. take "NotifyAuthSuccess" from "NotifyAuthSuccess>b__50_1"
                    methodName = generatedNameCaptureGroup.Value;
                }
                else
                {
                    _cachedNames.TryAdd(method, null); // null indicates a negative result
                    return null;
                }
            }

            string friendlyName = method.IsGenericMethod
                ? GetFriendlyGenericName(methodName, method.GetGenericArguments())
                : methodName;
            _cachedNames.TryAdd(method, friendlyName);
            return friendlyName;
        }

        /// <summary>
        /// Returns a function call site name suitable for use in logging,
        /// in case a safe name isn't available through reflection.
        /// </summary>
        /// <param name="callerFilePath">The caller's file path (e.g. &quot;/foo/bar/Foo.cs&quot;.
        /// Use the <see cref="CallerFilePathAttribute"/> attribute!</param>
        /// <param name="callerMemberName">The caller's member name (e.g. &quot;DoFoo&quot;).
        /// Use the <see cref="CallerMemberNameAttribute"/> attribute!</param>
        /// <param name="callerLineNumber">The caller's line in the source code (e.g. 42).
        /// Use the <see cref="CallerLineNumberAttribute"/> attribute!</param>
        /// <returns>The call-site name in the form "Foo:DoFoo:42", or null if the inputs are missing or insufficient.</returns>
        public static string GetCallSiteName(string callerFilePath, string callerMemberName, int callerLineNumber)
        {
            if (string.IsNullOrEmpty(callerFilePath)
             || string.IsNullOrEmpty(callerMemberName))
            {
                return null;
            }

            string fileName = Path.GetFileNameWithoutExtension(callerFilePath);

            return $"{fileName}:{callerMemberName}:{callerLineNumber}";
        }

        /// <summary>
        /// Computes a friendly identifier for the specified type.
        /// Type names are frequently safe to expose in observability scenarios.
        ///
        /// Generic class names are formatted nicely, e.g. "Dict&lt;Int32,String&gt;"
        /// </summary>
        /// <param name="type">The class or struct whose name should be computed</param>
        /// <returns>The friendly name, or <c>null</c> if the type's name is not safe to expose.</returns>
        private static string GetFriendlyTypeName(Type type)
        {
            if (_cachedNames.TryGetValue(type, out string cachedName))
            {
                return cachedName;
            }

            if (!type.IsGenericType)
            {
                _cachedNames.TryAdd(type, type.Name);
                return type.Name;
            }

            string rawName = type.Name;
            int backtickPosition = rawName.IndexOf('`');
            if (backtickPosition >= 0)
            {
                // e.g. "List`2" --> "List"
                rawName = rawName.Substring(0, backtickPosition);
            }

            string friendlyName = GetFriendlyGenericName(rawName, type.GenericTypeArguments);
            _cachedNames.TryAdd(type, friendlyName);
            return friendlyName;
        }

        /// <summary>
        /// Given a non-generic name and generic type arguments, produces a friendly name
        /// based on CLR rules. For example, "Dictionary" + [Int32, String] --> "Dictionary&lt;Int32,String&gt;"
        /// </summary>
        /// <param name="rawName">The unsafe class or method name. e.g. "Dictionary"</param>
        /// <param name="typeArguments">The generic arguments (e.g. [Int32, String])</param>
        /// <returns>The friendly name, e.g. "Dictionary&lt;Int32,String&gt;"</returns>
        private static string GetFriendlyGenericName(string rawName, Type[] typeArguments)
        {
            string args = string.Join(",", typeArguments.Select(GetFriendlyTypeName));
            return $"{rawName}<{args}>";
        }
    }
}

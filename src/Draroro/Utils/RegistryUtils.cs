using Google.Play.Games.Logging;
using Microsoft.Win32;
using System;

namespace Google.Draroro.Utils
{
    /// <summary>
    /// Static registry helpers; the explicit IRegistryUtils members at the bottom forward to them
    /// so callers can depend on an instance instead.
    /// </summary>
    public class RegistryUtils : IRegistryUtils
    {
        private static readonly Logger _log = Logger.ForEnclosingType();
        
        public RegistryUtils() { } // needed for DI hookup.

        /// <summary>
        /// Returns the value of the Windows registry entry if any.
        /// </summary>
        /// <param name="keyPath">The path to the key (e.g. @"Software\Magix")</param>
        /// <param name="name">The name of the value required within the key</param>
        /// <param name="defaultValue">The value to return if the key or value doesn't exist</param>
        /// <param name="registryHive">The registry hive to use</param>
        /// <param name="registryView">The registry view to use</param>
        /// <param name="expectedToExist">True if the key is expected to exist. Typically it's false only
        /// in (safe) registry-probing scenarios.</param>
        /// <returns>The value with the given name under the given registry key, or <paramref name="defaultValue"/>
        /// if any part of the key or value is missing. This method does not throw, even if the
        /// key or value does not exist; it will return the default.</returns>
        public static object GetRegistryValue(
            string keyPath, string name, object defaultValue,
            RegistryHive registryHive = RegistryHive.LocalMachine,
            RegistryView registryView = RegistryView.Registry64,
            bool expectedToExist = true)
        {
            try
            {
                using (RegistryKey key = GetRegistryKey(keyPath, registryHive, registryView, expectedToExist))
                {
                    // A null key is allowed in using and skips Dispose. GetValue returns
                    // defaultValue for a missing name; the ?? also covers a missing key or a
                    // stored null.
                    return key?.GetValue(name, defaultValue) ?? defaultValue;
                }
            }
            catch (Exception ex)
            {
                // Failures are swallowed either way; expectedToExist only decides whether they are
                // logged, so probes stay quiet.
                if (expectedToExist)
                {
                    _log.Error($"Error reading registry {registryHive}\\{keyPath}\\{name}: {ex}");
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Sets the registry entry to the specified value.
        /// </summary>
        /// <param name="keyPath">The path to the key (e.g. @"Software\Magix")</param>
        /// <param name="name">The name of the value to write within the key</param>
        /// <param name="value">The value to write. It will be converted to a string, so ensure a sensible ToString exists for it.</param>
        /// <param name="type">The <see cref="RegistryValueKind"/> of the value.</param>
        /// <param name="registryHive">The registry hive to use</param>
        /// <param name="registryView">The registry view to use</param>
        /// <returns>True if the value was written successfully; false if it failed.</returns>
        public static bool SetRegistryValue(
            string keyPath, string name, object value, RegistryValueKind type,
            RegistryHive registryHive = RegistryHive.LocalMachine,
            RegistryView registryView = RegistryView.Registry64)
        {
            try
            {
                // CreateSubKey opens the key if present or creates it, and it is writable because
                // SetValue needs write access. Both handles are disposed before returning.
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(registryHive, registryView))
                using (RegistryKey key = baseKey.CreateSubKey(keyPath, true))
                {
                    // A value that cannot be stored as the given kind throws here and becomes a
                    // false return, not an exception.
                    key.SetValue(name, value, type);
                    return true;
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Error writing registry {registryHive}\\{keyPath}\\{name}: {ex}");
            }

            return false;
        }

        /// <summary>
        /// Returns true if the specified key path exists in the registry.
        /// Does not throw; instead it returns false.
        /// </summary>
        /// <param name="keyPath">The path to the key (e.g. @"Software\Magix")</param>
        /// <param name="registryHive">The registry hive to use</param>
        /// <param name="registryView">The registry view to use</param>
        public static bool RegistryKeyExists(
            string keyPath,
            RegistryHive registryHive = RegistryHive.LocalMachine,
            RegistryView registryView = RegistryView.Registry64)
        {
            // This passes expectedToExist = true, so an access failure is logged; a missing key
            // simply yields null and false.
            using (RegistryKey key = GetRegistryKey(keyPath, registryHive, registryView))
            {
                return key != null;
            }
        }

        /// <summary>
        /// Returns a key in the registry, or null if it doesn't exist or there's an access error.
        /// Does not throw; instead, errors are logged and null returned. Any caller expecting a
        /// registry key should check the return value for null before proceeding.
        /// </summary>
        /// <param name="keyPath">The path to the key (e.g. @"Software\Magix")</param>
        /// <param name="registryHive">The registry hive to use</param>
        /// <param name="registryView">The registry view to use</param>
        /// <param name="expectedToExist">true if errors should be logged when the key doesn't exist.</param>
        /// <returns>The key for the given path, or null if it doesn't exist.</returns>
        public static RegistryKey GetRegistryKey(
            string keyPath,
            RegistryHive registryHive = RegistryHive.LocalMachine,
            RegistryView registryView = RegistryView.Registry64,
            bool expectedToExist = true)
        {
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(registryHive, registryView))
                {
                    // OpenSubKey returns null for a missing key rather than throwing, and opens it
                    // read-only. The returned key stays valid after baseKey is disposed; the
                    // caller owns it and must dispose it.
                    return baseKey.OpenSubKey(keyPath);
                }
            }
            catch (Exception ex)
            {
                // Reached only through exceptions such as access failures; a missing key returns
                // null above and is never logged.
                if (expectedToExist)
                {
                    _log.Error($"Error reading registry {registryHive}\\{keyPath}: {ex}");
                }
            }

            return null;
        }

        /// <summary>
        /// Creates a new key in the registry.
        /// Does not throw; instead, errors are logged and null returned.
        /// </summary>
        /// <param name="keyPath">The path to the key (e.g. @"Software\Magix")</param>
        /// <param name="writable">Whether to open the key for writing (default: false, for read-only).</param>
        /// <param name="registryHive">The registry hive to use</param>
        /// <param name="registryView">The registry view to use</param>
        /// <returns>The key for the given path, or null if it could not be created.</returns>
        public static RegistryKey CreateRegistryKey(
            string keyPath,
            bool writable = false,
            RegistryHive registryHive = RegistryHive.LocalMachine,
            RegistryView registryView = RegistryView.Registry64)
        {
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(registryHive, registryView))
                {
                    // An existing key is opened rather than replaced. The caller owns the returned
                    // key and must dispose it.
                    return baseKey.CreateSubKey(keyPath, writable);
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Error reading registry {registryHive}\\{keyPath}: {ex}");
            }

            return null;
        }

        /// <summary>
        /// Deletes the subkey and all the keys below it in the registry, recursively.
        /// </summary>
        /// <param name="keyPath">The path to the key (e.g. @"Software\Magix")</param>
        /// <param name="throwOnMissing">If true, throw when the specified key does not exist.</param>
        /// <param name="registryHive">The registry hive to use</param>
        /// <param name="registryView">The registry view to use</param>
        public static void DeleteRegistryKey(
            string keyPath,
            bool throwOnMissing = true,
            RegistryHive registryHive = RegistryHive.LocalMachine,
            RegistryView registryView = RegistryView.Registry64)
        {
            // There is no try here, unlike the other helpers, so access errors and, with
            // throwOnMissing, a missing key propagate to the caller.
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(registryHive, registryView))
            {
                baseKey.DeleteSubKeyTree(keyPath, throwOnMissing);
            }
        }

        public static Version WindowsOsVersion
        {
            get
            {
                // Missing or unparsable fields become 0. Example: major 10, minor 0, build 19045
                // and UBR 3803 give 10.0.19045.3803. Each read hits the registry four times;
                // nothing is cached.
                return new Version(
                    GetRegistryVersion("CurrentMajorVersionNumber"),
                    GetRegistryVersion("CurrentMinorVersionNumber"),
                    GetRegistryVersion("CurrentBuildNumber"),
                    GetRegistryVersion("UBR"));
            }
        }

        /// <summary>
        /// When we read the registry using basic techniques, sometimes we get a string
        /// rather than an integer. This method is just a quick convenience for converting
        /// the string into an integer.
        /// </summary>
        private static int GetRegistryVersion(string field)
        {
            // A null default lets a missing value be told apart from a stored one.
            object version = GetRegistryValue(
                @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", field, null);

            if (version == null)
            {
                _log.Warn($"Missing registry version field {field}");
                return 0;
            }

            // ToString covers both a boxed int and a string, e.g. "19045" becomes 19045; anything
            // non-numeric falls through to the warning and 0.
            if (int.TryParse(version.ToString(), out int ret))
            {
                // A simple cast will return the string in some cases, so parse when possible.
                return ret;
            }

            _log.Warn($"Invalid registry {field} value: {version}");

            return 0;
        }

        /// <summary>
        /// These explicit members pass every argument on, so callers using the interface get the
        /// defaults declared on IRegistryUtils, not the ones on the static methods.
        /// </summary>
        object IRegistryUtils.GetRegistryValue(
            string keyPath, string name, object defaultValue,
            RegistryHive registryHive,
            RegistryView registryView,
            bool expectedToExist)
            => GetRegistryValue(keyPath, name, defaultValue, registryHive, registryView, expectedToExist);

        RegistryKey IRegistryUtils.GetRegistryKey(
            string keyPath, RegistryHive registryHive, RegistryView registryView, bool expectedToExist)
            => GetRegistryKey(keyPath, registryHive, registryView, expectedToExist);

        bool IRegistryUtils.SetRegistryValue(
            string keyPath, string name, object value, RegistryValueKind type,
            RegistryHive registryHive,
            RegistryView registryView)
            => SetRegistryValue(keyPath, name, value, type, registryHive, registryView);

        bool IRegistryUtils.RegistryKeyExists(
            string keyPath,
            RegistryHive registryHive,
            RegistryView registryView)
            => RegistryKeyExists(keyPath, registryHive, registryView);

        RegistryKey IRegistryUtils.CreateRegistryKey(
            string keyPath,
            bool writable,
            RegistryHive registryHive,
            RegistryView registryView)
            => CreateRegistryKey(keyPath, writable, registryHive, registryView);

        void IRegistryUtils.DeleteRegistryKey(
            string keyPath,
            bool throwOnMissing,
            RegistryHive registryHive,
            RegistryView registryView)
            => DeleteRegistryKey(keyPath, throwOnMissing, registryHive, registryView);

        Version IRegistryUtils.WindowsOsVersion => WindowsOsVersion;
    }
}

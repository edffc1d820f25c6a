/*
 * Declares registry helpers that address a key by its path string together with a hive and a view.
 * Each defaults to the 64-bit view of the local machine hive. The interface also exposes the
 * Windows version.
 */
using Microsoft.Win32;
using System;

namespace Google.Draroro.Utils
{
    /// <summary>
    /// The instance interface of <see cref="RegistryUtils"/>, for mocking and dependency injection.
    /// </summary>
    public interface IRegistryUtils
    {
        object GetRegistryValue(
            string keyPath, string name, object defaultValue,
            RegistryHive registryHive = RegistryHive.LocalMachine,
            RegistryView registryView = RegistryView.Registry64,
            bool expectedToExist = true);

        /// <summary>
        /// Returns the platform RegistryKey type, not IRegistryKey, so callers of this and of
        /// CreateRegistryKey work with Microsoft.Win32 keys directly.
        /// </summary>
        RegistryKey GetRegistryKey(
            string keyPath,
            RegistryHive registryHive = RegistryHive.LocalMachine,
            RegistryView registryView = RegistryView.Registry64,
            bool expectedToExist = true);

        bool SetRegistryValue(
            string keyPath, string name, object value, RegistryValueKind type,
            RegistryHive registryHive = RegistryHive.LocalMachine,
            RegistryView registryView = RegistryView.Registry64);

        bool RegistryKeyExists(
            string keyPath,
            RegistryHive registryHive = RegistryHive.LocalMachine,
            RegistryView registryView = RegistryView.Registry64);

        RegistryKey CreateRegistryKey(
            string keyPath,
            bool writable = false,
            RegistryHive registryHive = RegistryHive.LocalMachine,
            RegistryView registryView = RegistryView.Registry64);

        /// <summary>
        /// throwOnMissing defaults to true, so a caller must opt out of an exception when the key
        /// is absent.
        /// </summary>
        void DeleteRegistryKey(
            string keyPath,
            bool throwOnMissing = true,
            RegistryHive registryHive = RegistryHive.LocalMachine,
            RegistryView registryView = RegistryView.Registry64);

        Version WindowsOsVersion { get; }
    }
}

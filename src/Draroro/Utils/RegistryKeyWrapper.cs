/*
 * Adapts a registry key to IRegistryKey by forwarding every call to it, and wraps each subkey it
 * opens or creates so that callers stay on the interface.
 */
using Microsoft.Win32;

namespace Google.Draroro.Utils
{
    /// <summary>
    /// A wrapper for a <see cref="RegistryKey"/> that exposes it through <see cref="IRegistryKey"/>.
    /// </summary>
    public class RegistryKeyWrapper : IRegistryKey
    {
        private readonly RegistryKey _key;

        public RegistryKeyWrapper(RegistryKey key)
        {
            _key = key;
        }

        public object GetValue(string name, object defaultValue) => _key.GetValue(name, defaultValue);

        public void SetValue(string name, object value, RegistryValueKind valueKind) =>
            _key.SetValue(name, value, valueKind);

        public IRegistryKey OpenSubKey(string name) => Wrap(_key.OpenSubKey(name));

        public IRegistryKey CreateSubKey(string subkey, bool writable) => Wrap(_key.CreateSubKey(subkey, writable));

        public void DeleteSubKeyTree(string subkey, bool throwOnMissingSubKey) =>
            _key.DeleteSubKeyTree(subkey, throwOnMissingSubKey);

        /// <summary>
        /// Closes only the wrapped key; wrappers returned for subkeys hold their own keys and stay
        /// open.
        /// </summary>
        public void Dispose() => _key.Dispose();

        /// <summary>
        /// Passes null through, so a missing subkey yields null rather than a wrapper around null.
        /// </summary>
        private static IRegistryKey Wrap(RegistryKey key) => key == null ? null : new RegistryKeyWrapper(key);
    }
}

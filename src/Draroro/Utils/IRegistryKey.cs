/*
 * Wraps the operations on one registry key behind an interface, so code can read, write, open,
 * create or delete keys and dispose the key afterwards.
 */
using Microsoft.Win32;
using System;

namespace Google.Draroro.Utils
{
    /// <summary>
    /// A key of the Windows registry.
    /// </summary>
    /// <see cref="RegistryKeyWrapper"/>
    public interface IRegistryKey : IDisposable
    {
        object GetValue(string name, object defaultValue);

        void SetValue(string name, object value, RegistryValueKind valueKind);

        IRegistryKey OpenSubKey(string name);

        IRegistryKey CreateSubKey(string subkey, bool writable);

        void DeleteSubKeyTree(string subkey, bool throwOnMissingSubKey);
    }
}

using Microsoft.Win32;

namespace Google.Draroro.Utils
{
    /// <summary>
    /// A wrapper for the standard <see cref="RegistryKey"/> class that simply hides the static access into
    /// a normal interface for mocking and dependency injection.
    /// </summary>
    /// <see cref="RegistryKey"/>
    public class RegistryWrapper : IRegistry
    {
        public IRegistryKey ClassesRoot { get; } = new RegistryKeyWrapper(Microsoft.Win32.Registry.ClassesRoot);
        public IRegistryKey CurrentConfig { get; } = new RegistryKeyWrapper(Microsoft.Win32.Registry.CurrentConfig);
        public IRegistryKey CurrentUser { get; } = new RegistryKeyWrapper(Microsoft.Win32.Registry.CurrentUser);
        public IRegistryKey LocalMachine { get; } = new RegistryKeyWrapper(Microsoft.Win32.Registry.LocalMachine);
        public IRegistryKey PerformanceData { get; } = new RegistryKeyWrapper(Microsoft.Win32.Registry.PerformanceData);
        public IRegistryKey Users { get; } = new RegistryKeyWrapper(Microsoft.Win32.Registry.Users);
    }
}

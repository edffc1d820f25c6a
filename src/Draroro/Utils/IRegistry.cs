namespace Google.Draroro.Utils
{
    /// <summary>
    /// The root keys of the Windows registry.
    /// </summary>
    /// <see cref="RegistryWrapper"/>
    public interface IRegistry
    {
        IRegistryKey ClassesRoot { get; }
        IRegistryKey CurrentConfig { get; }
        IRegistryKey CurrentUser { get; }
        IRegistryKey LocalMachine { get; }
        IRegistryKey PerformanceData { get; }
        IRegistryKey Users { get; }
    }
}

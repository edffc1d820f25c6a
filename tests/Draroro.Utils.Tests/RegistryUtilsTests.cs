/*
 * Checks that each RegistryUtils call falls back when no Windows registry is present. Reads return
 * their defaults or null, and writes return false and log an error. The OS version comes back as
 * all zeros with a warning, and deleting a key throws.
 */
using System;
using Microsoft.Win32;
using Xunit;

namespace Google.Draroro.Utils.Tests
{
    /// <summary>
    /// Without a Windows registry, every call takes its error path.
    /// </summary>
    public class RegistryUtilsTests
    {
        private readonly IRegistryUtils _registryUtils = new RegistryUtils();

        [Fact]
        public void Reads_give_their_defaults_and_writes_fail_without_a_registry()
        {
            // Created before the calls so that its writer is registered while they log. Disposing
            // it at the end of the test unregisters it.
            using var log = new TestLog();

            Assert.Equal("default", _registryUtils.GetRegistryValue(@"Software\Google", "Name", "default"));
            Assert.Equal("default", _registryUtils.GetRegistryValue(@"Software\Google", "Name", "default",
                expectedToExist: false));
            Assert.Null(_registryUtils.GetRegistryKey(@"Software\Google"));
            Assert.False(_registryUtils.RegistryKeyExists(@"Software\Google"));
            Assert.Null(_registryUtils.CreateRegistryKey(@"Software\Google", true));
            Assert.False(_registryUtils.SetRegistryValue(@"Software\Google", "Name", 1, RegistryValueKind.DWord));
            Assert.Equal(new Version(0, 0, 0, 0), _registryUtils.WindowsOsVersion);

            // The failed write names the full path, so a relative key path is taken under
            // LocalMachine and the value name is appended to it.
            Assert.Contains(log.Lines, line => line.Contains(@"ERROR RegistryUtils: Error writing registry LocalMachine\Software\Google\Name"));
            Assert.Contains(log.Lines, line => line.Contains("WARN  RegistryUtils: Missing registry version field UBR"));
        }

        [Fact]
        public void DeleteRegistryKey_throws_without_a_registry()
        {
            Assert.Throws<PlatformNotSupportedException>(() => _registryUtils.DeleteRegistryKey(@"Software\Google"));
        }
    }
}

/*
 * Checks that the installer's after-install step writes a SolarMon value under the machine Run
 * key, pointing to SolarUI.exe in the folder of the installed assembly, using Mono's registry.
 */
using System.Collections;
using System.Configuration.Install;
using Microsoft.Win32;
using Xunit;

namespace InstallClass.Tests
{
    public class InstallerTests
    {
        // Calls the installer as installutil does.
        class Host : Installer1
        {
            /// <summary>
            /// OnAfterInstall is protected, so this subclass exposes it; the empty Hashtable is
            /// passed as its saved state.
            /// </summary>
            public void AfterInstall() { OnAfterInstall(new Hashtable()); }
        }

        const string Run = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        [Fact]
        public void InstallRegistersSolarUIBesideTheAssemblyToStartAtLogon()
        {
            // The Run key always exists on Windows; Mono's registry needs it made first.
            Registry.LocalMachine.CreateSubKey(Run).Close();
            Host Installer = new Host();
            Installer.Context = new InstallContext();
            // The expected value joins this folder and SolarUI.exe with a backslash, even for a
            // Unix path.
            Installer.Context.Parameters["assemblypath"] = "/opt/SolarMon/InstallClass.dll";
            Installer.AfterInstall();
            using (RegistryKey Key = Registry.LocalMachine.OpenSubKey(Run, true))
            {
                Assert.Equal(@"/opt/SolarMon\SolarUI.exe", Key.GetValue("SolarMon"));
                // Deleting the value keeps it from remaining for later runs.
                Key.DeleteValue("SolarMon");
            }
        }
    }
}

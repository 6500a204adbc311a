/*
 * Writes and removes the product's entry in the machine-wide uninstall list, and checks the
 * machine for .NET Framework 4.8, .NET 6 and a given update. RegisterApplication writes the key
 * that ExistingInstallation later reads and copies the running installer to an uninstall.exe that
 * the entry points at. UnregisterApplication reads that key's install folder, then deletes the
 * key. The .NET 6 and update checks run external commands through ProcessHelpers.Exec and scan
 * each output line, so they share its one-process-at-a-time rule; each check prints any exception
 * and reports not installed unless a match was already seen.
 */
using System;
using System.Globalization;
using System.IO;
using Microsoft.Win32;
using OpenTap.SmartInstaller;
using OpenTap.Installer;
using System.Linq;

namespace OpenTap.Installer
{
    public static class WindowsRegistryHelper
    {
        // Reference: https://docs.microsoft.com/en-us/dotnet/framework/migration-guide/how-to-determine-which-versions-are-installed#minimum-version
        const int net48release = 528000;

        /// <summary>
        /// Registers the application in the Windows add/remove programs (uninstall) list
        /// </summary>
        /// <param name="configuration">The installer configuration</param>
        /// <param name="viewModel">The InstallerViewModel</param>
        public static void RegisterApplication(InstallerConfiguration configuration, InstallerViewModel viewModel)
        {
            // Same key name that the SMARTINSTALLER and INNO lookups in ExistingInstallation read;
            // CreateSubKey opens it for writing, creating it if needed.
            using var reg = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\{" + configuration.ID + "}_is1");
            if (null == reg) throw new Exception("Failed to register application in Add/Remove Programs.");
            
            // The uninstaller lives in a folder named after configuration.ID under the common
            // application data folder, with forward slashes turned into backslashes.
            var uninstallPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), configuration.ID + @"\uninstall.exe").Replace("/", "\\");
            var iconPath = Path.Combine(Path.GetDirectoryName(uninstallPath), "SetupIcon.ico");
            reg.SetValue("DisplayName", configuration.Name);
            // The --uninstall argument is what sets IsUninstall in InstallerViewModel when this
            // copy is run from the uninstall list.
            reg.SetValue("UninstallString", $@"""{uninstallPath}"" --uninstall");
            reg.SetValue("QuietUninstallString", $@"""{uninstallPath}"" --uninstall");
            // The folder is written under two names because the SMARTINSTALLER lookup reads
            // InstallLocation and the INNO lookup reads the other value.
            reg.SetValue("InstallLocation", viewModel.Destination.Replace("/", "\\") ?? "");
            reg.SetValue("Inno Setup CodeFile: InstallDir", viewModel.Destination.Replace("/", "\\") ?? "");
            reg.SetValue("InstallDate", DateTime.Today.ToString("yyyyMMdd"));
            reg.SetValue("DisplayIcon", iconPath);
            reg.SetValue("Publisher", configuration.Publisher);
            reg.SetValue("HelpLink", configuration.URL);
            reg.SetValue("NoModify", 1);
            reg.SetValue("NoRepair", 1);       
            // Stored as the enum name so the SMARTINSTALLER lookup can parse it back with
            // Enum.Parse.
            reg.SetValue("Bitness", viewModel.InstallationOption.ToString());

            // A missing or unparsable package only leaves out the version values; registration
            // continues.
            try
            {
                var package = Package.FromXml(Path.Combine(viewModel.Destination, "Packages/OpenTAP/package.xml"));
                if (package != null && SemanticVersion.TryParse(package.Version, out var v))
                {
                    reg.SetValue("DisplayVersion", v.ToString());
                    reg.SetValue("VersionMajor", v.Major);
                    reg.SetValue("VersionMinor", v.Minor);
                }
            }
            catch
            {
            }
            
            try
            {
                long totalSize = 0L;
                var d = new DirectoryInfo(viewModel.Destination);
                foreach (var fi in d.GetFiles("*", SearchOption.AllDirectories))
                {
                    totalSize += fi.Length;
                }
                // Converted to kilobytes: 5,242,880 bytes of files is stored as 5120.
                reg.SetValue("EstimatedSize", totalSize / 1024, RegistryValueKind.DWord);
            }
            catch
            {
            }
            
            if (!Directory.Exists(Path.GetDirectoryName(uninstallPath))) Directory.CreateDirectory(Path.GetDirectoryName(uninstallPath));            
            // Copies the running installer over any earlier uninstall.exe, taking the path from
            // MainWindow.ViewModel; the icon below is copied from a relative path, resolved
            // against the current working directory.
            Utils.Retry(() => File.Copy(MainWindow.ViewModel.InstallerPath.Trim(new[] { '\"' }), uninstallPath, true), null, 5, 100, () => { Console.WriteLine("Retry copy file: "+ MainWindow.ViewModel.InstallerPath); });
            Utils.Retry(() => File.Copy("SetupIcon.ico", iconPath, true), null, 5, 100, () => { Console.WriteLine("Retry copy setup icon."); });
        }

        /// <summary>
        /// Unregisters the smart installer in the Windows add/remove programs (uninstall) list
        /// </summary>
        /// <param name="configuration">The installer configuration</param>
        public static string UnregisterApplication(InstallerConfiguration configuration)
        {
            // Returns null without touching the registry when there is no configuration.
            if (null == configuration) return null;

            // Opens the key with CreateSubKey, so it exists when DeleteSubKeyTree runs;
            // InstallLocation is read before the delete and is null if the value was absent.
            using var key = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\{" + configuration.ID + "}_is1");
            var installLocation = key.GetValue("InstallLocation")?.ToString();
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\{" + configuration.ID + "}_is1");

            return installLocation;
        }

        /// <summary>
        /// Checks if Net 4.8 is installed on the local machine
        /// </summary>
        /// <returns>True if installed, false if not</returns> 
        public static bool IsNet48Installed()
        {
            try
            {
                using (RegistryKey ndpKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
                {
                    // A missing Release value counts as 0 and gives false; a missing key leaves
                    // ndpKey null, throws, and also ends in false.
                    if ((int)(ndpKey.GetValue("Release") ?? 0) >= net48release)
                        return true;
                    else
                        return false;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                // Cannot determine if installed or not, so we assume not.
                return false;
            }
        }

        /// <summary>
        /// Checks if .NET 6 is installed on the local machine
        /// Using https://docs.microsoft.com/en-us/dotnet/core/install/how-to-detect-installed-versions?pivots=os-windows
        /// </summary>
        /// <param name="request32bit">Checked for 32-bit (x86) .NET 6 or not</param>
        /// <returns>True if installed, false if not</returns> 
        public static bool IsNet6Installed(bool request32bit)
        {
            var installed = false;
            try
            {
                var dotnet = "dotnet";
                // IntPtr.Size 8 means this process is 64-bit. Then the x86 dotnet.exe is found by
                // swapping "Program Files" for "Program Files (x86)" in the program files path,
                // and the x64 one sits directly under it. A 32-bit process runs plain "dotnet" as
                // found through PATH.
                if (request32bit && IntPtr.Size == 8)
                {
                    var x86path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).Replace("Program Files", "Program Files (x86)"), @"dotnet\dotnet.exe");
                    if (!File.Exists(x86path))
                        return false;
                    else
                        dotnet = x86path;
                }

                else if (IntPtr.Size == 8)
                {
                    var x64path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"dotnet\dotnet.exe");
                    if (!File.Exists(x64path))
                        return false;
                    else
                        dotnet = x64path;
                }

                // Any line on either stream that contains "6." counts as a match, so
                // "Microsoft.NETCore.App 6.0.0 [...]" sets installed; the runtime list and the SDK
                // list are checked one after the other.
                ProcessHelpers.Exec(dotnet, "--list-runtimes", (b, s) =>
                {
                    if (s?.Contains("6.") == true)
                    {
                        installed = true;
                    }
                });
                ProcessHelpers.Exec(dotnet, "--list-sdks", (b, s) =>
                {
                    if (s?.Contains("6.") == true)
                    {
                        installed = true;
                    }
                });
                
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                // Cannot determine if installed or not, so we assume not.
            }

            return installed;
        }

        public static bool IsKbInstalled(string kb)
        {
            var isInstalled = false;
            try
            {
                ProcessHelpers.Exec("wmic", "qfe get Hotfixid", (b, s) =>
                {
                    if (s == null) return;
                    // Trimming removes padding and the line terminator that ReadLines keeps, so
                    // "KB123   \r\n" then matches "kb123" case-insensitively.
                    s = s.Trim();

                    if (string.Compare(s, kb, true, CultureInfo.InvariantCulture) == 0)
                    {
                        isInstalled = true;
                    }
                });                
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                // Cannot determine if installed or not, so we assume not.
            }

            return isInstalled;
        }

    }
}

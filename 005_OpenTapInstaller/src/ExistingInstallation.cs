/*
 * Finds an earlier installation of the configured product in the Windows registry, and can run its
 * uninstaller and delete its registry key. GetExistingInstallation tries three lookups in a fixed
 * order (SMARTINSTALLER, then INNO, then WIX) and takes the first non-null result. When that
 * result has a folder, it then replaces the registry version with the one in the folder's OpenTAP
 * package.xml. The SMARTINSTALLER and INNO lookups read the same uninstall key, built from
 * configuration.ID, but require different value names; the WIX lookup scans every uninstall subkey
 * instead. UninstallInstallation and RemoveInstallationKey then act on the Type, UninstallString
 * and RegistryKey that the lookup filled in.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using OpenTap.SmartInstaller;

namespace OpenTap.Installer
{
    public class ExistingInstallation
    {
        public enum ExistingInstallationType { WIX, INNO, SMARTINSTALLER };

        public ExistingInstallationType Type { get; set; }
        public string Version { get; set; }
        public string Location { get; set; }
        public string UninstallString { get; set; }
        public InstallationOption Bitness { get; set; }
        /// <summary>
        /// Full key name including its hive, such as "HKEY_LOCAL_MACHINE\Software\...", which
        /// RemoveInstallationKey splits back into hive and subkey; only the INNO and WIX lookups
        /// set it.
        /// </summary>
        private string RegistryKey { get; set; }

        /// <summary>
        /// Checks HKEY_CURRENT_USER first and HKEY_LOCAL_MACHINE second, so when both hives hold an
        /// UninstallString the machine-wide values replace the per-user instance. A hive that has
        /// an UninstallString but no InstallLocation makes the method return null at once, dropping
        /// any per-user result. GetExistingInstallation then moves on to the INNO lookup.
        /// </summary>
        private static ExistingInstallation GetExistingSmartInstallerInstallation(InstallerConfiguration configuration)
        {
            ExistingInstallation existingInstallation = null;
            try
            {
                // With an ID of abc this is ...\Uninstall\{abc}_is1; Path.Combine puts the hive
                // name in front, giving the full key name that Registry.GetValue expects.
                var path = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{" + configuration.ID + "}_is1";
                if (Registry.GetValue(Path.Combine("HKEY_CURRENT_USER", path), "UninstallString", null) != null)
                {
                    var location = Registry.GetValue(Path.Combine("HKEY_CURRENT_USER", path), "InstallLocation", null);
                    if (location == null) return null;
                    existingInstallation = new ExistingInstallation();
                    existingInstallation.Location = location.ToString();
                    existingInstallation.Version = Registry.GetValue(Path.Combine("HKEY_CURRENT_USER", path), "DisplayVersion", null).ToString();
                    existingInstallation.UninstallString = Registry.GetValue(Path.Combine("HKEY_CURRENT_USER", path), "UninstallString", null).ToString();
                    // Parsed case-insensitively, so the InstallationOption name that
                    // RegisterApplication stores with ToString maps back to the same value.
                    existingInstallation.Bitness = (InstallationOption)Enum.Parse(typeof(InstallationOption), Registry.GetValue(Path.Combine("HKEY_CURRENT_USER", path), "Bitness", null).ToString(), true);
                }
                if (Registry.GetValue(Path.Combine("HKEY_LOCAL_MACHINE", path), "UninstallString", null) != null)
                {
                    var location = Registry.GetValue(Path.Combine("HKEY_LOCAL_MACHINE", path), "InstallLocation", null);
                    if (location == null) return null;
                    existingInstallation = new ExistingInstallation();
                    existingInstallation.Location = location.ToString();
                    existingInstallation.Version = Registry.GetValue(Path.Combine("HKEY_LOCAL_MACHINE", path), "DisplayVersion", null).ToString();
                    existingInstallation.UninstallString = Registry.GetValue(Path.Combine("HKEY_LOCAL_MACHINE", path), "UninstallString", null).ToString();
                    existingInstallation.Bitness = (InstallationOption)Enum.Parse(typeof(InstallationOption), Registry.GetValue(Path.Combine("HKEY_LOCAL_MACHINE", path), "Bitness", null).ToString(), true);
                }
            }
            catch
            {
            }

            // Any failing read, such as a missing DisplayVersion or Bitness whose ToString throws,
            // is swallowed by the empty catch; an instance assigned before the failure still comes
            // back here with the fields read so far.
            if (existingInstallation != null)
            {
                existingInstallation.Type = ExistingInstallationType.SMARTINSTALLER;
            }
            return existingInstallation;
        }

        /// <summary>
        /// Reads the same key as the SMARTINSTALLER lookup, again letting HKEY_LOCAL_MACHINE
        /// override HKEY_CURRENT_USER. It takes the folder from the "Inno Setup CodeFile:
        /// InstallDir" value and records the full key name for RemoveInstallationKey, and it leaves
        /// Bitness unset.
        /// </summary>
        private static ExistingInstallation GetExistingInnoInstallation(InstallerConfiguration configuration)
        {
            ExistingInstallation existingInstallation = null;

            try
            {
                var path = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{" + configuration.ID + "}_is1";
                if (Registry.GetValue(Path.Combine("HKEY_CURRENT_USER", path), "UninstallString", null) != null)
                {
                    existingInstallation = new ExistingInstallation();
                    existingInstallation.Location = Registry.GetValue(Path.Combine("HKEY_CURRENT_USER", path), "Inno Setup CodeFile: InstallDir", null).ToString();
                    existingInstallation.Version = Registry.GetValue(Path.Combine("HKEY_CURRENT_USER", path), "DisplayVersion", null).ToString();
                    existingInstallation.UninstallString = Registry.GetValue(Path.Combine("HKEY_CURRENT_USER", path), "UninstallString", null).ToString();
                    existingInstallation.RegistryKey = Path.Combine("HKEY_CURRENT_USER", path);
                }
                if (Registry.GetValue(Path.Combine("HKEY_LOCAL_MACHINE", path), "UninstallString", null) != null)
                {
                    existingInstallation = new ExistingInstallation();
                    existingInstallation.Location = Registry.GetValue(Path.Combine("HKEY_LOCAL_MACHINE", path), "Inno Setup CodeFile: InstallDir", null).ToString();
                    existingInstallation.Version = Registry.GetValue(Path.Combine("HKEY_LOCAL_MACHINE", path), "DisplayVersion", null).ToString();
                    existingInstallation.UninstallString = Registry.GetValue(Path.Combine("HKEY_LOCAL_MACHINE", path), "UninstallString", null).ToString();
                    existingInstallation.RegistryKey = Path.Combine("HKEY_LOCAL_MACHINE", path);
                }
            }
            catch
            {
            }

            if (existingInstallation != null)
            {
                existingInstallation.Type = ExistingInstallationType.INNO;
            }
            return existingInstallation;
        }

        /// <summary>
        /// Searches HKEY_LOCAL_MACHINE before HKEY_CURRENT_USER, and within each hive the
        /// Wow6432Node list before the native one; the first subkey that passes both checks is
        /// returned.
        /// </summary>
        private static ExistingInstallation GetExistingWixInstallation()
        {
            //WIX download install package support!!
            string[] bitness = { @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall", @"Software\Microsoft\Windows\CurrentVersion\Uninstall" };
            RegistryKey[] searchHive = { Registry.LocalMachine, Registry.CurrentUser };
            try
            {
                foreach (var hive in searchHive)
                {
                    foreach (var bit in bitness)
                    {
                        using var bitKey = hive.OpenSubKey(bit);
                        foreach (var x in bitKey?.GetSubKeyNames() ?? new string[0])
                        {
                            // The per-subkey try means one unreadable entry only skips that entry
                            // instead of ending the scan.
                            try
                            {
                                var upgradeKey = Registry.GetValue(Path.Combine(Path.Combine(hive.Name, bit), x), "BundleUpgradeCode", null) as string[];
                                // BundleUpgradeCode is read as a multi-string value; only its
                                // first element is compared with the fixed code, and a value of
                                // any other type gives null and skips the key.
                                if (upgradeKey == null || upgradeKey.FirstOrDefault() != "{C927B44F-DB0F-4219-BB6F-83617592CAF6}")
                                {
                                    continue;
                                }
                                var uninstallString = Registry.GetValue(Path.Combine(Path.Combine(hive.Name, bit), x), "QuietUninstallString", null);
                                var displayVersion = Registry.GetValue(Path.Combine(Path.Combine(hive.Name, bit), x), "DisplayVersion", null);
                                // The quiet uninstall command must mention the subkey name itself.
                                // No Location is set, so GetExistingInstallation does not read
                                // package.xml for this result.
                                if (uninstallString is string str && str.Contains(x))
                                {
                                    return new ExistingInstallation
                                    {
                                        Version = displayVersion as string,
                                        UninstallString = str,
                                        Type = ExistingInstallationType.WIX,
                                        RegistryKey = Path.Combine(Path.Combine(hive.Name, bit), x)
                                    };
                                }
                            }
                            catch { }
                        }
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// The null-coalescing chain runs a later lookup only when every earlier one returned null.
        /// </summary>
        public static ExistingInstallation GetExistingInstallation(InstallerConfiguration configuration)
        {
            var existingInstallation = GetExistingSmartInstallerInstallation(configuration) ??
                GetExistingInnoInstallation(configuration) ??
                GetExistingWixInstallation();

            if (existingInstallation != null && existingInstallation.Location != null)
            {
                // Trims quotes so a quoted InstallLocation still forms a usable path; a package
                // read here wins over DisplayVersion from the registry.
                var packageVersion = Package.FromXml(Path.Combine(existingInstallation.Location.Trim('\"'), "Packages/OpenTAP/package.xml"));
                if (packageVersion != null)
                {
                    existingInstallation.Version = packageVersion.Version;
                }
            }

            return existingInstallation;
        }

        public int UninstallInstallation(Action<bool, string> logCallback)
        {
            // A Type outside the three cases runs nothing.
            switch (Type)
            {
                case ExistingInstallationType.WIX:
                    {
                        // Runs through cmd /c because the WIX UninstallString is a
                        // QuietUninstallString, a whole command line with its own arguments,
                        // whereas the other two types pass it as the program to start.
                        ProcessHelpers.Exec("cmd", "/c " + UninstallString, logCallback);
                        break;
                    }
                case ExistingInstallationType.INNO:
                    {
                        ProcessHelpers.Exec(UninstallString, @"/VERYSILENT /NORESTART /SUPPRESSMSGBOXES", logCallback);
                        break;
                    }
                case ExistingInstallationType.SMARTINSTALLER:
                    {
                        ProcessHelpers.Exec(UninstallString, "--quiet", logCallback);
                        break;
                    }
            }

            // Returns 0 whatever the uninstaller's exit code; the uninstaller's output reaches the
            // caller only through logCallback.
            return 0;
        }

        public void RemoveInstallationKey()
        {
            // Strips the hive name plus its backslash. For example, "HKEY_CURRENT_USER\Software\X"
            // has 17 + 1 characters removed, leaving "Software\X" for DeleteSubKeyTree.
            if (RegistryKey.StartsWith("HKEY_CURRENT_USER"))
            {
                Registry.CurrentUser.DeleteSubKeyTree(RegistryKey.Substring("HKEY_CURRENT_USER".Length + 1));
            }
            else if (RegistryKey.StartsWith("HKEY_LOCAL_MACHINE"))
            {
                Registry.LocalMachine.DeleteSubKeyTree(RegistryKey.Substring("HKEY_LOCAL_MACHINE".Length + 1));
                
            }
        }
    }            
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using OpenTap.SmartInstaller;

namespace OpenTap.Installer
{
    /// <summary>
    /// Detecting is the value used before the kind of install has been determined.
    /// </summary>
    public enum InstallationType { Fresh, Upgrade, Repair, Detecting }

    public class ViewOptionGroup
    {
        public string Name { get; set; }
        public List<ViewOption> Options { get; set; }
    }

    public class ViewOption
    {
        public Option Option { get; set; }
        public bool Checked { get; set; }
    }

    /// <summary>
    /// The choices of one run of the installer, shared by the pages. The constructor reads the
    /// command line and looks for an existing installation.
    /// </summary>
    public class InstallerViewModel
    {
        public bool IsUninstall { get; set; }
        public bool IsQuiet { get; set; }
        public string InstallerPath { get; set; }
        public string Destination { get; set; }
        /// <summary>
        /// Removes the existing installation folder first, or on uninstall the installed folder.
        /// </summary>
        public bool CleanInstall { get; set; }
        /// <summary>
        /// Keeps the existing OpenTAP; when false, OpenTAP is unpacked into the destination.
        /// </summary>
        public bool KeepExisting { get; set; }
        public ExistingInstallation ExistingInstallation { get; set; }
        public InstallationOption InstallationOption { get; set; }
        public bool Is64BitSupported { get; set; }
        public List<ViewOptionGroup> OptionGroups { get; set; }

        public InstallerViewModel(string[] args, InstallerConfiguration configuration)
        {
            IsUninstall = args.Contains("--uninstall");
            IsQuiet = args.Contains("--quiet");
            InstallerPath = Assembly.GetEntryAssembly()?.Location;
            Is64BitSupported = Environment.Is64BitOperatingSystem;
            ExistingInstallation = ExistingInstallation.GetExistingInstallation(configuration);
            // Only an installation with a folder can be kept: a WiX one has none.
            KeepExisting = ExistingInstallation?.Location != null;

            // An installation keeps its bitness; a new one takes x64 when both the machine and the
            // configuration have it.
            if (configuration.OpenTap.Count == 0)
                InstallationOption = InstallationOption.NoTap;
            else if (ExistingInstallation != null && ExistingInstallation.Bitness != InstallationOption.None)
                InstallationOption = ExistingInstallation.Bitness;
            else
                InstallationOption = Is64BitSupported && configuration.OpenTap.Any(o => string.Equals(o.Architecture, "x64", StringComparison.OrdinalIgnoreCase)) ? InstallationOption.X64 : InstallationOption.X86;

            // The Destination page picks the same default folders.
            Destination = ExistingInstallation?.Location?.Trim('\"') ?? Path.Combine(InstallationOption == InstallationOption.X86 && Is64BitSupported ? "C:\\Program Files (x86)" : "C:\\Program Files", configuration.DefaultInstallDir);
            OptionGroups = configuration.OptionGroups.Select(g => new ViewOptionGroup { Name = g.Name, Options = g.Options.Select(o => new ViewOption { Option = o }).ToList() }).ToList();
        }
    }
}

using System.Collections.Generic;
using OpenTap.SmartInstaller;

namespace OpenTap.Installer
{
    /// <summary>
    /// Detecting is the value used before the kind of install has been determined.
    /// </summary>
    public enum InstallationType { Fresh, Upgrade, Repair, Detecting }
    /// <summary>
    /// The name of this value is written to the registry as "Bitness" and read back with a
    /// case-insensitive parse.
    /// </summary>
    public enum InstallationOption { x86, x64 }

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
}

using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using OpenTap.SmartInstaller;

namespace OpenTap.Installer
{
    /// <summary>
    /// What the installer installs and how it registers itself, read from
    /// InstallerConfiguration.xml, which ships beside the installer.
    /// </summary>
    public class InstallerConfiguration
    {
        public const string FileName = "InstallerConfiguration.xml";

        /// <summary>
        /// Names the Add/Remove Programs entry "{ID}_is1" and the folder of the uninstaller.
        /// </summary>
        [XmlAttribute]
        public string ID { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Publisher { get; set; }

        [XmlAttribute]
        public string URL { get; set; }

        /// <summary>
        /// The folder under Program Files that is the default destination.
        /// </summary>
        [XmlAttribute]
        public string DefaultInstallDir { get; set; }

        /// <summary>
        /// When set, the License page shows EULA.rtf.
        /// </summary>
        [XmlAttribute]
        public string EULA { get; set; }

        [XmlArrayItem("Repository")]
        public List<string> AdditionalRepositories { get; set; } = new List<string>();

        /// <summary>
        /// The OpenTAP package for each architecture. With none, no OpenTAP is installed. Name is the
        /// path of the local package file; when it is missing, Version is downloaded for
        /// Architecture (x86 or x64).
        /// </summary>
        [XmlElement("OpenTap")]
        public List<PackageSpecifier> OpenTap { get; set; } = new List<PackageSpecifier>();

        [XmlElement("OptionGroup")]
        public List<OptionGroup> OptionGroups { get; set; } = new List<OptionGroup>();

        [XmlElement("Install")]
        public List<Install> Install { get; set; } = new List<Install>();

        public static InstallerConfiguration Load(string path)
        {
            using (var stream = File.OpenRead(path))
                return (InstallerConfiguration)new XmlSerializer(typeof(InstallerConfiguration)).Deserialize(stream);
        }
    }
}

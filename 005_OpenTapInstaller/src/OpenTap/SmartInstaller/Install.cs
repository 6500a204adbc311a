using System.Collections.Generic;
using System.Xml.Serialization;

namespace OpenTap.SmartInstaller
{
    /// <summary>
    /// One Install entry of the configuration: installed when it has no Option, or when its Option
    /// expression matches the selected options.
    /// </summary>
    public class Install
    {
        [XmlAttribute]
        public string Option { get; set; }

        [XmlElement("PackageSpecifier")]
        public List<PackageSpecifier> PackageSpecifiers { get; set; } = new List<PackageSpecifier>();

        [XmlElement("File")]
        public List<InstallFile> Files { get; set; } = new List<InstallFile>();

        [XmlElement("Action")]
        public List<InstallAction> Actions { get; set; } = new List<InstallAction>();
    }

    /// <summary>
    /// A file copied from SourcePath to Path, which is relative to the destination.
    /// </summary>
    public class InstallFile
    {
        [XmlAttribute]
        public string Path { get; set; }

        [XmlAttribute]
        public string SourcePath { get; set; }
    }

    /// <summary>
    /// A program run in the destination after the packages are installed. "$(name)" in Arguments
    /// is replaced by the embedded data of that name.
    /// </summary>
    public class InstallAction
    {
        [XmlAttribute]
        public string Executable { get; set; }

        [XmlAttribute]
        public string Arguments { get; set; }
    }
}

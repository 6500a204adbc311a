using System.Collections.Generic;
using System.Xml.Serialization;

namespace OpenTap.SmartInstaller
{
    /// <summary>
    /// The packages to install and the repositories to take them from, written as image.TapImage
    /// for "tap image install".
    /// </summary>
    public class Image
    {
        public List<PackageSpecifier> Packages { get; set; }
        public List<string> Repositories { get; set; }
    }

    /// <summary>
    /// A package by name and version. A null Architecture, or AnyCPU, fits every installation
    /// option.
    /// </summary>
    public class PackageSpecifier
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Version { get; set; }

        [XmlAttribute]
        public string Architecture { get; set; }
    }
}

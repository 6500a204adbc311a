using System.Xml.Linq;

namespace OpenTap.SmartInstaller
{
    /// <summary>
    /// The version of an installed package, read from its package.xml.
    /// </summary>
    public class Package
    {
        public string Version { get; set; }

        /// <summary>
        /// Returns null when the file cannot be read or its root element has no Version attribute.
        /// </summary>
        public static Package FromXml(string path)
        {
            try
            {
                var version = XDocument.Load(path).Root?.Attribute("Version");
                return version == null ? null : new Package { Version = version.Value };
            }
            catch
            {
                return null;
            }
        }
    }
}

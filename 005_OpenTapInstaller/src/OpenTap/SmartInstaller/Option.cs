using System.Collections.Generic;
using System.Xml.Serialization;

namespace OpenTap.SmartInstaller
{
    /// <summary>
    /// An option the user can select; its Name is what the Install entries' expressions test.
    /// </summary>
    public class Option
    {
        [XmlAttribute]
        public string Name { get; set; }
    }

    public class OptionGroup
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlElement("Option")]
        public List<Option> Options { get; set; } = new List<Option>();
    }
}

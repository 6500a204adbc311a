// Stand-in for the test-automation engine (namespace OpenTap): component settings, one instance per
// settings type, read on first use from Settings/<class name>.xml beside the engine when that file
// exists, and the engine's own settings (station and operator).
using System;
using System.IO;
using System.Xml.Linq;

namespace OpenTap
{
    public abstract class ComponentSettings : ValidatingObject
    {
        /// <summary>
        /// Sets the object's settings from Settings/&lt;class name&gt;.xml beside the engine, when
        /// that file exists: one element per property, as a plan file holds a step's settings.
        /// </summary>
        public static void ReadSettingsFile(object obj)
        {
            var file = Path.Combine(PluginManager.Folder, "Settings", obj.GetType().Name + ".xml");
            if (File.Exists(file))
                TapSerializer.ReadMembers(XDocument.Load(file).Root, obj);
        }
    }

    public abstract class ComponentSettings<T> : ComponentSettings where T : ComponentSettings<T>, new()
    {
        private static readonly object _lock = new object();
        private static T _current;

        public static T Current
        {
            get
            {
                lock (_lock)
                {
                    if (_current == null)
                    {
                        _current = new T();
                        ReadSettingsFile(_current);
                    }
                    return _current;
                }
            }
        }
    }

    public class EngineSettings : ComponentSettings<EngineSettings>
    {
        public string StationName { get; set; } = Environment.MachineName;
        public string OperatorName { get; set; } = Environment.UserName;
    }
}

// Stand-in for the test-automation engine (namespace OpenTap): component settings, one instance per
// settings type, and the engine's own settings (station and operator).
using System;

namespace OpenTap
{
    public abstract class ComponentSettings : ValidatingObject
    {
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
                    return _current ?? (_current = new T());
            }
        }
    }

    public class EngineSettings : ComponentSettings<EngineSettings>
    {
        public string StationName { get; set; } = Environment.MachineName;
        public string OperatorName { get; set; } = Environment.UserName;
    }
}

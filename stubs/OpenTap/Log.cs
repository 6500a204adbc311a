// Stand-in for the test-automation engine (namespace OpenTap): log sources. Every message is printed
// at once as a "source: message" line on the console.
using System;
using OpenTap.Diagnostic;

namespace OpenTap.Diagnostic
{
    public enum LogEventType
    {
        Error,
        Warning,
        Information,
        Debug
    }
}

namespace OpenTap
{
    public class TraceSource
    {
        public string Name { get; }

        internal TraceSource(string name)
        {
            Name = name;
        }

        /// <summary>
        /// This stub writes each message straight to the console on the caller's thread, whereas
        /// OpenTAP queues log events and hands them to the registered log listeners.
        /// </summary>
        internal void Write(LogEventType type, string message, object[] args)
        {
            var text = args != null && args.Length > 0 ? string.Format(message, args) : message;
            Console.WriteLine(type == LogEventType.Information ? $"{Name}: {text}" : $"{Name}: {type}: {text}");
        }
    }

    public static class Log
    {
        public static TraceSource CreateSource(string name)
        {
            return new TraceSource(name);
        }

        public static void Error(this TraceSource source, string message, params object[] args)
        {
            source.Write(LogEventType.Error, message, args);
        }

        public static void Error(this TraceSource source, string message, Exception exception)
        {
            source.Write(LogEventType.Error, message + " " + exception.Message, null);
        }

        public static void Error(this TraceSource source, Exception exception)
        {
            source.Write(LogEventType.Error, exception.Message, null);
        }

        public static void Warning(this TraceSource source, string message, params object[] args)
        {
            source.Write(LogEventType.Warning, message, args);
        }

        public static void Info(this TraceSource source, string message, params object[] args)
        {
            source.Write(LogEventType.Information, message, args);
        }

        public static void Debug(this TraceSource source, string message, params object[] args)
        {
            source.Write(LogEventType.Debug, message, args);
        }
    }
}

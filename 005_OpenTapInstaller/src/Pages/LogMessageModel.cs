/*
 * One log line, flagged as an error, a header, or neither.
 */
namespace OpenTap.Installer.Pages
{
    internal class LogMessageModel
    {
        public string Message { get; set; }

        public bool IsError { get; set; }

        public bool IsHeader { get; set; }
    }
}

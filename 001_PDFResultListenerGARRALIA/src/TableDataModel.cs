/*
 * One name/value cell of a report table, with its grid position, widths, indent and a text color
 * picked from its value.
 */
using System.Linq;

namespace PDFResultListener_GARRALIA
{
    public class TableDataModel
    {
        public string Name { get; set; }
        public object Value { get; set; }
        public int IndentCount { get; set; }
        public string Indent => string.Join("", Enumerable.Repeat(" ", IndentCount));
        public string Color
        {
            get
            {
                if (Name == "Status")
                {
                    // Only a Status row is colored. Fail is matched exactly, then any value
                    // containing the Pass verdict text, then Aborted and Informative; every other
                    // value is black.
                    switch ((string)Value)
                    {
                        case "Fail":
                            return "#c62828";

                        case var x when x.Contains(OpenTap.Verdict.Pass.ToString()):
                            return "#2e7d32";

                        case "Aborted":
                            return "#f9a825";

                        case "Informative":
                            return "#1565c0";

                        default:
                            return "#000000";
                    }
                }
                else
                    return "#000000";
            }
        }
        public int Row { get; set; }
        public int Column { get; set; }
        public float NameWidth { get; set; }
        public float ValueWidth { get; set; }
        /// <summary>
        /// The total width is the name and value widths plus a fixed 5.
        /// </summary>
        public float Width => NameWidth + ValueWidth + 5;
    }
}

using OpenTap;
using TestPlanner.PluginDevelopment.Gui;

namespace PDFResultListener_GARRALIA
{
    /// <summary>
    /// Holds the outcome of one step or group run, with the run details shown on the report cover
    /// and in the result rows.
    /// </summary>
    public class ResultModel
    {
        /// <summary>
        /// Name of the limitresultmodel, that contained in it.
        /// </summary>
        public LimitResultModel Data { get; set; }

        /// <summary>
        /// Runs verdict value.
        /// </summary>
        public string Status { get; set; } = Verdict.NotSet.ToString();

        /// <summary>
        /// Unit of the limitresultmodel that contained in it.
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// Date and time of running.
        /// </summary>
        public string StartTime { get; set; }

        /// <summary>
        /// Test date is defined by StartTime
        /// </summary>
        public string TestDate { get; set; }

        /// <summary>
        /// Operator is defined by current version of TAP
        /// </summary>
        public string Operator { get; set; }

        /// <summary>
        /// StationName is defined by current version of TAP
        /// </summary>
        public string StationName { get; set; }

        /// <summary>
        /// TPSVersion is defined by current version of TAP
        /// </summary>
        public string TPSVersion { get; set; }

        /// <summary>
        /// DutId is defined by DUT parameter of Test Plan
        /// </summary>
        public string DutId { get; set; }

        /// <summary>
        /// DutRevision is defined by DUT parameter of Test Plan
        /// </summary>
        public string DutRevision { get; set; }

        /// <summary>
        /// Time passed since your test gets started
        /// </summary>
        public string Duration { get; set; }

        /// <summary>
        /// Shows whether verdict is ForcedToPass or not
        /// </summary>
        public bool ForcedToPass { get; set; }

        public IResultPlot ResultPlot { get; set; }

        /// <summary>
        /// Shows run count of testplan. Used when "Max Run Count" enabled.
        /// </summary>
        public int RunCount { get; set; }

        /// <summary>
        /// Shallow copy with Data cloned as well, so edits to the copy's limit data stay off the
        /// original; ResultPlot and the strings are still shared.
        /// </summary>
        public ResultModel Clone()
        {
            var copy = (ResultModel)this.MemberwiseClone();
            copy.Data = this.Data?.Clone();
            return copy;
        }
    }
}

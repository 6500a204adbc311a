/*
 * Turns a macro string of angle-bracketed names into table cells for a long PDF report: one set
 * for the cover page and one for a single step's result row. Each name in the macro string is
 * matched against the name/value pairs that two generator methods yield from a StepResultModel and
 * the current TestSettings. The macro string therefore decides which values appear and in what
 * order. Each matched cell gets a name width and a value width, which are then scaled to fractions
 * of the A4 landscape page width.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using OpenTap;
using QuestPDF.Helpers;

namespace PDFResultListener_GARRALIA
{
    public static class LongPdfReportMacroProvider
    {
        /// <summary>
        /// Cells are emitted in this tag order. A tag that does not equal a name yielded by
        /// GetLongReportCoverPageMacros produces no cell.
        /// </summary>
        public static string DefaultCoverPageMacro
        {
            get
            {
                return "<DUT Name>" +
                    "<Start Time><DUT PN>" +
                    "<End Time>" +
                    "<DUT SN>" +
                    "<Operator ID>" +
                    "<DUT Revision>" +
                    "<Operator Name>" +
                    "<Test Result>" +
                    "<Test Software Version>" +
                    "<Operator Note>";
            }
        }

        /// <summary>
        /// Default column set for a step row. Each tag must equal a name yielded by
        /// GetLongReportResultMacros to produce a cell.
        /// </summary>
        public static string DefaultResultMacro
        {
            get
            {
                return "<Order>" +
                     "<Name>" +
                     "<Lower Limit>" +
                     "<Result>" +
                     "<Upper Limit>" +
                     "<Unit>" +
                     "<Status>";
            }
        }

        /// <summary>
        /// Splitting on both brackets leaves empty pieces between adjacent tags, and the filter
        /// removes them: "&lt;Order&gt;&lt;Name&gt;" gives "", "Order", "", "Name", "", leaving
        /// Order and Name. Text outside brackets becomes its own token, and tokens are not trimmed,
        /// so "&lt; Name&gt;" does not match Name.
        /// </summary>
        private static string[] SplitMacroString(string macro)
        {
            return macro.Split(new char[] { '<', '>' })
                        .Where(x => !string.IsNullOrEmpty(x))
                        .ToArray();
        }

        /// <summary>
        /// Every macro token scans the whole macro sequence. A token listed twice yields two cells,
        /// an unknown token yields none, and cells come out in macro-string order rather than
        /// generator order.
        /// </summary>
        public static (List<TableDataModel> coverPageData, int numberOfRows, int numberOfColumns) GetLongReportCoverPageData(StepResultModel currentStepResultModelTree, string coverPageMacroString) { 
            var macroCollection = GetLongReportCoverPageMacros(currentStepResultModelTree).GetEnumerator();
            var coverPageMacros = SplitMacroString(coverPageMacroString);
            List<TableDataModel> coverPageData = new List<TableDataModel>();

            int currentRow = 1;
            int currentColumn = 1;
            // Integer division of the token count, plus one: the 11 tags of DefaultCoverPageMacro
            // give 11 / 2 + 1 = 6.
            int maxColumn = coverPageMacros.Where(x => !string.IsNullOrEmpty(x)).Count() / 2 + 1;

            foreach (var coverPageMacro in coverPageMacros)
            {
                // The loop does not stop at a match, so every pair is evaluated for every token.
                // Because the Status pair always reads model.Result.Status, model.Result must be
                // non-null.
                while(macroCollection.MoveNext())
                {
                    if (macroCollection.Current.Item1 == coverPageMacro)
                    {
                        var data = new TableDataModel()
                        {
                            Row = currentRow,
                            Column = currentColumn,
                            Name = macroCollection.Current.Item1,
                            Value = macroCollection.Current.Item2
                        };

                        // Cover page cells use a fixed width of 30 for both name and value instead
                        // of measuring the text.
                        data.NameWidth = 30;
                        data.ValueWidth = 30;

                        coverPageData.Add(data);
                    }
                }
                // The loop above exhausts the enumerator, so a fresh one is taken for the next
                // token. Values such as Date and the settings are read again on each pass.
                macroCollection = GetLongReportCoverPageMacros(currentStepResultModelTree).GetEnumerator();
            }

            int numberOfRows = currentRow;

            float pageWidth = QuestPDF.Helpers.PageSizes.A4.Landscape().Width;
            float maxWidth = coverPageData.Select(x => x.Width).Sum();

            // The larger of the two is used as the divisor. If the cells are narrower in total
            // than the page, they are sized against the page width; if wider, the total is divided
            // by itself.
            maxWidth = Math.Max(pageWidth, maxWidth);

            foreach(var item in coverPageData)
            {
                item.NameWidth = item.NameWidth / maxWidth;
                item.ValueWidth = item.ValueWidth / maxWidth;
            }

            return (coverPageData, numberOfRows, maxColumn);
        }

        /// <summary>
        /// Produces one step row's cells, one per matching macro token, in macro-string order. Only
        /// the Order cell is indented, to show the step's depth in the tree.
        /// </summary>
        public static List<TableDataModel> GetLongReportResultData(StepResultModel currentStepResultModelTree, string stepResultMacroString)
        {
            var macroCollection = GetLongReportResultMacros(currentStepResultModelTree).GetEnumerator();
            var stepResultMacros = SplitMacroString(stepResultMacroString);
            List<TableDataModel> stepResultData = new List<TableDataModel>();

            StepResultModel parentModel = currentStepResultModelTree;
            int indentCount = 0;
            // Walks up Parent links until it reaches a model with no Step, adding 2 per level. The
            // root gets 0, a step directly under it gets 2, and that step's child gets 4. Every
            // model with a Step along the way needs a non-null Parent.
            while (parentModel.Step != null)
            {
                parentModel = parentModel.Parent;
                indentCount += 2;
            }

            foreach (var resultMacro in stepResultMacros)
            {
                while (macroCollection.MoveNext())
                {
                    if (macroCollection.Current.Item1 == resultMacro)
                    {
                        var data = new TableDataModel()
                        {
                            Name = macroCollection.Current.Item1,
                            Value = macroCollection.Current.Item2,
                        };

                        if (data.Name == "Order")
                        {
                            data.IndentCount = indentCount;
                        }
                        else
                        {
                            data.IndentCount = 0;
                        }

                        // Widths come from GDI text measurement in pixels: the name in 14 pt bold
                        // Segoe UI and the value in 10 pt regular. Each using block disposes its
                        // Font after the single measurement.
                        using (var nameFont = new System.Drawing.Font("Segoe UI", 14, FontStyle.Bold))
                            data.NameWidth = TextRenderer.MeasureText(data.Name, nameFont).Width;
                        using (var valueFont = new System.Drawing.Font("Segoe UI", 10, FontStyle.Regular))
                            data.ValueWidth = TextRenderer.MeasureText(data.Value?.ToString(), valueFont).Width;

                        stepResultData.Add(data);
                    }
                }
                macroCollection = GetLongReportResultMacros(currentStepResultModelTree).GetEnumerator();
            }

            // Unlike on the cover page, the widths here are divided by the page width alone,
            // without comparing against the row's summed width.
            float pageWidth = QuestPDF.Helpers.PageSizes.A4.Landscape().Width;

            foreach (var item in stepResultData)
            {
                item.NameWidth = item.NameWidth / pageWidth;
                item.ValueWidth = item.ValueWidth / pageWidth;
            }

            return stepResultData;
        }

        /// <summary>
        /// Yields name/value pairs lazily, so each value is read only when enumeration reaches it.
        /// Station falls back to the result's station name when the settings field is null or
        /// empty.
        /// </summary>
        public static IEnumerable<(string, object)> GetLongReportCoverPageMacros(StepResultModel model)
        {
            yield return new("DUT Name", ComponentSettings<TestSettings>.Current.DutName);
            yield return new("DUT PN", ComponentSettings<TestSettings>.Current.DutPn);
            yield return new("DUT SN", ComponentSettings<TestSettings>.Current.DutSn);
            yield return new("DUT Revision", ComponentSettings<TestSettings>.Current.DutRevisionNumber);
            yield return new("Test Block Number", model.BlockNumber);
            yield return new("Test Name", ComponentSettings<TestSettings>.Current.TestName);
            yield return new("Date", DateTime.Now.ToShortDateString());
            yield return new("Operator Name", ComponentSettings<TestSettings>.Current.OperatorName);
            yield return new("Operator ID", ComponentSettings<TestSettings>.Current.OperatorId);
            yield return new("Start Time", ComponentSettings<TestSettings>.Current.StartTime);
            yield return new("End Time", ComponentSettings<TestSettings>.Current.EndTime);
            yield return new("Station", string.IsNullOrEmpty(ComponentSettings<TestSettings>.Current.StationName) ? model.Result.StationName : ComponentSettings<TestSettings>.Current.StationName);
            yield return new("Test Software Version", ComponentSettings<TestSettings>.Current.TestSoftwareVersion);
            yield return new("Status", model.Result.Status);
            yield return new("Number of Fails", model.NumberOfFails);
            yield return new("Enabled", model.IsStepEnabled ? "Enabled" : "Disabled");
            yield return new("Operator Note", ComponentSettings<TestSettings>.Current.OperatorNote);
            yield return new("Test Result", ComponentSettings<TestSettings>.Current.TestResult);
        }
        /// <summary>
        /// Name uses the loop name for a LoopModel whose LoopName is non-null, and the step name
        /// otherwise. Iteration shows "-" for 0. Enumerating past the first items dereferences
        /// model.Children, model.Result and its Data, so all three must be non-null.
        /// </summary>
        public static IEnumerable<(string, object)> GetLongReportResultMacros(StepResultModel model)
        {
            yield return new("Order", model.Order);
            yield return new("Guid", model.Id);
            yield return new("Name", (model as LoopModel)?.LoopName ?? model.Name);
            yield return new("Parent Step Name", model.Parent?.Name);
            yield return new("Child Step Count", model.Children.Count);
            yield return new("Duration", model.Result.Duration);
            yield return new("Lower Limit", model.Result.Data.LowerLimit);
            yield return new("Result", model.Result.Data.Result);
            yield return new("Upper Limit", model.Result.Data.UpperLimit);
            yield return new("Unit", model.Result.Unit);
            yield return new("Status", model.Result.Status);
            yield return new("Description", model.Description);
            yield return new("Enabled", model.IsStepEnabled ? "Enabled" : "Disabled");
            yield return new("Iteration", model.IterationNumber == 0 ? "-" : model.IterationNumber.ToString());
        }

        /// <summary>
        /// Relative column weights keyed by result macro names, for example 5 for Name and
        /// Description against 1 for Unit. Because this is a public static field, changing it
        /// affects every caller.
        /// </summary>
        public static IDictionary<string, float> ResultMacroWidths = new Dictionary<string, float>()
        {
            {"Order", 2 },
            {"Guid", 5 },
            {"Name", 5 },
            {"Parent Step Name", 5 },
            {"Child Step Count", 1 },
            {"Duration", 2 },
            {"Lower Limit", 2 },
            {"Result", 2 },
            {"Upper Limit", 2 },
            {"Unit", 1 },
            {"Status", 2 },
            {"Description", 5 },
            {"Iteration", 1 }
        };

    }
}

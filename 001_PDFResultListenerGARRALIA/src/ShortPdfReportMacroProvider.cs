using OpenTap;
using QuestPDF.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PDFResultListener_GARRALIA
{
    /// <summary>
    /// Builds the name/value cells for the short report header and result table from a macro string
    /// such as "&lt;Date&gt;&lt;Station&gt;".
    /// </summary>
    public static class ShortPdfReportMacroProvider
    {
        public static string DefaultHeaderMacro => "<Date><Start Time><Station><Operator><Software Version><Dut Id><Test Block Number><Test Name><Test Description><Dut Description>";

        public static string DefaultResultMacro => "<Test Block Number><Test Name><Status><Description><Number of Fails>";

        /// <summary>
        /// Returns the header cells with their grid positions, the last row reached and the column
        /// limit used for wrapping.
        /// </summary>
        public static (List<TableDataModel>, int, int) GetShortReportHeaderData(StepResultModel currentStepResultModelTree, string planMacroString, TestPlanRun planRun)
        {
            // Every macro name is matched against the short header macros.
            var macroList = GetShortReportHeaderMacros(currentStepResultModelTree, planRun).GetEnumerator();
            var macros = SplitMacroString(planMacroString);

            List<TableDataModel> table = new List<TableDataModel>();

            //row and column are getting for location in table
            var row = 1;
            var column = 1;

            //we determine max column, user can show more rows and columns if they want
            //for example for 4 columns we should see less rows etc.
            int maxColumn = macros.Where(x => !string.IsNullOrEmpty(x)).Count() / 2 + 1;

            // Cells come out in the order of the macro string, not the order of the provider; a
            // name found nowhere adds no cell.
            foreach (var macroName in macros)
            {
                //for each macro find a macro name
                while (macroList.MoveNext())
                {
                    // if there are empty spaces which are not in our macro list, we go over them
                    if (macroList.Current.Item1 == macroName)
                    {
                        // Width of table will change by column counts, because we use RelativeWidth counts for determine size of cell.
                        table.Add(new TableDataModel
                        {
                            Row = row,
                            Column = column,
                            Name = macroList.Current.Item1,
                            Value = macroList.Current.Item2,
                            NameWidth = 30f,
                            ValueWidth = 30f
                        });
                        //Macro name in our program includes name of cell and value.
                        //So tatal column count is doubled 
                        column = column + 2;

                        //if column count is bigger than max column, then we stop at the end of the column and go to the next row
                        if (column >= maxColumn)
                        {
                            row++;
                            column = 1;
                        }
                    }
                }
                // The enumerator is spent after the scan, so a fresh one is needed for the next
                // macro name.
                macroList = GetShortReportHeaderMacros(currentStepResultModelTree, planRun).GetEnumerator();
            }

            var maxRow = row;

            float pageWidth = PageSizes.A4.Landscape().Width;
            float totalWidth = table.Select(x => x.Width).Sum();
            // Widths are made fractions of at least the landscape A4 width, so a small header
            // never stretches past the page.
            totalWidth = Math.Max(pageWidth, totalWidth);

            foreach (var data in table)
            {
                data.NameWidth = data.NameWidth / totalWidth;
                data.ValueWidth = data.ValueWidth / totalWidth;
            }
            return (table, maxRow, maxColumn);
        }

        /// <summary>
        /// Returns one cell per macro name found, in macro string order, for a single table row.
        /// </summary>
        public static List<TableDataModel> GetShortReportResultData(StepResultModel currentStepResultModelTree, string planMacroString, TestPlanRun planRun)
        {
            var macroList = GetShortReportResultMacros(currentStepResultModelTree, planRun).GetEnumerator();
            var macros = SplitMacroString(planMacroString);

            List<TableDataModel> table = new List<TableDataModel>();

            foreach (var macroName in macros)
            {
                while (macroList.MoveNext())
                {
                    if (macroList.Current.Item1 == macroName)
                    {
                        // Width of table will change by column counts, because we use RelativeWidth counts for determine size of cell.
                        table.Add(new TableDataModel
                        {
                            Name = macroList.Current.Item1,
                            Value = macroList.Current.Item2,
                            NameWidth = 30f,
                            ValueWidth = 30f
                        });
                    }
                }
                macroList = GetShortReportResultMacros(currentStepResultModelTree, planRun).GetEnumerator();
            }

            // With 30 for name and value, each share is 30 divided by the landscape A4 width, the
            // same for every column.
            float totalWidth = PageSizes.A4.Landscape().Width;

            foreach (var data in table)
            {
                data.NameWidth = data.NameWidth / totalWidth;
                data.ValueWidth = data.ValueWidth / totalWidth;
            }
            return table;
        }

        /// <summary>
        /// Splitting on both angle brackets leaves empty pieces between "&gt;&lt;", which are
        /// dropped; a null macro string throws here.
        /// </summary>
        private static string[] SplitMacroString(string macro)
        {
            return macro.Split(new char[] { '<', '>' }).Where(x => !string.IsNullOrEmpty(x)).ToArray();
        }

        private static IEnumerable<(string, object)> GetShortReportHeaderMacros(StepResultModel model, TestPlanRun planRun)
        {
            //"Report Name" and "Result File" are in 'LongReportMacroProvider.GetLongReportCoverPageMacros' according to structure.
            yield return ("Date", DateTime.Now.ToShortDateString());
            yield return ("Operator", model.Result.Operator);
            yield return ("Start Time", planRun.StartTime.ToShortTimeString());
            yield return ("Station", model.Result.StationName);
            yield return ("Software Version", model.Result.TPSVersion);
            yield return ("Dut Id", model.Result.DutId);
            yield return ("Dut Description", model.Result.DutRevision);
            yield return ("Dut Serial Number", "");
            yield return ("Test Name", planRun.TestPlanName);
        }

        private static IEnumerable<(string, object)> GetShortReportResultMacros(StepResultModel model, TestPlanRun planRun)
        {
            yield return ("Start Time", planRun.StartTime.ToLongTimeString());
            yield return ("Duration", model.Result.Duration);
            yield return ("Test Name", model.Name);
            yield return ("Test Block Number", model.BlockNumber);
            yield return ("Status", model.Result.Status.ToString());
            yield return ("Description", model.Description);
            yield return ("Number of Fails", model.NumberOfFails);
            yield return ("Enabled", (model.IsStepEnabled ? "Enabled" : "Disabled"));
        }
    }
}

/*
 * Renders a test-plan run's step-result tree as a landscape A4 PDF through QuestPDF. Compose draws
 * one cover page from the root's first child, then one page per published top-level test block.
 * Each block page lists the block's child steps as table rows, recursing into sub-groups, with
 * plots and images in full-width rows. The field currentStepResultModelTree is shared state: it is
 * set before each page is described, and the header, cover and table composers read it.
 * CheckDocument applies the same block filter as Compose, so CanCreateReport is false when no
 * block page would be produced.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OpenTap;
using QuestPDF.Drawing;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using TestPlanner.PluginDevelopment;

namespace PDFResultListener_GARRALIA
{
    public class LongReportDocument : IDocument
    {
        /// <summary>
        /// Set once by every constructor from CheckDocument; false means the tree has no block that
        /// Compose would turn into a page.
        /// </summary>
        public bool CanCreateReport { get; set; }
        private HashSet<StepResultModel> createdPages = new HashSet<StepResultModel>();
        private readonly StepResultModel _stepResultModelTree;
        private string _logoPath;
        /// <summary>
        /// Model the composers are currently drawing; CreateCoverPage and CreatePageFromTestBlock
        /// assign it just before calling container.Page.
        /// </summary>
        private StepResultModel currentStepResultModelTree;
        private TestPlanRun _planRun;
        private bool _enableLogo;

        /// <summary>
        /// Macro strings passed to LongPdfReportMacroProvider to choose the cover-page fields and
        /// the table columns; the two shorter constructors keep these defaults or overrides, and
        /// only the last constructor can enable a logo.
        /// </summary>
        private string _headerMacro = LongPdfReportMacroProvider.DefaultCoverPageMacro;
        private string _stepResultMacro = LongPdfReportMacroProvider.DefaultResultMacro;

        private TextStyle _boldTextStyle =
            TextStyle.Default.FontSize(10).Bold().FontColor("#000000");
        private TextStyle _textStyle =
            TextStyle.Default.FontSize(10).FontColor("#000000");
        private TextStyle _tableHeaderTextStyle = TextStyle.Default.FontSize(12).SemiBold().FontColor("#000000");

        public LongReportDocument(TestPlanRun planRun, StepResultModel stepResultModelTree)
        {
            _planRun = planRun;
            _stepResultModelTree = stepResultModelTree;
            _enableLogo = false;
            CanCreateReport = CheckDocument(_stepResultModelTree);
        }

        public LongReportDocument(TestPlanRun planRun, StepResultModel stepResultModelTree, string headerMacro, string stepResultMacro)
        {
            _planRun = planRun;
            _stepResultModelTree = stepResultModelTree;
            _enableLogo = false;
            _headerMacro = headerMacro;
            _stepResultMacro = stepResultMacro;
            CanCreateReport = CheckDocument(_stepResultModelTree);
        }

        public LongReportDocument(TestPlanRun planRun, StepResultModel stepResultModelTree, bool enableLogo, string logoPath, string headerMacro, string stepResultMacro)
        {
            _planRun = planRun;
            _stepResultModelTree = stepResultModelTree;
            _logoPath = logoPath;
            _enableLogo = enableLogo;
            _headerMacro = headerMacro;
            _stepResultMacro = stepResultMacro;
            CanCreateReport = CheckDocument(_stepResultModelTree);
        }

        /// <summary>
        /// Candidate blocks are descendants that have a Step, are groups and are not sub-groups. A
        /// block gets a page only if EnablePublish is set, at least one child has a status other
        /// than NotSet, its own status is neither Skipped nor NotSet.
        /// </summary>
        public void Compose(IDocumentContainer container)
        {
            createdPages = new HashSet<StepResultModel>();

            var subModels = _stepResultModelTree.Descendants().Where(x => x.Step != null)
                .Where(x => x.IsGroup && !x.IsSubGroup);

            CreateCoverPage(container, _stepResultModelTree);
            foreach (var model in subModels)
            {
                if (model.EnablePublish)
                {
                    if (!(model.Children.All(x => x.Result.Status == Verdict.NotSet.ToString()) ||
                          model.Result.Status == "Skipped"))
                        if (model.Result.Status != Verdict.NotSet.ToString())
                            CreatePageFromTestBlock(container, model);
                }
            }
        }

        public DocumentMetadata GetMetadata()
        {
            return DocumentMetadata.Default;
        }

        /// <summary>
        /// The block model must be stored in the shared field before Page runs, because
        /// ComposeHeader and ComposeChildSteps read it rather than taking a parameter.
        /// </summary>
        IDocumentContainer CreatePageFromTestBlock(IDocumentContainer container, StepResultModel model)
        {
            currentStepResultModelTree = model;

            return container.Page(page =>
            {
                page.Margin(10);
                page.Size(PageSizes.A4.Landscape());

                // ShowOnce keeps the block header on the first page of this block only, while the
                // footer shows "current / total" on every page.
                page.Header().ShowOnce().Element(ComposeHeader);
                page.Content().Element(ComposeContent);
                page.Footer().AlignCenter().Text(x =>
                {
                    x.CurrentPageNumber();
                    x.Span(" / ");
                    x.TotalPages();
                });
            });
        }

        void ComposeHeader(IContainer container)
        {
            container.Background("#eeeeee").Border(1).BorderColor("#005CB9").Padding(8).Table(table =>
            {
                table.ColumnsDefinition(columns =>
                {
                    columns.RelativeColumn();
                    columns.RelativeColumn();
                    columns.RelativeColumn();
                    columns.RelativeColumn();
                });

                table.Cell().Row(1).Column(1).AlignLeft().Text("Block Number: ")
                    .Style(_boldTextStyle);
                table.Cell().Row(1).Column(2).AlignLeft().Text($"{currentStepResultModelTree.BlockNumber}")
                    .Style(_textStyle);
                table.Cell().Row(1).Column(3).AlignLeft().Text("Block Name: ")
                    .Style(_boldTextStyle);
                // The name is upper-cased, so a block named "Power Up" appears as "POWER UP".
                table.Cell().Row(1).Column(4).AlignLeft().Text((currentStepResultModelTree.Name.ToUpper() ?? ""))
                    .Style(_textStyle);
            });
        }

        void ComposeContent(IContainer container)
        {
            container.PaddingVertical(10).Column(column =>
            {
                column.Spacing(5);
                column.Item().Element(ComposeChildSteps);
            });
        }

        void ComposeChildSteps(IContainer container)
        {
            container.Background("#f5f5f5").Padding(8).Table(table =>
            {
                // One entry per table column; the same list drives column widths, header cells
                // and, in RecursiveTable, each row's cells, so all three have the same count and
                // order.
                var resultDataList = LongPdfReportMacroProvider.GetLongReportResultData(currentStepResultModelTree, _stepResultMacro);
                var resultData = resultDataList.GetEnumerator();
                table.ColumnsDefinition(columns =>
                {
                    while (resultData.MoveNext())
                    {
                        // Widths come from ResultMacroWidths keyed by column name, so every name
                        // the macro yields needs an entry there.
                        columns.RelativeColumn(LongPdfReportMacroProvider.ResultMacroWidths[resultData.Current.Name]);
                    }

                    // The header lambda below advances the same captured enumerator variable, so
                    // it is replaced with a fresh one here; otherwise the header loop would start
                    // at the end and draw no cells.
                    resultData = resultDataList.GetEnumerator();
                });
                table.Header(header =>
                {
                    while (resultData.MoveNext())
                    {
                        IContainer HeaderCellStyle(IContainer iContainer)
                        {
                            return iContainer.DefaultTextStyle(x => x.SemiBold()).PaddingVertical(5).BorderBottom(1)
                                .BorderColor("#000000");
                        }

                        var headerCell = header.Cell().Element(HeaderCellStyle);
                        // Name and Order headers stay left-aligned to match their row cells; every
                        // other column is centred.
                        if (resultData.Current.Name == "Name" || resultData.Current.Name == "Order")
                        {
                            headerCell.Text(resultData.Current.Name)
                                .Style(_tableHeaderTextStyle);
                        }
                        else
                        {
                            headerCell.AlignCenter().Text(resultData.Current.Name)
                                .Style(_tableHeaderTextStyle);
                        }

                    }

                    resultData = resultDataList.GetEnumerator();
                });
                var rowCount = 0;
                // rowCount is passed by value, so each recursion level counts only the rows it
                // draws itself.
                RecursiveTable(currentStepResultModelTree, table, rowCount);
            });
        }

        /// <summary>
        /// Draws one row per shown child of model. A child is skipped when it is unpublished or has
        /// status NotSet, unless it carries an image, in which case it is still drawn.
        /// </summary>
        void RecursiveTable(StepResultModel model, TableDescriptor table, int rowCount)
        {
            foreach (var child in model.Children)
            {
                if (!child.EnablePublish || child.Result.Status == Verdict.NotSet.ToString())
                {
                    if (!child.IsImageModelEnabled)
                        continue;
                }

                var isArray = false;
                var resultDataList =
                    LongPdfReportMacroProvider.GetLongReportResultData(child, _stepResultMacro);
                var resultData = resultDataList.GetEnumerator();
                // An array-limited result gets a plot. If this call has already drawn rows (e.g.
                // rowCount is 2), a full-width cell containing a page break is inserted first and
                // the count restarts at 0, so the array row and its plot start on a new page.
                if (child.Result.Data.LimitType == LimitType.Array)
                {
                    if (rowCount > 0)
                    {
                        rowCount = 0;
                        table.Cell().ColumnSpan((uint)resultDataList.Count).Column((column) =>
                        {
                            column.Item().PageBreak();
                        });
                    }

                    isArray = true;
                }

                while (resultData.MoveNext())
                {
                    var cell = table.Cell().Element(iContainer =>
                    {
                        // Ordinary rows get the alternating background and a blue bottom border;
                        // array rows get padding only, because their plot row below carries the
                        // border.
                        if (!isArray)
                        {
                            return iContainer
                                .Background(TableStyleExtension.CurrentColor)
                                .BorderBottom(1)
                                .BorderColor("#64b5f6")
                                .PaddingVertical(5);
                        }

                        return iContainer.PaddingVertical(5);
                    });

                    var isNameColumn = resultData.Current.Name == "Name" || resultData.Current.Name == "Order";
                    string text;
                    // Array values are summarised rather than listed: a double[] of length 3
                    // becomes "DoubleArray[3]". A null Name or Order prints as empty text, and a
                    // null in any other column prints as "-".
                    if (resultData.Current.Value?.GetType().IsArray == true)
                        text = $"{resultData.Current.Value.GetType().ToString().Replace("System.", "").Replace("[]", "")}Array[{((Array)resultData.Current.Value).Length}]";
                    else if (isNameColumn)
                        text = $"{resultData.Current.Value}";
                    else
                        text = $"{resultData.Current.Value ?? "-"}";

                    if (isNameColumn)
                        cell.ExtText(text, child, resultData.Current);
                    else
                        cell.AlignCenter().ExtText(text, child, resultData.Current);

                }
                // Flips the shared row colour after each full row, so consecutive rows alternate
                // regardless of nesting depth.
                TableStyleExtension.ChangeTableRowColor();
                rowCount++;

                if (isArray)
                {
                    isArray = false;

                    // The plot title is built from the Order, Name and Status columns, so the
                    // result macro must include all three or First throws.
                    var order = resultDataList.First(x => x.Name == "Order").Value.ToString();
                    var name = resultDataList.First(x => x.Name == "Name").Value.ToString();
                    var status = resultDataList.First(x => x.Name == "Status").Value.ToString();
                    child.Result.ResultPlot.CreateView(child.Result.Status, order + " - " + name + " - Status: " + status);
                    // The plot is read back as encoded image bytes and scaled to the row height,
                    // spanning every column.
                    byte[] byteArray = (byte[])child.Result.ResultPlot.GetPlot();

                    table.Cell().ColumnSpan((uint)resultDataList.Count).AlignCenter().AlignMiddle().BorderBottom(2).BorderColor("#64b5f6").PaddingVertical(5).Image(byteArray, ImageScaling.FitHeight);
                }

                if (child.IsImageModelEnabled)
                {
                    // The whole image file is read into memory before any deletion, so the bytes
                    // remain usable after the file is removed.
                    FileInfo file = new FileInfo(System.IO.Path.GetFullPath(child.ImagePath));
                    byte[] imageData = new byte[file.Length];

                    using (FileStream fs = file.OpenRead())
                    {
                        fs.Read(imageData, 0, imageData.Length);
                    }

                    try
                    {
                        // Only files whose path contains "-pdf-copy" are deleted after reading; a
                        // failed delete is written to the console and does not stop the report.
                        if (child.ImagePath.Contains("-pdf-copy"))
                        {
                            File.Delete(child.ImagePath);
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }

                    table.Cell().ColumnSpan((uint)resultDataList.Count).AlignCenter().AlignMiddle().BorderBottom(2).BorderColor("#64b5f6").PaddingVertical(5).Image(imageData, ImageScaling.FitWidth);
                }

                // Sub-groups are expanded inline beneath their own row, except when their status
                // is Skipped.
                if (child.IsSubGroup && child.Result.Status != "Skipped")
                {
                    RecursiveTable(child, table, rowCount);
                }

            }
        }

        /// <summary>
        /// Lays out the cover as a four-column table: fixed 200-point label columns alternate with
        /// flexible value columns, so each field uses one label and one value cell and two fields
        /// fit per row.
        /// </summary>
        void ComposeCoverPage(IContainer container)
        {
            container.Background("#eeeeee").Border(1).BorderColor("#005CB9").Padding(8).Table(table =>
            {
                var coverPageData = LongPdfReportMacroProvider.GetLongReportCoverPageData(currentStepResultModelTree, _headerMacro);
                var resultData = coverPageData.coverPageData;
                var testName = ComponentSettings<TestSettings>.Current.TestName;

                var operatorNote = resultData.FirstOrDefault(x => x.Name == "Operator Note");
                // Test Block Number is dropped entirely, and Operator Note is taken out of the
                // loop so it can be placed last with its own layout.
                resultData = resultData.Where(x => x.Name != "Test Block Number").Where(x => x.Name != "Operator Note").ToList();
                table.ColumnsDefinition(columns =>
                {
                    columns.ConstantColumn(200);
                    columns.RelativeColumn();
                    columns.ConstantColumn(200);
                    columns.RelativeColumn();
                });

                // Stretches the final row of cells to the bottom of the page, so the operator note
                // fills the remaining space.
                table.ExtendLastCellsToTableBottom();

                if (_enableLogo)
                {
                    // Logo and title use explicit rows 1 and 2, so the field cells that follow are
                    // placed after them whether or not a logo is drawn.
                    table.Cell().Row(1).Column(1).ColumnSpan(4).AlignCenter().AlignMiddle().Width(240)
                        .PaddingTop(40).PaddingBottom(20).Image(_logoPath, ImageScaling.FitWidth);
                }

                table.Cell().Row(2).Column(1).ColumnSpan(4).AlignCenter().AlignMiddle().PaddingVertical(10)
                    .Text(testName + " Detailed Report")
                    .FontSize(18).Bold();

                foreach (var data in resultData)
                {
                    TableStyleExtension.LabelCell(table.Cell(), data.Name.ToUpper() + ":");

                    if (data.Name == "Test Result")
                    {
                        // When PDFReportResultListener.ForcedToPass is set, the displayed result
                        // is overwritten with "FAIL", which ColorResult then renders red.
                        if (PDFReportResultListener.ForcedToPass)
                        {
                            data.Value = "FAIL";
                        }
                        TableStyleExtension.ValueCell(table.Cell(), $"{data.Value}", ColorResult(data.Value.ToString()), true);
                    }
                    else
                    {
                        TableStyleExtension.ValueCell(table.Cell(), $"{data.Value}", "#000000");
                    }

                }

                // lists of notes have different layout due to being displayed differently on the report
                TableStyleExtension.LabelCell(table.Cell().ColumnSpan(1).PaddingTop(40), operatorNote?.Name.ToUpper() + ":");
                // If no Operator Note field exists, the label shows only ":" and the value cell is
                // empty.
                TableStyleExtension.ValueCell(table.Cell().ColumnSpan(3).PaddingTop(40), $"{operatorNote?.Value}",
                    "#000000");
            });
        }

        /// <summary>
        /// Case-insensitive: "PASS" or "Pass" gives green, and any other verdict such as "Fail" or
        /// "Inconclusive" gives red.
        /// </summary>
        static string ColorResult(string verdictValue)
        {
            return verdictValue.ToLower() == "pass"
                ? "#00c853"
                : "#d50000";
        }

        IDocumentContainer CreateCoverPage(IDocumentContainer container, StepResultModel model)
        {
            // The cover is built from the root's first child, not from the root, so the tree must
            // have at least one child.
            currentStepResultModelTree = model.Children[0];

            return container.Page(page =>
            {
                page.Margin(10);
                page.Size(PageSizes.A4.Landscape());
                page.Content().Element(ComposeCoverPage);
            });
        }

        /// <summary>
        /// Repeats Compose's block filter and counts the matching blocks; zero blocks yields false.
        /// </summary>
        private static bool CheckDocument(StepResultModel stepResultModelTree)
        {
            var subModels = stepResultModelTree.Descendants().Where(x => x.Step != null)
                .Where(x => x.IsGroup && !x.IsSubGroup);
            var publishedBlocks = 0;
            foreach (var model in subModels)
            {
                if (model.EnablePublish)
                {
                    if (!(model.Children.All(x => x.Result.Status == Verdict.NotSet.ToString()) ||
                          model.Result.Status == "Skipped"))
                        if (model.Result.Status != Verdict.NotSet.ToString())
                            publishedBlocks++;
                }
            }

            if (publishedBlocks == 0)
            {
                return false;
            }

            return true;
        }
    }
}

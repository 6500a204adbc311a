/*
 * Builds a landscape A4 short PDF report with QuestPDF from a tree of step results: a cover page,
 * then one page whose table holds a row for each publishable top-level group node. Compose drives
 * the work: it selects the group nodes, marks parents of forced-to-pass children, adds the cover
 * page, and then adds the table page with a page-number footer. Cell names and values come from
 * ShortPdfReportMacroProvider, kept or dropped by the header and result macro strings.
 * _currentStepResultModelTree is shared state: each page reads it, so it must be set before that
 * page is composed.
 */
using PDFResultListener_GARRALIA;
using System;
using System.Collections.Generic;
using System.Linq;
using OpenTap;
using QuestPDF.Drawing;
using QuestPDF.Elements.Table;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace PDFResultListener_GARRALIA
{
    public class ShortReportDocument : IDocument
    {
        private readonly StepResultModel _stepResultModelTree;
        private readonly string _logoPath;
        /// <summary>
        /// Written by CreateCoverPage and then by Compose; the cover page, the result table's
        /// columns and the header read whichever node it holds when they are composed.
        /// </summary>
        private StepResultModel _currentStepResultModelTree;
        private readonly TestPlanRun _planRun;
        private readonly bool _enableLogo;

        /// <summary>
        /// Top-level group nodes (groups that are not subgroups and have a step), set at the start
        /// of Compose.
        /// </summary>
        private IEnumerable<StepResultModel> _nodeList;

        public bool CanCreateReport { get; set; }

        string _headerMacro = ShortPdfReportMacroProvider.DefaultHeaderMacro;

        string _resultMacro = ShortPdfReportMacroProvider.DefaultResultMacro;

        readonly TextStyle _boldTextStyle = TextStyle.Default.FontSize(10).Bold().FontColor("#000000");

        readonly TextStyle _textStyle = TextStyle.Default.FontSize(10).FontColor("#000000");

        readonly TextStyle _tableHeaderTextStyle = TextStyle.Default.FontSize(12).SemiBold().FontColor("#000000");

        

        /// <summary>
        /// The logo is off here, and a null result macro falls back to the default; the header
        /// macro is stored as given.
        /// </summary>
        public ShortReportDocument(TestPlanRun planRun, StepResultModel stepResultModelTree, string headerMacro, string stepResultMacro)
        {
            _planRun = planRun;
            _stepResultModelTree = stepResultModelTree;
            _enableLogo = false;
            _headerMacro = headerMacro;
            _resultMacro = stepResultMacro ?? _resultMacro;
            CanCreateReport = true;
        }

        /// <summary>
        /// Unlike the other constructor, a null result macro is stored as null rather than replaced
        /// by the default.
        /// </summary>
        public ShortReportDocument(TestPlanRun planRun, StepResultModel stepResultModelTree, bool enableLogo, string logoPath, string headerMacro, string stepResultMacro)
        {
            _planRun = planRun;
            _stepResultModelTree = stepResultModelTree;
            _logoPath = logoPath;
            _enableLogo = enableLogo;
            _headerMacro = headerMacro;
            _resultMacro = stepResultMacro;
            CanCreateReport = true;
        }

        public DocumentMetadata GetMetadata() => DocumentMetadata.Default;

        public void Compose(IDocumentContainer container)
        {
            // Nodes with no step, plain steps and subgroups are left out, so each table row is one
            // top-level group.
            _nodeList = _stepResultModelTree.Descendants().Where(x => x.Step != null).Where(x => x.IsGroup && !x.IsSubGroup);

            // With no group nodes, one empty page is added and nothing else is composed.
            if (_nodeList.Any() == false)
            {
                //Nothing can be drawed
                container.Page(page =>
                {
                    return;
                });
                return;
            }

            // Sets a node's status to "Forced to Pass" when any direct child is forced to pass;
            // otherwise it walks down to mark deeper groups. Leaves stop the walk.
            void SearchForcedToPass(StepResultModel node)
            {
                if (node.Children.Count == 0)
                {
                    return;
                }

                if (node.Children.Any(x => x.Result.ForcedToPass == true))
                {
                    node.Result.Status = "Forced to Pass";
                    return;
                }

                foreach (var child in node.Children)
                {
                    SearchForcedToPass(child);
                }

            }

            foreach (var model in _nodeList)
            {
                SearchForcedToPass(model);
            }

            // This runs before the statuses change below it, so the cover page reads the root's
            // first child. The table page then switches to the first group node.
            CreateCoverPage(container, _stepResultModelTree);

            _currentStepResultModelTree = _nodeList.ToList()[0];

            container
            .Page(page =>
            {
                page.Margin(10);
                page.Size(PageSizes.A4.Landscape());
                ComposeContent(page.Content());

                page.Footer()
                    .AlignCenter()
                    .Text(x =>
                    {
                        x.CurrentPageNumber();
                        x.Span(" / ");
                        x.TotalPages();
                    });
            });

        }

        /// <summary>
        /// The content is a single column whose only item is the result table.
        /// </summary>
        private void ComposeContent(IContainer container)
        {
            container.PaddingVertical(10).Column(column =>
            {
                column.Spacing(5);
                column.Item().Element(ComposeTestBlockNames);
            });
        }

        private void ComposeTestBlockNames(IContainer container)
        {
            container
                .Background("#f5f5f5")
                .Padding(8)
                .Table(table =>
                {
                    // Columns and headers come from the current node's result data.
                    // GetShortReportResultData keeps the same names for every node, so each later
                    // row adds exactly as many cells as there are columns.
                    var resultDataList = ShortPdfReportMacroProvider.GetShortReportResultData(_currentStepResultModelTree, _resultMacro, _planRun);
                    var resultData = resultDataList.GetEnumerator();

                    table.ColumnsDefinition(columns =>
                    {
                        while (resultData.MoveNext())
                        {
                            columns.RelativeColumn(resultData.Current.Width);
                        }
                        // The enumerator is replaced after each pass so the header loop can walk
                        // the list again from the start.
                        resultData = resultDataList.GetEnumerator();
                    });

                    // add header for each page
                    table.Header(header =>
                    {
                        while (resultData.MoveNext())
                        {
                            header.Cell().Element(ComposeTestBlockCell).Text(resultData.Current.Name).Style(_tableHeaderTextStyle);
                        }
                        resultData = resultDataList.GetEnumerator();
                    });
                    
                    foreach (var node in _nodeList)
                    {
                        // A node becomes a row only if it is set to publish, has a duration and
                        // has a verdict other than NotSet. Steps that never ran are left out this
                        // way.
                        if (node.EnablePublish == true && string.IsNullOrEmpty(node.Result.Duration) == false && node.Result.Status != Verdict.NotSet.ToString())
                        {
                            ComposeTable(node, table);
                            // Called once per published row, after its cells, so that the next
                            // row's CellStyle picks up a new CurrentColor.
                            TableStyleExtension.ChangeTableRowColor();
                        }
                    }

                });
        }

        void ComposeTable(StepResultModel model, TableDescriptor table)
        {
            List<TableDataModel> resultDataList = ShortPdfReportMacroProvider.GetShortReportResultData(model, _resultMacro, _planRun);
            IEnumerator<TableDataModel> resultData = resultDataList.GetEnumerator();

            void CreateCell(TableDescriptor tableDescriptor, TableDataModel tableData)
            {
                TableStyleExtension.ExtTextShortReport(tableDescriptor
                .Cell()
                .Element(CellStyle), $"{tableData.Value}", model, tableData);
            }

            IContainer CellStyle(IContainer iContainer)
            {
                // Reads TableStyleExtension.CurrentColor when each cell is built, so every cell in
                // one row shares a background.
                return iContainer.BorderBottom(1).BorderColor("#64b5f6").Background(TableStyleExtension.CurrentColor).PaddingVertical(5);
            }
            while (resultData.MoveNext())
            {
                CreateCell(table, resultData.Current);
            }
        }

        void ComposeHeader(IContainer container)
        {
            // For the default header macro, 8 names match: Test Block Number and Test Description
            // have no value, so they are skipped. maxColumn is 10/2+1 = 6, so each row holds three
            // name/value pairs at columns 1, 3 and 5, and maxRow comes out as 3.
            var (headerDataList, maxRow, maxColumn) = ShortPdfReportMacroProvider.GetShortReportHeaderData(_currentStepResultModelTree, _headerMacro, _planRun);

            container
           .Background("#eeeeee")
           .Border(1)
           .BorderColor("#005CB9")
           .Padding(8)
           .Table(table =>
           {
               table.ColumnsDefinition(columns =>
               {
                   // column's relative width is changeable by max column count
                   int count = maxColumn;
                   // Takes the maxColumn widest entries as relative column widths. The extra
                   // 160-point column after them is where the logo goes.
                   var widestFirst = headerDataList.OrderByDescending(x => x.Width).GetEnumerator();
                   while (count-- > 0)
                   {
                       widestFirst.MoveNext();
                       columns.RelativeColumn(widestFirst.Current.Width);
                   }
                   columns.ConstantColumn(160);
               });

               foreach (var header in headerDataList)
               {
                   // Each entry fills two cells: its bold upper-case name at Column and its value
                   // at Column+1.
                   table.Cell()
                   .Row((uint)header.Row)
                   .Column((uint)header.Column)
                   .AlignLeft()
                   .Text($"{header.Name.ToUpper()}:")
                   .Style(_boldTextStyle);

                   table.Cell()
                   .Row((uint)header.Row)
                   .Column((uint)header.Column + 1)
                   .AlignLeft()
                   .Text($"{header.Value}")
                   .Style(_textStyle);
               }

               if (_enableLogo)
               {
                   // The logo sits in the column after the last pair and spans every header row.
                   table.Cell()
                       .RowSpan((uint)maxRow)
                       .Row(1)
                       .Column((uint)maxColumn + 1)
                       .AlignMiddle()
                       .AlignCenter()
                       .Image(_logoPath);
               }
           });
        }

        void ComposeCoverPage(IContainer container)
        {
            container
            .Background("#eeeeee")
            .Border(1)
            .BorderColor("#005CB9")
            .Padding(8)
            .Table(table =>
            {
                // The cover data comes from the long-report provider, using the same header macro
                // string as the short report.
                var (coverPageItemList, maxRow, maxColumn) = LongPdfReportMacroProvider.GetLongReportCoverPageData(_currentStepResultModelTree, _headerMacro);
                //In order to prevent duplication Test Block Number due to the structure, we remove Test Block Number.
                string header = OpenTap.ComponentSettings<TestSettings>.Current.TestName;
                var operatorNote = coverPageItemList.FirstOrDefault(x => x.Name == "Operator Note");
                // The operator note is taken out here and drawn by itself at the bottom, spanning
                // the full width.
                coverPageItemList = coverPageItemList.Where(x => x.Name != "Test Block Number").Where(x => x.Name != "Operator Note").ToList();

                // Four columns hold two label/value pairs, so cells placed without a position fill
                // two pairs per row.
                table.ColumnsDefinition(columns =>
                {
                    // column's relative width is changeable by max column count
                    columns.ConstantColumn(200);
                    columns.RelativeColumn();
                    columns.ConstantColumn(200);
                    columns.RelativeColumn();
                });

                table.ExtendLastCellsToTableBottom();

                if (_enableLogo)
                {
                    table.Cell()
                    .Column(1)
                    .Row(1)
                    .ColumnSpan(4)
                    .AlignMiddle()
                    .AlignCenter()
                    .Width(240)
                    .PaddingTop(40)
                    .PaddingBottom(20)
                    .Image(_logoPath);
                }

                // Row 1 is kept for the logo and row 2 for the title, so the item cells start
                // below them.
                table.Cell()
                   .Row(2)
                   .Column(1)
                   .ColumnSpan(4)
                   .AlignCenter()
                   .AlignMiddle()
                   .PaddingVertical(10)
                   .Text($"{header} Report")
                   .FontSize(18)
                   .Bold();

                foreach (var cover in coverPageItemList)
                {
                    TableStyleExtension.LabelCell(table.Cell(), $"{cover.Name.ToUpper()}:");

                    if (cover.Name == "Test Result")
                    {
                        // While the listener's static ForcedToPass flag is set, the shown result
                        // is "FAIL", and ValueHexColor then turns it red.
                        if (PDFReportResultListener.ForcedToPass)
                        {
                            cover.Value = "FAIL";
                        }
                        TableStyleExtension.ValueCell(table.Cell(), $"{cover.Value}", ValueHexColor(cover.Value.ToString()), true);
                    }
                    else
                    {
                        TableStyleExtension.ValueCell(table.Cell(), $"{cover.Value}", "#000000", false);
                    }
                }

                // If no operator note exists, this prints a bare ":" label with an empty value.
                TableStyleExtension.LabelCell(table.Cell().ColumnSpan(1).PaddingTop(40), operatorNote?.Name.ToUpper() + ":");
                TableStyleExtension.ValueCell(table.Cell().ColumnSpan(3).PaddingTop(40), $"{operatorNote?.Value}", "#000000", false);
            });
        }

        private IDocumentContainer CreateCoverPage(IDocumentContainer container, StepResultModel model)
        {
            // The cover page reads the root's first child, so the root needs at least one child.
            _currentStepResultModelTree = model.Children[0];

            container
                .Page(page =>
                {
                    page.Margin(10);
                    page.Size(PageSizes.A4.Landscape());
                    //adjust content composing
                    page.Content().Element(ComposeCoverPage);
                });
            return container;
        }

        static IContainer ComposeTestBlockCell(IContainer iContainer)
        {
            return iContainer.DefaultTextStyle(x => x.SemiBold()).PaddingVertical(5).BorderBottom(1).BorderColor("#000000");
        }

        /// <summary>
        /// Only a case-insensitive match with Pass is green. For example, "pass" gives "#00c853",
        /// while "Fail" or "Forced to Pass" gives "#d50000".
        /// </summary>
        static string ValueHexColor(string verdictValue)
        {
            if (verdictValue.ToLower() == Verdict.Pass.ToString().ToLower())
            {
                return "#00c853";
            }
            return "#d50000";
        }
    }
}

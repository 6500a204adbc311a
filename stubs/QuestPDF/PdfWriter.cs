// Stand-in for the PDF layout library: the layout and the PDF writing, handed on to MigraDocCore /
// PdfSharpCore. A page becomes a section, a table a MigraDoc table (split in two at a page break in
// a cell), a text a paragraph, an image an image in a paragraph. Fonts are always DejaVu Sans.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using PdfSharpCore.Fonts;
using PdfSharpCore.Utils;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using SixLabors.ImageSharp.PixelFormats;

namespace QuestPDF.Drawing
{
    internal static class PdfWriter
    {
        const string FontFamily = "DejaVu Sans";
        const float FontSize = 12;
        // A rough height of one repeated table header row, kept free when an image fits the height.
        const double HeaderRowHeight = 30;
        static int _imageCount;

        static PdfWriter()
        {
            // Set once, before the first render; PdfSharpCore throws when it is set after one.
            GlobalFontSettings.FontResolver = new DejaVuFontResolver();
            if (ImageSource.ImageSourceImpl == null)
                ImageSource.ImageSourceImpl = new ImageSharpImageSource<Rgba32>();
        }

        internal static void Write(List<PageDescriptor> pages, string filePath)
        {
            var document = new Document();
            document.Styles[StyleNames.Normal].Font.Name = FontFamily;
            document.Styles[StyleNames.Normal].Font.Size = FontSize;
            pages.ForEach(x => AddSection(document, x));
            var renderer = new PdfDocumentRenderer(true) { Document = document };
            renderer.RenderDocument();
            renderer.PdfDocument.Save(filePath);
        }

        static void AddSection(Document document, PageDescriptor page)
        {
            var section = document.AddSection();
            var setup = section.PageSetup;
            var margin = page.PageMargin;
            setup.PageWidth = page.PageSize.Width;
            setup.PageHeight = page.PageSize.Height;
            setup.TopMargin = setup.BottomMargin = setup.LeftMargin = setup.RightMargin = margin;
            setup.HeaderDistance = setup.FooterDistance = margin;
            double width = page.PageSize.Width - 2 * margin, height = page.PageSize.Height - 2 * margin;
            var style = new TextStyle { Size = FontSize, Color = "#000000" };

            // MigraDoc draws the footer inside the bottom margin, so the margin grows by the
            // footer's height, that of one line of text of the default size.
            var footer = page.FooterSlot;
            if (footer != null)
            {
                Render(footer, section.Footers.Primary.Elements, width, height, style, null);
                var footerHeight = 1.2 * FontSize + footer.PaddingTop + footer.PaddingBottom;
                setup.BottomMargin = margin + footerHeight;
                height -= footerHeight;
            }
            // A header shown once is simply the start of the section's body.
            if (page.HeaderSlot != null)
                Render(page.HeaderSlot, page.HeaderSlot.Once ? section.Elements : section.Headers.Primary.Elements, width, height, style, null);
            if (page.ContentSlot != null)
                Render(page.ContentSlot, section.Elements, width, height, style, null);
        }

        static TextStyle StyleOf(Container slot, TextStyle inherited) => slot.DefaultStyle?.Over(inherited) ?? inherited;

        // Adds the slot's content to target; a table cell also takes the slot's decorations.
        static void Render(Container slot, DocumentElements target, double width, double height, TextStyle inherited, Cell cell)
        {
            var style = StyleOf(slot, inherited);
            if (cell != null)
            {
                if (slot.Background != null)
                    cell.Shading.Color = ToColor(slot.Background);
                var (borders, color) = (cell.Borders, slot.BorderColor);
                SetBorder(borders.Left, slot.BorderLeft, color);
                SetBorder(borders.Top, slot.BorderTop, color);
                SetBorder(borders.Right, slot.BorderRight, color);
                SetBorder(borders.Bottom, slot.BorderBottom, color);
                cell.VerticalAlignment = slot.Vertical ?? VerticalAlignment.Top;
            }

            var innerWidth = width - slot.PaddingLeft - slot.PaddingRight;
            var innerHeight = height - slot.PaddingTop - slot.PaddingBottom;
            if (slot.Content is TextDescriptor text)
            {
                var paragraph = AddParagraph(slot, target);
                text.Spans.ForEach(x => AddSpan(paragraph, x, style));
            }
            else if (slot.Content is ImageContent image)
                AddImage(AddParagraph(slot, target), image, Math.Min(innerWidth, slot.Width ?? innerWidth), innerHeight);
            else if (slot.Content is ColumnDescriptor column)
            {
                AddSpace(target, slot.PaddingTop);
                for (var i = 0; i < column.Items.Count; i++)
                {
                    AddSpace(target, i > 0 ? column.ItemSpacing : 0);
                    Render(column.Items[i], target, innerWidth, innerHeight, style, null);
                }
                AddSpace(target, slot.PaddingBottom);
            }
            else if (slot.Content is TableDescriptor table)
                AddTable(slot, table, target, width, height, style);
            else if (slot.Content is PageBreakContent)
                target.AddPageBreak();
        }

        static Paragraph AddParagraph(Container slot, DocumentElements target)
        {
            var paragraph = target.AddParagraph();
            paragraph.Format = new ParagraphFormat
            {
                Alignment = slot.Horizontal ?? ParagraphAlignment.Left,
                SpaceBefore = slot.PaddingTop,
                SpaceAfter = slot.PaddingBottom,
                LeftIndent = slot.PaddingLeft,
                RightIndent = slot.PaddingRight
            };
            return paragraph;
        }

        static void AddSpan(Paragraph paragraph, TextSpanDescriptor span, TextStyle inherited)
        {
            var style = span.SpanStyle.Over(inherited);
            var text = paragraph.AddFormattedText();
            text.Font.Name = style.Family ?? style.FallbackStyle?.Family ?? FontFamily;
            text.Font.Size = style.Size ?? FontSize;
            text.Font.Bold = style.IsBold ?? false;
            text.Font.Color = ToColor(style.Color ?? "#000000");
            if (span.Kind == SpanKind.PageNumber)
                text.AddPageField();
            else if (span.Kind == SpanKind.TotalPages)
                text.AddNumPagesField();
            else
            {
                // MigraDoc drops blanks at the start of a line unless they are added as spaces.
                var rest = span.Content.TrimStart(' ');
                if (rest.Length < span.Content.Length)
                    text.AddSpace(span.Content.Length - rest.Length);
                text.AddText(rest);
            }
        }

        static void AddImage(Paragraph paragraph, ImageContent image, double width, double height)
        {
            // The quality is that of the JPEG a non-transparent image is stored as.
            var source = ImageSource.FromBinary("image" + ++_imageCount, () => image.Data, 100);
            var shape = paragraph.AddImage(source);
            shape.LockAspectRatio = true;
            shape.Width = image.Scaling == ImageScaling.FitHeight ? Math.Min(width, height * source.Width / source.Height) : width;
        }

        // An empty line of the given height.
        static void AddSpace(DocumentElements target, double height)
        {
            if (height > 0)
                target.AddParagraph().Format = new ParagraphFormat { LineSpacingRule = LineSpacingRule.Exactly, LineSpacing = height };
        }

        // The box's padding becomes edge columns and rows of the table, its background the shading
        // of the cells that have none of their own, its border the borders of the outer cells.
        static void AddTable(Container box, TableDescriptor descriptor, DocumentElements target, double width, double height, TextStyle style)
        {
            var definitions = descriptor.Columns.Definitions;
            double constant = definitions.Where(x => x.Constant).Sum(x => x.Size);
            double relative = definitions.Where(x => !x.Constant).Sum(x => x.Size);
            var free = Math.Max(0, width - box.PaddingLeft - box.PaddingRight - constant);
            var widths = definitions.Select(x => x.Constant ? x.Size : relative > 0 ? free * x.Size / relative : 0).ToList();
            var first = box.PaddingLeft > 0 ? 1 : 0;
            var headerRows = Rows(Place(descriptor.HeaderCells.Cells, widths.Count, false));
            var bodyRows = Rows(Place(descriptor.BodyCells.Cells, widths.Count, descriptor.ExtendLastCells));
            var cellHeight = height - box.PaddingTop - box.PaddingBottom - HeaderRowHeight * headerRows.Count;

            void Fill(Row row, IEnumerable<Container> cells)
            {
                foreach (var slot in cells)
                {
                    var cell = row.Cells[first + (int)slot.Column - 1];
                    cell.MergeRight = (int)slot.ColumnSpan - 1;
                    cell.MergeDown = (int)slot.RowSpan - 1;
                    var cellWidth = widths.Skip((int)slot.Column - 1).Take((int)slot.ColumnSpan).Sum();
                    Render(slot, cell.Elements, cellWidth, cellHeight, style, cell);
                }
            }

            Table NewTable()
            {
                var result = target.AddTable();
                result.LeftPadding = result.RightPadding = result.TopPadding = result.BottomPadding = 0;
                if (box.PaddingLeft > 0)
                    result.AddColumn(box.PaddingLeft);
                widths.ForEach(x => result.AddColumn(x));
                if (box.PaddingRight > 0)
                    result.AddColumn(box.PaddingRight);
                if (box.PaddingTop > 0)
                    AddRow(result, box, box.PaddingTop, headerRows.Count > 0);
                headerRows.ForEach(x => Fill(AddRow(result, box, 0, true), x));
                return result;
            }

            var table = NewTable();
            foreach (var cells in bodyRows)
            {
                var rest = cells.Where(x => !HasPageBreak(x)).ToList();
                if (rest.Count < cells.Count)
                {
                    Close(table, box);
                    target.AddPageBreak();
                    table = NewTable();
                    if (rest.Count == 0)
                        continue;
                }
                Fill(AddRow(table, box, 0), rest);
            }
            Close(table, box);
        }

        static Row AddRow(Table table, Container box, double height, bool heading = false)
        {
            var row = table.AddRow();
            row.HeadingFormat = heading;
            if (height > 0)
            {
                row.Height = height;
                row.HeightRule = RowHeightRule.Exactly;
            }
            // Row.Cells grows only when indexed, so the column count is the table's.
            for (var i = 0; i < table.Columns.Count && box.Background != null; i++)
                row.Cells[i].Shading.Color = ToColor(box.Background);
            return row;
        }

        static void Close(Table table, Container box)
        {
            if (box.PaddingBottom > 0)
                AddRow(table, box, box.PaddingBottom);
            var sides = new[] { (Edge.Left, box.BorderLeft), (Edge.Top, box.BorderTop), (Edge.Right, box.BorderRight), (Edge.Bottom, box.BorderBottom) };
            foreach (var (edge, width) in sides.Where(x => x.Item2 > 0 && table.Rows.Count > 0))
                table.SetEdge(0, 0, table.Columns.Count, table.Rows.Count, edge, BorderStyle.Single, width, ToColor(box.BorderColor));
        }

        // Gives every cell its row and column: a cell without both takes the first free place at or
        // after the end of the cell placed before it.
        static List<Container> Place(List<Container> cells, int count, bool extendLastCells)
        {
            var taken = new HashSet<(uint, uint)>();
            uint row = 1, column = 1;
            foreach (var cell in cells)
            {
                var span = cell.ColumnSpan;
                if (cell.Row == 0 || cell.Column == 0)
                {
                    while (column + span - 1 > count || Enumerable.Range(0, (int)span).Any(i => taken.Contains((row, column + (uint)i))))
                        (row, column) = column + span - 1 > count ? (row + 1, 1u) : (row, column + 1);
                    cell.Row = row;
                    cell.Column = column;
                }
                for (uint r = 0; r < cell.RowSpan; r++)
                    for (uint c = 0; c < span; c++)
                        taken.Add((cell.Row + r, cell.Column + c));
                (row, column) = (cell.Row, cell.Column + span);
            }

            // The last cell of each column is stretched down to the table's last row.
            var last = cells.Select(x => x.Row + x.RowSpan - 1).DefaultIfEmpty().Max();
            foreach (var cell in cells)
                if (extendLastCells && !cells.Any(x => x.Row >= cell.Row + cell.RowSpan &&
                        x.Column < cell.Column + cell.ColumnSpan && cell.Column < x.Column + x.ColumnSpan))
                    cell.RowSpan = last - cell.Row + 1;
            return cells;
        }

        // The cells starting in each row; rows that no cell covers are left out.
        static List<List<Container>> Rows(List<Container> cells)
        {
            var last = cells.Select(x => x.Row + x.RowSpan - 1).DefaultIfEmpty().Max();
            var rows = new List<List<Container>>();
            for (uint r = 1; r <= last; r++)
                if (cells.Any(x => x.Row <= r && r < x.Row + x.RowSpan))
                    rows.Add(cells.Where(x => x.Row == r).ToList());
            return rows;
        }

        static bool HasPageBreak(Container slot) =>
            slot.Content is PageBreakContent || slot.Content is ColumnDescriptor column && column.Items.Any(HasPageBreak);

        static void SetBorder(Border border, float width, string color)
        {
            if (width > 0)
            {
                border.Width = width;
                border.Color = ToColor(color);
            }
        }

        // "#RRGGBB" as an opaque colour.
        static Color ToColor(string hex) => new Color(0xFF000000 | Convert.ToUInt32(hex.TrimStart('#'), 16));
    }

    // Serves DejaVu Sans (regular, bold, oblique, bold-oblique) for any family name.
    internal class DejaVuFontResolver : IFontResolver
    {
        public string DefaultFontName => "DejaVu Sans";

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) =>
            new FontResolverInfo("DejaVuSans" + (isBold ? "-Bold" : "") + (isItalic ? (isBold ? "Oblique" : "-Oblique") : ""));

        public byte[] GetFont(string faceName) => File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/" + faceName + ".ttf");
    }
}

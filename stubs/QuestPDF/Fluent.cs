// Stand-in for the PDF layout library (namespace QuestPDF.Fluent): the descriptors and extension
// methods that build a document. They only record what is asked for; PdfWriter.cs hands the record
// on to MigraDocCore / PdfSharpCore.
using System;
using System.Collections.Generic;
using System.IO;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;
using QuestPDF.Drawing;
using QuestPDF.Elements.Table;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent
{
    public static class GenerateExtensions
    {
        /// <summary>
        /// The document's GetMetadata is never called in this stub, so no title, author or other
        /// metadata reaches the PDF. QuestPDF reads the metadata when it generates the file.
        /// </summary>
        public static void GeneratePdf(this IDocument document, string filePath)
        {
            var container = new DocumentContainer();
            document.Compose(container);
            PdfWriter.Write(container.Pages, filePath);
        }
    }

    internal class DocumentContainer : IDocumentContainer
    {
        internal readonly List<PageDescriptor> Pages = new List<PageDescriptor>();

        public IDocumentContainer Page(Action<PageDescriptor> handler)
        {
            Pages.Add(new PageDescriptor());
            handler(Pages[Pages.Count - 1]);
            return this;
        }
    }

    public class PageDescriptor
    {
        internal PageSize PageSize = PageSizes.A4;
        internal float PageMargin;
        internal Container HeaderSlot, ContentSlot, FooterSlot;

        public void Size(PageSize value) => PageSize = value;
        public void Margin(float value) => PageMargin = value;
        public IContainer Header() => HeaderSlot = new Container();
        public IContainer Content() => ContentSlot = new Container();
        public IContainer Footer() => FooterSlot = new Container();
    }

    // One slot with its decorations and at most one content (text, image, column, table or page
    // break). The decorating methods change the slot and return it.
    internal class Container : ITableCellContainer
    {
        internal string Background;
        internal string BorderColor = "#000000";
        internal float BorderLeft, BorderTop, BorderRight, BorderBottom;
        internal float PaddingLeft, PaddingTop, PaddingRight, PaddingBottom;
        internal ParagraphAlignment? Horizontal;
        internal VerticalAlignment? Vertical;
        internal float? Width;
        internal TextStyle DefaultStyle;
        internal bool Once;
        internal uint Row, Column, RowSpan = 1, ColumnSpan = 1;
        internal object Content;

        ITableCellContainer ITableCellContainer.Row(uint value) { Row = value; return this; }
        ITableCellContainer ITableCellContainer.Column(uint value) { Column = value; return this; }
        ITableCellContainer ITableCellContainer.RowSpan(uint value) { RowSpan = value; return this; }
        ITableCellContainer ITableCellContainer.ColumnSpan(uint value) { ColumnSpan = value; return this; }
    }

    internal class PageBreakContent
    {
    }

    internal class ImageContent
    {
        internal byte[] Data;
        internal ImageScaling Scaling;
    }

    public static class ContainerExtensions
    {
        /// <summary>
        /// Every decoration is stored on the one slot, so the order of the calls is lost here:
        /// Padding(5).Background(c) and Background(c).Padding(5) give the same result. QuestPDF
        /// instead nests each decoration as a new element in call order, which puts the background
        /// inside or outside the padding.
        /// </summary>
        static IContainer Set(IContainer container, Action<Container> change)
        {
            change((Container)container);
            return container;
        }

        public static IContainer Background(this IContainer container, string color) => Set(container, x => x.Background = color);
        public static IContainer Border(this IContainer container, float value) =>
            Set(container, x => x.BorderLeft = x.BorderTop = x.BorderRight = x.BorderBottom = value);
        public static IContainer BorderBottom(this IContainer container, float value) => Set(container, x => x.BorderBottom = value);
        public static IContainer BorderColor(this IContainer container, string color) => Set(container, x => x.BorderColor = color);
        public static IContainer Padding(this IContainer container, float value) =>
            Set(container, x => { x.PaddingLeft += value; x.PaddingRight += value; x.PaddingTop += value; x.PaddingBottom += value; });
        public static IContainer PaddingVertical(this IContainer container, float value) =>
            Set(container, x => { x.PaddingTop += value; x.PaddingBottom += value; });
        public static IContainer PaddingTop(this IContainer container, float value) => Set(container, x => x.PaddingTop += value);
        public static IContainer PaddingBottom(this IContainer container, float value) => Set(container, x => x.PaddingBottom += value);
        public static IContainer AlignLeft(this IContainer container) => Set(container, x => x.Horizontal = ParagraphAlignment.Left);
        public static IContainer AlignCenter(this IContainer container) => Set(container, x => x.Horizontal = ParagraphAlignment.Center);
        public static IContainer AlignMiddle(this IContainer container) => Set(container, x => x.Vertical = VerticalAlignment.Center);
        public static IContainer Width(this IContainer container, float value) => Set(container, x => x.Width = value);
        // Marks a page header to be drawn on the first page of its section only.
        public static IContainer ShowOnce(this IContainer container) => Set(container, x => x.Once = true);
        public static IContainer DefaultTextStyle(this IContainer container, Func<TextStyle, TextStyle> handler) =>
            Set(container, x => x.DefaultStyle = handler(x.DefaultStyle ?? new TextStyle()));

        public static void Element(this IContainer container, Action<IContainer> handler) => handler(container);
        public static IContainer Element(this IContainer container, Func<IContainer, IContainer> handler) => handler(container);

        public static void Column(this IContainer container, Action<ColumnDescriptor> handler) => Fill(container, handler);
        public static void Table(this IContainer container, Action<TableDescriptor> handler) => Fill(container, handler);
        public static void Text(this IContainer container, Action<TextDescriptor> handler) => Fill(container, handler);
        public static TextSpanDescriptor Text(this IContainer container, string text) =>
            Fill<TextDescriptor>(container, x => { }).Span(text);
        public static void PageBreak(this IContainer container) => ((Container)container).Content = new PageBreakContent();

        static T Fill<T>(IContainer container, Action<T> handler) where T : new()
        {
            var content = new T();
            handler(content);
            ((Container)container).Content = content;
            return content;
        }

        public static void Image(this IContainer container, byte[] imageData, ImageScaling scaling) =>
            ((Container)container).Content = new ImageContent { Data = imageData, Scaling = scaling };

        public static void Image(this IContainer container, string filePath, ImageScaling scaling = ImageScaling.FitWidth) =>
            Image(container, File.ReadAllBytes(filePath), scaling);
    }

    public class ColumnDescriptor
    {
        internal float ItemSpacing;
        internal readonly List<Container> Items = new List<Container>();

        public void Spacing(float value) => ItemSpacing = value;

        public IContainer Item() => Add(Items);

        internal static Container Add(List<Container> list)
        {
            list.Add(new Container());
            return list[list.Count - 1];
        }
    }

    public class TableDescriptor
    {
        internal readonly TableColumnsDefinitionDescriptor Columns = new TableColumnsDefinitionDescriptor();
        internal readonly TableCellDescriptor HeaderCells = new TableCellDescriptor();
        internal readonly TableCellDescriptor BodyCells = new TableCellDescriptor();
        internal bool ExtendLastCells;

        public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) => handler(Columns);
        // The header rows are repeated at the top of every page the table runs onto.
        public void Header(Action<TableCellDescriptor> handler) => handler(HeaderCells);
        public ITableCellContainer Cell() => BodyCells.Cell();
        // The last cell of each column is stretched down to the table's last row.
        public void ExtendLastCellsToTableBottom() => ExtendLastCells = true;
    }

    public class TableColumnsDefinitionDescriptor
    {
        // Size is in points for a constant column and a share of the rest for a relative one.
        internal readonly List<(float Size, bool Constant)> Definitions = new List<(float, bool)>();

        public void RelativeColumn(float size = 1) => Definitions.Add((size, false));
        public void ConstantColumn(float size) => Definitions.Add((size, true));
    }

    public class TableCellDescriptor
    {
        internal readonly List<Container> Cells = new List<Container>();

        public ITableCellContainer Cell() => ColumnDescriptor.Add(Cells);
    }

    internal enum SpanKind
    {
        Text,
        PageNumber,
        TotalPages
    }

    public class TextDescriptor
    {
        internal readonly List<TextSpanDescriptor> Spans = new List<TextSpanDescriptor>();

        public TextSpanDescriptor Span(string text) => Add(SpanKind.Text, text);
        public void CurrentPageNumber() => Add(SpanKind.PageNumber, null);
        public void TotalPages() => Add(SpanKind.TotalPages, null);

        TextSpanDescriptor Add(SpanKind kind, string content)
        {
            Spans.Add(new TextSpanDescriptor(kind, content));
            return Spans[Spans.Count - 1];
        }
    }

    public class TextSpanDescriptor
    {
        internal readonly SpanKind Kind;
        internal readonly string Content;
        internal TextStyle SpanStyle = new TextStyle();

        internal TextSpanDescriptor(SpanKind kind, string content)
        {
            Kind = kind;
            Content = content;
        }

        // The values set in style replace the span's own.
        public TextSpanDescriptor Style(TextStyle style) => Set(style.Over(SpanStyle));
        public TextSpanDescriptor FontColor(string color) => Set(SpanStyle.FontColor(color));
        public TextSpanDescriptor FontSize(float size) => Set(SpanStyle.FontSize(size));
        public TextSpanDescriptor Bold() => Set(SpanStyle.Bold());

        TextSpanDescriptor Set(TextStyle style)
        {
            SpanStyle = style;
            return this;
        }
    }
}

// Stand-in for the PDF layout library (namespace QuestPDF): the document, container and text style
// types, the metadata, the page sizes and the table cell. The layout and the PDF writing are handed
// on to MigraDocCore / PdfSharpCore (see PdfWriter.cs).
using System;
using QuestPDF.Fluent;

namespace QuestPDF.Infrastructure
{
    public interface IDocument
    {
        void Compose(IDocumentContainer container);
        QuestPDF.Drawing.DocumentMetadata GetMetadata();
    }

    public interface IDocumentContainer
    {
        // Adds a section of pages; every call starts on a new page.
        IDocumentContainer Page(Action<PageDescriptor> handler);
    }

    // A slot of the layout; filled through the extension methods of QuestPDF.Fluent.
    public interface IContainer
    {
    }

    public enum ImageScaling
    {
        FitWidth,
        FitHeight
    }

    // A text style; every method returns a changed copy, so a shared style is never altered.
    // Unset values are taken from the surrounding default style.
    public class TextStyle
    {
        internal float? Size;
        internal bool? IsBold;
        internal string Color;
        internal string Family;
        internal TextStyle FallbackStyle;

        public static TextStyle Default { get; } = new TextStyle();

        public TextStyle FontSize(float value) => With(x => x.Size = value);
        public TextStyle Bold() => With(x => x.IsBold = true);
        // DejaVu Sans has no semi-bold face, so semi-bold is drawn bold.
        public TextStyle SemiBold() => With(x => x.IsBold = true);
        public TextStyle FontColor(string value) => With(x => x.Color = value);
        public TextStyle FontFamily(string value) => With(x => x.Family = value);
        public TextStyle Fallback(TextStyle value) => With(x => x.FallbackStyle = value);

        TextStyle With(Action<TextStyle> change)
        {
            var copy = (TextStyle)MemberwiseClone();
            change(copy);
            return copy;
        }

        // This style's set values over those of under.
        internal TextStyle Over(TextStyle under)
        {
            return new TextStyle
            {
                Size = Size ?? under.Size,
                IsBold = IsBold ?? under.IsBold,
                Color = Color ?? under.Color,
                Family = Family ?? under.Family,
                FallbackStyle = FallbackStyle ?? under.FallbackStyle
            };
        }
    }
}

namespace QuestPDF.Drawing
{
    public class DocumentMetadata
    {
        public static DocumentMetadata Default => new DocumentMetadata();
    }
}

namespace QuestPDF.Helpers
{
    // A page size in points.
    public class PageSize
    {
        public float Width { get; }
        public float Height { get; }

        internal PageSize(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public PageSize Landscape() => new PageSize(Math.Max(Width, Height), Math.Min(Width, Height));
    }

    public static class PageSizes
    {
        public static PageSize A4 => new PageSize(595.4f, 842f);
    }
}

namespace QuestPDF.Elements.Table
{
    // A table cell. Row and Column place it (1-based); a cell with neither takes the next free
    // place after the cell added before it.
    public interface ITableCellContainer : QuestPDF.Infrastructure.IContainer
    {
        ITableCellContainer Row(uint value);
        ITableCellContainer Column(uint value);
        ITableCellContainer RowSpan(uint value);
        ITableCellContainer ColumnSpan(uint value);
    }
}

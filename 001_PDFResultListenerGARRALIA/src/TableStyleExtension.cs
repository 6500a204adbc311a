/*
 * QuestPDF extension methods that style report table cells and text. Label cells get a grey
 * background and bold text, while value cells are white with regular or bold text in a chosen
 * color. Step text is indented, then bolded or colored according to its StepResultModel and
 * TableDataModel. Row shading alternates through a static color that every caller shares, so the
 * order of ChangeTableRowColor calls decides each row's shade.
 */
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using OpenTap;
using System;

namespace PDFResultListener_GARRALIA
{
    public static class TableStyleExtension
    {
        static StepResultModel _model;
        /// <summary>
        /// Common cell frame with a 1-unit border and 2-unit padding, grey when dark and white
        /// otherwise.
        /// </summary>
        private static IContainer Cell(this IContainer container, bool dark)
        {
            return container
                .Border(1)
                .Background(dark ? "#e0e0e0" : "#ffffff")
                .Padding(2);
        }
        public static void LabelCell(this IContainer container, string text)
        {
            container.Cell(true).AlignMiddle().Text(text).Style(_boldTextStyle);
        }
        public static void ValueCell(this IContainer container, string value, string color = "#000000", bool isResultData = false)
        {
            container.Cell(false).AlignMiddle().Text(value).Style(isResultData ? _boldTextStyle : _textStyle).FontColor(color);
        }
        private static TextSpanDescriptor RegularText(this IContainer container, string text)
        {
            return container.Text(text).Style(_textStyle);
        }
        private static TextSpanDescriptor BoldText(this IContainer container, string text)
        {
            return container.Text(text).Style(_boldTextStyle);
        }

        public static void ExtText(this IContainer container, string text, StepResultModel model, TableDataModel dataModel)
        {
            _model = model;
            text = dataModel.Indent + text;
            // Groups and subgroups are bold and every other step is regular weight, all in the
            // status color from dataModel. The check on model.Parent.IsSubGroup needs a parent on
            // non-group nodes.
            if (model.IsGroup || model.IsSubGroup)
                BoldText(container, text).FontColor(dataModel.Color);
            else if (model.Parent.IsSubGroup)
                RegularText(container, text).FontColor(dataModel.Color);
            else
                RegularText(container, text).FontColor(dataModel.Color);
        }

        public static void ExtTextShortReport(this IContainer container, string text, StepResultModel model, TableDataModel dataModel)
        {
            _model = model;
            // The color follows the step's own status: exact Fail is red, any status containing
            // Pass is green, Aborted is amber, Informative is blue, and anything else keeps the
            // style's black. Result must be set.
            if (model.Result.Status == Verdict.Fail.ToString())
                RegularText(container, text).FontColor("#c62828");
            else if (model.Result.Status.Contains(Verdict.Pass.ToString()))
                RegularText(container, text).FontColor("#2e7d32");
            else if (model.Result.Status == Verdict.Aborted.ToString())
                RegularText(container, text).FontColor("#f9a825");
            else if (model.Result.Status == "Informative")
                RegularText(container, text).FontColor("#1565c0");
            else
                RegularText(container, text);
        }

        /// <summary>
        /// Static initializers run in text order, so this fallback must stay above the styles that
        /// use it.
        /// </summary>
        static TextStyle _fallBackTextStyle = new TextStyle().FontSize(10).FontFamily("Segoe UI").FontColor("#000000");
        static TextStyle _boldTextStyle = TextStyle.Default.Fallback(_fallBackTextStyle).FontSize(10).Bold().FontColor("#000000");
        static TextStyle _boldTextStyleLarge = TextStyle.Default.Fallback(_fallBackTextStyle).FontSize(16).Bold().FontColor("#000000");
        static TextStyle _textStyle = TextStyle.Default.Fallback(_fallBackTextStyle).FontSize(10).FontColor("#000000");
        static TextStyle _textStyleLarge = TextStyle.Default.Fallback(_fallBackTextStyle).FontSize(16).FontColor("#000000");
        private static string _currentColor = "#e0e0e0";

        public static string CurrentColor { get => _currentColor; set => _currentColor = value; }

        /// <summary>
        /// Toggles between the two greys and returns the new one; from the starting value, the
        /// first call gives #f5f5f5.
        /// </summary>
        public static string ChangeTableRowColor()
        {
            if (_currentColor == "#f5f5f5")
                _currentColor = "#e0e0e0";
            else
                _currentColor = "#f5f5f5";
            return _currentColor;
        }
    }

}

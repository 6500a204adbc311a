// Stand-in for the host application's plug-in SDK (namespace TestPlanner.PluginDevelopment.Gui): the
// plot of an array result against its limits, drawn plainly as a PNG.
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace TestPlanner.PluginDevelopment.Gui
{
    public interface IResultPlot
    {
        void CreateView(string status, string title);
        object GetPlot();
    }

    public class ResultPlot : IResultPlot
    {
        private readonly double[] _values;
        private readonly double _lowerLimit;
        private readonly double _upperLimit;
        private string _status = "";
        private string _title = "";

        public ResultPlot(IEnumerable values, double lowerLimit, double upperLimit)
        {
            _values = values.Cast<object>().Select(System.Convert.ToDouble).ToArray();
            _lowerLimit = lowerLimit;
            _upperLimit = upperLimit;
        }

        public void CreateView(string status, string title)
        {
            _status = status;
            _title = title;
        }

        /// <summary>
        /// PNG bytes: the title, the limits as red lines and the values as a blue line.
        /// </summary>
        public object GetPlot()
        {
            const int width = 800, height = 300, margin = 30;
            var all = _values.Concat(new[] { _lowerLimit, _upperLimit }).ToArray();
            double min = all.Min(), max = all.Max(), span = max > min ? max - min : 1;
            float X(int i) => margin + (width - 2 * margin) * (_values.Length > 1 ? i / (float)(_values.Length - 1) : 0.5f);
            float Y(double v) => (float)(height - margin - (height - 2 * margin) * (v - min) / span);
            using (var bitmap = new Bitmap(width, height))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var font = new Font(FontFamily.GenericSansSerif, 10))
            {
                graphics.Clear(Color.White);
                graphics.DrawString(_title, font, Brushes.Black, margin, 5);
                graphics.DrawLine(Pens.Red, margin, Y(_lowerLimit), width - margin, Y(_lowerLimit));
                graphics.DrawLine(Pens.Red, margin, Y(_upperLimit), width - margin, Y(_upperLimit));
                var points = _values.Select((v, i) => new PointF(X(i), Y(v))).ToArray();
                if (points.Length > 1)
                    graphics.DrawLines(new Pen(_status == "Fail" ? Color.DarkRed : Color.Blue, 2), points);
                using (var stream = new MemoryStream())
                {
                    bitmap.Save(stream, ImageFormat.Png);
                    return stream.ToArray();
                }
            }
        }
    }
}

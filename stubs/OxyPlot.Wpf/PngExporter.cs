// Stand-in for OxyPlot.Wpf.PngExporter: writes a plot model as a PNG picture of Width x Height
// pixels. The drawing is done by the served OxyPlot.SkiaSharp exporter.
using System.IO;
using System.Windows.Media.Imaging;

namespace OxyPlot.Wpf
{
    public class PngExporter : IExporter
    {
        public int Width { get; set; } = 700;

        public int Height { get; set; } = 400;

        public void Export(IPlotModel model, Stream stream)
        {
            new SkiaSharp.PngExporter { Width = Width, Height = Height }.Export(model, stream);
        }

        public void ExportToFile(IPlotModel model, string path)
        {
            ExporterExtensions.ExportToFile(this, model, path);
        }

        public BitmapSource ExportToBitmap(IPlotModel model)
        {
            using (var stream = new MemoryStream())
            {
                Export(model, stream);
                stream.Position = 0;
                return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
        }
    }
}

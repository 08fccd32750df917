// Stand-in for OxyPlot.Wpf.ExporterExtensions: writes a plot model to a file with any exporter.
using System.IO;

namespace OxyPlot.Wpf
{
    public static class ExporterExtensions
    {
        public static void ExportToFile(this IExporter exporter, IPlotModel model, string path)
        {
            using (var stream = File.Create(path))
            {
                exporter.Export(model, stream);
            }
        }
    }
}

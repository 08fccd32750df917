/*
 * Renders the spectra chart's plot model as a 1200×800 PNG and either puts the bitmap on the
 * clipboard or writes it to a file the user picks.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using MahApps.Metro.Controls;
using OxyPlot;
using OxyPlot.Wpf;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        private void OnGraphCopyCb(object sender, EventArgs e)
        {
            PngExporter pngExporter = new PngExporter
            {
                Width = 1200,
                Height = 800
            };
            // This changes the model itself, so the white background stays after the copy.
            mySpectraData.Model.Background = OxyColors.White;
            BitmapSource img = pngExporter.ExportToBitmap(mySpectraData.Model);

            Clipboard.SetImage(img);
        }
        private void OnGraphCopy(object sender, EventArgs e)
        {
            SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

            dlg.Filter = "PNG Bitmap Files|*.png";

            dlg.AddExtension = true;

            // ShowDialog returns a nullable bool, so both cancel and null skip the export.
            if (dlg.ShowDialog() == true)
            {
                PngExporter pngExporter = new PngExporter { Width = 1200, Height = 800 };
                // No background is set here, so the file uses whatever background the model has at
                // the time.
                pngExporter.ExportToFile(mySpectraData.Model, dlg.FileName);
            }
        }
    }
}

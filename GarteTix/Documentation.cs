/*
 * Builds a MigraDoc report step by step and writes it to PDF. A caller creates a Document, then
 * calls the WriteToDocument overloads in order. Text and heading calls add to the shared section
 * field, which is created on first use or when a new section is requested. The array overloads
 * turn values into tab- and newline-separated text and pass it to the text overload, which lays it
 * out as tables, while the chart overloads add line, column and bar charts to the document's last
 * section. CloseDocument hands the finished document to a Worker that renders and saves it on its
 * own STA thread.
 */
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Shapes.Charts;
using MigraDocCore.Rendering;
using System;
using System.Threading;
using System.Windows;

namespace GarteTix
{

    class Documentation
    {
        /// <summary>
        /// The current section that later calls append to. It persists across calls, so paragraphs
        /// and tables stay together until a call starts a new section.
        /// </summary>
        public Section section = null;

        private Document document=null;
    

        /// <summary>
        /// The section field is not reset here, so using the same instance for a second document
        /// needs section set back to null first.
        /// </summary>
        public Document CreateDocument()
        {
            return new Document();
        }

        /// <summary>
        /// headingStyle selects the style: 0 is a centred 16 pt bold title, 1 is a 14 pt bold heading,
        /// and 11 is a 14 pt bold heading that opens a new section. Any other value leaves an empty
        /// paragraph.
        /// </summary>
        public void WriteToDocument(Document document,string header,int headingStyle)
        {
            // Creates the first section on demand so the first heading has somewhere to go.
            if (section == null) section = document.AddSection();
            Paragraph paragraph = section.AddParagraph();
            if (headingStyle == 0) {
                paragraph.Format.Alignment = ParagraphAlignment.Center;
                paragraph.Format.Font.Size = 16;
                paragraph.AddFormattedText(header,TextFormat.Bold);
            }
            else if (headingStyle == 1)
            {
                paragraph.Format.Font.Size = 14;
                paragraph.AddFormattedText(header,TextFormat.Bold);
            }
            else if (headingStyle == 11)
            {
                // Style 11 always opens a fresh section, even when one exists. The paragraph added
                // above stays behind, empty, in the previous section.
                section = document.AddSection();
                paragraph = section.AddParagraph();
                paragraph.Format.Font.Size = 14;
                paragraph.AddFormattedText(header, TextFormat.Bold);
            }

        }

        /// <summary>
        /// Chooses a layout from the separators in output. No tab gives a plain paragraph, tabs
        /// without a newline give a one-row table, and tabs with newlines give one table row per
        /// line.
        /// </summary>
        public void WriteToDocument(Document document,string output,bool newsec = false)
        {

            // newsec forces a new section; otherwise the existing one is reused, or created if
            // none exists yet.
            if (newsec) section = document.AddSection();
            if (section == null) section = document.AddSection();
            if (!(output.Contains("\t")))
            {
                Paragraph paragraph = section.AddParagraph();
                paragraph.AddText(output);
            }
            else if (!(output.Contains("\n")))
            {
                // Each tab-separated field gets its own 3 cm column, so "a\tb\tc" becomes one row
                // of three cells.
                MigraDocCore.DocumentObjectModel.Tables.Table table = new MigraDocCore.DocumentObjectModel.Tables.Table();
                string[] substrings = output.Split('\t');
                int len = substrings.Length;
                for (int k = 0; k < len; k++)
                {
                    table.AddColumn(Unit.FromCentimeter(3));
                }
                MigraDocCore.DocumentObjectModel.Tables.Row row = table.AddRow();
                for (int k = 0; k < substrings.Length; k++)
                {
                    MigraDocCore.DocumentObjectModel.Tables.Cell cell = row.Cells[k];
                    cell.AddParagraph(substrings[k]);
                }
                document.LastSection.Add(table);
            }
            else
            {
                MigraDocCore.DocumentObjectModel.Tables.Table table = new MigraDocCore.DocumentObjectModel.Tables.Table();
                string[] lines = output.Split('\n');
                //Setting the column width and alignment
                int maxcol = 0;
                for (int k = 0; k < lines.Length; k++)
                {
                    string[] substrings = lines[k].Split('\t');
                    if (substrings.Length > maxcol) maxcol = substrings.Length;
                }
                // Adds one left-aligned column plus maxcol right-aligned ones, giving maxcol+1
                // columns. Cells fill from index 0, so the first field of each line lands in the
                // left-aligned column. A trailing newline produces a final row holding one empty
                // cell.
                MigraDocCore.DocumentObjectModel.Tables.Column column = table.AddColumn();
                column.Format.Alignment = ParagraphAlignment.Left;
                for (int j = 0; j < maxcol; j++)
                {
                    column = table.AddColumn();
                    column.Format.Alignment = ParagraphAlignment.Right;
                    // With more than 6 fields, each right-aligned column is narrowed to 45 so that
                    // wide tables fit.
                    if (maxcol > 6) column.Width = 45;
                }
                for (int k = 0; k < lines.Length; k++)
                {
                    MigraDocCore.DocumentObjectModel.Tables.Row row = table.AddRow();
                    string[] substrings = lines[k].Split('\t');
                    for (int j = 0; j < substrings.Length; j++)
                    {
                        MigraDocCore.DocumentObjectModel.Tables.Cell cell = row.Cells[j];
                        cell.AddParagraph(substrings[j]);
                    }
                }
                //Landscape if more than 11 columns
                PageSetup pageSetup = document.DefaultPageSetup.Clone();
                pageSetup.Orientation = Orientation.Landscape;
                // Only the current section is switched to landscape. The cloned setup leaves the
                // document's default page settings unchanged.
                if (maxcol > 11) section.PageSetup = pageSetup;
                document.LastSection.Add(table);
            }
        }


        /// <summary>
        /// Each value is rounded to 3 decimals using the current culture's number format, and each
        /// value is followed by a tab and each row by a newline. For example, {1.23456, 2; 3, 4}
        /// becomes "1.235\t2\t\n3\t4\t\n", which takes the multi-row table path.
        /// </summary>
        public void WriteToDocument(Document document, double[,] array)
        {
            string output = "";
            for (int k = 0; k < array.GetLength(0); k++)
            {
                for (int j = 0; j < array.GetLength(1); j++)
                {
                    output = output + Math.Round(array[k, j], 3).ToString() + "\t";
                }
                output += "\n";
            }
            this.WriteToDocument(document, output, false);
        }

        /// <summary>
        /// Draws one point per row of modelRows in four line series: element 1, element 10, the
        /// mean of elements 6 and 7, and element 11. Element 0 supplies the x label, so every row
        /// needs at least 12 elements.
        /// </summary>
        public void WriteToDocument(Document document, System.Collections.Generic.List<double[]> modelRows, bool newsec)
        {
            // Unlike the text overload, this one does not create a section when none exists.
            // section must already be set or newsec must be true, because its PageSetup is
            // assigned below.
            if (newsec) section = document.AddSection();
            double min = 10000;
            double max = -10000;
            for (int k = 0; k < modelRows.Count; k++)
            {
                //Calculate bounds from vector of Z-values
                if (modelRows[k][1] < min) min = modelRows[k][1];
                if (modelRows[k][1] > max) max = modelRows[k][1];
                if (modelRows[k][10] < min) min = modelRows[k][10];
                if (modelRows[k][10] > max) max = modelRows[k][10];
                if (modelRows[k][11] < min) min = modelRows[k][11];
                if (modelRows[k][11] > max) max = modelRows[k][11];
                if (modelRows[k][6] < min) min = modelRows[k][6];
                if (modelRows[k][7] < min) min = modelRows[k][7];
            }
            if (max == Math.Ceiling(max)) max = Math.Ceiling(max) + 1;
            else max = Math.Ceiling(max);

            Chart chart = new Chart();
            //Create chart
            chart.Left = 0;
            chart.Width = Unit.FromCentimeter(16);
            chart.Height = Unit.FromCentimeter(12);

            double[] yValues = new double[modelRows.Count];
            for (int j = 0; j < modelRows.Count; j++)
            {
                //Prepare data
                yValues[j] = (modelRows[j][1]);
            }
            Series rmsecSeries = chart.SeriesCollection.AddSeries();
            rmsecSeries.ChartType = ChartType.Line;
            rmsecSeries.Add(yValues);
            rmsecSeries.LineFormat.Color = new Color(255, 00, 00);
            rmsecSeries.HasDataLabel = true;
            rmsecSeries.MarkerStyle = MarkerStyle.None;
            rmsecSeries.Name = "RMSEC";
            for (int j = 0; j < modelRows.Count; j++)
            {
                //Prepare data
                yValues[j] = (modelRows[j][10]);
            }
            Series rmsecvSeries = chart.SeriesCollection.AddSeries();
            rmsecvSeries.ChartType = ChartType.Line;
            rmsecvSeries.Add(yValues);
            rmsecvSeries.LineFormat.Color = new Color(00, 00, 255);
            rmsecvSeries.HasDataLabel = true;
            rmsecvSeries.MarkerStyle = MarkerStyle.None;
            rmsecvSeries.Name = "RMSECV";

            for (int j = 0; j < modelRows.Count; j++)
            {
                //Prepare data
                yValues[j] = (modelRows[j][6]+modelRows[j][7])/2;
            }
            Series biasSeries = chart.SeriesCollection.AddSeries();
            biasSeries.ChartType = ChartType.Line;
            biasSeries.Add(yValues);
            biasSeries.LineFormat.Color = new Color(00, 255, 00);
            biasSeries.HasDataLabel = true;
            biasSeries.MarkerStyle = MarkerStyle.None;
            biasSeries.Name = "bias (SECV)";

            for (int j = 0; j < modelRows.Count; j++)
            {
                //Prepare data
                yValues[j] = (modelRows[j][11]);
            }
            Series rmsepSeries = chart.SeriesCollection.AddSeries();
            rmsepSeries.ChartType = ChartType.Line;
            rmsepSeries.Add(yValues);
            rmsepSeries.LineFormat.Color = new Color(00, 125, 125);
            rmsepSeries.HasDataLabel = true;
            rmsepSeries.MarkerStyle = MarkerStyle.None;
            rmsepSeries.Name = "RMSEP";

            
            XSeries xseries = chart.XValues.AddXSeries();
            for (int j = 0; j < modelRows.Count; j++)
            {
                // X labels are element 0 of each row, formatted with the current culture.
                xseries.Add(modelRows[j][0].ToString());
            }

            chart.XAxis.MajorTickMark = TickMarkType.Outside;
            chart.XAxis.Title.Caption = "Position";
            
            chart.YAxis.MajorTickMark = TickMarkType.Outside;
            chart.YAxis.HasMajorGridlines = true;

            chart.PlotArea.LineFormat.Color = Colors.DarkGray;
            chart.PlotArea.LineFormat.Width = 2;

            chart.FooterArea.AddLegend();

            PageSetup pageSetup = document.DefaultPageSetup.Clone();


            pageSetup.Orientation = Orientation.Portrait;


            section.PageSetup = pageSetup;
            document.LastSection.Add(chart);

        }


        /// <summary>
        /// Joins the strings with tabs and newlines without any formatting. A row {"a","b"} becomes
        /// "a\tb\t\n", which the text overload then lays out as a table.
        /// </summary>
        public void WriteToDocument(Document document, string[,] array)
        {
            string output = "";
            for (int k = 0; k < array.GetLength(0); k++)
            {
                for (int j = 0; j < array.GetLength(1); j++)
                {
                    output = output + array[k, j] + "\t";
                }
                output += "\n";
            }
            this.WriteToDocument(document, output, false);
        }


        /// <summary>
        /// Only the first element of each row of valueRows is counted.
        /// </summary>
        public void WriteToDocument(Document document, double[][] valueRows)
        {

            // Writes to document.LastSection, so the document must already have at least one
            // section.
            Paragraph paragraph = document.LastSection.AddParagraph("Histogram", "Heading1");
            Chart chart = new Chart();
            chart.Left = 0;
            
            double[] values = new double[valueRows.GetLength(0)];
            for (int k = 0; k < valueRows.GetLength(0); k++)
            {
                values[k] = valueRows[k][0];
            }
            double min = 10000;
            double max = -10000;
            for (int k = 0; k < values.Length; k++)
            {
                //Calculate bounds from vector of Z-values
                if (values[k] < min) min = values[k];
                if (values[k] > max) max = values[k];
            }
            //Initialize the bounds by rounding floor/cieling to integer level depending on whether they are whole or not
            if (min == Math.Floor(min)) min = Math.Floor(min) - 1;
            else min = Math.Floor(min);
            // Whole bounds are pushed outward, which keeps the largest value strictly below max so
            // it falls in the last bin. For the values 2.0, 3.5 and 7.2, min becomes 1, max
            // becomes 8 and bin is 7/11, about 0.636.
            if (max == Math.Ceiling(max)) max = Math.Ceiling(max) + 1;
            else max = Math.Ceiling(max);

            //Bin is 1/11th of the range
            double bin = (max - min) / 11;

            // A value is counted in bin j when min+bin*j <= value < min+bin*(j+1). With no rows,
            // min becomes 9999 and max becomes -9999, so bin is negative and every count stays 0.
            double[] dist = new double[11];
            for (int k = 0; k < values.Length; k++)
            {
                for (int j = 0; j < dist.Length; j++)
                {
                    //Distribute the histogram value counter to the bins
                    if (values[k] >= min + bin * j && values[k] < min + bin * (j + 1)) dist[j]++;
                }
            }

            chart.Width = Unit.FromCentimeter(16);
            chart.Height = Unit.FromCentimeter(12);
            Series series = chart.SeriesCollection.AddSeries();
            series.ChartType = ChartType.Column2D;
            series.Add(dist);
            series.HasDataLabel = true;
            XSeries xseries = chart.XValues.AddXSeries();
            for (int k = 0; k < dist.Length; k++)
            {
                // Each label is the lower edge of its bin, rounded to 2 decimals. With min 1 and
                // bin 7/11, the first labels are 1, 1.64 and 2.27.
                xseries.Add((Math.Round((min + k * bin), 2)).ToString());
            }

            chart.XAxis.MajorTickMark = TickMarkType.Outside;
            chart.XAxis.Title.Caption = "X-Axis";

            chart.YAxis.MajorTickMark = TickMarkType.Outside;
            chart.YAxis.HasMajorGridlines = true;

            chart.PlotArea.LineFormat.Color = Colors.DarkGray;
            chart.PlotArea.LineFormat.Width = 1;
            document.LastSection.Add(chart);

        }


        /// <summary>
        /// Spaces nw x positions evenly from sw to ew inclusive. For example, sw 400, ew 500 and nw
        /// 11 give 400, 410, …, 500. nw must be at least 2 for the step to be finite.
        /// </summary>
        public void WriteToDocument(Document document, float[,] spect, float sw, float ew, int nw, int[] bvs, int rf)
        {
            float[] xdata = new float[nw];
            for (int j = 0; j < nw; j++)
            {
                xdata[j] = (sw + (j) * (ew - sw) / (nw - 1));
            }
            document.LastSection.Add(this.DefineCharts(spect, xdata, bvs, rf));
        }

        /// <summary>
        /// Plots at most the first two rows of spect as light blue lines. spect needs at least
        /// xdata.Length columns, because each row is read at every x position.
        /// </summary>
        public Chart DefineCharts(float[,] spect, float[] xdata, int[] bvs,int rf)
        {
            Chart chart = new Chart();
            chart.Left = 0;
            chart.Width = Unit.FromCentimeter(16);
            chart.Height = Unit.FromCentimeter(8);
            for (int k = 0; k < Math.Min(2, spect.GetLength(0)); k++)
            {
                double[] yValues = new double[xdata.Length];
                for (int j = 0; j < xdata.Length; j++)
                {
                    yValues[j] = spect[k, j];
                }
                Series series = chart.SeriesCollection.AddSeries();
                series.ChartType = ChartType.Line;
                series.LineFormat.Color = Colors.LightBlue;
                series.LineFormat.Width = Unit.FromMillimeter(1);
                series.MarkerStyle = MarkerStyle.None;
                series.Add(yValues);
            }
            XSeries xseries = chart.XValues.AddXSeries();
            string[] xstr = new string[xdata.Length];
            for (int j = 0; j < xdata.Length; j++)
            {
                // Only every 100th x position gets a label, so long spectra do not crowd the axis;
                // the rest are left blank.
                if (j % 100 == 0) xstr[j] = (xdata[j]).ToString(); else xstr[j] = "";
            }
            xseries.Add(xstr);
            // The bar series has one value per x position. All values are zero except index rf*4,
            // which takes the first spectrum's value there when any entry of bvs is 0. rf*4 must
            // therefore be a valid index into both xdata and spect.
            Series series1 = chart.SeriesCollection.AddSeries();
            series1.ChartType = ChartType.Bar2D;
            double[] yValues1 = new double[xdata.Length];
            for (int j = 0; j < bvs.Length; j++)
            {
                if (bvs[j] == 0) yValues1[rf * 4] = spect[0, rf * 4];
            }
            series1.Add(yValues1);
            chart.XAxis.MajorTickMark = TickMarkType.Outside;
            chart.XAxis.Title.Caption = "Wavelength [nm]";

            chart.YAxis.MajorTickMark = TickMarkType.Outside;
            chart.YAxis.HasMajorGridlines = true;

            chart.PlotArea.LineFormat.Color = Colors.DarkGray;
            chart.PlotArea.LineFormat.Width = 1;
            return chart;
        }

        /// <summary>
        /// Returns as soon as the worker thread starts, without waiting for the PDF. Rendering
        /// reads the document on that thread, so the caller should stop changing document after
        /// this call.
        /// </summary>
        public void CloseDocument(Document document,string filename)
        {
            Worker workerObject = new Worker();
            workerObject.document = document;
            workerObject.filename = filename;
            Thread workerThread = new Thread(workerObject.DoWork);
            // The worker may show a SaveFileDialog and MessageBox, which WPF requires to run on an
            // STA thread.
            workerThread.SetApartmentState(ApartmentState.STA);
            workerThread.Start();
        }


        /// <summary>
        /// Opens whatever file exists at filename. CloseDocument does not wait for the save, so the
        /// file may not be written yet when this runs.
        /// </summary>
        public void ShowDocument(string filename)
        {
            System.Diagnostics.Process.Start(filename); 

        }



    }

    /// <summary>
    /// Renders a MigraDoc document to PDF and saves it. document and filename must be set before
    /// DoWork runs on its thread.
    /// </summary>
    public class Worker
    {
        // Volatile is used as hint to the compiler that this data
        // member is accessed by multiple threads.
        private volatile bool _shouldStop;

        public Document document = null;
        public string filename = "";
        // This method will be called when the thread is started.
        public void DoWork()
        {
            
            try
            {
                PdfDocumentRenderer pdf = new PdfDocumentRenderer();
                pdf.Document = document;
                // The whole document is rendered before any save, so a rendering failure skips
                // straight to the outer handler.
                pdf.RenderDocument();
                try
                {
                    // If this save fails, the user is asked for another path, with the failed name
                    // pre-filled. Cancelling only reports that nothing was saved.
                    pdf.PdfDocument.Save(filename);
                }
                catch
                {
                    Microsoft.Win32.SaveFileDialog saveDialog = new Microsoft.Win32.SaveFileDialog();
                    saveDialog.Filter = "PDF |*.pdf";
                    saveDialog.CheckFileExists = false;
                    saveDialog.FileName = filename;
                    saveDialog.Title = "Can't access file: "+filename+". Please choose another loccation.";
                    if (saveDialog.ShowDialog() == true)
                    {
                        pdf.PdfDocument.Save(saveDialog.FileName);
                    }
                    else MessageBox.Show("No output saved");
                }
            }
            catch (Exception ex)
            {
                string wt = ex.Message + "\n\n" + ex.StackTrace.ToString();
                // Reports any exception from rendering or from the second save attempt in a
                // message box instead of letting it end the thread.
                MessageBox.Show(ex.GetBaseException().ToString() + "\n" + ex.Message.ToString());

            }
        }
    
        public void RequestStop()
        {
            _shouldStop = true;
        }
    }
}

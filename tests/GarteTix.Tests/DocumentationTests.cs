/*
 * Builds report documents through Documentation, renders them to PDF with MigraDoc and reads the
 * files back with PdfSharp to check their text and page orientation. A histogram chart's bin
 * counts are checked in memory. Every test calls CreateDocument before its WriteToDocument calls,
 * which add headings, tab-separated tables and a chart in the order given.
 */
using System.IO;
using System.Linq;
using System.Text;
using GarteTix;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.Rendering;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;
using Xunit;

namespace GarteTix.Tests
{
    public class DocumentationTests
    {
        // Renders and saves the report the way Documentation's Worker does. The Worker itself
        // cannot run here: its error path shows WPF dialogs, which Mono does not have.
        private static PdfDocument SaveAndRead(Document document, string path)
        {
            var renderer = new PdfDocumentRenderer { Document = document };
            renderer.RenderDocument();
            renderer.PdfDocument.Save(path);
            // The checks run on the file as read back from disk, not on the renderer's in-memory
            // document.
            return PdfReader.Open(path, PdfDocumentOpenMode.ReadOnly);
        }

        [Fact]
        public void ReportWithATableIsSavedAsPdf()
        {
            var doc = new Documentation();
            Document document = doc.CreateDocument();
            doc.WriteToDocument(document, "Validation of Protein", 0);
            // Tabs split cells and newlines split rows, giving a table of three rows of three
            // cells with Sample, Lab and Predicted in the first row.
            doc.WriteToDocument(document, "Sample\tLab\tPredicted\nWheat1\t12.5\t12.1\nWheat2\t13.0\t13.4", false);
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pdf");

            PdfDocument pdf = SaveAndRead(document, path);

            Assert.StartsWith("%PDF", Encoding.ASCII.GetString(File.ReadAllBytes(path), 0, 4));
            // Joins the decoded content streams of every page as ASCII; PDF draws text from
            // strings in parentheses, so each asserted word must appear as one whole string.
            string text = string.Concat(pdf.Pages.Cast<PdfPage>().SelectMany(p => Enumerable.Range(0, p.Contents.Elements.Count)
                .Select(i => Encoding.ASCII.GetString(p.Contents.Elements.GetDictionary(i).Stream.UnfilteredValue))));
            foreach (var word in new[] { "Validation", "Protein", "Sample", "Predicted", "Wheat2", "13.4" })
                Assert.Contains("(" + word + ")", text);
            File.Delete(path);
        }

        [Fact]
        public void TableWiderThanElevenColumnsTurnsItsPageToLandscape()
        {
            var doc = new Documentation();
            Document document = doc.CreateDocument();
            doc.WriteToDocument(document, "Narrow\ttable\n1\t2", true);
            // Two rows of twelve cells each, 1..12 and 13..24, written after a two-column table
            // that stays on a portrait page.
            doc.WriteToDocument(document, string.Join("\t", Enumerable.Range(1, 12)) + "\n" + string.Join("\t", Enumerable.Range(13, 12)), true);
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pdf");

            PdfDocument pdf = SaveAndRead(document, path);

            Assert.True(pdf.Pages[0].Width < pdf.Pages[0].Height);
            // Only the first and last pages are checked, so the wide table may take more than one
            // page.
            Assert.True(pdf.Pages[pdf.PageCount - 1].Width > pdf.Pages[pdf.PageCount - 1].Height);
            File.Delete(path);
        }

        [Fact]
        public void HistogramCountsAValueOnABinEdge()
        {
            var doc = new Documentation();
            Document document = doc.CreateDocument();
            doc.WriteToDocument(document, "Residuals", 0);
            // Bounds 0 and 11 give bins one wide, so 3 lies on the edge between two bins.
            doc.WriteToDocument(document, new[] { new[] { 0.5 }, new[] { 3.0 }, new[] { 10.5 } });

            var chart = (MigraDocCore.DocumentObjectModel.Shapes.Charts.Chart)document.LastSection.Elements.LastObject;
            var series = chart.SeriesCollection[0];
            double total = 0;
            // Each of the three values must land in exactly one bin, so the counts sum to 3; the
            // edge value dropped or counted twice would give 2 or 4.
            for (int i = 0; i < series.Elements.Count; i++) total += ((MigraDocCore.DocumentObjectModel.Shapes.Charts.Point)series.Elements[i]).Value;
            Assert.Equal(3, total);
        }
    }
}

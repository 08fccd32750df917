using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using GarteTix;
using Xunit;

namespace GarteTix.Tests
{
    public class SeriesImportTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "imp" + Guid.NewGuid().ToString("N"));

        public SeriesImportTests() { Directory.CreateDirectory(dir); }
        public void Dispose() { Directory.Delete(dir, true); }

        [Fact]
        public void CsvNamesSurviveTheTextExport()
        {
            Serie a = new Serie { Nw = 3, Sw = 1100, Ew = 1104, xUnit = "nm" };
            foreach (string n in new[] { "Wheat A", "Wheat B", "Barley C" })
            {
                Sample p = (Sample)FormatterServices.GetUninitializedObject(typeof(Sample));
                p.Name = n; p.Selected = true; p.Spect = new float[] { 0.1f, 0.2f, 0.3f };
                a.samples.Add(p);
            }
            string f = Path.Combine(dir, "set.csv");
            a.writeTXT(f, ";", true);
            Spectra r = new Spectra();
            Assert.Equal(3, r.readCSV(f));
            Assert.Equal(new[] { "Wheat A", "Wheat B", "Barley C" }, r.l_samplename.Take(3));
        }

        [Fact]
        public void MetrohmCsvHasTheXValuesFirstAndOneSpectrumPerLine()
        {
            string f = Path.Combine(dir, "grain 7.csv");
            File.WriteAllText(f, "1000;1000,5;1001;1001,5\n0,5;0,25;0,125;0,0625\n0,1;0,2;0,3;0,4\n");
            Spectra r = new Spectra();
            Assert.Equal(2, r.readCSV(f));
            Assert.Equal(new object[] { 4, 1000f, 1001.5f, 0.5f }, new object[] { r.nw, r.sw, r.ew, r.wi });
            Assert.Equal(new[] { 0.5f, 0.25f, 0.125f, 0.0625f }, Enumerable.Range(0, 4).Select(j => r.l_spect[0, j]));
            Assert.Equal(0.4f, r.l_spect[1, 3]);
            Assert.Equal(new[] { "grain 7", "grain 7" }, r.l_samplename.Take(2));
        }
    }
}

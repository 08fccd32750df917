using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using GarteTix;
using Xunit;

namespace GarteTix.Tests
{
    public class TransferSlipTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "tms" + Guid.NewGuid().ToString("N"));

        public void Dispose() { if (Directory.Exists(dir)) Directory.Delete(dir, true); }

        /// <summary>Finish of a new transfer model writes under a per-instrument folder that is not there yet.</summary>
        [Fact]
        public void WriteSTDCreatesTheInstrumentFolderAndReadsBack()
        {
            Spectra s = new Spectra { sw = 1100, ew = 1104, nw = 3, sn = "3010", mn = "M1", std = new float[3, 3] };
            for (int j = 0; j < 3; j++) { s.std[0, j] = 0.01f * j; s.std[1, j] = 1; s.std[2, j] = j; }
            string path = Path.Combine(dir, "M1", "fg wheat 2024.std");

            s.writeSTD(path);

            PredictionOld r = new PredictionOld();
            Assert.Equal(0, r.readSTD(path));
            Assert.Equal("3010", r.sns); Assert.Equal(3, r.nws);
            Assert.Equal(0.02f, r.filestd[2]); Assert.Equal(1f, r.filestdb[1]);
        }

        /// <summary>
        /// An imported .std model carries no PDS (OnTModelFileOpen sets it to null); saving it as
        /// .Tmodel goes through XmlSerializer, which reads PDS2. The model is made without its
        /// constructor, which sizes the arrays from MainWindow (a WPF window, which does not load here).
        /// </summary>
        [Fact]
        public void ImportedModelWithoutPDSSavesAsTmodel()
        {
            TModel m = (TModel)FormatterServices.GetUninitializedObject(typeof(TModel));
            m.Name = "imported"; m.Ns = 1; m.Nw = 2;
            m.Bias = new double[] { 0.1, 0.2 }; m.Slope = new double[] { 1, 1 }; m.Sq = new double[2];
            m.PDS = null;

            StringWriter w = new StringWriter();
            new XmlSerializer(typeof(TModel)).Serialize(w, m);

            Assert.Contains("<Name>imported</Name>", w.ToString());
            Assert.DoesNotContain("PDS2", w.ToString());
        }
    }
}

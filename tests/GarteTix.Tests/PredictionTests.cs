using System;
using System.IO;
using GarteTix;
using Xunit;

namespace GarteTix.Tests
{
    public class PredictionTests
    {
        // A one-equation model in the shape Models2nmdl and PrepareSTD give it: one factor, a
        // grid of nw points starting at 1000 with step 1, the mask oi, coefficients bs on the
        // unmasked points and intercept b0.
        private static PredictionNew Model(int nw, char[] oi, float[] bs, float b0, int scatt, int[] der, float[] mscmean)
        {
            var m = new PredictionNew();
            m.nc = 1;
            m.PrepareSTD(1);
            m.wi[0] = 1;
            m.nw = new[] { nw }; m.nw1 = new int[1]; m.sw = new[] { 1000f }; m.ew = new[] { 1000f + nw - 1 };
            m.nameeqa = new[] { "Protein" }; m.Alligator_version = new string[1];
            m.eqa_ns = new[] { 10 }; m.eqa_nw = new[] { bs.Length }; m.eqa_mean = new[] { 0f };
            m.fact = new[] { 1 }; m.factor = new[] { 1 }; m.cvg = new[] { 1 };
            m.scatt = new[] { scatt }; m.scatt2 = new int[1]; m.signal = new int[1]; m.signal2 = new int[1];
            m.der = new int[1, 5]; m.der2 = new int[1, 5];
            for (int n = 0; n < 5; n++) m.der[0, n] = der[n];
            m.mscmean = new[] { mscmean }; m.emsc_vector = new float[1][]; m.mscmean2 = new float[1][]; m.emsc_vector2 = new float[1][];
            m.oi = new[] { oi };
            m.b0 = new[] { new[] { b0 } }; m.bs = new[] { new[] { bs } };
            m.rplsw = new[] { new float[bs.Length] }; m.pls1mean = new[] { new float[bs.Length] };
            for (int i = 0; i < bs.Length; i++) m.rplsw[0][i] = 1;
            m.weights = new[] { new[] { new float[bs.Length] } }; m.loadings = new[] { new[] { new float[bs.Length] } };
            m.r = new[] { new[] { 1f } }; m.calsamples = new[] { new string[0] }; m.cscores = new float[1][][];
            m.logValue = new bool[1]; m.transx = new[] { 1f }; m.slope = new[] { 1f }; m.bias = new float[1];
            return m;
        }

        private static Spectra Spectrum(float[] values)
        {
            var spc = new Spectra(1, values.Length);
            spc.sw = 1000; spc.ew = 1000 + values.Length - 1; spc.wi = 1;
            for (int i = 0; i < values.Length; i++) spc.l_spect[0, i] = values[i];
            return spc;
        }

        // The spectrum 1, 2, 4, 3, 5 (mean 3, sd sqrt(2.5), sum of squares 55) is pretreated by
        // the model's scatter code or derivative, and the model reads the value at one point.
        // detrend: x = -2..2, line 3 + 0.9x, residual -0.2 at x = -2, x² term -1/34, so
        // -0.2 + 4/34. msc: the reference 2, 3, 7, 7, 11 fitted on the spectrum gives
        // -0.6 + 2.2x. ISI 2,2,1,1: x0 - 2x2 + x4 at the centre. SG first derivative over 5
        // points: (-2x0 - x1 + x3 + 2x4) / 10.
        [Theory]
        [InlineData(102, 0, 0, 0, 0, 0, 2, 0.632455532)]      // SNV: (4 - 3) / sqrt(2.5)
        [InlineData(2, 0, 0, 0, 0, 0, 2, 2.529822128)]        // SNV without centring: 4 / sqrt(2.5)
        [InlineData(3, 0, 0, 0, 0, 0, 0, -0.082352941)]       // detrend
        [InlineData(1, 0, 0, 0, 0, 0, 0, -0.052084573)]       // SNV, then detrend: the detrend value / sqrt(2.5)
        [InlineData(4, 0, 0, 0, 0, 0, 2, 8.2)]                // MSC
        [InlineData(7, 0, 0, 0, 0, 0, 2, 0.134839972)]        // normalize: (4 - 3) / sqrt(55)
        [InlineData(0, 1, 2, 2, 1, 1, 2, -2.0)]               // ISI derivative
        [InlineData(0, 3, 1, 2, 2, 2, 2, 0.9)]                // Savitzky-Golay derivative
        [InlineData(0, 3, 1, 2, 1, 1, 2, 0.8)]                // SG, 2 left and 1 right: line slope over x = -2..1, 4 / 5
        [InlineData(6, 0, 0, 0, 0, 0, 2, 0.714285714)]        // continuum removal: the hull from 1 at 0 to 3 at 3 is 7/3 at 2, (4 - 7/3) / (7/3)
        public void PredictionAppliesThePretreatment(int scatt, int derkind, int d0, int d1, int d2, int d3, int point, double expected)
        {
            var oi = "00000".ToCharArray();
            oi[point] = '1';
            var model = Model(5, oi, new[] { 1f }, 0, scatt, new[] { derkind, d0, d1, d2, d3 }, new float[] { 2, 3, 7, 7, 11 });

            Assert.Equal(0, model.calculate(Spectrum(new float[] { 1, 2, 4, 3, 5 })));
            Assert.Equal(expected, model.l_erg[0][0][0], 4);
        }

        [Fact]
        public void PlsModelPredictsTheKnownValue()
        {
            // Calibration spectra where y = 2·x0 - x1 + 0.5·x2 + 5 holds exactly; the model is
            // fitted on centred data as the calibration does, and its intercept takes the means.
            float[][] cal = { new float[] { 1, 2, 3 }, new float[] { 2, 1, 0 }, new float[] { 3, 5, 1 }, new float[] { 0, 2, 4 }, new float[] { 4, 4, 2 } };
            double[][] x = new double[5][]; double[][] y = new double[5][];
            double[] xmean = new double[3]; double ymean = 0;
            for (int i = 0; i < 5; i++)
            {
                x[i] = new double[3];
                for (int j = 0; j < 3; j++) { x[i][j] = cal[i][j]; xmean[j] += cal[i][j] / 5.0; }
                y[i] = new[] { 2.0 * cal[i][0] - cal[i][1] + 0.5 * cal[i][2] + 5 };
                ymean += y[i][0] / 5;
            }
            for (int i = 0; i < 5; i++)
            {
                for (int j = 0; j < 3; j++) x[i][j] -= xmean[j];
                y[i][0] -= ymean;
            }
            var pls = new PLShome(x, y, 3, 0);
            float[] b = new float[3];
            double b0 = ymean;
            for (int j = 0; j < 3; j++) { b[j] = (float)pls.bs[2, j]; b0 -= pls.bs[2, j] * xmean[j]; }

            var model = Model(3, "111".ToCharArray(), b, (float)b0, 0, new int[5], null);
            model.calculate(Spectrum(new float[] { 3, 1, 2 }));

            Assert.Equal(2 * 3 - 1 + 0.5 * 2 + 5, model.l_erg[0][0][0], 3);
        }

        [Fact]
        public void OlderModelScoresAreNotDeflated()
        {
            // Versions up to 0.12.5.40 take every score from the spectrum itself; 0.10.7 is one
            // of them, whatever its build number.
            var model = Model(2, "11".ToCharArray(), new float[2], 0, 0, new int[5], null);
            model.fact = new[] { 2 }; model.Alligator_version = new[] { "Alligator 0.10.7.0" };
            model.b0 = new[] { new float[2] }; model.bs = new[] { new[] { new float[2], new float[2] } }; model.r = new[] { new float[2] };
            model.weights = new[] { new[] { new float[] { 1, 0 }, new float[] { 1, 0 } } };
            model.loadings = new[] { new[] { new float[] { 1, 0 }, new float[] { 1, 0 } } };

            model.calculate(Spectrum(new float[] { 3, 0 }));

            Assert.Equal(3f, model.l_scores[0][0][1]);
        }

        [Fact]
        public void SplitSpectrumIsProjectedWhole()
        {
            // Split after point 1; the signal direction v = (0, 0, 0.6, 0.8, 0) is removed from
            // the joined spectrum: y·v = 4.8, so point 2 becomes 4 - 4.8·0.6.
            var model = Model(5, "00100".ToCharArray(), new[] { 1f }, 0, 0, new int[5], null);
            model.nw1 = new[] { 2 }; model.signal = new[] { 1 }; model.V = new[] { new[] { new float[] { 0, 0, 0.6f, 0.8f, 0 } } };

            model.calculate(Spectrum(new float[] { 1, 2, 4, 3, 5 }));

            Assert.Equal(1.12, model.l_erg[0][0][0], 4);
        }

        [Fact]
        public void StandardOnAFinerGridKeepsTheSpectrum()
        {
            // The standard has step 1 over 1000..1008 and leaves values as they are; a spectrum
            // with step 2 over the same range comes back on the standard's grid.
            var m = new PredictionNew();
            m.PrepareSTD(1);
            m.sw = new[] { 1000f }; m.ew = new[] { 1008f }; m.wi[0] = 2;
            m.sws[0] = 1000; m.ews[0] = 1008; m.wis[0] = 1; m.nws[0] = 9;
            for (int k = 0; k < 9; k++) m.filestdb[k] = 1;

            var st = m.matchstdspc(new float[] { 0, 2, 4, 6, 8 }, 1000, 1008, 2, 5, 0, 5, 1000, 1008, 2, 0);

            Assert.Equal(new object[] { 9, 1000f, 1f }, new object[] { st.wave, st.ssw, st.swi });
            Assert.Equal(5f, st.specta[5], 4);
        }

        [Fact]
        public void SplinePeakIsTheHighestPoint()
        {
            // The curve peaks at 2 and rises once more, from 3 to 4, on its falling side.
            float pos = new PredictionNew().SpLinePeakPos(new float[] { 1, 2, 3, 4, 5 }, new float[] { 0, 10, 2, 3, 0 }, 1, 5, 401);

            Assert.InRange(pos, 1.8f, 2.2f);
        }

        [Fact]
        public void MissingCalibrationFileIsReported()
        {
            Assert.Equal(-1, new PredictionNew().ReadCal(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".cal")));
        }

        [Fact]
        public void CalibrationFileOpenInAnotherProgramIsRead()
        {
            // Another program holds the file open and lets others only read it; the reader still
            // gets as far as the signature, which this file lacks.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".cal");
            File.WriteAllBytes(file, new byte[2]);
            try
            {
                using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    Assert.Equal(-2, new PredictionNew().ReadCal(file));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void CalibrationFileWithoutPlsCalIsReported()
        {
            // The signature, then a PLSFACT block of one factor and no PLSCAL block, so the
            // regression vectors cannot be built.
            byte[] bytes = new byte[256];
            bytes[0] = 0xd0; bytes[1] = 0xcf;
            bytes[64] = 0xff;
            System.Text.Encoding.Unicode.GetBytes("PLSFACT").CopyTo(bytes, 128);
            bytes[248] = 7;
            bytes[192] = 7;
            bytes[210] = 1;
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".cal");
            File.WriteAllBytes(file, bytes);
            try
            {
                Assert.Equal(-2, new PredictionNew().ReadCal(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void IsiExportReadsBack()
        {
            // The EQA, PCA and LIB files as the ISI export writes them, read back as the import does.
            var m = new PredictionOld();
            m.nc = 1; m.nw = 4; m.sw = 1100; m.ew = 1106; m.mn = "M1"; m.sn = "M1"; m.fileid = "";
            m.nameeqa = new[] { "Protein" }; m.eqa_ns = new[] { 40 }; m.eqa_nw = new[] { 2 }; m.fact = new[] { 3 };
            m.cvg = new[] { 4 }; m.scatt = new[] { 4 }; m.der = new int[,] { { 1, 4, 4, 1 } };
            m.eqa_mean = new[] { 12.5f }; m.eqa_sec = new[] { 0.3f }; m.eqa_secv = new[] { 0.4f }; m.eqa_sd = new[] { 1.2f };
            m.eqa_r2 = new[] { 0.95f }; m.eqa_r2cv = new[] { 0.9f }; m.b0 = new[] { 0.7f };
            m.bs = new float[1, 4]; m.bs[0, 0] = 1.5f; m.bs[0, 1] = -2.5f;
            m.mscmean = new float[1, 4]; m.mscmean[0, 3] = 0.25f;
            m.oi = new char[1, 4]; m.oi[0, 0] = (char)1; m.oi[0, 2] = (char)1;
            m.fullwave = 4; m.nw_pca = m.pcawave = 2; m.pcasamples = 2; m.pcafactor = m.allpcafactors = 1; m.pcascatt = 4;
            m.derpca[1] = 4; m.pcamscmean[1] = 3; m.pcaoi = new char[] { (char)1, '\0', (char)1, '\0' };
            m.r = new float[,] { { 0.1f }, { 0.2f } }; m.weights = new float[,] { { 0.6f, 0.8f } };
            m.libscores = new float[,] { { 1 }, { -1 } };
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".eqa");
            try
            {
                Assert.Equal(0, m.writeEQA(file));
                Assert.Equal(0, m.writePCA(file.Replace(".eqa", ".pca")));
                Assert.Equal(0, m.writeLIB(file.Replace(".eqa", ".lib")));

                var r = new PredictionOld();
                Assert.Equal(0, r.readEQA(file));
                Assert.Equal(0, r.readPCA(file.Replace(".eqa", ".pca")));
                Assert.Equal(0, r.readLIB(file.Replace(".eqa", ".lib")));

                Assert.Equal(new object[] { 1, 4, 1100f, 1106f, "M1", "Protein", 40, 2, 3, 4, 4, 12.5f, 0.4f, 0.9f, 0.7f, 1.5f, -2.5f, 0.25f },
                    new object[] { r.nc, r.nw, r.sw, r.ew, r.mn, r.nameeqa[0], r.eqa_ns[0], r.eqa_nw[0], r.fact[0], r.cvg[0], r.der[0, 1], r.eqa_mean[0], r.eqa_secv[0], r.eqa_r2cv[0], r.b0[0], r.bs[0, 0], r.bs[0, 1], r.mscmean[0, 3] });
                Assert.Equal("1010", new string(new[] { r.oi[0, 0], r.oi[0, 1], r.oi[0, 2], r.oi[0, 3] }));
                Assert.Equal(m.Dt, r.Dt);
                Assert.Equal(new object[] { "M1", 1100f, 1106f, 4, 2, 2, 1, 4, 4, 3f, "1010", 0.1f, 0.2f, 0.8f },
                    new object[] { r.mnp, r.swp, r.ewp, r.fullwave, r.nw_pca, r.pcasamples, r.pcafactor, r.pcascatt, r.derpca[1], r.pcamscmean[1], new string(r.pcaoi), r.r[0, 0], r.r[1, 0], r.weights[0, 1] });
                Assert.Equal(new object[] { 2, 1, "Protein", -1f }, new object[] { r.libsamples, r.nc, r.const_name[0], r.libscores[1, 0] });
            }
            finally
            {
                foreach (var ext in new[] { ".eqa", ".pca", ".lib" }) File.Delete(file.Replace(".eqa", ext));
            }
        }
    }
}

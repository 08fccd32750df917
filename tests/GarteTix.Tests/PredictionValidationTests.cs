/*
 * Checks that PredictionNew reproduces known predictions from spectra held in a Spectra object.
 * The first test trains a 4-factor SIMPLS model with Accord.NET on eight generated samples and
 * copies its means, intercepts, coefficients, weights and loadings into a PredictionNew. It then
 * expects calculate to give Accord's own prediction for every sample at every factor count. The
 * second test writes a Python script to a temporary file and runs it through calculateScript with
 * an IronPython engine. It expects back the script's constituent name and one value per sample.
 */
using System;
using System.IO;
using Accord.Statistics.Analysis;
using GarteTix;
using Xunit;

namespace GarteTix.Tests
{
    public class PredictionValidationTests
    {
        [Fact]
        public void DeflatedPlsModelPredictsItsOwnValuesAtEveryFactor()
        {
            // A 4-factor SIMPLS model of 8 made samples on 6 points, no pretreatment, filled in
            // as Models2nmdl fills it; its version turns on the score deflation.
            double[][] x = new double[8][]; double[][] y = new double[8][];
            for (int i = 0; i < 8; i++)
            {
                x[i] = new double[6];
                for (int w = 0; w < 6; w++) x[i][w] = Math.Sin(1 + i * 0.9 + w * w * 0.37 + i * w * 0.21);
                // The Cos(i) term keeps y from being an exact linear function of x, so predictions
                // at different factor counts differ.
                y[i] = new[] { 3 * x[i][0] - x[i][2] + 0.5 * x[i][5] + Math.Cos(i) + 10 };
            }
            var pls = new PartialLeastSquaresAnalysis(AnalysisMethod.Center, PartialLeastSquaresAlgorithm.SIMPLS) { NumberOfLatentFactors = 4 };
            pls.Learn(x, y, null);

            var m = new PredictionNew();
            m.nc = 1; m.PrepareSTD(1); m.wi[0] = 1;
            // sw 1000 to ew 1005 at step wi 1 spans six points, matching nw and the Spectra width
            // set below.
            m.nw = new[] { 6 }; m.nw1 = new int[1]; m.sw = new[] { 1000f }; m.ew = new[] { 1005f };
            m.nameeqa = new[] { "Protein" }; m.Alligator_version = new[] { "Alligator 1.13.6.41" };
            m.eqa_ns = new[] { 8 }; m.eqa_nw = new[] { 6 }; m.eqa_mean = new[] { 0f };
            m.fact = new[] { 4 }; m.factor = new[] { 4 }; m.cvg = new[] { 1 };
            m.scatt = new int[1]; m.scatt2 = new int[1]; m.signal = new int[1]; m.signal2 = new int[1];
            m.der = new int[1, 5]; m.der2 = new int[1, 5];
            m.oi = new[] { "111111".ToCharArray() };
            m.b0 = new[] { new float[4] }; m.bs = new[] { new float[4][] };
            m.weights = new[] { new float[4][] }; m.loadings = new[] { new float[4][] };
            m.rplsw = new[] { new float[] { 1, 1, 1, 1, 1, 1 } }; m.pls1mean = new[] { new float[6] };
            m.r = new[] { new float[4] }; m.calsamples = new[] { new string[0] }; m.cscores = new float[1][][];
            m.logValue = new bool[1]; m.transx = new[] { 1f }; m.slope = new[] { 1f }; m.bias = new float[1];
            // The model centers its predictors, so the predictor means go into pls1mean.
            for (int w = 0; w < 6; w++) m.pls1mean[0][w] = (float)pls.Predictors.Means[w];
            for (int f = 0; f < 4; f++)
            {
                // Slot f holds the regression with f + 1 factors, so index 3 is the full 4-factor
                // model.
                var reg = pls.CreateRegression(f + 1);
                m.b0[0][f] = (float)reg.Intercepts[0];
                m.bs[0][f] = new float[6]; m.weights[0][f] = new float[6]; m.loadings[0][f] = new float[6];
                for (int w = 0; w < 6; w++)
                {
                    m.bs[0][f][w] = (float)reg.Coefficients[w, 0];
                    m.weights[0][f][w] = (float)pls.Weights[w][f];
                    m.loadings[0][f][w] = (float)pls.Predictors.FactorMatrix[w][f];
                }
            }
            var spc = new Spectra(8, 6);
            spc.sw = 1000; spc.ew = 1005; spc.wi = 1;
            for (int i = 0; i < 8; i++)
                for (int w = 0; w < 6; w++) spc.l_spect[i, w] = (float)x[i][w];

            // The test expects calculate to return 0 on success and to fill
            // l_erg[sample][constituent][factor].
            Assert.Equal(0, m.calculate(spc));
            for (int f = 0; f < 4; f++)
            {
                // Accord's own predictions at f + 1 factors are the reference, compared to three
                // decimal places.
                double[][] own = pls.CreateRegression(f + 1).Transform(x);
                for (int i = 0; i < 8; i++)
                    Assert.Equal(own[i][0], m.l_erg[i][0][f], 3);
            }
        }

        [Fact]
        public void PythonModelScriptPredictsEverySample()
        {
            // A validation script as OnRSelect picks it: it reads the spectra and names its
            // constituent.
            string script = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".py");
            File.WriteAllText(script, "name = 'Protein'\nprediction = [2 * s[0] + s[2] + range[2] for s in samples]\n");
            var spc = new Spectra(2, 3);
            spc.sw = 1000; spc.ew = 1002; spc.wi = 1;
            spc.l_spect[0, 0] = 1; spc.l_spect[0, 2] = 4; spc.l_spect[1, 0] = -1; spc.l_spect[1, 2] = 0.5f;
            try
            {
                var p = new PredictionNew();
                Assert.Equal("Protein", p.calculateScript(spc, IronPython.Hosting.Python.CreateEngine(), script));
                // Sample 0 gives 2·1 + 4 = 6 and sample 1 gives 2·(−1) + 0.5 = −1.5. Both expected
                // values therefore need range[2] to add 3.
                Assert.Equal(new[] { 9f, 1.5f }, new[] { p.l_erg[0][0][0], p.l_erg[1][0][0] });
            }
            finally
            {
                // The file is deleted in finally, so it is removed even when an assertion fails.
                File.Delete(script);
            }
        }
    }
}

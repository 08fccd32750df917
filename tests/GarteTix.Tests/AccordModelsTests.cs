using System.Collections.Generic;
using System.Linq;
using Accord.MachineLearning.VectorMachines.Learning;
using Accord.Neuro;
using Accord.Neuro.Learning;
using Accord.Statistics.Analysis;
using Accord.Statistics.Kernels;
using GarteTix;
using Xunit;

namespace GarteTix.Tests
{
    // The predictions of SVM, ANN and DA models, and the signal pretreatment, go through
    // PredictionNew, which computes with the Accord members. The machines are trained here as the
    // model-building code trains them.
    public class AccordModelsTests
    {
        // A one-constituent model on a grid of nw points from 1000 in steps of 1, with no
        // pretreatment, every point used, and slope 1 and bias 0.
        private static PredictionNew Model(int nw, string subtype)
        {
            var m = new PredictionNew();
            m.nc = 1;
            m.PrepareSTD(1);
            m.wi[0] = 1;
            m.nw = new[] { nw }; m.nw1 = new int[1]; m.sw = new[] { 1000f }; m.ew = new[] { 1000f + nw - 1 };
            m.scatt = new int[1]; m.scatt2 = new int[1]; m.signal = new int[1]; m.signal2 = new int[1];
            m.der = new int[1, 5]; m.der2 = new int[1, 5];
            m.UID = new[] { "M1" }; m.rf = new[] { 1 }; m.subtype = new[] { subtype }; m.substitution = new[] { "" };
            m.eqa_nw = new[] { nw }; m.eqa_mean = new float[1]; m.slope = new[] { 1f }; m.bias = new float[1];
            return m;
        }

        private static Spectra Samples(params float[][] rows)
        {
            var spc = new Spectra(rows.Length, rows[0].Length);
            spc.nc = 1; spc.sw = 1000; spc.ew = 1000 + rows[0].Length - 1; spc.wi = 1;
            for (int i = 0; i < rows.Length; i++)
                for (int j = 0; j < rows[i].Length; j++)
                    spc.l_spect[i, j] = rows[i][j];
            return spc;
        }

        // Two-point spectra with y = 2·x0 − x1.
        private static readonly double[][] X = Enumerable.Range(0, 20).Select(i => new double[] { i % 5, (i * 3) % 7 }).ToArray();
        private static readonly double[] Y = X.Select(x => 2 * x[0] - x[1]).ToArray();

        [Fact]
        public void SvmModelPredictsALinearRelation()
        {
            // A linear-kernel ε-SVR (ε = 0.01) fits the centred values; the prediction adds YMean back.
            var model = Model(2, "SVM");
            model.XMean = new[] { new float[2] }; model.XSd = new[] { new[] { 1f, 1f } }; model.YMean = new[] { 5f };
            var learner = new SequentialMinimalOptimizationRegression { Complexity = 100, Tolerance = 1e-3, Epsilon = 0.01, Kernel = new Linear(0) };
            model.svm = new[] { learner.Learn(X, Y) };

            Assert.Equal(0, model.calculateSVM(Samples(new float[] { 3, 1 })));
            Assert.Equal(2 * 3 - 1 + 5, model.l_erg[0][0][0], 1);
        }

        [Fact]
        public void AnnModelPredictsALinearRelation()
        {
            // Inputs are scaled from [Minx, Maxx] and outputs from [YMin, YMax] onto [0, 1], as the
            // prediction maps them; a linear network learns the relation exactly.
            var model = Model(2, "ANN");
            model.Minx = new[] { new double[] { 0, 0 } }; model.Maxx = new[] { new double[] { 4, 6 } };
            model.YMin = new[] { -6f }; model.YMax = new[] { 8f };
            double[][] input = X.Select(x => new[] { x[0] / 4, x[1] / 6 }).ToArray();
            double[][] output = Y.Select(y => new[] { (y + 6) / 14 }).ToArray();
            var network = new ActivationNetwork(new LinearFunction(1), 2, 1, 1);
            var teacher = new ResilientBackpropagationLearning(network);
            for (int epoch = 0; epoch < 5000 && teacher.RunEpoch(input, output) > 1e-12; epoch++) { }
            model.network = new[] { network };

            Assert.Equal(0, model.calculateANN(Samples(new float[] { 3, 1 })));
            Assert.Equal(2 * 3 - 1, model.l_erg[0][0][0], 2);
        }

        [Fact]
        public void DaModelAssignsTheNearestPcaGroup()
        {
            // Group 0 spans the x-y plane around the origin (variances 2/3 and 8/3, rank two);
            // group 1 is the same shape around (10, 10, 10). The point (0, 2, 0) has score 2 on
            // the first component of group 0: 2²/(8/3) over two kept components gives 0.75.
            var model = Model(3, "PCA");
            double[][] group0 = { new double[] { 1, 0, 0 }, new double[] { -1, 0, 0 }, new double[] { 0, 2, 0 }, new double[] { 0, -2, 0 } };
            double[][] group1 = group0.Select(x => x.Select(v => v + 10).ToArray()).ToArray();
            model.l_pca = new[] { new List<PrincipalComponentAnalysis>() };
            foreach (var group in new[] { group0, group1 })
            {
                var pca = new PrincipalComponentAnalysis(PrincipalComponentMethod.Center);
                pca.Learn(group);
                model.l_pca[0].Add(pca);
            }
            model.d3array = new[] { new double[2][][] };

            Assert.Equal(0, model.calculateDA(Samples(new float[] { 0, 2, 0 }, new float[] { 10, 11, 10 })));
            Assert.Equal(0.75, model.l_H[0][0][0], 5);
            Assert.Equal(new[] { 0f, 1f }, new[] { model.l_erg[0][0][0], model.l_erg[1][0][0] });
        }

        [Fact]
        public void DaSvmModelDecidesTheCluster()
        {
            // Two clusters of two-point spectra, around (0, 0) and (5, 5), learned one-vs-one with
            // an estimated Gaussian kernel.
            var model = Model(2, "SVM");
            double[][] x = Enumerable.Range(0, 20).Select(i => new double[] { (i < 10 ? 0 : 5) + (i % 3) * 0.3, (i < 10 ? 0 : 5) + (i % 4) * 0.2 }).ToArray();
            int[] y = Enumerable.Range(0, 20).Select(i => i < 10 ? 0 : 1).ToArray();
            var teacher = new MulticlassSupportVectorLearning<Gaussian>
            {
                Learner = p => new SequentialMinimalOptimization<Gaussian> { UseKernelEstimation = true, Complexity = 1, Epsilon = 1e-3, Tolerance = 1e-2 }
            };
            model.mcs = new[] { teacher.Learn(x, y) };
            var range = Enumerable.Repeat(new double[5], 2).ToArray();
            model.d3array = new[] { new[] { range, range } };

            Assert.Equal(0, model.calculateDA(Samples(new float[] { 0.2f, 0.1f }, new float[] { 5.4f, 5.1f })));
            Assert.Equal(new[] { 0f, 1f }, new[] { model.l_erg[0][0][0], model.l_erg[1][0][0] });
        }

        [Fact]
        public void SignalPretreatmentRemovesTheInterferingDirection()
        {
            // A PLS model b = (1, 2, 3) on spectra projected by I − vvᵀ with v = (1, 1, 0)/√2:
            // (3, 1, 2) becomes (1, −1, 2), which predicts 1 − 2 + 6 = 5.
            var m = Model(3, "PLS");
            m.signal[0] = 1;
            float s = (float)System.Math.Sqrt(0.5);
            m.V = new[] { new[] { new[] { s, s, 0f } } };
            m.nameeqa = new[] { "Protein" }; m.Alligator_version = new string[1];
            m.eqa_ns = new[] { 10 }; m.fact = new[] { 1 }; m.factor = new[] { 1 }; m.cvg = new[] { 1 };
            m.mscmean = new float[1][]; m.emsc_vector = new float[1][]; m.mscmean2 = new float[1][]; m.emsc_vector2 = new float[1][];
            m.oi = new[] { "111".ToCharArray() };
            m.b0 = new[] { new[] { 0f } }; m.bs = new[] { new[] { new float[] { 1, 2, 3 } } };
            m.rplsw = new[] { new float[] { 1, 1, 1 } }; m.pls1mean = new[] { new float[3] };
            m.weights = new[] { new[] { new float[3] } }; m.loadings = new[] { new[] { new float[3] } };
            m.r = new[] { new[] { 1f } }; m.calsamples = new[] { new string[0] }; m.cscores = new float[1][][];
            m.logValue = new bool[1]; m.transx = new[] { 1f };

            Assert.Equal(0, m.calculate(Samples(new float[] { 3, 1, 2 })));
            Assert.Equal(5, m.l_erg[0][0][0], 4);
        }
    }
}

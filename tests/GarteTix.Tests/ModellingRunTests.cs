using System;
using System.Linq;
using Accord.MachineLearning.VectorMachines.Learning;
using Accord.Statistics.Kernels;
using Xunit;

namespace GarteTix.Tests
{
    // The SVM calibration (workerSVMANN and its cross-validation steps) trains ε-SVR machines with
    // SequentialMinimalOptimizationRegression; the other parts of the LOCAL, SVM and ANN runs live
    // in MainWindow and cannot be reached here.
    public class ModellingRunTests
    {
        // 80 made samples of y = 3·x0 − 2·x1 + 0.5·x2 with centred inputs (the worker centres and
        // scales each input), learned as MainWindow.CrossValidationStepRun.cs sets the learner up:
        // complexity 2^5, tolerance and ε 0.001, a Gaussian (kernel 0, σ 1) or linear (kernel 1,
        // degree 1) kernel. The fit is checked on 30 new samples.
        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void SvmRegressionConvergesAndFitsMadeData(int kernel)
        {
            var random = new Random(1);
            Func<int, double[][]> inputs = n => Enumerable.Range(0, n).Select(i => new[] { random.NextDouble() - 0.5, random.NextDouble() - 0.5, random.NextDouble() - 0.5 }).ToArray();
            Func<double[], double> y = x => 3 * x[0] - 2 * x[1] + 0.5 * x[2];
            double[][] train = inputs(80), test = inputs(30);
            var teacher = new SequentialMinimalOptimizationRegression
            {
                Complexity = Math.Pow(2, 5),
                Tolerance = 1e-3,
                Epsilon = 1e-3,
                Kernel = kernel == 0 ? (IKernel)new Gaussian(1) : new Linear(0)
            };

            var svm = teacher.Learn(train, train.Select(y).ToArray());

            double[] predicted = svm.Score(test);
            Assert.True(Math.Sqrt(test.Select((x, i) => Math.Pow(predicted[i] - y(x), 2)).Average()) < 0.05);
        }
    }
}

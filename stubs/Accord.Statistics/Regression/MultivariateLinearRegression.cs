// Stand-in for Accord.NET's Accord.Statistics.Models.Regression.Linear.MultivariateLinearRegression,
// written from the program's callers (the regressions a PLS analysis creates):
// y = x·Coefficients + Intercepts, Coefficients indexed [input, output].
using System;

namespace Accord.Statistics.Models.Regression.Linear
{
    [Serializable]
    public class MultivariateLinearRegression
    {
        public MultivariateLinearRegression(double[,] coefficients, double[] intercepts)
        {
            Coefficients = coefficients;
            Intercepts = intercepts;
        }

        public double[,] Coefficients { get; }

        public double[] Intercepts { get; }

        public int NumberOfInputs => Coefficients.GetLength(0);

        public double[][] Transform(double[][] x)
        {
            int outputs = Coefficients.GetLength(1);
            var r = new double[x.Length][];
            for (int i = 0; i < x.Length; i++)
            {
                r[i] = new double[outputs];
                for (int k = 0; k < outputs; k++)
                {
                    double s = Intercepts[k];
                    for (int j = 0; j < NumberOfInputs; j++)
                        s += x[i][j] * Coefficients[j, k];
                    r[i][k] = s;
                }
            }
            return r;
        }

        /// <summary>R² of each output; with weights, a weighted R².</summary>
        public double[] CoefficientOfDetermination(double[][] x, double[][] y, double[] weights = null)
        {
            // Unlike Accord's overload, this one has no flag for an adjusted R², so only the plain
            // R² can be had.
            var p = Transform(x);
            int outputs = Coefficients.GetLength(1);
            var r = new double[outputs];
            for (int k = 0; k < outputs; k++)
            {
                double sw = 0, mean = 0;
                for (int i = 0; i < y.Length; i++)
                {
                    double w = weights == null ? 1 : weights[i];
                    sw += w;
                    mean += w * y[i][k];
                }
                mean /= sw;
                double sse = 0, sst = 0;
                for (int i = 0; i < y.Length; i++)
                {
                    double w = weights == null ? 1 : weights[i];
                    sse += w * (y[i][k] - p[i][k]) * (y[i][k] - p[i][k]);
                    sst += w * (y[i][k] - mean) * (y[i][k] - mean);
                }
                r[k] = 1 - sse / sst;
            }
            return r;
        }
    }
}

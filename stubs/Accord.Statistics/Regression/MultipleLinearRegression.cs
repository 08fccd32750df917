// Stand-in for Accord.NET's Accord.Statistics.Models.Regression.Linear.MultipleLinearRegression,
// written from the program's callers: y = Weights·x + Intercept, its R², the standard error of
// the fit and the standard errors of the parameters.
using System;

namespace Accord.Statistics.Models.Regression.Linear
{
    [Serializable]
    public class MultipleLinearRegression
    {
        internal MultipleLinearRegression(double[] weights, double intercept)
        {
            Weights = weights;
            Intercept = intercept;
        }

        public double[] Weights { get; }

        public double Intercept { get; }

        /// <summary>The weights (the intercept is kept apart in <see cref="Intercept"/>).</summary>
        public double[] Coefficients => Weights;

        public double[] Transform(double[][] x)
        {
            var r = new double[x.Length];
            for (int i = 0; i < x.Length; i++)
            {
                double s = Intercept;
                for (int j = 0; j < Weights.Length; j++)
                    s += Weights[j] * x[i][j];
                r[i] = s;
            }
            return r;
        }

        public double CoefficientOfDetermination(double[][] x, double[] y) => Tools.Determination(Transform(x), y);

        /// <summary>Standard error of the fit: √(SSE / (n − parameters)).</summary>
        public double GetStandardError(double[][] x, double[] y)
        {
            var p = Transform(x);
            double sse = 0;
            for (int i = 0; i < y.Length; i++)
                sse += (y[i] - p[i]) * (y[i] - p[i]);
            return System.Math.Sqrt(sse / (y.Length - Weights.Length - 1));
        }

        /// <summary>Standard error of each parameter: √(mse · C[i,i]) for the information matrix C.</summary>
        public double[] GetStandardErrors(double mse, double[,] informationMatrix)
        {
            var r = new double[informationMatrix.GetLength(0)];
            for (int i = 0; i < r.Length; i++)
                r[i] = System.Math.Sqrt(mse * informationMatrix[i, i]);
            return r;
        }
    }
}

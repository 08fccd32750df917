// Stand-in for Accord.NET's Accord.Statistics.Models.Regression.Linear.SimpleLinearRegression,
// written from the program's callers: y = Slope·x + Intercept.
using System;

namespace Accord.Statistics.Models.Regression.Linear
{
    [Serializable]
    public class SimpleLinearRegression
    {
        /// <summary>
        /// Only OrdinaryLeastSquares can create one here; Accord's class also has a public
        /// parameterless constructor.
        /// </summary>
        internal SimpleLinearRegression(double slope, double intercept)
        {
            Slope = slope;
            Intercept = intercept;
        }

        public double Slope { get; }

        public double Intercept { get; }

        public double[] Transform(double[] x)
        {
            var r = new double[x.Length];
            for (int i = 0; i < x.Length; i++)
                r[i] = Slope * x[i] + Intercept;
            return r;
        }

        public double CoefficientOfDetermination(double[] x, double[] y) => Tools.Determination(Transform(x), y);
    }
}

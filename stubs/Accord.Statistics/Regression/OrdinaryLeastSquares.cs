// Stand-in for Accord.NET's Accord.Statistics.Models.Regression.Linear.OrdinaryLeastSquares,
// written from the program's callers: least-squares fits of a simple or a multiple linear
// regression (MathNet.Numerics), and the information matrix (XᵀX)⁻¹ of the last multiple fit.
using System;
using MathNet.Numerics.LinearAlgebra;

namespace Accord.Statistics.Models.Regression.Linear
{
    public class OrdinaryLeastSquares
    {
        double[,] information;

        public bool UseIntercept { get; set; } = true;

        /// <summary>
        /// Unlike Accord's Learn, neither overload here takes sample weights, and every fit uses a
        /// QR solve; Accord's IsRobust option, which solves by SVD instead, is absent.
        /// </summary>
        public SimpleLinearRegression Learn(double[] x, double[] y)
        {
            int n = x.Length;
            if (!UseIntercept)
            {
                double sxy0 = 0, sxx0 = 0;
                for (int i = 0; i < n; i++) { sxy0 += x[i] * y[i]; sxx0 += x[i] * x[i]; }
                return new SimpleLinearRegression(sxy0 / sxx0, 0);
            }
            double mx = 0, my = 0;
            for (int i = 0; i < n; i++) { mx += x[i]; my += y[i]; }
            mx /= n; my /= n;
            double sxy = 0, sxx = 0;
            for (int i = 0; i < n; i++)
            {
                sxy += (x[i] - mx) * (y[i] - my);
                sxx += (x[i] - mx) * (x[i] - mx);
            }
            double slope = sxy / sxx;
            return new SimpleLinearRegression(slope, my - slope * mx);
        }

        public MultipleLinearRegression Learn(double[][] x, double[] y)
        {
            int n = x.Length, p = x[0].Length, cols = UseIntercept ? p + 1 : p;
            var X = Matrix<double>.Build.Dense(n, cols, (i, j) => j < p ? x[i][j] : 1.0);
            var Y = Vector<double>.Build.DenseOfArray(y);
            var beta = X.QR().Solve(Y);
            information = (X.TransposeThisAndMultiply(X)).Inverse().ToArray();
            var weights = new double[p];
            for (int j = 0; j < p; j++) weights[j] = beta[j];
            return new MultipleLinearRegression(weights, UseIntercept ? beta[p] : 0);
        }

        public double[,] GetInformationMatrix() => information;
    }
}

// Stand-in for Accord.NET's Accord.Statistics.Analysis.PartialLeastSquaresAnalysis (with its
// factors and variables), written from the program's callers: PLS on mean-centred data by NIPALS
// or SIMPLS, and linear regressions in the original units from any number of factors.
// Matrix work goes to MathNet.Numerics.
using System;
using System.Collections.Generic;
using System.Linq;
using Accord.Statistics.Models.Regression.Linear;
using MathNet.Numerics.LinearAlgebra;

namespace Accord.Statistics.Analysis
{
    [Serializable]
    public class PartialLeastSquaresAnalysis
    {
        // Columns are factors: W (weights, p×a), P (x loadings, p×a), Q (y loadings, m×a).
        Matrix<double> W, P, Q;
        double[] xMeans;

        public PartialLeastSquaresAnalysis(AnalysisMethod method, PartialLeastSquaresAlgorithm algorithm)
        {
            Method = method;
            Algorithm = algorithm;
        }

        public AnalysisMethod Method { get; set; }

        public PartialLeastSquaresAlgorithm Algorithm { get; set; }

        /// <summary>Factors to extract; 0 or more than the data allow means as many as the data allow.</summary>
        public int NumberOfLatentFactors { get; set; }

        public int NumberOfInputs { get; private set; }

        /// <summary>X weights, indexed [input][factor].</summary>
        public double[][] Weights { get; private set; }

        public IEnumerable<PartialLeastSquaresFactor> Factors { get; private set; }

        public PartialLeastSquaresVariables Predictors { get; private set; }

        public PartialLeastSquaresVariables Dependents { get; private set; }

        public MultivariateLinearRegression Learn(double[][] x, double[][] y, double[] weights = null)
        {
            int n = x.Length, p = x[0].Length, m = y[0].Length;
            NumberOfInputs = p;
            xMeans = ColumnMeans(x);
            var yMeans = ColumnMeans(y);
            var X = Matrix<double>.Build.Dense(n, p, (i, j) => x[i][j] - xMeans[j]);
            var Y = Matrix<double>.Build.Dense(n, m, (i, j) => y[i][j] - yMeans[j]);

            int max = System.Math.Min(n, p);
            int factors = NumberOfLatentFactors <= 0 || NumberOfLatentFactors > max ? max : NumberOfLatentFactors;
            W = Matrix<double>.Build.Dense(p, factors);
            P = Matrix<double>.Build.Dense(p, factors);
            Q = Matrix<double>.Build.Dense(m, factors);

            int found = Algorithm == PartialLeastSquaresAlgorithm.SIMPLS
                ? Simpls(X, Y, factors)
                : Nipals(X, Y, factors);

            // Factors beyond the rank of the data are left out.
            NumberOfLatentFactors = found;
            W = W.SubMatrix(0, p, 0, found);
            P = P.SubMatrix(0, p, 0, found);
            Q = Q.SubMatrix(0, m, 0, found);
            Weights = W.ToRowArrays();
            var loadings = P.ToRowArrays();
            Factors = Enumerable.Range(0, found)
                .Select(f => new PartialLeastSquaresFactor(P.Column(f).ToArray())).ToArray();
            Predictors = new PartialLeastSquaresVariables(xMeans, loadings);
            Dependents = new PartialLeastSquaresVariables(yMeans, Q.ToRowArrays());
            return CreateRegression(found);
        }

        /// <summary>The regression on the first <paramref name="factors"/> factors, in the original units.</summary>
        public MultivariateLinearRegression CreateRegression(int factors)
        {
            var w = W.SubMatrix(0, W.RowCount, 0, factors);
            var q = Q.SubMatrix(0, Q.RowCount, 0, factors);
            Matrix<double> B;
            if (Algorithm == PartialLeastSquaresAlgorithm.SIMPLS)
            {
                // SIMPLS weights give the scores from the centred data directly: B = R·Qᵀ.
                B = w * q.Transpose();
            }
            else
            {
                // NIPALS weights act on deflated data: B = W·(PᵀW)⁻¹·Qᵀ.
                var pk = P.SubMatrix(0, P.RowCount, 0, factors);
                B = factors == 0 ? w * q.Transpose() : w * (pk.TransposeThisAndMultiply(w)).Inverse() * q.Transpose();
            }
            var yMeans = Dependents.Means;
            var intercepts = new double[yMeans.Length];
            for (int k = 0; k < intercepts.Length; k++)
            {
                double s = yMeans[k];
                for (int j = 0; j < xMeans.Length; j++)
                    s -= xMeans[j] * B[j, k];
                intercepts[k] = s;
            }
            return new MultivariateLinearRegression(B.ToArray(), intercepts);
        }

        // SIMPLS (de Jong): unit-length scores t = X·r, loadings p = Xᵀt, q = Yᵀt, and the
        // cross-product S = XᵀY deflated on an orthonormal basis of the loadings.
        int Simpls(Matrix<double> X, Matrix<double> Y, int factors)
        {
            var S = X.TransposeThisAndMultiply(Y);
            var V = Matrix<double>.Build.Dense(X.ColumnCount, factors);
            double first = 0;
            for (int f = 0; f < factors; f++)
            {
                Vector<double> q = Y.ColumnCount == 1
                    ? Vector<double>.Build.Dense(1, 1.0)
                    : DominantEigenvector(S.TransposeThisAndMultiply(S));
                var r = S * q;
                var t = X * r;
                double norm = t.L2Norm();
                if (f == 0) first = norm;
                if (norm <= 1e-10 * first || norm == 0)
                    return f;
                t /= norm;
                r /= norm;
                var p = X.TransposeThisAndMultiply(t);
                var v = p.Clone();
                for (int g = 0; g < f; g++)
                    v -= V.Column(g) * V.Column(g).DotProduct(p);
                v /= v.L2Norm();
                S -= v.OuterProduct(v * S);
                V.SetColumn(f, v);
                W.SetColumn(f, r);
                P.SetColumn(f, p);
                Q.SetColumn(f, Y.TransposeThisAndMultiply(t));
            }
            return factors;
        }

        // NIPALS (Wold): weights from the deflated X and Y, t = X·w, p = Xᵀt/tᵀt, q = Yᵀt/tᵀt,
        // then X and Y are deflated by t.
        int Nipals(Matrix<double> X, Matrix<double> Y, int factors)
        {
            X = X.Clone();
            Y = Y.Clone();
            double first = 0;
            for (int f = 0; f < factors; f++)
            {
                var u = Y.Column(MaxVarianceColumn(Y));
                Vector<double> w = null, t = null, q = null;
                for (int iter = 0; iter < 1000; iter++)
                {
                    w = X.TransposeThisAndMultiply(u);
                    double wn = w.L2Norm();
                    if (wn == 0) break;
                    w /= wn;
                    var tNew = X * w;
                    q = Y.TransposeThisAndMultiply(tNew) / tNew.DotProduct(tNew);
                    u = Y * q / q.DotProduct(q);
                    bool done = Y.ColumnCount == 1 || (t != null && (tNew - t).L2Norm() <= 1e-12 * tNew.L2Norm());
                    t = tNew;
                    if (done) break;
                }
                double norm = t == null ? 0 : t.L2Norm();
                if (f == 0) first = norm;
                if (norm <= 1e-10 * first || norm == 0)
                    return f;
                double tt = t.DotProduct(t);
                var p = X.TransposeThisAndMultiply(t) / tt;
                q = Y.TransposeThisAndMultiply(t) / tt;
                X -= t.OuterProduct(p);
                Y -= t.OuterProduct(q);
                W.SetColumn(f, w);
                P.SetColumn(f, p);
                Q.SetColumn(f, q);
            }
            return factors;
        }

        static int MaxVarianceColumn(Matrix<double> Y)
        {
            int best = 0;
            double max = -1;
            for (int k = 0; k < Y.ColumnCount; k++)
            {
                double s = Y.Column(k).DotProduct(Y.Column(k));
                if (s > max) { max = s; best = k; }
            }
            return best;
        }

        static Vector<double> DominantEigenvector(Matrix<double> symmetric)
        {
            var evd = symmetric.Evd(MathNet.Numerics.LinearAlgebra.Symmetricity.Symmetric);
            int best = 0;
            for (int k = 1; k < evd.EigenValues.Count; k++)
                if (evd.EigenValues[k].Real > evd.EigenValues[best].Real) best = k;
            return evd.EigenVectors.Column(best);
        }

        static double[] ColumnMeans(double[][] data)
        {
            var means = new double[data[0].Length];
            foreach (var row in data)
                for (int j = 0; j < means.Length; j++)
                    means[j] += row[j];
            for (int j = 0; j < means.Length; j++)
                means[j] /= data.Length;
            return means;
        }
    }

    /// <summary>One PLS factor: its loadings on the independent (input) variables.</summary>
    [Serializable]
    public class PartialLeastSquaresFactor
    {
        internal PartialLeastSquaresFactor(double[] independentLatentVectors)
        {
            IndependentLatentVectors = independentLatentVectors;
        }

        public double[] IndependentLatentVectors { get; }
    }

    /// <summary>The inputs or the outputs of a PLS analysis: their means and their loadings [variable][factor].</summary>
    [Serializable]
    public class PartialLeastSquaresVariables
    {
        internal PartialLeastSquaresVariables(double[] means, double[][] factorMatrix)
        {
            Means = means;
            FactorMatrix = factorMatrix;
        }

        public double[] Means { get; }

        public double[][] FactorMatrix { get; }
    }
}

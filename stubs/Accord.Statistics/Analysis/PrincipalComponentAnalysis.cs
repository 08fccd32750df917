// Stand-in for Accord.NET's Accord.Statistics.Analysis.PrincipalComponentAnalysis (with its
// components), written from the program's callers: eigen-decomposition of the covariance matrix
// of centred (or standardized) data, by MathNet.Numerics, and projection onto the components.
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;

namespace Accord.Statistics.Analysis
{
    [Serializable]
    public class PrincipalComponentAnalysis
    {
        public PrincipalComponentAnalysis(PrincipalComponentMethod method)
        {
            Method = method;
        }

        /// <summary>
        /// Both arguments are ignored, and no data are kept or analysed until Learn is called;
        /// Accord.NET's constructor keeps the data and the method for a later Compute.
        /// </summary>
        public PrincipalComponentAnalysis(double[][] data, AnalysisMethod method = AnalysisMethod.Center)
            : this(PrincipalComponentMethod.Center)
        {
        }

        public PrincipalComponentMethod Method { get; set; }

        /// <summary>Components used by Transform; 0 means all.</summary>
        public int NumberOfOutputs { get; set; }

        public double[] Means { get; private set; }

        public double[] StandardDeviations { get; private set; }

        /// <summary>Variance along each component, largest first.</summary>
        public double[] Eigenvalues { get; private set; }

        /// <summary>Unit component directions, indexed [component][variable].</summary>
        public double[][] ComponentVectors { get; private set; }

        public IEnumerable<PrincipalComponent> Components { get; private set; }

        /// <summary>
        /// Learn returns nothing in this stub, while Accord.NET's Learn returns the fitted
        /// transform.
        /// </summary>
        public void Learn(double[][] x)
        {
            int n = x.Length, p = x[0].Length;
            Means = new double[p];
            StandardDeviations = new double[p];
            for (int j = 0; j < p; j++)
            {
                for (int i = 0; i < n; i++) Means[j] += x[i][j];
                Means[j] /= n;
                double s = 0;
                for (int i = 0; i < n; i++) s += (x[i][j] - Means[j]) * (x[i][j] - Means[j]);
                StandardDeviations[j] = System.Math.Sqrt(s / (n - 1));
            }
            var X = Matrix<double>.Build.DenseOfRowArrays(Prepare(x));

            // Decompose the smaller of XᵀX (p×p) and XXᵀ (n×n); both share the non-zero eigenvalues.
            int count = System.Math.Min(n, p);
            var values = new double[count];
            var vectors = new double[count][];
            bool onVariables = p <= n;
            var evd = (onVariables ? X.TransposeThisAndMultiply(X) : X.TransposeAndMultiply(X)).Evd(Symmetricity.Symmetric);
            var order = Enumerable.Range(0, evd.EigenValues.Count).OrderByDescending(k => evd.EigenValues[k].Real).ToArray();
            for (int c = 0; c < count; c++)
            {
                double lambda = System.Math.Max(0, evd.EigenValues[order[c]].Real);
                values[c] = lambda / (n - 1);
                var v = evd.EigenVectors.Column(order[c]);
                if (!onVariables)
                {
                    // A variable-space direction from a sample-space one: Xᵀu / |Xᵀu|.
                    v = X.TransposeThisAndMultiply(v);
                    double norm = v.L2Norm();
                    v = lambda > 1e-12 * evd.EigenValues[order[0]].Real ? v / norm : Vector<double>.Build.Dense(p);
                }
                vectors[c] = v.ToArray();
            }
            Eigenvalues = values;
            ComponentVectors = vectors;
            double total = values.Sum(), cumulative = 0;
            var components = new PrincipalComponent[count];
            for (int c = 0; c < count; c++)
            {
                cumulative += values[c];
                components[c] = new PrincipalComponent(cumulative / total);
            }
            Components = components;
        }

        public double[][] Transform(double[][] x)
        {
            int outputs = NumberOfOutputs <= 0 || NumberOfOutputs > ComponentVectors.Length ? ComponentVectors.Length : NumberOfOutputs;
            var data = Prepare(x);
            var r = new double[x.Length][];
            for (int i = 0; i < x.Length; i++)
            {
                r[i] = new double[outputs];
                for (int c = 0; c < outputs; c++)
                {
                    double s = 0;
                    for (int j = 0; j < data[i].Length; j++)
                        s += data[i][j] * ComponentVectors[c][j];
                    r[i][c] = s;
                }
            }
            return r;
        }

        double[][] Prepare(double[][] x)
        {
            var r = new double[x.Length][];
            for (int i = 0; i < x.Length; i++)
            {
                r[i] = new double[x[i].Length];
                for (int j = 0; j < x[i].Length; j++)
                {
                    r[i][j] = x[i][j] - Means[j];
                    if (Method == PrincipalComponentMethod.Standardize)
                        r[i][j] /= StandardDeviations[j];
                }
            }
            return r;
        }
    }

    /// <summary>One principal component: the share of the variance up to and including it.</summary>
    [Serializable]
    public class PrincipalComponent
    {
        internal PrincipalComponent(double cumulativeProportion)
        {
            CumulativeProportion = cumulativeProportion;
        }

        public double CumulativeProportion { get; }
    }
}

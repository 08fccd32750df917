// Stand-in for Accord.NET's Accord.MachineLearning.Clustering.TSNE, written from the program's
// callers: t-distributed stochastic neighbour embedding (van der Maaten and Hinton), computed
// exactly over all pairs, so Theta (the accuracy of the Barnes-Hut approximation) has nothing to
// trade and is kept only as a setting. Starting points come from Accord.Math.Random.Generator.
using System;
using Accord.Math.Random;

namespace Accord.MachineLearning.Clustering
{
    public class TSNE
    {
        public int NumberOfOutputs { get; set; } = 2;

        public double Perplexity { get; set; } = 50;

        /// <summary>
        /// Transform never reads this, so any value gives the exact all-pairs result. In Accord,
        /// only a Theta of 0 selects the exact method, and larger values switch to the Barnes-Hut
        /// approximation.
        /// </summary>
        public double Theta { get; set; } = 0.5;

        public double[][] Transform(double[][] x)
        {
            // Perplexity is not checked against the sample count here. Accord throws once n - 1 <
            // 3·Perplexity. In this stub, a target above log(n - 1) cannot be met, so the
            // bisection in Affinities halves beta on all 200 tries and each row of affinities ends
            // close to uniform.
            int n = x.Length, dims = NumberOfOutputs;
            var p = Affinities(x);
            var random = Generator.Random;
            var y = new double[n][];
            var step = new double[n][];
            var gains = new double[n][];
            for (int i = 0; i < n; i++)
            {
                y[i] = new double[dims];
                step[i] = new double[dims];
                gains[i] = new double[dims];
                for (int d = 0; d < dims; d++)
                {
                    // Box-Muller draw, N(0, 1e-4).
                    double u1 = 1 - random.NextDouble(), u2 = random.NextDouble();
                    y[i][d] = 1e-2 * System.Math.Sqrt(-2 * System.Math.Log(u1)) * System.Math.Cos(2 * System.Math.PI * u2);
                    gains[i][d] = 1;
                }
            }

            const int iterations = 1000;
            const double eta = 200;
            var num = new double[n][];
            for (int i = 0; i < n; i++) num[i] = new double[n];
            var grad = new double[dims];
            for (int iter = 0; iter < iterations; iter++)
            {
                double exaggeration = iter < 250 ? 12 : 1;
                double momentum = iter < 250 ? 0.5 : 0.8;

                double sum = 0;
                for (int i = 0; i < n; i++)
                    for (int j = 0; j < i; j++)
                    {
                        double d2 = 0;
                        for (int d = 0; d < dims; d++) d2 += (y[i][d] - y[j][d]) * (y[i][d] - y[j][d]);
                        num[i][j] = num[j][i] = 1 / (1 + d2);
                        sum += 2 * num[i][j];
                    }

                for (int i = 0; i < n; i++)
                {
                    Array.Clear(grad, 0, dims);
                    for (int j = 0; j < n; j++)
                    {
                        if (i == j) continue;
                        double q = System.Math.Max(num[i][j] / sum, 1e-12);
                        double mult = 4 * (exaggeration * p[i][j] - q) * num[i][j];
                        for (int d = 0; d < dims; d++) grad[d] += mult * (y[i][d] - y[j][d]);
                    }
                    for (int d = 0; d < dims; d++)
                    {
                        gains[i][d] = System.Math.Sign(grad[d]) != System.Math.Sign(step[i][d]) ? gains[i][d] + 0.2 : gains[i][d] * 0.8;
                        if (gains[i][d] < 0.01) gains[i][d] = 0.01;
                        step[i][d] = momentum * step[i][d] - eta * gains[i][d] * grad[d];
                    }
                }
                for (int d = 0; d < dims; d++)
                {
                    double mean = 0;
                    for (int i = 0; i < n; i++) { y[i][d] += step[i][d]; mean += y[i][d]; }
                    mean /= n;
                    for (int i = 0; i < n; i++) y[i][d] -= mean;
                }
            }
            return y;
        }

        // Symmetric input affinities: Gaussian conditionals whose widths match the perplexity,
        // found by bisection, then (P + Pᵀ) / 2n.
        double[][] Affinities(double[][] x)
        {
            int n = x.Length;
            var d2 = new double[n][];
            for (int i = 0; i < n; i++)
            {
                d2[i] = new double[n];
                for (int j = 0; j < i; j++)
                {
                    double s = 0;
                    for (int k = 0; k < x[i].Length; k++) s += (x[i][k] - x[j][k]) * (x[i][k] - x[j][k]);
                    d2[i][j] = s;
                    d2[j][i] = s;
                }
            }

            double target = System.Math.Log(Perplexity);
            var p = new double[n][];
            for (int i = 0; i < n; i++)
            {
                p[i] = new double[n];
                double beta = 1, lo = double.NegativeInfinity, hi = double.PositiveInfinity;
                for (int tries = 0; tries < 200; tries++)
                {
                    double sum = 0, weighted = 0;
                    for (int j = 0; j < n; j++)
                    {
                        p[i][j] = i == j ? 0 : System.Math.Exp(-beta * d2[i][j]);
                        sum += p[i][j];
                        weighted += p[i][j] * d2[i][j];
                    }
                    if (sum == 0) sum = double.Epsilon;
                    double entropy = System.Math.Log(sum) + beta * weighted / sum;
                    for (int j = 0; j < n; j++) p[i][j] /= sum;
                    double diff = entropy - target;
                    if (System.Math.Abs(diff) < 1e-5) break;
                    if (diff > 0)
                    {
                        lo = beta;
                        beta = double.IsPositiveInfinity(hi) ? beta * 2 : (beta + hi) / 2;
                    }
                    else
                    {
                        hi = beta;
                        beta = double.IsNegativeInfinity(lo) ? beta / 2 : (beta + lo) / 2;
                    }
                }
            }

            var sym = new double[n][];
            for (int i = 0; i < n; i++)
            {
                sym[i] = new double[n];
                for (int j = 0; j < n; j++)
                    sym[i][j] = System.Math.Max((p[i][j] + p[j][i]) / (2 * n), 1e-12);
            }
            return sym;
        }
    }
}

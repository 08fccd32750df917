// Part of the stand-in for Accord.NET's support vector learning (Accord.MachineLearning.VectorMachines.Learning),
// written from the program's callers: the SMO solver shared by classification and regression.
// It minimises ½αᵀQα + pᵀα subject to 0 ≤ αₜ ≤ C and Σ yₜαₜ = const, with Qₜₛ = yₜyₛ·k(xₜ, xₛ),
// choosing the maximal violating pair at each step.
using System;
using Accord.Statistics.Kernels;

namespace Accord.MachineLearning.VectorMachines.Learning
{
    internal sealed class SmoSolver
    {
        readonly double[][] kernelMatrix; // over the n distinct samples
        readonly int n;

        public SmoSolver(IKernel kernel, double[][] x)
        {
            n = x.Length;
            kernelMatrix = new double[n][];
            for (int i = 0; i < n; i++)
            {
                kernelMatrix[i] = new double[n];
                for (int j = 0; j <= i; j++)
                    kernelMatrix[i][j] = kernelMatrix[j][i] = kernel.Function(x[i], x[j]);
            }
        }

        /// <summary>
        /// Solves for l = y.Length variables; variable t stands for sample t mod n. Learning stops when
        /// the optimality gap falls below the tolerance, or when a step changes the chosen pair by less
        /// than minStep·(α + α' + minStep) (round-off). Returns false when the iteration limit was
        /// reached first.
        /// </summary>
        public bool Solve(sbyte[] y, double[] p, double c, double tolerance, double minStep, out double[] alpha, out double rho)
        {
            int l = y.Length;
            alpha = new double[l];
            var g = (double[])p.Clone();
            const double tau = 1e-12;
            long maxIterations = System.Math.Max(100000L, 100L * l);
            bool converged = false;

            for (long iter = 0; iter < maxIterations; iter++)
            {
                int i = -1, j = -1;
                double gmax = double.NegativeInfinity, gmin = double.PositiveInfinity;
                for (int t = 0; t < l; t++)
                {
                    double v = -y[t] * g[t];
                    bool up = y[t] > 0 ? alpha[t] < c : alpha[t] > 0;
                    bool low = y[t] > 0 ? alpha[t] > 0 : alpha[t] < c;
                    if (up && v > gmax) { gmax = v; i = t; }
                    if (low && v < gmin) { gmin = v; j = t; }
                }
                if (i < 0 || j < 0 || gmax - gmin < tolerance)
                {
                    converged = true;
                    break;
                }

                double kii = K(i, i), kjj = K(j, j), kij = K(i, j);
                double oldAi = alpha[i], oldAj = alpha[j];
                if (y[i] != y[j])
                {
                    double quad = kii + kjj - 2 * kij;
                    if (quad <= 0) quad = tau;
                    double delta = (-g[i] - g[j]) / quad;
                    double diff = alpha[i] - alpha[j];
                    alpha[i] += delta;
                    alpha[j] += delta;
                    if (diff > 0) { if (alpha[j] < 0) { alpha[j] = 0; alpha[i] = diff; } }
                    else { if (alpha[i] < 0) { alpha[i] = 0; alpha[j] = -diff; } }
                    if (diff > 0) { if (alpha[i] > c) { alpha[i] = c; alpha[j] = c - diff; } }
                    else { if (alpha[j] > c) { alpha[j] = c; alpha[i] = c + diff; } }
                }
                else
                {
                    double quad = kii + kjj - 2 * kij;
                    if (quad <= 0) quad = tau;
                    double delta = (g[i] - g[j]) / quad;
                    double sum = alpha[i] + alpha[j];
                    alpha[i] -= delta;
                    alpha[j] += delta;
                    if (sum > c) { if (alpha[i] > c) { alpha[i] = c; alpha[j] = sum - c; } }
                    else { if (alpha[j] < 0) { alpha[j] = 0; alpha[i] = sum; } }
                    if (sum > c) { if (alpha[j] > c) { alpha[j] = c; alpha[i] = sum - c; } }
                    else { if (alpha[i] < 0) { alpha[i] = 0; alpha[j] = sum; } }
                }

                double dai = alpha[i] - oldAi, daj = alpha[j] - oldAj;
                if (System.Math.Abs(daj) < minStep * (alpha[j] + oldAj + minStep))
                {
                    alpha[i] = oldAi;
                    alpha[j] = oldAj;
                    converged = true;
                    break;
                }
                for (int t = 0; t < l; t++)
                    g[t] += y[t] * (y[i] * K(t, i) * dai + y[j] * K(t, j) * daj);
            }

            // rho: the mean of yₜgₜ over free variables, else the middle of its feasible interval.
            double ub = double.PositiveInfinity, lb = double.NegativeInfinity, sumFree = 0;
            int free = 0;
            for (int t = 0; t < l; t++)
            {
                double yg = y[t] * g[t];
                bool atUpper = alpha[t] >= c, atLower = alpha[t] <= 0;
                if (atUpper)
                {
                    if (y[t] < 0) ub = System.Math.Min(ub, yg); else lb = System.Math.Max(lb, yg);
                }
                else if (atLower)
                {
                    if (y[t] > 0) ub = System.Math.Min(ub, yg); else lb = System.Math.Max(lb, yg);
                }
                else
                {
                    free++;
                    sumFree += yg;
                }
            }
            rho = free > 0 ? sumFree / free : (ub + lb) / 2;
            return converged;
        }

        double K(int a, int b) => kernelMatrix[a % n][b % n];
    }

    internal static class KernelEstimation
    {
        /// <summary>A Gaussian width from the data: σ² = the median squared distance between samples.</summary>
        public static Gaussian EstimateGaussian(double[][] x)
        {
            var distances = new System.Collections.Generic.List<double>();
            var random = new Random(0);
            long pairs = (long)x.Length * (x.Length - 1) / 2;
            if (pairs <= 20000)
            {
                for (int i = 0; i < x.Length; i++)
                    for (int j = 0; j < i; j++)
                        distances.Add(SquaredDistance(x[i], x[j]));
            }
            else
            {
                for (int k = 0; k < 20000; k++)
                {
                    int i = random.Next(x.Length), j = random.Next(x.Length);
                    if (i != j) distances.Add(SquaredDistance(x[i], x[j]));
                }
            }
            distances.Sort();
            double median = distances.Count == 0 ? 1 : distances[distances.Count / 2];
            return new Gaussian(median > 0 ? System.Math.Sqrt(median) : 1);
        }

        static double SquaredDistance(double[] a, double[] b)
        {
            double s = 0;
            for (int i = 0; i < a.Length; i++) s += (a[i] - b[i]) * (a[i] - b[i]);
            return s;
        }
    }
}

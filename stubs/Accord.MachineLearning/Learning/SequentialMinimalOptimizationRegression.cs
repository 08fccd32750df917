// Stand-in for Accord.NET's Accord.MachineLearning.VectorMachines.Learning.SequentialMinimalOptimizationRegression,
// written from the program's callers: ε-support vector regression by SMO with any kernel. Learning
// that does not converge within the iteration limit throws Accord.ConvergenceException; Model then
// holds the machine learned so far.
using System.Collections.Generic;
using Accord.Statistics.Kernels;

namespace Accord.MachineLearning.VectorMachines.Learning
{
    public class SequentialMinimalOptimizationRegression
    {
        public double Complexity { get; set; } = 1;

        /// <summary>Optimality gap at which learning stops.</summary>
        public double Tolerance { get; set; } = 1e-3;

        /// <summary>Half-width of the ε-insensitive tube.</summary>
        public double Epsilon { get; set; } = 1e-3;

        public IKernel Kernel { get; set; }

        /// <summary>The machine of the last Learn, also when it did not converge.</summary>
        public SupportVectorMachine<IKernel> Model { get; private set; }

        public SupportVectorMachine<IKernel> Learn(double[][] x, double[] y)
        {
            // Variables 0..n-1 are αᵢ (sign +1), n..2n-1 are αᵢ* (sign -1).
            int n = x.Length;
            var signs = new sbyte[2 * n];
            var p = new double[2 * n];
            for (int i = 0; i < n; i++)
            {
                signs[i] = 1;
                signs[i + n] = -1;
                p[i] = Epsilon - y[i];
                p[i + n] = Epsilon + y[i];
            }
            bool converged = new SmoSolver(Kernel, x).Solve(signs, p, Complexity, Tolerance, 0, out var alpha, out var rho);

            var vectors = new List<double[]>();
            var weights = new List<double>();
            for (int i = 0; i < n; i++)
            {
                double w = alpha[i] - alpha[i + n];
                if (w != 0)
                {
                    vectors.Add(x[i]);
                    weights.Add(w);
                }
            }
            Model = new SupportVectorMachine<IKernel>(Kernel, vectors.ToArray(), weights.ToArray(), -rho);
            if (!converged)
                throw new ConvergenceException("Convergence could not be attained within the iteration limit.");
            return Model;
        }
    }
}

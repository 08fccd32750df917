// Stand-in for Accord.NET's Accord.MachineLearning.VectorMachines.Learning.SequentialMinimalOptimization<TKernel>,
// written from the program's callers: C-support vector classification of two classes by SMO, as the
// inner learner of the multiclass learning.
using System.Collections.Generic;
using Accord.Statistics.Kernels;

namespace Accord.MachineLearning.VectorMachines.Learning
{
    public class SequentialMinimalOptimization<TKernel> where TKernel : IKernel
    {
        public bool UseKernelEstimation { get; set; }

        public double Complexity { get; set; } = 1;

        /// <summary>Round-off precision: a step smaller than this (relative) ends the learning.</summary>
        public double Epsilon { get; set; } = 1e-3;

        /// <summary>Optimality gap at which learning stops.</summary>
        public double Tolerance { get; set; } = 1e-2;

        internal TKernel Kernel { get; set; }

        /// <summary>Learns a machine whose score is positive for class label true.</summary>
        internal SupportVectorMachine<TKernel> Learn(double[][] x, bool[] positive)
        {
            int n = x.Length;
            var y = new sbyte[n];
            var p = new double[n];
            for (int i = 0; i < n; i++)
            {
                y[i] = (sbyte)(positive[i] ? 1 : -1);
                p[i] = -1;
            }
            new SmoSolver(Kernel, x).Solve(y, p, Complexity, Tolerance, Epsilon, out var alpha, out var rho);

            var vectors = new List<double[]>();
            var weights = new List<double>();
            for (int i = 0; i < n; i++)
                if (alpha[i] > 0)
                {
                    vectors.Add(x[i]);
                    weights.Add(y[i] * alpha[i]);
                }
            return new SupportVectorMachine<TKernel>(Kernel, vectors.ToArray(), weights.ToArray(), -rho);
        }
    }
}

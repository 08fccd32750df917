// Stand-in for Accord.NET's Accord.MachineLearning.VectorMachines.SupportVectorMachine<TKernel>,
// written from the program's callers: a kernel machine f(x) = Σ wᵢ·k(svᵢ, x) + Threshold.
using System;
using Accord.Statistics.Kernels;

namespace Accord.MachineLearning.VectorMachines
{
    [Serializable]
    public class SupportVectorMachine<TKernel> where TKernel : IKernel
    {
        /// <summary>
        /// Built from trained vectors, weights and threshold, all read-only; Accord's machine
        /// instead takes an input count and a kernel, and its properties can be set.
        /// </summary>
        internal SupportVectorMachine(TKernel kernel, double[][] supportVectors, double[] weights, double threshold)
        {
            Kernel = kernel;
            SupportVectors = supportVectors;
            Weights = weights;
            Threshold = threshold;
        }

        public TKernel Kernel { get; }

        public double[][] SupportVectors { get; }

        internal double[] Weights { get; }

        public double Threshold { get; }

        public double Score(double[] input)
        {
            double s = Threshold;
            for (int i = 0; i < SupportVectors.Length; i++)
                s += Weights[i] * Kernel.Function(SupportVectors[i], input);
            return s;
        }

        public double[] Score(double[][] input)
        {
            var r = new double[input.Length];
            for (int i = 0; i < input.Length; i++)
                r[i] = Score(input[i]);
            return r;
        }
    }
}

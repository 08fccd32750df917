// Stand-in for Accord.NET's Accord.Statistics.Kernels (IKernel, Gaussian, Linear, Polynomial,
// Laplacian, Sigmoid and Kernel.EstimateComplexity), written from the program's callers.
using System;

namespace Accord.Statistics.Kernels
{
    public interface IKernel
    {
        double Function(double[] x, double[] y);
    }

    internal static class KernelMath
    {
        public static double Dot(double[] x, double[] y)
        {
            double s = 0;
            for (int i = 0; i < x.Length; i++) s += x[i] * y[i];
            return s;
        }

        public static double SquaredDistance(double[] x, double[] y)
        {
            double s = 0;
            for (int i = 0; i < x.Length; i++) s += (x[i] - y[i]) * (x[i] - y[i]);
            return s;
        }
    }

    /// <summary>exp(−|x−y|² / (2σ²)) = exp(−γ|x−y|²).</summary>
    [Serializable]
    public class Gaussian : IKernel
    {
        public Gaussian() : this(1) { }

        public Gaussian(double sigma)
        {
            Sigma = sigma;
        }

        public double Sigma { get; set; }

        /// <summary>
        /// Gamma is derived from Sigma and is read-only here; in Accord.NET, Gamma can also be set,
        /// and setting it updates Sigma.
        /// </summary>
        public double Gamma => 1 / (2 * Sigma * Sigma);

        public double Function(double[] x, double[] y) => System.Math.Exp(-Gamma * KernelMath.SquaredDistance(x, y));
    }

    /// <summary>x·y + c.</summary>
    [Serializable]
    public class Linear : IKernel
    {
        readonly double constant;

        public Linear(double constant)
        {
            this.constant = constant;
        }

        public double Function(double[] x, double[] y) => KernelMath.Dot(x, y) + constant;
    }

    /// <summary>(x·y + c)^degree.</summary>
    [Serializable]
    public class Polynomial : IKernel
    {
        readonly int degree;
        readonly double constant;

        public Polynomial(int degree, double constant)
        {
            this.degree = degree;
            this.constant = constant;
        }

        public double Function(double[] x, double[] y) => System.Math.Pow(KernelMath.Dot(x, y) + constant, degree);
    }

    /// <summary>exp(−|x−y| / σ).</summary>
    [Serializable]
    public class Laplacian : IKernel
    {
        readonly double sigma;

        public Laplacian(double sigma)
        {
            this.sigma = sigma;
        }

        public double Function(double[] x, double[] y) => System.Math.Exp(-System.Math.Sqrt(KernelMath.SquaredDistance(x, y)) / sigma);
    }

    /// <summary>tanh(α·x·y + c).</summary>
    [Serializable]
    public class Sigmoid : IKernel
    {
        readonly double alpha, constant;

        public Sigmoid(double alpha, double constant)
        {
            this.alpha = alpha;
            this.constant = constant;
        }

        public double Function(double[] x, double[] y) => System.Math.Tanh(alpha * KernelMath.Dot(x, y) + constant);
    }

    public static class Kernel
    {
        /// <summary>A starting complexity C = n / Σ k(xᵢ, xᵢ).</summary>
        public static double EstimateComplexity(IKernel kernel, double[][] inputs)
        {
            double sum = 0;
            foreach (var x in inputs)
                sum += kernel.Function(x, x);
            return inputs.Length / sum;
        }
    }
}

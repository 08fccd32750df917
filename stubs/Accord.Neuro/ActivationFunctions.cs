// Stand-in for Accord.NET's Accord.Neuro activation functions (IActivationFunction,
// LinearFunction, SigmoidFunction, IdentityFunction), written from the program's callers.
using System;

namespace Accord.Neuro
{
    public interface IActivationFunction
    {
        double Function(double x);

        /// <summary>The derivative, expressed through the function's output y = f(x).</summary>
        double Derivative2(double y);
    }

    /// <summary>f(x) = α·x.</summary>
    [Serializable]
    public class LinearFunction : IActivationFunction
    {
        readonly double alpha;

        public LinearFunction(double alpha)
        {
            this.alpha = alpha;
        }

        public double Function(double x) => alpha * x;

        public double Derivative2(double y) => alpha;
    }

    /// <summary>f(x) = 1 / (1 + e^(−α·x)).</summary>
    [Serializable]
    public class SigmoidFunction : IActivationFunction
    {
        readonly double alpha;

        public SigmoidFunction(double alpha)
        {
            this.alpha = alpha;
        }

        public double Function(double x) => 1 / (1 + System.Math.Exp(-alpha * x));

        public double Derivative2(double y) => alpha * y * (1 - y);
    }

    /// <summary>f(x) = x.</summary>
    [Serializable]
    public class IdentityFunction : IActivationFunction
    {
        public double Function(double x) => x;

        public double Derivative2(double y) => 1;
    }
}

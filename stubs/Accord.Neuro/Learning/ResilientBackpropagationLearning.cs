// Stand-in for Accord.NET's Accord.Neuro.Learning.ResilientBackpropagationLearning, written from
// the program's callers: batch resilient back-propagation (iRprop−), each weight with its own step
// size that grows by 1.2 while the gradient keeps its sign and shrinks by 0.5 when it flips.
using System;

namespace Accord.Neuro.Learning
{
    public class ResilientBackpropagationLearning
    {
        const double etaPlus = 1.2, etaMinus = 0.5, deltaMax = 50, deltaMin = 1e-6, initialStep = 0.0125;

        readonly ActivationNetwork network;
        readonly double[] stepSizes, previousGradient;

        public ResilientBackpropagationLearning(ActivationNetwork network)
        {
            this.network = network;
            int count = Backward.ParameterCount(network);
            stepSizes = new double[count];
            previousGradient = new double[count];
            for (int k = 0; k < count; k++) stepSizes[k] = initialStep;
        }

        /// <summary>One batch update; returns the sum of squared errors before it.</summary>
        public double RunEpoch(double[][] input, double[][] output)
        {
            int count = stepSizes.Length;
            var gradient = new double[count]; // descent direction: −∂E/∂w
            var row = new double[count];
            double sum = 0;
            for (int i = 0; i < input.Length; i++)
            {
                var y = network.Compute(input[i]);
                var errors = new double[y.Length];
                for (int k = 0; k < y.Length; k++)
                {
                    errors[k] = output[i][k] - y[k];
                    sum += errors[k] * errors[k];
                }
                Backward.Gradient(network, input[i], Backward.Deltas(network, errors), row);
                for (int k = 0; k < count; k++) gradient[k] += row[k];
            }

            var step = new double[count];
            for (int k = 0; k < count; k++)
            {
                double change = gradient[k] * previousGradient[k];
                if (change > 0)
                    stepSizes[k] = System.Math.Min(stepSizes[k] * etaPlus, deltaMax);
                else if (change < 0)
                {
                    stepSizes[k] = System.Math.Max(stepSizes[k] * etaMinus, deltaMin);
                    gradient[k] = 0;
                }
                step[k] = System.Math.Sign(gradient[k]) * stepSizes[k];
                previousGradient[k] = gradient[k];
            }
            Backward.Add(network, step);
            return sum;
        }
    }
}

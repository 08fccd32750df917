// Stand-in for Accord.NET's Accord.MachineLearning.VectorMachines.MulticlassSupportVectorMachine<TKernel>,
// written from the program's callers: one-vs-one binary machines, a decision by votes, and class
// probabilities from the summed pairwise scores.
using System;
using System.Linq;
using Accord.Statistics.Kernels;

namespace Accord.MachineLearning.VectorMachines
{
    [Serializable]
    public class MulticlassSupportVectorMachine<TKernel> where TKernel : IKernel
    {
        // machines[i][j] (j < i) scores class i (positive) against class j (negative); null when
        // one of the two classes had no samples.
        readonly SupportVectorMachine<TKernel>[][] machines;

        internal MulticlassSupportVectorMachine(int classes, SupportVectorMachine<TKernel>[][] machines)
        {
            NumberOfClasses = classes;
            this.machines = machines;
        }

        internal int NumberOfClasses { get; }

        // Votes and summed scores of each class over its pairwise machines.
        void Compute(double[] input, out int[] votes, out double[] scores)
        {
            votes = new int[NumberOfClasses];
            scores = new double[NumberOfClasses];
            for (int i = 1; i < NumberOfClasses; i++)
                for (int j = 0; j < i; j++)
                {
                    var m = machines[i][j];
                    if (m == null) continue;
                    double s = m.Score(input);
                    if (s >= 0) votes[i]++; else votes[j]++;
                    scores[i] += s;
                    scores[j] -= s;
                }
        }

        public int Decide(double[] input)
        {
            Compute(input, out var votes, out var scores);
            int best = 0;
            for (int c = 1; c < NumberOfClasses; c++)
                if (votes[c] > votes[best] || (votes[c] == votes[best] && scores[c] > scores[best]))
                    best = c;
            return best;
        }

        public int[] Decide(double[][] input) => input.Select(Decide).ToArray();

        /// <summary>The summed pairwise score of the decided class.</summary>
        public double[] Score(double[][] input)
        {
            return input.Select(x =>
            {
                Compute(x, out _, out var scores);
                return scores[Decide(x)];
            }).ToArray();
        }

        /// <summary>Log of the class probabilities (a softmax of the summed pairwise scores).</summary>
        public double[] LogLikelihoods(double[] input)
        {
            Compute(input, out _, out var scores);
            double max = scores.Max();
            double log = max + System.Math.Log(scores.Sum(s => System.Math.Exp(s - max)));
            return scores.Select(s => s - log).ToArray();
        }

        public double[] Probabilities(double[] input) => LogLikelihoods(input).Select(System.Math.Exp).ToArray();
    }
}

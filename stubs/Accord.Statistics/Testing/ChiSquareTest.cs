// Stand-in for Accord.NET's Accord.Statistics.Testing.ChiSquareTest, written from the program's
// callers: an upper-tailed chi-squared test of a given statistic and degrees of freedom
// (MathNet.Numerics).
using System;
using MathNet.Numerics.Distributions;

namespace Accord.Statistics.Testing
{
    [Serializable]
    public class ChiSquareTest
    {
        public ChiSquareTest(double statistic, int degreesOfFreedom)
        {
            Statistic = statistic;
            DegreesOfFreedom = degreesOfFreedom;
        }

        public double Statistic { get; }

        public int DegreesOfFreedom { get; }

        public double Size { get; set; } = 0.05;

        public DistributionTail Tail => DistributionTail.OneUpper;

        public double PValue => 1 - ChiSquared.CDF(DegreesOfFreedom, Statistic);

        public bool Significant => PValue < Size;
    }
}

// Stand-in for Accord.NET's Accord.Statistics.Testing.TTest, written from the program's callers:
// a two-tailed Student t test of a given statistic and degrees of freedom (MathNet.Numerics).
using System;
using MathNet.Numerics.Distributions;

namespace Accord.Statistics.Testing
{
    [Serializable]
    public class TTest
    {
        readonly double degreesOfFreedom;

        public TTest(double statistic, double degreesOfFreedom)
        {
            Statistic = statistic;
            this.degreesOfFreedom = degreesOfFreedom;
        }

        public double Statistic { get; }

        public double Size { get; set; } = 0.05;

        public DistributionTail Tail => DistributionTail.TwoTail;

        public double PValue => 2 * (1 - StudentT.CDF(0, 1, degreesOfFreedom, System.Math.Abs(Statistic)));

        public double CriticalValue => StudentT.InvCDF(0, 1, degreesOfFreedom, 1 - Size / 2);

        public bool Significant => PValue < Size;
    }
}

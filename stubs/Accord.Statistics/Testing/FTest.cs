// Stand-in for Accord.NET's Accord.Statistics.Testing.FTest, written from the program's callers:
// the upper-tail critical value of the F distribution at the test size (MathNet.Numerics).
using System;
using MathNet.Numerics.Distributions;

namespace Accord.Statistics.Testing
{
    [Serializable]
    public class FTest
    {
        readonly double df1, df2;

        public FTest(double statistic, double df1, double df2,
            TwoSampleHypothesis alternate = TwoSampleHypothesis.FirstValueIsGreaterThanSecond)
        {
            Statistic = statistic;
            this.df1 = df1;
            this.df2 = df2;
        }

        public double Statistic { get; }

        public double Size { get; set; } = 0.05;

        public double CriticalValue => FisherSnedecor.InvCDF(df1, df2, 1 - Size);
    }
}

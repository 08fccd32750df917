// Stand-in for Accord.NET's Accord.Statistics.Measures (descriptive statistics), written from the
// program's callers. Sample (n - 1) standard deviation, bias-corrected skewness and excess
// kurtosis, and quartiles, all from MathNet.Numerics.
using MathNetStatistics = MathNet.Numerics.Statistics.Statistics;

namespace Accord.Statistics
{
    public static class Measures
    {
        public static double Mean(double[] values) => MathNetStatistics.Mean(values);

        public static double StandardDeviation(double[] values) => MathNetStatistics.StandardDeviation(values);

        public static double Median(double[] values) => MathNetStatistics.Median(values);

        public static double Skewness(double[] values) => MathNetStatistics.Skewness(values);

        public static double Kurtosis(double[] values) => MathNetStatistics.Kurtosis(values);

        /// <summary>Returns the median and gives the lower and upper quartiles.</summary>
        public static double Quartiles(double[] values, out double q1, out double q3)
        {
            q1 = MathNetStatistics.LowerQuartile(values);
            q3 = MathNetStatistics.UpperQuartile(values);
            return MathNetStatistics.Median(values);
        }
    }
}

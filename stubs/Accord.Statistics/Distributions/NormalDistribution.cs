// Stand-in for Accord.NET's Accord.Statistics.Distributions.Univariate.NormalDistribution, written
// from the program's callers: random draws from the standard normal distribution (MathNet.Numerics).
using System;
using MathNet.Numerics.Distributions;

namespace Accord.Statistics.Distributions.Univariate
{
    [Serializable]
    public class NormalDistribution
    {
        public double[] Generate(int samples)
        {
            var values = new double[samples];
            Normal.Samples(values, 0, 1);
            return values;
        }
    }
}

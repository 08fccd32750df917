// Stand-in for Accord.NET's Accord.Statistics.Visualizations.Histogram, HistogramBin and
// BinAdjustmentRule, written from the program's callers: equal-width bins over the data range,
// their count chosen by Scott's rule (width 3.49·s·n^(-1/3)).
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Accord.Statistics.Visualizations
{
    /// <summary>
    /// Only Scott's rule exists in this stub; Accord's enum also has None and other rules such as
    /// Sturges and square root.
    /// </summary>
    public enum BinAdjustmentRule
    {
        Scott
    }

    public class HistogramBin
    {
        internal HistogramBin(DoubleRange range, int value)
        {
            Range = range;
            Value = value;
        }

        public DoubleRange Range { get; }

        public int Value { get; }
    }

    public class Histogram
    {
        public BinAdjustmentRule AutoAdjustmentRule { get; set; } = BinAdjustmentRule.Scott;

        public ReadOnlyCollection<HistogramBin> Bins { get; private set; }

        public int[] Values { get; private set; }

        public void Compute(double[] values)
        {
            double min = values.Min(), max = values.Max();
            double sd = Measures.StandardDeviation(values);
            double width = 3.49 * sd * System.Math.Pow(values.Length, -1.0 / 3.0);
            int count = width > 0 && max > min ? System.Math.Max(1, (int)System.Math.Ceiling((max - min) / width)) : 1;
            double step = (max - min) / count;
            Values = new int[count];
            foreach (var v in values)
            {
                int k = step > 0 ? (int)((v - min) / step) : 0;
                Values[System.Math.Min(k, count - 1)]++;
            }
            Bins = new ReadOnlyCollection<HistogramBin>(Enumerable.Range(0, count)
                .Select(k => new HistogramBin(new DoubleRange(min + k * step, min + (k + 1) * step), Values[k])).ToList());
        }
    }
}

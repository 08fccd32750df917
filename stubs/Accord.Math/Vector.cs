// Stand-in for Accord.NET's Accord.Math.Vector (linear rescaling between ranges, in-place sort),
// written from the program's callers.
using System;

namespace Accord.Math
{
    public static class Vector
    {
        /// <summary>Maps value linearly from the range <paramref name="from"/> onto <paramref name="to"/>.</summary>
        public static double Scale(double value, DoubleRange from, DoubleRange to)
        {
            return (value - from.Min) * (to.Max - to.Min) / (from.Max - from.Min) + to.Min;
        }

        public static double[] Scale(double[] values, DoubleRange from, DoubleRange to)
        {
            var r = new double[values.Length];
            for (int i = 0; i < values.Length; i++)
                r[i] = Scale(values[i], from, to);
            return r;
        }

        public static void Sort(double[] values)
        {
            Array.Sort(values);
        }
    }
}

// Stand-in for Accord.NET's Accord.DoubleRange, written from the program's callers
// (ranges handed to Vector.Scale, and the Range of histogram bins).
using System;

namespace Accord
{
    [Serializable]
    public struct DoubleRange
    {
        public DoubleRange(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public double Min { get; set; }

        public double Max { get; set; }

        public double Length => Max - Min;
    }
}

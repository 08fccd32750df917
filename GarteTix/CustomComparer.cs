using System;
using System.Collections.Generic;

namespace GarteTix
{
    /// <summary>
    /// Turns a comparison (a lambda or a method such as CompareNatural) into the IComparer that
    /// OrderBy, OrderByDescending and ThenBy take.
    /// </summary>
    public class CustomComparer<T> : IComparer<T>
    {
        private readonly Comparison<T> comparison;

        public CustomComparer(Comparison<T> comparison)
        {
            this.comparison = comparison;
        }

        public int Compare(T x, T y)
        {
            return comparison(x, y);
        }
    }
}

// Stand-in for RDotNet.NumericVector: an R vector of numbers.
using System.Linq;

namespace RDotNet
{
    public class NumericVector : SymbolicExpression
    {
        internal NumericVector(double[] values) : base(values.Cast<object>().ToArray())
        {
        }

        public int Length => Elements.Length;

        public double this[int index] => (double)Elements[index];
    }
}

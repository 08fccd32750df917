// Stand-in for RDotNet.SymbolicExpression: an R value, here a plain list of elements that can be
// read as text or as numbers.
using System.Globalization;
using System.Linq;

namespace RDotNet
{
    public class SymbolicExpression
    {
        internal readonly object[] Elements;

        internal SymbolicExpression(object[] elements)
        {
            Elements = elements;
        }

        public CharacterVector AsCharacter()
        {
            return new CharacterVector(Elements.Select(e => System.Convert.ToString(e, CultureInfo.InvariantCulture)).ToArray());
        }

        public NumericVector AsNumeric()
        {
            return new NumericVector(Elements.Select(e => System.Convert.ToDouble(e, CultureInfo.InvariantCulture)).ToArray());
        }
    }
}

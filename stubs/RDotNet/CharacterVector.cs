// Stand-in for RDotNet.CharacterVector: an R vector of strings.
using System.Linq;

namespace RDotNet
{
    public class CharacterVector : SymbolicExpression
    {
        internal CharacterVector(string[] values) : base(values.Cast<object>().ToArray())
        {
        }

        public string[] ToArray()
        {
            return Elements.Cast<string>().ToArray();
        }
    }
}

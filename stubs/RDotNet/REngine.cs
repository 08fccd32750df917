// Stand-in for RDotNet.REngine: the link to an R host program. R is not part of this build, so
// GetInstance always fails as it does when R cannot be started, and the program carries on with
// no engine (it keeps its engine field null and skips every R step).
using System;
using System.Collections.Generic;

namespace RDotNet
{
    public class REngine
    {
        private readonly Dictionary<string, SymbolicExpression> symbols = new Dictionary<string, SymbolicExpression>();

        private REngine()
        {
        }

        public static REngine GetInstance()
        {
            throw new InvalidOperationException("R is not available: no R host program is part of this build.");
        }

        public SymbolicExpression Evaluate(string statement)
        {
            throw new InvalidOperationException("R is not available: cannot evaluate \"" + statement + "\".");
        }

        public void SetSymbol(string name, SymbolicExpression expression)
        {
            symbols[name] = expression;
        }

        public SymbolicExpression GetSymbol(string name)
        {
            return symbols[name];
        }
    }
}

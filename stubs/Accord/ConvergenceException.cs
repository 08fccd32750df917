// Stand-in for Accord.NET's Accord.ConvergenceException, written from the program's callers
// (caught around SVM learning that did not converge).
using System;

namespace Accord
{
    [Serializable]
    public class ConvergenceException : Exception
    {
        public ConvergenceException(string message) : base(message) { }
    }
}

// Stand-in for Accord.NET's Accord.MachineLearning.InnerParameters, written from the program's
// callers: the argument type of the delegate that creates the inner learners of a multiclass
// support vector learning (the program never reads it).
namespace Accord.MachineLearning
{
    public class InnerParameters<TModel, TInput>
    {
        internal InnerParameters() { }
    }
}

// Stand-in for Accord.NET's Accord.Statistics.Testing.TwoSampleHypothesis and DistributionTail,
// written from the program's callers (hypotheses passed to FTest, tails shown to the user).
namespace Accord.Statistics.Testing
{
    public enum TwoSampleHypothesis
    {
        FirstValueIsGreaterThanSecond,
        ValuesAreHigherThanExpected
    }

    public enum DistributionTail
    {
        TwoTail,
        OneUpper
    }
}

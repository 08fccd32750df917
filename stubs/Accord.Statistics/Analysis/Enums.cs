// Stand-in for Accord.NET's Accord.Statistics.Analysis.AnalysisMethod, PartialLeastSquaresAlgorithm
// and PrincipalComponentMethod, written from the program's callers.
namespace Accord.Statistics.Analysis
{
    /// <summary>How the data are prepared: Center subtracts the column means.</summary>
    public enum AnalysisMethod
    {
        Center
    }

    public enum PartialLeastSquaresAlgorithm
    {
        NIPALS,
        SIMPLS
    }

    /// <summary>Center subtracts the column means; Standardize also divides by the column standard deviations.</summary>
    public enum PrincipalComponentMethod
    {
        Center,
        Standardize
    }
}

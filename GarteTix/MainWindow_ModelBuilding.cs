/*
 * Pairs a cross-validation result table with its outlier pass.
 */
namespace GarteTix;

public partial class MainWindow
{
    private sealed partial class PLSCrossValidationResults
    {
        public double[,] results;
        public PLSOutlierPass outlierPass;
    }
}

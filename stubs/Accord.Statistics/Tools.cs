// Stand-in for Accord.NET's Accord.Statistics.Tools.Determination, written from the program's
// callers: the coefficient of determination R² = 1 - SSE/SST of predictions against expected values.
namespace Accord.Statistics
{
    public static class Tools
    {
        public static double Determination(double[] predicted, double[] expected)
        {
            double mean = 0;
            foreach (var v in expected) mean += v;
            mean /= expected.Length;
            double sse = 0, sst = 0;
            for (int i = 0; i < expected.Length; i++)
            {
                sse += (expected[i] - predicted[i]) * (expected[i] - predicted[i]);
                sst += (expected[i] - mean) * (expected[i] - mean);
            }
            return 1 - sse / sst;
        }
    }
}

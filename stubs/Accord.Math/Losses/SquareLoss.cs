// Stand-in for Accord.NET's Accord.Math.Optimization.Losses.SquareLoss, written from the program's
// callers: the mean squared error over the samples (callers take its square root as RMSE).
namespace Accord.Math.Optimization.Losses
{
    public class SquareLoss
    {
        readonly double[][] expected;

        public SquareLoss(double[][] expected)
        {
            this.expected = expected;
        }

        public SquareLoss(double[] expected)
        {
            this.expected = Matrix.ToJagged(expected);
        }

        public double Loss(double[][] actual)
        {
            double sum = 0;
            for (int i = 0; i < expected.Length; i++)
                for (int j = 0; j < expected[i].Length; j++)
                {
                    double e = expected[i][j] - actual[i][j];
                    sum += e * e;
                }
            return sum / expected.Length;
        }

        public double Loss(double[] actual) => Loss(Matrix.ToJagged(actual));
    }
}

// Stand-in for Accord.NET's Accord.Math.Optimization.Losses.ZeroOneLoss, written from the
// program's callers: the share of class labels that differ from the expected ones.
namespace Accord.Math.Optimization.Losses
{
    public class ZeroOneLoss
    {
        readonly int[] expected;

        public ZeroOneLoss(int[] expected)
        {
            this.expected = expected;
        }

        public double Loss(int[] actual)
        {
            int errors = 0;
            for (int i = 0; i < expected.Length; i++)
                if (expected[i] != actual[i]) errors++;
            return errors / (double)expected.Length;
        }
    }
}

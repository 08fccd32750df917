// Stand-in for Accord.NET's Accord.Math.Wavelets.CDF97, written from the program's callers: the
// Cohen-Daubechies-Feauveau 9/7 wavelet by lifting, in place, over a number of levels. After one
// level the first half of the array holds the approximation and the second half the detail.
using System;

namespace Accord.Math.Wavelets
{
    [Serializable]
    public class CDF97 : IWavelet
    {
        const double a1 = -1.586134342;
        const double a2 = -0.05298011854;
        const double a3 = 0.8829110762;
        const double a4 = 0.4435068522;
        const double k = 1.149604398;

        readonly int levels;

        public CDF97(int levels)
        {
            this.levels = levels;
        }

        public void Forward(double[] data)
        {
            for (int l = 0, n = data.Length; l < levels && n >= 2; l++, n /= 2)
                Forward(data, n - n % 2);
        }

        public void Backward(double[] data)
        {
            int top = data.Length;
            int count = 0;
            while (count < levels && (top >> count) >= 2) count++;
            for (int l = count - 1; l >= 0; l--)
            {
                int n = top >> l;
                Backward(data, n - n % 2);
            }
        }

        // One lifting step on the first n values: odd positions when odd is true, else even ones,
        // mirrored at both ends.
        static void Lift(double[] x, int n, double c, bool odd)
        {
            for (int i = odd ? 1 : 0; i < n; i += 2)
            {
                double left = i > 0 ? x[i - 1] : x[i + 1];
                double right = i < n - 1 ? x[i + 1] : x[i - 1];
                x[i] += c * (left + right);
            }
        }

        static void Forward(double[] x, int n)
        {
            Lift(x, n, a1, true);
            Lift(x, n, a2, false);
            Lift(x, n, a3, true);
            Lift(x, n, a4, false);
            var temp = new double[n];
            int h = n / 2;
            for (int i = 0; i < h; i++)
            {
                temp[i] = x[2 * i] * k;
                temp[i + h] = x[2 * i + 1] / k;
            }
            Array.Copy(temp, x, n);
        }

        static void Backward(double[] x, int n)
        {
            var temp = new double[n];
            int h = n / 2;
            for (int i = 0; i < h; i++)
            {
                temp[2 * i] = x[i] / k;
                temp[2 * i + 1] = x[i + h] * k;
            }
            Array.Copy(temp, x, n);
            Lift(x, n, -a4, false);
            Lift(x, n, -a3, true);
            Lift(x, n, -a2, false);
            Lift(x, n, -a1, true);
        }
    }
}

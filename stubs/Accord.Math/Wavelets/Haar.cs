// Stand-in for Accord.NET's Accord.Math.Wavelets.Haar, written from the program's callers: the
// orthonormal Haar transform, in place, over a number of levels. After one level the first half
// of the array holds the approximation and the second half the detail.
using System;

namespace Accord.Math.Wavelets
{
    [Serializable]
    public class Haar : IWavelet
    {
        static readonly double s = System.Math.Sqrt(0.5);
        readonly int levels;

        public Haar(int levels)
        {
            this.levels = levels;
        }

        public void Forward(double[] data)
        {
            for (int l = 0, n = data.Length; l < levels && n >= 2; l++, n /= 2)
            {
                var temp = new double[n];
                int h = n / 2;
                for (int i = 0; i < h; i++)
                {
                    temp[i] = (data[2 * i] + data[2 * i + 1]) * s;
                    temp[i + h] = (data[2 * i] - data[2 * i + 1]) * s;
                }
                Array.Copy(temp, data, 2 * h);
            }
        }

        public void Backward(double[] data)
        {
            int top = data.Length;
            int count = 0;
            while (count < levels && (top >> count) >= 2) count++;
            for (int l = count - 1; l >= 0; l--)
            {
                int n = top >> l;
                int h = n / 2;
                var temp = new double[2 * h];
                for (int i = 0; i < h; i++)
                {
                    temp[2 * i] = (data[i] + data[i + h]) * s;
                    temp[2 * i + 1] = (data[i] - data[i + h]) * s;
                }
                Array.Copy(temp, data, 2 * h);
            }
        }
    }
}

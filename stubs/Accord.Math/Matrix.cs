// Stand-in for Accord.NET's Accord.Math.Matrix (products, transposes, inverses, row/column access,
// sums, minima and maxima), written from the program's callers. Inverses go to MathNet.Numerics.
using System;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;

namespace Accord.Math
{
    public static class Matrix
    {
        // ---- conversions used by the mixed float/double products
        static double[,] D(float[,] a)
        {
            var r = new double[a.GetLength(0), a.GetLength(1)];
            for (int i = 0; i < a.GetLength(0); i++)
                for (int j = 0; j < a.GetLength(1); j++)
                    r[i, j] = a[i, j];
            return r;
        }

        static float[,] F(double[,] a)
        {
            var r = new float[a.GetLength(0), a.GetLength(1)];
            for (int i = 0; i < a.GetLength(0); i++)
                for (int j = 0; j < a.GetLength(1); j++)
                    r[i, j] = (float)a[i, j];
            return r;
        }

        static double[,] D(float[][] a)
        {
            var r = new double[a.Length, a.Length == 0 ? 0 : a[0].Length];
            for (int i = 0; i < r.GetLength(0); i++)
                for (int j = 0; j < r.GetLength(1); j++)
                    r[i, j] = a[i][j];
            return r;
        }

        static float[][] FJ(double[,] a)
        {
            var r = new float[a.GetLength(0)][];
            for (int i = 0; i < r.Length; i++)
            {
                r[i] = new float[a.GetLength(1)];
                for (int j = 0; j < r[i].Length; j++)
                    r[i][j] = (float)a[i, j];
            }
            return r;
        }

        static double[,] D(double[][] a)
        {
            var r = new double[a.Length, a.Length == 0 ? 0 : a[0].Length];
            for (int i = 0; i < r.GetLength(0); i++)
                for (int j = 0; j < r.GetLength(1); j++)
                    r[i, j] = a[i][j];
            return r;
        }

        static double[][] J(double[,] a)
        {
            var r = new double[a.GetLength(0)][];
            for (int i = 0; i < r.Length; i++)
            {
                r[i] = new double[a.GetLength(1)];
                for (int j = 0; j < r[i].Length; j++)
                    r[i][j] = a[i, j];
            }
            return r;
        }

        // ---- a·b, aᵀ·b and a·bᵀ on double[,]
        static double[,] Product(double[,] a, bool ta, double[,] b, bool tb)
        {
            int n = ta ? a.GetLength(1) : a.GetLength(0);
            int k = ta ? a.GetLength(0) : a.GetLength(1);
            int kb = tb ? b.GetLength(1) : b.GetLength(0);
            int m = tb ? b.GetLength(0) : b.GetLength(1);
            if (k != kb)
                throw new ArgumentException("Matrix dimensions do not match.");
            var r = new double[n, m];
            for (int i = 0; i < n; i++)
                for (int j = 0; j < m; j++)
                {
                    double s = 0;
                    for (int l = 0; l < k; l++)
                        s += (ta ? a[l, i] : a[i, l]) * (tb ? b[j, l] : b[l, j]);
                    r[i, j] = s;
                }
            return r;
        }

        public static double[,] Dot(double[,] a, double[,] b) => Product(a, false, b, false);
        public static double[,] Dot(double[,] a, float[,] b) => Product(a, false, D(b), false);
        public static double[,] Dot(float[,] a, double[,] b) => Product(D(a), false, b, false);
        public static float[,] Dot(float[,] a, float[,] b) => F(Product(D(a), false, D(b), false));
        public static float[][] Dot(float[][] a, float[][] b) => FJ(Product(D(a), false, D(b), false));
        public static double[][] Dot(double[][] a, double[][] b) => J(Product(D(a), false, D(b), false));

        public static float[] Dot(float[] rowVector, float[,] b)
        {
            var r = new float[b.GetLength(1)];
            for (int j = 0; j < r.Length; j++)
            {
                double s = 0;
                for (int i = 0; i < rowVector.Length; i++)
                    s += rowVector[i] * (double)b[i, j];
                r[j] = (float)s;
            }
            return r;
        }

        public static float[] Dot(this float[][] a, float[] columnVector)
        {
            var r = new float[a.Length];
            for (int i = 0; i < a.Length; i++)
                r[i] = a[i].Dot(columnVector);
            return r;
        }

        public static float Dot(this float[] a, float[] b)
        {
            if (a.Length != b.Length)
                throw new ArgumentException("Vector lengths do not match.");
            double s = 0;
            for (int i = 0; i < a.Length; i++)
                s += a[i] * (double)b[i];
            return (float)s;
        }

        public static double[,] TransposeAndDot(double[,] a, double[,] b) => Product(a, true, b, false);
        public static double[,] TransposeAndDot(double[,] a, float[,] b) => Product(a, true, D(b), false);
        public static double[,] TransposeAndDot(float[,] a, double[,] b) => Product(D(a), true, b, false);
        public static float[,] TransposeAndDot(float[,] a, float[,] b) => F(Product(D(a), true, D(b), false));
        public static float[][] TransposeAndDot(float[][] a, float[][] b) => FJ(Product(D(a), true, D(b), false));

        public static double[,] DotWithTransposed(double[,] a, double[,] b) => Product(a, false, b, true);
        public static float[,] DotWithTransposed(float[,] a, float[,] b) => F(Product(D(a), false, D(b), true));

        // ---- transposes
        public static T[,] Transpose<T>(T[,] a)
        {
            var r = new T[a.GetLength(1), a.GetLength(0)];
            for (int i = 0; i < a.GetLength(0); i++)
                for (int j = 0; j < a.GetLength(1); j++)
                    r[j, i] = a[i, j];
            return r;
        }

        public static T[][] Transpose<T>(this T[][] a)
        {
            int cols = a.Length == 0 ? 0 : a[0].Length;
            var r = new T[cols][];
            for (int j = 0; j < cols; j++)
            {
                r[j] = new T[a.Length];
                for (int i = 0; i < a.Length; i++)
                    r[j][i] = a[i][j];
            }
            return r;
        }

        // ---- inverses (a singular matrix throws, as the callers expect)
        public static double[,] Inverse(double[,] a)
        {
            if (a.GetLength(0) != a.GetLength(1))
                throw new ArgumentException("Matrix must be square.");
            var lu = Matrix<double>.Build.DenseOfArray(a).LU();
            if (lu.Determinant == 0 || double.IsNaN(lu.Determinant))
                throw new InvalidOperationException("Matrix is singular.");
            return lu.Inverse().ToArray();
        }

        public static double[][] Inverse(double[][] a) => J(Inverse(D(a)));

        public static float[][] Inverse(float[][] a) => FJ(Inverse(D(a)));

        public static double[,] ElementwiseDivide(double[,] a, double[,] b)
        {
            var r = new double[a.GetLength(0), a.GetLength(1)];
            for (int i = 0; i < a.GetLength(0); i++)
                for (int j = 0; j < a.GetLength(1); j++)
                    r[i, j] = a[i, j] / b[i, j];
            return r;
        }

        // ---- rows and columns
        public static T[] GetColumn<T>(this T[,] m, int index)
        {
            var r = new T[m.GetLength(0)];
            for (int i = 0; i < r.Length; i++)
                r[i] = m[i, index];
            return r;
        }

        public static T[] GetRow<T>(this T[,] m, int index)
        {
            var r = new T[m.GetLength(1)];
            for (int j = 0; j < r.Length; j++)
                r[j] = m[index, j];
            return r;
        }

        public static void SetColumn<T>(T[,] m, int index, T[] column)
        {
            for (int i = 0; i < column.Length; i++)
                m[i, index] = column[i];
        }

        public static void SetRow<T>(T[,] m, int index, T[] row)
        {
            for (int j = 0; j < row.Length; j++)
                m[index, j] = row[j];
        }

        // ---- sums
        public static double Sum(double[] v)
        {
            double s = 0;
            foreach (var x in v) s += x;
            return s;
        }

        public static int Sum(int[] v)
        {
            int s = 0;
            foreach (var x in v) s += x;
            return s;
        }

        public static float Sum(float[,] m)
        {
            double s = 0;
            foreach (var x in m) s += x;
            return (float)s;
        }

        /// <summary>Dimension 0 sums each column (over the rows), dimension 1 sums each row.</summary>
        public static float[] Sum(float[,] m, int dimension)
        {
            int rows = m.GetLength(0), cols = m.GetLength(1);
            var r = new float[dimension == 0 ? cols : rows];
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < cols; j++)
                    r[dimension == 0 ? j : i] += m[i, j];
            return r;
        }

        // ---- minima and maxima (over a vector, or over every element of a jagged matrix)
        public static T Min<T>(T[] values) where T : IComparable<T>
        {
            T min = values[0];
            foreach (var v in values)
                if (v.CompareTo(min) < 0) min = v;
            return min;
        }

        public static T Max<T>(T[] values) where T : IComparable<T>
        {
            T max = values[0];
            foreach (var v in values)
                if (v.CompareTo(max) > 0) max = v;
            return max;
        }

        public static T Min<T>(T[][] values) where T : IComparable<T> => Min(values.Select(Min).ToArray());

        public static T Max<T>(T[][] values) where T : IComparable<T> => Max(values.Select(Max).ToArray());

        public static T[][] ToJagged<T>(T[] vector, bool asColumnVector = true)
        {
            if (!asColumnVector)
                return new[] { (T[])vector.Clone() };
            var r = new T[vector.Length][];
            for (int i = 0; i < vector.Length; i++)
                r[i] = new[] { vector[i] };
            return r;
        }
    }
}

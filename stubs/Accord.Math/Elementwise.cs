// Stand-in for Accord.NET's Accord.Math.Elementwise (element-by-element products, differences,
// quotients and powers), written from the program's callers. The result has the shape of the
// first argument.
using System;

namespace Accord.Math
{
    public static class Elementwise
    {
        public static double[][] Multiply(double[][] a, double[][] b)
        {
            var r = new double[a.Length][];
            for (int i = 0; i < a.Length; i++)
            {
                r[i] = new double[a[i].Length];
                for (int j = 0; j < a[i].Length; j++)
                    r[i][j] = a[i][j] * b[i][j];
            }
            return r;
        }

        public static float[,] Multiply(float[,] a, float x)
        {
            var r = new float[a.GetLength(0), a.GetLength(1)];
            for (int i = 0; i < a.GetLength(0); i++)
                for (int j = 0; j < a.GetLength(1); j++)
                    r[i, j] = a[i, j] * x;
            return r;
        }

        public static double[] Multiply(double[] a, double x)
        {
            var r = new double[a.Length];
            for (int i = 0; i < a.Length; i++)
                r[i] = a[i] * x;
            return r;
        }

        /// <summary>diag(d)·m: row i of m times d[i].</summary>
        public static double[][] MultiplyWithDiagonal(double[] diagonal, double[][] m)
        {
            var r = new double[m.Length][];
            for (int i = 0; i < m.Length; i++)
            {
                r[i] = new double[m[i].Length];
                for (int j = 0; j < m[i].Length; j++)
                    r[i][j] = diagonal[i] * m[i][j];
            }
            return r;
        }

        public static float[,] Subtract(float[,] a, float[,] b)
        {
            var r = new float[a.GetLength(0), a.GetLength(1)];
            for (int i = 0; i < a.GetLength(0); i++)
                for (int j = 0; j < a.GetLength(1); j++)
                    r[i, j] = a[i, j] - b[i, j];
            return r;
        }

        public static double[,] Subtract(double[,] a, double[,] b)
        {
            var r = new double[a.GetLength(0), a.GetLength(1)];
            for (int i = 0; i < a.GetLength(0); i++)
                for (int j = 0; j < a.GetLength(1); j++)
                    r[i, j] = a[i, j] - b[i, j];
            return r;
        }

        public static double[,] Subtract(float[,] a, double[,] b)
        {
            var r = new double[a.GetLength(0), a.GetLength(1)];
            for (int i = 0; i < a.GetLength(0); i++)
                for (int j = 0; j < a.GetLength(1); j++)
                    r[i, j] = a[i, j] - b[i, j];
            return r;
        }

        public static double[,] Subtract(double[,] a, double x)
        {
            var r = new double[a.GetLength(0), a.GetLength(1)];
            for (int i = 0; i < a.GetLength(0); i++)
                for (int j = 0; j < a.GetLength(1); j++)
                    r[i, j] = a[i, j] - x;
            return r;
        }

        public static float[] Subtract(float[] a, float x)
        {
            var r = new float[a.Length];
            for (int i = 0; i < a.Length; i++)
                r[i] = a[i] - x;
            return r;
        }

        public static double[][] Subtract(double[][] a, double[][] b)
        {
            var r = new double[a.Length][];
            for (int i = 0; i < a.Length; i++)
            {
                r[i] = new double[a[i].Length];
                for (int j = 0; j < a[i].Length; j++)
                    r[i][j] = a[i][j] - b[i][j];
            }
            return r;
        }

        public static float[] Divide(float[] a, float x)
        {
            var r = new float[a.Length];
            for (int i = 0; i < a.Length; i++)
                r[i] = a[i] / x;
            return r;
        }

        public static double[] Divide(double[] a, double x)
        {
            var r = new double[a.Length];
            for (int i = 0; i < a.Length; i++)
                r[i] = a[i] / x;
            return r;
        }

        public static double[,] Divide(double[,] a, double x)
        {
            var r = new double[a.GetLength(0), a.GetLength(1)];
            for (int i = 0; i < a.GetLength(0); i++)
                for (int j = 0; j < a.GetLength(1); j++)
                    r[i, j] = a[i, j] / x;
            return r;
        }

        public static float[,] Pow(float[,] a, double y)
        {
            var r = new float[a.GetLength(0), a.GetLength(1)];
            for (int i = 0; i < a.GetLength(0); i++)
                for (int j = 0; j < a.GetLength(1); j++)
                    r[i, j] = (float)System.Math.Pow(a[i, j], y);
            return r;
        }
    }
}

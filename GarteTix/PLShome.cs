using System;

namespace GarteTix
{
    /// <summary>
    /// The program's own PLS regression on data that the caller has already mean-centred (there is
    /// no intercept; predictions are centred values). Factors are extracted one by one with
    /// deflation of X, so a sample's score is found as the callers do it: t = x·w, then
    /// x -= t·p, factor after factor.
    /// mode 1 = PCA regression (the weights are the principal component loadings),
    /// mode 2 = modified PLS (each residual variable is scaled by its standard deviation before
    /// the next weight is taken), any other mode = PLS (NIPALS).
    /// </summary>
    public class PLShome
    {
        public int NumberOfInputs;
        public double[,] Weights;   // [input, factor]
        public double[,] Loadings;  // [input, factor]
        public double[,] Scores;    // [sample, factor] of the calibration samples
        public double[,] bs;        // [factor, input]: coefficients of the first output for 1..factor+1 factors
        public double[] b;          // coefficients of the first output for all factors
        private double[][][] coeffs; // [factor][input][output]

        public PLShome(double[][] x, double[][] y, int factors, int mode)
        {
            int n = x.Length;
            int p = x[0].Length;
            int m = y[0].Length;
            NumberOfInputs = p;
            Weights = new double[p, factors];
            Loadings = new double[p, factors];
            Scores = new double[n, factors];
            bs = new double[factors, p];
            coeffs = new double[factors][][];
            double[,] yload = new double[m, factors];

            // work on copies: the callers keep using their centred arrays
            double[][] X = new double[n][];
            double[][] Y = new double[n][];
            for (int i = 0; i < n; i++)
            {
                X[i] = (double[])x[i].Clone();
                Y[i] = (double[])y[i].Clone();
            }

            double[] w = new double[p];
            double[] t = new double[n];
            double[] u = new double[n];
            for (int a = 0; a < factors; a++)
            {
                if (mode == 1)
                {
                    // principal component by power iteration, started at the column of most variance
                    int best = 0; double bestss = -1;
                    for (int j = 0; j < p; j++)
                    {
                        double ss = 0;
                        for (int i = 0; i < n; i++) ss += X[i][j] * X[i][j];
                        if (ss > bestss) { bestss = ss; best = j; }
                    }
                    for (int i = 0; i < n; i++) t[i] = X[i][best];
                    double lambda = 0;
                    for (int it = 0; it < 1000; it++)
                    {
                        for (int j = 0; j < p; j++)
                        {
                            w[j] = 0;
                            for (int i = 0; i < n; i++) w[j] += X[i][j] * t[i];
                        }
                        Normalize(w);
                        double newlambda = 0;
                        for (int i = 0; i < n; i++)
                        {
                            t[i] = 0;
                            for (int j = 0; j < p; j++) t[i] += X[i][j] * w[j];
                            newlambda += t[i] * t[i];
                        }
                        if (Math.Abs(newlambda - lambda) <= 1e-12 * newlambda) break;
                        lambda = newlambda;
                    }
                }
                else
                {
                    for (int i = 0; i < n; i++) u[i] = Y[i][0];
                    for (int it = 0; it < 1000; it++)
                    {
                        for (int j = 0; j < p; j++)
                        {
                            w[j] = 0;
                            for (int i = 0; i < n; i++) w[j] += X[i][j] * u[i];
                            if (mode == 2)
                            {
                                // modified PLS: divide by the standard deviation of the residual variable
                                double ss = 0;
                                for (int i = 0; i < n; i++) ss += X[i][j] * X[i][j];
                                double sd = Math.Sqrt(ss / (n - 1));
                                w[j] = sd > 0 ? w[j] / sd : 0;
                            }
                        }
                        Normalize(w);
                        for (int i = 0; i < n; i++)
                        {
                            t[i] = 0;
                            for (int j = 0; j < p; j++) t[i] += X[i][j] * w[j];
                        }
                        if (m == 1) break;
                        // several outputs: NIPALS inner loop on the Y score
                        double tt0 = Dot(t, t);
                        double[] q0 = new double[m];
                        for (int c = 0; c < m; c++)
                        {
                            for (int i = 0; i < n; i++) q0[c] += Y[i][c] * t[i];
                            q0[c] /= tt0;
                        }
                        double qq = Dot(q0, q0);
                        double diff = 0;
                        for (int i = 0; i < n; i++)
                        {
                            double un = 0;
                            for (int c = 0; c < m; c++) un += Y[i][c] * q0[c];
                            un /= qq;
                            diff += (un - u[i]) * (un - u[i]);
                            u[i] = un;
                        }
                        if (diff <= 1e-24 * Dot(u, u)) break;
                    }
                }

                double tt = Dot(t, t);
                for (int j = 0; j < p; j++)
                {
                    double pj = 0;
                    for (int i = 0; i < n; i++) pj += X[i][j] * t[i];
                    Weights[j, a] = w[j];
                    Loadings[j, a] = pj / tt;
                }
                for (int c = 0; c < m; c++)
                {
                    double qc = 0;
                    for (int i = 0; i < n; i++) qc += Y[i][c] * t[i];
                    yload[c, a] = qc / tt;
                }
                for (int i = 0; i < n; i++)
                {
                    Scores[i, a] = t[i];
                    for (int j = 0; j < p; j++) X[i][j] -= t[i] * Loadings[j, a];
                    for (int c = 0; c < m; c++) Y[i][c] -= t[i] * yload[c, a];
                }
            }

            // R = W (P'W)^-1 column by column; P'W is unit upper triangular for this deflation
            double[][] R = new double[factors][];
            for (int a = 0; a < factors; a++)
            {
                R[a] = new double[p];
                for (int j = 0; j < p; j++) R[a][j] = Weights[j, a];
                for (int k = 0; k < a; k++)
                {
                    double pw = 0;
                    for (int j = 0; j < p; j++) pw += Loadings[j, k] * Weights[j, a];
                    for (int j = 0; j < p; j++) R[a][j] -= pw * R[k][j];
                }
            }
            for (int a = 0; a < factors; a++)
            {
                coeffs[a] = new double[p][];
                for (int j = 0; j < p; j++)
                {
                    coeffs[a][j] = new double[m];
                    for (int c = 0; c < m; c++)
                        for (int k = 0; k <= a; k++)
                            coeffs[a][j][c] += R[k][j] * yload[c, k];
                    bs[a, j] = coeffs[a][j][0];
                }
            }
            b = new double[p];
            if (factors > 0)
                for (int j = 0; j < p; j++) b[j] = bs[factors - 1, j];
        }

        /// <summary>
        /// Centred predictions of x with factors 1..factor+1 (factor is zero-based).
        /// </summary>
        public double[][] Transform(double[][] x, int factor)
        {
            double[][] result = new double[x.Length][];
            for (int i = 0; i < x.Length; i++)
            {
                result[i] = new double[coeffs[factor][0].Length];
                for (int c = 0; c < result[i].Length; c++)
                    for (int j = 0; j < NumberOfInputs; j++)
                        result[i][c] += x[i][j] * coeffs[factor][j][c];
            }
            return result;
        }

        /// <summary>
        /// Centred predictions of x with all factors.
        /// </summary>
        public double[][] Transform(double[][] x)
        {
            return Transform(x, coeffs.Length - 1);
        }

        /// <summary>
        /// R² of each output for the model with factors 1..factor+1: 1 - SSE / SS around the mean of y.
        /// </summary>
        public double[] CoefficientOfDetermination(double[][] x, double[][] y, int factor)
        {
            double[][] pred = Transform(x, factor);
            double[] r2 = new double[y[0].Length];
            for (int c = 0; c < r2.Length; c++)
            {
                double mean = 0;
                for (int i = 0; i < y.Length; i++) mean += y[i][c];
                mean /= y.Length;
                double sse = 0, sst = 0;
                for (int i = 0; i < y.Length; i++)
                {
                    sse += (y[i][c] - pred[i][c]) * (y[i][c] - pred[i][c]);
                    sst += (y[i][c] - mean) * (y[i][c] - mean);
                }
                r2[c] = 1 - sse / sst;
            }
            return r2;
        }

        private static double Dot(double[] a, double[] c)
        {
            double s = 0;
            for (int i = 0; i < a.Length; i++) s += a[i] * c[i];
            return s;
        }

        private static void Normalize(double[] v)
        {
            double norm = Math.Sqrt(Dot(v, v));
            for (int i = 0; i < v.Length; i++) v[i] /= norm;
        }
    }
}

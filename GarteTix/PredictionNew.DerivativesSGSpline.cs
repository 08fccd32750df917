/*
 * Signal-processing helpers for spectrum-like float arrays. They compute finite-difference
 * derivatives with moving-average smoothing, apply Savitzky-Golay filtering whose coefficients
 * come from a least-squares fit solved by LU decomposition, resample with a natural cubic spline,
 * locate spline peaks, and compute a Pearson correlation. NRableit1 and SG reset the shared
 * preoffset and postoffset members, then set them to the number of leading and trailing samples
 * they could not compute; those slots are 0 in the returned array, so a caller must read the
 * members before the next call overwrites them. SG relies on SGcoeff, which builds normal
 * equations, factors them with LUDCMP and solves them with LUBKSB using the same index array, all
 * with 1-based indexing. Every spline routine solves for knot second derivatives with solveTridiag
 * and then evaluates the same per-interval cubic formula.
 */
using System;
using System.Data.SQLite;
using System.Windows;
using Accord.Statistics.Kernels;
using Accord.MachineLearning.VectorMachines.Learning;
using Accord.MachineLearning;
using Accord.Statistics.Analysis;
using Accord.Statistics.Distributions.Univariate;
using System.Xml.Linq;
using Accord.Statistics.Filters;
using Accord.Math.Comparers;
using Accord.Math;

namespace GarteTix
{
    #region PredictionNew class



    public partial class PredictionNew 
    {

        /// <summary>
        /// Runs two passes over the first wave samples of X. Pass one writes a difference of order
        /// n (0 to 4) with spacing m into X_deriv; pass two writes a moving average selected by o
        /// into X_smooth. preoffset and postoffset accumulate across both passes, so the smoothing
        /// window starts only where derivative values exist. Example n = 1, m = 2, o = 1, wave =
        /// 10: the derivative fills j = 2..7, both counters go 2 then 3, and smoothing fills j =
        /// 3..6 reading X_deriv[2..7]. An n or o with no case leaves that array all zeros.
        /// </summary>
        public float[] NRableit1(float[] X, int n, int m, int o, int wave)
        {
            int offset;
            // Both arrays are zero-filled on allocation, so every trimmed edge slot comes back as
            // 0.
            float[] X_deriv = new float[wave];
            float[] X_smooth = new float[wave];
            int j;
            // X must hold at least wave elements, since case 0 and the centred loops read up to
            // index wave - 1.
            int k = wave;

            // Resetting the shared counters makes each call start from 0, whatever a previous
            // NRableit1 or SG call left behind.
            preoffset = 0;
            postoffset = 0;

            // offset is taken here while both counters are 0, so it stays 0; the loop bounds in
            // cases 3 and 4 therefore do not see the counters' later growth.
            offset = preoffset + postoffset;

            switch (n)
            {
                // Passes the signal through over all wave samples and trims nothing.
                case 0:
                    for (j = 0; j < k; j++)
                    {
                        X_deriv[j] = X[j];

                    }
                    break;
                // Central first difference with half-span m: (X[j+m] - X[j-m]) / (2m). The first
                // and last m slots cannot be formed and are trimmed. Example m = 1 on X = 1, 4, 9:
                // X_deriv[1] = (9 - 1) / 2 = 4.
                case 1:
                    preoffset = preoffset + m;
                    for (j = preoffset; j < (k - postoffset - m); j++)
                    {
                        X_deriv[j] = (((X[m + j]) - X[j - m]) / (2 * m));

                    }
                    postoffset = postoffset + m;
                    break;
                // Centred second difference with step 2m, divided by 2 raised to the power 2m; 2m
                // slots are trimmed at each end. Example m = 1 on X = 0, 0, 1, 0, 0: X_deriv[2] =
                // (0 - 2 + 0) / 4 = -0.5.
                case 2:
                    preoffset = preoffset + 2 * m;
                    for (j = preoffset; j < k - postoffset - 2 * m; j++)
                    {
                        X_deriv[j] = (float)((X[j - 2 * m] - 2 * X[j] + X[2 * m + j]) / Math.Pow(2, (2 * m)));

                    }
                    postoffset = postoffset + 2 * m;
                    break;
                // Forward third difference from X[j] to X[j+3m], divided by 3 raised to the power
                // 3m. preoffset keeps its reset value 0, and postoffset is raised by 3m both
                // before and after the loop, so it ends 6m higher while the loop stops 3m before
                // the end. Example m = 1, wave = 10: j runs 0..6 and postoffset becomes 6.
                case 3:
                    postoffset = postoffset + 3 * m;
                    for (j = preoffset; j < k - offset - 3 * m; j++)
                    {
                        X_deriv[j] = (float)((X[3 * m + j] - 3 * X[2 * m + j] + 3 * X[m + j] - X[j]) / Math.Pow(3, (3 * m)));

                    }
                    postoffset = postoffset + 3 * m;
                    break;
                // Fourth difference X[j] - 4X[j+m] + 6X[j+2m] - 4X[j+3m] + X[j+4m], divided by 4
                // raised to the power m. The loop starts at 4m even though it reads only forward,
                // and it stops 4m before the end; both counters grow by 4m. Example m = 1, wave =
                // 12: j runs 4..7.
                case 4:
                    preoffset = preoffset + 4 * m;
                    for (j = preoffset; j < k - offset - 4 * m; j++)
                    {
                        X_deriv[j] = (float)((X[j] - 4 * X[m + j] + 6 * X[2 * m + j] - 4 * X[3 * m + j] + X[4 * m + j]) / Math.Pow(4, (m)));

                    }
                    postoffset = postoffset + 4 * m;
                    break;
            }

	        //	Smoothing the derivatised signal
            switch (o)
            {
                // Copies X_deriv whole, zeroed edges included; the counters keep only the
                // derivative's trim.
                case 0:
                    for (j = 0; j < k; j++)
                    {
                        X_smooth[j] = X_deriv[j];

                    }
                    break;
                // Cases 200, 400, ..., 1400 average case/100 points, with one more point on the
                // right than on the left. Case 200 averages j and j+1, so only postoffset grows,
                // by 1, and the loop starts exactly where the derivative starts.
                case 200:
                    preoffset = preoffset;
                    postoffset++;
                    for (j = preoffset; j < (k - postoffset); j++)
                    {
                        X_smooth[j] = (X_deriv[j] + X_deriv[j + 1]) / (2);

                    }
                    break;
                // Cases 1 to 7 here, and 8 to 20 further down, are centred averages of 2o + 1
                // points that trim o more samples at each end. Example o = 1 on X_deriv 3, 6, 9:
                // X_smooth[1] = (3 + 6 + 9) / 3 = 6.
                case 1:
                    preoffset++;
                    postoffset++;
                    for (j = preoffset; j < (k - postoffset); j++)
                    {
                        X_smooth[j] = ((X_deriv[j - 1]) + X_deriv[j] + X_deriv[j + 1]) / (3);

                    }
                    break;
                // Four points, j-1..j+2: one more trimmed at the start and two at the end.
                case 400:
                    preoffset++;
                    postoffset = postoffset + 2;
                    for (j = preoffset; j < (k - postoffset); j++)
                    {
                        X_smooth[j] = (X_deriv[j - 1] + X_deriv[j] + X_deriv[j + 1] + X_deriv[j + 2]) / (4);

                    }
                    break;
                // Five centred points; two more trimmed per end.
                case 2:
                    preoffset = preoffset + 2;
                    postoffset = postoffset + 2;
                    for (j = preoffset; j < (k - postoffset); j++)
                    {
                        X_smooth[j] = (X_deriv[j - 2] + X_deriv[j - 1] + X_deriv[j] + X_deriv[j + 1] + X_deriv[j + 2]) / (5);

                    }
                    break;
                // Six points, j-2..j+3: left reach 2, right reach 3.
                case 600:
                    preoffset = preoffset + 2;
                    postoffset = postoffset + 3;
                    for (j = preoffset; j < (k - postoffset); j++)
                    {
                        X_smooth[j] = (X_deriv[j - 2] + X_deriv[j - 1] + X_deriv[j] +
                                       X_deriv[j + 1] + X_deriv[j + 2] + X_deriv[j + 3]) / (6);

                    }
                    break;
                // Seven centred points; three more trimmed per end.
                case 3:
                    preoffset = preoffset + 3;
                    postoffset = postoffset + 3;
                    for (j = preoffset; j < (k - postoffset); j++)
                    {
                        X_smooth[j] = (X_deriv[j - 3] + X_deriv[j - 2] + X_deriv[j - 1] + X_deriv[j] +
                                       X_deriv[j + 1] + X_deriv[j + 2] + X_deriv[j + 3]) / (7);

                    }
                    break;
                // Eight points, j-3..j+4.
                case 800:
                    preoffset = preoffset + 3;
                    postoffset = postoffset + 4;
                    for (j = preoffset; j < (k - postoffset); j++)
                    {
                        X_smooth[j] = (X_deriv[j - 3] + X_deriv[j - 2] + X_deriv[j - 1] + X_deriv[j] +
                                       X_deriv[j + 1] + X_deriv[j + 2] + X_deriv[j + 3] + X_deriv[j + 4]) / (8);

                    }
                    break;
                // Nine centred points; four more trimmed per end.
                case 4:
                    preoffset = preoffset + 4;
                    postoffset = postoffset + 4;
                    for (j = preoffset; j < (k - postoffset); j++)
                    {
                        X_smooth[j] = (X_deriv[j - 4] + X_deriv[j - 3] + X_deriv[j - 2] + X_deriv[j - 1] + X_deriv[j] +
                                       X_deriv[j + 1] + X_deriv[j + 2] + X_deriv[j + 3] + X_deriv[j + 4]) / (9);

                    } break;
                // Ten points, j-4..j+5.
                case 1000:
                    preoffset = preoffset + 4;
                    postoffset = postoffset + 5;
                    for (j = preoffset; j < (k - postoffset); j++)
                    {
                        X_smooth[j] = (X_deriv[j - 4] + X_deriv[j - 3] + X_deriv[j - 2] + X_deriv[j - 1] + X_deriv[j] +
                                       X_deriv[j + 1] + X_deriv[j + 2] + X_deriv[j + 3] + X_deriv[j + 4] + X_deriv[j + 5]) / (10);

                    }
                    break;
                // Eleven centred points, j-5..j+5.
                case 5:
                    preoffset = preoffset + 5;
                    postoffset = postoffset + 5;
                    for (j = preoffset; j < (k - postoffset); j++)
                    {
                        X_smooth[j] = (X_deriv[j - 5] + X_deriv[j - 4] + X_deriv[j - 3] + X_deriv[j - 2] + X_deriv[j - 1] + X_deriv[j] +
                                       X_deriv[j + 1] + X_deriv[j + 2] + X_deriv[j + 3] + X_deriv[j + 4] + X_deriv[j + 5]) / (11);

                    }
                    break;
                // Twelve points, j-5..j+6; this and case 1400 are the widest even windows.
                case 1200:
                    preoffset = preoffset + 5;
                    postoffset = postoffset + 6;
                    for (j = preoffset; j < (k - postoffset); j++)
                    {
                        X_smooth[j] = (X_deriv[j - 5] + X_deriv[j - 4] + X_deriv[j - 3] + X_deriv[j - 2] + X_deriv[j - 1] + X_deriv[j] +
                                       X_deriv[j + 1] + X_deriv[j + 2] + X_deriv[j + 3] + X_deriv[j + 4] + X_deriv[j + 5] + X_deriv[j + 6]) / (12);

                    }
                    break;
                // Thirteen centred points, j-6..j+6.
                case 6:
                    preoffset = preoffset + 6;
                    postoffset = postoffset + 6;
                    for (j = preoffset; j < (k - postoffset); j++)
                    {
                        X_smooth[j] = (X_deriv[j - 6] + X_deriv[j - 5] + X_deriv[j - 4] + X_deriv[j - 3] + X_deriv[j - 2] + X_deriv[j - 1] + X_deriv[j] +
                                       X_deriv[j + 1] + X_deriv[j + 2] + X_deriv[j + 3] + X_deriv[j + 4] + X_deriv[j + 5] + X_deriv[j + 6]) / (13);

                    }
                    break;
                // Fourteen points, j-6..j+7: left reach 6, right reach 7.
                case 1400:
                    preoffset = preoffset + 6;
                    postoffset = postoffset + 7;
                    for (j = preoffset; j < (k - postoffset); j++)
                    {
                        X_smooth[j] = (X_deriv[j - 6] + X_deriv[j - 5] + X_deriv[j - 4] + X_deriv[j - 3] + X_deriv[j - 2] + X_deriv[j - 1] + X_deriv[j] +
                                       X_deriv[j + 1] + X_deriv[j + 2] + X_deriv[j + 3] + X_deriv[j + 4] + X_deriv[j + 5] + X_deriv[j + 6] + X_deriv[j + 7]) / (14);

                    }
                    break;
                // Fifteen centred points, j-7..j+7.
                case 7:
                    preoffset = preoffset + 7;
                    postoffset = postoffset + 7;
                    for (j = preoffset; j < (k - postoffset); j++)
                    {
                        X_smooth[j] = (X_deriv[j - 7] + X_deriv[j - 6] + X_deriv[j - 5] + X_deriv[j - 4] + X_deriv[j - 3] + X_deriv[j - 2] + X_deriv[j - 1] + X_deriv[j] +
                                       X_deriv[j + 1] + X_deriv[j + 2] + X_deriv[j + 3] + X_deriv[j + 4] + X_deriv[j + 5] + X_deriv[j + 6] + X_deriv[j + 7]) / (15);

                    }
                    break;
                // From o = 8 upward only odd widths exist: 17 points here, rising by two per case
                // up to 41 at o = 20.
                case 8:
                    preoffset = preoffset + 8;
                    postoffset = postoffset + 8;
                    for (j = preoffset; j < (k - postoffset); j++)
                    {
                        X_smooth[j] = (X_deriv[j - 8] + X_deriv[j - 7] + X_deriv[j - 6] + X_deriv[j - 5] + X_deriv[j - 4] + X_deriv[j - 3] +
                                       X_deriv[j - 2] + X_deriv[j - 1] + X_deriv[j] +
                                       X_deriv[j + 1] + X_deriv[j + 2] + X_deriv[j + 3] + X_deriv[j + 4] + X_deriv[j + 5] + X_deriv[j + 6] +
                                       X_deriv[j + 7] + X_deriv[j + 8]) / (17);

                    }
                    break;
                case 9:
                    preoffset = preoffset + 9;
                    postoffset = postoffset + 9;
                    for (j = preoffset; j < (k - postoffset); j++)
                    {
                        X_smooth[j] = (X_deriv[j - 9] + X_deriv[j - 8] + X_deriv[j - 7] + X_deriv[j - 6] + X_deriv[j - 5] + X_deriv[j - 4] +
                                       X_deriv[j - 3] + X_deriv[j - 2] + X_deriv[j - 1] + X_deriv[j] +
                                       X_deriv[j + 1] + X_deriv[j + 2] + X_deriv[j + 3] + X_deriv[j + 4] + X_deriv[j + 5] + X_deriv[j + 6] +
                                       X_deriv[j + 7] + X_deriv[j + 8] + X_deriv[j + 9]) / (19);

                    }
                    break;
                // Twenty-one centred points; ten more trimmed per end.
                case 10:
                    preoffset = preoffset + 10;
                    postoffset = postoffset + 10;
                    for (j = preoffset; j < (k - postoffset); j++)
                    {
                        X_smooth[j] = (X_deriv[j - 10] + X_deriv[j - 9] + X_deriv[j - 8] + X_deriv[j - 7] + X_deriv[j - 6] + X_deriv[j - 5] +
                                       X_deriv[j - 4] + X_deriv[j - 3] + X_deriv[j - 2] + X_deriv[j - 1] + X_deriv[j] +
                                       X_deriv[j + 1] + X_deriv[j + 2] + X_deriv[j + 3] + X_deriv[j + 4] + X_deriv[j + 5] + X_deriv[j + 6] +
                                       X_deriv[j + 7] + X_deriv[j + 8] + X_deriv[j + 9] + X_deriv[j + 10]) / (21);

                    }
                    break;
                case 11:
                    preoffset = preoffset + 11;
                    postoffset = postoffset + 11;
                    for (j = preoffset; j < (k - postoffset); j++)
                    {
                        X_smooth[j] = (X_deriv[j - 11] + X_deriv[j - 10] + X_deriv[j - 9] + X_deriv[j - 8] + X_deriv[j - 7] + X_deriv[j - 6] +
                                       X_deriv[j - 5] + X_deriv[j - 4] + X_deriv[j - 3] + X_deriv[j - 2] + X_deriv[j - 1] + X_deriv[j] +
                                       X_deriv[j + 1] + X_deriv[j + 2] + X_deriv[j + 3] + X_deriv[j + 4] + X_deriv[j + 5] + X_deriv[j + 6] +
                                       X_deriv[j + 7] + X_deriv[j + 8] + X_deriv[j + 9] + X_deriv[j + 10] + X_deriv[j + 11]) / (23);

                    }
                    break;
                // Twenty-five centred points, j-12..j+12.
                case 12:
                    preoffset = preoffset + 12;
                    postoffset = postoffset + 12;
                    for (j = preoffset; j < (k - postoffset); j++)
                    {
                        X_smooth[j] = (X_deriv[j - 12] + X_deriv[j - 11] + X_deriv[j - 10] + X_deriv[j - 9] + X_deriv[j - 8] + X_deriv[j - 7] +
                                       X_deriv[j - 6] + X_deriv[j - 5] + X_deriv[j - 4] + X_deriv[j - 3] + X_deriv[j - 2] + X_deriv[j - 1] + X_deriv[j] +
                                       X_deriv[j + 1] + X_deriv[j + 2] + X_deriv[j + 3] + X_deriv[j + 4] + X_deriv[j + 5] + X_deriv[j + 6] +
                                       X_deriv[j + 7] + X_deriv[j + 8] + X_deriv[j + 9] + X_deriv[j + 10] + X_deriv[j + 11] + X_deriv[j + 12]) / (25);

                    }
                    break;
                case 13:
                    preoffset = preoffset + 13;
                    postoffset = postoffset + 13;
                    for (j = preoffset; j < (k - postoffset); j++)
                    {
                        X_smooth[j] = (X_deriv[j - 13] + X_deriv[j - 12] + X_deriv[j - 11] + X_deriv[j - 10] + X_deriv[j - 9] + X_deriv[j - 8] +
                                       X_deriv[j - 7] + X_deriv[j - 6] + X_deriv[j - 5] + X_deriv[j - 4] + X_deriv[j - 3] + X_deriv[j - 2] +
                                       X_deriv[j - 1] + X_deriv[j] + X_deriv[j + 1] + X_deriv[j + 2] + X_deriv[j + 3] + X_deriv[j + 4] +
                                       X_deriv[j + 5] + X_deriv[j + 6] + X_deriv[j + 7] + X_deriv[j + 8] + X_deriv[j + 9] + X_deriv[j + 10] +
                                       X_deriv[j + 11] + X_deriv[j + 12] + X_deriv[j + 13]) / (27);

                    }
                    break;
                // Twenty-nine centred points; fourteen more trimmed per end.
                case 14:
                    preoffset = preoffset + 14;
                    postoffset = postoffset + 14;
                    for (j = preoffset; j < (k - postoffset); j++)
                    {
                        X_smooth[j] = (X_deriv[j - 14] + X_deriv[j - 13] + X_deriv[j - 12] + X_deriv[j - 11] + X_deriv[j - 10] + X_deriv[j - 9] + X_deriv[j - 8] +
                                       X_deriv[j - 7] + X_deriv[j - 6] + X_deriv[j - 5] + X_deriv[j - 4] + X_deriv[j - 3] + X_deriv[j - 2] + X_deriv[j - 1] + X_deriv[j] +
                                       X_deriv[j + 1] + X_deriv[j + 2] + X_deriv[j + 3] + X_deriv[j + 4] + X_deriv[j + 5] + X_deriv[j + 6] +
                                       X_deriv[j + 7] + X_deriv[j + 8] + X_deriv[j + 9] + X_deriv[j + 10] +
                                       X_deriv[j + 11] + X_deriv[j + 12] + X_deriv[j + 13] + X_deriv[j + 14]) / (29);

                    }
                    break;
                case 15:
                    preoffset = preoffset + 15;
                    postoffset = postoffset + 15;
                    for (j = preoffset; j < (k - postoffset); j++)
                    {
                        X_smooth[j] = (X_deriv[j - 15] + X_deriv[j - 14] + X_deriv[j - 13] + X_deriv[j - 12] + X_deriv[j - 11] + X_deriv[j - 10] +
                                       X_deriv[j - 9] + X_deriv[j - 8] + X_deriv[j - 7] + X_deriv[j - 6] + X_deriv[j - 5] + X_deriv[j - 4] + X_deriv[j - 3] +
                                       X_deriv[j - 2] + X_deriv[j - 1] + X_deriv[j] + X_deriv[j + 1] + X_deriv[j + 2] + X_deriv[j + 3] + X_deriv[j + 4] +
                                       X_deriv[j + 5] + X_deriv[j + 6] + X_deriv[j + 7] + X_deriv[j + 8] + X_deriv[j + 9] + X_deriv[j + 10] +
                                       X_deriv[j + 11] + X_deriv[j + 12] + X_deriv[j + 13] + X_deriv[j + 14] + X_deriv[j + 15]) / (31);

                    }
                    break;
                // Thirty-three centred points, j-16..j+16.
                case 16:
                    preoffset = preoffset + 16;
                    postoffset = postoffset + 16;
                    for (j = preoffset; j < (k - postoffset); j++)
                    {
                        X_smooth[j] = (X_deriv[j - 16] + X_deriv[j - 15] + X_deriv[j - 14] + X_deriv[j - 13] + X_deriv[j - 12] + X_deriv[j - 11] +
                                       X_deriv[j - 10] + X_deriv[j - 9] + X_deriv[j - 8] + X_deriv[j - 7] + X_deriv[j - 6] + X_deriv[j - 5] +
                                       X_deriv[j - 4] + X_deriv[j - 3] + X_deriv[j - 2] + X_deriv[j - 1] + X_deriv[j] + X_deriv[j + 1] + X_deriv[j + 2] +
                                       X_deriv[j + 3] + X_deriv[j + 4] + X_deriv[j + 5] + X_deriv[j + 6] + X_deriv[j + 7] + X_deriv[j + 8] +
                                       X_deriv[j + 9] + X_deriv[j + 10] + X_deriv[j + 11] + X_deriv[j + 12] + X_deriv[j + 13] + X_deriv[j + 14] +
                                       X_deriv[j + 15] + X_deriv[j + 16]) / (33);

                    }
                    break;
                case 17:
                    preoffset = preoffset + 17;
                    postoffset = postoffset + 17;
                    for (j = preoffset; j < (k - postoffset); j++)
                    {
                        X_smooth[j] = (X_deriv[j - 17] + X_deriv[j - 16] + X_deriv[j - 15] + X_deriv[j - 14] + X_deriv[j - 13] + X_deriv[j - 12] +
                                       X_deriv[j - 11] + X_deriv[j - 10] + X_deriv[j - 9] + X_deriv[j - 8] + X_deriv[j - 7] + X_deriv[j - 6] +
                                       X_deriv[j - 5] + X_deriv[j - 4] + X_deriv[j - 3] + X_deriv[j - 2] + X_deriv[j - 1] + X_deriv[j] + X_deriv[j + 1] +
                                       X_deriv[j + 2] + X_deriv[j + 3] + X_deriv[j + 4] + X_deriv[j + 5] + X_deriv[j + 6] + X_deriv[j + 7] +
                                       X_deriv[j + 8] + X_deriv[j + 9] + X_deriv[j + 10] + X_deriv[j + 11] + X_deriv[j + 12] + X_deriv[j + 13] +
                                       X_deriv[j + 14] + X_deriv[j + 15] + X_deriv[j + 16] + X_deriv[j + 17]) / (35);

                    }
                    break;
                // Thirty-seven centred points, j-18..j+18.
                case 18:
                    preoffset = preoffset + 18;
                    postoffset = postoffset + 18;
                    for (j = preoffset; j < (k - postoffset); j++)
                    {
                        X_smooth[j] = (X_deriv[j - 18] + X_deriv[j - 17] + X_deriv[j - 16] + X_deriv[j - 15] + X_deriv[j - 14] + X_deriv[j - 13] +
                                       X_deriv[j - 12] + X_deriv[j - 11] + X_deriv[j - 10] + X_deriv[j - 9] + X_deriv[j - 8] +
                                       X_deriv[j - 7] + X_deriv[j - 6] + X_deriv[j - 5] + X_deriv[j - 4] + X_deriv[j - 3] + X_deriv[j - 2] +
                                       X_deriv[j - 1] + X_deriv[j] + X_deriv[j + 1] + X_deriv[j + 2] + X_deriv[j + 3] + X_deriv[j + 4] +
                                       X_deriv[j + 5] + X_deriv[j + 6] + X_deriv[j + 7] + X_deriv[j + 8] + X_deriv[j + 9] + X_deriv[j + 10] +
                                       X_deriv[j + 11] + X_deriv[j + 12] + X_deriv[j + 13] + X_deriv[j + 14] + X_deriv[j + 15] +
                                       X_deriv[j + 16] + X_deriv[j + 17] + X_deriv[j + 18]) / (37);

                    }
                    break;
                case 19:
                    preoffset = preoffset + 19;
                    postoffset = postoffset + 19;
                    for (j = preoffset; j < (k - postoffset); j++)
                    {
                        X_smooth[j] = (X_deriv[j - 19] + X_deriv[j - 18] + X_deriv[j - 17] + X_deriv[j - 16] + X_deriv[j - 15] + X_deriv[j - 14] +
                                       X_deriv[j - 13] + X_deriv[j - 12] + X_deriv[j - 11] + X_deriv[j - 10] + X_deriv[j - 9] + X_deriv[j - 8] +
                                       X_deriv[j - 7] + X_deriv[j - 6] + X_deriv[j - 5] + X_deriv[j - 4] + X_deriv[j - 3] + X_deriv[j - 2] +
                                       X_deriv[j - 1] + X_deriv[j] + X_deriv[j + 1] + X_deriv[j + 2] + X_deriv[j + 3] + X_deriv[j + 4] +
                                       X_deriv[j + 5] + X_deriv[j + 6] + X_deriv[j + 7] + X_deriv[j + 8] + X_deriv[j + 9] + X_deriv[j + 10] +
                                       X_deriv[j + 11] + X_deriv[j + 12] + X_deriv[j + 13] + X_deriv[j + 14] + X_deriv[j + 15] +
                                       X_deriv[j + 16] + X_deriv[j + 17] + X_deriv[j + 18] + X_deriv[j + 19]) / (39);

                    }
                    break;
                // The widest window, 41 points, trims 20 more samples per end. When wave is not
                // above preoffset + postoffset, the loop does not run and the result is all zeros.
                case 20:
                    preoffset = preoffset + 20;
                    postoffset = postoffset + 20;
                    for (j = preoffset; j < (k - postoffset); j++)
                    {
                        X_smooth[j] = (X_deriv[j - 20] + X_deriv[j - 19] + X_deriv[j - 18] + X_deriv[j - 17] + X_deriv[j - 16] + X_deriv[j - 15] +
                                       X_deriv[j - 14] + X_deriv[j - 13] + X_deriv[j - 12] + X_deriv[j - 11] + X_deriv[j - 10] + X_deriv[j - 9] +
                                       X_deriv[j - 8] + X_deriv[j - 7] + X_deriv[j - 6] + X_deriv[j - 5] + X_deriv[j - 4] + X_deriv[j - 3] +
                                       X_deriv[j - 2] + X_deriv[j - 1] + X_deriv[j] + X_deriv[j + 1] + X_deriv[j + 2] + X_deriv[j + 3] +
                                       X_deriv[j + 4] + X_deriv[j + 5] + X_deriv[j + 6] + X_deriv[j + 7] + X_deriv[j + 8] + X_deriv[j + 9] +
                                       X_deriv[j + 10] + X_deriv[j + 11] + X_deriv[j + 12] + X_deriv[j + 13] + X_deriv[j + 14] +
                                       X_deriv[j + 15] + X_deriv[j + 16] + X_deriv[j + 17] + X_deriv[j + 18] +
                                       X_deriv[j + 19] + X_deriv[j + 20]) / (41);

                    }
                    break;
            }
            // Slots below preoffset and from wave - postoffset onward are 0; the counters keep
            // those values for the caller.
            return X_smooth;
        }

        /// <summary>
        /// Returns the smaller of two ints; SGcoeff uses it to keep the moment-matrix fill inside
        /// the (m+1)-square block.
        /// </summary>
        private int IMin(int ia, int ib)
        {
            if (ia > ib)
                return ib;
            else
                return ia;
        }

        /// <summary>
        /// Savitzky-Golay filter over the first wave samples: m2 points on the left, o on the
        /// right, polynomial order p, derivative order n. The SGcoeff coefficients are applied as a
        /// direct weighted sum at every sample whose full window fits. The first m2 and last o
        /// outputs stay 0, and preoffset and postoffset are set to those counts on return. If
        /// SGcoeff rejects the parameters, it returns zeros and so does this. Example m2 = o = 2, p
        /// = 2, n = 0: output j is (-3X[j-2] + 12X[j-1] + 17X[j] + 12X[j+1] - 3X[j+2]) / 35.
        /// </summary>
        public float[] SG(float[] X, int n, int m2, int o, int p, int wave)
        {
            float[] smoothed = new float[wave];

            // coeff holds m2 + o + 1 weights in wrap-around slot order, slot 0 being the centre
            // sample.
            float[] coeff = SGcoeff(n, m2, o, p);

            int[] filterlist = new int[m2 + o + 1];
            int nL = m2;
            int nR = o;
            int nPoly = p;

            preoffset = 0;
            postoffset = 0;

            // filterlist maps a coefficient slot to a sample offset: slot 0 -> 0, slots 1..nL ->
            // -1, -2, ..., -nL, then slots nL+1..nL+nR -> +nR, ..., +1. Example with nL = 2, nR =
            // 1: {0, -1, -2, 1}. This must match the slot order SGcoeff writes, or the taps get
            // reversed.
            filterlist[0] = 0;
            // i starts at 3 and grows by 2 while j grows by 1, so j - i + 1 equals -j on every
            // pass: j = 1, 2, 3 gives -1, -2, -3.
            int i = 3;
            for (int j = 1; j < nL + 1; j++)
            {
                filterlist[j] = j - i + 1;
                i = i + 2;
            }
            // Restarting i at 2 + nL - nR makes the first right slot nL + 1 map to +nR, with each
            // later slot mapping one lower, down to +1.
            i = 2 + nL - nR;
            for (int j = nL + 1; j < nL + nR + 1; j++)
            {
                filterlist[j] = j - i + 1;
                i = i + 2;
            }
            string a;
            a = "\n Number of left points .......: " + nL.ToString() + "\n";
            a = a + " Number of right points ......: " + nR.ToString() + "\n";
            a = a + " Order of smoothing polynomial: " + nPoly.ToString() + "\n\n";
            a = a + " Savitzky-Golay Filter Coefficients:\n";
            for (int j = 0; j < nL + nR + 1; j++)
                a = a + "\t " + coeff[j].ToString() + "\t" + filterlist[j].ToString() + "\n";

            // j starts at nL and stops before wave - nR, so every read X[j + offset] stays inside
            // 0..wave-1; wave must exceed nL + nR for any output at all.
            for (int j = nL; j < wave - nR; j++)
            {
                smoothed[j] = 0;
                for (i = 0; i < nL + nR + 1; i++)
                    smoothed[j] += coeff[i] * X[j + filterlist[i]];
            }
            // Set only after filtering, to the counts of leading and trailing samples left at 0.
            preoffset = m2;
            postoffset = o;
            return smoothed;
        }

        /// <summary>
        /// Computes Savitzky-Golay weights. Locals take roles that differ from their names: nL
        /// holds the total width, nR the left count m2, ord the right count o, m_deriv the
        /// derivative order n, and m the polynomial order p. It builds least-squares normal
        /// equations for a polynomial over offsets -m2..+o, solves for the column of their inverse
        /// that picks the requested derivative term, and evaluates that polynomial at each offset.
        /// Invalid parameters return an all-zero array of width m2 + o + 1.
        /// </summary>
        private float[] SGcoeff(int n, int m2, int o, int p)
        {
            // MaxWidth = m2 + o caps the polynomial order; the work arrays have MaxWidth + 2 slots
            // because the solver indexes from 1.
            int Width = m2 + o + 1;
            int MaxWidth = m2 + o;
            int ii, m;
            int[] indx = new int[MaxWidth + 2];
            float d, fac;
            float[][] aa = new float[MaxWidth + 2][];
            for (int c = 0; c < MaxWidth + 2; c++)
            {
                aa[c] = new float[MaxWidth + 2];
            }
            float[] coeff = new float[MaxWidth + 2];
            float[] sgcoeff = new float[Width];
            int nL, nR, ord, m_deriv;
            int j, ipj, imj, k, kk;
            nL = m2 + o + 1;
            nR = m2;
            ord = o;
            m_deriv = n;
            m = p;

            // Rejects negative counts, a derivative order above the polynomial order, and a
            // polynomial order above m2 + o. Example m2 = o = 1, p = 3: m = 3 exceeds MaxWidth =
            // 2, so the zero array is returned.
            if (nL < nR + ord + 1 || nR < 0 || ord < 0 || m_deriv > m || m > MaxWidth || nR + ord < m)
            {
                return sgcoeff;
            }

            /* Initialise Matrices */

            for (j = 1; j <= MaxWidth + 1; j++)
            {
                // Clears the 1-based region that the LU routines read and write.
                for (k = 1; k <= MaxWidth + 1; k++) aa[j][k] = 0.0f;
                coeff[j] = 0.0f;
                indx[j] = 0;
            }


            for (ipj = 0; ipj <= (2 * m); ++ipj)
            {	//Set up the normal equations of the desired least-squares fit

                // d becomes the sum of offset^ipj over the window. The centre contributes only to
                // ipj = 0 (0^0 = 1); right offsets 1..ord and left offsets -1..-nR add their
                // powers. Example m2 = o = 2: ipj = 0..4 give 5, 0, 10, 0, 34.
                d = 0.0f;
                if (ipj == 0) d = 1.0f;
                for (k = 1; k <= ord; k++) d = d + (float)Math.Pow(k, ipj);
                for (k = 1; k <= nR; k++) d = d + (float)Math.Pow(-k, ipj);

                // Every entry whose 1-based row and column sum to ipj + 2 gets d, forming a Hankel
                // matrix of moments; imj keeps both indices within 1..m+1. For the example with m
                // = 2 the matrix is [[5,0,10],[0,10,0],[10,0,34]].
                imj = IMin(ipj, 2 * m - ipj);
                for (ii = -imj; ii <= imj; ii = ii + 2)
                    aa[1 + (ipj + ii) / 2][1 + (ipj - ii) / 2] = d;
            }

            // Factors the (m+1)-square block in place; aa then holds the L and U factors and indx
            // the row swaps, and LUBKSB needs both unchanged.
            LUDCMP(aa, m + 1, MaxWidth + 1, indx); //Solve the set of N linear equations A*X = B.

            // The right-hand side is the unit vector at m_deriv + 1, so the solve yields the
            // column of the inverse normal matrix for that derivative term. Example above with
            // m_deriv = 0: coeff[1..3] = 17/35, 0, -1/7.
            for (j = 1; j <= m + 1; j++) coeff[j] = 0.0f;
            coeff[m_deriv + 1] = 1.0f;
            coeff = LUBKSB(aa, m + 1, MaxWidth + 1, indx, coeff);

            // Zero-fills every slot before the loop below writes each one.
            for (ii = 1; ii <= nL; ii++) sgcoeff[ii - 1] = 0.0f;

            for (ii = -nR; ii <= ord; ii++)
            {							// Get summed powers of coeff times ii
                // Evaluates the polynomial coeff[1] + coeff[2]*ii + ... + coeff[m+1]*ii^m, with
                // fac building each power in turn. Example: ii = ±1 gives 17/35 - 5/35 = 12/35,
                // and ii = ±2 gives 17/35 - 20/35 = -3/35.
                d = coeff[1];
                fac = 1.0f;
                for (k = 1; k <= m; k++)
                {
                    fac *= ii;
                    d += coeff[k + 1] * fac;
                }
                // Maps offset ii to a slot: 0 to slot 0, -1..-nR to slots 1..nR, and +ord..+1 to
                // slots nR+1..nL-1, matching SG's filterlist. Adding nL before the % keeps the
                // operand positive, since C# % keeps the dividend's sign. Example width 5: ii = -2
                // gives 7 % 5 + 1 = 3, slot 2; ii = +1 gives 4 % 5 + 1 = 5, slot 4.
                j = (nL - ii) % nL + 1;
                sgcoeff[j - 1] = d;	// Store in SavGol array
            }
            return sgcoeff;
        }


        /// <summary>
        /// Crout LU decomposition with scaled partial pivoting on rows and columns 1..N of A, done
        /// in place. Below the diagonal it stores L with an implied unit diagonal; on and above it
        /// stores U. INDX[J] records which row was swapped into position J. It returns 1 early if
        /// any row's largest magnitude is under 1e-12, otherwise 0. N must stay below 100 because
        /// VV has 100 slots used from index 1.
        /// </summary>
        private int LUDCMP(float[][] A, int N, int np, int[] INDX)
        {
            int NMAX = 100;
            float AAMAX, SUM, DUM, TINY;
            float[] VV = new float[NMAX];
            int I, J, K, IMAX;
            IMAX = 0;

            // Threshold for both the singular-row test and the zero-pivot replacement.
            TINY = (float)1e-12;

            // VV[I] stores 1 / (largest |entry| of row I), so pivot candidates are compared
            // relative to their own row's scale.
            for (I = 1; I <= N; I++)
            {
                AAMAX = 0.0f;
                for (J = 1; J <= N; J++) if (Math.Abs(A[I][J]) > AAMAX) AAMAX = (float)Math.Abs(A[I][J]);
                if (AAMAX < TINY)
                {
                    return 1;
                }
                VV[I] = 1.0f / AAMAX;
            }

            // Each column first gets its U entries above the diagonal, which use only columns
            // already finished.
            for (J = 1; J <= N; J++)
            {
                for (I = 1; I < J; I++)
                {
                    SUM = A[I][J];
                    for (K = 1; K < I; K++) SUM -= A[I][K] * A[K][J];
                    A[I][J] = SUM;
                }
                AAMAX = 0.0f;
                // Then the entries on and below the diagonal are reduced, and the one with the
                // largest scaled magnitude is chosen as pivot; because of >=, the last of equal
                // candidates wins.
                for (I = J; I <= N; I++)
                {
                    SUM = A[I][J];
                    for (K = 1; K < J; K++)
                        SUM -= A[I][K] * A[K][J];
                    A[I][J] = SUM;
                    DUM = VV[I] * (float)Math.Abs(SUM);
                    if (DUM >= AAMAX)
                    {
                        IMAX = I;
                        AAMAX = DUM;
                    }
                }
                // Swaps the whole rows and moves the scale factor with them; VV[J] is not restored
                // because row J is never a candidate again.
                if (J != IMAX)
                {
                    for (K = 1; K <= N; K++)
                    {
                        DUM = A[IMAX][K];
                        A[IMAX][K] = A[J][K];
                        A[J][K] = DUM;
                    }
                    VV[IMAX] = VV[J];
                }
                INDX[J] = IMAX;
                // A zero pivot becomes 1e-12 so the divisions here and in LUBKSB stay finite.
                if ((float)Math.Abs(A[J][J]) < TINY) A[J][J] = TINY;
                // Divides the entries below the pivot by it to form the L column; the last column
                // has nothing below it.
                if (J != N)
                {
                    DUM = 1.0f / (A[J][J]);
                    for (I = J + 1; I <= N; I++)
                        A[I][J] *= DUM;
                }
            }
            return 0;
        }

        /// <summary>
        /// Solves A x = B using the factors and INDX from LUDCMP, overwriting B and returning that
        /// same array. The forward pass applies the row swaps in INDX order and subtracts L terms.
        /// II marks the first nonzero entry of the permuted B, so earlier zero entries are skipped
        /// in the sums; with the unit-vector right-hand side from SGcoeff, the rows before the 1
        /// cost nothing.
        /// </summary>
        private float[] LUBKSB(float[][] A, int N, int np, int[] INDX, float[] B)
        {
            float SUM;
            int i, II = 0, ip, j;

            for (i = 1; i <= N; i++)
            {
                ip = INDX[i];
                SUM = B[ip];
                B[ip] = B[i];
                if (II != 0)
                {
                    for (j = II; j <= i - 1; j++)
                        SUM -= A[i][j] * B[j];

                }
                else if (SUM != 0.0)
                    II = i;

                B[i] = SUM;
            }
            // Back substitution through U, from the last row up; each row uses the solution values
            // already found below it.
            for (i = N; i >= 1; i--)
            {
                SUM = B[i];
                if (i < N)
                {
                    for (j = i + 1; j <= N; j++)
                        SUM -= A[i][j] * B[j];

                }
                B[i] = SUM / A[i][i];
            }
            return B;
        }
        /// <summary>
        /// Resamples a spectrum from a uniform grid (start ssw, step swi, wave points) onto another
        /// (start sw, step wi, nw points) by natural cubic spline, and moves the index dcj from the
        /// old grid to the new one. STDans returns the new values in specta and the moved index in
        /// dcj. Target points outside the source range come back as 0. wave must be at least 2;
        /// otherwise the array overload returns null and indexing it throws.
        /// </summary>
        public STDans SpLine(float[] specta, float ssw, float swi, int wave, float sw, float wi, int nw, int dcj)
        {

            STDans STDans = new STDans();                          
            float[] ycoords = new float[wave];
            float[] xcoords = new float[wave];
            float[] result = new float[nw];
            for (int k = 0; k < wave; k++)
            {
                xcoords[k] = ssw + k * swi;
                ycoords[k] = specta[k];
            }
            for (int k = 0; k < nw; k++)
                result[k] = sw + k * wi;

            // The array overload reads only result's first value, last value and length and
            // rebuilds an evenly spaced grid, which matches this one. With nw = 1 the step is 0/0
            // = NaN, so no interval matches and the single output is 0.
            result = SpLine(xcoords, ycoords, result);
            specta = new float[nw];
            for (int k = 0; k < nw; k++)
                specta[k] = result[k];
            // If the index's position lies before the new grid starts, dcj becomes 0. Otherwise
            // the first target point within 0.01 of it takes its place, and if none is that close,
            // dcj keeps its old value. Example ssw = 400, swi = 2, dcj = 10 (x = 420), sw = 410,
            // wi = 0.5: k = 20 matches, so dcj becomes 20.
            if ((dcj * swi + ssw) < sw)
                dcj = 0;
            else
            {
                for (int k = 0; k < nw; k++)
                {
                    if (Math.Abs(dcj * swi + ssw - (sw + k * wi)) < 0.01)
                    {
                        dcj = k;
                        break;
                    }
                }
            }            

            STDans.specta = specta;
            STDans.dcj = dcj;
            return STDans;
        }

        /// <summary>
        /// Evaluates the natural cubic spline through (xCoords, yCoords) at z. xCoords must be
        /// strictly increasing because the h values are divisors. Intervals are open on the left,
        /// so z equal to the first knot or outside the range gives 0, and fewer than 2 points also
        /// gives 0. Example knots (0,0), (1,1), (2,0): the middle second derivative solves to -3
        /// and z = 0.5 gives 0.6875.
        /// </summary>
        public float SpLine(float[] xCoords, float[] yCoords, float z)
        {
            int n = yCoords.Length;
            if (n > 1)
            {
                // Third order spline calculations

                // local variable declarations
                float[] b = new float[n];
                float x3;
                float x4;
                float[] h = new float[n];
                float spline;

                int i;  // general counter variable
                int k;

                // h[0] stays 0 and is never read; h[i] is the width of the interval ending at knot
                // i.
                for (i = 1; i < (n); i++) // calculate h values h(x) = x(i) - x(i-1)
                {
                    h[i] = xCoords[i] - xCoords[i - 1];
                }


                // With exactly 2 points there are no interior unknowns, so b stays all zero and
                // the formula below reduces to linear interpolation.
                if (n > 2)
                {
                    float[] a = new float[n - 1];
                    float[] c = new float[n - 1];
                    float[] d = new float[n - 1];
                    // Row i of the natural-spline system is h_i/6 M[i-1] + (h_i + h_{i+1})/3 M[i]
                    // + h_{i+1}/6 M[i+1] = slope change at knot i. The end values M[0] and M[n-1]
                    // stay 0 because b[0] and b[n-1] are never written. Example: c[1] = 2/3 and
                    // b[1] = -1 - 1 = -2, so M[1] = -3.
                    for (i = 1; i < (n - 1); i++) //second order diff eqns
                    {
                        c[i] = (h[i] + h[i + 1]) / 3.0f;
                        d[i] = h[i + 1] / 6.0f;
                        a[i] = h[i] / 6.0f;
                        b[i] = (yCoords[i + 1] - yCoords[i]) / h[i + 1] - (yCoords[i] - yCoords[i - 1]) / h[i];
                    }

                    // Solve tridiagonal system
                    solveTridiag(a, c, d, ref b, n - 2);

                }

                // local variables for spline calc
                spline = 0;


                //Locate the nearest X point
                for (k = 1; k < n; k++)
                {
                    // Linear scan for the interval holding z; the first match returns at once.
                    if ((z > xCoords[k - 1]) && (z <= xCoords[k])) //Hunt Command
                    {
                        x3 = z - xCoords[k - 1];
                        x4 = xCoords[k] - z;


                        // This equals (M[k-1] x4^3 + M[k] x3^3)/(6h) + (y[k-1]/h - M[k-1]h/6) x4 +
                        // (y[k]/h - M[k]h/6) x3, factored using x3 + x4 = h. Example M = 0, -3, x3
                        // = x4 = 0.5, h = 1: (0 + (0.5*1.5*0.5 + 1)*0.5) / 1 = 0.6875.
                        spline = (((-b[k - 1] / 6.0f) * (x4 + h[k]) * x3 + yCoords[k - 1]) * x4 +
                                       (-b[k] / 6.0f * (x3 + h[k]) * x4 + yCoords[k]) * x3) / h[k];
                        return spline;
                    }
                }
                return spline;
            }
            else return 0;

        }
        /// <summary>
        /// Treats spect as an evenly spaced target grid described only by its first value, last
        /// value and length; spect needs at least one element.
        /// </summary>
        public float[] SpLine(float[] xCoords, float[] yCoords, float[] spect)
        {

            return SpLine(xCoords, yCoords, spect[0], spect[spect.Length - 1], spect.Length);
        }

        /// <summary>
        /// Samples the natural cubic spline at tnw evenly spaced points from tsw to tew inclusive.
        /// Intervals are closed at both ends, so a point on an inner knot matches twice, and the
        /// later interval's value, equal in exact arithmetic, is kept. Points outside the knot
        /// range stay 0; fewer than 2 knots returns null.
        /// </summary>
        public float[] SpLine(float[] xCoords, float[] yCoords, float tsw, float tew, int tnw)
        {
            int n = yCoords.Length;
            if (n > 1)
            {
                // Third order spline calculations

                // local variable declarations
                float[] b = new float[n];
                float x1, x3, x4;
                float[] h = new float[n];
                float[] spline;
                float splineHold;

                int i;  // general counter variable
                int j;  // for z assignment
                int k;

                for (i = 1; i < (n); i++) // calculate h values h(x) = x(i) - x(i-1)
                    h[i] = xCoords[i] - xCoords[i - 1];

                if (n > 2)
                {
                    float[] a = new float[n - 1];
                    float[] c = new float[n - 1];
                    float[] d = new float[n - 1];
                    for (i = 1; i < (n - 1); i++)
                    {
                        c[i] = (h[i] + h[i + 1]) / 3.0f;
                        d[i] = h[i + 1] / 6.0f;
                        a[i] = h[i] / 6.0f;
                        b[i] = (yCoords[i + 1] - yCoords[i]) / h[i + 1] - (yCoords[i] - yCoords[i - 1]) / h[i];
                    }

                    // Solve tridiagonal system
                    solveTridiag(a, c, d, ref b, n - 2);

                }

                // local variables for spline calc
                spline = new float[tnw];
                splineHold = 0;

                for (j = 0; j < tnw; j++)
                {
                    // The step (tew - tsw)/(tnw - 1) makes j = tnw - 1 land on tew. Example tsw =
                    // 400, tew = 410, tnw = 6: 400, 402, ..., 410. tnw = 1 makes x1 NaN, so that
                    // point stays 0.
                    x1 = tsw + j * ((tew - tsw) / (tnw - 1));
                    splineHold = 0;

                    //Locate the nearest X point
                    for (k = 1; k < n; k++)
                    {
                        // The scan does not stop at a match, so the last interval containing x1
                        // sets the value.
                        if ((x1 >= xCoords[k - 1]) && (x1 <= xCoords[k])) //Hunt Command
                        {
                            x3 = x1 - xCoords[k - 1];
                            x4 = xCoords[k] - x1;


                            splineHold = (((-b[k - 1] / 6.0f) * (x4 + h[k]) * x3 + yCoords[k - 1]) * x4 +
                                           (-b[k] / 6.0f * (x3 + h[k]) * x4 + yCoords[k]) * x3) / h[k];

                            spline[j] = splineHold;
                        }
                    }
                }
                return spline;
            }
            else return null;
        }

        /// <summary>
        /// Returns the x of the peak of the resampled spline. maxspe is the index of the highest
        /// point; on a tie the first one wins. With fewer than 2 points the result is 0.
        /// </summary>
        public float SpLinePeakPos(float[] xCoords, float[] yCoords, float tsw, float tew, int tnw)
        {
            int n = yCoords.Length;
            if (n > 1)
            {
                // Third order spline calculations

                // local variable declarations
                float[] b = new float[n];
                float x1, x3, x4;
                float[] h = new float[n];
                float[] spline;
                float[] splinexaxis;
                float splineHold;
                int maxspe;

                int i;  // general counter variable
                int j;  // for z assignment
                int k;

                for (i = 1; i < (n); i++) // calculate h values h(x) = x(i) - x(i-1)
                    h[i] = xCoords[i] - xCoords[i - 1];

                // Sets up the second derivatives in the same way as the SpLine overloads, with the
                // same 2-point and 3-or-more-point cases.
                if (n > 2)
                {
                    float[] a = new float[n - 1];
                    float[] c = new float[n - 1];
                    float[] d = new float[n - 1];
                    for (i = 1; i < (n - 1); i++)
                    {
                        c[i] = (h[i] + h[i + 1]) / 3.0f;
                        d[i] = h[i + 1] / 6.0f;
                        a[i] = h[i] / 6.0f;
                        b[i] = (yCoords[i + 1] - yCoords[i]) / h[i + 1] - (yCoords[i] - yCoords[i - 1]) / h[i];
                    }

                    // Solve tridiagonal system
                    solveTridiag(a, c, d, ref b, n - 2);

                }

                // local variables for spline calc
                spline = new float[tnw];
                splinexaxis = new float[tnw];
                splineHold = 0;

                for (j = 0; j < tnw; j++)
                {
                    x1 = tsw + j * ((tew - tsw) / (tnw - 1));
                    // Stores each grid position so the winning index can be turned back into an x
                    // value.
                    splinexaxis[j] = x1;
                    splineHold = 0;

                    //Locate the nearest X point
                    for (k = 1; k < n; k++)
                    {
                        if ((x1 >= xCoords[k - 1]) && (x1 <= xCoords[k])) //Hunt Command
                        {
                            x3 = x1 - xCoords[k - 1];
                            x4 = xCoords[k] - x1;


                            splineHold = (((-b[k - 1] / 6.0f) * (x4 + h[k]) * x3 + yCoords[k - 1]) * x4 +
                                           (-b[k] / 6.0f * (x3 + h[k]) * x4 + yCoords[k]) * x3) / h[k];

                            spline[j] = splineHold;
                        }
                    }
                }
                // Points outside the knot range hold 0 and take part in the comparison, so if the
                // grid extends past the knots and every in-range value is negative, the reported
                // peak lies outside. The answer is always a grid point, with resolution (tew -
                // tsw)/(tnw - 1); tnw must be at least 1.
                maxspe = 0;
                for (int j1 = 1; j1 < tnw; j1++)
                {
                    if (spline[j1] > spline[maxspe])
                        maxspe = j1;
                }
                return splinexaxis[maxspe];
            }
            else return 0;


        }
        /// <summary>
        /// Thomas elimination for an n-unknown tridiagonal system in 1-based slots 1..n: sub below
        /// the diagonal, diag on it, sup above it. sub and diag are overwritten with elimination
        /// factors, and b with the solution. No pivoting is done; the spline systems are strictly
        /// diagonally dominant, since (h_i + h_{i+1})/3 exceeds h_i/6 + h_{i+1}/6 for positive h,
        /// which keeps every divisor nonzero. For n = 1 the loop is skipped and the result is
        /// b[1]/diag[1].
        /// </summary>
        private static void solveTridiag(float[] sub, float[] diag, float[] sup, ref float[] b, int n)
        {
            int i;

            // Forward elimination removes each sub-diagonal entry using the row above, updating
            // that row's diagonal and right-hand side.
            for (i = 2; i <= n; i++)
            {
                sub[i] = sub[i] / diag[i - 1];
                diag[i] = diag[i] - sub[i] * sup[i - 1];
                b[i] = b[i] - sub[i] * b[i - 1];
            }

            b[n] = b[n] / diag[n];

            // Back substitution from the last unknown upward.
            for (i = n - 1; i >= 1; i--)
            {
                b[i] = (b[i] - sup[i] * b[i + 1]) / diag[i];
            }
        }

        /// <summary>
        /// calculates correlation coefficient for 2 matrices
        /// </summary>
        /// <param name="matrix1">sample matrix that correlates to matrix 2</param>
        /// <param name="matrix2">sample matrix 2 that correlates to matrix 1</param>
        /// <returns>cc</returns>
        public float Correlation(double[] matrix1, float[] matrix2)
        {
            // Copies matrix1 into float so both series are summed in single precision; a length
            // mismatch is detected only after both copies and throws ArgumentException.
            float[] values1 = new float[matrix1.GetLength(0)];
            float[] values2 = new float[matrix2.GetLength(0)];

            for (int i = 0; i < matrix1.GetLength(0); i++)
            {
                values1[i] = (float)matrix1[i];
            }

            for (int i = 0; i < matrix2.GetLength(0); i++)
            {
                values2[i] = matrix2[i];
            }

            if (values1.Length != values2.Length)
                throw new ArgumentException("values must be the same length");

            float sum1 = 0f;
            float sumSqr1 = 0f;
            float sum2 = 0f;
            float sumSqr2 = 0f;
            float sumProd = 0f;

            // A single pass gathers sums, sums of squares and the cross-product sum.
            for (int i = 0; i < values1.Length; i++)
            {
                float x1 = values1[i];
                float y1 = values2[i];
                sum1 += x1;
                sumSqr1 += x1 * x1;
                sum2 += y1;
                sumSqr2 += y1 * y1;
                sumProd += x1 * y1;
            }

            // Population standard deviations, sqrt(mean of squares - square of mean), and the
            // covariance in the same form, so the count cancels and the result is Pearson's r,
            // within float rounding of -1..1. Example [1,2,3] against [2,4,6]: std1 ≈ 0.8165, std2
            // ≈ 1.633, cov ≈ 1.333, r = 1.
            float std1 = (float)Math.Sqrt(sumSqr1 / values1.Length - sum1 * sum1 / values1.Length / values1.Length);
            float std2 = (float)Math.Sqrt(sumSqr2 / values1.Length - sum2 * sum2 / values1.Length / values1.Length);
            float cov = sumProd / values1.Length - sum1 * sum2 / values1.Length / values1.Length;

            // A constant series gives a standard deviation of 0 and the result becomes NaN or
            // infinity; empty inputs give NaN.
            return cov / std1 / std2;
        }


    }
    #endregion
}

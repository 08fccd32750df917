/*
 * Runs one array of wave samples through two stages and writes the result back into the array the
 * caller passed in. NRableit first applies a moving average picked by o, storing it in X. It then
 * applies a finite difference of order n with step m to X, storing it in X2, and copies X2 over X1
 * as floats. The fields preoffset and postoffset are reset on entry and raised by each stage that
 * trims edges. After each stage the computed values lie in [ppreoffset + preoffset, wave -
 * ppostoffset - postoffset), and every other index holds zero; ppreoffset and ppostoffset are only
 * read.
 */
using System;
using System.Data.SQLite;
using System.Runtime.CompilerServices;
using System.Windows;
using Accord.Math;
using Accord.Statistics.Analysis;
using Accord.Statistics.Kernels;
using GarteTix;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.LinearAlgebra.Double.Solvers;
using Microsoft.Win32;
using OxyPlot;

namespace GarteTix
{
    public partial class PredictionNew
    {
        #region dond
        /// <summary>
        /// Performs the normalization on the raw data by allowing the operator to
        /// specify different pre-processing methods such as first derivative, second
        /// derivative or perform specific smoothing methods.
        /// </summary>
        public float[] NRableit(float[] X1, Int32 n, Int32 m, Int32 o, Int32 wave)
        {
            // i is the single loop index reused by all three loops; a is read only by case 200.
            Int32 i, a;
            double[] Xd = new double[wave];
            // X receives the smoothed samples; every index the chosen smoothing case does not
            // reach keeps the 0.0 a new double array starts with, which is why trimmed edges come
            // back as zero.
            double[] X = new double[wave];

            // Both offset fields are reset on every call, so nothing left from an earlier call
            // carries over. From here on each stage adds the number of samples it cannot compute
            // at the start (preoffset) and at the end (postoffset).
            preoffset = 0; postoffset = 0;
            // Both fields were just set to 0, so a is always 0 here, and case 200 copies that 0
            // into preoffset.
            a = preoffset + postoffset;

            // o selects the smoothing window: 0 copies the samples, a code k from 1 to 40 gives a
            // centred mean of 2k + 1 samples, and a multiple of 200 up to 1400 gives an even
            // window of 2j samples where j = o / 200. Any other value matches no case and leaves X
            // all zeros, so the whole result becomes zeros.
            switch (o)
            {
                #region SmoothX
                // Code 0 copies the samples unchanged and leaves both offsets at 0, so only
                // ppreoffset and ppostoffset limit the range.
                case 0://none
                    // The float samples widen to double here; indices below ppreoffset and from
                    // wave - ppostoffset on stay 0.
                    for (i = ppreoffset; i < (wave - ppostoffset); i++) X[i] = X1[i];
                    break;
                // Two-point mean of sample i and the one after it, so nothing is lost at the start
                // and one sample is lost at the end. Example: X1[i] = 2 and X1[i + 1] = 4 give
                // X[i] = 3.
                case 200:
                    preoffset = a; postoffset++;
                    // With wave = 10 and ppreoffset = ppostoffset = 0, postoffset is 1, so i runs
                    // 0 to 8 and the last read is X1[9], the final sample.
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                    X[i] = (X1[i] + X1[i + 1]) / 2;
                    break;
                // Three-point centred mean, so one sample is lost at each end. Example: 1, 4 and 7
                // around i give X[i] = 4.
                case 1:
                    // Each offset grows by the half-width of the window, which keeps the loop
                    // below from reading before ppreoffset or at or beyond wave - ppostoffset.
                    preoffset++; postoffset++;
                    // Here i - 1 is at least ppreoffset and i + 1 at most wave - ppostoffset - 1.
                    // Because X1 is float, the sum and the division by the integer 3 happen in
                    // float, and the result is widened to double only when stored.
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                    X[i] = (X1[i - 1] + X1[i] + X1[i + 1]) / 3;
                    break;
                // Four-point window from i - 1 to i + 2, one sample before the centre and two
                // after, so preoffset grows by 1 and postoffset by 2. Its centre lies half a
                // sample above i, unlike the odd windows whose centre is i itself.
                case 400:
                    preoffset++; postoffset = postoffset + 2;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                    X[i] = (X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2]) / 4;
                    break;
                // Five-point centred mean; both offsets become 2. With wave = 10 and no outer
                // offsets, X[2] to X[7] are set while X[0], X[1], X[8] and X[9] stay 0.
                case 2:
                    preoffset = preoffset + 2; postoffset = postoffset + 2;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2]) / 5;
                    break;
                // Six-point window from i - 2 to i + 3, following the even pattern: with j = o /
                // 200 = 3 there are j samples after the centre, j - 1 before it, and a divisor of
                // 2j = 6.
                case 600:
                    preoffset = preoffset + 2; postoffset = postoffset + 3;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3]) / 6;
                    break;
                // Seven-point centred mean with half-width 3 on each side.
                case 3:
                    preoffset = preoffset + 3; postoffset = postoffset + 3;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3]) / 7;
                    break;
                // Eight-point window from i - 3 to i + 4, so preoffset grows by 3 and postoffset
                // by 4.
                case 800:
                    preoffset = preoffset + 3; postoffset = postoffset + 4;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4]) / 8;
                    break;
                // From here each code k up to 40 follows one pattern: both offsets grow by k, and
                // X[i] is the plain mean of the 2k + 1 samples from X1[i - k] to X1[i + k].
                case 4:
                    preoffset = preoffset + 4; postoffset = postoffset + 4;
                    // The loop runs only when wave - ppostoffset - k exceeds ppreoffset + k; a
                    // shorter array gets no writes and X stays all zeros. Reads stay inside X1 as
                    // long as ppreoffset and ppostoffset are not negative and X1 holds at least
                    // wave samples.
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4]) / 9;
                    break;
                // Ten-point window from i - 4 to i + 5, dividing the sum by 10.
                case 1000:
                    preoffset = preoffset + 4; postoffset = postoffset + 5;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5]) / 10;
                    break;
                // Eleven-point mean. With wave = 50, ppreoffset = 2 and ppostoffset = 3, the loop
                // runs i = 7 to 41.
                case 5:
                    preoffset = preoffset + 5; postoffset = postoffset + 5;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 5] + X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5]) / 11;
                    break;
                // Twelve-point window from i - 5 to i + 6, the mean of 12 samples.
                case 1200:
                    preoffset = preoffset + 5; postoffset = postoffset + 6;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 5] + X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5] + X1[i + 6]) / 12;
                    break;
                case 6:
                    preoffset = preoffset + 6; postoffset = postoffset + 6;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 6] + X1[i - 5] + X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5] + X1[i + 6]) / 13;
                    break;
                // Fourteen-point window from i - 6 to i + 7; 1400 is the largest even-window code
                // in this switch.
                case 1400:
                    preoffset = preoffset + 6; postoffset = postoffset + 7;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 6] + X1[i - 5] + X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5] + X1[i + 6] + X1[i + 7]) / 14;
                    break;
                // Fifteen-point centred mean with seven samples on each side.
                case 7:
                    preoffset = preoffset + 7; postoffset = postoffset + 7;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 7] + X1[i - 6] + X1[i - 5] + X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5] + X1[i + 6] + X1[i + 7]) / 15;
                    break;
                // Seventeen-point mean: 8 samples on each side plus the centre, divided by 17.
                case 8:
                    preoffset = preoffset + 8; postoffset = postoffset + 8;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 8] + X1[i - 7] + X1[i - 6] + X1[i - 5] + X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5] + X1[i + 6] + X1[i + 7] + X1[i + 8]) / 17;
                    break;
                case 9:
                    preoffset = preoffset + 9; postoffset = postoffset + 9;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 9] + X1[i - 8] + X1[i - 7] + X1[i - 6] + X1[i - 5] + X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5] + X1[i + 6] + X1[i + 7] + X1[i + 8] + X1[i + 9]) / 19;
                    break;
                // With wave = 100 and no outer offsets, this 21-point mean sets X[10] to X[89] and
                // leaves 10 zeros at each end.
                case 10:
                    preoffset = preoffset + 10; postoffset = postoffset + 10;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 10] + X1[i - 9] + X1[i - 8] + X1[i - 7] + X1[i - 6] + X1[i - 5] + X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5] + X1[i + 6] + X1[i + 7] + X1[i + 8] + X1[i + 9] + X1[i + 10]) / 21;
                    break;
                case 11:
                    preoffset = preoffset + 11; postoffset = postoffset + 11;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 11] + X1[i - 10] + X1[i - 9] + X1[i - 8] + X1[i - 7] + X1[i - 6] + X1[i - 5] + X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5] + X1[i + 6] + X1[i + 7] + X1[i + 8] + X1[i + 9] + X1[i + 10] + X1[i + 11]) / 23;
                    break;
                // 25-point mean. A constant input of 2.0 gives 50 / 25 = 2.0 at every computed
                // index, so flat stretches pass through unchanged.
                case 12:
                    preoffset = preoffset + 12; postoffset = postoffset + 12;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 12] + X1[i - 11] + X1[i - 10] + X1[i - 9] + X1[i - 8] + X1[i - 7] + X1[i - 6] + X1[i - 5] + X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5] + X1[i + 6] + X1[i + 7] + X1[i + 8] + X1[i + 9] + X1[i + 10] + X1[i + 11] + X1[i + 12]) / 25;
                    break;
                case 13:
                    preoffset = preoffset + 13; postoffset = postoffset + 13;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 13] + X1[i - 12] + X1[i - 11] + X1[i - 10] + X1[i - 9] + X1[i - 8] + X1[i - 7] + X1[i - 6] + X1[i - 5] + X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5] + X1[i + 6] + X1[i + 7] + X1[i + 8] + X1[i + 9] + X1[i + 10] + X1[i + 11] + X1[i + 12] + X1[i + 13]) / 27;
                    break;
                case 14:
                    preoffset = preoffset + 14; postoffset = postoffset + 14;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 14] + X1[i - 13] + X1[i - 12] + X1[i - 11] + X1[i - 10] + X1[i - 9] + X1[i - 8] + X1[i - 7] + X1[i - 6] + X1[i - 5] + X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5] + X1[i + 6] + X1[i + 7] + X1[i + 8] + X1[i + 9] + X1[i + 10] + X1[i + 11] + X1[i + 12] + X1[i + 13] + X1[i + 14]) / 29;
                    break;
                // 31-point mean. A single value of 31.0 among zeros adds 1.0 to each of the 31
                // outputs whose window covers it, spreading the spike evenly.
                case 15:
                    preoffset = preoffset + 15; postoffset = postoffset + 15;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 15] + X1[i - 14] + X1[i - 13] + X1[i - 12] + X1[i - 11] + X1[i - 10] + X1[i - 9] + X1[i - 8] + X1[i - 7] + X1[i - 6] + X1[i - 5] + X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5] + X1[i + 6] + X1[i + 7] + X1[i + 8] + X1[i + 9] + X1[i + 10] + X1[i + 11] + X1[i + 12] + X1[i + 13] + X1[i + 14] + X1[i + 15]) / 31;
                    break;
                case 16:
                    preoffset = preoffset + 16; postoffset = postoffset + 16;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 16] + X1[i - 15] + X1[i - 14] + X1[i - 13] + X1[i - 12] + X1[i - 11] + X1[i - 10] + X1[i - 9] + X1[i - 8] + X1[i - 7] + X1[i - 6] + X1[i - 5] + X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5] + X1[i + 6] + X1[i + 7] + X1[i + 8] + X1[i + 9] + X1[i + 10] + X1[i + 11] + X1[i + 12] + X1[i + 13] + X1[i + 14] + X1[i + 15] + X1[i + 16]) / 33;
                    break;
                case 17:
                    preoffset = preoffset + 17; postoffset = postoffset + 17;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 17] + X1[i - 16] + X1[i - 15] + X1[i - 14] + X1[i - 13] + X1[i - 12] + X1[i - 11] + X1[i - 10] + X1[i - 9] + X1[i - 8] + X1[i - 7] + X1[i - 6] + X1[i - 5] + X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5] + X1[i + 6] + X1[i + 7] + X1[i + 8] + X1[i + 9] + X1[i + 10] + X1[i + 11] + X1[i + 12] + X1[i + 13] + X1[i + 14] + X1[i + 15] + X1[i + 16] + X1[i + 17]) / 35;
                    break;
                case 18:
                    preoffset = preoffset + 18; postoffset = postoffset + 18;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 18] + X1[i - 17] + X1[i - 16] + X1[i - 15] + X1[i - 14] + X1[i - 13] + X1[i - 12] + X1[i - 11] + X1[i - 10] + X1[i - 9] + X1[i - 8] + X1[i - 7] + X1[i - 6] + X1[i - 5] + X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5] + X1[i + 6] + X1[i + 7] + X1[i + 8] + X1[i + 9] + X1[i + 10] + X1[i + 11] + X1[i + 12] + X1[i + 13] + X1[i + 14] + X1[i + 15] + X1[i + 16] + X1[i + 17] + X1[i + 18]) / 37;
                    break;
                case 19:
                    preoffset = preoffset + 19; postoffset = postoffset + 19;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 19] + X1[i - 18] + X1[i - 17] + X1[i - 16] + X1[i - 15] + X1[i - 14] + X1[i - 13] + X1[i - 12] + X1[i - 11] + X1[i - 10] + X1[i - 9] + X1[i - 8] + X1[i - 7] + X1[i - 6] + X1[i - 5] + X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5] + X1[i + 6] + X1[i + 7] + X1[i + 8] + X1[i + 9] + X1[i + 10] + X1[i + 11] + X1[i + 12] + X1[i + 13] + X1[i + 14] + X1[i + 15] + X1[i + 16] + X1[i + 17] + X1[i + 18] + X1[i + 19]) / 39;
                    break;
                case 20:
                    preoffset = preoffset + 20; postoffset = postoffset + 20;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 20] + X1[i - 19] + X1[i - 18] + X1[i - 17] + X1[i - 16] + X1[i - 15] + X1[i - 14] + X1[i - 13] + X1[i - 12] + X1[i - 11] + X1[i - 10] + X1[i - 9] + X1[i - 8] + X1[i - 7] + X1[i - 6] + X1[i - 5] + X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5] + X1[i + 6] + X1[i + 7] + X1[i + 8] + X1[i + 9] + X1[i + 10] + X1[i + 11] + X1[i + 12] + X1[i + 13] + X1[i + 14] + X1[i + 15] + X1[i + 16] + X1[i + 17] + X1[i + 18] + X1[i + 19] + X1[i + 20]) / 41;
                    break;
                case 21:
                    preoffset = preoffset + 21; postoffset = postoffset + 21;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 21] + X1[i - 20] + X1[i - 19] + X1[i - 18] + X1[i - 17] + X1[i - 16] + X1[i - 15] + X1[i - 14] + X1[i - 13] + X1[i - 12] + X1[i - 11] + X1[i - 10] + X1[i - 9] + X1[i - 8] + X1[i - 7] + X1[i - 6] + X1[i - 5] + X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5] + X1[i + 6] + X1[i + 7] + X1[i + 8] + X1[i + 9] + X1[i + 10] + X1[i + 11] + X1[i + 12] + X1[i + 13] + X1[i + 14] + X1[i + 15] + X1[i + 16] + X1[i + 17] + X1[i + 18] + X1[i + 19] + X1[i + 20] + X1[i + 21]) / 43;
                    break;
                case 22:
                    preoffset = preoffset + 22; postoffset = postoffset + 22;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 22] + X1[i - 21] + X1[i - 20] + X1[i - 19] + X1[i - 18] + X1[i - 17] + X1[i - 16] + X1[i - 15] + X1[i - 14] + X1[i - 13] + X1[i - 12] + X1[i - 11] + X1[i - 10] + X1[i - 9] + X1[i - 8] + X1[i - 7] + X1[i - 6] + X1[i - 5] + X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5] + X1[i + 6] + X1[i + 7] + X1[i + 8] + X1[i + 9] + X1[i + 10] + X1[i + 11] + X1[i + 12] + X1[i + 13] + X1[i + 14] + X1[i + 15] + X1[i + 16] + X1[i + 17] + X1[i + 18] + X1[i + 19] + X1[i + 20] + X1[i + 21] + X1[i + 22]) / 45;
                    break;
                case 23:
                    preoffset = preoffset + 23; postoffset = postoffset + 23;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 23] + X1[i - 22] + X1[i - 21] + X1[i - 20] + X1[i - 19] + X1[i - 18] + X1[i - 17] + X1[i - 16] + X1[i - 15] + X1[i - 14] + X1[i - 13] + X1[i - 12] + X1[i - 11] + X1[i - 10] + X1[i - 9] + X1[i - 8] + X1[i - 7] + X1[i - 6] + X1[i - 5] + X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5] + X1[i + 6] + X1[i + 7] + X1[i + 8] + X1[i + 9] + X1[i + 10] + X1[i + 11] + X1[i + 12] + X1[i + 13] + X1[i + 14] + X1[i + 15] + X1[i + 16] + X1[i + 17] + X1[i + 18] + X1[i + 19] + X1[i + 20] + X1[i + 21] + X1[i + 22] + X1[i + 23]) / 47;
                    break;
                case 24:
                    preoffset = preoffset + 24; postoffset = postoffset + 24;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 24] + X1[i - 23] + X1[i - 22] + X1[i - 21] + X1[i - 20] + X1[i - 19] + X1[i - 18] + X1[i - 17] + X1[i - 16] + X1[i - 15] + X1[i - 14] + X1[i - 13] + X1[i - 12] + X1[i - 11] + X1[i - 10] + X1[i - 9] + X1[i - 8] + X1[i - 7] + X1[i - 6] + X1[i - 5] + X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5] + X1[i + 6] + X1[i + 7] + X1[i + 8] + X1[i + 9] + X1[i + 10] + X1[i + 11] + X1[i + 12] + X1[i + 13] + X1[i + 14] + X1[i + 15] + X1[i + 16] + X1[i + 17] + X1[i + 18] + X1[i + 19] + X1[i + 20] + X1[i + 21] + X1[i + 22] + X1[i + 23] + X1[i + 24]) / 49;
                    break;
                // 51-point mean; with wave = 256 and no outer offsets, i runs 25 to 230.
                case 25:
                    preoffset = preoffset + 25; postoffset = postoffset + 25;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 25] + X1[i - 24] + X1[i - 23] + X1[i - 22] + X1[i - 21] + X1[i - 20] + X1[i - 19] + X1[i - 18] + X1[i - 17] + X1[i - 16] + X1[i - 15] + X1[i - 14] + X1[i - 13] + X1[i - 12] + X1[i - 11] + X1[i - 10] + X1[i - 9] + X1[i - 8] + X1[i - 7] + X1[i - 6] + X1[i - 5] + X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5] + X1[i + 6] + X1[i + 7] + X1[i + 8] + X1[i + 9] + X1[i + 10] + X1[i + 11] + X1[i + 12] + X1[i + 13] + X1[i + 14] + X1[i + 15] + X1[i + 16] + X1[i + 17] + X1[i + 18] + X1[i + 19] + X1[i + 20] + X1[i + 21] + X1[i + 22] + X1[i + 23] + X1[i + 24] + X1[i + 25]) / 51;
                    break;
                case 26:
                    preoffset = preoffset + 26; postoffset = postoffset + 26;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 26] + X1[i - 25] + X1[i - 24] + X1[i - 23] + X1[i - 22] + X1[i - 21] + X1[i - 20] + X1[i - 19] + X1[i - 18] + X1[i - 17] + X1[i - 16] + X1[i - 15] + X1[i - 14] + X1[i - 13] + X1[i - 12] + X1[i - 11] + X1[i - 10] + X1[i - 9] + X1[i - 8] + X1[i - 7] + X1[i - 6] + X1[i - 5] + X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5] + X1[i + 6] + X1[i + 7] + X1[i + 8] + X1[i + 9] + X1[i + 10] + X1[i + 11] + X1[i + 12] + X1[i + 13] + X1[i + 14] + X1[i + 15] + X1[i + 16] + X1[i + 17] + X1[i + 18] + X1[i + 19] + X1[i + 20] + X1[i + 21] + X1[i + 22] + X1[i + 23] + X1[i + 24] + X1[i + 25] + X1[i + 26]) / 53;
                    break;
                case 27:
                    preoffset = preoffset + 27; postoffset = postoffset + 27;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 27] + X1[i - 26] + X1[i - 25] + X1[i - 24] + X1[i - 23] + X1[i - 22] + X1[i - 21] + X1[i - 20] + X1[i - 19] + X1[i - 18] + X1[i - 17] + X1[i - 16] + X1[i - 15] + X1[i - 14] + X1[i - 13] + X1[i - 12] + X1[i - 11] + X1[i - 10] + X1[i - 9] + X1[i - 8] + X1[i - 7] + X1[i - 6] + X1[i - 5] + X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5] + X1[i + 6] + X1[i + 7] + X1[i + 8] + X1[i + 9] + X1[i + 10] + X1[i + 11] + X1[i + 12] + X1[i + 13] + X1[i + 14] + X1[i + 15] + X1[i + 16] + X1[i + 17] + X1[i + 18] + X1[i + 19] + X1[i + 20] + X1[i + 21] + X1[i + 22] + X1[i + 23] + X1[i + 24] + X1[i + 25] + X1[i + 26] + X1[i + 27]) / 55;
                    break;
                case 28:
                    preoffset = preoffset + 28; postoffset = postoffset + 28;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 28] + X1[i - 27] + X1[i - 26] + X1[i - 25] + X1[i - 24] + X1[i - 23] + X1[i - 22] + X1[i - 21] + X1[i - 20] + X1[i - 19] + X1[i - 18] + X1[i - 17] + X1[i - 16] + X1[i - 15] + X1[i - 14] + X1[i - 13] + X1[i - 12] + X1[i - 11] + X1[i - 10] + X1[i - 9] + X1[i - 8] + X1[i - 7] + X1[i - 6] + X1[i - 5] + X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5] + X1[i + 6] + X1[i + 7] + X1[i + 8] + X1[i + 9] + X1[i + 10] + X1[i + 11] + X1[i + 12] + X1[i + 13] + X1[i + 14] + X1[i + 15] + X1[i + 16] + X1[i + 17] + X1[i + 18] + X1[i + 19] + X1[i + 20] + X1[i + 21] + X1[i + 22] + X1[i + 23] + X1[i + 24] + X1[i + 25] + X1[i + 26] + X1[i + 27] + X1[i + 28]) / 57;
                    break;
                case 29:
                    preoffset = preoffset + 29; postoffset = postoffset + 29;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 29] + X1[i - 28] + X1[i - 27] + X1[i - 26] + X1[i - 25] + X1[i - 24] + X1[i - 23] + X1[i - 22] + X1[i - 21] + X1[i - 20] + X1[i - 19] + X1[i - 18] + X1[i - 17] + X1[i - 16] + X1[i - 15] + X1[i - 14] + X1[i - 13] + X1[i - 12] + X1[i - 11] + X1[i - 10] + X1[i - 9] + X1[i - 8] + X1[i - 7] + X1[i - 6] + X1[i - 5] + X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5] + X1[i + 6] + X1[i + 7] + X1[i + 8] + X1[i + 9] + X1[i + 10] + X1[i + 11] + X1[i + 12] + X1[i + 13] + X1[i + 14] + X1[i + 15] + X1[i + 16] + X1[i + 17] + X1[i + 18] + X1[i + 19] + X1[i + 20] + X1[i + 21] + X1[i + 22] + X1[i + 23] + X1[i + 24] + X1[i + 25] + X1[i + 26] + X1[i + 27] + X1[i + 28] + X1[i + 29]) / 59;
                    break;
                // 61-point mean, which leaves at most wave - 60 computed values even with no outer
                // offsets.
                case 30:
                    preoffset = preoffset + 30; postoffset = postoffset + 30;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 30] + X1[i - 29] + X1[i - 28] + X1[i - 27] + X1[i - 26] + X1[i - 25] + X1[i - 24] + X1[i - 23] + X1[i - 22] + X1[i - 21] + X1[i - 20] + X1[i - 19] + X1[i - 18] + X1[i - 17] + X1[i - 16] + X1[i - 15] + X1[i - 14] + X1[i - 13] + X1[i - 12] + X1[i - 11] + X1[i - 10] + X1[i - 9] + X1[i - 8] + X1[i - 7] + X1[i - 6] + X1[i - 5] + X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5] + X1[i + 6] + X1[i + 7] + X1[i + 8] + X1[i + 9] + X1[i + 10] + X1[i + 11] + X1[i + 12] + X1[i + 13] + X1[i + 14] + X1[i + 15] + X1[i + 16] + X1[i + 17] + X1[i + 18] + X1[i + 19] + X1[i + 20] + X1[i + 21] + X1[i + 22] + X1[i + 23] + X1[i + 24] + X1[i + 25] + X1[i + 26] + X1[i + 27] + X1[i + 28] + X1[i + 29] + X1[i + 30]) / 61;
                    break;
                case 31:
                    preoffset = preoffset + 31; postoffset = postoffset + 31;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 31] + X1[i - 30] + X1[i - 29] + X1[i - 28] + X1[i - 27] + X1[i - 26] + X1[i - 25] + X1[i - 24] + X1[i - 23] + X1[i - 22] + X1[i - 21] + X1[i - 20] + X1[i - 19] + X1[i - 18] + X1[i - 17] + X1[i - 16] + X1[i - 15] + X1[i - 14] + X1[i - 13] + X1[i - 12] + X1[i - 11] + X1[i - 10] + X1[i - 9] + X1[i - 8] + X1[i - 7] + X1[i - 6] + X1[i - 5] + X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5] + X1[i + 6] + X1[i + 7] + X1[i + 8] + X1[i + 9] + X1[i + 10] + X1[i + 11] + X1[i + 12] + X1[i + 13] + X1[i + 14] + X1[i + 15] + X1[i + 16] + X1[i + 17] + X1[i + 18] + X1[i + 19] + X1[i + 20] + X1[i + 21] + X1[i + 22] + X1[i + 23] + X1[i + 24] + X1[i + 25] + X1[i + 26] + X1[i + 27] + X1[i + 28] + X1[i + 29] + X1[i + 30] + X1[i + 31]) / 63;
                    break;
                case 32:
                    preoffset = preoffset + 32; postoffset = postoffset + 32;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 32] + X1[i - 31] + X1[i - 30] + X1[i - 29] + X1[i - 28] + X1[i - 27] + X1[i - 26] + X1[i - 25] + X1[i - 24] + X1[i - 23] + X1[i - 22] + X1[i - 21] + X1[i - 20] + X1[i - 19] + X1[i - 18] + X1[i - 17] + X1[i - 16] + X1[i - 15] + X1[i - 14] + X1[i - 13] + X1[i - 12] + X1[i - 11] + X1[i - 10] + X1[i - 9] + X1[i - 8] + X1[i - 7] + X1[i - 6] + X1[i - 5] + X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5] + X1[i + 6] + X1[i + 7] + X1[i + 8] + X1[i + 9] + X1[i + 10] + X1[i + 11] + X1[i + 12] + X1[i + 13] + X1[i + 14] + X1[i + 15] + X1[i + 16] + X1[i + 17] + X1[i + 18] + X1[i + 19] + X1[i + 20] + X1[i + 21] + X1[i + 22] + X1[i + 23] + X1[i + 24] + X1[i + 25] + X1[i + 26] + X1[i + 27] + X1[i + 28] + X1[i + 29] + X1[i + 30] + X1[i + 31] + X1[i + 32]) / 65;
                    break;
                case 33:
                    preoffset = preoffset + 33; postoffset = postoffset + 33;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 33] + X1[i - 32] + X1[i - 31] + X1[i - 30] + X1[i - 29] + X1[i - 28] + X1[i - 27] + X1[i - 26] + X1[i - 25] + X1[i - 24] + X1[i - 23] + X1[i - 22] + X1[i - 21] + X1[i - 20] + X1[i - 19] + X1[i - 18] + X1[i - 17] + X1[i - 16] + X1[i - 15] + X1[i - 14] + X1[i - 13] + X1[i - 12] + X1[i - 11] + X1[i - 10] + X1[i - 9] + X1[i - 8] + X1[i - 7] + X1[i - 6] + X1[i - 5] + X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5] + X1[i + 6] + X1[i + 7] + X1[i + 8] + X1[i + 9] + X1[i + 10] + X1[i + 11] + X1[i + 12] + X1[i + 13] + X1[i + 14] + X1[i + 15] + X1[i + 16] + X1[i + 17] + X1[i + 18] + X1[i + 19] + X1[i + 20] + X1[i + 21] + X1[i + 22] + X1[i + 23] + X1[i + 24] + X1[i + 25] + X1[i + 26] + X1[i + 27] + X1[i + 28] + X1[i + 29] + X1[i + 30] + X1[i + 31] + X1[i + 32] + X1[i + 33]) / 67;
                    break;
                case 34:
                    preoffset = preoffset + 34; postoffset = postoffset + 34;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 34] + X1[i - 33] + X1[i - 32] + X1[i - 31] + X1[i - 30] + X1[i - 29] + X1[i - 28] + X1[i - 27] + X1[i - 26] + X1[i - 25] + X1[i - 24] + X1[i - 23] + X1[i - 22] + X1[i - 21] + X1[i - 20] + X1[i - 19] + X1[i - 18] + X1[i - 17] + X1[i - 16] + X1[i - 15] + X1[i - 14] + X1[i - 13] + X1[i - 12] + X1[i - 11] + X1[i - 10] + X1[i - 9] + X1[i - 8] + X1[i - 7] + X1[i - 6] + X1[i - 5] + X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5] + X1[i + 6] + X1[i + 7] + X1[i + 8] + X1[i + 9] + X1[i + 10] + X1[i + 11] + X1[i + 12] + X1[i + 13] + X1[i + 14] + X1[i + 15] + X1[i + 16] + X1[i + 17] + X1[i + 18] + X1[i + 19] + X1[i + 20] + X1[i + 21] + X1[i + 22] + X1[i + 23] + X1[i + 24] + X1[i + 25] + X1[i + 26] + X1[i + 27] + X1[i + 28] + X1[i + 29] + X1[i + 30] + X1[i + 31] + X1[i + 32] + X1[i + 33] + X1[i + 34]) / 69;
                    break;
                case 35:
                    preoffset = preoffset + 35; postoffset = postoffset + 35;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 35] + X1[i - 34] + X1[i - 33] + X1[i - 32] + X1[i - 31] + X1[i - 30] + X1[i - 29] + X1[i - 28] + X1[i - 27] + X1[i - 26] + X1[i - 25] + X1[i - 24] + X1[i - 23] + X1[i - 22] + X1[i - 21] + X1[i - 20] + X1[i - 19] + X1[i - 18] + X1[i - 17] + X1[i - 16] + X1[i - 15] + X1[i - 14] + X1[i - 13] + X1[i - 12] + X1[i - 11] + X1[i - 10] + X1[i - 9] + X1[i - 8] + X1[i - 7] + X1[i - 6] + X1[i - 5] + X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5] + X1[i + 6] + X1[i + 7] + X1[i + 8] + X1[i + 9] + X1[i + 10] + X1[i + 11] + X1[i + 12] + X1[i + 13] + X1[i + 14] + X1[i + 15] + X1[i + 16] + X1[i + 17] + X1[i + 18] + X1[i + 19] + X1[i + 20] + X1[i + 21] + X1[i + 22] + X1[i + 23] + X1[i + 24] + X1[i + 25] + X1[i + 26] + X1[i + 27] + X1[i + 28] + X1[i + 29] + X1[i + 30] + X1[i + 31] + X1[i + 32] + X1[i + 33] + X1[i + 34] + X1[i + 35]) / 71;
                    break;
                case 36:
                    preoffset = preoffset + 36; postoffset = postoffset + 36;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 36] + X1[i - 35] + X1[i - 34] + X1[i - 33] + X1[i - 32] + X1[i - 31] + X1[i - 30] + X1[i - 29] + X1[i - 28] + X1[i - 27] + X1[i - 26] + X1[i - 25] + X1[i - 24] + X1[i - 23] + X1[i - 22] + X1[i - 21] + X1[i - 20] + X1[i - 19] + X1[i - 18] + X1[i - 17] + X1[i - 16] + X1[i - 15] + X1[i - 14] + X1[i - 13] + X1[i - 12] + X1[i - 11] + X1[i - 10] + X1[i - 9] + X1[i - 8] + X1[i - 7] + X1[i - 6] + X1[i - 5] + X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5] + X1[i + 6] + X1[i + 7] + X1[i + 8] + X1[i + 9] + X1[i + 10] + X1[i + 11] + X1[i + 12] + X1[i + 13] + X1[i + 14] + X1[i + 15] + X1[i + 16] + X1[i + 17] + X1[i + 18] + X1[i + 19] + X1[i + 20] + X1[i + 21] + X1[i + 22] + X1[i + 23] + X1[i + 24] + X1[i + 25] + X1[i + 26] + X1[i + 27] + X1[i + 28] + X1[i + 29] + X1[i + 30] + X1[i + 31] + X1[i + 32] + X1[i + 33] + X1[i + 34] + X1[i + 35] + X1[i + 36]) / 73;
                    break;
                case 37:
                    preoffset = preoffset + 37; postoffset = postoffset + 37;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 37] + X1[i - 36] + X1[i - 35] + X1[i - 34] + X1[i - 33] + X1[i - 32] + X1[i - 31] + X1[i - 30] + X1[i - 29] + X1[i - 28] + X1[i - 27] + X1[i - 26] + X1[i - 25] + X1[i - 24] + X1[i - 23] + X1[i - 22] + X1[i - 21] + X1[i - 20] + X1[i - 19] + X1[i - 18] + X1[i - 17] + X1[i - 16] + X1[i - 15] + X1[i - 14] + X1[i - 13] + X1[i - 12] + X1[i - 11] + X1[i - 10] + X1[i - 9] + X1[i - 8] + X1[i - 7] + X1[i - 6] + X1[i - 5] + X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5] + X1[i + 6] + X1[i + 7] + X1[i + 8] + X1[i + 9] + X1[i + 10] + X1[i + 11] + X1[i + 12] + X1[i + 13] + X1[i + 14] + X1[i + 15] + X1[i + 16] + X1[i + 17] + X1[i + 18] + X1[i + 19] + X1[i + 20] + X1[i + 21] + X1[i + 22] + X1[i + 23] + X1[i + 24] + X1[i + 25] + X1[i + 26] + X1[i + 27] + X1[i + 28] + X1[i + 29] + X1[i + 30] + X1[i + 31] + X1[i + 32] + X1[i + 33] + X1[i + 34] + X1[i + 35] + X1[i + 36] + X1[i + 37]) / 75;
                    break;
                case 38:
                    preoffset = preoffset + 38; postoffset = postoffset + 38;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 38] + X1[i - 37] + X1[i - 36] + X1[i - 35] + X1[i - 34] + X1[i - 33] + X1[i - 32] + X1[i - 31] + X1[i - 30] + X1[i - 29] + X1[i - 28] + X1[i - 27] + X1[i - 26] + X1[i - 25] + X1[i - 24] + X1[i - 23] + X1[i - 22] + X1[i - 21] + X1[i - 20] + X1[i - 19] + X1[i - 18] + X1[i - 17] + X1[i - 16] + X1[i - 15] + X1[i - 14] + X1[i - 13] + X1[i - 12] + X1[i - 11] + X1[i - 10] + X1[i - 9] + X1[i - 8] + X1[i - 7] + X1[i - 6] + X1[i - 5] + X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5] + X1[i + 6] + X1[i + 7] + X1[i + 8] + X1[i + 9] + X1[i + 10] + X1[i + 11] + X1[i + 12] + X1[i + 13] + X1[i + 14] + X1[i + 15] + X1[i + 16] + X1[i + 17] + X1[i + 18] + X1[i + 19] + X1[i + 20] + X1[i + 21] + X1[i + 22] + X1[i + 23] + X1[i + 24] + X1[i + 25] + X1[i + 26] + X1[i + 27] + X1[i + 28] + X1[i + 29] + X1[i + 30] + X1[i + 31] + X1[i + 32] + X1[i + 33] + X1[i + 34] + X1[i + 35] + X1[i + 36] + X1[i + 37] + X1[i + 38]) / 77;
                    break;
                case 39:
                    preoffset = preoffset + 39; postoffset = postoffset + 39;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 39] + X1[i - 38] + X1[i - 37] + X1[i - 36] + X1[i - 35] + X1[i - 34] + X1[i - 33] + X1[i - 32] + X1[i - 31] + X1[i - 30] + X1[i - 29] + X1[i - 28] + X1[i - 27] + X1[i - 26] + X1[i - 25] + X1[i - 24] + X1[i - 23] + X1[i - 22] + X1[i - 21] + X1[i - 20] + X1[i - 19] + X1[i - 18] + X1[i - 17] + X1[i - 16] + X1[i - 15] + X1[i - 14] + X1[i - 13] + X1[i - 12] + X1[i - 11] + X1[i - 10] + X1[i - 9] + X1[i - 8] + X1[i - 7] + X1[i - 6] + X1[i - 5] + X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5] + X1[i + 6] + X1[i + 7] + X1[i + 8] + X1[i + 9] + X1[i + 10] + X1[i + 11] + X1[i + 12] + X1[i + 13] + X1[i + 14] + X1[i + 15] + X1[i + 16] + X1[i + 17] + X1[i + 18] + X1[i + 19] + X1[i + 20] + X1[i + 21] + X1[i + 22] + X1[i + 23] + X1[i + 24] + X1[i + 25] + X1[i + 26] + X1[i + 27] + X1[i + 28] + X1[i + 29] + X1[i + 30] + X1[i + 31] + X1[i + 32] + X1[i + 33] + X1[i + 34] + X1[i + 35] + X1[i + 36] + X1[i + 37] + X1[i + 38] + X1[i + 39]) / 79;
                    break;
                // Widest window: 81 samples, 40 on each side. It writes nothing unless wave is
                // greater than ppreoffset + ppostoffset + 80, and otherwise leaves 40 zeros inside
                // each outer offset.
                case 40:
                    preoffset = preoffset + 40; postoffset = postoffset + 40;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset); i++)
                        X[i] = (X1[i - 40] + X1[i - 39] + X1[i - 38] + X1[i - 37] + X1[i - 36] + X1[i - 35] + X1[i - 34] + X1[i - 33] + X1[i - 32] + X1[i - 31] + X1[i - 30] + X1[i - 29] + X1[i - 28] + X1[i - 27] + X1[i - 26] + X1[i - 25] + X1[i - 24] + X1[i - 23] + X1[i - 22] + X1[i - 21] + X1[i - 20] + X1[i - 19] + X1[i - 18] + X1[i - 17] + X1[i - 16] + X1[i - 15] + X1[i - 14] + X1[i - 13] + X1[i - 12] + X1[i - 11] + X1[i - 10] + X1[i - 9] + X1[i - 8] + X1[i - 7] + X1[i - 6] + X1[i - 5] + X1[i - 4] + X1[i - 3] + X1[i - 2] + X1[i - 1] + X1[i] + X1[i + 1] + X1[i + 2] + X1[i + 3] + X1[i + 4] + X1[i + 5] + X1[i + 6] + X1[i + 7] + X1[i + 8] + X1[i + 9] + X1[i + 10] + X1[i + 11] + X1[i + 12] + X1[i + 13] + X1[i + 14] + X1[i + 15] + X1[i + 16] + X1[i + 17] + X1[i + 18] + X1[i + 19] + X1[i + 20] + X1[i + 21] + X1[i + 22] + X1[i + 23] + X1[i + 24] + X1[i + 25] + X1[i + 26] + X1[i + 27] + X1[i + 28] + X1[i + 29] + X1[i + 30] + X1[i + 31] + X1[i + 32] + X1[i + 33] + X1[i + 34] + X1[i + 35] + X1[i + 36] + X1[i + 37] + X1[i + 38] + X1[i + 39] + X1[i + 40]) / 81;
                    break;
                #endregion
            }

            // X2 receives the derivative; like X it starts as zeros, and indices the chosen case
            // does not reach stay 0.
            double[] X2 = new double[wave];

            Xd = X;
            // n selects the difference order from 0 to 4, and m is the distance in samples between
            // the points a stencil combines. Every case reads only X, never X1, and any n outside
            // 0 to 4 matches no case, so the whole result becomes zero.
            switch (n)
            {
                #region DerivativesX
                // Order 0 passes the smoothed array through. The copy covers [ppreoffset, wave -
                // ppostoffset), including the zeros smoothing left at the edges, and neither
                // offset changes.
                case 0:
                    for (i = ppreoffset; i < (wave - ppostoffset); i++) X2[i] = X[i];
                    break;
                // Symmetric first difference: sample i + m minus sample i - m, divided by the 2m
                // samples between them. Example with m = 1: X values 3, 5 and 9 around i give (9 -
                // 3) / 2 = 3.
                case 1:
                    // preoffset grows by m before the loop, so the first i already keeps i - m
                    // inside the range smoothing set.
                    preoffset = preoffset + (int)m;
                    // The end subtracts the old postoffset and m, so the last read X[i + m] is
                    // still inside the smoothed range. Although 2 * m is an integer, X is double,
                    // so the division is done in double.
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset - m); i++)
                        X2[i] = (X[m + i] - X[i - m]) / (2 * m);
                    // postoffset grows only after the loop because the bound above already
                    // subtracts m itself; the valid range is again [ppreoffset + preoffset, wave -
                    // ppostoffset - postoffset).
                    postoffset = postoffset + (int)m;
                    break;
                // Centred second difference with step m: X[i - 2m] - 2 X[i] + X[i + 2m], divided
                // by Math.Pow(2, 2m). Example with m = 1: 1, 4 and 9 at i - 2, i and i + 2 give (1
                // - 8 + 9) / 4 = 0.5.
                case 2:
                    // The stencil reaches 2m samples before i, so preoffset grows by 2m before the
                    // loop.
                    preoffset = preoffset + 2 * (int)m;
                    // With wave = 20, m = 1, o = 0 and no outer offsets, i runs 2 to 17 and X2
                    // keeps zeros at 0, 1, 18 and 19.
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset - 2 * m); i++)
                        X2[i] = (X[i - 2 * m] - 2 * X[i] + X[2 * m + i]) / Math.Pow(2, 2 * m);
                    // postoffset grows by 2m after the loop, matching the 2m the bound subtracted.
                    postoffset = postoffset + 2 * (int)m;
                    break;
                // Forward third difference: X[i + 3m] - 3 X[i + 2m] + 3 X[i + m] - X[i], divided
                // by Math.Pow(3, 3m). The stencil reaches only forwards, so preoffset stays as it
                // is and output starts where the smoothed range starts.
                case 3:
                    // postoffset grows by 3m here, before the loop, and the bound subtracts
                    // another 3m, so the loop stops 6m samples short of the smoothed end. Example
                    // with m = 1, wave = 20 and no other offsets: i runs 0 to 13 and the last read
                    // is X[16].
                    postoffset = postoffset + 3 * (int)m;
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset - 3 * m); i++)
                        X2[i] = (X[3 * m + i] - 3 * X[2 * m + i] + 3 * X[m + i] - X[i]) / Math.Pow(3, 3 * m);
                    // The second 3m leaves postoffset 6m higher, which still marks the first index
                    // past the written output: 14 in the example above.
                    postoffset = postoffset + 3 * (int)m;
                    break;
                // Forward fourth difference: X[i] - 4 X[i + m] + 6 X[i + 2m] - 4 X[i + 3m] + X[i +
                // 4m], divided by Math.Pow(4, 4m). Example with m = 1: values 0, 0, 1, 0, 0 give 6
                // / 256 = 0.0234375.
                case 4:
                    // preoffset grows by 4m, so the first index written is 4m past the start of
                    // the smoothed range, and each step reads from X[i] up to X[i + 4m].
                    preoffset = preoffset + 4 * (int)m;
                    // The bound subtracts 4m so the last read X[i + 4m] is at most the final
                    // smoothed sample. Example with m = 1, wave = 20, o = 0 and no outer offsets:
                    // i runs 4 to 15 and the last read is X[19].
                    for (i = ppreoffset + preoffset; i < (wave - ppostoffset - postoffset - 4 * m); i++)
                        X2[i] = (X[i] - 4 * X[m + i] + 6 * X[2 * m + i] - 4 * X[3 * m + i] + X[4 * m + i]) / Math.Pow(4, 4 * m);
                    // postoffset grows by 4m after the loop, so both offsets now bound exactly
                    // what the loop wrote: 4 to 15 in the example above.
                    postoffset = postoffset + 4 * (int)m;
                    break;
                    #endregion
            }

            // The result goes back into the caller's array, so the input samples are overwritten.
            // All wave entries are copied, zeros included, and narrowing the double results to
            // float can drop precision. X1 must hold at least wave elements or the copy throws
            // IndexOutOfRangeException; entries past wave keep their input values.
            for (i = 0; i < wave; i++) X1[i] = (float)X2[i];
            // The returned reference is the same array that was passed in. Where its computed part
            // begins and ends is left only in the preoffset and postoffset fields, since the array
            // itself carries no marker.
            return X1;
        }
        #endregion
    }
}

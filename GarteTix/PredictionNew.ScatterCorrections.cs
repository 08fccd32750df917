/*
 * Preprocesses single spectra held as float arrays. It covers least-squares scatter correction
 * against a reference (msc, emsc), scaling (snv, snvorig, vsn, normalize, snvmov), per-wavelength
 * autoscaling, polynomial detrending and iterative baseline removal (cr driving icr). msc and emsc
 * solve normal equations through Inverse, which returns an all-zero matrix for a near-singular
 * input. Several routines touch only indices ppreoffset through wave - ppostoffset - 1. Many
 * overwrite the passed array and return that same array.
 */
using System;

namespace GarteTix {

    public partial class PredictionNew {

        /// <summary>
        /// Fits Xmean as an offset plus a slope times X by least squares, through (A^T A)^-1 A^T.
        /// It then returns that line evaluated at X in a new array, mapping X onto the reference's
        /// scale. Example: if X = 2*Xmean + 1, the fit is Xmean = -0.5 + 0.5*X and the result
        /// equals Xmean.
        /// </summary>
        public float[] msc(float[] X, float[] Xmean, int wave) {
            //Matrix Math
            //https://blog.bham.ac.uk/intellimic/g-e-b-h/multiplicative-scatter-correction/#:~:text=Multiplicative%20scatter%20correction%20(MSC)%20is,reference%20used%20is%20the%20mean.


            double[,] A = new double[wave, 2];
            double[,] AT = new double[2, wave];
            double[,] ATA = new double[2, wave];
            double[,] ATA2 = new double[2, 2];
            double[,] ATA3 = new double[2, 2];
            float[] X1 = new float[wave];
            double[] x11 = new double[2];



            int i = 0;
            while(i < wave) {
                A[i, 0] = 1;
                A[i, 1] = X[i];
                i++;
            }

            int k = 0;
            while (k < wave) {
                AT[0,k] = A[k,0];
                AT[1, k] = A[k, 1];
                k++;
            }

            int m = 0;
            while(m < wave) {
                ATA2[0, 0] = ATA2[0, 0] + AT[0, m] * A[m,0];
                ATA2[0, 1] = ATA2[0, 1] + AT[0, m] * A[m, 1];
                ATA2[1, 0] = ATA2[1, 0] + AT[1, m] * A[m, 0];
                ATA2[1, 1] = ATA2[1, 1] + AT[1, m] * A[m, 1];
                m++;
            }
            // A constant X makes A^T A singular, so Inverse returns zeros, both coefficients
            // become 0 and the output is all zeros.
            ATA3 = Inverse(ATA2, 2);

            // ATA starts at zero, so it ends as (A^T A)^-1 A^T. Applied to Xmean, it puts the
            // offset in x11[0] and the slope in x11[1].
            int j = 0;
            while (j < wave) {
                ATA[0, j] = ATA[0, j] + ATA3[0, 0] * AT[0, j] + ATA3[0, 1] * AT[1, j];
                ATA[1, j] = ATA[1, j] + ATA3[1, 0] * AT[0, j] + ATA3[1, 1] * AT[1, j];
                j++;
            }
            x11[0] = 0;
            x11[1] = 0;
            for (int n = 0; n < wave; n++) {
                x11[0] = x11[0] + ATA[0, n] * Xmean[n];
                x11[1] = x11[1] + ATA[1, n] * Xmean[n];
            }
            for (int n = 0; n < wave; n++) {
                X1[n] = X[n] * (float)x11[1] + (float)x11[0];
            }
            //end matrix math
            return X1;
        }

        /// <summary>
        /// Regresses X on ones, the reference Xmean and an extra profile Xi. It then subtracts the
        /// fitted offset and Xi part and divides by the fitted Xmean multiplier. Unlike msc, X is
        /// the target here. Example: X = 3 + 2*Xmean + 0.5*Xi gives coefficients 3, 2 and 0.5, and
        /// the result equals Xmean.
        /// </summary>
        public float[] emsc(float[] X, float[] Xmean, float[] Xi, int wave) {
            //Matrix Math
            //https://blog.bham.ac.uk/intellimic/g-e-b-h/multiplicative-scatter-correction/#:~:text=Multiplicative%20scatter%20correction%20(MSC)%20is,reference%20used%20is%20the%20mean.


            double[,] A = new double[wave, 3];
            double[,] AT = new double[3, wave];
            double[,] ATA = new double[3, wave];
            double[,] ATA2 = new double[3, 3];
            double[,] ATA3 = new double[3, 3];
            float[] X1 = new float[wave];
            double[] x11 = new double[3];



            int i = 0;
            while (i < wave) {
                A[i, 0] = 1;
                A[i, 1] = Xmean[i];
                A[i, 2] = Xi[i];
                i++;
            }

            int k = 0;
            while (k < wave) {
                AT[0, k] = A[k, 0];
                AT[1, k] = A[k, 1];
                AT[2, k] = A[k, 2];
                k++;
            }

            int m = 0;
            while (m < wave) {
                ATA2[0, 0] = ATA2[0, 0] + AT[0, m] * A[m, 0];
                ATA2[0, 1] = ATA2[0, 1] + AT[0, m] * A[m, 1];
                ATA2[0, 2] = ATA2[0, 2] + AT[0, m] * A[m, 2];
                ATA2[1, 0] = ATA2[1, 0] + AT[1, m] * A[m, 0];
                ATA2[1, 1] = ATA2[1, 1] + AT[1, m] * A[m, 1];
                ATA2[1, 2] = ATA2[1, 2] + AT[1, m] * A[m, 2];
                ATA2[2, 0] = ATA2[2, 0] + AT[2, m] * A[m, 0];
                ATA2[2, 1] = ATA2[2, 1] + AT[2, m] * A[m, 1];
                ATA2[2, 2] = ATA2[2, 2] + AT[2, m] * A[m, 2];
                m++;
            }
            // If Xi is proportional to Xmean, the inverse is all zeros, so x11[1] is 0. The
            // division below then yields Infinity or NaN, because float division by zero does not
            // throw.
            ATA3 = Inverse(ATA2, 3);

            int j = 0;
            while (j < wave) {
                ATA[0, j] = ATA[0, j] + ATA3[0, 0] * AT[0, j] + ATA3[0, 1] * AT[1, j] + ATA3[0, 2] * AT[2, j];
                ATA[1, j] = ATA[1, j] + ATA3[1, 0] * AT[0, j] + ATA3[1, 1] * AT[1, j] + ATA3[1, 2] * AT[2, j];
                ATA[2, j] = ATA[2, j] + ATA3[2, 0] * AT[0, j] + ATA3[2, 1] * AT[1, j] + ATA3[2, 2] * AT[2, j];
                j++;
            }
            x11[0] = 0;
            x11[1] = 0;
            x11[2] = 0;
            for (int n = 0; n < wave; n++) {
                x11[0] = x11[0] + ATA[0, n] * X[n];
                x11[1] = x11[1] + ATA[1, n] * X[n];
                x11[2] = x11[2] + ATA[2, n] * X[n];
            }
            for (int n = 0; n < wave; n++) {
                X1[n] = (X[n] - (float)x11[0] - (float)x11[2] * Xi[n]) / (float)x11[1];
            }
            //end matrix math
            return X1;
        }

        /// <summary>
        /// Gauss-Jordan elimination with partial pivoting on the augmented matrix [a | I] held in
        /// f1. Once the left half becomes the identity, the right half is the inverse; a itself is
        /// not written. If the best pivot for any column is below 0.0001 in absolute value, the
        /// loop stops and a zero matrix is returned. That limit is absolute, so diag(0.00001,
        /// 0.00001) counts as singular.
        /// </summary>
        public double[,] Inverse(double[,] a, int n) {
            int i, j, k, flag = 0;
            bool f = false;
            double x, avalue;
            int c = 1;
            double[,] b = new double[n, n];
            double[,] f1 = new double[n, 2 * n];
            flag = 0;
            avalue = 0.0001;
            for (i = 0; i < n; i++) {
                for (j = 0; j < n; j++) {
                    f1[i, j] = a[i, j];
                    f1[i, n + j] = 0;
                    if (i == j)
                        f1[i, n + j] = 1;
                }
            }
            k = 0;
            do {
                double tem = Math.Abs(f1[k, k]);
                // c is always 1, so every column searches rows k and below for the largest
                // absolute entry and swaps that row into place.
                if (c == 1) {
                    flag = k;
                    for (i = k + 1; i < n; i++)
                        if (Math.Abs(f1[i, k]) > tem) {
                            tem = Math.Abs(f1[i, k]);
                            flag = i;
                        }
                }
                if (tem < avalue) {
                    f = true;
                }
                if (f)
                {
                    break;
                }
                if (c == 1)
                {
                    // Columns before k are already zero in both rows, so swapping from column k
                    // onward is enough.
                    if (!(flag == k))
                    {
                        for (j = k; j < 2 * n; j++) {
                            double co = f1[k,j];
                            f1[k, j] = f1[flag, j];
                            f1[flag, j] = co;
                        }
                    }
                }
                // Scales the pivot row to a leading 1, then subtracts multiples of it from all
                // other rows to clear column k.
                x = f1[k, k];
                for (j = k; j < 2 * n; j++)
                    f1[k, j] = f1[k, j] / x;
                for (i = 0; i < n; i++)
                {
                    if (!(i == k))
                    {
                        x = -f1[i, k];
                        for (j = k; j < 2 * n; j++)
                            f1[i, j] += x * f1[k, j];
                    }
                }
                k++;
            }
            while (k < n);
            if (f) {
                for (i = 0; i < n; i++)
                    for (j = 0; j < n; j++)
                        b[i, j] = 0;
                    return b;
            }
            else {
                for (i = 0; i < n; i++)
                    for (j = 0; j < n; j++)
                        b[i, j] = f1[i, n + j];
                    return b;
            }
        }

        /// <summary>
        /// Divides each used sample by a standard deviation over the used range without subtracting
        /// the mean, so values are rescaled but not centred. The mean divides by wave and the
        /// variance by wave - 1, whatever the offsets. With zero offsets, [1, 2, 3, 4] has mean
        /// 2.5, squared deviations summing to 5 and sd = sqrt(5/3), about 1.291. That gives about
        /// [0.775, 1.549, 2.324, 3.098].
        /// </summary>
        public float[] snv(float[] spect, int wave) {
            //calculate mean spect
            double spectmean = 0.0;
            for (int i = ppreoffset; i < wave - ppostoffset; i++) {
                spectmean = spectmean + spect[i];
            }
            spectmean = spectmean / (double)wave;

            //calculate sd
            double sd = 0.0;
            for (int i = ppreoffset; i < wave - ppostoffset; i++) {
                sd = sd + (spectmean - spect[i]) * (spectmean - spect[i]);
            }
            // A flat range has zero spread; returning early avoids dividing by zero.
            if (sd == 0.0) {
                return spect;
            }
            sd = Math.Sqrt(sd / (wave - 1));
            for (int i = ppreoffset; i < wave - ppostoffset; i++) {
                spect[i] = (float)((spect[i]) / sd);
            }
            return spect;
        }

        /// <summary>
        /// Same statistics as snv, but the mean is subtracted before scaling. With zero offsets,
        /// [1, 2, 3, 4] becomes about [-1.162, -0.387, 0.387, 1.162].
        /// </summary>
        public float[] snvorig(float[] spect, int wave) {
            //calculate mean spect
            double meana = 0.0;
            for (int i = ppreoffset; i < wave - ppostoffset; i++) {
                meana = meana + spect[i];
            }
            meana = meana / (double)wave;

            //calculate sd
            double sd = 0.0;
            for (int i = ppreoffset; i < wave - ppostoffset; i++) {
                sd = sd + (meana - spect[i]) * (meana - spect[i]);
            }
            if (sd == 0.0) {
                return spect;
            }
            sd = Math.Sqrt(sd / (wave - 1));
            for (int i = ppreoffset; i < wave - ppostoffset; i++) {
                spect[i] = (float)((spect[i] - meana) / sd);
            }
            return spect;
        }

        /// <summary>
        /// Applies snv inside a sliding window of ww samples and keeps each window's centre. The
        /// first and last ww/2 outputs come from the single window at each end. snv scales and
        /// returns b itself, so b is refilled before every call. It reads spect.Length rather than
        /// wave and needs spect.Length &gt;= ww. Example: length 10 and ww = 5 fill a[0..1] from
        /// the first window and a[2..7] from centred windows. a[7..9] then come from the last
        /// window, which overwrites a[7].
        /// </summary>
        public float[] snvmov(float[] spect, int wave, int ww) {
            float[] a = new float[spect.Length];
            float[] b = new float[ww];
            float[] c;
            int i, j, k;

            for (i = 0; i < ww; i++) {
                b[i] = spect[i];
            }

            c = snv(b, ww);
            for (i = 0; i < ww / 2; i++) {
                a[i] = c[i];
            }

            for (j = ww / 2; j < spect.Length - ww / 2; j++) {
                for (k = 1; k < ww; k++) {
                    // Copies the window from spect before appending the last sample, so b holds
                    // spect[j - ww/2 .. j + ww/2].
                    b[k - 1] = spect[j - ww / 2 + k - 1];
                }
                b[ww - 1] = spect[j + ww / 2];
                c = snv(b, ww);
                a[j] = c[ww / 2];
            }

            for (i = spect.Length - ww; i < spect.Length; i++) {
                b[i - (spect.Length - ww)] = spect[i];
            }

            c = snv(b, ww);
            for (i = ww / 2; i < ww; i++) {
                a[i + (spect.Length - ww)] = c[i];
            }
            return a;
        }

        /// <summary>
        /// Removes a straight line and then a quadratic term from the used range, with x as the
        /// index centred on (wave - 1)/2. The line comes from closed-form least-squares sums using
        /// count wave. The residuals are then fitted to x squared alone, through the origin, and
        /// that part is subtracted. Example with wave 5 and zero offsets: x runs from -2 to 2, so
        /// sx = 0 and sx2 = 10. Spectrum [1..5] then gives slope 1 and intercept 3, so every
        /// residual and output value is 0.
        /// </summary>
        public float[] detrend(float[] spect, int wave) {
            float[] x = new float[wave];
            float[] x2 = new float[wave];
            double[] x4 = new double[wave];
            double sx2x2;
            double beta11;
            double[] z1 = new double[wave];
            double sx = 0;
            double sx2 = 0;
            double sx2x24 = 0;
            double sxx214 = 0;
            double sxx12 = 0;
            double sxz12 = 0;
            double beta1;
            double beta0;
            for (int i = ppreoffset; i < wave - ppostoffset; i++) {
                x[i] = i - (wave - 1f) / 2f;
                x2[i] = x[i] * x[i];
                x4[i] = x2[i] * x2[i];
                sx = sx + x[i];
                sx2 = sx2 + x2[i];
                sx2x24 = sx2x24 + x2[i] * x2[i];
                sxx214 = sxx214 + spect[i];
                sxx12 = sxx12 + spect[i] * spect[i];
                sxz12 = sxz12 + spect[i] * x[i];
            }
            // With a single sample, both numerator and denominator are 0, so both coefficients
            // become NaN.
            beta1 = (wave * sxz12 - sx * sxx214) / (wave * sx2 - sx * sx);
            beta0 = (sxx214 - beta1 * sx) / wave;
            sx2x2 = 0;
            for (int i = ppreoffset; i < wave - ppostoffset; i++) {
                z1[i] = spect[i] - (x[i] * beta1 + beta0);
                sx2x2 = sx2x2 + z1[i] * x2[i];
            }
            // Coefficient of x squared on the residuals: sum(z1*x^2) divided by sum(x^4).
            sx2x2 = sx2x2 / sx2x24;
            for (int i = ppreoffset; i < wave - ppostoffset; i++) {
                spect[i] = (float)z1[i] - (float)x2[i] * (float)sx2x2;
            }
            return spect;
        }

        /// <summary>
        /// Starts from the straight line between the first and last used samples. It then
        /// repeatedly pins the baseline to the sample lying furthest below it, re-interpolating
        /// through icr, until no used sample lies below. Finally each used sample becomes (spect -
        /// baseline) / baseline, or 0 where the baseline is 0, so every pinned point ends at 0.
        /// </summary>
        public float[] cr(float[] spect, int wave) {
            //https://publish.illinois.edu/spectralmodeling/background-knowledge/baseline/#:~:text=The%20iterative%20baseline%20method%20provides,fit%20the%20polynomial%20to%20h.
            //Define a line through the endpoints of the spectrum, yn = a0 + a1n . In our example, x0 = lo and xN = hi.
            //  The y coordinate of the baseline at each point n is y n = y lo + (n – lo ) (y hi )–(y lo )) / ( hi – lo))
            //2.Subtract the linear baseline from the spectrum, by computing an array:
            //3.free to set all of the baseline points between hi and hi' to 0.
            //free to set all of the baseline points between lo' and lo to 0.
            //repeat recursively until the fit yields a perfect match with the point pointed to by imin

            double[] baseline = new double[wave];
            double[] spect1 = new double[wave];
            // loc flags pinned baseline points; both ends of the used range start pinned.
            int[] loc = new int[wave];
            // min starts at 0, so minpos moves only to a sample below the line; if none lies
            // below, it stays 0.
            double min = 0.0;
            int minpos = 0;


            loc[ppreoffset] = 1;
            loc[wave - 1 - ppostoffset] = 1;
            for (int i = ppreoffset; i < wave - ppostoffset; i++) {
                // First-pass straight line across the used range; fraction (i - ppreoffset) /
                // (wave - 1 - ppostoffset - ppreoffset) runs from 0 at ppreoffset up to 1 at the
                // last used index.
                baseline[i] = spect[ppreoffset] + (float)((float)(i - ppreoffset) / (float)(wave - 1 - ppostoffset - ppreoffset)) * (spect[wave - 1 - ppostoffset] - spect[ppreoffset]);
                spect1[i] = spect[i] - baseline[i];
                if (spect1[i] < min) {
                    minpos = i;
                    min = spect1[i];
                }
            }

            loc[minpos] = 1;
            // Matrix.Min scans the whole array, including entries outside the used range, which
            // stay 0. Each pass pins the current lowest point, where the residual becomes 0.
            while (Accord.Math.Matrix.Min(spect1) < 0) {
                // icr rewrites baseline in place, so the final division uses the refined baseline.
                spect1 = icr(spect, baseline, loc, wave, minpos);
                min = 0.0;
                for (int i = ppreoffset; i < wave - ppostoffset; i++) {
                    if (spect1[i] < min) {
                        minpos = i;
                        min = spect1[i];
                    }
                };
            }
            for (int i = ppreoffset; i < wave - ppostoffset; i++) {
                if (baseline[i] == 0)
                    spect[i] = 0;
                else spect[i] = (spect[i] - (float)baseline[i]) / (float)baseline[i];
            }
            return spect;
        }

        /// <summary>
        /// Pins the baseline (mspect, changed in place) to the spectrum at minpos1 and marks that
        /// point in loc. It then redraws straight segments from the nearest pinned point on each
        /// side to the new point. Returns spect minus the updated baseline over the used range,
        /// with zeros elsewhere.
        /// </summary>
        public double[] icr(float[] spect, double[] mspect, int[] loc, int wave, int minpos1) {
            double[] spect1 = new double[wave];
            loc[minpos1] = 1;
            mspect[minpos1] = spect[minpos1];
            int minpos2 = ppreoffset;
            for (int i = minpos1 - 1; i > ppreoffset; i--){
                if (loc[i] == 1)
                {
                    minpos2 = i;
                    break;
                };
            }
            // Defaults to one past the used range. This default is reached only when minpos1 is
            // the last used index, and then the right-hand segment loop is empty.
            int minpos3 = wave - ppostoffset;
            for (int i = minpos1 + 1; i < wave - ppostoffset; i++)
            {
                if (loc[i] == 1)
                {
                    minpos3 = i;
                    break;
                };
            }
            // Linear interpolation example: with neighbour 2 and new point 6, index 4 has fraction
            // 2/4 = 0.5 and lies halfway between the two baseline values.
            for (int i = minpos2 + 1; i < minpos1; i++)
            {
                mspect[i] = mspect[minpos2] + (float)((float)(i - minpos2) / (float)(minpos1 - minpos2)) * (mspect[minpos1] - mspect[minpos2]);
            }
            for (int j = minpos1 + 1; j < minpos3; j++)
            {
                mspect[j] = mspect[minpos1] + (float)((float)(j - minpos1) / (float)(minpos3 - minpos1)) * (mspect[minpos3] - mspect[minpos1]);
            }
            for (int i = ppreoffset; i < wave - ppostoffset; i++)
            {
                spect1[i] = spect[i] - mspect[i];
            }
            return spect1;
        }

        /// <summary>
        /// Centres all wave samples on their mean and divides by the square root of the sum of
        /// squares of the raw, uncentred values. Example: [1, 2, 3] has mean 2 and sum of squares
        /// 14, giving about [-0.267, 0, 0.267]. An all-zero spectrum is returned unchanged.
        /// </summary>
        public float[] normalize(float[] spect, int wave) {
            //calculate mean spect
            double spectmean = 0.0;
            double sum = 0;
            for (int i = 0; i < wave; i++) {
                spectmean = spectmean + spect[i];
                sum = sum + spect[i] * spect[i];
            }
            spectmean = spectmean / (double)wave;

            //calculate sum of squares

            if (sum == 0.0) {
                return spect;
            }
            sum = Math.Sqrt(sum);
            for (int i = 0; i < wave; i++) {
                spect[i] = (float)((spect[i] - spectmean) / sum);
            }
            return spect;
        }

        /// <summary>
        /// Standardises each wavelength against per-wavelength statistics, so 5 with mean 3 and sd
        /// 2 becomes 1. Where Xsd is 0, the value is only centred.
        /// </summary>
        public float[] autoscale(float[] spect, float[] Xmean, float[] Xsd, int wave) {
            for (int i = 0; i < wave; i++) {
                if (Xsd[i] == 0) spect[i] = (float)(spect[i] - Xmean[i]);
                else spect[i] = (float)((spect[i] - Xmean[i]) / Xsd[i]);
            }
            return spect;
        }

        /// <summary>
        /// Weighted form of snvorig: each sample counts toward the mean and the squared-deviation
        /// sum in proportion to w[i], while the totals still divide by wave and wave - 1. With
        /// every w[i] equal to 1, it matches snvorig.
        /// </summary>
        public float[] vsn(float[] spect, float[] w, int wave) {
            //calculate mean spect
            double spectmean = 0.0;
            for (int i = ppreoffset; i < wave - ppostoffset; i++) {
                spectmean = spectmean + spect[i]*w[i];
            }
            spectmean = spectmean / (double)wave;

            //calculate sd
            double sd = 0.0;
            for (int i = ppreoffset; i < wave - ppostoffset; i++) {
                sd = sd + (spectmean - spect[i]) * (spectmean - spect[i]) * w[i];
            }
            if (sd == 0.0) {
                return spect;
            }
            sd = Math.Sqrt(sd / (wave - 1));
            for (int i = ppreoffset; i < wave - ppostoffset; i++) {
                spect[i] = (float)((spect[i] - spectmean) / sd);
            }
            return spect;
        }

    }
}

/*
 * Turns the measured spectra in a Spectra object (ns samples by nw points) into per-constituent
 * predictions and leaves the results in instance arrays such as l_erg, l_H, l_nH, l_Neighbor and
 * l_scores. Each calculate method rebuilds those arrays for the current sample count and then, per
 * sample and constituent, sends the spectrum through the same front end: optional standard-file
 * matching, spline resampling onto the model grid, a power transform and pretreatment. The PLS,
 * PCA, MLR, SVM and ANN methods then apply their own model. In calculate and calculateMLR,
 * equation constituents reuse the results of constituents listed before them, so constituent order
 * matters. calculateLOCAL hands the work to a background worker, and calculateScript delegates
 * prediction to a Python script.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Accord;
using Microsoft.Scripting.Hosting;

namespace GarteTix
{
    public partial class PredictionNew
    {
        /// <summary>
        /// Returns -1 when the file does not exist. Otherwise it opens the file, reads its first
        /// two bytes and returns 0, so a non-negative result only shows that the file could be
        /// opened and read. The bytes read are not examined.
        /// </summary>
        public int ReadCPF(string filename)
        {
            // Scratch buffer for the two-byte read. Nothing reads it afterwards.
            byte[] dummy16 = new byte[2];
            if (File.Exists(filename) == false)
            {
                return -1;
            }
            else
            {
                // FileShare.ReadWrite lets this open succeed while another process has the file
                // open for writing.
                FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                fs.Seek(0L, SeekOrigin.Begin);
                fs.Read(dummy16, 0, 2);
                fs.Close();
                return 0;
            }
        }

        /// <summary>
        /// PLS prediction. For each sample and spectral constituent it stores, per factor count,
        /// the prediction, the scores, an averaged leverage H, the distance to and name of the
        /// nearest calibration sample, and an RMS spectral residual. Equation constituents get a
        /// single value. Always returns 0.
        /// </summary>
        public int calculate(Spectra spc)
        {
            // Reused buffer that holds the raw row of the current sample. It is refilled for each
            // sample.
            float[] spect = new float[spc.nw];
            // Results are jagged as [sample][constituent][factor]. l_ergs is the exception: its
            // last level has one entry per cross-validation group.
            this.l_erg = new float[spc.ns][][];
            this.l_ergs = new float[spc.ns][][];
            this.l_H = new float[spc.ns][][];
            this.l_nH = new float[spc.ns][][];
            this.l_Neighbor = new string[spc.ns][][];
            this.l_scores = new float[spc.ns][][];
            this.e = new double[spc.ns][][];
            // Local residual vectors per sample and constituent, used only for the
            // standard-uncertainty step.
            double[][][] dariku = new double[spc.ns][][];
            for (int i = 0; i < spc.ns; i++)
            {
                this.l_erg[i] = new float[this.nc][];
                this.l_ergs[i] = new float[this.nc][];
                this.l_H[i] = new float[this.nc][];
                this.l_nH[i] = new float[this.nc][];
                this.l_Neighbor[i] = new string[this.nc][];
                this.l_scores[i] = new float[this.nc][];
                this.e[i] = new double[this.nc][];
                dariku[i] = new double[this.nc][];
                // Copies row i of the two-dimensional spectrum array into the flat buffer.
                for (int j = 0; j < spc.nw; j++)
                    spect[j] = spc.l_spect[i, j];
                for (int j = 0; j < this.nc; j++)
                {
                    float ans = 0.0f;
                    // fact[j] is the number of factors stored for constituent j, so entry ii holds
                    // the result for a model with ii + 1 factors.
                    this.l_erg[i][j] = new float[this.fact[j]];
                    this.l_ergs[i][j] = new float[this.cvg[j]];
                    this.l_H[i][j] = new float[this.fact[j]];
                    this.l_nH[i][j] = new float[this.fact[j]];
                    this.l_Neighbor[i][j] = new string[this.fact[j]];
                    this.l_scores[i][j] = new float[this.fact[j]];
                    this.e[i][j] = new double[this.fact[j]];
                    // check alligator
                    bool newAlligatorVersion = false;
                    try
                    {
                        // Takes the version text starting two characters before the first dot,
                        // then compares its dot-separated parts in order. Any parse failure or
                        // missing part leaves newAlligatorVersion false, so spectral residuals are not
                        // deflated.
                        string versionText = this.Alligator_version[j].Substring(this.Alligator_version[j].IndexOf(".") - 2);
                        string[] versionParts = versionText.Trim().Split('.');
                        if (Int32.Parse(versionParts[0]) > 0) newAlligatorVersion = true;
                        else if (Int32.Parse(versionParts[1]) != 12) newAlligatorVersion = Int32.Parse(versionParts[1]) > 12;
                        else if (Int32.Parse(versionParts[2]) != 5) newAlligatorVersion = Int32.Parse(versionParts[2]) > 5;
                        else if (Int32.Parse(versionParts[3]) > 40) newAlligatorVersion = true;
                        else newAlligatorVersion = false;
                    }
                    catch (Exception)
                    {
                    }
                    // A positive eqa_ns[j] marks a spectral model. Otherwise the constituent is
                    // computed from an equation over earlier results.
                    if (this.eqa_ns[j] > 0)
                    {
                        // common variable
                        float ssw = spc.sw;
                        // ssw, sew, swi, nssw and ndcj always describe the grid of the working
                        // spectrum specta, and each preprocessing step below updates them
                        // together.
                        float sew = spc.ew;
                        float swi = spc.wi;
                        int nssw = spc.nw;
                        int ndcj = spc.nw1;
                        float[] specta = new float[spc.nw];
                        for (int ii = 0; ii < nssw; ii++)
                            specta[ii] = spect[ii];
                        // std file calibration
                        if (this.std_flag[j])
                        {
                            // Replaces the working spectrum and its whole grid description with
                            // the result of matching against the standard file.
                            STDans st = this.matchstdspc(spect, spc.sw, spc.ew, spc.wi, spc.nw, j, nssw, ssw, sew, swi, ndcj);
                            specta = st.specta;
                            nssw = st.wave;
                            ssw = st.ssw;
                            sew = st.sew;
                            swi = st.swi;
                            ndcj = st.dcj;
                        }
                        // SpLine
                        if (Math.Abs(this.sw[j] - ssw) < 0.01 && Math.Abs(sew - this.ew[j]) < 0.01 && Math.Abs(swi - this.wi[j]) < 0.01)
                        {
                            // no need to interpolate
                        }
                        else
                        {
                            // Runs only when the start, end or interval differs from the model's
                            // by 0.01 or more. Afterwards the working spectrum lies on exactly the
                            // model's grid, whatever grid it had before.
                            STDans result = this.SpLine(specta, ssw, swi, nssw, this.sw[j], this.wi[j], this.nw[j], ndcj);
                            specta = result.specta;
                            ndcj = result.dcj;
                            nssw = this.nw[j];
                            ssw = this.sw[j];
                            sew = this.ew[j];
                            swi = this.wi[j];
                        }
                        // ndcj is set to the model's value regardless of what matching or
                        // resampling returned.
                        ndcj = this.nw1[j];
                        // norm
                        Console.Out.WriteLine("spc " + spc.nw1.ToString() + " mdl " + this.nw1[j].ToString() + " used: " + ndcj.ToString());
                        // OI
                        char[] dummyoi = new char[nssw];
                        // Clears the mask buffer and raises every point to transx[j]. For example,
                        // 0.5 takes the square root and 1 leaves the spectrum unchanged.
                        for (int ii = 0; ii < nssw; ii++)
                        {
                            dummyoi[ii] = '\0';
                            specta[ii] = (float)Math.Pow(specta[ii], this.transx[j]);
                        }
                        // A copy: with no pretreatment the result is specta itself, which the
                        // deflation below changes.
                        float[] norm = (float[])this.pretreatment(specta, nssw, j, ndcj).Clone();
                        // Copies the model mask for the first nssw - preoffset points. Any later
                        // points stay '\0', and both '\0' and '0' mean a point is excluded.
                        for (int ii = 0; ii < nssw - this.preoffset; ii++)
                            dummyoi[ii] = this.oi[j][ii];
                        // Factor
                        float[] scores = new float[this.fact[j]];
                        // The shared H field is reset per constituent and accumulates over the
                        // factor loop below.
                        this.H = 0.0f;
                        // This local e shadows the field of the same name. It holds one running
                        // squared distance per calibration sample, summed over factors.
                        float[] e = new float[this.calsamples[j].Length];
                        int dcj = 0;
                        // Restarts the working spectrum from the pretreated one, so deflation
                        // below begins from undeflated data.
                        for (int ii = 0; ii < nssw; ii++)
                            specta[ii] = norm[ii];
                        for (int ii = 0; ii < this.fact[j]; ii++)
                        {
                            // ans restarts at the intercept of the (ii + 1)-factor model, and
                            // bs[j][ii] is that model's own coefficient vector, so predictions are
                            // not summed across factor counts.
                            ans = this.b0[j][ii];
                            // This fires when ii equals factor[j] - 1, which is the selected factor
                            // itself. It fills every cross-validation group entry with the
                            // intercept of that factor.
                            if (this.factor[j] == ii + 1)
                            {
                                for (int jj = 0; jj < this.cvg[j]; jj++)
                                    this.l_ergs[i][j][jj] = this.b0[j][ii];
                            }
                            // PLS-1 calculation
                            int nx = 0;
                            // Reset for every factor count. A calibration sample becomes the
                            // neighbour only if its accumulated distance falls below 10000. If
                            // none does, the name stays empty and the stored distance is 10000 /
                            // (ii + 1).
                            float nearestDistance = 10000.0f;
                            string nearestName = "";
                            // ij walks the full spectrum while nx counts only unmasked points, and
                            // nx indexes the compact model vectors bs, rplsw, pls1mean, weights
                            // and loadings.
                            for (int ij = 0; ij < this.nw[j]; ij++)
                            {
                                // masked area
                                if (dummyoi[ij] != '0' && dummyoi[ij] != '\0')
                                {
                                    // The prediction always uses norm, while the score uses
                                    // specta, which has been deflated by earlier factors when
                                    // newAlligatorVersion is set.
                                    ans += norm[ij] * this.bs[j][ii][nx] * this.rplsw[j][nx];
                                    scores[ii] = scores[ii] + (specta[ij] * this.rplsw[j][nx] - this.pls1mean[j][nx]) * this.weights[j][ii][nx];
                                    nx++;
                                }
                            }
                            // dcj becomes the number of unmasked points. It is the same for every
                            // factor and sizes the residual arrays below.
                            dcj = nx;
                            // new neighbor calculation
                            if (newAlligatorVersion)
                            {
                                // Subtracts this factor's score times its loading from the
                                // unmasked points, so the next factor's score is taken from the
                                // residual. Without this flag every score is computed from the
                                // undeflated spectrum.
                                nx = 0;
                                for (int ij = 0; ij < this.nw[j]; ij++)
                                {
                                    // masked area
                                    if (dummyoi[ij] != '0' && dummyoi[ij] != '\0')
                                    {
                                        specta[ij] = specta[ij] - scores[ii] * this.loadings[j][ii][nx];
                                        nx++;
                                    }
                                }
                            }
                            // When the model was built on log10 values, the prediction is
                            // converted back with 10^ans.
                            if (this.logValue[j])
                                ans = (float)Math.Pow(10.0, ans);
                            // Slope Bias
                            ans = ans * this.slope[j] - this.eqa_mean[j] * (this.slope[j] - 1.0f);
                            ans += this.bias[j];
                            // With zeroing on, any negative result is replaced by 0.001.
                            if (this.zeroing && ans < 0.0)
                                ans = 0.001f;
                            this.l_erg[i][j][ii] = ans;
                            this.l_scores[i][j][ii] = scores[ii];
                            // h index
                            this.H += scores[ii] * scores[ii] * this.r[j][ii];
                            this.l_H[i][j][ii] = this.H / (ii + 1);
                            // nh index
                            if (this.calsamples[j].Length == 0)
                            {
                                // With no calibration samples there is no neighbour. The distance
                                // is 0 and the name stays empty.
                                nearestDistance = 0.0f;
                            }
                            else
                            {
                                for (int si = 0; si < this.calsamples[j].Length; si++)
                                {
                                    // cscores[j] is indexed [factor][sample] here. Because e[si]
                                    // is never reset, the distance at factor ii covers factors 0
                                    // through ii.
                                    e[si] = e[si] + (scores[ii] - this.cscores[j][ii][si]) * (scores[ii] - this.cscores[j][ii][si]) * this.r[j][ii];
                                    if (e[si] < nearestDistance)
                                    {
                                        nearestDistance = e[si];
                                        nearestName = this.calsamples[j][si];
                                    }
                                }
                            }
                            // Divided by the factor count in the same way as H.
                            this.l_nH[i][j][ii] = nearestDistance / (ii + 1);
                            this.l_Neighbor[i][j][ii] = nearestName;
                        }
                        // Standard Uncertainty
                        float[] fitted = new float[dcj];
                        dariku[i][j] = new double[dcj];
                        for (int ii = 0; ii < this.fact[j]; ii++)
                        {
                            for (int jj = 0; jj < dcj; jj++)
                                fitted[jj] += scores[ii] * this.loadings[j][ii][jj];
                            int nx = 0;
                            for (int jj = 0; jj < this.nw[j]; jj++)
                            {
                                if (dummyoi[jj] != '0' && dummyoi[jj] != '\0')
                                {
                                    // Residual between the reconstruction and the mean-centred
                                    // pretreated value at the same unmasked position.
                                    dariku[i][j][nx] = fitted[nx] - (norm[jj] - this.pls1mean[j][nx]);
                                    nx++;
                                }
                            }
                            for (int jj = 0; jj < dcj; jj++)
                                this.e[i][j][ii] += dariku[i][j][jj] * dariku[i][j][jj];
                            // Root of the residual sum of squares over dcj - (ii + 1) degrees of
                            // freedom. For example, 100 points, 3 factors and a sum of 9.7 give
                            // √0.1 ≈ 0.316. When dcj equals ii + 1 the double division yields
                            // infinity or NaN.
                            this.e[i][j][ii] = Math.Sqrt(this.e[i][j][ii] / (dcj - (ii + 1)));
                        }
                    }
                    else
                    {
                        // Equation path: the formula text for this constituent is prepared for
                        // evaluation.
                        string eqa_command = this.eqaformular[j];
                        eqa_command = this.SY_Prepare(eqa_command);
                        // Each earlier constituent's name, with a space on each side, is replaced
                        // by its result at its selected factor count factor[k]. Only constituents
                        // before j can be referenced.
                        for (int k = 0; k < j; k++)
                            eqa_command = eqa_command.Replace(" " + this.nameeqa[k] + " ", " " + this.l_erg[i][k][this.factor[k] - 1].ToString() + " ");
                        eqa_command = this.SY_PrepareIF(eqa_command);
                        try
                        {
                            // Any exception from evaluation yields 999.999, which still passes
                            // through slope, bias and zeroing.
                            ans = (float)this.SY_Execute(eqa_command);
                        }
                        catch (Exception)
                        {
                            ans = 999.999f;
                        }
                        ans = ans * this.slope[j] - this.eqa_mean[j] * (this.slope[j] - 1.0f);
                        ans += this.bias[j];
                        if (this.zeroing && ans < 0.0)
                            ans = 0.001f;
                        // Only the first entry is written, and the rest of l_erg[i][j] keeps its
                        // zero initial values.
                        this.l_erg[i][j][0] = ans;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// PCA projection with the settings of constituent 0. It fills one score, averaged
        /// leverage, nearest calibration neighbour and RMS residual per sample and component, all
        /// as single-element arrays indexed [sample][component][0]. l_erg is not touched. Always
        /// returns 0.
        /// </summary>
        public int calculatePCA(Spectra spc)
        {
            // calc[i][k] accumulates the score of sample i on component k.
            double[][] calc = new double[spc.ns][];
            this.l_H = new float[spc.ns][][];
            this.l_nH = new float[spc.ns][][];
            this.l_Neighbor = new string[spc.ns][][];
            this.l_scores = new float[spc.ns][][];
            this.ee = new double[spc.ns][][];
            this.e = new double[spc.ns][][];
            for (int i = 0; i < spc.ns; i++)
            {
                calc[i] = new double[this.Eigenvalues.Length];
                this.l_H[i] = new float[this.Eigenvalues.Length][];
                this.l_nH[i] = new float[this.Eigenvalues.Length][];
                this.l_Neighbor[i] = new string[this.Eigenvalues.Length][];
                this.ee[i] = new double[this.Eigenvalues.Length][];
                this.e[i] = new double[this.Eigenvalues.Length][];
                float[] spect = new float[spc.nw];
                float[] fitted = new float[spc.nw];
                for (int j = 0; j < spc.nw; j++)
                    spect[j] = spc.l_spect[i, j];
                float ssw = spc.sw;
                float sew = spc.ew;
                float swi = spc.wi;
                int nssw = spc.nw;
                int ndcj = spc.nw1;
                // All preprocessing and masking in this method uses constituent 0.
                int cnumber = 0;
                // std file calibration
                if (this.std_flag[cnumber])
                {
                    STDans result = this.matchstdspc(spect, ssw, sew, swi, nssw, cnumber, nssw, ssw, sew, swi, ndcj);
                    spect = result.specta;
                    nssw = result.wave;
                    ssw = result.ssw;
                    sew = result.sew;
                    swi = result.swi;
                    ndcj = result.dcj;
                }
                // SpLine
                if (Math.Abs(this.sw[cnumber] - ssw) < 0.01 && Math.Abs(sew - this.ew[cnumber]) < 0.01 && Math.Abs(swi - this.wi[cnumber]) < 0.01)
                {
                    // no need to interpolate
                }
                else
                {
                    STDans result = this.SpLine(spect, ssw, swi, nssw, this.sw[cnumber], this.wi[cnumber], this.nw[cnumber], ndcj);
                    spect = result.specta;
                    ndcj = result.dcj;
                    nssw = this.nw[cnumber];
                    ssw = this.sw[cnumber];
                    sew = this.ew[cnumber];
                    swi = this.wi[cnumber];
                }
                ndcj = this.nw1[cnumber];

                for (int ii = 0; ii < nssw; ii++)
                    spect[ii] = (float)Math.Pow(spect[ii], this.transx[cnumber]);
                // The pretreated spectrum on the model grid. Only points passing pcaoi are used
                // below.
                float[] norm = this.pretreatment(spect, nssw, cnumber, ndcj);
                int x = 0;
                // bo stays true only when pcaoi has no active point in the model range. Because
                // pcaoi is a field, the mask is built for the first sample and later samples reuse
                // it.
                bool bo = true;
                for (int ii = 0; ii < this.nw[cnumber]; ii++)
                {
                    if (this.pcaoi[ii] != '0' && this.pcaoi[ii] != '\0')
                        bo = false;
                }
                if (bo)
                {
                    // A point is kept when its offset from preoffset is a multiple of rf, it lies
                    // before nw - postoffset, its wavelength ssw + ii·swi lies within
                    // range[0]..range[5], and it is outside the gaps (range[1], range[2]) and
                    // (range[3], range[4]). Example: preoffset 2 and rf 3 give candidates 2, 5, 8
                    // and so on.
                    for (int ii = this.preoffset; ii < this.nw[cnumber]; ii++)
                    {
                        // masking
                        if ((ii - this.preoffset) % this.rf[cnumber] == 0 && ii < this.nw[cnumber] - this.postoffset && ssw + ii * swi >= this.range[cnumber][0] && ssw + ii * swi <= this.range[cnumber][5] && (ssw + ii * swi <= this.range[cnumber][1] || ssw + ii * swi >= this.range[cnumber][2]) && (ssw + ii * swi <= this.range[cnumber][3] || ssw + ii * swi >= this.range[cnumber][4]))
                            this.pcaoi[ii] = '1';
                        else
                            this.pcaoi[ii] = '0';
                    }
                }
                // Each score is the sum over unmasked points of the centred value, divided by
                // pcasd when that exceeds 1e-7, times weights[k][point][0]. Here weights is
                // indexed by component first, unlike the PLS path.
                for (int k = 0; k < this.Eigenvalues.Length; k++)
                {
                    this.l_H[i][k] = new float[1];
                    this.l_nH[i][k] = new float[1];
                    this.l_Neighbor[i][k] = new string[1];
                    this.e[i][k] = new double[1];
                    int xii = 0;
                    for (int ii = 0; ii < this.nw[cnumber]; ii++)
                    {
                        // masked area
                        if (this.pcaoi[ii] != '0' && this.pcaoi[ii] != '\0')
                        {
                            if (Math.Abs(this.pcasd[xii]) > 0.0000001)
                                calc[i][k] = calc[i][k] + (norm[ii] - this.pcamean[xii]) / this.pcasd[xii] * this.weights[k][xii][0];
                            else
                                calc[i][k] = calc[i][k] + (norm[ii] - this.pcamean[xii]) * this.weights[k][xii][0];
                            xii++;
                        }
                    }
                    // x ends as the number of unmasked points.
                    x = xii;
                }
                int xi = 0;
                // Adds one component at a time to the reconstruction fitted, then stores the
                // residual against the centred spectrum and its RMS over x - (k + 1) degrees of
                // freedom.
                for (int k = 0; k < calc[i].Length; k++)
                {
                    this.ee[i][k] = new double[this.nw[cnumber]];
                    for (int ii = 0; ii < x; ii++)
                        fitted[ii] += (float)(calc[i][k] * this.weights[k][ii][0]);
                    xi = 0;
                    for (int ii = 0; ii < this.nw[cnumber]; ii++)
                    {
                        // masked area
                        if (this.pcaoi[ii] != '0' && this.pcaoi[ii] != '\0')
                        {
                            // ee[i][k] is freshly allocated and zero, so += acts as an assignment.
                            // Only its first x entries are used.
                            this.ee[i][k][xi] += fitted[xi] - (norm[ii] - this.pcamean[xi]);
                            xi++;
                        }
                    }
                    for (int ii = 0; ii < x; ii++)
                        this.e[i][k][0] += this.ee[i][k][ii] * this.ee[i][k][ii];
                    this.e[i][k][0] = Math.Sqrt(this.e[i][k][0] / (x - (k + 1)));
                }
            }
            // b[i] accumulates score² / eigenvalue over components and is stored as a
            // per-component average. Example: scores 3 and 2 with eigenvalues 9 and 4 give 1, then
            // 2, stored as 1 and 1.
            double[] b = new double[spc.ns];
            for (int i = 0; i < spc.ns; i++)
            {
                this.l_scores[i] = new float[this.Eigenvalues.Length][];
                double nearestDistance = 100000.0;
                string nearestName = "";
                // One running distance per calibration sample of constituent 0.
                float[] q = new float[this.calsamples[0].Length];
                for (int ii = 0; ii < this.Eigenvalues.Length; ii++)
                {
                    this.l_scores[i][ii] = new float[1];
                    this.l_scores[i][ii][0] = (float)calc[i][ii];
                    b[i] = b[i] + calc[i][ii] * calc[i][ii] / this.Eigenvalues[ii];
                    this.l_H[i][ii][0] = (float)(b[i] / (ii + 1));
                }
                for (int ir = 0; ir < this.Eigenvalues.Length; ir++)
                {
                    // The nearest distance is reset for every component count. q still accumulates, so each
                    // minimum uses all components up to ir. Note that cscores here is indexed
                    // [sample][component], unlike the PLS path.
                    nearestDistance = 100000.0;
                    for (int yr = 0; yr < this.calsamples[0].Length; yr++)
                    {
                        // Squared score difference scaled by the eigenvalue, added to that
                        // sample's running total.
                        q[yr] = q[yr] + (float)((calc[i][ir] - this.cscores[0][yr][ir]) * (calc[i][ir] - this.cscores[0][yr][ir]) / this.Eigenvalues[ir]);
                        if (q[yr] < nearestDistance)
                        {
                            nearestDistance = q[yr];
                            nearestName = this.calsamples[0][yr];
                        }
                    }
                    // Averaged over the component count, like the leverage.
                    this.l_nH[i][ir][0] = (float)(nearestDistance / (ir + 1));
                    this.l_Neighbor[i][ir][0] = nearestName;
                }
            }
            return 0;
        }

        /// <summary>
        /// MLR prediction on selected data points of the pretreated spectrum. A normal model sums
        /// centred values times coefficients, a ratio model (nr[j]) sums ratios of two differently
        /// pretreated spectra, and equation constituents behave as in calculate. Always returns 0.
        /// </summary>
        public int calculateMLR(Spectra spc)
        {
            float[] spect = new float[spc.nw];
            this.l_erg = new float[spc.ns][][];
            this.l_H = new float[spc.ns][][];
            this.l_nH = new float[spc.ns][][];
            this.l_Neighbor = new string[spc.ns][][];
            for (int i = 0; i < spc.ns; i++)
            {
                this.l_erg[i] = new float[this.nc][];
                this.l_H[i] = new float[this.nc][];
                this.l_nH[i] = new float[this.nc][];
                this.l_Neighbor[i] = new string[this.nc][];
                for (int j = 0; j < spc.nw; j++)
                    spect[j] = spc.l_spect[i, j];
                for (int j = 0; j < this.nc; j++)
                {
                    float prediction = 0.0f;
                    this.l_erg[i][j] = new float[this.fact[j]];
                    this.l_H[i][j] = new float[this.fact[j]];
                    this.l_nH[i][j] = new float[this.fact[j]];
                    this.l_Neighbor[i][j] = new string[this.fact[j]];
                    // Fresh working copy for each constituent, so one constituent's preprocessing
                    // does not affect the next.
                    float[] specta = new float[spc.nw];
                    for (int ii = 0; ii < spc.nw; ii++)
                        specta[ii] = spect[ii];
                    if (this.eqa_ns[j] > 0)
                    {
                        // common variable
                        float ssw = spc.sw;
                        float sew = spc.ew;
                        float swi = spc.wi;
                        int nssw = spc.nw;
                        int ndcj = spc.nw1;
                        // std file calibration
                        if (this.std_flag[j])
                        {
                            STDans st = this.matchstdspc(spect, spc.sw, spc.ew, spc.wi, spc.nw, j, nssw, ssw, sew, swi, ndcj);
                            specta = st.specta;
                            nssw = st.wave;
                            ssw = st.ssw;
                            sew = st.sew;
                            swi = st.swi;
                            ndcj = st.dcj;
                        }
                        // SpLine
                        if (Math.Abs(this.sw[j] - ssw) < 0.01 && Math.Abs(sew - this.ew[j]) < 0.01 && Math.Abs(swi - this.wi[j]) < 0.01)
                        {
                            // no need to interpolate
                        }
                        else
                        {
                            STDans result = this.SpLine(specta, ssw, swi, nssw, this.sw[j], this.wi[j], this.nw[j], ndcj);
                            specta = result.specta;
                            ndcj = result.dcj;
                            nssw = this.nw[j];
                            ssw = this.sw[j];
                            sew = this.ew[j];
                            swi = this.wi[j];
                        }
                        // nr[j] false selects the plain model.
                        if (!this.nr[j])
                        {
                            // Data pretreatment
                            ndcj = this.nw1[j];
                            for (int ii = 0; ii < nssw; ii++)
                                specta[ii] = (float)Math.Pow(specta[ii], this.transx[j]);
                            float[] norm = this.pretreatment(specta, nssw, j, ndcj);
                            // Factor calculation
                            this.H = 0.0f;
                            // prediction stays on the raw scale and keeps accumulating, so
                            // l_erg[..][factor] uses the first factor + 1 terms with the full
                            // model's coefficients.
                            prediction = this.b0[j][0];
                            // Diagnostic console output, written only for the first two samples.
                            if (i < 2) Console.Out.WriteLine(this.b0[j][0]);
                            for (int factor = 0; factor < this.fact[j]; factor++)
                            {
                                if (i < 2) Console.Out.WriteLine((i + 1).ToString() + "\t" + (factor + 1).ToString() + "\t" + this.dp[j][factor].ToString() + "\t" + norm[this.dp[j][factor] - 1].ToString() + " \t" + this.XMean[j][factor].ToString() + " \t" + this.bs[j][factor][0].ToString());
                                // dp holds 1-based point positions, so a stored 120 reads
                                // norm[119].
                                prediction += (norm[this.dp[j][factor] - 1] - this.XMean[j][factor]) * this.bs[j][factor][0];
                                // The leverage term is added only when a non-zero XSd exists.
                                // Example: value 0.52, mean 0.50 and sd 0.01 add (0.02 / 0.01)² =
                                // 4.
                                if (this.XSd != null && this.XSd[j] != null && this.XSd[j][factor] != 0.0f)
                                    this.H += (norm[this.dp[j][factor] - 1] - this.XMean[j][factor]) * (norm[this.dp[j][factor] - 1] - this.XMean[j][factor]) / (this.XSd[j][factor] * this.XSd[j][factor]);
                                // The stored copy is transformed in place, and prediction itself
                                // stays untransformed for the next term.
                                this.l_erg[i][j][factor] = prediction;
                                this.l_H[i][j][factor] = this.H / (factor + 1);
                                if (this.logValue[j])
                                    this.l_erg[i][j][factor] = (float)Math.Pow(10.0, this.l_erg[i][j][factor]);
                                this.l_erg[i][j][factor] = this.l_erg[i][j][factor] * this.slope[j] - this.eqa_mean[j] * (this.slope[j] - 1.0f);
                                this.l_erg[i][j][factor] = this.l_erg[i][j][factor] + this.bias[j];
                                if (this.zeroing && this.l_erg[i][j][factor] < 0.0)
                                    this.l_erg[i][j][factor] = 0.001f;
                            }
                        }
                        else
                        {
                            // Ratio model: nothing adds to H here, so the stored leverage is 0.
                            ndcj = this.nw1[j];
                            this.H = 0.0f;
                            prediction = this.b0[j][0];
                            for (int factor = 0; factor < this.fact[j]; factor++)
                            {
                                // The two pretreat calls get separate arrays built from the same
                                // data.
                                float[] spectCopy = new float[nssw];
                                for (int ii = 0; ii < nssw; ii++)
                                    spectCopy[ii] = specta[ii];
                                // Numerator and denominator differ only in their derivative order,
                                // gap and smoothing settings for this term.
                                float[] numeratorSpectrum = this.pretreat(specta, 1, nssw, this.scatt[j], this.der[j, 0], this.nder[j][factor], this.ngap[j][factor], this.nsm[j][factor], 0, 0, null, null, ndcj);
                                float[] denominatorSpectrum = this.pretreat(spectCopy, 1, nssw, this.scatt[j], this.der[j, 0], this.dnder[j][factor], this.dngap[j][factor], this.dnsm[j][factor], 0, 0, null, null, ndcj);
                                // Adds a ratio times its coefficient. Example: numerator 0.8,
                                // denominator 0.4 and coefficient 1.5 add 3.0. Both positions are
                                // 1-based.
                                prediction += numeratorSpectrum[this.dp[j][factor] - 1] / denominatorSpectrum[this.dndp[j][factor] - 1] * this.bs[j][factor][0];
                            }
                            if (this.logValue[j])
                                prediction = (float)Math.Pow(10.0, prediction);
                            prediction = prediction * this.slope[j] - this.eqa_mean[j] * (this.slope[j] - 1.0f);
                            prediction += this.bias[j];
                            if (this.zeroing && prediction < 0.0)
                                prediction = 0.001f;
                            // Only the first and last entries are filled, and they are the same
                            // slot when fact[j] is 1. Other entries stay 0.
                            this.l_erg[i][j][0] = prediction;
                            this.l_H[i][j][0] = this.H / this.fact[j];
                            this.l_erg[i][j][this.fact[j] - 1] = prediction;
                            this.l_H[i][j][this.fact[j] - 1] = this.H / this.fact[j];
                        }
                    }
                    else
                    {
                        // Same equation handling as in calculate: earlier results are substituted
                        // by name and evaluation failures yield 999.999.
                        string eqa_command = this.eqaformular[j];
                        eqa_command = this.SY_Prepare(eqa_command);
                        for (int k = 0; k < j; k++)
                            eqa_command = eqa_command.Replace(" " + this.nameeqa[k] + " ", " " + this.l_erg[i][k][this.factor[k] - 1].ToString() + " ");
                        eqa_command = this.SY_PrepareIF(eqa_command);
                        try
                        {
                            prediction = (float)this.SY_Execute(eqa_command);
                        }
                        catch (Exception)
                        {
                            prediction = 999.999f;
                        }
                        prediction = prediction * this.slope[j] - this.eqa_mean[j] * (this.slope[j] - 1.0f);
                        prediction += this.bias[j];
                        if (this.zeroing && prediction < 0.0)
                            prediction = 0.001f;
                        this.l_erg[i][j][0] = prediction;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Starts the LOCAL prediction on a BackgroundWorker with the spectra as its argument.
        /// DoWork runs on a thread-pool thread and progress and completion go to the other two
        /// handlers. The method returns 0 at once, before that work has finished, so results are
        /// not ready on return.
        /// </summary>
        public int calculateLOCAL(Spectra spc)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += new DoWorkEventHandler(this.worker41_DoWork);
            worker.ProgressChanged += new ProgressChangedEventHandler(this.worker41_ProgressChanged);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.worker41_RunWorkerCompleted);
            worker.RunWorkerAsync(spc);
            return 0;
        }

        /// <summary>
        /// SVM prediction with one value per sample and constituent. Every constituent takes the
        /// spectral path, with no equation or zeroing step and no log back-transform. Always
        /// returns 0.
        /// </summary>
        public int calculateSVM(Spectra spc)
        {
            this.running = true;
            float[] spect = new float[spc.nw];
            this.l_erg = new float[spc.ns][][];
            this.l_H = new float[spc.ns][][];
            this.l_nH = new float[spc.ns][][];
            this.l_Neighbor = new string[spc.ns][][];
            for (int i = 0; i < spc.ns; i++)
            {
                this.l_erg[i] = new float[this.nc][];
                this.l_H[i] = new float[this.nc][];
                this.l_nH[i] = new float[this.nc][];
                this.l_Neighbor[i] = new string[this.nc][];
                for (int j = 0; j < spc.nw; j++)
                    spect[j] = spc.l_spect[i, j];
                for (int j = 0; j < this.nc; j++)
                {
                    // erg is reset to a single element for each constituent.
                    this.erg = new float[1];
                    this.l_erg[i][j] = new float[1];
                    this.l_H[i][j] = new float[1];
                    this.l_nH[i][j] = new float[1];
                    this.l_Neighbor[i][j] = new string[1];
                    // common variable
                    int nssw = spc.nw;
                    float ssw = spc.sw;
                    float sew = spc.ew;
                    float swi = spc.wi;
                    int ndcj = spc.nw1;
                    float[] specta = new float[spc.nw];
                    for (int ii = 0; ii < nssw; ii++)
                        specta[ii] = spect[ii];
                    // std file calibration
                    if (this.std_flag[j])
                    {
                        STDans st = this.matchstdspc(spect, spc.sw, spc.ew, spc.wi, spc.nw, j, nssw, ssw, sew, swi, ndcj);
                        specta = st.specta;
                        nssw = st.wave;
                        ssw = st.ssw;
                        sew = st.sew;
                        swi = st.swi;
                        ndcj = st.dcj;
                    }
                    // SpLine
                    if (Math.Abs(this.sw[j] - ssw) < 0.01 && Math.Abs(sew - this.ew[j]) < 0.01 && Math.Abs(swi - this.wi[j]) < 0.01)
                    {
                        // no need to interpolate
                    }
                    else
                    {
                        STDans result = this.SpLine(specta, ssw, swi, nssw, this.sw[j], this.wi[j], this.nw[j], ndcj);
                        specta = result.specta;
                        ndcj = result.dcj;
                        nssw = this.nw[j];
                        ssw = this.sw[j];
                        sew = this.ew[j];
                        swi = this.wi[j];
                    }
                    // norm
                    ndcj = this.nw1[j];
                    float[] norm = this.pretreatment(specta, nssw, j, ndcj);
                    // variable
                    double[] variable;
                    // Constituents whose UID starts with "PCA scores" use PCA scores computed
                    // exactly as in calculatePCA as model input. All others use standardized
                    // masked data points.
                    if (this.UID[j].StartsWith("PCA scores"))
                    {
                        variable = new double[this.Eigenvalues.Length];
                        // Factor PCA SCORES
                        for (int fact = 0; fact < this.Eigenvalues.Length; fact++)
                        {
                            int x = 0;
                            for (int ii = 0; ii < nssw; ii++)
                            {
                                if (this.pcaoi[ii] != '0' && this.pcaoi[ii] != '\0')
                                {
                                    if (Math.Abs(this.pcasd[x]) > 0.0000001)
                                        variable[fact] = variable[fact] + (norm[ii] - this.pcamean[x]) / this.pcasd[x] * this.weights[fact][x][0];
                                    else
                                        variable[fact] = variable[fact] + (norm[ii] - this.pcamean[x]) * this.weights[fact][x][0];
                                    x++;
                                }
                            }
                        }
                    }
                    else
                    {
                        // masking
                        int x = 0;
                        // Counts the inputs. Example: preoffset 2, rf 3, nssw 20 and postoffset 2
                        // keep points 2, 5, 8, 11, 14 and 17, so x is 6.
                        for (int ii = this.preoffset; ii < spc.nw; ii++)
                        {
                            if ((ii - this.preoffset) % this.rf[j] == 0 && ii < nssw - this.postoffset)
                                x++;
                        }
                        variable = new double[x];
                        for (int ii = 0; ii < x; ii++)
                        {
                            // Input ii reads point ii·rf + preoffset, so with the numbers above
                            // input 1 reads point 5. A zero XSd leaves the value only centred.
                            if (this.XSd[j][ii] != 0.0f)
                                variable[ii] = (norm[ii * this.rf[j] + this.preoffset] - this.XMean[j][ii]) / this.XSd[j][ii];
                            else
                                variable[ii] = norm[ii * this.rf[j] + this.preoffset] - this.XMean[j][ii];
                        }
                    }
                    // The SVM score is shifted by YMean[j] before slope and bias are applied.
                    double answer = this.svm[j].Score(variable);
                    answer += this.YMean[j];
                    answer = answer * this.slope[j] - this.eqa_mean[j] * (this.slope[j] - 1.0f);
                    answer += this.bias[j];
                    this.l_erg[i][j][0] = (float)answer;
                }
            }
            return 0;
        }

        /// <summary>
        /// Neural-network prediction. It has the same front end and input choices as calculateSVM,
        /// but inputs are min-max scaled to [0, 1] and the first network output is scaled back to
        /// [YMin, YMax]. Always returns 0.
        /// </summary>
        public int calculateANN(Spectra spc)
        {
            this.running = true;
            float[] spect = new float[spc.nw];
            this.l_erg = new float[spc.ns][][];
            this.l_H = new float[spc.ns][][];
            this.l_nH = new float[spc.ns][][];
            this.l_Neighbor = new string[spc.ns][][];
            for (int i = 0; i < spc.ns; i++)
            {
                this.l_erg[i] = new float[this.nc][];
                this.l_H[i] = new float[this.nc][];
                this.l_nH[i] = new float[this.nc][];
                this.l_Neighbor[i] = new string[this.nc][];
                for (int j = 0; j < spc.nw; j++)
                    spect[j] = spc.l_spect[i, j];
                for (int j = 0; j < this.nc; j++)
                {
                    this.erg = new float[1];
                    this.l_erg[i][j] = new float[1];
                    this.l_H[i][j] = new float[1];
                    this.l_nH[i][j] = new float[1];
                    this.l_Neighbor[i][j] = new string[1];
                    // common variable
                    int nssw = spc.nw;
                    float ssw = spc.sw;
                    float sew = spc.ew;
                    float swi = spc.wi;
                    int ndcj = spc.nw1;
                    float[] specta = new float[spc.nw];
                    for (int ii = 0; ii < nssw; ii++)
                        specta[ii] = spect[ii];
                    // std file calibration
                    if (this.std_flag[j])
                    {
                        STDans st = this.matchstdspc(spect, spc.sw, spc.ew, spc.wi, spc.nw, j, nssw, ssw, sew, swi, ndcj);
                        specta = st.specta;
                        nssw = st.wave;
                        ssw = st.ssw;
                        sew = st.sew;
                        swi = st.swi;
                        ndcj = st.dcj;
                    }
                    // SpLine
                    if (Math.Abs(this.sw[j] - ssw) < 0.01 && Math.Abs(sew - this.ew[j]) < 0.01 && Math.Abs(swi - this.wi[j]) < 0.01)
                    {
                        // no need to interpolate
                    }
                    else
                    {
                        STDans result = this.SpLine(specta, ssw, swi, nssw, this.sw[j], this.wi[j], this.nw[j], ndcj);
                        specta = result.specta;
                        ndcj = result.dcj;
                        nssw = this.nw[j];
                        ssw = this.sw[j];
                        sew = this.ew[j];
                        swi = this.wi[j];
                    }
                    // norm
                    ndcj = this.nw1[j];
                    float[] norm = this.pretreatment(specta, nssw, j, ndcj);
                    // variable
                    double[] variable;
                    if (this.UID[j].StartsWith("PCA scores"))
                    {
                        variable = new double[this.Eigenvalues.Length];
                        // Factor PCA SCORES
                        for (int fact = 0; fact < this.Eigenvalues.Length; fact++)
                        {
                            int x = 0;
                            for (int ii = 0; ii < nssw; ii++)
                            {
                                if (this.pcaoi[ii] != '0' && this.pcaoi[ii] != '\0')
                                {
                                    if (Math.Abs(this.pcasd[x]) > 0.0000001)
                                        variable[fact] = variable[fact] + (norm[ii] - this.pcamean[x]) / this.pcasd[x] * this.weights[fact][x][0];
                                    else
                                        variable[fact] = variable[fact] + (norm[ii] - this.pcamean[x]) * this.weights[fact][x][0];
                                    x++;
                                }
                            }
                        }
                        // scale to scores
                        double[] Minx = new double[this.Eigenvalues.Length];
                        double[] Maxx = new double[this.Eigenvalues.Length];
                        for (int fact = 0; fact < this.Eigenvalues.Length; fact++)
                        {
                            Minx[fact] = 10000.0;
                            Maxx[fact] = -10000.0;
                            for (int ii = 0; ii < this.cscores[j].GetLength(0); ii++)
                            {
                                if (this.cscores[j][ii][fact] < Minx[fact])
                                    Minx[fact] = this.cscores[j][ii][fact];
                                if (this.cscores[j][ii][fact] > Maxx[fact])
                                    Maxx[fact] = this.cscores[j][ii][fact];
                            }
                        }
                        // Linear map from the calibration range to [0, 1]. Example: a score of 5
                        // with range 0 to 10 becomes 0.5.
                        for (int fact = 0; fact < this.Eigenvalues.Length; fact++)
                            variable[fact] = Accord.Math.Vector.Scale(variable[fact], new DoubleRange(Minx[fact], Maxx[fact]), new DoubleRange(0.0, 1.0));
                    }
                    else
                    {
                        // masking
                        int x = 0;
                        for (int ii = this.preoffset; ii < spc.nw; ii++)
                        {
                            if ((ii - this.preoffset) % this.rf[j] == 0 && ii < nssw - this.postoffset)
                                x++;
                        }
                        variable = new double[x];
                        for (int ii = 0; ii < x; ii++)
                            variable[ii] = norm[ii * this.rf[j] + this.preoffset];
                        // Point inputs use the stored per-constituent ranges Minx[j] and Maxx[j]
                        // rather than the calibration scores.
                        for (int ii = 0; ii < x; ii++)
                            variable[ii] = Accord.Math.Vector.Scale(variable[ii], new DoubleRange(this.Minx[j][ii], this.Maxx[j][ii]), new DoubleRange(0.0, 1.0));
                    }
                    // Maps the network output from [0, 1] to [YMin, YMax]. Example: 0.25 with YMin
                    // 10 and YMax 30 gives 15. Only the first output is used.
                    double[] spemod = Accord.Math.Vector.Scale(this.network[j].Compute(variable), new DoubleRange(0.0, 1.0), new DoubleRange(this.YMin[j], this.YMax[j]));
                    spemod[0] = spemod[0] * this.slope[j] - this.eqa_mean[j] * (this.slope[j] - 1.0f);
                    spemod[0] = spemod[0] + this.bias[j];
                    this.l_erg[i][j][0] = (float)spemod[0];
                }
            }
            return 0;
        }

        /// <summary>
        /// Predicts with a Python model script. The script sees nsamples, range (sw, ew, nw) and
        /// samples (one row of values per sample) and sets name, the constituent it predicts, and
        /// prediction, one value per sample, which goes to l_erg[sample][0][0]. Returns name.
        /// </summary>
        public string calculateScript(Spectra spc, ScriptEngine engine, string script)
        {
            // A new scope for each call, so variables from an earlier run do not carry over.
            ScriptScope scope = engine.CreateScope();
            float[][] samples = new float[spc.ns][];
            for (int i = 0; i < spc.ns; i++)
            {
                samples[i] = new float[spc.nw];
                for (int j = 0; j < spc.nw; j++)
                    samples[i][j] = spc.l_spect[i, j];
            }
            scope.SetVariable("nsamples", spc.ns);
            // nw is passed as a float inside the same array as the start and end.
            scope.SetVariable("range", new float[] { spc.sw, spc.ew, spc.nw });
            scope.SetVariable("samples", samples);
            // Runs the script file at the given path against the prepared scope. Script errors
            // propagate to the caller.
            engine.ExecuteFile(script, scope);
            // The script must set prediction to a list with at least ns entries.
            IList<object> prediction = scope.GetVariable<IList<object>>("prediction");
            this.l_erg = new float[spc.ns][][];
            for (int i = 0; i < spc.ns; i++)
                this.l_erg[i] = new[] { new[] { Convert.ToSingle(prediction[i]) } };
            return scope.GetVariable<string>("name");
        }
    }
}

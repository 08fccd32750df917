/*
 * Standardizes spectra onto a model's standard grid and loads PLS calibration models from a binary
 * file, turning loadings, weights and Q values into regression vectors. Per-model arrays indexed
 * by a model slot (sw, ew, wi, nw, sws, ews, wis, nws, mn, mns, sns, std_flag) are shared state:
 * PrepareSTD allocates the standard arrays, checksnmn sets std_flag, and checknireqa reads it to
 * decide whether a spectrum can be standardized. checknireqa's five acceptance cases mirror the
 * branch order of matchstdspc, which resamples or trims a spectrum and then applies the point-wise
 * correction in stdspc. The correction coefficients filestd, filestdb, filestdc and the pds window
 * matrix are single arrays indexed by point, not by slot. ReadCal fills slot 0 of the model arrays
 * and derives bs and b0.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Accord.Math;


/// <summary>
/// Import Bruker prediction models
/// </summary>
namespace GarteTix
{
    public partial class PredictionNew
    {
        /// <summary>
        /// Allocates the per-slot standard arrays with i entries each; it must run before
        /// checksnmn, checknireqa or matchstdspc index them, and calling it again discards earlier
        /// contents.
        /// </summary>
        public void PrepareSTD(int i)
        {
            // wi is reallocated here as well, so any wi values set before this call are lost;
            // checknireqa divides by wi[i], so it must be filled again before use.
            wi = new float[i];
            std_flag = new bool[i];
            nws = new int[i];
            sws = new float[i];
            ews = new float[i];
            wis = new float[i];
            sns = new string[i];
            mns = new string[i];
            TModel = new TModel[i];
        }
        /// <summary>
        /// Decides whether slot i needs a standard spectrum for spc and records that in
        /// std_flag[i]. It returns 0 when no standard is needed or the match is accepted, and -11,
        /// -12 or -13 for a short standard name, a standard built for another model name, or a
        /// spectrum whose mn differs from sns[i].
        /// </summary>
        public int checksnmn(int i, Spectra spc, string stdname)
        {
            // Cleared first so that an early error return or the no-standard path leaves the flag
            // false rather than keeping a value from an earlier spectrum.
            std_flag[i] = false;

            // A standard is needed only when the model's mn is set, non-empty and differs from the
            // spectrum's mn; equal names skip standardization entirely.
            if (mn[i] != null && mn[i] != spc.mn && mn[i].Length > 0) // find corresponding Standard  spectrum 
            {
                if (stdname.Length < 4) return (-11);
                if (mn[i] != mns[i]) return (-12);
                // An empty sns[i] accepts any spectrum name, while a non-empty one must equal
                // spc.mn exactly.
                if (sns[i] == "") { std_flag[i] = true; }
                else
                {
                    if (spc.mn != sns[i]) return (-13);
                    std_flag[i] = true;
                }
            }
            return (0);
        }

        /// <summary>
        /// Applies the quadratic correction in place to every row of spc.l_spect when the
        /// spectrum's sw and ew both lie within 0.01 of the standard range for slot j, returning 0;
        /// otherwise it returns -1 and leaves the data untouched.
        /// </summary>
        public int stdspc(Spectra spc, int j)
        {
            // Only the range ends are compared, not wi or nw, so the caller must ensure spc.nw
            // points line up with the coefficient arrays, which are indexed by point and not by j.
            if (Math.Abs(spc.sw - sws[j]) < 0.01 && Math.Abs(spc.ew - ews[j]) < 0.01)
            {
                for (int k = 0; k < spc.ns; k++)
                {
                    // Each row is copied out, corrected and written back, so the correction sees
                    // only the original values of that row.
                    float[] dat = new float[spc.nw];
                    int xi;
                    for (xi = 0; xi < spc.nw; xi++) dat[xi] = spc.l_spect[k, xi];
                    // Per point x becomes filestdc·x² + filestdb·x + filestd; for example with
                    // coefficients 0, 1.02 and -0.01, an input of 0.5 gives 0.51 − 0.01 = 0.50.
                    for (xi = 0; xi < spc.nw; xi++) dat[xi] = filestdc[xi] * dat[xi] * dat[xi] + filestdb[xi] * dat[xi] + filestd[xi];
                    for (xi = 0; xi < spc.nw; xi++) spc.l_spect[k, xi] = dat[xi];
                }
            }
            else return (-1);
            return (0);
        }
        /// <summary>
        /// Checks that spectrum spc can be predicted by model slot i. Returns -11 or -10 for an x
        /// or y unit mismatch when the model unit is set, -2 when the spectrum does not cover the
        /// model range or grid, -1 when a needed standard cannot be matched, -21 for an
        /// inconsistent nw1, and 0 when accepted.
        /// </summary>
        public int checknireqa(int i, Spectra spc)
        {
            // A null model unit disables that check, so models without unit information accept any
            // spectrum unit.
            if (xUnit[i] != null && spc.xUnit != xUnit[i]) return (-11);
            if (yUnit[i] != null && spc.yUnit != yUnit[i]) return (-10);
            // For an ascending spectrum (sw < ew) it must start no later and end no earlier than
            // the model, within 0.01; a descending one is tested the other way round. It also
            // needs at least nw[i] points and a spacing ratio spc.wi / wi[i] of at most 1.
            if ((!(spc.sw < spc.ew) || (spc.sw - sw[i] <= 0.01) && (spc.ew - ew[i] >= -0.01)) && (!(spc.sw > spc.ew) || (spc.sw - sw[i] >= -0.01) && (spc.ew - ew[i] <= 0.01)) && spc.nw >= nw[i] && spc.wi / wi[i] <= 1)
            {
                // The five accepted cases, in order, are: same range and spacing; standard range
                // lying inside the spectrum and covering the model with the same spacing; same
                // range with a different spacing; inside range with a different spacing; and a
                // spacing ratio of 1 or more when pds is null. They follow the branch order of
                // matchstdspc, so a spectrum accepted here reaches one of its branches.
                if (std_flag[i])
                {
                    // Empty braces mean the case is accepted and control falls through to the nw1
                    // check below.
                    if (Math.Abs(sws[i] - spc.sw) < 0.01 && Math.Abs(spc.ew - ews[i]) < 0.01 && Math.Abs(spc.wi - wis[i]) < 0.01) { }
                    else if ((spc.sw < spc.ew && sws[i] - spc.sw > 0.01 && ews[i] - spc.ew < 0.01 && sws[i] - sw[i] < 0.01 && ews[i] - ew[i] > -0.01 || spc.sw > spc.ew && sws[i] - spc.sw < 0.01 && ews[i] - spc.ew > 0.01 && sws[i] - sw[i] > -0.01 && ews[i] - ew[i] < 0.01) && Math.Abs(spc.wi - wis[i]) < 0.01) { }
                    else if (Math.Abs(sws[i] - spc.sw) < 0.01 && Math.Abs(ews[i] - spc.ew) < 0.01 && wis[i] / wi[i] <= 1 && spc.wi / wis[i] < 1) { }
                    else if ((spc.sw < spc.ew && sws[i] - spc.sw > 0.01 && ews[i] - spc.ew < 0.01 && sws[i] - sw[i] < 0.01 && ews[i] - ew[i] > -0.01 || spc.sw > spc.ew && sws[i] - spc.sw < 0.01 && ews[i] - spc.ew > 0.01 && sws[i] - sw[i] > -0.01 && ews[i] - ew[i] < 0.01) && wis[i] / wi[i] <= 1 && spc.wi / wis[i] < 1) { }
                    else if (spc.wi / wis[i] >= 1 && pds == null) { }
                    else return (-1);
                }

                // Runs only when the spectrum has nw1 set; spectra with nw1 of 0 skip it.
                if (spc.nw1 > 0) // FT-Raman
                {
                    if (spc.nw1 != nw1[i])
                    {
                        // Accepts different nw1 values when sw + nw1·wi agrees exactly, compared
                        // as floats, for spectrum and model; for example 100 + 50·2 and 150 + 25·2
                        // both give 200.
                        if (spc.sw + spc.nw1 * spc.wi == sw[i] + nw1[i] * wi[i]) return (0);
                        if (nw1[i] == 0 && spc.sw + spc.nw1 * spc.wi < sw[i]) return (0);  //this is for blank samples in calibration
                        // Any other nw1 mismatch is rejected.
                        return (-21);
                    }
                }
                return (0);
            }
            else return (-2);
        }


        /// <summary>
        /// Brings origspect onto standard j's grid and corrects it, returning the result with the
        /// grid that now applies (ssw, sew, swi, wave) and dcj remapped to that grid. Parameters
        /// are passed by value, so new values reach the caller only through the returned STDans;
        /// fields not changed by the taken branch carry the input values through.
        /// </summary>
        public STDans matchstdspc(float[] origspect, float swj, float ewj, float wij, int nwj, int j, int wave,
            float ssw, float sew, float swi, int dcj)
        {
            // STDans is a struct, so every field must be assigned before it can be returned.
            STDans srptl;
            srptl.specta = null;
            srptl.ssw = 0;
            srptl.sew = 0;
            srptl.swi = 0;
            srptl.wave = 0;
            srptl.dcj = 0;
            // If no branch matches, this zero-filled array of nwj points is returned as it is.
            float[] spa = new float[nwj];
            // Same range and spacing within 0.01: the spectrum is corrected point for point with
            // no resampling.
            if (Math.Abs(sws[j] - swj) < 0.01 && Math.Abs(ewj - ews[j]) < 0.01 && Math.Abs(wij - wis[j]) < 0.01)
            {
                spa = stdspc(origspect, nwj);
            }
            else if ((swj < ewj && sws[j] - swj > 0.01 && ews[j] - ewj < 0.01 && sws[j] - sw[j] < 0.01 && ews[j] - ew[j] > -0.01
                            || swj > ewj && sws[j] - swj < 0.01 && ews[j] - ewj > 0.01 && sws[j] - sw[j] > -0.01 && ews[j] - ew[j] < 0.01) && Math.Abs(wij - wis[j]) < 0.01) // if the same wi
            {
                // Same spacing, standard range inside the spectrum: points outside the standard
                // range are cut from both ends.
                if (swj < ewj)
                {
                    // The cast truncates; for swj 1000, sws 1010 and wij 2 this gives preskip 5,
                    // and for ewj 2000, ews 1990 postskip 5.
                    preskip = (int)((sws[j] - swj) / wij);
                    postskip = (int)((ewj - ews[j]) / wij);
                }
                else
                {
                    preskip = (int)((swj - sws[j]) / wij);
                    postskip = (int)((ews[j] - ewj) / wij);
                }
                // With nwj 501 and 5 skipped at each end, points 5 to 495 are copied into
                // positions 0 to 490.
                for (int k = 0; k < nwj - preskip - postskip; k++)
                {
                    spa[k] = origspect[k + preskip];
                }
                // wave becomes the trimmed count, 491 in that example, and swi keeps its input
                // value because the spacing is unchanged.
                wave = nwj - preskip - postskip;
                ssw = sws[j];
                sew = ews[j];
                // dcj moves left by preskip and is clamped at 0 when it falls at or before the
                // cut; dcj 12 with preskip 5 becomes 7.
                if (dcj == preskip) dcj = 0;
                else if (dcj < preskip) dcj = 0;
                else if (dcj > preskip) dcj -= preskip;
                // stdspc returns a new array of wave points, so the untrimmed tail of spa is
                // dropped.
                spa = stdspc(spa, wave);
            }
            else if (Math.Abs(sws[j] - swj) < 0.01 && Math.Abs(ews[j] - ewj) < 0.01 && wis[j] / wi[j] <= 1 && wij / wis[j] < 1)
            {
                // Same range but a different spacing: the spectrum is resampled by SpLine from its
                // own grid (swj + k·wij) onto the standard grid (sws[j] + k·wis[j]).
                float[] cubx = new float[nwj];
                float[] cuby = new float[nwj];
                float[] xinterp = new float[nws[j]];
                for (int k = 0; k < nwj; k++)
                {
                    cubx[k] = swj + k * wij;
                    cuby[k] = origspect[k];
                }
                for (int k = 0; k < nws[j]; k++)
                {
                    xinterp[k] = sws[j] + k * wis[j];
                }
                // SpLine's output replaces xinterp, and its values are copied into spa before
                // correction.
                xinterp = SpLine(cubx, cuby, xinterp);
                for (int k = 0; k < nws[j]; k++)
                {
                    spa[k] = (float)xinterp[k];
                }
                spa = stdspc(spa, nws[j]);
                // The first test uses the incoming ssw and swi, while the search below uses swj
                // and wij. Example: swj 1000, wij 2, dcj 10 gives position 1020, which with sws
                // 1000 and wis 4 matches l = 5.
                if (dcj * swi + ssw < sws[j]) dcj = 0;
                else
                {
                    // If no grid point lies within 0.01 of the old position, dcj keeps its old
                    // index.
                    for (int l = 0; l < nws[j]; l++) if (Math.Abs(dcj * wij + swj - (sws[j] + l * wis[j])) < 0.01) { dcj = l; break; }
                }
                // The output now describes the standard grid with nws[j] points.
                wave = nws[j];
                ssw = sws[j];
                sew = ews[j];
                swi = wis[j];
            }
            else if ((swj < ewj && sws[j] - swj > 0.01 && ews[j] - ewj < 0.01 && sws[j] - sw[j] < 0.01 && ews[j] - ew[j] > -0.01
                            || swj > ewj && sws[j] - swj < 0.01 && ews[j] - ewj > 0.01 && sws[j] - sw[j] > -0.01 && ews[j] - ew[j] < 0.01) && wis[j] / wi[j] <= 1 && wij / wis[j] < 1) // different wi but inside
            {
                // Range inside the spectrum with a different spacing; the steps are the same as in
                // the same-range resampling branch.
                float[] cubx = new float[nwj];
                float[] cuby = new float[nwj];
                float[] xinterp = new float[nws[j]];
                for (int k = 0; k < nwj; k++)
                {
                    cubx[k] = swj + k * wij;
                    cuby[k] = origspect[k];
                }
                for (int k = 0; k < nws[j]; k++)
                {
                    xinterp[k] = sws[j] + k * wis[j];
                }
                xinterp = SpLine(cubx, cuby, xinterp);
                for (int k = 0; k < nws[j]; k++)
                {
                    spa[k] = (float)xinterp[k];
                }
                spa = stdspc(spa, nws[j]);
                if (dcj * swi + ssw < sws[j]) dcj = 0;
                else
                {
                    for (int l = 0; l < nws[j]; l++) if (Math.Abs(dcj * wij + swj - (sws[j] + l * wis[j])) < 0.01) { dcj = l; break; }
                }
                wave = nws[j];
                ssw = sws[j];
                sew = ews[j];
                swi = wis[j];
            }
            else if (wij / wis[j] >= 1 && pds == null)
            {
                // Reached only when pds is null and the spectrum is no finer than the standard;
                // the spline result goes straight into correction and dcj is not remapped.
                float[] cubx = new float[nwj];
                float[] cuby = new float[nwj];
                float[] xinterp = new float[nws[j]];
                for (int k = 0; k < nwj; k++)
                {
                    cubx[k] = swj + k * wij;
                    cuby[k] = origspect[k];
                }
                for (int k = 0; k < nws[j]; k++)
                {
                    xinterp[k] = sws[j] + k * wis[j];
                }
                xinterp = SpLine(cubx, cuby, xinterp);
                spa = stdspc(xinterp, nws[j]);
                wave = nws[j];
                ssw = sws[j];
                sew = ews[j];
                swi = wis[j];
            }

            // The struct is filled from the locals, so the updated grid values reach the caller
            // only here.
            srptl.specta = spa;
            srptl.ssw = ssw;
            srptl.sew = sew;
            srptl.swi = swi;
            srptl.wave = wave;
            srptl.dcj = dcj;
            return (srptl);
        }

        /// <summary>
        /// Returns a corrected copy of the first nw points of spect. With pds set, each output
        /// point is filestd[k] plus a weighted sum of neighbours; otherwise it is the same
        /// quadratic used by the Spectra overload.
        /// </summary>
        public float[] stdspc(float[] spect, int nw)
        {
            float[] spa = new float[nw];
            for (int k = 0; k < nw; k++)
            {
                // pds takes precedence: when it is set, the quadratic coefficients filestdb and
                // filestdc are not used.
                if (pds != null)
                {
                    spa[k] = filestd[k];
                    // The window spans k − half_window_width to k + half_window_width, and
                    // neighbours outside 0..nw−1 are skipped; with a half width of 2 at k = 0 only
                    // pds columns 2 to 4 contribute.
                    for (int l = -half_window_width; l < half_window_width + 1; l++)
                        if (((l + k) >= 0) && ((l + k) < nw)) spa[k] += (float)pds[k, l + half_window_width] * spect[l + k];
                }
                else
                    spa[k] = filestdc[k] * spect[k] * spect[k] + filestdb[k] * spect[k] + filestd[k];
            }
            return (spa);
        }

        /// <summary>
        /// Parses the binary model into slot 0 of every array. It returns -1 if the file is
        /// missing, -10 if it cannot be opened, -2 for a bad signature, implausible counts or
        /// regression vectors that cannot be built, -3 for a CAL2 model, and 0 otherwise.
        /// </summary>
        public int ReadCal(string filename)
        {
            // Every model array is replaced by a one-slot array, so a model loaded earlier is
            // discarded even if parsing later fails.
            eqa_ns = new int[1];
            eqa_nw = new int[1];
            nw = new int[1];

            eqa_mean = new float[1];
            YMean = new float[1];
            YMin = new float[1];
            YMax = new float[1];
            sw = new float[1];
            ew = new float[1];
            float[] pqv = null;
            nameeqa = new string[1];
            mn = new string[1];
            factor = new int[1];
            scatt = new int[1];
            scatt2 = new int[1];
            der = new int[1, 5];
            der2 = new int[1, 5];
            mscmean = new float[1][];
            weights = new float[1][][];
            loadings = new float[1][][];
            xUnit = new string[1];
            yUnit = new string[1];
            range = new float[1][];

            // Reusable read buffers of 1, 2, 4, 8 and 16 bytes; each read overwrites the previous
            // contents.
            byte[] b = new byte[1];
            byte[] c = new byte[2];
            byte[] d = new byte[4];
            byte[] f = new byte[8];
            byte[] g = new byte[16];
            if (File.Exists(filename) == false) return (-1);

            FileStream SrcStream;
            // FileShare.ReadWrite lets the file be opened while another process has it open for
            // writing.
            try { SrcStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite); }
            catch (Exception e)
            {
                string tex = e.Message;
                return (-10);
            }
            SrcStream.Seek(0, SeekOrigin.Begin);
            SrcStream.Read(c, 0, 2); //read DATAINFO
            // The file is rejected with -2 only when neither the first nor the second byte equals
            // its expected value.
            if (!(c[0] == 0xd0 || c[1] == 0xcf))
            {
                SrcStream.Close();
                return (-2);
            }

            // First pass: the file is scanned in 128-byte records, and each record whose name
            // matches one of eight entries is stored in rows 0 to 7 of ds.
            SrcStream.Seek(0, SeekOrigin.Begin);
            bool prt = true;
            // Rows 0 to 7 hold the 0x80 marker, dstnum, record position, actsize, the three GUID8
            // words and offO2 in columns 0 to 7; rows 10 to 17 are filled by the second pass.
            int[,] ds = new int[20, 10];
            int p;
            while (SrcStream.Position < SrcStream.Length)
            {
                p = (int)SrcStream.Position;
                // The name is 16 bytes of UTF-16, so at most eight characters, and it is cut at
                // the first NUL unless that NUL is the first character.
                SrcStream.Read(g, 0, 16);
                String a = Encoding.Unicode.GetString(g);
                if (a.IndexOf('\0') > 0) a = a.Substring(0, a.IndexOf('\0'));
                // Fields are read at fixed offsets from the record start p, and one 2-byte value
                // between GUID8c and offO2 is skipped.
                SrcStream.Seek(64 + p, SeekOrigin.Begin);
                SrcStream.Read(c, 0, 2);
                int GUID8a = BitConverter.ToUInt16(c, 0);
                SrcStream.Read(c, 0, 2);
                int  GUID8b = BitConverter.ToUInt16(c, 0);
                SrcStream.Read(c, 0, 2);
                int GUID8c = BitConverter.ToUInt16(c, 0);
                SrcStream.Read(c, 0, 2);
                SrcStream.Read(c, 0, 2);
                int offO2 = BitConverter.ToUInt16(c, 0);
                SrcStream.Seek(116 + p, SeekOrigin.Begin);
                SrcStream.Read(c, 0, 2);
                int actsize = BitConverter.ToUInt16(c, 0);
                SrcStream.Seek(120 + p, SeekOrigin.Begin);
                SrcStream.Read(c, 0, 2);
                int dstnum = BitConverter.ToUInt16(c, 0);

                if (a == "DATAINFO")
                {
                    ds[0, 0] = 0x80;
                    ds[0, 1] = dstnum;
                    ds[0, 2] = p;
                    ds[0, 3] = actsize;
                    ds[0, 4] = GUID8a;
                    ds[0, 5] = GUID8b;
                    ds[0, 6] = GUID8c;
                    ds[0, 7] = offO2;
                }
                if (a == "CNAME")
                {
                    ds[1, 0] = 0x80;
                    ds[1, 1] = dstnum;
                    ds[1, 2] = p;
                    ds[1, 3] = actsize;
                    ds[1, 4] = GUID8a;
                    ds[1, 5] = GUID8b;
                    ds[1, 6] = GUID8c;
                    ds[1, 7] = offO2;
                }
                if (a == "EXPINFO")
                {
                    ds[2, 0] = 0x80;
                    ds[2, 1] = dstnum;
                    ds[2, 2] = p;
                    ds[2, 3] = actsize;
                    ds[2, 4] = GUID8a;
                    ds[2, 5] = GUID8b;
                    ds[2, 6] = GUID8c;
                    ds[2, 7] = offO2;
                }
                if (a == "BANDS")
                {
                    ds[3, 0] = 0x80;
                    ds[3, 1] = dstnum;
                    ds[3, 2] = p;
                    ds[3, 3] = actsize;
                    ds[3, 4] = GUID8a;
                    ds[3, 5] = GUID8b;
                    ds[3, 6] = GUID8c;
                    ds[3, 7] = offO2;
                }
                if (a == "MEANCNTR")
                {
                    ds[4, 0] = 0x80;
                    ds[4, 1] = dstnum;
                    ds[4, 2] = p;
                    ds[4, 3] = actsize;
                    ds[4, 4] = GUID8a;
                    ds[4, 5] = GUID8b;
                    ds[4, 6] = GUID8c;
                    ds[4, 7] = offO2;
                }
                if (a == "PLSFACT")
                {
                    ds[5, 0] = 0x80;
                    ds[5, 1] = dstnum;
                    ds[5, 2] = p;
                    ds[5, 3] = actsize;
                    ds[5, 4] = GUID8a;
                    ds[5, 5] = GUID8b;
                    ds[5, 6] = GUID8c;
                    ds[5, 7] = offO2;
                }
                if (a == "PLSCAL")
                {
                    ds[6, 0] = 0x80;
                    ds[6, 1] = dstnum;
                    ds[6, 2] = p;
                    ds[6, 3] = actsize;
                    ds[6, 4] = GUID8a;
                    ds[6, 5] = GUID8b;
                    ds[6, 6] = GUID8c;
                    ds[6, 7] = offO2;
                }
                if (a == "PLSDSMCA")
                {
                    ds[7, 0] = 0x80;
                    ds[7, 1] = dstnum;
                    ds[7, 2] = p;
                    ds[7, 3] = actsize;
                    ds[7, 4] = GUID8a;
                    ds[7, 5] = GUID8b;
                    ds[7, 6] = GUID8c;
                    ds[7, 7] = offO2;
                }
                // A CAL2 record stops parsing at once, even if other records were already found.
                if (a == "CAL2")
                {
                    SrcStream.Close();
                    return -3;
                }
                // Seeking relative to p keeps the 128-byte stride whatever the reads above
                // consumed.
                SrcStream.Seek(128 + p, SeekOrigin.Begin);
            }

            // Second pass: the file is scanned in 64-byte steps, and a block whose first 32-bit
            // word equals a stored dstnum is recorded in row db + 10 with its position and second
            // word.
            SrcStream.Seek(0, SeekOrigin.Begin);
            while (SrcStream.Position < SrcStream.Length)
            {
                int pq = (int)SrcStream.Position;
                SrcStream.Read(d, 0, 4);
                int off16h = (int)BitConverter.ToUInt32(d, 0);
                SrcStream.Read(d, 0, 4);
                int Size16u = (int)BitConverter.ToUInt32(d, 0);
                // When several blocks match the same dstnum, the last one found wins because later
                // matches overwrite the row.
                for (int db = 0; db < 8; db++)
                    if (ds[db, 1] == off16h)
                    {
                        ds[db + 10, 0] = off16h;
                        ds[db + 10, 8] = Size16u;
                        ds[db + 10, 2] = pq;    // Offset 
                    }
                SrcStream.Seek(64 + pq, SeekOrigin.Begin);
            }

            // The file name and the table of ds rows 0 to 7 and 10 to 17 are written to the
            // console as a diagnostic dump.
            Console.Out.WriteLine(filename);

            Console.Out.WriteLine("");


            for (int cq = 0; cq < 18; cq++)
            {
                // Rows 8 and 9 are never filled, so they are skipped, and blank lines separate the
                // groups.
                if (cq == 4 || cq == 14 || cq == 8) Console.Out.WriteLine("");
                if (cq != 8 && cq != 9)
                    Console.Out.WriteLine(cq + "\t" + ds[cq, 0] + "\t" + ds[cq, 1] + "\t" + ds[cq, 2] + "\t" + ds[cq, 3] + "\t" + ds[cq, 4] + "\t" + ds[cq, 5] + "\t" + ds[cq, 6] + "\t" + ds[cq, 7] + "\t" + ds[cq, 8]);
            }

            Console.Out.WriteLine("");

            // Each section below runs only when its second-pass row has a non-zero position.
            if (ds[10, 2] > 0) // DATAINFO
            {
                SrcStream.Seek(ds[10, 2] + 272, SeekOrigin.Begin);
                SrcStream.Read(d, 0, 4);
                // Only the first two of the four bytes read are converted, and the next four bytes
                // are skipped.
                eqa_ns[0] = BitConverter.ToUInt16(d, 0);
                SrcStream.Read(d, 0, 4);
                SrcStream.Read(d, 0, 4);
                eqa_nw[0] = BitConverter.ToUInt16(d, 0);
                SrcStream.Read(b, 0, 1);
                int ix = b[0];
                SrcStream.Read(b, 0, 1);
                int iy = b[0];
                // Unit codes not listed fall back to "arbitrary", and codes 12 and 13 map to the
                // same y unit.
                if (ix == 3) xUnit[0] = "nm";
                else if (ix == 1) xUnit[0] = "cm-1";
                else xUnit[0] = "arbitrary";

                if (iy == 0) yUnit[0] = "arbitrary";
                else if (iy == 2) yUnit[0] = "absorbance";
                else if (iy == 4) yUnit[0] = "counts";
                else if (iy == 10) yUnit[0] = "log(1/R)";
                else if (iy == 12) yUnit[0] = "intensity";
                else if (iy == 13) yUnit[0] = "intensity";
                else if (iy == 14) yUnit[0] = "energy";
                else if (iy == 128) yUnit[0] = "transmittance";
                else if (iy == 129) yUnit[0] = "reflectance";
                else yUnit[0] = "arbitrary";

                // sw and ew are stored as doubles in the file and narrowed to float.
                SrcStream.Read(f, 0, 8);
                sw[0] = (float)BitConverter.ToDouble(f, 0);
                SrcStream.Read(f, 0, 8);
                ew[0] = (float)BitConverter.ToDouble(f, 0);
                // The six range entries hold sw three times and then ew three times.
                range[0] = new float[6];
                range[0][0] = sw[0];
                range[0][1] = sw[0];
                range[0][2] = sw[0];
                range[0][3] = ew[0];
                range[0][4] = ew[0];
                range[0][5] = ew[0];
                if (prt) Console.Out.WriteLine("ns: \t" + (eqa_ns[0]) + "\tnw: \t" + (eqa_nw[0]) + "\tsw: \t" + sw[0] + "\tew: \t" + ew[0]);
            }
            if (ds[11, 2] > 0) // CNAME
            {
                // The 16-byte name is decoded with Encoding.Default, not the UTF-16 used for
                // record names, and cut at the first NUL after index 0.
                SrcStream.Seek(ds[11, 2] + 24, SeekOrigin.Begin);
                SrcStream.Read(g, 0, 16);
                nameeqa[0] = Encoding.Default.GetString(g);
                if (nameeqa[0].IndexOf('\0') > 0) nameeqa[0] = nameeqa[0].Substring(0, nameeqa[0].IndexOf('\0'));
                if (prt) Console.Out.WriteLine("nameeqa: " + nameeqa[0]);
            }

            int pos;

            // The start of the EXPINFO data depends on the block position: blocks below 3072 are
            // relocated relative to the nearest first-pass record after them, and others are read
            // 272 bytes in.
            if (ds[12, 2] > 0) // EXPINFO
            {
                SrcStream.Seek(ds[12, 2], SeekOrigin.Begin);

                if (ds[12, 2] < 3072)
                {
                    // For example, a block at 1024 with the DATAINFO record at 1536 seeks to 3344
                    // − 512 = 2832.
                    if (SrcStream.Position < ds[0, 2])
                    {
                        SrcStream.Seek(3344 - (ds[0, 2] - SrcStream.Position), SeekOrigin.Begin);
                    }
                    else
                    {
                        // If the position lies between no two consecutive records, the stream
                        // stays at the block start.
                        for (int ch = 1; ch < 8; ch++)
                            if (SrcStream.Position < ds[ch, 2] && SrcStream.Position > ds[ch - 1, 2])
                            {
                                SrcStream.Seek(3344 - (ds[ch, 2] - SrcStream.Position), SeekOrigin.Begin);
                            }
                    }
                }
                else
                {
                    SrcStream.Seek(ds[12, 2] + 272, SeekOrigin.Begin);
                }


                // Every field below is read at a fixed offset from pos; mfact, cv and fct are only
                // printed, not stored.
                pos = (int)SrcStream.Position;
                Console.Out.WriteLine("pos: " + pos);
                SrcStream.Read(d, 0, 4);
                SrcStream.Seek(pos + 22, SeekOrigin.Begin);
                SrcStream.Read(c, 0, 2);
                int mfact = BitConverter.ToUInt16(c, 0);
                SrcStream.Seek(pos + 24, SeekOrigin.Begin);
                SrcStream.Read(d, 0, 4);
                int cv = BitConverter.ToUInt16(d, 0);
                SrcStream.Seek(pos + 101, SeekOrigin.Begin);
                SrcStream.Read(b, 0, 1);
                int snv = b[0];
                SrcStream.Read(b, 0, 1);
                int scattmode = b[0];
                SrcStream.Seek(pos + 105, SeekOrigin.Begin);
                SrcStream.Read(b, 0, 1);
                int derorder = b[0];
                SrcStream.Read(b, 0, 1);
                int derpoints = b[0];
                SrcStream.Read(b, 0, 1);
                int polyorder = b[0];
                // A stored polynomial order of 0 is replaced by 3.
                if (polyorder == 0) polyorder = 3;
                SrcStream.Seek(pos + 102 + 128, SeekOrigin.Begin);
                SrcStream.Read(c, 0, 2);
                int fct = BitConverter.ToUInt16(c, 0);
                // An snv byte of 1 overrides the scatter mode with 4.
                scatt2[0] = scattmode;
                if (snv == 1) scatt2[0] = 4;
                // der row 0 holds 3, the derivative order, the left and right half widths and the
                // polynomial order; 17 points give half widths of (17 − 1) / 2 = 8.
                der[0, 0] = 3;
                der[0, 1] = derorder;
                der[0, 2] = (derpoints - 1) / 2;
                der[0, 3] = (derpoints - 1) / 2;
                der[0, 4] = polyorder;
                if (prt) Console.Out.WriteLine("max fact: \t" + mfact + "\tfact: \t" + fct + "\tcv: \t" + cv);
                if (prt) Console.Out.WriteLine("scatt: \t" + scatt[0] + "\tder: \t" + derorder + ",\t" + derpoints + ",\t" + polyorder);
                if (prt) if (scatt2[0] > 0) Console.Out.WriteLine("scatt2: \t" + scatt2[0]);
            }


            if (ds[13, 2] > 0)  // BANDS
            {
                SrcStream.Seek(ds[13, 2] + 24, SeekOrigin.Begin);
                SrcStream.Read(g, 0, 16);
            }

            if (ds[14, 2] > 0)  // MEANCNTR
            {   // read Mean Center
                // nw is read as a signed 32-bit value, and the four bytes after it are skipped.
                SrcStream.Seek(ds[14, 2] + 16, SeekOrigin.Begin);
                SrcStream.Read(d, 0, 4);
                nw[0] = BitConverter.ToInt32(d, 0);
                SrcStream.Read(d, 0, 4);
                // The count is rejected when negative or when nw doubles could not fit in the
                // file, which keeps the array allocation bounded.
                if (nw[0] < 0 || (long)nw[0] * 8 > SrcStream.Length)
                {
                    SrcStream.Close();
                    return (-2);
                }
                mscmean[0] = new float[nw[0]];  //  set up Mean Center as long as defined in nw[]
                Console.Out.WriteLine("\nMean Center:");
                for (int i = 0; i < nw[0]; i++)
                {
                    SrcStream.Read(f, 0, 8);
                    mscmean[0][i] = (float)BitConverter.ToDouble(f, 0);
                    if (prt) Console.Out.Write(mscmean[0][i].ToString("0.######").Replace(".", ",") + "\t");
                    if (prt) if (i % 16 == 15) Console.Out.WriteLine();

                    // When a read leaves the cursor exactly on a first-pass record, reading
                    // resumes 128 bytes after the PLSDSMCA record.
                    for (int j = 0; j < 8; j++)
                    {
                        if (SrcStream.Position == ds[j, 2])
                        {
                            SrcStream.Seek(ds[7, 2] + 128, SeekOrigin.Begin);
                        }
                    }
                }
                // The double right after the mean vector is the y mean, kept in both eqa_mean and
                // YMean.
                SrcStream.Read(f, 0, 8);
                eqa_mean[0] = (float)BitConverter.ToDouble(f, 0);
                YMean[0] = eqa_mean[0];
                if (prt) Console.Out.WriteLine();
            }

            // This section needs the PLSFACT position too, because the factor count is read from
            // that record's header.
            if (ds[16, 2] > 0) // PLSCAL
            {
                SrcStream.Seek(ds[15, 2] + 18, SeekOrigin.Begin);
                SrcStream.Read(d, 0, 4);
                factor[0] = BitConverter.ToInt32(d, 0);   // find the factor number;
                // Only a negative count or one whose doubles exceed the file length is rejected
                // here.
                if (factor[0] < 0 || (long)factor[0] * 8 > SrcStream.Length)
                {
                    SrcStream.Close();
                    return (-2);
                }

                int os = ds[16, 2];
                int diff = 0;
                // When the PLSCAL data would run past the start of the PLSFACT block, it is
                // rebuilt in memory from two pieces.
                if (ds[16, 2] + ds[16, 8] > ds[15, 2])
                {
                    MemoryStream ms = new MemoryStream();
                    ms.Capacity = ds[16, 8];
                    // The first piece is the diff bytes between the PLSCAL and PLSFACT starts.
                    diff = ds[15, 2] - ds[16, 2];
                    if (diff < 0)
                    {
                        SrcStream.Close();
                        return (-2);
                    }
                    byte[] b2 = new byte[diff];
                    SrcStream.Seek(os, SeekOrigin.Begin);
                    SrcStream.Read(b2, 0, b2.Length);
                    ms.Write(b2, 0, b2.Length);
                    // The second piece starts at the next multiple of 512 strictly above the end
                    // of the PLSFACT block; an end of 4096 + 1000 = 5096 gives 5120, and an exact
                    // multiple such as 5120 gives 5632.
                    int os2 = ds[15, 2] + ds[15, 8];
                    os2 /= 512;
                    os2 = (os2 + 1) * 512;
                    b2 = new byte[ds[16, 8] - diff];
                    SrcStream.Seek(os2, SeekOrigin.Begin);
                    SrcStream.Read(b2, 0, b2.Length);
                    ms.Write(b2, 0, b2.Length);
                    ms.Seek(0, SeekOrigin.Begin);
                    // YMin and YMax are the doubles at offsets 52 and 60 of the PLSCAL data.
                    ms.Seek(52, SeekOrigin.Begin);
                    ms.Read(f, 0, 8);
                    YMin[0] = (float)BitConverter.ToDouble(f, 0);
                    ms.Read(f, 0, 8);
                    YMax[0] = (float)BitConverter.ToDouble(f, 0);
                    if (prt) Console.Out.WriteLine("\nY Mean : \t" + YMean[0].ToString().Replace(".", ",") + "\tMin: \t" + YMin[0].ToString().Replace(".", ",") + "\tMax: \t" + YMax[0].ToString().Replace(".", ","));
                    // The Q values begin after 2·factor doubles past offset 92; with 5 factors
                    // that is offset 172.
                    ms.Seek(92 + factor[0] * 2 * 8, SeekOrigin.Begin);
                    pqv = new float[factor[0]];
                    if (prt) Console.Out.Write("Factors: " + factor[0] + "\n");
                    if (prt) Console.Out.WriteLine("Q:");
                    for (int i = 0; i < factor[0]; i++)
                    {
                        ms.Read(f, 0, 8);
                        pqv[i] = (float)BitConverter.ToDouble(f, 0);
                        if (prt) Console.Out.Write(pqv[i].ToString("0.######").Replace(".", ",") + "\t");
                    }
                    if (prt) Console.Out.WriteLine();
                }
                else
                {
                    // The same offsets as the in-memory path, read directly from the file.
                    SrcStream.Seek(os + 52, SeekOrigin.Begin);
                    SrcStream.Read(f, 0, 8);
                    YMin[0] = (float)BitConverter.ToDouble(f, 0);
                    SrcStream.Read(f, 0, 8);
                    YMax[0] = (float)BitConverter.ToDouble(f, 0);
                    if (prt) Console.Out.WriteLine("\nY Mean : \t" + YMean[0].ToString().Replace(".", ",") + "\tMin: \t" + YMin[0].ToString().Replace(".", ",") + "\tMax: \t" + YMax[0].ToString().Replace(".", ","));
                    SrcStream.Seek(os + 92 + factor[0] * 2 * 8, SeekOrigin.Begin);
                    pqv = new float[factor[0]];
                    if (prt) Console.Out.Write("Factors: " + factor[0] + "\n");
                    if (prt) Console.Out.WriteLine("Q:");
                    for (int i = 0; i < factor[0]; i++)
                    {
                        SrcStream.Read(f, 0, 8);
                        pqv[i] = (float)BitConverter.ToDouble(f, 0);
                        if (prt) Console.Out.Write(pqv[i].ToString("0.######").Replace(".", ",") + "\t");
                    }
                    if (prt) Console.Out.WriteLine();
                }
            }

            // PLSFACT holds factor loading vectors followed by factor weight vectors, each nw
            // doubles long, so nw must already come from MEANCNTR.
            if (ds[15, 2] > 0) // PLSFACT
            {
                SrcStream.Seek(ds[15, 2] + 18, SeekOrigin.Begin);
                SrcStream.Read(d, 0, 4);
                factor[0] = BitConverter.ToInt32(d, 0);   // find the factor number;
                // The check allows for both matrices at 16 bytes per factor and point; Math.Max
                // keeps it meaningful when nw is 0.
                if (factor[0] < 0 || (long)factor[0] * Math.Max(nw[0], 1) * 16 > SrcStream.Length)
                {
                    SrcStream.Close();
                    return (-2);
                }
                // The ten bytes after the factor count are skipped before the vectors start.
                SrcStream.Read(d, 0, 4);
                SrcStream.Read(d, 0, 4);
                SrcStream.Read(c, 0, 2);
                weights[0] = new float[factor[0]][];
                loadings[0] = new float[factor[0]][];

                if (prt) Console.Out.WriteLine();
                for (int i = 0; i < factor[0]; i++)
                {
                    if (prt) Console.Out.WriteLine("Loadings: " + (i + 1));
                    loadings[0][i] = new float[nw[0]];
                    for (int j = 0; j < nw[0]; j++)
                    {
                        SrcStream.Read(f, 0, 8);
                        loadings[0][i][j] = (float)BitConverter.ToDouble(f, 0);
                        if (prt) Console.Out.Write(loadings[0][i][j].ToString("0.######").Replace(".", ",") + "\t");
                        if (prt) if (j % 16 == 15) Console.Out.WriteLine();
                    }
                    if (prt) Console.Out.WriteLine();
                }
                if (prt) Console.Out.WriteLine();
                for (int i = 0; i < factor[0]; i++)
                {
                    if (prt) Console.Out.WriteLine("Weights: " + (i + 1));
                    weights[0][i] = new float[nw[0]];
                    for (int j = 0; j < nw[0]; j++)
                    {
                        SrcStream.Read(f, 0, 8);
                        weights[0][i][j] = (float)BitConverter.ToDouble(f, 0);
                        if (prt) Console.Out.Write(weights[0][i][j].ToString("0.######").Replace(".", ",") + "\t");
                        if (prt) if (j % 16 == 15) Console.Out.WriteLine();
                    }
                    if (prt) Console.Out.WriteLine();
                }
            }
            // Any failure here (PLSCAL or PLSFACT absent, so pqv or loadings are null, or PᵀW is
            // singular) is reported as a bad file with -2.
            try
            {
                // bs[0][i] holds the regression vector for a model with i + 1 factors, and
                // b0[0][i] its intercept.
                bs = new float[1][][];
                bs[0] = new float[factor[0]][];

                b0 = new float[1][];
                b0[0] = new float[factor[0]];
                if (prt) Console.Out.WriteLine("\nb vector: ");
                for (int i = 0; i < factor[0]; i++)
                {
                    // P and W take the first i + 1 loading and weight vectors, transposed to nw
                    // rows by i + 1 columns.
                    float[][] newl = loadings[0].Take(i + 1).ToArray().Transpose();
                    float[][] neww = weights[0].Take(i + 1).ToArray().Transpose();
                    // PᵀW is a square matrix of size i + 1.
                    float[][] newll = Matrix.TransposeAndDot(newl, neww);

                    float[][] inverse = Matrix.Inverse(newll);

                    // The vector is b = W (PᵀW)⁻¹ q, where q holds the first i + 1 Q values.
                    float[][] matrixvector = Matrix.Dot(neww, inverse);
                    bs[0][i] = matrixvector.Dot(pqv.Take(i + 1).ToArray());
                    // The intercept is the y mean minus the mean vector dotted with b, so the mean
                    // vector and b must have the same length nw.
                    b0[0][i] = YMean[0] - mscmean[0].Dot(bs[0][i]);
                    if (prt) Console.Out.WriteLine("Factors " + (i + 1) + ": \n" + ((float)b0[0][i]).ToString().Replace(".", ","));
                    for (int j = 0; j < nw[0]; j++)
                    {
                        if (prt) Console.Out.Write(bs[0][i][j].ToString("0.######").Replace(".", ",") + "\t");
                        if (prt) if (j % 16 == 15) Console.Out.WriteLine();
                    }
                    if (prt) Console.Out.WriteLine();
                }
            }
            catch (Exception ex)
            {
                string tx = ex.Message;
                SrcStream.Close();
                return (-2);
            }

            // The stream is closed on success here; the early-return paths above close it
            // themselves.
            SrcStream.Close();

            return (0);
        }

    }
}

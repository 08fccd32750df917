using System;
using System.IO;
using System.Text;

namespace GarteTix
{
    /// <summary>
    /// Single-equation model set in the ISI style: .eqa (one PLS equation per constituent over a
    /// common wavelength range), .pca (the PCA model of the same set), .lib (library samples with
    /// their lab values and PCA scores) and .std (standardisation). The files are binary, written
    /// and read field by field in the order of the write methods below. Every file starts with its
    /// kind ("EQA", "PCA", "LIB", "STD"); a file of another kind is rejected.
    /// The read methods return -1 for a missing file, -2 for a file of another kind or a cut-off
    /// file and 0 otherwise; the write methods return -1 if the file cannot be written and 0
    /// otherwise. Wavelength masks (oi, pcaoi) are stored as the characters '1' (used) and '0'.
    /// </summary>
    public class PredictionOld
    {
        // EQA: equations
        public int nc;            // number of constituents (equations)
        public int nw;            // number of spectral points
        public int nw1;           // points of the first segment of a two-segment spectrum
        public int numsegs;       // number of spectral segments
        public float sw, ew;      // start and end wavelength
        public string mn;         // instrument (master) number
        public string sn;         // serial number
        public string fileid;
        public DateTime Dt;       // creation time of the file
        public bool zeroing;      // negative predictions are set to zero
        public string[] nameeqa;  // constituent names
        public string[] repfile;  // repeatability file per equation
        public int[] eqa_ns;      // number of calibration samples
        public int[] eqa_nw;      // number of coefficients
        public int[] scatt;       // scatter correction
        public int[] fact;        // number of factors
        public int[] cvg;         // cross-validation groups
        public int[] outlp;       // outlier passes
        public int[,] der;        // derivative, gap, smooth 1, smooth 2
        public char[,] oi;        // wavelength mask
        public float[] eqa_mean, eqa_sec, eqa_secv, eqa_r2, eqa_r2cv, eqa_sd;
        public float[] toutl, houtl; // t and H outlier limits
        public float[] b0;        // intercepts
        public float[,] bs;       // coefficients [equation, point]
        public float[,] mscmean;  // MSC mean spectra [equation, point]
        public int preoffset;     // points lost at the start by the last ableit

        // PCA
        public bool PCA;
        public string mnp;
        public float swp, ewp;
        public int nwp, fullwave, nw_pca, pcawave, pcasamples, pcafactor, allpcafactors, pcascatt;
        public float Hfactor;
        public int[] derpca = new int[4];
        public float[] pcamscmean = new float[3000];
        public char[] pcaoi;
        public float[,] r;        // two rows per factor
        public float[,] weights;  // [factor, point]
        public float[,] scores;

        // LIB
        public int libsamples;
        public string[] const_name, l_samplename, l_sampleid;
        public float[,] l_lab;    // [sample, constituent]
        public float[,] libscores; // [sample, factor]

        // STD
        public string sns, mns;   // standard serial number and master number
        public int nws, nws1;
        public float sws, ews;
        public float[] filestd = new float[3000];  // bias
        public float[] filestdb = new float[3000]; // slope
        public float[] stdshift = new float[3000]; // wavelength shift
        public TModel TModel;

        // results
        public float[,] l_erg;
        public float[] l_H;

        public int readEQA(string filename)
        {
            if (!File.Exists(filename)) return (-1);
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
                return readEQA(fs);
        }

        /// <summary>
        /// Reads an .eqa model from the start of the stream; the stream stays open.
        /// </summary>
        public int readEQA(Stream stream)
        {
            stream.Seek(0, SeekOrigin.Begin);
            using (BinaryReader br = new BinaryReader(stream, Encoding.UTF8, true))
            {
                try
                {
                    if (br.ReadString() != "EQA") return (-2);
                    fileid = br.ReadString();
                    sn = br.ReadString();
                    mn = br.ReadString();
                    Dt = DateTime.FromBinary(br.ReadInt64());
                    nc = br.ReadInt32();
                    nw = br.ReadInt32();
                    numsegs = br.ReadInt32();
                    nw1 = br.ReadInt32();
                    sw = br.ReadSingle();
                    ew = br.ReadSingle();
                    nameeqa = new string[nc]; repfile = new string[nc];
                    eqa_ns = new int[nc]; eqa_nw = new int[nc]; fact = new int[nc]; cvg = new int[nc]; scatt = new int[nc]; outlp = new int[nc];
                    der = new int[nc, 4];
                    eqa_mean = new float[nc]; eqa_sec = new float[nc]; eqa_secv = new float[nc]; eqa_sd = new float[nc];
                    eqa_r2 = new float[nc]; eqa_r2cv = new float[nc]; toutl = new float[nc]; houtl = new float[nc]; b0 = new float[nc];
                    oi = new char[nc, nw]; mscmean = new float[nc, nw]; bs = new float[nc, nw];
                    for (int i = 0; i < nc; i++)
                    {
                        nameeqa[i] = br.ReadString();
                        repfile[i] = br.ReadString();
                        eqa_ns[i] = br.ReadInt32();
                        eqa_nw[i] = br.ReadInt32();
                        fact[i] = br.ReadInt32();
                        cvg[i] = br.ReadInt32();
                        scatt[i] = br.ReadInt32();
                        outlp[i] = br.ReadInt32();
                        for (int j = 0; j < 4; j++) der[i, j] = br.ReadInt32();
                        eqa_mean[i] = br.ReadSingle();
                        eqa_sec[i] = br.ReadSingle();
                        eqa_secv[i] = br.ReadSingle();
                        eqa_sd[i] = br.ReadSingle();
                        eqa_r2[i] = br.ReadSingle();
                        eqa_r2cv[i] = br.ReadSingle();
                        toutl[i] = br.ReadSingle();
                        houtl[i] = br.ReadSingle();
                        b0[i] = br.ReadSingle();
                        for (int j = 0; j < nw; j++) oi[i, j] = (char)br.ReadByte();
                        for (int j = 0; j < nw; j++) mscmean[i, j] = br.ReadSingle();
                        for (int j = 0; j < eqa_nw[i]; j++) bs[i, j] = br.ReadSingle();
                    }
                }
                catch (EndOfStreamException) { return (-2); }
            }
            return (0);
        }

        /// <summary>
        /// Writes the equations; outlier settings and repeatability files that were never set are
        /// written as 0 and "". Dt becomes the time of writing.
        /// </summary>
        public int writeEQA(string filename)
        {
            Dt = DateTime.Now;
            try
            {
                using (BinaryWriter bw = new BinaryWriter(new FileStream(filename, FileMode.Create), Encoding.UTF8))
                {
                    bw.Write("EQA");
                    bw.Write(fileid ?? "");
                    bw.Write(sn ?? "");
                    bw.Write(mn ?? "");
                    bw.Write(Dt.ToBinary());
                    bw.Write(nc);
                    bw.Write(nw);
                    bw.Write(numsegs);
                    bw.Write(nw1);
                    bw.Write(sw);
                    bw.Write(ew);
                    for (int i = 0; i < nc; i++)
                    {
                        bw.Write(nameeqa[i] ?? "");
                        bw.Write(repfile == null ? "" : repfile[i] ?? "");
                        bw.Write(eqa_ns[i]);
                        bw.Write(eqa_nw[i]);
                        bw.Write(fact[i]);
                        bw.Write(cvg[i]);
                        bw.Write(scatt[i]);
                        bw.Write(outlp == null ? 0 : outlp[i]);
                        for (int j = 0; j < 4; j++) bw.Write(der[i, j]);
                        bw.Write(eqa_mean[i]);
                        bw.Write(eqa_sec[i]);
                        bw.Write(eqa_secv[i]);
                        bw.Write(eqa_sd[i]);
                        bw.Write(eqa_r2[i]);
                        bw.Write(eqa_r2cv[i]);
                        bw.Write(toutl == null ? 0f : toutl[i]);
                        bw.Write(houtl == null ? 0f : houtl[i]);
                        bw.Write(b0[i]);
                        for (int j = 0; j < nw; j++) bw.Write(MaskChar(oi[i, j]));
                        for (int j = 0; j < nw; j++) bw.Write(mscmean[i, j]);
                        for (int j = 0; j < eqa_nw[i]; j++) bw.Write(bs[i, j]);
                    }
                }
            }
            catch (Exception) { return (-1); }
            return (0);
        }

        /// <summary>
        /// Reads a .pca model. Its instrument and wavelength range go to mnp, swp and ewp.
        /// </summary>
        public int readPCA(string filename)
        {
            if (!File.Exists(filename)) return (-1);
            using (BinaryReader br = new BinaryReader(new FileStream(filename, FileMode.Open, FileAccess.Read), Encoding.UTF8))
            {
                try
                {
                    if (br.ReadString() != "PCA") return (-2);
                    mnp = br.ReadString();
                    swp = br.ReadSingle();
                    ewp = br.ReadSingle();
                    fullwave = br.ReadInt32();
                    nw_pca = br.ReadInt32();
                    pcawave = br.ReadInt32();
                    pcasamples = br.ReadInt32();
                    pcafactor = br.ReadInt32();
                    allpcafactors = br.ReadInt32();
                    pcascatt = br.ReadInt32();
                    derpca = new int[4];
                    for (int j = 0; j < 4; j++) derpca[j] = br.ReadInt32();
                    pcamscmean = new float[fullwave];
                    for (int j = 0; j < fullwave; j++) pcamscmean[j] = br.ReadSingle();
                    pcaoi = new char[fullwave];
                    for (int j = 0; j < fullwave; j++) pcaoi[j] = (char)br.ReadByte();
                    r = new float[2, pcafactor];
                    for (int i = 0; i < 2; i++)
                        for (int j = 0; j < pcafactor; j++) r[i, j] = br.ReadSingle();
                    weights = new float[allpcafactors, pcawave];
                    for (int i = 0; i < allpcafactors; i++)
                        for (int j = 0; j < pcawave; j++) weights[i, j] = br.ReadSingle();
                }
                catch (EndOfStreamException) { return (-2); }
            }
            return (0);
        }

        /// <summary>
        /// Writes the PCA model; it carries the instrument and wavelength range of the equations
        /// (mn, sw, ew).
        /// </summary>
        public int writePCA(string filename)
        {
            try
            {
                using (BinaryWriter bw = new BinaryWriter(new FileStream(filename, FileMode.Create), Encoding.UTF8))
                {
                    bw.Write("PCA");
                    bw.Write(mn ?? "");
                    bw.Write(sw);
                    bw.Write(ew);
                    bw.Write(fullwave);
                    bw.Write(nw_pca);
                    bw.Write(pcawave);
                    bw.Write(pcasamples);
                    bw.Write(pcafactor);
                    bw.Write(allpcafactors);
                    bw.Write(pcascatt);
                    for (int j = 0; j < 4; j++) bw.Write(derpca[j]);
                    for (int j = 0; j < fullwave; j++) bw.Write(pcamscmean[j]);
                    for (int j = 0; j < fullwave; j++) bw.Write(MaskChar(pcaoi[j]));
                    for (int i = 0; i < 2; i++)
                        for (int j = 0; j < pcafactor; j++) bw.Write(r[i, j]);
                    for (int i = 0; i < allpcafactors; i++)
                        for (int j = 0; j < pcawave; j++) bw.Write(weights[i, j]);
                }
            }
            catch (Exception) { return (-1); }
            return (0);
        }

        /// <summary>
        /// Reads a .lib file: the library samples with names, ids, lab values and PCA scores, and
        /// the constituent names.
        /// </summary>
        public int readLIB(string filename)
        {
            if (!File.Exists(filename)) return (-1);
            using (BinaryReader br = new BinaryReader(new FileStream(filename, FileMode.Open, FileAccess.Read), Encoding.UTF8))
            {
                try
                {
                    if (br.ReadString() != "LIB") return (-2);
                    fullwave = br.ReadInt32();
                    libsamples = br.ReadInt32();
                    allpcafactors = br.ReadInt32();
                    nc = br.ReadInt32();
                    const_name = new string[br.ReadInt32()];
                    for (int j = 0; j < const_name.Length; j++) const_name[j] = br.ReadString();
                    l_samplename = new string[libsamples];
                    l_sampleid = new string[libsamples];
                    l_lab = new float[libsamples, nc];
                    libscores = new float[libsamples, allpcafactors];
                    for (int i = 0; i < libsamples; i++)
                    {
                        l_samplename[i] = br.ReadString();
                        l_sampleid[i] = br.ReadString();
                        for (int j = 0; j < nc; j++) l_lab[i, j] = br.ReadSingle();
                        for (int j = 0; j < allpcafactors; j++) libscores[i, j] = br.ReadSingle();
                    }
                }
                catch (EndOfStreamException) { return (-2); }
            }
            return (0);
        }

        /// <summary>
        /// Writes one library sample per row of libscores. Without const_name the equation names
        /// are the constituent names; sample names, ids and lab values that were never set are
        /// written as "" and 0.
        /// </summary>
        public int writeLIB(string filename)
        {
            string[] names = const_name ?? nameeqa ?? new string[0];
            try
            {
                using (BinaryWriter bw = new BinaryWriter(new FileStream(filename, FileMode.Create), Encoding.UTF8))
                {
                    bw.Write("LIB");
                    bw.Write(fullwave);
                    bw.Write(libscores.GetLength(0));
                    bw.Write(libscores.GetLength(1));
                    bw.Write(nc);
                    bw.Write(names.Length);
                    for (int j = 0; j < names.Length; j++) bw.Write(names[j] ?? "");
                    for (int i = 0; i < libscores.GetLength(0); i++)
                    {
                        bw.Write(l_samplename == null ? "" : l_samplename[i] ?? "");
                        bw.Write(l_sampleid == null ? "" : l_sampleid[i] ?? "");
                        for (int j = 0; j < nc; j++) bw.Write(l_lab == null ? 0f : l_lab[i, j]);
                        for (int j = 0; j < libscores.GetLength(1); j++) bw.Write(libscores[i, j]);
                    }
                }
            }
            catch (Exception) { return (-1); }
            return (0);
        }

        /// <summary>
        /// Reads a .std standardisation: serial and master number, wavelength range, and per point
        /// the bias (filestd), slope (filestdb) and wavelength shift (stdshift).
        /// </summary>
        public int readSTD(string filename)
        {
            if (!File.Exists(filename)) return (-1);
            using (BinaryReader br = new BinaryReader(new FileStream(filename, FileMode.Open, FileAccess.Read), Encoding.UTF8))
            {
                try
                {
                    if (br.ReadString() != "STD") return (-2);
                    sns = br.ReadString();
                    mns = br.ReadString();
                    Dt = DateTime.FromBinary(br.ReadInt64());
                    nws = br.ReadInt32();
                    nws1 = br.ReadInt32();
                    sws = br.ReadSingle();
                    ews = br.ReadSingle();
                    filestd = new float[nws]; filestdb = new float[nws]; stdshift = new float[nws];
                    for (int j = 0; j < nws; j++) filestd[j] = br.ReadSingle();
                    for (int j = 0; j < nws; j++) filestdb[j] = br.ReadSingle();
                    for (int j = 0; j < nws; j++) stdshift[j] = br.ReadSingle();
                }
                catch (EndOfStreamException) { return (-2); }
            }
            return (0);
        }

        /// <summary>
        /// ISI derivative in place over the first n points: difference of order d at gap g, then a
        /// moving average of width s1 and one of width s2. Points that the steps cannot reach are
        /// 0; preoffset holds the number of them at the start (for example 1,4,4,1 gives 2 + 1).
        /// </summary>
        public void ableit(float[] spec, int d, int g, int s1, int s2, int n)
        {
            float[] dX = new float[n];
            preoffset = d * g / 2;
            int postoffset = (d * g + 1) / 2;
            for (int i = 0; i < n - d * g; i++)
            {
                float sum = 0, c = 1;
                for (int k = 0; k <= d; k++)
                {
                    sum += c * spec[i + k * g];
                    c = -c * (d - k) / (k + 1); // binomial coefficients with alternating sign
                }
                dX[preoffset + i] = sum;
            }
            foreach (int w in new int[] { s1, s2 })
            {
                int front = (w - 1) / 2, back = w / 2;
                preoffset += front;
                postoffset += back;
                float[] smoothed = new float[n];
                for (int i = preoffset; i < n - postoffset; i++)
                {
                    for (int k = -front; k <= back; k++) smoothed[i] += dX[i + k];
                    smoothed[i] /= front + back + 1;
                }
                dX = smoothed;
            }
            for (int i = 0; i < n; i++) spec[i] = dX[i];
        }

        private static byte MaskChar(char c)
        {
            return (byte)(c == '\0' || c == '0' ? '0' : '1');
        }
    }
}

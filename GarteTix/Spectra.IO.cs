using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace GarteTix
{
    /// <summary>
    /// File readers of Spectra. Each int reader returns a value below 0 on error. A "head" reader
    /// only sets the counts and the wavelength range, so the caller can size a new Spectra before
    /// the full read. The full readers also enlarge the arrays when they are too small for the file
    /// (the list dialogs read into a header-only Spectra).
    /// </summary>
    public partial class Spectra
    {
        static readonly CultureInfo inv = CultureInfo.InvariantCulture;

        /// <summary>SPC x and y type codes and the unit texts the import handlers give them.</summary>
        internal static readonly Dictionary<int, string> spcX = new Dictionary<int, string> { { 1, "cm-1" }, { 2, "µm" }, { 3, "nm" }, { 6, "Hz" }, { 22, "data points" }, { 27, "cm" }, { 28, "m" }, { 29, "mm" } };
        internal static readonly Dictionary<int, string> spcY = new Dictionary<int, string> { { 0, "arbitrary" }, { 2, "absorbance" }, { 4, "counts" }, { 10, "log(1/R)" }, { 12, "intensity" }, { 14, "energy" }, { 128, "transmittance" }, { 129, "reflectance" } };

        /// <summary>JCAMP-DX unit names and the unit texts of a Serie.</summary>
        internal static readonly string[,] jcUnits = { { "nm", "NANOMETERS" }, { "cm-1", "1/CM" }, { "µm", "MICROMETERS" }, { "absorbance", "ABSORBANCE" }, { "reflectance", "REFLECTANCE" }, { "transmittance", "TRANSMITTANCE" }, { "arbitrary", "ARBITRARY UNITS" } };

        internal static long unix(DateTime t) { return (long)(t - new DateTime(1970, 1, 1)).TotalSeconds; }
        internal static DateTime fromUnix(long s) { return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(s); }
        internal static string jcUnit(string u, int from)
        {
            for (int k = 0; k < jcUnits.GetLength(0); k++) if (string.Equals(jcUnits[k, from], u, StringComparison.OrdinalIgnoreCase)) return jcUnits[k, 1 - from];
            return u;
        }

        static T[] grow<T>(T[] a, int n) { return a == null || a.Length < n ? new T[n] : a; }

        /// <summary>Makes the sample arrays hold n samples of w points and c constituents.</summary>
        void fit(int n, int w, int c)
        {
            if (l_spect == null || l_spect.GetLength(0) < n || l_spect.GetLength(1) < w) l_spect = new float[n, w];
            if (l_lab == null || l_lab.GetLength(0) < n || l_lab.GetLength(1) < c) l_lab = new float[n, c];
            if (l_dates == null || l_dates.GetLength(0) < n) l_dates = new int[n, 6];
            l_samplename = grow(l_samplename, n); l_sampleid = grow(l_sampleid, n); l_pcode = grow(l_pcode, n);
            l_source = grow(l_source, n); l_delete = grow(l_delete, n); l_datetimes = grow(l_datetimes, n); ll_dates = grow(ll_dates, n);
            const_name = grow(const_name, c); units = grow(units, c);
            spect = new float[w];
        }

        /// <summary>
        /// Looks at an x axis: one step that differs from the first by more than 1 % is a detector
        /// change (two segments), more of them mean an uneven axis.
        /// </summary>
        void grid(float[] x)
        {
            xdata = x; sw = x[0]; ew = x[x.Length - 1];
            float step = x[1] - x[0];
            List<int> jumps = new List<int>();
            for (int j = 2; j < x.Length; j++) if (Math.Abs(x[j] - x[j - 1] - step) > 0.01 * Math.Abs(step)) jumps.Add(j);
            if (jumps.Count == 1) { numseg = 2; nw1 = jumps[0]; ew1 = x[nw1 - 1]; sw2 = x[nw1]; ew2 = ew; }
            else if (jumps.Count > 1) type_uneven = true;
        }

        static float ParseFloat(string s) { return float.Parse(s.Trim(), inv); }

        // ---------------------------------------------------------------- Galactic SPC (new format, LSB)

        public int readSPChead(string path) { return readSPC(path, false); }
        public int readSPC(string path) { return readSPC(path, true); }

        /// <summary>
        /// Reads a Galactic SPC file (version 0x4B): single or multi-file with a common even or
        /// stored x axis. The sample name comes from the comment, the instrument from the source
        /// field, and "sn = " and "id = " lines from the log text.
        /// </summary>
        int readSPC(string path, bool full)
        {
            try
            {
                byte[] b = File.ReadAllBytes(path);
                if (b.Length < 512 || b[1] != 0x4B) return -2;
                int flags = b[0], exp = (sbyte)b[3];
                if ((flags & 0x40) != 0) return -3; // XYXY: every subfile has its own x axis
                bool multi = (flags & 4) != 0, word = (flags & 1) != 0;
                nw = BitConverter.ToInt32(b, 4);
                sw = (float)BitConverter.ToDouble(b, 8);
                ew = (float)BitConverter.ToDouble(b, 16);
                ns = multi ? BitConverter.ToInt32(b, 24) : 1;
                xtype = b[28]; ytype = b[29];
                instr = text(b, 45, 9); samplename = text(b, 88, 130);
                type_uneven = false; numseg = 1; nw1 = 0;
                int pos = 512;
                if ((flags & 0x80) != 0)
                {
                    float[] x = new float[nw];
                    for (int j = 0; j < nw; j++) x[j] = BitConverter.ToSingle(b, pos + 4 * j);
                    pos += 4 * nw;
                    grid(x);
                }
                wi = (ew - sw) / (nw - 1);
                if (!full) return 0;
                fit(ns, nw, 0);
                sn = ""; string id = "";
                int logoff = BitConverter.ToInt32(b, 248);
                if (logoff > 0)
                {
                    foreach (string line in text(b, logoff + BitConverter.ToInt32(b, logoff + 8), b.Length).Split('\n'))
                    {
                        int k = line.IndexOf('=');
                        if (k < 0) continue;
                        string key = line.Substring(0, k).Trim().ToLower(), val = line.Substring(k + 1).Trim();
                        if (key == "sn") sn = val; else if (key == "id") id = val;
                    }
                }
                int d = BitConverter.ToInt32(b, 32);
                long t = d == 0 ? 0 : unix(new DateTime(d >> 20, (d >> 16) & 15, (d >> 11) & 31, (d >> 6) & 31, d & 63, 0));
                for (int i = 0; i < ns; i++)
                {
                    int e = exp == -128 || !multi ? exp : (sbyte)b[pos + 1];
                    pos += 32;
                    for (int j = 0; j < nw; j++)
                    {
                        if (e == -128) l_spect[i, j] = BitConverter.ToSingle(b, pos + 4 * j);
                        else if (word) l_spect[i, j] = (float)(BitConverter.ToInt16(b, pos + 2 * j) * Math.Pow(2, e - 16));
                        else l_spect[i, j] = (float)(BitConverter.ToInt32(b, pos + 4 * j) * Math.Pow(2, e - 32));
                    }
                    pos += (e != -128 && word ? 2 : 4) * nw;
                    l_samplename[i] = samplename; l_sampleid[i] = id; ll_dates[i] = t;
                }
                return ns;
            }
            catch (Exception) { return -1; }
        }

        /// <summary>Zero-terminated ASCII text of at most n bytes.</summary>
        static string text(byte[] b, int off, int n)
        {
            n = Math.Min(n, b.Length - off);
            int end = Array.IndexOf(b, (byte)0, off, n);
            return Encoding.ASCII.GetString(b, off, (end < 0 ? off + n : end) - off).Trim();
        }

        /// <summary>
        /// Reads a CFL list as written by the SPC export: a header "File/Comp,name1,name2,..." and
        /// one line "file.spc,value1,value2,..." per sample. The SPC files lie beside the list.
        /// Returns null when the list or one of its files cannot be read.
        /// </summary>
        public Serie readCFL(string path)
        {
            try
            {
                string[] lines = File.ReadAllLines(path).Where(l => l.Trim().Length > 0).ToArray();
                string[] head = lines[0].Split(',');
                Serie serie = new Serie();
                serie.Name = Path.GetFileNameWithoutExtension(path);
                serie.Type = "spectra";
                serie.Created = DateTime.Now;
                for (int j = 1; j < head.Length; j++) serie.constituents.Add(new Constituent(j - 1, head[j].Trim(), "%", true, false));
                for (int r = 1; r < lines.Length; r++)
                {
                    string[] f = lines[r].Split(',');
                    if (f.Length != head.Length) return null;
                    Spectra spc = new Spectra();
                    if (spc.readSPC(Path.Combine(Path.GetDirectoryName(path), f[0].Trim())) < 0) return null;
                    if (r == 1)
                    {
                        serie.Nw = spc.nw; serie.Sw = spc.sw; serie.Ew = spc.ew;
                        if (spc.numseg > 1) serie.Dc = spc.nw1;
                        serie.xUnit = spcX.ContainsKey(spc.xtype) ? spcX[spc.xtype] : "arbitrary";
                        serie.yUnit = spcY.ContainsKey(spc.ytype) ? spcY[spc.ytype] : "arbitrary";
                        serie.Source = spc.instr; serie.Mn = spc.sn;
                    }
                    for (int i = 0; i < spc.ns; i++)
                    {
                        Sample sample = new Sample();
                        sample.Position = serie.samples.Count + 1;
                        sample.Name = spc.samplename.Length > 0 ? spc.samplename : Path.GetFileNameWithoutExtension(f[0].Trim());
                        sample.Id = spc.l_sampleid[i];
                        sample.Sn = spc.sn;
                        sample.Code = "";
                        sample.Selected = true;
                        sample.Deleted = false;
                        sample.Datetime = fromUnix(spc.ll_dates[i]);
                        sample.Lab = f.Skip(1).Select(ParseFloat).ToArray();
                        sample.Spect = new float[spc.nw];
                        for (int j = 0; j < spc.nw; j++) sample.Spect[j] = spc.l_spect[i, j];
                        serie.samples.Add(sample);
                    }
                }
                return serie;
            }
            catch (Exception) { return null; }
        }

        // ---------------------------------------------------------------- ISI (.nir/.cal) and Vision (.da)

        public int readISIhead(string path) { return readBin(path, "ISI1", false); }
        public int readISI(string path) { return readBin(path, "ISI1", true); }
        public int readDAhead(string path) { return readBin(path, "DA01", false); }
        public int readDA(string path) { return readBin(path, "DA01", true); }

        /// <summary>
        /// The sample-set layout this program uses for ISI and DA files, in BinaryWriter
        /// primitives (little endian, strings length-prefixed UTF-8): a 4-character tag, fileid,
        /// mn, sn, int ns, nw, nc, nw1 (first-segment points, 0 = one segment), float sw, ew, the
        /// nc constituent names, then per sample name, id, int code, byte deleted, long Unix time,
        /// float lab[nc] and float spect[nw]. Serie.writeISIall writes the "ISI1" variant.
        /// </summary>
        int readBin(string path, string tag, bool full)
        {
            try
            {
                using (BinaryReader br = new BinaryReader(File.OpenRead(path), Encoding.UTF8))
                {
                    if (Encoding.ASCII.GetString(br.ReadBytes(4)) != tag) return -2;
                    fileid = br.ReadString(); mn = br.ReadString(); sn = br.ReadString();
                    ns = br.ReadInt32(); nw = br.ReadInt32(); nc = br.ReadInt32(); nw1 = br.ReadInt32();
                    sw = br.ReadSingle(); ew = br.ReadSingle();
                    numseg = nw1 > 0 ? 2 : 1;
                    wi = (ew - sw) / (nw - 1);
                    if (!full) return 0;
                    fit(ns, nw, nc);
                    for (int j = 0; j < nc; j++) const_name[j] = br.ReadString();
                    for (int i = 0; i < ns; i++)
                    {
                        l_samplename[i] = br.ReadString(); l_sampleid[i] = br.ReadString(); l_pcode[i] = br.ReadInt32();
                        l_delete[i] = br.ReadByte(); ll_dates[i] = br.ReadInt64();
                        for (int j = 0; j < nc; j++) l_lab[i, j] = br.ReadSingle();
                        for (int j = 0; j < nw; j++) l_spect[i, j] = br.ReadSingle();
                    }
                    return ns;
                }
            }
            catch (Exception) { return -1; }
        }

        // ---------------------------------------------------------------- SVF

        public int readSVFhead(string path) { return readSVF(path, false); }
        public int readSVF(string path) { return readSVF(path, true); }

        /// <summary>
        /// The SVF layout of this program, tab separated text. Line 1: "SVF", fileid, mn, sn,
        /// instrument. Line 2: sw, ew, nw, nw1 (0 = one segment). Line 3: the constituent names
        /// (empty when there are none). Then one line per sample: name, id, code (integer), source, deleted
        /// (0/1), date "yyyy-MM-dd HH:mm:ss", nc lab values and nw spectral values.
        /// </summary>
        int readSVF(string path, bool full)
        {
            try
            {
                string[] lines = File.ReadAllLines(path);
                string[] h = lines[0].Split('\t'), g = lines[1].Split('\t');
                if (h[0] != "SVF") return -2;
                fileid = h[1]; mn = h[2]; sn = h[3]; instr = h[4];
                sw = ParseFloat(g[0]); ew = ParseFloat(g[1]); nw = int.Parse(g[2]); nw1 = int.Parse(g[3]);
                numseg = nw1 > 0 ? 2 : 1;
                wi = (ew - sw) / (nw - 1);
                string[] c = lines[2].Length > 0 ? lines[2].Split('\t') : new string[0];
                string[] rows = lines.Skip(3).Where(l => l.Trim().Length > 0).ToArray();
                nc = c.Length; ns = rows.Length;
                if (!full) return 0;
                fit(ns, nw, nc);
                for (int j = 0; j < nc; j++) const_name[j] = c[j];
                for (int i = 0; i < ns; i++)
                {
                    string[] f = rows[i].Split('\t');
                    if (f.Length != 6 + nc + nw) return -3;
                    l_samplename[i] = f[0]; l_sampleid[i] = f[1]; l_pcode[i] = int.Parse(f[2]); l_source[i] = f[3];
                    l_delete[i] = int.Parse(f[4]);
                    l_datetimes[i] = DateTime.ParseExact(f[5], "yyyy-MM-dd HH:mm:ss", inv);
                    for (int j = 0; j < nc; j++) l_lab[i, j] = ParseFloat(f[6 + j]);
                    for (int j = 0; j < nw; j++) l_spect[i, j] = ParseFloat(f[6 + nc + j]);
                }
                return ns;
            }
            catch (Exception) { return -1; }
        }

        // ---------------------------------------------------------------- JCAMP-DX

        public int readJChead(string path) { return readJC(path, false); }
        public int readJC(string path)
        {
            int ans = readJC(path, false);
            if (ans < 0) return ans;
            fit(ns, nw, nc);
            return readJC(path, true);
        }

        static readonly Regex jcNumber = new Regex(@"[+-]?(\d+\.?\d*|\.\d+)([Ee][+-]?\d+)?");
        static readonly Regex jcPacked = new Regex(@"[@A-DF-Za-df-z%]|(^|[^0-9.])[Ee]");

        /// <summary>
        /// Reads a JCAMP-DX LINK file with one block per sample and AFFN (X++(Y..Y)) data. Block
        /// TITLE is the sample name, SAMPLE DESCRIPTION the id, LONG DATE the date and
        /// CONCENTRATIONS (NCU) the lab values; $CODE, $DELETED, $SERIAL NUMBER and $MN carry the
        /// remaining sample-set fields. Returns -9 for a single-spectrum file and -10 for
        /// compressed (SQZ/DIF/DUP) data.
        /// </summary>
        int readJC(string path, bool full)
        {
            try
            {
                int blk = -1, k = 0, j = 0;
                nc = 0;
                bool link = false, titled = false, conc = false, data = false;
                float yf = 1;
                foreach (string raw in File.ReadLines(path))
                {
                    string line = raw.Trim();
                    int cm = line.IndexOf("$$");
                    if (cm >= 0) line = line.Substring(0, cm).Trim();
                    if (line.StartsWith("##"))
                    {
                        conc = data = false;
                        int eq = line.IndexOf('=');
                        string label = line.Substring(2, eq - 2).ToUpper().Replace(" ", "").Replace("-", "").Replace("/", "").Replace("_", "");
                        string val = line.Substring(eq + 1).Trim();
                        switch (label)
                        {
                            case "TITLE":
                                if (!titled) { titled = true; fileid = val; }
                                else { blk++; k = 0; j = 0; if (full) { l_samplename[blk] = val; l_sampleid[blk] = ""; l_pcode[blk] = 0; l_delete[blk] = 0; } }
                                break;
                            case "DATATYPE": if (val.ToUpper().Contains("LINK")) link = true; break;
                            case "BLOCKS": ns = int.Parse(val); break;
                            case "$MN": mn = val; break;
                            case "$SERIALNUMBER": sn = val; break;
                            case "SPECTROMETERDATASYSTEM": instr = val; break;
                            case "XUNITS": xUnit = jcUnit(val, 1); break;
                            case "YUNITS": yUnit = jcUnit(val, 1); break;
                            case "FIRSTX": sw = ParseFloat(val); break;
                            case "LASTX": ew = ParseFloat(val); break;
                            case "DELTAX": wi = Math.Abs(ParseFloat(val)); break;
                            case "NPOINTS": nw = int.Parse(val); break;
                            case "YFACTOR": yf = ParseFloat(val); break;
                            case "CONCENTRATIONS": conc = true; break;
                            case "XYDATA":
                                if (!link) return -9;
                                if (!full) return 0;
                                data = true;
                                break;
                        }
                        if (full && blk >= 0)
                        {
                            if (label == "SAMPLEDESCRIPTION") l_sampleid[blk] = val;
                            else if (label == "$CODE") l_pcode[blk] = int.Parse(val);
                            else if (label == "$DELETED") l_delete[blk] = int.Parse(val);
                            else if (label == "LONGDATE") l_datetimes[blk] = DateTime.ParseExact(val, new[] { "yyyy/MM/dd HH:mm:ss", "yyyy/MM/dd" }, inv, DateTimeStyles.None);
                        }
                    }
                    else if (conc && line.StartsWith("("))
                    {
                        string[] p = line.Trim('(', ')').Split(',');
                        if (blk == 0) { nc = j + 1; if (full) { const_name[j] = p[0].Trim(); units[j] = p.Length > 2 ? p[2].Trim() : ""; } }
                        if (full) l_lab[blk, j] = ParseFloat(p[1]);
                        j++;
                    }
                    else if (data && line.Length > 0)
                    {
                        if (jcPacked.IsMatch(line)) return -10;
                        MatchCollection m = jcNumber.Matches(line);
                        for (int v = 1; v < m.Count && k < nw; v++) l_spect[blk, k++] = float.Parse(m[v].Value, inv) * yf;
                    }
                }
                return link ? ns : -9;
            }
            catch (Exception) { return -1; }
        }

        // ---------------------------------------------------------------- CSV

        /// <summary>
        /// Reads a CSV (comma, semicolon or tab separated) after optional "key,value" lines
        /// (sample name, date, instrument, serial). The Metrohm layout has the x values in its
        /// first line and one spectrum per further line; all take the sample name (else the file
        /// name). The program's own layout (Serie.writeTXT) has a header as wide as the data whose
        /// fields after the first name the spectra, then one line per point "x,y1,y2,...".
        /// Without a date line the file time is used.
        /// </summary>
        public int readCSV(string path)
        {
            try
            {
                string[] lines = File.ReadAllLines(path).Where(l => l.Trim().Length > 0).ToArray();
                char sep = lines.Any(l => l.Contains('\t')) ? '\t' : lines.Any(l => l.Contains(';')) ? ';' : ',';
                Func<string, float> val = s => ParseFloat(sep == ',' ? s : s.Replace(',', '.'));
                float dummy;
                int d = Array.FindIndex(lines, l => float.TryParse((sep == ',' ? l : l.Replace(',', '.')).Split(sep)[0], NumberStyles.Float, inv, out dummy));
                if (d < 0) return -2;
                DateTime date = File.GetLastWriteTime(path);
                samplename = Path.GetFileNameWithoutExtension(path); instr = ""; sn = ""; xtype = 0;
                string[][] rows = lines.Skip(d).Select(l => l.Split(sep)).ToArray();
                string[] head = d > 0 && lines[d - 1].Split(sep).Length == rows[0].Length ? lines[d - 1].Split(sep) : null;
                if (head == null) rows = Enumerable.Range(0, rows[0].Length).Select(j => rows.Select(r => r[j]).ToArray()).ToArray();
                for (int i = 0; i < d; i++)
                {
                    string[] f = lines[i].Split(sep);
                    string key = f[0].Trim().ToLower();
                    if (head != null && i == d - 1) xtype = spcX.FirstOrDefault(u => u.Value == f[0].Trim()).Key;
                    else if (key.Contains("date")) date = DateTime.Parse(f[1].Trim(), inv);
                    else if (key.Contains("name")) samplename = f[1].Trim();
                    else if (key.Contains("instrument")) instr = f[1].Trim();
                    else if (key.Contains("serial")) sn = f[1].Trim();
                }
                nw = rows.Length; ns = rows[0].Length - 1; nc = 0; ytype = 0;
                type_uneven = false; numseg = 1; nw1 = 0;
                fit(ns, nw, 0);
                grid(rows.Select(r => val(r[0])).ToArray());
                wi = (ew - sw) / (nw - 1);
                for (int j = 0; j < nw; j++)
                    for (int i = 0; i < ns; i++) l_spect[i, j] = val(rows[j][i + 1]);
                for (int i = 0; i < ns; i++)
                {
                    l_samplename[i] = head != null ? head[i + 1].Trim() : samplename;
                    l_dates[i, 0] = date.Day; l_dates[i, 1] = date.Month; l_dates[i, 2] = date.Year;
                    l_dates[i, 3] = date.Hour; l_dates[i, 4] = date.Minute; l_dates[i, 5] = date.Second;
                }
                return ns;
            }
            catch (Exception) { return -1; }
        }

        // ---------------------------------------------------------------- Bruker OPUS

        /// <summary>
        /// Reads the absorbance spectrum of a Bruker OPUS file: the directory at the offset stored
        /// at byte 12 lists blocks of 12 bytes (type, channel, text type, length in words,
        /// offset). Type 15 is the AB data, 31 its parameters (NPT, FXV, LXV, CSF, DAT, TIM), 32
        /// the instrument parameters (SRN = serial number). Fills one sample.
        /// </summary>
        public int readOPUShead(string path)
        {
            try
            {
                byte[] b = File.ReadAllBytes(path);
                if (b[0] != 10 || b[1] != 10 || b[2] != 0xFE || b[3] != 0xFE) return -2;
                int dir = BitConverter.ToInt32(b, 12), max = BitConverter.ToInt32(b, 16), data = -1;
                Dictionary<string, object> ab = null, ins = new Dictionary<string, object>();
                for (int e = dir; e < dir + 12 * max; e += 12)
                {
                    int off = BitConverter.ToInt32(b, e + 8);
                    if (off <= 0) break;
                    if (b[e] == 15 && data < 0) data = off;
                    else if (b[e] == 31 && ab == null) ab = opusParams(b, off);
                    else if (b[e] == 32) ins = opusParams(b, off);
                }
                if (data < 0 || ab == null) return -3;
                ns = 1; nc = 0; xtype = 1; ytype = 2; numseg = 1; nw1 = 0; type_uneven = false;
                nw = (int)ab["NPT"];
                sw = (float)(double)ab["FXV"]; ew = (float)(double)ab["LXV"];
                wi = (ew - sw) / (nw - 1);
                double csf = ab.ContainsKey("CSF") ? (double)ab["CSF"] : 1;
                sn = ins.ContainsKey("SRN") ? (string)ins["SRN"] : "";
                DateTime t = File.GetLastWriteTime(path);
                if (ab.ContainsKey("DAT"))
                    t = DateTime.ParseExact((string)ab["DAT"] + " " + (ab.ContainsKey("TIM") ? ((string)ab["TIM"]).Substring(0, 8) : "00:00:00"), "dd/MM/yyyy HH:mm:ss", inv);
                dates = new int[] { t.Day, t.Month, t.Year, t.Hour, t.Minute, t.Second };
                fit(1, nw, 0);
                for (int j = 0; j < nw; j++) l_spect[0, j] = (float)(BitConverter.ToSingle(b, data + 4 * j) * csf);
                return ns;
            }
            catch (Exception) { return -1; }
        }

        /// <summary>OPUS parameter block: 3-letter name + 0, short type (0 int, 1 double, else text), short size in words, value; ends at "END".</summary>
        static Dictionary<string, object> opusParams(byte[] b, int p)
        {
            Dictionary<string, object> par = new Dictionary<string, object>();
            while (Encoding.ASCII.GetString(b, p, 3) != "END")
            {
                string name = Encoding.ASCII.GetString(b, p, 3);
                int type = BitConverter.ToInt16(b, p + 4), size = 2 * BitConverter.ToInt16(b, p + 6);
                p += 8;
                par[name] = type == 0 ? BitConverter.ToInt32(b, p) : type == 1 ? BitConverter.ToDouble(b, p) : (object)text(b, p, size);
                p += size;
            }
            return par;
        }

        // ---------------------------------------------------------------- JSON

        /// <summary>A Serie as written by Serie.writeJSON, or null when the file does not hold one.</summary>
        public Serie readJSON(string path)
        {
            try { return JsonConvert.DeserializeObject<Serie>(File.ReadAllText(path)); }
            catch (Exception) { return null; }
        }

        // ---------------------------------------------------------------- standard (transfer) file

        /// <summary>
        /// Writes a standardisation file in the layout PredictionOld.readSTD reads (BinaryWriter,
        /// UTF-8): "STD", sn, mn, the time written (DateTime.ToBinary), int nw, nw1, float sw, ew,
        /// then the nw values of std row 0 (bias), row 1 (slope) and row 2 (point index).
        /// </summary>
        public void writeSTD(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            using (BinaryWriter bw = new BinaryWriter(File.Create(path), Encoding.UTF8))
            {
                bw.Write("STD"); bw.Write(sn ?? ""); bw.Write(mn ?? ""); bw.Write(DateTime.Now.ToBinary());
                bw.Write(nw); bw.Write(nw1); bw.Write(sw); bw.Write(ew);
                for (int r = 0; r < 3; r++) for (int j = 0; j < nw; j++) bw.Write(std[r, j]);
            }
        }
    }
}

using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace GarteTix
{
    /// <summary>
    /// File writers of Serie. Each one has its reader on Spectra (readSPC/readCFL, readISI,
    /// readJC, readJSON, readCSV), which reads back what is written here.
    /// </summary>
    public partial class Serie
    {
        static readonly CultureInfo inv = CultureInfo.InvariantCulture;

        static string num(float v) { return v.ToString("R", inv); }

        /// <summary>
        /// Writes one sample as a single Galactic SPC file (version 0x4B, float y, even x from Sw
        /// to Ew). The sample name goes to the comment, Source to the instrument field, the date
        /// to the packed date, and fileinfo ("id = ...\r\nsn = ...") to the log text. The export
        /// from the project list passes copy = false, the copy of samples passes true; the file
        /// is the same.
        /// </summary>
        public void writeSPC(string file, bool copy, int sampleIndex, string fileinfo)
        {
            Sample s = samples[sampleIndex];
            byte[] log = Encoding.ASCII.GetBytes(fileinfo + "\0");
            int logoff = 512 + 32 + 4 * Nw;
            byte[] b = new byte[logoff + 64 + log.Length];
            b[1] = 0x4B; b[3] = 0x80;
            BitConverter.GetBytes(Nw).CopyTo(b, 4);
            BitConverter.GetBytes((double)Sw).CopyTo(b, 8);
            BitConverter.GetBytes((double)Ew).CopyTo(b, 16);
            BitConverter.GetBytes(1).CopyTo(b, 24);
            b[28] = (byte)Spectra.spcX.FirstOrDefault(u => u.Value == xUnit).Key;
            b[29] = (byte)Spectra.spcY.FirstOrDefault(u => u.Value == yUnit).Key;
            DateTime t = s.Datetime;
            BitConverter.GetBytes(t.Year << 20 | t.Month << 16 | t.Day << 11 | t.Hour << 6 | t.Minute).CopyTo(b, 32);
            ascii(Source, b, 45, 8);
            ascii(s.Name, b, 88, 129);
            BitConverter.GetBytes(logoff).CopyTo(b, 248);
            b[513] = 0x80;
            for (int j = 0; j < Nw; j++) BitConverter.GetBytes(s.Spect[j]).CopyTo(b, 544 + 4 * j);
            BitConverter.GetBytes(64 + log.Length).CopyTo(b, logoff);
            BitConverter.GetBytes(64 + log.Length).CopyTo(b, logoff + 4);
            BitConverter.GetBytes(64).CopyTo(b, logoff + 8);
            log.CopyTo(b, logoff + 64);
            File.WriteAllBytes(file, b);
        }

        /// <summary>The product code as the readers hold it (Spectra.l_pcode is int): a numeric Code, else 0.</summary>
        static int code(string c) { int v; int.TryParse(c, out v); return v; }

        static void ascii(string text, byte[] b, int off, int max)
        {
            byte[] t = Encoding.ASCII.GetBytes(text ?? "");
            Array.Copy(t, 0, b, off, Math.Min(t.Length, max));
        }

        /// <summary>
        /// Writes all samples (deleted ones flagged) in the ISI layout that Spectra.readISI
        /// reads. The serial number is the samples' common one, or empty when they differ.
        /// </summary>
        public void writeISIall(string file)
        {
            using (BinaryWriter bw = new BinaryWriter(File.Create(file), Encoding.UTF8))
            {
                bw.Write(Encoding.ASCII.GetBytes("ISI1"));
                bw.Write(Description ?? ""); bw.Write(Mn ?? "");
                bw.Write(samples.Select(p => p.Sn).Distinct().Count() == 1 ? samples[0].Sn ?? "" : "");
                bw.Write(samples.Count); bw.Write(Nw); bw.Write(Nc); bw.Write(Dc);
                bw.Write(Sw); bw.Write(Ew);
                foreach (Constituent c in constituents) bw.Write(c.Name ?? "");
                foreach (Sample s in samples)
                {
                    bw.Write(s.Name ?? ""); bw.Write(s.Id ?? ""); bw.Write(code(s.Code));
                    bw.Write((byte)(s.Deleted ? 1 : 0)); bw.Write(Spectra.unix(s.Datetime));
                    for (int j = 0; j < Nc; j++) bw.Write(s.Lab[j]);
                    for (int j = 0; j < Nw; j++) bw.Write(s.Spect[j]);
                }
            }
        }

        /// <summary>
        /// Writes a JCAMP-DX 5.01 LINK file: the Description as title, then one block per sample
        /// with its name, id, date, code, deleted flag, lab values (CONCENTRATIONS) and the
        /// spectrum as (X++(Y..Y)) in AFFN, ten values per line.
        /// </summary>
        public void writeJC(string file)
        {
            StringBuilder o = new StringBuilder();
            float dx = (Ew - Sw) / (Nw - 1);
            o.Append("##TITLE=" + Description + "\r\n##JCAMP-DX=5.01\r\n##DATA TYPE=LINK\r\n##BLOCKS=" + samples.Count + "\r\n##$MN=" + Mn + "\r\n");
            for (int i = 0; i < samples.Count; i++)
            {
                Sample s = samples[i];
                o.Append("##TITLE=" + s.Name + "\r\n##JCAMP-DX=5.01\r\n##DATA TYPE=INFRARED SPECTRUM\r\n##BLOCK_ID=" + (i + 1) + "\r\n");
                o.Append("##SAMPLE DESCRIPTION=" + s.Id + "\r\n##LONG DATE=" + s.Datetime.ToString("yyyy/MM/dd HH:mm:ss", inv) + "\r\n");
                o.Append("##SPECTROMETER/DATA SYSTEM=" + Source + "\r\n##$SERIAL NUMBER=" + s.Sn + "\r\n##$CODE=" + code(s.Code) + "\r\n##$DELETED=" + (s.Deleted ? 1 : 0) + "\r\n");
                if (Nc > 0)
                {
                    o.Append("##CONCENTRATIONS=(NCU)\r\n");
                    for (int j = 0; j < Nc; j++) o.Append("(" + constituents[j].Name + ", " + num(s.Lab[j]) + ", " + constituents[j].Unit + ")\r\n");
                }
                o.Append("##XUNITS=" + Spectra.jcUnit(xUnit, 0) + "\r\n##YUNITS=" + Spectra.jcUnit(yUnit, 0) + "\r\n##XFACTOR=1\r\n##YFACTOR=1\r\n");
                o.Append("##FIRSTX=" + num(Sw) + "\r\n##LASTX=" + num(Ew) + "\r\n##DELTAX=" + num(dx) + "\r\n##NPOINTS=" + Nw + "\r\n##FIRSTY=" + num(s.Spect[0]) + "\r\n");
                o.Append("##XYDATA=(X++(Y..Y))\r\n");
                for (int j = 0; j < Nw; j += 10)
                {
                    o.Append(num(Sw + j * dx));
                    for (int v = j; v < Math.Min(j + 10, Nw); v++) o.Append(" " + num(s.Spect[v]));
                    o.Append("\r\n");
                }
                o.Append("##END=\r\n");
            }
            o.Append("##END=\r\n");
            File.WriteAllText(file, o.ToString());
        }

        /// <summary>Writes serie as JSON, which Spectra.readJSON reads back.</summary>
        public void writeJSON(string file, Serie serie)
        {
            File.WriteAllText(file, JsonConvert.SerializeObject(serie, Formatting.Indented));
        }

        /// <summary>
        /// Writes the spectra as columns: a header with xUnit and the sample names, then one line
        /// per point with the x value and the sample values. allSamples false writes only the
        /// selected samples.
        /// </summary>
        public void writeTXT(string file, string separator, bool allSamples)
        {
            Sample[] s = samples.Where(p => allSamples || p.Selected).ToArray();
            StringBuilder o = new StringBuilder();
            o.Append(xUnit + separator + string.Join(separator, s.Select(p => p.Name)) + "\r\n");
            for (int j = 0; j < Nw; j++)
                o.Append(num(Sw + j * (Ew - Sw) / (Nw - 1)) + separator + string.Join(separator, s.Select(p => num(p.Spect[j]))) + "\r\n");
            File.WriteAllText(file, o.ToString());
        }
    }
}

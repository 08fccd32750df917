/*
 * Round-trips a made sample set through the Serie writers for ISI, JCAMP, SPC, JSON and text,
 * reading each file back with the matching Spectra reader. Hand-built CSV, SPC, OPUS, SVF and DA
 * files are read as well. Several tests call a head reader on one Spectra for ns and nw, size a
 * second Spectra from them, and then run the full read, which returns the sample count. Readers
 * report failure with negative codes, or with null for CFL and JSON. Each test writes into its own
 * temp folder, made in the constructor and removed with all its files in Dispose.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using GarteTix;
using Xunit;

namespace GarteTix.Tests
{
    public class FileFormatTests : IDisposable
    {
        /// <summary>
        /// A new GUID-named folder per test instance; xUnit builds a new instance for each test, so
        /// no two tests share files.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "fmt" + Guid.NewGuid().ToString("N"));

        public FileFormatTests() { Directory.CreateDirectory(dir); }
        public void Dispose() { Directory.Delete(dir, true); }

        string F(string name) { return Path.Combine(dir, name); }

        /// <summary>
        /// Two samples, two constituents, five points 1100..1108 nm; the second sample is deleted.
        /// The samples are made without their constructor, which sizes the arrays from MainWindow
        /// (a WPF window, which does not load here).
        /// </summary>
        static Serie Set()
        {
            // Nw 5 over 1100..1108 gives a step of (1108 - 1100) / (5 - 1) = 2, the wi the head
            // readers must report.
            Serie s = new Serie { Name = "wheat", Description = "wheat 2024", Mn = "M1", Source = "XDS", Nw = 5, Sw = 1100, Ew = 1108, xUnit = "nm", yUnit = "absorbance", Type = "spectra" };
            s.constituents.Add(new Constituent(0, "Protein", "%", true, false));
            s.constituents.Add(new Constituent(1, "Moisture", "%", true, false));
            for (int i = 0; i < 2; i++)
            {
                Sample p = (Sample)FormatterServices.GetUninitializedObject(typeof(Sample));
                p.Position = i + 1; p.Name = "S" + (i + 1); p.Id = "id" + i; p.Code = "" + (7 + i); p.Sn = "3010";
                // The first sample is selected and not deleted, the second deleted and not
                // selected, so writers and readers that use these flags can be told apart.
                p.Selected = i == 0; p.Deleted = i == 1;
                // Day and minute differ between the samples, so dates swapped between samples fail
                // the comparison.
                p.Datetime = new DateTime(2024, 3, 5 + i, 10, 20 + i, 0);
                p.Lab = new float[] { 12.5f + i, 9.25f - i };
                // The spectra include a negative value and values below 0.01, and all are compared
                // for exact equality after reading back.
                p.Spect = new float[] { 0.1f, 0.2f + i, 0.3f, -0.45f, 1.5e-3f * (i + 1) };
                s.samples.Add(p);
            }
            return s;
        }

        /// <summary>
        /// Compares a read-back Spectra with the Serie field by field with exact float equality;
        /// dateFromUnix takes the date from ll_dates as seconds from the Unix epoch instead of from
        /// l_datetimes.
        /// </summary>
        static void Same(Serie a, Spectra r, bool dateFromUnix)
        {
            Assert.Equal(2, r.ns); Assert.Equal(5, r.nw); Assert.Equal(2, r.nc);
            Assert.Equal(new[] { "Protein", "Moisture" }, r.const_name.Take(2));
            for (int i = 0; i < 2; i++)
            {
                Sample p = a.samples[i];
                Assert.Equal(p.Name, r.l_samplename[i]); Assert.Equal(p.Id, r.l_sampleid[i]); Assert.Equal(p.Code, r.l_pcode[i].ToString());
                // The deleted sample is still read back, marked with 1 in l_delete.
                Assert.Equal(p.Deleted ? 1 : 0, r.l_delete[i]);
                Assert.Equal(p.Datetime, dateFromUnix ? new DateTime(1970, 1, 1).AddSeconds(r.ll_dates[i]) : r.l_datetimes[i]);
                for (int j = 0; j < 2; j++) Assert.Equal(p.Lab[j], r.l_lab[i, j]);
                for (int j = 0; j < 5; j++) Assert.Equal(p.Spect[j], r.l_spect[i, j]);
            }
        }

        [Fact]
        public void IsiAndJcampAreReadBackAsWritten()
        {
            Serie a = Set();
            a.writeISIall(F("w.cal"));
            Spectra h = new Spectra();
            // The head read returns 0 and gives the sizes for the second Spectra; wi comes out as
            // 2, as worked out in Set.
            Assert.Equal(0, h.readISIhead(F("w.cal")));
            Assert.Equal(new float[] { 2, 5, 2, 1100, 1108, 2 }, new float[] { h.ns, h.nw, h.nc, h.sw, h.ew, h.wi });
            Spectra r = new Spectra(h.ns, h.nw);
            // Returns the sample count, 2, which includes the deleted sample.
            Assert.Equal(2, r.readISI(F("w.cal")));
            Same(a, r, true);
            Assert.Equal(new[] { "wheat 2024", "M1", "3010" }, new[] { r.fileid, r.mn, r.sn });

            a.writeJC(F("w.dx"));
            h = new Spectra();
            Assert.Equal(0, h.readJChead(F("w.dx")));
            // Boxed as objects so the int, float and string fields are compared along with their
            // types; the JCAMP head also reports both axis units.
            Assert.Equal(new object[] { 2, 5, 2, 1100f, 1108f, 2f, "nm", "absorbance" }, new object[] { h.ns, h.nw, h.nc, h.sw, h.ew, h.wi, h.xUnit, h.yUnit });
            r = new Spectra(h.ns, h.nw);
            Assert.Equal(2, r.readJC(F("w.dx")));
            Same(a, r, false);
            Assert.Equal(new[] { "wheat 2024", "M1", "3010", "XDS" }, new[] { r.fileid, r.mn, r.sn, r.instr });
        }

        [Fact]
        public void SpcAndJsonAreReadBackAsWritten()
        {
            // the SPC export: one file per sample (here the second), id and serial number in the log text
            Serie a = Set();
            Sample p = a.samples[1];
            // Writes only sample index 1, with a log text holding its id and serial number, which
            // readSPC recovers into l_sampleid and sn.
            a.writeSPC(F("w.spc"), false, 1, "id = " + p.Id + "\r\nsn = " + p.Sn + "\r\n");
            Spectra h = new Spectra();
            Assert.Equal(0, h.readSPChead(F("w.spc")));
            // The single written sample gives ns 1, and the even 2-nm step gives type_uneven
            // false.
            Assert.Equal(new object[] { 1, 5, 1100f, 1108f, 2f, 3, 2, false }, new object[] { h.ns, h.nw, h.sw, h.ew, h.wi, h.xtype, h.ytype, h.type_uneven });
            Spectra r = new Spectra(h.ns, h.nw);
            Assert.Equal(1, r.readSPC(F("w.spc")));
            Assert.Equal(new[] { "S2", "id1", "3010", "XDS" }, new[] { r.l_samplename[0], r.l_sampleid[0], r.sn, r.instr });
            Assert.Equal(p.Datetime, new DateTime(1970, 1, 1).AddSeconds(r.ll_dates[0]));
            for (int j = 0; j < 5; j++) Assert.Equal(p.Spect[j], r.l_spect[0, j]);

            // readJSON makes its Samples through the constructor (MainWindow), so only a serie without samples is read back here
            a.samples.Clear();
            // The same serie is both the target and the argument; with no samples Ns reads back as
            // 0.
            a.writeJSON(F("w.json"), a);
            Serie b = new Spectra().readJSON(F("w.json"));
            Assert.Equal(new object[] { "wheat", "wheat 2024", "M1", "XDS", "nm", "absorbance", 5, 1100f, 1108f, 0 }, new object[] { b.Name, b.Description, b.Mn, b.Source, b.xUnit, b.yUnit, b.Nw, b.Sw, b.Ew, b.Ns });
            // Constituents come back with name and unit as separate fields.
            Assert.Equal(new[] { "Protein %", "Moisture %" }, b.constituents.Select(c => c.Name + " " + c.Unit));
        }

        [Fact]
        public void TxtIsReadBackByTheCsvReader()
        {
            Serie a = Set();
            // true writes both samples and false only one; of the two, only the first is selected
            // and not deleted.
            a.writeTXT(F("all.csv"), ";", true);
            a.writeTXT(F("sel.csv"), ";", false);
            Spectra r = new Spectra();
            Assert.Equal(2, r.readCSV(F("all.csv")));
            // The CSV reader finds the even step and takes the second sample's name from the text
            // export.
            Assert.Equal(new object[] { 5, 1100f, 1108f, 3, "S2", false }, new object[] { r.nw, r.sw, r.ew, r.xtype, r.l_samplename[1], r.type_uneven });
            for (int i = 0; i < 2; i++) for (int j = 0; j < 5; j++) Assert.Equal(a.samples[i].Spect[j], r.l_spect[i, j]);
            Assert.Equal(1, r.readCSV(F("sel.csv")));
        }

        [Fact]
        public void InstrumentCsvWithDecimalCommaAndHeaderLines()
        {
            // Semicolon-separated key and value lines come before the data, then wavelength;value
            // rows with decimal commas: three points 0.5 apart.
            File.WriteAllText(F("o.csv"), "Sample name;Grain 7\nDate;2023-11-02 08:15:30\nInstrument;OmnisNIR\nSerial;77\nnm;Grain 7\n1000,0;0,5\n1000,5;0,25\n1001,0;0,125\n");
            Spectra r = new Spectra();
            Assert.Equal(1, r.readCSV(F("o.csv")));
            Assert.Equal(new object[] { "Grain 7", "OmnisNIR", "77", 3, 0.5f }, new object[] { r.samplename, r.instr, r.sn, r.nw, r.wi });
            // l_dates holds day, month, year, hour, minute, second, so the header's date and time
            // come back in that order.
            Assert.Equal(new[] { 2, 11, 2023, 8, 15, 30 }, Enumerable.Range(0, 6).Select(k => r.l_dates[0, k]));
            Assert.Equal(0.125f, r.l_spect[0, 2]);
        }

        [Fact]
        public void CsvNamesSurviveTheTextExport()
        {
            // Names containing spaces must come through the ';' text export whole.
            Serie a = new Serie { Nw = 3, Sw = 1100, Ew = 1104, xUnit = "nm" };
            foreach (string n in new[] { "Wheat A", "Wheat B", "Barley C" })
            {
                Sample p = (Sample)FormatterServices.GetUninitializedObject(typeof(Sample));
                p.Name = n; p.Selected = true; p.Spect = new float[] { 0.1f, 0.2f, 0.3f };
                a.samples.Add(p);
            }
            string f = F("set.csv");
            a.writeTXT(f, ";", true);
            Spectra r = new Spectra();
            Assert.Equal(3, r.readCSV(f));
            Assert.Equal(new[] { "Wheat A", "Wheat B", "Barley C" }, r.l_samplename.Take(3));
        }

        [Fact]
        public void MetrohmCsvHasTheXValuesFirstAndOneSpectrumPerLine()
        {
            // The sample name comes from the file name without its extension, space included.
            string f = F("grain 7.csv");
            // The first line is the x axis and each further line one spectrum: four points 0.5
            // apart and two samples.
            File.WriteAllText(f, "1000;1000,5;1001;1001,5\n0,5;0,25;0,125;0,0625\n0,1;0,2;0,3;0,4\n");
            Spectra r = new Spectra();
            Assert.Equal(2, r.readCSV(f));
            Assert.Equal(new object[] { 4, 1000f, 1001.5f, 0.5f }, new object[] { r.nw, r.sw, r.ew, r.wi });
            Assert.Equal(new[] { 0.5f, 0.25f, 0.125f, 0.0625f }, Enumerable.Range(0, 4).Select(j => r.l_spect[0, j]));
            Assert.Equal(0.4f, r.l_spect[1, 3]);
            Assert.Equal(new[] { "grain 7", "grain 7" }, r.l_samplename.Take(2));
        }

        /// <summary>A multi-file SPC with stored x values and 32-bit integer y (exponent 8: y = int * 2^-24).</summary>
        static byte[] MultiSpc(float[] x)
        {
            int n = x.Length;
            // A 512-byte header, then n float x values, then two subfiles of a 32-byte header plus
            // n int y values each; for n = 6 that is 512 + 24 + 2·56 = 648 bytes.
            byte[] b = new byte[512 + 4 * n + 2 * (32 + 4 * n)];
            b[0] = 0x04 | 0x80; b[1] = 0x4B; b[3] = 8;
            BitConverter.GetBytes(n).CopyTo(b, 4);
            BitConverter.GetBytes(2).CopyTo(b, 24);
            b[28] = 3; b[29] = 129;
            // Packs minute, hour, day, month and year into one int with shifts 0, 6, 11, 16 and
            // 20; the reader must unpack them to the DateTime asserted below.
            BitConverter.GetBytes(2021 << 20 | 6 << 16 | 15 << 11 | 9 << 6 | 30).CopyTo(b, 32);
            Encoding.ASCII.GetBytes("NIRS").CopyTo(b, 45);
            for (int j = 0; j < n; j++) BitConverter.GetBytes(x[j]).CopyTo(b, 512 + 4 * j);
            for (int i = 0; i < 2; i++)
            {
                // Start of subfile i; its y values begin 32 bytes further on.
                int p = 512 + 4 * n + i * (32 + 4 * n);
                b[p + 1] = 8;
                // The int is (i+1)(j+1)·2^22, which at scale 2^-24 is (i+1)(j+1)/4: 0.25 for
                // sample 0 point 0 and 3 for sample 1 point 5.
                for (int j = 0; j < n; j++) BitConverter.GetBytes((i + 1) * (j + 1) << 22).CopyTo(b, p + 32 + 4 * j);
            }
            return b;
        }

        [Fact]
        public void SpcMultiFileWithXValues()
        {
            File.WriteAllBytes(F("u.spc"), MultiSpc(new float[] { 1000, 1002, 1004, 1007, 1008, 1011 }));
            // Sized for one sample although the file holds two; readSPC still returns 2 and fills
            // both rows.
            Spectra r = new Spectra(1, 6);
            Assert.Equal(2, r.readSPC(F("u.spc")));
            // The x steps 2, 2, 3, 1, 3 are uneven, so the stored x values come back in xdata; the
            // bytes written at 28 and 29 come back as xtype and ytype.
            Assert.Equal(new object[] { true, 1000f, 1011f, 3, 129, "NIRS" }, new object[] { r.type_uneven, r.sw, r.ew, r.xtype, r.ytype, r.instr });
            Assert.Equal(1007f, r.xdata[3]);
            Assert.Equal(new DateTime(2021, 6, 15, 9, 30, 0), new DateTime(1970, 1, 1).AddSeconds(r.ll_dates[1]));
            Assert.Equal(0.25f, r.l_spect[0, 0]); Assert.Equal(3f, r.l_spect[1, 5]);

            // one jump in the x steps is a detector change: two segments
            File.WriteAllBytes(F("d.spc"), MultiSpc(new float[] { 1000, 1002, 1004, 1010, 1012, 1014 }));
            r = new Spectra();
            Assert.Equal(0, r.readSPChead(F("d.spc")));
            // Steps 2, 2, 6, 2, 2 split the grid after 1004, so the first segment has 3 points and
            // the second starts at 1010.
            Assert.Equal(new object[] { false, 2, 3, 1004f, 1010f, 2 }, new object[] { r.type_uneven, r.numseg, r.nw1, r.ew1, r.sw2, r.ns });
        }

        [Fact]
        public void OpusAbsorbanceBlock()
        {
            byte[] b = new byte[400];
            new byte[] { 10, 10, 0xFE, 0xFE }.CopyTo(b, 0);
            BitConverter.GetBytes(24).CopyTo(b, 12); BitConverter.GetBytes(3).CopyTo(b, 16);
            // Three directory entries at 24 + 12k, each a type byte with an offset at 32 + 12k,
            // pointing to the data at 100 and the parameter blocks at 140 and 300.
            int[] types = { 15, 31, 32 }, offsets = { 100, 140, 300 };
            for (int k = 0; k < 3; k++) { b[24 + 12 * k] = (byte)types[k]; BitConverter.GetBytes(offsets[k]).CopyTo(b, 32 + 12 * k); }
            // Four floats: 0, 0.5, 1 and 1.5.
            for (int j = 0; j < 4; j++) BitConverter.GetBytes(0.5f * j).CopyTo(b, 100 + 4 * j);
            int p = 140;
            // Writes one parameter as a three-letter name, a type short and a length in 2-byte
            // words, then the value, and moves p past it by 8 + 2·words bytes: NPT with 2 words
            // takes 12.
            Action<string, short, short, byte[]> par = (name, type, words, v) =>
            {
                Encoding.ASCII.GetBytes(name).CopyTo(b, p); BitConverter.GetBytes(type).CopyTo(b, p + 4); BitConverter.GetBytes(words).CopyTo(b, p + 6);
                v.CopyTo(b, p + 8); p += 8 + 2 * words;
            };
            par("NPT", 0, 2, BitConverter.GetBytes(4));
            par("FXV", 1, 4, BitConverter.GetBytes(9000.0));
            par("LXV", 1, 4, BitConverter.GetBytes(8994.0));
            par("CSF", 1, 4, BitConverter.GetBytes(2.0));
            // The strings end in a zero byte and fit their word count: 11 bytes in 6 words.
            par("DAT", 2, 6, Encoding.ASCII.GetBytes("14/03/2019\0"));
            par("TIM", 2, 12, Encoding.ASCII.GetBytes("10:32:11.123 (GMT+1)\0"));
            // Each parameter block ends with END.
            Encoding.ASCII.GetBytes("END").CopyTo(b, p);
            p = 300;
            par("SRN", 2, 4, Encoding.ASCII.GetBytes("1234\0"));
            Encoding.ASCII.GetBytes("END").CopyTo(b, p);
            File.WriteAllBytes(F("a.0"), b);

            Spectra r = new Spectra();
            Assert.Equal(1, r.readOPUShead(F("a.0")));
            // The stored 1.5 comes back as 3, which is 1.5 times the 2.0 stored under CSF; the
            // serial number comes from the second block.
            Assert.Equal(new object[] { 4, 9000f, 8994f, "1234", 3f }, new object[] { r.nw, r.sw, r.ew, r.sn, r.l_spect[0, 3] });
            // dates holds day, month, year, hour, minute, second; the milliseconds and zone text
            // in TIM are left out.
            Assert.Equal(new[] { 14, 3, 2019, 10, 32, 11 }, r.dates);
        }

        [Fact]
        public void SvfAndDaFiles()
        {
            // A header line, a line of four numbers, one constituent name line, then one
            // tab-separated line per sample whose fourth field is read as source, fifth as the
            // delete flag, sixth as the timestamp and last three as the spectrum.
            File.WriteAllText(F("s.svf"), "SVF\tfid\tM2\tSN9\tSS2500\n680\t682\t3\t0\nBLANK CONSTITUENT\n" +
                "A\ta1\t5\tU1\t0\t2022-01-02 03:04:05\t-1\t0.1\t0.2\t0.3\nB\tb1\t6\tU2\t1\t2022-01-03 03:04:05\t-1\t1\t2\t3\n");
            Spectra h = new Spectra();
            Assert.Equal(0, h.readSVFhead(F("s.svf")));
            Spectra r = new Spectra(h.ns, h.nw);
            Assert.Equal(2, r.readSVF(F("s.svf")));
            // One constituent from the single name line; instr is the header's fifth field.
            Assert.Equal(new object[] { 1, "BLANK CONSTITUENT", "U2", 1, "SS2500", 3f }, new object[] { r.nc, r.const_name[0], r.l_source[1], r.l_delete[1], r.instr, r.l_spect[1, 2] });
            Assert.Equal(new DateTime(2022, 1, 2, 3, 4, 5), r.l_datetimes[0]);

            using (BinaryWriter bw = new BinaryWriter(File.Create(F("v.da"))))
            {
                // BinaryWriter gives each string a length prefix and writes ints, floats and longs
                // little-endian.
                bw.Write(Encoding.ASCII.GetBytes("DA01")); bw.Write("vision"); bw.Write("M3"); bw.Write("91");
                bw.Write(1); bw.Write(4); bw.Write(1); bw.Write(2); bw.Write(400f); bw.Write(406f);
                bw.Write("Fat");
                // One sample record: two strings, an int, a byte, a long and a float that comes
                // back as the Fat lab value, then the four spectrum values.
                bw.Write("P1"); bw.Write("i1"); bw.Write(3); bw.Write((byte)0); bw.Write(86400L); bw.Write(4.5f);
                foreach (float v in new[] { 1f, 2f, 3f, 4f }) bw.Write(v);
            }
            h = new Spectra();
            Assert.Equal(0, h.readDAhead(F("v.da")));
            Assert.Equal(new object[] { 1, 4, 2, 2, 2f }, new object[] { h.ns, h.nw, h.numseg, h.nw1, h.wi });
            r = new Spectra(h.ns, h.nw);
            Assert.Equal(1, r.readDA(F("v.da")));
            // The long 86400 comes back unchanged in ll_dates.
            Assert.Equal(new object[] { "Fat", 4.5f, 4f, 86400L, "vision" }, new object[] { r.const_name[0], r.l_lab[0, 0], r.l_spect[0, 3], r.ll_dates[0], r.fileid });
        }

        [Fact]
        public void MissingTruncatedOrUnsupportedFilesAreErrors()
        {
            Spectra r = new Spectra();
            string none = F("none");
            // Each reader reports a missing file with a negative code instead of throwing.
            Assert.All(new Func<string, int>[] { r.readSPC, r.readISIhead, r.readDA, r.readSVF, r.readJChead, r.readCSV, r.readOPUShead }, read => Assert.True(read(none) < 0));
            Assert.Null(r.readCFL(none)); Assert.Null(r.readJSON(none));
            // a CFL list whose SPC file is missing, or whose line has fewer values than the header names
            File.WriteAllText(F("m.cfl"), "File/Comp,Protein\r\nnone.spc,12.5\r\n");
            Assert.Null(r.readCFL(F("m.cfl")));

            Serie a = Set();
            a.writeSPC(F("t.spc"), true, 0, "");
            File.WriteAllText(F("c.cfl"), "File/Comp,Protein,Moisture\r\nt.spc,12.5\r\n");
            Assert.Null(r.readCFL(F("c.cfl")));
            // Cutting the written SPC to its first 540 bytes leaves the spectrum short, and the
            // read must then return a negative code.
            File.WriteAllBytes(F("t.spc"), File.ReadAllBytes(F("t.spc")).Take(540).ToArray());
            Assert.True(r.readSPC(F("t.spc")) < 0);

            a.writeJC(F("j.dx"));
            string link = File.ReadAllText(F("j.dx"));
            // A JCAMP file whose data type is no longer LINK is refused by the head reader with
            // -9.
            File.WriteAllText(F("j.dx"), link.Replace("##DATA TYPE=LINK", "##DATA TYPE=INFO"));
            Assert.Equal(-9, r.readJChead(F("j.dx")));
            // Replacing the first x/y pair with a token that does not parse makes the full read
            // return -10.
            File.WriteAllText(F("j.dx"), link.Replace("1100 0.1", "1100@A"));
            Assert.Equal(-10, r.readJC(F("j.dx")));
        }
    }
}

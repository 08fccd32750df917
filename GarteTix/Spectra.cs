using System;

namespace GarteTix
{
    /// <summary>
    /// Flat-array form of a sample set, used for calculation and by the file readers and writers.
    /// l_spect is [sample, point], l_lab is [sample, constituent]. nw points run from sw to ew in
    /// steps of wi; with numseg 2 the first segment has nw1 points (sw..ew1), the second sw2..ew2.
    /// l_delete holds 1 for a deleted sample and 0 for a kept one. l_dates and dates hold day,
    /// month, year, hour, minute, second; ll_dates holds unix times.
    /// </summary>
    public partial class Spectra
    {
        public int ns;
        public int nw;
        public int nc;
        public int nw1;
        public int numseg;
        public int xtype;
        public int ytype;

        public float sw;
        public float ew;
        public float wi;
        public float sw2;
        public float ew1;
        public float ew2;

        public string mn;
        public string sn;
        public string fileid;
        public string fileinfo;
        public string instr = "";
        public string samplename;
        public string xUnit;
        public string yUnit;

        public bool type_uneven;
        public float[] xdata;
        public float[] spect;
        public float[,] std;

        public float[,] l_spect;
        public float[,] l_lab;
        public string[] const_name;
        public string[] units;
        public string[] l_samplename;
        public string[] l_sampleid;
        public string[] l_source;
        public int[] l_pcode;
        public int[] l_delete;
        public DateTime[] l_datetimes;
        public int[,] l_dates;
        public int[] dates;
        public long[] ll_dates;

        /// <summary>
        /// Header only: the readers fill ns, nw, nc and the range, and the caller then sizes a
        /// new Spectra from them.
        /// </summary>
        public Spectra()
        {
            // nc is only known after construction and const_name[i] is written directly, so the
            // names get a room of 100 constituents; the other constructor gives more when asked.
            const_name = new string[100];
            units = new string[100];
            dates = new int[6];
        }

        public Spectra(int ns, int nw, int nc = 100) : this()
        {
            this.ns = ns;
            this.nw = nw;
            if (nc > const_name.Length) { const_name = new string[nc]; units = new string[nc]; }
            l_spect = new float[ns, nw];
            l_lab = new float[ns, const_name.Length];
            l_samplename = new string[ns];
            l_sampleid = new string[ns];
            l_source = new string[ns];
            l_pcode = new int[ns];
            l_delete = new int[ns];
            l_datetimes = new DateTime[ns];
            l_dates = new int[ns, 6];
            ll_dates = new long[ns];
            spect = new float[nw];
            xdata = new float[nw];
        }
    }
}

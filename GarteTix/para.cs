/*
 * Only data: public fields with no constructor or logic, so every setting starts at its type
 * default (0, false or null) until a caller writes it.
 */
namespace GarteTix
{
    /// <summary>
    /// Settings of one PLS calibration run (MainWindow.ManualPLSCalibration.cs,
    /// MainWindow.PLSCVGroup.cs).
    /// </summary>
    public class para
    {
        public string path, path2;
        public int scatt, scatt2;
        public int der0, der1, der2;
        public int d2er, d2er0, d2er1, d2er2;
        /// <summary>
        /// Nullable, so unlike the other counts it starts as null rather than 0.
        /// </summary>
        public int? PCs;
        public int PCpos;
        public int nw;
        public int CVcat;
        public int StopRule;
        public EN_Mode mode;
        public Project project;
        public double selected;
        public bool spf, bvs, RedSample, scripted;
    }
}

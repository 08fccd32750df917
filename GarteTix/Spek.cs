using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;

namespace GarteTix
{
    /// <summary>
    /// Spectra of the PLS export run (MainWindow.ManualPLSCalibration.cs, pls_worker): the x axis
    /// of each spectrum, the constituent names and count, the number of channels, and the unit and
    /// page texts of the export.
    /// </summary>
    public class Spek
    {
        public List<Spectrum> liste = new List<Spectrum>();
        public string[] const_name;
        public int const_count, ch;
        public string concentrationunit, page;

        /// <summary>One spectrum; X holds its axis points.</summary>
        public class Spectrum
        {
            public Vector<double> X;
        }
    }
}

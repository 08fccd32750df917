/*
 * Holds one cross-validation sample: name, ID, date, two numeric results Out and Pre, and three
 * data arrays sized from MainWindow.wnw, wnw2 and wnc when the object is created. The setters can
 * replace these arrays with arrays of any length.
 */
using System;

namespace GarteTix
{
    public class CVSample
    {
        public string Name { get; set; }
        public string ID { get; set; }
        public double Out { get; set; }
        public int Position { get; set; }
        public double Pre { get; set; }
        public double gH { get; set; }
        public double nH { get; set; }
        public string neighbor { get; set; }
        public int Nc { get; set; }
        public DateTime Date { get; set; }
        double[] _inn=new double[MainWindow.wnw];
        public double[] Inn { get => _inn; set => _inn = value; }
        double[] _inn2 = new double[MainWindow.wnw2];
        public double[] Inn2 { get => _inn2; set => _inn2 = value; }
        double[] _lab = new double[MainWindow.wnc];
        public double[] Lab { get => _lab; set => _lab = value; }

    }
}

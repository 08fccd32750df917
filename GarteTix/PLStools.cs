using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using MathNet.Numerics.LinearAlgebra;

namespace GarteTix
{
    /// <summary>
    /// Writes a PLS model as C source (the calDLL export): the x axis points of the spectra, the
    /// regression coefficients b and a function predict() that returns the sum of b[i]·x[i] for a
    /// spectrum x given at those points.
    /// </summary>
    public class PLStools
    {
        private readonly PLShome pls;
        private readonly Vector<double> points;

        public PLStools(PLShome pls, Vector<double> points)
        {
            this.pls = pls;
            this.points = points;
        }

        public void write(string path)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("/* PLS model: y = sum of b[i] * x[i] */");
            sb.AppendLine("#define NPOINTS " + points.Count);
            sb.AppendLine("#define NB " + pls.b.Length);
            sb.AppendLine("const double points[NPOINTS] = { " + Join(points.ToArray()) + " };");
            sb.AppendLine("const double b[NB] = { " + Join(pls.b) + " };");
            sb.AppendLine();
            sb.AppendLine("double predict(const double *x)");
            sb.AppendLine("{");
            sb.AppendLine("    double y = 0.0;");
            sb.AppendLine("    for (int i = 0; i < NB; i++) y += b[i] * x[i];");
            sb.AppendLine("    return y;");
            sb.AppendLine("}");
            File.WriteAllText(path, sb.ToString());
        }

        private static string Join(double[] values)
        {
            return string.Join(", ", values.Select(v => v.ToString("R", CultureInfo.InvariantCulture)));
        }
    }
}

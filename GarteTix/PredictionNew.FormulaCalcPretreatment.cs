/*
 * Derives extra result columns from text formulas, appends results to a delimited file and applies
 * up to two configured pretreatment passes to spectra. Formulas take the path calculateCalc,
 * SY_Prepare, variable substitution, SY_PrepareIF, then SY_Execute, which hands tokens to
 * ShuntingYardSimpleMath. Spectra go from a pretreatment overload into pretreat, which may split
 * each spectrum at dc and then runs scatter correction, derivative and projection in that order.
 * The projection matrix scP is a shared field, so pretreatment must build it before pretreat reads
 * it. Each pass is configured per index j from arrays such as scatt, der, signal and their
 * second-pass counterparts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Accord.MachineLearning;
using Accord.Math;
using System.IO;
using System.Data.SQLite;
using Accord.Statistics.Analysis;

namespace GarteTix
{
    public partial class PredictionNew
    {
        /// <summary>
        /// Progress reports from this worker are ignored; the handler body is empty.
        /// </summary>
        private void worker41_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            
        }
        
        /// <summary>
        /// A worker error is shown to the user. running is cleared after success or error.
        /// </summary>
        private void worker41_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                System.Windows.MessageBox.Show(e.Error.Message);
                running = false;
                return;
            }

            // On success the worker's result object is only written to the console, not shown in
            // the UI.
            Console.Out.Write(e.Result);

            running = false;
        }

        /// <summary>
        /// Fills the last formular.Count columns of every row of ergb in place. Formula k goes to
        /// column ncc - formular.Count + k, and name[o] is the variable name of column o. Each
        /// formula can reference any column left of its own, including earlier formula results in
        /// the same row. For example, with ncc = 5 and two formulas, the first fills column 3 using
        /// names 0 to 2, and the second fills column 4 using names 0 to 3. Always returns 0.
        /// </summary>
        public int calculateCalc(List<string> name, List<string> formular, int nss, int ncc, float[][] ergb)
        {


            for (int j = 0; j < nss; j++)
            {
                // Looping e upward matters: a formula's column is written before later formulas of
                // the same row read it through the substitution below.
                for (int e = (ncc - formular.Count); e < ncc; e++)
                {
                    float result = 0;

                    string tempcalc = formular[e - (ncc - formular.Count)];

                    // Padding must come before substitution, because a name is replaced only when
                    // it stands between spaces, so a name that is part of a longer word is left
                    // alone.
                    tempcalc = SY_Prepare(tempcalc);

                    // Only columns 0 to e-1 are substituted. A name pointing at the current column
                    // or a later one stays as text and reaches the evaluator unchanged.
                    for (int o = 0; o < e; o++) tempcalc = tempcalc.Replace(" " + name[o] + " ", " " + ergb[j][o].ToString() + " ");

                    // Conditions are resolved after substitution, so the comparisons inside an if
                    // see numbers rather than names.
                    tempcalc = SY_PrepareIF(tempcalc);

                    try
                    {
                        result = (float)SY_Execute(tempcalc);
                    }
                    catch (Exception exc)
                    {
                        string messg = exc.Message;
                        // Any evaluation failure stores the sentinel 999.999 in the cell instead
                        // of stopping the loop. The exception message is read but not used.
                        result = 999.999f;
                    }

                    // When zeroing is set, a negative result becomes 0.001, so that column never
                    // holds a negative value.
                    if (zeroing == true && result < 0)
                    {
                        result = 0.001f;
                    }

                    ergb[j][e] = result;
                }
            }

            return 0;
        }

        /// <summary>
        /// Puts spaces around every operator and bracket and around the whole string, so SY_Execute
        /// can split on spaces. Function names become a leading operand followed by a one-letter
        /// operator token, which the evaluator interprets. LOG10 is replaced before LOG; in the
        /// other order LOG10 would leave a stray 10. Square brackets become round ones. The last
        /// three replacements rejoin two-character operators that the single-character passes
        /// split. For example, "&lt;=" becomes "&lt; = " after the "=" pass and " &lt;  = " after
        /// the "&lt;" pass, and "&lt;  =" then collapses back to "&lt;=".
        /// </summary>
        public string SY_Prepare(string calc)
        {
            //function to prepare string for shunting yard calculating

            calc = calc.Replace("SQRT", " 2 r ").Replace("LOG10", " 10 g ").Replace("LOG", " 10 g ").Replace("LN", " 2 l ").Replace("[", " ( ").Replace("]", " ) ").Replace("(", " ( ").Replace(")", " ) ").Replace("+", " + ").Replace("-", " - ").Replace("*", " * ").Replace("/", " / ").Replace("%", " % ").Replace("^", " ^ ").Replace("==", " == ").Replace("=", " = ").Replace(">", " > ").Replace("<", " < ").Replace("<  =", "<=").Replace(">  =", ">=").Replace("=  =", "==") + " ";

            return " " + calc;
        }
        /// <summary>
        /// Handles one formula of the form "if (condition) value else value". The condition is the
        /// text between the first "(" and the first ")", so it cannot contain brackets of its own.
        /// The true branch runs from that ")" to the first "else", and the false branch is
        /// everything after "else". Only the chosen branch is returned, and it is evaluated later
        /// by SY_Execute. If there is no if, or no comparison is found, the text is returned
        /// unchanged apart from a leading space.
        /// </summary>
        public string SY_PrepareIF(string calc)
        {
            //function to prepare if string for executing 
            //i.e. split if(...) up
            //bit prehistoric but works
            if (calc.Trim().ToLower().StartsWith("if") && calc.Trim().ToLower().Contains("(") && calc.Trim().ToLower().Contains(")") && calc.Trim().ToLower().Contains("else"))
            {
                string ifsave = calc.Substring(calc.IndexOf("(") + 1, calc.IndexOf(")") - calc.IndexOf("(") - 1);
                string ifsave2 = calc.Substring(calc.IndexOf(")") + 1,calc.ToLower().IndexOf("else") - calc.IndexOf(")") - 1);

                string elsesave = calc.Substring(calc.ToLower().IndexOf("else") + 4);

                // The two-character operators are tested before ">" and "<". Otherwise a condition
                // with ">=" would also match ">" and be split in the wrong place.
                if (ifsave.Contains(">") || ifsave.Contains("<") || ifsave.Contains("=="))
                {
                    if (ifsave.Contains(">="))
                    {
                        // The left side stops one character before the operator, which drops the
                        // padding space added by SY_Prepare. The right side starts two characters
                        // after the first character of ">=", which skips the whole operator.
                        string leftSide = ifsave.Substring(0, ifsave.IndexOf(">") - 1);
                        string rightSide = (ifsave.Substring(ifsave.IndexOf(">") + 2));
                        // Each side of the comparison is evaluated on its own, so it may be a full
                        // arithmetic expression.
                        double leftValue = SY_Execute(leftSide);
                        double rightValue = SY_Execute(rightSide);

                        if (leftValue >= rightValue)
                            calc = ifsave2;
                        else
                            calc = elsesave;
                    }
                    else if (ifsave.Contains("<="))
                    {
                        string leftSide = ifsave.Substring(0, ifsave.IndexOf("<") - 1);
                        string rightSide = (ifsave.Substring(ifsave.IndexOf("<") + 2));
                        double leftValue = SY_Execute(leftSide);
                        double rightValue = SY_Execute(rightSide);

                        if (leftValue <= rightValue)
                            calc = ifsave2;
                        else
                            calc = elsesave;
                    }
                    else if (ifsave.Contains(">"))
                    {
                        string leftSide = ifsave.Substring(0, ifsave.IndexOf(">") - 1);
                        // For single-character operators the right side starts just after the
                        // operator, and the surrounding spaces are left for SY_Execute to trim.
                        string rightSide = (ifsave.Substring(ifsave.IndexOf(">") + 1));
                        double leftValue = SY_Execute(leftSide);
                        double rightValue = SY_Execute(rightSide);

                        if (leftValue > rightValue)
                            calc = ifsave2;
                        else
                            calc = elsesave;
                    }
                    else if (ifsave.Contains("<"))
                    {
                        string leftSide = ifsave.Substring(0, ifsave.IndexOf("<") - 1);
                        string rightSide = (ifsave.Substring(ifsave.IndexOf("<") + 1));
                        double leftValue = SY_Execute(leftSide);
                        double rightValue = SY_Execute(rightSide);

                        if (leftValue < rightValue)
                            calc = ifsave2;
                        else
                            calc = elsesave;
                    }
                    else if (ifsave.Contains("=="))
                    {
                        // Both sides are compared as doubles with exact equality, so values that
                        // differ only by rounding count as unequal.
                        string leftSide = ifsave.Substring(0, ifsave.IndexOf("==") - 1);
                        string rightSide = (ifsave.Substring(ifsave.IndexOf("==") + 2));
                        double leftValue = SY_Execute(leftSide);
                        double rightValue = SY_Execute(rightSide);

                        if (leftValue == rightValue)
                            calc = ifsave2;
                        else
                            calc = elsesave;
                    }
                }
            }


            return " " + calc;
        }
        /// <summary>
        /// Collapses runs of spaces into single separators, splits the string into tokens and
        /// evaluates them with a new ShuntingYardSimpleMath instance. The second argument to
        /// Execute is always null here. Exceptions from the evaluator are not caught; callers such
        /// as calculateCalc and SY_PrepareIF handle or pass them on.
        /// </summary>
        public double SY_Execute(string calc)
        {
            //base SY execute function.
            List<string> lcalc = calc.Trim().Replace("    ", " ").Replace("   ", " ").Replace("  ", " ").Split(' ').ToList();

            ShuntingYardSimpleMath som = new ShuntingYardSimpleMath();
            return (som.Execute(lcalc, null));
        }
        /// <summary>
        /// Appends one row for samplename to filename, joined with separator: the sample name,
        /// every value of erg, then H. A header row with "sample", the entries of nameeqa and H is
        /// written only when the file does not exist yet, so an existing file keeps its first
        /// header. Always returns 0.
        /// </summary>
        public int writeTAB(string filename, string samplename)
        {
            bool headervorhanden = false;

            if (File.Exists(filename))
            {
                headervorhanden = true;
            }

            // The true argument opens the file for appending, so earlier rows are kept.
            StreamWriter sw = new StreamWriter(filename, true);


            string data = "sample";

            if (headervorhanden == false)
            {
                for (int i = 0; i < nameeqa.Length; i++)
                {
                    data = data + separator + nameeqa[i];
                }
                // The header's last column also holds H's value rather than a fixed label.
                data = data + separator + H.ToString();
                sw.WriteLine(data);
            }

            data = samplename;

            for (int i = 0; i < erg.Length; i++)
            {
                data = data + separator + erg[i].ToString();
            }

            data = data + separator + H.ToString();


            sw.WriteLine(data);
            sw.Close();

            return 0;
        }

        /// <summary>
        /// Runs the configured pretreatment for index j on one spectrum of nw points, then an
        /// optional second pass using scatt2, der2 and signal2. Each pass feeds the output of the
        /// previous one. It resets ppreoffset and ppostoffset and overwrites the shared scP.
        /// </summary>
        private float[] pretreatment(float[] specta, int nw, int j, int dcj)
        {
            float[] mscmeanj = null;
            float[] emscvectorj = null;
            ppreoffset = 0;
            ppostoffset = 0;

            // Scatter codes 4, 5 and 8 need a reference mean, and codes 5 and 8 also need the emsc
            // vector. For every other code both stay null.
            if (scatt[j] == 4 || scatt[j] == 5 || scatt[j] == 8)
            {
                mscmeanj = mscmean[j];
            }
            if (scatt[j] == 5 || scatt[j] == 8)
            {
                emscvectorj = emsc_vector[j];
            }

            // Builds scP = I - Vcᵀ·Vc, an nw × nw matrix. Vc holds the rows of V[j] cut to nw
            // columns. When those rows are orthonormal, multiplying a spectrum by scP removes its
            // part lying in their span. This must happen before pretreat, which reads scP.
            if (signal[j] == 1)
            {
                float[,] Vc = new float[V[j].GetLength(0), nw];
                for (int ep = 0; ep < V[j].GetLength(0); ep++)
                {
                    for (int o = 0; o < nw; o++)
                    {
                        Vc[ep, o] = V[j][ep][o];
                    }
                }
                float[,] ident = new float[nw, nw];
                for (int st = 0; st < nw; st++) ident[st, st] = 1;
                scP = Accord.Math.Elementwise.Subtract(ident, Accord.Math.Matrix.TransposeAndDot(Vc, Vc));
            }

            // The single spectrum goes through the array overload with ns = 1. The der row
            // supplies the method code and its four parameters.
            specta = pretreat(specta, 1, nw, scatt[j], der[j, 0], der[j, 1], der[j, 2], der[j, 3], der[j, 4], signal[j], mscmeanj, emscvectorj, dcj);


            //second pretreatment
            if (scatt2[j] > 0 || der2[j, 0] > 0 || signal2[j] > 0)
            {
                // The reference arrays are cleared so that the first pass's arrays cannot leak
                // into a second-pass method that does not use them.
                mscmeanj = null; emscvectorj = null;

                if (scatt2[j] == 4 || scatt2[j] == 5 || scatt2[j] == 8)
                {
                    mscmeanj = mscmean2[j];
                }
                if (scatt2[j] == 5 || scatt2[j] == 8)
                {
                    emscvectorj = emsc_vector2[j];
                }

                if (signal2[j] == 1)
                {
                    // The second projection is built from the same V[j] as the first; only signal2
                    // decides whether it is applied.
                    float[,] Vc = new float[V[j].GetLength(0), nw];
                    for (int ep = 0; ep < V[j].GetLength(0); ep++)
                    {
                        for (int o = 0; o < nw; o++)
                        {
                            Vc[ep, o] = V[j][ep][o];
                        }
                    }
                    float[,] ident = new float[nw, nw];
                    for (int st = 0; st < nw; st++) ident[st, st] = 1;
                    scP = Accord.Math.Elementwise.Subtract(ident, Accord.Math.Matrix.TransposeAndDot(Vc, Vc));
                }

                specta = pretreat(specta, 1, nw, scatt2[j], der2[j, 0], der2[j, 1], der2[j, 2], der2[j, 3], der2[j, 4], signal2[j], mscmeanj, emscvectorj, dcj);
            }
            return specta;
        }

        /// <summary>
        /// Matrix form of the routine above, for ns spectra stored as rows. Both passes use the
        /// same per-index settings, and the second pass works on the first pass's output matrix.
        /// </summary>
        private float[,] pretreatment(float[,] specta, int ns, int nw, int j, int dcj)
        {
            float[,] newspecta = null;
            float[] mscmeanj = null;
            float[] emscvectorj = null;
            ppreoffset = 0;
            ppostoffset = 0;

            if (scatt[j] == 4 || scatt[j] == 5 || scatt[j] == 8)
            {
                mscmeanj = mscmean[j];
            }
            if (scatt[j] == 5 || scatt[j] == 8)
            {
                emscvectorj = emsc_vector[j];
            }

            if (signal[j] == 1)
            {
                float[,] Vc = new float[V[j].GetLength(0), nw];
                for (int ep = 0; ep < V[j].GetLength(0); ep++)
                {
                    for (int o = 0; o < nw; o++)
                    {
                        Vc[ep, o] = V[j][ep][o];
                    }
                }
                float[,] ident = new float[nw, nw];
                for (int st = 0; st < nw; st++) ident[st, st] = 1;
                scP = Accord.Math.Elementwise.Subtract(ident, Accord.Math.Matrix.TransposeAndDot(Vc, Vc));
            }

            newspecta = pretreat(specta, ns, nw, scatt[j], der[j, 0], der[j, 1], der[j, 2], der[j, 3], der[j, 4], signal[j], mscmeanj, emscvectorj, dcj);


            //second pretreatment
            if (scatt2[j] > 0 || der2[j, 0] > 0 || signal2[j] > 0)
            {
                mscmeanj = null; emscvectorj = null;

                if (scatt2[j] == 4 || scatt2[j] == 5 || scatt2[j] == 8)
                {
                    mscmeanj = mscmean2[j];
                }
                if (scatt2[j] == 5 || scatt2[j] == 8)
                {
                    emscvectorj = emsc_vector2[j];
                }

                if (signal2[j] == 1)
                {
                    float[,] Vc = new float[V[j].GetLength(0), nw];
                    for (int ep = 0; ep < V[j].GetLength(0); ep++)
                    {
                        for (int o = 0; o < nw; o++)
                        {
                            Vc[ep, o] = V[j][ep][o];
                        }
                    }
                    float[,] ident = new float[nw, nw];
                    for (int st = 0; st < nw; st++) ident[st, st] = 1;
                    scP = Accord.Math.Elementwise.Subtract(ident, Accord.Math.Matrix.TransposeAndDot(Vc, Vc));
                }

                newspecta = pretreat(newspecta, ns, nw, scatt2[j], der2[j, 0], der2[j, 1], der2[j, 2], der2[j, 3], der2[j, 4], signal2[j], mscmeanj, emscvectorj, dcj);
            }
            return newspecta;
        }

        /// <summary>
        /// Pretreats each of the ns rows separately and collects the results in a new ns × nw
        /// matrix. Rows are copied out and back, so this method does not write into spectin.
        /// </summary>
        private float[,] pretreat(float[,] spectin, int ns, int nw, int scatt, int der, int der0, int der1, int der2, int der3, int signal, float[] mscmeanm, float[] emscvector, int dc)
        {
            float[,] specin = new float[ns, nw];

            for (int o = 0; o < ns; o++)
            {
                float[] spec2 = new float[nw];
                for (int i = 0; i < nw; i++)
                {
                    spec2[i] = spectin[o, i];
                }
                spec2 = pretreat(spec2, 1, nw, scatt, der, der0, der1, der2, der3, signal, mscmeanm, emscvector, dc);

                for (int i = 0; i < nw; i++) specin[o, i] = spec2[i];

            }


            return specin;
        }
        /// <summary>
        /// With dc = 0 the whole spectrum is processed in one piece. Otherwise it is split at index
        /// dc: points 0 to dc-1 and dc to nw-1 are pretreated separately, and each part gets the
        /// matching slice of the mean and emsc vector. For example, with nw = 700 and dc = 300, the
        /// second part uses mscmeanm[300..699]. The ns argument is not read here.
        /// </summary>
        private float[] pretreat(float[] spectin, int ns, int nw, int scatt, int der, int der0, int der1, int der2, int der3, int signal, float[] mscmeanm, float[] emscvector, int dc)
        {
            if (dc == 0)
            {
                return pretreat(spectin, nw, scatt, der, der0, der1, der2, der3, signal, mscmeanm, emscvector);
            }
            else
            {
                float[] newspec = new float[nw];
                float[] spec1 = new float[nw];
                float[] msc2 = null;
                float[] emscvector2 = null;
                // When no mean or emsc vector is given, the parts receive zero-filled arrays of
                // the part's length instead of null.
                msc2 = new float[dc];
                emscvector2 = new float[dc];

                if (mscmeanm != null)
                {
                    for (int i = 0; i < dc; i++)
                    {
                        msc2[i] = mscmeanm[i];
                    }
                }
                if (emscvector != null)
                {
                    for (int i = 0; i < dc; i++)
                    {
                        emscvector2[i] = emscvector[i];
                    }
                }

                float[] temp = new float[dc];
                for (int i = 0; i < dc; i++)
                {
                    temp[i] = spectin[i];
                }
                // The parts are passed with signal 0 because scP spans all nw points and cannot be
                // applied to a shorter part.
                float[] tempspec1 = pretreat(temp, dc, scatt, der, der0, der1, der2, der3, 0, msc2, emscvector2);
                msc2 = new float[nw - dc];
                emscvector2 = new float[nw - dc];
                if (mscmeanm != null)
                {
                    for (int i = 0; i < nw - dc; i++)
                    {
                        msc2[i] = mscmeanm[i + dc];
                    }
                }
                if (emscvector != null)
                {
                    for (int i = 0; i < nw - dc; i++)
                    {
                        emscvector2[i] = emscvector[i + dc];
                    }
                }

                temp = new float[nw - dc];
                for (int i = dc; i < nw; i++)
                {
                    temp[i - dc] = spectin[i];
                }
                float[] tempspec2 = pretreat(temp, nw - dc, scatt, der, der0, der1, der2, der3, 0, msc2, emscvector2);

                for (int i = 0; i < dc; i++)
                {
                    newspec[i] = tempspec1[i];
                }
                for (int i = 0; i < nw - dc; i++)
                {
                    newspec[i + dc] = tempspec2[i];
                }

                if (signal == 1) // scatter signal on the rejoined spectrum
                {
                    newspec = Accord.Math.Matrix.Dot(newspec, scP);
                }

                return newspec;
            }
        }

        /// <summary>
        /// Core of one pretreatment pass: first a scatter correction chosen by scatt, then a
        /// derivative chosen by der, then an optional projection by scP. An unknown code skips its
        /// step. When no step applies, the same array that was passed in is returned, not a copy.
        /// preoffset is reset to 0 at the start of each call.
        /// </summary>
        private float[] pretreat(float[] spec, int nw, int scatt, int der, int der0, int der1, int der2, int der3, int signal, float[] mscmeanm, float[] emscvector)
        {
            float[] newspec = new float[nw];
            preoffset = 0;

            // Code 1 applies snv and then detrend to that result. Codes 2 to 8 and 102 each apply
            // a single method.
            if (scatt == 1)
            {
                newspec = snv(spec, nw);
                spec = detrend(newspec, nw);

            }
            else if (scatt == 2)
            {
                newspec = snv(spec, nw);
                spec = newspec;
            }
            else if (scatt == 3)
            {
                newspec = detrend(spec, nw);
                spec = newspec;
            }
            else if (scatt == 4)
            {
                newspec = msc(spec, mscmeanm, nw);
                spec = newspec;
            }
            else if (scatt == 5)
            {
                newspec = emsc(spec, mscmeanm, emscvector, nw);
                spec = newspec;
            }
            else if (scatt == 6)
            {
                newspec = cr(spec, nw);
                spec = newspec;
            }
            else if (scatt == 7)
            {
                newspec = normalize(spec, nw);
                spec = newspec;
            }
            else if (scatt == 8)
            {
                newspec = autoscale(spec, mscmeanm, emscvector, nw);
                spec = newspec;
            }
            else if (scatt == 102)
            {
                newspec = snvorig(spec, nw);
                spec = newspec;
            }

            if (der == 0) //none
            {
            }
            else if (der == 1) // ISI Ableit (NOT reell ISI-method)
            {
                newspec = ISIableit(spec, der0, der1, der2, der3, nw);
                spec = newspec;
            }
            else if (der == 2) // NR method
            {
                // This derivative method takes only the first three of the four derivative
                // parameters; der3 is not passed.
                newspec = NRableit(spec, der0, der1, der2, nw);
                spec = newspec;
            }
            else if (der == 3) // SG Ableit
            {
                newspec = SG(spec, der0, der1, der2, der3, nw);
                spec = newspec;
            }

            // scP must have been built for the same nw; a split spectrum with dc > 0 is projected
            // only after its halves are rejoined.
            if (signal == 1) // scatter signal
            {
                // scP has nw × nw entries, so the spectrum length here must equal the nw it was
                // built with.
                newspec = Accord.Math.Matrix.Dot(spec, scP);
                spec = newspec;
            }

            return spec;
        }

    }
}

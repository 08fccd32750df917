/*
 * Builds a bilingual validation report for the loaded calibration equations. Depending on the
 * flag, the output is LaTeX files or an RTF copy of the on-screen flow document, and a
 * tab-separated CSV summary is written in both cases. A background worker formats every table as
 * text from the chosen validation list and whichever model is loaded (mdl or nmdl). For each
 * validation the worker reports its index, and ProgressChanged then draws the scatter plot and
 * appends a graphics page on the UI thread while the worker waits on a shared flag. After its loop
 * the worker writes the CSV and, for LaTeX, the main and appendix .tex files, then returns a
 * plain-text block that RunWorkerCompleted parses by fixed line offsets into flow-document tables
 * before saving RTF. One timestamp taken before the worker starts names every file.
 */
using Accord.Statistics.Models.Fields;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Diagnostics;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using MahApps.Metro.Controls;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;

namespace GarteTix
{
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Builds the validation report. When latex is true it writes the LaTeX report; when false
        /// it saves the flow document as RTF. The tab-separated CSV summary is written in both
        /// cases.
        /// </summary>
        private void OnDocumentValTeX(bool latex)
        {
            try
            {
                // Saved validations win when the saved grid has rows; new validations are used
                // only when the saved grid is empty and the new grid has rows. If neither grid has
                // rows, the collection stays empty, and the worker's first access to
                // outValidations[0] throws into the worker's own catch, which logs and shows the
                // message. All three handlers capture this local, so it must be settled before
                // RunWorkerAsync.
                ObservableCollection<Validation> outValidations = new ObservableCollection<Validation>();
                if (myValidationData.Items.Count > 0)
                    outValidations = savedValidations;
                else
                    if (myNewValidationData.Items.Count > 0)
                    outValidations = newValidations;

                // One timestamp is taken here and reused for every derived name: the CSV, the main
                // .tex, the -app.tex that it includes, the plot base path handed to PaintXY and
                // PaintSPC, and the default RTF name. The names must agree, because the main file
                // refers to the appendix and to the images by these stamped names. Calling
                // DateTime.Now again later could give two stamps within one report if a second
                // boundary passes in between.
                DateTime dt = DateTime.Now;
                // waiting is the handshake between the worker thread and ProgressChanged. The
                // worker sets it true, reports progress and then polls until the UI-thread handler
                // clears it after painting. It is a captured local that both lambdas share, not a
                // field.
                bool waiting = false;
                // tex_out_flag and rtf_out_flag are opposite copies of the latex argument,
                // captured by the worker and the completion handler. Exactly one of them is true
                // for any call, so exactly one of the LaTeX branch and the RTF branch runs.
                bool tex_out_flag = false;
                if (latex)
                    tex_out_flag = true;
                bool rtf_out_flag = false;
                if (!latex)
                    rtf_out_flag = true;
                // run gates the plotting step in ProgressChanged. The plot, the page heading and
                // the image are built only while run is zero; otherwise the handler just releases
                // the worker.
                int run = 0;
                // groupData0 receives the sample Ids of the first validation's sample set. The
                // worker fills it before its first ReportProgress call, and ProgressChanged passes
                // it to PaintXY for each validation. That fill must therefore stay ahead of the
                // reporting loop.
                List<string> groupData0 = new List<string>();

                BackgroundWorker bw = new BackgroundWorker();
                // ReportProgress throws an InvalidOperationException unless WorkerReportsProgress
                // is true, and the per-validation plotting depends on those progress calls.
                bw.WorkerReportsProgress = true;
                // DoWork runs on a thread-pool thread and builds all of the report text and files.
                // Plotting and flow-document changes are routed through ReportProgress, which
                // raises ProgressChanged on the thread that started the worker. The result string
                // set at the end is what RunWorkerCompleted turns into tables.
                bw.DoWork += (object o, System.ComponentModel.DoWorkEventArgs args1) =>
                {
                    try
                    {
                        int nc = 0;
                        string[] namen = null;
                        string fileid = "";

                        // The equation count, file id and equation names come from mdl when it is
                        // loaded and from nmdl otherwise, so mdl wins when both are set. If
                        // neither is loaded, nc stays 0 and namen stays null.
                        if (mdl != null)
                        {
                            nc = mdl.nc;
                            fileid = mdl.fileid;
                            namen = mdl.nameeqa;
                        }
                        else
                            if (nmdl != null)
                        {
                            nc = nmdl.nc;
                            fileid = nmdl.fileid;
                            namen = nmdl.nameeqa;
                        }

                        // Ids come from the sample set of the first validation only. Later code
                        // reads lH, Lab and l_H of every validation at these same positions j, so
                        // all validations are read against this one sample order.
                        for (int j = 0; j < outValidations[0].SampleSet.Ns; j++)
                        {
                            groupData0.Add(outValidations[0].SampleSet.samples[j].Id);
                        }

                        string results = "";

                        // results is the LaTeX calibration table, with one row per model equation:
                        // name, unit, sample count, mean, intercept b0, SEC, R² and SECV. maxipage
                        // with \flushright lets the table use the wide page and aligns it to the
                        // right.
                        results += @"\begin{maxipage}\flushright" + "\r\n";
                        results += @"\begin{tabular}" + "\r\n";
                        results += @"{llrrrrrrrrl} \toprule" + "\r\n";
                        // The German column labels come first and the italic English labels on the
                        // next row. Each "\\\\" in these C# strings produces the LaTeX row end
                        // "\\", and the two empty cells after the mean column are matched in every
                        // data row by "&\t&\t&\t".
                        results += "Merkmal&\tEinheit&\tn&\tMittelwert&\t&\t&\tb0&\tSEC&\tR2&\tSECV\\\\ " + "\r\n";
                        results += "{\\itshape Constituent}&\t{\\itshape Unit}&\t&\t{\\itshape Mean}&\t&\t&\t&\t\\\\ \\midrule" + "\r\n";

                        if (mdl != null)
                        {
                            for (int j = 0; j < mdl.nc; j++)
                            {
                                // Unit rule for mdl equations: the default is "\% TM", a name of
                                // exactly "TM" gets "\%", and a name of exactly "Gb" gets "ml".
                                // The backslash escapes the percent sign for LaTeX. Both
                                // comparisons here are case-sensitive, so "gb" keeps the default
                                // unit.
                                string un = @"\% TM";

                                if (namen[j].Equals("TM")) un = @"\%";
                                else if (namen[j].Equals("Gb")) un = @"ml";

                                // Every statistic except R² is formatted as "N" plus
                                // DecimalsResults; for example, DecimalsResults 2 turns 3.14159
                                // into "3.14". R² always gets four decimals in this row, and the
                                // row ends with "\\" and CRLF.
                                results = results + namen[j] + "&\t" +
                                    un + "&\t" +
                                    mdl.eqa_ns[j] + "&\t" +
                                    mdl.eqa_mean[j].ToString("N" + defaults[0].DecimalsResults) + "&\t&\t&\t" +
                                    mdl.b0[j].ToString("N" + defaults[0].DecimalsResults) + "&\t" +
                                    mdl.eqa_sec[j].ToString("N" + defaults[0].DecimalsResults) + "&\t" +
                                    mdl.eqa_r2[j].ToString("N4") + " &\t " +
                                    mdl.eqa_secv[j].ToString("N" + defaults[0].DecimalsResults) + "\\\\\r\n";
                            }
                        }
                        else
                            if (nmdl != null)
                        {
                            // For nmdl, each statistic is an array per equation, and only element
                            // [0] is reported. Units come from the model: backslashes are doubled
                            // first and then "%" becomes "\%", so "% TM" turns into "\% TM". In
                            // the reverse order the backslash just added in front of "%" would be
                            // doubled, giving "\\%", which LaTeX reads as a line break followed by
                            // a comment.
                            for (int j = 0; j < nmdl.nc; j++)
                            {
                                results = results + namen[j] + "&\t" +
                                    nmdl.Unit[j].Replace(@"\", @"\\").Replace("%", @"\%") + "&\t" +
                                    nmdl.eqa_ns[j] + "&\t" +
                                    nmdl.eqa_mean[j].ToString("N" + defaults[0].DecimalsResults) + "&\t&\t&\t" +
                                    nmdl.b0[j][0].ToString("N" + defaults[0].DecimalsResults) + "&\t" +
                                    nmdl.eqa_sec[j][0].ToString("N" + defaults[0].DecimalsResults) + "&\t" +
                                    nmdl.eqa_r2[j][0].ToString("N4") + " &\t " +
                                    nmdl.eqa_secv[j][0].ToString("N" + defaults[0].DecimalsResults) + "\\\\\r\n";

                            }
                        }

                        // Closes the calibration table. It is written into the main .tex later and
                        // only when LaTeX output is chosen.
                        results += @"\bottomrule" + "\r\n" + @"\end{tabular}" + "\r\n" + @"\end{maxipage}";

                        // e counts the passes of the validation loop below. After the loop, a
                        // value of zero makes the worker list the names on both sides and cancel
                        // before any file is written.
                        int e = 0;
                        // results2 is the CSV body, with one tab-separated row per validation. The
                        // range is a single "min-max" field, and the row leaves an empty field
                        // after slope and another after RPD through the double tabs.
                        string results2 = "Constituent \tMean \tn \tRange \tSD \tSEP \tbias \tSEP(C) \tslope \tRSQ \tRPD \tgH \r\n";
                        // results3 is the LaTeX table of reference values: mean, range, reference
                        // SD and n. The spec "{llrr@{}lrr}" puts the minimum and the "-maximum" in
                        // two adjacent columns, and @{} removes the gap between them, so the range
                        // prints as e.g. "1.20-4.80" while the minimum stays right-aligned and the
                        // maximum left-aligned.
                        string results3 = @"\begin{maxipage}\flushright" + "\r\n";
                        results3 += @"\begin{tabular}" + "\r\n";
                        results3 += @"{llrr@{}lrr} \toprule" + "\r\n";
                        // \multicolumn2c spans the two range columns with one centred heading, so
                        // the header needs no separate cell for the "-max" column.
                        results3 += "Merkmal &\tEinheit&\tMittelwert &\t\\multicolumn2c{Bereich} &\tSD &\tn \\\\ " + "\r\n";
                        results3 += "{\\itshape Constituent} &\t{\\itshape Unit}&\t{\\itshape Mean} &\t\\multicolumn2c{{\\itshape Range}} & REF&\\\\ \\midrule" + "\r\n";

                        // results4 is the LaTeX prediction table. The bias, SEP and NIRS SD cells
                        // are each preceded by a \color command chosen further down, so each row
                        // is assembled in several steps rather than in one expression. The blank
                        // header column after "Steigung" is matched by "&\t&\t" after the slope
                        // value in each row.
                        string results4 = @"\begin{maxipage}\flushright" + "\r\n";
                        results4 += @"\begin{tabular}{lrrrrrrrrrrrr} \toprule" + "\r\n";
                        results4 += "Merkmal &\tRMSEP &\tbias &\tSEP &\tSteigung&\t&\tSD&\t$R^2$ &\tRPD &\tgH \\\\ " + "\r\n";
                        results4 += "{\\itshape Constituent} && & &\t{\\itshape slope} &\t & NIRS\\\\ \\midrule" + "\r\n";

                        // results3b and results4b are the plain-text counterparts of results3 and
                        // results4. Each has two header lines, German and then English, and one
                        // tab-separated row per validation ending in "\n". RunWorkerCompleted
                        // splits the returned text on newlines and finds each table at fixed line
                        // offsets, so adding or removing a line here shifts every later table
                        // there.
                        string results3b = "Merkmal\tEinheit\tMittelwert\tBereich\tSD\tn\r\n" +
                                "Constituent\tUnit\tMean\tRange\tREF\t\r\n";

                        string results4b = "Merkmal\tRMSEP\tbias\tSEP\tSteigung\tSD\tRSQ\tRPD\tgH\r\n" +
                                "Constituent\t\t\t\tslope\tNIRS\t\t\t\r\n";

                        // One pass per validation. Each pass appends a row to every summary
                        // string, picks the colours from the matching calibration equation, and
                        // then blocks until ProgressChanged has drawn the plot for index i.
                        for (int i = 0; i < outValidations.Count; i++)
                        {
                            // The mean is rounded to two places before formatting, so with
                            // DecimalsResults 3 a mean of 12.3456 becomes 12.35 and prints as
                            // "12.350". The LaTeX and plain-text tables format the mean without
                            // this rounding.
                            results2 = results2 +
                                outValidations.ElementAt(i).Name.Trim() + "\t" +
                                Math.Round(outValidations.ElementAt(i).Mean, 2).ToString("N" + defaults[0].DecimalsResults) + "\t" +
                                outValidations.ElementAt(i).Ns + "\t" +
                                outValidations.ElementAt(i).Min.ToString("N" + defaults[0].DecimalsResults) + "-" +
                                outValidations.ElementAt(i).Max.ToString("N" + defaults[0].DecimalsResults) + "\t" +
                                outValidations.ElementAt(i).SDref.ToString("N" + defaults[0].DecimalsResults) + "\t" +
                                outValidations.ElementAt(i).RMSEP.ToString("N" + defaults[0].DecimalsResults) + "\t" +
                                outValidations.ElementAt(i).bias.ToString("N" + defaults[0].DecimalsResults) + "\t" +
                                outValidations.ElementAt(i).SEP.ToString("N" + defaults[0].DecimalsResults) + "\t" +
                                outValidations.ElementAt(i).Slope.ToString("#0.000") + "\t\t" +
                                outValidations.ElementAt(i).R2.ToString("#0.0000") + "\t" +
                                outValidations.ElementAt(i).RPD.ToString("#0.0") + "\t\t" +
                                outValidations.ElementAt(i).H.ToString("N" + defaults[0].DecimalsOutlier) + "\r\n";

                            // This is the same unit rule as in the calibration table, except that
                            // the "gb" test ignores case here: "GB", "Gb" and "gb" all map to
                            // "ml". Only an exact "TM" maps to "\%". The unit chosen here is
                            // reused in the plain-text row further down, with its backslash
                            // removed.
                            string un = @"\% TM";

                            if (outValidations.ElementAt(i).Name.Trim().Equals("TM")) un = @"\%";
                            else if (outValidations.ElementAt(i).Name.Trim().ToLower().Equals("gb")) un = @"ml";

                            results3 = results3 + outValidations.ElementAt(i).Name.Trim()
                               + "&\t " + un + " & \t" + outValidations[i].Mean.ToString("N" + defaults[0].DecimalsResults)
                               + "&\t" + outValidations[i].Min.ToString("N" + defaults[0].DecimalsResults) + "&-"
                               + outValidations[i].Max.ToString("N" + defaults[0].DecimalsResults) + "&\t"
                               + outValidations[i].SDref.ToString("#0.00") + "&\t" + outValidations[i].Ns + "\\\\ " + "\r\n";

                            // The row starts with the name and RMSEP. The remaining cells are
                            // appended after the colour decisions below, because each of them may
                            // need a \color prefix.
                            results4 = results4 + outValidations.ElementAt(i).Name.Trim() + "&\t" +
                               outValidations[i].RMSEP.ToString("N" + defaults[0].DecimalsResults) + "&\t";

                            // This large start value is the comparison limit when neither model is
                            // loaded or no equation name matches, so the bias and SEP checks below
                            // then only turn red for extreme values.
                            float oldSecv = 100000;
                            // Looks up the model equation whose name matches this validation and
                            // takes its SECV. The loop does not stop at a hit, so when several
                            // equations match, the last one wins. When none matches, ci stays -1
                            // and oldSecv keeps its start value.
                            if (mdl != null)
                            {
                                int ci = -1;
                                for (int j = 0; j < mdl.nc; j++)
                                {
                                    // Name matching order: exact match first, then a
                                    // case-insensitive match when NotCaseSensitive is set. With
                                    // MELSATIX set, alias spellings also match: x/c, tm/dm, xs/st,
                                    // xz/su and gb/gp. For example, "XP" matches "CP" because 'x'
                                    // is replaced by 'c' on both sides.
                                    if (outValidations.ElementAt(i).Name.Trim() == mdl.nameeqa[j] ||
                                        (outValidations.ElementAt(i).Name.Trim().ToLower() == mdl.nameeqa[j].ToLower() && NotCaseSensitive))
                                    {
                                        ci = j;
                                    }
                                    else
                                        if (outValidations.ElementAt(i).Name.Trim().ToLower().Replace('x', 'c') == mdl.nameeqa[j].ToLower().Replace('x', 'c') && MELSATIX)
                                    {
                                        ci = j;
                                    }
                                    else
                                        if (outValidations.ElementAt(i).Name.Trim().ToLower().Replace("tm", "dm") == mdl.nameeqa[j].ToLower().Replace("tm", "dm") && MELSATIX)
                                    {
                                        ci = j;
                                    }
                                    else
                                        if (outValidations.ElementAt(i).Name.Trim().ToLower().Replace("xs", "st") == mdl.nameeqa[j].ToLower().Replace("xs", "st") && MELSATIX)
                                    {
                                        ci = j;
                                    }
                                    else
                                        if (outValidations.ElementAt(i).Name.Trim().ToLower().Replace("xz", "su") == mdl.nameeqa[j].ToLower().Replace("xz", "su") && MELSATIX)
                                    {
                                        ci = j;
                                    }
                                    else
                                        if (outValidations.ElementAt(i).Name.Trim().ToLower().Replace("gb", "gp") == mdl.nameeqa[j].ToLower().Replace("gb", "gp") && MELSATIX)
                                    {
                                        ci = j;
                                    }
                                }

                                if (ci >= 0)
                                    oldSecv = mdl.eqa_secv[ci];
                            }
                            else
                                if (nmdl != null)
                            {
                                // Same matching rules, in the same order, as the mdl branch,
                                // applied to the nmdl names. The SECV taken is element [0] of the
                                // matched equation's array, and a later match again replaces an
                                // earlier one.
                                int ci = -1;
                                for (int j = 0; j < nmdl.nc; j++)
                                {
                                    if (outValidations.ElementAt(i).Name.Trim() == nmdl.nameeqa[j] ||
                                        (outValidations.ElementAt(i).Name.Trim().ToLower() == nmdl.nameeqa[j].ToLower() && NotCaseSensitive))
                                    {
                                        ci = j;
                                    }
                                    else
                                        if (outValidations.ElementAt(i).Name.Trim().ToLower().Replace('x', 'c') == nmdl.nameeqa[j].ToLower().Replace('x', 'c') && MELSATIX)
                                    {
                                        ci = j;
                                    }
                                    else
                                        if (outValidations.ElementAt(i).Name.Trim().ToLower().Replace("tm", "dm") == nmdl.nameeqa[j].ToLower().Replace("tm", "dm") && MELSATIX)
                                    {
                                        ci = j;
                                    }
                                    else
                                        if (outValidations.ElementAt(i).Name.Trim().ToLower().Replace("xs", "st") == nmdl.nameeqa[j].ToLower().Replace("xs", "st") && MELSATIX)
                                    {
                                        ci = j;
                                    }
                                    else
                                        if (outValidations.ElementAt(i).Name.Trim().ToLower().Replace("xz", "su") == nmdl.nameeqa[j].ToLower().Replace("xz", "su") && MELSATIX)
                                    {
                                        ci = j;
                                    }
                                    else
                                        if (outValidations.ElementAt(i).Name.Trim().ToLower().Replace("gb", "gp") == nmdl.nameeqa[j].ToLower().Replace("gb", "gp") && MELSATIX)
                                    {
                                        ci = j;
                                    }
                                }

                                if (ci >= 0)
                                    oldSecv = nmdl.eqa_secv[ci][0];
                            }


                            // Bias turns red when its absolute value exceeds 0.6 × SECV. For
                            // example, SECV 0.50 gives a limit of 0.30, so a bias of -0.35 is red
                            // and a bias of 0.25 is green. Math.Abs makes a negative bias count
                            // the same as a positive one.
                            if (Math.Abs(outValidations.ElementAt(i).bias) > 0.6 * oldSecv)
                                results4 += @"\color{red}";
                            else
                                results4 += @"\color{green}";

                            results4 += outValidations.ElementAt(i).bias.ToString("N" + defaults[0].DecimalsResults) + "&\t";

                            // SEP turns red when it exceeds 1.3 × SECV. For example, SECV 0.50
                            // gives a limit of 0.65, so an SEP of 0.70 is red and an SEP of 0.60
                            // is green.
                            if (outValidations.ElementAt(i).SEP > 1.3 * oldSecv)
                                results4 += @"\color{red}";
                            else
                                results4 += @"\color{green}";

                            results4 += outValidations.ElementAt(i).SEP.ToString("N" + defaults[0].DecimalsResults) + "&\t" +
                                outValidations[i].Slope.ToString("N3") + "&\t&\t";

                            // The NIRS SD cell turns red when either SD exceeds 1.3 times the
                            // other. With SDref 2.0, an SDnirs of 2.7 is red because 2.7 > 2.6. An
                            // SDnirs of 1.5 is also red because 2.0 > 1.95. An SDnirs of 2.2 stays
                            // green.
                            if (outValidations.ElementAt(i).SDnirs > 1.3 * outValidations.ElementAt(i).SDref)
                                results4 += @"\color{red}";
                            else
                                if (outValidations.ElementAt(i).SDref > 1.3 * outValidations.ElementAt(i).SDnirs)
                                results4 += @"\color{red}";
                            else
                                results4 += @"\color{green}";

                            // Completes the row with NIRS SD, R², RPD and global H. H uses
                            // DecimalsOutlier instead of DecimalsResults, so outlier values can
                            // carry a different precision from the analytic ones.
                            results4 += outValidations.ElementAt(i).SDnirs.ToString("N" + defaults[0].DecimalsResults) + "&\t" +
                                    outValidations[i].R2.ToString("#0.0000") + "&\t" +
                                    outValidations[i].RPD.ToString("#0.0") + "&\t" +
                                    outValidations[i].H.ToString("N" + defaults[0].DecimalsOutlier) + @" \\ " + "\r\n";

                            // Plain-text reference row for the RTF tables. The LaTeX backslash is
                            // removed from the unit, so "\% TM" reads "% TM". Rows end with "\n"
                            // only, and the completion handler's split on '\n' counts on one line
                            // per row.
                            results3b = results3b + outValidations.ElementAt(i).Name.Trim() + "\t" +
                               un.Replace(@"\", "") + "\t" +
                               outValidations.ElementAt(i).Mean.ToString("N" + defaults[0].DecimalsResults) + "\t" +
                               outValidations.ElementAt(i).Min.ToString("N" + defaults[0].DecimalsResults) + "-" + 
                               outValidations.ElementAt(i).Max.ToString("N" + defaults[0].DecimalsResults)
                               + "\t" + outValidations.ElementAt(i).SDref.ToString("N" + defaults[0].DecimalsResults) + "\t"
                               + outValidations.ElementAt(i).Ns + "\n";

                            // Plain-text prediction row with the nine fields of the results4b
                            // header: name, RMSEP, bias, SEP, slope, NIRS SD, R², RPD and gH. The
                            // space before "\n" ends up at the end of the gH cell text after the
                            // split.
                            results4b = results4b + outValidations.ElementAt(i).Name.Trim() + "\t" +
                               outValidations.ElementAt(i).RMSEP.ToString("N" + defaults[0].DecimalsResults) + "\t"
                               + outValidations.ElementAt(i).bias.ToString("N" + defaults[0].DecimalsResults) + "\t"
                               + outValidations.ElementAt(i).SEP.ToString("N" + defaults[0].DecimalsResults) + "\t"
                               + outValidations.ElementAt(i).Slope.ToString("#0.000") + "\t"
                               + outValidations[i].SDnirs.ToString("N" + defaults[0].DecimalsResults) + "\t"
                               + outValidations.ElementAt(i).R2.ToString("#0.0000") + "\t"
                               + outValidations.ElementAt(i).RPD.ToString("#0.0") + "\t"
                               + outValidations.ElementAt(i).H.ToString("N" + defaults[0].DecimalsOutlier)
                               + " \n";

                            // ausgabe is a shared member, not a local. It carries the plot name to
                            // ProgressChanged, which passes it to PaintXY, so it must be set
                            // before the ReportProgress call below.
                            ausgabe = outValidations[i].Name.Trim();

                            // When another equation has the same name as equation i, the plot name
                            // gets "-" plus the one-based position. For example, two equations
                            // "XP" at positions 0 and 2 become "XP-1" and "XP-3". The check
                            // indexes the equation names with the validation index i, tying
                            // validation i to equation i. ProgressChanged builds its image file
                            // name with the same suffix rule.
                            bool duplicateName = false;
                            for (int jh = 0; jh < namen.Length; jh++)
                                if (i != jh && namen[i] == namen[jh])
                                    duplicateName = true;

                            if (duplicateName)
                            {
                                ausgabe = ausgabe + "-" + (i + 1).ToString();
                            }

                            // The flag is raised before reporting, so a clear that the handler
                            // makes early cannot be overwritten by the worker afterwards.
                            // ReportProgress carries i in the percentage slot and again as the
                            // user state. ProgressChanged reads it back as the validation index,
                            // not as a percentage.
                            waiting = true;
                            bw.ReportProgress(i, i);

                            e++;

                            // Polls every 200 ms until ProgressChanged sets waiting to false after
                            // PaintXY returns. The loop has no timeout, so the worker stays here
                            // for as long as the flag stays set.
                            while (waiting)
                            {
                                System.Threading.Thread.Sleep(200);
                            }

                            // An extra half-second pause after the plot is done, before the next
                            // validation is reported.
                            System.Threading.Thread.Sleep(500);
                        }

                        // groupData repeats the Ids collected into groupData0. This copy feeds the
                        // per-source counts and mean H values below.
                        List<string> groupData = new List<string>();
                        for (int j = 0; j < outValidations[0].SampleSet.Ns; j++)
                        {
                            groupData.Add(outValidations[0].SampleSet.samples[j].Id);
                        }

                        /////////////////////////////////////////////////
                        //////////////// Groups //////////////////////////
                        ////////////////////////////////////////////////

                        string results3d = "", results3c = "", results3c1 = "", results4d = "";
                        // The sub-group tables are built only when newSubValidations has entries.
                        // Each sub-validation adds a row to four strings: results3d and results4d
                        // (plain text for the RTF) and results3c and results3c1 (LaTeX longtables
                        // for the appendix). When there are no entries, all four stay empty.
                        if (newSubValidations.Count > 0)
                        {
                            results3d += "Merkmal \tUnterteilung\tEinheit\tMittelwert\tBereich\tSD\tn\r\n"
                                            + "Constituent\tGroup\tUnit\tMean\tRange\tREF\r\n";

                            // In a longtable the header written before \endfirsthead appears on
                            // the first page and the one before \endhead on every continuation
                            // page. That is why the same two header rows appear twice. The part
                            // before \endfoot closes each page with a bottom rule.
                            results3c = @"\begin{fullpage}" + "\r\n";
                            results3c += @"\begin{longtable}" + "\r\n";
                            results3c += @"{lllrr@{}lrr}";

                            results3c += @"\toprule" + "\r\n";
                            results3c += "Merkmal &\tUnterteilung&\tEinheit&\tMittelwert &\t\\multicolumn2c{Bereich} &\tSD &\tn \\\\ " + "\r\n";
                            results3c += "{\\itshape Constituent} &\t{\\itshape Group}&\t{\\itshape Unit}&\t{\\itshape Mean} &\t\\multicolumn2c{{\\itshape Range}} & REF&\\\\ \\midrule" + "\r\n";

                            results3c += @"\endfirsthead";

                            results3c += @"\toprule" + "\r\n";
                            results3c += "Merkmal &\tUnterteilung&\tEinheit&\tMittelwert &\t\\multicolumn2c{Bereich} &\tSD &\tn \\\\ " + "\r\n";
                            results3c += "{\\itshape Constituent} &\t{\\itshape Group}&\t{\\itshape Unit}&\t{\\itshape Mean} &\t\\multicolumn2c{{\\itshape Range}} & REF&\\\\ \\midrule" + "\r\n";
                            results3c += @"\endhead";

                            results3c += " \\bottomrule\n\\endfoot\n\n";
                            // Plain-text header of the group prediction table: a German line and
                            // an English line with ten tab fields each, matching the ten-column
                            // table built in RunWorkerCompleted.
                            results4d += "Merkmal\tUnterteilung\tRMSEP\tbias\tSEP\tSteigung\tSD\tRSQ\tRPD\tgH\r\n"
                                        + "Constituent\tGroup\t\t\t\tslope\tNIRS\t\t\t\r\n";

                            results3c1 = @"\begin{fullpage}" + "\r\n";
                            results3c1 += @"\begin{longtable}" + "\r\n";
                            results3c1 += @"{llrrrrrrrrrrrr}";

                            results3c1 += @"\toprule" + "\r\n";
                            results3c1 += "Merkmal &\tUnterteilung&\tRMSEP &\tbias &\tSEP &\tSteigung&\t&\tSD&\t$R^2$ &\tRPD &\tgH \\\\ " + "\r\n";
                            results3c1 += "{\\itshape Constituent} &\t{\\itshape Group}&& & &\t{\\itshape slope} &\t & NIRS\\\\ \\midrule" + "\r\n";

                            results3c1 += @"\endfirsthead";

                            results3c1 += @"\toprule" + "\r\n";
                            results3c1 += "Merkmal &\tUnterteilung&\tRMSEP &\tbias &\tSEP &\tSteigung&\t&\tSD&\t$R^2$ &\tRPD &\tgH \\\\ " + "\r\n";
                            results3c1 += "{\\itshape Constituent} &\t{\\itshape Group}&& & &\t{\\itshape slope} &\t & NIRS\\\\ \\midrule" + "\r\n";
                            results3c1 += @"\endhead";
                            results3c1 += " \\bottomrule\n\\endfoot\n\n";

                            for (int i = 0; i < newSubValidations.Count; i++)
                            {
                                string un = @"\% TM";

                                if (newSubValidations.ElementAt(i).Name.Trim().Equals("TM")) un = @"\%";
                                else if (newSubValidations.ElementAt(i).Name.Trim().ToLower().Equals("gb")) un = @"ml";

                                // Plain-text group row with name, group, unit, mean, range,
                                // reference SD and n. As in the other plain tables, the range is a
                                // single "min-max" field.
                                results3d = results3d + newSubValidations.ElementAt(i).Name.Trim() + "\t" +
                                   newSubValidations.ElementAt(i).Group.Trim() + "&\t" +
                                   un.Replace(@"\", "") + "\t" +
                                   newSubValidations.ElementAt(i).Mean.ToString("N" + defaults[0].DecimalsResults) + "\t" + 
                                   newSubValidations.ElementAt(i).Min.ToString("N" + defaults[0].DecimalsResults) + "-" + 
                                   newSubValidations.ElementAt(i).Max.ToString("N" + defaults[0].DecimalsResults) + "\t" + 
                                   newSubValidations.ElementAt(i).SDref.ToString("N" + defaults[0].DecimalsResults) + "\t" +
                                   newSubValidations.ElementAt(i).Ns;

                                // A blank line is inserted only where the next sub-validation has
                                // a different name. Rows of one constituent therefore stay
                                // together, and constituents are separated by a single empty line.
                                // The completion handler depends on this, because only two
                                // consecutive empty lines end its group table there.
                                if (i < newSubValidations.Count - 1 && newSubValidations.ElementAt(i).Name != newSubValidations.ElementAt(i + 1).Name)
                                    results3d += "\r\n\r\n";
                                else
                                    results3d += "\r\n";

                                // The group prediction row has the same field order as results4b
                                // with the group added after the name, ten fields in all.
                                results4d = results4d + newSubValidations.ElementAt(i).Name.Trim() + "\t" +
                                   newSubValidations.ElementAt(i).Group.Trim() + "\t" +
                                   newSubValidations.ElementAt(i).RMSEP.ToString("N" + defaults[0].DecimalsResults) + "\t";

                                results4d += newSubValidations.ElementAt(i).bias.ToString("N" + defaults[0].DecimalsResults) + "\t" +
                                newSubValidations.ElementAt(i).SEP.ToString("N" + defaults[0].DecimalsResults) + "\t" +
                                   newSubValidations.ElementAt(i).Slope.ToString("N3") + "\t";

                                results4d += newSubValidations.ElementAt(i).SDnirs.ToString("N" + defaults[0].DecimalsResults) + "\t" +
                                        newSubValidations.ElementAt(i).R2.ToString("#0.0000") + "\t" +
                                        newSubValidations.ElementAt(i).RPD.ToString("#0.0") + "\t" +
                                        newSubValidations.ElementAt(i).H.ToString("N" + defaults[0].DecimalsOutlier);

                                if (i < newSubValidations.Count - 1 && newSubValidations.ElementAt(i).Name != newSubValidations.ElementAt(i + 1).Name)
                                    results4d += "\r\n\r\n";
                                else
                                    results4d += "\r\n";

                                results3c = results3c + newSubValidations.ElementAt(i).Name.Trim() + "&\t " +
                                   newSubValidations.ElementAt(i).Group.Trim() + "&\t " +
                                   un + " & \t" +
                                   newSubValidations.ElementAt(i).Mean.ToString("N" + defaults[0].DecimalsResults) + "&\t" +
                                   newSubValidations.ElementAt(i).Min.ToString("N" + defaults[0].DecimalsResults) + "&-" +
                                   newSubValidations.ElementAt(i).Max.ToString("N" + defaults[0].DecimalsResults) + "&\t" +
                                   newSubValidations.ElementAt(i).SDref.ToString("N" + defaults[0].DecimalsResults) + "&\t" +
                                   newSubValidations.ElementAt(i).Ns;

                                // The same separation rule in LaTeX: where the constituent
                                // changes, the row ends with "\\[1.5ex]" for extra vertical space,
                                // and otherwise with a plain row end.
                                if (i < newSubValidations.Count - 1 && newSubValidations.ElementAt(i).Name != newSubValidations.ElementAt(i + 1).Name)
                                    results3c += " \\\\[1.5ex] \r\n";
                                else
                                    results3c += " \\\\ \r\n";

                                results3c1 = results3c1 + newSubValidations.ElementAt(i).Name.Trim() + "&\t" +
                                   newSubValidations.ElementAt(i).Group.Trim() + "&\t " +
                                   newSubValidations.ElementAt(i).RMSEP.ToString("N" + defaults[0].DecimalsResults) + "&\t";

                                results3c1 += newSubValidations.ElementAt(i).bias.ToString("N" + defaults[0].DecimalsResults) + "&\t" +
                                   newSubValidations.ElementAt(i).SEP.ToString("N" + defaults[0].DecimalsResults) + "&\t" +
                                   newSubValidations.ElementAt(i).Slope.ToString("N3") + "&\t";

                                // An empty cell after slope lines the row up with the blank header
                                // column between "Steigung" and "SD".
                                results3c1 += "&\t";

                                results3c1 += newSubValidations.ElementAt(i).SDnirs.ToString("N" + defaults[0].DecimalsResults) + "&\t" +
                                        newSubValidations.ElementAt(i).R2.ToString("#0.0000") + "&\t" +
                                        newSubValidations.ElementAt(i).RPD.ToString("#0.0") + "&\t" +
                                        newSubValidations.ElementAt(i).H.ToString("N" + defaults[0].DecimalsOutlier);

                                if (i < newSubValidations.Count - 1 && newSubValidations.ElementAt(i).Name != newSubValidations.ElementAt(i + 1).Name)
                                    results3c1 += " \\\\[1.5ex] \r\n";
                                else
                                    results3c1 += " \\\\ \r\n";
                            }
                            // Closes both appendix tables. They are written into the -app.tex only
                            // when LaTeX output is chosen.
                            results3c += "\r\n" + @"\end{longtable}" + "\r\n" + @"\end{fullpage}";

                            results3c1 += "\r\n" + @"\end{longtable}" + "\r\n" + @"\end{fullpage}";
                        }

                        // Counts the samples and sums their lH values for each distinct trimmed
                        // sample Id. grcnt[j] and grlH[j] belong to the Id at position j of
                        // groups, which is found by scanning the set with ElementAt. Both arrays
                        // are sized by the sample count, the largest possible number of distinct
                        // Ids.
                        HashSet<string> groups = new HashSet<string>();

                        int[] grcnt = new int[groupData.Count];
                        float[] grlH = new float[groupData.Count];

                        // For each sample the trimmed Id is added, and the set ignores repeats;
                        // then the Id's position j is found. With mdl only the first validation's
                        // lH for the sample is added, while with nmdl the lH of every validation
                        // is added. For example, with nmdl and three validations, a sample with lH
                        // 1.2, 1.5 and 1.8 adds 4.5 to its group.
                        for (int i = 0; i < groupData.Count; i++)
                        {
                            groups.Add(groupData[i].Trim());
                            for (int j = 0; j < groups.Count; j++)
                            {
                                if (groups.ElementAt(j) == groupData.ElementAt(i).Trim())
                                {
                                    grcnt[j]++;
                                    if (mdl != null)
                                        grlH[j] += outValidations[0].lH[i];
                                    if (nmdl != null)
                                    {
                                        for (int n = 0; n < outValidations.Count; n++)
                                            grlH[j] += outValidations[n].lH[i];
                                    }
                                }
                            }
                        }

                        // For nmdl the sums are divided by the number of validations, giving an
                        // average over the equations; the per-group mean is grlH / grcnt further
                        // down. For example, two samples whose lH values over three validations
                        // sum to 9.0 become 3.0, and 3.0 / 2 gives a group mean of 1.5.
                        if (nmdl != null)
                            for (int i = 0; i < grlH.Length; i++)
                                grlH[i] = grlH[i] / outValidations.Count;

                        // mit is the plain-text source list: German lines, then a blank line, then
                        // English lines. origin is the LaTeX itemize version, in which each German
                        // item is followed by its italic English line.
                        string mit = "";
                        string origin = @"\begin{itemize}\setlength{\parskip}{0ex}" + "\r\n" +
                            @"\setlength{\itemsep}{0ex}" + "\r\n";

                        for (int i = 0; i < groups.Count; i++)
                        {
                            mit = mit + grcnt[i] + " Proben von " + groups.ElementAt(i) + " (";

                            // Marker legend: the colour is chosen by i mod 5 (green, red, blue,
                            // orange, brown) and the shape by blocks of five (diamonds, squares,
                            // triangles, circles, crosses). For example, i = 7 gives 7 mod 5 = 2,
                            // "blaue", and 7 < 10, "Rechtecke", i.e. blue squares. From i = 25 on
                            // no shape word is added.
                            if (i % 5 == 0)
                                mit += "grüne";
                            else
                                if (i % 5 == 1)
                                mit += "rote";
                            else
                                    if (i % 5 == 2)
                                mit += "blaue";
                            else
                                        if (i % 5 == 3)
                                mit += "orange";
                            else
                                            if (i % 5 == 4)
                                mit += "braune";

                            if (i < 5)
                                mit += " Rauten";
                            else
                                if (i < 10)
                                mit += " Rechtecke";
                            else
                                    if (i < 15)
                                mit += " Dreiecke";
                            else
                                        if (i < 20)
                                mit += " Kreise";
                            else
                                            if (i < 25)
                                mit += " Kreuze";

                            mit += ")" + "\r\n";

                            // The LaTeX item repeats the same colour and shape mapping for index i
                            // and ends with "\\", so the English line that follows starts on a new
                            // line within the same item.
                            origin = origin + @"\item " + grcnt[i] + " Proben von " + groups.ElementAt(i) + " (";

                            if (i % 5 == 0)
                                origin += "grüne";
                            else
                                if (i % 5 == 1)
                                origin += "rote";
                            else
                                    if (i % 5 == 2)
                                origin += "blaue";
                            else
                                        if (i % 5 == 3)
                                origin += "orange";
                            else
                                            if (i % 5 == 4)
                                origin += "braune";

                            if (i < 5)
                                origin += " Rauten";
                            else
                                if (i < 10)
                                origin += " Rechtecke";
                            else
                                    if (i < 15)
                                origin += " Dreiecke";
                            else
                                        if (i < 20)
                                origin += " Kreise";
                            else
                                            if (i < 25)
                                origin += " Kreuze";

                            origin += @")\\" + "\r\n";

                            origin = origin + @"{\itshape " + grcnt[i] + " samples from " + groups.ElementAt(i) + " (";

                            // The English wording uses the same index-to-marker mapping as the
                            // German, so both languages name the same marker for each source.
                            if (i % 5 == 0)
                                origin += "green";
                            else
                                if (i % 5 == 1)
                                origin += "red";
                            else
                                    if (i % 5 == 2)
                                origin += "blue";
                            else
                                        if (i % 5 == 3)
                                origin += "orange";
                            else
                                            if (i % 5 == 4)
                                origin += "brown";

                            if (i < 5)
                                origin += " diamonds";
                            else
                                if (i < 10)
                                origin += " squares";
                            else
                                    if (i < 15)
                                origin += " triangles";
                            else
                                        if (i < 20)
                                origin += " circles";
                            else
                                            if (i < 25)
                                origin += " crosses";

                            origin += @")}" + "\r\n";
                        }

                        mit += "\r\n";

                        // These English legend lines follow the German ones after a single blank
                        // line, again with one line per source and the same mapping. The
                        // completion handler counts on exactly G lines per language.
                        for (int i = 0; i < groups.Count; i++)
                        {
                            mit = mit + grcnt[i] + " samples from " + groups.ElementAt(i) + " (";

                            if (i % 5 == 0)
                                mit += "green";
                            else
                                if (i % 5 == 1)
                                mit += "red";
                            else
                                    if (i % 5 == 2)
                                mit += "blue";
                            else
                                        if (i % 5 == 3)
                                mit += "orange";
                            else
                                            if (i % 5 == 4)
                                mit += "brown";

                            if (i < 5)
                                mit += " diamonds";
                            else
                                if (i < 10)
                                mit += " squares";
                            else
                                    if (i < 15)
                                mit += " triangles";
                            else
                                        if (i < 20)
                                mit += " circles";
                            else
                                            if (i < 25)
                                mit += " crosses";

                            mit += ")" + "\r\n";
                        }

                        origin += @"\end{itemize}" + "\r\n" +
                            "\r\n";

                        // means lists, for each source, grlH / grcnt formatted with
                        // DecimalsOutlier. grcnt is at least 1 at every position below
                        // groups.Count, because each Id enters the set only while one of its
                        // samples is being counted.
                        string means = "Die mittleren H-Werte der Proben der diversen Herkünfte sind:" + "\n\n";
                        means = means + "{\\itshape The mean global H values for the different sources:}" + "\n\n";
                        means = means + @"\begin{itemize}\setlength{\parskip}{0ex}" + "\r\n" +
                            @"\setlength{\itemsep}{0ex}" + "\r\n";

                        for (int i = 0; i < groups.Count; i++)
                        {
                            means = means + @"\item " + groups.ElementAt(i) + ": " +
                               (grlH[i] / grcnt[i]).ToString("N" + defaults[0].DecimalsOutlier) + "\r\n";
                        }

                        means += @"\end{itemize}" + "\r\n" +
                        "\r\n";

                        // The closing note gives the number of calibration models averaged over,
                        // taken from nc of the loaded model. When nc is 0 the note is left out.
                        if (mdl != null)
                        {
                            if (mdl.nc != 0)
                                means = means + "(gemittelt über die " + mdl.nc + " Kalibriermodelle)\r\n\r\n";
                        }

                        if (nmdl != null)
                        {
                            if (nmdl.nc != 0)
                                means = means + "(gemittelt über die " + nmdl.nc + " Kalibriermodelle)\r\n\r\n";
                        }

                        // When e is still zero, the message lists the validation names on one line
                        // and the equation names on the next. Cancel then makes RunWorkerCompleted
                        // skip all output, and no file has been written at this point.
                        if (e == 0)
                        {
                            string trouble = "";
                            for (int i = 0; i < max; i++)
                            {
                                trouble = trouble + "\t" + outValidations[i].Name;
                            }

                            trouble += "\n";

                            for (int i = 0; i < nc; i++)
                            {
                                trouble = trouble + "\t" + namen[i];
                            }

                            trouble += "\n";

                            MessageBox.Show("No matching constituent names:\n\n" + trouble, "Information");
                            args1.Cancel = true;
                            return;
                        }

                        stopped = false;

                        // The reference table is closed only here, after every validation has
                        // added its row.
                        results3 += @"\bottomrule" + "\r\n" +
                            @"\end{tabular}" + "\r\n" +
                            @"\end{maxipage}";

                        // The label of the standard in the colour note depends on sig_level:
                        // exactly 1.0 selects the alternative label, and any other value keeps the
                        // default one.
                        string iso = "ISO 12099";

                        if (sig_level == 1.0)
                            iso = "USDA 643";

                        results4 += @"\bottomrule" + "\r\n" + @"\end{tabular}";

                        string results6 = "";
                        // The colour note, both as a LaTeX footnote and as plain-text results6, is
                        // added only for sig_level > 0. With 0 or below, results6 stays empty,
                        // which moves the later lines of the returned text.
                        if (sig_level > 0)
                        {
                            results6 = results6 +
                                "Die farbliche Markierung der Zahlen weist auf das Ergebnis des Signifikanztest hin (" + iso + ")." + "\r\n";

                            results6 = results6 +
                                "The colorization of numbers indicate the result of the significance testing according to " + iso + ".";

                            // The note sits inside \footnotesize{...}, and the final "}}" closes
                            // both the italic group and that brace group.
                            results4 = results4 +
                                "\r\n" + "\r\n" + @"\footnotesize{Die farbliche Markierung der Zahlen weist auf das Ergebnis des Signifikanztest hin (" + iso + ")." + "\r\n" + "\r\n";

                            results4 = results4 +
                                "{\\itshape The colorization of numbers indicate the result of the significance testing according to " + iso + ".}}";
                        }

                        results4 += @"\end{maxipage}";

                        // With more than one source, the source list gets bilingual headings in
                        // front and an appendix hint after it. The German heading ends up first
                        // because it is prepended last. With a single source, mit keeps only the
                        // legend lines.
                        if (groups.Count > 1)
                        {
                            mit = @"Origin of the samples" + "\r\n" +
                            @"The samples come from the following sources:" + "\r\n" +
                            "\r\n" + mit;

                            mit = "Herkunft der Proben" + "\r\n" +
                            "Die Proben stammen von folgenden Herkünften:" + "\r\n" + mit;

                            mit += "\r\n" + "\r\n" + "Im Anhang werden Validierungen je Probenherkunft dargestellt." + "\r\n" +
                            "In the appendix validations per source of samples are shown." + "\r\n";
                        }

                        // The CSV is opened in append mode (second argument true) and written for
                        // both output types. Its name carries the timestamp down to the second.
                        StreamWriter kontrolle = new StreamWriter(pathoutput + "val-" + dt.ToString("yyyyMMdd-HHmmss") + ".csv", true);
                        kontrolle.WriteLine(results2);
                        kontrolle.Close();

                        if (tex_out_flag)
                        {
                            // The main .tex is written as UTF-8 and overwritten if it exists. With
                            // EXPERT set it becomes a complete document with preamble, title page,
                            // running headers and table of contents. Without EXPERT it is a body
                            // fragment with no preamble and no \begin{document} or \end{document}.
                            StreamWriter results1x = new StreamWriter(pathoutput + "val-" + dt.ToString("yyyyMMdd-HHmmss") + ".tex", false, Encoding.UTF8);

                            if (EXPERT)
                            {
                                results1x.WriteLine(@"\documentclass[12pt, a4paper]{refart}" + "\r\n" +
                                    @"\usepackage{amsmath}" + "\r\n" +
                                    @"\usepackage{calc}" + "\r\n" +
                                    @"\usepackage{fancyhdr}" + "\r\n");
                                // fontspec selects system fonts and needs a Unicode-capable engine
                                // such as XeLaTeX or LuaLaTeX. That matches the UTF-8 encoding of
                                // the file, which keeps umlauts readable.
                                results1x.WriteLine(@"\usepackage{fontspec,lipsum}");
                                results1x.WriteLine(@"% \usepackage[T1]{fontenc}");
                                results1x.WriteLine(@"% \usepackage[ansinew]{inputenc}");
                                results1x.WriteLine(@"\usepackage{german}");
                                results1x.WriteLine(@"\usepackage{graphicx}");
                                results1x.WriteLine(@"\usepackage{color}");
                                results1x.WriteLine(@"\usepackage{colortbl}");
                                results1x.WriteLine(@"% \usepackage{mathcoma}");
                                results1x.WriteLine(@"% \usepackage{parskip}");
                                results1x.WriteLine(@"\usepackage{tabularx}");
                                results1x.WriteLine(@"\usepackage{rotating}");
                                results1x.WriteLine(@"% \usepackage{palatino}");
                                results1x.WriteLine(@"% \usepackage{pstcol}");
                                results1x.WriteLine(@"\usepackage{verbatim}");
                                results1x.WriteLine(@"\usepackage{booktabs}");
                                results1x.WriteLine(@"\usepackage{url}");
                                results1x.WriteLine(@"\usepackage{longtable}");
                                results1x.WriteLine(@"% \usepackage{times}");
                                results1x.WriteLine(@"\usepackage{tikz}" + "\r\n");

                                results1x.WriteLine(@"\input letterspacing");
                                results1x.WriteLine(@"\defaultfontfeatures{Ligatures = TeX}");
                                results1x.WriteLine(@"\setmainfont{Times New Roman}[");
                                results1x.WriteLine(@"BoldFont = Times New Roman Bold,");
                                results1x.WriteLine(@"ItalicFont = Times New Roman Italic,");
                                results1x.WriteLine(@"BoldItalicFont = Times New Roman Bold Italic");
                                results1x.WriteLine(@"]");
                                results1x.WriteLine(@"\setsansfont{Arial}[");
                                results1x.WriteLine(@"BoldFont = Arial Bold");
                                results1x.WriteLine(@"]");
                                results1x.WriteLine(@"%\language0" + "\r\n");
                                results1x.WriteLine(@"\newlength{\figurewidth}");
                                results1x.WriteLine(@"\newlength{\tablewidth}");
                                results1x.WriteLine(@"%\renewcommand{\baselinestretch}{1.3}");
                                results1x.WriteLine(@"\addtolength{\evensidemargin}{-21mm}");
                                results1x.WriteLine("\r\n");
                                // red and green are redefined as CMYK colours here. The
                                // \color{red} and \color{green} commands written into results4
                                // pick up these definitions.
                                results1x.WriteLine(@"\definecolor{lanvitec}{cmyk}{0.0,0.4,0.6,0.0}");
                                results1x.WriteLine(@"\definecolor{red}{cmyk}{0.0,1.0,1.0,0.2}" + "\r\n\r\n");
                                results1x.WriteLine(@"\definecolor{green}{cmyk}{1.0,0.0,1.0,0.2}" + "\r\n\r\n");

                                results1x.WriteLine(@"\newlength{\halfwidth}");
                                results1x.WriteLine(@"\newlength{\hhalfwidth}");
                                results1x.WriteLine(@"\newlength{\zeilenhoehe}");
                                results1x.WriteLine(@"%\addtolength{\evensidemargin}{-21mm}");
                                results1x.WriteLine(@"%\setlength{\marginparwidth}{17mm}");
                                results1x.WriteLine(@"%\addtolength{\marginparsep}{-2mm}");
                                results1x.WriteLine(@"\newcommand{\bu}{$\bullet$}");
                                results1x.WriteLine(@"\newcommand *\rot{\rotatebox{80} }");
                                results1x.WriteLine(@"\rhead{}");
                                results1x.WriteLine(@"\chead{}");
                                results1x.WriteLine(@"\lhead{}");
                                results1x.WriteLine(@"\lfoot{}");
                                results1x.WriteLine(@"\cfoot{}");
                                results1x.WriteLine(@"\rfoot{}");
                                results1x.WriteLine(@"\renewcommand{\headrulewidth}{0pt}");
                                results1x.WriteLine(@"\renewcommand{\footrulewidth}{0pt}");
                                results1x.WriteLine(@"\pagestyle{fancy}");
                                results1x.WriteLine(@"\maxipagerulefalse");
                                results1x.WriteLine(@"\begin{document}");
                                results1x.WriteLine(@"\setlength{\tablewidth}{\linewidth}");
                                results1x.WriteLine(@"\addtolength{\topmargin}{-20mm}");
                                // Title page inside a fullpage environment. After it come the
                                // running headers for odd and even pages, the footer and the table
                                // of contents.
                                results1x.WriteLine(@"\begin{fullpage}");
                                results1x.WriteLine(@"\enlargethispage{40mm}");
                                results1x.WriteLine(@"\parbox[b]{90mm}{\large{Qualitätssicherung für\\die NIRS/ NIT - Analytik} }");
                                results1x.WriteLine(@"\parbox[b]{70mm}{");
                                results1x.WriteLine(@"\begin{tikzpicture}");
                                results1x.WriteLine(@"\draw[line width = 0.8mm](0.625, -0.165) circle(0.25);");
                                results1x.WriteLine(@"\draw[line width = 0.8mm](0.375, -0.15)--(0.375, 0.285)--(0.875, 0.285)--(0.875, -0.15)-- cycle; ");
                                results1x.WriteLine(@"\draw(0.625, -0.17) node[draw, fill = black, font =\sffamily\tiny\bfseries, scale = 0.5, text = white, inner sep = 0.5mm] { LANVITEC};");
                                results1x.WriteLine(@"\draw(0, 0) node[font =\sffamily\Huge\bfseries, scale = 2.0] {LANVITEC};");
                                results1x.WriteLine(@"\end{tikzpicture}}");

                                results1x.WriteLine(@"\setlength{\unitlength}{ 1mm}");
                                results1x.WriteLine(@"\begin{flushright}");
                                results1x.WriteLine(@"\begin{Large}");
                                results1x.WriteLine(@"\rule{0ex}{1mm}");
                                results1x.WriteLine(@"\textbf{Validierung}");
                                results1x.WriteLine(@"\end{Large}");
                                results1x.WriteLine(@"\end{flushright}");
                                results1x.WriteLine(@"\vfill");
                                results1x.WriteLine(@"\begin{center}");
                                results1x.WriteLine(@"\begin{tikzpicture}");
                                results1x.WriteLine(@"\draw[color = lanvitec, line width = 8mm](0, 0) circle(5.6);");
                                results1x.WriteLine(@"\draw[color = lanvitec, line width = 8mm](-5.6, 0)--(-5.6, 8)--(5.6, 8)--(5.6, 0)-- cycle; ");
                                results1x.WriteLine(@"\draw(0, 0) node[color = lanvitec, fill = lanvitec, font =\sffamily\tiny\bfseries, scale = 11, text = white, inner sep = 0.5mm] { LANVITEC};");
                                results1x.WriteLine(@"\end{tikzpicture}");
                                results1x.WriteLine(@"\end{center}");

                                results1x.WriteLine(@"\vfill");
                                results1x.WriteLine(@"\begin{minipage}[b]{60mm}");
                                results1x.WriteLine(@"\begin{flushleft}");
                                results1x.WriteLine(@"\begin{tabbing}");
                                results1x.WriteLine(@"Telefon: \= +49-0 00-0 00 00 00 \kill");
                                results1x.WriteLine(@"LANVITEC Qualitätssicherung NIRS GmbH\\");
                                results1x.WriteLine(@"Musterweg 1\\");
                                results1x.WriteLine(@"D -00000 Musterstadt\\");
                                results1x.WriteLine(@"Telefon: \> +49-0 00-00 00 00 01 \\");
                                results1x.WriteLine(@"Fax: \> +49-0 00-00 00 00 02\\");
                                results1x.WriteLine(@"info @nirs-lab.example\");
                                results1x.WriteLine(@"http://www.nirs-lab.example");
                                results1x.WriteLine(@"\end{tabbing}");
                                results1x.WriteLine(@"\end{flushleft}");
                                results1x.WriteLine(@"\end{minipage}");
                                results1x.WriteLine(@"\hfill");
                                results1x.WriteLine(@"\begin{minipage}[b]{40mm}");
                                results1x.WriteLine(@"\end{minipage}");
                                results1x.WriteLine(@"\end{fullpage}");
                                results1x.WriteLine(@"\newpage");
                                results1x.WriteLine(@"\setlength{\figurewidth}{0.9\linewidth}");
                                results1x.WriteLine(@"\addtolength{\topmargin}{20mm}");
                                results1x.WriteLine(@"\pagecolor{white}");
                                results1x.WriteLine(@"\fancyhead[LE]{\setlength{\unitlength}{1mm}");
                                results1x.WriteLine(@"\begin{picture}(0,0)");
                                results1x.WriteLine(@"\put(-21,32)");
                                results1x.WriteLine(@"{\usebox{\lband} }");
                                results1x.WriteLine(@"\end{picture}}");

                                results1x.WriteLine(@"\fancyhead[RO]{\setlength{\unitlength}{1mm}");
                                results1x.WriteLine(@"\begin{minipage}[t]{20mm}");
                                results1x.WriteLine(@"\hspace*{25mm}");
                                results1x.WriteLine(@"\begin{tikzpicture}[rotate=90, transform shape]");
                                results1x.WriteLine(@"\draw[line width = 0.8mm, color = lanvitec] (0.625,-0.165) circle(0.25);");
                                results1x.WriteLine(@"\draw[line width = 0.8mm, color = lanvitec] (0.375,-0.15) -- (0.375,0.285)  -- (0.875,0.285) -- (0.875,-0.15) -- cycle; ");
                                results1x.WriteLine(@"\draw(0.625,-0.17) node[fill = lanvitec, font =\sffamily\tiny\bfseries, scale = 0.5, text = white, inner sep = 0.5mm] {LANVITEC};");
                                results1x.WriteLine(@"\draw(0,0) node[font =\sffamily\Huge\bfseries, scale = 2.0, text = lanvitec] {LANVITEC};");
                                results1x.WriteLine(@"\draw[line width = 0.8mm, color = lanvitec] (7.625,-0.165) circle(0.25);");
                                results1x.WriteLine(@"\draw[line width = 0.8mm, color = lanvitec] (7.375,-0.15) -- (7.375,0.285)  -- (7.875,0.285) -- (7.875,-0.15) -- cycle; ");
                                results1x.WriteLine(@"\draw(7.625,-0.17) node[fill = lanvitec, font =\sffamily\tiny\bfseries, scale = 0.5, text = white, inner sep = 0.5mm] {LANVITEC};");
                                results1x.WriteLine(@"\draw(7,0) node[font =\sffamily\Huge\bfseries, scale=2.0, text=lanvitec] {LANVITEC};");
                                results1x.WriteLine(@"\draw[line width = 0.8mm, color=lanvitec] (14.625,-0.165) circle (0.25) ;");
                                results1x.WriteLine(@"\draw[line width = 0.8mm, color=lanvitec] (14.375,-0.15) -- (14.375,0.285)  -- (14.875,0.285) -- (14.875,-0.15) -- cycle; ");
                                results1x.WriteLine(@"\draw (14.625,-0.17) node[fill=lanvitec, font=\sffamily\tiny\bfseries, scale=0.5, text=white, inner sep=0.5mm] {LANVITEC};");
                                results1x.WriteLine(@"\draw (14,0) node[font=\sffamily\Huge\bfseries, scale=2.0, text=lanvitec] {LANVITEC};");
                                results1x.WriteLine(@"\draw[line width = 0.8mm, color=lanvitec] (21.625,-0.165) circle (0.25) ;");
                                results1x.WriteLine(@"\draw[line width = 0.8mm, color=lanvitec] (21.375,-0.15) -- (21.375,0.285)  -- (21.875,0.285) -- (21.875,-0.15) -- cycle; ");
                                results1x.WriteLine(@"\draw (21.625,-0.17) node[fill=lanvitec, font=\sffamily\tiny\bfseries, scale=0.5, text=white, inner sep=0.5mm] {LANVITEC};");
                                results1x.WriteLine(@"\draw (21,0) node[font=\sffamily\Huge\bfseries, scale=2.0, text=lanvitec] {LANVITEC};");
                                results1x.WriteLine(@"\end{tikzpicture}");
                                results1x.WriteLine(@"\end{minipage}");
                                results1x.WriteLine(@"}");


                                // The footer puts the date on one side and the page number on the
                                // other, swapped between odd and even pages.
                                results1x.WriteLine(@"\fancyfoot[re,lo]{\today}" + "\r\n" + @"\cfoot{}" + "\r\n" + @"\fancyfoot[ro,le]{\thepage . Seite}");

                                results1x.WriteLine(@"\cleardoublepage");
                                results1x.WriteLine(@"\tableofcontents");

                                results1x.WriteLine(@"\newpage");
                            }

                            // The body starts here in both modes. The group of the first
                            // validation is quoted as the validated file or sample set.
                            results1x.WriteLine("\r\n\r\n" + @"\section{Validierung / {\itshape Validation}}" + "\r\n\r\n");
                            results1x.WriteLine("\r\n\r\n" + @"\subsection{Beschreibung der Kalibrierung / {\itshape Calibration}}" + "\r\n\r\n");

                            results1x.WriteLine(@"Es wurde(n) das(die) Kalibrier-Modell(e) in der Datei / im Datensatz '" + outValidations.ElementAt(0).Group + "' validiert." + "\r\n");

                            results1x.WriteLine("{\\itshape The calibration model(s) in the file / in the sample set '" + outValidations.ElementAt(0).Group + "' has/have been validated.}" + "\r\n\r\n");

                            // Writes the calibration table built at the start of the worker,
                            // followed by the spectral range from spc's start, end and x unit.
                            results1x.WriteLine(results);
                            results1x.WriteLine("\r\n" +
"Die Kalibrierung deckt den Wellenlängenbereich " + spc.sw + "-" + spc.ew + " " + spc.xUnit +
" ab. Die Probenpräsentation erfolgt getrocknet und gemahlen in runden Küvetten hinter Quarzglas." + "\r\n");

                            results1x.WriteLine("{\\itshape The calibrated range stretches " + spc.sw + "-" + spc.ew + " " + spc.xUnit +
                                ". Sample presentation is dried and ground in small ring cups behind quartz glass.}" + "\r\n");

                            results1x.WriteLine("\r\n\r\n" + @"\subsection{Beschreibung der Validierproben / {\itshape Validation set}}" + "\r\n\r\n");
                            results1x.WriteLine(@"Die Referenzanalysen wurden bei   durchgeführt." + "\r\n\r\n");

                            results1x.WriteLine("{\\itshape Reference analyses were carried out by  .}" + "\r\n\r\n");

                            results1x.WriteLine(results3);

                            // The source list, the per-source mean H values and the appendix hint
                            // appear only when the samples come from more than one source.
                            if (groups.Count > 1)
                            {
                                results1x.WriteLine(
                                    "\\paragraph{Herkunft der Proben}" + "\r\n\r\n" +
                                    "Die Proben stammen von folgenden Herkünften:" + "\r\n\r\n");

                                results1x.WriteLine(
                                    "\\paragraph{{\\itshape Origin of the samples}}" + "\r\n\r\n" +
                                    "{\\itshape The samples come from the following sources:" + "\r\n\r\n}");

                                results1x.WriteLine("\r\n" + origin + means);

                                results1x.WriteLine("\r\n\r\n" + "Im Anhang werden Validierungen je Probenherkunft dargestellt." + "\r\n\r\n" +
                                    "{\\itshape In the appendix validations per source of samples are shown.}" + "\r\n\r\n");
                            }

                            results1x.WriteLine("\r\n\r\n" + @"\subsection{Ergebnisse der Validierung / {\itshape Results of Validation}}" + "\r\n");

                            results1x.WriteLine(@"Die Validierung wurde mit Spektren des Gerätes mit der Seriennummer '" + spc.sn + @"' durchgeführt.");
                            results1x.WriteLine(@"Es wurde der Spektren-Datensatz '" + outValidations.ElementAt(0).SampleSet.Name.Replace("_", @"\_") + "' verwendet.\r\n" );
                            // A standardisation is named only when the TModel name of mdl, or of
                            // nmdl's first TModel, is longer than four characters. Shorter or
                            // missing names produce the "none used" sentence. Underscores are
                            // escaped because LaTeX treats them as subscripts.
                            if (mdl != null && mdl.TModel != null && mdl.TModel.Name.Length > 4)
                                results1x.WriteLine( @"Es wurde die Standardisierung '" + mdl.TModel.Name.Replace("_", @"\_") + "' genutzt.\r\n\r\n");
                            else if (nmdl != null && nmdl.TModel != null && nmdl.TModel[0].Name.Length > 4)
                                results1x.WriteLine( @"Es wurde die Standardisierung '" + nmdl.TModel[0].Name.Replace("_", @"\_") + "' genutzt.\r\n\r\n");
                            else
                                results1x.WriteLine("Es wurde keine Standardisierung genutzt.\r\n\r\n");

                            results1x.WriteLine("{\\itshape The validation was carried out using spectra from the instrument with the serial number '" + spc.sn + @"'. The sample set '" + outValidations.ElementAt(0).SampleSet.Name.Replace("_", @"\_") + "' was used.}\r\n");
                            if (mdl != null && mdl.TModel != null && mdl.TModel.Name.Length > 4)
                                results1x.WriteLine("{\\itshape The standardisation '" + mdl.TModel.Name.Replace("_", @"\_") + "' was used.}\r\n\r\n");
                            else if (nmdl != null && nmdl.TModel != null && nmdl.TModel[0].Name.Length > 4)
                                results1x.WriteLine("{\\itshape The standardisation '" + nmdl.TModel[0].Name.Replace("_", @"\_") + "' was used.}\r\n\r\n");
                            else
                                results1x.WriteLine("{\\itshape No standardization was used.}\r\n\r\n");

                            results1x.WriteLine(results4);

                            results1x.WriteLine("\r\n\\paragraph{Anmerkung / {\\itshape Annotation}:}" + "\r\n\r\n" +
                                "Bei der Berechnung wurde keine Bias-Korrektur angewandt." + "\r\n\r\n" +
                            "{\\itshape No bias correction was applied.}" + "\r\n\r\n");

                            results1x.WriteLine("\r\n\r\n" + @"\subsection{Grafische Darstellung der Validierung / {\itshape Graphical display of Validation}}" + "\r\n");

                            if (groups.Count > 1)
                            {
                                results1x.WriteLine(
                                "\\paragraph{Farbliche Markierung der Herkunft der Proben}" + "\r\n" +
                                "\r\n" + "Die Proben sind je nach Herkunft wie folgt markiert:" + "\r\n");

                                results1x.WriteLine(
                                "\\paragraph{{\\itshape Color coding of the origin of the samples}}" + "\r\n" +
                                "\r\n" + "{\\itshape The samples are marked according to their origin as follows:}" + "\r\n");

                                results1x.WriteLine(origin);
                                results1x.WriteLine("\r\n\r\nEs können weniger Proben in den Grafiken vorhanden sein, wenn nicht alle Analysen an jeder Proben durchgeführt wurden.");
                                results1x.WriteLine("\r\n\r\n{\\itshape There may be fewer samples in the graphs if not all analyses were performed on each sample.}");
                            }

                            // One subsubsection per validation: the statistics go in an align*
                            // block beside the plot file val-<stamp>-<lowercase name>. The
                            // regression line is written as NIRS = Intercept2 + Slope2 * Ref with
                            // three decimals each.
                            for (int i = 0; i < outValidations.Count; i++)
                            {
                                string un = @"\% TM";

                                if (outValidations[i].Name.Trim().Equals("TM")) un = @"\%";
                                else if (outValidations[i].Name.Trim().Equals("Gb")) un = @"ml";

                                results1x.WriteLine("\r\n\\subsubsection{" + outValidations[i].Name.Trim() + " [" + un + "]}\r\n");
                                results1x.WriteLine("\\begin{maxipage}\r\n\\parbox{\\linewidth-100mm}{\r\n\\begin{align*}\r\n\\text{RMSEP} &= " +
                                    outValidations[i].RMSEP.ToString("N" + defaults[0].DecimalsResults) + @"\\\text{Bias} &= " + outValidations[i].bias.ToString("N" + defaults[0].DecimalsResults) + @"\\\text{SEP} &= " + outValidations[i].SEP.ToString("N" + defaults[0].DecimalsResults) + @"\\R^2 &= " + outValidations[i].R2.ToString("N4") + @"\\NIRS &= " + outValidations[i].Intercept2.ToString("N3") + " + " + outValidations[i].Slope2.ToString("N3") + " * Ref\r\n\\end{align*}}");

                                results1x.WriteLine("\\parbox{\\linewidth-100mm}{\r\n\\includegraphics[width = 100mm]{val-" + dt.ToString("yyyyMMdd-HHmmss") +
"-" + outValidations[i].Name.ToLower().Trim() + "}}" + "\r\n" + @"\end{maxipage}");
                            }

                            // The conclusions table derives expected values from each equation's
                            // SECV: 1.3 × SECV as the expected SEP and 2.6 × SECV as the expected
                            // uncertainty. Both are rounded to two places and then formatted. For
                            // example, SECV 0.40 gives 0.52 and 1.04.
                            results1x.WriteLine("\r\n\r\n" + @"\subsection{Beurteilung / {\itshape Conclusions}}" + "\r\n");
                            results1x.WriteLine(@"\begin{maxipage}\flushright" + "\r\n" +
                                @"\begin{tabular}" + "\r\n" +
                                @"{llrrrrrrrrl} \toprule");

                            results1x.WriteLine("Merkmal&\tEinheit&\tSEP\\footnote{Diese Kenndaten sind typische, zu erwartende Validierungsdaten berechent aus den SECV der Kalibriermodelle.\\\\\r\n" +
                                "{\\itshape These figures of merit are typically to be expected values for a validation calculated from the SECVs of these calibration models.}} &\t&\tU$_e$\\footnote{Diese Kenndaten sind zu erwartende Messunsicherheiten der Kalibriermodelle. Sie sind in jedem Labor vor Ort zu bestimmen.\\\\\r\n" +
                                "{\\itshape These measurement uncertainties are to be expected values for these calibration models. They have to be calcualted in each laboratory individually.}}\\\\"); 

                            results1x.WriteLine("{\\itshape Constituent}&\t{\\itshape Unit}&\t&\t&\t&\t\\\\ \\midrule");

                            // The unit rules here mirror those of the calibration table at the
                            // start. mdl uses the exact-case "TM" and "Gb" checks, and nmdl
                            // escapes its own unit strings the same way.
                            if (mdl != null)
                            {
                                for (int j = 0; j < mdl.nc; j++)
                                {
                                    string un = @"\% TM";

                                    if (namen[j].Equals("TM")) un = @"\%";
                                    else if (namen[j].Equals("Gb")) un = @"ml";

                                    results1x.WriteLine(namen[j] + "&\t" +
                                        un + "&\t" + Math.Round(1.3 * mdl.eqa_secv[j], 2).ToString("N" + defaults[0].DecimalsResults) +
                                        "&\t &\t " + Math.Round(2.6 * mdl.eqa_secv[j], 2).ToString("N" + defaults[0].DecimalsResults) + @"\\");
                                }
                            }
                            else
                                if (nmdl != null)
                            {
                                for (int j = 0; j < nmdl.nc; j++)
                                {
                                    results1x.WriteLine(namen[j] + "&\t" +
                                        nmdl.Unit[j].Replace(@"\", @"\\").Replace("%", @"\%") + " &\t " + Math.Round(1.3 * nmdl.eqa_secv[j][0], 2).ToString("N" + defaults[0].DecimalsResults) +
                                        "&\t &\t " + Math.Round(2.6 * nmdl.eqa_secv[j][0], 2).ToString("N" + defaults[0].DecimalsResults) + @"\\");

                                }
                            }

                            results1x.WriteLine(@"\bottomrule" + "\r\n" +
                                @"\end{tabular}" + "\r\n" +
                                @"\end{maxipage}");

                            // Pulls in the appendix file written next. Both names share the
                            // timestamp, so renaming one of the files requires renaming the other.
                            results1x.WriteLine(@"\include{val-" + dt.ToString("yyyyMMdd-HHmmss") + @"-app.tex}" + "\r\n");

                            if (EXPERT)
                                results1x.WriteLine("\r\n" + @"\end{document}");

                            results1x.Close();

                            // The appendix file holds the spectra figure, the table of single
                            // values, the optional group tables, notes, abbreviations and
                            // references. Like the main file it is UTF-8 and overwritten if
                            // present.
                            StreamWriter results1bx = new StreamWriter(pathoutput + "val-" + dt.ToString("yyyyMMdd-HHmmss") + "-app.tex", false, Encoding.UTF8);

                            results1bx.WriteLine(@"\newpage" + "\n");
                            results1bx.WriteLine(@"\fancyhead[RO]{Anhang / {\itshape Appendix}}");
                            results1bx.WriteLine(@"\fancyhead[RE]{Anhang / {\itshape Appendix}}");
                            results1bx.WriteLine(@"\section{Anhang / {\itshape Appendix}}" + "\r\n" + "\r\n" + @"\subsection{Spektren / {\itshape Spectra}}" + "\n" + "\n" + @"\begin{maxipage}\flushright" + "\n" +
                                @"\includegraphics[width = 180mm]{val-" + dt.ToString("yyyyMMdd-HHmmss") + @"-spectra}" + "\n" + @"\end{maxipage}" + "\r\n" + "\n" +
                                @"\subsection{Einzelwerte der Proben / {\itshape Single values}}" + "\n" + "\n" + @"\footnotesize");

                            results1bx.Write(@"\begin{fullpage}" + "\r\n" + @"\begin{longtable}" + "\r\n");

                            // Column spec: two l columns, one extra r for H when mdl has
                            // equations, and one r per validation. For example, mdl with three
                            // validations gives "{llrrrr}". The header and every data row have to
                            // produce that many cells.
                            results1bx.Write(@"{ll");
                            if (mdl != null && mdl.nc > 0)
                                results1bx.Write(@"r");

                            for (int i = 0; i < outValidations.Count; i++)
                                results1bx.Write(@"r");

                            results1bx.WriteLine(@"}");

                            results1bx.Write(@"\toprule" + "\r\n" + @"Beschreibung & ");

                            if (mdl != null && mdl.nc > 0)
                                results1bx.Write(@"& H");

                            for (int i = 0; i < outValidations.Count; i++)
                                results1bx.Write(" & " + outValidations[i].Name);

                            results1bx.Write(@"\\" + "\r\n" + @"& ");

                            if (mdl != null && mdl.nc > 0)
                                results1bx.Write(@"");

                            for (int i = 0; i < outValidations.Count; i++)
                            {
                                string un = @"\% TM";

                                // The unit rule in the appendix also maps "gp" to "ml", and it
                                // ignores case for "gb" and "gp".
                                if (outValidations[i].Name.Trim().Equals("TM")) un = @"\%";
                                else if (outValidations[i].Name.Trim().ToLower().Equals("gb")) un = @"ml";
                                else if (outValidations[i].Name.Trim().ToLower().Equals("gp")) un = @"ml";

                                results1bx.Write(@" & " + un);
                            }
                            results1bx.WriteLine(@" \\ \midrule" + "\n" + @"\endfirsthead");

                            results1bx.Write(@"\toprule" + "\r\n" + @"Beschreibung & ");

                            if (mdl != null && mdl.nc > 0)
                                results1bx.Write(@"& H");

                            for (int i = 0; i < outValidations.Count; i++)
                                results1bx.Write(" & " + outValidations[i].Name);

                            results1bx.Write(@"\\" + "\r\n" + @"& ");

                            if (mdl != null && mdl.nc > 0)
                                results1bx.Write(@"& ");

                            for (int i = 0; i < outValidations.Count; i++)
                            {
                                string un = @"\% TM";

                                if (outValidations[i].Name.Trim().Equals("TM")) un = @"\%";
                                else if (outValidations[i].Name.Trim().ToLower().Equals("gb")) un = @"ml";
                                else if (outValidations[i].Name.Trim().ToLower().Equals("gp")) un = @"ml";

                                results1bx.Write(@" & " + un);
                            }
                            results1bx.WriteLine(@" \\ \midrule" + "\n" + @"\endhead");

                            results1bx.WriteLine(" \\bottomrule\n\\endfoot\n\n");
                            // Rows skip samples flagged Deleted. H comes from mdl.l_H[j], and each
                            // value comes from Lab[j] of every validation, so every validation's
                            // Lab array is read at the positions of the first validation's
                            // samples.
                            for (int j = 0; j < outValidations[0].SampleSet.Ns; j++)
                            {
                                if (!outValidations[0].SampleSet.samples[j].Deleted)
                                {
                                    results1bx.WriteLine(outValidations[0].SampleSet.samples[j].Id + " & ");

                                    if (mdl != null && mdl.nc > 0)
                                        results1bx.Write(" & " + mdl.l_H[j].ToString("N" + defaults[0].DecimalsOutlier));

                                    for (int i = 0; i < outValidations.Count; i++)
                                        results1bx.Write(" & " + outValidations[i].Lab[j].ToString("N" + defaults[0].DecimalsResults));

                                    results1bx.WriteLine(@" \\ ");
                                }
                            }
                            results1bx.WriteLine(@"\end{longtable}" + "\n" + @"\end{fullpage}" + "\n" + "\n" + @"\normalsize" + "\r\n");

                            // The group tables go into the appendix only when sub-validations
                            // exist. Otherwise results3c and results3c1 are empty and are not
                            // written.
                            if (newSubValidations.Count > 0)
                            {
                                results1bx.WriteLine(
                                "\\newpage" + "\r\n" +
                                "\\section*{Untergruppen / {\\itshape Single groups}}" + "\r\n" + "\r\n");

                                results1bx.WriteLine("Teilprobensätze mit weniger als 5 Proben werden hier nicht dargestellt." + "\r\n");

                                results1bx.WriteLine(results3c);

                                results1bx.WriteLine(@"\newpage" + "\r\n\r\n");

                                results1bx.WriteLine(results3c1);
                            }
                            results1bx.WriteLine(@"\newpage" + "\r\n" +
                                "\\section*{Anmerkung / {\\itshape Annotation}:}");
                            results1bx.WriteLine("Berechnungen und Bezeichnungen entsprechend ISO 12099." + "\r\n" + "\r\n");
                            results1bx.WriteLine("Ein positiver/negativer Bias zeigt an, dass die NIRS-Werte die Referenzwerte systematisch unter-/ überschätzen (bias = Mittelwert der Referenzanalysen - Mittelwert der NIRS-Werte)." + @"\\[1.5ex]Die ausgewiesene Steigung wurde wie folgt berechnet: \\\rule{10mm}{0ex}" + "\r\n" +
                            "Referenzwerte(abhängige Variable) auf NIRS-Werte(unabhängige Variable)." + "\r\n" + "\r\n");

                            results1bx.WriteLine("{\\itshape Calculations and abbreviations according to ISO 12099." + "\r\n"
                                + "\r\n" + @"A positive/negative bias indicates, that the NIRS values systematically under-/ overestimates the reference values (bias = mean of reference values - mean of NIRS values)." + @"\\[1.5ex]The quoted slope was calculated as follows: \\" + "\r\n" +
                                @"\rule{10mm}{0ex}reference values(dependend variable) onto NIRS values(independend variable).}");


                            /////////////////////////////////////////////////
                            //////////////// Abbreviations /////////////////
                            ////////////////////////////////////////////////

                            results1bx.WriteLine(@"\newpage" + "\r\n" +
                                "\\section*{Abkürzungen / {\\itshape Abbreviations}}" + "\r\n" + @"\renewcommand{\baselinestretch}{1}");

                            // The abbreviations sit in a tabbing environment. The first line ends
                            // with \kill, so it only sets the tab stop from its longest label and
                            // is not printed.
                            results1bx.WriteLine(@"\small\begin{tabbing}" + "\r\n" +
                                "Eulos \\hspace{10mm} \\= enzymunlösliche organische Substanz \\kill" + "\r\n" +
                                "1 -VR \\> Bestimmtheitsmaß der Kreuzvalidierung\\\\\r\n" +
                            "\\> {\\itshape Coefficient of determination in cross validation}\\\\\r\n" +
                                "ADF \\> saure Detergentienfaser \\\\\r\n" +
                            "\\> {\\itshape acid detergent fiber \\textsc{van Soest}}\\\\\r\n" +
                                "ADFom  \\> aschefreie saure Detergentienfaser \\\\\r\n" +
                            "\\> {\\itshape ashfree acid detergent fiber \\textsc{van Soest}}\\\\\r\n" +
                                "ADL  \\> Lignin nach \\textsc{van Soest}\\\\\r\n" +
                            "\\> {\\itshape lignin \\textsc{van Soest}}\\\\\r\n" +
                                "aNDFom  \\> aschefreie neutrale Detergentienfaser nach\\\\\r\n" +
                                "\\> Amylasebehandlung\\\\\r\n" +
                            "\\> {\\itshape ashfree neutral detergent fiber after amylase pretreatment}\\\\\r\n" +
                                "Bias \\> systematischer Fehleranteil am RMSEP\\\\\r\n" +
                            "\\> {\\itshape systematic error part of RMSEP}\\\\\r\n" +
                                "CA   \\> Rohasche\\\\\r\n" +
                            "\\> {\\itshape crude ash}\\\\\r\n" +
                                "CF   \\> Rohfaser\\\\\r\n" +
                            "\\> {\\itshape crude fiber}\\\\\r\n" +
                                "CL   \\> Rohfett\\\\\r\n" +
                            "\\> {\\itshape crude fat}\\\\\r\n" +
                                "CP   \\> Rohprotein\\\\\r\n" +
                            "\\> {\\itshape crude protein}\\\\\r\n" +
                                "DM   \\> Trockenmasse\\\\\r\n" +
                            "\\> {\\itshape dry matter}\\\\\r\n" +
                                "Elos  \\> enzymlösliche organische Substanz(Cellulase)\\\\\r\n" +
                            "\\> {\\itshape cellulase}\\\\\r\n" +
                                "FM   \\> Frischmasse(Originalsubstanz)\\\\\r\n" +
                            "\\> {\\itshape fresh material}\\\\\r\n" +
                                "GB  \\> Gasbildung, Hohenheimer Futterwerttest \\\\\r\n" +
                            "\\> {\\itshape gas production,  Hohenheimer Futterwerttest }\\\\\r\n" +
                                "GSL  \\> Glucosinolate \\\\\r\n" +
                            "\\> {\\itshape glucosinolates}\\\\\r\n" +
                                "gH \\> globaler H-Wert\\\\\r\n" +
                            "\\> {\\itshape global H value}\\\\\r\n" +
                                "n \\> Anzahl Proben\\\\\r\n" +
                            "\\> {\\itshape number of samples}\\\\\r\n" +
                                "NDF  \\> neutrale Detergentienfaser \\\\\r\n" +
                            "\\> {\\itshape neutral detergent fiber }\\\\\r\n" +
                                "H2O   \\> Wasser\\\\\r\n" +
                            "\\> {\\itshape water, moisture}\\\\\r\n" +
                                "R2  \\> Bestimmtheitsmaß der Kalibrierung bzw. Validierung\\\\\r\n" +
                            "\\> {\\itshape coefficient of determination for calibration or validation}\\\\\r\n" +
                                "RER \\> Verhältnis aus Spannweite der Proben im Validierprobensatz \\\\\r\n" +
                                "\\> (Max - Min)  und Standardfehler der Vorhersage (SEP)\\\\\r\n" +
                            "\\> der Vorhersage (SEP)\\\\\r\n" +
                            "\\> {\\itshape ratio of range reference values of validation samples}\\\\\r\n" +
                            "\\> {\\itshape  (Max - Min) to SEP}\\\\\r\n" +
                                "RPD \\> Verhältnis aus Streuung der Proben (SD) und Standardfehler\\\\\r\n" +
                            "\\> {\\itshape ratio of standard deviation of reference values of the validations samples to SEP }\\\\\r\n" +
                                "RMSEP \\> Standardfehler der Vorhersage, gesamter Fehler\\\\\r\n" +
                            "\\> {\\itshape root mean square error or prediction}\\\\\r\n" +
                                "SD \\> Streuung der Proben im Kalibrier- bzw. Validierprobensatz\\\\\r\n" +
                            "\\> als Standardabweichung\\\\\r\n" +
                            "\\> {\\itshape standard deviation of reference values of calibration or }\\\\\r\n" +
                            "\\> {\\itshape valdiation samples}\\\\\r\n" +
                                "SEC \\> Standardfehler der Kalibrierung \\\\\r\n" +
                            "\\> {\\itshape standard error of calibration}\\\\\r\n" +
                                "SECV \\> Standardfehler der Kreuzvalidierung\\\\\r\n" +
                            "\\> {\\itshape standard error of corss validation}\\\\\r\n" +
                                "SEP \\> Standardfehler der Vorhersage (Bias-korrigiert,\\\\\r\n" +
                            "\\> zufälliger Fehleranteil)\\\\\r\n" +
                            "\\> {\\itshape standard error of prediction, voluntary part of RMSEP}\\\\\r\n" +
                                "ST   \\> Stärke\\\\\r\n" +
                            "\\> {\\itshape starch}\\\\\r\n" +
                                "SU   \\> Zucker\\\\\r\n" +
                            "\\> {\\itshape water soluable carbohydrate}\\\\\r\n" +
                                "TM   \\> Trockenmasse\\\\\r\n" +
                            "\\> {\\itshape dry matter}\\\\\r\n" +
                                "XF   \\> Rohfaser\\\\\r\n" +
                            "\\> {\\itshape crude fiber}\\\\\r\n" +
                                "XL   \\> Rohfett\\\\\r\n" +
                            "\\> {\\itshape crude fat}\\\\\r\n" +
                                "XP   \\> Rohprotein\\\\\r\n" +
                            "\\> {\\itshape crude protein}\\\\\r\n" +
                                "XS   \\> Stärke\\\\\r\n" +
                            "\\> {\\itshape starch}\\\\\r\n" +
                                "XZ   \\> Zucker\\\\\r\n" +
                            "\\> {\\itshape water soluable carbohydrate}\\\\\r\n" +
                                "\\end{tabbing}");

                            /////////////////////////////////////////////////
                            //////////////// Literature /////////////////////
                            ////////////////////////////////////////////////

                            results1bx.WriteLine(@"\newpage" + "\r\n" +
                                "\\section*{Literatur/ {\\itshape Literature}}" + "\r\n" + @"\renewcommand{\baselinestretch}{1}");

                            results1bx.WriteLine(@"\small");

                            results1bx.WriteLine("\\textsc{ISO 12099:} Futtermittel, Getreide und gemahlene Getreideerzeugnisse – Anleitung für die Anwendung von Nahinfrarot-Spektrometrie (ISO 12099:2017); Deutsche Fassung EN ISO 12099:2017. Beuth-Verlag, Berlin.");

                            results1bx.WriteLine("\\textsc{USDA Handbook 643:} Near Infrared Reflectance Spectroscopy (NIRS): Analysis of Forage Qualtiy. , U.S.A.");

                            results1bx.Close();
                        }

                        // The result text is parsed by RunWorkerCompleted and is made of the plain
                        // reference table, the plain prediction table, the colour note, the source
                        // list, the group reference table and the group prediction table,
                        // separated by "\n\n". Any change in their line counts has to be matched
                        // by the offsets there.
                        args1.Result = results3b + "\n\n"
                             + results4b + "\n\n" + results6 + "\n\n" +
                             mit + "\n\n" + results3d + "\n\n" + results4d;

                    }
                    catch (Exception ex)
                    {
                        // Worker errors are logged and shown, the message is stored as the result,
                        // and Cancel is set. The completion handler then skips all output but
                        // still shows its final message.
                        string messages = ex.Message + "\n\n" + ex.StackTrace.ToString();
                        WriteErrorLog(messages);

                        MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
                        args1.Result = ex.Message + "\n" + ex.StackTrace;
                        args1.Cancel = true;
                    }
                };

                // Runs on the UI thread once per reported validation. Index 0 clears the flow
                // document and adds the heading of the graphics chapter. Each call then paints the
                // scatter plot, releases the worker and appends a page with a heading and the
                // image.
                bw.ProgressChanged += (object o, System.ComponentModel.ProgressChangedEventArgs args1) =>
                {

                    int index = args1.ProgressPercentage;
                    // The progress percentage carries the validation index, and the bar is set
                    // one-based, so the first validation shows 1.
                    pb.Value = index + 1;
                    waiting = true;

                    Section sec = new Section();

                    if (index == 0)
                    {
                        fld.Blocks.Clear();

                        Paragraph p = new Paragraph();

                        p = new Paragraph();
                        p.Inlines.Add(new Run(""));
                        // Paragraphs holding an empty Run serve as blank lines around the chapter
                        // heading and the two notes.
                        sec.Blocks.Add(p);

                        p = new Paragraph();
                        p.Inlines.Add(new Run(""));
                        sec.Blocks.Add(p);

                        p = new Paragraph();
                        p.Inlines.Add(new Run(@"2. Grafische Darstellung der Validierung / Graphics of Validation "));
                        p.FontSize = 14;
                        p.FontWeight = System.Windows.FontWeights.Bold;
                        sec.Blocks.Add(p);

                        p = new Paragraph();
                        p.Inlines.Add(new Run(""));
                        sec.Blocks.Add(p);

                        p = new Paragraph();
                        p.Inlines.Add(new Run(@"Es können weniger Proben in den Grafiken vorhanden sein, wenn nicht alle Analysen an jeder Proben durchgeführt wurden."));
                        sec.Blocks.Add(p);

                        p = new Paragraph();
                        p.Inlines.Add(new Run(@"There may be fewer samples in the graphs if not all analyses were performed on each sample."));
                        sec.Blocks.Add(p);

                        p = new Paragraph();
                        p.Inlines.Add(new Run(""));
                        sec.Blocks.Add(p);

                    }

                    if (run == 0)
                    {
                        // PaintXY receives this validation's reference values (Lab), predicted
                        // values (Pre), the plot name from ausgabe and the sample Ids for group
                        // markers. Clearing waiting right after it returns lets the worker go on
                        // to the next validation.
                        PaintXY(myValPlotData, ausgabe, pathoutput + "val-" + dt.ToString("yyyyMMdd-HHmmss"),
                        outValidations[index].Lab.ToList<float>(), outValidations[index].Pre.ToList<float>(), groupData0);
                        waiting = false;

                        string[] grnamen = null;

                        // mdl's names are assigned last, so they override nmdl's when both models
                        // are set, as in the worker.
                        if (nmdl != null)
                            grnamen = nmdl.nameeqa;

                        if (mdl != null)
                            grnamen = mdl.nameeqa;

                        Paragraph p1 = new Paragraph();
                        p1.BreakPageBefore = false;
                        p1.Inlines.Add(new Run(""));
                        sec.Blocks.Add(p1);

                        p1.BreakPageBefore = true;
                        // The heading number is one-based ("2.1" for index 0). BreakPageBefore
                        // starts each validation on a new page when the document is paginated.
                        p1.Inlines.Add(new Run("2." + (index + 1) + " Validation " + grnamen[index].Trim()));

                        p1.FontWeight = System.Windows.FontWeights.Bold;
                        sec.Blocks.Add(p1);

                        p1 = new Paragraph();
                        p1.BreakPageBefore = false;

                        BitmapImage logo = null;
                        // The image name follows the same duplicate rule as ausgabe in the worker:
                        // "var-<name>-<index+1>.png" when another equation shares the name, and
                        // "var-<name>.png" otherwise. It is loaded through a relative Uri built
                        // from pathoutput.
                        bool duplicateName = false;
                        for (int i = 0; i < grnamen.Length; i++)
                            if (i != index && grnamen[i] == grnamen[index])
                                duplicateName = true;

                        if (duplicateName)
                        {
                            logo = new BitmapImage(new Uri(pathoutput + "var-" + grnamen[index].Trim() + "-" + (index + 1) + ".png",
                            UriKind.Relative));
                        }
                        else
                        {
                            logo = new BitmapImage(new Uri(pathoutput + "var-" + grnamen[index].Trim() + ".png",
                           UriKind.Relative));
                        }

                        System.Windows.Controls.Image myControl = new System.Windows.Controls.Image();
                        myControl.Source = logo;

                        // A Figure 200 units wide holds the image inside the paragraph, with the
                        // image control wrapped in a BlockUIContainer.
                        Figure grImage = new Figure();
                        grImage.Width = new FigureLength(200);

                        BlockUIContainer blc = new BlockUIContainer(myControl);
                        grImage.Blocks.Add(blc);
                        p1.Inlines.Add(grImage);
                        sec.Blocks.Add(p1);
                    }
                    else
                        waiting = false;

                    // Each call appends its section at the end, so the graphics pages follow the
                    // order of the validations. The results section is inserted in front of them
                    // later.
                    fld.Blocks.Add(sec);

                    // A very large column width keeps the FlowDocument in a single column.
                    fld.ColumnWidth = 999999;
                };
                // Runs on the UI thread after DoWork returns. When the worker completed without an
                // error and without a cancel, it paints the spectra, builds the results tables
                // from the returned text and, for RTF output, saves the document.
                bw.RunWorkerCompleted += (object o, RunWorkerCompletedEventArgs args1) =>
                {
                    if (args1.Error == null)
                    {
                        if (!args1.Cancelled)
                        {
                            int nc = 0;
                            string[] grnamen = null;

                            if (mdl != null)
                            {
                                nc = mdl.nc;
                                grnamen = mdl.nameeqa;
                            }
                            else
                            if (nmdl != null)
                            {
                                nc = nmdl.nc;
                                grnamen = nmdl.nameeqa;
                            }

                            // Converts the first validation's sample set to spectra and paints
                            // them under the stamped base path, using the set's own axis units.
                            Spectra spectra = Serie2spc(outValidations[0].SampleSet);
                            PaintSPC(spectra, pathoutput + "val-" + dt.ToString("yyyyMMdd-HHmmss"), outValidations[0].SampleSet.xUnit, outValidations[0].SampleSet.yUnit);

                            waiting = false;

                            string input = args1.Result.ToString();

                            // Clears the shared working flag once the worker has finished.
                            working = false;

                            Section sec = new Section();

                            Paragraph tParagraph = new Paragraph();

                            tParagraph.Inlines.Add(new Run("1. Ergebnisse der Validierung / Results of Validation:"));
                            tParagraph.FontSize = 14;
                            tParagraph.FontWeight = System.Windows.FontWeights.Bold;
                            sec.Blocks.Add(tParagraph);

                            tParagraph = new Paragraph();
                            tParagraph.BreakPageBefore = false;
                            tParagraph.Inlines.Add(new Run(""));
                            sec.Blocks.Add(tParagraph);

                            Table tTable = new Table();
                            tTable.BreakPageBefore = false;

                            // Six columns for the reference table: name, unit, mean, range, SD and
                            // n.
                            for (int i = 0; i < 6; i++)
                            {
                                TableColumn column = new TableColumn();
                                column.Width = new GridLength(100);
                                if (i == 1 || i == 4 || i == 5)
                                    column.Width = new GridLength(60);
                                else
                                    if (i == 2)
                                    column.Width = new GridLength(70);

                                tTable.Columns.Add(column);
                            }

                            string[] strs = input.Replace("\r", "").Split('\n');

                            TableRowGroup rows1 = new TableRowGroup();
                            for (int j = 0; j < outValidations.Count + 3; j++)
                            {
                                TableRow tr = new TableRow();
                                tr.FontSize = 12;

                                string[] inits = strs[j].Split('\t');

                                for (int i = 0; i < inits.Length; i++)
                                {
                                    tParagraph = new Paragraph();
                                    tParagraph.Inlines.Add(new Run(inits[i]));
                                    if (j >= 2 && i > 1)
                                        tParagraph.TextAlignment = System.Windows.TextAlignment.Right;
                                    if (j < 2)
                                        tParagraph.FontWeight = System.Windows.FontWeights.Bold;
                                    tr.Cells.Add(new TableCell(tParagraph));

                                }
                                rows1.Rows.Add(tr);
                            }
                            tTable.RowGroups.Add(rows1);

                            sec.Blocks.Add(tTable);

                            tParagraph.Inlines.Add(new Run(""));
                            tParagraph.BreakPageBefore = false;
                            sec.Blocks.Add(tParagraph);

                            tParagraph.Inlines.Add(new Run(""));
                            tParagraph.BreakPageBefore = false;
                            sec.Blocks.Add(tParagraph);

                            tTable = new Table();
                            tTable.BreakPageBefore = false;

                            // Nine columns for the prediction table: name, RMSEP, bias, SEP,
                            // slope, SD, R², RPD and gH.
                            for (int i = 0; i < 9; i++)
                            {
                                TableColumn column = new TableColumn();
                                column.Width = new GridLength(100);
                                if (i == 1 || i == 2 || i == 3 || i == 5 || i == 6 || i == 7 || i == 8)
                                    column.Width = new GridLength(50);
                                else
                                    if (i == 4)
                                    column.Width = new GridLength(75);

                                tTable.Columns.Add(column);
                            }

                            rows1 = new TableRowGroup();
                            for (int j = outValidations.Count + 4; j < 2 * outValidations.Count + 6; j++)
                            {
                                TableRow tr = new TableRow();
                                tr.FontSize = 12;

                                string[] inits = strs[j].Split('\t');

                                for (int i = 0; i < inits.Length; i++)
                                {
                                    tParagraph = new Paragraph();
                                    tParagraph.Inlines.Add(new Run(inits[i]));
                                    if (j >= outValidations.Count + 6 && i > 0)
                                        tParagraph.TextAlignment = System.Windows.TextAlignment.Right;
                                    if (j < outValidations.Count + 6)
                                        tParagraph.FontWeight = System.Windows.FontWeights.Bold;
                                    tr.Cells.Add(new TableCell(tParagraph));

                                }
                                rows1.Rows.Add(tr);
                            }
                            tTable.RowGroups.Add(rows1);

                            sec.Blocks.Add(tTable);

                            for (int j = 2 * outValidations.Count + 6; j < 2 * outValidations.Count + 10; j++)
                            {
                                tParagraph = new Paragraph();
                                tParagraph.BreakPageBefore = false;
                                tParagraph.Inlines.Add(new Run(strs[j]));
                                sec.Blocks.Add(tParagraph);
                            }

                            // The groups are recomputed from the trimmed sample Ids of the first
                            // validation, as in the worker, so groups.Count equals the G used when
                            // the source list was built.
                            HashSet<string> groups = new HashSet<string>();

                            for (int j = 0; j < outValidations[0].SampleSet.Ns; j++)
                            {
                                groups.Add(outValidations[0].SampleSet.samples[j].Id.Trim());
                            }

                            Section sec1 = new Section();

                            if (groups.Count > 1)
                            {
                                for (int j = 2 * outValidations.Count + 10; j < 2 * outValidations.Count + 8 + 2 * groups.Count + 13; j++)
                                {
                                    tParagraph = new Paragraph();
                                    tParagraph.BreakPageBefore = false;
                                    tParagraph.Inlines.Add(new Run(strs[j]));
                                    sec.Blocks.Add(tParagraph);
                                }

                                tParagraph = new Paragraph();
                                tParagraph.BreakPageBefore = false;
                                tParagraph.Inlines.Add(new Run(""));
                                sec1.Blocks.Add(tParagraph);

                                tParagraph = new Paragraph();
                                tParagraph.Inlines.Add(new Run("Untergruppen / Group"));
                                tParagraph.FontWeight = System.Windows.FontWeights.Bold;
                                sec1.Blocks.Add(tParagraph);

                                tParagraph = new Paragraph();
                                tParagraph.BreakPageBefore = false;
                                tParagraph.Inlines.Add(new Run(""));
                                sec1.Blocks.Add(tParagraph);

                                tTable = new Table();
                                tTable.BreakPageBefore = false;

                                // Seven columns for the group reference table: name, group, unit,
                                // mean, range, SD and n.
                                for (int i = 0; i < 7; i++)
                                {
                                    TableColumn column = new TableColumn();
                                    column.Width = new GridLength(100);
                                    if (i == 2 || i == 5 || i == 6)
                                        column.Width = new GridLength(60);
                                    else
                                        if (i == 3)
                                        column.Width = new GridLength(70);
                                    else
                                            if (i == 4)
                                        column.Width = new GridLength(80);

                                    tTable.Columns.Add(column);
                                }

                                rows1 = new TableRowGroup();
                                int t = 0;
                                for (int j = 2 * outValidations.Count + 8 + 2 * groups.Count + 15; j < strs.Length; j++)
                                {
                                    TableRow tr = new TableRow();
                                    tr.FontSize = 12;

                                    string[] inits = strs[j].Split('\t');

                                    for (int i = 0; i < inits.Length; i++)
                                    {
                                        tParagraph = new Paragraph();
                                        tParagraph.Inlines.Add(new Run(inits[i]));
                                        if (j >= 2 * outValidations.Count + 8 + 2 * groups.Count + 15 + 2 && i > 0)
                                            tParagraph.TextAlignment = System.Windows.TextAlignment.Right;
                                        if (j < 2 * outValidations.Count + 8 + 2 * groups.Count + 15 + 2)
                                            tParagraph.FontWeight = System.Windows.FontWeights.Bold;
                                        tr.Cells.Add(new TableCell(tParagraph));

                                    }
                                    rows1.Rows.Add(tr);

                                    t = j;
                                    if (strs[j] == "" && strs[j + 1] == "")
                                    {
                                        break;
                                    }
                                }
                                tTable.RowGroups.Add(rows1);
                                sec1.Blocks.Add(tTable);

                                tParagraph = new Paragraph();
                                tParagraph.BreakPageBefore = false;
                                tParagraph.Inlines.Add(new Run(""));
                                sec1.Blocks.Add(tParagraph);

                                tTable = new Table();
                                tTable.BreakPageBefore = false;

                                // Ten columns for the group prediction table, matching the ten
                                // fields of each results4d row.
                                for (int i = 0; i < 10; i++)
                                {
                                    TableColumn column = new TableColumn();
                                    column.Width = new GridLength(100);
                                    if (i == 2 || i == 3 || i == 4 || i == 6 || i == 7 || i == 8 || i == 9)
                                        column.Width = new GridLength(50);
                                    else
                                        if (i == 5)
                                        column.Width = new GridLength(75);

                                    tTable.Columns.Add(column);
                                }

                                rows1 = new TableRowGroup();
                                // The group prediction table begins two lines after t, skipping
                                // the second empty line, and runs to the end of the text. Its
                                // first two lines are bold headers.
                                for (int j = t + 2; j < strs.Length; j++)
                                {
                                    TableRow tr = new TableRow();
                                    tr.FontSize = 12;

                                    string[] inits = strs[j].Split('\t');

                                    for (int i = 0; i < inits.Length; i++)
                                    {
                                        tParagraph = new Paragraph();
                                        tParagraph.Inlines.Add(new Run(inits[i]));
                                        if (j >= t + 2 + 2 && i > 0)
                                            tParagraph.TextAlignment = System.Windows.TextAlignment.Right;
                                        if (j < t + 2 + 2)
                                            tParagraph.FontWeight = System.Windows.FontWeights.Bold;
                                        tr.Cells.Add(new TableCell(tParagraph));

                                    }
                                    rows1.Rows.Add(tr);
                                }
                                tTable.RowGroups.Add(rows1);

                                sec1.Blocks.Add(tTable);
                            }

                            // Annotation block: bilingual notes saying that no bias correction was
                            // applied and explaining how the slope is regressed, with empty
                            // paragraphs as spacers.
                            tParagraph = new Paragraph();
                            tParagraph.BreakPageBefore = false;
                            tParagraph.Inlines.Add(new Run(""));
                            sec.Blocks.Add(tParagraph);

                            tParagraph = new Paragraph();
                            tParagraph.Inlines.Add(new Run("Anmerkung / Annotation:"));
                            tParagraph.FontWeight = System.Windows.FontWeights.Bold;
                            sec.Blocks.Add(tParagraph);

                            tParagraph = new Paragraph();
                            tParagraph.Inlines.Add(new Run(""));
                            tParagraph.BreakPageBefore = false;
                            sec.Blocks.Add(tParagraph);

                            tParagraph = new Paragraph();

                            tParagraph = new Paragraph();
                            tParagraph.BreakPageBefore = false;
                            tParagraph.Inlines.Add(new Run(""));
                            sec.Blocks.Add(tParagraph);

                            tParagraph = new Paragraph();
                            tParagraph.BreakPageBefore = false;
                            tParagraph.Inlines.Add(new Run("Bei der Berechnung der NIRS-Ergebnisse für die Validierung wurde keine gerätespezifische oder bauart-spezifische bias-Korrektur angewandt."));
                            sec.Blocks.Add(tParagraph);

                            tParagraph = new Paragraph();
                            tParagraph.BreakPageBefore = false;
                            tParagraph.Inlines.Add(new Run("No instrument specific bias correction was applied for calculating NIRS results for the validation."));
                            sec.Blocks.Add(tParagraph);

                            tParagraph = new Paragraph();
                            tParagraph.Inlines.Add(new Run(""));
                            sec.Blocks.Add(tParagraph);

                            tParagraph = new Paragraph();
                            tParagraph.Inlines.Add(new Run("Berechnungen und Bezeichnungen entsprechend ISO 12099."));
                            tParagraph.FontWeight = System.Windows.FontWeights.Bold;
                            sec.Blocks.Add(tParagraph);

                            tParagraph = new Paragraph();
                            tParagraph.Inlines.Add(new Run(""));
                            sec.Blocks.Add(tParagraph);

                            tParagraph = new Paragraph();
                            tParagraph.Inlines.Add(new Run("Die mit Steigung bezeichnete Steigung wurde, wie in ISO 12099 vorgegeben, berechnet: " +
                               "Referenzwerte (abhängige Variable) auf NIRS-Werte (unabhängige Variable)."));
                            sec.Blocks.Add(tParagraph);

                            tParagraph = new Paragraph();
                            tParagraph.Inlines.Add(new Run(""));
                            sec.Blocks.Add(tParagraph);

                            tParagraph = new Paragraph();
                            tParagraph.Inlines.Add(new Run("Calculations and abbreviations according to ISO 12099. "));
                            tParagraph.FontWeight = System.Windows.FontWeights.Bold;
                            sec.Blocks.Add(tParagraph);

                            tParagraph = new Paragraph();
                            tParagraph.Inlines.Add(new Run(""));
                            sec.Blocks.Add(tParagraph);

                            tParagraph = new Paragraph();
                            tParagraph.Inlines.Add(new Run("The quoted slope was calculated in accordance with ISO 12099: " +
                            "reference values (dependend variable) onto NIRS values (independend variable)."));
                            sec.Blocks.Add(tParagraph);

                            tParagraph = new Paragraph();
                            tParagraph.Inlines.Add(new Run(""));
                            sec.Blocks.Add(tParagraph);

                            tTable = new Table();
                            tTable.BreakPageBefore = false;

                            // Three columns for the abbreviation table: abbreviation, German text
                            // and English text.
                            for (int i = 0; i < 3; i++)
                            {
                                TableColumn column = new TableColumn();
                                column.Width = new GridLength(70);
                                if (i == 1 || i == 2)
                                    column.Width = new GridLength(250);

                                tTable.Columns.Add(column);
                            }

                            Section sec2 = new Section();

                            tParagraph.Inlines.Add(new Run(@"Anhang / Appendix:"));
                            tParagraph.FontSize = 14;
                            tParagraph.FontWeight = System.Windows.FontWeights.Bold;
                            sec2.Blocks.Add(tParagraph);

                            tParagraph = new Paragraph();
                            tParagraph.BreakPageBefore = false;
                            tParagraph.Inlines.Add(new Run(""));
                            sec2.Blocks.Add(tParagraph);

                            rows1 = new TableRowGroup();

                            tParagraph = new Paragraph();
                            tParagraph.Inlines.Add(new Run("Abkürzungen / Abbreviations"));
                            tParagraph.FontSize = 12;
                            tParagraph.FontWeight = System.Windows.FontWeights.Bold;
                            sec2.Blocks.Add(tParagraph);

                            tParagraph = new Paragraph();
                            tParagraph.BreakPageBefore = false;
                            tParagraph.Inlines.Add(new Run(""));
                            sec2.Blocks.Add(tParagraph);

                            // Each entry is split on '~' into abbreviation, German text and
                            // English text. Every string needs at least two '~' so that checkIt[2]
                            // exists, and the parts are trimmed when shown.
                            ObservableCollection<string[]> abbr = new ObservableCollection<string[]>();
                            abbr.Add(("1 -VR ~ " + @"Bestimmtheitsmaß der Kreuzvalidierung ~ Coefficient of determination in cross validation").Split('~'));
                            abbr.Add(("ADF ~ " + @"saure Detergentienfaser " + " ~ " + @"acid detergent fiber \textsc{van Soest").Split('~'));
                            abbr.Add(("ADFom  ~ " + @"aschefreie saure Detergentienfaser " + " ~ " + @"ashfree acid detergent fiber \textsc{van Soest").Split('~'));
                            abbr.Add(("ADL  ~ " + @"Lignin nach \textsc{van Soest" + " ~ " + @"lignin \textsc{van Soest").Split('~'));
                            abbr.Add(("aNDFom  ~ " + @"aschefreie neutrale Detergentienfaser nach Amylasebehandlung" + " ~ " + @"ashfree neutral detergent fiber after amylase pretreatment").Split('~'));
                            abbr.Add(("Bias ~ " + @"systematischer Fehleranteil am RMSEP" + " ~ " + @"systematic error part of RMSEP").Split('~'));
                            abbr.Add(("CF   ~ " + @"Rohfaser" + " ~ " + @"crude fiber").Split('~'));
                            abbr.Add(("CL   ~ " + @"Rohfett" + " ~ " + @"crude fat").Split('~'));
                            abbr.Add(("CP   ~ " + @"Rohprotein" + " ~ " + @"crude protein").Split('~'));
                            abbr.Add(("DM   ~ " + @"Trockenmasse" + " ~ " + @"dry matter").Split('~'));
                            abbr.Add(("Elos  ~ " + @"enzymlösliche organische Substanz(Cellulase)" + " ~ " +
                               @"cellulase").Split('~'));
                            abbr.Add(("FM   ~ " + @"Frischmasse(Originalsubstanz)" + " ~ " +
                               @"fresh material").Split('~'));
                            abbr.Add(("GB  ~ " + @"Gasbildung, Hohenheimer Futterwerttest" + " ~ " +
                               @"gas production,  Hohenheimer Futterwerttest ").Split('~'));
                            abbr.Add(("GSL  ~ " + @"Glucosinolate " + " ~ " +
                               @"glucosinolates").Split('~'));
                            abbr.Add(("gH ~ " + @"globaler H-Wert" + " ~ " + @"global H value").Split('~'));
                            abbr.Add(("n ~ " + @"Anzahl Proben" + " ~ " + @"number of samples").Split('~'));
                            abbr.Add(("NDF  ~ " + @"neutrale Detergentienfaser " + " ~ " +
                               @"neutral detergent fiber ").Split('~'));
                            abbr.Add(("H2O   ~ " + @"Wasser" + " ~ " +
                               @"water, moisture").Split('~'));
                            abbr.Add(("R2  ~ " + @"Bestimmtheitsmaß der Kalibrierung bzw. Validierung" + " ~ " +
                               @"coefficient of determination for calibration or validation").Split('~'));
                            abbr.Add(("RER ~ " + @"Verhältnis aus Spannweite der Proben im Validierprobensatz (Max - Min)  und Standardfehler der Vorhersage (SEP)" +
                               @" der Vorhersage (SEP)" + " ~ " +
                             @"ratio of range reference values of validation samples (Max - Min) to SEP").Split('~'));
                            abbr.Add(("RPD ~ " + @"Verhältnis aus Streuung der Proben (SD) und Standardfehler" + " ~ " +
                               @"ratio of standard deviation of reference values of the validations samples to SEP ").Split('~'));
                            abbr.Add(("RMSEP ~ " + @"Standardfehler der Vorhersage, gesamter Fehler" + " ~ " + @"root mean square error or prediction").Split('~'));
                            abbr.Add(("SD ~ " + @"Streuung der Proben im Kalibrier- bzw. Validierprobensatz, als Standardabweichung" + " ~ " +
                               @"standard deviation of reference values of calibration or shape valdiation samples").Split('~'));
                            abbr.Add(("SEC ~ " + @"Standardfehler der Kalibrierung" + " ~ " + @"standard error of calibration").Split('~'));
                            abbr.Add(("SECV ~ " + @"Standardfehler der Kreuzvalidierung" + " ~ " +
                               @"standard error of corss validation").Split('~'));
                            abbr.Add(("SEP ~ " + @"Standardfehler der Vorhersage (Bias-korrigiert, zufälliger Fehleranteil)" +
                               " ~ " + @"standard error of prediction, voluntary part of RMSEP").Split('~'));
                            abbr.Add(("ST   ~ " + @"Stärke" + " ~ " + @"starch").Split('~'));
                            abbr.Add(("SU   ~ " + @"Zucker" + " ~ " + @"water soluable carbohydrate").Split('~'));
                            abbr.Add(("TM   ~ " + @"Trockenmasse" + " ~ " + @"dry matter").Split('~'));
                            abbr.Add(("XF   ~ " + @"Rohfaser" + " ~ " + @"crude fiber").Split('~'));
                            abbr.Add(("XL   ~ " + @"Rohfett" + " ~ " + @"crude fat").Split('~'));
                            abbr.Add(("XP   ~ " + @"Rohprotein" + " ~ " + @"crude protein").Split('~'));
                            abbr.Add(("XS   ~ " + @"Stärke" + " ~ " + @"starch").Split('~'));
                            abbr.Add(("XZ   ~ " + @"Zucker" + " ~ " + @"water soluable carbohydrate").Split('~'));

                            TableRow tr1 = new TableRow();
                            tr1.FontSize = 12;

                            tParagraph = new Paragraph();
                            tParagraph.Inlines.Add(new Run("Abk./Abb."));
                            tParagraph.TextAlignment = System.Windows.TextAlignment.Left;
                            tParagraph.FontWeight = System.Windows.FontWeights.Bold;
                            tr1.Cells.Add(new TableCell(tParagraph));

                            tParagraph = new Paragraph();
                            tParagraph.Inlines.Add(new Run("Erläuterung"));
                            tParagraph.TextAlignment = System.Windows.TextAlignment.Left;
                            tParagraph.FontWeight = System.Windows.FontWeights.Bold;
                            tr1.Cells.Add(new TableCell(tParagraph));

                            tParagraph = new Paragraph();
                            tParagraph.Inlines.Add(new Run("explanation"));
                            tParagraph.TextAlignment = System.Windows.TextAlignment.Left;
                            tParagraph.FontWeight = System.Windows.FontWeights.Bold;
                            tr1.Cells.Add(new TableCell(tParagraph));

                            rows1.Rows.Add(tr1);

                            foreach (string[] checkIt in abbr)
                            {
                                tr1 = new TableRow();
                                tr1.FontSize = 12;

                                tParagraph = new Paragraph();
                                tParagraph.Inlines.Add(new Run(checkIt[0].Trim()));
                                tParagraph.TextAlignment = System.Windows.TextAlignment.Left;
                                tr1.Cells.Add(new TableCell(tParagraph));

                                tParagraph = new Paragraph();
                                tParagraph.Inlines.Add(new Run(checkIt[1].Trim()));
                                tParagraph.TextAlignment = System.Windows.TextAlignment.Left;
                                tr1.Cells.Add(new TableCell(tParagraph));

                                tParagraph = new Paragraph();
                                tParagraph.Inlines.Add(new Run(checkIt[2].Trim()));
                                tParagraph.TextAlignment = System.Windows.TextAlignment.Left;
                                tr1.Cells.Add(new TableCell(tParagraph));

                                rows1.Rows.Add(tr1);
                            }
                            tTable.RowGroups.Add(rows1);

                            sec2.Blocks.Add(tTable);

                            // Final order of the flow document: the results section first,
                            // inserted before the first graphics page, then the graphics pages,
                            // the abbreviation appendix and the group tables. InsertBefore needs a
                            // block already present, and the progress handler supplies one.
                            fld.Blocks.InsertBefore(fld.Blocks.ElementAt(0), sec);
                            fld.Blocks.Add(sec2);
                            fld.Blocks.Add(sec1);

                            bool safe = false;

                            if (rtf_out_flag && !safe)
                            {
                                // For RTF output the user picks the file, with the stamped name in
                                // pathoutput offered as the default.
                                Microsoft.Win32.SaveFileDialog sfd = new SaveFileDialog();
                                sfd.DefaultExt = ".rtf";
                                sfd.Filter = "Word-Datei im RTF-Format (*.rtf)|*.rtf";
                                sfd.FileName = "val-" + dt.ToString("yyyyMMdd-HHmmss");
                                sfd.InitialDirectory = pathoutput;
                                if (sfd.ShowDialog() == true)
                                {
                                    // The whole content of RTB's document is saved in RTF format.
                                    TextRange range = new TextRange(RTB.Document.ContentStart, RTB.Document.ContentEnd);
                                    FileStream fStream;
                                    // If the file cannot be created, for example because another
                                    // program holds it open, the user is warned, and one more
                                    // attempt follows once the message box is closed. If that
                                    // attempt also fails, fStream is null, and the save below ends
                                    // in its own empty catch.
                                    try
                                    {
                                        fStream = new FileStream(sfd.FileName, FileMode.Create);
                                    }
                                    catch
                                    {
                                        System.Windows.MessageBox.Show("Can't access file: " + sfd.FileName + "\nPlease close the program that opened the existing file before you continue.",
                                            "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                                        try
                                        {
                                            fStream = new System.IO.FileStream(sfd.FileName, System.IO.FileMode.Create);
                                        }
                                        catch
                                        {
                                            fStream = null;
                                        }
                                    }
                                    try
                                    {
                                        range.Save(fStream, DataFormats.Rtf);
                                        fStream.Close();
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                            else
                                if (rtf_out_flag)
                            {
                                string file = pathoutput + "val-" + dt.ToString("yyyyMMdd-HHmmss") + ".rtf";

                                TextRange range = new TextRange(RTB.Document.ContentStart, RTB.Document.ContentEnd);
                                try
                                {
                                    FileStream fStream = new System.IO.FileStream(file, System.IO.FileMode.Create);
                                    range.Save(fStream, DataFormats.Rtf);
                                    fStream.Close();
                                }
                                catch
                                {
                                    System.Windows.MessageBox.Show("Can't access file: " + file + "\nPlease close the program that opened the existing file before you continue.",
                                        "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                                }
                            }
                        }

                        // This message is shown whenever the worker ended without an error,
                        // including after a cancel.
                        DialogManager.ShowMessageAsync(this, "Information", "Done.\r\n\r\nCheck folder: '" + pathoutput + "'");
                    }
                    else
                        throw new System.Exception(args1.Error.Message + "\n" + args1.Error.StackTrace, args1.Error);
                };

                // Starts the worker. The method returns right away, and all output happens in the
                // three handlers.
                bw.RunWorkerAsync();

            }
            catch (Exception ex)
            {
                // Exceptions from the setup above land here. The handlers run after this method
                // has returned, so their exceptions do not reach this catch.
                string messages = ex.Message + "\n\n" + ex.StackTrace.ToString();
                WriteErrorLog(messages);

                MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
            }
        }
    }
}

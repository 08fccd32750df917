/*
 * Builds a tab-separated validation report and copies it to the clipboard, and routes two more
 * handlers to a shared overload that takes a boolean. The report comes from the saved validations
 * if their grid has rows, otherwise from the new validations, otherwise from an empty collection.
 * It holds a title and timestamp, a sample description table, a results table with optional
 * significance markers, and a block of test details for each constituent. The lines are joined
 * with CRLF, and a clipboard failure is logged and reported to the user.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace GarteTix {
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow {

        private void OnDocumentVal(object sender, RoutedEventArgs e) {
            // Clearing first means a failed copy at the end leaves the clipboard empty rather than
            // holding older content.
            System.Windows.Clipboard.Clear();
            ObservableCollection<Validation> values = new ObservableCollection<Validation>();
            // The grids' item counts decide the source, and saved results win over new ones; if
            // both grids are empty the report holds only headings.
            if (myValidationData.Items.Count > 0) values = savedValidations;
            else if (myNewValidationData.Items.Count > 0) values = newValidations;

            List<string> lines = new List<string>(0);
            // These two blanks end up below the title and time, because both are later inserted at
            // index 0: title, time, blank, blank, then the description heading.
            lines.Insert(0, "");
            lines.Insert(0, "");
            // The trailing newline plus the CRLF join leaves a blank line under the heading.
            string line = "Validation sample description:\n";
            lines.Add(line);
            line = "Constituent\t";
            line += "n\t";
            line += "Mean\t";
            line += "Min\t";
            line += "Max\t";
            line += "SD";
            lines.Add(line);
            for (int i = 0; i < values.Count; i++) {
                line = values.ElementAt(i).Name + "\t";
                line += values.ElementAt(i).Ns.ToString() + "\t";
                // Values are rounded to three decimals, so 12.34567 prints as 12.346; the
                // parameterless ToString uses the current culture's decimal separator.
                line += Math.Round(values.ElementAt(i).Mean, 3).ToString() + "\t";
                line += Math.Round(values.ElementAt(i).Min, 3).ToString() + "\t";
                line += Math.Round(values.ElementAt(i).Max, 3).ToString() + "\t";
                line += Math.Round(values.ElementAt(i).SDref, 3).ToString();
                lines.Add(line);
            }
            line = "\nValidation results:\n";
            lines.Add(line);
            line = "Constituent\t";
            line += "RMSEP\t";
            line += "bias\t";
            line += "SEP\t";
            line += "slope\t";
            line += "SE\t";
            line += "RSQ\t";
            line += "RDP\t";
            line += "gH\t";
            line += "nH";
            lines.Add(line);
            for (int i = 0; i < values.Count; i++) {
                line = values.ElementAt(i).Name + "\t";
                line += Math.Round(values.ElementAt(i).RMSEP, 3).ToString() + "\t";
                line += Math.Round(values.ElementAt(i).bias, 3).ToString() + "\t";
                line += Math.Round(values.ElementAt(i).SEP, 3).ToString() + "\t";
                line += Math.Round(values.ElementAt(i).Slope, 3).ToString() + "\t";
                line += Math.Round(values.ElementAt(i).SE, 3).ToString() + "\t";
                line += Math.Round(values.ElementAt(i).R2, 3).ToString() + "\t";
                // RPD is rounded to one decimal, and H and nH are cast to double and rounded to
                // two.
                line += Math.Round(values.ElementAt(i).RPD, 1).ToString() + "\t";
                line += Math.Round((double)values.ElementAt(i).H, 2).ToString() + "\t";
                line += Math.Round((double)values.ElementAt(i).nH, 2).ToString();
                lines.Add(line);
                // A marker row is written only when all four tests exist and at least one is
                // significant, so a null test never reaches the dereferences below.
                if (values[i].t_bias != null && values[i].t_Slope != null && values[i].chi_SEP != null && values[i].chi_SE != null
                    && (values[i].t_bias.Significant || values[i].t_Slope.Significant || values[i].chi_SEP.Significant || values[i].chi_SE.Significant)) {
                    // The two leading tabs skip the name and RMSEP columns, so each marker such as
                    // "* (p 0.012)" lands under bias, SEP, slope and SE in header order.
                    line = "\t";
                    line += "\t";
                    if (values.ElementAt(i).t_bias.Significant) line += "* (p " + values.ElementAt(i).t_bias.PValue.ToString("0.000") + ")\t"; else line += "\t";
                    if (values.ElementAt(i).chi_SEP.Significant) line += "* (p " + values.ElementAt(i).chi_SEP.PValue.ToString("0.000") + ")\t"; else line += "\t";
                    if (values.ElementAt(i).t_Slope.Significant) line += "* (p " + values.ElementAt(i).t_Slope.PValue.ToString("0.000") + ")\t"; else line += "\t";
                    if (values.ElementAt(i).chi_SE.Significant) line += "* (p " + values.ElementAt(i).chi_SE.PValue.ToString("0.000") + ")\t"; else line += "\t";
                    line += "\t";   // R2
                    line += "\t";   // RPD
                    line += "\t";  // H
                    lines.Add(line ?? "");
                }
            }

            // The stamp has a four-digit year, month and day, a dash, then 24-hour time with
            // seconds.
            string print = "Time: " + string.Format("{0:yyyyMMdd-HH:mm:ss}", DateTime.Now);
            lines.Insert(0, print);
            // With no sample set selected the cast gives null and the sample set name is left
            // empty. The model name comes from the first model list whose selection
            // has the expected type; if none matches, the title ends after "with model set ".
            print = "Validation of sample set " + (Valseries.SelectedItem as Serie)?.Name + " with model set ";
            if (Valmodels.SelectedItem is ModelSet) print += (Valmodels.SelectedItem as ModelSet).Name;
            else if (ValPLSmodels.SelectedItem is PLSModel) print += (ValPLSmodels.SelectedItem as PLSModel).Name;
            else if (ValLOCALmodels.SelectedItem is LOCALModel) print += (ValLOCALmodels.SelectedItem as LOCALModel).Group;
            else if (ValSVMmodels.SelectedItem is SVMModel) print += (ValSVMmodels.SelectedItem as SVMModel).Group;
            else if (ValMLRmodels.SelectedItem is MLRModel) print += (ValMLRmodels.SelectedItem as MLRModel).Group;
            lines.Insert(0, print);
            // With the CRLF join, the two leading newlines put blank lines before this heading.
            lines.Add("\n\nStatistical tests");
            // Every constituent gets at least its name line, added after the if; when a test is
            // significant, the name is added first and the last detail row takes its place at the
            // end of the loop.
            for (int i = 0; i < values.Count; i++) {
                line = "\n" + values.ElementAt(i).Name + "\t";
                if (values[i].t_bias != null && values[i].t_Slope != null && values[i].chi_SEP != null && values[i].chi_SE != null
                    && (values[i].t_bias.Significant || values[i].t_Slope.Significant || values[i].chi_SEP.Significant || values[i].chi_SE.Significant)) {
                    lines.Add(line);
                    // Each detail row uses the same column layout as the results table: label, an
                    // empty RMSEP cell, then bias, SEP, slope and SE.
                    line = "Significant:\t";
                    line += "\t";
                    line += values.ElementAt(i).t_bias.Significant.ToString() + "\t";
                    line += values.ElementAt(i).chi_SEP.Significant.ToString() + "\t";
                    line += values.ElementAt(i).t_Slope.Significant.ToString() + "\t";
                    line += values.ElementAt(i).chi_SE.Significant.ToString() + "\t";
                    line += "\t";
                    line += "\t";
                    line += "\t";
                    lines.Add(line ?? "");
                    // Size is printed as the significance level of each test.
                    line = "sig. level:\t";
                    line += "\t";
                    line += values.ElementAt(i).t_bias.Size.ToString() + "\t";
                    line += values.ElementAt(i).chi_SEP.Size.ToString() + "\t";
                    line += values.ElementAt(i).t_Slope.Size.ToString() + "\t";
                    line += values.ElementAt(i).chi_SE.Size.ToString() + "\t";
                    line += "\t";
                    line += "\t";
                    line += "\t";
                    lines.Add(line ?? "");
                    line = "p value:\t";
                    line += "\t";
                    line += values.ElementAt(i).t_bias.PValue.ToString("0.000") + "\t";
                    line += values.ElementAt(i).chi_SEP.PValue.ToString("0.000") + "\t";
                    line += values.ElementAt(i).t_Slope.PValue.ToString("0.000") + "\t";
                    line += values.ElementAt(i).chi_SE.PValue.ToString("0.000") + "\t";
                    line += "\t";
                    line += "\t";
                    line += "\t";
                    lines.Add(line ?? "");
                    line = "statistic:\t";
                    line += "\t";
                    line += values.ElementAt(i).t_bias.Statistic.ToString("0.000") + "\t";
                    line += values.ElementAt(i).chi_SEP.Statistic.ToString("0.000") + "\t";
                    line += values.ElementAt(i).t_Slope.Statistic.ToString("0.000") + "\t";
                    line += values.ElementAt(i).chi_SE.Statistic.ToString("0.000") + "\t";
                    line += "\t";
                    line += "\t";
                    line += "\t";
                    lines.Add(line ?? "");
                    // Only the two t tests (bias and slope) give a critical value, so the SEP and
                    // SE cells stay empty.
                    line = "critical  value:\t";
                    line += "\t";
                    line += values.ElementAt(i).t_bias.CriticalValue.ToString("0.000") + "\t";
                    line += "\t";
                    line += values.ElementAt(i).t_Slope.CriticalValue.ToString("0.000") + "\t";
                    line += "\t";
                    line += "\t";
                    line += "\t";
                    line += "\t";
                    lines.Add(line ?? "");
                    // Only the chi tests (SEP and SE) give degrees of freedom, so the bias and
                    // slope cells are left empty.
                    line = "df:\t";
                    line += "\t";
                    line += "\t";
                    line += values.ElementAt(i).chi_SEP.DegreesOfFreedom.ToString() + "\t";
                    line += "\t";
                    line += values.ElementAt(i).chi_SE.DegreesOfFreedom.ToString() + "\t";
                    line += "\t";
                    line += "\t";
                    line += "\t";
                    lines.Add(line ?? "");
                    line = "Test tail:\t";
                    line += "\t";
                    line += values.ElementAt(i).t_bias.Tail.ToString() + "\t";
                    line += values.ElementAt(i).chi_SEP.Tail.ToString() + "\t";
                    line += values.ElementAt(i).t_Slope.Tail.ToString() + "\t";
                    line += values.ElementAt(i).chi_SE.Tail.ToString() + "\t";
                    line += "\t";
                    line += "\t";
                    line += "\t";
                    // This row is not added here; it is added by the shared lines.Add after the if
                    // block.
                    line = line ?? "";
                }
                lines.Add(line);
            }
            try {
                // CRLF joins the lines so the text pastes as separate rows into spreadsheets and
                // editors.
                System.Windows.Clipboard.SetDataObject(string.Join("\r\n", lines.ToArray()));
                OnInformation("Data saved to clipboard.");
            }
            catch (Exception ex) {
                // The full message and stack trace go to the log, while the user sees only a short
                // notice.
                string error_Message = ex.Message + "\n\n" + ex.StackTrace.ToString();
                WriteErrorLog(error_Message);
                OnError("Saving data to clipboard failed.");
            }
        }

        private void OnDocumentValTeX(object sender, RoutedEventArgs e) {
            // Both export handlers share one overload; this one passes true and the RTF handler
            // passes false.
            OnDocumentValTeX(true);
        }

        private void OnDocumentValRTF(object sender, RoutedEventArgs e) {
            OnDocumentValTeX(false);
        }
    }
}

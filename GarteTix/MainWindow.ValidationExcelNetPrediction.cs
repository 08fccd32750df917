/*
 * Exports validation results to Excel workbooks with ClosedXML and opens the view that predicts
 * across sample sets. Both export handlers read savedValidations if it has entries, otherwise
 * newValidations, and do nothing when both are empty. OnPredictionSaveToXLS asks for a file name,
 * writes one summary sheet and then one detail sheet per validation. OnPredictionExcel writes
 * score sheets for PLS validations to a timestamped file without asking, reading from nmdl by the
 * same index as the validation. Both exporters store the target path in XLSXfilename, save through
 * SaveWorkbook behind a wait box and then open the file.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using System.Speech.Synthesis;
using ClosedXML;
using ClosedXML.Excel;
using System.Diagnostics;
using MahApps.Metro.Controls;

namespace GarteTix
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : MetroWindow
  {
        private void OnPredictionSaveToXLS(object sender, EventArgs e)
        {
            // The new collection is only a placeholder; it is replaced by savedValidations or
            // newValidations, and saved results win when both have entries.
            ObservableCollection<Validation> validations = new ObservableCollection<Validation>();
            if (savedValidations.Count > 0) validations = savedValidations;
            else if (newValidations.Count > 0) validations = newValidations;
            else return;

            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.Filter = "Excel Spreadsheet|*.xlsx";
            // The proposed name joins a yyyyMMdd-HHmmss timestamp and the Group of the first
            // validation, e.g. Group "Wheat" gives "Validation-<timestamp>-Wheat.xlsx" in
            // pathname.
            dialog.FileName = pathname + @"\Validation-" + string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now) 
                + "-" + validations.ElementAt(0).Group + ".xlsx";
            dialog.InitialDirectory = pathname;
            dialog.CheckFileExists = false;
            if (dialog.ShowDialog() == true)
            {
                System.IO.FileInfo f = new System.IO.FileInfo(dialog.FileName);
                // Any existing file at the chosen path is deleted before a fresh workbook is
                // built, so the export never merges with an older file.
                if (f.Exists) f.Delete();
                var wb = new XLWorkbook();
                var ws = wb.Worksheets.Add("Validation");
                // Row 1 holds the sixteen bold column headers; data rows start at row 2.
                ws.Cell(1, 1).Value = "Constiutent";
                ws.Cell(1, 1).Style.Font.Bold = true;
                ws.Cell(1, 2).Value = "n";
                ws.Cell(1, 2).Style.Font.Bold = true;
                ws.Cell(1, 3).Value = "Mean";
                ws.Cell(1, 3).Style.Font.Bold = true;
                ws.Cell(1, 4).Value = "Min";
                ws.Cell(1, 4).Style.Font.Bold = true;
                ws.Cell(1, 5).Value = "Max";
                ws.Cell(1, 5).Style.Font.Bold = true;
                ws.Cell(1, 6).Value = "SD ref";
                ws.Cell(1, 6).Style.Font.Bold = true;
                ws.Cell(1, 7).Value = "RMSEP";
                ws.Cell(1, 7).Style.Font.Bold = true;
                ws.Cell(1, 8).Value = "bias";
                ws.Cell(1, 8).Style.Font.Bold = true;
                ws.Cell(1, 9).Value = "SEP";
                ws.Cell(1, 9).Style.Font.Bold = true;
                ws.Cell(1, 10).Value = "slope";
                ws.Cell(1, 10).Style.Font.Bold = true;
                ws.Cell(1, 11).Value = "SE";
                ws.Cell(1, 11).Style.Font.Bold = true;
                ws.Cell(1, 12).Value = "R2";
                ws.Cell(1, 12).Style.Font.Bold = true;
                ws.Cell(1, 13).Value = "RPD";
                ws.Cell(1, 13).Style.Font.Bold = true;
                ws.Cell(1, 14).Value = "ave. gH";
                ws.Cell(1, 14).Style.Font.Bold = true;
                ws.Cell(1, 15).Value = "ave nH";
                ws.Cell(1, 15).Style.Font.Bold = true;
                ws.Cell(1, 16).Value = "Cal type";
                ws.Cell(1, 16).Style.Font.Bold = true;
                // j is used only by the per-validation detail loop further down.
                int i, j;
                // offs counts the extra rows inserted for significance markers, so validation i is
                // written to row i + 2 + offs.
                int offs = 0;
                
                // Worked layout: if validation 0 has a significant test, its row is 2, its markers
                // go to row 3 and offs becomes 1, so validation 1 lands on row 4.
                for (i = 0; i < validations.Count; i++)
                {
                    ws.Cell(i + 2 + offs, 1).Value = validations.ElementAt(i).Name;
                    ws.Cell(i + 2 + offs, 2).Value = validations.ElementAt(i).Ns;
                    ws.Cell(i + 2 + offs, 2).Style.NumberFormat.Format = "0";
                    ws.Cell(i + 2 + offs, 3).Value = Math.Round(validations.ElementAt(i).Mean, 3);
                    ws.Cell(i + 2 + offs, 3).Style.NumberFormat.Format = "0.000";
                    ws.Cell(i + 2 + offs, 4).Value = Math.Round(validations.ElementAt(i).Min, 3);
                    ws.Cell(i + 2 + offs, 4).Style.NumberFormat.Format = "0.000";
                    ws.Cell(i + 2 + offs, 5).Value = Math.Round(validations.ElementAt(i).Max, 3);
                    ws.Cell(i + 2 + offs, 5).Style.NumberFormat.Format = "0.000";
                    ws.Cell(i + 2 + offs, 6).Value = Math.Round(validations.ElementAt(i).SDref, 3);
                    ws.Cell(i + 2 + offs, 6).Style.NumberFormat.Format = "0.000";
                    ws.Cell(i + 2 + offs, 7).Value = Math.Round(validations.ElementAt(i).RMSEP, 3);
                    ws.Cell(i + 2 + offs, 7).Style.NumberFormat.Format = "0.000";
                    ws.Cell(i + 2 + offs, 8).Value = Math.Round(validations.ElementAt(i).bias, 3);
                    ws.Cell(i + 2 + offs, 8).Style.NumberFormat.Format = "0.000";
                    ws.Cell(i + 2 + offs, 9).Value = Math.Round(validations.ElementAt(i).SEP, 3);
                    ws.Cell(i + 2 + offs, 9).Style.NumberFormat.Format = "0.000";
                    ws.Cell(i + 2 + offs, 10).Value = Math.Round(validations.ElementAt(i).Slope, 3);
                    ws.Cell(i + 2 + offs, 10).Style.NumberFormat.Format = "0.000";
                    ws.Cell(i + 2 + offs, 11).Value = Math.Round(validations.ElementAt(i).SE, 3);
                    ws.Cell(i + 2 + offs, 11).Style.NumberFormat.Format = "0.000";
                    ws.Cell(i + 2 + offs, 12).Value = Math.Round(validations.ElementAt(i).R2, 3);
                    ws.Cell(i + 2 + offs, 12).Style.NumberFormat.Format = "0.000";
                    // RPD is computed here as SDref divided by SEP and rounded to one decimal,
                    // e.g. SDref 1.2 and SEP 0.4 give 3.0.
                    ws.Cell(i + 2 + offs, 13).Value = Math.Round(validations.ElementAt(i).SDref / validations.ElementAt(i).SEP,1);
                    ws.Cell(i + 2 + offs, 13).Style.NumberFormat.Format = "0.0";
                    ws.Cell(i + 2 + offs, 14).Value = Math.Round(validations.ElementAt(i).H,2);
                    ws.Cell(i + 2 + offs, 14).Style.NumberFormat.Format = "0.00";
                    ws.Cell(i + 2 + offs, 15).Value = Math.Round(validations.ElementAt(i).nH, 2);
                    ws.Cell(i + 2 + offs, 15).Style.NumberFormat.Format = "0.00";
                    // The Cal type cell stays empty when the validation has no Model.
                    if (validations.ElementAt(i).Model != null) ws.Cell(i + 2 + offs, 16).Value = validations.ElementAt(i).Model.Type;
                    // Markers are written only when all four test objects exist and at least one
                    // of them is significant; only then is a row inserted and offs raised.
                    if (validations[i].t_bias != null && validations[i].t_Slope != null && validations[i].chi_SEP != null && validations[i].chi_SE != null
                            && (validations[i].t_bias.Significant || validations[i].t_Slope.Significant || validations[i].chi_SEP.Significant || validations[i].chi_SE.Significant))
                    {
                        // Each marker goes one row below the validation, under the column of its
                        // statistic (bias, SEP, slope, SE), as text like "* (p 0.012)".
                        if (validations.ElementAt(i).t_bias.Significant) ws.Cell(i + 2 + offs+1, 8).Value = "* (p " + validations.ElementAt(i).t_bias.PValue.ToString("0.000")+")";
                        if (validations.ElementAt(i).chi_SEP.Significant) ws.Cell(i + 2 + offs + 1, 9).Value = "* (p " + validations.ElementAt(i).chi_SEP.PValue.ToString("0.000") + ")";
                        if (validations.ElementAt(i).t_Slope.Significant) ws.Cell(i + 2 + offs + 1, 10).Value = "* (p " + validations.ElementAt(i).t_Slope.PValue.ToString("0.000") + ")";
                        if (validations.ElementAt(i).chi_SE.Significant) ws.Cell(i + 2 + offs + 1, 11).Value = "* (p " + validations.ElementAt(i).chi_SE.PValue.ToString("0.000") + ")";
                        offs++;
                    }
                }
                // The footer goes after the last used row with one blank row between. With 3
                // validations and offs 1 the data ends at row 5, so this note is on row 7 and the
                // date on row 9.
                ws.Cell(validations.Count + 3 + offs, 1).Value = "Significance level for t and Chi² test: " + sig_level.ToString();
                ws.Cell(validations.Count + 5 + offs, 1).Value = "Date: " + string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now);

                // Detail sheets follow the summary sheet, one per validation and in the same
                // order.
                for (int n = 0; n < validations.Count; n++)
                {
                    // The "(n)" prefix keeps sheet names distinct even when two validations share
                    // a Name.
                    ws = wb.Worksheets.Add("(" + (n+1).ToString()+") "+ validations.ElementAt(n).Name);
                    ws.Cell(1, 1).Value = "Detailed validation results for " + validations.ElementAt(n).Name;
                    // Row 1 holds the title and row 4 the headers; per-sample rows start at row 5.
                    ws.Cell(4, 1).Value = "Pos";
                    ws.Cell(4, 1).Style.Font.Bold = true;
                    ws.Cell(4, 2).Value = "Sample";
                    ws.Cell(4, 2).Style.Font.Bold = true;
                    ws.Cell(4, 3).Value = "Ref";
                    ws.Cell(4, 3).Style.Font.Bold = true;
                    ws.Cell(4, 4).Value = "NIRS";
                    ws.Cell(4, 4).Style.Font.Bold = true;
                    ws.Cell(4, 5).Value = "diff";
                    ws.Cell(4, 5).Style.Font.Bold = true;
                    // The gH and nH headers appear only when a Model exists and its type is not
                    // MLR, the same test used for the values below.
                    if (validations.ElementAt(n).Model == null || validations.ElementAt(n).Model.Type == "MLR") { } else { 
                        ws.Cell(4, 6).Value = "gH";
                        ws.Cell(4, 6).Style.Font.Bold = true;
                        ws.Cell(4, 7).Value = "nH";
                        ws.Cell(4, 7).Style.Font.Bold = true; 
                    }
                    // The Neighbor header is added only for PLS models, while column 8 below is
                    // filled for every non-null Neighbor entry.
                    if (validations.ElementAt(n).Model != null && validations.ElementAt(n).Model.Type == "PLS")
                    {
                        ws.Cell(4, 8).Value = "Neighbor";
                        ws.Cell(4, 8).Style.Font.Bold = true;
                    }
                    // All sets the number of sample rows; Names, Lab, Pre and Neighbor are indexed
                    // by j up to All.
                    for (j = 0; j < validations.ElementAt(n).All; j++)
                    {
                        ws.Cell(j + 5, 1).Value = j + 1;
                        ws.Cell(j + 5, 2).Value = validations.ElementAt(n).Names[j];
                        // Values are rounded to defaults[0].DecimalsResults, while the cell format
                        // always shows three decimals.
                        ws.Cell(j + 5, 3).Value = Math.Round(validations.ElementAt(n).Lab[j], defaults[0].DecimalsResults);
                        ws.Cell(j + 5, 3).Style.NumberFormat.Format = "0.000";
                        ws.Cell(j + 5, 4).Value = Math.Round(validations.ElementAt(n).Pre[j], defaults[0].DecimalsResults);
                        ws.Cell(j + 5, 4).Style.NumberFormat.Format = "0.000";
                        // The difference is NIRS minus reference, e.g. Lab 12.5 and Pre 12.8 give
                        // 0.3; a reference of zero or below writes 0 instead.
                        if (validations.ElementAt(n).Lab[j] > 0) ws.Cell(j + 5, 5).Value = Math.Round(validations.ElementAt(n).Pre[j] - validations.ElementAt(n).Lab[j], defaults[0].DecimalsResults);
                        else ws.Cell(j + 5, 5).Value = 0d;
                        ws.Cell(j + 5, 5).Style.NumberFormat.Format = "0.000";
                        if (validations.ElementAt(n).Model != null && validations.ElementAt(n).Model.Type != "MLR") {
                            // Outlier values use defaults[0].DecimalsOutlier for rounding and show
                            // two decimals.
                            ws.Cell(j + 5, 6).Value = Math.Round(validations.ElementAt(n).lH[j], defaults[0].DecimalsOutlier);
                            ws.Cell(j + 5, 6).Style.NumberFormat.Format = "0.00";
                            ws.Cell(j + 5, 7).Value = Math.Round(validations.ElementAt(n).lnH[j], defaults[0].DecimalsOutlier);
                            ws.Cell(j + 5, 7).Style.NumberFormat.Format = "0.00";
                        }
                        if (validations.ElementAt(n).Neighbor[j] != null)
                        {
                            ws.Cell(j + 5, 8).Value = validations.ElementAt(n).Neighbor[j];
                        }
                    }
                }
                // XLSXfilename is a shared field that OnPredictionExcel also overwrites, so it
                // holds the path of the most recent export.
                XLSXfilename = (dialog.FileName);
                HourGlassMessageBox saveinfo = new HourGlassMessageBox("Saving file: " + XLSXfilename, "Please wait");
                // When SaveWorkbook reports failure the method returns at once, so the file is not
                // opened and Close is not called here.
                if (!SaveWorkbook(wb, XLSXfilename, saveinfo)) return;
                saveinfo.Close();
                // Process.Start with a file path opens the saved workbook in the application
                // associated with .xlsx.
                Process.Start(XLSXfilename);
            }
          
        }

        private void OnPredictionExcel(object sender, RoutedEventArgs e)
        {
            // Same source choice as OnPredictionSaveToXLS: saved results first, then new ones,
            // else nothing to export.
            ObservableCollection<Validation> validations = new ObservableCollection<Validation>();
            if (savedValidations.Count > 0) validations = savedValidations;
            else if (newValidations.Count > 0) validations = newValidations;
            else return;

            // All score data comes from nmdl, so without it no workbook is built.
            if (nmdl == null) return;

            DateTime aktuell = DateTime.Now;
            // No dialog is shown; the file goes to pathname with a timestamp to the second, ending
            // in "-.xlsx".
            XLSXfilename = pathname + @"\Validation-Scores-" + string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now) + "-.xlsx";
            System.IO.FileInfo f = new System.IO.FileInfo(XLSXfilename);
            XLWorkbook wb = new XLWorkbook();
            for (int n = 0; n < validations.Count; n++)
            {   
                // Only validations with a PLS model get sheets. The index n is still used on the
                // nmdl arrays, so nmdl must be ordered like the validations.
                if (validations[n].Model == null || validations[n].Model.Type != "PLS") continue;
                    // The trailing "n+1" keeps sheet names distinct for validations with equal
                    // names.
                    var ws = wb.Worksheets.Add("Scores "+ validations[n].Name + " "+(n+1).ToString());
                    ws.Cell(1, 2).Value = "Sample/factor";
                    // Row 1 numbers the factors 1 to nmdl.fact[n] from column 3; these numbers are
                    // also used by the formulas on the expert sheet.
                    for (int k = 0; k < nmdl.fact[n]; k++)
                    {
                        ws.Cell(1, 3 + k).Value = k + 1;
                    }
                    for (int i = 0; i < validations[n].Ns;i++)
                    {
                        ws.Cell(i + 2, 1).Value = i + 1;
                        ws.Cell(i + 2, 2).Value = validations[n].Names[i];
                        for (int k = 0; k < nmdl.fact[n]; k++)
                        {
                            // l_scores is indexed as sample, then validation, then factor.
                            ws.Cell(i + 2, 3 + k).Value = nmdl.l_scores[i][n][k];
                        } 
                    }
                    for (int k = 0; k < nmdl.fact[n]; k++)
                    {
                        // The nmdl.r values per factor go two blank rows below the samples, e.g.
                        // Ns 10 puts samples on rows 2 to 11 and these on row 14.
                        ws.Cell(validations[n].Ns + 4, 3 + k).Value = nmdl.r[n][k];
                    }
                    // The global H and prediction sheets are added only in EXPERT mode.
                    if (EXPERT)
                    {
                        ws = wb.Worksheets.Add("global Hs "+ validations[n].Name + " " + (n + 1).ToString());
                        ws.Cell(1, 2).Value = "Samples/factor";
                        for (int k = 0; k < nmdl.fact[n]; k++)
                        {
                            ws.Cell(1, 3 + k).Value = k + 1;
                        }
                        for (int i = 0; i < validations[n].Ns; i++)
                        {
                            ws.Cell(i + 2, 1).Value = i + 1;
                            ws.Cell(i + 2, 2).Value = validations[n].Names[i];
                            for (int k = 0; k < nmdl.fact[n]; k++)
                            {
                                // l_H uses the same sample, validation, factor indexing as
                                // l_scores.
                                ws.Cell(i + 2, 3 + k).Value = nmdl.l_H[i][n][k];
                            }
                        }
                    
                        // The constant in column 3 of row Ns+7 is the base raised to a power in
                        // the formulas of row Ns+10, which starts at 1.0.
                        ws.Cell(validations[n].Ns + 7, 3).Value = 0.9;
                        ws.Cell(validations[n].Ns + 10, 3).Value = 1.0;
                        for (int u = 1; u < nmdl.fact[n]; u++)
                        {
                            // Each cell adds the cell to its left to the base raised to the factor
                            // number in row 1 of the column before. So column 4 is 1.0 + 0.9^1 =
                            // 1.9 and column 5 is 1.9 + 0.9^2 = 2.71.
                            ws.Cell(validations[n].Ns + 10, 3 + u).FormulaR1C1 = "=R" + (validations[n].Ns + 10).ToString() + "C[-1]+R" + (validations[n].Ns + 7).ToString() + "C3^R1C" + (u + 2).ToString();
                        }
                        // A second block of sample rows starts at row Ns+12; from column 4 onward
                        // its cells get the formula "=0", and column 3 stays empty.
                        for (int i = 0; i < validations[n].Ns; i++)
                        {
                            ws.Cell(validations[n].Ns + i + 12, 1).Value = i + 1;
                            ws.Cell(validations[n].Ns + i + 12, 2).Value = validations[n].Names[i];
                            for (int k = 1; k < nmdl.fact[n]; k++)
                            {
                                ws.Cell(validations[n].Ns + i + 12, 3 + k).FormulaR1C1 = "=0";
                            }
                        }
                        // The sheet name is spelled as given; this sheet lists l_erg per sample
                        // and factor.
                        ws = wb.Worksheets.Add("Predicitons "+ validations[n].Name + " " + (n + 1).ToString());
                        ws.Cell(1, 2).Value = "Samples/factor";
                        for (int k = 0; k < nmdl.fact[n]; k++)
                        {
                            ws.Cell(1, 3 + k).Value = k + 1;
                        }
                        // The Ref column is placed from nmdl.factor[n], two columns past 3 +
                        // factor[n], e.g. factor 5 puts it in column 10.
                        ws.Cell(1, 3 + nmdl.factor[n] + 2).Value = "Ref.";
                        for (int i = 0; i < validations[n].Ns; i++)
                        {
                            ws.Cell(i + 2, 1).Value = i + 1;
                            ws.Cell(i + 2, 2).Value = validations[n].Names[i];
                            for (int k = 0; k < nmdl.fact[n]; k++)
                            {
                                ws.Cell(i + 2, 3 + k).Value = nmdl.l_erg[i][n][k];
                            }
                        // The reference value of each sample goes on the same row as its
                        // predictions.
                        ws.Cell(i + 2, 3 + nmdl.factor[n] + 2).Value = validations[n].Lab[i];
                        }
                    }
            }
            HourGlassMessageBox saveinfo = new HourGlassMessageBox("Saving file: " + XLSXfilename, "Please wait");
            // On a failed save the method returns before Close and Process.Start, as in
            // OnPredictionSaveToXLS.
            if (!SaveWorkbook(wb, XLSXfilename, saveinfo)) return;
            saveinfo.Close();
            Process.Start(XLSXfilename);
     
        }

        private void OnNetPredictionOpen(object sender, RoutedEventArgs e)
        {
            // Predicting across sets needs at least two series; with fewer, only an information
            // message is shown.
            if (project.series.Count < 2)
            {
                OnInformation("This feature requires at least two sample sets in the project.");
            }
            else OnNetPredictionOpen();
        }

        private void OnNetPredictionOpen()
        {
            // The screen is cleared before the validation input controls are made visible.
            ClearScreen();
            // Both handlers are removed before OnNetPreListSelect is added, so the button has
            // exactly one net handler whichever mode was active before. Removing a handler that is
            // not attached does nothing, and repeated opens do not stack subscriptions.
            myPreListBtn.Click -= new RoutedEventHandler(OnPreListSelect);
            myPreListBtn.Click -= new RoutedEventHandler(OnNetPreListSelect);
            myPreListBtn.Click += new RoutedEventHandler(OnNetPreListSelect);
            ValidationsSP1.Visibility = Visibility.Collapsed;
            // Setting the column width to zero hides the third validation column without removing
            // it from the grid.
            vc3.Width = new GridLength(0);
            myTC_ValidationLeft.Visibility = Visibility.Visible;
            myValidationInput.Visibility = Visibility.Visible;
            Valseries.Visibility = Visibility.Visible;
            Valseries.SelectionMode = DataGridSelectionMode.Extended;
            myPreListBtn.Visibility = Visibility.Visible;
            // Finish, options and document stay disabled when the view opens.
            myValFinish.IsEnabled = false;
            myValOptions.IsEnabled = false;
            myValDocument.IsEnabled = (false);
            Valseries.AutoGenerateColumns = false;
            Valseries.ItemsSource = project.series;
            // The fourth series column is hidden in this view.
            Valseries.Columns[3].Visibility = Visibility.Collapsed;
            // MaxHeight follows the window height at the moment of opening, not later resizes.
            Valseries.MaxHeight = this.Height - 100;
            // Each model grid is bound only once, while it is visible and has no ItemsSource yet.
            // handleSelection is lowered only around UnselectAll so the clearing is done with the
            // flag false.
            if (this.Valmodels.Visibility == Visibility.Visible && this.Valmodels.ItemsSource == null)
            {
                this.Valmodels.AutoGenerateColumns = false;
                this.Valmodels.ItemsSource = project.modelsets;
                handleSelection = false;
                this.Valmodels.UnselectAll();
                handleSelection = true;
            }
            if (this.ValPLSmodels.Visibility == Visibility.Visible && this.ValPLSmodels.ItemsSource == null)
            {
                this.ValPLSmodels.AutoGenerateColumns = false;
                this.ValPLSmodels.ItemsSource = project.plsmodels;
                handleSelection = false;
                this.ValPLSmodels.UnselectAll();
                handleSelection = true;
            }
            if (this.ValLOCALmodels.Visibility == Visibility.Visible && this.ValLOCALmodels.ItemsSource == null)
            {
                this.ValLOCALmodels.AutoGenerateColumns = false;
                this.ValLOCALmodels.ItemsSource = project.localmodels;
                handleSelection = false;
                this.ValLOCALmodels.UnselectAll();
                handleSelection = true;
            }
            if (this.ValSVMmodels.Visibility == Visibility.Visible && this.ValSVMmodels.ItemsSource == null)
            {
                this.ValSVMmodels.AutoGenerateColumns = false;
                this.ValSVMmodels.ItemsSource = project.svmmodels;
                handleSelection = false;
                this.ValSVMmodels.UnselectAll();
                handleSelection = true;
            }
            if (this.ValPCAmodels.Visibility == Visibility.Visible && this.ValPCAmodels.ItemsSource == null)
            {
                this.ValPCAmodels.AutoGenerateColumns = false;
                this.ValPCAmodels.ItemsSource = project.pcamodels;
                handleSelection = false;
                this.ValPCAmodels.UnselectAll();
                handleSelection = true;
            }
            if (this.ValMLRmodels.Visibility == Visibility.Visible && this.ValMLRmodels.ItemsSource == null)
            {
                this.ValMLRmodels.AutoGenerateColumns = false;
                this.ValMLRmodels.ItemsSource = project.mlrmodels;
                handleSelection = false;
                this.ValMLRmodels.UnselectAll();
                handleSelection = true;
            }
            // The active series is preselected by matching both Name and Group. The loop does not
            // stop at a match, so the last matching row wins.
            if (aktiveserie != null)
            {
                for (int i = 0; i < Valseries.Items.Count; i++)
                {
                    if (aktiveserie.Name == (Valseries.Items[i] as Serie).Name && aktiveserie.Group == (Valseries.Items[i] as Serie).Group)
                    {
                        Valseries.SelectedIndex = i;
                    }
                }
            }
            // IsChecked is nullable, so an indeterminate checkbox counts as false for these flags.
            if (UseAll.IsChecked == true) flag_all = true; else flag_all = false;
            if (ApplyFilter1.IsChecked == true) flag_filter_series = true; else flag_filter_series = false;
            if (ApplySTD1.IsChecked == true) std_on_the_fly = true; else std_on_the_fly = false;
        }


        /// <summary>
        /// The event handler forwards to the parameterless overload, so the same refresh can also
        /// be called directly without event arguments.
        /// </summary>
        private void OnPlotSelChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            OnPlotSelChanged();
        }



    }// end class

} // end namespace

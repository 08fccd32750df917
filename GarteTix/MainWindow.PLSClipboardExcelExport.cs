/*
 * Exports PLS calibration results from the main window, either as tab-separated text on the
 * clipboard or as .xlsx workbooks built with ClosedXML, and adjusts dependent PLS option controls
 * when a combo box changes. The sample list and model exports pick their source from whichever
 * view is visible: the new-model grid first, then the PLS tab. The scores, weights and loadings
 * clipboard handlers always read the model selected in myNewPLSModelData. Workbooks are named from
 * pathname, a prefix and the current time, saved through SaveWorkbook behind a wait box, then
 * opened.
 */
using Accord.Math;
using ClosedXML.Excel;
using System;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime;
using System.Windows;
using System.Xml.Serialization;

namespace GarteTix
{
    public partial class MainWindow
    {


        /// <summary>
        /// Copies the sample table of the visible PLS view to the clipboard as tab-separated text:
        /// one header line, then one line per sample, each ended by "\n".
        /// </summary>
        private void OnPLSSampleList(object sender, RoutedEventArgs e)
        {
            // Clearing first means that when no PLS view is visible and the method returns early,
            // the clipboard ends up empty rather than holding an older copy.
            Clipboard.SetDataObject("");
            string datapoints = "";
            ObservableCollection<PCASample> prn = new ObservableCollection<PCASample>();
            // The new-model grid is checked first, so if it and the PLS tab are both visible, the
            // new model list is the one copied.
            if (myNewPLSModelGrid.Visibility == Visibility.Visible)
            {
                prn = myNewPLSModelList.ItemsSource as ObservableCollection<PCASample>;
            }
            else if (TabControl_PLSs.Visibility == Visibility.Visible)
            {
                prn = myPLSSampleList.ItemsSource as ObservableCollection<PCASample>;
            }
            else return;

            // There are 13 column headers, and each row below writes the same 13 fields in this
            // order, so adding a column means changing both places.
            datapoints += "Pos" + "\t" + "selected" + "\t" + "Name" + "\t" + "lab" + "\t" + "pre" + "\t" + "diff" + "\t" + "t" + "\t" + "gH" + "\t" + "nH" +
                "\t" + "neighbor" + "\t" + "T2" + "\t" + "L" + "\t" + "X residual" + "\n";
            for (int i = 0; i < prn.Count; i++)
            {
                // This uses origPosition, whereas the Excel export writes Position in its first
                // column.
                datapoints += prn[i].origPosition.ToString();
                datapoints += "\t" + prn[i].Select.ToString();
                datapoints += "\t" + prn[i].Name;
                datapoints += "\t" + prn[i].Lab.ToString();
                datapoints += "\t" + prn[i].Pre.ToString();
                datapoints += "\t" + prn[i].Diff.ToString();
                datapoints += "\t" + prn[i].t.ToString();
                datapoints += "\t" + prn[i].Hvalue.ToString();
                datapoints += "\t" + prn[i].nHvalue.ToString();
                datapoints += "\t" + prn[i].nName;
                datapoints += "\t" + prn[i].T2.ToString();
                datapoints += "\t" + prn[i].L.ToString();
                datapoints += "\t" + prn[i].Ex.ToString();
                datapoints += "\n";
            }
            Clipboard.SetDataObject(datapoints);
            OnInformation("Data saved to clipboard");
        }

        /// <summary>
        /// Writes the same 13-column sample table to a new workbook sheet named "Sample list",
        /// saves it and opens it.
        /// </summary>
        private void OnPLSSampleListExcel(object sender, RoutedEventArgs e)
        {
            DateTime now;
            now = DateTime.Now;
            // The name is pathname, a backslash, "PLS_Model__", the local time as yyyyMMdd-HHmmss,
            // and ".xlsx". XLSXfilename is a field that OnPLSExcel also overwrites.
            XLSXfilename = pathname + "\\" + "PLS_Model__" + string.Format("{0:yyyyMMdd-HHmmss}", now) + ".xlsx";
            FileInfo existingFile = new FileInfo(XLSXfilename);
            ClosedXML.Excel.XLWorkbook workbook1 = new XLWorkbook();
            IXLWorksheet worksheet1 = workbook1.Worksheets.Add("Sample list");
            // Headers fill row 1 and data starts at row 3 (i + 3), so row 2 stays blank.
            worksheet1.Cell(1, 1).Value = "Position";
            worksheet1.Cell(1, 2).Value = "Select";
            worksheet1.Cell(1, 3).Value = "Name";
            worksheet1.Cell(1, 4).Value = "Lab";
            worksheet1.Cell(1, 5).Value = "Pre";
            worksheet1.Cell(1, 6).Value = "Diff";
            worksheet1.Cell(1, 7).Value = "t";
            worksheet1.Cell(1, 8).Value = "gH";
            worksheet1.Cell(1, 9).Value = "nH";
            worksheet1.Cell(1, 10).Value = "Neighbor";
            worksheet1.Cell(1, 11).Value = "T2";
            worksheet1.Cell(1, 12).Value = "L";
            worksheet1.Cell(1, 13).Value = "X residual";
            // The workbook is built before the source is chosen, so if neither view is visible the
            // method returns and nothing is saved.
            ObservableCollection<PCASample> prn = new ObservableCollection<PCASample>();
            if (myNewPLSModelGrid.Visibility == Visibility.Visible)
            {
                prn = myNewPLSModelList.ItemsSource as ObservableCollection<PCASample>;
            }
            else if (TabControl_PLSs.Visibility == Visibility.Visible)
            {
                prn = myPLSSampleList.ItemsSource as ObservableCollection<PCASample>;
            }
            else return;

            for (int i = 0; i < prn.Count; i++)
            {
                worksheet1.Cell(i + 3, 1).Value = prn[i].Position;
                worksheet1.Cell(i + 3, 2).Value = prn[i].Select;
                worksheet1.Cell(i + 3, 3).Value = prn[i].Name;
                worksheet1.Cell(i + 3, 4).Value = prn[i].Lab;
                worksheet1.Cell(i + 3, 5).Value = prn[i].Pre;
                worksheet1.Cell(i + 3, 6).Value = prn[i].Diff;
                worksheet1.Cell(i + 3, 7).Value = prn[i].t;
                worksheet1.Cell(i + 3, 8).Value = prn[i].Hvalue;
                worksheet1.Cell(i + 3, 9).Value = prn[i].nHvalue;
                worksheet1.Cell(i + 3, 10).Value = prn[i].nName;
                worksheet1.Cell(i + 3, 11).Value = prn[i].T2;
                worksheet1.Cell(i + 3, 12).Value = prn[i].L;
                worksheet1.Cell(i + 3, 13).Value = prn[i].Ex;

            }
            // A wait box is shown while saving. If SaveWorkbook reports failure, the method
            // returns at once without opening the file.
            HourGlassMessageBox Wait = new HourGlassMessageBox("Saving file: " + XLSXfilename, "Please wait");
            if (!SaveWorkbook(workbook1, XLSXfilename, Wait)) return;
            Wait.Close();
            // Process.Start with a file path hands it to the shell, which opens the saved workbook
            // in the program registered for .xlsx.
            System.Diagnostics.Process.Start(XLSXfilename);
        }

        /// <summary>
        /// Writes the PLS model of the visible view to a workbook with sheets for regression
        /// coefficients, scores, loadings and loading weights, adds a per-factor prediction sheet
        /// when EXPERT is set, then saves and opens it.
        /// </summary>
        private void OnPLSExcel(object sender, RoutedEventArgs e)
        {
            PLSModel prn = null;
            if (myNewPLSModelGrid.Visibility == Visibility.Visible)
            {
                // In the new-model grid, the model is taken from newPLSModels by the selected row
                // index of myNewPLSModelData.
                int indx = myNewPLSModelData.SelectedIndex;
                prn = newPLSModels.ElementAt(indx);
            }
            else if (TabControl_PLSs.Visibility == Visibility.Visible)
            {
                prn = aktiveplsmodel;
            }
            else return;

            // A model with no UID gets only an information message and no workbook.
            if (prn.UID == null)
            {
                OnInformation("Available for Alligator models only. \nNot supported for models imported from ISI files.");
            }
            else
            {
                DateTime now;
                now = DateTime.Now;
                // Uses the same naming as the sample list export with the model name inserted:
                // "PLS_Model_" + Name + "_" + timestamp.
                XLSXfilename = pathname + "\\" + "PLS_Model_" + prn.Name + "_" + string.Format("{0:yyyyMMdd-HHmmss}", now) + ".xlsx";
                FileInfo existingFile = new FileInfo(XLSXfilename);
                ClosedXML.Excel.XLWorkbook workbook1 = new XLWorkbook();
                IXLWorksheet worksheet1 = workbook1.Worksheets.Add("b vector");
                // In this sheet, row 2 holds the x-axis label in column 1, "B0" in column 2, and
                // one x value per kept data point from column 3 on. Row 3 holds the selected
                // factor, and rows 4 onward hold every factor.
                worksheet1.Cell(1, 3).Value = "Wavelength";
                worksheet1.Cell(2, 1).Value = "factor/" + prn.xUnit;
                worksheet1.Cell(2, 2).Value = "B0";
                int n = 0;
                // Only points with Oi[i] == 1 get a column. n counts the kept points so their
                // columns stay contiguous, while i keeps the original index used to compute the x
                // value.
                for (int i = 0; i < prn.Nw; i++) if (prn.Oi[i] == 1)
                    {
                        // The x value is interpolated linearly from Sw to Ew over Nw points. For
                        // example, with Sw = 1100, Ew = 2500, Nw = 701 and i = 10, it is 1100 + 10
                        // * 1400 / 700 = 1120.
                        worksheet1.Cell(2, 3 + n).Value = prn.Sw + i * (prn.Ew - prn.Sw) / (prn.Nw - 1);
                        ++n;
                    }

                worksheet1.Cell(3, 1).Value = "selected";
                // Factor is 1-based, hence the - 1. This row repeats the B0 and B coefficients of
                // the chosen factor count.
                worksheet1.Cell(3, 2).Value = prn.factors.ElementAt(prn.Factor - 1).B0;
                for (int i = 0; i < prn.factors.ElementAt(prn.Factor - 1).B.Length; i++)
                {
                    worksheet1.Cell(3, 3 + i).Value = prn.factors.ElementAt(prn.Factor - 1).B[i];
                }
                // Writes one row per factor count from row 4, labelled j + 1, with its B0 and B
                // coefficients in the same columns as the x values above.
                for (int j = 0; j < prn.factors.Count; j++)
                {
                    worksheet1.Cell(4 + j, 1).Value = j + 1;
                    worksheet1.Cell(4 + j, 2).Value = prn.factors.ElementAt(j).B0;
                    for (int k = 0; k < prn.factors.ElementAt(j).B.Length; k++)
                    {
                        worksheet1.Cell(4 + j, 3 + k).Value = prn.factors.ElementAt(j).B[k];
                    }
                }
                // In the Scores sheet, factor numbers run across row 1 and sample numbers 1..Ns
                // run down column 1. The score of sample i for factor j goes to row i + 2, column
                // j + 2.
                worksheet1 = workbook1.Worksheets.Add("Scores");
                worksheet1.Cell(1, 1).Value = "Sample/factor";
                for (int j = 0; j < prn.factors.Count; j++)
                {
                    worksheet1.Cell(1, 2 + j).Value = j + 1;
                }
                for (int i = 0; i < prn.Ns; i++)
                {
                    worksheet1.Cell(i + 2, 1).Value = i + 1;
                    for (int j = 0; j < prn.factors.Count; j++)
                    {
                        worksheet1.Cell(i + 2, 2 + j).Value = prn.factors[j].Scores[i];
                    }
                }
                // Each factor's PLSSS goes to row Ns + 4 under its factor column, leaving two
                // empty rows after the last score. For Ns = 10, scores fill rows 2 to 11 and PLSSS
                // goes to row 14.
                for (int j = 0; j < prn.factors.Count; j++)
                {
                    worksheet1.Cell(prn.Ns + 4, 2 + j).Value = prn.factors[j].PLSSS;
                }

                worksheet1 = workbook1.Worksheets.Add("Loadings");
                worksheet1.Cell(1, 1).Value = "Data point/factor";
                for (int j = 0; j < prn.factors.Count; j++)
                {
                    worksheet1.Cell(1, 2 + j).Value = j + 1;
                }

                // The number of rows comes from the first factor's Loadings length.
                for (int i = 0; i < prn.factors[0].Loadings.Length; i++)
                {
                    // Column 1 copies the x value from row 2 of the first sheet ("b vector"). That
                    // sheet must therefore stay the first one added, and its x row must line up
                    // with loading index i.
                    worksheet1.Cell(i+2,1).Value = workbook1.Worksheets.ElementAt(0).Cell(2, 3 + i).Value;
                    for (int j = 0; j < prn.factors.Count; j++)
                    {
                        worksheet1.Cell(i + 2, 2 + j).Value = prn.factors[j].Loadings[i];
                    }
                }
                // Uses the same layout as Loadings but with Weights, and places the PLSSS row at
                // Weights.Length + 4.
                worksheet1 = workbook1.Worksheets.Add("Loading weights");
                worksheet1.Cell(1, 1).Value = "Data point/factor";
                for (int j = 0; j < prn.factors.Count; j++)
                {
                    worksheet1.Cell(1, 2 + j).Value = j + 1;
                }
                for (int i = 0; i < prn.factors[0].Weights.Length; i++)
                {
                    worksheet1.Cell(i + 2, 1).Value = workbook1.Worksheets.ElementAt(0).Cell(2, 3 + i).Value;
                    for (int j = 0; j < prn.factors.Count; j++)
                    {
                        worksheet1.Cell(i + 2, 2 + j).Value = prn.factors[j].Weights[i];
                    }
                }
                for (int j = 0; j < prn.factors.Count; j++)
                {
                    worksheet1.Cell(prn.factors[0].Weights.Length + 4, 2 + j).Value = prn.factors[j].PLSSS;
                }
                // The prediction sheet is added only when EXPERT is true.
                if (EXPERT)
                {
                    worksheet1 = workbook1.Worksheets.Add("Predicitons");
                    // The upper block holds each sample's Hvalue per factor in rows 2 to Ns + 1.
                    worksheet1.Cell(1, 1).Value = "Samples/factor";
                    for (int j = 0; j < prn.factors.Count; j++)
                    {
                        worksheet1.Cell(1, 2 + j).Value = j + 1;
                    }
                    for (int i = 0; i < prn.Ns; i++)
                    {
                        worksheet1.Cell(i + 2, 1).Value = i + 1;
                        for (int j = 0; j < prn.factors.Count; j++)
                        {
                            worksheet1.Cell(i + 2, 2 + j).Value = prn.factors[j].samples[i].Hvalue;
                        }
                    }
                    // The lower block starts at row Ns + 9, leaving rows Ns + 2 to Ns + 8 empty,
                    // and holds the Pre value per factor. The lab value goes in column
                    // factors.Count + 4, two empty columns after the last factor column; with 5
                    // factors, factor columns are 2 to 6 and lab is column 9.
                    for (int i = 0; i < prn.Ns; i++)
                    {
                        worksheet1.Cell(prn.Ns + i + 9, 1).Value = i + 1;
                        for (int j = 0; j < prn.factors.Count; j++)
                        {
                            worksheet1.Cell(i + prn.Ns + 9, 2 + j).Value = prn.factors[j].samples[i].Pre;
                        }
                        // The lab value is read from the first factor's sample list only.
                        worksheet1.Cell(i + prn.Ns + 9, 2 + prn.factors.Count+2).Value = prn.factors[0].samples[i].Lab;
                    }
                }
                // Uses the same save-then-open sequence as the sample list export.
                HourGlassMessageBox Wait = new HourGlassMessageBox("Saving file: " + XLSXfilename, "Please wait");
                if (!SaveWorkbook(workbook1, XLSXfilename, Wait)) return;
                Wait.Close();
                System.Diagnostics.Process.Start(XLSXfilename);

            }

        }
        /// <summary>
        /// Copies the score matrix of the new model selected in myNewPLSModelData to the clipboard:
        /// one line per sample, one column per factor. Unlike the Excel export, it does not check
        /// which view is visible.
        /// </summary>
        private void OnPLSScores(object sender, RoutedEventArgs e)
        {
            int indx = myNewPLSModelData.SelectedIndex;
            Clipboard.SetDataObject("");
            string datapoints = "sample/factor";
            // The header line lists 1-based factor numbers after the "sample/factor" label.
            for (int j = 0; j < newPLSModels.ElementAt(indx).factors.Count; j++)
            {
                datapoints += "\t" + (j + 1).ToString();
            }
            datapoints += "\n";
            for (int i = 0; i < newPLSModels.ElementAt(indx).Ns; i++)
            {
                // Each row is labelled with the sample Name from the model's samples list, whereas
                // the Excel Scores sheet writes 1-based sample numbers.
                datapoints += newPLSModels.ElementAt(indx).samples.ElementAt(i).Name;
                for (int j = 0; j < newPLSModels.ElementAt(indx).factors.Count; j++)
                {
                    // The row count is Ns, so each factor's Scores needs at least Ns entries.
                    datapoints += "\t" + newPLSModels[indx].factors[j].Scores[i].ToString();
                }
                datapoints += "\n";
            }
            Clipboard.SetDataObject(datapoints);
            OnInformation("Data saved to clipboard");
        }

        /// <summary>
        /// Copies the loading weights of the selected new model to the clipboard: one line per data
        /// point, one column per factor.
        /// </summary>
        private void OnPLSWeights(object sender, RoutedEventArgs e)
        {
            int indx = myNewPLSModelData.SelectedIndex;
            Clipboard.SetDataObject("");
            string datapoints = "Data point/factor";
            for (int j = 0; j < newPLSModels.ElementAt(indx).factors.Count; j++)
            {
                datapoints += "\t" + (j + 1).ToString();
            }
            datapoints += "\n";
            // The row count comes from factor 0's Weights. Rows are labelled with 1-based data
            // point numbers, not the x values the Excel sheet uses.
            for (int i = 0; i < newPLSModels.ElementAt(indx).factors.ElementAt(0).Weights.Length; i++)
            {
                datapoints += (i + 1).ToString();
                for (int j = 0; j < newPLSModels.ElementAt(indx).factors.Count; j++)
                {
                    datapoints += "\t" + newPLSModels.ElementAt(indx).factors.ElementAt(j).Weights.ElementAt(i).ToString();
                }
                datapoints += "\n";
            }
            Clipboard.SetDataObject(datapoints);
            OnInformation("Data saved to clipboard");
        }

        /// <summary>
        /// Works the same way as OnPLSWeights, but reads Loadings instead of Weights.
        /// </summary>
        private void OnPLSLoadings(object sender, RoutedEventArgs e)
        {
            int indx = myNewPLSModelData.SelectedIndex;
            Clipboard.SetDataObject("");
            string datapoints = "Data point/factor";
            for (int j = 0; j < newPLSModels.ElementAt(indx).factors.Count; j++)
            {
                datapoints += "\t" + (j + 1).ToString();
            }
            datapoints += "\n";
            // The row count comes from factor 0's Loadings, and rows are labelled with 1-based
            // data point numbers.
            for (int i = 0; i < newPLSModels.ElementAt(indx).factors.ElementAt(0).Loadings.Length; i++)
            {
                datapoints += (i + 1).ToString();
                for (int j = 0; j < newPLSModels.ElementAt(indx).factors.Count; j++)
                {
                    datapoints += "\t" + newPLSModels.ElementAt(indx).factors.ElementAt(j).Loadings.ElementAt(i).ToString();
                }
                datapoints += "\n";
            }
            Clipboard.SetDataObject(datapoints);
            OnInformation("Data saved to clipboard");
        }

        /// <summary>
        /// One SelectionChanged handler is shared by several combo boxes. It tells them apart by
        /// the sender's Name and ignores any other sender.
        /// </summary>
        private void OnCB_PLSChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ComboBox prn = (System.Windows.Controls.ComboBox)sender;
            if (prn.Name == "myBVSWW")
            {
                // In myBVSWW, the first choice lets the user toggle myBVSOneTerm, and any other
                // choice forces it checked and locks it.
                if (prn.SelectedIndex == 0)
                {
                    // Each control is null-checked because the handler can run before every named
                    // control exists, for example while the window is still loading.
                    if (myBVSOneTerm != null)
                        myBVSOneTerm.IsEnabled = true;
                }
                else
                {
                    if (myBVSOneTerm != null)
                        myBVSOneTerm.IsEnabled = false;
                    if (myBVSOneTerm != null)
                        myBVSOneTerm.IsChecked = true;
                }
            }
            else if (prn.Name == "myPLSversion")
            {
                // The preprocessing controls are re-enabled for every choice. Indices beyond 2 get
                // only this step.
                if (myPLSScatterCorrection != null)
                    myPLSScatterCorrection.IsEnabled = true;
                if (myPLSDerivativeKind != null)
                    myPLSDerivativeKind.IsEnabled = true;
                if (myPLSDerivative != null)
                    myPLSDerivative.IsEnabled = true;
                if (myPLSGap != null)
                    myPLSGap.IsEnabled = true;
                if (myPLSSmooth != null)
                    myPLSSmooth.IsEnabled = true;
                if (myPLSSmooth2 != null)
                    myPLSSmooth2.IsEnabled = true;

                // Index 0 hides all BVS and rPLS options and presets the skip and outlier counts
                // from the project mode.
                if (prn.SelectedIndex == 0)
                {
                    if (myBVSWW != null)
                        myBVSWW.Visibility = Visibility.Hidden;
                    if (myBVST != null)
                        myBVST.Visibility = Visibility.Hidden;
                    if (myBVSDisableCV != null)
                        myBVSDisableCV.Visibility = Visibility.Hidden;
                    if (myBVSFixFac != null)
                        myBVSFixFac.Visibility = Visibility.Hidden;
                    if (myBVSOneTerm != null)
                        myBVSOneTerm.Visibility = Visibility.Hidden;
                    if (WWLbL != null)
                        WWLbL.Visibility = Visibility.Hidden;
                    if (WWLbLa != null)
                        WWLbLa.Visibility = Visibility.Hidden;
                    if (BVSTLbL != null)
                        BVSTLbL.Visibility = Visibility.Hidden;
                    if (rPLSIterLbL != null)
                        rPLSIterLbL.Visibility = Visibility.Hidden;
                    if (myrPLSIter != null)
                        myrPLSIter.Visibility = Visibility.Hidden;
                    // myMode takes Rf and OutlierPasses from the first Defaults entry. The other
                    // named modes use fixed pairs: ISI and UCal 3 and 2, DefaultMode 7 and 2,
                    // ZeroMode 0 and 0. Any other mode leaves both values unchanged.
                    if (project.Mode == "myMode")
                    {
                        if (myPLSSkip != null)
                            myPLSSkip.Value = defaults.Cast<Defaults>().ElementAt(0).Rf;
                        if (myPLSOutl != null)
                            myPLSOutl.Value = defaults.Cast<Defaults>().ElementAt(0).OutlierPasses;
                    }
                    else if (project.Mode == "ISIMode" || project.Mode == "ISIOnlyMode")
                    {
                        if (myPLSSkip != null)
                            myPLSSkip.Value = 3;
                        if (myPLSOutl != null)
                            myPLSOutl.Value = 2;
                    }
                    else if (project.Mode == "UCalMode")
                    {
                        if (myPLSSkip != null)
                            myPLSSkip.Value = 3;
                        if (myPLSOutl != null)
                            myPLSOutl.Value = 2;
                    }
                    else if (project.Mode == "DefaultMode")
                    {
                        if (myPLSSkip != null)
                            myPLSSkip.Value = 7;
                        if (myPLSOutl != null)
                            myPLSOutl.Value = 2;
                    }
                    else if (project.Mode == "ZeroMode")
                    {
                        if (myPLSSkip != null)
                            myPLSSkip.Value = 0;
                        if (myPLSOutl != null)
                            myPLSOutl.Value = 0;
                    }

                }
                else if (prn.SelectedIndex == 1)
                {
                    // Index 1 shows every BVS option with the BVSPLS criterion label, hides the
                    // rPLS iteration controls, and sets skip and outlier to 0 whatever the project
                    // mode.
                    if (myBVSWW != null)
                        myBVSWW.Visibility = Visibility.Visible;
                    if (myBVST != null)
                        myBVST.Visibility = Visibility.Visible;
                    if (myBVSDisableCV != null)
                        myBVSDisableCV.Visibility = Visibility.Visible;
                    if (myBVSFixFac != null)
                        myBVSFixFac.Visibility = Visibility.Visible;
                    if (myBVSOneTerm != null)
                        myBVSOneTerm.Visibility = Visibility.Visible;
                    if (WWLbL != null)
                        WWLbL.Visibility = Visibility.Visible;
                    if (WWLbLa != null)
                        WWLbLa.Visibility = Visibility.Visible;
                    if (BVSTLbL != null)
                    {
                        BVSTLbL.Visibility = Visibility.Visible;
                        BVSTLbL.Content = "BVSPLS test criterion";
                    }
                    if (rPLSIterLbL != null)
                        rPLSIterLbL.Visibility = Visibility.Hidden;
                    if (myrPLSIter != null)
                        myrPLSIter.Visibility = Visibility.Hidden;
                    if (myPLSSkip != null)
                        myPLSSkip.Value = 0;
                    if (myPLSOutl != null)
                        myPLSOutl.Value = 0;

                }
                else if (prn.SelectedIndex == 2)
                {
                    // Index 2 keeps the test criterion, cross-validation and fixed-factor options,
                    // hides the WW and one-term options, relabels the criterion for rPLS and shows
                    // the iteration count.
                    if (myBVSWW != null)
                        myBVSWW.Visibility = Visibility.Hidden;
                    if (myBVST != null)
                        myBVST.Visibility = Visibility.Visible;
                    if (myBVSDisableCV != null)
                        myBVSDisableCV.Visibility = Visibility.Visible;
                    if (myBVSFixFac != null)
                        myBVSFixFac.Visibility = Visibility.Visible;
                    if (myBVSOneTerm != null)
                        myBVSOneTerm.Visibility = Visibility.Hidden;
                    if (WWLbL != null)
                        WWLbL.Visibility = Visibility.Hidden;
                    if (WWLbLa != null)
                        WWLbLa.Visibility = Visibility.Hidden;
                    if (BVSTLbL != null)
                    {
                        BVSTLbL.Visibility = Visibility.Visible;
                        BVSTLbL.Content = "rPLS test criterion";
                    }
                    if (rPLSIterLbL != null)
                        rPLSIterLbL.Visibility = Visibility.Visible;
                    if (myrPLSIter != null)
                        myrPLSIter.Visibility = Visibility.Visible;
                    // This is the same mode table as for index 0, so a change to either must be
                    // mirrored in the other.
                    if (project.Mode == "myMode")
                    {
                        if (myPLSSkip != null)
                            myPLSSkip.Value = defaults.Cast<Defaults>().ElementAt(0).Rf;
                        if (myPLSOutl != null)
                            myPLSOutl.Value = defaults.Cast<Defaults>().ElementAt(0).OutlierPasses;
                    }
                    else if (project.Mode == "ISIMode" || project.Mode == "ISIOnlyMode")
                    {
                        if (myPLSSkip != null)
                            myPLSSkip.Value = 3;
                        if (myPLSOutl != null)
                            myPLSOutl.Value = 2;
                    }
                    else if (project.Mode == "UCalMode")
                    {
                        if (myPLSSkip != null)
                            myPLSSkip.Value = 3;
                        if (myPLSOutl != null)
                            myPLSOutl.Value = 2;
                    }
                    else if (project.Mode == "DefaultMode")
                    {
                        if (myPLSSkip != null)
                            myPLSSkip.Value = 7;
                        if (myPLSOutl != null)
                            myPLSOutl.Value = 2;
                    }
                    else if (project.Mode == "ZeroMode")
                    {
                        if (myPLSSkip != null)
                            myPLSSkip.Value = 0;
                        if (myPLSOutl != null)
                            myPLSOutl.Value = 0;
                    }
                }
            }
            else if (prn.Name == "myBVST")
            {
                // In myBVST, choice 0 forces myBVSDisableCV checked and locked, and choice 1
                // unlocks and unchecks it. Other indices leave it as it is.
                if (prn.SelectedIndex == 0)
                {
                    if (myBVSDisableCV != null)
                    {
                        myBVSDisableCV.IsEnabled = false;
                        myBVSDisableCV.IsChecked = true;
                    }
                }
                else if (prn.SelectedIndex == 1)
                {
                    if (myBVSDisableCV != null)
                    {
                        myBVSDisableCV.IsEnabled = true;
                        myBVSDisableCV.IsChecked = false;
                    }
                }
            }
        }

    }
}

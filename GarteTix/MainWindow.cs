/*
 * Exports selected sample sets to a file format picked in a save dialog, and builds a new sample
 * set from tabular text read by an import dialog. Export handles each selected set in turn with
 * its own save dialog. The folder and filter chosen for one set carry over to the dialog for the
 * next. The export branch is picked by file extension, or by filter index for SPC. Import turns
 * the dialog's column ranges into lab values and spectra per row, asks for name, description and
 * group, then adds the set to the project and records a history message. Both paths treat the
 * value miss as a missing lab value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Accord.Statistics.Models.Regression.Linear;
using Accord.Statistics.Analysis;
using ClosedXML.Excel;
using System.Linq;
using System.Diagnostics;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.Controls;
using Accord;
using Accord.MachineLearning;
using Accord.Math.Optimization.Losses;
using System.Windows.Media.Animation;
using Accord.Math;
using Accord.Statistics.Distributions;

namespace GarteTix
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  /// 
  public partial class MainWindow : MetroWindow
  {
    /// <summary>
    /// Event adapter that ignores sender and arguments and runs the export.
    /// </summary>
    private void OnSerieExport(object sender, EventArgs e)
    {
      OnSerieExport();
    }

    /// <summary>
    /// Declared async void only so the SPC branch can await the folder-deletion confirmation.
    /// </summary>
    private async void OnSerieExport()
    {
      ObservableCollection<Serie> selectedSeries = new ObservableCollection<Serie>();
      // Nothing is exported unless the current selection is a Serie; the selected items are then
      // copied so the loop below works on a fixed list.
      if (myProjectSeries.SelectedItem is Serie)
      {
        // Local copy: the folder chosen for one set becomes the start folder for the next set's
        // dialog, while the pathname field itself is left unchanged.
        string pathname = this.pathname;
        // Starts at 0, then takes the filter index of each accepted dialog so the next set's
        // dialog preselects the same format.
        int index = 0;
        foreach (var data in myProjectSeries.SelectedItems)
        {
          selectedSeries.Add((Serie)(data));
        }

        for (int i = 0; i < selectedSeries.Count; i++)
        {
          Serie sel = selectedSeries.ElementAt<Serie>(i);

          Microsoft.Win32.SaveFileDialog openFileDialog = new Microsoft.Win32.SaveFileDialog();
          // The two filter lists differ in the SPC caption and the ISI extension (.cal with lab
          // values, .nir without); the third entry of both is SPC, which the FilterIndex == 3
          // branch below relies on.
          if (sel.Nc > 0)
            openFileDialog.Filter = "Alligator Spectra Files|*.spectra;*.spectra.gz|Alligator Spectra Files (compressed)|*.spectra.gz|GRAMS SPC files (single sample SPC files + CFL file)|*.spc|ISI Spectra Files|*.cal|Excel Spreadsheet|*.xlsx|JCAMP-DX|*.dx|JSON|*.json";
          else
            openFileDialog.Filter = "Alligator Spectra Files|*.spectra;*.spectra.gz|Alligator Spectra Files (compressed)|*.spectra.gz|GRAMS SPC files (single sample SPC files)|*.spc|ISI Spectra Files|*.nir|Excel Spreadsheet|*.xlsx|JCAMP-DX|*.dx|JSON|*.json";
          openFileDialog.InitialDirectory = pathname;
          openFileDialog.CheckFileExists = false;
          openFileDialog.FileName = sel.Name;
          openFileDialog.FilterIndex = index;

          if (openFileDialog.ShowDialog() == true)
          {
            index = openFileDialog.FilterIndex;
            // Folder part of the chosen path, up to the last backslash, reused as the start folder
            // for the next set.
            pathname = openFileDialog.FileName.Substring(0, openFileDialog.FileName.LastIndexOf('\\'));
            // The ISI extension is forced to match the set: a set with Nc = 2 saved as "a.nir" is
            // written to "a.cal", and one with Nc = 0 saved as "a.cal" goes to "a.nir"; ToLower
            // lowercases the whole path, not just the extension.
            if (openFileDialog.FileName.ToLower().EndsWith(".cal") || openFileDialog.FileName.ToLower().EndsWith(".nir"))
            {
              string FileName = "";
              if (sel.Nc > 0)
                FileName = openFileDialog.FileName.ToLower().Replace(".nir", ".cal");
              else
                FileName = openFileDialog.FileName.ToLower().Replace(".cal", ".nir");

              sel.writeISIall(FileName);
            }
            else if (openFileDialog.FileName.ToLower().EndsWith(".spectra") || openFileDialog.FileName.ToLower().EndsWith(".spectra.gz"))
            {
              // The Question dialog is reduced to a name, description and group form by hiding the
              // other controls and collapsing rows 3 to 5.
              Question q = new Question();
              q.Title = "Enter information";
              q.SkipLbL.Content = "Name of sample set:";
              q.mySkip.Visibility = Visibility.Hidden;
              q.myName.Visibility = Visibility.Visible;
              q.myName.Focus();
              q.myName.Text = sel.Name;
              q.StartLbL.Content = "Description:";
              q.myStart.Visibility = Visibility.Hidden;
              q.myID.Visibility = Visibility.Visible;
              q.myID.Text = sel.Description;
              q.GroupLbL.Content = "Group:";
              q.GroupLbL.Visibility = Visibility.Visible;
              q.myGroup.Visibility = Visibility.Visible;
              q.myGroup.Text = sel.Group;
              q.r03.Height = new GridLength(0);
              q.r04.Height = new GridLength(0);
              q.r05.Height = new GridLength(0);
              q.c0.Width = new GridLength(150);
              q.Width = 410;
              q.Height = 190;

              q.myName.Focus();
              q.myName.SelectAll();
              q.myClose.IsDefault = true;
              // On confirmation the edited values overwrite the Serie in memory and its UID is
              // cleared; cancelling returns, which also skips every remaining selected set.
              if (q.ShowDialog() == true)
              {
                sel.Name = q.name;
                sel.Description = q.id;
                sel.Group = q.myGroup.Text;
                sel.UID = "";
              }
              else
              {
                OnInformation("Export aborted.");
                return;
              }
              // The same call writes both the .spectra and the .spectra.gz choices.
              SerializeObject(openFileDialog.FileName, sel);
            }
            else if (openFileDialog.FileName.ToLower().EndsWith(".xlsx"))
            {
              // Any existing file is deleted so the workbook is saved to a fresh file.
              FileInfo newFile = new FileInfo(openFileDialog.FileName);
              if (newFile.Exists)
                newFile.Delete();

              XLWorkbook workbook = new XLWorkbook();
              IXLWorksheet worksheet = workbook.Worksheets.Add("Summary");

              // Sheet layout: columns 1 to 6 hold sample metadata, lab values start at column 7,
              // and spectra at 7 + Nc; with Nc = 2, the lab values fill columns 7 and 8 and the
              // spectra start at column 9.
              if (sel.Nc > 0)
              {
                worksheet.Cell(1, 7).Value = "Lab values";
                worksheet.Cell(1, 7).Style.Font.Bold = true;
              }
              worksheet.Cell(1, 7 + sel.Nc).Value = "Spectra: " + sel.yUnit + " at quoted " + sel.xUnit;
              worksheet.Cell(1, 7 + sel.Nc).Style.Font.Bold = true;

              worksheet.Cell(2, 1).Value = "Pos";
              worksheet.Cell(2, 1).Style.Font.Bold = true;
              worksheet.Cell(2, 2).Value = "Name";
              worksheet.Cell(2, 2).Style.Font.Bold = true;
              // Freezes the first three rows and first three columns, so the headers and the Pos,
              // Name and DateTime columns stay visible while scrolling.
              worksheet.SheetView.Freeze(3, 3);

              worksheet.Cell(2, 3).Value = "DateTime";
              worksheet.Cell(2, 3).Style.Font.Bold = true;
              worksheet.Cell(2, 4).Value = "Description";
              worksheet.Cell(2, 4).Style.Font.Bold = true;
              worksheet.Column(4).Width = 30;
              worksheet.Cell(2, 5).Value = "Code";
              worksheet.Cell(2, 5).Style.Font.Bold = true;
              worksheet.Cell(2, 6).Value = "Source";
              worksheet.Cell(2, 6).Style.Font.Bold = true;

              for (int ii = 0; ii < sel.Nc; ii++)
              {
                worksheet.Cell(2, 7 + ii).Value = sel.constituents.ElementAt<Constituent>(ii).Name + " [" + sel.constituents.ElementAt<Constituent>(ii).Unit + "]";
                worksheet.Cell(2, 7 + ii).Style.Font.Bold = true;
              }

              for (int ii = 0; ii < sel.Nw; ii++)
              {
                // The axis header is interpolated linearly from Sw to Ew: Sw = 1100, Ew = 2500, Nw
                // = 701 gives 1100, 1102, ... 2500.
                worksheet.Cell(2, 7 + ii + sel.Nc).Value = sel.Sw + ii * (sel.Ew - sel.Sw) / (sel.Nw - 1);
                worksheet.Cell(2, 7 + ii + sel.Nc).Style.Font.Bold = true;
              }

              for (int ii = 0; ii < sel.samples.Count; ii++)
              {
                worksheet.Cell(3 + ii, 1).Value = ii + 1;
                Sample sample = sel.samples.ElementAt<Sample>(ii);
                worksheet.Cell(3 + ii, 2).Value = sample.Name;
                worksheet.Cell(3 + ii, 3).Value = sample.Datetime.ToString();
                worksheet.Cell(3 + ii, 4).Value = sample.Id;
                worksheet.Cell(3 + ii, 5).Value = sample.Code;
                worksheet.Cell(3 + ii, 6).Value = sample.Sn ?? "";

                for (int j = 0; j < sel.Nc; j++)
                {
                  // A lab value within 0.001 of miss is left as an empty cell; every other lab
                  // value is written with one decimal.
                  if (Math.Abs(sample.Lab[j] - miss) > 0.001)
                  {
                    worksheet.Cell(3 + ii, 7 + j).Value = sample.Lab[j];
                    worksheet.Cell(3 + ii, 7 + j).Style.NumberFormat.Format = "0.0";
                  }
                }

                for (int j = 0; j < sel.Nw; j++)
                {
                  worksheet.Cell(3 + ii, 7 + j + sel.Nc).Value = sample.Spect[j];
                }
              }

              workbook.SaveAs(openFileDialog.FileName);
            }
            else if (openFileDialog.FilterIndex == 3)
            {
              string FileName = openFileDialog.FileName.Replace(".spc", "");
              // An existing folder is emptied only after the user confirms; each file that fails
              // to delete is logged and the loop goes on.
              if (Directory.Exists(FileName))
              {
                MetroDialogSettings mySettings = new MetroDialogSettings()
                {
                  AffirmativeButtonText = "Continue",
                  NegativeButtonText = "Cancel",
                };

                string outt = "This operation will delete ALL existing files in the folder: " + FileName + "\n" +
                  "\n" + "Shall the export to the folder " + FileName + " be continued?";

                var res = await this.ShowMessageAsync("Warning", outt, MessageDialogStyle.AffirmativeAndNegative, mySettings);
                if (res != MessageDialogResult.Affirmative)
                  return;

                string[] files = Directory.GetFiles(FileName);
                for (int ii = 0; ii < files.Count(); ii++)
                {
                  try
                  {
                    File.Delete(files[ii]);
                  }
                  catch (Exception ee)
                  {
                    string stri = ee.Message + "\n" + "\n" + ee.StackTrace.ToString();
                    WriteErrorLog(stri);
                  }
                }
              }
              else
                Directory.CreateDirectory(FileName);

              StreamWriter swr = null;
              if (sel.Nc > 0)
              {
                // The CFL file sits inside the folder and takes the folder's name, e.g. folder
                // C:\data\run1 gives C:\data\run1\run1.cfl; its first line is "File/Comp" followed
                // by the constituent names.
                swr = new StreamWriter(FileName + FileName.Substring(FileName.LastIndexOf("\\")) + ".cfl");

                string outt = "File/Comp";
                for (int ii = 0; ii < sel.Nc; ii++)
                {
                  outt = outt + "," + sel.constituents[ii].Name;
                }
                swr.WriteLine(outt);
              }
              for (int ii = 0; ii < sel.samples.Count; ii++)
              {
                string fileinfo = "id = " + sel.samples[ii].Id + "\r\n";
                if (sel.samples[ii].Sn != null)
                  fileinfo = fileinfo + "sn = " + sel.samples[ii].Sn + "\r\n";

                // Files are named by timestamp and sample name; if that name already exists, the
                // sample's 1-based position is appended, so the third sample becomes
                // "...-Name-3.spc".
                string filename = FileName + "\\" + sel.samples[ii].Datetime.ToString("yyyyMMdd-HHmmss") + "-" + sel.samples[ii].Name + ".spc";
                if (File.Exists(filename))
                {
                  filename = FileName + "\\" + sel.samples[ii].Datetime.ToString("yyyyMMdd-HHmmss") + "-" + sel.samples[ii].Name + "-" + (ii + 1) + ".spc";
                  sel.writeSPC(filename, false, ii, fileinfo);
                  if (sel.Nc > 0)
                  {
                    // Each CFL line repeats the SPC file name followed by the lab values; unlike
                    // the Excel export, missing values are written as the miss number itself.
                    string outt = sel.samples[ii].Datetime.ToString("yyyyMMdd-HHmmss") + "-" + sel.samples[ii].Name + "-" + (ii + 1) + ".spc";
                    for (int iii = 0; iii < sel.Nc; iii++)
                    {
                      outt = outt + "," + sel.samples[ii].Lab[iii].ToString();
                    }
                    swr.WriteLine(outt);
                  }
                }
                else
                {
                  sel.writeSPC(filename, false, ii, fileinfo);
                  if (sel.Nc > 0)
                  {
                    string outt = sel.samples[ii].Datetime.ToString("yyyyMMdd-HHmmss") + "-" + sel.samples[ii].Name + ".spc";
                    for (int iii = 0; iii < sel.Nc; iii++)
                    {
                      outt = outt + "," + sel.samples[ii].Lab[iii].ToString();
                    }
                    swr.WriteLine(outt);
                  }
                }
              }
              // Returns here so the generic finish message is skipped; the CFL writer is closed
              // only when Nc > 0, the only case in which it was opened.
              OnInformation("Export to folder '" + FileName + "\\' finished.");
              if (sel.Nc > 0)
                swr.Close();
              return;
            }
            else if (openFileDialog.FileName.ToLower().EndsWith(".dx"))
            {
              string FileName = openFileDialog.FileName;
              // JCAMP-DX export of the whole set.
              sel.writeJC(FileName);
            }
            else if (openFileDialog.FileName.ToLower().EndsWith(".json"))
            {
              // The set is passed both as the receiver and as the argument.
              sel.writeJSON(openFileDialog.FileName, sel);
            }
            else
            {
              // An unrecognised extension ends the export, including any remaining selected sets.
              OnInformation("Not supported yet.");
              return;
            }
            // One confirmation per exported set.
            OnInformation("Export to '" + openFileDialog.FileName + "' finished.");
          }
        }
      }
    }

    /// <summary>
    /// Cancel handler of a progress dialog; it only raises the window's stopped flag.
    /// </summary>
    private void ProgressDialogControllerCanceled(object sender, EventArgs e)
    { //The dialog was cancelled by the user
      stopped = true;
    }

    private void OnSerieImportProject(object sender, EventArgs e)
    {
      // Forwards to the project import with argument 0.
      OnImportFromProject(0);
    }

    /// <summary>
    /// Imports samples and spectra from tabular text, with the dialog set to ask for the sample ID
    /// column, lab column range, spectra column range, units and set type.
    /// </summary>
    private void OnSerieImportClipboard(object sender, EventArgs e)
    {
      ReferenceDataAdd a = new ReferenceDataAdd();
      a.Title = "Import samples and spectra";
      a.Width = 750;
      a.r2.Height = new GridLength(40);
      a.c4.Width = new GridLength(115);
      a.LabMatchLbL.Visibility = Visibility.Hidden;
      a.SampleMatchLbL.Visibility = Visibility.Hidden;
      a.CaseLbL.Visibility = Visibility.Hidden;
      a.ColHeadersLbL.Content = "First row contains variable names";
      a.Read.Visibility = Visibility.Visible;
      a.SampleIDLbl.Visibility = Visibility.Visible;
      a.SampleFirst.Visibility = Visibility.Visible;
      a.LabFirstLbl.Visibility = Visibility.Visible;
      a.LabFirst.Visibility = Visibility.Visible;
      a.LabTo.Visibility = Visibility.Visible;
      a.LabLast.Visibility = Visibility.Visible;
      a.SpecFirstLbl.Visibility = Visibility.Visible;
      a.SpecFirst.Visibility = Visibility.Visible;
      a.SpecTo.Visibility = Visibility.Visible;
      a.SpecLast.Visibility = Visibility.Visible;
      a.xUnit.Visibility = Visibility.Visible;
      a.yUnit.Visibility = Visibility.Visible;
      a.xType.Visibility = Visibility.Visible;

      // Lists are bound before Init, and the set type then defaults to the second entry.
      a.xUnit.ItemsSource = xUnit;
      a.yUnit.ItemsSource = yUnit;
      a.xType.ItemsSource = xType;
      a.Init();
      a.xType.SelectedIndex = 1;

      if (a.ShowDialog() == true)
      {
        // Number of lab columns from the 1-based inclusive range; LabFirst = 3 and LabLast = 5
        // give 3, and LabFirst = 0 means no lab columns.
        int ncol = 0;
        if ((int)a.LabFirst.Value > 0)
          ncol = (int)(a.LabLast.Value - a.LabFirst.Value) + 1;

        int Dum1 = 0;
        int Dum2 = 0;

        ObservableCollection<LabListe> lsl = a.lsl;

        List<string> constList = new List<string> { };
        List<string> measList = new List<string> { };

        int start = 0;

        // With row headers, start = 1 shifts every column number past the name column: an Items
        // index is column + start - 1, so LabFirst = 3 reads Items[3].
        if (a.RowHeadersLbL.IsChecked.Value)
        {
          start = 1;
        }
        // With column headers, the first row supplies constituent names and is not a sample, so
        // Dum1 is the row count minus one and sample i is read from row i + 1; every unit is set
        // to "%".
        if (a.ColHeadersLbL.IsChecked.Value)
        {
          for (int i = 0; i < ncol; i++)
          {
            constList.Add(lsl.ElementAt<LabListe>(0).Items[(int)a.LabFirst.Value + i - 1 + start]);
            measList.Add("%");
          }
          Dum1 = lsl.Count - 1;
        }
        else
        {
          for (int i = 0; i < ncol; i++)
          {
            constList.Add("const " + (i + 1).ToString());
            measList.Add("%");
          }
          Dum1 = lsl.Count;
        }
        // Spectral columns are read only for a set type past the first entry; otherwise Dum2 stays
        // 0. The error message is not awaited, so the method returns at once.
        if (a.xType.SelectedIndex > 0)
        {
          Dum2 = (int)(a.SpecLast.Value - a.SpecFirst.Value + 1);
          if (Dum2 < 2)
          {
            this.ShowMessageAsync("Error", "You selected 'spectra', 'PCA, PLS scores' or 'wavelets' as the type of sample set, but the number of spectra data columns is less than 2.");
            return;
          }
        }
        // The default x axis is data point numbers 1 to Dum2; Sw and Ew are replaced by header
        // values below when those parse to non-zero numbers.
        Serie ser = new Serie();
        ser.Sw = 1;
        ser.Ew = Dum2;
        ser.Nw = Dum2;
        ser.Dc = 0;
        ser.xUnit = "data point";
        if (a.xUnit.SelectedIndex > -1)
          ser.xUnit = a.xUnit.SelectedItem.ToString();
        ser.yUnit = "arbitrary";
        if (a.yUnit.SelectedIndex > -1)
          ser.yUnit = a.yUnit.SelectedItem.ToString();
        ser.Type = "arbitrary";
        if (a.xType.SelectedIndex > -1)
          ser.Type = a.xType.SelectedItem.ToString();
        ser.Source = "other";
        ser.Created = DateTime.Now;

        for (int i = 0; i < ncol; i++)
        {
          ser.constituents.Add(new Constituent(i, constList[i], measList[i], true, false));
        }

        if (a.ColHeadersLbL.IsChecked.Value && Dum2 > 0)
        {
          float wl = 0;
          // Decimal commas become points before parsing; a header that fails to parse, or reads as
          // 0, keeps the default end point.
          Single.TryParse(lsl.ElementAt<LabListe>(0).Items[(int)a.SpecFirst.Value + start - 1].Replace(",", "."), out wl);
          if (wl != 0)
            ser.Sw = wl;
          Single.TryParse(lsl.ElementAt<LabListe>(0).Items[(int)a.SpecLast.Value + start - 1].Replace(",", "."), out wl);
          if (wl != 0)
            ser.Ew = wl;
        }

        // Each remaining row becomes one selected sample with a 1-based position.
        for (int i = 0; i < Dum1; i++)
        {
          Sample samp = new Sample();
          samp.Position = (i + 1);
          samp.Selected = true;

          if (a.RowHeadersLbL.IsChecked.Value)
          {
            if (a.ColHeadersLbL.IsChecked.Value)
            {
              samp.Name = lsl.ElementAt<LabListe>(i + 1).Items[0];
            }
            else
            {
              samp.Name = lsl.ElementAt<LabListe>(i).Items[0];
            }
          }
          else
          {
            samp.Name = "sample " + (i + 1);
          }
          // The sample ID column is optional; a value of 0 leaves an empty ID.
          if (a.SampleFirst.Value > 0)
          {
            if (a.ColHeadersLbL.IsChecked.Value)
            {
              samp.Id = lsl[i + 1].Items[(int)a.SampleFirst.Value + start - 1];
            }
            else
            {
              samp.Id = lsl[i].Items[(int)a.SampleFirst.Value + start - 1];
            }
          }
          else
            samp.Id = "";
          samp.Code = "";
          samp.Sn = "";
          samp.Lab = new float[ncol];
          samp.Datetime = DateTime.Now;
          for (int j = 0; j < ncol; j++)
          {
            // Lab values start as miss, and cells beyond the end of a short row keep it.
            // Single.TryParse writes 0 on failure, so miss is set again for an unparsable cell.
            samp.Lab[j] = (float)miss;
            if (a.ColHeadersLbL.IsChecked.Value)
            {
              if (lsl.ElementAt<LabListe>(i + 1).Items.Length > (int)a.LabFirst.Value + j + start - 1)
              {
                if (!Single.TryParse(lsl.ElementAt<LabListe>(i + 1).Items[(int)a.LabFirst.Value + j + start - 1].Replace(",", "."), out samp.Lab[j])) samp.Lab[j] = (float)miss;
              }
            }
            else
            {
              if (lsl.ElementAt<LabListe>(i).Items.Length > (int)a.LabFirst.Value + j + start - 1)
              {
                if (!Single.TryParse(lsl.ElementAt<LabListe>(i).Items[(int)a.LabFirst.Value + j + start - 1].Replace(",", "."), out samp.Lab[j])) samp.Lab[j] = (float)miss;
              }
            }
          }
          // Spectral cells past the end of a short row, or that fail to parse, stay 0, because
          // both the new array and a failed TryParse give 0; lab values get miss instead.
          samp.Spect = new float[Dum2];
          for (int j = 0; j < Dum2; j++)
          {
            if (a.ColHeadersLbL.IsChecked.Value)
            {
              if (lsl.ElementAt<LabListe>(i + 1).Items.Length > (int)a.SpecFirst.Value + j + start - 1)
              {
                Single.TryParse(lsl.ElementAt<LabListe>(i + 1).Items[(int)a.SpecFirst.Value + j + start - 1].Replace(",", "."), out samp.Spect[j]);
              }
            }
            else
            {
              if (lsl.ElementAt<LabListe>(i).Items.Length > (int)a.SpecFirst.Value + j + start - 1)
              {
                Single.TryParse(lsl.ElementAt<LabListe>(i).Items[(int)a.SpecFirst.Value + j + start - 1].Replace(",", "."), out samp.Spect[j]);
              }
            }
          }
          ser.samples.Add(samp);
        }

        Question q = new Question();
        q.Title = "Enter information";
        q.SkipLbL.Content = "Name for sample set:";
        q.mySkip.Visibility = Visibility.Hidden;
        q.myName.Visibility = Visibility.Visible;
        // The default name is the dialog label text after " of: " with ".csv" or ".CSV" removed,
        // or "Clipboard" when the label has no such part.
        if (a.LbL.Content.ToString().Contains(" of: "))
          q.myName.Text = a.LbL.Content.ToString().Substring(a.LbL.Content.ToString().IndexOf(" of: ") + 5).Replace(".csv", "").Replace(".CSV", "");
        else
          q.myName.Text = "Clipboard";
        q.myName.Focus();
        q.StartLbL.Content = "Description:";
        q.myStart.Visibility = Visibility.Hidden;
        q.myID.Visibility = Visibility.Visible;
        q.GroupLbL.Content = "Group:";
        q.myGroup.Visibility = Visibility.Hidden;
        q.GroupLbL.Visibility = Visibility.Visible;
        // Group choices are an empty entry plus the trimmed, distinct groups of the window's
        // series collection.
        HashSet<String> groups = new HashSet<string>();
        groups.Add("");
        for (int i = 0; i < series.Count; i++)
        {
          if (series.ElementAt<Serie>(i).Group != null) groups.Add(series.ElementAt<Serie>(i).Group.Trim());
        }
        q.myGroups.Visibility = Visibility.Visible;
        q.myGroups.ItemsSource = groups;
        q.myGroups.SelectedIndex = 0;
        q.r03.Height = new GridLength(0);
        q.r05.Height = new GridLength(0);
        q.c0.Width = new GridLength(150);
        q.Width = 410;
        q.ListLbL.Visibility = Visibility.Visible;
        q.ListLbL.Content = "Sample sets in project:";
        q.ListLbL.Margin = new Thickness(0, 10, 5, 5);
        q.myListSC.Visibility = Visibility.Visible;
        q.myListSC.Margin = new Thickness(0, 10, 5, 5);

        // The names of the project's existing sets are listed as borderless text boxes below the
        // form.
        q.checkname = true;
        q.myList.Children.Clear();

        for (int i = 0; i < project.series.Count; i++)
          q.myList.Children.Add(new TextBox() { Text = project.series.ElementAt<Serie>(i).Name, BorderThickness = new Thickness(0) });

        q.myName.Focus();
        q.myName.SelectAll();
        q.myClose.IsDefault = true;

        // A set with no samples is rejected, the naming dialog is not shown, and nothing is added.
        if (ser.Ns == 0)
        {
          this.ShowMessageAsync("Error", "No sample data to import.");
        }
        else if (q.ShowDialog() == true)
        {
          // On confirmation the set is added to the project, a history message is recorded with
          // the key pair and the Windows user name, and all_o takes the sample count.
          ser.Name = q.name;
          ser.Description = q.id;
          ser.Group = q.myGroups.Text;
          project.series.Add(ser);
          Message mess = new Message("", "", ser.Name, "imported a new sample set " + ser.Name, key[0] + "." + key[1], Environment.UserName);
          history.Add(mess);
          all_o = ser.Ns;
        }
      }
    }
  }
}

/*
 * Lets the user edit or export sample sources and constituent data of the active series
 * `aktiveserie`. Add, delete, rename and change actions all run through
 * `OnModifyConstituentNames`, which shows a `ParameterNames` grid in one of four modes and then
 * writes the edited rows back. Edits update the constituents, each sample's `Lab` array and the
 * constituent columns of `mySampleData`, which start at column index 8. After adding or changing
 * constituents, the selected tab in `TabControl_Samples` and its entry in `l_series` are removed
 * together, so the two lists stay aligned by index. Accepted edits append a `Message` to
 * `history`.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Windows.Threading;
using System.Numerics;
using System.Windows.Data;
using Ionic.Zip;
using Microsoft.Win32;
using System.Windows.Media.Media3D;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Annotations;
using System.Security.Cryptography;
using System.Security.AccessControl;
using HelixToolkit.Wpf;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using OxyPlot.Wpf;
using IronPython;
using IronPython.Hosting;
using IronPython.Compiler;
using IronPython.Runtime;
using Scripting = Microsoft.Scripting;
using MahApps.Metro;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Accord;
using Accord.Math;
using Accord.Math.Differentiation;
using Accord.Statistics;
using Accord.Statistics.Distributions.Univariate;
using RDotNet;
using Microsoft.Win32.SafeHandles;
using ClosedXML.Excel;
using MathNet.Numerics.Interpolation;
using MathNet.Numerics.LinearAlgebra.Double;
using Microsoft.Win32.TaskScheduler;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.Rendering;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Sets the source text `Sn` on either the selected samples or every sample, asking the
        /// user to choose only when not all samples are selected.
        /// </summary>
        private async void OnModifySampleSources(object sender, EventArgs e)
        {
            // Collects the `Position` of each selected sample. Positions are later used as 1-based
            // indexes into `aktiveserie.samples`.
            List<int> samples = new List<int>();
            foreach (Sample s in aktiveserie.samples)
            {
                if (s.Selected)
                    samples.Add(s.Position);
            }
            // If every sample is selected, no question is asked and all of them are edited. If
            // none are selected, the list is empty, so choosing "Selected samples" changes
            // nothing.
            if (samples.Count < aktiveserie.Ns)
            {
                var mySettings = new MetroDialogSettings()
                {
                    AffirmativeButtonText = "All samples",
                    NegativeButtonText = "Selected samples",
                    FirstAuxiliaryButtonText = "Cancel",
                };
                MessageDialogResult res = await this.ShowMessageAsync("Question", "Modify source information for ALL samples or for SELECTED samples only?\n\n" +
                    "Range of selected samples: " + String.Join(", ", samples.ToArray()),
                    MessageDialogStyle.AffirmativeAndNegativeAndSingleAuxiliary, mySettings);
                // Affirmative ("All samples") replaces the list with every position. Negative
                // keeps the selection. The Cancel button or closing the dialog returns without
                // showing the input dialog.
                if (res == MessageDialogResult.Negative || res == MessageDialogResult.Affirmative)
                {
                    if (res == MessageDialogResult.Affirmative)
                    {
                        samples = new List<int>();
                        for (int i = 0; i < aktiveserie.samples.Count; i++)
                        {
                            samples.Add(aktiveserie.samples.ElementAt(i).Position);
                        }
                    }
                }
                else
                    return;
            }
            // Reuses the generic `Question` dialog as a one-field form: unused inputs and rows are
            // hidden or collapsed to zero height, and only `myName` is left to take the new source
            // text.
            Question q = new Question();
            q.SkipLbL.Content = "Source:";
            q.mySkip.Visibility = Visibility.Hidden;
            q.myName.Visibility = Visibility.Visible;
            q.myName.Text = "";
            q.myName.Focus();
            q.StartLbL.Content = "Description:";
            q.myStart.Visibility = Visibility.Hidden;
            q.myID.Visibility = Visibility.Hidden;
            q.GroupLbL.Visibility = Visibility.Visible;
            q.myGroup.Visibility = Visibility.Visible;
            q.Title = "New source information";
            q.r01.Height = new GridLength(0);
            q.r02.Height = new GridLength(0);
            q.r03.Height = new GridLength(0);
            q.r04.Height = new GridLength(0);
            q.r05.Height = new GridLength(0);
            q.c0.Width = new GridLength(150);
            q.Height = 120;
            q.Width = 410;
            q.ListLbL.Visibility = Visibility.Hidden;
            q.ListLbL.Content = "Sample sets in project:";
            q.ListLbL.Margin = new Thickness(0, 10, 5, 5);
            q.myListSC.Visibility = Visibility.Hidden;
            q.myListSC.Margin = new Thickness(0, 10, 5, 5);
            q.checkname = false;
            // The text is applied only when the dialog returns true. An empty text is still
            // written to every chosen sample.
            if (q.ShowDialog() == true)
            {
                for (int i = 0; i < samples.Count; i++)
                {
                    // Position p maps to list index p-1. For example, position 3 updates
                    // `aktiveserie.samples[2]`.
                    Sample s = aktiveserie.samples[samples[i] - 1];
                    s.Sn = q.myName.Text;
                }
            }
        }
        private void OnExportConstituent(object sender, EventArgs e)
        {
            OnExportConstituent(0);
        }
        private void OnExportConstituentXLS(object sender, EventArgs e)
        {
            OnExportConstituent(1);
        }
        /// <summary>
        /// With flag 0, builds a separator-delimited table and puts it on the clipboard. Any other
        /// flag writes an .xlsx file chosen by the user. Both layouts share the same columns:
        /// position, name, then one column per constituent.
        /// </summary>
        private void OnExportConstituent(int flag)
        {
            if (flag == 0)
            {
                Clipboard.Clear();
                // The header line holds "Pos.", "Name" and one "Name [Unit]" entry per
                // constituent. Every line, header included, ends with a trailing separator before
                // the newline.
                string s = "Pos." + separator + "Name" + separator;
                for (int c = 0; c < aktiveserie.Nc; c++)
                {
                    s += aktiveserie.constituents[c].Name + " [" + aktiveserie.constituents[c].Unit + "]" + separator;
                }
                s = s + "\n";
                for (int i = 0; i < aktiveserie.samples.Count; i++)
                {
                    // The position column is the 1-based list order (i + 1), not the sample's own
                    // `Position` value.
                    s = s + (i + 1).ToString() + separator;
                    Sample t = aktiveserie.samples.ElementAt(i);
                    s = s + t.Name + separator;
                    for (int j = 0; j < aktiveserie.Nc; j++)
                    {
                        // A value within 0.001 of `miss` counts as missing and is written as a
                        // single space. Other values get three decimals, so 12.34567 becomes
                        // "12.346".
                        if (Math.Abs(t.Lab[j] - miss) > 0.001)
                        {
                            s = s + t.Lab[j].ToString("0.000") + separator;
                        }
                        else
                            s = s + " " + separator;
                    }
                    s = s + "\n";
                }
                // The whole table is placed on the clipboard as one string after the loop
                // finishes.
                Clipboard.SetDataObject(s);
            }
            else
            {
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.Filter = "Excel Spreadsheet|*.xlsx";
                dlg.InitialDirectory = pathname;
                dlg.CheckFileExists = false;
                dlg.FileName = aktiveserie.Name;
                if (dlg.ShowDialog() == true)
                {
                    // Any existing file at the chosen path is deleted first, so a new workbook is
                    // written in its place.
                    FileInfo fi = new FileInfo(dlg.FileName);
                    if (fi.Exists)
                        fi.Delete();

                    var workbook = new XLWorkbook();
                    var worksheet = workbook.Worksheets.Add("Lab data");

                    //meta data
                    worksheet.Cell(2, 1).Value = "Pos";
                    worksheet.Cell(2, 1).Style.Font.Bold = true;
                    worksheet.Cell(2, 2).Value = "Name";
                    worksheet.Cell(2, 2).Style.Font.Bold = true;
                    // Row 1 stays empty, headers are on row 2 and data starts on row 3. The freeze
                    // keeps the first three rows and the first three columns in view while
                    // scrolling.
                    worksheet.SheetView.Freeze(3, 3);
                    for (int c = 0; c < aktiveserie.Nc; c++)
                    {
                        worksheet.Cell(2, 3 + c).Value = aktiveserie.constituents.ElementAt(c).Name + " [" + aktiveserie.constituents.ElementAt(c).Unit + "]";
                        worksheet.Cell(2, 3 + c).Style.Font.Bold = true;
                    }
                    for (int i = 0; i < aktiveserie.samples.Count; i++)
                    {
                        // Sample i goes to row 3 + i. For example, the second sample (i = 1) lands
                        // on row 4, with constituent j in column 3 + j.
                        worksheet.Cell(3 + i, 1).Value = i + 1;
                        Sample s = aktiveserie.samples.ElementAt(i);
                        worksheet.Cell(3 + i, 2).Value = s.Name;
                        for (int j = 0; j < aktiveserie.Nc; j++)
                        {
                            // Missing values (within 0.001 of `miss`) leave the cell empty.
                            // Present values are stored as numbers with a three-decimal display
                            // format.
                            if (Math.Abs(s.Lab[j] - miss) > 0.001)
                            {
                                worksheet.Cell(3 + i, 3 + j).Value = s.Lab[j];
                                worksheet.Cell(3 + i, 3 + j).Style.NumberFormat.Format = "0.000";
                            }
                        }
                    }
                    workbook.SaveAs(dlg.FileName);
                }
            }
            OnInformation("Constituent data exported.");
        }
        private void OnModifyConstituentNames(object sender, EventArgs e)
        {
            OnModifyConstituentNames(0);
        }
        /// <summary>
        /// Mode `neu` chooses the action: 0 edits names, units, flags and annotations; 1 adds
        /// constituents; 2 changes constituents, with lab data moving by name; -1 marks
        /// constituents for deletion. For -1 the grid is returned to the caller once the dialog is
        /// accepted. After modes 0, 1 and 2 are applied, or on cancel, the result is null.
        /// </summary>
        private DataGrid OnModifyConstituentNames(int neu)
        {
            // Edit, delete and change need at least one existing constituent. Mode 1 continues
            // even when the series has none, so a first constituent can be added.
            if (neu == 0 && aktiveserie.Nc == 0)
            {
                OnInformation("No constituent data in the sample set.\n\nNo names or units to modify.");
                return null;
            }
            else if (neu == -1 && aktiveserie.Nc == 0)
            {
                OnInformation("No constituent data in the sample set.");
                return null;
            }
            else if (neu == 2 && aktiveserie.Nc == 0)
            {
                OnInformation("No constituent data in the sample set.");
                return null;
            }
            ParameterNames p = new ParameterNames();
            p.Grid.AutoGenerateColumns = false;
            ObservableCollection<Constituent2> c2 = new ObservableCollection<Constituent2>();
            // Only edit mode copies annotations into the rows. A null annotation is first set to
            // an empty string, so the `Replace` call made when saving has a string to work on.
            if (neu == 0)
            {
                for (int c = 0; c < aktiveserie.constituents.Count; c++)
                {
                    if (aktiveserie.constituents[c].Annotation == null)
                        aktiveserie.constituents[c].Annotation = "";
                    c2.Add(new Constituent2(c + 1, aktiveserie.constituents[c].Name, aktiveserie.constituents[c].Unit, aktiveserie.constituents[c].Active,
                        aktiveserie.constituents[c].Categorical, aktiveserie.constituents[c].Annotation, false));
                }
            }
            else if (neu == 1)
            {
                // Add, change and delete modes each set their own flag on the dialog before rows
                // are built. The last constructor argument is true for add and change and false
                // for delete.
                p.neu = true;
                for (int c = 0; c < aktiveserie.constituents.Count; c++)
                c2.Add(new Constituent2(c + 1, aktiveserie.constituents[c].Name, aktiveserie.constituents[c].Unit, aktiveserie.constituents[c].Active,
                        aktiveserie.constituents[c].Categorical, true));
            }
            else if (neu == 2)
            {
                p.change = true;
                for (int c = 0; c < aktiveserie.constituents.Count; c++)
                    c2.Add(new Constituent2(c + 1, aktiveserie.constituents[c].Name, aktiveserie.constituents[c].Unit, aktiveserie.constituents[c].Active,
                        aktiveserie.constituents[c].Categorical, true));
            }
            else if (neu == -1)
            {
                p.delete = true;
                for (int c = 0; c < aktiveserie.constituents.Count; c++)
                    c2.Add(new Constituent2(c + 1, aktiveserie.constituents[c].Name, aktiveserie.constituents[c].Unit, aktiveserie.constituents[c].Active,
                        aktiveserie.constituents[c].Categorical, false));
            }

            p.Grid.ItemsSource = c2;
            p.OnDisplay();
            if (p.ShowDialog() == true)
            {
                // In delete mode nothing is changed here. A history entry is logged and the grid
                // is handed back, so `OnConstituentDelete` can read each row's `Delete` flag.
                if (neu < 0)
                {
                    Message m = new Message("", "", aktiveserie.Name, "deleted constituent in serie " + aktiveserie.Name, key[0] + "." + key[1], Environment.UserName);
                    history.Add(m);
                    return p.Grid;
                }
                if (neu == 0)
                {
                    // Rows are read back by index, so row c is assumed to still describe
                    // constituent c.
                    for (int c = 0; c < aktiveserie.constituents.Count; c++)
                    {
                        aktiveserie.constituents.ElementAt(c).Name = ((ObservableCollection<Constituent2>)p.Grid.ItemsSource)[c].Name;
                        aktiveserie.constituents.ElementAt(c).Unit = ((ObservableCollection<Constituent2>)p.Grid.ItemsSource)[c].Unit;
                        aktiveserie.constituents.ElementAt(c).Active = ((ObservableCollection<Constituent2>)p.Grid.ItemsSource)[c].Active;
                        aktiveserie.constituents.ElementAt(c).Categorical = ((ObservableCollection<Constituent2>)p.Grid.ItemsSource)[c].Categorical;
                        // A literal backslash followed by n, as typed in the grid, becomes a real
                        // line break in the stored annotation.
                        aktiveserie.constituents.ElementAt(c).Annotation = ((ObservableCollection<Constituent2>)p.Grid.ItemsSource)[c].Annotation.Replace(@"\n", "\n");
                        // Constituent c is shown in sample-grid column 8 + c. For example, c = 2
                        // uses column 10. Categorical constituents get a header without a unit.
                        if (aktiveserie.constituents.ElementAt(c).Categorical)
                            mySampleData.Columns[8 + c].Header = ((ObservableCollection<Constituent2>)p.Grid.ItemsSource)[c].Name + "\n";
                        else
                            mySampleData.Columns[8 + c].Header = ((ObservableCollection<Constituent2>)p.Grid.ItemsSource)[c].Name + "\n[" +
                            ((ObservableCollection<Constituent2>)p.Grid.ItemsSource)[c].Unit + "]";
                    }
                    Message m = new Message("", "", aktiveserie.Name, "modified constituents in serie " + aktiveserie.Name, key[0] + "." + key[1], Environment.UserName);
                    history.Add(m);
                }
                else if (neu == 1)
                {
                    // Grid rows from index `aktiveserie.Nc` onward are taken as the rows added in
                    // the dialog. Each one becomes a constituent, a `Lab` slot and a bound column.
                    for (int c = aktiveserie.Nc; c < p.Grid.Items.Count; c++)
                    {
                        ObservableCollection<Constituent2> c2x = (ObservableCollection<Constituent2>)p.Grid.ItemsSource;
                        // The grid's 1-based `Pos` is stored 0-based on the new constituent.
                        aktiveserie.constituents.Add(new Constituent(c2x[c].Pos - 1, c2x[c].Name, c2x[c].Unit, c2x[c].Active,
                            c2x[c].Categorical, c2x[c].Annotation));
                        for (int i = 0; i < aktiveserie.samples.Count; i++)
                        {
                            // Every sample's `Lab` array grows by one entry, initialised to 0, so
                            // the binding to `Lab[c]` below has a value to show.
                            List<float> labs = aktiveserie.samples.ElementAt(i).Lab.ToList();
                            labs.Add(0);
                            System.Linq.Enumerable.ElementAt(aktiveserie.samples, i).Lab = labs.ToArray();
                        }
                        DataGridTextColumn data = new DataGridTextColumn();
                        // Row c is the position of the new constituent, so this binds to Lab[c],
                        // the value appended above.
                        Binding xb = new Binding("Lab[" + c.ToString() + "]");
                        // Categorical columns show whole numbers. Others use the default result
                        // decimals, e.g. a `DecimalsResults` of 3 gives the format "N3".
                        if (c2x[c].Categorical)
                        {
                            xb.StringFormat = "{0:0}";
                            xb.Converter = new DecimalConverter0();
                        }
                        else
                        {
                            xb.StringFormat = "N" + defaults.ElementAt(0).DecimalsResults.ToString();
                            xb.Converter = new DecimalConverter(defaults[0].DecimalsResults);
                        }
                        // Two-way binding with `PropertyChanged` writes each cell edit straight
                        // back into the sample's `Lab` array.
                        xb.Mode = BindingMode.TwoWay;
                        xb.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                        data.Binding = xb;
                        if (c2x[c].Categorical)
                            data.Header = c2x[c].Name + "\n";
                        else
                            data.Header = c2x[c].Name + "\n[" + c2x[c].Unit + "]";
                        data.Width = (double)80.0;
                        data.CellStyle = newCellStyle("Lab[" + c.ToString() + "]", defaults[0].DecimalsResults);
                        mySampleData.Columns.Add(data);
                    }
                    mySampleData.AutoGenerateColumns = false;
                    mySampleData.ItemsSource = aktiveserie.samples;
                    // With several tabs, the selected tab is removed and the tab before it is
                    // selected. If the first tab was removed, the tab that moved into position 0
                    // is selected instead.
                    if (TabControl_Samples.Items.Count > 1)
                    {
                        int count = 0;
                        // Scanning from last to first leaves `count` at the lowest index of any
                        // selected tab.
                        for (int i = TabControl_Samples.Items.Count; i > 0; i--)
                        {
                            TabItem tb = (TabItem)TabControl_Samples.Items.GetItemAt(i - 1);
                            if (tb.IsSelected)
                            {
                                count = i - 1;
                            }
                        }
                        // The tab and its `l_series` entry are removed at the same index, so the
                        // two lists stay aligned.
                        TabControl_Samples.Items.RemoveAt(count);
                        l_series.RemoveAt(count);
                        if (count > 0)
                            ((TabItem)TabControl_Samples.Items.GetItemAt(count - 1)).IsSelected = true;
                        else
                            ((TabItem)TabControl_Samples.Items.GetItemAt(count)).IsSelected = true;
                    }
                    else
                    {
                        // With a single tab, that tab and its series entry are removed.
                        TabControl_Samples.Items.RemoveAt(0);
                        l_series.RemoveAt(0);
                    }
                    OnProjectSeriesMouseUp();
                    OnLabSelect();
                    Message m = new Message("", "", aktiveserie.Name, "added constituent in serie " + aktiveserie.Name, key[0] + "." + key[1], Environment.UserName);
                    history.Add(m);
                }
                else if (neu == 2)
                {
                    // Keeps the series being edited so its group and name can be found in
                    // `myProjectSeries` after the tabs are rebuilt.
                    Serie s = aktiveserie;
                    // Takes a snapshot of the names and lab values before anything is changed. Lab
                    // columns are then copied from this snapshot, so overwriting one column in
                    // place cannot destroy data another row still needs.
                    Spectra spcnew = Serie2spc(aktiveserie);
                    for (int i = 0; i < spcnew.nc; i++)
                    {
                        for (int j = 0; j < aktiveserie.Nc; j++)
                        {
                            // A row takes the lab data of the old constituent whose name it now
                            // carries. Example: with old names A and B, renaming row 0 to "B"
                            // copies snapshot column 1 into `Lab[0]` for every sample. A row whose
                            // name matches no old name keeps its data and properties unchanged.
                            if (((ObservableCollection<Constituent2>)p.Grid.ItemsSource)[i].Name == spcnew.const_name[j])
                            {
                                aktiveserie.constituents.ElementAt(i).Name =
                                    ((ObservableCollection<Constituent2>)p.Grid.ItemsSource)[i].Name;
                                aktiveserie.constituents.ElementAt(i).Unit =
                                    ((ObservableCollection<Constituent2>)p.Grid.ItemsSource)[i].Unit;
                                aktiveserie.constituents.ElementAt(i).Active =
                                    ((ObservableCollection<Constituent2>)p.Grid.ItemsSource)[i].Active;
                                aktiveserie.constituents.ElementAt(i).Categorical =
                                    ((ObservableCollection<Constituent2>)p.Grid.ItemsSource)[i].Categorical;
                                aktiveserie.constituents.ElementAt(i).Annotation =
                                    ((ObservableCollection<Constituent2>)p.Grid.ItemsSource)[i].Annotation;
                                // Lab values are copied for every sample in the snapshot, sample
                                // by sample, from column j into slot i.
                                for (int l = 0; l < spcnew.ns; l++)
                                {
                                    aktiveserie.samples.ElementAt(l).Lab[i] = spcnew.l_lab[l, j];
                                }
                            }
                        }
                    }
                    // Rebuilds `spc` from the updated series once all rows are applied.
                    spc = Serie2spc(aktiveserie);
                    if (TabControl_Samples.Items.Count > 1)
                    {
                        int count = 0;
                        for (int i = TabControl_Samples.Items.Count; i > 0; i--)
                        {
                            TabItem tb = (TabItem)TabControl_Samples.Items.GetItemAt(i - 1);
                            if (tb.IsSelected)
                                count = i - 1;
                        }
                        TabControl_Samples.Items.RemoveAt(count);
                        l_series.RemoveAt(count);
                        if (count > 0)
                            ((TabItem)TabControl_Samples.Items.GetItemAt(count - 1)).IsSelected = true;
                        else
                            ((TabItem)TabControl_Samples.Items.GetItemAt(count)).IsSelected = true;
                    }
                    else
                    {
                        TabControl_Samples.Items.RemoveAt(0);
                        l_series.RemoveAt(0);
                    }

                    // When the project list is grouped, finds the group named after the edited
                    // series' group and the item with the series' name, makes it current and runs
                    // the selection handlers for it.
                    if (myProjectSeries.Items.Groups != null)
                    {
                        for (int i = 0; i < myProjectSeries.Items.Groups.Count; i++)
                        {
                            object x1 = myProjectSeries.Items.Groups.ElementAt(i);
                            if ((x1 as CollectionViewGroup).Name as string == s.Group)
                            {
                                for (int j = 0; j < (x1 as CollectionViewGroup).ItemCount; j++)
                                {
                                    object x2 = (x1 as CollectionViewGroup).Items[j];
                                    if ((x2 as Serie).Name == s.Name)
                                    {
                                        myProjectSeries.CurrentItem = x2;
                                        OnProjectSeriesMouseUp();
                                        OnLabSelect();
                                    }
                                }
                            }
                        }
                    }
                }
                else
                    return p.Grid;
            }
            return null;
        }
        /// <summary>
        /// Runs add mode, then rebinds the sample grid and refreshes the project list and lab view.
        /// These steps also run when the dialog was cancelled.
        /// </summary>
        private void OnConstituentAdd(object sender, EventArgs e)
        {
            OnModifyConstituentNames(1);
            mySampleData.AutoGenerateColumns = false;
            mySampleData.ItemsSource = aktiveserie.samples;
            myProjectSeries.Items.Refresh();
            OnLabSelect();
        }
        private void OnConstituentDelete(object sender, EventArgs e)
        {
            // A null result means there were no constituents or the dialog was cancelled.
            DataGrid p = OnModifyConstituentNames(-1);
            if (p == null)
                return;
            int n = 0;
            // Rows are checked from last to first. Each deletion shifts only the slots after it,
            // so the rows still to be checked keep their original indexes.
            for (int x = aktiveserie.constituents.Count; x > 0; x--)
            {
                if (((ObservableCollection<Constituent2>)p.ItemsSource)[x - 1].Delete)
                {
                    String y = aktiveserie.constituents.ElementAt(x - 1).Name;
                    // Removes slot x-1 by copying every later constituent and its lab column one
                    // position down. Afterwards the last slot holds a duplicate and is dropped
                    // below. Example: with 4 constituents and x-1 = 1, slots 2 and 3 move to 1 and
                    // 2, and slot 3 is removed.
                    for (int i = x - 1; i < aktiveserie.constituents.Count; i++)
                    {
                        if (i < aktiveserie.constituents.Count - 1)
                        {
                            aktiveserie.constituents.ElementAt(i).Name = aktiveserie.constituents.ElementAt(i + 1).Name;
                            aktiveserie.constituents.ElementAt(i).Unit = aktiveserie.constituents.ElementAt(i + 1).Unit;
                            aktiveserie.constituents.ElementAt(i).Active = aktiveserie.constituents.ElementAt(i + 1).Active;
                            aktiveserie.constituents.ElementAt(i).Categorical = aktiveserie.constituents.ElementAt(i + 1).Categorical;
                            aktiveserie.constituents.ElementAt(i).Annotation = aktiveserie.constituents.ElementAt(i + 1).Annotation;
                            for (int j = 0; j < aktiveserie.samples.Count; j++)
                            {
                                aktiveserie.samples.ElementAt(j).Lab[i] = aktiveserie.samples.ElementAt(j).Lab[i + 1];
                            }
                        }
                    }
                    // After the shift, the duplicate in slot `Count - 1` is removed from each
                    // `Lab` array. Arrays shorter than the constituent count are left as they are.
                    for (int j = 0; j < aktiveserie.samples.Count; j++)
                    {
                        List<float> labs = aktiveserie.samples.ElementAt(j).Lab.ToList();
                        if (labs.Count >= aktiveserie.constituents.Count)
                        {
                            labs.RemoveAt(aktiveserie.constituents.Count - 1);
                            aktiveserie.samples.ElementAt(j).Lab = labs.ToArray();
                        }
                    }
                    // The last `Constituent` object is dropped; its contents were already copied
                    // one slot down.
                    aktiveserie.constituents.RemoveAt(aktiveserie.constituents.Count - 1);
                    // `n` counts how many constituents were removed.
                    n++;
                }
            }
            
            // All constituent columns are rebuilt. Everything past the first 8 fixed columns is
            // removed, starting from the end.
            for (int x = mySampleData.Columns.Count; x > 8; x--)
                mySampleData.Columns.RemoveAt(x - 1);
            // Adds one column per remaining constituent, bound to `Lab[x]`. The header always
            // includes the unit, including for categorical constituents.
            for (int x = 0; x < aktiveserie.constituents.Count; x++)
            {
                DataGridTextColumn data = new DataGridTextColumn();
                Binding xb = new Binding("Lab[" + x.ToString() + "]");
                xb.Converter = new DecimalConverter(defaults[0].DecimalsResults);
                data.Binding = xb;
                data.Header = aktiveserie.constituents.ElementAt(x).Name + "\n[" + aktiveserie.constituents.ElementAt(x).Unit + "]";
                data.Width = (double)80.0;
                data.CellStyle = newCellStyle("Lab[" + x.ToString() + "]", defaults[0].DecimalsResults);
                mySampleData.Columns.Add(data);
                // Each rebuilt column is added hidden.
                data.Visibility = Visibility.Hidden;
            }
            mySampleData.AutoGenerateColumns = false;
            mySampleData.ItemsSource = aktiveserie.samples;
            myProjectSeries.Items.Refresh();
            OnLabSelect();
        }
        /// <summary>
        /// Runs change mode, where each constituent's lab data moves with its name.
        /// </summary>
        private void OnConstituentChange(object sender, EventArgs e)
        {
            OnModifyConstituentNames(2);
        }
    }
}

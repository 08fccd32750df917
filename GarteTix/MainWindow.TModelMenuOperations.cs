/*
 * Handles the transfer-model commands of the main window. These are reactions to tab changes, plus
 * rename, remove, edit, copy, unselect, save, trim, reverse and average on the rows selected in
 * the myProjectTMs grid. Most handlers first test whether the grid's SelectedItem is a TModel and
 * otherwise report "No transfer model selected." through OnInformation. The actions share window
 * state: the tmodels and project.tmodels collections, the history list that receives Message
 * entries, key whose parts go into UIDs and history entries, and pathname for file dialogs.
 * Trimming only sets up the trim panel and fills the window fields spc, source, newserie and
 * newtmodel.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Net.Mail;
using System.Diagnostics;
using System.ComponentModel;
using System.Runtime.Serialization.Formatters.Binary;
using System.Linq;

using OxyPlot;
using OxyPlot.Wpf;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Annotations;
using Microsoft.Win32;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using static System.Collections.Specialized.BitVector32;
using OxyPlot.Legends;
using RDotNet;
using Accord.MachineLearning.DecisionTrees.Rules;
using Accord.IO;
using System.Collections.Concurrent;
using System.Xml.Linq;
using Accord.MachineLearning.Boosting.Learners;
using System.Windows.Controls.Primitives;

namespace GarteTix
{
    public partial class MainWindow
    {
        #region Metro TabControl IsSelectedChanged Workaround
        /// <summary>
        /// Runs on every tab change. With no tab selected it calls OnProjectOpen with null event
        /// args. Otherwise it finds the DataGrid inside the selected tab, stores it in myTMData and
        /// calls OnTMSelect.
        /// </summary>
        private void TabControl_TMs_SelChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (TabControl_TMs.SelectedItem == null)
            {
                OnProjectOpen(sender, null);
            }
            else
            {
                // The selected tab's Content must be a Grid for this cast to succeed; the null
                // check below only covers a tab with no content.
                Grid grd = (Grid)((TabControl_TMs.SelectedItem as TabItem).Content);
                if (grd is null) return;
                // Every DataGrid child is assigned in turn, so with several the last one wins, and
                // with none myTMData keeps whatever it held before.
                for (int index = 0; index < grd.Children.Count; index++)
                {
                    DataGrid dtgrid = grd.Children[index] as DataGrid;
                    if (dtgrid != null) myTMData = dtgrid;
                }
                OnTMSelect();
            }
        }
        #endregion

        #region Transfer Model Menu Operations

        /// <summary>
        /// Reuses the generic Question dialog for renaming: myName carries the name, myID the
        /// description and myGroup the group, while the unrelated skip and start inputs are
        /// collapsed.
        /// </summary>
        private void OnTModelRename(object sender, EventArgs e)
        {
            if (myProjectTMs.SelectedItem is TModel)
            {
                // Multiple selections are rejected before any dialog opens; the message call is
                // not awaited, so the method returns at once.
                if (myProjectTMs.SelectedItems.Count > 1)
                {
                    this.ShowMessageAsync("Warning", "Please select only one transfer model to rename.");
                    return;
                }
                // After the check above this loop runs for exactly one model.
                foreach (TModel wr in myProjectTMs.SelectedItems)
                {
                    Question dialog = new Question();
                    dialog.SkipLbL.Content = "Name:";
                    dialog.mySkip.Visibility = Visibility.Collapsed;
                    dialog.myName.Visibility = Visibility.Visible;
                    dialog.myName.Text = wr.Name;
                    dialog.StartLbL.Content = "Description:";
                    dialog.myStart.Visibility = Visibility.Collapsed;
                    dialog.myID.Visibility = Visibility.Visible;
                    dialog.myID.Text = wr.Description;
                    dialog.GroupLbL.Visibility = Visibility.Visible;
                    dialog.myGroup.Visibility = Visibility.Visible;
                    dialog.myGroup.Text = wr.Group;
                    dialog.Title = "Rename model";
                    // Name, description and group are written back only when the dialog returns
                    // true; cancelling leaves all three unchanged and reports the abort.
                    if ((bool)dialog.ShowDialog())
                    {
                        wr.Name = dialog.myName.Text;
                        wr.Description = dialog.myID.Text;
                        wr.Group = dialog.myGroup.Text;
                    }
                    else
                    {
                        OnInformation("Renaming aborted.");
                    }
                }
                // Refresh makes the grid re-read the edited properties, which it would otherwise
                // keep showing in their old form.
                myProjectTMs.Items.Refresh();

            }
            else OnInformation("No transfer model selected.");
        }

        private void OnTModelRemove(object sender, EventArgs e)
        {
            OnTModelRemove();
        }

        /// <summary>
        /// Asks about each selected model in turn with a Yes/No dialog. It removes each confirmed
        /// model from tmodels and adds a history Message recording the removal under the key parts
        /// and the current Windows user name.
        /// </summary>
        private async void OnTModelRemove()
        {
            // The selection is copied first so the loop walks a fixed list while tmodels is being
            // changed.
            ObservableCollection<TModel> selectedModels = new ObservableCollection<TModel>();
            if (myProjectTMs.SelectedItem is TModel)
            {
                // HOWTO: Show a dialog with two buttons
                foreach (TModel wr in myProjectTMs.SelectedItems)
                {
                    selectedModels.Add(wr);
                }
                int i = 0;
                while (i<selectedModels.Count) {
                    var mySettings = new MetroDialogSettings()
                    {
                        AffirmativeButtonText = "Yes",
                        NegativeButtonText = "No"
                    };
                    var outt = "Shall the model '" + selectedModels.ElementAt(i).Name + "' be removed permanently from the project?";
                    // Awaiting each dialog makes the confirmations appear one after another, in
                    // selection order.
                    var res = await this.ShowMessageAsync("Transfer model " + selectedModels.ElementAt(i).Name, outt, MessageDialogStyle.AffirmativeAndNegative, mySettings);
                    if (res == MessageDialogResult.Affirmative)
                    {
                        TModel modelToDelete = selectedModels.ElementAt(i);
                        tmodels.Remove(modelToDelete);

                        // create history message
                        Message msg = new Message(modelToDelete.Name, "", "", "removed Tmodel " + modelToDelete.Name, key[0] + "." + key[1], System.Environment.UserName);
                        history.Add(msg);
                    } 
                    // The index advances whatever the answer, so "No" simply skips that model.
                    i++;
                }
            }
            else OnInformation("No transfer model selected.");
        }

        private void OnTModelEdit(object sender, EventArgs e)
        {
            OnTModelEdit();
        }
        /// <summary>
        /// Puts keyboard focus on the column-1 cell of the selected row so the user can start
        /// editing there.
        /// </summary>
        private void OnTModelEdit()
        {
            if (myProjectTMs.SelectedItem is TModel)
            {
                // a silly workaround to get the element that is under the selected row
                FrameworkElement feDGC = myProjectTMs.Columns[1].GetCellContent(myProjectTMs.SelectedItem);
                DataGridCell dgc = feDGC?.Parent as DataGridCell;
                if (dgc != null)
                {
                    dgc.Focus();
                }
            }
            else OnInformation("No transfer model selected.");
        }

        private void OnTModelCopy(object sender, EventArgs e)
        {
            OnTModelCopy();
        }

        /// <summary>
        /// Appends a deep clone of every selected model to tmodels, adds " (Copy)" to its name and,
        /// if the original had a UID, gives the clone a fresh one.
        /// </summary>
        private void OnTModelCopy()
        {
            // The selection is snapshotted because adding to tmodels while enumerating
            // SelectedItems directly could change that collection.
            ObservableCollection<TModel> selectedModels = new ObservableCollection<TModel>();
            if (myProjectTMs.SelectedItem is TModel)
            {
                foreach (TModel wr in myProjectTMs.SelectedItems)
                {
                    selectedModels.Add(wr);
                }
                for (int m = 0; m < selectedModels.Count; m++)
                {
                    // DeepClone gives the copy its own arrays, so later edits to the copy do not
                    // touch the original.
                    tmodels.Add(Serializer.DeepClone(selectedModels.ElementAt(m)));
                    // The clone was just appended, so index Count - 1 addresses it; for example
                    // "Model A" becomes "Model A (Copy)".
                    tmodels.ElementAt(tmodels.Count - 1).Name = tmodels.ElementAt(tmodels.Count - 1).Name + " (Copy)";
                    // The new UID is a timestamp in yyyyMMdd-HHmmss- form, then the new name, a
                    // dash and key[1]; clones of models without a UID keep null.
                    if (tmodels.ElementAt(tmodels.Count - 1).UID != null)
                        tmodels.ElementAt(tmodels.Count - 1).UID = string.Format("{0:yyyyMMdd-HHmmss-}", DateTime.Now) + tmodels.ElementAt(tmodels.Count - 1).Name + "-" + key[1];
                }
            }
            else OnInformation("No transfer model selected.");
        }

        private void OnTModelUnselect(object sender, EventArgs e)
        {
            OnTModelUnselect();
        }
        /// <summary>
        /// Clears the grid selection; any exception is caught and discarded.
        /// </summary>
        private void OnTModelUnselect()
        {
            try
            {
                myProjectTMs.UnselectAll();
            }
            catch (Exception ex) { string msg = ex.Message; }
        }

        /// <summary>
        /// Save selected transfer models to STD or Tmodel file
        /// </summary>

        private void OnTModelSaveToFile(object sender, EventArgs e)
        {

            // For each selected model, opens its own save dialog and writes either an STD file or
            // a serialized .Tmodel file, chosen by the extension the user picks.
            if (myProjectTMs.SelectedItem is TModel)
            {
                foreach (TModel wr in myProjectTMs.SelectedItems)
                {
                    SaveFileDialog dlg = new SaveFileDialog();
                    // The order of tests matters: a model whose Sq values sum to zero is offered
                    // both formats whatever its UID; otherwise a null UID allows only .std and any
                    // other UID only .Tmodel.
                    if (wr.Sq.Sum() == 0) dlg.Filter = "Alligator Transfer Model Files|*.Tmodel|ISI STD Files|*.std"; // ISI standard
                    else if (wr.UID == null) dlg.Filter = "ISI STD Files|*.std"; // ISI standard
                    else dlg.Filter = "Alligator Transfer Model Files|*.Tmodel"; // Calibration model
                    dlg.InitialDirectory = pathname;
                    dlg.FileName = wr.Name;
                    dlg.CheckFileExists = false;

                    if (dlg.ShowDialog() == true)
                    {
                        // The extension is compared in lower case, so ".STD" or ".Tmodel" typed in
                        // any case selects the matching writer.
                        if (dlg.FileName.ToLower().EndsWith(".std"))
                        {
                            Spectra spc = new Spectra();
                            spc.sw = wr.Sw;
                            spc.ew = wr.Ew;
                            spc.nw = wr.Nw;
                            spc.nw1 = wr.Dc;
                            spc.fileid = wr.Name;
                            spc.sn = wr.Sn;
                            spc.mn = wr.Mn;

                            // write standard file:
                            // first column: bias (difference between two instruments), second column: slope (ratio between two instruments)
                            spc.std = new float[3, spc.nw];
                            for (int i = 0; i < spc.nw; i++)
                                spc.std[0, i] = (float)wr.Bias[i];
                            for (int i = 0; i < spc.nw; i++)
                                spc.std[1, i] = (float)wr.Slope[i];
                            // By default the index row is simply 0 to nw-1.
                            for (int i = 0; i < spc.nw; i++)
                                spc.std[2, i] = i;
                            // With a split detector the index restarts at zero at position nw1;
                            // for example nw = 6 and nw1 = 2 give indexes 0, 1, 0, 1, 2, 3.
                            if (spc.nw1 > 0) // some diodes may be overlaid by detector cap construction
                            {
                                for (int i = 0; i < spc.nw1; i++)
                                    spc.std[2, i] = i;
                                for (int i = spc.nw1; i < spc.nw; i++)
                                    spc.std[2, i] = i - spc.nw1;
                            }
                            spc.writeSTD(dlg.FileName);
                        }
                        else if (dlg.FileName.ToLower().EndsWith(".tmodel"))
                            SerializeObject(dlg.FileName, wr);
                    }
                }
            }
            else OnInformation("No transfer model selected.");
            
        }



        /// <summary>
        /// Interactively trim transfer model
        /// </summary>
        /// 
        private void OnTModelTrim(object sender, EventArgs e)
        {
            // Opens the interactive trim panel for the selected model. It resets the panel's
            // controls, fills the source, group and target lists, plots the model's bias, and
            // prepares spc, source and newtmodel from it.
            if (myProjectTMs.SelectedItem is TModel)
            {

                // Types containing "additive", "multiplicative" or "quadratic" pass; any other
                // type is refused unless PETER is true and the type contains "ISI".
                if(!(myProjectTMs.SelectedItem as TModel).Type.Contains("additive") &&
                    !(myProjectTMs.SelectedItem as TModel).Type.Contains("multiplicative") &&
                    !(myProjectTMs.SelectedItem as TModel).Type.Contains("quadratic") ) {
                    if (PETER && (myProjectTMs.SelectedItem as TModel).Type.Contains("ISI")) { }
                    else
                    {
                        OnWarning("Only possible for additive or mupltiplicative models.");
                        return;
                    }
                }
                TModel bmodel = myProjectTMs.SelectedItem as TModel;

                // Every trim field, label and button is cleared or hidden so nothing from an
                // earlier trim session shows; the finish button stays disabled until later steps
                // enable it.
                ClearScreen();
                myTrimLeft.Visibility = Visibility.Visible;
                myTrimGrid.Visibility = Visibility.Visible;
                myTrimFinishBtn.IsEnabled = false;
                myTrimUpdateBtn.Visibility = Visibility.Collapsed;
                TrimSw.IsReadOnly = true;
                TrimEw.IsReadOnly = true;
                TrimNw.IsReadOnly = true;
                TrimWi.IsReadOnly = true;
                TrimSw.Text = "";
                TrimEw.Text = "";
                TrimNw.Text = "";
                TrimWi.Text = "";
                TrimDc.Text = "";
                TrimSwLbl2.Content = "";
                TrimEwLbl2.Content = "";
                TrimWiLbl2.Content = "";
                TrimDcLbl2.Content = "";
                TrimExLbl.Visibility = Visibility.Collapsed;
                TrimText.Text = "";
                myTrimPreviewBtn.Visibility = Visibility.Collapsed;
                myTrimFinishBtn.IsEnabled = false;
                myTrimedPlot.Visibility = Visibility.Collapsed;

                // The source list offers every model name in alphabetical order and preselects the
                // current model.
                List<string> tlist = new List<string>();
                for (int i = 0; i < tmodels.Count; i++)
                {
                    tlist.Add(tmodels.ElementAt(i).Name);
                }
                tlist.Sort();
                TrimSource.ItemsSource = tlist;
                // The HashSet drops duplicate group names taken from series; "(any)" is added
                // first and selected before the model's own group is tried.
                HashSet<string> glist = new HashSet<string>();
                glist.Add("(any)");
                for (int i = 0; i < series.Count; i++)
                {
                    glist.Add(series.ElementAt(i).Group);
                }
                TrimSourceGroup.ItemsSource = glist;
                TrimSourceGroup.SelectedIndex = 0;
                TrimSource.SelectedValue = bmodel.Name;
                TrimSourceGroup.SelectedValue = bmodel.Group;

                try
                {
                    List<string> tsources = new List<string>();
                    // The two fixed choices precede the generated range labels, which are then
                    // sorted together with them.
                    tsources.Add(" no trim");
                    tsources.Add(" set manually");
                    for (int i = 0; i < series.Count; i++)
                    {
                        // Only series whose range differs from the model become targets: Sw or Ew
                        // differ by more than 0.001, or the point count differs.
                        if (Math.Abs(series.ElementAt(i).Sw - bmodel.Sw) > 0.001 || Math.Abs(series.ElementAt(i).Ew - bmodel.Ew) > 0.001 || series.ElementAt(i).Nw != bmodel.Nw)
                        {
                            bool listed = false;
                            // A range already produced by an earlier series with the same Sw, Ew
                            // and Nw (within 0.001) is not listed twice.
                            for (int j=0; j<i; j++) { if(Math.Abs(series.ElementAt(j).Sw-series.ElementAt(i).Sw)<0.001 && Math.Abs(series.ElementAt(j).Ew - series.ElementAt(i).Ew) < 0.001 && series.ElementAt(j).Nw == series.ElementAt(i).Nw) listed = true;  }
                            if (!listed)
                            {
                                // Point spacing of the series; for example Sw = 400, Ew = 2498 and
                                // Nw = 1050 give an increment of 2.
                                float increment = (series.ElementAt(i).Ew - series.ElementAt(i).Sw) / (series.ElementAt(i).Nw - 1);

                                // With Dc > 0 the label shows both detector segments. In the
                                // example above, Dc = 3 gives "400-404 / 406-2498" followed by the
                                // unit and point count.
                                if (series.ElementAt(i).Dc > 0) tsources.Add(series.ElementAt(i).Sw.ToString()
                                                        + "-" + (series.ElementAt(i).Sw + (series.ElementAt(i).Dc-1)*increment).ToString() + " / " + (series.ElementAt(i).Sw + series.ElementAt(i).Dc * increment).ToString() + "-" + series.ElementAt(i).Ew.ToString()
                                                                                                        + " " + bmodel.xUnit + ", " + series.ElementAt(i).Nw.ToString() + " dp");
                                else tsources.Add(series.ElementAt(i).Sw.ToString()
                                                        + "-" + series.ElementAt(i).Ew.ToString() + " " + series.ElementAt(i).xUnit + ", " + series.ElementAt(i).Nw.ToString() + " dp");
                            }
                        }
                    }
                    tsources.Sort();
                    TrimTargetCB.ItemsSource = tsources;
                    // Index 0 of the sorted list is selected as the initial target.
                    TrimTargetCB.SelectedIndex = 0;

                    // spc holds the model's bias as a single spectrum, which is what gets plotted
                    // as the original model.
                    spc = new Spectra(1, bmodel.Nw);
                    spc.l_spect = new float[1, bmodel.Nw];
                    for (int i = 0; i < bmodel.Nw; i++)
                    {
                        spc.l_spect[0, i] = (float)bmodel.Bias[i];
                    }
                    spc.ns = 1;
                    spc.sw = bmodel.Sw;
                    spc.ew = bmodel.Ew;
                    // wi is the point spacing (Ew - Sw) / (Nw - 1), the same formula used for the
                    // source label below.
                    spc.wi = (bmodel.Ew - bmodel.Sw) / (bmodel.Nw - 1);
                    spc.nw1 = bmodel.Dc;
                    TrimSourceText.Content = bmodel.Sw.ToString() + "-" + bmodel.Ew.ToString() + " " + bmodel.xUnit + ", " + bmodel.Nw.ToString() + " dp";
                    float wi1 = (bmodel.Ew - bmodel.Sw) / (bmodel.Nw - 1);
                    if (bmodel.Dc > 0) TrimSourceText.Content = bmodel.Sw.ToString() + "-" + (bmodel.Sw + (bmodel.Dc-1) * wi1).ToString() + " / " + (bmodel.Sw + bmodel.Dc * wi1).ToString() + "-" + bmodel.Ew.ToString()
                                                    + " " + bmodel.xUnit + ", " + bmodel.Nw.ToString() + " dp";
                    // source copies the model's range, point count, split, units and names into a
                    // Serie so the trim can treat the model like a data series.
                    source = new Serie();
                    source.Ew = bmodel.Ew;
                    source.Mn = bmodel.Mn;
                    source.Name = bmodel.Name;
                    source.Nw = bmodel.Nw;
                    source.Sw = bmodel.Sw;
                    source.Dc = bmodel.Dc;
                    source.xUnit = bmodel.xUnit;
                    source.yUnit = bmodel.yUnit;
                    PaintOnCanvas(myTrimPlot, spc.l_spect, 1, spc.nw, spc.sw, spc.ew);
                    myTrimPlot.Model.Axes.ElementAt(0).Title = bmodel.xUnit;
                    myTrimPlot.Model.Axes.ElementAt(1).Title = bmodel.yUnit;
                    myTrimPlot.Model.Title = "Original Transfer model (additive part)";
                    myTrimedPlot.Visibility = Visibility.Collapsed;

                    // newtmodel is a deep clone, so trimming works on a copy and the selected
                    // model stays unchanged until a result is stored.
                    newserie = null;
                    newtmodel = new TModel();
                    newtmodel = Serializer.DeepClone(bmodel);

                    // Five samples are added to source in a fixed order: Bias, Slope, Sq, R2, Rse.
                    Sample smpl = new Sample();
                    smpl.Spect = new float[bmodel.Nw];
                    for (int i = 0; i < bmodel.Nw; i++) smpl.Spect[i] = (float)bmodel.Bias[i];
                    source.samples.Add(smpl);
                    smpl = new Sample();
                    smpl.Spect = new float[bmodel.Nw];
                    for (int i = 0; i < bmodel.Nw; i++) smpl.Spect[i] = (float)bmodel.Slope[i];
                    source.samples.Add(smpl);
                    smpl = new Sample();
                    smpl.Spect = new float[bmodel.Nw];
                    for (int i = 0; i < bmodel.Nw; i++) smpl.Spect[i] = (float)bmodel.Sq[i];
                    source.samples.Add(smpl);
                    smpl = new Sample();
                    smpl.Spect = new float[bmodel.Nw];
                    for (int i = 0; i < bmodel.Nw; i++) smpl.Spect[i] = (float)bmodel.R2[i];
                    source.samples.Add(smpl);
                    smpl = new Sample();
                    smpl.Spect = new float[bmodel.Nw];
                    for (int i = 0; i < bmodel.Nw; i++) smpl.Spect[i] = (float)bmodel.Rse[i];
                    source.samples.Add(smpl);
                }
                catch (Exception ex)
                {
                    // Any failure during setup is reported with its message and stack trace; the
                    // panel stays visible in whatever state it reached.
                    OnError(ex.Message + "\n\n" + ex.StackTrace);
                }
            }
            else OnInformation("No transfer model selected.");

        }



        /// <summary>
        /// Builds the inverse of an additive model. It clones the model, negates every bias value
        /// (0.5 becomes -0.5), swaps Sn and Mn, and adds the result to project.tmodels with a
        /// history entry.
        /// </summary>
        private void OnTModelReverse(object sender, EventArgs e)
        {
            if (myProjectTMs.SelectedItem is TModel)
            {
                // Unlike trimming, this test requires the type to equal "additive" exactly.
                if ((myProjectTMs.SelectedItem as TModel).Type != "additive")
                {
                    OnWarning("Only possible for additive or mupltiplicative models.");
                    return;
                }
                TModel bmodel = (myProjectTMs.SelectedItem as TModel);
                TModel newTModel = Serializer.DeepClone(bmodel);
                for (int i = 0; i < bmodel.Nw; i++)
                {
                    newTModel.Bias[i] = bmodel.Bias[i]*-1;
                }
                newTModel.Description = "reverse of " + bmodel.Name;
                // Swapping the two instrument names makes the clone map in the opposite direction
                // of the original.
                newTModel.Mn = bmodel.Sn;
                newTModel.Sn = bmodel.Mn;
                // The clone keeps the original name, so the fresh UID is built from that name plus
                // the timestamp and key[1]; a null UID stays null.
                if (newTModel.UID != null) newTModel.UID = string.Format("{0:yyyyMMdd-HHmmss-}", DateTime.Now) + newTModel.Name + "-" + key[1];
                project.tmodels.Add(newTModel);
                // create history message
                Message msg = new Message(newTModel.Name, newTModel.UID, "", "created a transfer model for " + newTModel.Sn + " with target " + newTModel.Mn + " of type " + newTModel.Type, key[0] + "." + key[1], System.Environment.UserName);
                history.Add(msg);
            }
            else OnInformation("No transfer model selected.");

        }

        /// <summary>
        /// Averages the bias vectors of the selected additive models into one new model. The user
        /// then names it, and it is added to project.tmodels.
        /// </summary>
        private void OnTModelsAverage(object sender, EventArgs e)
        {
            if (myProjectTMs.SelectedItem is TModel)
            {
                TModel newTModel = new TModel();
                int count = 0;
                foreach (TModel wr in myProjectTMs.SelectedItems)
                {
                    // The first model fixes the range, point count, split and instrument names;
                    // Slope starts at 1 and Sq at 0 so the result is purely additive.
                    if (count == 0)
                    {
                        // check first occurance:
                        newTModel.Sw = wr.Sw;
                        newTModel.Ew = wr.Ew;
                        newTModel.Nw = wr.Nw;
                        newTModel.Dc = wr.Dc;
                        newTModel.Name = "Average";
                        newTModel.Group = "Average";
                        newTModel.Description = "Average of transfer models: ";
                        newTModel.Sn = wr.Sn;
                        newTModel.Mn = wr.Mn;
                        newTModel.Bias = new double[newTModel.Nw];
                        newTModel.Slope = new double[newTModel.Nw];
                        newTModel.Sq = new double[newTModel.Nw];
                        for (int i = 0; i < newTModel.Nw; i++) newTModel.Slope[i] = 1;
                        for (int i = 0; i < newTModel.Nw; i++) newTModel.Sq[i] = 0;
                    }
                    // A model with nonzero Sq, or with a PDS array longer than Nw while Factors >
                    // 0, aborts the whole average before anything is added.
                    if (Math.Abs(wr.Sq.Sum()) > 0.00001 || (wr.PDS != null && wr.Factors > 0 && wr.PDS.Length > wr.Nw))
                    {
                        this.ShowMessageAsync("Error", "Transfer model needs to be of type 'additive' (single sample):\n" + wr.Name + " - " + wr.Type);
                        return;
                    }
                    if (wr.Nw == newTModel.Nw)
                    {
                        // If the selected models come from different instruments, Sn is blanked
                        // rather than naming just one of them.
                        if (newTModel.Sn != wr.Sn) newTModel.Sn = "";
                        // Biases are summed here and divided by count afterwards; for example
                        // biases 0.2 and 0.4 give (0.2 + 0.4) / 2 = 0.3.
                        for (int i = 0; i < newTModel.Nw; i++) newTModel.Bias[i] += wr.Bias[i];
                        count++;
                        newTModel.Description += wr.Name + ", ";
                    }
                    else
                    {
                        // A differing point count aborts the whole average, so no partial result
                        // is stored.
                        this.ShowMessageAsync("Warning", "Lengths of transfer models don't agree:\n" + wr.Nw.ToString() + " (" + wr.Name + ") - " + newTModel.Nw.ToString());
                        return;
                    }
                }
                if (count > 0)
                {
                    // Ns = 1 marks the result as a single-sample model; Created records the
                    // current time.
                    newTModel.Ns = 1;
                    newTModel.Created = System.DateTime.Now;
                    for (int i = 0; i < newTModel.Nw; i++) newTModel.Bias[i] = newTModel.Bias[i] / count;

                    Question dialog = new Question();
                    dialog.SkipLbL.Content = "Name:";
                    dialog.mySkip.Visibility = Visibility.Collapsed;
                    dialog.myName.Visibility = Visibility.Visible;
                    dialog.myName.Text = newTModel.Name;
                    dialog.StartLbL.Content = "Description:";
                    dialog.myStart.Visibility = Visibility.Collapsed;
                    dialog.myID.Visibility = Visibility.Visible;
                    dialog.myID.Text = newTModel.Description;
                    dialog.GroupLbL.Visibility = Visibility.Visible;
                    // The free-text group box is hidden in favour of the myGroups list, which
                    // holds an empty entry plus every trimmed group name already used in tmodels.
                    dialog.myGroup.Visibility = Visibility.Collapsed;
                    dialog.myGroups.Visibility = Visibility.Visible;
                    dialog.myGroup.Text = newTModel.Group;
                    HashSet<string> groups = new HashSet<string>();
                    groups.Add("");
                    for (int i = 0; i < tmodels.Count; i++)
                    {
                        groups.Add(tmodels.ElementAt(i).Group.Trim());
                    }
                    dialog.myGroups.ItemsSource = groups;
                    if (newTModel.Group != null) dialog.myGroups.SelectedItem = newTModel.Group;
                    else dialog.myGroups.SelectedIndex = 0;
                    dialog.Title = "Name model";
                    if ((bool)dialog.ShowDialog())
                    {
                        newTModel.Name = dialog.myName.Text;
                        newTModel.Description = dialog.myID.Text;
                        newTModel.Group = dialog.myGroups.Text;
                        // The UID joins the timestamp with Sn and Mn; when Sn was blanked the UID
                        // has an empty segment there.
                        newTModel.UID = string.Format("{0:yyyyMMdd-HHmmss-}", DateTime.Now) + newTModel.Sn + "-" + newTModel.Mn;
                        // The model is stored only when the dialog is confirmed; cancelling
                        // discards the computed average.
                        project.tmodels.Add(newTModel);
                    }

                }
            }
            else OnInformation("No transfer model selected.");
        }
    }
    #endregion
}

/*
 * Handles a click on one of several factor or submodel lists and, once the user confirms in a
 * dialog, marks the clicked factor count or submodel as the selected one on the model. The branch
 * that runs is the first visible panel in a fixed order: new PLS grid, PLS tab, new LOCAL grid,
 * LOCAL tab, new SVM grid, SVM tab, new PCA grid, PCA tab, validation output. Most branches turn
 * the list's zero-based SelectedIndex into a one-based count. They then clear Selected on every
 * factor or submodel, set it on the chosen one, and rebind grids by setting ItemsSource to null
 * and back. Branches that edit saved models (plsmodels, svmmodels, pcamodels, localmodels) find
 * them by UID and append a Message to history. The validation branch also writes the confirmed row
 * back into newValidations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using MahApps.Metro.Controls;

namespace GarteTix
{
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Only one branch runs per click, because the visibility checks form a single else-if
        /// chain. A panel earlier in the chain therefore wins if two panels are visible at once.
        /// </summary>
        private void OnFactorListChange(object sender, MouseButtonEventArgs e)
        {
            // Applies to every model selected in the new-PLS model grid, using the row clicked in
            // the factor grid.
            if (myNewPLSModelGrid.Visibility == Visibility.Visible)
            {
                // SelectedIndex is -1 when no row is selected, which gives 0 and returns at the
                // guard below. Clicking the third row (index 2) gives 3 factors, and the factor at
                // ElementAt(2) becomes the selected one.
                int newnofactors = myNewPLSModelFactorData.SelectedIndex + 1;
                if (newnofactors < 1) return;

                // Each selected model gets its own dialog. Cancel skips only that model and the
                // loop goes on to the next one.
                foreach (PLSModel model in myNewPLSModelData.SelectedItems)
                {
                    // The factor count is checked only against the lower bound. ElementAt below
                    // throws ArgumentOutOfRangeException if a model has fewer factors than the
                    // clicked row number.
                    MessageBoxResult result = System.Windows.MessageBox.Show("Set the no of factors for model " + model.Name + " to " + newnofactors.ToString() + "?", "Question", MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
                    if (result == MessageBoxResult.OK)
                    {
                        // Clearing every flag before setting one leaves exactly one factor marked
                        // Selected, which keeps the flags in line with model.Factor.
                        for (int f = 0; f < model.factors.Count; f++)
                            (model.factors.ElementAt(f)).Selected = false;
                        (model.factors.ElementAt(newnofactors - 1)).Selected = true;
                        model.Factor = newnofactors;
                        // Moves the factor grid's selection back to the row matching the stored
                        // count.
                        myNewPLSModelFactorData.SelectedIndex = model.Factor - 1;
                    }
                }
                // Setting ItemsSource to null and then reassigning it makes the grid re-read
                // newPLSModels, so the changed values show. The factor grid is left unbound here,
                // and OnNewPLSModelMouseUp is then called directly.
                myNewPLSModelData.ItemsSource = null;
                myNewPLSModelFactorData.ItemsSource = null;
                myNewPLSModelData.ItemsSource = newPLSModels;
                OnNewPLSModelMouseUp();
            }
            else if (TabControl_PLSs.Visibility == Visibility.Visible) // TabItem PLS
            {
                // Returns when no saved PLS model is selected. Otherwise the selected model is
                // kept in the aktiveplsmodel field for this branch and for other handlers.
                if (myModelData.SelectedItem as PLSModel == null) return;
                aktiveplsmodel = myModelData.SelectedItem as PLSModel;

                // Same zero-based to one-based conversion as in the new-PLS branch. An empty
                // selection (-1) returns.
                int newnofactors = myPLSFactorList.SelectedIndex + 1;
                if (newnofactors < 1) return;

                MessageBoxResult result = System.Windows.MessageBox.Show("Set the number of factors for model " + aktiveplsmodel.Name + " to " + newnofactors.ToString() + "?", "Question", MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
                if (result == MessageBoxResult.OK)
                {
                    // Finds the stored copy in plsmodels by UID and updates its factor flags. The
                    // factor table built further down reads aktiveplsmodel.factors instead.
                    for (int m = 0; m < plsmodels.Count; m++)
                    {
                        if (aktiveplsmodel.UID == plsmodels.ElementAt(m).UID)
                        {
                            for (int f = 0; f < plsmodels.ElementAt(m).factors.Count; f++)
                                (plsmodels.ElementAt(m).factors.ElementAt(f)).Selected = false;
                            (plsmodels.ElementAt(m).factors.ElementAt(newnofactors - 1)).Selected = true;

                            // The history entry records model name, UID, an empty field, the
                            // action text, key[0] and key[1] joined by a dot, and the Windows user
                            // name.
                            Message newmessage = new Message(plsmodels.ElementAt(m).Name, plsmodels.ElementAt(m).UID,
                                "", "changed no of factors to " + newnofactors.ToString(), key[0] + "." + key[1], Environment.UserName);
                            history.Add(newmessage);
                        }
                    }

                    // Builds the factor grid by hand as rows of twelve strings, one row per
                    // factor. Column 0 is the one-based factor number, and columns 2 to 11 are
                    // formatted statistics.
                    List<string[]> newfactors = new List<string[]>(0);

                    for (int f = 0; f < aktiveplsmodel.factors.Count; f++)
                    {
                        string[] tmpsample = new string[12];

                        tmpsample[0] = (f + 1).ToString() ?? "";
                        // Column 1 gets "True" only for the selected factor. Rows for other
                        // factors leave it null.
                        if ((aktiveplsmodel.factors.ElementAt(f)).Selected) tmpsample[1] = true.ToString() ?? "";
                        // "N" plus DecimalsResults builds a numeric format with grouping. With
                        // DecimalsResults 3 the format is "N3", so 1234.5678 becomes "1,234.568"
                        // under an English culture.
                        tmpsample[2] = (aktiveplsmodel.factors.ElementAt(f)).Sec.ToString("N" + defaults[0].DecimalsResults.ToString()) ?? "";
                        tmpsample[3] = (aktiveplsmodel.factors.ElementAt(f)).R2c.ToString("0.0000") ?? "";
                        tmpsample[4] = (aktiveplsmodel.factors.ElementAt(f)).Rmsecv.ToString("N" + defaults[0].DecimalsResults.ToString()) ?? "";
                        tmpsample[5] = (aktiveplsmodel.factors.ElementAt(f)).R2.ToString("0.0000") ?? "";
                        tmpsample[6] = (aktiveplsmodel.factors.ElementAt(f)).Rpd.ToString("0.0") ?? "";
                        tmpsample[7] = (aktiveplsmodel.factors.ElementAt(f)).Rer.ToString("0.0") ?? "";
                        tmpsample[8] = (aktiveplsmodel.factors.ElementAt(f)).Rmsep.ToString("N" + defaults[0].DecimalsResults.ToString()) ?? "";
                        // Mean_nH uses the outlier decimals setting rather than the results
                        // setting.
                        tmpsample[9] = (aktiveplsmodel.factors.ElementAt(f)).Mean_nH.ToString("N" + defaults[0].DecimalsOutlier.ToString()) ?? "";
                        tmpsample[10] = (aktiveplsmodel.factors.ElementAt(f)).Rep.ToString("N" + defaults[0].DecimalsResults.ToString()) ?? "";
                        tmpsample[11] = (aktiveplsmodel.factors.ElementAt(f)).Sdb.ToString("0.00") ?? "";

                        newfactors.Add(tmpsample);
                    }

                    // Factor is set and Validated is cleared, so any earlier validation summary no
                    // longer shows for the new factor count.
                    aktiveplsmodel.Factor = newnofactors;
                    aktiveplsmodel.Validated = "";

                    myPLSFactorList.ItemsSource = newfactors;

                    // Keeps the grid's source and selected row, rebinds to refresh the display,
                    // then restores the selection so the same model stays highlighted.
                    IEnumerable tmp = myModelData.ItemsSource; int idx = myModelData.SelectedIndex;
                    myModelData.ItemsSource = null;
                    myModelData.AutoGenerateColumns = false;
                    myModelData.ItemsSource = tmp;
                    myModelData.SelectedIndex = idx;
                }
            }
            else if (myNewLOCALModelGrid.Visibility == Visibility.Visible)
            {
                // The LOCAL branch needs both a model and one of its submodels selected. The
                // dialog lists the submodel's start factor, stop factor and sample count.
                LOCALModel model = myNewLOCALModelData.SelectedItem as LOCALModel;
                if (model == null) return;
                LOCALSubmodel submodel = myNewLOCALSubmodelData.SelectedItem as LOCALSubmodel;
                if (submodel == null) return;

                MessageBoxResult result = System.Windows.MessageBox.Show("Set the number of factors for LOCAL model " + model.Name + " to:" +
                    "\n\n - start factor: " + submodel.Startfactor.ToString() +
                    "\n - stop factor: " + submodel.Stopfactor.ToString() +
                    "\n - no of samples to select: " + submodel.NoSamples.ToString() + "\n?",
                    "Question", MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
                if (result == MessageBoxResult.OK)
                {
                    // On OK the model takes its NoSamples, StartFactor and StopFactor from the
                    // chosen submodel, and only that submodel stays Selected.
                    model.NoSamples = submodel.NoSamples;
                    model.StartFactor = submodel.Startfactor;
                    model.StopFactor = submodel.Stopfactor;
                    for (int m = 0; m < model.submodels.Count; m++)
                        model.submodels[m].Selected = false;
                    submodel.Selected = true;
                    // The selected index is saved before the null rebind, which clears the
                    // selection, and then put back. OnNewLOCALModelMouseUp is then called with
                    // null sender and args.
                    int selidx = myNewLOCALModelData.SelectedIndex;
                    myNewLOCALModelData.ItemsSource = null;
                    myNewLOCALSubmodelData.ItemsSource = null;
                    myNewLOCALModelData.ItemsSource = newLOCALModels;
                    myNewLOCALModelData.SelectedIndex = selidx;
                    OnNewLOCALModelMouseUp(null, null);
                }
            }
            else if (TabControl_LOCALs.Visibility == Visibility.Visible) // TabItem LOCAL
            {
                // Returns when no LOCAL model or no submodel row is selected.
                LOCALModel model = myLOCALModelList.SelectedItem as LOCALModel;
                if (model == null) return;

                int newnofactors = myLOCALSubmodelList.SelectedIndex + 1;
                if (newnofactors < 1) return;
            }
            else if (myNewSVMModelGrid.Visibility == Visibility.Visible)
            {
                // Submodel positions are one-based here too. Every SVM model selected in the grid
                // gets its own dialog for the same position.
                int newsubmodelno = myNewSVMSubmodelData.SelectedIndex + 1;
                if (newsubmodelno < 1) return;

                foreach (SVMModel model in myNewSVMModelData.SelectedItems)
                {
                    // The dialog reads Cost and Gamma of the submodel at that position before the
                    // user answers. The index must therefore exist in each selected model's
                    // submodels.
                    MessageBoxResult result = System.Windows.MessageBox.Show("Set the submodel for model " + model.Name + " to position " + newsubmodelno.ToString() + "?" +
                        "\n\nCost: " + model.submodels[newsubmodelno - 1].Cost.ToString() + "\nGamma: " + model.submodels[newsubmodelno - 1].Gamma.ToString(),
                        "Question", MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
                    if (result == MessageBoxResult.OK)
                    {
                        // Clears every submodel flag and then sets the chosen one, so exactly one
                        // submodel per model is marked.
                        for (int i = 0; i < model.submodels.Count; i++)
                            model.submodels.ElementAt(i).Selected = false;
                        model.submodels.ElementAt(newsubmodelno - 1).Selected = true;
                        myNewSVMSubmodelData.SelectedIndex = newsubmodelno - 1;
                    }
                }
                // Rebinds the model grid, restores its row, then binds the submodel grid to the
                // submodels of the model selected after the restore.
                int selidx = myNewSVMModelData.SelectedIndex;
                myNewSVMModelData.ItemsSource = null;
                myNewSVMSubmodelData.ItemsSource = null;
                myNewSVMModelData.ItemsSource = newSVMModels;
                myNewSVMModelData.SelectedIndex = selidx;
                myNewSVMSubmodelData.ItemsSource = (myNewSVMModelData.SelectedItem as SVMModel).submodels;
                OnNewSVMSubmodelMouseUp(null, null);
            }
            else if (TabControl_SVMs.Visibility == Visibility.Visible) // TabItem SVM
            {
                // The selected saved SVM model becomes aktivesvmmodel. The branch returns if it is
                // null or if no submodel row is selected.
                aktivesvmmodel = mySVMModelList.SelectedItem as SVMModel;
                if (aktivesvmmodel == null) return;

                int newnofactors = mySVMSubmodelList.SelectedIndex + 1;
                if (newnofactors < 1) return;

                // The dialog shows Cost and Gamma of the submodel at the clicked one-based
                // position.
                MessageBoxResult result = System.Windows.MessageBox.Show("Set the submodel for model " + aktivesvmmodel.Name + " to position " + newnofactors.ToString() + "?" +
                    "\n\nCost: " + aktivesvmmodel.submodels[newnofactors - 1].Cost.ToString() + "\nGamma: " + aktivesvmmodel.submodels[newnofactors - 1].Gamma.ToString(),
                    "Question", MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
                if (result == MessageBoxResult.OK)
                {
                    // Updates the stored model with the same UID and logs the change with the
                    // chosen position, Cost and Gamma.
                    for (int m = 0; m < svmmodels.Count; m++)
                    {
                        if (aktivesvmmodel.UID == svmmodels.ElementAt(m).UID)
                        {
                            for (int f = 0; f < svmmodels.ElementAt(m).submodels.Count; f++)
                                (svmmodels.ElementAt(m).submodels.ElementAt(f)).Selected = false;
                            (svmmodels.ElementAt(m).submodels.ElementAt(newnofactors - 1)).Selected = true;

                            Message newmessage = new Message(svmmodels.ElementAt(m).Name, svmmodels.ElementAt(m).UID,
                                "", "changed to submodel " + newnofactors +
                                "(Cost: " + aktivesvmmodel.submodels[newnofactors - 1].Cost.ToString() +
                                "/Gamma: " + aktivesvmmodel.submodels[newnofactors - 1].Gamma.ToString() +
                                ")",
                                key[0] + "." + key[1], Environment.UserName);
                            history.Add(newmessage);
                        }
                    }

                    // Clears the validation summary, because the chosen submodel has changed.
                    aktivesvmmodel.Validated = "";
                    mySVMSubmodelList.ItemsSource = null;
                    mySVMSubmodelList.AutoGenerateColumns = false;
                    mySVMSubmodelList.ItemsSource = aktivesvmmodel.submodels;

                    // Builds an Ns x 2 array of reference value (Lab) against predicted value
                    // (Pre) for the chosen submodel and paints it on the xy plot. The loop assumes
                    // that submodel has at least Ns samples.
                    toplot = new float[aktivesvmmodel.Ns, 2];
                    for (int s = 0; s < aktivesvmmodel.Ns; s++)
                    {
                        toplot[s, 0] = (float)(aktivesvmmodel.submodels[newnofactors - 1].samples[s].Lab);
                        toplot[s, 1] = (float)(aktivesvmmodel.submodels[newnofactors - 1].samples[s].Pre);
                    }
                    PaintValOnCanvas(mySVMxyPlot, toplot, aktivesvmmodel.Ns);
                    // A fresh array goes to the error plot. Column 1 holds the residual Pre minus
                    // Lab, so Lab 10.0 with Pre 10.4 plots at (10.0, 0.4).
                    toplot = new float[aktivesvmmodel.Ns, 2];
                    for (int s = 0; s < aktivesvmmodel.Ns; s++)
                    {
                        toplot[s, 0] = (float)(aktivesvmmodel.submodels[newnofactors - 1].samples[s].Lab);
                        toplot[s, 1] = (float)(aktivesvmmodel.submodels[newnofactors - 1].samples[s].Pre - aktivesvmmodel.submodels[newnofactors - 1].samples[s].Lab);
                    }
                    PaintValOnCanvas(mySVMxePlot, toplot, aktivesvmmodel.Ns);

                    // Refreshes the model list and keeps the highlighted row, as in the PLS tab.
                    IEnumerable tmp = mySVMModelList.ItemsSource; int idx = mySVMModelList.SelectedIndex;
                    mySVMModelList.ItemsSource = null;
                    mySVMModelList.AutoGenerateColumns = false;
                    mySVMModelList.ItemsSource = tmp;
                    mySVMModelList.SelectedIndex = idx;
                }
            }
            else if (myNewPCAModelGrid.Visibility == Visibility.Visible)
            {
                // The new-PCA factor grid shows the factors of newPCAModels[0], so only that first
                // model is changed here.
                int newnofactors = myNewPCAModelData.SelectedIndex + 1;
                if (newnofactors < 1) return;

                PCAFactor tmpsample = (PCAFactor)myNewPCAModelData.SelectedItem;

                MessageBoxResult result = System.Windows.MessageBox.Show("Set the number of factors for model " + newPCAModels[0].Name + " to " + newnofactors.ToString() + "?", "Question", MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
                if (result == MessageBoxResult.OK)
                {
                    // Clears every factor flag, sets the clicked one, and stores the count in
                    // Factor.
                    for (int f = 0; f < newPCAModels[0].factors.Count; f++)
                        (newPCAModels[0].factors.ElementAt(f)).Selected = false;
                    (newPCAModels[0].factors.ElementAt(newnofactors - 1)).Selected = true;
                    newPCAModels[0].Factor = newnofactors;
                    myNewPCAModelData.SelectedIndex = newPCAModels[0].Factor - 1;
                }
                // Rebinds the factor grid to the same factor collection and restores the selected
                // row before calling OnNewPCAModelMouseUp.
                int selidx = myNewPCAModelData.SelectedIndex;
                myNewPCAModelData.ItemsSource = null;
                myNewPCAModelData.ItemsSource = newPCAModels[0].factors;
                myNewPCAModelData.SelectedIndex = selidx;
                OnNewPCAModelMouseUp();
            }
            else if (TabControl_PCAs.Visibility == Visibility.Visible) // TabItem PCA
            {
                // Uses aktivepcamodel as it is already set. This branch does not read it from the
                // model list.
                int newnofactors = myPCAFactorList.SelectedIndex + 1;
                if (newnofactors < 1) return;

                MessageBoxResult result = System.Windows.MessageBox.Show("Set the number of factors for model " + aktivepcamodel.Name + " to " + newnofactors.ToString() + "?", "Question", MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
                if (result == MessageBoxResult.OK)
                {
                    // Updates the stored PCA model with the same UID and logs the new factor
                    // count.
                    for (int m = 0; m < pcamodels.Count; m++)
                    {
                        if (aktivepcamodel.UID == pcamodels.ElementAt(m).UID)
                        {
                            for (int f = 0; f < pcamodels.ElementAt(m).factors.Count; f++)
                                (pcamodels.ElementAt(m).factors.ElementAt(f)).Selected = false;
                            (pcamodels.ElementAt(m).factors.ElementAt(newnofactors - 1)).Selected = true;

                            Message newmessage = new Message(pcamodels.ElementAt(m).Name, pcamodels.ElementAt(m).UID,
                                "", "changed no of factors to " + newnofactors.ToString(), key[0] + "." + key[1], Environment.UserName);
                            history.Add(newmessage);
                        }
                    }

                    aktivepcamodel.Factor = newnofactors;

                    // Rebinds the factor list so the changed Selected flags show.
                    myPCAFactorList.ItemsSource = null;
                    myPCAFactorList.AutoGenerateColumns = false;
                    myPCAFactorList.ItemsSource = aktivepcamodel.factors;

                    // After the rebind the model list selects its first row (index 0), not the row
                    // that was selected before.
                    IEnumerable tmp = myPCAModelList.ItemsSource;
                    myPCAModelList.ItemsSource = null;
                    myPCAModelList.AutoGenerateColumns = false;
                    myPCAModelList.ItemsSource = tmp;
                    myPCAModelList.SelectedIndex = 0;
                }
            }
            else if (myValidationOutput.Visibility == Visibility.Visible)
            {
                // Takes one timestamp, so every Validated text written in this pass shows the same
                // date. Starting result at No means an empty selection skips the write-back below.
                DateTime now = DateTime.Now;
                MessageBoxResult result = MessageBoxResult.No;
                // endindx and startindx keep the values of the last confirmed validation row and
                // are used after the loop.
                int endindx = 0;
                int startindx = 0;

                foreach (Validation val in myValFactorList.SelectedItems)
                {
                    // A Startfactor of 0 marks a plain factor count. Any other value is a
                    // LOCAL-style range, where Factors is the stop factor.
                    if (val.Startfactor == 0) result = System.Windows.MessageBox.Show("Set the number of factors for model " + val.Name + " to " + val.Factors.ToString() + "?", "Question", MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
                    else result = System.Windows.MessageBox.Show("Set the number of factors for model " + val.Name + " to\nStart factor: " + val.Startfactor.ToString() + "\nStop factor: " + val.Factors.ToString() + "?", "Question", MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
                    if (result == MessageBoxResult.OK)
                    {
                        endindx = val.Factors;
                        startindx = val.Startfactor;
                        // A ModelSet can hold both PLS and LOCAL models, so the UID is searched in
                        // both lists.
                        if (Valmodels.SelectedItem is ModelSet)
                        {
                            for (int m = 0; m < plsmodels.Count; m++)
                            {
                                if (val.Model.UID == plsmodels.ElementAt(m).UID)
                                {
                                    for (int f = 0; f < plsmodels.ElementAt(m).factors.Count; f++)
                                        (plsmodels.ElementAt(m).factors.ElementAt(f)).Selected = false;
                                    (plsmodels.ElementAt(m).factors.ElementAt(val.Factors - 1)).Selected = true;

                                    // The summary holds series name, sample count, RMSEP rounded
                                    // to 2 places, and H and nH rounded to 1. Math.Round uses
                                    // banker's rounding by default, so an RMSEP of 0.125 shows as
                                    // 0.12.
                                    plsmodels.ElementAt(m).Validated = " " + (Valseries.SelectedItem as Serie).Name + " (n=" + (Valseries.SelectedItem as Serie).Ns.ToString() + ", RMSEP=" +
                                        Math.Round(val.RMSEP, 2) + ", H=" + Math.Round((double)val.H, 1) + ", nH=" + Math.Round((double)val.nH, 1) + " - " + now.ToShortDateString() + " - " + now.ToShortDateString() + ")\n";

                                    Message newmessage = new Message(plsmodels.ElementAt(m).Name, plsmodels.ElementAt(m).UID,
                                        "", "changed no of factors to " + val.Factors.ToString(), key[0] + "." + key[1], Environment.UserName);
                                    history.Add(newmessage);
                                }
                            }
                            for (int m = 0; m < localmodels.Count; m++)
                            {
                                if (val.Model.UID == localmodels.ElementAt(m).UID)
                                {
                                    for (int s = 0; s < localmodels.ElementAt(m).submodels.Count; s++)
                                    {
                                        localmodels.ElementAt(m).submodels.ElementAt(s).Selected = false;
                                        // A submodel is selected only when its start factor, stop
                                        // factor and sample count all match. If none match, every
                                        // submodel of that model is left unselected.
                                        if (localmodels.ElementAt(m).submodels.ElementAt(s).Startfactor == startindx &&
                                            localmodels.ElementAt(m).submodels.ElementAt(s).Stopfactor == endindx &&
                                            localmodels.ElementAt(m).submodels.ElementAt(s).NoSamples == localmodels[m].NoSamples)
                                            localmodels.ElementAt(m).submodels.ElementAt(s).Selected = true;
                                    }

                                    // The LOCAL summary has the same layout as the PLS one but
                                    // without nH.
                                    localmodels.ElementAt(m).Validated = " " + (Valseries.SelectedItem as Serie).Name + "(n=" + (Valseries.SelectedItem as Serie).Ns.ToString() + ", RMSEP=" +
                                       Math.Round(val.RMSEP, 2) + ", H=" + Math.Round((double)val.H, 1) + " - " + now.ToShortDateString() + " - " + now.ToShortDateString() + ")\n";

                                    // Start and stop changes are logged as two separate history
                                    // entries.
                                    Message newmessage = new Message(localmodels.ElementAt(m).Name, localmodels.ElementAt(m).UID,
                                        "", "changed no of start factors to " + startindx.ToString(), key[0] + "." + key[1], Environment.UserName);
                                    history.Add(newmessage);
                                    newmessage = new Message(localmodels.ElementAt(m).Name, localmodels.ElementAt(m).UID,
                                        "", "changed no of stop factors to " + endindx.ToString(), key[0] + "." + key[1], Environment.UserName);
                                    history.Add(newmessage);

                                }
                            }
                        }
                        // Handles a single PLS model chosen for validation, with the same update
                        // and logging as the PLS part of the model-set path.
                        if (ValPLSmodels.SelectedItem is PLSModel)
                        {
                            for (int m = 0; m < plsmodels.Count; m++)
                            {
                                if (val.Model.UID == plsmodels.ElementAt(m).UID)
                                {
                                    for (int f = 0; f < plsmodels.ElementAt(m).factors.Count; f++)
                                        (plsmodels.ElementAt(m).factors.ElementAt(f)).Selected = false;
                                    (plsmodels.ElementAt(m).factors.ElementAt(val.Factors - 1)).Selected = true;

                                    plsmodels.ElementAt(m).Validated = " " + (Valseries.SelectedItem as Serie).Name + "(n=" + (Valseries.SelectedItem as Serie).Ns.ToString() + ", RMSEP=" +
                                        Math.Round(val.RMSEP, 2) + ", H=" + Math.Round((double)val.H, 1) + ", nH=" + Math.Round((double)val.nH, 1) + " - " + now.ToShortDateString() + " - " + now.ToShortDateString() + ")\n";

                                    Message newmessage = new Message(plsmodels.ElementAt(m).Name, plsmodels.ElementAt(m).UID,
                                        "", "changed no of factors to " + val.Factors.ToString(), key[0] + "." + key[1], Environment.UserName);
                                    history.Add(newmessage);
                                }
                            }
                        }
                        // Handles a single LOCAL model, matching submodels on start, stop and the
                        // model's NoSamples.
                        if (ValLOCALmodels.SelectedItem is LOCALModel)
                        {
                            for (int m = 0; m < localmodels.Count; m++)
                            {
                                if (val.Model.UID == localmodels.ElementAt(m).UID)
                                {
                                    for (int s = 0; s < localmodels.ElementAt(m).submodels.Count; s++)
                                    {
                                        localmodels.ElementAt(m).submodels.ElementAt(s).Selected = false;
                                        if (localmodels.ElementAt(m).submodels.ElementAt(s).Startfactor == startindx &&
                                            localmodels.ElementAt(m).submodels.ElementAt(s).Stopfactor == endindx &&
                                            localmodels.ElementAt(m).submodels.ElementAt(s).NoSamples == localmodels.ElementAt(m).NoSamples)
                                            localmodels.ElementAt(m).submodels.ElementAt(s).Selected = true;
                                    }

                                    localmodels.ElementAt(m).Validated = " " + (Valseries.SelectedItem as Serie).Name + "(n=" + (Valseries.SelectedItem as Serie).Ns.ToString() + ", RMSEP=" +
                                       Math.Round(val.RMSEP, 2) + ", H=" + Math.Round((double)val.H, 1) + " - " + now.ToShortDateString() + " - " + now.ToShortDateString() + ")\n";

                                    Message newmessage = new Message(localmodels.ElementAt(m).Name, localmodels.ElementAt(m).UID,
                                        "", "changed no of start factors to " + startindx.ToString(), key[0] + "." + key[1], Environment.UserName);
                                    history.Add(newmessage);
                                    newmessage = new Message(localmodels.ElementAt(m).Name, localmodels.ElementAt(m).UID,
                                        "", "changed no of stop factors to " + endindx.ToString(), key[0] + "." + key[1], Environment.UserName);
                                    history.Add(newmessage);

                                }
                            }
                        }
                    }
                    else
                    {
                        // Cancel on any row ends the handler at once. Rows confirmed earlier keep
                        // their changes, but the newValidations write-back and the list refresh
                        // below are skipped.
                        return;
                    }
                }
                // Reaching here with OK means at least one row was selected and every dialog was
                // confirmed.
                if (result == MessageBoxResult.OK)
                {
                    // Position is read from the grid's SelectedItem, while endindx and startindx
                    // come from the last row confirmed in the loop above. Every candidate at that
                    // Position is first unselected.
                    for (int i = 0; i < newvValidations.Count; i++)
                    {
                        if (newvValidations.ElementAt(i).Position == (myValFactorList.SelectedItem as Validation).Position) newvValidations.ElementAt(i).Selected = false;

                        // A plain factor count matches on Position and Factors alone.
                        if ((myValFactorList.SelectedItem as Validation).Startfactor == 0)
                        {
                            if (newvValidations.ElementAt(i).Position == (myValFactorList.SelectedItem as Validation).Position && newvValidations.ElementAt(i).Factors == endindx)
                            {
                                newvValidations.ElementAt(i).Selected = true;

                                // newValidations is indexed by Position minus 1, so Position 3
                                // means entry 2. That entry is replaced by a deep copy of the
                                // matching candidate, then its old Position and Group are written
                                // back.
                                int pos = newValidations[newvValidations.ElementAt(i).Position - 1].Position;
                                string grp = newValidations[newvValidations.ElementAt(i).Position - 1].Group;
                                // Accord's DeepClone copies the object through serialization, so
                                // later edits to the candidate in newvValidations leave the stored
                                // entry unchanged.
                                newValidations[newvValidations.ElementAt(i).Position - 1] = Accord.IO.Serializer.DeepClone(newvValidations.ElementAt(i));
                                newValidations[newvValidations.ElementAt(i).Position - 1].Position = pos;
                                newValidations[newvValidations.ElementAt(i).Position - 1].Group = grp;
                            }
                        }
                        else if (ValLOCALmodels.SelectedItem is LOCALModel && (myValFactorList.SelectedItem as Validation).Startfactor > 0)
                        {
                            if (newvValidations.ElementAt(i).Position == (myValFactorList.SelectedItem as Validation).Position && newvValidations.ElementAt(i).Factors == endindx &&
                                newvValidations.ElementAt(i).Startfactor == startindx)
                            {
                                newvValidations.ElementAt(i).Selected = true;

                                int pos = newValidations[newvValidations.ElementAt(i).Position - 1].Position;
                                string grp = newValidations[newvValidations.ElementAt(i).Position - 1].Group;
                                newValidations[newvValidations.ElementAt(i).Position - 1] = Accord.IO.Serializer.DeepClone(newvValidations.ElementAt(i));
                                newValidations[newvValidations.ElementAt(i).Position - 1].Position = pos;
                                newValidations[newvValidations.ElementAt(i).Position - 1].Group = grp;
                            }
                        }
                        else if (Valmodels.SelectedItem is ModelSet && (myValFactorList.SelectedItem as Validation).Startfactor > 0)
                        {
                            if (newvValidations.ElementAt(i).Position == (myValFactorList.SelectedItem as Validation).Position && newvValidations.ElementAt(i).Factors == endindx &&
                                newvValidations.ElementAt(i).Startfactor == startindx)
                            {
                                newvValidations.ElementAt(i).Selected = true;

                                int pos = newValidations[newvValidations.ElementAt(i).Position - 1].Position;
                                string grp = newValidations[newvValidations.ElementAt(i).Position - 1].Group;
                                newValidations[newvValidations.ElementAt(i).Position - 1] = Accord.IO.Serializer.DeepClone(newvValidations.ElementAt(i));
                                newValidations[newvValidations.ElementAt(i).Position - 1].Position = pos;
                                newValidations[newvValidations.ElementAt(i).Position - 1].Group = grp;
                            }
                        }


                    }
                    // Redraws the validation list once all rows are updated.
                    OnValListShow();
                }
            }
        }
    }
}

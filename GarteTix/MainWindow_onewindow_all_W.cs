/*
 * Handles a mouse button press on one of several 3D score plots and works out which sample the
 * clicked point belongs to. The handler checks, in a fixed order, which plot canvas exists and
 * whose panel is visible, and searches only the first one that qualifies. For that plot it asks
 * the viewport for the nearest 3D point, clears the hit panel, then compares the point with each
 * sample's scores on the three factors chosen in the axis spinners. Each score is divided by the
 * square root of its factor's PLSSS or Eigenvalue before the comparison. A sample within 0.2 on
 * all three axes fills the panel with its position, name and lab values, and in some plots is also
 * selected in the sample list.
 */
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace GarteTix // MainWindow 3D
{
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Takes a mouse button event and uses e only for the cursor position, which is mapped into
        /// whichever viewport is active. It returns nothing and reports results only by writing
        /// into the hit text boxes and hit lab grids, and by changing sample list selections.
        /// </summary>
        private void On3DLMD(object sender, MouseButtonEventArgs e)
        {
            // The branches form one else-if chain, so only the first canvas that is non-null and
            // whose panel is Visible is searched. For example, if the new-PLS grid and the PCA tab
            // are both visible, only the new-PLS plot is tested. Reordering the branches changes
            // which plot wins when several are shown.
            if (canvasOn3D != null && myNewPLSModelGrid.Visibility == Visibility.Visible)
            {
                // The click is measured relative to the viewport control itself, and that position
                // is what FindNearestPoint is given.
                System.Windows.Point clickedPoint = e.GetPosition(canvasOn3D);
                Point3D? hitPoint = new Point3D();
                // The result is nullable and replaces the default point created on the line above.
                // The sample search runs only when it has a value.
                hitPoint = canvasOn3D.FindNearestPoint(clickedPoint);
                // All hit fields and the lab grid are emptied first, so a click that matches no
                // sample leaves no details from an earlier click.
                myNMPLSHitPosition.Text = "";
                myNMPLSHitSample.Text = "";
                myNMPLSHitSampleId.Text = "";
                myNMPLSHitSampleDate.Text = "";
                // Turning off automatic columns keeps the grid from building columns out of the
                // string[] rows it is later given.
                myNMPLSHitLab.AutoGenerateColumns = false;
                myNMPLSHitLab.ItemsSource = null;

                if (hitPoint.HasValue)
                {
                    // Before any match, the rounded coordinates of the clicked point go into the
                    // sample box. For example, X 1.23456 shows as 1.2346. A matching sample
                    // replaces this text with its name.
                    myNMPLSHitSample.Text = Math.Round(hitPoint.Value.X, 4) + " " + Math.Round(hitPoint.Value.Y, 4) + " " + Math.Round(hitPoint.Value.Z, 4);
                    // Get the closest point and find out which sample it is

                    // Get model index
                    int ind = myNewPLSModelData.SelectedIndex;
                    // Each of the model's Ns samples is tested, and the loop does not stop at a
                    // match, so when several samples lie within tolerance the fields end up
                    // showing the last one. The axis spinners hold one-based factor numbers, hence
                    // the minus one before indexing factors.
                    for (int i = 0; i < newPLSModels.ElementAt(ind).Ns; i++)
                    {
                        // A sample matches when its scaled score is within 0.2 of the hit on X, Y
                        // and Z alike. Each score is divided by the square root of the factor's
                        // PLSSS and cast to float before subtracting. For example, score 3.0 with
                        // PLSSS 4.0 gives 3.0 / 2 = 1.5. A hit X of 1.6 differs by 0.1 and passes,
                        // while 1.75 differs by 0.25 and fails the whole test.
                        if (Math.Abs(hitPoint.Value.X - (float)(newPLSModels.ElementAt(ind).factors.ElementAt((int)myNMPLS3Dx.Value.Value - 1).Scores.ElementAt(i) / Math.Sqrt(newPLSModels.ElementAt(ind).factors.ElementAt((int)myNMPLS3Dx.Value.Value - 1).PLSSS))) < 0.2 &&
                        Math.Abs(hitPoint.Value.Y - (float)(newPLSModels.ElementAt(ind).factors.ElementAt((int)myNMPLS3Dy.Value.Value - 1).Scores.ElementAt(i) / Math.Sqrt(newPLSModels.ElementAt(ind).factors.ElementAt((int)myNMPLS3Dy.Value.Value - 1).PLSSS))) < 0.2 &&
                        Math.Abs(hitPoint.Value.Z - (float)(newPLSModels.ElementAt(ind).factors.ElementAt((int)myNMPLS3Dz.Value.Value - 1).Scores.ElementAt(i) / Math.Sqrt(newPLSModels.ElementAt(ind).factors.ElementAt((int)myNMPLS3Dz.Value.Value - 1).PLSSS))) < 0.2)
                        {
                            // The position is shown one-based, so sample index 0 appears as 1.
                            myNMPLSHitPosition.Text = (i + 1).ToString();
                            myNMPLSHitSample.Text = newPLSModels.ElementAt(ind).samples.ElementAt(i).Name;
                            myNMPLSHitSampleId.Text = newPLSModels.ElementAt(ind).samples.ElementAt(i).Id;
                            myNMPLSHitSampleDate.Text = newPLSModels.ElementAt(ind).samples.ElementAt(i).DateTime.ToString();

                            myNMPLSHitLab.AutoGenerateColumns = false;
                            // Each lab row is a three-cell string array. Here only the constituent
                            // name and the formatted value are filled, leaving the third cell
                            // null.
                            List<string[]> myvec = new List<string[]>();
                            for (int j = 0; j < newPLSModels.ElementAt(ind).samples.ElementAt(i).Constituents.Length; j++)
                            {
                                string[] row = new string[3];
                                row[0] = newPLSModels.ElementAt(ind).samples.ElementAt(i).Constituents[j];
                                // The value is rounded to the configured number of result
                                // decimals, then formatted with the matching N format, which also
                                // adds group separators. For example, with 2 decimals 1234.567
                                // becomes 1234.57 and prints as 1,234.57 under a culture that
                                // groups with commas.
                                row[1] = Math.Round(newPLSModels.ElementAt(ind).samples.ElementAt(i).Labs[j], defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                                // Values equal to the missing-value marker miss, within 0.000001,
                                // are left out of the grid, so a sample with every value missing
                                // shows an empty grid.
                                if (Math.Abs(newPLSModels.ElementAt(ind).samples.ElementAt(i).Labs[j] - miss) > 0.000001) myvec.Add(row);
                            }
                            // A fresh list is assigned on every match, so the grid holds only the
                            // rows of the latest matching sample.
                            myNMPLSHitLab.ItemsSource = myvec;
                            // The list row at index i is selected, which relies on the list
                            // holding the model's samples in the same order as the score arrays.
                            myNewPLSModelList.UnselectAll();
                            myNewPLSModelList.SelectedItems.Add(myNewPLSModelList.Items[i]);
                        }
                    }
                }
            }
            else if (canvasPCAOn3D != null && myNewPCAModelGrid.Visibility == Visibility.Visible)
            {
                System.Windows.Point clickedPoint = e.GetPosition(canvasPCAOn3D);
                // Same steps as the PLS branch, but on the new-PCA viewport and its own hit fields
                // and grid.
                Point3D? hitPoint = new Point3D();
                hitPoint = canvasPCAOn3D.FindNearestPoint(clickedPoint);
                myNMPCAHitPosition.Text = "";
                myNMPCAHitSample.Text = "";
                myNMPCAHitSampleId.Text = "";
                myNMPCAHitSampleDate.Text = "";
                myNMPCAHitLab.AutoGenerateColumns = false;
                myNMPCAHitLab.ItemsSource = null;

                if (hitPoint.HasValue)
                {
                    myNMPCAHitSample.Text = Math.Round(hitPoint.Value.X, 4) + " " + Math.Round(hitPoint.Value.Y, 4) + " " + Math.Round(hitPoint.Value.Z, 4);

                    // Get model index
                    int ind = myNewPCAModelData.SelectedIndex;
                    // The search reads the first entry of newPCAModels for its sample count,
                    // scores, names and lab values.
                    for (int i = 0; i < newPCAModels.ElementAt(0).Ns; i++)
                    {
                        // PCA scores are scaled by the square root of the factor's Eigenvalue
                        // instead of PLSSS, with the same 0.2 tolerance per axis. For example,
                        // score -2.0 with Eigenvalue 16 gives -2.0 / 4 = -0.5.
                        if (Math.Abs(hitPoint.Value.X - (float)(newPCAModels.ElementAt(0).factors.ElementAt((int)myNMPCA3Dx.Value.Value - 1).Scores.ElementAt(i) / Math.Sqrt(newPCAModels.ElementAt(0).factors.ElementAt((int)myNMPCA3Dx.Value.Value - 1).Eigenvalue))) < 0.2 &&
                        Math.Abs(hitPoint.Value.Y - (float)(newPCAModels.ElementAt(0).factors.ElementAt((int)myNMPCA3Dy.Value.Value - 1).Scores.ElementAt(i) / Math.Sqrt(newPCAModels.ElementAt(0).factors.ElementAt((int)myNMPCA3Dy.Value.Value - 1).Eigenvalue))) < 0.2 &&
                        Math.Abs(hitPoint.Value.Z - (float)(newPCAModels.ElementAt(0).factors.ElementAt((int)myNMPCA3Dz.Value.Value - 1).Scores.ElementAt(i) / Math.Sqrt(newPCAModels.ElementAt(0).factors.ElementAt((int)myNMPCA3Dz.Value.Value - 1).Eigenvalue))) < 0.2)
                        {
                            myNMPCAHitPosition.Text = (i + 1).ToString();
                            myNMPCAHitSample.Text = newPCAModels.ElementAt(0).samples.ElementAt(i).Name;
                            myNMPCAHitSampleId.Text = newPCAModels.ElementAt(0).samples.ElementAt(i).Id;
                            myNMPCAHitSampleDate.Text = newPCAModels.ElementAt(0).samples.ElementAt(i).DateTime.ToString();

                            myNMPCAHitLab.AutoGenerateColumns = false;
                            List<string[]> myvec = new List<string[]>();
                            for (int j = 0; j < newPCAModels.ElementAt(0).samples.ElementAt(i).Constituents.Length; j++)
                            {
                                string[] row = new string[3];
                                row[0] = newPCAModels.ElementAt(0).samples.ElementAt(i).Constituents[j];
                                row[1] = Math.Round(newPCAModels.ElementAt(0).samples.ElementAt(i).Labs[j], defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                                if (Math.Abs(newPCAModels.ElementAt(0).samples.ElementAt(i).Labs[j] - miss) > 0.000001) myvec.Add(row);
                            }
                            myNMPCAHitLab.ItemsSource = myvec;
                            // Selecting row i of myNewPCAModelList again relies on the list order
                            // matching the sample order of the scores.
                            myNewPCAModelList.UnselectAll();
                            myNewPCAModelList.SelectedItems.Add(myNewPCAModelList.Items[i]);
                        }
                    }
                }
            }
            else if (canvasPreOn3D != null && myPredictionOutput.Visibility == Visibility.Visible)
            {
                // The prediction plot can show calibration and prediction samples together.
                // Several searches below may therefore write to the same hit fields within one
                // click, and the last match written stays.
                System.Windows.Point clickedPoint = e.GetPosition(canvasPreOn3D);
                Point3D? hitPoint = new Point3D();
                hitPoint = canvasPreOn3D.FindNearestPoint(clickedPoint);
                myPreHitPosition.Text = "";
                myPreHitSample.Text = "";
                myPreHitSampleId.Text = "";
                myPreHitSampleDate.Text = "";
                myPreHitLab.AutoGenerateColumns = false;
                myPreHitLab.ItemsSource = null;

                if (hitPoint.HasValue)
                {
                    myPreHitSample.Text = Math.Round(hitPoint.Value.X, 4) + " " + Math.Round(hitPoint.Value.Y, 4) + " " + Math.Round(hitPoint.Value.Z, 4);

                    // The model-set search needs a set selected in Valmodels and an entry chosen
                    // in the constituent combo. A negative index from either skips it.
                    int ind = Valmodels.Items.IndexOf(Valmodels.SelectedItem);
                    if (ind >= 0 && CB_Pre3DConstitutent.SelectedIndex >= 0)
                    {
                        // The selected set supplies both its PLS models and its PCA models, and
                        // the combo index below chooses between them.
                        var modelSet = Valmodels.SelectedItem as ModelSet;
                        var plsModels = modelSet.models;
                        var pcaModels = modelSet.pcamodels;

                        // The constituent combo lists the PLS models of the set first, then its
                        // PCA models. An index below plsModels.Count picks a PLS model. A larger index
                        // is shifted down by plsModels.Count to pick a PCA model.
                        int indc = CB_Pre3DConstitutent.SelectedIndex;
                        if (indc < plsModels.Count)
                        {
                            // Calibration samples of the chosen PLS model are tested first, using
                            // the same scaled-score rule as the other plots.
                            for (int i = 0; i < plsModels.ElementAt(CB_Pre3DConstitutent.SelectedIndex).Ns; i++)
                            {
                                if (Math.Abs(hitPoint.Value.X - (float)(plsModels.ElementAt(CB_Pre3DConstitutent.SelectedIndex).factors.ElementAt((int)myPre3Dx.Value.Value - 1).Scores.ElementAt(i) / Math.Sqrt(plsModels.ElementAt(CB_Pre3DConstitutent.SelectedIndex).factors.ElementAt((int)myPre3Dx.Value.Value - 1).PLSSS))) < 0.2 &&
                                Math.Abs(hitPoint.Value.Y - (float)(plsModels.ElementAt(CB_Pre3DConstitutent.SelectedIndex).factors.ElementAt((int)myPre3Dy.Value.Value - 1).Scores.ElementAt(i) / Math.Sqrt(plsModels.ElementAt(CB_Pre3DConstitutent.SelectedIndex).factors.ElementAt((int)myPre3Dy.Value.Value - 1).PLSSS))) < 0.2 &&
                                Math.Abs(hitPoint.Value.Z - (float)(plsModels.ElementAt(CB_Pre3DConstitutent.SelectedIndex).factors.ElementAt((int)myPre3Dz.Value.Value - 1).Scores.ElementAt(i) / Math.Sqrt(plsModels.ElementAt(CB_Pre3DConstitutent.SelectedIndex).factors.ElementAt((int)myPre3Dz.Value.Value - 1).PLSSS))) < 0.2)
                                {
                                    // The suffix (cal) marks a calibration sample, as opposed to
                                    // (pre) for a sample from the prediction series.
                                    myPreHitPosition.Text = (i + 1).ToString() + " (cal)";
                                    myPreHitSample.Text = plsModels.ElementAt(CB_Pre3DConstitutent.SelectedIndex).samples.ElementAt(i).Name;
                                    myPreHitSampleId.Text = plsModels.ElementAt(CB_Pre3DConstitutent.SelectedIndex).samples.ElementAt(i).Id;
                                    myPreHitSampleDate.Text = plsModels.ElementAt(CB_Pre3DConstitutent.SelectedIndex).samples.ElementAt(i).DateTime.ToString();

                                    myPreHitLab.AutoGenerateColumns = false;
                                    List<string[]> myvec = new List<string[]>();
                                    // A PLS calibration match shows a single row: the model's
                                    // name, the sample's single Lab value and the model's Unit.
                                    // The row is dropped when Lab equals miss.
                                    string[] row = new string[3];
                                    row[0] = plsModels.ElementAt(CB_Pre3DConstitutent.SelectedIndex).Name;
                                    row[1] = Math.Round(plsModels.ElementAt(CB_Pre3DConstitutent.SelectedIndex).samples.ElementAt(i).Lab, defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                                    row[2] = plsModels.ElementAt(CB_Pre3DConstitutent.SelectedIndex).Unit;
                                    if (Math.Abs(plsModels.ElementAt(CB_Pre3DConstitutent.SelectedIndex).samples.ElementAt(i).Lab - miss) > 0.000001) myvec.Add(row);

                                    myPreHitLab.ItemsSource = myvec;
                                }
                            }

                            // The series selected in Valseries holds the predicted samples whose
                            // scores are tested next.
                            var serie = Valseries.SelectedItem as Serie;

                            // This loop runs after the calibration loop, so a prediction sample
                            // that also lies within tolerance overwrites a calibration match in
                            // the fields.
                            for (int i = 0; i < serie.samples.Count; i++)
                            {
                                // Prediction scores come from nmdl.l_scores, indexed by series
                                // sample, then by the combo index indc, then by zero-based factor.
                                // They are divided by the square root of PLSSS from the same
                                // model's factor, so they share the plotted scale with the
                                // calibration scores.
                                if (Math.Abs(hitPoint.Value.X - (float)(nmdl.l_scores[i][indc][(int)myPre3Dx.Value.Value - 1] / Math.Sqrt(((Valmodels.SelectedItem as ModelSet).models.ElementAt(indc).factors.ElementAt((int)myPre3Dx.Value.Value - 1)).PLSSS))) < 0.2 &&
                                Math.Abs(hitPoint.Value.Y - (float)(nmdl.l_scores[i][indc][(int)myPre3Dy.Value.Value - 1] / Math.Sqrt(((Valmodels.SelectedItem as ModelSet).models.ElementAt(indc).factors.ElementAt((int)myPre3Dy.Value.Value - 1)).PLSSS))) < 0.2 &&
                                Math.Abs(hitPoint.Value.Z - (float)(nmdl.l_scores[i][indc][(int)myPre3Dz.Value.Value - 1] / Math.Sqrt(((Valmodels.SelectedItem as ModelSet).models.ElementAt(indc).factors.ElementAt((int)myPre3Dz.Value.Value - 1)).PLSSS))) < 0.2)
                                {
                                    // A prediction match sets only the position, name and lab
                                    // rows. The Id and date boxes keep whatever was written
                                    // earlier in this click.
                                    myPreHitPosition.Text = (i + 1).ToString() + " (pre)";
                                    myPreHitSample.Text = serie.samples.ElementAt(i).Name;

                                    List<string[]> myvec = new List<string[]>();
                                    // Rows come from the series: one per constituent, with its
                                    // name, the sample's Lab value at the same index and the
                                    // constituent's Unit. Each sample's Lab array must therefore
                                    // be at least as long as the constituent list.
                                    for (int k = 0; k < serie.constituents.Count; k++)
                                    {
                                        string[] row = new string[3];
                                        row[0] = serie.constituents.ElementAt(k).Name;
                                        row[1] = Math.Round(serie.samples.ElementAt(i).Lab[k], defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                                        row[2] = serie.constituents.ElementAt(k).Unit;
                                        if (Math.Abs(serie.samples.ElementAt(i).Lab[k] - miss) > 0.000001) myvec.Add(row);
                                    }

                                    myPreHitLab.AutoGenerateColumns = false;
                                    myPreHitLab.ItemsSource = myvec;
                                }
                            }
                        }
                        else
                        {
                            // The shift works like this: with 3 PLS models and 2 PCA models the
                            // combo has 5 entries, and index 4 becomes 4 - 3 = 1, the second PCA
                            // model. An index beyond both lists fails the next check and nothing
                            // is searched.
                            indc = indc - plsModels.Count;
                            if (indc < pcaModels.Count)
                            {
                                // PCA calibration samples are counted from the model's samples
                                // list, and their scores are scaled by the square root of each
                                // factor's Eigenvalue.
                                for (int i = 0; i < pcaModels.ElementAt(indc).samples.Count; i++)
                                {
                                    if (Math.Abs(hitPoint.Value.X - (float)(pcaModels.ElementAt(indc).factors.ElementAt((int)myPre3Dx.Value.Value - 1).Scores.ElementAt(i) / Math.Sqrt(pcaModels.ElementAt(indc).factors.ElementAt((int)myPre3Dx.Value.Value - 1).Eigenvalue))) < 0.2 &&
                                    Math.Abs(hitPoint.Value.Y - (float)(pcaModels.ElementAt(indc).factors.ElementAt((int)myPre3Dy.Value.Value - 1).Scores.ElementAt(i) / Math.Sqrt(pcaModels.ElementAt(indc).factors.ElementAt((int)myPre3Dy.Value.Value - 1).Eigenvalue))) < 0.2 &&
                                    Math.Abs(hitPoint.Value.Z - (float)(pcaModels.ElementAt(indc).factors.ElementAt((int)myPre3Dz.Value.Value - 1).Scores.ElementAt(i) / Math.Sqrt(pcaModels.ElementAt(indc).factors.ElementAt((int)myPre3Dz.Value.Value - 1).Eigenvalue))) < 0.2)
                                    {
                                        myPreHitPosition.Text = (i + 1).ToString() + " (cal)";
                                        myPreHitSample.Text = pcaModels.ElementAt(indc).samples.ElementAt(i).Name;

                                        List<string[]> myvec = new List<string[]>();
                                        // Unlike the PLS case, a PCA calibration match lists every
                                        // constituent of the model, each with its name, Labs value
                                        // and unit, skipping missing values.
                                        for (int k = 0; k < pcaModels.ElementAt(indc).constituents.Count; k++)
                                        {
                                            string[] row = new string[3];
                                            row[0] = pcaModels.ElementAt(indc).constituents.ElementAt(k).Name;
                                            row[1] = Math.Round(pcaModels.ElementAt(indc).samples.ElementAt(i).Labs[k], defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                                            row[2] = pcaModels.ElementAt(indc).constituents.ElementAt(k).Unit;
                                            if (Math.Abs(pcaModels.ElementAt(indc).samples.ElementAt(i).Labs[k] - miss) > 0.000001) myvec.Add(row);
                                        }

                                        myPreHitLab.AutoGenerateColumns = false;
                                        myPreHitLab.ItemsSource = myvec;
                                    }
                                }

                                // Prediction samples of the selected series follow, and as in the
                                // PLS case a match here overrides a calibration match.
                                var serie = Valseries.SelectedItem as Serie;
                                // Prediction samples

                                for (int i = 0; i < serie.samples.Count; i++)
                                {
                                    // For PCA prediction the factor index is the second subscript
                                    // and the third is fixed at 0. X, Y and Z all read
                                    // nmdl5.
                                    if (Math.Abs(hitPoint.Value.X - (float)(nmdl5.l_scores[i][(int)myPre3Dx.Value.Value - 1][0] / Math.Sqrt(pcaModels.ElementAt(indc).factors.ElementAt((int)myPre3Dx.Value.Value - 1).Eigenvalue))) < 0.2 &&
                                    Math.Abs(hitPoint.Value.Y - (float)(nmdl5.l_scores[i][(int)myPre3Dy.Value.Value - 1][0] / Math.Sqrt(pcaModels.ElementAt(indc).factors.ElementAt((int)myPre3Dy.Value.Value - 1).Eigenvalue))) < 0.2 &&
                                    Math.Abs(hitPoint.Value.Z - (float)(nmdl5.l_scores[i][(int)myPre3Dz.Value.Value - 1][0] / Math.Sqrt(pcaModels.ElementAt(indc).factors.ElementAt((int)myPre3Dz.Value.Value - 1).Eigenvalue))) < 0.2)
                                    {
                                        myPreHitPosition.Text = (i + 1).ToString() + " (pre)";
                                        myPreHitSample.Text = serie.samples.ElementAt(i).Name;

                                        List<string[]> myvec = new List<string[]>();
                                        for (int k = 0; k < serie.constituents.Count; k++)
                                        {
                                            string[] row = new string[3];
                                            row[0] = serie.constituents.ElementAt(k).Name;
                                            row[1] = Math.Round(serie.samples.ElementAt(i).Lab[k], defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                                            row[2] = serie.constituents.ElementAt(k).Unit;
                                            if (Math.Abs(serie.samples.ElementAt(i).Lab[k] - miss) > 0.000001) myvec.Add(row);
                                        }

                                        myPreHitLab.AutoGenerateColumns = false;
                                        myPreHitLab.ItemsSource = myvec;
                                    }
                                }
                            }
                        }
                    }

                    // This part is not an else branch. It also runs after the model-set search,
                    // and when an item is selected in ValPLSmodels its matches overwrite the
                    // fields written above.
                    ind = ValPLSmodels.Items.IndexOf(ValPLSmodels.SelectedItem);
                    if (ind >= 0)
                    {
                        // Find PLS ensemble
                        ObservableCollection<PLSModel> mymodels = new ObservableCollection<PLSModel>();
                        // The ensemble is every model in plsmodels that shares the selected
                        // model's non-empty Group. For example, groups A, B, A and empty with A
                        // selected give a two-model list of the first and third. If the selected
                        // model's Group is empty, the list stays empty and the search below is
                        // skipped.
                        for (int i = 0; i < plsmodels.Count; i++)
                        {
                            if ((ValPLSmodels.SelectedItem as PLSModel).Group == plsmodels.ElementAt(i).Group && plsmodels.ElementAt(i).Group.Length > 0)
                            {
                                mymodels.Add(plsmodels.ElementAt(i));
                            }
                        }

                        // The combo index picks a model from this ensemble. The combo entries
                        // therefore have to follow the ensemble's order in plsmodels for the
                        // intended model to be searched.
                        int indc = CB_Pre3DConstitutent.SelectedIndex;
                        // A negative SelectedIndex, meaning nothing is selected, skips the search.
                        if (indc >= 0 && indc < mymodels.Count)
                        {
                            // Calibration samples of the chosen ensemble member are matched and
                            // shown as one row of name, Lab and Unit, as in the model-set case.
                            for (int i = 0; i < mymodels.ElementAt(CB_Pre3DConstitutent.SelectedIndex).Ns; i++)
                            {
                                if (Math.Abs(hitPoint.Value.X - (float)(mymodels.ElementAt(CB_Pre3DConstitutent.SelectedIndex).factors.ElementAt((int)myPre3Dx.Value.Value - 1).Scores.ElementAt(i) / Math.Sqrt(mymodels.ElementAt(CB_Pre3DConstitutent.SelectedIndex).factors.ElementAt((int)myPre3Dx.Value.Value - 1).PLSSS))) < 0.2 &&
                                Math.Abs(hitPoint.Value.Y - (float)(mymodels.ElementAt(CB_Pre3DConstitutent.SelectedIndex).factors.ElementAt((int)myPre3Dy.Value.Value - 1).Scores.ElementAt(i) / Math.Sqrt(mymodels.ElementAt(CB_Pre3DConstitutent.SelectedIndex).factors.ElementAt((int)myPre3Dy.Value.Value - 1).PLSSS))) < 0.2 &&
                                Math.Abs(hitPoint.Value.Z - (float)(mymodels.ElementAt(CB_Pre3DConstitutent.SelectedIndex).factors.ElementAt((int)myPre3Dz.Value.Value - 1).Scores.ElementAt(i) / Math.Sqrt(mymodels.ElementAt(CB_Pre3DConstitutent.SelectedIndex).factors.ElementAt((int)myPre3Dz.Value.Value - 1).PLSSS))) < 0.2)
                                {
                                    myPreHitPosition.Text = (i + 1).ToString() + " (cal)";
                                    myPreHitSample.Text = mymodels.ElementAt(CB_Pre3DConstitutent.SelectedIndex).samples.ElementAt(i).Name;

                                    List<string[]> myvec = new List<string[]>();

                                    string[] row = new string[3];
                                    row[0] = mymodels.ElementAt(CB_Pre3DConstitutent.SelectedIndex).Name;
                                    row[1] = Math.Round(mymodels.ElementAt(CB_Pre3DConstitutent.SelectedIndex).samples.ElementAt(i).Lab, defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                                    row[2] = mymodels.ElementAt(CB_Pre3DConstitutent.SelectedIndex).Unit;
                                    if (Math.Abs(mymodels.ElementAt(CB_Pre3DConstitutent.SelectedIndex).samples.ElementAt(i).Lab - miss) > 0.000001) myvec.Add(row);

                                    myPreHitLab.AutoGenerateColumns = false;
                                    myPreHitLab.ItemsSource = myvec;
                                }
                            }

                            var serie = Valseries.SelectedItem as Serie;

                            for (int i = 0; i < serie.samples.Count; i++)
                            {
                                // Prediction scores again come from nmdl.l_scores at index indc,
                                // scaled by the ensemble member's PLSSS for the chosen factor.
                                if (Math.Abs(hitPoint.Value.X - (float)(nmdl.l_scores[i][indc][(int)myPre3Dx.Value.Value - 1] / Math.Sqrt(((mymodels.ElementAt(indc).factors.ElementAt((int)myPre3Dx.Value.Value - 1)).PLSSS)))) < 0.2 &&
                                Math.Abs(hitPoint.Value.Y - (float)(nmdl.l_scores[i][indc][(int)myPre3Dy.Value.Value - 1] / Math.Sqrt(((mymodels.ElementAt(indc).factors.ElementAt((int)myPre3Dy.Value.Value - 1)).PLSSS)))) < 0.2 &&
                                Math.Abs(hitPoint.Value.Z - (float)(nmdl.l_scores[i][indc][(int)myPre3Dz.Value.Value - 1] / Math.Sqrt(((mymodels.ElementAt(indc).factors.ElementAt((int)myPre3Dz.Value.Value - 1)).PLSSS)))) < 0.2)
                                {
                                    myPreHitPosition.Text = (i + 1).ToString() + " (pre)";
                                    myPreHitSample.Text = serie.samples.ElementAt(i).Name;

                                    List<string[]> myvec = new List<string[]>();
                                    for (int k = 0; k < serie.constituents.Count; k++)
                                    {
                                        string[] row = new string[3];
                                        row[0] = serie.constituents.ElementAt(k).Name;
                                        row[1] = Math.Round(serie.samples.ElementAt(i).Lab[k], defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                                        row[2] = serie.constituents.ElementAt(k).Unit;
                                        if (Math.Abs(serie.samples.ElementAt(i).Lab[k] - miss) > 0.000001) myvec.Add(row);
                                    }

                                    myPreHitLab.AutoGenerateColumns = false;
                                    myPreHitLab.ItemsSource = myvec;
                                }
                            }
                        }
                    }

                    // A PCA model selected in ValPCAmodels gets its own search. It also runs after
                    // the two parts above and can overwrite their results.
                    ind = ValPCAmodels.Items.IndexOf(ValPCAmodels.SelectedItem);
                    if (ind >= 0)
                    {
                        var pca = ValPCAmodels.SelectedItem as PCAModel;

                        int indc = CB_Pre3DConstitutent.SelectedIndex;
                        // Calibration samples are matched against the model's scores over the
                        // square root of each factor's Eigenvalue, and a match lists all of the
                        // model's constituents.
                        for (int i = 0; i < pca.samples.Count; i++)
                        {
                            if (Math.Abs(hitPoint.Value.X - (float)(pca.factors.ElementAt((int)myPre3Dx.Value.Value - 1).Scores.ElementAt(i) / Math.Sqrt(pca.factors.ElementAt((int)myPre3Dx.Value.Value - 1).Eigenvalue))) < 0.2 &&
                            Math.Abs(hitPoint.Value.Y - (float)(pca.factors.ElementAt((int)myPre3Dy.Value.Value - 1).Scores.ElementAt(i) / Math.Sqrt(pca.factors.ElementAt((int)myPre3Dy.Value.Value - 1).Eigenvalue))) < 0.2 &&
                            Math.Abs(hitPoint.Value.Z - (float)(pca.factors.ElementAt((int)myPre3Dz.Value.Value - 1).Scores.ElementAt(i) / Math.Sqrt(pca.factors.ElementAt((int)myPre3Dz.Value.Value - 1).Eigenvalue))) < 0.2)
                            {
                                myPreHitPosition.Text = (i + 1).ToString() + " (cal)";
                                myPreHitSample.Text = pca.samples.ElementAt(i).Name;

                                List<string[]> myvec = new List<string[]>();
                                for (int k = 0; k < pca.constituents.Count; k++)
                                {
                                    string[] row = new string[3];
                                    row[0] = pca.constituents.ElementAt(k).Name;
                                    row[1] = Math.Round(pca.samples.ElementAt(i).Labs[k], defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                                    row[2] = pca.constituents.ElementAt(k).Unit;
                                    if (Math.Abs(pca.samples.ElementAt(i).Labs[k] - miss) > 0.000001) myvec.Add(row);
                                }

                                myPreHitLab.AutoGenerateColumns = false;
                                myPreHitLab.ItemsSource = myvec;
                            }
                        }

                        // The selected series supplies the prediction samples and their names and
                        // lab rows for this PCA search.
                        var serie = Valseries.SelectedItem as Serie;
                        // Prediction samples

                        for (int i = 0; i < serie.samples.Count; i++)
                        {
                            // Predicted PCA scores are read from nmdl5.l_scores with the factor as
                            // second index and 0 as third, then scaled by the selected model's
                            // Eigenvalue for that factor.
                            if (Math.Abs(hitPoint.Value.X - (float)(nmdl5.l_scores[i][(int)myPre3Dx.Value.Value - 1][0] / Math.Sqrt(pca.factors.ElementAt((int)myPre3Dx.Value.Value - 1).Eigenvalue))) < 0.2 &&
                            Math.Abs(hitPoint.Value.Y - (float)(nmdl5.l_scores[i][(int)myPre3Dy.Value.Value - 1][0] / Math.Sqrt(pca.factors.ElementAt((int)myPre3Dy.Value.Value - 1).Eigenvalue))) < 0.2 &&
                            Math.Abs(hitPoint.Value.Z - (float)(nmdl5.l_scores[i][(int)myPre3Dz.Value.Value - 1][0] / Math.Sqrt(pca.factors.ElementAt((int)myPre3Dz.Value.Value - 1).Eigenvalue))) < 0.2)
                            {
                                myPreHitPosition.Text = (i + 1).ToString() + " (pre)";
                                myPreHitSample.Text = serie.samples.ElementAt(i).Name;

                                List<string[]> myvec = new List<string[]>();
                                for (int k = 0; k < serie.constituents.Count; k++)
                                {
                                    string[] row = new string[3];
                                    row[0] = serie.constituents.ElementAt(k).Name;
                                    row[1] = Math.Round(serie.samples.ElementAt(i).Lab[k], defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                                    row[2] = serie.constituents.ElementAt(k).Unit;
                                    if (Math.Abs(serie.samples.ElementAt(i).Lab[k] - miss) > 0.000001) myvec.Add(row);
                                }

                                myPreHitLab.AutoGenerateColumns = false;
                                myPreHitLab.ItemsSource = myvec;
                            }
                        }
                    }
                }
            }
            else if (PCAcanvasOn3D != null && TabControl_PCAs.Visibility == Visibility.Visible)
            {
                // Hit highlighting
                System.Windows.Point clickedPoint = e.GetPosition(PCAcanvasOn3D);
                // The PCA tab works on aktivepcamodel with the PCA3D axis spinners. It follows the
                // same flow as the new-model branches: clear the panel, show the coordinates, then
                // test every sample.
                Point3D? hitPoint = new Point3D();
                hitPoint = PCAcanvasOn3D.FindNearestPoint(clickedPoint);
                PCAHitPosition.Text = "";
                PCAHitSample.Text = "";
                PCAHitSampleId.Text = "";
                PCAHitSampleDate.Text = "";
                PCAHitLab.AutoGenerateColumns = false;
                PCAHitLab.ItemsSource = null;
                if (hitPoint.HasValue)
                {
                    PCAHitSample.Text = Math.Round(hitPoint.Value.X, 4) + " " + Math.Round(hitPoint.Value.Y, 4) + " " + Math.Round(hitPoint.Value.Z, 4);
                    // Get the closest point and find out which sample it is
                    for (int i = 0; i < aktivepcamodel.samples.Count; i++)
                    {
                        // Scores here are scaled by the square root of Eigenvalue, with the same
                        // 0.2 tolerance on each axis.
                        if (Math.Abs(hitPoint.Value.X - (float)(aktivepcamodel.factors.ElementAt((int)PCA3Dx.Value.Value - 1).Scores.ElementAt(i) / Math.Sqrt(aktivepcamodel.factors.ElementAt((int)PCA3Dx.Value.Value - 1).Eigenvalue))) < 0.2 &&
                                                Math.Abs(hitPoint.Value.Y - (float)(aktivepcamodel.factors.ElementAt((int)PCA3Dy.Value.Value - 1).Scores.ElementAt(i) / Math.Sqrt(aktivepcamodel.factors.ElementAt((int)PCA3Dy.Value.Value - 1).Eigenvalue))) < 0.2 &&
                                                Math.Abs(hitPoint.Value.Z - (float)(aktivepcamodel.factors.ElementAt((int)PCA3Dz.Value.Value - 1).Scores.ElementAt(i) / Math.Sqrt(aktivepcamodel.factors.ElementAt((int)PCA3Dz.Value.Value - 1).Eigenvalue))) < 0.2)
                        {
                            PCAHitPosition.Text = (i + 1).ToString();
                            PCAHitSample.Text = aktivepcamodel.samples.ElementAt(i).Name;
                            PCAHitSampleId.Text = aktivepcamodel.samples.ElementAt(i).Id;
                            PCAHitSampleDate.Text = aktivepcamodel.samples.ElementAt(i).DateTime.ToString();

                            PCAHitLab.AutoGenerateColumns = false;
                            List<string[]> myvec = new List<string[]>();
                            for (int j = 0; j < aktivepcamodel.samples.ElementAt(i).Constituents.Length; j++)
                            {
                                string[] row = new string[3];
                                row[0] = aktivepcamodel.samples.ElementAt(i).Constituents[j];
                                row[1] = Math.Round(aktivepcamodel.samples.ElementAt(i).Labs[j], defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                                if (Math.Abs(aktivepcamodel.samples.ElementAt(i).Labs[j] - miss) > 0.000001) myvec.Add(row);
                            }
                            PCAHitLab.ItemsSource = myvec;
                            // Index i is used directly into myPCASampleList, so the list must show
                            // the model's samples in the same order and count, or Items[i] can
                            // fall out of range.
                            myPCASampleList.UnselectAll();
                            myPCASampleList.SelectedItems.Add(myPCASampleList.Items[i]);
                        }
                    }
                }
            }
            else if (PLScanvasOn3D != null && TabControl_PLSs.Visibility == Visibility.Visible)
            {
                // Hit highlighting
                System.Windows.Point clickedPoint = e.GetPosition(PLScanvasOn3D);
                // The PLS tab mirrors the PCA tab but uses aktiveplsmodel, its Ns sample count,
                // the PLS3D spinners and PLSSS scaling.
                Point3D? hitPoint = new Point3D();
                hitPoint = PLScanvasOn3D.FindNearestPoint(clickedPoint);
                PLSHitPosition.Text = "";
                PLSHitSample.Text = "";
                PLSHitSampleId.Text = "";
                PLSHitSampleDate.Text = "";
                PLSHitLab.AutoGenerateColumns = false;
                PLSHitLab.ItemsSource = null;
                if (hitPoint.HasValue)
                {
                    PLSHitSample.Text = Math.Round(hitPoint.Value.X, 4) + " " + Math.Round(hitPoint.Value.Y, 4) + " " + Math.Round(hitPoint.Value.Z, 4);
                    // Get the closest point and find out which sample it is
                    for (int i = 0; i < aktiveplsmodel.Ns; i++)
                    {
                        // A match again needs all three scaled coordinates within 0.2 of the hit,
                        // and the last matching sample in index order is the one left in the
                        // fields.
                        if (Math.Abs(hitPoint.Value.X - (float)(aktiveplsmodel.factors.ElementAt((int)PLS3Dx.Value.Value - 1).Scores.ElementAt(i) / Math.Sqrt(aktiveplsmodel.factors.ElementAt((int)PLS3Dx.Value.Value - 1).PLSSS))) < 0.2 &&
                        Math.Abs(hitPoint.Value.Y - (float)(aktiveplsmodel.factors.ElementAt((int)PLS3Dy.Value.Value - 1).Scores.ElementAt(i) / Math.Sqrt(aktiveplsmodel.factors.ElementAt((int)PLS3Dy.Value.Value - 1).PLSSS))) < 0.2 &&
                        Math.Abs(hitPoint.Value.Z - (float)(aktiveplsmodel.factors.ElementAt((int)PLS3Dz.Value.Value - 1).Scores.ElementAt(i) / Math.Sqrt(aktiveplsmodel.factors.ElementAt((int)PLS3Dz.Value.Value - 1).PLSSS))) < 0.2)
                        {
                            PLSHitPosition.Text = (i + 1).ToString();
                            PLSHitSample.Text = aktiveplsmodel.samples.ElementAt(i).Name;
                            PLSHitSampleId.Text = aktiveplsmodel.samples.ElementAt(i).Id;
                            PLSHitSampleDate.Text = aktiveplsmodel.samples.ElementAt(i).DateTime.ToString();

                            PLSHitLab.AutoGenerateColumns = false;
                            List<string[]> myvec = new List<string[]>();
                            for (int j = 0; j < aktiveplsmodel.samples.ElementAt(i).Constituents.Length; j++)
                            {
                                string[] row = new string[3];
                                row[0] = aktiveplsmodel.samples.ElementAt(i).Constituents[j];
                                row[1] = Math.Round(aktiveplsmodel.samples.ElementAt(i).Labs[j], defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                                if (Math.Abs(aktiveplsmodel.samples.ElementAt(i).Labs[j] - miss) > 0.000001) myvec.Add(row);
                            }
                            PLSHitLab.ItemsSource = myvec;
                            // As in the other model tabs, the matched sample's row is selected in
                            // myPLSSampleList by its score index, which assumes both follow the
                            // same order.
                            myPLSSampleList.UnselectAll();
                            myPLSSampleList.SelectedItems.Add(myPLSSampleList.Items[i]);
                        }
                    }
                }
            }
        }
    }
}

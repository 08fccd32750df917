/*
 * Opens PCA models chosen in the project list as score tabs, or turns one chosen model's factor
 * scores into a calibration series. Both entry paths first check that the project holds models and
 * that at least one is marked. Before building a new tab, the first path looks for an existing tab
 * that already holds a marked model. If it finds one, it switches to that tab instead. The shared
 * state is the marked items, the tab control and the parallel UID arrays per tab.
 */
using System;
using System.Linq;
using MahApps.Metro.Controls.Dialogs;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using MahApps.Metro.Controls;



namespace GarteTix
{  
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Lets the same logic run from both a plain event and a mouse-button event.
        /// </summary>
        private void OnProjectPCAsMouseUp(object sender, EventArgs e)
        {
            OnProjectPCAsMouseUp();
        }
        private void OnProjectPCAsMouseUp(object sender, MouseButtonEventArgs e)
        {
           OnProjectPCAsMouseUp();
        }

        /// <summary>
        /// Each selected model is compared with every open tab. The first match selects that tab
        /// and ends the method, so no new tab is built even if other selected models are unmatched.
        /// </summary>
        private void OnProjectPCAsMouseUp()
        {
            if (pcamodels.Count == 0)
            {
                OnInformation("No PCA models in project.");
                return;
            }
            // Only SelectedItems is used below, so at least one model must be selected.
            if (myProjectPCAs.SelectedItems.Count == 0)
            {
                OnInformation("No PCA model marked in project view.");
                return;
            }

            ObservableCollection<PCAModel> MODELS = new ObservableCollection<PCAModel>();
            int number_of_models = 0;
            string filename = "";

            for (int k = 0; k < myProjectPCAs.SelectedItems.Count; k++)
            {
                bool tabfound = false;

                for (int l = 0; l < TabControl_PCAs.Items.Count; l++)
                {
                    // The tab's grid is searched for the child named "Models_in_set", whose rows
                    // line up by index with that tab's UID array.
                    DataGrid Models_in_set = null;
                    Grid mp = (TabControl_PCAs.Items.GetItemAt(l) as TabItem).Content as Grid;
                    for (int i = 0; i < mp.Children.Count; i++)
                    {
                        DataGrid dg = mp.Children[i] as DataGrid;
                        if (dg != null && dg.Name == "Models_in_set")
                        {
                            Models_in_set = dg;
                        }
                    }

                    // A match needs the UID, the name and the creation time to agree at the same
                    // index j, so an equal UID on a different row does not count.
                    for (int j = 0; j < l_pcaUID[l].Length; j++)
                    {      
                        if ((myProjectPCAs.SelectedItems[k] as PCAModel).UID == l_pcaUID[l][j])
                        {
                            if ((myProjectPCAs.SelectedItems[k] as PCAModel).Name == (Models_in_set.Items[j] as PCAModel).Name)
                            {
                                if ((myProjectPCAs.SelectedItems[k] as PCAModel).Created == (Models_in_set.Items[j] as PCAModel).Created)
                                {
                                    tabfound = true;
                                }
                            }

                        }
                    }

                    if (tabfound == true)
                    {
                        TabItem TBITEM = (TabItem)TabControl_PCAs.Items.GetItemAt(l);
                        TBITEM.IsSelected = true;
                        myTC_ModelsLeft.Visibility = Visibility.Visible;
                        OnPCASelect();
                        return;
                    }
                }
                // Reached only when no tab holds this model, so MODELS is never empty at the
                // checks below.
                MODELS.Add(myProjectPCAs.SelectedItems[k] as PCAModel);
                number_of_models++;
                filename = filename + (myProjectPCAs.SelectedItems[k] as PCAModel).Name + " ";
            }

            // Only the first model is tested; when its first factor has fewer scores than Ns, a
            // message is shown and no tab is built.
            if (MODELS.ElementAt(0).factors.ElementAt(0).Scores.Length < MODELS.ElementAt(0).Ns)
            {
                DialogManager.ShowMessageAsync(this, "Information", "Not supported for ISI PCA models");
            }
            else if (number_of_models > 1) CreatePCATab(Convert.ToString(number_of_models) + " PCA models (" + MODELS.ElementAt(0).Group + ")", MODELS);
            else CreatePCATab(filename + "(" + MODELS.ElementAt(0).Group + ")", MODELS);
        }

        private void OnPCACreateModel(object sender, EventArgs e)
        {
            if (pcamodels.Count == 0)
            {
                OnInformation("No PCA models in project.");
                return;
            }
            if (myProjectPCAs.SelectedItems.Count == 0)
            {
                OnInformation("No PCA model marked in project view.");
                return;
            }

            // All three checkboxes are set on before the new model is built.
            SAddGLOCAL.IsChecked = true;
            lAddGLOCAL.IsChecked = true;
            ANNAddGLOCAL.IsChecked = true;

            // Only SelectedItem is used, so when several models are marked, just one of them
            // becomes the source.
            aktivepcamodel = myProjectPCAs.SelectedItem as PCAModel;

            // Muodostetaan seeriasta suppea kalibroinnin testaus malli.
            // Tietomallina käytetään tässä Hedit editorin mallia Serie.
            Serie hepca = new Serie();
            hepca.Created = DateTime.Now;
            // Each factor becomes one "wavelength", numbered from 1. With 3 factors, Sw=1,
            // Ew=Nw=3, and each sample spectrum has three values.
            hepca.Sw = 1;
            hepca.Ew = aktivepcamodel.factors.Count;
            hepca.Nw = aktivepcamodel.factors.Count;
            hepca.Mn = aktivepcamodel.Mn;
            hepca.Name = "Autocreated " + aktivepcamodel.Name + " (PCA scores)";
            hepca.Description = "PCA scores from " + aktivepcamodel.UID;
            hepca.UID = aktivepcamodel.UID;

            for (int j = 0; j < aktivepcamodel.constituents.Count; j++)
            {
                Constituent con = new Constituent();   // Metadata of constituent

                con.Name = aktivepcamodel.constituents.ElementAt(j).Name;
                con.Unit = aktivepcamodel.constituents.ElementAt(j).Unit;
                con.Active = aktivepcamodel.constituents.ElementAt(j).Active;
                hepca.constituents.Add(con);
            }

            for (int j = 0; j < aktivepcamodel.samples.Count; j++)
            {
                Sample hes = new Sample();    // Metadata and spectrum of one sample.
                // Positions are 1-based while j is 0-based.
                hes.Position = j + 1;
                hes.Name = aktivepcamodel.samples.ElementAt(j).Name;
                hes.Id = aktivepcamodel.samples.ElementAt(j).Id;
                hes.Spect = new float[aktivepcamodel.factors.Count];

                for (int jj = 0; jj < aktivepcamodel.factors.Count; jj++)
                {
                    // The spectrum value jj is factor jj's score for sample j, narrowed from its
                    // stored type to float.
                    hes.Spect[jj] = (float)aktivepcamodel.factors.ElementAt(jj).Scores.ElementAt(j);
                }
                // The lab array is sized from the first sample but filled from sample j's own lab
                // values.
                hes.Lab = new float[aktivepcamodel.samples.ElementAt(0).Labs.Length];

                for (int jj = 0; jj < aktivepcamodel.samples.ElementAt(j).Labs.Length; jj++)
                {
                    hes.Lab[jj] = (float)aktivepcamodel.samples.ElementAt(j).Labs.ElementAt(jj);
                }
                hepca.samples.Add(hes);
            }

            // The series is stored in aktiveserie before OnNewModel is called, and it is passed on
            // only through that field.
            aktiveserie = hepca;
            OnNewModel(null, null);
        }


        /// <summary>
        /// Clears the screen, shows the PCA tabs and the left model panel, and takes the active PCA
        /// model from myPCAModelList rather than from the project view.
        /// </summary>
        private void OnPCASelect()
        {
            ClearScreen();
            TabControl_PCAs.Visibility = Visibility.Visible;
            myTC_ModelsLeft.Visibility = Visibility.Visible;
            aktivepcamodel = myPCAModelList.SelectedItem as PCAModel;
        }
    }
}

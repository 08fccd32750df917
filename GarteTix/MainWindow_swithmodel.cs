/*
 * Sends the shared Start, Help, Back and Options actions of the modelling screens to the handler
 * for whichever input or model grid is visible. Each dispatcher tests its grids in a fixed order
 * and acts on the first visible one, so that order decides the outcome if several were visible.
 * OnSelectionSave builds a new sample set from the active series and adds it to the project after
 * a naming dialog. It takes either the ticked rows of a model list or, for one PLS menu item, only
 * the data points kept by the skip and offset settings. CB_SelChanged shows the sample count and
 * default name of a picked reference or test set and toggles cross-validation controls.
 * OnSSKindChecked relabels the pretreatment choices for the chosen notation and the data-point
 * spacing of the active series.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using Microsoft.Win32;
using IronPython.Hosting;
using System.Xml.Serialization;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Starts the first visible input grid in the order tested. When only the method selection
        /// grid is showing, it swaps that grid for the PLS or MLR input grid and sets the button
        /// caption to "Start", so a second click starts that model. If no listed grid is visible,
        /// nothing happens.
        /// </summary>
        private void OnModelingStart(object sender, RoutedEventArgs e)
        {
            if (myNewDAModelInputGrid.Visibility == Visibility.Visible)
            {
                OnNewDAModelStart(null, null);
            }
            else if (myNewPLSModelInputGrid.Visibility == Visibility.Visible)
            {
                OnNewPLSModelStart();
            }
            else if (myNewPCAModelInputGrid.Visibility == Visibility.Visible)
            {
                OnNewPCAModelStart(null, null);
            }
            else if (myNewMLRModelInputGrid.Visibility == Visibility.Visible)
            {
                OnNewMLRModelStart();
            }
            else if (myNewLOCALModelInputGrid.Visibility == Visibility.Visible)
            {
                OnNewLOCALModelStart(null, null);
            }
            else if (myNewSVMModelInputGrid.Visibility == Visibility.Visible)
            {
                OnNewSVMModelStart(null, null);
            }
            else if (myNewANNModelInputGrid.Visibility == Visibility.Visible)
            {
                OnNewANNModelStart(null, null);
            }
            else if (myMathSelectionGrid.Visibility == Visibility.Visible)
            {
                myMathSelectionGrid.Visibility = Visibility.Collapsed;
                // mlrpls true picks the PLS input grid, false the MLR one; OnModelSearchStart uses
                // the same flag.
                if (mlrpls) myNewPLSModelInputGrid.Visibility = Visibility.Visible; 
                else myNewMLRModelInputGrid.Visibility = Visibility.Visible;
                myModelingStartBtn.Content = "Start";
            }
        }

        /// <summary>
        /// Probes the base help address first and adds a page suffix only if that request succeeds,
        /// then opens the resulting address with the shell.
        /// </summary>
        private void OnModelingHelp(object sender, RoutedEventArgs e)
        {
            // A null helppage becomes an empty string; WebRequest.Create then throws
            // UriFormatException, so no suffix is appended and the empty string goes on to
            // Process.Start.
            string hlpp = helppage ?? "";
            try
            {             
                // The response only proves the address can be reached and is closed at once. A
                // failed request jumps to a catch before any suffix is chosen, so hlpp keeps the
                // base address or becomes the local file.
                HttpWebRequest requestCh = (HttpWebRequest)WebRequest.Create(hlpp);
                HttpWebResponse responseCh = (HttpWebResponse)requestCh.GetResponse();
                responseCh.Close();

                // The first visible grid or tab in this order picks the page. Several grids share
                // one suffix, and the transfer, trim, settings, wavelet and search views fall back
                // to the bare base address.
                if (myNewMLRModelInputGrid.Visibility == Visibility.Visible) hlpp = helppage + "/alligator-modeling-options";
                else if (myNewPLSModelInputGrid.Visibility == Visibility.Visible) hlpp = helppage + "/alligator-modeling-options";
                else if (myNewPCAModelInputGrid.Visibility == Visibility.Visible) hlpp = helppage + "/alligator-modeling-options";
                else if (myNewLOCALModelInputGrid.Visibility == Visibility.Visible) hlpp = helppage + "/alligator-modeling-options";
                else if (myNewSVMModelInputGrid.Visibility == Visibility.Visible) hlpp = helppage + "/alligator-svm-modeling";
                else if (myNewANNModelInputGrid.Visibility == Visibility.Visible) hlpp = helppage + "/alligator-modeling-options";
                else if (myTransferGrid.Visibility == Visibility.Visible) hlpp = helppage ?? "";
                else if (myTransferApplyGrid.Visibility == Visibility.Visible) hlpp = helppage ?? "";
                else if (myTrimGrid.Visibility == Visibility.Visible) hlpp = helppage ?? "";
                else if (TabControl_Samples.Visibility == Visibility.Visible) hlpp = helppage + "/alligator-sample-set-view";
                else if (TabControl_ModelSets.Visibility == Visibility.Visible) hlpp = helppage + "/alligator-modelset-view";
                else if (TabControl_PLSs.Visibility == Visibility.Visible) hlpp = helppage + "/alligator-model-view";
                else if (TabControl_MLRs.Visibility == Visibility.Visible) hlpp = helppage + "/alligator-model-view";
                else if (TabControl_SVMs.Visibility == Visibility.Visible) hlpp = helppage + "/alligator-model-view";
                else if (TabControl_LOCALs.Visibility == Visibility.Visible) hlpp = helppage + "/alligator-model-view";
                else if (TabControl_ANNs.Visibility == Visibility.Visible) hlpp = helppage + "/alligator-model-view";
                else if (TabControl_PCAs.Visibility == Visibility.Visible) hlpp = helppage + "/alligator-model-view";
                else if (TabControl_TMs.Visibility == Visibility.Visible) hlpp = helppage + "/alligator-tmodel-view";
                else if (myValidationInput.Visibility == Visibility.Visible) hlpp = helppage + "/alligator-prediction-input";
                else if (myValidationOptions.Visibility == Visibility.Visible) hlpp = helppage + "/validation-options";
                else if (myValidationOutput.Visibility == Visibility.Visible) hlpp = helppage ?? "";
                else if (myProjectData.Visibility == Visibility.Visible && projects[0].series.Count == 0 && projects[0].defaults.Count == 0)
                    hlpp = helppage + "/alligator-start";
                else if (myProjectData.Visibility == Visibility.Visible) hlpp = helppage + "/alligator-project-view";
                else if (myProjectSettings.Visibility == Visibility.Visible) hlpp = helppage ?? "";
                else if (myProgramSettings.Visibility == Visibility.Visible) hlpp = helppage ?? "";
                else if (myWaveletGrid.Visibility == Visibility.Visible) hlpp = helppage ?? "";
                else if (mySpectraSearch.Visibility == Visibility.Visible) hlpp = helppage ?? "";
            }
            catch (WebException ew)
            {
                // ProtocolError means the server answered with an error status, so hlpp stays at
                // the base address. Other failures, such as no connection or an unresolved host,
                // switch to the local help file.
                if (ew.Status == WebExceptionStatus.ProtocolError)
                {
                }
                else
                {
                    string path = "%UserProfile%\\Alligator";
                    // The environment variable is expanded to the current user's profile folder
                    // and turned into a file URL for a help.html inside a subfolder of it.
                    path = Environment.ExpandEnvironmentVariables(path);
                    hlpp = "file://" + path + "/help.html";
                }
            }
            catch (UriFormatException)
            {
                // An empty or malformed help address cannot be probed; hlpp is left as it is.
            }
            // Process.Start hands the web or file address to its associated program. Any failure,
            // including an empty address, is caught and only stored in a local string, so the user
            // sees nothing.
            try
            {
                Process.Start(hlpp);
            }
            catch (Exception e4)
            {
                string message1 = e4.Message.ToString();
            }
        }

        /// <summary>
        /// spc is rebuilt from aktiveserie before any back handler runs, so whichever handler is
        /// chosen works on the data of the active series. Only the model result grids are checked
        /// here, not the input grids used by OnModelingStart.
        /// </summary>
        private void OnNewModelBack(object sender, RoutedEventArgs e)
        {
            spc=Serie2spc(aktiveserie);
            if (myNewPLSModelGrid.Visibility == Visibility.Visible)
            {
                OnNewPLSModelBack(null, null);
            }
            else if (myNewPCAModelGrid.Visibility == Visibility.Visible)
            {
                OnNewPCAModelBack(null, null);
            }
            else if (myNewMLRModelGrid.Visibility == Visibility.Visible)
            {
                OnNewMLRModelBack(null, null);
            }
            else if (myNewLOCALModelGrid.Visibility == Visibility.Visible)
            {
                OnNewLOCALModelBack(null, null);
            }
            else if (myNewSVMModelGrid.Visibility == Visibility.Visible)
            {
                OnNewSVMModelBack(null, null);
            }
            else if (myNewANNModelGrid.Visibility == Visibility.Visible)
            {
                OnNewANNModelBack(null, null);
            }
            else if (myNewDAModelGrid.Visibility == Visibility.Visible)
            {
                OnNewDAModelBack(null, null);
            }
        }

        /// <summary>
        /// Opens the options context menu held as a window resource for the visible model grid. For
        /// PLS and PCA, the 2D mode selector is first set to index 0 and OnCB2DClose is run with it
        /// as the sender, so the menu opens with that mode applied.
        /// </summary>
        private void OnNewOptions(object sender, RoutedEventArgs e)
        {
            if (myNewPLSModelGrid.Visibility == Visibility.Visible)
            {
                myNMPLS2Dmode.SelectedIndex = 0;
                OnCB2DClose(myNMPLS2Dmode, null);
                ContextMenu contextMenu = FindResource("PLSMLCM") as ContextMenu;
                contextMenu.IsOpen = true;
            }
            else if (myNewPCAModelGrid.Visibility == Visibility.Visible)
            {
                myNMPCA2Dmode.SelectedIndex = 0;
                OnCB2DClose(myNMPCA2Dmode, null);
                ContextMenu contextMenu = FindResource("PCAMLCM") as ContextMenu;
                contextMenu.IsOpen = true;
            }
            else if (myNewMLRModelGrid.Visibility == Visibility.Visible)
            {
                ContextMenu contextMenu = FindResource("MLRMLCM") as ContextMenu;
                contextMenu.IsOpen = true;
            }
            else if (myNewLOCALModelGrid.Visibility == Visibility.Visible)
            {
                ContextMenu contextMenu = FindResource("LOCALMLCM") as ContextMenu;
                contextMenu.IsOpen = true;
            }
            else if (myNewSVMModelGrid.Visibility == Visibility.Visible)
            {
                ContextMenu contextMenu = FindResource("SVMMLCM") as ContextMenu;
                contextMenu.IsOpen = true;
            }
            else if (myNewANNModelGrid.Visibility == Visibility.Visible)
            {
                ContextMenu contextMenu = FindResource("ANNMLCM") as ContextMenu;
                contextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Starts a new series that copies the header fields of the active series; Created is set
        /// to the current time instead. Which samples follow depends on the visible grid and, for
        /// PLS, on the menu item that sent the event.
        /// </summary>
        private void OnSelectionSave(object sender, EventArgs e)
        {
            Serie tserie = new Serie();
            tserie.Nw = aktiveserie.Nw;
            tserie.Sw = aktiveserie.Sw;
            tserie.Ew = aktiveserie.Ew;
            tserie.Mn = aktiveserie.Mn;
            tserie.Created = DateTime.Now;
            tserie.Dc = aktiveserie.Dc;
            tserie.xUnit = aktiveserie.xUnit;
            tserie.yUnit = aktiveserie.yUnit;
            tserie.Type = aktiveserie.Type;
            tserie.Source = aktiveserie.Source;
            // Constituent entries are added one by one to the new list, while the samples added
            // below are deep clones.
            for (int i = 0; i < aktiveserie.constituents.Count; i++)
            { tserie.constituents.Add(aktiveserie.constituents.ElementAt(i)); }

            if (myNewPCAModelGrid.Visibility == Visibility.Visible)
            {
                // Each ticked PCASample row names its source sample by origPosition, which is
                // 1-based, hence the minus one.
                for (int j = 0; j < myNewPCAModelList.Items.Count; j++)
                {
                    if ((myNewPCAModelList.Items[j] as PCASample).Select)
                    {
                        int origIndex = (myNewPCAModelList.Items[j] as PCASample).origPosition;
                        tserie.samples.Add(Accord.IO.Serializer.DeepClone(aktiveserie.samples.ElementAt(origIndex - 1)));
                        // Each added sample is a copy, given its 1-based place in the new series,
                        // e.g. the third selected sample gets Position 3, while the source sample
                        // keeps its own Position.
                        tserie.samples.ElementAt(tserie.Ns - 1).Position = tserie.Ns;
                    }
                }
            }
            else if (myNewMLRModelGrid.Visibility == Visibility.Visible)
            {
                for (int j = 0; j < myNewMLRModelList.Items.Count; j++)
                {
                    if ((myNewMLRModelList.Items[j] as PCASample).Select)
                    {
                        // In the MLR list the row's Position, not origPosition, is the 1-based
                        // index into aktiveserie.samples.
                        int oindex = (myNewMLRModelList.Items[j] as PCASample).Position;
                        tserie.samples.Add(Accord.IO.Serializer.DeepClone(aktiveserie.samples.ElementAt(oindex - 1)));
                        tserie.samples.ElementAt(tserie.Ns - 1).Position = tserie.Ns;
                    }
                }
            }

            else if (myNewPLSModelGrid.Visibility == Visibility.Visible &&
                (sender as MenuItem).Name == "BVSPLSSaveSelection")
            {
                // mod is the skip value plus one, and s counts the points kept. A point is kept if
                // its distance from preoffset is a multiple of mod and it lies below spc.nw minus
                // postoffset. For example, with Nw and spc.nw of 10, preoffset 2, postoffset 1 and
                // skip 1, mod is 2 and i = 2, 4, 6, 8 are kept, so s = 4.
                int mod = (int)myPLSSkip.Value.Value + 1; int s = 0;
                for (int i = nmdl.preoffset; i < aktiveserie.Nw; i++)
                { if ((i - nmdl.preoffset) % mod == 0 && i < spc.nw - nmdl.postoffset) s++; }
                // The reduced series is indexed by point number, from 1 to the number of kept
                // points.
                tserie.Nw = s; tserie.Sw = 1f; tserie.Ew = tserie.Nw;
                tserie.Type = "BVSPLS selected";
                tserie.xUnit = "datapoints";

                // Every sample of the active series is copied here, ticked or not. Only the listed
                // descriptive fields are taken, and the spectrum is replaced by the reduced array.
                for (int i = 0; i < aktiveserie.Ns; i++)
                {
                    Sample sampleCopy = new Sample();
                    sampleCopy.Name = aktiveserie.samples[i].Name;
                    sampleCopy.Id = aktiveserie.samples[i].Id;
                    sampleCopy.Lab = aktiveserie.samples[i].Lab;
                    sampleCopy.Datetime = aktiveserie.samples[i].Datetime;
                    sampleCopy.Code = aktiveserie.samples[i].Code;
                    sampleCopy.Deleted = aktiveserie.samples[i].Deleted;
                    sampleCopy.Position = aktiveserie.samples[i].Position;
                    sampleCopy.Selected = aktiveserie.samples[i].Selected;
                    sampleCopy.Sn = aktiveserie.samples[i].Sn;
                    tserie.samples.Add(sampleCopy);
                    // val is sized from the count above, and s is then reused as the write index,
                    // using the same keep test as the counting loop.
                    float[] val = new float[s];
                    s = 0;
                    for (int j = nmdl.preoffset; j < aktiveserie.Nw; j++)
                    {

                        // A kept point is copied only when its bvs_io entry is 0. Otherwise its
                        // slot stays at the float default of zero, so every spectrum keeps the
                        // same length.
                        if ((j - nmdl.preoffset) % mod == 0 && j < spc.nw - nmdl.postoffset)
                        { if (bvs_io[s] == 0) val[s] = aktiveserie.samples[i].Spect[j]; s++; }
                    }
                    tserie.samples[i].Spect = val;
                }
            }
            else if (myNewPLSModelGrid.Visibility == Visibility.Visible)
            {
                // Without the BVSPLS menu item, the PLS list behaves like the PCA one: ticked rows
                // are cloned by origPosition and renumbered from 1.
                for (int j = 0; j < myNewPLSModelList.Items.Count; j++)
                {
                    if ((myNewPLSModelList.Items[j] as PCASample).Select)
                    {
                        int oindex = (myNewPLSModelList.Items[j] as PCASample).origPosition;
                        tserie.samples.Add(Accord.IO.Serializer.DeepClone(aktiveserie.samples.ElementAt(oindex - 1)));
                        tserie.samples.ElementAt(tserie.Ns - 1).Position = tserie.Ns;
                    }
                }
            }
            // An empty result, whether from no ticked rows or a visible grid with no branch here,
            // only shows a message and adds nothing.
            if (tserie.Ns == 0)
            {
                OnInformation("No samples selected."); return;
            }
            else
            {
                // The general Question dialog is reused for naming: the skip and start fields are
                // hidden, and the name, description and group fields are shown. The name defaults
                // to "subset from" plus the source name, and the names of the project's current
                // sets are listed below.
                Question inf = new Question();
                inf.Title = "Enter information";
                inf.SkipLbL.Content = "Name for sample set:";
                inf.mySkip.Visibility = Visibility.Collapsed;
                inf.myName.Visibility = Visibility.Visible;
                inf.myName.Text = "subset from " + aktiveserie.Name;
                inf.StartLbL.Content = "Description:";
                inf.myStart.Visibility = Visibility.Collapsed;
                inf.myID.Visibility = Visibility.Visible;
                inf.myID.Text = aktiveserie.Description;
                inf.GroupLbL.Content = "Group:";
                inf.myGroup.Visibility = Visibility.Visible;
                inf.GroupLbL.Visibility = Visibility.Visible;
                inf.myGroup.Text = aktiveserie.Group;

                inf.ListLbL.Visibility = Visibility.Visible;
                inf.ListLbL.Content = "Sample sets in project:";
                inf.ListLbL.Margin = new Thickness(5, 110, 5, 5);
                inf.myListSC.Visibility = Visibility.Visible;
                inf.myListSC.Margin = new Thickness(5, 110, 5, 5);
                inf.checkname = true;

                for (int i = 0; i < project.series.Count; i++)
                {
                    inf.myList.Children.Add(new TextBox { Text = project.series.ElementAt(i).Name, BorderThickness = new Thickness(0) });
                }

                // Only on OK is the set added. Name and description come from the dialog's name
                // and id values, while the group is read straight from its text box.
                if (inf.ShowDialog() == true)
                {
                    tserie.Name = inf.name;
                    tserie.Description = inf.id;
                    tserie.Group = inf.myGroup.Text;

                    project.series.Add(tserie);
                    // A history entry records the new set and its source, with key[0] and key[1]
                    // joined by a dot and the current Windows user name.
                    Message msg = new Message("", "", tserie.Name, "created a new serie " + tserie.Name +
                                               " as subset from " + aktiveserie.Name, key[0] + "." + key[1], Environment.UserName);
                    history.Add(msg);
                    all_o = spc.ns;
                }
            }
        }

        /// <summary>
        /// Mouse press on the grid opens the same options menu as the Options button; marking the
        /// event handled stops it from going on to parent elements.
        /// </summary>
        private void OnDGRPMD(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            OnNewOptions(null, null);
            e.Handled = true;
        }

        /// <summary>
        /// For each file list, clears the count and name boxes, looks up the picked series by name,
        /// and shows its sample count. Its Mn value is also shown when mySCDefault is ticked. With
        /// duplicate names the last match wins.
        /// </summary>
        private void CB_SelChanged(object sender, SelectionChangedEventArgs e)
        {
            // This list clears its boxes before testing the index, so index 0 or no selection
            // leaves them empty, like the lists that clear in an else branch.
            if (sender == MLRTFileList)
            {
                MLRTfileNo.Text = ""; MLRTfileSN.Text = "";
                // Index 0 of most lists is treated as no set, so only index 1 and up are looked
                // up; SRFileList and ANNRFileList also accept index 0.
                if (MLRTFileList.SelectedIndex >= 1)
                {
                    for (int i = 0; i < series.Count; i++)
                        if (series.ElementAt(i).Name == MLRTFileList.SelectedItem.ToString())
                        {
                            MLRTfileNo.Text = series.ElementAt(i).Ns.ToString() ?? "";
                            if (mySCDefault.IsChecked == true) MLRTfileSN.Text = series.ElementAt(i).Mn;
                        }
                }
            }
            else if (sender == MLRRFileList)
            {
                if (MLRRFileList.SelectedIndex >= 1)
                {
                    MLRRfileNo.Text = ""; MLRRfileSN.Text = "";
                    for (int i = 0; i < series.Count; i++)
                        if (series.ElementAt(i).Name == MLRRFileList.SelectedValue.ToString())
                        {
                            MLRRfileNo.Text = series.ElementAt(i).Ns.ToString() ?? "";
                            if (mySCDefault.IsChecked == true) MLRRfileSN.Text = series.ElementAt(i).Mn;
                        }
                }
                else { MLRRfileNo.Text = ""; MLRRfileSN.Text = ""; }
            }
            else if (sender == STFileList)
            {
                if (STFileList.SelectedIndex >= 1)
                {
                    STestfileNo.Text = ""; STestfileSN.Text = "";
                    for (int i = 0; i < series.Count; i++)
                        if (series.ElementAt(i).Name == STFileList.SelectedItem.ToString())
                        {
                            STestfileNo.Text = series.ElementAt(i).Ns.ToString() ?? "";
                            if (mySCDefault.IsChecked == true) STestfileSN.Text = series.ElementAt(i).Mn;
                        }
                }
                else { STestfileNo.Text = ""; STestfileSN.Text = ""; }
            }
            else if (sender == SRFileList)
            {
                if (SRFileList.SelectedIndex >= 0)
                {
                    SRfileNo.Text = ""; SRfileSN.Text = "";
                    for (int i = 0; i < series.Count; i++)
                        if (series.ElementAt(i).Name == SRFileList.SelectedItem.ToString())
                        {
                            SRfileNo.Text = series.ElementAt(i).Ns.ToString() ?? "";
                            if (mySCDefault.IsChecked == true) SRfileSN.Text = series.ElementAt(i).Mn;
                        }
                }
                else { SRfileNo.Text = ""; SRfileSN.Text = ""; }
            }
            else if (sender == ANNTFileList)
            {
                if (ANNTFileList.SelectedIndex >= 1)
                {
                    ANNTestfileNo.Text = ""; ANNTestfileSN.Text = "";
                    for (int i = 0; i < series.Count; i++)
                        if (series.ElementAt(i).Name == ANNTFileList.SelectedItem.ToString())
                        {
                            ANNTestfileNo.Text = series.ElementAt(i).Ns.ToString() ?? "";
                            if (mySCDefault.IsChecked == true) ANNTestfileSN.Text = series.ElementAt(i).Mn;
                        }
                }
                else { ANNTestfileNo.Text = ""; ANNTestfileSN.Text = ""; }
            }
            else if (sender == ANNRFileList)
            {
                if (ANNRFileList.SelectedIndex >= 0)
                {
                    ANNRfileNo.Text = ""; ANNRfileSN.Text = "";
                    for (int i = 0; i < series.Count; i++)
                        if (series.ElementAt(i).Name == ANNRFileList.SelectedItem.ToString())
                        {
                            ANNRfileNo.Text = series.ElementAt(i).Ns.ToString() ?? "";
                            if (mySCDefault.IsChecked == true) ANNRfileSN.Text = series.ElementAt(i).Mn;
                        }
                }
                else { ANNRfileNo.Text = ""; ANNRfileSN.Text = ""; }
            }
            else if (sender == DATFileList)
            {
                if (DATFileList.SelectedIndex >= 1)
                {
                    DATestfileNo.Text = ""; DATestfileSN.Text = "";
                    for (int i = 0; i < series.Count; i++)
                        if (series.ElementAt(i).Name == DATFileList.SelectedItem.ToString())
                        {
                            DATestfileNo.Text = series.ElementAt(i).Ns.ToString() ?? "";
                            if (mySCDefault.IsChecked == true) DATestfileSN.Text = series.ElementAt(i).Mn;
                        }
                }
                else { DATestfileNo.Text = ""; DATestfileSN.Text = ""; }
            }

            else if (sender == PLSTFileList)
            {
                // Picking a PLS test set first puts the BVS controls in their off state. After the
                // lookup it sets myBVST to index 1 and enables and ticks myBVSDisableCV. Index 0
                // or no selection leaves them at index 0, disabled and unticked.
                if (PLSTFileList.SelectedIndex >= 1)
                {
                    TestfileNo.Text = ""; TestfileSN.Text = "";
                    myBVST.SelectedIndex = 0;
                    myBVSDisableCV.IsEnabled = false;
                    myBVSDisableCV.IsChecked = false;
                    for (int i = 0; i < series.Count; i++)
                        if (series.ElementAt(i).Name == PLSTFileList.SelectedItem.ToString())
                        {
                            TestfileNo.Text = series.ElementAt(i).Ns.ToString() ?? "";
                            if (mySCDefault.IsChecked == true) TestfileSN.Text = series.ElementAt(i).Mn;
                        }
                    myBVST.SelectedIndex = 1;
                    myBVSDisableCV.IsEnabled = true;
                    myBVSDisableCV.IsChecked = true;
                }
                else
                {
                    TestfileNo.Text = ""; TestfileSN.Text = "";
                    myBVST.SelectedIndex = 0;
                    myBVSDisableCV.IsEnabled = false;
                    myBVSDisableCV.IsChecked = false;
                }
            }
            else if (sender == PLSRFileList)
            {
                if (PLSRFileList.SelectedIndex >= 1)
                {
                    RfileNo.Text = ""; RfileSN.Text = "";
                    for (int i = 0; i < series.Count; i++)
                        if (series.ElementAt(i).Name == PLSRFileList.SelectedItem.ToString())
                        {
                            RfileNo.Text = series.ElementAt(i).Ns.ToString() ?? "";
                            if (mySCDefault.IsChecked == true) RfileSN.Text = series.ElementAt(i).Mn;
                        }
                }
                else { RfileNo.Text = ""; RfileSN.Text = ""; }
            }

            else if (sender == lRFileList)
            {
                if (lRFileList.SelectedIndex >= 1)
                {
                    lRfileNo.Text = ""; lRfileSN.Text = "";
                    for (int i = 0; i < series.Count; i++)
                        if (series.ElementAt(i).Name == lRFileList.SelectedItem.ToString())
                        {
                            lRfileNo.Text = series.ElementAt(i).Ns.ToString() ?? "";
                            if (mySCDefault.IsChecked == true) lRfileSN.Text = series.ElementAt(i).Mn;
                        }
                }
                else { lRfileNo.Text = ""; lRfileSN.Text = ""; }
            }

            else if (sender == myPLSCVtype)
            {
                // The null test skips the update while myPLSCVcat is not yet created, since a
                // selection change can arrive before all named controls exist.
                if (myPLSCVcat != null)
                {
                    // Index 8 of the cross-validation type shows the category control. Index 0
                    // hides the factor and group controls and resets the group value to 1; any
                    // other index shows them.
                    if (myPLSCVtype.SelectedIndex == 8)
                        myPLSCVcat.Visibility = Visibility.Visible;
                    else myPLSCVcat.Visibility = Visibility.Collapsed;
                    if (myPLSCVtype.SelectedIndex == 0)
                    {
                        myPLSCVfactors.Visibility = Visibility.Collapsed;
                        myPLSCVg.Visibility = Visibility.Collapsed; myPLSCVg.Value = 1;
                    }
                    else
                    {
                        myPLSCVfactors.Visibility = Visibility.Visible;
                        myPLSCVg.Visibility = Visibility.Visible;
                    }
                }
            }

            else if (sender == myPCACVtype)
            {
                // Same rules as the PLS cross-validation selector, applied to the PCA controls.
                if (myPCACVcat != null)
                {
                    if (myPCACVtype.SelectedIndex == 8)
                        myPCACVcat.Visibility = Visibility.Visible;
                    else myPCACVcat.Visibility = Visibility.Collapsed;
                    if (myPCACVtype.SelectedIndex == 0)
                    {
                        myPCACVfactors.Visibility = Visibility.Collapsed;
                        myPCACVg.Visibility = Visibility.Collapsed; myPCACVg.Value = 1;
                    }
                    else
                    {
                        myPCACVfactors.Visibility = Visibility.Visible;
                        myPCACVg.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        private void OnModelSearchStart(object sender, RoutedEventArgs e)
        {
            if (mlrpls) OnNewPLSModelSearchStart(); else OnNewMLRModelSearchStart();
        }

        /// <summary>
        /// Choosing mss19 disables and unticks mss14, and the other buttons re-enable it. The null
        /// return on mss40 stops the relabelling while the later controls are not yet created.
        /// </summary>
        private void OnSSKindChecked(object sender, RoutedEventArgs e)
        {
            RadioButton mycb = sender as RadioButton;
            if (mycb.Name == "mss19")
            {
                mss14.IsEnabled = false; mss14.IsChecked = false;
            }
            else { mss14.IsEnabled = true; }
            if (mss40 == null) return;
            if (mycb.Name == "mss19")
            {
                // The mss19 labels carry four numbers per entry, with 3 as the last one.
                mss40.Content = "SG notation";
                // The average step between data points, (Ew - Sw) / (Nw - 1), picks the label set.
                // For example, Sw 1100, Ew 2498 and Nw 1399 give a step of 1, so the larger
                // numbers (10, 20, 30, 40) are shown. Nw 700 gives a step of 2, which is not below
                // 2.0, so the smaller numbers (5, 10, 15, 20) are shown.
                if ((aktiveserie.Ew - aktiveserie.Sw) / (aktiveserie.Nw - 1) < 2.0)
                {
                    mss31.Content = "0"; mss41.Content = "- 0,0,0,3";
                    mss42.Content = "SNV detrend 1,10,10,3"; mss43.Content = "SNV 2,20,20,3";
                    mss44.Content = "detrend 3,30,30,3"; mss45.Content = "MSC 3,40,40,3";
                }
                else
                {
                    mss31.Content = "0"; mss41.Content = "- 0,0,0,3";
                    mss42.Content = "SNV detrend 1,5,5,3"; mss43.Content = "SNV 2,10,10,3";
                    mss44.Content = "detrend 3,15,15,3"; mss45.Content = "MSC 3,20,20,3";
                }

            }
            else if (mycb.Name == "mss18")
            {
                // The mss18 labels carry three numbers per entry, and the last entry starts with 4
                // instead of 3.
                mss40.Content = "Norris notation";
                if ((aktiveserie.Ew - aktiveserie.Sw) / (aktiveserie.Nw - 1) < 2.0)
                {
                    mss31.Content = "0"; mss41.Content = "- 0,0,0";
                    mss42.Content = "SNV detrend 1,10,10"; mss43.Content = "SNV 2,20,20";
                    mss44.Content = "detrend 3,30,30"; mss45.Content = "MSC 4,40,40";
                }
                else
                {
                    mss31.Content = "0"; mss41.Content = "- 0,0,0";
                    mss42.Content = "SNV detrend 1,5,5"; mss43.Content = "SNV 2,10,10";
                    mss44.Content = "detrend 3,15,15"; mss45.Content = "MSC 4,20,20";
                }
            }
            else
            {
                // Any other button gives four numbers per entry ending in 1, and mss31 shows "1"
                // instead of "0".
                mss40.Content = "ISI notation";
                if ((aktiveserie.Ew - aktiveserie.Sw) / (aktiveserie.Nw - 1) < 2.0)
                {
                    mss31.Content = "1"; mss41.Content = "- 0,0,1,1";
                    mss42.Content = "SNV detrend 1,10,10,1"; mss43.Content = "SNV 2,20,20,1";
                    mss44.Content = "detrend 3,30,30,1"; mss45.Content = "MSC 4,40,40,1";
                }
                else
                {
                    mss31.Content = "1"; mss41.Content = "- 0,0,1,1";
                    mss42.Content = "SNV detrend 1,5,5,1"; mss43.Content = "SNV 2,10,10,1";
                    mss44.Content = "detrend 3,15,15,1"; mss45.Content = "MSC 4,20,20,1";
                }
            }
        }
    }
}

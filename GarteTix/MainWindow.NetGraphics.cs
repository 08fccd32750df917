/*
 * Drives the filter list and the network graphics view of the main window. The filter handlers act
 * on the Filter items selected in myProjectFilters: they edit gates through FilterDialog, rename
 * through Question, and remove entries from filters or add deep copies to it. The network graphics
 * handlers fill NetSeries with the project's sets that have spectral points. They then either draw
 * the selected sets' spectra as lines, or build a matrix of one wavelength's value per sample name
 * and set for a scatter. Both drawing paths share the fields spc and nmdl and the same
 * transfer-model matching when NetGraphSTD is on, and both warn when the selected sets disagree in
 * range or units.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using OxyPlot;
using OxyPlot.Axes;

namespace GarteTix
{
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Mouse-up on the filter list opens the editor for the selected filter; the work is done
        /// in the overload without arguments below.
        /// </summary>
        private void OnProjectFiltersMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            OnProjectFiltersMouseUp();
        }

        /// <summary>
        /// Edits the gates of the one selected filter. The three checks run in order, so an empty
        /// filter list is reported before an empty or multiple selection. The dialog has four gate
        /// rows (wavelength, min, max) and three tunnel checkboxes: Tunnel12 belongs to the first
        /// gate, Tunnel23 to the second and Tunnel34 to the third.
        /// </summary>
        private void OnProjectFiltersMouseUp()
        {
            if (filters.Count == 0)
                OnInformation("No filter in project.");
            else if (myProjectFilters.SelectedItems.Count == 0)
                OnInformation("No filter selected in project view.");
            else if (myProjectFilters.SelectedItems.Count > 1)
                OnInformation("Please select one filter only.");
            else
            {
                Filter nmodel = myProjectFilters.SelectedItem as Filter;
                // The dialog is built over project.filters and gets the same key that later goes
                // into the history entry.
                FilterDialog window = new FilterDialog(project.filters);
                window.key = key;

                // Defaults are an empty wavelength and a 0.0 to 10.0 range for each of the four
                // rows, with all tunnels off; rows for which the filter has gates are overwritten
                // below.
                window.WL.Text = "";
                window.Min.Text = "0.0";
                window.Max.Text = "10.0";
                window.WL2.Text = "";
                window.Min2.Text = "0.0";
                window.Max2.Text = "10.0";
                window.WL3.Text = "";
                window.Min3.Text = "0.0";
                window.Max3.Text = "10.0";
                window.WL4.Text = "";
                window.Min4.Text = "0.0";
                window.Max4.Text = "10.0";
                window.Tunnel12.IsChecked = false;
                window.Tunnel23.IsChecked = false;
                window.Tunnel34.IsChecked = false;

                // The keep, replace, unselect and delete buttons and the import control are
                // hidden, and rows r4 to r6 are collapsed to zero height so the window fits in 290
                // pixels.
                window.keep.Visibility = Visibility.Hidden;
                window.replace.Visibility = Visibility.Hidden;
                window.unselect.Visibility = Visibility.Hidden;
                window.delete.Visibility = Visibility.Hidden;

                window.xUnit.ItemsSource = xUnit;
                window.xUnit.SelectedValue = nmodel.xUnit;
                window.myImportZSM.Visibility = Visibility.Hidden;

                window.r4.Height = new GridLength(0);
                window.r5.Height = new GridLength(0);
                window.r6.Height = new GridLength(0);
                window.Height = 290;

                // The first gate is read without a count check, so the filter must hold at least
                // one gate. Gates two to four fill their rows only when present; for example, a
                // filter with two gates leaves rows three and four at their defaults.
                window.WL.Text = nmodel.gates[0].Wl.ToString();
                window.Min.Text = nmodel.gates[0].Min.ToString();
                window.Max.Text = nmodel.gates[0].Max.ToString();

                if(nmodel.gates[0].tunnel)
                    window.Tunnel12.IsChecked = true;

                if (nmodel.gates.Count > 1)
                {
                    window.WL2.Text = nmodel.gates[1].Wl.ToString();
                    window.Min2.Text = nmodel.gates[1].Min.ToString();
                    window.Max2.Text = nmodel.gates[1].Max.ToString();

                    if (nmodel.gates[1].tunnel)
                        window.Tunnel23.IsChecked = true;
                }
                if (nmodel.gates.Count > 2)
                {
                    window.WL3.Text = nmodel.gates[2].Wl.ToString();
                    window.Min3.Text = nmodel.gates[2].Min.ToString();
                    window.Max3.Text = nmodel.gates[2].Max.ToString();

                    if (nmodel.gates[2].tunnel)
                        window.Tunnel34.IsChecked = true;
                }
                if (nmodel.gates.Count > 3)
                {
                    window.WL4.Text = nmodel.gates[3].Wl.ToString();
                    window.Min4.Text = nmodel.gates[3].Min.ToString();
                    window.Max4.Text = nmodel.gates[3].Max.ToString();
                }
                window.Title = "Filter: " + nmodel.Name;

                // The filter is changed only on OK; cancelling leaves both the filter and the
                // history untouched.
                if (window.ShowDialog() == true)
                {
                    nmodel.Created = DateTime.Now;

                    nmodel.xUnit = window.xUnit.Text;
                    // The gate list is rebuilt from scratch. Each row with a non-empty wavelength
                    // adds one gate in row order, so leaving row two empty while row three is
                    // filled yields two gates, the second taken from row three. double.Parse reads
                    // with the current culture and throws on text it cannot read.
                    nmodel.gates.Clear();

                    if (window.WL.Text.Length > 0)
                        nmodel.gates.Add(new Gate
                        {
                            Wl = double.Parse(window.WL.Text),
                            Min = double.Parse(window.Min.Text),
                            Max = double.Parse(window.Max.Text),
                            tunnel = (bool)window.Tunnel12.IsChecked
                        });
                    if (window.WL2.Text.Length > 0)
                        nmodel.gates.Add(new Gate
                        {
                            Wl = double.Parse(window.WL2.Text),
                            Min = double.Parse(window.Min2.Text),
                            Max = double.Parse(window.Max2.Text),
                            tunnel = (bool)window.Tunnel23.IsChecked
                        });
                    if (window.WL3.Text.Length > 0)
                        nmodel.gates.Add(new Gate
                        {
                            Wl = double.Parse(window.WL3.Text),
                            Min = double.Parse(window.Min3.Text),
                            Max = double.Parse(window.Max3.Text),
                            tunnel = (bool)window.Tunnel34.IsChecked
                        });
                    // The fourth gate has no checkbox after it and is always stored with tunnel
                    // set to false.
                    if (window.WL4.Text.Length > 0)
                        nmodel.gates.Add(new Gate
                        {
                            Wl = double.Parse(window.WL4.Text),
                            Min = double.Parse(window.Min4.Text),
                            Max = double.Parse(window.Max4.Text),
                            tunnel = false
                        });

                    // Each saved edit appends one history entry that names the filter and carries
                    // key[0] and key[1] joined by a dot, plus the current user name.
                    Message message = new Message("", "", nmodel.Name, " modified filter " + nmodel.Name, key[0] + "." + key[1], Environment.UserName);
                    project.history.Add(message);
                }
            }
        }

        /// <summary>
        /// Renames the selected filter and edits its description through Question, with checkname
        /// set to false. Selecting more than one filter only shows a warning; that dialog call is
        /// not awaited, so the method returns right away.
        /// </summary>
        private void OnFilterRename(object sender, EventArgs e)
        {
            if (myProjectFilters.SelectedItem is Filter)
            {
                if (myProjectFilters.SelectedItems.Count > 1)
                {
                    DialogManager.ShowMessageAsync(this, "Warning", "Please select only one filter to rename.");
                }
                else
                {
                    // The loop runs at most once, because a selection of more than one item is
                    // rejected above.
                    foreach (Filter data in myProjectFilters.SelectedItems)
                    {
                        Question window = new Question();
                        window.checkname = false;
                        window.myName.Text = data.Name;
                        window.myID.Text = data.Description;

                        // Exceptions from the dialog or from setting the properties are shown as
                        // warnings instead of leaving the handler.
                        try
                        {
                            if (window.ShowDialog() == true)
                            {
                                data.Name = window.myName.Text;
                                data.Description = window.myID.Text;
                            }
                            else
                            {
                                OnInformation("Renaming aborted.");
                            }
                        }
                        catch (Exception ex)
                        {
                            OnWarning(ex.Message);
                        }
                    }
                    // Items.Refresh makes the list show the new name and description.
                    myProjectFilters.Items.Refresh();
                }
            }
            else
                OnInformation("No filter selected.");
        }

        /// <summary>
        /// Works like OnFilterRename but also edits Group. The Question dialog's skip and start
        /// fields are hidden, their labels are reused for name and description, and the group row
        /// is shown. No exceptions are caught here, and cancelling shows no message.
        /// </summary>
        private void OnFilterRename2(object sender, EventArgs e)
        {
            if (myProjectFilters.SelectedItem is Filter)
            {
                if (myProjectFilters.SelectedItems.Count > 1)
                {
                    DialogManager.ShowMessageAsync(this, "Warning", "Please select only one filter to rename.");
                }
                else
                {
                    foreach (Filter data in myProjectFilters.SelectedItems)
                    {
                        Question window = new Question();
                        window.SkipLbL.Content = "Name:";
                        window.mySkip.Visibility = Visibility.Hidden;
                        window.myName.Visibility = Visibility.Visible;
                        window.myName.Text = data.Name;
                        window.StartLbL.Content = "Description:";
                        window.myStart.Visibility = Visibility.Hidden;
                        window.myID.Visibility = Visibility.Visible;
                        window.myID.Text = data.Description;
                        window.GroupLbL.Visibility = Visibility.Visible;
                        window.myGroup.Visibility = Visibility.Visible;
                        window.myGroup.Text = data.Group;
                        if (window.ShowDialog() == true)
                        {
                            data.Name = window.myName.Text;
                            data.Description = window.myID.Text;
                            data.Group = window.myGroup.Text;
                        }
                    }
                    // Setting ItemsSource to null and back to project.filters rebinds the list so
                    // the changed values are shown.
                    myProjectFilters.ItemsSource = null;
                    myProjectFilters.ItemsSource = project.filters;
                }
            }
            else
                OnInformation("No filter selected.");

        }

        private void OnFilterRemove(object sender, EventArgs e)
        {
            OnFilterRemove();
        }

        /// <summary>
        /// Asks about each selected filter in turn and removes only the confirmed ones from
        /// filters. The selection is copied first, so the loop works on a fixed list while items
        /// are removed. Each dialog is awaited before the next one is shown; for example, three
        /// selected filters give three yes/no questions in selection order.
        /// </summary>
        private async void OnFilterRemove()
        {
            ObservableCollection<Filter> selectedModels = new ObservableCollection<Filter>();
            if (myProjectFilters.SelectedItem is Filter )
            {
                foreach (Filter data in myProjectFilters.SelectedItems)
                {
                    selectedModels.Add(data);
                }
                int i = 0;
                while (i < selectedModels.Count)
                {
                    var mySettings = new MetroDialogSettings()
                    {
                        AffirmativeButtonText = "Yes",
                        NegativeButtonText = "No",
                    };
                    string outt = "Shall the model '" + selectedModels.ElementAt(i).Name + "' be removed permanently from the project?";
                    MessageDialogResult res = await DialogManager.ShowMessageAsync(this, selectedModels.ElementAt(i).Name, outt, MessageDialogStyle.AffirmativeAndNegative, mySettings);
                    if (res == MessageDialogResult.Affirmative)
                    {
                        var modelToDelete = selectedModels.ElementAt(i);
                        filters.Remove(modelToDelete);
                    }
                    i++;
                }
            }
            else
                OnInformation("No filter selected.");
        }

        private void OnFilterCopy(object sender, EventArgs e)
        {
            OnFilterCopy();
        }

        /// <summary>
        /// Appends a deep clone of each selected filter to the end of filters, so the originals are
        /// left unchanged.
        /// </summary>
        private void OnFilterCopy()
        {
            ObservableCollection<Filter> nmodels = new ObservableCollection<Filter>();
            if (myProjectFilters.SelectedItem is Filter)
            {
                foreach (Filter data in myProjectFilters.SelectedItems)
                {
                    nmodels.Add(data);
                }
                for (int i = 0; i < nmodels.Count; i++)
                {
                    filters.Add(Accord.IO.Serializer.DeepClone(nmodels.ElementAt(i)));
                    // The clone just added is the last element, and ' (Copy)' is appended to its
                    // name; copying a copy gives a name ending in ' (Copy) (Copy)'.
                    filters.ElementAt(filters.Count - 1).Name = filters.ElementAt(filters.Count - 1).Name + " (Copy)";
                }
            }
            else
                OnInformation("No filter selected.");
        }



        private void OnFiltersUnselect(object sender, EventArgs e)
        {
            OnFiltersUnselect();
        }

        /// <summary>
        /// Clears the selection in the filter list; an exception here is caught and its message is
        /// not shown.
        /// </summary>
        private void OnFiltersUnselect()
        {
            try
            {
                myProjectFilters.UnselectAll();
            }
            catch (Exception ex)
            {
                string message = ex.Message;
            }
        }

        private void OnFilterImportProject(object sender, System.EventArgs e)
        {
            OnImportFromProject(12);
        }


        /// <summary>
        /// Opens the context menu of myNetwork from a normal click.
        /// </summary>
        private void OnNetworkOpen(object sender, RoutedEventArgs e)
        {
            myNetwork.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Switches the screen to the network graphics view. The project must hold at least two
        /// sample sets, counted over all sets before the filter on Nw below. The scatter and output
        /// controls start hidden or disabled until a plot or scatter is drawn.
        /// </summary>
        private void OnNetGraphicsOpen(object sender, RoutedEventArgs e)
        {
            if (project.series.Count < 2)
            {
                OnInformation("This feature requires at least two sample sets in the project.");
            }
            else
            {
                netgrr2.Height = new GridLength(0);
                stst3a.Visibility = Visibility.Hidden;
                stst3b.Visibility = Visibility.Hidden;
                NGOut1.IsEnabled = false;
                NGOut2.IsEnabled = false;

                ClearScreen();
                myNetGraphicsGrid.Visibility = Visibility.Visible;
                myNetGraphicsLeft.Visibility = Visibility.Visible;
                NetGraphPlotRMS.IsEnabled = false;

                ObservableCollection<Serie> ntest = new ObservableCollection<Serie>();
                // Only sets with at least one spectral point are offered, and they are sorted by
                // name using CompareNatural.
                foreach (Serie data in project.series)
                {
                    if (data.Nw > 0)
                        ntest.Add(data);
                }
                ntest = new ObservableCollection<Serie>(ntest.OrderBy(f => f.Name, new CustomComparer<string>((x, y) => CompareNatural(x, y))));

                NetSeries.AutoGenerateColumns = false;
                NetSeries.ItemsSource = ntest;
                // The height of the set list is capped at 240 pixels less than the window height.
                NetSeries.MaxHeight = Height - 240;
            }
        }

        /// <summary>
        /// The Plot button shows the line-plot controls, resets nmdl's pre and post offsets to 0,
        /// and draws the selected sets untreated (kind 0), limited to 200 spectra per set.
        /// </summary>
        private void OnNetGraphPlot(object sender, RoutedEventArgs e) //Plot selected spectra
        {
            netgrr2.Height = new GridLength(40);
            stst3a.Visibility = Visibility.Hidden;
            stst3b.Visibility = Visibility.Visible;
            NGOut1.IsEnabled = true;
            NGOut2.IsEnabled = false;
            if (nmdl != null)
            {
                nmdl.ppostoffset = 0;
                nmdl.ppreoffset = 0;
            }
            OnNetGraphPlot(0, new int[0], false);
        }

        /// <summary>
        /// Draws the spectra of every selected set into myNetGraphPlot, optionally after the math
        /// treatment given by kind and param. For each set it converts the Serie to spc, optionally
        /// standardises it with a transfer model, and applies the treatment when kind is above 0.
        /// It then copies every spectrum into RMSSamples and paints up to 200 spectra unless all is
        /// true. After the loop, the RMS button is enabled only if every set matched the first one
        /// in range and point count.
        /// </summary>
        private void OnNetGraphPlot(int kind, int[] param, bool all) //Plot selected spectra, muster insert
        {
            List<String> ids = new List<string>() { };
            myNetGraphPlot.Model = null;
            // For a treatment, the panel gets a DataGrid for the treatment list. It is added only
            // when NetGraphSP holds exactly four children, so while it stays in place later calls
            // do not add a second one. It starts with zero height and is stored in mySMList.
            if(kind != 0 && NetGraphSP.Children.Count == 4)
            {
                DataGrid mySMList_d = new DataGrid();
                NetSeries.MaxHeight = Height - 150;
                mySMList_d.Name = "mySMList";
                mySMList_d.Margin = new Thickness(5, 5, 5, 5);
                mySMList_d.Height = 0;
                mySMList_d.Width = 150;
                mySMList_d.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                mySMList_d.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                mySMList_d.Columns.Add(AddDataGridTextColumn("Pos.", 30, true, "Sequence", 0));
                mySMList_d.Columns.Add(AddDataGridTextColumn("Math", 70, true, "Name", -1));
                mySMList_d.Columns.Add(AddDataGridTextColumn("Param", 40, true, "Param", -1));
                mySMList_d.Columns.Add(AddDataGridTextColumn("Data", 0, true, "Data", -1));
                mySMList_d.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
                mySMList_d.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
                mySMList_d.CanUserAddRows = false;
                NetGraphSP.Children.Add(mySMList_d);
                mySMList = mySMList_d;
            }
            NetGraphPlotRMS.IsEnabled = false;
            bool test1 = true, test2 = true, test3 = true; //range and x axis inidactor
            RMSSamples = new ObservableCollection<Sample>();

            if (nmdl == null)
                nmdl = new PredictionNew();
            // The offsets are read once here and written back before each set's treatment, so
            // every set starts its treatment from the same values even if a treatment changes
            // them.
            int i_offset = nmdl.ppostoffset, j_offset = nmdl.ppreoffset;

            for (int h = 0; h < NetSeries.SelectedItems.Count; h++) // Loop over selected spec batches
            {
                Serie data = NetSeries.SelectedItems[h] as Serie;
                ids.Add(data.Name);
                // aktiveserie and spc are fields, so after the loop they refer to the last
                // selected set.
                aktiveserie = data;
                spc = Serie2spc(data); // convert to spc

                // Each set is compared with the first selected one. test1 needs start and end
                // wavelengths within 0.001 and an equal point count, test2 an equal xUnit and
                // test3 an equal yUnit. The first set is compared with itself and always passes.
                if (Math.Abs(spc.sw - (NetSeries.SelectedItems[0] as Serie).Sw) > 0.001 || Math.Abs(spc.ew - (NetSeries.SelectedItems[0] as Serie).Ew) > 0.001 || spc.nw != (NetSeries.SelectedItems[0] as Serie).Nw)
                    test1 = false;
                if (data.xUnit != (NetSeries.SelectedItems[0] as Serie).xUnit)
                    test2 = false;
                if (data.yUnit != (NetSeries.SelectedItems[0] as Serie).yUnit)
                    test3 = false;
                // A transfer model qualifies when its Sn equals the spectra's mn and its Mn equals
                // targetsn; a model without a UID qualifies only in EXPERT mode.
                if (NetGraphSTD)
                {
                    List<TModel> tmods = new List<TModel>();
                    for (int i = 0; i < tmodels.Count; i++)
                    {
                        Console.Out.Write("spc: '" + spc.sn + "' - '" + spc.mn + "' \t tmodel: '" + tmodels.ElementAt(i).Sn + "' - '" + tmodels.ElementAt(i).Mn + "'\n");
                        if (tmodels.ElementAt(i).Sn == spc.mn && tmodels.ElementAt(i).Mn == targetsn && tmodels.ElementAt(i).UID != null)
                            tmods.Add(tmodels.ElementAt(i));
                        else if(EXPERT && tmodels.ElementAt(i).Sn == spc.mn && tmodels.ElementAt(i).Mn == targetsn)
                            tmods.Add(tmodels.ElementAt(i));
                    }
                    int tmod_sel = -1;
                    // If no model qualifies, the whole method stops, so later sets are not handled
                    // and the axis checks below do not run.
                    if (tmods.Count == 0)
                    {
                        OnWarning("No transfer model for spectra from instrument sn: " + spc.mn + " to target: " + targetsn + " available.");
                        return;
                    }
                    else if (std_on_the_fly && tmods.Count == 1)
                    {
                        tmod_sel = 0;
                    }
                    else
                    {
                        // With std_on_the_fly and exactly one match, that model is used without
                        // asking. Otherwise the user picks a model in Select, whose selected value
                        // is one-based: choosing the first model gives 0, and cancelling keeps -1,
                        // which leaves the set unstandardised.
                        Select window = new Select();
                        window.list = tmods;
                        window.mn = targetsn;
                        window.sn = spc.mn;
                        window.AllBtn.Visibility = Visibility.Hidden;
                        window.Display();
                        if (window.ShowDialog() == true)
                        {
                            tmod_sel = window.selected - 1;
                        }
                    }
                    if (tmod_sel > -1)
                    {
                        // nmdl is set up for one instrument. Each per-instrument array gets length
                        // 1 before TModel2Nmdl fills slot 0; then stdspc is run on spc with slot 0
                        // and that slot's flag is set.
                        nmdl.sns = new string[1];
                        nmdl.mns = new string[1];
                        nmdl.sws = new float[1];
                        nmdl.ews = new float[1];
                        nmdl.wis = new float[1];
                        nmdl.nws = new int[1];
                        TModel2Nmdl(tmods.ElementAt(tmod_sel), nmdl, 0);
                        nmdl.stdspc(spc, 0);
                        nmdl.std_flag[0] = true;
                    }
                } //Onthefly
                // The treatment result comes back in tspect and replaces the spectra of spc.
                if (kind > 0)
                {
                    nmdl.ppostoffset = i_offset;
                    nmdl.ppreoffset = j_offset;
                    MathTreatment(kind, param, true, false, false, spc, "");
                    spc.l_spect = tspect;
                }
                // Every spectrum of the set goes into RMSSamples before the 200-row cut below,
                // with Id set to the set name; row z of l_spect is sample z.
                for (int z = 0; z < data.samples.Count; z++)
                {
                    Sample n_data = new Sample();
                    n_data.Name = data.samples[z].Name;
                    n_data.Id = data.Name;
                    n_data.Sn = data.samples[z].Sn;
                    n_data.Spect = new float[data.Nw];
                    for (int i = 0; i < data.Nw; i++)
                    {
                        n_data.Spect[i] = spc.l_spect[z, i]; //rows: pos of sample, cols: pos of series
                    }
                    RMSSamples.Add(n_data);
                }
                // When all is false, a set with more than 200 spectra is cut to its first 200 rows
                // (for example, 350 spectra paint rows 0 to 199), and stst3b is shown.
                if (!all && data.Ns > 200)
                {
                    float[,] spect = new float[200, spc.nw];
                    for (int i = 0; i < 200; i++)
                    {
                        for (int j = 0; j < data.Nw; j++)
                        {
                            spect[i, j] = spc.l_spect[i, j];
                        }
                    }
                    spc.l_spect = spect;
                    spc.ns = 200;
                    stst3b.Visibility = Visibility.Visible;
                }
                PaintNetGraphOnCanvas(myNetGraphPlot, spc.l_spect, spc.ns, spc.nw, spc.sw, spc.ew, data.Dc, "");
            }
            // RMS needs all sets on one grid, so it stays disabled when any range or point count
            // differs.
            if (test1)
                NetGraphPlotRMS.IsEnabled = true;
            // Unit mismatches only produce a warning; the plot is kept.
            if (!test2 && !test3)
                OnWarning("x AND y axis of spectra in sample sets disagree.");
            else if (!test2)
                OnWarning("x axis of spectra in sample sets disagree.");
            else if (!test3)
                OnWarning("y axis of spectra in sample sets disagree.");
        }

        /// <summary>
        /// The Plot-all button sums the spectra in the selected sets. Above 2000, it asks whether
        /// to stop, with an estimate of count/200 seconds; for example, 3000 spectra give 15 s by
        /// integer division. Yes stops; No draws all spectra without the 200-row limit. The offsets
        /// are not reset here, unlike with the Plot button.
        /// </summary>
        private async void OnNetPlotAll(object sender, RoutedEventArgs e)
        {
            int count = 0;
            for (int i = 0; i < NetSeries.SelectedItems.Count; i++)
            {
                count += (NetSeries.SelectedItems[i] as Serie).Ns;
            }
            if (count > 2000)
            {
                var settings = new MetroDialogSettings()
                {
                    AffirmativeButtonText = "Yes",
                    NegativeButtonText = "No"
                };
                string ttt = "Information";
                string outt = "Plotting " + count + " spectra might take more than " + (count/200) + " s for the GUI to render properly. Moving the window or any other action will be as slow as well.\n\nStop plotting?";
                MessageDialogResult finish = await DialogManager.ShowMessageAsync(this, ttt, outt, MessageDialogStyle.AffirmativeAndNegative, settings);
                if (finish == MessageDialogResult.Affirmative)
                    return;
            }

            stst3b.Visibility = Visibility.Hidden;
            OnNetGraphPlot(0, new int[0], true);
        }

        /// <summary>
        /// The Scatter button sets up the wavelength picker nupanet from the lowest start and
        /// highest end among the selected sets, using the step of the last set in the loop. It also
        /// sets up the set picker nupbnet to range from 1 to the number of selected sets.
        /// </summary>
        private void OnNetGraphScatter(object sender, RoutedEventArgs e) //Scatter selected spectra
        {
            netgrr2.Height = new GridLength(30);
            NGOut1.IsEnabled = true;
            NGOut2.IsEnabled = true;
            stst3a.Visibility = Visibility.Visible;
            stst3b.Visibility = Visibility.Hidden;

            float min = 100000;
            float max = 1;
            float d = 1;
            bool redraw;
            for (int i = 0; i < NetSeries.SelectedItems.Count; i++)
            {
                Serie data = NetSeries.SelectedItems[i] as Serie;
                if (data.Sw < min)
                    min = data.Sw;
                if (data.Ew > max)
                    max = data.Ew;
                // This is the step between points; for example, Sw 1000, Ew 2000 and Nw 101 give
                // 10.
                d = (data.Ew - data.Sw) / (data.Nw - 1);
            }
            // The picker is set to min below; only when it already held min is the scatter drawn
            // here directly.
            redraw = nupanet.Value == min;
            nupanet.Minimum = min;
            nupanet.Maximum = max;
            nupanet.Interval = d;
            nupanet.Value = min;
            nupbnet.Minimum = 1;
            nupbnet.Maximum = NetSeries.SelectedItems.Count;
            nupbnet.Interval = 1;
            nupbnet.Value = 1;
            if (redraw)
            {
                OnNetGraphScatter(0, new int[0]);
            }
        }

        /// <summary>
        /// Builds a matrix with one row for each distinct sample name across the selected sets and
        /// one column per set. Each cell holds that sample's value at the wavelength in nupanet,
        /// and the matrix is painted as a scatter with the set chosen in nupbnet. Returns the
        /// matrix, or null when no transfer model is found. A sample absent from a set keeps 0 in
        /// that column; for example, sets A {s1, s2} and B {s2, s3} give three rows, and s1 in B
        /// and s3 in A stay 0.
        /// </summary>
        private float[,] OnNetGraphScatter(int kind, int[] param) //Scatter selected spectra, muster insert
        {
            try
            {
                int count = NetSeries.SelectedItems.Count;

                List<List<String>> deepid = new List<List<String>>();
                List<String> ids = new List<string>();
                float d = 1;

                for (int h = 0; h < count; h++)
                {
                    Serie data = NetSeries.SelectedItems[h] as Serie;
                    ids.Add(data.Name);

                    List<String> sortedids = new List<string>();
                    for (int i = 0; i < data.Ns; i++)
                    {
                        sortedids.Add(data.samples[i].Name);
                    }
                    sortedids = sortedids.OrderBy(f => f).ToList();

                    deepid.Add(sortedids);
                }
                // The HashSet removes duplicate names, so a name found in several sets maps to one
                // row. The row order is the set's enumeration order, which is used both here and
                // for the rows of lint.
                HashSet<String> uids = new HashSet<String>();
                for (int i = 0; i < deepid.Count; i++)
                {
                    for (int j = 0; j < deepid[i].Count; j++)
                    {
                        uids.Add(deepid[i][j]);
                    }
                }
                int numrows = uids.Count;
                float[,] lint = new float[numrows, count];

                bool test1 = true, test2 = true, test3 = true; //range indicator
                myNetGraphPlot.Model = null;
                for (int h = 0; h < NetSeries.SelectedItems.Count; h++)
                {
                    Serie data = NetSeries.SelectedItems[h] as Serie;
                    d = (data.Ew - data.Sw) / (data.Nw - 1);


                    // Index of the chosen wavelength in this set. The cast truncates toward zero:
                    // with Sw 1000 and step 10, 1505 gives 50, and 995 gives -0.5, which becomes 0
                    // rather than a negative index.
                    int position = (int)(((float)nupanet.Value.Value - data.Sw) / d);

                    // These are the same consistency checks as in the line plot, made against the
                    // first selected set.
                    if (Math.Abs(data.Sw - (NetSeries.SelectedItems[0] as Serie).Sw) > 0.001 || Math.Abs(data.Ew - (NetSeries.SelectedItems[0] as Serie).Ew) > 0.001 || data.Nw != (NetSeries.SelectedItems[0] as Serie).Nw)
                        test1 = false;
                    if (data.xUnit != (NetSeries.SelectedItems[0] as Serie).xUnit)
                        test2 = false;
                    if (data.yUnit != (NetSeries.SelectedItems[0] as Serie).yUnit)
                        test3 = false;
                    // spc is loaded from the current set, so the standardisation matches models
                    // against its instrument, as the plot does.
                    spc = Serie2spc(data);
                    // nmdl is created on first use. Standardisation follows the same model
                    // matching and selection as in the line plot, and no match returns null before
                    // anything is painted.
                    if (nmdl == null) nmdl = new PredictionNew();
                    if (NetGraphSTD)
                    {
                        List<TModel> tmods = new List<TModel>();
                        for (int i = 0; i < tmodels.Count; i++)
                        {
                            Console.Out.Write("spc: '" + spc.sn + "' - '" + spc.mn + "' \t tmodel: '" + tmodels.ElementAt(i).Sn + "' - '" + tmodels.ElementAt(i).Mn + "'\n");
                            if (tmodels.ElementAt(i).Sn == spc.mn && tmodels.ElementAt(i).Mn == targetsn && tmodels.ElementAt(i).UID != null)
                                tmods.Add(tmodels.ElementAt(i));
                            else if (EXPERT && tmodels.ElementAt(i).Sn == spc.mn && tmodels.ElementAt(i).Mn == targetsn)
                                tmods.Add(tmodels.ElementAt(i));
                        }
                        int tmod_sel = -1;
                        if (tmods.Count == 0)
                        {
                            OnWarning("No transfer model for spectra from instrument sn: " + spc.mn + " to target: " + targetsn + " available.");
                            return null;
                        }
                        else if (std_on_the_fly && tmods.Count == 1)
                        {
                            tmod_sel = 0;
                        }
                        else
                        {
                            Select window = new Select();
                            window.list = tmods;
                            window.mn = targetsn;
                            window.sn = spc.mn;
                            window.AllBtn.Visibility = Visibility.Hidden;
                            window.Display();
                            if (window.ShowDialog() == true)
                            {
                                tmod_sel = window.selected - 1;
                            }
                        }
                        if (tmod_sel > -1)
                        {
                            nmdl.sns = new string[1];
                            nmdl.mns = new string[1];
                            nmdl.sws = new float[1];
                            nmdl.ews = new float[1];
                            nmdl.wis = new float[1];
                            nmdl.nws = new int[1];
                            TModel2Nmdl(tmods.ElementAt(tmod_sel), nmdl, 0);
                            nmdl.stdspc(spc, 0);
                            nmdl.std_flag[0] = true;
                        }
                    } //Onthefly

                    // Unlike in the line plot, nmdl's offsets are not written back before the
                    // treatment here.
                    if (kind > 0)
                    {
                        MathTreatment(kind, param, true, false, false, spc, "");
                        spc.l_spect = tspect;
                    }
                    for (int i = 0; i < data.samples.Count; i++)
                    {
                        Sample n_data = new Sample();
                        n_data.Name = data.samples[i].Name;
                        // Values are read from row i of spc below, not from this stored spectrum,
                        // so a standardisation or treatment applied to spc is used for the scatter.
                        n_data.Spect = data.samples[i].Spect;
                        // Each sample is placed in the row whose name matches; a name that occurs
                        // twice in one set has its earlier value overwritten by the later one.
                        for (int j = 0; j < uids.Count; j++)
                        {
                            if (uids.ElementAt(j) == n_data.Name)
                            {
                                // A wavelength below the set's start or past its end gives 0
                                // instead of an index error.
                                if (position < 0 || position >= data.Nw)
                                    lint[j, h] = 0;
                                else
                                    lint[j, h] = spc.l_spect[i, Math.Max(0, position)];
                            }
                        }
                    }
                }
                // The plot is drawn with the zero-based index of the set picked in nupbnet, and it
                // is sized to the window minus fixed margins.
                PaintNetOnCanvas(myNetGraphPlot, lint, numrows, count, ids.ToArray(), (int)nupbnet.Value.Value - 1);
                myNetGraphPlot.Width = (ActualWidth - 450);
                myNetGraphPlot.Height = (ActualHeight - 80);
                // Both axes are titled with the yUnit of the first selected set.
                myNetGraphPlot.Model.Axes.ElementAt(0).Title = (NetSeries.SelectedItems[0] as Serie).yUnit;
                myNetGraphPlot.Model.Axes.ElementAt(1).Title = (NetSeries.SelectedItems[0] as Serie).yUnit;

                if (!test1)
                    OnWarning("The spectral ranges on the sample sets don't agree. Missing data points are set to 0.0 in the plot.");
                if (!test2 && !test3)
                    OnWarning("x AND y axis of spectra in sample sets disagree.");
                else if (!test2)
                    OnWarning("x axis of spectra in sample sets disagree.");
                else if (!test3)
                    OnWarning("y axis of spectra in sample sets disagree.");

                // The set-name combo box gets the names in selection order and shows the same set
                // as nupbnet.
                CB_PrePlotX.ItemsSource = ids;
                CB_PrePlotX.SelectedIndex = (int)nupbnet.Value.Value - 1;
                return lint;
            }
            catch (Exception ex)
            {
                // Errors are written to the log and make the method return null without a
                // message.
                string ParsedError = ex.Message + "\n\n" + ex.StackTrace.ToString();
                WriteErrorLog(ParsedError);
                return null;
            }
        }

    }
}

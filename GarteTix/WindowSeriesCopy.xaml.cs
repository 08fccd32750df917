/*
 * Copies, deletes, merges and deselects sample sets (Serie objects) chosen in the myProjectSeries
 * list. Copy and merge build a deep clone, let the user edit its name, description and group in a
 * reconfigured Question dialog, then add it to project.series. Removal deletes from series and
 * also drops the matching tab in TabControl_Samples together with the l_series entry at the same
 * index. Every completed copy, merge or removal adds a Message to history. Each handler first
 * takes a snapshot of the selected items, so the set it works over stays fixed while dialogs open
 * and the lists change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Accord.Math;

namespace GarteTix
{
    /// <summary>
    /// class that provides methods use in the process of pressing the Button_Sample_Remove
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Each selected set is copied on its own, with one dialog per set; cancelling a dialog
        /// skips only that set, and the loop goes on to the next.
        /// </summary>
        private void OnSerieCopy()
        {
            //relevant if one item is selected or more items are marked
            var selected = new ObservableCollection<Serie>();
            // The 'is Serie' test also rules out an empty selection, where SelectedItem is null,
            // so nothing happens when no set is marked.
            if (myProjectSeries.SelectedItem is Serie)
            {
                // Snapshot of SelectedItems, taken before any dialog opens or project.series
                // changes, so the for loop below indexes a collection that does not move under it.
                foreach (Serie data in myProjectSeries.SelectedItems)
                {
                    selected.Add(data);
                }
                for (int j = 0; j < selected.Count; j++)
                {
                    // opens dialog box with name and description of the selected serie

                    // create a deep clone (fully independent copy) of the serie
                    var data = Accord.IO.Serializer.DeepClone<Serie>((selected).ElementAt(j));
                    // open modified enter info controler

                    Question myQuestion = new Question();
                    // The same Question window is reused with labels and controls switched around:
                    // the skip field becomes a name box, the start field becomes a description
                    // box, and the group field becomes a combo box.
                    myQuestion.Title = "Enter information";
                    myQuestion.SkipLbL.Content = "Name for sample set:";
                    myQuestion.mySkip.Visibility = Visibility.Hidden;
                    myQuestion.myName.Visibility = Visibility.Visible;
                    // The name box starts with the source set's name, selected and focused, so
                    // typing replaces it at once.
                    myQuestion.myName.Text = data.Name;
                    // select the text
                    myQuestion.myName.SelectAll();
                    // set the focus on the text box
                    myQuestion.myName.Focus();
                    myQuestion.StartLbL.Content = "Description:";
                    // change (deactivate) then label that shows the spinner control
                    myQuestion.myStart.Visibility = Visibility.Hidden;
                    // myID is shown in place of the hidden myStart spinner and holds the
                    // description, which is read back later through myQuestion.id.
                    myQuestion.myID.Visibility = Visibility.Visible;
                    myQuestion.myID.Text = data.Description;
                    myQuestion.GroupLbL.Content = "Group:";
                    myQuestion.myGroup.Visibility = Visibility.Hidden;
                    // The plain group control is hidden here; myGroups, filled below, takes its
                    // place.
                    myQuestion.GroupLbL.Visibility = Visibility.Visible;

                    // create a collection of sample sets in the project
                    var groupsInProject = new HashSet<string>();
                    // The empty string is added first, so 'no group' can always be chosen and sits
                    // at index 0.
                    groupsInProject.Add("");
                    for (int i = 0; i < series.Count; i++)
                    {
                        // Group names are trimmed and gathered in a HashSet, so sets whose groups
                        // differ only by surrounding spaces give a single entry; null groups are
                        // left out.
                        if (((Serie)series.ElementAt(i)).Group != null) groupsInProject.Add(((Serie)series.ElementAt(i)).Group.Trim());
                    }
                    myQuestion.myGroups.Visibility = Visibility.Visible;
                    myQuestion.myGroups.ItemsSource = groupsInProject;
                    // Index 0 (the empty group) is the default selection before the dialog tries
                    // to select the copied set's own group.
                    myQuestion.myGroups.SelectedIndex = 0;
                    myQuestion.myGroups.SelectedItem = data.Group;

                    // don't need to enter information on predictions
                    myQuestion.r03.Height = new GridLength(0);
                    // Zero-height rows r03 and r05 hide the prediction inputs that this dialog
                    // does not use.
                    myQuestion.r05.Height = new GridLength(0);

                    // These width and margin values make room for the list of existing set names
                    // shown beside the input fields.
                    myQuestion.c0.Width = new GridLength(150);
                    myQuestion.Width = 410;
                    myQuestion.ListLbL.Visibility = Visibility.Visible;
                    myQuestion.ListLbL.Content = "Sample sets in project:";
                    myQuestion.ListLbL.Margin = new Thickness(0, 10, 5, 5);
                    myQuestion.myListSC.Visibility = Visibility.Visible;
                    myQuestion.myListSC.Margin = new Thickness(0, 10, 5, 5);

                    // checkname is turned on for the name entry in this dialog; its effect lies
                    // inside Question.
                    myQuestion.checkname = true;

                    // One borderless TextBox per set already in project.series, so the user can
                    // see the names that are already taken while choosing a new one.
                    for (int i = 0; i < project.series.Count; i++)
                    {
                        TextBox mybox = new TextBox();
                        mybox.Text = ((Serie)project.series.ElementAt(i)).Name;
                        mybox.BorderThickness = new Thickness(0);
                        myQuestion.myList.Children.Add(mybox);
                    }
                    // The clone is changed and added only when the dialog returns true; otherwise
                    // it is dropped.
                    if ((bool)myQuestion.ShowDialog())
                    {
                        // take over new information for name and description
                        data.Name = myQuestion.name;
                        // The group comes from the combo box text, so a group typed there or
                        // picked from the list becomes the clone's group.
                        data.Description = myQuestion.id;
                        data.Group = myQuestion.myGroups.Text;
                        // The clone gets an empty UID. OnSerieRemove treats a null or empty UID as
                        // not tied to a LOCAL model, so the copy can be deleted even if its source
                        // cannot.
                        data.UID = "";

                        // set the DateTime of the deep copy to now
                        data.Created = DateTime.Now;
                        // add the deep clone to the project and series list
                        project.series.Add(data);
                        //protecol the action
                        Message msg = new Message("", "", data.Name, "copied serie " + ((Serie)selected.ElementAt(j)).Name + " to new serie " + data.Name, key[0] + "." + key[1], Environment.UserName);
                        // The history entry names both the source set (taken from the snapshot)
                        // and the new name, together with the joined key parts and the current
                        // Windows user name.
                        history.Add(msg);
                        // blocks incremental update of axis, which will be prevented later
                        this.all_o = data.Ns;

                    }
                }
            }
        }

        /// <summary>
        /// Event-handler wrapper, so the removal logic can be wired to a UI event and also called
        /// directly.
        /// </summary>
        private void OnSerieRemove(object sender, EventArgs e)
        {
            OnSerieRemove();
        }

        /// <summary>
        /// Method to permanently delete the observable collection series or samples - no direct calibration based on the original spectra possible
        /// </summary>
        private async void OnSerieRemove()
        {
            // relevant if one item is selected or more items are marked
            var selectedSeries = new ObservableCollection<Serie>();
            // When nothing is selected, the else branch at the end tells the user instead of doing
            // nothing.
            if (myProjectSeries.SelectedItem is Serie)
            {
                //ask user to confirm delete
                bool flag_all = false;
                foreach (Serie data in myProjectSeries.SelectedItems)
                {
                    selectedSeries.Add(data);
                }
                for (int i = 0; i < selectedSeries.Count; i++)
                {
                    // A set with a non-empty UID stops the whole loop through break. Sets before
                    // it have already been handled; it and all sets after it stay in the project.
                    if (selectedSeries.ElementAt(i).UID != null && selectedSeries.ElementAt(i).UID.Length > 0)
                    {
                        if (selectedSeries.Count > 1)
                        {
                            // The wording changes with the selection size only; both branches
                            // refuse the deletion the same way.
                            OnInformation("The sample set '" + selectedSeries.ElementAt(i).Name + "' is (or more sample sets) the database or repeatability sample set for at least one LOCAL model.\nTherefore it cannot be deleted.");
                        }
                        else
                        {
                            OnInformation("The sample set '" + selectedSeries.ElementAt(i).Name + "' is the database or repeatability sample set for at least one LOCAL model.\nTherefore it cannot be deleted.");
                        }
                        break;
                    }

                    if (flag_all)
                    {
                        // delete this serie from project

                        // can be series or samples

                        Serie serieToDelete = selectedSeries.ElementAt(i);
                        int position = -1;
                        // The tabs are scanned from last to first without stopping, so if several
                        // headers match the set's name, position ends on the lowest matching
                        // index. Example: tabs A,B,C with B deleted gives pi=2 and position 1.
                        for (int pi = TabControl_Samples.Items.Count; pi > 0; pi--)
                        {
                            //define tabitem1 as tabitem
                            TabItem tab0 = (TabItem)TabControl_Samples.Items.GetItemAt(pi - 1);
                            //at position
                            if (tab0.Header.ToString() == serieToDelete.Name)
                            {
                                //select this tabitem
                                tab0.IsSelected = true;
                                // Tab headers are matched by name only, so this relies on tab
                                // headers matching set names.
                                position = pi - 1;
                            }
                        }
                        if (position > -1)
                        {
                            // The same index is removed from the tabs and from l_series, which
                            // keeps the two in step position by position.
                            TabControl_Samples.Items.RemoveAt(position);
                            l_series.RemoveAt(position);
                        }
                        // After removal the tab before the removed one is selected. In the
                        // example, tabs A,C remain and index 0 (A) is selected; if the first tab
                        // was removed, the new first tab is selected if one exists.
                        if (position > 0) ((TabItem)TabControl_Samples.Items.GetItemAt(position - 1)).IsSelected = true;
                        else if (position == 0 && TabControl_Samples.Items.Count > 0) ((TabItem)TabControl_Samples.Items.GetItemAt(position)).IsSelected = true;

                        // 2.) update collection view
                        series.Remove(serieToDelete);

                        //protecol the action
                        Message msg = new Message(serieToDelete.Name, serieToDelete.UID, "", "removed sample set " + serieToDelete.Name, key[0] + "." + key[1], Environment.UserName);
                        // Log entry for a removal done in 'all' mode, with no confirmation dialog.
                        history.Add(msg);
                    }
                    else
                    {
                        // default settings: 1-yes; 2-No:
                        MetroDialogSettings mySettings = new MetroDialogSettings()
                        {
                            AffirmativeButtonText = "Yes",
                            NegativeButtonText = "No"

                        };
                        // Two buttons (Yes/No) when one set is selected. With several sets, 'All
                        // selected sample sets' (FirstAuxiliary) and 'Cancel' (SecondAuxiliary)
                        // are added.
                        MessageDialogStyle myStyle = MessageDialogStyle.AffirmativeAndNegative;
                        if (selectedSeries.Count > 1)
                        {
                            mySettings.FirstAuxiliaryButtonText = "All selected sample sets";
                            mySettings.SecondAuxiliaryButtonText = "Cancel";
                            myStyle = MessageDialogStyle.AffirmativeAndNegativeAndDoubleAuxiliary;
                        }
                        string outt = "Shall the sample set '" + selectedSeries.ElementAt(i).Name + "' be removed permanently from the project?";
                        // The method waits here for the user's answer; because it is async void,
                        // the caller is not held up while the dialog is open.
                        MessageDialogResult res = await DialogManager.ShowMessageAsync(this, selectedSeries.ElementAt(i).Name, outt, myStyle, mySettings);

                        // 'All selected' also deletes the set shown in this dialog, not only the
                        // ones after it. 'No' (Negative) skips only this set.
                        if (res == MessageDialogResult.Affirmative || res == MessageDialogResult.FirstAuxiliary)
                        {
                            // delete this serie from project

                            // can be series or samples

                            Serie serieToDelete = selectedSeries.ElementAt(i);
                            int position = -1;
                            for (int pi = TabControl_Samples.Items.Count; pi > 0; pi--)
                            {
                                //define tabitem1 as tabitem
                                TabItem tab0 = (TabItem)TabControl_Samples.Items.GetItemAt(pi - 1);
                                //at position
                                if (tab0.Header.ToString() == serieToDelete.Name)
                                {
                                    //select this tabitem
                                    tab0.IsSelected = true;
                                    position = pi - 1;
                                }
                            }
                            if (position > -1)
                            {
                                TabControl_Samples.Items.RemoveAt(position);
                                l_series.RemoveAt(position);
                            }
                            if (position > 0) ((TabItem)TabControl_Samples.Items.GetItemAt(position - 1)).IsSelected = true;
                            else if (position == 0 && TabControl_Samples.Items.Count > 0) ((TabItem)TabControl_Samples.Items.GetItemAt(position)).IsSelected = true;

                            // 2.) update collection view
                            series.Remove(serieToDelete);

                            //protecol the action
                            Message msg = new Message("", "", serieToDelete.Name, "removed serie " + serieToDelete.Name, key[0] + "." + key[1], Environment.UserName);
                            // This entry passes the set's name in a different argument position
                            // than the 'all' branch above and leaves the UID out.
                            history.Add(msg);
                        }
                        // This check runs after the deletion, so flag_all only affects sets later
                        // in the loop.
                        if (res == MessageDialogResult.FirstAuxiliary)
                        {
                            flag_all = true;
                        }
                        else if (res == MessageDialogResult.SecondAuxiliary) return;
                    }
                }
            }
            else
            {
                // notify user to select at least one serie
                OnInformation("No sample set selected.");
            }
        }

        /// <summary>
        /// Event-handler wrapper, so the merge can be wired to a UI event and also called directly.
        /// </summary>
        private void OnSeriesMerge(object sender, EventArgs e)
        {
            OnSeriesMerge();
        }

        /// <summary>
        /// Merges two or more selected sets into one new set: the first set is cloned, and clones
        /// of all other sets' samples are appended in selection order. The inputs are left
        /// unchanged.
        /// </summary>
        private void OnSeriesMerge()
        {
            //relevant if one item is selected or more items are marked
            var selected = new ObservableCollection<Serie>();
            if (myProjectSeries.SelectedItem is Serie)
            {
                foreach (Serie data in myProjectSeries.SelectedItems)
                {
                    selected.Add(data);
                }
                // A single marked set only triggers a warning; nothing is merged.
                if (selected.Count < 2)
                {
                    OnWarning("At least two sample sets need to be marked to be merged.");
                }
                else
                {
                    // all series need to have the same range on x axis
                    // all series need to have the same number of constituents
                    // all series need to have the same constituents in the same order
                    bool mismatch = false;
                    // Holds the text shown after 'Check:' in the warning, describing the last
                    // difference found.
                    string lastMismatch = "";

                    // Every set is compared only against the first one. lastMismatch is overwritten by
                    // each later mismatch, so the warning names only the last difference found.
                    for (int k = 1; k < selected.Count; k++)
                    {
                        // Point count, start and end are an else-if chain, so start (Sw) is
                        // compared only when the counts match, and end (Ew) only when the starts
                        // also match.
                        if (selected[k].Nw != selected[0].Nw)
                        {
                            mismatch = true;
                            lastMismatch = "number of datapoints";
                        }
                        else if (Math.Abs(selected[k].Sw - selected[0].Sw) > 0.1)
                        {
                            mismatch = true;
                            lastMismatch = "first datapoint";
                        }
                        else if (Math.Abs(selected[k].Ew - selected[0].Ew) > 0.1)
                        {
                            mismatch = true;
                            lastMismatch = "last datapoint";
                        }
                        // Units and the segment count Dc are checked for every set, whatever the
                        // point and range checks found.
                        if (selected[k].xUnit != selected[0].xUnit)
                        {
                            mismatch = true;
                            lastMismatch = "unit on x axis";
                        }
                        if (selected[k].yUnit != selected[0].yUnit)
                        {
                            mismatch = true;
                            lastMismatch = "unit on y axis";
                        }
                        if (selected[k].Dc != selected[0].Dc)
                        {
                            mismatch = true;
                            lastMismatch = "number of segments in spectra";
                        }
                        // Constituent names are compared position by position only when both sets
                        // have the same Nc, so the loop never runs past the first set's
                        // constituent count.
                        if (selected[k].Nc != selected[0].Nc)
                        {
                            mismatch = true;
                            lastMismatch = "number of constituents";
                        }
                        else
                        {
                            for (int j = 0; j < selected[0].Nc; j++)
                            {
                                if (selected[k].constituents[j].Name != selected[0].constituents[j].Name)
                                {
                                    mismatch = true;
                                    // The reported position is 1-based and names the first set's
                                    // constituent at that place.
                                    lastMismatch = "constituent name at position " + (j + 1).ToString() + ": " + selected[0].constituents[j].Name;
                                }
                            }
                        }
                    }
                    // Any mismatch stops the merge completely; the set to merge into is not even
                    // created.
                    if (mismatch == true)
                    {
                        OnWarning("At least one sample set has either:\n" +
                                        "- different length of spectra or\n" +
                                        "- different number of constituents or\n" +
                                        "- deviating constituent names or\n" +
                                        "- deviating sequence of constituent or\n" +
                                        "- a deviating first datapoint or \n" +
                                        "- a deviating last datapoint\n- " +
                                        "spectral units.\n\nAll these information need to be indentical to merge sample sets, otherwise open one sample set and append sample sets one by one.\n\nCheck: " + lastMismatch);
                    }
                    else
                    {
                        // merge all series



                        // create a deep clone (fully independent copy) of the serie
                        var data = Accord.IO.Serializer.DeepClone<Serie>((selected).ElementAt(0));


                        // add samples to data
                        for (int j = 1; j < selected.Count; j++)
                        {
                            // Each sample is deep-cloned on its own, so the merged set shares no
                            // sample objects with its sources. Counts add up, for example 10 + 5
                            // samples give 15.
                            for (int i = 0; i < selected[j].Ns; i++)
                            {
                                data.samples.Add(Accord.IO.Serializer.DeepClone(selected[j].samples[i]));
                            }

                        }

                        // opens dialog box with name and description of the selected serie

                        // open modified enter info controler

                        Question myQuestion = new Question();
                        // Same dialog setup as in OnSerieCopy, filled with the merged set's
                        // defaults, which come from the first selected set.
                        myQuestion.Title = "Enter information";
                        myQuestion.SkipLbL.Content = "Name for sample set:";
                        myQuestion.mySkip.Visibility = Visibility.Hidden;
                        myQuestion.myName.Visibility = Visibility.Visible;
                        myQuestion.myName.Text = data.Name;
                        // select the text
                        myQuestion.myName.SelectAll();
                        // set the focus on the text box
                        myQuestion.myName.Focus();
                        myQuestion.StartLbL.Content = "Description:";
                        // change (deactivate) then label that shows the spinner control
                        myQuestion.myStart.Visibility = Visibility.Hidden;
                        myQuestion.myID.Visibility = Visibility.Visible;
                        myQuestion.myID.Text = data.Description;
                        myQuestion.GroupLbL.Content = "Group:";
                        myQuestion.myGroup.Visibility = Visibility.Hidden;
                        myQuestion.GroupLbL.Visibility = Visibility.Visible;


                        // create a collection of sample sets in the project
                        var groupsInProject = new HashSet<string>();
                        groupsInProject.Add("");
                        for (int i = 0; i < series.Count; i++)
                        {
                            if (((Serie)series.ElementAt(i)).Group != null) groupsInProject.Add(((Serie)series.ElementAt(i)).Group.Trim());
                        }
                        myQuestion.myGroups.Visibility = Visibility.Visible;
                        myQuestion.myGroups.ItemsSource = groupsInProject;
                        myQuestion.myGroups.SelectedIndex = 0;
                        myQuestion.myGroups.SelectedItem = data.Group;

                        // don't need to enter information on predictions
                        myQuestion.r03.Height = new GridLength(0);
                        myQuestion.r05.Height = new GridLength(0);

                        myQuestion.c0.Width = new GridLength(150);
                        myQuestion.Width = 410;
                        myQuestion.ListLbL.Visibility = Visibility.Visible;
                        myQuestion.ListLbL.Content = "Sample sets in project:";
                        myQuestion.ListLbL.Margin = new Thickness(0, 10, 5, 5);
                        myQuestion.myListSC.Visibility = Visibility.Visible;
                        myQuestion.myListSC.Margin = new Thickness(0, 10, 5, 5);

                        myQuestion.checkname = true;

                        for (int i = 0; i < project.series.Count; i++)
                        {
                            TextBox mybox = new TextBox();
                            mybox.Text = ((Serie)project.series.ElementAt(i)).Name;
                            mybox.BorderThickness = new Thickness(0);
                            myQuestion.myList.Children.Add(mybox);
                        }
                        // When the dialog is cancelled, the merged clone is dropped and nothing is
                        // logged.
                        if ((bool)myQuestion.ShowDialog())
                        {
                            // take over new information for name and description
                            data.Name = myQuestion.name;
                            data.Description = myQuestion.id;
                            data.Group = myQuestion.myGroups.Text;
                            // An empty UID lets the merged set be removed later, as described at
                            // OnSerieRemove.
                            data.UID = "";

                            // add the deep clone to the project and series list
                            project.series.Add(data);
                            //protecol the action
                            Message msg = new Message("", "", data.Name, "merged sample sets " + ((Serie)selected.ElementAt(0)).Name + " to new sample set " + data.Name, key[0] + "." + key[1], Environment.UserName);
                            // The history text names only the first source set and the new set,
                            // not the other sets merged in.
                            history.Add(msg);
                            // blocks incremental update of axis, which will be prevented later
                            this.all_o = data.Ns;

                        }
                    }
                }
            }
        }



        /// <summary>
        /// Event-handler wrapper, so deselecting can be wired to a UI event and also called
        /// directly.
        /// </summary>
        private void OnSerieUnselect(object sender, EventArgs e)
        {
            OnSerieUnselect();
        }

        private void OnSerieUnselect()
        {
            // Any exception from UnselectAll is written to the error log with its message and
            // stack trace and is not passed on to the caller.
            try
            {
                myProjectSeries.UnselectAll();
            }
            catch (Exception e)
            {
                string outt = e.Message + "\n\n" + e.StackTrace.ToString();
                WriteErrorLog(outt);

            }

        }


    }






}

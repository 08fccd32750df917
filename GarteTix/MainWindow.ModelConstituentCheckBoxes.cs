/*
 * Keeps two check-box lists for each model tab (PLS, MLR, SVM, LOCAL, ANN) in step with each other
 * and with the Active flags of the constituents of aktiveserie. In every list, entry 0 is a
 * select-all command, entry 1 is a clear command, and the entry at index n (n ≥ 2) stands for
 * constituent n - 2. When the user changes one list, the matching entries in the partner list are
 * unchecked, so the two lists of a pair do not share a checked constituent, and only the
 * first-list handlers write Active flags. After each pass one list is rebound to a deep copy kept
 * in the shared field cbItems (first lists) or cbItems1 (second lists), and a text block shows
 * "all", "none" or a comma-separated list of names. Partner handlers are called with a null
 * sender, and a handler calls back only when its own sender is non-null, so the pair cannot
 * recurse endlessly.
 */
using Microsoft.Win32;
using Renci.SshNet;
using Renci.SshNet.Common;
using System;
using System.Collections.ObjectModel;
using Accord.IO;
using System.Data.SQLite;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Speech.Synthesis;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using System.Linq;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using OxyPlot;
using System.Security.Policy;
using System.Windows.Controls;
using HelixToolkit.Wpf;
using System.Net.NetworkInformation;

namespace GarteTix
{
    public partial class MainWindow : MetroWindow
    {


        #region Check Boxes
        /// <summary>
        /// Handles a change in the first PLS list by picking one of three modes, tested in order: a
        /// checked "all" entry wins over a checked "none" entry, and otherwise the individual ticks
        /// apply. A non-empty list needs at least two entries, and the partner list needs at least
        /// as many entries as this one. The constituent collection also needs an element for every
        /// entry after index 1.
        /// </summary>
        private void OnCbObjectCheckBoxCheckedPLS(object sender, RoutedEventArgs e)
        {
            // Position counter for the custom-selection loop; the first constituent sits at
            // position 2.
            int i = 0;
            StringBuilder sb = new StringBuilder();
            //PLS
            if (cbPLSObjects.Items.Count > 0 && (cbPLSObjects.Items[0] as SelectableObject<string>).IsChecked)
            {
                // Collects this list's items so a deep copy of them can become the new
                // ItemsSource.
                ObservableCollection<SelectableObject<string>> objs = new ObservableCollection<SelectableObject<string>>();
                int cnt = 0;
                foreach (SelectableObject<string> item in cbPLSObjects.Items)
                {
                    // The two command entries are unchecked, so "all" acts once and does not stay
                    // ticked. From index 2 on, entry cnt maps to constituent cnt - 2; for example,
                    // the third entry (cnt 2) activates constituent 0.
                    if (cnt > 1)
                    {
                        item.IsChecked = true;
                        aktiveserie.constituents.ElementAt(cnt - 2).Active = true;
                    }
                    else
                        item.IsChecked = false;
                    objs.Add(item);
                    cnt++;
                }
                tbPLSObjects.Text = "all";
                // Rebinding to a deep copy stored in cbItems means the control then shows new item
                // objects, not the ones just changed in the loop. Setting ItemsSource to null
                // first detaches the old collection before the copy is attached.
                cbItems = (ObservableCollection<SelectableObject<string>>)Serializer.DeepClone<ObservableCollection<SelectableObject<string>>>(objs);
                cbPLSObjects.ItemsSource = null;
                cbPLSObjects.ItemsSource = cbItems;
                //2
                (cbPLSObjects2.Items[1] as SelectableObject<string>).IsChecked = true;
                // With its "none" entry just ticked, the partner handler takes its clear branch,
                // so nothing stays checked in the second list while everything is checked here.
                // The return skips the other branches.
                OnCbObjectCheckBoxCheckedPLS2(null, null);
                return;
            }
            else if (cbPLSObjects.Items.Count > 0 && (cbPLSObjects.Items[1] as SelectableObject<string>).IsChecked)
            {
                // Clear branch: every entry, including "none" itself, is unchecked. Every
                // constituent of the active series is deactivated, however many entries the list
                // has.
                ObservableCollection<SelectableObject<string>> objs = new ObservableCollection<SelectableObject<string>>();
                foreach (SelectableObject<string> item in cbPLSObjects.Items)
                {
                    item.IsChecked = false;
                    objs.Add(item);
                }
                foreach (var constituent in aktiveserie.constituents)
                    constituent.Active = false;
                tbPLSObjects.Text = "none";
                cbItems = (ObservableCollection<SelectableObject<string>>)Serializer.DeepClone<ObservableCollection<SelectableObject<string>>>(objs);
                cbPLSObjects.ItemsSource = null;
                cbPLSObjects.ItemsSource = cbItems;
            }
            else if (cbPLSObjects.Items.Count > 0)
            {
                // Custom branch, reached only when neither command entry is ticked.
                ObservableCollection<SelectableObject<string>> objs = new ObservableCollection<SelectableObject<string>>();
                foreach (SelectableObject<string> item in cbPLSObjects.Items)
                {
                    if (i > 1)
                    {
                        // A ticked constituent is activated, added to the summary and unchecked at
                        // the same index in the partner list. An unticked one is deactivated, and
                        // its partner entry is left unchanged.
                        if (item.IsChecked)
                        {
                            aktiveserie.constituents.ElementAt(i - 2).Active = true;
                            sb.AppendFormat("{0}, ", item.ObjectData);
                            (cbPLSObjects2.Items[i] as SelectableObject<string>).IsChecked = false;
                        }
                        else
                            aktiveserie.constituents.ElementAt(i - 2).Active = false;
                    }
                    // The partner list's item at the same index is collected. This branch
                    // therefore rebinds the second list, showing the unticking just done, while
                    // the first list keeps its current item objects.
                    objs.Add(cbPLSObjects2.Items[i] as SelectableObject<string>);
                    i++;
                }
                // The partner list's copy is stored in cbItems1, the field all second lists share.
                cbItems1 = (ObservableCollection<SelectableObject<string>>)Serializer.DeepClone<ObservableCollection<SelectableObject<string>>>(objs);
                cbPLSObjects2.ItemsSource = null;
                cbPLSObjects2.ItemsSource = cbItems1;
                // Example: ticked names A and B build "A, B, ". Trim gives "A, B," and TrimEnd
                // gives "A, B". With nothing ticked, the text becomes empty.
                tbPLSObjects.Text = sb.ToString().Trim().TrimEnd(',');
                // A non-null sender means a user action started this call. The partner then runs
                // once to refresh its summary, and because it receives a null sender it does not
                // call back.
                if (sender != null)
                    OnCbObjectCheckBoxCheckedPLS2(null, null);
            }
        }
        /// <summary>
        /// Handles the second PLS list with the same three modes as the first-list handler. It
        /// never writes Active flags itself; flags change only through the first-list handler it
        /// may call.
        /// </summary>
        private void OnCbObjectCheckBoxCheckedPLS2(object sender, RoutedEventArgs e)
        {
            int i = 0;
            StringBuilder sb = new StringBuilder();
            if (cbPLSObjects2.Items.Count > 0 && (cbPLSObjects2.Items[0] as SelectableObject<string>).IsChecked)
            {
                ObservableCollection<SelectableObject<string>> objs = new ObservableCollection<SelectableObject<string>>();
                int cnt = 0;
                foreach (SelectableObject<string> item in cbPLSObjects2.Items)
                {
                    // Select-all: entries 0 and 1 are cleared and every later entry is ticked, but
                    // no constituent is activated here.
                    if (cnt > 1)
                        item.IsChecked = true;
                    else
                        item.IsChecked = false;
                    objs.Add(item);
                    cnt++;
                }
                tbPLSObjects2.Text = "all";
                cbItems1 = (ObservableCollection<SelectableObject<string>>)Serializer.DeepClone<ObservableCollection<SelectableObject<string>>>(objs);
                cbPLSObjects2.ItemsSource = null;
                cbPLSObjects2.ItemsSource = cbItems1;
                //1
                (cbPLSObjects.Items[1] as SelectableObject<string>).IsChecked = true;
                OnCbObjectCheckBoxCheckedPLS(null, null);
                return;
            }
            else if (cbPLSObjects2.Items.Count > 0 && (cbPLSObjects2.Items[1] as SelectableObject<string>).IsChecked)
            {
                // Clear branch: only this list and its text block change; the first list and the
                // Active flags are left alone.
                ObservableCollection<SelectableObject<string>> objs = new ObservableCollection<SelectableObject<string>>();
                foreach (SelectableObject<string> item in cbPLSObjects2.Items)
                {
                    item.IsChecked = false;
                    objs.Add(item);
                }
                tbPLSObjects2.Text = "none";
                cbItems1 = (ObservableCollection<SelectableObject<string>>)Serializer.DeepClone<ObservableCollection<SelectableObject<string>>>(objs);
                cbPLSObjects2.ItemsSource = null;
                cbPLSObjects2.ItemsSource = cbItems1;
            }
            else if (cbPLSObjects2.Items.Count > 0)
            {
                ObservableCollection<SelectableObject<string>> objs = new ObservableCollection<SelectableObject<string>>();
                foreach (SelectableObject<string> item in cbPLSObjects2.Items)
                {
                    if (i > 1)
                    {
                        // A ticked entry is named in the summary, and its counterpart at the same
                        // index in the first list is unchecked, which takes that constituent out
                        // of the first selection.
                        if (item.IsChecked)
                        {
                            sb.AppendFormat("{0}, ", item.ObjectData);
                            (cbPLSObjects.Items[i] as SelectableObject<string>).IsChecked = false;
                        }
                    }
                    // First-list items are gathered by index, so this list must not have more
                    // entries than the first. The first list is then rebound to a copy held in
                    // cbItems.
                    objs.Add(cbPLSObjects.Items[i] as SelectableObject<string>);
                    i++;
                }
                cbItems = (ObservableCollection<SelectableObject<string>>)Serializer.DeepClone<ObservableCollection<SelectableObject<string>>>(objs);
                cbPLSObjects.ItemsSource = null;
                cbPLSObjects.ItemsSource = cbItems;
                tbPLSObjects2.Text = sb.ToString().Trim().TrimEnd(',');
                // After a user change here, the first-list handler runs with a null sender. In its
                // custom branch it recomputes Active flags from the first list, which no longer
                // holds the entries just unchecked, and refreshes its summary.
                if (sender != null)
                    OnCbObjectCheckBoxCheckedPLS(null, null);
            }
        }

        /// <summary>
        /// MLR counterpart of the first PLS handler, working on cbMLRObjects, cbMLRObjects2 and
        /// their text blocks. It writes the same shared cbItems and cbItems1 fields, so whichever
        /// tab was used last owns those fields.
        /// </summary>
        private void OnCbObjectCheckBoxCheckedMLR(object sender, RoutedEventArgs e)
        {
            int i = 0;
            StringBuilder sb = new StringBuilder();
            //MLR
            if (cbMLRObjects.Items.Count > 0 && (cbMLRObjects.Items[0] as SelectableObject<string>).IsChecked)
            {
                ObservableCollection<SelectableObject<string>> objs = new ObservableCollection<SelectableObject<string>>();
                int cnt = 0;
                foreach (SelectableObject<string> item in cbMLRObjects.Items)
                {
                    if (cnt > 1)
                    {
                        item.IsChecked = true;
                        // As in the other tabs, entry cnt drives constituent cnt - 2. The
                        // constituent collection must therefore have at least Items.Count - 2
                        // elements.
                        aktiveserie.constituents.ElementAt(cnt - 2).Active = true;
                    }
                    else
                        item.IsChecked = false;
                    objs.Add(item);
                    cnt++;
                }
                tbMLRObjects.Text = "all";
                cbItems = (ObservableCollection<SelectableObject<string>>)Serializer.DeepClone<ObservableCollection<SelectableObject<string>>>(objs);
                cbMLRObjects.ItemsSource = null;
                cbMLRObjects.ItemsSource = cbItems;
                //2
                (cbMLRObjects2.Items[1] as SelectableObject<string>).IsChecked = true;
                // The second MLR list is forced into its clear branch. This keeps it empty while
                // the first list selects everything.
                OnCbObjectCheckBoxCheckedMLR2(null, null);
                return;
            }
            else if (cbMLRObjects.Items.Count > 0 && (cbMLRObjects.Items[1] as SelectableObject<string>).IsChecked)
            {
                ObservableCollection<SelectableObject<string>> objs = new ObservableCollection<SelectableObject<string>>();
                foreach (SelectableObject<string> item in cbMLRObjects.Items)
                {
                    item.IsChecked = false;
                    objs.Add(item);
                }
                // Clearing the first MLR list deactivates every constituent of the active series,
                // not just the ones listed.
                foreach (var constituent in aktiveserie.constituents)
                    constituent.Active = false;
                tbMLRObjects.Text = "none";
                cbItems = (ObservableCollection<SelectableObject<string>>)Serializer.DeepClone<ObservableCollection<SelectableObject<string>>>(objs);
                cbMLRObjects.ItemsSource = null;
                cbMLRObjects.ItemsSource = cbItems;
            }
            else if (cbMLRObjects.Items.Count > 0)
            {
                ObservableCollection<SelectableObject<string>> objs = new ObservableCollection<SelectableObject<string>>();
                foreach (SelectableObject<string> item in cbMLRObjects.Items)
                {
                    if (i > 1)
                    {
                        if (item.IsChecked)
                        {
                            // Each ticked constituent becomes active and is removed from the
                            // second MLR list at the same index.
                            aktiveserie.constituents.ElementAt(i - 2).Active = true;
                            sb.AppendFormat("{0}, ", item.ObjectData);
                            (cbMLRObjects2.Items[i] as SelectableObject<string>).IsChecked = false;
                        }
                        else
                            aktiveserie.constituents.ElementAt(i - 2).Active = false;
                    }
                    // The second list is rebuilt from its own items at matching indexes, so it
                    // needs at least as many entries as the first.
                    objs.Add(cbMLRObjects2.Items[i] as SelectableObject<string>);
                    i++;
                }
                cbItems1 = (ObservableCollection<SelectableObject<string>>)Serializer.DeepClone<ObservableCollection<SelectableObject<string>>>(objs);
                cbMLRObjects2.ItemsSource = null;
                cbMLRObjects2.ItemsSource = cbItems1;
                tbMLRObjects.Text = sb.ToString().Trim().TrimEnd(',');
                // The partner runs only when a user action started this call, which keeps the
                // mutual calls to one round.
                if (sender != null)
                    OnCbObjectCheckBoxCheckedMLR2(null, null);
            }
        }
        /// <summary>
        /// Second MLR list: the same modes as its PLS equivalent, with no direct change to
        /// constituent flags.
        /// </summary>
        private void OnCbObjectCheckBoxCheckedMLR2(object sender, RoutedEventArgs e)
        {
            int i = 0;
            StringBuilder sb = new StringBuilder();
            if (cbMLRObjects2.Items.Count > 0 && (cbMLRObjects2.Items[0] as SelectableObject<string>).IsChecked)
            {
                ObservableCollection<SelectableObject<string>> objs = new ObservableCollection<SelectableObject<string>>();
                int cnt = 0;
                foreach (SelectableObject<string> item in cbMLRObjects2.Items)
                {
                    if (cnt > 1)
                        item.IsChecked = true;
                    else
                        item.IsChecked = false;
                    objs.Add(item);
                    cnt++;
                }
                tbMLRObjects2.Text = "all";
                cbItems1 = (ObservableCollection<SelectableObject<string>>)Serializer.DeepClone<ObservableCollection<SelectableObject<string>>>(objs);
                cbMLRObjects2.ItemsSource = null;
                cbMLRObjects2.ItemsSource = cbItems1;
                //1
                (cbMLRObjects.Items[1] as SelectableObject<string>).IsChecked = true;
                // Entry 1 of the first MLR list was just ticked, so its handler clears that list
                // and every Active flag.
                OnCbObjectCheckBoxCheckedMLR(null, null);
                return;
            }
            else if (cbMLRObjects2.Items.Count > 0 && (cbMLRObjects2.Items[1] as SelectableObject<string>).IsChecked)
            {
                ObservableCollection<SelectableObject<string>> objs = new ObservableCollection<SelectableObject<string>>();
                // Clearing only unticks entries here; the first list keeps its selection and the
                // constituents keep their flags.
                foreach (SelectableObject<string> item in cbMLRObjects2.Items)
                {
                    item.IsChecked = false;
                    objs.Add(item);
                }
                tbMLRObjects2.Text = "none";
                cbItems1 = (ObservableCollection<SelectableObject<string>>)Serializer.DeepClone<ObservableCollection<SelectableObject<string>>>(objs);
                cbMLRObjects2.ItemsSource = null;
                cbMLRObjects2.ItemsSource = cbItems1;
            }
            else if (cbMLRObjects2.Items.Count > 0)
            {
                ObservableCollection<SelectableObject<string>> objs = new ObservableCollection<SelectableObject<string>>();
                foreach (SelectableObject<string> item in cbMLRObjects2.Items)
                {
                    if (i > 1)
                    {
                        if (item.IsChecked)
                        {
                            sb.AppendFormat("{0}, ", item.ObjectData);
                            (cbMLRObjects.Items[i] as SelectableObject<string>).IsChecked = false;
                        }
                    }
                    // Unticking happens on the first MLR list, which is then copied into cbItems
                    // and rebound.
                    objs.Add(cbMLRObjects.Items[i] as SelectableObject<string>);
                    i++;
                }
                cbItems = (ObservableCollection<SelectableObject<string>>)Serializer.DeepClone<ObservableCollection<SelectableObject<string>>>(objs);
                cbMLRObjects.ItemsSource = null;
                cbMLRObjects.ItemsSource = cbItems;
                tbMLRObjects2.Text = sb.ToString().Trim().TrimEnd(',');
                // The first-list handler then rebuilds the Active flags from the first list's
                // remaining ticks.
                if (sender != null)
                    OnCbObjectCheckBoxCheckedMLR(null, null);
            }
        }

        /// <summary>
        /// SVM first-list handler, using cbsObjects, cbsObjects2, tbsObjects and tbsObjects2. Its
        /// logic matches the PLS and MLR first-list handlers step for step.
        /// </summary>
        private void OnCbObjectCheckBoxCheckedSVM(object sender, RoutedEventArgs e)
        {
            int i = 0;
            StringBuilder sb = new StringBuilder();
            //SVM
            if (cbsObjects.Items.Count > 0 && (cbsObjects.Items[0] as SelectableObject<string>).IsChecked)
            {
                ObservableCollection<SelectableObject<string>> objs = new ObservableCollection<SelectableObject<string>>();
                int cnt = 0;
                foreach (SelectableObject<string> item in cbsObjects.Items)
                {
                    if (cnt > 1)
                    {
                        item.IsChecked = true;
                        // Select-all activates every constituent that has an entry; entries 0 and
                        // 1 stay unticked.
                        aktiveserie.constituents.ElementAt(cnt - 2).Active = true;
                    }
                    else
                        item.IsChecked = false;
                    objs.Add(item);
                    cnt++;
                }
                tbsObjects.Text = "all";
                cbItems = (ObservableCollection<SelectableObject<string>>)Serializer.DeepClone<ObservableCollection<SelectableObject<string>>>(objs);
                cbsObjects.ItemsSource = null;
                cbsObjects.ItemsSource = cbItems;
                //2
                (cbsObjects2.Items[1] as SelectableObject<string>).IsChecked = true;
                // The SVM partner list is cleared through its own handler before the return.
                OnCbObjectCheckBoxCheckedSVM2(null, null);
                return;
            }
            else if (cbsObjects.Items.Count > 0 && (cbsObjects.Items[1] as SelectableObject<string>).IsChecked)
            {
                ObservableCollection<SelectableObject<string>> objs = new ObservableCollection<SelectableObject<string>>();
                foreach (SelectableObject<string> item in cbsObjects.Items)
                {
                    item.IsChecked = false;
                    objs.Add(item);
                }
                // The clear command deactivates all constituents of aktiveserie.
                foreach (var constituent in aktiveserie.constituents)
                    constituent.Active = false;
                tbsObjects.Text = "none";
                cbItems = (ObservableCollection<SelectableObject<string>>)Serializer.DeepClone<ObservableCollection<SelectableObject<string>>>(objs);
                cbsObjects.ItemsSource = null;
                cbsObjects.ItemsSource = cbItems;
            }
            else if (cbsObjects.Items.Count > 0)
            {
                ObservableCollection<SelectableObject<string>> objs = new ObservableCollection<SelectableObject<string>>();
                foreach (SelectableObject<string> item in cbsObjects.Items)
                {
                    if (i > 1)
                    {
                        if (item.IsChecked)
                        {
                            // Active is set from each entry's tick. A ticked entry also unticks
                            // the same position in cbsObjects2.
                            aktiveserie.constituents.ElementAt(i - 2).Active = true;
                            sb.AppendFormat("{0}, ", item.ObjectData);
                            (cbsObjects2.Items[i] as SelectableObject<string>).IsChecked = false;
                        }
                        else
                            aktiveserie.constituents.ElementAt(i - 2).Active = false;
                    }
                    // cbsObjects2 is rebuilt from its own items and copied into cbItems1.
                    objs.Add(cbsObjects2.Items[i] as SelectableObject<string>);
                    i++;
                }
                cbItems1 = (ObservableCollection<SelectableObject<string>>)Serializer.DeepClone<ObservableCollection<SelectableObject<string>>>(objs);
                cbsObjects2.ItemsSource = null;
                cbsObjects2.ItemsSource = cbItems1;
                tbsObjects.Text = sb.ToString().Trim().TrimEnd(',');
                // Only a user-initiated call refreshes the partner's summary text.
                if (sender != null)
                    OnCbObjectCheckBoxCheckedSVM2(null, null);
            }
        }
        /// <summary>
        /// SVM second-list handler; like the other second lists, it edits ticks and text only.
        /// </summary>
        private void OnCbObjectCheckBoxCheckedSVM2(object sender, RoutedEventArgs e)
        {
            int i = 0;
            StringBuilder sb = new StringBuilder();
            //SVM
            if (cbsObjects2.Items.Count > 0 && (cbsObjects2.Items[0] as SelectableObject<string>).IsChecked)
            {
                ObservableCollection<SelectableObject<string>> objs = new ObservableCollection<SelectableObject<string>>();
                int cnt = 0;
                foreach (SelectableObject<string> item in cbsObjects2.Items)
                {
                    // Entries from index 2 are ticked, and both command entries are cleared.
                    if (cnt > 1)
                        item.IsChecked = true;
                    else
                        item.IsChecked = false;
                    objs.Add(item);
                    cnt++;
                }
                tbsObjects2.Text = "all";
                cbItems1 = (ObservableCollection<SelectableObject<string>>)Serializer.DeepClone<ObservableCollection<SelectableObject<string>>>(objs);
                cbsObjects2.ItemsSource = null;
                cbsObjects2.ItemsSource = cbItems1;
                //1
                (cbsObjects.Items[1] as SelectableObject<string>).IsChecked = true;
                // Running the first SVM handler in its clear branch deactivates every constituent
                // after the second list selects all.
                OnCbObjectCheckBoxCheckedSVM(null, null);
                return;
            }
            else if (cbsObjects2.Items.Count > 0 && (cbsObjects2.Items[1] as SelectableObject<string>).IsChecked)
            {
                ObservableCollection<SelectableObject<string>> objs = new ObservableCollection<SelectableObject<string>>();
                foreach (SelectableObject<string> item in cbsObjects2.Items)
                {
                    item.IsChecked = false;
                    objs.Add(item);
                }
                // The clear command touches only cbsObjects2 and its text block.
                tbsObjects2.Text = "none";
                cbItems1 = (ObservableCollection<SelectableObject<string>>)Serializer.DeepClone<ObservableCollection<SelectableObject<string>>>(objs);
                cbsObjects2.ItemsSource = null;
                cbsObjects2.ItemsSource = cbItems1;
            }
            else if (cbsObjects2.Items.Count > 0)
            {
                ObservableCollection<SelectableObject<string>> objs = new ObservableCollection<SelectableObject<string>>();
                foreach (SelectableObject<string> item in cbsObjects2.Items)
                {
                    if (i > 1)
                    {
                        if (item.IsChecked)
                        {
                            sb.AppendFormat("{0}, ", item.ObjectData);
                            (cbsObjects.Items[i] as SelectableObject<string>).IsChecked = false;
                        }
                    }
                    // Items of cbsObjects at each index are copied into cbItems, and that list is
                    // rebound.
                    objs.Add(cbsObjects.Items[i] as SelectableObject<string>);
                    i++;
                }
                cbItems = (ObservableCollection<SelectableObject<string>>)Serializer.DeepClone<ObservableCollection<SelectableObject<string>>>(objs);
                cbsObjects.ItemsSource = null;
                cbsObjects.ItemsSource = cbItems;
                tbsObjects2.Text = sb.ToString().Trim().TrimEnd(',');
                // The first SVM handler then recomputes the Active flags and the text of
                // tbsObjects.
                if (sender != null)
                    OnCbObjectCheckBoxCheckedSVM(null, null);
            }
        }

        /// <summary>
        /// LOCAL first-list handler on cblObjects, cblObjects2, tblObjects and tblObjects2. It
        /// follows the same all/none/custom order as the other tabs.
        /// </summary>
        private void OnCbObjectCheckBoxCheckedLOCAL(object sender, RoutedEventArgs e)
        {
            int i = 0;
            StringBuilder sb = new StringBuilder();
            //LOCAL
            if (cblObjects.Items.Count > 0 && (cblObjects.Items[0] as SelectableObject<string>).IsChecked)
            {
                ObservableCollection<SelectableObject<string>> objs = new ObservableCollection<SelectableObject<string>>();
                int cnt = 0;
                foreach (SelectableObject<string> item in cblObjects.Items)
                {
                    if (cnt > 1)
                    {
                        item.IsChecked = true;
                        // Index cnt maps to constituent cnt - 2 here as well.
                        aktiveserie.constituents.ElementAt(cnt - 2).Active = true;
                    }
                    else
                        item.IsChecked = false;
                    objs.Add(item);
                    cnt++;
                }
                tblObjects.Text = "all";
                cbItems = (ObservableCollection<SelectableObject<string>>)Serializer.DeepClone<ObservableCollection<SelectableObject<string>>>(objs);
                cblObjects.ItemsSource = null;
                cblObjects.ItemsSource = cbItems;
                //2
                (cblObjects2.Items[1] as SelectableObject<string>).IsChecked = true;
                // The cblObjects2 handler receives a null sender, takes its clear branch and does
                // not call back.
                OnCbObjectCheckBoxCheckedLOCAL2(null, null);
                return;
            }
            else if (cblObjects.Items.Count > 0 && (cblObjects.Items[1] as SelectableObject<string>).IsChecked)
            {
                ObservableCollection<SelectableObject<string>> objs = new ObservableCollection<SelectableObject<string>>();
                foreach (SelectableObject<string> item in cblObjects.Items)
                {
                    item.IsChecked = false;
                    objs.Add(item);
                }
                // Every constituent's Active flag becomes false, not only those shown in the list.
                foreach (var constituent in aktiveserie.constituents)
                    constituent.Active = false;
                tblObjects.Text = "none";
                cbItems = (ObservableCollection<SelectableObject<string>>)Serializer.DeepClone<ObservableCollection<SelectableObject<string>>>(objs);
                cblObjects.ItemsSource = null;
                cblObjects.ItemsSource = cbItems;
            }
            else if (cblObjects.Items.Count > 0)
            {
                ObservableCollection<SelectableObject<string>> objs = new ObservableCollection<SelectableObject<string>>();
                foreach (SelectableObject<string> item in cblObjects.Items)
                {
                    if (i > 1)
                    {
                        if (item.IsChecked)
                        {
                            // Ticked entries activate their constituent and untick the same entry
                            // in cblObjects2; unticked entries deactivate theirs.
                            aktiveserie.constituents.ElementAt(i - 2).Active = true;
                            sb.AppendFormat("{0}, ", item.ObjectData);
                            (cblObjects2.Items[i] as SelectableObject<string>).IsChecked = false;
                        }
                        else
                            aktiveserie.constituents.ElementAt(i - 2).Active = false;
                    }
                    // cblObjects2 supplies the items here, so its count must be at least that of
                    // cblObjects.
                    objs.Add(cblObjects2.Items[i] as SelectableObject<string>);
                    i++;
                }
                cbItems1 = (ObservableCollection<SelectableObject<string>>)Serializer.DeepClone<ObservableCollection<SelectableObject<string>>>(objs);
                cblObjects2.ItemsSource = null;
                cblObjects2.ItemsSource = cbItems1;
                tblObjects.Text = sb.ToString().Trim().TrimEnd(',');
                // The call back to the partner happens only for a real check-box event.
                if (sender != null)
                    OnCbObjectCheckBoxCheckedLOCAL2(null, null);
            }
        }
        /// <summary>
        /// LOCAL second-list handler: ticks and summary text only, with flags left to the
        /// first-list handler.
        /// </summary>
        private void OnCbObjectCheckBoxCheckedLOCAL2(object sender, RoutedEventArgs e)
        {
            int i = 0;
            StringBuilder sb = new StringBuilder();
            //LOCAL
            if (cblObjects2.Items.Count > 0 && (cblObjects2.Items[0] as SelectableObject<string>).IsChecked)
            {
                ObservableCollection<SelectableObject<string>> objs = new ObservableCollection<SelectableObject<string>>();
                int cnt = 0;
                foreach (SelectableObject<string> item in cblObjects2.Items)
                {
                    if (cnt > 1)
                        item.IsChecked = true;
                    else
                        item.IsChecked = false;
                    objs.Add(item);
                    cnt++;
                }
                tblObjects2.Text = "all";
                cbItems1 = (ObservableCollection<SelectableObject<string>>)Serializer.DeepClone<ObservableCollection<SelectableObject<string>>>(objs);
                cblObjects2.ItemsSource = null;
                cblObjects2.ItemsSource = cbItems1;
                //1
                (cblObjects.Items[1] as SelectableObject<string>).IsChecked = true;
                // Ticking "none" in cblObjects and running its handler leaves no constituent
                // active.
                OnCbObjectCheckBoxCheckedLOCAL(null, null);
                return;
            }
            else if (cblObjects2.Items.Count > 0 && (cblObjects2.Items[1] as SelectableObject<string>).IsChecked)
            {
                ObservableCollection<SelectableObject<string>> objs = new ObservableCollection<SelectableObject<string>>();
                foreach (SelectableObject<string> item in cblObjects2.Items)
                {
                    item.IsChecked = false;
                    objs.Add(item);
                }
                // Only cblObjects2 and tblObjects2 are reset.
                tblObjects2.Text = "none";
                cbItems1 = (ObservableCollection<SelectableObject<string>>)Serializer.DeepClone<ObservableCollection<SelectableObject<string>>>(objs);
                cblObjects2.ItemsSource = null;
                cblObjects2.ItemsSource = cbItems1;
            }
            else if (cblObjects2.Items.Count > 0)
            {
                ObservableCollection<SelectableObject<string>> objs = new ObservableCollection<SelectableObject<string>>();
                foreach (SelectableObject<string> item in cblObjects2.Items)
                {
                    if (i > 1)
                    {
                        if (item.IsChecked)
                        {
                            sb.AppendFormat("{0}, ", item.ObjectData);
                            (cblObjects.Items[i] as SelectableObject<string>).IsChecked = false;
                        }
                    }
                    // cblObjects is rebuilt by index from its own items, copied into cbItems and
                    // rebound.
                    objs.Add(cblObjects.Items[i] as SelectableObject<string>);
                    i++;
                }
                cbItems = (ObservableCollection<SelectableObject<string>>)Serializer.DeepClone<ObservableCollection<SelectableObject<string>>>(objs);
                cblObjects.ItemsSource = null;
                cblObjects.ItemsSource = cbItems;
                tblObjects2.Text = sb.ToString().Trim().TrimEnd(',');
                // The first-list handler is run once to refresh the flags and tblObjects.
                if (sender != null)
                    OnCbObjectCheckBoxCheckedLOCAL(null, null);
            }
        }

        /// <summary>
        /// ANN first-list handler on cbANNObjects and cbANNObjects2. It uses the same entry layout,
        /// the same branch order and the same shared cbItems/cbItems1 fields as the other tabs.
        /// </summary>
        private void OnCbObjectCheckBoxCheckedANN(object sender, RoutedEventArgs e)
        {
            int i = 0;
            StringBuilder sb = new StringBuilder();
            //ANN
            if (cbANNObjects.Items.Count > 0 && (cbANNObjects.Items[0] as SelectableObject<string>).IsChecked)
            {
                ObservableCollection<SelectableObject<string>> objs = new ObservableCollection<SelectableObject<string>>();
                int cnt = 0;
                foreach (SelectableObject<string> item in cbANNObjects.Items)
                {
                    if (cnt > 1)
                    {
                        item.IsChecked = true;
                        // Selecting all sets Active on every constituent that has a list entry.
                        aktiveserie.constituents.ElementAt(cnt - 2).Active = true;
                    }
                    else
                        item.IsChecked = false;
                    objs.Add(item);
                    cnt++;
                }
                tbANNObjects.Text = "all";
                cbItems = (ObservableCollection<SelectableObject<string>>)Serializer.DeepClone<ObservableCollection<SelectableObject<string>>>(objs);
                cbANNObjects.ItemsSource = null;
                cbANNObjects.ItemsSource = cbItems;
                //2
                (cbANNObjects2.Items[1] as SelectableObject<string>).IsChecked = true;
                // The second ANN list is cleared through OnCbObjectCheckBoxCheckedANN2, called
                // with a null sender.
                OnCbObjectCheckBoxCheckedANN2(null, null);
                return;
            }
            else if (cbANNObjects.Items.Count > 0 && (cbANNObjects.Items[1] as SelectableObject<string>).IsChecked)
            {
                ObservableCollection<SelectableObject<string>> objs = new ObservableCollection<SelectableObject<string>>();
                foreach (SelectableObject<string> item in cbANNObjects.Items)
                {
                    item.IsChecked = false;
                    objs.Add(item);
                }
                // The clear command sets Active to false for all constituents of the active
                // series.
                foreach (var constituent in aktiveserie.constituents)
                    constituent.Active = false;
                tbANNObjects.Text = "none";
                cbItems = (ObservableCollection<SelectableObject<string>>)Serializer.DeepClone<ObservableCollection<SelectableObject<string>>>(objs);
                cbANNObjects.ItemsSource = null;
                cbANNObjects.ItemsSource = cbItems;
            }
            else if (cbANNObjects.Items.Count > 0)
            {
                ObservableCollection<SelectableObject<string>> objs = new ObservableCollection<SelectableObject<string>>();
                foreach (SelectableObject<string> item in cbANNObjects.Items)
                {
                    if (i > 1)
                    {
                        if (item.IsChecked)
                        {
                            // Active follows each entry's tick. Ticked entries are also unticked
                            // in cbANNObjects2 at the same index.
                            aktiveserie.constituents.ElementAt(i - 2).Active = true;
                            sb.AppendFormat("{0}, ", item.ObjectData);
                            (cbANNObjects2.Items[i] as SelectableObject<string>).IsChecked = false;
                        }
                        else
                            aktiveserie.constituents.ElementAt(i - 2).Active = false;
                    }
                    // cbANNObjects2 is rebuilt by index from its own items and copied into
                    // cbItems1.
                    objs.Add(cbANNObjects2.Items[i] as SelectableObject<string>);
                    i++;
                }
                cbItems1 = (ObservableCollection<SelectableObject<string>>)Serializer.DeepClone<ObservableCollection<SelectableObject<string>>>(objs);
                cbANNObjects2.ItemsSource = null;
                cbANNObjects2.ItemsSource = cbItems1;
                tbANNObjects.Text = sb.ToString().Trim().TrimEnd(',');
                // The partner handler runs only after a user-initiated change, which avoids an
                // endless exchange of calls.
                if (sender != null)
                    OnCbObjectCheckBoxCheckedANN2(null, null);
            }
        }
        #endregion
    }
}

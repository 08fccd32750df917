/*
 * Closes tabs in whichever tab view is currently shown, opens the matching context menu for that
 * view, and shows message dialogs. Most tab views are paired with a list such as l_series or
 * l_plsUID, kept index-aligned with the view's Items, so every removal takes the same index from
 * both. TabControl_TMs and TabControl_SCMs have no such list, so only their tab items are removed.
 * Each handler tests the views in a fixed order and acts only on the first one found shown. The
 * message helpers all end in a single MahApps DialogManager call, returning its Task so callers
 * can await the dialog.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Alligator;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Forwards to the parameterless overload, which holds the actual work, so code that has no
        /// event arguments can clear the tabs as well.
        /// </summary>
        private void OnTabAllClose(object sender, RoutedEventArgs e)
        {
            OnTabAllClose();
        }

        /// <summary>
        /// Empties the tab collection of the first shown tab view in the order tested below,
        /// along with the parallel list at the same indices. Only one branch runs, so a hidden view
        /// keeps its tabs. Shown means Visibility (ClearScreen leaves one view on): IsVisible would
        /// also need the view's main tab selected, which it is not when New Project or Open Project
        /// call this from the menu, so the old project's tabs stayed.
        /// </summary>
        private void OnTabAllClose()
        {
            // Each branch pairs one tab control with one list: l_series here, then l_ms, l_plsUID,
            // l_mlrUID, l_pcaUID, l_svmUID, l_annUID, l_daUID and l_localUID in the branches
            // below. Both are removed at the same index, so list entry k stays tied to tab k.
            if (TabControl_Samples.Visibility == Visibility.Visible)
            {
                // Counting down from Count to 1 and removing at i - 1 always takes the last
                // remaining item, so no index shifts under the loop. With 3 tabs it removes index
                // 2, then 1, then 0, and the list loses the same three entries.
                for (int i = TabControl_Samples.Items.Count; i > 0; i--)
                {
                    // The cast requires every item in Items to be a TabItem; any other item type
                    // would throw InvalidCastException before anything at that index is removed.
                    TabItem selectedTab = (TabItem)TabControl_Samples.Items.GetItemAt(i - 1);
                    TabControl_Samples.Items.RemoveAt(i - 1);
                    // This runs right after the tab removal, so a list shorter than the tab
                    // collection would throw here and leave the tab already gone.
                    l_series.RemoveAt(i - 1);
                }
                // Once every sample tab and its series entry are gone, aktiveserie is set to null
                // so it no longer points at a series from the emptied list.
                aktiveserie = null;
            }
            else if (TabControl_ModelSets.Visibility == Visibility.Visible)
            {
                // Same backward removal, with l_ms as the list that is kept in step with these
                // tabs.
                for (int i = TabControl_ModelSets.Items.Count; i > 0; i--)
                {
                    TabItem selectedTab = (TabItem)TabControl_ModelSets.Items.GetItemAt(i - 1);
                    TabControl_ModelSets.Items.RemoveAt(i - 1);
                    l_ms.RemoveAt(i - 1);
                }
            }
            else if (TabControl_PLSs.Visibility == Visibility.Visible)
            {
                for (int i = TabControl_PLSs.Items.Count; i > 0; i--)
                {
                    TabItem selectedTab = (TabItem)TabControl_PLSs.Items.GetItemAt(i - 1);
                    TabControl_PLSs.Items.RemoveAt(i - 1);
                    l_plsUID.RemoveAt(i - 1);
                }
                // After the loop, aktiveplsmodel is cleared in the same way aktiveserie is cleared
                // for the samples view.
                aktiveplsmodel = null;
            }
            else if (TabControl_MLRs.Visibility == Visibility.Visible)
            {
                for (int i = TabControl_MLRs.Items.Count; i > 0; i--)
                {
                    TabItem selectedTab = (TabItem)TabControl_MLRs.Items.GetItemAt(i - 1);
                    TabControl_MLRs.Items.RemoveAt(i - 1);
                    l_mlrUID.RemoveAt(i - 1);
                }
            }
            else if (TabControl_PCAs.Visibility == Visibility.Visible)
            {
                for (int i = TabControl_PCAs.Items.Count; i > 0; i--)
                {
                    TabItem selectedTab = (TabItem)TabControl_PCAs.Items.GetItemAt(i - 1);
                    TabControl_PCAs.Items.RemoveAt(i - 1);
                    l_pcaUID.RemoveAt(i - 1);
                }
            }
            else if (TabControl_SVMs.Visibility == Visibility.Visible)
            {
                for (int i = TabControl_SVMs.Items.Count; i > 0; i--)
                {
                    TabItem selectedTab = (TabItem)TabControl_SVMs.Items.GetItemAt(i - 1);
                    TabControl_SVMs.Items.RemoveAt(i - 1);
                    l_svmUID.RemoveAt(i - 1);
                }
            }
            else if (TabControl_ANNs.Visibility == Visibility.Visible)
            {
                for (int i = TabControl_ANNs.Items.Count; i > 0; i--)
                {
                    TabItem selectedTab = (TabItem)TabControl_ANNs.Items.GetItemAt(i - 1);
                    TabControl_ANNs.Items.RemoveAt(i - 1);
                    l_annUID.RemoveAt(i - 1);
                }
            }
            else if (TabControl_DAs.Visibility == Visibility.Visible)
            {
                for (int i = TabControl_DAs.Items.Count; i > 0; i--)
                {
                    TabItem selectedTab = (TabItem)TabControl_DAs.Items.GetItemAt(i - 1);
                    TabControl_DAs.Items.RemoveAt(i - 1);
                    l_daUID.RemoveAt(i - 1);
                }
            }
            else if (TabControl_LOCALs.Visibility == Visibility.Visible)
            {
                for (int i = TabControl_LOCALs.Items.Count; i > 0; i--)
                {
                    TabItem selectedTab = (TabItem)TabControl_LOCALs.Items.GetItemAt(i - 1);
                    TabControl_LOCALs.Items.RemoveAt(i - 1);
                    l_localUID.RemoveAt(i - 1);
                }
            }
            else if (TabControl_TMs.Visibility == Visibility.Visible)
            {
                // TabControl_TMs has no paired list, so only its tab items are removed. The loop
                // still runs backwards, which keeps each RemoveAt index valid.
                for (int j = TabControl_TMs.Items.Count; j > 0; j--)
                {
                    TabItem selected = (TabItem)TabControl_TMs.Items.GetItemAt(j - 1);
                    TabControl_TMs.Items.RemoveAt(j - 1);
                }
            }
            else if (TabControl_SCMs.Visibility == Visibility.Visible)
            {
                // As with TMs, only the tabs are removed. If no view in the chain has Visibility
                // set to Visible, the method removes nothing.
                for (int j = TabControl_SCMs.Items.Count; j > 0; j--)
                {
                    TabItem selected = (TabItem)TabControl_SCMs.Items.GetItemAt(j - 1);
                    TabControl_SCMs.Items.RemoveAt(j - 1);
                }
            }
            return;
        }

        /// <summary>
        /// Keeps the selected tab of the first shown view and removes all its other tabs, together
        /// with their entries in the paired list. This handler tests IsVisible rather than
        /// Visibility. IsVisible is true only when the element is actually rendered with all its
        /// ancestors visible, so a view that is set Visible but not on screen is skipped.
        /// </summary>
        private void OnTabOthersClose(object sender, RoutedEventArgs e)
        {
            if (TabControl_Samples.IsVisible)
            {
                // The downward walk is what makes skipping safe. Removing at i - 1 only shifts
                // items that were already visited. With 4 tabs and index 1 selected, it removes 3,
                // then 2, skips 1, then removes 0. The selected tab ends up alone at index 0, and
                // the list is left holding only its entry.
                for (int i = TabControl_Samples.Items.Count; i > 0; i--)
                {
                    TabItem selectedTab = (TabItem)TabControl_Samples.Items.GetItemAt(i - 1);
                    // The empty branch is the keep case: the selected tab and its list entry are
                    // left untouched, and the loop moves on to the next lower index.
                    if(selectedTab.IsSelected == true)
                    {
                        
                    }
                    else
                    {
                        // Because the loop runs downward, the tab and the list entry removed here
                        // sit at the same index in both collections.
                        TabControl_Samples.Items.RemoveAt(i - 1);
                        l_series.RemoveAt(i - 1);
                    }
                }
            }
            else if (TabControl_ModelSets.IsVisible)
            {
                // The same keep-selected pattern, applied to the model-set tabs and l_ms.
                for (int i = TabControl_ModelSets.Items.Count; i > 0; i--)
                {
                    TabItem selectedTab = (TabItem)TabControl_ModelSets.Items.GetItemAt(i - 1);
                    if (selectedTab.IsSelected == true)
                    {

                    }
                    else
                    {
                        TabControl_ModelSets.Items.RemoveAt(i - 1);
                        l_ms.RemoveAt(i - 1);
                    }
                }
            }
            else if (TabControl_PLSs.IsVisible)
            {
                for (int i = TabControl_PLSs.Items.Count; i > 0; i--)
                {
                    TabItem selectedTab = (TabItem)TabControl_PLSs.Items.GetItemAt(i - 1);
                    if (selectedTab.IsSelected == true)
                    {

                    }
                    else
                    {
                        TabControl_PLSs.Items.RemoveAt(i - 1);
                        l_plsUID.RemoveAt(i - 1);
                    }
                }
            }
            else if (TabControl_MLRs.IsVisible)
            {
                for (int i = TabControl_MLRs.Items.Count; i > 0; i--)
                {
                    TabItem selectedTab = (TabItem)TabControl_MLRs.Items.GetItemAt(i - 1);
                    if (selectedTab.IsSelected == true)
                    {

                    }
                    else
                    {
                        TabControl_MLRs.Items.RemoveAt(i - 1);
                        l_mlrUID.RemoveAt(i - 1);
                    }
                }
            }
            else if (TabControl_PCAs.IsVisible)
            {
                for (int i = TabControl_PCAs.Items.Count; i > 0; i--)
                {
                    TabItem selectedTab = (TabItem)TabControl_PCAs.Items.GetItemAt(i - 1);
                    if (selectedTab.IsSelected == true)
                    {

                    }
                    else
                    {
                        TabControl_PCAs.Items.RemoveAt(i - 1);
                        l_pcaUID.RemoveAt(i - 1);
                    }
                }
            }
            else if (TabControl_SVMs.IsVisible)
            {
                for (int i = TabControl_SVMs.Items.Count; i > 0; i--)
                {
                    TabItem selectedTab = (TabItem)TabControl_SVMs.Items.GetItemAt(i - 1);
                    if (selectedTab.IsSelected == true)
                    {

                    }
                    else
                    {
                        TabControl_SVMs.Items.RemoveAt(i - 1);
                        l_svmUID.RemoveAt(i - 1);
                    }
                }
            }
            else if (TabControl_ANNs.IsVisible)
            {
                for (int i = TabControl_ANNs.Items.Count; i > 0; i--)
                {
                    TabItem selectedTab = (TabItem)TabControl_ANNs.Items.GetItemAt(i - 1);
                    if (selectedTab.IsSelected == true)
                    {

                    }
                    else
                    {
                        TabControl_ANNs.Items.RemoveAt(i - 1);
                        l_annUID.RemoveAt(i - 1);
                    }
                }
            }
            else if (TabControl_DAs.IsVisible)
            {
                for (int i = TabControl_DAs.Items.Count; i > 0; i--)
                {
                    TabItem selectedTab = (TabItem)TabControl_DAs.Items.GetItemAt(i - 1);
                    if (selectedTab.IsSelected == true)
                    {

                    }
                    else
                    {
                        TabControl_DAs.Items.RemoveAt(i - 1);
                        l_daUID.RemoveAt(i - 1);
                    }
                }
            }
            else if (TabControl_LOCALs.IsVisible)
            {
                for (int i = TabControl_LOCALs.Items.Count; i > 0; i--)
                {
                    TabItem selectedTab = (TabItem)TabControl_LOCALs.Items.GetItemAt(i - 1);
                    if (selectedTab.IsSelected == true)
                    {

                    }
                    else
                    {
                        TabControl_LOCALs.Items.RemoveAt(i - 1);
                        l_localUID.RemoveAt(i - 1);
                    }
                }
            }
            else if (TabControl_TMs.IsVisible)
            {
                // TMs and SCMs remove only tab items, since they have no paired list.
                for (int i = TabControl_TMs.Items.Count; i > 0; i--)
                {
                    TabItem selectedTab = (TabItem)TabControl_TMs.Items.GetItemAt(i - 1);
                    if (selectedTab.IsSelected == true)
                    {

                    }
                    else
                    {
                        TabControl_TMs.Items.RemoveAt(i - 1);
                    }
                }
            }
            else if (TabControl_SCMs.IsVisible)
            {
                for (int i = TabControl_SCMs.Items.Count; i > 0; i--)
                {
                    TabItem selectedTab = (TabItem)TabControl_SCMs.Items.GetItemAt(i - 1);
                    if (selectedTab.IsSelected == true)
                    {

                    }
                    else
                    {
                        TabControl_SCMs.Items.RemoveAt(i - 1);
                    }
                }
            }
        }

        /// <summary>
        /// Closes the selected tab in the first view whose IsVisible is true, along with its paired
        /// list entry. When more than one tab exists, a neighbour is then selected. For the
        /// Samples, PLSs, MLRs and PCAs views, that view's select handler runs afterwards. When
        /// only one tab exists, index 0 is removed directly. The method is public and ignores its
        /// arguments, so it can be called with null sender and args, as OnCMShow does.
        /// </summary>
        public void OnTabThisClose(object sender, RoutedEventArgs e)
        {
            if (TabControl_Samples.IsVisible)
            {
                // The two paths differ because selecting a neighbour needs at least one tab left
                // after the removal. With a single tab, nothing remains to select.
                if (TabControl_Samples.Items.Count > 1)
                {
                    // i_sel starts at 0, so index 0 is the one removed when no tab reports
                    // IsSelected.
                    int i_sel = 0;
                    // The scan runs from the end downward, so if several tabs reported IsSelected,
                    // the last match assigned, which is the lowest index, would be the one closed.
                    for (int i = TabControl_Samples.Items.Count; i > 0; i--)
                    {
                        TabItem selectedTab = (TabItem)TabControl_Samples.Items.GetItemAt(i - 1);
                        if (selectedTab.IsSelected)
                        {
                            i_sel = (i - 1);
                        }
                    }
                    // The tab and its l_series entry are removed at the same index, which keeps
                    // the two collections aligned.
                    TabControl_Samples.Items.RemoveAt(i_sel);
                    l_series.RemoveAt(i_sel);
                    // Selection moves one step to the left of the removed tab. With tabs 0 to 3
                    // and index 2 closed, index 1 becomes selected. With index 0 closed, the old
                    // index 1 slides down to 0 and is selected instead. Count > 1 guarantees that
                    // tab exists.
                    if (i_sel > 0) ((TabItem)TabControl_Samples.Items.GetItemAt(i_sel - 1)).IsSelected = true;
                    else ((TabItem)TabControl_Samples.Items.GetItemAt(i_sel)).IsSelected = true;
                    // This is called only after the new selection is set, so it runs against the
                    // tab that replaced the closed one. The single-tab path below does not call
                    // it.
                    OnSamplesSelect();
                }
                else
                {
                    // This is the last tab, so removing index 0 from both collections empties
                    // them. No selection or select handler follows.
                    TabControl_Samples.Items.RemoveAt(0);
                    l_series.RemoveAt(0);
                }
            }
            else if (TabControl_ModelSets.IsVisible)
            {
                if (TabControl_ModelSets.Items.Count > 1)
                {
                    int i_sel = 0;
                    for (int i = TabControl_ModelSets.Items.Count; i > 0; i--)
                    {
                        TabItem selectedTab = (TabItem)TabControl_ModelSets.Items.GetItemAt(i - 1);
                        if (selectedTab.IsSelected)
                        {
                            i_sel = (i - 1);
                        }
                    }
                    // Here the list entry is removed before the tab. Both use the same index, so
                    // l_ms stays aligned with the tabs whichever comes first.
                    l_ms.RemoveAt(i_sel);
                    TabControl_ModelSets.Items.RemoveAt(i_sel);
                    if (i_sel > 0) ((TabItem)TabControl_ModelSets.Items.GetItemAt(i_sel - 1)).IsSelected = true;
                    else ((TabItem)TabControl_ModelSets.Items.GetItemAt(i_sel)).IsSelected = true;
                }
                else
                {
                    TabControl_ModelSets.Items.RemoveAt(0);
                    l_ms.RemoveAt(0);
                }
            }
            else if (TabControl_PLSs.IsVisible)
            {
                if (TabControl_PLSs.Items.Count > 1)
                {
                    int i_sel = 0;
                    for (int i = TabControl_PLSs.Items.Count; i > 0; i--)
                    {
                        TabItem selectedTab = (TabItem)TabControl_PLSs.Items.GetItemAt(i - 1);
                        if (selectedTab.IsSelected)
                        {
                            i_sel = (i - 1);
                        }
                    }
                    TabControl_PLSs.Items.RemoveAt(i_sel);
                    l_plsUID.RemoveAt(i_sel);
                    if (i_sel > 0) ((TabItem)TabControl_PLSs.Items.GetItemAt(i_sel - 1)).IsSelected = true;
                    else ((TabItem)TabControl_PLSs.Items.GetItemAt(i_sel)).IsSelected = true;
                    // For the PLSs view, OnModelSelect is the handler that runs after the
                    // neighbour tab is selected.
                    OnModelSelect();
                }
                else
                {
                    TabControl_PLSs.Items.RemoveAt(0);
                    l_plsUID.RemoveAt(0);
                }
            }
            else if (TabControl_MLRs.IsVisible)
            {
                if (TabControl_MLRs.Items.Count > 1)
                {
                    int i_sel = 0;
                    for (int i = TabControl_MLRs.Items.Count; i > 0; i--)
                    {
                        TabItem selectedTab = (TabItem)TabControl_MLRs.Items.GetItemAt(i - 1);
                        if (selectedTab.IsSelected)
                        {
                            i_sel = (i - 1);
                        }
                    }
                    TabControl_MLRs.Items.RemoveAt(i_sel);
                    l_mlrUID.RemoveAt(i_sel);
                    if (i_sel > 0) ((TabItem)TabControl_MLRs.Items.GetItemAt(i_sel - 1)).IsSelected = true;
                    else ((TabItem)TabControl_MLRs.Items.GetItemAt(i_sel)).IsSelected = true;
                    // The MLRs view follows its new selection with OnMLRSelect.
                    OnMLRSelect();
                }
                else
                {
                    TabControl_MLRs.Items.RemoveAt(0);
                    l_mlrUID.RemoveAt(0);
                }
            }
            else if (TabControl_PCAs.IsVisible)
            {
                if (TabControl_PCAs.Items.Count > 1)
                {
                    int i_sel = 0;
                    for (int i = TabControl_PCAs.Items.Count; i > 0; i--)
                    {
                        TabItem selectedTab = (TabItem)TabControl_PCAs.Items.GetItemAt(i - 1);
                        if (selectedTab.IsSelected)
                        {
                            i_sel = (i - 1);
                        }
                    }
                    TabControl_PCAs.Items.RemoveAt(i_sel);
                    l_pcaUID.RemoveAt(i_sel);
                    if (i_sel > 0) ((TabItem)TabControl_PCAs.Items.GetItemAt(i_sel - 1)).IsSelected = true;
                    else ((TabItem)TabControl_PCAs.Items.GetItemAt(i_sel)).IsSelected = true;
                    // The PCAs view follows its new selection with OnPCASelect.
                    OnPCASelect();
                }
                else
                {
                    TabControl_PCAs.Items.RemoveAt(0);
                    l_pcaUID.RemoveAt(0);
                }
            }
            else if (TabControl_SVMs.IsVisible)
            {
                if (TabControl_SVMs.Items.Count > 1)
                {
                    int i_sel = 0;
                    for (int i = TabControl_SVMs.Items.Count; i > 0; i--)
                    {
                        TabItem selectedTab = (TabItem)TabControl_SVMs.Items.GetItemAt(i - 1);
                        if (selectedTab.IsSelected)
                        {
                            i_sel = (i - 1);;
                        }
                    }
                    TabControl_SVMs.Items.RemoveAt(i_sel);
                    l_svmUID.RemoveAt(i_sel);
                    // The SVMs branch only moves the selection. No select handler is called, which
                    // is also true for the ModelSets, ANNs, DAs, LOCALs, TMs and SCMs branches.
                    if(i_sel>0) ((TabItem)TabControl_SVMs.Items.GetItemAt(i_sel-1)).IsSelected = true;
                    else ((TabItem)TabControl_SVMs.Items.GetItemAt(i_sel)).IsSelected = true;

                }
                else
                {
                    TabControl_SVMs.Items.RemoveAt(0);
                    l_svmUID.RemoveAt(0);
                }
            }
            else if (TabControl_ANNs.IsVisible)
            {
                if (TabControl_ANNs.Items.Count > 1)
                {
                    int i_sel = 0;
                    for (int i = TabControl_ANNs.Items.Count; i > 0; i--)
                    {
                        TabItem selectedTab = (TabItem)TabControl_ANNs.Items.GetItemAt(i - 1);
                        if (selectedTab.IsSelected)
                        {
                            i_sel = (i - 1);
                        }
                    }
                    TabControl_ANNs.Items.RemoveAt(i_sel);
                    l_annUID.RemoveAt(i_sel);
                    if (i_sel > 0) ((TabItem)TabControl_ANNs.Items.GetItemAt(i_sel - 1)).IsSelected = true;
                    else ((TabItem)TabControl_ANNs.Items.GetItemAt(i_sel)).IsSelected = true;
                }
                else
                {
                    TabControl_ANNs.Items.RemoveAt(0);
                    l_annUID.RemoveAt(0);
                }
            }
            else if (TabControl_DAs.IsVisible)
            {
                if (TabControl_DAs.Items.Count > 1)
                {
                    int i_sel = 0;
                    for (int i = TabControl_DAs.Items.Count; i > 0; i--)
                    {
                        TabItem selectedTab = (TabItem)TabControl_DAs.Items.GetItemAt(i - 1);
                        if (selectedTab.IsSelected)
                        {
                            i_sel = (i - 1);
                        }
                    }
                    TabControl_DAs.Items.RemoveAt(i_sel);
                    l_daUID.RemoveAt(i_sel);
                    if (i_sel > 0) ((TabItem)TabControl_DAs.Items.GetItemAt(i_sel - 1)).IsSelected = true;
                    else ((TabItem)TabControl_DAs.Items.GetItemAt(i_sel)).IsSelected = true;
                }
                else
                {
                    TabControl_DAs.Items.RemoveAt(0);
                    l_daUID.RemoveAt(0);
                }
            }
            else if (TabControl_LOCALs.IsVisible)
            {
                if (TabControl_LOCALs.Items.Count > 1)
                {
                    int i_sel = 0;
                    for (int i = TabControl_LOCALs.Items.Count; i > 0; i--)
                    {
                        TabItem selectedTab = (TabItem)TabControl_LOCALs.Items.GetItemAt(i - 1);
                        if (selectedTab.IsSelected)
                        {
                            i_sel = (i - 1);
                        }
                    }
                    TabControl_LOCALs.Items.RemoveAt(i_sel);
                    l_localUID.RemoveAt(i_sel);
                    if (i_sel > 0) ((TabItem)TabControl_LOCALs.Items.GetItemAt(i_sel - 1)).IsSelected = true;
                    else ((TabItem)TabControl_LOCALs.Items.GetItemAt(i_sel)).IsSelected = true;
                }
                else
                {
                    TabControl_LOCALs.Items.RemoveAt(0);
                    l_localUID.RemoveAt(0);
                }
            }
            else if (TabControl_TMs.IsVisible)
            {
                if (TabControl_TMs.Items.Count > 1)
                {
                    int i_sel = 0;
                    for (int i = TabControl_TMs.Items.Count; i > 0; i--)
                    {
                        TabItem selectedTab = (TabItem)TabControl_TMs.Items.GetItemAt(i - 1);
                        if (selectedTab.IsSelected)
                        {
                            i_sel = (i - 1);
                        }
                    }
                    // TMs and SCMs have no paired list, so closing a tab here removes only the
                    // TabItem before the neighbour is selected.
                    TabControl_TMs.Items.RemoveAt(i_sel);
                    if (i_sel > 0) ((TabItem)TabControl_TMs.Items.GetItemAt(i_sel - 1)).IsSelected = true;
                    else ((TabItem)TabControl_TMs.Items.GetItemAt(i_sel)).IsSelected = true;
                }
                else TabControl_TMs.Items.RemoveAt(0);
            }
            else if (TabControl_SCMs.IsVisible)
            {
                if (TabControl_SCMs.Items.Count > 1)
                {
                    int i_sel = 0;
                    for (int i = TabControl_SCMs.Items.Count; i > 0; i--)
                    {
                        TabItem selectedTab = (TabItem)TabControl_SCMs.Items.GetItemAt(i - 1);
                        if (selectedTab.IsSelected)
                        {
                            i_sel = (i - 1);
                        }
                    }
                    TabControl_SCMs.Items.RemoveAt(i_sel);
                    if (i_sel > 0) ((TabItem)TabControl_SCMs.Items.GetItemAt(i_sel - 1)).IsSelected = true;
                    else ((TabItem)TabControl_SCMs.Items.GetItemAt(i_sel)).IsSelected = true;
                }
                else TabControl_SCMs.Items.RemoveAt(0);
            }
            return;
        }

        /// <summary>
        /// This one button does two jobs depending on its text. When its Content reads "Back", it
        /// returns from the current model view to the model-sets view. Otherwise it opens the
        /// context menu resource that belongs to the shown view, testing the views in the order
        /// below. If the Samples or DAs view is the one shown, nothing happens.
        /// </summary>
        private void OnCMShow(object sender, RoutedEventArgs e)
        {
            // The sender must be a Button. The "as" cast yields null for any other sender, and
            // reading Content from null would then throw.
            if ((sender as Button).Content.ToString() == "Back")
            {	// return from this StackPanel to MainMenu
                // The selected tab is closed before ClearScreen runs, because OnTabThisClose picks
                // its view through IsVisible. Once ClearScreen hides the current view, that view
                // would no longer be found.
                this.OnTabThisClose(null, null);
                ClearScreen();
                // After ClearScreen, the model-sets tab view and myTC_ModelsLeft are made visible
                // again, and the button text goes back to "Models" so its next press takes the
                // menu path.
                TabControl_ModelSets.Visibility = Visibility.Visible;
                myTC_ModelsLeft.Visibility = Visibility.Visible;
                myModelsBtn.Content = "Models";
            }
            else if (TabControl_ModelSets.Visibility == Visibility.Visible)
            {
                // FindResource throws ResourceReferenceKeyNotFoundException when the key is
                // missing, so each name here must exist in the window's resources. Setting IsOpen
                // opens the menu directly, without a right-click on any element.
                ContextMenu cm = this.FindResource("ModelsetsCM") as ContextMenu;
                cm.IsOpen = true;
            }
            else if (TabControl_PLSs.Visibility == Visibility.Visible)
            {
                ContextMenu cm = this.FindResource("ModelsCM") as ContextMenu;
                cm.IsOpen = true;
            }
            else if (TabControl_MLRs.Visibility == Visibility.Visible)
            {
                ContextMenu cm = this.FindResource("MLRModelsCM") as ContextMenu;
                cm.IsOpen = true;
            }
            else if (TabControl_LOCALs.Visibility == Visibility.Visible)
            {
                ContextMenu cm = this.FindResource("LOCALModelsCM") as ContextMenu;
                cm.IsOpen = true;
            }
            else if (TabControl_SVMs.Visibility == Visibility.Visible)
            {
                ContextMenu cm = this.FindResource("SVMModelsCM") as ContextMenu;
                cm.IsOpen = true;
            }
            else if (TabControl_ANNs.Visibility == Visibility.Visible)
            {
                ContextMenu cm = this.FindResource("ANNModelsCM") as ContextMenu;
                cm.IsOpen = true;
            }
            else if (TabControl_PCAs.Visibility == Visibility.Visible)
            {
                ContextMenu cm = this.FindResource("PCAModelsCM") as ContextMenu;
                cm.IsOpen = true;
            }
            else if (TabControl_TMs.Visibility == Visibility.Visible)
            {
                ContextMenu cm = this.FindResource("TModelsCM") as ContextMenu;
                cm.IsOpen = true;
            }
            else if (TabControl_SCMs.Visibility == Visibility.Visible)
            {
                ContextMenu cm = this.FindResource("SCModelsCM") as ContextMenu;
                cm.IsOpen = true;
            }
        }

        /// <summary>
        /// Opens the output context menu for the first shown view, in the order tested below. The
        /// Samples, DAs and SCMs views have no branch, so the button does nothing while one of
        /// those is shown. As in OnCMShow, each resource key must exist or FindResource throws.
        /// </summary>
        private void OnOutputShow(object sender, RoutedEventArgs e)
        {
            if (TabControl_ModelSets.Visibility == Visibility.Visible)
            {
                ContextMenu cm = this.FindResource("ModelsetsOutputCM") as ContextMenu;
                cm.IsOpen = true;
            }
            else if (TabControl_PLSs.Visibility == Visibility.Visible)
            {
                ContextMenu cm = this.FindResource("ModelsOutputCM") as ContextMenu;
                cm.IsOpen = true;
            }
            else if (TabControl_PCAs.Visibility == Visibility.Visible)
            {
                ContextMenu cm = this.FindResource("PCAModelsOutputCM") as ContextMenu;
                cm.IsOpen = true;
            }
            else if (TabControl_MLRs.Visibility == Visibility.Visible)
            {
                ContextMenu cm = this.FindResource("MLRModelsOutputCM") as ContextMenu;
                cm.IsOpen = true;
            }
            else if (TabControl_LOCALs.Visibility == Visibility.Visible)
            {
                ContextMenu cm = this.FindResource("LOCALModelsOutputCM") as ContextMenu;
                cm.IsOpen = true;
            }
            else if (TabControl_ANNs.Visibility == Visibility.Visible)
            {
                ContextMenu cm = this.FindResource("ANNModelsOutputCM") as ContextMenu;
                cm.IsOpen = true;
            }
            else if (TabControl_SVMs.Visibility == Visibility.Visible)
            {
                ContextMenu cm = this.FindResource("SVMModelsOutputCM") as ContextMenu;
                cm.IsOpen = true;
            }
            else if (TabControl_TMs.Visibility == Visibility.Visible)
            {
                ContextMenu cm = this.FindResource("TMModelsOutputCM") as ContextMenu;
                cm.IsOpen = true;
            }
        }

        /// <summary>
        /// Warning, error and plain information messages differ only in the title passed on. All
        /// three go through OnInformation(title, msg), so the dialog's look is set in that one
        /// place.
        /// </summary>
        private Task OnWarning(string msg)
        {
            string title = "Warning";
            return OnInformation(title, msg);
        }

        private Task OnError(string msg)
        {
            string title = "Error";
            return OnInformation(title, msg);
        }

        private Task OnInformation(string msg)
        {
            string title = "Information";
            return OnInformation(title, msg);
        }

        /// <summary>
        /// Returning the Task, instead of awaiting it here, lets a caller await until the user
        /// dismisses the dialog or move on at once. The dialog's result value is not passed on,
        /// because the return type is Task.
        /// </summary>
        private Task OnInformation(string title, string msg)
        {
            
            // Passing this window makes MahApps show the message as an in-window dialog on the
            // MetroWindow. With no style argument, ShowMessageAsync uses its default style, a
            // single affirmative button.
            return DialogManager.ShowMessageAsync(this, title, msg);
        }

    }
}

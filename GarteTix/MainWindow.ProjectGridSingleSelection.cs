/*
 * Keeps a row selected in only one of the project window's data grids at a time, by clearing the
 * other grids whenever one of them changes selection. A single SelectionChanged handler compares
 * the sender with each grid field in turn and, for the grid that matches, calls UnselectAll and
 * sets CurrentItem to null on the others. The dg_update_busy flag is shared across calls and
 * guards the handler against re-entry, because the clearing itself raises further selection events
 * on the grids being cleared. Nothing is cleared while myValidationInput is visible. A few grid
 * pairs are left out of each other's clearing lists, so the single-selection rule does not hold
 * for those pairs.
 */
using System.Data.SQLite;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using RDotNet;
using ClosedXML.Excel;
using Accord.Statistics.Distributions.Univariate;
using Accord.Statistics.Distributions.Fitting;
using Accord.Statistics.Distributions.DensityKernels;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System.Reflection.Emit;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        #region Data grid

        // Unselect all other data grids when one data grid is selected, 'forcing' a single row selection across all the datagrids
        private void DG_PV_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // The flag is set before any grid is cleared and reset only after the whole chain
            // runs. Each UnselectAll that removes a selection raises SelectionChanged on that
            // grid, so any such event that reaches this handler returns here. For example, suppose
            // myProjectPCAs has a row and the user picks one in myProjectMLRs. Clearing PCAs
            // raises an event with PCAs as sender, and this line stops it from clearing the new
            // MLRs selection in turn.
            if (dg_update_busy) return;
            // This check comes before the flag is set, so while the validation input is shown the
            // handler leaves the flag false. The new selection is then kept alongside whatever
            // other grids already had selected.
            if (myValidationInput.Visibility == Visibility.Visible) return;
            // From here until the reset at the end, every call that re-enters this handler is
            // ignored, including calls raised by the UnselectAll calls below.
            dg_update_busy = true;

            // unselect all other data grids when one data grid is selected
            DataGrid source = sender as DataGrid;

            // The sender is cast with as, so a sender that is not a DataGrid becomes null and
            // matches no branch. The same happens for a grid that is not listed in this chain. In
            // both cases nothing is cleared, and the flag is just set and reset. The comparisons
            // are by reference against the grid fields.
            if (source == myProjectSeries)
            {
                // Every grid is cleared with the same pair of calls. UnselectAll empties the
                // selected rows, and setting CurrentItem to null drops the grid's current-row
                // marker, which in a WPF DataGrid is kept apart from the selection. This branch
                // leaves myProjectTMs as it is, so a TMs row stays selected next to a Series row.
                myProjectModelSets.UnselectAll();
                myProjectModelSets.CurrentItem = null;
                myProjectModels.UnselectAll();
                myProjectModels.CurrentItem = null;
                myProjectMLRs.UnselectAll();
                myProjectMLRs.CurrentItem = null;
                myProjectLOCALs.UnselectAll();
                myProjectLOCALs.CurrentItem = null;
                myProjectSVMs.UnselectAll();
                myProjectSVMs.CurrentItem = null;
                myProjectANNs.UnselectAll();
                myProjectANNs.CurrentItem = null;
                myProjectDAs.UnselectAll();
                myProjectDAs.CurrentItem = null;
                myProjectCalcs.UnselectAll();
                myProjectCalcs.CurrentItem = null;
                myProjectPCAs.UnselectAll();
                myProjectPCAs.CurrentItem = null;
                myProjectSCModels.UnselectAll();
                myProjectSCModels.CurrentItem = null;
                myProjectFilters.UnselectAll();
                myProjectFilters.CurrentItem = null;
            }
            else if (source == myProjectModelSets)
            {
                // Selecting in myProjectModelSets clears every other grid in the chain, including
                // myProjectSeries and myProjectTMs. The calls run in a fixed order, but that order
                // has no effect on the result because the busy flag stops events from the cleared
                // grids.
                myProjectSeries.UnselectAll();
                myProjectSeries.CurrentItem = null;
                myProjectModels.UnselectAll();
                myProjectModels.CurrentItem = null;
                myProjectMLRs.UnselectAll();
                myProjectMLRs.CurrentItem = null;
                myProjectLOCALs.UnselectAll();
                myProjectLOCALs.CurrentItem = null;
                myProjectSVMs.UnselectAll();
                myProjectSVMs.CurrentItem = null;
                myProjectANNs.UnselectAll();
                myProjectANNs.CurrentItem = null;
                myProjectDAs.UnselectAll();
                myProjectDAs.CurrentItem = null;
                myProjectCalcs.UnselectAll();
                myProjectCalcs.CurrentItem = null;
                myProjectPCAs.UnselectAll();
                myProjectPCAs.CurrentItem = null;
                myProjectTMs.UnselectAll();
                myProjectTMs.CurrentItem = null;
                myProjectSCModels.UnselectAll();
                myProjectSCModels.CurrentItem = null;
                myProjectFilters.UnselectAll();
                myProjectFilters.CurrentItem = null;
            }
            else if (source == myProjectModels)
            {
                // For myProjectModels the full list of other grids is cleared, in the same order
                // as for the ModelSets branch with ModelSets swapped in for Models.
                myProjectSeries.UnselectAll();
                myProjectSeries.CurrentItem = null;
                myProjectModelSets.UnselectAll();
                myProjectModelSets.CurrentItem = null;
                myProjectMLRs.UnselectAll();
                myProjectMLRs.CurrentItem = null;
                myProjectLOCALs.UnselectAll();
                myProjectLOCALs.CurrentItem = null;
                myProjectSVMs.UnselectAll();
                myProjectSVMs.CurrentItem = null;
                myProjectANNs.UnselectAll();
                myProjectANNs.CurrentItem = null;
                myProjectDAs.UnselectAll();
                myProjectDAs.CurrentItem = null;
                myProjectCalcs.UnselectAll();
                myProjectCalcs.CurrentItem = null;
                myProjectPCAs.UnselectAll();
                myProjectPCAs.CurrentItem = null;
                myProjectTMs.UnselectAll();
                myProjectTMs.CurrentItem = null;
                myProjectSCModels.UnselectAll();
                myProjectSCModels.CurrentItem = null;
                myProjectFilters.UnselectAll();
                myProjectFilters.CurrentItem = null;
            }
            else if (source == myProjectMLRs)
            {
                // For myProjectMLRs every other grid is cleared. The grids listed are the same
                // twelve that the ModelSets and Models branches clear, apart from the source
                // itself.
                myProjectSeries.UnselectAll();
                myProjectSeries.CurrentItem = null;
                myProjectModelSets.UnselectAll();
                myProjectModelSets.CurrentItem = null;
                myProjectModels.UnselectAll();
                myProjectModels.CurrentItem = null;
                myProjectLOCALs.UnselectAll();
                myProjectLOCALs.CurrentItem = null;
                myProjectSVMs.UnselectAll();
                myProjectSVMs.CurrentItem = null;
                myProjectANNs.UnselectAll();
                myProjectANNs.CurrentItem = null;
                myProjectDAs.UnselectAll();
                myProjectDAs.CurrentItem = null;
                myProjectCalcs.UnselectAll();
                myProjectCalcs.CurrentItem = null;
                myProjectPCAs.UnselectAll();
                myProjectPCAs.CurrentItem = null;
                myProjectTMs.UnselectAll();
                myProjectTMs.CurrentItem = null;
                myProjectSCModels.UnselectAll();
                myProjectSCModels.CurrentItem = null;
                myProjectFilters.UnselectAll();
                myProjectFilters.CurrentItem = null;
            }
            else if (source == myProjectLOCALs)
            {
                // For myProjectLOCALs every other grid in the chain is cleared, including
                // myProjectTMs and myProjectSCModels.
                myProjectSeries.UnselectAll();
                myProjectSeries.CurrentItem = null;
                myProjectModelSets.UnselectAll();
                myProjectModelSets.CurrentItem = null;
                myProjectModels.UnselectAll();
                myProjectModels.CurrentItem = null;
                myProjectMLRs.UnselectAll();
                myProjectMLRs.CurrentItem = null;
                myProjectSVMs.UnselectAll();
                myProjectSVMs.CurrentItem = null;
                myProjectANNs.UnselectAll();
                myProjectANNs.CurrentItem = null;
                myProjectDAs.UnselectAll();
                myProjectDAs.CurrentItem = null;
                myProjectCalcs.UnselectAll();
                myProjectCalcs.CurrentItem = null;
                myProjectPCAs.UnselectAll();
                myProjectPCAs.CurrentItem = null;
                myProjectTMs.UnselectAll();
                myProjectTMs.CurrentItem = null;
                myProjectSCModels.UnselectAll();
                myProjectSCModels.CurrentItem = null;
                myProjectFilters.UnselectAll();
                myProjectFilters.CurrentItem = null;
            }
            else if (source == myProjectSVMs)
            {
                // For myProjectSVMs every other grid in the chain is cleared, again with the
                // UnselectAll plus CurrentItem pair for each one.
                myProjectSeries.UnselectAll();
                myProjectSeries.CurrentItem = null;
                myProjectModelSets.UnselectAll();
                myProjectModelSets.CurrentItem = null;
                myProjectModels.UnselectAll();
                myProjectModels.CurrentItem = null;
                myProjectMLRs.UnselectAll();
                myProjectMLRs.CurrentItem = null;
                myProjectLOCALs.UnselectAll();
                myProjectLOCALs.CurrentItem = null;
                myProjectANNs.UnselectAll();
                myProjectANNs.CurrentItem = null;
                myProjectDAs.UnselectAll();
                myProjectDAs.CurrentItem = null;
                myProjectCalcs.UnselectAll();
                myProjectCalcs.CurrentItem = null;
                myProjectPCAs.UnselectAll();
                myProjectPCAs.CurrentItem = null;
                myProjectTMs.UnselectAll();
                myProjectTMs.CurrentItem = null;
                myProjectSCModels.UnselectAll();
                myProjectSCModels.CurrentItem = null;
                myProjectFilters.UnselectAll();
                myProjectFilters.CurrentItem = null;
            }
            else if (source == myProjectANNs)
            {
                // For myProjectANNs every other grid in the chain is cleared, with Series first
                // and Filters last.
                myProjectSeries.UnselectAll();
                myProjectSeries.CurrentItem = null;
                myProjectModelSets.UnselectAll();
                myProjectModelSets.CurrentItem = null;
                myProjectModels.UnselectAll();
                myProjectModels.CurrentItem = null;
                myProjectMLRs.UnselectAll();
                myProjectMLRs.CurrentItem = null;
                myProjectLOCALs.UnselectAll();
                myProjectLOCALs.CurrentItem = null;
                myProjectSVMs.UnselectAll();
                myProjectSVMs.CurrentItem = null;
                myProjectDAs.UnselectAll();
                myProjectDAs.CurrentItem = null;
                myProjectCalcs.UnselectAll();
                myProjectCalcs.CurrentItem = null;
                myProjectPCAs.UnselectAll();
                myProjectPCAs.CurrentItem = null;
                myProjectTMs.UnselectAll();
                myProjectTMs.CurrentItem = null;
                myProjectSCModels.UnselectAll();
                myProjectSCModels.CurrentItem = null;
                myProjectFilters.UnselectAll();
                myProjectFilters.CurrentItem = null;
            }
            else if (source == myProjectDAs)
            {
                // For myProjectDAs every other grid in the chain is cleared. Leaving out a grid
                // here would let it keep a selection next to a DAs row.
                myProjectSeries.UnselectAll();
                myProjectSeries.CurrentItem = null;
                myProjectModelSets.UnselectAll();
                myProjectModelSets.CurrentItem = null;
                myProjectModels.UnselectAll();
                myProjectModels.CurrentItem = null;
                myProjectMLRs.UnselectAll();
                myProjectMLRs.CurrentItem = null;
                myProjectLOCALs.UnselectAll();
                myProjectLOCALs.CurrentItem = null;
                myProjectSVMs.UnselectAll();
                myProjectSVMs.CurrentItem = null;
                myProjectANNs.UnselectAll();
                myProjectANNs.CurrentItem = null;
                myProjectCalcs.UnselectAll();
                myProjectCalcs.CurrentItem = null;
                myProjectPCAs.UnselectAll();
                myProjectPCAs.CurrentItem = null;
                myProjectTMs.UnselectAll();
                myProjectTMs.CurrentItem = null;
                myProjectSCModels.UnselectAll();
                myProjectSCModels.CurrentItem = null;
                myProjectFilters.UnselectAll();
                myProjectFilters.CurrentItem = null;
            }
            else if (source == myProjectCalcs)
            {
                // For myProjectCalcs every other grid in the chain is cleared. As in the other
                // full branches, a CurrentItem is reset only on grids that are also unselected.
                myProjectSeries.UnselectAll();
                myProjectSeries.CurrentItem = null;
                myProjectModelSets.UnselectAll();
                myProjectModelSets.CurrentItem = null;
                myProjectModels.UnselectAll();
                myProjectModels.CurrentItem = null;
                myProjectMLRs.UnselectAll();
                myProjectMLRs.CurrentItem = null;
                myProjectLOCALs.UnselectAll();
                myProjectLOCALs.CurrentItem = null;
                myProjectSVMs.UnselectAll();
                myProjectSVMs.CurrentItem = null;
                myProjectANNs.UnselectAll();
                myProjectANNs.CurrentItem = null;
                myProjectDAs.UnselectAll();
                myProjectDAs.CurrentItem = null;
                myProjectPCAs.UnselectAll();
                myProjectPCAs.CurrentItem = null;
                myProjectTMs.UnselectAll();
                myProjectTMs.CurrentItem = null;
                myProjectSCModels.UnselectAll();
                myProjectSCModels.CurrentItem = null;
                myProjectFilters.UnselectAll();
                myProjectFilters.CurrentItem = null;
            }
            else if (source == myProjectPCAs)
            {
                // For myProjectPCAs every other grid in the chain is cleared, from Series through
                // Filters, skipping only PCAs itself.
                myProjectSeries.UnselectAll();
                myProjectSeries.CurrentItem = null;
                myProjectModelSets.UnselectAll();
                myProjectModelSets.CurrentItem = null;
                myProjectModels.UnselectAll();
                myProjectModels.CurrentItem = null;
                myProjectMLRs.UnselectAll();
                myProjectMLRs.CurrentItem = null;
                myProjectLOCALs.UnselectAll();
                myProjectLOCALs.CurrentItem = null;
                myProjectSVMs.UnselectAll();
                myProjectSVMs.CurrentItem = null;
                myProjectANNs.UnselectAll();
                myProjectANNs.CurrentItem = null;
                myProjectDAs.UnselectAll();
                myProjectDAs.CurrentItem = null;
                myProjectCalcs.UnselectAll();
                myProjectCalcs.CurrentItem = null;
                myProjectTMs.UnselectAll();
                myProjectTMs.CurrentItem = null;
                myProjectSCModels.UnselectAll();
                myProjectSCModels.CurrentItem = null;
                myProjectFilters.UnselectAll();
                myProjectFilters.CurrentItem = null;
            }
            else if (source == myProjectTMs)
            {
                // This branch starts with myProjectModelSets and does not touch myProjectSeries,
                // so a Series selection survives a TMs selection. This mirrors the Series branch,
                // which leaves TMs as it is.
                myProjectModelSets.UnselectAll();
                myProjectModelSets.CurrentItem = null;
                myProjectModels.UnselectAll();
                myProjectModels.CurrentItem = null;
                myProjectMLRs.UnselectAll();
                myProjectMLRs.CurrentItem = null;
                myProjectLOCALs.UnselectAll();
                myProjectLOCALs.CurrentItem = null;
                myProjectSVMs.UnselectAll();
                myProjectSVMs.CurrentItem = null;
                myProjectANNs.UnselectAll();
                myProjectANNs.CurrentItem = null;
                myProjectDAs.UnselectAll();
                myProjectDAs.CurrentItem = null;
                myProjectCalcs.UnselectAll();
                myProjectCalcs.CurrentItem = null;
                myProjectPCAs.UnselectAll();
                myProjectPCAs.CurrentItem = null;
                myProjectSCModels.UnselectAll();
                myProjectSCModels.CurrentItem = null;
                myProjectFilters.UnselectAll();
                myProjectFilters.CurrentItem = null;
            }
            else if (source == myProjectSCModels)
            {
                // This branch also leaves myProjectSeries as it is, while clearing TMs and every
                // other grid. A Series row therefore stays selected when a row in
                // myProjectSCModels is picked. The Series branch, however, does clear SCModels.
                myProjectModelSets.UnselectAll();
                myProjectModelSets.CurrentItem = null;
                myProjectModels.UnselectAll();
                myProjectModels.CurrentItem = null;
                myProjectMLRs.UnselectAll();
                myProjectMLRs.CurrentItem = null;
                myProjectLOCALs.UnselectAll();
                myProjectLOCALs.CurrentItem = null;
                myProjectSVMs.UnselectAll();
                myProjectSVMs.CurrentItem = null;
                myProjectANNs.UnselectAll();
                myProjectANNs.CurrentItem = null;
                myProjectDAs.UnselectAll();
                myProjectDAs.CurrentItem = null;
                myProjectCalcs.UnselectAll();
                myProjectCalcs.CurrentItem = null;
                myProjectPCAs.UnselectAll();
                myProjectPCAs.CurrentItem = null;
                myProjectTMs.UnselectAll();
                myProjectTMs.CurrentItem = null;
                myProjectFilters.UnselectAll();
                myProjectFilters.CurrentItem = null;
            }
            else if (source == myProjectFilters)
            {
                // For myProjectFilters every other grid in the chain is cleared, including both
                // myProjectSeries and myProjectTMs.
                myProjectSeries.UnselectAll();
                myProjectSeries.CurrentItem = null;
                myProjectModelSets.UnselectAll();
                myProjectModelSets.CurrentItem = null;
                myProjectModels.UnselectAll();
                myProjectModels.CurrentItem = null;
                myProjectMLRs.UnselectAll();
                myProjectMLRs.CurrentItem = null;
                myProjectLOCALs.UnselectAll();
                myProjectLOCALs.CurrentItem = null;
                myProjectSVMs.UnselectAll();
                myProjectSVMs.CurrentItem = null;
                myProjectANNs.UnselectAll();
                myProjectANNs.CurrentItem = null;
                myProjectDAs.UnselectAll();
                myProjectDAs.CurrentItem = null;
                myProjectCalcs.UnselectAll();
                myProjectCalcs.CurrentItem = null;
                myProjectPCAs.UnselectAll();
                myProjectPCAs.CurrentItem = null;
                myProjectTMs.UnselectAll();
                myProjectTMs.CurrentItem = null;
                myProjectSCModels.UnselectAll();
                myProjectSCModels.CurrentItem = null;
            }

            // The flag is reset only on this normal path after the branch chain, so the next user
            // selection in any grid is handled again.
            dg_update_busy = false;
            // The handler returns nothing to the event source, and e is left unchanged, so the
            // SelectionChanged event carries on routing as usual after this.
            return;

        }
        #endregion
    }
}

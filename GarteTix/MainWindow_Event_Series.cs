/*
 * Turns a selection in the project's sample-set list into the active sample set. Both mouse
 * handlers check that the project holds sets and that something is selected. They then make each
 * selected Serie the list's CurrentItem in turn and call the parameterless overload, so the last
 * one processed stays active. That overload brings an already open tab to the front, loads a set
 * whose samples list is still empty through ReadSerie, and otherwise passes control to the bool
 * overload.
 */
using System;
using System.Linq;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;

namespace GarteTix
{
    public partial class MainWindow
    {
        //Mouse left button up and series selected
        private void OnProjectSeriesMouseUp(object sender, EventArgs e)
        {
            if (series.Count == 0)
                OnInformation("No sample set in project.");
            else if (myProjectSeries.SelectedItems.Count > 0)
                foreach (Serie ser in myProjectSeries.SelectedItems)
                {
                    // CurrentItem is set first because the parameterless overload reads
                    // aktiveserie from it before falling back to SelectedItem.
                    myProjectSeries.CurrentItem = ser;
                    OnProjectSeriesMouseUp();
                }
            else
                OnInformation("No sample set selected in project view.");
        }

        // row is double clicked
        private void OnProjectSeriesMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (series.Count == 0)
                    OnInformation("No sample set in project.");
                else if (myProjectSeries.SelectedItems.Count > 0)
                    foreach (Serie ser in myProjectSeries.SelectedItems)
                    {
                        myProjectSeries.CurrentItem = ser;
                        OnProjectSeriesMouseUp();
                    }
                else
                    OnInformation("No sample set selected in project view.");
            }
            catch (OutOfMemoryException ex)
            {
                string error = ex.Message + "\n\n" + ex.StackTrace.ToString();
                WriteErrorLog(error);
                // The returned task is discarded, so the handler returns without waiting for the
                // dialog.
                _ = this.ShowMessageAsync("Error", "Out of Memory.\n\nThere are too many samples in the sample set.");
                return;
            }
            catch (Exception ex)
            {
                string error = ex.Message + "\n\n" + ex.StackTrace.ToString();
                WriteErrorLog(error);
                return;
            }

        }

        private void OnProjectSeriesMouseUp()
        {
            if (myProjectSeries.CurrentItem == null && myProjectSeries.SelectedItem == null)
                return;
            if (myProjectSeries.CurrentItem is Serie)
                aktiveserie = myProjectSeries.CurrentItem as Serie;
            else
                aktiveserie = myProjectSeries.SelectedItem as Serie;

            //select in tabcontrol if item exist
            for (int i = 0; i < TabControl_Samples.Items.Count; i++)
            {
                var tabItem = (System.Windows.Controls.TabItem)TabControl_Samples.Items.GetItemAt(i);

                // Open tabs are matched to sets by header text, so a set whose tab already exists
                // is selected rather than read again.
                if (tabItem.Header.ToString() == aktiveserie.Name)
                {
                    tabItem.IsSelected = true;
                    OnSamplesSelect();
                    return;
                }
            }
            if (aktiveserie.samples.Count == 0)
            {
                int k = 0;
                // Finds the set's position in series for ReadSerie; k stays 0 if no element
                // matches, and the last match wins if the same set appears more than once.
                for (int j = 0; j < series.Count; j++)
                    if (series.ElementAt(j) == aktiveserie)
                        k = j;

                wait = true;
                ReadSerie(k, aktiveserie);
            }
            else
                OnProjectSeriesMouseUp(true);
        }


    }

}

using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;



using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;




namespace GarteTix
{
    /// <summary>
    /// Class that contains methods to import sample set information in sample file formats that support only one spectrum per file (typically single beverage or elementary spectra in format GRAMS .spc, Metrohm .csv or OPUS .opus)
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Event-handler wrapper so the import can also be called directly.
        /// </summary>
        private void OnSerieImport(object sender, EventArgs e)
        {
            OnSerieImport();
        }
        /// <summary>
        /// Opens the dialog box for file selection
        /// </summary>
        /// 
        private async void OnSerieImport()
        {
            // Read csv or spc files
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            // The "All" filter does not include .csv or OPUS extensions above .001, so those files
            // appear only under their own filters.
            openFileDialog.Filter = "Spectra Files|*.spectra;*.spectra.gz;*.spc;*.cfl;*.nir;*.cal;*.svf;*.0;*.00;*.000;*.1;*.01;*.001;*.da;*.*dx;*.json|Alligator Spectra Files|*.spectra;*.spectra.gz|GRAMS Spectra Files|*.spc;*.cfl|ISI Spectra Files|*.nir;*.cal|JCAMP-DX Files| *.*dx|JSON Files|*.json|Metrohm CSV Files|*.csv|OPUS Files|*.0;*.1;*.2;*.00;*.01;*.02;*.000;*.001;*.002 |UCal Spectra Files| *.svf|Vision Spectra Files| *.da";
            openFileDialog.InitialDirectory = pathname;
            openFileDialog.CheckFileExists = true;
            openFileDialog.Multiselect = true;
            /*
             *  Metrohm csv: txt-File with length of spectrum in wavenumber, and each spectrum in a new line with values seperated by ;
             *  GRAMS spc: A spectra file which starts reading at position 512
             *  
             */
            if (openFileDialog.ShowDialog() == true)
            {
                // some path specified the open filedialog

                // check for incompatible formats
                bool flagspc = false;
                bool flagother = false;
                // The file-name checks are lower-cased. ".0" to ".004" mark OPUS files, which hold
                // one spectrum each, like SPC and Metrohm CSV.
                for (int i = 0; i < openFileDialog.FileNames.Length; i++)
                {
                    if (openFileDialog.FileNames[i].ToLower().EndsWith(".nir")
                        || openFileDialog.FileNames[i].ToLower().EndsWith(".cal")
                        || openFileDialog.FileNames[i].ToLower().EndsWith(".spectra")
                        || openFileDialog.FileNames[i].ToLower().EndsWith(".svf")
                        || openFileDialog.FileNames[i].ToLower().EndsWith(".da")
                        || openFileDialog.FileNames[i].ToLower().EndsWith("dx")
                        || openFileDialog.FileNames[i].ToLower().EndsWith("json")
                        || openFileDialog.FileNames[i].ToLower().EndsWith("cfl"))
                    {
                        //these fileformat can contain multiple spectra per file - but every other fileformat only one spectra per file
                        flagother = true;
                    }

                    if (openFileDialog.FileNames[i].ToLower().EndsWith(".spc"))
                    {
                        flagspc = true;
                    }

                    // Metrohm CSV
                    if (openFileDialog.FileNames[i].ToLower().EndsWith(".csv"))
                    {
                        flagspc = true;
                    }
                    if (openFileDialog.FileNames[i].ToLower().EndsWith(".0")
                        || openFileDialog.FileNames[i].ToLower().EndsWith(".1")
                        || openFileDialog.FileNames[i].ToLower().EndsWith(".2")
                        || openFileDialog.FileNames[i].ToLower().EndsWith(".3")
                        || openFileDialog.FileNames[i].ToLower().EndsWith(".4")
                        || openFileDialog.FileNames[i].ToLower().EndsWith(".00")
                        || openFileDialog.FileNames[i].ToLower().EndsWith(".01")
                        || openFileDialog.FileNames[i].ToLower().EndsWith(".02")
                        || openFileDialog.FileNames[i].ToLower().EndsWith(".03")
                        || openFileDialog.FileNames[i].ToLower().EndsWith(".04")
                        || openFileDialog.FileNames[i].ToLower().EndsWith(".000")
                        || openFileDialog.FileNames[i].ToLower().EndsWith(".001")
                        || openFileDialog.FileNames[i].ToLower().EndsWith(".002")
                        || openFileDialog.FileNames[i].ToLower().EndsWith(".003")
                        || openFileDialog.FileNames[i].ToLower().EndsWith(".004"))  // OPUS file
                    {
                        flagspc = true;
                    }

                }
                // A mixed selection is refused before anything is imported, so a failed check
                // never leaves a partial import behind.
                if (flagspc & flagother)
                {
                    OnInformation("Single sample files (Grams SPC files, Metrohm CSV or OPUS files) and multiple sample spectra files (Alligator, GRAMS, ISI, UCAL) cannot be imported in one run together.\n\nImport each format separately.");
                    return;
                }
                // open the selected file(s) - every file will get a new sample set
                for (int i = 0; i < openFileDialog.FileNames.Length; i++)
                {

                    // Each multi-spectrum file becomes its own sample set. For single-spectrum
                    // formats, the first file is imported and the loop then stops; the
                    // OnSerieImport overload handles the rest of the selection.
                    OnSerieImport(openFileDialog.FileNames[i]);
                    if (openFileDialog.FileNames[i].ToLower().EndsWith(".spc")) { break; }
                    // Like the check above, this test is lower-cased and covers ".0" to ".004".
                    if (openFileDialog.FileNames[i].ToLower().EndsWith(".0")
                        || openFileDialog.FileNames[i].ToLower().EndsWith(".00")
                        || openFileDialog.FileNames[i].ToLower().EndsWith(".000")
                        || openFileDialog.FileNames[i].ToLower().EndsWith(".1")
                        || openFileDialog.FileNames[i].ToLower().EndsWith(".01")
                        || openFileDialog.FileNames[i].ToLower().EndsWith(".001")
                        || openFileDialog.FileNames[i].ToLower().EndsWith(".2")
                        || openFileDialog.FileNames[i].ToLower().EndsWith(".02")
                        || openFileDialog.FileNames[i].ToLower().EndsWith(".002")
                        || openFileDialog.FileNames[i].ToLower().EndsWith(".3")
                        || openFileDialog.FileNames[i].ToLower().EndsWith(".03")
                        || openFileDialog.FileNames[i].ToLower().EndsWith(".003")
                        || openFileDialog.FileNames[i].ToLower().EndsWith(".4")
                        || openFileDialog.FileNames[i].ToLower().EndsWith(".04")
                        || openFileDialog.FileNames[i].ToLower().EndsWith(".004")) { break; }
                    if (openFileDialog.FileNames[i].ToLower().EndsWith(".csv")) { break; }

                }
                // note the information of the list and make history entry - very first thing to do
                OnProjectRead();

            }
        }

    }

}

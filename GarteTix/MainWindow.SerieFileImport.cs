/*
 * Imports a spectral data file into the open project as a new Serie. OnSerieImport chooses a
 * reader from the end of the file name and fills a Serie with its axis range, units, constituents
 * and one Sample per spectrum. For several formats it also picks an instrument source label from
 * the axis range and point spacing. The SPC, CSV and numbered-extension formats first let the user
 * pick files in SPCOpenMenu, then read them on a worker task behind a cancelable MahApps progress
 * dialog. Successful branches fall through to a Question dialog, and only on OK is the Serie added
 * to project.series and a history Message recorded. The CFL branch reads on a BackgroundWorker and
 * runs its own copy of that dialog when the worker completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using MahApps.Metro.Controls.Dialogs;
using MessageBox = System.Windows.MessageBox;
using TextBox = System.Windows.Controls.TextBox;

namespace GarteTix
{
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// async void, so callers cannot await it; await only occurs in the multi-file branches,
        /// and the method returns before any CFL read finishes. FileName is expected to be a
        /// backslash-separated full path.
        /// </summary>
        private async void OnSerieImport(string FileName)
        {
            // nirname gets the bare file name and pathname the folder, both shared fields; the
            // multi-file branches build every child file path as pathname + "\\" + name. With no
            // backslash, LastIndexOf returns -1, so nirname is the whole string and Substring(0,
            // -1) on the next line throws ArgumentOutOfRangeException.
            nirname = FileName.Substring(FileName.LastIndexOf('\\') + 1);
            pathname = FileName.Substring(0, FileName.LastIndexOf('\\'));
            // spci is the working Spectra reader for every branch, and it is replaced by a sized
            // instance once a header gives the counts. serie accumulates the result that the
            // closing dialog shows; the .spectra, CFL and JSON branches replace it with an object
            // returned by a reader.
            Spectra spci = new Spectra();
            Serie serie = new Serie();

            // The extension tests use ToLower, so ".NIR" and ".Cal" take this branch too. Reading
            // is two-pass: the header gives the sample, constituent and point counts, and the full
            // read then fills a Spectra sized from them.
            if (FileName.ToLower().EndsWith(".nir") || FileName.ToLower().EndsWith(".cal"))
            {
                // A negative return from the header read means failure; the method warns and exits
                // before anything touches the project.
                int ans = spci.readISIhead(FileName);
                if (ans < 0) { OnWarning("Error reading spectra from: " + FileName); return; }
                // wnc and wnw are shared window fields that take this file's constituent and point
                // counts, so other code sees the dimensions of the latest import.
                wnc = spci.nc;
                wnw = spci.nw;
                // This position is provisional; it is overwritten further down with
                // project.series.Count() + 1.
                serie.Position = series.Count + 1;
                serie.Nw = spci.nw;
                serie.Sw = spci.sw;
                serie.Ew = spci.ew;
                // Dc is set only for files with more than one segment, taking nw1 from the header;
                // single-segment files leave it at its default.
                if (spci.numseg > 1) serie.Dc = spci.nw1;
                serie.xUnit = "nm";
                serie.yUnit = "absorbance";
                // The header-only instance is replaced by one sized ns x nw so that readISI has
                // arrays for every sample and point.
                spci = new Spectra(spci.ns, spci.nw);
                // wi is the spacing between adjacent points. For example, sw 1100, ew 2498 and nw
                // 700 give 1398 / 699 = 2.0, which the source detection below compares against
                // exactly.
                float wi = (spci.ew - spci.sw) / (spci.nw - 1);
                ans = spci.readISI(FileName);
                if (ans < 0)
                {
                    // The dialog task is started without being awaited, and the method returns
                    // immediately, so nothing is imported.
                    this.ShowMessageAsync("Error", "error reading NIR/CAL file");
                    return;
                }
                float[] lab_mean = new float[spci.nc];
                int[] count = new int[spci.nc];
                for (int j = 0; j < spci.nc; j++)
                {
                    // Each constituent becomes a Constituent indexed by its column j, so Lab[j] of
                    // every sample lines up with serie.constituents[j].
                    Constituent cv = new Constituent(j, spci.const_name[j], "%", true, false);
                    serie.constituents.Add(cv);
                }
                for (int i = 0; i < spci.ns; i++)
                {
                    Sample sample = new Sample();
                    // Every sample gets the file-level serial number sn; Position runs from 1 in
                    // file order.
                    sample.Sn = spci.sn;
                    sample.Position = i + 1;
                    // Names and ids are trimmed because the reader can return them padded to a
                    // fixed field width.
                    sample.Name = spci.l_samplename[i].Trim();
                    sample.Id = spci.l_sampleid[i].Trim();
                    sample.Code = spci.l_pcode[i].ToString() ?? "";
                    // A nonzero delete flag in the file marks the sample deleted and leaves it
                    // unselected. A zero flag makes it selected and active.
                    if (spci.l_delete[i] == 0)
                    {
                        sample.Selected = true;
                        sample.Deleted = false;
                    }
                    else
                    {
                        sample.Selected = false;
                        sample.Deleted = true;
                    }
                    // The file stores dates as Unix time, which FromUnixTime turns into a
                    // DateTime.
                    sample.Datetime = FromUnixTime(spci.ll_dates[i]);
                    for (int j = 0; j < spci.nc; j++)
                    {
                        // This writes into the Lab and Spect arrays that Sample already holds, so
                        // they must be at least nc and nw long.
                        sample.Lab[j] = spci.l_lab[i, j];
                    }
                    for (int j = 0; j < spci.nw; j++)
                    {
                        sample.Spect[j] = spci.l_spect[i, j];
                    }
                    serie.samples.Add(sample);
                }
                serie.Type = "spectra";
                serie.Source = "";
                // The first rule whose start, end and spacing all match exactly sets the label;
                // the float comparisons need exact values such as 2.0 or 0.5. For the 400 to 2498
                // range at 2.0, a serial number starting with "3010" switches to a different
                // label.
                if (spci.sw == 1100.0 && spci.ew == 2498.0 && wi == 2.0) { serie.Source = "NIRSystems 5000"; }
                else if (spci.sw == 400.0 && spci.ew == 2498.0 && wi == 2.0) { serie.Source = "NIRSystems 6500"; if (spci.sn.StartsWith("3010")) serie.Source = "XDS"; }
                else if (spci.sw == 850.0 && spci.ew == 2498.0 && wi == 2.0) serie.Source = "DS2500";
                else if (spci.sw == 850.0 && spci.ew == 2498.0 && wi == 0.5) serie.Source = "DS2500";
                else if (spci.sw == 850.0 && spci.ew == 2499.5 && wi == 0.5) serie.Source = "DS2500";
                else if (spci.sw == 400.0 && spci.ew == 2498.0 && wi == 0.5) serie.Source = "DS3";
                else if (spci.sw == 400.0 && spci.ew == 2499.5 && wi == 0.5) serie.Source = "DS3";
                else if (spci.sw == 400.0 && spci.ew == 2500.0 && wi == 0.5) serie.Source = "DS3";
                else if (spci.sw == 1100.0 && spci.ew == 2500.0 && wi == 1.0) serie.Source = "Phoenix 5000";
                else if (spci.sw == 600.0 && spci.ew == 2500.0) serie.Source = "Phoenix 6000";
                // A non-empty file id takes precedence over any label derived from the axis.
                if (spci.fileid.Length > 0) serie.Source = spci.fileid;
                serie.Position = project.series.Count() + 1;
                serie.Description = spci.fileid;
                serie.Mn = spci.mn;
                // Replace removes every occurrence of each listed extension spelling, not just a
                // trailing one, and mixed-case spellings such as ".Nir" are left in the name.
                serie.Name = FileName.Substring(FileName.LastIndexOf("\\") + 1).Replace(".nir", "").Replace(".NIR", "").Replace(".cal", "").Replace(".CAL", "");
                serie.Created = DateTime.Now;
            }
            else if (FileName.ToLower().EndsWith(".svf"))
            {
                // The SVF branch follows the same header-then-full-read pattern as the branch
                // above, using its own reader pair.
                int ans = spci.readSVFhead(FileName);
                if (ans < 0) { OnWarning("Error reading spectra from: " + FileName); return; }
                wnc = spci.nc;
                wnw = spci.nw;
                serie.Position = series.Count + 1;
                serie.Nw = spci.nw;
                serie.Sw = spci.sw;
                serie.Ew = spci.ew;
                if (spci.numseg > 1) serie.Dc = spci.nw1;
                serie.xUnit = "nm";
                serie.yUnit = "absorbance";
                // Here wi is computed from the header values before spci is replaced, e.g. sw
                // 1200, ew 2400 and nw 1201 give 1200 / 1200 = 1.0.
                float wi = (spci.ew - spci.sw) / (spci.nw - 1);
                spci = new Spectra(spci.ns, spci.nw);
                ans = spci.readSVF(FileName);
                if (ans < 0)
                {
                    // Unlike the other branches, a failed full read only warns. Execution
                    // continues to the dialog with a Serie that has no samples or constituents.
                    OnWarning("Error reading SVF file: " + FileName);
                }
                else
                {
                    float[] lab_mean = new float[spci.nc];
                    int[] count = new int[spci.nc];
                    // A file whose only constituent is a placeholder named "BLANK CONSTITUENT" is
                    // treated as having none. Setting nc to 0 skips both the constituent list and
                    // the Lab copy below.
                    if (spci.nc == 1 && spci.const_name[0] == "BLANK CONSTITUENT")
                    {
                        spci.nc = 0;
                    }
                    else
                    {
                        for (int j = 0; j < spci.nc; j++)
                        {
                            Constituent cv = new Constituent(j, spci.const_name[j], "%", true, false);
                            serie.constituents.Add(cv);
                        }
                    }
                    for (int i = 0; i < spci.ns; i++)
                    {
                        Sample sample = new Sample();
                        sample.Sn = spci.sn;
                        sample.Position = i + 1;
                        sample.Name = spci.l_samplename[i];
                        sample.Id = spci.l_sampleid[i];
                        sample.Code = spci.l_pcode[i].ToString() ?? ""; ;
                        // This overwrites the file-level sn assigned two lines above with the
                        // per-sample source the reader returns, so SVF samples can carry different
                        // sources.
                        sample.Sn = spci.l_source[i];
                        if (spci.l_delete[i] == 0)
                        {
                            sample.Selected = true;
                            sample.Deleted = false;
                        }
                        else
                        {
                            sample.Selected = false;
                            sample.Deleted = true;
                        }
                        // SVF readers supply ready DateTime values, so no Unix-time conversion is
                        // needed.
                        sample.Datetime = spci.l_datetimes[i];
                        for (int j = 0; j < spci.nc; j++)
                        {
                            sample.Lab[j] = spci.l_lab[i, j];
                        }
                        for (int j = 0; j < spci.nw; j++)
                        {
                            sample.Spect[j] = spci.l_spect[i, j];
                        }
                        serie.samples.Add(sample);
                    }
                }
                serie.Type = "spectra";
                serie.Source = "";
                // An instrument name stored in the file wins; only when it is empty do the range
                // and spacing rules apply.
                if (spci.instr.Length > 0) serie.Source = spci.instr;
                else if (spci.sw == 1200.0 && spci.ew == 2400.0 && wi == 1.0) serie.Source = "SS2400";
                else if (spci.sw == 680.0 && spci.ew == 2500.0 && wi == 1.0) serie.Source = "SS2500";
                else if (spci.sw == 1100.0 && spci.ew == 2600.0 && wi == 1.0) serie.Source = "SS2600";
                serie.Position = project.series.Count() + 1;
                serie.Description = spci.fileid;
                serie.Mn = spci.mn;
                serie.Name = FileName.Substring(FileName.LastIndexOf("\\") + 1).Replace(".svf", "").Replace(".SVF", "");
                serie.Created = DateTime.Now;
            }
            else if (FileName.ToLower().EndsWith(".spectra") || FileName.ToLower().EndsWith(".spectra.gz"))
            {
                // DeSerializeObject returns the whole Serie, samples included, and null on a file
                // it cannot read. Both ".spectra" and ".spectra.gz" come here.
                serie = (Serie)DeSerializeObject(FileName, serie);
                if (serie == null)
                {
                    OnWarning("Corrupted file: " + FileName);
                    return;
                }
                float wi = (serie.Ew - serie.Sw) / (serie.Nw - 1);
                // The samples are copied back into a Spectra sized samples x Nw x Nc. This gives
                // the shared dialog code a spci to work with, and so does the sn set below.
                spci = new Spectra(serie.samples.Count, serie.Nw, serie.Nc);
                for (int i = 0; i < serie.samples.Count; i++)
                {
                    for (int j = 0; j < serie.Nw; j++) { spci.l_spect[i, j] = serie.samples.ElementAt(i).Spect[j]; }
                    // The inner bound is each sample's own Lab length, so samples with fewer lab
                    // values leave the rest of the row untouched.
                    for (int j = 0; j < serie.samples.ElementAt(i).Lab.Length; j++) { spci.l_lab[i, j] = serie.samples.ElementAt(i).Lab[j]; }
                }
                spci.mn = serie.Mn;
                // sn is set to the serie's Mn, which the group combo in the closing dialog then
                // preselects.
                spci.sn = serie.Mn;
                if (serie.Name == null || serie.Name == "")
                    serie.Name = FileName.Substring(FileName.LastIndexOf("\\") + 1, (FileName.LastIndexOf(".") - FileName.LastIndexOf("\\") - 1));
                serie.Position = project.series.Count() + 1;
                serie.Created = DateTime.Now;
                // The empty block keeps a source already saved in the file; only a missing one is
                // guessed from the range.
                if (serie.Source != null && serie.Source.Length > 0)
                { }
                else if (serie.Sw == 1100.0 && serie.Ew == 2498.0) serie.Source = "Phoenix 5000";
                else if (serie.Sw == 600.0 && serie.Ew == 2498.0) serie.Source = "Phoenix 6000";
                else if (serie.Sw == 1100.0 && serie.Ew == 2500.0) serie.Source = "Phoenix 5000";
            }
            else if (FileName.ToLower().EndsWith(".spc"))
            {
                // SPCOpenMenu opens in the folder of the chosen file, and Start1 sets it up for
                // SPC files. Cancelling the dialog returns without importing.
                SPCOpenMenu dlg = new SPCOpenMenu { path = pathname, myPath = { Content = pathname } };
                dlg.Start1();
                if (dlg.ShowDialog() == true)
                {
                    if (dlg.AllSPCfiles.SelectedItems.Count > 0)
                    {
                        serie.Position = series.Count + 1;
                        // The first selected SPCFile defines the axis for the whole serie: point
                        // count, start, end and segment layout.
                        serie.Nw = (dlg.AllSPCfiles.SelectedItems[0] as SPCFile).dp;
                        serie.Sw = (dlg.AllSPCfiles.SelectedItems[0] as SPCFile).sw;
                        serie.Ew = (dlg.AllSPCfiles.SelectedItems[0] as SPCFile).ew;
                        serie.Type = "spectra";
                        serie.Source = "";
                        if ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).numseg > 1) serie.Dc = (dlg.AllSPCfiles.SelectedItems[0] as SPCFile).nw1;
                        // Maps the file's x-axis type code to a unit label; any code not listed
                        // becomes "arbitrary".
                        if ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).xtype == 1) serie.xUnit = "cm-1";
                        else if ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).xtype == 2) serie.xUnit = "µm";
                        else if ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).xtype == 3) serie.xUnit = "nm";
                        else if ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).xtype == 6) serie.xUnit = "Hz";
                        else if ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).xtype == 22) serie.xUnit = "data points";
                        else if ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).xtype == 27) serie.xUnit = "cm";
                        else if ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).xtype == 28) serie.xUnit = "m";
                        else if ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).xtype == 29) serie.xUnit = "mm";
                        else serie.xUnit = "arbitrary";
                        // Maps the y-axis type code to a unit label. There is no final else, so an
                        // unlisted code leaves yUnit unset.
                        if ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).ytype == 0) serie.yUnit = "arbitrary";
                        else if ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).ytype == 2) serie.yUnit = "absorbance";
                        else if ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).ytype == 10) serie.yUnit = "log(1/R)";
                        else if ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).ytype == 12) serie.yUnit = "intensity";
                        else if ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).ytype == 13) serie.yUnit = "intensity";
                        else if ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).ytype == 14) serie.yUnit = "energy";
                        else if ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).ytype == 128) serie.yUnit = "transmittance";
                        else if ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).ytype == 129) serie.yUnit = "reflectance";
                        float wi = ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).ew - (dlg.AllSPCfiles.SelectedItems[0] as SPCFile).sw) / ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).dp - 1);
                        // The Spectra is sized by the number of selected files and the point count
                        // of the first one.
                        spci = new Spectra(dlg.AllSPCfiles.SelectedItems.Count, (dlg.AllSPCfiles.SelectedItems[0] as SPCFile).dp);
                        float[] lab_mean = new float[0];
                        int[] count = new int[0];
                        // The first entry of spcfiles is read here, before the loop, so that sw
                        // and nw are available to build the interpolation grid.
                        spci.readSPC(pathname + "\\" + dlg.spcfiles[0].Name + ".spc");
                        float[] intspect = new float[spci.nw];
                        for (int j = 0; j < spci.nw; j++)
                        {
                            // intspect is the even grid that uneven spectra are resampled onto,
                            // e.g. sw 1100 and wi 2 give 1100, 1102, 1104 and so on.
                            intspect[j] = spci.sw + j * wi;
                        }
                        PredictionNew pr = new PredictionNew();
                        // The progress dialog must be shown and awaited on the UI thread before
                        // the worker starts; Maximum is the total file count, unselected files
                        // included.
                        ProgressDialogController controller = await this.ShowProgressAsync("Please Wait", "Reading SPC files ... ", isCancelable: true);
                        controller.Maximum = dlg.spcfiles.Count;
                        controller.Canceled += ProgressDialogControllerCanceled;
                        // The read loop runs on a thread-pool task and adds to serie.samples from
                        // there. The Serie is not placed in the project until the closing dialog,
                        // so no other code sees it during the loop.
                        await Task.Run(() =>
                        {
                            for (int d = 0; d < dlg.spcfiles.Count; d++)
                            {
                                if (dlg.spcfiles[d].selected)
                                {
                                    // A failed read shows a message box and leaves only this
                                    // lambda. The method goes on to close the progress dialog and
                                    // offer the samples read so far.
                                    if (spci.readSPC(pathname + "\\" + dlg.spcfiles[d].Name + ".spc") < 0)
                                    {
                                        MessageBox.Show("Error reading " + dlg.spcfiles[d].Name + " from folder " + pathname, "Warning");
                                        return;
                                    }
                                    wnw = spci.nw;
                                    for (int i = 0; i < spci.ns; i++)
                                    {
                                        Sample sample = new Sample();
                                        sample.Sn = spci.sn;
                                        // Position continues across files, so a file holding three
                                        // spectra after ten earlier samples yields positions 11,
                                        // 12 and 13.
                                        sample.Position = serie.samples.Count + 1;
                                        sample.Name = dlg.spcfiles[d].Name;
                                        sample.Id = "";
                                        sample.Code = "";
                                        sample.Selected = true;
                                        sample.Deleted = false;
                                        // Every spectrum in one SPC file takes the file's first
                                        // date entry.
                                        sample.Datetime = FromUnixTime(spci.ll_dates[0]);
                                        sample.Lab = new float[0];
                                        // Uneven x data is resampled only when the user enabled
                                        // interpolation. The row is copied into spci.spect as a
                                        // scratch buffer, and SpLine evaluates it at the intspect
                                        // points.
                                        if (spci.type_uneven && dlg.interpolate)
                                        {
                                            for (int j = 0; j < spci.nw; j++)
                                            {
                                                spci.spect[j] = spci.l_spect[i, j];
                                            }
                                            sample.Spect = pr.SpLine(spci.xdata, spci.spect, intspect);
                                        }
                                        else
                                        {
                                            for (int j = 0; j < spci.nw; j++)
                                            {
                                                sample.Spect[j] = spci.l_spect[i, j];
                                            }
                                        }
                                        serie.samples.Add(sample);
                                    }
                                    // The message and bar update once every ten files and only
                                    // when that file is selected. For example, d = 9 shows
                                    // "Reading 10/N" and sets progress to 9.
                                    if ((d + 1) % 10 == 0)
                                        controller.SetMessage("Reading " + (d + 1) + "/" + dlg.spcfiles.Count);
                                    if ((d + 1) % 10 == 0)
                                        controller.SetProgress(d);
                                }
                                // stopped is checked after every file, selected or not, so
                                // cancelling ends the loop at the next file.
                                if (stopped) return;
                            }
                        });
                        // stopped is cleared before the next import, and the Canceled handler is
                        // detached after closing so repeated imports do not stack handlers.
                        stopped = false;
                        await controller.CloseAsync();
                        controller.Canceled -= ProgressDialogControllerCanceled;
                        // The source is chosen from the last file read, because spci holds
                        // whatever the loop read most recently.
                        if (spci.instr.Length > 0) serie.Source = spci.instr;
                        else if (spci.sw == 1200.0 && spci.ew == 2400.0 && wi == 1.0) serie.Source = "SS2400";
                        else if (spci.sw == 680.0 && spci.ew == 2500.0 && wi == 1.0) serie.Source = "SS2500";
                        else if (spci.sw == 1100.0 && spci.ew == 2600.0 && wi == 1.0) serie.Source = "SS2600";
                        else if (spci.sw == 1100.0 && spci.ew == 2498.0 && wi == 2.0) serie.Source = "MPA";
                        serie.Position = project.series.Count() + 1;
                        // The serie's Mn is set from the serial number of the last file read.
                        serie.Mn = spci.sn;
                        serie.Created = DateTime.Now;
                    }
                    else
                    {
                        // Confirming the chooser with nothing selected ends the import without
                        // touching the project.
                        OnInformation("No spectra selected");
                        return;
                    }
                }
                else return;
            }
            else if (FileName.ToLower().EndsWith(".cfl"))
            {
                // wait and WaitGrid signal a busy state while the CFL file is read off the UI
                // thread; both are reset in the completion handler.
                wait = true;
                WaitGrid.Visibility = Visibility.Visible;
                giftext.Text = "Reading spectra from CFL file ...";
                System.ComponentModel.BackgroundWorker bw = new System.ComponentModel.BackgroundWorker();
                bw.WorkerReportsProgress = true;
                bw.DoWork += (o, args) =>
                {
                    // DoWork runs on a worker thread and replaces the captured serie with the
                    // reader's result, which is null on a format error.
                    serie = spci.readCFL(FileName);
                };
                // In a WPF app RunWorkerCompleted is raised back on the UI thread, so this handler
                // can build and show the dialog.
                bw.RunWorkerCompleted += (o, args) =>
                {
                    WaitGrid.Visibility = Visibility.Hidden;
                    wait = false;
                    if (serie == null)
                    {
                        OnInformation("Wrong format of GRAMS CFL file.");
                        return;
                    }
                    else
                    {

                        // This repeats the closing Question dialog because the method has already
                        // returned by the time the worker finishes.
                        Question p = new Question();
                        p.Title = "Enter information";
                        p.SkipLbL.Content = "Name for sample set:";
                        p.mySkip.Visibility = Visibility.Hidden;
                        p.myName.Visibility = Visibility.Visible;
                        p.myName.Text = serie.Name;
                        p.myName.Focus();
                        p.myName.SelectAll();
                        p.StartLbL.Content = "Description:";
                        p.myStart.Visibility = Visibility.Hidden;
                        p.myID.Visibility = Visibility.Visible;
                        p.GroupLbL.Content = "Group:";
                        p.myGroup.Visibility = Visibility.Hidden;
                        p.GroupLbL.Visibility = Visibility.Visible;
                        p.CCLbL.Visibility = Visibility.Visible;
                        p.CCLbL.Content = "Instrument source";
                        p.myCCs.Visibility = Visibility.Visible;
                        p.myCCs.ItemsSource = Instrument;
                        if (serie.Source != "") p.myCCs.SelectedValue = serie.Source;
                        // The group choices are an empty entry, spci.sn and every existing group
                        // name, trimmed. The HashSet drops duplicates, so a group equal to sn
                        // appears once.
                        HashSet<string> hs = new HashSet<string>();
                        hs.Add("");
                        hs.Add(spci.sn);
                        // OrderBy is deferred, so groups added to hs after this line are still
                        // included and sorted when the combo enumerates hss.
                        IOrderedEnumerable<string> hss = hs.OrderBy(f => f);
                        for (int i = 0; i < series.Count; i++)
                        {
                            if (series.ElementAt(i).Group != null) hs.Add(series.ElementAt(i).Group.Trim());
                        }
                        p.myGroups.Visibility = Visibility.Visible;
                        p.myGroups.ItemsSource = hss;
                        p.myGroups.SelectedIndex = 0;
                        // SelectedIndex 0 picks the empty entry first. Setting SelectedValue to sn
                        // then moves the selection to it, since sn was added to the set.
                        p.myGroups.SelectedValue = spci.sn;
                        p.r03.Height = new GridLength(30);
                        p.r05.Height = new GridLength(0);
                        p.c0.Width = new GridLength(150);
                        p.Height = 380;
                        p.Width = 410;
                        p.ListLbL.Visibility = Visibility.Visible;
                        p.ListLbL.Content = "Sample sets in project:";
                        p.ListLbL.Margin = new Thickness(0, 10, 5, 5);
                        p.myListSC.Visibility = Visibility.Visible;
                        p.myListSC.Margin = new Thickness(0, 10, 5, 5);
                        p.checkname = true;
                        p.myList.Children.Clear();
                        for (int i = 0; i < project.series.Count; i++)
                        {
                            p.myList.Children.Add(new TextBox { Text = project.series.ElementAt(i).Name, BorderThickness = new Thickness(0) });
                        }
                        p.myName.Focus();
                        p.myClose.IsDefault = true;
                        if (p.ShowDialog() == true)
                        {
                            serie.Name = p.name;
                            serie.Description = p.id;
                            serie.Group = p.myGroups.Text;
                            serie.Source = p.myCCs.Text;
                            // The serie joins the project only when the user confirms. Cancelling
                            // drops the whole CFL import.
                            project.series.Add(serie);
                            Message msg = new Message("", "", serie.Name, "imported a new serie " + serie.Name, key[0] + "." + key[1], System.Environment.UserName);
                            history.Add(msg);
                            all_o = serie.Ns;
                        }
                    }
                };
                // The worker starts and the method returns at once. The return also keeps
                // execution away from the shared dialog below, which would otherwise run before
                // the read had finished.
                bw.RunWorkerAsync();
                return;
            }
            else if (FileName.ToLower().EndsWith(".csv"))
            {
                // CSV import mirrors the SPC path, but Start3 prepares the chooser for CSV files
                // and readCSV replaces readSPC.
                SPCOpenMenu dlg = new SPCOpenMenu { path = pathname, myPath = { Content = pathname } };
                dlg.Start3();
                if (dlg.ShowDialog() == true)
                {
                    if (dlg.AllSPCfiles.SelectedItems.Count > 0)
                    {
                        serie.Position = series.Count + 1;
                        // The serie is named after the first entry of spcfiles. This branch sets
                        // no project-based Position, so the value from series.Count + 1 above
                        // stays.
                        serie.Name = dlg.spcfiles[0].Name;
                        serie.Nw = (dlg.AllSPCfiles.SelectedItems[0] as SPCFile).dp;
                        serie.Sw = (dlg.AllSPCfiles.SelectedItems[0] as SPCFile).sw;
                        serie.Ew = (dlg.AllSPCfiles.SelectedItems[0] as SPCFile).ew;
                        serie.Type = "spectra";
                        serie.Source = "";
                        if ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).numseg > 1) serie.Dc = (dlg.AllSPCfiles.SelectedItems[0] as SPCFile).nw1;
                        if ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).xtype == 1) serie.xUnit = "cm-1";
                        else if ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).xtype == 2) serie.xUnit = "µm";
                        else if ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).xtype == 3) serie.xUnit = "nm";
                        else if ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).xtype == 6) serie.xUnit = "Hz";
                        else if ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).xtype == 22) serie.xUnit = "data points";
                        else if ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).xtype == 27) serie.xUnit = "cm";
                        else if ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).xtype == 28) serie.xUnit = "m";
                        else if ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).xtype == 29) serie.xUnit = "mm";
                        else serie.xUnit = "arbitrary";
                        if ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).ytype == 0) serie.yUnit = "arbitrary";
                        else if ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).ytype == 2) serie.yUnit = "absorbance";
                        else if ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).ytype == 10) serie.yUnit = "log(1/R)";
                        else if ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).ytype == 12) serie.yUnit = "intensity";
                        else if ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).ytype == 13) serie.yUnit = "intensity";
                        else if ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).ytype == 14) serie.yUnit = "energy";
                        else if ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).ytype == 128) serie.yUnit = "transmittance";
                        else if ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).ytype == 129) serie.yUnit = "reflectance";
                        float wi = ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).ew - (dlg.AllSPCfiles.SelectedItems[0] as SPCFile).sw) / ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).dp - 1);
                        spci = new Spectra(dlg.AllSPCfiles.SelectedItems.Count, (dlg.AllSPCfiles.SelectedItems[0] as SPCFile).dp);
                        float[] lab_mean = new float[0];
                        int[] count = new int[0];
                        // The first file is read up front so that sw, nw and wi can define the
                        // interpolation grid.
                        spci.readCSV(pathname + "\\" + dlg.spcfiles[0].Name + ".csv");
                        float[] intspect = new float[spci.nw];
                        for (int j = 0; j < spci.nw; j++)
                        {
                            intspect[j] = spci.sw + j * wi;
                        }
                        PredictionNew pr = new PredictionNew();
                        // The dialog text still says SPC files; only the reader differs.
                        ProgressDialogController controller = await this.ShowProgressAsync("Please Wait", "Reading SPC files ... ", isCancelable: true);
                        controller.Maximum = dlg.spcfiles.Count;
                        controller.Canceled += ProgressDialogControllerCanceled;
                        await Task.Run(() =>
                        {
                            for (int d = 0; d < dlg.spcfiles.Count; d++)
                            {
                                if (dlg.spcfiles[d].selected)
                                {
                                    if (spci.readCSV(pathname + "\\" + dlg.spcfiles[d].Name + ".csv") < 0)
                                    {
                                        MessageBox.Show("Error reading " + dlg.spcfiles[d].Name + " from folder " + pathname, "Warning");
                                        return;
                                    }
                                    wnw = spci.nw;
                                    for (int i = 0; i < spci.ns; i++)
                                    {
                                        Sample sample = new Sample();
                                        sample.Sn = spci.sn;
                                        sample.Position = serie.samples.Count + 1;
                                        // Unlike the SPC path, each spectrum keeps the sample name
                                        // stored inside the CSV rather than the file name.
                                        sample.Name = spci.l_samplename[i];
                                        sample.Id = "";
                                        sample.Code = "";
                                        sample.Selected = true;
                                        sample.Deleted = false;
                                        // Row 0 of l_dates is read as day, month, year, hour,
                                        // minute, second, in index order 0 to 5. An out-of-range
                                        // component makes the DateTime constructor throw inside
                                        // the worker task.
                                        sample.Datetime = new DateTime(spci.l_dates[0, 2], spci.l_dates[0, 1], spci.l_dates[0, 0], spci.l_dates[0, 3], spci.l_dates[0, 4], spci.l_dates[0, 5]);
                                        sample.Lab = new float[0];
                                        if (spci.type_uneven && dlg.interpolate)
                                        {
                                            for (int j = 0; j < spci.nw; j++)
                                            {
                                                spci.spect[j] = spci.l_spect[i, j];
                                            }
                                            sample.Spect = pr.SpLine(spci.xdata, spci.spect, intspect);
                                        }
                                        else
                                        {
                                            for (int j = 0; j < spci.nw; j++)
                                            {
                                                sample.Spect[j] = spci.l_spect[i, j];
                                            }
                                        }
                                        serie.samples.Add(sample);
                                    }
                                    if ((d + 1) % 10 == 0)
                                        controller.SetMessage("Reading " + (d + 1) + "/" + dlg.spcfiles.Count);
                                    if ((d + 1) % 10 == 0)
                                        controller.SetProgress(d);
                                }
                                if (stopped) return;
                            }
                        });
                        stopped = false;
                        await controller.CloseAsync();
                        controller.Canceled -= ProgressDialogControllerCanceled;
                        // A stored instrument name wins; otherwise the single range rule (1000 to
                        // 2250 at spacing 0.5) can set a label, and any other case keeps the empty
                        // source.
                        if (spci.instr.Length > 0) serie.Source = spci.instr;
                        else if (spci.sw == 1000.0 && spci.ew == 2250.0 && wi == 0.5) serie.Source = "OmnisNIR";
                        serie.Mn = spci.sn;
                        serie.Created = DateTime.Now;
                    }
                    else
                    {
                        OnInformation("No spectra selected");
                        return;
                    }
                }
                else return;
            }
            else if (FileName.ToLower().EndsWith(".0") || FileName.ToLower().EndsWith(".00") || FileName.ToLower().EndsWith(".000") ||
                     FileName.ToLower().EndsWith(".1") || FileName.ToLower().EndsWith(".01") || FileName.ToLower().EndsWith(".001") ||
                     FileName.ToLower().EndsWith(".2") || FileName.ToLower().EndsWith(".02") || FileName.ToLower().EndsWith(".002") ||
                     FileName.ToLower().EndsWith(".3") || FileName.ToLower().EndsWith(".03") || FileName.ToLower().EndsWith(".003") ||
                     FileName.ToLower().EndsWith(".4") || FileName.ToLower().EndsWith(".04") || FileName.ToLower().EndsWith(".004"))
            {
                // Files with numbered extensions (.0 to .004) open a chooser prepared by Start2.
                // The source label and the cm-1 and absorbance units are then fixed for the serie.
                SPCOpenMenu dlg = new SPCOpenMenu { path = pathname, myPath = { Content = pathname } };
                dlg.Start2();
                if (dlg.ShowDialog() == true)
                {
                    if (dlg.AllSPCfiles.SelectedItems.Count > 0)
                    {
                        serie.Position = series.Count + 1;
                        serie.Nw = (dlg.AllSPCfiles.SelectedItems[0] as SPCFile).dp;
                        serie.Sw = (dlg.AllSPCfiles.SelectedItems[0] as SPCFile).sw;
                        serie.Ew = (dlg.AllSPCfiles.SelectedItems[0] as SPCFile).ew;
                        serie.Type = "spectra";
                        serie.Source = "MPA";
                        serie.xUnit = "cm-1";
                        serie.yUnit = "absorbance";
                        // wi is computed here but not used for resampling; this format has no
                        // interpolation step.
                        float wi = ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).ew - (dlg.AllSPCfiles.SelectedItems[0] as SPCFile).sw) / ((dlg.AllSPCfiles.SelectedItems[0] as SPCFile).dp - 1);
                        spci = new Spectra(dlg.AllSPCfiles.SelectedItems.Count, (dlg.AllSPCfiles.SelectedItems[0] as SPCFile).dp);
                        float[] lab_mean = new float[0];
                        int[] count = new int[0];
                        // mixed becomes true if any selected file has a y unit different from the
                        // first entry of spcfiles. When that happens, the serie's yUnit is
                        // reported as "arbitrary" at the end.
                        bool mixed = false;
                        ProgressDialogController controller = await this.ShowProgressAsync("Please Wait", "Reading OPUS files ... ", isCancelable: true);
                        controller.Maximum = dlg.spcfiles.Count;
                        controller.Canceled += ProgressDialogControllerCanceled;
                        await Task.Run(() =>
                        {
                            for (int d = 0; d < dlg.spcfiles.Count; d++)
                            {
                                if (dlg.spcfiles[d].selected)
                                {
                                    // Each file is read inside try/catch. An exception is written
                                    // to the error log and the loop goes on with the next file, so
                                    // one bad file does not end the import.
                                    try
                                    {
                                        // readOPUShead reads the whole file despite its name,
                                        // since l_spect is copied straight after. A negative
                                        // result skips the file without any message.
                                        if (spci.readOPUShead(pathname + "\\" + dlg.spcfiles[d].Name) > -1)
                                        {
                                            wnw = spci.nw;
                                            for (int i = 0; i < spci.ns; i++)
                                            {
                                                Sample sample = new Sample();
                                                sample.Sn = spci.sn;
                                                sample.Position = serie.samples.Count + 1;
                                                sample.Name = dlg.spcfiles[d].Name;
                                                sample.Id = "";
                                                sample.Code = "";
                                                sample.Selected = true;
                                                sample.Deleted = false;
                                                // The dates array holds day, month, year, hour,
                                                // minute, second at indices 0 to 5, the same order
                                                // as the CSV rows.
                                                sample.Datetime = new DateTime(spci.dates[2], spci.dates[1], spci.dates[0], spci.dates[3], spci.dates[4], spci.dates[5]);
                                                sample.Lab = new float[0];
                                                if (dlg.spcfiles[d].yunit != dlg.spcfiles[0].yunit) mixed = true;
                                                for (int j = 0; j < spci.nw; j++)
                                                {
                                                    sample.Spect[j] = spci.l_spect[i, j];
                                                }
                                                serie.samples.Add(sample);
                                            }
                                        }
                                    }
                                    catch (Exception error)
                                    {
                                        string text = error.Message + "\n\n" + error.StackTrace.ToString();
                                        WriteErrorLog(text);
                                    }
                                    if ((d + 1) % 10 == 0)
                                        controller.SetMessage("Reading " + (d + 1) + "/" + dlg.spcfiles.Count);
                                    if ((d + 1) % 10 == 0)
                                        controller.SetProgress(d);
                                }
                                if (stopped) return;
                            }
                        });
                        // Cleanup matches the other multi-file branches: clear stopped, close the
                        // dialog, then detach the handler.
                        stopped = false;
                        await controller.CloseAsync();
                        controller.Canceled -= ProgressDialogControllerCanceled;
                        serie.Position = project.series.Count() + 1;
                        serie.Mn = spci.sn;
                        serie.Created = DateTime.Now;
                        // This runs after all files are read, so the unit check above covers every
                        // selected file.
                        if (mixed) serie.yUnit = "arbitrary";
                    }
                    else
                    {
                        OnInformation("No spectra selected");
                        return;
                    }
                }
                else return;
            }
            else if (FileName.ToLower().EndsWith(".da"))
            {
                // The DA path uses the same two-pass read as the first branch. Its source rules
                // run on the header values, before spci is replaced.
                int ans = spci.readDAhead(FileName);
                if (ans < 0) { OnWarning("Error reading spectra from: " + FileName); return; }
                wnc = spci.nc;
                wnw = spci.nw;
                serie.Position = series.Count + 1;
                serie.Nw = spci.nw;
                serie.Sw = spci.sw;
                serie.Ew = spci.ew;
                if (spci.numseg > 1) serie.Dc = spci.nw1;
                serie.xUnit = "nm";
                serie.yUnit = "absorbance";
                float wi = (spci.ew - spci.sw) / (spci.nw - 1);
                if (spci.sw == 1100.0 && spci.ew == 2498.0 && wi == 2.0) { serie.Source = "NIRSystems 5000"; }
                else if (spci.sw == 400.0 && spci.ew == 2498.0 && wi == 2.0) { serie.Source = "NIRSystems 6500"; }
                else if (spci.sw == 850.0 && spci.ew == 2498.0 && wi == 2.0) serie.Source = "DS2500";
                else if (spci.sw == 850.0 && spci.ew == 2498.0 && wi == 0.5) serie.Source = "DS2500";
                else if (spci.sw == 400.0 && spci.ew == 2498.0 && wi == 0.5) serie.Source = "DS3";
                else if (spci.sw == 400.0 && spci.ew == 2500.0 && wi == 0.5) serie.Source = "DS3";
                // The header instance is discarded for one sized from its sample and point counts.
                spci = new Spectra(spci.ns, spci.nw);
                ans = spci.readDA(FileName);
                if (ans < 0)
                {
                    // The error dialog is started without awaiting it, and the import stops there.
                    this.ShowMessageAsync("Error", "error reading Vision DA file");
                    return;
                }
                float[] lab_mean = new float[spci.nc];
                int[] count = new int[spci.nc];
                for (int j = 0; j < spci.nc; j++)
                {
                    Constituent cv = new Constituent(j, spci.const_name[j], "%", true, false);
                    serie.constituents.Add(cv);
                }
                for (int i = 0; i < spci.ns; i++)
                {
                    Sample sample = new Sample();
                    sample.Sn = spci.sn;
                    sample.Position = i + 1;
                    sample.Name = spci.l_samplename[i].Trim();
                    sample.Id = spci.l_sampleid[i].Trim();
                    sample.Code = spci.l_pcode[i].ToString() ?? ""; ;
                    if (spci.l_delete[i] == 0)
                    {
                        sample.Selected = true;
                        sample.Deleted = false;
                    }
                    else
                    {
                        sample.Selected = false;
                        sample.Deleted = true;
                    }
                    // As in the first branch, dates are stored as Unix time and converted per
                    // sample.
                    sample.Datetime = FromUnixTime(spci.ll_dates[i]);
                    for (int j = 0; j < spci.nc; j++)
                    {
                        sample.Lab[j] = spci.l_lab[i, j];
                    }
                    for (int j = 0; j < spci.nw; j++)
                    {
                        sample.Spect[j] = spci.l_spect[i, j];
                    }
                    serie.samples.Add(sample);
                }
                serie.Type = "spectra";
                // This assignment clears whatever label the range rules set above, so the closing
                // dialog starts with no source selected.
                serie.Source = "";
                serie.Position = project.series.Count() + 1;
                serie.Description = spci.fileid;
                serie.Mn = spci.mn;
                // Removes the ".da" and ".DA" spellings wherever they occur in the file name.
                serie.Name = FileName.Substring(FileName.LastIndexOf("\\") + 1).Replace(".da", "").Replace(".DA", "");
                serie.Created = DateTime.Now;
            }
            else if (FileName.ToLower().EndsWith("dx"))
            {
                int ans = spci.readJChead(FileName);
                if (ans < 0) { OnWarning("Error reading spectra from: " + FileName); return; }
                wnc = spci.nc;
                wnw = spci.nw;
                // The spacing comes straight from the header rather than from (ew - sw) / (nw -
                // 1). The units also come from the file instead of being fixed to nm and
                // absorbance.
                float wi = spci.wi;
                serie.Position = series.Count + 1;
                serie.Nw = spci.nw;
                serie.Sw = spci.sw;
                serie.Ew = spci.ew;
                serie.xUnit = spci.xUnit;
                serie.yUnit = spci.yUnit;
                if (spci.sw == 1100.0 && spci.ew == 2498.0 && wi == 2.0) { serie.Source = "NIRSystems 5000"; }
                else if (spci.sw == 400.0 && spci.ew == 2498.0 && wi == 2.0) { serie.Source = "NIRSystems 6500"; }
                else if (spci.sw == 850.0 && spci.ew == 2498.0 && wi == 2.0) serie.Source = "DS2500";
                else if (spci.sw == 850.0 && spci.ew == 2498.0 && wi == 0.5) serie.Source = "DS2500";
                else if (spci.sw == 400.0 && spci.ew == 2498.0 && wi == 0.5) serie.Source = "DS3";
                else if (spci.sw == 400.0 && spci.ew == 2500.0 && wi == 0.5) serie.Source = "DS3";
                else serie.Source = "other";
                spci = new Spectra(spci.ns, spci.nw);
                ans = spci.readJC(FileName);
                if (ans < 0)
                {
                    // readJC signals unsupported variants with specific codes: -10 for compressed
                    // data and -9 for a single spectrum. Any other negative value gets a generic
                    // message.
                    if (ans == -10)
                        this.ShowMessageAsync("Error", "compressed JCAMP-DX file format not supported yet");
                    else if (ans == -9)
                        this.ShowMessageAsync("Error", "single spectrum JCAMP-DX file format not supported yet");
                    else
                        this.ShowMessageAsync("Error", "error reading JCAMP-DX file");
                    return;
                }
                float[] lab_mean = new float[spci.nc];
                int[] count = new int[spci.nc];
                for (int j = 0; j < spci.nc; j++)
                {
                    Constituent cv = new Constituent(j, spci.const_name[j], "%", true, false);
                    serie.constituents.Add(cv);
                }
                for (int i = 0; i < spci.ns; i++)
                {
                    Sample sample = new Sample();
                    sample.Sn = spci.sn;
                    sample.Position = i + 1;
                    sample.Name = spci.l_samplename[i].Trim();
                    sample.Id = spci.l_sampleid[i].Trim();
                    sample.Code = spci.l_pcode[i].ToString() ?? ""; ;
                    if (spci.l_delete[i] == 0)
                    {
                        sample.Selected = true;
                        sample.Deleted = false;
                    }
                    else
                    {
                        sample.Selected = false;
                        sample.Deleted = true;
                    }
                    sample.Datetime = spci.l_datetimes[i];
                    for (int j = 0; j < spci.nc; j++)
                    {
                        sample.Lab[j] = spci.l_lab[i, j];
                    }
                    for (int j = 0; j < spci.nw; j++)
                    {
                        sample.Spect[j] = spci.l_spect[i, j];
                    }
                    serie.samples.Add(sample);
                }
                serie.Type = "spectra";
                // As in the DA branch, the label chosen from the header is replaced by an empty
                // source before the dialog.
                serie.Source = "";
                serie.Position = project.series.Count() + 1;
                serie.Description = spci.fileid;
                serie.Mn = spci.mn;
                serie.Name = FileName.Substring(FileName.LastIndexOf("\\") + 1).Replace(".dx", "").Replace(".DX", "");
                serie.Created = DateTime.Now;
            }
            else if (FileName.ToLower().EndsWith("json"))
            {
                // readJSON returns a complete Serie or null. No axis, position or date fields are
                // set here, so they come from the file as parsed.
                serie = spci.readJSON(FileName);
                if (serie == null)
                {
                    OnInformation("Wrong structure in JSON file.");
                    return;
                }
            }
            else
            {
                // Any other extension is rejected before a dialog opens.
                OnInformation("Wrong file type");
                return;
            }
            // Every branch that reaches here has a filled serie, and this dialog lets the user
            // confirm or edit its name, description, group and source. The defaults come from the
            // serie and from spci.
            Question q = new Question();
            q.Title = "Enter information";
            q.SkipLbL.Content = "Name for sample set:";
            q.mySkip.Visibility = Visibility.Hidden;
            q.myName.Visibility = Visibility.Visible;
            q.myName.Text = serie.Name;
            q.myName.Focus();
            q.myName.SelectAll();
            q.StartLbL.Content = "Description:";
            q.myStart.Visibility = Visibility.Hidden;
            q.myID.Visibility = Visibility.Visible;
            q.GroupLbL.Content = "Group:";
            q.myGroup.Visibility = Visibility.Hidden;
            q.GroupLbL.Visibility = Visibility.Visible;
            q.CCLbL.Visibility = Visibility.Visible;
            q.CCLbL.Content = "Instrument source";
            q.myCCs.Visibility = Visibility.Visible;
            q.myCCs.ItemsSource = Instrument;
            // An empty source leaves the instrument combo without a selection; otherwise the label
            // found above is preselected.
            if (serie.Source != "") q.myCCs.SelectedValue = serie.Source;
            // The group list is built exactly as in the CFL handler: an empty entry, the serial
            // number and the existing group names, with duplicates dropped.
            HashSet<string> hs = new HashSet<string>();
            hs.Add("");
            hs.Add(spci.sn);
            // hss is a deferred ordering over hs, so the groups added in the loop below are part
            // of the sorted list the combo shows.
            IOrderedEnumerable<string> hss = hs.OrderBy(f => f);
            for (int i = 0; i < series.Count; i++)
            {
                if (series.ElementAt(i).Group != null) hs.Add(series.ElementAt(i).Group.Trim());
            }
            q.myGroups.Visibility = Visibility.Visible;
            q.myGroups.ItemsSource = hss;
            q.myGroups.SelectedIndex = 0;
            // This overrides SelectedIndex 0 with spci.sn, which is always in the set, making the
            // serial number the default group.
            q.myGroups.SelectedValue = spci.sn;
            q.r03.Height = new GridLength(30);
            q.r05.Height = new GridLength(0);
            q.c0.Width = new GridLength(150);
            q.Height = 380;
            q.Width = 410;
            q.ListLbL.Visibility = Visibility.Visible;
            q.ListLbL.Content = "Sample sets in project:";
            q.ListLbL.Margin = new Thickness(0, 10, 5, 5);
            q.myListSC.Visibility = Visibility.Visible;
            q.myListSC.Margin = new Thickness(0, 10, 5, 5);
            q.checkname = true;
            // The list beneath the fields shows the names of sample sets already in the project,
            // one borderless TextBox per set.
            q.myList.Children.Clear();
            for (int i = 0; i < project.series.Count; i++)
            {
                q.myList.Children.Add(new TextBox { Text = project.series.ElementAt(i).Name, BorderThickness = new Thickness(0) });
            }
            q.myName.Focus();
            q.myClose.IsDefault = true;
            // Only an OK result commits anything. On cancel the serie, with all samples read, is
            // discarded and the project stays unchanged.
            if (q.ShowDialog() == true)
            {
                serie.Name = q.name;
                serie.Description = q.id;
                serie.Group = q.myGroups.Text;
                // Group and source take the combos' text, so a value the user typed rather than
                // picked is kept as typed.
                serie.Source = q.myCCs.Text;
                project.series.Add(serie);
                // The history entry records the new serie's name, a version string built from the
                // first two key elements, and the current Windows user name.
                Message msg = new Message("", "", serie.Name, "imported a new serie " + serie.Name, key[0] + "." + key[1], System.Environment.UserName);
                history.Add(msg);
                // all_o is set to the imported serie's sample count.
                all_o = serie.Ns;
            }
        }
    }
}

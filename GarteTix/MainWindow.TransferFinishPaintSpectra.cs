/*
 * Applies a chosen transfer model to every spectrum of the source sample set, then offers the
 * result in a dialog so it can be named and added to the first project. Newly built transfer
 * models are added to the project and written out as .std files holding bias, slope and index
 * rows. The paint methods fill the shared tspect buffer (and firstx/lastx for PLS plots) from a
 * PLS model or from the active spectra, then call a PaintOnCanvas overload. The shorter overloads
 * read tspect themselves, so each painter must fill it before calling them. The close, back and
 * finish handlers return the window to the project or sample view.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Collections.Concurrent;
using System.Windows.Controls;
using ClosedXML.Excel;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.Linq;
using Renci.SshNet;
using Renci.SshNet.Sftp;


namespace GarteTix
{
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow
    {
       
        /// <summary>
        /// The model is fetched from selectedtmodels by TATModellist.SelectedIndex, so that
        /// collection must hold the models in the same order as the list's items. The new set
        /// copies the source's wavelength axis, group and units, takes the model's Mn, and gets one
        /// transformed sample for each source sample.
        /// </summary>
        public void OnTransferFinish(object sender, EventArgs e)
        {
            string selectedTransferModelName = TATModellist.SelectedItem as string;
            // With nothing selected the handler warns, goes back to the project view and builds no
            // set.
            if(selectedTransferModelName == null)
            {
                OnWarning("No transfer model is choosen. Therefore no output sample set is created.");
                OnProjectOpen(sender, null);
                return;
            }

            TModel tmodel = null;
            
            tmodel = selectedtmodels.ElementAt(TATModellist.SelectedIndex);

            // wnw and wnc are window fields; they are set here to the source's wavelength count
            // and constituent count.
            wnw = source.Nw;
            wnc = source.constituents.Count;

            // Name, Group and Description set here are placeholders; if the user saves, they are
            // replaced by the dialog's values.
            Serie targetSerie = new Serie();
            targetSerie.Group = source.Group;
            targetSerie.Mn = tmodel.Mn;
            targetSerie.Nw = source.Nw;
            targetSerie.Sw = source.Sw;
            targetSerie.Ew = source.Ew;
            targetSerie.Dc = source.Dc;
            targetSerie.xUnit = source.xUnit;
            targetSerie.yUnit = source.yUnit;
            targetSerie.Created = DateTime.Now;
            targetSerie.Description = "STD from " + source.Name;

            for (int c = 0; c < source.constituents.Count; c++)
            {
                // Constituents are rebuilt with index c, so the copies are numbered 0..Count-1
                // whatever the source indices were, while name, unit, active and categorical flags
                // are kept.
                Constituent cons = new Constituent(c, System.Linq.Enumerable.ElementAt(source.constituents, c).Name,
                    System.Linq.Enumerable.ElementAt(source.constituents, c).Unit, System.Linq.Enumerable.ElementAt(source.constituents, c).Active,
                    System.Linq.Enumerable.ElementAt(source.constituents, c).Categorical);
                targetSerie.constituents.Add(cons);
            }

            // PDS is a 2-D matrix with Nw rows and 2*halfWindow+1 columns, so Length / Nw gives
            // the column count. Example: Nw=100 and a 100x5 matrix give Length 500, 500/100 = 5,
            // (5-1)/2 = 2, so each output point mixes inputs w-2..w+2. halfWindow stays 0 unless
            // PDS exists and Type contains "PDS".
            int halfWindow = 0;
            if (tmodel.PDS != null)
                if(tmodel.Type.Contains("PDS")) halfWindow = (tmodel.PDS.Length / source.Nw - 1) / 2;

            for (int s = 0; s < source.Ns; s++)
            {
                
                Sample sample = new Sample();
                // Positions are 1-based, and every transferred sample starts out selected.
                sample.Position = s + 1;
                sample.Selected = true;
                sample.Name = System.Linq.Enumerable.ElementAt(source.samples, s).Name;
                sample.Id = System.Linq.Enumerable.ElementAt(source.samples, s).Id;
                sample.Datetime = System.Linq.Enumerable.ElementAt(source.samples, s).Datetime;
                sample.Sn = source.samples[s].Sn;
                sample.Code = source.samples[s].Code;
                sample.Deleted = source.samples[s].Deleted;

                // Reference (lab) values are copied unchanged for source.Nc constituents; only the
                // spectra are transformed.
                for (int c = 0; c < source.Nc; c++)
                {
                    sample.Lab[c] = System.Linq.Enumerable.ElementAt(source.samples, s).Lab[c];
                }

                // The branch is picked per point. PDS is used when Type contains "PDS" and the
                // matrix has at least Nw entries. Otherwise ISI resampling is used when Type
                // contains "ISI" and UID is null. All other cases apply the quadratic Sq*x*x +
                // Slope*x + Bias, so Sq=0, Slope=1, Bias=0 leaves the value unchanged.
                for (int w = 0; w < source.Nw; w++)
                {
                    // A "PDS" model whose matrix is smaller than Nw does not stop here; it falls
                    // through to the ISI test and then to the quadratic.
                    if (tmodel.Type.Contains("PDS") && tmodel.PDS.Length >= source.Nw)
                    {
                        // The output starts at the bias, and each neighbour's value times its PDS
                        // weight is then added.
                        sample.Spect[w] = (float)tmodel.Bias[w];
                        // pdsi runs from -halfWindow to +halfWindow inclusive; pdsi + halfWindow maps it onto PDS
                        // column 0..2*halfWindow.
                        for (int pdsi = -halfWindow; pdsi < halfWindow + 1; pdsi++)
                        {
                            // Neighbours beyond either end are skipped, so edge points use fewer
                            // terms. Example: at w=0 with halfWindow 2, offsets -2 and -1 are
                            // dropped and only columns 2..4 are used.
                            if ((pdsi + w) >= 0 && (pdsi + w) < source.Nw)
                                sample.Spect[w] += (float)(tmodel.PDS[w, pdsi + halfWindow] * System.Linq.Enumerable.ElementAt(source.samples, s).Spect[w + pdsi]);
                        }
                    }
                    else if (tmodel.Type.Contains("ISI") && tmodel.UID == null)
                    {
                        // The test reads element 0 only. When Sq[0] is about 0 and Slope[0] about
                        // 1, the model counts as bias-only and every point is just source plus
                        // Bias[w], with no resampling.
                        if (Math.Abs(tmodel.Sq[0]) < 0.00001 && Math.Abs(tmodel.Slope[0] - 1) < 0.001)
                        {
                            sample.Spect[w] = source.samples[s].Spect[w] + (float)tmodel.Bias[w];
                            continue;
                        }
                        
                        // For ISI, Sq[w] holds the fractional input position to read for output
                        // point w, so Sq[w]-w is the shift. Only corrspec[w] of this per-point
                        // array is used.
                        float[] corrspec = new float[source.Nw];
                        float frac;
                        int f;
                        if ((tmodel.Sq[w] - w) < 0)
                        {
                            // For a shift beyond one point to the left, f is the whole part and
                            // frac the fraction. Example: w=10, Sq=7.3 gives shift -2.7, f=2 and
                            // frac 0.7, so the value is 0.7*Spect[7] + 0.3*Spect[8], which is
                            // linear interpolation at 7.3.
                            if ((tmodel.Sq[w] - w) < -1.0)
                            {
                                f = (int)(w - tmodel.Sq[w]);
                                frac = w-(float)tmodel.Sq[w] - f;
                            }
                            else
                            {
                                // For a shift between -1 and 0, f=0 and frac is the distance.
                                // Example: w=10, Sq=9.6 gives 0.4*Spect[9] + 0.6*Spect[10].
                                f = 0;                                
                                frac = w-(float)tmodel.Sq[w];
                            }
                        
                            // When the lower neighbour would fall before the first point, Spect[0]
                            // takes its place.
                            if (w - 1 - f < 0)
                            {
                                corrspec[w] = frac * System.Linq.Enumerable.ElementAt(source.samples, s).Spect[0] + (1 - frac) * System.Linq.Enumerable.ElementAt(source.samples, s).Spect[w];
                            }
                            else
                            {
                                corrspec[w] = frac * System.Linq.Enumerable.ElementAt(source.samples, s).Spect[w - 1 - f] + (1 - frac) * System.Linq.Enumerable.ElementAt(source.samples, s).Spect[w - f];
                            }                           
                        }
                        else if ((tmodel.Sq[w] - w) > 0)
                        {
                            // Right shifts mirror the left ones. Example: w=10, Sq=12.25 gives f=2
                            // and frac 0.25, so the value is 0.25*Spect[13] + 0.75*Spect[12].
                            if ((tmodel.Sq[w] - w) > 1.0)
                            {
                                f = (int)(tmodel.Sq[w] - w);
                                frac = (float)tmodel.Sq[w] - f - w;
                            }
                            else
                            {
                                // For a shift in (0,1], f=0 and frac is the shift itself; a shift
                                // of exactly 1.0 puts all weight on Spect[w+1].
                                f = 0;
                                frac = (float)Math.Abs(tmodel.Sq[w] - w);
                            }
                            // When the upper neighbour would pass the last point, Spect[Nw-1]
                            // takes its place.
                            if (w + 1 + f >= source.Nw)
                            {
                                corrspec[w] = frac * System.Linq.Enumerable.ElementAt(source.samples, s).Spect[source.Nw-1]
                                    + (1 - frac) * System.Linq.Enumerable.ElementAt(source.samples, s).Spect[w + f];
                            }
                            else
                            {
                                corrspec[w] = frac * System.Linq.Enumerable.ElementAt(source.samples, s).Spect[w + 1 + f] 
                                    + (1 - frac) * System.Linq.Enumerable.ElementAt(source.samples, s).Spect[w + f];
                            }
                        }
                        else
                        {
                            // With zero shift the source value is taken as is.
                            corrspec[w]=System.Linq.Enumerable.ElementAt(source.samples, s).Spect[w];
                        }
                        // Slope and bias are applied after resampling, so ISI output is
                        // Slope[w]*resampled + Bias[w].
                        sample.Spect[w] = (float)(tmodel.Slope[w] * corrspec[w]) + (float)tmodel.Bias[w];
                    }
                    else
                        sample.Spect[w] = (float)(tmodel.Sq[w]
                            * System.Linq.Enumerable.ElementAt(source.samples, s).Spect[w] * System.Linq.Enumerable.ElementAt(source.samples, s).Spect[w]
                            + tmodel.Slope[w] * System.Linq.Enumerable.ElementAt(source.samples, s).Spect[w] + tmodel.Bias[w]);
                }

                targetSerie.samples.Add(sample);
            }

            // The shared Question dialog is repurposed here: the Name, ID and Groups controls
            // become name, description and group inputs, prefilled from the transfer tab's text
            // boxes, and the buttons are relabelled Save and Don't save.
            Question q = new Question();
            q.Title = "Add transferred sample set to project?";
            q.SkipLbL.Content = "Name:";
            q.mySkip.Visibility = Visibility.Hidden;
            q.myName.Visibility = Visibility.Visible;
            q.myName.Text = TAtserie.Text; 
            q.myName.Focus();
            q.StartLbL.Content = "Description:";
            q.myStart.Visibility = Visibility.Hidden;
            q.myID.Visibility = Visibility.Visible;
            q.myID.Text = TAtdescription.Text;
            q.GroupLbL.Content = "Group:";
            q.myGroups.Visibility = Visibility.Visible;
            q.myGroup.Visibility = Visibility.Hidden;
            q.GroupLbL.Visibility = Visibility.Visible;
            q.myGroup.Text = TAtgroups.Text;
            // The group choices are an empty entry plus each series' trimmed group name; the
            // HashSet drops duplicates and null groups are skipped.
            HashSet<string> sgroups = new HashSet<string>();
            sgroups.Add("");
            for (int i = 0;i<series.Count;i++) {
                if (series.ElementAt(i).Group != null) sgroups.Add(series.ElementAt(i).Group.Trim());
            }
            q.myGroups.ItemsSource = sgroups;
            q.myGroups.SelectedItem = TAtgroups.Text;
            q.ListLbL.Visibility = Visibility.Visible;
            q.myListSC.Visibility = Visibility.Visible;
            q.ListLbL.Margin = new Thickness(0, 10, 5, 5);
            q.myListSC.Margin = new Thickness(0, 10, 5, 5);
            q.myCancel.Content = "Don't save";
            q.myClose.Content = "Save";
            q.ListLbL.Content = "Sample sets in project:";
            q.checkname = true;
            q.c0.Width = new GridLength(150);
            q.r03.Height = new GridLength(0);
            q.r05.Height = new GridLength(0);
            q.Width = 410;
            
            // Existing set names in the project are listed as borderless text boxes for reference
            // while naming.
            for (int i = 0; i < project.series.Count; i++)
            {
                q.myList.Children.Add(new TextBox { Text = project.series.ElementAt(i).Name, BorderThickness = new Thickness(0) });
            }

            // Only a true result (Save) keeps the set; on any other result the transferred samples
            // are discarded.
            bool? qRes = q.ShowDialog();
            if (qRes == true)
            {
                // Save the sample set first
                targetSerie.Name = q.myName.Text;
                targetSerie.Group = q.myGroups.Text;
                targetSerie.Description = q.myID.Text;
                // The set goes into the first entry of projects, and a history message records its
                // name and the model's name.
                projects.ElementAt(0).series.Add(targetSerie);
                Message message1 = new Message(targetSerie.Name, "", "", "created a new sample set by transfer model: "
                    + TATModellist.Text, key[0] + "." + key[1], Environment.UserName);
                history.Add(message1);
            }
            
            // The project view is reopened whether or not the set was saved.
            OnProjectOpen(sender, null);
        }

        private void OnTransferBack(object sender, RoutedEventArgs e)
        {
            OnProjectOpen(sender, null);
        }


        /// <summary>
        /// Leaves transfer-model building without saving: the modelling panels are hidden, column
        /// c0 goes back to 100 and the sample view is shown again.
        /// </summary>
        private void NewTModeClose(object sender, EventArgs e)
        {
            myTCModelingLeft.Visibility = Visibility.Hidden;
            c0.Width = new GridLength(100);
            myTransferGrid.Visibility = Visibility.Hidden;
            myTC_SamplesLeft.Visibility = Visibility.Visible;
            TabControl_Samples.Visibility = Visibility.Visible;

        }
        /// <summary>
        /// Adds newtmodel to the project, restores the sample view and writes the model as .std
        /// files. Unlike NewTModelSave it leaves newtmodel set.
        /// </summary>
        private void NewTModeContinue(object sender, RoutedEventArgs e)
        {
            // save tmodel
            project.tmodels.Add(newtmodel);

            myProjectTMs.Visibility = Visibility.Visible;
            myProjectTB4.Visibility = Visibility.Visible;
            myProjectData4.Height = Double.NaN;
            myTCModelingLeft.Visibility = Visibility.Hidden;
            c0.Width = new GridLength(100);
            myTransferGrid.Visibility = Visibility.Hidden;
            myTC_SamplesLeft.Visibility = Visibility.Visible;
            TabControl_Samples.Visibility = Visibility.Visible;

            // The .std matrix has three rows: row 0 holds the bias, row 1 the slope and row 2 a
            // point index.
            Spectra stdFile = new Spectra();
            stdFile.sw = newtmodel.Sw;
            stdFile.ew = newtmodel.Ew;
            stdFile.nw = newtmodel.Nw;
            stdFile.nw1 = newtmodel.Dc;
            stdFile.fileid = newtmodel.Name;
            stdFile.sn = newtmodel.Sn;
            stdFile.mn = newtmodel.Mn;
            stdFile.std = new float[3, stdFile.nw];

            for (int i = 0; i < stdFile.nw; i++) stdFile.std[0, i] = (float)newtmodel.Bias[i];
            for (int i = 0; i < stdFile.nw; i++) stdFile.std[1, i] = (float)newtmodel.Slope[i];
            for (int i = 0; i < stdFile.nw; i++) stdFile.std[2, i] = i;
            // When Dc (nw1) is positive, the index row restarts at 0 after nw1 points. Example:
            // nw=10 and nw1=4 give 0,1,2,3,0,1,2,3,4,5.
            if (stdFile.nw1 > 0)
            {
                for (int i = 0; i < stdFile.nw1; i++) stdFile.std[2, i] = i;
                for (int i = stdFile.nw1; i < stdFile.nw; i++) stdFile.std[2, i] = i - stdFile.nw1;
            }
            // The file goes into a folder named after the source set's Mn. Its name is the two
            // characters after the first "00-" in the model Description, then the model name and
            // the current year. If "00-" is absent, IndexOf gives -1 and characters 2 and 3 are
            // used instead.
            stdFile.writeSTD(pathname+"\\"+ source.Mn + "\\" +newtmodel.Description.Substring(newtmodel.Description.IndexOf("00-") + 3, 2)
                + " " + newtmodel.Name + " " + DateTime.Now.ToString("yyyy") + ".std");
            // When those two characters are "fg" (any case), a second copy is written with the
            // prefix "gs".
            if(newtmodel.Description.Substring(newtmodel.Description.IndexOf("00-") + 3, 2).ToLower() == "fg") 
                stdFile.writeSTD(pathname + "\\" + source.Mn + "\\gs " + newtmodel.Name + " " + DateTime.Now.ToString("yyyy") + ".std");
        }

        /// <summary>
        /// Stores the built model once: it warns when there is none, adds it to the project,
        /// disables the finish and save buttons and writes the same .std files as NewTModeContinue.
        /// </summary>
        private void NewTModelSave(object sender, RoutedEventArgs e)
        {
            if (newtmodel == null)
            {
                OnWarning("No transfer model created");
                return;

            }
            // save tmodel
            project.tmodels.Add(newtmodel);

            // The project's transfer-model list is shown, and NaN height lets its panel size to
            // its content.
            myProjectTMs.Visibility = Visibility.Visible;
            myProjectTB4.Visibility = Visibility.Visible;
            myProjectData4.Height = Double.NaN;
            myNewTransferFinishBtn.IsEnabled = false;
            myNewTransferSaveBtn.IsEnabled = false;

            Spectra stdFile = new Spectra();
            stdFile.sw = newtmodel.Sw;
            stdFile.ew = newtmodel.Ew;
            stdFile.nw = newtmodel.Nw;
            stdFile.nw1 = newtmodel.Dc;
            stdFile.fileid = newtmodel.Name;
            stdFile.sn = newtmodel.Sn;
            stdFile.mn = newtmodel.Mn;
            stdFile.std = new float[3, stdFile.nw];

            for (int i = 0; i < stdFile.nw; i++) stdFile.std[0, i] = (float)newtmodel.Bias[i];
            for (int i = 0; i < stdFile.nw; i++) stdFile.std[1, i] = (float)newtmodel.Slope[i];
            for (int i = 0; i < stdFile.nw; i++) stdFile.std[2, i] = i;
            if (stdFile.nw1 > 0)
            {
                for (int i = 0; i < stdFile.nw1; i++) stdFile.std[2, i] = i;
                for (int i = stdFile.nw1; i < stdFile.nw; i++) stdFile.std[2, i] = i - stdFile.nw1;
            }
            stdFile.writeSTD(pathname + "\\"+source.Mn+"\\"+newtmodel.Description.Substring(newtmodel.Description.IndexOf("00-") + 3, 2)
                + " " + newtmodel.Name + " " + DateTime.Now.ToString("yyyy") + ".std");
            if (newtmodel.Description.Substring(newtmodel.Description.IndexOf("00-") + 3, 2).ToLower() == "fg")
                stdFile.writeSTD(pathname + "\\" + source.Mn + "\\gs " + newtmodel.Name + " " + DateTime.Now.ToString("yyyy") + ".std");
            // Clearing the model means a second click only shows the "No transfer model created"
            // warning.
            newtmodel = null;
        }
        

        public IList<OxyPlot.Series.ScatterPoint> sPoints { get; private set; }
        public IList<OxyPlot.Series.ScatterPoint> tPoints { get; private set; }
        public IList<OxyPlot.DataPoint> dPoints { get; private set; }

        /// <summary>
        /// Plots the B vector of the model's chosen factor. The x range starts at Sw..Ew and is
        /// narrowed to the first and last points where Oi is nonzero, each mapped linearly.
        /// Example: Sw=1100, Ew=2500 and Nw=701 give a step of 2, so a first nonzero Oi at index 50
        /// sets firstx to 1200. If every Oi is zero, the full range is kept.
        /// </summary>
        private void PaintBVector(int i)
        {
            firstx = plsmodels.ElementAt(i).Sw;
            lastx = plsmodels.ElementAt(i).Ew;
           

            bool setfirst = false;
            for (int ii = 0; ii < plsmodels.ElementAt(i).Oi.Length; ii++)
            {
                if (plsmodels.ElementAt(i).Oi[ii] != 0 && !setfirst)
                {
                    firstx = (float)(plsmodels.ElementAt(i).Sw + (float)ii * (plsmodels.ElementAt(i).Ew - plsmodels.ElementAt(i).Sw) / (plsmodels.ElementAt(i).Nw - 1));
                    setfirst = true;
                }
                if (plsmodels.ElementAt(i).Oi[ii] != 0)
                    lastx = (float)(plsmodels.ElementAt(i).Sw + (float)ii * (plsmodels.ElementAt(i).Ew - plsmodels.ElementAt(i).Sw) / (plsmodels.ElementAt(i).Nw - 1));
            }


            tspect = new float[1, plsmodels.ElementAt(i).Eqa_nw];
            for (int k = 0; k < plsmodels.ElementAt(i).Eqa_nw; k++)
            {
                // Factor counts from 1, so factor Factor-1 in the list supplies the plotted
                // coefficients.
                tspect[0, k] = plsmodels.ElementAt(i).factors.ElementAt(plsmodels.ElementAt(i).Factor - 1).B[k];                
            }

            PaintOnCanvas(myBData, 1, plsmodels.ElementAt(i).Eqa_nw, firstx, lastx , "B vector");
            

        }

        /// <summary>
        /// Uses the same Oi-based x range as PaintBVector, but fills one tspect row for each of the
        /// first Factor factors' loadings.
        /// </summary>
        private void PaintPLSLoadings(int i)
        {
            firstx = plsmodels.ElementAt(i).Sw;
            lastx = plsmodels.ElementAt(i).Ew;


            bool setfirst = false;
            for (int ii = 0; ii < plsmodels.ElementAt(i).Oi.Length; ii++)
            {
                if (plsmodels.ElementAt(i).Oi[ii] != 0 && !setfirst)
                {
                    firstx = (float)(plsmodels.ElementAt(i).Sw + (float)ii * (plsmodels.ElementAt(i).Ew - plsmodels.ElementAt(i).Sw) / (plsmodels.ElementAt(i).Nw - 1));
                    setfirst = true;
                }
                if (plsmodels.ElementAt(i).Oi[ii] != 0)
                    lastx = (float)(plsmodels.ElementAt(i).Sw + (float)ii * (plsmodels.ElementAt(i).Ew - plsmodels.ElementAt(i).Sw) / (plsmodels.ElementAt(i).Nw - 1));
            }


          
            tspect = new float[plsmodels.ElementAt(i).Factor, plsmodels.ElementAt(i).Eqa_nw];
            for (int j = 0; j < plsmodels.ElementAt(i).Eqa_nw; j++)
            {
                for (int k = 0; k < plsmodels.ElementAt(i).Factor; k++)
                {
                    tspect[k, j] = (float)plsmodels.ElementAt(i).factors.ElementAt(k).Loadings[j];
                }
            }

            PaintOnCanvas(myPLSLoadingsData, plsmodels.ElementAt(i).Factor, plsmodels.ElementAt(i).Eqa_nw, firstx, lastx, "PLS Loadings");

        }

        private void PaintSpectra()
        {
            // This overload plots the window's current spc spectra.
            PaintSpectra(spc);
        }

        /// <summary>
        /// The spectral-maths list is replaced with an empty one and rebound, then the spectra are
        /// drawn either in full or as a summary, depending on their size.
        /// </summary>
        private void PaintSpectra(Spectra spcc)
        {

            try
            {
                newSpectralMaths = new ObservableCollection<SpectralMath>();
                if (mySm != null) mySm.mySMList.ItemsSource = newSpectralMaths;

                int selected = 0;

                for (int i = 0; i < aktiveserie.Ns; i++)
                {
                    if (aktiveserie.samples[i].Selected) selected++;
                }

                meansd = false;
                // Unless PlotAll is set, more than 500000 plotted values switch to summary mode.
                // With no sample selected, all Ns samples are counted. Example: 300 selected
                // samples times 2000 points gives 600000, so the summary is drawn.
                if (!PlotAll && (selected * spcc.nw > 500000 || (selected == 0 && aktiveserie.Ns * spcc.nw > 500000)) )
                {
                    stsp2.Visibility = Visibility.Visible;
                    myTBPlot.Text = "mean spectrum, +- 1* SD absorbance values, plus convex hull shown";

                    meansd = true;
                    // The five summary rows are: 0 mean, 1 maximum, 2 minimum, 3 mean minus SD, 4
                    // mean plus SD. Row 2 starts at 9999.9 so real values can lower it, and row 1
                    // starts at 0.
                    tspect = new float[5, spcc.nw];
                    for (int j = 0; j < spcc.nw; j++) tspect[2, j] = 9999.9f;
                    for (int j = 0; j < aktiveserie.Ns; j++)
                    {
                        if (aktiveserie.samples[j].Selected)
                        {
                            for (int i = 0; i < spcc.nw; i++)
                            {
                                tspect[0, i] += spcc.l_spect[j, i];
                                if (tspect[1, i] < spcc.l_spect[j, i]) tspect[1, i] = spcc.l_spect[j, i];
                                else if (tspect[2, i] > spcc.l_spect[j, i]) tspect[2, i] = spcc.l_spect[j, i];
                            }
                        }
                        else if (selected == 0)
                        {
                            for (int i = 0; i < spcc.nw; i++)
                            {
                                tspect[0, i] += spcc.l_spect[j, i];
                                if (tspect[1, i] < spcc.l_spect[j, i]) tspect[1, i] = spcc.l_spect[j, i];
                                else if (tspect[2, i] > spcc.l_spect[j, i]) tspect[2, i] = spcc.l_spect[j, i];
                            }
                        }
                    }
                    // With nothing selected every sample was summed, so the mean divides by Ns.
                    if (selected == 0) selected = aktiveserie.Ns;
                    for (int i = 0; i < spcc.nw; i++) tspect[0, i] = tspect[0, i] / selected;
                    // Only samples flagged Selected add to the squared deviations. The sum is
                    // divided by the count and not count-1, and its root is subtracted from and
                    // added to the mean.
                    for (int i = 0; i < spcc.nw; i++)
                    {
                        for (int j = 0;j<spcc.ns; j++)
                        {
                            if (aktiveserie.samples[j].Selected)
                            {
                                tspect[3, i] += ((tspect[0, i] - spcc.l_spect[j, i]) * (tspect[0, i] - spcc.l_spect[j, i]));
                                tspect[4, i] += ((tspect[0, i] - spcc.l_spect[j, i]) * (tspect[0, i] - spcc.l_spect[j, i]));
                            }
                        }
                        tspect[3, i] = tspect[0, i] - (float)Math.Sqrt(tspect[3, i] / selected);
                        tspect[4, i] = tspect[0, i] + (float)Math.Sqrt(tspect[4, i] / selected);
                    }
                    // All five summary rows are passed to the plot as series over sw..ew.
                    PaintOnCanvas(mySpectraData, 5, spcc.nw, spcc.sw, spcc.ew);
                }
                else {
                    // In full mode every spectrum in spcc is copied and plotted, whether or not it
                    // is selected.
                    stsp2.Visibility = Visibility.Visible;
                    tspect = new float[spcc.ns, spcc.nw];
                    for (int j = 0; j < spcc.ns; j++)
                    {
                        for (int i = 0; i < spcc.nw; i++)
                        {
                            tspect[j, i] = spcc.l_spect[j, i];
                        }
                    }
                PaintOnCanvas(mySpectraData, spcc.ns, spcc.nw, spcc.sw, spcc.ew);
                }
            }
            catch (OutOfMemoryException)
            {
                // A failed allocation of the plot buffer is reported with the spectrum and point
                // counts instead of ending the program.
                OnError("Out of Memory.\n\nToo many spectra ('"+spcc.ns+"') or datapoints ('"+spcc.nw+"') to plot.");
            }

        }

        /// <summary>
        /// These overloads plot the shared tspect buffer, so the caller must have filled it with ns
        /// rows of nw values first.
        /// </summary>
        private void PaintOnCanvas(OxyPlot.Wpf.PlotView sender, int ns, int nw, float firstx, float lastx)
        {
            PaintOnCanvas(sender, tspect, ns, nw, firstx, lastx);
        }
        private void PaintOnCanvas(OxyPlot.Wpf.PlotView sender, int ns, int nw, float firstx, float lastx, string title)
        {
            PaintOnCanvas(sender, tspect, ns, nw, firstx, lastx, title);
        }

        /// <summary>
        /// Without a title the plot gets an empty string as its title.
        /// </summary>
        private void PaintOnCanvas(OxyPlot.Wpf.PlotView sender, float[,] toplot, int ns, int nw, float firstx, float lastx)
        {
            PaintOnCanvas(sender, toplot, ns, nw, firstx, lastx, "");
        }

    }
}

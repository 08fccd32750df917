/*
 * Handles the main window's commands for transfer models (TModel) and signal correction models
 * (SCModel). Transfer models come from ISI .std files or serialized .tmodel files and go into the
 * first project. They can be merged by summing their additive bias, turned into a sample set of
 * spectra, or copied to the clipboard as a coefficient table. Signal correction models open in one
 * tab per model name, and can be renamed, removed with a history entry, copied under a new UID,
 * focused for editing or unselected. mySCMData holds the data grid of the current tab; it is set
 * when a tab is built or selected, and OnSCMSelect then sizes and shows it.
 */
using global::System;
using global::System.Collections.Generic;
using global::System.Linq;
using global::MahApps.Metro.Controls.Dialogs;
using global::Microsoft.Win32;

namespace GarteTix
{
    public partial class MainWindow : global::MahApps.Metro.Controls.MetroWindow, global::System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Merges the selected transfer models into one new model whose Bias is the element-wise
        /// sum of all source Bias arrays. The method is async void, so the click handler returns at
        /// the first awaited warning and the rest runs later on the UI thread. The merged model
        /// enters MainWindow.project.tmodels only if the naming dialog is confirmed. Any abort (a
        /// non-additive model without PETER, or a length mismatch) discards the partial result.
        /// </summary>
        private async void OnTModelsAdd(object sender, global::System.EventArgs e)
        {
            // The check uses only SelectedItem. Every entry of SelectedItems is then cast to
            // TModel, so the selection is assumed to hold transfer models only.
            if (!(this.myProjectTMs.SelectedItem is TModel))
            {
                OnInformation("No transfer model selected.");
            }
            else
            {
                // The first source fixes the wavelength grid (Sw, Ew, Nw, Dc) and the starting Sn,
                // Mn, Group and Ns. Every later source is checked against these values.
                TModel tmodel = new TModel();
                int addedCount = 0;
                foreach (object obj in this.myProjectTMs.SelectedItems)
                {
                    TModel source = (TModel)obj;
                    if (addedCount == 0)
                    {
                        tmodel.Sw = source.Sw;
                        tmodel.Ew = source.Ew;
                        tmodel.Nw = source.Nw;
                        tmodel.Dc = source.Dc;
                        tmodel.Name = "";
                        tmodel.Group = source.Group;
                        tmodel.Description = "Added transfer model: ";
                        tmodel.Sn = source.Sn;
                        tmodel.Mn = source.Mn;
                        tmodel.Bias = new double[tmodel.Nw];
                        tmodel.Slope = new double[tmodel.Nw];
                        tmodel.Sq = new double[tmodel.Nw];
                        tmodel.R2 = new double[tmodel.Nw];
                        tmodel.Rse = new double[tmodel.Nw];
                        tmodel.Ns = source.Ns;
                        tmodel.Description = source.Description;
                    }
                    // A source counts as non-additive if its quadratic term is not near zero
                    // (absolute sum above 1E-05). It also counts if it holds a PDS matrix with
                    // factors and more than one column per wavelength, because PDS.Length is Nw
                    // times the window width.
                    if (Math.Abs(source.Sq.Sum()) > 1E-05 || (source.PDS != null && source.Factors > 0 && source.PDS.Length > source.Nw))
                    {
                        // Without PETER, the error dialog is started but not awaited and the
                        // method returns at once. With PETER, the warning is awaited and the
                        // source is merged anyway.
                        if (!PETER)
                        {
                            this.ShowMessageAsync("Error", string.Concat(new string[]
                            {
                                "Transfer model needs to be of type 'additive' (single sample):\n",
                                source.Name,
                                " - ",
                                source.Type
                            }), MessageDialogStyle.Affirmative, null);
                            return;
                        }
                        await this.ShowMessageAsync("Warning", "Transfer model not of type 'additive' (single sample):\n" + source.Name + " - " + source.Type, MessageDialogStyle.Affirmative, null);
                    }
                    // Bias is summed index by index, so every source must have the same number of
                    // wavelengths as the first one. On a mismatch the merge stops with no model
                    // added.
                    if (source.Nw != tmodel.Nw)
                    {
                        this.ShowMessageAsync("Warning", string.Concat(new string[]
                        {
                            "Lengths of transfer models don't agree:\n",
                            source.Nw.ToString(),
                            " (",
                            source.Name,
                            ") - ",
                            tmodel.Nw.ToString()
                        }), MessageDialogStyle.Affirmative, null);
                        return;
                    }
                    // Sensor and model identifiers and the group survive only if all sources
                    // agree. Any difference clears them to an empty string, and they stay empty
                    // for the rest of the loop.
                    if (tmodel.Sn != source.Sn)
                    {
                        tmodel.Sn = "";
                    }
                    if (tmodel.Mn != source.Mn)
                    {
                        tmodel.Mn = "";
                    }
                    if (tmodel.Group != source.Group)
                    {
                        tmodel.Group = "";
                    }
                    if (source.Ns == -1)
                    {
                        tmodel.Ns = source.Ns;
                    }
                    for (int i = 0; i < tmodel.Nw; i++)
                    {
                        tmodel.Bias[i] += source.Bias[i];
                    }
                    // Slope, Sq, R2 and Rse are copied, not summed, and only from sources whose
                    // UID is null. The merged model keeps the values of the last such source, and
                    // these arrays stay all zero if no source has a null UID.
                    if (source.UID == null)
                    {
                        for (int i = 0; i < tmodel.Nw; i++)
                        {
                            tmodel.Slope[i] = source.Slope[i];
                        }
                        for (int i = 0; i < tmodel.Nw; i++)
                        {
                            tmodel.Sq[i] = source.Sq[i];
                        }
                        for (int i = 0; i < tmodel.Nw; i++)
                        {
                            tmodel.R2[i] = source.R2[i];
                        }
                        for (int i = 0; i < tmodel.Nw; i++)
                        {
                            tmodel.Rse[i] = source.Rse[i];
                        }
                    }
                    addedCount++;
                    tmodel.Description += source.Name;
                    tmodel.Description += ", ";
                }
                if (addedCount > 0)
                {
                    // The dialog reuses the generic Question window. It hides the skip and start
                    // fields and shows a name box, a description box and a group combo box in
                    // place of the free-text group box.
                    tmodel.Created = DateTime.Now;
                    Question question = new Question();
                    question.SkipLbL.Content = "Name:";
                    question.mySkip.Visibility = global::System.Windows.Visibility.Hidden;
                    question.myName.Visibility = global::System.Windows.Visibility.Visible;
                    question.myName.Text = tmodel.Name;
                    question.StartLbL.Content = "Description:";
                    question.myStart.Visibility = global::System.Windows.Visibility.Hidden;
                    question.myID.Visibility = global::System.Windows.Visibility.Visible;
                    question.myID.Text = tmodel.Description;
                    question.GroupLbL.Visibility = global::System.Windows.Visibility.Visible;
                    question.myGroup.Visibility = global::System.Windows.Visibility.Hidden;
                    question.myGroups.Visibility = global::System.Windows.Visibility.Visible;
                    question.myGroup.Text = tmodel.Group;
                    // The group choices are an empty entry plus the trimmed group of each existing
                    // model. The HashSet drops duplicates, so three models in group "A" add "A"
                    // once.
                    HashSet<string> hashSet = new HashSet<string>();
                    hashSet.Add("");
                    for (int j = 0; j < this.tmodels.Count; j++)
                    {
                        hashSet.Add(this.tmodels.ElementAt(j).Group.Trim());
                    }
                    question.myGroups.ItemsSource = hashSet;
                    if (tmodel.Group != null)
                    {
                        question.myGroups.SelectedItem = tmodel.Group;
                    }
                    else
                    {
                        question.myGroups.SelectedIndex = 0;
                    }
                    question.Title = "Name model";
                    if (question.ShowDialog().GetValueOrDefault())
                    {
                        tmodel.Name = question.myName.Text;
                        tmodel.Description = question.myID.Text;
                        // The group is read from the combo box's Text, so a value typed into the
                        // combo box is taken as it stands.
                        tmodel.Group = question.myGroups.Text;
                        if (tmodel.Ns != -1 && !tmodel.Description.Contains("ISI"))
                        {
                            tmodel.UID = string.Concat(new string[]
                            {
                                string.Format("{0:yyyyMMdd-HHmmss-}", DateTime.Now),
                                tmodel.Sn,
                                "-",
                                tmodel.Mn
                            });
                        }
                        else
                        {
                            tmodel.UID = null;
                        }
                        MainWindow.project.tmodels.Add(tmodel);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one sample set (Serie) from the selected transfer models, one spectrum per model
        /// part. The additive part is always written. The multiplicative part is written only when
        /// Slope is not all ones. The quadratic part is written only when Sq is non-zero and the
        /// model has a UID. PDS models are rejected, because their correction cannot be shown as a
        /// single spectrum.
        /// </summary>
        private void OnTModels2Spectra(object sender, global::System.EventArgs e)
        {
            if (!(this.myProjectTMs.SelectedItem is TModel))
            {
                OnInformation("No transfer model selected.");
            }
            else
            {
                Serie serie = new Serie();
                int sampleCount = 0;
                foreach (object obj in this.myProjectTMs.SelectedItems)
                {
                    TModel tmodel = (TModel)obj;
                    // The first model fixes the set's wavelength grid and Mn. Later models must
                    // match its Nw.
                    if (sampleCount == 0)
                    {
                        serie.Sw = tmodel.Sw;
                        serie.Ew = tmodel.Ew;
                        serie.Nw = tmodel.Nw;
                        serie.Dc = tmodel.Dc;
                        serie.Name = "TModel as spectra";
                        serie.Group = serie.Group;
                        serie.Description = "Data from transfer models: ";
                        serie.Mn = tmodel.Mn;
                    }
                    // This is the same PDS test as in OnTModelsAdd: a PDS matrix with factors and
                    // a window wider than one column per wavelength. Here it always aborts, and
                    // the set built so far is dropped.
                    if (tmodel.PDS != null && tmodel.Factors > 0 && tmodel.PDS.Length > tmodel.Nw)
                    {
                        this.ShowMessageAsync("Error", "Transfer model may not be of type 'PDS': " + tmodel.Name + " - " + tmodel.Type, MessageDialogStyle.Affirmative, null);
                        return;
                    }
                    if (tmodel.Nw != serie.Nw)
                    {
                        this.ShowMessageAsync("Warning", "Lengths of transfer models don't agree: " + tmodel.Nw.ToString() + " (" + tmodel.Name + ") - " + serie.Nw.ToString(), MessageDialogStyle.Affirmative, null);
                        return;
                    }
                    // All parts of one model share its name, creation time and an Id of the form
                    // Sn " => " Mn ", " Description. The name suffix ("additive",
                    // "multiplicative", "quadratic part") tells them apart.
                    Sample sample = new Sample
                    {
                        Name = tmodel.Name + " - additive part",
                        Datetime = tmodel.Created,
                        Id = string.Concat(new string[]
                        {
                            tmodel.Sn,
                            " => ",
                            tmodel.Mn,
                            ", ",
                            tmodel.Description
                        }),
                        Spect = new float[tmodel.Nw],
                        Sn = tmodel.Sn
                    };
                    for (int i = 0; i < serie.Nw; i++)
                    {
                        // Spect starts as zeros, so the += stores Bias converted to float.
                        sample.Spect[i] += (float)tmodel.Bias[i];
                    }
                    sampleCount++;
                    // Positions count up from 1 across all samples of the set. Two models with
                    // three parts each give positions 1 to 6.
                    sample.Position = sampleCount;
                    serie.samples.Add(sample);
                    serie.Description = serie.Description + tmodel.Name + ", ";
                    // A slope of exactly 1 at every wavelength sums to Nw and adds no sample. For
                    // example, Nw of 3 with slopes 1, 1, 1 sums to 3 and is skipped, while slopes
                    // 1.02, 1, 1 sum to 3.02 and are written. The test uses only the sum, so
                    // deviations that cancel out are not detected.
                    if (Math.Abs(tmodel.Slope.Sum() - 1.0 * (double)serie.Nw) > 1E-06)
                    {
                        Sample sample2 = new Sample
                        {
                            Name = tmodel.Name + " - multiplicative part",
                            Datetime = tmodel.Created,
                            Id = string.Concat(new string[]
                            {
                                tmodel.Sn,
                                " => ",
                                tmodel.Mn,
                                ", ",
                                tmodel.Description
                            }),
                            Spect = new float[tmodel.Nw],
                            Sn = tmodel.Sn
                        };
                        for (int j = 0; j < serie.Nw; j++)
                        {
                            sample2.Spect[j] += (float)tmodel.Slope[j];
                        }
                        sampleCount++;
                        sample2.Position = sampleCount;
                        serie.samples.Add(sample2);
                    }
                    // Models with a null UID are skipped here. That includes ISI multi sample
                    // imports, whose Sq holds the ISI position shift rather than a quadratic term.
                    if (Math.Abs(tmodel.Sq.Sum()) > 1E-06 && tmodel.UID != null)
                    {
                        Sample sample3 = new Sample
                        {
                            Name = tmodel.Name + " - quadratic part",
                            Datetime = tmodel.Created,
                            Id = string.Concat(new string[]
                            {
                                tmodel.Sn,
                                " => ",
                                tmodel.Mn,
                                ", ",
                                tmodel.Description
                            }),
                            Spect = new float[tmodel.Nw],
                            Sn = tmodel.Sn
                        };
                        for (int k = 0; k < serie.Nw; k++)
                        {
                            sample3.Spect[k] += (float)tmodel.Sq[k];
                        }
                        sampleCount++;
                        sample3.Position = sampleCount;
                        serie.samples.Add(sample3);
                    }
                }
                if (sampleCount > 0)
                {
                    serie.Created = DateTime.Now;
                    Question question = new Question();
                    question.SkipLbL.Content = "Name:";
                    question.mySkip.Visibility = global::System.Windows.Visibility.Hidden;
                    question.myName.Visibility = global::System.Windows.Visibility.Visible;
                    question.myName.Text = serie.Name;
                    question.StartLbL.Content = "Description:";
                    question.myStart.Visibility = global::System.Windows.Visibility.Hidden;
                    question.myID.Visibility = global::System.Windows.Visibility.Visible;
                    question.myID.Text = serie.Description;
                    question.GroupLbL.Visibility = global::System.Windows.Visibility.Visible;
                    question.myGroup.Visibility = global::System.Windows.Visibility.Hidden;
                    question.myGroups.Visibility = global::System.Windows.Visibility.Visible;
                    // The group choices are an empty entry plus the trimmed, non-null groups of
                    // the existing sample sets.
                    HashSet<string> hashSet = new HashSet<string>();
                    hashSet.Add("");
                    for (int l = 0; l < this.series.Count; l++)
                    {
                        Serie serie2 = this.series.ElementAt(l);
                        if (serie2.Group != null) hashSet.Add(serie2.Group.Trim());
                    }
                    question.myGroups.ItemsSource = hashSet;
                    if (serie.Group != null)
                    {
                        question.myGroups.SelectedItem = serie.Group;
                    }
                    else
                    {
                        question.myGroups.SelectedIndex = 0;
                    }
                    // Rows r03 and r05 are collapsed and the window is widened. This makes room
                    // for the list of existing sample set names, filled in below, while the user
                    // picks a name.
                    question.r03.Height = new global::System.Windows.GridLength(0.0);
                    question.r05.Height = new global::System.Windows.GridLength(0.0);
                    question.c0.Width = new global::System.Windows.GridLength(150.0);
                    question.Width = 410.0;
                    question.ListLbL.Visibility = global::System.Windows.Visibility.Visible;
                    question.ListLbL.Content = "Sample sets in project:";
                    question.ListLbL.Margin = new global::System.Windows.Thickness(0.0, 10.0, 5.0, 5.0);
                    question.myListSC.Visibility = global::System.Windows.Visibility.Visible;
                    question.myListSC.Margin = new global::System.Windows.Thickness(0.0, 10.0, 5.0, 5.0);
                    question.checkname = true;
                    // Each existing sample set name is shown as a borderless TextBox in the
                    // dialog's list.
                    for (int m = 0; m < MainWindow.project.series.Count; m++)
                    {
                        global::System.Windows.Controls.TextBox textBox = new global::System.Windows.Controls.TextBox();
                        Serie serie3 = MainWindow.project.series.ElementAt(m);
                        textBox.Text = serie3.Name;
                        textBox.BorderThickness = new global::System.Windows.Thickness(0.0);
                        question.myList.Children.Add(textBox);
                    }
                    question.Title = "Name for sample set";
                    if (question.ShowDialog().GetValueOrDefault())
                    {
                        serie.Name = question.myName.Text;
                        serie.Description = question.myID.Text;
                        serie.Group = question.myGroups.Text;
                    }
                    // The set is added to the project even if the dialog is cancelled. In that
                    // case it keeps the name "TModel as spectra" and the generated description.
                    MainWindow.project.series.Add(serie);
                }
            }
        }

        /// <summary>
        /// Clears the screen, loads every file picked in a multi-select dialog, then binds the
        /// transfer model grid to tmodels and calls OnProjectRead. The binding and OnProjectRead
        /// run whether or not the dialog was confirmed.
        /// </summary>
        private void OnTModelFileOpen(object sender, global::System.EventArgs e)
        {
            this.ClearScreen();
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Alligator Transfer Models|*.tmodel|ISI Standardization Files|*.std|All Files|*.*";
            openFileDialog.InitialDirectory = this.pathname;
            openFileDialog.CheckFileExists = true;
            openFileDialog.Multiselect = true;
            if (openFileDialog.ShowDialog().GetValueOrDefault())
            {
                for (int i = 0; i < openFileDialog.FileNames.Length; i++)
                {
                    this.OnTModelFileOpen(openFileDialog.FileNames[i]);
                }
            }
            if (this.myTMData != null)
            {
                this.myTMData.AutoGenerateColumns = false;
                this.myTMData.ItemsSource = this.tmodels;
            }
            this.OnProjectRead();
        }

        /// <summary>
        /// Loads one transfer model file into the first project's tmodels, choosing the reader by
        /// file extension. An .std file is read through PredictionOld into a new TModel. A .tmodel
        /// file (or .tmodel-enc for SuperUser) is deserialized directly. Any other extension
        /// reports an error.
        /// </summary>
        private void OnTModelFileOpen(string FileName)
        {
            // The short name is the part after the last backslash and is used only to build the
            // model name.
            string shortName = FileName.Substring(FileName.LastIndexOf('\\') + 1);
            if (FileName.ToLower().EndsWith(".std"))
            {
                // The reader is kept in this.mdl. The Zeroing checkbox is applied before readSTD
                // so that the read can use it.
                this.mdl = new PredictionOld();
                if (this.myZeroing.IsChecked.GetValueOrDefault())
                {
                    this.mdl.zeroing = true;
                }
                int readResult = this.mdl.readSTD(FileName);
                // The global wavelength count is set from the reader before the result is checked,
                // so it changes even when the read fails.
                MainWindow.wnw = this.mdl.nws;
                if (readResult < 0)
                {
                    global::System.Windows.MessageBox.Show("error reading model " + FileName);
                    return;
                }
                TModel tmodel = new TModel();
                tmodel.Sw = this.mdl.sws;
                tmodel.Ew = this.mdl.ews;
                tmodel.Nw = this.mdl.nws;
                tmodel.Dc = (int)this.mdl.nws1;
                tmodel.Sn = this.mdl.sns;
                tmodel.Mn = this.mdl.mns;
                tmodel.Group = this.mdl.sns;
                tmodel.Dc = (int)this.mdl.nws1;
                tmodel.Position = this.tmodels.Count + 1;
                // The name is built as the file name without ".std", then Sn " to " Mn. For
                // example, "lab1.std" with Sn "A" and Mn "B" gives "lab1 A to B".
                tmodel.Name = shortName.Replace(".std", "") + " " + this.mdl.sns + " to " + this.mdl.mns;
                tmodel.Ns = 1;
                tmodel.Created = this.mdl.Dt;
                tmodel.xUnit = "nm";
                tmodel.yUnit = "absorbance";
                for (int i = 0; i < this.mdl.nws; i++)
                {
                    tmodel.Bias[i] = (double)this.mdl.filestd[i];
                }
                for (int i = 0; i < this.mdl.nws; i++)
                {
                    tmodel.Slope[i] = (double)this.mdl.filestdb[i];
                }
                // Only the first wavelength is tested. A non-zero position shift or a slope away
                // from 1 by more than 1E-05 marks an ISI multi sample standardization. Its shifts
                // go into Sq, Ns becomes -1 and the UID stays null.
                if (Math.Abs((double)this.mdl.stdshift[0]) > 1E-05 || Math.Abs((double)this.mdl.filestdb[0] - 1.0) > 1E-05)
                {
                    for (int i = 0; i < this.mdl.nws; i++)
                    {
                        tmodel.Sq[i] = (double)this.mdl.stdshift[i];
                    }
                    tmodel.Ns = -1;
                    tmodel.UID = null;
                    tmodel.Description = "imported ISI multi sample STD model";
                }
                else
                {
                    // A single-sample .std has a zero quadratic term and gets a timestamped UID
                    // like the one in OnTModelsAdd.
                    for (int j = 0; j < this.mdl.nws; j++)
                    {
                        tmodel.Sq[j] = 0.0;
                    }
                    tmodel.UID = string.Concat(new string[]
                    {
                        string.Format("{0:yyyyMMdd-HHmmss-}", DateTime.Now),
                        tmodel.Sn,
                        "-",
                        tmodel.Mn
                    });
                    tmodel.Description = "imported ISI STD model";
                }
                // Imported ISI models never carry a PDS matrix, so the PDS checks in the merge and
                // spectra commands pass them.
                tmodel.PDS = null;
                this.projects.ElementAt(0).tmodels.Add(tmodel);
                return;
            }
            if (FileName.ToLower().EndsWith(".tmodel") || (this.SuperUser && FileName.ToLower().EndsWith(".tmodel-enc")))
            {
                // DeSerializeObject is given an empty TModel, apparently as a type template. A
                // null result is reported as a corrupted file and nothing is added.
                TModel loaded = (TModel)DeSerializeObject(FileName, new TModel());
                if (loaded != null)
                {
                    this.projects.ElementAt(0).tmodels.Add(loaded);
                    return;
                }
                global::System.Windows.MessageBox.Show("Corrupted file: " + FileName);
                return;
            }
            else
            {
                OnError("Wrong file type");
            }
        }

        /// <summary>
        /// Copies the active transfer model's coefficients to the clipboard as rows of cells joined
        /// by this.separator. Each row starts with a label, and the wavelength row comes first.
        /// aktivetmodel must be set and have a non-null Type, because the rows written depend on
        /// Type prefixes.
        /// </summary>
        private void OnTModelOut(object sender, global::System.EventArgs e)
        {
            global::System.Windows.Clipboard.Clear();
            string text = "Coefficients " + this.separator + "Wavelength [nm]\n";
            // Wavelengths are spaced evenly from Sw to Ew. For example, Sw 1100, Ew 2500 and Nw
            // 701 give a 2 nm step, so i = 1 gives 1102. The values follow on the line after the
            // header, each preceded by a separator.
            for (int i = 0; i < this.aktivetmodel.Nw; i++)
            {
                double wavelength = this.aktivetmodel.Sw;
                wavelength += (double)i * (this.aktivetmodel.Ew - this.aktivetmodel.Sw) / (double)(this.aktivetmodel.Nw - 1);
                text = text + this.separator + wavelength.ToString();
            }
            text += "\nBias";
            for (int i = 0; i < this.aktivetmodel.Bias.Length; i++)
            {
                text = text + this.separator + this.aktivetmodel.Bias.ElementAt(i).ToString();
            }
            // The "multi sample (ISI)" type also starts with "multi", so it gets a Slope row as
            // well as the Position row below.
            if (this.aktivetmodel.Type.StartsWith("multi") || this.aktivetmodel.Type.StartsWith("quad"))
            {
                text += "\nSlope";
                for (int i = 0; i < this.aktivetmodel.Slope.Length; i++)
                {
                    text = text + this.separator + this.aktivetmodel.Slope.ElementAt(i).ToString();
                }
            }
            if (this.aktivetmodel.Type.StartsWith("multi sample (ISI)"))
            {
                text += "\nPosition (ISI)";
                for (int i = 0; i < this.aktivetmodel.Sq.Length; i++)
                {
                    text = text + this.separator + this.aktivetmodel.Sq.ElementAt(i).ToString();
                }
            }
            if (this.aktivetmodel.Type.StartsWith("quad"))
            {
                text += "\nQuadratic";
                for (int i = 0; i < this.aktivetmodel.Sq.Length; i++)
                {
                    text = text + this.separator + this.aktivetmodel.Sq.ElementAt(i).ToString();
                }
            }
            // The PDS window width is PDS.Length / Nw. halfWidth is (width - 1) / 2, so a width of
            // 5 gives offsets -2 to 2, one row each. Each row lists PDS[k, offset + halfWidth] for
            // every wavelength k.
            if (this.aktivetmodel.Type.StartsWith("PDS"))
            {
                text += "\nPDS";
                text = string.Concat(new string[]
                {
                    text,
                    this.separator,
                    "Window: ",
                    this.separator,
                    (this.aktivetmodel.PDS.Length / this.aktivetmodel.Nw).ToString(),
                    this.separator,
                    " Factors: ",
                    this.separator,
                    this.aktivetmodel.Factors.ToString()
                });
                int halfWidth = (this.aktivetmodel.PDS.Length / this.aktivetmodel.Nw - 1) / 2;
                for (int j = -halfWidth; j < halfWidth + 1; j++)
                {
                    text = text + "\nPos x " + j.ToString();
                    for (int k = 0; k < this.aktivetmodel.Sq.Length; k++)
                    {
                        text = text + this.separator + this.aktivetmodel.PDS[k, j + halfWidth].ToString();
                    }
                }
            }
            // R2 and RMSE rows are written only for models built from more than one sample.
            if (this.aktivetmodel.Ns > 1)
            {
                text += "\n\nR2";
                for (int i = 0; i < this.aktivetmodel.R2.Length; i++)
                {
                    text = text + this.separator + this.aktivetmodel.R2.ElementAt(i).ToString();
                }
                text += "\nRMSE";
                for (int i = 0; i < this.aktivetmodel.Rse.Length; i++)
                {
                    text = text + this.separator + this.aktivetmodel.Rse.ElementAt(i).ToString();
                }
            }
            global::System.Windows.Clipboard.SetDataObject(text);
            this.OnInformation("Saving transfer model coefficients to clipboard finished.");
        }

        /// <summary>
        /// Shows the signal correction model area and sizes the current mySCMData grid to fill it.
        /// If the layout has not been measured yet (ActualWidth or ActualHeight is 0), it falls
        /// back to 950 by 500. Otherwise it uses column c2 and row r0 minus a 10-pixel margin.
        /// </summary>
        private void OnSCMSelect()
        {
            this.ClearScreen();
            if (this.mySCMData != null)
            {
                this.mySCMData.Visibility = global::System.Windows.Visibility.Visible;
                if (this.c0.ActualWidth == 0.0)
                {
                    this.mySCMData.Width = 950.0;
                }
                else
                {
                    this.mySCMData.Width = this.c2.ActualWidth - 10.0;
                }
                if (this.r0.ActualHeight == 0.0)
                {
                    this.mySCMData.Height = 500.0;
                }
                else
                {
                    this.mySCMData.Height = this.r0.ActualHeight - 10.0;
                }
            }
            this.myTC_ModelsLeft.Visibility = global::System.Windows.Visibility.Visible;
            this.TabControl_SCMs.Visibility = global::System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// This overload and the next let both plain events and mouse-up events reach the same
        /// logic.
        /// </summary>
        private void OnProjectSCMsMouseUp(object sender, global::System.EventArgs e)
        {
            this.OnProjectSCMsMouseUp();
        }

        private void OnProjectSCMsMouseUp(object sender, global::System.Windows.Input.MouseButtonEventArgs e)
        {
            this.OnProjectSCMsMouseUp();
        }
        /// <summary>
        /// Opens a tab for each selected signal correction model, or switches to the model's tab if
        /// one already exists. Tabs are matched by header text, so models with equal names share
        /// one tab. Finding an existing tab returns at once, so selections after it are not
        /// processed.
        /// </summary>
        private void OnProjectSCMsMouseUp()
        {
            if (this.scmodels.Count == 0)
            {
                OnInformation("No signal correction model in project.");
                return;
            }
            if (this.myProjectSCModels.SelectedItems.Count == 0)
            {
                OnInformation("No signal correction model selected in project view.");
                return;
            }
            for (int i = 0; i < this.myProjectSCModels.SelectedItems.Count; i++)
            {
                // aktivescmodel holds the model being handled. A selected item that is not an
                // SCModel ends the whole loop.
                this.aktivescmodel = (this.myProjectSCModels.SelectedItems[i] as SCModel);
                if (this.aktivescmodel == null)
                {
                    return;
                }
                for (int j = 0; j < this.TabControl_SCMs.Items.Count; j++)
                {
                    global::System.Windows.Controls.TabItem tabItem = (global::System.Windows.Controls.TabItem)this.TabControl_SCMs.Items.GetItemAt(j);
                    if (tabItem.Header.ToString() == this.aktivescmodel.Name)
                    {
                        tabItem.IsSelected = true;
                        this.myTC_ModelsLeft.Visibility = global::System.Windows.Visibility.Visible;
                        this.OnSCMSelect();
                        return;
                    }
                }

                // Each new tab holds a grid of two equal star columns and rows of 250, 300 and 300
                // pixels. The data grid sits in row 0 and spans both columns.
                global::System.Windows.Controls.TabItem tabItem2 = new global::System.Windows.Controls.TabItem();
                tabItem2.Header = this.aktivescmodel.Name;
                global::System.Windows.Controls.Grid grid = new global::System.Windows.Controls.Grid();
                global::System.Windows.Controls.ColumnDefinition columnDefinition = new global::System.Windows.Controls.ColumnDefinition();
                global::System.Windows.Controls.ColumnDefinition columnDefinition2 = new global::System.Windows.Controls.ColumnDefinition();
                columnDefinition.Width = new global::System.Windows.GridLength(50.0, global::System.Windows.GridUnitType.Star);
                columnDefinition2.Width = new global::System.Windows.GridLength(50.0, global::System.Windows.GridUnitType.Star);
                grid.ColumnDefinitions.Add(columnDefinition);
                grid.ColumnDefinitions.Add(columnDefinition2);
                global::System.Windows.Controls.RowDefinition rowDefinition = new global::System.Windows.Controls.RowDefinition();
                global::System.Windows.Controls.RowDefinition rowDefinition2 = new global::System.Windows.Controls.RowDefinition();
                global::System.Windows.Controls.RowDefinition rowDefinition3 = new global::System.Windows.Controls.RowDefinition();
                rowDefinition.Height = new global::System.Windows.GridLength(250.0);
                rowDefinition2.Height = new global::System.Windows.GridLength(300.0);
                rowDefinition3.Height = new global::System.Windows.GridLength(300.0);
                grid.RowDefinitions.Add(rowDefinition);
                grid.RowDefinitions.Add(rowDefinition2);
                grid.RowDefinitions.Add(rowDefinition3);
                global::System.Windows.Controls.DataGrid dataGrid = new global::System.Windows.Controls.DataGrid();

                // The Name and Description columns stay frozen while scrolling. Row details come
                // from the TemplateSelector2 resource and are visible only for the selected row.
                dataGrid.FrozenColumnCount = 2;
                dataGrid.Columns.Add(this.AddDataGridTextColumn("Name", 100.0, false, "Name", -1));
                dataGrid.Columns.Add(this.AddDataGridTextColumn("Description", 400.0, false, "Description", -1));
                dataGrid.Columns.Add(this.AddDataGridTextColumn("Factors", 60.0, true, "Factors", 0));
                dataGrid.Columns.Add(this.AddDataGridTextColumn("Type", 100.0, true, "Type", -1));
                dataGrid.FrozenColumnCount = 2;
                dataGrid.RowDetailsTemplateSelector = (global::System.Windows.Controls.DataTemplateSelector)base.Resources["TemplateSelector2"];
                dataGrid.RowDetailsVisibilityMode = global::System.Windows.Controls.DataGridRowDetailsVisibilityMode.VisibleWhenSelected;
                global::System.Windows.Controls.ContextMenu contextMenu = base.FindResource("SCModelsCM") as global::System.Windows.Controls.ContextMenu;
                dataGrid.ContextMenu = contextMenu;
                dataGrid.CanUserAddRows = false;

                this.mySCMData = dataGrid;
                global::System.Windows.Controls.Grid.SetColumn(dataGrid, 0);
                global::System.Windows.Controls.Grid.SetColumnSpan(dataGrid, 2);
                global::System.Windows.Controls.Grid.SetRow(dataGrid, 0);
                grid.Children.Add(dataGrid);
                // The grid is bound to a new collection holding only this model, so each tab shows
                // exactly one row. SelectedIndex 0 then opens its row details.
                global::System.Collections.ObjectModel.ObservableCollection<SCModel> observableCollection = new global::System.Collections.ObjectModel.ObservableCollection<SCModel>();
                observableCollection.Add(this.aktivescmodel);
                dataGrid.AutoGenerateColumns = false;
                tabItem2.Content = grid;
                tabItem2.IsSelected = true;
                dataGrid.ItemsSource = observableCollection;
                dataGrid.SelectedIndex = 0;
                this.TabControl_SCMs.Items.Add(tabItem2);
                // Only the first selected model triggers OnSCMSelect. Later tabs are added and
                // selected but not resized here, though their selection change also reaches
                // TabControl_SCMs_SelChanged.
                if (i == 0)
                {
                    this.OnSCMSelect();
                }
            }
        }

        /// <summary>
        /// Keeps mySCMData pointing at the data grid of the selected tab, then resizes it through
        /// OnSCMSelect. With no tab selected, it falls back to OnProjectOpen.
        /// </summary>
        private void TabControl_SCMs_SelChanged(object sender, global::System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (this.TabControl_SCMs.SelectedItem == null)
            {
                this.OnProjectOpen(sender, null);
                return;
            }
            global::System.Windows.Controls.Grid grid = (global::System.Windows.Controls.Grid)(this.TabControl_SCMs.SelectedItem as global::System.Windows.Controls.TabItem).Content;
            if (grid == null)
            {
                return;
            }
            for (int i = 0; i < grid.Children.Count; i++)
            {
                global::System.Windows.Controls.DataGrid dataGrid = grid.Children[i] as global::System.Windows.Controls.DataGrid;
                if (dataGrid != null)
                {
                    this.mySCMData = dataGrid;
                }
            }
            this.OnSCMSelect();
        }

        /// <summary>
        /// Renames one signal correction model through the Question dialog and refuses a
        /// multi-selection. Here the group is edited as free text, unlike the combo box used for
        /// transfer models.
        /// </summary>
        private void OnSCModelRename(object sender, global::System.EventArgs e)
        {
            if (this.myProjectSCModels.SelectedItem is SCModel)
            {
                if (this.myProjectSCModels.SelectedItems.Count > 1)
                {
                    this.ShowMessageAsync("Warning", "Please select only one signal correction model to rename.", MessageDialogStyle.Affirmative, null);
                    return;
                }
                foreach (object obj in this.myProjectSCModels.SelectedItems)
                {
                    SCModel scmodel = (SCModel)obj;
                    Question question = new Question();
                    question.SkipLbL.Content = "Name:";
                    question.mySkip.Visibility = global::System.Windows.Visibility.Hidden;
                    question.myName.Visibility = global::System.Windows.Visibility.Visible;
                    question.myName.Text = scmodel.Name;
                    question.StartLbL.Content = "Description:";
                    question.myStart.Visibility = global::System.Windows.Visibility.Hidden;
                    question.myID.Visibility = global::System.Windows.Visibility.Visible;
                    question.myID.Text = scmodel.Description;
                    question.GroupLbL.Visibility = global::System.Windows.Visibility.Visible;
                    question.myGroup.Visibility = global::System.Windows.Visibility.Visible;
                    question.myGroup.Text = scmodel.Group;
                    question.Title = "Rename model";
                    if (question.ShowDialog().GetValueOrDefault())
                    {
                        scmodel.Name = question.myName.Text;
                        scmodel.Description = question.myID.Text;
                        scmodel.Group = question.myGroup.Text;
                    }
                    else
                    {
                        OnInformation("Renaming aborted.");
                    }
                }
                // Refresh redraws the project list so that the edited properties show without
                // rebinding.
                this.myProjectSCModels.Items.Refresh();
                return;
            }
            else
            {
                OnInformation("No signal correction model selected.");
            }
        }

        private void OnSCModelRemove(object sender, global::System.EventArgs e)
        {
            this.OnSCModelRemove();
        }

        /// <summary>
        /// Asks, one model at a time, whether each selected signal correction model should be
        /// removed. Each confirmed removal is logged in history. Because the method is async void,
        /// the caller returns at the first dialog.
        /// </summary>
        private async void OnSCModelRemove()
        {
            // The selection is copied first, so the loop runs over a fixed list while scmodels
            // shrinks.
            global::System.Collections.ObjectModel.ObservableCollection<SCModel> selectedModels = new global::System.Collections.ObjectModel.ObservableCollection<SCModel>();
            if (this.myProjectSCModels.SelectedItem is SCModel)
            {
                foreach (object obj in this.myProjectSCModels.SelectedItems)
                {
                    SCModel scmodel = (SCModel)obj;
                    selectedModels.Add(scmodel);
                }
                for (int i = 0; i < selectedModels.Count; i++)
                {
                    MetroDialogSettings mySettings = new MetroDialogSettings
                    {
                        AffirmativeButtonText = "Yes",
                        NegativeButtonText = "No"
                    };
                    string outt = "Shall the model '" + selectedModels.ElementAt(i).Name + "' be removed permanently from the project?";
                    MessageDialogResult res = await this.ShowMessageAsync(selectedModels.ElementAt(i).Name, outt, MessageDialogStyle.AffirmativeAndNegative, mySettings);
                    if (res == MessageDialogResult.Affirmative)
                    {
                        SCModel modelToDelete = selectedModels.ElementAt(i);
                        this.scmodels.Remove(modelToDelete);
                        // The history entry records the model name, the action text, key[0] and
                        // key[1] joined by a dot, and the current Windows user name.
                        Message msg = new Message(modelToDelete.Name, "", "", "removed signal correction model " + modelToDelete.Name, this.key[0] + "." + this.key[1], global::System.Environment.UserName);
                        this.history.Add(msg);
                    }
                }
                return;
            }
            else
            {
                OnInformation("No signal correction model selected.");
            }
        }

        private void OnSCModelEdit(object sender, global::System.EventArgs e)
        {
            this.OnSCModelEdit();
        }

        /// <summary>
        /// Moves keyboard focus to the selected model's cell in column 1 so it can be edited.
        /// GetCellContent returns null for a row that has not been generated, and then nothing
        /// happens.
        /// </summary>
        private void OnSCModelEdit()
        {
            if (this.myProjectSCModels.SelectedItem is SCModel)
            {
                global::System.Windows.FrameworkElement cellContent = this.myProjectSCModels.Columns[1].GetCellContent(this.myProjectSCModels.SelectedItem);
                global::System.Windows.Controls.DataGridCell dataGridCell = ((cellContent != null) ? cellContent.Parent : null) as global::System.Windows.Controls.DataGridCell;
                if (dataGridCell != null)
                {
                    dataGridCell.Focus();
                    return;
                }
            }
            else
            {
                OnInformation("No signal correction model selected.");
            }
        }

        private void OnSCModelCopy(object sender, global::System.EventArgs e)
        {
            this.OnSCModelCopy();
        }

        /// <summary>
        /// Appends a deep copy of each selected signal correction model made through Accord's
        /// serializer, so the copy shares no arrays with its source. The copy's name gets " (Copy)"
        /// appended.
        /// </summary>
        private void OnSCModelCopy()
        {
            global::System.Collections.ObjectModel.ObservableCollection<SCModel> selectedModels = new global::System.Collections.ObjectModel.ObservableCollection<SCModel>();
            if (this.myProjectSCModels.SelectedItem is SCModel)
            {
                foreach (object obj in this.myProjectSCModels.SelectedItems)
                {
                    SCModel scmodel = (SCModel)obj;
                    selectedModels.Add(scmodel);
                }
                for (int i = 0; i < selectedModels.Count; i++)
                {
                    this.scmodels.Add(global::Accord.IO.Serializer.DeepClone<SCModel>(selectedModels.ElementAt(i)));
                    this.scmodels.ElementAt(this.scmodels.Count - 1).Name = this.scmodels.ElementAt(this.scmodels.Count - 1).Name + " (Copy)";
                    // The new UID is built from the current time, the copy's name (which already
                    // ends in " (Copy)"), "-" and key[1], so it differs from the source's UID.
                    this.scmodels.ElementAt(this.scmodels.Count - 1).UID = string.Concat(new string[]
                    {
                        string.Format("{0:yyyyMMdd-HHmmss-}", DateTime.Now),
                        this.scmodels.ElementAt(this.scmodels.Count - 1).Name,
                        "-",
                        this.key[1]
                    });
                }
                return;
            }
            else
            {
                OnInformation("No signal correction model selected.");
            }
        }

        private void OnSCModelUnselect(object sender, global::System.EventArgs e)
        {
            this.OnSCModelUnselect();
        }

        /// <summary>
        /// Clears the project list selection. Any exception from UnselectAll is ignored.
        /// </summary>
        private void OnSCModelUnselect()
        {
            try
            {
                this.myProjectSCModels.UnselectAll();
            }
            catch (global::System.Exception)
            {
            }
        }

        /// <summary>
        /// Forwards the event to the parameterless overload of the same name.
        /// </summary>
        private void OnProjectFiltersMouseUp(object sender, global::System.EventArgs e)
        {
            this.OnProjectFiltersMouseUp();
        }

    }
}

/*
 * Handles the progress and completion events of a background validation run in the main window,
 * plus the handlers behind its option panels. Each progress report reads the latest tab-separated
 * output line from nmdl3.woutput into a data grid of up to 30 rows. It also updates the progress
 * bar and taskbar and rewrites the timing estimates, then empties woutput. On completion, each
 * returned model is matched by name to an spc.const_name entry and validated against the selected
 * Serie. Validations run over the whole serie, per sample Id and per factor range, and the results
 * are logged to history and passed to ShowNewValidations. The kernel and mode handlers only toggle
 * control states and set project.Mode.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Speech.Synthesis;
using System.Windows;
using FontWeights = System.Windows.FontWeights;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;


namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        # region class methods

        /// <summary>
        /// Runs for each progress report; e.ProgressPercentage is used as a sample count compared
        /// against all, not as a percent.
        /// </summary>
        private void worker22_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            int i = e.ProgressPercentage;

            // The window's bar takes raw counts up to all, while the taskbar below needs a 0–1
            // fraction: i = 45 with all = 90 gives 0.5.
            pb.Maximum = all;
            pb.Value = i;

            int j = i;
            TaskbarItemInfo.ProgressValue = (double) e.ProgressPercentage / (double) all;
            myTextGrid2.Visibility = Visibility.Visible;

            string[] tokens = nmdl3.woutput.Split('\t');

            // Clears the rows at i = 1, 31, 61 and so on, so the grid shows only the current block
            // of up to 30 lines.
            if ((i - 1) % 30 == 0) // === DataGrid ===
            {
                llist.Clear();
            }

            // Newlines are stripped before splitting, and output without any tab splits into a
            // single token and is not added as a row.
            var tokens2 = nmdl3.woutput.Replace("\n", "").Split('\t');
            if (tokens2.Length != 1) llist.Add(tokens2);
            // Resetting ItemsSource to null first forces the grid to rebind, because llist is the
            // same list object on every pass.
            myDGBlock.ItemsSource = null;
            myDGBlock.AutoGenerateColumns = false;
            myDGBlock.ItemsSource = llist;

            // For each report below 10, the start time is reset and the header labels plus the
            // start time are added again. Later estimates therefore count from the last such
            // report.
            if (i < 10)
            {
                startdt = DateTime.Now;

                var textBox = new TextBox();
                Grid.SetColumn(textBox, 0);
                Grid.SetRow(textBox, 0);
                textBox.Text = "Start:";
                textBox.FontWeight = FontWeights.Bold;
                myTextGrid2.Children.Add(textBox);

                var textBox2 = new TextBox();
                Grid.SetColumn(textBox2, 1);
                Grid.SetRow(textBox2, 0);
                textBox2.Text = "Time per sample:";
                textBox2.FontWeight = FontWeights.Bold;
                myTextGrid2.Children.Add(textBox2);

                var textBox4 = new TextBox();
                Grid.SetColumn(textBox4, 2);
                Grid.SetRow(textBox4, 0);
                textBox4.Text = "Estimated end time:";
                textBox4.FontWeight = FontWeights.Bold;
                myTextGrid2.Children.Add(textBox4);

                var textBox3 = new TextBox();
                Grid.SetColumn(textBox3, 0);
                Grid.SetRow(textBox3, 1);
                textBox3.Text = startdt.ToShortTimeString();
                textBox3.FontWeight = FontWeights.Bold;
                myTextGrid2.Children.Add(textBox3);
            }

            // Estimates are refreshed on each of the first ten reports and then on every tenth
            // one.
            if (i < 10 || i % 10 == 0)
            {
                // Once the grid holds more than six children, the two children from index 6 on are
                // removed before two new value boxes are appended. From then on, the child count
                // stays the same.
                if (myTextGrid2.Children.Count > 6) myTextGrid2.Children.RemoveRange(6, 2);

                var textBox2 = new TextBox();
                Grid.SetColumn(textBox2, 1);
                Grid.SetRow(textBox2, 1);
                // Divides by i + 1 so that i = 0 does not divide by zero. For example, 50 s
                // elapsed at i = 9 gives 5.0 s per sample, and with all = 120 the end estimate is
                // startdt plus 600 s.
                double time = (DateTime.Now - startdt).TotalSeconds / (i + 1);
                textBox2.Text = time.ToString("N1") + " s";
                textBox2.FontWeight = FontWeights.Bold;
                myTextGrid2.Children.Add(textBox2);

                var textBox4 = new TextBox();
                Grid.SetColumn(textBox4, 2);
                Grid.SetRow(textBox4, 1);
                textBox4.Text = startdt.AddSeconds(time * all).ToShortTimeString() ?? "";
                textBox4.FontWeight = FontWeights.Bold;
                myTextGrid2.Children.Add(textBox4);
            }

            // Clears the consumed output so the next report starts from an empty string.
            nmdl3.woutput = "";
        }

        /// <summary>
        /// Runs once when the worker finishes; it resets progress, then handles an error, a user
        /// stop or a set of validated models.
        /// </summary>
        private void worker22_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Progress is reset before the error check, so both bars return to zero even when the
            // method throws.
            pb.Value = 0;
            TaskbarItemInfo.ProgressValue = 0;

            DateTime enddt = DateTime.Now;

            // A worker error is reported through OnError and then rethrown wrapped, so nothing
            // after this block runs in that case.
            if (e.Error != null)
            {
                OnError(e.Error.Message);
                throw new Exception("Operation failed", e.Error);
            }

            myTextBlock.Visibility = Visibility.Hidden;
            ClearScreen();

            // Any one of three signals counts as a stop: the result text "stopped", nmdl3.stopped
            // or the window's own stopped flag.
            if (e.Result.ToString() == "stopped" || nmdl3.stopped || stopped)
            {
                OnInformation("Calculation stopped by user");
                myTC_ValidationOutputLeft.Visibility = Visibility.Visible;

                OnValidationOpen();
            }
            else
            {
                // Otherwise the result must be the collection of models the worker produced; entry
                // i lines up with nmdl3.nameeqa[i].
                var ns = (ObservableCollection<LOCALModel>) e.Result;
                if (EmailNotification.IsChecked.GetValueOrDefault())
                {
                    DialogManager.ShowMessageAsync(this, "Information",
                        "Email notification not implemented yet");
                }

                for (var i = 0; i < ns.Count; i++)
                {
                   
                    // Index stays -1 unless some spc.const_name entry matches this model's nameeqa
                    // name; a model with no match gets no validations.
                    int index = -1;

                    wns = spc.ns;

                    var validation = new Validation();

                    // The group label for every model uses the first model's Group.
                    validation.Group = "LOCAL mdels in set '" + ns.ElementAt(0).Group + "'";
                    // The loop has no break, so the last matching j wins. The exact match always
                    // applies, and the case-insensitive match applies only with NotCaseSensitive.
                    // The letter-swap rules apply only with PETER, so with PETER set, "Fax"
                    // matches "fac" because x becomes c.
                    for (var j = 0; j < spc.nc; j++)
                    {
                        if (spc.const_name[j] == nmdl3.nameeqa[i]) index = j;
                        else if (spc.const_name[j].ToLower() == nmdl3.nameeqa[i].ToLower() && NotCaseSensitive)
                            index = j;
                        else if ((spc.const_name[j].ToLower().Replace('x', 'c') == nmdl3.nameeqa[i].ToLower().Replace('x', 'c')) && PETER) index = j;
                        else if (spc.const_name[j].ToLower().Replace("tm", "dm") ==
                                 nmdl3.nameeqa[i].ToLower().Replace("tm", "dm") && PETER) index = j;
                        else if (spc.const_name[j].ToLower().Replace("xs", "st") ==
                                 nmdl3.nameeqa[i].ToLower().Replace("xs", "st") && PETER) index = j;
                        else if (spc.const_name[j].ToLower().Replace("xz", "su") ==
                                 nmdl3.nameeqa[i].ToLower().Replace("xz", "su") && PETER) index = j;
                        else if (spc.const_name[j].ToLower().Replace("gb", "gp") ==
                                 nmdl3.nameeqa[i].ToLower().Replace("gb", "gp") && PETER) index = j;
                    }

                    if (index > -1)
                    {
                        // A null from CalculateValidation means no result for this model, and then
                        // no overall or per-Id entry is added.
                        if (CalculateValidation(validation, (Valseries.SelectedItem as Serie).samples, index,
                            i, nmdl3, 0, ns[i], null) != null)
                        {
                            validation.SampleSet = Valseries.SelectedItem as Serie;
                            validation.Serie = (Valseries.SelectedItem as Serie).Name;
                            validation.Name = ns.ElementAt(i).Name;
                      
                            // The position is taken before the Add below, so it equals the entry's
                            // 1-based place in newValidations.
                            validation.Position = newValidations.Count + 1;

                            var msg = new Message(ns.ElementAt(i).Name, ns.ElementAt(i).UID,
                                (Valseries.SelectedItem as Serie).Name,
                                "validated model " + ns.ElementAt(i).Name + " with serie " +
                                (Valseries.SelectedItem as Serie).Name, key[0] + "." + key[1],
                                Environment.UserName);

                            history.Add(msg);
                            // Appends a line like " SerieName (n=12, RMSEP=0.35)" to the model's
                            // Validated text.
                            ns.ElementAt(i).Validated = ns.ElementAt(i).Validated + " " + (Valseries.SelectedItem as Serie).Name + " (n=" + validation.Ns.ToString() + ", RMSEP=" + Math.Round(validation.RMSEP,2).ToString() + ")\n";

                           newValidations.Add(validation);

                           // Collects the distinct sample Ids in the serie; per-Id validations are
                           // made only when there are at least two.
                           var subsets = new HashSet<string>();
                            for (int v = 0; v < validation.SampleSet.Ns; v++)
                            {
                                subsets.Add(validation.SampleSet.samples[v].Id);
                            }

                            if (subsets.Count > 1)
                            {
                                for (int v = 0; v < subsets.Count; v++)
                                {
                                    var validation2 = new Validation();
                                    // The last argument restricts the calculation to samples with
                                    // this Id.
                                    if (CalculateValidation(validation2, (Valseries.SelectedItem as Serie).samples,
                                            index, i, nmdl3, 0, ns[i], subsets.ElementAt(v)) != null)
                                    {
                                        // After the parent was added, newValidations.Count equals
                                        // the parent's Position, so each per-Id entry carries its
                                        // parent's position.
                                        validation2.Position = newValidations.Count;
                                        validation2.Name = ns.ElementAt(i).Name;
                                        validation2.Serie = (Valseries.SelectedItem as Serie).Name;
                                        validation2.Group = subsets.ElementAt(v);
                                        newSubValidations.Add(validation2);
                                    }
                                }
                            }
                        }

                        // Runs for every matched model, even when the overall validation above
                        // returned null. Each start factor j + 1 is paired with each stop factor k
                        // + 1 from 2 up to maxFactor. With maxFactor = 3 this gives (2,2), (2,3)
                        // and (3,3).
                        for (int k = 1; k < nmdl3.maxFactor; k++)
                        {
                            for (int j = 1; j < k + 1; j++)
                            {
                                var validation2 = new Validation();
                                if (CalculateValidation(validation2, (Valseries.SelectedItem as Serie).samples,
                                        index, i, nmdl3, j, k, ns[i], null) != null)
                                {
                                    validation2.Position = newValidations.Count;
                                    validation2.SampleSet = Valseries.SelectedItem as Serie;
                                    validation2.Serie = (Valseries.SelectedItem as Serie).Name;
                                    validation2.Name = ns.ElementAt(i).Name;
                                    validation2.Factors = k + 1;
                                    validation2.Startfactor = j + 1;
                                    // Marks the entry whose start and stop factors equal the
                                    // model's own StartFactor and StopFactor.
                                    if (validation2.Startfactor == ns.ElementAt(i).StartFactor &&
                                        validation2.Factors == ns.ElementAt(i).StopFactor)
                                        validation2.Selected = true;

                                    var msg = new Message(ns.ElementAt(i).Name, ns.ElementAt(i).UID,
                                        (Valseries.SelectedItem as Serie).Name,
                                        "validated model " + ns.ElementAt(i).Name + " with serie " +
                                        (Valseries.SelectedItem as Serie).Name, key[0] + "." + key[1],
                                        Environment.UserName);

                                    history.Add(msg);
                                    // This appends the n and RMSEP of the overall validation
                                    // object, not of the factor-range entry.
                                    ns.ElementAt(i).Validated = ns.ElementAt(i).Validated + " " + (Valseries.SelectedItem as Serie).Name + " (n=" + validation.Ns.ToString() + ", RMSEP=" + Math.Round(validation.RMSEP,2).ToString() + ")\n";
                               
                                    newvValidations.Add(validation2);
                                }
                            }
                        }

            
                        // Runs after each matched model, removing the factor list's context menu
                        // and showing its first column.
                        myValFactorList.ContextMenu = null;
                        myValFactorList.Columns[0].Visibility = Visibility.Visible;
                    }
                }
                // Passes a copy of nmdl3.nameeqa together with the first model's Group.
                ShowNewValidations(new List<string>(nmdl3.nameeqa), ns.ElementAt(0).Group);
            }
        }

        /// <summary>
        /// Enables only the sigma input and its label for the Gaussian kernel. The three handlers
        /// below follow the same pattern for their own parameters.
        /// </summary>
        private void OnKernelGaussianClicked(object sender, RoutedEventArgs e)
        {
            mysSigma.IsEnabled = true;
            mysDegree.IsEnabled = false;
            mysPolynom.IsEnabled = false;
            mysLSigma.IsEnabled = false;
            mysAlpha.IsEnabled = false;
            mysB.IsEnabled = false;

            sSigmaLbL.IsEnabled = true;
            sDegreeLbL.IsEnabled = false;
            sPolynomLbL.IsEnabled = false;
            sLSigmaLbL.IsEnabled = false;
            sAlphaLbL.IsEnabled = false;
            sBLbL.IsEnabled = false;
        }

        /// <summary>
        /// The polynomial kernel uses the degree and polynom inputs.
        /// </summary>
        private void OnKernelPolynomialClicked(object sender, RoutedEventArgs e)
        {
            mysSigma.IsEnabled = false;
            mysDegree.IsEnabled = true;
            mysPolynom.IsEnabled = true;
            mysLSigma.IsEnabled = false;
            mysAlpha.IsEnabled = false;
            mysB.IsEnabled = false;

            sSigmaLbL.IsEnabled = false;
            sDegreeLbL.IsEnabled = true;
            sPolynomLbL.IsEnabled = true;
            sLSigmaLbL.IsEnabled = false;
            sAlphaLbL.IsEnabled = false;
            sBLbL.IsEnabled = false;
        }

        /// <summary>
        /// The Laplacian kernel uses only its own sigma input, separate from the Gaussian one.
        /// </summary>
        private void OnKernelLaplacianClicked(object sender, RoutedEventArgs e)
        {
            mysSigma.IsEnabled = false;
            mysDegree.IsEnabled = false;
            mysPolynom.IsEnabled = false;
            mysLSigma.IsEnabled = true;
            mysAlpha.IsEnabled = false;
            mysB.IsEnabled = false;

            sSigmaLbL.IsEnabled = false;
            sDegreeLbL.IsEnabled = false;
            sPolynomLbL.IsEnabled = false;
            sLSigmaLbL.IsEnabled = true;
            sAlphaLbL.IsEnabled = false;
            sBLbL.IsEnabled = false;
        }

        /// <summary>
        /// The sigmoid kernel uses the alpha and B inputs.
        /// </summary>
        private void OnKernelSigmoidClicked(object sender, RoutedEventArgs e)
        {
            mysSigma.IsEnabled = false;
            mysDegree.IsEnabled = false;
            mysPolynom.IsEnabled = false;
            mysLSigma.IsEnabled = false;
            mysAlpha.IsEnabled = true;
            mysB.IsEnabled = true;

            sSigmaLbL.IsEnabled = false;
            sDegreeLbL.IsEnabled = false;
            sPolynomLbL.IsEnabled = false;
            sLSigmaLbL.IsEnabled = false;
            sAlphaLbL.IsEnabled = true;
            sBLbL.IsEnabled = true;
        }

        /// <summary>
        /// Keeps both sets of mode menu items in sync and checks every myDis and myApp option
        /// before storing "DefaultMode".
        /// </summary>
        private void OnDefaultModeClicked(object sender, RoutedEventArgs e)
        {
            DefaultMode.IsChecked = true;
            ISIMode.IsChecked = false;
            ISIOnlyMode.IsChecked = false;
            UCalMode.IsChecked = false;
            myDefaultMode.IsChecked = false;
            ZeroMode.IsChecked = false;

            DefaultMode1.IsChecked = true;
            ISIMode1.IsChecked = false;
            UCalMode1.IsChecked = false;
            myDefaultMode1.IsChecked = false;
            ZeroMode1.IsChecked = false;

            myDisGH.IsChecked = true;
            myAppGH.IsChecked = true;
            myDisNH.IsChecked = true;
            myAppNH.IsChecked = true;
            myDisT2.IsChecked = true;
            myAppT2.IsChecked = true;
            myDisL.IsChecked = true;
            myDisX.IsChecked = true;
            myDisCD.IsChecked = true;
            project.Mode = "DefaultMode";
        }

        /// <summary>
        /// ISIOnlyMode is not cleared here; if it is already checked, the stored mode becomes
        /// "ISIOnlyMode" instead of "ISIMode". Only the GH and NH options stay checked.
        /// </summary>
        private void OnISIModeClicked(object sender, RoutedEventArgs e)
        {
            DefaultMode.IsChecked = false;
            ISIMode.IsChecked = true;
            UCalMode.IsChecked = false;
            myDefaultMode.IsChecked = false;
            ZeroMode.IsChecked = false;
            DefaultMode1.IsChecked = false;
            ISIMode1.IsChecked = true;
            UCalMode1.IsChecked = false;
            myDefaultMode1.IsChecked = false;
            ZeroMode1.IsChecked = false;

            myDisGH.IsChecked = true;
            myAppGH.IsChecked = true;
            myDisNH.IsChecked = true;
            myAppNH.IsChecked = true;
            myDisT2.IsChecked = false;
            myAppT2.IsChecked = false;
            myDisL.IsChecked = false;
            myDisX.IsChecked = false;
            myDisCD.IsChecked = false;
            project.Mode = "ISIMode";
            if (ISIOnlyMode.IsChecked.GetValueOrDefault()) project.Mode = "ISIOnlyMode";
        }

        /// <summary>
        /// Same option set as the ISI mode, but it clears ISIOnlyMode and always stores "UCalMode".
        /// </summary>
        private void OnUCalModeClicked(object sender, RoutedEventArgs e)
        {
            DefaultMode.IsChecked = false;
            ISIMode.IsChecked = false;
            ISIOnlyMode.IsChecked = false;
            UCalMode.IsChecked = true;
            myDefaultMode.IsChecked = false;
            ZeroMode.IsChecked = false;
            DefaultMode1.IsChecked = false;
            ISIMode1.IsChecked = false;
            UCalMode1.IsChecked = true;
            myDefaultMode1.IsChecked = false;
            ZeroMode1.IsChecked = false;

            myDisGH.IsChecked = true;
            myAppGH.IsChecked = true;
            myDisNH.IsChecked = true;
            myAppNH.IsChecked = true;
            myDisT2.IsChecked = false;
            myAppT2.IsChecked = false;
            myDisL.IsChecked = false;
            myDisX.IsChecked = false;
            myDisCD.IsChecked = false;
            project.Mode = "UCalMode";
        }

        /// <summary>
        /// Leaves the myDis and myApp checkboxes as they are, so the user's own selection is kept
        /// under "myMode".
        /// </summary>
        private void OnmyDefaultModeClicked(object sender, RoutedEventArgs e)
        {
            DefaultMode.IsChecked = false;
            ISIMode.IsChecked = false;
            ISIOnlyMode.IsChecked = false;
            UCalMode.IsChecked = false;
            myDefaultMode.IsChecked = true;
            ZeroMode.IsChecked = false;
            DefaultMode1.IsChecked = false;
            ISIMode1.IsChecked = false;
            UCalMode1.IsChecked = false;
            myDefaultMode1.IsChecked = true;
            ZeroMode1.IsChecked = false;
            project.Mode = "myMode";
        }

        /// <summary>
        /// Unchecks every myDis and myApp option.
        /// </summary>
        private void OnZeroModeClicked(object sender, RoutedEventArgs e)
        {
            DefaultMode.IsChecked = false;
            ISIMode.IsChecked = false;
            ISIOnlyMode.IsChecked = false;
            UCalMode.IsChecked = false;
            myDefaultMode.IsChecked = false;
            ZeroMode.IsChecked = true;
            DefaultMode1.IsChecked = false;
            ISIMode1.IsChecked = false;
            UCalMode1.IsChecked = false;
            myDefaultMode1.IsChecked = false;
            ZeroMode1.IsChecked = true;

            myDisGH.IsChecked = false;
            myAppGH.IsChecked = false;
            myDisNH.IsChecked = false;
            myAppNH.IsChecked = false;
            myDisT2.IsChecked = false;
            myAppT2.IsChecked = false;
            myDisL.IsChecked = false;
            myDisX.IsChecked = false;
            myDisCD.IsChecked = false;
            project.Mode = "ZeroMode";
        }

        /// <summary>
        /// Marks the left-button release as handled and re-injects it as a right-button MouseUp
        /// from the same sender. Handlers for a right-button release therefore also react to a left
        /// click.
        /// </summary>
        private void UIElement_OnMouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            var eventArg =
                new MouseButtonEventArgs(Mouse.PrimaryDevice, Environment.TickCount, MouseButton.Right)
                {
                    RoutedEvent = Mouse.MouseUpEvent,
                    Source = sender
                };
            InputManager.Current.ProcessInput(eventArg);
        }
      

        # endregion
    }
}

/*
 * Turns a selection in one of the serie list boxes into the active training or test data of the
 * main window. OnSerieChanged branches on the list that raised the event. The lists lDBList,
 * SCFileList and ANNCFileList resolve the selection to a stored serie, or, for rows under the PCA
 * or PLS header, build a new Serie from that model's scores. The result goes into aktiveserie, and
 * the branch then starts the local, SVM or ANN model setup. The lists lTestList, STFileList and
 * ANNTFileList look up Testserie by name, convert it into tspc and fill their count and
 * description fields. AddGLOCAL_Checked reuses the lDBList branch, and later model calls read
 * whatever aktiveserie, aktivepcamodel, aktiveplsmodel, Testserie and tspc were last set to here.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
namespace GarteTix
{
    /// <summary>
    /// Wechselwirkungslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Runs when the local option is checked. OnNewLOCALModel runs first, then the lDBList
        /// branch of OnSerieChanged re-reads the current selection and calls OnNewLOCALModel again
        /// if aktiveserie is set. Passing null EventArgs works because the handler only forwards e
        /// and never reads it.
        /// </summary>
        private void AddGLOCAL_Checked(object sender, RoutedEventArgs e)
        {
            OnNewLOCALModel();

            OnSerieChanged(lDBList, null);
        }

        /// <summary>
        /// Dispatches by comparing the sender by reference against six list boxes; any other sender
        /// does nothing. The training branches do not clear aktiveserie before their lookup, so a
        /// selection that matches nothing keeps the previous serie. The test branches set Testserie
        /// to null first.
        /// </summary>
        private void OnSerieChanged(object sender, EventArgs e)
        {
            if (sender == lDBList)
            {
                // The header positions split the list into plain series (before pcaHeader), PCA models
                // (between pcaHeader and plsHeader) and PLS models (after plsHeader). The range tests below only work
                // if the PCA header comes before the PLS header. If a header is missing, its index
                // stays -1.
                int pcaHeader = -1, plsHeader = -1;
                // Every item is scanned. If a header text occurs twice, the later index is kept.
                for (int j = 0; j < lDBList.Items.Count; j++)
                {
                    if ((lDBList.Items[j] as string) == "----- [PCA model scores] -----") pcaHeader = j;
                    else if ((lDBList.Items[j] as string) == "----- [PLS model scores] -----") plsHeader = j;
                }
                // A header row is only a label. The selection moves to the collection view's
                // CurrentItem, the handler runs again for that row, and this call returns so the
                // header text is never looked up as a serie.
                if (lDBList.SelectedIndex > -1 && (lDBList.SelectedIndex == pcaHeader || lDBList.SelectedIndex == plsHeader))
                {
                    lDBList.SelectedItem = lDBList.Items.CurrentItem;
                    OnSerieChanged(sender, e);
                    return;
                }
                // With nothing selected the lookups are skipped, but the call to OnNewLOCALModel
                // below still runs for a serie that is already active.
                if (!(lDBList.SelectedItem is null))
                {
                    // Plain series are matched by Name against the full row text. The loop does
                    // not stop at a hit, so with duplicate names the last one wins.
                    for (int j = 0; j < series.Count; j++) { if (series.ElementAt(j).Name == lDBList.SelectedItem.ToString()) { aktiveserie = series.ElementAt(j); } }
                    // Model rows have the form group, " - ", model name; rows without that
                    // separator are treated only as plain series.
                    if ((lDBList.SelectedItem as string).IndexOf(" - ") > -1)
                    {
                        // Splits at the first " - ". For "GroupA - Model1", groupstr is "GroupA"
                        // and st1 is "Model1"; for "G - M - 2", the group is "G" and the name is
                        // "M - 2".
                        string st1 = (lDBList.SelectedItem as string).Substring((lDBList.SelectedItem as string).IndexOf(" - ") + 3), groupstr = (lDBList.SelectedItem as string).Substring(0, (lDBList.SelectedItem as string).IndexOf(" - "));
                        // Rows strictly between the two headers are PCA models. With the PCA
                        // header at 4 and the PLS header at 9, indexes 5 to 8 land here.
                        if (lDBList.SelectedIndex > pcaHeader && lDBList.SelectedIndex < plsHeader)
                        {
                            for (int j = 0; j < pcamodels.Count; j++)
                            {
                                // A model must match both name and group. Each match rebuilds the
                                // serie, so the last matching model ends up in aktivepcamodel and
                                // aktiveserie.
                                if (pcamodels.ElementAt(j).Name == st1 && pcamodels.ElementAt(j).Group == groupstr)
                                {
                                    aktivepcamodel = pcamodels.ElementAt(j);
                                    Serie aktiveserie2 = new Serie();
                                    aktiveserie2.Created = DateTime.Now;
                                    // Each factor becomes one spectral channel. With 3 factors, Sw
                                    // is 1 and Ew and Nw are 3, so every sample's scores are
                                    // handled like a spectrum of 3 points.
                                    aktiveserie2.Sw = 1; aktiveserie2.Ew = aktivepcamodel.factors.Count; aktiveserie2.Nw = aktivepcamodel.factors.Count;
                                    aktiveserie2.Mn = aktivepcamodel.Mn;
                                    aktiveserie2.Name = "Autocreated " + aktivepcamodel.Name + " (PCA scores)"; aktiveserie2.Description = "PCA scores from " + aktivepcamodel.UID; aktiveserie2.UID = aktivepcamodel.UID;
                                    // New Constituent objects are filled with the model's name,
                                    // unit and active flag, so the generated serie does not hold
                                    // the model's own constituent instances.
                                    for (int k = 0; k < aktivepcamodel.constituents.Count; k++)
                                    {
                                        Constituent c = new Constituent();
                                        c.Name = aktivepcamodel.constituents.ElementAt(k).Name; c.Unit = aktivepcamodel.constituents.ElementAt(k).Unit; c.Active = aktivepcamodel.constituents.ElementAt(k).Active;
                                        aktiveserie2.constituents.Add(c);
                                    }
                                    for (int k = 0; k < aktivepcamodel.samples.Count; k++)
                                    {
                                        Sample s = new Sample();
                                        s.Name = aktivepcamodel.samples.ElementAt(k).Name; s.Id = aktivepcamodel.samples.ElementAt(k).Id;
                                        // Spect[l] is the score of sample k on factor l, so every
                                        // factor's score list needs at least one value per sample,
                                        // in sample order.
                                        s.Spect = new float[aktivepcamodel.factors.Count]; for (int l = 0; l < aktivepcamodel.factors.Count; l++) s.Spect[l] = (float)aktivepcamodel.factors.ElementAt(l).Scores.ElementAt(k);
                                        // All lab values of the sample are copied as floats. The
                                        // array length is taken from the first sample's lab count.
                                        s.Lab = new float[aktivepcamodel.samples.ElementAt(0).Labs.Length]; for (int l = 0; l < aktivepcamodel.samples.ElementAt(k).Labs.Length; l++) s.Lab[l] = (float)aktivepcamodel.samples.ElementAt(k).Labs.ElementAt(l);
                                        aktiveserie2.samples.Add(s);
                                    }

                                    // The generated serie replaces any serie the name lookup above
                                    // may have found.
                                    aktiveserie = aktiveserie2;
                                }
                            }
                        }
                        else if (lDBList.SelectedIndex > plsHeader)
                        {
                            // Rows after the PLS header are PLS models. If there is no PLS header,
                            // plsHeader is -1, so any separator row not taken by the PCA test
                            // reaches this branch.
                            for (int j = 0; j < plsmodels.Count; j++)
                            {
                                if (plsmodels.ElementAt(j).Name == st1 && plsmodels.ElementAt(j).Group == groupstr)
                                {
                                    aktiveplsmodel = plsmodels.ElementAt(j);
                                    Serie aktiveserie2 = new Serie();
                                    aktiveserie2.Created = DateTime.Now;
                                    // Channels are set up as in the PCA case: one channel per
                                    // factor, from 1 to the factor count.
                                    aktiveserie2.Sw = 1; aktiveserie2.Ew = aktiveplsmodel.factors.Count; aktiveserie2.Nw = aktiveplsmodel.factors.Count;
                                    aktiveserie2.Mn = aktiveplsmodel.Mn;
                                    // Here the model name gets only a " (PLS scores)" suffix, and
                                    // the "Autocreated" marker goes into the description.
                                    aktiveserie2.Name = aktiveplsmodel.Name + " (PLS scores)"; aktiveserie2.Description = "Autocreated PLS scores from " + aktiveplsmodel.UID; aktiveserie2.UID = aktiveplsmodel.UID;
                                    // The serie gets a single active constituent, named after the
                                    // model and carrying the model's unit.
                                    Constituent c1 = new Constituent();
                                    c1.Name = aktiveplsmodel.Name; c1.Unit = aktiveplsmodel.Unit; c1.Active = true;
                                    aktiveserie2.constituents.Add(c1);
                                    for (int k = 0; k < aktiveplsmodel.samples.Count; k++)
                                    {
                                        Sample s = new Sample();
                                        s.Name = aktiveplsmodel.samples.ElementAt(k).Name; s.Id = aktiveplsmodel.samples.ElementAt(k).Id;
                                        s.Spect = new float[aktiveplsmodel.factors.Count]; for (int l = 0; l < aktiveplsmodel.factors.Count; l++) s.Spect[l] = (float)aktiveplsmodel.factors.ElementAt(l).Scores.ElementAt(k);
                                        // Lab[0] takes the lab value whose Constituents entry
                                        // equals the model name. With no match it stays 0, and
                                        // with several matches the last one wins; Constituents
                                        // must be at least as long as Labs.
                                        s.Lab = new float[1]; for (int l = 0; l < aktiveplsmodel.samples.ElementAt(k).Labs.Length; l++) if (aktiveplsmodel.samples.ElementAt(k).Constituents[l] == aktiveplsmodel.Name) s.Lab[0] = (float)aktiveplsmodel.samples.ElementAt(k).Labs.ElementAt(l);
                                        aktiveserie2.samples.Add(s);
                                    }

                                    // l_db is cleared only on this PLS path, just before the built
                                    // serie becomes active.
                                    l_db.Clear();
                                    aktiveserie = aktiveserie2;
                                }
                            }
                        }
                    }
                }
                // OnNewLOCALModel runs whenever some serie is active, even if this selection did
                // not change it.
                if (aktiveserie != null)
                {
                    OnNewLOCALModel();
                }
            }
            else if (sender == SCFileList)
            {
                // The same header scan as for lDBList, applied to the SVM training list.
                int pcaHeader = -1, plsHeader = -1;
                for (int j = 0; j < SCFileList.Items.Count; j++)
                {
                    if ((SCFileList.Items[j] as string) == "----- [PCA model scores] -----") pcaHeader = j;
                    else if ((SCFileList.Items[j] as string) == "----- [PLS model scores] -----") plsHeader = j;
                }
                // The header row is skipped the same way: the selection moves to CurrentItem and
                // the handler is re-entered.
                if (SCFileList.SelectedIndex > -1 && (SCFileList.SelectedIndex == pcaHeader || SCFileList.SelectedIndex == plsHeader))
                {
                    SCFileList.SelectedItem = SCFileList.Items.CurrentItem;
                    OnSerieChanged(sender, e);
                    return;
                }
                if (!(SCFileList.SelectedItem is null))
                {
                    // Last name match wins; on no match the earlier aktiveserie is kept.
                    for (int j = 0; j < series.Count; j++) { if (series.ElementAt(j).Name == SCFileList.SelectedItem.ToString()) { aktiveserie = series.ElementAt(j); } }
                    if ((SCFileList.SelectedItem as string).IndexOf(" - ") > -1)
                    {
                        // "GroupA - Model1" gives groupstr "GroupA" and st1 "Model1", split at the
                        // first separator.
                        string st1 = (SCFileList.SelectedItem as string).Substring((SCFileList.SelectedItem as string).IndexOf(" - ") + 3), groupstr = (SCFileList.SelectedItem as string).Substring(0, (SCFileList.SelectedItem as string).IndexOf(" - "));
                        if (SCFileList.SelectedIndex > pcaHeader && SCFileList.SelectedIndex < plsHeader)
                        {
                            for (int j = 0; j < pcamodels.Count; j++)
                            {
                                if (pcamodels.ElementAt(j).Name == st1 && pcamodels.ElementAt(j).Group == groupstr)
                                {
                                    aktivepcamodel = pcamodels.ElementAt(j);
                                    Serie aktiveserie2 = new Serie();
                                    aktiveserie2.Created = DateTime.Now;
                                    aktiveserie2.Sw = 1; aktiveserie2.Ew = aktivepcamodel.factors.Count; aktiveserie2.Nw = aktivepcamodel.factors.Count;
                                    aktiveserie2.Mn = aktivepcamodel.Mn;
                                    // PCA serie naming and layout match the lDBList branch: one
                                    // channel per factor.
                                    aktiveserie2.Name = "Autocreated " + aktivepcamodel.Name + " (PCA scores)"; aktiveserie2.Description = "PCA scores from " + aktivepcamodel.UID; aktiveserie2.UID = aktivepcamodel.UID;
                                    for (int k = 0; k < aktivepcamodel.constituents.Count; k++)
                                    {
                                        Constituent c = new Constituent();
                                        c.Name = aktivepcamodel.constituents.ElementAt(k).Name; c.Unit = aktivepcamodel.constituents.ElementAt(k).Unit; c.Active = aktivepcamodel.constituents.ElementAt(k).Active;
                                        aktiveserie2.constituents.Add(c);
                                    }
                                    for (int k = 0; k < aktivepcamodel.samples.Count; k++)
                                    {
                                        Sample s = new Sample();
                                        s.Name = aktivepcamodel.samples.ElementAt(k).Name; s.Id = aktivepcamodel.samples.ElementAt(k).Id;
                                        s.Spect = new float[aktivepcamodel.factors.Count]; for (int l = 0; l < aktivepcamodel.factors.Count; l++) s.Spect[l] = (float)aktivepcamodel.factors.ElementAt(l).Scores.ElementAt(k);
                                        // Lab array sized by the first sample's lab count, values
                                        // copied from sample k.
                                        s.Lab = new float[aktivepcamodel.samples.ElementAt(0).Labs.Length]; for (int l = 0; l < aktivepcamodel.samples.ElementAt(k).Labs.Length; l++) s.Lab[l] = (float)aktivepcamodel.samples.ElementAt(k).Labs.ElementAt(l);

                                        aktiveserie2.samples.Add(s);
                                    }
                                    aktiveserie = aktiveserie2;
                                }
                            }
                        }
                        else if (SCFileList.SelectedIndex > plsHeader)
                        {
                            for (int j = 0; j < plsmodels.Count; j++)
                            {
                                if (plsmodels.ElementAt(j).Name == st1 && plsmodels.ElementAt(j).Group == groupstr)
                                {
                                    aktiveplsmodel = plsmodels.ElementAt(j);
                                    Serie aktiveserie2 = new Serie();
                                    aktiveserie2.Created = DateTime.Now;
                                    aktiveserie2.Sw = 1; aktiveserie2.Ew = aktiveplsmodel.factors.Count; aktiveserie2.Nw = aktiveplsmodel.factors.Count;
                                    aktiveserie2.Mn = aktiveplsmodel.Mn;
                                    // PLS naming matches the lDBList branch: the "Autocreated"
                                    // marker is in the description.
                                    aktiveserie2.Name = aktiveplsmodel.Name + " (PLS scores)"; aktiveserie2.Description = "Autocreated PLS scores from " + aktiveplsmodel.UID; aktiveserie2.UID = aktiveplsmodel.UID;
                                    Constituent c1 = new Constituent();
                                    c1.Name = aktiveplsmodel.Name; c1.Unit = aktiveplsmodel.Unit; c1.Active = true;
                                    aktiveserie2.constituents.Add(c1);
                                    for (int k = 0; k < aktiveplsmodel.samples.Count; k++)
                                    {
                                        Sample s = new Sample();
                                        s.Name = aktiveplsmodel.samples.ElementAt(k).Name; s.Id = aktiveplsmodel.samples.ElementAt(k).Id;
                                        s.Spect = new float[aktiveplsmodel.factors.Count]; for (int l = 0; l < aktiveplsmodel.factors.Count; l++) s.Spect[l] = (float)aktiveplsmodel.factors.ElementAt(l).Scores.ElementAt(k);
                                        // The single lab value is taken from the entry whose
                                        // constituent equals the model name, or stays 0.
                                        s.Lab = new float[1]; for (int l = 0; l < aktiveplsmodel.samples.ElementAt(k).Labs.Length; l++) if (aktiveplsmodel.samples.ElementAt(k).Constituents[l] == aktiveplsmodel.Name) s.Lab[0] = (float)aktiveplsmodel.samples.ElementAt(k).Labs.ElementAt(l);
                                        aktiveserie2.samples.Add(s);
                                    }

                                    // l_db is cleared here as in the local branch before the PLS
                                    // serie is activated.
                                    l_db.Clear();
                                    aktiveserie = aktiveserie2;
                                }
                            }
                        }
                    }
                }
                // Unlike the local branch, this returns early with no active serie; otherwise the
                // SVM model setup starts.
                if (aktiveserie is null)
                    return;
                OnNewSVMModel();
            }
            else if (sender == ANNCFileList)
            {
                // The same header scan for the ANN training list.
                int pcaHeader = -1, plsHeader = -1;
                for (int j = 0; j < ANNCFileList.Items.Count; j++)
                {
                    if ((ANNCFileList.Items[j] as string) == "----- [PCA model scores] -----") pcaHeader = j;
                    else if ((ANNCFileList.Items[j] as string) == "----- [PLS model scores] -----") plsHeader = j;
                }
                // Header rows are skipped by moving the selection to CurrentItem and re-entering.
                if (ANNCFileList.SelectedIndex > -1 && (ANNCFileList.SelectedIndex == pcaHeader || ANNCFileList.SelectedIndex == plsHeader))
                {
                    ANNCFileList.SelectedItem = ANNCFileList.Items.CurrentItem;
                    OnSerieChanged(sender, e);
                    return;
                }
                if (!(ANNCFileList.SelectedItem is null))
                {
                    // Last name match wins; on no match the previous aktiveserie stays.
                    for (int j = 0; j < series.Count; j++) { if (series.ElementAt(j).Name == ANNCFileList.SelectedItem.ToString()) { aktiveserie = series.ElementAt(j); } }
                    if ((ANNCFileList.SelectedItem as string).IndexOf(" - ") > -1)
                    {
                        // Group and model name are split at the first " - ".
                        string st1 = (ANNCFileList.SelectedItem as string).Substring((ANNCFileList.SelectedItem as string).IndexOf(" - ") + 3), groupstr = (ANNCFileList.SelectedItem as string).Substring(0, (ANNCFileList.SelectedItem as string).IndexOf(" - "));
                        if (ANNCFileList.SelectedIndex > pcaHeader && ANNCFileList.SelectedIndex < plsHeader)
                        {
                            for (int j = 0; j < pcamodels.Count; j++)
                            {
                                if (pcamodels.ElementAt(j).Name == st1 && pcamodels.ElementAt(j).Group == groupstr)
                                {
                                    aktivepcamodel = pcamodels.ElementAt(j);
                                    Serie aktiveserie2 = new Serie();
                                    aktiveserie2.Created = DateTime.Now;
                                    aktiveserie2.Sw = 1; aktiveserie2.Ew = aktivepcamodel.factors.Count; aktiveserie2.Nw = aktivepcamodel.factors.Count;
                                    aktiveserie2.Mn = aktivepcamodel.Mn;
                                    // PCA scores become a serie with one channel per factor, as in
                                    // the other branches.
                                    aktiveserie2.Name = "Autocreated " + aktivepcamodel.Name + " (PCA scores)"; aktiveserie2.Description = "PCA scores from " + aktivepcamodel.UID; aktiveserie2.UID = aktivepcamodel.UID;
                                    for (int k = 0; k < aktivepcamodel.constituents.Count; k++)
                                    {
                                        Constituent c = new Constituent();
                                        c.Name = aktivepcamodel.constituents.ElementAt(k).Name; c.Unit = aktivepcamodel.constituents.ElementAt(k).Unit; c.Active = aktivepcamodel.constituents.ElementAt(k).Active;
                                        aktiveserie2.constituents.Add(c);
                                    }
                                    for (int k = 0; k < aktivepcamodel.samples.Count; k++)
                                    {
                                        Sample s = new Sample();
                                        s.Name = aktivepcamodel.samples.ElementAt(k).Name; s.Id = aktivepcamodel.samples.ElementAt(k).Id;
                                        s.Spect = new float[aktivepcamodel.factors.Count]; for (int l = 0; l < aktivepcamodel.factors.Count; l++) s.Spect[l] = (float)aktivepcamodel.factors.ElementAt(l).Scores.ElementAt(k);
                                        // Labs are copied per sample, with the array sized by the
                                        // first sample's lab count.
                                        s.Lab = new float[aktivepcamodel.samples.ElementAt(0).Labs.Length]; for (int l = 0; l < aktivepcamodel.samples.ElementAt(k).Labs.Length; l++) s.Lab[l] = (float)aktivepcamodel.samples.ElementAt(k).Labs.ElementAt(l);
                                        aktiveserie2.samples.Add(s);
                                    }
                                    aktiveserie = aktiveserie2;
                                }
                            }
                        }
                        else if (ANNCFileList.SelectedIndex > plsHeader)
                        {
                            for (int j = 0; j < plsmodels.Count; j++)
                            {
                                if (plsmodels.ElementAt(j).Name == st1 && plsmodels.ElementAt(j).Group == groupstr)
                                {
                                    aktiveplsmodel = plsmodels.ElementAt(j);
                                    Serie aktiveserie2 = new Serie();
                                    aktiveserie2.Created = DateTime.Now;
                                    aktiveserie2.Sw = 1; aktiveserie2.Ew = aktiveplsmodel.factors.Count; aktiveserie2.Nw = aktiveplsmodel.factors.Count;
                                    aktiveserie2.Mn = aktiveplsmodel.Mn;
                                    // In this branch the PLS serie name carries the "Autocreated"
                                    // prefix and the description does not, unlike the local and
                                    // SVM branches.
                                    aktiveserie2.Name = "Autocreated " + aktiveplsmodel.Name + " (PLS scores)"; aktiveserie2.Description = "PLS scores from " + aktiveplsmodel.UID; aktiveserie2.UID = aktiveplsmodel.UID;
                                    Constituent c1 = new Constituent();
                                    c1.Name = aktiveplsmodel.Name; c1.Unit = aktiveplsmodel.Unit; c1.Active = true;
                                    aktiveserie2.constituents.Add(c1);
                                    for (int k = 0; k < aktiveplsmodel.samples.Count; k++)
                                    {
                                        Sample s = new Sample();
                                        s.Name = aktiveplsmodel.samples.ElementAt(k).Name; s.Id = aktiveplsmodel.samples.ElementAt(k).Id;
                                        s.Spect = new float[aktiveplsmodel.factors.Count]; for (int l = 0; l < aktiveplsmodel.factors.Count; l++) s.Spect[l] = (float)aktiveplsmodel.factors.ElementAt(l).Scores.ElementAt(k);
                                        // Lab[0] holds the value for the constituent named like
                                        // the model, and 0 if none matches.
                                        s.Lab = new float[1]; for (int l = 0; l < aktiveplsmodel.samples.ElementAt(k).Labs.Length; l++) if (aktiveplsmodel.samples.ElementAt(k).Constituents[l] == aktiveplsmodel.Name) s.Lab[0] = (float)aktiveplsmodel.samples.ElementAt(k).Labs.ElementAt(l);
                                        aktiveserie2.samples.Add(s);
                                    }

                                    // l_db is cleared before the PLS serie becomes active.
                                    l_db.Clear();
                                    aktiveserie = aktiveserie2;
                                }
                            }
                        }
                    }
                }
                // Returns when no serie is active; otherwise the ANN model setup starts.
                if (aktiveserie is null)
                    return;
                OnNewANNModel();
            }

            else if (sender == lTestList)
            {
                // Testserie is cleared first. With no selection, SelectedItem?.ToString() gives
                // null, which matches no name, so Testserie stays null and the handler returns.
                Testserie = null;
                for (int j = 0; j < series.Count; j++) { if (series.ElementAt(j).Name == lTestList.SelectedItem?.ToString()) { Testserie = series.ElementAt(j); } }
                if (Testserie is null)
                {
                    return;
                }
                // The test serie is converted by Serie2spc and kept in tspc for the later
                // prediction.
                tspc = Serie2spc(Testserie);
                // If the test serie has the same name as the training serie, it is a self
                // prediction. The count field is blanked and the quote controls are shown.
                if (aktiveserie != null && Testserie.Name == aktiveserie.Name)
                {
                    lTfileNo.Text = "";
                    lTfileSN.Text = "self prediction, every";
                    mylTQuote.Visibility = Visibility.Visible;
                    lTfileSN1.Visibility = Visibility.Visible;
                }
                else
                {
                    // Otherwise the test serie's Ns is shown and the quote controls are hidden.
                    // The description field takes Mn only when mySCDefault is checked and keeps
                    // its text otherwise.
                    lTfileNo.Text = Testserie.Ns.ToString() + "";
                    mylTQuote.Visibility = Visibility.Hidden;
                    lTfileSN1.Visibility = Visibility.Hidden;
                    if (mySCDefault.IsChecked == true)
                        lTfileSN.Text = Testserie.Mn;
                }
            }
            else if (sender == STFileList)
            {
                Testserie = null;
                // mysSelectBy stays disabled unless a test serie is found; with none it is reset
                // to its first entry.
                mysSelectBy.IsEnabled = false;
                for (int j = 0; j < series.Count; j++) { if (series.ElementAt(j).Name == STFileList.SelectedItem?.ToString()) { Testserie = series.ElementAt(j); } }
                if (Testserie is null) { mysSelectBy.SelectedIndex = 0; }
                else
                {
                    // A found serie is converted into tspc, its count is shown, and mysSelectBy is
                    // enabled again at the end.
                    tspc = Serie2spc(Testserie);
                    STestfileNo.Text = Testserie.Ns.ToString() + "";
                    if (mySCDefault.IsChecked == true)
                        STestfileSN.Text = Testserie.Mn;
                    mysSelectBy.IsEnabled = true;
                }
            }
            else if (sender == ANNTFileList)
            {
                // Same lookup for the ANN test list; with no match the handler returns and tspc
                // keeps its previous value.
                Testserie = null;
                for (int j = 0; j < series.Count; j++) { if (series.ElementAt(j).Name == ANNTFileList.SelectedItem?.ToString()) { Testserie = series.ElementAt(j); } }
                if (Testserie is null)
                {
                    return;
                }
                tspc = Serie2spc(Testserie);
                // Shows the test serie's Ns. The description takes Mn only when mySCDefault is
                // checked.
                ANNTestfileNo.Text = Testserie.Ns.ToString() + "";
                if (mySCDefault.IsChecked == true)
                    ANNTestfileSN.Text = Testserie.Mn;
            }
        }
    }
}

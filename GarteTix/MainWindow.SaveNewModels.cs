/*
 * Saves freshly built results from whichever creation screen is visible into the open project,
 * after confirming them through a Question dialog. Each branch fills the dialog with a group
 * choice, a description and a checkbox per new item. It copies the chosen values onto the accepted
 * items and, for models, stamps a key string built from the project owner, an expiry, Ns and a
 * rounded mean. It then appends each item to a project collection and logs a history Message.
 * Declining a model dialog deletes the file named by PDFfilename. The method returns false only
 * when the user chooses to go back and pick PLS or PCA factors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data.SQLite;
using System.IO;
using OxyPlot;
using RDotNet;
using System.Windows.Threading;
using OxyPlot.Series;
using OxyPlot.Axes;
using OxyPlot.Annotations;
using System.ComponentModel;
using System.Management;
using Microsoft.Win32;
using Accord.IO;
using Accord.Statistics.Analysis;
using Accord.Statistics.Filters;
using System.Windows.Markup;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow
    {
        #region save new models

        /// <summary>
        /// Returns false only when the user answers Yes to returning for a factor choice on the PLS
        /// or PCA screen, so a caller can tell that case apart. Every other path, including an
        /// exception caught at the end, returns true. The screens are tested in a fixed order, and
        /// only the first one found visible is handled.
        /// </summary>
        private bool SaveNewModels()
        {
            // Everything below runs inside one try. An exception part-way through a save loop
            // leaves the items already processed added to the project and the history. It is then
            // logged and reported through OnError, and the method returns true.
            try
            {
                // Captured once, so every item saved in this call gets the same timestamp in its
                // default description and the same expiry in keyp[2], however long the dialog
                // stays open.
                DateTime now = DateTime.Now;
                // keyp is a deep copy, so overwriting its slots below never changes key. The
                // history messages later still read key[0] and key[1] unchanged. Slots 0 to 4 are
                // written, so key must have at least five entries. A shorter array throws
                // IndexOutOfRangeException, which the outer handler catches.
                string[] keyp = Accord.IO.Serializer.DeepClone<string[]>(key);
                string[] ownershost = null;

                // Any exception while decrypting or splitting the owner is discarded here. It
                // leaves ownershost null and the save continues as if the project had no owner.
                try
                {
                    if (project.Owner != null)
                    {
                        // The decrypted owner text is split on dots. Its first two parts later
                        // become keyp[0] and keyp[1]. For example, a decrypted "a.b.c" yields
                        // ["a","b","c"], so keyp starts with "a" and "b" and the third part is not
                        // used.
                        ownershost = Encryption.SimpleDecrypt(project.Owner, auth, auth, 0).Split(new[] { '.' });
                    }
                }
                catch { }

                // With neither an owner nor any project defaults, no dialog appears, nothing is
                // saved and the method reports true.
                if (ownershost == null && project.defaults.Count==0) //if no owner and no defaults, skip!
                { return true; }
                else
                {
                    // Both the no-owner case and an owner whose first two parts are empty leave
                    // the owner slots empty. The joined key text then starts with two dots, as in
                    // "..<expiry>.<Ns>.<mean>". Otherwise the decrypted text must have at least
                    // two dot-separated parts.
                    if (ownershost == null || (ownershost[0] == "" && ownershost[1] == "")) //if project has no owner or standard owner
                    {
                        keyp[0] = "";
                        keyp[1] = "";
                    }
                    else
                    {
                        keyp[0] = ownershost[0];
                        keyp[1] = ownershost[1];
                    }

                    // Builds the choices offered in the group combo boxes. The HashSet keeps one
                    // copy of each trimmed name, so " Wheat" and "Wheat" appear once. The empty
                    // string is always present as the standard group.
                    HashSet<string> groups = new HashSet<string>();
                    groups.Add("");//standard group

                    // The active sample set's own group is offered even when no existing model
                    // uses it yet.
                    if (aktiveserie != null && aktiveserie.Group != null)
                    {
                        groups.Add(aktiveserie.Group.Trim());
                    }
                    // Merges the groups of every existing model list into the set. Only the MLR
                    // loop skips models whose Group is null.
                    for (int i = 0; i < plsmodels.Count; i++)
                    { groups.Add(plsmodels.ElementAt(i).Group.Trim()); }
                    for (int i = 0; i < mlrmodels.Count; i++)
                    { if (mlrmodels.ElementAt(i).Group != null) groups.Add(mlrmodels.ElementAt(i).Group.Trim()); }
                    for (int i = 0; i < localmodels.Count; i++)
                    { groups.Add(localmodels.ElementAt(i).Group.Trim()); }
                    for (int i = 0; i < svmmodels.Count; i++)
                    { groups.Add(svmmodels.ElementAt(i).Group.Trim()); }
                    for (int i = 0; i < annmodels.Count; i++)
                    { groups.Add(annmodels.ElementAt(i).Group.Trim()); }
                    for (int i = 0; i < damodels.Count; i++)
                    { groups.Add(damodels.ElementAt(i).Group.Trim()); }
                    for (int i = 0; i < pcamodels.Count; i++)
                    { groups.Add(pcamodels.ElementAt(i).Group.Trim()); }
                    // OrderBy is deferred, so the sorted order is produced when a combo box
                    // enumerates it, and the empty standard group sorts first. Example: the set
                    // {"", "Wheat", "Barley"} is listed as "", "Barley", "Wheat".
                    var newGroups = groups.OrderBy(f => f);

                    // The branches are tried in this order. If more than one screen is visible,
                    // only the first is saved in this call.
                    if (myNewPLSModelGrid.Visibility == System.Windows.Visibility.Visible)
                    {
                        // PLS branch. myNames supplies the group, myID the description, and myList
                        // holds one checkbox per new model in newPLSModels order.
                        Question question = new Question();

                        // With the back button disabled the dialog is never shown. The preset
                        // texts set here are then the values that get saved.
                        if (!myNewBackBtn.IsEnabled) question.myName.Text = aktiveserie.Name ?? "";

                        question.Title = "Add new PLS models to project?";
                        question.SkipLbL.Content = "Group:";
                        question.mySkip.Visibility = Visibility.Hidden;
                        question.myName.Visibility = Visibility.Hidden;
                        question.myNames.Visibility = Visibility.Visible;
                        question.myNames.ItemsSource = newGroups;
                        question.myNames.SelectedValue = aktiveserie.Group;
                        question.myNames.Focus();
                        question.StartLbL.Content = "Description:";
                        question.myStart.Visibility = Visibility.Hidden;
                        question.myID.Visibility = Visibility.Visible;
                        question.myID.Text = "created from sample set '" + aktiveserie.Name + "'";
                        // On that unattended path the description becomes a yyyyMMdd-HHmmss stamp
                        // of now. For example, a time of 14:30:00 gives text ending in "-143000".
                        if (!myNewBackBtn.IsEnabled) question.myID.Text = string.Format("{0:yyyyMMdd-HHmmss}", now) ?? "";
                        question.ListLbL.Visibility = Visibility.Visible;
                        question.myListSC.Visibility = Visibility.Visible;
                        // removeFactors starts checked, which makes the trimming loop below drop
                        // every factor entry above each model's chosen factor.
                        question.removeFactors.Visibility = Visibility.Visible;
                        question.removeFactors.IsEnabled = true;
                        question.removeFactors.IsChecked = true;


                        // For an expansion, the description changes only when aktiveserie.Ns
                        // differs from All of the first new model. Trimming is forced off and
                        // locked, so expanded models keep every factor entry.
                        if (myPLSExpansionCB.IsChecked.GetValueOrDefault())
                        {
                            if (aktiveserie.Ns != newPLSModels[0].All) question.myID.Text = "expanded with sample set '" + aktiveserie.Name + "'";
                            question.removeFactors.IsEnabled = false;
                            question.removeFactors.IsChecked = false;
                        }


                        question.myCancel.Content = "Don't save";
                        question.myClose.Content = "Save";
                        question.myClose.IsDefault = true;


                        // Checkbox i stands for newPLSModels[i]. Both later passes read
                        // myList.Children by the same index and cast to CheckBox, so the list must
                        // hold exactly these checkboxes in this order.
                        for (int i = 0; i < newPLSModels.Count; i++)
                        {
                            question.myList.Children.Add(new CheckBox { Content = newPLSModels.ElementAt(i).Name, IsChecked = true });
                        }


                        // cancel set true means the save path runs, either unattended or after the
                        // user confirms. cancelcancel is set only on the unattended path. It later
                        // hides the creation grid and opens a result tab.
                        bool cancel = false;
                        bool cancelcancel = false;

                        if (!myNewBackBtn.IsEnabled)
                        {
                            cancel = true;
                            cancelcancel = true;
                        }
                        else
                        {
                            // Only a true dialog result counts as Save. false or null both lead to
                            // the else branch that deletes PDFfilename.
                            if (question.ShowDialog() == true)
                            {
                                cancel = true;
                            }
                        }

                        if (cancel)
                        {
                            // nf gathers the names of checked models that have no selected factor,
                            // so one warning can list them all.
                            List<string> nf = new List<string>();

                            for (int i = 0; i < newPLSModels.Count; i++)
                            {
                                if ((question.myList.Children[i] as CheckBox).IsChecked.Value)
                                {
                                    bool fm = false;
                                    // Scans every factor without breaking, so if several are
                                    // marked Selected, the last one wins. Factor is one-based: a
                                    // selected entry at index 2 gives Factor 3, and that entry's
                                    // Mean_nH is copied onto the model.
                                    for (int j = 0; j < newPLSModels.ElementAt(i).factors.Count; j++)
                                    {
                                        if (newPLSModels.ElementAt(i).factors.ElementAt(j).Selected)
                                        {
                                            fm = true;
                                            newPLSModels.ElementAt(i).Factor = j + 1;
                                            newPLSModels.ElementAt(i).Mean_nH = newPLSModels.ElementAt(i).factors.ElementAt(j).Mean_nH;
                                        }

                                    }
                                    if (!fm)
                                    {
                                        nf.Add(newPLSModels.ElementAt(i).Name);
                                    }
                                }
                            }

                            // Answering Yes returns false before any model is added to the
                            // project. Factor and Mean_nH have already been set on models that had
                            // a selection. Answering No saves the listed models anyway with
                            // whatever Factor they already held.
                            if (nf.Count > 0)
                            {
                                var result1 = MessageBox.Show("No factor choosen for the following PLS models:\r\n" +
                                    String.Join(",", nf.ToArray()) + "\r\n\r\nReturn to choose number of factors?", "Warning", MessageBoxButton.YesNo);

                                switch (result1)
                                {
                                    case MessageBoxResult.Yes:
                                        return false;

                                    case MessageBoxResult.No:
                                        break;
                                }

                            }

                            // The second pass saves only checked models. Unchecked ones are
                            // neither stamped nor added, and no history entry is written for them.
                            for (int i = 0; i < newPLSModels.Count; i++)
                            {
                                if ((question.myList.Children[i] as CheckBox).IsChecked.Value)
                                {
                                    newPLSModels.ElementAt(i).Group = question.myNames.Text;
                                    newPLSModels.ElementAt(i).Description = question.myID.Text;

                                    // Walks downward so that RemoveAt never shifts an index still
                                    // to be visited. It removes every entry whose index is above
                                    // Factor, leaving Factor + 1 entries. Example: 10 entries with
                                    // Factor 3 loses indexes 9 to 4 and keeps 0 to 3. When
                                    // removeFactors is unchecked the loop runs but removes
                                    // nothing.
                                    for (int j = newPLSModels.ElementAt(i).factors.Count - 1; j > newPLSModels.ElementAt(i).Factor; j--)
                                    {
                                        if (question.removeFactors.IsChecked.GetValueOrDefault()) newPLSModels.ElementAt(i).factors.RemoveAt(j);
                                    }

                                    // Slots 2 to 4 of keyp are rewritten for each model, while
                                    // slots 0 and 1 keep the owner parts. Slot 2 is now plus 20
                                    // years in yyyyMMdd-HHmmss form, slot 3 is Ns as text, and
                                    // slot 4 is Mean rounded by the "#0" format, so 12.6 becomes
                                    // "13".
                                    keyp[2] = string.Format("{0:yyyyMMdd-HHmmss}", now.AddYears(20));
                                    keyp[3] = newPLSModels.ElementAt(i).Ns.ToString() ?? "";
                                    keyp[4] = newPLSModels.ElementAt(i).Mean.ToString("#0") ?? "";

                                    // key and Owner are both encrypted from the same dot-joined
                                    // five-part text, with crypt passed as both arguments. For
                                    // owner parts "a" and "b" that text reads
                                    // "a.b.<expiry>.<Ns>.<mean>".
                                    newPLSModels.ElementAt(i).key = Encryption.SimpleEncrypt(String.Join(".", keyp), crypt, crypt);
                                    newPLSModels.ElementAt(i).Owner = Encryption.SimpleEncrypt(String.Join(".", keyp), crypt, crypt);


                                    //spremaj se za sejv
                                    projects.ElementAt(0).plsmodels.Add(newPLSModels.ElementAt(i));

                                    // The entry records the model name, its UID and the source
                                    // sample set. Its fifth argument comes from the original key
                                    // rather than keyp, so it does not change with the project
                                    // owner.
                                    Message addPLSet = new Message(newPLSModels.ElementAt(i).Name, newPLSModels.ElementAt(i).UID, aktiveserie.Name, "created a new PLS model " + newPLSModels.ElementAt(i).Name + " from " + aktiveserie.Name, key[0] + "." + key[1], Environment.UserName);
                                    history.Add(addPLSet);

                                    //set naslovnico
                                    myProjectModels.Visibility = Visibility.Visible;
                                    // Shows the project's model section. A Height of NaN makes WPF
                                    // size the data area automatically to its new content.
                                    myProjectTB2.Visibility = Visibility.Visible;
                                    myProjectData2.Height = double.NaN;
                                }
                            }
                        }
                        else
                        {
                            // Reached when the user declines. Deletes the file at PDFfilename; any
                            // failure, such as a null path, is only logged, so the save still
                            // reports true.
                            try
                            {
                                File.Delete(PDFfilename);
                            }
                            catch (Exception ef)
                            { string message = ef.Message + "\n\n" + ef.StackTrace.ToString(); WriteErrorLog(message); }
                        }

                        // Runs only on the unattended path. It hides the PLS grid and the output
                        // panel and opens a tab for the new models when there are any. After a
                        // dialog, the screen is left as it was.
                        if (cancelcancel)
                        {
                            myNewPLSModelGrid.Visibility = Visibility.Hidden;
                            myModelOutputLeft.Visibility = Visibility.Hidden;
                            if (newPLSModels.Count > 0) CreatePLSTab(newPLSModels.Count + " new models", newPLSModels);
                        }
                    }
                    else if (myNewMLRModelGrid.Visibility == System.Windows.Visibility.Visible)
                    {
                        // MLR branch. It follows the PLS flow without any factor handling:
                        // removeFactors is hidden and unchecked, and there is no warning or early
                        // return.
                        Question question = new Question();

                        question.Title = "Add new models to project?";
                        question.mySkip.Visibility = Visibility.Hidden;
                        question.myName.Visibility = Visibility.Hidden;
                        question.SkipLbL.Content = "Group:";
                        question.SkipLbL.Visibility = Visibility.Visible;
                        question.myNames.Visibility = Visibility.Visible;
                        question.myNames.ItemsSource = newGroups;
                        question.myNames.SelectedValue = aktiveserie.Group;
                        question.myNames.Focus();
                        question.StartLbL.Content = "Description:";
                        question.myStart.Visibility = Visibility.Hidden;
                        question.myID.Visibility = Visibility.Visible;
                        question.myID.Text = "created from sample set '" + aktiveserie.Name + "'";
                        // On the unattended path the description becomes the same yyyyMMdd-HHmmss
                        // stamp of now used by the PLS branch.
                        if (!myNewBackBtn.IsEnabled) question.myID.Text = string.Format("{0:yyyyMMdd-HHmmss}", now) ?? "";
                        question.ListLbL.Visibility = Visibility.Visible;
                        question.myListSC.Visibility = Visibility.Visible;
                        question.removeFactors.Visibility = Visibility.Hidden;
                        question.removeFactors.IsChecked = false;
                        question.myCancel.Content = "Don't save";
                        question.myClose.Content = "Save";
                        question.myClose.IsDefault = true;

                        for (int i = 0; i < newMLRModels.Count; i++)
                        {
                            question.myList.Children.Add(new CheckBox { Content = newMLRModels.ElementAt(i).Name, IsChecked = true });
                        }

                        bool cancel = false;
                        bool cancelcancel = false;

                        // The cancel and cancelcancel flags follow the PLS scheme: unattended
                        // means save without asking and close the screen afterwards.
                        if (!myNewBackBtn.IsEnabled)
                        {
                            cancel = true;
                            cancelcancel = true;
                        }
                        else
                        {
                            if (question.ShowDialog() == true)
                            {
                                cancel = true;
                            }
                        }

                        if (cancel)
                        {

                            // Every checked MLR model gets the group, the description and a key.
                            // Checkbox i again stands for newMLRModels[i].
                            for (int i = 0; i < newMLRModels.Count; i++)
                            {
                                if ((question.myList.Children[i] as CheckBox).IsChecked.Value)
                                {
                                    newMLRModels.ElementAt(i).Group = question.myNames.Text;
                                    newMLRModels.ElementAt(i).Description = question.myID.Text;

                                    // The keyp layout matches the PLS case: owner parts, an expiry
                                    // 20 years after now, Ns, and Mean rounded to a whole number.
                                    keyp[2] = string.Format("{0:yyyyMMdd-HHmmss}", now.AddYears(20));
                                    keyp[3] = newMLRModels.ElementAt(i).Ns.ToString() ?? "";
                                    keyp[4] = newMLRModels.ElementAt(i).Mean.ToString("#0") ?? "";

                                    newMLRModels.ElementAt(i).key = Encryption.SimpleEncrypt(String.Join(".", keyp), crypt, crypt);
                                    newMLRModels.ElementAt(i).Owner = Encryption.SimpleEncrypt(String.Join(".", keyp), crypt, crypt);


                                    //spremaj se za sejv
                                    projects.ElementAt(0).mlrmodels.Add(newMLRModels.ElementAt(i));

                                    // One history entry per saved MLR model. It names the model,
                                    // its UID and the source sample set.
                                    Message addMLRSet = new Message(newMLRModels.ElementAt(i).Name, newMLRModels.ElementAt(i).UID, aktiveserie.Name, "created a new MLR model " + newMLRModels.ElementAt(i).Name + " from " + aktiveserie.Name, key[0] + "." + key[1], Environment.UserName);
                                    history.Add(addMLRSet);

                                    //set naslovnico
                                    myProjectMLRs.Visibility = Visibility.Visible;
                                    // Shows the project's MLR section and lets its data area size
                                    // itself.
                                    myProjectTB3c.Visibility = Visibility.Visible;
                                    myProjectData3c.Height = double.NaN;
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                // Declining the MLR dialog deletes PDFfilename; errors are only
                                // logged.
                                File.Delete(PDFfilename);
                            }
                            catch (Exception ef)
                            { string message = ef.Message + "\n\n" + ef.StackTrace.ToString(); WriteErrorLog(message); }
                        }

                        if (cancelcancel)
                        {
                            // The unattended MLR path hides the creation grid and opens a tab for
                            // the new models when the list is not empty.
                            myNewMLRModelGrid.Visibility = Visibility.Hidden;
                            myModelOutputLeft.Visibility = Visibility.Hidden;
                            if (newMLRModels.Count > 0) CreateMLRTab(newMLRModels.Count + " new MLR models", newMLRModels);
                        }
                    }
                    else if (myNewLOCALModelGrid.Visibility == System.Windows.Visibility.Visible && newLOCALModels.Count > 0)
                    {
                        // LOCAL branch. It is entered only when there are new LOCAL models. It has
                        // no unattended path, so the dialog always appears and the screen is never
                        // closed from here.
                        Question question = new Question();

                        question.Title = "Add new LOCAL models to project?";
                        question.mySkip.Visibility = Visibility.Hidden;
                        question.myName.Visibility = Visibility.Hidden;
                        question.SkipLbL.Content = "Group:";
                        question.SkipLbL.Visibility = Visibility.Visible;
                        question.myNames.Visibility = Visibility.Visible;
                        question.myNames.ItemsSource = newGroups;
                        question.myNames.SelectedValue = aktiveserie.Group;
                        question.myNames.Focus();
                        question.StartLbL.Content = "Description:";
                        question.myStart.Visibility = Visibility.Hidden;
                        question.myID.Visibility = Visibility.Visible;
                        // The description default is always the sample-set text here, because this
                        // branch has no timestamp override.
                        question.myID.Text = "created from sample set '" + aktiveserie.Name + "'";
                        question.myCancel.Content = "Don't save";
                        question.myClose.Content = "Save";
                        question.myClose.IsDefault = true;
                        question.ListLbL.Visibility = Visibility.Visible;
                        question.myListSC.Visibility = Visibility.Visible;

                        for (int i = 0; i < newLOCALModels.Count; i++)
                        {
                            question.myList.Children.Add(new CheckBox { Content = newLOCALModels.ElementAt(i).Name, IsChecked = true });
                        }

                        // Only a true result saves. Any other result deletes PDFfilename in the
                        // else branch.
                        if (question.ShowDialog() == true)
                        {

                            List<string> nf = new List<string>();

                            for (int i = 0; i < newLOCALModels.Count; i++)
                            {
                                if ((question.myList.Children[i] as CheckBox).IsChecked.Value)
                                {
                                    // Checked LOCAL models get the dialog's group and description.
                                    // Checkbox i matches newLOCALModels[i].
                                    newLOCALModels.ElementAt(i).Group = question.myNames.Text;
                                    newLOCALModels.ElementAt(i).Description = question.myID.Text;

                                    // The keyp slots are filled as for the other models: expiry 20
                                    // years after now, Ns, and Mean rounded by "#0".
                                    keyp[2] = string.Format("{0:yyyyMMdd-HHmmss}", now.AddYears(20));
                                    keyp[3] = newLOCALModels.ElementAt(i).Ns.ToString() ?? "";
                                    keyp[4] = newLOCALModels.ElementAt(i).Mean.ToString("#0") ?? "";

                                    // key and Owner are both encrypted from the same joined text
                                    // with crypt.
                                    newLOCALModels.ElementAt(i).key = Encryption.SimpleEncrypt(String.Join(".", keyp), crypt, crypt);
                                    newLOCALModels.ElementAt(i).Owner = Encryption.SimpleEncrypt(String.Join(".", keyp), crypt, crypt);

                                    // Added to the first project's LOCAL list, like the other
                                    // model types.
                                    projects.ElementAt(0).localmodels.Add(newLOCALModels.ElementAt(i));

                                    // Each saved LOCAL model is logged with its name, UID and
                                    // source sample set.
                                    Message addLOCALSet = new Message(newLOCALModels.ElementAt(i).Name, newLOCALModels.ElementAt(i).UID, aktiveserie.Name, "created a new LOCAL model " + newLOCALModels.ElementAt(i).Name + " from " + aktiveserie.Name, key[0] + "." + key[1], Environment.UserName);
                                    history.Add(addLOCALSet);

                                    //set naslovnico
                                    myProjectLOCALs.Visibility = Visibility.Visible;
                                    // Reveals the project's LOCAL section. A NaN Height lets the
                                    // data area size to its content.
                                    myProjectTB3a.Visibility = Visibility.Visible;
                                    myProjectData3a.Height = double.NaN;
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                // Declining the LOCAL dialog deletes PDFfilename, logging any
                                // failure.
                                File.Delete(PDFfilename);
                            }
                            catch (Exception ef)
                            { string message = ef.Message + "\n\n" + ef.StackTrace.ToString(); WriteErrorLog(message); }
                        }
                    }
                    else if (myNewSVMModelGrid.Visibility == System.Windows.Visibility.Visible)
                    {
                        // SVM branch. It matches the LOCAL flow but has no count check, so with an
                        // empty newSVMModels the dialog shows an empty list and Save adds nothing.
                        Question question = new Question();

                        question.Title = "Add new SVM models to project?";
                        question.mySkip.Visibility = Visibility.Hidden;
                        question.myName.Visibility = Visibility.Hidden;
                        question.SkipLbL.Content = "Group:";
                        question.SkipLbL.Visibility = Visibility.Visible;
                        question.myNames.Visibility = Visibility.Visible;
                        question.myNames.ItemsSource = newGroups;
                        question.myNames.SelectedValue = aktiveserie.Group;
                        question.myNames.Focus();
                        question.StartLbL.Content = "Description:";
                        question.myStart.Visibility = Visibility.Hidden;
                        question.myID.Visibility = Visibility.Visible;
                        question.myID.Text = "created from sample set '" + aktiveserie.Name + "'";
                        question.myCancel.Content = "Don't save";
                        question.myClose.Content = "Save";
                        question.myClose.IsDefault = true;
                        question.ListLbL.Visibility = Visibility.Visible;
                        question.myListSC.Visibility = Visibility.Visible;

                        for (int i = 0; i < newSVMModels.Count; i++)
                        {
                            question.myList.Children.Add(new CheckBox { Content = newSVMModels.ElementAt(i).Name, IsChecked = true });
                        }

                        // Save applies the chosen group and description to each checked SVM model.
                        if (question.ShowDialog() == true)
                        {

                            List<string> nf = new List<string>();

                            for (int i = 0; i < newSVMModels.Count; i++)
                            {
                                if ((question.myList.Children[i] as CheckBox).IsChecked.Value)
                                {
                                    newSVMModels.ElementAt(i).Group = question.myNames.Text;
                                    newSVMModels.ElementAt(i).Description = question.myID.Text;

                                    // Slots 2 to 4 are recomputed for each SVM model from its own
                                    // Ns and Mean.
                                    keyp[2] = string.Format("{0:yyyyMMdd-HHmmss}", now.AddYears(20));
                                    keyp[3] = newSVMModels.ElementAt(i).Ns.ToString() ?? "";
                                    keyp[4] = newSVMModels.ElementAt(i).Mean.ToString("#0") ?? "";

                                    newSVMModels.ElementAt(i).key = Encryption.SimpleEncrypt(String.Join(".", keyp), crypt, crypt);
                                    newSVMModels.ElementAt(i).Owner = Encryption.SimpleEncrypt(String.Join(".", keyp), crypt, crypt);

                                    // Added to the first project's SVM list.
                                    projects.ElementAt(0).svmmodels.Add(newSVMModels.ElementAt(i));

                                    // Logs one entry per saved SVM model.
                                    Message addSVMSet = new Message(newSVMModels.ElementAt(i).Name, newSVMModels.ElementAt(i).UID, aktiveserie.Name, "created a new SVM model " + newSVMModels.ElementAt(i).Name + " from " + aktiveserie.Name, key[0] + "." + key[1], Environment.UserName);
                                    history.Add(addSVMSet);

                                    //set naslovnico
                                    myProjectSVMs.Visibility = Visibility.Visible;
                                    // Shows the project's SVM section.
                                    myProjectTB3b.Visibility = Visibility.Visible;
                                    myProjectData3b.Height = double.NaN;
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                // Declining the SVM dialog deletes PDFfilename, logging any
                                // failure.
                                File.Delete(PDFfilename);
                            }
                            catch (Exception ef)
                            { string message = ef.Message + "\n\n" + ef.StackTrace.ToString(); WriteErrorLog(message); }
                        }
                    }
                    else if (myNewPCAModelGrid.Visibility == System.Windows.Visibility.Visible)
                    {
                        // PCA branch. It saves only the first entry of newPCAModels. The name is
                        // editable in myName, and the group comes from the myGroups combo rather
                        // than myNames.
                        Question question = new Question();

                        question.Title = "Add PCA model to project?";
                        question.SkipLbL.Content = "Name:";
                        question.mySkip.Visibility = Visibility.Hidden;
                        question.myName.Visibility = Visibility.Visible;
                        // The suggested name is built from the active sample set and fully
                        // selected, so typing replaces it.
                        question.myName.Text = "PCA model for '" + aktiveserie.Name + "'";
                        question.myName.Focus();
                        question.myName.SelectAll();
                        question.StartLbL.Content = "Description:";
                        question.myStart.Visibility = Visibility.Hidden;
                        question.GroupLbL.Visibility = Visibility.Visible;
                        question.myGroups.Visibility = Visibility.Visible;
                        question.myGroups.ItemsSource = newGroups;
                        question.myGroups.SelectedValue = aktiveserie.Group;
                        question.myID.Visibility = Visibility.Visible;
                        question.myID.Text = "created from sample set '" + aktiveserie.Name + "'";
                        // On the unattended path the description becomes the yyyyMMdd-HHmmss stamp
                        // of now.
                        if (!myNewBackBtn.IsEnabled) question.myID.Text = string.Format("{0:yyyyMMdd-HHmmss}", now) ?? "";
                        question.myCancel.Content = "Don't save";
                        question.myClose.Content = "Save";
                        question.myClose.IsDefault = true;

                        bool cancel = false;
                        bool cancelcancel = false;

                        // Same cancel and cancelcancel scheme as the PLS branch.
                        if (!myNewBackBtn.IsEnabled)
                        {
                            cancel = true;
                            cancelcancel = true;
                        }
                        else
                        {
                            if (question.ShowDialog() == true)
                            {
                                cancel = true;
                            }
                        }


                        if (cancel)
                        {
                            bool fm = false;
                            // The last selected factor entry sets the one-based Factor. A
                            // selection at index 0 gives Factor 1. Mean_nH is not copied here,
                            // unlike PLS.
                            for (int j = 0; j < newPCAModels.ElementAt(0).factors.Count; j++)
                            {
                                if (newPCAModels.ElementAt(0).factors.ElementAt(j).Selected)
                                {
                                    fm = true;
                                    newPCAModels.ElementAt(0).Factor = j + 1;
                                }

                            }

                            // Yes returns false before the model is saved. No saves it with
                            // whatever Factor it already held.
                            if (!fm)
                            {
                                var result1 = MessageBox.Show("No factor choosen for PCA model!\r\n\r\nReturn to choose number of factors?", "Warning", MessageBoxButton.YesNo);

                                switch (result1)
                                {
                                    case MessageBoxResult.Yes:
                                        return false;

                                    case MessageBoxResult.No:
                                        break;
                                }

                            }
                           

                            // Copies name, group and description from the dialog. On the
                            // unattended path these are the preset texts.
                            newPCAModels.ElementAt(0).Name = question.myName.Text;
                            newPCAModels.ElementAt(0).Group = question.myGroups.Text;
                            newPCAModels.ElementAt(0).Description = question.myID.Text;

                            // Slot 4 comes from the first XMean entry rounded by "#0", since a
                            // single Mean value is not used for PCA.
                            keyp[2] = string.Format("{0:yyyyMMdd-HHmmss}", now.AddYears(20));
                            keyp[3] = newPCAModels.ElementAt(0).Ns.ToString() ?? "";
                            keyp[4] = newPCAModels.ElementAt(0).XMean[0].ToString("#0") ?? "";

                            
                            byte[] newpass = Enumerable.Repeat((byte)0x31, 32).ToArray();
                            byte[] ok = newpass;
                            newPCAModels.ElementAt(0).key = Encryption.SimpleEncrypt(String.Join(".", keyp), newpass, ok);
                            newPCAModels.ElementAt(0).Owner = Encryption.SimpleEncrypt(String.Join(".", keyp), newpass, newpass);


                            //spremaj se za sejv
                            projects.ElementAt(0).pcamodels.Add(newPCAModels.ElementAt(0));


                            // The history entry records the PCA model name, its UID and the source
                            // sample set.
                            Message addPLSet = new Message(newPCAModels.ElementAt(0).Name, newPCAModels.ElementAt(0).UID, aktiveserie.Name, "created a new PCA model " + newPCAModels.ElementAt(0).Name + " from " + aktiveserie.Name, key[0] + "." + key[1], Environment.UserName);
                            history.Add(addPLSet);

                            //set naslovnico
                            myProjectPCAs.Visibility = Visibility.Visible;
                            // Shows the project's PCA section and lets its data area auto-size.
                            myProjectTB3.Visibility = Visibility.Visible;
                            myProjectData3.Height = double.NaN;
                        }
                        else
                        {
                            try
                            {
                                // Declining deletes PDFfilename, logging any failure.
                                File.Delete(PDFfilename);
                            }
                            catch (Exception ef)
                            { string message = ef.Message + "\n\n" + ef.StackTrace.ToString(); WriteErrorLog(message); }
                        }


                        if (cancelcancel)
                        {
                            // The unattended PCA path hides the grid and always opens a PCA tab.
                            // It has no empty-list check, unlike the PLS and MLR tabs.
                            myNewPCAModelGrid.Visibility = Visibility.Hidden;
                            myModelOutputLeft.Visibility = Visibility.Hidden;
                            CreatePCATab(newPCAModels.Count + " new PCA models", newPCAModels);
                        }
                    }
                    else if (myNewANNModelGrid.Visibility == System.Windows.Visibility.Visible)
                    {
                        // ANN branch. The setup is like MLR, but the dialog is always shown. When
                        // the back button is disabled, the preset name and timestamp only change
                        // what the dialog starts with.
                        Question question = new Question();

                        if (!myNewBackBtn.IsEnabled) question.myName.Text = aktiveserie.Name ?? "";
                        question.Title = "Add new models to project?";
                        question.mySkip.Visibility = Visibility.Hidden;
                        question.myName.Visibility = Visibility.Hidden;
                        question.SkipLbL.Content = "Group:";
                        question.SkipLbL.Visibility = Visibility.Visible;
                        question.myNames.Visibility = Visibility.Visible;
                        question.myNames.ItemsSource = newGroups;
                        question.myNames.SelectedValue = aktiveserie.Group;
                        question.myNames.Focus();
                        question.StartLbL.Content = "Description:";
                        question.myStart.Visibility = Visibility.Hidden;
                        question.myID.Visibility = Visibility.Visible;
                        question.myID.Text = "created from sample set '" + aktiveserie.Name + "'";
                        if (!myNewBackBtn.IsEnabled) question.myID.Text = string.Format("{0:yyyyMMdd-HHmmss}", now) ?? "";
                        question.ListLbL.Visibility = Visibility.Visible;
                        question.myListSC.Visibility = Visibility.Visible;
                        question.removeFactors.Visibility = Visibility.Hidden;
                        question.removeFactors.IsChecked = false;
                        question.myCancel.Content = "Don't save";
                        question.myClose.Content = "Save";
                        question.myClose.IsDefault = true;

                        for (int i = 0; i < newANNModels.Count; i++)
                        {
                            question.myList.Children.Add(new CheckBox { Content = newANNModels.ElementAt(i).Name, IsChecked = true });
                        }

                        // Only a true result saves. Checkbox i matches newANNModels[i].
                        if (question.ShowDialog() == true)
                        {
                            for (int i = 0; i < newANNModels.Count; i++)
                            {
                                if ((question.myList.Children[i] as CheckBox).IsChecked.Value)
                                {
                                    newANNModels.ElementAt(i).Group = question.myNames.Text;
                                    newANNModels.ElementAt(i).Description = question.myID.Text;

                                    // The keyp slots are filled as for PLS: expiry, Ns, and Mean
                                    // rounded to a whole number.
                                    keyp[2] = string.Format("{0:yyyyMMdd-HHmmss}", now.AddYears(20));
                                    keyp[3] = newANNModels.ElementAt(i).Ns.ToString() ?? "";
                                    keyp[4] = newANNModels.ElementAt(i).Mean.ToString("#0") ?? "";

                                    // key and Owner both come from the same joined five-part text
                                    // encrypted with crypt.
                                    newANNModels.ElementAt(i).key = Encryption.SimpleEncrypt(String.Join(".", keyp), crypt, crypt);
                                    newANNModels.ElementAt(i).Owner = Encryption.SimpleEncrypt(String.Join(".", keyp), crypt, crypt);


                                    //spremaj se za sejv
                                    projects.ElementAt(0).annmodels.Add(newANNModels.ElementAt(i));

                                    // Logs one entry per saved ANN model, naming its source sample
                                    // set.
                                    Message addANNSet = new Message(newANNModels.ElementAt(i).Name, newANNModels.ElementAt(i).UID, aktiveserie.Name, "created a new ANN model " + newANNModels.ElementAt(i).Name + " from " + aktiveserie.Name, key[0] + "." + key[1], Environment.UserName);
                                    history.Add(addANNSet);

                                    //set naslovnico
                                    myProjectANNs.Visibility = Visibility.Visible;
                                    // Shows the project's ANN section.
                                    myProjectTB3d.Visibility = Visibility.Visible;
                                    myProjectData3d.Height = double.NaN;
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                // Declining deletes PDFfilename, logging any failure.
                                File.Delete(PDFfilename);
                            }
                            catch (Exception ef)
                            { string message = ef.Message + "\n\n" + ef.StackTrace.ToString(); WriteErrorLog(message); }
                        }
                    }
                    else if (myNewDAModelGrid.Visibility == System.Windows.Visibility.Visible)
                    {
                        // DA branch. It has the same dialog flow as ANN, always shown.
                        Question question = new Question();

                        if (!myNewBackBtn.IsEnabled) question.myName.Text = aktiveserie.Name ?? "";
                        question.Title = "Add new models to project?";
                        question.mySkip.Visibility = Visibility.Hidden;
                        question.myName.Visibility = Visibility.Hidden;
                        question.SkipLbL.Content = "Group:";
                        question.SkipLbL.Visibility = Visibility.Visible;
                        question.myNames.Visibility = Visibility.Visible;
                        question.myNames.ItemsSource = newGroups;
                        question.myNames.SelectedValue = aktiveserie.Group;
                        question.myNames.Focus();
                        question.StartLbL.Content = "Description:";
                        question.myStart.Visibility = Visibility.Hidden;
                        question.myID.Visibility = Visibility.Visible;
                        question.myID.Text = "created from sample set '" + aktiveserie.Name + "'";
                        if (!myNewBackBtn.IsEnabled) question.myID.Text = string.Format("{0:yyyyMMdd-HHmmss}", now) ?? "";
                        question.ListLbL.Visibility = Visibility.Visible;
                        question.myListSC.Visibility = Visibility.Visible;
                        question.removeFactors.Visibility = Visibility.Hidden;
                        question.removeFactors.IsChecked = false;
                        question.myCancel.Content = "Don't save";
                        question.myClose.Content = "Save";
                        question.myClose.IsDefault = true;

                        for (int i = 0; i < newDAModels.Count; i++)
                        {
                            question.myList.Children.Add(new CheckBox { Content = newDAModels.ElementAt(i).Name, IsChecked = true });
                        }

                        // Save stamps and adds each checked DA model. Checkbox i matches
                        // newDAModels[i].
                        if (question.ShowDialog() == true)
                        {
                            for (int i = 0; i < newDAModels.Count; i++)
                            {
                                if ((question.myList.Children[i] as CheckBox).IsChecked.Value)
                                {
                                    newDAModels.ElementAt(i).Group = question.myNames.Text;
                                    newDAModels.ElementAt(i).Description = question.myID.Text;

                                    keyp[2] = string.Format("{0:yyyyMMdd-HHmmss}", now.AddYears(20));
                                    keyp[3] = newDAModels.ElementAt(i).Ns.ToString() ?? "";
                                    // DA keys leave slot 4 empty, so the joined text ends in a
                                    // dot, as in "a.b.<expiry>.<Ns>.".
                                    keyp[4] = "";

                                    newDAModels.ElementAt(i).key = Encryption.SimpleEncrypt(String.Join(".", keyp), crypt, crypt);
                                    newDAModels.ElementAt(i).Owner = Encryption.SimpleEncrypt(String.Join(".", keyp), crypt, crypt);


                                    //spremaj se za sejv
                                    projects.ElementAt(0).damodels.Add(newDAModels.ElementAt(i));

                                    // Logs one entry per saved DA model.
                                    Message addDASet = new Message(newDAModels.ElementAt(i).Name, newDAModels.ElementAt(i).UID, aktiveserie.Name, "created a new DA model " + newDAModels.ElementAt(i).Name + " from " + aktiveserie.Name, key[0] + "." + key[1], Environment.UserName);
                                    history.Add(addDASet);

                                    //set naslovnico
                                    myProjectDAs.Visibility = Visibility.Visible;
                                    // Shows the project's DA section.
                                    myProjectTB8.Visibility = Visibility.Visible;
                                    myProjectData8.Height = double.NaN;
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                // Declining deletes PDFfilename, logging any failure.
                                File.Delete(PDFfilename);
                            }
                            catch (Exception ef)
                            { string message = ef.Message + "\n\n" + ef.StackTrace.ToString(); WriteErrorLog(message); }
                        }
                    }
                    else if (myNewValidationData.Visibility == System.Windows.Visibility.Visible)
                    {
                        // Validations are offered only when there are any. No key is stamped and
                        // no per-item checkboxes appear, so Save adds every one of them.
                        if (newValidations.Count > 0)
                        {
                            Question question = new Question();

                            question.Title = "Add validation to project?";
                            question.SkipLbL.Visibility = Visibility.Hidden;
                            question.mySkip.Visibility = Visibility.Hidden;
                            question.myName.Visibility = Visibility.Hidden;
                            question.StartLbL.Content = "Description:";
                            question.myStart.Visibility = Visibility.Hidden;
                            question.myID.Visibility = Visibility.Visible;
                            question.myID.Focus();
                            question.GroupLbL.Content = "Group:";
                            question.GroupLbL.Visibility = Visibility.Visible;
                            question.myGroup.Visibility = Visibility.Visible;
                            // The group is prefilled from the first validation only, and whatever
                            // is entered is applied to all of them.
                            question.myGroup.Text = newValidations.ElementAt(0).Group;
                            question.myCancel.Content = "Don't save";
                            // myCancel is both the cancel and the default button, so Enter and Esc
                            // both activate "Don't save". Declining here deletes no file.
                            question.myCancel.IsCancel = true;
                            question.myCancel.IsDefault = true;
                            question.myClose.Content = "Save";

                            if (question.ShowDialog() == true)
                            {
                                for (int i = 0; i < newValidations.Count; i++)
                                {
                                    newValidations.ElementAt(i).Description = question.myID.Text;
                                    newValidations.ElementAt(i).Group = question.myGroup.Text;
                                    // Created takes a fresh DateTime.Now for each validation
                                    // rather than the captured now.
                                    newValidations.ElementAt(i).Created = System.DateTime.Now;

                                    //spremaj se za sejv
                                    projects.ElementAt(0).validations.Add(newValidations.ElementAt(i));

                                    // The entry has an empty UID and names the validation's Serie
                                    // as the source.
                                    Message newValidationSet = new Message(newValidations.ElementAt(i).Name, "", newValidations.ElementAt(i).Serie, "created a validation " + newValidations.ElementAt(i).Name + " with " + newValidations.ElementAt(i).Serie, key[0] + "." + key[1], Environment.UserName);
                                    history.Add(newValidationSet);
                                }
                            }
                        }
                    }
                    else if (myTransferGrid.Visibility == System.Windows.Visibility.Visible && newtmodel != null)
                    {
                        #region

                        // A transfer model whose Nw is zero ends the save here with true and no
                        // dialog.
                        if (newtmodel == null) return true;
                        if (newtmodel.Nw == 0) return true;

                        // Transfer dialog with an editable name, description and group. The names
                        // of the project's existing transfer models are listed below as borderless
                        // TextBoxes.
                        Question question = new Question();

                        question.Title = "Add new transfer model to project?";
                        question.SkipLbL.Content = "Name:";
                        question.mySkip.Visibility = Visibility.Hidden;
                        question.myName.Visibility = Visibility.Visible;
                        question.myName.Text = newtmodel.Name;
                        question.myName.Focus();
                        question.myName.SelectAll();
                        question.StartLbL.Content = "Description:";
                        question.myStart.Visibility = Visibility.Hidden;
                        question.myID.Visibility = Visibility.Visible;
                        question.myID.Text = newtmodel.Description;
                        question.GroupLbL.Content = "Group:";
                        question.myGroup.Visibility = Visibility.Visible;
                        question.GroupLbL.Visibility = Visibility.Visible;
                        question.myGroup.Text = newtmodel.Group;

                        question.ListLbL.Visibility = Visibility.Visible;
                        question.myListSC.Visibility = Visibility.Visible;
                        question.ListLbL.Margin = new Thickness(0, 10, 5, 5);
                        question.myListSC.Margin = new Thickness(0, 10, 5, 5);


                        question.myCancel.Content = "Don't save";
                        question.myClose.Content = "Save";
                        question.myClose.IsDefault = true;
                        question.ListLbL.Content = "Transfer models:";
                        question.checkname = true;
                        // Widens the first column, collapses rows r03 and r05, and fixes the
                        // window width for this dialog layout.
                        question.c0.Width = new GridLength(150);
                        question.r03.Height = new GridLength(0);
                        question.r05.Height = new GridLength(0);
                        question.Width = 410;

                        for (int i = 0; i < project.tmodels.Count; i++)
                        {
                            question.myList.Children.Add(new TextBox { Text = project.tmodels.ElementAt(i).Name, BorderThickness = new Thickness(0) });
                        }

                        // Only a true result saves. Otherwise nothing happens and no file is
                        // deleted.
                        if (question.ShowDialog() == true)
                        {
                            newtmodel.Name = question.myName.Text;
                            newtmodel.Group = question.myGroup.Text;
                            newtmodel.Description = question.myID.Text;
                            // Records the running version in the model.
                            newtmodel.Alligator_version = "Created with Alligator version: " + version;
                            // UID is a timestamp with a trailing dash followed by Sn and Mn. For
                            // example, Sn "A" and Mn "B" at 14:30:00 give a value ending in
                            // "-143000-A-B".
                            newtmodel.UID = String.Format("{0:yyyyMMdd-HHmmss-}", DateTime.Now) + newtmodel.Sn + "-" + newtmodel.Mn;

                            // Transfer models go to project.tmodels, not to projects.ElementAt(0)
                            // as the new models above do.
                            project.tmodels.Add(newtmodel);

                            // The entry names the transfer model, its UID and its type, with no
                            // source sample set.
                            Message addtmset = new Message(newtmodel.Name, newtmodel.UID, "", "created a transfer model for " + newtmodel.Sn + " with target " + newtmodel.Mn + " of type " + newtmodel.Type, key[0] + "." + key[1], Environment.UserName);
                            history.Add(addtmset);

                            //naslovnica
                            myProjectTMs.Visibility = Visibility.Visible;
                            // Shows the project's transfer-model section.
                            myProjectTB4.Visibility = Visibility.Visible;
                            myProjectData4.Height = double.NaN;
                        }


                        #endregion
                    }
                    else if (myTrimGrid.Visibility == System.Windows.Visibility.Visible && newserie != null)
                    {
                        #region

                        // Saves a trimmed sample set. This check comes before the trim-grid
                        // transfer branch, so when newserie and newtmodel are both set, only the
                        // sample set is offered.
                        Question question = new Question();

                        question.Title = "Add sample set to project?";
                        question.SkipLbL.Content = "Sample set name:";
                        question.mySkip.Visibility = Visibility.Hidden;
                        question.myName.Visibility = Visibility.Visible;
                        question.myName.Text = newserie.Name;
                        question.myName.Focus();
                        question.myName.SelectAll();
                        question.StartLbL.Content = "Description:";
                        question.myStart.Visibility = Visibility.Hidden;
                        question.myID.Visibility = Visibility.Visible;
                        question.myID.Text = newserie.Description;
                        question.GroupLbL.Content = "Group:";
                        question.myGroup.Visibility = Visibility.Visible;
                        question.GroupLbL.Visibility = Visibility.Visible;
                        question.myGroup.Text = newserie.Group;

                        question.ListLbL.Visibility = Visibility.Visible;
                        question.myListSC.Visibility = Visibility.Visible;
                        question.ListLbL.Margin = new Thickness(0, 10, 5, 5);
                        question.myListSC.Margin = new Thickness(0, 10, 5, 5);


                        question.myCancel.Content = "Don't save";
                        question.myClose.Content = "Save";
                        question.myClose.IsDefault = true;
                        question.checkname = true;
                        question.c0.Width = new GridLength(150);
                        question.r03.Height = new GridLength(0);
                        question.r05.Height = new GridLength(0);
                        question.Width = 410;

                        // Lists the names of the project's existing sample sets under the name
                        // box.
                        for (int i = 0; i < project.series.Count; i++)
                        {
                            question.myList.Children.Add(new TextBox { Text = project.series.ElementAt(i).Name, BorderThickness = new Thickness(0) });
                        }

                        if (question.ShowDialog() == true)
                        {
                            // Copies the edited name, group and description onto the new set.
                            newserie.Name = question.myName.Text;
                            newserie.Group = question.myGroup.Text;
                            newserie.Description = question.myID.Text;

                            // Added to project.series with no key stamp. The history text reads
                            // source.Name, so source must be set.
                            project.series.Add(newserie);

                            Message addserie = new Message("", "", newserie.Name, "created a new serie " + newserie.Name + " trimmed from " + source.Name, key[0] + "." + key[1], Environment.UserName);
                            history.Add(addserie);
                        }
                        #endregion
                    }
                    else if (myTrimGrid.Visibility == System.Windows.Visibility.Visible && newtmodel != null)
                    {
                        // Trim-grid transfer branch. It has the same dialog and steps as the
                        // transfer-grid branch, but no Nw check.
                        Question question = new Question();

                        question.Title = "Add new transfer model to project?";
                        question.SkipLbL.Content = "Name:";
                        question.mySkip.Visibility = Visibility.Hidden;
                        question.myName.Visibility = Visibility.Visible;
                        question.myName.Text = newtmodel.Name;
                        question.myName.Focus();
                        question.myName.SelectAll();
                        question.StartLbL.Content = "Description:";
                        question.myStart.Visibility = Visibility.Hidden;
                        question.myID.Visibility = Visibility.Visible;
                        question.myID.Text = newtmodel.Description;
                        question.GroupLbL.Content = "Group:";
                        question.myGroup.Visibility = Visibility.Visible;
                        question.GroupLbL.Visibility = Visibility.Visible;
                        question.myGroup.Text = newtmodel.Group;

                        question.ListLbL.Visibility = Visibility.Visible;
                        question.myListSC.Visibility = Visibility.Visible;
                        question.ListLbL.Margin = new Thickness(0, 10, 5, 5);
                        question.myListSC.Margin = new Thickness(0, 10, 5, 5);


                        question.myCancel.Content = "Don't save";
                        question.myClose.Content = "Save";
                        question.myClose.IsDefault = true;
                        question.ListLbL.Content = "Transfer models:";
                        question.checkname = true;
                        question.c0.Width = new GridLength(150);
                        question.r03.Height = new GridLength(0);
                        question.r05.Height = new GridLength(0);
                        question.Width = 410;

                        for (int i = 0; i < project.tmodels.Count; i++)
                        {
                            question.myList.Children.Add(new TextBox { Text = project.tmodels.ElementAt(i).Name, BorderThickness = new Thickness(0) });
                        }

                        // Only a true result saves the transfer model.
                        if (question.ShowDialog() == true)
                        {
                            newtmodel.Name = question.myName.Text;
                            newtmodel.Group = question.myGroup.Text;
                            newtmodel.Description = question.myID.Text;
                            newtmodel.Alligator_version = "Created with Alligator version: " + version;
                            newtmodel.UID = String.Format("{0:yyyyMMdd-HHmmss-}", DateTime.Now) + newtmodel.Sn + "-" + newtmodel.Mn;

                            // A description containing the marker text tested here clears the UID
                            // that was just built. The saved model and its history entry then
                            // carry a null UID. Because the test runs on the user-edited
                            // description, editing it changes the outcome.
                            if (newtmodel.Description.Contains("ISI multi sample STD")) newtmodel.UID = null;

                            // Added to project.tmodels.
                            project.tmodels.Add(newtmodel);

                            // Logs the transfer model with its possibly null UID, Sn, Mn and Type.
                            Message addtmset = new Message(newtmodel.Name, newtmodel.UID, "", "created a transfer model for " + newtmodel.Sn + " with target " + newtmodel.Mn + " of type " + newtmodel.Type, key[0] + "." + key[1], Environment.UserName);
                            history.Add(addtmset);

                            //naslovnica
                            myProjectTMs.Visibility = Visibility.Visible;
                            // Shows the project's transfer-model section.
                            myProjectTB4.Visibility = Visibility.Visible;
                            myProjectData4.Height = double.NaN;
                        }
                    }
                }
            }
            catch (Exception mf)
            { string message = mf.Message + "\n\n" + mf.StackTrace.ToString(); WriteErrorLog(message); OnError(mf.Message + "\n\n" + mf.StackTrace); }

            // Reached after every branch that did not return early, and after a caught exception.
            // A true result means only that the user did not ask to go back to a factor choice.
            return true;
        }

        #endregion
    }
}

/*
 * Exports the LOCAL models selected in the visible model list to a model file, optionally
 * packaging them as a zipped configuration export. Selected models are sorted by Position, and
 * each one's encrypted key and owner fields are decrypted to build one summary row per model for
 * an Export_Questions dialog. Meanwhile the matching database and repeatability series are
 * resolved, asking the user about case-only name matches. After the dialog is confirmed, each
 * model's key is re-encrypted with the chosen machine identity and date cap, and the models are
 * serialized. The referenced series are then written beside the file as .spectra files. In import
 * mode, a text configuration, the model, any transfer model and the series files are gathered in
 * pathtemp and zipped into pathexport.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Security.Cryptography;
using System.Windows.Markup;
using System.Globalization;
using OxyPlot;


namespace GarteTix
{
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow, System.Windows.Markup.IComponentConnector
    {




        /// <summary>
        /// The series lists dblist and rdlist are built twice: once to fill the dialog rows, and
        /// again after saving with an extra sample-count check, because only the second result
        /// decides which .spectra files are written and copied.
        /// </summary>
        private void OnLOCALModelsSave(object sender, EventArgs e)
        {
            var lmodels = new System.Collections.ObjectModel.ObservableCollection<LOCALModel>();
            List<object> oslist;
            bool exerror;
            List<int> dblist, rdlist;

            // Selection is read only while the list is visible, so a hidden or null list yields an
            // empty selection and the method returns without any message.
            if (myLOCALModelList != null)
                if (myLOCALModelList.Visibility == System.Windows.Visibility.Visible)
                    foreach (LOCALModel lm in myLOCALModelList.SelectedItems)
                        lmodels.Add(lm);

            // Sorting by Position fixes the row order in the dialog and the order of the
            // serialized models. It also sets the 1-based index written into each constituent line
            // later.
            if (lmodels.Count < 1) return;
            else lmodels = new System.Collections.ObjectModel.ObservableCollection<LOCALModel>(lmodels.OrderBy(p => p.Position));


            // oslist holds one string[6] row per model: name, date from the key, ownership status,
            // Mn, the fixed kind "LOCAL" and the database name. exerror is passed to the dialog
            // when any database or sample set could not be resolved.
            oslist = new List<object>();
            exerror = false;

            dblist = new List<int>();
            rdlist = new List<int>();

            for (int i = 0; i < lmodels.Count; i++)
            {
                string[] clkey = null;

                // A decrypted key is dot-separated; this method reads fields 0 to 2 here and
                // writes fields 3 and 4 later. If decryption or splitting fails, a fresh
                // five-field key is built from the current machine key with a date five minutes
                // from now, leaving fields 3 and 4 null.
                try { clkey = Encryption.SimpleDecrypt(lmodels.ElementAt(i).key, auth, auth, 0).Split('.'); }
                catch { clkey = new string[5]; clkey[0] = key[0]; clkey[1] = key[1]; clkey[2] = string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now.AddMinutes(5.00)); };

                string format = "yyyyMMdd-HHmmss";
                CultureInfo provider = CultureInfo.InvariantCulture;
                // The third key field must have the exact yyyyMMdd-HHmmss form under the invariant
                // culture. For example, "20240131-235900" parses to 31 January 23:59:00, and the
                // row shows only "20240131".
                DateTime dt = DateTime.ParseExact(clkey[2], format, provider);

                string[] os = { lmodels.ElementAt(i).Name, (string.Format("{0:yyyyMMdd}", dt)), "", lmodels.ElementAt(i).Mn, "LOCAL", "" };

                string[] owner = new string[5];
                // If the owner field cannot be decrypted, owner stays an array of five nulls. The
                // owner comparison below then fails unless key holds nulls.
                try { owner = Encryption.SimpleDecrypt(lmodels.ElementAt(i).Owner, auth, auth, 0).Split('.'); }
                catch { };

                // The order of checks matters. A key whose first two fields are both empty counts
                // as a free model even when the current user is the owner or a super user.
                // Ownership is tested before SuperUser, so an owner who is also a super user is
                // shown as "owner".
                if (("" == clkey[0]) && ("" == clkey[1])) os[2] = "free model";
                else if ((key[0] == owner[0]) && (key[1] == owner[1])) os[2] = "owner";
                else if (SuperUser) os[2] = "super user";
                else os[2] = "not owner";

                bool db = false;
                bool db2 = false;
                int dbp = -1;

                // The first pass matches the series UID against the model's Database value
                // exactly. The loop does not stop at a hit, so when several series match, the last
                // index wins.
                for (int j = 0; j < series.Count; j++)
                {
                    Serie serie = series.ElementAt(j);

                    if (serie.UID == lmodels.ElementAt(i).Database)
                    {
                        os[5] = lmodels.ElementAt(i).Source;
                        db = true;
                        dbp = j;
                    }
                }

                // With no UID match, the fallback compares names case-insensitively against
                // Source. Such a match still needs the user's consent because it may be a
                // different database; declining marks the row "(missing)" and sets exerror.
                if (!db)
                {
                    for (int j = 0; j < series.Count; j++)
                    {
                        Serie serie = series.ElementAt(j);

                        if (serie.Name.ToLower() == lmodels.ElementAt(i).Source.ToLower())
                        {
                            db2 = true;
                            dbp = j;
                        }
                    }

                    if (db2)
                    {
                        if (MessageBox.Show("Database '" + lmodels.ElementAt(i).Source + "' for LOCAL model  '" + lmodels.ElementAt(i).Name + "' not found or not identical to original database. \r\n\r\nContinue with database '" + series.ElementAt(dbp).Name + "'?", "Question", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        { os[5] = series.ElementAt(dbp).Name; if (!dblist.Contains(dbp)) dblist.Add(dbp); }
                        else { os[5] = lmodels.ElementAt(i).Source + " (missing)"; exerror = true; }
                    }
                    else
                    {
                        // With neither a UID nor a name match, the user is only warned, and the
                        // row's database column shows the Source name with "(missing)".
                        OnWarning("Database '" + lmodels.ElementAt(i).Source + "' for LOCAL model  '" + lmodels.ElementAt(i).Name + "' not found or not identical to original database.");
                        os[5] = lmodels.ElementAt(i).Source + " (missing)";
                        exerror = true;
                    }
                }
                else
                { if (!dblist.Contains(dbp)) dblist.Add(dbp); }

                bool rs = false;
                bool rs2 = false;
                int rsp = -1;

                // A repeatability set is checked only when RepeatSet1 is non-empty, but the
                // comparisons themselves use RepeatSet. An unresolved set overwrites column 5 of
                // the row, replacing the database name shown there.
                if (lmodels.ElementAt(i).RepeatSet1.Length > 0)
                {
                    for (int j = 0; j < series.Count; j++)
                    {
                        Serie serie = series.ElementAt(j);

                        // Unlike the database search, the repeatability search first matches the
                        // exact name, not a UID. The last matching series index wins.
                        if (serie.Name == lmodels.ElementAt(i).RepeatSet)
                        {
                            rs = true;
                            rsp = j;
                        }
                    }

                    if (!rs)
                    {
                        for (int j = 0; j < series.Count; j++)
                        {
                            Serie serie = series.ElementAt(j);

                            if (serie.Name.ToLower() == lmodels.ElementAt(i).RepeatSet.ToLower())
                            {
                                rs2 = true;
                                rsp = j;
                            }
                        }

                        if (rs2)
                        {
                            if (MessageBox.Show("Repeatability samples '" + lmodels.ElementAt(i).RepeatSet + "' for LOCAL model  '" + lmodels.ElementAt(i).Name + "' not found or not identical to original sample set. \r\n\r\nContinue with sample set '" + series.ElementAt(rsp).Name + "'?", "Question", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            { if (!rdlist.Contains(rsp)) rdlist.Add(rsp); }
                            else { os[5] = lmodels.ElementAt(i).RepeatSet + " (missing)"; exerror = true; }
                        }
                        else
                        {
                            OnWarning("Repeatabiltity samples '" + lmodels.ElementAt(i).RepeatSet + "' for LOCAL model  '" + lmodels.ElementAt(i).Name + "' not found or not identical to original sample set.");
                            os[5] = lmodels.ElementAt(i).RepeatSet + " (missing)";
                            exerror = true;
                        }
                    }
                    else
                    { if (!rdlist.Contains(rsp)) rdlist.Add(rsp); }
                }

                // Each row is added whether or not its series were found; exerror is what tells
                // the dialog that something is missing.
                oslist.Add(os);
            }

            var export = new Export_Questions();
            // The machine identity starts as the current key's first two fields joined by a dot.
            // The dialog may replace it, and the code after the dialog expects its first character
            // to be a separator.
            export.sMachine = key[0] + "." + key[1];
            export.Name.Text = project.Name;

            export.clients = clients;
            export.Models.Columns[5].Header = "LOCAL Database";
            export.slistt = oslist;
            export.exerror = exerror;
            // The dialog starts with a date limit 20 years ahead. After confirmation, any key date
            // later than export.dt is lowered to it, so this default caps dates only slightly.
            export.dt = DateTime.Now.AddYears(20);
            export.display();
            // Import-file mode cannot be chosen here, and encryption is forced on. This also
            // restricts the save dialog below to the encrypted extension.
            export.Importfile.IsChecked = false;
            export.Importfile.IsEnabled = false;
            export.Importfile.Visibility = Visibility.Hidden;
            export.Encrypt.IsEnabled = false;
            export.Encrypt.IsChecked = true;
            export.encrypt = true;
            export.Size.Visibility = Visibility.Hidden;

            // Cancelling the export dialog skips all saving and ends with the "aborted" message at
            // the bottom.
            if (export.ShowDialog().GetValueOrDefault())
            {
                string[] clmachine;

                // After the first character is dropped, a list such as "A.B;C.D" is split per
                // entry into parallel fields, giving clmachine[0] = "A;C" and clmachine[1] =
                // "B;D". Each field starts as null, so the concatenation yields ";A;C", and the
                // leading ';' is removed below.
                if (export.sMachine.Substring(1).Contains(";"))
                {
                    clmachine = new string[2];
                    string[] cstr = export.sMachine.Substring(1).Split(';');
                    for (int i = 0; i < cstr.Length; i++)
                    {
                        if (cstr[i] != "")
                        {
                            string[] cstr2 = cstr[i].Split('.');
                            clmachine[0] += ";" + cstr2[0];
                            clmachine[1] += ";" + cstr2[1];
                        }
                    }

                    clmachine[0] = clmachine[0].Substring(1);
                    clmachine[1] = clmachine[1].Substring(1);
                }
                else clmachine = export.sMachine.Substring(1).Split('.');

                // When the machine text has no dot and the selected machine entry contains "free",
                // both fields become empty. The rewritten key is then classified as "free model"
                // by the check used when rows are built.
                if (clmachine.Length < 2)
                {
                    if ((export.Machine.Items[export.Machine.SelectedIndex] as SelectableObject<string>).ObjectData.Contains("free"))
                    {
                        clmachine = new string[2];
                        clmachine[0] = "";
                        clmachine[1] = "";
                    }
                }

                // Each key is decrypted again from the unchanged model data, with the same
                // fallback as above. Only the date cap and the new fields are applied before the
                // key is re-encrypted.
                for (int i = 0; i < lmodels.Count; i++)
                {
                    string[] clkey = null;

                    try { clkey = Encryption.SimpleDecrypt(lmodels.ElementAt(i).key, auth, auth, 0).Split('.'); }
                    catch { clkey = new string[5]; clkey[0] = key[0]; clkey[1] = key[1]; clkey[2] = string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now.AddMinutes(5.00)); };

                    string format = "yyyyMMdd-HHmmss";
                    CultureInfo provider = CultureInfo.InvariantCulture;
                    DateTime dt = DateTime.ParseExact(clkey[2], format, provider);

                    if (export.dt < dt)
                    {
                        clkey[2] = string.Format("{0:yyyyMMdd-HHmmss}", export.dt);
                    }

                    // Fields 0 and 1 are replaced by the chosen machine identity, which may be
                    // ';'-joined lists. Field 3 receives Ns, and field 4 receives Mean rounded
                    // with "#0", so 12.6 becomes "13".
                    clkey[0] = clmachine[0];
                    clkey[1] = clmachine[1];
                    clkey[3] = lmodels.ElementAt(i).Ns + "" ?? "";
                    clkey[4] = lmodels.ElementAt(i).Mean.ToString("#0") ?? "";

                    // The key is decrypted with auth but re-encrypted with crypt. It is assigned
                    // back to each selected model object before the collection is serialized.
                    lmodels.ElementAt(i).key = Encryption.SimpleEncrypt(string.Join(".", clkey), crypt, crypt, null);
                }


                var dialog = new Microsoft.Win32.SaveFileDialog();
                // Only the two listed extensions trigger serialization. A name ending in anything
                // else writes no model file, but the series export below still runs.
                if (export.encrypt)
                    dialog.Filter = "Encrypted Alligator LOCAL Model Files|*.LOCALmodels-enc";
                else
                    dialog.Filter = "Alligator LOCAL Model Files|*.LOCALmodels|Encrypted Alligator LOCAL Model Files|*.LOCALmodels-enc";
                dialog.InitialDirectory = pathname;
                dialog.CheckFileExists = false;
                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    if (dialog.FileName.ToLower().EndsWith(".localmodels"))
                        SerializeObject(dialog.FileName, lmodels);
                    else if (dialog.FileName.ToLower().EndsWith(".localmodels-enc"))
                        SerializeObject(dialog.FileName, lmodels);

                    // The series lists are rebuilt from scratch. A series now qualifies by name
                    // and only when its Ns is at least the model's Nsdb; the UID is not used in
                    // this pass.
                    dblist = new List<int>();
                    rdlist = new List<int>();

                    for (int i = 0; i < lmodels.Count; i++)
                    {
                        bool db = false;
                        bool db2 = false;
                        bool db3 = false;
                        bool rs3 = false;
                        int dbp = -1;
                        int rsp = -1;

                        for (int j = 0; j < series.Count; j++)
                        {
                            Serie serie = series.ElementAt(j);

                            if ((serie.Name == lmodels.ElementAt(i).Source) && (serie.Ns >= lmodels.ElementAt(i).Nsdb))
                            {
                                db = true;
                                dbp = j;
                            }

                            // The exact repeatability match is found in the same loop as the
                            // database match, again keeping the last matching index.
                            if ((lmodels.ElementAt(i).RepeatSet1.Length > 0) && (serie.Name == lmodels.ElementAt(i).RepeatSet))
                            {
                                rs3 = true;
                                rsp = j;
                            }
                        }

                        if (!db)
                        {
                            for (int j = 0; j < series.Count; j++)
                            {
                                Serie serie = series.ElementAt(j);

                                if ((serie.Name.ToLower() == lmodels.ElementAt(i).Source.ToLower()) && (serie.Ns >= lmodels.ElementAt(i).Nsdb))
                                {
                                    db2 = true;
                                    dbp = j;
                                }
                            }

                            if (db2)
                            {
                                if (MessageBox.Show("Database '" + lmodels.ElementAt(i).Source + "' for LOCAL model  '" + lmodels.ElementAt(i).Name + "' not found or not identical to original database. \r\n\r\nContinue with database '" + series.ElementAt(dbp).Name + "'?", "Question", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                { if (!dblist.Contains(dbp)) dblist.Add(dbp); }
                            }
                            else OnWarning("Database '" + lmodels.ElementAt(i).Source + "' for LOCAL model  '" + lmodels.ElementAt(i).Name + "' not found or not identical to original database.");
                        }
                        else
                        { if (!dblist.Contains(dbp)) dblist.Add(dbp); }

                        if (lmodels.ElementAt(i).RepeatSet1.Length > 0)
                        {
                            if (!rs3)
                            {
                                for (int j = 0; j < series.Count; j++)
                                {
                                    Serie serie = series.ElementAt(j);

                                    if (serie.Name.ToLower() == lmodels.ElementAt(i).RepeatSet.ToLower())
                                    {
                                        db3 = true;
                                        rsp = j;
                                    }
                                }

                                if (db3)
                                {
                                    // Declining a case-insensitive match here only leaves the
                                    // series out of rdlist. Nothing in this pass marks the model
                                    // as missing.
                                    if (MessageBox.Show("Repeatability samples '" + lmodels.ElementAt(i).RepeatSet + "' for LOCAL model  '" + lmodels.ElementAt(i).Name + "' not found or not identical to original database. \r\n\r\nContinue with database '" + series.ElementAt(rsp).Name + "'?", "Question", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                    { if (!rdlist.Contains(rsp)) rdlist.Add(rsp); }
                                }
                                else OnWarning("Database '" + lmodels.ElementAt(i).RepeatSet + "' for LOCAL model  '" + lmodels.ElementAt(i).Name + "' not found or not identical to original sample set.");
                            }
                            else
                            { if (!rdlist.Contains(rsp)) rdlist.Add(rsp); }
                        }
                    }

                    // collist lists every chosen series as "<Name>.spectra" for the final message,
                    // including those skipped because the file already existed.
                    string collist = "\n\nDatabase file(s) for LOCAL models:\n";

                    foreach (int i in dblist)
                    {
                        collist += "\t'" + series.ElementAt(i).Name + ".spectra'\n";

                        // Each series is written next to the saved model file, using the folder
                        // part up to and including the last backslash. An existing file is never
                        // overwritten, and the warning about it is shown only outside import mode.
                        if (!File.Exists(dialog.FileName.Substring(0, dialog.FileName.LastIndexOf(@"\") + 1) + series.ElementAt(i).Name + ".spectra"))
                            SerializeObject(dialog.FileName.Substring(0, dialog.FileName.LastIndexOf(@"\") + 1) + series.ElementAt(i).Name + ".spectra", series.ElementAt(i));
                        else if (!export.importfile)
                            OnWarning("Database file '" + dialog.FileName.Substring(0, dialog.FileName.LastIndexOf(@"\") + 1) + series.ElementAt(i).Name + ".spectra' already exists. Not exported!");
                    }

                    collist += "\n\nRepeatability sample set(s) for LOCAL models:\n";

                    foreach (int i in rdlist)
                    {
                        collist += "\t'" + series.ElementAt(i).Name + ".spectra'\n";

                        if (!File.Exists(dialog.FileName.Substring(0, dialog.FileName.LastIndexOf(@"\") + 1) + series.ElementAt(i).Name + ".spectra"))
                            SerializeObject(dialog.FileName.Substring(0, dialog.FileName.LastIndexOf(@"\") + 1) + series.ElementAt(i).Name + ".spectra", series.ElementAt(i));
                        else if (!export.importfile)
                            OnWarning("Repeatability sample set '" + dialog.FileName.Substring(0, dialog.FileName.LastIndexOf(@"\") + 1) + series.ElementAt(i).Name + ".spectra' already exists. Not exported!");
                    }

                    // In normal mode the series listing is appended only when at least one
                    // database was chosen, so the repeatability list is not shown on its own.
                    if (!export.importfile)
                    {
                        if (dblist.Count > 0)
                            OnInformation("Finished saving LOCAL models to file: '" + dialog.FileName + "'" + collist);
                        else
                            OnInformation("Finished saving LOCAL models to file: '" + dialog.FileName + "'");
                    }
                    else if (export.importfile)
                    {
                        List<string> stdnames = new List<string>();
                        stdnames.Add("don't use any transfer model");

                        List<TModel> tmodellist = new List<TModel>();

                        // Transfer models are offered only when the first row's Mn is non-empty.
                        // Only transfer models with the same Mn and a non-null UID are listed.
                        // tmodellist stays aligned with stdnames shifted by one, because entry 0
                        // of stdnames is the "don't use" choice.
                        if ((oslist.ElementAt(0) as string[])[3].Length > 0)
                            for (int i = 0; i < tmodels.Count; i++)
                            {
                                if ((tmodels.ElementAt(i).Mn == (oslist.ElementAt(0) as string[])[3]) && (tmodels.ElementAt(i).UID != null))
                                {
                                    stdnames.Add(tmodels.ElementAt(i).Name + ": " + tmodels.ElementAt(i).Sn + " => " + tmodels.ElementAt(i).Mn);
                                    tmodellist.Add(tmodels.ElementAt(i));
                                }
                            }

                        var question = new Question();
                        question.Title = "Enter details for product configuration";
                        question.myName.Text = "";
                        question.myID.Text = "";
                        question.stdmodels.ItemsSource = stdnames;
                        question.stdmodels.SelectedIndex = 0;
                        question.OnExport();

                        if (question.ShowDialog().GetValueOrDefault())
                        {
                            // Subtracting one maps the choice list onto tmodellist: index 0 gives
                            // -1 (no transfer model), and index 2 gives tmodellist[1].
                            int idx = question.stdmodels.SelectedIndex - 1;
                            string stdname = "";

                            // The configuration is plain "Key = value" lines despite the
                            // variable's name. Filename and Pathname are the two halves of the
                            // saved path, split at its last backslash.
                            string xmlfile = "";
                            xmlfile += ("Name = " + question.myName.Text + "\n");
                            xmlfile += ("ProductCode = " + question.myID.Text + "\n");
                            xmlfile += ("Created = " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\n");
                            xmlfile += ("Filename = " + dialog.FileName.Substring(dialog.FileName.LastIndexOf(@"\") + 1) + "\n");
                            xmlfile += ("Pathname = " + dialog.FileName.Substring(0, dialog.FileName.LastIndexOf(@"\") + 1) + "\n");

                            if (idx > -1)
                            {
                                // The whole path is lower-cased. The "-enc" form is replaced
                                // first, so "prod.localmodels-enc" becomes "prod.tmodel" rather
                                // than "prod.tmodel-enc".
                                stdname = dialog.FileName.ToLower().Replace(".localmodels-enc", ".tmodel").Replace(".localmodels", ".tmodel");
                                SerializeObject(stdname, tmodellist.ElementAt(idx));
                                xmlfile += ("STDname = " + stdname.Substring(dialog.FileName.LastIndexOf(@"\") + 1) + "\n");
                            }
                            else
                                xmlfile += ("STDname =   \n");

                            xmlfile += ("CC = " + question.cc.ToString() + "\n");
                            xmlfile += ("IntSc = " + question.IntScan.IsChecked + "\n");
                            xmlfile += ("RMS = " + question.RMS.IsChecked + "\n");
                            xmlfile += ("Limits = " + question.myLimit.Value + "\n");
                            // The dialog's 0-based cup selection is written as a 1-based value.
                            // PSSNInc below is cast to int, dropping any fraction.
                            xmlfile += ("ForceLC = " + (question.ForceCup.SelectedIndex + 1) + "\n");
                            xmlfile += ("RS = " + question.myRS.Value + "\n");
                            xmlfile += ("SS = " + question.mySS.Value + "\n");
                            xmlfile += ("PSO = " + question.PSO + "\n");
                            xmlfile += ("PSOText = " + question.myText.Text + "\n");
                            xmlfile += ("PSOFolder = " + question.myFolder.Text + "\n");
                            xmlfile += ("PSSN = " + question.PSSN + "\n");
                            xmlfile += ("PSSNText = " + question.mySNText.Text + "\n");
                            xmlfile += ("PSSNInc = " + (int)question.myPSSNInc.Value + "\n");

                            for (int i = 0; i < lmodels.Count; i++)
                            {
                                // Each line is "Constituent =
                                // Name;0;1;Name;Unit;True;3;position;Mn;0;0;Max". For the second
                                // model, the position is 2. The numbers are formatted with the
                                // current culture.
                                string xmlconstituent = ("Constituent = " + lmodels.ElementAt(i).Name);

                                //  ID;Concentration;Uncertainty;Name;Unit;Visible;PredefinedMinMax;Prediction in Configuration File

                                xmlconstituent += (";" + 0.0);
                                xmlconstituent += (";" + 1.0);
                                xmlconstituent += (";" + lmodels.ElementAt(i).Name);
                                xmlconstituent += (";" + lmodels.ElementAt(i).Unit);
                                xmlconstituent += (";True");
                                xmlconstituent += (";" + 3);
                                xmlconstituent += (";" + (1 + i));
                                xmlconstituent += (";" + lmodels.ElementAt(i).Mn);

                                xmlconstituent += (";" + 0.0);
                                xmlconstituent += (";" + 0.0);
                                xmlconstituent += (";" + lmodels.ElementAt(i).Max + "\n");


                                xmlfile += xmlconstituent;
                            }

                            // The temp folder is emptied first, so the zip holds only this export
                            // and the File.Copy calls below do not find an existing target.
                            foreach (string oldfile in Directory.GetFiles(pathtemp)) File.Delete(oldfile);

                            StreamWriter sw = new StreamWriter(pathtemp + "Model" + question.myName.Text + ".config");

                            sw.WriteLine(xmlfile);
                            sw.Close();

                            // A missing model or transfer file returns at once. Files already
                            // placed in pathtemp stay there, and no zip is created.
                            if ((dialog.FileName.Length > 3) && System.IO.File.Exists(dialog.FileName))
                            { File.Copy(dialog.FileName, pathtemp + dialog.FileName.Substring(dialog.FileName.LastIndexOf(@"\") + 1)); }
                            else if (dialog.FileName.Length > 3)
                            { OnWarning("Model File " + dialog.FileName + "  missing"); return; }

                            if ((stdname.Length > 3) && System.IO.File.Exists(stdname))
                            { File.Copy(stdname, pathtemp + stdname.Substring(dialog.FileName.LastIndexOf(@"\") + 1)); }
                            else if (stdname.Length > 3)
                            { OnWarning("Model File " + stdname + "  missing"); return; }

                            foreach (int i in dblist)
                            {
                                // A reduced encrypted database named "<series>-<model file base
                                // name>-red.spectra-enc" is preferred. For example, saving
                                // "C:\x\Prod.LOCALmodels" with series "Wheat" looks for
                                // "C:\x\Wheat-Prod-red.spectra-enc", then falls back to
                                // "C:\x\Wheat.spectra".
                                if (File.Exists(dialog.FileName.Substring(0, dialog.FileName.LastIndexOf(@"\") + 1) + series.ElementAt(i).Name + "-" + dialog.FileName.Substring(dialog.FileName.LastIndexOf(@"\") + 1, dialog.FileName.LastIndexOf(@".") - dialog.FileName.LastIndexOf(@"\") - 1) + "-red.spectra-enc"))
                                { File.Copy(dialog.FileName.Substring(0, dialog.FileName.LastIndexOf(@"\") + 1) + series.ElementAt(i).Name + "-" + dialog.FileName.Substring(dialog.FileName.LastIndexOf(@"\") + 1, dialog.FileName.LastIndexOf(@".") - dialog.FileName.LastIndexOf(@"\") - 1) + "-red.spectra-enc", pathtemp + series.ElementAt(i).Name + "-" + dialog.FileName.Substring(dialog.FileName.LastIndexOf(@"\") + 1, dialog.FileName.LastIndexOf(@".") - dialog.FileName.LastIndexOf(@"\") - 1) + "-red.spectra-enc"); }
                                else if (File.Exists(dialog.FileName.Substring(0, dialog.FileName.LastIndexOf(@"\") + 1) + series.ElementAt(i).Name + ".spectra"))
                                {
                                    File.Copy(dialog.FileName.Substring(0, dialog.FileName.LastIndexOf(@"\") + 1) + series.ElementAt(i).Name + ".spectra", pathtemp + series.ElementAt(i).Name + ".spectra");
                                }
                                else
                                { OnWarning("Database file " + dialog.FileName.Substring(0, dialog.FileName.LastIndexOf(@"\") + 1) + series.ElementAt(i).Name + ".spectra missing"); return; }
                            }

                            foreach (int i in rdlist)
                            {
                                if (File.Exists(dialog.FileName.Substring(0, dialog.FileName.LastIndexOf(@"\") + 1) + series.ElementAt(i).Name + ".spectra"))
                                    File.Copy(dialog.FileName.Substring(0, dialog.FileName.LastIndexOf(@"\") + 1) + series.ElementAt(i).Name + ".spectra", pathtemp + series.ElementAt(i).Name + ".spectra");
                                else
                                { OnWarning("Repeatability sample set " + dialog.FileName.Substring(0, dialog.FileName.LastIndexOf(@"\") + 1) + series.ElementAt(i).Name + ".spectra missing"); return; }
                            }

                            DateTime dt = DateTime.Now;
                            // The archive name uses the configuration name and a second-resolution
                            // timestamp. The same timestamp is reused in the success message.
                            System.IO.Compression.ZipFile.CreateFromDirectory(pathtemp, pathexport + "Model " + question.myName.Text + "-" + string.Format("{0:yyyyMMdd-HHmmss}", dt) + ".export");

                            // The temp folder's files are deleted after zipping, so the next
                            // export starts from an empty folder.
                            string[] files = Directory.GetFiles(pathtemp);
                            for (int i = 0; i < files.Length; i++) File.Delete(files[i]);

                            OnInformation("Configuration File  'Model " + question.myName.Text + "-" + string.Format("{0:yyyyMMdd-HHmmss}", dt) + ".export'  Created Successfully!");
                        }
                    }
                }
            }
            else OnInformation("Saving LOCALmodels to file aborted.");
        }
    }
}

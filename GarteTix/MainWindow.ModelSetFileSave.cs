/*
 * Exports the active model set, either as one serialized .models or .models-enc file or as
 * .eqa/.pca/.lib files, and can also package the export with a product configuration into a zipped
 * .export archive. OnModelSetSave first resolves the ModelSet to use. From each model's decrypted
 * key and owner string it builds one summary row, and it passes these rows and a cloned client
 * list to the Export_Questions dialog. After the dialog it works only on a deep clone of the set:
 * it rewrites every key with the chosen machine codes and a possibly shorter expiry, asks for a
 * file name and branches on the extension. Databases and repeatability sets of LOCAL models are
 * tracked as indexes into series and written next to the output file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using Accord.IO;
using Accord.MachineLearning;
using Accord.Statistics.Analysis;
using Microsoft.Win32;

namespace GarteTix
{
    public partial class MainWindow
    {
        //#############################################################################################################
        // Model set functions
        //#############################################################################################################

        /// <summary>
        /// This function exports the active model set to a binary .models file. It checks first, if a linked project file is open.
        /// Optionally it encrypts and compresses the model set (so other users cannot see the spectra).
        /// </summary>
        private void OnModelSetSave(object sender, EventArgs e)
        {
            // The whole export, including every dialog and file write, sits in one try. An
            // exception from parsing, decryption or I/O therefore ends the export with a logged
            // error. Files already written before the exception stay on disk.
            try
            {
                // When the project panel is visible, its selected model set replaces whatever
                // aktivemodelset held. Otherwise the previously active set is used unchanged.
                if (myProjectData.Visibility == System.Windows.Visibility.Visible)
                {
                    aktivemodelset = myProjectModelSets.SelectedItem as ModelSet;
                }
                // This fallback runs only when no set is active. It stops with a message if the
                // project holds no sets or nothing is marked, and otherwise takes the selected
                // item.
                if (aktivemodelset == null)
                {
                    if (modelsets.Count == 0)
                    {
                        OnInformation("No modelsets in project.");
                        return;
                    }
                    // The abort needs both CurrentItem and SelectedItem to be null. With only one
                    // of them set, execution continues to the SelectedItem cast below.
                    if (myProjectModelSets.CurrentItem == null && myProjectModelSets.SelectedItem == null)
                    {
                        OnInformation("No modelset marked in project view.");
                        return;
                    }
                    aktivemodelset = myProjectModelSets.SelectedItem as ModelSet;
                }

                // slist collects one six-element string array per model for the dialog grid. The
                // columns are: [0] name, [1] expiry day as yyyyMMdd, [2] ownership text, [3]
                // master number Mn, [4] model type label and [5] source database (filled only for
                // LOCAL models).
                List<object> slist = new List<object>();
                // exerror becomes true when a LOCAL model's database or repeatability set cannot
                // be resolved or is declined. It is handed to the dialog unchanged.
                bool exerror = false;  // use local databases or sample sets which can't be found?
                Export_Questions myquestions = new Export_Questions();
                // unterschiedlich starts true and is cleared as soon as any keyed model has a
                // first or second key part that differs from the first keyed model's parts. Once
                // false, it stays false for the rest of the scan.
                bool unterschiedlich = true;
                // code holds the first two key parts of the first keyed model. code[0] stays null
                // until that model is seen, and each loop uses this null check to recognise the
                // first model.
                string[] code = new string[2];

                // PLS rows come first. The MLR, LOCAL, SVM, ANN, PCA and DA blocks below repeat
                // the same key and ownership logic with a different type label, so a change here
                // usually has to be mirrored in all of them.
                if (aktivemodelset.models != null)
                {
                    for (int i = 0; i < aktivemodelset.models.Count; i++)
                    {
                        string[] myEKey = null;
                        try
                        {
                            // The stored key is decrypted with auth and split on '.'. Parts [0]
                            // and [1] are the pair later joined into sMachine, part [2] is an
                            // expiry stamp in yyyyMMdd-HHmmss form, and parts [3] and [4] are
                            // rewritten on export with sample count and mean.
                            myEKey = Encryption.SimpleDecrypt(aktivemodelset.models.ElementAt(i).key, auth, auth).Split('.');
                        }
                        catch
                        {
                            // If decryption or splitting throws, a five-part key is built instead.
                            // It uses this installation's key[0] and key[1] and an expiry five
                            // minutes from now, so the model counts as belonging to the current
                            // machine and part [2] still parses below.
                            myEKey = new string[5];
                            myEKey[0] = key[0];
                            myEKey[1] = key[1];
                            myEKey[2] = string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now.AddMinutes(5));
                        }
                        // After the first keyed model, each model's pair is compared with the pair
                        // stored in code. A single mismatch in either part clears unterschiedlich.
                        if (code[0] != null)
                        {
                            if (code[0] != myEKey[0] || code[1] != myEKey[1]) unterschiedlich = false;
                        }
                        else
                        {
                            code[0] = myEKey[0];
                            code[1] = myEKey[1];
                        }
                        // now we need to check the MID
                        string format = "yyyyMMdd-HHmmss";
                        CultureInfo provider = CultureInfo.InvariantCulture;
                        // ParseExact with the invariant culture accepts only the exact
                        // yyyyMMdd-HHmmss layout. A missing or malformed part [2] throws, and the
                        // outer catch then ends the export.
                        DateTime holder_new = DateTime.ParseExact(myEKey[2], format, provider);
                        // Only the day of the expiry goes into the row; the time is dropped by the
                        // yyyyMMdd format. Ownership starts empty and is set by the checks below.
                        string[] temp = new string[6];
                        temp[0] = aktivemodelset.models.ElementAt(i).Name;
                        temp[1] = string.Format("{0:yyyyMMdd}", holder_new);
                        temp[2] = "";
                        temp[3] = aktivemodelset.models.ElementAt(i).Mn;
                        temp[4] = "PLS";
                        temp[5] = "";
                        
                        string[] holdermaster = new string[5];
                        try
                        {
                            // Owner is decrypted the same way as the key. If that fails,
                            // holdermaster keeps five null entries, so the owner comparison below
                            // succeeds only if key's parts are null as well.
                            holdermaster = Encryption.SimpleDecrypt(aktivemodelset.models.ElementAt(i).Owner, auth, auth).Split('.');
                        }
                        catch { }
                        // Ownership is decided in this order: a matching owner pair gives "owner";
                        // a key with empty first and second parts gives "free model"; the
                        // SuperUser flag gives "super user"; anything else gives "not owner". An
                        // owner who is also a super user is shown as owner.
                        if (key[0] == holdermaster[0] && key[1] == holdermaster[1])
                        {
                            temp[2] = "owner";
                        }
                        else if (myEKey[0] == "" && myEKey[1] == "")
                        {
                            temp[2] = "free model";
                        }
                        else if (SuperUser)
                        {
                            temp[2] = "super user";
                        }
                        else
                        {
                            temp[2] = "not owner";
                        }

                        // Rows are stored as object. Later code casts them back to string[] when
                        // it reads column 3.
                        slist.Add(temp);
                    }
                }
                // MLR rows: the key fallback, pair comparison, expiry day and ownership order are
                // identical to the PLS block, with the label "MLR".
                if (aktivemodelset.mlrmodels != null)
                {
                    for (int i = 0; i < aktivemodelset.mlrmodels.Count; i++)
                    {
                        string[] myEKey = null;
                        try
                        {
                            myEKey = Encryption.SimpleDecrypt(aktivemodelset.mlrmodels.ElementAt(i).key, auth, auth).Split('.');
                        }
                        catch
                        {
                            myEKey = new string[5];
                            myEKey[0] = key[0];
                            myEKey[1] = key[1];
                            myEKey[2] = string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now.AddMinutes(5));
                        }
                        if (code[0] != null)
                        {
                            if (code[0] != myEKey[0] || code[1] != myEKey[1]) unterschiedlich = false;
                        }
                        else
                        {
                            code[0] = myEKey[0];
                            code[1] = myEKey[1];
                        }
                        // now we need to check the MID
                        string format = "yyyyMMdd-HHmmss";
                        CultureInfo provider = CultureInfo.InvariantCulture;
                        DateTime holder_new = DateTime.ParseExact(myEKey[2], format, provider);
                        string[] temp = new string[6];
                        temp[0] = aktivemodelset.mlrmodels.ElementAt(i).Name;
                        temp[1] = string.Format("{0:yyyyMMdd}", holder_new);
                        temp[2] = "";
                        temp[3] = aktivemodelset.mlrmodels.ElementAt(i).Mn;
                        temp[4] = "MLR";
                        temp[5] = "";

                        string[] holdermaster = new string[5];
                        try
                        {
                            holdermaster = Encryption.SimpleDecrypt(aktivemodelset.mlrmodels.ElementAt(i).Owner, auth, auth).Split('.');
                        }
                        catch { }
                        if (key[0] == holdermaster[0] && key[1] == holdermaster[1])
                        {
                            temp[2] = "owner";
                        }
                        else if (myEKey[0] == "" && myEKey[1] == "")
                        {
                            temp[2] = "free model";
                        }
                        else if (SuperUser)
                        {
                            temp[2] = "super user";
                        }
                        else
                        {
                            temp[2] = "not owner";
                        }
                        
                        slist.Add(temp);
                    }
                }
                //=>
                List<int> copieddb = new List<int>();
                // copieddb and copiedsset hold positions in series, not UIDs. They list the
                // databases and repeatability sets that LOCAL models need, and Contains is checked
                // before each Add so that every index appears once.
                List<int> copiedsset = new List<int>();

                if (aktivemodelset.localmodels != null)
                {
                    // Every LOCAL model renames the grid's sixth column header to "LOCAL
                    // Database". The header therefore changes as soon as the set contains at least
                    // one LOCAL model.
                    for (int i = 0; i < aktivemodelset.localmodels.Count; i++)
                    {
                        //set label in table displayed to "LOCAL"

                        myquestions.Models.Columns[5].Header = "LOCAL Database";

                        // The key, pair comparison, expiry and ownership handling below match the
                        // PLS block. The LOCAL-specific work is the database and repeatability set
                        // lookup that follows it.
                        string[] myEKey = null;
                        try
                        {
                            myEKey = Encryption.SimpleDecrypt(aktivemodelset.localmodels.ElementAt(i).key, auth, auth).Split('.');
                        }
                        catch
                        {
                            myEKey = new string[5];
                            myEKey[0] = key[0];
                            myEKey[1] = key[1];
                            myEKey[2] = string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now.AddMinutes(5));
                        }

                        if (code[0] != null)
                        {
                            if (code[0] != myEKey[0] || code[1] != myEKey[1]) unterschiedlich = false;
                        }
                        else
                        {
                            code[0] = myEKey[0];
                            code[1] = myEKey[1];
                        }

                        // now we need to check the MID
                        string format = "yyyyMMdd-HHmmss";
                        CultureInfo provider = CultureInfo.InvariantCulture;
                        DateTime holder_new = DateTime.ParseExact(myEKey[2], format, provider);
                        string[] temp = new string[6];
                        temp[0] = aktivemodelset.localmodels.ElementAt(i).Name;
                        temp[1] = string.Format("{0:yyyyMMdd}", holder_new);
                        temp[2] = "";
                        temp[3] = aktivemodelset.localmodels.ElementAt(i).Mn;
                        temp[4] = "LOCAL";
                        temp[5] = "";
                        
                        string[] holdermaster = new string[5];
                        try
                        {
                            holdermaster = Encryption.SimpleDecrypt(aktivemodelset.localmodels.ElementAt(i).Owner, auth, auth).Split('.');
                        }
                        catch { }
                        if (key[0] == holdermaster[0] && key[1] == holdermaster[1])
                        {
                            temp[2] = "owner";
                        }
                        else if (myEKey[0] == "" && myEKey[1] == "")
                        {
                            temp[2] = "free model";
                        }
                        else if (SuperUser)
                        {
                            temp[2] = "super user";
                        }
                        else
                        {
                            temp[2] = "not owner";
                        }

                        // The database is looked up first by UID, comparing series UID with the
                        // model's Database, and then by case-insensitive name, comparing series
                        // Name with Source. The loops do not break, so with several matches the
                        // last matching series entry wins.
                        bool databaseFound = false;
                        bool databaseFoundByName = false;
                        var whichDB = -1;
                        for (int j = 0; j < series.Count; j++)
                        {
                            Serie dbs = series.ElementAt(j);
                            // Only a UID match puts the model's stored Source name into column 5.
                            // The name-based fallback writes the matched series name instead, or
                            // the original name followed by " (missing)".
                            if (dbs.UID == aktivemodelset.localmodels.ElementAt(i).Database)   // ### 
                            {
                                temp[5] = aktivemodelset.localmodels.ElementAt(i).Source;
                                databaseFound = true;
                                whichDB = j;
                            }
                        }
                        // Without a UID match the user decides per model. Accepting a name match
                        // records that database for export. Declining, or finding no name match at
                        // all, marks the row as missing and sets exerror.
                        if (!databaseFound)
                        {
                            for (int j = 0; j < series.Count; j++)
                            {
                                Serie dbs = series.ElementAt(j);
                                // ToLower on both sides makes this comparison case-insensitive.
                                // For example, a Source of "Wheat" matches a series named "WHEAT".
                                if (dbs.Name.ToLower() == aktivemodelset.localmodels.ElementAt(i).Source.ToLower())
                                {
                                    databaseFoundByName = true;
                                    whichDB = j;
                                }
                            }
                            if (databaseFoundByName)
                            {
                                // Yes shows the substituted series name in the row and records its
                                // index once in copieddb. No keeps the original Source name with "
                                // (missing)" appended.
                                if (MessageBox.Show("Database '" + aktivemodelset.localmodels.ElementAt(i).Source + "' for LOCAL model  '" + aktivemodelset.localmodels.ElementAt(i).Name + "' not found or not identical to original database. \r\n\r\nContinue with database '" + series.ElementAt(whichDB).Name + "'?", "Question", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                { temp[5] = series.ElementAt(whichDB).Name; if (!copieddb.Contains(whichDB)) copieddb.Add(whichDB); }
                                else { temp[5] = aktivemodelset.localmodels.ElementAt(i).Source + " (missing)"; exerror = true; }
                            }
                            else
                            {
                                // No name match either: the user gets a warning with no choice,
                                // and the row is flagged missing.
                                OnWarning("Database '" + aktivemodelset.localmodels.ElementAt(i).Source + "' for LOCAL model  '" + aktivemodelset.localmodels.ElementAt(i).Name + "' not found or not identical to original database.");
                                temp[5] = aktivemodelset.localmodels.ElementAt(i).Source + " (missing)";
                                exerror = true;
                            } 
                        }
                        else  //added DB
                        { if (!copieddb.Contains(whichDB)) copieddb.Add(whichDB); }

                        // The repeatability set is resolved only when RepeatSet1 is non-empty.
                        // RepeatSet is matched against series names exactly first, and
                        // case-insensitively only if no exact match exists.
                        bool repeatSetFound = false;
                        bool repeatSetFoundIgnoringCase = false;
                        int whichSet = -1;
                        // RepeatSet1 must be non-null here, because its Length is read directly.
                        if (aktivemodelset.localmodels.ElementAt(i).RepeatSet1.Length > 0)
                        {
                            for (int j = 0; j < series.Count; j++)
                            {
                                Serie dbs = series.ElementAt(j);
                                if (dbs.Name == aktivemodelset.localmodels.ElementAt(i).RepeatSet)
                                {
                                    repeatSetFound = true;
                                    whichSet = j;
                                }
                            }
                            // The case-insensitive fallback mirrors the database logic: it asks
                            // when a match exists and only warns when none does.
                            if (!repeatSetFound)
                            {
                                for (int j = 0; j < series.Count; j++)
                                {
                                    Serie dbs = series.ElementAt(j);
                                    if (dbs.Name.ToLower() == aktivemodelset.localmodels.ElementAt(i).RepeatSet.ToLower())
                                    {
                                        repeatSetFoundIgnoringCase = true;
                                        whichSet = j;
                                    }
                                }
                                if (repeatSetFoundIgnoringCase)
                                {
                                    // Accepting records the set in copiedsset. Declining
                                    // overwrites column 5 with the repeat set name plus "
                                    // (missing)", which replaces the database name shown there.
                                    if (MessageBox.Show("Repeatability samples '" + aktivemodelset.localmodels.ElementAt(i).RepeatSet + "' for LOCAL model  '" + aktivemodelset.localmodels.ElementAt(i).Name + "' not found or not identical to original sample set. \r\n\r\nContinue with sample set '" + series.ElementAt(whichSet).Name + "'?", "Question", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                    { if (!copiedsset.Contains(whichSet)) copiedsset.Add(whichSet); }
                                    else { temp[5] = aktivemodelset.localmodels.ElementAt(i).RepeatSet + " (missing)"; exerror = true; }
                                }
                                else
                                {
                                    // A repeat set not found under any spelling also overwrites
                                    // column 5 and sets exerror.
                                    OnWarning("Repeatabiltity samples '" + aktivemodelset.localmodels.ElementAt(i).RepeatSet + "' for LOCAL model  '" + aktivemodelset.localmodels.ElementAt(i).Name + "' not found or not identical to original sample set.");
                                    temp[5] = aktivemodelset.localmodels.ElementAt(i).RepeatSet + " (missing)";
                                    exerror = true;
                                } 
                            }
                            else   // added sample set
                            { if (!copiedsset.Contains(whichSet)) copiedsset.Add(whichSet); }
                        }

                        // The row is added only after both lookups. Column 5 therefore shows
                        // whichever lookup wrote to it last.
                        slist.Add(temp);
                    }
                }
                //<=
                if (aktivemodelset.svmmodels != null)
                {
                    // Any SVM model forces encryption. The Encrypt box is ticked, the flag is set
                    // and the box is disabled, so the user cannot switch it off in the dialog.
                    for (int i = 0; i < aktivemodelset.svmmodels.Count; i++)
                    {

                        // encrypt = 3 (at least CSEncrypt)
                        myquestions.Encrypt.IsChecked = true;
                        myquestions.encrypt = true;
                        myquestions.Encrypt.IsEnabled = false;

                        // The key and ownership logic is the same as in the PLS block, labelled
                        // "SVM".
                        string[] myEKey = null;
                        try
                        {
                            myEKey = Encryption.SimpleDecrypt(aktivemodelset.svmmodels.ElementAt(i).key, auth, auth).Split('.');
                        }
                        catch
                        {
                            myEKey = new string[5];
                            myEKey[0] = key[0];
                            myEKey[1] = key[1];
                            myEKey[2] = string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now.AddMinutes(5));
                        }

                        if (code[0] != null)
                        {
                            if (code[0] != myEKey[0] || code[1] != myEKey[1]) unterschiedlich = false;
                        }
                        else
                        {
                            code[0] = myEKey[0];
                            code[1] = myEKey[1];
                        }

                        // now we need to check the MID
                        string format = "yyyyMMdd-HHmmss";
                        CultureInfo provider = CultureInfo.InvariantCulture;
                        DateTime holder_new = DateTime.ParseExact(myEKey[2], format, provider);
                        string[] temp = new string[6];
                        temp[0] = aktivemodelset.svmmodels.ElementAt(i).Name;
                        temp[1] = string.Format("{0:yyyyMMdd}", holder_new);
                        temp[2] = "";
                        temp[3] = aktivemodelset.svmmodels.ElementAt(i).Mn;
                        temp[4] = "SVM";
                        temp[5] = "";

                        string[] holdermaster = new string[5];
                        try
                        {
                            holdermaster = Encryption.SimpleDecrypt(aktivemodelset.svmmodels.ElementAt(i).Owner, auth, auth).Split('.');
                        }
                        catch { }
                        if (key[0] == holdermaster[0] && key[1] == holdermaster[1])
                        {
                            temp[2] = "owner";
                        }
                        else if (myEKey[0] == "" && myEKey[1] == "")
                        {
                            temp[2] = "free model";
                        }
                        else if (SuperUser)
                        {
                            temp[2] = "super user";
                        }
                        else
                        {
                            temp[2] = "not owner";
                        }

                        slist.Add(temp);
                    }
                }
                if (aktivemodelset.annmodels != null)
                {
                    // ANN models force encryption exactly as SVM models do. Their rows are
                    // labelled "ANN".
                    for (int i = 0; i < aktivemodelset.annmodels.Count; i++)
                    {

                        // encrypt = 3 (at least CSEncrypt)
                        myquestions.Encrypt.IsChecked = true;
                        myquestions.encrypt = true;
                        myquestions.Encrypt.IsEnabled = false;

                        string[] myEKey = null;
                        try
                        {
                            myEKey = Encryption.SimpleDecrypt(aktivemodelset.annmodels.ElementAt(i).key, auth, auth).Split('.');
                        }
                        catch
                        {
                            myEKey = new string[5];
                            myEKey[0] = key[0];
                            myEKey[1] = key[1];
                            myEKey[2] = string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now.AddMinutes(5));
                        }

                        if (code[0] != null)
                        {
                            if (code[0] != myEKey[0] || code[1] != myEKey[1]) unterschiedlich = false;
                        }
                        else
                        {
                            code[0] = myEKey[0];
                            code[1] = myEKey[1];
                        }

                        // now we need to check the MID
                        string format = "yyyyMMdd-HHmmss";
                        CultureInfo provider = CultureInfo.InvariantCulture;
                        DateTime holder_new = DateTime.ParseExact(myEKey[2], format, provider);
                        string[] temp = new string[6];
                        temp[0] = aktivemodelset.annmodels.ElementAt(i).Name;
                        temp[1] = string.Format("{0:yyyyMMdd}", holder_new);
                        temp[2] = "";
                        temp[3] = aktivemodelset.annmodels.ElementAt(i).Mn;
                        temp[4] = "ANN";
                        temp[5] = "";

                        string[] holdermaster = new string[5];
                        try
                        {
                            holdermaster = Encryption.SimpleDecrypt(aktivemodelset.annmodels.ElementAt(i).Owner, auth, auth).Split('.');
                        }
                        catch { }
                        if (key[0] == holdermaster[0] && key[1] == holdermaster[1])
                        {
                            temp[2] = "owner";
                        }
                        else if (myEKey[0] == "" && myEKey[1] == "")
                        {
                            temp[2] = "free model";
                        }
                        else if (SuperUser)
                        {
                            temp[2] = "super user";
                        }
                        else
                        {
                            temp[2] = "not owner";
                        }

                        slist.Add(temp);
                    }
                }
                // Calculated models have no key, owner or master number. Their rows use "--"
                // placeholders, and they neither set code nor affect unterschiedlich.
                if (aktivemodelset.calcmodels != null)
                {
                    for (int i = 0; i < aktivemodelset.calcmodels.Count; i++)
                    {
                        // Column 5 stays empty because calculated models have no source database.
                        string[] temp = new string[6];
                        temp[0] = aktivemodelset.calcmodels.ElementAt(i).Name;
                        temp[1] = "--";
                        temp[2] = "--";
                        temp[3] = "--";
                        temp[4] = "Calculated";
                        temp[5] = "";

                        slist.Add(temp);
                    }
                }
                // PCA rows use the same key fallback and ownership order, labelled "PCA".
                if (aktivemodelset.pcamodels != null)
                {
                    for (int i = 0; i < aktivemodelset.pcamodels.Count; i++)
                    {
                        string[] myEKey = null;
                        try
                        {
                            myEKey = Encryption.SimpleDecrypt(aktivemodelset.pcamodels.ElementAt(i).key, auth, auth).Split('.');
                        }
                        catch
                        {
                            myEKey = new string[5];
                            myEKey[0] = key[0];
                            myEKey[1] = key[1];
                            myEKey[2] = string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now.AddMinutes(5));
                        }
                        if (code[0] != null)
                        {
                            if (code[0] != myEKey[0] || code[1] != myEKey[1]) unterschiedlich = false;
                        }
                        else
                        {
                            code[0] = myEKey[0];
                            code[1] = myEKey[1];
                        }
                        // now we need to check the MID
                        string format = "yyyyMMdd-HHmmss";
                        CultureInfo provider = CultureInfo.InvariantCulture;
                        DateTime holder_new = DateTime.ParseExact(myEKey[2], format, provider);
                        string[] temp = new string[6];
                        temp[0] = aktivemodelset.pcamodels.ElementAt(i).Name;
                        temp[1] = string.Format("{0:yyyyMMdd}", holder_new);
                        temp[2] = "";
                        temp[3] = aktivemodelset.pcamodels.ElementAt(i).Mn;
                        temp[4] = "PCA";
                        temp[5] = "";

                        string[] holdermaster = new string[5];
                        try
                        {
                            holdermaster = Encryption.SimpleDecrypt(aktivemodelset.pcamodels.ElementAt(i).Owner, auth, auth).Split('.');
                        }
                        catch { }
                        if (key[0] == holdermaster[0] && key[1] == holdermaster[1])
                        {
                            temp[2] = "owner";
                        }
                        else if (myEKey[0] == "" && myEKey[1] == "")
                        {
                            temp[2] = "free model";
                        }
                        else if (SuperUser)
                        {
                            temp[2] = "super user";
                        }
                        else
                        {
                            temp[2] = "not owner";
                        }

                        slist.Add(temp);
                    }
                }
                // DA rows use the same logic, labelled "DA".
                if (aktivemodelset.damodels != null)
                {
                    for (int i = 0; i < aktivemodelset.damodels.Count; i++)
                    {
                        string[] myEKey = null;
                        try
                        {
                            myEKey = Encryption.SimpleDecrypt(aktivemodelset.damodels.ElementAt(i).key, auth, auth).Split('.');
                        }
                        catch
                        {
                            myEKey = new string[5];
                            myEKey[0] = key[0];
                            myEKey[1] = key[1];
                            myEKey[2] = string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now.AddMinutes(5));
                        }
                        if (code[0] != null)
                        {
                            if (code[0] != myEKey[0] || code[1] != myEKey[1]) unterschiedlich = false;
                        }
                        else
                        {
                            code[0] = myEKey[0];
                            code[1] = myEKey[1];
                        }
                        // now we need to check the MID
                        string format = "yyyyMMdd-HHmmss";
                        CultureInfo provider = CultureInfo.InvariantCulture;
                        DateTime holder_new = DateTime.ParseExact(myEKey[2], format, provider);
                        string[] temp = new string[6];
                        temp[0] = aktivemodelset.damodels.ElementAt(i).Name;
                        temp[1] = string.Format("{0:yyyyMMdd}", holder_new);
                        temp[2] = "";
                        temp[3] = aktivemodelset.damodels.ElementAt(i).Mn;
                        temp[4] = "DA";
                        temp[5] = "";

                        string[] holdermaster = new string[5];
                        try
                        {
                            holdermaster = Encryption.SimpleDecrypt(aktivemodelset.damodels.ElementAt(i).Owner, auth, auth).Split('.');
                        }
                        catch { }
                        if (key[0] == holdermaster[0] && key[1] == holdermaster[1])
                        {
                            temp[2] = "owner";
                        }
                        else if (myEKey[0] == "" && myEKey[1] == "")
                        {
                            temp[2] = "free model";
                        }
                        else if (SuperUser)
                        {
                            temp[2] = "super user";
                        }
                        else
                        {
                            temp[2] = "not owner";
                        }

                        slist.Add(temp);
                    }
                }
                //---------------
                // this section finds unusual owners, such as copied models
                if (unterschiedlich) myquestions.sMachine = code[0] + "." + code[1];
                else myquestions.sMachine = key[0] + "." + key[1];

                // sMachine (set above) is the common pair of all keyed models while they agree,
                // and this installation's key pair otherwise. With no keyed models, code stays
                // null and sMachine becomes ".". The dialog's name field shows the project name.
                myquestions.Name.Text = project.Name;

                // deep copy of the client network + group
                myquestions.clients = Serializer.DeepClone(clients);
                // The dialog gets a deep clone of clients, so the window's own list is not
                // modified. Each user group is inserted at index 0 as a pseudo-client named
                // "group: <name>", so groups end up ahead of the clients in reverse order: groups
                // A, B give B, A, clients.
                for (int z = 0; z < usergroups.Count; z++)
                {
                    myquestions.clients.Insert(0, new Client("group: " + usergroups[z].Name, usergroups[z].Clients,""));
                }

                // The rows, the exerror flag, the expiry default and the encrypt flag are assigned
                // before display() is called.
                myquestions.slistt = slist;
                myquestions.exerror = exerror;
                // The default expiry offered is twenty years from now. The rewrite step below uses
                // whatever dt the dialog returns to cap each key's expiry.
                myquestions.dt = DateTime.Now.AddYears(20);
                // encrypt is set to true here for every export, in addition to the SVM/ANN loops
                // setting it and locking the checkbox.
                myquestions.encrypt = true;
                myquestions.display();
                // The Importfile checkbox is enabled before the dialog opens. Its result,
                // importfile, later decides whether a product configuration archive is built.
                myquestions.Importfile.IsEnabled = true;
                //---------------
                if (myquestions.ShowDialog() ?? false)
                {
                    // 1 Kombz
                    string[] codeNeu = null;
                    // sMachine is read from its second character onward. If that remainder
                    // contains ';', it is a list of machine pairs: ";A.B;C.D" gives codeNeu[0] =
                    // "A;C" and codeNeu[1] = "B;D". Without ';', the remainder is split on '.', so
                    // "A.B" gives ["A", "B"].
                    if (myquestions.sMachine.Substring(1).Contains(";")) // more than one machine
                    {
                        codeNeu = new string[2];
                        // Splitting the remainder on ';' gives one "X.Y" entry per machine. Empty
                        // entries, for example from a trailing ';', are skipped.
                        string[] codeNeuTemp = myquestions.sMachine.Substring(1).Split(';');
                        for (int i = 0; i < codeNeuTemp.Length; i++)
                        {
                            if (codeNeuTemp[i] != "")
                            {
                                string[] ausgangstemp = codeNeuTemp[i].Split('.');
                                // Appending to a null array element starts from an empty string,
                                // so the first entry becomes ";A". Each entry's first part goes to
                                // codeNeu[0] and its second part to codeNeu[1].
                                codeNeu[0] += ";" + ausgangstemp[0];
                                codeNeu[1] += ";" + ausgangstemp[1];
                            }
                        }
                        // Drops the leading ';' that the first append left. If every entry was
                        // empty, codeNeu[0] is still null here and Substring throws into the outer
                        // catch.
                        codeNeu[0] = codeNeu[0].Substring(1);
                        codeNeu[1] = codeNeu[1].Substring(1);
                    }
                    else codeNeu = myquestions.sMachine.Substring(1).Split('.');
                    // 1 Kombz
                    if (codeNeu.Length < 2 && (myquestions.Machine.Items[myquestions.Machine.SelectedIndex] as SelectableObject<string>).ObjectData.Contains("free"))
                    {
                        // A remainder without '.' gives fewer than two parts. If the selected
                        // Machine entry's text contains "free", both machine parts become empty,
                        // which the ownership check reports as a free model. Otherwise the method
                        // returns with no message and no history entry.
                        codeNeu = new string[2];
                        codeNeu[0] = ""; codeNeu[1] = "";
                    }
                    else if (codeNeu.Length < 2) return; // save file aborted

                    //#######################

                    // now we need to create a deep copy of the model set since we change the copy controlled by the enc, cmp settings

                    ModelSet neuesaktmodelset = Serializer.DeepClone(aktivemodelset);

                    // All rewriting from here on happens on the deep clone neuesaktmodelset. The
                    // project's own set keeps its keys, version texts, descriptions, sample names
                    // and LOCAL sources.
                    if (neuesaktmodelset.models != null)
                    {
                        for (int i = 0; i < neuesaktmodelset.models.Count; i++)
                        {
                            string[] myEKey = null;
                            try
                            {
                                // The key is decrypted with auth, as in the scan above, and is
                                // re-encrypted with crypt further down.
                                myEKey = Encryption.SimpleDecrypt(neuesaktmodelset.models.ElementAt(i).key, auth, auth).Split('.');
                            }
                            catch
                            {
                                // The same fallback as in the scan: if decryption fails, the model
                                // is rekeyed from the current installation with an expiry five
                                // minutes from now.
                                myEKey = new string[5];
                                myEKey[0] = key[0];
                                myEKey[1] = key[1];
                                myEKey[2] = string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now.AddMinutes(5));
                            }

                            string format = "yyyyMMdd-HHmmss";
                            CultureInfo provider = CultureInfo.InvariantCulture;
                            DateTime holder_new = DateTime.ParseExact(myEKey[2], format, provider);
                            // The expiry can only be shortened, never extended. When the dialog
                            // date is earlier than the stored expiry, it replaces it. Example:
                            // stored expiry thirty years ahead and dialog default twenty years
                            // ahead gives twenty years.
                            if (myquestions.dt < holder_new)
                            {
                                myEKey[2] = string.Format("{0:yyyyMMdd-HHmmss}", myquestions.dt);
                            }
                            // The machine parts are replaced by the dialog's choice for every
                            // model, whoever owned it before. In the multi-machine case each part
                            // holds a ';'-joined list, which survives the '.' join below.
                            myEKey[0] = codeNeu[0];
                            myEKey[1] = codeNeu[1];
                            // Part [3] becomes the model's sample count. Part [4] becomes the mean
                            // formatted with "#0", which rounds to a whole number: a mean of 12.6
                            // is stored as "13".
                            myEKey[3] = neuesaktmodelset.models.ElementAt(i).Ns + "";
                            myEKey[4] = neuesaktmodelset.models.ElementAt(i).Mean.ToString("#0") + "";
                            // The parts are joined with '.' in the same layout the scan splits,
                            // then encrypted with crypt and written back into the clone's key.
                            neuesaktmodelset.models.ElementAt(i).key = Encryption.SimpleEncrypt(string.Join(".", myEKey), crypt, crypt);
                            // An export note with the running version is appended to the existing
                            // version text. A model that already carries such a note receives a
                            // second one.
                            neuesaktmodelset.models.ElementAt(i).Alligator_version = neuesaktmodelset.models.ElementAt(i).Alligator_version + ", Exported from Alligator version: " + version;
                        }
                    }
                    // MLR keys are rewritten the same way: expiry capped by dt, machine parts
                    // replaced, sample count and rounded mean stored, and the export note
                    // appended.
                    if (neuesaktmodelset.mlrmodels != null)
                    {
                        for (int i = 0; i < neuesaktmodelset.mlrmodels.Count; i++)
                        {
                            string[] myEKey = null;
                            try
                            {
                                myEKey = Encryption.SimpleDecrypt(neuesaktmodelset.mlrmodels.ElementAt(i).key, auth, auth).Split('.');
                            }
                            catch
                            {
                                myEKey = new string[5];
                                myEKey[0] = key[0];
                                myEKey[1] = key[1];
                                myEKey[2] = string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now.AddMinutes(5));
                            }

                            string format = "yyyyMMdd-HHmmss";
                            CultureInfo provider = CultureInfo.InvariantCulture;
                            DateTime holder_new = DateTime.ParseExact(myEKey[2], format, provider);
                            if (myquestions.dt < holder_new)
                            {
                                myEKey[2] = string.Format("{0:yyyyMMdd-HHmmss}", myquestions.dt);
                            }
                            myEKey[0] = codeNeu[0];
                            myEKey[1] = codeNeu[1];
                            myEKey[3] = neuesaktmodelset.mlrmodels.ElementAt(i).Ns + "";
                            myEKey[4] = neuesaktmodelset.mlrmodels.ElementAt(i).Mean.ToString("#0") + "";
                            neuesaktmodelset.mlrmodels.ElementAt(i).key = Encryption.SimpleEncrypt(string.Join(".", myEKey), crypt, crypt);
                            neuesaktmodelset.mlrmodels.ElementAt(i).Alligator_version = neuesaktmodelset.mlrmodels.ElementAt(i).Alligator_version + ", Exported from Alligator version: " + version;
                        }
                    }
                    // The index lists are rebuilt for the clone, with stricter matching: a
                    // database must also hold at least Nsdb samples. Only this second pass decides
                    // which series are written next to the output file.
                    copieddb = new List<int>();
                    copiedsset = new List<int>();

                    // LOCAL keys are rewritten as for PLS. Each model's database and repeat set
                    // are then looked up again, this time without touching exerror or the rows.
                    if (neuesaktmodelset.localmodels != null)
                    {
                        for (int i = 0; i < neuesaktmodelset.localmodels.Count; i++)
                        {
                            string[] myEKey = null;
                            try
                            {
                                myEKey = Encryption.SimpleDecrypt(neuesaktmodelset.localmodels.ElementAt(i).key, auth, auth).Split('.');
                            }
                            catch
                            {
                                myEKey = new string[5];
                                myEKey[0] = key[0];
                                myEKey[1] = key[1];
                                myEKey[2] = string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now.AddMinutes(5));
                            }

                            string format = "yyyyMMdd-HHmmss";
                            CultureInfo provider = CultureInfo.InvariantCulture;
                            DateTime holder_new = DateTime.ParseExact(myEKey[2], format, provider);
                            if (myquestions.dt < holder_new)
                            {
                                myEKey[2] = string.Format("{0:yyyyMMdd-HHmmss}", myquestions.dt);
                            }
                            myEKey[0] = codeNeu[0];
                            myEKey[1] = codeNeu[1];
                            myEKey[3] = neuesaktmodelset.localmodels.ElementAt(i).Ns + "";
                            myEKey[4] = neuesaktmodelset.localmodels.ElementAt(i).Mean.ToString("#0") + "";
                            neuesaktmodelset.localmodels.ElementAt(i).key = Encryption.SimpleEncrypt(string.Join(".", myEKey), crypt, crypt);
                            neuesaktmodelset.localmodels.ElementAt(i).Alligator_version = neuesaktmodelset.localmodels.ElementAt(i).Alligator_version + ", Exported from Alligator version: " + version;

                            // Fresh flags for this model: exact and case-insensitive matches for
                            // database and repeat set, plus the series index of each match.
                            bool databaseFound = false;
                            bool repeatSetFound = false;
                            bool databaseFoundIgnoringCase = false;
                            bool repeatSetFoundIgnoringCase = false;
                            var whichDB = -1;
                            int whichSet = -1;
                            for (int j = 0; j < series.Count; j++)
                            {
                                Serie dbs = series.ElementAt(j);
                                // An exact Source name match counts only if the series has at
                                // least Nsdb samples. The repeatability set is looked up by exact
                                // name in the same pass when RepeatSet1 is non-empty.
                                if (dbs.Name == neuesaktmodelset.localmodels.ElementAt(i).Source && dbs.Ns >= neuesaktmodelset.localmodels.ElementAt(i).Nsdb)
                                {
                                    databaseFound = true;
                                    whichDB = j;
                                }
                                if (neuesaktmodelset.localmodels.ElementAt(i).RepeatSet1.Length > 0 && dbs.Name == neuesaktmodelset.localmodels.ElementAt(i).RepeatSet)
                                {
                                    repeatSetFound = true;
                                    whichSet = j;
                                }
                            }
                            // The case-insensitive fallback applies the same sample-count rule.
                            // Declining or not finding a database only leaves it out of copieddb;
                            // the model itself is still exported.
                            if (!databaseFound)
                            {
                                for (int j = 0; j < series.Count; j++)
                                {
                                    Serie dbs = series.ElementAt(j);
                                    if (dbs.Name.ToLower() == neuesaktmodelset.localmodels.ElementAt(i).Source.ToLower() && dbs.Ns >= neuesaktmodelset.localmodels.ElementAt(i).Nsdb)
                                    {
                                        databaseFoundIgnoringCase = true;
                                        whichDB = j;
                                    }
                                }
                                // Only an accepted match adds the database index, and only if it
                                // is not already listed.
                                if (databaseFoundIgnoringCase)
                                {
                                    if (MessageBox.Show("Database '" + neuesaktmodelset.localmodels.ElementAt(i).Source + "' for LOCAL model  '" + neuesaktmodelset.localmodels.ElementAt(i).Name + "' not found or not identical to original database. \r\n\r\nContinue with database '" + series.ElementAt(whichDB).Name + "'?", "Question", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                    { if (!copieddb.Contains(whichDB)) copieddb.Add(whichDB); }
                                }
                                else OnWarning("Database '" + neuesaktmodelset.localmodels.ElementAt(i).Source + "' for LOCAL model  '" + neuesaktmodelset.localmodels.ElementAt(i).Name + "' not found or not identical to original database.");
                            }
                            else
                            { if (!copieddb.Contains(whichDB)) copieddb.Add(whichDB); }


                            // The repeat set follows the same pattern: use the exact match if
                            // found, otherwise ask about a case-insensitive match, otherwise warn.
                            // There is no sample-count rule for repeat sets.
                            if (neuesaktmodelset.localmodels.ElementAt(i).RepeatSet1.Length > 0)
                            {
                                if (!repeatSetFound)
                                {
                                    for (int j = 0; j < series.Count; j++)
                                    {
                                        Serie dbs = series.ElementAt(j);
                                        if (dbs.Name.ToLower() == neuesaktmodelset.localmodels.ElementAt(i).RepeatSet.ToLower())
                                        {
                                            repeatSetFoundIgnoringCase = true;
                                            whichSet = j;
                                        }
                                    }
                                    if (repeatSetFoundIgnoringCase)
                                    {
                                        if (MessageBox.Show("Repeatability samples '" + neuesaktmodelset.localmodels.ElementAt(i).RepeatSet + "' for LOCAL model  '" + neuesaktmodelset.localmodels.ElementAt(i).Name + "' not found or not identical to original database. \r\n\r\nContinue with database '" + series.ElementAt(whichSet).Name + "'?", "Question", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                        { if (!copiedsset.Contains(whichSet)) copiedsset.Add(whichSet); }
                                    }
                                    else OnWarning("Database '" + neuesaktmodelset.localmodels.ElementAt(i).RepeatSet + "' for LOCAL model  '" + neuesaktmodelset.localmodels.ElementAt(i).Name + "' not found or not identical to original sample set.");
                                }
                                else
                                { if (!copiedsset.Contains(whichSet)) copiedsset.Add(whichSet); }
                            }
                        }
                    }
                    // SVM keys are rewritten exactly like PLS keys.
                    if (neuesaktmodelset.svmmodels != null)
                    {
                        for (int i = 0; i < neuesaktmodelset.svmmodels.Count; i++)
                        {
                            string[] myEKey = null;
                            try
                            {
                                myEKey = Encryption.SimpleDecrypt(neuesaktmodelset.svmmodels.ElementAt(i).key, auth, auth).Split('.');
                            }
                            catch
                            {
                                myEKey = new string[5];
                                myEKey[0] = key[0];
                                myEKey[1] = key[1];
                                myEKey[2] = string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now.AddMinutes(5));
                            }

                            string format = "yyyyMMdd-HHmmss";
                            CultureInfo provider = CultureInfo.InvariantCulture;
                            DateTime holder_new = DateTime.ParseExact(myEKey[2], format, provider);
                            if (myquestions.dt < holder_new)
                            {
                                myEKey[2] = string.Format("{0:yyyyMMdd-HHmmss}", myquestions.dt);
                            }
                            myEKey[0] = codeNeu[0];
                            myEKey[1] = codeNeu[1];
                            myEKey[3] = neuesaktmodelset.svmmodels.ElementAt(i).Ns + "";
                            myEKey[4] = neuesaktmodelset.svmmodels.ElementAt(i).Mean.ToString("#0") + "";
                            neuesaktmodelset.svmmodels.ElementAt(i).key = Encryption.SimpleEncrypt(string.Join(".", myEKey), crypt, crypt);
                            neuesaktmodelset.svmmodels.ElementAt(i).Alligator_version = neuesaktmodelset.svmmodels.ElementAt(i).Alligator_version + ", Exported from Alligator version: " + version;
                        }
                    }

                    // ANN keys are rewritten exactly like PLS keys.
                    if (neuesaktmodelset.annmodels != null)
                    {
                        for (int i = 0; i < neuesaktmodelset.annmodels.Count; i++)
                        {
                            string[] myEKey = null;
                            try
                            {
                                myEKey = Encryption.SimpleDecrypt(neuesaktmodelset.annmodels.ElementAt(i).key, auth, auth).Split('.');
                            }
                            catch
                            {
                                myEKey = new string[5];
                                myEKey[0] = key[0];
                                myEKey[1] = key[1];
                                myEKey[2] = string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now.AddMinutes(5));
                            }

                            string format = "yyyyMMdd-HHmmss";
                            CultureInfo provider = CultureInfo.InvariantCulture;
                            DateTime holder_new = DateTime.ParseExact(myEKey[2], format, provider);
                            if (myquestions.dt < holder_new)
                            {
                                myEKey[2] = string.Format("{0:yyyyMMdd-HHmmss}", myquestions.dt);
                            }
                            myEKey[0] = codeNeu[0];
                            myEKey[1] = codeNeu[1];
                            myEKey[3] = neuesaktmodelset.annmodels.ElementAt(i).Ns + "";
                            myEKey[4] = neuesaktmodelset.annmodels.ElementAt(i).Mean.ToString("#0") + "";
                            neuesaktmodelset.annmodels.ElementAt(i).key = Encryption.SimpleEncrypt(string.Join(".", myEKey), crypt, crypt);
                            neuesaktmodelset.annmodels.ElementAt(i).Alligator_version = neuesaktmodelset.annmodels.ElementAt(i).Alligator_version + ", Exported from Alligator version: " + version;
                        }
                    }

                    // PCA keys follow the same rewrite, except that part [4] is fixed at "0"
                    // instead of a mean.
                    if (neuesaktmodelset.pcamodels != null)
                    {
                        for (int i = 0; i < neuesaktmodelset.pcamodels.Count; i++)
                        {
                            string[] myEKey = null;
                            try
                            {
                                myEKey = Encryption.SimpleDecrypt(neuesaktmodelset.pcamodels.ElementAt(i).key, auth, auth).Split('.');
                            }
                            catch
                            {
                                myEKey = new string[5];
                                myEKey[0] = key[0];
                                myEKey[1] = key[1];
                                myEKey[2] = string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now.AddMinutes(5));
                            }

                            string format = "yyyyMMdd-HHmmss";
                            CultureInfo provider = CultureInfo.InvariantCulture;
                            DateTime holder_new = DateTime.ParseExact(myEKey[2], format, provider);
                            if (myquestions.dt < holder_new)
                            {
                                myEKey[2] = string.Format("{0:yyyyMMdd-HHmmss}", myquestions.dt);
                            }
                            myEKey[0] = codeNeu[0];
                            myEKey[1] = codeNeu[1];
                            myEKey[3] = neuesaktmodelset.pcamodels.ElementAt(i).Ns + "";
                            // PCA models store 0 here in place of the mean.
                            myEKey[4] = 0 + "";
                            neuesaktmodelset.pcamodels.ElementAt(i).key = Encryption.SimpleEncrypt(string.Join(".", myEKey), crypt, crypt);
                            neuesaktmodelset.pcamodels.ElementAt(i).Alligator_version = neuesaktmodelset.pcamodels.ElementAt(i).Alligator_version + ", Exported from Alligator version: " + version;
                        }
                    }

                    // DA keys likewise store 0 in part [4]. Calculated models have no key, so they
                    // get no rewrite.
                    if (neuesaktmodelset.damodels != null)
                    {
                        for (int i = 0; i < neuesaktmodelset.damodels.Count; i++)
                        {
                            string[] myEKey = null;
                            try
                            {
                                myEKey = Encryption.SimpleDecrypt(neuesaktmodelset.damodels.ElementAt(i).key, auth, auth).Split('.');
                            }
                            catch
                            {
                                myEKey = new string[5];
                                myEKey[0] = key[0];
                                myEKey[1] = key[1];
                                myEKey[2] = string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now.AddMinutes(5));
                            }

                            string format = "yyyyMMdd-HHmmss";
                            CultureInfo provider = CultureInfo.InvariantCulture;
                            DateTime holder_new = DateTime.ParseExact(myEKey[2], format, provider);
                            if (myquestions.dt < holder_new)
                            {
                                myEKey[2] = string.Format("{0:yyyyMMdd-HHmmss}", myquestions.dt);
                            }
                            myEKey[0] = codeNeu[0];
                            myEKey[1] = codeNeu[1];
                            myEKey[3] = neuesaktmodelset.damodels.ElementAt(i).Ns + "";
                            myEKey[4] = 0 + "";
                            neuesaktmodelset.damodels.ElementAt(i).key = Encryption.SimpleEncrypt(string.Join(".", myEKey), crypt, crypt);
                            neuesaktmodelset.damodels.ElementAt(i).Alligator_version = neuesaktmodelset.damodels.ElementAt(i).Alligator_version + ", Exported from Alligator version: " + version;
                        }
                    }


                    // The offered file types depend on the project mode and the encrypt flag. With
                    // encryption on, only the encrypted model type remains. The .eqa type is
                    // offered only when Mode is "ISIOnlyMode".
                    SaveFileDialog file = new SaveFileDialog();

                    if (project.Mode == "ISIOnlyMode")
                    {
                        if (!myquestions.encrypt) file.Filter = "Alligator Model Files|*.models|Encrypted Alligator Model Files|*.models-enc|ISI Model Files|*.eqa";
                        else file.Filter = "Encrypted Alligator Model Files|*.models-enc|ISI Model Files|*.eqa";
                    }
                    else
                    {
                        if (!myquestions.encrypt) file.Filter = "Alligator Model Files|*.models|Encrypted Alligator Model Files|*.models-enc";
                        else file.Filter = "Encrypted Alligator Model Files|*.models-enc";
                    }

                    // The dialog opens in pathname. With CheckFileExists off, a new file name can
                    // be typed.
                    file.InitialDirectory = pathname;
                    file.CheckFileExists = false;
                    // Cancelling reports the abort. Otherwise the extension picks the .eqa branch
                    // or the serialized branch, and a history entry follows unless one of the
                    // early returns on a write or copy failure is taken.
                    if (file.ShowDialog() ?? false)
                    {
                        // this if function prints ISI model files for all models of the modelset
                        // if eqa-file-export is selected

                        if (file.FileName.ToLower().EndsWith(".eqa"))
                        {
                            // slist is rebuilt with a different layout for the .eqa dialog: [0]
                            // name, [1] type, [2] remark, and [3], [4], [5] as "true"/"false"
                            // text. PLS rows set [3] to "true", and only the first PCA row sets
                            // [4] to "true".
                            slist = new List<object>();
                            // matching_parameter stays true only if every PLS model matches
                            // models[0] on start and end wavelength (within 0.01) and on point
                            // count, has Der[0] of at most 1, and, when mySCDefault is ticked, has
                            // the same Mn. The first PCA model is held to the same rules against
                            // models[0].
                            bool matching_parameter = true;
                            if (neuesaktmodelset.models != null)
                            {
                                for (int i = 0; i < neuesaktmodelset.models.Count; i++)
                                {
                                    string[] temp = new string[6];
                                    temp[0] = neuesaktmodelset.models.ElementAt(i).Name;
                                    temp[3] = "true";
                                    temp[2] = neuesaktmodelset.models.ElementAt(i).Mn;
                                    temp[1] = "PLS";
                                    temp[4] = "false";
                                    temp[5] = "false";
                                    temp[2] = "check wl range";
                                    // The remark starts as "check wl range" and is cleared only
                                    // when all three range tests pass. Example: Sw values 1100 and
                                    // 1100.005 differ by 0.005 ≤ 0.01 and count as equal. A failed
                                    // test also sets matching_parameter to false.
                                    if (Math.Abs(neuesaktmodelset.models[i].Sw - neuesaktmodelset.models[0].Sw) > 0.01) matching_parameter = false;
                                    else if (Math.Abs(neuesaktmodelset.models[i].Ew - neuesaktmodelset.models[0].Ew) > 0.01) matching_parameter = false;
                                    else if (!(neuesaktmodelset.models[i].Nw == neuesaktmodelset.models[0].Nw)) matching_parameter = false;
                                    else temp[2] = "";
                                    // A Der[0] above 1 rules out this format. Both this test and
                                    // the master number test may overwrite the remark, and the
                                    // master number test wins when both fail.
                                    if (neuesaktmodelset.models[i].Der[0] > 1) { matching_parameter = false; temp[2] = "Non-ISI derivatives"; }
                                    if (mySCDefault.IsChecked == true && neuesaktmodelset.models[i].Mn != neuesaktmodelset.models[0].Mn) { matching_parameter = false; temp[2] = "check master number"; }
                                    slist.Add(temp);
                                }
                            }
                            // MLR, LOCAL, SVM, ANN and calculated models are listed with both
                            // flags false and no checks. This branch does not write them.
                            if (neuesaktmodelset.mlrmodels != null)
                            {
                                for (int i = 0; i < neuesaktmodelset.mlrmodels.Count; i++)
                                {
                                    string[] temp = new string[6];
                                    temp[0] = neuesaktmodelset.mlrmodels.ElementAt(i).Name;
                                    temp[3] = "false";
                                    temp[2] = "";
                                    temp[1] = "MLR";
                                    temp[4] = "false";
                                    temp[5] = "false";
                                    slist.Add(temp);
                                }
                            }

                            if (neuesaktmodelset.localmodels != null)
                            {
                                for (int i = 0; i < neuesaktmodelset.localmodels.Count; i++)
                                {
                                    string[] temp = new string[6];
                                    temp[0] = neuesaktmodelset.localmodels.ElementAt(i).Name;
                                    temp[3] = "false";
                                    temp[2] = "";
                                    temp[1] = "LOCAL";
                                    temp[4] = "false";
                                    temp[5] = "false";
                                    
                                    slist.Add(temp);
                                }
                            }
                            if (neuesaktmodelset.svmmodels != null)
                            {
                                for (int i = 0; i < neuesaktmodelset.svmmodels.Count; i++)
                                {
                                    string[] temp = new string[6];
                                    temp[0] = neuesaktmodelset.svmmodels.ElementAt(i).Name;
                                    temp[3] = "false";
                                    temp[2] = "";
                                    temp[1] = "SVM";
                                    temp[4] = "false";
                                    temp[5] = "false";
                                    slist.Add(temp);
                                }
                            }
                            if (neuesaktmodelset.annmodels != null)
                            {
                                for (int i = 0; i < neuesaktmodelset.annmodels.Count; i++)
                                {
                                    string[] temp = new string[6];
                                    temp[0] = neuesaktmodelset.annmodels.ElementAt(i).Name;
                                    temp[3] = "false";
                                    temp[2] = "";
                                    temp[1] = "ANN";
                                    temp[4] = "false";
                                    temp[5] = "false";
                                    slist.Add(temp);
                                }
                            }
                            if (neuesaktmodelset.calcmodels != null)
                            {
                                for (int i = 0; i < neuesaktmodelset.calcmodels.Count; i++)
                                {
                                    string[] temp = new string[6];
                                    temp[0] = neuesaktmodelset.calcmodels.ElementAt(i).Name;
                                    temp[3] = "false";
                                    temp[2] = "";
                                    temp[1] = "Calculated";
                                    temp[4] = "false";
                                    temp[5] = "false";
                                    slist.Add(temp);
                                }
                            }
                            // Only pcamodels[0] is checked, flagged in column 4 and later written.
                            // It is compared against models[0], so at least one PLS model is
                            // needed when a PCA model is present.
                            if (neuesaktmodelset.pcamodels != null)
                            {
                                for (int i = 0; i < neuesaktmodelset.pcamodels.Count; i++)
                                {
                                    string[] temp = new string[6];
                                    temp[0] = neuesaktmodelset.pcamodels.ElementAt(i).Name;
                                    temp[3] = "false";
                                    temp[2] = neuesaktmodelset.pcamodels.ElementAt(i).Mn;
                                    temp[1] = "PCA";
                                    if (i == 0) temp[4] = "true";
                                    else temp[4] = "false";
                                    temp[5] = "false";
                                    temp[2] = "check wl range";
                                    // The range tests are the same as for PLS, but are applied
                                    // only when i is 0. Later PCA rows fall to the else branch and
                                    // get an empty remark.
                                    if (i == 0 && Math.Abs(neuesaktmodelset.pcamodels[i].Sw - neuesaktmodelset.models[0].Sw) > 0.01) matching_parameter = false;
                                    else if (i == 0 && Math.Abs(neuesaktmodelset.pcamodels[i].Ew - neuesaktmodelset.models[0].Ew) > 0.01) matching_parameter = false;
                                    else if (i == 0 && !(neuesaktmodelset.pcamodels[i].Nw == neuesaktmodelset.models[0].Nw)) matching_parameter = false;
                                    else temp[2] = "";
                                    if (i == 0 && neuesaktmodelset.pcamodels[i].Der[0] > 1) { matching_parameter = false; temp[2] = "Non-ISI derivatives"; }
                                    if (i == 0 && mySCDefault.IsChecked == true && neuesaktmodelset.pcamodels[i].Mn != neuesaktmodelset.models[0].Mn) { matching_parameter = false; temp[2] = "check master number"; }
                                    slist.Add(temp);
                                }
                            }
                            // The .eqa dialog shows the chosen file name, the rebuilt rows and a
                            // remark built from the model counts and the parameter checks.
                            ISIExport_Questions myqs = new ISIExport_Questions();
                            myqs.Name.Text = file.FileName;
                            myqs.slistt = slist;

                            // The model counts drive only the remark text. They default to zero
                            // when a list is null.
                            int numberofmodels = 0; int numberofpcamodels = 0;
                            if (neuesaktmodelset.models != null) numberofmodels = neuesaktmodelset.models.Count;
                            if (neuesaktmodelset.pcamodels != null) numberofpcamodels = neuesaktmodelset.pcamodels.Count;
                            myqs.Remark.Text = "";
                            // Remarks accumulate: "no PLS models" first, then tab-separated PCA
                            // notes. A PCA count above one says that only the first PCA model is
                            // used.
                            if (numberofmodels == 0) myqs.Remark.Text = "No PLS models in the model set.";
                            if (numberofpcamodels == 0) myqs.Remark.Text += "\tNo PCA model in the model set.";
                            else if (numberofpcamodels > 1) myqs.Remark.Text += "\tOnly the first PCA model in the model set will be used to create the ISI PCA file.";

                            // A parameter mismatch replaces the whole remark, naming master
                            // numbers only when mySCDefault is ticked, and sets error = 1 on the
                            // dialog.
                            if (!matching_parameter)
                            {
                                myqs.Remark.Text = "Wavelength ranges need to match for ALL models for an ISI file export! Only ISI derivatives are allowed.";
                                if (mySCDefault.IsChecked == true) myqs.Remark.Text = "Wavelength ranges and master numbers need to match for ALL models for an ISI file export! Only ISI derivatives are allowed.";
                                myqs.error = 1;
                            }
                            myqs.display();
                            // Declining reports the abort. Accepting writes either one combined
                            // file set (option "one" ticked) or one file set per PLS model.
                            if (myqs.ShowDialog() ?? false)
                            {
                                // Combined export: a single PredictionOld holds all PLS models (nc
                                // = models.Count) on models[0]'s wavelength grid, using nw, sw, ew
                                // and Mn from the first model.
                                if (myqs.one.IsChecked == true)
                                {
                                    // PLS = ISI EQA
                                    PredictionOld myresult = new PredictionOld();
                                    myresult.nc = neuesaktmodelset.models.Count;
                                    myresult.nw = neuesaktmodelset.models[0].Nw;
                                    myresult.sw = neuesaktmodelset.models[0].Sw;
                                    myresult.ew = neuesaktmodelset.models[0].Ew;
                                    // A non-zero Dc on the first model sets numsegs to 2 and
                                    // copies Dc into nw1.
                                    if (neuesaktmodelset.models[0].Dc != 0)
                                    {
                                        myresult.numsegs = 2;
                                        myresult.nw1 = neuesaktmodelset.models[0].Dc;
                                    }
                                    // Per-model arrays are sized by nc and per-wavelength arrays
                                    // by the shared nw. Every model's coefficients and Oi flags
                                    // are written into rows of that width.
                                    myresult.b0 = new float[myresult.nc];
                                    myresult.bs = new float[myresult.nc, myresult.nw];
                                    myresult.cvg = new int[myresult.nc];
                                    myresult.der = new int[myresult.nc, 4];
                                    myresult.eqa_mean = new float[myresult.nc];
                                    myresult.eqa_ns = new int[myresult.nc];
                                    myresult.eqa_nw = new int[myresult.nc];
                                    myresult.eqa_r2 = new float[myresult.nc];
                                    myresult.eqa_r2cv = new float[myresult.nc];
                                    myresult.eqa_sd = new float[myresult.nc];
                                    myresult.eqa_sec = new float[myresult.nc];
                                    myresult.eqa_secv = new float[myresult.nc];
                                    myresult.fact = new int[myresult.nc];
                                    myresult.fileid = "";
                                    myresult.mn = neuesaktmodelset.models[0].Mn;
                                    myresult.mscmean = new float[myresult.nc, myresult.nw];
                                    myresult.nameeqa = new string[myresult.nc];
                                    myresult.oi = new char[myresult.nc, myresult.nw];
                                    myresult.scatt = new int[myresult.nc];
                                    myresult.sn = neuesaktmodelset.models[0].Mn;
                                    int zeros = 0;
                                    for (int k = 0; k < neuesaktmodelset.models.Count; k++)
                                    {

                                        // The intercept comes from the factor at index Factor - 1,
                                        // plus the model's bias adjustment. Example: Factor 5
                                        // reads factors[4].B0, and a bias adjustment of 0.3 raises
                                        // it by 0.3.
                                        myresult.b0[k] = neuesaktmodelset.models[k].factors[neuesaktmodelset.models[k].Factor - 1].B0 + (float)neuesaktmodelset.models[k].Bias_adjustment;
                                        myresult.cvg[k] = neuesaktmodelset.models[k].Cvg;
                                        // Der[1] to Der[4] are stored as der[k,0] to der[k,3].
                                        // Der[0] was only used for the export check above.
                                        myresult.der[k, 0] = neuesaktmodelset.models[k].Der[1];
                                        myresult.der[k, 1] = neuesaktmodelset.models[k].Der[2];
                                        myresult.der[k, 2] = neuesaktmodelset.models[k].Der[3];
                                        myresult.der[k, 3] = neuesaktmodelset.models[k].Der[4];
                                        myresult.eqa_mean[k] = neuesaktmodelset.models[k].Mean;
                                        myresult.eqa_ns[k] = neuesaktmodelset.models[k].Ns;
                                        myresult.eqa_r2[k] = (float)neuesaktmodelset.models[k].R2c;
                                        myresult.eqa_r2cv[k] = (float)neuesaktmodelset.models[k].R2;
                                        myresult.eqa_sd[k] = neuesaktmodelset.models[k].Sd;
                                        myresult.eqa_sec[k] = (float)neuesaktmodelset.models[k].Sec;
                                        myresult.eqa_secv[k] = (float)neuesaktmodelset.models[k].Rmsecv;
                                        myresult.fact[k] = neuesaktmodelset.models[k].Factor;
                                        myresult.scatt[k] = neuesaktmodelset.models[k].Scatter;
                                        // Scatter code 4 needs a per-wavelength mean spectrum:
                                        // Mscmean when it is set, otherwise the first
                                        // ScatterCorrection vector.
                                        if (myresult.scatt[k] == 4)
                                        {
                                            for (int i = 0; i < neuesaktmodelset.models[k].Nw; i++)
                                            {
                                                if (neuesaktmodelset.models[k].Mscmean != null) myresult.mscmean[k, i] = neuesaktmodelset.models[k].Mscmean[i];
                                                else myresult.mscmean[k, i] = neuesaktmodelset.models[k].ScatterCorrection[0][i];
                                            }
                                        }
                                        myresult.nameeqa[k] = neuesaktmodelset.models[k].Name;
                                        myresult.ableit(new float[neuesaktmodelset.models[k].Nw], myresult.der[k, 0], myresult.der[k, 1], myresult.der[k, 2], myresult.der[k, 3], neuesaktmodelset.models[k].Nw);

                                        zeros = 0; // count zeros at beginning of spectrum => result.pwnw

                                        // This loop counts zero coefficients anywhere in the first
                                        // Eqa_nw positions, not only at the start, and eqa_nw is
                                        // reduced by that count. Example: Eqa_nw 100 with 4 zero
                                        // coefficients gives eqa_nw 96.
                                        for (int i = 0; i < neuesaktmodelset.models[k].Eqa_nw; i++)
                                            if (neuesaktmodelset.models[k].factors[neuesaktmodelset.models[k].Factor - 1].B[i] == 0) zeros++;

                                        myresult.eqa_nw[k] = neuesaktmodelset.models[k].Eqa_nw - zeros;

                                        int c = 0;

                                        // Non-zero coefficients are packed to the front of the
                                        // model's bs row in their original order. The row then
                                        // holds eqa_nw values followed by zeros.
                                        for (int i = 0; i < neuesaktmodelset.models[k].Eqa_nw; i++)
                                        {
                                            if (neuesaktmodelset.models[k].factors[neuesaktmodelset.models[k].Factor - 1].B[i] != 0)
                                            {
                                                myresult.bs[k, c] = neuesaktmodelset.models[k].factors[neuesaktmodelset.models[k].Factor - 1].B[i];
                                                c++;
                                            }
                                        }
                                        // oi copies the model's Oi flags from position preoffset
                                        // onward. c counts entries equal to 1, so it indexes the
                                        // coefficient of the current wavelength in use. A
                                        // wavelength whose coefficient is zero gets '\0' in oi.
                                        c = -1;
                                        for (int i = myresult.preoffset; i < neuesaktmodelset.models[k].Nw; i++)
                                        {
                                            myresult.oi[k, i - myresult.preoffset] = (char)neuesaktmodelset.models[k].Oi[i];
                                            if (neuesaktmodelset.models[k].Oi[i] == 1) c++;
                                            if (neuesaktmodelset.models[k].factors[neuesaktmodelset.models[k].Factor - 1].B[c] == 0) myresult.oi[k, i - myresult.preoffset] = '\0';
                                        }

                                    }
                                    // A negative return from writeEQA counts as failure. The
                                    // method warns and returns, so no .pca or .lib file is written
                                    // and no history entry is made.
                                    if (myresult.writeEQA(file.FileName) < 0) { OnWarning("Error creating EQA " + file.FileName + " file"); return; }
                                    // The .pca and .lib files are written only when the set has at
                                    // least one PCA model, and only pcamodels[0] supplies their
                                    // data.
                                    if (neuesaktmodelset.pcamodels != null && neuesaktmodelset.pcamodels.Count > 0)
                                    {
                                    /* write PCA data*/
                                    myresult.allpcafactors = neuesaktmodelset.pcamodels[0].factors.Count;
                                    myresult.derpca[0] = neuesaktmodelset.pcamodels[0].Der[1];
                                    myresult.derpca[1] = neuesaktmodelset.pcamodels[0].Der[2];
                                    myresult.derpca[2] = neuesaktmodelset.pcamodels[0].Der[3];
                                    myresult.derpca[3] = neuesaktmodelset.pcamodels[0].Der[4];
                                    myresult.pcascatt = neuesaktmodelset.pcamodels[0].Scatter;
                                    myresult.fullwave = neuesaktmodelset.pcamodels[0].Nw;
                                    myresult.pcawave = neuesaktmodelset.pcamodels[0].Eqa_nw;
                                    myresult.pcasamples = neuesaktmodelset.pcamodels[0].Ns;
                                    myresult.pcafactor = neuesaktmodelset.pcamodels[0].Factor;
                                    // As for the equations, scatter code 4 takes Mscmean or, if
                                    // that is null, the first ScatterCorrection vector.
                                    if (myresult.pcascatt == 4)
                                    {
                                        for (int i = 0; i < neuesaktmodelset.pcamodels[0].Nw; i++)
                                        {
                                            if (neuesaktmodelset.pcamodels[0].Mscmean != null) myresult.pcamscmean[i] = neuesaktmodelset.pcamodels[0].Mscmean[i];
                                            else myresult.pcamscmean[i] = neuesaktmodelset.pcamodels[0].ScatterCorrection[0][i];
                                        }
                                    }

                                    // r[0,j] is the dot product of the PCA mean spectrum with
                                    // factor j's weights over pcawave points. r[1,j] = 1 /
                                    // eigenvalue / sample count; for example, eigenvalue 0.5 and
                                    // 200 samples give 0.01.
                                    myresult.r = new float[2, myresult.pcafactor];
                                    for (int j = 0; j < myresult.pcafactor; j++)
                                    {
                                        for (int i = 0; i < myresult.pcawave; i++)
                                        {
                                            myresult.r[0, j] += (float)(neuesaktmodelset.pcamodels[0].XMean[i] * neuesaktmodelset.pcamodels[0].factors[j].Weights[i]);
                                        }
                                        myresult.r[1, j] = (float)(1 / neuesaktmodelset.pcamodels[0].factors[j].Eigenvalue / myresult.pcasamples);
                                    }

                                    // Welche Wellenlängen = 0 waren in pcamodel
                                    myresult.pcaoi = new char[neuesaktmodelset.pcamodels[0].Nw];
                                    myresult.ableit(new float[neuesaktmodelset.pcamodels[0].Nw], myresult.derpca[0], myresult.derpca[1], myresult.derpca[2], myresult.derpca[3], neuesaktmodelset.pcamodels[0].Nw);
                                    zeros = 0; // count zeros at beginning of spectrum => result.pwnw
                                    // Zero weights in the first factor mark the dropped
                                    // wavelengths. pcawave and nw_pca shrink by their count, and
                                    // the same first-factor mask selects the weights of every
                                    // factor.
                                    for (int i = 0; i < myresult.pcawave; i++)
                                        if (neuesaktmodelset.pcamodels[0].factors[0].Weights[i] == 0) zeros++;
                                    myresult.nw_pca = neuesaktmodelset.pcamodels[0].Eqa_nw - zeros;
                                    myresult.pcawave = neuesaktmodelset.pcamodels[0].Eqa_nw - zeros;
                                    // weights has one row per factor and pcawave columns, filled
                                    // in order with the non-masked values.
                                    myresult.weights = new float[myresult.allpcafactors, myresult.pcawave];
                                    for (int i = 0; i < myresult.allpcafactors; i++)
                                    {
                                        int c = 0;
                                        for (int j = 0; j < neuesaktmodelset.pcamodels[0].Eqa_nw; j++)
                                        {
                                            if (neuesaktmodelset.pcamodels[0].factors[0].Weights[j] != 0)
                                            {
                                                myresult.weights[i, c] = (float)neuesaktmodelset.pcamodels[0].factors[i].Weights[j];
                                                c++;
                                            }
                                        }
                                    }
                                    // pcaoi is built like oi above: cpca follows the Oi == 1
                                    // positions, and masked wavelengths are blanked with '\0'.
                                    int cpca = -1;
                                    for (int i = myresult.preoffset; i < neuesaktmodelset.pcamodels[0].Nw; i++)
                                    {
                                        myresult.pcaoi[i - myresult.preoffset] = (char)neuesaktmodelset.pcamodels[0].Oi[i];
                                        if (neuesaktmodelset.pcamodels[0].Oi[i] == 1) cpca++;
                                        if (neuesaktmodelset.pcamodels[0].factors[0].Weights[cpca] == 0) myresult.pcaoi[i - myresult.preoffset] = '\0';
                                    }

                                    // The .pca name is the chosen path with ".eqa" replaced. A
                                    // negative return warns and skips the library file.
                                    if (myresult.writePCA(file.FileName.Replace(".eqa", ".pca")) < 0) { OnWarning("Error creating PCA " + file.FileName.Replace(".eqa", ".pca") + " file"); return; }

                                    /* write Librarys scores */
                                    myresult.libscores = new float[myresult.pcasamples, myresult.allpcafactors];
                                    // Each library score adds r[0,i], the mean's projection, back
                                    // to the stored score. The result is a table of samples by
                                    // factors written to the .lib file.
                                    for (int j = 0; j < myresult.pcasamples; j++)
                                    {
                                        for (int i = 0; i < myresult.allpcafactors; i++)
                                            myresult.libscores[j, i] = (float)neuesaktmodelset.pcamodels[0].factors[i].Scores[j] + myresult.r[0, i];
                                    }
                                    if (myresult.writeLIB(file.FileName.Replace(".eqa", ".lib")) < 0) { OnWarning("Error creating LIB " + file.FileName.Replace(".eqa", ".lib") + " file"); return; }
                                    }
                                }
                                else
                                {
                                    // Per-model export: each PLS model gets its own .eqa, .pca and
                                    // .lib files named "<base>-<n>-<model name>", with n counting
                                    // from 1. Example: "set.eqa" and a second model "Protein" give
                                    // "set-2-Protein.eqa".
                                    for (int m = 0; m < neuesaktmodelset.models.Count; m++)
                                    {
                                        // PLS = ISI EQA
                                        PredictionOld myresult = new PredictionOld();
                                        // With nc = 1 the loop over k runs once, so index 0 of
                                        // each array holds this model's data.
                                        myresult.nc = 1;
                                        myresult.nw = neuesaktmodelset.models[m].Nw;
                                        myresult.sw = neuesaktmodelset.models[m].Sw;
                                        myresult.ew = neuesaktmodelset.models[m].Ew;
                                        if (neuesaktmodelset.models[0].Dc != 0)
                                        {
                                            myresult.numsegs = 2;
                                            myresult.nw1 = neuesaktmodelset.models[0].Dc;
                                        }
                                        myresult.b0 = new float[myresult.nc];
                                        myresult.bs = new float[myresult.nc, myresult.nw];
                                        myresult.cvg = new int[myresult.nc];
                                        myresult.der = new int[myresult.nc, 4];
                                        myresult.eqa_mean = new float[myresult.nc];
                                        myresult.eqa_ns = new int[myresult.nc];
                                        myresult.eqa_nw = new int[myresult.nc];
                                        myresult.eqa_r2 = new float[myresult.nc];
                                        myresult.eqa_r2cv = new float[myresult.nc];
                                        myresult.eqa_sd = new float[myresult.nc];
                                        myresult.eqa_sec = new float[myresult.nc];
                                        myresult.eqa_secv = new float[myresult.nc];
                                        myresult.fact = new int[myresult.nc];
                                        myresult.fileid = "";
                                        myresult.mn = neuesaktmodelset.models[m].Mn;
                                        myresult.mscmean = new float[myresult.nc, myresult.nw];
                                        myresult.nameeqa = new string[myresult.nc];
                                        myresult.oi = new char[myresult.nc, myresult.nw];
                                        myresult.scatt = new int[myresult.nc];
                                        myresult.sn = neuesaktmodelset.models[m].Mn;

                                        int zeros = 0;
                                        for (int k = 0; k < 1; k++)
                                        {

                                            // The intercept and the statistics are taken exactly
                                            // as in the combined branch, but from models[m].
                                            myresult.b0[k] = neuesaktmodelset.models[m].factors[neuesaktmodelset.models[m].Factor - 1].B0 + (float)neuesaktmodelset.models[m].Bias_adjustment;
                                            myresult.cvg[k] = neuesaktmodelset.models[m].Cvg;
                                            myresult.der[k, 0] = neuesaktmodelset.models[m].Der[1];
                                            myresult.der[k, 1] = neuesaktmodelset.models[m].Der[2];
                                            myresult.der[k, 2] = neuesaktmodelset.models[m].Der[3];
                                            myresult.der[k, 3] = neuesaktmodelset.models[m].Der[4];
                                            myresult.eqa_mean[k] = neuesaktmodelset.models[m].Mean;
                                            myresult.eqa_ns[k] = neuesaktmodelset.models[m].Ns;
                                            // eqa_nw is first set to Eqa_nw and then reduced by
                                            // the zero-coefficient count further down.
                                            myresult.eqa_nw[k] = neuesaktmodelset.models[m].Eqa_nw;
                                            myresult.eqa_r2[k] = (float)neuesaktmodelset.models[m].R2c;
                                            myresult.eqa_r2cv[k] = (float)neuesaktmodelset.models[m].R2;
                                            myresult.eqa_sd[k] = neuesaktmodelset.models[m].Sd;
                                            myresult.eqa_sec[k] = (float)neuesaktmodelset.models[m].Sec;
                                            myresult.eqa_secv[k] = (float)neuesaktmodelset.models[m].Rmsecv;
                                            myresult.fact[k] = neuesaktmodelset.models[m].Factor;
                                            myresult.scatt[k] = neuesaktmodelset.models[m].Scatter;
                                            if (myresult.scatt[k] == 4)
                                            {
                                                for (int i = 0; i < neuesaktmodelset.models[m].Nw; i++)
                                                {
                                                    if (neuesaktmodelset.models[m].Mscmean != null) myresult.mscmean[k, i] = neuesaktmodelset.models[m].Mscmean[i];
                                                    else myresult.mscmean[k, i] = neuesaktmodelset.models[m].ScatterCorrection[0][i];
                                                }
                                            }
                                            myresult.nameeqa[k] = neuesaktmodelset.models[m].Name;
                                            myresult.ableit(new float[neuesaktmodelset.models[m].Nw], myresult.der[k, 0], myresult.der[k, 1], myresult.der[k, 2], myresult.der[k, 3], neuesaktmodelset.models[m].Nw);

                                            zeros = 0; // count zeros at beginning of spectrum => result.pwnw

                                            for (int i = 0; i < neuesaktmodelset.models[m].Eqa_nw; i++)
                                                if (neuesaktmodelset.models[m].factors[neuesaktmodelset.models[m].Factor - 1].B[i] == 0) zeros++;

                                            myresult.eqa_nw[k] = neuesaktmodelset.models[m].Eqa_nw - zeros;

                                            int c = 0;

                                            for (int i = 0; i < neuesaktmodelset.models[m].Eqa_nw; i++)
                                            {
                                                if (neuesaktmodelset.models[m].factors[neuesaktmodelset.models[m].Factor - 1].B[i] != 0)
                                                {
                                                    myresult.bs[k, c] = neuesaktmodelset.models[m].factors[neuesaktmodelset.models[m].Factor - 1].B[i];
                                                    c++;
                                                }
                                            }
                                            c = -1;
                                            for (int i = myresult.preoffset; i < neuesaktmodelset.models[m].Nw; i++)
                                            {
                                                myresult.oi[k, i - myresult.preoffset] = (char)neuesaktmodelset.models[m].Oi[i];
                                                if (neuesaktmodelset.models[m].Oi[i] == 1) c++;
                                                if (neuesaktmodelset.models[m].factors[neuesaktmodelset.models[m].Factor - 1].B[c] == 0) myresult.oi[k, i - myresult.preoffset] = '\0';
                                            }

                                        }
                                        // A failed equation file stops the export before this
                                        // model's .pca and .lib files, and before any later model.
                                        if (myresult.writeEQA(file.FileName.Replace(".eqa", "-" + (m + 1) + "-" + neuesaktmodelset.models[m].Name + ".eqa")) < 0) { OnWarning("Error creating EQA " + file.FileName.Replace(".eqa", "-" + (m + 1) + "-" + neuesaktmodelset.models[m].Name + ".eqa") + " file"); return; }
                                        /* write PCA data*/
                                        myresult.allpcafactors = neuesaktmodelset.models[m].factors.Count;
                                        // Here the .pca data come from the PLS model itself: all
                                        // its factors, its derivative and scatter settings, its
                                        // Eqa_nw, its sample count and its chosen Factor.
                                        myresult.derpca[0] = neuesaktmodelset.models[m].Der[1];
                                        myresult.derpca[1] = neuesaktmodelset.models[m].Der[2];
                                        myresult.derpca[2] = neuesaktmodelset.models[m].Der[3];
                                        myresult.derpca[3] = neuesaktmodelset.models[m].Der[4];
                                        myresult.pcascatt = neuesaktmodelset.models[m].Scatter;
                                        myresult.fullwave = neuesaktmodelset.models[m].Nw;
                                        myresult.pcawave = neuesaktmodelset.models[m].Eqa_nw;
                                        myresult.pcasamples = neuesaktmodelset.models[m].Ns;
                                        myresult.pcafactor = neuesaktmodelset.models[m].Factor;
                                        if (myresult.pcascatt == 4)
                                        {
                                            for (int i = 0; i < neuesaktmodelset.models[m].Nw; i++)
                                            {
                                                if (neuesaktmodelset.models[m].Mscmean != null) myresult.pcamscmean[i] = neuesaktmodelset.models[m].Mscmean[i];
                                                else myresult.pcamscmean[i] = neuesaktmodelset.models[m].ScatterCorrection[0][i];

                                            }
                                        }

                                        // The mean projection is computed as in the PCA case.
                                        // r[1,j] divides by the factor's PLSSS instead of an
                                        // eigenvalue.
                                        myresult.r = new float[2, myresult.pcafactor];
                                        for (int j = 0; j < myresult.pcafactor; j++)
                                        {
                                            for (int i = 0; i < myresult.pcawave; i++)
                                            {
                                                myresult.r[0, j] += (float)(neuesaktmodelset.models[m].XMean[i] * neuesaktmodelset.models[m].factors[j].Weights[i]);
                                            }
                                            myresult.r[1, j] = (float)(1 / neuesaktmodelset.models[m].factors[j].PLSSS / myresult.pcasamples);
                                        }

                                        // Welche Wellenlängen = 0 waren in pcamodel
                                        zeros = 0;
                                        // The first factor's zero weights again define the mask
                                        // that shrinks pcawave and selects the weights of every
                                        // factor.
                                        for (int i = 0; i < myresult.pcawave; i++)
                                            if (neuesaktmodelset.models[m].factors[0].Weights[i] == 0) zeros++;

                                        myresult.nw_pca = neuesaktmodelset.models[m].Eqa_nw - zeros;
                                        myresult.pcawave = neuesaktmodelset.models[m].Eqa_nw - zeros;
                                        myresult.weights = new float[myresult.allpcafactors, myresult.pcawave];
                                        for (int i = 0; i < myresult.allpcafactors; i++)
                                        {
                                            int c = 0;
                                            for (int j = 0; j < neuesaktmodelset.models[m].Eqa_nw; j++)
                                            {
                                                if (neuesaktmodelset.models[m].factors[0].Weights[j] != 0)
                                                {
                                                    myresult.weights[i, c] = (float)neuesaktmodelset.models[m].factors[i].Weights[j];
                                                    c++;
                                                }
                                            }
                                        }
                                        int cpca = -1;
                                        // pcaoi is allocated per model, sized to that model's Nw.
                                        myresult.pcaoi = new char[neuesaktmodelset.models[m].Nw];
                                        for (int i = myresult.preoffset; i < neuesaktmodelset.models[m].Nw; i++)
                                        {
                                            myresult.pcaoi[i - myresult.preoffset] = (char)neuesaktmodelset.models[m].Oi[i];
                                            if (neuesaktmodelset.models[m].Oi[i] == 1) cpca++;
                                            if (neuesaktmodelset.models[m].factors[0].Weights[cpca] == 0) myresult.pcaoi[i - myresult.preoffset] = '\0';
                                        }
                                        // The .pca and .lib names use the same "-<n>-<name>"
                                        // pattern as the equation file.
                                        if (myresult.writePCA(file.FileName.Replace(".eqa", "-" + (m + 1) + "-" + neuesaktmodelset.models[m].Name + ".pca")) < 0) { OnWarning("Error creating PCA " + file.FileName.Replace(".eqa", "-" + (m + 1) + "-" + neuesaktmodelset.models[m].Name + ".pca") + " file"); return; }

                                        /* write Librarys scores */
                                        myresult.libscores = new float[myresult.pcasamples, myresult.allpcafactors];
                                        for (int j = 0; j < myresult.pcasamples; j++)
                                        {
                                            for (int i = 0; i < myresult.allpcafactors; i++)
                                                myresult.libscores[j, i] = (float)neuesaktmodelset.models[m].factors[i].Scores[j] + myresult.r[0, i];
                                        }
                                        if (myresult.writeLIB(file.FileName.Replace(".eqa", "-" + (m + 1) + "-" + neuesaktmodelset.models[m].Name + ".lib")) < 0) { OnWarning("Error creating LIB " + file.FileName.Replace(".eqa", "-" + (m + 1) + "-" + neuesaktmodelset.models[m].Name + ".lib") + " file"); return; }
                                    }
                                }
                            }
                            else OnInformation("Saving modelset to file aborted.");
                        }
                        // generates .models/.models-enc binary file export
                        else
                        {
                            // Serialized branch. The set's version text is replaced by a fresh
                            // export note. Size index 0 stamps the fixed reduced-data description
                            // on the set and on every model below.
                            neuesaktmodelset.Alligator_version = "Exported from Alligator version: " + version;
                            if (myquestions.Size.SelectedIndex == 0) neuesaktmodelset.Description = "export for BlueScan with reduced data";
                            // Before serialisation, sample names and ids are cleaned: null becomes
                            // "", and every run of Unicode "other" characters (\p{C}: control,
                            // format, surrogate, private-use, unassigned) is removed. Example:
                            // "A\tB" becomes "AB".
                            foreach (PLSModel pmdl in neuesaktmodelset.models)
                            {
                                if (pmdl.samples != null)
                                {
                                    foreach (PCASample ps in pmdl.samples)
                                    {
                                        // Name and Id are treated independently, so one can be
                                        // cleaned while the other is replaced by "".
                                        if(ps.Name == null)
                                            ps.Name = "";
                                        else
                                            ps.Name = System.Text.RegularExpressions.Regex.Replace(ps.Name, @"\p{C}+", string.Empty);

                                        if (ps.Id == null)
                                            ps.Id = "";
                                        else
                                            ps.Id = System.Text.RegularExpressions.Regex.Replace(ps.Id, @"\p{C}+", string.Empty);

                                    } 
                                }
                                // The description is changed on the clone only, so the project's
                                // models keep their own descriptions.
                                if (myquestions.Size.SelectedIndex == 0) pmdl.Description = "export for BlueScan with reduced data";
                            }
                            foreach (MLRModel mmdl in neuesaktmodelset.mlrmodels)
                            {
                                if (mmdl.samples != null)
                                {
                                    foreach (PCASample ps in mmdl.samples)
                                    {
                                        if (ps.Name == null)
                                            ps.Name = "";
                                        else
                                            ps.Name = System.Text.RegularExpressions.Regex.Replace(ps.Name, @"\p{C}+", string.Empty);

                                        if (ps.Id == null)
                                            ps.Id = "";
                                        else
                                            ps.Id = System.Text.RegularExpressions.Regex.Replace(ps.Id, @"\p{C}+", string.Empty);
                                    }
                                }
                                if (myquestions.Size.SelectedIndex == 0) mmdl.Description = "export for BlueScan with reduced data";
                            }
                            // LOCAL, SVM, ANN, PCA and DA samples get the same cleaning and the
                            // same description rule.
                            foreach (LOCALModel lmdl in neuesaktmodelset.localmodels)
                            {
                                //jetzt noch das eigentliche Datenset reduzieren?
                                if (lmdl.samples != null)
                                {
                                    foreach (PCASample ps in lmdl.samples)
                                    {
                                        if (ps.Name == null)
                                            ps.Name = "";
                                        else
                                            ps.Name = System.Text.RegularExpressions.Regex.Replace(ps.Name, @"\p{C}+", string.Empty);

                                        if (ps.Id == null)
                                            ps.Id = "";
                                        else
                                            ps.Id = System.Text.RegularExpressions.Regex.Replace(ps.Id, @"\p{C}+", string.Empty);
                                    }
                                }
                                if (myquestions.Size.SelectedIndex == 0) lmdl.Description = "export for BlueScan with reduced data";
                            }
                            foreach (SVMModel smdl in neuesaktmodelset.svmmodels)
                            {
                                if (smdl.samples != null)
                                {
                                    foreach (PCASample ps in smdl.samples)
                                    {
                                        if (ps.Name == null)
                                            ps.Name = "";
                                        else
                                            ps.Name = System.Text.RegularExpressions.Regex.Replace(ps.Name, @"\p{C}+", string.Empty);

                                        if (ps.Id == null)
                                            ps.Id = "";
                                        else
                                            ps.Id = System.Text.RegularExpressions.Regex.Replace(ps.Id, @"\p{C}+", string.Empty);
                                    }
                                }
                                if (myquestions.Size.SelectedIndex == 0) smdl.Description = "export for BlueScan with reduced data";
                            }
                            // ANN and DA lists are skipped when null.
                            if (neuesaktmodelset.annmodels != null)
                            {
                                foreach (ANNModel amdl in neuesaktmodelset.annmodels)
                                {
                                    if (amdl.samples != null)
                                    {
                                        foreach (PCASample ps in amdl.samples)
                                        {
                                            if (ps.Name == null)
                                                ps.Name = "";
                                            else
                                                ps.Name = System.Text.RegularExpressions.Regex.Replace(ps.Name, @"\p{C}+", string.Empty);

                                            if (ps.Id == null)
                                                ps.Id = "";
                                            else
                                                ps.Id = System.Text.RegularExpressions.Regex.Replace(ps.Id, @"\p{C}+", string.Empty);
                                        }
                                    }
                                    if (myquestions.Size.SelectedIndex == 0) amdl.Description = "export for BlueScan with reduced data";
                                }
                            }
                            foreach (PCAModel pmdl in neuesaktmodelset.pcamodels)
                            {
                                if (pmdl.samples != null)
                                {
                                    foreach (PCASample ps in pmdl.samples)
                                    {
                                        if (ps.Name == null)
                                            ps.Name = "";
                                        else
                                            ps.Name = System.Text.RegularExpressions.Regex.Replace(ps.Name, @"\p{C}+", string.Empty);

                                        if (ps.Id == null)
                                            ps.Id = "";
                                        else
                                            ps.Id = System.Text.RegularExpressions.Regex.Replace(ps.Id, @"\p{C}+", string.Empty);
                                    }
                                }
                                if (myquestions.Size.SelectedIndex == 0) pmdl.Description = "export for BlueScan with reduced data";
                            }
                            if (neuesaktmodelset.damodels != null)
                            {
                                foreach (DAModel dmdl in neuesaktmodelset.damodels)
                                {
                                    if (dmdl.samples != null)
                                    {
                                        foreach (PCASample ps in dmdl.samples)
                                        {
                                            if (ps.Name == null)
                                                ps.Name = "";
                                            else
                                                ps.Name = System.Text.RegularExpressions.Regex.Replace(ps.Name, @"\p{C}+", string.Empty);

                                            if (ps.Id == null)
                                                ps.Id = "";
                                            else
                                                ps.Id = System.Text.RegularExpressions.Regex.Replace(ps.Id, @"\p{C}+", string.Empty);
                                        }
                                    }
                                    if (myquestions.Size.SelectedIndex == 0) dmdl.Description = "export for BlueScan with reduced data";
                                }
                            }

                            /* local databases and local repeat sets used by LOCAL models are */
                            /* written next to the .models/.models-enc file                   */

                            string localdb = "\n\nDatabase file(s) for LOCAL models:\n";
                            // localdb lists the database and repeat set files for the final
                            // message. For each database index, a pretreated, reduced copy is
                            // written when all LOCAL models share Database, Scatter and
                            // Derivative. Otherwise the raw series is written, unless the file
                            // already exists.
                            foreach (var d1 in copieddb)
                            {
                                localdb = localdb + "\t'" + series.ElementAt(d1).Name + ".spectra-enc'\n";
                                // check that different databases were not stored before ...
                                bool sameDatabaseAndPretreatment = true;
                                // Neighbours are compared pairwise, so all LOCAL models must agree
                                // on Database, Scatter and Derivative. With a single LOCAL model
                                // the loop does not run and the flag stays true.
                                for (int i = 1; i < neuesaktmodelset.localmodels.Count; i++)
                                {
                                    if (neuesaktmodelset.localmodels[i].Database != neuesaktmodelset.localmodels[i - 1].Database) sameDatabaseAndPretreatment = false;
                                    if (!(neuesaktmodelset.localmodels[i].Scatter == neuesaktmodelset.localmodels[i - 1].Scatter)) sameDatabaseAndPretreatment = false;
                                    if (!(neuesaktmodelset.localmodels[i].Derivative == neuesaktmodelset.localmodels[i - 1].Derivative)) sameDatabaseAndPretreatment = false;
                                }
                                // write reduced dataset to file
                                if (sameDatabaseAndPretreatment)
                                {
                                    // Signal copies the database's name, Mn, group, UID,
                                    // wavelength range, units and constituents, records the
                                    // pretreatment and reduction factor in its description, and
                                    // sets Created to now. Its samples are filled below.
                                    Serie Redbase = series.ElementAt(d1);
                                    Serie Signal = new Serie();
                                    Signal.Name = Redbase.Name;
                                    Signal.Mn = Redbase.Mn;
                                    Signal.Description = "pretreated+reduced: " + neuesaktmodelset.localmodels[0].Derivative + "-" + neuesaktmodelset.localmodels[0].Rf;
                                    Signal.Group = Redbase.Group;
                                    Signal.UID = Redbase.UID;
                                    Signal.Created = DateTime.Now;
                                    Signal.Sw = Redbase.Sw;
                                    Signal.Ew = Redbase.Ew;
                                    Signal.Nw = Redbase.Nw;
                                    Signal.Dc = Redbase.Dc;
                                    Signal.xUnit = Redbase.xUnit;
                                    Signal.yUnit = Redbase.yUnit;
                                    Signal.constituents = Serializer.DeepClone(Redbase.constituents);

                                    // Pm Vorbehandlung

                                    float[] Redmscmean = null;
                                    float[] Redemscmean = null;

                                    // Scatter 4 needs one mean spectrum. Scatter 5 and 8 need two:
                                    // Mscmean and Emscmean, or the first two ScatterCorrection
                                    // vectors. Any other scatter code passes null for both.
                                    if (neuesaktmodelset.localmodels[0].Scatter == 4)
                                    {
                                        if (neuesaktmodelset.localmodels[0].Mscmean != null)
                                            Redmscmean = neuesaktmodelset.localmodels[0].Mscmean;
                                        else
                                            Redmscmean = neuesaktmodelset.localmodels[0].ScatterCorrection[0];
                                    }
                                    else if (neuesaktmodelset.localmodels[0].Scatter == 5 || neuesaktmodelset.localmodels[0].Scatter == 8)
                                    {
                                        if (neuesaktmodelset.localmodels[0].Mscmean != null)
                                            Redmscmean = neuesaktmodelset.localmodels[0].Mscmean;
                                        else Redmscmean = neuesaktmodelset.localmodels[0].ScatterCorrection[0];
                                        if (neuesaktmodelset.localmodels[0].Emscmean != null)
                                            Redemscmean = neuesaktmodelset.localmodels[0].Emscmean;
                                        else Redemscmean = neuesaktmodelset.localmodels[0].ScatterCorrection[1];
                                    }

                                    pretreat(Redbase.samples[0].Spect, Redbase.Nw, neuesaktmodelset.localmodels[0].Scatter, neuesaktmodelset.localmodels[0].Der[0], neuesaktmodelset.localmodels[0].Der[1], neuesaktmodelset.localmodels[0].Der[2], neuesaktmodelset.localmodels[0].Der[3], neuesaktmodelset.localmodels[0].Der[4], neuesaktmodelset.localmodels[0].Signal, Redmscmean, Redemscmean, Redbase.Dc);

                                    // nw checken
                                    int anzahl = 0;
                                    // anzahl counts the kept points: positions i where (i -
                                    // preoffset) is a multiple of Rf and i lies below Nw -
                                    // postoffset. Example: Nw 10, preoffset 0, postoffset 0 and Rf
                                    // 3 keep i = 0, 3, 6, 9, so anzahl = 4.
                                    for (int i = 0; i < Redbase.Nw; i++)
                                        if ((i - nmdl.preoffset) % neuesaktmodelset.localmodels[0].Rf == 0 && i < Redbase.Nw - nmdl.postoffset) anzahl++;
                                    Signal.Nw = anzahl;

                                    // One temp buffer serves all samples. This works because each
                                    // sample copies it into its own fresh array straight away.
                                    float[] temp = new float[anzahl];
                                    for (int k = 0; k < Redbase.samples.Count; k++)
                                    {
                                        // Samples are deep-cloned so that the project's series
                                        // keeps its original spectra.
                                        Signal.samples.Add(Serializer.DeepClone(Redbase.samples[k]));
                                        // pretreat takes the raw spectrum, the point count, the
                                        // scatter code, five derivative settings from Der, Signal,
                                        // both mean vectors and Dc, and returns the treated
                                        // spectrum stored here.
                                        Signal.samples[k].Spect = pretreat(Redbase.samples[k].Spect, Redbase.Nw, neuesaktmodelset.localmodels[0].Scatter, neuesaktmodelset.localmodels[0].Der[0], neuesaktmodelset.localmodels[0].Der[1], neuesaktmodelset.localmodels[0].Der[2], neuesaktmodelset.localmodels[0].Der[3], neuesaktmodelset.localmodels[0].Der[4], neuesaktmodelset.localmodels[0].Signal, Redmscmean, Redemscmean, Redbase.Dc);
                                        for (int o = 0; o < anzahl; o++)
                                        {
                                            // Kept point o is read from treated index o * Rf +
                                            // preoffset. With Rf 3 and preoffset 0, o = 2 reads
                                            // index 6.
                                            temp[o] = Signal.samples[k].Spect[o * neuesaktmodelset.localmodels[0].Rf + nmdl.preoffset];
                                        }
                                        Signal.samples[k].Spect = new float[anzahl];
                                        for (int o = 0; o < anzahl; o++)
                                        {
                                            Signal.samples[k].Spect[o] = temp[o];
                                        }     
                                    }

                                    // fname is the output folder, the database name, "-", the
                                    // output file name without extension, then "-red". Example:
                                    // "out\set.models-enc" with database "Wheat" gives
                                    // "out\Wheat-set-red".
                                    string fname = file.FileName.Substring(0, file.FileName.LastIndexOf("\\") + 1) + series.ElementAt(d1).Name + "-" + file.FileName.Substring(file.FileName.LastIndexOf("\\") + 1, file.FileName.LastIndexOf(".") - file.FileName.LastIndexOf("\\") - 1) + "-red";

                                    // The reduced database is written unconditionally. Unlike raw
                                    // databases, it is not checked for an existing file first.
                                    SerializeObject(fname + ".spectra-enc", Signal);

                                    // jetzt noch die databse winde in den models angepasst

                                    for (int i = 0; i < neuesaktmodelset.localmodels.Count; i++)
                                    {
                                        // Every LOCAL model's Source is pointed at the reduced
                                        // file's base name, for example "Wheat-set-red". The set
                                        // is serialised only further down, so it stores this new
                                        // name.
                                        neuesaktmodelset.localmodels[i].Source = fname.Substring(fname.LastIndexOf("\\") + 1);
                                    }
                                }
                                    else
                                {
                                    // A raw database is written only if no file of that name
                                    // exists. An existing file is kept and, unless importfile is
                                    // set, a warning says it was not exported.
                                    if (!File.Exists(file.FileName.Substring(0, file.FileName.LastIndexOf("\\") + 1) + series.ElementAt(d1).Name + ".spectra-enc"))
                                        SerializeObject(file.FileName.Substring(0, file.FileName.LastIndexOf("\\") + 1) + series.ElementAt(d1).Name + ".spectra-enc", series.ElementAt(d1));
                                    else if (!myquestions.importfile)
                                        OnWarning("Database file '" + file.FileName.Substring(0, file.FileName.LastIndexOf("\\") + 1) + series.ElementAt(d1).Name + ".spectra-enc' already exists. Not exported!");
                                }
                            }
                            localdb = localdb + "\n\nRepeatability sample set(s) for LOCAL models:\n";
                            // Repeatability sets follow the raw-database rule: write the file if
                            // it is absent, otherwise keep the existing one and warn unless
                            // importfile is set.
                            foreach (var d2 in copiedsset)
                            {
                                localdb = localdb + "\t'" + series.ElementAt(d2).Name + ".spectra-enc'\n";
                                if (!File.Exists(file.FileName.Substring(0, file.FileName.LastIndexOf("\\") + 1) + series.ElementAt(d2).Name + ".spectra-enc"))
                                    SerializeObject(file.FileName.Substring(0, file.FileName.LastIndexOf("\\") + 1) + series.ElementAt(d2).Name + ".spectra-enc", series.ElementAt(d2));
                                else if (!myquestions.importfile)
                                    OnWarning("Repeatability sample set '" + file.FileName.Substring(0, file.FileName.LastIndexOf("\\") + 1) + series.ElementAt(d2).Name + ".spectra-enc' already exists. Not exported!");
                            }

                            /* final output housekeeping and writing data to file    */
                            /* either output an unencrypted, compressed file or an   */
                            /* encrypted, compressed file (depending on controls in  */
                            /* myquestions data grid config).                        */

                            if (file.FileName.ToLower().EndsWith(".models")) SerializeObject(file.FileName, neuesaktmodelset);
                            else if (file.FileName.ToLower().EndsWith(".models-enc")) SerializeObject(file.FileName, neuesaktmodelset, myquestions.Size.SelectedIndex);
                            // Just above, .models is serialised plainly and .models-enc with the
                            // Size index, after the Source changes. The completion message appears
                            // only without importfile, and lists the database files only when
                            // copieddb is non-empty.
                            if(!myquestions.importfile)
                            {
                                if (copieddb.Count > 0)
                                    OnInformation("Finished saving modelset to file: '" + file.FileName + "'" + localdb);
                                else
                                    OnInformation("Finished saving modelset to file: '" + file.FileName + "'");

                            }




                            // Product configuration: writes a text .config, collects it with the
                            // model file, any transfer model and the databases in a temp folder,
                            // and zips them into a .export file in the user's export folder.
                            if (myquestions.importfile)
                            {
                                // enter the rest for the product configuration data ...

                                List<string> templist = new List<string>();
                                // templist feeds the transfer model choice. Entry 0 is a
                                // non-selection in every case, so the selected index minus one
                                // addresses candtmodels.
                                templist.Add("don't use any transfer model");
                                List<TModel> candtmodels = new List<TModel>();

                                // In this branch slist still holds the pre-dialog rows, so column
                                // 3 of the first row is the first model's Mn. An empty Mn means
                                // universal. Otherwise, transfer models with that Mn and a
                                // non-null UID become candidates.
                                if ((slist.ElementAt(0) as string[])[3].Length == 0)
                                {
                                    templist.Clear();
                                    templist.Add("model is universal (no master number)");
                                }
                                else if (((string[])slist.ElementAt(0))[3].Length > 0)
                                {
                                    // If no transfer model matches, the list is reduced to a
                                    // single explanatory entry, so no candidate can be chosen.
                                    bool match = false;
                                    for (int i = 0; i < tmodels.Count; i++)
                                    {
                                        if (tmodels.ElementAt(i).Mn == ((string[])slist.ElementAt(0))[3] && tmodels.ElementAt(i).UID != null)
                                        {
                                            templist.Add(tmodels.ElementAt(i).Name + ": " + tmodels.ElementAt(i).Sn + " => " + tmodels.ElementAt(i).Mn);
                                            candtmodels.Add(tmodels.ElementAt(i));
                                            match = true;
                                        }
                                    }

                                    if (!match)
                                    {
                                        templist.Clear();
                                        templist.Add("no transfer model with matching target (master number)");
                                    }
                                }



                                // The question dialog starts with the set's name, an empty ID and
                                // the first transfer entry selected.
                                Question myquestion = new Question();
                                myquestion.Title = "Enter details for product configuration";
                                myquestion.myName.Text = neuesaktmodelset.Name;
                                myquestion.myID.Text = "";
                                myquestion.stdmodels.ItemsSource = templist;
                                myquestion.stdmodels.SelectedIndex = 0;
                                myquestion.OnExport();

                                if (myquestion.ShowDialog() ?? false)
                                {
                                    // Index 0 maps to -1, meaning no transfer model. Index n maps
                                    // to candtmodels[n - 1].
                                    int stdModelIndex = myquestion.stdmodels.SelectedIndex - 1;
                                    string copyfile = "";
                                    string temp = "";
                                    // The config is built as "Key = value" lines separated by
                                    // "\n". Name, code and group are trimmed.
                                    temp += "Name = " + myquestion.myName.Text.Trim() + "\n";
                                    temp += "ProductCode = " + myquestion.myID.Text.Trim() + "\n";
                                    temp += "Group = " + myquestion.myGroup.Text.Trim() + "\n";
                                    temp += "Created = " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\n";
                                    temp += "Filename = " + file.FileName.Substring(file.FileName.LastIndexOf("\\") + 1) + "\n";
                                    temp += "Pathname = " + file.FileName.Substring(0, file.FileName.LastIndexOf("\\") + 1) + "\n";
                                    if (stdModelIndex > -1)
                                    {
                                        // The transfer model is written beside the output with a
                                        // .tmodel extension, and ToLower lowercases the whole path
                                        // first. ".models-enc" is replaced before ".models", so
                                        // "-enc" is not left behind as ".tmodel-enc".
                                        copyfile = file.FileName.ToLower().Replace(".models-enc", ".tmodel").Replace(".models", ".tmodel");
                                        SerializeObject(copyfile, candtmodels.ElementAt(stdModelIndex));
                                        temp += "STDname = " + copyfile.Substring(file.FileName.LastIndexOf("\\") + 1) + "\n";
                                    }
                                    else temp += "STDname =  \n";
                                    // The remaining keys copy dialog settings. ForceLC stores the
                                    // selected index plus one, and PSSNInc is cast to int.
                                    temp += "CC = " + myquestion.cc + "\n";
                                    temp += "IntSc = " + myquestion.IntScan.IsChecked + "\n";
                                    temp += "RMS = " + myquestion.RMS.IsChecked + "\n";
                                    temp += "Limits = " + myquestion.myLimit.Value + "\n";
                                    temp += "ForceLC = " + (myquestion.ForceCup.SelectedIndex + 1) + "\n";
                                    temp += "RS = " + myquestion.myRS.Value + "\n";
                                    temp += "SS = " + myquestion.mySS.Value + "\n";
                                    temp += "PSO = " + myquestion.PSO + "\n";
                                    temp += "PSOText = " + myquestion.myText.Text + "\n";
                                    temp += "PSOFolder = " + myquestion.myFolder.Text + "\n";
                                    temp += "PSSN = " + myquestion.PSSN + "\n";
                                    temp += "PSSNText = " + myquestion.mySNText.Text + "\n";
                                    temp += "PSSNInc = " + (int)myquestion.myPSSNInc.Value + "\n";
                                    // limits[0] tracks the smallest start wavelength and starts at
                                    // 2000. limits[1] tracks the largest end and starts at 0.
                                    // limits[2] tracks the finest spacing and starts at 5.
                                    // Example: Sw 1100, Ew 2500, Nw 701 gives spacing 1400 / 700 =
                                    // 2.
                                    var limits = new float[3];
                                    limits[0] = 2000;
                                    limits[2] = 5;

                                    // One "Constituent = ..." line per model, semicolon separated:
                                    // name, 0, 1, name, unit, True, type code, running number,
                                    // Min, 0, 0, Max. Numbers continue across model types: with 2
                                    // PLS models, the first MLR line gets 3.
                                    for (int i = 0; i < neuesaktmodelset.models.Count; i++)
                                    {
                                        var constituentLine = "Constituent = " + neuesaktmodelset.models.ElementAt(i).Name;
                                        // double.ToString() and the Min/Max concatenation use the
                                        // current culture, so decimal separators in the config
                                        // follow the machine's settings.
                                        constituentLine += ";" + ((double)0).ToString();
                                        constituentLine += ";" + ((double)1).ToString();
                                        constituentLine = constituentLine + ";" + neuesaktmodelset.models.ElementAt(i).Name;
                                        constituentLine = constituentLine + ";" + neuesaktmodelset.models.ElementAt(i).Unit;
                                        constituentLine += ";True";
                                        constituentLine += ";" + 3; //0 =none, 1=VIS, 2= SWIR, 3=Raman/NIR
                                        constituentLine += ";" + (1 + i);
                                        constituentLine += ";" + neuesaktmodelset.models.ElementAt(i).Min + ";" + ((double)0).ToString() + ";" + ((double)0).ToString() + ";" + neuesaktmodelset.models.ElementAt(i).Max + "\n";
                                        temp = temp + constituentLine; //"Constituent name; min value; max value; original range min; original range max; defined range min, defined range max; units; Reporting,UAC;tooltip; AddRejectLimits;IDN"

                                        if (neuesaktmodelset.models[i].Sw < limits[0]) limits[0] = neuesaktmodelset.models[i].Sw;
                                        if (neuesaktmodelset.models[i].Ew > limits[1]) limits[1] = neuesaktmodelset.models[i].Ew;
                                        if ((neuesaktmodelset.models[i].Ew - neuesaktmodelset.models[i].Sw) / (neuesaktmodelset.models[i].Nw - 1) < limits[2]) limits[2] = (neuesaktmodelset.models[i].Ew - neuesaktmodelset.models[i].Sw) / (neuesaktmodelset.models[i].Nw - 1);
                                    }
                                    // MLR numbers start after the PLS count. LOCAL, SVM, ANN,
                                    // calculated and PCA numbers each add the counts of all
                                    // earlier lists.
                                    for (int i = 0; i < neuesaktmodelset.mlrmodels.Count; i++)
                                    {
                                        var constituentLine = "Constituent = " + neuesaktmodelset.mlrmodels.ElementAt(i).Name;
                                        constituentLine += ";" + ((double)0).ToString();
                                        constituentLine += ";" + ((double)1).ToString();
                                        constituentLine = constituentLine + ";" + neuesaktmodelset.mlrmodels.ElementAt(i).Name;
                                        constituentLine = constituentLine + ";" + neuesaktmodelset.mlrmodels.ElementAt(i).Unit;
                                        constituentLine += ";True";
                                        constituentLine += ";" + 3; //0 =none, 1=VIS, 2= SWIR, 3=Raman/NIR
                                        constituentLine += ";" + (1 + i + neuesaktmodelset.models.Count);
                                        constituentLine += ";" + neuesaktmodelset.mlrmodels.ElementAt(i).Min + ";" + ((double)0).ToString() + ";" + ((double)0).ToString() + ";" + neuesaktmodelset.mlrmodels.ElementAt(i).Max + "\n";
                                        temp = temp + constituentLine; //"Constituent name; min value; max value; original range min; original range max; defined range min, defined range max; units; Reporting,UAC;tooltip; AddRejectLimits;IDN"

                                        if (neuesaktmodelset.mlrmodels[i].Sw < limits[0]) limits[0] = neuesaktmodelset.mlrmodels[i].Sw;
                                        if (neuesaktmodelset.mlrmodels[i].Ew > limits[1]) limits[1] = neuesaktmodelset.mlrmodels[i].Ew;
                                        if ((neuesaktmodelset.mlrmodels[i].Ew - neuesaktmodelset.mlrmodels[i].Sw) / (neuesaktmodelset.mlrmodels[i].Nw - 1) < limits[2]) limits[2] = (neuesaktmodelset.mlrmodels[i].Ew - neuesaktmodelset.mlrmodels[i].Sw) / (neuesaktmodelset.mlrmodels[i].Nw - 1);
                                    }
                                    for (int i = 0; i < neuesaktmodelset.localmodels.Count; i++)
                                    {
                                        var constituentLine = "Constituent = " + neuesaktmodelset.localmodels.ElementAt(i).Name;
                                        constituentLine += ";" + ((double)0).ToString();
                                        constituentLine += ";" + ((double)1).ToString();
                                        constituentLine = constituentLine + ";" + neuesaktmodelset.localmodels.ElementAt(i).Name;
                                        constituentLine = constituentLine + ";" + neuesaktmodelset.localmodels.ElementAt(i).Unit;
                                        constituentLine += ";True";
                                        constituentLine += ";" + 3; //0 =none, 1=VIS, 2= SWIR, 3=Raman/NIR
                                        constituentLine += ";" + (1 + i + neuesaktmodelset.models.Count + neuesaktmodelset.mlrmodels.Count);
                                        constituentLine += ";" + neuesaktmodelset.localmodels.ElementAt(i).Min + ";" + ((double)0).ToString() + ";" + ((double)0).ToString() + ";" + neuesaktmodelset.localmodels.ElementAt(i).Max + "\n";
                                        temp = temp + constituentLine; //"Constituent name; min value; max value; original range min; original range max; defined range min, defined range max; units; Reporting,UAC;tooltip; AddRejectLimits;IDN"

                                        if (neuesaktmodelset.localmodels[i].Sw < limits[0]) limits[0] = neuesaktmodelset.localmodels[i].Sw;
                                        if (neuesaktmodelset.localmodels[i].Ew > limits[1]) limits[1] = neuesaktmodelset.localmodels[i].Ew;
                                        if ((neuesaktmodelset.localmodels[i].Ew - neuesaktmodelset.localmodels[i].Sw) / (neuesaktmodelset.localmodels[i].Nw - 1) < limits[2]) limits[2] = (neuesaktmodelset.localmodels[i].Ew - neuesaktmodelset.localmodels[i].Sw) / (neuesaktmodelset.localmodels[i].Nw - 1);
                                    }
                                    for (int i = 0; i < neuesaktmodelset.svmmodels.Count; i++)
                                    {
                                        var constituentLine = "Constituent = " + neuesaktmodelset.svmmodels.ElementAt(i).Name;
                                        constituentLine += ";" + ((double)0).ToString();
                                        constituentLine += ";" + ((double)1).ToString();
                                        constituentLine = constituentLine + ";" + neuesaktmodelset.svmmodels.ElementAt(i).Name;
                                        constituentLine = constituentLine + ";" + neuesaktmodelset.svmmodels.ElementAt(i).Unit;
                                        constituentLine += ";True";
                                        constituentLine += ";" + 3; //0 =none, 1=VIS, 2= SWIR, 3=Raman/NIR
                                        constituentLine += ";" + (1 + i + neuesaktmodelset.models.Count + neuesaktmodelset.mlrmodels.Count + neuesaktmodelset.localmodels.Count);
                                        constituentLine += ";" + neuesaktmodelset.svmmodels.ElementAt(i).Min + ";" + ((double)0).ToString() + ";" + ((double)0).ToString() + ";" + neuesaktmodelset.svmmodels.ElementAt(i).Max + "\n";
                                        temp = temp + constituentLine; //"Constituent name; min value; max value; original range min; original range max; defined range min, defined range max; units; Reporting,UAC;tooltip; AddRejectLimits;IDN"

                                        if (neuesaktmodelset.svmmodels[i].Sw < limits[0]) limits[0] = neuesaktmodelset.svmmodels[i].Sw;
                                        if (neuesaktmodelset.svmmodels[i].Ew > limits[1]) limits[1] = neuesaktmodelset.svmmodels[i].Ew;
                                        if ((neuesaktmodelset.svmmodels[i].Ew - neuesaktmodelset.svmmodels[i].Sw) / (neuesaktmodelset.svmmodels[i].Nw - 1) < limits[2]) limits[2] = (neuesaktmodelset.svmmodels[i].Ew - neuesaktmodelset.svmmodels[i].Sw) / (neuesaktmodelset.svmmodels[i].Nw - 1);
                                    }

                                    if (neuesaktmodelset.annmodels != null)
                                    {
                                        for (int i = 0; i < neuesaktmodelset.annmodels.Count; i++)
                                        {
                                            var constituentLine = "Constituent = " + neuesaktmodelset.annmodels.ElementAt(i).Name;
                                            constituentLine += ";" + ((double)0).ToString();
                                            constituentLine += ";" + ((double)1).ToString();
                                            constituentLine = constituentLine + ";" + neuesaktmodelset.annmodels.ElementAt(i).Name;
                                            constituentLine = constituentLine + ";" + neuesaktmodelset.annmodels.ElementAt(i).Unit;
                                            constituentLine += ";True";
                                            constituentLine += ";" + 3; //0 =none, 1=VIS, 2= SWIR, 3=Raman/NIR
                                            constituentLine += ";" + (1 + i + neuesaktmodelset.models.Count + neuesaktmodelset.mlrmodels.Count + neuesaktmodelset.localmodels.Count + neuesaktmodelset.svmmodels.Count);
                                            constituentLine += ";" + neuesaktmodelset.annmodels.ElementAt(i).Min + ";" + ((double)0).ToString() + ";" + ((double)0).ToString() + ";" + neuesaktmodelset.annmodels.ElementAt(i).Max + "\n";
                                            temp = temp + constituentLine; //"Constituent name; min value; max value; original range min; original range max; defined range min, defined range max; units; Reporting,UAC;tooltip; AddRejectLimits;IDN"

                                            if (neuesaktmodelset.annmodels[i].Sw < limits[0]) limits[0] = neuesaktmodelset.annmodels[i].Sw;
                                            if (neuesaktmodelset.annmodels[i].Ew > limits[1]) limits[1] = neuesaktmodelset.annmodels[i].Ew;
                                            if ((neuesaktmodelset.annmodels[i].Ew - neuesaktmodelset.annmodels[i].Sw) / (neuesaktmodelset.annmodels[i].Nw - 1) < limits[2]) limits[2] = (neuesaktmodelset.annmodels[i].Ew - neuesaktmodelset.annmodels[i].Sw) / (neuesaktmodelset.annmodels[i].Nw - 1);
                                        }
                                    }
                                    for (int i = 0; i < neuesaktmodelset.calcmodels.Count; i++)
                                    {
                                        var constituentLine = "Constituent = " + neuesaktmodelset.calcmodels.ElementAt(i).Name;
                                        constituentLine += ";" + ((double)0).ToString();
                                        constituentLine += ";" + ((double)1).ToString();
                                        constituentLine = constituentLine + ";" + neuesaktmodelset.calcmodels.ElementAt(i).Name;
                                        constituentLine = constituentLine + ";" + neuesaktmodelset.calcmodels.ElementAt(i).Unit;
                                        constituentLine += ";True";
                                        constituentLine += ";" + 3; //0 =none, 1=VIS, 2= SWIR, 3=Raman/NIR
                                        // ANN models are counted only when annmodels exists.
                                        // Calculated models write zeros for Min, the two middle
                                        // fields and Max, and do not change limits.
                                        if (neuesaktmodelset.annmodels != null)
                                            constituentLine += ";" + (1 + i + neuesaktmodelset.models.Count + neuesaktmodelset.mlrmodels.Count + neuesaktmodelset.localmodels.Count + neuesaktmodelset.svmmodels.Count + neuesaktmodelset.annmodels.Count);
                                        else
                                            constituentLine += ";" + (1 + i + neuesaktmodelset.models.Count + neuesaktmodelset.mlrmodels.Count + neuesaktmodelset.localmodels.Count + neuesaktmodelset.svmmodels.Count);
                                        constituentLine += ";" + ((double)0).ToString() + ";" + ((double)0).ToString() + ";" + ((double)0).ToString() + ";" + ((double)0).ToString() + "\n";
                                        temp = temp + constituentLine; //"Constituent name; min value; max value; original range min; original range max; defined range min, defined range max; units; Reporting,UAC;tooltip; AddRejectLimits;IDN"
                                    }
                                    for (int i = 0; i < neuesaktmodelset.pcamodels.Count; i++)
                                    {
                                        var constituentLine = "Constituent = " + neuesaktmodelset.pcamodels.ElementAt(i).Name;
                                        constituentLine += ";" + ((double)0).ToString();
                                        constituentLine += ";" + ((double)1).ToString();
                                        constituentLine = constituentLine + ";" + neuesaktmodelset.pcamodels.ElementAt(i).Name;
                                        constituentLine = constituentLine + ";" + "";
                                        constituentLine += ";True";
                                        // PCA lines have an empty unit and type code 1, and are
                                        // numbered after the calculated models.
                                        constituentLine += ";" + 1; //0 =none, 1=VIS, 2= SWIR, 3=Raman/NIR
                                        if (neuesaktmodelset.annmodels != null)
                                            constituentLine += ";" + (1 + i + neuesaktmodelset.models.Count + neuesaktmodelset.mlrmodels.Count + neuesaktmodelset.localmodels.Count + neuesaktmodelset.svmmodels.Count + neuesaktmodelset.annmodels.Count + neuesaktmodelset.calcmodels.Count);
                                        else
                                            constituentLine += ";" + (1 + i + neuesaktmodelset.models.Count + neuesaktmodelset.mlrmodels.Count + neuesaktmodelset.localmodels.Count + neuesaktmodelset.svmmodels.Count + neuesaktmodelset.calcmodels.Count);
                                        constituentLine += ";" + ((double)0).ToString() + ";" + ((double)0).ToString() + ";" + ((double)0).ToString() + ";" + ((double)0).ToString() + "\n";
                                        temp = temp + constituentLine; //"Constituent name; min value; max value; original range min; original range max; defined range min, defined range max; units; Reporting,UAC;tooltip; AddRejectLimits;IDN"

                                        if (neuesaktmodelset.pcamodels[i].Sw < limits[0]) limits[0] = neuesaktmodelset.pcamodels[i].Sw;
                                        if (neuesaktmodelset.pcamodels[i].Ew > limits[1]) limits[1] = neuesaktmodelset.pcamodels[i].Ew;
                                        if ((neuesaktmodelset.pcamodels[i].Ew - neuesaktmodelset.pcamodels[i].Sw) / (neuesaktmodelset.pcamodels[i].Nw - 1) < limits[2]) limits[2] = (neuesaktmodelset.pcamodels[i].Ew - neuesaktmodelset.pcamodels[i].Sw) / (neuesaktmodelset.pcamodels[i].Nw - 1);

                                    }
                                    // The last line has no trailing newline and its values are
                                    // rounded to two decimals. With the example above it reads
                                    // "Scanning range = 1100-2500, 2".
                                    temp = temp + "Scanning range = " + Math.Round(limits[0], 2) + "-" + Math.Round(limits[1], 2) + ", " + Math.Round(limits[2], 2);

                                    // The export folder under the user profile is created if it is
                                    // missing.
                                    var temppath = @"%UserProfile%\Alligator\Export\";
                                    string expanded = System.Environment.ExpandEnvironmentVariables(temppath);
                                    if (!Directory.Exists(expanded))
                                        Directory.CreateDirectory(expanded);

                                    // The temp folder is deleted with all its contents and then
                                    // recreated, so the archive holds only this export's files.
                                    temppath = @"%UserProfile%\Alligator\temp\";
                                    temppath = System.Environment.ExpandEnvironmentVariables(temppath);
                                    if (Directory.Exists(temppath))
                                        Directory.Delete(temppath, true);
                                    if (!Directory.Exists(temppath))
                                        Directory.CreateDirectory(temppath);

                                    // The config file name uses the dialog's untrimmed name, while
                                    // the Name line inside the file uses the trimmed text.
                                    StreamWriter fs2 = new StreamWriter(temppath + "Model " + myquestion.myName.Text + ".config");
                                    fs2.WriteLine(temp);
                                    fs2.Close();
                                    // The model file just written is copied into temp. If it is
                                    // missing, the method warns and returns before anything is
                                    // zipped.
                                    if (file.FileName.Length > 3 && File.Exists(file.FileName))
                                    {
                                        File.Copy(file.FileName, temppath + file.FileName.Substring(file.FileName.LastIndexOf("\\") + 1));
                                    }
                                    else if (file.FileName.Length > 3)
                                    {
                                        OnWarning("Model file " + file.FileName + "  missing");
                                        return;
                                    }
                                    // A chosen transfer model must exist as well, or the export
                                    // stops. An empty copyfile skips both checks.
                                    if (copyfile.Length > 3 && File.Exists(copyfile))
                                    {
                                        File.Copy(copyfile, temppath + copyfile.Substring(file.FileName.LastIndexOf("\\") + 1));
                                    }
                                    else if (copyfile.Length > 3)
                                    {
                                        OnWarning("Transfer model file " + copyfile + "  missing");
                                        return;
                                    }
                                    // For each database, the reduced "-red" file built from the
                                    // same fname pattern is preferred, then the raw
                                    // "<db>.spectra-enc". If neither exists, the method warns and
                                    // stops.
                                    foreach (var d in copieddb)
                                    {
                                        if (File.Exists(file.FileName.Substring(0, file.FileName.LastIndexOf("\\") + 1) + series.ElementAt(d).Name + "-" + file.FileName.Substring(file.FileName.LastIndexOf("\\") + 1, file.FileName.LastIndexOf(".") - file.FileName.LastIndexOf("\\") - 1) + "-red.spectra-enc"))
                                        {
                                            File.Copy(file.FileName.Substring(0, file.FileName.LastIndexOf("\\") + 1) + series.ElementAt(d).Name + "-" + file.FileName.Substring(file.FileName.LastIndexOf("\\") + 1, file.FileName.LastIndexOf(".") - file.FileName.LastIndexOf("\\") - 1) + "-red.spectra-enc", temppath + series.ElementAt(d).Name + "-" + file.FileName.Substring(file.FileName.LastIndexOf("\\") + 1, file.FileName.LastIndexOf(".") - file.FileName.LastIndexOf("\\") - 1) + "-red.spectra-enc");
                                        }

                                        else if (File.Exists(file.FileName.Substring(0, file.FileName.LastIndexOf("\\") + 1) + series.ElementAt(d).Name + ".spectra-enc"))
                                        {
                                            File.Copy(file.FileName.Substring(0, file.FileName.LastIndexOf("\\") + 1) + series.ElementAt(d).Name + ".spectra-enc", temppath + series.ElementAt(d).Name + ".spectra-enc");
                                        }
                                        else
                                        {
                                            OnWarning("Database file " + file.FileName.Substring(0, file.FileName.LastIndexOf("\\") + 1) + series.ElementAt(d).Name + ".spectra-enc missing");
                                            return;
                                        }
                                    }
                                    // Repeatability sets only ever exist as raw files, and a
                                    // missing one stops the export.
                                    foreach (var d in copiedsset)
                                    {
                                        if (File.Exists(file.FileName.Substring(0, file.FileName.LastIndexOf("\\") + 1) + series.ElementAt(d).Name + ".spectra-enc"))
                                        {
                                            File.Copy(file.FileName.Substring(0, file.FileName.LastIndexOf("\\") + 1) + series.ElementAt(d).Name + ".spectra-enc", temppath + series.ElementAt(d).Name + ".spectra-enc");
                                        }
                                        else
                                        {
                                            OnWarning("Repeatability sample set " + file.FileName.Substring(0, file.FileName.LastIndexOf("\\") + 1) + series.ElementAt(d).Name + ".spectra-enc missing");
                                            return;
                                        }
                                    }
                                    // The time is captured once, so the archive name and the
                                    // success message carry the same yyyyMMdd-HHmmss stamp.
                                    DateTime eDate = DateTime.Now;
                                    // The archive holds the contents of the temp folder.
                                    // Afterwards the files and the folder are removed.
                                    System.IO.Compression.ZipFile.CreateFromDirectory(temppath, expanded + "Model " + myquestion.myName.Text + "-" + string.Format("{0:yyyyMMdd-HHmmss}", eDate) + ".export");
                                    var filePaths = Directory.GetFiles(temppath);
                                    for (int i = 0; i < filePaths.Length; i++)
                                        File.Delete(filePaths[i]);
                                    Directory.Delete(temppath, true);
                                    OnInformation("Product configuration File " + " 'Model " + myquestion.myName.Text + "-" + string.Format("{0:yyyyMMdd-HHmmss}", eDate) + ".export'  Created Successfully!" + "\n\nCheck folder: " + expanded);


                                }
                            }
                        }

                        // The history entry records the set name, the target file, this
                        // installation's key pair and the Windows user name. It is added on
                        // success in both branches, but not after the early returns.
                        Message temp1 = new Message("", "", neuesaktmodelset.Name, "saved to file '" + file.FileName + "'", key[0] + "." + key[1], System.Environment.UserName);
                        history.Add(temp1);


                    }
                    else OnInformation("Saving model set to file aborted.");

                }
                else OnInformation("Saving model set to file aborted.");
            }
            catch (Exception ex)
            {
                // The log receives the message and the stack trace. The user sees only a generic
                // error.
                string message = ex.Message + "\n\n" + ex.StackTrace.ToString();
                WriteErrorLog(message);
                OnError("While saving the model set an error occurred.");

            }

        }


    }
}

/*
 * Exports the selected ANN or SVM models to a serialized model file and rewrites each model's
 * encrypted lock string along the way. Each handler deep-clones the selected models and sorts them
 * by Position. It decrypts each lock to build a summary row for the Export_Questions dialog, then
 * re-encrypts the lock with the machine ids the dialog returns and an expiry capped at the
 * dialog's date. After a save dialog the clones are serialized. If the export dialog leaves
 * importfile true, a Question dialog gathers product settings; these go into a .config file, which
 * is copied with the model file and an optional transfer model into pathtemp, zipped into
 * pathexport, and then the folder is emptied. The two handlers run the same steps and differ only
 * in model type, labels and file extensions.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Wpf;
using MahApps.Metro.Controls;
using MathNet.Numerics.LinearAlgebra;
using System.Security.Cryptography;

namespace GarteTix
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow      // die Mainwindow Class, quasi die Maske des GUI.
    {

        /// <summary>
        /// ASCII bytes of a fixed string, passed as both byte-array arguments to SimpleDecrypt when
        /// reading a model's lock (key) and Owner strings; the rewritten locks below are encrypted
        /// with crypt instead.
        /// </summary>
        private static byte[] auth = System.Text.Encoding.ASCII.GetBytes("AUTH_KEY_PLACEHOLDER_24B");

        /// <summary>
        /// Handler for exporting ANN models; everything it edits is on clones, and it returns early
        /// when nothing is selected or the user cancels a dialog.
        /// </summary>
        private void OnANNModelsSave(object sender, EventArgs e)
        {
            // Deep clones keep the models shown in myANNModelList unchanged while key,
            // Alligator_version and sample names are rewritten below; a null or non-visible list
            // leaves this empty and the method returns at the count check.
            ObservableCollection<ANNModel> selectedmodels = new ObservableCollection<ANNModel>();
            if (myANNModelList != null && myANNModelList.Visibility == Visibility.Visible)
            {
                foreach (ANNModel item in myANNModelList.SelectedItems)
                {
                    selectedmodels.Add(Accord.IO.Serializer.DeepClone(item));
                }
            }
            if (selectedmodels.Count < 1) return;
            // Sorting by Position fixes one order for the summary rows, the saved collection and
            // the 1-based rank written per constituent in the config file.
            selectedmodels = new ObservableCollection<ANNModel>(selectedmodels.OrderBy(p => p.Position));
            List<object> slistt = new List<object>();
            bool exerror = false;
            for (int i = 0; i < selectedmodels.Count; i++)
            {
                // A decrypted lock is a '.'-separated string; as rebuilt further down, field 0 and
                // 1 hold machine ids, field 2 an expiry stamp yyyyMMdd-HHmmss, field 3 Ns and
                // field 4 the rounded Mean.
                string[] machine = null;          // auslesen des Lockes 
                try
                {                                  // in einen Array
                    machine = Encryption.SimpleDecrypt(selectedmodels.ElementAt(i).key, auth, auth, CipherMode.CBC).Split('.');
                }
                catch // falls ein gemoddeter alter key
                {
                    // When decryption throws, the lock is treated as bound to this machine's
                    // key[0] and key[1], with an expiry five minutes from now; for example, a call
                    // at 14:30:00 gives a time part of 143500.
                    machine = new string[5];
                    machine[0] = key[0];
                    machine[1] = key[1];
                    DateTime dt = DateTime.Now;
                    machine[2] = String.Format("{0:yyyyMMdd-HHmmss}", dt.AddMinutes(5));
                }
                // ParseExact throws on a missing or malformed stamp, and the index throws if a
                // successfully decrypted lock splits into fewer than three parts; only the day
                // part of the date is shown in the row.
                DateTime dat = DateTime.ParseExact(machine[2], "yyyyMMdd-HHmmss", System.Globalization.CultureInfo.InvariantCulture);
                // Summary row for the dialog: model name, lock date, ownership status (filled
                // below), slot 3 left empty, model type, and an empty last slot; slistt[0][3] is
                // read again later to pick transfer models.
                string[] item = { selectedmodels.ElementAt(i).Name,
                                String.Format("{0:yyyyMMdd}", dat),
                                "",
                                "",
                                "ANN",
                                ""};
                // If Owner cannot be decrypted, own keeps five null entries, so the owner
                // comparison below only matches when key[0] and key[1] are themselves null.
                string[] own = new string[5];
                try
                {
                    own = Encryption.SimpleDecrypt(selectedmodels.ElementAt(i).Owner, auth, auth, CipherMode.CBC).Split('.');
                }
                catch
                {
                }

                // Status is picked in this order: blank machine ids mean a free model, a match of
                // both owner ids with this machine's key means owner, then super user, otherwise
                // not owner.
                if ("" == machine[0] && "" == machine[1])
                {
                    item[2] = "free model";
                }
                else if (key[0] == own[0] && key[1] == own[1])
                {
                    item[2] = "owner";
                }
                else if (SuperUser)
                {
                    item[2] = "super user";
                }else
                {
                    item[2] = "not owner";
                }
                slistt.Add(item);
            }

            // The dialog starts with this machine's ids as "key0.key1" and a default expiry twenty
            // years ahead; display() runs before the controls are changed, after which the import
            // option is hidden and disabled and encryption is forced on.
            var export = new Export_Questions();
            export.sMachine = key[0] + "." + key[1];
            export.Name.Text = project.Name;
            export.clients = clients;
            export.slistt = slistt;
            export.exerror = exerror;
            export.dt = DateTime.Now.AddYears(20);
            export.display();
            export.Importfile.IsChecked = false;
            export.Importfile.IsEnabled = false;
            export.Importfile.Visibility = Visibility.Hidden;
            export.Encrypt.IsEnabled = false;
            export.Encrypt.IsChecked = true;
            export.encrypt = true;
            export.Size.Visibility = Visibility.Hidden;

            if (export.ShowDialog() == true)    // wenn Keyinput ohne error
            {
                // The first character of sMachine is dropped before splitting. With ';' present,
                // several "id0.id1" pairs are merged per field: ";A.1;B.2" becomes "A.1;B.2" and
                // yields machine[0] "A;B" and machine[1] "1;2". Each non-empty segment needs a
                // '.', or part[1] throws.
                string[] machine = export.sMachine.Substring(1).Split('.');
                if(export.sMachine.Substring(1).Contains(";"))
                {
                    machine = new string[2];
                    string[] sencont = export.sMachine.Substring(1).Split(';');
                    for (int i = 0; i < sencont.Length; i++)
                    {
                        if (sencont[i] != "")
                        {
                            string[] part = sencont[i].Split('.');
                            machine[0] += ";" + part[0];
                            machine[1] += ";" + part[1];
                        }
                    }
                    // Every appended value starts with ';', so the first character is cut; if no
                    // segment was non-empty these fields stay null and Substring throws.
                    machine[0] = machine[0].Substring(1);
                    machine[1] = machine[1].Substring(1);
                }
                else machine = export.sMachine.Substring(1).Split('.');
                // If the dialog gave fewer than two ids and the selected Machine entry contains
                // "free", both ids are blanked, which is exactly what the free-model test above
                // recognises.
                if (machine.Length < 2 && (export.Machine.Items[export.Machine.SelectedIndex] as SelectableObject<string>).ObjectData.Contains("free"))
                {
                    machine = new string[2];
                    machine[0] = "";
                    machine[1] = "";
                }
                // Second pass over the same clones: each original lock is decrypted again, with
                // the same fallback, so its expiry and any extra fields can be carried into the
                // new lock.
                for (int i = 0; i < selectedmodels.Count; i++)
                {
                    string[] machine1 = null;          // auslesen des Lockes 
                    try
                    {                                  // in einen Array
                        machine1 = Encryption.SimpleDecrypt(selectedmodels.ElementAt(i).key, auth, auth, CipherMode.CBC).Split('.');
                    }
                    catch // falls ein gemoddeter alter key
                    {
                        machine1 = new string[5];
                        machine1[0] = key[0];
                        machine1[1] = key[1];
                        DateTime dt = DateTime.Now;
                        machine1[2] = String.Format("{0:yyyyMMdd-HHmmss}", dt.AddMinutes(5));
                    }
                    DateTime dat = DateTime.ParseExact(machine1[2], "yyyyMMdd-HHmmss", System.Globalization.CultureInfo.InvariantCulture);
                    // Expiry is only ever lowered. An existing expiry later than export.dt is cut
                    // to export.dt, while an earlier one is kept; with the default twenty-year dt,
                    // a lock expiring in two years still expires in two years.
                    if (export.dt < dat)
                    {
                        machine1[2] = String.Format("{0:yyyyMMdd-HHmmss}", export.dt);
                    }
                    // Machine ids come from the dialog, and Ns and the Mean are written into
                    // fields 3 and 4; "#0" rounds the Mean to a whole number, e.g. 12.6 gives
                    // "13", and a lock with fewer than five fields throws here.
                    machine1[0] = machine[0];
                    machine1[1] = machine[1];
                    machine1[3] = selectedmodels.ElementAt(i).Ns.ToString() ?? "";
                    machine1[4] = selectedmodels.ElementAt(i).Mean.ToString("#0") ?? "";
                    // The fields are rejoined with '.' and encrypted with crypt in both key
                    // positions and null in the last argument, then the export note is appended to
                    // the clone's version text.
                    selectedmodels.ElementAt(i).key = Encryption.SimpleEncrypt(String.Join(".",machine1), crypt, crypt, null);
                    selectedmodels.ElementAt(i).Alligator_version += ", Exported from Alligator version: " + version;
                }
                SaveFileDialog sf = new SaveFileDialog();
                // encrypt is set true before the dialog, so unless the dialog clears it, only the
                // encrypted extension is offered.
                if (export.encrypt)
                    sf.Filter = "Encrypted Alligator ANN Model Files|*.ANNmodels-enc";
                else
                    sf.Filter = "Alligator ANN Model Files|*.ANNmodels"
                             + "|Encrypted Alligator ANN Model Files|*.ANNmodels-enc";
                sf.InitialDirectory = pathname;
                sf.CheckFileExists = false;
                if (sf.ShowDialog() == true)
                {
                    // Just before serializing, null sample names and ids become empty strings, and
                    // characters in the Unicode "other" category (control, format, unassigned and
                    // similar) are stripped.
                    foreach (ANNModel am1 in selectedmodels)
                    {
                        foreach (PCASample pcas2 in am1.samples)
                        {
                            if (pcas2.Name == null) pcas2.Name = "";
                            else pcas2.Name = System.Text.RegularExpressions.Regex.Replace(pcas2.Name, @"\p{C}+", string.Empty);
                            if (pcas2.Id == null) pcas2.Id = "";
                            else pcas2.Id = System.Text.RegularExpressions.Regex.Replace(pcas2.Id, @"\p{C}+", string.Empty);
                        }
                    }
                    // Extensions are compared in lower case; both accepted extensions go through
                    // the same SerializeObject call, and any other name warns and returns before a
                    // file is written.
                    if (sf.FileName.ToLower().EndsWith(".annmodels")) 
                        SerializeObject(sf.FileName, selectedmodels);
                    else if (sf.FileName.ToLower().EndsWith(".annmodels-enc")) 
                        SerializeObject(sf.FileName, selectedmodels);
                    else
                    {
                        OnWarning("ANN models not saved, unsupported file extension: '" + sf.FileName + "'");
                        return;
                    }
                    if (!export.importfile)
                    {
                        OnInformation("Finished saving ANN models to file: '" + sf.FileName + "'");
                    }

                    // The config export runs only when the export dialog sets importfile, after
                    // the model file is already saved.
                    if (export.importfile)
                    {
                        // cpx holds the display strings and cqk the matching transfer models.
                        // Entry 0 of cpx is the "no transfer model" choice, so list index n maps
                        // to cqk[n-1]. Only models with a non-null UID whose Mn equals slot 3 of
                        // the first summary row are offered.
                        List<string> cpx = new List<string>();
                        cpx.Add("don't use any transfer model");
                        List<TModel> cqk = new List<TModel>();
                        if ((slistt[0] as string[])[3].Length > 0)
                        {
                            for (int i = 0; i < tmodels.Count; i++)
                            {
                                if (tmodels.ElementAt(i).Mn == (slistt[0] as string[])[3] && tmodels.ElementAt(i).UID != null)
                                {
                                    cpx.Add(tmodels.ElementAt(i).Name + ": " + tmodels.ElementAt(i).Sn + " => " + tmodels.ElementAt(i).Mn);
                                    cqk.Add(tmodels.ElementAt(i));
                                }
                            }
                        }
                        var ques = new Question();
                        ques.Title = "Enter details for product configuration";
                        ques.myName.Text = "";
                        ques.myID.Text = "";
                        ques.stdmodels.ItemsSource = cpx;
                        ques.stdmodels.SelectedIndex = 0;
                        ques.OnExport();
                        if (ques.ShowDialog() == true) 
                        {
                            // joj is -1 when the first "don't use" entry stays selected, otherwise
                            // it indexes cqk.
                            int joj = ques.stdmodels.SelectedIndex - 1;
                            string tfname = "";
                            string tstring = "";
                            // The config is built as "key = value" lines ending in "\n"; Filename
                            // and Pathname split the saved path at its last backslash, so
                            // "C:\m\a.ANNmodels-enc" gives "a.ANNmodels-enc" and "C:\m\".
                            tstring += "Name = " + ques.myName.Text + "\n";
                            tstring += "ProductCode = " + ques.myID.Text + "\n";
                            tstring += "Created = " + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\n";
                            tstring += "Filename = " + sf.FileName.Substring(sf.FileName.LastIndexOf(@"\") + 1) + "\n"; //name of calibration model
                            tstring += "Pathname = " + sf.FileName.Substring(0, sf.FileName.LastIndexOf(@"\") + 1) + "\n"; //name of calibration model
                            if (joj > -1) // STD Model
                            {
                                // The transfer file name is the lower-cased saved path with its
                                // extension swapped; the "-enc" form is replaced first so
                                // ".annmodels-enc" does not turn into ".tmodel-enc".
                                tfname = sf.FileName.ToLower().Replace(".annmodels-enc", ".tmodel").Replace(".annmodels", ".tmodel");
                                SerializeObject(tfname, cqk.ElementAt(joj));
                                tstring += "STDname = " + tfname.Substring(sf.FileName.LastIndexOf(@"\") + 1) + "\n";
                            } else tstring += "STDname =   \n"; //name of STD model
                            // The remaining settings come straight from the Question dialog;
                            // ForceLC is stored 1-based, so the first ForceCup entry writes 1, and
                            // PSSNInc is truncated to an int.
                            tstring += "CC = " + ques.cc.ToString() + "\n"; //use calibration cup EV07
                            tstring += "IntSc = " + ques.IntScan.IsChecked.ToString() + "\n"; //use internal scaling for PLS
                            tstring += "RMS = " + ques.RMS.IsChecked.ToString() + "\n";
                            tstring += "Limits = " + ques.myLimit.Value.ToString() + "\n"; //upper limit for nucloi in tolerance sigma
                            tstring += "ForceLC = " + (ques.ForceCup.SelectedIndex + 1).ToString() + "\n"; //forcing light calibration
                            tstring += "RS = " + ques.myRS.Value.ToString() + "\n"; //repeats for nucloi
                            tstring += "SS = " + ques.mySS.Value.ToString() + "\n"; //scans per repeat for nucloi                    
                            tstring += "PSO = " + ques.PSO.ToString() + "\n"; //use process supervising option
                            tstring += "PSOText = " + ques.myText.Text + "\n"; //text for process supervising
                            tstring += "PSOFolder = " + ques.myFolder.Text + "\n"; //folder for process supervising
                            tstring += "PSSN = " + ques.PSSN.ToString() + "\n"; //use process supervising serial number option
                            tstring += "PSSNText = " + ques.mySNText.Text + "\n"; //text for process supervising serial
                            tstring += "PSSNInc = " + ((int)ques.myPSSNInc.Value).ToString() + "\n"; //inrement for process supervising serial
                            // One Constituent line per model with twelve ';'-separated fields:
                            // name, fixed 0 and 1, name and unit substitutions, True, 3, the
                            // 1-based rank in Position order, Min, two zeros and Max.
                            for (int i = 0; i < selectedmodels.Count; i++)
                            {
                                string x = "Constituent = " + selectedmodels.ElementAt(i).Name; //name of constituent
                                x += ";" + 0.0.ToString(); //base concentration
                                x += ";" + 1.0.ToString(); //std deviation for output of concentration values
                                x += ";" + selectedmodels.ElementAt(i).Name; //substitution for constituent name in result string
                                x += ";" + selectedmodels.ElementAt(i).Unit; //substitution for unit in result string
                                x += ";" + true.ToString(); //do automatic blank correction 
                                x += ";" + 3.ToString(); //mode of transfer
                                x += ";" + (1 + i).ToString(); //rank of plsr models in xy space
                                x += ";" + selectedmodels.ElementAt(i).Min.ToString(); //lower limit for constituent concentration
                                x += ";" + 0.0.ToString(); //lower warning limit and target mean for constituent concentration
                                x += ";" + 0.0.ToString(); //upper warning limit and target std deviation for constituent concentration
                                x += ";" + selectedmodels.ElementAt(i).Max.ToString() + "\n"; //upper limit for constituent concentration
                                tstring += x;
                            }
                            // The config file goes into pathtemp, named after the product name
                            // entered; WriteLine adds one more line break after the final "\n".
                            System.IO.StreamWriter file = new System.IO.StreamWriter(pathtemp + "Model " + ques.myName.Text + ".config");
                            file.WriteLine(tstring);
                            file.Close();
                            // The saved model file is copied next to the config. File.Copy throws
                            // if a file of that name is already in pathtemp, and a missing model
                            // file warns and returns, leaving the config behind.
                            if (sf.FileName.Length > 3 && File.Exists(sf.FileName))
                            {
                                File.Copy(sf.FileName, pathtemp + sf.FileName.Substring(sf.FileName.LastIndexOf(@"\") + 1));
                            } else if (sf.FileName.Length > 3)
                            {
                                OnWarning("Model File " + sf.FileName + "  missing");
                                return;
                            }
                            // tfname is still empty when no transfer model was chosen, so both
                            // branches are skipped; otherwise the serialized transfer model is
                            // copied or reported missing.
                            if (tfname.Length > 3 && File.Exists(tfname))
                            {
                                File.Copy(tfname, pathtemp + tfname.Substring(sf.FileName.LastIndexOf(@"\") + 1));
                            } else if (tfname.Length > 3)
                            {
                                OnWarning("Model File " + tfname + "  missing");
                                return;
                            }
                            var time = DateTime.Now;
                            // Every file currently in pathtemp is zipped into pathexport under the
                            // product name plus a timestamp; afterwards the top-level files in
                            // pathtemp are deleted, so the next export starts from an empty
                            // folder.
                            System.IO.Compression.ZipFile.CreateFromDirectory(pathtemp, pathexport + "Model " + ques.myName.Text + "-" +
                                String.Format("{0:yyyyMMdd-HHmmss}", time) + ".export");
                            string[] filePaths = Directory.GetFiles(pathtemp);
                            for (int i = 0; i < filePaths.Length; i++) File.Delete(filePaths[i]);
                            OnInformation("Configuration File  '" + "Model " + ques.myName.Text + "-" +
                                String.Format("{0:yyyyMMdd-HHmmss}", time) + ".export'  Created Successfully!");
                        }
                    }
                }
            }
            else OnInformation("Saving ANN models to file aborted.");
        }

        /// <summary>
        /// Handler for exporting SVM models; it follows the ANN handler step for step with
        /// SVMModel, mySVMModelList, the "SVM" row label and the .SVMmodels extensions.
        /// </summary>
        private void OnSVMModelsSave(object sender, EventArgs e)
        {
            // Clones keep the listed SVM models unchanged; no visible selection means an empty
            // collection and an early return.
            ObservableCollection<SVMModel> selectedmodels = new ObservableCollection<SVMModel>();
            if (mySVMModelList != null && mySVMModelList.Visibility == Visibility.Visible)
            {
                foreach (SVMModel item in mySVMModelList.SelectedItems)
                {
                    selectedmodels.Add(Accord.IO.Serializer.DeepClone(item));
                }
            }
            if (selectedmodels.Count < 1) return;
            // Position order again drives the summary rows, the saved collection and the
            // constituent ranks.
            selectedmodels = new ObservableCollection<SVMModel>(selectedmodels.OrderBy(p => p.Position));
            List<object> slistt = new List<object>();
            bool exerror = false;
            for (int i = 0; i < selectedmodels.Count; i++)
            {
                // Decrypting the lock with auth; on failure the fallback binds it to this machine
                // with an expiry five minutes ahead.
                string[] machine = null;          // auslesen des Lockes 
                try
                {                                  // in einen Array
                    machine = Encryption.SimpleDecrypt(selectedmodels.ElementAt(i).key, auth, auth, CipherMode.CBC).Split('.');
                }
                catch // falls ein gemoddeter alter key
                {
                    machine = new string[5];
                    machine[0] = key[0];
                    machine[1] = key[1];
                    DateTime dt = DateTime.Now;
                    machine[2] = String.Format("{0:yyyyMMdd-HHmmss}", dt.AddMinutes(5));
                }
                // Field 2 must be a yyyyMMdd-HHmmss stamp, or ParseExact throws and the export
                // stops.
                DateTime dat = DateTime.ParseExact(machine[2], "yyyyMMdd-HHmmss", System.Globalization.CultureInfo.InvariantCulture);
                string[] item = { selectedmodels.ElementAt(i).Name,
                                String.Format("{0:yyyyMMdd}", dat),
                                "",
                                "",
                                "SVM",
                                ""};
                // A failed Owner decryption leaves nulls here, so the owner branch cannot match
                // for a non-null key.
                string[] own = new string[5];
                try
                {
                    own = Encryption.SimpleDecrypt(selectedmodels.ElementAt(i).Owner, auth, auth, CipherMode.CBC).Split('.');
                }
                catch
                {
                }

                // Same status precedence as for ANN models: free, owner, super user, not owner.
                if ("" == machine[0] && "" == machine[1])
                {
                    item[2] = "free model";
                }
                else if (key[0] == own[0] && key[1] == own[1])
                {
                    item[2] = "owner";
                }
                else if (SuperUser)
                {
                    item[2] = "super user";
                }else
                {
                    item[2] = "not owner";
                }
                slistt.Add(item);
            }

            // Dialog preset matches the ANN export: this machine's ids, a twenty-year default
            // expiry, the import option hidden and disabled, and encryption forced on.
            var export = new Export_Questions();
            export.sMachine = key[0] + "." + key[1];
            export.Name.Text = project.Name;
            export.clients = clients;
            export.slistt = slistt;
            export.exerror = exerror;
            export.dt = DateTime.Now.AddYears(20);
            export.display();
            export.Importfile.IsChecked = false;
            export.Importfile.IsEnabled = false;
            export.Importfile.Visibility = Visibility.Hidden;
            export.Encrypt.IsEnabled = false;
            export.Encrypt.IsChecked = true;
            export.encrypt = true;
            export.Size.Visibility = Visibility.Hidden;

            if (export.ShowDialog() == true)    // wenn Keyinput ohne error
            {
                // Same parsing of the dialog's machine string: the leading character is dropped,
                // and ';'-separated "id0.id1" pairs are merged into one ';'-joined list per id
                // field.
                string[] machine = export.sMachine.Substring(1).Split('.');
                if(export.sMachine.Substring(1).Contains(";"))
                {
                    machine = new string[2];
                    string[] sencont = export.sMachine.Substring(1).Split(';');
                    for (int i = 0; i < sencont.Length; i++)
                    {
                        if (sencont[i] != "")
                        {
                            string[] part = sencont[i].Split('.');
                            machine[0] += ";" + part[0];
                            machine[1] += ";" + part[1];
                        }
                    }
                    machine[0] = machine[0].Substring(1);
                    machine[1] = machine[1].Substring(1);
                }
                else machine = export.sMachine.Substring(1).Split('.');
                // A free choice with fewer than two ids writes blank ids, marking the exported
                // models as free.
                if (machine.Length < 2 && (export.Machine.Items[export.Machine.SelectedIndex] as SelectableObject<string>).ObjectData.Contains("free"))
                {
                    machine = new string[2];
                    machine[0] = "";
                    machine[1] = "";
                }
                // The lock is rebuilt per clone with the dialog's ids, an expiry no later than
                // export.dt, Ns and the rounded Mean, then encrypted with crypt.
                for (int i = 0; i < selectedmodels.Count; i++)
                {
                    string[] machine1 = null;          // auslesen des Lockes 
                    try
                    {                                  // in einen Array
                        machine1 = Encryption.SimpleDecrypt(selectedmodels.ElementAt(i).key, auth, auth, CipherMode.CBC).Split('.');
                    }
                    catch // falls ein gemoddeter alter key
                    {
                        machine1 = new string[5];
                        machine1[0] = key[0];
                        machine1[1] = key[1];
                        DateTime dt = DateTime.Now;
                        machine1[2] = String.Format("{0:yyyyMMdd-HHmmss}", dt.AddMinutes(5));
                    }
                    DateTime dat = DateTime.ParseExact(machine1[2], "yyyyMMdd-HHmmss", System.Globalization.CultureInfo.InvariantCulture);
                    if (export.dt < dat)
                    {
                        machine1[2] = String.Format("{0:yyyyMMdd-HHmmss}", export.dt);
                    }
                    machine1[0] = machine[0];
                    machine1[1] = machine[1];
                    machine1[3] = selectedmodels.ElementAt(i).Ns.ToString() ?? "";
                    machine1[4] =  selectedmodels.ElementAt(i).Mean.ToString("#0") ?? "";
                    selectedmodels.ElementAt(i).key = Encryption.SimpleEncrypt(String.Join(".", machine1), crypt, crypt, null);
                    selectedmodels.ElementAt(i).Alligator_version += ", Exported from Alligator version: " + version;
                }
                // With encrypt left true, only the encrypted SVM extension is offered.
                SaveFileDialog sf = new SaveFileDialog();
                if (export.encrypt)
                    sf.Filter = "Encrypted Alligator SVM Model Files|*.SVMmodels-enc";
                else
                    sf.Filter = "Alligator SVM Model Files|*.SVMmodels"
                             + "|Encrypted Alligator SVM Model Files|*.SVMmodels-enc";
                sf.InitialDirectory = pathname;
                sf.CheckFileExists = false;
                if (sf.ShowDialog() == true)
                {
                    // Sample names and ids on the clones are cleaned of Unicode "other"-category
                    // characters, and nulls become empty.
                    foreach (SVMModel am1 in selectedmodels)
                    {
                        foreach (PCASample pcas2 in am1.samples)
                        {
                            if (pcas2.Name == null) pcas2.Name = "";
                            else pcas2.Name = System.Text.RegularExpressions.Regex.Replace(pcas2.Name, @"\p{C}+", string.Empty);
                            if (pcas2.Id == null) pcas2.Id = "";
                            else pcas2.Id = System.Text.RegularExpressions.Regex.Replace(pcas2.Id, @"\p{C}+", string.Empty);
                        }
                    }
                    // Only names ending in the two SVM extensions, compared in lower case, are
                    // serialized; any other name is not written and, unlike the ANN handler, no
                    // warning is given and the method continues.
                    if (sf.FileName.ToLower().EndsWith(".svmmodels")) 
                        SerializeObject(sf.FileName, selectedmodels);
                    else if (sf.FileName.ToLower().EndsWith(".svmmodels-enc")) 
                        SerializeObject(sf.FileName, selectedmodels);
                    if (!export.importfile)
                    {
                        OnInformation("Finished saving SVM models to file: '" + sf.FileName + "'");
                    }
                    
                    if (export.importfile)
                    {
                        // Transfer models are offered only when slot 3 of the first summary row is
                        // non-empty and matches their Mn; list index minus one selects from cqk.
                        List<string> cpx = new List<string>();
                        cpx.Add("don't use any transfer model");
                        List<TModel> cqk = new List<TModel>();
                        if ((slistt[0] as string[])[3].Length > 0)
                        {
                            for (int i = 0; i < tmodels.Count; i++)
                            {
                                if (tmodels.ElementAt(i).Mn == (slistt[0] as string[])[3] && tmodels.ElementAt(i).UID != null)
                                {
                                    cpx.Add(tmodels.ElementAt(i).Name + ": " + tmodels.ElementAt(i).Sn + " => " + tmodels.ElementAt(i).Mn);
                                    cqk.Add(tmodels.ElementAt(i));
                                }
                            }
                        }
                        var ques = new Question();
                        ques.Title = "Enter details for product configuration";
                        ques.myName.Text = "";
                        ques.myID.Text = "";
                        ques.stdmodels.ItemsSource = cpx;
                        ques.stdmodels.SelectedIndex = 0;
                        ques.OnExport();
                        if (ques.ShowDialog() == true) 
                        {
                            // joj is -1 for the "don't use any transfer model" entry.
                            int joj = ques.stdmodels.SelectedIndex - 1;
                            string tfname = "";
                            string tstring = "";
                            tstring += "Name = " + ques.myName.Text + "\n";
                            tstring += "ProductCode = " + ques.myID.Text + "\n";
                            tstring += "Created = " + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\n";
                            tstring += "Filename = " + sf.FileName.Substring(sf.FileName.LastIndexOf(@"\") + 1) + "\n"; //name of calibration model
                            tstring += "Pathname = " + sf.FileName.Substring(0, sf.FileName.LastIndexOf(@"\") + 1) + "\n"; //name of calibration model
                            if (joj > -1) // STD Model
                            {
                                // The "-enc" form of the extension is replaced before the plain
                                // one, on the lower-cased path, so both variants map to ".tmodel".
                                tfname = sf.FileName.ToLower().Replace(".svmmodels-enc", ".tmodel").Replace(".svmmodels", ".tmodel");
                                SerializeObject(tfname, cqk.ElementAt(joj));
                                tstring += "STDname = " + tfname.Substring(sf.FileName.LastIndexOf(@"\") + 1) + "\n"; //name of STD model
                            } else tstring += "STDname =   \n"; //name of STD model
                            tstring += "CC = " + ques.cc.ToString() + "\n"; //use calibration cup EV07
                            tstring += "IntSc = " + ques.IntScan.IsChecked.ToString() + "\n"; //use internal scaling for PLS
                            tstring += "RMS = " + ques.RMS.IsChecked.ToString() + "\n"; //calculate RMSE instead of SECV
                            tstring += "Limits = " + ques.myLimit.Value.ToString() + "\n"; //upper limit for nucloi in tolerance sigma
                            tstring += "ForceLC = " + (ques.ForceCup.SelectedIndex + 1).ToString() + "\n"; //forcing light calibration
                            tstring += "RS = " + ques.myRS.Value.ToString() + "\n"; //repeats for nucloi
                            tstring += "SS = " + ques.mySS.Value.ToString() + "\n"; //scans per repeat for nucloi
                            tstring += "PSO = " + ques.PSO.ToString() + "\n"; //use process supervising option
                            tstring += "PSOText = " + ques.myText.Text + "\n"; //text for process supervising
                            tstring += "PSOFolder = " + ques.myFolder.Text + "\n"; //folder for process supervising
                            tstring += "PSSN = " + ques.PSSN.ToString() + "\n"; //use process supervising serial number option
                            tstring += "PSSNText = " + ques.mySNText.Text + "\n"; //text for process supervising serial
                            tstring += "PSSNInc = " + ((int)ques.myPSSNInc.Value).ToString() + "\n"; //inrement for process supervising serial
                            // One Constituent line per SVM model, in the same twelve-field layout
                            // as the ANN export, with rank 1 + i.
                            for (int i = 0; i < selectedmodels.Count; i++)
                            {
                                string x = "Constituent = " + selectedmodels.ElementAt(i).Name; //name of constituent
                                x += ";" + 0.0.ToString(); //base concentration
                                x += ";" + 1.0.ToString(); //std deviation for output of concentration values
                                x += ";" + selectedmodels.ElementAt(i).Name; //substitution for constituent name in result string
                                x += ";" + selectedmodels.ElementAt(i).Unit; //substitution for unit in result string
                                x += ";" + true.ToString(); //do automatic blank correction 
                                x += ";" + 3.ToString(); //mode of transfer
                                x += ";" + (1 + i).ToString(); //rank of plsr models in xy space
                                x += ";" + selectedmodels.ElementAt(i).Min.ToString(); //lower limit for constituent concentration
                                x += ";" + 0.0.ToString(); //lower warning limit and target mean for constituent concentration
                                x += ";" + 0.0.ToString(); //upper warning limit and target std deviation for constituent concentration
                                x += ";" + selectedmodels.ElementAt(i).Max.ToString() + "\n"; //upper limit for constituent concentration
                                tstring += x;
                            }
                            // The config is written into pathtemp, and the model file and any
                            // transfer file are copied next to it; a missing file warns and
                            // returns before zipping.
                            System.IO.StreamWriter file = new System.IO.StreamWriter(pathtemp + "Model " + ques.myName.Text + ".config");
                            file.WriteLine(tstring);
                            file.Close();
                            if (sf.FileName.Length > 3 && File.Exists(sf.FileName))
                            {
                                File.Copy(sf.FileName, pathtemp + sf.FileName.Substring(sf.FileName.LastIndexOf(@"\") + 1));
                            } else if (sf.FileName.Length > 3)
                            {
                                OnWarning("Model File " + sf.FileName + "  missing");
                                return;
                            }
                            if (tfname.Length > 3 && File.Exists(tfname))
                            {
                                File.Copy(tfname, pathtemp + tfname.Substring(sf.FileName.LastIndexOf(@"\") + 1));
                            } else if (tfname.Length > 3)
                            {
                                OnWarning("Model File " + tfname + "  missing");
                                return;
                            }
                            // The whole content of pathtemp is zipped into a timestamped .export
                            // file in pathexport, and then its top-level files are deleted.
                            var time = DateTime.Now;
                            System.IO.Compression.ZipFile.CreateFromDirectory(pathtemp, pathexport + "Model " + ques.myName.Text + "-" +
                                String.Format("{0:yyyyMMdd-HHmmss}", time) + ".export");
                            string[] filePaths = Directory.GetFiles(pathtemp);
                            for (int i = 0; i < filePaths.Length; i++) File.Delete(filePaths[i]);
                            OnInformation("Configuration File  '" + "Model " + ques.myName.Text + "-" +
                                String.Format("{0:yyyyMMdd-HHmmss}", time) + ".export'  Created Successfully!");
                        }
                    }
                }
            }
            else OnInformation("Saving SVM models to file aborted.");
        }
    }
}

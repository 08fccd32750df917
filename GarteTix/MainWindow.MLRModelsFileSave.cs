/*
 * Exports the MLR models selected in the visible list to a file the user picks, and can also pack
 * them into a zipped export with a generated configuration. The handler adds each selected model
 * through DeepClone and sorts the result by Position. It then builds one six-field row per model
 * for the Export_Questions dialog. Once that dialog is accepted, each model's key is rewritten
 * with the chosen machine fields, a capped expiry and the model's Ns and Mean, and the collection
 * is serialized. When the dialog's importfile flag is set, a Question dialog gathers product
 * settings, and the files staged in pathtemp are zipped into pathexport and then deleted.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Media;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Serialization;
using Accord;
using Accord.IO;
using Accord.MachineLearning;
using Accord.Math;
using Accord.Statistics.Analysis;
using Accord.Statistics.Distributions.Univariate;
using Accord.Statistics.Testing;
using IronPython.Hosting;
using MahApps.Metro;
using MahApps.Metro.Controls;
using Microsoft.Scripting.Hosting;
using Microsoft.Win32;

namespace GarteTix
{
    // <summary>
    // Interaction logic for MainWindow.xaml
    // </summary>
    public partial class MainWindow : MetroWindow
    {
        private void OnMLRModelsSave(object sender, EventArgs e)
        {
            // Each selected item is added through DeepClone, and every later rewrite of key and
            // Alligator_version acts on these added objects.
            System.Collections.ObjectModel.ObservableCollection<MLRModel> models = new System.Collections.ObjectModel.ObservableCollection<MLRModel>();
            // Nothing is collected when the list is null or not visible, so the count check below
            // then ends the method.
            if (myMLRModelList != null && myMLRModelList.Visibility == Visibility.Visible)
            {
                foreach (MLRModel mm in myMLRModelList.SelectedItems) models.Add(mm.DeepClone());
            }
            if (models.Count<MLRModel>() < 1) return;
            // Sorting by Position fixes one order for the dialog rows, the serialized file and the
            // 1-based position written into each Constituent line.
            models = new System.Collections.ObjectModel.ObservableCollection<MLRModel>(from p in models orderby p.Position ascending select p);

            //make list of models in form (name, date, [owner, free, notowner], std)
            List<object> sl = new List<object>();
            bool exerror = false;
            for (int i = 0; i<models.Count; i++)
            {
                string[] s = null;
                try
                {
                    // The decoded key is split on dots: indexes 0 and 1 hold a machine pair and
                    // index 2 an expiry in yyyyMMdd-HHmmss form, while indexes 3 and 4 receive Ns
                    // and Mean on export.
                    s = Encryption.SimpleDecrypt(models.ElementAt<MLRModel>(i).key, auth, auth, 0).Split('.'); ;
                }
                catch (Exception)
                {
                    // If decoding throws, a five-field array is built from the current machine key
                    // with an expiry five minutes from now, so the ParseExact call below still has
                    // a value; for example, at 10:00 the expiry becomes 10:05 the same day.
                    s = new string[5];
                    s[0] = key[0];
                    s[1] = key[1];
                    s[2] = string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now.AddMinutes(5));
                }
                string f = "yyyyMMdd-HHmmss";
                System.Globalization.CultureInfo cp = System.Globalization.CultureInfo.InvariantCulture;
                DateTime dt = DateTime.ParseExact(s[2], f, cp);
                // Row layout: name, expiry as yyyyMMdd, ownership status, an empty field, the type
                // label "MLR", and another empty field; index 3 of the first row is read again
                // when importfile is set.
                string[] pp = new string[6];
                pp[0] = models.ElementAt<MLRModel>(i).Name;
                pp[1] = string.Format("{0:yyyyMMdd}", dt);
                pp[2] = "";
                pp[3] = "";
                pp[4] = "MLR";
                pp[5] = "";
                string[] s2 = new string[5];
                try
                {
                    // If this decode throws, s2 keeps five null elements, and those nulls then
                    // take part in the owner comparison.
                    s2 = Encryption.SimpleDecrypt(models.ElementAt<MLRModel>(i).Owner, auth, auth, 0).Split('.');
                }
                catch
                {

                }
                // The status checks run in order: empty machine fields in the key mark a free
                // model before ownership or SuperUser are considered.
                if ("" == s[0] && "" == s[1])
                {
                    pp[2] = "free model";//free model
                }
                else if (key[0] == s2[0] && key[1] == s2[1])
                {
                    pp[2] = "owner"; //owner
                }
                else if (SuperUser)
                {
                    pp[2] = "super user"; // super user
                }
                else
                {
                    pp[2] = "not owner"; // not owner
                }
                sl.Add(pp);
            }

            Export_Questions xq = new Export_Questions();
            // The current machine is passed as "first.second"; after the dialog, sMachine is read
            // back with its first character skipped.
            xq.sMachine = key[0] + "." + key[1];
            xq.Name.Text = project.Name;
            xq.clients = clients;
            xq.slistt = sl;
            xq.exerror = exerror;
            xq.dt = DateTime.Now.AddYears(20);
            xq.display();
            xq.Importfile.IsChecked = false;
            xq.Importfile.IsEnabled = false;
            xq.Importfile.Visibility = Visibility.Hidden;
            xq.Size.Visibility = Visibility.Hidden;
            xq.Encrypt.IsChecked = true;
            xq.encrypt = true;
            xq.Size.Visibility = Visibility.Hidden;
            if (xq.ShowDialog() == true)
            {
                string[] s2 = xq.sMachine.Substring(1).Split('.');
                // Several clients come back separated by ';', each as "first.second". For example,
                // ";A.1;B.2" becomes "A.1;B.2", and the loop builds ";A;B" and ";1;2", because +=
                // on a null string just appends. The two Substring(1) calls then strip the leading
                // ';' to give "A;B" and "1;2".
                if (xq.sMachine.Substring(1).Contains(";")) //multi-clients
                {
                    s2 = new string[2];
                    string[] pp = xq.sMachine.Substring(1).Split(';');
                    for (int j = 0; j < pp.Length; j++) if (pp[j] != "")
                        {
                            string[] ppp = pp[j].Split('.');
                            s2[0] += ";" + ppp[0];
                            s2[1] += ";" + ppp[1];
                        }
                    s2[0] = s2[0].Substring(1);
                    s2[1] = s2[1].Substring(1);
                }
                else s2 = xq.sMachine.Substring(1).Split('.');
                // When no machine pair came back and the selected Machine entry's text contains
                // "free", both fields become empty, which the status check above reads as a free
                // model.
                if (s2.Length < 2 && (xq.Machine.Items[xq.Machine.SelectedIndex] as SelectableObject<String>).ObjectData.Contains("free"))
                {
                    s2 = new string[2];
                    s2[0] = "";
                    s2[1] = "";
                }

                for (int i = 0; i < models.Count; i++)
                {
                    string[] s = null;
                    try
                    {
                        s = Encryption.SimpleDecrypt(models.ElementAt<MLRModel>(i).key, auth, auth, 0).Split('.'); ;
                    }
                    catch (Exception)
                    {
                        s = new string[5];
                        s[0] = key[0];
                        s[1] = key[1];
                        s[2] = string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now.AddMinutes(5));
                    }

                    string f = "yyyyMMdd-HHmmss";
                    System.Globalization.CultureInfo cp = System.Globalization.CultureInfo.InvariantCulture;
                    DateTime dt = DateTime.ParseExact(s[2], f, cp);
                    // An expiry later than xq.dt is replaced by xq.dt, and an earlier one is kept;
                    // xq.dt was set to 20 years ahead before the dialog opened.
                    if (xq.dt < dt)
                    {
                        s[2] = string.Format("{0:yyyyMMdd-HHmmss}", xq.dt);
                    }
                    s[0] = s2[0];
                    s[1] = s2[1];
                    s[3] = (models.ElementAt<MLRModel>(i).Ns.ToString() ?? "");
                    s[4] = (models.ElementAt<MLRModel>(i).Mean.ToString("#0") ?? "");
                    // The rejoined fields are encoded with crypt, whereas decoding above used
                    // auth.
                    models.ElementAt<MLRModel>(i).key = Encryption.SimpleEncrypt(string.Join(".", s), crypt, crypt);
                    models.ElementAt<MLRModel>(i).Alligator_version += ", Exported from Alligator version: " + version;
                }
                SaveFileDialog mySaveFileDialog = new SaveFileDialog();
                // When encryption is chosen, only the .MLRmodels-enc filter is offered.
                if (xq.encrypt) mySaveFileDialog.Filter = "Encrypted Alligator MLR Model Files|*.MLRmodels-enc"; else mySaveFileDialog.Filter = "Alligator MLR Model Files|*.MLRmodels|Encrypted Alligator MLR Model Files|*.MLRmodels-enc";
                mySaveFileDialog.InitialDirectory = pathname;
                mySaveFileDialog.CheckFileExists = false;
                if (mySaveFileDialog.ShowDialog() == true)
                {
                    foreach (MLRModel m in models)
                    {
                        foreach (PCASample sam in m.samples)
                        {
                            // \p{C} matches control, format, surrogate, private-use and unassigned
                            // characters, which are stripped; null names and ids become empty
                            // strings before serialization.
                            if (sam.Name == null) sam.Name = ""; else sam.Name = Regex.Replace(sam.Name, @"\p{C}+", String.Empty);
                            if (sam.Id == null) sam.Id = ""; else sam.Id = Regex.Replace(sam.Id, @"\p{C}+", String.Empty);
                        }
                    }
                    // Both extensions call SerializeObject with the same arguments; a name with
                    // any other ending is not written, so the later File.Exists check reports it
                    // as missing.
                    if (mySaveFileDialog.FileName.ToLower().EndsWith(".mlrmodels")) SerializeObject(mySaveFileDialog.FileName, models);
                    else if (mySaveFileDialog.FileName.ToLower().EndsWith(".mlrmodels-enc")) SerializeObject(mySaveFileDialog.FileName, models);
                    
                    if (!xq.importfile)
                    {
                        OnInformation("Finished saving MLR models to file: '" + mySaveFileDialog.FileName + "'");
                    }
                    //Find all transfer models that are for this mln - if there are any see if it is OK to put that in the stdmodel menu
                    if (xq.importfile)
                    {
                        List<string> slist = new List<string>();
                        slist.Add("don't use any transfer model");
                        List<TModel> tl = new List<TModel>();
                        // Transfer models are listed only when their Mn equals index 3 of the
                        // first row and their UID is set; tl keeps them in the same order as slist
                        // after its first entry.
                        if ((sl.ElementAt<object>(0) as string[])[3].Length > 0)
                        {
                            for (int i = 0; i < tmodels.Count; i++)
                            {
                                if (tmodels.ElementAt<TModel>(i).Mn == (sl.ElementAt<object>(0) as string[])[3] && tmodels.ElementAt<TModel>(i).UID != null)
                                {
                                    slist.Add(tmodels.ElementAt<TModel>(i).Name + ": " + tmodels.ElementAt<TModel>(i).Sn + " => " +
                                        tmodels.ElementAt<TModel>(i).Mn);
                                    tl.Add(tmodels.ElementAt<TModel>(i));
                                }

                            }
                        }

                        Question dialog = new Question();
                        dialog.Title = "Enter details for product configuration";
                        dialog.myName.Text = "";
                        dialog.myID.Text = "";
                        dialog.stdmodels.ItemsSource = slist;
                        dialog.stdmodels.SelectedIndex = 0;
                        dialog.OnExport();
                        if (dialog.ShowDialog() == true)
                        {
                            // The index is shifted by one because slist begins with the "don't
                            // use" entry, so -1 means no transfer model; picking the third entry
                            // gives j = 1 and tl[1].
                            int j = dialog.stdmodels.SelectedIndex - 1;
                            string f = "";
                            string s = "";
                            s += "Name = " + dialog.myName.Text + "\n";
                            s += "ProductCode = " + dialog.myID.Text + "\n";
                            s += "Created = " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\n";
                            // The saved path is split at its last backslash, and Pathname keeps
                            // that trailing backslash.
                            s += "Filename = " + mySaveFileDialog.FileName.Substring(mySaveFileDialog.FileName.LastIndexOf("\\") + 1) + "\n";
                            s += "Pathname = " + mySaveFileDialog.FileName.Substring(0, mySaveFileDialog.FileName.LastIndexOf("\\") + 1) + "\n";
                            if (j > -1)
                            {
                                // The transfer model is written next to the saved file, with the
                                // extension swapped to .tmodel on the lowercased path.
                                f = mySaveFileDialog.FileName.ToLower().Replace(".mlrmodels-enc", ".tmodel").Replace(".mlrmodels", ".tmodel");
                                SerializeObject(f, tl.ElementAt<TModel>(j));
                                // The save file's last backslash index also fits f, because f
                                // keeps the same directory prefix and only the extension changes.
                                s += "STDname = " + f.Substring(mySaveFileDialog.FileName.LastIndexOf("\\") + 1) + "\n";
                            }
                            else s += "STDname =   \n";
                            s += "CC = " + dialog.cc.ToString() + "\n";
                            s += "IntSc = " + dialog.IntScan.IsChecked.ToString() + "\n";
                            s += "RMS = " + dialog.RMS.IsChecked.ToString() + "\n";
                            s += "Limits = " + dialog.myLimit.Value.ToString() + "\n";
                            s += "ForceLC = " + (dialog.ForceCup.SelectedIndex +1).ToString() + "\n";
                            s += "RS = " + dialog.myRS.Value.ToString() + "\n";
                            s += "SS = " + dialog.mySS.Value.ToString() + "\n";
                            s += "PSO = " + dialog.PSO.ToString() + "\n";
                            s += "PSOText = " + dialog.myText.Text + "\n";
                            s += "PSOFolder = " + dialog.myFolder.Text + "\n";
                            s += "PSSN = " + dialog.PSSN.ToString() + "\n";
                            s += "PSSNText = " + dialog.mySNText.Text + "\n";
                            s += "PSSNInc = " + ((int)dialog.myPSSNInc.Value).ToString() + "\n";

                            for (int i=0;i<models.Count;i++)
                            {
                                // Fields are separated by ';': name, offset 0, gain 1, name as STD
                                // name, unit, "True", 3, 1-based position, Min, 0, 0, Max.
                                string m = "Constituent = " + models.ElementAt<MLRModel>(i).Name;
                                m += ";" + 0.ToString(); //offset
                                m += ";" + 1.ToString(); // gain
                                m += ";" + models.ElementAt<MLRModel>(i).Name; // STD name
                                m += ";" + models.ElementAt<MLRModel>(i).Unit;  // STD units
                                m += ";" + ("True"); // Data
                                m += ";" + 3.ToString();
                                m += ";" + (1 + i).ToString(); // position
                                m += ";" + models.ElementAt<MLRModel>(i).Min.ToString(); // Acceptance min 
                                m += ";" + (0).ToString(); // Acceptable mean
                                m += ";" + (0).ToString();
                                m += ";" + models.ElementAt<MLRModel>(i).Max.ToString() + "\n"; // Acceptance max
                                s += m;
                            }
                            // pathtemp serves as the staging folder: the config file and the
                            // copied model files are zipped together from it.
                            StreamWriter sw = new StreamWriter(pathtemp + "Model " + dialog.myName.Text + ".config");
                            sw.WriteLine(s);
                            sw.Close();
                            // The saved model file is copied into the staging folder under its
                            // bare file name.
                            if (mySaveFileDialog.FileName.Length > 3 && File.Exists(mySaveFileDialog.FileName))
                            {
                                File.Copy(mySaveFileDialog.FileName, pathtemp + mySaveFileDialog.FileName.Substring(mySaveFileDialog.FileName.LastIndexOf("\\") + 1));
                            }
                            else if (mySaveFileDialog.FileName.Length > 3)//bad news if this happens!
                            {
                                // A missing model file stops the export before zipping, and the
                                // config file stays in pathtemp.
                                OnWarning("Model File " + mySaveFileDialog.FileName + "  missing");
                                return;
                            }
                            // f stays empty when no transfer model was chosen, so both branches
                            // are skipped.
                            if (f.Length > 3 && File.Exists(f))
                            {
                                File.Copy(f, pathtemp + f.Substring(mySaveFileDialog.FileName.LastIndexOf("\\") + 1));
                            }
                            else if(f.Length > 3)//bad news if this happens!
                            {
                                OnWarning("Model File " + f + "  missing");
                                return;
                            }

                            DateTime dt = DateTime.Now;
                            // The archive is named "Model <name>-<yyyyMMdd-HHmmss>.export", and
                            // the same timestamp is reused in the message below.
                            ZipFile.CreateFromDirectory(pathtemp, pathexport + "Model " + dialog.myName.Text + "-" + string.Format("{0:yyyyMMdd-HHmmss}", dt) + ".export");
                            string[] st =System.IO.Directory.GetFiles(pathtemp);
                            // The staged files are deleted one by one, then the folder itself is
                            // removed with recursive deletion.
                            for (int i=0;i<st.Length;i++) System.IO.File.Delete(st[i]);
                            System.IO.Directory.Delete(pathtemp, true);
                            OnInformation("Configuration File  'Model " + dialog.myName.Text + "-" + string.Format("{0:yyyyMMdd-HHmmss}", dt) + ".export'  Created Successfully!");
                        }
                    
                    }
                }
            }
            else OnInformation("Saving MLR models to file aborted.");
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Speech.Recognition;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using Accord.IO;
using Accord.Math.Distances;
using ClosedXML.Excel;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using Renci.SshNet;

namespace GarteTix
{
    public partial class MainWindow : MetroWindow
    {
        private void OnModelsSave(object sender, EventArgs e)
        {
            ObservableCollection<PLSModel> savemodels = new ObservableCollection<PLSModel>();
            
            // markieren, ob Export versucht wird, wenn das Import- und Exportformat nicht synchron sind
            var warning = false;
            // check all that are selected
            if (myModelData != null && myModelData.Visibility == Visibility.Visible)
            {
                foreach (PLSModel ml in myModelData.SelectedItems)
                {
                    if (ml.UID != null)
                        savemodels.Add(Serializer.DeepClone(ml));
                    else
                        warning = true;
                }
            }

            // or new loaded ISI models
            else if (myNewPLSModelData != null && myNewPLSModelData.Visibility == Visibility.Visible)
            {
                foreach (PLSModel ml in myNewPLSModelData.Items)
                {
                    savemodels.Add(Serializer.DeepClone(ml));
                }
            }

            if (warning)
            {
                OnError("Models created in ISI and imported into Alligator cannot be saved to Alligator's PLSmodels format.");
                return;
            }

            if (savemodels.Count < 1)
                return;

            savemodels = new ObservableCollection<PLSModel>(savemodels.OrderBy(p => p.Position));

            // install questions for model details file
            var slistt = new List<object>();
            // sind Fehler bei der Dekodierung aufgetreten? (dann true)
            var exerror = false;
            for (var i = 0; i < savemodels.Count; i++)
            {
                string[] sn = null;
                try
                {
                    sn = Encryption.SimpleDecrypt(savemodels.ElementAt(i).Owner, auth, auth)
                        .Split('.');
                }
                catch
                {
                    sn = new string[5];
                    sn[0] = key[0];
                    sn[1] = key[1];
                    sn[2] = string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now.AddMinutes(5));
                }

                var myFormat = "yyyyMMdd-HHmmss";
                var provider = CultureInfo.InvariantCulture;
                var dt3 = DateTime.ParseExact(sn[2], myFormat, provider);

                var loc_arr = new[]
                {
                    savemodels.ElementAt(i).Name, string.Format("{0:yyyyMMdd}", dt3), "",
                    "", "PLS", ""
                };

                string[] sn2 = new string[5];
                try
                {
                    sn2 = Encryption.SimpleDecrypt(savemodels.ElementAt(i).Owner, auth, auth).Split('.');
                }
                catch 
                {
                }

                if ("" == sn[0] && "" == sn[1])
                {
                    loc_arr[2] = "free model";
                }

                else if (key[0] == sn2[0] && key[1] == sn2[1])
                {
                    loc_arr[2] = "owner";
                }

                else if (SuperUser)
                {
                    loc_arr[2] = "super user";
                }

                else
                {
                    loc_arr[2] = "not owner";
                }

                slistt.Add(loc_arr);
            }
            var Export_Questions = new Export_Questions();

            Export_Questions.sMachine = key[0] + "." + key[1];

            Export_Questions.Name.Text = project.Name;
            Export_Questions.clients = clients;
            Export_Questions.dt = DateTime.Now.AddYears(20);
            Export_Questions.slistt = slistt;
            Export_Questions.exerror = exerror;
            Export_Questions.display();
            Export_Questions.Importfile.IsChecked = false;
            Export_Questions.Importfile.IsEnabled = false;
            Export_Questions.Importfile.Visibility = Visibility.Hidden;
            Export_Questions.Size.Visibility = Visibility.Visible;
            Export_Questions.Encrypt.IsChecked = true ;
            Export_Questions.encrypt = true;
            if (Export_Questions.ShowDialog() == true)
            {
                string[] sn_ss = null;
                if (Export_Questions.sMachine.Substring(1).Contains(";"))
                {
                    sn_ss = new string[2];
                    var Custsit = Export_Questions.sMachine.Substring(1).Split(';');
                    for (var i = 0; i < Custsit.Length; i++)
                    {
                        if (Custsit[i] != "")
                        {
                            var customer_s = Custsit[i].Split('.');
                            sn_ss[0] += ";" + customer_s[0];
                            sn_ss[1] += ";" + customer_s[1];
                        }

                    }
                    sn_ss[0] = sn_ss[0].Substring(1);
                    sn_ss[1] = sn_ss[1].Substring(1);
                }
                 else sn_ss = Export_Questions.sMachine.Substring(1).Split('.');

                if(sn_ss.Length < 2 && ((Export_Questions.Machine.Items[Export_Questions.Machine.SelectedIndex] as SelectableObject<string>).ObjectData.Contains("free")))
                {
                    sn_ss = new string[2];
                    sn_ss[0] = "";
                    sn_ss[1] = "";
                }
                //overwrite key in model
                for (var i = 0; i < savemodels.Count; i++)
                {
                    string[] sn = null;
                    try
                    {
                        sn = Encryption.SimpleDecrypt(savemodels.ElementAt(i).key, auth, auth)
                            .Split('.');
                    }
                    catch
                    {
                        sn = new string[5];
                        sn[0] = key[0];
                        sn[1] = key[1];
                        sn[2] = string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now.AddMinutes(5));
                    }


                    var myFormat = "yyyyMMdd-HHmmss";
                    var provider = CultureInfo.InvariantCulture;
                    var dt3 = DateTime.ParseExact(sn[2], myFormat, provider);

                    //Overwrite the expiry date

                    if (Export_Questions.dt < dt3)
                    {
                        sn[2] = string.Format("{0:yyyyMMdd-HHmmss}", Export_Questions.dt);
                    }

                    //overwrite customer id

                        sn[0] = sn_ss[0];
                        sn[1] = sn_ss[1];


                    ///Overwrite the Manufacture info
                    sn[3] = savemodels.ElementAt(i).Ns.ToString() ?? "";
                    sn[4] = savemodels.ElementAt(i).Mean.ToString("#0") ?? "";

                    savemodels.ElementAt(i).key = Encryption.SimpleEncrypt(string.Join(".", sn), crypt, crypt);
                    savemodels.ElementAt(i).Alligator_version +=
                        ", Exported from Alligator version: " + version;
                }

                var saveFileDialog = new SaveFileDialog();

                if (Export_Questions.encrypt)
                    saveFileDialog.Filter = "Encrypted Alligator PLS Model Files|*.PLSmodels-enc";
                else
                    saveFileDialog.Filter = "Alligator PLS Model Files|*.PLSmodels|Encrypted Alligator PLS Model Files|*.PLSmodels-enc";
                saveFileDialog.InitialDirectory = pathname;
                saveFileDialog.CheckFileExists = false;
                if (saveFileDialog.ShowDialog() == true)
                {
                    //alle leeren Namen oder ids mit nichts belegen
                    foreach (var m in savemodels)
                    {
                        foreach (var sa in m.samples)
                        {
                            if (sa.Name == null)
                                sa.Name = "";
                            else
                                sa.Name = Regex.Replace(sa.Name, @"\p{C}+", string.Empty);
                            if (sa.Id == null)
                                sa.Id = "";
                            else
                                sa.Id = Regex.Replace(sa.Id, @"\p{C}+", string.Empty);
                        }
                    }


                    if (saveFileDialog.FileName.ToLower().EndsWith(".eqa"))
                    {
                        OnInformation("not supported");
                    }

                    else if (saveFileDialog.FileName.ToLower().EndsWith(".plsmodels"))
                        SerializeObject(saveFileDialog.FileName, savemodels);

                    else if (saveFileDialog.FileName.ToLower().EndsWith(".plsmodels-enc"))
                        SerializeObject(saveFileDialog.FileName, savemodels, Export_Questions.Size.SelectedIndex);
                    // save transfer model files (.plsmodels must have been saved before)
                    if (!Export_Questions.importfile)
                    {
                        OnInformation("Finished saving PLS models to file: '" + saveFileDialog.FileName + "'");

                    }
                    ////Import dialogs for configuration

                    if (Export_Questions.importfile)
                    {
                        var items = new List<string>();

                        items.Add("don't use any transfer model");
                        var stds = new List<TModel>();
                        if ((slistt.ElementAt(0) as string[])[3].Length > 0)
                        {
                            for (var i = 0; i < tmodels.Count; i++)
                            {
                                if (tmodels.ElementAt(i).Mn == (slistt.ElementAt(0) as string[])[3] && tmodels.ElementAt(i).UID != null)
                                {
                                    items.Add(tmodels.ElementAt(i).Name + ": " + tmodels.ElementAt(i).Sn + " => " + tmodels.ElementAt(i).Mn);
                                    stds.Add(tmodels.ElementAt(i));
                                }
                            }
                        }

                        var ques = new Question();
                        ques.Title = "Enter details for product configuration";
                        ques.myName.Text = "";
                        ques.myID.Text = "";
                        ques.stdmodels.ItemsSource = items;
                        ques.stdmodels.SelectedIndex = 0;
                        ques.OnExport();
                        if (ques.ShowDialog() == true)
                        {
                            var tex = ques.stdmodels.SelectedIndex - 1;
                            var tname = "";
                            

                            var config = "";
                            config += "Name = " + ques.myName.Text + "\n";
                            config += "ProductCode = " + ques.myID.Text + "\n";
                            config += "Created = " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\n";
                            config += "Filename = " + saveFileDialog.FileName.Substring(saveFileDialog.FileName.LastIndexOf("\\") + 1) + "\n";
                            config += "Pathname = " + saveFileDialog.FileName.Substring(0, saveFileDialog.FileName.LastIndexOf("\\") + 1) + "\n";
                            if (tex > -1)
                            {
                                tname = saveFileDialog.FileName.ToLower().Replace(".plsmodels-enc", ".tmodel")
                                    .Replace(".plsmodels", ".tmodel");
                                SerializeObject(tname, stds.ElementAt(tex));
                                config += "STDname = " + tname.Substring(saveFileDialog.FileName.LastIndexOf("\\") + 1) + "\n";
                            }
                            else
                                config += "STDname =   \n";

                            config += "CC = " + ques.cc.ToString() + "\n";
                            config += "IntSc = " + ques.IntScan.IsChecked + "\n";
                            config += "RMS = " + ques.RMS.IsChecked + "\n";
                            config += "Limits = " + ques.myLimit.Value + "\n";
                            config += "ForceLC = " + (ques.ForceCup.SelectedIndex + 1) + "\n";
                            config += "RS = " + ques.myRS.Value + "\n";
                            config += "SS = " + ques.mySS.Value + "\n";

                            config += "PSO = " + ques.PSO + "\n";
                            config += "PSOText = " + ques.myText.Text + "\n";
                            config += "PSOFolder = " + ques.myFolder.Text + "\n";

                            config += "PSSN = " + ques.PSSN + "\n";
                            config += "PSSNText = " + ques.mySNText.Text + "\n";
                            config += "PSSNInc = " + (int)ques.myPSSNInc.Value.Value + "\n";



                            for (var i = 0; i < savemodels.Count; i++)
                            {
                                var sas = "Constituent = " + savemodels.ElementAt(i).Name;
                                sas += ";" + 0.ToString();
                                sas += ";" + 1.ToString();
                                sas += ";" + savemodels.ElementAt(i).Name;
                                sas += ";" + savemodels.ElementAt(i).Unit;
                                sas += ";" + "True";
                                sas += ";" + 3.ToString();
                                sas += ";" + (1 + i).ToString();
                                sas += ";" + savemodels.ElementAt(i).Min.ToString();
                                sas += ";" + 0.ToString();
                                sas += ";" + 0.ToString();
                                sas += ";" + savemodels.ElementAt(i).Max.ToString()+"\n";
                                config += sas;
                            }
                            var temp = "%UserProfile%\\Alligator\\Export\\";
                            var path = Environment.ExpandEnvironmentVariables(temp);



                            if (!Directory.Exists(path))
                                Directory.CreateDirectory(path);

                            temp = "%UserProfile%\\Alligator\\temp\\";
                            temp = Environment.ExpandEnvironmentVariables(temp);
                            if (Directory.Exists(temp))
                                Directory.Delete(temp, true);
                            if (!Directory.Exists(temp))
                                Directory.CreateDirectory(temp);
                            var con = new StreamWriter(temp + "Model " + ques.myName.Text + ".config");
                            con.WriteLine(config);
                            con.Close();
                            if (saveFileDialog.FileName.Length > 3 && File.Exists(saveFileDialog.FileName))
                                File.Copy(saveFileDialog.FileName, temp + saveFileDialog.FileName.Substring(saveFileDialog.FileName.LastIndexOf("\\") + 1));
                            else if (saveFileDialog.FileName.Length > 3)
                            {
                                OnWarning("Model File " + saveFileDialog.FileName + "  missing");
                                return;
                            }
                            if (tname.Length > 3 && File.Exists(tname))
                                File.Copy(tname, temp + tname.Substring(saveFileDialog.FileName.LastIndexOf("\\") + 1));
                            else if(tname.Length > 3)
                            {
                                OnWarning("Model File " + tname + "  missing");
                                return;
                            }
                            var da = DateTime.Now;
                            ZipFile.CreateFromDirectory(temp, path + "Model " + ques.myName.Text + "-" + string.Format("{0:yyyyMMdd-HHmmss}", da) + ".export");
                            var fi = Directory.GetFiles(temp);
                            for (var i = 0; i < fi.Length; i++)
                                File.Delete(fi[i]);
                            Directory.Delete(temp, true);
                            OnInformation("Configuration File  'Model " + ques.myName.Text + "-" + string.Format("{0:yyyyMMdd-HHmmss}", da) + ".export'  Created Successfully!");


                        }

                    }
                }
            }
            else
            {
                OnInformation("Saving PLS models to file aborted.");

            }
        }

        private void OnModelsDelete(object sender, EventArgs e)
        {
            OnModelsDelete();
        }


        private void OnModelsDelete()
        {
            if (TabControl_PLSs.Visibility == Visibility.Visible && myModelData != null && myModelData.Visibility == Visibility.Visible && myModelData.SelectedItems != null)
            {
                // do not edit while iterating
                var modelsToRemove = new ObservableCollection<PLSModel>();

                foreach (PLSModel ml in myModelData.SelectedItems)
                {
                    modelsToRemove.Add(ml);
                }

                for (var i = 0; i < modelsToRemove.Count; i++)
                {
                    PLSModel ml = modelsToRemove.ElementAt(i);
                    plsmodels.Remove(ml);
                    var m = new Message(ml.Name, ml.UID, "", "removed model " + ml.Name, key[0] + "." + key[1],
                        Environment.UserName);
                    history.Add(m);
                }

                for (var i = 0; i < plsmodels.Count; i++)
                {
                    plsmodels.ElementAt(i).Position = i + 1;
                }
            }
            else if (TabControl_ModelSets.Visibility == Visibility.Visible && myModelSetData != null &&
                     myModelSetData.Visibility == Visibility.Visible && myModelSetData.SelectedItems != null)
            {
                for (var i = 0; i < myModelSetData.SelectedItems.Count; i++)
                {
                    if (myModelSetData.SelectedItems[i] is PLSModel)
                        aktivemodelset.models.Remove((PLSModel)myModelSetData.SelectedItems[i]);
                    if (myModelSetData.SelectedItems[i] is LOCALModel)
                        aktivemodelset.localmodels.Remove((LOCALModel)myModelSetData.SelectedItems[i]);
                    if (myModelSetData.SelectedItems[i] is MLRModel)
                        aktivemodelset.mlrmodels.Remove((MLRModel)myModelSetData.SelectedItems[i]);
                    if (myModelSetData.SelectedItems[i] is SVMModel)
                        aktivemodelset.svmmodels.Remove((SVMModel)myModelSetData.SelectedItems[i]);
                    if (myModelSetData.SelectedItems[i] is ANNModel)
                        aktivemodelset.annmodels.Remove((ANNModel)myModelSetData.SelectedItems[i]);
                    if (myModelSetData.SelectedItems[i] is CalcModel)
                        aktivemodelset.calcmodels.Remove((CalcModel)myModelSetData.SelectedItems[i]);
                    if (myModelSetData.SelectedItems[i] is PCAModel)
                        aktivemodelset.pcamodels.Remove((PCAModel)myModelSetData.SelectedItems[i]);
                }


                for (var i = myModelSetData.Items.Count; i > 0; i--) myModelSetData.Items.RemoveAt(i - 1);

                foreach (var ml in aktivemodelset.models) myModelSetData.Items.Add(ml);
                if (aktivemodelset.mlrmodels != null)
                    foreach (var ml in aktivemodelset.mlrmodels) myModelSetData.Items.Add(ml);

                if (aktivemodelset.localmodels != null)
                    foreach (var ml in aktivemodelset.localmodels) myModelSetData.Items.Add(ml);

                if (aktivemodelset.svmmodels != null)
                    foreach (var ml in aktivemodelset.svmmodels) myModelSetData.Items.Add(ml);

                if (aktivemodelset.annmodels != null)
                    foreach (var ml in aktivemodelset.annmodels) myModelSetData.Items.Add(ml);

                if (aktivemodelset.calcmodels != null)
                    foreach (var ml in aktivemodelset.calcmodels) myModelSetData.Items.Add(ml);
                if (aktivemodelset.pcamodels != null)
                    foreach (var ml in aktivemodelset.pcamodels) myModelSetData.Items.Add(ml);
            }
            else if (myNewPLSModelGrid.Visibility == Visibility.Visible && myNewPLSModelData != null &&
                     myNewPLSModelData.Visibility == Visibility.Visible && myNewPLSModelData.SelectedItems != null)
            {
                // do not edit while iterating
                var modelsToRemove = new ObservableCollection<PLSModel>();

                foreach (PLSModel ml in myNewPLSModelData.SelectedItems)
                {
                    modelsToRemove.Add(ml);
                }

                for (var i = 0; i < modelsToRemove.Count; i++)
                {
                    var ml = modelsToRemove.ElementAt(i);
                    newPLSModels.Remove(ml);
                }

                for (var i = 0; i < newPLSModels.Count; i++)
                {
                    newPLSModels.ElementAt(i).Position = i + 1;
                }
            }
            else if (TabControl_MLRs.Visibility == Visibility.Visible && myMLRModelList != null &&
                     myMLRModelList.Visibility == Visibility.Visible && myMLRModelList.SelectedItems != null)
            {
                // do not edit while iterating
                var modelsToRemove = new ObservableCollection<MLRModel>();

                foreach (MLRModel ml in myMLRModelList.SelectedItems)
                {
                    modelsToRemove.Add(ml);
                }

                for (var i = 0; i < modelsToRemove.Count; i++)
                {
                    var ml = modelsToRemove.ElementAt(i);
                    mlrmodels.Remove(ml);
                }

                for (var i = 0; i < mlrmodels.Count; i++)
                {
                    mlrmodels.ElementAt(i).Position = i + 1;
                }
            }

            else if (TabControl_LOCALs.Visibility == Visibility.Visible && myLOCALModelList != null &&
                     myLOCALModelList.Visibility == Visibility.Visible && myLOCALModelList.SelectedItems != null)
            {
                // do not edit while iterating
                var modelsToRemove = new ObservableCollection<LOCALModel>();

                foreach (LOCALModel ml in myLOCALModelList.SelectedItems)
                {
                    modelsToRemove.Add(ml);
                }

                for (var i = 0; i < modelsToRemove.Count; i++)
                {
                    var ml = modelsToRemove.ElementAt(i);
                    localmodels.Remove(ml);
                }

                for (var i = 0; i < localmodels.Count; i++)
                {
                    localmodels.ElementAt(i).Position = i + 1;
                }
            }

            else if (TabControl_SVMs.Visibility == Visibility.Visible && mySVMModelList != null &&
                     mySVMModelList.Visibility == Visibility.Visible && mySVMModelList.SelectedItems != null)
            {
                // do not edit while iterating
                var modelsToRemove = new ObservableCollection<SVMModel>();

                foreach (SVMModel ml in mySVMModelList.SelectedItems)
                {
                    modelsToRemove.Add(ml);
                }

                for (var i = 0; i < modelsToRemove.Count; i++)
                {
                    var ml = modelsToRemove.ElementAt(i);
                    svmmodels.Remove(ml);
                }

                for (var i = 0; i < svmmodels.Count; i++)
                {
                    svmmodels.ElementAt(i).Position = i + 1;
                }
            }

            else if (TabControl_ANNs.Visibility == Visibility.Visible && myANNModelList != null &&
                     myANNModelList.Visibility == Visibility.Visible && myANNModelList.SelectedItems != null)
            {
                // do not edit while iterating
                var modelsToRemove = new ObservableCollection<ANNModel>();

                foreach (ANNModel ml in myANNModelList.SelectedItems)
                {
                    modelsToRemove.Add(ml);
                }

                for (var i = 0; i < modelsToRemove.Count; i++)
                {
                    var ml = modelsToRemove.ElementAt(i);
                    annmodels.Remove(ml);
                }

                for (var i = 0; i < annmodels.Count; i++)
                {
                    annmodels.ElementAt(i).Position = i + 1;
                }
            }

        }
    }
}

/*
 * Exports the loaded project to a new file, or rewrites its ownership in place, after checking
 * that this machine may do so. OnProjectExport first saves pending models. In mode 0 it asks for a
 * target file name. It then decrypts the project owner and compares its machine and serial fields
 * with key, also accepting a ';'-separated list of owners. An Export_Questions dialog collects the
 * new owner, name and expiry date. A deep copy of the project then gets a re-encrypted owner, and
 * each model in plsmodels, mlrmodels, localmodels, svmmodels, annmodels and pcamodels gets a
 * rewritten key and Owner where this machine is allowed to change them. Mode 0 serializes the copy
 * on a background worker, while mode 1 swaps it in for the loaded project, saves it and reloads
 * the views.
 */
using Accord;
using Accord.IO;
using Accord.MachineLearning;
using Accord.Math;
using Accord.Math.Optimization;
using Accord.Neuro;
using Accord.Neuro.ActivationFunctions;
using Accord.Neuro.Learning;
using Accord.Neuro.Networks;
using Accord.Statistics;
using Accord.Statistics.Analysis;
using Accord.Statistics.Filters;
using Accord.Statistics.Kernels;
using Accord.Statistics.Models.Regression;
using Accord.Statistics.Models.Regression.Fitting;
using Accord.Statistics.Models.Regression.Linear;
using ClosedXML.Excel;
using HelixToolkit.Wpf;
using MahApps.Metro;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

#pragma warning disable CS0105

using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using OxyPlot.Wpf;
using Renci.SshNet.Sftp;

#pragma warning restore CS0105

using RDotNet;
using MigraDocCore.Rendering;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Shapes;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using IronPython.Runtime;
using Renci.SshNet;
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.IO.Compression;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Numerics;
using System.Security.Cryptography;
using System.Speech.Recognition;
using System.Speech.Synthesis;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow  : MahApps.Metro.Controls.MetroWindow, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// flag selects the mode: 0 writes a modified copy to a new file chosen by the user, and 1
        /// applies the ownership change to the loaded project itself. Any other value still runs
        /// the checks and the dialog, but neither saves nor replaces the project at the end.
        /// </summary>
        private void OnProjectExport (int flag) // 0: save as or export, 1: Export Owner
        {
            // Nothing happens unless SaveNewModels reports success, so unsaved models are stored
            // before the project is copied and re-licensed.
            if (SaveNewModels() == true)
            {
                // Stays empty in mode 1, because only mode 0 asks for a file. The final
                // information message then shows an empty name.
                string newFileName = "";
                if (flag == 0)
                {
                    Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                    // Two filter entries: the first lists three extensions and the second lists
                    // two. CheckFileExists is turned off below so a file that does not exist yet
                    // can be named.
                    saveFileDialog.Filter = "Alligator Project|*.Alligator;*.project;*.project.gz|Alligator Project (compressed)|*.Alligator;*.project.gz";
                    saveFileDialog.InitialDirectory = pathname;
                    saveFileDialog.CheckFileExists = false;
                    // Proposes only the file name part of the loaded project's path: the text
                    // after the last backslash. For a path ending in "\data\run.project" the
                    // proposal is "run.project". Without a backslash, LastIndexOf returns -1, so
                    // +1 gives 0 and the whole string is used.
                    saveFileDialog.FileName = projectFileName.Substring(projectFileName.LastIndexOf("\\") + 1);
                    // ShowDialog returns a nullable bool, and cancelling ends the method without
                    // any change.
                    if ((bool)saveFileDialog.ShowDialog())
                    {
                        // The new path must not equal the loaded project's path. This is an
                        // ordinary case-sensitive string comparison, so a path that differs only
                        // in letter case counts as a different file.
                        if (saveFileDialog.FileName != projectFileName)
                        {
                            newFileName = saveFileDialog.FileName;
                        }
                        else
                        {
                            OnWarning("The new project's filename has do be different from the loaded project's filename: '" + projectFileName + "'");
                            return;
                        }
                    }
                    else
                        return;
                }
                Export_Questions export_Questions = new Export_Questions();
                string[] sMachine = null;
                // Prüfe den Besitzer des Projekts und die Lizenz
                try
                {
                    // If decryption throws, the exception is swallowed and sMachine stays null.
                    sMachine = Encryption.SimpleDecrypt(project.Owner, auth, auth, 0).Split('.');
                }
                catch 
                { }
                // A project whose machine and serial fields are both empty counts as free and
                // cannot be exported, unless program_date is enabled, which skips this check and
                // the owner checks below.
                if (sMachine[0] == "" && sMachine[1] == "" && !(bool)program_date.IsEnabled)
                {
                    DialogManager.ShowMessageAsync(this, "Information",
                        "A free project cannot be exported. Copy it to a new project instead.",
                        MessageDialogStyle.Affirmative, null);
                    return;
                }
                // The single-owner test compares both fields with key. If they differ, the owner
                // fields may instead hold ';'-separated lists, which are handled next.
                if ((key[0] != sMachine[0] || key[1] != sMachine[1]) && !(bool)program_date.IsEnabled)
                {
                    if (sMachine[0].Contains(";"))
                    {
                        // project is owned by multiple PCs
                        bool ret = false;
                        // Machines and Serials are paired by position, so Serials must have at
                        // least as many entries as Machines.
                        string[] Machines = sMachine[0].Split(';');
                        string[] Serials = sMachine[1].Split(';');
                        for (int i = 0; i < Machines.Length; i++)
                        {
                            // Compares "machine.serial" pairs. Example: owner fields "A;B" and
                            // "1;2" with key[0] = "B" and key[1] = "2" give the candidates "A.1"
                            // and "B.2", and index 1 matches, so ret becomes true. The loop keeps
                            // running after a match, and any match is enough.
                            if ((key[0] + "." + key[1]) == ((Machines[i] + "." + Serials[i])))
                            {
                                ret = true;
                            }
                        }
                        if (ret == false)
                        {
                            if (flag == 0)
                                DialogManager.ShowMessageAsync(this, "Information",
                                    "Only the owner of the project can export it. Copy it to a new project instead or continue to work with it at it is.\r\n\r\nAborting operation.",
                                    MessageDialogStyle.Affirmative, null);
                            else if (flag == 1)
                                DialogManager.ShowMessageAsync(this, "Information",
                                   "Only the owner of the project can change the ownership.\r\n\r\nAborting operation.",
                                   MessageDialogStyle.Affirmative, null);
                            // No owner in the list matches this machine: the message depends on
                            // the mode, and the method ends before the dialog opens.
                            return;
                        }
                        export_Questions.sMachine = project.Owner;
                    }
                    else
                    {
                        if (flag == 0)
                            DialogManager.ShowMessageAsync(this, "Information",
                                "Only the owner of the project can export it. Copy it to a new project instead or continue to work with it at it is.\r\n\r\nAborting operation.",
                                MessageDialogStyle.Affirmative, null);
                        else if (flag == 1)
                            DialogManager.ShowMessageAsync(this, "Information",
                               "Only the owner of the project can change the ownership.\r\n\r\nAborting operation.",
                               MessageDialogStyle.Affirmative, null);
                        // Single owner that differs from this machine: abort with the
                        // mode-specific message.
                        return;
                    }
                }
                // The dialog receives the current owner as "machine.serial". For a project with
                // several owners this becomes, for example, "A;B.1;2".
                export_Questions.sMachine = sMachine[0] + "." + sMachine[1];
                // Works on a deep copy, so the group entries inserted below never appear in the
                // window's own clients list.
                export_Questions.clients = Serializer.DeepClone(clients);
                for (int i = 0; i < usergroups.Count; i++)
                {
                    // Each group is inserted at index 0, so the groups end up in reverse order
                    // ahead of the clients. Groups G1 then G2 give a list starting with "group:
                    // G2", then "group: G1".
                    export_Questions.clients.Insert(0, new Client("group: " + usergroups[i].Name, usergroups[i].Clients, ""));
                }
                export_Questions.Name.Text = project.Name;
                // The default expiry date is 20 years from now. It only ever shortens a model's
                // stored expiry, as shown in the model loops.
                export_Questions.dt = DateTime.Now.AddYears(20);
                export_Questions.Encrypt.IsEnabled = false;
                // display and display2 run after the owner, client list, name and date have been
                // set, and before the Importfile, Encrypt and Size controls are hidden.
                export_Questions.display();
                export_Questions.display2();
                export_Questions.Importfile.IsEnabled = false;
                export_Questions.Importfile.IsChecked = false;
                export_Questions.Importfile.Visibility = Visibility.Hidden;
                export_Questions.Encrypt.Visibility = Visibility.Hidden;
                export_Questions.Size.Visibility = Visibility.Hidden;
                // Everything that follows depends on the dialog being confirmed. Cancelling
                // reports "Export aborted." regardless of the mode.
                if ((bool)export_Questions.ShowDialog())
                {
                    string[] machine = null;
                    // The dialog's owner string is read after dropping its first character. If the
                    // remainder contains ';', several owners were selected as "machine.serial"
                    // entries separated by ';'.
                    if (export_Questions.sMachine.Substring(1).Contains(";"))
                    {
                        machine = new string[2];
                        // multiple pc owner selected
                        string[] mach = export_Questions.sMachine.Substring(1).Split(';');
                        for (int i = 0; i < mach.Length; i++)
                        {
                            if (mach[i] != "")
                            {
                                string[] strUsb = mach[i].Split('.');
                                machine[0] += ";" + strUsb[0];
                                machine[1] += ";" + strUsb[1];
                            }
                        }
                        // Substring(1) assumes at least one non-empty entry was added. Otherwise
                        // machine[0] is still null here.
                        machine[0] = machine[0].Substring(1);
                        machine[1] = machine[1].Substring(1);
                    }
                    else
                        machine = export_Questions.sMachine.Substring(1).Split('.');
                    if (machine.Length < 2 && (export_Questions.Machine.Items[export_Questions.Machine.SelectedIndex] as SelectableObject<string>).ObjectData.Contains("free"))
                    {
                        machine = new string[2];
                        machine[0] = "";
                        machine[1] = "";
                    }
                    // The new owner differs from the current one in machine or serial, so the user
                    // must confirm. Answering No ends the method with a mode-specific message and
                    // no change.
                    if (sMachine[0] != machine[0] || sMachine[1] != machine[1])
                    {
                        MessageBoxResult result = System.Windows.MessageBox.Show("Do you want to change the ownership of the present project from '" +
                            project.Owner1 + "' to '" + export_Questions.MachineName.Substring(2) + "'?",
                            "",
                            MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
                        if (result == MessageBoxResult.No)
                        {
                            if (flag == 0)
                                OnInformation("Export aborted.");
                            else if (flag == 1)
                                OnInformation("Operation aborted.");
                            return;
                        }
                    }
                    // All changes go to a deep copy. The loaded project stays untouched unless
                    // mode 1 swaps the copy in at the end.
                    Project projectn = Serializer.DeepClone(project);
                    projectn.Name = export_Questions.Name.Text;
                    // The old owner array is reused, so field 2 keeps its decrypted value. Only
                    // the owner fields are replaced, and fields 3 and 4 are emptied before the
                    // owner is re-encrypted with crypt.
                    sMachine[0] = machine[0];
                    sMachine[1] = machine[1];
                    sMachine[3] = "";
                    sMachine[4] = "";
                    projectn.Owner = Encryption.SimpleEncrypt(string.Join(".", sMachine), crypt, crypt, null);
                    // Project models
                    for (int i = 0; i < projectn.plsmodels.Count; i++)
                    {
                        string[] smachine = null;
                        try
                        {
                            // A key that cannot be decrypted is replaced by a fresh five-field
                            // array. It holds this machine's key fields and an expiry five minutes
                            // from now, and its last two fields are filled below.
                            smachine = Encryption.SimpleDecrypt(projectn.plsmodels.ElementAt(i).key, auth, auth, 0).Split('.');
                        }
                        catch
                        {
                            smachine = new string[5];
                            smachine[0] = key[0];
                            smachine[1] = key[1];
                            smachine[2] = string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now.AddMinutes(5));
                        }
                        string format = "yyyyMMdd-HHmmss";
                        CultureInfo provider = CultureInfo.InvariantCulture;
                        // ParseExact with the invariant culture requires field 2 to match
                        // "yyyyMMdd-HHmmss" exactly. Any other content throws here.
                        DateTime ex_dt = DateTime.ParseExact(smachine[2], format, provider);
                        // The expiry is only ever shortened. If the dialog date is earlier than
                        // the stored expiry it replaces it. If the stored expiry is earlier, it is
                        // kept, so an export never extends a model's license.
                        if (export_Questions.dt < ex_dt)
                        {
                            smachine[2] = string.Format("{0:yyyyMMdd-HHmmss}", export_Questions.dt);
                        }
                        // Empty machine or serial fields are left empty, so a model with empty
                        // fields keeps them empty. Only non-empty fields are moved to the new
                        // owner from the dialog.
                        if (smachine[0] != "")
                            smachine[0] = machine[0];
                        if (smachine[1] != "")
                            smachine[1] = machine[1];
                        smachine[3] = projectn.plsmodels.ElementAt(i).Ns.ToString() ?? "";
                        // The "#0" format writes Mean rounded to a whole number with no decimals.
                        // For example, 12.6 is stored as "13".
                        smachine[4] = projectn.plsmodels.ElementAt(i).Mean.ToString("#0") ?? "";
                        // Stays five nulls if the Owner field cannot be decrypted. In that case
                        // neither branch below applies, unless program_date is enabled, and the
                        // model is left unchanged without a message.
                        string[] omachine = new string[5];
                        try
                        {
                            omachine = Encryption.SimpleDecrypt(projectn.plsmodels.ElementAt(i).Owner, auth, auth, 0).Split('.');
                        }
                        catch
                        { }
                        // The model may be changed if its owner fields equal key, or if
                        // program_date is enabled. ModelLicense and ModelOwner then decide whether
                        // key, Owner or both receive the same re-encrypted string.
                        if ((key[0] == omachine[0] && key[1] == omachine[1]) || (bool)program_date.IsEnabled)
                        {
                            if (export_Questions.ModelLicense.IsChecked == true)
                                projectn.plsmodels.ElementAt(i).key = Encryption.SimpleEncrypt(string.Join(".", smachine), crypt, crypt, null);
                            if (export_Questions.ModelOwner.IsChecked == true)
                                projectn.plsmodels.ElementAt(i).Owner = Encryption.SimpleEncrypt(string.Join(".", smachine), crypt, crypt, null);
                        }
                        else if (omachine[0] != null)
                        {
                            if (omachine[0].Contains(";"))
                            {
                                // project is owned by multiple PCs
                                bool ret = false;
                                string[] Machines = omachine[0].Split(';');
                                string[] Serials = omachine[1].Split(';');
                                for (int i1 = 0; i1 < Machines.Length; i1++)
                                {
                                    if ((key[0] + "." + key[1]) == ((Machines[i1] + "." + Serials[i1])))
                                    {
                                        ret = true;
                                    }
                                }
                                if (ret == true)
                                {
                                    if (export_Questions.ModelLicense.IsChecked == true)
                                        projectn.plsmodels.ElementAt(i).key = Encryption.SimpleEncrypt(string.Join(".", smachine), crypt, crypt, null);
                                    if (export_Questions.ModelOwner.IsChecked == true)
                                        projectn.plsmodels.ElementAt(i).Owner = Encryption.SimpleEncrypt(string.Join(".", smachine), crypt, crypt, null);
                                }
                                else
                                    System.Windows.MessageBox.Show("The license for the model '" + projectn.plsmodels.ElementAt(i).Name + "' cannot be changed on this PC.");
                            }
                            else
                                System.Windows.MessageBox.Show("The license for the model '" + projectn.plsmodels.ElementAt(i).Name + "' cannot be changed on this PC.");
                        }
                    }
                    // MLR models
                    for (int i = 0; i < projectn.mlrmodels.Count; i++)
                    {
                        string[] smachine = null;
                        try
                        {
                            // Undecryptable keys get a fresh array with this machine's key fields
                            // and an expiry five minutes from now.
                            smachine = Encryption.SimpleDecrypt(projectn.mlrmodels.ElementAt(i).key, auth, auth, 0).Split('.');
                        }
                        catch
                        {
                            smachine = new string[5];
                            smachine[0] = key[0];
                            smachine[1] = key[1];
                            smachine[2] = string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now.AddMinutes(5));
                        }
                        string format = "yyyyMMdd-HHmmss";
                        CultureInfo provider = CultureInfo.InvariantCulture;
                        DateTime ex_dt = DateTime.ParseExact(smachine[2], format, provider);
                        // Again, only a stored expiry later than the dialog date is pulled back to
                        // that date.
                        if (export_Questions.dt < ex_dt)
                        {
                            smachine[2] = string.Format("{0:yyyyMMdd-HHmmss}", export_Questions.dt);
                        }
                        // Empty machine or serial fields stay empty. Non-empty ones take the
                        // selected owner, which may be a ';' list.
                        if (smachine[0] != "")
                            smachine[0] = machine[0];
                        if (smachine[1] != "")
                            smachine[1] = machine[1];
                        smachine[3] = projectn.mlrmodels.ElementAt(i).Ns.ToString() ?? "";
                        smachine[4] = projectn.mlrmodels.ElementAt(i).Mean.ToString("#0") ?? "";
                        string[] omachine = new string[5];
                        try
                        {
                            omachine = Encryption.SimpleDecrypt(projectn.mlrmodels.ElementAt(i).Owner, auth, auth, 0).Split('.');
                        }
                        catch
                        { }
                        // Rewritten when the owner matches key or program_date is enabled. An
                        // Owner that failed to decrypt leaves omachine[0] null, so the model is
                        // skipped silently.
                        if ((key[0] == omachine[0] && key[1] == omachine[1]) || (bool)program_date.IsEnabled)
                        {
                            if (export_Questions.ModelLicense.IsChecked == true)
                                projectn.mlrmodels.ElementAt(i).key = Encryption.SimpleEncrypt(string.Join(".", smachine), crypt, crypt, null);
                            if (export_Questions.ModelOwner.IsChecked == true)
                                projectn.mlrmodels.ElementAt(i).Owner = Encryption.SimpleEncrypt(string.Join(".", smachine), crypt, crypt, null);
                        }
                        else if (omachine[0] != null)
                        {
                            // An owner list separated by ';' is accepted if any position pairs a
                            // machine and a serial that together equal key.
                            if (omachine[0].Contains(";"))
                            {
                                // project is owned by multiple PCs
                                bool ret = false;
                                string[] Machines = omachine[0].Split(';');
                                string[] Serials = omachine[1].Split(';');
                                for (int i1 = 0; i1 < Machines.Length; i1++)
                                {
                                    if ((key[0] + "." + key[1]) == ((Machines[i1] + "." + Serials[i1])))
                                    {
                                        ret = true;
                                    }
                                }
                                if (ret == true)
                                {
                                    if (export_Questions.ModelLicense.IsChecked == true)
                                        projectn.mlrmodels.ElementAt(i).key = Encryption.SimpleEncrypt(string.Join(".", smachine), crypt, crypt, null);
                                    if (export_Questions.ModelOwner.IsChecked == true)
                                        projectn.mlrmodels.ElementAt(i).Owner = Encryption.SimpleEncrypt(string.Join(".", smachine), crypt, crypt, null);
                                }
                                else
                                    System.Windows.MessageBox.Show("The license for the model '" + projectn.mlrmodels.ElementAt(i).Name + "' cannot be changed on this PC.");
                            }
                            else
                                System.Windows.MessageBox.Show("The license for the model '" + projectn.mlrmodels.ElementAt(i).Name + "' cannot be changed on this PC.");
                        }
                    }
                    // local models
                    for (int i = 0; i < projectn.localmodels.Count; i++)
                    {
                        string[] smachine = null;
                        try
                        {
                            // The fallback on a decryption failure is the same as in the other
                            // loops: this machine's key fields and an expiry five minutes ahead.
                            smachine = Encryption.SimpleDecrypt(projectn.localmodels.ElementAt(i).key, auth, auth, 0).Split('.');
                        }
                        catch
                        {
                            smachine = new string[5];
                            smachine[0] = key[0];
                            smachine[1] = key[1];
                            smachine[2] = string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now.AddMinutes(5));
                        }
                        string format = "yyyyMMdd-HHmmss";
                        CultureInfo provider = CultureInfo.InvariantCulture;
                        DateTime ex_dt = DateTime.ParseExact(smachine[2], format, provider);
                        // The dialog date only caps the expiry and never lengthens it.
                        if (export_Questions.dt < ex_dt)
                        {
                            smachine[2] = string.Format("{0:yyyyMMdd-HHmmss}", export_Questions.dt);
                        }
                        if (smachine[0] != "")
                            smachine[0] = machine[0];
                        if (smachine[1] != "")
                            smachine[1] = machine[1];
                        smachine[3] = projectn.localmodels.ElementAt(i).Ns.ToString() ?? "";
                        smachine[4] = projectn.localmodels.ElementAt(i).Mean.ToString("#0") ?? "";
                        string[] omachine = new string[5];
                        try
                        {
                            omachine = Encryption.SimpleDecrypt(projectn.localmodels.ElementAt(i).Owner, auth, auth, 0).Split('.');
                        }
                        catch
                        { }
                        // A match with the owner, or an enabled program_date, permits the rewrite.
                        // The two checkboxes choose which fields receive the new string.
                        if ((key[0] == omachine[0] && key[1] == omachine[1]) || (bool)program_date.IsEnabled)
                        {
                            if (export_Questions.ModelLicense.IsChecked == true)
                                projectn.localmodels.ElementAt(i).key = Encryption.SimpleEncrypt(string.Join(".", smachine), crypt, crypt, null);
                            if (export_Questions.ModelOwner.IsChecked == true)
                                projectn.localmodels.ElementAt(i).Owner = Encryption.SimpleEncrypt(string.Join(".", smachine), crypt, crypt, null);
                        }
                        else if (omachine[0] != null)
                        {
                            // For a list of owners, any matching pair permits the change.
                            // Otherwise a message names the model, and its fields keep their old
                            // values.
                            if (omachine[0].Contains(";"))
                            {
                                // project is owned by multiple PCs
                                bool ret = false;
                                string[] Machines = omachine[0].Split(';');
                                string[] Serials = omachine[1].Split(';');
                                for (int i1 = 0; i1 < Machines.Length; i1++)
                                {
                                    if ((key[0] + "." + key[1]) == ((Machines[i1] + "." + Serials[i1])))
                                    {
                                        ret = true;
                                    }
                                }
                                if (ret == true)
                                {
                                    if (export_Questions.ModelLicense.IsChecked == true)
                                        projectn.localmodels.ElementAt(i).key = Encryption.SimpleEncrypt(string.Join(".", smachine), crypt, crypt, null);
                                    if (export_Questions.ModelOwner.IsChecked == true)
                                        projectn.localmodels.ElementAt(i).Owner = Encryption.SimpleEncrypt(string.Join(".", smachine), crypt, crypt, null);
                                }
                                else
                                    System.Windows.MessageBox.Show("The license for the model '" + projectn.localmodels.ElementAt(i).Name + "' cannot be changed on this PC.");
                            }
                            else
                                System.Windows.MessageBox.Show("The license for the model '" + projectn.localmodels.ElementAt(i).Name + "' cannot be changed on this PC.");
                        }
                    }
                    // SVM models
                    for (int i = 0; i < projectn.svmmodels.Count; i++)
                    {
                        string[] smachine = null;
                        try
                        {
                            smachine = Encryption.SimpleDecrypt(projectn.svmmodels.ElementAt(i).key, auth, auth, 0).Split('.');
                        }
                        catch
                        {
                            smachine = new string[5];
                            smachine[0] = key[0];
                            smachine[1] = key[1];
                            smachine[2] = string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now.AddMinutes(5));
                        }
                        string format = "yyyyMMdd-HHmmss";
                        CultureInfo provider = CultureInfo.InvariantCulture;
                        DateTime ex_dt = DateTime.ParseExact(smachine[2], format, provider);
                        // A stored expiry later than the dialog date is replaced by that date.
                        if (export_Questions.dt < ex_dt)
                        {
                            smachine[2] = string.Format("{0:yyyyMMdd-HHmmss}", export_Questions.dt);
                        }
                        // Free fields stay empty, and owned fields move to the chosen owner.
                        if (smachine[0] != "")
                            smachine[0] = machine[0];
                        if (smachine[1] != "")
                            smachine[1] = machine[1];
                        smachine[3] = projectn.svmmodels.ElementAt(i).Ns.ToString() ?? "";
                        smachine[4] = projectn.svmmodels.ElementAt(i).Mean.ToString("#0") ?? "";
                        string[] omachine = new string[5];
                        try
                        {
                            omachine = Encryption.SimpleDecrypt(projectn.svmmodels.ElementAt(i).Owner, auth, auth, 0).Split('.');
                        }
                        catch
                        { }
                        // The rewrite is permitted for the owner machine or when program_date is
                        // enabled. A model that is refused keeps its original key and Owner in the
                        // copy.
                        if ((key[0] == omachine[0] && key[1] == omachine[1]) || (bool)program_date.IsEnabled)
                        {
                            if (export_Questions.ModelLicense.IsChecked == true)
                                projectn.svmmodels.ElementAt(i).key = Encryption.SimpleEncrypt(string.Join(".", smachine), crypt, crypt, null);
                            if (export_Questions.ModelOwner.IsChecked == true)
                                projectn.svmmodels.ElementAt(i).Owner = Encryption.SimpleEncrypt(string.Join(".", smachine), crypt, crypt, null);
                        }
                        else if (omachine[0] != null)
                        {
                            if (omachine[0].Contains(";"))
                            {
                                // project is owned by multiple PCs
                                bool ret = false;
                                string[] Machines = omachine[0].Split(';');
                                string[] Serials = omachine[1].Split(';');
                                for (int i1 = 0; i1 < Machines.Length; i1++)
                                {
                                    if ((key[0] + "." + key[1]) == ((Machines[i1] + "." + Serials[i1])))
                                    {
                                        ret = true;
                                    }
                                }
                                if (ret == true)
                                {
                                    if (export_Questions.ModelLicense.IsChecked == true)
                                        projectn.svmmodels.ElementAt(i).key = Encryption.SimpleEncrypt(string.Join(".", smachine), crypt, crypt, null);
                                    if (export_Questions.ModelOwner.IsChecked == true)
                                        projectn.svmmodels.ElementAt(i).Owner = Encryption.SimpleEncrypt(string.Join(".", smachine), crypt, crypt, null);
                                }
                                else
                                    System.Windows.MessageBox.Show("The license for the model '" + projectn.svmmodels.ElementAt(i).Name + "' cannot be changed on this PC.");
                            }
                            else
                                System.Windows.MessageBox.Show("The license for the model '" + projectn.svmmodels.ElementAt(i).Name + "' cannot be changed on this PC.");
                        }
                    }
                    // ANN models
                    for (int i = 0; i < projectn.annmodels.Count; i++)
                    {
                        string[] smachine = null;
                        try
                        {
                            smachine = Encryption.SimpleDecrypt(projectn.annmodels.ElementAt(i).key, auth, auth, 0).Split('.');
                        }
                        catch
                        {
                            smachine = new string[5];
                            smachine[0] = key[0];
                            smachine[1] = key[1];
                            smachine[2] = string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now.AddMinutes(5));
                        }
                        string format = "yyyyMMdd-HHmmss";
                        CultureInfo provider = CultureInfo.InvariantCulture;
                        DateTime ex_dt = DateTime.ParseExact(smachine[2], format, provider);
                        // The expiry can only move earlier, toward the dialog date.
                        if (export_Questions.dt < ex_dt)
                        {
                            smachine[2] = string.Format("{0:yyyyMMdd-HHmmss}", export_Questions.dt);
                        }
                        if (smachine[0] != "")
                            smachine[0] = machine[0];
                        if (smachine[1] != "")
                            smachine[1] = machine[1];
                        smachine[3] = projectn.annmodels.ElementAt(i).Ns.ToString() ?? "";
                        smachine[4] = projectn.annmodels.ElementAt(i).Mean.ToString("#0") ?? "";
                        string[] omachine = new string[5];
                        try
                        {
                            omachine = Encryption.SimpleDecrypt(projectn.annmodels.ElementAt(i).Owner, auth, auth, 0).Split('.');
                        }
                        catch
                        { }
                        // The owner match or an enabled program_date permits the change, and the
                        // checkboxes decide which fields receive it.
                        if ((key[0] == omachine[0] && key[1] == omachine[1]) || (bool)program_date.IsEnabled)
                        {
                            if (export_Questions.ModelLicense.IsChecked == true)
                                projectn.annmodels.ElementAt(i).key = Encryption.SimpleEncrypt(string.Join(".", smachine), crypt, crypt, null);
                            if (export_Questions.ModelOwner.IsChecked == true)
                                projectn.annmodels.ElementAt(i).Owner = Encryption.SimpleEncrypt(string.Join(".", smachine), crypt, crypt, null);
                        }
                        else if (omachine[0] != null)
                        {
                            if (omachine[0].Contains(";"))
                            {
                                // project is owned by multiple PCs
                                bool ret = false;
                                string[] Machines = omachine[0].Split(';');
                                string[] Serials = omachine[1].Split(';');
                                for (int i1 = 0; i1 < Machines.Length; i1++)
                                {
                                    if ((key[0] + "." + key[1]) == ((Machines[i1] + "." + Serials[i1])))
                                    {
                                        ret = true;
                                    }
                                }
                                if (ret == true)
                                {
                                    if (export_Questions.ModelLicense.IsChecked == true)
                                        projectn.annmodels.ElementAt(i).key = Encryption.SimpleEncrypt(string.Join(".", smachine), crypt, crypt, null);
                                    if (export_Questions.ModelOwner.IsChecked == true)
                                        projectn.annmodels.ElementAt(i).Owner = Encryption.SimpleEncrypt(string.Join(".", smachine), crypt, crypt, null);
                                }
                                else
                                    System.Windows.MessageBox.Show("The license for the model '" + projectn.annmodels.ElementAt(i).Name + "' cannot be changed on this PC.");
                            }
                            else
                                System.Windows.MessageBox.Show("The license for the model '" + projectn.annmodels.ElementAt(i).Name + "' cannot be changed on this PC.");
                        }
                    }
                    // PCA models
                    for (int i = 0; i < projectn.pcamodels.Count; i++)
                    {
                        string[] smachine = null;
                        try
                        {
                            smachine = Encryption.SimpleDecrypt(projectn.pcamodels.ElementAt(i).key, auth, auth, 0).Split('.');
                        }
                        catch
                        {
                            smachine = new string[5];
                            smachine[0] = key[0];
                            smachine[1] = key[1];
                            smachine[2] = string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now.AddMinutes(5));
                        }
                        string format = "yyyyMMdd-HHmmss";
                        CultureInfo provider = CultureInfo.InvariantCulture;
                        DateTime ex_dt = DateTime.ParseExact(smachine[2], format, provider);
                        if (export_Questions.dt < ex_dt)
                        {
                            smachine[2] = string.Format("{0:yyyyMMdd-HHmmss}", export_Questions.dt);
                        }
                        if (smachine[0] != "")
                            smachine[0] = machine[0];
                        if (smachine[1] != "")
                            smachine[1] = machine[1];
                        smachine[3] = projectn.pcamodels.ElementAt(i).Ns.ToString() ?? "";
                        // XMean[0] requires XMean to have at least one element, and its value is
                        // written rounded to a whole number by "#0".
                        smachine[4] = projectn.pcamodels.ElementAt(i).XMean[0].ToString("#0") ?? "";
                        string[] omachine = new string[5];
                        try
                        {
                            omachine = Encryption.SimpleDecrypt(projectn.pcamodels.ElementAt(i).Owner, auth, auth, 0).Split('.');
                        }
                        catch
                        { }
                        // In this loop, SuperUser takes the place that program_date.IsEnabled has
                        // in the other model loops.
                        if ((key[0] == omachine[0] && key[1] == omachine[1]) || SuperUser)
                        {
                            if (export_Questions.ModelLicense.IsChecked == true)
                                projectn.pcamodels.ElementAt(i).key = Encryption.SimpleEncrypt(string.Join(".", smachine), crypt, crypt, null);
                            if (export_Questions.ModelOwner.IsChecked == true)
                                projectn.pcamodels.ElementAt(i).Owner = Encryption.SimpleEncrypt(string.Join(".", smachine), crypt, crypt, null);
                        }
                        else if (omachine[0] != null)
                        {
                            if (omachine[0].Contains(";"))
                            {
                                // project is owned by multiple PCs
                                bool ret = false;
                                string[] Machines = omachine[0].Split(';');
                                string[] Serials = omachine[1].Split(';');
                                for (int i1 = 0; i1 < Machines.Length; i1++)
                                {
                                    if ((key[0] + "." + key[1]) == ((Machines[i1] + "." + Serials[i1])))
                                    {
                                        ret = true;
                                    }
                                }
                                if (ret == true)
                                {
                                    if (export_Questions.ModelLicense.IsChecked == true)
                                        projectn.pcamodels.ElementAt(i).key = Encryption.SimpleEncrypt(string.Join(".", smachine), crypt, crypt, null);
                                    if (export_Questions.ModelOwner.IsChecked == true)
                                        projectn.pcamodels.ElementAt(i).Owner = Encryption.SimpleEncrypt(string.Join(".", smachine), crypt, crypt, null);
                                }
                                else
                                    System.Windows.MessageBox.Show("The license for the model '" + projectn.pcamodels.ElementAt(i).Name + "' cannot be changed on this PC.");
                            }
                            else
                                System.Windows.MessageBox.Show("The license for the model '" + projectn.pcamodels.ElementAt(i).Name + "' cannot be changed on this PC.");
                        }
                    }


                    
                    // Mode 0 writes the copy to the chosen file on a background thread, while
                    // WaitGrid covers the window.
                    if (flag == 0)
                    {
                        // Save the project
                        WaitGrid.Visibility = Visibility.Visible;
                        giftext.Text = "Exporting project to " + newFileName;
                        var bw = new BackgroundWorker();
                        bw.WorkerReportsProgress = true;
                        bw.DoWork += new DoWorkEventHandler(
                        delegate (object o, DoWorkEventArgs args)
                        {
                            BackgroundWorker b = o as BackgroundWorker;

                            // The file holds a collection containing only the copied project, as
                            // passed to SerializeObject.
                            ObservableCollection <Project> projectsn = new ObservableCollection<Project>();
                            projectsn.Add(projectn);
                            SerializeObject(newFileName, projectsn);
                        }
                        );
                        bw.ProgressChanged += new ProgressChangedEventHandler(
                        delegate (object o, ProgressChangedEventArgs args)
                        {
                        });
                        // Completion runs back on the UI thread: it clears wait and hides the
                        // overlay whether or not serialization succeeded.
                        bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                        delegate (object o, RunWorkerCompletedEventArgs args)
                        {
                            wait = false;
                            WaitGrid.Visibility = Visibility.Hidden;
                        }
                        );
                        bw.RunWorkerAsync();
                    }
                    else if (flag == 1)
                    {
                        // Mode 1 replaces the loaded project, both in projects[0] and in project,
                        // with the re-licensed copy, then saves it.
                        projects[0] = projectn;
                        project = projectn;
                        OnProjectSave();
                        // All project list bindings are cleared before OnProjectRead, so the lists
                        // are bound again to the new project's collections instead of the replaced
                        // ones.
                        myProjectSeries.ItemsSource = null;
                        myProjectModelSets.ItemsSource = null;
                        myProjectModels.ItemsSource = null;
                        myProjectLOCALs.ItemsSource = null;
                        myProjectMLRs.ItemsSource = null;
                        myProjectSVMs.ItemsSource = null;
                        myProjectANNs.ItemsSource = null;
                        myProjectDAs.ItemsSource = null;
                        myProjectPCAs.ItemsSource = null;
                        myProjectCalcs.ItemsSource = null;
                        myProjectTMs.ItemsSource = null;
                        myProjectFilters.ItemsSource = null;
                        myProjectSCModels.ItemsSource = null;
                        OnProjectRead();
                    }
                    // Runs in both modes once the dialog was confirmed and no earlier return was
                    // taken.
                    SaveConfig();
                    OnInformation("New project file '" + newFileName + "' saved.");
                }
                else
                    OnInformation("Export aborted.");
            }
        }
    }
}

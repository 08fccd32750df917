/*
 * Shows the project-history and project-settings panels, fills the settings controls from the
 * first stored defaults record, and runs both sides of the license exchange. The local machine key
 * lives in the shared key array as two hex strings, key[0] and key[1], and is packed into 12 bytes
 * and shown as Base64. To create a license, the machine parts, the selected stage and the date are
 * joined with dots and passed through Encryption.SimpleEncrypt, and the result is copied to the
 * clipboard with instructions. OnSetLicense opens the input box, and OnSetLicense2 decrypts the
 * pasted text, checks it against key[0] and key[1], and sets program_stage, key[2], key[3] and the
 * window title.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Data;
using System.Data.SQLite;
using System.ComponentModel;
using System.Windows.Ink;
using GarteTix;
using System.Windows.Controls.Primitives;
using OxyPlot.Series;
using Accord.Statistics.Analysis;
using Accord.Math;
using System.Speech.Synthesis;
using System.Management;
using System.IO.Compression;
using System.Net.NetworkInformation;
using Renci.SshNet;
using Renci.SshNet.Common;
using OxyPlot.Wpf;
using Ionic.Zlib;
using OxyPlot;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow
    {
        private void OnUserGroupsImportProject(object sender, RoutedEventArgs e)
        {
            // Passes 2 to OnImportFromProject, which decides what that selector imports.
            OnImportFromProject(2);
        }
        private void OnProjectHistory(object sender, RoutedEventArgs e)
        {
            ClearScreen();
            // Detaches the previous source first, so the grid binds afresh to the sorted sequence
            // set below.
            myHistory.ItemsSource = null;
            myProjectHistory.Visibility = Visibility.Visible;
            myHistory.AutoGenerateColumns = false;
            // OrderByDescending is a deferred query, so the newest entries come first and the grid
            // reads the history when it enumerates the source.
            myHistory.ItemsSource = project.history.OrderByDescending(p => p.Date); ;
        }
        private void OnProjectSettings(object sender, RoutedEventArgs e)
        {
            ClearScreen();
            myProjectSettings.Visibility = Visibility.Visible;
            // A license stage containing "free" in any case forces DefaultMode and disables three
            // of the mode options, so the mapping below then always ticks DefaultMode.
            if (program_stage.Text.ToLower().Contains("free"))
            {
                project.Mode = "DefaultMode";
                ISIMode.IsEnabled = false;
                UCalMode.IsChecked = false;
                myDefaultMode.IsEnabled = false;
                ZeroMode.IsEnabled = false;
            }
            // Maps the stored mode string onto the radio buttons. ISIOnlyMode ticks both ISIMode
            // and ISIOnlyMode, and any unknown string falls back to DefaultMode.
            if (project.Mode == "DefaultMode")
                DefaultMode.IsChecked = true;
            else if (project.Mode == "ISIMode")
                ISIMode.IsChecked = true;
            else if (project.Mode == "ISIOnlyMode")
            {
                ISIMode.IsChecked = true;
                ISIOnlyMode.IsChecked = true;
            }
            else if (project.Mode == "UCalMode")
                UCalMode.IsChecked = true;
            else if (project.Mode == "myMode")
                myDefaultMode.IsChecked = true;
            else if (project.Mode == "ZeroMode")
                ZeroMode.IsChecked = true;
            else
                DefaultMode.IsChecked = true;
            // Only the first defaults entry is read. With an empty list, every control below keeps
            // whatever value it already had.
            if (defaults.Count > 0)
            {
                myPLSmethod.SelectedIndex = defaults[0].PLSmethod;
                myMLRmethod.SelectedIndex = defaults[0].MLRmethod;
                myScatterCorrection.SelectedIndex = defaults.ElementAt(0).ScatterCorrection;
                my2ScatterCorrection.SelectedIndex = defaults.ElementAt(0).ScatterCorrection2;
                // Der is read as five values in order: kind index, derivative, gap, smooth and
                // smooth2. It must hold at least five elements, or indexing throws.
                myDerivativeKind.SelectedIndex = defaults.ElementAt(0).Der[0];
                myDerivative.Value = (double)defaults.ElementAt(0).Der[1];
                myGap.Value = (double)defaults.ElementAt(0).Der[2];
                mySmooth.Value = (double)defaults.ElementAt(0).Der[3];
                mySmooth2.Value = (double)defaults.ElementAt(0).Der[4];
                // Der2 is optional. When it is null, the five second-pass derivative controls are
                // left unchanged rather than reset.
                if(defaults.ElementAt(0).Der2!=null) my2DerivativeKind.SelectedIndex = defaults.ElementAt(0).Der2[0];
                if (defaults.ElementAt(0).Der2 != null) my2Derivative.Value = (double)defaults.ElementAt(0).Der2[1];
                if (defaults.ElementAt(0).Der2 != null) my2Gap.Value = (double)defaults.ElementAt(0).Der2[2];
                if (defaults.ElementAt(0).Der2 != null) my2Smooth.Value = (double)defaults.ElementAt(0).Der2[3];
                if (defaults.ElementAt(0).Der2 != null) my2Smooth2.Value = (double)defaults.ElementAt(0).Der2[4];
                mySkip.Value = (double)defaults.ElementAt(0).Rf;
                myFactors.Value = (double)defaults.ElementAt(0).MaxFactors;
                mySkipFactors.Value = (double)defaults.ElementAt(0).SkipFactors;
                myNoSamples.Value = (double)defaults.ElementAt(0).NoSamples;
                myOutlierPasses.Value = (double)defaults.ElementAt(0).OutlierPasses;
                myCVtype.SelectedIndex = defaults.ElementAt(0).CVType;
                myCVfactors.SelectedIndex = defaults.ElementAt(0).CVFactors;
                myCVgroups.Value = (double)defaults.ElementAt(0).CVGroups;
                myDecimalsResults.Value = (double)defaults.ElementAt(0).DecimalsResults;
                myDecimalsOutliers.Value = (double)defaults.ElementAt(0).DecimalsOutlier;
                myMissingValue.Text = defaults.ElementAt(0).MissingValue.ToString() ?? "";
                // SerialCheck values 2, 1 and 0 each select one radio button. Any other value
                // selects the default button.
                if (defaults.ElementAt(0).SerialCheck == 2)
                    mySCDefault.IsChecked = true;
                else if (defaults.ElementAt(0).SerialCheck == 1)
                    mySCISI.IsChecked = true;
                else if (defaults.ElementAt(0).SerialCheck == 0)
                    mySCno.IsChecked = true;
                else
                    mySCDefault.IsChecked = true;

                // All six display boxes are ticked first and then cleared bit by bit.
                // DisplayOutlier is a bit mask: bit 0 is GH, 1 NH, 2 T2, 3 L, 4 X and 5 CD, and
                // "value % 2^(n+1) < 2^n" means bit n is clear. Example 37 (binary 100101):
                // 37%64=37≥32 keeps CD, 37%32=5<16 clears X, 5<8 clears L, 37%8=5≥4 keeps T2,
                // 37%4=1<2 clears NH, 37%2=1 keeps GH.
                myDisGH.IsChecked = true;
                myDisNH.IsChecked = true;
                myDisT2.IsChecked = true;
                myDisL.IsChecked = true;
                myDisX.IsChecked = true;
                myDisCD.IsChecked = true;
                if (defaults.ElementAt(0).DisplayOutlier % 64 < 32)
                    myDisCD.IsChecked = false;
                if (defaults.ElementAt(0).DisplayOutlier % 32 < 16)
                    myDisX.IsChecked = false;
                if (defaults.ElementAt(0).DisplayOutlier % 16 < 8)
                    myDisL.IsChecked = false;
                if (defaults.ElementAt(0).DisplayOutlier % 8 < 4)
                    myDisT2.IsChecked = false;
                if (defaults.ElementAt(0).DisplayOutlier % 4 < 2)
                    myDisNH.IsChecked = false;
                if (defaults.ElementAt(0).DisplayOutlier % 2 < 1)
                    myDisGH.IsChecked = false;


                // ApplyOutlier uses the same bit scheme over three bits: bit 0 is GH, 1 NH and 2
                // T2. Example 6: 6%8=6≥4 keeps T2, 6%4=2 keeps NH, and 6%2=0<1 clears GH.
                myAppGH.IsChecked = true;
                myAppNH.IsChecked = true;
                myAppT2.IsChecked = true;
                if (defaults.ElementAt(0).ApplyOutlier % 8 < 4)
                    myAppT2.IsChecked = false;
                if (defaults.ElementAt(0).ApplyOutlier % 4 < 2)
                    myAppNH.IsChecked = false;
                if (defaults.ElementAt(0).ApplyOutlier % 2 < 1)
                    myAppGH.IsChecked = false;
                // Zeroing can only tick its box here. A false value leaves the earlier state,
                // while ReplRedGreen is set both ways.
                if (defaults.ElementAt(0).Zeroing)
                    myZeroing.IsChecked = true;
                if (defaults.ElementAt(0).ReplRedGreen)
                    myRedGreen.IsChecked = true;
                else
                    myRedGreen.IsChecked = false;
                // The GH and NH limits come from the window fields GHlimit and NHlimit, while the
                // T limits and GHlimitC come from the defaults record.
                myGHlimit.Value = GHlimit;
                myNHlimit.Value = NHlimit;
                myTlimit.Value = defaults.ElementAt(0).Tlimit;
                myTlimitC.Value = defaults.ElementAt(0).TlimitC;
                myGHlimitC.Value = defaults.ElementAt(0).GHlimitC;
                my2ndPass.IsChecked = defaults.ElementAt(0).apply2ndpass;

                // Both boxes are ticked first and cleared only when the stored flag is false.
                myAutoAdd.IsChecked = true;
                myCaseSensitive.IsChecked = true;
                if (!defaults.ElementAt(0).PredictionAutoAddModel)
                    myAutoAdd.IsChecked = false;
                if (!defaults.ElementAt(0).ValidationCaseSensitive)
                    myCaseSensitive.IsChecked = false;

            }


        }
        private void OnProgramSettings(object sender, RoutedEventArgs e)
        {
            ClearScreen();

            myProgramSettings.Visibility = Visibility.Visible;
            // Each pair of hex digits in key[0] (at least 16 characters) and key[1] (at least 8)
            // becomes one byte, giving 12 bytes. For example, "0A" becomes 10. Invalid hex makes
            // Convert.ToByte throw. Twelve bytes encode to 16 Base64 characters with no padding,
            // and this is the form that OnCreateLicense accepts and OnGetLicense hands out.
            machinecode.Text = key[0] + "." + key[1];
            byte[] vv = new byte[12];
            for (int i = 0; i < 8; i++)
            {
                vv[i] = (byte)(Convert.ToByte(key[0].Substring(i * 2, 2), 16));

            }
            for (int i = 0; i < 4; i++)
            {
                vv[i + 8] = (byte)(Convert.ToByte(key[1].Substring(i * 2, 2), 16));

            }

            machinecode.Text = Convert.ToBase64String(vv);

            program_version.Text = version.Substring(0, version.LastIndexOf(".")) + " (Build: " + version + ")";
            if (SuperUser)
            {
                // The count check adds the extra stage entry only while the list still has seven
                // items, so repeated visits don't add it twice.
                if (program_stage.Items.Count == 7)
                    program_stage.Items.Add("BlueScan license");
            }
        }

        private void DatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            DatePicker picker = sender as DatePicker;
            // Clearing the picker's date produces a warning. A valid date needs no action here.
            if (!picker.SelectedDate.HasValue)
            {
                OnWarning("No date");
            }
            else
            {
            }

        }

        private async void OnCreateLicense(object sender, RoutedEventArgs e)
        {
            string machinecodestring = "";
            // Text without a dot is taken as the Base64 form. Each decoded byte becomes two
            // uppercase hex digits, and a dot goes in after the first 16 digits. Twelve bytes give
            // 24 digits plus the dot, 25 characters in all, which is the minimum accepted below.
            if (machinecode.Text.IndexOf(".") < 0)
            {
                byte[] vv = Convert.FromBase64String(machinecode.Text.Trim());
                StringBuilder sb = new StringBuilder();
                foreach (byte b in vv)
                    sb.Append(b.ToString("X2"));
                sb.Insert(16, ".");
                machinecodestring = sb.ToString();
                if (machinecodestring.Length < 25)
                {
                    OnInformation("No valid machine code.");
                    return;
                }
            }
            else
            {
                // The dotted hex form is taken as typed and must likewise reach 16+1+8 = 25
                // characters.
                if (machinecode.Text.Length < 25)
                {
                    OnInformation("No valid machine code.");
                    return;
                }
            }
            // Trims up to three trailing dots from the typed code, so they don't end up in the
            // second key part.
            if (machinecode.Text.EndsWith("..."))
                machinecode.Text = machinecode.Text.Substring(0, machinecode.Text.Length - 3);
            else if (machinecode.Text.EndsWith(".."))
                machinecode.Text = machinecode.Text.Substring(0, machinecode.Text.Length - 2);
            else if (machinecode.Text.EndsWith("."))
                machinecode.Text = machinecode.Text.Substring(0, machinecode.Text.Length - 1);
            // Only the dotted path reaches this point with an empty string. The Base64 path
            // already holds its converted hex form.
            if(machinecodestring=="")
            machinecodestring = machinecode.Text;
            // Five slots: the two machine parts, the stage text, the date text and a fifth slot
            // left null. string.Join treats null as empty, so the plain text ends in a dot and
            // splits back into exactly the five parts OnSetLicense2 requires.
            string[] keyneu = new string[5];
            // Splits at the first dot only, so any further dots stay inside keyneu[1].
            keyneu[0] = machinecodestring.Substring(0, machinecodestring.IndexOf("."));
            keyneu[1] = machinecodestring.Substring(machinecodestring.IndexOf(".") + 1);

            keyneu[2] = program_stage.Text;
            keyneu[3] = program_date.Text;

            // Demo stages need a date. Dates more than 90 days or less than 30 days ahead need a
            // confirmation, and "no" has the default focus, so pressing Enter cancels.
            if (keyneu[2].ToLower().Contains("demo"))
            {
                if (program_date.Text.Length == 0)
                {
                    // Shows the warning without awaiting it and stops, so no code is produced
                    // without a date.
                    MahApps.Metro.Controls.Dialogs.DialogManager.
                    ShowMessageAsync(this, "Warning", "No expiration time selected.",
                        MahApps.Metro.Controls.Dialogs.MessageDialogStyle.AffirmativeAndNegative);
                    return;
                }
                // Example: a DisplayDate 120 days from now exceeds now plus 90 days, so the user
                // must answer "yes" to continue.
                if (program_date.DisplayDate > DateTime.Now + new TimeSpan(90, 0, 0, 0))
                {
                    MahApps.Metro.Controls.Dialogs.MetroDialogSettings mySettings = new MahApps.Metro.Controls.Dialogs.MetroDialogSettings
                    {
                        AffirmativeButtonText = "yes",
                        NegativeButtonText = "no",
                        DefaultButtonFocus = MahApps.Metro.Controls.Dialogs.MessageDialogResult.Negative
                    };
                    var result = await MahApps.Metro.Controls.Dialogs.DialogManager.
                    ShowMessageAsync(this, "Question", "Shall the DEMO license be valid for more than 90 days?",
                        MahApps.Metro.Controls.Dialogs.MessageDialogStyle.AffirmativeAndNegative, mySettings);
                    if (result == MahApps.Metro.Controls.Dialogs.MessageDialogResult.Negative)
                        return;
                }
                else
                    if (program_date.DisplayDate < DateTime.Now + new TimeSpan(30, 0, 0, 0))
                {
                    MahApps.Metro.Controls.Dialogs.MetroDialogSettings mySettings = new MahApps.Metro.Controls.Dialogs.MetroDialogSettings
                    {
                        AffirmativeButtonText = "yes",
                        NegativeButtonText = "no",
                        DefaultButtonFocus = MahApps.Metro.Controls.Dialogs.MessageDialogResult.Negative
                    };
                    var result = await MahApps.Metro.Controls.Dialogs.DialogManager.
                    ShowMessageAsync(this, "Question", "Shall the DEMO license be valid for less than 10 days?",
                        MahApps.Metro.Controls.Dialogs.MessageDialogStyle.AffirmativeAndNegative, mySettings);
                    if (result == MahApps.Metro.Controls.Dialogs.MessageDialogResult.Negative)
                    {
                        return;
                    }
                }
            }
            else if (keyneu[2].ToLower().Contains("net+"))
            {
                if (program_date.Text.Length == 0)
                {
                    MahApps.Metro.Controls.Dialogs.DialogManager.
                    ShowMessageAsync(this, "Warning", "No expiration time selected.",
                        MahApps.Metro.Controls.Dialogs.MessageDialogStyle.AffirmativeAndNegative);
                    return;
                }
                if (program_date.DisplayDate > DateTime.Now + new TimeSpan(365, 0, 0, 0))
                {
                    MahApps.Metro.Controls.Dialogs.MetroDialogSettings mySettings = new MahApps.Metro.Controls.Dialogs.MetroDialogSettings
                    {
                        AffirmativeButtonText = "yes",
                        NegativeButtonText = "no",
                        DefaultButtonFocus = MahApps.Metro.Controls.Dialogs.MessageDialogResult.Negative
                    };
                    var result = await MahApps.Metro.Controls.Dialogs.DialogManager.
                    ShowMessageAsync(this, "Question", "Shall the NET Service license be valid for more than 365 days?",
                        MahApps.Metro.Controls.Dialogs.MessageDialogStyle.AffirmativeAndNegative, mySettings);
                    if (result == MahApps.Metro.Controls.Dialogs.MessageDialogResult.Negative)
                        return;
                }
                else
                    if (program_date.DisplayDate < DateTime.Now + new TimeSpan(30, 0, 0, 0))
                {
                    MahApps.Metro.Controls.Dialogs.MetroDialogSettings mySettings = new MahApps.Metro.Controls.Dialogs.MetroDialogSettings
                    {
                        AffirmativeButtonText = "yes",
                        NegativeButtonText = "no",
                        DefaultButtonFocus = MahApps.Metro.Controls.Dialogs.MessageDialogResult.Negative
                    };
                    var result = await MahApps.Metro.Controls.Dialogs.DialogManager.
                    ShowMessageAsync(this, "Question", "Shall the NET Service license be valid for less than 30 days?",
                        MahApps.Metro.Controls.Dialogs.MessageDialogStyle.AffirmativeAndNegative, mySettings);
                    if (result == MahApps.Metro.Controls.Dialogs.MessageDialogResult.Negative)
                    {
                        return;
                    }
                }
            }
            // If a clipboard call throws, the catch block shows the same license text in a dialog
            // instead. The text has four variants: demo and net+ state the expiry, the extra stage
            // gives instructions for the other program, and any other stage gets the generic
            // instructions.
            try
            {
                System.Windows.Clipboard.Clear();
                if (keyneu[2].ToLower().Contains("demo"))
                    System.Windows.Clipboard.SetDataObject("The license code is \r\n-----------------------------------------\r\n"
                  + Encryption.SimpleEncrypt(string.Join(".", keyneu), crypt, crypt, null) +
                  "\r\n-----------------------------------------\r\n\r\n" +
                  "for PC with machine code: '" + machinecode.Text + "' and program license '" + program_stage.Text + "'.\r\n" +
                  "The demo license will expire on: " + program_date.Text + "\r\n\r\n" +
                  "To enter the license:\r\nRight click on 'load project'/'Home', 'program settings', press 'enter new license code',\r\n" +
                  "enter license code from above to green field 'license key: ' and press 'enter' on your keyboard.\r\n\r\n" +
                  "The code is saved on your PC. With the next start you should see: '" + program_stage.Text + "' as your 'Program license'.");
                else if (keyneu[2].ToLower().Contains("net+"))
                    System.Windows.Clipboard.SetDataObject("The license code is \r\n-----------------------------------------\r\n"
                  + Encryption.SimpleEncrypt(string.Join(".", keyneu), crypt, crypt, null) +
                  "\r\n-----------------------------------------\r\n\r\n" +
                  "for PC with machine code: '" + machinecode.Text + "' and program license '" + program_stage.Text + "'.\r\n" +
                  "The NET Service license will expire on: " + program_date.Text + "\r\n\r\n" +
                  "To enter the license:\r\nRight click on 'load project'/'Home', 'program settings', press 'enter new license code',\r\n" +
                  "enter license code from above to green field 'license key: ' and press 'enter' on your keyboard.\r\n\r\n" +
                  "The code is saved on your PC. With the next start you should see: '" + program_stage.Text + "' as your 'Program license'.");
                else if (keyneu[2].ToLower().Contains("bluescan"))
                    System.Windows.Clipboard.SetDataObject("The license code is \r\n-----------------------------------------\r\n"
                  + Encryption.SimpleEncrypt(string.Join(".", keyneu), crypt, crypt, null) +
                  "\r\n-----------------------------------------\r\n\r\n" +
                  "for PC with machine code: '" + machinecode.Text + "' and program license '" + program_stage.Text + "'.\r\n\r\n" +
                  "To enter the license:\r\nIn BlueScan open the 'Options', 'Other Options', enter license code in the appropriate field and save the settings by leaving the options gracefully.\r\n\r\n" +
                  "The code is saved on your PC.");
                else
                    System.Windows.Clipboard.SetDataObject("The license code is \r\n-----------------------------------------\r\n"
                   + Encryption.SimpleEncrypt(string.Join(".", keyneu), crypt, crypt, null) +
                   "\r\n-----------------------------------------\r\n\r\n" +
                   "for PC with machine code: '" + machinecode.Text + "' and program license '" + program_stage.Text + "'.\r\n\r\n" +
                   "To enter the license:\r\nRight click on 'load project'/'Home', 'program settings', press 'enter new license code',\r\n" +
                   "enter license code from above to green field 'license key: ' and press 'enter' on your keyboard.\r\n\r\n" +
                   "The code is saved on your PC. With the next start you should see: '" + program_stage.Text + "' as your 'Program license'.");

                OnInformation("License data saved to clipboard.");
            }
            catch (Exception ee)
            {
                // Logs the message and stack trace before showing the code, so the user still
                // receives the license.
                string stri = ee.Message + "\n\n" + ee.StackTrace.ToString();
                WriteErrorLog(stri);
                if (keyneu[2].ToLower().Contains("demo"))
                    OnInformation("The license code is \r\n-----------------------------------------\r\n"
                + Encryption.SimpleEncrypt(string.Join(".", keyneu), crypt, crypt, null) +
                "\r\n-----------------------------------------\r\n\r\n" +
                "for PC with machine code: '" + machinecode.Text + "' and program license '" + program_stage.Text + "'.\r\n" +
                "The demo license will expire on: " + program_date.Text + "\r\n\r\n" +
                "To enter the license:\r\nRight click on 'load project'/'Home', 'program settings', press 'enter new license code',\r\n" +
                "enter license code from above to green field 'license key: ' and press 'enter' on your keyboard.\r\n\r\n" +
                "The code is saved on your PC. With the next start you should see: '" + program_stage.Text + "' as your 'Program license'.");
                else if (keyneu[2].ToLower().Contains("net+"))
                    OnInformation("The license code is \r\n-----------------------------------------\r\n"
                + Encryption.SimpleEncrypt(string.Join(".", keyneu), crypt, crypt, null) +
                "\r\n-----------------------------------------\r\n\r\n" +
                "for PC with machine code: '" + machinecode.Text + "' and program license '" + program_stage.Text + "'.\r\n" +
                "The NET Service license will expire on: " + program_date.Text + "\r\n\r\n" +
                "To enter the license:\r\nRight click on 'load project'/'Home', 'program settings', press 'enter new license code',\r\n" +
                "enter license code from above to green field 'license key: ' and press 'enter' on your keyboard.\r\n\r\n" +
                "The code is saved on your PC. With the next start you should see: '" + program_stage.Text + "' as your 'Program license'.");
                else
                    OnInformation("The license code is \r\n-----------------------------------------\r\n"
                  + Encryption.SimpleEncrypt(string.Join(".", keyneu), crypt, crypt, null) +
                  "\r\n-----------------------------------------\r\n\r\n" +
                  "for PC with machine code: '" + machinecode.Text + "' and program license '" + program_stage.Text + "'.\r\n\r\n" +
                  "To enter the license:\r\nRight click on 'load project'/'Home', 'program settings', press 'enter new license code',\r\n" +
                  "enter license code from above to green field 'license key: ' and press 'enter' on your keyboard.\r\n\r\n" +
                  "The code is saved on your PC. With the next start you should see: '" + program_stage.Text + "' as your 'Program license'.");

            }
        }

        private void OnGetLicense(object sender, RoutedEventArgs e)
        {
            // Empties the stage and date slots of the shared key array. The byte packing below
            // reads only key[0] and key[1].
            key[2] = "";
            key[3] = "";
            string mc = string.Join(".", key);
            // Uses the same hex-to-bytes packing as OnProgramSettings, so this code matches the
            // one shown in program settings and the one OnCreateLicense decodes.
            byte[] vv = new byte[12];
            for (int i = 0; i < 8; i++)
            {
                vv[i] = (byte)(Convert.ToByte(key[0].Substring(i * 2, 2), 16));

            }
            for (int i = 0; i < 4; i++)
            {
                vv[i + 8] = (byte)(Convert.ToByte(key[1].Substring(i * 2, 2), 16));

            }
            mc = Convert.ToBase64String(vv);
            // When the clipboard fails, the code is still shown in the dialog for manual copying.
            try
            {
                System.Windows.Clipboard.Clear();
                System.Windows.Clipboard.SetDataObject("Machinecode: \r\n\r\n-----------------------------------------\r\n" +
                    mc + "\r\n-----------------------------------------\r\n");
                OnInformation("Send the following key to your dealer and ask for the license you need: \r\n" + mc +
                    "\r\n\r\nThe code has already been copied to clipboard.");
            }
            catch (Exception ee)
            {
                string stri = ee.Message + "\n\n" + ee.StackTrace.ToString();
                WriteErrorLog(stri);
                OnInformation("Send the following key to your dealer and ask for the license you need: \r\n" + mc);
            }
        }
        private void OnSetLicense(object sender, RoutedEventArgs e)
        {
            // Enables and highlights the license box. OnSetLicense2 disables it again and resets
            // its background to white once it has processed the entry.
            program_lic.IsEnabled = true;
            program_lic.Foreground = Brushes.White;
            program_lic.Background = FindResource("SystemColor") as SolidColorBrush;
            program_lic.Focus();
            OnInformation("Enter the license you received in the highlighted box and press 'Enter'");
        }
        private void OnRegister(object sender, RoutedEventArgs e)
        {
            // Creates the file association through RegisterExtension and then shows the same
            // prompt as OnSetLicense.
            new RegisterExtension().Create_Alligator_FileAssociation();
            OnInformation("Enter the license you received in the highlighted box and press 'Enter'");
        }
        private void SelectFullText(object sender, RoutedEventArgs e)
        {
            (sender as TextBox)?.SelectAll();
        }

        /// <summary>
        /// Decrypts a pasted license and applies its stage to this machine. A mismatched machine
        /// part or an expired demo falls back to the free stage.
        /// </summary>
        private void OnSetLicense2()
        {
            try
            {
                // Removes the line breaks and tabs that copying the code block can bring in,
                // because the encrypted text must be one unbroken string.
                string lic_e = program_lic.Text.Trim().Replace("\n", "").Replace("\r", "").Replace("\t", "");



                // The decrypted text must split into exactly five dot-separated parts, as
                // OnCreateLicense builds it. A stage or date containing a dot gives more parts and
                // is rejected.
                string[] lic_dX = (Encryption.SimpleDecrypt(lic_e, crypt, crypt, 0)).Split('.');
                // Clears the stored date before validating, so a key with the wrong number of
                // parts also leaves key[3] empty.
                key[3] = "";
                if (lic_dX.Length != 5)
                {
                    OnInformation("Invalid license key.\r\nKeeping old license.");
                    program_lic.IsEnabled = false;
                    program_lic.Background = Brushes.White;
                    return;
                }
                // handleSelection stays false while program_stage is changed from code below and
                // is set back to true on the normal path at the end.
                handleSelection = false;
                // The first two parts must equal the local key[0] and key[1]. A license made for
                // another machine code selects the free stage.
                if (lic_dX[0] != key[0])
                {
                    program_stage.SelectedValue = ("Free PLS (limited options)");
                }
                else
                    if (lic_dX[1] != key[1])
                {
                    program_stage.SelectedValue = ("Free PLS (limited options)");
                }
                else
                    if (lic_dX[2].ToLower().Contains("demo"))
                {
                    try
                    {
                        program_stage.SelectedValue = (lic_dX[2]);
                        // DateTime.Parse uses the current culture. A date already in the past
                        // switches to the free stage, and an unparsable date is handled by the
                        // FormatException handler below.
                        DateTime dt = DateTime.Parse(lic_dX[3]);
                        if (dt < DateTime.Now)
                        {
                            MessageBox.Show("");
                            OnInformation("Demo license expired on " + dt.ToLongDateString() + "\r\n\r\nChanging to free version.");
                            handleSelection = false;
                            program_stage.SelectedValue = ("Free PLS (limited options)");
                            handleSelection = true;
                        }
                        this.Title = this.Title + " - Demo version " + dt.ToLongDateString();



                        // Stores the stage and date in key[2] and key[3], so the shared key
                        // reflects the active license.
                        program_date.Text = lic_dX[3];
                        key[2] = program_stage.Text;
                        key[3] = program_date.Text;
                    }
                    catch (FormatException fex)
                    {
                        string stri = fex.Message + "\n\n" + fex.StackTrace.ToString();
                        WriteErrorLog(stri);
                        // When the date can't be parsed, the free stage is selected and key[2]
                        // records it, while key[3] stays empty.
                        program_stage.SelectedValue = ("Free PLS (limited options)");

                        key[2] = program_stage.Text;

                    }


                }

                else
                {
                    try
                    {
                        // Any other stage is selected by its decrypted text, and key[2] takes
                        // whatever program_stage then displays.
                        program_stage.SelectedValue = lic_dX[2];

                        key[2] = program_stage.Text;


                    }
                    catch (FormatException fex)
                    {
                        string stri = fex.Message + "\n\n" + fex.StackTrace.ToString();
                        WriteErrorLog(stri);
                        program_stage.SelectedValue = ("Free PLS (limited options)");

                    }




                }
                handleSelection = true;
                program_lic.IsEnabled = false;
                program_lic.Background = Brushes.White;
                // Rebuilds the title from scratch with the version and current stage text,
                // replacing any demo suffix added above.
                this.Title = "Alligator - " + version + " - " + program_stage.Text;



            }
            catch (Exception ee)
            {
                // Any other failure, such as the decryption throwing, is logged and reported. The
                // input box is left as it was.
                string stri = ee.Message + "\n\n" + ee.StackTrace.ToString();
                WriteErrorLog(stri);
                OnInformation("Invalid license code.\nKeeping the old.");
            }



        }
    }
}

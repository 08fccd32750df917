/*
 * Copies sample metadata from the in-memory series into two SQLite files, deletes selected samples
 * from both, and loads one serie's constituents, samples, spectra and lab values from the database
 * into the project. It also drives the validation and prediction view controls, which navigate
 * back, open context menus, hide or show result columns, and turn PCA or PLS scores into a new
 * serie. Each of the three database methods first sets the wait overlay and status text on the
 * calling thread. It then runs its SQL in a BackgroundWorker's DoWork, refreshes the status in
 * ProgressChanged, and releases connections and restores the UI in RunWorkerCompleted. Rows in the
 * spectra and results tables are matched on their Date column, with the sample's Datetime
 * formatted to whole seconds. The score export uses the active serie's samples, replaces each
 * spectrum with one row of model scores, and adds the result to the series list only after a
 * naming dialog is confirmed.
 */
using System;
using System.IO.Compression;
using System.Data.SQLite;
using System.Text;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Media;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Renci.SshNet;
using System.Data;
using System.Windows.Media;
using Accord.IO;
using ClosedXML.Excel;
using Exception = System.Exception;
using IDataReader = System.Data.IDataReader;
using ListViewItem = System.Windows.Controls.ListViewItem;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Newtonsoft.Json;
using SelectionChangedEventArgs = System.Windows.Controls.SelectionChangedEventArgs;
using TextBox = System.Windows.Controls.TextBox;
using Microsoft.Scripting.Utils;
using RDotNet;
using System.Windows.Documents;
using System.Windows.Input;
using Border = System.Windows.Controls.Border;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MessageBox = System.Windows.MessageBox;
using System.Drawing;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.Rendering;
using Point = System.Windows.Point;
using IronPython.Hosting;
using OxyPlot;
using OxyPlot.Wpf;
using StringBuilder = System.Text.StringBuilder;
using RoutedEventArgs = System.Windows.RoutedEventArgs;
using Alligator;
using Bitmap = System.Drawing.Bitmap;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using DataFormats = System.Windows.DataFormats;
using DataTable = System.Data.DataTable;
using DragEventArgs = System.Windows.DragEventArgs;
using Environment = System.Environment;
using Font = System.Drawing.Font;
using FontStyle = System.Drawing.FontStyle;
using GroupBox = System.Windows.Controls.GroupBox;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using ListBox = System.Windows.Controls.ListBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Panel = System.Windows.Controls.Panel;
using ProgressBar = System.Windows.Controls.ProgressBar;
using RadioButton = System.Windows.Controls.RadioButton;
using RowDefinition = System.Windows.Controls.RowDefinition;
using Section = MigraDocCore.DocumentObjectModel.Section;
using Size = System.Windows.Size;
using SQLiteCommand = System.Data.SQLite.SQLiteCommand;
using SQLiteConnection = System.Data.SQLite.SQLiteConnection;
using SQLiteDataReader = System.Data.SQLite.SQLiteDataReader;
using SQLiteTransaction = System.Data.SQLite.SQLiteTransaction;
using Separator = System.Windows.Controls.Separator;
using Style = MigraDocCore.DocumentObjectModel.Style;
using Table = MigraDocCore.DocumentObjectModel.Tables.Table;
using Visual = System.Windows.Media.Visual;
using Window = System.Windows.Window;
using System.Text.RegularExpressions;
using System.Windows.Media.Media3D;
using OxyPlot.Series;
using Accord.Statistics.Kernels;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        #region DB Methods
        /// <summary>
        /// Writes each sample's Name, Id, Code and its serie's Description to the spectra table,
        /// and its Name and Id to the sample's own table in the results file. Rows are found by
        /// Date equal to the sample's Datetime to the second, so every row with that timestamp is
        /// updated. The method returns at once; the writing ends later on the worker thread, and
        /// RunWorkerCompleted hides the overlay.
        /// </summary>
        private void DBSave()
        {
            WaitGrid.Visibility = Visibility.Visible;
            giftext.Text = $"Writing project to SQlite database ...";

            string dSource = projectFileName;

            // The results file is derived by swapping this suffix in the project file name; if the
            // name doesn't contain "Spectra.sqliteDB", Replace returns it unchanged and both
            // connections open the same file.
            string dSource1 = projectFileName.Replace("Spectra.sqliteDB", "Results.sqliteDB");
            // Set inside DoWork and read by ProgressChanged to name the current table in the
            // status line.
            string table = "";
            DateTime orig = DateTime.Now;

            // The connections and commands are declared outside DoWork so that RunWorkerCompleted,
            // which runs after DoWork has ended normally or by exception, can close and dispose
            // them.
            SQLiteConnection connection = new SQLiteConnection();
            SQLiteCommand command = null;
            SQLiteConnection connection1 = new SQLiteConnection();
            SQLiteCommand command1 = null;

            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += (o, args) =>
            {
                BackgroundWorker aworker = o as BackgroundWorker;
                try
                {
                    connection.ConnectionString = $"Data Source={dSource}" + ";journal_mode=WAL;";
                    connection.Open();

                    command = new SQLiteCommand(connection);

                    int n, a1, i, j;
                    n = series.Count;

                    for (i = 0; i < n; i++)//running through series
                    {
                        // The results connection is reopened for each serie and closed at the end
                        // of that pass, because its connection string can only be changed while it
                        // is closed.
                        connection1.ConnectionString = $"Data Source={dSource1}" + ";journal_mode=WAL;";
                        connection1.Open();

                        command1 = new SQLiteCommand(connection1);
                        // The status label uses the first sample's code; a serie with no samples
                        // leaves the previous serie's table name in place.
                        if (series.ElementAt(i).Ns > 0) table = series[i].samples[0].Code;

                        // The value passed is not used; the call only raises ProgressChanged so
                        // the status text is refreshed.
                        aworker.ReportProgress(1);

                        a1 = series.ElementAt(i).Ns;


                        for (j = 0; j < a1; j++)//running through samples
                        {
                            // A database error on one sample is caught here, so the remaining
                            // samples and series are still written.
                            try
                            {
                                // Text values are bound as parameters, with null becoming an empty
                                // string, while the date is formatted into the SQL as yyyy-MM-dd
                                // HH:mm:ss; fractions of a second never take part in the match.
                                SQLiteCommand cmdS = new SQLiteCommand("update 'spectra' SET `Name` = @name, `Desc` = @desc, `PC` = @pc, `Model` = @model WHERE `Date` = '" +
                                                                       $"{series[i].samples[j].Datetime:yyyy-MM-dd HH:mm:ss}" + "';", connection);
                                cmdS.Parameters.AddWithValue("@name", series[i].samples[j].Name ?? "");
                                cmdS.Parameters.AddWithValue("@desc", series[i].samples[j].Id ?? "");
                                cmdS.Parameters.AddWithValue("@pc", series[i].samples[j].Code ?? "");
                                cmdS.Parameters.AddWithValue("@model", series[i].Description ?? "");
                                cmdS.ExecuteNonQuery();
                                // The results table is named after the sample's code, with single
                                // quotes doubled so the name stays one quoted token; a code O'K
                                // targets the table 'O''K'. Only Name and Desc exist in this
                                // update.
                                SQLiteCommand cmdS1 = new SQLiteCommand("update '" + (series[i].samples[j].Code ?? "").Replace("'", "''") +
                                                                        "' SET `Name` = @name, `Desc` = @desc WHERE `Date` = '" +
                                                                        $"{series[i].samples[j].Datetime:yyyy-MM-dd HH:mm:ss}" + "';", connection1);
                                cmdS1.Parameters.AddWithValue("@name", series[i].samples[j].Name ?? "");
                                cmdS1.Parameters.AddWithValue("@desc", series[i].samples[j].Id ?? "");
                                cmdS1.ExecuteNonQuery();

                            }
                            catch (SQLiteException exc)
                            {
                                // Per-sample errors go to the error log and the console only;
                                // unlike the outer catch, no message box is shown.
                                string message = exc.Message + "\n\n" + exc.StackTrace.ToString();
                                WriteErrorLog(message);
                                Console.Out.WriteLine(exc.Message);
                            }
                        }
                        connection1.Close();
                    }
                }
                catch (Exception ex)
                {
                    // Any other exception, such as a failed Open, ends the whole pass; series
                    // after the failing one are not written.
                    string message = ex.Message + "\n\n" + ex.StackTrace.ToString();
                    WriteErrorLog(message);
                    MessageBox.Show(ex.Message);
                }
            };

            // Runs on the UI thread, so it may show a table name that DoWork has already moved
            // past.
            worker.ProgressChanged += (o, args) =>
            {
                giftext.Text = $"Writing project to SQlite database, table " + table;
            };
            worker.RunWorkerCompleted += (o, args) =>
            {
                // Runs whether DoWork finished or threw; commands are disposed only if they were
                // created.
                if (command != null) command.Dispose();
                if (command1 != null) command1.Dispose();
                connection.Close();
                connection.Dispose();
                connection1.Close();
                connection1.Dispose();
                WaitGrid.Visibility = Visibility.Hidden;
                // The wait flag is cleared only once the background write has ended.
                wait = false;
                WaitGrid.Visibility = Visibility.Hidden;
            };

            worker.RunWorkerAsync();

        }

        /// <summary>
        /// Deletes each selected sample's rows, matched on Date to the second, from the spectra
        /// table and from one results table. That table is named after the first selected sample's
        /// code and is used for every sample in the list, whatever that sample's own code is.
        /// </summary>
        private void RemoveFromDB(ObservableCollection<Sample> selectedSamples)
        {
            WaitGrid.Visibility = Visibility.Visible;
            giftext.Text = $"Deleting samples from SQlite database ...";

            string dSource = projectFileName;

            string dSource1 = projectFileName.Replace("Spectra.sqliteDB", "Results.sqliteDB");
            string table = "";
            DateTime orig = DateTime.Now;
            SQLiteConnection connection = new SQLiteConnection();
            SQLiteCommand command = null;
            SQLiteConnection connection1 = new SQLiteConnection();
            SQLiteCommand command1 = null;

            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += (o, args) =>
            {
                BackgroundWorker aworker = o as BackgroundWorker;
                try
                {
                    // Both connections are opened once for the whole deletion, unlike DBSave,
                    // which reopens the results connection for each serie.
                    connection.ConnectionString = $"Data Source={dSource}" + ";journal_mode=WAL;";
                    connection.Open();

                    command = new SQLiteCommand(connection);

                    connection1.ConnectionString = $"Data Source={dSource1}" + ";journal_mode=WAL;";
                    connection1.Open();

                    command1 = new SQLiteCommand(connection1);
                    // With an empty selection the table stays empty and the loop below does no
                    // work.
                    if (selectedSamples.Count > 0) table = selectedSamples[0].Code;
                    aworker.ReportProgress(1);
                    int j;
                    for (j = 0; j < selectedSamples.Count; j++) {
                        // A failed delete for one sample is logged and the loop moves on to the
                        // next sample.
                        try
                        {
                            SQLiteCommand cmdS = new SQLiteCommand("delete FROM 'spectra' WHERE `Date` = '" +
                                                                   $"{selectedSamples[j].Datetime:yyyy-MM-dd HH:mm:ss}" + "';", connection);
                            cmdS.ExecuteNonQuery();
                            // Single quotes in the table name are doubled so it stays one quoted
                            // identifier in the statement.
                            SQLiteCommand cmdS1 = new SQLiteCommand("delete FROM '" + (table ?? "").Replace("'", "''") +
                                                                    "' WHERE `Date` = '" +
                                                                    $"{selectedSamples[j].Datetime:yyyy-MM-dd HH:mm:ss}" + "';", connection1);
                            cmdS1.ExecuteNonQuery();
                        }
                        catch (SQLiteException exc)
                        {
                            string message = exc.Message + "\n\n" + exc.StackTrace.ToString();
                            WriteErrorLog(message);
                            Console.Out.WriteLine(exc.Message);
                        }
                    }

                    // This is the normal close; RunWorkerCompleted closes and disposes both
                    // connections in every case.
                    connection1.Close();
                }
                catch (Exception ex)
                {
                    string message = ex.Message + "\n\n" + ex.StackTrace.ToString();
                    WriteErrorLog(message);
                    MessageBox.Show(ex.Message);
                }
            };

            worker.ProgressChanged += (o, args) =>
            {
                giftext.Text = $"Deletign samples from SQlite database, table " + table;
            };
            // As in DBSave, the cleanup and the reset of the wait flag happen here after DoWork
            // has ended.
            worker.RunWorkerCompleted += (o, args) =>
            {
                if (command != null) command.Dispose();
                if (command1 != null) command1.Dispose();
                connection.Close();
                connection.Dispose();
                connection1.Close();
                connection1.Dispose();
                WaitGrid.Visibility = Visibility.Hidden;
                wait = false;
                WaitGrid.Visibility = Visibility.Hidden;
            };

            worker.RunWorkerAsync();

        }

        /// <summary>
        /// Loads the serie at index pos of project.series, which also becomes aktiveserie. The
        /// serie parameter supplies only the name and group for the lookup of its row id. The
        /// background part appends constituents and samples and fills each sample's spectrum and
        /// lab values. The overlay stays visible until RunWorkerCompleted.
        /// </summary>
        private void ReadSerie(int pos, Serie serie)
        {

            try
            {
                WaitGrid.Visibility = Visibility.Visible;
                giftext.Text = $"Reading serie {serie.Name} from database ...";
                wait = true;
                // DBConnection.Instance() gives a shared object whose database, host, user and
                // password are overwritten on each call before IsConnect is tried.
                DBConnection dBConnection = DBConnection.Instance();
                dBConnection.DatabaseName = database;
                dBConnection.Host = host;
                dBConnection.User = user;
                dBConnection.Password = password;

                // When IsConnect returns false, the else branch hides the overlay and returns
                // without any message, and nothing is loaded.
                if (dBConnection.IsConnect())
                {
                    //Call singleton class

                    connection = dBConnection.Connection;

                    string serieID = "";
                    string sampleID = "";
                    string timingLog = "";
                    timingLog += DateTime.Now.ToString("mm:ss.fff") + "\n";
                    // projectID is concatenated into the SQL, while name and group are bound with
                    // null turned into an empty string. The loop keeps the id of the last matching
                    // row; with no match serieID stays empty.
                    string cmdString = "Select `id`,`projectID`,`Name`,`Description`,`Group` from `series` WHERE `projectID` = " + projectID + " AND `Name` = @name AND `Group` = @group;";
                    SQLiteCommand command = new SQLiteCommand(cmdString, connection);
                    command.Parameters.AddWithValue("@name", serie.Name ?? "");
                    command.Parameters.AddWithValue("@group", serie.Group ?? "");
                    SQLiteDataReader data = command.ExecuteReader();
                    while (data.Read())
                    {
                        serieID = data[0].ToString();
                    }
                    data.Close();

                    // From here on, the queries run on the worker thread. BackgroundWorker catches
                    // their exceptions and passes them to RunWorkerCompleted as args.Error; the
                    // catch at the end of this method does not see them.
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.WorkerReportsProgress = true;
                    worker.DoWork += (o, args) =>
                    {
                        BackgroundWorker aworker = o as BackgroundWorker;
                        cmdString = "Select `id`,`projectID`,`serieID`,`Name`,`Unit` from `constituents` WHERE projectID = 0  AND serieID = 0;";
                        SQLiteCommand cmd = new SQLiteCommand(cmdString, connection);
                        data = cmd.ExecuteReader();
                        data.Close();
                        cmdString = "Select `id`,`projectID`,`serieID`,`sampleID` from `spectra`  WHERE projectID = 0 AND serieID = 0 AND sampleID = 0;";
                        SQLiteCommand cmd1 = new SQLiteCommand(cmdString, connection);
                        SQLiteDataReader data1 = cmd1.ExecuteReader();
                        data1.Close();



                        // Data is appended to the project's own serie at pos; aktiveserie, set on
                        // the worker thread, is read later by ProgressChanged and
                        // RunWorkerCompleted on the UI thread.
                        aktiveserie = project.series.ElementAt(pos);
                        List<string> sampleIDs = new List<string>();
                        // With an empty serieID this SQL ends in "serieID = ;" and fails, which
                        // leads to the error branch in RunWorkerCompleted.
                        cmdString = "Select `id`,`projectID`,`serieID`,`Name`,`Unit` from `constituents` WHERE projectID = " + projectID +
                                              " AND serieID = " + serieID + ";";
                        cmd = new SQLiteCommand(cmdString, connection);
                        data = cmd.ExecuteReader();
                        while (data.Read())
                        {

                            var constituent = new Constituent();
                            constituent.Name = data[3].ToString();
                            constituent.Unit = data[4].ToString();
                            // Every constituent loaded here starts out active.
                            constituent.Active = true;
                            aktiveserie.constituents.Add(constituent);
                        }

                        data.Close();
                        // Row ids go into sampleIDs in the order the samples are appended, and the
                        // loop below pairs sampleIDs[i] with samples[i]. Sample.Id receives the
                        // Description column, not the row id.
                        cmdString = "Select `id`,`projectID`,`serieID`,`Name`,`Description`,`Code`,`Sn` from `samples` WHERE projectID = " + projectID +
                                              " AND serieID = " + serieID + ";";
                        cmd = new SQLiteCommand(cmdString, connection);
                        data = cmd.ExecuteReader();
                        while (data.Read())
                        {
                            sampleID = data[0].ToString();
                            sampleIDs.Add(sampleID);
                            var sample = new Sample();
                            sample.Name = data[3].ToString();
                            sample.Id = data[4].ToString();
                            sample.Code = data[5].ToString();
                            sample.Sn = data[6].ToString();
                            aktiveserie.samples.Add(sample);

                        }

                        data.Close();
                        // One buffer of Nw × 4 bytes, the size of Nw floats, is reused for every
                        // sample; Nw = 500 gives 2000 bytes.
                        var hex = new byte[aktiveserie.Nw * 4];
                        for (int i = 0; i < aktiveserie.samples.Count; i++)
                        {
                            timingLog += "St: \t" + DateTime.Now.ToString("mm:ss.fff") + "\n";
                            // Reports the 1-based sample number, which ProgressChanged shows on
                            // gifpb1.
                            aworker.ReportProgress(i + 1);
                            sampleID = sampleIDs[i];
                            timingLog += "1: \t" + DateTime.Now.ToString("mm:ss.fff") + "\n";
                            cmdString = "Select `id`,`projectID`,`serieID`,`sampleID`,`Spectrum` from `spectra`  WHERE projectID = " + projectID +
                                                  " AND serieID = " + serieID + " AND sampleID = " + sampleID + ";";
                            cmd1 = new SQLiteCommand(cmdString, connection);
                            data1 = cmd1.ExecuteReader();
                            timingLog += "2: \t" + DateTime.Now.ToString("mm:ss.fff") + "\n";
                            // Each sample gets a new zeroed array of Nw floats, so a sample with
                            // no spectra row ends up all zeros.
                            project.series.ElementAt(pos).samples.ElementAt(i).Spect = new float[aktiveserie.Nw];
                            while (data1.Read())
                            {
                                // GetBytes copies at most hex.Length bytes of the Spectrum blob in
                                // column 4. BlockCopy then reinterprets those bytes as floats in
                                // the machine's byte order. If several rows match, the last one is
                                // kept.
                                data1.GetBytes(4, 0, hex, 0, hex.Length);
                                Buffer.BlockCopy(hex, 0, project.series.ElementAt(pos).samples.ElementAt(i).Spect, 0, hex.Length);
                            }
                            data1.Close();
                            timingLog += "3: \t" + DateTime.Now.ToString("mm:ss.fff") + "\n";
                            cmdString = "Select `id`,`projectID`,`serieID`,`sampleID`,`Position`,`Value` from `labs`  WHERE projectID = " + projectID +
                                                  " AND serieID = " + serieID + " AND sampleID = " + sampleID + ";";
                            cmd1 = new SQLiteCommand(cmdString, connection);
                            data1 = cmd1.ExecuteReader();
                            timingLog += "4: \t" + DateTime.Now.ToString("mm:ss.fff") + "\n";
                            // The Lab array of Nc floats is created only when the first lab row
                            // arrives, so a sample without lab rows keeps whatever Lab it already
                            // had.
                            bool labCreated = false;
                            while (data1.Read())
                            {
                                float labs = 0f;
                                // A Value that doesn't parse stays 0, and a Position that doesn't
                                // parse gives index 0; Position "2" with Value "3.5" sets Lab[2] =
                                // 3.5. A Position outside 0..Nc-1 throws and ends the whole load
                                // through the error branch.
                                float.TryParse(data1[5].ToString(), out labs);
                                int ind = 0;
                                int.TryParse(data1[4].ToString(), out ind);
                                if (!labCreated)
                                {
                                    project.series.ElementAt(pos).samples.ElementAt(i).Lab = new float[aktiveserie.Nc];
                                    labCreated = true;
                                }
                                project.series.ElementAt(pos).samples.ElementAt(i).Lab[ind] = labs;
                            }
                            data1.Close();
                            timingLog += "E: \t" + DateTime.Now.ToString("mm:ss.fff") + "\n";
                        }

                        // On success, the lookup command and the shared connection are released
                        // here; when DoWork throws, the error branch of RunWorkerCompleted does
                        // the same.
                        if (command != null) command.Dispose();
                        connection.Close();
                        connection.Dispose();
                    };

                    worker.ProgressChanged += (o, args) =>
                    {

                        // ProgressPercentage holds the sample number, not a percentage. The modulo
                        // keeps it below 100000, and Maximum is the sample count, so the third of
                        // 40 samples shows 3 of 40.
                        var p = args.ProgressPercentage;
                        gifpb1.Value = p % 100000;
                        gifpb1.Maximum = aktiveserie.Ns;
                    };

                    worker.RunWorkerCompleted += (o, args) =>
                    {

                        WaitGrid.Visibility = Visibility.Hidden;
                        if (args.Error != null)
                        {
                            string message = args.Error.Message + "\n\n" + args.Error.StackTrace;
                            WriteErrorLog(message);
                            MessageBox.Show(args.Error.Message);
                            // The partly read data is dropped, so the serie counts as not read.
                            aktiveserie.samples.Clear();
                            aktiveserie.constituents.Clear();
                            if (command != null) command.Dispose();
                            connection.Close();
                            connection.Dispose();
                            wait = false;
                            return;
                        }
                        // The series view is refreshed only after a load without error.
                        OnProjectSeriesMouseUp(true);
                    };

                    worker.RunWorkerAsync();

                }
                else
                {
                    WaitGrid.Visibility = Visibility.Hidden;
                    wait = false;
                }
            }
            catch (Exception ex)
            {
                // Catches failures that happen before the worker starts, such as the connection
                // attempt or the serie lookup; here the message box also shows the stack trace.
                string message = ex.Message + "\n\n" + ex.StackTrace.ToString();
                WriteErrorLog(message);
                MessageBox.Show(ex.Message + "\n\n" + ex.StackTrace);
                WaitGrid.Visibility = Visibility.Hidden;
                wait = false;

            }
        }

        /// <summary>
        /// Replaces each of fourteen characters with an underscore: backslash, slash, dot, pipe,
        /// square brackets, braces, double and single quotes, percent, exclamation mark, question
        /// mark and plus. It then trims whitespace from the ends, so " Lot.A/B " becomes "Lot_A_B".
        /// Inner spaces stay, and a null input throws.
        /// </summary>
        private string CleanDBName(string inname)
        {
            return inname.Replace("\\", "_").Replace("/", "_").Replace(".", "_").Replace("|", "_").Replace("[", "_").Replace("]", "_").Replace("{", "_").Replace("}", "_").Replace("\"", "_").Replace("'", "_").Replace("%", "_").Replace("!", "_").Replace("?", "_").Replace("+", "_").Trim();
        }
        #endregion




        #region Validation Controls
        /// <summary>
        /// Returns to the view the result came from. vali is checked first, and predi with network
        /// is checked before predi alone, so network predictions go back to their own view. With
        /// neither flag set, nothing happens.
        /// </summary>
        private void OnValBack(object sender, RoutedEventArgs e)
        {
            if (vali) OnValidationOpen();
            else if (predi && network) OnNetPredictionOpen();
            else if (predi) OnPredictionOpen();
        }

        /// <summary>
        /// Opens the document menu for validation or prediction; when both flags are set,
        /// validation wins, the reverse of the order in OnValOptions.
        /// </summary>
        private void OnValDokument(object sender, RoutedEventArgs e)
        {
            if (vali)
            {
                var cm = (ContextMenu)FindResource("ValDataCM");
                cm.IsOpen = true;
            }
            else if (predi)
            {
                var cm = (ContextMenu)FindResource("PredictionCM");
                cm.IsOpen = true;
            }

        }

        /// <summary>
        /// Prediction wins here when both predi and vali are set.
        /// </summary>
        private void OnValOptions(object sender, RoutedEventArgs e)
        {
            if (predi)
            {
                var cm = (ContextMenu)FindResource("PredictOptionsCM");
                cm.IsOpen = true;
            }
            else if (vali)
            {
                var cm = (ContextMenu)FindResource("ValidateOptionsCM");
                cm.IsOpen = true;
            }

        }

        /// <summary>
        /// Hides prediction grid columns from index 2 on; the first two columns are never touched,
        /// and no column is made visible here.
        /// </summary>
        private void OnValOptions1(object sender, RoutedEventArgs e)
        {
            for (int i = 2; i < myPredictionData.Columns.Count; i++)
            {
                // A column stays visible only if its header has a line break and contains none of
                // "\r\ngH", "\r\nnH", "\r\nNeighb", "\r\nT2", "\r\nL" or "\r\nX". So
                // "Protein\r\nY" stays, while "Protein\r\nT2" and a header without a line break
                // are hidden. Contains matches anywhere, so "\r\nL" hides any header with a later
                // line that starts with L.
                if (!(myPredictionData.Columns.ElementAt(i).Header.ToString().Contains("\r\n") &&
                      !myPredictionData.Columns.ElementAt(i).Header.ToString().Contains("\r\ngH") &&
                      !myPredictionData.Columns.ElementAt(i).Header.ToString().Contains("\r\nnH") &&
                      !myPredictionData.Columns.ElementAt(i).Header.ToString().Contains("\r\nNeighb") &&
                      !myPredictionData.Columns.ElementAt(i).Header.ToString().Contains("\r\nT2") &&
                      !myPredictionData.Columns.ElementAt(i).Header.ToString().Contains("\r\nL")) ||
                   myPredictionData.Columns.ElementAt(i).Header.ToString().Contains("\r\nX")) myPredictionData.Columns[i].Visibility = Visibility.Hidden;
            }

        }
        /// <summary>
        /// Reverses OnValOptions1 by making every Hidden column visible; Collapsed columns are left
        /// as they are.
        /// </summary>
        private void OnValOptions2(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < myPredictionData.Columns.Count; i++)
                if (myPredictionData.Columns[i].Visibility == Visibility.Hidden)
                    myPredictionData.Columns[i].Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Saves scores as a new serie. With no PCA models, it passes to OnValOptions4 the PLS
        /// model whose index equals the selected row of myNewValidationData, or of myValidationData
        /// if the first has no selection. No PLS models or no selection means nothing happens.
        /// Otherwise only the first PCA model is used.
        /// </summary>
        private void OnValOptions3(object sender, RoutedEventArgs e)
        {
            if (newPCAModels.Count == 0)
            {
                if (!(newPLSModels.Count > 0)) return;
                if (myNewValidationData.SelectedIndex > -1) OnValOptions4(newPLSModels.ElementAt(myNewValidationData.SelectedIndex));
                else if (myValidationData.SelectedIndex > -1) OnValOptions4(newPLSModels.ElementAt(myValidationData.SelectedIndex));
                return;

            }


            Serie serie = new Serie();
            serie.Created = DateTime.Now;
            // The new serie's axis runs over factor numbers from 1 to the factor count, so 5
            // factors give Sw 1, Ew 5 and Nw 5.
            serie.Sw = 1;
            serie.Ew = newPCAModels.ElementAt(0).factors.Count;
            serie.Nw = newPCAModels.ElementAt(0).factors.Count;
            serie.Mn = newPCAModels.ElementAt(0).Mn;
            serie.Name = "PCA Scores";
            serie.Type = "PCA scores";
            serie.Source = newPCAModels[0].UID;
            // Source is the first PCA model's UID unless myPreListBtn reads "Compress", in which
            // case it is the active serie's name.
            if (myPreListBtn.Content.ToString() == "Compress") serie.Source = aktiveserie.Name;

            // Constituents and samples pass through Serializer.DeepClone before being added;
            // below, only each added sample's spectrum is replaced.
            for (int i = 0; i < aktiveserie.constituents.Count; i++)
            {

                serie.constituents.Add(Serializer.DeepClone(aktiveserie.constituents.ElementAt(i)));
            }

            foreach (var s in aktiveserie.samples)
            {

                serie.samples.Add(Serializer.DeepClone(s));
                // The sample just added is addressed as serie.Ns - 1, and that index also picks
                // its row of nmdl5.l_scores. With 3 factors, sample 0 gets [l_scores[0][0][0],
                // l_scores[0][1][0], l_scores[0][2][0]].
                serie.samples[serie.Ns - 1].Spect = new float[newPCAModels.ElementAt(0).factors.Count];

                for (int j = 0; j < newPCAModels.ElementAt(0).factors.Count; j++)
                    serie.samples[serie.Ns - 1].Spect[j] = nmdl5.l_scores[serie.Ns - 1][j][0];

            }

            // Sets up the dialog to ask for name, description and group, pre-filled from the
            // active serie, and lists the names of all project series. Rows r03 and r05 are set to
            // zero height, and the skip and start inputs are hidden.
            Question dlg = new Question();
            dlg.Title = "Enter information";
            dlg.SkipLbL.Content = "Name for sample set:";
            dlg.mySkip.Visibility = Visibility.Hidden;
            dlg.myName.Visibility = Visibility.Visible;
            dlg.myName.Focus();
            dlg.StartLbL.Content = "Description:";
            dlg.myStart.Visibility = Visibility.Hidden;
            dlg.myID.Visibility = Visibility.Visible;
            dlg.myID.Text = $"PCA scores from " + aktiveserie.Name;
            dlg.GroupLbL.Content = "Group:";
            dlg.GroupLbL.Visibility = Visibility.Visible;
            dlg.myGroup.Visibility = Visibility.Visible;
            dlg.myGroup.Text = aktiveserie.Group;
            dlg.myName.Text = $"{aktiveserie.Name} (PCA)";
            dlg.ListLbL.Visibility = Visibility.Visible;
            dlg.ListLbL.Content = "Series in project:";
            dlg.ListLbL.Margin = new Thickness(0, 10, 5, 5);
            dlg.myListSC.Visibility = Visibility.Visible;
            dlg.myListSC.Margin = new Thickness(0, 10, 5, 5);
            dlg.checkname = true;
            dlg.r03.Height = new GridLength(0);
            dlg.r05.Height = new GridLength(0);
            dlg.c0.Width = new GridLength(150);
            dlg.Width = 410;
            for (int i = 0; i < project.series.Count; i++)
            {
                dlg.myList.Children.Add(new TextBox()
                {
                    Text = project.series.ElementAt(i).Name,
                    BorderThickness = new Thickness(0)
                });
            }
            // Only a confirmed dialog adds the serie; it is appended to series and selected in
            // myProjectSeries.
            if (dlg.ShowDialog() == true)
            {
                serie.Name = dlg.name;
                serie.Description = dlg.id;
                serie.Group = dlg.myGroup.Text;
                series.Add(serie);
                myProjectSeries.SelectedItem = serie;
            }
            else
            {
                OnInformation("Saving scores to serie aborted.");
            }

            // This line runs on both branches, so after a cancel it follows the abort message.
            OnInformation("Saving scores to new sample set finished.");


        }

        /// <summary>
        /// PLS version of the PCA export in OnValOptions3, for the given model; Source here is
        /// always the active serie's name.
        /// </summary>
        private void OnValOptions4(PLSModel plsmodel)
        {
            Serie serie = new Serie();
            serie.Created = DateTime.Now;
            serie.Sw = 1;
            serie.Ew = plsmodel.factors.Count;
            serie.Nw = plsmodel.factors.Count;
            serie.Mn = plsmodel.Mn;
            serie.Name = "PLS Scores";
            serie.Type = "PLS scores";
            serie.Source = aktiveserie.Name;

            for (int i = 0; i < aktiveserie.constituents.Count; i++)
            {

                serie.constituents.Add(Serializer.DeepClone(aktiveserie.constituents.ElementAt(i)));
            }

            foreach (var s in aktiveserie.samples)
            {

                serie.samples.Add(Serializer.DeepClone(s));
                serie.samples[serie.Ns - 1].Spect = new float[plsmodel.factors.Count];
                // The factor index is the last one here: sample k takes nmdl.l_scores[k][0][j] for
                // each factor j, while the PCA export reads [k][j][0].
                for (int j = 0; j < plsmodel.factors.Count; j++)
                    serie.samples[serie.Ns - 1].Spect[j] = nmdl.l_scores[serie.Ns - 1][0][j];
            }

            Question dlg = new Question();
            dlg.Title = "Enter information";
            dlg.SkipLbL.Content = "Name for sample set:";
            dlg.mySkip.Visibility = Visibility.Hidden;
            dlg.myName.Visibility = Visibility.Visible;
            dlg.myName.Focus();
            dlg.StartLbL.Content = "Description:";
            dlg.myStart.Visibility = Visibility.Hidden;
            dlg.myID.Visibility = Visibility.Visible;
            dlg.myID.Text = $"PLS scores from " + aktiveserie.Name;
            dlg.GroupLbL.Content = "Group:";
            dlg.GroupLbL.Visibility = Visibility.Visible;
            dlg.myGroup.Visibility = Visibility.Visible;
            dlg.myGroup.Text = aktiveserie.Group;
            dlg.myName.Text = $"{aktiveserie.Name} (PLS)";
            dlg.ListLbL.Visibility = Visibility.Visible;
            dlg.ListLbL.Content = "Series in project:";
            dlg.ListLbL.Margin = new Thickness(0, 10, 5, 5);
            dlg.myListSC.Visibility = Visibility.Visible;
            dlg.myListSC.Margin = new Thickness(0, 10, 5, 5);
            dlg.checkname = true;
            dlg.r03.Height = new GridLength(0);
            dlg.r05.Height = new GridLength(0);
            dlg.c0.Width = new GridLength(150);
            dlg.Width = 410;
            for (int i = 0; i < project.series.Count; i++)
            {
                dlg.myList.Children.Add(new TextBox()
                {
                    Text = project.series.ElementAt(i).Name,
                    BorderThickness = new Thickness(0)
                });
            }
            // As in the PCA export, only a confirmed dialog adds and selects the serie, and the
            // finished message appears in both cases.
            if (dlg.ShowDialog() == true)
            {
                serie.Name = dlg.name;
                serie.Description = dlg.id;
                serie.Group = dlg.myGroup.Text;
                series.Add(serie);
                myProjectSeries.SelectedItem = serie;
            }
            else
            {
                OnInformation("Saving scores to serie aborted.");
            }

            OnInformation("Saving scores to new sample set finished.");


        }




        #endregion
    }

}

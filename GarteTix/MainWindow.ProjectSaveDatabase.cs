/*
 * Saves the in-memory project to a SQLite database: the project itself, its series, each series'
 * constituents and samples, and each sample's lab values and spectrum. The work runs on a
 * background thread while a wait overlay with two progress bars stays on screen. If connection
 * settings are missing, a reused Question dialog asks for them first. The worker creates any
 * missing tables, then walks project, series, constituents and samples. Each record is matched by
 * name within its parent and either inserted (with its generated id read back) or updated in
 * place. Progress is packed into one integer that the UI-thread handler unpacks into a sample bar
 * and a series bar.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using ClosedXML.Excel;
using Accord.Statistics;
using Accord.Neuro;
using Accord.Neuro.Learning;
using Accord.Neuro.Networks;
using MathNet.Numerics;
using System.Diagnostics;
using Accord.Statistics.Kernels;
using Accord.MachineLearning.VectorMachines;
using Accord.MachineLearning.VectorMachines.Learning;
using Accord.Statistics.Analysis;
using Accord.Statistics.Filters;
using Accord.MachineLearning;
using System.Data.SQLite;
using System.ComponentModel;
using System.Windows.Threading;
using Accord.Math;
using System.Windows.Markup;
using Microsoft.Win32;

namespace GarteTix
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow
    {
        #region database
        #region save
        /// <summary>
        /// Handler for the save-to-database command. It returns as soon as the worker is started,
        /// so the data is not yet written when it returns; the overlay stays visible until
        /// RunWorkerCompleted hides it.
        /// </summary>
        private void OnProjectSaveDB(object sender, RoutedEventArgs e)
        {
            // The overlay is shown before any connection prompt, so it is already visible behind
            // the dialog.
            WaitGrid.Visibility = Visibility.Visible;
            giftext.Text = "Writing project to database ...";
            // Any one empty setting triggers the prompt. The settings are fields that persist
            // across calls, so once a prompt has filled them, later saves reuse them without
            // asking.
            if ((host.Length < 1) || (database.Length < 1) || (user.Length < 1) || (password.Length < 1))
            {
                // The Question dialog is repurposed: its skip, start and group labels become
                // Hostname, User and Password, and the text boxes myName, myID and myGroup are
                // shown while mySkip and myStart are hidden.
                Question window = new Question();
                window.SkipLbL.Content = "Hostname: ";
                window.mySkip.Visibility = Visibility.Hidden;
                window.myName.Visibility = Visibility.Visible;
                // Host and user are prefilled and can be overwritten in the dialog.
                window.myName.Text = "localhost";
                window.StartLbL.Content = "User: ";
                window.myStart.Visibility = Visibility.Hidden;
                window.myID.Visibility = Visibility.Visible;
                window.myID.Text = "analyst";
                window.GroupLbL.Content = "Password: ";
                window.GroupLbL.Visibility = Visibility.Visible;
                // myGroup supplies the password value that is read back on confirm.
                window.myGroup.Visibility = Visibility.Visible;
                // Only an OK result (true) stores the entered values. On cancel the fields keep
                // whatever they held, possibly still empty, and the worker below still tries to
                // connect with them.
                if (window.ShowDialog() == true)
                {
                    // On confirm the database name is always set to this fixed value; it is not
                    // offered in the dialog, and any earlier database value is replaced.
                    database = "alligator";
                    host = window.myName.Text;
                    user = window.myID.Text;
                    password = window.myGroup.Text;
                }
            }
            // The database work runs on a BackgroundWorker so the UI thread stays responsive.
            // ProgressChanged and RunWorkerCompleted are raised back on the thread that called
            // RunWorkerAsync (here the UI thread), which is why those handlers can touch controls
            // directly.
            BackgroundWorker bw = new BackgroundWorker();
            // Must be true before ReportProgress is called; otherwise ReportProgress throws
            // InvalidOperationException.
            bw.WorkerReportsProgress = true;
            bw.DoWork += (object o, DoWorkEventArgs args) =>
            {
                // The sender is the worker itself, cast back so the loops can report progress
                // through it.
                BackgroundWorker complexWorker = o as BackgroundWorker;
                // Shared loop counters: i walks series, j walks constituents and then samples, and
                // k walks constituent positions for lab values.
                int i, j, k;
                try
                {
                    // DBConnection is obtained as one shared instance. Its settings are
                    // overwritten here with the current fields before connecting, so whatever a
                    // previous user of the instance left is replaced.
                    DBConnection connect = DBConnection.Instance();
                    connect.DatabaseName = database;
                    connect.Host = host;
                    connect.User = user;
                    connect.Password = password;
                    // If the connection cannot be made, nothing is written. The else branch only
                    // hides the overlay through the Dispatcher, since DoWork is not on the UI
                    // thread, and no message is shown.
                    if (connect.IsConnect())
                    {
                        // connect2 runs the standalone insert commands for labs and spectra, while
                        // command serves all lookups and upserts. Both use the same underlying
                        // connection.
                        SQLiteConnection connect2 = connect.Connection;
                        // In SQLite a column declared INTEGER and made the primary key aliases the
                        // rowid, so an insert that omits id gets a new id assigned. The upsert
                        // code below depends on this and reads the id back by name. IF NOT EXISTS
                        // lets repeated saves leave existing tables and their rows as they are.
                        string query = "CREATE TABLE IF NOT EXISTS `projects` (`id` INTEGER NOT NULL, `Name` varchar(250), `Description` varchar(250), `Mode` varchar(250), PRIMARY KEY (`id`));";
                        SQLiteCommand command = new SQLiteCommand(query, connect.Connection);
                        command.ExecuteNonQuery();
                        // One row per series. The code below identifies a series by projectID plus
                        // Name, and stores Created as the text its ToString returns.
                        command.CommandText = "CREATE TABLE IF NOT EXISTS `series` (`id` INTEGER NOT NULL, `projectID` int, `Name` varchar(250), `Description` varchar(250), `Group` varchar(250), `Created` DATE, `Ns` int, `Nc` int, `Mn` varchar(250), `Nw` int, `Sw` REAL, `Ew` REAL, `Dc` int, `xUnit` varchar(250), `yUnit` varchar(250), PRIMARY KEY (`id`));";
                        command.ExecuteNonQuery();
                        // Samples are identified below by projectID, serieID and Name; Position,
                        // Selected and Deleted are taken from the in-memory sample.
                        command.CommandText = "CREATE TABLE IF NOT EXISTS `samples` (`id` INTEGER NOT NULL, `projectID` int, `serieID` int, `Position` int, `Name` varchar(250), `Description` varchar(250), `DateTime` DATE, `Code` varchar(11), `Sn` varchar(250), `Selected` BOOL, `Deleted` BOOL, PRIMARY KEY (`id`) );";
                        command.ExecuteNonQuery();
                        command.CommandText = "CREATE TABLE IF NOT EXISTS `constituents` (`id` INTEGER NOT NULL, `projectID` int, `serieID` int, `Position` int, `Name` varchar(250), `Unit` varchar(250), PRIMARY KEY (`id`));";
                        command.ExecuteNonQuery();
                        // labs holds one value per sample and constituent position. spectra holds
                        // one binary blob per sample.
                        command.CommandText = "CREATE TABLE IF NOT EXISTS `labs` (`id` INTEGER NOT NULL, `projectID` int, `serieID` int, `sampleID` int, `Position` int, `Value` REAL, PRIMARY KEY (`id`));";
                        command.ExecuteNonQuery();
                        command.CommandText = "CREATE TABLE IF NOT EXISTS `spectra` (`id` INTEGER NOT NULL, `projectID` int, `serieID` int, `sampleID` int, `Spectrum` BLOB, PRIMARY KEY (`id`));";
                        command.ExecuteNonQuery();
                        // The defaults, modelsets and models tables are only created here; this
                        // save writes no rows to them.
                        command.CommandText = "CREATE TABLE IF NOT EXISTS `defaults` (`id` INTEGER NOT NULL, `projectID` int, `Name` varchar(250), `Description` varchar(250), `ScatterCorrection` int, `Der0` int, `Der1` int, `Der2` int, `Der3` int, `Der4` int, `Rf` int, `MaxFactors` int, `SkipFactors` int,  `NoSamples` int, `OutlierPasses` int, `CVType` int, `CVFactors` int, `MissingValue` REAL, PRIMARY KEY (`id`));";
                        command.ExecuteNonQuery();
                        command.CommandText = "CREATE TABLE IF NOT EXISTS `modelsets` (`id` INTEGER NOT NULL, `projectID` int, `Name` varchar(250), `Description` varchar(250), `Group` varchar(250), `Created` DATE, `Nc` int, `Mn` varchar(250), PRIMARY KEY (`id`));";
                        command.ExecuteNonQuery();
                        command.CommandText = "CREATE TABLE IF NOT EXISTS `models` (`id` INTEGER NOT NULL, `projectID` int, `Name` varchar(250), `Description` varchar(250), `Group` varchar(250), `Created` DATE, `Nc` int, `Mn` varchar(250), PRIMARY KEY (`id`));";
                        command.ExecuteNonQuery();
                        // A project is identified by its Name, and this lookup decides between
                        // insert and update. If several rows share the name, the while loop keeps
                        // the id of the last one read.
                        command.CommandText = "Select id, Name from `projects` where Name = @name;";
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@name", project.Name);
                        SQLiteDataReader dataReader = command.ExecuteReader();
                        bool found = false;
                        // The project id is kept as a string and passed as a parameter value to
                        // every following query.
                        string saveprojectID = "";
                        while (dataReader.Read())
                        {
                            found = true;
                            saveprojectID = dataReader[0].ToString();
                        }
                        dataReader.Close();
                        // New project: insert it, then select again by name to learn the id SQLite
                        // assigned, since the insert here does not return it.
                        if (!found)
                        {
                            command.CommandText = "INSERT INTO `projects` (Name, Description, Mode) ";
                            command.CommandText += " VALUES (@name, @description, @mode)";
                            command.Parameters.Clear();
                            command.Parameters.AddWithValue("@name", project.Name);
                            command.Parameters.AddWithValue("@description", project.Description);
                            command.Parameters.AddWithValue("@mode", project.Mode);
                            command.ExecuteNonQuery();
                            command.CommandText = "Select id, Name from `projects` where Name = @name;";
                            command.Parameters.Clear();
                            command.Parameters.AddWithValue("@name", project.Name);
                            // Reads back the freshly inserted row so saveprojectID is filled
                            // before any series refers to it.
                            dataReader = command.ExecuteReader();
                            found = false;
                            while (dataReader.Read())
                            {
                                found = true;
                                saveprojectID = dataReader[0].ToString();
                            }
                            dataReader.Close();
                        }
                        else
                        {
                            // Name is both set and matched, so in effect only Description and Mode
                            // change, and the id already in saveprojectID stays valid.
                            command.CommandText = "UPDATE `projects` SET Name = @name, Description = @description, Mode= @mode WHERE Name = @name";
                            command.Parameters.Clear();
                            command.Parameters.AddWithValue("@name", project.Name);
                            command.Parameters.AddWithValue("@description", project.Description);
                            command.Parameters.AddWithValue("@mode", project.Mode);
                            command.ExecuteNonQuery();
                        }
                        // Series are saved in collection order, each followed by its constituents
                        // and then its samples, so a series' id is known before its children are
                        // written.
                        for (i = 0; i < series.Count; i++)
                        {
                            // Reports series progress before each series as (i+1)*100000 with a
                            // sample part of 0. For example, the third series (i=2) reports
                            // 300000, which the handler reads as sample 0 of series 3.
                            complexWorker.ReportProgress((i + 1) * 100000);
                            // A series is identified by Name within the project, so a series
                            // renamed in memory gets a new row on the next save instead of
                            // updating its old one.
                            command.CommandText = "Select id, projectID, Name from `series` WHERE projectID = @projectID AND Name = @name;";
                            command.Parameters.Clear();
                            command.Parameters.AddWithValue("@projectID", saveprojectID);
                            command.Parameters.AddWithValue("@name", series.ElementAt(i).Name);
                            dataReader = command.ExecuteReader();
                            found = false;
                            // serieID is reset for each series and filled either by this lookup or
                            // by the re-read after insert.
                            string serieID = "";
                            while (dataReader.Read())
                            {
                                found = true;
                                serieID = dataReader[0].ToString();
                            }
                            dataReader.Close();
                            // Same insert-then-reselect pattern as for the project, scoped to
                            // saveprojectID.
                            if (!found)
                            {
                                command.CommandText = "INSERT INTO `series` (`projectID`, `Name`, `Description`, `Group`, `Created`, `Ns`, `Nc`, `Mn`, `Nw`, `Sw`, `Ew`, `Dc`, `xUnit`, `yUnit`) ";
                                command.CommandText += " VALUES (@projectID, @name, @description, @group, @created, @ns, @nc, @mn, @nw, @sw, @ew, @dc, @xunit, @yunit)";
                                command.Parameters.Clear();
                                command.Parameters.AddWithValue("@projectID", saveprojectID);
                                command.Parameters.AddWithValue("@name", series.ElementAt(i).Name);
                                command.Parameters.AddWithValue("@description", series.ElementAt(i).Description);
                                command.Parameters.AddWithValue("@group", series.ElementAt(i).Group);
                                command.Parameters.AddWithValue("@created", series.ElementAt(i).Created.ToString());
                                command.Parameters.AddWithValue("@ns", series.ElementAt(i).Ns);
                                command.Parameters.AddWithValue("@nc", series.ElementAt(i).Nc);
                                command.Parameters.AddWithValue("@mn", series.ElementAt(i).Mn);
                                command.Parameters.AddWithValue("@nw", series.ElementAt(i).Nw);
                                command.Parameters.AddWithValue("@sw", series.ElementAt(i).Sw);
                                command.Parameters.AddWithValue("@ew", series.ElementAt(i).Ew);
                                command.Parameters.AddWithValue("@dc", series.ElementAt(i).Dc);
                                command.Parameters.AddWithValue("@xunit", series.ElementAt(i).xUnit);
                                command.Parameters.AddWithValue("@yunit", series.ElementAt(i).yUnit);
                                command.ExecuteNonQuery();
                                command.CommandText = "Select `id`, `projectID`, `Name` from `series` WHERE projectID = @projectID AND Name = @name;";
                                command.Parameters.Clear();
                                command.Parameters.AddWithValue("@projectID", saveprojectID);
                                command.Parameters.AddWithValue("@name", series.ElementAt(i).Name);
                                dataReader = command.ExecuteReader();
                                found = false;
                                while (dataReader.Read())
                                {
                                    found = true;
                                    serieID = dataReader[0].ToString();
                                }
                                dataReader.Close();
                            }
                            else
                            {
                                // Matched on id as well as name and project, so exactly the row
                                // found by the lookup is updated.
                                command.CommandText = "UPDATE `series` SET `projectID` = @projectID, `Name` = @name, `Description` = @description, `Group` = @group, `Created` = @created, `Ns` = @ns, `Nc` = @nc, `Mn` = @mn, `Nw` = @nw, `Sw` = @sw, `Ew` = @ew, `Dc` = @dc, `xUnit` = @xunit, `yUnit` = @yunit  WHERE `Name` = @name AND `projectID` = @projectID AND `id` = @serieID";
                                command.Parameters.Clear();
                                command.Parameters.AddWithValue("@projectID", saveprojectID);
                                command.Parameters.AddWithValue("@name", series.ElementAt(i).Name);
                                command.Parameters.AddWithValue("@description", series.ElementAt(i).Description);
                                command.Parameters.AddWithValue("@group", series.ElementAt(i).Group);
                                command.Parameters.AddWithValue("@created", series.ElementAt(i).Created.ToString());
                                command.Parameters.AddWithValue("@ns", series.ElementAt(i).Ns);
                                command.Parameters.AddWithValue("@nc", series.ElementAt(i).Nc);
                                command.Parameters.AddWithValue("@mn", series.ElementAt(i).Mn);
                                command.Parameters.AddWithValue("@nw", series.ElementAt(i).Nw);
                                command.Parameters.AddWithValue("@sw", series.ElementAt(i).Sw);
                                command.Parameters.AddWithValue("@ew", series.ElementAt(i).Ew);
                                command.Parameters.AddWithValue("@dc", series.ElementAt(i).Dc);
                                command.Parameters.AddWithValue("@xunit", series.ElementAt(i).xUnit);
                                command.Parameters.AddWithValue("@yunit", series.ElementAt(i).yUnit);
                                command.Parameters.AddWithValue("@serieID", serieID);
                                command.ExecuteNonQuery();
                            }
                            // Constituents are written before samples. Their Position column comes
                            // from Pos, while the lab values below are stored by the loop index k
                            // over this same list.
                            for (j = 0; j < series.ElementAt(i).constituents.Count; j++)
                            {
                                // Lookup by name within the series decides between insert and
                                // update for each constituent.
                                command.CommandText = "Select `id`, `projectID`, `serieID`, `Name` from `constituents` WHERE projectID = @projectID AND serieID = @serieID AND Name = @name;";
                                command.Parameters.Clear();
                                command.Parameters.AddWithValue("@projectID", saveprojectID);
                                command.Parameters.AddWithValue("@serieID", serieID);
                                command.Parameters.AddWithValue("@name", series.ElementAt(i).constituents.ElementAt(j).Name);
                                dataReader = command.ExecuteReader();
                                found = false;
                                string constiID = "";
                                while (dataReader.Read())
                                {
                                    found = true;
                                    constiID = dataReader[0].ToString();
                                }
                                dataReader.Close();
                                // New constituent: insert it and read back its id by the same name
                                // lookup.
                                if (!found)
                                {
                                    command.CommandText = "INSERT INTO `constituents` (`projectID`, `serieID`, `Position`, `Name`, `Unit`) ";
                                    command.CommandText += " VALUES (@projectID, @serieID, @position, @name, @unit)";
                                    command.Parameters.Clear();
                                    command.Parameters.AddWithValue("@projectID", saveprojectID);
                                    command.Parameters.AddWithValue("@serieID", serieID);
                                    command.Parameters.AddWithValue("@position", series.ElementAt(i).constituents.ElementAt(j).Pos);
                                    command.Parameters.AddWithValue("@name", series.ElementAt(i).constituents.ElementAt(j).Name);
                                    command.Parameters.AddWithValue("@unit", series.ElementAt(i).constituents.ElementAt(j).Unit);
                                    command.ExecuteNonQuery();
                                    command.CommandText = "Select `id`, `projectID`, `serieID`, `Name` from `constituents` WHERE projectID = @projectID AND serieID = @serieID AND Name = @name;";
                                    command.Parameters.Clear();
                                    command.Parameters.AddWithValue("@projectID", saveprojectID);
                                    command.Parameters.AddWithValue("@serieID", serieID);
                                    command.Parameters.AddWithValue("@name", series.ElementAt(i).constituents.ElementAt(j).Name);
                                    dataReader = command.ExecuteReader();
                                    found = false;
                                    while (dataReader.Read())
                                    {
                                        found = true;
                                        constiID = dataReader[0].ToString();
                                    }
                                    dataReader.Close();
                                }
                                else
                                {
                                    // Update matched on id, name, project and series, so only the
                                    // row found above changes.
                                    command.CommandText = "UPDATE `constituents` SET `projectID` = @projectID, `serieID` = @serieID, `Position` = @position, `Name` = @name, `Unit` = @unit WHERE `Name` = @name AND `projectID` = @projectID AND `serieID` = @serieID AND `id` = @constiID";
                                    command.Parameters.Clear();
                                    command.Parameters.AddWithValue("@projectID", saveprojectID);
                                    command.Parameters.AddWithValue("@serieID", serieID);
                                    command.Parameters.AddWithValue("@position", series.ElementAt(i).constituents.ElementAt(j).Pos);
                                    command.Parameters.AddWithValue("@name", series.ElementAt(i).constituents.ElementAt(j).Name);
                                    command.Parameters.AddWithValue("@unit", series.ElementAt(i).constituents.ElementAt(j).Unit);
                                    command.Parameters.AddWithValue("@constiID", constiID);
                                    command.ExecuteNonQuery();
                                }
                            }
                            // For each sample: look it up by name within the series. A new sample
                            // also gets its lab values and spectrum inserted; an existing one gets
                            // its lab rows updated or added.
                            for (j = 0; j < series.ElementAt(i).samples.Count; j++)
                            {
                                // Packs series and sample into one value. For example, i=2, j=4
                                // gives 300005, decoded as sample 5 of series 3. Decoding stays
                                // correct only while j+1 is below 100000.
                                complexWorker.ReportProgress((i + 1) * 100000 + (j + 1));
                                command.CommandText = "Select `id`, `projectID`, `serieID`, `Name` from `samples` WHERE projectID = @projectID AND serieID = @serieID AND Name = @name;";
                                command.Parameters.Clear();
                                command.Parameters.AddWithValue("@projectID", saveprojectID);
                                command.Parameters.AddWithValue("@serieID", serieID);
                                command.Parameters.AddWithValue("@name", series.ElementAt(i).samples.ElementAt(j).Name);
                                dataReader = command.ExecuteReader();
                                found = false;
                                string sampleID = "";
                                while (dataReader.Read())
                                {
                                    found = true;
                                    sampleID = dataReader[0].ToString();
                                }
                                dataReader.Close();
                                // Not found: insert the sample, read back its id, then write its
                                // lab values and spectrum under that id.
                                if (!found)
                                {
                                    command.CommandText = "INSERT INTO `samples` (`projectID`, `serieID`, `Position`, `Name`, `Description`, `DateTime`, `Code`, `Sn`, `Selected`, `Deleted`) ";
                                    command.CommandText += " VALUES (@projectID, @serieID, @position, @name, @description, @datetime, @code, @sn, @selected, @deleted)";
                                    command.Parameters.Clear();
                                    command.Parameters.AddWithValue("@projectID", saveprojectID);
                                    command.Parameters.AddWithValue("@serieID", serieID);
                                    command.Parameters.AddWithValue("@position", series.ElementAt(i).samples.ElementAt(j).Position);
                                    command.Parameters.AddWithValue("@name", series.ElementAt(i).samples.ElementAt(j).Name);
                                    // The sample's Id property is written into the Description
                                    // column, here and in the update branch alike.
                                    command.Parameters.AddWithValue("@description", series.ElementAt(i).samples.ElementAt(j).Id);
                                    command.Parameters.AddWithValue("@datetime", series.ElementAt(i).samples.ElementAt(j).Datetime.ToString());
                                    command.Parameters.AddWithValue("@code", series.ElementAt(i).samples.ElementAt(j).Code);
                                    command.Parameters.AddWithValue("@sn", series.ElementAt(i).samples.ElementAt(j).Sn);
                                    command.Parameters.AddWithValue("@selected", series.ElementAt(i).samples.ElementAt(j).Selected);
                                    command.Parameters.AddWithValue("@deleted", series.ElementAt(i).samples.ElementAt(j).Deleted);
                                    command.ExecuteNonQuery();
                                    // The re-read fills sampleID, which the labs and spectra rows
                                    // below depend on.
                                    command.CommandText = "Select `id`, `projectID`, `serieID`, `Name` from `samples` WHERE projectID = @projectID AND serieID = @serieID AND Name = @name;";
                                    command.Parameters.Clear();
                                    command.Parameters.AddWithValue("@projectID", saveprojectID);
                                    command.Parameters.AddWithValue("@serieID", serieID);
                                    command.Parameters.AddWithValue("@name", series.ElementAt(i).samples.ElementAt(j).Name);
                                    dataReader = command.ExecuteReader();
                                    found = false;
                                    while (dataReader.Read())
                                    {
                                        found = true;
                                        sampleID = dataReader[0].ToString();
                                    }
                                    dataReader.Close();
                                    // Labs and spectrum rows use separate commands on connect2,
                                    // leaving command's text and parameters untouched.
                                    SQLiteCommand sqliteDatabaseCommand = null;
                                    // Lab must have at least constituents.Count entries because
                                    // Lab[k] is read by constituent index. A shorter array throws,
                                    // and the catch below then ends the whole save.
                                    for (k = 0; k < series.ElementAt(i).constituents.Count; k++)
                                    {
                                        // For a new sample, values whose magnitude is 0.00001 or
                                        // less are not stored, so 0.0 or 0.000005 leave no labs
                                        // row. The update branch below writes every value, zero
                                        // included.
                                        if (Math.Abs(series.ElementAt(i).samples.ElementAt(j).Lab[k]) > 0.00001)
                                        {
                                            sqliteDatabaseCommand = new SQLiteCommand("insert into `labs` (`projectID`, `serieID`, `sampleID`, `Position`, `Value`) values (@1, @2, @3, @4, @5)", connect2);
                                            sqliteDatabaseCommand.Parameters.Add("@1", System.Data.DbType.Int32).Value = saveprojectID;
                                            sqliteDatabaseCommand.Parameters.Add("@2", System.Data.DbType.Int32).Value = serieID;
                                            sqliteDatabaseCommand.Parameters.Add("@3", System.Data.DbType.Int32).Value = sampleID;
                                            sqliteDatabaseCommand.Parameters.Add("@4", System.Data.DbType.Int32).Value = k;
                                            sqliteDatabaseCommand.Parameters.Add("@5", System.Data.DbType.String).Value = series.ElementAt(i).samples.ElementAt(j).Lab[k];
                                            sqliteDatabaseCommand.ExecuteNonQuery();
                                        }
                                    }
                                    // The spectrum buffer holds Nw four-byte values, so Nw=1000
                                    // gives 4000 bytes. Buffer.BlockCopy copies raw bytes from
                                    // Spect, which must be a primitive array at least that many
                                    // bytes long or it throws ArgumentException.
                                    byte[] spectrumBytes = new byte[series.ElementAt(i).Nw * 4];
                                    Buffer.BlockCopy(series.ElementAt(i).samples.ElementAt(j).Spect, 0, spectrumBytes, 0, spectrumBytes.Length);
                                    // One spectra row is written per newly inserted sample. The
                                    // update branch writes no spectrum, so an existing sample's
                                    // stored spectrum is left as it was.
                                    sqliteDatabaseCommand = new SQLiteCommand("insert into `spectra` (`projectID`, `serieID`, `sampleID`, `Spectrum`) values (@1, @2, @3, @4)", connect2);
                                    sqliteDatabaseCommand.Parameters.Add("@1", System.Data.DbType.Int32).Value = saveprojectID;
                                    sqliteDatabaseCommand.Parameters.Add("@2", System.Data.DbType.Int32).Value = serieID;
                                    sqliteDatabaseCommand.Parameters.Add("@3", System.Data.DbType.Int32).Value = sampleID;
                                    sqliteDatabaseCommand.Parameters.Add("@4", System.Data.DbType.Binary).Value = spectrumBytes;
                                    sqliteDatabaseCommand.ExecuteNonQuery();
                                }
                                else
                                {
                                    // Update matched by id within project and series; Name is set
                                    // to the same value it was found by.
                                    command.CommandText = "UPDATE `samples` SET `projectID` = @projectID, `serieID` = @serieID, `Position` = @position, `Name` = @name, `Description` = @description, `DateTime` = @datetime, `Code` = @code, `Sn` = @sn, `Selected` = @selected, `Deleted` = @deleted WHERE `projectID` = @projectID AND `serieID` = @serieID AND `id` = @sampleID;";
                                    command.Parameters.Clear();
                                    command.Parameters.AddWithValue("@projectID", saveprojectID);
                                    command.Parameters.AddWithValue("@serieID", serieID);
                                    command.Parameters.AddWithValue("@position", series.ElementAt(i).samples.ElementAt(j).Position);
                                    command.Parameters.AddWithValue("@name", series.ElementAt(i).samples.ElementAt(j).Name);
                                    command.Parameters.AddWithValue("@description", series.ElementAt(i).samples.ElementAt(j).Id);
                                    command.Parameters.AddWithValue("@datetime", series.ElementAt(i).samples.ElementAt(j).Datetime.ToString());
                                    command.Parameters.AddWithValue("@code", series.ElementAt(i).samples.ElementAt(j).Code);
                                    command.Parameters.AddWithValue("@sn", series.ElementAt(i).samples.ElementAt(j).Sn);
                                    command.Parameters.AddWithValue("@selected", series.ElementAt(i).samples.ElementAt(j).Selected);
                                    command.Parameters.AddWithValue("@deleted", series.ElementAt(i).samples.ElementAt(j).Deleted);
                                    command.Parameters.AddWithValue("@sampleID", sampleID);
                                    command.ExecuteNonQuery();
                                    // For an existing sample, each constituent's lab row is looked
                                    // up by Position k. Found rows are updated and missing ones
                                    // inserted, so afterwards every position from 0 to
                                    // constituents.Count-1 has a row.
                                    for (k = 0; k < series.ElementAt(i).constituents.Count; k++)
                                    {
                                        string x = "";
                                        // Lookup key is project, series, sample and position; the
                                        // id read into x is not part of the update's match.
                                        command.CommandText = "Select `id`,`projectID`, `serieID`, `sampleID`, `Position` from `labs` where `projectID` = @projectID and `serieID` = @serieID and `sampleID` = @sampleID and `Position` = @position;";
                                        command.Parameters.Clear();
                                        command.Parameters.AddWithValue("@projectID", saveprojectID);
                                        command.Parameters.AddWithValue("@serieID", serieID);
                                        command.Parameters.AddWithValue("@sampleID", sampleID);
                                        command.Parameters.AddWithValue("@position", k);
                                        dataReader = command.ExecuteReader();
                                        found = false;
                                        while (dataReader.Read())
                                        {
                                            x = dataReader[0].ToString();
                                            found = true;
                                        }
                                        dataReader.Close();
                                        // When a row exists it is updated by the same four keys;
                                        // otherwise a new row with this value is inserted.
                                        if (found)
                                        {
                                            command.CommandText = "UPDATE `labs` SET `projectID` = @projectID, `serieID` = @serieID, `sampleID` = @sampleID, `Position` = @position, `Value` = @value WHERE  `projectID` = @projectID AND `serieID` = @serieID AND `sampleID` = @sampleID AND `Position` = @position;";
                                            command.Parameters.Clear();
                                            command.Parameters.AddWithValue("@projectID", saveprojectID);
                                            command.Parameters.AddWithValue("@serieID", serieID);
                                            command.Parameters.AddWithValue("@sampleID", sampleID);
                                            command.Parameters.AddWithValue("@position", k);
                                            command.Parameters.AddWithValue("@value", series.ElementAt(i).samples.ElementAt(j).Lab[k]);
                                            command.ExecuteNonQuery();
                                        }
                                        else
                                        {
                                            command.CommandText = "INSERT into `labs` (`projectID`, `serieID`, `sampleID`, `Position`, `Value`) VALUES (@projectID, @serieID, @sampleID, @position, @value);";
                                            command.Parameters.Clear();
                                            command.Parameters.AddWithValue("@projectID", saveprojectID);
                                            command.Parameters.AddWithValue("@serieID", serieID);
                                            command.Parameters.AddWithValue("@sampleID", sampleID);
                                            command.Parameters.AddWithValue("@position", k);
                                            command.Parameters.AddWithValue("@value", series.ElementAt(i).samples.ElementAt(j).Lab[k]);
                                            command.ExecuteNonQuery();
                                        }
                                    }
                                }
                            }
                        }
                        // Reached only after every series has been written. It disposes the shared
                        // command, then closes and disposes the SQLiteConnection, then closes the
                        // DBConnection wrapper.
                        if (command != null) command.Dispose();
                        connect2.Close();
                        connect2.Dispose();
                        connect.Close();
                    }
                    else WaitGrid.Dispatcher.Invoke((Action)delegate { WaitGrid.Visibility = Visibility.Hidden; });
                }
                catch (Exception ex)
                {
                    // Any exception from the connection, the SQL or the array copies lands here,
                    // and the remaining series and samples are skipped. The message and stack
                    // trace are written to the error log and shown in a message box from the
                    // worker thread. Because the exception is caught, RunWorkerCompleted still
                    // runs with no Error set and hides the overlay.
                    string text = ex.Message + "\n\n" + ex.StackTrace.ToString();
                    WriteErrorLog(text);
                    System.Windows.MessageBox.Show(ex.Message + "\n\n" + ex.StackTrace);
                }
            };
            // Runs on the UI thread and decodes the packed value from ReportProgress into the two
            // bars.
            bw.ProgressChanged += (object o, ProgressChangedEventArgs args) => {
                int call = args.ProgressPercentage;
                // The remainder after dividing by 100000 is the 1-based sample number within the
                // current series, for example 5 for 300005.
                gifpb1.Value = call % 100000;
                // call/100000 - 1 is the 0-based series index, for example 2 for 300005. The
                // sample bar's maximum is that series' sample count.
                gifpb1.Maximum = series.ElementAt(call / 100000 - 1).samples.Count;
                // The quotient is the 1-based series number, for example 3 for 300005, out of
                // series.Count.
                gifpb2.Value = call / 100000;
                gifpb2.Maximum = series.Count;
            };
            // Runs on the UI thread after DoWork ends, whether the save succeeded, found no
            // connection, or caught an exception.
            bw.RunWorkerCompleted += (object o, RunWorkerCompletedEventArgs args) => {
                // Clears the shared wait flag and hides the overlay that was shown at the start of
                // the handler.
                wait = false;
                WaitGrid.Visibility = Visibility.Hidden;
            };
            // Starts DoWork on a thread-pool thread; the handler returns right after this call.
            bw.RunWorkerAsync();
        }
        #endregion
        #endregion
    }
}

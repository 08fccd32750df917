/*
 * Loads stored measurement results and project data from SQLite for the main window. OpenDiagDB
 * opens a results file, runs one query per test kind and returns the rows as fixed-width string
 * arrays with formatted numbers. OnContinue reads the project id from the checked radio button in
 * PSstack, adds that project's record to projects and passes the id to ReadProject. ReadProject
 * queries the project's series on the shared connection, reads them on a BackgroundWorker into
 * project.series, then closes that connection and calls OnProjectRead on the UI thread.
 */
namespace GarteTix
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data.SQLite;
    using System.Windows;
    using System.Windows.Controls;

    public partial class MainWindow
    {

        /// <summary>
        /// Returns result rows from filename, matched by its extension case-insensitively; only a
        /// name ending in .sqlitedb is read, and any other name gives an empty list. count caps
        /// each of the six queries separately, so up to six times count rows come back, grouped by
        /// query in the order below and newest first within a group, not sorted overall. A null
        /// filename throws from ToLower before any try block, so it reaches the caller.
        /// </summary>
        private List<string[]> OpenDiagDB(string filename, int count, bool flag)
        {
            // Each entry is a string[10]: 0 Sn, 1 Date, 2 Name, 3 Desc, 4 a type tag, 5-9 the
            // test's formatted values; slots a query does not fill stay null.
            List<string[]> dbResults = new List<string[]>();
            if (filename.ToLower().EndsWith(".mysql"))
            {
            }
            else if (filename.ToLower().EndsWith(".sqlitedb"))
            {
                try
                {
                    bool anyRowsRead = false;
                    DateTime now = DateTime.Now;

                    SQLiteConnection sqliteConnection = new SQLiteConnection();
                    SQLiteDataReader sqliteDataReader = null;
                    SQLiteCommand sqliteCommand = null;
                    try
                    {
                        sqliteConnection.ConnectionString = "Data Source=" + filename + ";journal_mode=WAL;";
                        sqliteConnection.Open();
                        sqliteCommand = new SQLiteCommand(sqliteConnection);

                        // Read from energy test
                        sqliteCommand.CommandText = "SELECT `Sn`,`Date`,`Name`,`Desc`,`Ave`,`Max`,`Min`,`Dark` FROM `energy_results` Order by Date DESC Limit " + count.ToString();
                        // count is concatenated into every LIMIT clause: a count of 0 gives no
                        // rows from any query and ends in the warning below, and in SQLite a
                        // negative LIMIT means no bound.
                        sqliteDataReader = sqliteCommand.ExecuteReader();
                        if (sqliteDataReader.HasRows)
                        {
                            while (sqliteDataReader.Read())
                            {
                                // Energy rows fill slots 5-8 with N0 values, rounded to whole
                                // numbers with the current culture's group separator, e.g. 12345.6
                                // becomes 12,346 under en-US; slot 9 stays null.
                                string[] oneResult = new string[10];

                                oneResult[0] = sqliteDataReader.GetString(0); // Sn
                                oneResult[1] = sqliteDataReader.GetString(1); // Date
                                oneResult[2] = sqliteDataReader.GetString(2); // Name
                                oneResult[3] = sqliteDataReader.GetString(3); // Desc
                                oneResult[4] = "1)";// Type: energy
                                oneResult[5] = sqliteDataReader.GetDouble(4).ToString("N0");  // Ave
                                oneResult[6] = sqliteDataReader.GetDouble(5).ToString("N0");  // Max
                                oneResult[7] = sqliteDataReader.GetDouble(6).ToString("N0");  // Min
                                oneResult[8] = sqliteDataReader.GetDouble(7).ToString("N0");  // Dark

                                dbResults.Add(oneResult);
                                // anyRowsRead records whether any query returned a row. It drives the
                                // single "no data" warning below.
                                anyRowsRead = true;
                            }
                        }
                        // Each reader is closed before the same command gets new CommandText and
                        // is executed again.
                        sqliteDataReader.Close();

                        // Read from distance test
                        sqliteCommand.CommandText = "SELECT `Sn`,`Date`,`Name`,`Desc`,`Error` FROM `accuracy_results` where `Desc` != '' and `Name` = 'accuracy' Order by Date DESC Limit " + count.ToString();
                        // Accuracy rows skip an empty Desc and need Name exactly 'accuracy'; the
                        // error goes to slot 5 with three decimals, e.g. 0.12345 becomes 0.123,
                        // and slots 6-9 stay null.
                        sqliteDataReader = sqliteCommand.ExecuteReader();
                        if (sqliteDataReader.HasRows)
                        {
                            while (sqliteDataReader.Read())
                            {
                                string[] oneResult = new string[10];

                                oneResult[0] = sqliteDataReader.GetString(0); // Sn
                                oneResult[1] = sqliteDataReader.GetString(1); // Date
                                oneResult[2] = sqliteDataReader.GetString(2); // Name
                                oneResult[3] = sqliteDataReader.GetString(3); // Desc
                                oneResult[4] = "2)";// Type: distance
                                oneResult[5] = sqliteDataReader.GetDouble(4).ToString("N3");  // Error

                                dbResults.Add(oneResult);
                                anyRowsRead = true;
                            }
                        }
                        sqliteDataReader.Close();

                        // Read from WL POS test
                        sqliteCommand.CommandText = "SELECT `Sn`,`Date`,`Name`,`Desc`,`WL1260`,`WL1534`,`WL1681`,`WL1935`,`Error` FROM `accuracy_results` where `Desc` != '' and `Name` = 'wl pos' Order by Date DESC Limit " + count.ToString();
                        // Same table with Name 'wl pos': four wavelength values and the error fill
                        // slots 5-9 with two decimals, the only query that fills all ten slots.
                        sqliteDataReader = sqliteCommand.ExecuteReader();
                        if (sqliteDataReader.HasRows)
                        {
                            while (sqliteDataReader.Read())
                            {
                                string[] oneResult = new string[10];

                                oneResult[0] = sqliteDataReader.GetString(0); // Sn
                                oneResult[1] = sqliteDataReader.GetString(1); // Date
                                oneResult[2] = sqliteDataReader.GetString(2); // Name
                                oneResult[3] = sqliteDataReader.GetString(3); // Desc
                                oneResult[4] = "3)";// Type: wl pos
                                oneResult[5] = sqliteDataReader.GetDouble(4).ToString("N2");  // 1260
                                oneResult[6] = sqliteDataReader.GetDouble(5).ToString("N2");  // 1534
                                oneResult[7] = sqliteDataReader.GetDouble(6).ToString("N2");  // 1681
                                oneResult[8] = sqliteDataReader.GetDouble(7).ToString("N2");  // 1935
                                oneResult[9] = sqliteDataReader.GetDouble(8).ToString("N2");  // Error

                                dbResults.Add(oneResult);
                                anyRowsRead = true;
                            }
                        }
                        sqliteDataReader.Close();

                        // Read from noise test
                        sqliteCommand.CommandText = "SELECT `Sn`,`Date`,`Name`,`Desc`,`RMS`,`bias`,`RMSC` FROM `noise_results` where Desc != '' and `Name` = 'noise' Order by Date DESC Limit " + count.ToString();
                        // The three noise queries differ only in the Name they match and all tag
                        // slot 4 with 4), so slot 2 is what tells noise, abs-noise and p2p-noise
                        // apart; slots 8 and 9 stay null.
                        sqliteDataReader = sqliteCommand.ExecuteReader();
                        if (sqliteDataReader.HasRows)
                        {
                            while (sqliteDataReader.Read())
                            {
                                string[] oneResult = new string[10];

                                oneResult[0] = sqliteDataReader.GetString(0); // Sn
                                oneResult[1] = sqliteDataReader.GetString(1); // Date
                                oneResult[2] = sqliteDataReader.GetString(2); // Name
                                oneResult[3] = sqliteDataReader.GetString(3); // Desc
                                oneResult[4] = "4)";// Type: noise
                                oneResult[5] = sqliteDataReader.GetDouble(4).ToString("N2");  // rms
                                oneResult[6] = sqliteDataReader.GetDouble(5).ToString("N2");  // bias
                                oneResult[7] = sqliteDataReader.GetDouble(6).ToString("N2");  // rms-c

                                dbResults.Add(oneResult);
                                anyRowsRead = true;
                            }
                        }
                        sqliteDataReader.Close();

                        // Read from abs noise test
                        sqliteCommand.CommandText = "SELECT `Sn`,`Date`,`Name`,`Desc`,`RMS`,`bias`,`RMSC` FROM `noise_results` where Desc != '' and `Name` = 'abs-noise' Order by Date DESC Limit " + count.ToString();
                        sqliteDataReader = sqliteCommand.ExecuteReader();
                        if (sqliteDataReader.HasRows)
                        {
                            while (sqliteDataReader.Read())
                            {
                                string[] oneResult = new string[10];

                                oneResult[0] = sqliteDataReader.GetString(0); // Sn
                                oneResult[1] = sqliteDataReader.GetString(1); // Date
                                oneResult[2] = sqliteDataReader.GetString(2); // Name
                                oneResult[3] = sqliteDataReader.GetString(3); // Desc
                                oneResult[4] = "4)";// Type: noise
                                oneResult[5] = sqliteDataReader.GetDouble(4).ToString("N2");  // rms
                                oneResult[6] = sqliteDataReader.GetDouble(5).ToString("N2");  // bias
                                oneResult[7] = sqliteDataReader.GetDouble(6).ToString("N2");  // rms-c

                                dbResults.Add(oneResult);
                                anyRowsRead = true;
                            }
                        }
                        sqliteDataReader.Close();

                        // Read from p2p noise test
                        sqliteCommand.CommandText = "SELECT `Sn`,`Date`,`Name`,`Desc`,`RMS`,`bias`,`RMSC` FROM `noise_results` where Desc != '' and `Name` = 'p2p-noise' Order by Date DESC Limit " + count.ToString();
                        sqliteDataReader = sqliteCommand.ExecuteReader();
                        if (sqliteDataReader.HasRows)
                        {
                            while (sqliteDataReader.Read())
                            {
                                string[] oneResult = new string[10];

                                oneResult[0] = sqliteDataReader.GetString(0); // Sn
                                oneResult[1] = sqliteDataReader.GetString(1); // Date
                                oneResult[2] = sqliteDataReader.GetString(2); // Name
                                oneResult[3] = sqliteDataReader.GetString(3); // Desc
                                oneResult[4] = "4)";// Type: noise
                                oneResult[5] = sqliteDataReader.GetDouble(4).ToString("N2");  // rms
                                oneResult[6] = sqliteDataReader.GetDouble(5).ToString("N2");  // bias
                                oneResult[7] = sqliteDataReader.GetDouble(6).ToString("N2");  // rms-c

                                dbResults.Add(oneResult);
                                anyRowsRead = true;
                            }
                        }
                        sqliteDataReader.Close();

                        // Reached only after all six queries ran; the warning appears only when
                        // every query came back empty, and the finally block still closes the
                        // connection after this return.
                        if (!anyRowsRead)
                        {
                            this.OnWarning("No data to read found in '" + filename + "'.");
                            return dbResults;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure in any query stops the remaining ones, but rows already added
                        // stay in dbResults and are returned after the log entry and message.
                        string txt = ex.Message + "\n\n" + ex.StackTrace.ToString();
                        WriteErrorLog(txt);
                        MessageBox.Show(ex.Message);
                    }
                    finally
                    {
                        // Runs on success, on the early return and on failure; the reader is
                        // closed here in case an exception left it open mid-read.
                        if (sqliteDataReader != null) sqliteDataReader.Close();
                        if (sqliteCommand != null) sqliteCommand.Dispose();
                        sqliteConnection.Close();
                        sqliteConnection.Dispose();
                    }
                }
                catch (Exception ex1)
                {
                    // Catches exceptions from outside the inner try, such as the connection
                    // constructor or the cleanup in finally, with the same log-and-show handling.
                    string txt = ex1.Message + "\n\n" + ex1.StackTrace.ToString();
                    WriteErrorLog(txt);
                    MessageBox.Show(ex1.Message);
                }
            }
            return dbResults;
        }
        /// <summary>
        /// Clears wait, resolves the chosen project id, hides the selection and wait grids, records
        /// the project and starts ReadProject. It runs a synchronous query on this.connection, so
        /// it must come before ReadProject, which closes and disposes that connection.
        /// </summary>
        private void OnContinue(object sender, RoutedEventArgs e)
        {
            this.wait = false;

            int selectedProjectId = 0;
            // Child 0 of PSstack is skipped and children that are not RadioButtons are ignored; if
            // several are checked, the last one wins.
            for (int i = 1; i < PSstack.Children.Count; i++)
            {
                RadioButton radioButton = PSstack.Children[i] as RadioButton;
                // The id is the first two characters of the content: '07 Calibration' gives 7, and
                // '7 Calibration' gives '7 ', which the default integer parse accepts with its
                // trailing space. Content shorter than two characters throws here; text that does
                // not parse leaves selectedProjectId at 0.
                if (radioButton != null && radioButton.IsChecked == true)
                    int.TryParse(radioButton.Content.ToString().Substring(0, 2), out selectedProjectId);
            }

            this.ProjectSelectGrid.Visibility = Visibility.Hidden;
            this.WaitGrid.Visibility = Visibility.Hidden;

            string query = "select `id`,`Name`,`Description`,`Mode` from `projects`;";
            SQLiteCommand command = new SQLiteCommand(query, this.connection);
            SQLiteDataReader reader = command.ExecuteReader();

            while (reader.Read())
            {
                // ids are compared as text; when no row matches, nothing is added to projects, but
                // ReadProject still runs with that id.
                if (reader[0].ToString() == selectedProjectId.ToString())
                {
                    Project selectedProject = new Project();
                    selectedProject.Name = reader[1].ToString();
                    selectedProject.Description = reader[2].ToString();
                    selectedProject.Mode = reader[3].ToString();
                    // projects receives the matched record, while the series read later go into
                    // project.series, a separate member.
                    projects.Add(selectedProject);
                }
            }
            reader.Close();

            // This is the last use of this.connection in this handler, since the worker started
            // here closes and disposes it.
            ReadProject(selectedProjectId);
        }
        /// <summary>
        /// Loads every series of project `projectRowId` into `project.series` on a BackgroundWorker thread.
        /// It shows WaitGrid while loading and calls OnProjectRead when done.
        /// </summary>
        private void ReadProject(int projectRowId)
        {
            try
            {
                // projectID keeps the id as text and is concatenated into the WHERE clause of the
                // series query.
                this.projectID = projectRowId.ToString();
                string serieID = "";
                string oout = "";
                oout += DateTime.Now.ToString("mm:ss.fff") + "\n";
                List<string[]> seriesIDs = new List<string[]>();

                string query = "Select " + "`id`," + "`projectID`," +
                    "`Name`," + "`Description`," + "`Group`," +
                    "`Mn`,`Ns`,`Nw`,`Sw`,`Ew`,`Nc`,`Dc`," +
                    "`xUnit`,`yUnit`,`Created`" + " from `series` WHERE projectID = " + this.projectID + ";";

                SQLiteCommand command = new SQLiteCommand(query, this.connection);
                // The query executes on the UI thread; only the row reading runs on the worker,
                // which uses this reader and command captured by the lambda.
                SQLiteDataReader reader = command.ExecuteReader();

                // WaitGrid is shown only after the query succeeds, so an exception from
                // ExecuteReader goes to the catch below with WaitGrid left as it was.
                WaitGrid.Visibility = Visibility.Visible;

                BackgroundWorker bkgrnWorker = new BackgroundWorker();

                bkgrnWorker.WorkerReportsProgress = true;

                bkgrnWorker.DoWork += (object o, DoWorkEventArgs args) => {
                    BackgroundWorker worker = o as BackgroundWorker;

                    int count = 0;
                    while (reader.Read())
                    {
                        // The reported value is the 1-based number of the row being read, e.g. 1
                        // for the first series; with WorkerReportsProgress set above, this raises
                        // ProgressChanged on the UI thread.
                        worker.ReportProgress(count + 1);
                        serieID = reader[0].ToString();
                        Serie serie = new Serie();
                        // Column indexes follow the SELECT list, 2 Name through 13 yUnit; indexes
                        // 1, 6, 10 and 14 are not copied into the Serie.
                        serie.Name = reader[2].ToString();
                        serie.Description = reader[3].ToString();
                        serie.Group = reader[4].ToString();

                        serie.Mn = reader[5].ToString();
                        // Nw, Dc, Sw and Ew are parsed with the current culture. A non-numeric or
                        // empty cell throws inside DoWork, and RunWorkerCompleted then reports the
                        // error instead of calling OnProjectRead with the series read so far.
                        serie.Nw = short.Parse(reader[7].ToString());
                        serie.Sw = float.Parse(reader[8].ToString());
                        serie.Ew = float.Parse(reader[9].ToString());
                        serie.Dc = short.Parse(reader[11].ToString());
                        serie.xUnit = reader[12].ToString();
                        serie.yUnit = reader[13].ToString();

                        DateTime dt = DateTime.Now;
                        // seriesIDs pairs each series name with its row id as text.
                        seriesIDs.Add(new string[] { serie.Name, serieID });
                        project.series.Add(serie);
                        count++;
                    }
                    // After the last row the worker closes the reader, disposes the command and
                    // closes and disposes this.connection, so any later query needs a new
                    // connection. If a parse above throws, these lines are skipped.
                    reader.Close();
                    if (command != null) command.Dispose();
                    this.connection.Close();
                    this.connection.Dispose();

                    return;
                };

                bkgrnWorker.ProgressChanged += (object o, ProgressChangedEventArgs args) => {
                    int progress = args.ProgressPercentage;
                    // Runs on the UI thread; the bar's Maximum follows the number of series added
                    // to project.series so far.
                    this.gifpb2.Value = progress / 100000;
                    this.gifpb2.Maximum = project.series.Count;
                };

                // Runs on the UI thread once DoWork ends, whether it finished or threw, so
                // WaitGrid is hidden in both cases.
                bkgrnWorker.RunWorkerCompleted += (object o, RunWorkerCompletedEventArgs args) => {
                    //display the result
                    WaitGrid.Visibility = Visibility.Hidden;
                    // Runs even when DoWork threw. The exception is only available in args.Error,
                    // so it is logged and shown here instead of reading a partial project.
                    if (args.Error != null)
                    {
                        string errTxt = args.Error.Message + "\n\n" + args.Error.StackTrace;
                        WriteErrorLog(errTxt);
                        MessageBox.Show(args.Error.Message);
                        return;
                    }
                    // OnProjectRead is reached only when every row was read without an error.
                    OnProjectRead();
                };

                // RunWorkerAsync returns at once; ReadProject ends before any series is read, and
                // the outcome arrives through RunWorkerCompleted.
                bkgrnWorker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                // Covers failures before the worker starts, such as the series query itself;
                // unlike the worker path, the message box here also shows the stack trace.
                string txt = ex.Message + "\n\n" + ex.StackTrace.ToString();
                WriteErrorLog(txt);
                MessageBox.Show(ex.Message + "\n\n" + ex.StackTrace);
            }
        }
    }
}

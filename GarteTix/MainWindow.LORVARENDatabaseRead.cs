/*
 * Reads LORVAREN SQLite database files into the window's data. OpenDB turns spectra tables into a
 * Project of Serie and Sample objects, while ReadModelsDB, ReadResultsDB, ListResultsDB and
 * OpenDiagDB return rows of strings for display. Each method checks the extension first: it
 * returns nothing for .mysql and handles only .sqlitedb, opening its own connection with
 * journal_mode=WAL and releasing commands and connections in a finally block. ReadModelsDB and
 * ReadResultsDB build rows with the same seven fields, and ReadResultsDB pairs a results file with
 * a models file whose path it derives from the results path. Failures are recorded through
 * WriteErrorLog, usually followed by a message box, and OpenDB, ListResultsDB and OpenDiagDB
 * report finding no data through OnWarning.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;

namespace GarteTix
{
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Loads spectra from a .sqlitedb file into one new Project and appends it to projects0
        /// only when at least one series was built. An empty pc loads every distinct product code
        /// found, and a non-empty pc loads just that code. Nothing is returned, so callers see the
        /// result only through projects0.
        /// </summary>
        private void OpenDB(string filename, ObservableCollection<Project> projects0, string pc)
        {
            // Open LORVAREN databases
            Project newProject = new Project { };
            // The extension tests use the lower-cased name, so ".SQLITEDB" also matches. A .mysql
            // name returns at once, and a name with neither extension falls through without doing
            // anything.
            if (filename.ToLower().EndsWith(".mysql"))
            {
                return; // nyi
            }
            if (filename.ToLower().EndsWith(".sqlitedb"))
            {
                // The outer try catches anything thrown before the inner try is entered. The inner
                // try handles query and parse errors, and its finally always releases the
                // connection.
                try
                {
                    // open BlueScan, Colino, Phoenix SQLite database file
                    // init data
                    string db = filename;
                    bool importFound = false;

                    DateTime t0 = DateTime.Now;
                    SQLiteConnection conn = new SQLiteConnection();
                    SQLiteDataReader rdr = null, rdr2 = null;
                    SQLiteCommand cmd = null, cmd2 = null;
                    try
                    {
                        conn.ConnectionString = "Data Source=" + db + ";journal_mode=WAL;";
                        conn.Open();
                        cmd = new SQLiteCommand(conn);
                        cmd2 = new SQLiteCommand(conn);
                        // read overall num of data points
                        cmd2.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table' AND name = 'spectra'";
                        rdr2 = cmd2.ExecuteReader();
                        if (rdr2.HasRows) // BlueScan
                        {
                            rdr2.Close();
                            cmd.CommandText = "Select `PC` from `spectra`;";
                            rdr = cmd.ExecuteReader();
                            // The set drops repeated PC values, so each product code yields one
                            // series: rows with codes A, B, A give two series. The order in which
                            // the set is enumerated, and so the order of the series, is not tied
                            // to the row order.
                            var pcs = new HashSet<string>();
                            byte[] specbytes = null;
                            int i = 0;
                            if (pc == "")
                            {
                                if (rdr.HasRows)
                                {
                                    while (rdr.Read())
                                    {
                                        pcs.Add(rdr.GetString(0)); // unique PCs
                                    }
                                }
                            }
                            else
                            {
                                pcs.Add(pc);
                            }
                            rdr.Close(); rdr = null;
                            foreach (string product in pcs)
                            {
                                Serie series = new Serie { };
                                // The LIKE comparison treats % and _ in a code as wildcards, and
                                // SQLite's LIKE ignores ASCII letter case by default. Rows of
                                // several similar codes can therefore land in one series.
                                cmd.CommandText = "Select `Id`,`Name`,`Desc`,`Date`,`PC`,`Model`,`Sn`,`Nw`,`Sw`,`Ew`,`Spectrum` from `spectra` where `PC` like @pc;";
                                // The same cmd object is reused for every product, so its
                                // parameters are cleared to bind only the current product.
                                cmd.Parameters.Clear();
                                cmd.Parameters.AddWithValue("@pc", product);
                                rdr = cmd.ExecuteReader();
                                var notAll = false;
                                // i counts the samples actually added and is reset for each
                                // product. The first accepted row of each product therefore sets
                                // that series' range, and Position restarts at 1.
                                i = 0;
                                if (rdr.HasRows)
                                {
                                    while (rdr.Read())
                                    {
                                        // The first row fixes the series' bin count and wavelength
                                        // range, and later rows must match all three values
                                        // exactly. For example, if the first row has 256 bins from
                                        // 400 to 1000 nm, a later row with 255 bins is skipped.
                                        // Because i only grows after a successful add, if the
                                        // first row's spectrum fails to read, the next row sets
                                        // the range again.
                                        if (i == 0)
                                        {
                                            series.Name = "PC " + product;
                                            series.Description = "spectra from LORVAREN Scanner";
                                            series.Nw = rdr.GetInt16(7); // num of bins
                                            series.Sw = rdr.GetFloat(8); // first bin nm
                                            series.Ew = rdr.GetFloat(9); // last bin nm
                                            series.Created = DateTime.Now;
                                            series.xUnit = "nm";
                                            series.yUnit = "absorbance";
                                        }
                                        // These are reassigned on every row. The series ends up
                                        // with the Model (column 5) and Sn (column 6) of the last
                                        // row read, including a row that is later skipped for
                                        // range.
                                        series.Description = rdr.GetString(5); // instead of BlueScan this is the product description
                                        series.Mn = rdr.GetString(6);
                                        series.Group = "";
                                        wnc = 0;
                                        Sample sample = new Sample { };
                                        var nw = rdr.GetInt16(7); // num of bins
                                        var sw = rdr.GetFloat(8); // first bin nm
                                        var ew = rdr.GetFloat(9); // last bin nm
                                        // The comparison is exact float equality on both
                                        // wavelengths, so a range that differs only in the last
                                        // digit counts as a mismatch.
                                        if (nw == series.Nw && sw == series.Sw && ew == series.Ew)
                                        {
                                            sample.Spect = new float[nw];
                                            // Position is 1-based and counts only accepted
                                            // samples, so skipped rows leave no gap in the
                                            // numbering.
                                            sample.Position = i + 1;
                                            // Name comes from the Name column and Id from the Desc
                                            // column; the Id column (index 0) is not read in this
                                            // branch.
                                            sample.Name = rdr.GetString(1);
                                            sample.Id = rdr.GetString(2);
                                            try
                                            {
                                                // The date text must be exactly "yyyy-MM-dd
                                                // HH:mm:ss" under the invariant culture. On failure
                                                // the error is logged and the sample is still kept,
                                                // with its default Datetime.
                                                sample.Datetime = DateTime.ParseExact(rdr.GetString(3), "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                                            }
                                            catch(Exception eDateSpectra)
                                            {
                                                var errormessage = eDateSpectra.Message + "\n\n" + eDateSpectra.StackTrace.ToString();
                                                WriteErrorLog(errormessage);
                                            }
                                            // Code takes the PC column (index 4), and Sn takes the
                                            // Sn column (index 6).
                                            sample.Code = rdr.GetString(4); // First counterfeit, which is actually here the PC
                                            sample.Sn = rdr.GetString(6); // Second counterfeit, which is actually the SN
                                            // Each bin takes four bytes because the blob is copied
                                            // as raw 32-bit floats: nw = 256 gives a 1024-byte
                                            // buffer that fills Spect[0..255]. The bytes are read
                                            // in the byte order of the machine that runs the copy.
                                            specbytes = new byte[nw * 4];
                                            try
                                            {
                                                // At most specbytes.Length bytes are read from the
                                                // Spectrum column, and a shorter blob leaves the
                                                // remaining bins at zero. If the read throws, the
                                                // sample is not added, i stays the same, and notAll
                                                // marks the product.
                                                rdr.GetBytes(10, 0, specbytes, 0, specbytes.Length);
                                                Buffer.BlockCopy(specbytes, 0, sample.Spect, 0, specbytes.Length);
                                                series.samples.Add(sample);
                                                i++;
                                            }
                                            catch (Exception ex)
                                            {
                                                var errormessage = ex.Message + "\n\n" + ex.StackTrace.ToString();
                                                WriteErrorLog(errormessage);
                                                notAll = true;
                                            }
                                        }
                                        else
                                        {
                                            notAll = true;
                                        }
                                    }
                                }
                                rdr.Close();
                                // One warning box is shown per product that lost rows, with the
                                // range rounded to one decimal. For example, 399.96 to 1000.04 nm
                                // with 256 bins shows as "400-1000 with 256 datapoints".
                                if (notAll)
                                {
                                    MessageBox.Show("Not all spectra for product code '" + product + "' imported, because they don't match to spectral range:\n\n " + Math.Round(series.Sw, 1).ToString() + "-" + Math.Round(series.Ew, 1).ToString() + " with " + series.Nw.ToString() + " datapoints.", "Warning");
                                }
                                // The series is added even if no row was accepted, so a product
                                // whose query matched nothing still appears as an empty series.
                                newProject.series.Add(series);
                                // importFound is set as soon as any product is processed. With a
                                // non-empty pc, the project is therefore added even if no row
                                // matches that code.
                                importFound = true;
                            }
                        }
                        else // Phoenix > BlueScan
                        {
                            rdr2.Close();
                            // The tables are probed in this fixed order, and each table found adds
                            // one series, so the project's series follow this list.
                            foreach (string table in new[] { "raw", "energy", "accuracy", "repeatability", "abs-repeat", "p2p" })
                            {
                                cmd2.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table' AND name = '" + table + "'";
                                rdr2 = cmd2.ExecuteReader();
                                if (rdr2.HasRows)   // particular table found
                                {
                                    Serie series = new Serie { };
                                    // This layout has no PC or Model column, so the indices shift:
                                    // Sn is 4, Nw 5, Sw 6, Ew 7 and Spectrum 8.
                                    cmd.CommandText = "Select `Id`,`Name`,`Desc`,`Date`,`Sn`,`Nw`,`Sw`,`Ew`,`Spectrum` from `" + table + "`;";
                                    rdr = cmd.ExecuteReader();
                                    var notAll = false;
                                    var i = 0;
                                    if (rdr.HasRows)
                                    {
                                        while (rdr.Read())
                                        {
                                            if (i == 0)
                                            {
                                                series.Name = table;
                                                series.Description = table + " spectra from LORVAREN Scanner";
                                                series.Nw = rdr.GetInt16(5); // num of bins
                                                series.Sw = rdr.GetFloat(6); // first bin nm
                                                series.Ew = rdr.GetFloat(7); // last bin nm
                                                series.Mn = rdr.GetString(4);
                                                series.Group = "diagnostics";
                                                series.Source = "Phoenix 5000";
                                                // A last wavelength below 1000 nm switches the
                                                // source label. For example, an Ew of 950 picks the
                                                // second label and an Ew of 1100 keeps the first.
                                                if (series.Ew < 1000) series.Source = "Phoenix 6000";
                                                series.Type = "spectra";
                                                series.xUnit = "nm";
                                                // The table name alone decides the y unit. Each of
                                                // the six probed names has a branch, so every series
                                                // built here gets one.
                                                if (table == "raw") series.yUnit = "intensity";
                                                else if (table == "energy") series.yUnit = "intensity";
                                                else if (table == "accuracy") series.yUnit = "absorbance";
                                                else if (table == "repeatability") series.yUnit = "micro OD";
                                                else if (table == "abs-repeat") series.yUnit = "micro OD";
                                                else if (table == "p2p") series.yUnit = "mu OD";
                                            }
                                            Sample sample = new Sample { };
                                            var nw = rdr.GetInt16(5); // num of bins
                                            var sw = rdr.GetFloat(6); // first bin nm
                                            var ew = rdr.GetFloat(7); // last bin nm
                                            if (nw == series.Nw && sw == series.Sw && ew == series.Ew)
                                            {
                                                sample.Spect = new float[nw];
                                                // Position here comes from the Id column, read as a
                                                // 16-bit integer, and not from a running count. Gaps
                                                // in Id therefore show up as gaps in Position.
                                                sample.Position = rdr.GetInt16(0);
                                                sample.Name = rdr.GetString(1);
                                                sample.Id = rdr.GetString(2);
                                                try
                                                {
                                                    sample.Datetime = DateTime.ParseExact(rdr.GetString(3), "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                                                }
                                                catch (Exception ex1)
                                                {
                                                    var errormessage = ex1.Message + "\n\n" + ex1.StackTrace.ToString();
                                                    WriteErrorLog(errormessage);
                                                }
                                                sample.Sn = rdr.GetString(4);
                                                var specbytes = new byte[nw * 4];
                                                try
                                                {
                                                    rdr.GetBytes(8, 0, specbytes, 0, specbytes.Length);
                                                    Buffer.BlockCopy(specbytes, 0, sample.Spect, 0, specbytes.Length);
                                                    series.samples.Add(sample);
                                                }
                                                catch (Exception ex)
                                                {
                                                    var errormessage = ex.Message + "\n\n" + ex.StackTrace.ToString();
                                                    WriteErrorLog(errormessage);
                                                    notAll = true;
                                                }
                                            }
                                            else
                                            {
                                                notAll = true;
                                            }
                                        }
                                    }
                                    rdr.Close();
                                    // This branch warns through OnWarning instead of a message
                                    // box, using the same rounded-range text as the per-product
                                    // path.
                                    if (notAll) OnWarning("Not all spectra from db '" + table + "' imported, because they don't match to spectral range:\n\n " + Math.Round(series.Sw, 1).ToString() + "-" + Math.Round(series.Ew, 1).ToString() + " with " + series.Nw.ToString() + " datapoints.");
                                    newProject.series.Add(series);
                                    importFound = true;
                                }
                                // rdr2 is closed for every probed table, found or not, before cmd2
                                // runs the next sqlite_master query.
                                rdr2.Close();
                            }
                        }
                        // Returning here still runs the finally block, so the connection is closed
                        // and projects0 is left unchanged.
                        if (!importFound)
                        {
                            OnWarning("No data to read found in '" + db + "'.");
                            return;
                        }
                        // The project name is fixed, whichever of the two layouts was read.
                        newProject.Name = "BlueScan database";
                        projects0.Add(newProject);
                    }
                    catch (Exception e)
                    {
                        // The Add to projects0 is the last step of the try, so any failure inside
                        // the inner try leaves projects0 unchanged.
                        var errordetails = e.Message + "\n\n" + e.StackTrace.ToString();
                        WriteErrorLog(errordetails);
                        MessageBox.Show(e.Message);
                    }
                    finally
                    {
                        // The commands are disposed before the connection is closed. The
                        // null-conditional calls cover an Open that fails before any command was
                        // created.
                        cmd?.Dispose();
                        cmd2?.Dispose();
                        conn.Close();
                        conn.Dispose();
                    }
                }
                catch (Exception e)
                {
                    var errordetails = e.Message + "\n\n" + e.StackTrace.ToString();
                    WriteErrorLog(errordetails);
                    MessageBox.Show(e.Message);
                }
            }
        }

        /// <summary>
        /// Returns one 7-element row per row of calmodels: name, code, group, file name and date as
        /// stored, then "n.a." in place of a result count and an empty last-result date. This is
        /// the same layout that ReadResultsDB builds. On an error, the rows read so far are
        /// returned after logging and a message box.
        /// </summary>
        private List<string[]> ReadModelsDB(string filename)
        {
            List<string[]> table = new List<string[]> { };
            if (filename.ToLower().EndsWith(".mysql"))
            {
                return table; // nyi
            }
            if (filename.ToLower().EndsWith(".sqlitedb"))
            {
                try
                {
                    // init data
                    string db = filename;
                    DateTime t0 = DateTime.Now;
                    SQLiteConnection conn = new SQLiteConnection();
                    SQLiteDataReader rdr = null;
                    SQLiteCommand cmd = null;
                    string[] row;
                    try
                    {
                        conn.ConnectionString = "Data Source=" + db + ";journal_mode=WAL;";
                        conn.Open();
                        cmd = new SQLiteCommand(conn);
                        // Each column is read with GetString. A value that cannot be returned as
                        // text throws, ending the read, and the rows collected up to that point
                        // are still returned.
                        cmd.CommandText = "SELECT `Name`,`Code`,`Group`,`FileName`,`Date` FROM `calmodels`";
                        rdr = cmd.ExecuteReader();
                        if (rdr.HasRows)
                        {
                            while (rdr.Read())
                            {
                                row = new string[7];
                                row[0] = rdr.GetString(0);
                                row[1] = rdr.GetString(1);
                                row[2] = rdr.GetString(2);
                                row[3] = rdr.GetString(3);
                                row[4] = rdr.GetString(4);
                                row[5] = "n.a.";
                                row[6] = "";
                                table.Add(row);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        var errordetails = e.Message + "\n\n" + e.StackTrace.ToString();
                        WriteErrorLog(errordetails);
                        MessageBox.Show(e.Message);
                    }
                    finally
                    {
                        cmd?.Dispose();

                        conn.Close();

                        conn.Dispose();
                    }
                    // The return inside the outer try runs only after the inner finally has closed
                    // and disposed the connection.
                    return table;
                }
                catch (Exception e)
                {
                    var errordetails = e.Message + "\n\n" + e.StackTrace.ToString();
                    WriteErrorLog(errordetails);
                    MessageBox.Show(e.Message);
                }
            }
            return table;
        }

        /// <summary>
        /// Reads the model list from a models file and, for each model, counts its results in
        /// filename. Each row has the seven fields of ReadModelsDB, except that index 5 holds the
        /// result count and index 6 the Date of the newest result.
        /// </summary>
        private List<string[]> ReadResultsDB(string filename)
        {
            List<string[]> table = new List<string[]> { };
            if (filename.ToLower().EndsWith(".mysql"))
            {
                return table; // nyi
            }
            if (filename.ToLower().EndsWith(".sqlitedb"))
            {
                try
                {
                    // init data
                    string db = filename;
                    DateTime t0 = DateTime.Now;
                    SQLiteConnection conn_res = new SQLiteConnection();
                    SQLiteConnection conn_mod = new SQLiteConnection();
                    SQLiteDataReader rdr = null;
                    SQLiteDataReader rdr2 = null;
                    SQLiteCommand cmd = null;
                    SQLiteCommand cmd_mod = null;
                    int n = 0;
                    string[] row, row2;
                    try
                    {
                        // The models path is filename with every "Results" replaced by "Models",
                        // so "labResults.sqlitedb" becomes "labModels.sqlitedb"; a directory named
                        // Results in the path is replaced too. The models connection is opened
                        // first, so a failure there stops the method before the results file is
                        // opened.
                        conn_mod.ConnectionString = "Data Source=" + db.Replace("Results", "Models") + ";journal_mode=WAL;";
                        conn_mod.Open();
                        conn_res.ConnectionString = "Data Source=" + db + ";journal_mode=WAL;";
                        conn_res.Open();
                        cmd = new SQLiteCommand(conn_res);
                        cmd_mod = new SQLiteCommand(conn_mod);
                        cmd_mod.CommandText = "SELECT `Name`,`Code`,`Group`,`FileName`,`Date` FROM `calmodels`";
                        rdr2 = cmd_mod.ExecuteReader();
                        if (rdr2.HasRows)
                        {
                            while (rdr2.Read())
                            {
                                // A code of "0" gets a row with count "0" and an empty date, and
                                // no query is run against the results file.
                                if (rdr2.GetString(1) == "0")
                                {
                                    row = new string[7];
                                    row[0] = rdr2.GetString(0); //name
                                    row[1] = rdr2.GetString(1); //productcode
                                    row[2] = rdr2.GetString(2); //group
                                    row[3] = rdr2.GetString(3); //model file name
                                    row[4] = rdr2.GetString(4); //creation
                                    row[5] = "0";
                                    row[6] = "";
                                    table.Add(row);
                                    continue;
                                }
                                row2 = new string[7];
                                row2[0] = rdr2.GetString(0);
                                row2[1] = rdr2.GetString(1);
                                row2[2] = rdr2.GetString(2);
                                row2[3] = rdr2.GetString(3);
                                row2[4] = rdr2.GetString(4);
                                row2[5] = "0";
                                row2[6] = "";
                                // Each model's results are kept in a table named after its code.
                                // Backticks in the code are doubled so that the whole code is
                                // quoted as one identifier.
                                cmd.CommandText = "Select COUNT(*) from `" + rdr2.GetString(1).Replace("`", "``") + "`;";
                                try
                                {
                                    rdr = cmd.ExecuteReader();
                                    if (rdr.HasRows)
                                    {
                                        while (rdr.Read())
                                        {
                                            // n is declared outside the loop and holds the last
                                            // COUNT read. COUNT(*) returns exactly one row, so n
                                            // is refreshed for every model whose table exists.
                                            n = rdr.GetInt16(0);
                                        }
                                        rdr.Close();
                                        // Ordering by id descending with limit 1 takes the highest
                                        // id as the newest result. Only that row's Date (column 2)
                                        // is kept.
                                        cmd.CommandText = "Select `Name`,`Desc`,`Date` from `" + rdr2.GetString(1).Replace("`", "``") + "` order by id DESC limit 1;"; //fetch last result if more than one comparison
                                        rdr = cmd.ExecuteReader();
                                        row2[5] = n.ToString();
                                        if (rdr.HasRows)
                                        {
                                            while (rdr.Read())
                                            {
                                                row2[6] = rdr.GetString(2);
                                                
                                            }
                                        }
                                    }
                                    rdr.Close();
                                }
                                catch (SQLiteException sqlEx)
                                {
                                    var errordetails = sqlEx.Message + "\n\n" + sqlEx.StackTrace.ToString();
                                    WriteErrorLog(errordetails);
                                }
                                table.Add(row2);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        var errordetails = e.Message + "\n\n" + e.StackTrace.ToString();
                        WriteErrorLog(errordetails);
                        MessageBox.Show(e.Message);
                    }
                    finally
                    {
                        cmd?.Dispose();

                        cmd_mod?.Dispose();

                        conn_res.Close();

                        conn_mod.Close();

                        conn_res.Dispose();
                        conn_mod.Dispose();
                    }
                    return table;
                }
                catch (Exception e)
                {
                    var errordetails = e.Message + "\n\n" + e.StackTrace.ToString();
                    WriteErrorLog(errordetails);
                    MessageBox.Show(e.Message);
                }
            }
            return table;
        }

        /// <summary>
        /// Returns the newest `number` rows of the results table named by pos, preceded by a header
        /// row of column names. Column 0 is dropped from both the header and the data, so each row
        /// has one fewer entry than the table has columns.
        /// </summary>
        private List<string[]> ListResultsDB(string filename, string pos, int number)
        {
            List<string[]> table = new List<string[]> { };
            if (filename.ToLower().EndsWith(".mysql"))
            {
                return table;
            }
            if (filename.ToLower().EndsWith(".sqlitedb"))
            {
                // init data
                string db = filename;
                bool resultsFound = false;

                DateTime t0 = DateTime.Now;
                SQLiteConnection conn = new SQLiteConnection();
                SQLiteDataReader rdr = null;
                SQLiteCommand cmd = null;
                
                try
                {
                    conn.ConnectionString = "Data Source=" + db + ";journal_mode=WAL;";
                    conn.Open();
                    cmd = new SQLiteCommand(conn);
                    // A null pos becomes an empty table name. number is placed directly into
                    // LIMIT, and in SQLite a negative LIMIT means no limit.
                    cmd.CommandText = "Select * from `" + (pos ?? "").Replace("`", "``") + "` order by id DESC limit " + number.ToString() + ";";
                    rdr = cmd.ExecuteReader();
                    if (rdr.HasRows)
                    {
                        // With 8 columns, for example, the header holds the 7 names of columns 1
                        // to 7.
                        string[] row = new string[rdr.VisibleFieldCount - 1];
                        for (int i = 1; i < rdr.VisibleFieldCount; i++)
                        {
                            row[i - 1] = rdr.GetName(i) ?? "";
                        }
                        // The header row is added as soon as the reader reports rows, before any
                        // data row is read.
                        resultsFound = true;
                        table.Add(row);
                        while (rdr.Read())
                        {
                            row = new string[rdr.VisibleFieldCount - 1];
                            
                            // Columns 1 to 4 are copied as text into row[0..3]. From there the
                            // loop maps row[i] to column i+1: with 8 columns, i runs from 4 to 6
                            // and fills row[4..6] from columns 5 to 7.
                            row[0] = rdr.GetString(1);
                            row[1] = rdr.GetString(2);
                            row[2] = rdr.GetString(3);
                            row[3] = rdr.GetString(4);

                            for (int i = 4; i < rdr.VisibleFieldCount - 1; i++)
                            {
                                // select format depending on value
                                if ((rdr.GetName(i + 1).Contains("-H") || rdr.GetName(i + 1).Contains("-nH") || rdr.GetName(i + 1).Contains(" H") || rdr.GetName(i + 1).Contains(" nH")) || rdr.GetName(i + 1) == "H" )
                                {
                                    row[i] = rdr.GetFloat(i + 1).ToString("N1");
                                }
                                else
                                {
                                    row[i] = rdr.GetFloat(i + 1).ToString("N3");
                                }
                            }

                            resultsFound = true;
                            table.Add(row);
                        }
                    }
                    rdr.Close();
                    // resultsFound stays false only when the query returned no rows. In that case
                    // a warning is raised and the empty list is returned.
                    if (!resultsFound)
                    {
                        OnWarning("No data to read found in '" + db + "'.");
                        return table;
                    }
                }
                catch (SQLiteException sqlEx)
                {
                    var errordetails = sqlEx.Message + "\n\n" + sqlEx.StackTrace.ToString();
                    WriteErrorLog(errordetails);
                }
                catch (Exception e)
                {
                    var errordetails = e.Message + "\n\n" + e.StackTrace.ToString();
                    WriteErrorLog(errordetails);
                    MessageBox.Show(e.Message);
                }
                finally
                {
                    cmd?.Dispose();
                    conn.Close();
                    conn.Dispose();
                }
            }
            return table;
        }

        /// <summary>
        /// Returns up to count rows from the diag table, newest Date first, each as 7 strings: Sn
        /// and Date as stored, then the energy and wavelength-error values. Errors are logged and
        /// shown, and the rows read so far are returned.
        /// </summary>
        private List<string[]> OpenDiagDB(string filename, int count)
        {
            List<string[]> table = new List<string[]> { };
            if (filename.ToLower().EndsWith(".mysql"))
            {
                return table; // nyi
            }
            if (filename.ToLower().EndsWith(".sqlitedb"))
            {
                try
                {
                    // init data
                    string db = filename;
                    bool importFound = false;
                    DateTime t0 = DateTime.Now;
                    SQLiteConnection conn = new SQLiteConnection();
                    SQLiteDataReader rdr = null;
                    SQLiteCommand cmd = null;
                    string[] row;
                    
                    try
                    {
                        conn.ConnectionString = "Data Source=" + db + ";journal_mode=WAL;";
                        conn.Open();
                        cmd = new SQLiteCommand(conn);
                        // count goes directly into LIMIT, so it sets how many of the newest rows
                        // are kept.
                        cmd.CommandText = "SELECT `Sn`,`Date`,`Energy_AVE`,`Energy_MAX`,`Energy_MIN`,`Energy_Dark`,`WL_Error` FROM `diag` Order by Date DESC Limit " + count.ToString();
                        rdr = cmd.ExecuteReader();
                        if (rdr.HasRows)
                        {
                            while (rdr.Read())
                            {
                                row = new string[7];
                                row[0] = rdr.GetString(0);
                                row[1] = rdr.GetString(1);
                                // The doubles are formatted with the current culture, so 0.5 can
                                // appear as "0,5" on a system that uses comma decimals.
                                row[2] = rdr.GetDouble(2).ToString();
                                row[3] = rdr.GetDouble(3).ToString();
                                row[4] = rdr.GetDouble(4).ToString();
                                row[5] = rdr.GetDouble(5).ToString();
                                row[6] = rdr.GetDouble(6).ToString();
                                table.Add(row);
                                importFound = true;
                            }
                        }
                        // With no rows, a warning is raised and the empty list is returned. The
                        // finally block still runs, closing the reader and the connection.
                        if (!importFound)
                        {
                            OnWarning("No data to read found in '" + db + "'.");
                            return table;
                        }
                    }
                    catch (Exception e)
                    {
                        var errordetails = e.Message + "\n\n" + e.StackTrace.ToString();
                        WriteErrorLog(errordetails);
                        MessageBox.Show(e.Message);
                    }
                    finally
                    {
                        // The reader is closed here as well, which covers both the early return
                        // and an exception thrown while reading.
                        rdr?.Close();

                        cmd?.Dispose();

                        conn.Close();

                        conn.Dispose();
                    }
                    return table;
                }
                catch (Exception e)
                {
                    var errordetails = e.Message + "\n\n" + e.StackTrace.ToString();
                    WriteErrorLog(errordetails);
                    MessageBox.Show(e.Message);
                }
            }
            return table;
        }
    }
}

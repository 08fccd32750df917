/*
 * Saves the in-memory project into a local SQLite file on a background worker, so the window stays
 * responsive while the wait overlay is shown. The worker first creates any missing tables, then
 * writes rows from the top down: the project, then each serie, then that serie's constituents and
 * samples, and for each sample its lab values and its spectrum. At every level the code looks up
 * an existing row by name and the ids of its parent rows, updates the row it finds or inserts a
 * new one, and reads the row id back so the next level can use it. When the worker ends, the
 * completion handler hides the overlay and shows any error. The two-argument OpenDB overload only
 * forwards to the three-argument one.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xaml;
using System.Data.SQLite;
using System.Collections.ObjectModel;
using DataGrid = System.Windows.Controls.DataGrid;
using OxyPlot;
using OxyPlot.Wpf;
using MahApps.Metro.Controls.Dialogs;
using Renci.SshNet;
using Ionic.Zip;

using RDotNet;

using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.Statistics;
using MathNet.Numerics;
using MathNet.Numerics.LinearRegression;
using MathNet.Numerics.Interpolation;
using HelixToolkit.Wpf;
using System.Windows.Media.Media3D;

using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using IronPython;
using IronPython.Modules;
using IronPython.Hosting;

using ClosedXML.Excel;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices.ComTypes;
using OxyPlot.Annotations;

using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using PdfSharpCore.Pdf;
using Microsoft.Win32;
using System.Windows.Threading;
using MathNet.Numerics.LinearAlgebra;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Writes the current project, with its series, constituents, samples, lab values and
        /// spectra, into the database file. The work runs on a BackgroundWorker, and the database
        /// file is only touched inside DoWork. Calling this method again while a save is still
        /// running starts a second worker on the same file.
        /// </summary>
        private void OnProjectSaveDB2(object sender, RoutedEventArgs e)
        {
            // The overlay is shown on the UI thread before the worker starts, and
            // RunWorkerCompleted hides it again.
            WaitGrid.Visibility = Visibility.Visible;
            giftext.Text = "Writing project to database ...";

            // DoWork runs on a thread-pool thread, so the code inside it reads project and series
            // directly and must not touch WPF controls.
            BackgroundWorker worker = new BackgroundWorker();

            worker.WorkerReportsProgress = true;
            // Each statement below runs on its own, with no enclosing transaction. If one throws,
            // DoWork stops at that point and the exception reaches RunWorkerCompleted as
            // args.Error. Rows written before the failure stay in the file.
            worker.DoWork += (object o, DoWorkEventArgs args) =>
            {
                // the path to the database file
                SQLiteConnection conn = new SQLiteConnection();
                SQLiteCommand comm = null;
                // A relative file name, so SQLite resolves it against the process's current
                // working directory rather than the program's folder.
                string dbPath = "Alligator.sqliteDB";

                // The journal_mode key asks the SQLite provider for write-ahead logging on this
                // connection.
                conn.ConnectionString = "Data Source=" + dbPath + ";journal_mode=WAL;";
                conn.Open();
                // This one command object is reused for most statements. Its Parameters collection
                // keeps its entries across ExecuteNonQuery calls, so every block clears it
                // afterwards; otherwise the next AddWithValue would add a second parameter with
                // the same name.
                comm = new SQLiteCommand(conn);

                // CREATE TABLE IF NOT EXISTS leaves an existing table untouched. A column added to
                // one of these statements therefore does not appear in a database file that
                // already has the table.
                comm.CommandText = "CREATE TABLE IF NOT EXISTS 'projects' (`id` INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, Name varchar(250), Description varchar(250), Mode varchar(250));";
                comm.ExecuteNonQuery();
                // Group is quoted because GROUP is an SQL keyword; the INSERT and UPDATE for
                // series quote it the same way.
                comm.CommandText = "CREATE TABLE IF NOT EXISTS 'series' (`id` INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, projectID int, Name varchar(250), Description varchar(250), 'Group' varchar(250), Created DATE, Ns int, Nc int, Mn varchar(250), Nw int, Sw REAL, Ew REAL, Dc int, xUnit varchar(250), yUnit varchar(250));";
                comm.ExecuteNonQuery();
                // SQLite does not enforce varchar lengths, so a Code longer than 11 characters is
                // stored in full.
                comm.CommandText = "CREATE TABLE IF NOT EXISTS 'samples' (`id` INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, projectID int, serieID int, Position int, Name varchar(250), Description varchar(250), DateTime DATE, Code varchar(11), Sn varchar(250), Selected BOOL, Deleted BOOL );";
                comm.ExecuteNonQuery();
                comm.CommandText = "CREATE TABLE IF NOT EXISTS 'constituents' (`id` INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, projectID int, serieID int, Position int, Name varchar(250), Unit varchar(250));";
                comm.ExecuteNonQuery();
                comm.CommandText = "CREATE TABLE IF NOT EXISTS 'labs' (`id` INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, projectID int, serieID int, sampleID int, Position int, Value REAL);";
                comm.ExecuteNonQuery();
                // Each spectrum is stored as one BLOB holding the raw bytes of the sample's float
                // array; see the conversion further down.
                comm.CommandText = "CREATE TABLE IF NOT EXISTS 'spectra' (`id` INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, projectID int, serieID int, sampleID int, Spectrum BLOB);";
                comm.ExecuteNonQuery();
                comm.CommandText = "CREATE TABLE IF NOT EXISTS 'defaults' (`id` INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, projectID int, Name varchar(250), Description varchar(250), ScatterCorrection int, Der0 int, Der1 int, Der2 int, Der3 int, Der4 int, Rf int, MaxFactors int, SkipFactors int,  NoSamples int, OutlierPasses int, CVType int, CVFactors int, MissingValue  REAL);";
                comm.ExecuteNonQuery();
                comm.CommandText = "CREATE TABLE IF NOT EXISTS 'modelsets' (`id` INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, projectID int, Name varchar(250), Description varchar(250), 'Group' varchar(250), Created DATE, Nc int, Mn varchar(250));";
                comm.ExecuteNonQuery();
                comm.CommandText = "CREATE TABLE IF NOT EXISTS 'models' (`id` INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, projectID int, Name varchar(250), Description varchar(250), 'Group' varchar(250), Created DATE, Nc int, Mn varchar(250));";
                comm.ExecuteNonQuery();

                // Finds the project row by reading every row and comparing names in C#. The loop
                // does not stop at the first match, so if several rows share the name, the id of
                // the last one read is used.
                comm.CommandText = "Select id, Name from 'projects';";
                SQLiteDataReader reader = comm.ExecuteReader();

                Boolean found = false;
                string id = "";
                while (reader.Read())
                {
                    // The comparison is ordinal and case-sensitive, so "Wheat" and "wheat" count
                    // as different projects and both get rows.
                    if (reader[1].ToString() == project.Name)
                    {
                        found = true;
                        id = reader[0].ToString();
                    }
                }
                reader.Close();

                // After an insert, the new id is found by reading the table again and matching the
                // name. Every child row below needs this id as its projectID.
                if (!found)
                {
                    comm.CommandText = "INSERT INTO 'projects' (Name, Description, Mode) ";
                    comm.CommandText += " VALUES (@Name, @Description, @Mode)";
                    comm.Parameters.AddWithValue("@Name", project.Name);
                    comm.Parameters.AddWithValue("@Description", project.Description);
                    comm.Parameters.AddWithValue("@Mode", Convert.ToString(project.Mode));
                    comm.ExecuteNonQuery();
                    comm.Parameters.Clear();

                    // This re-read uses the same last-match rule as the first lookup. If the
                    // project name was already stored twice, it returns the id of the last such
                    // row.
                    comm.CommandText = "Select id, Name from 'projects';";
                    reader = comm.ExecuteReader();

                    found = false;
                    while (reader.Read())
                    {
                        if (reader[1].ToString() == project.Name)
                        {
                            found = true;
                            id = reader[0].ToString();
                        }
                    }
                    reader.Close();
                }
                else
                {
                    // Matches on Name alone, so every row with this project name gets the new
                    // Description and Mode.
                    comm.CommandText = "UPDATE 'projects' SET Name = @Name, Description = @Description, Mode= @Mode WHERE Name = @Name";
                    comm.Parameters.AddWithValue("@Name", project.Name);
                    comm.Parameters.AddWithValue("@Description", project.Description);
                    comm.Parameters.AddWithValue("@Mode", Convert.ToString(project.Mode));
                    comm.ExecuteNonQuery();
                    comm.Parameters.Clear();
                }

                // Series are handled one at a time. id2, found here, is the serie row id that the
                // constituent and sample rows of this serie refer to.
                for (int i = 0; i < series.Count; i++)
                {
                    // projectID was bound as the string id, but the int column stores it as an
                    // integer. Reading it back and calling ToString gives the same digits, which
                    // is why the string comparison with id below matches.
                    comm.CommandText = "Select id, projectID, Name from 'series';";
                    reader = comm.ExecuteReader();

                    Boolean found2 = false;
                    string id2 = "";
                    while (reader.Read())
                    {
                        // A serie is matched by Name within the project. With two series named
                        // "Batch A" in one project, both resolve to the same row, and the later
                        // one's values overwrite the earlier one's.
                        if (reader[2].ToString() == series.ElementAt(i).Name && reader[1].ToString() == id)
                        {
                            found2 = true;
                            id2 = reader[0].ToString();
                        }
                    }
                    reader.Close();

                    // A new serie row is inserted with the counts and range fields as they are
                    // now. The serie's constituents and samples are written after it.
                    if (!found2)
                    {
                        comm.CommandText = "INSERT INTO 'series' (projectID, Name, Description, 'Group', Created, Ns, Nc, Mn, Nw, Sw, Ew, Dc, xUnit, yUnit) ";
                        comm.CommandText += " VALUES (@projectID, @Name, @Description, @Group, @Created, @Ns, @Nc, @Mn, @Nw, @Sw, @Ew, @Dc, @xUnit, @yUnit)";
                        comm.Parameters.AddWithValue("@projectID", id);
                        comm.Parameters.AddWithValue("@Name", series.ElementAt(i).Name);
                        comm.Parameters.AddWithValue("@Description", series.ElementAt(i).Description);
                        comm.Parameters.AddWithValue("@Group", series.ElementAt(i).Group);
                        // Created is stored as DateTime.ToString(), which uses the current
                        // culture's format. The stored text therefore depends on the regional
                        // settings of the machine that saved it.
                        comm.Parameters.AddWithValue("@Created", series.ElementAt(i).Created.ToString());
                        comm.Parameters.AddWithValue("@Ns", series.ElementAt(i).Ns);
                        comm.Parameters.AddWithValue("@Nc", series.ElementAt(i).Nc);
                        comm.Parameters.AddWithValue("@Mn", series.ElementAt(i).Mn);
                        comm.Parameters.AddWithValue("@Nw", series.ElementAt(i).Nw);
                        comm.Parameters.AddWithValue("@Sw", series.ElementAt(i).Sw);
                        comm.Parameters.AddWithValue("@Ew", series.ElementAt(i).Ew);
                        comm.Parameters.AddWithValue("@Dc", series.ElementAt(i).Dc);
                        comm.Parameters.AddWithValue("@xUnit", series.ElementAt(i).xUnit);
                        comm.Parameters.AddWithValue("@yUnit", series.ElementAt(i).yUnit);
                        comm.ExecuteNonQuery();
                        comm.Parameters.Clear();
                        // Re-reads the series to get the new row's id, matched on name and project
                        // id as in the lookup above.
                        comm.CommandText = "Select id, projectID, Name from 'series';";
                        reader = comm.ExecuteReader();

                        found2 = false;
                        while (reader.Read())
                        {
                            if (reader[2].ToString() == series.ElementAt(i).Name && reader[1].ToString() == id)
                            {
                                found2 = true;
                                id2 = reader[0].ToString();
                            }
                        }
                        reader.Close();
                    }
                    else
                    {
                        // The WHERE clause includes id2, so only the row found by the lookup is
                        // changed, even when other rows have the same name.
                        comm.CommandText = "UPDATE 'series' SET projectID = @projectID, Name = @Name, Description = @Description, 'Group' = @Group, Created = @Created, Ns = @Ns, Nc = @Nc, Mn = @Mn, Nw = @Nw, Sw = @Sw, Ew = @Ew, Dc = @Dc, xUnit = @xUnit, yUnit = @yUnit  WHERE Name = @Name AND projectID = @projectID AND id = @id";
                        comm.Parameters.AddWithValue("@projectID", id);
                        comm.Parameters.AddWithValue("@Name", series.ElementAt(i).Name);
                        comm.Parameters.AddWithValue("@Description", series.ElementAt(i).Description);
                        comm.Parameters.AddWithValue("@Group", series.ElementAt(i).Group);
                        comm.Parameters.AddWithValue("@Created", series.ElementAt(i).Created.ToString());
                        comm.Parameters.AddWithValue("@Ns", series.ElementAt(i).Ns);
                        comm.Parameters.AddWithValue("@Nc", series.ElementAt(i).Nc);
                        comm.Parameters.AddWithValue("@Mn", series.ElementAt(i).Mn);
                        comm.Parameters.AddWithValue("@Nw", series.ElementAt(i).Nw);
                        comm.Parameters.AddWithValue("@Sw", series.ElementAt(i).Sw);
                        comm.Parameters.AddWithValue("@Ew", series.ElementAt(i).Ew);
                        comm.Parameters.AddWithValue("@Dc", series.ElementAt(i).Dc);
                        comm.Parameters.AddWithValue("@xUnit", series.ElementAt(i).xUnit);
                        comm.Parameters.AddWithValue("@yUnit", series.ElementAt(i).yUnit);
                        comm.Parameters.AddWithValue("@id", id2);
                        comm.ExecuteNonQuery();
                        comm.Parameters.Clear();
                    }

                    // Constituents of this serie are matched by Name under the same project and
                    // serie ids.
                    for (int j = 0; j < series.ElementAt(i).constituents.Count; j++)
                    {
                        comm.CommandText = "Select id, projectID, serieID, Name from 'constituents';";
                        reader = comm.ExecuteReader();

                        Boolean found3 = false;
                        string id3 = "";
                        while (reader.Read())
                        {
                            // All three values are compared as strings, in the same way as for
                            // series, and the last matching row wins.
                            if (reader[3].ToString() == series.ElementAt(i).constituents.ElementAt(j).Name && reader[1].ToString() == id && reader[2].ToString() == id2)
                            {
                                found3 = true;
                                id3 = reader[0].ToString();
                            }
                        }
                        reader.Close();

                        // A constituent not found is inserted, and its id is read back into id3.
                        // This branch does not use id3 afterwards.
                        if (!found3)
                        {
                            comm.CommandText = "INSERT INTO 'constituents' (projectID, serieID, Position, Name, Unit) ";
                            comm.CommandText += " VALUES (@projectID, @serieID, @Position, @Name, @Unit)";
                            comm.Parameters.AddWithValue("@projectID", id);
                            comm.Parameters.AddWithValue("@serieID", id2);
                            // The constituent's Pos goes into the Position column. The labs rows
                            // written below use the loop index k as their Position instead.
                            comm.Parameters.AddWithValue("@Position", series.ElementAt(i).constituents.ElementAt(j).Pos);
                            comm.Parameters.AddWithValue("@Name", series.ElementAt(i).constituents.ElementAt(j).Name);
                            comm.Parameters.AddWithValue("@Unit", series.ElementAt(i).constituents.ElementAt(j).Unit);
                            comm.ExecuteNonQuery();
                            comm.Parameters.Clear();
                            comm.CommandText = "Select id, projectID, serieID, Name from 'constituents';";
                            reader = comm.ExecuteReader();
                            found3 = false;
                            while (reader.Read())
                            {
                                if (reader[3].ToString() == series.ElementAt(i).constituents.ElementAt(j).Name && reader[1].ToString() == id && reader[2].ToString() == id2)
                                {
                                    found3 = true;
                                    id3 = reader[0].ToString();
                                }
                            }
                            reader.Close();
                        }
                        else
                        {
                            // For a constituent that already exists, the code reads the table
                            // again to check whether a row with both the same Name and the same
                            // Unit exists.
                            comm.CommandText = "Select id, projectID, serieID, Name, Unit from 'constituents';";
                            reader = comm.ExecuteReader();

                            Boolean found4 = false;

                            while (reader.Read())
                            {
                                if (reader[3].ToString() == series.ElementAt(i).constituents.ElementAt(j).Name && reader[4].ToString() == series.ElementAt(i).constituents.ElementAt(j).Unit && reader[1].ToString() == id && reader[2].ToString() == id2)
                                {
                                    found4 = true;
                                }
                            }
                            reader.Close();
                            // The UPDATE runs only when the unit differs. If the name and unit are
                            // unchanged, a change to Pos alone is not written to the Position
                            // column.
                            if (!found4)
                            {
                                comm.CommandText = "UPDATE 'constituents' SET projectID = @projectID, serieID = @serieID, Position = @Position, Name = @Name, Unit = @Unit WHERE Name = @Name AND projectID = @projectID AND serieID = @serieID AND id = @id";
                                comm.Parameters.AddWithValue("@projectID", id);
                                comm.Parameters.AddWithValue("@serieID", id2);
                                comm.Parameters.AddWithValue("@Position", series.ElementAt(i).constituents.ElementAt(j).Pos);
                                comm.Parameters.AddWithValue("@Name", series.ElementAt(i).constituents.ElementAt(j).Name);
                                comm.Parameters.AddWithValue("@Unit", series.ElementAt(i).constituents.ElementAt(j).Unit);
                                comm.Parameters.AddWithValue("@id", id3);
                                comm.ExecuteNonQuery();
                                comm.Parameters.Clear();
                            }
                        }
                    }

                    // Samples are matched by Name within the serie. Two samples with the same Name
                    // in one serie resolve to the same row, so the later sample's values, lab
                    // values and spectrum overwrite the earlier one's.
                    for (int j = 0; j < series.ElementAt(i).samples.Count; j++)
                    {
                        comm.CommandText = "Select id, projectID, serieID, Name from 'samples';";
                        reader = comm.ExecuteReader();

                        Boolean found3 = false;
                        string id3 = "";
                        while (reader.Read())
                        {
                            // As for constituents, the last matching row gives id3. The labs and
                            // spectra rows below are keyed on that id.
                            if (reader[3].ToString() == series.ElementAt(i).samples.ElementAt(j).Name && reader[1].ToString() == id && reader[2].ToString() == id2)
                            {
                                found3 = true;
                                id3 = reader[0].ToString();
                            }
                        }
                        reader.Close();

                        if (!found3)
                        {
                            // Inserts the sample row. The id read back afterwards is needed before
                            // its labs and spectra rows can be written.
                            comm.CommandText = "INSERT INTO 'samples' (projectID, serieID, Position, Name, Description, DateTime, Code, Sn, Selected, Deleted) ";
                            comm.CommandText += " VALUES (@projectID, @serieID, @Position, @Name, @Description, @DateTime, @Code, @Sn, @Selected, @Deleted)";
                            comm.Parameters.AddWithValue("@projectID", id);
                            comm.Parameters.AddWithValue("@serieID", id2);
                            comm.Parameters.AddWithValue("@Position", series.ElementAt(i).samples.ElementAt(j).Position);
                            comm.Parameters.AddWithValue("@Name", series.ElementAt(i).samples.ElementAt(j).Name);
                            // The Description column receives the sample's Id converted to text,
                            // not a description property.
                            comm.Parameters.AddWithValue("@Description", Convert.ToString(series.ElementAt(i).samples.ElementAt(j).Id));
                            // Datetime is stored as culture-formatted text, in the same way as the
                            // serie's Created value.
                            comm.Parameters.AddWithValue("@DateTime", series.ElementAt(i).samples.ElementAt(j).Datetime.ToString());
                            comm.Parameters.AddWithValue("@Code", series.ElementAt(i).samples.ElementAt(j).Code);
                            comm.Parameters.AddWithValue("@Sn", series.ElementAt(i).samples.ElementAt(j).Sn);
                            comm.Parameters.AddWithValue("@Selected", series.ElementAt(i).samples.ElementAt(j).Selected);
                            comm.Parameters.AddWithValue("@Deleted", series.ElementAt(i).samples.ElementAt(j).Deleted);
                            comm.ExecuteNonQuery();
                            comm.Parameters.Clear();
                            // Re-reads the samples to get id3 for the new row. Without it, the
                            // labs and spectra rows below would carry the id from the lookup,
                            // which is empty for a new sample.
                            comm.CommandText = "Select id, projectID, serieID, Name from 'samples';";
                            reader = comm.ExecuteReader();

                            found3 = false;
                            while (reader.Read())
                            {
                                if (reader[3].ToString() == series.ElementAt(i).samples.ElementAt(j).Name && reader[1].ToString() == id && reader[2].ToString() == id2)
                                {
                                    found3 = true;
                                    id3 = reader[0].ToString();
                                }
                            }
                            reader.Close();

                            SQLiteCommand cmn = null;
                            // Writes one labs row per constituent of the serie, with Position set
                            // to k. Lab must hold at least constituents.Count values, or Lab[k]
                            // throws and the save stops at this sample.
                            for (int k = 0; k < series.ElementAt(i).constituents.Count; k++)
                            {
                                // A new command object is built for each lab value, so no
                                // parameters are left over from the previous value.
                                cmn = new SQLiteCommand("insert into 'labs' (projectID, serieID, sampleID, Position, Value) values (@1, @2, @3, @4, @5)", conn);

                                cmn.Parameters.Add(new SQLiteParameter("@1", id));
                                cmn.Parameters.Add(new SQLiteParameter("@2", id2));
                                cmn.Parameters.Add(new SQLiteParameter("@3", id3));
                                cmn.Parameters.Add(new SQLiteParameter("@4", k));
                                cmn.Parameters.Add(new SQLiteParameter("@5", series.ElementAt(i).samples.ElementAt(j).Lab[k]));
                                cmn.ExecuteNonQuery();
                            }

                            // Four bytes per float. With Nw = 256 the buffer is 1024 bytes and
                            // holds Spect[0] to Spect[255]. If Spect has fewer than Nw values,
                            // BlockCopy throws ArgumentException; if it has more, only the first
                            // Nw are stored.
                            Byte[] bytes = new Byte[series.ElementAt(i).Nw * 4];
                            Buffer.BlockCopy(series.ElementAt(i).samples.ElementAt(j).Spect, 0, bytes, 0, bytes.Length);

                            // The spectrum row refers to the sample through projectID, serieID and
                            // sampleID (id3).
                            cmn = new SQLiteCommand("insert into 'spectra' (projectID, serieID, sampleID, Spectrum) values (@1, @2, @3, @4)", conn);

                            cmn.Parameters.Add(new SQLiteParameter("@1", id));
                            cmn.Parameters.Add(new SQLiteParameter("@2", id2));
                            cmn.Parameters.Add(new SQLiteParameter("@3", id3));
                            cmn.Parameters.Add(new SQLiteParameter("@4", bytes));
                            cmn.ExecuteNonQuery();
                        }
                        else
                        {
                            // The UPDATE is limited to the row found by the lookup through id3, so
                            // other rows with the same Name are not changed.
                            comm.CommandText = "UPDATE 'samples' SET projectID = @projectID, serieID = @serieID, Position = @Position, Name = @Name, Description = @Description, 'DateTime' = @DateTime, Code = @Code, Sn = @Sn, Selected = @Selected, Deleted = @Deleted WHERE Name = @Name AND projectID = @projectID AND serieID = @serieID AND id = @id";
                            comm.Parameters.AddWithValue("@projectID", id);
                            comm.Parameters.AddWithValue("@serieID", id2);
                            comm.Parameters.AddWithValue("@Position", series.ElementAt(i).samples.ElementAt(j).Position);
                            comm.Parameters.AddWithValue("@Name", series.ElementAt(i).samples.ElementAt(j).Name);
                            // The Id again goes into Description, as it does on insert, so both
                            // paths store the same field.
                            comm.Parameters.AddWithValue("@Description", Convert.ToString(series.ElementAt(i).samples.ElementAt(j).Id));
                            comm.Parameters.AddWithValue("@DateTime", series.ElementAt(i).samples.ElementAt(j).Datetime.ToString());
                            comm.Parameters.AddWithValue("@Code", series.ElementAt(i).samples.ElementAt(j).Code);
                            comm.Parameters.AddWithValue("@Sn", series.ElementAt(i).samples.ElementAt(j).Sn);
                            comm.Parameters.AddWithValue("@Selected", series.ElementAt(i).samples.ElementAt(j).Selected);
                            comm.Parameters.AddWithValue("@Deleted", series.ElementAt(i).samples.ElementAt(j).Deleted);
                            comm.Parameters.AddWithValue("@id", id3);
                            comm.ExecuteNonQuery();
                            comm.Parameters.Clear();

                            // These UPDATEs match on projectID, serieID, sampleID and Position; a
                            // constituent with no labs row yet at that Position gets one inserted.
                            for (int k = 0; k < series.ElementAt(i).constituents.Count; k++)
                            {
                                comm.CommandText = "UPDATE 'labs' SET projectID = @projectID, serieID = @serieID, sampleID = @sampleID, Position = @Position, Value = @Value WHERE  projectID = @projectID AND serieID = @serieID AND sampleID = @sampleID AND Position = @Position";
                                comm.Parameters.AddWithValue("@projectID", id);
                                comm.Parameters.AddWithValue("@serieID", id2);
                                comm.Parameters.AddWithValue("@sampleID", id3);
                                comm.Parameters.AddWithValue("@Position", k);
                                comm.Parameters.AddWithValue("@Value", series.ElementAt(i).samples.ElementAt(j).Lab[k]);
                                // ExecuteNonQuery returns the number of rows changed. Zero means
                                // no labs row exists at this Position, for example after a
                                // constituent was added to the serie. The INSERT reuses the
                                // parameters that are still bound, which is why Clear runs only
                                // after both statements.
                                if (comm.ExecuteNonQuery() == 0)
                                {
                                    comm.CommandText = "INSERT INTO 'labs' (projectID, serieID, sampleID, Position, Value) VALUES (@projectID, @serieID, @sampleID, @Position, @Value)";
                                    comm.ExecuteNonQuery();
                                }
                                comm.Parameters.Clear();
                            }

                            // The same float-to-byte conversion as on insert, with the same
                            // requirement that Spect hold at least Nw values.
                            Byte[] bytes = new Byte[series.ElementAt(i).Nw * 4];
                            Buffer.BlockCopy(series.ElementAt(i).samples.ElementAt(j).Spect, 0, bytes, 0, bytes.Length);

                            // This branch updates the spectra row of an existing sample and
                            // inserts one only when none exists yet for that projectID, serieID
                            // and sampleID.
                            SQLiteCommand cmn = new SQLiteCommand("update 'spectra' set Spectrum = @4 where projectID = @1 and serieID = @2 and sampleID = @3", conn);

                            cmn.Parameters.Add(new SQLiteParameter("@1", id));
                            cmn.Parameters.Add(new SQLiteParameter("@2", id2));
                            cmn.Parameters.Add(new SQLiteParameter("@3", id3));
                            cmn.Parameters.Add(new SQLiteParameter("@4", bytes));
                            // The INSERT fallback keeps the four bound parameters. It only changes
                            // CommandText, so the parameter names in both statements must stay the
                            // same.
                            if (cmn.ExecuteNonQuery() == 0)
                            {
                                cmn.CommandText = "insert into 'spectra' (projectID, serieID, sampleID, Spectrum) values (@1, @2, @3, @4)";
                                cmn.ExecuteNonQuery();
                            }
                        }
                    }
                }

                // comm is always set after Open, so the null check only matters if the code above
                // it changes.
                if (comm != null)
                    comm.Dispose();

                // The connection is closed and disposed only when DoWork reaches this point. An
                // exception thrown earlier skips these lines.
                conn.Close();
                conn.Dispose();
            };

            worker.ProgressChanged += (object o, ProgressChangedEventArgs args) =>
            {
            };

            // This event handler deals with the results of the
            // background operation.
            worker.RunWorkerCompleted += (object o, RunWorkerCompletedEventArgs args) =>
            {
                // RunWorkerCompleted runs on the UI thread, so the wait overlay can be hidden
                // here. It is hidden even when DoWork threw; args.Error is then shown to the user.
                wait = false;
                WaitGrid.Visibility = Visibility.Hidden;
                if (args.Error != null)
                    MessageBox.Show("Writing project to database failed: " + args.Error.Message, "Save project", MessageBoxButton.OK, MessageBoxImage.Error);

            };

            // Kick off the asynchronous operation. Nothing will happen
            // until the runtime sees a moment to run the task.
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Forwards both arguments to the three-argument OpenDB overload, with an empty string as
        /// the third argument.
        /// </summary>
        private void OpenDB(string filename, ObservableCollection<Project> projects0)
        {
            OpenDB(filename, projects0, "");
        }
    }
}

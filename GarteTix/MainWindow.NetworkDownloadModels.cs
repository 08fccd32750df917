/*
 * Fetches model and data files from a configured location into the per-user Alligator Import
 * folder, and turns downloaded export archives into rows of a model grid. OnNetworkReadFiles reads
 * the location, user, password, port and key file from the shared a_url array, picks an HTTP, FTP,
 * SFTP or local-folder path by the URL scheme, and returns the names it stored. OnFindModels calls
 * it, unpacks each .export archive into the temp folder, reads the unpacked config and model
 * files, and fills Netdg1. OnNetworkDist runs OnNetworkRead on a background worker and fills the
 * instrument list when it finishes. IsPathInFolder checks names taken from a listing before they
 * become local file paths.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using Accord.MachineLearning;
using System.Windows.Controls;
using System.Management;
using System.Speech.Synthesis;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using OxyPlot.Annotations;
using System.IO.MemoryMappedFiles;
using System.Linq;
using MessageBox = System.Windows.MessageBox;
using System.ComponentModel;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using System.Diagnostics;
using Microsoft.Win32;
using System.Data.SQLite;
using Renci.SshNet;
using Accord.Neuro.Learning;
using Accord.Neuro;
using Accord.Statistics.Models.Regression;
using ClosedXML.Excel;
using System.Runtime.CompilerServices;
using Ionic.Zip;
using Window = System.Windows.Window;
namespace GarteTix
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary> 
    public partial class MainWindow
    {
        #region network_functions
        /// <summary>
        /// Returns true when path, once made absolute, lies under folder. Both paths go through
        /// GetFullPath so segments like .. are collapsed first. A trailing separator is added to
        /// the base so that a sibling such as ...\Import2\x does not pass as being inside
        /// ...\Import. The comparison ignores case. Any exception from resolving either path, such
        /// as one caused by illegal characters, yields false, so a name that cannot be resolved is
        /// treated as outside.
        /// </summary>
        private static bool IsPathInFolder(string folder, string path)
        {
            try
            {
                string baseFull = Path.GetFullPath(folder);
                if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    baseFull += Path.DirectorySeparatorChar;
                return Path.GetFullPath(path).StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Copies files from folder under the location in a_url[0] into the Import folder and
        /// returns the names it stored, with %20 turned into spaces in most branches. The flags
        /// matter only on some paths. FTP and SFTP pick names starting with Spectra, then Results
        /// or Models, then Diag, in that order of precedence. HTTP downloads .sqlitedb files, plus
        /// Spectra files when spectra is set. A local folder copies every file. On a reported error
        /// the list gathered so far, often empty, is returned after OnError.
        /// </summary>
        private List<string> OnNetworkReadFiles(string folder, bool spectra, bool results, bool diags)
        {
            // diags param is used to read only diagnostic data 
            List<string> l_filenames = new List<string>();
            // a_url holds location, user, password, port and key-file path at indexes 0 to 4.
            string username = a_url[1];
            string password = a_url[2];
            string a_filename = a_url[4];
            WebClient myWebClient = null;
            Uri uri = null;
            string a_ftp_download_dir;
            // An empty location stops here with an error and an empty list.
            if (a_url[0].Length == 0)
            {
                OnError("URL location to browse for updated models is empty.");
                return l_filenames;
            }
            if (a_url[0].Length > 0 && !a_url[0].StartsWith("http://") && !a_url[0].StartsWith("https://") && !a_url[0].StartsWith("ftp://")
                && !a_url[0].StartsWith("sftp://") && !a_url[0].StartsWith("file://"))
                a_ftp_download_dir = @"file://" + a_url[0];
            else a_ftp_download_dir = a_url[0];
            if (a_url[0].Length == 0)
            {
                OnError("URL location to browse for updated models is empty.");
                return l_filenames;
            }
            // This second pass repeats the scheme test and also requires that a bare local path
            // exist as a directory. Otherwise it reports the path and returns an empty list. Its
            // result replaces the value set above.
            if (a_url[0].Length > 0 && !a_url[0].StartsWith("http://") && !a_url[0].StartsWith("https://")
                && !a_url[0].StartsWith("ftp://") && !a_url[0].StartsWith("sftp://") && !a_url[0].StartsWith("file://"))
            {
                if (Directory.Exists(a_url[0]))
                {
                    a_ftp_download_dir = @"file://" + a_url[0];
                }
                else
                {
                    OnError("URL location: '" + a_url[0] + "' does not exist.");
                    return l_filenames;
                }
            }
            else a_ftp_download_dir = a_url[0];
            if (!a_ftp_download_dir.EndsWith("/") && !a_ftp_download_dir.EndsWith(@"\"))
                a_ftp_download_dir += "/";
            // Downloads land in %UserProfile%\Alligator\Import\, which is created if missing. The
            // temp folder holds the downloaded HTTP index page.
            string sx = @"%UserProfile%\Alligator\Import\";
            string expandedPath = System.Environment.ExpandEnvironmentVariables(sx);
            string tempDir = @"%UserProfile%\Alligator\temp\";
            tempDir = System.Environment.ExpandEnvironmentVariables(tempDir);
            if (!Directory.Exists(expandedPath))
                Directory.CreateDirectory(expandedPath);
            try
            {
                uri = new Uri(a_ftp_download_dir);
                // A stale index page from an earlier run is removed before a new one is fetched.
                if (File.Exists(tempDir + @"temp.html"))
                    File.Delete(tempDir + @"temp.html");
                // Both http and https match this prefix.
                if (uri.AbsoluteUri.StartsWith("http"))
                {
                    // A HEAD request with a 2-second timeout checks that the folder URL answers.
                    // On failure the error is logged and shown, and the method returns an empty
                    // list.
                    WebRequest request = WebRequest.Create(new Uri(a_ftp_download_dir + folder + "/"));
                    request.Method = "HEAD";
                    request.Credentials = new NetworkCredential(a_url[1], a_url[2]);
                    request.Timeout = 2000;
                    bool responce_ok = false;
                    try
                    {
                        WebResponse response = request.GetResponse();
                        responce_ok = true;
                    }
                    catch (Exception ex)
                    {
                        string errorString = ex.Message + "\n\n" + ex.StackTrace.ToString();
                        WriteErrorLog(errorString);
                        responce_ok = false;
                        OnError("URL location " + uri + folder + "/" + " is missing. \n\nCheck URL settings in options.");
                        return l_filenames;
                    }
                    request.Abort();
                    // The second HEAD probe builds the URL from the parsed Uri instead of the raw
                    // string. Its failure is reported but does not return: responce_ok stays
                    // false, the listing is skipped, and the empty list reaches the end of the
                    // method.
                    request = WebRequest.Create(new Uri(uri + folder + "/"));
                    request.Method = "HEAD";
                    request.Credentials = new NetworkCredential(a_url[1], a_url[2]);
                    request.Timeout = 2000;
                    responce_ok = false;
                    try
                    {
                        WebResponse response = request.GetResponse();
                        responce_ok = true;
                    }
                    catch (Exception ex)
                    {
                        string errorString = ex.Message + "\n\n" + ex.StackTrace.ToString();
                        WriteErrorLog(errorString);
                        responce_ok = false;
                        OnError("Folder '" + folder + "' under URL location " + uri + " is missing. \n\nCheck URL settings in options.");
                    }
                    request.Abort();
                    if (responce_ok)
                    {
                        // The folder URL is downloaded as the server's directory index page and
                        // saved as temp.html.
                        using (myWebClient = new WebClient())
                        {
                            myWebClient.Credentials = new NetworkCredential(a_url[1], a_url[2]);
                            myWebClient.DownloadFile(uri + folder + "/", tempDir + @"temp.html");

                        }
                        // Each anchor tag is moved onto its own line by breaking before '<a ' and
                        // after '/a>', so a line starting with '<a ' holds exactly one link.
                        string[] lines = File.ReadAllText(tempDir + @"temp.html").Replace("<a ", "\n<a ").Replace("/a>", "/a>\n").Split('\n');
                        for (int i = 0; i < lines.Length; i++)
                        {
                            if (lines[i].StartsWith("<a "))
                            {
                                // Takes the href value between the opening quote and the character
                                // before the first '>'. For <a href="x.sqlitedb">x.sqlitedb</a>,
                                // href= is at 3, the start is 3+6=9, the '>' is at 23, and the
                                // length is 23-3-7=13, giving x.sqlitedb.
                                string filename = lines[i].Substring(lines[i].IndexOf("href=") + 6, lines[i].IndexOf(">", lines[i].IndexOf("href=") + 5) - lines[i].IndexOf("href=") - 7);
                                // Names that resolve outside the Import folder once %20 is
                                // decoded, such as ../x.sqlitedb, are skipped before anything is
                                // written.
                                if (!IsPathInFolder(expandedPath, expandedPath + filename.Replace("%20", " ")))
                                    continue;
                                // With spectra set, files whose names start with Spectra are
                                // downloaded. The else branch takes every other .sqlitedb file
                                // whatever the flags, and a Spectra file is never taken when
                                // spectra is off. results and diags are not read on this path.
                                if (spectra && filename.StartsWith("Spectra"))
                                {
                                    l_filenames.Add(filename.Replace("%20", " "));
                                    using (myWebClient = new WebClient())
                                    {
                                        myWebClient.Credentials = new NetworkCredential(a_url[1], a_url[2]);
                                        // The remote URL keeps the encoded name while the local
                                        // copy uses spaces, so 'A%20B.sqlitedb' is saved as 'A
                                        // B.sqlitedb'.
                                        myWebClient.DownloadFile(uri + folder + "/" + filename, expandedPath + filename.Replace("%20", " "));
                                    }
                                }
                                else
                                 if (!filename.StartsWith("Spectra") && filename.ToLower().EndsWith(".sqlitedb"))
                                {
                                    l_filenames.Add(filename.Replace("%20", " "));
                                    using (myWebClient = new WebClient())
                                    {
                                        myWebClient.Credentials = new NetworkCredential(a_url[1], a_url[2]);
                                        myWebClient.DownloadFile(uri + folder + "/" + filename, expandedPath + filename.Replace("%20", " "));
                                    }
                                }
                            }
                        }
                    }
                }
                else if (uri.AbsoluteUri.StartsWith("file:"))
                {
                    string[] filenames;
                    try
                    {
                        // Only the missing-folder case acts: it is reported and an empty list is
                        // returned. An exception while checking is logged and handled the same
                        // way.
                        if (Directory.Exists(uri.LocalPath + folder + "/"))
                        {

                        }
                        else
                        {
                            OnError("URL location " + uri + folder + "/" + " is missing or not accessible. \n\nCheck URL settings in options.");
                            return l_filenames;
                        }

                    }
                    catch (Exception ex)
                    {
                        string errorString = ex.Message + "\n\n" + ex.StackTrace.ToString();
                        WriteErrorLog(errorString);
                        OnError("URL location " + uri + folder + "/" + " is missing or not accessible. \n\nCheck URL settings in options.");
                        return l_filenames;
                    }
                    // Every file in the folder is copied into Import, overwriting same-named
                    // files, with no filtering by the flags. The part after the last slash or
                    // backslash serves as both the target name and the returned entry.
                    filenames = Directory.GetFiles(uri.LocalPath + folder);
                    for (int i = 0; i < filenames.Length; i++)
                    {
                        File.Copy(filenames[i], expandedPath + filenames[i].Substring(filenames[i].Replace("\\", "/").LastIndexOf("/") + 1), true);
                        l_filenames.Add(filenames[i].Substring(filenames[i].Replace("\\", "/").LastIndexOf("/") + 1));
                    }

                }
                else if (uri.AbsoluteUri.StartsWith("ftp:"))
                {
                    // FTP uses active mode and a 2-second timeout. The listing request returns
                    // names or paths, one per line.
                    FtpWebResponse response = null;
                    StreamReader reader = null;
                    FtpWebRequest reqFTP = (FtpWebRequest)WebRequest.Create(a_ftp_download_dir + folder + "/");
                    reqFTP.Credentials = new NetworkCredential(a_url[1], a_url[2]);
                    reqFTP.Method = WebRequestMethods.Ftp.ListDirectory;
                    reqFTP.UsePassive = false;
                    reqFTP.Timeout = 2000;
                    bool responce_ok = false;
                    try
                    {
                        response = (FtpWebResponse)reqFTP.GetResponse();
                        reader = new StreamReader(response.GetResponseStream());
                        responce_ok = true;
                    }
                    catch (Exception ex)
                    {
                        string errorString = ex.Message + "\n\n" + ex.StackTrace.ToString();
                        WriteErrorLog(errorString);
                        responce_ok = false;
                        OnError("Folder '" + folder + "' under the URL location " + uri + " is missing. \n\nCheck URL settings in options.");
                    }
                    // A failed listing is reported without returning, so the method ends with an
                    // empty list.
                    if (responce_ok)
                    {
                        // Reading stops at the first empty line or at the end of the stream. Only
                        // the segment after the last '/' is kept, so 'Models/Results_a.db' becomes
                        // 'Results_a.db'.
                        string names = reader.ReadLine();
                        while (!string.IsNullOrEmpty(names))
                        {
                            string[] a_name = names.Split('/');
                            names = a_name[a_name.Count() - 1];
                            // Flags are tested in the order spectra, results, diags, so only the
                            // first one set applies. With none set, every name except those
                            // starting with .ht is kept.
                            if (spectra)
                            {
                                if (names.StartsWith("Spectra"))
                                    l_filenames.Add(names);
                            }
                            else
                            if (results)
                            {
                                if (names.StartsWith("Results") || names.StartsWith("Models"))
                                    l_filenames.Add(names);
                            }
                            else
                                if (diags)
                            {
                                if (names.StartsWith("Diag"))
                                    l_filenames.Add(names);
                            }
                            else
                            {
                                if (!names.StartsWith(".ht"))
                                    l_filenames.Add(names);
                            }
                            names = reader.ReadLine();

                        }
                        reader.Close();
                        // Once the listing is complete, names that would resolve outside Import
                        // are dropped before any download starts.
                        l_filenames.RemoveAll(n => !IsPathInFolder(expandedPath, expandedPath + n.Replace("%20", " ")));
                        // Each remaining name is fetched with its own DownloadFile request using
                        // the same credentials and mode, and written to Import with %20 decoded.
                        // File.Create replaces an existing file of that name.
                        for (int i = 0; i < l_filenames.Count; i++)
                        {
                            reqFTP = (FtpWebRequest)WebRequest.Create(a_ftp_download_dir + folder + "/" + l_filenames.ElementAt(i));
                            reqFTP.Method = WebRequestMethods.Ftp.DownloadFile;
                            reqFTP.Credentials = new NetworkCredential(a_url[1], a_url[2]);
                            reqFTP.UsePassive = false;
                            reqFTP.Timeout = 2000;
                            using (Stream reader_ = reqFTP.GetResponse().GetResponseStream())
                            {
                                FileStream _fstream = File.Create(expandedPath + l_filenames.ElementAt(i).Replace("%20", " "));
                                reader_.CopyTo(_fstream);
                                _fstream.Close();
                                reader_.Close();
                            }
                        }
                    }
                }
                else if (uri.AbsoluteUri.StartsWith("sftp:"))
                {
                    // a_remoteDirectory stays empty, so the listing path is just folder, taken
                    // relative to the directory the SFTP session starts in.
                    string a_remoteDirectory = "";
                    try
                    {
                        // On this path the Import folder is emptied first. A file that cannot be
                        // deleted is logged and named in a message box, and the loop carries on
                        // with the rest.
                        string[] oldFiles = Directory.GetFiles(expandedPath);
                        for (int i = 0; i < oldFiles.Length; i++)
                        {
                            try
                            {
                                File.Delete(oldFiles[i]);
                            }
                            catch (Exception ex)
                            {
                                string errorString = ex.Message + "\n\n" + ex.StackTrace.ToString();
                                WriteErrorLog(errorString);
                                MessageBox.Show("File '" + oldFiles[i] + "'cannot be deleted. Please close the program that opened the file.");
                            }
                        }

                        //use the authentication method
                        var _authMethods = new List<AuthenticationMethod>();
                        // Password login is always offered. A private key is added when a_url[4]
                        // is neither empty nor a single space and names an existing file.
                        _authMethods.Add(new PasswordAuthenticationMethod(a_url[1], a_url[2]));

                        //point to the private key
                        PrivateKeyFile[] keyFiles = null;
                        if (a_filename == " ")
                        { }
                        else
                        if (a_filename == "")
                        { }
                        else
                        if (File.Exists(a_filename))
                        {
                            var _keyFile = new PrivateKeyFile(a_filename);
                            keyFiles = new[] { _keyFile };
                            _authMethods.Add(new PrivateKeyAuthenticationMethod(a_url[1], keyFiles));
                        }
                        else
                        {
                            // A key path that is set but not found ends the call with a warning
                            // dialog and an empty list. The dialog call is not awaited.
                            DialogManager.ShowMessageAsync(this, "Warning", "File " + a_filename + " missing.");
                            return l_filenames;
                        }

                        List<String> names = new List<string>();
                        int port = 10;
                        // TryParse assigns port in every case, so the starting value 10 is
                        // replaced, by 0 when a_url[3] is not a number.
                        int.TryParse(a_url[3], out port);
                        ConnectionInfo connectionInfo = new ConnectionInfo(a_ftp_download_dir.Substring(7, a_ftp_download_dir.Length - 8), port, a_url[1], _authMethods.ToArray());

                        // The using block disposes the client on every exit, including the early
                        // returns inside it.
                        using (var client = new SftpClient(connectionInfo))
                        {
                            // A failed connect is logged and reported as a missing location, and
                            // an empty list is returned.
                            try
                            {
                                client.Connect();
                            }
                            catch (Exception ex)
                            {
                                string errorString = ex.Message + "\n\n" + ex.StackTrace.ToString();
                                WriteErrorLog(errorString);
                                OnError("URL location " + uri + " is missing. \n\nCheck URL settings in options.");
                                return l_filenames;
                            }
                            try
                            {
                                var files = client.ListDirectory(a_remoteDirectory + folder);
                                foreach (var file in files)
                                {
                                    // Flag precedence matches the FTP branch. With no flag set,
                                    // every entry that is not a directory is kept, and names
                                    // ending in .data are kept even when they are directories.
                                    if (spectra)
                                    {
                                        if (file.Name.StartsWith("Spectra"))
                                            l_filenames.Add(file.Name);
                                    }
                                    else
                                    if (results)
                                    {
                                        if (file.Name.StartsWith("Results") || file.Name.StartsWith("Models"))
                                            l_filenames.Add(file.Name);
                                    }
                                    else
                                        if (diags)
                                    {
                                        if (file.Name.StartsWith("Diag"))
                                            l_filenames.Add(file.Name);
                                    }
                                    else
                                    {
                                        if (file.Name.EndsWith(".data"))
                                            l_filenames.Add(file.Name);
                                        else
                                        if (!file.IsDirectory)
                                            l_filenames.Add(file.Name);
                                    }
                                }
                                // Names that would land outside Import are removed before any
                                // download.
                                l_filenames.RemoveAll(n => !IsPathInFolder(expandedPath, expandedPath + n));
                                for (int i = 0; i < l_filenames.Count; i++)
                                {
                                    // Each file is streamed from folder/name on the server into a
                                    // stream opened with File.OpenWrite in Import.
                                    using (Stream fileStream = File.OpenWrite(expandedPath + l_filenames[i]))
                                    {
                                        client.DownloadFile(folder + "/" + l_filenames[i], fileStream);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // An error during listing or downloading is handled in several
                                // steps. It is logged and written to the console, the session is
                                // disconnected, an info dialog is shown without being awaited, and
                                // the names collected so far are returned.
                                string errorString = ex.Message + "\n\n" + ex.StackTrace.ToString();
                                WriteErrorLog(errorString);
                                Console.Out.WriteLine("An exception has been caught " + ex.ToString());
                                client.Disconnect();
                                DialogManager.ShowMessageAsync(this, "Info", "Cannot read from URL location under " + uri + ". \n\nCheck URL settings in options.");
                                return l_filenames;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors outside the inner handlers, such as one raised while building the
                        // connection info, are only logged; execution then falls through to return
                        // the list.
                        string errorString = ex.Message + "\n\n" + ex.StackTrace.ToString();
                        WriteErrorLog(errorString);
                    }

                }
                else
                {
                    // A Uri with any other scheme is rejected with a message listing the supported
                    // prefixes.
                    OnError("Wrong format of update location: " + uri.AbsoluteUri + "\n\nOnly http://, https://, ftp://, sftp://  and file:// are presently supported.");
                    return l_filenames;
                }
            }
            catch (Exception ex)
            {
                // Any exception not handled inside, including a bad Uri or a failed download,
                // lands here and is reported as a credentials problem. The message uses the parsed
                // Uri when it was built and the raw location otherwise.
                string errorString = ex.Message + "\n\n" + ex.StackTrace.ToString();
                WriteErrorLog(errorString);
                OnError("Wrong credentials (user, password) for update location: " + (uri != null ? uri.AbsoluteUri : a_ftp_download_dir) + "\n\nOnly http://, https://, ftp://, sftp://  and file:// are presently supported.");
                return l_filenames;
            }
            return l_filenames;
        }
        /// <summary>
        /// Switches the screen to the distribution view, shows the wait overlay, and loads the
        /// instrument list on a BackgroundWorker. OnNetworkRead runs off the UI thread in DoWork.
        /// The list controls are touched only in RunWorkerCompleted, which BackgroundWorker raises
        /// on the thread that started it. Messages left in errormessage or infomessage are shown
        /// once loading ends, errors first.
        /// </summary>
        private void OnNetworkDist(object sender, RoutedEventArgs e)
        {
            ClearScreen();
            myNetworkingGridDistribution.Visibility = Visibility.Visible;
            myProjectDataLeft.Visibility = Visibility.Visible;
            WaitGrid.Visibility = Visibility.Visible;
            giftext.Text = "Reading NET Service network ...";
            // The history CSV is read only while Nethistory is empty, and its first line is
            // skipped as a header.
            if (Nethistory.Count == 0)
            {
                var fname = @"%UserProfile%\Alligator\Log\NETHistory.csv";
                fname = System.Environment.ExpandEnvironmentVariables(fname);
                if (File.Exists(fname))
                {
                    StreamReader str = new StreamReader(fname);
                    str.ReadLine();
                    while (!str.EndOfStream)
                    {
                        string aline = str.ReadLine();
                        string[] field = aline.Split(',');
                    }
                    str.Close();
                }
            }
            BackgroundWorker worker1 = new BackgroundWorker();
            worker1.WorkerReportsProgress = true;
            // Both lambdas capture liste and list. DoWork fills them and the completed handler
            // reads them, and this order holds because RunWorkerCompleted fires only after DoWork
            // returns.
            List<string> liste = new List<string>();
            List<string[]> list = new List<string[]>();
            worker1.DoWork += (o, args1) =>
            {
                Console.WriteLine(DateTime.Now.ToLongTimeString());
                // OnNetworkRead is called with an empty argument. The first field of each returned
                // row is the name shown in myInstruments.
                list = OnNetworkRead("");
                foreach (string[] sx in list)
                {
                    liste.Add(sx[0]);
                }
            };
            worker1.ProgressChanged += (o, args1) =>
            {
            };
            worker1.RunWorkerCompleted += (o, args1) =>
            {
                myInstruments.ItemsSource = liste;
                // With at least one row, the entry 'common' is selected. With none, infomessage is
                // set so the user is told once the wait overlay closes.
                if (list.Count > 0)
                    myInstruments.SelectedValue = "common";
                else
                    infomessage = "No instruments found.\n\nPlease verify that the connection to the server was esttablished properly.";
                bool none = false;
                // For each client, none becomes true when neither its Code with dots removed nor
                // its Code1 equals any field of any returned row. Contains here compares whole
                // array elements, not substrings.
                for (int m = 0; m < clients.Count; m++)
                {
                    bool found = false;
                    for (int n = 0; n < list.Count; n++)
                    {
                        if (list.ElementAt(n).Contains(clients.ElementAt(m).Code.Replace(".", "")) || list.ElementAt(n).Contains(clients.ElementAt(m).Code1))
                            found = true;
                    }
                    if (!found)
                        none = true;
                }
                // Both URL boxes show dlpath.
                myUrlb.Text = dlpath;
                myUrlb2.Text = dlpath;
                Console.WriteLine(DateTime.Now.ToLongTimeString());
                WaitGrid.Visibility = Visibility.Hidden;
                // An error message takes precedence; the information message is shown only when
                // errormessage is empty.
                if (errormessage.Length > 0)
                    OnError(errormessage);
                else
                if (infomessage.Length > 0)
                    OnInformation(infomessage);


            };
            worker1.RunWorkerAsync();
        }
        /// <summary>
        /// Downloads the contents of folder with no filter flags and opens each .export archive to
        /// build one 14-slot row per archive for Netdg1. It also reads the .instrument.data file
        /// into the two instrument text boxes. The temp folder is a scratch area that must be empty
        /// before each archive is unpacked. Any unexpected exception ends the listing, is logged,
        /// and empties the folder in pathtemp.
        /// </summary>
        private void OnFindModels(string folder)
        {
            try
            {
                List<string> l_filenames = OnNetworkReadFiles(folder, false, false, false);
                string sx = @"%UserProfile%\Alligator\Import\";
                string expandedPath = System.Environment.ExpandEnvironmentVariables(sx);
                string tempDir = @"%UserProfile%\Alligator\temp\";
                tempDir = System.Environment.ExpandEnvironmentVariables(tempDir);
                // The temp folder is created if needed and emptied, so files from an earlier run
                // cannot be read as part of the first archive.
                if (!Directory.Exists(tempDir))
                    Directory.CreateDirectory(tempDir);
                string[] oldFiles = Directory.GetFiles(tempDir);
                for (int i = 0; i < oldFiles.Length; i++)
                {
                    try
                    {
                        File.Delete(oldFiles[i]);
                    }
                    catch (Exception ex)
                    {
                        string errorString = ex.Message + "\n\n" + ex.StackTrace.ToString();
                        WriteErrorLog(errorString);
                    }
                }

                // Both instrument boxes are cleared, so they stay empty when no .instrument.data
                // file is among the names.
                myInstrumentData.Text = "";
                myInstrumentSN.Text = "";
                int count1 = 0;
                List<string[]> treeitem = new List<string[]>();
                foreach (string names in l_filenames)
                {
                    if (names.ToLower().EndsWith(".export"))
                    {
                        // Row slots used here are 0 product code, 1 name, 2 created, 3 file name,
                        // 4 model name, 5 the STDname value, 6 the Sn or sns value, 7 licence
                        // state, and 10 export file name. The grid also binds slot 11.
                        string[] treeitem1 = new string[14];
                        try
                        {
                            // An archive that fails to unpack is logged and skipped without adding
                            // a row. ExtractToDirectory throws when a file of the same name
                            // already exists, which is why temp is emptied after every archive.
                            System.IO.Compression.ZipFile.ExtractToDirectory(expandedPath + names, tempDir);
                        }
                        catch (Exception ex)
                        {
                            string errorString = ex.Message + "\n\n" + ex.StackTrace.ToString();
                            WriteErrorLog(errorString);
                            continue;
                        }
                        var names1 = Directory.GetFiles(tempDir);
                        foreach (string nami in names1)
                        {
                            // Config lines have the form 'Key = value'. The prefix length is cut
                            // off and the rest trimmed, so 'Name = Demo' gives Demo. Later lines
                            // with the same key overwrite earlier ones.
                            if (nami.ToLower().EndsWith(".config"))
                            {
                                StreamReader str = new StreamReader(nami);
                                while (!str.EndOfStream)
                                {
                                    string line_ = str.ReadLine();
                                    if (line_.StartsWith("ProductCode ="))
                                        treeitem1[0] = (line_.Substring(13).Trim());
                                    else
                                    if (line_.StartsWith("Name ="))
                                        treeitem1[1] = (line_.Substring(6).Trim());
                                    else
                                    if (line_.StartsWith("Created ="))
                                        treeitem1[2] = (line_.Substring(9).Trim());
                                    else
                                    if (line_.StartsWith("Filename ="))
                                        treeitem1[3] = (line_.Substring(10).Trim());
                                    else
                                    if (line_.StartsWith("STDname ="))
                                        treeitem1[5] = (line_.Substring(10).Trim());
                                }
                                str.Close();
                            }
                            else
                            if (nami.ToLower().EndsWith(".models") || nami.ToLower().EndsWith(".models-enc"))
                            {
                                // For a model set, slot 4 takes the Mn of the first entry from
                                // models, else localmodels, else mlrmodels, checked in that order.
                                ModelSet modelset = DeSerializeObject(nami, new ModelSet()) as ModelSet;
                                if (modelset.models.Count > 0)
                                {
                                    treeitem1[4] = modelset.models.ElementAt(0).Mn;
                                    // den key hier konvertieren um siche zu sein, dass der Licensee auf diesem PC lauffaehig ist
                                    string[] dec = Encryption.SimpleDecrypt(modelset.models.ElementAt(0).key, auth, auth).Split('.'); //    "free model" or ist "CODE.COMPUTERID" as encrypted text
                                    if (dec[0] == "free model")
                                    {
                                        treeitem1[7] = "free model";
                                    }
                                    else
                                    if (dec[0] == key[0] || dec[1] == key[1])
                                        treeitem1[7] = "for this PC";
                                    else
                                        treeitem1[7] = "not for this PC";
                                }
                                else
                                if (modelset.localmodels.Count > 0)
                                {
                                    treeitem1[4] = modelset.localmodels.ElementAt(0).Mn;
                                }
                                else
                                if (modelset.mlrmodels.Count > 0)
                                {
                                    treeitem1[4] = modelset.mlrmodels.ElementAt(0).Mn;
                                }
                            }
                            else
                            if (nami.ToLower().EndsWith(".eqa"))
                            {
                                // Names ending in .enc.eqa are zip archives. Each inner .eqa entry
                                // is opened with a password made of the entry's comment, a dash
                                // and a decrypted constant, then read from memory, and writes its
                                // model name into slot 4, so the last such entry wins.
                                if (nami.ToLower().EndsWith(".enc.eqa"))
                                {
                                    ZipFile zip = new ZipFile(nami);
                                    ICollection<ZipEntry> files11 = zip.Entries;
                                    Stream mStream11 = new MemoryStream();
                                    for (int ft = 0; ft < files11.Count; ft++)
                                    {
                                        if (files11.ElementAt(ft).FileName.EndsWith(".eqa"))
                                        {
                                            mStream11 = new MemoryStream();
                                            files11.ElementAt(ft).Password = files11.ElementAt(ft).Comment + "-" + Encryption.SimpleDecrypt("dgI81FYqEHIbqNSpil/k6LQUFSgEYg3blO0uN8dw/BM3kFXWH4qOJYcztm8Bx7JyunU5g0zC2MTsCW3E8ct7zZ==", auth, auth);
                                            files11.ElementAt(ft).Extract(mStream11);
                                            PredictionOld modle1 = new PredictionOld();
                                            modle1.readEQA(mStream11);
                                            treeitem1[4] = modle1.mn;
                                            treeitem1[7] = "n.a.";
                                        }
                                    }
                                    zip.Dispose();
                                }
                                else
                                {
                                    // A plain .eqa file is read directly and supplies the model
                                    // name for slot 4.
                                    PredictionOld model = new PredictionOld();
                                    model.readEQA(nami);
                                    treeitem1[4] = model.mn;
                                }
                            }
                            else
                            if (nami.ToLower().EndsWith(".tmodel"))
                            {
                                // A .tmodel file and a .std file both fill slot 6, and whichever
                                // comes later in the directory listing overwrites the other.
                                TModel model = DeSerializeObject(nami, new TModel()) as TModel;
                                treeitem1[6] = model.Sn;
                            }
                            else if (nami.ToLower().EndsWith(".std"))
                            {
                                PredictionOld model = new PredictionOld();
                                model.readSTD(nami);
                                treeitem1[6] = model.sns;
                            }
                        }
                        count1++;
                        // The row records which archive it came from. It is added even if no
                        // recognised file was inside, leaving those slots null.
                        treeitem1[10] = names;
                        treeitem.Add(treeitem1);
                        // The unpacked files are deleted so the next archive extracts into an
                        // empty folder. A file that cannot be deleted is logged and shown in a
                        // message box.
                        for (int i = 0; i < names1.Length; i++)
                        {
                            try
                            {
                                File.Delete(names1[i]);
                            }
                            catch (Exception ex)
                            {
                                string errorString = ex.Message + "\n\n" + ex.StackTrace.ToString();
                                WriteErrorLog(errorString);
                                MessageBox.Show(ex.Message);
                            }
                        }
                    }
                    else
                    if (names.ToLower().EndsWith(".instrument.data"))
                    {
                        // Newlines become dashes, everything but digits and dashes is removed, and
                        // the result is split on dashes. For '900\n1700\n2' this gives 900, 1700
                        // and 2, shown as '900-1700, 2 nm'. A dash inside a line also splits.
                        string allText = File.ReadAllText(expandedPath + names);
                        string[] keys = Regex.Replace(allText.Replace("\n", "-"), "[^0-9-]+", "").Split('-');
                        myInstrumentData.Text = keys[0] + "-" + keys[1] + ", " + keys[2] + " nm";
                        // The serial box takes the last line, after trailing line breaks are
                        // trimmed, without its first three characters, when that line is longer
                        // than seven characters. For a last line 'ABC123456' it shows '123456'. A
                        // shorter last line shows 'no instrument'.
                        string lastText = allText.TrimEnd('\r', '\n');
                        if (lastText.Length - lastText.LastIndexOf("\n") - 4 > 4)
                            myInstrumentSN.Text = lastText.Substring(lastText.LastIndexOf("\n") + 4);
                        else
                            myInstrumentSN.Text = "no instrument";

                    }
                }
                // Existing columns are removed from the last index down, so a removal never shifts
                // an index still to be visited. The new columns bind to array slots by index path,
                // for example '[0]' for the code.
                for (int j = Netdg1.Columns.Count; j > 0; j--)
                    Netdg1.Columns.RemoveAt(j - 1);
                Netdg1.Columns.Add(AddDataGridTextColumn("Code", 70, true, "[0]"));
                Netdg1.Columns.Add(AddDataGridTextColumn("Name", 100, true, "[1]"));
                Netdg1.Columns.Add(AddDataGridTextColumn("Created", 80, true, "[2]"));
                Netdg1.Columns.Add(AddDataGridTextColumn("Model file", 150, true, "[3]"));
                Netdg1.Columns.Add(AddDataGridTextColumn("Annotation", 250, true, "[11]"));
                Netdg1.Columns.Add(AddDataGridTextColumn("Export file", 250, true, "[10]"));
                // Column generation is turned off so only the six defined columns appear for the
                // string-array rows.
                Netdg1.AutoGenerateColumns = false;
                Netdg1.ItemsSource = treeitem;
            }
            catch (Exception ex)
            {
                string errorString = ex.Message + "\n\n" + ex.StackTrace.ToString();
                WriteErrorLog(errorString);
                // Cleanup after a failure empties the folder named by pathtemp. Files that cannot
                // be deleted are logged and shown in a message box.
                string[] oldFiles = Directory.GetFiles(pathtemp);
                for (int i = 0; i < oldFiles.Length; i++)
                {
                    try
                    {
                        File.Delete(oldFiles[i]);
                    }
                    catch (Exception ex1)
                    {
                        errorString = ex1.Message + "\n\n" + ex1.StackTrace.ToString();
                        WriteErrorLog(errorString);
                        MessageBox.Show(ex1.Message);
                    }
                }
            }
        }
        #endregion
    }
}

/*
 * Lists the folders at a configured update location over HTTP(S), a local or shared file path, FTP
 * or SFTP, giving each folder as a two-element string array: a display name and extra text.
 * OnNetworkRead reads the location, credentials, port and key file from a_url, turns the address
 * into dlpath and then branches on its scheme. In every branch, a folder name equal to a client's
 * Code with its dots removed is shown as that client's "Name (Code1)", and names beginning with
 * "backu" (ignoring case) are dropped. Problems are reported either at once through OnError or
 * OnInformation, or by setting errormessage or infomessage, and exceptions are written with
 * WriteErrorLog; the list built so far is then returned.
 */
using System;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Threading;

using Renci.SshNet;
using Renci.SshNet.Sftp;

namespace GarteTix
{
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Returns one {name, info} pair per folder under the location plus subfolder; subfolder ""
        /// means the top level. At the top level, HTTP, file and FTP locations must also contain a
        /// "common" folder, and the SFTP branch creates folders for clients that have none. The
        /// second element is empty except in the SFTP branch, where it may hold the contents of an
        /// ".instrument.data" file.
        /// </summary>
        private List<String[]> OnNetworkRead(String subfolder)
        {
            Console.WriteLine(DateTime.Now.ToLongTimeString());

            List<String[]> a = new List<string[]>();
            // Both message fields are cleared first so that after return they hold only what this
            // call set.
            errormessage = "";
            infomessage = "";
            
            // a_url is read by position: 0 location, 1 user, 2 password, 3 port text and 4 private
            // key file path; the last two are used only by the SFTP branch.
            string url_location = a_url[0];

            if (url_location.Length == 0)
            {
                // An empty location is reported through OnInformation rather than errormessage,
                // and an empty list is returned.
                OnInformation("URL location to browse server site for update models is empty.\n\nCheck program settings.");
                return a;
            }
            string user = a_url[1];
            string password = a_url[2];
            string p = a_url[3];
            string key = a_url[4];


            WebClient m_dld = null;
            Uri u = null;

            if (url_location.Length > 0 &&
                !url_location.StartsWith("http://") &&
                !url_location.StartsWith("https://") &&
                !url_location.StartsWith("ftp://") &&
                !url_location.StartsWith("sftp://") &&
                !url_location.StartsWith("file://"))
            {
                if (!Directory.Exists(url_location))
                {
                    errormessage = "URL location: '" + url_location + "' does not exist.";
                    return a;
                }
                else
                    this.dlpath = @"file://" + url_location;
            }
            else
                dlpath = url_location;
            if (!dlpath.EndsWith("/") && !dlpath.EndsWith("\\"))
                dlpath += "/";

            if (subfolder.Length > 0)
                dlpath = dlpath + subfolder + "/";

            // The user's import folder, expanded from %UserProfile%; only the SFTP branch uses it,
            // to read .instrument.data files by name.
            String ap = "%UserProfile%\\Alligator\\Import\\";
            String path = System.Environment.ExpandEnvironmentVariables(ap);

            try
            {
                // A malformed dlpath throws here and ends in the outer catch. The old temp.html is
                // deleted so the HTTP branch downloads into a fresh file.
                u = new Uri(dlpath);
                if (File.Exists(pathtemp + "temp.html"))
                    File.Delete(pathtemp + "temp.html");

                // The "http" prefix also matches https addresses, so both go through this branch.
                if (u.AbsoluteUri.StartsWith("http"))
                {
                    // A HEAD request with a 2-second timeout only checks that the location answers
                    // with these credentials. Any failure, such as an error status or a timeout,
                    // is logged and shown through OnError, and an empty list is returned.
                    WebRequest x = WebRequest.Create(new Uri(dlpath));
                    x.Method = "HEAD";
                    x.Credentials = new NetworkCredential(user, password);
                    x.Timeout = 2000;
                    bool a_val = false;

                    try
                    {
                        using (WebResponse response = x.GetResponse())
                        { a_val = true; }
                    }
                    catch (Exception ex)
                    {
                        string message = ex.Message + "\n\n" + ex.StackTrace.ToString(); WriteErrorLog(message);
                        a_val = false;

                        OnError("URL location " + u + " is missing. \n\nCheck URL settings in options.");
                        return a;
                    }

                    // At the top level a second HEAD check requires a "common/" folder under the
                    // location; subfolder listings skip this check.
                    if (subfolder.Length == 0)
                    {
                        x.Abort();
                        x = WebRequest.Create(new Uri(u + "common/"));
                        x.Method = "HEAD";
                        x.Credentials = new NetworkCredential(user, password);
                        x.Timeout = 2000;
                        a_val = false;

                        try
                        {
                            using (WebResponse response = x.GetResponse())
                            { a_val = true; }
                        }
                        catch (Exception ex)
                        {
                            string message = ex.Message + "\n\n" + ex.StackTrace.ToString(); WriteErrorLog(message);
                            a_val = false;
                            OnError("Folder 'common' under URL location " + u + " is missing. \n\nCheck URL settings in options.");
                            return a;
                        }
                    }
                    x.Abort();


                    List<string> files = new List<string>();
                    if (a_val)
                    {
                        // The server's directory listing page is saved to pathtemp + "temp.html"
                        // and then read back as text.
                        using (m_dld = new WebClient())
                        {
                            m_dld.Credentials = new NetworkCredential(user, password);
                            m_dld.DownloadFile(u, pathtemp + "temp.html");
                        }
                        // Putting a line break before each "<a " and after each "/a>" moves every
                        // anchor to the start of its own line. The loop below then only needs to
                        // look at lines starting with "<a ".
                        string[] lines = File.ReadAllText(pathtemp + "temp.html").Replace("<a ", "\n<a ").Replace("/a>", "/a>\n").Split('\n');

                        for (int i = 0; i < lines.Length; i++)
                        {
                            if (lines[i].StartsWith("<a "))
                            {
                                // Takes the href value between its quotes and expects the closing
                                // quote to be followed directly by ">". Example: for <a
                                // href="abc/"> the href index is 3, so the start is 9 and the
                                // length is 14 - 3 - 7 = 4, giving "abc/".
                                string fileName = lines[i].Substring(
                                        lines[i].IndexOf("href=") + 6,
                                         lines[i].IndexOf(">", lines[i].IndexOf("href=") + 5) - lines[i].IndexOf("href=") - 7);

                                // Only entries ending in "/" count as folders, and the trailing
                                // slash is cut off, so "abc/" becomes "abc". Folder names of one
                                // or two characters are dropped, as are anchors on lines
                                // containing "Parent".
                                if (fileName.Length > 3 && fileName.EndsWith("/") &&
                                    !lines[i].Contains("Parent")) files.Add(fileName.Substring(0, fileName.Length - 1));
                            }

                        }

                        for (int i = 0; i < files.Count; i++)
                        {
                            // Names starting with ".ht" or, ignoring case, "backu" are skipped
                            // before the client lookup. A name equal to a client's Code without
                            // its dots (Code "12.3", folder "123") is shown as "Name (Code1)"
                            // instead.
                            if (!files.ElementAt(i).StartsWith(".ht") && !files.ElementAt(i).ToLower().StartsWith("backu"))
                            {
                                for (int ii = 0; ii < clients.Count; ii++)
                                    if (files.ElementAt(i) == clients.ElementAt(ii).Code.Replace(".", ""))
                                        files[i] = clients.ElementAt(ii).Name + " (" + clients[ii].Code1 + ")";
                                a.Add(new string[] { files.ElementAt(i), "" });
                            }
                        }
                    }
                }
                else if (u.AbsoluteUri.StartsWith("file:"))
                {
                    try
                    {
                        // LocalPath is unescaped and keeps the host of a network share, so it can
                        // be passed to the file system directly.
                        if (!Directory.Exists(u.LocalPath))
                        {
                            OnError("URL location " + u + " is missing or not accessible. \n\nCheck URL settings in options.");
                            return a;
                        }
                    }
                    catch (Exception ex)
                    {
                        string message = ex.Message + "\n\n" + ex.StackTrace.ToString(); WriteErrorLog(message);
                        OnError("URL location " + u + " is missing or not accessible. \n\nCheck URL settings in options.");
                        return a;
                    }
                    try
                    {
                        // Either a failed existence check or an exception thrown by it ends with
                        // OnError and an empty list.
                        if (subfolder.Length == 0)
                        {
                            // LocalPath keeps the trailing separator taken from dlpath, so
                            // "common" is appended as a child folder name.
                            if (!Directory.Exists(u.LocalPath + "common"))
                            {
                                OnError("Folder 'common' under the URL location " + u + " is missing or not accessible." + "\n\nCheck URL settings in options.");
                                return a;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        string message = ex.Message + "\n\n" + ex.StackTrace.ToString(); WriteErrorLog(message);
                        OnError("Folder 'common' under the URL location " + u + " is missing or not accessible." + "\n\nCheck URL settings in options.");
                        return a;
                    }


                    // Only directories directly under the location are listed and files are
                    // ignored; unlike the HTTP and FTP branches, no ".ht" filter applies here.
                    string[] files = Directory.GetDirectories(u.LocalPath);
                    for (int i = 0; i < files.Length; i++)
                    {
                        files[i] = files[i].Substring(files[i].Replace("\\", "/").LastIndexOf("/") + 1);
                        for (int ii = 0; ii < clients.Count; ii++)
                            if (files[i] == clients.ElementAt(ii).Code.Replace(".", ""))
                                files[i] = clients.ElementAt(ii).Name + " (" + clients[ii].Code1 + ")";
                        // Here the "backu" test runs after the client lookup, so it checks the
                        // display name.
                        if (!files[i].ToLower().StartsWith("backu"))
                            a.Add(new String[] { files[i], "" });

                    }

                }
                else if (u.AbsoluteUri.StartsWith("ftp:"))
                {
                    // Lists the names under dlpath in active mode (passive off) with a 5-second
                    // timeout. A failed request is aborted, logged and reported through OnError,
                    // and an empty list is returned.
                    FtpWebRequest ftpreq = (FtpWebRequest)WebRequest.Create(dlpath);
                    ftpreq.Credentials = new NetworkCredential(user, password);
                    ftpreq.Method = WebRequestMethods.Ftp.ListDirectory;
                    ftpreq.UsePassive = false;
                    ftpreq.Timeout = 5000;
                    FtpWebResponse response = null;
                    StreamReader reader = null;
                    bool a_val = false;

                    try
                    {
                        response = (FtpWebResponse)ftpreq.GetResponse();
                        reader = new StreamReader(response.GetResponseStream());

                        a_val = true;
                    }
                    catch (Exception ex)
                    {
                        string message = ex.Message + "\n\n" + ex.StackTrace.ToString(); WriteErrorLog(message);
                        a_val = false;
                        ftpreq.Abort();
                        OnError("URL location " + u + " is missing. \n\nCheck URL settings in options.");
                        return a;
                    }


                    List<string> files = new List<string>();
                    if (a_val)
                    {
                        // Reading stops at the first empty line as well as at the end of the
                        // stream. Each line is cut to the text after its last "/", so "dir/123"
                        // becomes "123". Files and folders are not told apart in this listing.
                        string fileName = reader.ReadLine();
                        while (!string.IsNullOrEmpty(fileName))
                        {
                            string[] text = fileName.Split('/');
                            fileName = text[text.Count() - 1];
                            files.Add(fileName);
                            fileName = reader.ReadLine();
                        }
                        reader.Close();
                        for (int i = 0; i < files.Count; i++)
                        {
                            if (!files.ElementAt(i).StartsWith(".ht"))
                            {
                                for (int ii = 0; ii < clients.Count; ii++)
                                    if (files.ElementAt(i) == clients.ElementAt(ii).Code.Replace(".", "")) files[i] = clients.ElementAt(ii).Name + " (" + clients[ii].Code1 + ")";
                                if (!files[i].ToLower().StartsWith("backu")) a.Add(new String[] { files.ElementAt(i), "" });
                            }
                        }
                    }
                    // The top-level check for "common/" runs after the list has been filled, so if
                    // it fails the returned list still holds those entries.
                    if (subfolder.Length == 0)
                    {
                        ftpreq.Abort();
                        ftpreq = (FtpWebRequest)WebRequest.Create(dlpath + "common/");
                        ftpreq.Credentials = new NetworkCredential(user, password);
                        ftpreq.Method = WebRequestMethods.Ftp.ListDirectory;
                        ftpreq.UsePassive = false;
                        ftpreq.Timeout = 2000;
                        response = null;
                        a_val = false;

                        try
                        {
                            response = (FtpWebResponse)ftpreq.GetResponse();
                            a_val = true;
                        }
                        catch (Exception ex)
                        {
                            string message = ex.Message + "\n\n" + ex.StackTrace.ToString(); WriteErrorLog(message);
                            ftpreq.Abort();
                            a_val = false;
                            OnError("Folder 'common' under the URL location " + u + " is missing. \n\nCheck URL settings in options.");
                            return a;
                        }
                    }
                    ftpreq.Abort();
                }
                else if (u.AbsoluteUri.StartsWith("sftp:"))
                {
                    try
                    {

                        // folder stays empty, so ListDirectory receives only the subfolder,
                        // resolved by the server relative to its working directory.
                        string folder = "";
                        var authMethods = new List<AuthenticationMethod>();
                        // Password authentication is always offered. A key file is added as a
                        // second method only when key is neither " " nor "", so both of those
                        // values mean no key. A key path that doesn't exist ends the call through
                        // OnError.
                        authMethods.Add(new PasswordAuthenticationMethod(user, password));

                        PrivateKeyFile[] folders = null;
                        if (key != " ")
                        {
                            if (key != "")
                            {
                                if (File.Exists(key))
                                {
                                    var keyFile = new PrivateKeyFile(key);
                                    folders = new[] { keyFile };

                                    authMethods.Add(new PrivateKeyAuthenticationMethod(user, folders));
                                }
                                else
                                {
                                    OnError("File " + key + " missing.");
                                    return a;
                                }
                            }
                        }

                        int port = 10;
                        Int32.TryParse(p, out port);

                        var connectionInfo = new ConnectionInfo(dlpath.Substring(7, dlpath.Length - 8 - subfolder.Length).Replace("/", ""), port, user, authMethods.ToArray());
                        using (var client = new SftpClient(connectionInfo))
                        {
                            try
                            {
                                // A failed connection sets infomessage, not errormessage, and
                                // returns. The exception text itself is shown only when it
                                // mentions "timed out".
                                client.Connect();
                            }
                            catch (Exception ex)
                            {
                                string message = ex.Message + "\n\n" + ex.StackTrace.ToString(); WriteErrorLog(message);

                                Console.Out.WriteLine($"An exception has been caught {ex.ToString()}");
                                if (message.Contains("timed out")) infomessage = "URL location " + u + ":\n\n" + message;
                                else infomessage = "URL location " + u + " is missing. \n\nCheck URL settings in options.";
                                return a;
                            }

                            try
                            {
                                var files1 = client.ListDirectory(folder + subfolder);
                                // clients1 records which clients a listed folder matched, so the
                                // top-level pass below can create folders for the others.
                                bool[] clients1 = new bool[clients.Count];
                                for (int i_4 = 0; i_4 < clients.Count; i_4++) clients1[i_4] = false;

                                foreach (var file in files1)
                                {

                                    Console.WriteLine(DateTime.Now.ToLongTimeString() + " 1");
                                    // Only directories are kept, and names of four characters or
                                    // fewer are skipped; this also drops the "." and ".." entries
                                    // of the SFTP listing.
                                    if (file.IsDirectory && !file.Name.ToLower().StartsWith("backu") && file.Name.Length > 4)
                                    {
                                        string value = file.Name;
                                        for (int i = 0; i < clients.Count; i++)
                                            if (file.Name == clients.ElementAt(i).Code.Replace(".", "")) { value = clients.ElementAt(i).Name + " (" + clients[i].Code1 + ")"; clients1[i] = true; }

                                        string value2 = "";
                                        // Outside "backup/" subfolders, each folder's files are
                                        // fetched with OnNetworkReadFiles. For a top-level call
                                        // the path starts with "/" because subfolder is empty.
                                        if (!subfolder.ToLower().StartsWith("backup/"))
                                        {
                                            List<string> files2 = OnNetworkReadFiles(subfolder + "/" + file.Name, false, false, false);
                                            foreach (string fileName in files2)
                                            {
                                                // When a returned name starts with
                                                // ".instrument.data" (ignoring case), that file is
                                                // read from the import folder. Its lines, joined
                                                // with ", ", become the second element; if several
                                                // names match, the last one wins.
                                                if (fileName.ToLower().StartsWith(".instrument.data"))
                                                {
                                                    value2 = File.ReadAllText(path + fileName).Replace("\n", ", ");
                                                }
                                            }
                                        }

                                        a.Add(new string[] { value, value2 });
                                    }
                                }
                                try
                                {
                                    // At the top level, every client from index 2 on that no
                                    // listed folder matched gets a folder named by its Code
                                    // without dots. Its display entry is inserted before the
                                    // list's last entry. The first two clients are never created
                                    // this way. A failure here keeps the entries read so far and
                                    // only sets errormessage.
                                    if (subfolder == "")
                                    {
                                        for (int i = 2; i < clients.Count; i++)
                                            if (!clients1[i])
                                            {
                                                client.CreateDirectory(clients.ElementAt(i).Code.Replace(".", ""));
                                                a.Insert(a.Count - 1, new String[] { clients.ElementAt(i).Name + " (" + clients[i].Code1 + ")", "" });
                                            }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    string message = ex.Message + "\n\n" + ex.StackTrace.ToString(); WriteErrorLog(message);
                                    errormessage = "Missing permissions for URL location under " + u + ".";
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any failure while listing disconnects, sets infomessage and
                                // returns the entries collected so far.
                                string message = ex.Message + "\n\n" + ex.StackTrace.ToString(); WriteErrorLog(message);

                                Console.Out.WriteLine($"An exception has been caught {ex.ToString()}");
                                client.Disconnect();
                                infomessage = "Cannot read from URL location under " + u + ". \n\nCheck URL settings in options.";
                                return a;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions outside the inner handlers, such as from loading the key file
                        // or from building the connection info, are only logged. The method then
                        // returns whatever it has collected.
                        string message = ex.Message + "\n\n" + ex.StackTrace.ToString(); WriteErrorLog(message);
                    }
                }

                else
                {
                    errormessage = "Wrong format of update location: " + u.AbsoluteUri + "\n\nOnly http://, https://, ftp://, sftp://  and file:// are presently supported.";
                    return a;
                }
            }

            catch (Exception ex)
            {
                // Exceptions not handled inside a branch end here, including an invalid address at
                // the Uri constructor and a failed listing download. The error is logged,
                // errormessage is set and the list so far is returned.
                string message = ex.Message + "\n\n" + ex.StackTrace.ToString(); WriteErrorLog(message);
                errormessage = "Wrong credentials (user, password) for update location: " + (u == null ? dlpath : u.AbsoluteUri) + "\n\nOnly http://, https://, ftp://, sftp://  and file:// are presently supported.";
                return a;
            }

            return a;
        }
    }
}

/*
 * Uploads model export files to per-client folders at a configured location, removes them again,
 * and wires these actions to the window's selection and button handlers. OnAddModel and
 * OnDeleteModel turn the selected instrument text into one or more folder names and pass each file
 * or selected row to OnUploadModels or OnDeleteModels. Those two read location, user, password,
 * port and key path by position from a_url, normalise the location and branch on its scheme
 * (http/https, file, ftp, sftp). Each branch checks that the target exists, then transfers or
 * deletes, adds an entry to Nethistory and reloads the folder with OnFindModels. Failures are
 * logged with WriteErrorLog and reported through OnError or a dialog, and they end that call
 * before the history entry is written.
 */
using Alligator;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Renci.SshNet;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using Environment = System.Environment;
using Exception = System.Exception;
using File = System.IO.File;
using FileInfo = System.IO.FileInfo;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Copies localFile into folder under the configured location and records the upload under
        /// the client name given in name; on success the same folder is then listed again through
        /// OnFindModels.
        /// </summary>
        private void OnUploadModels(string folder, string localFile, string name)
        {
            // a_url is read by position: 0 is the location, 1 the user, 2 the password, 3 the port
            // and 4 the private key path; only the sftp branch uses port and key path.
            string url = a_url[0];
            string user = a_url[1];
            string password = a_url[2];
            string port = a_url[3];
            string key_path = a_url[4];

            WebClient client = null;
            Uri webaddress = null;
            string webPath;

            // An empty location stops here, before the import folder is created and before any
            // network call is made.
            if (url.Length == 0)//is missing
            {
                OnError("URL location to browse for updated models is empty.");
                return;
            }
            if (url.Length > 0 && !(url.StartsWith("http://") || url.StartsWith("https://") || url.StartsWith("ftp://") || url.StartsWith("sftp://") || url.StartsWith("file://")))//is a file?
            {
                if (Directory.Exists(url))
                    webPath = "file://" + url;
                else
                {
                    OnError("URL location: '" + a_url[0] + "' does not exist.");
                    return;
                }
            }
            else
                webPath = url;


            if (!webPath.EndsWith("/") && !webPath.EndsWith("\\"))
                webPath += "/";

            // The import folder under the user profile is created if it is missing, and the sftp
            // branch empties it before connecting; the temp path is used only to remove a leftover
            // temp.html before the transfer.
            string importPath = "%UserProfile%\\Alligator\\Import\\";
            string expandedimportPath = Environment.ExpandEnvironmentVariables(importPath);
            string tempPath = "%UserProfile%\\Alligator\\temp\\";
            tempPath = Environment.ExpandEnvironmentVariables(tempPath);
            if (!Directory.Exists(expandedimportPath))
            {
                Directory.CreateDirectory(expandedimportPath);
            }

            // Any exception not caught inside a branch, such as one from the Uri constructor,
            // File.Copy or the ftp stream copy, reaches the outer catch, which logs it and reports
            // it as a credentials problem for the location.
            try
            {
                webaddress = new Uri(webPath);
                if (File.Exists(tempPath + @"temp.html"))
                    File.Delete(tempPath + @"temp.html");

                // AbsoluteUri begins with the scheme, so this test matches both http and https;
                // since sftp does not begin with ftp:, each location reaches exactly one of the
                // five branches below.
                if (webaddress.AbsoluteUri.StartsWith("http"))
                {

                    // Two HEAD requests with the same credentials must both succeed, first on the
                    // root location and then on its common subfolder; a failed request throws, and
                    // its catch logs, reports and returns.
                    WebRequest requestCheck = WebRequest.Create(new Uri(webPath));
                    requestCheck.Method = "HEAD";
                    requestCheck.Credentials = new NetworkCredential(user, password);

                    bool urlExists = false;
                    try
                    {
                        WebResponse rc = requestCheck.GetResponse();
                        urlExists = true;
                    }
                    catch (Exception ex) // if exception thrown then couldn't get response from address
                    {
                        string errors = ex.Message + "\n\n" + ex.StackTrace.ToString();
                        WriteErrorLog(errors);
                        urlExists = false;
                        OnError("URL location " + webaddress + " is missing. \n\nCheck URL settings in options.");
                        return;
                    }
                    requestCheck.Abort();
                    // webaddress already ends in a slash, so common/ is appended directly to form
                    // the subfolder address.
                    WebRequest request = WebRequest.Create(new Uri(webaddress + "common/"));//test if client uses this model
                    request.Method = "HEAD";
                    request.Credentials = new NetworkCredential(user, password);
                    urlExists = false;
                    try
                    {
                        WebResponse rc = request.GetResponse();
                        urlExists = true;
                    }
                    catch (Exception ex) // if exception thrown then couldn't get response from address
                    {
                        string errors = ex.Message + "\n\n" + ex.StackTrace.ToString();
                        WriteErrorLog(errors);
                        urlExists = false;
                        OnError("Folder 'common' under URL location " + webaddress + " is missing. \n\nCheck URL settings in options.");
                        return;
                    }

                    // urlExists can only be true at this point, because both catches above return
                    // when a check fails.
                    if (urlExists)
                    {
                        using (client = new WebClient())
                        {
                            client.Credentials = new NetworkCredential(user, password);
                            try
                            {
                                // The target is folder/filename under the root, with the file name
                                // taken after the last slash or backslash of localFile; Replace
                                // keeps the length, so that index also fits the original string.
                                // C:\exp\a.export in folder X1 gives rootX1/a.export.
                                webaddress = new Uri(webaddress + folder + "/" + localFile.Substring(localFile.Replace(@"\", "/").LastIndexOf("/") + 1));
                                // Passing null as the method lets WebClient choose its default
                                // upload method for the address's scheme.
                                client.UploadFile(webaddress, null, localFile);
                            }
                            catch (Exception e)
                            {
                                string errors = e.Message + "\n\n" + e.StackTrace.ToString();
                                WriteErrorLog(errors);
                                OnError("Upload of '" + localFile + "' to " + webaddress + " failed.");
                                return;
                            }
                        }
                    }
                }
                else if (webaddress.AbsoluteUri.StartsWith("file:"))
                {
                    try
                    {
                        // For file: locations the local path comes from LocalPath, so the root
                        // and "common" are checked as directories on disk.
                        if (!Directory.Exists(webaddress.LocalPath))
                        {
                            OnError("URL location " + webaddress + " is missing or not accessible. \n\nCheck URL settings in options.");
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        string errors = e.Message + "\n\n" + e.StackTrace.ToString();
                        WriteErrorLog(errors);
                        OnError("URL location " + webaddress + " is missing or not accessible. \n\nCheck URL settings in options.");
                        return;
                    }
                    try//test if client url contains this model
                    {
                        if (!Directory.Exists(webaddress.LocalPath + "common"))
                        {
                            OnError("Folder 'common' under the URL location " + webaddress + " is missing or not accessible. \n\nCheck URL settings in options.");
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        string errors = e.Message + "\n\n" + e.StackTrace.ToString();
                        WriteErrorLog(errors);
                        OnError("Folder 'common' under the URL location " + webaddress + " is missing or not accessible. \n\nCheck URL settings in options.");
                        return;
                    }


                    // Overwrite is true, so a file of the same name already in the target folder
                    // is replaced; the file name is derived as in the http branch.
                    File.Copy(localFile, webaddress.LocalPath + folder + "/" + localFile.Substring(localFile.Replace(@"\", "/").LastIndexOf("/") + 1), true);

                }
                else if (webaddress.AbsoluteUri.StartsWith("ftp:"))
                {
                    FtpWebResponse response = null;
                    StreamReader reader = null;
                    // Listing the target folder serves as the existence check for ftp; here the
                    // client folder is checked instead of common, and passive mode is switched off
                    // for every request in this branch.
                    FtpWebRequest request = (FtpWebRequest)WebRequest.Create(webPath + folder + "/");//test if client uses this model
                    request.Credentials = new NetworkCredential(user, password);
                    request.Method = WebRequestMethods.Ftp.ListDirectory;
                    request.UsePassive = false;


                    bool urlExists = false;
                    try
                    {
                        response = (FtpWebResponse)request.GetResponse();
                        reader = new StreamReader(response.GetResponseStream());
                        urlExists = true;
                    }
                    catch (Exception e) // if exception thrown then couldn't get response from address
                    {
                        string errors = e.Message + "\n\n" + e.StackTrace.ToString();
                        WriteErrorLog(errors);
                        urlExists = false;
                        OnError("Folder '" + folder + "' under the URL location " + webaddress + " is missing. \n\nCheck URL settings in options.");
                        return;
                    }
                    request.Abort();

                    if (urlExists)
                    {
                        // The substring starts at the last backslash and so includes it:
                        // C:\exp\a.export in folder X1 gives rootX1\a.export as the request
                        // address.
                        request = (FtpWebRequest)WebRequest.Create(webPath + folder + localFile.Substring(localFile.LastIndexOf("\\")));
                        request.Credentials = new NetworkCredential(user, password);
                        request.Method = WebRequestMethods.Ftp.UploadFile;
                        request.UsePassive = false;
                        // KeepAlive off closes the control connection after this request, and
                        // UseBinary transfers the bytes of the export file unchanged.
                        request.KeepAlive = false;
                        request.UseBinary = true;


                        FileInfo fileInfo = new FileInfo(localFile);
                        // ContentLength is set from the size on disk before the request stream is
                        // opened.
                        request.ContentLength = fileInfo.Length;
                        int bufferLength = 2048;
                        byte[] buffer = new byte[bufferLength];
                        int contentLength;
                        FileStream fs = fileInfo.OpenRead();
                        Stream stream = request.GetRequestStream();
                        // The file is copied in 2048-byte chunks until Read returns 0; a 5000-byte
                        // file is written as 2048, 2048 and 904 bytes, then the fourth read
                        // returns 0 and ends the loop.
                        contentLength = fs.Read(buffer, 0, bufferLength);

                        while (contentLength != 0)
                        {
                            stream.Write(buffer, 0, contentLength);
                            contentLength = fs.Read(buffer, 0, bufferLength);
                        }
                        stream.Close();
                        fs.Close();
                    }
                }
                else if (webaddress.AbsoluteUri.StartsWith("sftp:"))
                {
                    try
                    {
                        // Files in the import folder are deleted one by one; a locked file is
                        // logged and shown in a message box, and the loop goes on with the next
                        // file.
                        string[] fileList2 = Directory.GetFiles(expandedimportPath);
                        for (int i = 0; i < fileList2.Length; i++)
                        {
                            try { File.Delete(fileList2[i]); }
                            catch (Exception e)
                            {
                                string errors = e.Message + "\n\n" + e.StackTrace.ToString();
                                WriteErrorLog(errors);
                                System.Windows.MessageBox.Show("File '" + fileList2[i] + "'cannot be deleted. Please close the program that opened the file.");
                            }
                        }

                        // Password authentication is always offered first; a key file is added as
                        // a second method only when key_path is neither a single space nor empty.
                        var authMethods = new List<AuthenticationMethod>();
                        authMethods.Add(new PasswordAuthenticationMethod(user, password));

                        PrivateKeyFile[] keyFiles = null;
                        if (key_path == " ")
                        {
                        }
                        else if (key_path == "")
                        {

                        }
                        else
                        {
                            // A key path that names no existing file stops the upload and is
                            // reported, rather than falling back to the password alone.
                            if (File.Exists(key_path))
                            {
                                PrivateKeyFile keyFile = new PrivateKeyFile(key_path);
                                keyFiles = new[] { keyFile };
                                authMethods.Add(new PrivateKeyAuthenticationMethod(user, keyFiles));
                            }
                            else
                            { 
                                OnError("File " + key_path + " missing.");
                                return;
                            }
                        }

                        // po receives the number parsed from a_url[3]; for example the text 22
                        // gives port 22.
                        int po = 10;
                        Int32.TryParse(port, out po);

                        var connectionInfo = new ConnectionInfo(webPath.Substring(7, webPath.Length-8), po,
                            user, authMethods.ToArray());
                        
                        
                        // The using block disposes the client on every exit from it, including the
                        // returns inside the two catches.
                        using (var client1 = new SftpClient(connectionInfo))
                        {
                            try
                            {
                                client1.Connect();
                            }
                            catch (Exception e)
                            {
                                string errors = e.Message + "\n\n" + e.StackTrace.ToString();
                                WriteErrorLog(errors);
                                OnError("URL location " + webaddress + " is missing. \n\nCheck URL settings in options.");
                                return;
                            }

                            try
                            {
                                using (var fileStream = new FileStream(localFile, FileMode.Open))
                                {
                                    // The remote path is relative to the login directory: folder
                                    // X1 and C:\exp\a.export give X1\a.export, which the first
                                    // Replace turns into X1/a.export.
                                    string serverpath = folder + localFile.Substring(localFile.LastIndexOf("\\"));
                                    serverpath = serverpath.Replace(@"\", "/");
                                    client1.UploadFile(fileStream, serverpath.Replace(@"\\", @"/"));
                                }
                            }
                            catch (Exception e)
                            {
                                string errors = e.Message + "\n\n" + e.StackTrace.ToString();
                                WriteErrorLog(errors);
                                OnError("Upload of '" + localFile + "' to " + webaddress + " failed.");
                                return;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        string errors = e.Message + "\n\n" + e.StackTrace.ToString();
                        WriteErrorLog(errors);
                        OnError("Upload of '" + localFile + "' to " + webaddress + " failed.");
                        return;
                    }
                }
                else
                {
                    // A location whose scheme matches none of the tests above is rejected with no
                    // transfer and no history entry.
                    OnError("Wrong format of update location: " + webaddress.AbsoluteUri + "\n\nOnly http://, ftp://, sftp://  and file:// are presently supported.");
                    return;
                }
                // The history entry is written whenever a branch reaches its end without
                // returning. Transfer errors are reported and return inside the branch, so they
                // do not reach this line.
                Message message = new Message(localFile.Substring(localFile.LastIndexOf("\\") + 1), name, folder, "uploaded a model to NET Service", "", Environment.UserName);
                // The entry holds the bare file name, the client name, the folder, a fixed action
                // text, an empty field and the Windows user name.
                Nethistory.Add(message);
            }
            catch (Exception e)
            {
                string errors = e.Message + "\n\n" + e.StackTrace.ToString();
                WriteErrorLog(errors);
                // webaddress is still null when the Uri constructor failed, so the raw webPath is
                // shown in that case.
                OnError("Wrong credentials (user, password) for update location: " + (webaddress != null ? webaddress.AbsoluteUri : webPath) + "\n\nOnly http://, ftp://, sftp://  and file:// are presently supported.");
                return;
            }

            // OnFindModels is reached only when no branch returned early, and it uses the same
            // folder that received the file.
            OnFindModels(folder);

        }

        /// <summary>
        /// Removes the model file named by column 10 of the selected row from folder, with the same
        /// location normalisation and existence checks as OnUploadModels; name is stored in the
        /// history entry.
        /// </summary>
        private void OnDeleteModels(string folder, string[] item, string name)
        {
            string url = a_url[0];
            string user = a_url[1];
            string password = a_url[2];
            string port = a_url[3];
            string key_path = a_url[4];

            Uri webaddress = null;
            string webPath;

            if (url.Length == 0)//is missing
            {
                OnError("URL location to browse for updated models is empty.");
                return;
            }
            if (url.Length > 0 && !(url.StartsWith("http://") || url.StartsWith("https://") || url.StartsWith("ftp://") || url.StartsWith("sftp://") || url.StartsWith("file://")))//is a file?
            {
                if (Directory.Exists(a_url[0]))
                    webPath = "file://" + a_url[0];
                else
                {
                    OnError("URL location: '" + a_url[0] + "' does not exist.");
                    return;
                }
            }
            else
                webPath = url;


            // The trailing separator lets common, folder and the file name be appended without
            // extra separators.
            if (!webPath.EndsWith("/") && !webPath.EndsWith("\\"))
                webPath += "/";

            string importPath = "%UserProfile%\\Alligator\\Import\\";
            string expandedimportPath = Environment.ExpandEnvironmentVariables(importPath);
            string tempPath = "%UserProfile%\\Alligator\\temp\\";
            tempPath = Environment.ExpandEnvironmentVariables(tempPath);
            if (!Directory.Exists(expandedimportPath))
            {
                Directory.CreateDirectory(expandedimportPath);
            }

            // As in OnUploadModels, exceptions that escape the branches are logged and reported as
            // a credentials problem by the outer catch.
            try
            {
                webaddress = new Uri(webPath);
                if (File.Exists(tempPath + @"temp.html"))
                    File.Delete(tempPath + @"temp.html");


                if (webaddress.AbsoluteUri.StartsWith("http"))
                {

                    // The root and its common folder are checked with HEAD requests using the
                    // configured credentials, in the same order as for upload.
                    WebRequest requestCheck = WebRequest.Create(new Uri(webPath));
                    requestCheck.Method = "HEAD";
                    requestCheck.Credentials = new NetworkCredential(user, password);

                    bool urlExists = false;
                    try
                    {
                        WebResponse rc = requestCheck.GetResponse();
                        urlExists = true;
                    }
                    catch (Exception e) // if exception thrown then couldn't get response from address
                    {
                        string errors = e.Message + "\n\n" + e.StackTrace.ToString();
                        WriteErrorLog(errors);
                        urlExists = false;
                        OnError("URL location " + webaddress + " is missing. \n\nCheck URL settings in options.");
                        return;
                    }
                    requestCheck.Abort();
                    WebRequest request = WebRequest.Create(new Uri(webaddress + "common/"));
                    request.Method = "HEAD";
                    request.Credentials = new NetworkCredential(user, password);
                    urlExists = false;
                    try
                    {
                        WebResponse rc = request.GetResponse();
                        urlExists = true;
                    }
                    catch (Exception e) // if exception thrown then couldn't get response from address
                    {
                        string errors = e.Message + "\n\n" + e.StackTrace.ToString();
                        WriteErrorLog(errors);
                        urlExists = false;
                        OnError("Folder 'common' under URL location " + webaddress + " is missing. \n\nCheck URL settings in options.");
                        return;
                    }
                }
                else if (webaddress.AbsoluteUri.StartsWith("file:"))
                {
                    try
                    {
                        // For file locations LocalPath gives the directory on disk, and both the
                        // root and its common subfolder must exist.
                        if (!Directory.Exists(webaddress.LocalPath))
                        {
                            OnError("URL location " + webaddress + " is missing or not accessible. \n\nCheck URL settings in options.");
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        string errors = e.Message + "\n\n" + e.StackTrace.ToString();
                        WriteErrorLog(errors);
                        OnError("URL location " + webaddress + " is missing or not accessible. \n\nCheck URL settings in options.");
                        return;
                    }
                    try//test if client url contains this model
                    {
                        if (!Directory.Exists(webaddress.LocalPath + "common"))
                        {
                            OnError("Folder 'common' under the URL location " + webaddress + " is missing or not accessible. \n\nCheck URL settings in options.");
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        string errors = e.Message + "\n\n" + e.StackTrace.ToString();
                        WriteErrorLog(errors);
                        OnError("Folder 'common' under the URL location " + webaddress + " is missing or not accessible. \n\nCheck URL settings in options.");
                        return;
                    }

                    // File.Delete does not throw when the file is already gone, so a missing file
                    // still leads to a history entry; a missing folder throws and reaches the
                    // outer catch.
                    File.Delete(webaddress.LocalPath + folder + "/" + item[10]);

                }
                else if (webaddress.AbsoluteUri.StartsWith("ftp:"))
                {
                    FtpWebResponse response = null;
                    StreamReader reader = null;
                    // As for upload, listing the client folder confirms that it exists before the
                    // delete command is sent.
                    FtpWebRequest request = (FtpWebRequest)WebRequest.Create(webPath + folder + "/");//test if client uses this model
                    request.Credentials = new NetworkCredential(user, password);
                    request.Method = WebRequestMethods.Ftp.ListDirectory;
                    request.UsePassive = false;


                    bool urlExists = false;
                    try
                    {
                        response = (FtpWebResponse)request.GetResponse();
                        reader = new StreamReader(response.GetResponseStream());
                        urlExists = true;
                    }
                    catch (Exception e) // if exception thrown then couldn't get response from address
                    {
                        string errors = e.Message + "\n\n" + e.StackTrace.ToString();
                        WriteErrorLog(errors);
                        urlExists = false;
                        OnError("Folder '" + folder + "' under the URL location " + webaddress + " is missing. \n\nCheck URL settings in options.");
                        return;
                    }
                    request.Abort();

                    if (urlExists)
                    {
                        // The delete request names folder/item[10]; a server error surfaces as an
                        // exception from GetResponse and is reported with the missing-folder
                        // message.
                        request = (FtpWebRequest)WebRequest.Create(webPath + folder + "/" + item[10]);
                        request.Credentials = new NetworkCredential(user, password);
                        request.Method = WebRequestMethods.Ftp.DeleteFile;
                        request.UsePassive = false;
                        try
                        {
                            response = (FtpWebResponse)request.GetResponse();
                        }
                        catch (Exception e) // if exception thrown then couldn't get response from address
                        {
                            string errors = e.Message + "\n\n" + e.StackTrace.ToString();
                            WriteErrorLog(errors);
                            OnError("Folder '" + folder + "' under the URL location " + webaddress + " is missing. \n\nCheck URL settings in options.");
                            return;
                        }
                        request.Abort();
                    }
                }
                else if (webaddress.AbsoluteUri.StartsWith("sftp:"))
                {
                    try
                    {
                        var authMethods = new List<AuthenticationMethod>();
                        authMethods.Add(new PasswordAuthenticationMethod(user, password));

                        PrivateKeyFile[] keyFiles = null;

                        // Same key rules as for upload, except that a missing key file is shown in
                        // a MahApps message dialog and the call returns without logging.
                        if (key_path == " ")
                        {
                        }
                        else if (key_path == "")
                        {

                        }
                        else
                        {
                            if (File.Exists(key_path))
                            {
                                PrivateKeyFile keyFile = new PrivateKeyFile(key_path);
                                keyFiles = new[] { keyFile };
                                authMethods.Add(new PrivateKeyAuthenticationMethod(user, keyFiles));
                            }
                            else
                            {
                                DialogManager.ShowMessageAsync(this, "Warning", "File " + key_path + " missing.");
                                return;
                            }
                        }

                        int po = 10;
                        Int32.TryParse(port, out po);

                        var connectionInfo = new ConnectionInfo(webPath.Substring(7, webPath.Length - 8), po,
                            user, authMethods.ToArray());

                        
                        
                        using (var client1 = new SftpClient(connectionInfo))
                        {
                            try
                            {
                                client1.Connect();
                            }
                            catch (Exception e)
                            {
                                string errors = e.Message + "\n\n" + e.StackTrace.ToString();
                                WriteErrorLog(errors);
                                OnError("URL location " + webaddress + " is missing. \n\nCheck URL settings in options.");
                                return;
                            }
                            try
                            {
                                // The remote path is folder/item[10], relative to the login
                                // directory of the session.
                                client1.DeleteFile(folder + "/" + item[10]);
                            }
                            catch (Exception e)
                            {
                                string errors = e.Message + "\n\n" + e.StackTrace.ToString();
                                WriteErrorLog(errors);
                                OnError("Removal of '" + item[10] + "' from " + webaddress + " failed.");
                                return;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        string errors = e.Message + "\n\n" + e.StackTrace.ToString();
                        WriteErrorLog(errors);
                        OnError("Removal of '" + item[10] + "' from " + webaddress + " failed.");
                        return;
                    }
                }
                else
                {
                    OnError("Wrong format of update location: " + webaddress.AbsoluteUri + "\n\nOnly http://, ftp://, sftp://  and file:// are presently supported.");
                    return;
                }
                // Here the file name comes from the row, the second field is empty and the client
                // name goes into the fifth argument.
                Message message = new Message(item[10], "", folder, "removed a model from NET Service", name, Environment.UserName);
                Nethistory.Add(message);
            }
            catch (Exception e)
            {
                string errors = e.Message + "\n\n" + e.StackTrace.ToString();
                WriteErrorLog(errors);
                OnError("Wrong credentials (user, password) for update location: " + (webaddress != null ? webaddress.AbsoluteUri : webPath) + "\n\nOnly http://, ftp://, sftp://  and file:// are presently supported.");
                return;
            }

            // Reached only after a deletion that did not return early, so the folder is listed
            // again without the removed file.
            OnFindModels(folder);

        }

        /// <summary>
        /// Routes selection changes from three controls: myInstruments loads the models of the
        /// matching folder, myInstruments2 reloads whichever of two panels is visible, and Netdg3
        /// reruns the network list.
        /// </summary>
        private void OnCBSelChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender == myInstruments)
            {
                if (myInstruments.SelectedValue == null)
                    return;
                // Any selection containing common maps to the shared folder before client codes
                // are tried.
                if (myInstruments.SelectedValue.ToString().Contains("common"))
                {
                    OnFindModels("common");
                    return;
                }

                // Clients are tried in list order and the first match wins; a match is either the
                // code without dots or Code1, in parentheses, and both lead to the dotless Code as
                // folder, so Code A.12 gives folder A12.
                for (int i = 0; i < clients.Count; i++)
                {
                    if (myInstruments.SelectedValue.ToString().Contains("(" + clients.ElementAt(i).Code.Replace(".", "") + ")"))
                    {
                        OnFindModels(clients.ElementAt(i).Code.Replace(".",""));
                        return;
                    }
                    if (myInstruments.SelectedValue.ToString().Contains("(" + clients.ElementAt(i).Code1 + ")"))
                    {
                        OnFindModels(clients.ElementAt(i).Code.Replace(".", ""));
                        return;
                    }
                }
                // With no client match the whole selected text is used as the folder name.
                OnFindModels(myInstruments.SelectedValue.ToString());

            }
            else if (sender == myInstruments2)
            {
                if (myInstruments2.SelectedValue == null)
                    return;
                // SPNetdg3 is tested first, so when both panels are visible only the models are
                // loaded.
                if (SPNetdg3.Visibility == Visibility.Visible)
                {
                    OnLoadModels();
                    return;
                }
                if (this.SPNetdg31.Visibility == Visibility.Visible)
                {
                    OnLoadDiags();
                    return;
                }

            }
            else if (sender == Netdg3)
            {
                // OnNetworkListResults is called directly with null sender and event arguments.
                OnNetworkListResults(null, null);
            }
            return;
        }

        /// <summary>
        /// Uploads each .export file the user picks for the selected instrument; the client check
        /// runs before the dialog opens, so nothing is asked when no client is chosen, and
        /// cancelling the dialog uploads nothing.
        /// </summary>
        private void OnAddModel(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            // Set filter for file extension
            dlg.Filter = "Alligator Product Export Files|*.export";
            dlg.RestoreDirectory = false;
            dlg.InitialDirectory = pathexport;
            dlg.CheckFileExists = true;
            dlg.Multiselect = true;

            if (myInstruments.SelectedValue == null || myInstruments.SelectedValue.ToString() == "")
            {
                OnInformation("No client selected above.");
                return;
            }

            if ((bool)dlg.ShowDialog())
            {
                bool added = false;
                foreach (string filename in dlg.FileNames)
                {
                    // Files for the common folder skip the scanning range check and go straight to
                    // it with client name all.
                    if (myInstruments.SelectedValue.ToString().Contains("common"))
                    {
                        OnUploadModels("common", filename, "all");
                        continue;
                    }

                    bool abort = false;
                    //check if scanning range fits instrument scanning range
                    
                    float[] rang = new float[3];
                    try
                    {
                        // pathtemp is emptied before extracting because ExtractToDirectory throws
                        // when a target file already exists; a file that cannot be deleted is
                        // reported, and the extraction may then fail into the catch below.
                        string[] fileList2 = Directory.GetFiles(pathtemp);
                        for (int i = 0; i < fileList2.Length; i++)
                        {
                            try { File.Delete(fileList2[i]); }
                            catch (Exception ex)
                            {
                                string errors = ex.Message + "\n\n" + ex.StackTrace.ToString();
                                WriteErrorLog(errors);
                                System.Windows.MessageBox.Show("File '" + fileList2[i] + "'cannot be deleted. Please close the program that opened the file.");
                            }
                        }

                        ZipFile.ExtractToDirectory(filename, pathtemp);

                        fileList2 = Directory.GetFiles(pathtemp);

                        foreach (string file in fileList2)
                        {
                            // Only files at the top of pathtemp ending in .config, in any letter
                            // case, are read, and every line starting with Scanning range = is
                            // checked.
                            if (file.ToLower().EndsWith(".config"))
                            {
                                string[] parts = null;
                                StreamReader r = new StreamReader(file);
                                while (!r.EndOfStream)
                                {
                                    string line = r.ReadLine();
                                    if (line.StartsWith("Scanning range ="))
                                    {
                                        // Splitting on dash, space and comma gives fixed
                                        // positions: Scanning range = 900-1700, 2 splits into
                                        // Scanning, range, =, 900, 1700, an empty string and 2, so
                                        // parts 3, 4 and 6 hold the start, end and third value.
                                        parts = line.Split(new char[] { '-', ' ', ',' });
                                        float.TryParse(parts[3], out rang[0]);
                                        float.TryParse(parts[4], out rang[1]);
                                        float.TryParse(parts[6], out rang[2]);

                                        float[] rang_instrudata = new float[3];
                                        if (myInstrumentData.Text.Length > 0)
                                        {
                                            // The instrument text has the same form without the
                                            // prefix: 900-1700, 2 splits into 900, 1700, empty and
                                            // 2, hence indexes 0, 1 and 3; nothing is compared
                                            // when the text is empty.
                                            string[] parts1 = myInstrumentData.Text.Split(new char[] { '-', ' ', ',' });
                                            float.TryParse(parts1[0], out rang_instrudata[0]);
                                            float.TryParse(parts1[1], out rang_instrudata[1]);
                                            float.TryParse(parts1[3], out rang_instrudata[2]);

                                            // The first test wins when the export range lies
                                            // inside the instrument range and its third value is
                                            // smaller, and then only a warning is shown; with
                                            // instrument 900-1700, 2, export 950-1650, 1 warns,
                                            // 850-1650, 2 cancels the file and 950-1650, 2 passes
                                            // silently.
                                            if (rang[0] >= rang_instrudata[0] && rang[1] <= rang_instrudata[1] && rang[2] < rang_instrudata[2])
                                            {
                                                OnWarning("Scanning range of instrument '" + myInstrumentSN.Text + "': \n\t" + myInstrumentData.Text + " (instrument's setting)" + "\n\n" +
                                                    "does not allow for predicitons with models in export file \n'" + filename + "': \n\t" + line.Substring(line.IndexOf("=") + 2) + " nm (required)." + "\n\n" +
                                                    "Please change the instrument's scan settings (data resolution) locally.");
                                            }
                                            else if ((rang[0] < rang_instrudata[0] || rang[1] > rang_instrudata[1]) || rang[2] < rang_instrudata[2])
                                            {
                                                OnWarning("Scanning range of instrument '" + myInstrumentSN.Text + "': \n\t" + myInstrumentData.Text + " (instrument's setting)" + "\n\n" +
                                                    "does not allow for predicitons with models in export file \n'" + filename + "': \n\t" + line.Substring(line.IndexOf("=") + 2) + " nm (required)." + "\n\n" +
                                                    "Upload canceled.");
                                                abort = true;
                                            }
                                        }

                                    }
                                }
                                r.Close();
                            }
                        }
                    }
                    catch (Exception o)
                    {
                        string errors = o.Message + "\n\n" + o.StackTrace.ToString();
                        WriteErrorLog(errors);
                        OnError("Cannot read file: '" + filename + "'\nAnother program is accessing the file.");
                        continue;
                    }

                    // abort stays set if any Scanning range line in any .config file of this
                    // export triggered the cancel.
                    if (abort)
                        continue;

                    // upload to the folder of each client whose code is part of the selected instrument
                    for (int i = 0; i < clients.Count; i++)
                    {
                     
                        // Only Code1 in parentheses is matched here, while OnCBSelChanged also
                        // matches the dotless Code; the target folder is still the dotless Code.
                        if (myInstruments.SelectedValue.ToString().Contains("(" + clients.ElementAt(i).Code1 + ")"))
                        {
                            OnUploadModels(clients.ElementAt(i).Code.Replace(".", ""), filename, clients.ElementAt(i).Name);
                            added = true;
                        }
                    }
                    // Without a matching client the selected text itself becomes the folder, with
                    // an empty client name.
                    if (!added)
                        OnUploadModels(myInstruments.SelectedValue.ToString(), filename, "");
                }
            }
        }

        /// <summary>
        /// Deletes the selected models from the folder of the chosen client. Each selected row is
        /// passed on in turn.
        /// </summary>
        private void OnDeleteModel(object sender, RoutedEventArgs e)
        {
            // An empty selection shows a notice; the loop below then has no rows to process.
            if (Netdg1.SelectedItems.Count == 0)
                OnInformation("No model selected above.");

            // The selected rows are copied first, so the loop works on a fixed list even while
            // each deletion calls OnFindModels.
            System.Collections.ArrayList selectedRows = new System.Collections.ArrayList(Netdg1.SelectedItems);
            for (int i = 0; i < selectedRows.Count; i++)
            {
                // Each row is a string array whose column 10 names the file to remove.
                string[] item = selectedRows[i] as string[];

                if (myInstruments.SelectedValue.ToString().Contains("common"))
                {
                    OnDeleteModels("common", item, "all");
                    continue;
                }

                bool deleted = false;
                //check if called by client or name and/or user
                for (int j = 0; j < clients.Count; j++)
                {
                    
                    // Unlike the upload loop, the first client whose Code1 appears in parentheses
                    // ends the search, so each row is deleted from one client folder at most.
                    if(myInstruments.SelectedValue.ToString().Contains("(" + clients.ElementAt(j).Code1 + ")"))
                    {                            
                        OnDeleteModels(clients.ElementAt(j).Code.Replace(".", ""), item, clients[j].Name);
                        deleted = true;
                        break;
                    }
                }
                // Without a matching client the selected text itself is used as the folder, with
                // an empty client name in the history entry.
                if (!deleted)
                    OnDeleteModels(myInstruments.SelectedValue.ToString(), item, "");
            }
        }
    }
}

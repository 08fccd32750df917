/*
 * Event handlers for the main window: checking a model-update location over http(s), ftp, sftp or
 * a local folder, choosing a private key file, reporting fatal errors by email, appending to an
 * error log, sending mail with attachments, and collapsing the workspace panels. OnURLTest reads
 * the option fields, turns the location text into a link, picks a branch by its scheme and probes
 * both the location and its "common" subfolder. Only when every probe succeeds does it replace the
 * shared a_url array; each failure logs through WriteErrorLog, shows a message and returns with
 * a_url untouched. MyHandler passes the user's note to EmailSend, whose transport branch is chosen
 * by a fixed port.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Net;
using System.IO;
using System.Threading;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using OxyPlot;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Net.Mail;
using System.Net.Mime;
using OxyPlot.Wpf;
using MathNet.Numerics.LinearAlgebra;
using System.IO.Compression;
using Accord.Math;
using Path = System.IO.Path;
using WinForms = System.Windows.Forms;
using ClosedXML.Excel;
using Accord.Statistics.Filters;
using System.Windows.Input;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.Rendering;
using PdfSharpCore.Fonts;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.DocumentObjectModel.Shapes.Charts;
using OxyPlot.Series;
using OxyPlot.Axes;
using PdfSharpCore;
using HelixToolkit.Wpf;
using System.IO.Ports;
using Ionic.Zip;
using ZipFile = Ionic.Zip.ZipFile;
using System.Speech.Recognition;
using IronPython.Runtime;
using Renci.SshNet;

namespace GarteTix
{
	public partial class MainWindow: MetroWindow
    {
		//------------------------------------------------------
		//This is where we handle events from the main menu.
		//------------------------------------------------------

		private void OnURLTest(object sender, RoutedEventArgs e)
		{
			// The five option fields are read once here; a_url is later filled from these local
			// copies, not from the controls.
			string url_username = myURLUser.Text;
			string url_password = myURLPassword.Password;
			// Backslashes become forward slashes so Windows-style paths and URLs are matched
			// against the scheme prefixes below in one form, e.g. C:\models becomes C:/models.
			string url_location = myURL.Text.Replace("\\", "/");
			string url_sftpport = myURLPort.Text;
			string url_keyfile = myURLKeyFile.Text;
			string link = "";
			Uri uri = null;


			// An empty location stops the test at once; nothing is probed and a_url keeps its old
			// value.
			if (url_location.Length == 0)
			{
				OnError("URL location to browse for updated models is empty.");
				return;
			}
			else if (url_location.Length > 0 && !url_location.StartsWith("http://") && !url_location.StartsWith("https://") && !url_location.StartsWith("ftp://") && !url_location.StartsWith("sftp://") && !url_location.StartsWith("file://"))
			{
				if (Directory.Exists(url_location)) link = "file://" + url_location;
				else
				{
					OnError("URL location: '" + url_location + "' does not exist.");
					return;
				}
			}
			else
			{
				// A location with a recognised scheme is used as typed; whether it is reachable is
				// checked in the scheme branches.
				link = url_location;
			}
			// The trailing slash lets the probes append "common/" to get the child folder, so a
			// location ending in models is probed first as models/ and then as models/common/.
			if (!link.EndsWith("/") && !link.EndsWith("\\")) link = link + "/";
			try
			{
				// A malformed link makes the Uri constructor throw, which lands in the outer catch
				// at the end of this method.
				uri = new Uri(link);

				// Any temp.html in the current working directory is removed before probing starts.
				if (File.Exists("temp.html")) File.Delete("temp.html");

				// The "http" prefix covers both http and https links.
				if (uri.AbsoluteUri.StartsWith("http"))
				{
					WebRequest request = WebRequest.Create(new Uri(link));
					// A HEAD request asks only for headers, so the check proves the location
					// answers and accepts the credentials without downloading a listing; a
					// non-success status or the 2000 ms timeout makes GetResponse throw.
					request.Method = "HEAD";
					request.Credentials = new NetworkCredential(url_username, url_password);
					request.Timeout = 2000;
					try
					{
						WebResponse response = request.GetResponse();
					}
					catch (Exception _Exception)
					{
						string msg = _Exception.Message + "\n\n" + _Exception.StackTrace.ToString();
						WriteErrorLog(msg);
						OnError("URL location " + link + " is missing. \n\nCheck URL settings in options.");
						return;
					}
					// The first request is aborted before the second probe is built.
					request.Abort();

					// Second probe for the "common" subfolder; no Timeout is set on it, so the
					// request's default applies instead of the 2000 ms of the first probe.
					request = WebRequest.Create(new Uri(uri?.ToString() + "common/"));
					request.Method = "HEAD";
					request.Credentials = new NetworkCredential(url_username, url_password);
					try
					{
						WebResponse response = request.GetResponse();
					}
					catch (Exception _Exception)
					{
						string msg = _Exception.Message + "\n\n" + _Exception.StackTrace.ToString();
						WriteErrorLog(msg);
						OnError("Folder 'common' under URL location " + link + " is missing. \n\nCheck URL settings in options.");
						return;
					}
					// Both probes answered, so the settings are accepted and the shared array is
					// rebuilt.
					OnInformation("URL location " + link + " is configured properly.");
					// a_url order: 0 location as typed (not the normalised link), 1 user, 2
					// password, 3 SFTP port, 4 key file; http keeps all five.
					a_url = new string[5];
					a_url[0] = url_location;
					a_url[1] = url_username;
					a_url[2] = url_password;
					a_url[3] = url_sftpport;
					a_url[4] = url_keyfile;
				}
				else if (uri.AbsoluteUri.StartsWith("file:"))
				{
					try
					{
						// LocalPath turns the file URI back into a filesystem path; the empty
						// branch is the success case, only a missing folder reports an error.
						if (Directory.Exists(uri.LocalPath)) { }
						else
						{
							OnError("URL location " + link + " is missing or not accessible. \n\nCheck URL settings in options.");
							return;
						}
					}
					catch (Exception _Exception)
					{
						string msg = _Exception.Message + "\n\n" + _Exception.StackTrace.ToString();
						WriteErrorLog(msg);
						OnError("URL location " + link + " is missing or not accessible. \n\nCheck URL settings in options.");
						return;
					}

					try
					{
						// No slash is needed before "common" because LocalPath already ends
						// with the slash added to the link.
						if (Directory.Exists(uri.LocalPath + "common")) { }
						else
						{
							OnError("Folder 'common' under the URL location " + link + " is missing or not accessible. \n\nCheck URL settings in options.");
							return;
						}
					}
					catch (Exception _Exception)
					{
						string msg = _Exception.Message + "\n\n" + _Exception.StackTrace.ToString();
						WriteErrorLog(msg);
						OnError("Folder 'common' under the URL location " + link + " is missing or not accessible. \n\nCheck URL settings in options.");
						return;
					}
					OnInformation("URL location " + link + " is configured properly.");
					// For a folder location only the path is kept; user, password, port and key
					// file are stored as empty strings.
					a_url = new string[5];
					a_url[0] = url_location;
					a_url[1] = "";
					a_url[2] = "";
					a_url[3] = "";
					a_url[4] = "";
				}
				else if (uri.AbsoluteUri.StartsWith("ftp:"))
				{
					// A ListDirectory request succeeds only if the folder exists and can be listed
					// with the given credentials. UsePassive false selects active mode, where the
					// server opens the data connection back to this client; the timeout is 3000
					// ms.
					FtpWebRequest ftpRequest = (FtpWebRequest) WebRequest.Create(link);
					ftpRequest.Credentials = new NetworkCredential(url_username, url_password);
					ftpRequest.Method = WebRequestMethods.Ftp.ListDirectory;
          ftpRequest.UsePassive = false;
          ftpRequest.Timeout = 3000;
          FtpWebResponse response = null;
          try
          {
            response = (FtpWebResponse)ftpRequest.GetResponse();
          }
				  catch (Exception _Exception)
				  {
					  string msg = _Exception.Message + "\n\n" + _Exception.StackTrace.ToString();
					  WriteErrorLog(msg);
					  OnError("URL location " + link + " is missing or not accessible. \n\nCheck URL settings in options.");
					  return;
				  }
					// The first request is aborted before the "common/" probe reuses the variable.
					ftpRequest.Abort();

          // The same listing check is repeated for the "common" subfolder, again in active mode
          // but without the 3000 ms timeout.
          ftpRequest = (FtpWebRequest) WebRequest.Create(link + "common/");
					ftpRequest.Credentials = new NetworkCredential(url_username, url_password);
					ftpRequest.Method = WebRequestMethods.Ftp.ListDirectory;
          ftpRequest.UsePassive = false;
          response = null;
          try
          {
            response = (FtpWebResponse)ftpRequest.GetResponse();
          }
				  catch (Exception _Exception)
				  {
					  string msg = _Exception.Message + "\n\n" + _Exception.StackTrace.ToString();
						WriteErrorLog(msg);
					  OnError("Folder 'common' under the URL location " + link + " is missing or not accessible. \n\nCheck URL settings in options.");
					  return;
				  }
					ftpRequest.Abort();
					OnInformation("URL location " + link + " is configured properly.");
					// FTP keeps location, user and password; port and key file are stored empty.
					a_url = new string[5];
					a_url[0] = url_location;
					a_url[1] = url_username;
					a_url[2] = url_password;
					a_url[3] = "";
					a_url[4] = "";
				}
				else if (uri.AbsoluteUri.StartsWith("sftp:"))
				{
					// With subdirectory empty, both the listing and the CreateDirectory call below
					// work relative to the directory the SFTP session starts in.
					string subdirectory = "";

					#region Renci.SSHNet
					try
					{
						//This is the SFTP code for Renci.SSHNet.
            int port = 10;
						// TryParse writes 0 into port when the text is not a number, so the 10
						// assigned above never survives; a blank port field yields port 0.
						int.TryParse(url_sftpport, out port);
            // Password authentication is always offered; key authentication is added after it only
            // when a key file is given and exists, and the client tries the methods in this list
            // against what the server allows.
            List<AuthenticationMethod> methods = new List<AuthenticationMethod>();
            methods.Add(new PasswordAuthenticationMethod(url_username, url_password));

						PrivateKeyFile[] keyfiles = null;
						// A single space in the key field skips key handling without a note; an
						// empty field shows a note and continues with password only; any other
						// value must name an existing file or the test stops.
						if (url_keyfile == " ") { }
						else if (url_keyfile == "") OnInformation("No key file specified.\nFor the SFTP protocol a private key file is typically but not necessarily required.");
						else
						{
							if (File.Exists(url_keyfile))
							{
								// Loading the key file can throw for an unreadable or unsupported
								// key; that is caught by the catch closing this SFTP branch.
								PrivateKeyFile keyFile = new PrivateKeyFile(url_keyfile);
								keyfiles = new[] { keyFile };
								methods.Add(new PrivateKeyAuthenticationMethod(url_username, keyfiles));
							}
							else
							{
								// ShowMessageAsync is not awaited, so the method returns while the
								// warning is still on screen.
								DialogManager.ShowMessageAsync(this, "Warning", "File " + url_keyfile + " missing.");
								return;
							}
						}

						var connectionInfo = new ConnectionInfo(link.Substring(7, link.Length - 8), port, url_username, methods.ToArray());

						using (var sftp = new SftpClient(connectionInfo))
						{
							try
							{
                // TimeSpan(long) counts 100 ns ticks, so 1000*1000*100 = 100,000,000 ticks is 10
                // seconds; it is set on the ConnectionInfo the client was built with, before
                // Connect is called.
                connectionInfo.Timeout = new TimeSpan(1000*1000*100);
                sftp.Connect();
							}
							catch (Exception _Exception)
							{
								string msg = _Exception.Message + "\n\n" + _Exception.StackTrace.ToString();
								WriteErrorLog(msg);
								DialogManager.ShowMessageAsync(this, "Info", "Cannot connect to URL location under " + uri + ".\n\nCheck URL settings and credentials in options.");
								return;
							}
							bool askforfolder = false;
							try
							{
								// Scans the start directory for a directory entry named "common";
								// a file with that name does not count.
								foreach (var entry in sftp.ListDirectory(subdirectory))
								{
									if (entry.IsDirectory && entry.Name == "common") askforfolder = true;
								}
								// Unlike the other schemes, a missing "common" folder is created
								// here instead of being reported, so the test can change the
								// server.
								if (!askforfolder) sftp.CreateDirectory("common");
								askforfolder = true;
							}
							catch (Exception _Exception)
							{
								string msg = _Exception.Message + "\n\n" + _Exception.StackTrace.ToString();
								WriteErrorLog(msg);
								Console.Out.WriteLine("An exception has been caught " + _Exception.ToString());
								// Disconnect is called before returning; the using block then
								// disposes the client.
								sftp.Disconnect();
								DialogManager.ShowMessageAsync(this, "Info", "Cannot read from URL location under " + uri + ". \n\nCheck URL settings in options.");
								return;
							}
						}
						// Reached only after connecting and listing (or creating "common")
						// succeeded; all five values are stored, including the port text and key
						// file as typed.
						OnInformation("URL location " + link + " is configured properly.");
						a_url = new string[5];
						a_url[0] = url_location;
						a_url[1] = url_username;
						a_url[2] = url_password;
						a_url[3] = url_sftpport;
						a_url[4] = url_keyfile;
					}
					catch (Exception _Exception)
					{
						string msg = _Exception.Message + "\n\n" + _Exception.StackTrace.ToString();
						WriteErrorLog(msg);
						DialogManager.ShowMessageAsync(this, "Info", "Cannot read from URL location under " + uri + ". \n\nCheck URL settings in options.");
					}
					#endregion Renci.SSHNet
				}
				else
				{
					// Any other scheme that reached this point is rejected without probing.
					OnError("Wrong format of update location: " + link + "\n\nOnly http://, https://, ftp:// and file:// are presently supported.");
					return;
				}
			}
			catch (Exception _Exception)
			{
				// Every exception not caught inside a branch, including a malformed link from the
				// Uri constructor, is logged and reported with this one message.
				string msg = _Exception.Message + "\n\n" + _Exception.StackTrace.ToString();
				WriteErrorLog(msg);
				OnError("Wrong credentials of update location: " + link);
			}
		}

		private void OnURLBrowse(object sender, RoutedEventArgs e)
		{
      // The location text is only used in the dialog title here; the browse result fills the key
      // file field that OnURLTest later reads.
      string myURL_s = myURL.Text.Replace("\\", "/");
      try
      {
        //This is the code for Windows.
        Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
        dlg.Title = "Key File for " + myURL_s;
        dlg.Filter = "Private Key Files|*.*";
        // The dialog opens in the folder held in pathname and only accepts files that exist;
        // ShowDialog returns a nullable bool, and only true copies the chosen name.
        dlg.InitialDirectory = pathname;
        dlg.CheckFileExists = true;
        if ((bool)dlg.ShowDialog()) myURLKeyFile.Text = dlg.FileName;
      }
      catch (Exception _Exception)
      {
        string msg = _Exception.Message + "\n\n" + _Exception.StackTrace.ToString();
        WriteErrorLog(msg);
      }
		}
		
        
		/// <summary>
		/// Shaped as an UnhandledExceptionEventHandler: it asks the user whether to send a report
		/// and lets them add contact details in a modal input dialog.
		/// </summary>
		private void MyHandler(object sender, UnhandledExceptionEventArgs args)
        {
            Exception _Exception = (Exception) args.ExceptionObject;
            var model_s = "A fatal error occured";
            MetroDialogSettings settings = new MetroDialogSettings();
            settings.NegativeButtonText = "Cancel";
            settings.AffirmativeButtonText = "Send error report to support";
            var result17 = DialogManager.ShowModalInputExternal(this, "Error", $"{model_s}\r\n\r\n" +
                                                                              $"No company data are sent. \r\n" +
                                                                              $"No models, no spectra, no predictions.\r\n\r\n" +
                                                                              $"You may enter contact details (name, phone number or email address) as well so the support can get back to you:", settings);
            // A null result means the dialog was cancelled, so nothing is sent; otherwise the
            // entered text, even if empty, is appended to the subject.
            if (result17 == null) return;

            // The empty file argument means no attachment; the body holds only the version,
            // exception message and stack trace.
            EmailSend("",
                        "alligator@vendor.example",
                        "Alligator, Fatal error: " + result17,
                        $"Version: {version}\r\n\r\n{_Exception.Message}\r\n\r\n{_Exception.StackTrace}");
        }
        
        
        
        
        /// <summary>
        /// Static, so it can be called without a window instance; each call opens Error.log in
        /// append mode, writes one timestamped entry and closes the file. pathlog is joined by
        /// plain concatenation, so it needs its own trailing separator.
        /// </summary>
        private static void WriteErrorLog(string errmsg)
        {
            StreamWriter log = new StreamWriter(pathlog + "Error.log", true);
            // "hh" is the 12-hour clock with no AM/PM marker, so morning and evening entries share
            // the same hour digits.
            log.WriteLine("\n" + DateTime.Now.ToString("yyyy -MM-dd hh:mm:ss") + "\n\n" + errmsg);
            log.Close();
        }
        
        
        /// <summary>
        /// Returns 0 when nothing is sent because the address is shorter than 4 characters, 0 after
        /// a successful send, and -1 after a send error shown in a dialog. file is empty, one path,
        /// or a comma-separated list of paths.
        /// </summary>
        public int EmailSend(string file, string address, string subject, string body)
        {
            if (address.Length < 4) return 0;
            
            string host = "www.vendor.example";
            string username = "do_not_reply@vendor.example";
            // The port is fixed at 587, so of the branches below only the port 587 one runs; the
            // others apply only to a different port value.
            int port = 587;
            string password = "YOUR_SMTP_PASSWORD";

            // Port 25 branch: credentials and SSL are always set, because secure is fixed to true.
            if (port==25)
            {
                MailMessage mail = new MailMessage();
                var from_address = new MailAddress(username);
            
                mail.From = from_address;
                mail.To.Add(address);
                mail.Subject = subject;
                mail.Body = body;
                SmtpClient smtp = new SmtpClient(host, port);
                bool secure = true;

                if (secure)
                {
                    var from_username = username;
                    var from_password = password;
                    NetworkCredential login = new NetworkCredential(from_username, from_password);
                    smtp.Credentials = login;
                    smtp.EnableSsl = true;
                }
                
                
                
                

                // In a comma list, empty entries from a leading, trailing or doubled comma are
                // skipped; each remaining file under 500,000 bytes is attached as is, and larger
                // ones are zipped in memory first.
                if (file.Contains(','))
                {
                    string[] files = file.Split(',');
                    foreach (string f in files)
                    {
                        if (f.Length > 0)
                        {
                            FileInfo info = new FileInfo(f);

                            if (info.Length < 500000)
                            {
                                System.Net.Mail.Attachment attachment = new System.Net.Mail.Attachment(f);
                                mail.Attachments.Add(attachment);
                            }
                            else
                            {
                                MemoryStream modelmem = new MemoryStream();
                                using (ZipFile zip = new ZipFile())
                                {
                                    // The empty directory argument puts the entry at the archive
                                    // root, and Position is reset to 0 so the attachment reads the
                                    // zip from its start.
                                    zip.AddFile(f, "");
                                    zip.Save(modelmem);
                                    modelmem.Position = 0;
                                }

                                // The attachment name is the bare file name plus .zip, e.g.
                                // C:\data\model.db becomes model.db.zip.
                                var attachment = new System.Net.Mail.Attachment(modelmem, f.Substring(f.Replace("\\", "/").LastIndexOf("/") + 1) + ".zip");
                                mail.Attachments.Add(attachment);
                            } 
                        }
                    }
                }
                else if (file.Length > 0)
                {
                    var attachment = new System.Net.Mail.Attachment(file);
                    mail.Attachments.Add(attachment);
                }

                try
                {
                    smtp.Send(mail);
                }
                catch (SmtpFailedRecipientException f)
                {
                    string msg = f.Message + "\n\n" + f.StackTrace.ToString();
                    WriteErrorLog(msg);
                    switch (f.StatusCode)
                    {
                        // For a busy or unavailable mailbox or a failed transaction the send is
                        // retried once after 5 seconds; an exception from that retry is not caught
                        // by the sibling catch clauses and leaves the method, after the finally
                        // block has run.
                        case SmtpStatusCode.MailboxBusy:
                        case SmtpStatusCode.MailboxUnavailable:
                        case SmtpStatusCode.TransactionFailed:
                            {
                                Thread.Sleep(5000);
                                smtp.Send(mail);
                                break;
                            }
                        default:
                            {
                                DialogManager.ShowMessageAsync(this, "Error", f.ToString()+"\r\n\r\nIs the sending of emails via SMTP prohibited?");
                                return -1;
                            }
                    }
                }
                catch (SmtpException f)
                {
                    DialogManager.ShowMessageAsync(this, "Error", f.ToString()+"\r\n\r\nIs the sending of emails via SMTP prohibited?");
                    return -1;
                }
                catch (Exception f)
                {
                    DialogManager.ShowMessageAsync(this, "Error", f.ToString()+"\r\n\r\nIs the sending of emails via SMTP prohibited?");
                    return -1;
                }
                finally
                {
                    // Disposing the message also disposes its attachments and their streams, after
                    // success or failure alike.
                    mail.Dispose();
                }
            }
            else if (port==587)
            {
                MailMessage mail = new MailMessage();
                var from_address = new MailAddress(username);

                mail.From = from_address;
                mail.To.Add(address);
                mail.Subject = subject;
                mail.Body = body;
                SmtpClient smtp = new SmtpClient(host, port);
                // UseDefaultCredentials is turned off so the explicit login below is used;
                // EnableSsl makes SmtpClient upgrade the connection with STARTTLS.
                smtp.UseDefaultCredentials = false;
                var from_username = username;
                var from_password = password;
                NetworkCredential login = new NetworkCredential(from_username, from_password);
                smtp.Credentials = login;
                smtp.EnableSsl = true;
                smtp.DeliveryMethod = SmtpDeliveryMethod.Network;

                // Same attachment rule as the port 25 branch, but the zip threshold is 100,000
                // bytes.
                if (file.Contains(','))
                {
                    string[] files = file.Split(',');
                    foreach (string f in files)
                    {
                        if (f.Length > 0)
                        {
                            FileInfo info = new FileInfo(f);
                            
                            if (info.Length < 100000)
                            {
                                System.Net.Mail.Attachment attachment = new System.Net.Mail.Attachment(f);
                                mail.Attachments.Add(attachment);
                            }
                            else
                            {
                                MemoryStream modelmem = new MemoryStream();
                                using (ZipFile zip = new ZipFile())
                                {
                                    zip.AddFile(f, "");
                                    zip.Save(modelmem);
                                    modelmem.Position = 0;
                                }

                                // Here the zip attachment name is the full path given plus .zip,
                                // not just the file name.
                                var attachment = new System.Net.Mail.Attachment(modelmem, f + ".zip");
                                mail.Attachments.Add(attachment);
                            } 
                        }
                    }
                }
                else if (file.Length > 0)
                {
                    var attachment = new System.Net.Mail.Attachment(file);
                    mail.Attachments.Add(attachment);
                }

                  
                // There is no retry in this branch; any exception shows the error dialog and
                // returns -1.
                try
                {
                    smtp.Send(mail);
                }
                catch (SmtpException f)
                {
                    DialogManager.ShowMessageAsync(this, "Error", f.ToString()+"\r\n\r\nIs the sending of emails via SMTP prohibited?");
                    return -1;
                }
                catch (Exception f)
                {
                    DialogManager.ShowMessageAsync(this, "Error", f.ToString()+"\r\n\r\nIs the sending of emails via SMTP prohibited?");
                    return -1;
                }
            }
            else if (port==4666)
            {
                MailMessage mail = new MailMessage();
                var from_address = new MailAddress(username);

                mail.From = from_address;
                mail.To.Add(address);
                mail.Subject = subject;
                mail.Body = body;
                // Port 4666 branch: SSL and login as in the other branches, zip threshold 100,000
                // bytes, full path plus .zip as the attachment name.
                SmtpClient smtp = new SmtpClient(host, port);
                smtp.EnableSsl = true;
                var from_username = username;
                var from_password = password;
                NetworkCredential login = new NetworkCredential(from_username, from_password);
                smtp.Credentials = login;

                if (file.Contains(','))
                {
                    string[] files = file.Split(',');
                    foreach (string filename in files)
                    {
                        if (filename.Length > 0)
                        {
                            FileInfo info = new FileInfo(filename);

                            if (info.Length < 100000)
                            {
                                System.Net.Mail.Attachment attachment = new System.Net.Mail.Attachment(filename);
                                mail.Attachments.Add(attachment);
                            }
                            else
                            {
                                MemoryStream modelmem = new MemoryStream();
                                using (ZipFile zip = new ZipFile())
                                {
                                    zip.AddFile(filename, "");
                                    zip.Save(modelmem);
                                    modelmem.Position = 0;
                                }

                                var attachment = new System.Net.Mail.Attachment(modelmem, filename + ".zip");
                                mail.Attachments.Add(attachment);
                            } 
                        }
                    }
                }
                else if (file.Length > 0)
                {
                    var attachment = new System.Net.Mail.Attachment(file);
                    mail.Attachments.Add(attachment);
                }

                try
                {
                    smtp.Send(mail);
                }
                catch (SmtpException f)
                {
                    DialogManager.ShowMessageAsync(this, "Error", f.ToString()+"\r\n\r\nIs the sending of emails via SMTP prohibited?");
                    return -1;
                }
                catch (Exception f)
                {
                    DialogManager.ShowMessageAsync(this, "Error", f.ToString()+"\r\n\r\nIs the sending of emails via SMTP prohibited?");
                    return -1;
                }
            }
            else DialogManager.ShowMessageAsync(this, "Warning", "SMTP over port  " + port.ToString() + " presently not supported.");
            // Also reached after the unsupported-port warning, so that case returns 0 like a
            // success.
            return 0;
        
        }



        /// <summary>
        /// Resets the workspace to its empty state, hiding all project, model, validation,
        /// prediction, transfer and networking panels.
        /// </summary>
        private void ClearScreen()
		{
			
			// SaveNewModels is always called first; stopped is checked only when it returns false,
			// and when both fail nothing is hidden.
			if (SaveNewModels() || stopped)
			{
				myProjectSettings.Visibility = Visibility.Collapsed;
				myProgramSettings.Visibility = Visibility.Collapsed;
				myProjectData.Visibility = Visibility.Collapsed;
				myProjectDataLeft.Visibility = Visibility.Collapsed;
				myTC_SamplesLeft.Visibility = Visibility.Collapsed;
				TabControl_Samples.Visibility = Visibility.Collapsed;
				myTC_ModelsLeft.Visibility = Visibility.Collapsed;
				TabControl_ModelSets.Visibility = Visibility.Collapsed;
				TabControl_PLSs.Visibility = Visibility.Collapsed;
				TabControl_LOCALs.Visibility = Visibility.Collapsed;
				TabControl_SVMs.Visibility = Visibility.Collapsed;
				TabControl_ANNs.Visibility = Visibility.Collapsed;
				TabControl_MLRs.Visibility = Visibility.Collapsed;
				TabControl_DAs.Visibility = Visibility.Collapsed;
				TabControl_PCAs.Visibility = Visibility.Collapsed;
				TabControl_TMs.Visibility = Visibility.Collapsed;
				TabControl_SCMs.Visibility = Visibility.Collapsed;
				myRMSLeft.Visibility = Visibility.Collapsed;
				RMSOutputGrid.Visibility = Visibility.Collapsed;
				myTrimLeft.Visibility = Visibility.Collapsed;
				myTrimGrid.Visibility = Visibility.Collapsed;
				myTC_ValidationLeft.Visibility = Visibility.Collapsed;
				myTC_ValidationOutputLeft.Visibility = Visibility.Collapsed;
				myValListBtn.Visibility = Visibility.Collapsed;
				myValidationInput.Visibility = Visibility.Collapsed;
				myValidationOutput.Visibility = Visibility.Collapsed;
				myValidationData.Visibility = Visibility.Collapsed;
				myNewValidationData.Visibility = Visibility.Collapsed;
				myValidationOptions.Visibility = Visibility.Collapsed;
				myValidationOptions.Visibility = Visibility.Collapsed;
				myPreListBtn.Visibility = Visibility.Collapsed;
				myPredictionOutput.Visibility = Visibility.Collapsed;
				myModelingLeft.Visibility = Visibility.Collapsed;
				// Besides hiding panels, the reset restores a few defaults: the start button reads
				// "Start", the options and finish buttons are shown, and tb is cleared.
				myModelingStartBtn.Content = "Start";
				myModelOutputLeft.Visibility = Visibility.Collapsed;
				myNewOptionsBtn.Visibility = Visibility.Visible;
				myNewMLRModelInputGrid.Visibility = Visibility.Collapsed;
				myNewMLRModelGrid.Visibility = Visibility.Collapsed;
				myNewPCAModelInputGrid.Visibility = Visibility.Collapsed;
				myNewPCAModelGrid.Visibility = Visibility.Collapsed;
				myNewPLSModelInputGrid.Visibility = Visibility.Collapsed;
				myNewPLSModelGrid.Visibility = Visibility.Collapsed;
				myMathSelectionGrid.Visibility = Visibility.Collapsed;
				myNewDAModelInputGrid.Visibility = Visibility.Collapsed;
				myNewDAModelGrid.Visibility = Visibility.Collapsed;
				myRunningOutputLeft.Visibility = Visibility.Collapsed;
				myCValData.Visibility = Visibility.Collapsed;
				myTextStack.Visibility = Visibility.Collapsed;
				if (myNewModel != null) myNewModel.Visibility = Visibility.Collapsed;
				myRunningOutputLeft.Visibility = Visibility.Collapsed;
				RunningOutputGrid.Visibility = Visibility.Collapsed;
				myTextBlockLbl.Visibility = Visibility.Collapsed;
				myTextBlock.Visibility = Visibility.Collapsed;
				myTextPlot.Visibility = Visibility.Collapsed;
				myTextGrid2.Visibility = Visibility.Collapsed;
				myArrowStack.Visibility = Visibility.Collapsed;
				tb = null;
				BtnWlFinish.Visibility = Visibility.Visible;
				myNewLOCALModelInputGrid.Visibility = Visibility.Collapsed;
				myNewLOCALModelGrid.Visibility = Visibility.Collapsed;
				myNewLOCALModelData.Visibility = Visibility.Collapsed;
				myNewSVMModelInputGrid.Visibility = Visibility.Collapsed;
				myNewSVMModelGrid.Visibility = Visibility.Collapsed;
				myNewSVMModelData.Visibility = Visibility.Collapsed;
				myNewANNModelInputGrid.Visibility = Visibility.Collapsed;
				myNewANNModelGrid.Visibility = Visibility.Collapsed;
				myNewANNModelData.Visibility = Visibility.Collapsed;
				myTCModelingLeft.Visibility = Visibility.Collapsed;
				
				// The first column c0 returns to a fixed 100-pixel width.
				c0.Width = new GridLength(100);
				myTAModelingLeft.Visibility = Visibility.Collapsed;
				myTransferGrid.Visibility = Visibility.Collapsed;
				myTransferApplyGrid.Visibility = Visibility.Collapsed;
				myWaveletGrid.Visibility = Visibility.Collapsed;
				mySpectraSearch.Visibility = Visibility.Collapsed;
				myNetGraphicsLeft.Visibility = Visibility.Collapsed;
				myNetGraphicsGrid.Visibility = Visibility.Collapsed;
				myNetOrganize.Visibility = Visibility.Collapsed;
				myNetworkingGridDistribution.Visibility = Visibility.Collapsed;
				myNetworkingGridMonitor.Visibility = Visibility.Collapsed;
				mySerieChange.Visibility = Visibility.Collapsed;
				mySerieChange.Visibility = Visibility.Collapsed;
				ProjectSelectGrid.Visibility = Visibility.Collapsed;
				// The wait overlay stays visible while wait is set, so a running operation keeps
				// its indicator.
				if (!wait) WaitGrid.Visibility = Visibility.Collapsed;
				myNewProjectSettings.Visibility = Visibility.Collapsed;
				myProjectHistory.Visibility = Visibility.Collapsed;
			}

		}
	}
}

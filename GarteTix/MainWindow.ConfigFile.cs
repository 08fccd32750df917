/*
 * Reads and writes a per-user, line-based config file and sets the license stage and related
 * window state from it. ReadConfig makes sure the folder and a fallback help page exist. It then
 * either creates a new config holding a free-stage encrypted license, or parses each "Key = value"
 * line of an existing file into fields such as key, clients, sizes, a_url, helppage and the
 * recent-files submenu. SaveConfig writes those fields back in the format ReadConfig parses.
 * OnSaveProgramSettings only copies edited control values into fields, so they reach disk when
 * SaveConfig next runs. The flag_Elsavex switch moves folder and config into the user's Documents
 * folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
namespace GarteTix {
public partial class MainWindow : MahApps.Metro.Controls.MetroWindow, System.Windows.Markup.IComponentConnector {
	/// <summary>
	/// Called before the config fields are used: it fills key[2..4], clients, a_url, sizes and the
	/// recent submenu, and may rewrite the config if the stored license is downgraded to the free
	/// stage.
	/// </summary>
	void ReadConfig()
		{
			// Base folder under the user profile; it is created first so both the help page and
			// the config can be written into it.
			string filename = (string) "%UserProfile%\\Alligator";
			filename = Environment.ExpandEnvironmentVariables(filename);
			if (!Directory.Exists(filename))
			{
				Directory.CreateDirectory(filename);
			}
			// The help page is written only when absent, so an existing file is kept as is; its
			// link uses helppage as it stands now, before any HelpPage line of the config is read.
			if (!File.Exists(filename + "/help.html") && !File.Exists(filename + "/help.html"))
			{
				// This text is added only once to the file
				StreamWriter sw = new StreamWriter(filename + "/help.html");
				// Write a line of text to the file
				sw.WriteLine("<html lang = \"de_DE\"><head>");
				sw.WriteLine("<title> Alligator Help Pages</title>");
				sw.WriteLine("</head><body>");
				sw.WriteLine("<h1>Alligator Help Pages</h1>");
				sw.WriteLine("It seems you cannot access the help pages on the internet.<p>Please check your connection.<p>You may try with the link below.");
				sw.WriteLine("<p>&nbsp;</p>");
				sw.WriteLine("<p><a href = \"" + helppage + "\"> Home </a></p>");
				sw.WriteLine("</body></html>");
				sw.Close();
			}
			// filename is the only path ever written; filename0 under AppData is a second location
			// that is only read when filename does not exist.
			filename = (string) "%UserProfile%\\Alligator\\Alligator.config";
			filename = Environment.ExpandEnvironmentVariables(filename);
			string filename0 = (string) "%AppData%\\Alligator\\Alligator.config";
			filename0 = Environment.ExpandEnvironmentVariables(filename0);
			// With flag_Elsavex set, folder, help page and both config paths move under Documents,
			// and the paths chosen above are replaced.
			if (flag_Elsavex)
			{
				filename = (string) "%UserProfile%\\Documents\\Alligator";
				filename = Environment.ExpandEnvironmentVariables(filename);
				if (!Directory.Exists(filename))
				{
					Directory.CreateDirectory(filename);
				}
				if (!File.Exists(filename + "/help.html") && !File.Exists(filename + "/help.html"))
				{
					// This text is added only once to the file
					StreamWriter sw = new StreamWriter(filename + "/help.html");
					// Write a line of text to the file
					sw.WriteLine("<html lang = \"de_DE\"><head>");
					sw.WriteLine("<title> Alligator Help Pages</title>");
					sw.WriteLine("</head><body>");
					sw.WriteLine("<h1>Alligator Help Pages</h1>");
					sw.WriteLine("It seems you cannot access the help pages on the internet.<p>Please check your connection.<p>You may try with the link below.");
					sw.WriteLine("<p>&nbsp;</p>");
					sw.WriteLine("<p><a href = \"" + helppage + "\"> Home </a></p>");
					sw.WriteLine("</body></html>");
					sw.Close();
				}
				filename = (string) "%UserProfile%\\Documents\\Alligator\\Alligator.config";
				filename = Environment.ExpandEnvironmentVariables(filename);
				filename0 = (string) "%AppData%\\Documents\\Alligator\\Alligator.config";
				filename0 = Environment.ExpandEnvironmentVariables(filename0);
			}
			// With no config in either place, a new one holding only Version and Lic is created;
			// key[2] is set to the free stage first, so the license is the dot-joined key with
			// that stage in its third slot.
			if (!File.Exists(filename) && !File.Exists(filename0)) //Create new config-file
				{
					// This text is added only once to the file
					StreamWriter sw = new StreamWriter(filename);
					// Write a line of text to the file
					sw.WriteLine("Version = " + version);
					// Write a line of text to the file
					key[2] = "Free PLS (limited options)";
					string skey = Encryption.SimpleEncrypt(string.Join(".", key), crypt, crypt, null);
					sw.WriteLine("Lic = " + skey);
					sw.Close();
					program_lic.Text = skey;
					// handleSelection is cleared while program_stage is set from code and restored
					// afterwards; every programmatic stage change below uses the same pairing.
					handleSelection = false;
					program_stage.SelectedValue = "Free PLS (limited options)";
					handleSelection = true;
					this.Title += " - limited free version";
				} else
				{
					// Taken once, so every expiry comparison in this pass uses the same moment.
					DateTime dt = DateTime.Now;
					// Set whenever the stored license is downgraded; after parsing, it decides
					// whether the config is rewritten with a free license.
					bool calc_stage = false;
					StreamReader sr = null;
					// The profile path wins over the AppData path when both exist.
					if (File.Exists(filename)) sr = new StreamReader(filename);
					else if (File.Exists(filename0)) sr = new StreamReader(filename0);

					string line = "";

					myStartMaximized.IsChecked = false;
					key[2] = "";
					key[3] = "";
					key[4] = "";
					// With key[2..4] empty, the joined key ends in the separators for those slots,
					// and Substring removes the last three characters; e.g. with five elements,
					// key[0]="A" and key[1]="B", "A.B..." becomes "A.B".
					clients.Add(new Client("me", string.Join(".", key).Substring(0, string.Join(".", key).Length - 3), ""));
					clients.Add(new Client("free model", "", ""));
					// Each line is matched by its prefix, first match wins; Width, Height and
					// Recent use Contains rather than StartsWith.
					while (!sr.EndOfStream)
					{
						line = sr.ReadLine();
						if (line.StartsWith("Lic ="))
						{
							try
							{
								// The decrypted license is dot-separated: parts[0] and parts[1]
								// must equal key[0] and key[1], parts[2] is the stage name and
								// parts[3], where used, is an expiry date.
								string skey = line.Substring(5).Trim();
								program_lic.Text = skey;
								string[] parts = Encryption.SimpleDecrypt(skey, crypt, crypt).Split(new[] {'.'});
								handleSelection = false;
								program_stage.SelectedValue = parts[2];
								handleSelection = true;

								// A license made for different values of key[0] or key[1] is not
								// honoured and the stage drops to free.
								if (parts[0] != key[0])
								{
									handleSelection = false;
									program_stage.SelectedValue = "Free PLS (limited options)";
									key[2] = (string) program_stage.SelectedValue;
									handleSelection = true;
									calc_stage = true;
								} else if (parts[1] != key[1])
								{
									handleSelection = false;
									program_stage.SelectedValue = "Free PLS (limited options)";
									key[2] = (string) program_stage.SelectedValue;
									handleSelection = true;
									calc_stage = true;
								} else if (parts[2] == "")
								{
									this.Title += " - limited free version";
									handleSelection = false;
									program_stage.SelectedValue = "Free PLS (limited options)";
									key[2] = (string) program_stage.SelectedValue;
									handleSelection = true;
									calc_stage = true;
								} else if (parts[2].ToLower().Contains("free"))
								{
									this.Title += " - limited free version";
									handleSelection = false;
									program_stage.SelectedValue = "Free PLS (limited options)";
									key[2] = (string) program_stage.SelectedValue;
									handleSelection = true;
									calc_stage = true;
								} else if (parts[2].ToLower().Contains("net+"))
								{
									// A missing parts[3] throws here and the catch below
									// downgrades to the free stage; an empty parts[3] downgrades
									// only to the NET stage.
									try
									{
										handleSelection = false;
										program_stage.SelectedValue = parts[2];
										handleSelection = true;
										if (parts[3].Length == 0)
										{
											message = "NET Service license code is wrongly formated.\r\n\r\nChanging to NET version.";
											handleSelection = false;
											this.Title += " - NET version";
											program_stage.SelectedValue = "NET - MLR, PCA, PLS, LOCAL, SVM, Network";
											handleSelection = true;
											calc_stage = true;
										} else
										{
											// DateTime.Parse follows the current culture; a date
											// it cannot read lands in the catch below and gives
											// the free stage.
											DateTime dtc = DateTime.Parse(parts[3]);
											if (dtc < dt)
											{
												message = "NET Service license expired on " + dtc.ToLongDateString() + "\r\n\r\nChanging to NET version.";
												handleSelection = false;
												this.Title += " - NET version";
												program_stage.SelectedValue = "NET - MLR, PCA, PLS, LOCAL, SVM, Network";
												handleSelection = true;
												calc_stage = true;
											} else if (dtc < dt.AddDays(14))
											{
												message = "NET Service license will expire on " + dtc.ToLongDateString() + "\r\n\r\nPlease update your license.";
												this.Title += " - NET Service version " + dtc.ToLongDateString();
												program_date.SelectedDate = dtc;
											} else
											{
												this.Title += " - NET Service version - valid until: " + dtc.ToLongDateString();
												program_date.SelectedDate = dtc;
											}
										}
										// Whatever stage ended up selected becomes key[2], so the
										// in-memory key matches what is shown.
										key[2] = (string) program_stage.SelectedValue;
									} catch (Exception ex)
									{
										string errmsg = ex.Message + "\n\n" + ex.StackTrace.ToString();
										WriteErrorLog(errmsg);
										handleSelection = false;
										program_stage.SelectedValue = "Free PLS (limited options)";
										key[2] = (string) program_stage.SelectedValue;
										handleSelection = true;
										calc_stage = true;
									}
								} else if (parts[2].Contains("Demo"))
								{
									// Same flow as the NET+ case, except that an expired or
									// malformed demo falls back to the free stage, and the expiry
									// date is kept in key[3].
									try
									{
										handleSelection = false;
										program_stage.SelectedValue = parts[2];
										handleSelection = true;
										if (parts[3].Length == 0)
										{
											message = "Demo license code is wrongly formated.\r\n\r\nChanging to free version.";
											handleSelection = false;
											this.Title += " - limited free version";
											program_stage.SelectedValue = "Free PLS (limited options)";
											handleSelection = true;
											calc_stage = true;
										} else
										{
											DateTime dtc = DateTime.Parse(parts[3]);
											if (dtc < dt)
											{
												message = "Demo license expired on " + dtc.ToLongDateString() + "\r\n\r\nChanging to free version.";
												handleSelection = false;
												this.Title += " - limited free version";
												program_stage.SelectedValue = "Free PLS (limited options)";
												handleSelection = true;
												calc_stage = true;
											} else if (dtc < dt.AddDays(14))
											{
												message = "Demo license will expire on " + dtc.ToLongDateString() + "\r\n\r\nPlease update your license.";
												this.Title += " - Demo version " + dtc.ToLongDateString();
												program_date.SelectedDate = dtc;
											} else
											{
												this.Title += " - Demo version - valid until: " + dtc.ToLongDateString();
												program_date.SelectedDate = dtc;
											}
										}
										key[2] = (string) program_stage.SelectedValue;
										key[3] = parts[3];
									} catch (Exception ex)
									{
										string errmsg = ex.Message + "\n\n" + ex.StackTrace.ToString();
										WriteErrorLog(errmsg);
										handleSelection = false;
										program_stage.SelectedValue = "Free PLS (limited options)";
										key[2] = (string) program_stage.SelectedValue;
										handleSelection = true;
										calc_stage = true;
									}
								} else
								{
									// Any other stage name with matching key parts is accepted as
									// is, with no date check.
									this.Title += " - "+parts[2];
									handleSelection = false;
									program_stage.SelectedValue = parts[2];
									key[2] = (string) program_stage.SelectedValue;
									handleSelection = true;
								}
							} catch (Exception ex)
							{
								string errmsg = ex.Message + "\n\n" + ex.StackTrace.ToString();
								WriteErrorLog(errmsg);
								handleSelection = false;
								program_stage.SelectedValue = "Free PLS (limited options)";
								key[2] = (string) program_stage.SelectedValue;
								handleSelection = true;
								calc_stage = true;
							}
						} else if (line.StartsWith("Syveno"))
						{
							// A line beginning with this token sets SuperUser and shows the
							// license-creation controls; SaveConfig writes the token back while
							// SuperUser is set.
							SuperUser = true;
							CreateLicense.Visibility = Visibility.Visible;
							machinecode.Visibility = Visibility.Visible;
							machinecodeLbl.Visibility = Visibility.Visible;
							program_date.IsEnabled = true;
						} else if (line.StartsWith("Inst = "))
						{
							// "Inst" entries are "name.code1.code2"; the own key and "free model"
							// are skipped because both clients were added above. This branch has
							// no catch, so an entry with fewer than three parts throws out of
							// ReadConfig.
							string[] parts = line.Substring(7).Trim().Split(new[] {'.'});
							if (parts[1] == key[0] && parts[2] == key[1])
							{
							} else
							{
								if (parts[0] == "free model") continue;
								clients.Add(new Client(parts[0], parts[1].ToString() + "." + parts[2].ToString(), ""));
							}
						} else if (line.StartsWith("Client = "))
						{
							// "Client" entries are "name,code,sn", the format SaveConfig writes
							// for every client, including "me" and "free model". Skipping the own
							// code and "free model" keeps reloads from duplicating the two clients
							// added above.
							string[] parts = line.Substring(9).Trim().Split(new[] {','});
							if (parts[1] == key[0] + "." + key[1])
							{
							} else
							{
								if (parts[0] == "free model") continue;
								clients.Add(new Client(parts[0], parts[1], parts[2]));
							}
						} else if (line.Contains("Width ="))
						{
							try
							{
								// Substring(7) assumes the text starts the line; a value that is
								// not a valid short leaves sizew unchanged.
								sizew = short.Parse(line.Substring(7).Trim());
							} catch
							{
							}
						} else if (line.Contains("Height ="))
						{
							try
							{
								sizeh = short.Parse(line.Substring(8).Trim());
							} catch
							{
							}
						} else if (line.Contains("Recent ="))
						{
							try
							{
								// Format is "path * tip1*tip2"; for "C:\a.prj * x*y" the cuts at
								// IndexOf("*")-1 and +2 drop the spaces, giving "C:\a.prj" and
								// "x*y", whose stars become line breaks in the tooltip.
								string ln = line.Substring(8).Trim();
								string tlt = "";
								if (ln.Contains("*"))
								{
									tlt = ln.Substring(ln.IndexOf("*") + 2);
									ln = ln.Substring(0, ln.IndexOf("*") - 1);
								}

								// Entries whose files no longer exist are dropped here and are not
								// saved again.
								if (File.Exists(ln))
								{
									MenuItem m1 = (MenuItem) OPMenu.Items[0];
									MenuItem m2 = new MenuItem();
									if (tlt.Length > 1)
									{
										ToolTip t = new ToolTip();
										t.Content = string.Join(Environment.NewLine, tlt.Split(new[] {'*'}));
										t.Foreground = Brushes.White;
										t.Background = FindResource("SystemColor") as SolidColorBrush;
										// The tooltip sits on the item's icon when the icon image
										// can be built, otherwise on the item itself; SaveConfig
										// looks in both places.
										try
										{
											Image i = new Image();
											i.Source = new BitmapImage(new Uri("favicon.ico", UriKind.Relative));
											i.ToolTip = t;
											m2.Icon = i;
										} catch (Exception ex)
										{
											string errmsg = ex.Message + "\n\n" + ex.StackTrace.ToString();
											WriteErrorLog(errmsg);
											m2.ToolTip = t;
										}
									}

									// Underscores are doubled so WPF shows them literally instead
									// of treating them as access-key markers; SaveConfig undoes
									// this.
									m2.Header = ln.Replace("_", "__");
									m2.Click += OnProjectOpenRecent;
									m1.Items.Add(m2);
								}
							} catch
							{
							}
						} else if (line.StartsWith("Server ="))
						{
							// Relies on the Lic line coming before the Server line, as SaveConfig
							// writes them, since the stage chosen from the license decides which
							// features are enabled. Only this branch reads server settings into
							// a_url.
							if (program_stage.SelectedValue.ToString().StartsWith("Net+"))
							{
								URL.Visibility = Visibility.Visible;
								a_url = line.Substring(8).Trim().Split(new[] {','});
								// Server fields are positional: URL, user, password, port and key
								// file, the order OnSaveProgramSettings stores them in.
								if (a_url.Length > 0)
								{
									myURL.Text = a_url[0];
									if (a_url.Length > 1) myURLUser.Text = a_url[1];
									if (a_url.Length > 2) myURLPassword.Password = a_url[2];
									if (a_url.Length > 3) myURLPort.Text = a_url[3];
									if (a_url.Length > 4) myURLKeyFile.Text = a_url[4];
								}

								myCreateTM.IsEnabled = true;
								myApplyTM.IsEnabled = true;
								myTrim.IsEnabled = true;
								myNetGraphics.IsEnabled = true;
								myNetPrediction.IsEnabled = true;
								myNetworkOrganize.IsEnabled = true;
								myNetworkDistBtn.IsEnabled = true;
								myNetworkAnalyseBtn.IsEnabled = true;
								myNetworkDiagnosticBtn.IsEnabled = true;
								myNetworkEQA.IsEnabled = true;
							} else if (program_stage.SelectedValue.ToString().StartsWith("Net"))
							{
								myCreateTM.IsEnabled = true;
								myApplyTM.IsEnabled = true;
								myTrim.IsEnabled = true;
								myNetGraphics.IsEnabled = true;
								myNetPrediction.IsEnabled = true;
								myNetworkOrganize.IsEnabled = false;
								myNetworkDistBtn.IsEnabled = false;
								myNetworkAnalyseBtn.IsEnabled = false;
								myNetworkDiagnosticBtn.IsEnabled = false;
								myNetworkEQA.IsEnabled = false;
							} else if (program_stage.SelectedValue.ToString().StartsWith("Full Demo"))
							{
								myCreateTM.IsEnabled = true;
								myApplyTM.IsEnabled = true;
								myTrim.IsEnabled = true;
								myNetGraphics.IsEnabled = true;
								myNetPrediction.IsEnabled = true;
								myNetworkOrganize.IsEnabled = false;
								myNetworkDistBtn.IsEnabled = false;
								myNetworkAnalyseBtn.IsEnabled = false;
								myNetworkDiagnosticBtn.IsEnabled = false;
								myNetworkEQA.IsEnabled = false;
							} else
							{
								myCreateTM.IsEnabled = false;
								myApplyTM.IsEnabled = false;
								myTrim.IsEnabled = false;
								myNetGraphics.IsEnabled = false;
								myNetPrediction.IsEnabled = false;
								myNetworkOrganize.IsEnabled = false;
								myNetworkDistBtn.IsEnabled = false;
								myNetworkAnalyseBtn.IsEnabled = false;
								myNetworkDiagnosticBtn.IsEnabled = false;
								myNetworkEQA.IsEnabled = false;
							}
						} else if (line.StartsWith("PPSize ="))
						{
							try
							{
								// An invalid value keeps the previous ppsize, and the control then
								// shows that value.
								ppsize = short.Parse(line.Substring(8).Trim());
							} catch (Exception ex)
							{
								string emsg = ex.Message;
							}

							myPPSize.Text = ppsize.ToString();
						} else if (line.StartsWith("STSize ="))
						{
							try
							{
								stsize = short.Parse(line.Substring(8).Trim());
							} catch (Exception ex)
							{
								string emsg = ex.Message;
							}

							mySTSize.Text = stsize.ToString();
						} else if (line.StartsWith("StartMaximized"))
						{
							// The mere presence of the line means maximized.
							myStartMaximized.IsChecked = true;
							this.WindowState = WindowState.Maximized;
						} else if (line.StartsWith("HelpPage ="))
						{
							// The help link is read here, after help.html may already have been
							// written with the earlier value.
							helppage = line.Substring(10).Trim();
						}
					}
					sr.Close();

					// A separator and "Clear list" are appended after the recent entries, both
					// wired to OnProjectOpenRecent; SaveConfig leaves out these last two items.
					MenuItem mi = (MenuItem) OPMenu.Items[0];
					Separator sep = new Separator();
					mi.Items.Add(sep);
					MenuItem ni = new MenuItem();
					ni.Header = "Clear list";
					ni.Click += OnProjectOpenRecent;
					mi.Items.Add(ni);
					// The single & evaluates both operands. On a downgrade the config is rewritten
					// with only Version and a free-stage Lic, so other settings are absent from
					// the file until SaveConfig runs.
					if (program_stage.SelectedIndex < 1 & calc_stage)
					{
						StreamWriter sw = new StreamWriter(filename);
						// Write a line of text to the file
						sw.WriteLine("Version = " + version);
						// Write a line of text to the file
						key[2] = "Free PLS (limited options)";
						string skey = Encryption.SimpleEncrypt(string.Join(".", key), crypt, crypt, null);
						sw.WriteLine("Lic = " + skey);
						sw.Close();
						program_lic.Text = skey;
						this.Title += " -- limited free version";
						program_stage.SelectedValue = "Free PLS (limited options)";
					}

					// Stage index 0 puts the project into "DefaultMode".
					if (program_stage.SelectedIndex == 0)
					{
						project.Mode = "DefaultMode";
					}
				}
		}
		/// <summary>
		/// Overwrites the config at the profile path, or the Documents path under flag_Elsavex; the
		/// AppData path is never written.
		/// </summary>
		void SaveConfig()
		{
			// Write the string to a file.
			// Create the file.
			string filename = (string) "%UserProfile%\\Alligator";
			filename = Environment.ExpandEnvironmentVariables(filename);
			if (!Directory.Exists(filename)) Directory.CreateDirectory(filename);
			filename = (string) "%UserProfile%\\Alligator\\Alligator.config";
			filename = Environment.ExpandEnvironmentVariables(filename);
			if (flag_Elsavex)
			{
				filename = (string) "%UserProfile%\\Documents\\Alligator";
				filename = Environment.ExpandEnvironmentVariables(filename);
				if (!Directory.Exists(filename)) Directory.CreateDirectory(filename);
				filename = (string) "%UserProfile%\\Documents\\Alligator\\Alligator.config";
				filename = Environment.ExpandEnvironmentVariables(filename);
			}

			StreamWriter sw = new StreamWriter(filename);
			// Write a line of text to the file
			sw.WriteLine("Version = " + version);
			// Write a line of text to the file
			string skey = Encryption.SimpleEncrypt(string.Join(".", key), crypt, crypt, null);
			// The license written is the text in program_lic, which ReadConfig filled from the
			// file or from a freshly encrypted key.
			skey = program_lic.Text;
			sw.WriteLine("Lic = " + skey);
			if (SuperUser) sw.WriteLine("Syveno");
			sw.WriteLine("Width = " + this.Width.ToString());
			sw.WriteLine("Height = " + this.Height.ToString());
			// Joined with commas and split on commas by ReadConfig, so a value containing a comma
			// would shift the later fields.
			sw.WriteLine("Server = " + string.Join(",", a_url));
			sw.WriteLine("PPSize = " + ppsize.ToString());
			sw.WriteLine("STSize = " + stsize.ToString());
			if (myStartMaximized.IsChecked.GetValueOrDefault()) sw.WriteLine("StartMaximized");
			sw.WriteLine("HelpPage = " + helppage);
			// All clients are written, including "me" and "free model", which ReadConfig filters
			// out on load.
			for (int j = 0; j < clients.Count; j++)
			{
				sw.WriteLine("Client = " + clients.ElementAt(j).Name + "," + clients.ElementAt(j).Code + "," + clients.ElementAt(j).SN);
			}
			//save recent files
			for (int i = 0; i < Math.Min(20, (OPMenu.Items[0] as MenuItem).Items.Count - 2); i++)
			{
				MenuItem k = (MenuItem) (OPMenu.Items[0] as MenuItem).Items[i];
				if (k != null && k.Header != null && File.Exists(k.Header.ToString().Replace("__", "_")))
				{
					if (k.ToolTip is ToolTip)
					{
						ToolTip t = k.ToolTip as ToolTip;
						string j = t.Content.ToString();
						sw.WriteLine("Recent = " + k.Header.ToString().Replace("__", "_") + " * " + j.Replace("\r\n", "*"));
					} else if (k.Icon is Image && (k.Icon as Image).ToolTip is ToolTip)
					{
						ToolTip t = (k.Icon as Image).ToolTip as ToolTip;
						string j = t.Content.ToString();
						sw.WriteLine("Recent = " + k.Header.ToString().Replace("__", "_") + " * " + j.Replace("\r\n", "*"));
					} else sw.WriteLine("Recent = " + k.Header.ToString().Replace("__", "_"));
				}
			}

			sw.Close();
		}
		/// <summary>
		/// Only updates fields from the controls; nothing is written until SaveConfig runs.
		/// </summary>
		private void OnSaveProgramSettings(object sender, RoutedEventArgs e)
		{
			// ReadConfig makes the server panel visible for a stage starting with "Net+";
			// otherwise a_url keeps its loaded value.
			if (URL.Visibility == Visibility.Visible)
			{
				a_url = new string[5];
				a_url[0] = myURL.Text;
				a_url[1] = myURLUser.Text;
				a_url[2] = myURLPassword.Password;
				a_url[3] = myURLPort.Text;
				a_url[4] = myURLKeyFile.Text;
			}

			try
			{
				// Text that does not parse as a short keeps the previous value, as does the STSize
				// field below.
				ppsize = short.Parse(myPPSize.Text);
			} catch
			{
			}

			try
			{
				stsize = short.Parse(mySTSize.Text);
			} catch
			{
			}
		}
	}
}

/*
 * Builds a new Serie from the active series' samples, taking either all of them or only the
 * selected ones. It then either adds that set to the loaded series and makes it active, or exports
 * it. Each sample is deep-cloned, and the series-level fields (Mn, Nw, Sw, Ew, Dc, units, group,
 * description, type and source) are copied from aktiveserie. Export picks a writer from the file
 * name or the save-dialog filter: writeISIall, SerializeObject, one writeSPC file per sample, a
 * ClosedXML workbook, writeJC or writeJSON. The remote overload takes its file name from the
 * caller instead of a save dialog and has no SPC or JSON branch.
 */
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System;
using System.IO;
using MahApps.Metro.Controls.Dialogs;
using System.Collections.ObjectModel;
using System.IO.Compression;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Windows.Shapes;
using System.Diagnostics;
using MathNet.Numerics;
using ClosedXML.Excel;
using System.Windows.Documents;
using Renci.SshNet.Sftp;
using Renci.SshNet;
using Newtonsoft.Json;
using MahApps.Metro;
using System.Management;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
	public partial class MainWindow: MahApps.Metro.Controls.MetroWindow
	{
		/// <summary>
		/// Copies samples into a new in-memory set; when all is false only samples with Selected
		/// set are taken, and with none selected the user is told so and nothing is created.
		/// </summary>
		private void OnSamplesCopyToSerie(bool all)
        {
			Serie ss = new Serie();
			if (!all)
			{
				int count = 0;
				// The count walks indices 0 to Ns-1, so it relies on Ns not exceeding the number
				// of entries in samples.
				for (int i = 0; i < aktiveserie.Ns; i++) if (aktiveserie.samples[i].Selected) count++;
				if (count == 0)
				{
					OnInformation("No samples selected.");
					return;
				}
				foreach (Sample data in aktiveserie.samples)
                {
					if (data.Selected)
					{
						// DeepClone gives the new set its own Sample objects, so later edits to
						// the copy do not reach the source series.
						ss.samples.Add(Accord.IO.Serializer.DeepClone<Sample>(data));
						// Position is set to the running count, so picking source samples 2 and 5
						// gives copies with positions 1 and 2.
						ss.samples.ElementAt(ss.samples.Count - 1).Position = ss.samples.Count;
					}
                }
			}
			else
            {
				foreach (Sample data in aktiveserie.samples)
				{
					ss.samples.Add(Accord.IO.Serializer.DeepClone<Sample>(data));
					ss.samples.ElementAt(ss.samples.Count - 1).Position = ss.samples.Count;
				}
			}
			// The positions were given in collection order, so this sort keeps that order while
			// building a fresh ObservableCollection.
			ss.samples = new ObservableCollection<Sample>(ss.samples.OrderBy(p => p.Position));
			ss.Mn = aktiveserie.Mn;
			ss.Nw = aktiveserie.Nw;
			ss.Sw = aktiveserie.Sw;
			ss.Ew = aktiveserie.Ew;
			ss.Dc = aktiveserie.Dc;
			ss.xUnit = aktiveserie.xUnit;
			ss.yUnit = aktiveserie.yUnit;
			ss.Group = aktiveserie.Group;
			ss.Description = aktiveserie.Description;
			ss.Created = DateTime.Now;
			ss.Type = aktiveserie.Type;
			ss.Source = aktiveserie.Source;
			for (int i = 0; i < aktiveserie.constituents.Count; i++)
			{
				// Constituents are deep-cloned here, so the new set and the active series do not
				// share Constituent objects.
				ss.constituents.Add(Accord.IO.Serializer.DeepClone<Constituent>(aktiveserie.constituents.ElementAt(i)));
			}
			// The Question dialog is reused with relabelled fields: myName holds the set name,
			// myID the description and the myGroups combo box the group.
			Question q = new Question();
			q.Title = "Enter information";
            q.SkipLbL.Content = "Name for sample set:";
            q.mySkip.Visibility = Visibility.Hidden;
            q.myName.Visibility = Visibility.Visible;
            q.myName.Focus();
            q.StartLbL.Content = "Description:";
            q.myStart.Visibility = Visibility.Hidden;
            q.myID.Visibility = Visibility.Visible;
            q.myID.Text = ss.Description;
            q.GroupLbL.Content = "Group:";
            q.GroupLbL.Visibility = Visibility.Visible;
            q.myGroup.Visibility = Visibility.Hidden;
            q.myGroups.Visibility = Visibility.Visible;
			// The group choices start with an empty entry, then the active group, then every
			// loaded set's group, with duplicates dropped by the set. Series groups that are
			// null are skipped.
			HashSet<string> hs = new HashSet<string>();
			hs.Add("");
			if (aktiveserie != null && aktiveserie.Group != null) hs.Add(aktiveserie.Group.Trim());
			for (int i = 0; i < series.Count; i++)
			{
				if (series.ElementAt(i).Group != null) hs.Add(series.ElementAt(i).Group.Trim());
			}
			q.myGroups.ItemsSource = hs;
			if (aktiveserie != null && aktiveserie.Group != null) q.myGroups.SelectedItem = aktiveserie.Group; else q.myGroups.SelectedIndex = 0;
			// myGroup is filled even though it is hidden; only the combo box text is read back
			// after the dialog closes.
			q.myGroup.Text = aktiveserie.Group;

			// The prefilled text is derived from the source name; a source named "Wheat" gives the
			// name "Wheat set" and the description "selection from Wheat".
			q.myID.Text = "selection from " + aktiveserie.Name;
			q.myName.Text = aktiveserie.Name + " set";
            // Collapsing rows r03 and r05 to zero height hides their inputs, and the label column
            // is fixed at 150 wide.
            q.r03.Height = new GridLength(0);
            q.r05.Height = new GridLength(0);
            q.c0.Width = new GridLength(150);
            q.Width = 410;
            q.ListLbL.Visibility = Visibility.Visible;
            q.ListLbL.Content = "Samples sets in project:";
            q.ListLbL.Margin = new Thickness(0, 10, 5, 5);
            q.myListSC.Visibility = Visibility.Visible;
            q.myListSC.Margin = new Thickness(0, 10, 5, 5);
            q.checkname = true;
            // Each name in project.series is added to the dialog's list as a borderless TextBox;
            // the group choices above come from the separate series collection.
            for (int i = 0; i < project.series.Count; i++)
            {
                q.myList.Children.Add(new TextBox() { Text = project.series.ElementAt(i).Name, BorderThickness = new Thickness(0) });
            }
            // On OK the name and description come from the dialog's name and id properties and the
            // group from the combo text. The set is added and made active, and
            // OnProjectSeriesMouseUp(true) is called. On cancel the copy is dropped.
            if (q.ShowDialog() == true)
			{
				ss.Name = q.name;
				ss.Description = q.id;
				ss.Group = q.myGroups.Text;
				series.Add(ss);
				aktiveserie = ss;
				OnProjectSeriesMouseUp(true);
			}
		}
		private void OnAllSamplesCopyToFile(object sender, System.EventArgs e)
		{
			OnSamplesCopyToFile(true);
		}
		private void OnAllSamplesCopy(object sender, System.EventArgs e)
		{
			OnSamplesCopy(true);
		}

        private void OnSamplesCopyToFile(object sender, System.EventArgs e)
        {
            OnSamplesCopyToFile(false);
        }
        /// <summary>
        /// The local export path uses the save dialog, so remote is false and the file name is
        /// empty.
        /// </summary>
        private void OnSamplesCopyToFile(bool all) { OnSamplesCopyToFile(all, false, ""); }
		/// <summary>
		/// Exports a copy of the active series. When remote is true, fileName sets the format and
		/// target; otherwise a save dialog asks for them. The method is async void only so that it
		/// can await the MahApps warning before clearing an SPC folder.
		/// </summary>
		private async void OnSamplesCopyToFile(bool all, bool remote, string fileName)
        {
			Serie ss = new Serie();
			if (!all)
			{
				int count = 0;
				for (int i = 0; i < aktiveserie.Ns; i++) if (aktiveserie.samples[i].Selected) count++;
				if (count == 0)
				{
					OnInformation("No samples selected.");
					return;
				}
				foreach (Sample data in aktiveserie.samples)
				{
					if (data.Selected) ss.samples.Add(Accord.IO.Serializer.DeepClone<Sample>(data));
				}
			}
			else
			{
				foreach (Sample data in aktiveserie.samples)
				{
					ss.samples.Add(Accord.IO.Serializer.DeepClone<Sample>(data));
				}
			}
			// Selected copies are sorted by their source Position and then renumbered from 1, so
			// source positions 4, 9 and 12 become 1, 2 and 3.
			ss.samples = new ObservableCollection<Sample>(ss.samples.OrderBy(p => p.Position));
			for (int i = 0; i < ss.samples.Count; i++) ss.samples.ElementAt(i).Position = i+1;
			ss.Mn = aktiveserie.Mn;
			ss.Nw = aktiveserie.Nw;
			ss.Sw = aktiveserie.Sw;
			ss.Ew = aktiveserie.Ew;
			ss.Dc = aktiveserie.Dc;
			ss.xUnit = aktiveserie.xUnit;
			ss.yUnit = aktiveserie.yUnit;
			ss.Group = aktiveserie.Group;
			ss.Description = aktiveserie.Description;
			ss.Created = DateTime.Now;
			ss.Type = aktiveserie.Type;
			ss.Source = aktiveserie.Source;
			for (int i = 0; i < aktiveserie.constituents.Count; i++)
            {
				// These are the same Constituent objects the active series holds, not clones, so
				// setting Pos here also sets it on the active series' constituents.
				ss.constituents.Add(aktiveserie.constituents.ElementAt(i));
				ss.constituents.ElementAt(i).Pos = i + 1;
			}
			if (remote == true)
			{
				// The file name is lowercased before the test, so any casing of the extension
				// matches, and the written path is the lowercased one.
				if (fileName.ToLower().EndsWith(".cal") || fileName.ToLower().EndsWith(".nir"))
				{
					string FileName = "";
					// The ISI extension follows Nc: a set with constituents is written as .cal and
					// one without as .nir. For example, "x.nir" with Nc = 2 is written as "x.cal".
					if (ss.Nc > 0) FileName = fileName.ToLower().Replace(".nir", ".cal"); else FileName = fileName.ToLower().Replace(".cal", ".nir");
					ss.writeISIall(FileName);
				}
                else if (fileName.ToLower().EndsWith(".spectra") || fileName.ToLower().EndsWith(".spectra.gz"))
                {
					// Asks for the set's name, description and group before serializing; the
					// choices in myGroups are the trimmed groups of the loaded series plus an
					// empty entry.
					Question q = new Question();
					q.Title = "Enter information";
					q.SkipLbL.Content = "Name of sample set:";
					q.mySkip.Visibility = Visibility.Hidden;
					q.myName.Visibility = Visibility.Visible;
					q.myName.Focus();
					q.myName.Text = aktiveserie.Name;
					q.StartLbL.Content = "Description:";
					q.myStart.Visibility = Visibility.Hidden;
					q.myID.Visibility = Visibility.Visible;
					q.myID.Text = ss.Description;
					q.GroupLbL.Content = "Group:";
                    q.GroupLbL.Visibility = Visibility.Visible;
                    q.myGroup.Visibility = Visibility.Hidden;
                    q.myGroup.Text = ss.Group;
                    q.myGroups.Visibility = Visibility.Visible;
                    HashSet<string> hs = new HashSet<string>();
                    hs.Add("");
                    for (int i = 0; i < series.Count; i++)
                    {
                        if (series.ElementAt(i).Group != null) hs.Add(series.ElementAt(i).Group.Trim());
                    }
                    q.myGroups.ItemsSource = hs;
                    q.myGroups.SelectedItem = ss.Group;
                    q.r03.Height = new GridLength(0);
                    q.r04.Height = new GridLength(0);
					q.r05.Height = new GridLength(0);
					q.c0.Width = new GridLength(150);
					q.Width = 410;
					q.Height = 190;
					// If this dialog is cancelled, the set is still written with the name,
					// description and group copied from the active series.
					if (q.ShowDialog() == true)
					{
						ss.Name = q.name;
						ss.Description = q.id;
						ss.Group = q.myGroups.Text;
					}
					SerializeObject(fileName, ss);
				}
				else if (fileName.ToLower().EndsWith(".xlsx"))
				{
					// Any existing file is deleted so the workbook is written fresh rather than
					// merged.
					FileInfo newFile = new FileInfo(fileName);
					if (newFile.Exists)
					{
						newFile.Delete();
					}
					// Sheet layout: row 1 holds the section headings and row 2 the column headers,
					// and samples start at row 3. Columns 1 to 6 hold metadata, the Nc lab columns
					// start at 7, and the Nw spectral columns start at 7 + Nc. With Nc = 2 and Nw
					// = 3, lab values sit in columns 7 and 8 and spectra in columns 9 to 11.
					var workbook = new XLWorkbook();
					var worksheet = workbook.Worksheets.Add("Summary");
					if (ss.Nc > 0)
					{
						worksheet.Cell(1, 7).Value = "Lab values";
						worksheet.Cell(1, 7).Style.Font.Bold = true;
					}
					worksheet.Cell(1, 7 + ss.Nc).Value = "Spectra: " + ss.yUnit + " at quoted " + ss.xUnit;
					worksheet.Cell(1, 7 + ss.Nc).Style.Font.Bold = true;
					worksheet.Cell(2, 1).Value = "Pos";
					worksheet.Cell(2, 1).Style.Font.Bold = true;
					worksheet.Cell(2, 2).Value = "Name";
					worksheet.Cell(2, 2).Style.Font.Bold = true;
					// Freezing three rows and three columns keeps both header rows and the Pos,
					// Name and DateTime columns visible while scrolling.
					worksheet.SheetView.Freeze(3,3);
					worksheet.Cell(2, 3).Value = "DateTime";
					worksheet.Cell(2, 3).Style.Font.Bold = true;
					worksheet.Cell(2, 4).Value = "Description";
					worksheet.Cell(2, 4).Style.Font.Bold = true;
					worksheet.Column(4).Width = 30;
					worksheet.Cell(2, 5).Value = "Code";
					worksheet.Cell(2, 5).Style.Font.Bold = true;
					worksheet.Cell(2, 6).Value = "Source";
					worksheet.Cell(2, 6).Style.Font.Bold = true;
					for (int i = 0; i < ss.Nc; i++)
					{
						worksheet.Cell(2, 7 + i).Value = ss.constituents.ElementAt(i).Name + " [" + ss.constituents.ElementAt(i).Unit + "]";
						worksheet.Cell(2, 7 + i).Style.Font.Bold = true;
					}
					for (int i = 0; i < ss.Nw; i++)
					{
						// Column headers are evenly spaced x values from Sw to Ew. For example, Sw
						// = 1100, Ew = 2500 and Nw = 701 give a step of (2500 - 1100) / 700 = 2,
						// so column i is headed 1100 + 2i.
						worksheet.Cell(2, 7 + i + ss.Nc).Value = ss.Sw + i * (ss.Ew - ss.Sw) / (ss.Nw - 1);
						worksheet.Cell(2, 7 + i + ss.Nc).Style.Font.Bold = true;
					}
					for (int i = 0; i < ss.samples.Count; i++)
					{
						// Pos is written as the row's 1-based index, which matches the renumbered
						// Position values.
						worksheet.Cell(3 + i, 1).Value = i + 1;
						Sample sample = ss.samples.ElementAt(i);
						worksheet.Cell(3 + i, 2).Value = sample.Name;
						worksheet.Cell(3 + i, 3).Value = sample.Datetime.ToString();
						worksheet.Cell(3 + i, 4).Value = sample.Id;
						worksheet.Cell(3 + i, 5).Value = sample.Code;
						worksheet.Cell(3 + i, 6).Value = sample.Sn != null ? sample.Sn : "";
						for (int j = 0; j < ss.Nc; j++)
						{
							// A lab value within 0.001 of miss counts as missing and its cell is
							// left blank; any other value is shown with one decimal place.
							if (Math.Abs(sample.Lab[j] - miss) > 0.001)
							{
								worksheet.Cell(3 + i, 7 + j).Value = sample.Lab[j];
								worksheet.Cell(3 + i, 7 + j).Style.NumberFormat.Format = "0.0";
							}
						}
						for (int j = 0; j < ss.Nw; j++)
						{
							worksheet.Cell(3 + i, 7 + j + ss.Nc).Value = sample.Spect[j];
						}
					}
					workbook.SaveAs(fileName);
				}
                else if (fileName.ToLower().EndsWith(".dx"))
                {
					string FileName = fileName.ToLower().Replace(".cal", ".nir");
					// The JCAMP-DX writer gets the lowercased path.
					ss.writeJC(FileName);
				}
                else
                {
					// Any other extension writes nothing and ends with a message, skipping any
					// completion notice.
					OnInformation("Not supported yet.");
					return;
				}
            }
			else
			{
				Microsoft.Win32.SaveFileDialog openFileDialog = new Microsoft.Win32.SaveFileDialog();
				// Both filter lists have the same order, so index 3 is always the SPC entry. With
				// constituents, the ISI entry offers .cal and the SPC entry adds a CFL file;
				// without them, ISI offers .nir.
				if (ss.Nc > 0)
					openFileDialog.Filter = "Alligator Spectra Files|*.spectra;*.spectra.gz|" +
						"Alligator Spectra Files (compressed)|*.spectra.gz|" +
						"GRAMS SPC files (single sample SPC files + CFL file)|*.spc|" +
						"ISI Spectra Files|*.cal|" +
						"Excel Spreadsheet|*.xlsx|" +
						"JCAMP-DX|*.dx|" +
						"JSON|*.json";
				else
					openFileDialog.Filter = "Alligator Spectra Files|*.spectra;*.spectra.gz|" +
						"Alligator Spectra Files (compressed)|*.spectra.gz|" +
						"GRAMS SPC files (single sample SPC files)|*.spc|" +
						"ISI Spectra Files|*.nir|" +
						"Excel Spreadsheet|*.xlsx|" +
						"JCAMP-DX|*.dx|" +
						"JSON|*.json";
				// The dialog starts in pathname with the active series' name as the default file
				// name, and CheckFileExists is off so a new name can be typed.
				openFileDialog.InitialDirectory = pathname;
				openFileDialog.CheckFileExists = false;
				openFileDialog.FileName = aktiveserie.Name;
				if (openFileDialog.ShowDialog() == true)
                {
					// The .cal or .nir choice follows Nc as in the remote branch, so the extension
					// typed in the dialog may be swapped.
					if (openFileDialog.FileName.ToLower().EndsWith(".cal") || openFileDialog.FileName.ToLower().EndsWith(".nir"))
                    {
						string FileName = "";
						if (ss.Nc > 0) FileName = openFileDialog.FileName.ToLower().Replace(".nir", ".cal"); else FileName = openFileDialog.FileName.ToLower().Replace(".cal", ".nir");
						ss.writeISIall(FileName);
					}
					else if (openFileDialog.FileName.ToLower().EndsWith(".spectra") || openFileDialog.FileName.ToLower().EndsWith(".spectra.gz"))
					{
						Question q = new Question();
						q.Title = "Enter information";
						q.SkipLbL.Content = "Name of sample set:";
						q.mySkip.Visibility = Visibility.Hidden;
						q.myName.Visibility = Visibility.Visible;
						q.myName.Focus();
						q.myName.Text = aktiveserie.Name;
						q.StartLbL.Content = "Description:";
						q.myStart.Visibility = Visibility.Hidden;
						q.myID.Visibility = Visibility.Visible;
						q.myID.Text = ss.Description;
						q.GroupLbL.Content = "Group:";
						q.GroupLbL.Visibility = Visibility.Visible;
						// Here the group is typed into the myGroup text box, and that text is read
						// back after the dialog closes.
						q.myGroup.Visibility = Visibility.Visible;
						q.myGroup.Text = ss.Group;
						q.r03.Height = new GridLength(0);
						q.r04.Height = new GridLength(0);
						q.r05.Height = new GridLength(0);
						q.c0.Width = new GridLength(150);
						q.Width = 410;
						q.Height = 190;
						// Unlike the remote branch, cancelling this dialog aborts the export
						// before anything is written.
						if (q.ShowDialog() == true)
						{
							ss.Name = q.name;
							ss.Description = q.id;
							ss.Group = q.myGroup.Text;
						}
						else
						{
							OnInformation("Export aborted.");
							return;
						}
						SerializeObject(openFileDialog.FileName, ss);
					}
					else
                    {
						// The SPC branch is chosen by the selected filter entry, not by the
						// extension. The folder is the chosen path with ".spc" removed, so
						// "C:\data\run.spc" exports into the folder "C:\data\run".
						if (openFileDialog.FilterIndex == 3)
						{
							string FileName = openFileDialog.FileName.Replace(".spc", "");
							if (System.IO.Directory.Exists(FileName))
							{
								var mySettings = new MetroDialogSettings()
								{
									AffirmativeButtonText = "Continue",
									NegativeButtonText = "Cancel"
								};

								string outt = "This operation will delete ALL existing files in the folder: " + FileName + "\n\nShall the export to the folder " + FileName + " be continued?";
								// Clearing an existing folder needs the user to choose Continue in
								// the MahApps dialog; any other choice returns without writing.
								MessageDialogResult res = await DialogManager.ShowMessageAsync(this, "Warning", outt, MessageDialogStyle.AffirmativeAndNegative, mySettings);
								if (res != MessageDialogResult.Affirmative) return;

								// Only files directly in the folder are deleted, not subfolders. A
								// file that fails to delete is logged and the loop goes on with
								// the next one.
								string[] files = System.IO.Directory.GetFiles(FileName);
								int ii = 0;
								while (ii < files.Count())
								{
									try
									{
										System.IO.File.Delete(files[ii]);
									}
									catch (Exception ee)
									{
										string stri = ee.Message + "\n\n" + ee.StackTrace.ToString();
										WriteErrorLog(stri);
									}
									ii++;
								}
							}
							else System.IO.Directory.CreateDirectory(FileName);
							// swr stays null when Nc is 0, and each later use of it is guarded by
							// the same Nc > 0 test.
							StreamWriter swr = null;
							if (ss.Nc > 0)
							{
								// The CFL file takes its name from the folder's last path segment
								// and is placed inside that folder, so the folder "C:\data\run"
								// gets "C:\data\run\run.cfl". Its header line is "File/Comp"
								// followed by the constituent names.
								swr = new StreamWriter(FileName + FileName.Substring(FileName.LastIndexOf("\\")) + ".cfl");
								string outt = "File/Comp";
								for (int i = 0; i < ss.Nc; i++)
								{
									outt += "," + ss.constituents[i].Name;
								}
								swr.WriteLine(outt);
							}
							for (int i = 0; i < ss.samples.Count; i++)
							{
								// The per-sample text passed to writeSPC holds an id line and,
								// when Sn is set, an sn line, each ended with CRLF.
								string fileinfo = "id = " + ss.samples[i].Id + "\r\n";
								if (ss.samples[i].Sn != null) fileinfo += "sn = " + ss.samples[i].Sn + "\r\n";
								// Each sample file is named from its timestamp and name, such as
								// "20240101-120000-A1.spc". These names can collide when two
								// samples share both timestamp and name.
								string filename = FileName + "\\" + ss.samples[i].Datetime.ToString("yyyyMMdd-HHmmss") + "-" + ss.samples[i].Name + ".spc";
								if (System.IO.File.Exists(filename))
								{
									// On a collision, the sample's 1-based index is appended, so a
									// clash for the sample at index 4 gives "...-A1-5.spc". The
									// CFL row repeats that exact file name so that lab values stay
									// linked to the right file.
									filename = FileName + "\\" + ss.samples[i].Datetime.ToString("yyyyMMdd-HHmmss") + "-" + ss.samples[i].Name + "-" + (i + 1) + ".spc";
									ss.writeSPC(filename, true, i, fileinfo);
									if (ss.Nc > 0)
                                    {
										string outt = ss.samples[i].Datetime.ToString("yyyyMMdd-HHmmss") + "-" + ss.samples[i].Name + "-" + (i+1) + ".spc";
										for (int j = 0; j < ss.Nc; j++)
										{
											outt += "," + ss.samples[i].Lab[j].ToString();
										}
										swr.WriteLine(outt);
									}
								}
								else
								{
									ss.writeSPC(filename, true, i, fileinfo);
									if (ss.Nc > 0)
									{
										string outt = ss.samples[i].Datetime.ToString("yyyyMMdd-HHmmss") + "-" + ss.samples[i].Name + ".spc";
										for (int j = 0; j < ss.Nc; j++)
										{
											outt += "," + ss.samples[i].Lab[j].ToString();
										}
										swr.WriteLine(outt);
									}
								}
							}
							// The SPC branch reports on the folder and returns early, so the
							// file-based completion message at the end is not shown for it. The
							// CFL writer is closed only after every sample row has been written.
							OnInformation("Export to folder '" + FileName + "\\' finished.");
							if (ss.Nc > 0) swr.Close();
							return;
						}
						else if (openFileDialog.FileName.ToLower().EndsWith(".xlsx"))
						{
							// This builds the same workbook layout as the remote branch but saves
							// it to the path chosen in the dialog, keeping the original casing.
							FileInfo newFile = new FileInfo(openFileDialog.FileName);
							if (newFile.Exists)
							{
								newFile.Delete();
							}
							var workbook = new XLWorkbook();
							var worksheet = workbook.Worksheets.Add("Summary");
							if (ss.Nc > 0)
							{
								worksheet.Cell(1, 7).Value = "Lab values";
								worksheet.Cell(1, 7).Style.Font.Bold = true;
							}
							worksheet.Cell(1, 7 + ss.Nc).Value = "Spectra: " + ss.yUnit + " at quoted " + ss.xUnit;
							worksheet.Cell(1, 7 + ss.Nc).Style.Font.Bold = true;
							worksheet.Cell(2, 1).Value = "Pos";
							worksheet.Cell(2, 1).Style.Font.Bold = true;
							worksheet.Cell(2, 2).Value = "Name";
							worksheet.Cell(2, 2).Style.Font.Bold = true;
							worksheet.SheetView.Freeze(3, 3);
							worksheet.Cell(2, 3).Value = "DateTime";
							worksheet.Cell(2, 3).Style.Font.Bold = true;
							worksheet.Cell(2, 4).Value = "Description";
							worksheet.Cell(2, 4).Style.Font.Bold = true;
							worksheet.Column(4).Width = 30;
							worksheet.Cell(2, 5).Value = "Code";
							worksheet.Cell(2, 5).Style.Font.Bold = true;
							worksheet.Cell(2, 6).Value = "Source";
							worksheet.Cell(2, 6).Style.Font.Bold = true;
							for (int i = 0; i < ss.Nc; i++)
							{
								worksheet.Cell(2, 7 + i).Value = ss.constituents.ElementAt(i).Name + " [" + ss.constituents.ElementAt(i).Unit + "]";
								worksheet.Cell(2, 7 + i).Style.Font.Bold = true;
							}
							for (int i = 0; i < ss.Nw; i++)
							{
								worksheet.Cell(2, 7 + i + ss.Nc).Value = ss.Sw + i * (ss.Ew - ss.Sw) / (ss.Nw - 1);
								worksheet.Cell(2, 7 + i + ss.Nc).Style.Font.Bold = true;
							}
							for (int i = 0; i < ss.samples.Count; i++)
							{
								worksheet.Cell(3 + i, 1).Value = i+1;
								Sample sample = ss.samples.ElementAt(i);
								worksheet.Cell(3 + i, 2).Value = sample.Name;
								worksheet.Cell(3 + i, 3).Value = sample.Datetime.ToString();
								worksheet.Cell(3 + i, 4).Value = sample.Id;
								worksheet.Cell(3 + i, 5).Value = sample.Code;
								worksheet.Cell(3 + i, 6).Value = sample.Sn != null ? sample.Sn : "";
								for (int j = 0; j < ss.Nc; j++)
								{
									if(Math.Abs(sample.Lab[j] - miss) > 0.001)
                                    {
										worksheet.Cell(3 + i, 7 + j).Value = sample.Lab[j];
										worksheet.Cell(3 + i, 7 + j).Style.NumberFormat.Format = "0.0";
									}
								}
								for (int j = 0; j < ss.Nw; j++)
								{
									worksheet.Cell(3 + i, 7 + j + ss.Nc).Value = sample.Spect[j];
								}
							}
							workbook.SaveAs(openFileDialog.FileName);
						}
						else if (openFileDialog.FileName.ToLower().EndsWith(".dx"))
						{
							ss.writeJC(openFileDialog.FileName);
						}
						else if (openFileDialog.FileName.ToLower().EndsWith(".json"))
						{
							// The JSON writer is handed the set twice: once as the object it is
							// called on and once as its argument.
							ss.writeJSON(openFileDialog.FileName, ss);
						}
						else
                        {
							OnInformation("Not supported yet.");
							return;
                        }
					}
					// Reached after each file-based export that did not return early: ISI,
					// .spectra, xlsx, .dx and JSON.
					OnInformation("Export to '" + openFileDialog.FileName + "' finished.");
				}
			}
		}

		/// <summary>
		/// Handles the copy command for the selected samples only.
		/// </summary>
		private void OnSamplesCopy(object sender, EventArgs e)
		{
			OnSamplesCopy(false);
		}
	}
}

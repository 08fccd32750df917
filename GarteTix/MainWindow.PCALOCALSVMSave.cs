/*
 * Exports PCA, LOCAL and SVM models from the main window to model files, re-keying each one for a
 * chosen recipient. Each copy handler gathers models from whichever grid is visible and decrypts
 * each model's key and Owner text with auth to build a permission row per model. It shows those
 * rows in an Export_Questions dialog, then rewrites every key with the recipient's two identity
 * parts and a possibly shortened expiry, encrypts it with crypt, and serializes the collection to
 * the path picked in a SaveFileDialog. The SVM path can also write a product configuration file
 * and zip it with the model files.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using System.Windows;
using Microsoft.Win32;
using Accord;
using Accord.IO;
using Accord.Math;
using Accord.Neuro;
using Accord.Math.Decompositions;
using Accord.MachineLearning;
using Accord.MachineLearning.Bayes;
using ClosedXML.Excel;
using ClosedXML.Excel.Drawings;
using HelixToolkit.Wpf;
using IronPython.Compiler;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MigraDocCore.DocumentObjectModel.Tables;
using Newtonsoft.Json;
using Renci.SshNet;
using System.Windows.Controls;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    /// 
    public partial class MainWindow : MetroWindow
    {
		/// <summary>
		/// Saves every model of the visible PCA grid, or the first model being built, after first
		/// checking that at least one factor is marked as selected.
		/// </summary>
		private void OnPCAModelSave(object sender, System.EventArgs e)
		{
			ObservableCollection<PCAModel> newitem = new ObservableCollection<PCAModel>();


			// Becomes true as soon as any factor of any checked model has Selected set; a single
			// selected factor anywhere is enough.
			bool choosen = false;
			if (myPCAData != null && myPCAData.Visibility == System.Windows.Visibility.Visible)
			{
				foreach (PCAModel item in myPCAData.SelectedItems)
				{
					for (int j = 0; j < item.factors.Count; j++)
					{
						if (item.factors.ElementAt(j).Selected) choosen = true;
					}
				}
			}
			else if (myPCAModelList != null && myPCAModelList.Visibility == System.Windows.Visibility.Visible)
			{
				foreach (PCAModel item in myPCAModelList.SelectedItems)
				{
					for (int j = 0; j < item.factors.Count; j++)
					{
						if (item.factors.ElementAt(j).Selected) choosen = true;
					}
				}
			}
			else if (myNewPCAModelData != null && myNewPCAModelData.Visibility == System.Windows.Visibility.Visible)
			{
				// Only the first entry of newPCAModels is checked, and only when the new-model
				// grid has at least one row.
				if (myNewPCAModelData.Items != null && myNewPCAModelData.Items.Count > 0)
				{
					for (int j = 0; j < newPCAModels.ElementAt(0).factors.Count; j++)
					{
						if (newPCAModels.ElementAt(0).factors.ElementAt(j).Selected) choosen = true;
					}
				}
			}

			// With no selected factor, Yes returns to the window without saving and No carries on
			// with the save.
			if (!choosen)
			{
				MessageBoxResult result = System.Windows.MessageBox.Show("No factor choosen for PCA model!" + System.Environment.NewLine + Environment.NewLine + "Return to choose number of factors?", "Warning", MessageBoxButton.YesNo);
				switch (result)
				{
					case MessageBoxResult.Yes:
						return;
					case MessageBoxResult.No:
						break;
				}
			}
			if (myPCAData != null && myPCAData.Visibility == System.Windows.Visibility.Visible)
			{
				// SelectAll runs after the factor check, so every row of the grid is saved, not
				// only the rows the user had selected.
				myPCAData.SelectAll();
				foreach (PCAModel item in myPCAData.SelectedItems)
				{
					newitem.Add(Serializer.DeepClone(item));
				}
			}
			else if (myPCAModelList != null && myPCAModelList.Visibility == System.Windows.Visibility.Visible)
			{
				myPCAModelList.SelectAll();
				foreach (PCAModel item in myPCAModelList.SelectedItems) // save from model manager list
				{
					newitem.Add(Serializer.DeepClone(item));
				}
			}
			else if (myNewPCAModelData != null && myNewPCAModelData.Visibility == System.Windows.Visibility.Visible)
			{
				// The new-model view always saves just the first model of newPCAModels.
				newitem.Add(Serializer.DeepClone(newPCAModels.ElementAt(0)));
			}
			// Nothing is exported when no grid is visible or the grid is empty.
			if (newitem.Count < 1) return;

			List<object> slist = new List<object>();
			bool exerror = false;
			for (int i = 0; i < newitem.Count; i++)
			{
				// A decrypted key is split on dots: parts 0 and 1 are compared with key[0] and
				// key[1], part 2 holds a yyyyMMdd-HHmmss date, and parts 3 and 4 are written
				// further down.
				string[] bits = null;
				try
				{
					bits = Encryption.SimpleDecrypt(newitem.ElementAt(i).key, MainWindow.auth, MainWindow.auth, 0).Split('.');
				}
				catch
				{
					// When the key cannot be decrypted, a substitute is built from the running
					// key[0] and key[1] with a date five minutes from now, so ParseExact below
					// still gets a valid date string.
					bits = new string[5];
					bits[0] = key[0];
					bits[1] = key[1];
					bits[2] = string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now.AddMinutes(5));
				}
				var forParsing = "yyyyMMdd-HHmmss";
				var provider = CultureInfo.InvariantCulture;
				// ParseExact with the invariant culture accepts only the exact pattern, e.g.
				// "20240131-235959", and throws on any other date text in part 2.
				DateTime date = DateTime.ParseExact(bits[2], forParsing, provider);
				// Each permission row holds the model name, its key date as yyyyMMdd, an ownership
				// status, an empty slot, the model type label and another empty slot;
				// Export_Questions receives these rows through slistt.
				string[] permission = new string[6];
				permission[0] = newitem.ElementAt(i).Name;
				permission[1] = string.Format("{0:yyyyMMdd}", date);
				permission[2] = "";
				permission[3] = "";
				permission[4] = "PCA";
				permission[5] = "";
				// Stays an array of nulls if the Owner text fails to decrypt, so the owner
				// comparison below then only matches when key[0] and key[1] are themselves null.
				string[] bits1 = new string[5];
				try
				{
					bits1 = Encryption.SimpleDecrypt(newitem.ElementAt(i).Owner, MainWindow.auth, MainWindow.auth, 0).Split('.');
				}
				catch { }
				// Checked in order: empty identity parts in the key mean a free model, then a
				// matching Owner, then SuperUser, otherwise not owner.
				if (bits[0] == "" && bits[1] == "")
				{
					permission[2] = "free model";
				}
				else if ((key[0] == bits1[0] && key[1] == bits1[1]))
				{
					permission[2] = "owner";
				}
				else if (SuperUser)
				{
					permission[2] = "super user";
				}
				else
				{
					permission[2] = "not owner";
				}
				slist.Add(permission);
			}

			// The dialog starts with the running machine's two key parts joined by a dot and
			// returns the recipients in sMachine after it closes.
			Export_Questions window = new Export_Questions();
			window.sMachine = key[0] + "." + key[1];
			window.Name.Text = project.Name;
			window.clients = clients;
			window.slistt = slist;
			window.exerror = exerror;
			// Preset to twenty years ahead; keys whose date is later than the date left in dt
			// after the dialog are cut back to it below.
			window.dt = DateTime.Now.AddYears(20);
			window.display();
			// The import-file option is unchecked, disabled and hidden, and encryption is
			// preselected.
			window.Importfile.IsChecked = false;
			window.Importfile.IsEnabled = false;
			window.Importfile.Visibility = System.Windows.Visibility.Hidden;
			window.Encrypt.IsChecked = true;
			window.encrypt = true;
			if (window.ShowDialog() == true)
			{
				string[] bits = window.sMachine.Substring(1).Split('.');
				// Several recipients arrive as ";a.b;c.d"; after dropping the first character each
				// pair is split and the parts are gathered per position, e.g. bits[0] = "a;c" and
				// bits[1] = "b;d".
				if (window.sMachine.Substring(1).Contains(";"))
				{
					bits = new string[2];
					string[] name1 = window.sMachine.Substring(1).Split(';');
					for (int i = 0; i < name1.Length; i++)
					{
						if (name1[i] != "")
						{
							string[] name2 = name1[i].Split('.');
							bits[0] += ";" + name2[0];
							bits[1] += ";" + name2[1];
						}
					}
					// Strips the leading ";" that the first append added to each gathered string.
					bits[0] = bits[0].Substring(1);
					bits[1] = bits[1].Substring(1);
				}
				else bits = window.sMachine.Substring(1).Split('.');
				// A recipient without a dot-separated pair, chosen from an entry whose text
				// contains "free", gets two empty identity parts, which the permission check above
				// reads as a free model.
				if (bits.Length < 2 && (window.Machine.Items[window.Machine.SelectedIndex] as SelectableObject<string>).ObjectData.Contains("free"))
				{
					bits = new string[2];
					bits[0] = "";
					bits[1] = "";
				}
				// The key is decrypted again here, with the same fallback as above, so the rewrite
				// starts from the stored date and parts.
				for (int i = 0; i < newitem.Count; i++)
				{
					string[] bits1 = null;
					try
					{
						bits1 = Encryption.SimpleDecrypt(newitem.ElementAt(i).key, MainWindow.auth, MainWindow.auth, 0).Split('.');
					}
					catch
					{
						bits1 = new string[5];
						bits1[0] = key[0];
						bits1[1] = key[1];
						bits1[2] = string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now.AddMinutes(5));
					}
					var forParsing1 = "yyyyMMdd-HHmmss";
					var provider1 = CultureInfo.InvariantCulture;
					DateTime date1 = DateTime.ParseExact(bits1[2], forParsing1, provider1);
					// Only shortens: with dt at its preset now+20 years, a key dated next month
					// keeps its date.
					if (window.dt < date1)
					{
						bits1[2] = string.Format("{0:yyyyMMdd-HHmmss}", window.dt);
					}
					// The recipient's identity parts replace the old ones, and part 3 takes the
					// model's Ns; PCA models always get "0" in part 4.
					bits1[0] = bits[0];
					bits1[1] = bits[1];
					bits1[3] = newitem.ElementAt(i).Ns.ToString() ?? "";
					bits1[4] = 0.ToString() ?? "";
					// The new key is encrypted with crypt, while all reading above decrypts with
					// auth.
					newitem.ElementAt(i).key = Encryption.SimpleEncrypt(string.Join(".", bits1), crypt, crypt, null);
					// The model's version text gets a suffix naming the program version it was
					// exported from.
					newitem.ElementAt(i).Alligator_version += ", Exported from Alligator version: " + MainWindow.version;
				}

				// The filter follows the dialog's encrypt flag, which this method sets to true
				// before showing the dialog.
				var dlg1 = new SaveFileDialog();
				if (window.encrypt) dlg1.Filter = "Encrypted PCA Model Files|*.PCAmodels-enc"; // Filter files by extension
				else dlg1.Filter = "PCA Model Files|*.PCAmodels"; // Filter files by extension
				dlg1.InitialDirectory = pathname;
				dlg1.CheckFileExists = false;

				// Process save file dialog box results
				if (dlg1.ShowDialog() == true)
				{
					// Control, format and other \p{C} characters are removed from every sample's
					// Name and Id, and null values become empty strings before serialization.
					for (int i = 0; i < newitem.Count; i++)
					{
						foreach (PCASample item1 in newitem.ElementAt(i).samples)
						{
							if (item1.Name == null) item1.Name = "";
							else item1.Name = Regex.Replace(item1.Name, @"\p{C}+", string.Empty);
							if (item1.Id == null) item1.Id = "";
							else item1.Id = Regex.Replace(item1.Id, @"\p{C}+", string.Empty);
						}
					}
					// Extensions are compared in lower case; a .pca name only shows a message, and
					// both model extensions go through the same SerializeObject call.
					if (dlg1.FileName.ToLower().EndsWith(".pca"))
					{
						OnInformation("not supported");
					}
					else if (dlg1.FileName.ToLower().EndsWith(".pcamodels")) SerializeObject(dlg1.FileName, newitem);
					else if (dlg1.FileName.ToLower().EndsWith(".pcamodels-enc")) SerializeObject(dlg1.FileName, newitem);
					if (!window.importfile)
					{
						OnInformation("Finished saving PCA model to file: '" + dlg1.FileName + "'");
					}
				}
			}
			else OnInformation("Saving PCA model to file aborted.");
		}


		/// <summary>
		/// Both "new" handlers hand over to SaveNewModels without any work of their own.
		/// </summary>
		private void OnLOCALModelsNew(object sender, System.EventArgs e)
		{
			SaveNewModels();

		}
		/// <summary>
		/// Re-keys and saves the LOCAL models selected in the model manager, or every row of the
		/// new-model grid, in Position order.
		/// </summary>
		private void OnLOCALModelsCopy(object sender, System.EventArgs e)
		{
			ObservableCollection<LOCALModel> newitem = new ObservableCollection<LOCALModel>();


			// These are the selected rows only; no SelectAll is applied here.
			if (myLOCALModelList != null && myLOCALModelList.Visibility == System.Windows.Visibility.Visible) // save from model manager list
			{
				foreach (LOCALModel item in myLOCALModelList.SelectedItems)
				{
					newitem.Add(item);
				}
			}
			else if (myNewLOCALModelData != null && myNewLOCALModelData.Visibility == System.Windows.Visibility.Visible)
			{
				foreach (LOCALModel item in myNewLOCALModelData.Items)
				{
					newitem.Add(item);
				}
			}
			if (newitem.Count < 1) return;
			// Sorting by Position makes both the permission rows and the saved file follow model
			// position order.
			newitem = new ObservableCollection<LOCALModel>(newitem.OrderBy(p => p.Position));

			List<object> slist = new List<object>();
			bool exerror = false;
			for (int i = 0; i < newitem.Count; i++)
			{
				string[] bits = null;
				try
				{
					bits = Encryption.SimpleDecrypt(newitem.ElementAt(i).key, MainWindow.auth, MainWindow.auth, 0).Split('.');
				}
				catch
				{
					bits = new string[5];
					bits[0] = key[0];
					bits[1] = key[1];
					bits[2] = string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now.AddMinutes(5));
				}
				var forParsing = "yyyyMMdd-HHmmss";
				var provider = CultureInfo.InvariantCulture;
				DateTime date = DateTime.ParseExact(bits[2], forParsing, provider);
				string[] permission = new string[6];
				permission[0] = newitem.ElementAt(i).Name;
				permission[1] = string.Format("{0:yyyyMMdd}", date);
				permission[2] = "";
				permission[3] = "";
				permission[4] = "LOCAL";
				permission[5] = "";
				string[] bits1 = new string[5];
				try
				{
					bits1 = Encryption.SimpleDecrypt(newitem.ElementAt(i).Owner, MainWindow.auth, MainWindow.auth, 0).Split('.');
				}
				catch { }
				// Owner status also follows when the program_date control is enabled, whatever the
				// Owner text holds; there is no free-model or super-user case here.
				if ((key[0] == bits1[0] && key[1] == bits1[1]) || program_date.IsEnabled)
				{
					permission[2] = "owner";
				}
				else
				{
					permission[2] = "not owner";
				}
				slist.Add(permission);
			}

			Export_Questions window = new Export_Questions();
			window.sMachine = key[0] + "." + key[1];
			window.clients = clients;
			window.slistt = slist;
			window.exerror = exerror;
			window.dt = DateTime.Now.AddYears(20);
			window.display();
			window.Importfile.IsChecked = false;
			window.Importfile.IsEnabled = false;
			window.Importfile.Visibility = System.Windows.Visibility.Hidden;
			window.Encrypt.IsChecked = true;
			window.encrypt = true;
			// The LOCAL dialog also hides the Size control.
			window.Size.Visibility = System.Windows.Visibility.Hidden;
			if (window.ShowDialog() == true)
			{
				// Recipients are taken as the first two dot-separated parts after dropping the
				// first character; the multi-recipient ";" handling of the PCA path is not
				// applied.
				string[] bits = window.sMachine.Substring(1).Split('.');

				for (int i = 0; i < newitem.Count; i++)
				{
					string[] bits1 = null;
					try
					{
						bits1 = Encryption.SimpleDecrypt(newitem.ElementAt(i).key, MainWindow.auth, MainWindow.auth, 0).Split('.');
					}
					catch
					{
						bits1 = new string[5];
						bits1[0] = key[0];
						bits1[1] = key[1];
						bits1[2] = string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now.AddMinutes(5));
					}
					var forParsing1 = "yyyyMMdd-HHmmss";
					var provider1 = CultureInfo.InvariantCulture;
					DateTime date1 = DateTime.ParseExact(bits1[2], forParsing1, provider1);
					if (window.dt < date1)
					{
						bits1[2] = string.Format("{0:yyyyMMdd-HHmmss}", window.dt);
					}
					bits1[0] = bits[0];
					bits1[1] = bits[1];
					bits1[3] = newitem.ElementAt(i).Ns.ToString() ?? "";
					// Part 4 is the model's Mean formatted without decimals, e.g. a Mean of 12.6
					// is written as "13".
					bits1[4] = newitem.ElementAt(i).Mean.ToString("#0") ?? "";
					newitem.ElementAt(i).key = Encryption.SimpleEncrypt(string.Join(".", bits1), crypt, crypt, null);
				}


				var dlg1 = new SaveFileDialog();
				// With encryption off, the dialog offers both the plain and the encrypted
				// extension.
				if (window.encrypt) dlg1.Filter = "Encrypted Alligator LOCAL Model Files|*.LOCALmodels-enc"; // Filter files by extension
				else dlg1.Filter = "Alligator Model Files|*.LOCALmodels|Encrypted Alligator LOCAL Model Files|*.LOCALmodels-enc"; // Filter files by extension
				dlg1.InitialDirectory = pathname;
				dlg1.CheckFileExists = false;

				// Process save file dialog box results
				if (dlg1.ShowDialog() == true)
				{
					// Any other extension typed by the user saves nothing and shows no message.
					if (dlg1.FileName.ToLower().EndsWith(".localmodels")) SerializeObject(dlg1.FileName, newitem);
					else if (dlg1.FileName.ToLower().EndsWith(".localmodels-enc")) SerializeObject(dlg1.FileName, newitem);
				}
			}
		}

		private void OnSVMModelsNew(object sender, System.EventArgs e)
		{
			SaveNewModels();

		}
		/// <summary>
		/// Re-keys and saves SVM models the same way as the LOCAL copy, and can also build a zipped
		/// product configuration when the dialog leaves importfile set.
		/// </summary>
		private void OnSVMModelsCopy(object sender, System.EventArgs e)
		{
			ObservableCollection<SVMModel> newitem = new ObservableCollection<SVMModel>();


			if (mySVMModelList != null && mySVMModelList.Visibility == System.Windows.Visibility.Visible) // save from model manager list
			{
				foreach (SVMModel item in mySVMModelList.SelectedItems)
				{
					newitem.Add(item);
				}
			}
			else if (myNewSVMModelData != null && myNewSVMModelData.Visibility == System.Windows.Visibility.Visible) // save from model selection for new SVM calibration
			{
				foreach (SVMModel item in myNewSVMModelData.Items)
				{
					newitem.Add(item);
				}
			}
			if (newitem.Count < 1) return;
			// Position ordering also sets the 1-based constituent numbers written into the
			// configuration below.
			newitem = new ObservableCollection<SVMModel>(newitem.OrderBy(p => p.Position));
			List<object> slist = new List<object>();
			bool exerror = false;
			for (int i = 0; i < newitem.Count; i++)
			{
				string[] bits = null;
				try
				{
					bits = Encryption.SimpleDecrypt(newitem.ElementAt(i).key, MainWindow.auth, MainWindow.auth, 0).Split('.');
				}
				catch
				{
					bits = new string[5];
					bits[0] = key[0];
					bits[1] = key[1];
					bits[2] = string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now.AddMinutes(5));
				}
				var forParsing = "yyyyMMdd-HHmmss";
				var provider = CultureInfo.InvariantCulture;
				DateTime date = DateTime.ParseExact(bits[2], forParsing, provider);
				// SVM permission rows have four entries: name, key date, ownership status and an
				// empty fourth entry.
				string[] permission = new string[4];
				permission[0] = newitem.ElementAt(i).Name;
				permission[1] = string.Format("{0:yyyyMMdd}", date);
				permission[2] = "";
				permission[3] = "";
				string[] bits1 = new string[5];
				try
				{
					bits1 = Encryption.SimpleDecrypt(newitem.ElementAt(i).Owner, MainWindow.auth, MainWindow.auth, 0).Split('.');
				}
				catch { }
				if ((key[0] == bits1[0] && key[1] == bits1[1]) || program_date.IsEnabled)
				{
					permission[2] = "owner";
				}
				else
				{
					permission[2] = "not owner";
				}
				slist.Add(permission);
			}

			Export_Questions window = new Export_Questions();
			window.sMachine = key[0] + "." + key[1];
			// The machine label and selector are hidden, and unlike the other two paths the
			// encrypt flag is not preset, so the file filter depends on what the dialog leaves in
			// encrypt.
			window.MachineLbL.Visibility= System.Windows.Visibility.Hidden;
			window.Machine.Visibility= System.Windows.Visibility.Hidden;
			window.clients = clients;
			window.slistt = slist;
			window.exerror = exerror;
			window.dt = DateTime.Now.AddYears(20);
			window.display();
			window.Importfile.IsChecked = false;
			window.Importfile.IsEnabled = false;
			window.Importfile.Visibility = System.Windows.Visibility.Hidden;
			if (window.ShowDialog() == true)
			{
				// Only the first two dot-separated recipient parts are used; multiple recipients
				// are not split.
				string[] bits = window.sMachine.Substring(1).Split('.');
				
				for (int i = 0; i < newitem.Count; i++)
				{
					string[] bits1 = null;
					try
					{
						bits1 = Encryption.SimpleDecrypt(newitem.ElementAt(i).key, MainWindow.auth, MainWindow.auth, 0).Split('.');
					}
					catch
					{
						bits1 = new string[5];
						bits1[0] = key[0];
						bits1[1] = key[1];
						bits1[2] = string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now.AddMinutes(5));
					}
					var forParsing1 = "yyyyMMdd-HHmmss";
					var provider1 = CultureInfo.InvariantCulture;
					DateTime date1 = DateTime.ParseExact(bits1[2], forParsing1, provider1);
					if (window.dt < date1)
					{
						bits1[2] = string.Format("{0:yyyyMMdd-HHmmss}", window.dt);
					}
					bits1[0] = bits[0];
					bits1[1] = bits[1];
					bits1[3] = newitem.ElementAt(i).Ns.ToString() ?? "";
					bits1[4] = newitem.ElementAt(i).Mean.ToString("#0") ?? "";
					newitem.ElementAt(i).key = Encryption.SimpleEncrypt(string.Join(".", bits1), crypt, crypt, null);
				}


				var dlg1 = new SaveFileDialog();
				if (window.encrypt) dlg1.Filter = "Encrypted Alligator SVM Model Files|*.SVMmodels-enc"; // Filter files by extension
				else dlg1.Filter = "Alligator SVM Model Files|*.SVMmodels|Encrypted Alligator SVM Model Files|*.SVMmodels-enc"; // Filter files by extension
				dlg1.InitialDirectory = pathname;
				dlg1.CheckFileExists = false;

				// Process save file dialog box results
				if (dlg1.ShowDialog() == true)
				{
					if (dlg1.FileName.ToLower().EndsWith(".svmmodels")) SerializeObject(dlg1.FileName, newitem);
					else if (dlg1.FileName.ToLower().EndsWith(".svmmodels-enc")) SerializeObject(dlg1.FileName, newitem);
					if (!window.importfile)
					{
						OnInformation("Finished saving SVM models to file: '" + dlg1.FileName + "'");
					}
					// Builds a configuration for the saved file, optionally bundling one transfer
					// model chosen from tmodels.
					if (window.importfile)
					{
						List<string> list = new List<string>();
						list.Add("don't use any transfer model");
						List<TModel> list1 = new List<TModel>();
						// Transfer models are offered only when the first permission row's fourth
						// entry is non-empty, and then only those whose Mn equals it and whose UID
						// is set.
						if ((slist.ElementAt(0) as string[])[3].Length > 0)
						{
							for (int i = 0; i < tmodels.Count; i++)
							{
								if (tmodels.ElementAt(i).Mn == (slist.ElementAt(0) as string[])[3] && tmodels.ElementAt(i).UID != null)
								{
									list.Add(tmodels.ElementAt(i).Name + ": " + tmodels.ElementAt(i).Sn + " => " + tmodels.ElementAt(i).Mn);
									list1.Add(tmodels.ElementAt(i));
								}
							}
						}

						// The Question dialog collects the product name and ID, the transfer model
						// choice and the measurement settings written into the configuration.
						Question window1 = new Question();
						window1.Title = "Enter details for product configuration";
						window1.myName.Text = "";
						window1.myID.Text = "";
						window1.stdmodels.ItemsSource = list;
						window1.stdmodels.SelectedIndex = 0;
						window1.OnExport();
						if (window1.ShowDialog() == true)
						{
							// Index 0 of the list is the "don't use" entry, so subtracting one
							// maps the choice onto list1, e.g. selected index 2 gives list1[1] and
							// index 0 gives -1.
							int stdmodel = window1.stdmodels.SelectedIndex - 1;
							String STDmodel = "";
							String newconfig = "";
							// Each setting is one "Key = value" line ending in a newline.
							newconfig += "Name = " + window1.myName.Text + "\n";
							newconfig += "ProductCode = " + window1.myID.Text + "\n";
							newconfig += "Created = " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\n";
							// The saved path is split at its last backslash, e.g.
							// "C:\m\a.SVMmodels" gives Filename "a.SVMmodels" and Pathname
							// "C:\m\".
							newconfig += "Filename = " + dlg1.FileName.Substring(dlg1.FileName.LastIndexOf("\\") + 1) + "\n";
							newconfig += "Pathname = " + dlg1.FileName.Substring(0, dlg1.FileName.LastIndexOf("\\") + 1) + "\n";
							if (stdmodel > -1)
							{
								// The "-enc" extension is replaced first so "x.svmmodels-enc"
								// becomes "x.tmodel" rather than "x.tmodel-enc"; the path is
								// lower-cased as a whole.
								STDmodel = dlg1.FileName.ToLower().Replace(".svmmodels-enc", ".tmodel").Replace(".svmmodels", ".tmodel");
								SerializeObject(STDmodel, list1.ElementAt(stdmodel));
								newconfig += "STDname = " + STDmodel.Substring(dlg1.FileName.LastIndexOf("\\") + 1) + "\n";
							}
							else newconfig += "STDname =   " + "\n";
							newconfig += "CC = " + window1.cc + "\n";
							newconfig += "IntSc = " + window1.IntScan.IsChecked.ToString() + "\n";
							newconfig += "RMS = " + window1.RMS.IsChecked.ToString() + "\n";
							newconfig += "Limits = " + window1.myLimit.Value.ToString() + "\n";
							newconfig += "ForceLC = " + (window1.ForceCup.SelectedIndex + 1).ToString() + "\n";
							newconfig += "RS = " + window1.myRS.Value.ToString() + "\n";
							newconfig += "SS = " + window1.mySS.Value.ToString() + "\n";
							newconfig += "PSO = " + window1.PSO + "\n";
							newconfig += "PSOText = " + window1.myText.Text + "\n";
							newconfig += "PSOFolder = " + window1.myFolder.Text + "\n";
							newconfig += "PSSN = " + window1.PSSN + "\n";
							newconfig += "PSSNText = " + window1.mySNText.Text + "\n";
							newconfig += "PSSNInc = " + ((int)window1.myPSSNInc.Value).ToString() + "\n";
							// One constituent line per model, fields split by ";": name, 0, 1,
							// name, unit, True, 3, the 1-based position, Min, 0, 0, Max; the first
							// model gets position 1.
							for (int i = 0; i < newitem.Count; i++)
							{
								string constituent = "Constituent = " + newitem.ElementAt(i).Name;
								constituent += ";" + 0.ToString();
								constituent += ";" + 1.ToString();
								constituent += ";" + newitem.ElementAt(i).Name;
								constituent += ";" + newitem.ElementAt(i).Unit;
								constituent += ";" + "True";
								constituent += ";" + 3.ToString();
								constituent += ";" + (1 + i).ToString();
								constituent += ";" + newitem.ElementAt(i).Min.ToString();
								constituent += ";" + 0.ToString();
								constituent += ";" + 0.ToString();
								constituent += ";" + newitem.ElementAt(i).Max.ToString() + "\n";
								newconfig += constituent;
							}

							// The configuration is written into the temporary folder so the whole
							// folder can be zipped together with the model files.
							StreamWriter writer1 = new StreamWriter(pathtemp + "Model " + window1.myName.Text + ".config");
							writer1.WriteLine(newconfig);
							writer1.Close();

							// The saved model file is copied next to the configuration; if it no
							// longer exists a warning is shown and no archive is made.
							if (dlg1.FileName.Length > 3 && File.Exists(dlg1.FileName))
							{
								File.Copy(dlg1.FileName, pathtemp + dlg1.FileName.Substring(dlg1.FileName.LastIndexOf("\\") + 1));
							}
							else if (dlg1.FileName.Length > 3)
							{
								OnWarning("Model File " + dlg1.FileName + "  missing");
								return;
							}

							// The transfer model file is copied only when one was chosen, since
							// STDmodel stays empty otherwise.
							if (STDmodel.Length > 3 && File.Exists(STDmodel))
							{
								File.Copy(STDmodel, pathtemp + STDmodel.Substring(dlg1.FileName.LastIndexOf("\\") + 1));
							}
							else if (STDmodel.Length > 3)
							{
								OnWarning("Model File " + STDmodel + "  missing");
								return;
							}

							DateTime timedate = DateTime.Now;
							// Everything in pathtemp is zipped into pathexport under the product
							// name and the current timestamp with the .export extension.
							ZipFile.CreateFromDirectory(pathtemp, pathexport + "Model " + window1.myName.Text + " -" + string.Format("{0:yyyyMMdd-HHmmss}", timedate) + ".export");

							// Emptying pathtemp after zipping keeps these files out of the next
							// archive and keeps the next File.Copy from finding an existing file
							// of the same name.
							string[] filePaths = Directory.GetFiles(pathtemp);
							for (int i = 0; i < filePaths.Length; i++) File.Delete(filePaths[i]);

							// The message reuses the timestamp taken before zipping, so it names
							// the archive file that was created.
							OnInformation("Configuration File  'Model " + window1.myName.Text + "-" + string.Format("{0:yyyyMMdd-HHmmss}", timedate) + ".export'  Created Successfully!");
						}
					}
				}
			}
		}
	}
}

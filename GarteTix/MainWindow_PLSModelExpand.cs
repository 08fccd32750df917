/*
 * Lets the user expand one or more selected PLS models with the samples of another sample set,
 * then rebuilds each model on the combined data. The method first gathers the selected models and
 * asks, through the SelectSerie dialog, for a sample set and, when every model is an ISI import
 * without UID, also a PCA model. Next it checks protection keys, wavelength layout, constituent
 * names, units and repeatability sets, and stops or asks the user where they fail. Finally it
 * locks the new-model controls and starts a BackgroundWorker. For each model the worker hands off
 * twice to the UI thread through the shared script_wait flag: once to fill spc with combined
 * spectra and once to start the model calculation.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using PlotDLL;
using RDotNet;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.SQLite;
using System.Diagnostics;
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Scripting.Utils;
using Ionic.Zip;

namespace GarteTix
{
    public partial class MainWindow : MetroWindow
    {
		// ---------------------------------------------------------------------------------------------------
		// project tree - new PLS model

		private async void OnPLSModelExpand()
		{
			// Any exception thrown during setup or dialog handling lands in the catch at the end,
			// where it is logged and shown.
			try
			{
				// These start as fresh instances so later code never reads null. The dialog result
				// replaces selectedSerie, and selectedPCA is replaced only in ISI mode.
				ObservableCollection<PLSModel> selectedModels = new ObservableCollection<PLSModel>();
				Serie selectedSerie = new Serie();
				PCAModel selectedPCA = new PCAModel();

				if (myProjectModels.SelectedItem is PLSModel)
				{
					// Counts selected models without a UID. ISI mode is switched on only when this
					// count equals the number of selected models.
					int isiModelCount = 0;

					SelectSerie ss_dlg = new SelectSerie();
					bool ISI = false; // ISI import model have no UID

					// multiple models selected?
					foreach (PLSModel data in myProjectModels.SelectedItems.OfType<PLSModel>())
					{
						// Only PLSModel items in the multi-selection are taken; other selected
						// item types are ignored.
						selectedModels.Add(data);
						if (data.UID == null)
							isiModelCount++;
					}
					// Can be reached when SelectedItem is a PLSModel but SelectedItems yields none
					// of that type.
					if (selectedModels.Count == 0)
					{
						OnWarning("No models selected for expansion.");
		                return;
					}

					// all selected models imported from ISI files
					if (isiModelCount == selectedModels.Count)
						ISI = true;

					// Only sample sets with at least one constituent (Nc > 0) are offered. Each
					// row is name, sample count and constituent text, and the rows are sorted by
					// name before being handed to the dialog.
					List<string[]> list = new List<string[]>();
                    for (int i = 0; i < series.Count; i++) 
                    {
                        if (series.ElementAt(i).Nc > 0)
                        {
                            list.Add(new string[] { series.ElementAt(i).Name, series.ElementAt(i).Ns.ToString(), series.ElementAt(i).Constituents });
                        }
                    }
					ss_dlg.list = list.OrderBy(f => f[0]).ToList();

					List<string[]> listd = new List<string[]>();
                    for (int i = 0; i < pcamodels.Count; i++)
                    {
                        // PCA models are offered only if they have constituents, have the same Nw
                        // as the first selected model, and have no UID.
                        if ((pcamodels.ElementAt(i).constituents.Count > 0) && (pcamodels.ElementAt(i).Nw == selectedModels[0].Nw) && (pcamodels.ElementAt(i).UID == null))
                        {
                            listd.Add(new string[] { pcamodels.ElementAt(i).Name, pcamodels.ElementAt(i).Ns.ToString(), "" });
                        }
                    }
                    ss_dlg.list2 = listd;

					ss_dlg.Title = "Choose a sample set to get constituent data from";
                    // Rows r0 and r1 are collapsed to zero height. r1 is reopened to 90 only in
                    // ISI mode, to show the PCA choice and its note.
                    ss_dlg.r0.Height = new GridLength(0);
                    ss_dlg.r1.Height = new GridLength(0);
					ss_dlg.serie.Visibility = Visibility.Collapsed;
					ss_dlg.Source.Visibility = Visibility.Collapsed;
					ss_dlg.SourceCn.Visibility = Visibility.Collapsed;
					ss_dlg.SerieLbL.Visibility = Visibility.Collapsed;
					ss_dlg.SourceLbL.Visibility = Visibility.Visible;
					ss_dlg.SourceLbL.Content = "PCA model";
					ss_dlg.listd.Visibility = Visibility.Visible;
					ss_dlg.SnSLbL.Visibility = Visibility.Collapsed;
					if (ISI)
					{
						ss_dlg.r1.Height = new GridLength(90);
						ss_dlg.SnSLbL.Visibility = Visibility.Visible;
						ss_dlg.SnSLbL.Content = "(required for PLS models imported from ISI files)";
					}
					ss_dlg.SnTLbL.Content = "Constituents";
					ss_dlg.Target.Visibility = Visibility.Collapsed;
					ss_dlg.Serie2LbL.Content = "Sample set";
					ss_dlg.End.Visibility = Visibility.Collapsed;
					ss_dlg.Begin.Visibility = Visibility.Collapsed;
					ss_dlg.Display();
					// The chosen names come back in ss_dlg.selected and ss_dlg.selected2. Lookups
					// compare names over the whole list without breaking, so the last match wins.
					if (ss_dlg.ShowDialog() == true)
					{
						for (int i = 0; i < series.Count; i++)
						{
							if (series.ElementAt(i).Name == ss_dlg.selected)
							{
								selectedSerie = series.ElementAt(i);
							}
						}
						if (selectedSerie == null)
						{
							OnInformation("No sample set selected.");
							return;
						}
						// The PCA model is looked up only in ISI mode. Its wavelength layout,
						// pretreatment settings and samples stand in for the ISI models, which
						// carry no spectra settings of their own.
						if (ISI)
						{
							for (int i = 0; i < pcamodels.Count; i++)
							{
								if (pcamodels.ElementAt(i).Name == ss_dlg.selected2)
								{
									selectedPCA = pcamodels.ElementAt(i);
								}
							}
							if (selectedPCA == null)
							{
								OnInformation("PCA model missing.");
								return;
							}
						}
					}
					else
					{
						OnInformation("No sample set selected.");
						return;
					}

					// are all models extendable
					bool allmatch = true;

					// names of models selected for expansion, but newly added sample set has no reference values
					bool[] missing = new bool[selectedModels.Count];

					// names of models selected for expansion, but reference value UNITS are different in newly added sample set
					bool[] wrongUnit = new bool[selectedModels.Count];

					// repeatability measurements used to produce this model were not found within the project
					bool[] reppresent = new bool[selectedModels.Count];

					// For each model this fills missing, wrongUnit and reppresent, and it may
					// clear allmatch. Models with a UID must first pass the protection key check;
					// the first model that fails ends the whole expansion with an error.
					for (int i = 0; i < selectedModels.Count; i++) // check all selected models
					{
						if (selectedModels[i].UID != null) // all models not imported from ISI files must be validly encrypted
						{
							try
							{
								// Owner is decrypted with auth used as both key arguments and
								// split at '.'. Fields 0–4 are then read, so fewer than five
								// fields is rejected at once.
								String[] keydecr = Encryption.SimpleDecrypt(selectedModels.ElementAt(i).Owner, auth, auth, 0).Split('.'); 

								if (keydecr.Length < 5)
								{
									OnError("Model '" + selectedModels.ElementAt(i).Name + "': invalid protection key");
									return;
								}
								// SuperUser skips the owner test. Otherwise, if either of the
								// first two fields is set, both must equal key[0] and key[1].
								if (!SuperUser)
								{
									if ((keydecr[0] != "") || (keydecr[1] != ""))
									{
										if ((keydecr[0] != key[0]) || (keydecr[1] != key[1]))
										{
											OnError("Model " + selectedModels.ElementAt(i).Name + ": you are not the owner of the model");
											return;
										}
									}
								}
								DateTime dt = DateTime.Now;
								string format = "yyyyMMdd-HHmmss";
								CultureInfo provider = CultureInfo.InvariantCulture;

								// Field 2 is parsed as yyyyMMdd-HHmmss in invariant culture. A
								// value earlier than now rejects the model. A malformed value
								// throws and is reported as an invalid key by the catch.
								DateTime dt2 = DateTime.ParseExact(keydecr[2], format, provider);
								if (dt2 < dt)
								{
									OnError("Model " + selectedModels.ElementAt(i).Name + ": valid until " + keydecr[2] + "\r\ntoday: " + string.Format("{0:yyyyMMdd-HHmmss}", dt));
									return;
								}
								// Field 3 must equal the model's Ns exactly. Field 4 must lie
								// within 1.1 of Mean; for Mean 12.0, any value from 10.9 to 13.1
								// passes.
								if (Int16.Parse(keydecr[3]) != selectedModels.ElementAt(i).Ns)
								{
									OnError("Model '" + selectedModels.ElementAt(i).Name + "': invalid protection key");
									return;
								}
								if (Math.Abs(Single.Parse(keydecr[4]) - selectedModels.ElementAt(i).Mean) > 1.1)
								{
									OnError("Model '" + selectedModels.ElementAt(i).Name + "': invalid protection key");
									return;
								}
							}
							catch
							{
								// Any parse failure or overflow in the key fields ends here, with
								// the same message as the explicit checks.
								OnError("Model '" + selectedModels.ElementAt(i).Name + "': invalid protection key");
								return;
							}
							// check whether selected models can be expanded
							if (selectedModels[i].Nw != selectedModels[0].Nw) allmatch = false; // only check if all options loaded below are identical in line with GarteTix.exe
							else if (selectedModels[i].Nw != selectedModels[0].Nw) allmatch = false;
							else if ((selectedModels[i].xUnit != null) && (selectedModels[i].xUnit != selectedModels[0].xUnit)) allmatch = false;
							else if ((selectedModels[i].yUnit != null) && (selectedModels[i].yUnit != selectedModels[0].yUnit)) allmatch = false;
							else if (Math.Abs(selectedModels[i].Sw - selectedModels[0].Sw) > 0.01) allmatch = false;
							else if (Math.Abs(selectedModels[i].Ew - selectedModels[0].Ew) > 0.01) allmatch = false;

							// check whether selected models and new sample set match
							if (selectedModels[i].Nw != selectedSerie.Nw) allmatch = false;
							else if (selectedModels[i].Dc != selectedSerie.Dc) allmatch = false;
							else if ((selectedModels[i].xUnit != null) && (selectedModels[i].xUnit != selectedSerie.xUnit)) allmatch = false;
							else if ((selectedModels[i].yUnit != null) && (selectedModels[i].yUnit != selectedSerie.yUnit)) allmatch = false;
							else if (Math.Abs(selectedModels[i].Sw - selectedSerie.Sw) > 0.01) allmatch = false;
							else if (Math.Abs(selectedModels[i].Ew - selectedSerie.Ew) > 0.01) allmatch = false;

							// see if model can be expanded with new sample set (check if model ID is within list of sample set constituents)
							bool found = false;
							// The checks above compare each model with the first model and with
							// the sample set: Nw, Dc, x and y units (when the model has them), and
							// Sw and Ew within 0.01. The loop below finds the constituent named
							// like the model. It does not break, so pos is the last matching
							// index.
							int pos = -1;
							for (int ii = 0; ii < selectedSerie.Nc; ii++)
							{
								if (selectedModels[i].Name == selectedSerie.constituents[ii].Name)
								{
									found = true;
									pos = ii;
								}
							}
							missing[i] = !found;

							found = false;
							// Units are compared only when a constituent was found. With pos = -1,
							// found stays false, so wrongUnit[i] is set as well.
							if (pos >= 0)
								if (selectedModels[i].Unit == selectedSerie.constituents[pos].Unit) found = true;
							wrongUnit[i] = !found;

							found = false;
							// Counts as present when the model has no RepeatSet, or when any
							// sample set in the project has that name.
							for (int ii = 0; ii < series.Count; ii++) // find repeatability sample set
							{
								if (selectedModels[i].RepeatSet == null) found = true; 
								else if (selectedModels[i].RepeatSet == series[ii].Name) found = true;
							}
							reppresent[i] = found;
						}
						else // ISI models
						{
							// ISI models get no key check. Their wavelength layout is compared
							// with the chosen PCA model instead of the first selected model, and
							// then with the sample set as above.
							if (selectedModels[i].Nw != selectedPCA.Nw) allmatch = false; // only check if all options loaded below are identical in line with GarteTix.exe
							else if (selectedModels[i].Nw != selectedPCA.Nw) allmatch = false;
							else if ((selectedModels[i].xUnit != null) && (selectedModels[i].xUnit != selectedPCA.xUnit)) allmatch = false;
							else if ((selectedModels[i].yUnit != null) && (selectedModels[i].yUnit != selectedPCA.yUnit)) allmatch = false;
							else if (Math.Abs(selectedModels[i].Sw - selectedPCA.Sw) > 0.01) allmatch = false;
							else if (Math.Abs(selectedModels[i].Ew - selectedPCA.Ew) > 0.01) allmatch = false;

							// check whether selected models and new sample set match
							if (selectedModels[i].Nw != selectedSerie.Nw) allmatch = false;
							else if (selectedModels[i].Dc != selectedSerie.Dc) allmatch = false;
							else if ((selectedModels[i].xUnit != null) && (selectedModels[i].xUnit != selectedSerie.xUnit)) allmatch = false;
							else if ((selectedModels[i].yUnit != null) && (selectedModels[i].yUnit != selectedSerie.yUnit)) allmatch = false;
							else if (Math.Abs(selectedModels[i].Sw - selectedSerie.Sw) > 0.01) allmatch = false;
							else if (Math.Abs(selectedModels[i].Ew - selectedSerie.Ew) > 0.01) allmatch = false;

							// see if model can be expanded with new sample set (check if model ID is within list of sample set constituents)
							bool found = false;
							int pos = -1;
							for (int ii = 0; ii < selectedSerie.Nc; ii++)
							{
								if (selectedModels[i].Name == selectedSerie.constituents[ii].Name)
								{
									found = true;
									pos = ii;
								}
							}
							// see if PCA model (ISI import) can be expanded with new sample set (check if model ID is within list of sample set constituents)
							bool foundInPca = false;
							// An ISI model counts as covered only if its name appears both among
							// the sample set constituents and among the PCA constituents.
							for (int ii = 0; ii < selectedPCA.constituents.Count; ii++)
							{
								if (selectedModels[i].Name == selectedPCA.constituents[ii].Name)
								{
									foundInPca = true;
								}
							}							
							missing[i] = !(found && foundInPca);

							found = false;
							if (pos >= 0)
								if (selectedModels[i].Unit == selectedSerie.constituents[pos].Unit) found = true;
							wrongUnit[i] = !found;
												
							found = false;
							for (int ii = 0; ii < series.Count; ii++) // find repeatability sample set
							{
								if (selectedModels[i].RepeatSet == null) found = true;
								else if (selectedModels[i].RepeatSet == series[ii].Name) found = true;
							}
							reppresent[i] = found;
						}
					}
					// not all models loaded can be extended with new sample set
					if (!allmatch)
					{
					 	// A single mismatch in any model aborts the whole expansion. Nothing has
					 	// been changed on screen yet.
					 	OnWarning("Wavelength ranges of all selected models must be identical and match the added sample set's wavelength information:\r\n- number of datapoints\r\n- first datapoint\r\n- last datapoint\r\n- detector change in spectrum\r\n- unit on x axis");
		                return;
					}

					// at least one new reference value is missing in new sample set? Ask if we should still extend models (this might result in significant differences in the expanded model and original model)
					string missingNames = "";
					// Each name is appended with a ", " prefix, so Length > 2 means at least one
					// name. For models A and B the string is ", A, B", and Substring(2) yields "A,
					// B".
					for (int i = 0; i < selectedModels.Count; i++)
					{
						if(missing[i]) missingNames += ", " + selectedModels[i].Name;
					}
					if (missingNames.Length>2)
					{
						MetroDialogSettings settings = new MetroDialogSettings() { AffirmativeButtonText = "Yes", NegativeButtonText = "No" };
						// The await keeps the UI responsive while the dialog is open. Answering No
						// leaves everything unchanged.
						var ans = await DialogManager.ShowMessageAsync(this, "Warning", "For the model(s) '" + missingNames.Substring(2) + "' selected for expansion there are no new reference values in the sample set '" + selectedSerie.Name + "'.\r\nContinue anyway?", MessageDialogStyle.AffirmativeAndNegative, settings);
						if (ans == MessageDialogResult.Negative) return;
					}

					// reference value UNIT different in new sample set?
					string wrongUnitNames = "";
					for (int i = 0; i < selectedModels.Count; i++)
					{
						if (wrongUnit[i]) wrongUnitNames += ", " + selectedModels[i].Name;
					}
					// A unit mismatch is a hard stop; unlike the other two checks, the user gets
					// no option to continue.
					if (wrongUnitNames.Length > 2)
					{
						OnWarning("For the model(s) '" + wrongUnitNames.Substring(2) + "' selected for expansion the UNITs of the reference values in the sample set '" + selectedSerie.Name + "' deviate.");
						return;
					}

					// repeatability measurements used to produce this model were not found within the project? Ask if we should still extend models (this helps when repeatability samples have been deleted, or verification steps were removed form project)
					string missingRep = "";
					for (int i = 0; i < selectedModels.Count; i++)
					{
						if (!reppresent[i]) missingRep += ", " + selectedModels[i].RepeatSet;
					}
					if (missingRep.Length > 2)
					{
						MetroDialogSettings settings = new MetroDialogSettings() { AffirmativeButtonText = "Yes", NegativeButtonText = "No" };
						var ans = await DialogManager.ShowMessageAsync(this, "Warning", "The repeatability sample set(s) '" + missingRep.Substring(2) + "' used in the selected models are missing in this project.\r\nContinue anyway?", MessageDialogStyle.AffirmativeAndNegative, settings);
						if (ans == MessageDialogResult.Negative) return;
					}

					// The worker and the UI handler read aktiveserie as the new set and the last
					// entry of newPLSModels as the model just built. Both are set before
					// OnNewPLSModel(false) runs.
					aktiveserie = selectedSerie;
					newPLSModels = new ObservableCollection<PLSModel>();

					OnNewPLSModel(false);

					// The new-model controls are preset from the first model and most are
					// disabled, so the user cannot alter pretreatment. The progress handler later
					// re-applies each model's own values before that model is built.
					PLSRFileList.SelectedValue = selectedModels[0].RepeatSet;
					myPLSRFactor.SelectedValue = selectedModels[0].RFactor;

					myPLSversion.SelectedIndex = 0;
					myPLSversion.IsEnabled = false;

					myPLSScatterCorrection.SelectedIndex = selectedModels[0].Scatter;
					myPLSScatterCorrection.IsEnabled = false;
					PLSEMSCFileList.Visibility = Visibility.Collapsed;
					// Scatter index 5 reveals the EMSC file list and sets its selection to the
					// placeholder "??".
					if (myPLSScatterCorrection.SelectedIndex == 5)
					{
						PLSEMSCFileList.Visibility = Visibility.Visible;
						PLSEMSCFileList.SelectedValue = "??";
					}
					// Der maps to controls as [0] kind, [1] derivative, [2] gap, [3] smooth, [4]
					// second smooth. Der2 uses the same order for the second pretreatment.
					myPLSDerivativeKind.SelectedIndex = selectedModels[0].Der[0];
					myPLSDerivativeKind.IsEnabled = false;
					myPLSDerivative.Value = selectedModels[0].Der[1];
					myPLSDerivative.IsEnabled = false;
					myPLSGap.Value = selectedModels[0].Der[2];
					myPLSGap.IsEnabled = false;
					myPLSSmooth.Value = selectedModels[0].Der[3];
					myPLSSmooth.IsEnabled = false;
					myPLSSmooth2.Value = selectedModels[0].Der[4];
					myPLSSmooth2.IsEnabled = false;
					myPLSSignalCorrection.SelectedIndex = selectedModels[0].Signal;
					myPLSSignalCorrection.IsEnabled = false;

					Spectra2PretLbL.IsChecked = true;
					myPLS2ScatterCorrection.SelectedIndex = selectedModels[0].Scatter2;
					myPLS2ScatterCorrection.IsEnabled = false;
					PLS2EMSCFileList.Visibility = Visibility.Collapsed;
					if (myPLS2ScatterCorrection.SelectedIndex == 5)
					{
						PLS2EMSCFileList.Visibility = Visibility.Visible;
						PLS2EMSCFileList.SelectedValue = "??";
					}
					myPLS2DerivativeKind.SelectedIndex = selectedModels[0].Der2[0];
					myPLS2DerivativeKind.IsEnabled = false;
					myPLS2Derivative.Value = selectedModels[0].Der2[1];
					myPLS2Derivative.IsEnabled = false;
					myPLS2Gap.Value = selectedModels[0].Der2[2];
					myPLS2Gap.IsEnabled = false;
					myPLS2Smooth.Value = selectedModels[0].Der2[3];
					myPLS2Smooth.IsEnabled = false;
					myPLS2Smooth2.Value = selectedModels[0].Der2[4];
					myPLS2Smooth2.IsEnabled = false;
					myPLS2SignalCorrection.SelectedIndex = selectedModels[0].Signal2;
					myPLS2SignalCorrection.IsEnabled = false;

					// The skip control shows Rf - 1, so Rf 2 shows 1. Range maps [0] lower and [5]
					// upper limit, [1]/[2] the first excluded band and [3]/[4] the second.
					myPLSSkip.Value = selectedModels[0].Rf-1;
					myPLSSkip.IsEnabled = false;
					myPLSswll.Value = selectedModels[0].Range[0];
					myPLSswll.IsEnabled = false;
					myPLSswlu.Value = selectedModels[0].Range[5];
					myPLSswlu.IsEnabled = false;
					myPLSswell.Value = selectedModels[0].Range[1];
					myPLSswell.IsEnabled = false;
					myPLSswelu.Value = selectedModels[0].Range[2];
					myPLSswelu.IsEnabled = false;
					myPLSswe2ll.Value = selectedModels[0].Range[3];
					myPLSswe2ll.IsEnabled = false;
					myPLSswe2lu.Value = selectedModels[0].Range[4];
					myPLSswe2lu.IsEnabled = false;
					myPLSCVtype.SelectedIndex = selectedModels[0].CvType;
					myPLSCVg.Value = selectedModels[0].Cvg;
					myPLSOutl.Value = selectedModels[0].OutlierPasses;
					if (selectedModels[0].LogValue) myPLSLog.IsChecked = true;

					// Object selection and search are locked so the sample selection cannot change
					// while models are rebuilt.
					cbPLSObjects.IsEnabled = false;
					myPLSSearch.IsEnabled = false;

					{
					// ii and currentModelIndex are captured by both lambdas. While the worker is blocked in the
					// wait loops, ii still holds the index of the matching constituent and currentModelIndex
					// the model index, so the UI handler reads them at a stable moment.
					int ii=0;
					int currentModelIndex=0;
					// DoWork runs on a pool thread. ProgressChanged and RunWorkerCompleted run on
					// the UI thread that started the worker, which is why every control and spc
					// update happens in the handler.
					BackgroundWorker bw = new BackgroundWorker();
					bw.WorkerReportsProgress = true;
					bw.DoWork += (object o, DoWorkEventArgs args1) =>
					{
						// Models are processed one after another. A model whose name matches no
						// constituent of the set produces no report and no new model.
						for (int d = 0; d < selectedModels.Count; d++)
						{
							currentModelIndex = d; // goto the right model

							// search for constituent with same ID within different sample sets and set it as selected one. 
							// To ensure correct generation and selection of *.mlab and jdx file (y-values should be adapted later on...)
							for (ii = 0; ii < selectedSerie.Nc; ii++)
							{
								if (selectedModels[d].Name == selectedSerie.constituents[ii].Name)
								{
									// First handshake: report the model index, then poll every 100
									// ms until the UI handler has filled spc and cleared
									// script_wait.
									script_wait = true;
									bw.ReportProgress(d);
									while (script_wait)
									{
										Thread.Sleep(100);
									}
									// Second handshake: -1 makes the handler start the
									// calculation. The worker then polls every second until
									// script_wait is cleared again.
									script_wait = true;
									bw.ReportProgress(-1);
									while (script_wait)
									{
										Thread.Sleep(1000);
									}
									// After a stop request the worker cancels and skips the
									// remaining models. RunWorkerCompleted still runs and restores
									// the screen.
									if (stopped)
									{
										args1.Cancel = true;
										return;
									}

									// adapt some parameter of PLS model according to the constituent within the new sample set...
									newPLSModels[newPLSModels.Count - 1].Unit = selectedModels[d].Unit;
									// The last entry of newPLSModels is taken as the model just
									// calculated. It gets the original model's Unit and the sample
									// set's Nw.
									newPLSModels[newPLSModels.Count - 1].Nw = aktiveserie.Nw;
								}
							}
						}
					};
					bw.ProgressChanged += (object o, ProgressChangedEventArgs args) =>
					{
						// A value of 0 or more is a model index, and the handler fills spc for
						// that model. The value -1 starts the calculation of the model stored in
						// currentModelIndex.
						int d = args.ProgressPercentage;

						// Non-UID models take the else branch, which builds spc from the chosen
						// PCA model's samples. Both branches end by clearing script_wait.
						if (d > -1) // change/expand data in order to enable proper expansion of selected model with changed set of wavelength ranges / .. and update screen
						{
							// this is almost the same code as portion of MainWindow_NewPLSModel.cs! Although it is a differnet one, because of different file driectories to avoid colliding jobs...

							// adapt view
							if (selectedModels[d].UID != null)
							{
								// Factor limit example: 120 new and 80 model samples give 200 / 10
								// = 20, min(20, 24) = 20, then capped again by the model's stored
								// factor count, e.g. 12.
								myPLSFactors.Maximum = Math.Min((aktiveserie.Ns + selectedModels[d].Ns) / 10, 24);
								myPLSFactors.Maximum = Math.Min(myPLSFactors.Maximum, selectedModels[d].factors.Count);
								myPLSFactors.Value = (aktiveserie.Ns + selectedModels[d].Ns) / 10; // set to default, not used anyway
								myPLSFactors.Value = 24; // set back to recommendation 24 factors

								myPLSExpansionCB.IsChecked = true;

								// SubType maps PCR and mPLS to type indices 1 and 2, and rPLS to
								// version index 2. Any other value keeps PLS with version 0.
								myPLStype.SelectedIndex = 0; // PLS (default)
								myPLSversion.SelectedIndex = 0; // CVa
								if (selectedModels[d].SubType == "PCR")
									myPLStype.SelectedIndex = 1;
								else if (selectedModels[d].SubType == "mPLS")
									myPLStype.SelectedIndex = 2;
								else if (selectedModels[d].SubType == "rPLS")
									myPLSversion.SelectedIndex = 2;

								myPLSScatterCorrection.SelectedIndex = selectedModels[d].Scatter;
								PLSEMSCFileList.Visibility = Visibility.Collapsed;
								if (myPLSScatterCorrection.SelectedIndex == 5)
								{
									PLSEMSCFileList.Visibility = Visibility.Visible;
									PLSEMSCFileList.SelectedValue = "??";
								}
								myPLSDerivativeKind.SelectedIndex = selectedModels[d].Der[0];
								myPLSDerivative.Value = selectedModels[d].Der[1];
								myPLSGap.Value = selectedModels[d].Der[2];
								myPLSSmooth.Value = selectedModels[d].Der[3];
								myPLSSmooth2.Value = selectedModels[d].Der[4];
								myPLSSignalCorrection.SelectedIndex = selectedModels[d].Signal;

								myPLS2ScatterCorrection.SelectedIndex = selectedModels[d].Scatter2;
								PLS2EMSCFileList.Visibility = Visibility.Collapsed;
								if (myPLS2ScatterCorrection.SelectedIndex == 5)
								{
									PLS2EMSCFileList.Visibility = Visibility.Visible;
									PLS2EMSCFileList.SelectedValue = "??";
								}
								myPLS2DerivativeKind.SelectedIndex = selectedModels[d].Der2[0];
								myPLS2Derivative.Value = selectedModels[d].Der2[1];
								myPLS2Gap.Value = selectedModels[d].Der2[2];
								myPLS2Smooth.Value = selectedModels[d].Der2[3];
								myPLS2Smooth2.Value = selectedModels[d].Der2[4];
								myPLS2SignalCorrection.SelectedIndex = selectedModels[d].Signal2;

								myPLSSkip.Value = selectedModels[d].Rf-1;
								myPLSswll.Value = selectedModels[d].Range[0];
								myPLSswlu.Value = selectedModels[d].Range[5];
								myPLSswell.Value = selectedModels[d].Range[1];
								myPLSswelu.Value = selectedModels[d].Range[2];
								myPLSswe2ll.Value = selectedModels[d].Range[3];
								myPLSswe2lu.Value = selectedModels[d].Range[4];

								PLSRFileList.SelectedValue = selectedModels[d].RepeatSet;
								myPLSRFactor.SelectedValue = selectedModels[d].RFactor;
								myPLSCVtype.SelectedIndex = selectedModels[d].CvType;
								myPLSCVg.Value = selectedModels[d].Cvg;
								myPLSOutl.Value = selectedModels[d].OutlierPasses;
								if (selectedModels[d].LogValue) myPLSLog.IsChecked = true;
								else myPLSLog.IsChecked = false;

								// change/expand data in order to enable proper expansion of selected model with changed set of wavelength ranges
								spc.l_spect = new float[aktiveserie.Ns + selectedModels[d].Ns, selectedModels[d].Eqa_nw];
								spc.l_lab = new float[aktiveserie.Ns + selectedModels[d].Ns, 1];
								spc.nw = selectedModels[d].Eqa_nw;
								spc.ns = aktiveserie.Ns + selectedModels[d].Ns;
								spc.nc = 1;
								spc.const_name[0] = selectedModels[d].Name;
								spc.l_sampleid = new string[spc.ns];
								spc.l_samplename = new string[spc.ns];
								spc.l_delete = new int[spc.ns];
								spc.l_datetimes = new DateTime[spc.ns];

								// When the model stores no mean spectrum, Scatter values 4, 5 or 8
								// fall back to ScatterCorrection[0]. The second array falls back
								// to ScatterCorrection[1] only for 5 or 8; the same rules apply to
								// the second pretreatment.
								float[] msc_corr = selectedModels[d].Mscmean;
								if (msc_corr == null)
									if ((selectedModels[d].Scatter == 4) || (selectedModels[d].Scatter == 5) || (selectedModels[d].Scatter == 8))
										if (selectedModels[d].ScatterCorrection != null)
											msc_corr = selectedModels[d].ScatterCorrection[0];
								float[] msc_corr_ie = selectedModels[d].Emscmean;
								if (msc_corr_ie == null)
									if ((selectedModels[d].Scatter == 5) || (selectedModels[d].Scatter == 8))
										if (selectedModels[d].ScatterCorrection != null)
											msc_corr_ie = selectedModels[d].ScatterCorrection[1];
								float[] msc_corr2 = selectedModels[d].Mscmean2;
								if (msc_corr2 == null)
									if ((selectedModels[d].Scatter2 == 4) || (selectedModels[d].Scatter2 == 5) || (selectedModels[d].Scatter2 == 8))
										if (selectedModels[d].ScatterCorrection2 != null)
											msc_corr2 = selectedModels[d].ScatterCorrection2[0];
								float[] msc_corr_ie2 = selectedModels[d].Emscmean2;
								if (msc_corr_ie2 == null)
									if ((selectedModels[d].Scatter2 == 5) || (selectedModels[d].Scatter2 == 8))
										if (selectedModels[d].ScatterCorrection2 != null)
											msc_corr_ie2 = selectedModels[d].ScatterCorrection2[1];

								// The new set's rows are built from its raw spectra, pretreated
								// exactly like the original model, so both halves of the matrix
								// are comparable.
								for (int j = 0; j < aktiveserie.samples.Count; j++)
								{
									spc.l_samplename[j] = aktiveserie.samples[j].Name;
									spc.l_sampleid[j] = aktiveserie.samples[j].Id;
									if (aktiveserie.samples[j].Deleted)
										spc.l_delete[j] = 1;
									spc.l_datetimes[j] = aktiveserie.samples[j].Datetime;
									spc.l_lab[j, 0] = aktiveserie.samples[j].Lab[ii];

									// pretreat sets nmdl.preoffset. The offsets are reset per
									// sample and accumulated in ppreoffset, which gives the total
									// shift after both pretreatments.
									nmdl.ppreoffset = 0;
									nmdl.ppostoffset = 0;

									float[] y = pretreat(aktiveserie.samples[j].Spect,
										aktiveserie.Nw,
										selectedModels[d].Scatter,
										selectedModels[d].Der[0],
										selectedModels[d].Der[1],
										selectedModels[d].Der[2],
										selectedModels[d].Der[3],
										selectedModels[d].Der[4],
										selectedModels[d].Signal,
										msc_corr,
										msc_corr_ie);

									nmdl.ppreoffset = nmdl.preoffset;

									// The second pretreatment is applied only when its scatter,
									// derivative kind and signal settings are all non-zero.
									if ((selectedModels[d].Scatter2 != 0) && (selectedModels[d].Der2[0] != 0) && (selectedModels[d].Signal2 != 0))
									{
										y = pretreat(y,
											aktiveserie.Nw,
											selectedModels[d].Scatter2,
											selectedModels[d].Der2[0],
											selectedModels[d].Der2[1],
											selectedModels[d].Der2[2],
											selectedModels[d].Der2[3],
											selectedModels[d].Der2[4],
											selectedModels[d].Signal2,
											msc_corr2,
											msc_corr_ie2);

										nmdl.ppreoffset += nmdl.preoffset;
									}

									// Point ui sits at sw + ui * wi; with sw 1100 and wi 2, ui 10
									// is 1120. It is zeroed if below the lower limit, above the
									// upper limit, or strictly inside either excluded band.
									for (int ui = 0; ui < aktiveserie.Nw; ui++)
									{
										if ((spc.sw + ui * spc.wi < myPLSswll.Value) ||
											(spc.sw + ui * spc.wi > myPLSswlu.Value) ||
											((spc.sw + ui * spc.wi > myPLSswell.Value) && (spc.sw + ui * spc.wi < myPLSswelu.Value)) ||
											((spc.sw + ui * spc.wi > myPLSswe2ll.Value) && (spc.sw + ui * spc.wi < myPLSswe2lu.Value)))
											y[ui] = 0;
									}

									// Spectra are resampled from the shifted start: with
									// ppreoffset 3 and Rf 2, columns 0, 1, 2 take points 3, 5, 7.
									for (int k = 0; k < selectedModels[d].Eqa_nw; k++)
										spc.l_spect[j, k] = y[nmdl.ppreoffset + k * selectedModels[d].Rf];
								}

								// The model's own samples have no stored spectra, so each is
								// rebuilt as XMean plus the sum of score times loading. With XMean
								// 0.5, scores 1.2 and -0.3 and loadings 0.1 and 0.2, the value is
								// 0.5 + 0.12 - 0.06 = 0.56.
								for (int j = 0; j < selectedModels[d].Ns; j++)
								{
									spc.l_samplename[j + aktiveserie.Ns] = selectedModels[d].samples[j].Name;
									spc.l_sampleid[j + aktiveserie.Ns] = selectedModels[d].samples[j].Id;
									spc.l_datetimes[j + aktiveserie.Ns] = selectedModels[d].samples[j].DateTime;
									spc.l_lab[j + aktiveserie.Ns, 0] = (float)selectedModels[d].samples[j].Lab;
									for (int k = 0; k < selectedModels[d].Eqa_nw; k++)
									{
										spc.l_spect[j + aktiveserie.Ns, k] = (float)selectedModels[d].XMean[k];
										for (int l = 0; l < selectedModels[d].factors.Count; l++)
										{
											spc.l_spect[j + aktiveserie.Ns, k] += (float)(selectedModels[d].factors[l].Scores[j] * selectedModels[d].factors[l].Loadings[k]);
										}
									}
								}
							}
							else // ISI model
							{
								// ISI models use a cap of 16 factors: 90 + 60 samples give min(150
								// / 10, 16) = 15.
								myPLSFactors.Maximum = Math.Min((aktiveserie.Ns + selectedModels[d].Ns) / 10, 16);
								myPLSFactors.Value = (aktiveserie.Ns + selectedModels[d].Ns) / 10; // set to default, not used anyway
								myPLSFactors.Value = 16; // set back to recommendation

								// Pretreatment comes from the PCA model, but derivative kind is
								// forced to 1, signal correction to 0, the second pretreatment is
								// switched off and CV type is set to 3.
								myPLSScatterCorrection.SelectedIndex = selectedPCA.Scatter;
								PLSEMSCFileList.Visibility = Visibility.Collapsed;
								myPLSDerivativeKind.SelectedIndex = 1; // anyway! 
								myPLSDerivative.Value = selectedPCA.Der[1];
								myPLSGap.Value = selectedPCA.Der[2];
								myPLSSmooth.Value = selectedPCA.Der[3];
								myPLSSmooth2.Value = selectedPCA.Der[4];
								myPLSSignalCorrection.SelectedIndex = 0; // anyway!
								myPLS2ScatterCorrection.SelectedIndex = 0;
								PLS2EMSCFileList.Visibility = Visibility.Collapsed;
								myPLS2DerivativeKind.SelectedIndex = 0;
								myPLS2SignalCorrection.SelectedIndex = 0;

								PLSRFileList.SelectedValue = selectedModels[d].RepeatSet;
								myPLSRFactor.SelectedValue = selectedModels[d].RFactor;
								myPLSCVtype.SelectedIndex = 3; // anyway!
								myPLSCVg.Value = selectedModels[d].Cvg;
								myPLSOutl.Value = selectedModels[d].OutlierPasses;

								myPLSSkip.Value = selectedPCA.Rf-1;
								myPLSswll.Value = selectedPCA.Range[0];
								myPLSswlu.Value = selectedPCA.Range[5];
								myPLSswell.Value = selectedPCA.Range[1];
								myPLSswelu.Value = selectedPCA.Range[2];
								myPLSswe2ll.Value = selectedPCA.Range[3];
								myPLSswe2lu.Value = selectedPCA.Range[4];

								// change/expand data in order to enable proper expansion of selected model with changed set of wavelength ranges
								spc.l_spect = new float[aktiveserie.Ns + selectedPCA.Ns, selectedPCA.Eqa_nw];
								spc.l_lab = new float[aktiveserie.Ns + selectedPCA.Ns, 1];
								spc.nw = selectedPCA.Eqa_nw;
								spc.ns = aktiveserie.Ns + selectedPCA.Ns;
								spc.nc = 1;
								spc.const_name[0] = selectedModels[d].Name;
								spc.l_sampleid = new string[spc.ns];
								spc.l_samplename = new string[spc.ns];
								spc.l_delete = new int[spc.ns];
								spc.l_datetimes = new DateTime[spc.ns];

								float[] msc_corr = selectedPCA.Mscmean;
								if (msc_corr == null)
									if ((selectedModels[d].Scatter == 4) || (selectedModels[d].Scatter == 5) || (selectedModels[d].Scatter == 8))
										if (selectedPCA.ScatterCorrection != null)
											msc_corr = selectedPCA.ScatterCorrection[0];
								float[] msc_corr_ie = selectedPCA.Emscmean;
								if (msc_corr_ie == null)
									if ((selectedModels[d].Scatter == 5) || (selectedModels[d].Scatter == 8))
										if (selectedPCA.ScatterCorrection != null)
											msc_corr_ie = selectedPCA.ScatterCorrection[1];

								for (int j = 0; j < aktiveserie.samples.Count; j++)
								{
									spc.l_samplename[j] = aktiveserie.samples[j].Name;
									spc.l_sampleid[j] = aktiveserie.samples[j].Id;
									if (aktiveserie.samples[j].Deleted)
										spc.l_delete[j] = 1;
									spc.l_datetimes[j] = aktiveserie.samples[j].Datetime;
									spc.l_lab[j, 0] = aktiveserie.samples[j].Lab[ii];
									// The derivative kind is passed as 1 and the signal correction
									// as 0, matching the values forced on the controls above.
									// Resampling uses nmdl.preoffset from this single
									// pretreatment.
									float[] y = pretreat(aktiveserie.samples[j].Spect,
										aktiveserie.Nw,
										selectedPCA.Scatter,
										1,
										selectedPCA.Der[1],
										selectedPCA.Der[2],
										selectedPCA.Der[3],
										selectedPCA.Der[4],
										0,
										msc_corr,
										msc_corr_ie);

									for (int ui = 0; ui < aktiveserie.Nw; ui++)
									{
										if ((spc.sw + ui * spc.wi < myPLSswll.Value) ||
											(spc.sw + ui * spc.wi > myPLSswlu.Value) ||
											((spc.sw + ui * spc.wi > myPLSswell.Value) && (spc.sw + ui * spc.wi < myPLSswelu.Value)) ||
											((spc.sw + ui * spc.wi > myPLSswe2ll.Value) && (spc.sw + ui * spc.wi < myPLSswe2lu.Value)))
											y[ui] = 0;
									}

									// no spectra pretreatment active anyway for ISI imported models...
									for (int k = 0; k < selectedPCA.Eqa_nw; k++)
										spc.l_spect[j, k] = y[nmdl.preoffset + k * selectedPCA.Rf];
								}

								// see if model can be expanded with new sample set (check if model ID is within list of sample set constituents)
								int pos = -1;
								// Finds the PCA constituent matching the model's name, so that its
								// lab values fill the second half of l_lab. The last match wins.
								for (int c = 0; c < selectedPCA.constituents.Count; c++)
								{
									if (selectedPCA.constituents[c].Name == selectedModels[d].Name)
										pos = c;
								}

								// When the PCA has no such constituent, the PCA rows keep their
								// defaults: zero spectra and lab values and null names.
								if (pos > -1)
								{
									for (int j = 0; j < selectedPCA.Ns; j++)
									{
										spc.l_samplename[j + aktiveserie.Ns] = selectedPCA.samples[j].Name;
										spc.l_sampleid[j + aktiveserie.Ns] = selectedPCA.samples[j].Id;
										// These samples carry no date here, so the current time is
										// used.
										spc.l_datetimes[j + aktiveserie.Ns] = DateTime.Now;
										spc.l_lab[j + aktiveserie.Ns, 0] = (float)selectedPCA.samples[j].Labs[pos];
										for (int k = 0; k < selectedPCA.Eqa_nw; k++)
										{
											spc.l_spect[j + aktiveserie.Ns, k] = (float)selectedPCA.XMean[k];
											for (int l = 0; l < selectedPCA.Factor; l++)
											{
												// PCA rows are rebuilt from Weights and the first
												// Factor factors, rather than from the Loadings and
												// full factor list used for PLS models.
												spc.l_spect[j + aktiveserie.Ns, k] += (float)(selectedPCA.factors[l].Scores[j] * selectedPCA.factors[l].Weights[k]);
											}
										}
									}
								}
							}
							// Releases the worker's first wait only after spc and all controls are
							// set for this model.
							script_wait = false;
						}
						else
						{
							// The model being expanded is taken from currentModelIndex, which
							// still holds the index of the model the worker is waiting on.
							aktiveplsmodel = selectedModels[currentModelIndex];
							OnNewPLSModelStart(false, 100);
						}
					};
					bw.RunWorkerCompleted += (object o, RunWorkerCompletedEventArgs args1) =>
					{
						// Runs on success, cancel or error. Clearing script_wait keeps the flag
						// from staying set, and the progress bar and taskbar progress are reset.
						script_wait = false;
						pb.Value = 0;
						TaskbarItemInfo.ProgressValue = 0;

						ClearScreen();
						myNewPLSModelGrid.Visibility = Visibility.Visible;

						myModelOutputLeft.Visibility = Visibility.Visible;
						myNewPLSModelData.Visibility = Visibility.Visible;
						myNewOptionsBtn.Visibility = Visibility.Visible;
		                
						myNewPLSModelData.AutoGenerateColumns = false;
						myNewPLSModelData.ItemsSource = newPLSModels;
						// these columns are predefined as hidden, but need to become visible while expansion of existing model
						myNewPLSModelFactorData.Columns[4].Visibility = Visibility.Visible;
						myNewPLSModelFactorData.Columns[5].Visibility = Visibility.Visible;
						myNewPLSModelFactorData.Columns[6].Visibility = Visibility.Visible;
						myNewPLSModelFactorData.Columns[7].Visibility = Visibility.Visible;
						myNewPLSModelFactorData.Columns[9].Visibility = Visibility.Visible;
						myNewPLSModelFactorData.Columns[10].Visibility = Visibility.Visible;
						myNewPLSModelFactorData.Columns[11].Visibility = Visibility.Visible;
						myNewPLSModelFactorData.Columns[12].Visibility = Visibility.Visible;
						myNewPLSModelFactorData.Columns[13].Visibility = Visibility.Visible;

						myNewPLSModelData.SelectedIndex = 0;
						// Each tab gets half the combined width of the two columns: 600 and 400
						// give 500 each.
						TabControlPLS1.Width = (PLSc0.ActualWidth + PLSc1.ActualWidth) / 2;
						TabControlPLS2.Width = (PLSc0.ActualWidth + PLSc1.ActualWidth) / 2;
						RBPLSgH.IsChecked = true;
						// Score plots are reset to factors 1 against 2 in 2D and 1, 2, 3 in 3D.
						myNMPCA2Dbelown.Value = 1;
						myNMPCA2Dleftn.Value = 2;
						myNMPCA3Dx.Value = 1;
						myNMPCA3Dy.Value = 2;
						myNMPCA3Dz.Value = 3;

						OnNewPLSModelMouseUp();

						// Queued at ApplicationIdle so the subset selection runs after the grids
						// and layout above have been updated.
						if (SPPLSSelectSubset.Visibility == Visibility.Visible) Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(OnPLSSelectSubSet));
					};
					bw.RunWorkerAsync();
					}
				}
				else
					OnInformation("No model selected.");
			}
			catch (Exception ex)
			{
				// The message and stack trace go to the error log; the user sees only the message.
				string str = ex.Message + "\n\n" + ex.StackTrace.ToString();
				WriteErrorLog(str);
				OnError(ex.Message);
			}
		}
    }
}

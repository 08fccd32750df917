/*
 * Runs one point of a cost/kernel-parameter grid search for either a support-vector regression or
 * a neural network, chosen by the string in analysis.algorithm. The number argument picks the
 * phase. Phase 1 trains on the first data half and predicts the second. Phase 2 swaps the halves.
 * Phase 3 trains on all calibration samples and, when a test series exists, scores it too. The
 * phases share state through fields of the step and its parent loops: predictions, per-half errors
 * and biases from phases 1 and 2 feed the pooled figures that phase 3 writes. Phase 3 therefore
 * relies on phases 1 and 2 having run first for the same grid point.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Accord;
using Accord.Math;
using Accord.Math.Optimization.Losses;
using Accord.MachineLearning.VectorMachines;
using Accord.MachineLearning.VectorMachines.Learning;
using Accord.Statistics.Kernels;

using Statistics = Accord.Statistics;

namespace GarteTix
{
	public partial class MainWindow
	{
		private sealed partial class CrossValidationStep
		{
			/// <summary>
			/// Phases are tested with separate if blocks, not else-if, so any number other than 1,
			/// 2 or 3 does nothing. The window.stopped checks return early after setting the worker
			/// result to analysis.para.
			/// </summary>
			internal void Run(int number)
			{
				var model = gammaLoop.costLoop.model;
				var target = model.target;
				var transformLoop = target.transformLoop;
				var analysis = transformLoop.analysis;
				var window = analysis.worker.window;
				// The cast yields null if the worker's sender is not a BackgroundWorker, and every
				// ReportProgress call below depends on it.
				var backgroundWorker = analysis.worker.sender as BackgroundWorker;

				// Gives a 1-based running index over transform, cost and kernel steps. For
				// example, ii=1, C=3, K=4, c=2, k=1 gives 12+8+1+1=22. The CV_predictions column
				// used below subtracts the transform block and the 1, giving c*K+k = 9, so each
				// transform reuses columns 0 to C*K-1.
				int iterationNumber = (transformLoop.ii * model.C * model.K) + (gammaLoop.costLoop.c * model.K) + gammaLoop.k + 1;
				double determination;
				string info;

				if (number == 1)
				{
					if (analysis.algorithm == "SVM")
					{
						SupportVectorMachine<IKernel> svm = null;
						// Complexity is power raised to numC, so power 2 and numC 3 gives a cost
						// of 8. The same teacher setup is repeated in phases 2 and 3.
						var teacher = new SequentialMinimalOptimizationRegression()
						{
							Complexity = Math.Pow(analysis.power, analysis.numC),
							Tolerance = analysis.numT,
							Epsilon = analysis.numEpsilon,
							Kernel = model.kernel
						};

						// On a convergence failure only a warning is raised and svm takes the
						// machine held by the teacher, so the Score calls below have a machine to
						// use.
						try
						{
							svm = teacher.Learn(inputs2, outputs2);
						}
						catch (Accord.ConvergenceException)
						{
							window.OnWarning("Convergence could not be attained. The learned machine might still be usable.");
							svm = teacher.Model;
						}
						catch (Exception ex)
						{
							// Any other failure is reported with its stack trace and then
							// rethrown, so the grid run stops here.
							window.OnWarning(ex.Message + "\n" + ex.StackTrace.ToString());
							throw;
						}

						// predicted is scored on the training half and predicted3 on the held-out
						// half. Only the held-out scores are kept as cross-validation predictions.
						predicted = svm.Score(inputs2);
						predicted3 = svm.Score(inputs3);

						for (var i = 0; i < outputs3.Length; i++)
						{
							// The held-out half of phase 1 fills the odd rows (2i+1) and phase 2
							// fills the even rows (2i). Phase 3 reads row i as the prediction for
							// cvsamples element i, so the layout lines up only if the halves are
							// alternate samples of cvsamples.
							analysis.CV_predictions[2 * i + 1, iterationNumber - (transformLoop.ii * model.C * model.K) - 1] = predicted3[i];
						}
					}
					else if (analysis.algorithm == "ANN")
					{
						int iterationANN = 0;
						double maxerror = 100.2;
						// teach the network
						double[][] outputs = Matrix.ToJagged<double>(Vector.Scale(outputs2, new DoubleRange(target.miny, target.maxy), model.unit), true);
						double[][] scaledInputs;
						scaledInputs = new double[inputs2.GetLength(0)][];

						for (var i = 0; i < outputs2.Length; i++)
						{
							scaledInputs[i] = new double[analysis.eqa_nw];
							for (var j = 0; j < inputs2[i].Length; j++)
							{
								// Each input column j is scaled with its own range
								// minx[j]..maxx[j]. Each scaled row is sized eqa_nw, so entries
								// beyond inputs2[i].Length stay zero.
								scaledInputs[i][j] = Vector.Scale(inputs2[i][j], new DoubleRange(model.minx[j], model.maxx[j]), model.unit);
							}
						}
						// Training stops at max_iteration epochs or once the epoch error reaches
						// max_error. The starting value of 100.2 only has to exceed max_error so
						// the first epoch runs.
						while (iterationANN < model.max_iteration && maxerror > model.max_error)
						{
							// Checked before every epoch so a stop request ends training promptly
							// without computing any statistics.
							if (window.stopped == true)
							{
								analysis.worker.e.Result = analysis.para;
								return;
							}
							iterationANN++;
							if (analysis.ANNalgorithm == 0)
								maxerror = model.teacherANN0.RunEpoch(scaledInputs, outputs);
							else if (analysis.ANNalgorithm == 1)
								maxerror = model.teacherANN1.RunEpoch(scaledInputs, outputs);
							else if (analysis.ANNalgorithm == 2)
								maxerror = model.teacherANN2.RunEpoch(scaledInputs, outputs);
							// Every 100 epochs the epoch error is turned into an approximate RMSE
							// in target units: sqrt(error/count) times the target span. woutput is
							// rebuilt from wwwoutput each time, so only the latest progress line
							// shows and it never piles up in the log.
							if (iterationANN % 100 == 0)
							{
								window.woutput = window.wwwoutput + "\r\n\t\t\t1/2 \t" + iterationANN + " \t " + Math.Round(Math.Sqrt(maxerror / analysis.count) * (target.maxy - target.miny), 2) + "\t\t\t\t\t\t";

								Console.WriteLine(iterationANN + " - " + Math.Round(Math.Sqrt(maxerror / analysis.count) * (target.maxy - target.miny), 2));
								backgroundWorker.ReportProgress(iterationANN + 1, iterationANN + 1);
							}
							// A NaN error would make the loop test false (NaN > x is never true)
							// and end training, so it is replaced with a number to keep training
							// going.
							if (Double.IsNaN(maxerror))
								maxerror = 10.2;
						}

						// Evaluation rescales each sample the same way as training. Outputs come
						// back in unit scale and are mapped to miny..maxy afterwards.
						for (var i = 0; i < outputs2.Length; i++)
						{
							double[] scaledSample = new double[analysis.eqa_nw];

							for (var j = 0; j < analysis.eqa_nw; j++)
							{
								scaledSample[j] = Vector.Scale(inputs2[i][j], new DoubleRange(model.minx[j], model.maxx[j]), model.unit);
							}

							double[] networkOutput = model.network.Compute(scaledSample);
							predicted[i] = networkOutput[0];
						}
						predicted = Vector.Scale(predicted, model.unit, new DoubleRange(target.miny, target.maxy));

						for (var i = 0; i < outputs3.Length; i++)
						{
							double[] scaledSample = new double[analysis.eqa_nw];

							for (var j = 0; j < analysis.eqa_nw; j++)
							{
								scaledSample[j] = Vector.Scale(inputs3[i][j], new DoubleRange(model.minx[j], model.maxx[j]), model.unit);
							}

							double[] networkOutput = model.network.Compute(scaledSample);
							predicted3[i] = networkOutput[0];
						}
						predicted3 = Vector.Scale(predicted3, model.unit, new DoubleRange(target.miny, target.maxy));
						for (var i = 0; i < outputs3.Length; i++)
						{
							analysis.CV_predictions[2 * i + 1, iterationNumber - (transformLoop.ii * model.C * model.K) - 1] = predicted3[i];
						}
					}

					// Determination is computed on the training half. error0 is its RMSE. The info
					// strings are built per sample and then cleared.
					determination = Statistics.Tools.Determination(predicted, outputs2);
					error0 = 0;
					info = "";
					for (var i = 0; i < outputs2.Length; i++)
					{
						error0 += ((predicted[i] - outputs2[i]) * (predicted[i] - outputs2[i]));
						info += i.ToString() + ": \t" + Math.Round(predicted[i], 3).ToString("0.###") + " \t" + Math.Round(outputs2[i], 3).ToString("0.###") + " \t" + Math.Round(predicted[i] - outputs2[i], 3).ToString("0.###") + "\r\n";
					}
					error0 = Math.Sqrt(error0 / outputs2.Length);
					var heldOutDetermination = Statistics.Tools.Determination(predicted3, outputs3);
					info = "";
					for (var i = 0; i < outputs3.Length; i++)
					{
						error3 += ((predicted3[i] - outputs3[i]) * (predicted3[i] - outputs3[i]));
						info += (i + 100).ToString() + ": \t" + Math.Round(predicted3[i], 3).ToString("0.###") + " \t" + Math.Round(outputs3[i], 3).ToString("0.###") + " \t" + Math.Round(predicted3[i] - outputs3[i], 3).ToString("0.###") + "\r\n";
					}
					error3 = Math.Sqrt(error3 / outputs3.Length);
					// bias is the mean prediction minus the mean observation on the held-out half.
					// SEP removes it from the RMSE; for example, RMSE 0.5 and bias 0.3 give
					// sqrt(0.25-0.09)=0.4.
					bias = predicted3.Average() - outputs3.Average();
					double SEP = Math.Sqrt(error3 * error3 - bias * bias);

					// The kernel column shows 1/(2·Sigma²), so Sigma 0.5 prints 2. Negative
					// determinations are shown as 0.
					if (analysis.algorithm == "SVM")
						window.woutput = window.woutput + "\r\n" + iterationNumber + "\t" + Math.Round(Math.Pow(analysis.power, analysis.numC), 4) + "\t" + Math.Round(1 / (2 * analysis.para.Sigma * analysis.para.Sigma), 6) + "\t 1/2 \t" + window.spc.const_name[transformLoop.ii] + "\t" + Math.Round(error0, 3) + "\t" + Math.Round(Math.Max(0, determination), 2) + "\t" + Math.Round(error3, 3) + "\t" + Math.Round(bias, 3) + "\t" + Math.Round(SEP, 3) + "\t" + Math.Round(Math.Max(0, heldOutDetermination), 2) + "\t";
					else if (analysis.algorithm == "ANN")
					{
						// For the network the line is appended to wwwoutput and then copied to
						// woutput, which also clears any progress line left from training.
						window.wwwoutput = window.wwwoutput + "\r\n" + iterationNumber + "\t\t\t 1/2 \t" + window.spc.const_name[transformLoop.ii] + "\t" + Math.Round(error0, 3) + "\t" + Math.Round(Math.Max(0, determination), 2) + "\t" + Math.Round(error3, 3) + "\t" + Math.Round(bias, 3) + "\t" + Math.Round(SEP, 3) + "\t" + Math.Round(Math.Max(0, heldOutDetermination), 2) + "\t";
						window.woutput = window.wwwoutput;
					}
					// A zero progress report follows each change of the output text.
					backgroundWorker.ReportProgress(0, 0);
				}

				// Phase 2 mirrors phase 1 with the halves swapped. It trains on inputs3/outputs3
				// and predicts inputs2, which go into SVMnum.
				if (number == 2)
				{
					SupportVectorMachine<IKernel> svm = null;
					var teacher = new SequentialMinimalOptimizationRegression()
					{
						Complexity = Math.Pow(analysis.power, analysis.numC),
						Tolerance = analysis.numT,
						Epsilon = analysis.numEpsilon,
						Kernel = model.kernel
					};

					// Sized by analysis.count for the network branch. The SVM branch replaces it
					// with the array returned by Score.
					var SVMnum = new double[analysis.count];
					if (analysis.algorithm == "SVM")
					{
						try
						{
							svm = teacher.Learn(inputs3, outputs3);
						}
						catch (Accord.ConvergenceException)
						{
							window.OnWarning("Convergence could not be attained. The learned machine might still be usable.");
							svm = teacher.Model;
						}

						predicted = svm.Score(inputs3);
						SVMnum = svm.Score(inputs2);
						for (var i = 0; i < outputs2.Length; i++)
						{
							// Even rows hold the held-out predictions of this phase, matching the
							// odd rows filled in phase 1.
							analysis.CV_predictions[2 * i, iterationNumber - (transformLoop.ii * model.C * model.K) - 1] = SVMnum[i];
						}
					}
					else if (analysis.algorithm == "ANN")
					{
						int iterationANN = 0;
						double maxerror = 100.2;
						// teach the network
						double[][] outputs = Matrix.ToJagged<double>(Vector.Scale(outputs3, new DoubleRange(target.miny, target.maxy), model.unit), true);
						double[][] scaledInputs;
						scaledInputs = new double[inputs3.GetLength(0)][];

						for (var i = 0; i < outputs3.Length; i++)
						{
							scaledInputs[i] = new double[analysis.eqa_nw];
							for (var j = 0; j < inputs3[i].Length; j++)
							{
								scaledInputs[i][j] = Vector.Scale(inputs3[i][j], new DoubleRange(model.minx[j], model.maxx[j]), model.unit);
							}
						}
						while (iterationANN < model.max_iteration && maxerror > model.max_error)
						{
							if (window.stopped == true)
							{
								analysis.worker.e.Result = analysis.para;
								return;
							}
							iterationANN++;
							if (analysis.ANNalgorithm == 0)
								maxerror = model.teacherANN0.RunEpoch(scaledInputs, outputs);
							else if (analysis.ANNalgorithm == 1)
								maxerror = model.teacherANN1.RunEpoch(scaledInputs, outputs);
							else if (analysis.ANNalgorithm == 2)
								maxerror = model.teacherANN2.RunEpoch(scaledInputs, outputs);
							if (iterationANN % 100 == 0)
							{
								window.woutput = window.wwwoutput + "\r\n\t\t\t2/2\t" + iterationANN + " \t " + Math.Round(Math.Sqrt(maxerror / analysis.count) * (target.maxy - target.miny), 2) + "\t\t\t\t\t\t";

								Console.WriteLine(iterationANN + " - " + Math.Round(Math.Sqrt(maxerror / analysis.count) * (target.maxy - target.miny), 2));
								backgroundWorker.ReportProgress(iterationANN + 1, iterationANN + 1);
							}
							// As in phase 1, resetting NaN keeps the loop condition true.
							if (Double.IsNaN(maxerror))
								maxerror = 100.2;
						}

						for (var i = 0; i < outputs3.Length; i++)
						{
							double[] scaledSample = new double[analysis.eqa_nw];

							for (var j = 0; j < analysis.eqa_nw; j++)
							{
								scaledSample[j] = Vector.Scale(inputs3[i][j], new DoubleRange(model.minx[j], model.maxx[j]), model.unit);
							}

							double[] networkOutput = model.network.Compute(scaledSample);
							predicted[i] = networkOutput[0];
						}
						predicted = Vector.Scale(predicted, model.unit, new DoubleRange(target.miny, target.maxy));
						for (var i = 0; i < outputs2.Length; i++)
						{
							double[] scaledSample = new double[analysis.eqa_nw];

							for (var j = 0; j < analysis.eqa_nw; j++)
							{
								scaledSample[j] = Vector.Scale(inputs2[i][j], new DoubleRange(model.minx[j], model.maxx[j]), model.unit);
							}

							double[] networkOutput = model.network.Compute(scaledSample);

							SVMnum[i] = networkOutput[0];
						}
						SVMnum = Vector.Scale(SVMnum, model.unit, new DoubleRange(target.miny, target.maxy));
						for (var i = 0; i < outputs2.Length; i++)
						{
							analysis.CV_predictions[2 * i, iterationNumber - (transformLoop.ii * model.C * model.K) - 1] = SVMnum[i];
						}
					}

					// Skips the statistics and logging if a stop was requested during or after
					// training.
					if (window.stopped)
					{
						analysis.worker.e.Result = analysis.para;
						return;
					}

					determination = Statistics.Tools.Determination(predicted, outputs3);
					error1 = 0;
					info = "";
					for (var i = 0; i < outputs3.Length; i++)
					{
						error1 += ((predicted[i] - outputs3[i]) * (predicted[i] - outputs3[i]));
						info += (i + 100).ToString() + ": \t" + Math.Round(predicted[i], 3).ToString("0.###") + " \t" + Math.Round(outputs3[i], 3).ToString("0.###") + " \t" + Math.Round(predicted[i] - outputs3[i], 3).ToString("0.###") + "\r\n";
					}
					error1 = Math.Sqrt(error1 / outputs3.Length);
					// error31 and bias2 are the held-out figures for this phase, counterparts of
					// error3 and bias from phase 1.
					var heldOutDetermination = Statistics.Tools.Determination(SVMnum, outputs2);
					error31 = 0;
					info = "";
					for (var i = 0; i < outputs2.Length; i++)
					{
						error31 += ((SVMnum[i] - outputs2[i]) * (SVMnum[i] - outputs2[i]));
						info += i.ToString() + ": \t" + Math.Round(SVMnum[i], 3).ToString("0.###") + " \t" + Math.Round(outputs2[i], 3).ToString("0.###") + " \t" + Math.Round(SVMnum[i] - outputs2[i], 3).ToString("0.###") + "\r\n";
					}
					error31 = Math.Sqrt(error31 / outputs2.Length);
					bias2 = SVMnum.Average() - outputs2.Average();
					// SEP2 follows the same rule as SEP. Its square root is NaN if the bias
					// squared exceeds the RMSE squared.
					var SEP2 = Math.Sqrt(error31 * error31 - bias2 * bias2);
					if (analysis.algorithm == "SVM")
						window.woutput = window.woutput + "\r\n\t\t" + Math.Round(analysis.para.Sigma, 5) + "\t 2/2 \t" + window.spc.const_name[transformLoop.ii] + "\t" + Math.Round(error1, 3) + "\t" + Math.Round(Math.Max(0, determination), 2) + "\t" + Math.Round(error31, 3) + "\t" + Math.Round(bias2, 3) + "\t" + Math.Round(SEP2, 3) + "\t" + Math.Round(Math.Max(0, heldOutDetermination), 2) + "\t\t";
					else if (analysis.algorithm == "ANN")
					{
						window.wwwoutput = window.wwwoutput + "\r\n\t\t\t 2/2 \t" + window.spc.const_name[transformLoop.ii] + "\t" + Math.Round(error1, 3) + "\t" + Math.Round(Math.Max(0, determination), 2) + "\t" + Math.Round(error31, 3) + "\t" + Math.Round(bias2, 3) + "\t" + Math.Round(SEP2, 3) + "\t" + Math.Round(Math.Max(0, heldOutDetermination), 2) + "\t\t";
						window.woutput = window.wwwoutput;
					}
					backgroundWorker.ReportProgress(0, 0);

					// Appends the pooled RMSEs of the two phases: sqrt((a²+b²)/2) for the training
					// halves, then for the held-out halves. For example, 0.3 and 0.4 give
					// sqrt(0.125)=0.35.
					analysis.output = analysis.output + Math.Round(Math.Sqrt((error0 * error0 + error1 * error1) / 2), 2) + " \t" + Math.Round(Math.Sqrt((error3 * error3 + error31 * error31) / 2), 2) + " \t\t";
				}

				// Phase 3 trains on all calibration samples and records one result row and model
				// entry for this grid point. It uses error0, error1, error3, error31, bias and
				// bias2 left by phases 1 and 2.
				if (number == 3)
				{
					SupportVectorMachine<IKernel> svm = null;
					var teacher = new SequentialMinimalOptimizationRegression()
					{
						Complexity = Math.Pow(analysis.power, analysis.numC),
						Tolerance = analysis.numT,
						Epsilon = analysis.numEpsilon,
						Kernel = model.kernel
					};

					if (analysis.algorithm == "SVM")
					{
						try
						{
							// svm is kept beyond this block: the test-set scoring and the submodel
							// record below both use it.
							svm = teacher.Learn(model.inputs, model.outputs);
						}
						catch (Accord.ConvergenceException)
						{
							window.OnWarning("Convergence could not be attained. The learned machine might still be usable.");
							svm = teacher.Model;
						}

						predicted = svm.Score(model.inputs);
					}
					else if (analysis.algorithm == "ANN")
					{
						int iterationANN = 0;
						double maxerror = 100.2;
						// teach the network
						double[][] outputs = Matrix.ToJagged<double>(Vector.Scale(model.outputs, new DoubleRange(target.miny, target.maxy), model.unit), true);
						double[][] scaledInputs;
						scaledInputs = new double[model.inputs.GetLength(0)][];

						for (var i = 0; i < model.outputs.Length; i++)
						{
							scaledInputs[i] = new double[analysis.eqa_nw];
							for (var j = 0; j < model.inputs[i].Length; j++)
							{
								scaledInputs[i][j] = Vector.Scale(model.inputs[i][j], new DoubleRange(model.minx[j], model.maxx[j]), model.unit);
							}
						}
						// Progress here divides by the full sample count model.outputs.Length
						// instead of analysis.count.
						while (iterationANN < model.max_iteration && maxerror > model.max_error)
						{
							if (window.stopped == true)
							{
								analysis.worker.e.Result = analysis.para;
								return;
							}
							iterationANN++;
							if (analysis.ANNalgorithm == 0)
								maxerror = model.teacherANN0.RunEpoch(scaledInputs, outputs);
							else if (analysis.ANNalgorithm == 1)
								maxerror = model.teacherANN1.RunEpoch(scaledInputs, outputs);
							else if (analysis.ANNalgorithm == 2)
								maxerror = model.teacherANN2.RunEpoch(scaledInputs, outputs);
							if (iterationANN % 100 == 0)
							{
								window.woutput = window.wwwoutput + "\r\n\t\t\t\t" + iterationANN + " \t " + Math.Round(Math.Sqrt(maxerror / model.outputs.Length) * (target.maxy - target.miny), 2) + "\t\t\t\t\t\t";

								Console.WriteLine(iterationANN + " - " + Math.Round(Math.Sqrt(maxerror / model.outputs.Length) * (target.maxy - target.miny), 2));
								backgroundWorker.ReportProgress(iterationANN + 1, iterationANN + 1);
							}
							if (Double.IsNaN(maxerror))
								maxerror = 100.2;
						}
						// A fresh array sized to all samples, since predicted may still hold a
						// half-sized array from an earlier phase.
						predicted = new double[model.outputs.Length];

						for (var i = 0; i < model.outputs.Length; i++)
						{
							var scaledSample = new double[analysis.eqa_nw];

							for (var j = 0; j < analysis.eqa_nw; j++)
							{
								scaledSample[j] = Vector.Scale(model.inputs[i][j], new DoubleRange(model.minx[j], model.maxx[j]), model.unit);
							}

							double[] networkOutput = model.network.Compute(scaledSample);
							predicted[i] = networkOutput[0];
						}
						predicted = Vector.Scale(predicted, model.unit, new DoubleRange(target.miny, target.maxy));
					}

					if (window.stopped == true)
					{
						analysis.worker.e.Result = analysis.para;
						return;
					}

					// error is the RMSE on the full calibration fit (the calibration error).
					double error = 0;
					determination = Statistics.Tools.Determination(predicted, model.outputs);
					for (var i = 0; i < model.outputs.Length; i++)
					{
						error += ((predicted[i] - model.outputs[i]) * (predicted[i] - model.outputs[i]));
					}
					error = Math.Sqrt(error / model.outputs.Length);
					double error2 = 0;
					double determinationtest = 0;
					// The test branch runs only when a test series is set and there is at least
					// one test sample. Otherwise the log line shows the pooled cross-validation
					// RMSE and the averaged bias of the two halves.
					if (analysis.para.tserie != null && model.tcount > 0)
					{
						double[] predictedtest = new double[model.tcount];
						if (analysis.algorithm == "SVM")
						{
							predictedtest = svm.Score(model.tinputs);
							// SVM test predictions have model.mean added back. The network test
							// predictions are only rescaled from unit scale.
							for (var i = 0; i < model.tcount; i++) predictedtest[i] += model.mean;
						}
						else if (analysis.algorithm == "ANN")
						{
							for (var i = 0; i < model.tcount; i++)
							{
								var scaledSample = new double[analysis.eqa_nw];

								for (var j = 0; j < analysis.eqa_nw; j++)
								{
									scaledSample[j] = Vector.Scale(model.tinputs[i][j], new DoubleRange(model.minx[j], model.maxx[j]), model.unit);
								}

								double[] networkOutput = model.network.Compute(scaledSample);
								predictedtest[i] = networkOutput[0];
							}
							predictedtest = Vector.Scale(predictedtest, model.unit, new DoubleRange(target.miny, target.maxy));
						}

						determinationtest = Statistics.Tools.Determination(predictedtest, model.toutputs);
						for (var i = 0; i < model.toutputs.Length; i++)
						{
							error2 += ((predictedtest[i] - model.toutputs[i]) * (predictedtest[i] - model.toutputs[i]));
						}
						// error2 is the test-set RMSE. It stays 0 when there is no test set.
						error2 = Math.Sqrt(error2 / model.toutputs.Length);
						if (analysis.algorithm == "SVM")
							window.wwwoutput = window.wwwoutput + "\r\n\t" + Math.Round(Math.Pow(analysis.power, analysis.numC), 4) + "\t" + Math.Round(1 / (2 * analysis.para.Sigma * analysis.para.Sigma), 6) + "\tall\t" + window.spc.const_name[transformLoop.ii] + "\t" + Math.Round(error, 3) + "\t" + Math.Round(Math.Max(0, determination), 2) + "\t" + Math.Round(error2, 3) + "\t" + Math.Round(predictedtest.Average() - model.toutputs.Average(), 3) + "\t\t" + Math.Round(Math.Max(0, determinationtest), 2) + "\ttest set";
						else if (analysis.algorithm == "ANN")
							window.wwwoutput = window.wwwoutput + "\r\n\t\t\tall\t" + window.spc.const_name[transformLoop.ii] + "\t" + Math.Round(error, 3) + "\t" + Math.Round(Math.Max(0, determination), 2) + "\t" + Math.Round(error2, 3) + "\t" + Math.Round(predictedtest.Average() - model.toutputs.Average(), 3) + "\t\t" + Math.Round(Math.Max(0, determinationtest), 2) + "\ttest set";
					}
					else
					{
						if (analysis.algorithm == "SVM")
							window.wwwoutput = window.wwwoutput + "\r\n" + iterationNumber + "\t" + Math.Round(Math.Pow(analysis.power, analysis.numC), 4) + "\t" + Math.Round(1 / (2 * analysis.para.Sigma * analysis.para.Sigma), 6) + "\tall\t" + window.spc.const_name[transformLoop.ii] + "\t" + Math.Round(error, 3) + "\t" + Math.Round(Math.Max(0, determination), 2) + "\t" + Math.Round(Math.Sqrt((error3 * error3 + error31 * error31) / 2), 3) + "\t" + Math.Round((bias + bias2) / 2, 3) + "\t\t\t";
						else if (analysis.algorithm == "ANN")
							window.wwwoutput = window.wwwoutput + "\r\n\t\t\tall\t" + window.spc.const_name[transformLoop.ii] + "\t" + Math.Round(error, 3) + "\t" + Math.Round(Math.Max(0, determination), 2) + "\t" + Math.Round(Math.Sqrt((error3 * error3 + error31 * error31) / 2), 3) + "\t" + Math.Round((bias + bias2) / 2, 3) + "\t\t\t";
					}
					// woutput is synced to the accumulated log after phase 3's line.
					window.woutput = window.wwwoutput;
					backgroundWorker.ReportProgress(0, 0);
					// Layout: 0 iteration index, 1 calibration RMSE, 2–3 training-half RMSEs, 4–5
					// held-out RMSEs, 6–7 held-out biases, 8 calibration determination, 9–10
					// pooled training and held-out RMSEs, 11 test RMSE.
					double[] resultRow = new double[12];
					resultRow[0] = iterationNumber;
					resultRow[1] = error;
					resultRow[2] = error0;
					resultRow[3] = error1;
					resultRow[4] = error3;
					resultRow[5] = error31;
					resultRow[6] = bias;
					resultRow[7] = bias2;
					resultRow[8] = determination;
					resultRow[9] = Math.Sqrt((error0 * error0 + error1 * error1) / 2);
					resultRow[10] = Math.Sqrt((error3 * error3 + error31 * error31) / 2);
					resultRow[11] = error2;
					model.results.Add(resultRow);
					if (analysis.algorithm == "SVM")
					{
						model.NewSVMModel.Ns = alle;

						// A machine with no support vectors gets a placeholder submodel: -99.9
						// marks the errors and every sample carries zero values. Its position
						// still uses up a poscount number.
						if (svm.SupportVectors.Length == 0)
						{
							SVMSubmodel svmSub = new SVMSubmodel();
							svmSub.Pos = ++model.poscount;
							svmSub.Sec = -99.9f;
							svmSub.Rmsecv = -99.9f;

							svmSub.NumC = (int)analysis.numC;
							svmSub.Cost = (float)Math.Pow(analysis.power, analysis.numC);
							svmSub.NumG = gammaLoop.k;
							svmSub.Gamma = (float)(1 / (2 * analysis.para.Sigma * analysis.para.Sigma));
							for (var i = 0; i < model.cvsamples.Count; i++)
							{
								PCASample submodelSample = new PCASample();

								submodelSample.Position = i + 1;
								submodelSample.Name = model.cvsamples.ElementAt(i).Name;
								submodelSample.Pre = 0;
								submodelSample.Lab = 0;
								submodelSample.Diff = 0;
								submodelSample.t = 0;
								svmSub.samples.Add(submodelSample);
							}
							model.NewSVMModel.submodels.Add(svmSub);
						}
						else
						{
							SVMSubmodel svmSub = new SVMSubmodel();
							svmSub.Pos = ++model.poscount;
							svmSub.Sec = (float)error;
							svmSub.Rmsecv = (float)Math.Sqrt((error3 * error3 + error31 * error31) / 2);
							svmSub.BiasCV = (float)(bias + bias2) / 2;
							svmSub.SV = svm.SupportVectors.Length;
							svmSub.svm = svm;
							// R2 is 1-(RMSECV/sd)², clamped at 0. For example, RMSECV 0.5 and sd 1
							// give 0.75.
							svmSub.R2 = (float)Math.Round(Math.Max(0, 1 - svmSub.Rmsecv / (float)model.sd * svmSub.Rmsecv / (float)model.sd), 3);
							svmSub.R2c = (float)Math.Round(Math.Max(0, 1 - error / (float)model.sd * error / (float)model.sd), 3);
							for (var i = 0; i < model.cvsamples.Count; i++)
							{
								PCASample submodelSample = new PCASample();

								submodelSample.Position = i + 1;
								submodelSample.Name = model.cvsamples.ElementAt(i).Name;
								// Predicted and lab values have model.mean added back, so they are
								// reported on the level of the original data.
								submodelSample.Pre = predicted[i] + model.mean;
								submodelSample.Lab = model.outputs[i] + model.mean;
								submodelSample.Diff = submodelSample.Lab - submodelSample.Pre;
								submodelSample.t = (submodelSample.Lab - submodelSample.Pre) / svmSub.Rmsecv;
								// Reads the cross-validation prediction stored for this grid
								// point's column, using the row layout filled in phases 1 and 2.
								submodelSample.CV_Pre = analysis.CV_predictions[i, iterationNumber - (transformLoop.ii * model.C * model.K) - 1] + model.mean;
								bool SV = false;
								// A sample counts as a support vector when every element of its
								// Inn vector is within 0.0001 of some support vector. Such samples
								// get Hvalue 4.
								for (int j = 0; j < svm.SupportVectors.Length; j++)
								{
									bool SVequal = true;
									for (int k = 0; k < svm.SupportVectors[j].Length; k++)
									{
										if (Math.Abs(model.cvsamples.ElementAt(i).Inn[k] - svm.SupportVectors[j][k]) > 0.0001)
											SVequal = false;
									}
									if (SVequal == true)
										SV = true;
								}
								if (SV == true)
									submodelSample.Hvalue = 4;
								svmSub.samples.Add(submodelSample);
							}
							model.NewSVMModel.submodels.Add(svmSub);

							// Progress here counts grid points with para.Csteps and para.Gsteps
							// instead of model.C and model.K.
							backgroundWorker.ReportProgress(((transformLoop.ii * analysis.para.Csteps * analysis.para.Gsteps) + (gammaLoop.costLoop.c * analysis.para.Gsteps) + gammaLoop.k + 1), ((transformLoop.ii * analysis.para.Csteps * analysis.para.Gsteps) + (gammaLoop.costLoop.c * analysis.para.Gsteps) + gammaLoop.k + 1));
							// Sd, Eqa_nw and Created are set only at the first cost and kernel
							// point. Later points reuse that Sd for Rpd. Sd is the sample standard
							// deviation with n-1 in the denominator.
							if (gammaLoop.k == 0 && gammaLoop.costLoop.c == 0)
							{
								var variance = 0f;
								for (var i = 0; i < model.outputs.Length; i++)
								{
									variance += (float)((model.outputs[i] - model.outputs.Average()) * (model.outputs[i] - model.outputs.Average()));
								}
								model.NewSVMModel.Sd = (float)Math.Sqrt(variance / (model.outputs.Length - 1));
								model.NewSVMModel.Eqa_nw = model.inputs[0].Length;
								model.NewSVMModel.Created = DateTime.Now;
							}
							svmSub.Bias = (float)(predicted.Average() - model.outputs.Average());
							// Rpd is Sd over RMSECV; for example, Sd 2 and RMSECV 0.5 give 4.
							svmSub.Rpd = (float)Math.Round(model.NewSVMModel.Sd / svmSub.Rmsecv, 3);
							svmSub.NumC = (int)analysis.numC;
							svmSub.Cost = (float)Math.Pow(analysis.power, analysis.numC);
							svmSub.NumG = gammaLoop.k;
							svmSub.Gamma = (float)(1 / (2 * analysis.para.Sigma * analysis.para.Sigma));
							Console.WriteLine(Math.Round(Math.Pow(analysis.power, analysis.numC), 4).ToString() + "\t" + Math.Round(1 / (2 * analysis.para.Sigma * analysis.para.Sigma), 6).ToString());
							if (analysis.para.tserie != null && model.tcount > 0)
							{
								// Overwrites predicted with test predictions, after the
								// calibration samples have already used it.
								predicted = svmSub.svm.Score(model.tinputs);
								for (var i = 0; i < model.toutputs.Length; i++)
								{
									predicted[i] = predicted[i] + model.mean;
									Console.Out.WriteLine((i + 1) + " \t " + Math.Round(model.toutputs[i], 3) + " \t " + Math.Round(predicted[i], 3));
								}
								svmSub.R2v = (float)Statistics.Tools.Determination(predicted, model.toutputs);
								// The loss from SquareLoss is treated as a mean squared error.
								// RMSEP is its root, and BiasP is observed minus predicted.
								double testMeanSquaredError = new SquareLoss(model.toutputs).Loss(predicted);
								double BiasP = model.toutputs.Average() - predicted.Average();
								// SEP corrects for the bias and applies an n/(n-1) factor, so it
								// needs at least two test samples. For example, with MSE 0.25,
								// bias 0.3 and n=5: (0.25-0.09)·5/4=0.2, so SEP≈0.447.
								if (model.tcount > 1)
									svmSub.Sep = (float)Math.Sqrt((testMeanSquaredError - BiasP * BiasP) * (float)model.tcount / (model.tcount - 1));
								svmSub.Rmsep = (float)Math.Sqrt((testMeanSquaredError));
							}
						}
					}
					else if (analysis.algorithm == "ANN")
					{
						// The network has one NewANNModel that each phase-3 call overwrites, while
						// its sample list keeps growing.
						model.NewANNModel.Ns = alle;
						model.NewANNModel.network = model.network;
						model.NewANNModel.Sec = (float)error;
						model.NewANNModel.Rmsecv = (float)Math.Sqrt((error3 * error3 + error31 * error31) / 2);

						model.NewANNModel.R2 = (float)Math.Round(Math.Max(0, 1 - model.NewANNModel.Rmsecv / (float)model.sd * model.NewANNModel.Rmsecv / (float)model.sd), 3);
						model.NewANNModel.R2c = (float)Math.Round(Math.Max(0, 1 - error / (float)model.sd * error / (float)model.sd), 3);

						for (var i = 0; i < model.cvsamples.Count; i++)
						{
							PCASample submodelSample = new PCASample();

							submodelSample.Position = i + 1;
							submodelSample.Name = model.cvsamples.ElementAt(i).Name;
							submodelSample.Pre = predicted[i];
							submodelSample.Lab = model.outputs[i];
							submodelSample.Diff = submodelSample.Lab - submodelSample.Pre;
							submodelSample.t = (submodelSample.Lab - submodelSample.Pre) / model.NewANNModel.Rmsecv;
							// The network samples always take cross-validation column 0, and
							// predicted and lab values are not shifted by model.mean.
							submodelSample.CV_Pre = analysis.CV_predictions[i, 0];
							model.NewANNModel.samples.Add(submodelSample);
						}
						// As in the SVM branch, Sd and the creation stamp are set only at the
						// first grid point, and Rpd below depends on that.
						if (gammaLoop.k == 0 && gammaLoop.costLoop.c == 0)
						{
							var variance = 0f;
							for (var i = 0; i < model.outputs.Length; i++)
							{
								variance += (float)((model.outputs[i] - model.outputs.Average()) * (model.outputs[i] - model.outputs.Average()));
							}
							model.NewANNModel.Sd = (float)Math.Sqrt(variance / (model.outputs.Length - 1));
							model.NewANNModel.Eqa_nw = model.inputs[0].Length;
							model.NewANNModel.Created = DateTime.Now;
						}
						model.NewANNModel.Bias = (float)(predicted.Average() - model.outputs.Average());
						model.NewANNModel.Rpd = (float)Math.Round(model.NewANNModel.Sd / model.NewANNModel.Rmsecv, 3);
						model.NewANNModel.Minx = model.minx;
						model.NewANNModel.Maxx = model.maxx;

						if (analysis.para.tserie != null && model.tcount > 0)
						{
							predicted = new double[model.tinputs.Length];
							for (var i = 0; i < model.toutputs.Length; i++)
							{
								double[] scaledSample = new double[analysis.eqa_nw];

								for (var j = 0; j < analysis.eqa_nw; j++)
								{
									scaledSample[j] = Vector.Scale(model.tinputs[i][j], new DoubleRange(model.minx[j], model.maxx[j]), model.unit);
								}

								double[] networkOutput = model.network.Compute(scaledSample);
								predicted[i] = networkOutput[0];
							}
							predicted = Vector.Scale(predicted, model.unit, new DoubleRange(target.miny, target.maxy));
							for (var i = 0; i < model.toutputs.Length; i++)
							{
								Console.Out.WriteLine((i + 1) + " \t " + Math.Round(model.toutputs[i], 3) + " \t " + Math.Round(predicted[i], 3));
							}
							model.NewANNModel.R2v = (float)Statistics.Tools.Determination(predicted, model.toutputs);
							double testMeanSquaredError = new SquareLoss(model.toutputs).Loss(predicted);
							double BiasP = model.toutputs.Average() - predicted.Average();
							// Uses the test prediction count as n. This equals tcount when the
							// test arrays match in length.
							if (model.tcount > 1)
								model.NewANNModel.Sep = (float)Math.Sqrt((testMeanSquaredError - BiasP * BiasP) * (float)predicted.Length / (predicted.Length - 1));
							model.NewANNModel.Rmsep = (float)Math.Sqrt((testMeanSquaredError));
						}
					}
					// Only records the result on a late stop; the method ends here either way.
					if (window.stopped)
					{
						analysis.worker.e.Result = analysis.para;
					}
				}
			}
		}
	}
}

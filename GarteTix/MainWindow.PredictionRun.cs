using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;

namespace GarteTix
{
    /// <summary>
    /// Starts of the prediction jobs behind myPreListBtn: one sample set with the selected model
    /// set or models, or several sample sets at once with the selected model set.
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Predicts the sample set selected in Valseries. A model set, or the models of the one
        /// kind selected (the whole group with flag_all), go to OnPredictionModelsetsShowResults;
        /// LOCAL models run in the background first (worker21 for a set, worker2 for a group).
        /// </summary>
        private void OnPreListSelect()
        {
            ModelSet ms = Valmodels.SelectedItem as ModelSet;
            if (Valseries.SelectedItem == null || (ms == null && ValPLSmodels.SelectedItem == null && ValLOCALmodels.SelectedItem == null && ValMLRmodels.SelectedItem == null
                && ValSVMmodels.SelectedItem == null && ValANNmodels.SelectedItem == null && ValPCAmodels.SelectedItem == null && ValDAmodels.SelectedItem == null))
            {
                OnInformation("Please select a sample set and a model set or models.");
                return;
            }
            preserie = Valseries.SelectedItem as Serie;
            spc = Serie2spc(preserie);
            calcerg = new float[spc.ns][];
            stopped = false;
            // Prediction mode, which the Finish, Options and Document entries act on.
            vali = false;
            predi = true;
            network = false;
            myPredictionData.Columns.Clear();
            myPredictionDataAve.Columns.Clear();
            if (ms == null && ValLOCALmodels.SelectedItem is LOCALModel)
            {
                ObservableCollection<LOCALModel> group = PredictionGroup(ValLOCALmodels, localmodels, m => m.Group);
                if (!ModelsLicensed(new ModelSet { localmodels = group })) return;
                RunLOCAL(group, worker2_DoWork, worker2_ProgressChanged, worker2_RunWorkerCompleted);
                return;
            }
            // Models of one kind are predicted as a model set holding only them.
            if (ms == null) ms = SelectedKindAsSet();
            if (!ModelsLicensed(ms)) return;
            aktivemodelset = ms;
            nmdl = PreparePrediction(Models2nmdl(ms.models), spc);
            nmdl.calculate(spc);
            if (ms.mlrmodels.Count > 0) { nmdl2 = PreparePrediction(MLRModels2nmdl(ms.mlrmodels), spc); nmdl2.calculateMLR(spc); }
            if (ms.svmmodels.Count > 0) { nmdl4 = PreparePrediction(SVMModels2nmdl(ms.svmmodels), spc); nmdl4.calculateSVM(spc); }
            if (ms.annmodels != null && ms.annmodels.Count > 0) { nmdl6 = PreparePrediction(ANNModels2nmdl(ms.annmodels), spc); nmdl6.calculateANN(spc); }
            if (ms.damodels.Count > 0) { nmdl7 = PreparePrediction(DAModels2nmdl(ms.damodels), spc); nmdl7.calculateDA(spc); }
            // PCA models: gH, nH and neighbour at the model's factor per sample, and all scores
            // per sample and model in nmdl54 for the grouping of the flagged samples.
            l_H = new float[spc.ns][];
            l_nH = new float[spc.ns][];
            l_nName = new string[spc.ns][];
            nmdl54 = new PredictionNew();
            nmdl54.l_scores = new float[spc.ns][][];
            for (int i = 0; i < spc.ns; i++)
            {
                l_H[i] = new float[ms.pcamodels.Count];
                l_nH[i] = new float[ms.pcamodels.Count];
                l_nName[i] = new string[ms.pcamodels.Count];
                nmdl54.l_scores[i] = new float[ms.pcamodels.Count][];
            }
            for (int p = 0; p < ms.pcamodels.Count; p++)
            {
                nmdl5 = PreparePrediction(PCAModel2nmdl(ms.pcamodels[p]), spc);
                nmdl5.calculatePCA(spc);
                int f = ms.pcamodels[p].Factor - 1;
                for (int i = 0; i < spc.ns; i++)
                {
                    l_H[i][p] = nmdl5.l_H[i][f][0];
                    l_nH[i][p] = nmdl5.l_nH[i][f][0];
                    l_nName[i][p] = nmdl5.l_Neighbor[i][f][0];
                    nmdl54.l_scores[i][p] = nmdl5.l_scores[i].Select(s => s[0]).ToArray();
                }
            }
            // The result view's menu and entries, as the other prediction completions set them.
            ContextMenu cm = FindResource("PredictionCM") as ContextMenu;
            myPredictionData.ContextMenu = cm;
            (cm.Items[4] as MenuItem).IsEnabled = true;
            (cm.Items[5] as MenuItem).IsEnabled = true;
            myPredictionData.FrozenColumnCount = 0;
            myValFinish.IsEnabled = true;
            myValOptions.IsEnabled = true;
            myValDocument.IsEnabled = true;
            if (ms.localmodels.Count > 0)
                RunLOCAL(ms.localmodels, worker21_DoWork, worker21_ProgressChanged, worker21_RunWorkerCompleted);
            else
            {
                ClearScreen();
                OnPredictionModelsetsShowResults();
                myTC_ValidationOutputLeft.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Predicts every sample set selected in Valseries with the selected model set, one thread
        /// per set; worker20 waits for the threads and builds the table (one row per sample and a
        /// mean row per set) and ll_erg for the comparison of the sets.
        /// </summary>
        private void OnNetPreListSelect(object sender, RoutedEventArgs e)
        {
            ModelSet ms = Valmodels.SelectedItem as ModelSet;
            if (ms == null || Valseries.SelectedItems.Count == 0)
            {
                OnInformation("Please select sample sets and a model set.");
                return;
            }
            if (!ModelsLicensed(ms)) return;
            aktivemodelset = ms;
            vali = false;
            predi = true;
            network = true;
            ObservableCollection<ANNModel> ann = ms.annmodels ?? new ObservableCollection<ANNModel>();
            LOCA loca = new LOCA
            {
                plsmodelss = ms.models, mlrmodelss = ms.mlrmodels, localmodelss = ms.localmodels, calcmodelss = ms.calcmodels,
                pcamodelss = ms.pcamodels, svmmodelss = ms.svmmodels, annmodelss = ann, damodelss = ms.damodels,
                plsmodelsscount = ms.models.Count, mlrmodelsscount = ms.mlrmodels.Count, localmodelsscount = ms.localmodels.Count,
                svmmodelsscount = ms.svmmodels.Count, annmodelsscount = ann.Count, calcmodelsscount = ms.calcmodels.Count
            };
            preserie = Valseries.SelectedItems[0] as Serie;
            aktiveserie = preserie;
            loca.serie = preserie;
            spc = Serie2spc(preserie);
            calcerg = new float[spc.ns][];
            rowsl = new List<string[]>();
            threadlist = new List<Thread>();
            predlist = new List<PredictionNew>();
            plspredlist = new List<PredictionNew>();
            mlrpredlist = new List<PredictionNew>();
            svmpredlist = new List<PredictionNew>();
            annpredlist = new List<PredictionNew>();
            namelist = new List<string>();
            // The models are set up here (they read the window's options and may ask for a
            // transfer model); the threads only calculate.
            foreach (Serie s in Valseries.SelectedItems)
            {
                Spectra sspc = Serie2spc(s);
                PredictionNew pls = ms.models.Count > 0 ? PreparePrediction(Models2nmdl(ms.models), sspc) : null;
                PredictionNew mlr = ms.mlrmodels.Count > 0 ? PreparePrediction(MLRModels2nmdl(ms.mlrmodels), sspc) : null;
                PredictionNew svm = ms.svmmodels.Count > 0 ? PreparePrediction(SVMModels2nmdl(ms.svmmodels), sspc) : null;
                PredictionNew annp = ann.Count > 0 ? PreparePrediction(ANNModels2nmdl(ann), sspc) : null;
                PredictionNew local = ms.localmodels.Count > 0 ? PreparePrediction(LOCALModels2nmdl(ms.localmodels), sspc) : new PredictionNew();
                namelist.Add(s.Name);
                plspredlist.Add(pls);
                mlrpredlist.Add(mlr);
                svmpredlist.Add(svm);
                annpredlist.Add(annp);
                predlist.Add(local);
                threadlist.Add(new Thread(() =>
                {
                    if (pls != null) pls.calculate(sspc);
                    if (mlr != null) mlr.calculateMLR(sspc);
                    if (svm != null) svm.calculateSVM(sspc);
                    if (annp != null) annp.calculateANN(sspc);
                    if (local.nc > 0) local.worker41_DoWork(null, new DoWorkEventArgs(sspc));
                }));
            }
            // The stop button and the completion look at nmdl3: the set whose progress worker20
            // follows.
            nmdl3 = predlist[predlist.Count - 1];
            // The completion (calculated models) and the comparison view read nmdl.
            nmdl = plspredlist[0] ?? predlist[0];
            stopped = false;
            myPredictionData.Columns.Clear();
            myPredictionDataAve.Columns.Clear();
            myPredictionData.Columns.Add(AddDataGridTextColumn("Sample set", 100, true, "[0]", -1));
            myPredictionData.Columns.Add(AddDataGridTextColumn("Pos.", 40, true, "[1]", -1));
            myPredictionData.Columns.Add(AddDataGridTextColumn("Sample", 100, true, "[2]", -1));
            int c = 3;
            List<string> names = new List<string>();
            foreach (PLSModel m in ms.models) c = AddNetColumns(names, m.Name, m.Unit, 4, c);
            foreach (LOCALModel m in ms.localmodels) c = AddNetColumns(names, m.Name, m.Unit, 4, c);
            foreach (MLRModel m in ms.mlrmodels) c = AddNetColumns(names, m.Name, m.Unit, 2, c);
            foreach (SVMModel m in ms.svmmodels) c = AddNetColumns(names, m.Name, m.Unit, 2, c);
            foreach (ANNModel m in ann) c = AddNetColumns(names, m.Name, m.Unit, 2, c);
            foreach (CalcModel m in ms.calcmodels) c = AddNetColumns(names, m.Name, m.Unit, 1, c);
            // Comparison choices: the model results in ll_erg order, and every set or their mean
            // (the entry after the last set) as reference.
            CB_PrePlotConstitutent.ItemsSource = names;
            CB_PrePlotX.ItemsSource = namelist.Concat(new[] { "mean" }).ToList();
            ClearScreen();
            myRunningOutputLeft.Visibility = Visibility.Visible;
            RunningOutputGrid.Visibility = Visibility.Visible;
            foreach (Thread t in threadlist) t.Start();
            BackgroundWorker worker20 = new BackgroundWorker();
            worker20.WorkerReportsProgress = true;
            worker20.DoWork += worker20_DoWork;
            worker20.RunWorkerCompleted += worker20_RunWorkerCompleted;
            worker20.RunWorkerAsync(loca);
        }

        /// <summary>
        /// Columns of one model in the several-sets table: result, then gH and nH for PLS and
        /// LOCAL (width 4), and the annotations (width 2 or more). Returns the next cell index.
        /// </summary>
        private int AddNetColumns(List<string> names, string name, string unit, int width, int c)
        {
            names.Add(name);
            myPredictionData.Columns.Add(AddDataGridTextColumn(name + "\r\n" + unit, 60, true, "[" + c + "]", defaults.ElementAt(0).DecimalsResults));
            if (width == 4)
            {
                myPredictionData.Columns.Add(AddDataGridTextColumn(name + "\r\ngH", 59, true, "[" + (c + 1) + "]", defaults.ElementAt(0).DecimalsOutlier));
                myPredictionData.Columns.Add(AddDataGridTextColumn(name + "\r\nnH", 59, true, "[" + (c + 2) + "]", defaults.ElementAt(0).DecimalsOutlier));
            }
            if (width > 1) myPredictionData.Columns.Add(AddDataGridTextColumn("Annotations", 49, true, "[" + (c + width - 1) + "]", -1));
            return c + width;
        }

        /// <summary>
        /// Runs the LOCAL models on spc in the background and has the given worker follow them;
        /// the worker gets the models as argument and hands them to its completion.
        /// </summary>
        private void RunLOCAL(ObservableCollection<LOCALModel> models, DoWorkEventHandler work, ProgressChangedEventHandler progress, RunWorkerCompletedEventHandler completed)
        {
            nmdl3 = PreparePrediction(LOCALModels2nmdl(models), spc);
            // Set before the start so the worker does not see the calculation as finished.
            nmdl3.running = true;
            nmdl3.calculateLOCAL(spc);
            all = spc.ns;
            llist = new List<string[]>();
            ClearScreen();
            myRunningOutputLeft.Visibility = Visibility.Visible;
            RunningOutputGrid.Visibility = Visibility.Visible;
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += work;
            worker.ProgressChanged += progress;
            worker.RunWorkerCompleted += completed;
            worker.RunWorkerAsync(models);
        }

        /// <summary>
        /// The models to predict from one model list: with flag_all every model of the selected
        /// model's group, otherwise the selected models, in project order.
        /// </summary>
        private ObservableCollection<T> PredictionGroup<T>(DataGrid grid, IEnumerable<T> models, Func<T, string> group)
        {
            ObservableCollection<T> list = new ObservableCollection<T>();
            foreach (T m in models)
                if (flag_all ? group(m) == group((T)grid.SelectedItem) : grid.SelectedItems.Contains(m)) list.Add(m);
            return list;
        }

        /// <summary>
        /// Makes a prediction object ready for the spectra s: the standard arrays, the model step
        /// per slot, and with std_on_the_fly the transfer model from the spectra's instrument to a
        /// model's instrument (asked for when there are several).
        /// </summary>
        private PredictionNew PreparePrediction(PredictionNew p, Spectra s)
        {
            p.PrepareSTD(p.nc);
            for (int j = 0; j < p.nc; j++)
            {
                p.wi[j] = (p.ew[j] - p.sw[j]) / (p.nw[j] - 1);
                if (!std_on_the_fly || p.mn[j] == null || p.mn[j] == s.mn) continue;
                List<TModel> tmods = tmodels.Where(t => t.Sn == s.mn && t.Mn == p.mn[j] && (t.UID != null || EXPERT)).ToList();
                int sel = tmods.Count == 1 ? 0 : -1;
                if (tmods.Count > 1)
                {
                    Select window = new Select();
                    window.list = tmods;
                    window.mn = p.mn[j];
                    window.sn = s.mn;
                    window.AllBtn.Visibility = Visibility.Hidden;
                    window.Display();
                    if (window.ShowDialog() == true) sel = window.selected - 1;
                }
                if (sel > -1)
                {
                    p.TModel[j] = tmods[sel];
                    p.checksnmn(j, s, TModel2Nmdl(tmods[sel], p, j));
                }
            }
            return p;
        }

        /// <summary>
        /// The models of the one kind selected in the Val* lists (the whole group with flag_all)
        /// as a model set holding only them, for the prediction and validation starts.
        /// </summary>
        private ModelSet SelectedKindAsSet()
        {
            ModelSet ms = new ModelSet();
            if (ValPLSmodels.SelectedItem is PLSModel) ms.models = PredictionGroup(ValPLSmodels, plsmodels, m => m.Group);
            else if (ValLOCALmodels.SelectedItem is LOCALModel) ms.localmodels = PredictionGroup(ValLOCALmodels, localmodels, m => m.Group);
            else if (ValMLRmodels.SelectedItem is MLRModel) ms.mlrmodels = PredictionGroup(ValMLRmodels, mlrmodels, m => m.Group);
            else if (ValSVMmodels.SelectedItem is SVMModel) ms.svmmodels = PredictionGroup(ValSVMmodels, svmmodels, m => m.Group);
            else if (ValANNmodels.SelectedItem is ANNModel) ms.annmodels = PredictionGroup(ValANNmodels, annmodels, m => m.Group);
            else if (ValPCAmodels.SelectedItem is PCAModel) ms.pcamodels = PredictionGroup(ValPCAmodels, pcamodels, m => m.Group);
            else ms.damodels = PredictionGroup(ValDAmodels, damodels, m => m.Group);
            return ms;
        }

        /// <summary>
        /// The prediction protection: every model of the set that carries a key must pass
        /// checkLicense before it is used; the first that fails stops the run. PCA keys carry the
        /// first X mean as the model's mean. DA keys carry no mean, so checkLicense cannot read
        /// them and DA models are not checked here.
        /// </summary>
        private bool ModelsLicensed(ModelSet ms)
        {
            foreach (PLSModel m in ms.models) if (!string.IsNullOrEmpty(m.key) && checkLicense(m.Name, m.key, m.Ns, m.Mean) != 0) return false;
            foreach (MLRModel m in ms.mlrmodels) if (!string.IsNullOrEmpty(m.key) && checkLicense(m.Name, m.key, m.Ns, m.Mean) != 0) return false;
            foreach (LOCALModel m in ms.localmodels) if (!string.IsNullOrEmpty(m.key) && checkLicense(m.Name, m.key, m.Ns, m.Mean) != 0) return false;
            foreach (SVMModel m in ms.svmmodels) if (!string.IsNullOrEmpty(m.key) && checkLicense(m.Name, m.key, m.Ns, m.Mean) != 0) return false;
            foreach (ANNModel m in ms.annmodels ?? new ObservableCollection<ANNModel>()) if (!string.IsNullOrEmpty(m.key) && checkLicense(m.Name, m.key, m.Ns, m.Mean) != 0) return false;
            foreach (PCAModel m in ms.pcamodels) if (!string.IsNullOrEmpty(m.key) && checkLicense(m.Name, m.key, m.Ns, (float)m.XMean[0]) != 0) return false;
            return true;
        }
    }
}

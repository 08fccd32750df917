using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;

namespace GarteTix
{
    /// <summary>
    /// Validation start behind myValListBtn: the sample set selected in Valseries, which has
    /// reference values, is predicted with the selected model set or models, and every model
    /// whose constituent the set holds gets a Validation in newValidations.
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Validates the sample set selected in Valseries with a model set, or with the models of
        /// the one kind selected (the whole group with flag_all), or, with none selected, with the
        /// external models picked by OnRSelect. PLS, MLR, SVM and ANN models are
        /// validated at once; LOCAL models run in the background in worker22, whose completion
        /// adds their validations and shows all of them. DA models are validated first, into
        /// nmdl7, so their rows lead the list the DA sample list indexes nmdl7 by.
        /// </summary>
        private void OnValListSelect(object sender, RoutedEventArgs e)
        {
            ModelSet ms = Valmodels.SelectedItem as ModelSet;
            bool none = ms == null && ValPLSmodels.SelectedItem == null && ValLOCALmodels.SelectedItem == null && ValMLRmodels.SelectedItem == null
                && ValSVMmodels.SelectedItem == null && ValANNmodels.SelectedItem == null && ValDAmodels.SelectedItem == null;
            // With no model of the project selected, the Grams models or the script that OnRSelect
            // wrote to ValRModel.
            string[] files = ValRModel.Text.Split(';');
            string ext = Path.GetExtension(files[0]).ToLower();
            bool external = none && (ext == ".cal" || ext == ".r" || ext == ".py");
            if (Valseries.SelectedItem == null || (none && !external))
            {
                OnInformation("Please select a sample set and a model set or models.");
                return;
            }
            // Validation mode, as OnValShow sets it: myValFinish, myValOptions and myValDocument
            // act on it.
            vali = true;
            predi = false;
            network = false;
            spc = Serie2spc(Valseries.SelectedItem as Serie);
            stopped = false;
            // The DA detail view indexes by grid row, so a run starts with empty lists.
            newValidations = new ObservableCollection<Validation>();
            newvValidations = new ObservableCollection<Validation>();
            newSubValidations = new ObservableCollection<Validation>();
            if (external)
            {
                ValidateExternal(files, ext);
                return;
            }
            // Models of one kind are validated as a model set holding only them.
            if (ms == null) ms = SelectedKindAsSet();
            if (!ModelsLicensed(ms)) return;
            ObservableCollection<ANNModel> ann = ms.annmodels ?? new ObservableCollection<ANNModel>();
            List<string> names = new List<string>();
            string group = "";
            if (ms.damodels.Count > 0)
            {
                nmdl7 = PreparePrediction(DAModels2nmdl(ms.damodels), spc);
                nmdl7.calculateDA(spc);
                // CalculateValidation reads the assigned groups as plain predictions.
                float[][] pre = nmdl7.l_erg.Select(s => s.Select(r => r[0]).ToArray()).ToArray();
                group = "DA models in set '" + ms.damodels[0].Group + "'";
                for (int i = 0; i < ms.damodels.Count; i++)
                {
                    DAModel m = ms.damodels[i];
                    names.Add(m.Name);
                    string text = AddValidation(m, m.Name, m.UID, group, pre, i, 0);
                    if (text == null) continue;
                    m.Validated += text;
                    newValidations[newValidations.Count - 1].Model = new ValModel() { Name = m.Name, Type = "DA", Created = m.Created, Group = m.Group, UID = m.UID, Description = m.Description, Mn = m.Mn, Substitution = m.Substitution };
                }
            }
            if (ms.models.Count > 0)
            {
                nmdl = PreparePrediction(Models2nmdl(ms.models), spc);
                nmdl.calculate(spc);
                group = "PLS models in set '" + ms.models[0].Group + "'";
                for (int i = 0; i < ms.models.Count; i++)
                {
                    PLSModel m = ms.models[i];
                    names.Add(m.Name);
                    // nmdl.factor is the model's factor, counted from 1.
                    string text = AddValidation(m, m.Name, m.UID, group, nmdl, i, nmdl.factor[i] - 1);
                    if (text == null) continue;
                    m.Validated += text;
                    // The factor list: the model validated at each of its factors.
                    int index = ValConstituent(m.Name);
                    for (int k = 0; k < nmdl.fact[i]; k++)
                    {
                        Validation v = new Validation();
                        if (CalculateValidation(v, (Valseries.SelectedItem as Serie).samples, index, i, nmdl, k, m, null) == null) continue;
                        v.Position = newValidations.Count;
                        v.SampleSet = Valseries.SelectedItem as Serie;
                        v.Serie = v.SampleSet.Name;
                        v.Name = m.Name;
                        v.Factors = k + 1;
                        v.Selected = k + 1 == nmdl.factor[i];
                        newvValidations.Add(v);
                    }
                }
            }
            if (ms.mlrmodels.Count > 0)
            {
                nmdl2 = PreparePrediction(MLRModels2nmdl(ms.mlrmodels), spc);
                nmdl2.calculateMLR(spc);
                group = "MLR models in set '" + ms.mlrmodels[0].Group + "'";
                for (int i = 0; i < ms.mlrmodels.Count; i++)
                {
                    MLRModel m = ms.mlrmodels[i];
                    names.Add(m.Name);
                    string text = AddValidation(m, m.Name, m.UID, group, nmdl2, i, m.Factor - 1);
                    if (text != null) m.Validated += text;
                }
            }
            if (ms.svmmodels.Count > 0)
            {
                nmdl4 = PreparePrediction(SVMModels2nmdl(ms.svmmodels), spc);
                nmdl4.calculateSVM(spc);
                group = "SVM models in set '" + ms.svmmodels[0].Group + "'";
                for (int i = 0; i < ms.svmmodels.Count; i++)
                {
                    SVMModel m = ms.svmmodels[i];
                    names.Add(m.Name);
                    string text = AddValidation(m, m.Name, m.UID, group, nmdl4, i, 0);
                    if (text != null) m.Validated += text;
                }
            }
            if (ann.Count > 0)
            {
                nmdl6 = PreparePrediction(ANNModels2nmdl(ann), spc);
                nmdl6.calculateANN(spc);
                group = "ANN models in set '" + ann[0].Group + "'";
                for (int i = 0; i < ann.Count; i++)
                {
                    ANNModel m = ann[i];
                    names.Add(m.Name);
                    string text = AddValidation(m, m.Name, m.UID, group, nmdl6, i, 0);
                    if (text != null) m.Validated += text;
                }
            }
            if (ms.localmodels.Count > 0)
                RunLOCAL(ms.localmodels, worker22_DoWork, worker22_ProgressChanged, worker22_RunWorkerCompleted);
            else
                ShowNewValidations(names, group);
        }

        /// <summary>
        /// Validates the Grams .cal models or the one R or Python script picked by OnRSelect. A .cal
        /// model is read as the model import reads it and predicted as a PLS model; its validation
        /// carries the file name. A script gets the spectra as nsamples, range and samples and sets
        /// name, the constituent it predicts, and prediction, one value per sample
        /// (PredictionNew.calculateScript). R scripts need an R engine, as the pretreatment scripts do.
        /// </summary>
        private void ValidateExternal(string[] files, string ext)
        {
            List<string> names = new List<string>();
            string group = "from file";
            if (ext == ".cal")
            {
                foreach (string file in files)
                {
                    PLSModel m = ReadCalModel(file);
                    if (m == null) continue;
                    names.Add(m.Name);
                    nmdl = PreparePrediction(Models2nmdl(new ObservableCollection<PLSModel> { m }), spc);
                    nmdl.calculate(spc);
                    AddValidation(file, m.Name, "", group, nmdl, 0, nmdl.factor[0] - 1);
                }
            }
            else if (ext == ".r" && Rengine == null)
            {
                MessageBox.Show("R needs to be installed");
                return;
            }
            else
            {
                try
                {
                    PredictionNew script = new PredictionNew();
                    string name;
                    if (ext == ".py") name = script.calculateScript(spc, pyEngine, files[0]);
                    else
                    {
                        string res = "";
                        for (int i = 0; i < spc.ns; i++)
                            for (int j = 0; j < spc.nw; j++)
                                res += spc.l_spect[i, j].ToString().Replace(",", ".") + ",";
                        Rengine.Evaluate("nsamples <- " + spc.ns);
                        Rengine.Evaluate("range <- c(" + (spc.sw + "").Replace(",", ".") + "," + (spc.ew + "").Replace(",", ".") + "," + spc.nw + ")");
                        Rengine.Evaluate("samples <- matrix(c(" + res.TrimEnd(',') + "), nrow = nsamples, byrow = TRUE)");
                        Rengine.Evaluate("source('" + files[0].Replace("\\", "/").Replace("'", "\\'") + "')");
                        name = Rengine.GetSymbol("name").AsCharacter().ToArray()[0];
                        RDotNet.NumericVector p = Rengine.GetSymbol("prediction").AsNumeric();
                        script.l_erg = new float[spc.ns][][];
                        for (int i = 0; i < spc.ns; i++) script.l_erg[i] = new[] { new[] { (float)p[i] } };
                    }
                    names.Add(name);
                    float[][] pre = script.l_erg.Select(s => s.Select(r => r[0]).ToArray()).ToArray();
                    if (AddValidation(files[0], name, "", group, pre, 0, 0) != null)
                        newValidations[newValidations.Count - 1].Model = new ValModel() { Name = files[0], Type = ext == ".py" ? "Python" : "R", Created = DateTime.Now, Group = group, UID = "", Description = "", Mn = "" };
                }
                catch (Exception ex)
                {
                    WriteErrorLog(ex.Message + "\n\n" + ex.StackTrace);
                    OnInformation("The script failed: " + ex.Message);
                    return;
                }
            }
            ShowNewValidations(names, group);
        }

        /// <summary>
        /// Validates model i of the prediction pre against the matching constituent of the
        /// selected sample set, as worker22_RunWorkerCompleted does for a LOCAL model: the
        /// validation goes to newValidations with a history entry, and with more than one sample
        /// Id a validation per Id goes to newSubValidations. Returns the text to append to the
        /// model's Validated, or null when no constituent matches or the statistics fail.
        /// </summary>
        private string AddValidation(object model, string name, string uid, string group, object pre, int i, int factor)
        {
            Serie serie = Valseries.SelectedItem as Serie;
            int index = ValConstituent(name);
            wns = spc.ns;
            Validation validation = new Validation();
            validation.Group = group;
            if (index < 0 || CalculateValidation(validation, serie.samples, index, i, pre, factor, model, null) == null) return null;
            validation.SampleSet = serie;
            validation.Serie = serie.Name;
            validation.Name = name;
            validation.Position = newValidations.Count + 1;
            history.Add(new Message(name, uid, serie.Name, "validated model " + name + " with serie " + serie.Name, key[0] + "." + key[1], Environment.UserName));
            newValidations.Add(validation);
            HashSet<string> subsets = new HashSet<string>(serie.samples.Select(s => s.Id));
            if (subsets.Count > 1)
            {
                foreach (string id in subsets)
                {
                    Validation validation2 = new Validation();
                    if (CalculateValidation(validation2, serie.samples, index, i, pre, factor, model, id) == null) continue;
                    // The sub-validation takes the position of its parent row.
                    validation2.Position = newValidations.Count;
                    validation2.Name = name;
                    validation2.Serie = serie.Name;
                    validation2.Group = id;
                    newSubValidations.Add(validation2);
                }
            }
            return " " + serie.Name + " (n=" + validation.Ns.ToString() + ", RMSEP=" + Math.Round(validation.RMSEP, 2).ToString() + ")\n";
        }

        /// <summary>
        /// The constituent of spc that a model name matches, or -1, with the rules of
        /// worker22_RunWorkerCompleted: the last match wins; case is ignored with NotCaseSensitive,
        /// and the letter-pair substitutions apply with PETER.
        /// </summary>
        private int ValConstituent(string name)
        {
            int index = -1;
            for (int j = 0; j < spc.nc; j++)
            {
                string c = spc.const_name[j].ToLower();
                string n = name.ToLower();
                if (spc.const_name[j] == name) index = j;
                else if (c == n && NotCaseSensitive) index = j;
                else if (PETER && (c.Replace('x', 'c') == n.Replace('x', 'c') || c.Replace("tm", "dm") == n.Replace("tm", "dm") || c.Replace("xs", "st") == n.Replace("xs", "st")
                    || c.Replace("xz", "su") == n.Replace("xz", "su") || c.Replace("gb", "gp") == n.Replace("gb", "gp"))) index = j;
            }
            return index;
        }

        /// <summary>
        /// Shows newValidations, or, when no model matched a constituent, the constituent names of
        /// the sample set beside the model names; the validation starts and
        /// worker22_RunWorkerCompleted close with it.
        /// </summary>
        private void ShowNewValidations(List<string> names, string group)
        {
            ClearScreen();
            // When no model found a matching constituent, the sample-set names and model names
            // are listed side by side so the mismatch can be seen. The list is as long as the
            // longer of the two name lists.
            if (newValidations.Count == 0)
            {
                string str = "Sample set\tmodel set\r\n";
                str = str + spc.fileid + "\t\t" + group + "\r\n\r\n";
                for (var i = 0; i < Math.Max(spc.nc, names.Count); i++)
                {
                    if (i < spc.nc) str = str + spc.const_name[i] + "\t\t";
                    else str += "\t\t";
                    if (i < names.Count) str = str + names[i] + "\r\n";
                    else str += "\r\n";
                }

                OnInformation("No matching constituent names: \r\n\r\n" + str);
            }
            else
            {
                myNewValidationData.AutoGenerateColumns = false;
                myNewValidationData.ItemsSource = newValidations;
                myNewValidationData.SelectedIndex = 0;
                // A sig_level of exactly 1 selects ISI-style fixed limits. Any other positive
                // value selects styles for t and chi tests. A value of zero or below leaves
                // the column styles unchanged.
                if (sig_level == 1d)
                {
                    myNewValidationData.Columns[4].CellStyle = newCellStyleISI("ISIt_bias", 0.55d);
                    myNewValidationData.Columns[5].CellStyle = newCellStyleISI("ISIchi_SEP", 1.29d);
                } 
                else if (sig_level > 0d)
                {
                    myNewValidationData.Columns[4].CellStyle = newCellStyletVal("t_bias");
                    myNewValidationData.Columns[5].CellStyle = newCellStylechi("chi_SEP");
                    myNewValidationData.Columns[6].CellStyle = newCellStyletVal("t_Slope");
                    myNewValidationData.Columns[7].CellStyle = newCellStylechi("chi_SE");
                }



                // A c0 width of zero means the layout has not been measured yet, so a fixed
                // width of 950 is used.
                if (c0.ActualWidth == 0)
                    myNewValidationData.Width = 950;
                else myNewValidationData.Width = c2.ActualWidth - 10;

                myValListData.ItemsSource = null;
                myValListData.Height = ActualHeight - myNewValidationData.ActualHeight - 60;
                myNewValidationData.SelectedIndex = 0;

                myValidationOutput.Visibility = Visibility.Visible;
                myNewValidationData.Visibility = Visibility.Visible;
                myValidation2D.Visibility = Visibility.Hidden;
                myValidation3D.Visibility = Visibility.Hidden;
                myValidationInput.Visibility = Visibility.Hidden;
                if (c0.ActualWidth == 0)
                    myNewValidationData.Width = 950;
                else myNewValidationData.Width = c2.ActualWidth - 10;
                OnValListShow();

                OnValPlotShow();
                var cm = FindResource("ValDataCM") as ContextMenu;
                // The seventh item of the ValDataCM context menu is enabled once there are
                // validation results.
                var mi = cm.Items[6] as MenuItem;
                mi.IsEnabled = true;
            }

            myValFinish.IsEnabled = true;
            myValOptions.IsEnabled = true;
            myValDocument.IsEnabled = true;
            myTC_ValidationOutputLeft.Visibility = Visibility.Visible;
        }
    }
}

/*
 * Imports calibration models into the open project from the file chosen in an open-file dialog.
 * OnModelFileOpen picks the import path from the extension of the first selected file. EQA files,
 * with their optional .pca and .lib companions, are read through a PredictionOld instance (mdl)
 * and turned into PLSModel and PCAModel objects. CAL files are read through a PredictionNew
 * instance (nmdl) by ReadCalModel, and the serialized model and model-set files are deserialized
 * and appended to the project collections. Afterwards the handler sets the Validation and
 * Prediction buttons from the series and model counts and calls OnProjectRead, except where an
 * unreadable file returns early.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Speech.Synthesis;
using Microsoft.Win32;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.Controls;


namespace GarteTix
{
    public partial class MainWindow : MetroWindow
    {
        // Open calibration model files
        private void OnModelFileOpen(object sender, RoutedEventArgs e)
        {

            // Clears the screen before the dialog opens, so a cancelled dialog still leaves the
            // screen cleared.
            ClearScreen();
            try
            {
                // myModelData is checked for null on each use because the handler reaches this
                // grid before it may have been created.
                if (myModelData != null) myModelData.Visibility = Visibility.Visible;
                if (plsmodels.Count > 0)
                {
                    if (myModelData != null) myModelData.Visibility = Visibility.Visible;
                }

                // Configure open file dialog box
                OpenFileDialog dlg = new OpenFileDialog();
                // Each label|pattern pair is one entry in the dialog's type list, and FilterIndex
                // counts these pairs from 1. The first pair is the combined list that other
                // senders keep by default. Entries 2 to 8 are the model set, PLS, MLR, SVM, LOCAL,
                // ANN and PCA files.
                dlg.Filter = "Model Files|*.models;*.models-enc;*.PLSmodels;*.PLSmodels-enc;*.MLRmodels;*.MLRmodels-enc;*.SVMmodels;*.SVMmodels-enc;*.LOCALmodels;*.LOCALmodels-enc;*.ANNmodels;*.ANNmodels-enc;*.PCAmodels;*.PCAmodels-enc*.eqa;*.cal|Alligator Model Sets|*.models;*.models-enc|Alligator PLS Model Files|*.PLSmodels;*.PLSmodels-enc|Alligator MLR Model Files|*.MLRmodels;*.MLRmodels-enc|Alligator SVM Model Files|*.SVMmodels;*.SVMmodels-enc|Alligator LOCAL Model Files|*.LOCALmodels;*.LOCALmodels-enc|Alligator ANN Model Files|*.ANNmodels;*.ANNmodels-enc|Alligator PCA Model Files|*.PCAmodels;*.PCAmodels-enc|ISI Model Files|*.eqa;*.pca|GRAMS Model Files|*.cal|All Files|*.*";
                // The dialog starts in the folder held in pathname. CheckFileExists makes the
                // dialog itself reject names of files that do not exist.
                dlg.InitialDirectory = pathname;
                dlg.CheckFileExists = true;
                // Multiselect lets the user choose several files, but only the .cal and .cpf
                // branches walk dlg.FileNames. Every other branch uses dlg.FileName alone and
                // warns when more were chosen.
                dlg.Multiselect = true;

                // The sender is compared by reference with each import menu item, so the dialog
                // opens on the matching file type. For example, ImportMLRModel selects entry 4,
                // the MLR pair. Any other sender keeps index 1, the combined list.
                if (sender == ImportModelset) dlg.FilterIndex = 2;
                else if (sender == ImportModel) dlg.FilterIndex = 3;
                else if (sender == ImportMLRModel) dlg.FilterIndex = 4;
                else if (sender == ImportSVMModel) dlg.FilterIndex = 5;
                else if (sender == ImportLOCALModel) dlg.FilterIndex = 6;
                else if (sender == ImportANNModel) dlg.FilterIndex = 7;
                else if (sender == ImportPCAModel) dlg.FilterIndex = 8;


                // Show open file dialog box
                bool? result = dlg.ShowDialog();

                

                // Process open file dialog box results 
                if (result == true)
                {

                    // Splits the first selected path at its last backslash. For D:\cal\wheat.eqa,
                    // eqaname becomes wheat.eqa and patheqaname becomes D:\cal. The LOCAL branch
                    // later uses patheqaname to find the .spectra files.
                    eqaname = dlg.FileName.Substring(dlg.FileName.LastIndexOf('\\') + 1);
                    patheqaname = dlg.FileName.Substring(0, dlg.FileName.LastIndexOf('\\'));


                    // The branch is picked from the lowercased name of the first selected file, so
                    // .EQA and .eqa take the same path.
                    if (dlg.FileName.ToLower().EndsWith(".eqa"))
                    {

                        // A fresh reader is made for each import, so nothing is kept from a
                        // previous file. The zeroing flag is copied from the checkbox before
                        // reading so the reader sees it.
                        mdl = new PredictionOld();
                        if (myZeroing.IsChecked.GetValueOrDefault()) mdl.zeroing = true;
                        // The warning is shown and then processing goes on with the first file
                        // only.
                        if (dlg.FileNames.Length > 1) MessageBox.Show("Only the file: " + dlg.FileName + " will be processed.\nMultiple selection not supported for the ISI EQA file format.");
                        // readEQA reports failure with a negative result. In that case no model is
                        // built and only a warning is shown.
                        int whatres = mdl.readEQA(dlg.FileName);
                        if (whatres < 0)
                        {
                            OnWarning("Error reading model file: " + dlg.FileName);
                        }
                        else
                        {
                            // wnw takes the wavelength count of the equation file. It is replaced
                            // by fullwave if a .lib companion is read later.
                            wnw = mdl.nw;

                            // One PLSModel is made for each constituent in the file. Index i
                            // selects that constituent's entries in the reader's per-constituent
                            // arrays, while Sw, Ew, Nw and Mn are shared by all of them.
                            for (int i = 0; i < mdl.nc; i++)
                            {
                                var newplsm = new PLSModel();
                                newplsm.Sw = mdl.sw;
                                newplsm.Ew = mdl.ew;
                                newplsm.Nw = mdl.nw;
                                newplsm.Mn = mdl.mn;
                                // The group is the file name without its extension. For wheat.eqa
                                // it is wheat. Replace is case-sensitive, so an uppercase .EQA
                                // extension would stay in the group name.
                                newplsm.Group = eqaname.Replace(".eqa", "");
                                // Position is 1-based and comes from the count in plsmodels at the
                                // moment each model is made.
                                newplsm.Position = plsmodels.Count + 1;

                                newplsm.Name = mdl.nameeqa[i];
                                newplsm.Ns = mdl.eqa_ns[i];
                                newplsm.Mean = mdl.eqa_mean[i];
                                newplsm.Factor = mdl.fact[i];
                                newplsm.Cvg = mdl.cvg[i];
                                newplsm.Sec = mdl.eqa_sec[i];
                                newplsm.Rmsecv = mdl.eqa_secv[i];

                                newplsm.Sd = mdl.eqa_sd[i];
                                newplsm.R2c = mdl.eqa_r2[i];
                                newplsm.R2 = mdl.eqa_r2cv[i];

                                newplsm.OutlierPasses = mdl.outlp[i];
                                newplsm.TOutlier = mdl.toutl[i];
                                newplsm.HOutlier = mdl.houtl[i];
                                newplsm.Eqa_nw = mdl.eqa_nw[i];


                                newplsm.Scatter = mdl.scatt[i];
                                // Maps the scatter code 0 to 6 onto a display label. Any other
                                // code leaves ScatterDesc at its default.
                                if (newplsm.Scatter == 0) newplsm.ScatterDesc = " - ";
                                else if (newplsm.Scatter == 1) newplsm.ScatterDesc = "SNV detrend ";
                                else if (newplsm.Scatter == 2) newplsm.ScatterDesc = "SNV ";
                                else if (newplsm.Scatter == 3) newplsm.ScatterDesc = "detrend ";
                                else if (newplsm.Scatter == 4) newplsm.ScatterDesc = "MSC ";
                                else if (newplsm.Scatter == 5) newplsm.ScatterDesc = "EMSC ";
                                else if (newplsm.Scatter == 6) newplsm.ScatterDesc = "Continuum removal ";

                                // Holds the single factor entry that is filled and attached below.
                                PLSFactor maxfactor;


                                // The four derivative settings are copied into Der and also joined
                                // into a label. For settings 1, 4, 4, 1 the label reads "ISI
                                // 1,4,4,1".
                                for (int j = 0; j < 4; j++)
                                {
                                    newplsm.Der[j] = mdl.der[i, j];
                                }
                                newplsm.Derivative = "ISI " + mdl.der[i, 0].ToString() + "," + mdl.der[i, 1].ToString() + "," + mdl.der[i, 2].ToString() + "," + mdl.der[i, 3].ToString();

                                for (int j = 0; j < mdl.nw; j++)
                                {
                                    // Copies the constituent's mean spectrum, one value per
                                    // wavelength, across all nw points.
                                    newplsm.Mscmean[j] = mdl.mscmean[i, j];
                                }
                                for (int j = 0; j < mdl.nw; j++)
                                {
                                    // The reader keeps one character per wavelength. Any character
                                    // other than '0' switches that wavelength on (1), and the
                                    // others keep Oi's default.
                                    if (mdl.oi[i, j] != '0') newplsm.Oi[j] = 1;
                                }
                                newplsm.Owner = "";
                                newplsm.Source = "import from ISI EQA file: " + eqaname;
                                // Adds i milliseconds to the file's timestamp, so constituents
                                // from one file get distinct creation times in file order. For
                                // example, three constituents get Dt, Dt+1 ms and Dt+2 ms.
                                newplsm.Created = mdl.Dt.AddMilliseconds(i);
                                newplsm.xUnit = "nm";
                                newplsm.yUnit = "absorbance";
                                newplsm.Unit = "%";
                                // Range holds six values: the start wavelength three times
                                // followed by the end wavelength three times.
                                newplsm.Range = new float[] { mdl.sw, mdl.sw, mdl.sw, mdl.ew, mdl.ew, mdl.ew };
                                // Rf relates the model's full wavelength count to the number of
                                // points the equation itself uses.
                                newplsm.Rf = newplsm.Nw / newplsm.Eqa_nw;
                                newplsm.RepeatSet = mdl.repfile[i];
                                newplsm.RFactor = 1;

                                // The equation keeps only its final factor count. That count
                                // becomes the model's one factor, marked Selected so it is the
                                // active one. It carries the statistics and the intercept b0.
                                maxfactor = new PLSFactor();
                                maxfactor.Selected = true;
                                maxfactor.Sec = mdl.eqa_sec[i];
                                maxfactor.R2c = mdl.eqa_r2[i];
                                maxfactor.Rmsecv = mdl.eqa_secv[i];
                                maxfactor.R2 = mdl.eqa_r2cv[i];
                                maxfactor.Fac = mdl.fact[i];
                                maxfactor.B0 = mdl.b0[i];
                                // Copies the regression coefficients, one per equation wavelength.
                                // This runs over eqa_nw[i] points, not over nw.
                                for (int w = 0; w < mdl.eqa_nw[i]; w++)
                                {
                                    maxfactor.B[w] = mdl.bs[i, w];

                                }
                                newplsm.factors.Add(maxfactor);
                                // Each model is added to the first project's PLS collection as
                                // soon as it is complete. A later exception therefore leaves the
                                // models already built in place.
                                projects.ElementAt(0).plsmodels.Add(newplsm);


                            }
                            // Binds the PLS grid to plsmodels with the XAML-defined columns
                            // instead of generated ones.
                            if (myModelData != null) myModelData.AutoGenerateColumns = false;
                            if (myModelData != null) myModelData.ItemsSource = plsmodels;
                            // The PCA companion is looked up under the same base name with a .pca
                            // extension. Since the path is lowercased, the lookup relies on the
                            // file system ignoring case.
                            string pcafile = dlg.FileName.ToLower().Replace(".eqa", ".pca");
                            if (System.IO.File.Exists(dlg.FileName.ToLower().Replace(".eqa", ".pca")))
                            {
                                // readPCA fills the reader's PCA fields. On failure only a warning
                                // is shown, and no PCA model is made.
                                whatres = mdl.readPCA(dlg.FileName.ToLower().Replace(".eqa", ".pca"));
                                if (whatres < 0)
                                {
                                    OnWarning("Error reading PCA model");
                                }
                                else
                                {
                                    // An optional .lib file with the same base name supplies the
                                    // library samples, constituent names and scores. When it
                                    // reads, wnw takes the full wavelength count.
                                    if (System.IO.File.Exists(dlg.FileName.ToLower().Replace(".eqa", ".lib")))
                                    {
                                        whatres = mdl.readLIB(dlg.FileName.ToLower().Replace(".eqa", ".lib"));
                                        if (whatres < 0)
                                        {
                                            OnWarning("Error reading LIB model");
                                        }
                                        else
                                        {
                                            wnw = mdl.fullwave;
                                        }

                                    }

                                    // Builds one PCAModel for the whole file. Its name and group
                                    // are the file name without .eqa.
                                    var pcamodel = new PCAModel();
                                    pcamodel.Name = eqaname.Replace(".eqa", "");
                                    pcamodel.Group = eqaname.Replace(".eqa", "");
                                    pcamodel.Sw = mdl.swp;
                                    pcamodel.Ew = mdl.ewp;
                                    pcamodel.Nw = mdl.fullwave;
                                    pcamodel.Eqa_nw = mdl.nw_pca;
                                    pcamodel.Ns = mdl.pcasamples;
                                    pcamodel.Mn = mdl.mnp;
                                    pcamodel.xUnit = "nm";
                                    pcamodel.yUnit = "absorbance";
                                    pcamodel.Position = pcamodels.Count + 1;
                                    pcamodel.Ns = mdl.pcasamples;
                                    pcamodel.Factor = mdl.pcafactor;

                                    pcamodel.Scatter = mdl.pcascatt;
                                    // Rf for the PCA model is the same ratio, fullwave over the
                                    // PCA equation's point count.
                                    pcamodel.Rf = pcamodel.Nw / pcamodel.Eqa_nw;

                                    // The same four-setting derivative copy and label as for the
                                    // PLS models, here taken from the PCA settings.
                                    for (int t = 0; t < 4; t++)
                                    {
                                        pcamodel.Der[t] = mdl.derpca[t];
                                    }
                                    pcamodel.Derivative = "ISI " + mdl.derpca[0].ToString() + "," + mdl.derpca[1].ToString() + "," + mdl.derpca[2].ToString() + "," + mdl.derpca[3].ToString();
                                    // The mean spectrum is copied only for scatter code 4, which
                                    // the label table above calls MSC.
                                    if (pcamodel.Scatter == 4)
                                    {
                                        for (int j = 0; j < mdl.fullwave; j++)
                                        {
                                            pcamodel.Mscmean[j] = mdl.pcamscmean[j];
                                        }
                                    }
                                    // Unlike the PLS loop, this loop writes both 1 and 0, so every
                                    // one of the fullwave flags is set.
                                    for (int j = 0; j < mdl.fullwave; j++)
                                    {
                                        if (mdl.pcaoi[j] != '0') pcamodel.Oi[j] = 1;
                                        else pcamodel.Oi[j] = 0;
                                    }
                                    pcamodel.Factor = mdl.pcafactor;
                                    // Adds one PCASample per library sample, numbered from 1. Each
                                    // sample carries one lab value per constituent, and its time
                                    // is stamped as the moment of import.
                                    for (int i = 0; i < mdl.libsamples; i++)
                                    {
                                        PCASample pcaSample = new PCASample();
                                        pcaSample.Position = i + 1;
                                        pcaSample.Name = mdl.l_samplename[i];
                                        pcaSample.Id = mdl.l_sampleid[i];
                                        pcaSample.DateTime = DateTime.Now;
                                        pcaSample.Labs = new double[mdl.nc];
                                        for (int j = 0; j < mdl.nc; j++)
                                        {
                                            pcaSample.Labs[j] = mdl.l_lab[i, j];
                                        }

                                        pcamodel.samples.Add(pcaSample);
                                    }
                                    for (int i = 0; i < mdl.nc; i++)
                                    {
                                        // A constituent is added only when const_name exists and
                                        // has an entry for index i. A missing or short name list
                                        // therefore gives fewer constituents than nc.
                                        if (mdl.const_name != null && mdl.const_name.Length > i)
                                        {
                                            Constituent constituent = new Constituent();
                                            constituent.Pos = i + 1;
                                            constituent.Name = mdl.const_name[i];
                                            constituent.Unit = "%";
                                            pcamodel.constituents.Add(constituent);
                                        }

                                    }
                                    // Adds one PCAFactor per factor, numbered from 1. Weights are
                                    // copied across pcawave points.
                                    for (int i = 0; i < mdl.pcafactor; i++)
                                    {
                                        PCAFactor ferm = new PCAFactor();
                                        ferm.Scores = new double[mdl.libsamples];
                                        ferm.Factor = i + 1;
                                        ferm.Position = i + 1;
                                        for (int j = 0; j < mdl.pcawave; j++)
                                        {
                                            ferm.Weights[j] = mdl.weights[i, j];
                                        }

                                        // Only the last factor is marked Selected. With pcafactor
                                        // 5, the factor at index 4, shown as factor 5, is
                                        // selected.
                                        if (mdl.pcafactor - 1 == i) ferm.Selected = true;
                                        if (i < mdl.pcafactor)
                                        {
                                            // Row 0 of r supplies the eigenvalue and row 1 the sd
                                            // for factor i.
                                            ferm.Eigenvalue = mdl.r[0, i];
                                            ferm.Sd = mdl.r[1, i];
                                        }
                                        for (int j = 0; j < mdl.libsamples; j++)
                                        {
                                            // libscores is indexed by sample and then factor. This
                                            // loop turns it into a per-factor array of scores, one
                                            // for each library sample.
                                            ferm.Scores[j] = mdl.libscores[j, i];
                                        }
                                        pcamodel.factors.Add(ferm);
                                    }
                                    pcamodel.Owner = "";
                                    // UID is left null, while the CAL path below sets it to an
                                    // empty string.
                                    pcamodel.UID = null;
                                    projects.ElementAt(0).pcamodels.Add(pcamodel);
                                }
                            }
                            else OnWarning("No PCA model in " + pcafile);


                        }

                    }
                    else if (dlg.FileName.ToLower().EndsWith(".pca"))
                    {
                        // A .pca file chosen on its own is read with the same steps as the EQA
                        // companion, but without any PLS models.
                        mdl = new PredictionOld();
                        if (myZeroing.IsChecked.GetValueOrDefault()) mdl.zeroing = true;
                        if (dlg.FileNames.Length > 1) MessageBox.Show("Only the file: " + dlg.FileName + " will be processed.\nMultiple selection not supported for the ISI file format.");

                        // pcafile is used only in the warning text. Because this path already ends
                        // in .pca, it is the selected path lowercased.
                        string pcafile = dlg.FileName.ToLower().Replace(".eqa", ".pca");
                        // The file check and readPCA both use the lowercased path.
                        if (System.IO.File.Exists(dlg.FileName.ToLower()))
                        {
                            int whatres = mdl.readPCA(dlg.FileName.ToLower());
                            if (whatres < 0)
                            {
                                OnWarning("Error reading PCA model");
                            }
                            else
                            {
                                // wnw is set from the PCA file first and set again if the .lib
                                // file reads.
                                wnw = mdl.fullwave;
                                if (System.IO.File.Exists(dlg.FileName.ToLower().Replace(".pca", ".lib")))
                                {
                                    whatres = mdl.readLIB(dlg.FileName.ToLower().Replace(".pca", ".lib"));
                                    if (whatres < 0)
                                    {
                                        OnWarning("Error reading LIB model");
                                    }
                                    else
                                    {
                                        wnw = mdl.fullwave;
                                    }

                                }

                                var pcamodel = new PCAModel();
                                // The name is the lowercased path without .pca, cut after the last
                                // separator. The separator is found in the original path with
                                // backslashes turned into slashes, and both strings have the same
                                // length, so the index lines up. For D:\cal\Wheat.pca the name is
                                // wheat.
                                pcamodel.Name = dlg.FileName.ToLower().Replace(".pca", "").Substring(dlg.FileName.Replace("\\", "/").LastIndexOf("/") + 1);
                                pcamodel.Group = dlg.FileName.ToLower().Replace(".pca", "").Substring(dlg.FileName.Replace("\\", "/").LastIndexOf("/") + 1);
                                pcamodel.Sw = mdl.swp;
                                pcamodel.Ew = mdl.ewp;
                                pcamodel.Nw = mdl.fullwave;
                                pcamodel.Eqa_nw = mdl.nw_pca;
                                pcamodel.Ns = mdl.pcasamples;
                                pcamodel.Mn = mdl.mnp;
                                pcamodel.xUnit = "nm";
                                pcamodel.yUnit = "absorbance";
                                pcamodel.Position = pcamodels.Count + 1;
                                pcamodel.Ns = mdl.pcasamples;
                                pcamodel.Factor = mdl.pcafactor;
                                // Cvg is set to 0 here, while the EQA companion path leaves it at
                                // its default.
                                pcamodel.Cvg = 0;
                                pcamodel.Scatter = mdl.pcascatt;
                                pcamodel.Rf = pcamodel.Nw / pcamodel.Eqa_nw;

                                for (int t = 0; t < 4; t++)
                                {
                                    pcamodel.Der[t] = mdl.derpca[t];
                                }
                                pcamodel.Derivative = "ISI " + mdl.derpca[0].ToString() + "," + mdl.derpca[1].ToString() + "," + mdl.derpca[2].ToString() + "," + mdl.derpca[3].ToString();
                                // As in the EQA path, the mean spectrum is copied only for scatter
                                // code 4.
                                if (pcamodel.Scatter == 4)
                                {
                                    for (int j = 0; j < mdl.fullwave; j++)
                                    {
                                        pcamodel.Mscmean[j] = mdl.pcamscmean[j];
                                    }
                                }
                                for (int j = 0; j < mdl.fullwave; j++)
                                {
                                    if (mdl.pcaoi[j] != '0') pcamodel.Oi[j] = 1;
                                    else pcamodel.Oi[j] = 0;
                                }
                                pcamodel.Factor = mdl.pcafactor;
                                for (int i = 0; i < mdl.libsamples; i++)
                                {
                                    PCASample pcaSample = new PCASample();
                                    pcaSample.Position = i + 1;
                                    pcaSample.Name = mdl.l_samplename[i];
                                    pcaSample.Id = mdl.l_sampleid[i];
                                    pcaSample.DateTime = DateTime.Now;
                                    pcaSample.Labs = new double[mdl.nc];
                                    for (int j = 0; j < mdl.nc; j++)
                                    {
                                        pcaSample.Labs[j] = mdl.l_lab[i, j];
                                    }

                                    pcamodel.samples.Add(pcaSample);
                                }
                                for (int i = 0; i < mdl.nc; i++)
                                {
                                    if (mdl.const_name != null && mdl.const_name.Length > i)
                                    {
                                        Constituent fitm = new Constituent();
                                        fitm.Pos = i + 1;
                                        fitm.Name = mdl.const_name[i];
                                        fitm.Unit = "%";
                                        pcamodel.constituents.Add(fitm);
                                    }

                                }
                                // Same factor build as the EQA companion path: the last factor is
                                // selected, eigenvalue and sd come from r, and scores come from
                                // libscores.
                                for (int i = 0; i < mdl.pcafactor; i++)
                                {
                                    PCAFactor spid = new PCAFactor();
                                    spid.Scores = new double[mdl.libsamples];
                                    spid.Factor = i + 1;
                                    spid.Position = i + 1;
                                    for (int j = 0; j < mdl.pcawave; j++)
                                    {
                                        spid.Weights[j] = mdl.weights[i, j];
                                    }

                                    if (mdl.pcafactor - 1 == i) spid.Selected = true;
                                    if (i < mdl.pcafactor)
                                    {
                                        spid.Eigenvalue = mdl.r[0, i];
                                        spid.Sd = mdl.r[1, i];
                                    }
                                    for (int j = 0; j < mdl.libsamples; j++)
                                    {
                                        spid.Scores[j] = mdl.libscores[j, i];
                                    }
                                    pcamodel.factors.Add(spid);
                                }
                                pcamodel.Owner = "";
                                pcamodel.UID = null;
                                // This path stamps the PCA model with the current time. The EQA
                                // companion path leaves Created unset.
                                pcamodel.Created = DateTime.Now;
                                projects.ElementAt(0).pcamodels.Add(pcamodel);
                            }
                        }
                        else OnWarning("No PCA model in " + pcafile);

                    }
                    //  PLS MODELS
                    else if (dlg.FileName.ToLower().EndsWith(".plsmodels") || dlg.FileName.ToLower().EndsWith(".plsmodels-enc"))
                    {

                        // Serialized PLS model files, plain or with the -enc suffix, are read
                        // through DeSerializeObject.
                        if (dlg.FileNames.Length > 1) MessageBox.Show("Only the file: " + dlg.FileName + " will be processed.\nMultiple selection not supported for the Alligator plsmodels file format.");
                        // The result is cast to the PLS collection type. A result of another type
                        // throws InvalidCastException, which the catch below handles.
                        ObservableCollection<PLSModel> plsm = (ObservableCollection<PLSModel>)DeSerializeObject(dlg.FileName, plsmodels);
                        if (plsm == null)
                        {
                            MessageBox.Show("Corrupted file: " + dlg.FileName);
                            // Returning here exits inside the try, so the button updates and
                            // OnProjectRead at the end of the handler do not run for a corrupted
                            // file.
                            return;
                        }

                        ObservableCollection<PLSModel> plsallimport = new ObservableCollection<PLSModel>();
                        for (int i = 0; i < plsm.Count; i++)
                        {
                            // Each deserialized model is appended in file order to the current
                            // project's PLS collection.
                            project.plsmodels.Add(plsm.ElementAt(i));
                            plsallimport.Add(plsm.ElementAt(i));
                        }
                        if (myModelData != null) myModelData.AutoGenerateColumns = false;
                        if (myModelData != null) myModelData.ItemsSource = plsmodels;
                        // Shows the project's model-set area now that models exist.
                        myProjectTB22.Visibility = Visibility.Visible;
                        myProjectModelSets.Visibility = Visibility.Visible;


                    }

                    //  Model sets
                    else if (dlg.FileName.ToLower().EndsWith(".models") || dlg.FileName.ToLower().EndsWith(".models-enc"))
                    {
                        if (dlg.FileNames.Length > 1) MessageBox.Show("Only the file: " + dlg.FileName + " will be processed.\nMultiple selection not supported for the Alligator models file format.");
                        // A model set bundles several model collections. Each of them is appended
                        // to the matching project collection below.
                        ModelSet msi = (ModelSet)DeSerializeObject(dlg.FileName, new ModelSet());
                        if (msi == null)
                        {
                            MessageBox.Show("Corrupted file: " + dlg.FileName);
                            return;
                        }
                        // The set itself is kept in modelsets, and that list is then assigned to
                        // the first project.
                        modelsets.Add(msi);
                        // The set's models collection supplies the PLS models.
                        for (int i = 0; i < msi.models.Count; i++)
                        {
                            project.plsmodels.Add(msi.models.ElementAt(i));
                        }
                        for (int i = 0; i < msi.mlrmodels.Count; i++)
                        {
                            project.mlrmodels.Add(msi.mlrmodels.ElementAt(i));
                        }

                        for (int i = 0; i < msi.pcamodels.Count; i++)
                        {
                            project.pcamodels.Add(msi.pcamodels.ElementAt(i));
                        }
                        for (int i = 0; i < msi.localmodels.Count; i++)
                        {
                            project.localmodels.Add(msi.localmodels.ElementAt(i));
                        }
                        for (int i = 0; i < msi.svmmodels.Count; i++)
                        {
                            project.svmmodels.Add(msi.svmmodels.ElementAt(i));
                        }
                        for (int i = 0; i < msi.calcmodels.Count; i++)
                        {
                            project.calcmodels.Add(msi.calcmodels.ElementAt(i));
                        }
                        projects.ElementAt(0).modelsets = modelsets;
                        myProjectTB22.Visibility = Visibility.Visible;
                        myProjectModelSets.Visibility = Visibility.Visible;

                        if (myModelData != null) myModelData.AutoGenerateColumns = false;
                        if (myModelData != null) myModelData.ItemsSource = plsmodels;
                    }

                    //  MLR MODELS
                    else if (dlg.FileName.ToLower().EndsWith(".mlrmodels") || dlg.FileName.ToLower().EndsWith(".mlrmodels-enc"))
                    {

                        if (dlg.FileNames.Length > 1) MessageBox.Show("Only the file: " + dlg.FileName + " will be processed.\nMultiple selection not supported for the Alligator mlrmodels file format.");
                        // Same pattern as the PLS branch: a null result aborts with a message, and
                        // otherwise each model is appended to project.mlrmodels.
                        ObservableCollection<MLRModel> mlrm = (ObservableCollection<MLRModel>)DeSerializeObject(dlg.FileName, mlrmodels);
                        if (mlrm == null)
                        {
                            MessageBox.Show("Corrupted file: " + dlg.FileName);
                            return;
                        }
                        ObservableCollection<MLRModel> mlrallimport = new ObservableCollection<MLRModel>();
                        for (int i = 0; i < mlrm.Count; i++)
                        {
                            project.mlrmodels.Add(mlrm.ElementAt(i));
                            mlrallimport.Add(mlrm.ElementAt(i));


                        }

                        myProjectTB22.Visibility = Visibility.Visible;
                        myProjectModelSets.Visibility = Visibility.Visible;
                        if (myMLRModelList != null) myMLRModelList.AutoGenerateColumns = false;
                        // Binds the MLR list to mlrmodels with the columns defined in XAML.
                        if (myMLRModelList != null) myMLRModelList.ItemsSource = mlrmodels;
                    }

                    //  SVM MODELS

                    else if (dlg.FileName.ToLower().EndsWith(".svmmodels") || dlg.FileName.ToLower().EndsWith(".svmmodels-enc"))
                    {

                        if (dlg.FileNames.Length > 1) MessageBox.Show("Only the file: " + dlg.FileName + " will be processed.\nMultiple selection not supported for the Alligator svmmodels file format.");
                        // Same pattern for SVM model files, appending to project.svmmodels.
                        ObservableCollection<SVMModel> svmm = (ObservableCollection<SVMModel>)DeSerializeObject(dlg.FileName, svmmodels);
                        if (svmm == null)
                        {
                            MessageBox.Show("Corrupted file: " + dlg.FileName);
                            return;
                        }
                        ObservableCollection<SVMModel> svmallimport = new ObservableCollection<SVMModel>();
                        for (int i = 0; i < svmm.Count; i++)
                        {
                            project.svmmodels.Add(svmm.ElementAt(i));
                            svmallimport.Add(svmm.ElementAt(i));


                        }
                        myProjectTB22.Visibility = Visibility.Visible;
                        myProjectModelSets.Visibility = Visibility.Visible;

                        if (mySVMModelList != null) mySVMModelList.AutoGenerateColumns = false;
                        if (mySVMModelList != null) mySVMModelList.ItemsSource = svmmodels;
                    }
                    //  ANN MODELS
                    else if (dlg.FileName.ToLower().EndsWith(".annmodels") || dlg.FileName.ToLower().EndsWith(".annmodels-enc"))
                    {

                        if (dlg.FileNames.Length > 1) MessageBox.Show("Only the file: " + dlg.FileName + " will be processed.\nMultiple selection not supported for the Alligator annmodels file format.");
                        // Same pattern for ANN model files, appending to project.annmodels.
                        ObservableCollection<ANNModel> annm = (ObservableCollection<ANNModel>)DeSerializeObject(dlg.FileName, annmodels);
                        if (annm == null)
                        {
                            MessageBox.Show("Corrupted file: " + dlg.FileName);
                            return;
                        }
                        ObservableCollection<ANNModel> annallimport = new ObservableCollection<ANNModel>();
                        for (int i = 0; i < annm.Count; i++)
                        {
                            project.annmodels.Add(annm.ElementAt(i));
                            annallimport.Add(annm.ElementAt(i));


                        }
                        // The grouped, sorted view is built only while myProjectANNs has no
                        // source. This stops group and sort descriptions from being added again on
                        // later imports.
                        if (myProjectANNs.ItemsSource == null)
                        {
                            var groupedmodels = from q in annmodels group q by q.Group;
                            myProjectANNs.AutoGenerateColumns = false;
                            // GetDefaultView returns the view shared by every binding to
                            // annmodels. Grouping and sorting it by Group, then Created, then Name
                            // also affects any other control bound to the collection.
                            CollectionView ev = (CollectionView)CollectionViewSource.GetDefaultView(annmodels);
                            PropertyGroupDescription qt = new PropertyGroupDescription("Group");
                            ev.GroupDescriptions.Add(qt);
                            ev.SortDescriptions.Clear();
                            ev.SortDescriptions.Add(new SortDescription("Group", ListSortDirection.Ascending));
                            ev.SortDescriptions.Add(new SortDescription("Created", ListSortDirection.Ascending));
                            ev.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                            myProjectANNs.ItemsSource = ev;
                        }
                        if (myANNModelList != null) myANNModelList.AutoGenerateColumns = false;
                        if (myANNModelList != null) myANNModelList.ItemsSource = annmodels;
                    }

                    //  LOCAL MODELS
                    else if (dlg.FileName.ToLower().EndsWith(".localmodels") || dlg.FileName.ToLower().EndsWith(".localmodels-enc"))
                    {

                        if (dlg.FileNames.Length > 1) MessageBox.Show("Only the file: " + dlg.FileName + " will be processed.\nMultiple selection not supported for the Alligator localmodels file format.");
                        // Same pattern for LOCAL model files, but these models also need their
                        // spectra series.
                        ObservableCollection<LOCALModel> localm = (ObservableCollection<LOCALModel>)DeSerializeObject(dlg.FileName, localmodels);
                        if (localm == null)
                        {
                            MessageBox.Show("Corrupted file: " + dlg.FileName);
                            return;
                        }
                        ObservableCollection<LOCALModel> localallimport = new ObservableCollection<LOCALModel>();
                        // A set collects each model's Source name and, when present, its RepeatSet
                        // name. A series named by several models is therefore loaded only once.
                        HashSet<string> localfilenames = new HashSet<string>();

                        for (int i = 0; i < localm.Count; i++)
                        {
                            project.localmodels.Add(localm.ElementAt(i));
                            localallimport.Add(localm.ElementAt(i));
                            localfilenames.Add(localm[i].Source);
                            if (localm[i].RepeatSet != null) localfilenames.Add(localm[i].RepeatSet);

                        }

                        string missingseries = "";
                        for (int i = 0; i < localfilenames.Count; i++)
                        {
                            // Each name is loaded from name.spectra in the folder of the model
                            // file and added to project.series. A name with no such file is
                            // appended to the warning text instead.
                            if (System.IO.File.Exists(patheqaname + "\\" + localfilenames.ElementAt(i) + ".spectra")) project.series.Add((Serie)DeSerializeObject(patheqaname + "\\" + localfilenames.ElementAt(i) + ".spectra", new Serie()));
                            else missingseries += "Spectra file '" + patheqaname + "\\" + localfilenames.ElementAt(i) + ".spectra' missing.\n";
                        }
                        // The text is empty when every spectra file exists, so any missing file
                        // pushes its length past 2.
                        if (missingseries.Length > 2)
                        {
                            missingseries += "\nThis is / These are required for the imported LOCAL model(s) to work properly.";
                            // The message dialog is not awaited, so the handler carries on while
                            // it is open.
                            DialogManager.ShowMessageAsync(this, "Warning", missingseries);
                        }

                        myProjectTB22.Visibility = Visibility.Visible;
                        myProjectModelSets.Visibility = Visibility.Visible;

                        if (myLOCALModelList != null) myLOCALModelList.AutoGenerateColumns = false;
                        if (myLOCALModelList != null) myLOCALModelList.ItemsSource = localmodels;
                    }

                    //  PCA MODELS
                    else if (dlg.FileName.ToLower().EndsWith(".pcamodels") || dlg.FileName.ToLower().EndsWith(".pcamodels-enc"))
                    {
                        if (dlg.FileNames.Length > 1) MessageBox.Show("Only the file: " + dlg.FileName + " will be processed.\nMultiple selection not supported for the Alligator pcamodels file format.");
                        // Same pattern for PCA model files, appending to project.pcamodels.
                        ObservableCollection<PCAModel> pcam = (ObservableCollection<PCAModel>)DeSerializeObject(dlg.FileName, pcamodels);
                        if (pcam == null)
                        {
                            MessageBox.Show("Corrupted file: " + dlg.FileName);
                            return;
                        }
                        ObservableCollection<PCAModel> pcaallimport = new ObservableCollection<PCAModel>();
                        for (int i = 0; i < pcam.Count; i++)
                        {
                            project.pcamodels.Add(pcam.ElementAt(i));
                            pcaallimport.Add(pcam.ElementAt(i));


                        }
                        myProjectTB22.Visibility = Visibility.Visible;
                        myProjectModelSets.Visibility = Visibility.Visible;
                        if (myPCAModelList != null) myPCAModelList.AutoGenerateColumns = false;
                        if (myPCAModelList != null) myPCAModelList.ItemsSource = pcamodels;
                    }
                    else if (dlg.FileName.ToLower().EndsWith(".cal"))
                    {
                        // CAL models are gathered here first and are added to the project only
                        // after the user confirms.
                        ObservableCollection<PLSModel> calc = new ObservableCollection<PLSModel>();
                        bool failedonce = false;
                        foreach (string filename in dlg.FileNames)
                        {
                            // Selected files with another extension are skipped quietly.
                            if (!filename.ToLower().EndsWith(".cal"))
                            {
                                continue;
                            }
                            // ReadCalModel shows its own error message and returns null for a file
                            // that fails.
                            PLSModel newplsm = ReadCalModel(filename);
                            if (newplsm == null)
                            {
                                failedonce = true;
                            }
                            else
                            {
                                calc.Add(newplsm);
                                if (myModelData != null) myModelData.AutoGenerateColumns = false;
                                if (myModelData != null) myModelData.ItemsSource = plsmodels;
                            }
                        }
                        // If any file failed, the question is never asked and the models that did
                        // read are dropped.
                        if (!failedonce)
                        {
                            // Reuses the Question dialog as a save prompt. myName holds the group
                            // name, myID the optional description, and myList shows each model's
                            // name in a text box.
                            Question question = new Question();
                            question.Title = "Add new PLS models to project?";
                            question.SkipLbL.Content = "Group:";
                            question.mySkip.Visibility = Visibility.Hidden;
                            question.myName.Visibility = Visibility.Visible;
                            question.myName.Text = "GRAMS import";
                            question.myName.Focus();
                            question.StartLbL.Content = "Description:";
                            question.myStart.Visibility = Visibility.Hidden;
                            question.myID.Visibility = Visibility.Visible;
                            question.ListLbL.Visibility = Visibility.Visible;
                            question.myListSC.Visibility = Visibility.Visible;
                            question.myCancel.Content = "Don't save";
                            question.myClose.Content = "Save";
                            for (int i = 0; i < calc.Count; i++)
                            {
                                question.myList.Children.Add(new TextBox() { Text = calc.ElementAt(i).Name });
                            }
                            // Only an explicit true from the dialog saves, so closing it or
                            // choosing "Don't save" adds nothing.
                            if (question.ShowDialog().GetValueOrDefault())
                            {
                                for (int j = 0; j < calc.Count; j++)
                                {
                                    calc.ElementAt(j).Group = question.myName.Text;
                                    // An empty description field keeps the description
                                    // ReadCalModel wrote.
                                    if (question.myID.Text.Length > 0) calc.ElementAt(j).Description = question.myID.Text;
                                    projects.ElementAt(0).plsmodels.Add(calc.ElementAt(j));

                                    // Each saved model gets a history entry recording its name and
                                    // UID together with the current Windows user name.
                                    Message his = new Message(calc.ElementAt(j).Name, calc.ElementAt(j).UID, "", "imported a new PLS model " + calc.ElementAt(j).Name + " from GRAMS", key[0] + "." + key[1], System.Environment.UserName);
                                    history.Add(his);
                                    myProjectModels.Visibility = Visibility.Visible;
                                    myProjectTB2.Visibility = Visibility.Visible;
                                    // A NaN height puts the project data panel back to automatic
                                    // sizing in WPF.
                                    myProjectData2.Height = double.NaN;
                                    myProjectTB22.Visibility = Visibility.Visible;
                                    myProjectModelSets.Visibility = Visibility.Visible;
                                }

                            }
                        }
                    }
                    else if (dlg.FileName.ToLower().EndsWith(".cpf"))
                    {
                        // Every selected .cpf file is read in turn into the same PredictionNew
                        // instance, and files with other extensions are skipped.
                        nmdl = new PredictionNew();
                        if (myZeroing.IsChecked.GetValueOrDefault()) nmdl.zeroing = true;
                        foreach (string filename in dlg.FileNames)
                        {
                            if (!filename.ToLower().EndsWith(".cpf"))
                            {
                                continue;
                            }
                            int whatres = nmdl.ReadCPF(filename);

                        }

                    }
                    else DialogManager.ShowMessageAsync(this, "Error", "Wrong file type");
                }

            }

            catch (Exception ex)
            {
                // Any exception from reading or building is written to the error log with its
                // stack trace, and the user sees a short error dialog. Execution then continues to
                // the button updates below.
                string allerrors = ex.Message + "\n\n" + ex.StackTrace.ToString();
                WriteErrorLog(allerrors);
                DialogManager.ShowMessageAsync(this, "Error", "Faled to import file properly.");
            }
            // Validation needs at least one series and at least one model of any kind. In that
            // case it is enabled once some series has constituents; if none has, the button keeps
            // its previous state.
            if (series.Count > 0 && ((plsmodels.Count > 0 || localmodels.Count > 0 || svmmodels.Count > 0 || annmodels.Count > 0 || mlrmodels.Count > 0) || pcamodels.Count > 0))
            {
                for (int j = 0; j < series.Count; j++)
                {
                    if (series.ElementAt(j).constituents.Count > 0) myValidation.IsEnabled = true;
                }
            }
            else
            {
                myValidation.IsEnabled = false;
            }
            // Prediction uses the same series and model test but needs no constituents.
            if (series.Count > 0 && ((plsmodels.Count > 0 || localmodels.Count > 0 || svmmodels.Count > 0 || annmodels.Count > 0 || mlrmodels.Count > 0) || pcamodels.Count > 0))
            {

                myPrediction.IsEnabled = true;

            }
            else
            {
                myPrediction.IsEnabled = false;
            }
            // Runs after every path through the handler except the early returns for corrupted
            // files, including a cancelled dialog.
            OnProjectRead();
        }

        /// <summary>
        /// Reads a Grams .cal model into nmdl and makes a PLS model of it, as the import does; null,
        /// with a message, when the file does not read.
        /// </summary>
        private PLSModel ReadCalModel(string filename)
        {
            // Each call replaces nmdl, so after a multi-file import nmdl holds the reader of the
            // last file. The zeroing flag is copied before ReadCal.
            nmdl = new PredictionNew();
            if (myZeroing.IsChecked.GetValueOrDefault()) nmdl.zeroing = true;
            int whatres = nmdl.ReadCal(filename);
            if (whatres < 0)
            {
                // -10 means the file is locked by another program, -2 a wrong format, and -3 more
                // than one calibration. Any other negative result gets the general message. None
                // of these messages is awaited.
                if (whatres == -10) DialogManager.ShowMessageAsync(this, "Error", "File '" + filename + "' in use by another program.");
                else if (whatres == -2) DialogManager.ShowMessageAsync(this, "Error", "Wrong file format.\nNot a Grams CAL model file: " + filename);
                else if (whatres == -3) DialogManager.ShowMessageAsync(this, "Error", "Grams CAL model files with more than one calibration are not supported: " + filename);
                else DialogManager.ShowMessageAsync(this, "Error", "Error reading model file: " + filename);
                return null;
            }
            // wnw takes the wavelength count of this file's single calibration.
            wnw = nmdl.nw[0];
            // Slot 0 only, because files with more than one calibration are
            // rejected with -3.
            int i = 0;
            PLSModel newplsm = new PLSModel();
            newplsm.Sw = nmdl.sw[i];
            newplsm.Ew = nmdl.ew[i];
            newplsm.Nw = nmdl.nw[i];
            newplsm.Mn = "";
            newplsm.Source = "";
            newplsm.Created = DateTime.Now;
            newplsm.Group = "Grams import";
            // Position is 1-based and is taken from plsmodels before the model is added, so
            // several files read in one import get the same value.
            newplsm.Position = plsmodels.Count + 1;
            newplsm.Name = nmdl.nameeqa[i];
            newplsm.Ns = nmdl.eqa_ns[i];
            newplsm.Mean = nmdl.eqa_mean[i];
            newplsm.Factor = nmdl.factor[i];
            // The calibration's Y range is stored as the model's Min and Max.
            newplsm.Min = nmdl.YMin[i];
            newplsm.Max = nmdl.YMax[i];
            newplsm.Eqa_nw = nmdl.nw[i];

            // Unlike the EQA path, CAL models carry a second scatter step in Scatter2.
            newplsm.Scatter = nmdl.scatt[i];
            newplsm.Scatter2 = nmdl.scatt2[i];
            if (newplsm.Scatter == 0) newplsm.ScatterDesc = " - ";
            else if (newplsm.Scatter == 1) newplsm.ScatterDesc = "SNV detrend ";
            else if (newplsm.Scatter == 2) newplsm.ScatterDesc = "SNV ";
            else if (newplsm.Scatter == 3) newplsm.ScatterDesc = "detrend ";
            else if (newplsm.Scatter == 4) newplsm.ScatterDesc = "MSC ";
            else if (newplsm.Scatter == 5) newplsm.ScatterDesc = "EMSC ";
            else if (newplsm.Scatter == 6) newplsm.ScatterDesc = "Continuum removal ";

            // A nonzero second step goes on a new line after the first. For example, Scatter 2
            // with Scatter2 3 gives "SNV \ndetrend ".
            if (newplsm.Scatter2 != 0) newplsm.ScatterDesc += "\n";
            if (newplsm.Scatter2 == 1) newplsm.ScatterDesc += "SNV detrend ";
            else if (newplsm.Scatter2 == 2) newplsm.ScatterDesc += "SNV ";
            else if (newplsm.Scatter2 == 3) newplsm.ScatterDesc += "detrend ";
            else if (newplsm.Scatter2 == 4) newplsm.ScatterDesc += "MSC ";
            else if (newplsm.Scatter2 == 5) newplsm.ScatterDesc += "EMSC ";
            else if (newplsm.Scatter2 == 6) newplsm.ScatterDesc += "Continuum removal ";
            // Copies five derivative settings. The label is built only when the first is 3 and the
            // second is positive, and it lists settings 1 to 4. For settings 3, 2, 7, 2, 0 it
            // reads "SG: 2,7,2,0"; otherwise it is " - ".
            for (int j = 0; j < 5; j++)
            {
                newplsm.Der[j] = nmdl.der[i, j];
            }
            if (newplsm.Der[0] == 3 && newplsm.Der[1] > 0) newplsm.Derivative = "SG: " + nmdl.der[i, 1].ToString() + "," + nmdl.der[i, 2].ToString() + "," + nmdl.der[i, 3].ToString() + "," + nmdl.der[i, 4].ToString();
            else newplsm.Derivative = " - ";

            // The reader's mean spectrum is stored both as Mscmean2 and as XMean.
            for (int j = 0; j < nmdl.nw[i]; j++)
            {
                newplsm.Mscmean2[j] = nmdl.mscmean[i][j];
                newplsm.XMean[j] = nmdl.mscmean[i][j];
            }
            // Every wavelength is switched on, since this path reads no per-wavelength flags.
            for (int j = 0; j < nmdl.nw[i]; j++)
            {
                newplsm.Oi[j] = 1;
            }
            newplsm.Owner = "";
            newplsm.xUnit = nmdl.xUnit[i];
            newplsm.yUnit = nmdl.yUnit[i];
            // Range, units and wavelength limits come straight from the reader instead of the
            // fixed values the EQA path uses.
            newplsm.Range = nmdl.range[i];
            newplsm.Unit = "%";
            // The pieces are two empty fields, a timestamp twenty years ahead, the sample count
            // and the mean rounded to a whole number. They are joined with dots, so 50 samples
            // with mean 12.34 end in ".50.12". The result is encrypted with crypt as both
            // arguments.
            string[] pieces = { "", "", string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now.AddYears(20)), (newplsm.Ns).ToString() ?? "", (newplsm.Mean).ToString("#0") ?? "" };
            newplsm.key = Encryption.SimpleEncrypt(string.Join(".", pieces), crypt, crypt);

            // Adds one factor per count up to the calibration's factor number. Fac is 0-based
            // here, and only the last factor is Selected: with 3 factors, the factor with Fac 2.
            for (int j = 0; j < nmdl.factor[0]; j++)
            {
                PLSFactor plsFactor = new PLSFactor();
                if (j == nmdl.factor[i] - 1) plsFactor.Selected = true;
                else plsFactor.Selected = false;
                // CAL factors carry no scores. PLSSS and RMSEPX are set to 1.
                plsFactor.Scores = null;
                plsFactor.Fac = j;
                plsFactor.B0 = nmdl.b0[i][j];
                plsFactor.PLSSS = 1;
                plsFactor.RMSEPX = 1;
                // Coefficients, loadings and weights are copied for each wavelength of this
                // factor.
                for (int k = 0; k < nmdl.nw[i]; k++)
                {
                    plsFactor.B[k] = nmdl.bs[i][j][k];
                    plsFactor.Loadings[k] = nmdl.loadings[i][j][k];
                    plsFactor.Weights[k] = nmdl.weights[i][j][k];
                }
                newplsm.factors.Add(plsFactor);
            }

            // UID is left empty, and the description records the source path. The import can
            // replace the description with the one the user enters.
            newplsm.UID = "";
            newplsm.Description = "imported from " + filename;
            return newplsm;
        }



    }
}

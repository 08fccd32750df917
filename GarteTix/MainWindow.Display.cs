/*
 * Rebuilds the factor-score plots from whichever PLS, PCA, validation and prediction panels are
 * visible, after forcing each numeric factor selector into the range 1 to the chosen model's
 * factor count. NummericChanged runs a chain of independent blocks, each guarded by a non-null
 * host control and a visible panel, so one call can refresh several plots. Each block maps a
 * sample's score on a factor to a plot axis by dividing it by the square root of that factor's
 * PLSSS or Eigenvalue. The results go into the Points, Values and Select arrays of 3D canvases, or
 * into PCASample lists passed to Paint2DOnCanvas or OnCB2DClose. Projected new samples come from
 * nmdl.l_scores and nmdl5.l_scores, and the blocks also write the shared fields max, min, firstx,
 * lastx, tspect and D2Kind. An early return or any exception ends the whole refresh; exceptions
 * are logged and reported.
 */
using MahApps.Metro.Controls;
using Microsoft.Win32;
using Renci.SshNet;
using System;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using GarteTix;
using GarteTix.Properties;
using Settings = GarteTix.Properties.Settings;

namespace GarteTix
{
    public partial class MainWindow : MetroWindow
    {
        #region Nummericthings

        /// <summary>
        /// Takes no arguments and reads every input from controls and fields, so it can run after
        /// any selector or selection change. Each block works out its own model from its own list
        /// selection. Selector values written here persist, so a value the user typed above the
        /// factor count is replaced by that count on screen. Example: a model with 4 factors and a
        /// selector at 7 leaves the selector showing 4. Blocks that run later see the clamped
        /// values.
        /// </summary>
        private void NummericChanged()
        {
            // One try covers every block. An exception in an early block, such as ElementAt past
            // the end of a list, skips all later blocks for this call and goes straight to the
            // catch at the bottom.
            try
            {
                // The brush is chosen once per call and is used only as the SurfaceBrush of the
                // canvases that show projected new samples, in the prediction and validation 3D
                // blocks. With RedGreen true the brush stays Red; with RedGreen false it becomes
                // Orange.
                Brush brush = Brushes.Red;
                if (!RedGreen)
                {
                    brush = Brushes.Orange;
                }
                // The 2D new-PLS-model block builds no points itself. It only brings both axis
                // selectors into range for the selected model and then hands drawing to
                // OnCB2DClose.
                if (myNMPLS2D != null && myNewPLSModelGrid.Visibility == Visibility.Visible)
                {
                    // The selected row index of myNewPLSModelData is used directly as the index
                    // into newPLSModels, so the grid rows and the model list must be in the same
                    // order. With no row selected the index is -1 and the whole block is skipped.
                    int sd = myNewPLSModelData.SelectedIndex;
                    if (sd >= 0)
                    {
                        // Each selector is checked against 1 first and against the factor count
                        // second. Example with 4 factors: a value of 0 becomes 1, and a value of 7
                        // becomes 4. With 0 factors the second check wins and leaves 0, so a later
                        // factor lookup at index -1 would throw into the catch.
                        if (myNMPLS2Dbelown.Value < 1) { myNMPLS2Dbelown.Value = 1; }
                        if (myNMPLS2Dbelown.Value > newPLSModels.ElementAt(sd).factors.Count)
                        { myNMPLS2Dbelown.Value = newPLSModels.ElementAt(sd).factors.Count; }
                        if (myNMPLS2Dleftn.Value < 1) { myNMPLS2Dleftn.Value = 1; }
                        if (myNMPLS2Dleftn.Value > newPLSModels.ElementAt(sd).factors.Count)
                        { myNMPLS2Dleftn.Value = newPLSModels.ElementAt(sd).factors.Count; }
                        // OnCB2DClose receives the mode control as sender and null event
                        // arguments, so it runs as if that control's drop-down had just closed. It
                        // must therefore accept a null args object. The selector values clamped
                        // just above are what it finds when it reads them.
                        OnCB2DClose(myNMPLS2Dmode, null);
                    }
                }
                // The 3D plot for the new PLS model selected in the same grid uses up to three
                // factor selectors and does not use outlier highlighting.
                if (canvasOn3D != null && myNewPLSModelGrid.Visibility == Visibility.Visible)
                {
                    // Every plot block resets the shared fields max, min, firstx and lastx to the
                    // same starting values before doing anything else, so no block depends on
                    // values left by an earlier block or an earlier call.
                    max = -100000;
                    min = 100000;
                    firstx = -3;
                    lastx = 3;
                    int sd = myNewPLSModelData.SelectedIndex;
                    if (sd >= 0)
                    {
                        if (myNMPLS3Dx.Value < 1) { myNMPLS3Dx.Value = 1; }
                        if (myNMPLS3Dx.Value > newPLSModels.ElementAt(sd).factors.Count)
                        { myNMPLS3Dx.Value = newPLSModels.ElementAt(sd).factors.Count; }
                        if (myNMPLS3Dy.Value < 1) { myNMPLS3Dy.Value = 1; }
                        if (myNMPLS3Dy.Value > newPLSModels.ElementAt(sd).factors.Count)
                        { myNMPLS3Dy.Value = newPLSModels.ElementAt(sd).factors.Count; }
                        if (myNMPLS3Dz.Value < 1) { myNMPLS3Dz.Value = 1; }
                        if (myNMPLS3Dz.Value > newPLSModels.ElementAt(sd).factors.Count)
                        { myNMPLS3Dz.Value = newPLSModels.ElementAt(sd).factors.Count; }
                        ObservableCollection<PCASample> dpcc = new ObservableCollection<PCASample>();
                        // cl and cd are parallel arrays with one slot per calibration sample:
                        // position i in both refers to the same sample, so the canvas can pair
                        // each sphere with its value by index. Both lengths come from Ns, which
                        // must not exceed the number of scores per factor or the number of
                        // samples.
                        Point3D[] cl = new Point3D[newPLSModels.ElementAt(sd).Ns];
                        double[] cd = new double[newPLSModels.ElementAt(sd).Ns];
                        double minx = 1000000, maxx = -1000000, miny = 1000000, maxy = -1000000, minz = 1000000, maxz = -1000000;
                        for (int i = 0; i < newPLSModels.ElementAt(sd).Ns; i++)
                        {
                            Point3D point;
                            point = new Point3D();
                            // Each axis is the sample's score on the selected factor divided by
                            // the square root of that factor's PLSSS. Example: a score of 3 on a
                            // factor whose PLSSS is 9 gives 3 / 3 = 1. The selector is 1-based,
                            // hence the minus 1. The result passes through float before being
                            // stored in the double-valued Point3D.
                            point.X = (float)(newPLSModels.ElementAt(sd).factors.ElementAt((int)myNMPLS3Dx.Value - 1).Scores.ElementAt(i) / Math.Sqrt(newPLSModels.ElementAt(sd).factors.ElementAt((int)myNMPLS3Dx.Value - 1).PLSSS));
                            // Y is filled only for models with at least two factors and Z only for
                            // models with at least three. Otherwise the coordinate keeps the 0 of
                            // the new Point3D. Example: a one-factor model puts every sphere on
                            // the X axis.
                            if (newPLSModels[sd].factors.Count > 1)
                            { point.Y = (float)(newPLSModels.ElementAt(sd).factors.ElementAt((int)myNMPLS3Dy.Value - 1).Scores.ElementAt(i) / Math.Sqrt(newPLSModels.ElementAt(sd).factors.ElementAt((int)myNMPLS3Dy.Value - 1).PLSSS)); }
                            if (newPLSModels[sd].factors.Count > 2)
                            { point.Z = (float)(newPLSModels.ElementAt(sd).factors.ElementAt((int)myNMPLS3Dz.Value - 1).Scores.ElementAt(i) / Math.Sqrt(newPLSModels.ElementAt(sd).factors.ElementAt((int)myNMPLS3Dz.Value - 1).PLSSS)); }
                            if (point.X > maxx) maxx = point.X;
                            if (point.X < minx) minx = point.X;
                            if (point.Y > maxx) maxy = point.Y;
                            if (point.Y < minx) miny = point.Y;
                            if (point.Z > maxz) maxz = point.Z;
                            if (point.Z < minz) minz = point.Z;
                            cl[i] = point;
                            // Each sphere carries the sample's Lab value in cd at the same index,
                            // so the canvas receives the reference value together with the
                            // position.
                            cd[i] = newPLSModels.ElementAt(sd).samples.ElementAt(i).Lab;
                        }
                        // All three canvas properties are cleared and then set from arrays built
                        // in this call, so the canvas never keeps a reference to a previous pass's
                        // data. Select is left null here, so this canvas gets no outlier marking.
                        canvas3D.Values = null;
                        canvas3D.Points = null;
                        canvas3D.Select = null;
                        canvas3D.Values = cd;
                        canvas3D.Points = cl;
                        // Sphere size scales linearly with the shared ppsize field. Example:
                        // ppsize 2 gives 0.0225 * 2 = 0.045. Every 3D block in this method uses
                        // the same factor, so spheres match in size across plots.
                        canvas3D.SphereSize = 0.0225 * ppsize;
                        // The view cube is switched off after each refresh, whatever state it was
                        // in before.
                        canvasOn3D.ShowViewCube = false;
                    }
                }
                // The active PLS model's tab has no row index; aktiveplsmodel is used as is. It
                // must be set whenever TabControl_PLSs is visible, or the factors lookup throws
                // into the catch.
                if (PLScanvasOn3D != null && TabControl_PLSs.Visibility == Visibility.Visible)
                {
                    max = -100000;
                    min = 100000;
                    firstx = -3;
                    lastx = 3;
                    if (PLS3Dx.Value < 1) { PLS3Dx.Value = 1; }
                    if (PLS3Dx.Value > aktiveplsmodel.factors.Count)
                    { PLS3Dx.Value = aktiveplsmodel.factors.Count; }
                    if (PLS3Dy.Value < 1) { PLS3Dy.Value = 1; }
                    if (PLS3Dy.Value > aktiveplsmodel.factors.Count)
                    { PLS3Dy.Value = aktiveplsmodel.factors.Count; }
                    if (PLS3Dz.Value < 1) { PLS3Dz.Value = 1; }
                    if (PLS3Dz.Value > aktiveplsmodel.factors.Count)
                    { PLS3Dz.Value = aktiveplsmodel.factors.Count; }
                    ObservableCollection<PCASample> dpcc = new ObservableCollection<PCASample>();
                    Point3D[] cl = new Point3D[aktiveplsmodel.Ns];
                    double[] cd = new double[aktiveplsmodel.Ns];
                    // select holds one 0 or 1 per sample; new int arrays start at 0, so only
                    // samples that pass the outlier test below are marked.
                    int[] select = new int[aktiveplsmodel.Ns];
                    double minx = 1000000, maxx = -1000000, miny = 1000000, maxy = -1000000, minz = 1000000, maxz = -1000000;
                    for (int i = 0; i < aktiveplsmodel.Ns; i++)
                    {
                        Point3D point;
                        point = new Point3D();
                        point.X = (float)(aktiveplsmodel.factors.ElementAt((int)PLS3Dx.Value - 1).Scores.ElementAt(i) / Math.Sqrt(aktiveplsmodel.factors.ElementAt((int)PLS3Dx.Value - 1).PLSSS));
                        if (aktiveplsmodel.factors.Count > 1)
                        { point.Y = (float)(aktiveplsmodel.factors.ElementAt((int)PLS3Dy.Value - 1).Scores.ElementAt(i) / Math.Sqrt(aktiveplsmodel.factors.ElementAt((int)PLS3Dy.Value - 1).PLSSS)); }
                        if (aktiveplsmodel.factors.Count > 2)
                        { point.Z = (float)(aktiveplsmodel.factors.ElementAt((int)PLS3Dz.Value - 1).Scores.ElementAt(i) / Math.Sqrt(aktiveplsmodel.factors.ElementAt((int)PLS3Dz.Value - 1).PLSSS)); }
                        if (point.X > maxx) maxx = point.X;
                        if (point.X < minx) minx = point.X;
                        if (point.Y > maxx) maxy = point.Y;
                        if (point.Y < minx) miny = point.Y;
                        if (point.Z > maxz) maxz = point.Z;
                        if (point.Z < minz) minz = point.Z;
                        cl[i] = point;
                        cd[i] = aktiveplsmodel.samples.ElementAt(i).Lab;
                        // A sample is marked only when its Hvalue is strictly greater than the
                        // myPLSHOutl threshold. Example with threshold 0.5: a sample at 0.5 stays
                        // 0 and one at 0.6 becomes 1.
                        if (aktiveplsmodel.samples.ElementAt(i).Hvalue > myPLSHOutl.Value) select[i] = 1;
                    }
                    // The normal spheres get a fixed colour. The colour for marked spheres follows
                    // RedGreen, so the outlier colour on this canvas changes with the same setting
                    // that picks the new-sample brush above.
                    PLScanvas3D.SurfaceBrush = new SolidColorBrush(Color.FromRgb(128, 186, 69));
                    if (RedGreen) { PLScanvas3D.SurfaceBrushSelect = new SolidColorBrush(Color.FromRgb(255, 0, 0)); }
                    else { PLScanvas3D.SurfaceBrushSelect = new SolidColorBrush(Color.FromRgb(255, 255, 0));
                    }
                    // This canvas is cleared and then refilled with SphereSize set in between.
                    // Select receives the outlier array, so marked samples are drawn with
                    // SurfaceBrushSelect.
                    PLScanvas3D.Points = null;
                    PLScanvas3D.Values = null;
                    PLScanvas3D.Select = null;
                    PLScanvas3D.SphereSize = 0.0225 * ppsize;
                    PLScanvas3D.Values = cd;
                    PLScanvas3D.Points = cl;
                    PLScanvas3D.Select = select;
                    PLScanvasOn3D.ShowViewCube = false;
                }
                // The 3D plot for new PCA models follows the PLS pattern, with Eigenvalue in place
                // of PLSSS and with outlier marking added.
                if (canvasPCAOn3D != null && myNewPCAModelGrid.Visibility == Visibility.Visible)
                {
                    max = -100000;
                    min = 100000;
                    firstx = -3;
                    lastx = 3;
                    // The selected row only decides whether the block runs. Every model lookup
                    // below uses the first entry of newPCAModels, whichever row is selected, so
                    // newPCAModels must hold at least one model.
                    int sd = myNewPCAModelData.SelectedIndex;
                    if (sd >= 0)
                    {
                        if (myNMPCA3Dx.Value < 1) { myNMPCA3Dx.Value = 1; }
                        if (myNMPCA3Dx.Value > newPCAModels.ElementAt(0).factors.Count)
                        { myNMPCA3Dx.Value = newPCAModels.ElementAt(0).factors.Count; }
                        if (myNMPCA3Dy.Value < 1) { myNMPCA3Dy.Value = 1; }
                        if (myNMPCA3Dy.Value > newPCAModels.ElementAt(0).factors.Count)
                        { myNMPCA3Dy.Value = newPCAModels.ElementAt(0).factors.Count; }
                        if (myNMPCA3Dz.Value < 1) { myNMPCA3Dz.Value = 1; }
                        if (myNMPCA3Dz.Value > newPCAModels.ElementAt(0).factors.Count)
                        { myNMPCA3Dz.Value = newPCAModels.ElementAt(0).factors.Count; }
                        ObservableCollection<PCASample> dpcc = new ObservableCollection<PCASample>();
                        Point3D[] cl = new Point3D[newPCAModels.ElementAt(0).Ns];
                        double[] cd = new double[newPCAModels.ElementAt(0).Ns];
                        int[] select = new int[newPCAModels.ElementAt(0).Ns];
                        double minx = 1000000, maxx = -1000000, miny = 1000000, maxy = -1000000, minz = 1000000, maxz = -1000000;
                        for (int i = 0; i < newPCAModels.ElementAt(0).Ns; i++)
                        {
                            Point3D point;
                            point = new Point3D();
                            // PCA axes divide by the square root of the factor's Eigenvalue.
                            // Example: a score of 2 with Eigenvalue 4 gives 2 / 2 = 1.
                            point.X = (float)(newPCAModels.ElementAt(0).factors.ElementAt((int)myNMPCA3Dx.Value - 1).Scores.ElementAt(i) / Math.Sqrt(newPCAModels.ElementAt(0).factors.ElementAt((int)myNMPCA3Dx.Value - 1).Eigenvalue));
                            if (newPCAModels[0].factors.Count > 1)
                            { point.Y = (float)(newPCAModels.ElementAt(0).factors.ElementAt((int)myNMPCA3Dy.Value - 1).Scores.ElementAt(i) / Math.Sqrt(newPCAModels.ElementAt(0).factors.ElementAt((int)myNMPCA3Dy.Value - 1).Eigenvalue)); }
                            if (newPCAModels[0].factors.Count > 2)
                            { point.Z = (float)(newPCAModels.ElementAt(0).factors.ElementAt((int)myNMPCA3Dz.Value - 1).Scores.ElementAt(i) / Math.Sqrt(newPCAModels.ElementAt(0).factors.ElementAt((int)myNMPCA3Dz.Value - 1).Eigenvalue)); }
                            if (point.X > maxx) maxx = point.X;
                            if (point.X < minx) minx = point.X;
                            if (point.Y > maxx) maxy = point.Y;
                            if (point.Y < minx) miny = point.Y;
                            if (point.Z > maxz) maxz = point.Z;
                            if (point.Z < minz) minz = point.Z;
                            cl[i] = point;
                            cd[i] = newPCAModels.ElementAt(0).samples.ElementAt(i).Lab;
                            // The outlier test reads Hvalue from newPCASamples at the same index
                            // i, so that list must hold at least Ns entries in the model's sample
                            // order. The threshold comes from myHOutlPCA.
                            if (newPCASamples.ElementAt(i).Hvalue > myHOutlPCA.Value) select[i] = 1;
                        }
                        // No surface brushes are assigned in this block, so canvasPCA3D keeps
                        // whatever brushes it already had.
                        canvasPCA3D.Points = null;
                        canvasPCA3D.Points = null;
                        canvasPCA3D.Select = null;
                        canvasPCA3D.SphereSize = 0.0225 * ppsize;
                        canvasPCA3D.Values = cd;
                        canvasPCA3D.Points = cl;
                        canvasPCA3D.Select = select;
                        canvasPCAOn3D.ShowViewCube = false;
                    }
                }
                // The active PCA model tab mirrors the active PLS block: Eigenvalue scaling, the
                // fixed and RedGreen-dependent brushes, and outlier marking against the same
                // myHOutlPCA threshold as the block above.
                if (PCAcanvasOn3D != null && TabControl_PCAs.Visibility == Visibility.Visible)
                {
                    max = -100000;
                    min = 100000;
                    firstx = -3;
                    lastx = 3;
                    if (PCA3Dx.Value < 1) { PCA3Dx.Value = 1; }
                    if (PCA3Dx.Value > aktivepcamodel.factors.Count)
                    { PCA3Dx.Value = aktivepcamodel.factors.Count; }
                    if (PCA3Dy.Value < 1) { PCA3Dy.Value = 1; }
                    if (PCA3Dy.Value > aktivepcamodel.factors.Count)
                    { PCA3Dy.Value = aktivepcamodel.factors.Count; }
                    if (PCA3Dz.Value < 1) { PCA3Dz.Value = 1; }
                    if (PCA3Dz.Value > aktivepcamodel.factors.Count)
                    { PCA3Dz.Value = aktivepcamodel.factors.Count; }
                    ObservableCollection<PCASample> dpcc = new ObservableCollection<PCASample>();
                    Point3D[] cl = new Point3D[aktivepcamodel.Ns];
                    double[] cd = new double[aktivepcamodel.Ns];
                    int[] select = new int[aktivepcamodel.Ns];
                    double minx = 1000000, maxx = -1000000, miny = 1000000, maxy = -1000000, minz = 1000000, maxz = -1000000;
                    for (int i = 0; i < aktivepcamodel.Ns; i++)
                    {
                        Point3D point;
                        point = new Point3D();
                        point.X = (float)(aktivepcamodel.factors.ElementAt((int)PCA3Dx.Value - 1).Scores.ElementAt(i) / Math.Sqrt(aktivepcamodel.factors.ElementAt((int)PCA3Dx.Value - 1).Eigenvalue));
                        if (aktivepcamodel.factors.Count > 1)
                        { point.Y = (float)(aktivepcamodel.factors.ElementAt((int)PCA3Dy.Value - 1).Scores.ElementAt(i) / Math.Sqrt(aktivepcamodel.factors.ElementAt((int)PCA3Dy.Value - 1).Eigenvalue)); }
                        if (aktivepcamodel.factors.Count > 2)
                        { point.Z = (float)(aktivepcamodel.factors.ElementAt((int)PCA3Dz.Value - 1).Scores.ElementAt(i) / Math.Sqrt(aktivepcamodel.factors.ElementAt((int)PCA3Dz.Value - 1).Eigenvalue)); }
                        if (point.X > maxx) maxx = point.X;
                        if (point.X < minx) minx = point.X;
                        if (point.Y > maxx) maxy = point.Y;
                        if (point.Y < minx) miny = point.Y;
                        if (point.Z > maxz) maxz = point.Z;
                        if (point.Z < minz) minz = point.Z;
                        cl[i] = point;
                        cd[i] = aktivepcamodel.samples.ElementAt(i).Lab;
                        // Unlike the new-PCA block, Hvalue is read from the active model's own
                        // samples at index i.
                        if (aktivepcamodel.samples.ElementAt(i).Hvalue > myHOutlPCA.Value) select[i] = 1;
                    }
                    PCAcanvas3D.SurfaceBrush = new SolidColorBrush(Color.FromRgb(128, 186, 69));
                    if (RedGreen) { PCAcanvas3D.SurfaceBrushSelect = new SolidColorBrush(Color.FromRgb(255, 0, 0)); }
                    else { PCAcanvas3D.SurfaceBrushSelect = new SolidColorBrush(Color.FromRgb(255, 255, 0));
                    }
                    PCAcanvas3D.Points = null;
                    PCAcanvas3D.Values = null;
                    PCAcanvas3D.Select = null;
                    PCAcanvas3D.SphereSize = 0.0225 * ppsize;
                    PCAcanvas3D.Values = cd;
                    PCAcanvas3D.Points = cl;
                    PCAcanvas3D.Select = select;
                    PCAcanvasOn3D.ShowViewCube = false;
                }
                // The 2D validation plot for a model set runs only when a set is selected in
                // Valmodels and the validation output is visible. It combines the calibration
                // samples and the validated samples in one scatter.
                if (myValPLS2D != null && Valmodels.SelectedItem != null && myValidationOutput.Visibility == Visibility.Visible)
                {
                    max = -100000;
                    min = 100000;
                    firstx = -3;
                    lastx = 3;
                    // sdi only decides whether the block runs; the model index is worked out
                    // separately below.
                    int sdi = myNewValidationData.SelectedIndex;
                    if (sdi >= 0)
                    {
                        int sds = -1;
                        int sdm = -1;
                        // An empty model set hides the factor list and both plot panels, then
                        // returns from the whole method, so no later block is refreshed in this
                        // call.
                        if ((Valmodels.SelectedItem as ModelSet).models.Count == 0)
                        {
                            myValidationFactorList.Visibility = Visibility.Hidden;
                            myValidation2D.Visibility = Visibility.Hidden;
                            myValidation3D.Visibility = Visibility.Hidden;
                            return;
                        }
                        // The nested loop searches all model sets for the selected set's first
                        // model by UID. If that UID appears more than once, the last matching set
                        // wins. sds and sdm stay -1 when nothing matches.
                        for (int i = 0; i < modelsets.Count; i++)
                        {
                            for (int j = 0; j < modelsets.ElementAt(i).models.Count; j++)
                            {
                                // Confirms that the selected set's first model belongs to a known
                                // model set. The model within the set is then picked by the row
                                // selected in the validation list, after the DA rows that lead it
                                // (a DA row gives 0 and is hidden below), not by the loop index.
                                if (modelsets.ElementAt(i).models.ElementAt(j).UID == (Valmodels.SelectedItem as ModelSet).models.ElementAt(0).UID)
                                {
                                    sds = i;
                                    // Example: with the fourth row selected (index 3) and two DA
                                    // validations in newValidations, sdm is 3 - 2 = 1, the second
                                    // model in the set. Math.Max stops it going below 0 when a DA
                                    // row itself is selected.
                                    sdm = Math.Max(0, myNewValidationData.SelectedIndex - newValidations.Count(v => v.Model.Type == "DA"));
                                }
                            }
                        }
                        // Both returns exit the whole method, not just this block, so later plots
                        // are not refreshed when the set's model cannot be found.
                        if (sds < 0) return;
                        if (sdm < 0) return;
                        // A LOCAL validation shows only the factor list and returns from the
                        // method. This leaves both score plots hidden and the later blocks unrun.
                        if ((myNewValidationData.SelectedItem as Validation).Model.Type == "LOCAL")
                        {
                            myValidationFactorList.Visibility = Visibility.Visible;
                            myValidation2D.Visibility = Visibility.Hidden;
                            myValidation3D.Visibility = Visibility.Hidden;
                            return;
                        }
                        // Any type other than LOCAL or PLS hides all three panels and returns,
                        // because this block can only plot PLS scores.
                        if ((myNewValidationData.SelectedItem as Validation).Model.Type != "PLS")
                        {
                            myValidationFactorList.Visibility = Visibility.Hidden;
                            myValidation2D.Visibility = Visibility.Hidden;
                            myValidation3D.Visibility = Visibility.Hidden;
                            return;
                        }
                        // From here on the selected validation is a PLS one, so all three panels
                        // are shown before the plot data is built.
                        myValidationFactorList.Visibility = Visibility.Visible;
                        myValidation2D.Visibility = Visibility.Visible;
                        myValidation3D.Visibility = Visibility.Visible;
                        // The shared tspect field is replaced with a new float array of Ns rows by
                        // 2 columns, sized to the chosen model's calibration samples. Whatever it
                        // held before is dropped.
                        tspect = new float[(Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).Ns, 2];
                        if (myValPLS2Dbelown.Value < 1) { myValPLS2Dbelown.Value = 1; }
                        if (myValPLS2Dbelown.Value > (Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).factors.Count)
                        { myValPLS2Dbelown.Value = (Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).factors.Count; }
                        if (myValPLS2Dleftn.Value < 1) { myValPLS2Dleftn.Value = 1; }
                        if (myValPLS2Dleftn.Value > (Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).factors.Count)
                        { myValPLS2Dleftn.Value = (Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).factors.Count; }
                        ObservableCollection<PCASample> dpcc = new ObservableCollection<PCASample>();
                        // The first loop adds one PCASample per calibration sample of the chosen
                        // model. These points come first in dpcc.
                        for (int j = 0; j < (Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).Ns; j++)
                        {
                            PCASample dp = new PCASample();
                            double hv = 0;
                            // Hvalue sums squared score over PLSSS across the model's Factor count
                            // and then divides by that count. Example with two factors: scores 1
                            // and 2, PLSSS 4 and 8 give 0.25 + 0.5 = 0.75, and 0.75 / 2 = 0.375.
                            for (int f = 0; f < (Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).Factor; f++)
                            {
                                hv += (((Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).factors.ElementAt(f).Scores.ElementAt(j) * (Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).factors.ElementAt(f).Scores.ElementAt(j)) / (Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).factors.ElementAt(f).PLSSS);
                            }
                            // Position numbers the calibration samples from 1 in model order; the
                            // validated samples added below get no Position.
                            dp.Position = j + 1;
                            dp.Hvalue = hv / (Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).Factor;
                            dp.Name = (Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).samples.ElementAt(j).Name;
                            dp.Id = (Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).samples.ElementAt(j).Id;
                            dp.DateTime = (Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).samples.ElementAt(j).DateTime;
                            dp.Constituents = (Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).samples.ElementAt(j).Constituents;
                            dp.Lab = (Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).samples.ElementAt(j).Lab;
                            dp.Labs = (Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).samples.ElementAt(j).Labs;
                            // Calibration points carry Diff 1.0 and the validated samples below
                            // carry 4.0, so the two groups can be told apart inside the single
                            // list passed to Paint2DOnCanvas.
                            dp.Diff = 1.0;
                            // X follows the below selector and Y the left selector, each scaled by
                            // the square root of the factor's PLSSS, the same scaling the 3D plots
                            // use.
                            dp.X = (float)((Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).factors.ElementAt((int)myValPLS2Dbelown.Value - 1).Scores.ElementAt(j) / Math.Sqrt((Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).factors.ElementAt((int)myValPLS2Dbelown.Value - 1).PLSSS));
                            dp.Y = (float)((Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).factors.ElementAt((int)myValPLS2Dleftn.Value - 1).Scores.ElementAt(j) / Math.Sqrt((Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).factors.ElementAt((int)myValPLS2Dleftn.Value - 1).PLSSS));
                            // The shared D2Kind field is set to 3 each time a point is built, so
                            // after the loop it is 3 whenever at least one point was made.
                            D2Kind = 3;
                            dp.Select = true;
                            dpcc.Add(dp);
                        }
                        // The validation comes from the first selected item. A non-Validation item
                        // gives null through the as cast, and the method then returns, leaving the
                        // 2D canvas unpainted.
                        Validation dval = (myNewValidationData.SelectedItems[0] as Validation);
                        if (dval == null) return;
                        // dval.All gives the number of validated samples. Names, Ids, DateTimes
                        // and Labs are all indexed by that sample position f.
                        for (int f = 0; f < dval.All; f++)
                        {
                            PCASample dp = new PCASample();
                            dp.Name = dval.Names[f];
                            dp.Id = dval.Ids[f];
                            dp.DateTime = dval.DateTimes[f];
                            // Labs and Constituents are sized from the Nc of the series selected
                            // in Valseries, so each dval.Labs[f] must hold at least Nc values. The
                            // constituent names come from that series in the same order.
                            dp.Labs = new double[(Valseries.SelectedItem as Serie).Nc];
                            dp.Constituents = new string[(Valseries.SelectedItem as Serie).Nc];
                            for (int d = 0; d < (Valseries.SelectedItem as Serie).Nc; d++)
                            {
                                dp.Labs[d] = dval.Labs[f][d];
                                dp.Constituents[d] = (Valseries.SelectedItem as Serie).constituents.ElementAt(d).Name;
                            }
                            dp.Diff = 4.0;
                            // The projected score is read as nmdl.l_scores[sample][model][factor]
                            // and divided by the calibration factor's square root of PLSSS.
                            // Example: a projected score of 6 against PLSSS 9 gives 2, the same
                            // scale as the calibration points.
                            dp.X = (float)(nmdl.l_scores[f][sdm][(int)myValPLS2Dbelown.Value - 1] / Math.Sqrt((Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).factors.ElementAt((int)myValPLS2Dbelown.Value - 1).PLSSS));
                            dp.Y = (float)(nmdl.l_scores[f][sdm][(int)myValPLS2Dleftn.Value - 1] / Math.Sqrt((Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).factors.ElementAt((int)myValPLS2Dleftn.Value - 1).PLSSS));
                            D2Kind = 3;
                            dp.Select = true;
                            dpcc.Add(dp);
                        }

                        // Paint2DOnCanvas receives calibration points followed by validated
                        // points. The shared range fields were reset at the top of this block.
                        Paint2DOnCanvas(myValPLS2D, dpcc);
                    }
                }
                // The 2D validation plot for a standalone PLS model needs a model selected in
                // ValPLSmodels with a non-null key. If the model-set block above also ran in this
                // call, both paint myValPLS2D and this block's picture is drawn last.
                if (myValPLS2D != null && ValPLSmodels.SelectedItem != null && (ValPLSmodels.SelectedItem as PLSModel).key != null && myValidationOutput.Visibility == Visibility.Visible)
                {
                    max = -100000;
                    min = 100000;
                    firstx = -3;
                    lastx = 3;
                    int sdi = myNewValidationData.SelectedIndex;
                    if (sdi >= 0)
                    {
                        // sdm starts at 0 and becomes the selected validation row only if the
                        // selected model's UID appears in plsmodels. It is used only to pick the
                        // model slot in nmdl.l_scores; the plotted model itself is always the
                        // selected item.
                        int sdm = 0;
                        foreach (PLSModel plsm in plsmodels)
                        {
                            if (plsm.UID == (ValPLSmodels.SelectedItem as PLSModel).UID)
                            {
                                sdm = myNewValidationData.SelectedIndex;
                            }
                        }
                        // tspect is again replaced, this time sized to the selected PLS model's
                        // Ns.
                        tspect = new float[(ValPLSmodels.SelectedItem as PLSModel).Ns, 2];
                        if (myValPLS2Dbelown.Value < 1) { myValPLS2Dbelown.Value = 1; }
                        if (myValPLS2Dbelown.Value > (ValPLSmodels.SelectedItem as PLSModel).factors.Count)
                        { myValPLS2Dbelown.Value = (ValPLSmodels.SelectedItem as PLSModel).factors.Count; }
                        if (myValPLS2Dleftn.Value < 1) { myValPLS2Dleftn.Value = 1; }
                        if (myValPLS2Dleftn.Value > (ValPLSmodels.SelectedItem as PLSModel).factors.Count)
                        { myValPLS2Dleftn.Value = (ValPLSmodels.SelectedItem as PLSModel).factors.Count; }
                        ObservableCollection<PCASample> dpcc = new ObservableCollection<PCASample>();
                        // The calibration points follow the same recipe as in the model-set block,
                        // read directly from the selected PLS model.
                        for (int j = 0; j < (ValPLSmodels.SelectedItem as PLSModel).Ns; j++)
                        {
                            PCASample dp = new PCASample();
                            double hv = 0;
                            for (int f = 0; f < (ValPLSmodels.SelectedItem as PLSModel).Factor; f++)
                            {
                                hv += (((ValPLSmodels.SelectedItem as PLSModel).factors.ElementAt(f).Scores.ElementAt(j) * (ValPLSmodels.SelectedItem as PLSModel).factors.ElementAt(f).Scores.ElementAt(j)) / (ValPLSmodels.SelectedItem as PLSModel).factors.ElementAt(f).PLSSS);
                            }
                            dp.Position = j + 1;
                            dp.Hvalue = hv / (ValPLSmodels.SelectedItem as PLSModel).Factor;
                            dp.Name = (ValPLSmodels.SelectedItem as PLSModel).samples.ElementAt(j).Name;
                            dp.Id = (ValPLSmodels.SelectedItem as PLSModel).samples.ElementAt(j).Id;
                            dp.DateTime = (ValPLSmodels.SelectedItem as PLSModel).samples.ElementAt(j).DateTime;
                            dp.Constituents = (ValPLSmodels.SelectedItem as PLSModel).samples.ElementAt(j).Constituents;
                            dp.Lab = (ValPLSmodels.SelectedItem as PLSModel).samples.ElementAt(j).Lab;
                            dp.Labs = (ValPLSmodels.SelectedItem as PLSModel).samples.ElementAt(j).Labs;
                            dp.Diff = 1.0;
                            dp.X = (float)((ValPLSmodels.SelectedItem as PLSModel).factors.ElementAt((int)myValPLS2Dbelown.Value - 1).Scores.ElementAt(j) / Math.Sqrt((ValPLSmodels.SelectedItem as PLSModel).factors.ElementAt((int)myValPLS2Dbelown.Value - 1).PLSSS));
                            dp.Y = (float)((ValPLSmodels.SelectedItem as PLSModel).factors.ElementAt((int)myValPLS2Dleftn.Value - 1).Scores.ElementAt(j) / Math.Sqrt((ValPLSmodels.SelectedItem as PLSModel).factors.ElementAt((int)myValPLS2Dleftn.Value - 1).PLSSS));
                            D2Kind = 3;
                            dp.Select = true;
                            dpcc.Add(dp);
                        }
                        // As above, a selection that is not a Validation ends the method before
                        // any painting.
                        Validation dval = (myNewValidationData.SelectedItems[0] as Validation);
                        if (dval == null) return;
                        for (int f = 0; f < dval.All; f++)
                        {
                            PCASample dp = new PCASample();
                            dp.Name = dval.Names[f];
                            dp.Id = dval.Ids[f];
                            dp.DateTime = dval.DateTimes[f];
                            dp.Labs = new double[(Valseries.SelectedItem as Serie).Nc];
                            dp.Constituents = new string[(Valseries.SelectedItem as Serie).Nc];
                            for (int d = 0; d < (Valseries.SelectedItem as Serie).Nc; d++)
                            {
                                dp.Labs[d] = dval.Labs[f][d];
                                dp.Constituents[d] = (Valseries.SelectedItem as Serie).constituents.ElementAt(d).Name;
                            }
                            dp.Diff = 4.0;
                            // Projected scores use row-derived sdm as the model slot, while the
                            // scaling uses the selected model's PLSSS for the same factor.
                            dp.X = (float)(nmdl.l_scores[f][sdm][(int)myValPLS2Dbelown.Value - 1] / Math.Sqrt((ValPLSmodels.SelectedItem as PLSModel).factors.ElementAt((int)myValPLS2Dbelown.Value - 1).PLSSS));
                            dp.Y = (float)(nmdl.l_scores[f][sdm][(int)myValPLS2Dleftn.Value - 1] / Math.Sqrt((ValPLSmodels.SelectedItem as PLSModel).factors.ElementAt((int)myValPLS2Dleftn.Value - 1).PLSSS));
                            D2Kind = 3;
                            dp.Select = true;
                            dpcc.Add(dp);
                        }

                        // Calibration and validated points are painted together on the validation
                        // 2D canvas.
                        Paint2DOnCanvas(myValPLS2D, dpcc);
                    }
                }
                // The 2D prediction plot picks its model by the constituent selected in
                // CB_Pre2DConstitutent and overlays the projected scores of the samples in the
                // selected series.
                if (myPrePLS2D != null && myPredictionOutput.Visibility == Visibility.Visible)
                {
                    max = -100000;
                    min = 100000;
                    firstx = -3;
                    lastx = 3;
                    // c is the constituent index; it selects the model inside a set, or inside a
                    // group list of PLS models.
                    int c = CB_Pre2DConstitutent.SelectedIndex;
                    if (CB_Pre2DConstitutent.SelectedIndex >= 0)
                    {
                        int sds = -1;
                        int sdm = -1;
                        // Three sources are tried in order: a ModelSet in Valmodels, then a keyed
                        // PLSModel in ValPLSmodels, then a keyed PCAModel in ValPCAmodels. Only
                        // the first source that matches is used.
                        if (Valmodels.SelectedItem is ModelSet)
                        {
                            for (int i = 0; i < modelsets.Count; i++)
                            {
                                for (int j = 0; j < modelsets.ElementAt(i).models.Count; j++)
                                {
                                    // The Count check comes before ElementAt(0), so a set without
                                    // PLS models does not throw here. A match records the set
                                    // index and takes c as the model index.
                                    if ((Valmodels.SelectedItem as ModelSet).models.Count > 0 && modelsets.ElementAt(i).models.ElementAt(j).UID == (Valmodels.SelectedItem as ModelSet).models.ElementAt(0).UID)
                                    {
                                        sds = i;
                                        sdm = c;
                                    }
                                }
                                // The same search over PCA models lets a set that holds only PCA
                                // models still be located.
                                for (int j = 0; j < modelsets.ElementAt(i).pcamodels.Count; j++)
                                {
                                    if ((Valmodels.SelectedItem as ModelSet).pcamodels.Count > 0 && modelsets.ElementAt(i).pcamodels.ElementAt(j).UID == (Valmodels.SelectedItem as ModelSet).pcamodels.ElementAt(0).UID)
                                    {
                                        sds = i;
                                        sdm = c;
                                    }
                                }
                            }
                            // A constituent index below the set's PLS model count selects a PLS
                            // model. Higher indices fall through to the PCA branch below.
                            if (sds > -1 && sdm < (Valmodels.SelectedItem as ModelSet).models.Count)
                            {
                                tspect = new float[(Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).Ns, 2];
                                if (myPrePLS2Dbelown.Value < 1) { myPrePLS2Dbelown.Value = 1; }
                                if (myPrePLS2Dbelown.Value > (Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).factors.Count)
                                { myPrePLS2Dbelown.Value = (Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).factors.Count; }
                                if (myPrePLS2Dleftn.Value < 1) { myPrePLS2Dleftn.Value = 1; }
                                if (myPrePLS2Dleftn.Value > (Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).factors.Count)
                                { myPrePLS2Dleftn.Value = (Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).factors.Count; }
                                ObservableCollection<PCASample> dpcc = new ObservableCollection<PCASample>();
                                Point3D[] cl = new Point3D[(Valseries.SelectedItem as Serie).samples.Count];
                                Point3D[] cl2 = new Point3D[(Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).samples.Count];
                                // p3x and p3y bring the 3D selectors into 1 to the factor count
                                // only for this computation and leave the controls unchanged.
                                // Example: selector 5 with 3 factors gives 3; selector 0 gives 1.
                                int p3x = Math.Max(1, Math.Min((int)myPre3Dx.Value, (Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).factors.Count));
                                int p3y = Math.Max(1, Math.Min((int)myPre3Dy.Value, (Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).factors.Count));
                                for (int j = 0; j < (Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).Ns; j++)
                                {
                                    Point3D point;
                                    point = new Point3D();
                                    PCASample dp = new PCASample();
                                    double hv = 0;

                                    for (int f = 0; f < (Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).Factor; f++)
                                    {
                                        hv += (((Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).factors.ElementAt(f).Scores.ElementAt(j) * (Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).factors.ElementAt(f).Scores.ElementAt(j)) / (Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).factors.ElementAt(f).PLSSS);
                                    }
                                    dp.Position = j + 1;
                                    dp.Hvalue = hv / (Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).Factor;
                                    // T2 keeps the sum before it is averaged. Example: the 0.75
                                    // sum from two factors gives T2 0.75 and Hvalue 0.375.
                                    dp.T2 = hv;
                                    dp.Name = (Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).samples.ElementAt(j).Name;
                                    dp.Lab = (Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).samples.ElementAt(j).Lab;
                                    dp.Lab = (Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).samples.ElementAt(j).Lab;
                                    dp.Labs = (Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).samples.ElementAt(j).Labs;
                                    dp.Constituents = (Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).samples.ElementAt(j).Constituents;
                                    dp.Diff = 1.0;
                                    dp.X = (float)((Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).factors.ElementAt((int)myPrePLS2Dbelown.Value - 1).Scores.ElementAt(j) / Math.Sqrt((Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).factors.ElementAt((int)myPrePLS2Dbelown.Value - 1).PLSSS));
                                    dp.Y = (float)((Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).factors.ElementAt((int)myPrePLS2Dleftn.Value - 1).Scores.ElementAt(j) / Math.Sqrt((Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).factors.ElementAt((int)myPrePLS2Dleftn.Value - 1).PLSSS));
                                    D2Kind = 3;
                                    // The 3D selector values are bounded to this model's factors
                                    // here; the selectors themselves are clamped in the 3D
                                    // prediction block further down.
                                    point.X = (float)((Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).factors.ElementAt(p3x - 1).Scores.ElementAt(j) / Math.Sqrt((Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).factors.ElementAt(p3x - 1).PLSSS));
                                    point.Y = (float)((Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).factors.ElementAt(p3y - 1).Scores.ElementAt(j) / Math.Sqrt((Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).factors.ElementAt(p3y - 1).PLSSS));
                                    dp.Select = true;
                                    dpcc.Add(dp);
                                    cl2[j] = point;
                                }
                                // The second loop projects each sample of the selected series. The
                                // series' sample count must not exceed the first dimension of
                                // nmdl.l_scores.
                                for (int j = 0; j < (Valseries.SelectedItem as Serie).samples.Count; j++)
                                {
                                    Point3D point;
                                    point = new Point3D();
                                    PCASample dp = new PCASample();
                                    dp.Name = (Valseries.SelectedItem as Serie).samples.ElementAt(j).Name;
                                    dp.Labs = new double[(Valseries.SelectedItem as Serie).Nc];
                                    dp.Constituents = new string[(Valseries.SelectedItem as Serie).Nc];
                                    for (int d = 0; d < (Valseries.SelectedItem as Serie).Nc; d++)
                                    {
                                        // A series sample's Lab array is indexed by constituent,
                                        // so each one needs at least Nc entries.
                                        dp.Labs[d] = (Valseries.SelectedItem as Serie).samples.ElementAt(j).Lab[d];
                                        dp.Constituents[d] = (Valseries.SelectedItem as Serie).constituents.ElementAt(d).Name;
                                    }
                                    dp.Diff = 4.0;
                                    // Here sdm equals c, so the constituent index also picks the
                                    // model slot in nmdl.l_scores.
                                    dp.X = (float)(nmdl.l_scores[j][sdm][(int)myPrePLS2Dbelown.Value - 1] / Math.Sqrt((Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).factors.ElementAt((int)myPrePLS2Dbelown.Value - 1).PLSSS));
                                    dp.Y = (float)(nmdl.l_scores[j][sdm][(int)myPrePLS2Dleftn.Value - 1] / Math.Sqrt((Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).factors.ElementAt((int)myPrePLS2Dleftn.Value - 1).PLSSS));
                                    D2Kind = 3;
                                    point.X = (float)(nmdl.l_scores[j][sdm][p3x - 1] / Math.Sqrt((Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).factors.ElementAt(p3x - 1).PLSSS));
                                    point.Y = (float)(nmdl.l_scores[j][sdm][p3y - 1] / Math.Sqrt((Valmodels.SelectedItem as ModelSet).models.ElementAt(sdm).factors.ElementAt(p3y - 1).PLSSS));
                                    dp.Select = true;
                                    dpcc.Add(dp);
                                    cl[j] = point;
                                }
                                Paint2DOnCanvas(myPrePLS2D, dpcc);
                            }
                            else
                            {
                                // The PCA index is the constituent index minus the set's PLS model
                                // count. Example: a set with 3 PLS and 2 PCA models and c = 4
                                // gives PCA model 1. c = 5 would give 2, past the end, and
                                // ElementAt throws into the catch.
                                if (sdm - (Valmodels.SelectedItem as ModelSet).models.Count > -1)
                                {
                                    sdm = sdm - (Valmodels.SelectedItem as ModelSet).models.Count;
                                    tspect = new float[(Valmodels.SelectedItem as ModelSet).pcamodels.ElementAt(sdm).Ns, 2];
                                    if (myPrePLS2Dbelown.Value < 1) { myPrePLS2Dbelown.Value = 1; }
                                    if (myPrePLS2Dbelown.Value > (Valmodels.SelectedItem as ModelSet).pcamodels.ElementAt(sdm).factors.Count)
                                    { myPrePLS2Dbelown.Value = (Valmodels.SelectedItem as ModelSet).pcamodels.ElementAt(sdm).factors.Count; }
                                    if (myPrePLS2Dleftn.Value < 1) { myPrePLS2Dleftn.Value = 1; }
                                    if (myPrePLS2Dleftn.Value > (Valmodels.SelectedItem as ModelSet).pcamodels.ElementAt(sdm).factors.Count)
                                    { myPrePLS2Dleftn.Value = (Valmodels.SelectedItem as ModelSet).pcamodels.ElementAt(sdm).factors.Count; }
                                    ObservableCollection<PCASample> dpcc = new ObservableCollection<PCASample>();
                                    Point3D[] cl = new Point3D[(Valseries.SelectedItem as Serie).samples.Count];
                                    Point3D[] cl2 = new Point3D[(Valmodels.SelectedItem as ModelSet).pcamodels.ElementAt(sdm).samples.Count];
                                    int p3x = Math.Max(1, Math.Min((int)myPre3Dx.Value, (Valmodels.SelectedItem as ModelSet).pcamodels.ElementAt(sdm).factors.Count));
                                    int p3y = Math.Max(1, Math.Min((int)myPre3Dy.Value, (Valmodels.SelectedItem as ModelSet).pcamodels.ElementAt(sdm).factors.Count));
                                    for (int j = 0; j < (Valmodels.SelectedItem as ModelSet).pcamodels.ElementAt(sdm).Ns; j++)
                                    {
                                        Point3D point;
                                        point = new Point3D();
                                        PCASample dp = new PCASample();
                                        double hv = 0;

                                        for (int f = 0; f < (Valmodels.SelectedItem as ModelSet).pcamodels.ElementAt(sdm).Factor; f++)
                                        {
                                            // The PCA variant of Hvalue divides by each factor's
                                            // Eigenvalue instead of PLSSS; the sum and the average
                                            // work the same way.
                                            hv += (((Valmodels.SelectedItem as ModelSet).pcamodels.ElementAt(sdm).factors.ElementAt(f).Scores.ElementAt(j) * (Valmodels.SelectedItem as ModelSet).pcamodels.ElementAt(sdm).factors.ElementAt(f).Scores.ElementAt(j)) / (Valmodels.SelectedItem as ModelSet).pcamodels.ElementAt(sdm).factors.ElementAt(f).Eigenvalue);
                                        }
                                        dp.Position = j + 1;
                                        dp.Hvalue = hv / (Valmodels.SelectedItem as ModelSet).pcamodels.ElementAt(sdm).Factor;
                                        dp.T2 = hv;
                                        dp.Name = (Valmodels.SelectedItem as ModelSet).pcamodels.ElementAt(sdm).samples.ElementAt(j).Name;
                                        dp.Lab = (Valmodels.SelectedItem as ModelSet).pcamodels.ElementAt(sdm).samples.ElementAt(j).Lab;
                                        dp.Lab = (Valmodels.SelectedItem as ModelSet).pcamodels.ElementAt(sdm).samples.ElementAt(j).Lab;
                                        dp.Labs = (Valmodels.SelectedItem as ModelSet).pcamodels.ElementAt(sdm).samples.ElementAt(j).Labs;
                                        dp.Constituents = (Valmodels.SelectedItem as ModelSet).pcamodels.ElementAt(sdm).samples.ElementAt(j).Constituents;
                                        dp.Diff = 1.0;
                                        dp.X = (float)((Valmodels.SelectedItem as ModelSet).pcamodels.ElementAt(sdm).factors.ElementAt((int)myPrePLS2Dbelown.Value - 1).Scores.ElementAt(j) / Math.Sqrt((Valmodels.SelectedItem as ModelSet).pcamodels.ElementAt(sdm).factors.ElementAt((int)myPrePLS2Dbelown.Value - 1).Eigenvalue));
                                        dp.Y = (float)((Valmodels.SelectedItem as ModelSet).pcamodels.ElementAt(sdm).factors.ElementAt((int)myPrePLS2Dleftn.Value - 1).Scores.ElementAt(j) / Math.Sqrt((Valmodels.SelectedItem as ModelSet).pcamodels.ElementAt(sdm).factors.ElementAt((int)myPrePLS2Dleftn.Value - 1).Eigenvalue));
                                        D2Kind = 3;
                                        point.X = (float)((Valmodels.SelectedItem as ModelSet).pcamodels.ElementAt(sdm).factors.ElementAt(p3x - 1).Scores.ElementAt(j) / Math.Sqrt((Valmodels.SelectedItem as ModelSet).pcamodels.ElementAt(sdm).factors.ElementAt(p3x - 1).Eigenvalue));
                                        point.Y = (float)((Valmodels.SelectedItem as ModelSet).pcamodels.ElementAt(sdm).factors.ElementAt(p3y - 1).Scores.ElementAt(j) / Math.Sqrt((Valmodels.SelectedItem as ModelSet).pcamodels.ElementAt(sdm).factors.ElementAt(p3y - 1).Eigenvalue));
                                        dp.Select = true;
                                        dpcc.Add(dp);
                                        cl2[j] = point;
                                    }
                                    for (int j = 0; j < (Valseries.SelectedItem as Serie).samples.Count; j++)
                                    {
                                        Point3D point;
                                        point = new Point3D();
                                        PCASample dp = new PCASample();
                                        dp.Name = (Valseries.SelectedItem as Serie).samples.ElementAt(j).Name;
                                        dp.Labs = new double[(Valseries.SelectedItem as Serie).Nc];
                                        dp.Constituents = new string[(Valseries.SelectedItem as Serie).Nc];
                                        for (int d = 0; d < (Valseries.SelectedItem as Serie).Nc; d++)
                                        {
                                            dp.Labs[d] = (Valseries.SelectedItem as Serie).samples.ElementAt(j).Lab[d];
                                            dp.Constituents[d] = (Valseries.SelectedItem as Serie).constituents.ElementAt(d).Name;
                                        }
                                        dp.Diff = 4.0;
                                        // PCA projections come from nmdl5.l_scores laid out as
                                        // [sample][factor][0]. This lookup has no model index, so
                                        // those projections must belong to the PCA model chosen
                                        // here.
                                        dp.X = (float)(nmdl5.l_scores[j][(int)myPrePLS2Dbelown.Value - 1][0] / Math.Sqrt((Valmodels.SelectedItem as ModelSet).pcamodels.ElementAt(sdm).factors.ElementAt((int)myPrePLS2Dbelown.Value - 1).Eigenvalue));
                                        dp.Y = (float)(nmdl5.l_scores[j][(int)myPrePLS2Dleftn.Value - 1][0] / Math.Sqrt((Valmodels.SelectedItem as ModelSet).pcamodels.ElementAt(sdm).factors.ElementAt((int)myPrePLS2Dleftn.Value - 1).Eigenvalue));
                                        D2Kind = 3;
                                        point.X = (float)(nmdl5.l_scores[j][p3x - 1][0] / Math.Sqrt((Valmodels.SelectedItem as ModelSet).pcamodels.ElementAt(sdm).factors.ElementAt(p3x - 1).Eigenvalue));
                                        point.Y = (float)(nmdl5.l_scores[j][p3y - 1][0] / Math.Sqrt((Valmodels.SelectedItem as ModelSet).pcamodels.ElementAt(sdm).factors.ElementAt(p3y - 1).Eigenvalue));
                                        dp.Select = true;
                                        dpcc.Add(dp);
                                        cl[j] = point;
                                    }
                                    Paint2DOnCanvas(myPrePLS2D, dpcc);
                                }
                            }
                        }
                        else if (ValPLSmodels.SelectedItem is PLSModel && (ValPLSmodels.SelectedItem as PLSModel).key != null)
                        {
                            // plsmss is the list that c indexes in this branch. It holds either
                            // the whole group or only the selected model.
                            ObservableCollection<PLSModel> plsmss = new ObservableCollection<PLSModel>();
                            // With flag_all set, every model in plsmodels with the same Group as
                            // the selected one is taken, in plsmodels order, and c picks among
                            // them. Without it, the list holds only the selected model and c is
                            // forced to 0.
                            if (flag_all)
                            {
                                for (int i = 0; i < plsmodels.Count; i++)
                                {
                                    if ((ValPLSmodels.SelectedItem as PLSModel).Group == plsmodels.ElementAt(i).Group)
                                    {
                                        plsmss.Add(plsmodels.ElementAt(i));
                                    }
                                }
                            }
                            else { plsmss.Add((ValPLSmodels.SelectedItem as PLSModel)); c = 0; }
                            // Example: a group of 3 models with c = 2 plots the third model. If
                            // the constituent index is not below the group size, ElementAt throws
                            // into the catch.
                            tspect = new float[plsmss.ElementAt(c).Ns, 2];
                            if (myPrePLS2Dbelown.Value < 1) { myPrePLS2Dbelown.Value = 1; }
                            if (myPrePLS2Dbelown.Value > plsmss.ElementAt(c).factors.Count)
                            { myPrePLS2Dbelown.Value = plsmss.ElementAt(c).factors.Count; }
                            if (myPrePLS2Dleftn.Value < 1) { myPrePLS2Dleftn.Value = 1; }
                            if (myPrePLS2Dleftn.Value > plsmss.ElementAt(c).factors.Count)
                            { myPrePLS2Dleftn.Value = plsmss.ElementAt(c).factors.Count; }
                            ObservableCollection<PCASample> dpcc = new ObservableCollection<PCASample>();
                            for (int j = 0; j < plsmss.ElementAt(c).Ns; j++)
                            {
                                PCASample dp = new PCASample();
                                double hv = 0;
                                for (int f = 0; f < plsmss.ElementAt(c).Factor; f++)
                                {
                                    hv += (((plsmss.ElementAt(c).factors.ElementAt(f).Scores.ElementAt(j) * plsmss.ElementAt(c).factors.ElementAt(f).Scores.ElementAt(j)) / plsmss.ElementAt(c).factors.ElementAt(f).PLSSS));
                                }
                                dp.Position = j + 1;
                                dp.Hvalue = hv / plsmss.ElementAt(c).Factor;
                                dp.T2 = 22;
                                dp.Name = plsmss.ElementAt(c).samples.ElementAt(j).Name;
                                dp.Lab = plsmss.ElementAt(c).samples.ElementAt(j).Lab;
                                dp.Labs = plsmss.ElementAt(c).samples.ElementAt(j).Labs;
                                dp.Constituents = plsmss.ElementAt(c).samples.ElementAt(j).Constituents;
                                dp.Diff = 1.0;
                                dp.X = (float)(plsmss.ElementAt(c).factors.ElementAt((int)myPrePLS2Dbelown.Value - 1).Scores.ElementAt(j) / Math.Sqrt(plsmss.ElementAt(c).factors.ElementAt((int)myPrePLS2Dbelown.Value - 1).PLSSS));
                                dp.Y = (float)(plsmss.ElementAt(c).factors.ElementAt((int)myPrePLS2Dleftn.Value - 1).Scores.ElementAt(j) / Math.Sqrt(plsmss.ElementAt(c).factors.ElementAt((int)myPrePLS2Dleftn.Value - 1).PLSSS));
                                D2Kind = 3;
                                dp.Select = true;
                                dpcc.Add(dp);
                            }
                            // The projected series samples get X and Y before their Labs. c
                            // doubles as the model slot in nmdl.l_scores, matching the position of
                            // the model in plsmss.
                            for (int j = 0; j < (Valseries.SelectedItem as Serie).samples.Count; j++)
                            {
                                PCASample dp = new PCASample();
                                dp.Name = (Valseries.SelectedItem as Serie).samples.ElementAt(j).Name;
                                dp.Diff = 4.0;
                                // Scaling uses the PLSSS of the same factor in the chosen group
                                // model, so projected and calibration points share axes.
                                dp.X = (float)(nmdl.l_scores[j][c][(int)myPrePLS2Dbelown.Value - 1] / Math.Sqrt(plsmss.ElementAt(c).factors.ElementAt((int)myPrePLS2Dbelown.Value - 1).PLSSS));
                                dp.Y = (float)(nmdl.l_scores[j][c][(int)myPrePLS2Dleftn.Value - 1] / Math.Sqrt(plsmss.ElementAt(c).factors.ElementAt((int)myPrePLS2Dleftn.Value - 1).PLSSS));
                                dp.Labs = new double[(Valseries.SelectedItem as Serie).Nc];
                                dp.Constituents = new string[(Valseries.SelectedItem as Serie).Nc];
                                for (int d = 0; d < (Valseries.SelectedItem as Serie).Nc; d++)
                                {
                                    dp.Labs[d] = (Valseries.SelectedItem as Serie).samples.ElementAt(j).Lab[d];
                                    dp.Constituents[d] = (Valseries.SelectedItem as Serie).constituents.ElementAt(d).Name;
                                }
                                D2Kind = 3;
                                dp.Select = true;
                                dpcc.Add(dp);
                            }
                            // Calibration points come first and projected samples second in the
                            // list painted on the prediction canvas.
                            Paint2DOnCanvas(myPrePLS2D, dpcc);
                        }
                        else if (ValPCAmodels.SelectedItem is PCAModel && (ValPCAmodels.SelectedItem as PCAModel).key != null)
                        {
                            for (int i = 0; i < pcamodels.Count; i++)
                            {
                                if (pcamodels.ElementAt(i).UID == (ValPCAmodels.SelectedItem as PCAModel).UID)
                                {
                                    sds = i;
                                    sdm = c;
                                }
                            }
                            // For a standalone PCA model, tspect is sized to the model's Ns. The
                            // loop below walks samples.Count, so both must agree.
                            tspect = new float[(ValPCAmodels.SelectedItem as PCAModel).Ns, 2];
                            if (myPrePLS2Dbelown.Value < 1) { myPrePLS2Dbelown.Value = 1; }
                            if (myPrePLS2Dbelown.Value > (ValPCAmodels.SelectedItem as PCAModel).factors.Count)
                            { myPrePLS2Dbelown.Value = (ValPCAmodels.SelectedItem as PCAModel).factors.Count; }
                            if (myPrePLS2Dleftn.Value < 1) { myPrePLS2Dleftn.Value = 1; }
                            if (myPrePLS2Dleftn.Value > (ValPCAmodels.SelectedItem as PCAModel).factors.Count)
                            { myPrePLS2Dleftn.Value = (ValPCAmodels.SelectedItem as PCAModel).factors.Count; }
                            ObservableCollection<PCASample> dpcc = new ObservableCollection<PCASample>();
                            Point3D[] cl = new Point3D[(Valseries.SelectedItem as Serie).samples.Count];
                            Point3D[] cl2 = new Point3D[(ValPCAmodels.SelectedItem as PCAModel).samples.Count];
                            int p3x = Math.Max(1, Math.Min((int)myPre3Dx.Value, (ValPCAmodels.SelectedItem as PCAModel).factors.Count));
                            int p3y = Math.Max(1, Math.Min((int)myPre3Dy.Value, (ValPCAmodels.SelectedItem as PCAModel).factors.Count));
                            // Calibration points are built in the same way as in the set's PCA
                            // branch, directly from the selected PCA model.
                            for (int j = 0; j < (ValPCAmodels.SelectedItem as PCAModel).samples.Count; j++)
                            {
                                Point3D point;
                                point = new Point3D();
                                PCASample dp = new PCASample();
                                double hv = 0;
                                for (int f = 0; f < (ValPCAmodels.SelectedItem as PCAModel).Factor; f++)
                                {
                                    hv += (((ValPCAmodels.SelectedItem as PCAModel).factors.ElementAt(f).Scores.ElementAt(j) * (ValPCAmodels.SelectedItem as PCAModel).factors.ElementAt(f).Scores.ElementAt(j)) / (ValPCAmodels.SelectedItem as PCAModel).factors.ElementAt(f).Eigenvalue);
                                }
                                dp.Position = j + 1;
                                dp.Hvalue = hv / (ValPCAmodels.SelectedItem as PCAModel).Factor;
                                dp.T2 = hv;
                                dp.Name = (ValPCAmodels.SelectedItem as PCAModel).samples.ElementAt(j).Name;
                                dp.Lab = (ValPCAmodels.SelectedItem as PCAModel).samples.ElementAt(j).Lab;
                                dp.Labs = (ValPCAmodels.SelectedItem as PCAModel).samples.ElementAt(j).Labs;
                                dp.Constituents = (ValPCAmodels.SelectedItem as PCAModel).samples.ElementAt(j).Constituents;
                                dp.Diff = 1.0;
                                dp.X = (float)((ValPCAmodels.SelectedItem as PCAModel).factors.ElementAt((int)myPrePLS2Dbelown.Value - 1).Scores.ElementAt(j) / Math.Sqrt((ValPCAmodels.SelectedItem as PCAModel).factors.ElementAt((int)myPrePLS2Dbelown.Value - 1).Eigenvalue));
                                dp.Y = (float)((ValPCAmodels.SelectedItem as PCAModel).factors.ElementAt((int)myPrePLS2Dleftn.Value - 1).Scores.ElementAt(j) / Math.Sqrt((ValPCAmodels.SelectedItem as PCAModel).factors.ElementAt((int)myPrePLS2Dleftn.Value - 1).Eigenvalue));
                                D2Kind = 3;
                                point.X = (float)((ValPCAmodels.SelectedItem as PCAModel).factors.ElementAt(p3x - 1).Scores.ElementAt(j) / Math.Sqrt((ValPCAmodels.SelectedItem as PCAModel).factors.ElementAt(p3x - 1).Eigenvalue));
                                point.Y = (float)((ValPCAmodels.SelectedItem as PCAModel).factors.ElementAt(p3y - 1).Scores.ElementAt(j) / Math.Sqrt((ValPCAmodels.SelectedItem as PCAModel).factors.ElementAt(p3y - 1).Eigenvalue));
                                dp.Select = true;
                                dpcc.Add(dp);
                                cl2[j] = point;
                            }
                            for (int j = 0; j < (Valseries.SelectedItem as Serie).samples.Count; j++)
                            {
                                Point3D point;
                                point = new Point3D();
                                PCASample dp = new PCASample();
                                dp.Name = (Valseries.SelectedItem as Serie).samples.ElementAt(j).Name;
                                dp.Labs = new double[(Valseries.SelectedItem as Serie).Nc];
                                dp.Constituents = new string[(Valseries.SelectedItem as Serie).Nc];
                                for (int d = 0; d < (Valseries.SelectedItem as Serie).Nc; d++)
                                {
                                    dp.Labs[d] = (Valseries.SelectedItem as Serie).samples.ElementAt(j).Lab[d];
                                    dp.Constituents[d] = (Valseries.SelectedItem as Serie).constituents.ElementAt(d).Name;
                                }
                                dp.Diff = 4.0;
                                // Projections again come from nmdl5 with factor as the second
                                // index and 0 as the third.
                                dp.X = (float)(nmdl5.l_scores[j][(int)myPrePLS2Dbelown.Value - 1][0] / Math.Sqrt((ValPCAmodels.SelectedItem as PCAModel).factors.ElementAt((int)myPrePLS2Dbelown.Value - 1).Eigenvalue));
                                dp.Y = (float)(nmdl5.l_scores[j][(int)myPrePLS2Dleftn.Value - 1][0] / Math.Sqrt((ValPCAmodels.SelectedItem as PCAModel).factors.ElementAt((int)myPrePLS2Dleftn.Value - 1).Eigenvalue));
                                D2Kind = 3;
                                point.X = (float)(nmdl5.l_scores[j][p3x - 1][0] / Math.Sqrt((ValPCAmodels.SelectedItem as PCAModel).factors.ElementAt(p3x - 1).Eigenvalue));
                                point.Y = (float)(nmdl5.l_scores[j][p3y - 1][0] / Math.Sqrt((ValPCAmodels.SelectedItem as PCAModel).factors.ElementAt(p3y - 1).Eigenvalue));
                                dp.Select = true;
                                dpcc.Add(dp);
                                cl[j] = point;
                            }
                            // The standalone PCA prediction is painted with the same Diff split as
                            // the other prediction branches.
                            Paint2DOnCanvas(myPrePLS2D, dpcc);
                        }
                    }
                }
                // The 3D prediction plot uses its own constituent box, CB_Pre3DConstitutent, so
                // the 3D plot can show a different constituent from the 2D plot.
                if (canvasPreOn3D != null && myPredictionOutput.Visibility == Visibility.Visible)
                {
                    max = -100000;
                    min = 100000;
                    firstx = -3;
                    lastx = 3;
                    int c = CB_Pre3DConstitutent.SelectedIndex;
                    if (CB_Pre3DConstitutent.SelectedIndex >= 0)
                    {
                        // The same precedence as in the 2D prediction block applies: model set
                        // first, then keyed PLS model, then keyed PCA model.
                        if (Valmodels.SelectedItem is ModelSet)
                        {
                            int sdcss = Valmodels.Items.IndexOf(Valmodels.SelectedItem);
                            ModelSet sdca = Valmodels.SelectedItem as ModelSet;
                            // A constituent index below the PLS model count selects that PLS
                            // model, and the 3D selectors are clamped to its factor count.
                            if (sdca.models.Count > c)
                            {
                                if (sdca.models.Count - c > -1)
                                {
                                    if (myPre3Dx.Value < 1) { myPre3Dx.Value = 1; }
                                    if (myPre3Dx.Value > sdca.models.ElementAt(c).factors.Count)
                                    { myPre3Dx.Value = sdca.models.ElementAt(c).factors.Count; }
                                    if (myPre3Dy.Value < 1) { myPre3Dy.Value = 1; }
                                    if (myPre3Dy.Value > sdca.models.ElementAt(c).factors.Count)
                                    { myPre3Dy.Value = sdca.models.ElementAt(c).factors.Count; }
                                    if (myPre3Dz.Value < 1) { myPre3Dz.Value = 1; }
                                    if (myPre3Dz.Value > sdca.models.ElementAt(c).factors.Count)
                                    { myPre3Dz.Value = sdca.models.ElementAt(c).factors.Count; }
                                    ObservableCollection<PCASample> dpcc = new ObservableCollection<PCASample>();
                                    // cl and cd hold the calibration spheres for canvasPre3Db. cl2
                                    // and cd2 hold the projected series samples for canvasPre3D.
                                    Point3D[] cl = new Point3D[sdca.models.ElementAt(c).Ns];
                                    double[] cd = new double[sdca.models.ElementAt(c).Ns];
                                    Point3D[] cl2 = new Point3D[(Valseries.SelectedItem as Serie).samples.Count];
                                    double[] cd2 = new double[(Valseries.SelectedItem as Serie).samples.Count];
                                    double minx = 1000000, maxx = -1000000, miny = 1000000, maxy = -1000000, minz = 1000000, maxz = -1000000;
                                    for (int i = 0; i < sdca.models.ElementAt(c).Ns; i++)
                                    {
                                        Point3D point;
                                        point = new Point3D();
                                        point.X = (float)(sdca.models.ElementAt(c).factors.ElementAt((int)myPre3Dx.Value - 1).Scores.ElementAt(i) / Math.Sqrt(sdca.models.ElementAt(c).factors.ElementAt((int)myPre3Dx.Value - 1).PLSSS));
                                        if (sdca.models.ElementAt(c).factors.Count > 1)
                                        { point.Y = (float)(sdca.models.ElementAt(c).factors.ElementAt((int)myPre3Dy.Value - 1).Scores.ElementAt(i) / Math.Sqrt(sdca.models.ElementAt(c).factors.ElementAt((int)myPre3Dy.Value - 1).PLSSS)); }
                                        if (sdca.models.ElementAt(c).factors.Count > 2)
                                        { point.Z = (float)(sdca.models.ElementAt(c).factors.ElementAt((int)myPre3Dz.Value - 1).Scores.ElementAt(i) / Math.Sqrt(sdca.models.ElementAt(c).factors.ElementAt((int)myPre3Dz.Value - 1).PLSSS)); }
                                        if (point.X > maxx) maxx = point.X;
                                        if (point.X < minx) minx = point.X;
                                        if (point.Y > maxx) maxy = point.Y;
                                        if (point.Y < minx) miny = point.Y;
                                        if (point.Z > maxz) maxz = point.Z;
                                        if (point.Z < minz) minz = point.Z;
                                        cl[i] = point;
                                        cd[i] = sdca.models.ElementAt(c).samples.ElementAt(i).Lab;
                                    }
                                    for (int j = 0; j < (Valseries.SelectedItem as Serie).samples.Count; j++)
                                    {
                                        Point3D point;
                                        point = new Point3D();
                                        D2Kind = 3;

                                        // Projected points always fill Y and Z, unlike the
                                        // calibration points, so nmdl.l_scores must hold at least
                                        // as many factors as the clamped selectors reach.
                                        point.X = (float)(nmdl.l_scores[j][c][(int)myPre3Dx.Value - 1] / Math.Sqrt((Valmodels.SelectedItem as ModelSet).models.ElementAt(c).factors.ElementAt((int)myPre3Dx.Value - 1).PLSSS));
                                        point.Y = (float)(nmdl.l_scores[j][c][(int)myPre3Dy.Value - 1] / Math.Sqrt((Valmodels.SelectedItem as ModelSet).models.ElementAt(c).factors.ElementAt((int)myPre3Dy.Value - 1).PLSSS));
                                        point.Z = (float)(nmdl.l_scores[j][c][(int)myPre3Dz.Value - 1] / Math.Sqrt((Valmodels.SelectedItem as ModelSet).models.ElementAt(c).factors.ElementAt((int)myPre3Dz.Value - 1).PLSSS));

                                        if (point.X > maxx) maxx = point.X;
                                        if (point.X < minx) minx = point.X;
                                        if (point.Y > maxx) maxy = point.Y;
                                        if (point.Y < minx) miny = point.Y;
                                        if (point.Z > maxz) maxz = point.Z;
                                        if (point.Z < minz) minz = point.Z;
                                        cl2[j] = point;
                                        // Every projected sample gets the value 0, so their
                                        // spheres carry no Lab information.
                                        cd2[j] = 0;
                                    }
                                    // The two canvases are refilled separately. canvasPre3D gets
                                    // the projections with the RedGreen brush, and canvasPre3Db
                                    // gets the calibration set with the fixed colour and Lab
                                    // values.
                                    canvasPre3D.Points = null;
                                    canvasPre3D.Values = null;
                                    canvasPre3D.Values = cd2;
                                    canvasPre3D.Points = cl2;
                                    canvasPre3D.SphereSize = 0.0225 * ppsize;
                                    canvasPre3Db.Points = null;
                                    canvasPre3Db.Values = null;
                                    canvasPre3Db.Values = cd;
                                    canvasPre3Db.Points = cl;
                                    canvasPre3Db.SphereSize = 0.0225 * ppsize;
                                    canvasPre3D.SurfaceBrush = brush;
                                    canvasPre3Db.SurfaceBrush = new SolidColorBrush(Color.FromRgb(128, 186, 69));
                                    canvasPreOn3D.ShowViewCube = false;
                                }
                            }
                            else if (sdca.pcamodels.Count > sdca.models.Count - c)
                            {
                                // The PCA model index is c minus the PLS model count. Example:
                                // with 3 PLS models and c = 4, cw is PCA model 1. The guard above
                                // holds for any c at or above the PLS count while the set has PCA
                                // models.
                                PCAModel cw = sdca.pcamodels.ElementAt(c - sdca.models.Count);
                                if (myPre3Dx.Value < 1) { myPre3Dx.Value = 1; }
                                if (myPre3Dx.Value > cw.factors.Count)
                                { myPre3Dx.Value = cw.factors.Count; }
                                if (myPre3Dy.Value < 1) { myPre3Dy.Value = 1; }
                                if (myPre3Dy.Value > cw.factors.Count)
                                { myPre3Dy.Value = cw.factors.Count; }
                                if (myPre3Dz.Value < 1) { myPre3Dz.Value = 1; }
                                if (myPre3Dz.Value > cw.factors.Count)
                                { myPre3Dz.Value = cw.factors.Count; }
                                ObservableCollection<PCASample> dpcc = new ObservableCollection<PCASample>();
                                Point3D[] cl = new Point3D[cw.Ns];
                                double[] cd = new double[cw.Ns];
                                Point3D[] cl2 = new Point3D[(Valseries.SelectedItem as Serie).samples.Count];
                                double[] cd2 = new double[(Valseries.SelectedItem as Serie).samples.Count];
                                double minx = 1000000, maxx = -1000000, miny = 1000000, maxy = -1000000, minz = 1000000, maxz = -1000000;
                                for (int i = 0; i < cw.Ns; i++)
                                {
                                    Point3D point;
                                    point = new Point3D();
                                    point.X = (float)(cw.factors.ElementAt((int)myPre3Dx.Value - 1).Scores.ElementAt(i) / Math.Sqrt(cw.factors.ElementAt((int)myPre3Dx.Value - 1).Eigenvalue));
                                    if (cw.factors.Count > 1)
                                    { point.Y = (float)(cw.factors.ElementAt((int)myPre3Dy.Value - 1).Scores.ElementAt(i) / Math.Sqrt(cw.factors.ElementAt((int)myPre3Dy.Value - 1).Eigenvalue)); }
                                    if (cw.factors.Count > 2)
                                    { point.Z = (float)(cw.factors.ElementAt((int)myPre3Dz.Value - 1).Scores.ElementAt(i) / Math.Sqrt(cw.factors.ElementAt((int)myPre3Dz.Value - 1).Eigenvalue)); }
                                    if (point.X > maxx) maxx = point.X;
                                    if (point.X < minx) minx = point.X;
                                    if (point.Y > maxx) maxy = point.Y;
                                    if (point.Y < minx) miny = point.Y;
                                    if (point.Z > maxz) maxz = point.Z;
                                    if (point.Z < minz) minz = point.Z;
                                    cl[i] = point;
                                    cd[i] = cw.samples.ElementAt(i).Lab;
                                }
                                for (int j = 0; j < (Valseries.SelectedItem as Serie).samples.Count; j++)
                                {
                                    Point3D point;
                                    point = new Point3D();
                                    D2Kind = 3;

                                    // Projected PCA scores are read from nmdl5 by factor, again
                                    // with 0 as the last index.
                                    point.X = (float)(nmdl5.l_scores[j][(int)myPre3Dx.Value - 1][0] / Math.Sqrt(cw.factors.ElementAt((int)myPre3Dx.Value - 1).Eigenvalue));
                                    point.Y = (float)(nmdl5.l_scores[j][(int)myPre3Dy.Value - 1][0] / Math.Sqrt(cw.factors.ElementAt((int)myPre3Dy.Value - 1).Eigenvalue));
                                    point.Z = (float)(nmdl5.l_scores[j][(int)myPre3Dz.Value - 1][0] / Math.Sqrt(cw.factors.ElementAt((int)myPre3Dz.Value - 1).Eigenvalue));

                                    if (point.X > maxx) maxx = point.X;
                                    if (point.X < minx) minx = point.X;
                                    if (point.Y > maxx) maxy = point.Y;
                                    if (point.Y < minx) miny = point.Y;
                                    if (point.Z > maxz) maxz = point.Z;
                                    if (point.Z < minz) minz = point.Z;
                                    cl2[j] = point;
                                    cd2[j] = 0;
                                }
                                canvasPre3D.Points = null;
                                canvasPre3D.Values = null;
                                canvasPre3D.Values = cd2;
                                canvasPre3D.Points = cl2;
                                canvasPre3D.SphereSize = 0.0225 * ppsize;
                                canvasPre3Db.Points = null;
                                canvasPre3Db.Values = null;
                                canvasPre3Db.Values = cd;
                                canvasPre3Db.Points = cl;
                                canvasPre3Db.SphereSize = 0.0225 * ppsize;
                                canvasPre3D.SurfaceBrush = brush;
                                canvasPre3Db.SurfaceBrush = new SolidColorBrush(Color.FromRgb(128, 186, 69));
                                canvasPreOn3D.ShowViewCube = false;
                            }
                        }
                        else if (ValPLSmodels.SelectedItem is PLSModel && (ValPLSmodels.SelectedItem as PLSModel).key != null)
                        {
                            // The group list is built the same way as in the 2D prediction block,
                            // so c refers to the same model in both plots when both boxes hold the
                            // same index.
                            ObservableCollection<PLSModel> plsmss = new ObservableCollection<PLSModel>();
                            if (flag_all)
                            {
                                for (int i = 0; i < plsmodels.Count; i++)
                                {
                                    if ((ValPLSmodels.SelectedItem as PLSModel).Group == plsmodels.ElementAt(i).Group)
                                    {
                                        plsmss.Add(plsmodels.ElementAt(i));
                                    }
                                }
                            }
                            else { plsmss.Add((ValPLSmodels.SelectedItem as PLSModel)); c = 0; }
                            // Without flag_all the list always holds one model. With flag_all it
                            // can only be empty if the selected model is missing from plsmodels.
                            if (plsmss.Count > 0)
                            {
                                if (myPre3Dx.Value < 1) { myPre3Dx.Value = 1; }
                                if (myPre3Dx.Value > plsmss.ElementAt(c).factors.Count)
                                { myPre3Dx.Value = plsmss.ElementAt(c).factors.Count; }
                                if (myPre3Dy.Value < 1) { myPre3Dy.Value = 1; }
                                if (myPre3Dy.Value > plsmss.ElementAt(c).factors.Count)
                                { myPre3Dy.Value = plsmss.ElementAt(c).factors.Count; }
                                if (myPre3Dz.Value < 1) { myPre3Dz.Value = 1; }
                                if (myPre3Dz.Value > plsmss.ElementAt(c).factors.Count)
                                { myPre3Dz.Value = plsmss.ElementAt(c).factors.Count; }
                                ObservableCollection<PCASample> dpcc = new ObservableCollection<PCASample>();
                                Point3D[] cl = new Point3D[plsmss.ElementAt(c).Ns];
                                double[] cd = new double[plsmss.ElementAt(c).Ns];
                                Point3D[] cl2 = new Point3D[(Valseries.SelectedItem as Serie).samples.Count];
                                double[] cd2 = new double[(Valseries.SelectedItem as Serie).samples.Count];
                                double minx = 1000000, maxx = -1000000, miny = 1000000, maxy = -1000000, minz = 1000000, maxz = -1000000;
                                for (int i = 0; i < plsmss.ElementAt(c).Ns; i++)
                                {
                                    Point3D point;
                                    point = new Point3D();
                                    point.X = (float)(plsmss.ElementAt(c).factors.ElementAt((int)myPre3Dx.Value - 1).Scores.ElementAt(i) / Math.Sqrt(plsmss.ElementAt(c).factors.ElementAt((int)myPre3Dx.Value - 1).PLSSS));
                                    if (plsmss.ElementAt(c).factors.Count > 1)
                                    { point.Y = (float)(plsmss.ElementAt(c).factors.ElementAt((int)myPre3Dy.Value - 1).Scores.ElementAt(i) / Math.Sqrt(plsmss.ElementAt(c).factors.ElementAt((int)myPre3Dy.Value - 1).PLSSS)); }
                                    if (plsmss.ElementAt(c).factors.Count > 2)
                                    { point.Z = (float)(plsmss.ElementAt(c).factors.ElementAt((int)myPre3Dz.Value - 1).Scores.ElementAt(i) / Math.Sqrt(plsmss.ElementAt(c).factors.ElementAt((int)myPre3Dz.Value - 1).PLSSS)); }
                                    if (point.X > maxx) maxx = point.X;
                                    if (point.X < minx) minx = point.X;
                                    if (point.Y > maxx) maxy = point.Y;
                                    if (point.Y < minx) miny = point.Y;
                                    if (point.Z > maxz) maxz = point.Z;
                                    if (point.Z < minz) minz = point.Z;
                                    cl[i] = point;
                                    cd[i] = plsmss.ElementAt(c).samples.ElementAt(i).Lab;
                                }
                                for (int j = 0; j < (Valseries.SelectedItem as Serie).samples.Count; j++)
                                {
                                    Point3D point;
                                    point = new Point3D();
                                    D2Kind = 3;

                                    // Projections use c as the model slot, the same index that
                                    // picks the model from plsmss.
                                    point.X = (float)(nmdl.l_scores[j][c][(int)myPre3Dx.Value - 1] / Math.Sqrt(plsmss.ElementAt(c).factors.ElementAt((int)myPre3Dx.Value - 1).PLSSS));
                                    point.Y = (float)(nmdl.l_scores[j][c][(int)myPre3Dy.Value - 1] / Math.Sqrt(plsmss.ElementAt(c).factors.ElementAt((int)myPre3Dy.Value - 1).PLSSS));
                                    point.Z = (float)(nmdl.l_scores[j][c][(int)myPre3Dz.Value - 1] / Math.Sqrt(plsmss.ElementAt(c).factors.ElementAt((int)myPre3Dz.Value - 1).PLSSS));

                                    if (point.X > maxx) maxx = point.X;
                                    if (point.X < minx) minx = point.X;
                                    if (point.Y > maxx) maxy = point.Y;
                                    if (point.Y < minx) miny = point.Y;
                                    if (point.Z > maxz) maxz = point.Z;
                                    if (point.Z < minz) minz = point.Z;
                                    cl2[j] = point;
                                    cd2[j] = 0;
                                }
                                canvasPre3D.Points = null;
                                canvasPre3D.Values = null;
                                canvasPre3D.Values = cd2;
                                canvasPre3D.Points = cl2;
                                canvasPre3D.SphereSize = 0.0225 * ppsize;
                                canvasPre3Db.Points = null;
                                canvasPre3Db.Values = null;
                                canvasPre3Db.Values = cd;
                                canvasPre3Db.Points = cl;
                                canvasPre3Db.SphereSize = 0.0225 * ppsize;
                                canvasPre3D.SurfaceBrush = brush;
                                canvasPre3Db.SurfaceBrush = new SolidColorBrush(Color.FromRgb(128, 186, 69));
                                canvasPreOn3D.ShowViewCube = false;
                            }
                        }
                        else if (ValPCAmodels.SelectedItem is PCAModel && (ValPCAmodels.SelectedItem as PCAModel).key != null)
                        {
                            // The standalone PCA model is taken straight from the selection; its
                            // factors bound all three 3D selectors.
                            PCAModel pcam = ValPCAmodels.SelectedItem as PCAModel;
                            if (myPre3Dx.Value < 1) { myPre3Dx.Value = 1; }
                            if (myPre3Dx.Value > pcam.factors.Count)
                            { myPre3Dx.Value = pcam.factors.Count; }
                            if (myPre3Dy.Value < 1) { myPre3Dy.Value = 1; }
                            if (myPre3Dy.Value > pcam.factors.Count)
                            { myPre3Dy.Value = pcam.factors.Count; }
                            if (myPre3Dz.Value < 1) { myPre3Dz.Value = 1; }
                            if (myPre3Dz.Value > pcam.factors.Count)
                            { myPre3Dz.Value = pcam.factors.Count; }
                            ObservableCollection<PCASample> dpcc = new ObservableCollection<PCASample>();
                            Point3D[] cl = new Point3D[pcam.Ns];
                            double[] cd = new double[pcam.Ns];
                            Point3D[] cl2 = new Point3D[(Valseries.SelectedItem as Serie).samples.Count];
                            double[] cd2 = new double[(Valseries.SelectedItem as Serie).samples.Count];
                            double minx = 1000000, maxx = -1000000, miny = 1000000, maxy = -1000000, minz = 1000000, maxz = -1000000;
                            for (int i = 0; i < pcam.Ns; i++)
                            {
                                Point3D point;
                                point = new Point3D();
                                point.X = (float)(pcam.factors.ElementAt((int)myPre3Dx.Value - 1).Scores.ElementAt(i) / Math.Sqrt(pcam.factors.ElementAt((int)myPre3Dx.Value - 1).Eigenvalue));
                                if (pcam.factors.Count > 1)
                                { point.Y = (float)(pcam.factors.ElementAt((int)myPre3Dy.Value - 1).Scores.ElementAt(i) / Math.Sqrt(pcam.factors.ElementAt((int)myPre3Dy.Value - 1).Eigenvalue)); }
                                if (pcam.factors.Count > 2)
                                { point.Z = (float)(pcam.factors.ElementAt((int)myPre3Dz.Value - 1).Scores.ElementAt(i) / Math.Sqrt(pcam.factors.ElementAt((int)myPre3Dz.Value - 1).Eigenvalue)); }
                                if (point.X > maxx) maxx = point.X;
                                if (point.X < minx) minx = point.X;
                                if (point.Y > maxx) maxy = point.Y;
                                if (point.Y < minx) miny = point.Y;
                                if (point.Z > maxz) maxz = point.Z;
                                if (point.Z < minz) minz = point.Z;
                                cl[i] = point;
                                cd[i] = pcam.samples.ElementAt(i).Lab;
                            }
                            for (int j = 0; j < (Valseries.SelectedItem as Serie).samples.Count; j++)
                            {
                                Point3D point;
                                point = new Point3D();
                                D2Kind = 3;
                                // Projections for the standalone PCA model come from nmdl5, like
                                // the set's PCA branch.
                                point.X = (float)(nmdl5.l_scores[j][(int)myPre3Dx.Value - 1][0] / Math.Sqrt(pcam.factors.ElementAt((int)myPre3Dx.Value - 1).Eigenvalue));
                                point.Y = (float)(nmdl5.l_scores[j][(int)myPre3Dy.Value - 1][0] / Math.Sqrt(pcam.factors.ElementAt((int)myPre3Dy.Value - 1).Eigenvalue));
                                point.Z = (float)(nmdl5.l_scores[j][(int)myPre3Dz.Value - 1][0] / Math.Sqrt(pcam.factors.ElementAt((int)myPre3Dz.Value - 1).Eigenvalue));

                                if (point.X > maxx) maxx = point.X;
                                if (point.X < minx) minx = point.X;
                                if (point.Y > maxx) maxy = point.Y;
                                if (point.Y < minx) miny = point.Y;
                                if (point.Z > maxz) maxz = point.Z;
                                if (point.Z < minz) minz = point.Z;
                                cl2[j] = point;
                                cd2[j] = 0;
                            }
                            canvasPre3D.Points = null;
                            canvasPre3D.Values = null;
                            canvasPre3D.Values = cd2;
                            canvasPre3D.Points = cl2;
                            canvasPre3D.SphereSize = 0.0225 * ppsize;
                            canvasPre3Db.Points = null;
                            canvasPre3Db.Values = null;
                            canvasPre3Db.Values = cd;
                            canvasPre3Db.Points = cl;
                            canvasPre3Db.SphereSize = 0.0225 * ppsize;
                            canvasPre3D.SurfaceBrush = brush;
                            canvasPre3Db.SurfaceBrush = new SolidColorBrush(Color.FromRgb(128, 186, 69));
                            canvasPreOn3D.ShowViewCube = false;
                        }
                    }
                }
                // The 3D validation plot for a model set draws calibration spheres and validated
                // samples on two canvases within canvasValOn3D.
                if (canvasValOn3D != null && Valmodels.SelectedItem != null && myValidationOutput.Visibility == Visibility.Visible)
                {
                    max = -100000;
                    min = 100000;
                    firstx = -3;
                    lastx = 3;
                    if (myNewValidationData.SelectedIndex >= 0)
                    {
                        // The selected validation row, after the DA rows that lead the list,
                        // doubles as the model index in the set and in nmdl.l_scores.
                        int px = myNewValidationData.SelectedIndex - newValidations.Count(v => v.Model.Type == "DA");
                        ModelSet pxz = Valmodels.SelectedItem as ModelSet;
                        // px is not floored here, so with a DA row selected it goes negative,
                        // ElementAt throws and the catch below reports it.
                        if (myVal3Dx.Value < 1) { myVal3Dx.Value = 1; }
                        if (myVal3Dx.Value > pxz.models.ElementAt(px).factors.Count)
                        { myVal3Dx.Value = pxz.models.ElementAt(px).factors.Count; }
                        if (myVal3Dy.Value < 1) { myVal3Dy.Value = 1; }
                        if (myVal3Dy.Value > pxz.models.ElementAt(px).factors.Count)
                        { myVal3Dy.Value = pxz.models.ElementAt(px).factors.Count; }
                        if (myVal3Dz.Value < 1) { myVal3Dz.Value = 1; }
                        if (myVal3Dz.Value > pxz.models.ElementAt(px).factors.Count)
                        { myVal3Dz.Value = pxz.models.ElementAt(px).factors.Count; }
                        ObservableCollection<PCASample> dpcc = new ObservableCollection<PCASample>();
                        Point3D[] cl = new Point3D[pxz.models.ElementAt(px).Ns];
                        double[] cd = new double[pxz.models.ElementAt(px).Ns];
                        Point3D[] cl2 = new Point3D[(Valseries.SelectedItem as Serie).samples.Count];
                        double[] cd2 = new double[(Valseries.SelectedItem as Serie).samples.Count];
                        double minx = 1000000, maxx = -1000000, miny = 1000000, maxy = -1000000, minz = 1000000, maxz = -1000000;
                        for (int i = 0; i < pxz.models.ElementAt(px).Ns; i++)
                        {
                            Point3D point;
                            point = new Point3D();
                            point.X = (float)(pxz.models.ElementAt(px).factors.ElementAt((int)myVal3Dx.Value - 1).Scores.ElementAt(i) / Math.Sqrt(pxz.models.ElementAt(px).factors.ElementAt((int)myVal3Dx.Value - 1).PLSSS));
                            if (pxz.models.ElementAt(px).factors.Count > 1)
                            { point.Y = (float)(pxz.models.ElementAt(px).factors.ElementAt((int)myVal3Dy.Value - 1).Scores.ElementAt(i) / Math.Sqrt(pxz.models.ElementAt(px).factors.ElementAt((int)myVal3Dy.Value - 1).PLSSS)); }
                            if (pxz.models.ElementAt(px).factors.Count > 2)
                            { point.Z = (float)(pxz.models.ElementAt(px).factors.ElementAt((int)myVal3Dz.Value - 1).Scores.ElementAt(i) / Math.Sqrt(pxz.models.ElementAt(px).factors.ElementAt((int)myVal3Dz.Value - 1).PLSSS)); }
                            if (point.X > maxx) maxx = point.X;
                            if (point.X < minx) minx = point.X;
                            if (point.Y > maxx) maxy = point.Y;
                            if (point.Y < minx) miny = point.Y;
                            if (point.Z > maxz) maxz = point.Z;
                            if (point.Z < minz) minz = point.Z;
                            cl[i] = point;
                            cd[i] = pxz.models.ElementAt(px).samples.ElementAt(i).Lab;
                        }
                        // A selection that is not a Validation ends the method here, after the
                        // calibration arrays were built but before any canvas was updated.
                        Validation dvalz = (myNewValidationData.SelectedItems[0] as Validation);
                        if (dvalz == null) return;
                        // The loop runs over the validation's own sample count while cl2 is sized
                        // by the selected series, so All must not exceed that series' sample
                        // count.
                        for (int j = 0; j < dvalz.All; j++)
                        {
                            Point3D point;
                            point = new Point3D();
                            D2Kind = 3;
                            // nmdl.l_scores is indexed by validated sample, then by px as the
                            // model slot, then by the 0-based factor.
                            point.X = (float)(nmdl.l_scores[j][px][(int)myVal3Dx.Value - 1] / Math.Sqrt((Valmodels.SelectedItem as ModelSet).models.ElementAt(px).factors.ElementAt((int)myVal3Dx.Value - 1).PLSSS));
                            point.Y = (float)(nmdl.l_scores[j][px][(int)myVal3Dy.Value - 1] / Math.Sqrt((Valmodels.SelectedItem as ModelSet).models.ElementAt(px).factors.ElementAt((int)myVal3Dy.Value - 1).PLSSS));
                            point.Z = (float)(nmdl.l_scores[j][px][(int)myVal3Dz.Value - 1] / Math.Sqrt((Valmodels.SelectedItem as ModelSet).models.ElementAt(px).factors.ElementAt((int)myVal3Dz.Value - 1).PLSSS));

                            if (point.X > maxx) maxx = point.X;
                            if (point.X < minx) minx = point.X;
                            if (point.Y > maxx) maxy = point.Y;
                            if (point.Y < minx) miny = point.Y;
                            if (point.Z > maxz) maxz = point.Z;
                            if (point.Z < minz) minz = point.Z;
                            cl2[j] = point;
                            cd2[j] = 0;
                        }
                        // canvasVal3D shows the validated samples with the RedGreen brush and zero
                        // values. canvasVal3Db shows the calibration set with the fixed colour and
                        // Lab values.
                        canvasVal3D.Points = null;
                        canvasVal3D.Values = null;
                        canvasVal3D.Values = cd2;
                        canvasVal3D.Points = cl2;
                        canvasVal3D.SphereSize = 0.0225 * ppsize;
                        canvasVal3Db.Points = null;
                        canvasVal3Db.Values = null;
                        canvasVal3Db.Values = cd;
                        canvasVal3Db.Points = cl;
                        canvasVal3Db.SphereSize = 0.0225 * ppsize;
                        canvasVal3D.SurfaceBrush = brush;
                        canvasVal3Db.SurfaceBrush = new SolidColorBrush(Color.FromRgb(128, 186, 69));
                        canvasValOn3D.ShowViewCube = false;
                    }
                }
                // The 3D validation plot for a keyed standalone PLS model shares both canvases
                // with the model-set block. If both run, this one's data is the one left on
                // screen.
                if (canvasValOn3D != null && ValPLSmodels.SelectedItem != null && (ValPLSmodels.SelectedItem as PLSModel).key != null && myValidationOutput.Visibility == Visibility.Visible)
                {
                    max = -100000;
                    min = 100000;
                    firstx = -3;
                    lastx = 3;
                    if (myNewValidationData.SelectedIndex >= 0)
                    {
                        // The validation row index picks both the model within the group list and
                        // the model slot in nmdl.l_scores.
                        int pxy = myNewValidationData.SelectedIndex;

                        int pxz = Valmodels.Items.IndexOf(Valmodels.SelectedItem);
                        ObservableCollection<PLSModel> plssx = new ObservableCollection<PLSModel>();
                        string gr = (ValPLSmodels.SelectedItem as PLSModel).Group;
                        // The group list holds every plsmodels entry with the selected model's
                        // Group, in plsmodels order. The row index must stay below its count, or
                        // ElementAt throws into the catch.
                        for (int i = 0; i < plsmodels.Count; i++)
                        {
                            if ((ValPLSmodels.SelectedItem as PLSModel).Group == plsmodels.ElementAt(i).Group)
                            {
                                plssx.Add(plsmodels.ElementAt(i));
                            }
                        }
                        if (myVal3Dx.Value < 1) { myVal3Dx.Value = 1; }
                        if (myVal3Dx.Value > plssx.ElementAt(pxy).factors.Count)
                        { myVal3Dx.Value = plssx.ElementAt(pxy).factors.Count; }
                        if (myVal3Dy.Value < 1) { myVal3Dy.Value = 1; }
                        if (myVal3Dy.Value > plssx.ElementAt(pxy).factors.Count)
                        { myVal3Dy.Value = plssx.ElementAt(pxy).factors.Count; }
                        if (myVal3Dz.Value < 1) { myVal3Dz.Value = 1; }
                        if (myVal3Dz.Value > plssx.ElementAt(pxy).factors.Count)
                        { myVal3Dz.Value = plssx.ElementAt(pxy).factors.Count; }
                        ObservableCollection<PCASample> dpcc = new ObservableCollection<PCASample>();
                        Point3D[] cl = new Point3D[plssx.ElementAt(pxy).Ns];
                        double[] cd = new double[plssx.ElementAt(pxy).Ns];
                        Point3D[] cl2 = new Point3D[(Valseries.SelectedItem as Serie).samples.Count];
                        double[] cd2 = new double[(Valseries.SelectedItem as Serie).samples.Count];
                        double minx = 1000000, maxx = -1000000, miny = 1000000, maxy = -1000000, minz = 1000000, maxz = -1000000;
                        for (int i = 0; i < plssx.ElementAt(pxy).Ns; i++)
                        {
                            Point3D point;
                            point = new Point3D();
                            point.X = (float)(plssx.ElementAt(pxy).factors.ElementAt((int)myVal3Dx.Value - 1).Scores.ElementAt(i) / Math.Sqrt(plssx.ElementAt(pxy).factors.ElementAt((int)myVal3Dx.Value - 1).PLSSS));
                            if (plssx.ElementAt(pxy).factors.Count > 1)
                            { point.Y = (float)(plssx.ElementAt(pxy).factors.ElementAt((int)myVal3Dy.Value - 1).Scores.ElementAt(i) / Math.Sqrt(plssx.ElementAt(pxy).factors.ElementAt((int)myVal3Dy.Value - 1).PLSSS)); }
                            if (plssx.ElementAt(pxy).factors.Count > 2)
                            { point.Z = (float)(plssx.ElementAt(pxy).factors.ElementAt((int)myVal3Dz.Value - 1).Scores.ElementAt(i) / Math.Sqrt(plssx.ElementAt(pxy).factors.ElementAt((int)myVal3Dz.Value - 1).PLSSS)); }
                            if (point.X > maxx) maxx = point.X;
                            if (point.X < minx) minx = point.X;
                            if (point.Y > maxx) maxy = point.Y;
                            if (point.Y < minx) miny = point.Y;
                            if (point.Z > maxz) maxz = point.Z;
                            if (point.Z < minz) minz = point.Z;
                            cl[i] = point;
                            cd[i] = plssx.ElementAt(pxy).samples.ElementAt(i).Lab;
                        }
                        Validation dvalz = (myNewValidationData.SelectedItems[0] as Validation);
                        if (dvalz == null) return;
                        for (int j = 0; j < dvalz.All; j++)
                        {
                            Point3D point;
                            point = new Point3D();
                            D2Kind = 3;

                            // Projected coordinates are scaled by the group model's PLSSS for the
                            // same factor, matching the calibration spheres.
                            point.X = (float)(nmdl.l_scores[j][pxy][(int)myVal3Dx.Value - 1] / Math.Sqrt(plssx.ElementAt(pxy).factors.ElementAt((int)myVal3Dx.Value - 1).PLSSS));
                            point.Y = (float)(nmdl.l_scores[j][pxy][(int)myVal3Dy.Value - 1] / Math.Sqrt(plssx.ElementAt(pxy).factors.ElementAt((int)myVal3Dy.Value - 1).PLSSS));
                            point.Z = (float)(nmdl.l_scores[j][pxy][(int)myVal3Dz.Value - 1] / Math.Sqrt(plssx.ElementAt(pxy).factors.ElementAt((int)myVal3Dz.Value - 1).PLSSS));

                            if (point.X > maxx) maxx = point.X;
                            if (point.X < minx) minx = point.X;
                            if (point.Y > maxx) maxy = point.Y;
                            if (point.Y < minx) miny = point.Y;
                            if (point.Z > maxz) maxz = point.Z;
                            if (point.Z < minz) minz = point.Z;
                            cl2[j] = point;
                            cd2[j] = 0;
                        }
                        canvasVal3D.Points = null;
                        canvasVal3D.Values = null;
                        canvasVal3D.Values = cd2;
                        canvasVal3D.Points = cl2;
                        canvasVal3D.SphereSize = 0.0225 * ppsize;
                        canvasVal3Db.Points = null;
                        canvasVal3Db.Values = null;
                        canvasVal3Db.Values = cd;
                        canvasVal3Db.Points = cl;
                        canvasVal3Db.SphereSize = 0.0225 * ppsize;
                        canvasVal3D.SurfaceBrush = brush;
                        canvasVal3Db.SurfaceBrush = new SolidColorBrush(Color.FromRgb(128, 186, 69));
                        canvasValOn3D.ShowViewCube = false;
                    }
                }

                // The 2D new-PCA-model block only brings the selectors into range and then hands
                // drawing to OnCB2DClose, like the 2D new-PLS block.
                if (myNMPCA2D != null && myNewPCAModelGrid.Visibility == Visibility.Visible)
                {
                    int px = 0;
                    int pxm = 0;
                    // The factor count comes first from the first new PCA model when it has
                    // samples. Otherwise it comes from mdl.pcafactor when mdl exists and spc holds
                    // samples.
                    if (newPCAModels != null && newPCAModels.Count > 0 && newPCAModels.ElementAt(0).Ns > 0)
                    {
                        px = newPCAModels.ElementAt(0).Ns;
                        pxm = newPCAModels.ElementAt(0).factors.Count;
                    }
                    else if (mdl != null && spc.ns > 0)
                    {
                        // In this fallback the sample count comes from spc.ns and the factor count
                        // from mdl.pcafactor, so the selectors are bounded by that setting.
                        px = spc.ns;
                        pxm = mdl.pcafactor;
                    }
                    else
                    {
                        // With neither source available, the error is shown through OnError and
                        // the method returns without touching the selectors.
                        OnError("Error displaying PCA scores");
                        return;
                    }
                    // Both selectors are clamped to pxm, the factor count from whichever source
                    // was chosen above. Example: pxm 3 turns a value of 5 into 3.
                    if (myNMPCA2Dbelown.Value < 1) { myNMPCA2Dbelown.Value = 1; }
                    if (myNMPCA2Dbelown.Value > pxm)
                    { myNMPCA2Dbelown.Value = pxm; }
                    if (myNMPCA2Dleftn.Value < 1) { myNMPCA2Dleftn.Value = 1; }
                    if (myNMPCA2Dleftn.Value > pxm)
                    { myNMPCA2Dleftn.Value = pxm; }
                    // The mode control is passed as sender with null arguments, the same call the
                    // PLS 2D block makes.
                    OnCB2DClose(myNMPCA2Dmode, null);
                }

            }
            catch (System.Exception exc)
            {
                // The log text joins the message and stack trace with a blank line between them.
                string error = exc.Message + "\n\n" + exc.StackTrace.ToString();
                // The full text goes to the error log first; the user is then shown only the
                // message.
                WriteErrorLog(error);
                OnError(exc.Message);
            }
        }

        #endregion
    }
}

/*
 * Builds text exports of the active model set and reorders its models within their type lists, as
 * event handlers of the main window. Both exports read the typed model lists of aktivemodelset and
 * join their values with the shared separator field, one row per model. The summary always goes to
 * the clipboard. The description report goes either to the clipboard or into a PDF, which is then
 * opened through the shell. The move handlers reorder the selected models inside their own list
 * and then refill the myModelSetData grid from every list in a fixed type order. The remaining
 * handlers forward to other MainWindow methods or change which panels are visible.
 */
using System;
using System.Windows;
using System.Diagnostics;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Threading;

using MahApps.Metro.Controls;



namespace GarteTix
{
    public partial class MainWindow : MetroWindow
    {
        #region Methods -----------------------------------------------------------------------------------------

        /// <summary>
        /// Menu handler that reuses the model file open path. The as-cast hands null to
        /// OnModelFileOpen whenever e is not a RoutedEventArgs, so that method receives no event
        /// data in that case.
        /// </summary>
        private void OnModelSetImport(object sender, EventArgs e)
        {
            OnModelFileOpen(sender, e as RoutedEventArgs);
        }

        /// <summary>
        /// Copies a statistics table covering the active set to the clipboard. All rows share the
        /// thirteen columns of the header built below. Where a model type has no value for a
        /// column, it writes an empty cell by placing two separators next to each other, so every
        /// value stays under its own header cell.
        /// </summary>
        private void OnMSModelOut(object sender, EventArgs e)
        {
            // The clipboard is emptied before the text is built, so it stays empty if building the
            // text throws part way.
            Clipboard.Clear();
            string outstring = "";
            // Local alias of the active model set. This method only reads it and never changes its
            // lists.
            ModelSet openms = aktivemodelset;

            // Header row: Name, Unit, n, Mean, Min, Max, SD, SEC, R2_c, RMSECV, R2_cv, Factor,
            // Type. That is thirteen columns and twelve separators, so every model row below has
            // to emit exactly twelve separators to stay aligned.
            outstring = outstring + "Name " + separator + " Unit " + separator + " n " + separator + " Mean ";
            outstring = outstring + separator + " Min " + separator + " Max " + separator + " SD ";
            outstring = outstring + separator + " SEC " + separator + " R2_c " + separator + " RMSECV " + separator + " R2_cv " + separator + " Factor " + separator + " Type\n";
            // Each list is checked for null on its own, so a set that lacks a model type simply
            // adds no rows for it. PLS rows fill all thirteen columns.
            if (openms.models != null)
                for (int i = 0; i < openms.models.Count; i++)
                {
                    outstring = outstring + openms.models[i].Name + " " + separator + " " + openms.models[i].Unit + " ";
                    // Statistics use the 0.000 format, which always shows three decimals: 1.5
                    // becomes 1.500 and 0.98765 becomes 0.988. The formatting follows the current
                    // culture.
                    outstring = outstring + separator + " " + openms.models[i].Ns.ToString() + " " + separator + " " + openms.models[i].Mean.ToString("0.000") + " ";
                    outstring = outstring + separator + " " + openms.models[i].Min.ToString("0.000") + " " + separator + " " + openms.models[i].Max.ToString("0.000") + " ";
                    outstring = outstring + separator + " " + openms.models[i].Sd.ToString("0.000") + " ";
                    outstring = outstring + separator + " " + openms.models[i].Sec.ToString("0.000")+ " ";
                    outstring = outstring + separator + " " + openms.models[i].R2c.ToString("0.000")+" " + separator + " " + openms.models[i].Rmsecv.ToString("0.000") + " ";
                    outstring = outstring + separator + " " + openms.models[i].R2.ToString("0.000")+" " + separator + " " +openms.models[i].Factor.ToString()+ " ";
                    // Type closes the PLS row, and the newline ends it, since rows are separated
                    // only by newlines.
                    outstring = outstring + separator + " " + openms.models[i].Type + " \n";
                }
            // MLR rows fill the same columns as PLS rows up to R2_c. They then leave RMSECV and
            // R2_cv empty before writing Factor and Type.
            if (openms.mlrmodels != null)
                for (int i = 0; i < openms.mlrmodels.Count; i++)
                {
                    outstring = outstring + openms.mlrmodels[i].Name + " "+ separator + " " + openms.mlrmodels[i].Unit + " ";
                    outstring = outstring + separator + " " + openms.mlrmodels[i].Ns.ToString()+" ";
                    outstring = outstring + separator + " " + openms.mlrmodels[i].Mean.ToString("0.000") + " " + separator + " " + openms.mlrmodels[i].Min.ToString("0.000") + " ";
                    outstring = outstring + separator + " " + openms.mlrmodels[i].Max.ToString("0.000") + " " +separator + " " + openms.mlrmodels[i].Sd.ToString("0.000") + " ";
                    outstring = outstring + separator + " " + openms.mlrmodels[i].Sec.ToString("0.000") + " "+ separator + " " + openms.mlrmodels[i].R2c.ToString("0.000") + "  ";
                    // The three separators in a row leave the RMSECV and R2_cv cells empty.
                    // Counting from Name, this brings the MLR row to twelve separators in total.
                    outstring = outstring + separator + " " + separator + " "+separator + " " + openms.mlrmodels[i].Factor.ToString() + " " +separator + " " + openms.mlrmodels[i].Type + "\n";

                }

            // LOCAL rows reuse the statistics columns for their own values. Rmsep lands under SEC,
            // Bias under R2_c, Sep under RMSECV and R2 under R2_cv.
            if (openms.localmodels != null)
                for (int i = 0; i < openms.localmodels.Count; i++)
                {
                    outstring = outstring + openms.localmodels[i].Name + " " + separator + " " + openms.localmodels[i].Unit + " ";
                    outstring = outstring + separator + " " + openms.localmodels[i].Ns.ToString() + " " + separator + " " + openms.localmodels[i].Mean.ToString("0.000") + " ";
                    outstring = outstring + separator + " " + openms.localmodels[i].Min.ToString("0.000") + " " + separator + " " + openms.localmodels[i].Max.ToString("0.000") + " ";
                    outstring = outstring + separator + " " + openms.localmodels[i].Sd.ToString("0.000") + " " + separator + " " + openms.localmodels[i].Rmsep.ToString("0.000") + " ";
                    outstring = outstring + separator + " " + openms.localmodels[i].Bias.ToString("0.000") + " " + separator + " " + openms.localmodels[i].Sep.ToString("0.000") + " ";
                    // The double separator before Type is the empty Factor cell.
                    outstring = outstring + separator + " " + openms.localmodels[i].R2.ToString("0.000") + " " +separator + " " + separator + " " + openms.localmodels[i].Type + "\n";
                }
            // SVM rows carry Sec under SEC and R2 under R2_c. The four separators before Type
            // leave RMSECV, R2_cv and Factor empty.
            if (openms.svmmodels != null)
                for (int i = 0; i < openms.svmmodels.Count; i++)
                {
                    outstring = outstring + openms.svmmodels[i].Name + " " + separator + " " + openms.svmmodels[i].Unit + " ";
                    outstring = outstring + separator + " " + openms.svmmodels[i].Ns.ToString() + " ";
                    outstring = outstring + separator + " " + openms.svmmodels[i].Mean.ToString("0.000") + " ";
                    outstring = outstring + separator + " " + openms.svmmodels[i].Min.ToString("0.000") + " " + separator + " " + openms.svmmodels[i].Max.ToString("0.000") + " ";
                    outstring = outstring + separator + " " + openms.svmmodels[i].Sd.ToString("0.000") + " " + separator + " " + openms.svmmodels[i].Sec.ToString("0.000") + " ";
                    outstring = outstring + separator + " " + openms.svmmodels[i].R2.ToString("0.000") + " "+ separator + " " + separator + " " + separator + " " + separator  + " " + openms.svmmodels[i].Type + "\n";
                }
            // ANN rows use the same cell layout as SVM rows, with Sec under SEC, R2 under R2_c and
            // three empty cells before Type.
            if (openms.annmodels != null)
                for (int i = 0; i < openms.annmodels.Count; i++)
                {
                    outstring = outstring + openms.annmodels[i].Name + " " + separator + " " + openms.annmodels[i].Unit + " ";
                    outstring = outstring + separator + " " + openms.annmodels[i].Ns.ToString() + " " + separator + " "+openms.annmodels[i].Mean.ToString("0.000") + " ";
                    outstring = outstring + separator + " " + openms.annmodels[i].Min.ToString("0.000") + " " + separator + " " + openms.annmodels[i].Max.ToString("0.000") + " ";
                    outstring = outstring + separator + " " + openms.annmodels[i].Sd.ToString("0.000") + " " + separator + " " + openms.annmodels[i].Sec.ToString("0.000") + " ";
                    outstring = outstring + separator + " " + openms.annmodels[i].R2.ToString("0.000") + " " + separator + " " + separator + " " + separator + " " + separator + " " + openms.annmodels[i].Type + " \n";
                }

            // Calculated models carry no statistics here. The n cell is blank, their Description
            // is written into the Mean column, and eight empty cells follow before Type.
            if (openms.calcmodels != null)
                for (int i = 0; i < openms.calcmodels.Count; i++)
                {
                    outstring = outstring + openms.calcmodels[i].Name + " " + separator + " " + openms.calcmodels[i].Unit + " ";
                    outstring = outstring + separator + " ";
                    outstring = outstring + separator + " " + openms.calcmodels[i].Description + " ";
                    outstring = outstring + separator + " " + separator + " " + separator + " " + separator + " ";
                    outstring = outstring + separator + " " + separator + " " + separator + " " + separator + " " + separator + " " + openms.calcmodels[i].Type + "\n";
                }

            // PCA rows leave Unit empty, put Ns under n and leave every column from Mean to Factor
            // empty before Type.
            if (openms.pcamodels != null)
                for (int i = 0; i < openms.pcamodels.Count; i++)
                {
                    // The two separators after Name produce the empty Unit cell, so Ns lines up
                    // with the n header.
                    outstring = outstring + openms.pcamodels[i].Name + " " + separator + " " + separator + " " + openms.pcamodels[i].Ns.ToString()+ " ";
                    outstring = outstring + separator + " " + separator + " " + separator + " " + separator + " "+ separator + " " + separator + " "+ separator + " " + separator + " " + separator + " " ;
                    outstring = outstring + separator + " " + openms.pcamodels[i].Type + "\n";
                }
            // The finished table is placed on the clipboard in one call, and OnInformation then
            // reports completion.
            Clipboard.SetDataObject(outstring);
            OnInformation("Saving model data to clipboard finished.");
        }

        private void OnMSModelPlotOut(object sender, EventArgs e)
        {
            OnInformation("Not implemented yet.");
        }

        /// <summary>
        /// Clipboard variant of the model set description export.
        /// </summary>
        private void OnModelSetDescriptionOut1(object sender, EventArgs e)
        {
            OnModelSetDescriptionOut(false);
        }

        /// <summary>
        /// PDF variant of the same export. The text built is identical, and only its destination
        /// differs.
        /// </summary>
        private void OnModelSetDescriptionOut2(object sender, EventArgs e)
        {
            OnModelSetDescriptionOut(true);
        }

        /// <summary>
        /// Builds a report in four parts: set header lines, a shared wavelength range, a table of
        /// model origins and per-type statistics tables. When flag is false the text goes to the
        /// clipboard. When flag is true it is written into a new PDF under pathname, which is then
        /// opened with the shell.
        /// </summary>
        private void OnModelSetDescriptionOut(bool flag)
        {
            string outstring = "";
            // The clipboard is cleared here even when flag is true and the report goes to a PDF
            // instead.
            Clipboard.Clear();
            ModelSet openms = aktivemodelset;

            outstring = outstring + "Model set: " + separator + " " + openms.Name + "\n";
            outstring = outstring + "Description: " + separator + " " + openms.Description + "\n";
            // ToShortDateString follows the current culture, so the same set can produce different
            // date text on differently configured machines.
            outstring = outstring + "Created: " + separator + " " + openms.Created.ToShortDateString() + "\n";
            // gmin and gmax narrow to the span shared by all scanned models: the start is the
            // largest Sw and the end is the smallest Ew. For example, models spanning 400 to 2500
            // and 1100 to 2200 give 1100 to 2200. If no model is scanned, the starting values 0
            // and 1000000 are printed unchanged.
            float gmin = 0;
            float gmax = 1000000;
            // The unit text is fixed here and not read from any model.
            string unit = "nm";
            // Only the PLS, MLR, LOCAL, SVM and PCA lists take part in the range. ANN and
            // calculated models do not change gmin or gmax.
            if (openms.models != null)
                for (int i = 0; i < openms.models.Count; i++)
                {
                    if (openms.models[i].Sw > gmin) gmin = openms.models[i].Sw;
                    if (openms.models[i].Ew < gmax) gmax = openms.models[i].Ew;
                }
            if (openms.mlrmodels != null)
                for (int i = 0; i < openms.mlrmodels.Count; i++)
                {
                    if (openms.mlrmodels[i].Sw > gmin) gmin = openms.mlrmodels[i].Sw;
                    if (openms.mlrmodels[i].Ew < gmax) gmax = openms.mlrmodels[i].Ew;
                }
            if (openms.localmodels != null)
                for (int i = 0; i < openms.localmodels.Count; i++)
                {
                    if (openms.localmodels[i].Sw > gmin) gmin = openms.localmodels[i].Sw;
                    if (openms.localmodels[i].Ew < gmax) gmax = openms.localmodels[i].Ew;
                }
            if (openms.svmmodels != null)
                for (int i = 0; i < openms.svmmodels.Count; i++)
                {
                    if (openms.svmmodels[i].Sw > gmin) gmin = openms.svmmodels[i].Sw;
                    if (openms.svmmodels[i].Ew < gmax) gmax = openms.svmmodels[i].Ew;
                }
            if (openms.pcamodels != null)
                for (int i = 0; i < openms.pcamodels.Count; i++)
                {
                    if (openms.pcamodels[i].Sw > gmin) gmin = openms.pcamodels[i].Sw;
                    if (openms.pcamodels[i].Ew < gmax) gmax = openms.pcamodels[i].Ew;
                }

            // The range row puts the label, an empty cell, gmin, a dash, gmax and the unit in
            // separate cells. A whole value such as 1100 prints without decimals.
            outstring = outstring + "\nWavelength range:" + separator+ " "+ separator+" " + gmin.ToString() + separator + "- "+ separator + gmax.ToString() + " "+ separator + " " + unit + "\t\t\t\t\n";

            // Second part: one row per model with its creation date, source, type, unit and value
            // range. The lists appear in the order PLS, MLR, LOCAL, SVM, calculated, PCA.
            outstring = outstring + "\nName " + separator + " Created " + separator + " Source " + separator + " Type " + separator + " Unit ";
            outstring = outstring + separator + " Min " + separator + " Max" + "\n";
            if (openms.models != null)
                for (int i = 0; i < openms.models.Count; i++)
                {
                    outstring = outstring + openms.models[i].Name + " " + separator+ " " + openms.models[i].Created.ToShortDateString();
                    outstring = outstring + " "+separator + " " + openms.models[i].Source + " ";
                    outstring = outstring + separator + " " + openms.models[i].Type + " " + separator + " " + openms.models[i].Unit + " ";
                    // Min and Max use 0.####, which keeps at most four decimals and drops trailing
                    // zeros, so 12.5 prints as 12.5 and 0.123456 as 0.1235.
                    outstring = outstring + separator + " " + openms.models[i].Min.ToString("0.####") + " "+ separator + " "
                        + openms.models[i].Max.ToString("0.####") + "\n";

                }
            if (openms.mlrmodels != null)
                for (int i = 0; i < openms.mlrmodels.Count; i++)
                {
                    outstring = outstring + openms.mlrmodels[i].Name + " " + separator + " " + openms.mlrmodels[i].Created.ToShortDateString();
                    outstring = outstring + " " + separator + " " + openms.mlrmodels[i].Source + " ";
                    outstring = outstring + separator + " " + openms.mlrmodels[i].Type + " " + separator + " " + openms.mlrmodels[i].Unit + " ";
                    outstring = outstring + separator + " " + openms.mlrmodels[i].Min.ToString("0.####") + " " + separator + " "
                        + openms.mlrmodels[i].Max.ToString("0.####") + "\n";

                }
            if (openms.localmodels != null)
                for (int i = 0; i < openms.localmodels.Count; i++)
                {
                    outstring = outstring + openms.localmodels[i].Name + " " + separator + " " + openms.localmodels[i].Created.ToShortDateString();
                    outstring = outstring + " " + separator + " " + openms.localmodels[i].Source + " ";
                    outstring = outstring + separator + " " + openms.localmodels[i].Type + " " + separator + " " + openms.localmodels[i].Unit + " ";
                    outstring = outstring + separator + " " + openms.localmodels[i].Min.ToString("0.####") + " " + separator + " "
                        + openms.localmodels[i].Max.ToString("0.####") + "\n";
                }

            if (openms.svmmodels != null)
                for (int i = 0; i < openms.svmmodels.Count; i++)
                {
                    outstring = outstring + openms.svmmodels[i].Name + " " + separator + " " + openms.svmmodels[i].Created.ToShortDateString();
                    outstring = outstring + " " + separator + " " + openms.svmmodels[i].Source + " ";
                    outstring = outstring + separator + " " + openms.svmmodels[i].Type + " " + separator + " " + openms.svmmodels[i].Unit + " ";
                    outstring = outstring + separator + " " + openms.svmmodels[i].Min.ToString("0.####") + " " + separator + " "
                        + openms.svmmodels[i].Max.ToString("0.####") + "\n";
                }

           // Calculated models fill only Name and Type here. Two blank cells stand in for Created
           // and Source, and nothing is written for Unit, Min or Max.
           if (openms.calcmodels != null)
                for (int i = 0; i < openms.calcmodels.Count; i++)
                {
                    outstring = outstring + openms.calcmodels[i].Name + " " + separator + " "+ " ";
                    outstring = outstring + separator + " " + separator + " " + openms.calcmodels[i].Type + "\n";
                }
            // PCA rows stop after Type, so Unit, Min and Max are absent for them.
            if (openms.pcamodels != null)
                for (int i = 0; i < openms.pcamodels.Count; i++)
                {
                    outstring = outstring + openms.pcamodels[i].Name + " " + separator + " " + openms.pcamodels[i].Created.ToShortDateString();
                    outstring = outstring + " " + separator + " " + openms.pcamodels[i].Source + " ";
                    outstring = outstring + separator  + " " + openms.pcamodels[i].Type + "\n";
                }

            // Third part: one statistics table per model type. A table gets its header only when
            // its list has at least one model, so missing or empty types add neither a header nor
            // rows.
            if (openms.models != null && openms.models.Count > 0)
                outstring = outstring + "\n\nName " + separator + " Ns " + separator + " Unit " + separator + " SEC " + separator + " R2_Cal " + separator + " SECV " +
                    separator + " R2_CV " + separator + " Type " + separator + " Validated \n";
            if (openms.models != null)
                for (int i = 0; i < openms.models.Count; i++)
                {
                    // Validated may hold several lines. Its line breaks are replaced by "; " so
                    // the text stays in one row, because a newline would end the row. The null
                    // branch avoids calling Replace on null, which would throw, and leaves the
                    // Validated cell empty.
                    if (openms.models[i].Validated != null)
                        outstring = outstring + openms.models[i].Name + " " + separator + " " + openms.models[i].Ns.ToString() + " " + separator + " " + openms.models[i].Unit + " " + separator + " " +
                            openms.models[i].Sec.ToString("0.####") + " " + separator + " " + openms.models[i].R2c.ToString("0.####") + " " + separator + " " +
                            openms.models[i].Rmsecv.ToString("0.####") + " " + separator + " " + openms.models[i].R2.ToString("0.####") + " " + separator + " " + openms.models[i].Type + " " + separator + " " +
                            openms.models[i].Validated.Replace("\n", "; ") + "\n";
                    else
                        outstring = outstring + openms.models[i].Name + " " + separator + " " + openms.models[i].Ns.ToString() + " " + separator + " " + openms.models[i].Unit + " " + separator + " " +
                            openms.models[i].Sec.ToString("0.####") + " " + separator + " " + openms.models[i].R2c.ToString("0.####") + " " + separator + " " +
                            openms.models[i].Rmsecv.ToString("0.####") + " " + separator + " " + openms.models[i].R2.ToString("0.####") + " " + separator + " " + openms.models[i].Type + " " + separator + " \n";

                }
            // The MLR table keeps the nine-column layout of the PLS table but leaves the SECV and
            // R2_CV cells empty.
            if (openms.mlrmodels != null && openms.mlrmodels.Count > 0)
                outstring = outstring + "\nName " + separator + " Ns " + separator + " Unit " + separator + " SEC " + separator + " R2_Cal " + separator + " " + separator + " " + 
                    separator + " Type " + separator + " Validated \n";
            if (openms.mlrmodels != null)
                for (int i = 0; i < openms.mlrmodels.Count; i++)
                {
                    if (openms.mlrmodels[i].Validated != null)
                        outstring = outstring + openms.mlrmodels[i].Name + " " + separator + " " + openms.mlrmodels[i].Ns.ToString() + " " + separator +
                            " "+openms.mlrmodels[i].Unit + " "+ separator + " " + openms.mlrmodels[i].Sec.ToString("0.####") + " "+ separator + " " + openms.mlrmodels[i].R2c.ToString("0.####")+ " " + separator + " " + separator + " " + separator +
                            " " + openms.mlrmodels[i].Type + " "+ separator +" "+openms.mlrmodels[i].Validated.Replace("\n", "; ") + "\n";
                    else
                        outstring = outstring + openms.mlrmodels[i].Name + " " + separator + " " + openms.mlrmodels[i].Ns.ToString() + " " + separator + " " +
                           openms.mlrmodels[i].Unit + " "+ separator +" "+openms.mlrmodels[i].Sec.ToString("0.####") + " " + separator + " " +
                           openms.mlrmodels[i].R2c.ToString("0.####") + "  "+ separator + " " + separator + " " + separator + " " + openms.mlrmodels[i].Type +  "\n";
                }
            // The LOCAL table has its own header, naming RMSEP, bias, SEP and R2 in the four
            // statistics columns. Its rows fill them with Rmsep, Bias, Sep and R2 in that order.
            if (openms.localmodels != null && openms.localmodels.Count > 0)
                outstring = outstring + "\nName " + separator + " Ns " + separator + " Unit " + separator + " RMSEP " + separator + " bias " + separator + " SEP " + separator + " R2 " + separator + " Type " + separator + " Validated \n";
            if (openms.localmodels != null)
                for (int i = 0; i < openms.localmodels.Count; i++)
                {
                    if (openms.localmodels[i].Validated != null)
                        outstring = outstring + openms.localmodels[i].Name + " " + separator + " " + openms.localmodels[i].Ns.ToString() + " " + separator + " " + openms.localmodels[i].Unit + " " + separator + " " +
                            openms.localmodels[i].Rmsep.ToString("0.####") + " " + separator + " " + openms.localmodels[i].Bias.ToString("0.####") + " " + separator + " " +
                            openms.localmodels[i].Sep.ToString("0.####") + " " + separator + " " + openms.localmodels[i].R2.ToString("0.####") + " " + separator + " " + openms.localmodels[i].Type +  " " + separator + " " +
                            openms.localmodels[i].Validated.Replace("\n", "; ") + "\n";
                    else
                        outstring = outstring + openms.localmodels[i].Name + " " + separator + " " + openms.localmodels[i].Ns.ToString() + " " + separator + " " + openms.localmodels[i].Unit + " " + separator + " " +
                            openms.localmodels[i].Rmsep.ToString("0.####") + " " + separator + " " + openms.localmodels[i].Bias.ToString("0.####") + " " + separator + " " +
                            openms.localmodels[i].Sep.ToString("0.####") + " " + separator + " " + openms.localmodels[i].R2.ToString("0.####") + " " + separator + " " + openms.localmodels[i].Type + "\n";
                }
            // The SVM and ANN tables reuse the MLR-style header. Their rows write R2 into the
            // R2_Cal cell and leave the next two cells empty.
            if (openms.svmmodels != null && openms.svmmodels.Count > 0)
                outstring = outstring + "\nName " + separator + " Ns " + separator + " Unit " + separator + " SEC " + separator + " R2_Cal " + separator + " " + separator + " "
                    + separator + " Type " + separator + " Validated \n";
            if (openms.svmmodels != null)
                for (int i = 0; i < openms.svmmodels.Count; i++)
                {
                    // For SVM and ANN models, the lines of Validated are joined with ", " rather
                    // than the "; " used for PLS, MLR and LOCAL.
                    if (openms.svmmodels[i].Validated != null)
                        outstring = outstring + openms.svmmodels[i].Name + " " + separator + " " + openms.svmmodels[i].Ns.ToString() + " " + separator + " " + openms.svmmodels[i].Unit + " " + separator + " " + openms.svmmodels[i].Sec.ToString("0.####")
                            + " " + separator + " " + openms.svmmodels[i].R2.ToString("0.####") + " "+ separator + " " + separator + " " + separator +  " " + openms.svmmodels[i].Type + " "  + separator + " " +
                            openms.svmmodels[i].Validated.Replace("\n", ", ") + "\n";
                    else
                        outstring = outstring + openms.svmmodels[i].Name + " " + separator + " " + openms.svmmodels[i].Ns.ToString() + " " + separator + " " + openms.svmmodels[i].Unit + " " + separator + " " + openms.svmmodels[i].Sec.ToString("0.####") + " " + separator + " " +
                            openms.svmmodels[i].R2.ToString("0.####") + " "+ separator + " " + separator + " " + separator + " " + openms.svmmodels[i].Type + "\n";
                }
            if (openms.annmodels != null && openms.annmodels.Count > 0)
                outstring = outstring + "\nName " + separator + " Ns " + separator + " Unit " + separator + " SEC " + separator + " R2_Cal " + separator + " " + separator + " " +
                     separator + " Type " + separator + " Validated \n";
            if (openms.annmodels != null)
                for (int i = 0; i < openms.annmodels.Count; i++)
                {
                    if (openms.annmodels[i].Validated != null)
                        outstring = outstring + openms.annmodels[i].Name + " " + separator + " " + openms.annmodels[i].Ns.ToString() + " " + separator + " " + openms.annmodels[i].Unit + " " + separator + " " +
                            openms.annmodels[i].Sec.ToString("0.####") + " " + separator + " " + openms.annmodels[i].R2.ToString("0.####")+ " " + separator + " " + separator + " " + separator + " "
                            + openms.annmodels[i].Type + " " + separator + " " + openms.annmodels[i].Validated.Replace("\n", ", ") + "\n";
                    else
                        outstring = outstring + openms.annmodels[i].Name + " " + separator + " " + openms.annmodels[i].Ns.ToString() + " " + separator + " " + openms.annmodels[i].Unit + " " + separator + " " +
                            openms.annmodels[i].Sec.ToString("0.####") + " " + separator + " " + openms.annmodels[i].R2.ToString("0.####") + " "+ separator + " " + separator + " " + separator + " "+ openms.annmodels[i].Type + " " + separator + " \n";
                }
            // Calculated models show their Unit, and their Description under a Formula header,
            // with the Ns cell left blank.
            if (openms.calcmodels != null && openms.calcmodels.Count > 0)
                outstring = outstring + "\nName " + separator + " " + separator + " Unit " + separator + " Formula " + separator + " "
                    + separator + " "+ separator + " " + separator + " Type " + separator + "  \n";
            if (openms.calcmodels != null)
                for (int i = 0; i < openms.calcmodels.Count; i++)
                {
                    outstring = outstring + openms.calcmodels[i].Name + " " + separator + " " + separator + " "+ openms.calcmodels[i].Unit + " " + separator + " "+ openms.calcmodels[i].Description + " " + separator + " "
                       + separator + " "+ separator + " "+ separator + " "+ openms.calcmodels[i].Type + "\n";
                }
            // The PCA table lists only Name, Ns and Type. Empty cells fill the statistics columns
            // in between.
            if (openms.pcamodels != null && openms.pcamodels.Count > 0)
                outstring = outstring + "\nName " + separator + " Ns  "  + separator + " "+ separator + " "+ separator + " "+ separator + " "+ separator + " "
                    + separator + " Type\n";
            if (openms.pcamodels != null)
                for (int i = 0; i < openms.pcamodels.Count; i++)
                {
                    outstring = outstring + openms.pcamodels[i].Name + " " + separator + " " + openms.pcamodels[i].Ns.ToString() + " "+separator + " " + separator + " " + separator + " " + separator
                        + " "+ separator + " " + separator + " " + openms.pcamodels[i].Type + "\n";
                }
            // PDF path. A fresh Documentation instance and document are assigned to the doc and
            // docu fields, replacing whatever those fields held before.
            if (flag)
            {
                doc = new Documentation();
                docu = doc.CreateDocument();
                // Content is written in order: title, report text, then the timestamp line.
                // CloseDocument is the call that receives the output path.
                doc.WriteToDocument(docu, "Model Set Report", 0);
                doc.WriteToDocument(docu, outstring, false);
                DateTime dt = DateTime.Now;
                // The file name follows MS_<set name>_<yyyyMMdd-HHmmss>.pdf inside pathname, so
                // exports made in different seconds get different names. The same DateTime value
                // feeds both the file name and the printed date.
                string outputpdf = pathname + "\\MS_" + aktivemodelset.Name + "_" + $"{dt:yyyyMMdd-HHmmss}" + ".pdf";
                doc.WriteToDocument(docu, "\n\nDate: " + $"{dt:yyyy-MM-dd HH:mm:ss}", false);
                doc.CloseDocument(docu, outputpdf);
                // Blocks the current thread for five seconds before the open request is queued.
                Thread.Sleep(5000);
                // Opening is queued on the window's dispatcher at ApplicationIdle priority, so it
                // runs only after higher-priority dispatcher work, such as rendering, has been
                // processed.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                {
                    Process cmd = new Process();
                    cmd.StartInfo = new ProcessStartInfo(outputpdf);
                    cmd.StartInfo.CreateNoWindow = true;
                    // With UseShellExecute set, the operating system opens the PDF with the
                    // program associated with its file type. With it false, Start would try to run
                    // the path as an executable.
                    cmd.StartInfo.UseShellExecute = true;
                    try
                    {
                        // If opening fails, for example when no program is associated with the
                        // file type, the exception goes to the error log instead of the user. The
                        // written file stays where it is.
                        cmd.Start();
                    }
                    catch (Exception ex)
                    {
                        // Message and stack trace are combined into one text for WriteErrorLog.
                        string error = ex.Message + "\n\n" + ex.StackTrace.ToString();
                        WriteErrorLog(error);
                    }
                }));
            }
            else
            {
                // Clipboard path: no PDF is created, and the user is told the copy finished.
                Clipboard.SetDataObject(outstring);
                OnInformation("Saving model set information to clipboard finished.");
            }
        }

        /// <summary>
        /// Moves the selected models one place up within their own type list, then rebuilds the
        /// grid. Models only move among models of the same type, so the grid keeps its grouping.
        /// For example, with PLS models A, B, C and C selected, Move(2, 1) turns the list into A,
        /// C, B.
        /// </summary>
        private void OnModelsMoveUp(object sender, EventArgs e)
        {
            // The selection is copied first because the grid is emptied and refilled inside the
            // loop below. That changes SelectedItems while it would otherwise still be enumerated.
            ObservableCollection<object> ocLines = new ObservableCollection<object>();
            foreach (object data in myModelSetData.SelectedItems)
            {
                ocLines.Add(data);
            }
            for (int i = 0; i < ocLines.Count; i++)
            {
                if (ocLines[i] is PLSModel)
                {
                    // Selected objects are matched against the list with ==. After Move(j, j - 1)
                    // the search continues at j + 1, but the moved model now sits behind the loop
                    // index, so it is not moved a second time.
                    for (int j = 0; j < aktivemodelset.models.Count; j++)
                        if (ocLines[i] as PLSModel == aktivemodelset.models[j])
                        {
                            // A model that is already first stops the whole operation. Models
                            // handled earlier in the selection stay moved, and the grid was
                            // already rebuilt for them; the remaining selected models are left
                            // where they are.
                            if (j == 0)
                            {
                                OnInformation("Model " + (ocLines[i] as PLSModel).Name + " is already at top of the PLS models.");
                                return;
                            }
                            // ObservableCollection.Move raises a change notification for the list
                            // itself. The grid is still refilled by hand below, because it is
                            // filled through Items rather than bound.
                            aktivemodelset.models.Move(j, j - 1);
                        }
                }
                else if (ocLines[i] is MLRModel)
                {
                    for (int j = 0; j < aktivemodelset.mlrmodels.Count; j++)
                        if (ocLines[i] as MLRModel == aktivemodelset.mlrmodels[j])
                        {
                            if (j == 0)
                            {
                                OnInformation("Model " + (ocLines[i] as MLRModel).Name + " is already at top of the MLR models.");
                                return;
                            }
                            aktivemodelset.mlrmodels.Move(j, j - 1);
                        }
                }
                else if (ocLines[i] is LOCALModel)
                {
                    for (int j = 0; j < aktivemodelset.localmodels.Count; j++)
                        if (ocLines[i] as LOCALModel == aktivemodelset.localmodels[j])
                        {
                            if (j == 0)
                            {
                                OnInformation("Model " + (ocLines[i] as LOCALModel).Name + " is already at top of the LOCAL models.");
                                return;
                            }
                            aktivemodelset.localmodels.Move(j, j - 1);
                        }
                }
                else if (ocLines[i] is SVMModel)
                {
                    for (int j = 0; j < aktivemodelset.svmmodels.Count; j++)
                        if (ocLines[i] as SVMModel == aktivemodelset.svmmodels[j])
                        {
                            if (j == 0)
                            {
                                OnInformation("Model " + (ocLines[i] as SVMModel).Name + " is already at top of the SVM models.");
                                return;
                            }
                            aktivemodelset.svmmodels.Move(j, j - 1);
                        }
                }
                else if (ocLines[i] is CalcModel)
                {
                    for (int j = 0; j < aktivemodelset.calcmodels.Count; j++)
                        if (ocLines[i] as CalcModel == aktivemodelset.calcmodels[j])
                        {
                            if (j == 0)
                            {
                                OnInformation("Model " + (ocLines[i] as CalcModel).Name + " is already at top of the calculated models.");
                                return;
                            }
                            aktivemodelset.calcmodels.Move(j, j - 1);
                        }
                }
                else if (ocLines[i] is PCAModel)
                {
                    for (int j = 0; j < aktivemodelset.pcamodels.Count; j++)
                        if (ocLines[i] as PCAModel == aktivemodelset.pcamodels[j])
                        {
                            if (j == 0)
                            {
                                OnInformation("Model " + (ocLines[i] as PCAModel).Name + " is already at top of the PCA models.");
                                return;
                            }
                            aktivemodelset.pcamodels.Move(j, j - 1);
                        }
                }

                // The rebuild runs once per selected model, inside the loop. ItemsSource is
                // cleared first because WPF does not allow Items to be changed while ItemsSource
                // is set.
                myModelSetData.ItemsSource = null;
                myModelSetData.AutoGenerateColumns = false;

                // Items are removed from the end, so each RemoveAt index is still valid after the
                // previous removal.
                for (int j = myModelSetData.Items.Count; j > 0; j--)
                    myModelSetData.Items.RemoveAt(j - 1);

                // Refill in the fixed order PLS, MLR, LOCAL, SVM, ANN, calculated, PCA. Within
                // each type, the list order now reflects the move.
                foreach (PLSModel md in aktivemodelset.models)
                    myModelSetData.Items.Add(md);
                foreach (MLRModel md in aktivemodelset.mlrmodels)
                    myModelSetData.Items.Add(md);
                foreach (LOCALModel md in aktivemodelset.localmodels)
                    myModelSetData.Items.Add(md);
                foreach (SVMModel md in aktivemodelset.svmmodels)
                    myModelSetData.Items.Add(md);
                foreach (ANNModel md in aktivemodelset.annmodels)
                    myModelSetData.Items.Add(md);
                foreach (CalcModel md in aktivemodelset.calcmodels)
                    myModelSetData.Items.Add(md);
                foreach (PCAModel md in aktivemodelset.pcamodels)
                    myModelSetData.Items.Add(md);
                // Refresh makes the grid regenerate its rows from the refilled Items.
                myModelSetData.Items.Refresh();
            }
        }

        /// <summary>
        /// Mirror of OnModelsMoveUp: moves the selected models one place down in their own list and
        /// rebuilds the grid after each one. The selection snapshot is walked from its last entry
        /// to its first. For example, with PLS models A, B, C and A selected, Move(0, 1) gives B,
        /// A, C.
        /// </summary>
        private void OnModelsMoveDown(object sender, EventArgs e)
        {
            ObservableCollection<object> ocLines = new ObservableCollection<object>();
            foreach (object data in myModelSetData.SelectedItems)
            {
                ocLines.Add(data);
            }
            for (int i = ocLines.Count-1; i > -1; i--)
            {
                if (ocLines[i] is PLSModel)
                {
                    // The list is searched from its end. After Move(j, j + 1) the moved model sits
                    // above j, so the downward search does not meet it again.
                    for (int j = aktivemodelset.models.Count-1; j > -1; j--)
                        if (ocLines[i] as PLSModel == aktivemodelset.models[j])
                        {
                            // A model that is already last ends the whole operation. Selections
                            // handled before it stay moved, and those still to come are not moved.
                            if (j == aktivemodelset.models.Count - 1)
                            {
                                OnInformation("Model " + (ocLines[i] as PLSModel).Name + " is already at the end of the PLS models.");
                                return;
                            }
                            // Swaps the model with its successor, so the last index is the
                            // boundary checked above.
                            aktivemodelset.models.Move(j, j + 1);
                        }
                }
                else if (ocLines[i] is MLRModel)
                {
                    for (int j = aktivemodelset.mlrmodels.Count - 1; j > -1; j--)
                        if (ocLines[i] as MLRModel == aktivemodelset.mlrmodels[j])
                        {
                            if (j == aktivemodelset.mlrmodels.Count - 1)
                            {
                                OnInformation("Model " + (ocLines[i] as MLRModel).Name + " is already at the end of the MLR models.");
                                return;
                            }
                            aktivemodelset.mlrmodels.Move(j, j + 1);
                        }
                }
                else if (ocLines[i] is LOCALModel)
                {
                    for (int j = aktivemodelset.localmodels.Count - 1; j > -1; j--)
                        if (ocLines[i] as LOCALModel == aktivemodelset.localmodels[j])
                        {
                            if (j == aktivemodelset.localmodels.Count - 1)
                            {
                                OnInformation("Model " + (ocLines[i] as LOCALModel).Name + " is already at the end of the LOCAL models.");
                                return;
                            }
                            aktivemodelset.localmodels.Move(j, j + 1);
                        }
                }
                else if (ocLines[i] is SVMModel)
                {
                    for (int j = aktivemodelset.svmmodels.Count - 1; j > -1; j--)
                        if (ocLines[i] as SVMModel == aktivemodelset.svmmodels[j])
                        {
                            if (j == aktivemodelset.svmmodels.Count - 1)
                            {
                                OnInformation("Model " + (ocLines[i] as SVMModel).Name + " is already at the end of the SVM models.");
                                return;
                            }
                            aktivemodelset.svmmodels.Move(j, j + 1);
                        }
                }
                else if (ocLines[i] is CalcModel)
                {
                    for (int j = aktivemodelset.calcmodels.Count - 1; j > -1; j--)
                        if (ocLines[i] as CalcModel == aktivemodelset.calcmodels[j])
                        {
                            if (j == aktivemodelset.calcmodels.Count - 1)
                            {
                                OnInformation("Model " + (ocLines[i] as CalcModel).Name + " is already at the end of the calculated models.");
                                return;
                            }
                            aktivemodelset.calcmodels.Move(j, j + 1);
                        }
                }
                else if (ocLines[i] is PCAModel)
                {
                    for (int j = aktivemodelset.pcamodels.Count - 1; j > -1; j--)
                        if (ocLines[i] as PCAModel == aktivemodelset.pcamodels[j])
                        {
                            if (j == aktivemodelset.pcamodels.Count - 1)
                            {
                                OnInformation("Model " + (ocLines[i] as PCAModel).Name + " is already at the end of the PCA models.");
                                return;
                            }
                            aktivemodelset.pcamodels.Move(j, j + 1);
                        }

                }
                // Same rebuild as in OnModelsMoveUp: ItemsSource is cleared, Items are emptied
                // from the end and then refilled in type order.
                myModelSetData.ItemsSource = null;
                myModelSetData.AutoGenerateColumns = false;

                for (int j = myModelSetData.Items.Count; j > 0; j--)
                    myModelSetData.Items.RemoveAt(j - 1);

                foreach (PLSModel md in aktivemodelset.models)
                    myModelSetData.Items.Add(md);
                foreach (MLRModel md in aktivemodelset.mlrmodels)
                    myModelSetData.Items.Add(md);
                foreach (LOCALModel md in aktivemodelset.localmodels)
                    myModelSetData.Items.Add(md);
                foreach (SVMModel md in aktivemodelset.svmmodels)
                    myModelSetData.Items.Add(md);
                foreach (ANNModel md in aktivemodelset.annmodels)
                    myModelSetData.Items.Add(md);
                foreach (CalcModel md in aktivemodelset.calcmodels)
                    myModelSetData.Items.Add(md);
                foreach (PCAModel md in aktivemodelset.pcamodels)
                    myModelSetData.Items.Add(md);
                myModelSetData.Items.Refresh();
            }

        }

        /// <summary>
        /// Routed event entry that forwards to the parameterless overload, so other code can switch
        /// to the MLR view without event arguments.
        /// </summary>
        private void OnMLRSelect(object sender, RoutedEventArgs e)
        {
            OnMLRSelect();
        }

        /// <summary>
        /// Switches the view to the MLR panels. ClearScreen runs first, then the MLR tab control
        /// and the left model tab control are made visible.
        /// </summary>
        private void OnMLRSelect()
        {
            ClearScreen();

            TabControl_MLRs.Visibility = Visibility.Visible;

            myTC_ModelsLeft.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The two overloads both forward to the parameterless OnProjectMLRsMouseUp. This lets the
        /// same logic serve handlers declared with EventArgs and with MouseButtonEventArgs.
        /// </summary>
        private void OnProjectMLRsMouseUp(object sender, EventArgs e)
        {
            OnProjectMLRsMouseUp();
        }
        private void OnProjectMLRsMouseUp(object sender, MouseButtonEventArgs e)
        {
            OnProjectMLRsMouseUp();
        }
        #endregion
    }
}

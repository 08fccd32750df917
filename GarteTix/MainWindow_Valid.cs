/*
 * Builds a PDF validation report from whichever validation list is showing, then lets the user
 * save it and opens the saved file with the default application. One method walks the chosen
 * validations several times, each time adding one section to a MigraDocCore document in a fixed
 * order: validated models, statistics from the matching model lists, the first validation's sample
 * set, constituent statistics, transfer models, validation results, and date and signature lines.
 * When asked, it also adds a chart and a per-sample table for each validation. Shared fields
 * supply the data and settings, including the model lists, `defaults[0]`, `pathtemp`, `pathname`
 * and the `NotCaseSensitive` and `PETER` flags. Throughout, the `row` variable always holds a new
 * empty row appended after the last filled one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro;
using System.Windows.Shell;

namespace GarteTix
{
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// When `lon` is true, a detail section with a chart and a sample table is added for every
        /// validation after the signature lines. Several steps read only the first validation as
        /// representative of the whole set: its sample set, whether a transfer table appears, its
        /// Group in the suggested file name, and, inside the results, its sample set constituents.
        /// The report is built fully in memory and written to disk only if the save dialog is
        /// confirmed.
        /// </summary>
        private void OnDocumentValPDF(bool lon)
        {
            // `tempval` starts as an empty collection and keeps it when neither grid has items.
            // Otherwise it is pointed at one of the two field collections, so it refers to that
            // same object rather than a copy.
            System.Collections.ObjectModel.ObservableCollection<Validation> tempval = new System.Collections.ObjectModel.ObservableCollection<Validation>();
            // The saved list takes priority. `newValidations` is used only when the saved grid is
            // empty and the new grid has at least one item.
            if (myValidationData.Items.Count > 0)
                tempval = savedValidations;
            else
                if (myNewValidationData.Items.Count > 0)
                tempval = newValidations;

            // Plain text goes through the `Documentation` helper, while tables are appended
            // directly to `document.LastSection`. The PDF therefore shows content in exactly the
            // order of these calls, and moving a call moves that block in the report.
            Documentation doc = new Documentation();
            MigraDocCore.DocumentObjectModel.Document document = doc.CreateDocument();
            doc.WriteToDocument(document, "Alligator - Validation Report", 0);
            // Writing an empty string is how this method inserts a blank spacer line between
            // blocks. The same pattern repeats before and after each table.
            doc.WriteToDocument(document, "", 0);
            doc.WriteToDocument(document, "Models validated:", 1);
            doc.WriteToDocument(document, "", 0);

            // The first table lists each validation's model over two lines per entry. The column
            // widths are 1, 3, 7, 4 and 2 cm, plus a 0 cm column that takes no space but still
            // exists, so cell index 5 is valid and can absorb a merge.
            MigraDocCore.DocumentObjectModel.Tables.Table table = new MigraDocCore.DocumentObjectModel.Tables.Table();
            table.Rows.LeftIndent = 0;

            MigraDocCore.DocumentObjectModel.Tables.Column column = table.AddColumn("1cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Left;

            column = table.AddColumn("3cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Left;
            
            column = table.AddColumn("7cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Left;

            column = table.AddColumn("4cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Left;

            column = table.AddColumn("2cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Left;

            column = table.AddColumn("0cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Left;

            // `HeadingFormat` marks this row as a table heading, which MigraDoc repeats at the top
            // of each page the table spans. Each slash-separated label names the field shown on
            // the first and second line of an entry.
            MigraDocCore.DocumentObjectModel.Tables.Row row = table.AddRow();
            row.HeadingFormat = true;
            row.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Left;
            row.Format.Font.Bold = true;
            row.Borders.Top.Width = 0.5;
            row.TopPadding = 2;

            // The header cells are filled by position and must line up with the cell indices used
            // for the data rows below: Pos., then Name or Mn, then UID or Description, then Group
            // or Type, then Created.
            row.Cells[0].AddParagraph("Pos.");
            row.Cells[1].AddParagraph("Name: / Serial no:");
            row.Cells[2].AddParagraph("UID: / Description:");
            row.Cells[3].AddParagraph("Group: / Type:");
            row.Cells[4].AddParagraph("Created:");
            row.BottomPadding = 2;
            row.Borders.Bottom.Width = 0.5;

            // From here on, `row` is always an empty row waiting to be filled. Every block fills
            // it and then calls `AddRow`, so the table always ends with one empty row, which later
            // carries the closing border.
            row = table.AddRow();
            System.DateTime now;

            // Positions are `c + 1`, so the first validation is listed as 1 whether or not it has
            // a model. That keeps numbering consistent with the later tables that use the same
            // counter.
            for (int c = 0; c < tempval.Count; c++)
            {
                // A validation with a model takes two rows. One without a model takes a single row
                // with a placeholder, so the table length depends on how many models are set.
                if (tempval.ElementAt(c).Model != null)
                 {
                    row.Cells[0].AddParagraph((c + 1).ToString());
                    row.Cells[1].AddParagraph(tempval.ElementAt(c).Model.Name);

                    // If `UID` is null, the UID cell stays empty rather than receiving a null
                    // paragraph. Name and Group are added without such a check.
                    if (tempval.ElementAt(c).Model.UID != null)
                        row.Cells[2].AddParagraph(tempval.ElementAt(c).Model.UID);

                    row.Cells[3].AddParagraph(tempval.ElementAt(c).Model.Group);
                    // `MergeRight = 2` joins cells 3, 4 and 5 on this first line, so a long Group
                    // text can run across the Created column and the 0 cm column. The second line
                    // still uses cell 3 and cell 4 separately.
                    row.Cells[3].MergeRight = 2;

                    // Only the first line of each entry gets top padding. This puts visible space
                    // between entries while keeping the two lines of one entry close together.
                    row.TopPadding = 3;
                    row = table.AddRow();

                    // The second line repeats the cell layout with other fields: Mn under Name
                    // (skipped when null), then Description, Type and the Created date in the
                    // short date format of the current culture.
                    if (tempval.ElementAt(c).Model.Mn != null)
                        row.Cells[1].AddParagraph(tempval.ElementAt(c).Model.Mn);
                    row.Cells[2].AddParagraph(tempval.ElementAt(c).Model.Description);
                    row.Cells[3].AddParagraph(tempval.ElementAt(c).Model.Type);
                    row.Cells[4].AddParagraph(tempval.ElementAt(c).Model.Created.ToShortDateString());

                    // After the second line, a fresh empty row is appended, which keeps the rule
                    // that `row` always points at an unfilled row.
                    row = table.AddRow();
                 }
                else
                {
                    // For a validation without a model, the name comes from the validation itself,
                    // and "(still missing)" is shown where the UID would be. No second line is
                    // added.
                    row.Cells[0].AddParagraph((c + 1).ToString());
                    row.Cells[1].AddParagraph(tempval.ElementAt(c).Name);
                    row.Cells[2].AddParagraph("(still missing)");
                    row = table.AddRow();

                }
            }
            // The trailing empty row receives the bottom padding and a top border. That border
            // draws the line closing the table under the last entry.
            row.BottomPadding = 2;
            row.Borders.Top.Width = 0.5;

            document.LastSection.Add(table);

            doc.WriteToDocument(document, "", 0);

            // The second table reuses the `table`, `column` and `row` variables for a new
            // 11-column statistics table. The earlier table is already in the section, so
            // reassigning the variables does not affect it.
            table = new MigraDocCore.DocumentObjectModel.Tables.Table();
            table.Rows.LeftIndent = 0;

            column = table.AddColumn("0.7cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

            column = table.AddColumn("3cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

            column = table.AddColumn("1cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

            column = table.AddColumn("1.5cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

            column = table.AddColumn("1.5cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

            column = table.AddColumn("1.5cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

            column = table.AddColumn("1.5cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

            column = table.AddColumn("1.5cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

            column = table.AddColumn("1.5cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

            column = table.AddColumn("1.5cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

            column = table.AddColumn("1.5cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

            // The combined headers "SEC / RMSEP" and "RMSECV / SEP" exist because different model
            // types fill these two columns with different statistics, as the per-type blocks below
            // show.
            row = table.AddRow();
            row.HeadingFormat = true;
            row.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;
            row.Format.Font.Bold = true;
            row.Borders.Top.Width = 0.5;
            row.Borders.Bottom.Width = 0.5;
            row.BottomPadding = 2;
            row.TopPadding = 2;

            row.Cells[0].AddParagraph("Pos.");
            row.Cells[1].AddParagraph("Constituent");
            row.Cells[2].AddParagraph("n");
            row.Cells[3].AddParagraph("Unit");
            row.Cells[4].AddParagraph("Mean");
            row.Cells[5].AddParagraph("Min");
            row.Cells[6].AddParagraph("Max");
            row.Cells[7].AddParagraph("SD");
            row.Cells[8].AddParagraph("SEC / RMSEP");
            row.Cells[9].AddParagraph("RMSECV / SEP");
            row.Cells[10].AddParagraph("R²");

            row = table.AddRow();

            // Validations without a model get no row in this table. Those whose model matches no
            // entry in the corresponding list are skipped too, so position numbers can have gaps.
            for (int c = 0; c < tempval.Count; c++)
            {
                if (tempval.ElementAt(c).Model != null)
                {
                    // A PLS model is matched by UID when it has one. Without a UID, it must match
                    // on both Name and Created. For example, a model with null UID, Name "Fat" and
                    // a given Created date matches only a `plsmodels` entry with that same name
                    // and date. Each matching entry adds its own row.
                    if (tempval.ElementAt(c).Model.Type == "PLS")
                        for (int p = 0; p < plsmodels.Count(); p++)
                            if ((tempval.ElementAt(c).Model.UID != null && tempval.ElementAt(c).Model.UID == plsmodels[p].UID) || (tempval.ElementAt(c).Model.UID == null && tempval.ElementAt(c).Model.Name == plsmodels[p].Name && tempval.ElementAt(c).Model.Created == plsmodels[p].Created))
                            {
                                // The position is `c + 1`, the validation's index, so the same
                                // number refers to the same validation here and in the first
                                // table.
                                row.Cells[0].AddParagraph((c + 1).ToString());
                                row.Cells[1].AddParagraph(tempval.ElementAt(c).Model.Name);
                                row.Cells[1].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Left;
                                // Format "N0" prints no decimals but includes the culture's group
                                // separator, for example 1234 becomes "1,234" under an English
                                // culture.
                                row.Cells[2].AddParagraph(plsmodels[p].Ns.ToString("N0"));
                                row.Cells[2].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                                row.Cells[3].AddParagraph(plsmodels[p].Unit);
                                row.Cells[3].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Left;

                                // Values are first rounded to `defaults[0].DecimalsResults`
                                // places, then formatted with that many decimals. With 2 decimals,
                                // a mean of 12.3456 becomes "12.35". `Math.Round` uses
                                // round-half-to-even by default.
                                row.Cells[4].AddParagraph((Math.Round(plsmodels[p].Mean, defaults[0].DecimalsResults)).ToString("N" + defaults[0].DecimalsResults.ToString()));
                                row.Cells[4].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                                row.Cells[5].AddParagraph((Math.Round(plsmodels[p].Min, defaults[0].DecimalsResults)).ToString("N" + defaults[0].DecimalsResults.ToString()));
                                row.Cells[5].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                                row.Cells[6].AddParagraph(Math.Round(plsmodels[p].Max, defaults[0].DecimalsResults).ToString("N" + defaults[0].DecimalsResults.ToString()));
                                row.Cells[6].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                                row.Cells[7].AddParagraph(Math.Round(plsmodels[p].Sd, defaults[0].DecimalsResults).ToString("N" + defaults[0].DecimalsResults.ToString()));
                                row.Cells[7].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                                row.Cells[8].AddParagraph(Math.Round(plsmodels[p].Sec, defaults[0].DecimalsResults).ToString("N" + defaults[0].DecimalsResults.ToString()));
                                row.Cells[8].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                                row.Cells[9].AddParagraph(Math.Round(plsmodels[p].Rmsecv, defaults[0].DecimalsResults).ToString("N" + defaults[0].DecimalsResults.ToString()));
                                row.Cells[9].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                                // R² always uses four decimals regardless of the results setting.
                                // For example, 0.912345 becomes "0.9123".
                                row.Cells[10].AddParagraph(Math.Round(plsmodels[p].R2, 4).ToString("N4"));
                                row.Cells[10].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                                row = table.AddRow();
                            }
                    // MLR, LOCAL, SVM and ANN models are matched only by comparing UID strings.
                    // There is no Name and Created fallback as there is for PLS.
                    if (tempval.ElementAt(c).Model.Type == "MLR")
                        for (int cp = 0; cp < mlrmodels.Count(); cp++)
                            if (tempval.ElementAt(c).Model.UID == mlrmodels[cp].UID)
                            {
                                row.Cells[0].AddParagraph((c + 1).ToString());
                                row.Cells[1].AddParagraph(tempval.ElementAt(c).Model.Name);
                                row.Cells[1].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Left;
                                row.Cells[2].AddParagraph(mlrmodels[cp].Ns.ToString("N0"));
                                row.Cells[2].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                                row.Cells[3].AddParagraph(mlrmodels[cp].Unit);
                                row.Cells[3].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Left;

                                row.Cells[4].AddParagraph((Math.Round(mlrmodels[cp].Mean, defaults[0].DecimalsResults)).ToString("N" + defaults[0].DecimalsResults.ToString()));
                                row.Cells[4].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                                row.Cells[5].AddParagraph((Math.Round(mlrmodels[cp].Min, defaults[0].DecimalsResults)).ToString("N" + defaults[0].DecimalsResults.ToString()));
                                row.Cells[5].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                                row.Cells[6].AddParagraph(Math.Round(mlrmodels[cp].Max, defaults[0].DecimalsResults).ToString("N" + defaults[0].DecimalsResults.ToString()));
                                row.Cells[6].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                                row.Cells[7].AddParagraph(Math.Round(mlrmodels[cp].Sd, defaults[0].DecimalsResults).ToString("N" + defaults[0].DecimalsResults.ToString()));
                                row.Cells[7].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                                row.Cells[8].AddParagraph(Math.Round(mlrmodels[cp].Sec, defaults[0].DecimalsResults).ToString("N" + defaults[0].DecimalsResults.ToString()));
                                row.Cells[8].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                                // MLR fills the RMSECV / SEP column with an empty paragraph and
                                // takes its R² column value from `R2c` instead of `R2`.
                                row.Cells[9].AddParagraph("");
                                row.Cells[9].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                                row.Cells[10].AddParagraph(Math.Round(mlrmodels[cp].R2c, 4).ToString("N4"));
                                row.Cells[10].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                                row = table.AddRow();
                            }
                    // LOCAL models take the n value from `Nsdb`, and place `Rmsep` and `Sep` in
                    // the two combined columns. This is what the slash-separated header labels
                    // allow for.
                    if (tempval.ElementAt(c).Model.Type == "LOCAL")
                        for (int d = 0; d < localmodels.Count(); d++)
                            if (tempval.ElementAt(c).Model.UID == localmodels[d].UID)
                            {
                                row.Cells[0].AddParagraph((c + 1).ToString());
                                row.Cells[1].AddParagraph(tempval.ElementAt(c).Model.Name);
                                row.Cells[1].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Left;
                                row.Cells[2].AddParagraph(localmodels[d].Nsdb.ToString("N0"));
                                row.Cells[2].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                                row.Cells[3].AddParagraph(localmodels[d].Unit);
                                row.Cells[3].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Left;

                                row.Cells[4].AddParagraph((Math.Round(localmodels[d].Mean, defaults[0].DecimalsResults)).ToString("N" + defaults[0].DecimalsResults.ToString()));
                                row.Cells[4].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                                row.Cells[5].AddParagraph((Math.Round(localmodels[d].Min, defaults[0].DecimalsResults)).ToString("N" + defaults[0].DecimalsResults.ToString()));
                                row.Cells[5].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                                row.Cells[6].AddParagraph(Math.Round(localmodels[d].Max, defaults[0].DecimalsResults).ToString("N" + defaults[0].DecimalsResults.ToString()));
                                row.Cells[6].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                                row.Cells[7].AddParagraph(Math.Round(localmodels[d].Sd, defaults[0].DecimalsResults).ToString("N" + defaults[0].DecimalsResults.ToString()));
                                row.Cells[7].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                                row.Cells[8].AddParagraph(Math.Round(localmodels[d].Rmsep, defaults[0].DecimalsResults).ToString("N" + defaults[0].DecimalsResults.ToString()));
                                row.Cells[8].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                                row.Cells[9].AddParagraph(Math.Round(localmodels[d].Sep, defaults[0].DecimalsResults).ToString("N" + defaults[0].DecimalsResults.ToString()));
                                row.Cells[9].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                                row.Cells[10].AddParagraph(Math.Round(localmodels[d].R2, 4).ToString("N4"));
                                row.Cells[10].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                                row = table.AddRow();
                            }
                    // SVM rows fill the same columns as PLS rows: `Sec` and `Rmsecv` in the
                    // combined columns and `R2` in the last one.
                    if (tempval.ElementAt(c).Model.Type == "SVM")
                        for (int cf = 0; cf < svmmodels.Count(); cf++)
                            if (tempval.ElementAt(c).Model.UID == svmmodels[cf].UID)
                            {
                                row.Cells[0].AddParagraph((c + 1).ToString());
                                row.Cells[1].AddParagraph(tempval.ElementAt(c).Model.Name);
                                row.Cells[1].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Left;
                                row.Cells[2].AddParagraph(svmmodels[cf].Ns.ToString("N0"));
                                row.Cells[2].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Left;

                                row.Cells[3].AddParagraph(svmmodels[cf].Unit);
                                row.Cells[3].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Left;

                                row.Cells[4].AddParagraph((Math.Round(svmmodels[cf].Mean, defaults[0].DecimalsResults)).ToString("N" + defaults[0].DecimalsResults.ToString()));
                                row.Cells[4].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                                row.Cells[5].AddParagraph((Math.Round(svmmodels[cf].Min, defaults[0].DecimalsResults)).ToString("N" + defaults[0].DecimalsResults.ToString()));
                                row.Cells[5].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                                row.Cells[6].AddParagraph(Math.Round(svmmodels[cf].Max, defaults[0].DecimalsResults).ToString("N" + defaults[0].DecimalsResults.ToString()));
                                row.Cells[6].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                                row.Cells[7].AddParagraph(Math.Round(svmmodels[cf].Sd, defaults[0].DecimalsResults).ToString("N" + defaults[0].DecimalsResults.ToString()));
                                row.Cells[7].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                                row.Cells[8].AddParagraph(Math.Round(svmmodels[cf].Sec, defaults[0].DecimalsResults).ToString("N" + defaults[0].DecimalsResults.ToString()));
                                row.Cells[8].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                                row.Cells[9].AddParagraph(Math.Round(svmmodels[cf].Rmsecv, defaults[0].DecimalsResults).ToString("N" + defaults[0].DecimalsResults.ToString()));
                                row.Cells[9].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                                row.Cells[10].AddParagraph(Math.Round(svmmodels[cf].R2, 4).ToString("N4"));
                                row.Cells[10].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                                row = table.AddRow();
                            }
                    // ANN rows follow the SVM layout, with the same fields taken from `annmodels`.
                    if (tempval.ElementAt(c).Model.Type == "ANN")
                        for (int dq = 0; dq < annmodels.Count(); dq++)
                            if (tempval.ElementAt(c).Model.UID == annmodels[dq].UID)
                            {
                                row.Cells[0].AddParagraph((c + 1).ToString());
                                row.Cells[1].AddParagraph(tempval.ElementAt(c).Model.Name);
                                row.Cells[1].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Left;
                                row.Cells[2].AddParagraph(annmodels[dq].Ns.ToString("N0"));
                                row.Cells[2].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Left;

                                row.Cells[3].AddParagraph(annmodels[dq].Unit);
                                row.Cells[3].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Left;

                                row.Cells[4].AddParagraph((Math.Round(annmodels[dq].Mean, defaults[0].DecimalsResults)).ToString("N" + defaults[0].DecimalsResults.ToString()));
                                row.Cells[4].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                                row.Cells[5].AddParagraph((Math.Round(annmodels[dq].Min, defaults[0].DecimalsResults)).ToString("N" + defaults[0].DecimalsResults.ToString()));
                                row.Cells[5].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                                row.Cells[6].AddParagraph(Math.Round(annmodels[dq].Max, defaults[0].DecimalsResults).ToString("N" + defaults[0].DecimalsResults.ToString()));
                                row.Cells[6].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                                row.Cells[7].AddParagraph(Math.Round(annmodels[dq].Sd, defaults[0].DecimalsResults).ToString("N" + defaults[0].DecimalsResults.ToString()));
                                row.Cells[7].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                                row.Cells[8].AddParagraph(Math.Round(annmodels[dq].Sec, defaults[0].DecimalsResults).ToString("N" + defaults[0].DecimalsResults.ToString()));
                                row.Cells[8].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                                row.Cells[9].AddParagraph(Math.Round(annmodels[dq].Rmsecv, defaults[0].DecimalsResults).ToString("N" + defaults[0].DecimalsResults.ToString()));
                                row.Cells[9].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                                row.Cells[10].AddParagraph(Math.Round(annmodels[dq].R2, 4).ToString("N4"));
                                row.Cells[10].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                                row = table.AddRow();
                            }
                }
            }
            // As in the first table, the closing border goes on the empty row left after the last
            // match. If nothing matched, the line sits directly under the header.
            row.BottomPadding = 2;
            row.Borders.Top.Width = 0.5;

            document.LastSection.Add(table);

            doc.WriteToDocument(document, "", 0);
            doc.WriteToDocument(document, "Sample set used in validation:", 1);
            doc.WriteToDocument(document, "", 0);

            // The sample set block uses five columns, three of them 0 cm wide. Labels go in cell 0
            // and values in cell 4, which gives a two-column key/value layout.
            table = new MigraDocCore.DocumentObjectModel.Tables.Table();
            table.Rows.LeftIndent = 0;

            column = table.AddColumn("4cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Left;

            column = table.AddColumn("0.0cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Left;

            column = table.AddColumn("0.0cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Left;

            column = table.AddColumn("0.0cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Left;

            column = table.AddColumn("13cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Left;

            // The header styling applies to the first data line itself, so the "Name:" line prints
            // bold and repeats as a heading. The lines after it are ordinary rows.
            row = table.AddRow();
            row.HeadingFormat = true;
            row.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Left;
            row.Format.Font.Bold = true;
            row.Borders.Top.Width = 0.5;
            row.Borders.Bottom.Width = 0.5;
            row.BottomPadding = 2;
            row.TopPadding = 2;
            row.TopPadding = 2;
            // Only the first validation's sample set is reported, on the assumption that it
            // describes the whole set.
            if (tempval.ElementAt(0).SampleSet != null)
            {
                // Each label/value pair takes one row, and `AddRow` is called between pairs. After
                // the last pair, `row` still points at the filled "Source / Serial no:" row.
                row.Cells[0].AddParagraph("Name: ");
                row.Cells[4].AddParagraph(tempval.ElementAt(0).SampleSet.Name);
                row = table.AddRow();
                row.Cells[0].AddParagraph("Group: ");
                row.Cells[4].AddParagraph(tempval.ElementAt(0).SampleSet.Group);
                row = table.AddRow();
                row.Cells[0].AddParagraph("Description: ");
                row.Cells[4].AddParagraph(tempval.ElementAt(0).SampleSet.Description);
                row = table.AddRow();
                row.Cells[0].AddParagraph("Created: ");
                row.Cells[4].AddParagraph(tempval.ElementAt(0).SampleSet.Created.ToShortDateString());
                row = table.AddRow();
                row.Cells[0].AddParagraph("Source / Serial no: ");
                row.Cells[4].AddParagraph(tempval.ElementAt(0).SampleSet.Mn);
            }
            else
                row.Cells[4].AddParagraph("(still missing)");
            // Padding goes on the last filled row, then an empty row is appended to carry the
            // closing top border.
            row.BottomPadding = 2;
            row = table.AddRow();
            row.Borders.Top.Width = 0.5;

            document.LastSection.Add(table);

            doc.WriteToDocument(document, "", 0);

            // The constituent table has seven columns, all centred by default. Individual cells
            // are realigned left or right when filled.
            table = new MigraDocCore.DocumentObjectModel.Tables.Table();
            table.Rows.LeftIndent = 0;

            column = table.AddColumn("3cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

            column = table.AddColumn("1.6cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

            column = table.AddColumn("1.6cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

            column = table.AddColumn("1.6cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

            column = table.AddColumn("1.6cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

            column = table.AddColumn("1.6cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

            column = table.AddColumn("1.6cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;


            row = table.AddRow();
            row.HeadingFormat = true;
            row.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;
            row.Format.Font.Bold = true;
            row.Borders.Top.Width = 0.5;
            row.Borders.Bottom.Width = 0.5;
            row.BottomPadding = 2;
            row.TopPadding = 2;

            row.Cells[0].AddParagraph("Constituent");
            row.Cells[1].AddParagraph("n");
            row.Cells[2].AddParagraph("Unit");
            row.Cells[3].AddParagraph("Mean");
            row.Cells[4].AddParagraph("Min");
            row.Cells[5].AddParagraph("Max");
            row.Cells[6].AddParagraph("SD");
            row = table.AddRow();
            row.TopPadding = 2;

            // For each constituent of the first validation's sample set, in order, the first
            // validation whose Name matches gets one row. An exact match always counts. A
            // case-insensitive match counts when `NotCaseSensitive` is set. When `PETER` is set,
            // several lower-cased letter substitutions are also tried on both names; for example,
            // with `PETER`, "xp" and "CP" both become "cp" under the 'x' to 'c' replacement and
            // match. A constituent with no matching validation gets no row. The loop does nothing
            // when the sample set is null.
            for (int p = 0; tempval[0].SampleSet != null && p < tempval[0].SampleSet.constituents.Count; p++)
                for (int i = 0; i < tempval.Count; i++)
                    if (tempval[0].SampleSet.constituents[p].Name == tempval[i].Name || (tempval[0].SampleSet.constituents[p].Name.ToLower() == tempval[i].Name.ToLower() && NotCaseSensitive) || (tempval[0].SampleSet.constituents[p].Name.ToLower().Replace('x', 'c') == tempval[i].Name.ToLower().Replace('x', 'c') && PETER) || (tempval[0].SampleSet.constituents[p].Name.ToLower().Replace("tm", "dm") == tempval[i].Name.ToLower().Replace("tm", "dm") && PETER) || (tempval[0].SampleSet.constituents[p].Name.ToLower().Replace("xs", "st") == tempval[i].Name.ToLower().Replace("xs", "st") && PETER) || (tempval[0].SampleSet.constituents[p].Name.ToLower().Replace("xz", "su") == tempval[i].Name.ToLower().Replace("xz", "su") && PETER) || (tempval[0].SampleSet.constituents[p].Name.ToLower().Replace("gb", "gp") == tempval[i].Name.ToLower().Replace("gb", "gp") && PETER))
                {
                    // The name, the Ns value and the statistics come from the matched validation,
                    // while the unit comes from the sample set's constituent entry.
                    row.Cells[0].AddParagraph(tempval.ElementAt(i).Name);
                    row.Cells[0].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Left;

                    row.Cells[1].AddParagraph(tempval.ElementAt(i).Ns.ToString() ?? "");
                    row.Cells[1].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                    row.Cells[2].AddParagraph(tempval[0].SampleSet.constituents[p].Unit);
                    row.Cells[2].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Left;

                    row.Cells[3].AddParagraph((Math.Round(tempval.ElementAt(i).Mean, defaults[0].DecimalsResults)).ToString("N" + defaults[0].DecimalsResults.ToString()) ?? "");
                    row.Cells[3].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                    row.Cells[4].AddParagraph((Math.Round(tempval.ElementAt(i).Min, defaults[0].DecimalsResults)).ToString("N" + defaults[0].DecimalsResults.ToString()) ?? "");
                    row.Cells[4].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                    row.Cells[5].AddParagraph((Math.Round(tempval.ElementAt(i).Max, defaults[0].DecimalsResults)).ToString("N" + defaults[0].DecimalsResults.ToString()) ?? "");
                    row.Cells[5].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                    // The SD column prints the validation's `SDref` value, the same value later
                    // divided by SEP for RDP.
                    row.Cells[6].AddParagraph((Math.Round(tempval.ElementAt(i).SDref, defaults[0].DecimalsResults)).ToString("N" + defaults[0].DecimalsResults.ToString()) ?? "");
                    row.Cells[6].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;


                    row = table.AddRow();

                    // `break` leaves only the inner loop over validations. This stops after the
                    // first match, so each constituent produces at most one row even if several
                    // validations would match.
                    break;
                }
            // The closing line is drawn on the empty row after the last constituent. With no
            // constituents matched, it sits directly under the header.
            row.Borders.Top.Width = 0.5;

            document.LastSection.Add(table);

            doc.WriteToDocument(document, "", 0);


            // The transfer model table appears only when the first validation has a transfer
            // model. Otherwise the whole block, including its table, is left out.
            if (tempval[0].TModel != null)
            {
                table = new MigraDocCore.DocumentObjectModel.Tables.Table();
                table.Rows.LeftIndent = 0;

                // The label sits in cell 1 and the value in cell 4, with two 0 cm columns between
                // them. Cell 0 is kept for the position range, which is written only after a block
                // is complete.
                column = table.AddColumn("1cm");
                column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Left;

                column = table.AddColumn("3cm");
                column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Left;

                column = table.AddColumn("0.0cm");
                column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Left;

                column = table.AddColumn("0.0cm");
                column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Left;

                column = table.AddColumn("13cm");
                column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Left;

                row = table.AddRow();
                row.HeadingFormat = true;
                row.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Left;
                row.Format.Font.Bold = true;
                row.Borders.Top.Width = 0.5;
                row.Borders.Bottom.Width = 0.5;
                row.BottomPadding = 2;
                row.TopPadding = 2;

                row.Cells[0].AddParagraph("Pos.");
                row.Cells[4].AddParagraph("Transfer model");
                row = table.AddRow();
                row.TopPadding = 2;

                // `nstart` and `nstop` hold the first and last validation index of the current
                // block of consecutive validations sharing one transfer model. They become the
                // position label, such as "1" or "1-3".
                int nstart = 0, nstop = 0;
                for (int c = 0; c < tempval.Count; c++)
                {
                    // A new block starts at index 0 or whenever the transfer model differs, by
                    // `!=`, from the previous validation's. Other validations fall to the else
                    // branch and only extend `nstop`, including ones whose transfer model is null.
                    // Trace for models A, A, B: at c=0, a block for A is written; at c=1, nstop
                    // becomes 1; at c=2, "1-2" is written into A's Name row and block B starts.
                    // After the loop, "3" goes into B's Name row.
                    if (tempval[c].TModel != null && (c == 0 || tempval[c].TModel != tempval[c - 1].TModel))
                    {
                        // Before a new block starts, the previous block's position label is
                        // written back. Each block fills five rows, so the Name row of the
                        // previous block is the fifth from the end; a new row is then added for
                        // the next block.
                        if (nstart != c)
                        {
                            if (nstart == nstop)
                                table.Rows[table.Rows.Count - 5].Cells[0].AddParagraph((nstart + 1).ToString() ?? "");
                            else
                                table.Rows[table.Rows.Count - 5].Cells[0].AddParagraph((nstart + 1).ToString() + "-" + (nstop + 1).ToString());
                            row = table.AddRow();
                        }

                        // The first block skips the labelling step because `nstart` equals `c`
                        // (both 0). Every later block labels the previous one before resetting the
                        // range here.
                        nstart = c;
                        nstop = c;

                        // Each block fills exactly five rows and leaves `row` on its last, filled
                        // row, with no trailing empty row. That fixed count is what lets
                        // `Rows.Count - 5` find the block's Name row.
                        row.Cells[1].AddParagraph("Name: ");
                        row.Cells[4].AddParagraph(tempval[c].TModel.Name);
                        row = table.AddRow();
                        row.Cells[1].AddParagraph("Group: ");
                        row.Cells[4].AddParagraph(tempval[c].TModel.Group);
                        row = table.AddRow();
                        row.Cells[1].AddParagraph("Description: ");
                        row.Cells[4].AddParagraph(tempval[c].TModel.Description);
                        row = table.AddRow();
                        row.Cells[1].AddParagraph("Created: ");
                        row.Cells[4].AddParagraph(tempval[c].TModel.Created.ToShortDateString());
                        row = table.AddRow();
                        row.Cells[1].AddParagraph("Transfer: ");
                        // The transfer line joins the `Sn` and `Mn` strings with the source and
                        // target wording.
                        row.Cells[4].AddParagraph(tempval[c].TModel.Sn + " (source) to " + tempval[c].TModel.Mn + " (target)");
                    }
                    else
                        nstop = c;
                }

                // The last block is labelled after the loop, since no following block triggers it.
                // Its Name row is again five rows from the end, because no empty row has been
                // added yet.
                row.BottomPadding = 2;
                if (nstart == nstop)
                    table.Rows[table.Rows.Count - 5].Cells[0].AddParagraph((nstart + 1).ToString() ?? "");
                else
                    table.Rows[table.Rows.Count - 5].Cells[0].AddParagraph((nstart + 1).ToString() + "-" + (nstop + 1).ToString());

                // Only after the final label is written may the closing empty row be added. Adding
                // it earlier would shift the `Count - 5` offset by one row.
                row = table.AddRow();
                row.Borders.Top.Width = 0.5;

                document.LastSection.Add(table);
            }
            doc.WriteToDocument(document, "", 0);
            doc.WriteToDocument(document, "Validation results:", 1);
            doc.WriteToDocument(document, "", 0);

            // The results table has 13 columns: nine for position, name and statistics, RDP, and
            // three average outlier columns filled only for some model types.
            table = new MigraDocCore.DocumentObjectModel.Tables.Table();
            table.Rows.LeftIndent = 0;

            column = table.AddColumn("0.7cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

            column = table.AddColumn("3cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

            column = table.AddColumn("1cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

            column = table.AddColumn("1.4cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

            column = table.AddColumn("1.4cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

            column = table.AddColumn("1.4cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

            column = table.AddColumn("1.4cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

            column = table.AddColumn("1.4cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

            column = table.AddColumn("1.4cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

            column = table.AddColumn("1.6cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

            column = table.AddColumn("1cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

            column = table.AddColumn("1cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

            column = table.AddColumn("1cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

            column = table.AddColumn("1cm");
            column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

            row = table.AddRow();
            row.HeadingFormat = true;
            row.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;
            row.Format.Font.Bold = true;
            row.Borders.Top.Width = 0.5;
            row.Borders.Bottom.Width = 0.5;
            row.BottomPadding = 2;
            row.TopPadding = 2;

            // Header text order fixes the meaning of the cell indices below, including the
            // significance row, where cells 4 to 7 line up with bias, SEP, slope and SE.
            row.Cells[0].AddParagraph("Pos.");
            row.Cells[1].AddParagraph("Constituent");
            row.Cells[2].AddParagraph("n");
            row.Cells[3].AddParagraph("RMSEP");
            row.Cells[4].AddParagraph("bias");
            row.Cells[5].AddParagraph("SEP");
            row.Cells[6].AddParagraph("slope");
            row.Cells[7].AddParagraph("SE");
            row.Cells[8].AddParagraph("R²");
            row.Cells[9].AddParagraph("RDP");

            row.Cells[10].AddParagraph("ave gH");
            row.Cells[11].AddParagraph("ave nH");
            row.Cells[12].AddParagraph("ave T2");

            row = table.AddRow();
            row.TopPadding = 2;

            // Every validation is listed here, including those with no model. The model-type
            // checks below leave the outlier cells empty for a validation without a model.
            for (int i = 0; i < tempval.Count; i++)
            {
                // The number is `i + 1`, matching the positions used in the earlier tables for the
                // same validation.
                row.Cells[0].AddParagraph((i + 1).ToString() ?? "");
                row.Cells[0].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Left;

                row.Cells[1].AddParagraph(tempval.ElementAt(i).Name);
                row.Cells[1].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Left;

                row.Cells[2].AddParagraph(tempval.ElementAt(i).Ns.ToString("N0"));
                row.Cells[2].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                row.Cells[3].AddParagraph((Math.Round(tempval.ElementAt(i).RMSEP, defaults[0].DecimalsResults)).ToString("N" + defaults[0].DecimalsResults.ToString()) ?? "");
                row.Cells[3].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                row.Cells[4].AddParagraph((Math.Round(tempval.ElementAt(i).bias, defaults[0].DecimalsResults)).ToString("N" + defaults[0].DecimalsResults.ToString()) ?? "");
                row.Cells[4].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                row.Cells[5].AddParagraph((Math.Round(tempval.ElementAt(i).SEP, defaults[0].DecimalsResults)).ToString("N" + defaults[0].DecimalsResults.ToString()) ?? "");
                row.Cells[5].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                // Slope always uses three decimals, independent of `DecimalsResults`. For example,
                // 1.02345 prints as "1.023".
                row.Cells[6].AddParagraph((Math.Round(tempval.ElementAt(i).Slope, 3)).ToString("N3") ?? "");
                row.Cells[6].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                row.Cells[7].AddParagraph((Math.Round(tempval.ElementAt(i).SE, defaults[0].DecimalsResults)).ToString("N" + defaults[0].DecimalsResults.ToString()) ?? "");
                row.Cells[7].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                row.Cells[8].AddParagraph((Math.Round(tempval.ElementAt(i).R2, 4)).ToString("N4") ?? "");
                row.Cells[8].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                // RDP is `SDref` divided by SEP, rounded to one decimal. For example, an SDref of
                // 1.8 and a SEP of 0.6 give "3.0".
                row.Cells[9].AddParagraph((Math.Round(tempval.ElementAt(i).SDref / tempval.ElementAt(i).SEP, 1)).ToString("N1") ?? "");
                row.Cells[9].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                // The average gH cell is filled for PLS and LOCAL models only, rounded to
                // `defaults[0].DecimalsOutlier` places. The alignment line below still runs, so
                // empty cells keep the same formatting.
                if (tempval.ElementAt(i).Model != null && (tempval.ElementAt(i).Model.Type == "PLS" || tempval.ElementAt(i).Model.Type == "LOCAL"))
                    row.Cells[10].AddParagraph((Math.Round(tempval.ElementAt(i).H, defaults[0].DecimalsOutlier)).ToString("N" + defaults[0].DecimalsOutlier.ToString()) ?? "");
                row.Cells[10].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                // The average nH and T2 cells are filled only for PLS models, and other types
                // leave them blank. This matches the per-sample table, where nH appears for LOCAL
                // as well but T2 does not.
                if (tempval.ElementAt(i).Model != null && tempval.ElementAt(i).Model.Type == "PLS")
                    row.Cells[11].AddParagraph((Math.Round(tempval.ElementAt(i).nH, defaults[0].DecimalsOutlier)).ToString("N" + defaults[0].DecimalsOutlier.ToString()) ?? "");
                row.Cells[11].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                if (tempval.ElementAt(i).Model != null && tempval.ElementAt(i).Model.Type == "PLS")
                    row.Cells[12].AddParagraph((Math.Round(tempval.ElementAt(i).T2, defaults[0].DecimalsOutlier)).ToString("N" + defaults[0].DecimalsOutlier.ToString()) ?? "");
                row.Cells[12].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;

                // A new row is appended after each result line. If the significance check below
                // adds a marker row, that row is filled and another empty row follows.
                row = table.AddRow();

                // The marker row appears only if all four test results are present and at least
                // one is significant. When any of them is null, no marker row is written even if
                // the others are significant.
                if (tempval[i].t_bias != null && tempval[i].t_Slope != null && tempval[i].chi_SEP != null && tempval[i].chi_SE != null && (tempval[i].t_bias.Significant || tempval[i].t_Slope.Significant || tempval[i].chi_SEP.Significant || tempval[i].chi_SE.Significant))
                {
                    row.Cells[0].AddParagraph("");
                    row.Cells[1].AddParagraph("");
                    row.Cells[2].AddParagraph("");
                    row.Cells[3].AddParagraph("");

                    // Each significant test puts an asterisk under its statistic: the bias t-test
                    // under bias, the SEP chi test under SEP, the slope t-test under slope and the
                    // SE chi test under SE. All other cells get empty paragraphs.
                    if (tempval.ElementAt(i).t_bias.Significant)
                        row.Cells[4].AddParagraph("*");
                    else
                        row.Cells[4].AddParagraph("");

                    if (tempval.ElementAt(i).chi_SEP.Significant)
                        row.Cells[5].AddParagraph("*");
                    else
                        row.Cells[5].AddParagraph("");

                    if (tempval.ElementAt(i).t_Slope.Significant)
                        row.Cells[6].AddParagraph("*");
                    else
                        row.Cells[6].AddParagraph("");

                    if (tempval.ElementAt(i).chi_SE.Significant)
                        row.Cells[7].AddParagraph("*");
                    else
                        row.Cells[7].AddParagraph("");

                    row.Cells[8].AddParagraph("");
                    row.Cells[9].AddParagraph("");

                    row.Cells[10].AddParagraph("");
                    row.Cells[11].AddParagraph("");
                    row.Cells[12].AddParagraph("");
                    row = table.AddRow();

                }
            }
            // The closing border goes on the final empty row, whether it follows a result line or
            // a marker row.
            row.Borders.Top.Width = 0.5;

            document.LastSection.Add(table);


            // `now` is taken once, so the printed date, every chart file name and the suggested
            // PDF name all share the same timestamp.
            now = DateTime.Now;

            doc.WriteToDocument(document, "", 0);
            doc.WriteToDocument(document, "", 0);
            // The date prints as year-month-day, for example "2024-03-05", independent of the
            // current culture. It uses a `WriteToDocument` overload with a bool argument.
            doc.WriteToDocument(document, "Date: " + string.Format("{0:yyyy-MM-dd}", now), false);
            doc.WriteToDocument(document, "", 0);
            doc.WriteToDocument(document, "", 0);
            doc.WriteToDocument(document, "Signature: ____________________________", false); 

            // The detail section starts after the signature lines, one heading, chart and sample
            // table per validation, in list order.
            if (lon)
            {
                for (int n = 0; n < tempval.Count; n++)
                {
                   // The shared field `ausgabe` receives the current validation's name before
                   // `PaintXY` runs for it.
                   ausgabe = tempval.ElementAt(n).Name;
                  
                   // The heading number `n + 1` matches the positions used in the summary tables.
                   doc.WriteToDocument(document, (n + 1).ToString() + ". Detailed validation results for " + tempval.ElementAt(n).Name + ": ", 11);
                    doc.WriteToDocument(document, "", 0);
            
                    // Reference values (`Lab`) and predicted values (`Pre`) are copied into lists
                    // for the chart. The path passed is the temp folder plus "val-", the timestamp
                    // and the position. The image read below adds "-", the validation name and
                    // ".png" to that same path, and it must match the file the chart was saved to.
                    PaintXY(myValPlotData, tempval.ElementAt(n).Name, pathtemp + "val-" + now.ToString("yyyyMMdd-HHmmss") + "-" + (n+1).ToString(), tempval[n].Lab.ToList(), tempval[n].Pre.ToList(), null);
                    // A half-second pause comes between drawing the chart and reading the PNG back
                    // from disk.
                    System.Threading.Thread.Sleep(500);

                    // `ImageSource.FromFile` in MigraDocCore needs a static image source
                    // implementation. The `??` sets the ImageSharp-based one only on the first
                    // pass and keeps an existing one on later iterations.
                    MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes.ImageSource.ImageSourceImpl = MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes.ImageSource.ImageSourceImpl ?? new PdfSharpCore.Utils.ImageSharpImageSource<SixLabors.ImageSharp.PixelFormats.Rgba32>();
                    document.LastSection.AddImage(MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes.ImageSource.FromFile(pathtemp + "val-" + now.ToString("yyyyMMdd-HHmmss") + "-" +( n + 1).ToString() + "-" + tempval.ElementAt(n).Name + ".png"));

                    // Each validation gets its own 11-column sample table, added to the section
                    // right after that validation's chart.
                    table = new MigraDocCore.DocumentObjectModel.Tables.Table();
                    table.Rows.LeftIndent = 0;

                    column = table.AddColumn("1cm");
                    column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

                    column = table.AddColumn("4cm");
                    column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

                    column = table.AddColumn("1.7cm");
                    column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

                    column = table.AddColumn("1.7cm");
                    column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

                    column = table.AddColumn("1.7cm");
                    column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

                    column = table.AddColumn("1cm");
                    column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

                    column = table.AddColumn("1cm");
                    column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

                    column = table.AddColumn("1cm");
                    column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

                    column = table.AddColumn("1cm");
                    column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

                    column = table.AddColumn("1cm");
                    column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

                    column = table.AddColumn("2cm");
                    column.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

                    row = table.AddRow();
                    row.HeadingFormat = true;
                    row.Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;
                    row.Format.Font.Bold = true;
                    row.Borders.Top.Width = 0.5;
                    row.Borders.Bottom.Width = 0.5;
                    row.BottomPadding = 2;
                    row.TopPadding = 2;

                    row.Cells[0].AddParagraph("Pos");
                    row.Cells[1].AddParagraph("Sample");
                    row.Cells[2].AddParagraph("Ref");
                    row.Cells[3].AddParagraph("NIRS");
                    row.Cells[4].AddParagraph("diff");
                    // `DisplayOutlier` works as a bit set, and each `%` test checks one bit. For
                    // example, with 13 (binary 01101): 13%2=1 shows gH, 13%4=1 hides nH, 13%8=5
                    // shows T2, 13%16=13 shows L, and 13%32=13 hides X res. The same tests decide
                    // whether the cells are filled below.
                    if ((defaults[0].DisplayOutlier % 2) >= 1)
                        row.Cells[5].AddParagraph("gH");
                    if ((defaults[0].DisplayOutlier % 4) >= 2)
                        row.Cells[6].AddParagraph("nH");
                    if ((defaults[0].DisplayOutlier % 8) >= 4)
                        row.Cells[7].AddParagraph("T2");
                    if ((defaults[0].DisplayOutlier % 16) >= 8)
                        row.Cells[8].AddParagraph("L");
                    if ((defaults[0].DisplayOutlier % 32) >= 16)
                        row.Cells[9].AddParagraph("X res");
                    row.Cells[10].AddParagraph("Annotation");

                    row = table.AddRow();
                    row.TopPadding = 2;

                    // The loop runs `All` times and indexes `Lab`, `Pre`, `Names`, `Annotations`
                    // and the outlier arrays by `m`. Only samples whose reference value is above
                    // zero get a row, so samples with a zero or negative reference are left out.
                    for (int m = 0; m < tempval.ElementAt(n).All; m++)
                    {
                        if (tempval.ElementAt(n).Lab[m] > 0)
                        {
                            row.Cells[0].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;
                            // The position is `m + 1`, the sample's index in the full array. It is
                            // not a running count, so skipped samples leave gaps in the numbering.
                            row.Cells[0].AddParagraph((m + 1).ToString() ?? "");

                            row.Cells[1].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Left;
                            row.Cells[1].AddParagraph(tempval.ElementAt(n).Names[m] ?? "");

                            row.Cells[2].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;
                            row.Cells[2].AddParagraph((Math.Round(tempval.ElementAt(n).Lab[m], defaults[0].DecimalsResults)).ToString("N" + defaults[0].DecimalsResults.ToString()) ?? "");

                            row.Cells[3].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;
                            row.Cells[3].AddParagraph((Math.Round(tempval.ElementAt(n).Pre[m], defaults[0].DecimalsResults)).ToString("N" + defaults[0].DecimalsResults.ToString()) ?? "");

                            row.Cells[4].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;
                            // The difference is predicted minus reference. For example, a
                            // reference of 10.0 and a prediction of 10.4 with two decimals give
                            // "0.40", and a prediction lower than the reference gives a negative
                            // value.
                            row.Cells[4].AddParagraph((Math.Round(tempval.ElementAt(n).Pre[m] - tempval.ElementAt(n).Lab[m], defaults[0].DecimalsResults)).ToString("N" + defaults[0].DecimalsResults.ToString()) ?? "");

                            row.Cells[5].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;
                            // Per-sample gH and nH values are shown for PLS and LOCAL models when
                            // their display bit is set. Otherwise an empty paragraph keeps the
                            // cell present.
                            if (tempval.ElementAt(n).Model != null && ((tempval.ElementAt(n).Model.Type == "PLS") || (tempval.ElementAt(n).Model.Type == "LOCAL")) && ((defaults[0].DisplayOutlier % 2) >= 1))
                                row.Cells[5].AddParagraph((Math.Round(tempval.ElementAt(n).lH[m], defaults[0].DecimalsOutlier)).ToString("N" + defaults[0].DecimalsOutlier.ToString()) ?? "");
                            else
                                row.Cells[5].AddParagraph("");

                            row.Cells[6].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;
                            if (tempval.ElementAt(n).Model != null && ((tempval.ElementAt(n).Model.Type == "PLS") || (tempval.ElementAt(n).Model.Type == "LOCAL")) && ((defaults[0].DisplayOutlier % 4) >= 2))
                                row.Cells[6].AddParagraph((Math.Round(tempval.ElementAt(n).lnH[m], defaults[0].DecimalsOutlier)).ToString("N" + defaults[0].DecimalsOutlier.ToString()) ?? "");
                            else
                                row.Cells[6].AddParagraph("");

                            row.Cells[7].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;
                            // T2, L and X res values come only from PLS models, each also gated by
                            // its own `DisplayOutlier` bit.
                            if (tempval.ElementAt(n).Model != null && tempval.ElementAt(n).Model.Type == "PLS" && ((defaults[0].DisplayOutlier % 8) >= 4))
                                row.Cells[7].AddParagraph((Math.Round(tempval.ElementAt(n).lT2[m], defaults[0].DecimalsOutlier)).ToString("N" + defaults[0].DecimalsOutlier.ToString()) ?? "");
                            else
                                row.Cells[7].AddParagraph("");

                            row.Cells[8].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;
                            if (tempval.ElementAt(n).Model != null && tempval.ElementAt(n).Model.Type == "PLS" && ((defaults[0].DisplayOutlier % 16) >= 8))
                                row.Cells[8].AddParagraph((Math.Round(tempval.ElementAt(n).lL[m], defaults[0].DecimalsOutlier)).ToString("N" + defaults[0].DecimalsOutlier.ToString()) ?? "");
                            else
                                row.Cells[8].AddParagraph("");

                            row.Cells[9].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Right;
                            if (tempval.ElementAt(n).Model != null && tempval.ElementAt(n).Model.Type == "PLS" && ((defaults[0].DisplayOutlier % 32) >= 16))
                                row.Cells[9].AddParagraph((Math.Round(tempval.ElementAt(n).lEx[m], defaults[0].DecimalsOutlier)).ToString("N" + defaults[0].DecimalsOutlier.ToString()) ?? "");
                            else
                                row.Cells[9].AddParagraph("");

                            row.Cells[10].Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Left;

                            // A null annotation becomes an empty paragraph, so every sample row
                            // has the same number of filled cells.
                            if (tempval.ElementAt(n).Annotations[m] != null)
                                row.Cells[10].AddParagraph(tempval.ElementAt(n).Annotations[m]);
                            else
                                row.Cells[10].AddParagraph("");

                            row = table.AddRow();
                        }
                    }
                    // The table is added after the chart. The trailing empty row gets no border
                    // here, unlike in the summary tables.
                    document.LastSection.Add(table);
                }
            }


             // The report exists only in memory until this point. If the dialog is cancelled,
             // nothing is written, although the chart PNGs in the temp folder stay in place.
             Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
            sfd.Filter = "PDF Files|*.pdf";
            sfd.InitialDirectory = pathname;
            sfd.CheckFileExists = false;
            // The suggested name combines `pathname`, the first validation's Group, the sample set
            // name in quotes (empty when there is no sample set) and the shared timestamp. For
            // example: "Validation_Feed_Sample set 'Spring'_20240305-141200.pdf".
            sfd.FileName = pathname + "\\Validation_" + tempval.ElementAt(0).Group +"_Sample set '" + (tempval[0].SampleSet != null ? tempval[0].SampleSet.Name : "") + "'_" + string.Format("{0:yyyyMMdd-HHmmss}", now) + ".pdf";
            // `ShowDialog` returns a nullable bool. `GetValueOrDefault` treats a null result the
            // same as cancel, so only an explicit confirmation saves the file.
            if (sfd.ShowDialog().GetValueOrDefault())
            {
                string outputFilePath = sfd.FileName;

                // `CloseDocument` receives the path the user chose, which may differ from the
                // suggested name.
                doc.CloseDocument(document, outputFilePath);

                System.Threading.Thread.Sleep(500);

                // Opening the PDF is queued on the dispatcher at `ApplicationIdle` priority. The
                // method returns first, and the shell launch runs once the UI thread has no
                // higher-priority work.
                base.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() =>
                {
                    System.Diagnostics.Process proc = new System.Diagnostics.Process();
                    proc.StartInfo = new System.Diagnostics.ProcessStartInfo(outputFilePath);
                    proc.StartInfo.CreateNoWindow = true;
                    // With `UseShellExecute` set, the PDF path itself is started, so Windows opens
                    // it with whatever application is associated with .pdf files.
                    proc.StartInfo.UseShellExecute = true;
                    try
                    {
                        proc.Start();
                    }
                    catch (Exception ex)
                    {
                        // A failed launch is not shown to the user. Its message and stack trace
                        // are only written to the error log.
                        String txt = ex.Message + "\n\n" + ex.StackTrace.ToString();
                        WriteErrorLog(txt);
                    }

                }));
            }
        }
    }
}

/*
 * Lets the user pick spectrum files from one directory for import. After path is set, one of the
 * Start methods reads each file's header on a worker task under a cancellable progress dialog.
 * Each file becomes an SPCFile row with units and a remark or error, and the rows are bound to the
 * AllSPCfiles grid. If neighbouring rows differ in point count, status or range, SelectAll is
 * unchecked. OnChecked applies the SelectAll, single-spectrum and multi-spectrum filters through
 * each row's selected flag and the grid selection. OnClose checks that the chosen rows match, then
 * closes with DialogResult true and the interpolate choice.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.IO;

namespace GarteTix
{
    /// <summary>
    /// Interaktionslogik für SPCOpenMenu.xaml
    /// </summary>
    public partial class SPCOpenMenu : MetroWindow
    {
        public int groupSize = 2;
        public bool range = true;
        public bool kind = true;
        /// <summary>
        /// Reset to false at the start of each OnClose, and set to true only when the user answers
        /// Interpolate to the non-equidistant question there.
        /// </summary>
        public bool interpolate = false;

        /// <summary>
        /// This is the grid source for Start, Start1, Start2 and Start3. Start also fills
        /// spcfiles1 with string rows.
        /// </summary>
        public ObservableCollection<SPCFile> spcfiles = new ObservableCollection<SPCFile>();
        /// <summary>
        /// Holds one string array per .spc file read by Start, in the same order as spcfiles. Index
        /// 2 holds the point count, 3 and 4 the start and end, 7 and 8 the unit texts and 9 the
        /// status text. Start's uniformity check reads these strings instead of the items.
        /// </summary>
        private List<string[]> spcfiles1 = new List<string[]>();
        /// <summary>
        /// Directory whose files the Start methods scan. It must be set before a Start call, and
        /// each file name is joined to it with a backslash.
        /// </summary>
        public string path = "";
        public int Ns = 0;

        /// <summary>
        /// Set by the progress dialog's Canceled event and polled at the end of each loop pass, so
        /// a cancel takes effect after the current file. Each Start method clears it before and
        /// after its loop, so a cancel does not carry into the next run.
        /// </summary>
        private bool stopped = false;

        /// <summary>
        /// Both filter checkboxes start visible; Start2 and Start3 hide them again.
        /// </summary>
        public SPCOpenMenu()
        {
            InitializeComponent();
            Title = "Import of OPUS files";
            SelectSFiles.Visibility = System.Windows.Visibility.Visible;
            SelectMFiles.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// This builds rows of strings with 11 columns for the .spc files in path, and an SPCFile
        /// item for each file, which the grid shows in its bound columns.
        /// </summary>
        public async void Start()
        {
            // The dialog opens before the worker task starts, and its Canceled event is wired
            // below, so the user can stop a long directory scan.
            ProgressDialogController controller = await this.ShowProgressAsync("Please Wait", "Reading SPC files ... ", true);
            // Lists every file in path by name only. The lazy sequence is enumerated again by each
            // Count() call.
            IEnumerable<string> filenames4 = Directory.EnumerateFiles(path).Select(Path.GetFileName);
            int i = 0;
            List<string> spcliste = new List<string>();
            // One Spectra instance is reused for every file, so its fields hold the last file read
            // when each row is built.
            Spectra spc = new Spectra(1000, 10000);

            stopped = false;
            controller.Canceled += ProgressDialogControllerCanceled;

            await Task.Run(() =>
                {
                    // Maximum counts all files, .spc or not, while the progress below counts only
                    // .spc files.
                    controller.Maximum = filenames4.Count();
                    foreach (string filename in filenames4)
                    {
                        // The extension test ignores case, so name.SPC and name.spc are both read.
                        // Any other file is skipped but still reaches the progress and cancel
                        // checks.
                        if (filename.ToLower().EndsWith(".spc"))
                        {
                            i++;
                            spc.readSPC(path + "\\" + filename);
                            // The columns hold, in order: row number, file name, point count,
                            // start, end, raw x and y type codes, unit texts, and the status text
                            // in column 9.
                            string[] sliste = new string[11];
                            sliste[0] = i + "";
                            sliste[1] = filename;
                            sliste[2] = spc.nw + "";
                            sliste[3] = spc.sw + "";
                            sliste[4] = spc.ew + "";
                            sliste[5] = spc.xtype + "";
                            sliste[6] = spc.ytype + "";
                            // Only x type 3 and 1 get a unit text; any other code leaves column 7
                            // null, which the item later shows as arbitrary.
                            if (spc.xtype == 3) sliste[7] = "nm";
                            else if (spc.xtype == 1) sliste[7] = "cm-1";
                            // Only y type 2 and 129 get a unit text; other codes leave column 8
                            // null and fall back to arbitrary below.
                            if (spc.ytype == 2) sliste[8] = "Abs.";
                            else if (spc.ytype == 129) sliste[8] = "R";
                            // Only one status is kept, checked in this order: uneven spacing, then
                            // more than one spectrum, then more than one segment. For a segmented
                            // file with ew1 1000.04 and sw2 1000.26 the text is Det. change 1000 /
                            // 1000.3.
                            if (spc.type_uneven) sliste[9] = "not equidistant datapoints";
                            else if (spc.ns > 1) sliste[9] = "multi spectra file";
                            else if (spc.numseg > 1) sliste[9] = "Det. change " + Math.Round(spc.ew1,1) + " / " + Math.Round(spc.sw2,1);
                            else sliste[10] = "";
                            spcfiles1.Add(sliste);
                            SPCFile item = new SPCFile();
                            item.Position = i;
                            item.Name = filename;
                            item.dp = spc.nw;
                            item.sw = spc.sw;
                            item.ew = spc.ew;
                            item.ns = spc.ns;
                            item.xtype = spc.xtype;
                            item.ytype = spc.ytype;
                            // The null-coalescing fallback turns an unknown unit code into
                            // arbitrary, so xunit and yunit are not null for rows from Start.
                            // OnChecked and OnClose call Equals on them.
                            item.xunit = sliste[7] ?? "arbitrary";
                            item.yunit = sliste[8] ?? "arbitrary";
                            // Uneven spacing becomes an error, which OnClose later turns into the
                            // interpolation question. The other statuses are only remarks and
                            // leave error empty.
                            if (spc.type_uneven) item.error = sliste[9];
                            else { item.remark = sliste[9]; item.error = ""; }
                            spcfiles.Add(item);
                        }
                        // With i counting .spc files, the message and bar update when i + 1 is a
                        // multiple of 10, e.g. after the 9th, 19th and 29th .spc file.
                        if ((i + 1) % 10 == 0) controller.SetMessage("Reading " + (i + 1) + "/" + filenames4.Count() + " file header: " + filename);
                        if ((i + 1) % 10 == 0) controller.SetProgress(i);
                        if (stopped) { break; }
                    }
                });
            stopped = false;

            await controller.CloseAsync();
            controller.Canceled -= ProgressDialogControllerCanceled;

            //check if filters are needed
            bool decide = false;
            // Compares each row with the one before it. Any change in point count or status text,
            // or a start or end that moves by more than 0.01, means the files are not uniform.
            // E.g. ends of 400.00 and 400.005 count as equal, but 400.00 and 400.02 do not.
            for (int v = 1; v < spcfiles1.Count; v++)
            {
                if (spcfiles1.ElementAt(v)[2] != spcfiles1.ElementAt(v - 1)[2]) decide = true;
                else if (spcfiles1.ElementAt(v)[9] != spcfiles1.ElementAt(v - 1)[9]) decide = true;
                else if (Math.Abs(float.Parse(spcfiles1.ElementAt(v)[3]) - float.Parse(spcfiles1.ElementAt(v - 1)[3])) > 0.01) decide = true;
                else if (Math.Abs(float.Parse(spcfiles1.ElementAt(v)[4]) - float.Parse(spcfiles1.ElementAt(v - 1)[4])) > 0.01) decide = true;
            }

            // With mixed files SelectAll is unchecked so the user picks a reference row; with
            // uniform files its current state stays.
            if (decide) SelectAll.IsChecked = false;
            AllSPCfiles.AutoGenerateColumns = false;
            // The grid is bound only after the worker loop has finished, so it sees the full list
            // at once and shows only the columns defined for it.
            AllSPCfiles.ItemsSource = spcfiles;
        }


        /// <summary>
        /// Reads only the header of each .spc file and shows the name without its .spc or .SPC
        /// ending. It maps more y type codes to unit names than Start, and segmented files also
        /// carry numseg, ew1, sw2 and nw1 in the row. Its uniformity check compares the SPCFile
        /// items directly, since spcfiles1 is not filled here.
        /// </summary>
        public async void Start1()
        {
            Title = "Import of GRAMS files";
            ProgressDialogController controller = await this.ShowProgressAsync("Please Wait", "Reading SPC files ... ", true);
            IEnumerable<string> filenames4 = Directory.EnumerateFiles(path).Select(Path.GetFileName);
            int i = 0;
            List<string> spcliste = new List<string>();
            Spectra spc = new Spectra();

            stopped = false;
            controller.Canceled += ProgressDialogControllerCanceled;

            await Task.Run(() =>
                {
                    controller.Maximum = filenames4.Count();
                    foreach (string filename in filenames4)
                    {
                        if (filename.ToLower().EndsWith(".spc"))
                        {
                            i++;
                            spc.readSPChead(path + "\\" + filename);
                            SPCFile item = new SPCFile();
                            item.Position = i;
                            // Both Replace calls remove the ending wherever it occurs in the name;
                            // a mixed-case ending such as .Spc stays.
                            item.Name = filename.Replace(".spc", "").Replace(".SPC", "");
                            item.dp = spc.nw;
                            item.sw = spc.sw;
                            item.ew = spc.ew;
                            item.ns = spc.ns;
                            item.xtype = spc.xtype;
                            item.ytype = spc.ytype;
                            if (spc.xtype == 3) item.xunit = "nm";
                            else if (spc.xtype == 1) item.xunit = "cm-1";
                            else item.xunit = "arbitrary";
                            
                           // Unknown y codes, like unknown x codes above, fall back to arbitrary,
                           // so both unit strings are set for every row.
                           if (spc.ytype == 0) item.yunit = "arbitrary";
                            else if (spc.ytype == 2) item.yunit = "absorbance";
                            else if (spc.ytype == 4) item.yunit = "counts";
                            else if (spc.ytype == 10) item.yunit = "log(1/R)";
                            else if (spc.ytype == 12) item.yunit = "intensity";
                            else if (spc.ytype == 13) item.yunit = "intensity";
                            else if (spc.ytype == 14) item.yunit = "energy";
                            else if (spc.ytype == 128) item.yunit = "transmittance";
                            else if (spc.ytype == 129) item.yunit = "reflectance";
                            else item.yunit = "arbitrary";

                            // Only the uneven case sets error here. Multi-spectrum and segmented
                            // rows leave it null, which OnClose treats as no error.
                            if (spc.type_uneven) item.error = "not equidistant datapoints";
                            else if (spc.ns > 1) item.remark = "multi spectra file";
                            else if (spc.numseg > 1) { item.remark = "Det. change " + Math.Round(spc.ew1,1) + " / " + Math.Round(spc.sw2,1); item.numseg = spc.numseg; item.ew1 = spc.ew1; item.sw2 = spc.sw2; item.nw1 = spc.nw1; }
                            else item.error = "";
                            spcfiles.Add(item);
                        }
                        // Here the message updates when i is a multiple of 10. Before the first
                        // .spc file i is 0, so leading non-.spc files also trigger an update.
                        if (i % 10 == 0) controller.SetMessage("Reading " + i + "/" + filenames4.Count() + " file header: " + filename);
                        if (i % 10 == 0) controller.SetProgress(i);
                        if (stopped) { break; }
                    }
                });
            stopped = false;

            await controller.CloseAsync();
            controller.Canceled -= ProgressDialogControllerCanceled;

            //check if filters are needed
            bool decide = false;
            // Same uniformity test as in Start, but on the items, with remark taking the place of
            // the status column.
            for (int v = 1; v < spcfiles.Count; v++)
            {
                if (spcfiles.ElementAt(v).dp != spcfiles.ElementAt(v - 1).dp) decide = true;
                else if (spcfiles.ElementAt(v).remark != spcfiles.ElementAt(v - 1).remark) decide = true;
                else if (Math.Abs(spcfiles.ElementAt(v).sw - spcfiles.ElementAt(v - 1).sw) > 0.01) decide = true;
                else if (Math.Abs(spcfiles.ElementAt(v).ew - spcfiles.ElementAt(v - 1).ew) > 0.01) decide = true;
            }

            if (decide) SelectAll.IsChecked = false;
            AllSPCfiles.AutoGenerateColumns = false;
            AllSPCfiles.ItemsSource = spcfiles;
        }

        /// <summary>
        /// Tries every file in path as an OPUS file, whatever its extension. A file is dropped if
        /// readOPUShead returns -1 or less, or throws. Units are fixed to cm-1 and Abs. and error
        /// to empty, so these rows pass OnClose's error check.
        /// </summary>
        public async void Start2()
        {
            Title = "Import of OPUS files";
            ProgressDialogController controller = await this.ShowProgressAsync("Please Wait", "Reading OPUS files ... ", true);
            IEnumerable<string> filenames4 = Directory.EnumerateFiles(path).Select(Path.GetFileName);
            int i = 0;
            List<string> spcliste = new List<string>();
            Spectra spc = new Spectra();

            stopped = false;
            controller.Canceled += ProgressDialogControllerCanceled;

            await Task.Run(() =>
            {
                controller.Maximum = filenames4.Count();
                foreach (string filename in filenames4)
                {
                    try
                    {
                        // i grows for every file attempted, accepted or not, so Position values
                        // skip rejected files. E.g. 1, 2, 4 when the third file is rejected.
                        // Positions stay unique, which OnClose relies on when matching grid items.
                        i++;
                        if (spc.readOPUShead(path + "\\" + filename) > -1)
                        {
                            SPCFile item = new SPCFile();
                            item.Position = i;
                            item.Name = filename;
                            item.dp = spc.nw;
                            item.sw = spc.sw;
                            item.ew = spc.ew;
                            item.ns = spc.ns;
                            item.xtype = spc.xtype;
                            item.ytype = spc.ytype;
                            item.xunit = "cm-1";
                            item.yunit = "Abs.";
                            item.error = "";
                            spcfiles.Add(item);
                        }
                    }
                    catch (Exception e)
                    {
                        // A file that throws is dropped like a rejected one, and the scan goes on
                        // with the next file.
                        string s = e.Message;
                    }
                    if (i % 10 == 0) controller.SetMessage("Reading " + i + "/" + filenames4.Count() + " file header: " + filename);
                    if (i % 10 == 0) controller.SetProgress(i);
                    if (stopped) { break; }
                }
            });
            stopped = false;

            await controller.CloseAsync();
            controller.Canceled -= ProgressDialogControllerCanceled;

            //check if filters are needed
            bool decide = false;
            for (int b = 1; b < spcfiles.Count; b++)
            {
                if (spcfiles.ElementAt(b).dp != spcfiles.ElementAt(b - 1).dp) decide = true;
                else if (spcfiles.ElementAt(b).remark != spcfiles.ElementAt(b - 1).remark) decide = true;
                else if (Math.Abs(spcfiles.ElementAt(b).sw - spcfiles.ElementAt(b - 1).sw) > 0.01) decide = true;
                else if (Math.Abs(spcfiles.ElementAt(b).ew - spcfiles.ElementAt(b - 1).ew) > 0.01) decide = true;
            }
            // The single- and multi-spectrum filters are hidden for OPUS import.
            SelectSFiles.Visibility = System.Windows.Visibility.Hidden;
            SelectMFiles.Visibility = System.Windows.Visibility.Hidden;

            if (decide) SelectAll.IsChecked = false;
            AllSPCfiles.AutoGenerateColumns = false;
            AllSPCfiles.ItemsSource = spcfiles;
        }

        /// <summary>
        /// Same flow as Start2 for CSV files: readCSV decides which files become rows, and the .csv
        /// or .CSV ending is removed from the shown name.
        /// </summary>
        public async void Start3()
        {
            Title = "Import of CSV files";
            ProgressDialogController controller = await this.ShowProgressAsync("Please Wait", "Reading CSV files ... ", true);
            IEnumerable<string> filenames4 = Directory.EnumerateFiles(path).Select(Path.GetFileName);
            int i = 0;
            List<string> spcliste = new List<string>();
            Spectra spc = new Spectra();

            stopped = false;
            controller.Canceled += ProgressDialogControllerCanceled;

            await Task.Run(() =>
            {
                controller.Maximum = filenames4.Count();
                foreach (string filename in filenames4)
                {
                    try
                    {
                        i++;
                        if (spc.readCSV(path + "\\" + filename) > -1)
                        {
                            SPCFile item = new SPCFile();
                            item.Position = i;
                            item.Name = filename.Replace(".csv", "").Replace(".CSV", "");
                            item.dp = spc.nw;
                            item.sw = spc.sw;
                            item.ew = spc.ew;
                            item.ns = spc.ns;
                            item.xtype = spc.xtype;
                            item.ytype = spc.ytype;
                            item.xunit = "cm-1";
                            item.yunit = "Abs.";
                            item.error = "";
                            spcfiles.Add(item);
                        }
                    }
                    catch (Exception e)
                    {
                        // A read failure drops the file and the scan continues.
                        string s = e.Message;
                    }
                    if (i % 10 == 0) controller.SetMessage("Reading " + i + "/" + filenames4.Count() + " file header: " + filename);
                    if (i % 10 == 0) controller.SetProgress(i);
                    if (stopped) { break; }
                }
            });
            stopped = false;

            await controller.CloseAsync();
            controller.Canceled -= ProgressDialogControllerCanceled;

            //check if filters are needed
            bool decide = false;
            for (int v = 1; v < spcfiles.Count; v++)
            {
                if (spcfiles.ElementAt(v).dp != spcfiles.ElementAt(v - 1).dp) decide = true;
                else if (spcfiles.ElementAt(v).remark != spcfiles.ElementAt(v - 1).remark) decide = true;
                else if (Math.Abs(spcfiles.ElementAt(v).sw - spcfiles.ElementAt(v - 1).sw) > 0.01) decide = true;
                else if (Math.Abs(spcfiles.ElementAt(v).ew - spcfiles.ElementAt(v - 1).ew) > 0.01) decide = true;
            }
            // The single- and multi-spectrum filters are hidden for CSV import.
            SelectSFiles.Visibility = System.Windows.Visibility.Hidden;
            SelectMFiles.Visibility = System.Windows.Visibility.Hidden;

            if (decide) SelectAll.IsChecked = false;
            AllSPCfiles.AutoGenerateColumns = false;
            AllSPCfiles.ItemsSource = spcfiles;
        }


        /// <summary>
        /// Runs when the user presses the progress dialog's cancel button; the worker loop sees the
        /// flag at its next check.
        /// </summary>
        private void ProgressDialogControllerCanceled(object sender, EventArgs e)
        {
            stopped = true;
        }

        /// <summary>
        /// Handles all three filter checkboxes, telling them apart by sender, and covers both
        /// states of SelectAll. Each branch updates the rows' selected flags, rebuilds the grid
        /// selection from them, and counts the files and spectra shown in Output.
        /// </summary>
        public void OnChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            int numSlctd = 0;
            int listCounts = 0;
            if (sender == SelectAll)
            {
                if (SelectAll.IsChecked.Value)
                {
                    // The reference row is the grid's selected row; if none, the first row already
                    // flagged; if none, row 0.
                    int pos = AllSPCfiles.SelectedIndex;
                    for (int i = 0; i < spcfiles.Count; i++)
                    {
                        if (pos == -1 && spcfiles.ElementAt(i).selected) pos = i;
                    }
                    // An empty list leaves pos at -1, and the loop below then does nothing.
                    if (pos == -1 && spcfiles.Count > 0)
                    {
                        spcfiles.ElementAt(0).selected = true;
                        pos = 0;
                    }
                    
                    for (int i = 0; i < spcfiles.Count; i++)
                    {
                        spcfiles.ElementAt(i).selected = true;
                        // A row stays selected only if its start and end lie within 0.01 of the
                        // reference, and its point count and both unit strings are equal. E.g.
                        // with reference 4000/400 and 1000 points, a row at 4000.005/400 with 1000
                        // points is kept, but one at 4000.02 is not.
                        if (Math.Abs(spcfiles.ElementAt(i).sw - spcfiles.ElementAt(pos).sw) > 0.01 || Math.Abs(spcfiles.ElementAt(i).ew - spcfiles.ElementAt(pos).ew) > 0.01 || spcfiles.ElementAt(i).dp - spcfiles.ElementAt(pos).dp != 0 || !spcfiles.ElementAt(i).xunit.Equals(spcfiles.ElementAt(pos).xunit) || !spcfiles.ElementAt(i).yunit.Equals(spcfiles.ElementAt(pos).yunit)) spcfiles.ElementAt(i).selected = false;
                        else AllSPCfiles.SelectedItems.Add(spcfiles.ElementAt(i));
                        if (spcfiles.ElementAt(i).selected)
                        {
                            numSlctd++;
                            // listCounts sums ns, so three files with 1, 1 and 5 spectra give 3
                            // files with 7 spectra selected.
                            listCounts = listCounts + spcfiles[i].ns;
                        }

                    }

                    // The sub-filters are usable only while SelectAll is checked; unchecking it
                    // below clears and disables them.
                    SelectMFiles.IsEnabled = true;
                    SelectSFiles.IsEnabled = true;
                }
                else
                {
                    for (int i = 0; i < spcfiles.Count; i++)
                    {
                        spcfiles.ElementAt(i).selected = false;
                    }
                    AllSPCfiles.UnselectAll();
                    SelectMFiles.IsChecked = false;
                    SelectMFiles.IsEnabled = false;
                    SelectSFiles.IsChecked = false;
                    SelectSFiles.IsEnabled = false;
                }
            }
            // Drops single-spectrum rows from the current flags. It never flags rows again, so it
            // can only narrow what SelectAll chose.
            if (sender == SelectMFiles)
            {
                if (SelectMFiles.IsChecked.Value)
                {
                    for (int i = 0; i < spcfiles.Count; i++)
                    {

                        if (spcfiles.ElementAt(i).selected)
                        {
                            if (spcfiles.ElementAt(i).ns == 1) spcfiles.ElementAt(i).selected = false;
                        }
                    }
                    // The grid selection is cleared and rebuilt from the flags so both agree.
                    AllSPCfiles.UnselectAll();

                    for (int i = 0; i < spcfiles.Count; i++)
                    {
                        if (spcfiles.ElementAt(i).selected)
                        {
                            AllSPCfiles.SelectedItems.Add(spcfiles[i]);
                            numSlctd++;
                            listCounts = listCounts + spcfiles[i].ns;
                        }
                    }
                    // The two sub-filters exclude each other, so checking one unchecks the other.
                    SelectSFiles.IsChecked = false;
                }
            }

            // Keeps only rows with exactly one spectrum among those already flagged; like the
            // multi filter, it never adds rows back.
            if (sender == SelectSFiles)
            {
                if (SelectSFiles.IsChecked.Value)
                {
                    for (int i = 0; i < spcfiles.Count; i++)
                    {

                        if (spcfiles.ElementAt(i).selected)
                        {
                            if (spcfiles.ElementAt(i).ns != 1) spcfiles.ElementAt(i).selected = false;
                        }
                    }
                    AllSPCfiles.UnselectAll();

                    for (int i = 0; i < spcfiles.Count; i++)
                    {
                        if (spcfiles.ElementAt(i).selected)
                        {
                            AllSPCfiles.SelectedItems.Add(spcfiles[i]);
                            numSlctd++;
                            listCounts = listCounts + spcfiles[i].ns;
                        }
                    }

                    SelectMFiles.IsChecked = false;
                }
            }

            // When no branch counts rows, e.g. after SelectAll is unchecked, the text reads 0
            // files with 0 spectra selected.
            Output.Text = numSlctd + " files with " + listCounts + " spectra selected.";

        }

        /// <summary>
        /// Accept handler: it validates the grid selection and closes with DialogResult true, or
        /// leaves the window open after a message.
        /// </summary>
        public async void OnClose(object sender, System.Windows.RoutedEventArgs e)
        {
            interpolate = false;
            try
            {
                // With nothing selected the user must confirm. Yes closes with DialogResult false;
                // No keeps the window open.
                if ((AllSPCfiles.SelectedItems.Count == 0))
                {
                    MessageDialogResult Result = await DialogManager.ShowMessageAsync(this, "Warning", "No spectra selected. Close anyway?", MessageDialogStyle.AffirmativeAndNegative);
                    if (Result == MessageDialogResult.Affirmative)
                    {
                        DialogResult = false;
                        return;
                    }
                    return;
                }
                else
                {
                    // This rebuilds each row's selected flag from the grid's real selection,
                    // matched by Position, because the flags set by the filter checkboxes can
                    // drift from what the user clicked by hand afterwards. The range and error
                    // checks below depend on these flags.
                    for (int i = 0; i < spcfiles.Count; i++)
                    {
                        spcfiles.ElementAt(i).selected = false;
                        for (int j = 0; j < AllSPCfiles.SelectedItems.Count; j++)
                        {
                            if (spcfiles.ElementAt(i).Position == (AllSPCfiles.SelectedItems[j] as SPCFile).Position)
                            {
                                spcfiles.ElementAt(i).selected = true;
                            }
                        }
                    }

                    //Check if spectral ranges are equal
                    int pos = AllSPCfiles.SelectedIndex;
                    // The grid's selected index is the reference row. Every flagged row must match
                    // it with the same tolerance and fields as SelectAll uses. Otherwise the first
                    // mismatching row's Position is reported and the window stays open.
                    for (int i = 0; i < spcfiles.Count; i++)
                    {
                        if (pos > -1 && spcfiles.ElementAt(i).selected && ((Math.Abs(spcfiles.ElementAt(i).sw - spcfiles.ElementAt(pos).sw) > 0.01 || Math.Abs(spcfiles.ElementAt(i).ew - spcfiles.ElementAt(pos).ew) > 0.01 || spcfiles.ElementAt(i).dp - spcfiles.ElementAt(pos).dp != 0 || !spcfiles.ElementAt(i).xunit.Equals(spcfiles.ElementAt(pos).xunit) || !spcfiles.ElementAt(i).yunit.Equals(spcfiles.ElementAt(pos).yunit))))
                        {
                            DialogManager.ShowMessageAsync(this, "Information", "Spectra don't match.\n\nCheck position: " + spcfiles.ElementAt(i).Position);
                            return;
                        }
                    }

                    // Marks that at least one selected row has only the non-equidistant error,
                    // which is handled by a question rather than a block.
                    bool decide = false;

                    for (int i = 0; i < spcfiles.Count; i++)
                    {
                        // Any other non-empty error on a selected row blocks the import, and the
                        // message names its 1-based list row.
                        if (spcfiles.ElementAt(i).error != null && spcfiles.ElementAt(i).error.Length > 0 && spcfiles.ElementAt(i).selected && spcfiles.ElementAt(i).error == "not equidistant datapoints")
                        {
                            decide = true;
                        }
                        else if (spcfiles.ElementAt(i).error != null && spcfiles.ElementAt(i).error.Length > 0 && spcfiles.ElementAt(i).selected)
                        {
                            DialogManager.ShowMessageAsync(this, "Information", "Rows with errors - see last column in list - cannot be imported.\n\nCheck row: " + (i + 1));
                            return;
                        }
                    }

                    if (decide)
                    {
                        MetroDialogSettings mySettings = new MetroDialogSettings()
                        {
                            AffirmativeButtonText = "Equidistant data points",
                            NegativeButtonText = "None",
                            FirstAuxiliaryButtonText = "Interpolate"
                        };

                        // Affirmative keeps interpolate false and treats the points as
                        // equidistant. Negative returns and keeps the window open. Interpolate
                        // sets interpolate for the caller.
                        MessageDialogResult ans = await DialogManager.ShowMessageAsync(this, "Question", "The file format indicates that the data points are non equidistant.\r\n\r\nShall all datapoints be assumed to be equidistant?\r\nOr schall the datapoints be interpolated?", MessageDialogStyle.AffirmativeAndNegativeAndSingleAuxiliary, mySettings);
                        if (ans == MessageDialogResult.Negative)
                        {
                            return;
                        }

                        else if (ans == MessageDialogResult.FirstAuxiliary)
                        {
                            interpolate = true;
                        }
                    }
                }
            }
            catch (Exception f) { System.Windows.MessageBox.Show(f.Message + "\n\n" + f.StackTrace); }
            // Reached after all checks pass, and also after an exception, which is first shown in
            // a message box; the early returns above skip it.
            DialogResult = true;

        }
        public void OnCancel(object sender, System.Windows.RoutedEventArgs e)
        {
            // Closes without any validation of the selection.
            this.DialogResult = false;
        }

        private void AllSPCfiles_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }
    }
}

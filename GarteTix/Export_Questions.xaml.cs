/*
 * Collects the target PCs, expiry date and export options for an export. The caller fills the
 * public fields (clients, sMachine, dt, slistt, exerror, encrypt) and then calls display() for a
 * model export or display2() for a project ownership export before showing the window. The
 * check-box handler keeps the "all", "none", group and empty-code rules on the Machine combo box,
 * and OnAdd appends a client typed in by the user. OnClose writes the checked codes and names back
 * into sMachine and MachineName and sets DialogResult. In model mode combo item i + 2 is
 * clients[i] because "all" and "none" come first; in project mode item i is clients[i].
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace GarteTix
{
    /// <summary>
    /// Abfrage des Schlüssels für Export.
    /// </summary>
    public partial class Export_Questions
    {
        /// <summary>
        /// On input, the code to preselect; "." instead picks clients whose name contains "free".
        /// On output OnClose builds ";"-prefixed codes, e.g. ";A.B;C.D" for two checked clients.
        /// </summary>
        public string sMachine = "";  // Input/output of machine code
        /// <summary>
        /// Filled only by OnClose as ", "-prefixed names of the checked entries, e.g. ", PC1, PC2".
        /// </summary>
        public string MachineName = "";
        public System.DateTime dt = System.DateTime.Now; // Input/output of use licensing date/expiration data
        /// <summary>
        /// Must be set before display, display2 or a check event; display and OnAdd append to this
        /// same collection.
        /// </summary>
        public ObservableCollection<Client> clients = null;  // Connected clients as list.
        /// <summary>
        /// Backing list of the Machine combo box for display and OnAdd; display2 builds its own
        /// local list instead.
        /// </summary>
        private ObservableCollection<SelectableObject<string>> cbItems = new ObservableCollection<SelectableObject<string>>();
        /// <summary>
        /// Cleared by display2.
        /// </summary>
        public List<string> sMachinesD = new List<string>();  // Selected data
        /// <summary>
        /// Every entry is cast to string[] in display, which reads indexes 2 and 4, so each needs
        /// at least five elements; a non-empty list shows the Models grid.
        /// </summary>
        public List<object> slistt = new List<object>();  // for list in datasheet
        /// <summary>
        /// When true, display disables Close, and it stays disabled until a combo selection change
        /// enables it again.
        /// </summary>
        public bool exerror = false;  // not chosen PCs on export
        /// <summary>
        /// Copied into the Encrypt check box by display and flipped by OnEncrypted.
        /// </summary>
        public bool encrypt = false;
        public bool importfile = false;
        /// <summary>
        /// Set by display2; the check handler, OnAdd and OnClose use it to choose between the
        /// offset-by-two and unoffset index layouts.
        /// </summary>
        public bool ProjectExport = false;

        public Export_Questions()
        {
            this.InitializeComponent();
            // The add-PC inputs stay hidden until "(Add another PC)" is chosen in
            // ComboBox_SelectionChanged.
            Add.Visibility = Visibility.Hidden;
            NewPC.Visibility = Visibility.Hidden;
            NewCode.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Displays the form with the selection of the licensed PCs, the expiration date and the selected models.
        /// </summary>
        public void display()
        {
            // Rebuilt from scratch on each call, so calling display twice does not duplicate
            // entries; indexes 0 and 1 are always "all" and "none".
            cbItems.Clear();
            cbItems.Add(new SelectableObject<string>("all", false));
            cbItems.Add(new SelectableObject<string>("none", false));
            StringBuilder sb = new StringBuilder();
            int ind = -1;

            int i2 = 0;
            for (int i = 0; i < clients.Count; i++)
            {
                cbItems.Add(new SelectableObject<string>(clients[i].Name, false));
                // && binds tighter than ||, so a client matches either when sMachine is "." and
                // its name contains "free", or when its code equals sMachine; the last match
                // decides ind.
                if (sMachine == "." && clients[i].Name.Contains("free") || sMachine == clients[i].Code)
                {
                    cbItems[i + 2].IsChecked = true;
                    ind = i;
                }
                i2++;
            }
            // No client matched, so an "(unknown)" client carrying sMachine is added and checked.
            // Example: 3 clients become 4, cbItems holds 6 entries, ind = 6 - 3 = 3 (the new
            // client's index) and SelectedIndex becomes 5.
            if (ind == -1)
            { //not in list of clients
                clients.Add(new Client("(unknown)", sMachine, ""));
                cbItems.Add(new SelectableObject<string>(new Client(sMachine, sMachine, "").Code1, false));
                cbItems[cbItems.Count - 1].IsChecked = true;
                ind = cbItems.Count - 3;
            }
            // The trailing sentinel entry; ComboBox_SelectionChanged detects it as the last index.
            cbItems.Add(new SelectableObject<string>("(Add another PC)", false));
            Machine.ItemsSource = cbItems;
            Machine.SelectedIndex = ind + 2;
            Datum.SelectedDate = dt;
            // A non-empty model list gives the Models row 200 pixels and the window a height of
            // 550; otherwise the row collapses and the window is 350.
            if (slistt.Count > 0)
            {
                Models.ItemsSource = null;
                Models.AutoGenerateColumns = false;
                Models.ItemsSource = slistt;
                r11.Height = new GridLength(200);
                Height = 550;
            }
            else
            {
                r11.Height = new GridLength(0);
                Height = 350;
            }
            if (exerror)
            {
                Close.IsEnabled = false;
            }
            else Close.IsEnabled = true;

            // If any model has column 2 other than owner, super user or a "free" value, and column
            // 4 lacks "calc", the machine choice is locked.
            bool lmoved = false;
            foreach (string[] sl in slistt)
            {
                if (sl[2] != "owner" && sl[2] != "super user" && !sl[2].ToLower().Contains("free") && !sl[4].ToLower().Contains("calc")) lmoved = true;
            }
            if (lmoved)
            { //not owner or license for calculator now moved machine
                Machine.IsEnabled = false;
            }
            else
            {
                Machine.IsEnabled = true;
            }

            Encrypt.IsChecked = encrypt;

            // Index 1, "all data", is the default choice.
            Size.ItemsSource = new string[] { "necessary data for prediction (BlueScan)", "all data" };
            Size.SelectedIndex = 1;
        }


        /// <summary>
        /// Sets up the project-owner variant: no "all"/"none" entries, so combo index equals client
        /// index, and "free model" is shown as "free project".
        /// </summary>
        public void display2()
        {
            sMachinesD.Clear();
            int ind = 0;

            ObservableCollection<SelectableObject<string>> cbItems = new ObservableCollection<SelectableObject<string>>();
            StringBuilder sb = new StringBuilder();
            ind = 0;
            for (int i = 0, deskPrGr = 0; i < clients.Count; i++)
            {
                if (clients[i].Name == "free model") cbItems.Add(new SelectableObject<string>("free project", false));
                else cbItems.Add(new SelectableObject<string>(clients[i].Name, false));
                // A multi-owner sMachine has the form "A;C.B;D": the part before the first dot
                // holds the first halves and the part after it holds the second halves, so pair j
                // is rebuilt as sm0s[j] + "." + sm1s[j], giving "A.B" and "C.D".
                if (sMachine.Contains(";"))
                {
                    string[] sms = sMachine.Split('.');
                    string[] sm0s = sms[0].Split(';');
                    string[] sm1s = sms[1].Split(';');
                    for (int j = 0; j < sm0s.Length; j++)
                    {
                        if (sm0s[j] + "." + sm1s[j] == clients[i].Code)
                        {
                            cbItems[i].IsChecked = true;
                            ind = i;
                        }
                    }
                }
                else
                {
                    if (sMachine == clients[i].Code)
                    {
                        cbItems[i].IsChecked = true;
                        ind = i;
                    }
                }
                deskPrGr++;
            }
            if (ind == -1)
            { //not in list of clients
                clients.Add(new Client(sMachine, sMachine, ""));
                cbItems.Add(new SelectableObject<string>(new Client(sMachine, sMachine, "").Code1, false));
                cbItems[cbItems.Count - 1].IsChecked = true;
                ind = cbItems.Count - 3;
            }
            cbItems.Add(new SelectableObject<string>("(Add another PC)", false));
            Machine.ItemsSource = cbItems;
            // No offset here, since this list has no "all"/"none" entries.
            Machine.SelectedIndex = ind;
            //Variablenbeschriftungen anpassen
            MachineLbL.Content = "New owner:";
            Remark1.Text =
                "Change owner only, if you want to transfer the ownership of the project AND it's models to another computer! A free project AND it's models cannot be licensed to a specific PC anymore.";
            // Hides row r5 and shows row r6 for the owner remark.
            r5.Height = new GridLength(0);
            r6.Height = new GridLength(40);
            // From here on, the handlers use the unoffset project layout.
            ProjectExport = true;
        }

        /// <summary>
        /// Autostart: When Input controls are changed, the code in here is run
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The last item is always "(Add another PC)"; choosing it shows the add inputs and
            // blocks Close until the user adds a PC or picks another item.
            if ((sender as ComboBox).SelectedIndex == Machine.Items.Count - 1)
            {
                Add.Visibility = Visibility.Visible;
                NewPC.Visibility = Visibility.Visible;
                NewCode.Visibility = Visibility.Visible;
                Close.IsEnabled = false;
            }
            else
            {
                // SelectedIndex becomes -1 while ItemsSource is reset to null; returning keeps the
                // current input visibility.
                if ((sender as ComboBox).SelectedIndex == -1) { return; }
                Add.Visibility = Visibility.Hidden;
                NewPC.Visibility = Visibility.Hidden;
                NewCode.Visibility = Visibility.Hidden;
                Close.IsEnabled = true;
            }
        }

        /// <summary>
        /// Returns new SelectableObject instances with the same data and check state, so the
        /// rebuilt ItemsSource does not hold the objects that were bound before.
        /// </summary>
        private static ObservableCollection<SelectableObject<string>> CopyItems(ObservableCollection<SelectableObject<string>> items)
        {
            ObservableCollection<SelectableObject<string>> copy = new ObservableCollection<SelectableObject<string>>();
            foreach (SelectableObject<string> item in items)
                copy.Add(new SelectableObject<string>(item.ObjectData, item.IsChecked));
            return copy;
        }

        /// <summary>
        /// Rules are tried in order: "all" checked, "none" checked, a checked group entry, a
        /// checked client with an empty code, and otherwise the plain multi-selection. Each
        /// rebuilding branch writes a fresh list back into Machine.
        /// </summary>
        private void OnCbObjectCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            StringBuilder sb = new StringBuilder();

            if (!ProjectExport && Machine.Items.Count > 0 && (Machine.Items[0] as SelectableObject<string>).IsChecked)
            { //SelectAll
                ObservableCollection<SelectableObject<string>> cbl = new ObservableCollection<SelectableObject<string>>();
                int ind = 0;
                // Walks clients.Count + 2 items, so the old sentinel is skipped and re-added
                // below; "all" itself ends unchecked, so the action fires once per click. Group
                // and "free" entries are never mass-checked.
                for (int i = 0; i < clients.Count + 2; i++)
                {
                    SelectableObject<string> Machtemp = Machine.Items[i] as SelectableObject<string>;
                    Machtemp.IsChecked = false;
                    // ind > 1 leaves out "all" and "none".
                    if (ind > 1 && !Machtemp.ObjectData.Contains("group: ") && !Machtemp.ObjectData.Contains("free")) Machtemp.IsChecked = true;
                    cbl.Add(Machtemp);
                    ind++;
                }
                cbl.Add(new SelectableObject<string>("(Add another PC)", false));
                Machine.ItemsSource = null;
                Machine.ItemsSource = CopyItems(cbl);
                Machine.SelectedIndex = 0;
            }
            else if (!ProjectExport && Machine.Items.Count > 0 && (Machine.Items[1] as SelectableObject<string>).IsChecked)
            { // SelectNothing
                ObservableCollection<SelectableObject<string>> cbl = new ObservableCollection<SelectableObject<string>>();
                foreach (SelectableObject<string> Machtemp in Machine.Items)
                {
                    Machtemp.IsChecked = false;
                    cbl.Add(Machtemp);
                }
                Machine.ItemsSource = null;
                Machine.ItemsSource = CopyItems(cbl);
                Machine.SelectedIndex = 1;
            }
            else if (!ProjectExport && Machine.Items.Count > 0)
            {
                ObservableCollection<SelectableObject<string>> cbl = new ObservableCollection<SelectableObject<string>>();
                int ind = -1;
                // The last checked entry whose text contains "group: " wins.
                for (int i2 = 0; i2 < clients.Count + 2; i2++)
                {
                    if ((Machine.Items[i2] as SelectableObject<string>).IsChecked && (Machine.Items[i2] as SelectableObject<string>).ObjectData.Contains("group: "))
                    {
                        ind = i2;
                    }
                }
                if (ind > -1)
                { //clicked number found
                    cbl.Add(new SelectableObject<string>("all", false));
                    cbl.Add(new SelectableObject<string>("none", false));
                    for (int i2 = 2; i2 < clients.Count + 2; i2++)
                    {
                        SelectableObject<string> Machtemp = Machine.Items[i2] as SelectableObject<string>;
                        Machtemp.IsChecked = false;
                        // Members are picked by substring: a client is checked when its non-empty
                        // code occurs in the group's Code, e.g. a group code "X;Y" checks clients
                        // with codes "X" and "Y", while the group entry itself is unchecked.
                        if (!(Machine.Items[i2] as SelectableObject<string>).ObjectData.Contains("group: ") && clients[i2 - 2].Code != "" && clients[ind - 2].Code.Contains(clients[i2 - 2].Code)) Machtemp.IsChecked = true;
                        cbl.Add(Machtemp);
                    }
                    cbl.Add(new SelectableObject<string>("(Add another PC)", false));
                    Machine.ItemsSource = null;
                    Machine.ItemsSource = CopyItems(cbl);
                    Machine.SelectedIndex = ind;
                }
                else
                {
                    ind = -1;
                    // A checked client with an empty Code becomes the only checked entry; the last
                    // such client found wins.
                    for (int i2 = 2; i2 < clients.Count + 2; i2++)
                    {
                        if ((Machine.Items[i2] as SelectableObject<string>).IsChecked && clients[i2 - 2].Code == "")
                        {
                            ind = i2;
                        }
                    }
                    if (ind >= 0)
                    {
                        cbl.Add(new SelectableObject<string>("all", false));
                        cbl.Add(new SelectableObject<string>("none", false));
                        for (int i2 = 2; i2 < clients.Count + 2; i2++)
                        {
                            SelectableObject<string> Machtemp = Machine.Items[i2] as SelectableObject<string>;
                            Machtemp.IsChecked = false;
                            if (i2 == ind) Machtemp.IsChecked = true;
                            cbl.Add(Machtemp);
                        }
                        cbl.Add(new SelectableObject<string>("(Add another PC)", false));
                        Machine.ItemsSource = null;
                        Machine.ItemsSource = CopyItems(cbl);
                        Machine.SelectedIndex = ind;
                    }
                    else
                    { // normal
                        // Plain selection: the names of checked entries after "all" and "none" are
                        // gathered as "name, " pieces.
                        int i2 = 0; //first two are all and none
                        foreach (SelectableObject<string> Machtemp in Machine.Items)
                        {
                            if (i2 > 1)
                            {
                                if (Machtemp.IsChecked)
                                {
                                    sb.AppendFormat("{0}, ", Machtemp.ObjectData);
                                }
                            }
                            i2++;
                        }
                    }
                }
            }
            else if (Machine.Items.Count > 0)
            {
                // Project layout: the same group and empty-code rules as above, but with index i2
                // mapping straight to clients[i2] and no "all"/"none" entries.
                ObservableCollection<SelectableObject<string>> cbl = new ObservableCollection<SelectableObject<string>>();
                int ind = -1;
                // Scans only clients.Count items, so the sentinel at the end is never inspected
                // and is recreated below.
                for (int i2 = 0; i2 < clients.Count; i2++)
                {
                    if ((Machine.Items[i2] as SelectableObject<string>).IsChecked && (Machine.Items[i2] as SelectableObject<string>).ObjectData.Contains("group: "))
                    {
                        ind = i2;
                    }
                }
                if (ind > -1)
                {
                    for (int i2 = 0; i2 < clients.Count; i2++)
                    {
                        SelectableObject<string> Machtemp = Machine.Items[i2] as SelectableObject<string>;
                        Machtemp.IsChecked = false;
                        if (!(Machine.Items[i2] as SelectableObject<string>).ObjectData.Contains("group: ") && clients[i2].Code != "" && clients[ind].Code.Contains(clients[i2].Code)) Machtemp.IsChecked = true;
                        cbl.Add(Machtemp);
                    }
                    cbl.Add(new SelectableObject<string>("(Add another PC)", false));
                    Machine.ItemsSource = null;
                    Machine.ItemsSource = CopyItems(cbl);
                    Machine.SelectedIndex = ind;
                }
                else
                {
                    ind = -1;
                    for (int i2 = 0; i2 < clients.Count; i2++)
                    {
                        if ((Machine.Items[i2] as SelectableObject<string>).IsChecked && clients[i2].Code == "")
                        {
                            ind = i2;
                        }
                    }
                    if (ind >= 0)
                    {
                        for (int i2 = 0; i2 < clients.Count; i2++)
                        {
                            SelectableObject<string> Machtemp = Machine.Items[i2] as SelectableObject<string>;
                            Machtemp.IsChecked = false;
                            if (i2 == ind) Machtemp.IsChecked = true;
                            cbl.Add(Machtemp);
                        }
                        cbl.Add(new SelectableObject<string>("(Add another PC)", false));
                        Machine.ItemsSource = null;
                        Machine.ItemsSource = CopyItems(cbl);
                        Machine.SelectedIndex = ind;
                    }
                    else
                    {
                        int i2 = 0;
                        foreach (SelectableObject<string> Machtemp in Machine.Items)
                        {
                            if (i2 > 1)
                            {
                                if (Machtemp.IsChecked)
                                {
                                    sb.AppendFormat("{0}, ", Machtemp.ObjectData);
                                }
                            }
                            i2++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Autostart: When Input controls are changed, the code in here is run
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared picker only retitles the window "No date" and leaves dt at its last value.
            DatePicker dp = sender as DatePicker;
            System.DateTime? date = dp.SelectedDate;
            if (!date.HasValue)
            {
                this.Title = "No date";
                return;
            }
            else dt = date.Value;
        }

        /// <summary>
        /// Autostart: When Input controls are changed, the code in here is run
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnAdd(object sender, RoutedEventArgs e)
        {
            string code = "";
            // Without a dot, the input is treated as Base64 and turned into the dotted hex form;
            // with a dot, it is taken as text.
            if (NewCode.Text.IndexOf(".") < 0)
            {
                byte[] id;
                try
                {
                    id = System.Convert.FromBase64String(NewCode.Text.Trim());
                }
                catch (System.FormatException)
                {
                    OnInformation("No valid machine code.");
                    return;
                }
                StringBuilder builder = new StringBuilder();
                // Each byte becomes two uppercase hex digits and a dot goes after the first 16
                // digits (8 bytes). Example: 12 bytes give 24 digits plus the dot, 25 characters,
                // which passes; 11 bytes give 24 characters and are rejected.
                foreach (byte b in id)
                    builder.Append(b.ToString("X2"));
                if (builder.Length >= 16) builder.Insert(16, ".");
                code = builder.ToString();
                if (code.Length < 25)
                {
                    OnInformation("No valid machine code.");
                    return;
                }
            }
            else
            {
                // Dotted input must have at least 25 characters and at least two dot-separated
                // parts.
                if (NewCode.Text.Length < 25)
                {
                    OnInformation("No valid machine code.");
                    return;
                }
                if (NewCode.Text.Split('.').Length < 2)
                {
                    OnInformation("Not a valid machine code");
                    return;
                }
            }

            // Names containing "free" (any case) are refused because display matches "free" names
            // for the "." code and select-all skips them; ",", ";" and "." serve as separators in
            // sMachine, MachineName and display2's code parsing.
            if (NewPC.Text.ToLower().Contains("free"))
            {
                OnInformation("Not a valid name, when it includes 'free'.");
            }
            else if (NewPC.Text.Contains(",") || NewPC.Text.Contains(";") || NewPC.Text.Contains("."))
            {
                OnInformation("Characters ',;.' are not allowed in name.");
            }
            else
            {
                // An empty code means the dotted branch ran, so the untrimmed text is stored as
                // the code.
                if (code == "") code = NewCode.Text;
                // The ItemsSource is detached before cbItems is cleared and refilled, and the new
                // client is appended first.
                Machine.ItemsSource = null;
                clients.Add(new Client(NewPC.Text, code, ""));

                // Rebuilds the list like display, except that earlier checks are dropped and only
                // the newly added client (the last one) ends up checked.
                cbItems.Clear();
                if (!ProjectExport)
                {
                    cbItems.Add(new SelectableObject<string>("all", false));
                    cbItems.Add(new SelectableObject<string>("none", false));
                }
                StringBuilder sb = new StringBuilder();
                int ind = -1;

                int i2 = 0;
                for (int i = 0; i < clients.Count; i++)
                {
                    cbItems.Add(new SelectableObject<string>(clients[i].Name, false));
                    if (sMachine == "." && clients[i].Name.Contains("free") || sMachine == clients[i].Code)
                    {
                        ind = i;
                    }
                    if (i == clients.Count - 1)
                    {
                        cbItems[cbItems.Count - 1].IsChecked = true;
                    }
                    i2++;
                }
                // Same "(unknown)" fallback as display, but the added entry stays unchecked.
                if (ind == -1)
                { //not in list of clients
                    clients.Add(new Client("(unknown)", sMachine, ""));
                    cbItems.Add(new SelectableObject<string>(new Client(sMachine, sMachine, "").Code1, false));
                    cbItems[cbItems.Count - 1].IsChecked = false;
                    ind = cbItems.Count - 3;
                }
                cbItems.Add(new SelectableObject<string>("(Add another PC)", false));
                Machine.ItemsSource = cbItems;
                // i2 equals the old client count, and i2 + 1 is the new client's combo index
                // (offset of two minus one); the project list has no offset, so there it is i2 - 1.
                Machine.SelectedIndex = ProjectExport ? i2 - 1 : i2 + 1;
                // Clears the inputs for the next entry and re-enables Close, which was blocked
                // while the sentinel was selected.
                NewPC.Text = "";
                NewCode.Text = "";
                Close.IsEnabled = true;
            }
        }

        /// <summary>
        /// Callers in this window do not await the returned Task, so a validation handler returns
        /// at once while the message is shown.
        /// </summary>
        public Task OnInformation(string msg)
        {
            return OnInformation("Information", msg);
        }

        public Task OnWarning(string msg)
        {
            return OnInformation("Warning", msg);
        }

        /// <summary>
        /// Shows a MahApps.Metro message dialog attached to this window.
        /// </summary>
        private Task OnInformation(string title, string msg)
        {
            return MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(this, title, msg);
        }

        /// <summary>
        /// Event handler: If this button is clicked, the information is processed, data are loaded into data structures and the dialog is closed.
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">Event</param>
        public void OnClose(object sender, RoutedEventArgs e)
        {
            // Project mode: combo item i maps directly to clients[i]; group entries are never
            // taken as owners.
            if (ProjectExport)
            {
                sMachine = ""; MachineName = "";
                for (int i = 0; i < Machine.Items.Count; i++)
                {
                    SelectableObject<string> Machtemp = Machine.Items[i] as SelectableObject<string>;
                    if (Machtemp.ObjectData.Contains("group: "))
                    { // no group selection
                    }
                    else if (Machtemp.IsChecked)
                    {
                        sMachine += ";" + clients[i].Code;
                        MachineName += ", " + Machtemp.ObjectData;
                    }
                }
                // With nothing checked the window stays open with a warning; otherwise setting
                // DialogResult closes it.
                if (sMachine == "")
                {
                    OnWarning("No owner for project selected!");
                }
                else
                    this.DialogResult = true;
            }
            else
            {
                sMachine = ""; MachineName = "";
                // Model mode starts at index 2 to skip "all" and "none", so item i maps to
                // clients[i - 2].
                for (int i = 2; i < Machine.Items.Count; i++)
                {
                    SelectableObject<string> Machtemp = Machine.Items[i] as SelectableObject<string>;
                    if (Machtemp.ObjectData.Contains("group: "))
                    { // no group selection
                    }
                    else if (Machtemp.IsChecked)
                    {
                        sMachine += ";" + clients[i - 2].Code;
                        MachineName += ", " + Machtemp.ObjectData;
                    }
                }
                if (sMachine == "")
                {
                    OnWarning("No license for models selected!");
                }
                else
                    this.DialogResult = true;
            }
        }

        /// <summary>
        /// Event handler: If this button is clicked, the export is stopped
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">Event</param>
        public void OnCancel(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to false closes the window and marks the export as cancelled.
            this.DialogResult = false;
        }

        private void SelectFullText(object sender, RoutedEventArgs e)
        {
            // Selects the whole text box contents so a pasted code or name replaces the old one.
            var uie = sender as TextBox;
            if (uie != null)
                uie.SelectAll();
        }

        public void OnEncrypted(object sender, RoutedEventArgs e)
        {
            // Flips the flag instead of reading the check box, so it stays in step only while each
            // event matches one toggle; display sets the starting state.
            encrypt = !encrypt;
        }

        public void OnImportFile(object sender, RoutedEventArgs e)
        {
            // Flipped on each event, the same way as encrypt.
            importfile = !importfile;
        }
    }
}

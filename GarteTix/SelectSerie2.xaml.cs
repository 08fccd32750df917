/*
 * A MetroWindow dialog lets the user pick one entry from `list` and line up the newline-separated
 * source constants in `scConst` against that entry's target constants in `tgConst`. The caller
 * fills the public fields and calls Display. Choosing an entry in `liste` fills the target boxes
 * and checks M11. The M11, Match, MatchCase and Add handlers then rebuild the two constant text
 * boxes, and `left2right` decides which side is rearranged. A double-click selects one whole line
 * of SourceConst, which OnUp and OnDown swap with a neighbouring line. OnClose stores the choices
 * in public fields and sets DialogResult true, while OnCancel sets it false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shell;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using ClosedXML.Excel;
namespace GarteTix
{
    /// <summary> SelectSerie2.xaml 的交互逻辑
    /// </summary>
    public partial class SelectSerie2 : MahApps.Metro.Controls.MetroWindow
    {
        public SelectSerie2()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Each array is read at index 0 (the name shown in `liste` and matched against its
        /// selection), index 1 (TargetCn) and index 2 (Target).
        /// </summary>
        public System.Collections.Generic.List<string[]> list = new System.Collections.Generic.List<string[]>();
        /// <summary>
        /// Set by OnClose to the name chosen in `liste`.
        /// </summary>
        public string selected = "";
        /// <summary>
        /// Copied from the Begin check box by OnClose.
        /// </summary>
        public bool start = true;
        /// <summary>
        /// Set by OnClose to 0 for M11, 1 for Match, 2 for MatchCase and 3 for Add; if none of them
        /// is checked it keeps its previous value.
        /// </summary>
        public int constmode = 0;
        public Serie source = null;
        public Serie target = null;
        /// <summary>
        /// Source constants, one per line; every handler splits it on '\n'.
        /// </summary>
        public string scConst = "";
        /// <summary>
        /// Read with the same index as `list`, so it must hold one string per entry of `list`, in
        /// the same order.
        /// </summary>
        public List<string> tgConst = new List<string>();
        /// <summary>
        /// True rearranges the source lines to follow the target lines; false keeps the source
        /// fixed and rearranges the target lines to follow it.
        /// </summary>
        public bool left2right = true;
        /// <summary>
        /// Shows only the names (index 0) in `liste` and resets the constant boxes; the target box
        /// stays empty until an entry is chosen.
        /// </summary>
        public void Display()
        {
            System.Collections.Generic.List<string> List = new System.Collections.Generic.List<string>();
            for (int i = 0; i < list.Count; i++)
            {
                List.Add(list.ElementAt(i).ElementAt(0));
            }
            this.liste.ItemsSource = List;
            this.SourceConst.Text = scConst;
            this.TargetConst.Text = "";
        }

        /// <summary>
        /// The loop does not stop at the first hit, so if two entries share a name, the last one
        /// fills the boxes.
        /// </summary>
        public void OnDDClose(object sender, EventArgs e)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list.ElementAt(i).ElementAt(0) == liste.SelectedItem as string)
                {
                    Target.Visibility = Visibility.Visible;
                    TargetCn.Visibility = Visibility.Visible;
                    this.Target.Text = list.ElementAt(i).ElementAt(2);
                    this.TargetCn.Text = list.ElementAt(i).ElementAt(1);
                    // Checked is raised only when IsChecked changes, so M11_Checked runs here only
                    // if M11 was not already checked.
                    this.TargetConst.Text = tgConst.ElementAt(i); M11.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// The chosen mode comes from the first checked box in the order M11, Match, MatchCase,
        /// Add.
        /// </summary>
        public void OnClose(object sender, RoutedEventArgs e)
        {
            selected = liste.SelectedItem as string;
            if (Begin.IsChecked.Value) start = true; else start = false;
            if (M11.IsChecked.Value) constmode = 0;
            else if (Match.IsChecked.Value) constmode = 1;
            else if (MatchCase.IsChecked.Value) constmode = 2;
            else if (Add.IsChecked.Value) constmode = 3;
            // Setting DialogResult closes a window that was opened with ShowDialog and becomes its
            // return value.
            this.DialogResult = true;
        }

        public void OnCancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// One-to-one mode shows both constant lists exactly as given, with no realignment.
        /// </summary>
        private void M11_Checked(object sender, RoutedEventArgs e)
        {
            SourceConst.Text = scConst;
            for (int i = 0; i < list.Count; i++)
            {
                if (list.ElementAt(i).ElementAt(0) == liste.SelectedItem as string)
                {
                    TargetConst.Text = tgConst.ElementAt(i);
                }
            }
        }

        /// <summary>
        /// Case-insensitive alignment: each moving line is placed at the position of any fixed line
        /// equal to it ignoring case, and lines with no match go after the fixed block.
        /// </summary>
        private void Match_Checked(object sender, RoutedEventArgs e)
        {
            if (left2right == true)
            {
                SourceConst.Text = "";
                string[] sources = scConst.Split('\n');
                for (int i = 0; i < list.Count; i++)
                {
                    if (list.ElementAt(i).ElementAt(0) == liste.SelectedItem as string)
                    {
                        TargetConst.Text = tgConst.ElementAt(i);
                        string[] targets = tgConst.ElementAt(i).Split('\n');
                        // The first targets.Length slots mirror the fixed lines; the rest receive
                        // unmatched lines, and slots left null join as empty strings.
                        string[] newconst = new string[targets.Length + sources.Length];
                        for (int j = 0; j < targets.Length; j++)
                        {
                            newconst[j] = "<>";
                        }
                        int count = targets.Length;
                        for (int j = 0; j < sources.Length; j++)
                        {
                            int match = -1;
                            for (int k = 0; k < targets.Length; k++)
                            {
                                bool cont = false;
                                // If several target lines match, the same source line is written
                                // at each of them; if two source lines match one target, the later
                                // one overwrites.
                                if (targets[k].ToLower() == sources[j].ToLower())
                                {
                                    cont = true;
                                    match = k;
                                }
                                if (cont) newconst[k] = sources[j];
                            }
                            if (match == -1)
                            {
                                newconst[count] = sources[j]; count++;
                            }
                        }
                        // Example: scConst "b\nA\nz" and target "a\nb\nc" give slots A, b, <>, z,
                        // null, null, so the join yields "A\nb\n<>\nz\n\n", and Trim leaves
                        // "A\nb\n<>\nz".
                        SourceConst.Text = String.Join("\n", newconst).Trim();
                    }
                }
            }
            else
            {
                // Here the roles swap: the source lines stay put as the fixed block, and the
                // entry's target lines are placed to match them.
                SourceConst.Text = scConst;
                TargetConst.Text = "";
                string[] targets = scConst.Split('\n');
                for (int i = 0; i < list.Count; i++)
                {
                    if (list.ElementAt(i).ElementAt(0) == liste.SelectedItem as string)
                    {
                        string[] sources = tgConst.ElementAt(i).Split('\n');
                        string[] newconst = new string[targets.Length + sources.Length];
                        for (int j = 0; j < targets.Length; j++)
                        {
                            newconst[j] = "<>";
                        }
                        int count = targets.Length;
                        for (int j = 0; j < sources.Length; j++)
                        {
                            int match = -1;
                            for (int k = 0; k < targets.Length; k++)
                            {
                                bool cont = false;
                                if (targets[k].ToLower() == sources[j].ToLower())
                                {
                                    cont = true;
                                    match = k;
                                }
                                if (cont) newconst[k] = sources[j];
                            }
                            if (match == -1)
                            {
                                newconst[count] = sources[j]; count++;
                            }
                        }
                        TargetConst.Text = String.Join("\n", newconst).Trim();
                    }
                }
            }
        }

        /// <summary>
        /// Add mode pairs nothing: the moving side starts with one "&lt;&gt;" placeholder per line
        /// of the fixed side, then its own lines follow.
        /// </summary>
        private void Add_Checked(object sender, RoutedEventArgs e)
        {
            if (left2right == true)
            {
                SourceConst.Text = "";
                for (int i = 0; i < list.Count; i++)
                {
                    if (list.ElementAt(i).ElementAt(0) == liste.SelectedItem as string)
                    {
                        TargetConst.Text = tgConst.ElementAt(i);
                        int add = 1;
                        // The line count is the number of '\n' characters plus one; for example, a
                        // target "x\ny" gives add = 2, so SourceConst becomes "<>\n<>\n" followed
                        // by scConst.
                        for (int j = 0; j < tgConst.ElementAt(i).Count(); j++)
                        {
                            if (tgConst.ElementAt(i).Substring(j, 1) == "\n") add++;
                        }
                        for (int j = 0; j < add; j++)
                        {
                            SourceConst.Text += "<>\n";
                        }
                        SourceConst.Text += scConst;
                    }
                }
            }
            else
            {
                // Mirror case: the target gets one placeholder per scConst line, followed by the
                // entry's target lines.
                SourceConst.Text = scConst;
                TargetConst.Text = "";
                for (int i = 0; i < list.Count; i++)
                {
                    if (list.ElementAt(i).ElementAt(0) == liste.SelectedItem as string)
                    {
                        int add = 1;
                        for (int j = 0; j < scConst.Count(); j++)
                        {
                            if (scConst.Substring(j, 1) == "\n") add++;
                        }
                        for (int j = 0; j < add; j++)
                        {
                            TargetConst.Text += "<>\n";
                        }
                        TargetConst.Text += tgConst.ElementAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Same alignment as Match_Checked, except that lines must be equal with case included.
        /// </summary>
        private void MatchCase_Checked(object sender, RoutedEventArgs e)
        {
            if (left2right == true)
            {
                SourceConst.Text = "";
                string[] sources = scConst.Split('\n');
                for (int i = 0; i < list.Count; i++)
                {
                    if (list.ElementAt(i).ElementAt(0) == liste.SelectedItem as string)
                    {
                        TargetConst.Text = tgConst.ElementAt(i);
                        string[] targets = tgConst.ElementAt(i).Split('\n');
                        string[] newconst = new string[targets.Length + sources.Length];
                        for (int j = 0; j < targets.Length; j++)
                        {
                            newconst[j] = "<>";
                        }
                        int count = targets.Length;
                        for (int j = 0; j < sources.Length; j++)
                        {
                            int match = -1;
                            for (int k = 0; k < targets.Length; k++)
                            {
                                bool cont = false;
                                if (targets[k] == sources[j])
                                {
                                    cont = true;
                                    match = k;
                                }
                                if (cont) newconst[k] = sources[j];
                            }
                            if (match == -1)
                            {
                                newconst[count] = sources[j]; count++;
                            }
                        }
                        SourceConst.Text = String.Join("\n", newconst).Trim();
                    }
                }
            }
            else
            {
                // In this branch SourceConst is not reset, so it keeps whatever text it already
                // shows.
                TargetConst.Text = "";
                string[] targets = scConst.Split('\n');
                for (int i = 0; i < list.Count; i++)
                {
                    if (list.ElementAt(i).ElementAt(0) == liste.SelectedItem as string)
                    {
                        TargetConst.Text = tgConst.ElementAt(i);
                        string[] sources = tgConst.ElementAt(i).Split('\n');
                        string[] newconst = new string[targets.Length + sources.Length];
                        for (int j = 0; j < targets.Length; j++)
                        {
                            newconst[j] = "<>";
                        }
                        int count = targets.Length;
                        for (int j = 0; j < sources.Length; j++)
                        {
                            int match = -1;
                            for (int k = 0; k < targets.Length; k++)
                            {
                                bool cont = false;
                                if (targets[k] == sources[j])
                                {
                                    cont = true;
                                    match = k;
                                }
                                if (cont) newconst[k] = sources[j];
                            }
                            if (match == -1)
                            {
                                newconst[count] = sources[j]; count++;
                            }
                        }
                        TargetConst.Text = String.Join("\n", newconst).Trim();
                    }
                }
            }
        }

        /// <summary>
        /// Expands the caret position to the whole line around it and selects it, then enables Up
        /// and Down according to whether that line is first, last or in between.
        /// </summary>
        private void SourceConst_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // These locals hide the fields with the same names; `end` is exclusive.
                int start = SourceConst.SelectionStart; int end = SourceConst.SelectionStart; int pos = SourceConst.SelectionStart;
                // Scans back from the caret, starting at the caret's own character, to the nearest
                // '\n'. If the character at the caret is itself a newline, start lands one past
                // it.
                for (int i = 0; i < pos + 1; i++)
                {
                    if (SourceConst.Text.Substring(pos - i, 1) == "\n")
                    {
                        start = pos - i + 1;
                        break;
                    }
                    else if (pos - i == 0)
                    {
                        start = pos - i;
                        break;
                    }
                }
                // End is the index of the next '\n', or the text length if the line is the last
                // one.
                for (int j = pos; j < SourceConst.Text.Length; j++)
                {
                    if (SourceConst.Text.Substring(j, 1) == "\n")
                    {
                        end = j;
                        break;
                    }
                    else if (j == SourceConst.Text.Length - 1)
                    {
                        end = j + 1;
                        break;
                    }
                }
                Down.IsEnabled = false; Up.IsEnabled = false;
                // This happens when the caret sits on a newline, for example on an empty line.
                // Then nothing is selected and both buttons stay disabled.
                if (start > end) return;
                SourceConst.Select(start, end - start);
                // If the line is the whole text or is empty, neither button is enabled; the first
                // line can only move down and the last only up.
                if (start == 0 && SourceConst.Text.Length == end) return;
                else if (end == start) return;
                else if (start == 0) Down.IsEnabled = true;
                else if (SourceConst.Text.Length == end) Up.IsEnabled = true;
                else { Down.IsEnabled = true; Up.IsEnabled = true; }
            }
            catch (Exception eex)
            {
                MessageBox.Show(eex.StackTrace);
            }
        }

        /// <summary>
        /// Swaps the selected line, as selected by the double-click handler, with the line above
        /// it, then reselects the moved line.
        /// </summary>
        private void OnUp(object sender, RoutedEventArgs e)
        {
            try
            {
                int start = SourceConst.SelectionStart; int end = SourceConst.SelectionStart + SourceConst.SelectionLength;
                if (start == end)
                {
                    Down.IsEnabled = false; Up.IsEnabled = false;
                    return;
                }
                // start - 1 is the newline that ends the line above, so searching back from start
                // - 2 finds the newline before that line, or -1 if the line above is the first.
                int nl = SourceConst.Text.LastIndexOf("\n", start - 2);
                if (nl < 0)
                {
                    // Example: in "a\nb\nc" with "b" selected (start 2, end 3), nl is -1 and the
                    // text becomes "b" + "\n" + "a\n" + "c", which is "b\na\nc".
                    if (end == SourceConst.Text.Length) SourceConst.Text = SourceConst.Text.Substring(start, end - start) + "\n" + SourceConst.Text.Substring(0, start - 1);
                    else SourceConst.Text = SourceConst.Text.Substring(start, end - start) + "\n" + SourceConst.Text.Substring(0, start) + SourceConst.Text.Substring(end + 1);
                }
                else if (end == SourceConst.Text.Length)
                {
                    // Example: in "a\nb\nc" with "c" selected (start 4, end 5), nl is 1 and the
                    // text becomes "a" + "\nc" + "\nb", which is "a\nc\nb"; the selected line is
                    // moved with its leading newline because it has no trailing one.
                    SourceConst.Text = SourceConst.Text.Substring(0, nl) + SourceConst.Text.Substring(start - 1, end - start + 1) + SourceConst.Text.Substring(nl, start - nl - 1);
                }
                else
                {
                    // Example: in "a\nb\nc\nd" with "c" selected (start 4, end 5), nl is 1 and the
                    // text becomes "a\n" + "c\n" + "b" + "\nd".
                    SourceConst.Text = SourceConst.Text.Substring(0, nl + 1) + SourceConst.Text.Substring(start, end - start + 1) + SourceConst.Text.Substring(nl + 1, start - nl - 2) + SourceConst.Text.Substring(end);
                }
                Down.IsEnabled = false; Up.IsEnabled = false;
                // The moved line now starts right after nl, or at 0.
                if (nl < 0) SourceConst.Select(0, end - start); else SourceConst.Select(nl + 1, end - start);
                start = SourceConst.SelectionStart; end = SourceConst.SelectionStart + SourceConst.SelectionLength;
                if (start == 0 && SourceConst.Text.Length == end) return;
                else if (end == start) return;
                else if (start == 0) Down.IsEnabled = true;
                else if (SourceConst.Text.Length == end) Up.IsEnabled = true;
                else { Down.IsEnabled = true; Up.IsEnabled = true; }
                SourceConst.Focus();
            }
            catch (Exception eex)
            {
                MessageBox.Show(eex.StackTrace);
            }
        }

        /// <summary>
        /// Swaps the selected line with the line below it; end is assumed to be the newline that
        /// ends the selection, which is why the search starts at end + 1.
        /// </summary>
        private void OnDown(object sender, RoutedEventArgs e)
        {
            try
            {
                int start = SourceConst.SelectionStart; int end = SourceConst.SelectionStart + SourceConst.SelectionLength;
                if (start == end)
                {
                    Down.IsEnabled = false; Up.IsEnabled = false;
                    return;
                }
                // nl is the newline that ends the line below, or -1 when that line is the last
                // one.
                int nl = SourceConst.Text.IndexOf("\n", end + 1);
                if (start == 0 && nl >= 0)
                {
                    // Example: in "a\nb\nc" with "a" selected (start 0, end 1), nl is 3 and the
                    // text becomes "b\n" + "a\n" + "c".
                    SourceConst.Text = SourceConst.Text.Substring(end + 1, nl - end) + SourceConst.Text.Substring(0, end + 1) + SourceConst.Text.Substring(nl + 1);
                }
                else if (nl < 0)
                {
                    // Example: in "a\nb\nc" with "b" selected (start 2, end 3), nl is -1 and the
                    // text becomes "a\n" + "c" + "\n" + "b".
                    SourceConst.Text = SourceConst.Text.Substring(0, start) + SourceConst.Text.Substring(end + 1) + "\n" + SourceConst.Text.Substring(start, end - start);
                }
                else
                {
                    // Example: in "a\nb\nc\nd" with "b" selected (start 2, end 3), nl is 5 and the
                    // text becomes "a\n" + "c\n" + "b\n" + "d".
                    SourceConst.Text = SourceConst.Text.Substring(0, start) + SourceConst.Text.Substring(end + 1, nl - end) + SourceConst.Text.Substring(start, end - start + 1) + SourceConst.Text.Substring(nl + 1);
                }
                Down.IsEnabled = false; Up.IsEnabled = false;
                // The moved line now ends where nl was, because the line below and its newline
                // took its old place; in the last example it is selected at 5 - 1 = 4.
                if (nl < 0) SourceConst.Select(SourceConst.Text.Length - (end - start), end - start); else SourceConst.Select(nl - (end - start), end - start);
                start = SourceConst.SelectionStart; end = SourceConst.SelectionStart + SourceConst.SelectionLength;
                if (start == 0 && SourceConst.Text.Length == end) return;
                else if (end == start) return;
                else if (start == 0) Down.IsEnabled = true;
                else if (SourceConst.Text.Length == end) Up.IsEnabled = true;
                else { Down.IsEnabled = true; Up.IsEnabled = true; }
                SourceConst.Focus();
            }
            catch (Exception eex)
            {
                MessageBox.Show(eex.StackTrace);
            }
        }
    }
}

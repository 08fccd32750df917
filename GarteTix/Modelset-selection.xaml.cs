/*
 * A dialog in which the user picks one string from a caller-supplied list shown in the Machine
 * combo box. The caller must assign list before calling display, then read selected and index once
 * DialogResult is set by OnClose or OnCancel.
 */
using MahApps.Metro.Controls;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;

namespace GarteTix
{
  public partial class Modelset_Selection : MetroWindow
  {
    public List<string> list = null;
    public string selected = "";
    public int index = -1;
    public Modelset_Selection()
    {
      InitializeComponent();

    }

    public void display()
    {
      // Setting SelectedIndex to 0 raises SelectionChanged, so selected and index already hold the
      // first entry if the user changes nothing.
      Machine.ItemsSource = list;
      Machine.SelectedIndex = 0;
    }

    private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      selected = list[(sender as ComboBox).SelectedIndex];
      index = Machine.SelectedIndex;
    }
    public void OnClose(object sender, RoutedEventArgs e)
    {
      this.DialogResult = true;
    }
    public void OnCancel(object sender, RoutedEventArgs e)
    {
      this.DialogResult = false;
    }

  }
}

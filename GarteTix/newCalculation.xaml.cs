/*
 * A dialog for building a named formula from existing constituent names, which are shown as text
 * boxes in myList. After the list is filled, the caller runs OnStart so that clicking a name
 * appends it to the formula. OnTest tries out the formula by putting 1.2 in place of every name
 * and evaluating the result with PredictionNew. OnClose rejects a duplicate name unless replacing
 * is chosen, then copies the name and formula into name and id for the caller.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GarteTix
{
  /// <summary>
  /// Logik für newCalculation.xaml
  /// </summary>
  public partial class NewCalculation : MetroWindow
  {
    public int ith = 1;
    public int start = 1;
    public string name = "";
    public string id = "";
    public bool checkname = false;
    public NewCalculation()
    {
      InitializeComponent();
    }
    /// <summary>
    /// Only handlers for text boxes present at this call are attached, so children added later will
    /// not append to the formula.
    /// </summary>
    public void OnStart()
    {
      for (int i = 0; i < myList.Children.Count; i++)
      {
        if (myList.Children[i] is TextBox)
        {
          (myList.Children[i] as TextBox).PreviewMouseDown += TextBox_MouseDown;
        }
      }
    }
    void OnClose(object sender, RoutedEventArgs e)
    {
      // This check matches exactly and case-sensitively, whereas myName_TextChanged compares
      // without regard to case.
      if (checkname && myReplace.IsChecked == false)
      {
        for (int i = 0; i < myList.Children.Count; i++)
        {
          if ((myList.Children[i] as TextBox).Text == myName.Text)
          {
            // Close stays disabled until the name is edited again, because myName_TextChanged
            // re-enables it on every change.
            myClose.IsEnabled = false;
            DialogManager.ShowMessageAsync(this, "Error", "Constituent with name " + myName.Text + " exists already.\n\nPlease use another name or cancel operation.");
            return;
          }

        }
      }
      // name and id are set only on a successful close.
      name = myName.Text;
      id = myFormular.Text;
      DialogResult = true;
      Close();
    }
    void OnCancel(object sender, RoutedEventArgs e)
    {
      DialogResult = false;
      Close();
    }
    void OnTest(object sender, RoutedEventArgs e)
    {
      PredictionNew pred = new PredictionNew();
      string s = myFormular.Text;
      s = pred.SY_Prepare(s);
      // Only space-delimited occurrences are replaced, matching how TextBox_MouseDown inserts
      // names; for example " Fe + Mn " becomes " 1.2 + 1.2 ", while "Fe" inside "FeO" is
      // untouched.
      for (int i = 0; i < myList.Children.Count; i++)
        if (myList.Children[i] is TextBox)
          s = s.Replace(" " + (myList.Children[i] as TextBox).Text + " ", " 1.2 ");
      s = pred.SY_PrepareIF(s);
      try
      {
        float re = (float)pred.SY_Execute(s);
        DialogManager.ShowMessageAsync(this, "Information", "Calculation can be interpreted: \r\n\r\n" +
          "Substituting all constituents in the formular with 1.2 the result " +
          "calculated is: " + Math.Round(re, 3).ToString("#0.000"));
      }
      catch (Exception)
      {
        DialogManager.ShowMessageAsync(this, "Information", "Calculation can NOT be interpreted properly.");
      }
    }

    private void myName_TextChanged(object sender, TextChangedEventArgs e)
    {
      myClose.IsEnabled = true;
      if ((sender as TextBox).Text.Length < 1) return;
      // Typing a trailing space turns every space in the name into an underscore, so "Fe " becomes
      // "Fe_"; assigning Text raises this handler once more.
      if ((sender as TextBox).Text[(sender as TextBox).Text.Length - 1] == ' ') (sender as TextBox).Text = (sender as TextBox).Text.Replace(' ', '_');
      for (int i = 0; i < myList.Children.Count; i++)
      {
        if (myReplace.IsChecked == false)
          if ((myList.Children[i] is TextBox) && (myList.Children[i] as TextBox).Text.ToLower() == (sender as TextBox).Text.ToLower())
          {
            if (checkname)
            {
              myClose.IsEnabled = false;
              DialogManager.ShowMessageAsync(this, "Error", "Constituent with name " + (sender as TextBox).Text + " exists already.\n\nPlease use another name or cancel operation.");
            }
          }
        if (myReplace.IsChecked == true)
          if ((myList.Children[i] is TextBox) && (myList.Children[i] as TextBox).Text.ToLower() == (sender as TextBox).Text.ToLower())
          {
            DialogManager.ShowMessageAsync(this, "Warning", "Constituent with name " + (sender as TextBox).Text + " exists already.\n\nIts values will be replaced in the following operation.");
          }
      }
    }

    private void TextBox_MouseDown(object sender, MouseButtonEventArgs e)
    {
      // A name containing spaces would break the space-delimited substitution in OnTest, so it is
      // not appended.
      if ((sender as TextBox).Text.Contains(" "))
      {
        DialogManager.ShowMessageAsync(this, "Error", "Constituent names with empty spaces are not allowed in formulars.");
      }
      else
      {
        myFormular.AppendText(" " + (sender as TextBox).Text + " ");
      }
    }
  }
}

/*
 * Dialog window that collects settings for a new series or, after OnExport, for an exported
 * product, and hands them back to the caller through public fields once it closes with
 * DialogResult true. The caller fills project, List2, hs1 and the name list in myList, then may
 * call AddModel, AddRangeCheck or OnExport to switch the mode before showing it. Selection
 * handlers keep the names, ID, group and unit boxes in step with the chosen filter or model.
 * OnClose validates the input, copies control values into ith, start, name, id and cc, and packs
 * the print-setting checkboxes into the PSO and PSSN bit sums.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MahApps.Metro.Controls;

namespace GarteTix
{

	/// <summary>
	/// Interaction logic for Question.xaml
	/// </summary>
	public partial class Question : MahApps.Metro.Controls.MetroWindow
	{
		/// <summary>
		/// Results read by the caller after the dialog closes; ith and start keep 1 unless OnClose
		/// or SP_PreMouseDown overwrite them.
		/// </summary>
		public int ith = 1, start = 1;
		public string name = "", id = "";
		public bool checkname = false;
		public List<string> inn = new List<string>();
		public List<string> List2 = new List<string>();
		/// <summary>
		/// Each array is read as [name, ID, group, unit] by OnCBSelect2.
		/// </summary>
		public HashSet<string[]> hs1 = new HashSet<string[]>();
		public bool cc = false;
		public int PSO = 0, PSSN = 0;
		
		public Question()
		{
			this.InitializeComponent();
		}

		bool addmodel = false;
		/// <summary>
		/// Subscribes before setting the index so that the first selection change fills myList2;
		/// the addmodel flag then makes OnClose skip every check and field copy.
		/// </summary>
		public void AddModel()
		{
			this.stdmodels.SelectionChanged += new SelectionChangedEventHandler(OnCBSelect);
			this.stdmodels.SelectedIndex = 0;
			addmodel = true;
		}
		public Project project = null;


		/// <summary>
		/// Group index 0 searches all filters by name alone, otherwise group and name must both
		/// match; when several match, the last one's Description wins.
		/// </summary>
		public void OnSelection1(Object sender, SelectionChangedEventArgs e)
		{
			if (myNames.Items.Count == 0)
				return;
			else
			if (myGroups.SelectedIndex == 0)
			{
				foreach (Filter re in project.filters)
				{
					if (re.Name == myNames.SelectedValue.ToString())
						id = re.Description;
				}
			}
			else
				foreach (Filter re in project.filters)
			{
				if (re.Group == myGroups.SelectedValue.ToString() && re.Name == myNames.SelectedValue.ToString())
					id = re.Description;
			}
			myID.Text = id;
		}

		/// <summary>
		/// Rebuilds the name list for the chosen group and shows the Description of the first
		/// filter listed.
		/// </summary>
		public void OnSelection2(Object sender, SelectionChangedEventArgs e)
		{
			inn.Clear();
			string ID = null;
			if (myGroups.SelectedIndex == 0)
			{
				foreach (Filter re in project.filters)
				{
					inn.Add(re.Name);
					if (ID == null) ID = re.Description;
				}
			}
			else
				foreach (Filter re in project.filters)
			{
				if (re.Group == myGroups.SelectedValue.ToString() )
				{
					inn.Add(re.Name);
					if (ID == null) ID = re.Description;
				}
			}
			// Clearing first makes the ComboBox pick up the refilled contents, because inn is the
			// same list instance every time.
			myNames.ItemsSource = null;
			myNames.ItemsSource = inn;
			myNames.SelectedIndex = 0;
			myID.Text = ID;
		}

		/// <summary>
		/// Shows the List2 entries whose first two characters match the chosen model's,
		/// case-insensitively, with each entry cut to the text that starts two characters after its
		/// first '-'; for example "AB12 - Foo" shows "Foo".
		/// </summary>
		private void OnCBSelect(object sender, SelectionChangedEventArgs e)
		{
			myList2.Children.Clear();
			for (int i = 0; i < List2.Count; i++)
			{
				if (List2[i].ToLower().StartsWith(stdmodels.SelectedItem.ToString().ToLower().Substring(0, 2)))
				{
					TextBox sP2 = new TextBox() { Text = List2[i].Substring(List2[i].IndexOf("-") + 2), BorderThickness = new Thickness(0), IsReadOnly = true };
					sP2.PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(SP_PreMouseDown);
					myList2.Children.Add(sP2);
				}
			}
		}

		/// <summary>
		/// Linear scan over hs1; a later array with the same name overrides an earlier one.
		/// </summary>
		public void OnCBSelect2(object sender, SelectionChangedEventArgs e)
		{
			for (int i = 0; i < hs1.Count; i++)
			{
				if (hs1.ElementAt(i)[0] == myNames.SelectedItem as string)
				{
					myID.Text = hs1.ElementAt(i)[1];
					myGroup.Text = hs1.ElementAt(i)[2];
					myUnit.Text = hs1.ElementAt(i)[3];
				}
			}
		}

		/// <summary>
		/// Returning early keeps the dialog open; in that case the fields copied before a failed
		/// check already hold the new values.
		/// </summary>
		private void OnClose(object sender, RoutedEventArgs e)
		{
			if (!addmodel)
			{
				if (checkname)
				{

					for (int i = 0; i < myList.Children.Count; i++)
					{
						// Compared after trimming, whereas myName_TextChanged compares the
						// untrimmed text.
						if ((myList.Children[i] as TextBox).Text.Trim() == myName.Text.Trim())
						{
							myClose.IsEnabled = false;
							MessageBox.Show("Serie with name " + myName.Text + " exists already.\n\nPlease use another name or cancel operation.");
							if (sender is TextBox)
								(sender as TextBox).Background = new SolidColorBrush(Color.FromRgb((byte)255, (byte)165, (byte)0));
							return;
						}
					}
				}
				ith = (int)mySkip.Value;
				start = (int)myStart.Value;
				name = myName.Text;
				id = myID.Text;
				if (myCC.IsChecked.Value)
					cc = true;
				else
					cc = false;

				if (stdmodels.Visibility == Visibility.Visible)
				{
					// The async message is not awaited, so the method returns at once and the
					// dialog stays open behind it.
					if (myName.Text.Length < 1) { MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(this, "Error", "Product name may not be empty."); return; }
					if (myID.Text.Length < 1) { MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(this, "Error", "Product code may not be empty."); return; }
				}

				if (useps.IsChecked.Value)
				{
					// Bit sum: PC 1, date 2, text 4, folder 8, ASCII 16; date and folder checked
					// gives 2 + 8 = 10.
					PSO = 0;
					if (myPSOPC.IsChecked.Value) PSO++;
					if (myPSODate.IsChecked.Value) PSO += 2;
					if (myPSOText.IsChecked.Value)
					{
						PSO += 4;
					}
					if (myPSOFolder.IsChecked.Value)
					{
						PSO += 8;
					}
					if (myPSOASCII.IsChecked.Value) PSO += 16;

					// Bit sum: text 1, time 2, increment 4; text and increment give 5.
					PSSN = 0;
					if (myPSSNText.IsChecked.Value)
					{
						PSSN++;
					}
					if (myPSSNTime.IsChecked.Value) PSSN += 2;
					if (lblPSSNInc.IsChecked.Value)
					{
						PSSN += 4;
					}
				}
				else
				{
					PSO =0;
					PSSN = 0;
				}
	
			}
			this.DialogResult = true;
			Close();
		}
		private void OnCancel(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
			Close();
		}

		/// <summary>
		/// Re-enables OK and clears the orange mark on each keystroke, then marks it again and
		/// warns while the exact text equals an existing series name.
		/// </summary>
		private void myName_TextChanged(object sender, TextChangedEventArgs e)
		{
			myClose.IsEnabled = true;
			(sender as TextBox).Background = new SolidColorBrush(Color.FromRgb((byte)255, (byte)255, (byte)255));
			for (int i = 0; i < myList.Children.Count; i++)
			{
				if (myList.Children[i] is TextBox && (myList.Children[i] as TextBox).Text == (sender as TextBox).Text)
				{
					myClose.IsEnabled = false;
					MessageBox.Show("Serie with name '" + (sender as TextBox).Text.Trim() + "' exists already.\n\nPlease use another name or cancel operation.");
					(sender as TextBox).Background = new SolidColorBrush(Color.FromRgb((byte)255, (byte)165, (byte)0));
				}
			}
		}
		/// <summary>
		/// Setting Handled rejects the keystroke, so only digits, '-' and ',' get through.
		/// </summary>
		void NumericOnly(Object sender, System.Windows.Input.TextCompositionEventArgs e)
		{
			e.Handled = IsTextNumeric(e.Text);

		}
		/// <summary>
		/// True when the text holds any character other than a digit, '-' or ','.
		/// </summary>
		static bool IsTextNumeric(string str)
		{
			Regex reg = new Regex("[^0-9-,]");
			return reg.IsMatch(str);

		}
		public void AddRangeCheck()
		{
			this.myName.PreviewTextInput += new System.Windows.Input.TextCompositionEventHandler(this.NumericOnly);
		}

		/// <summary>
		/// Turns the series dialog into the export form: the skip and start rows now hold product
		/// name and code boxes, and the group, check-cell, model and print-setting controls appear
		/// in a widened window.
		/// </summary>
		public void OnExport()
		{

			SkipLbL.Content = "Product name:";
			mySkip.Visibility =Visibility.Hidden;
			
			myName.Visibility = Visibility.Visible;
			myName.Width = 320;

			StartLbL.Content = "Product code:";
			myStart.Visibility = Visibility.Hidden;
			myID.Visibility = Visibility.Visible;
			myID.Width = 320;

			GroupLbL.Content = "Product group:";
			GroupLbL.Visibility =Visibility.Visible;
			myGroup.Visibility = Visibility.Visible;
			myGroup.Width = 320;
			r03.Height = new GridLength(30);

			CCLbL.Content = "Check cell:";
			CCLbL.Visibility = Visibility.Visible;
			myCC.Visibility = Visibility.Visible;

			ListLbL.Content = "STD model";
			ListLbL.Visibility = Visibility.Visible;
			stdmodels.Visibility = Visibility.Visible;

			useps.Visibility = Visibility.Visible;
			this.Width = 1100;
			this.Height = 430;
			c2.Width = new GridLength(300);
			c3.Width = new GridLength(340);
			ForceCup.SelectedIndex = 0;
		}
		/// <summary>
		/// Enables or disables every print-setting checkbox together, matching OnClose, which reads
		/// them only while useps is checked.
		/// </summary>
		private void OnUsePS(object sender, RoutedEventArgs e)
		{
			if (useps.IsChecked.Value)
			{						
				myPSOPC.IsEnabled = true;
				myPSODate.IsEnabled = true;
				myPSOText.IsEnabled = true;
				myPSOFolder.IsEnabled = true;
				myPSOASCII.IsEnabled = true;
				
				myPSSNText.IsEnabled = true;
				myPSSNTime.IsEnabled = true;
				lblPSSNInc.IsEnabled = true;
			}
			else
			{							
				myPSOPC.IsEnabled = false;
				myPSODate.IsEnabled = false;
				myPSOText.IsEnabled =false;
				myPSOFolder.IsEnabled = false;
				myPSOASCII.IsEnabled = false;
				
				myPSSNText.IsEnabled = false;
				myPSSNTime.IsEnabled =false ;
				lblPSSNInc.IsEnabled = false;
				
			}

		}
		/// <summary>
		/// Index 0 enables the scan and limit options with values 12 and 58; any other index
		/// disables them and sets 4 and 12.
		/// </summary>
		private void myForceCupSize_Checked(object sender, System.EventArgs e)
		{
			if ((sender as ComboBox).SelectedIndex == 0)
			{
				IntScan.IsEnabled = true;
				Const.IsEnabled = true;
				RMS.IsEnabled = true;
				Limit.IsEnabled = true;
				myLimit.IsEnabled = true;
				myRS.Value = 12;
				mySS.Value = 58;
			}
			else
			{
				IntScan.IsEnabled = false;
				Const.IsEnabled = false;
				RMS.IsEnabled = false;
				Limit.IsEnabled = false;
				myLimit.IsEnabled = false;
				myRS.Value = 4;
				mySS.Value = 12;

			}
		}
		/// <summary>
		/// Index 1 enables the start value; any other index enables the end value instead.
		/// </summary>
		public void mySelection_Rule_Checked(object sender, System.EventArgs e)
		{
			if ((sender as ComboBox).SelectedIndex == 1)
			{
				myStart.IsEnabled = true;
				myEnd.IsEnabled = false;
			}
			else
			{
				myStart.IsEnabled = false;
				myEnd.IsEnabled = true;
			}
		}
		private void myPSOText_Click(object sender, RoutedEventArgs e)
		{
			if (myPSOText.IsChecked.GetValueOrDefault())
			{
				myText.IsEnabled = true;
			}
			else
			{
				myText.IsEnabled = false;
			}
		}

		private void myPSOFolder_Click(object sender, RoutedEventArgs e)
		{
			if (myPSOFolder.IsChecked.GetValueOrDefault())
			{
				FolderBrowse.IsEnabled = true;
				myFolder.IsEnabled = true;
			}
			else
			{
				FolderBrowse.IsEnabled = false;
				myFolder.IsEnabled = false;
			}
		}
		private void FolderBrowse_Click(object sender, RoutedEventArgs e)
		{
			// The WinForms dialog is disposed by the using block once a folder is chosen or the
			// dialog is cancelled.
			using (System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog())
			{
				System.Windows.Forms.DialogResult result = fbd.ShowDialog();
				if (result == System.Windows.Forms.DialogResult.OK)
				{
					if (CheckFolderPermissions(fbd.SelectedPath))
					{
						myFolder.Text = fbd.SelectedPath;
					}
					else MessageBox.Show("No write permissions for folder: "+fbd.SelectedPath, "Error");
				}
				else
				{
					// Cancelling falls back to the user's Documents folder; a folder without write
					// access leaves the previous text.
					myFolder.Text = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				}
			}
		}

		private void myPSSNText_Click(object sender, RoutedEventArgs e)
		{
			if (myPSSNText.IsChecked.GetValueOrDefault())
			{
				mySNText.IsEnabled = true;
			}
			else
			{
				mySNText.IsEnabled = false;
			}
		}

		/// <summary>
		/// Checking the increment option also clears the time option.
		/// </summary>
		private void myPSSNInc_Click(object sender, RoutedEventArgs e)
		{
			if (lblPSSNInc.IsChecked.GetValueOrDefault())
			{
				myPSSNInc.IsEnabled = true;
				myPSSNTime.IsChecked = false;
			}
			else
			{
				myPSSNInc.IsEnabled = false;
			}
		}
		/// <summary>
		/// Reads explicit and inherited rules and returns true at the first one whose rights
		/// include WriteData; any exception, such as a missing path or denied access, yields false.
		/// </summary>
		public static bool CheckFolderPermissions(string directoryPath)
		{
			bool isInRoleWithAccess = false;
			try
			{
				AuthorizationRuleCollection acl = Directory.GetAccessControl(directoryPath).GetAccessRules(true, true, typeof(NTAccount));
				foreach (FileSystemAccessRule rule in acl)
				{
					if ((rule.FileSystemRights & FileSystemRights.WriteData) > 0)
					{
						isInRoleWithAccess = true;
						return isInRoleWithAccess;
					}
				}
			}
			catch (Exception ex)
			{
				string aa = ex.Message + "\n\n" + ex.StackTrace.ToString();
				isInRoleWithAccess = false;
			}
			return isInRoleWithAccess;
		}
		/// <summary>
		/// Marks the clicked model green and sets start from the number before its first '-': "12 -
		/// Foo" gives 12, and text that does not parse gives 0.
		/// </summary>
		private void SP_PreMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			(sender as TextBox).Background = new SolidColorBrush(Color.FromRgb((byte)128, (byte)186, (byte)69));
			start = 0;
			int.TryParse((sender as TextBox).Text.Substring(0, (sender as TextBox).Text.IndexOf('-')), out start);
		}
	}
}

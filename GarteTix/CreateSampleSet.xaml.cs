/*
 * Collects the settings for a generated sample set from a dialog window and keeps them in public
 * fields. The caller reads those fields after the window closes. Nc_ValueChanged serves both the
 * Nc and Nw spinners and tells them apart by control name. OnOk copies every control value into
 * the fields before closing, while OnCancel only clears Ok, so the fields keep their defaults.
 */
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for CreateSampleSet.xaml
    /// </summary>
    public partial class CreateSampleSet : MetroWindow
    {
        public int ns = 100;
        public int nw = 10;
        public int nc = 1;
        /// <summary>
        /// Filled by OnOk with one row per peak. Column 0 comes from PeakN, column 1 from WPeakN,
        /// column 2 from APeakN and column 3 from ACorrN. Row 0 has no ACorr control, so peak[0,3]
        /// stays 0, and row 3 is never written.
        /// </summary>
        public double[,] peak = new double[4, 4];

        /// <summary>
        /// Set false only by OnCancel, so the caller can tell a cancelled dialog from one closed
        /// through OnOk.
        /// </summary>
        public bool Ok = true;
        public bool noise = false;
        public double anoise = 1;
        public bool baseline = false;
        public bool scatter = false;
        public double abaseline = 0.5;
        public double ascatter = 0.5;

        public CreateSampleSet()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles changes from both the Nc and Nw spinners. Nc values 1, 2 and 3 enable the
        /// controls of that many peaks. Any other value leaves the enabled state as it was.
        /// </summary>
        private void Nc_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if ((sender as NumericUpDown).Name == "Nc")
            {
                if ((int)Nc.Value == 1)
                {
                    Peak2.IsEnabled = false;
                    WPeak2.IsEnabled = false;
                    APeak2.IsEnabled = false;
                    ACorr2.IsEnabled = false;

                    Peak3.IsEnabled = false;
                    WPeak3.IsEnabled = false;
                    APeak3.IsEnabled = false;
                    ACorr3.IsEnabled = false;
                }
                if ((int)Nc.Value == 2)
                {
                    Peak2.IsEnabled = true;
                    WPeak2.IsEnabled = true;
                    APeak2.IsEnabled = true;
                    ACorr2.IsEnabled = true;

                    Peak3.IsEnabled = false;
                    WPeak3.IsEnabled = false;
                    APeak3.IsEnabled = false;
                    ACorr3.IsEnabled = false;
                }
                if ((int)Nc.Value == 3)
                {
                    Peak2.IsEnabled = true;
                    WPeak2.IsEnabled = true;
                    APeak2.IsEnabled = true;
                    ACorr2.IsEnabled = true;

                    Peak3.IsEnabled = true;
                    WPeak3.IsEnabled = true;
                    APeak3.IsEnabled = true;
                    ACorr3.IsEnabled = true;
                }
            }
            // Keeps each peak position within 1..Nw. For example, lowering Nw to 8 while Peak2 is
            // 10 sets Peak2's maximum and value to 8.
            if ((sender as NumericUpDown).Name == "Nw")
            {
                Peak1.Maximum = (int)Nw.Value;
                Peak2.Maximum = (int)Nw.Value;
                Peak3.Maximum = (int)Nw.Value;
                if ((int)Peak1.Value > (int)Nw.Value) Peak1.Value = (int)Nw.Value;
                if ((int)Peak2.Value > (int)Nw.Value) Peak2.Value = (int)Nw.Value;
                if ((int)Peak3.Value > (int)Nw.Value) Peak3.Value = (int)Nw.Value;
            }
        }

        /// <summary>
        /// The nullable spinner values are cast directly, so every control must hold a value when
        /// OK is pressed.
        /// </summary>
        private void OnOk(object sender, RoutedEventArgs e)
        {
            ns = (int)Ns.Value;
            nw = (int)Nw.Value;
            nc = (int)Nc.Value;

            peak[0, 0] = (double)Peak1.Value;
            peak[0, 1] = (double)WPeak1.Value;
            peak[0, 2] = (double)APeak1.Value;
            peak[1, 0] = (double)Peak2.Value;
            peak[1, 1] = (double)WPeak2.Value;
            peak[1, 2] = (double)APeak2.Value;
            peak[1, 3] = (double)ACorr2.Value;
            peak[2, 0] = (double)Peak3.Value;
            peak[2, 1] = (double)WPeak3.Value;
            peak[2, 2] = (double)APeak3.Value;
            peak[2, 3] = (double)ACorr3.Value;



            if ((bool)Noise.IsChecked) noise = true; else noise = false;
            anoise = (double)ANoise.Value;
            if ((bool)Baseline.IsChecked) baseline = true; else baseline = false;
            abaseline = (double)ABaseline.Value;
            if ((bool)Scatter.IsChecked) scatter = true; else scatter = false;
            ascatter = (double)AScatter.Value;
            this.Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Ok = false;
            this.Close();
        }
    }
}

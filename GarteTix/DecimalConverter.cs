using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace GarteTix
{
    /// <summary>
    /// Shows a number with a fixed count of decimals (Lab[i] columns of the sample grids) and
    /// reads edited text back into the bound number type. Text that is not a number leaves the
    /// bound value unchanged.
    /// </summary>
    public class DecimalConverter : IValueConverter
    {
        private readonly int decimals;

        public DecimalConverter(int decimals)
        {
            this.decimals = decimals;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return "";
            return System.Convert.ToDouble(value, culture).ToString("F" + decimals, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double number;
            if (!double.TryParse(value as string, NumberStyles.Float, culture, out number)) return DependencyProperty.UnsetValue;
            return System.Convert.ChangeType(number, targetType, culture);
        }
    }
}

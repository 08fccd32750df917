using System;
using System.Globalization;
using System.Windows.Data;

namespace GarteTix
{
    /// <summary>
    /// True when the bound cell text is a number whose absolute value exceeds the limit given as
    /// ConverterParameter (referencedataadd marks such cells red). Text that is not a number gives
    /// false.
    /// </summary>
    public class MyNumberToBoolConverter3 : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double number;
            if (!double.TryParse(value?.ToString(), NumberStyles.Float, culture, out number)) return false;
            return Math.Abs(number) > System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

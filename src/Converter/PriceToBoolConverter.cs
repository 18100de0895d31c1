/*
 * WPF value converter that turns a price into a flag: true when the double is zero or above, false
 * when negative. Converting back is not supported.
 */
using System;

namespace ETFArbitragingWindow.Converter
{
    class PriceToBoolConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double price = (double)value;
            return price >= 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}

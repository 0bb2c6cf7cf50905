/*
 * One-way converter that divides a double by 20, so 300 becomes 15; ConvertBack throws, so it
 * suits only one-way bindings.
 */
using System;
using System.Windows.Data;

namespace Cometan
{
    public class StatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (double)value / 20;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

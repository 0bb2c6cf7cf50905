/*
 * Shows a TimeSpan without its fractional seconds and drops one leading zero, so 00:01:23.456
 * gives "0:01:23" while 12:00:00 stays as it is; ConvertBack throws.
 */
using System;
using System.Windows.Data;

namespace Cometan
{
    public class VposConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            TimeSpan t = (TimeSpan)value;
            String str = t.ToString();
            // Looks for "." only after the last colon, so a day prefix such as "1." stays.
            int a = str.IndexOf(".", str.LastIndexOf(":"));
            str = a != -1 ? str.Substring(0, a) : str;
            return str.Substring(0, 1) != "0" ? str : str.Substring(1);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

using System;
using System.Windows.Data;

namespace Cometan2
{
    /// <summary>
    /// 渡されたデータに ratio を掛けたサイズを返すコンバートクラスです(シークバー上の範囲指定の位置)。
    /// </summary>
    public class RangeConverter : IValueConverter
    {
        /// <summary>
        /// Position on the seek bar as a fraction of the movie's length, 0..1.
        /// </summary>
        public double ratio;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double Range = (double)value;
            return Range * ratio;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double Range = (double)value;
            return Range / ratio;
        }
    }
}

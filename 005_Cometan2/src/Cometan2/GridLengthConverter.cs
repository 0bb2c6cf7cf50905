using System;
using System.Windows.Data;
using System.Windows.Media;

namespace Cometan2
{
    /// <summary>
    /// 渡されたデータの4分の1のサイズを返すコンバートクラスです。
    /// </summary>
    public class QuartConverter : IValueConverter
    {
        /// <summary>
        /// 値から別の値に変換するのに、WPF バインディングエンジンより呼び出されます。
        /// </summary>
        /// <param name="value">結合元によって生成された値。</param>
        /// <param name="targetType">結合先プロパティのタイプ。</param>
        /// <param name="parameter">使用するコンバータ パラメータ。</param>
        /// <param name="culture">コンバータで使用するカルチャ。</param>
        /// <returns>
        /// 変換された値。変換が行えない場合は nullnull が返されます。
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed double; any other type throws InvalidCastException.
            double Range = (double)value;
            return Range / 4;
        }

        /// <summary>
        /// 4倍のサイズに戻します。
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double Range = (double)value;
            return Range * 4;
        }
    }

    /// <summary>
    /// 渡されたデータの2.5分の1のサイズを返すコンバートクラスです。
    /// </summary>
    public class ThirdConverter : IValueConverter
    {
        /// <summary>
        /// 値から別の値に変換するのに、WPF バインディングエンジンより呼び出されます。
        /// </summary>
        /// <param name="value">結合元によって生成された値。</param>
        /// <param name="targetType">結合先プロパティのタイプ。</param>
        /// <param name="parameter">使用するコンバータ パラメータ。</param>
        /// <param name="culture">コンバータで使用するカルチャ。</param>
        /// <returns>
        /// 変換された値。変換が行えない場合は nullnull が返されます。
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double Range = (double)value;
            return Range / 2.5;
        }

        /// <summary>
        /// 2.5倍のサイズに戻します。
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double Range = (double)value;
            return Range * 2.5;
        }
    }

    /// <summary>
    /// 渡されたデータの半分のサイズを返すコンバートクラスです。
    /// </summary>
    public class HarfConverter : IValueConverter
    {
        /// <summary>
        /// 値から別の値に変換するのに、WPF バインディングエンジンより呼び出されます。
        /// </summary>
        /// <param name="value">結合元によって生成された値。</param>
        /// <param name="targetType">結合先プロパティのタイプ。</param>
        /// <param name="parameter">使用するコンバータ パラメータ。</param>
        /// <param name="culture">コンバータで使用するカルチャ。</param>
        /// <returns>
        /// 変換された値。変換が行えない場合は nullnull が返されます。
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double Range = (double)value;
            return Range / 2;
        }

        /// <summary>
        /// 2倍のサイズに戻します。
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double Range = (double)value;
            return Range * 2;
        }
    }
    /// <summary>
    /// 渡されたデータの3分の2のサイズを返すコンバートクラスです。
    /// </summary>
    public class Two3Converter : IValueConverter
    {
        /// <summary>
        /// 値から別の値に変換するのに、WPF バインディングエンジンより呼び出されます。
        /// </summary>
        /// <param name="value">結合元によって生成された値。</param>
        /// <param name="targetType">結合先プロパティのタイプ。</param>
        /// <param name="parameter">使用するコンバータ パラメータ。</param>
        /// <param name="culture">コンバータで使用するカルチャ。</param>
        /// <returns>
        /// 変換された値。変換が行えない場合は nullnull が返されます。
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double Range = (double)value;
            // The factor is 2/3 written as a double, so ConvertBack (×1.5) restores the value only
            // up to rounding. For example, 300 gives 200.
            return Range * 0.6666666666666666;
        }

        /// <summary>
        /// 1.5倍のサイズに戻します。
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double Range = (double)value;
            return Range * 1.5;
        }
    }
    /// <summary>
    /// 文字列"0"を"自動検索"、文字列"2"を"ユーザー推薦"、それ以外を"オフィシャル"に変換するコンバートクラスです。
    /// </summary>
    public class TypeConverter : IValueConverter
    {
        /// <summary>
        /// 値から別の値に変換するのに、WPF バインディングエンジンより呼び出されます。
        /// </summary>
        /// <param name="value">結合元によって生成された値。</param>
        /// <param name="targetType">結合先プロパティのタイプ。</param>
        /// <param name="parameter">使用するコンバータ パラメータ。</param>
        /// <param name="culture">コンバータで使用するカルチャ。</param>
        /// <returns>
        /// 変換された値。変換が行えない場合は nullnull が返されます。
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value falls to the default branch and is shown as オフィシャル, just like any other
            // string that is not "0" or "2".
            string Type = (string)value;
            switch (Type)
            {
                case "0": return "自動検索";
                case "2": return "ユーザー推薦";
                default: return "オフィシャル";
            }
        }

        /// <summary>
        /// 非対応です。
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// 再生位置を秒数に変換するコンバータです。
    /// </summary>
    public class TimePosConverter : IValueConverter
    {
        /// <summary>
        /// 値から別の値に変換するのに、WPF バインディングエンジンより呼び出されます。
        /// </summary>
        /// <param name="value">結合元によって生成された値。</param>
        /// <param name="targetType">結合先プロパティのタイプ。</param>
        /// <param name="parameter">使用するコンバータ パラメータ。</param>
        /// <param name="culture">コンバータで使用するカルチャ。</param>
        /// <returns>
        /// 変換された値。変換が行えない場合は nullnull が返されます。
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            TimeSpan TimePos = (TimeSpan)value;
            // The position is returned in fractional seconds, so 1 minute 2.5 seconds gives 62.5.
            return TimePos.TotalSeconds;
        }

        /// <summary>
        /// 秒数→再生時間
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast truncates toward zero, so 62.9 seconds becomes 62 seconds and sub-second
            // precision is lost on the way back.
            TimeSpan TimePos = new TimeSpan(
                0, 0, (int)(double)value
                );
            return TimePos;
        }
    }


    /// <summary>
    /// 値が683未満の場合に70-140、683以上の場合に140を返すコンバートクラスです。
    /// </summary>
    public class VolumeSeekConverter : IValueConverter
    {
        /// <summary>
        /// At or above this width the output stays at possibleMax.
        /// </summary>
        private const double threshold = 683.0;
        private const double possibleMax = 140.0;
        /// <summary>
        /// The lower clamp is half of possibleMax, which is 70.
        /// </summary>
        private const double min = possibleMax / 2;
        /// <summary>
        /// 値から別の値に変換するのに、WPF バインディングエンジンより呼び出されます。
        /// </summary>
        /// <param name="value">結合元によって生成された値。</param>
        /// <param name="targetType">結合先プロパティのタイプ。</param>
        /// <param name="parameter">使用するコンバータ パラメータ。</param>
        /// <param name="culture">コンバータで使用するカルチャ。</param>
        /// <returns>
        /// 変換された値。変換が行えない場合は nullnull が返されます。
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double Range = (double)value;

            if (Range < threshold)
            {
                // Below the threshold the output falls one-for-one with the distance from 683. For
                // example, 650 gives 140 − 33 = 107, and 600 gives 57, which is clamped up to 70.
                // Every input at or below 613 yields 70.
                var sub = possibleMax - (threshold - Range);
                return sub < min ? min : sub;
            }
            return possibleMax;
        }


        /// <summary>
        /// 非対応です。
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// 値が683未満の場合に12-28、683以上の場合に28を返すコンバートクラスです。
    /// </summary>
    public class ButtonSizeConverter : IValueConverter
    {
        /// <summary>
        /// Same threshold as VolumeSeekConverter, but here the output scales proportionally instead
        /// of linearly offset.
        /// </summary>
        private const double threshold = 683.0;
        private const double possibleMax = 28;
        private const double min = 12;
        /// <summary>
        /// 値から別の値に変換するのに、WPF バインディングエンジンより呼び出されます。
        /// </summary>
        /// <param name="value">結合元によって生成された値。</param>
        /// <param name="targetType">結合先プロパティのタイプ。</param>
        /// <param name="parameter">使用するコンバータ パラメータ。</param>
        /// <param name="culture">コンバータで使用するカルチャ。</param>
        /// <returns>
        /// 変換された値。変換が行えない場合は nullnull が返されます。
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double Range = (double)value;

            if (Range < threshold)
            {
                // The output grows in proportion to the width. For example, 341.5 gives 28 × 0.5 =
                // 14, and 200 gives about 8.2, which is clamped up to 12. Every input below about
                // 293 yields 12.
                var sub = possibleMax * (Range / threshold);
                return sub < min ? min : sub;
            }
            return possibleMax;
        }


        /// <summary>
        /// 非対応です。
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// 指定した値の2.5ばいのサイズを返すコンバートクラスです。
    /// </summary>
    public class TriConverter : IValueConverter
    {
        /// <summary>
        /// 値から別の値に変換するのに、WPF バインディングエンジンより呼び出されます。
        /// </summary>
        /// <param name="value">結合元によって生成された値。</param>
        /// <param name="targetType">結合先プロパティのタイプ。</param>
        /// <param name="parameter">使用するコンバータ パラメータ。</param>
        /// <param name="culture">コンバータで使用するカルチャ。</param>
        /// <returns>
        /// 変換された値。変換が行えない場合は nullnull が返されます。
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This is the inverse of ThirdConverter. For example, 40 gives 100, and ConvertBack
            // divides by 2.5 again.
            double Pos = (double)value;
            return Pos * 2.5;
        }

        /// <summary>
        /// 2.5分の1のサイズに戻します。
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double Pos = (double)value;
            return Pos / 2.5;
        }
    }

    /// <summary>
    /// 指定した値の3.5ばいのサイズを返すコンバートクラスです。
    /// </summary>
    public class UniformConverter : IValueConverter
    {
        /// <summary>
        /// 値から別の値に変換するのに、WPF バインディングエンジンより呼び出されます。
        /// </summary>
        /// <param name="value">結合元によって生成された値。</param>
        /// <param name="targetType">結合先プロパティのタイプ。</param>
        /// <param name="parameter">使用するコンバータ パラメータ。</param>
        /// <param name="culture">コンバータで使用するカルチャ。</param>
        /// <returns>
        /// 変換された値。変換が行えない場合は nullnull が返されます。
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is multiplied by 3.5. For example, 20 gives 70, and ConvertBack divides 70
            // by 3.5 to return 20.
            double Pos = (double)value;
            return Pos * 3.5;
        }

        /// <summary>
        /// 3.5分の1のサイズに戻します。
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double Pos = (double)value;
            return Pos / 3.5;
        }
    }

    /// <summary>
    /// 色を変換するコンバータクラスです。
    /// </summary>
    public class ShadowConverter : IValueConverter
    {
        /// <summary>
        /// 変換します。
        /// </summary>
        /// <param name="value">元データ（SolidColorBrush）</param>
        /// <param name="targetType">変換後の型</param>
        /// <param name="parameter">任意のパラメータ</param>
        /// <param name="culture">変換に使うカルチャ</param>
        /// <returns>変換後のデータ</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a SolidColorBrush; any other brush type makes the cast throw.
            SolidColorBrush S = (SolidColorBrush)value;
            // A new brush is returned on each call, so the source brush is never modified.
            SolidColorBrush solidColorBrush = new SolidColorBrush();
            // The brush's alpha is ignored. White is chosen only when all of R, G and B are below
            // 96, so a dark source gets a light shadow. If any channel is 96 or above the result
            // is opaque black. For example, (95,95,95) gives white, while (95,95,96) gives black.
            solidColorBrush.Color = S.Color.R < 96 && S.Color.G < 96 && S.Color.B < 96 ? new Color { A = 255, R = 255, G = 255, B = 255 } : new Color { A = 255, R = 0, G = 0, B = 0 };
            return solidColorBrush;
        }

        /// <summary>
        /// 逆は対応していません。
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

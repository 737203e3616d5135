/*
 * Two one-way WPF binding converters for display text. BbTurnM shows a byte count in megabytes
 * with two decimals and an "M" suffix. InterfaceConverter maps the codes "1" and "2" to localized
 * strings from the application resources. Neither converts back: each ConvertBack returns the
 * binding parameter unchanged.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace EltaZa.Convertor
{
    /// <summary>
    /// 用bb测试 显示M
    /// </summary>
    partial class BbTurnM : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A size in bytes, such as AnalyseData.FileSize, shown in M: 1572864 gives "1.50M".
            if (value == null || value.ToString() == "") return "";
            // Dividing by 1024 twice turns bytes into megabytes. ToString("0.00") rounds to two
            // decimals and uses the current culture's decimal separator.
            return (System.Convert.ToDouble(value) / 1024 / 1024).ToString("0.00") + "M";
        }

        /// <summary>
        /// The parameter comes back unchanged; the text is not parsed back into bytes.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return parameter;
        }
    }

    class InterfaceConverter:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // Comparing value.ToString() lets an int 1 and the string "1" match alike. Null, empty
            // or any other code shows nothing.
            if (value == null || value.ToString()=="") return "";
            else if (value.ToString() == "1")
            {
                return Application.Current.Resources["RealTimeInterface"].ToString();
            }
            else if (value.ToString() == "2")
            {
                return Application.Current.Resources["Details"].ToString();
            }
            else
            {
                return "";
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return parameter;
        }
    }
}

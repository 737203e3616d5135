/*
 * Binding converter that shows a sex code as text. "0" becomes 男, any other non-empty value
 * becomes 女, and null or empty gives an empty string. ConvertBack returns the parameter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace EltaZa.Convertor
{
    class SexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            if (value == null || value.ToString() == "") return "";

            return value.ToString() == "0" ? "男" : "女";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return parameter;
        }
    }
}

/*
 * Binding converter that turns a use-state code into localized text. "1" reads the inUse resource,
 * "2" reads Completed, and anything else gives an empty string. ConvertBack hands back the binding
 * parameter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace EltaZa.Convertor
{
    class UseStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // A null value, like any code other than "1" or "2", displays as empty.
            if (value == null) return "";
            // Comparing with ToString makes a numeric 1 and the string "1" match alike.
            if (value.ToString() == "1")
            {
                return Application.Current.Resources["inUse"].ToString();
            }
            else if (value.ToString() == "2")
            {
                return Application.Current.Resources["Completed"].ToString();
            }

            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return parameter;
        }
    }
}

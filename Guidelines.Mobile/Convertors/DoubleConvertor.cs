/*
 * Binding converter that turns any non-null value into a double by parsing its string form, in
 * both directions, and passes null through unchanged.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Guidelines.Mobile.Convertors
{
    public class DoubleConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // double.Parse uses the current thread culture, not the culture argument, and throws
            // on text such as "abc".
            if (value != null)
                return double.Parse(value.ToString());

            return null;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
                return double.Parse(value.ToString());

            return null;
        }
    }
}

/*
 * Maps a boolean binding to an opacity value: true gives full opacity 1.0, false gives 0.3, and a
 * null value gives 0.5.
 */
using System;
using System.Drawing;
using System.Globalization;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;

namespace Guidelines.Mobile.Convertors
{
    public class BoolToAlphaConvertor : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-null value must be a bool, or the unboxing cast throws.
            if (value != null)
            {
                System.Console.WriteLine((bool)value ? 1.0 : 0.3);
                return ((bool)value ? 1.0 : 0.3);
            }
            return 0.5;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return true;
        }
    }

}

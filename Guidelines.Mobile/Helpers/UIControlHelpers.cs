/*
 * Checks a numeric text box against an inclusive range and shows the result in the error state of
 * its surrounding input layout.
 */
using Syncfusion.SfNumericTextBox.XForms;
using Syncfusion.XForms.TextInputLayout;
using System.Drawing;
using Color = Xamarin.Forms.Color;

namespace Guidelines.Mobile.Helpers
{
    public static class UIControlHelpers
    {
        public static void ParseNumericTextBox(SfNumericTextBox input, SfTextInputLayout layout, string name, double min,
            double max, out double value)
        {
            // The value passes only if it parses and min <= value <= max; with min 1 and max 10,
            // 10 passes and 11 fails.
            if (double.TryParse(input.Value?.ToString(), out value) && value >= min && value <= max)
                layout.HasError = false;
            else
            {
                layout.ErrorColor = Color.FromHex("#FF0000");
                layout.ErrorText = $"{name} must be between {min} and {max}";
                layout.HasError = true;
                // On failure the box is cleared and the out value becomes -1.
                input.Value = null;
                value = -1;
            }
        }
    }
}

// Stand-in for Syncfusion's numeric text box (a paid control library that no registry here
// serves), with only the members the app's XAML and code use.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfNumericTextBox.XForms
{
    public class ValueEventArgs : EventArgs
    {
        public object Value { get; set; }
    }

    /// <summary>
    /// A box holding a number or, empty, null; ValueChanged is raised only when the value really
    /// changes.
    /// </summary>
    public class SfNumericTextBox : View
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(object), typeof(SfNumericTextBox), null,
            propertyChanged: (b, o, n) => ((SfNumericTextBox)b).ValueChanged?.Invoke(b, new ValueEventArgs { Value = n }));

        public event EventHandler<ValueEventArgs> ValueChanged;

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public Color TextColor { get; set; }
        public int MaximumNumberDecimalDigits { get; set; }
        public string FormatString { get; set; }
        public string Watermark { get; set; }
        public bool AllowNull { get; set; }
    }
}

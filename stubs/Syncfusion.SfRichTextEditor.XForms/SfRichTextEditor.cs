// Stand-in for Syncfusion's rich text editor (a paid control library that no registry here
// serves): an editable text, with only the members the app's XAML and code use.
using Xamarin.Forms;

namespace Syncfusion.XForms.RichTextEditor
{
    public class SfRichTextEditor : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SfRichTextEditor), string.Empty);

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string PlaceHolder { get; set; }
        public bool ShowToolbar { get; set; }
        public string DefaultFont { get; set; }
    }
}

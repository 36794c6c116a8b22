// Stand-in for Syncfusion's Buttons package (a paid control library that no registry here
// serves): the button and the segmented control, with only the members the app's XAML and code use.
using System;
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class SfButton : Button
    {
    }

    public class SelectionIndicatorSettings
    {
        public Color Color { get; set; }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public int Index { get; set; }
    }

    /// <summary>
    /// A row of segments, one per item; setting SelectedIndex to another segment raises
    /// SelectionChanged.
    /// </summary>
    public class SfSegmentedControl : View
    {
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfSegmentedControl), -1,
            propertyChanged: (b, o, n) => ((SfSegmentedControl)b).SelectionChanged?.Invoke(b, new SelectionChangedEventArgs { Index = (int)n }));

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public IList ItemsSource { get; set; }
        public SelectionIndicatorSettings SelectionIndicatorSettings { get; set; }
        public Color SelectionTextColor { get; set; }
        public Color Color { get; set; }
        public Color BorderColor { get; set; }
        public Color FontColor { get; set; }
        public double FontSize { get; set; }
        public double SegmentWidth { get; set; }
        public int VisibleSegmentsCount { get; set; }
    }
}

// Stand-in for Syncfusion's PDF viewer (a paid control library that no registry here serves). A
// viewer is a renderer: this one keeps the stream it is given and renders nothing.
using System;
using System.IO;
using Xamarin.Forms;

namespace Syncfusion.SfPdfViewer.XForms
{
    public class AnnotationSettings
    {
        public bool IsLocked { get; set; }
    }

    public class SfPdfViewer : View, IDisposable
    {
        public static readonly BindableProperty InputFileStreamProperty = BindableProperty.Create(nameof(InputFileStream), typeof(Stream), typeof(SfPdfViewer));

        public Stream InputFileStream
        {
            get => (Stream)GetValue(InputFileStreamProperty);
            set => SetValue(InputFileStreamProperty, value);
        }

        public bool IsToolbarVisible { get; set; }
        public AnnotationSettings AnnotationSettings { get; } = new AnnotationSettings();

        public void Unload()
        {
            InputFileStream?.Dispose();
            InputFileStream = null;
        }

        public void Dispose() => Unload();
    }
}

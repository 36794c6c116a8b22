/*
 * Shows a PDF from the app's documents folder in a Syncfusion viewer, behind a spinner until
 * loading ends. OnAppearing queues LoadPdf on the main thread, which opens the file into a stream
 * the page holds. OnDisappearing releases both the viewer and that stream.
 */
using System;
using System.IO;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Syncfusion.SfPdfViewer.XForms;

namespace Guidelines.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PdfViewPage : ContentPage
    {
        public PdfViewPage(string pdfFileName)
        {
            _pdfFileName = pdfFileName;

            InitializeComponent();
            Title = pdfFileName;

            // Hiding the toolbar and locking annotations leaves the page for viewing the document
            // only.
            pdfViewerControl.IsToolbarVisible = false;
            pdfViewerControl.AnnotationSettings.IsLocked = true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Queued rather than called directly, so loading runs after OnAppearing has returned.
            MainThread.BeginInvokeOnMainThread(() => 
            {
                LoadPdf();
            });
        }

        private void LoadPdf()
        {
            try
            {
                // The name is resolved inside the MyDocuments special folder.
                string filePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), _pdfFileName);
                // The stream stays open for the viewer to read and is kept in a field until the page
                // disappears.
                _pdfFileStream = new FileStream(filePath, FileMode.Open);
                pdfViewerControl.InputFileStream = _pdfFileStream;
            }
            catch(Exception)
            {
            }

            // Runs whether or not opening succeeded; on failure the viewer is shown with no input
            // stream set.
            MainThread.BeginInvokeOnMainThread(() => 
            {
                Spinner.IsVisible = false;
                pdfViewerControl.IsVisible = true;
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // The viewer is unloaded and disposed, and the file closed, each time the page disappears.
            pdfViewerControl.Unload();
            pdfViewerControl.Dispose();
            _pdfFileStream?.Dispose();

            // On Android only, a full collection and a wait for finalizers follow the disposals.
            if (Device.RuntimePlatform == Device.Android)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        private string _pdfFileName;
        private FileStream _pdfFileStream;
    }
}

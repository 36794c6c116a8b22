/*
 * Runs the calculator tests on demand, shows their error reports as an HTML page in a web view,
 * and can copy that page to the clipboard. The Validate toolbar item shows a progress overlay,
 * runs the tests, joins the two error reports and builds a new web view into WebStackLayout.
 * Export copies the htmlContent field, which holds the page built by the latest validation, so it
 * should follow at least one Validate.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Guidelines.Models.Interfaces;
using Guidelines.Models.Models.App;
using Guidelines.Models.Services;
using Plugin.Hud;
using Guidelines.Mobile.Custom;


namespace Guidelines.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalculatorValidation : ContentPage
    {

        HybridWebView _webView;
        /// <summary>
        /// The full HTML page from the latest LoadHtmlReportAsync call, read later by
        /// ExportRemoteData.
        /// </summary>
        string htmlContent;

        int _fontSize = 100;

        public CalculatorValidation()
        {
            InitializeComponent();
            // Gives the back button that pages pushed from this one display an empty title, so it
            // carries no text.
            NavigationPage.SetBackButtonTitle(this, "");
        }

    
       

        private async Task LoadHtmlReportAsync(string htmlContentInternal)
        {

            var appConfigJsonData = await DependencyService.Get<ISqliteService>().GetAppConfigAsync();

            AppConfig appConfig = JsonConvert.DeserializeObject<AppConfig>(appConfigJsonData.AppConfigJson);

            // Takes the first screen template whose Type is exactly "Guideline Screen".
            AppConfigScreen appConfigScreen = appConfig.AppScreenTemplates.FirstOrDefault(x => x.Type.Equals("Guideline Screen"));



            htmlContent = appConfigScreen.HTMLContent.Replace("{{gudieline-content}}", htmlContentInternal);

            // Wraps the report in a minimal page whose only styling is a sans-serif body font; the
            // report is appended as-is, so any markup in it renders as HTML.
            StringBuilder htmlData = new StringBuilder("" +
                "<!DOCTYPE html>\n" +
                "<html>\n" +
                "<head>\n" +
                "   \n" +
                "    <style>\n" +
                "        body {\n" +
                "\n" +
                "\n" +
                "  font-family: \"Helvetica Neue\", \"Arial\", sans-serif;\n" +
                "\n}\n"+
                "    </style>\n" +
                "\n" +
                "</head>\n" +
                "<body>");

            htmlData.Append(htmlContentInternal);

            htmlData.Append("" +
           "</body>" +
           "</html>");


            htmlContent = htmlData.ToString();

            // The fixed 2000 by 2000 size request makes the web view take a large area inside
            // WebStackLayout.
            this._webView = new HybridWebView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                WidthRequest = 2000,
                HeightRequest = 2000

            };

            this._webView.Navigated += this.WebView_Navigated;
            this._webView.Navigating += WebView_Navigating;

            // BaseUrl points at the documents folder, so relative references in the HTML resolve
            // against it.
            this._webView.Source = new HtmlWebViewSource
            {
                BaseUrl = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)),
                Html = htmlContent
            };

            // Each call replaces the web view already in the layout, so only the latest report shows.
            WebStackLayout.Children.Clear();
            WebStackLayout.Children.Add(this._webView);
        }

        void WebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
        }

        async void WebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
        }

        async void ToolbarItemValidate_Clicked(object sender, EventArgs e)
        {
           await ValidateRemoteData();
        }

        async void ToolbarItemExport_Clicked(object sender, EventArgs e)
        {
            await ExportRemoteData();
        }

        async Task ValidateRemoteData()
        {
            // The overlay stays up until the report has been loaded into the web view.
            CrossHud.Current.Show("Loading Remote Data and Running Tests");

            CalculatorTests calculatorTests = new CalculatorTests();

            await calculatorTests.RunTests(false);

            // The two reports are concatenated with the Gent report first and the Vanc report
            // after it.
            await LoadHtmlReportAsync(calculatorTests.ErrorReportGent + calculatorTests.ErrorReportVanc);

            CrossHud.Current.Dismiss();
        }

        async Task ExportRemoteData()
        {
            await Clipboard.SetTextAsync(htmlContent);

            CrossHud.Current.ShowSuccess("HTML Content, copied to clipboard");
        }

    }
}

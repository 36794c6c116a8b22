/*
 * Shows an HTML screen inside a HybridWebView by wrapping its content in a template taken from the
 * stored app configuration. On first appearance the page reads the config through the SQLite
 * service, finds the "Generic Screen" template, substitutes the content into its placeholder,
 * builds the web view and adds it to WebStackLayout. Taps on web, mail and phone links are
 * cancelled in the view and handed to the device launcher instead.
 */
using Guidelines.Mobile.Custom;
using Guidelines.Models.Interfaces;
using Guidelines.Models.Models.App;
using Guidelines.Models.Services;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Guidelines.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebContentPage : ContentPage
    {
        string _htmlContent;
        HybridWebView _webView;

        public WebContentPage(string htmlContent, string title)
        {
            InitializeComponent();
            _htmlContent = htmlContent;
            Title = title;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // The web view is built only once, so later appearances, such as a return from another
            // page, reuse it instead of adding a second one.
            if (_webView == null)
            {
                await LoadHtmlFromTemplate();
            }
        }

        async Task LoadHtmlFromTemplate()
        {

            //Load html layout
            ISqliteService sqliteService = DependencyService.Get<ISqliteService>();
            var appSettings = await sqliteService.GetAppConfigAsync();
            var appConfigContainer = Newtonsoft.Json.JsonConvert.DeserializeObject<AppConfig>(appSettings.AppConfigJson);
            AppConfigScreen htmlTemplate = appConfigContainer.AppScreenTemplates.FirstOrDefault(x => x.Type.Equals("Generic Screen"));

            //Prepare page and populate
            _htmlContent = htmlTemplate.HTMLContent.Replace("{{html-content}}", _htmlContent);
            // Removes every rel="noopener" and target="_blank" attribute from the merged HTML,
            // leaving the links without a new-window target.
            _htmlContent = _htmlContent.Replace("rel=\"noopener\"", "").Replace("target=\"_blank\"", "");

            _webView = new HybridWebView
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                WidthRequest = 2000,
                HeightRequest = 2000
            };
            _webView.Navigated += WebView_Navigated;
            _webView.Navigating += WebView_Navigating;

            var source = new HtmlWebViewSource();
            source.Html = _htmlContent;
            _webView.Source = source;

            // The view becomes visible only once it is added here, after its source and handlers
            // are set.
            WebStackLayout.Children.Add(_webView);
        }

        void WebView_Navigated(object sender, WebNavigatedEventArgs e)
        {

        }

        void WebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            if (e.Url.ToLower().StartsWith("http") || e.Url.ToLower().StartsWith("mailto:") || e.Url.ToLower().StartsWith("tel:"))
            {
                LaunchUrl(e.Url);
                e.Cancel = true;
            }
            else
            {
                e.Cancel = false;
            }
        }

        void LaunchUrl(string url)
        {
            // Runs on the main thread so that the launcher and DisplayAlert work from the UI
            // context.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // Web addresses open without a CanOpenAsync check, while mailto: and tel: links
                // are checked first and show an alert when no app can handle them.
                if (url.Trim().StartsWith("http"))
                {
                    await Launcher.OpenAsync(url);
                    return;
                }
                if (await Launcher.CanOpenAsync(url))
                {
                    await Launcher.OpenAsync(url);
                }
                else
                {
                    await DisplayAlert("Not Supported", "This device does not support this link.", "OK");
                }
            });
        }
    }
}

/*
 * Shows one news item's HTML content in a HybridWebView. On the first appearance it reads the app
 * config, takes the "Generic Screen" template, inserts the item content, rewrites link and image
 * paths to absolute web addresses and adds the web view to the layout. The _webView null check
 * keeps later appearances from building a second view. The Navigating handler catches web, mail
 * and phone links and opens them through the system launcher instead of inside the view.
 */
using Guidelines.Models.Interfaces;
using Guidelines.Models.Models.App;
using Guidelines.Models.Services;
using Guidelines.Mobile.Custom;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Guidelines.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsItemPage : ContentPage
    {
        /// <summary>
        /// Stays null until the first load, so it also marks whether the content has already been
        /// built.
        /// </summary>
        private HybridWebView _webView;
        private readonly AppNewsItem _appNewsItem;

        public NewsItemPage(AppNewsItem appNewsItem)
        {
            InitializeComponent();

            _appNewsItem = appNewsItem;

            Title = _appNewsItem.Title;
            NavigationPage.SetBackButtonTitle(this, "");
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            if (_webView == null)
            {
                await LoadHtmlFromTemplate();
            }
        }

        private async Task LoadHtmlFromTemplate()
        {
            // Get config settings
            var appConfigSettings = await DependencyService.Get<ISqliteService>().GetAppConfigAsync();
            // The stored config holds the full settings as a JSON string in AppConfigJson, which
            // is deserialized here to reach the screen templates.
            var appConfig = Newtonsoft.Json.JsonConvert.DeserializeObject<AppConfig>(appConfigSettings.AppConfigJson);
            var htmlTemplate = appConfig.AppScreenTemplates.FirstOrDefault(x => x.Type.Equals("Generic Screen")).HTMLContent;
            // Every occurrence of the placeholder is replaced. The replacements below run on the
            // whole page, so they also change matching markup in the template itself.
            htmlTemplate = htmlTemplate.Replace("{{html-content}}", _appNewsItem.Content);

            // Fix links
            htmlTemplate = htmlTemplate.Replace("rel=\"noopener\"", "");
            htmlTemplate = htmlTemplate.Replace("target=\"_blank\"", "");

            // Root-relative links and links that go up four parent folders become absolute on the
            // site host. For example, href="/x" becomes the host address followed by x.
            // WebView_Navigating then sees an "http" URL and hands it to the launcher.
            htmlTemplate = htmlTemplate.Replace("href=\"/", "href=\"https://guidance-portal.example/");
            htmlTemplate = htmlTemplate.Replace("href=\"../../../../", "href=\"https://guidance-portal.example/");

            // Replace images
            htmlTemplate = htmlTemplate.Replace("src=\"/media/", "src=\"https://guidance-portal.example/media/");

            _webView = new HybridWebView
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                WidthRequest = 2000,
                HeightRequest = 2000
            };

            _webView.Navigated += WebView_Navigated;
            _webView.Navigating += WebView_Navigating;

            var htmlWebViewSource = new HtmlWebViewSource();
            // Path.Combine with one argument returns that path unchanged. Any relative references
            // left in the HTML therefore resolve against the app's documents folder.
            htmlWebViewSource.BaseUrl = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
            htmlWebViewSource.Html = htmlTemplate;
            _webView.Source = htmlWebViewSource;
            WebStackLayout.Children.Add(_webView);
        }

        private void WebView_Navigated(object sender, WebNavigatedEventArgs e)
        {

        }
        private async void WebView_Navigating(object sender, WebNavigatingEventArgs e)
        {

            // The check is case-insensitive, and "https" also matches "http". Any other scheme,
            // such as a local file under the base URL, continues to load inside the view.
            if (e.Url.ToLower().StartsWith("http") || e.Url.ToLower().StartsWith("mailto:") || e.Url.ToLower().StartsWith("tel:"))
            {
                LaunchUrl(e.Url);
                // Cancelling keeps the news page showing in the view after the link is handed to
                // the launcher.
                e.Cancel = true;
            }
            else
            {
                e.Cancel = false;
            }
        }

        private void LaunchUrl(string url)
        {
            // The launch is queued on the main thread, and this method returns without waiting for
            // it.
            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(async () =>
            {
                // Web links are opened directly. Mail and phone links are first checked with
                // CanOpenAsync, so nothing happens when no app can handle them.
                if (url.Trim().StartsWith("http"))
                {
                    await Xamarin.Essentials.Launcher.OpenAsync(url);
                }
                else
                {
                    if (await Xamarin.Essentials.Launcher.CanOpenAsync(url))
                    {
                        await Xamarin.Essentials.Launcher.OpenAsync(url);
                    }
                }
                return;
            });
        }
    }
}

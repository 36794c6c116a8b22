/*
 * Builds and drives the app's home screen as HTML shown in a HybridWebView, then routes taps
 * inside that HTML to native pages, external apps or the browser. OnAppearing reads the stored
 * AppConfig JSON from SQLite, applies the theme colour, builds the web view once through
 * LoadHomeHtml, and then calls CheckForUpdates on every appearance. LoadHomeHtml fills the
 * configured HTML templates with the home links, badge counts and an optional highlight box.
 * WebView_Navigating reads custom scheme URLs and swaps the Detail of the root MainPage or pushes
 * a page. All of these read _appConfig, so OnAppearing must set it before any of them run.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Guidelines.Models.Models.App;
using Guidelines.Models.Interfaces;
using Guidelines.Models.Services;
using Guidelines.Models.Helpers;
using Guidelines.Mobile.Services;
using Guidelines.Models.Enums;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Hud;
using Plugin.Hud.Abstractions;
using Xamarin.Essentials;
using Guidelines.Mobile.Custom;

namespace Guidelines.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Set in OnAppearing from the stored JSON and read by every other method; it stays null
        /// until the first appearance finishes loading it.
        /// </summary>
        AppConfig _appConfig;

        /// <summary>
        /// Null means the home HTML has not been built yet; once set, later appearances skip the
        /// rebuild, so badge counts keep their first-load values.
        /// </summary>
        HybridWebView _webView = null;

        public HomePage()
        {
            InitializeComponent();

            // Pages pushed from here show an empty back-button title instead of this page's title.
            NavigationPage.SetBackButtonTitle(this, "");
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            var sqliteService = DependencyService.Get<ISqliteService>();
            var dbResult = await sqliteService.GetAppConfigAsync();
            _appConfig = JsonConvert.DeserializeObject<AppConfig>(dbResult.AppConfigJson);

            if (_appConfig.AppThemeColour != null)
            {
                // AppThemeColour is a hex string parsed by Color.FromHex and applied to the top
                // border.
                this.TopColourBorder.Fill = new SolidColorBrush(Xamarin.Forms.Color.FromHex(_appConfig.AppThemeColour));
            }

            if (_webView == null)
            {
                await LoadHomeHtml();
            }

            await CheckForUpdates();
        }


        public async Task CheckForUpdates()
        {
            var apiService = new ApiService();

            var response = await apiService.GetAppUpdateCheckAsync();

            var localNotificationId = await SecureStorage.GetAsync(Config.LastNotifcationId);

            // With no stored id the value falls back to -1, so any notification id of zero or more
            // counts as unseen.
            var lastNotificationId = string.IsNullOrWhiteSpace(localNotificationId) ? -1 : Convert.ToInt32(localNotificationId);

            if (response.Status == ResponseStatus.Success)
            {
                // An available update takes priority: on that pass the notification branch is
                // skipped even when a new notification exists.
                if (response.Content.CurrentUpdateId > _appConfig.LastUpdatedId)
                {
                    var answer = await DisplayAlert("Update Available", "An update is available. Would you like to update?", "Yes", "No");

                    if (answer)
                    {
                        // The update page replaces the whole application root, not just the Detail
                        // pane.
                        Application.Current.MainPage = new AppUpdatePage(true);
                    }
                }
                else if (response.Content.CurrentNotificationId > lastNotificationId)
                {
                    // set to local store that we've viewed this notification
                    await SecureStorage.SetAsync(Config.LastNotifcationId, response.Content.CurrentNotificationId.ToString());

                    // display the notification
                    var notificationsPage = new NotificationsPage();

                    // The cast assumes the application root is a MainPage; a different root type
                    // makes it throw.
                    var mainPage = ((MainPage)Application.Current.MainPage);
                    mainPage.Detail = new NavigationPage(notificationsPage);
                }
            }
        }

        private async Task LoadHomeHtml()
        {
            try
            {
                // Any missing template throws here, either from First or from reading HTMLContent
                // on a null below, and the catch block then shows a fixed message instead of the
                // home screen.
                var homeScreenHTMLTemplate = _appConfig.AppScreenTemplates.FirstOrDefault(x => x.Type.Equals("Home Screen"));
                var mainLinkHTMLTemplate = _appConfig.AppScreenTemplates.First(x => x.Type.Equals("Home - Main Icon")).HTMLContent;
                var subLinkHTMLTemplate = _appConfig.AppScreenTemplates.First(x => x.Type.Equals("Home - Sub Icon")).HTMLContent;
                var highlightHTMLTemplate = _appConfig.AppScreenTemplates.First(x => x.Type.Equals("Home - Highlight Box")).HTMLContent;

                var sqliteService = DependencyService.Get<ISqliteService>();
                var dbResultNotes = await sqliteService.GetAppNotes();
                var noteCount = dbResultNotes.Count;
                var dbResultBookmarks = await sqliteService.GetAppFavourites();
                var favouriteCount = dbResultBookmarks.Count;

                string homeHtml = homeScreenHTMLTemplate.HTMLContent;

                int counter = 0;
                string mainLink = string.Empty;
                string subLinks = string.Empty;

                // The first home-screen entry becomes the main icon and every later entry becomes
                // a sub icon. For example, entries Guidelines, Bookmarks and Notes with 2
                // favourites and 0 notes give a Guidelines main icon, a Bookmarks sub icon with a
                // badge showing 2, and a Notes sub icon without a badge.
                foreach (var link in _appConfig.AppConfigHomeScreens)
                {
                    if (counter == 0)
                    {
                        // {{Link}} is filled with the entry's HTMLContent and {{Name}} with its
                        // Type, not its Name.
                        mainLink = mainLinkHTMLTemplate.Replace("{{Link}}", link.HTMLContent).Replace("{{Name}}", link.Type);
                    }
                    else
                    {
                        string itemHtml;

                        // The badge span is placed in front of the link content only when the
                        // count is above zero.
                        if (link.Type == "Bookmarks" && favouriteCount > 0)
                        {
                            itemHtml = subLinkHTMLTemplate.Replace("{{Link}}", $"<span class='notify-badge'>{favouriteCount}</span>{link.HTMLContent}").Replace("{{Name}}", link.Type);
                        }
                        else if (link.Type == "Notes" && noteCount > 0) itemHtml = subLinkHTMLTemplate.Replace("{{Link}}", $"<span class='notify-badge'>{noteCount}</span>{link.HTMLContent}").Replace("{{Name}}", link.Type);
                        else
                        {
                            itemHtml = subLinkHTMLTemplate.Replace("{{Link}}", link.HTMLContent).Replace("{{Name}}", link.Type);
                        }

                        subLinks += itemHtml;
                    }
                    counter++;
                }

                if (_appConfig.ShowHighlightBox)
                {
                    var highlightBoxHtml = highlightHTMLTemplate.Replace("{{HighlightTitle}}", _appConfig.HighlightTitle);
                    highlightBoxHtml = highlightBoxHtml.Replace("{{HighlightContent}}", _appConfig.HighlightContent);
                    highlightBoxHtml = highlightBoxHtml.Replace("{{HighlightLink}}", _appConfig.HighlightLink);

                    homeHtml = homeHtml.Replace("{{HighlightBox}}", highlightBoxHtml);
                }
                else {
                    // The placeholder is always replaced, so an unused highlight box leaves no
                    // template token behind.
                    homeHtml = homeHtml.Replace("{{HighlightBox}}", string.Empty);
                }

                homeHtml = homeHtml.Replace("{{MainIcon}}", mainLink);
                homeHtml = homeHtml.Replace("{{SubIcons}}", subLinks);
                // A count below one is written as the literal "100" in place of the number.
                homeHtml = homeHtml.Replace("{{NoteCount}}", noteCount < 1 ? "100" : noteCount.ToString());
                homeHtml = homeHtml.Replace("{{FavouriteCount}}", favouriteCount < 1 ? "100" : favouriteCount.ToString());

                // The navigate handler compares home-screen Types with their spaces removed, so
                // this rewrite makes a "News Feed" link match an entry whose Type is "News Feed".
                homeHtml = homeHtml.Replace("guidelinesapp://navigate=News Feed", "guidelinesapp://navigate=NewsFeed");

                _webView = new HybridWebView();
                _webView.VerticalOptions = LayoutOptions.StartAndExpand;
                _webView.HorizontalOptions = LayoutOptions.StartAndExpand;
                _webView.WidthRequest = 2000;
                _webView.HeightRequest = 2000;
                // Both handlers are attached only to this web view; the fallback view in the catch
                // block has none, so its links are not intercepted.
                _webView.Navigated += WebView_Navigated;
                _webView.Navigating += WebView_Navigating;

                var htmlSource = new HtmlWebViewSource();
                // Relative references in the generated HTML resolve against the app's documents
                // folder.
                htmlSource.BaseUrl = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
                htmlSource.Html = homeHtml;

                _webView.Source = htmlSource;

                this.WebStackLayout.Children.Add(_webView);
            }
            catch (Exception ex)
            {
                var htmlSource = new HtmlWebViewSource();
                htmlSource.BaseUrl = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
                htmlSource.Html = $"App Config invaid, please contact support.";

                // Assigning _webView here also stops OnAppearing from retrying the build on later
                // appearances.
                _webView = new HybridWebView { Source = htmlSource };
                this.WebStackLayout.Children.Add(_webView);
            }
        }

        private void WebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
        }

        /// <summary>
        /// Each branch cancels the web view's own navigation once it has handled the URL natively,
        /// so the home HTML stays loaded. The custom-scheme checks come before the http, mailto and
        /// tel check, and anything unmatched is left to the web view.
        /// </summary>
        private void WebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            int guidelineId = 0;

            if (e.Url.Contains("guidelinesapp://navigatebyscreenname="))
            {
                var navigationScreenType = Uri.UnescapeDataString(e.Url.Replace("guidelinesapp://navigatebyscreenname=", ""));

                // Matches by Name, first in the home-screen list and then in the More list.
                var targetScreen = _appConfig.AppConfigHomeScreens.FirstOrDefault(x => x.Name == navigationScreenType);

                if (targetScreen == null)
                {
                    targetScreen = _appConfig.AppConfigMoreScreens.FirstOrDefault(x => x.Name == navigationScreenType);
                }

                // Cancel is set before leaving the handler so the web view stays on the home page
                // while the app navigates; a name that matches no screen does nothing.
                e.Cancel = true;

                if (targetScreen == null) return;

                // A "Url" screen keeps its address in TextContent and opens it outside the app;
                // any other type is built by ScreenService and replaces the Detail pane.
                if (targetScreen.Type == "Url")
                {
                    var url = targetScreen.TextContent;

                    LaunchUrl(url);
                }
                else
                {
                    var contentPage = new NavigationPage(ScreenService.GetScreenFromType(targetScreen));

                    var mainPage = ((MainPage)Application.Current.MainPage);
                    mainPage.Detail = contentPage;
                }

                return;
            }
            else if (e.Url.Contains("guidelinesapp://navigate="))
            {
                var navigationScreenType = Uri.UnescapeDataString(e.Url.Replace("guidelinesapp://navigate=", ""));

                // Home-screen Types are compared with their spaces removed, but More-screen Types
                // are compared exactly as stored.
                var targetScreen = _appConfig.AppConfigHomeScreens.FirstOrDefault(x => x.Type.Replace(" ", "") == navigationScreenType);
                if (targetScreen == null)
                {
                    targetScreen = _appConfig.AppConfigMoreScreens.FirstOrDefault(x => x.Type == navigationScreenType);
                }

                e.Cancel = true;

                if (targetScreen == null) return;

                if (targetScreen.Type == "Url")
                {
                    var url = targetScreen.TextContent;

                    LaunchUrl(url);
                }
                else
                {
                    var contentPage = new NavigationPage(ScreenService.GetScreenFromType(targetScreen));

                    var mainPage = ((MainPage)Application.Current.MainPage);
                    mainPage.Detail = contentPage;
                }

                return;
            }
            else if (e.Url.Contains("guidelinesapp://guidelineid="))
            {
                // If the id fails to parse or no guideline is found, this branch leaves Cancel
                // untouched and the web view handles the URL itself.
                if (int.TryParse(e.Url.Replace("guidelinesapp://guidelineid=", ""), out guidelineId))
                {
                    // RunSync blocks the event handler until the SQLite lookup finishes, because
                    // the handler cannot await.
                    var targetGuideline = AsyncUtil.RunSync(() => DependencyService.Get<ISqliteService>().GetAppGuidelineByIdAsync(guidelineId));

                    if (targetGuideline != null)
                    {
                        var guidelinePage = new GuidelinePage(targetGuideline);

                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            // Unlike the other branches, a guideline page is pushed onto this
                            // page's stack, so back returns to the home screen.
                            await this.Navigation.PushAsync(guidelinePage);
                        });

                        e.Cancel = true;
                        return;
                    }
                }
            }
            else if (e.Url.ToLower().EndsWith("renravioggc://calculator_gen"))
            {
                var contentPage = new NavigationPage(new GentamicinCalculatorInputPage());
                var mainPage = ((MainPage)Application.Current.MainPage);
                mainPage.Detail = contentPage;

                e.Cancel = true;
                return;
            }
            else if (e.Url.ToLower().EndsWith("renravioggc://calculator_van"))
            {
                var contentPage = new NavigationPage(new VancomycinCalculatorInputPage());
                var mainPage = ((MainPage)Application.Current.MainPage);
                mainPage.Detail = contentPage;

                e.Cancel = true;
                return;
            }
            else if (e.Url.ToLower().EndsWith("renravioggc://calculator_cre"))
            {
                var contentPage = new NavigationPage(new CreatinineCalulatorInputPage());
                var mainPage = ((MainPage)Application.Current.MainPage);
                mainPage.Detail = contentPage;

                e.Cancel = true;
                return;
            }
            else if (e.Url.ToLower().StartsWith("http") || e.Url.ToLower().StartsWith("mailto:") || e.Url.ToLower().StartsWith("tel:"))
            {
                LaunchUrl(e.Url);

                e.Cancel = true;
                return;
            }
            else
            {
                e.Cancel = false;
                return;
            }
        }

        /// <summary>
        /// Runs on the main thread. An address starting with http after trimming opens directly;
        /// any other scheme opens only when Launcher.CanOpenAsync reports that some app can handle
        /// it, and otherwise nothing happens.
        /// </summary>
        private void LaunchUrl(string url)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                if (url.Trim().StartsWith("http"))
                {
                    await Launcher.OpenAsync(url);
                }
                else if (await Launcher.CanOpenAsync(url))
                {
                    await Launcher.OpenAsync(url);
                }
            });
        }
    }
}

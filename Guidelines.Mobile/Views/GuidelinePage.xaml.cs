/*
 * Shows one guideline's HTML in a hybrid web view built from a stored screen template, and turns
 * taps on links inside it into app navigation. The constructor keeps the guideline and parses its
 * contents menu. The first OnAppearing builds the web view and sets the note and bookmark icons
 * from the SQLite service. The toolbar handlers then open the contents, notes and bookmarks or
 * cycle the font size, and the contents and font handlers rely on _webView already existing.
 * WebView_Navigating cancels each navigation up front and tests the URL against a fixed order of
 * rules, opening another GuidelinePage, a PDF viewer or a calculator page, or passing the link to
 * Launcher, so only URLs that no rule claims load in place.
 */
using Guidelines.Models.Helpers;
using Guidelines.Models.Interfaces;
using Guidelines.Models.Models.App;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Guidelines.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GuidelinePage : ContentPage
    {
        AppGuideline _appGuideline;
        /// <summary>
        /// Null until LoadHtmlFromTemplate runs, so OnAppearing also uses it as the flag that the
        /// page is already built.
        /// </summary>
        Custom.HybridWebView _webView;
        /// <summary>
        /// Null when MenuItemsJson is null or empty; OnAppearing treats that the same as an empty
        /// list.
        /// </summary>
        List<AppGuidelineMenuItem> _menuItems;
        /// <summary>
        /// Body font size as a percentage, cycling 110, 120, 130, 140, 150 and then back to 100.
        /// </summary>
        int _fontSize = 100;

        /// <summary>
        /// A URL containing this, in any letter case, is read as a guideline link whose last path
        /// segment is the numeric DjangoId.
        /// </summary>
        private const string _apiBaseUrl = "http://app.prescribing-guidance.example/api/";
        /// <summary>
        /// Removed wherever it occurs in a tapped URL, so the remaining relative part can match the
        /// later rules.
        /// </summary>
        private const string _legacyBaseUrl = "file:///data/user/0/uk.co.renlarix.guidelines.mobile/files/";
        private const string _legacyBaseMediaUrl = "http://app.prescribing-guidance.example/media/uploads/";
        /// <summary>
        /// Put in front of root-relative media hrefs when the template is filled, then stripped
        /// again in WebView_Navigating.
        /// </summary>
        private const string _mediaPrefix = "media:";
        /// <summary>
        /// Internal links take the form "guideline:id=N" or "guideline:djandoId=N".
        /// </summary>
        private const string _guidelinePrefix = "guideline:";

        public GuidelinePage(AppGuideline appGuideline)
        {
            InitializeComponent();
            _appGuideline = appGuideline;
            NavigationPage.SetBackButtonTitle(this, "");
            // Passing an empty string instead of null makes Newtonsoft return a null list rather
            // than throw on a null argument.
            _menuItems = JsonConvert.DeserializeObject<List<AppGuidelineMenuItem>>(_appGuideline.MenuItemsJson ?? string.Empty);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // OnAppearing fires again when the modal contents or notes page closes, and this check
            // stops a second web view from being built and added.
            if (_webView == null)
            {
                await LoadHtmlFromTemplate();
                await SetNoteAndBookmarkIcon();
                if (_menuItems == null || _menuItems.Count == 0)
                {
                    ToolbarItems.Remove(ToolbarItemContents);
                }
            }
        }

        async Task ShowMenu()
        {
            // The callback runs the chosen item's JavaScript on this page's web view.
            var menuPage = new GuidelineContentsPage(_menuItems, (x) => { NavigateToMenu(x); });
            await Navigation.PushModalAsync(new NavigationPage(menuPage));
        }

        async void NavigateToMenu(AppGuidelineMenuItem appGuidelineMenuItem)
        {
            await _webView.EvaluateJavaScriptAsync(appGuidelineMenuItem.NavigateJavascript);
        }

        async Task SetNoteAndBookmarkIcon()
        {
            var notes = await DependencyService.Get<ISqliteService>().GetAppNotes();
            // Matched by guideline Id; the selected icon variant means a stored note or bookmark
            // exists.
            var note = notes.FirstOrDefault(x => x.GuidelineId == _appGuideline.Id);
            var bookmarks = await DependencyService.Get<ISqliteService>().GetAppFavourites();
            var bookmark = bookmarks.FirstOrDefault(x => x.GuidelineId == _appGuideline.Id);
            ToolbarItemNote.IconImageSource = note == null ? "nav_notes.png" : "nav_notes_selected.png";
            ToolbarItemBookmark.IconImageSource = bookmark == null ? "nav_bookmark.png" : "nav_bookmark_selected.png";
        }

        private async void ToolbarItem_Contents_Clicked(object sender, EventArgs e)
        {
            await ShowMenu();
        }

        private async void ToolbarItem_Notes_Clicked(object sender, EventArgs e)
        {
            await ToggleNotes();
        }

        private async void ToolbarItem_Bookmarks_Clicked(object sender, EventArgs e)
        {
            await ToggleBookmark();
        }

        private async void ToolbarItem_Font_Clicked(object sender, EventArgs e)
        {
            this._fontSize += 10;
            // For example, 150 becomes 160 on the next click and is reset to 100.
            if (this._fontSize > 150) { this._fontSize = 100; }
            // Produces script such as document.body.style.fontSize = '120%'.
            await this._webView.EvaluateJavaScriptAsync(string.Format("document.body.style.fontSize = '{0}%'", this._fontSize));
        }

        async Task LoadHtmlFromTemplate()
        {
            var appConfig = JsonConvert.DeserializeObject<AppConfig>((await DependencyService.Get<ISqliteService>().GetAppConfigAsync()).AppConfigJson);
            // Uses the first stored template whose Type is "Guideline Screen".
            var appConfigTemplate = appConfig.AppScreenTemplates.FirstOrDefault(x => x.Type.Equals("Guideline Screen"));
            var html = appConfigTemplate.HTMLContent.Replace("{{gudieline-content}}", _appGuideline.Content);
            // For example, href="/media/a.pdf" becomes href="media:/media/a.pdf". Navigating then
            // strips the prefix back to "/media/a.pdf", and the .pdf rule opens
            // PdfViewPage("a.pdf").
            html = html.Replace("href=\"/media/", $"href=\"{_mediaPrefix}/media/");

            _webView = new Custom.HybridWebView();
            _webView.VerticalOptions = LayoutOptions.StartAndExpand;
            _webView.HorizontalOptions = LayoutOptions.StartAndExpand;
            _webView.WidthRequest = 2000;
            _webView.HeightRequest = 2000;
            _webView.Navigated += WebView_Navigated;
            _webView.Navigating += WebView_Navigating;
            // The documents folder is the base URL, so relative references in the HTML resolve
            // against local app files.
            _webView.Source = new HtmlWebViewSource() { BaseUrl = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)), Html = html };
            WebStackLayout.Children.Add(_webView);
        }

        async Task ToggleNotes()
        {
            // The note page reports whether a note now exists, so the icon updates without
            // querying storage again.
            var notePage = new GuidelineNotePage(_appGuideline, (isNote) => { SetNoteIcon(isNote); });
            await Navigation.PushModalAsync(new NavigationPage(notePage));
        }

        void SetNoteIcon(bool isNote)
        {
            ToolbarItemNote.IconImageSource = isNote ? "nav_notes_selected.png" : "nav_notes.png";
        }

        async Task ToggleBookmark()
        {
            // Storage is queried on every click rather than trusting the icon, so the toggle acts
            // on the stored record.
            var bookmarks = await DependencyService.Get<ISqliteService>().GetAppFavourites();
            var bookmark = bookmarks.FirstOrDefault(x => x.GuidelineId == _appGuideline.Id);
            if (bookmark == null)
            {
                await DependencyService.Get<ISqliteService>().SaveAppFavourite(new AppFavourite { GuidelineId = _appGuideline.Id, Name = _appGuideline.Name });
                await DisplayAlert("Bookmarks", "Bookmark has been added", "OK");
                ToolbarItemBookmark.IconImageSource = "nav_bookmark_selected.png";
            }
            else
            {
                await DependencyService.Get<ISqliteService>().DeleteAppFavourite(bookmark);
                await DisplayAlert("Bookmarks", "Bookmark has been deleted", "OK");
                ToolbarItemBookmark.IconImageSource = "nav_bookmark.png";
            }
        }

        private void WebView_Navigated(object sender, WebNavigatedEventArgs e)
        {

        }

        private async void WebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // Cancelled by default; every branch that handles the URL returns with this still set,
            // and only the final line lets the web view follow the link.
            e.Cancel = true;
            var url = e.Url;

            if (url.StartsWith(_mediaPrefix))
            {
                // Replace removes every occurrence, not only a leading one.
                url = url.Replace(_mediaPrefix, "");
            }
            if (url.Contains(_legacyBaseUrl))
            {
                url = url.Replace(_legacyBaseUrl, "");
            }
            if (url.Contains(_legacyBaseMediaUrl))
            {
                url = url.Replace(_legacyBaseMediaUrl, "");
            }

            // For example, "guideline:id=42" becomes "id=42" and then "42", which is looked up by
            // Id. Contains is case-sensitive, so "djandoId=7" skips the "id=" branch and reaches
            // the else branch.
            if (url.StartsWith(_guidelinePrefix))
            {
                url = url.Replace(_guidelinePrefix, "");
                if (url.Contains("id="))
                {
                    if (int.TryParse(url.Replace("id=", ""), out int guidelineId))
                    {
                        var appGuideline = AsyncUtil.RunSync(() => { return DependencyService.Get<ISqliteService>().GetAppGuidelineByIdAsync(guidelineId); });
                        // When no guideline matches, the user stays on the current page and the
                        // link remains cancelled.
                        if (appGuideline != null)
                        {
                            var page = new GuidelinePage(appGuideline);
                            await Navigation.PushAsync(page, true);
                        }
                    }
                }
                else
                {
                    if (url.Contains("djandoId="))
                    {
                        if (int.TryParse(url.Replace("djandoId=", ""), out int djangoId))
                        {
                            // The parsed number is turned back into a string because the lookup
                            // matches DjangoId as text.
                            var appGuideline = AsyncUtil.RunSync(() => { return DependencyService.Get<ISqliteService>().GetAppGuidelineByDjangoIdAsync(djangoId.ToString()); });
                            if (appGuideline != null)
                            {
                                var page = new GuidelinePage(appGuideline);
                                await Navigation.PushAsync(page, true);
                            }
                        }
                    }
                }
                // Every guideline: link ends here, whether or not it resolved.
                return;
            }

            if (url.StartsWith("file:///%7BlocalLink:"))
            {
                var startIndex = url.IndexOf("file:///%7BlocalLink:") + 21;
                var guidelineIdText = url.Substring(startIndex, url.IndexOf("%7D") - startIndex);
                var guidelineId = Convert.ToInt32(guidelineIdText);
                var appGuideline = AsyncUtil.RunSync(() => { return DependencyService.Get<ISqliteService>().GetAppGuidelineByIdAsync(guidelineId); });
                if (appGuideline != null)
                {
                    var page = new GuidelinePage(appGuideline);
                    await Navigation.PushAsync(page, true);
                }
                return;
            }

            if (url.ToLower().Contains(_apiBaseUrl.ToLower()))
            {
                var uri = new Uri(url);
                // For a path ending "/guidelines/57/", the last segment is "57/", giving 57. It is
                // compared to DjangoId as a string across all stored guidelines, and a non-numeric
                // last segment falls through to the later rules.
                if (int.TryParse(uri.Segments[uri.Segments.Length - 1].Replace("/", ""), out int djangoGuidelineId))
                {
                    var appGuideline = AsyncUtil.RunSync(() => { return DependencyService.Get<ISqliteService>().GetAppGuidelinesAsync(); }).FirstOrDefault(x => x.DjangoId == djangoGuidelineId.ToString());
                    if (appGuideline != null)
                    {
                        var page = new GuidelinePage(appGuideline);
                        await Navigation.PushAsync(page, true);
                    }
                    return;
                }
            }

            if (url.ToLower().Trim().Contains("/guidelines/"))
            {
                // The whole URL goes to the lookup. Unlike the .html rule, a miss here continues
                // to the later rules instead of returning.
                var appGuideline = AsyncUtil.RunSync(() => { return DependencyService.Get<ISqliteService>().GetAppGuidelineByUrlAsync(url); });
                if (appGuideline != null)
                {
                    var page = new GuidelinePage(appGuideline);
                    await Navigation.PushAsync(page, true);
                    return;
                }
            }

            if (url.ToLower().Trim().EndsWith(".html"))
            {
                var htmlFileName = Path.GetFileName(url);
                // Anything longer than the five characters of ".html" has a name, so "abc.html" is
                // matched against Reference.
                if (htmlFileName != null && htmlFileName.Length > 5)
                {
                    var appGuideline = AsyncUtil.RunSync(() => { return DependencyService.Get<ISqliteService>().GetAppGuidelinesAsync(); }).FirstOrDefault(
                        x => x.Reference == htmlFileName);
                    if (appGuideline != null)
                    {
                        var page = new GuidelinePage(appGuideline);
                        await Navigation.PushAsync(page, true);
                    }
                    return;
                }
            }

            if (url.ToLower().EndsWith(".pdf"))
            {
                e.Cancel = true;
                // Only the file name reaches PdfViewPage, so "/media/uploads/x.pdf" opens as
                // "x.pdf".
                var fn = Path.GetFileName(url);
                var page = new PdfViewPage(fn);
                await Navigation.PushAsync(page, true);
                return;
            }

            if (url.ToLower().EndsWith(".png") || url.ToLower().EndsWith(".jpg"))
            {
                // Images are shown by wrapping the URL in an img tag inside a new guideline with
                // Id 1. It is rendered through the same template on a new GuidelinePage.
                var appGuideline = new AppGuideline() { Id = 1, Name = Title, Content = $"<img src=\"{url}\" />" };
                var page = new GuidelinePage(appGuideline);
                await Navigation.PushAsync(page, true);
                return;
            }

            // The three calculator links are compared in lower case, so they match in any letter
            // case.
            if (url.ToLower().EndsWith("renravioggc://calculator_gen"))
            {
                var page = new GentamicinCalculatorInputPage();
                await Navigation.PushAsync(page, true);
                return;
            }

            if (url.ToLower().EndsWith("renravioggc://calculator_van"))
            {
                var page = new VancomycinCalculatorInputPage();
                await Navigation.PushAsync(page, true);
                return;
            }

            if (url.ToLower().EndsWith("renravioggc://calculator_cre"))
            {
                var page = new CreatinineCalulatorInputPage();
                await Navigation.PushAsync(page, true);
                return;
            }

            // These checks come after the rules above, so http links to guidelines, PDFs or images
            // stay in the app. A "http" prefix also covers https.
            if (url.ToLower().StartsWith("http") || url.ToLower().StartsWith("mailto:") || url.ToLower().StartsWith("tel:"))
            {
                LaunchUrl(url);  
                return;
            }

            e.Cancel = false;
        }

        private void LaunchUrl(string url)
        {
            // Launcher and DisplayAlert run on the main thread. The navigating handler queues this
            // work and returns without waiting for it.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // Web links open without a CanOpenAsync check, while mailto: and tel: links are
                // checked first and show an alert when no app can handle them.
                if (url.Trim().StartsWith("http"))
                {
                    await Launcher.OpenAsync(url);
                }
                else
                {
                    if (await Launcher.CanOpenAsync(url))
                    {
                        await Launcher.OpenAsync(url);
                    }
                    else
                    {
                        await DisplayAlert("Not Supported", "This device does not support this link.", "OK");
                    }
                }
            });
        }
    }
}

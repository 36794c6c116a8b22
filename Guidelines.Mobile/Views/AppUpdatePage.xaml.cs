/*
 * Decides at startup whether the app must download its configuration, and performs that download.
 * OnAppearing initializes the SQLite service and loads any stored app config. If one exists and
 * the page was not opened as an update, it goes straight to MainPage. Otherwise PerformUpdate
 * fetches the config, guidelines and categories from the API, prepares each guideline's HTML,
 * saves everything and replaces the main page. If the call does not succeed, a Retry button reruns
 * PerformUpdate, and for updates a second button returns to MainPage.
 */
using Guidelines.Models.Enums;
using Guidelines.Models.Interfaces;
using Guidelines.Models.Models.App;
using Guidelines.Models.Services;
using Newtonsoft.Json;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Guidelines.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppUpdatePage : ContentPage
    {

        private AppConfig _appConfig;

        /// <summary>
        /// True when the page is opened to refresh existing data rather than for a first load; it
        /// forces the download and enables the return-home button on failure.
        /// </summary>
        private bool _isUpdate;

        public AppUpdatePage(bool isUpdate = false)
        {

            _isUpdate = isUpdate;

            InitializeComponent();

            // Both buttons stay hidden until a download does not succeed.
            ButtonRetry.IsVisible = false;
            ButtonBackToHome.IsVisible = false;

        }

        protected async override void OnAppearing()
        {

            base.OnAppearing();

            // Check latest app config, compared with version in app dbs

            await DependencyService.Get<ISqliteService>().InitializeAsync();

            _appConfig = await DependencyService.Get<ISqliteService>().GetAppConfigAsync();

            if (_appConfig != null && !_isUpdate)
            {

                // Go to next page
                NavigateToNextPage(true);

                return;

            }

            // Else, we need to update
            await PerformUpdate();

        }

        public async System.Threading.Tasks.Task PerformUpdate()
        {

            ButtonRetry.IsVisible = false;

            // Do loading stuff with the API
            labelFirstLoad.Text = "App is updating. This can take a couple of minutes...";
            Spinner.IsVisible = true;

            // Do the api call

            var appUpdates = await new ApiService().GetAppConfigAsync();

            if (appUpdates.Status == ResponseStatus.Success)
            {

                // Save updates to the database
                var db = DependencyService.Get<ISqliteService>();

                _appConfig = appUpdates.Content.AppConfig;

                // The config's JSON form is stored in its own AppConfigJson field before the save.
                _appConfig.AppConfigJson = JsonConvert.SerializeObject(appUpdates.Content.AppConfig);

                await db.SaveAppConfigAsync(_appConfig);

                foreach(var guideline in appUpdates.Content.AppGuidelines)
                {

                    // Each guideline's HTML is prepared before the batch save, so stored
                    // guidelines are already processed.
                    HTMLDocumentService.PrepareGuidelineHtml(guideline);

                }

                await db.SaveAppGuidelinesAsync(appUpdates.Content.AppGuidelines);

                await db.SaveAppGuidelineCategoriesAsync(appUpdates.Content.AppGuidelineCategories);

                NavigateToNextPage(false);
                return;

            }

            ButtonRetry.IsVisible = true;

            labelFirstLoad.Text = "An error has occured. Please ensure you have reliable and external internet access and click Retry.";
            Spinner.IsVisible = false;

            if (_isUpdate)
            {

                ButtonBackToHome.IsVisible = true;

            }

        }

        private void NavigateToNextPage(bool ignoreLogin)
        {

            // Either flag leads to MainPage. For example, a first launch with no stored config
            // passes ignoreLogin false with _isUpdate false, so the user lands on LoginPage.
            if (_isUpdate | ignoreLogin)
            {

                Application.Current.MainPage = new MainPage();
                return;

            }

            Application.Current.MainPage = new LoginPage();
            
        }

        private async void ButtonRetry_Clicked(object sender, EventArgs e)
        {

            await PerformUpdate();

        }

        private void ButtonBackToHome_Clicked(object sender, EventArgs e)
        {

            Application.Current.MainPage = new MainPage();

        }
    }
}

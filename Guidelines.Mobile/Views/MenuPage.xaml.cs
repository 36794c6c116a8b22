/*
 * Builds the flyout menu each time the page appears and then shows a shortened device token as the
 * app id. The stored app config comes from the SQLite service via DependencyService and is
 * deserialized from JSON into AppConfig. The menu gets a fixed Home entry, then an optional
 * calculator-test entry gated by a secure-storage flag, then the configured home screens and more
 * screens. Each configured entry takes its icon from its screen type. GenerateMenuAsync is awaited
 * before SetPushId, so the label is set only after the menu is built.
 */
using Guidelines.Models.Interfaces;
using Guidelines.Models.Models.App;
using Guidelines.Mobile.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Guidelines.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : ContentPage
    {
        public MenuPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Being async void, any exception from the awaited calls is not returned to a caller. The
        /// menu is rebuilt on every appearance, so a newer stored config is picked up the next time
        /// the page shows.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await GenerateMenuAsync();
            await SetPushId();
        }

        /// <summary>
        /// Gets whether the test calculator tiles page is enabled and visible in the menu.
        /// </summary>
        async Task<bool> GetCalcTest()
        {
            bool showCalcTest;

            try
            {
                // Only the exact stored string "1" turns the entry on; a missing key yields null,
                // which compares unequal. Any exception from secure storage falls through to false
                // instead.
                showCalcTest = (await SecureStorage.GetAsync("ShowCalcTest") == "1");
            }
            catch (Exception)
            {
                showCalcTest = false;
            }

            return showCalcTest;
        }

        /// <summary>
        /// Generates the menu from the app configuration.
        /// </summary>
        public async Task GenerateMenuAsync()
        {
            // Get the latest app config and then deserialize it.
            ISqliteService sqliteService = DependencyService.Get<ISqliteService>();
            AppConfigDto appConfigDto = await sqliteService.GetAppConfigAsync();
            AppConfig appConfig = JsonConvert.DeserializeObject<AppConfig>(appConfigDto.AppConfigJson);

            List<FlyoutMenuItem> listMenuItems = new List<FlyoutMenuItem>();

            // Add in the home screen here.

            listMenuItems.Add(new FlyoutMenuItem() 
            { 
                Title = "Home", 
                IconSource = "menu_home", 
                AppConfigScreen = new AppConfigScreen() { Name = "Home", Type = "Home" } 
            });

            // If we need to add calculator tests, do so.

            if (await GetCalcTest())
            {
                // This entry uses the home icon directly rather than the type lookup. Menu order
                // is Home, optional Calculator Tests, home screens, then more screens.
                listMenuItems.Add(new FlyoutMenuItem()
                {
                    Title = "Calculator Tests",
                    IconSource = "menu_home",
                    AppConfigScreen = new AppConfigScreen() { Name = "CalculatorTests", Type = "CalculatorTests" }
                });
            }

            // Then ones defined in the config.

            foreach (AppConfigScreen appConfigHomeScreen in appConfig.AppConfigHomeScreens)
            {
                listMenuItems.Add(new FlyoutMenuItem()
                {
                    Title = appConfigHomeScreen.Name,
                    IconSource = GetIconForAppConfigScreen(appConfigHomeScreen),
                    AppConfigScreen = appConfigHomeScreen
                });
            }

            // More screens are appended after home screens with no de-duplication, so a screen
            // listed in both collections appears twice.
            foreach (AppConfigScreen appConfigMoreScreen in appConfig.AppConfigMoreScreens)
            {
                listMenuItems.Add(new FlyoutMenuItem()
                {
                    Title = appConfigMoreScreen.Name,
                    IconSource = GetIconForAppConfigScreen(appConfigMoreScreen),
                    AppConfigScreen = appConfigMoreScreen
                });
            }

            // A new list is assigned each time rather than the existing one being edited, so the
            // list view shows only this run's entries.
            listView.ItemsSource = listMenuItems;
        }

        /// <summary>
        /// Shows the app id.
        /// </summary>
        async Task SetPushId()
        {
            string cachedToken = await SecureStorage.GetAsync(Config.CachedDeviceTokenKey);

            // The token must be longer than 10 characters. A 12-character token shows its first
            // 10, while a token of exactly 10 characters gets the placeholder.
            if (cachedToken != null && cachedToken.Length > 10)
            {
                LabelAppId.Text = $"App Id: {cachedToken.Substring(0, 10)}";
            }
            else
            {
                LabelAppId.Text = $"App Id: 0000000000";
            }
        }

        /// <summary>
        /// Gets the icon for the app config screen.
        /// </summary>
        /// <returns>The icon for app config screen.</returns>
        /// <param name="appConfigScreen">App config screen.</param>
        string GetIconForAppConfigScreen(AppConfigScreen appConfigScreen)
        {
            // Matching is exact and case-sensitive, and "News Feed" includes the space. Any
            // unlisted type gets "menu_other".
            switch (appConfigScreen.Type)
            {
                case "Home":
                    return "menu_home";

                case "Guidelines":
                    return "menu_handbook";

                case "Search":
                    return "menu_search";

                case "Bookmarks":
                    return "menu_bookmark";

                case "Notes":
                    return "menu_notes";

                case "News Feed":
                    return "menu_updates";

                case "Calculators":
                    return "menu_calculator";

                case "More":
                    return "menu_more";

                case "Notifications":
                    return "menu_notification";

                default:
                    return "menu_other";
            }
        }
    }
}

/*
 * Sets up the application at startup: it loads its XAML, registers the licence, registers the
 * SQLite service and sets its database version from the build string, gives ApiService the package
 * name, exposes itself through Instance and opens an update page. DoBack decides how a back press
 * is handled and returns false when MainPage is not a MainPage.
 */
using System;
using Guidelines.Mobile.Views;
using Guidelines.Models;
using Guidelines.Models.Interfaces;
using Guidelines.Models.Services;

using Xamarin.Forms;
using Syncfusion.Licensing;
using Xamarin.Essentials;
using Guidelines.Models.Repositories;
using Guidelines.Mobile.Services;

namespace Guidelines.Mobile
{
    public partial class App : Application
    {

        public static App Instance { get; set; }

        public App()
        {
            InitializeComponent();
            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
            DependencyService.Register<ISqliteService, SqliteService>();
            // Get only finds the service once the Register call above has run.
            DependencyService.Get<ISqliteService>().SetDatabaseVersion(AppInfo.BuildString);
            ApiService.BundleId = AppInfo.PackageName;
            Instance = this;
            MainPage = new AppUpdatePage(false);
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }

        public bool DoBack
        {
            get
            {
                if (!(MainPage is MainPage mp))
                    return false;
                if (Device.RuntimePlatform == Device.Android)
                {
                    // On Android with a single detail page that isn't HomePage, a new HomePage
                    // replaces the detail and false is returned; every other MainPage case returns
                    // true.
                    if (mp.Detail.Navigation.NavigationStack.Count == 1)
                    {
                        if (mp.Detail is NavigationPage np)
                        {
                            if (!np.CurrentPage.GetType().Equals(typeof(HomePage)))
                            {
                                mp.Detail = new NavigationPage(new HomePage());
                                return false;
                            }
                        }
                    }
                }
                return true;
            }
        }
    }
}

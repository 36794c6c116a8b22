/*
 * Shows stored push notifications, highest Id first, reading them from the local SQLite service
 * each time the page appears. On the first display per page instance, it then fetches
 * notifications from the API, saves them locally if the response is Ok, and shows the list again.
 */
using Guidelines.Models.Interfaces;
using Guidelines.Models.Services;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Guidelines.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsPage : ContentPage
    {
        /// <summary>
        /// Cleared after the first fetch, so later appearances of this page instance show only
        /// local data.
        /// </summary>
        private bool _checkRemoteData = true;

        public NotificationsPage()
        {
            InitializeComponent();

            Title = "Notifcations";
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await DisplayList();
        }

        private async System.Threading.Tasks.Task GetRemoteData()
        {
            var apiService = new ApiService();
            var response = await apiService.GetAppNotifcationsAsync();

            if (response.Status == Guidelines.Models.Enums.ResponseStatus.Ok)
            {
                await DependencyService.Get<ISqliteService>().SaveAppPushNotifications(response.Content);
            }
            // Cleared even if the fetch fails, because the DisplayList call below would otherwise
            // fetch again and recurse.
            _checkRemoteData = false;
            await DisplayList();
        }

        private async System.Threading.Tasks.Task DisplayList()
        {
            var appPushNotifications = await DependencyService.Get<ISqliteService>().GetAppPushNotifications();
            var orderedNotifications = appPushNotifications.OrderByDescending(x => x.Id).ToList();
            ItemsListView.ItemsSource = orderedNotifications;

            if (_checkRemoteData)
            {
                await GetRemoteData();
            }
        }
    }
}

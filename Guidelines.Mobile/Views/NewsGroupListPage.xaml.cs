/*
 * Shows a list of news groups and opens the selected one. Each time the page appears, the locally
 * stored groups are bound to the list view at once. On the first appearance it also fetches groups
 * from the remote API, keeps only those whose titles are in a fixed set, saves them locally and
 * shows the list again. DisplayList and GetRemoteData call each other, and _checkRemoteData stops
 * this after one remote fetch. Selecting a row pushes a NewsListPage for that group and clears the
 * selection.
 */
using Guidelines.Models.Interfaces;
using Guidelines.Models.Models.App;
using Guidelines.Models.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Guidelines.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsGroupListPage : ContentPage
    {
        /// <summary>
        /// Starts true so the first DisplayList call triggers a remote fetch. Nothing sets it back
        /// to true, so later appearances of this page instance show local data only.
        /// </summary>
        private bool _checkRemoteData = true;

        public NewsGroupListPage()
        {
            InitializeComponent();
            Title = "Medicines Updates";
            NavigationPage.SetBackButtonTitle(this, "");

            ItemsListView.SelectionChanged += ItemsListView_SelectionChanged;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            await DisplayList();
        }

        private async System.Threading.Tasks.Task GetRemoteData()
        {
            var appConfig = await DependencyService.Get<ISqliteService>().GetAppConfigAsync();

            // Get the news group titles
            var apiService = new ApiService();
            var appNewsGroupsResponse = await apiService.GetAppNewsGroupsAsync(appConfig.BaseNewsApiUrl);
            if(appNewsGroupsResponse.Status == Guidelines.Models.Enums.ResponseStatus.Success)
            {
                var remoteNewsGroups = appNewsGroupsResponse.Content;

                // Get the groups we want
                var groupWantedTitles = new List<string>();

                groupWantedTitles.Add("Medicines Update");
                groupWantedTitles.Add("Formulary Update");

                var groupWanted = new List<AppNewsGroup>
                {
                };

                // Looping over the wanted titles rather than the remote list makes the saved list
                // follow this order. It also takes at most one group per title (the first match)
                // and skips titles the server did not return.
                foreach(var item in groupWantedTitles)
                {
                    var remoteNews = remoteNewsGroups.FirstOrDefault(x => x.Title.Equals(item));
                    if(remoteNews != null)
                    {
                        groupWanted.Add(remoteNews);
                    }
                }

                await DependencyService.Get<ISqliteService>().SaveAppNewsGroups(groupWanted);
            }

            // This is cleared outside the success branch, so a failed response also ends the
            // fetch. Without it, the DisplayList call below would call GetRemoteData again without
            // end.
            _checkRemoteData = false;
            await DisplayList();
        }


        private async System.Threading.Tasks.Task DisplayList()
        {
            // Get local data to display
            var localNewsGroups = (await DependencyService.Get<ISqliteService>().GetAppNewsGroups()).ToList();
            ItemsListView.ItemsSource = localNewsGroups;

            // Local data is bound before the network call, so the list shows whatever is stored
            // while the fetch runs.
            if (_checkRemoteData) {
                await GetRemoteData();
            }
        }

        async void ItemsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting SelectedItem to null after navigating raises this event again with no
            // selection. This return stops a second page from being pushed.
            if (ItemsListView.SelectedItem == null)
                return;

            var newsList = new NewsListPage(e.CurrentSelection[0] as AppNewsGroup);
            await Navigation.PushAsync(newsList, true);

            // Un-select the row.
            ItemsListView.SelectedItem = null;
        }
    }
}

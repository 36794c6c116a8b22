/*
 * Shows the news items of one group, read from the local SQLite store and sorted newest first.
 * Each time the page appears it shows the stored items again. On the first pass it also fetches
 * the group's items from the news API, saves them on an Ok response, and shows the list again.
 * Selecting an item opens it on its own page.
 */
using Guidelines.Models.Enums;
using Guidelines.Models.Interfaces;
using Guidelines.Models.Models.App;
using Guidelines.Models.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Guidelines.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsListPage : ContentPage
    {
        AppNewsGroup _appNewsGroup = null;

        /// <summary>
        /// Cleared after the first fetch whatever its status, so later appearances only reread the
        /// local store.
        /// </summary>
        bool _checkRemoteData = true;

        public NewsListPage(AppNewsGroup appNewsGroup)
        {
            InitializeComponent();

            _appNewsGroup = appNewsGroup;

            Title = _appNewsGroup.Title;

            ItemsListView.SelectionChanged += ItemsListView_SelectionChanged;

            NavigationPage.SetBackButtonTitle(this, string.Empty);
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            await DisplayList();
        }

        async Task GetRemoteData()
        {
            var appConfig = await DependencyService.Get<ISqliteService>().GetAppConfigAsync();

            var response = await new ApiService().GetAppNewsItemsAsync(appConfig.BaseNewsApiUrl, _appNewsGroup.Id);
            if (response.Status==ResponseStatus.Ok)
            {
                await DependencyService.Get<ISqliteService>().SaveAppNewsItems(response.Content, _appNewsGroup.Id);
            }

            // Clearing this before the second DisplayList call stops that call from fetching
            // again, which would otherwise recurse without end.
            _checkRemoteData = false;
            await DisplayList();
        }

        async Task DisplayList()
        {
            var list = (await DependencyService.Get<ISqliteService>().GetAppNewsItems(_appNewsGroup.Id)).OrderByDescending(x => x.DateTimePublished).ToList();
            ItemsListView.ItemsSource = list;
            
            if (_checkRemoteData)
            { 
                await GetRemoteData();
            }
        }

        async void ItemsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ItemsListView.SelectedItem==null)
            {
                return;
            }
            var item = e.CurrentSelection[0] as AppNewsItem;
            var newsItemPage = new NewsItemPage(item);
            await Navigation.PushAsync(newsItemPage);

            // Clearing the selection lets the same item be tapped again; it raises
            // SelectionChanged once more, which the null check above ignores.
            ItemsListView.SelectedItem = null;
        }
    }
}

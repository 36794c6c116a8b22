/*
 * Lets the user filter visible guidelines by text and open one. Entry_Completed stores the entry
 * text in _searchText and calls Search, which loads every guideline from the SQLite service, keeps
 * visible ones whose name or content contains the text, orders them by Order and binds them to the
 * list.
 */
using Guidelines.Models.Interfaces;
using Guidelines.Models.Models.App;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Guidelines.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchPage : ContentPage
    {
        /// <summary>
        /// Shared between Entry_Completed and Search; null means no text filter.
        /// </summary>
        private string _searchText = string.Empty;

        public SearchPage()
        {
            InitializeComponent();
            Title = "Search Guidelines";

            ItemsListView.SelectionChanged += ItemsListView_SelectionChanged;
        }

        private async void Entry_Completed(object sender, EventArgs e)
        {
            if (sender != null && ((Entry)sender).Text != null)
            {
                _searchText = ((Entry)sender).Text;
            }
            else
            {
                _searchText = null;
            }
            await Search();
        }

        public async Task Search()
        {
            var query = _searchText;

            // Both sides are lowercased, so "Fever" matches "fever"; an empty query matches
            // everything because Contains("") is true.
            var items = (await DependencyService.Get<ISqliteService>().GetAppGuidelinesAsync())
                .Where(x => x.Visible &&
                    (query == null || x.Name.ToLower().Contains(query.ToLower())
                    || x.Content.ToLower().Contains(query.ToLower())))
                .OrderBy(x => x.Order)
                .ToList();

            ItemsListView.ItemsSource = items;
        }

        async void ItemsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns early when the selection is cleared, so no page is opened.
            if (e.CurrentSelection == null || e.CurrentSelection.Count == 0)
                return;

            GuidelinePage guidelinePage = new GuidelinePage(e.CurrentSelection[0] as AppGuideline);
            await Navigation.PushAsync(guidelinePage);
        }
    }
}

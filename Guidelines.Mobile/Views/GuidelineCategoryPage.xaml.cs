/*
 * Shows guideline categories from the SQLite service in a list sorted by Order, and opens a
 * GuidelineListPage for the tapped category. The categories load on first appearance and are kept
 * in _items.
 */
using Guidelines.Models.Interfaces;
using Guidelines.Models.Models.App;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Guidelines.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GuidelineCategoryPage : ContentPage
    {
        List<AppGuidelineCategory> _items;
        public GuidelineCategoryPage(string title)
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "");
            ItemsListView.SelectionChanged += ItemsListView_SelectionChanged;
            Title = "Therapeutics Handbook";
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // _items stays null until the first load finishes, so coming back from a pushed page
            // does not query again.
            if (_items == null)
            {
                await DisplayList();
            }
        }

        private async void ItemsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection below raises this handler again with nothing selected, and
            // this return stops that call from indexing an empty CurrentSelection.
            if (ItemsListView.SelectedItem is null)
                return;

            var selected = e.CurrentSelection[0] as AppGuidelineCategory;
            var page = new GuidelineListPage(selected);
            await Navigation.PushAsync(page);
            // Clearing the selection lets the same category be tapped again after navigating back.
            ItemsListView.SelectedItem = null;
        }

        private async System.Threading.Tasks.Task DisplayList()
        {
            var items = await DependencyService.Get<ISqliteService>().GetAppGuidelineCategoriesAsync();
            // Sorts in ascending Order, so values 3, 1, 2 are listed as 1, 2, 3.
            _items = items.OrderBy(x=> x.Order).ToList();

            ItemsListView.ItemsSource = _items;
        }
    }
}

/*
 * Lists the visible guidelines of one category and opens a detail page for the one tapped. The
 * first OnAppearing loads all guidelines from the SQLite service, filters and sorts them, and
 * caches them in _items; selecting an item pushes a GuidelinePage and then clears the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Guidelines.Models.Interfaces;
using Guidelines.Models.Models.App;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Guidelines.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GuidelineListPage : ContentPage
    {
        /// <summary>
        /// Stays null until the first load finishes; OnAppearing relies on this so the list loads
        /// only once.
        /// </summary>
        List<AppGuideline> _items;
        AppGuidelineCategory _appGuidelineCategory;

        public GuidelineListPage(AppGuidelineCategory appGuidelineCategory)
        {
            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, "");

            _appGuidelineCategory = appGuidelineCategory;

            Title = _appGuidelineCategory.Name;

            ItemsListView.SelectionChanged += ItemsListView_SelectionChanged;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (_items == null)
                await DisplayList();
        }

        private async void ItemsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection below raises SelectionChanged again with nothing selected;
            // this return stops that second call from navigating.
            if (ItemsListView.SelectedItem == null)
                return;

            var item = e.CurrentSelection[0] as AppGuideline;
            var page = new GuidelinePage(item);
            await Navigation.PushAsync(page);

            // Resetting the selection lets the same item be tapped again later.
            ItemsListView.SelectedItem = null;
        }

        private async System.Threading.Tasks.Task DisplayList()
        {
            var sqlite = DependencyService.Get<ISqliteService>();

            var all = await sqlite.GetAppGuidelinesAsync();
            // Example: items in this category with Order 3, 1, 2 show as 1, 2, 3, and items that
            // are not Visible are dropped.
            _items = all.Where(x => x.AppCategoryId == _appGuidelineCategory.Id && x.Visible).OrderBy(x => x.Order).ToList();

            ItemsListView.ItemsSource = _items;
        }
    }
}

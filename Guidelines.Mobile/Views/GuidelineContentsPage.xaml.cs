/*
 * Shows the given guideline menu items in a modal list. Picking an item passes it to the caller's
 * callback and then closes the modal. Cancel closes the modal without calling the callback.
 */
using System;
using System.Collections.Generic;
using Guidelines.Models.Models.App;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Guidelines.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GuidelineContentsPage : ContentPage
    {
        private List<AppGuidelineMenuItem> _appGuidelineMenuItems;
        private Action<AppGuidelineMenuItem> _menuItemSelected;

        public GuidelineContentsPage(List<AppGuidelineMenuItem> appGuidelineMenuItems,
            Action<AppGuidelineMenuItem> menuItemSelected)
        {
            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, "");

            _appGuidelineMenuItems = appGuidelineMenuItems;
            _menuItemSelected = menuItemSelected;

            Title = "Contents";

            // Subscribed once here, so each selection change runs the handler a single time.
            ItemsListView.SelectionChanged += ItemsListView_SelectionChanged;
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            DisplayList();
        }

        private async void ItemsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Uses the first selected entry. The callback runs before the pop, so the caller acts
            // while this page is still shown.
            var contentItem = e.CurrentSelection[0] as AppGuidelineMenuItem;

            _menuItemSelected(contentItem);

            await Navigation.PopModalAsync();
        }

        private void DisplayList()
        {
            // Rebinds the same list instance each time the page appears.
            ItemsListView.ItemsSource = _appGuidelineMenuItems;
        }

        private async void ToolbarItemCancel_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}

/*
 * Lists the guidelines saved as favourites, reloading them on each appearance, and opens a
 * guideline's page when one is tapped. Selection is cleared after navigating so the same row can
 * be tapped again.
 */
using Guidelines.Models.Interfaces;
using Guidelines.Models.Models.App;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Guidelines.Mobile.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BookmarksPage : ContentPage
	{
		public BookmarksPage()
		{
			InitializeComponent();
			NavigationPage.SetBackButtonTitle(this, "");

			Title = "Bookmarks";
			ItemsListView.SelectionChanged += ItemsListView_SelectionChanged;
		}

		protected async override void OnAppearing()
		{
			base.OnAppearing();
			// Reloading here, not in the constructor, picks up favourites changed while another
			// page was shown.
			await DisplayList();
		}

		private async void ItemsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Clearing the selection below raises SelectionChanged again with nothing selected;
			// this check ends that call.
			if (ItemsListView.SelectedItem == null)
				return;

			GuidelinePage page = new GuidelinePage(e.CurrentSelection[0] as AppGuideline);

			await Navigation.PushAsync(page);
			ItemsListView.SelectedItem = null;
		}

		private async System.Threading.Tasks.Task DisplayList()
		{
			var recs = await DependencyService.Get<ISqliteService>().GetAppFavourites();
			var idList = recs.Select(x => x.GuidelineId).ToList();

			// Keeps only guidelines whose Id appears among the favourites, sorted by Order; a
			// favourite Id listed twice still yields one row.
			var list = (await DependencyService.Get<ISqliteService>().GetAppGuidelinesAsync()).Where(x => idList.Contains(x.Id)).OrderBy(x => x.Order).ToList();


			ItemsListView.ItemsSource = list;
		}
	}
}

/*
 * Lists the guidelines that have at least one note, reloading the list from the SQLite service
 * each time the page appears, and opens a guideline's own page when it is tapped.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Guidelines.Models.Interfaces;
using Guidelines.Models.Models.App;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Guidelines.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotesPage : ContentPage
    {
        public NotesPage()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "");
            Title = "Notes";
            ItemsListView.SelectionChanged += ItemsListView_SelectionChanged;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Reloading here rather than once in the constructor lets the list pick up note
            // changes made after returning from a pushed page.
            await DisplayList();
        }

        async void ItemsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection below raises SelectionChanged again with nothing selected;
            // this check ends that call.
            if (ItemsListView.SelectedItem == null)
                return;

            var guidelinePage = new GuidelinePage(e.CurrentSelection[0] as AppGuideline);
            await Navigation.PushAsync(guidelinePage);
            // Clearing the selection lets the same row be tapped again later.
            ItemsListView.SelectedItem = null;
        }

        async Task DisplayList()
        {
            var NoteList = await DependencyService.Get<ISqliteService>().GetAppNotes();
            List<int> idList = NoteList.Select(x => x.GuidelineId).ToList();
            // Filtering the guideline list, not the notes, gives each guideline once: notes with
            // GuidelineId 3, 3 and 7 yield guidelines 3 and 7 only, ordered by Order.
            var guidelineList = (await DependencyService.Get<ISqliteService>().GetAppGuidelinesAsync()).Where(x=>idList.Contains(x.Id)).OrderBy(x=>x.Order).ToList();
            ItemsListView.ItemsSource = guidelineList;
        }
    }
}

/*
 * Shows a modal editor for the one note attached to a guideline, loading it from the SQLite
 * service each time the page appears and saving, deleting or emailing it from toolbar buttons.
 * _appNote holds the loaded row, or null until a first save creates one, and decides whether a
 * save updates or inserts. _initialNotes keeps the last loaded or saved text so closing can detect
 * unsaved edits. The caller's callback gets true after each save and false after a delete.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Guidelines.Models.Interfaces;
using Guidelines.Models.Models.App;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Guidelines.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GuidelineNotePage : ContentPage
    {
        private AppGuideline _appGuideline;

        private AppNote _appNote;

        private readonly Action<bool> _saveNoteCallback = null;

        /// <summary>
        /// Baseline for the unsaved-change check; it starts empty so any non-blank text typed into
        /// a brand-new note counts as a change.
        /// </summary>
        private string _initialNotes = string.Empty;

        public GuidelineNotePage(AppGuideline appGuideline, Action<bool> saveNoteCallback)
        {
            _saveNoteCallback = saveNoteCallback;
            _appGuideline = appGuideline;
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await LoadNote();
        }

        private async Task LoadNote()
        {
            var appNotes = await DependencyService.Get<ISqliteService>().GetAppNotes();
            // Takes the first stored note whose GuidelineId matches; if none exists the field
            // stays null and the editor is left as is, so the next save inserts a new row.
            _appNote = appNotes.FirstOrDefault(x => x.GuidelineId == _appGuideline.Id);
            if (_appNote != null)
            {
                _initialNotes = _appNote.Note;
                EditorNotes.Text = _appNote.Note;
            }
        }

        /// <summary>
        /// An update reuses the loaded row, while an insert builds a row from the guideline's Id
        /// and Name; ignorePrompts skips the confirmation alert when saving on the way out.
        /// </summary>
        private async Task SaveNote(bool ignorePrompts = false)
        {
            if (_appNote != null) //Update Note
            {
                _appNote.Note = EditorNotes.Text;
                await DependencyService.Get<ISqliteService>().SaveAppNote(_appNote);
                _initialNotes = EditorNotes.Text;
            }
            else //Save new Note
            {
                _appNote = new AppNote()
                {
                    GuidelineId = _appGuideline.Id,
                    Name = _appGuideline.Name,
                    Note = EditorNotes.Text.Trim()
                };
                await DependencyService.Get<ISqliteService>().SaveAppNote(_appNote);
                _initialNotes = EditorNotes.Text;
            }

            _saveNoteCallback(true);

            if (!ignorePrompts)
                await DisplayAlert("Notes", "Note has been saved", "OK");
        }

        private async Task DeleteNote()
        {
            var response = await DisplayAlert("Delete Notes", "Are you sure you wish to delete this Note?", "Yes", "No");
            if (response)
            {
                await DependencyService.Get<ISqliteService>().DeleteAppNote(_appNote);
                _saveNoteCallback(false);
                await Navigation.PopModalAsync();
            }
        }

        private async Task EmailNote()
        {
            var appConfig = await DependencyService.Get<ISqliteService>().GetAppConfigAsync();
            // The stored config row carries its settings as JSON in AppConfigJson, so the row is
            // replaced by the deserialized object to reach BasePublicUrl.
            appConfig = JsonConvert.DeserializeObject<AppConfig>(appConfig.AppConfigJson);
            var subject = $"Note for Guideline {_appGuideline.Name}";
            var body = new StringBuilder(_appGuideline.Title + Environment.NewLine + Environment.NewLine);
            body.Append(EditorNotes.Text + Environment.NewLine + Environment.NewLine);
            // Ends the body with a link to the guideline; for example, Id 42 gives BasePublicUrl
            // followed by /api/guideline/app/42.
            body.Append($"{appConfig.BasePublicUrl}/api/guideline/app/{_appGuideline.Id}");
            await SendEmail(subject, body.ToString());
        }
        public async Task SendEmail(string subject, string body)
        {
            try
            {
                await Email.ComposeAsync(new EmailMessage
                {
                    Subject = subject,
                    Body = body,
                });
            }
            catch (Exception e)
            {
                // Any exception from opening the mail composer is shown as this one generic alert
                // and not rethrown.
                await DisplayAlert("Cannot Send Email", "This device will not allow the sending of emails from this app", "OK");
            }
        }

        public async Task CancelScreen()
        {
            // Both sides are trimmed, so edits that only add or remove leading or trailing spaces
            // or newlines close without a prompt.
            if (_initialNotes.Trim() != EditorNotes.Text.Trim())
            {

                var response = await DisplayAlert("Save Note", "You have unsaved changes. Would you like to save this note before closing this screen?", "Yes", "No");
                if (response)
                    await SaveNote(true);
            }

            // Runs whether the user saved, declined or had no changes, so the screen closes in
            // every case.
            await Navigation.PopModalAsync();
        }

        private async void ToolbarItemCancel_Clicked(object sender, EventArgs e)
        {
            await CancelScreen();
        }

        private async void ToolbarItemSave_Clicked(object sender, EventArgs e)
        {
            await SaveNote();
        }

        private async void ToolbarItemDelete_Clicked(object sender, EventArgs e)
        {
            await DeleteNote();
        }

        private async void ToolbarItemEmail_Clicked(object sender, EventArgs e)
        {
            await EmailNote();
        }
    }
}

/*
 * Shows a login screen that checks the entered username and password against the app configuration
 * from the SQLite service, and on a match replaces the application's main page. A password ending
 * in "calctest" first sets a "ShowCalcTest" flag in secure storage and has that text removed
 * before the comparison. Any other password clears the flag. The button handler runs the whole
 * sequence.
 */
using Guidelines.Models.Interfaces;
using Guidelines.Models.Models.App;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Guidelines.Mobile.Views
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private async Task Login()
        {
            AppConfig appConfig = await DependencyService.Get<ISqliteService>().GetAppConfigAsync();
            if (EntryPassword.Text != null && EntryPassword.Text.EndsWith("calctest"))
            {
                await SetCalcTest();
                // Replace strips every occurrence, so "abccalctest" compares as "abc". The flag
                // stays set even if the login then fails.
                EntryPassword.Text = EntryPassword.Text.Replace("calctest", "");
            } else
            {
                RemoveCalcTest();
            }

            // Only the stored values are trimmed, so an entered "admin " will not match a stored
            // "admin".
            if (appConfig.AppUsername.Trim() == EntryUsername.Text && appConfig.AppPassword.Trim() == EntryPassword.Text)
            {
                // Swapping MainPage removes the login page instead of pushing onto a navigation
                // stack.
                Application.Current.MainPage = new MainPage();
            }
            else
            {
                await DisplayAlert("Login Failed", "Username and / or password are incorrect", "OK");
            }
        }

        private async Task SetCalcTest()
        {
            // Storage errors are ignored, so the login continues either way.
            try
            {
                await Xamarin.Essentials.SecureStorage.SetAsync("ShowCalcTest", "1");
            } catch(Exception)
            {
            }
        }

        private void RemoveCalcTest()
        {
            try
            {
                Xamarin.Essentials.SecureStorage.Remove("ShowCalcTest");
            }
            catch (Exception)
            {
            }
        }

        private async void LoginButton_Clicked(object sender, EventArgs e)
        {
            await Login();
        }
    }
}

/*
 * Menu selections drive the flyout's detail pane: an item carrying a screen config is turned into
 * a page by ScreenService and wrapped in a new NavigationPage. "Url" items also open their link
 * through the Xamarin.Essentials Launcher, and still replace the detail page afterward.
 */
using System;

using Xamarin.Forms;
using Xamarin.Essentials;

using Guidelines.Mobile.Models;
using Guidelines.Mobile.Services;

namespace Guidelines.Mobile.Views
{
	public partial class MainPage : FlyoutPage
	{
        public MainPage()
		{
			InitializeComponent();
            // menuPage exists only after InitializeComponent builds the XAML, so the handler is
            // attached here.
            menuPage.listView.ItemSelected += OnItemSelected;
		}

        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as FlyoutMenuItem;

            if (item != null && item.AppConfigScreen != null)
            {
                if (item.AppConfigScreen.Type.Equals("Url"))
                {
                    LaunchUrl(item.AppConfigScreen.TextContent);
                }

                ContentPage page = ScreenService.GetScreenFromType(item.AppConfigScreen);
                                                                  
                Detail = new NavigationPage(page); 

                // ListView raises ItemSelected only when the selection changes, so clearing it
                // lets the same item be chosen again.
                menuPage.listView.SelectedItem = null;
                IsPresented = false;
            }
        }

        void LaunchUrl(string url)
        {
            MainThread.BeginInvokeOnMainThread(async() => {
                // Links starting with "http" open directly; other schemes are checked with
                // CanOpenAsync first, and an alert is shown if the device cannot handle them.
                if (url.Trim().StartsWith("http"))
                {
                    await Launcher.OpenAsync(url);
                }
                else
                {
                    if (await Launcher.CanOpenAsync(url))
                    {
                        await Launcher.OpenAsync(url);
                    }
                    else
                    {
                        await DisplayAlert("Not Supported", "This device does not support this link.", "OK");
                    }
                }
            });
        }
    }
}

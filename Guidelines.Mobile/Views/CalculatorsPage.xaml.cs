/*
 * Shows a fixed list of three calculators and opens the matching input page when one is selected.
 * The list is rebuilt every time the page appears. After navigating, the selection is cleared so
 * the same item can be tapped again. Clearing it raises the selection event a second time, which
 * the null guard absorbs.
 */
using System.Collections.Generic;
using Guidelines.Models.Models.App;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Guidelines.Models.Enums;

namespace Guidelines.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalculatorsPage : ContentPage
    {
        public CalculatorsPage()
        {
            Title = "Calculators";

            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "");

            // Subscribed once in the constructor, so re-appearing does not attach the handler
            // again.
            ItemsListView.SelectionChanged += ItemsListView_SelectionChanged;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, including returning from a pushed calculator page, so the
            // list gets fresh item instances each time.
            DisplayList();
        }

        private void DisplayList()
        {
            var list = new List<AppCalulator>();

            list.Add(new AppCalulator
            {
                Title = "Creatinine Clearance",
                SubTitle = "Calculator for adult patients",
                ColourCode = "#035EF6",
                CalculatorType = CalculatorType.Creatinine
            });
            list.Add(new AppCalulator
            {
                Title = "Gentamicin (CYROLIO) Dose",
                SubTitle = "Calculator for adult patients",
                ColourCode = "#FF0046",
                CalculatorType = CalculatorType.Gentamicin
            });
            list.Add(new AppCalulator
            {
                Title = "Vancomycin (CYROLIO) Dose",
                SubTitle = "Calculator for adult patients",
                ColourCode = "#00B65B",
                CalculatorType = CalculatorType.Vancomycin
            });

            ItemsListView.ItemsSource = list;
        }

        async void ItemsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Also runs after the selection is cleared below, which raises this event again with
            // nothing selected; returning here stops that second call from navigating.
            if (ItemsListView.SelectedItem == null)
            {
                return;
            }

            var calc = e.CurrentSelection[0] as AppCalulator;

            // A type matching none of these branches opens no page, but the selection is still
            // cleared.
            if (calc.CalculatorType == CalculatorType.Creatinine)
            {
                var nextPage = new CreatinineCalulatorInputPage();
                await Navigation.PushAsync(nextPage, true);
            }
            else if (calc.CalculatorType == CalculatorType.Gentamicin)
            {
                var nextPage = new GentamicinCalculatorInputPage();
                await Navigation.PushAsync(nextPage, true);
            }
            else if (calc.CalculatorType == CalculatorType.Vancomycin)
            {
                var nextPage = new VancomycinCalculatorInputPage();
                await Navigation.PushAsync(nextPage, true);
            }

            // Without clearing the selection, tapping the same calculator after coming back would
            // not raise a new selection change.
            ItemsListView.SelectedItem = null;
        }
    }
}

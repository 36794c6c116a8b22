/*
 * Displays vancomycin dosing results by running the given calculator once in the constructor and
 * copying its outputs into labels defined in the page's XAML.
 */
using Guidelines.Models.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Guidelines.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VancomycinCalculatorResultsPage : ContentPage
    {
        readonly Calculator _calculator;

        public VancomycinCalculatorResultsPage(Calculator calculator)
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "");
            _calculator = calculator;
            // Runs before any label is filled, because the dose fields are read from the
            // calculator only after this call.
            _calculator.CalculateVancomycin();
            DoseLoading.Text = _calculator.DoseLoading;
            DoseMode.Text = _calculator.DoseMode;
            DoseTimeAfterLoading.Text = _calculator.DoseTimeAfterLoading;
            DoseMaintenance.Text = _calculator.DoseMaintenance;
            DoseInterval.Text = _calculator.DoseInterval;
            DoseDuration.Text = _calculator.DoseDuration;
            // These fields are converted with ToString, so any rounding or units come from their
            // own types, not from this page.
            IdealBodyWeight.Text = _calculator.IdealBodyWeight.ToString();
            Height.Text = _calculator.Height.ToString();
            DisplayWeight.Text = _calculator.DisplayWeight.ToString();
            CreateinineCL.Text = _calculator.CreateinineCL.ToString();
        }
    }
}

/*
 * Shows calculation results: the constructor runs the calculation on the given Calculator, then
 * copies four of its values as text into named page elements.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Guidelines.Models.Models;

namespace Guidelines.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreatinineCalulatorResultsPage : ContentPage
    {
        Calculator _calculator;

        public CreatinineCalulatorResultsPage(Calculator calculator)
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "");

            _calculator = calculator;
            // Runs before the four reads below so they show values computed by this call.
            _calculator.CalculateGentamicin();

            CreateinineCL.Text = _calculator.CreateinineCL.ToString();
            DisplayWeight.Text = _calculator.DisplayWeight.ToString();
            Weight.Text = _calculator.Weight.ToString();
            IdealBodyWeight.Text = _calculator.IdealBodyWeight.ToString();
        }
    }
}

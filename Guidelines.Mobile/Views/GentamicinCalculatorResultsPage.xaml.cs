/*
 * Displays gentamicin results by running the passed-in calculator once in the constructor and
 * copying its outputs into the page's labels.
 */
using Guidelines.Models.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Guidelines.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GentamicinCalculatorResultsPage : ContentPage
    {
        Calculator _calculator;

        public GentamicinCalculatorResultsPage(Calculator calculator)
        {
            InitializeComponent();
            
            NavigationPage.SetBackButtonTitle(this, "");

            _calculator = calculator;

            // This must run before the label assignments below, since those read the values this
            // calculation produces.
            _calculator.CalculateGentamicin();

            DoseNote.Text = _calculator.DoseNote;
            DoseNoteFrequency.Text = _calculator.DoseNoteFrequency;
            // ToString() formats numbers with the current culture.
            IdealBodyWeight.Text = _calculator.IdealBodyWeight.ToString();
            Height.Text = _calculator.Height.ToString();
            DisplayWeight.Text = _calculator.DisplayWeight.ToString();
            CreateinineCL.Text = _calculator.CreateinineCL.ToString();
        }
    }
}

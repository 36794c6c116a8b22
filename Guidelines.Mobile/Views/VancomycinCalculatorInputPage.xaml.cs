/*
 * Collects age, weight, height, creatinine, gender and infusion type for a vancomycin calculation
 * and opens a results page with them. Each numeric box's change handler passes the box and its
 * layout to a helper with a range for that field, then calls ValidateCalculator.
 * ValidateCalculator re-reads every control into the public fields and builds a Calculator. It
 * enables the calculate button only when all four numbers are positive and the Calculator reports
 * valid. Tapping the button validates again, asks the user to confirm, and pushes a results page
 * holding a fresh Calculator.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Guidelines.Mobile.Helpers;
using Guidelines.Models.Models;

namespace Guidelines.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VancomycinCalculatorInputPage : ContentPage
    {
        private Calculator _calculator;
        public string _gender = "F";
        
        /// <summary>
        /// The -1 values mark numbers not read yet; ValidateCalculator overwrites them, and a
        /// failed parse leaves 0, which also fails the positive check.
        /// </summary>
        public double _age = -1;
        public double _weight = -1;
        public double _height = -1;
        public double _creatinine = -1;
        public int _infusionType = 0; //Intermittent 0 and Continuous 1
        
        public bool _inputValid = false;

        public VancomycinCalculatorInputPage()
        {
            InitializeComponent();

            // Sets an empty title for the back button shown on pages pushed from this one.
            NavigationPage.SetBackButtonTitle(this, "");

            ButtonCalculate.Clicked += ButtonCalculate_Clicked;
        }
        
        private async void ButtonCalculate_Clicked(object sender, EventArgs e)
        {
            await Calculate();
        }

        private void InputAge_ValueChanged(object sender, Syncfusion.SfNumericTextBox.XForms.ValueEventArgs e)
        {
            // The helper gets the box, its layout, a label and the accepted range (16 to 110 for
            // age); ValidateCalculator then re-parses every box, so _age ends up holding that
            // parse result rather than the helper's out value.
            UIControlHelpers.ParseNumericTextBox(InputAge, InputAgeLayout, "Age", 16, 110, out _age);
            ValidateCalculator();
        }

        private void InputWeight_ValueChanged(object sender, Syncfusion.SfNumericTextBox.XForms.ValueEventArgs e)
        {
            UIControlHelpers.ParseNumericTextBox(InputWeight, InputWeightLayout, "Weight", 30, 300, out _weight);
            ValidateCalculator();
        }

        private void InputHeight_ValueChanged(object sender, Syncfusion.SfNumericTextBox.XForms.ValueEventArgs e)
        {
            UIControlHelpers.ParseNumericTextBox(InputHeight, InputHeightLayout, "Height", 110, 214, out _height);
            ValidateCalculator();
        }

        private void InputCreatinine_ValueChanged(object sender, Syncfusion.SfNumericTextBox.XForms.ValueEventArgs e)
        {
            UIControlHelpers.ParseNumericTextBox(InputCreatinine, InputCreatinineLayout, "Creatinine", 20, 800, out _creatinine);
            ValidateCalculator();
        }

        private void Gender_SelectionChanged(object sender, Syncfusion.XForms.Buttons.SelectionChangedEventArgs e)
        {
            // Index 0 is male and any other index is female; these selection handlers do not
            // revalidate, but ValidateCalculator re-reads both selections itself.
            _gender = e.Index == 0 ? "M" : "F";
        }

        private void InfusionType_SelectionChanged(object sender, Syncfusion.XForms.Buttons.SelectionChangedEventArgs e)
        {
            _infusionType = e.Index;
        }

        public void ValidateCalculator()
        {
            _gender = InputGender.SelectedIndex == 0 ? "M" : "F";
            _infusionType = InfusionType.SelectedIndex;

            // A null Value gives a null string, so TryParse fails and sets the field to 0; for
            // example, an empty weight box leaves _weight at 0 and the button disabled.
            double.TryParse(InputAge.Value?.ToString(), out _age);
            double.TryParse(InputWeight.Value?.ToString(), out _weight);
            double.TryParse(InputHeight.Value?.ToString(), out _height);
            double.TryParse(InputCreatinine.Value?.ToString(), out _creatinine);
            
            if (_age > 0 && _height > 0 && _weight > 0 && _creatinine > 0)
            {
                _calculator = new Calculator
                {
                    Age = _age,
                    Height = _height,
                    Weight = _weight,
                    Creatinine = _creatinine,
                    Gender = _gender,
                    InfusionType = _infusionType
                };
                // Positive numbers alone are not enough; the Calculator's own IsValid decides the
                // final state.
                _inputValid = _calculator.IsValid();
            }
            else
            {
                _inputValid = false;
            }
            ButtonCalculate.IsEnabled = _inputValid;
            // An invalid form both disables the button and dims it to 30% opacity.
            ButtonCalculate.Opacity = _inputValid ? 1 : 0.3;
        }

        private async Task Calculate()
        {
            // Revalidating from the controls picks up gender or infusion type changes, whose
            // handlers skip validation.
            ValidateCalculator();

            if (_inputValid)
            {
                if (await Application.Current.MainPage.DisplayAlert("Confirm Data", "Are you sure all entered data is correct", "Yes", "No"))
                {
                    // A new Calculator is built from the fields just refreshed, and that instance
                    // is handed to the results page.
                    _calculator = new Calculator
                    {
                        Age = _age,
                        Height = _height,
                        Weight = _weight,
                        Creatinine = _creatinine,
                        Gender = _gender,
                        InfusionType = _infusionType
                    };

                    var calculatorResultsPage = new VancomycinCalculatorResultsPage(_calculator);
                    await Navigation.PushAsync(calculatorResultsPage);
                }
            }
        }
    }
}

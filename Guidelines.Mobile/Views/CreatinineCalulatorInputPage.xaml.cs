/*
 * Collects gender, age, weight, height and creatinine, and opens a results page once the entries
 * pass validation. Each numeric box's change handler passes the box, its layout, a label and a
 * min/max range to UIControlHelpers.ParseNumericTextBox, then calls ValidateCalculator.
 * ValidateCalculator rereads every control, builds a Calculator and enables the Calculate button
 * only when Calculator.IsValid passes. Clicking Calculate re-validates, asks the user to confirm,
 * and pushes a results page built from a fresh Calculator.
 */
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TextInputLayout;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Guidelines.Models.Models;
using Guidelines.Mobile.Helpers;
using System;

namespace Guidelines.Mobile.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CreatinineCalulatorInputPage : ContentPage
	{
        private Calculator _calculator;
        /// <summary>
        /// Starts as -1, which fails the greater-than-zero check in ValidateCalculator until a
        /// positive value is read.
        /// </summary>
        public string _gender = "F";
        public double _age = -1;
        public double _weight = -1;
        public double _height = -1;
        public double _creatinine = -1;
        public bool _inputValid = false;

		public CreatinineCalulatorInputPage()
		{
			InitializeComponent();

			NavigationPage.SetBackButtonTitle(this, "");
			this.Title = "Creatinine";

            ButtonCalculate.Clicked += ButtonCalculate_Clicked;
		}

        private async void ButtonCalculate_Clicked(object sender, EventArgs e)
        {
            await Calculate();
        }

        private void InputAge_ValueChanged(object sender, Syncfusion.SfNumericTextBox.XForms.ValueEventArgs e)
        {
            // The age range passed here is 16 to 110; the other handlers pass their own ranges.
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

        /// <summary>
        /// Index 0 maps to "M" and any other index to "F"; ValidateCalculator reads SelectedIndex
        /// again anyway.
        /// </summary>
        private void Gender_SelectionChanged(object sender, Syncfusion.XForms.Buttons.SelectionChangedEventArgs e) => _gender = e.Index == 0 ? "M" : "F";

        public void ValidateCalculator()
        {
            _gender = InputGender.SelectedIndex == 0 ? "M" : "F";
            // An empty box gives a null string, so TryParse fails and writes 0, which fails the
            // check below. Each call overwrites the value set by the change handler.
            Double.TryParse(InputAge.Value?.ToString(), out _age);
            Double.TryParse(InputWeight.Value?.ToString(), out _weight);
            Double.TryParse(InputHeight.Value?.ToString(), out _height);
            Double.TryParse(InputCreatinine.Value?.ToString(), out _creatinine);

            // Any missing or non-positive entry skips Calculator.IsValid entirely.
            if (_age > 0 && _height > 0 && _weight > 0 && _creatinine > 0)
            {
                _calculator = new Calculator
                {
                    Age = _age,
                    Height = _height,
                    Weight = _weight,
                    Creatinine = _creatinine,
                    Gender = _gender
                };
                _inputValid = _calculator.IsValid();
            }
            else
            {
                _inputValid = false;
            }

            ButtonCalculate.IsEnabled = _inputValid;
            // Dims the disabled button to 0.3 opacity so it looks unavailable.
            ButtonCalculate.Opacity = _inputValid ? 1 : 0.3;
        }

        private async Task Calculate()
        {
            // Re-validates from the controls so the fields reflect the current inputs before
            // submitting.
            ValidateCalculator();
            if (_inputValid)
            {
                // Yes/No display alert with custom title and message
                var answer = await Application.Current.MainPage.DisplayAlert("Confirm Data", "Are you sure all entered data is correct", "Yes", "No");

                if (answer == true)
                {
                    // Builds a new Calculator from the fields just refreshed, so the results page
                    // never gets a stale instance.
                    _calculator = new Calculator
                    {
                        Age = _age,
                        Height = _height,
                        Weight = _weight,
                        Creatinine = _creatinine,
                        Gender = _gender
                    };
                    var page = new CreatinineCalulatorResultsPage(_calculator);
                    await Navigation.PushAsync(page);
                }
            }
        }
    }
}

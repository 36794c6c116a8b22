/*
 * Collects gender, age, weight, height and creatinine for a gentamicin calculation, and enables
 * the calculate button only when all four numbers are positive and a Calculator built from them
 * reports itself valid. Each numeric value-changed handler passes its box to UIControlHelpers with
 * a range, then calls ValidateCalculator, which re-reads every control into the page fields.
 * Pressing calculate validates once more, asks for confirmation, and opens a results page given a
 * new Calculator.
 */
using System;
using System.Threading.Tasks;
using Guidelines.Mobile.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Guidelines.Mobile.Convertors;
using Guidelines.Models.Models;
using Syncfusion.SfNumericTextBox.XForms;
using Syncfusion.XForms.Buttons;

namespace Guidelines.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GentamicinCalculatorInputPage : ContentPage
    {

        /// <summary>
        /// Rebuilt on each successful positivity check and again after confirmation; the results
        /// page gets the latter instance.
        /// </summary>
        Calculator _calculator;
        public bool _inputValid = false;
        public string _gender="F";
        /// <summary>
        /// -1 marks "not entered"; ValidateCalculator replaces these, and a failed TryParse yields
        /// 0, which fails the same positivity check.
        /// </summary>
        public double _age = -1;
        public double _weight = -1;
        public double _height = -1;
        public double _creatinine = -1;


        public GentamicinCalculatorInputPage()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "");
            Title = "Gentamicin";

            ButtonCalculate.Clicked += ButtonCalculate_Clicked;

        }

        async void ButtonCalculate_Clicked(object sender, EventArgs e)
        {
            await Calculate();
        }

        void InputAge_ValueChanged(System.Object sender, Syncfusion.SfNumericTextBox.XForms.ValueEventArgs e)
        {
            // Passes the control, its layout, a label and the 16–110 range to the helper; _age is
            // then overwritten by ValidateCalculator's own parse.
            UIControlHelpers.ParseNumericTextBox(InputAge, InputAgeLayout, "Age", 16, 110, out _age);
            ValidateCalculator();
        }

        void InputWeight_ValueChanged(System.Object sender, Syncfusion.SfNumericTextBox.XForms.ValueEventArgs e)
        {
            UIControlHelpers.ParseNumericTextBox(InputWeight, InputWeightLayout, "Weight", 30, 300, out _weight);
            ValidateCalculator();
        }

        void InputHeight_ValueChanged(System.Object sender, Syncfusion.SfNumericTextBox.XForms.ValueEventArgs e)
        {
            UIControlHelpers.ParseNumericTextBox(InputHeight, InputHeightLayout, "Height", 110, 214, out _height);
            ValidateCalculator();
        }

        void InputCreatinine_ValueChanged(System.Object sender, Syncfusion.SfNumericTextBox.XForms.ValueEventArgs e)
        {
            UIControlHelpers.ParseNumericTextBox(InputCreatinine, InputCreatinineLayout, "Creatinine", 20, 800, out _creatinine);
            ValidateCalculator();
        }
	
        void Gender_SelectionChanged(System.Object sender, Syncfusion.XForms.Buttons.SelectionChangedEventArgs e)
        {
            // Index 0 means "M", any other index "F"; this handler does not revalidate, but the
            // next validation reads SelectedIndex itself.
            _gender = e.Index == 0 ? "M" : "F";
        }
        
        public void  ValidateCalculator()
        {
            
            // Every control is read afresh here, so the fields do not depend on which handler ran
            // last.
            _gender = InputGender.SelectedIndex == 0 ? "M" : "F";
            double.TryParse(InputAge.Value?.ToString(), out _age);
            double.TryParse(InputWeight.Value?.ToString(), out _weight);
            double.TryParse(InputHeight.Value?.ToString(), out _height);
            double.TryParse(InputCreatinine.Value?.ToString(), out _creatinine);
            
            // An empty box parses to 0, so one blank field leaves the button disabled without
            // calling IsValid.
            if (_age > 0
                && _height > 0
                && _weight > 0
                && _creatinine > 0)
          
            {
                _calculator = new Calculator() { Age = _age, Height = _height, Weight = _weight, Creatinine = _creatinine, Gender = _gender };
                _inputValid = _calculator.IsValid();
            }
            else
            {

                _inputValid = false;
            }

            ButtonCalculate.IsEnabled = _inputValid;
            // A disabled button is also dimmed to 30% opacity.
            ButtonCalculate.Opacity = _inputValid ? 1 : 0.3;

        }

        async Task Calculate()
        {

            // Revalidates before acting so a stale _inputValid is never used.
            ValidateCalculator();

            if (_inputValid)
            {

                bool answer = await Application.Current.MainPage.DisplayAlert("Confirm Data", "Are you sure all entered data is correct", "Yes", "No");
                // Answering "No" leaves the page and its inputs unchanged.
                if (answer )
                {
                    _calculator = new Calculator() { Age = _age, Height = _height, Weight = _weight, Creatinine = _creatinine, Gender = _gender };

                    GentamicinCalculatorResultsPage resultPage = new GentamicinCalculatorResultsPage(_calculator);
                    await Navigation.PushAsync(resultPage);
                }

            }
        }

    }
}

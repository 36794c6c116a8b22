/*
 * A calculator entry: its titles, its colour code and the calculation it runs.
 */
using Guidelines.Models.Enums;

namespace Guidelines.Models.Models.App
{
    public class AppCalulator
    {
        public string Title { get; set; }
        public string SubTitle { get; set; }
        public string ColourCode { get; set; }
        public CalculatorType CalculatorType { get; set; }
    }
}

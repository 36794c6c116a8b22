using Guidelines.Models.Enums;
using Guidelines.Models.Models;

namespace Guidelines.Models.Models.App
{
    /// <summary>
    /// One of the server's calculator test cases: the inputs and the results they must give.
    /// </summary>
    public class CalculatorTestCase
    {
        public string Name { get; set; }
        public CalculatorType CalculatorType { get; set; }
        public Calculator Input { get; set; }
        public Calculator Expected { get; set; }
    }
}

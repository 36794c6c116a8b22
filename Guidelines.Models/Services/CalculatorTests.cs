/*
 * Fetches calculator test cases from the server, runs each case's Input through the matching
 * Calculator method, and compares the chosen result properties with the Expected object as text.
 * RunTests fills the two report properties, which are replaced on every run.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Guidelines.Models.Enums;
using Guidelines.Models.Models;
using Guidelines.Models.Models.App;

namespace Guidelines.Models.Services
{
    /// <summary>
    /// Runs the server's calculator test cases through Calculator and reports, as HTML, each case
    /// whose results differ from the expected ones.
    /// </summary>
    public class CalculatorTests
    {
        public string ErrorReportGent { get; private set; } = string.Empty;
        public string ErrorReportVanc { get; private set; } = string.Empty;

        /// <summary>
        /// With showPassed, the cases that pass are listed too.
        /// </summary>
        public async Task RunTests(bool showPassed)
        {
            var response = await new ApiService().GetCalculatorTestsAsync();
            // When loading fails, the message goes into the gentamicin report and the vancomycin
            // report is cleared, so results from an earlier run do not linger.
            if (response.Status != ResponseStatus.Success)
            {
                ErrorReportGent = "<p>The calculator tests could not be loaded.</p>";
                ErrorReportVanc = string.Empty;
                return;
            }

            var cases = response.Content;
            // Any type other than Vancomycin, Creatinine included, is checked against the
            // gentamicin results.
            ErrorReportGent = Report("Gentamicin", cases.Where(x => x.CalculatorType != CalculatorType.Vancomycin), showPassed, c =>
            {
                c.CalculateGentamicin();
                // The lambda runs the calculation and returns the names of the properties to
                // compare; nameof keeps them tied to Calculator's members.
                return new[] { nameof(c.IdealBodyWeight), nameof(c.DisplayWeight), nameof(c.CreateinineCL), nameof(c.DoseNote), nameof(c.DoseNoteFrequency) };
            });
            ErrorReportVanc = Report("Vancomycin", cases.Where(x => x.CalculatorType == CalculatorType.Vancomycin), showPassed, c =>
            {
                c.CalculateVancomycin();
                return new[] { nameof(c.IdealBodyWeight), nameof(c.DisplayWeight), nameof(c.CreateinineCL), nameof(c.DoseLoading), nameof(c.DoseMode),
                    nameof(c.DoseTimeAfterLoading), nameof(c.DoseMaintenance), nameof(c.DoseInterval), nameof(c.DoseDuration) };
            });
        }

        private static string Report(string title, IEnumerable<CalculatorTestCase> cases, bool showPassed, System.Func<Calculator, string[]> calculate)
        {
            var html = new StringBuilder($"<h2>{title}</h2>");
            int passed = 0, count = 0;
            foreach (var testCase in cases)
            {
                count++;
                // The calculation writes into the case's own Input object, so after a run Input
                // also holds the results.
                var calculator = testCase.Input;
                var fields = calculate(calculator);
                // A property the server left null in Expected is skipped. Comparison uses ToString
                // text, so an expected "360 mg" matches DoseNote exactly, and numbers are compared
                // as their formatted strings.
                var failures = fields
                    .Select(x => (Name: x, Expected: Value(testCase.Expected, x), Actual: Value(calculator, x)))
                    .Where(x => x.Expected != null && x.Expected != x.Actual)
                    .ToList();

                if (failures.Count == 0)
                {
                    passed++;
                    if (showPassed)
                        html.Append($"<p>{WebUtility.HtmlEncode(testCase.Name)}: passed</p>");
                    continue;
                }

                // Case names and values are HTML-encoded; the result name is not, as it always
                // comes from a property name in code.
                html.Append($"<h3>{WebUtility.HtmlEncode(testCase.Name)}</h3><table><tr><th>Result</th><th>Expected</th><th>Calculated</th></tr>");
                foreach (var failure in failures)
                    html.Append($"<tr><td>{failure.Name}</td><td>{WebUtility.HtmlEncode(failure.Expected)}</td><td>{WebUtility.HtmlEncode(failure.Actual)}</td></tr>");
                html.Append("</table>");
            }
            // The summary is written even when there are no cases, as "0 of 0".
            html.Append($"<p>{passed} of {count} {title} tests passed.</p>");
            return html.ToString();
        }

        /// <summary>
        /// Looks up the property by name through reflection and gives null when its value is null.
        /// </summary>
        private static string Value(Calculator calculator, string name) =>
            typeof(Calculator).GetProperty(name).GetValue(calculator)?.ToString();
    }
}

/*
 * Checks the Calculator model's rule bands directly, without the app. Each theory builds a patient
 * with Patient, whose defaults are 60 years, 180 cm, 80 kg, creatinine 90, male and infusion 0,
 * overriding only the fields the row is about. It then runs CalculateGentamicin or
 * CalculateVancomycin and compares the resulting properties. Doubles are compared exactly, so 77.0
 * has to match in full, not only when shown to one decimal.
 */
using Guidelines.Models.Models;
using Xunit;

namespace Guidelines.Tests
{
    /// <summary>
    /// The calculator rules of shared/calculators.md, band by band.
    /// </summary>
    public class CalculatorRuleTests
    {
        /// <summary>
        /// Named arguments let a row set only the fields it tests. Gender is passed through
        /// unchanged, so a value such as "X" reaches IsValid.
        /// </summary>
        static Calculator Patient(double age = 60, double height = 180, double weight = 80, double creatinine = 90, string gender = "M", int infusion = 0) =>
            new Calculator { Age = age, Height = height, Weight = weight, Creatinine = creatinine, Gender = gender, InfusionType = infusion };

        /// <summary>
        /// Rows give age, weight, height and creatinine, which is not Patient's age, height, weight
        /// order; the method's parameter names map one to the other. The two passing rows sit on
        /// the edges (age 16 and 110, weight 30 and 300, height 110 and 214, creatinine 20 and
        /// 800), and each failing row moves one value just outside.
        /// </summary>
        [Theory]
        [InlineData(16, 30, 110, 20, "M", true)]
        [InlineData(110, 300, 214, 800, "F", true)]
        [InlineData(15.9, 80, 180, 90, "M", false)]
        [InlineData(111, 80, 180, 90, "M", false)]
        [InlineData(60, 29, 180, 90, "M", false)]
        [InlineData(60, 301, 180, 90, "M", false)]
        [InlineData(60, 80, 109, 90, "M", false)]
        [InlineData(60, 80, 215, 90, "M", false)]
        [InlineData(60, 80, 180, 19, "M", false)]
        [InlineData(60, 80, 180, 801, "M", false)]
        [InlineData(60, 80, 180, 90, "X", false)]
        public void ValidityIsInclusiveOfEachRangeEdge(double age, double weight, double height, double creatinine, string gender, bool valid) =>
            Assert.Equal(valid, Patient(age, height, weight, creatinine, gender).IsValid());

        /// <summary>
        /// When actual weight is below ideal (50 against 52.4), the expected used weight is the
        /// actual one. When it is above (80 against 75.0), the used weight falls between the two
        /// (77.0).
        /// </summary>
        [Theory]
        [InlineData(60, 180, 80, 90, "M", 75.0, 77.0, 84)]
        [InlineData(85, 160, 50, 150, "F", 52.4, 50.0, 19)]
        [InlineData(40, 150, 60, 100, "F", 45.5, 51.3, 53)]
        [InlineData(30, 170, 70, 40, "M", 65.9, 67.5, 152)]
        public void WeightUsedAndClearance(double age, double height, double weight, double creatinine, string gender, double ibw, double used, double clearance)
        {
            var calculator = Patient(age, height, weight, creatinine, gender);
            calculator.CalculateGentamicin();
            Assert.Equal(ibw, calculator.IdealBodyWeight);
            Assert.Equal(used, calculator.DisplayWeight);
            Assert.Equal(clearance, calculator.CreateinineCL);
        }

        [Theory]
        [InlineData(30, 200, "500 mg", "24 hourly")]
        [InlineData(80, 77, "320 mg", "24 hourly")]
        [InlineData(80, 79, "320 mg", "36 hourly")]
        [InlineData(80, 118, "320 mg", "36 hourly")]
        [InlineData(80, 121, "320 mg", "48 hourly")]
        [InlineData(80, 225, "320 mg", "48 hourly")]
        [InlineData(80, 236, "320 mg", "Single dose only - seek advice before a second dose")]
        public void GentamicinDoseCapAndIntervalBands(double age, double creatinine, string dose, string interval)
        {
            // The 30-year-old weighs 200 kg so that the dose reaches the 500 mg cap. The others
            // weigh 64 kg and stay at 320 mg, while the creatinine pairs 77/79, 118/121 and
            // 225/236 sit either side of each interval change.
            var calculator = Patient(age: age, height: 180, weight: age == 30 ? 200 : 64, creatinine: creatinine);
            calculator.CalculateGentamicin();
            Assert.Equal(dose, calculator.DoseNote);
            Assert.Equal(interval, calculator.DoseNoteFrequency);
        }

        [Theory]
        [InlineData(30, "750 mg")]
        [InlineData(44.9, "1000 mg")]
        [InlineData(45, "1500 mg")]
        [InlineData(60, "2000 mg")]
        [InlineData(90, "2500 mg")]
        [InlineData(120, "3000 mg")]
        public void VancomycinLoadingByActualWeight(double weight, string loading)
        {
            // Only weight varies; 44.9 and 45 kg fall either side of the step from 1000 to 1500
            // mg.
            var calculator = Patient(weight: weight);
            calculator.CalculateVancomycin();
            Assert.Equal(loading, calculator.DoseLoading);
        }

        [Theory]
        [InlineData(800, "500", "48", "1")]
        [InlineData(400, "500", "24", "1")]
        [InlineData(290, "750", "24", "1.5")]
        [InlineData(200, "500", "12", "1")]
        [InlineData(150, "750", "12", "1.5")]
        [InlineData(120, "1000", "12", "2")]
        [InlineData(100, "1250", "12", "2.5")]
        [InlineData(75, "1500", "12", "3")]
        public void VancomycinIntermittentMaintenanceBands(double creatinine, string dose, string interval, string duration)
        {
            // A 30-year-old man of 75 kg. In every row the duration equals the dose divided by 500
            // (750 gives 1.5), and DoseTimeAfterLoading is expected to equal the interval.
            var calculator = Patient(age: 30, height: 180, weight: 75, creatinine: creatinine);
            calculator.CalculateVancomycin();
            Assert.Equal("Intermittent", calculator.DoseMode);
            Assert.Equal(dose, calculator.DoseMaintenance);
            Assert.Equal(interval, calculator.DoseInterval);
            Assert.Equal(interval, calculator.DoseTimeAfterLoading);
            Assert.Equal(duration, calculator.DoseDuration);
        }

        [Fact]
        public void VancomycinContinuousGivesTheDailyTotalOverADay()
        {
            var calculator = Patient(age: 85, height: 160, weight: 50, creatinine: 150, gender: "F", infusion: 1);
            calculator.CalculateVancomycin();
            // Tuple equality checks all five strings at once: a continuous infusion expects
            // interval and duration 24 and time after loading 0.
            Assert.Equal(("Continuous", "250", "24", "24", "0"),
                (calculator.DoseMode, calculator.DoseMaintenance, calculator.DoseInterval, calculator.DoseDuration, calculator.DoseTimeAfterLoading));
        }
    }
}

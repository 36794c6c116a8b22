/*
 * Computes adult dosing advice from patient inputs. CalculateGentamicin and CalculateVancomycin
 * each run CalculateShared first, which fills ideal weight, dosing weight and creatinine
 * clearance. They then map clearance, and for vancomycin also weight, onto fixed bands. Results go
 * into this object's own properties, mostly as text, so one instance holds both inputs and
 * outputs. IsValid checks the input ranges, but neither calculation calls it, so callers check it
 * first.
 */
using System;
using System.Globalization;

namespace Guidelines.Models.Models
{
    /// <summary>
    /// Adult creatinine clearance, gentamicin and vancomycin dosing from age, height (cm), weight
    /// (kg), serum creatinine (micromol/L) and gender ("M" or "F"). Each rounded result feeds the
    /// next step.
    /// </summary>
    public class Calculator
    {
        public double Age { get; set; }
        public double Height { get; set; }
        public double Weight { get; set; }
        public double Creatinine { get; set; }
        public string Gender { get; set; }
        /// <summary>
        /// 0 intermittent, 1 continuous.
        /// </summary>
        public int InfusionType { get; set; }

        public double IdealBodyWeight { get; set; }
        public double DisplayWeight { get; set; }
        public double CreateinineCL { get; set; }

        public string DoseNote { get; set; }
        public string DoseNoteFrequency { get; set; }

        public string DoseLoading { get; set; }
        public string DoseMode { get; set; }
        public string DoseTimeAfterLoading { get; set; }
        public string DoseMaintenance { get; set; }
        public string DoseInterval { get; set; }
        public string DoseDuration { get; set; }

        public bool IsValid()
        {
            // Every bound is inclusive, so an age of exactly 16 or 110 passes.
            return Age >= 16 && Age <= 110
                && Weight >= 30 && Weight <= 300
                && Height >= 110 && Height <= 214
                && Creatinine >= 20 && Creatinine <= 800
                && (Gender == "M" || Gender == "F");
        }

        public void CalculateGentamicin()
        {
            CalculateShared();

            // Gives 5 mg per kg of dosing weight, rounded to a multiple of 40 and capped at 500.
            // At 70 kg, 8.75 rounds to 9, giving 360 mg. At 100 kg, 12.5 rounds to 13, giving 520,
            // which the cap turns into 500 mg.
            var dose = Math.Min(500, Round(5 * DisplayWeight / 40, 0) * 40);
            DoseNote = $"{dose} mg";

            // Clearance is already a whole number, so the bands are above 60, 40 to 60, and 21 to
            // 39, with 20 or less getting a single dose.
            if (CreateinineCL > 60)
                DoseNoteFrequency = "24 hourly";
            else if (CreateinineCL >= 40)
                DoseNoteFrequency = "36 hourly";
            else if (CreateinineCL >= 21)
                DoseNoteFrequency = "48 hourly";
            else
                DoseNoteFrequency = "Single dose only - seek advice before a second dose";
        }

        public void CalculateVancomycin()
        {
            CalculateShared();

            double loading;
            // Below 35 kg the loading dose is 25 mg per kg, rounded to a multiple of 50. At 33 kg,
            // 825 / 50 = 16.5 rounds up to 17, giving 850 mg.
            if (Weight < 35) loading = Round(25 * Weight / 50, 0) * 50;
            else if (Weight < 45) loading = 1000;
            else if (Weight < 60) loading = 1500;
            else if (Weight < 90) loading = 2000;
            else if (Weight < 120) loading = 2500;
            else loading = 3000;
            DoseLoading = $"{loading} mg";

            int dose, interval;
            // The bands are checked in ascending order and the first match wins; a clearance of 60
            // gives 750 mg every 12 hours.
            if (CreateinineCL < 20) { dose = 500; interval = 48; }
            else if (CreateinineCL < 30) { dose = 500; interval = 24; }
            else if (CreateinineCL < 40) { dose = 750; interval = 24; }
            else if (CreateinineCL < 55) { dose = 500; interval = 12; }
            else if (CreateinineCL < 75) { dose = 750; interval = 12; }
            else if (CreateinineCL < 90) { dose = 1000; interval = 12; }
            else if (CreateinineCL <= 110) { dose = 1250; interval = 12; }
            else { dose = 1500; interval = 12; }

            if (InfusionType == 1)
            {
                DoseMode = "Continuous";
                // The daily total as a whole number, e.g. 750 × 24 / 12 = 1500.
                DoseMaintenance = (dose * 24 / interval).ToString();
                DoseInterval = "24";
                DoseDuration = "24";
                DoseTimeAfterLoading = "0";
            }
            else
            {
                DoseMode = "Intermittent";
                DoseMaintenance = dose.ToString();
                DoseInterval = interval.ToString();
                DoseTimeAfterLoading = interval.ToString();
                // Dose divided by 500, so 750 gives "1.5"; the invariant culture keeps a dot as
                // the decimal separator on any device locale.
                DoseDuration = (dose / 500.0).ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Ideal body weight (Devine), the weight used (actual, or adjusted above IBW) and
        /// Cockcroft-Gault creatinine clearance with a creatinine floor of 60.
        /// </summary>
        void CalculateShared()
        {
            var male = Gender == "M";
            // Inches over 60, with 0 as the floor. 180 cm is 70.87 in, which is 10.87 over, so a
            // male ideal weight is 50 + 2.3 × 10.87 = 75.0.
            var over = Math.Max(0, Height / 2.54 - 60);
            IdealBodyWeight = Round((male ? 50 : 45.5) + 2.3 * over, 1);
            // Above ideal weight, 40% of the excess is added; 100 kg against an ideal 75 gives
            // 85.0.
            DisplayWeight = Weight <= IdealBodyWeight ? Round(Weight, 1) : Round(IdealBodyWeight + 0.4 * (Weight - IdealBodyWeight), 1);
            // A creatinine below 60 counts as 60. For a male aged 60 with a dosing weight of 85
            // and creatinine 100: 80 × 85 × 1.23 / 100 = 83.64, which rounds to 84.
            CreateinineCL = Round((140 - Age) * DisplayWeight * (male ? 1.23 : 1.04) / Math.Max(60, Creatinine), 0);
        }

        /// <summary>
        /// Midpoints round away from zero, so 8.5 becomes 9; banker's rounding would give 8 and
        /// shift dose bands.
        /// </summary>
        static double Round(double value, int digits) => Math.Round(value, digits, MidpointRounding.AwayFromZero);
    }
}

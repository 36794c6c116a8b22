/*
 * Names the calculators; test cases of any type but Vancomycin run the gentamicin calculation.
 */
namespace Guidelines.Models.Enums
{
    public enum CalculatorType
    {
        Creatinine,
        Gentamicin,
        Vancomycin
    }
}

/*
 * Rejects a null value, which includes any non-string, and a lone "?" with the message "Enter your
 * formula."; every other string passes, including empty text.
 */
using System;
using System.Windows.Controls;

namespace RENTERIX.PL.Validations
{
    public class ValidationFormula : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            string aStr = value as string;

            try
            {
                if (aStr is null) { return new ValidationResult(false, "Enter your formula."); }
                if (aStr.Equals("?", StringComparison.OrdinalIgnoreCase)) { return new ValidationResult(false, "Enter your formula."); }

                return ValidationResult.ValidResult;
            }
            catch (Exception)
            {
                return new ValidationResult(false, "Enter your formula.");
            }
        }
    }
}

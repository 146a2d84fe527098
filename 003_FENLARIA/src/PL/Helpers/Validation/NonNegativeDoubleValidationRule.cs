/*
 * A WPF validation rule that accepts blank input when AllowEmpty is true, or a number of zero or
 * more parsed with the binding's culture.
 */
using System.Globalization;
using System.Windows.Controls;

namespace FENLARIA.PL.Helpers.Validation
{
    public sealed class NonNegativeDoubleValidationRule : ValidationRule
	{
		public string ErrorMessage { get; set; } = "Value must be >= 0";
		public bool AllowEmpty { get; set; } = true;

		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			string s = value?.ToString() ?? string.Empty;
			if (string.IsNullOrWhiteSpace(s))
				return AllowEmpty ? ValidationResult.ValidResult : new ValidationResult(false, ErrorMessage);

			// Float plus AllowThousands accepts input such as "1,250.5" or "1e3" under en-US. A
			// parse failure reports fixed text rather than ErrorMessage.
			if (!double.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, cultureInfo, out double result))
				return new ValidationResult(false, "Invalid number.");

			if (result < 0)
				return new ValidationResult(false, ErrorMessage);

			return ValidationResult.ValidResult;
		}
	}
}

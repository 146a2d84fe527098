/*
 * Checks a bound value as text and gives one message per failure: blank text fails as required,
 * text that parses as a double in neither culture fails as bad format, and NaN, infinity, zero or
 * negatives fail as not positive.
 */
namespace FENLARIA.BL.Validators;

using System.Globalization;
using System.Windows.Controls;

/// <summary>
/// Validates that the input is a number greater than zero.
/// </summary>
public sealed class DoubleRequiredValidationRule : ValidationRule
{
    public string RequiredMessage { get; set; } = "Field is required.";

    public string InvalidFormatMessage { get; set; } = "Numeric value required.";

    public string PositiveMessage { get; set; } = "Value must be greater than zero.";

    public override ValidationResult Validate(object? value, CultureInfo cultureInfo)
    {
        // A null value becomes empty text, so it fails the required check instead of throwing.
        var text = value?.ToString() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(text))
        {
            return new ValidationResult(false, RequiredMessage);
        }

        // The invariant culture is tried only when the given culture fails, so the first
        // successful parse decides the number.
        if (!double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, cultureInfo, out var number)
            && !double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out number))
        {
            return new ValidationResult(false, InvalidFormatMessage);
        }

        // NaN needs its own test because any comparison with NaN is false, so number <= 0 alone
        // would pass it.
        if (double.IsNaN(number) || double.IsInfinity(number) || number <= 0)
        {
            return new ValidationResult(false, PositiveMessage);
        }

        return ValidationResult.ValidResult;
    }
}

namespace FENLARIA.BL.Validators;

using System.Globalization;
using System.Windows.Controls;
using FENLARIA.DL.Helpers;

/// <summary>
/// The safe name validation.
/// </summary>
public class SafeNameValidation : BaseValidation
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SafeNameValidation"/> class.
    /// </summary>
    public SafeNameValidation()
    {
    }

    /// <summary>
    /// Validates the value using the specified culture information.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="cultureInfo">The culture information.</param>
    /// <returns>The <see cref="ValidationResult"/>.</returns>
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        var result = base.Validate(value, cultureInfo);
        if (!result.IsValid)
        {
            return base.Validate(value, cultureInfo);
        }

        // The validator is resolved from the host's services on every call.
        var nameValidator = HostApp.GetSrv<IRevitNamingValidator>();
        var valueString = value.ToString();
        var text = valueString;
        // On failure, the out parameter replaces text with the validator's own message, and that
        // message becomes the error content.
        if (nameValidator.IsValidRevitName(valueString, out text) == false)
        {
            return new ValidationResult(false, text);
        }

        return ValidationResult.ValidResult;
    }
}

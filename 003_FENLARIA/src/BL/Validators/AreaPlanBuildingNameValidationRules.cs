namespace FENLARIA.BL.Validators;

using System.Globalization;
using System.Windows.Controls;
using FENLARIA.SL;

/// <summary>
/// The area plan building name validation rules.
/// </summary>
public class AreaPlanBuildingNameValidationRules : BaseValidation
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AreaPlanBuildingNameValidationRules"/> class.
    /// </summary>
    public AreaPlanBuildingNameValidationRules()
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
        // The base rule fails on null first, so value.ToString() below never runs on null.
        var result = base.Validate(value, cultureInfo);
        if (!result.IsValid)
        {
            return base.Validate(value, cultureInfo);
        }

        // Only empty text is rejected. IsNullOrEmpty does not trim, so a whitespace-only name such
        // as "  " passes.
        if (string.IsNullOrEmpty(value.ToString()))
        {
            return new ValidationResult(false, ResourceEmbeddedSrv.Instance.GetResource("VLD_AREA_NameError_Text"));
        }

        return ValidationResult.ValidResult;
    }
}

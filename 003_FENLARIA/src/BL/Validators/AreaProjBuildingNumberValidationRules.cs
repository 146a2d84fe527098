namespace FENLARIA.BL.Validators;

using System.Globalization;
using System.Windows.Controls;
using FENLARIA.SL;

/// <summary>
/// The area proj building number validation rules.
/// </summary>
public class AreaProjBuildingNumberValidationRules : BaseValidation
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AreaProjBuildingNumberValidationRules"/> class.
    /// </summary>
    public AreaProjBuildingNumberValidationRules()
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

        // Accepts any text int.TryParse reads as a 32-bit integer, including surrounding
        // whitespace, "0" and negatives. Decimals and values above int.MaxValue are rejected.
        var isInt = int.TryParse(value.ToString(), out var resultInt);
        if (isInt == false)
        {
            return new ValidationResult(false, ResourceEmbeddedSrv.Instance.GetResource("VLD_AREA_NumberProjError_Text"));
        }

        return ValidationResult.ValidResult;
    }
}

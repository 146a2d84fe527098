namespace FENLARIA.BL.Validators;

using System.Globalization;
using System.Windows.Controls;
using FENLARIA.SL;

/// <summary>
/// The area proj building height validation rules.
/// </summary>
public class AreaProjBuildingHeightValidationRules : BaseValidation
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AreaProjBuildingHeightValidationRules"/> class.
    /// </summary>
    public AreaProjBuildingHeightValidationRules()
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

        // Only the text form is checked. It must parse as an int under the current thread culture,
        // so "12.5" or "3000000000" fail. Zero and negative whole numbers pass.
        var isInt = int.TryParse(value.ToString(), out var resultInt);
        if (isInt == false)
        {
            return new ValidationResult(false, ResourceEmbeddedSrv.Instance.GetResource("VLD_AREA_HeightProjError_Text"));
        }

        return ValidationResult.ValidResult;
    }
}

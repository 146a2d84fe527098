namespace FENLARIA.BL.Validators;

using System.Globalization;
using System.Windows.Controls;
using FENLARIA.SL;

/// <summary>
/// The area proj scale validation rule.
/// </summary>
public class AreaProjScaleValidationRule : BaseValidation
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AreaProjScaleValidationRule"/> class.
    /// </summary>
    public AreaProjScaleValidationRule()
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

        // This unboxing cast needs a boxed int. Any other runtime type, such as a double, throws
        // InvalidCastException instead of failing validation.
        var normalValue = (int)value;
        // The scale must be at least 1, so 0 and negative values are rejected.
        if (normalValue <= 0)
        {
            return new ValidationResult(false, ResourceEmbeddedSrv.Instance.GetResource("VLD_AREA_ScaleError_Text"));
        }

        return ValidationResult.ValidResult;
    }
}

namespace FENLARIA.BL.Validators;

using System.Globalization;
using System.Windows.Controls;
using FENLARIA.SL;

/// <summary>
/// The area height validation.
/// </summary>
public class AreaHeightValidation : BaseValidation
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AreaHeightValidation"/> class.
    /// </summary>
    public AreaHeightValidation()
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
        // The base rule fails on null, so the unboxing cast below never sees null.
        var result = base.Validate(value, cultureInfo);
        if (!result.IsValid)
        {
            return base.Validate(value, cultureInfo);
        }

        // This is an unboxing cast, so the bound value must be a boxed double. An int, a string or
        // any other type throws InvalidCastException instead of failing validation.
        var normalValue = (double)value;
        // Zero and negative heights are rejected.
        if (normalValue <= 0)
        {
            return new ValidationResult(false, ResourceEmbeddedSrv.Instance.GetResource("VLD_AREA_HeightError_Text"));
        }

        return ValidationResult.ValidResult;
    }
}

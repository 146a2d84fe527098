namespace FENLARIA.BL.Validators;

using System.Globalization;
using System.Windows.Controls;
using FENLARIA.SL;

/// <summary>
/// The area proj lot area validation.
/// </summary>
public class AreaProjLotAreaValidation : BaseValidation
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AreaProjLotAreaValidation"/> class.
    /// </summary>
    public AreaProjLotAreaValidation()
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

        // This is an unboxing cast that needs a boxed int. A double, long or string throws
        // InvalidCastException instead of returning a failed result.
        var normalValue = (int)value;
        // The lot area must be a positive whole number, so 0 and negatives fail.
        if (normalValue <= 0)
        {
            return new ValidationResult(false, ResourceEmbeddedSrv.Instance.GetResource("VLD_AREA_LotAreaError_Text"));
        }

        return ValidationResult.ValidResult;
    }
}

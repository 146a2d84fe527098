namespace FENLARIA.BL.Validators;

using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using FENLARIA.BL.Models;
using FENLARIA.SL;

/// <summary>
/// The area usage type validation.
/// </summary>
public class AreaUsageTypeValidation : BaseValidation
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AreaUsageTypeValidation"/> class.
    /// </summary>
    public AreaUsageTypeValidation()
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

        // as gives null for anything that is not a List<MuniCodeBM>, such as an array. That case
        // fails with the same message as an empty list.
        var normalValue = value as List<MuniCodeBM>;
        if (normalValue is null || !normalValue.Any())
        {
            return new ValidationResult(false, ResourceEmbeddedSrv.Instance.GetResource("VLD_AREA_TypeError_Text"));
        }

        // A list in which every entry has Code 0 fails with its own message. A single entry with a
        // nonzero code is enough to pass.
        if (normalValue.All(x => x.Code == 0))
        {
            return new ValidationResult(false, ResourceEmbeddedSrv.Instance.GetResource("VLD_AREA_TypeExistError_Text"));
        }

        return ValidationResult.ValidResult;
    }
}

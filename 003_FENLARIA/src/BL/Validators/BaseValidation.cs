namespace FENLARIA.BL.Validators;

using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Controls;
using FENLARIA.SL;
using ValidationResult = System.Windows.Controls.ValidationResult;

/// <summary>
/// The base validation.
/// </summary>
public class BaseValidation : ValidationRule
{
    /// <summary>
    /// Validates the value using the specified culture information.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="cultureInfo">The culture information.</param>
    /// <returns>The <see cref="ValidationResult"/>.</returns>
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        // Only null fails here. Empty strings and zero pass, so content checks are left to the
        // derived rules, which call this first.
        if (value == null)
        {
            return new ValidationResult(false, ResourceEmbeddedSrv.Instance.GetResource("VLD_MSG_FillField_Text"));
        }

        return System.Windows.Controls.ValidationResult.ValidResult;
    }

    /// <summary>
    /// Gets the property name.
    /// </summary>
    /// <returns>The <see cref="string"/>.</returns>
    public string GetPropertyName()
    {
        // Frame 1 is the method that called this one. When that caller is a property getter
        // (special name get_X), X is returned; for example, get_Height gives "Height".
        var propertyName = new StackTrace().GetFrame(1)?.GetMethod();
        if (propertyName != null && (propertyName.IsSpecialName && propertyName.Name.StartsWith("get_")))
        {
            return propertyName.Name.Substring(4);
        }

        // Returns an empty string when the caller is not a property getter or when no frame is
        // available.
        return string.Empty;
    }
}

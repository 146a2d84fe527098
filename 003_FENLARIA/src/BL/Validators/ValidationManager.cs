namespace FENLARIA.BL.Validators;

using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;

/// <summary>
/// The validation manager.
/// </summary>
public class ValidationManager
{
    /// <summary>
    /// The instance lock.
    /// </summary>
    private static object instanceLock = new object();

    /// <summary>
    /// The instance.
    /// </summary>
    private static volatile ValidationManager instance;

    /// <summary>
    /// The validation list.
    /// </summary>
    private List<ValidationRule> validationList = new();

    /// <summary>
    /// The error content.
    /// </summary>
    private string errorContent = string.Empty;

    /// <summary>
    /// Gets the instance.
    /// </summary>
    public static ValidationManager Instance
    {
        get
        {
            // Every read takes the lock, so at most one instance is created even when threads race
            // on first access.
            lock (instanceLock)
            {
                if (instance == null)
                {
                    instance = new ValidationManager();
                }
            }

            return instance;
        }
    }

    /// <summary>
    /// The get.
    /// </summary>
    /// <typeparam name="T"><see cref="ValidationRule"/>.</typeparam>
    /// <returns>The <see cref="T"/>.</returns>
    public T Get<T>()
        where T : ValidationRule, new()
    {
        // OfType<T> also matches subclasses of T. If a subclass rule was cached first, Get<T>
        // returns that subclass instance instead of creating a T.
        var validValidationRule = this.validationList.OfType<T>().FirstOrDefault();
        if (validValidationRule == null)
        {
            validValidationRule = new T();
            // Each rule type is created once and reused from then on, so property changes on a
            // returned rule affect every later caller.
            this.validationList.Add(validValidationRule);
        }

        return validValidationRule;
    }

    /// <summary>
    /// The validate.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="cultureInfo">The culture info.</param>
    /// <typeparam name="T"><see cref="ValidationRule"/>.</typeparam>
    /// <returns>The <see cref="bool"/>.</returns>
    public bool Validate<T>(object value, CultureInfo cultureInfo = null)
        where T : ValidationRule, new()
    {
        // When no culture is given, rules that read the culture argument, such as
        // DoubleRequiredValidationRule, get invariant culture instead of the thread culture.
        var valCultureInformation = cultureInfo ?? CultureInfo.InvariantCulture;
        var resultValidation = this.Get<T>().Validate(value, valCultureInformation);
        if (!resultValidation.IsValid)
        {
            // Only failures write errorContent, and the singleton shares it across all callers. A
            // success leaves the previous message in place, so read GetErrorContent right after a
            // false result.
            this.errorContent = resultValidation.ErrorContent.ToString();
            return false;
        }

        return true;
    }

    /// <summary>
    /// The get error content.
    /// </summary>
    /// <returns>The <see cref="string"/>.</returns>
    public string GetErrorContent()
    {
        return this.errorContent;
    }
}

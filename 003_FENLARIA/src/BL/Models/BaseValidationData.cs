namespace FENLARIA.BL.Models;

/// <summary>
/// The base validation data.
/// </summary>
public class BaseValidationData
{
    /// <summary>
    /// Initializes a new instance of the <see cref="BaseValidationData"/> class.
    /// </summary>
    public BaseValidationData()
    {
    }
}

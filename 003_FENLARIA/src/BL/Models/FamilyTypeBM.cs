namespace FENLARIA.BL.Models;

/// <summary>
/// The family type bm.
/// </summary>
public class FamilyTypeBM : BaseBM
{
    /// <summary>
    /// The family name.
    /// </summary>
    private string familyName;

    /// <summary>
    /// Initializes a new instance of the <see cref="FamilyTypeBM"/> class.
    /// </summary>
    public FamilyTypeBM()
    {
    }

    /// <summary>
    /// Gets or sets the family name.
    /// </summary>
    public string FamilyName { get => this.familyName; set => this.familyName = value; }
}

namespace FENLARIA.BL.Models;

/// <summary>
/// The link bm.
/// </summary>
public class LinkBM : BaseBM
{
    /// <summary>
    /// The coord x.
    /// </summary>
    private double coordX;

    /// <summary>
    /// The coord y.
    /// </summary>
    private double coordY;

    /// <summary>
    /// Initializes a new instance of the <see cref="LinkBM"/> class.
    /// </summary>
    public LinkBM()
    {
    }

    /// <summary>
    /// Gets or sets the coord x.
    /// </summary>
    public double CoordX { get => this.coordX; set => this.coordX = value; }

    /// <summary>
    /// Gets or sets the coord y.
    /// </summary>
    public double CoordY { get => this.coordY; set => this.coordY = value; }
}

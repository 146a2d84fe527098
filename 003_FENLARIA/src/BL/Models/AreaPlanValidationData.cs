namespace FENLARIA.BL.Models;

using System.Collections.Generic;

/// <summary>
/// The area plan validation data.
/// </summary>
public class AreaPlanValidationData : BaseValidationData
{
    /// <summary>
    /// The sheet.
    /// </summary>
    private SheetBM sheet = new();

    /// <summary>
    /// The area plans on sheet.
    /// </summary>
    private List<BaseAreaPlanBM> areaPlansOnSheet = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="AreaPlanValidationData"/> class.
    /// </summary>
    /// <param name="sheet">The sheet.</param>
    /// <param name="areaPlansOnSheet">The area plans on sheet.</param>
    public AreaPlanValidationData(SheetBM sheet, List<BaseAreaPlanBM> areaPlansOnSheet)
    {
        // Both arguments replace the new() field defaults as passed, so a null sheet or a null
        // list leaves that property null. The list is the caller's own reference.
        this.Sheet = sheet;
        this.AreaPlansOnSheet = areaPlansOnSheet;
    }

    /// <summary>
    /// Gets or sets the sheet.
    /// </summary>
    public SheetBM Sheet { get => this.sheet; set => this.sheet = value; }

    /// <summary>
    /// Gets or sets the area plans on sheet.
    /// </summary>
    public List<BaseAreaPlanBM> AreaPlansOnSheet { get => this.areaPlansOnSheet; set => this.areaPlansOnSheet = value; }
}

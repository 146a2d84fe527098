namespace FENLARIA.BL.Models;

using System.Collections.Generic;

/// <summary>
/// The area validation data.
/// </summary>
public class AreaValidationData : BaseValidationData
{
    /// <summary>
    /// The building.
    /// </summary>
    private BuildingBM building = new();

    /// <summary>
    /// The area plans.
    /// </summary>
    private List<BaseAreaPlanBM> areaPlans = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="AreaValidationData"/> class.
    /// </summary>
    /// <param name="building">The building.</param>
    /// <param name="areaPlans">The area plans.</param>
    public AreaValidationData(BuildingBM building, List<BaseAreaPlanBM> areaPlans)
    {
        // Both arguments replace the new() field defaults exactly as given. A null argument leaves
        // that property null, and the list is the caller's own reference.
        this.Building = building;
        this.AreaPlans = areaPlans;
    }

    /// <summary>
    /// Gets or sets the building.
    /// </summary>
    public BuildingBM Building { get => this.building; set => this.building = value; }

    /// <summary>
    /// Gets or sets the area plans.
    /// </summary>
    public List<BaseAreaPlanBM> AreaPlans { get => this.areaPlans; set => this.areaPlans = value; }
}

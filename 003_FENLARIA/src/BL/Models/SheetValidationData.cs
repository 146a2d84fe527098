namespace FENLARIA.BL.Models;

using System.Collections.Generic;

/// <summary>
/// The sheet validation data.
/// </summary>
public class SheetValidationData : BaseValidationData
{
    /// <summary>
    /// The views ids.
    /// </summary>
    private List<string> viewsIds = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="SheetValidationData"/> class.
    /// </summary>
    /// <param name="viewIds">The view ids.</param>
    public SheetValidationData(List<string> viewIds)
    {
        // The caller's list is stored by reference, so later changes on either side show on both.
        // A null argument replaces the empty default with null.
        this.ViewsIds = viewIds;
    }

    /// <summary>
    /// Gets or sets the views ids.
    /// </summary>
    public List<string> ViewsIds { get => this.viewsIds; set => this.viewsIds = value; }
}

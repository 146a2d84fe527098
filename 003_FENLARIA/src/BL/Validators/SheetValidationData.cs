using System.Collections.Generic;

namespace FENLARIA.BL.Validators
{
    /// <summary>
    /// Holds views that are placed on sheet
    /// </summary>
    public class SheetValidationData : BaseValidationData
    {
        /// <summary>
        /// Starts empty so callers can add ids without a null check.
        /// </summary>
        public List<string> ViewsIds { get; set; } = new List<string>();
    }
}

using FENLARIA.DL.Models;
#nullable disable
namespace FENLARIA.BL.Models
{
    /// <summary>
    /// Level	business model
    /// </summary>
    public class LevelBM : BaseBM
    {
        /// <summary>
        /// Used as AreaSchemaBM's elevation delta when its base is relative.
        /// </summary>
        public double Elevation { get; set; }
        /// <summary>
        /// Whether some area plan is placed on the level
        /// </summary>
        public bool IsContainsPlans { get; set; } = false;
    }
}

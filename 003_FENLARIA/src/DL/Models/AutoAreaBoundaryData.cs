using FENLARIA.BL.AutoBoundary;

namespace FENLARIA.DL.Models
{
    /// <summary>
    /// Stored with each boundary line and area the auto boundary makes, so a later run knows its own.
    /// </summary>
    public class AutoAreaBoundaryData : BaseDataDM
    {
        public ElementCreator Creator { get; set; }
    }
}

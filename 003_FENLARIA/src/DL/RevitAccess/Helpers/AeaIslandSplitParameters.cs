/*
 * Holds the output of AreaHelper.GetAreaSplitParameters: two gap lines along the split axis, two
 * gap midpoints along the perpendicular axis, and the inner and outer areas.
 */
using Autodesk.Revit.DB;

namespace FENLARIA.DL.RevitAccess.Helpers
{
    /// <summary>
    /// Параметры разделения островов АЕ.
    /// </summary>
    public class AeaIslandSplitParameters
    {
        public Line LineMax { get; set; }

        public Line LineMin { get; set; }

        public XYZ AreaPointMin { get; set; }

        public XYZ AreaPointMax { get; set; }

        public Area InnerArea { get; set; }

        public Area OuterArea { get; set; }
    }
}

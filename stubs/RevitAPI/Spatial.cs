// Stand-in for Revit's API (RevitAPI.dll): spatial elements (areas, rooms, area schemes, boundaries) held in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class AreaScheme : Element
    {
        public AreaScheme(Document document) : base(document) { Category = Category.Of(BuiltInCategory.OST_AreaSchemes); }
        public bool IsGrossBuildingArea { get; set; }
    }
}

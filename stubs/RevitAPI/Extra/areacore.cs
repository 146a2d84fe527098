// Stand-in for Revit API members the area add-in (003_FENLARIA) uses and the stand-in lacked:
// the C# indexers of CurveArray (curve by position) and Categories (category by built-in id).
using System.Runtime.CompilerServices;

namespace Autodesk.Revit.DB
{
    public partial class CurveArray
    {
        [IndexerName("Items")]
        public Curve this[int index] => get_Item(index);
    }

    public partial class Categories
    {
        [IndexerName("Items")]
        public Category this[BuiltInCategory category] => get_Item(category);
    }
}

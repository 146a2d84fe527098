// Stand-in for Revit API members the area add-in (003_FENLARIA) uses and the stand-in lacked:
// the C# indexer of CurveArray (curve by position).
using System.Runtime.CompilerServices;

namespace Autodesk.Revit.DB
{
    public partial class CurveArray
    {
        [IndexerName("Items")]
        public Curve this[int index] => get_Item(index);
    }
}

/*
 * Selection filter that lets the user pick only ModelNurbSpline elements and rejects every
 * reference-level pick, such as faces or edges.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace FENLARIA.RvtTopCmds
{
    public class SplineSelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem)
        {
            return elem is ModelNurbSpline;
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}

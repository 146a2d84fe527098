/*
 * Selection filter that lets the user pick only ModelEllipse elements and rejects every
 * reference-level pick, such as faces or edges.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace FENLARIA.RvtTopCmds
{
    public class EllipseSelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem)
        {
            return elem is ModelEllipse;
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}

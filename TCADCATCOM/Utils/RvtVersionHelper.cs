using System.Linq;
using Autodesk.Revit.DB;

namespace TCADCATCOM.Utils
{
    public static class RvtVersionHelper
    {
        /// <summary>True when the element is shown in the view (not hidden there).</summary>
        public static bool IsElementVisibleInView(View view, Element element)
        {
            if (view == null || element == null) return false;
            return new FilteredElementCollector(view.Document, view.Id).Any(e => e.Id == element.Id);
        }

        /// <summary>True for Revit's built-in parameters (not shared / project / family ones).</summary>
        public static bool IsBuildInParameter(Parameter parameter)
        {
            return parameter?.Definition is InternalDefinition def && def.BuiltInParameter != BuiltInParameter.INVALID;
        }
    }
}

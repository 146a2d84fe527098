using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;

namespace TCADCATCOM.Utils
{
    public static class Extensions
    {
        /// <summary>Search match: the text contains the criteria, ignoring case (empty criteria matches all).</summary>
        public static bool CompareStr(this string criteria, string text)
        {
            if (string.IsNullOrEmpty(criteria)) return true;
            return text != null && text.IndexOf(criteria, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>The room of the element's phase that holds the centre of its bounding box, or null.</summary>
        public static Room TryGetRoomByBoundingBox(this UIDocument uiDoc, Element element)
        {
            var doc = uiDoc.Document;
            BoundingBoxXYZ box = element.get_BoundingBox(null);
            if (box == null) return null;
            XYZ centre = (box.Min + box.Max) / 2;
            return new FilteredElementCollector(doc).OfClass(typeof(SpatialElement)).OfType<Room>()
                .FirstOrDefault(r => r.IsPointInRoom(centre));
        }
    }
}

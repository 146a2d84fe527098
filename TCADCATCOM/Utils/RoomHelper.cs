using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;

namespace TCADCATCOM.Utils
{
    public static class RoomHelper
    {
        /// <summary>The room that holds the centre of the element's bounding box, or null.</summary>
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

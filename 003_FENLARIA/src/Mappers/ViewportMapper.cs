/*
 * Copies a Revit viewport's name, UniqueId and element id as text into a ViewportBM.
 */
using Autodesk.Revit.DB;
using FENLARIA.BL.Models;

namespace FENLARIA.Mappers
{
    public static class ViewportMapper
    {
        public static ViewportBM ToBusiness(this Viewport obj)
        {
            return new ViewportBM()
            {
                Name = obj.Name,
                Id = obj.UniqueId,
                ElementId = obj.Id.ToString()
            };
        }
    }
}

/*
 * Copies a Revit color fill scheme into a business model and moves that model to and from its
 * presentation form. It keeps the UniqueId, the numeric element id as text, and the name. Every
 * method returns null for null input instead of throwing.
 */
using FENLARIA.BL.Models;
using FENLARIA.PL.Models;

namespace FENLARIA.Mappers
{
    public static class ColorFillSchemeMapper
    {
        public static ColorFillSchemeBM ToBuisiness(this Autodesk.Revit.DB.ColorFillScheme obj)
        {
            if (obj == null)
                return null;
            return new ColorFillSchemeBM()
            {
                Id = obj.UniqueId,
                ElementId = obj.Id.ToString(),
                Name = obj.Name
            };
        }
        public static ColorFillSchemePM ToPresentation(this ColorFillSchemeBM obj)
        {
            if (obj == null) 
                return null;
            return new ColorFillSchemePM()
            {
                ElementId = obj.ElementId,
                Id = obj.Id,
                Name = obj.Name
            };
        }
        /// <summary>
        /// This overload goes from ColorFillSchemePM back to ColorFillSchemeBM and copies the same
        /// three fields.
        /// </summary>
        public static ColorFillSchemeBM ToPresentation(this ColorFillSchemePM obj)
        {
            if (obj == null) 
                return null;
            return new ColorFillSchemeBM()
            {
                ElementId = obj.ElementId,
                Id = obj.Id,
                Name = obj.Name
            };
        }
    }

}

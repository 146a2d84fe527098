/*
 * Copies sheet data from a Revit ViewSheet into a business model and between the business and
 * presentation models. Reading from Revit fills only the name, sheet number, UniqueId and element
 * id as text. Height, Width and ViewsCount are copied between the two models but are not set from
 * the ViewSheet here.
 */
using Autodesk.Revit.DB;
using FENLARIA.BL.Models;
using FENLARIA.PL.Models;
using System.Windows;
using FENLARIA.Utils;

namespace FENLARIA.Mappers
{
    public static class SheetMapper
    {
        public static SheetBM ToBuisiness(this ViewSheet obj)
        {
            return new SheetBM()
            {
                Name = obj.Name,
                Number = obj.SheetNumber,
                Id = obj.UniqueId,
                ElementId = obj.Id.ToString(),
            };
        }
        public static SheetPM ToPresentation(this SheetBM obj)
        {
            return new SheetPM()
            {                
                Name = obj.Name,
                Id = obj.Id,
                Number = obj.Number,
                ElementId = obj.ElementId,
                Height = obj.Height,
                Width = obj.Width,
                ViewsCount = obj.ViewsCount,
            };
        }
        /// <summary>
        /// Mirrors ToPresentation, so a round trip between the two models keeps all seven fields.
        /// </summary>
        public static SheetBM ToBusiness(this SheetPM obj)
        {
            return new SheetBM()
            {
                Name = obj.Name,
                Number = obj.Number,
                Id = obj.Id,
                ElementId = obj.ElementId,
                Height = obj.Height,
                Width = obj.Width,
                ViewsCount = obj.ViewsCount,
            };
        }
    }

}

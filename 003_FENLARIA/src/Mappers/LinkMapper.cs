/*
 * Maps a Revit link instance to a business model by UniqueId and name. It then maps that to a
 * presentation model whose coordinates are converted from feet to centimeters; ToBuisiness does
 * not fill CoordX or CoordY.
 */
using Autodesk.Revit.DB;
using FENLARIA.BL.Models;
using FENLARIA.PL.Models;
using FENLARIA.Utils;

namespace FENLARIA.Mappers
{
    public static class LinkMapper
    {
        public static LinkBM ToBuisiness(this RevitLinkInstance obj)
        {
            return new LinkBM()
            {
                Id = obj.UniqueId,
                Name = obj.Name,
            };
        }
        public static LinkPM ToPresentation(this LinkBM obj)
        {
            return new LinkPM()
            {
                Id = obj.Id,
                Name = obj.Name,
                CoordX = (int)UnitsConverter.FeetsToCentimeters(obj.CoordX),
                CoordY = (int)UnitsConverter.FeetsToCentimeters(obj.CoordY),
            };
        }

    }
}

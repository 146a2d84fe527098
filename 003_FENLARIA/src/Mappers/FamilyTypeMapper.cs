/*
 * Copies a Revit FamilySymbol's UniqueId, type name and family name into a business model, then
 * into its presentation model.
 */
using FENLARIA.BL.Models;
using FENLARIA.PL.Models;

namespace FENLARIA.Mappers
{
    public static class FamilyTypeMapper
    {
        /// <summary>
        /// There is no null check, so a null symbol throws when its members are read.
        /// </summary>
        public static FamilyTypeBM ToBuisiness(this Autodesk.Revit.DB.FamilySymbol obj)
        {
            return new FamilyTypeBM()
            {
                Id = obj.UniqueId,
                Name = obj.Name,
                FamilyName = obj.FamilyName,
            };
        }
        public static FamilyTypePM ToPresentation(this FamilyTypeBM obj)
        {
            return new FamilyTypePM()
            {
                Id = obj.Id,
                Name = obj.Name,
                FamilyName = obj.FamilyName,
            };
        }
    }

}

/*
 * Moves municipal code data between its data, business and presentation models. A data set is
 * mapped by copying its version and rebuilding the code list item by item through the single-code
 * overloads. Each code carries Code, Name and Color. Only the business mapping of a data set keeps
 * FileName.
 */
using System.Collections.ObjectModel;
using Autodesk.Revit.DB;
using FENLARIA.BL.Models;
using FENLARIA.DL.Models;
using FENLARIA.PL.Models;

namespace FENLARIA.Mappers
{
    public static class MuniMapper
    {
        public static MuniDataBM ToBuisiness(this MuniDataDM obj)
        {
            MuniDataBM result = new MuniDataBM();
            result.FileName = obj.FileName;
            result.Version = obj.Version;
            result.Codes = new System.Collections.Generic.List<MuniCodeBM>();
            // A null Codes list throws here; an empty one gives an empty, non-null Codes list.
            obj.Codes.ForEach(x => result.Codes.Add(x.ToBuisiness()));
            return result;
        }
        public static MuniCodeBM ToBuisiness(this MuniCodeDM obj)
        {
            return new MuniCodeBM()
            {
                Code = obj.Code,
                Name = obj.Name,
                Color = obj.Color,
            };
        }
        public static MuniCodeBM ToBuisiness(this MuniCodePM obj)
        {
            // This overload tolerates null: a null PM still gives a MuniCodeBM, with Code at its
            // default value and Name and Color null.
            return new MuniCodeBM()
            {
                Code = obj?.Code ?? default,
                Name = obj?.Name,
                Color = obj?.Color,
            };
        }
        public static MuniDataPM ToPresentation(this MuniDataDM obj)
        {
            MuniDataPM result = new MuniDataPM();
            result.Version = obj.Version;
            result.Codes = new ObservableCollection<MuniCodePM>();
            // FileName is not copied into the presentation model.
            obj.Codes.ForEach(x => result.Codes.Add(x.ToPresentation()));
            return result;
        }      
        public static MuniCodePM ToPresentation(this MuniCodeDM obj)
        {
            return new MuniCodePM()
            {
                Code = obj.Code,
                Name = obj.Name,
                Color = obj.Color,
            };
        }
        public static MuniCodePM ToPresentation(this MuniCodeBM obj)
        {
            return new MuniCodePM()
            {
                Code = obj.Code,
                Name = obj.Name,
                Color = obj.Color,
            };
        }
        /// <summary>
        /// Reverses ToBuisiness(MuniCodeDM) and copies the same three fields.
        /// </summary>
        public static MuniCodeDM ToData(this MuniCodeBM obj)
        {
            return new MuniCodeDM()
            {
                Code = obj.Code,
                Name = obj.Name,
                Color = obj.Color,
            };
        }
    }
}

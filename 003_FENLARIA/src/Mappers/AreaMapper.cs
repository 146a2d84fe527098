/*
 * Moves area records between three forms: a Revit Area element, a business object, and either a
 * data model or a presentation model. A Revit Area becomes a business object whose subtype is
 * picked by MUNI_TYPE. A business object becomes either a data model holding only its municipality
 * fields or a presentation model, and a presentation model turns back into a business object.
 * Every method except the Revit one finds the subtype with as casts in the fixed order Common2,
 * Common, Jerusalem, Tel Aviv, and returns null when none match. No state is kept between calls.
 */
using Autodesk.Revit.DB;
using FENLARIA.BL.Models;
using FENLARIA.DL.Helpers;
using FENLARIA.DL.Models;
using FENLARIA.PL.Models;
using FENLARIA.Utils;

namespace FENLARIA.Mappers
{
    public static class AreaMapper
    {
        /// <summary>
        /// The switch only creates the subtype; for Jerusalem and Tel Aviv it also fills the
        /// apartment field from the element's Number. The shared fields are set afterwards for
        /// every case. A muniType outside the four cases leaves returnedObject null, and the
        /// assignment of Id then throws a NullReferenceException.
        /// </summary>
        public static BaseAreaBM ToBuisiness(this Area obj, PL.Models.MUNI_TYPE muniType)
        {
            BaseAreaBM returnedObject = null;
            switch (muniType)
            {
                case PL.Models.MUNI_TYPE.COMMON:
                    returnedObject = new CommonAreaBM();
                    break;
                case PL.Models.MUNI_TYPE.JERUSALEM:
                    returnedObject = new JerusalemAreaBM()
                    {
                        ApartmentNum = obj.Number
                    };
                    break;
                case PL.Models.MUNI_TYPE.TEL_AVIV:
                    returnedObject = new TelAvivAreaBM()
                    {
                        Apartment = obj.Number
                    };
                    break;
                case PL.Models.MUNI_TYPE.COMMON_2:
                    returnedObject = new Common2AreaBM();
                    break;
            }

            // Id holds the element's UniqueId string, and ElementId holds the text of its numeric
            // ElementId, so both identifiers travel with the object.
            returnedObject.Id = obj.UniqueId;
            returnedObject.ElementId = obj.Id.ToString();
            // Name and Number are read as strings from the parameters keyed by
            // ParameterNames.AREA_NAME and ParameterNames.ROOM_NUMBER. The area value passes
            // through ConvertFromInternalArea rather than being stored in Revit's internal units.
            var parameters = obj.ParametersMap;
            returnedObject.Name = parameters[ParameterNames.AREA_NAME].AsString();
            returnedObject.Number = parameters[ParameterNames.ROOM_NUMBER].AsString();
            returnedObject.Area = obj.Area.ConvertFromInternalArea();
            return returnedObject;
        }
        /// <summary>
        /// The result carries no Id, name, number or area. It holds only MuniTypeName, the two
        /// usage types and the fields specific to one municipality.
        /// </summary>
        public static BaseAreaDataDM ToData(this BaseAreaBM obj)
        {
            // Both usage types are converted once, before the type tests, and used by whichever
            // branch matches.
            var usageTypeNew = obj.UsageTypeNew.ToData();
            var usageTypePrev = obj.UsageTypePrev.ToData();

            // Common2AreaBM is tested before CommonAreaBM. The order of the tests decides the
            // branch when an object matches more than one type, and MuniTypeName records which
            // branch was taken.
            Common2AreaBM common2AreaBM = obj as Common2AreaBM;
            if (common2AreaBM != null)
            {
                var returnedObject = new Common2AreaDataDM()
                {
                    MuniTypeName = PL.Models.MUNI_TYPE.COMMON_2,
                    UsageTypeNew = usageTypeNew,
                    UsageTypePrev = usageTypePrev,
                    Asset = common2AreaBM.Asset,
                    AreaByUser = common2AreaBM.AreaByUser
                };
                return returnedObject;
            }

            CommonAreaBM commonAreaBM = obj as CommonAreaBM;
            if (commonAreaBM != null)
            {
                var returnedObject = new CommonAreaDataDM()
                {
                    MuniTypeName = PL.Models.MUNI_TYPE.COMMON,
                    UsageTypeNew = usageTypeNew,
                    UsageTypePrev = usageTypePrev,
                    Asset = commonAreaBM.Asset,
                    AreaByUser = commonAreaBM.AreaByUser
                };
                return returnedObject;
            }

            JerusalemAreaBM jerusalemAreaBM = obj as JerusalemAreaBM;
            if (jerusalemAreaBM != null)
            {
                // Jerusalem data carries two heights and the apartment number but no Asset, unlike
                // the two common branches.
                var returnedObject = new JerusalemAreaDataDM()
                {
                    MuniTypeName = PL.Models.MUNI_TYPE.JERUSALEM,
                    UsageTypeNew = usageTypeNew,
                    UsageTypePrev = usageTypePrev,
                    AreaByUser = jerusalemAreaBM.AreaByUser,
                    Height_1 = jerusalemAreaBM.Height_1,
                    Height_2 = jerusalemAreaBM.Height_2,
                    ApartmentNum = jerusalemAreaBM.ApartmentNum
                };
                return returnedObject;
            }

            TelAvivAreaBM telAvivAreaBM = obj as TelAvivAreaBM;
            if (telAvivAreaBM != null)
            {
                // Tel Aviv data carries area id, apartment, height and Heter, with neither
                // AreaByUser nor Asset.
                var returnedObject = new TelAvivAreaDataDM()
                {
                    MuniTypeName = PL.Models.MUNI_TYPE.TEL_AVIV,
                    UsageTypeNew = usageTypeNew,
                    UsageTypePrev = usageTypePrev,
                    AreaIdNum = telAvivAreaBM.AreaIdNum,
                    Apartment = telAvivAreaBM.Apartment,
                    Height = telAvivAreaBM.Height,
                    Heter = telAvivAreaBM.Heter
                };
                return returnedObject;
            }

            // Reached only for a BaseAreaBM subtype outside the four handled here; callers get
            // null rather than an exception.
            return null;
        }
        /// <summary>
        /// Puts the shared fields on the area itself and the municipality fields in a nested Data
        /// object. HexColorNew and HexColorPrev are read from the base type, so every branch copies
        /// them the same way.
        /// </summary>
        public static BaseAreaPM ToPresentation(this BaseAreaBM obj)
        {

            var id = obj.Id;
            var elementId = obj.ElementId;
            var name = obj.Name;
            // A null Number becomes an empty string, so the view never gets a null number;
            // ToBuisiness applies the same rule.
            var number = obj.Number == null ? string.Empty : obj.Number;
            var area = obj.Area;

            Common2AreaBM common2AreaBM = obj as Common2AreaBM;
            if (common2AreaBM != null)
            {
                // Data for a Common2 area is a CommonAreaDataPM, the same class used by the Common
                // branch below.
                var returnedObject = new Common2AreaPM()
                {
                    Id = id,
                    ElementId = elementId,
                    Name = name,
                    Number = number,
                    Area = area,
                    HexColorNew = obj.HexColorNew,
                    HexColorPrev = obj.HexColorPrev,
                    Data = new CommonAreaDataPM()
                    {
                        UsageTypeNew = common2AreaBM.UsageTypeNew.ToPresentation(),
                        UsageTypePrev = common2AreaBM.UsageTypePrev.ToPresentation(),
                        AreaByUser = common2AreaBM.AreaByUser,
                        Asset = common2AreaBM.Asset
                    }
                };
                return returnedObject;
            }

            CommonAreaBM commonAreaBM = obj as CommonAreaBM;
            if (commonAreaBM != null)
            {
                var returnedObject = new CommonAreaPM()
                {
                    Id = id,
                    ElementId = elementId,
                    Name = name,
                    Number = number,
                    Area = area,
                    HexColorNew = obj.HexColorNew,
                    HexColorPrev = obj.HexColorPrev,
                    Data = new CommonAreaDataPM()
                    {
                        UsageTypeNew = commonAreaBM.UsageTypeNew.ToPresentation(),
                        UsageTypePrev = commonAreaBM.UsageTypePrev.ToPresentation(),
                        AreaByUser = commonAreaBM.AreaByUser,
                        Asset = commonAreaBM.Asset
                    }
                };
                return returnedObject;
            }

            JerusalemAreaBM jerusalemAreaBM = obj as JerusalemAreaBM;
            if (jerusalemAreaBM != null)
            {
                var returnedObject = new JerusalemAreaPM()
                {
                    Id = id,
                    ElementId = elementId,
                    Name = name,
                    Number = number,
                    Area = area,
                    HexColorNew = obj.HexColorNew,
                    HexColorPrev = obj.HexColorPrev,
                    Data = new JerusalemAreaDataPM()
                    {
                        UsageTypeNew = jerusalemAreaBM.UsageTypeNew.ToPresentation(),
                        UsageTypePrev = jerusalemAreaBM.UsageTypePrev.ToPresentation(),
                        AreaByUser = jerusalemAreaBM.AreaByUser,
                        Height_1 = jerusalemAreaBM.Height_1,
                        Height_2 = jerusalemAreaBM.Height_2,
                        ApartmentNum = jerusalemAreaBM.ApartmentNum
                    }
                };
                return returnedObject;
            }

            TelAvivAreaBM telAvivAreaBM = obj as TelAvivAreaBM;
            if (telAvivAreaBM != null)
            {
                var returnedObject = new TelAvivAreaPM()
                {
                    Id = id,
                    ElementId = elementId,
                    Name = name,
                    Number = number,
                    Area = area,
                    HexColorNew = obj.HexColorNew,
                    HexColorPrev = obj.HexColorPrev,
                    Data = new TelAvivAreaDataPM()
                    {
                        UsageTypeNew = telAvivAreaBM.UsageTypeNew.ToPresentation(),
                        UsageTypePrev = telAvivAreaBM.UsageTypePrev.ToPresentation(),
                        AreaIdNum = telAvivAreaBM.AreaIdNum,
                        Apartment = telAvivAreaBM.Apartment,
                        Height = telAvivAreaBM.Height,
                        Heter = telAvivAreaBM.Heter
                    }
                };
                return returnedObject;
            }

            // Returned for any subtype other than the four above.
            return null;
        }
        /// <summary>
        /// Reverses ToPresentation: shared fields come from the area, and usage types and
        /// municipality fields come from its Data. Every branch reads through Data, so it must not
        /// be null for a matched type.
        /// </summary>
        public static BaseAreaBM ToBuisiness(this BaseAreaPM obj)
        {
            var id = obj.Id;
            var elementId = obj.ElementId;
            var name = obj.Name;
            var number = obj.Number == null ? string.Empty : obj.Number;
            var area = obj.Area;

            // Uses the same test order as the other methods, with Common2 checked before Common.
            Common2AreaPM common2AreaPM = obj as Common2AreaPM;
            if (common2AreaPM != null)
            {
                return new Common2AreaBM()
                {
                    Id = id,
                    ElementId = elementId,
                    Name = name,
                    Number = number,
                    Area = area,
                    UsageTypeNew = common2AreaPM.Data.UsageTypeNew.ToBuisiness(),
                    UsageTypePrev = common2AreaPM.Data.UsageTypePrev.ToBuisiness(),
                    AreaByUser = common2AreaPM.Data.AreaByUser,
                    Asset = common2AreaPM.Data.Asset
                };
            }
            CommonAreaPM commonAreaPM = obj as CommonAreaPM;
            if (commonAreaPM != null)
            {
                return new CommonAreaBM()
                {
                    Id = id,
                    ElementId = elementId,
                    Name = name,
                    Number = number,
                    Area = area,
                    UsageTypeNew = commonAreaPM.Data.UsageTypeNew.ToBuisiness(),
                    UsageTypePrev = commonAreaPM.Data.UsageTypePrev.ToBuisiness(),
                    AreaByUser = commonAreaPM.Data.AreaByUser,
                    Asset = commonAreaPM.Data.Asset
                };
            }
            JerusalemAreaPM jerusalemAreaPM = obj as JerusalemAreaPM;
            if (jerusalemAreaPM != null)
            {
                return new JerusalemAreaBM()
                {
                    Id = id,
                    ElementId = elementId,
                    Name = name,
                    Number = number,
                    Area = area,
                    UsageTypeNew = jerusalemAreaPM.Data.UsageTypeNew.ToBuisiness(),
                    UsageTypePrev = jerusalemAreaPM.Data.UsageTypePrev.ToBuisiness(),
                    AreaByUser = jerusalemAreaPM.Data.AreaByUser,
                    Height_1 = jerusalemAreaPM.Data.Height_1,
                    Height_2 = jerusalemAreaPM.Data.Height_2,
                    ApartmentNum = jerusalemAreaPM.Data.ApartmentNum
                };
            }
            TelAvivAreaPM telAvivAreaPM = obj as TelAvivAreaPM;
            if (telAvivAreaPM != null)
            {
                return new TelAvivAreaBM()
                {
                    Id = id,
                    ElementId = elementId,
                    Name = name,
                    Number = number,
                    Area = area,
                    UsageTypeNew = telAvivAreaPM.Data.UsageTypeNew.ToBuisiness(),
                    UsageTypePrev = telAvivAreaPM.Data.UsageTypePrev.ToBuisiness(),
                    AreaIdNum = telAvivAreaPM.Data.AreaIdNum,
                    Apartment = telAvivAreaPM.Data.Apartment,
                    Height = telAvivAreaPM.Data.Height,
                    Heter = telAvivAreaPM.Data.Heter
                };
            }
            // Returned when obj is none of the four presentation subtypes.
            return null;
        }
    }
}

/*
 * Turns stored XML text back into data models. Convert picks a branch by the exact requested type
 * T, has ReadXmls deserialize the text with XmlSerializer into the matching XML model, and hands
 * that model to MapperXmls to build the data model. Project data is the one case where the XML
 * model is chosen from the text itself, in ConvertProject. Failures inside ReadXmls become null,
 * while exceptions raised elsewhere in Convert are rethrown with a resource-text prefix.
 */
using FENLARIA.DL.Models;
using FENLARIA.SL;
using System.Xml.Serialization;
using System.IO;

namespace FENLARIA.DL.RevitAccess
{
    public class DataStorageConverter : IDataStorageConverter
    {
        /// <summary>
        /// Matching is on exact type equality, so a subclass of one of the listed types, or any
        /// other T, falls through to null. The "as T" casts also give null when the mapper's result
        /// is not a T.
        /// </summary>
        public T Convert<T>(string data) where T : BaseDataDM
        {
            try
            {
                // Blank or whitespace-only input returns null before any deserialization.
                if (string.IsNullOrWhiteSpace(data))
                {
                    return null;
                }

                if (typeof(T) == typeof(AreaSchemaDataDM))
                {
                    return ConvertProject<T>(data);
                }

                if (typeof(T) == typeof(CommonAreaPlanDataDM))
                {
                    // The common and second common plan types both read the same
                    // AreaPlanCommonModelXmls model; only the mapper call differs, Map here and
                    // MapCommon2 below.
                    var xml = ReadXmls<AreaPlanCommonModelXmls>(data);
                    if (xml == null)
                        return null;
                    return MapperXmls.Map(xml) as T;
                }

                if (typeof(T) == typeof(Common2AreaPlanDataDM))
                {
                    var xml = ReadXmls<AreaPlanCommonModelXmls>(data);
                    if (xml == null)
                        return null;
                    return MapperXmls.MapCommon2(xml) as T;
                }

                if (typeof(T) == typeof(JerusalemAreaPlanDataDM))
                {
                    var xml = ReadXmls<AreaPlanJerusalemModelXmls>(data);
                    if (xml == null)
                        return null;
                    return MapperXmls.Map(xml) as T;
                }

                if (typeof(T) == typeof(TelAvivAreaPlanDataDM))
                {
                    var xml = ReadXmls<AreaPlanTelAvivModelXmls>(data);
                    if (xml == null)
                        return null;
                    return MapperXmls.Map(xml) as T;
                }

                if (typeof(T) == typeof(CommonAreaDataDM))
                {
                    var xml = ReadXmls<AreaCommonModelXmls>(data);
                    if (xml == null)
                        return null;
                    return MapperXmls.Map(xml) as T;
                }

                if (typeof(T) == typeof(JerusalemAreaDataDM))
                {
                    var xml = ReadXmls<AreaJerusalemModelXmls>(data);
                    if (xml == null)
                        return null;
                    return MapperXmls.Map(xml) as T;
                }
                if (typeof(T) == typeof(TelAvivAreaDataDM))
                {
                    var xml = ReadXmls<AreaTelAvivModelXmls>(data);
                    if (xml == null)
                        return null;
                    return MapperXmls.Map(xml) as T;
                }
                return null;
            }
            catch (Exception ex)
            {
                // Exceptions raised here, mainly by the mappers, lose their type and stack; only
                // the message survives, after the resource prefix.
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("Err_ConvertOldVersion") + ex.Message);
            }
        }

        /// <summary>
        /// Picks the XML model by a plain substring search of the whole text, in the order common,
        /// Jerusalem, Tel Aviv, and the first name found wins. Text holding both "ProjCommonModel"
        /// and "ProjJerusalemModel" is therefore read as the common model. Text with none of the
        /// three returns null.
        /// </summary>
        private T ConvertProject<T>(string data) where T : BaseDataDM
        {
            if (data.Contains("ProjCommonModel"))
            {
                var xml = ReadXmls<ProjCommonModelXmls>(data);
                if (xml == null)
                {
                    return null;
                }
                return MapperXmls.Map(xml) as T;
            }
            else if (data.Contains("ProjJerusalemModel"))
            {
                var xml = ReadXmls<ProjJerusalemModelXmls>(data);
                if (xml == null)
                {
                    return null;
                }
                return MapperXmls.Map(xml) as T;
            }
            else if (data.Contains("ProjTelAvivModel"))
            {
                var xml = ReadXmls<ProjTelAvivModelXmls>(data);
                if (xml == null)
                {
                    return null;
                }
                return MapperXmls.Map(xml) as T;
            }
            return null;
        }

        private T ReadXmls<T>(string data)
        {
            // A new serializer is built on every call, and the root element of data must match
            // what XmlSerializer expects for T or Deserialize throws.
            var serializer = new XmlSerializer(typeof(T));
            using (var reader = new StringReader(data))
            {
                try
                {
                    return (T)serializer.Deserialize(reader);
                }
                catch (Exception ex)
                {
                    LogSrv.Instance.Error($"Error deserializing AreaPlanDataDM: {ex.Message}");
                    return default;
                }
            }
        }
    }
}

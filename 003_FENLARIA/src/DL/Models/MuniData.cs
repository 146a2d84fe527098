/*
 * Defines XmlSerializer shapes for a Tel Aviv area and its usage type, plus extension methods that
 * turn XML models of projects, area plans, areas and usage types into domain models. Each Map sets
 * the municipality type for its source. Each Map also accepts a null source through ?. and falls
 * back to 0, an empty string, false, an empty collection or MuniCodeDM.GetDefault(). The area
 * mappers call the UsageTypeXmls mapper only behind a null check, because that mapper reads its
 * argument directly.
 */
using System.Xml.Serialization;

using FENLARIA.PL.Models;

namespace FENLARIA.DL.Models
{
    #region AreaTelAvivModel
    /// <summary>
    /// Element names match the XML tags, and an int element that is absent from the XML is left at
    /// 0, the same value the mapper uses when the whole model is null.
    /// </summary>
    [XmlRoot("AreaTelAvivModel")]
    public class AreaTelAvivModelXmls
    {
        /// <summary>
        /// [สิทธิ์ใช้สอย] สร้างขึ้นมาใหม่
        /// </summary>
        [XmlElement("UsageType")]
        public UsageTypeXmls UsageType { get; set; }
        /// <summary>
        /// [สิทธิ์ใช้สอย] เดิม
        /// </summary>
        [XmlElement("UsageTypePrev")]
        public UsageTypeXmls UsageTypePrev { get; set; }
        [XmlElement("AreaIdNum")]
        public int AreaIdNum { get; set; }
        [XmlElement("Apartment")]
        public int Apartment { get; set; }
        [XmlElement("Heter")]
        public int Heter { get; set; }
    }
    #endregion

    /// <summary>
    /// Usage type as read from XML; Map(UsageTypeXmls) copies its four fields one-to-one into
    /// MuniCodeDM.
    /// </summary>
    public class UsageTypeXmls
    {
        /// <summary>
        /// รหัสของสิทธิใช้สอย
        /// </summary>
        [XmlElement("Code")]
        public int Code { get; set; }
        [XmlElement("ColorCode")]
        public string ColorCode { get; set; }
        /// <summary>
        /// ชื่อของสิทธิใช้สอย
        /// </summary>
        [XmlElement("Name")]
        public string Name { get; set; }
        /// <summary>
        /// คำอธิบายของสิทธิใช้สอย
        /// </summary>
        [XmlElement("Description")]
        public string Description { get; set; }
    }

    #region Extension methods

    public static class MapperXmls
    {
        #region Root

        /// <summary>
        /// Common and Tel Aviv roots carry only Scale, so a null model gives Scale 0 with the
        /// municipality type still set.
        /// </summary>
        public static AreaSchemaDataDM Map(this ProjCommonModelXmls obj)
        {
            return new AreaSchemaDataDM()
            {
                MuniType = MUNI_TYPE.COMMON,
                Scale = obj?.Scale ?? 0,
            };
        }
        /// <summary>
        /// A null model yields an empty ProjectName and 0 for every number, so callers get a filled
        /// object rather than null.
        /// </summary>
        public static AreaSchemaDataDM Map(this ProjJerusalemModelXmls obj)
        {
            return new AreaSchemaDataDM()
            {
                MuniType = MUNI_TYPE.JERUSALEM,
                Scale = obj?.Scale ?? 0,
                ProjectName = obj?.ProjName ?? "",
                LotArea = obj?.LotArea ?? 0,
                BuildingHeght = obj?.BuildingHeight ?? 0,
                CoordX = obj?.CoordinateX ?? 0,
                CoordY = obj?.CoordinateY ?? 0,
            };
        }
        public static AreaSchemaDataDM Map(this ProjTelAvivModelXmls obj)
        {
            return new AreaSchemaDataDM()
            {
                MuniType = MUNI_TYPE.TEL_AVIV,
                Scale = obj?.Scale ?? 0,
            };
        }

        #endregion

        #region AreaPlan

        public static CommonAreaPlanDataDM Map(this AreaPlanCommonModelXmls obj)
        {
            return new CommonAreaPlanDataDM()
            {
                BuildingNum = obj?.BuildingNum.ToString() ?? "",
                IsUnderGround = obj?.IsUnderground ?? false,
                VirtualPlanIds = obj?.ParentToPlansUidColl ?? [],
            };
        }
        /// <summary>
        /// Has the same body as Map but a separate name, because C# cannot overload two methods
        /// that take the same parameter type and differ only in return type.
        /// </summary>
        public static Common2AreaPlanDataDM MapCommon2(this AreaPlanCommonModelXmls obj)
        {
            return new Common2AreaPlanDataDM()
            {
                BuildingNum = obj?.BuildingNum.ToString() ?? "",
                IsUnderGround = obj?.IsUnderground ?? false,
                VirtualPlanIds = obj?.ParentToPlansUidColl ?? [],
            };
        }
        public static JerusalemAreaPlanDataDM Map(this AreaPlanJerusalemModelXmls obj)
        {
            return new JerusalemAreaPlanDataDM()
            {
                BuildingName = obj?.BuildingName?.ToString() ?? "",
                IsUnderGround = obj?.IsUnderground ?? false,
                VirtualPlanIds = obj?.ParentToPlansUidColl ?? [],
            };
        }
        public static TelAvivAreaPlanDataDM Map(this AreaPlanTelAvivModelXmls obj)
        {
            return new TelAvivAreaPlanDataDM()
            {
                Height = obj?.Height ?? 0,
                CoordinateX = obj?.CoordinateX ?? 0,
                CoordinateY = obj?.CoordinateY ?? 0,
                VirtualPlanIds = obj?.ParentToPlansUidColl,
            };
        }


        #endregion

        #region Area

        public static CommonAreaDataDM Map(this AreaCommonModelXmls obj)
        {
            return new CommonAreaDataDM()
            {
                UsageTypeNew = obj?.UsageType?.Map() ?? MuniCodeDM.GetDefault(),
                UsageTypePrev = obj?.UsageTypePrev?.Map() ?? MuniCodeDM.GetDefault(),
                MuniTypeName = MUNI_TYPE.COMMON
			};
        }
        public static JerusalemAreaDataDM Map(this AreaJerusalemModelXmls obj)
        {
            return new JerusalemAreaDataDM()
			{
                UsageTypeNew = obj?.UsageType?.Map() ?? MuniCodeDM.GetDefault(),
                UsageTypePrev = obj?.UsageTypePrev?.Map() ?? MuniCodeDM.GetDefault(),
                Height_1 = obj?.Height1 ?? 0,
                MuniTypeName = MUNI_TYPE.JERUSALEM
			};
        }
        public static TelAvivAreaDataDM Map(this AreaTelAvivModelXmls obj)
        {
            return new TelAvivAreaDataDM()
            {
                UsageTypeNew = obj?.UsageType?.Map() ?? MuniCodeDM.GetDefault(),
                UsageTypePrev = obj?.UsageTypePrev?.Map() ?? MuniCodeDM.GetDefault(),
                AreaIdNum = obj?.AreaIdNum ?? 0,
                Apartment = obj?.Apartment.ToString() ?? "",
                Heter = obj?.Heter.ToString() ?? "",
				MuniTypeName = MUNI_TYPE.TEL_AVIV
			};
        }

        #endregion

        #region MuniCode

        /// <summary>
        /// Reads obj without a null check, so it needs a non-null argument; the area mappers
        /// guarantee this by calling it through UsageType?.Map().
        /// </summary>
        public static MuniCodeDM Map(this UsageTypeXmls obj)
        {
            return new MuniCodeDM()
            {
                Code = obj.Code,
                Color = obj.ColorCode,
                Name = obj.Name,
                Description = obj.Description
            };
        }

        #endregion
    }

    #endregion
}

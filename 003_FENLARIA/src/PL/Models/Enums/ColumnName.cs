/*
 * Names table columns. None is the first member, so it is 0 and the default value of an unset
 * ColumnName.
 */
namespace FENLARIA.PL.Models.Enums;

public enum ColumnName
{
    None,
    StatusColumn,
    AreaPlan,
    Name,
    Number,
    BuildingNo,
    FloorName,
    CodeNew,
    CodePrev,
    AreaSF,
    CommonBuildingNumber,
    CommonAreaByUser,
    Asset,
    BuildingName,
    JerusalemAreaByUser,
    Height1,
    Height2,
    AppartmentNum,
    TelAvivBuildingNumber,
    AreaIdNum,
    Apartment,
    Heter,
    Height,
}

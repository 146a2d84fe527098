/*
 * Holds the data for one catalog list entry. The constructor sets an ID, a display value, a
 * numeric object id and a command type, and the catalog and type fields are assigned later through
 * properties. ToRvtElmntColl copies five of those type and instance fields into a dynamic object
 * and returns it as the only item of a new list.
 */
using System.Collections.Generic;
using System.Dynamic;

namespace RENTERIX.PL.Controls;


public class ListViewCatItem
{
    /// <summary>
    /// isCatalogObj defaults to false, and the fields not passed here keep their defaults until
    /// assigned.
    /// </summary>
    public ListViewCatItem(string iD, string value, long rvtObjId, TCADCATCOM.Utils.RvtCmdType rvtCmdType, bool isCatalogObj = false)
    {
        this.ID = iD;
        this.Value = value;
        this.RvtObjId = rvtObjId;
        this.IsCatalogObj = isCatalogObj;
        this.RvtCmdType = rvtCmdType;
    }

    bool _IsCatalogObj = false;
    public bool IsCatalogObj { get => _IsCatalogObj; set => _IsCatalogObj = value; }


    string _ID;
    public string ID { get => _ID; set => _ID = value; }

    string _Value;
    public string Value { get => _Value; set => _Value = value; }

    long _RvtObjId;
    public long RvtObjId { get => _RvtObjId; set => _RvtObjId = value; }

    TCADCATCOM.Utils.RvtCmdType _RvtCmdType;
    public TCADCATCOM.Utils.RvtCmdType RvtCmdType { get => _RvtCmdType; set => _RvtCmdType = value; }

    /// <summary>
    /// Text fields start as string.Empty, so an unset field is copied as an empty string, not null.
    /// </summary>
    string _CatObjDescription = string.Empty;
    public string CatObjDescription { get => _CatObjDescription; set => _CatObjDescription = value; }

    double _CatObjPrice = 0;
    public double CatObjPrice { get => _CatObjPrice; set => _CatObjPrice = value; }

    string _CalcUnitName = string.Empty;
    public string CalcUnitName { get => _CalcUnitName; set => _CalcUnitName = value; }

    string _CalcType = string.Empty;
    public string CalcType { get => _CalcType; set => _CalcType = value; }

    string _Type_Uid = string.Empty;
    public string Type_Uid { get => _Type_Uid; set => _Type_Uid = value; }

    string _Inst_UId = string.Empty;
    public string Inst_UId { get => _Inst_UId; set => _Inst_UId = value; }

    string _Inst_Category_Name = string.Empty;
    public string Inst_Category_Name { get => _Inst_Category_Name; set => _Inst_Category_Name = value; }

    string _Type_FamilyName = string.Empty;
    public string Type_FamilyName { get => _Type_FamilyName; set => _Type_FamilyName = value; }
    string _Type_Name = string.Empty;
    public string Type_Name { get => _Type_Name; set => _Type_Name = value; }

    #region serialisation methods
    /// <summary>
    /// Each call builds a new list, so later edits to this item do not reach lists that were
    /// already returned.
    /// </summary>
    public List<object> ToRvtElmntColl()
    {
        List<object> elmntColl = new();

        // The ExpandoObject takes its member names from the assignments below, so renaming one
        // changes the key that readers see.
        dynamic elmntSchema_0 = new ExpandoObject();
        elmntSchema_0.Type_Uid = this.Type_Uid;
        elmntSchema_0.Inst_UId = this.Inst_UId;
        elmntSchema_0.Inst_Category_Name = this.Inst_Category_Name;
        elmntSchema_0.Type_FamilyName = this.Type_FamilyName;
        elmntSchema_0.Type_Name = this.Type_Name;

        // The list always holds exactly one object.
        elmntColl.Add(elmntSchema_0);

        return elmntColl;
    }
    #endregion
}

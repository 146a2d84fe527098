/*
 * Declares the calculation service that works directly on Revit API types. It maps element
 * parameters to catalog values, builds mapping rules and calculation reports, and finds rooms for
 * elements. Most results come back as List<object>, so callers must cast the entries.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using TCADCATCOM.DL.Models;
using TCADCATCOM.DL.Models.CalcSettings;
using TCADCATCOM.PL.Models;
using TCADCATCOM.Utils;

namespace RENTERIX.SL
{
  public interface ICatalogCalculationSrv
  {
    List<object> CalculateData(List<object> list);

    List<object> Result1(List<object> list);

    List<TCADCATCOM.DL.Models.RoomRvt> FindRoomElements(List<TCADCATCOM.DL.Models.RoomRvt> roomColl, List<object> elements2calculate);

    List<string> GetNotDeclaredCatIds(List<object> list);

    List<string> GetCatElmsFromSelectedRvtObject(List<object> list);

    /// <summary>
    /// Here onlyPossibles comes before an optional _unitsCatalog, and the method returns raw Revit
    /// Parameter objects.
    /// </summary>
    List<Parameter> GetPossibleParams(Document doc, string rvtInstElmntUId, string rvtTypeElmntUId, bool onlyPossibles = false, UnitsCatalogM _unitsCatalog = null);

    bool IsRvtElmntContainCatElmnt(Document doc, RvtCmdType rvtCmdType, string rvtElmntId, string catElmntId, string catUid);

    TCADCATCOM.DL.Models.CalcSettings.CatalogElement GetCatElmntFromRvtElmnt(
      Document doc,
      RvtCmdType rvtCmdType,
      string rvtElmntInstId,
      string catElmntId,
      string catalogUid);

    /// <summary>
    /// Turns one Parameter into a double, using a mapping string and a correction formula.
    /// </summary>
    double ConvertParamValue(
      string rvt_mapping,
      string correctionFormula,
      Parameter parameter);

    /// <summary>
    /// Both this method and the next take the UI document, the elements and a catalog uid.
    /// </summary>
    MappingRules FillMappingRules(
      UIDocument uiDoc,
      List<Element> elements,
      string elvadexKatUid);

    List<object> FillCalcReport(UIDocument uiDoc, List<Element> elements, string elvadexKatUid);

    List<object> ConvertElementsToElmtsInfo(UIDocument uiDoc, List<Element> elmtInstColl);
  }
}

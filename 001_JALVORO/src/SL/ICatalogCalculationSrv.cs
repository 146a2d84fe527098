/*
 * Declares the calculation service used on the Revit side. Unlike IDataProvider, it receives the
 * Revit Document explicitly in each method that needs one, and element ids arrive as long or
 * string depending on the method.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using RENTERIX.PL.Models;
using TCADCATCOM.DL.Models;
using TCADCATCOM.PL.Models;
using TCADCATCOM.Utils;

namespace RENTERIX.SL
{  
    public interface ICatalogCalculationSrv
    {
        /// <summary>
        /// Mirrors the IDataProvider calculation methods with the Document added as an extra
        /// argument.
        /// </summary>
        void CalculateRvtTypeItem(IList<SelectedTreeViewItemM> childs, Document doc, String decCatUID, long rvtObjId, string catId);
        void CalculateRvtInstanceItem(long rvtObjId, IList<CatalogIdM> _catalogIds, Document doc, string decCatUID);       
        /// <summary>
        /// Takes and returns untyped object lists, so callers must know which element types to
        /// expect.
        /// </summary>
        List<object> CalculateData(List<Object> list);
        List<object> Result1(List<Object> list);
        List<RoomRvt> FindRoomElements(List<RoomRvt> roomColl, List<Object> elements2calculate);
        List<string> GetNotDeclaredCatIds(List<object> list);
        List<string> GetCatElmsFromSelectedRvtObject(List<object> list);
        /// <summary>
        /// Both optional arguments apply defaults when called through this interface, and
        /// _unitsCatalog may arrive as null.
        /// </summary>
        List<Parameter> GetPossibleParams(Document doc, string rvtInstElmntUId, string rvtTypeElmntUId, Boolean onlyPossibles = false, UnitsCatalogM _unitsCatalog = null);
        bool IsRvtElmntContainCatElmnt(Document doc, RvtCmdType rvtCmdType, String rvtElmntId, String catElmntId, string catUid);
        /// <summary>
        /// The CalcSettings types are written fully qualified because their namespace is not
        /// imported here.
        /// </summary>
        TCADCATCOM.DL.Models.CalcSettings.CatalogElement GetCatElmntFromRvtElmnt(Document doc, RvtCmdType rvtCmdType, String rvtElmntInstId, string catElmntId, string catalogUid);
        /// <summary>
        /// Produces a double from the Revit parameter using the mapping string and the correction
        /// formula text.
        /// </summary>
        double ConvertParamValue(string rvt_mapping, string correctionFormula, Parameter parameter);
        TCADCATCOM.DL.Models.CalcSettings.MappingRules FillMappingRules(Autodesk.Revit.UI.UIDocument uiDoc, List<Element> elements, string elvadexKatUid);
        List<object> FillCalcReport(Autodesk.Revit.UI.UIDocument uiDoc, List<Element> elements, string elvadexKatUid);
        List<object> ConvertElementsToElmtsInfo(Autodesk.Revit.UI.UIDocument uiDoc, List<Element> elmtInstColl);
    }
}

/*
 * Helpers for a catalog calculation service that work on Revit documents. Two methods pull
 * component identifiers out of dynamic catalog element lists. Another looks up an element instance
 * and its type and collects their candidate parameters. One checks whether extensible storage on
 * an element or its type mentions a catalog element id, and the last converts a double parameter
 * out of Revit internal units.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Windows.Controls;
using TCADCATCOM.PL.Models;
using TCADCATCOM.SL;
using TCADCATCOM.Utils;
using RENTERIX.DL.AutodeskStorages.Models;
using RENTERIX.RVT;
using RENTERIX.SL;
using RENTERIX.Utils;

namespace RENTERIX.SL
{
    public partial class CatalogCalculationSrv : ICatalogCalculationSrv
    {

        #region Members

        #region Methods
       
        /// <summary>
        /// Collects the Csiuuidk of each component whose Quantity is 0 and whose
        /// Autodesk_Element_Id is empty, keeping first-seen order and dropping duplicates. For
        /// example, two elements that each hold such a component "A" give ["A"] once. Members are
        /// bound at run time, so an item without Components fails with a binder exception.
        /// </summary>
        public List<string> GetNotDeclaredCatIds(List<dynamic> list)
        {
            var dynList = list.ToList();
            List<string> result = new List<string>();
            foreach (dynamic itemElmnt in dynList)
            {
                dynamic catComps = itemElmnt.Components;
                foreach (dynamic itemCatComp in catComps)
                {
                    if (itemCatComp.Quantity == 0 && itemCatComp.Autodesk_Element_Id == "" && !result.Contains(itemCatComp.Csiuuidk))
                    {
                        result.Add(itemCatComp.Csiuuidk); 
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Unlike the method above, this applies no filter and keeps duplicates, so shared
        /// components appear once per element that holds them.
        /// </summary>
        public List<string> GetCatElmsFromSelectedRvtObject(List<dynamic> list)
        {
            var dynList = list.ToList();
            List<string> result = new List<string>();
            foreach (var itemElmnt in dynList)
            {
                var catComps = itemElmnt.Components;
                foreach (var itemCatComp in catComps) 
                { 
                    result.Add(itemCatComp.Csiuuidk);
                }
            }
            return result;
        }

        /// <summary>
        /// Both ids go to GetElement's string overload, which looks elements up by unique id. When
        /// onlyPossibles is true, the candidates are narrowed by the catalog's calculation units.
        /// </summary>
        public List<Autodesk.Revit.DB.Parameter> GetPossibleParams(Autodesk.Revit.DB.Document doc, string rvtInstElmntUId, string rvtTypeElmntUId, bool onlyPossibles = false, UnitsCatalogM _unitsCatalog = null)
        {
            List<Autodesk.Revit.DB.Parameter> response = new List<Autodesk.Revit.DB.Parameter>();
            dynamic data = new ExpandoObject();
            try
            {
                Autodesk.Revit.DB.Element rvtElement = doc.GetElement(rvtInstElmntUId);
                Autodesk.Revit.DB.Element rvtTypeElement = doc.GetElement(rvtTypeElmntUId);
                if (onlyPossibles)
                {
                    // A null _unitsCatalog throws here. The catch below turns that into a logged
                    // warning and an empty result.
                    response = CatalogHelper.GetPossibleParams(_unitsCatalog.Calculation_units.ToList(), rvtTypeElement, rvtElement);
                }
                else
                {
                    response = CatalogHelper.GetPossibleParams(rvtTypeElement, rvtElement);
                }
            }
            catch (Exception exc)
            {
                // response is only reassigned on success, so any failure returns the empty list it
                // started as.
                LXGj148068.WRN("Error on GetPossibleParams in CatalogCalculationSrv: " + exc.Message);
            }
            return response;
        }

        /// <summary>
        /// The check is substring containment on the stored text, not an exact id match. Command
        /// types other than the two handled return false.
        /// </summary>
        public bool IsRvtElmntContainCatElmnt(Document doc, RvtCmdType rvtCmdType, string rvtElmntUId, string catElmntId, string catUid)
        {
            var rvtDataStore = new RvtExtDataStore(catUid, "ELLERIA_CATALOG_DATA_STORAGE", "RVT_ELEMENT_SCHEMA", "RVT_ELEMENT_FIELD");
            if (rvtCmdType == RvtCmdType.InstanceSelect)
            {
                Element rvtElmnt = doc.GetElement(rvtElmntUId);
                string strDS = rvtDataStore.GetData(doc, rvtElmnt);
                if (strDS.Contains(catElmntId)) return true;
            }
            else if (RvtCmdType.TypeSelect == rvtCmdType)
            {
                Element rvtIelement = doc.GetElement(rvtElmntUId);
                // rvtElmntUId is an instance id in both branches, and the type is reached through
                // the instance's GetTypeId.
                Element rvtTypeElmnt = doc.GetElement(rvtIelement.GetTypeId());
                string strDS = rvtDataStore.GetData(doc, rvtTypeElmnt);
                if (strDS.Contains(catElmntId)) return true;
            }
            return false;
        }


        /// <summary>
        /// Converts the parameter value from internal units.
        /// </summary>
        /// <param name="rvt_mapping"></param>
        /// <param name="correctionFormula"></param>
        /// <param name="parameter"></param>
        public double ConvertParamValue(string rvt_mapping, string correctionFormula, Autodesk.Revit.DB.Parameter parameter)
        {
            // For Area and Volume, the match ignores case and the parameter's own display unit is
            // used. For example, 10.7639 internal square feet with a square-metre unit gives about
            // 1.0.
            if (rvt_mapping.Equals("Area", StringComparison.OrdinalIgnoreCase) ||
                rvt_mapping.Equals("Volume", StringComparison.OrdinalIgnoreCase))
            {
                if (parameter.StorageType == StorageType.Double)
                {
                    var convenVal = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(parameter.AsDouble(), parameter.GetUnitTypeId());
                    return convenVal;
                }
                else
                {
                    return 0;
                }
            }

            // Any other mapping must exactly equal a unit ForgeTypeId's TypeId string. An unknown
            // id or non-double storage yields 0.
            Autodesk.Revit.DB.ForgeTypeId tgtFormat = Autodesk.Revit.DB.UnitUtils.GetAllUnits().ToList().Find(x => x.TypeId.Equals(rvt_mapping));
            if (tgtFormat == null) return 0;
            if (parameter.StorageType == StorageType.Double)
            {
                var convenVal = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(parameter.AsDouble(), tgtFormat);
                return convenVal;
            }
            else
            {
                return 0;
            }
        }

        #endregion

        #endregion

    }
}

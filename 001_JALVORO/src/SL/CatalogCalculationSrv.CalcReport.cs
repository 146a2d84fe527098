/*
 * Builds a quantity and price report for a set of Revit elements. For each element that has a
 * type, it reads catalog mappings stored in extensible storage on both the element type and the
 * element itself, then looks each mapped id up in the catalog service. It computes a quantity from
 * the element's parameters and records room, price and catalog details. Each element yields one
 * ExpandoObject whose CatalogElms list holds entries from both mapping sources. An exception ends
 * the whole pass and is logged, and only the elements finished before it are returned.
 */
using Autodesk.Revit.DB;
using CommunityToolkit.Mvvm.Messaging;
using System.Collections.Generic;
using System.Windows.Interop;
using System;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.ExtensibleStorage;
using NPOI.SS.Formula.Functions;
using RENTERIX;
using RENTERIX.DL;
using RENTERIX.PL.Models;
using RENTERIX.RVT;
using TCADCATCOM.DL.Models;
using TCADCATCOM.DL.Models.CalcSettings;
using TCADCATCOM.Utils;
using RENTERIX.PL.ViewModels;
using TCADCATCOM.SL;
using TCADCATCOM.PL.Models;
using Mapper = TCADCATCOM.PL.Models.Mapper;
using Autodesk.Revit.UI;
using System.Dynamic;

namespace RENTERIX.SL;

public partial class CatalogCalculationSrv : ICatalogCalculationSrv
{
    #region FillCalcReport

    /// <summary>
    /// Returns one dynamic row per element that has a type, so an empty elements list gives an
    /// empty list, never null.
    /// </summary>
    public List<dynamic> FillCalcReport(UIDocument uiDoc, List<Element> elements, string dekelKatUid)
    {
        var calcReport = new List<dynamic>();
        try
        {

            var dataProv = HostApp.IHstApp.GetService<IDataProvider>();
            var catalog = HostApp.IHstApp.GetService<ICatalogSrv>();
            // One store, keyed by dekelKatUid and the data provider's schema, field GUIDs and
            // field name, is reused to read mappings from every type and instance below.
            var extStr = new RvtExtDataStore(dekelKatUid, dataProv.GetRvtMapSchemaGuid(),
                dataProv.GetRvtMapFieldGuid(), dataProv.GetRvtMapFieldName(), AccessLevel.Public,
                AccessLevel.Public);
            var doc = uiDoc.Document;
            
            #region Create Report List of dynamic objects

            foreach (var element in elements)
            {
                
                 
                var typeId = element.GetTypeId();
                 
                var tp = doc.GetElement(typeId) as ElementType;
              
                // Elements whose type id does not resolve to an ElementType, such as elements with
                // no type, are skipped and leave no row in the report.
                if (tp == null) continue;

                // The room is looked up once per element, and every catalog entry of that element
                // repeats its name and number.
                var room = uiDoc.TryGetRoomByBoundingBox(element);

                
                // Mappings are read separately from the type and from the instance; the two lists
                // feed the two loops below.
                var elementTypeMapData = extStr.GetData(doc, tp, true);
                var elementMapData = extStr.GetData(doc, element, true);

                var allPossibleElementCatalogs = CatalogElement.GetCatElmntColl(elementTypeMapData);
                var allPossibleElementCatalogs2 = CatalogElement.GetCatElmntColl(elementMapData);

                dynamic report = new ExpandoObject();
                report.Inst_Category_Name = element.Category.Name;
                report.CategoryUid = element.Category.Id.Value;

                report.InstId = element.Id.Value;

                var filterCriteriaOne = new List<dynamic>();


                foreach (var rvtMap in allPossibleElementCatalogs)
                {

                    // A mapping is matched only if the catalog returns an item whose ItemId equals
                    // the mapped id; a null result also fails this test.
                    var catalogElement = catalog.GetCatalogItemById(rvtMap.CatalogUid, rvtMap.CatalogElementId);

                    // An id the catalog does not hold is kept as not declared, without a price.
                    if (catalogElement?.ItemId != rvtMap.CatalogElementId)
                    {
                        // Not-declared entries carry only CatalogElmCode and ElementsNames, so a
                        // consumer of CatalogElms cannot assume UnitPrice, Qty or room keys exist
                        // on every entry.
                        dynamic notDeclared = new ExpandoObject();
                        notDeclared.CatalogElmCode = string.Empty;
                        notDeclared.ElementsNames = rvtMap.CatalogElementId;
                        filterCriteriaOne.Add(notDeclared);
                        continue;
                    }

                    // Parameters are gathered from both the instance and its type, filtered by the
                    // catalog item's units, so the quantity can draw on either level.
                    var elementProperties = dataProv.GetPossibleParams(element.UniqueId, tp.UniqueId,
                        catalogElement.UnitsCatalogM, false);

                    // The mapping's calculation rules are bound to those parameter values, and
                    // CalcValue further down reduces them to the single Qty figure.
                    var calculationResultM =
                        Mapper.MapToRuleCalcItems(rvtMap.GetCalculationElementColl(), elementProperties, false);



                    dynamic critOne = new ExpandoObject();

                    // Empty strings stand in for a missing room so every priced entry exposes the
                    // same room keys.
                    if (room != null)
                    {
                        critOne.Room_name = room.Name;
                        critOne.Room_number = room.Number;
                    }
                    else
                    {
                        critOne.Room_name = string.Empty;
                        critOne.Room_number = string.Empty;
                    }


                    critOne.UnitPrice = catalogElement.Price;
                    critOne.Units = catalogElement.UnitsCatalogM.UnitValue;
                    critOne.RvtBuiltInUnit = catalogElement.UnitsCatalogM.UnitsRvt.Type;
                    critOne.CatalogId = rvtMap.CatalogElementId;
                    // A null category name becomes an empty string, while Description is copied as
                    // it is.
                    critOne.ItemCategoryName = catalogElement.ItemCategoryName == null
                        ? string.Empty
                        : catalogElement.ItemCategoryName;
                    critOne.Description = catalogElement.Description;
                    critOne.WhereToPerformCalculation =
                        catalogElement.UnitsCatalogM.CalculationUnit.Rvt_mapping_per_version;
                    critOne.CalculationMethode = "Standard Calculation";
                    critOne.CatalogElmCode = catalogElement.ItemId;
                    critOne.ElementsNames = rvtMap.CatalogElementId;
                    // Definition tells type-mapped entries apart from instance-mapped ones, since
                    // both end up in one list.
                    critOne.Definition = "Type";
                    critOne.Qty = RvtMapHelper.CalcValue(calculationResultM);

                    filterCriteriaOne.Add(critOne);

                }


                // Mirrors the type loop for mappings stored on the instance itself, differing only
                // in the Definition value.
                foreach (var rvtMap in allPossibleElementCatalogs2)
                {
                    dynamic critTwo = new ExpandoObject();
                    var catalogElement = catalog.GetCatalogItemById(rvtMap.CatalogUid, rvtMap.CatalogElementId);

                    // An id the catalog does not hold is kept as not declared, without a price.
                    if (catalogElement?.ItemId != rvtMap.CatalogElementId)
                    {
                        dynamic notDeclared = new ExpandoObject();
                        notDeclared.CatalogElmCode = string.Empty;
                        notDeclared.ElementsNames = rvtMap.CatalogElementId;
                        filterCriteriaOne.Add(notDeclared);
                        continue;
                    }

                    var elementProperties = dataProv.GetPossibleParams(element.UniqueId, tp.UniqueId,
                        catalogElement.UnitsCatalogM, false);


                    var calculationResultM = Mapper.MapToRuleCalcItems(rvtMap.GetCalculationElementColl(), elementProperties, false);

                    if (room != null)
                    {
                        critTwo.Room_name = room.Name;
                        critTwo.Room_number = room.Number;
                    }
                    else
                    {
                        critTwo.Room_name = string.Empty;
                        critTwo.Room_number = string.Empty;
                    }

                    critTwo.UnitPrice = catalogElement.Price;
                    critTwo.Units = catalogElement.UnitsCatalogM.UnitValue;
                    critTwo.RvtBuiltInUnit = catalogElement.UnitsCatalogM.UnitsRvt.Type;
                    critTwo.CatalogId = rvtMap.CatalogElementId;
                    critTwo.ItemCategoryName = catalogElement.ItemCategoryName == null
                        ? string.Empty
                        : catalogElement.ItemCategoryName;
                    critTwo.Description = catalogElement.Description;
                    critTwo.WhereToPerformCalculation =
                        catalogElement.UnitsCatalogM.CalculationUnit.Rvt_mapping_per_version;
                    critTwo.CalculationMethode = "Standard Calculation";
                    critTwo.CatalogElmCode = catalogElement.ItemId;
                    critTwo.ElementsNames = rvtMap.CatalogElementId;
                    critTwo.Definition = "Instance";
                    critTwo.Qty = RvtMapHelper.CalcValue(calculationResultM);

                    // Added to the same list as the type entries, so CatalogElms holds both kinds
                    // of entry.
                    filterCriteriaOne.Add(critTwo);

                }


                // The type and identity fields are set after both loops, so an exception in a loop
                // drops this element's whole row.
                report.Type_FamilyName = tp.FamilyName;
                report.Type_Name = tp.Name;
                report.TypeId = tp.Id.Value;
                report.TypeUniqueId = tp.UniqueId;
                report.Uid = element.UniqueId;

                // For example, two type mappings (one unknown to the catalog) plus one instance
                // mapping give three entries: one not declared, one "Type" and one "Instance".
                report.CatalogElms = filterCriteriaOne;

                calcReport.Add(report);
            }

            #endregion

        }
        catch (Exception ex)
        {
            // Logging instead of rethrowing lets the caller still receive the rows added before
            // the failure.
            HostApp.IHstApp.GetService<ILogSrv>().ERR("Error in fill report" + ex.Message, false);
        }

        return calcReport;
    }

    #endregion
}

/*
 * Builds a report of the catalog items attached to Revit elements. For each element, it reads
 * extensible-storage data from both the element and its type. It resolves each stored catalog
 * reference through the catalog service and maps the item's calculation rule onto the element's
 * possible parameters to compute a quantity. Each element becomes a dynamic record with category,
 * family, type and id fields, plus a list of item records. If anything throws, the loop stops, the
 * error is logged, and the records built so far are returned.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Dynamic;
using TCADCATCOM.DL.Models;
using TCADCATCOM.DL.Models.CalcSettings;
using TCADCATCOM.PL.Models;
using TCADCATCOM.Utils;
using RENTERIX.DL;
using static RENTERIX.HostApp;
using RENTERIX.PL.Models;
using RENTERIX.RVT;

namespace RENTERIX.SL
{
    public partial class CatalogCalculationSrv : ICatalogCalculationSrv
    {
        /// <summary>
        /// Returns one ExpandoObject per processed element; an empty input list yields an empty
        /// list.
        /// </summary>
        public List<object> FillCalcReport(UIDocument uiDoc, List<Element> elements, string elvadexKatUid)
        {
            List<object> items = new();
            try
            {
                var dataProvider = IHstApp.GetService<IDataProvider>();
                var catalogSrv = IHstApp.GetService<ICatalogSrv>();
                // A single storage accessor, keyed by the given catalog uid and fixed schema
                // names, is reused to read both type-level and instance-level data.
                RvtExtDataStore extStorage =
                    new(elvadexKatUid, @"TCAD", @"TCAD_Data", @"TCAD_Data_Schema", AccessLevel.Public, AccessLevel.Public);
                var doc = uiDoc.Document;
                foreach (var element in elements)
                {
                    var typeId = element.GetTypeId();
                    var type = doc.GetElement(typeId) as ElementType;
                    // Elements whose type id does not resolve to an ElementType get no record at
                    // all.
                    if (type == null) continue;
                    var typeExtData = extStorage.GetData(doc, type, true);
                    var instanceExtData = extStorage.GetData(doc, element, true);
                    var typeCollection = CatalogElement.GetCatElmntColl(typeExtData);
                    var instCollection = CatalogElement.GetCatElmntColl(instanceExtData);

                    dynamic t = new ExpandoObject();
                    t.FamilyCategory = element.Category.Name;
                    t.FamilyCategoryId = element.Category.Id.Value;
                    t.InstanceElementId = element.Id.Value;
                    // Type-level items are appended before instance-level items, so every record's
                    // Items list holds type entries first.
                    List<dynamic> addedItems = new();
                    foreach (var item in typeCollection)
                    {
                        var catItem = catalogSrv.GetCatalogItemById(item.CatalogUid, item.CatalogElementId);
                        var rule = item.GetCalculationElementColl();
                        // Possible parameters are looked up with both the instance and type unique
                        // ids plus the catalog item's units, so the rule mapping can draw on
                        // either level.
                        var possParams = dataProvider.GetPossibleParams(
                            element.UniqueId, type.UniqueId, catItem.UnitsCatalogM);
                        var newCollection = Mapper.MapToRuleCalcItems(rule, possParams, false);
                        dynamic d = new ExpandoObject();
                        d.ItemCatalogName = string.Empty;
                        d.ItemCatalogCode = string.Empty;
                        d.ItemPrice = catItem.Price;
                        d.ItemUnit = catItem.UnitsCatalogM.UnitValue;
                        d.ItemUnitRevit = catItem.UnitsCatalogM.UnitsRvt.Type;
                        d.ItemId = item.CatalogElementId;
                        // A missing category name is normalized to an empty string, so consumers
                        // always read a string here.
                        if (catItem.ItemCategoryName is null)
                            d.ItemCategoryName = string.Empty;
                        else
                            d.ItemCategoryName = catItem.ItemCategoryName;

                        d.ItemDescription = catItem.Description;
                        d.ItemUnitCode = catItem.UnitsCatalogM.CalculationUnit.Rvt_mapping_per_version;
                        // This tag marks the entry as coming from the type's data; the instance
                        // loop uses a different tag, and that is the only field the two loops set
                        // differently.
                        d.ItemUnitId = @"TCAD_Type_before";
                        // The quantity is derived from the mapped rule collection, so it depends
                        // on which parameters the element actually exposes.
                        d.ItemUnitValue = RvtMapHelper.CalcValue(newCollection);
                        addedItems.Add(d);
                    }

                    // Same steps as the type loop, but it works on the catalog references stored
                    // on the instance itself.
                    foreach (var item in instCollection)
                    {
                        dynamic d = new ExpandoObject();
                        var catItem = catalogSrv.GetCatalogItemById(item.CatalogUid, item.CatalogElementId);
                        var rule = item.GetCalculationElementColl();
                        var possParams = dataProvider.GetPossibleParams(
                            element.UniqueId, type.UniqueId, catItem.UnitsCatalogM);
                        var newCollection = Mapper.MapToRuleCalcItems(rule, possParams, false);
                        d.ItemCatalogName = string.Empty;
                        d.ItemCatalogCode = string.Empty;
                        d.ItemPrice = catItem.Price;
                        d.ItemUnit = catItem.UnitsCatalogM.UnitValue;
                        d.ItemUnitRevit = catItem.UnitsCatalogM.UnitsRvt.Type;
                        d.ItemId = item.CatalogElementId;
                        if (catItem.ItemCategoryName is null)
                            d.ItemCategoryName = string.Empty;
                        else
                            d.ItemCategoryName = catItem.ItemCategoryName;

                        d.ItemDescription = catItem.Description;
                        d.ItemUnitCode = catItem.UnitsCatalogM.CalculationUnit.Rvt_mapping_per_version;
                        d.ItemUnitId = @"TCAD_Inst";
                        d.ItemUnitValue = RvtMapHelper.CalcValue(newCollection);
                        addedItems.Add(d);
                    }

                    // These fields are set only after both item loops finish; if an item throws,
                    // the partly filled record is never added to the result.
                    t.FamilyName = type.FamilyName;
                    t.FamilyTypeName = type.Name;
                    t.TypeElementId = type.Id.Value;
                    t.TypeUniqueId = type.UniqueId;
                    t.InstanceUniqueId = element.UniqueId;

                    t.Items = addedItems;
                    items.Add(t);
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged; the caller gets the records completed before the
                // failure and cannot tell them apart from a full result.
                AppCallHelper.Log.ERR("GetCalcReport:" + ex.Message);
            }

            return items;
        }
    }
}

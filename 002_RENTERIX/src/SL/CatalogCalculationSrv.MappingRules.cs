/*
 * Reads catalog data that a store keyed by a catalog uid keeps in Revit extensible storage on
 * elements and their types. GetCatElmntFromRvtElmnt uses the command type to choose whether the
 * instance's own data or its type's data is read, then looks up one catalog element by id.
 * FillMappingRules walks a list of elements and gathers their type-level and instance-level
 * catalog entries into one MappingRules result.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using TCADCATCOM.DL.Models.CalcSettings;
using TCADCATCOM.Utils;
using RENTERIX.RVT;

namespace RENTERIX.SL
{
    public partial class CatalogCalculationSrv : ICatalogCalculationSrv
    {
        public CatalogElement? GetCatElmntFromRvtElmnt(Document doc, RvtCmdType rvtCmdType, string rvtElmntInstId, string catElmntId, string catalogUid)
        {
            RvtExtDataStore extDataStore = new(catalogUid);
            // Instance command: the JSON comes from storage on the instance element itself.
            if (rvtCmdType is RvtCmdType.GetInstanceCatalogInfo)
            {
                Autodesk.Revit.DB.Element instElmnt = doc.GetElement(rvtElmntInstId);
                string json = extDataStore.GetData(doc, instElmnt);
                return CatalogElement.GetCatElmntById(json, catalogUid, catElmntId);
            }
            else if (rvtCmdType is RvtCmdType.GetTypeCatalogInfo)
            {
                // In both branches the id is resolved as an instance; the type command then
                // follows its type id and reads the type's storage.
                Autodesk.Revit.DB.Element instElmnt = doc.GetElement(rvtElmntInstId);
                ElementId eId = instElmnt.GetTypeId();
                Autodesk.Revit.DB.Element typeElmnt = doc.GetElement(eId);
                string json = extDataStore.GetData(doc, typeElmnt);
                return CatalogElement.GetCatElmntById(json, catalogUid, catElmntId);
            }
            else
            {
                // Any other command type throws, with the enum value's name as the message.
                throw new NotImplementedException($"{rvtCmdType}");
            }
        }

        public MappingRules FillMappingRules(UIDocument uiDoc, List<Autodesk.Revit.DB.Element> elements, string elvadexCatUid)
        {
            // RuleElements starts empty, so even after an early exception the caller gets a
            // usable, non-null list.
            MappingRules mappingRules = new() { RuleElements = [] };
            try
            {
                Document doc = uiDoc.Document;
                RvtExtDataStore extDataStore = new(elvadexCatUid);

                foreach (Autodesk.Revit.DB.Element elmnt in elements)
                {
                    ElementId elmntTypeId = elmnt.GetTypeId();
                    // Elements whose type id does not resolve to an ElementType are skipped.
                    if (doc.GetElement(elmntTypeId) is not ElementType elmntType)
                    { continue; }
                    string elmntTypeJson = extDataStore.GetData(doc, elmntType);
                    string elmntJson = extDataStore.GetData(doc, elmnt);

                    List<CatalogElement> catElmnosType = CatalogElement.GetCatElmntColl(elmntTypeJson);
                    List<CatalogElement> catElmnos = CatalogElement.GetCatElmntColl(elmntJson);

                    // Type-level entries go through TryAddRuleElementType, while instance entries
                    // at the next block are appended directly; both are labelled with the type's
                    // family name, name and UniqueId.
                    if (catElmnosType.Count != 0)
                    {
                        RuleElement rElmnt = new RuleElement(elmnt.Category.Name, elmntType.FamilyName, elmntType.Name, elmntType.UniqueId) { IsElementType = true, CatalogElements = catElmnosType };
                        mappingRules.TryAddRuleElementType(rElmnt);
                    }
                    if (catElmnos.Count != 0)
                    {
                        RuleElement rElmnt = new RuleElement(elmnt.Category.Name, elmntType.FamilyName, elmntType.Name, elmntType.UniqueId) { IsElementType = false, CatalogElements = catElmnos };
                        mappingRules.RuleElements.Add(rElmnt);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop, but rules gathered so far are still returned after
                // logging.
                LXGj148068.ERR("[ERR] : " + ex.Message, false);
            }
            return mappingRules;
        }
    }
}

/*
 * Reads catalog data kept in Revit extensible storage under a given catalog uid. It can fetch one
 * catalog element from an instance or from the instance's type, or turn a set of elements into
 * mapping rules. GetCatElmntFromRvtElmnt chooses the element to read from the command type, reads
 * its stored string and looks up the requested id. FillMappingRules reads both the type-level and
 * the instance-level data of each element and turns each non-empty collection into a rule element.
 * Errors are logged, and the rules gathered until then are returned.
 */
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using static RENTERIX.HostApp;
using System.Windows.Media.Converters;
using RENTERIX.RVT;
using RENTERIX.SL;
using System;
using System.Collections.Generic;
using RENTERIX.Utils;
using RENTERIX.DL;
using System.Text.Json;
using TCADCATCOM.DL.Models.CalcSettings;
using TCADCATCOM.SL;
using TCADCATCOM.Utils;





namespace RENTERIX.SL
{
    public partial class CatalogCalculationSrv : ICatalogCalculationSrv
    {

       



        public CatalogElement GetCatElmntFromRvtElmnt(Document doc, RvtCmdType rvtCmdType, string rvtElmntInstId, string catElmntId, string catalogUid)
        {
            RvtExtDataStore MyDataStore = new RvtExtDataStore(catalogUid);

            if (rvtCmdType == RvtCmdType.Instance)
            {
                var instance = doc.GetElement(rvtElmntInstId);

                // The instance's stored string is read with the flag set to true, parsed, and
                // searched for catElmntId within catalogUid.
                return CatalogElement.GetCatElmntById(MyDataStore.GetData(doc, instance, true), catalogUid, catElmntId);
            }
            else if (RvtCmdType.Type == rvtCmdType)
            {
                // Type mode still receives an instance id, and the type is resolved from that
                // instance's type id.
                var instance = doc.GetElement(rvtElmntInstId);
                var type = doc.GetElement(instance.GetTypeId());
                return CatalogElement.GetCatElmntById(MyDataStore.GetData(doc, type, true), catalogUid, catElmntId);
            }
            else
            {
                // Any command type other than Instance and Type ends in this exception.
                throw new NotImplementedException($"{rvtCmdType}");
            }


        }



        public  MappingRules  FillMappingRules(UIDocument uiDoc, List<Element> elements, string elvadexCatUid)
        {
            MappingRules mappingRules = new MappingRules();
            // The list is set up before the try, so the caller gets a list even if an exception
            // stops the loop early.
            mappingRules.RuleElements = new List<RuleElement>();
            try
            {
                var currentDoc = uiDoc.Document;
                RvtExtDataStore MyDataStore = new RvtExtDataStore(elvadexCatUid);

                foreach (Element rvtElmnt in elements)
                {
                    ElementId typeId = rvtElmnt.GetTypeId();
                    // An element whose type id does not resolve to an ElementType is skipped, and
                    // so is its instance-level data.
                    if (currentDoc.GetElement(typeId) is ElementType elmntType)
                    {
                        // Both levels are read for every element, so one element can give a type
                        // rule, an instance rule, both or neither.
                        string dataElmntType = MyDataStore.GetData(currentDoc, elmntType, true);
                        string dataElmnt = MyDataStore.GetData(currentDoc, rvtElmnt, true);

                        List<CatalogElement> catElmntCollElmntType = CatalogElement.GetCatElmntColl(dataElmntType);
                        List<CatalogElement> catElmntCollElmnt = CatalogElement.GetCatElmntColl(dataElmnt);

                        if (catElmntCollElmntType.Count > 0)
                        {
                            var ruleElmnt = new RuleElement(rvtElmnt.Category.Name, elmntType.FamilyName, elmntType.Name, elmntType.UniqueId);
                            ruleElmnt.IsElementType = true; 
                            ruleElmnt.CatalogElements = catElmntCollElmntType; 
                            // Type rules go through TryAddRuleElementType because instances
                            // sharing one type reach this point again with the same type, while
                            // instance rules below are appended directly.
                            mappingRules.TryAddRuleElementType(ruleElmnt); 
                        }

                        if (catElmntCollElmnt.Count > 0)
                        {
                            // Instance rules also carry the type's family name, type name and
                            // unique id, so they are told apart from type rules only by
                            // IsElementType.
                            var ruleElmnt = new RuleElement(
                                rvtElmnt.Category.Name,
                                elmntType.FamilyName,
                                elmntType.Name,
                                elmntType.UniqueId
                            );

                            ruleElmnt.IsElementType = false; 
                            ruleElmnt.CatalogElements = catElmntCollElmnt; 
                            mappingRules.RuleElements.Add(ruleElmnt); 
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown.
                IHstApp.GetService<ILogSrv>().ERR($"Write Mapping To Element : {ex.Message}", false);
            }
            return mappingRules;
        }







    }
}

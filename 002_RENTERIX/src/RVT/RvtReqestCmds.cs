/*
 * Runs the queued Revit requests inside Revit's API context through one shared instance. Each
 * command reads its inputs from handler.ActiveDataObjectArgs by fixed position, so the order
 * RvtDataProvider passed them in is part of the contract; some commands put their answer in
 * handler.ReqestResult. Catalog entries live on an element as one JSON array in the catalog's
 * RvtExtDataStore. Each change reads the whole list, edits it and writes the whole list back
 * inside one transaction, and GetTarget decides whether the instance or its type is edited.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using Newtonsoft.Json;

using TCADCATCOM.DL.Models.CalcSettings;
using TCADCATCOM.SL;
using TCADCATCOM.Utils;

using RENTERIX.PL.Models;
using RENTERIX.PL.ViewModels;
using RENTERIX.PL.Views;

namespace RENTERIX.RVT
{
    /// <summary>
    /// The commands RvtRequestHandler runs in Revit's context, one per RvtRequestActionId. Each
    /// reads its arguments from handler.ActiveDataObjectArgs in the order RvtDataProvider queued
    /// them, and the catalog entries of an element are kept as one JSON list in its storage.
    /// </summary>
    public class RvtReqestCmds
    {
        public static RvtReqestCmds Instance { get; } = new RvtReqestCmds();

        private RvtReqestCmds()
        {
        }

        public void TestCmd(UIApplication uiapp, RvtRequestHandler handler)
        {
            // Returns the active document's title as the only result item.
            handler.ReqestResult = new List<object> { uiapp.ActiveUIDocument.Document.Title };
        }

        public void PingCommand(UIApplication uiapp, RvtRequestHandler handler)
        {
            // Expects the message string at index 0; the task dialog is modal, and the message is
            // echoed back as the result once it closes.
            var msg = (string)handler.ActiveDataObjectArgs[0];
            new TaskDialog("TElvaDex") { MainContent = msg }.Show();
            handler.ReqestResult = new List<object> { msg };
        }

        /// <summary>
        /// Shows the selected elements by category, type and instance with the catalog ids stored
        /// on each; the ids removed in the dialog are unlinked when it closes.
        /// </summary>
        public void GetModelPropsCommand(UIApplication uiapp, RvtRequestHandler handler)
        {
            // The arguments are [catalogId, elements], and each item of elements must be an
            // Element.
            var catalogId = (string)handler.ActiveDataObjectArgs[0];
            var elements = (List<object>)handler.ActiveDataObjectArgs[1];
            var doc = uiapp.ActiveUIDocument.Document;
            var store = new RvtExtDataStore(catalogId);
            var roots = new ObservableCollection<SelectedTreeViewItemM>();
            foreach (Element inst in elements)
            {
                // An element whose type id does not resolve to an ElementType is skipped, so it
                // appears neither in the tree nor in the result.
                if (doc.GetElement(inst.GetTypeId()) is not ElementType type) continue;
                // The tree has three levels, grouped by category name, then type, then instance;
                // two walls of one type give one category node, one type node and two instance
                // nodes.
                var catItem = roots.FirstOrDefault(x => x.Title == inst.Category.Name);
                if (catItem == null)
                {
                    catItem = new SelectedTreeViewItemM { Title = inst.Category.Name, Inst_Category_Name = inst.Category.Name };
                    roots.Add(catItem);
                }
                // Types are matched by numeric id within their category, so each type node is
                // created once and collects all its selected instances.
                var typeItem = catItem.Childs.FirstOrDefault(x => x.RvtObjId == type.Id.Value);
                if (typeItem == null)
                {
                    typeItem = NewTreeItem(doc, store, inst, type, type);
                    typeItem.IsType = true;
                    catItem.Childs.Add(typeItem);
                }
                // Instances are added without a duplicate check, so an element listed twice
                // appears twice.
                var instItem = NewTreeItem(doc, store, inst, type, inst);
                instItem.IsInstance = true;
                typeItem.Childs.Add(instItem);
            }
            // The result is a new list of the root nodes, taken before the dialog opens, so roots
            // added or removed in the dialog do not change it.
            handler.ReqestResult = roots.Cast<object>().ToList();

            var vm = new SelectedTreeViewVM(uiapp) { CatalogUid = catalogId, SelectedTreeViewItemMs = roots };
            vm.ShowDialog(new SelectedTreeView(), "TElvaDex");
            // All removals share one transaction; each pair is [numeric element id, entry id], and
            // a pair whose entry is no longer stored leaves that element untouched.
            using (var t = new Transaction(doc, "TElvaDex"))
            {
                t.Start();
                foreach (var pair in vm.ListElementsForDelete)
                {
                    Unlink(doc, t, store, doc.GetElement(new ElementId((long)pair[0])), (string)pair[1]);
                }
                t.Commit();
            }
        }

        /// <summary>
        /// The node's Title, RvtObjId and catalog ids come from stored, which is either the type or
        /// the instance, while the Inst and Type fields always describe the selected instance and
        /// its type.
        /// </summary>
        private static SelectedTreeViewItemM NewTreeItem(Document doc, RvtExtDataStore store, Element inst, ElementType type, Element stored)
        {
            var item = new SelectedTreeViewItemM
            {
                Title = stored.Name,
                RvtObjId = stored.Id.Value,
                IsRvtObj = true,
                Inst_UId = inst.UniqueId,
                Type_Uid = type.UniqueId,
                Inst_Category_Name = inst.Category.Name,
                Type_FamilyName = type.FamilyName,
                Type_Name = type.Name,
            };
            // One CatalogIdM is added per stored entry, in stored order.
            foreach (var catElmnt in CatalogElement.GetCatElmntColl(store.GetData(doc, stored, true)))
            {
                item.CatalogIds.Add(new CatalogIdM { Id = catElmnt.CatalogElementId });
            }
            return item;
        }

        /// <summary>
        /// Stores the edited catalog entry (rule) on the instance or on its type, in place of the
        /// entry with the same item id.
        /// </summary>
        public void UpdateCatDataCommand(UIApplication uiapp, RvtRequestHandler handler)
        {
            // The arguments are [rvtCmdType, entry, instance unique id, catalogId]; the element is
            // found by unique id, and GetTarget switches to its type for RvtCmdType.Type.
            var args = handler.ActiveDataObjectArgs;
            var rvtCmdType = (RvtCmdType)args[0];
            var catElmnt = (CatalogElement)args[1];
            var catalogId = (string)args[3];
            var doc = uiapp.ActiveUIDocument.Document;
            var target = GetTarget(doc, doc.GetElement((string)args[2]), rvtCmdType);
            var store = new RvtExtDataStore(catalogId);
            using (var t = new Transaction(doc, "TElvaDex"))
            {
                t.Start();
                var catElmnts = CatalogElement.GetCatElmntColl(store.GetData(doc, target, true));
                // Removing before adding leaves exactly one entry with this id, now at the end;
                // for stored A, B, C with B edited, the saved list is A, C, B(edited).
                catElmnts.RemoveAll(x => x.CatalogElementId == catElmnt.CatalogElementId);
                catElmnts.Add(catElmnt);
                store.SaveData(doc, t, target, JsonConvert.SerializeObject(catElmnts));
                t.Commit();
            }
        }

        public void UnLinkCatDataCommand(UIApplication uiapp, RvtRequestHandler handler)
        {
            var args = handler.ActiveDataObjectArgs;
            var doc = uiapp.ActiveUIDocument.Document;
            // The arguments are [numeric element id, entry id, catalogId].
            var store = new RvtExtDataStore((string)args[2]);
            using (var t = new Transaction(doc, "TElvaDex"))
            {
                t.Start();
                Unlink(doc, t, store, doc.GetElement(new ElementId((long)args[0])), (string)args[1]);
                t.Commit();
            }
        }

        private static void Unlink(Document doc, Transaction t, RvtExtDataStore store, Element element, string catElmntId)
        {
            var catElmnts = CatalogElement.GetCatElmntColl(store.GetData(doc, element, true));
            // Writes only when something was removed, so an id that is not stored leaves the
            // storage untouched.
            if (catElmnts.RemoveAll(x => x.CatalogElementId == catElmntId) > 0)
            {
                store.SaveData(doc, t, element, JsonConvert.SerializeObject(catElmnts));
            }
        }

        /// <summary>
        /// Gives the catalog item to each listed element, or to its type, unless it holds it
        /// already.
        /// </summary>
        public void AddCatalogDataById(UIApplication uiapp, RvtRequestHandler handler)
        {
            var args = handler.ActiveDataObjectArgs;
            var catalogId = (string)args[0];
            var itemId = (string)args[1];
            // The arguments are [catalogId, itemId, element ids, rvtCmdType].
            var rvtCmdType = (RvtCmdType)args[3];
            var doc = uiapp.ActiveUIDocument.Document;
            var store = new RvtExtDataStore(catalogId);
            int count = 0;
            using (var t = new Transaction(doc, "TElvaDex"))
            {
                t.Start();
                // Distinct drops repeated targets, and the Exists check below also skips any
                // target that already holds the item, so count grows only for targets actually
                // written.
                foreach (var target in ((List<long>)args[2]).Select(id => GetTarget(doc, doc.GetElement(new ElementId(id)), rvtCmdType)).Distinct())
                {
                    var catElmnts = CatalogElement.GetCatElmntColl(store.GetData(doc, target, true));
                    if (catElmnts.Exists(x => x.CatalogElementId == itemId)) continue;
                    catElmnts.Add(new CatalogElement(catalogId, itemId, string.Empty));
                    store.SaveData(doc, t, target, JsonConvert.SerializeObject(catElmnts));
                    count++;
                }
                t.Commit();
            }
            // The result is the number of targets that received the item, or 0 when all of them
            // already held it.
            handler.ReqestResult = new List<object> { count };
        }

        /// <summary>
        /// Applies the rules of a mapping file: an element gets the entries of the type rule and
        /// of the instance rule that name its type.
        /// </summary>
        public void ImportCatDataCommand(UIApplication uiapp, RvtRequestHandler handler)
        {
            var args = handler.ActiveDataObjectArgs;
            // The arguments are [mappingRules, elements, catalogId].
            var mappingRules = (MappingRules)args[0];
            var doc = uiapp.ActiveUIDocument.Document;
            var store = new RvtExtDataStore((string)args[2]);
            using (var t = new Transaction(doc, "TElvaDex"))
            {
                t.Start();
                foreach (Element element in (List<object>)args[1])
                {
                    if (doc.GetElement(element.GetTypeId()) is not ElementType type) continue;
                    // Rules are matched by the type's UniqueId; a type rule writes to the type and
                    // an instance rule to the element. Each SaveData replaces the whole stored
                    // list, so existing entries are overwritten, a later matching rule of the same
                    // kind wins, and a type shared by many elements is rewritten once per element.
                    foreach (var rule in mappingRules.RuleElements.Where(x => x.RvtTypeUID == type.UniqueId))
                    {
                        store.SaveData(doc, t, rule.IsElementType ? type : element, JsonConvert.SerializeObject(rule.CatalogElements));
                    }
                }
                t.Commit();
            }
        }

        public void RemoveCatDataCommand(UIApplication uiapp, RvtRequestHandler handler)
        {
            var args = handler.ActiveDataObjectArgs;
            var doc = uiapp.ActiveUIDocument.Document;
            // The arguments are [elements, catalogId].
            var store = new RvtExtDataStore((string)args[1]);
            using (var t = new Transaction(doc, "TElvaDex"))
            {
                t.Start();
                foreach (Element element in (List<Element>)args[0])
                {
                    // Clears both the element and, when it has one, its type, so other instances
                    // of that type lose their type-level entries too.
                    store.SaveData(doc, t, element, string.Empty);
                    if (doc.GetElement(element.GetTypeId()) is ElementType type)
                        store.SaveData(doc, t, type, string.Empty);
                }
                t.Commit();
            }
        }

        private static Element GetTarget(Document doc, Element instance, RvtCmdType rvtCmdType)
        {
            // RvtCmdType.Type selects the instance's type element; any other value keeps the
            // instance.
            return rvtCmdType == RvtCmdType.Type ? doc.GetElement(instance.GetTypeId()) : instance;
        }
    }
}

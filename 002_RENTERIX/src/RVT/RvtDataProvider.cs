/*
 * Bridges the panel and the Revit API in two ways. Read methods run at once against
 * RvtUIApp.ActiveUIDocument, so RvtUIApp must be set, by RvtEvents or a command, before any is
 * called. Request methods only store their arguments on the shared RvtRequestHandler, mark the
 * action id and raise the external event. Revit later runs the matching RvtReqestCmds method,
 * which reads those arguments back by position. Every request call replaces the handler's
 * ActiveDataObjectArgs list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using TCADCATCOM.DL.Models.CalcSettings;
using TCADCATCOM.Utils;

using RENTERIX.SL;

namespace RENTERIX.RVT
{
    /// <summary>
    /// The Revit side of the jobs. Reads run at once on the active document; every change to the
    /// model is queued as a request and runs in Revit's context when the external event is
    /// raised (RvtRequestHandler, RvtReqestCmds).
    /// </summary>
    public class RvtDataProvider
    {
        private readonly ExternalEvent _exEvent;
        private readonly RvtRequestHandler _handler;

        public RvtDataProvider(ExternalEvent exEvent, RvtRequestHandler handler)
        {
            _exEvent = exEvent;
            _handler = handler;
        }

        /// <summary>
        /// Set from outside by RvtEvents and by each command before it runs; it is null until one
        /// of them has run, and the read methods dereference it.
        /// </summary>
        public UIApplication RvtUIApp { get; set; }

        /// <summary>
        /// Order matters: arguments first, then the action id, then Raise, so the handler finds
        /// this call's arguments when Revit runs it. params keeps the arguments in call order; for
        /// example, UnlinkCatData stores [rvtObjId, catElmntIdForRemove, catalogId].
        /// </summary>
        private void MakeRequest(RvtRequestActionId id, params object[] args)
        {
            _handler.ActiveDataObjectArgs = args.ToList();
            _handler.Request.Make(id);
            _exEvent.Raise();
        }

        #region Reads

        /// <summary>
        /// The calculation rules (SelEls, VisEls, AllRvt, SelectedElmnts) give the report rows of
        /// FillCalcReport; SpExtCatElmntIdRvtElmnts gives one row per element with its id and
        /// stored entries; the other rules give the elements themselves.
        /// </summary>
        public List<object> GetRvtElements(GetRvtElementsRule rule, string catalogUid)
        {
            // Every case reads the document at once; nothing here is queued through the external
            // event.
            UIDocument uiDoc = RvtUIApp.ActiveUIDocument;
            ICatalogCalculationSrv calcSrv = HostApp.IHstApp.GetService<ICatalogCalculationSrv>();
            switch (rule)
            {
                // Both selection rules give the same report built from the current selection.
                case GetRvtElementsRule.SelEls:
                case GetRvtElementsRule.SelectedElmnts:
                    return calcSrv.FillCalcReport(uiDoc, uiDoc.GetActiveRvtDocSelection(), catalogUid);
                case GetRvtElementsRule.VisEls:
                    return calcSrv.FillCalcReport(uiDoc, uiDoc.GetViewElements(), catalogUid);
                case GetRvtElementsRule.AllRvt:
                    return calcSrv.FillCalcReport(uiDoc, uiDoc.GetAllProjElementsWithTypes(), catalogUid);
                case GetRvtElementsRule.SelectedRvtElmnts:
                    return uiDoc.GetActiveRvtDocSelection().Cast<object>().ToList();
                case GetRvtElementsRule.AsigmentedRvtElmnts:
                    return uiDoc.FilterElementsWithData(uiDoc.GetAllProjElementsWithTypes(), catalogUid).Cast<object>().ToList();
                // The two rules share one filter over all project elements and their types.
                case GetRvtElementsRule.NotAsigmentedRvtElmnts:
                case GetRvtElementsRule.WithoutDataRvtElmnts:
                    return uiDoc.FilterElementsWithoutData(uiDoc.GetAllProjElementsWithTypes(), catalogUid).Cast<object>().ToList();
                case GetRvtElementsRule.SpExtCatElmntIdRvtElmnts:
                    var rows = new List<object>();
                    var doc = uiDoc.Document;
                    var store = new RvtExtDataStore(catalogUid);
                    // One ExpandoObject per element holding data for this catalog: Id is the
                    // element's numeric id, and SharedParametersRules lists the type's entries
                    // first and then the instance's, so an item stored on both appears twice.
                    foreach (var element in uiDoc.FilterElementsWithData(uiDoc.GetAllProjElementsWithTypes(), catalogUid))
                    {
                        dynamic row = new System.Dynamic.ExpandoObject();
                        row.Id = element.Id.Value;
                        row.SharedParametersRules = CatalogElement.GetCatElmntColl(store.GetData(doc, doc.GetElement(element.GetTypeId()), true))
                            .Concat(CatalogElement.GetCatElmntColl(store.GetData(doc, element, true))).ToList();
                        rows.Add(row);
                    }
                    return rows;
                default:
                    // Any other rule returns every project element together with its types.
                    return uiDoc.GetAllProjElementsWithTypes().Cast<object>().ToList();
            }
        }

        public void ShowSelectedElmnts(List<long> elementIds, RvtCmdType rvtCmdType, string catalogUid, bool selectOnly)
        {
            RvtUIApp.ActiveUIDocument.ShowSelectedElmnts(elementIds, rvtCmdType, catalogUid, selectOnly);
        }

        public MappingRules GetRvtMaping(List<object> rvtElements, string catalogUid)
        {
            // Every item of rvtElements must be an Element; Cast throws InvalidCastException at
            // the first that is not.
            return HostApp.IHstApp.GetService<ICatalogCalculationSrv>().FillMappingRules(RvtUIApp.ActiveUIDocument, rvtElements.Cast<Element>().ToList(), catalogUid);
        }

        public void ExportProjElements(object rvtUiDoc, string catalogUid)
        {
            ((UIDocument)rvtUiDoc).GetProjectData(catalogUid);
        }

        public void ExportSelectedElements(object rvtUiDoc)
        {
            var uiDoc = (UIDocument)rvtUiDoc;
            // The catalog uid comes from MainVM's active catalog, not from a parameter.
            uiDoc.GetRvtElements(uiDoc.GetActiveRvtDocSelection(), HostApp.IHstApp.GetService<PL.ViewModels.MainVM>().ActiveCatalogInfo.Uid);
        }

        public bool IsRvtElmntContainJoin(string rvtElmntInstId)
        {
            var doc = RvtUIApp.ActiveUIDocument.Document;
            // The element is looked up by unique id; the result is true when Revit reports at
            // least one element joined to it.
            return JoinGeometryUtils.GetJoinedElements(doc, doc.GetElement(rvtElmntInstId)).Count > 0;
        }

        [DllImport("user32.dll")]
        private static extern bool SetCursorPos(int x, int y);

        [DllImport("user32.dll")]
        private static extern void mouse_event(uint dwFlags, uint dx, uint dy, uint dwData, UIntPtr dwExtraInfo);

        /// <summary>
        /// Clicks the middle of Revit's main window, where the active view is, so that Revit takes
        /// the focus back from the panel.
        /// </summary>
        public void MoveMouseToActiveViewAndLeftClick()
        {
            // The target is the centre of the main window; with extents Left 0, Right 1920, Top 0
            // and Bottom 1080, the cursor goes to (960, 540), using integer division.
            Rectangle rect = RvtUIApp.MainWindowExtents;
            SetCursorPos((rect.Left + rect.Right) / 2, (rect.Top + rect.Bottom) / 2);
            mouse_event(0x0002, 0, 0, 0, UIntPtr.Zero);
            mouse_event(0x0004, 0, 0, 0, UIntPtr.Zero);
        }

        #endregion

        #region Requests

        /// <summary>
        /// Request methods return as soon as the event is raised; any result appears later, when
        /// the command sets handler.ReqestResult.
        /// </summary>
        public void Test(string msg)
        {
            MakeRequest(RvtRequestActionId.TEST, msg);
        }

        public void TestHostApp()
        {
            // NONE carries no arguments, so the handler's argument list becomes empty.
            MakeRequest(RvtRequestActionId.NONE);
        }

        public void GetRvtSelectedItemsProps(string catalogId, List<object> elements)
        {
            MakeRequest(RvtRequestActionId.GET_RVT_SELECTED_ITEMS_PROPS, catalogId, elements);
        }

        /// <summary>
        /// Gives the catalog item to the elements selected now.
        /// </summary>
        public void UpdateCatalogData(string catalogId, string itemId, RvtCmdType rvtCmdType)
        {
            // The selection is read now and only the numeric ids travel with the request, so a
            // selection change before Revit runs it has no effect.
            var instIds = RvtUIApp.ActiveUIDocument.GetActiveRvtDocSelection().Select(x => x.Id.Value).ToList();
            UpdateCatalogDataById(catalogId, itemId, instIds, rvtCmdType);
        }

        public void UpdateCatalogDataById(string catalogId, string itemId, List<long> instIds, RvtCmdType rvtCmdType)
        {
            // The order [catalogId, itemId, instIds, rvtCmdType] must match the indexes that
            // AddCatalogDataById reads.
            MakeRequest(RvtRequestActionId.ADD_CATALOG_DATA_BY_ID, catalogId, itemId, instIds, rvtCmdType);
        }

        public void UpdateCatData(RvtCmdType rvtCmdType, CatalogElement catElmnt, string rvtElmntInstId, string catalogId)
        {
            // UpdateCatDataCommand reads these as [0] type, [1] entry, [2] instance unique id and
            // [3] catalog id.
            MakeRequest(RvtRequestActionId.UPDATE_CAT_DATA, rvtCmdType, catElmnt, rvtElmntInstId, catalogId);
        }

        public void UnlinkCatData(long rvtObjId, string catElmntIdForRemove, string catalogId)
        {
            // The id is the numeric element id, and the entry is removed from that element itself,
            // not from its type.
            MakeRequest(RvtRequestActionId.UNLINK_CAT_DATA, rvtObjId, catElmntIdForRemove, catalogId);
        }

        public void ImportCatData(MappingRules mappingRules, List<object> rvtElements, string catalogId)
        {
            // rvtElements must hold Element objects, because ImportCatDataCommand casts each one.
            MakeRequest(RvtRequestActionId.IMPORT_CAT_DATA, mappingRules, rvtElements, catalogId);
        }

        public void RemoveAllRvtMapSettings(List<Element> rvtElements, string catalogId)
        {
            MakeRequest(RvtRequestActionId.REMOVE_CAT_DATA, rvtElements, catalogId);
        }

        public void CopyElements(string catalogId, View sourceView, List<ElementId> elementsToCopy)
        {
            // Unlike the other changes, this one is not queued through MakeRequest: it calls the
            // store at once, with the document's active view as the destination.
            var doc = RvtUIApp.ActiveUIDocument.Document;
            new RvtExtDataStore(catalogId).CopyElements(sourceView, elementsToCopy, doc, doc.ActiveView);
        }

        #endregion
    }
}

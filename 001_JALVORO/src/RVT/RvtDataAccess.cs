/*
 * Extension methods on a Revit UIDocument that gather model elements from the whole project, the
 * current selection or the active view. They read the catalog data stored on each element and on
 * its type through RvtExtDataStore, split elements by whether that data exists, flatten them into
 * dynamic records, and find the elements that carry a given catalog entry. The lists produced by
 * the collector methods are what the filtering, record and lookup methods expect as input.
 * ShowSelectedElmnts turns ids back into element ids, then zooms to and selects them. A small
 * geometry helper casts a short ray from a curve's midpoint to find a wall lying along it.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using static RENTERIX.HostApp;
using NPOI.SS.Formula.Functions;
using System;
using System.Collections.Generic;
using System.Linq;
using RENTERIX.PL.ViewModels;
using TCADCATCOM.DL.Models;
using TCADCATCOM.DL.Models.CalcSettings;
using TCADCATCOM.SL;
using TCADCATCOM.Utils;
using Parameter = Autodesk.Revit.DB.Parameter;

namespace RENTERIX.RVT
{
    public static class RvtDataAccess
    {
        public static RvtProjCatalogData GetProjectData(this UIDocument uiDoc,string catalogUid)
        {
            RvtProjCatalogData rvtProjCatalogData = new RvtProjCatalogData();
            // Elements are collected once, and the same list is passed to both following calls, so
            // they work on identical input.
            var rvtElements = uiDoc.GetAllProjElementsWithTypes();
            uiDoc.ExportToExcelRvtDels(rvtElements, catalogUid); 
            uiDoc.GetAllProjElementsWithTypesByCategory(rvtElements);
           
            return rvtProjCatalogData;    
        }

        /// <summary>
        /// For each element, reads the stored JSON on the instance and, when the element can take a
        /// type, on its type. Both use the false flag of GetData and are deserialized into RvtData
        /// lists.
        /// </summary>
        static List<Element> ExportToExcelRvtDels(this UIDocument uiDoc, List<Element> rvtElements, string catalogUid)
        {
            var _storageServiceInst = new RvtExtDataStore(catalogUid);
            var doc = uiDoc.Document;
            
            foreach(var rvtElement in rvtElements)
            {
                try
                {
                    var _JsElmntObj = _storageServiceInst.GetData(doc, rvtElement, false);
                    var rvtDataList = HostApp.IHstApp.GetService<IJsonSrv>().DeserializeObject<List<RvtData>>(_JsElmntObj);
                    // Starts empty so that the count test below still works for elements that
                    // cannot have a type assigned.
                    List<RvtData> attachedTypeDatas = new List<RvtData>();
                    if (rvtElement.CanHaveTypeAssigned())
                    {
                        var typeId = rvtElement.GetTypeId();
                        var elementType = doc.GetElement(typeId);
                        var _typeJsElmntObj = _storageServiceInst.GetData(doc, elementType, false);
                        attachedTypeDatas = HostApp.IHstApp.GetService<IJsonSrv>().DeserializeObject<List<RvtData>>(_typeJsElmntObj);
                    }
                    if (rvtDataList.Count != 0 || attachedTypeDatas.Count != 0)
                    {
                        var mappingElements = new MappingElements();
                        mappingElements.RvtAttachedInst = rvtDataList;
                        mappingElements.RvtAttachedType = attachedTypeDatas;
                    }
                }
                catch (Exception ex)
                {
                    // The catch sits inside the loop, so a failure on one element is logged and
                    // the remaining elements are still processed.
                    HostApp.IHstApp.GetService<ILogSrv>().ERR("خطا در دسترسی به داده های دیتاز افزوده : " + ex.Message);
                    continue;
                }

            }
            return null;
        }

        /// <summary>
        /// SetElementIds replaces the current selection with the given ids rather than adding to
        /// it.
        /// </summary>
        public static void SelectElements(this UIDocument uiDoc, List<ElementId> elements)
        {
            uiDoc.Selection.SetElementIds(elements);
        }

        public static List<RvtCategory> GetAllProjElementsWithTypesByCategory(this UIDocument uiDoc, List<Element> rvtElements)
        {
            var catRvts = new List<RvtCategory>();
            // GroupBy keeps the order in which each category name first appears. For example, the
            // input Walls, Doors, Walls yields two groups, Walls then Doors. An element with a
            // null Category would throw here; lists from GetAllProjElementsWithTypes never contain
            // one.
            var elementsGroupedByCategory = rvtElements.GroupBy(e => e.Category.Name)
                                                        .Select(catGroup => new { GroupName = catGroup.Key, Elements = catGroup.ToList() });

            // بازه خواندن اطلاعات هر عنصر
            foreach (var catRvt in elementsGroupedByCategory)
            {
                var catRvtNew = new RvtCategory() { Name = catRvt.GroupName };
                var rvtFamillies = new List<RvtFamily>();
                catRvts.Add(catRvtNew);
            }
            return catRvts;
        }

        public static List<Element> GetAllProjElementsWithTypes(this UIDocument uiDoc)
        {
            var elements = new List<Element>();
            var doc = uiDoc.Document;
            var activeView = uiDoc.ActiveView;
            // The collector spans the whole document and returns instances only. The visibility
            // test further down is still made against the active view.
            var collector = new FilteredElementCollector(doc).WhereElementIsNotElementType();

            foreach (var elementInst in collector.Where(x => x.Category != null
                                                            && x.Category.CategoryType == CategoryType.Model
                                                            && x.CanHaveTypeAssigned()).ToList())
            {
                // The category check repeats the one in the Where clause. The type id must also be
                // valid and the element visible according to RvtVersionHelper.
                if (elementInst.Category != null && ElementId.InvalidElementId != elementInst.GetTypeId()
                                                  && RvtVersionHelper.IsElementVisibleInView(activeView, elementInst))
                {
                    elements.Add(elementInst);
                }
            }

            return elements;
        }


        /// <summary>
        /// Keeps an element when its type data or its instance data holds at least one catalog
        /// entry. Elements whose type id does not resolve to an ElementType are skipped.
        /// </summary>
        public static List<Element> FilterElementsWithData(this UIDocument uiDoc, List<Element> elements, string elvadexKatUid)
        {
            var result = new List<Element>();
            var doc = uiDoc.Document;

            // The try wraps the whole loop, so the first exception ends the scan and returns only
            // the elements matched up to that point.
            try
            {
                foreach (var elementInst in elements)
                {
                    var elementTypeId = elementInst.GetTypeId();
                    if (doc.GetElement(elementTypeId) is ElementType elementType)
                    {
                        var _storageServiceInst = new RvtExtDataStore(elvadexKatUid);
                        var _typeJsElmntObj = _storageServiceInst.GetData(doc, elementType, true);
                        var _instJsElmntObj = _storageServiceInst.GetData(doc, elementInst, true);

                        var matchingCatalogEntries_Type = CatalogElement.GetCatElmntColl(_typeJsElmntObj);
                        var matchingCatalogEntries_Inst = CatalogElement.GetCatElmntColl(_instJsElmntObj);

                        if (matchingCatalogEntries_Type.Count > 0 || matchingCatalogEntries_Inst.Count > 0)
                            result.Add(elementInst);
                    }
                }
            }
            catch (Exception ex)
            {
                HostApp.IHstApp.GetService<ILogSrv>().ERR("خطا در دسترسی به داده های دیتاز افزوده : " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// This is the complement of FilterElementsWithData and keeps elements with no entries on
        /// either the type or the instance. An element without a resolvable ElementType is skipped
        /// by both methods, so it appears in neither result.
        /// </summary>
        public static List<Element> FilterElementsWithoutData(this UIDocument uiDoc, List<Element> elements, string elvadexKatUid)
        {
            var result = new List<Element>();
            var doc = uiDoc.Document;

            try
            {
                foreach (var elementInst in elements)
                {
                    var elementTypeId = elementInst.GetTypeId();
                    if (doc.GetElement(elementTypeId) is ElementType elementType)
                    {
                        var _storageServiceInst = new RvtExtDataStore(elvadexKatUid);
                        var _typeJsElmntObj = _storageServiceInst.GetData(doc, elementType, true);
                        var _instJsElmntObj = _storageServiceInst.GetData(doc, elementInst, true);

                        var matchingCatalogEntries_Type = CatalogElement.GetCatElmntColl(_typeJsElmntObj);
                        var matchingCatalogEntries_Inst = CatalogElement.GetCatElmntColl(_instJsElmntObj);

                        if (matchingCatalogEntries_Type.Count == 0 && matchingCatalogEntries_Inst.Count == 0)
                            result.Add(elementInst);
                    }
                }
            }
            catch (Exception ex)
            {
                HostApp.IHstApp.GetService<ILogSrv>().ERR("خطا در دسترسی به داده های دیتاز افزوده : " + ex.Message);
            }

            return result;
        }

        private static double CalculatePrize(string catId, Parameter prizeParam)
        {
            return 0.0;
        }

        /// <summary>
        /// Starts from the ids currently selected in the UI. Unlike the project collector, it does
        /// not require a Model category or CanHaveTypeAssigned; it needs only a category, a valid
        /// type id and visibility in the active view.
        /// </summary>
        public static List<Element> GetActiveRvtDocSelection(this UIDocument uiDoc)
        {
            var elements = new List<Element>();
            var activeView = uiDoc.ActiveView;
            var doc = uiDoc.Document;
            var selection = uiDoc.Selection.GetElementIds().ToList();
            foreach (var item in selection)
            {
                var elementInst = doc.GetElement(item);
                if (elementInst.Category != null && ElementId.InvalidElementId != elementInst.GetTypeId()
                                                  && RvtVersionHelper.IsElementVisibleInView(activeView, elementInst))
                {
                    elements.Add(elementInst);
                }
            }
            return elements;
        }

        public static List<Element> GetViewElements(this UIDocument uiDoc)
        {
            var activeView = uiDoc.ActiveView;
            var doc = uiDoc.Document;
            // The collector is scoped to doc.ActiveView, while visibility is tested against
            // uiDoc.ActiveView. There is no check for a valid type id here, unlike the selection
            // and project collectors.
            var elements = new FilteredElementCollector(doc, doc.ActiveView.Id)
                           .WhereElementIsNotElementType()
                           .Where(x => x.Category != null
                                                            && x.Category.CategoryType == CategoryType.Model
                                                            && x.CanHaveTypeAssigned()
                                                            && RvtVersionHelper.IsElementVisibleInView(activeView, x))
                           .ToList();

            return elements;
        }

        /// <summary>
        /// Builds one ExpandoObject per element, holding the category, the instance and type ids as
        /// long values, the unique ids, the family name and the type name. Elements without a
        /// resolvable ElementType are left out.
        /// </summary>
        public static List<object> GetRvtElements(this UIDocument uiDoc, List<Element> model, string elvadexKatUid)
        {
            var elementsList = new List<object>();
            // Any exception stops the loop, logs a warning and returns the records built so far.
            try
            {
                
                var doc = uiDoc.Document;

                foreach (var elementInst in model)
                {
                    var elementTypeId = elementInst.GetTypeId();
                    if (doc.GetElement(elementTypeId) is ElementType elementType)
                    {
                        dynamic element = new System.Dynamic.ExpandoObject();
                        element.CategoryName = elementInst.Category.Name;
                        element.CategoryId = elementInst.Category.Id.Value;
                        element.Id = elementInst.Id.Value;
                        element.UniqueId = elementInst.UniqueId;
                        element.FamilyName = elementType.FamilyName;
                        element.Name = ((Element)elementType).Name;
                        element.TypeId = ((Element)elementType).Id.Value;
                        element.TypeUniqueId = ((Element)elementType).UniqueId;
                        elementsList.Add(element);
                    }
                }
            }
            catch (Exception ex)
            {
                HostApp.IHstApp.GetService<ILogSrv>().WRN("خطا در خواندن اطلاعات هر محصول : " + ex.Message);
            }
            return elementsList;
        }

        private static XYZ RotateCounterclockwise(XYZ p)
        {
            // Rotates 90 degrees counterclockwise about Z, keeping Z unchanged. For example,
            // (1,0,0) becomes (0,1,0).
            double x = -p.Y;
            double y = p.X;
            double z = p.Z;
            return new XYZ(x, y, z);
        }

        public static XYZ GetRightDirection(XYZ direction)
        {
            // Negating and then rotating maps (x,y,z) to (y,-x,-z), which is the clockwise
            // perpendicular in plan. For example, (0,1,0) gives (1,0,0). A horizontal direction
            // keeps z at 0.
            return RotateCounterclockwise(direction.Negate());
        }

        public static Element GetElementByRay(UIApplication app, Document doc, View3D view3d, Curve c)
        {
            // كشيدن خط ديگر از وسط به سمت جلو قاب با دامنه محدود
            Element elem = null;
            // The unit direction of the curve. Evaluate with true below uses a normalized
            // parameter, so 0.5 is the midpoint.
            XYZ dirStart = (c.GetEndPoint(1) - c.GetEndPoint(0)).Normalize();
            XYZ up = 1 * XYZ.BasisZ;

            var fromPart = 0.1 * RotateCounterclockwise(dirStart);
            var centerPoint = c.Evaluate(0.5, true);
            // The ray starts 0.1 internal units to the left of the curve and one unit above its
            // midpoint, then points right, back across the curve. Example: for the curve (0,0,0)
            // to (10,0,0), the start is (5,0.1,1) and the direction is (0,-1,0).
            var startPointRay = centerPoint + fromPart + up;

            // Only wall elements are hit, and linked models are ignored. The intersection runs in
            // the given 3D view.
            ReferenceIntersector refIntersector = new ReferenceIntersector(new ElementCategoryFilter(BuiltInCategory.OST_Walls), FindReferenceTarget.Element, view3d);
            refIntersector.FindReferencesInRevitLinks = false;
            XYZ dir = GetRightDirection(dirStart);
            var resp = refIntersector.FindNearest(startPointRay, dir);
            Reference refFace = null;
            if (resp != null)
            {
                // Because the start is offset by 0.1, only hits within about 0.01 beyond the
                // curve's line are accepted. In the example above, a wall face at y=0 is at 0.1
                // and is kept, while one at y=-0.02 is at 0.12 and is rejected. The lower bound
                // discards hits at the start point itself.
                if (resp.Proximity > 0.00000001 && resp.Proximity < 0.11)
                {
                    refFace = resp.GetReference();
                    if (refFace != null)
                    {
                        elem = doc.GetElement(refFace);
                    }
                }
            }
            return elem;
        }

        /// <summary>
        /// Scans the stored type data and instance data of each element for the catalog entry whose
        /// CatalogElementId equals notDeclaredCatId. Each hit produces one NotDeclaredCatItem that
        /// carries the element's names, ids and the matching entry.
        /// </summary>
        public static List<NotDeclaredCatItem> GetCatFromRvtElmnts(this Autodesk.Revit.UI.UIDocument uiDoc, List<object> model, string elvadexKatUid, string notDeclaredCatId)
        {
            var result = new List<NotDeclaredCatItem>();
            try
            {
                var _storageServiceInst = new RvtExtDataStore(elvadexKatUid);
                var doc = uiDoc.Document;
                // Each item in model is cast to Element. A non-Element item throws here, which
                // ends the scan through the catch below and returns the items found so far.
                foreach (Element elementInst in model)
                {
                    var elementTypeId = elementInst.GetTypeId();
                    if (doc.GetElement(elementTypeId) is ElementType elementType)
                    {
                        var typeData = _storageServiceInst.GetData(doc, elementType, true);
                        var instData = _storageServiceInst.GetData(doc, elementInst, true);

                        var typeCats = CatalogElement.GetCatElmntColl(typeData);
                        var instCats = CatalogElement.GetCatElmntColl(instData);

                        if (typeCats.Count > 0)
                        {
                            // Find returns only the first match, so duplicates of the same id
                            // within one list produce a single item.
                            var result_TypeCat = typeCats.Find(x => x.CatalogElementId.Equals(notDeclaredCatId));
                            if (result_TypeCat != null)
                            { 
                                result.Add(new NotDeclaredCatItem(elementInst.Category.Name, elementType.FamilyName, ((Element)elementType).Name, elementInst.Id.Value, elementInst.UniqueId, ((Element)elementType).UniqueId, RvtCmdType.RvtElement, result_TypeCat));
                            }
                        }

                        // Instance entries are searched whether or not the type has entries. A
                        // match on both adds two items for the same element.
                        if (instCats.Count > 0)
                        {
                            var result_InstTypeCat = instCats.Find(x => x.CatalogElementId.Equals(notDeclaredCatId));
                            if (result_InstTypeCat != null)
                            {
                                result.Add(new NotDeclaredCatItem(elementInst.Category.Name, elementType.FamilyName, ((Element)elementType).Name, elementInst.Id.Value, elementInst.UniqueId, ((Element)elementType).UniqueId, RvtCmdType.RvtElement, result_InstTypeCat));
                            }
                        }
                    }
                    
                }
            }
            catch (Exception ex)
            {
                HostApp.IHstApp.GetService<ILogSrv>().WRN("خطا در پیدا کردن کاتالوگ های تعیین نشده : " + ex.Message);
            }
            return result;
        }
        /// <summary>
        /// TypeSelect ids are treated as type ids and expanded to all their instances, while
        /// Selected ids are used as element ids directly. Any other command type leaves the result
        /// empty.
        /// </summary>
        public static void ShowSelectedElmnts(this UIDocument uiDoc, List<long> elementsIDs, RvtCmdType rvtCmdType, string elvadexUid, bool selectOnly = false)
        {
            var mainVm = IHstApp.GetService<MainVM>();
            var doc = uiDoc.Document;
            var result = new List<ElementId>();
            if(rvtCmdType == RvtCmdType.TypeSelect)
            {
                result = GetMatchingElmntsFromCat(elementsIDs,doc);
            }
            else if(rvtCmdType == RvtCmdType.Selected) 
            {
                result = GetMatchingElmntsFromElmnt(elementsIDs, doc);
            }
            // The status bar is updated before the empty check, so a count of zero is reported as
            // well.
            mainVm.StatusBar.Message = string.Format("تعداد {0} نمایش داده شد :));", result.Count);

            if (result.Count == 0)
            {
                return;
            }
            // ShowElements runs first to bring the elements into view, and the selection is then
            // replaced. With selectOnly set, only the selection changes.
            if (!selectOnly)
            {
                uiDoc.ShowElements(result);
            }
            uiDoc.SelectElements(result);
        }

        /// <summary>
        /// Each id is read as a type id and expanded to every instance of that type in the
        /// document. Ids that do not resolve to an ElementType are skipped. A type listed twice
        /// adds its instances twice.
        /// </summary>
        private static List<ElementId> GetMatchingElmntsFromCat(List<long> elementsIDs, Document doc)
        {
            var result = new List<ElementId>();
            foreach (var elemntId in elementsIDs) 
            {
                var elementType = doc.GetElement(new ElementId(elemntId)) as ElementType;
                if (elementType != null)
                {
                    GetMatchingElmntsSameType(doc, elementType).ToList().ForEach(x => result.Add(x.Id));
                }
            }
            return result;
        }

        /// <summary>
        /// Ids are wrapped into ElementId unchanged, with no check that the elements exist.
        /// </summary>
        private static List<ElementId> GetMatchingElmntsFromElmnt(List<long> elementsIDs, Document doc)
        {
            var result = new List<ElementId>();
            foreach (var elemntId in elementsIDs)
            {
                result.Add(new ElementId(elemntId));
            }
            return result;
        }

        private static FilteredElementCollector GetMatchingElmntsSameType(Document doc, ElementType elementType)
        {
            // Matches instances whose type parameter equals the given type id, across the whole
            // document rather than a single view. The collector is returned unevaluated and is
            // enumerated by the caller's ToList.
            var rule = new FilterElementIdRule(new ParameterValueProvider(new ElementId(BuiltInParameter.ELEM_TYPE_PARAM)), new FilterNumericEquals(), elementType.Id);
            var filter = new ElementParameterFilter(rule);

            //Get Element
            return new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .WherePasses(filter);
        }

    }
}

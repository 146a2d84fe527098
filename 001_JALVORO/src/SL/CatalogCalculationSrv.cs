/*
 * Prices Revit elements against catalog items from the catalog service, and assigns elements to
 * rooms. The two calculation methods share one pattern: for each catalog id, fetch the item with
 * GetCatalogItemById, read its Rvt_mapping_per_version string and a named element parameter, and
 * add value times Price to a local total. Any exception in either method is caught and its message
 * logged through the log service, so it never reaches the caller. FindRoomElements changes the
 * RoomRvt objects in the list it is given and returns that same list.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using RENTERIX.PL.Models;
using TCADCATCOM.DL.Models;

namespace RENTERIX.SL
{
    public partial class CatalogCalculationSrv : ICatalogCalculationSrv
    {


        #region Public Methods

        /// <summary>
        /// The catalog item found by catId picks the branch: Revit unit type "Parametro" prices
        /// each child element for each of its catalog ids, otherwise unit uid "Nbr_Unids" only
        /// counts catalog ids, and any other unit does nothing.
        /// </summary>
        public void CalculateRvtTypeItem(IList<SelectedTreeViewItemM> childs, Autodesk.Revit.DB.Document doc, string decCatUID, long rvtObjId, string catId)
        {
             

            double projectTotall = 0;
            int testNumberOfParameters = 0;
             
            try
            {
                List<ElementId> elemIdsFromRvtParams = new List<ElementId>();

                
                TreeItemM selectedCatalogItem = HostApp.IHstApp.GetService<ICatalogSrv>().GetCatalogItemById(decCatUID, catId);


                if (selectedCatalogItem.UnitsCatalogM.UnitsRvt.Type.Equals("Parametro"))//Parametros de proyecto
                {

                   



                    foreach (SelectedTreeViewItemM contextTreeItem in childs)
                    {

                        ElementId eId = new ElementId(contextTreeItem.RvtObjId);
                        // If the id matches no element, elem is null, the LookupParameter call
                        // throws, and the catch ends the whole loop.
                        Autodesk.Revit.DB.Element elem = doc.GetElement(eId);





                        foreach (CatalogIdM catalogId in contextTreeItem.CatalogIds)
                        {

                            TreeItemM selectedSubCatalogItem = HostApp.IHstApp.GetService<ICatalogSrv>().GetCatalogItemById(decCatUID, catalogId.Id);


                            string mapping_params = selectedSubCatalogItem.UnitsCatalogM.CalculationUnit.Rvt_mapping_per_version;



                            // The parameter name comes from the outer item's CalcType, not from
                            // the sub-catalog item, so every sub-item reads the same parameter.
                            Autodesk.Revit.DB.Parameter param = elem.LookupParameter(selectedCatalogItem.UnitsCatalogM.CalcType.ToString());

                            ElementId obj_typeId = elem.GetTypeId();
                            Element obj_type = doc.GetElement(obj_typeId);

                            double elematsubcatVal = 0;
                            elematsubcatVal = GetLengthMessurementParamVal(mapping_params, param);

                            // Example: a parameter value of 2.5 with Price 10 adds 25 to the
                            // total.
                            projectTotall = projectTotall + (elematsubcatVal * selectedSubCatalogItem.Price);
                        }
                    }
                }



                else if (selectedCatalogItem.UnitsCatalogM.UnitsRvt.Uid.Equals("Nbr_Unids"))
                {
                    foreach (SelectedTreeViewItemM contextTreeItem in childs)
                    {
                        // Example: two children holding 2 and 3 catalog ids give 5.
                        testNumberOfParameters = testNumberOfParameters + contextTreeItem.CatalogIds.Count;
                    }
                }
            }
            catch (Exception ex)
            {
                HostApp.IHstApp.GetService<TCADCATCOM.SL.ILogSrv>().ERR("CatalogCalculationSrv error:" + ex.Message);
            }

        }

        private double GetLengthMessurementParamVal(string c, Autodesk.Revit.DB.Parameter e)
        {
            return 0;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Works like the "Parametro" branch of CalculateRvtTypeItem, but for one element whose id
        /// is passed in. The parameter is looked up by the fixed name held in lulu.
        /// </summary>
        public void CalculateRvtInstanceItem(long rvtObjId, IList<CatalogIdM> _catalogIds, Autodesk.Revit.DB.Document doc, string decCatUID)
        {
           


            double projectTotall = 0;
            try
            {
                ElementId eId = new ElementId(rvtObjId);
                Autodesk.Revit.DB.Element elem = doc.GetElement(eId);

                string lulu = "Parametro";


                foreach (CatalogIdM catalogId in _catalogIds)
                {


                    TreeItemM catalogItem = HostApp.IHstApp.GetService<ICatalogSrv>().GetCatalogItemById(decCatUID, catalogId.Id);


                    string mapping_Instance_Parameters = catalogItem.UnitsCatalogM.CalculationUnit.Rvt_mapping_per_version;


                    Autodesk.Revit.DB.Parameter param = elem.LookupParameter(lulu);

                    double elematsubcatVal = 1;


                    elematsubcatVal = GetLengthMessurementParamVal(mapping_Instance_Parameters, param);



                    projectTotall = projectTotall + (elematsubcatVal * catalogItem.Price);


                }
            }
            catch (Exception ex)
            {
                HostApp.IHstApp.GetService<TCADCATCOM.SL.ILogSrv>().ERR("CatalogCalculationSrv error:" + ex.Message);
            }
        }




        #region Public Methods

       



        /// <summary>
        /// Each entry is dynamic and must expose CatElmnt, a sequence of objects with UniqueId, and
        /// a LevelId that converts to int. Otherwise a runtime binder exception is thrown, and
        /// nothing here catches it.
        /// </summary>
        public List<RoomRvt> FindRoomElements(List<RoomRvt> roomColl, List<object> elements2calculate)
        {

            foreach (dynamic i in elements2calculate.ToList())
            {
                var catElmnts = i.CatElmnt;
                int roomKeyLevel = i.LevelId;

                TCADCATCOM.DL.Models.RoomRvt test1 = FindRoomById(roomColl, roomKeyLevel);

                // Entries whose level id matches no room are skipped. A UniqueId that is met twice
                // is added twice.
                if (test1 != null)
                {
                    foreach (var uuid in catElmnts)
                    {
                        test1.CatElmntIdColl.Add(uuid.UniqueId);
                    }
                }
            }
            return roomColl;
        }

        /// <summary>
        /// Returns the first room, in list order, whose IsRoomContainElmnt accepts the key, or null
        /// for an empty list or no match.
        /// </summary>
        private RoomRvt FindRoomById(List<RoomRvt> c, int e)
        {
            foreach (RoomRvt t in c)
            {
                if (t.IsRoomContainElmnt(e))
                    return t;
            }
            return null;
        }
        #endregion Public Methods

        #endregion Private Methods
    }


}

/*
 * Turns a list of Revit elements into dynamic records, one per element, each holding the element's
 * category, id and unique id plus its type's family name, type name, id and unique id.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CommunityToolkit.Mvvm.Input;
using System.Collections.Generic;
using System.Dynamic;
using System.Windows;
using TCADCATCOM.SL;

namespace RENTERIX.SL
{
    public partial class CatalogCalculationSrv : ICatalogCalculationSrv
    {
        public List<dynamic> ConvertElementsToElmtsInfo (UIDocument uiDoc, List<Element> elmtInstColl)
        {
            List<dynamic> elmtsOut = [];

            Document doc = uiDoc.Document;

            // An exception on any element ends the whole loop and is only logged, so the returned
            // list holds just the elements converted before it.
            try
            {
                foreach (Element elmtInst in elmtInstColl)
                {
                    ElementId elementTypeId = elmtInst.GetTypeId();

                    // An element without a type gives a null here, and reading its FamilyName
                    // below throws, which ends the loop.
                    ElementType elmtTypeInst = doc.GetElement(elementTypeId) as ElementType;

                    dynamic expngElmt = new ExpandoObject();

                    expngElmt.CategoryName = elmtInst.Category.Name;
                    expngElmt.CategoryId = elmtInst.Category.Id.Value;
                    expngElmt.ElementId = elmtInst.Id.Value;

                    expngElmt.UniqueId = elmtInst.UniqueId;

                    expngElmt.FamilyName = elmtTypeInst.FamilyName;
                    expngElmt.TypeName = elmtTypeInst.Name;
                    expngElmt.TypeId = elmtTypeInst.Id.Value;
                    expngElmt.TypeUniqueId = elmtTypeInst.UniqueId;

                    elmtsOut.Add(expngElmt);
                }
            }
            catch (System.Exception ex)
            {
                LXGj148068.ERR("ConvertElementsToElmtsInfo : " + ex.Message, false);
            }

            return elmtsOut;
        }
    }
}

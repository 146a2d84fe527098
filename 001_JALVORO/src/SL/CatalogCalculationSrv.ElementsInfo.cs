/*
 * Turns each Revit element into a dynamic ExpandoObject record holding its category, its own ids
 * and its element type's family name, type name and ids, and returns the records as a list of
 * objects.
 */
#region 命名空间
using Autodesk.Revit.UI;
using static RENTERIX.HostApp;
using System.Collections.Generic;
using System.Dynamic;
using System;
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Media.Media3D;
using TCADCATCOM.SL;
using Autodesk.Revit.DB;
using System.Diagnostics;  //Stopwatch
using Document = Autodesk.Revit.DB.Document;
using System.IO.Packaging;
#endregion


namespace RENTERIX.SL
{
    /// <summary>
    /// 构件信息服务
    /// </summary>
    public partial class CatalogCalculationSrv : ICatalogCalculationSrv
    {

        /// <summary>
        /// 5.把族的类名和类型代码转换码
        /// </summary>
        public List<object> ConvertElementsToElmtsInfo(UIDocument uiDoc,List<Element> elmtInstColl)
        {
            // The result starts empty and only grows, so on an exception the caller still gets
            // every record built before the failing element.
            List<object> elmtInsts = new List<object>();
            var doc = uiDoc.Document;
            try
            {
                foreach (var elmt in elmtInstColl)
                {
                    // The type is read through the element's type id; if that lookup is not an
                    // ElementType, it is null and reading its members below throws, which ends the
                    // whole loop.
                    var typename = doc.GetElement(elmt.GetTypeId()) as ElementType;
                    //返回信息       
                    #region
                    dynamic expandoObj1 = new ExpandoObject();
                    expandoObj1.categoryName = elmt.Category.Name;//大类名称
                    expandoObj1.categoryId = elmt.Category.Id.Value;//大类ID
                    expandoObj1.elementId = elmt.Id.Value;
                    // Despite its name, typeUID holds the instance's own UniqueId, while fmlUnqId
                    // below holds the type's.
                    expandoObj1.typeUID = elmt.UniqueId;
                    expandoObj1.typeFamilyName = typename.FamilyName;
                    expandoObj1.typeName = typename.Name;
                    expandoObj1.typeId = typename.Id.Value;//类型id
                    expandoObj1.fmlUnqId = typename.UniqueId;
                    elmtInsts.Add(expandoObj1);
                    #endregion
                }
            }
            catch (Exception e)
            {
                // Any failure is only logged, not rethrown, so the method still returns normally.
                IHstApp.GetService<ILogSrv>().ERR("构件类型对象转换失败" + e.Message, false);
            }
            return elmtInsts;
        }
    }
}

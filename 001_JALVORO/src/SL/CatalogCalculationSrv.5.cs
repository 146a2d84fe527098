using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using TCADCATCOM.SL;

namespace RENTERIX.SL
{
    public partial class CatalogCalculationSrv: ICatalogCalculationSrv
    {
        /// <summary>
        /// Builds one flat row per element type of every input item; items whose ElementType is
        /// empty add no rows, and an empty input list gives an empty result.
        /// </summary>
        public List<dynamic> Result1(List<dynamic> list)
        {
            // Iterates over a copy, so the caller's list can change during the loop without
            // breaking the enumeration.
            var uniqueIdsInList1 = list.ToList();
            var result = new List<dynamic>();
            try
            {
                foreach (dynamic item in uniqueIdsInList1)
                {
                    dynamic elementType = item.ElementType;
                    foreach (var mo in elementType)
                    {
                        // A type is skipped only when both the quantity is zero and the parameter
                        // list is the empty string; either one alone keeps the row.
                        if (mo.Quantity == 0 && mo.ParameterElementsNameList == "")
                            continue;

                        dynamic parameterListItem = new ExpandoObject();
                        parameterListItem.UniqueId = item.UniqueId;
                        parameterListItem.WallThickness = item.WallThickness;
                        parameterListItem.IfArcWall = item.IfArcWall;
                        parameterListItem.IfCalculateFloorRoomArea = item.IfCalRoomArea;
                        parameterListItem.IfChamferWall = item.IfChamferWall;
                        parameterListItem.IfInWall = item.IfInWall;
                        parameterListItem.IfBlankWall = item.IfBlankWall;
                        parameterListItem.ElementTypeName = mo.Name;
                        parameterListItem.TypeCode = mo.TypeCode;
                        parameterListItem.Specification = mo.Specification;
                        parameterListItem.BaseQuantity = mo.Quantity;
                        parameterListItem.Description = mo.Description;
                        parameterListItem.Specification = mo.Specification;
                        parameterListItem.Category = mo.Category;
                        parameterListItem.SubCategory = mo.SubCategory;
                        // Needs Unit to be a non-null string; a null Unit throws here.
                        if (((string)mo.Unit).Equals("BaseUnit"))
                        {
                            parameterListItem.Unit = mo.Unit;
                            parameterListItem.Factor = 1;
                            parameterListItem.TotalQuantity = mo.Quantity;
                        }
                        else
                        {
                            parameterListItem.Unit = mo.ConvertUnit;
                            parameterListItem.Factor = mo.ConversionFactor;
                            // Example: a quantity of 12 with a conversion factor of 0.5 gives a
                            // total of 6.
                            parameterListItem.TotalQuantity = mo.ConversionFactor * mo.Quantity;
                        }

                        parameterListItem.RightList = mo.ParameterElementsNameList;
                        result.Add(parameterListItem);
                    }
                }
            }

            catch (Exception e)
            {
                HostApp.IHstApp.GetService<ILogSrv>().ERR(
                    $"{"在分组时为对象设置参数报错，报错信息《"}{e.Message}", false);
            }

            return result;
        }
    }
}

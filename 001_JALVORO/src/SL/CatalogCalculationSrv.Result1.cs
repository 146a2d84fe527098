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
        /// Builds one flat row per declared catalog entry of every input item (a FillCalcReport
        /// row); items without entries add no rows, and an empty input list gives an empty result.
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
                    dynamic catalogElms = item.CatalogElms;
                    foreach (var mo in catalogElms)
                    {
                        // An entry the catalog does not declare has no price and no quantity, so it
                        // gives no row; GetNotDeclaredCatIds reports it.
                        if (mo.CatalogElmCode == "")
                            continue;

                        dynamic parameterListItem = new ExpandoObject();
                        parameterListItem.Uid = item.Uid;
                        parameterListItem.InstId = item.InstId;
                        parameterListItem.Inst_Category_Name = item.Inst_Category_Name;
                        parameterListItem.Type_FamilyName = item.Type_FamilyName;
                        parameterListItem.Type_Name = item.Type_Name;
                        parameterListItem.CatalogId = mo.CatalogId;
                        parameterListItem.Title = mo.CatalogId;
                        parameterListItem.Description = mo.Description;
                        parameterListItem.ItemCategoryName = mo.ItemCategoryName;
                        parameterListItem.Definition = mo.Definition;
                        parameterListItem.Room_name = mo.Room_name;
                        parameterListItem.Room_number = mo.Room_number;
                        parameterListItem.Units = mo.Units;
                        parameterListItem.UnitElvadexValue = mo.Units;
                        parameterListItem.UnitPrice = mo.UnitPrice;
                        parameterListItem.Price = mo.UnitPrice;
                        parameterListItem.Qty = mo.Qty;
                        // Example: a quantity of 12 at a unit price of 0.5 gives a total of 6.
                        parameterListItem.TotalPrice = mo.UnitPrice * mo.Qty;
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

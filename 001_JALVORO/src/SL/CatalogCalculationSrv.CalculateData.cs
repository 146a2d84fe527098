using System;
using System.Collections.Generic;
using System.Linq;

namespace RENTERIX.SL
{
    public partial class CatalogCalculationSrv : ICatalogCalculationSrv
    {
        public List<object> CalculateData(List<dynamic> list)
        {
            // 使用 LINQ 进行分组
            var groupedData = list.ToList().GroupBy(x => x.CatalogId).ToList();

            List<dynamic> result = new List<dynamic>();

            // Grouping sits above this try, so a failure there reaches the caller. A failure
            // inside the loop is logged instead, and the groups finished so far are still
            // returned.
            try
            {
                foreach (var group in groupedData)
                {
                    dynamic group_obj = new System.Dynamic.ExpandoObject();
                    group_obj.Id = group.Key;

                    // first
                    var first = group.First();
                    // Item details are copied from the first row only, since every row of the group
                    // names the same catalog item.
                    group_obj.Units = first.Units;
                    group_obj.Price = first.UnitPrice;
                    group_obj.ItemCategoryName = first.ItemCategoryName;
                    group_obj.Description = first.Description;

                    int count = 0;
                    double sum_qty = 0;
                    double sum_price = 0;
                    var dist_ids = new List<long>();

                    // 遍历分组中的每个对象
                    foreach (var item in group)
                    {
                        count++;
                        // Qty, TotalPrice and InstId are bound at runtime. A member that is
                        // missing or of an unconvertible type throws and is logged below. For
                        // example, quantities 1.5, 2 and 0.5 give TotalValue 4.0.
                        sum_qty += item.Qty;
                        sum_price += item.TotalPrice;
                        dist_ids.Add(item.InstId);
                    }

                    // 设置聚合属性
                    group_obj.InstanceList = dist_ids;
                    group_obj.Quantity = count;
                    group_obj.TotalValue = sum_qty;
                    group_obj.Sum = sum_price;

                    result.Add(group_obj);
                }
            }
            catch (Exception ex)
            {
                HostApp.IHstApp.GetService<TCADCATCOM.SL.ILogSrv>().ERR("Error: " + ex.Message, false);
            }

            return result;
        }
    }
}

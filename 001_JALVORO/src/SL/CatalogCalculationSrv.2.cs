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
            var groupedData = list.ToList().GroupBy(x => x.LevelName).ToList();

            List<dynamic> result = new List<dynamic>();

            // Grouping sits above this try, so a failure there reaches the caller. A failure
            // inside the loop is logged instead, and the groups finished so far are still
            // returned.
            try
            {
                foreach (var group in groupedData)
                {
                    dynamic group_obj = new System.Dynamic.ExpandoObject();
                    group_obj.Level = group.Key;

                    // first
                    var first = group.First();
                    // Level details are copied from the first element only, on the assumption that
                    // every element in the group carries the same values.
                    group_obj.LevelID = first.LevelID;
                    group_obj.Structural_Area = first.Structural_Area;
                    group_obj.Height = first.Height;
                    group_obj.Elevation = first.Elevation;
                    group_obj.Structural_Volume = first.Structural_Volume;

                    int count = 0;
                    double sum_vol = 0;
                    double sum_area = 0;
                    var dist_ids = new List<long>();

                    // 遍历分组中的每个对象
                    foreach (var item in group)
                    {
                        count++;
                        // Volume, Area and ElementId are bound at runtime. A member that is
                        // missing or of an unconvertible type throws and is logged below. For
                        // example, volumes 1.5, 2 and 0.5 give Volume 4.0.
                        sum_vol += item.Volume;
                        sum_area += item.Area;
                        dist_ids.Add(item.ElementId);
                    }

                    // 设置聚合属性
                    group_obj.sum_area = sum_area;
                    group_obj.dist_ids = dist_ids;
                    group_obj.Area = count;
                    group_obj.Volume = sum_vol;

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

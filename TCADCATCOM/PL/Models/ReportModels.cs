using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TCADCATCOM.Utils;

namespace TCADCATCOM.PL.Models
{
    /// <summary>A calculated catalog position (a report row).</summary>
    public class CalculateItemM : BaseM
    {
        public string Id { get; set; } = string.Empty;
        public string Units { get; set; } = string.Empty;
        public double Price { get; set; }
        public double Sum { get; set; }
        public double TotalValue { get; set; }
        public string ItemCategoryName { get; set; } = string.Empty;
        public double Quantity { get; set; }
        public string Description { get; set; } = string.Empty;
        public List<long> InstanceList { get; set; } = new List<long>();
    }

    /// <summary>One catalog entry of one element in the calculation report.</summary>
    public class CommonCalcReportM : BaseM
    {
        public string Uid { get; set; } = string.Empty;
        public string CatalogId { get; set; } = string.Empty;
        public string Units { get; set; } = string.Empty;
        public double UnitPrice { get; set; }
        public double Qty { get; set; }
        public double TotalPrice { get; set; }
        public string Description { get; set; } = string.Empty;
        public long InstId { get; set; }
        /// <summary>The catalog unit the quantity is given in.</summary>
        public string UnitDekelValue { get; set; } = string.Empty;
        public string ItemCategoryName { get; set; } = string.Empty;
        public string Room_name { get; set; } = string.Empty;
        public string Room_number { get; set; } = string.Empty;
        public string Inst_Category_Name { get; set; } = string.Empty;
        public string Type_FamilyName { get; set; } = string.Empty;
        public string Type_Name { get; set; } = string.Empty;
    }

    public class SelectedCatalogItemM : BaseM
    {
        public long Type_Id { get; set; }
        public string Catalog_id { get; set; } = string.Empty;
        public string UnitCatValue { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public double Unit_price { get; set; }
        public string Definition { get; set; } = string.Empty;
        public List<long> Instance_Ids { get; set; } = new List<long>();
    }

    /// <summary>When the last calculation started and ended.</summary>
    public class CalcReportStartEndTimeM : BaseM
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }

        public void UpdateStartTime() => StartTime = DateTime.Now;

        public void UpdateEndTime() => EndTime = DateTime.Now;

        /// <summary>The end time as shown under the given caption (report header / excel sheet).</summary>
        public string GetEndTime(string caption)
        {
            return EndTime.ToString("dd.MM.yyyy HH:mm:ss");
        }
    }

    /// <summary>The Revit element (or type) whose catalog formula is being edited.</summary>
    public class RvtSelectedElmntM : BaseM
    {
        public string CategoryName { get; set; } = string.Empty;
        public string FamilyName { get; set; } = string.Empty;
        public string TypeName { get; set; } = string.Empty;
        public string Inst_UId { get; set; } = string.Empty;
        public RvtCmdType RvtCmdType { get; set; }
    }

    /// <summary>A Revit parameter offered to a catalog formula, with its value converted to the catalog unit.</summary>
    public class ParameterM : BaseM
    {
        public string ParameterName { get; set; } = string.Empty;
        public string StringValue { get; set; } = string.Empty;
        public bool IsBuiltInParameter { get; set; }
        public double ConvertParamValue { get; set; }
        public string Rvt_Mapping { get; set; } = string.Empty;
        public Autodesk.Revit.DB.Parameter RvtParameterObj { get; set; }

        /// <summary>The BuiltInParameter name for built-in parameters (language independent), else the parameter name.</summary>
        public string GetBuiltInParameterName()
        {
            if (IsBuiltInParameter && RvtParameterObj?.Definition is Autodesk.Revit.DB.InternalDefinition def)
                return def.BuiltInParameter.ToString();
            return ParameterName;
        }
    }

    /// <summary>One step of a catalog formula on the mapping screen: an operator / number, or a parameter.</summary>
    public class RuleCalcListItem : BaseM
    {
        public ObservableCollection<ParameterM> ParametersColl { get; set; }

        private string _value = string.Empty;
        public string Value { get => _value; set => SetProperty(ref _value, value); }

        private ParameterM _rvtParameter = new ParameterM();
        public ParameterM RvtParameter { get => _rvtParameter; set => SetProperty(ref _rvtParameter, value); }

        private bool _isVisibleParamCmbBox;
        public bool IsVisibleParamCmbBox { get => _isVisibleParamCmbBox; set => SetProperty(ref _isVisibleParamCmbBox, value); }

        private bool _isVisibleDltBtn;
        public bool IsVisibleDltBtn { get => _isVisibleDltBtn; set => SetProperty(ref _isVisibleDltBtn, value); }

        public RuleCalcListItem(ObservableCollection<ParameterM> parametersColl)
        {
            ParametersColl = parametersColl ?? new ObservableCollection<ParameterM>();
        }
    }

    /// <summary>An entry of a fixed choice list (e.g. the formula operators).</summary>
    public class StaticTypeItem
    {
        public string Name { get; set; } = string.Empty;
        public string Value { get; set; } = string.Empty;
    }

    public class MenuItemM : BaseM
    {
        public string Header { get; set; } = string.Empty;
        public System.Windows.Input.ICommand Command { get; set; }
    }

    /// <summary>A tree icon: an image file of the add-in or a png resource.</summary>
    public class AppIcon
    {
        public IconSourceType SourceType { get; set; }
        public string Name { get; set; } = string.Empty;
        public string SubIconKind { get; set; } = string.Empty;
        public string AppPath { get; set; }
        public string ImgDir { get; set; }
        private object source;
        /// <summary>Built on first read, so no WPF image is made until the icon is shown.</summary>
        public System.Windows.Media.ImageSource Source => (System.Windows.Media.ImageSource)(source ??= BitmapHelper.GetIconImage(this));
    }

    public static class Mapper
    {
        /// <summary>
        /// Turns formula steps (from SplitFormulaToActions / GetCalculationElementColl) into rule rows;
        /// "[name]" steps become parameter rows bound to the matching parameter.
        /// </summary>
        public static List<RuleCalcListItem> MapToRuleCalcItems(List<string> actions, ObservableCollection<ParameterM> parametersColl, bool isVisibleDltBtn)
        {
            var items = new List<RuleCalcListItem>();
            foreach (var action in actions)
            {
                var item = new RuleCalcListItem(parametersColl) { IsVisibleDltBtn = isVisibleDltBtn };
                if (RvtMapHelper.IsParameterAction(action))
                {
                    string name = action.Substring(1, action.Length - 2);
                    item.IsVisibleParamCmbBox = true;
                    item.RvtParameter = RvtMapHelper.FindParameter(parametersColl, name) ?? new ParameterM { ParameterName = name };
                }
                else
                {
                    item.Value = action;
                }
                items.Add(item);
            }
            return items;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Newtonsoft.Json;
using TCADCATCOM.Utils;

namespace TCADCATCOM.DL.Models
{
    /// <summary>A catalog file: its description and its item tree.</summary>
    public class Catalog
    {
        public CatalogInfo CatalogInfo { get; set; } = new CatalogInfo();
        public List<TreeItem> Data { get; set; } = new List<TreeItem>();
    }

    public class CatalogInfo
    {
        public string Uid { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Version { get; set; } = string.Empty;
        public string CreatedDate { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string Img_base_64 { get; set; } = string.Empty;
        /// <summary>Where the catalog was loaded from; set on load, not stored in the file.</summary>
        [JsonIgnore]
        public string CatalogFullPath { get; set; } = string.Empty;
        public Units Units { get; set; } = new Units();
        public CatalogConfiguration CatalogConfiguration { get; set; } = new CatalogConfiguration();

        /// <summary>
        /// True when <paramref name="other"/> (e.g. the web metadata) is a later edition of this
        /// catalog: a higher version, or the same version published on a later date.
        /// </summary>
        public bool IsNewerCatalog(CatalogInfo other)
        {
            if (other == null) return false;
            int cmp = CompareVersions(other.Version, Version);
            if (cmp != 0) return cmp > 0;
            return TryParseDate(other.CreatedDate, out var newDate) && TryParseDate(CreatedDate, out var oldDate) && newDate > oldDate;
        }

        /// <summary>Returns the id of the catalog unit with this value, adding the unit when it is new.</summary>
        public int TryToAddUnits(string unitValue)
        {
            unitValue = unitValue ?? string.Empty;
            var found = Units.CatalogUnits.Find(x => x.UnitValue == unitValue);
            if (found != null) return found.id;
            int nextId = 0;
            foreach (var u in Units.CatalogUnits) nextId = Math.Max(nextId, u.id + 1);
            Units.CatalogUnits.Add(new UnitsCatalog(nextId, unitValue));
            return nextId;
        }

        /// <summary>The catalog unit with this id, or null.</summary>
        public UnitsCatalog FindeUnitCatalogById(int id)
        {
            return Units.CatalogUnits.Find(x => x.id == id);
        }

        private static int CompareVersions(string a, string b)
        {
            a = (a ?? string.Empty).Trim().TrimStart('v', 'V');
            b = (b ?? string.Empty).Trim().TrimStart('v', 'V');
            if (System.Version.TryParse(a.Contains('.') ? a : a + ".0", out var va) && System.Version.TryParse(b.Contains('.') ? b : b + ".0", out var vb))
                return va.CompareTo(vb);
            return string.CompareOrdinal(a, b);
        }

        private static bool TryParseDate(string s, out DateTime date)
        {
            return DateTime.TryParseExact(s, new[] { "yy-MM-dd", "yyyy-MM-dd", "dd.MM.yyyy", "dd/MM/yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                || DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
        }
    }

    public class CatalogConfiguration
    {
        public ExcelConfiguration ExcelConfiguration { get; set; } = new ExcelConfiguration();
        public List<CatalogUnitDefinition> CatalogUnitDefinitions { get; set; } = new List<CatalogUnitDefinition>();
    }

    /// <summary>Where the catalog columns are in the xlsx sheet the catalog is converted from (0-based).</summary>
    public class ExcelConfiguration
    {
        public int IndexShit { get; set; } = 0;
        public int StartRow { get; set; } = 1;
        public int MaxAmountColumns { get; set; } = 6;
        public int ItemId { get; set; } = 0;
        public int Description { get; set; } = 1;
        public int Unit { get; set; } = 2;
        public int Quantity { get; set; } = 3;
        public int Price { get; set; } = 4;
        public int ItemCategoryName { get; set; } = 5;
    }

    /// <summary>One catalog position; group positions hold their sub-positions in Children.</summary>
    public class TreeItem
    {
        public string ItemId { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string Unit { get; set; } = string.Empty;
        public int CatUnitId { get; set; }
        public string ItemCategoryName { get; set; } = string.Empty;
        public int Quantity { get; set; }
        public double Price { get; set; }
        public bool IsPrice { get; set; }
        public bool IsExpanded { get; set; }
        public List<TreeItem> Children { get; set; } = new List<TreeItem>();

        public TreeItem()
        {
        }

        /// <summary>Reads one xlsx row through the column indexes of <paramref name="conf"/>.</summary>
        public TreeItem(DataRow row, ExcelConfiguration conf)
        {
            ItemId = Cell(row, conf.ItemId);
            Description = Cell(row, conf.Description);
            Unit = Cell(row, conf.Unit);
            ItemCategoryName = Cell(row, conf.ItemCategoryName);
            Quantity = (int)Math.Round(ToDouble(Cell(row, conf.Quantity)));
            string price = Cell(row, conf.Price);
            IsPrice = !string.IsNullOrEmpty(price);
            Price = ToDouble(price);
        }

        private static string Cell(DataRow row, int index)
        {
            if (index < 0 || index >= row.Table.Columns.Count) return string.Empty;
            return row[index]?.ToString().Trim() ?? string.Empty;
        }

        private static double ToDouble(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return 0;
            s = s.Replace(" ", string.Empty).Replace('\u00A0'.ToString(), string.Empty).Replace(',', '.');
            return double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }

    public class Units
    {
        public string Units_system { get; set; } = string.Empty;
        public List<UnitsCatalog> CatalogUnits { get; set; } = new List<UnitsCatalog>();
    }

    /// <summary>A unit as written in the catalog (e.g. "m2"), numbered within the catalog.</summary>
    public class UnitsCatalog
    {
        public int id { get; set; }
        public string UnitValue { get; set; } = string.Empty;
        public CatalogHelper.CalcType CalcType { get; set; }
        public string DisplayName { get; set; } = string.Empty;

        public UnitsCatalog()
        {
        }

        public UnitsCatalog(int id, string unitValue, CatalogHelper.CalcType calcType = CatalogHelper.CalcType.CalcTypeUnknown)
        {
            this.id = id;
            UnitValue = unitValue;
            CalcType = calcType;
        }
    }

    /// <summary>Ties a catalog unit value to a Revit calculation type and its calculation unit.</summary>
    public class CatalogUnitDefinition
    {
        public string UnitValue { get; set; } = string.Empty;
        public string CalcTypeUid { get; set; } = string.Empty;
        public string CalcTypeUnitsUid { get; set; } = string.Empty;

        /// <summary>Note / text / url types carry text, not a calculated quantity.</summary>
        [JsonIgnore]
        public CatalogHelper.CalcType CalcType
        {
            get
            {
                foreach (var t in new[] { "Note", "text", "url" })
                    if (string.Equals(CalcTypeUid, t, StringComparison.OrdinalIgnoreCase)) return CatalogHelper.CalcType.CalcTypeText;
                return CatalogHelper.CalcType.CalcTypeUnknown;
            }
        }
    }

    /// <summary>The Revit calculation types and their units (the units JSON file).</summary>
    public class UnitsRvtCatalog
    {
        public List<UnitsRvt> UnitsRvts { get; set; } = new List<UnitsRvt>();
    }

    public class UnitsRvt
    {
        public string Uid { get; set; } = string.Empty;
        public string Type { get; set; } = string.Empty;
        public List<CalculationUnit> Calculation_units { get; set; } = new List<CalculationUnit>();
    }

    public class CalculationUnit
    {
        public string Uid { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string rvt_mapping_2020 { get; set; } = string.Empty;
        public string rvt_mapping_2023 { get; set; } = string.Empty;
        public string correction_formula { get; set; } = string.Empty;
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using TCADCATCOM.DL.Models;
using TCADCATCOM.PL.Models;

namespace TCADCATCOM.Utils
{
    public static class CatalogHelper
    {
        /// <summary>How a catalog unit is used: a calculated quantity, or a text / note line.</summary>
        public enum CalcType
        {
            CalcTypeUnknown,
            CalcTypeText,
            /// <summary>Another name of CalcTypeText.</summary>
            noteCalc = CalcTypeText,
        }

        private const string Operators = "+-*/()^%";

        /// <summary>
        /// Splits a formula into its steps: numbers, operators and parameters. Parameters are
        /// written "[name]"; when <paramref name="parametersColl"/> is given, their plain names are
        /// recognised as well (the longest match wins). Each parameter step is returned as "[name]".
        /// </summary>
        public static List<string> SplitFormulaToActions(string formula, ObservableCollection<ParameterM> parametersColl)
        {
            var actions = new List<string>();
            formula = formula ?? string.Empty;
            var names = (parametersColl ?? new ObservableCollection<ParameterM>())
                .Select(p => p.ParameterName).Where(n => !string.IsNullOrEmpty(n))
                .OrderByDescending(n => n.Length).ToList();
            int i = 0;
            while (i < formula.Length)
            {
                char c = formula[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '[')
                {
                    int end = formula.IndexOf(']', i);
                    if (end < 0) end = formula.Length - 1;
                    actions.Add("[" + formula.Substring(i + 1, Math.Max(0, end - i - 1)) + "]");
                    i = end + 1;
                    continue;
                }
                string name = names.FirstOrDefault(n => string.CompareOrdinal(formula, i, n, 0, n.Length) == 0);
                if (name != null)
                {
                    actions.Add("[" + name + "]");
                    i += name.Length;
                    continue;
                }
                if (Operators.IndexOf(c) >= 0)
                {
                    actions.Add(c.ToString());
                    i++;
                    continue;
                }
                int start = i;
                while (i < formula.Length && !char.IsWhiteSpace(formula[i]) && Operators.IndexOf(formula[i]) < 0 && formula[i] != '[') i++;
                actions.Add(formula.Substring(start, i - start));
            }
            return actions;
        }

        /// <summary>The room names the report entries lie in (in order of appearance, without the no-room entries).</summary>
        public static List<string> GetRooms(List<CommonCalcReportM> reports)
        {
            return reports.Select(r => r.Room_name).Where(n => !string.IsNullOrEmpty(n)).Distinct().ToList();
        }

        /// <summary>The catalog item category names of the report entries.</summary>
        public static List<string> GetCategoryNameColl(List<CommonCalcReportM> reports)
        {
            return reports.Select(r => r.ItemCategoryName ?? string.Empty).Distinct().ToList();
        }

        /// <summary>The report entries of one catalog item category.</summary>
        public static List<CommonCalcReportM> GetCategoryNameGroupColl(List<CommonCalcReportM> reports, string categoryName)
        {
            return reports.Where(r => (r.ItemCategoryName ?? string.Empty) == categoryName).ToList();
        }

        /// <summary>True when an entry lies in no room.</summary>
        public static bool IsContainOutOfRoom(List<CommonCalcReportM> reports)
        {
            return reports.Any(r => string.IsNullOrEmpty(r.Room_name));
        }

        /// <summary>The parameters of the type and the instance (type first).</summary>
        public static List<Parameter> GetPossibleParams(Element typeElement, Element instanceElement)
        {
            var result = new List<Parameter>();
            foreach (var elmnt in new[] { typeElement, instanceElement })
            {
                if (elmnt == null) continue;
                foreach (Parameter p in elmnt.Parameters) result.Add(p);
            }
            return result;
        }

        /// <summary>
        /// The parameters of the type and the instance whose value can be given in a calculation
        /// unit: numeric (double) parameters, when the catalog unit has calculation units.
        /// </summary>
        public static List<Parameter> GetPossibleParams(List<CalculationUnitM> calculationUnits, Element typeElement, Element instanceElement)
        {
            if (calculationUnits == null || calculationUnits.Count == 0) return new List<Parameter>();
            return GetPossibleParams(typeElement, instanceElement).Where(p => p.StorageType == StorageType.Double).ToList();
        }

        public static List<CatalogUnitDefinition> Clone(List<CatalogUnitDefinition> definitions)
        {
            return definitions.Select(d => new CatalogUnitDefinition
            {
                UnitValue = d.UnitValue,
                CalcTypeUid = d.CalcTypeUid,
                CalcTypeUnitsUid = d.CalcTypeUnitsUid,
            }).ToList();
        }

        /// <summary>Copies the file to "backup\name.yyyyMMdd_HHmmss.ext" beside it; returns the copy's path.</summary>
        public static string SaveToBackup(string filePath)
        {
            if (!File.Exists(filePath)) return string.Empty;
            string dir = Path.Combine(Path.GetDirectoryName(filePath), "backup");
            Directory.CreateDirectory(dir);
            string name = Path.GetFileNameWithoutExtension(filePath) + "." + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + Path.GetExtension(filePath);
            string target = Path.Combine(dir, name);
            File.Copy(filePath, target, true);
            return target;
        }
    }
}

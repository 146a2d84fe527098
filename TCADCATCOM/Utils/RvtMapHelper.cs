using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using TCADCATCOM.PL.Models;

namespace TCADCATCOM.Utils
{
    /// <summary>
    /// The catalog formulas: the rule rows of the mapping screen written out for showing
    /// ("[Area] * 1.1"), for calculating (parameter values put in) and for saving (built-in
    /// parameters by their enum name), and their evaluation through MathEval.
    /// </summary>
    public static class RvtMapHelper
    {
        public static string BuildForShowMathExpression(List<RuleCalcListItem> items)
        {
            return Build(items, p => "[" + p.ParameterName + "]");
        }

        public static string BuildForCalculationMathExpression(List<RuleCalcListItem> items)
        {
            return Build(items, p => p.ConvertParamValue.ToString("R", CultureInfo.InvariantCulture));
        }

        public static string BuildForOutputMathExpression(List<RuleCalcListItem> items)
        {
            return Build(items, p => "[" + p.GetBuiltInParameterName() + "]");
        }

        /// <summary>The quantity the rule rows give (0 for an empty rule).</summary>
        public static double CalcValue(List<RuleCalcListItem> items)
        {
            if (items == null || items.Count == 0) return 0d;
            return CalculateMathExpression(BuildForCalculationMathExpression(items));
        }

        /// <summary>Evaluates a formula such as "2.5 * 1.1"; throws when it is not a valid formula.</summary>
        public static double CalculateMathExpression(string expression)
        {
            var expr = new MathEval.Expression(expression);
            expr.SetScale(10);
            return expr.Eval<double>();
        }

        public static bool IsParameterAction(string action)
        {
            return action != null && action.Length >= 2 && action[0] == '[' && action[action.Length - 1] == ']';
        }

        /// <summary>The parameter with this name, or with this built-in name.</summary>
        public static ParameterM FindParameter(ObservableCollection<ParameterM> parametersColl, string name)
        {
            if (parametersColl == null) return null;
            return parametersColl.FirstOrDefault(p => p.ParameterName == name)
                ?? parametersColl.FirstOrDefault(p => p.GetBuiltInParameterName() == name);
        }

        private static string Build(List<RuleCalcListItem> items, System.Func<ParameterM, string> param)
        {
            var parts = new List<string>();
            foreach (var item in items)
            {
                if (item.IsVisibleParamCmbBox && item.RvtParameter != null) parts.Add(param(item.RvtParameter));
                else if (!string.IsNullOrEmpty(item.Value)) parts.Add(item.Value);
            }
            return string.Join(" ", parts);
        }
    }
}

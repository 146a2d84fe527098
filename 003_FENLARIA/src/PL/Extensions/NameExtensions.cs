using System.Reflection;
using FENLARIA.PL.Models.Enums;

namespace FENLARIA.PL
{
    /// <summary>
    /// Names used as resource keys and as the texts of the area table's filter columns.
    /// </summary>
    public static class NameExtensions
    {
        /// <summary>
        /// "get_Title" and "set_Title" give "Title"; any other name comes back unchanged.
        /// </summary>
        public static string GetPropertyName(this string methodName)
        {
            return methodName.StartsWith("get_") || methodName.StartsWith("set_") ? methodName.Substring(4) : methodName;
        }

        public static string GetPropertyName(this MethodBase method)
        {
            return method.Name.GetPropertyName();
        }

        /// <summary>
        /// The text shown for a column; GetColumn maps it back.
        /// </summary>
        public static string GetText(this ColumnName column)
        {
            return column.ToString();
        }

        /// <summary>
        /// The column a GetText text stands for, or None for any other text.
        /// </summary>
        public static ColumnName GetColumn(this string text)
        {
            return Enum.TryParse(text, out ColumnName column) ? column : ColumnName.None;
        }
    }
}

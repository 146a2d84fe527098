using System.Reflection;
using FENLARIA.PL.Models.Enums;
using FENLARIA.SL;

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
        /// The resource keyed by the calling method's name; an async method is named after itself,
        /// not after its state machine's MoveNext.
        /// </summary>
        public static string GetResource(this ResourceEmbeddedSrv resources, MethodBase method)
        {
            return resources.GetResource(GetMethodName(method));
        }

        public static void Info(this ILog log, MethodBase method)
        {
            log.Info(GetMethodName(method));
        }

        private static string GetMethodName(MethodBase method)
        {
            string typeName = method.DeclaringType?.Name ?? string.Empty;
            return method.Name == "MoveNext" && typeName.StartsWith("<") ? typeName.Substring(1, typeName.IndexOf('>') - 1) : method.Name;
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

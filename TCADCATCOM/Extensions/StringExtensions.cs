using System;

namespace TCADCATCOM.Extensions
{
    public static class StringExtensions
    {
        /// <summary>Search match: the text contains the criteria, ignoring case (empty criteria matches all).</summary>
        public static bool CompareStr(this string criteria, string text)
        {
            if (string.IsNullOrEmpty(criteria)) return true;
            return text != null && text.IndexOf(criteria, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}

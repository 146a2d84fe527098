using System;
using System.Collections.Generic;
using FENLARIA.DL.DataServices.SharedParameters.Models;

namespace FENLARIA.DL.DataServices.SharedParameters.Helpers
{
    /// <summary>
    /// Các hàm tiện ích nội bộ dùng chung cho cả file service và binding service.
    /// </summary>
    internal static class SharedParamBindingUtils
    {
        /// <summary>
        /// Áp dụng dedupe theo giá trị, giữ nguyên thứ tự ban đầu.
        /// </summary>
        public static List<T> Distinct<T>(IEnumerable<T> categories)
        {
            // Null input gives an empty list instead of throwing.
            if (categories is null) return new List<T>();
            var result = new List<T>();
            // Uses the default equality comparer and keeps the first occurrence. For example,
            // [Walls, Doors, Walls, Roofs] becomes [Walls, Doors, Roofs].
            var seen = new HashSet<T>();
            foreach (var item in categories)
            {
                if (seen.Add(item)) result.Add(item);
            }
            return result;
        }

        /// <summary>Chuẩn hóa thông điệp lỗi cơ bản cho mã BindingFailed.</summary>
        public static string BindingFailed(string detail)
        {
            // The detail is trimmed. A blank detail gives just the "SPM4002 - description" text
            // with no trailing colon.
            var suffix = string.IsNullOrWhiteSpace(detail) ? string.Empty : ": " + detail.Trim();
            return SharedParamErrorCodeInfo
                .GetFullDescription(SharedParamErrorCode.BindingFailed) + suffix;
        }

        /// <summary>BindingFailed message whose detail starts with what could not be done.</summary>
        public static string BuildFailMessage(string prefix, string detail) => BindingFailed($"{prefix}: {detail}");

        /// <summary>Chuẩn hóa thông điệp lỗi cho mã NotBound.</summary>
        public static string NotBoundDetected(string name)
        {
            // The message carries the BindingFailed prefix (SPM4002). The error code stored on a
            // result is whatever the caller passes to Fail.
            if (string.IsNullOrWhiteSpace(name)) name = "(không rõ)";
            return BindingFailed(
                $"Parameter '{name}' chưa được binding vào bất kỳ category nào.");
        }

        /// <summary>Chuẩn hóa thông điệp lỗi cho định nghĩa còn binding chưa xử lý.</summary>
        public static string ParameterBoundDetected(int bindingCount)
        {
            // bindingCount is inserted as given, with no check for zero or negative values.
            return BindingFailed(
                $"Định nghĩa liên quan đến {bindingCount} binding chưa xử lý trong Revit session. Cần handle remove binding trước khi delete.");
        }

        /// <summary>Chuẩn hóa thông điệp lỗi khi bind vào một category thất bại.</summary>
        public static string CategoryBindingFailed(string categoryName)
        {
            if (string.IsNullOrWhiteSpace(categoryName)) categoryName = "(không rõ)";
            return BindingFailed(
                $"Không thể bind vào category '{categoryName}'.");
        }

        /// <summary>Như CategoryBindingFailed, kèm thêm chi tiết lỗi nếu có.</summary>
        public static string CategoryBindingFailed(string categoryName, string detail)
        {
            // Example: ("Walls", " x ") gives "SPM4002 - <desc>: Không thể bind vào category
            // 'Walls'.: x".
            var message = CategoryBindingFailed(categoryName);
            if (string.IsNullOrWhiteSpace(detail)) return message;
            return message + ": " + detail.Trim();
        }
    }
}

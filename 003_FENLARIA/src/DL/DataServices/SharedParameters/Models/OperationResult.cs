using System;
using System.Linq;
using System.Reflection;

namespace FENLARIA.DL.DataServices.SharedParameters.Models
{
    /// <summary>
    /// Các phương thức mở rộng cho SharedParamErrorCode.
    /// - GetSpmCode(): chuỗi mã dạng SPM + mã số 4 chữ số (ví dụ: "SPM4002")
    /// - GetDescription(): mô tả ngắn tiếng Việt cho mã lỗi
    /// - GetFullDescription(): chuỗi mã + mô tả (GetSpmCode + " - " + GetDescription)
    /// </summary>
    public static class SharedParamErrorCodeInfo
    {
        /// <summary>
        /// Trả về mã lỗi dạng "SPMxxxx" cho một SharedParamErrorCode.
        /// </summary>
        public static string GetSpmCode(this SharedParamErrorCode code)
        {
            // The first digit groups the codes: 1xxx file, 2xxx name, 3xxx definitions and groups,
            // 4xxx Revit binding. Any enum member without a case falls to default and gets
            // "SPM0000", the same string as None, so add a case when adding a member.
            switch (code)
            {
                case SharedParamErrorCode.None:
                    return "SPM0000";
                case SharedParamErrorCode.FileNotFound:
                    return "SPM1001";
                case SharedParamErrorCode.FileInvalid:
                    return "SPM1002";
                case SharedParamErrorCode.FileAccessDenied:
                    return "SPM1003";
                case SharedParamErrorCode.NoFileOpen:
                    return "SPM1004";
                case SharedParamErrorCode.ParameterNotFound:
                    return "SPM3001";
                case SharedParamErrorCode.GroupNotFound:
                    return "SPM3002";
                case SharedParamErrorCode.DuplicateName:
                    return "SPM3003";
                case SharedParamErrorCode.InvalidName:
                    return "SPM2001";
                case SharedParamErrorCode.NoActiveDocument:
                    return "SPM4001";
                case SharedParamErrorCode.BindingFailed:
                    return "SPM4002";
                case SharedParamErrorCode.CategoryNotBindable:
                    return "SPM4003";
                case SharedParamErrorCode.TransactionFailed:
                    return "SPM4004";
                case SharedParamErrorCode.GroupNotEmpty:
                    return "SPM3004";
                case SharedParamErrorCode.DuplicateGuid:
                    return "SPM3005";
                case SharedParamErrorCode.NotBound:
                    return "SPM4005";
                default:
                    return "SPM0000";
            }
        }

        /// <summary>
        /// Trả về mô tả tiếng Việt cho mã lỗi Shared Parameter (KHÔNG kèm mã).
        /// </summary>
        public static string GetDescription(this SharedParamErrorCode code)
        {
            // The lookup goes by member name. A value not defined in the enum stringifies to its
            // number, finds no member, and gets the generic text.
            var member = typeof(SharedParamErrorCode)
                .GetMember(code.ToString())
                .FirstOrDefault();
            if (member != null)
            {
                var desc = member.GetCustomAttribute<System.ComponentModel.DescriptionAttribute>();
                // A missing or blank DescriptionAttribute both fall back to "Lỗi không xác định."
                if (desc != null && !string.IsNullOrWhiteSpace(desc.Description))
                {
                    return desc.Description;
                }
            }

            return "Lỗi không xác định.";
        }

        /// <summary>
        /// Trả về chuỗi đầy đủ: mã SPMxxxx + " - " + Description.
        /// </summary>
        public static string GetFullDescription(this SharedParamErrorCode code)
        {
            // Example: BindingFailed gives "SPM4002 - " followed by its DescriptionAttribute text.
            return $"{code.GetSpmCode()} - {GetDescription(code)}";
        }
    }

    /// <summary>
    /// Kết quả chuẩn hóa cho mọi thao tác Shared Parameter.
    /// </summary>
    public sealed class OperationResult<T>
    {
        /// <summary>
        /// All properties are settable and nothing keeps Success, ErrorCode and Data consistent
        /// after construction. Use Ok and Fail to create results.
        /// </summary>
        public bool Success { get; set; }

        public T Data { get; set; }

        public SharedParamErrorCode ErrorCode { get; set; }

        public string ErrorMessage { get; set; }

        public Exception Exception { get; set; }

        /// <summary>
        /// Ok always sets ErrorCode to None and leaves ErrorMessage and Exception null.
        /// </summary>
        public static OperationResult<T> Ok(T data)
        {
            return new OperationResult<T>
            {
                Success = true,
                Data = data,
                ErrorCode = SharedParamErrorCode.None,
                ErrorMessage = null,
                Exception = null
            };
        }

        public static OperationResult<T> Fail(
            SharedParamErrorCode code,
            string message = null,
            Exception exception = null)
        {
            // A null or blank message is replaced by the full code description, so a failed result
            // never carries an empty ErrorMessage. Fail(InvalidName) yields "SPM2001 - ...".
            var finalMessage = string.IsNullOrWhiteSpace(message)
                ? SharedParamErrorCodeInfo.GetFullDescription(code)
                : message;

            // Data is default(T): null for reference types, false for bool.
            return new OperationResult<T>
            {
                Success = false,
                Data = default,
                ErrorCode = code,
                ErrorMessage = finalMessage,
                Exception = exception
            };
        }
    }
}

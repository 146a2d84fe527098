/*
 * Validates a proposed shared parameter name by running checks in a fixed order and returning at
 * the first one that fails, always with the InvalidName code. A name that passes comes back
 * unchanged inside Ok, so callers can use the result's Data as the accepted name.
 */
using System;
using FENLARIA.DL.DataServices.SharedParameters.Models;

namespace FENLARIA.DL.DataServices.SharedParameters.Helpers
{
    internal static class SharedParamNameValidator
    {
        private const int MaxLength = 128;
        /// <summary>
        /// The dot is among these, so a name such as "Width.Main" is rejected here even when every
        /// earlier check passes.
        /// </summary>
        private static readonly char[] ProhibitedChars = "\"*?:/\\<>|.".ToCharArray();

        public static OperationResult<string> ValidateParameterName(string name)
        {
            if (name == null)
            {
                return OperationResult<string>.Fail(
                   SharedParamErrorCode.InvalidName,
                   $"{SharedParamErrorCodeInfo.GetFullDescription(SharedParamErrorCode.InvalidName)}: tên tham số không được null."
               );
            }

            var trimmedName = name.Trim();

            if (string.IsNullOrWhiteSpace(trimmedName))
            {
                // No message is passed, so Fail fills in the code's full description by itself.
                return OperationResult<string>.Fail(SharedParamErrorCode.InvalidName);
            }

            // Comparing the raw name with its trimmed form catches leading or trailing whitespace:
            // " Width" trims to "Width", the two differ, and the name fails here.
            if (!string.Equals(name, trimmedName, StringComparison.Ordinal))
            {
                return OperationResult<string>.Fail(
                    SharedParamErrorCode.InvalidName,
                    $"{SharedParamErrorCodeInfo.GetFullDescription(SharedParamErrorCode.InvalidName)}: tên tham số không được đứng đầu/đứng cuối hoặc chỉ chứa ký tự trắng."
                );
            }

            // The name already equals its trimmed form at this point, so the length measured is
            // that of the name as given. A 129-character name fails and a 128-character one
            // passes.
            if (name.Length > MaxLength)
            {
                return OperationResult<string>.Fail(
                    SharedParamErrorCode.InvalidName,
                    $"{SharedParamErrorCodeInfo.GetFullDescription(SharedParamErrorCode.InvalidName)}: tên tham số vượt quá {name.Length} ký tự ({MaxLength} ký tự tối đa)."
                );
            }

            // Tabs or line breaks at either end were already caught by the trim comparison, so
            // this check only fires for ones inside the name, as in "A\tB".
            if (name.IndexOfAny(new[] { '\t', '\r', '\n' }) >= 0)
            {
                return OperationResult<string>.Fail(
                    SharedParamErrorCode.InvalidName,
                    $"{SharedParamErrorCodeInfo.GetFullDescription(SharedParamErrorCode.InvalidName)}: không được chứa ký tự xuống dòng hoặc tab."
                );
            }

            if (name.IndexOfAny(ProhibitedChars) >= 0)
            {
                return OperationResult<string>.Fail(
                    SharedParamErrorCode.InvalidName,
                    $"{SharedParamErrorCodeInfo.GetFullDescription(SharedParamErrorCode.InvalidName)}: không được chứa bất kỳ ký tự nào trong [{new string(ProhibitedChars)}]."
                );
            }

            // The original string is returned; after the trim check it is identical to the trimmed
            // one.
            return OperationResult<string>.Ok(name);
        }
    }
}

/*
 * Lists the error codes for shared parameter file and binding operations, each with a Description
 * text for messages. None is first, so the default value means no error.
 */
using System.ComponentModel;

namespace FENLARIA.DL.DataServices.SharedParameters.Models
{
    /// <summary>
    /// Enumerates all possible error conditions that may occur in the Shared Parameter File Access layer.
    /// </summary>
    public enum SharedParamErrorCode
    {
        [Description("No error.")]
        None,

        [Description("Shared parameter file was not found at the specified path.")]
        FileNotFound,

        [Description("File exists but is not a valid Revit shared parameter file.")]
        FileInvalid,

        [Description("File could not be read or written due to access or I/O error.")]
        FileAccessDenied,

        /// <summary>
        /// Covers the state that ISharedParamFileService describes when no file is open.
        /// </summary>
        [Description("No shared parameter file is currently open in the service.")]
        NoFileOpen,

        [Description("The requested parameter could not be found in the current file.")]
        ParameterNotFound,

        [Description("The requested group could not be found in the current file.")]
        GroupNotFound,

        /// <summary>
        /// Covers the case where RenameParameter fails because the new name is already taken.
        /// </summary>
        [Description("A group or parameter with the same name already exists.")]
        DuplicateName,

        [Description("Provided name or input value is invalid (for example, empty or whitespace).")]
        InvalidName,

        [Description("Operation requires an active Revit document.")]
        NoActiveDocument,

        [Description("Failed to create parameter binding.")]
        BindingFailed,

        [Description("Category does not support parameter binding.")]
        CategoryNotBindable,

        [Description("Transaction failed.")]
        TransactionFailed,

        /// <summary>
        /// DeleteGroup removes only an empty group; this code reports the case where the group
        /// still has parameters.
        /// </summary>
        [Description("The group cannot be deleted because it still contains parameters.")]
        GroupNotEmpty,

        [Description("A parameter with the same GUID already exists in the current file.")]
        DuplicateGuid,
        /// <summary>
        /// Separates a definition that exists in the file from one that also has a binding in the
        /// active document.
        /// </summary>
        [Description("Definition exists, but parameter is not bound in the active document.")]
        NotBound,
    }
}

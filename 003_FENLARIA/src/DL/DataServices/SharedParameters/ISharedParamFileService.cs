using System.Collections.Generic;

using FENLARIA.DL.DataServices.SharedParameters.Models;

namespace FENLARIA.DL.DataServices.SharedParameters
{
    /// <summary>
    /// Responsible for enabling access to Revit Shared Parameter files
    /// (.txt files written in a special format), their groups, and individual parameter definitions.
    /// </summary>
    public interface ISharedParamFileService
    {
        /// <summary>
        /// Opens an existing Revit Shared Parameter File (.txt).
        /// </summary>
        /// <param name="filePath">The full path to the shared parameter file.</param>
        /// <returns>
        /// An <see cref="OperationResult"/> indicating whether the file was successfully opened.
        /// </returns>
        OperationResult<bool> OpenSharedParameterFile(string filePath);

        /// <summary>
        /// Creates a new Revit Shared Parameter File at the specified path.
        /// </summary>
        /// <param name="filePath">The target file path where the file will be created.</param>
        /// <param name="overwrite">Whether to automatically overwrite the file if it already exists.</param>
        /// <returns>
        /// An <see cref="OperationResult"/> containing <c>true</c> if creation succeeded,
        /// or an error state if the file could not be created.
        /// </returns>
        OperationResult<bool> CreateSharedParameterFile(string filePath, bool overwrite = false);

        /// <summary>
        /// Returns the file path of the currently active shared parameter file.
        /// </summary>
        /// <returns>
        /// An <see cref="OperationResult"/> containing the active file path.
        /// </returns>
        OperationResult<string> GetCurrentFilePath();

        /// <summary>
        /// Retrieves all parameter groups defined in the currently open shared parameter file.
        /// </summary>
        /// <returns>
        /// An <see cref="OperationResult"/> containing a list of <see cref="SharedParameterGroup"/>,
        /// or an error if no file is open.
        /// </returns>
        OperationResult<List<SharedParameterGroup>> GetAllGroups();

        /// <summary>
        /// Retrieves all parameter definitions across all groups within the current shared parameter file.
        /// </summary>
        /// <returns>
        /// An <see cref="OperationResult"/> containing a list of parameter definitions.
        /// </returns>
        OperationResult<List<SharedParameterDefinition>> GetAllParameters();

        /// <summary>
        /// Retrieves parameter definitions belonging to a specific group.
        /// </summary>
        /// <param name="groupName">The name of the target group.</param>
        /// <returns>
        /// An <see cref="OperationResult"/> containing all parameters in the specified group.
        /// </returns>
        OperationResult<List<SharedParameterDefinition>> GetParametersByGroup(string groupName);

        /// <summary>
        /// Retrieves a specific shared parameter definition by its unique GUID.
        /// </summary>
        /// <param name="guid">The unique identifier of the parameter.</param>
        /// <returns>
        /// An <see cref="OperationResult"/> containing the parameter definition, or a not-found error.
        /// </returns>
        OperationResult<SharedParameterDefinition> GetParameterByGuid(System.Guid guid);

        /// <summary>
        /// Retrieves a shared parameter definition by its name.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <returns>
        /// An <see cref="OperationResult"/> containing the parameter definition, or a not-found error.
        /// </returns>
        OperationResult<SharedParameterDefinition> GetParameterByName(string name);

        /// <summary>
        /// Determines whether a shared parameter with the given name exists.
        /// </summary>
        /// <param name="name">The name of the parameter to check.</param>
        /// <returns>
        /// An <see cref="OperationResult"/> containing <c>true</c> if the parameter exists.
        /// </returns>
        OperationResult<bool> ParameterExists(string name);

        /// <summary>
        /// Determines whether a shared parameter with the specified GUID exists.
        /// </summary>
        /// <param name="guid">The GUID of the parameter to check.</param>
        /// <returns>
        /// An <see cref="OperationResult"/> containing <c>true</c> if the parameter exists.
        /// </returns>
        OperationResult<bool> ParameterExists(System.Guid guid);

        /// <summary>
        /// Creates a new parameter group in the current shared parameter file.
        /// </summary>
        /// <param name="groupName">The name of the group to create.</param>
        /// <returns>
        /// An <see cref="OperationResult"/> containing the newly created <see cref="SharedParameterGroup"/>.
        /// </returns>
        OperationResult<SharedParameterGroup> CreateGroup(string groupName);

        /// <summary>
        /// Deletes a group from the shared parameter file, if it is empty.
        /// </summary>
        /// <param name="groupName">The name of the group to delete.</param>
        /// <returns>
        /// An <see cref="OperationResult"/> indicating whether the group was successfully deleted.
        /// </returns>
        OperationResult<bool> DeleteGroup(string groupName);

        /// <summary>
        /// Adds a new shared parameter definition to an existing group.
        /// </summary>
        /// <param name="definition">
        /// The parameter definition, including name, GUID, group, and data type.
        /// </param>
        /// <returns>
        /// An <see cref="OperationResult"/> containing the created <see cref="SharedParameterDefinition"/>.
        /// </returns>
        OperationResult<SharedParameterDefinition> CreateParameter(SharedParameterDefinition definition);

        /// <summary>
        /// Deletes a shared parameter from the current shared parameter file.
        /// </summary>
        /// <param name="guid">The unique identifier of the parameter to delete.</param>
        /// <returns>
        /// An <see cref="OperationResult"/> indicating whether the parameter was removed.
        /// </returns>
        OperationResult<bool> DeleteParameter(System.Guid guid);

        /// <summary>
        /// Updates the description of an existing shared parameter.
        /// </summary>
        /// <param name="guid">GUID of the parameter to update.</param>
        /// <param name="newDescription">The new description text.</param>
        /// <returns>
        /// An <see cref="OperationResult"/> indicating whether the update was successful.
        /// </returns>
        OperationResult<bool> UpdateParameterDescription(System.Guid guid, string newDescription);

        /// <summary>
        /// Renames an existing shared parameter while preserving all other properties.
        /// </summary>
        /// <param name="guid">GUID of the parameter to rename.</param>
        /// <param name="newName">The new name to assign to the parameter.</param>
        /// <returns>
        /// An <see cref="OperationResult"/> indicating whether the rename was successful.
        /// Fails if the parameter does not exist or if the new name is already taken.
        /// </returns>
        OperationResult<bool> RenameParameter(System.Guid guid, string newName);

        /// <summary>
        /// Moves an existing parameter to a different group within the same shared parameter file.
        /// </summary>
        /// <param name="guid">GUID of the parameter to move.</param>
        /// <param name="targetGroupName">Name of the destination group.</param>
        /// <returns>
        /// An <see cref="OperationResult"/> indicating whether the move operation succeeded.
        /// </returns>
        OperationResult<bool> MoveParameterToGroup(System.Guid guid, string targetGroupName);

        /// <summary>
        /// Saves pending changes of the currently open shared parameter file.
        /// </summary>
        /// <returns>
        /// An <see cref="OperationResult"/> indicating whether the file was saved successfully.
        /// </returns>
        OperationResult<bool> SaveChanges();


        /// <summary>
        /// Checks if Autodesk Revit is currently running on the local machine.
        /// </summary>
        OperationResult<bool> IsRevitRunning();
    }
}

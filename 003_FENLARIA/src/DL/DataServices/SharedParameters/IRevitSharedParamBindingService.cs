using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using FENLARIA.DL.DataServices.SharedParameters.Models;

namespace FENLARIA.DL.DataServices.SharedParameters
{
    /// <summary>
    /// Provides functionality to manage bindings of shared parameters
    /// with Revit project categories.
    /// </summary>
    public interface IRevitSharedParamBindingService
    {
        /// <summary>
        /// Retrieves all categories to which a given parameter is bound in the current Revit document.
        /// </summary>
        /// <param name="uiApplication">The active Revit UI application instance.</param>
        /// <param name="parameterGuid">GUID of the shared parameter.</param>
        /// <returns>
        /// An OperationResult containing a list of bound categories.
        /// If the parameter is not bound or not found, returns an empty list in Success state.
        /// </returns>
        OperationResult<List<Category>> GetParameterBindings(UIApplication uiApplication, Guid parameterGuid);

        /// <summary>
        /// Binds the specified shared parameter to a single built-in category.
        /// </summary>
        /// <param name="uiApplication">The active Revit UI application instance.</param>
        /// <param name="parameterGuid">GUID of the shared parameter to bind.</param>
        /// <param name="category">Target built-in category (e.g., BuiltInCategory.OST_Walls).</param>
        /// <param name="paramGroup">
        /// Parameter group under which the parameter will appear,
        /// e.g., <c>GroupTypeId.Data</c>.
        /// </param>
        /// <param name="isInstance">
        /// True for instance parameter, false for type parameter.
        /// </param>
        /// <param name="allowVaryBetweenGroups">
        /// If true, allows the parameter value to vary between element groups.
        /// </param>
        /// <returns>
        /// An OperationResult indicating whether the binding succeeded.
        /// Returns <c>Success=false</c> if a binding already exists and differs in settings.
        /// </returns>
        OperationResult<bool> AddParameterToCategory(UIApplication uiApplication,
                                                     Guid parameterGuid,
                                                     BuiltInCategory category,
                                                     ForgeTypeId paramGroup,
                                                     bool isInstance,
                                                     bool allowVaryBetweenGroups);

        /// <summary>
        /// Binds the specified shared parameter to multiple categories.
        /// </summary>
        /// <param name="uiApplication">The active Revit UI application instance.</param>
        /// <param name="parameterGuid">GUID of the shared parameter.</param>
        /// <param name="categories">Collection of built-in categories to bind.</param>
        /// <param name="paramGroup">Parameter group under which to place the parameter.</param>
        /// <param name="isInstance">True if binding instance parameter; false if type parameter.</param>
        /// <param name="allowVaryBetweenGroups">Allow parameter to vary between groups.</param>
        /// <returns>
        /// An OperationResult indicating whether all (or any) bindings succeeded.
        /// </returns>
        OperationResult<bool> BindParameterToCategories(UIApplication uiApplication,
                                                        Guid parameterGuid,
                                                        IEnumerable<BuiltInCategory> categories,
                                                        ForgeTypeId paramGroup,
                                                        bool isInstance,
                                                        bool allowVaryBetweenGroups);

        /// <summary>
        /// Removes the shared parameter binding from a single built-in category.
        /// </summary>
        /// <param name="uiApplication">The active Revit UI application instance.</param>
        /// <param name="parameterGuid">GUID of the shared parameter to unbind.</param>
        /// <param name="category">The category to unbind from.</param>
        /// <param name="paramGroup">The group associated with the existing binding.</param>
        /// <returns>
        /// An OperationResult indicating whether the binding was successfully removed.
        /// Returns <c>Success=false</c> if the binding does not exist.
        /// </returns>
        OperationResult<bool> RemoveParameterFromCategory(UIApplication uiApplication,
                                                          Guid parameterGuid,
                                                          BuiltInCategory category,
                                                          ForgeTypeId paramGroup);
    }
}

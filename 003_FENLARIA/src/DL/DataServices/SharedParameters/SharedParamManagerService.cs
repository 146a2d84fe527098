/*
 * Exposes both the shared parameter file operations and the category binding operations behind one
 * object by forwarding each call to injected services. File calls go straight to the file service
 * on the caller's thread. The synchronous binding members are explicit interface implementations
 * that need the caller to supply a UIApplication. The async binding methods instead go through
 * RunOnRevitAsync. That helper first asks the file service for a current file path, then runs the
 * binding call inside the external event runner, which supplies the UIApplication. The binding
 * call's result is captured and returned once the runner's task completes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using FENLARIA.DL.DataServices.SharedParameters.Models;
using FENLARIA.DL.Helpers;

namespace FENLARIA.DL.DataServices.SharedParameters
{
    /// <summary>
    /// Dịch vụ tổng hợp: 
    /// - Quản lý Shared Parameter File (DefinitionFile) trên DefinitionGroup/ExternalDefinition
    /// - Thêm/Bind Shared Parameter vào category trong Revit (AppApi)
    /// Tất cả thao tác Revit API phải chạy trên UI thread qua IExternalEventRunner.
    /// </summary>
    public sealed class SharedParamManagerService : ISharedParamFileService, IRevitSharedParamBindingService
    {
        /// <summary>
        /// Receives the proxied file calls and is also queried by RunOnRevitAsync as a precondition
        /// before any Revit work.
        /// </summary>
        private readonly ISharedParamFileService _fileService;
        /// <summary>
        /// Performs the actual binding work for both the synchronous and the asynchronous members.
        /// </summary>
        private readonly IRevitSharedParamBindingService _bindingService;
        /// <summary>
        /// Supplies the UIApplication to the async binding calls by invoking the callback it is
        /// given.
        /// </summary>
        private readonly IExternalEventRunner _externalEventRunner;

        /// <summary>
        /// Constructor mặc định cho container (DI).
        /// </summary>
        public SharedParamManagerService(
            ISharedParamFileService fileService,
            IRevitSharedParamBindingService bindingService,
            IExternalEventRunner externalEventRunner)
        {
            // The arguments are checked in this order, so when several are null the exception
            // names the file service first, then the runner, then the binding service.
            _fileService = fileService ?? throw new ArgumentNullException(nameof(fileService));
            _externalEventRunner = externalEventRunner ?? throw new ArgumentNullException(nameof(externalEventRunner));
            _bindingService = bindingService ?? throw new ArgumentNullException(nameof(bindingService));
        }

        #region ISharedParamFileService proxy

        /// <inheritdoc />
        public OperationResult<bool> OpenSharedParameterFile(string filePath)
            => _fileService.OpenSharedParameterFile(filePath);

        /// <inheritdoc />
        public OperationResult<bool> CreateSharedParameterFile(string filePath, bool overwrite = false)
            => _fileService.CreateSharedParameterFile(filePath, overwrite);

        /// <inheritdoc />
        public OperationResult<string> GetCurrentFilePath()
            => _fileService.GetCurrentFilePath();

        /// <inheritdoc />
        public OperationResult<List<SharedParameterGroup>> GetAllGroups()
            => _fileService.GetAllGroups();

        /// <inheritdoc />
        public OperationResult<List<SharedParameterDefinition>> GetAllParameters()
            => _fileService.GetAllParameters();

        /// <inheritdoc />
        public OperationResult<List<SharedParameterDefinition>> GetParametersByGroup(string groupName)
            => _fileService.GetParametersByGroup(groupName);

        /// <inheritdoc />
        public OperationResult<SharedParameterDefinition> GetParameterByGuid(Guid guid)
            => _fileService.GetParameterByGuid(guid);

        /// <inheritdoc />
        public OperationResult<SharedParameterDefinition> GetParameterByName(string name)
            => _fileService.GetParameterByName(name);

        /// <inheritdoc />
        public OperationResult<bool> ParameterExists(string name)
            => _fileService.ParameterExists(name);

        /// <inheritdoc />
        public OperationResult<bool> ParameterExists(Guid guid)
            => _fileService.ParameterExists(guid);

        /// <inheritdoc />
        public OperationResult<SharedParameterGroup> CreateGroup(string groupName)
            => _fileService.CreateGroup(groupName);

        /// <inheritdoc />
        public OperationResult<bool> DeleteGroup(string groupName)
            => _fileService.DeleteGroup(groupName);

        /// <inheritdoc />
        public OperationResult<SharedParameterDefinition> CreateParameter(SharedParameterDefinition definition)
            => _fileService.CreateParameter(definition);

        /// <inheritdoc />
        public OperationResult<bool> DeleteParameter(Guid guid)
            => _fileService.DeleteParameter(guid);

        /// <inheritdoc />
        public OperationResult<bool> UpdateParameterDescription(Guid guid, string newDescription)
            => _fileService.UpdateParameterDescription(guid, newDescription);

        /// <inheritdoc />
        public OperationResult<bool> RenameParameter(Guid guid, string newName)
            => _fileService.RenameParameter(guid, newName);

        /// <inheritdoc />
        public OperationResult<bool> MoveParameterToGroup(Guid guid, string targetGroupName)
            => _fileService.MoveParameterToGroup(guid, targetGroupName);

        /// <inheritdoc />
        public OperationResult<bool> SaveChanges()
            => _fileService.SaveChanges();

        /// <inheritdoc />
        public OperationResult<bool> IsRevitRunning()
            => _fileService.IsRevitRunning();

        #endregion

        #region Internal helper: Revit UI call via ExternalEvent

        /// <summary>
        /// Helper chung để chạy action Revit (UIApplication) qua IExternalEventRunner.
        /// T là kiểu kết quả OperationResult<T>.
        /// </summary>
        private async Task<OperationResult<T>> RunOnRevitAsync<T>(Func<UIApplication, OperationResult<T>> action)
        {
            // Kiểm tra nhanh còn file hợp lệ không (không chạm Revit API).
            var pathResult = _fileService.GetCurrentFilePath();
            // When the file service reports no current path, its code, message and exception are
            // copied into a result of the caller's type. The Revit callback is then never
            // scheduled.
            if (!pathResult.Success)
            {
                return OperationResult<T>.Fail(pathResult.ErrorCode, pathResult.ErrorMessage, pathResult.Exception);
            }

            // The lambda below captures this local and assigns it. It stays null if the runner
            // finishes without ever invoking the callback.
            OperationResult<T> result = null;

            // Run takes a callback with no return value, so the function's result is smuggled out
            // through the captured local. It is read only after the awaited task completes.
            await _externalEventRunner.Run(app =>
            {
                result = action(app);
            });

            // The fallback message carries only the short code, not the full description, giving
            // text like "SPM4004: Không nhận được kết quả từ Revit API.".
            return result ?? OperationResult<T>.Fail(
                SharedParamErrorCode.TransactionFailed,
                $"{SharedParamErrorCodeInfo.GetSpmCode(SharedParamErrorCode.TransactionFailed)}: Không nhận được kết quả từ Revit API.");
        }

        #endregion

        #region IRevitSharedParamBindingService proxy (sync)

        /// <inheritdoc />
        OperationResult<bool> IRevitSharedParamBindingService.AddParameterToCategory(
            UIApplication uiApplication,
            Guid parameterGuid,
            BuiltInCategory category,
            ForgeTypeId paramGroup,
            bool isInstance,
            bool allowVaryBetweenGroups)
            => _bindingService.AddParameterToCategory(
                uiApplication,
                parameterGuid,
                category,
                paramGroup,
                isInstance,
                allowVaryBetweenGroups);

        /// <inheritdoc />
        OperationResult<bool> IRevitSharedParamBindingService.BindParameterToCategories(
            UIApplication uiApplication,
            Guid parameterGuid,
            IEnumerable<BuiltInCategory> categories,
            ForgeTypeId paramGroup,
            bool isInstance,
            bool allowVaryBetweenGroups)
            => _bindingService.BindParameterToCategories(
                uiApplication,
                parameterGuid,
                categories,
                paramGroup,
                isInstance,
                allowVaryBetweenGroups);

        /// <inheritdoc />
        OperationResult<List<Category>> IRevitSharedParamBindingService.GetParameterBindings(
            UIApplication uiApplication,
            Guid parameterGuid)
            => _bindingService.GetParameterBindings(uiApplication, parameterGuid);

        /// <inheritdoc />
        OperationResult<bool> IRevitSharedParamBindingService.RemoveParameterFromCategory(
            UIApplication uiApplication,
            Guid parameterGuid,
            BuiltInCategory category,
            ForgeTypeId paramGroup)
            => _bindingService.RemoveParameterFromCategory(
                uiApplication,
                parameterGuid,
                category,
                paramGroup);

        #endregion

        #region IRevitSharedParamBindingService proxy (async - UI-thread safe)

        /// <summary>
        /// Async: Thêm Shared Parameter vào 1 BuiltInCategory Revit trên UI thread.
        /// </summary>
        public async Task<OperationResult<bool>> AddParameterToCategoryAsync(
            Guid parameterGuid,
            BuiltInCategory category,
            ForgeTypeId paramGroup,
            bool isInstance,
            bool allowVaryBetweenGroups)
        {
            // The parameters are captured by the lambda and passed to the binding service only
            // when the runner invokes it with its own UIApplication. Callers therefore never
            // handle one themselves.
            return await RunOnRevitAsync(app =>
                _bindingService.AddParameterToCategory(
                    app,
                    parameterGuid,
                    category,
                    paramGroup,
                    isInstance,
                    allowVaryBetweenGroups));
        }

        /// <summary>
        /// Async: Bind Shared Parameter vào nhiều BuiltInCategory trên UI thread.
        /// </summary>
        public async Task<OperationResult<bool>> BindParameterToCategoriesAsync(
            Guid parameterGuid,
            IEnumerable<BuiltInCategory> categories,
            ForgeTypeId paramGroup,
            bool isInstance,
            bool allowVaryBetweenGroups)
        {
            // The categories sequence is not read here. It is handed over as is, so any
            // enumeration happens later, inside the runner's callback.
            return await RunOnRevitAsync(app =>
                _bindingService.BindParameterToCategories(
                    app,
                    parameterGuid,
                    categories,
                    paramGroup,
                    isInstance,
                    allowVaryBetweenGroups));
        }

        /// <summary>
        /// Async: Lấy danh sách category đã bind Shared Parameter có GUID = parameterGuid (UI thread).
        /// </summary>
        public async Task<OperationResult<List<Category>>> GetParameterBindingsAsync(Guid parameterGuid)
        {
            // T is inferred as List<Category>, so a missing file or a missing result comes back as
            // a failed list result with null Data.
            return await RunOnRevitAsync(app =>
                _bindingService.GetParameterBindings(app, parameterGuid));
        }

        /// <summary>
        /// Async: Xóa Shared Parameter khỏi binding trên 1 category (UI thread).
        /// </summary>
        public async Task<OperationResult<bool>> RemoveParameterFromCategoryAsync(
            Guid parameterGuid,
            BuiltInCategory category,
            ForgeTypeId paramGroup)
        {
            // Like the other async members, this returns a failure without touching Revit when the
            // file service has no current path.
            return await RunOnRevitAsync(app =>
                _bindingService.RemoveParameterFromCategory(
                    app,
                    parameterGuid,
                    category,
                    paramGroup));
        }

        #endregion
    }
}

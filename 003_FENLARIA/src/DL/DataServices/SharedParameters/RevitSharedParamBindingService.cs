/*
 * Binds, lists and unbinds a shared parameter on the categories of the active Revit document,
 * identifying the parameter by its GUID. Every public operation runs the same chain first: it
 * resolves the active document, checks that the shared parameter file path exists on disk, opens
 * that file and finds the external definition with the GUID. Binding and unbinding then change the
 * document's ParameterBindings map. They open their own transaction only when the document is not
 * already modifiable, and roll it back on any failure. Every outcome, including caught exceptions,
 * is returned as an OperationResult rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using FENLARIA.DL.DataServices.SharedParameters.Extensions;
using FENLARIA.DL.DataServices.SharedParameters.Helpers;
using FENLARIA.DL.DataServices.SharedParameters.Models;

namespace FENLARIA.DL.DataServices.SharedParameters
{
    /// <summary>
    /// Thuần logic — không đụng UI, không log.
    /// Mọi method trả về OperationResult mô tả kết quả.
    /// </summary>
    public sealed class RevitSharedParamBindingService : IRevitSharedParamBindingService
    {
        // ──────────────────────────────────────────────────────────────
        // PUBLIC API
        // ──────────────────────────────────────────────────────────────
        /// <inheritdoc />
        public OperationResult<bool> AddParameterToCategory(UIApplication uiApplication, Guid parameterGuid, BuiltInCategory category, ForgeTypeId paramGroup, bool isInstance, bool allowVaryBetweenGroups)
        {
            // Wraps the single category in a one-element array, so adding one category follows
            // exactly the same validation, merge and transaction path as binding several.
            return BindParameterToCategories(uiApplication, parameterGuid, new[] { category }, paramGroup, isInstance, allowVaryBetweenGroups);
        }

        /// <inheritdoc />
        public OperationResult<bool> BindParameterToCategories(UIApplication uiApplication, Guid parameterGuid, IEnumerable<BuiltInCategory> categories, ForgeTypeId paramGroup, bool isInstance, bool allowVaryBetweenGroups)
        {
            // The null-conditional chain turns a null application, a missing active UI document or
            // a null document into the same NoActiveDocument failure.
            Document? document = uiApplication?.ActiveUIDocument?.Document;
            if (document == null)
            {
                return OperationResult<bool>.Fail(SharedParamErrorCode.NoActiveDocument);
            }

            // Rejects the combination of a type binding with vary-between-groups before any file
            // or document work is done, because that flag is only applied to instance parameters
            // further down.
            if (!isInstance && allowVaryBetweenGroups)
            {
                return OperationResult<bool>.Fail(SharedParamErrorCode.BindingFailed, "Type parameter không bắt buộc yêu cầu vary between groups");
            }

            // The null-forgiving operator holds here because a non-null document could only have
            // come from a non-null uiApplication.
            string sharedParamFilePath = uiApplication!.Application.SharedParametersFilename;
            OperationResult<bool> fileCheck = ValidateSharedParameterFile(sharedParamFilePath);
            if (!fileCheck.Success)
            {
                return Fail<bool>(fileCheck);
            }

            // Later steps use only the list returned by the helper, and an empty list is rejected
            // with the InvalidName code instead of creating a binding with no categories.
            List<BuiltInCategory> normalizedCategories = SharedParamBindingUtils.Distinct(categories);
            if (normalizedCategories.Count == 0)
            {
                return OperationResult<bool>.Fail(SharedParamErrorCode.InvalidName, $"{SharedParamErrorCodeInfo.GetFullDescription(SharedParamErrorCode.InvalidName)} categories hợp lệ");
            }

            OperationResult<DefinitionFile> definitionFileResult = OpenSharedParameterDefinitionFile(uiApplication.Application, sharedParamFilePath);
            if (!definitionFileResult.Success)
            {
                return OperationResult<bool>.Fail(definitionFileResult.ErrorCode, definitionFileResult.ErrorMessage, definitionFileResult.Exception);
            }

            OperationResult<ExternalDefinition> definitionResult = FindDefinition(definitionFileResult.Data!, parameterGuid);
            if (!definitionResult.Success)
            {
                return OperationResult<bool>.Fail(definitionResult.ErrorCode, definitionResult.ErrorMessage, definitionResult.Exception);
            }

            // Builds the set of incoming categories and stops at the first one that is missing
            // from the document or does not allow bound parameters. In that case nothing is bound.
            OperationResult<CategorySet> categorySetResult = CreateCategorySet(uiApplication.Application, document, normalizedCategories);
            if (!categorySetResult.Success)
            {
                return OperationResult<bool>.Fail(categorySetResult.ErrorCode, categorySetResult.ErrorMessage, categorySetResult.Exception);
            }

            // This binding is used only when the parameter is not yet bound; the merge branch
            // below builds its own binding from the combined category set.
            ElementBinding newBinding = isInstance
                ? uiApplication.Application.Create.NewInstanceBinding(categorySetResult.Data!)
                : uiApplication.Application.Create.NewTypeBinding(categorySetResult.Data!);

            // When the document is already modifiable, the caller has a transaction open, so the
            // method works inside it and neither starts, commits nor rolls back a transaction of
            // its own.
            bool shouldUseTransaction = !document.IsModifiable;
            Transaction? transaction = null;
            if (shouldUseTransaction)
            {
                transaction = new Transaction(document, "ELLERIA.ParamMapping.Bind");
            }

            try
            {
                if (shouldUseTransaction)
                {
                    transaction!.Start();
                }

                // An existing binding is extended, not replaced. For example, if the parameter is
                // already bound to Walls and Doors and Floors is requested, the new binding covers
                // Walls, Doors and Floors.
                if (TryFindExistingBinding(document, parameterGuid, out Definition? existingDefinition, out ElementBinding? existingBinding) && existingDefinition != null && existingBinding != null)
                {
                    CategorySet mergedCategorySet = MergeCategorySets(uiApplication.Application, existingBinding.Categories, categorySetResult.Data!);
                    ElementBinding mergedBinding = isInstance
                        ? uiApplication.Application.Create.NewInstanceBinding(mergedCategorySet)
                        : uiApplication.Application.Create.NewTypeBinding(mergedCategorySet);

                    // Compares the kind of the stored binding with the requested kind, to choose
                    // between reinserting in place and removing then inserting.
                    bool existingIsInstance = existingBinding is InstanceBinding;
                    bool reinserted = true;
                    // When the kind changes (instance to type or the other way), the old entry is
                    // removed and the merged binding is inserted with the definition from the
                    // shared parameter file. If the removal fails, the insert is skipped and the
                    // step reports failure.
                    if (existingIsInstance != isInstance)
                    {
                        if (!document.ParameterBindings.Remove(existingDefinition))
                        {
                            reinserted = false;
                        }
                        else
                        {
                            reinserted = document.ParameterBindings.Insert(definitionResult.Data!, mergedBinding, paramGroup);
                        }
                    }
                    else
                    {
                        // With the same kind on both sides, the merged category set replaces the
                        // stored one under the definition already held in the document, and the
                        // parameter group is updated at the same time.
                        reinserted = document.ParameterBindings.ReInsert(existingDefinition, mergedBinding, paramGroup);
                    }

                    // A failed reinsert or substitute undoes the method's own transaction. When
                    // running inside the caller's transaction, nothing is undone here and that is
                    // left to the caller.
                    if (!reinserted)
                    {
                        if (shouldUseTransaction)
                        {
                            transaction!.RollBack();
                        }
                        string prefix = existingIsInstance != isInstance
                            ? "Không thể substitute"
                            : "Không thể ReInsert";
                        return OperationResult<bool>.Fail(SharedParamErrorCode.BindingFailed, SharedParamBindingUtils.BuildFailMessage(prefix, $"Guid='{parameterGuid}, divisiong={paramGroup.ToString()}, isInstance={isInstance}"));
                    }
                }
                else
                {
                    // First-time binding: Insert returns false instead of throwing when the map
                    // refuses the definition, and that is turned into a BindingFailed result.
                    if (!document.ParameterBindings.Insert(definitionResult.Data!, newBinding, paramGroup))
                    {
                        if (shouldUseTransaction)
                        {
                            transaction!.RollBack();
                        }
                        return OperationResult<bool>.Fail(SharedParamErrorCode.BindingFailed, SharedParamBindingUtils.BuildFailMessage("Không thể Insert", $"Guid='{parameterGuid}, divisiong={paramGroup.ToString()}"));
                    }
                }

                // Runs after the binding exists, because the definition is looked up through the
                // document's shared parameter elements. A failure here rolls back the whole bind.
                OperationResult<bool> varyBetweenApply = ApplyVaryBetweenGroups(document, parameterGuid, isInstance, allowVaryBetweenGroups);
                if (!varyBetweenApply.Success)
                {
                    if (shouldUseTransaction)
                    {
                        transaction!.RollBack();
                    }
                    return varyBetweenApply;
                }

                if (shouldUseTransaction)
                {
                    transaction!.Commit();
                }

                return OperationResult<bool>.Ok(true);
            }
            catch (Exception ex)
            {
                // The rollback is wrapped in an empty catch so that an error during rollback
                // cannot replace the original exception, which is returned as TransactionFailed.
                if (shouldUseTransaction)
                {
                    try
                    {
                        transaction!.RollBack();
                    }
                    catch
                    {
                    }
                }
                return OperationResult<bool>.Fail(SharedParamErrorCode.TransactionFailed, exception: ex);
            }
            finally
            {
                // Disposes the transaction on every path: success, early failure returns and
                // exceptions.
                transaction?.Dispose();
            }
        }

        /// <inheritdoc />
        public OperationResult<List<Category>> GetParameterBindings(UIApplication uiApplication, Guid parameterGuid)
        {
            // Reading the bindings still requires a valid shared parameter file and a matching
            // external definition. A parameter bound in the document therefore still reports a
            // file error when the file is missing.
            Document? document = uiApplication?.ActiveUIDocument?.Document;
            if (document == null)
            {
                return OperationResult<List<Category>>.Fail(SharedParamErrorCode.NoActiveDocument);
            }

            string sharedParamFilePath = uiApplication!.Application.SharedParametersFilename;
            OperationResult<bool> fileCheck = ValidateSharedParameterFile(sharedParamFilePath);
            if (!fileCheck.Success)
            {
                return Fail<List<Category>>(fileCheck);
            }

            OperationResult<DefinitionFile> definitionFileResult = OpenSharedParameterDefinitionFile(uiApplication.Application, sharedParamFilePath);
            if (!definitionFileResult.Success)
            {
                return OperationResult<List<Category>>.Fail(definitionFileResult.ErrorCode, definitionFileResult.ErrorMessage, definitionFileResult.Exception);
            }

            OperationResult<ExternalDefinition> definitionResult = FindDefinition(definitionFileResult.Data!, parameterGuid);
            if (!definitionResult.Success)
            {
                return OperationResult<List<Category>>.Fail(definitionResult.ErrorCode, definitionResult.ErrorMessage, definitionResult.Exception);
            }

            // NotBound covers three cases: no shared parameter element with this GUID exists in
            // the document, its definition is not in the binding map, or the stored binding is not
            // an ElementBinding.
            if (!TryFindExistingBinding(document, parameterGuid, out Definition? existingDefinition, out ElementBinding? existingBinding))
            {
                return OperationResult<List<Category>>.Fail(SharedParamErrorCode.NotBound);
            }

            // Copies the categories into a new list, so callers get a snapshot rather than the
            // live CategorySet.
            var categories = new List<Category>();
            foreach (Category c in existingBinding!.Categories)
            {
                categories.Add(c);
            }
            return OperationResult<List<Category>>.Ok(categories);
        }

        /// <inheritdoc />
        public OperationResult<bool> RemoveParameterFromCategory(UIApplication uiApplication, Guid parameterGuid, BuiltInCategory category, ForgeTypeId paramGroup)
        {
            Document? document = uiApplication?.ActiveUIDocument?.Document;
            if (document == null)
            {
                return OperationResult<bool>.Fail(SharedParamErrorCode.NoActiveDocument);
            }

            string sharedParamFilePath = uiApplication!.Application.SharedParametersFilename;
            OperationResult<bool> fileCheck = ValidateSharedParameterFile(sharedParamFilePath);
            if (!fileCheck.Success)
            {
                return Fail<bool>(fileCheck);
            }

            OperationResult<DefinitionFile> definitionFileResult = OpenSharedParameterDefinitionFile(uiApplication.Application, sharedParamFilePath);
            if (!definitionFileResult.Success)
            {
                return OperationResult<bool>.Fail(definitionFileResult.ErrorCode, definitionFileResult.ErrorMessage, definitionFileResult.Exception);
            }

            OperationResult<ExternalDefinition> definitionResult = FindDefinition(definitionFileResult.Data!, parameterGuid);
            if (!definitionResult.Success)
            {
                return OperationResult<bool>.Fail(definitionResult.ErrorCode, definitionResult.ErrorMessage, definitionResult.Exception);
            }

            // Removing a category from an unbound parameter is reported as NotBound rather than
            // treated as success.
            if (!TryFindExistingBinding(document, parameterGuid, out Definition? existingDefinition, out ElementBinding? existingBinding) || existingBinding == null)
            {
                return OperationResult<bool>.Fail(SharedParamErrorCode.NotBound);
            }

            OperationResult<Category> targetCategoryResult = GetDocumentCategory(document, category);
            if (!targetCategoryResult.Success)
            {
                return OperationResult<bool>.Fail(targetCategoryResult.ErrorCode, targetCategoryResult.ErrorMessage, targetCategoryResult.Exception);
            }

            Category targetCategory = targetCategoryResult.Data!;
            var remainingCategories = new List<Category>();
            // Keeps every bound category whose id differs from the target. For example, removing
            // Doors from {Walls, Doors} leaves {Walls}.
            foreach (Category c in existingBinding.Categories)
            {
                if (c != null && targetCategory != null && c.Id.AsLong() != targetCategory.Id.AsLong())
                {
                    remainingCategories.Add(c);
                }
            }

            // If no category was filtered out, the target was not bound. The call succeeds without
            // opening a transaction or touching the map. For example, removing Windows from
            // {Walls, Doors} leaves 2 of 2.
            if (remainingCategories.Count == CountCategories(existingBinding.Categories))
            {
                return OperationResult<bool>.Ok(true);
            }

            bool shouldUseTransaction = !document.IsModifiable;
            Transaction? transaction = null;
            if (shouldUseTransaction)
            {
                transaction = new Transaction(document, "ELLERIA.ParamMapping.Unbind");
            }

            try
            {
                if (shouldUseTransaction)
                {
                    transaction!.Start();
                }

                // Removing the last remaining category deletes the parameter's whole entry from
                // the binding map, because an empty category set is not reinserted.
                if (remainingCategories.Count == 0)
                {
                    if (!document.ParameterBindings.Remove(existingDefinition))
                    {
                        if (shouldUseTransaction)
                        {
                            transaction!.RollBack();
                        }
                        return OperationResult<bool>.Fail(SharedParamErrorCode.BindingFailed, $"Không thể Remove parameter '{parameterGuid}'");
                    }
                }
                else
                {
                    // Rebuilds the binding from the remaining categories and keeps its current
                    // kind, instance or type, by checking the existing binding.
                    var updatedSet = uiApplication.Application.Create.NewCategorySet();
                    foreach (Category c in remainingCategories)
                    {
                        updatedSet.Insert(c);
                    }

                    ElementBinding updatedBinding = existingBinding is InstanceBinding
                        ? uiApplication.Application.Create.NewInstanceBinding(updatedSet)
                        : uiApplication.Application.Create.NewTypeBinding(updatedSet);

                    // Note that the paramGroup argument is applied here, so unbinding one category
                    // can also move the parameter into that group.
                    if (!document.ParameterBindings.ReInsert(existingDefinition, updatedBinding, paramGroup))
                    {
                        if (shouldUseTransaction)
                        {
                            transaction!.RollBack();
                        }
                        return OperationResult<bool>.Fail(SharedParamErrorCode.BindingFailed, $"Không thể ReInsert '{parameterGuid}' vào group '{paramGroup}'");
                    }
                }

                if (shouldUseTransaction)
                {
                    transaction!.Commit();
                }

                return OperationResult<bool>.Ok(true);
            }
            catch (Exception ex)
            {
                // Same pattern as in binding: any rollback error is swallowed, the original
                // exception becomes TransactionFailed and the finally block disposes the
                // transaction.
                if (shouldUseTransaction)
                {
                    try
                    {
                        transaction!.RollBack();
                    }
                    catch
                    {
                    }
                }
                return OperationResult<bool>.Fail(SharedParamErrorCode.TransactionFailed, exception: ex);
            }
            finally
            {
                transaction?.Dispose();
            }
        }

        // ──────────────────────────────────────────────────────────────
        // PRIVATE HELPERS
        // ──────────────────────────────────────────────────────────────
        private static OperationResult<DefinitionFile> OpenSharedParameterDefinitionFile(
            Autodesk.Revit.ApplicationServices.Application application,
            string sharedParamFilePath)
        {
            // A blank path fails with InvalidName before the application's settings are touched.
            if (string.IsNullOrWhiteSpace(sharedParamFilePath))
            {
                return OperationResult<DefinitionFile>.Fail(SharedParamErrorCode.InvalidName);
            }

            // Remembers the application's current shared parameter file, so that pointing the
            // application at the requested path is only temporary.
            string previousFile = application.SharedParametersFilename;
            try
            {
                application.SharedParametersFilename = sharedParamFilePath;
                // A null result from OpenSharedParameterFile is reported as FileInvalid, while any
                // exception thrown while opening is reported as FileAccessDenied.
                DefinitionFile? definitionFile = application.OpenSharedParameterFile();
                if (definitionFile == null)
                {
                    return OperationResult<DefinitionFile>.Fail(SharedParamErrorCode.FileInvalid);
                }
                return OperationResult<DefinitionFile>.Ok(definitionFile);
            }
            catch (Exception ex)
            {
                return OperationResult<DefinitionFile>.Fail(SharedParamErrorCode.FileAccessDenied, exception: ex);
            }
            finally
            {
                // Restores the remembered path on every exit, including failures and exceptions,
                // so the user's setting is left as it was.
                application.SharedParametersFilename = previousFile;
            }
        }

        /// <summary>
        /// Searches the groups in order and the definitions of each group in order, and returns the
        /// first ExternalDefinition whose GUID matches. Null groups are skipped, and no match gives
        /// ParameterNotFound.
        /// </summary>
        private static OperationResult<ExternalDefinition> FindDefinition(
            DefinitionFile definitionFile,
            Guid parameterGuid)
        {
            if (definitionFile == null)
            {
                return OperationResult<ExternalDefinition>.Fail(SharedParamErrorCode.FileInvalid);
            }

            foreach (DefinitionGroup group in definitionFile.Groups)
            {
                if (group == null)
                {
                    continue;
                }

                foreach (Definition item in group.Definitions)
                {
                    if (item is ExternalDefinition ext && ext.GUID == parameterGuid)
                    {
                        return OperationResult<ExternalDefinition>.Ok(ext);
                    }
                }
            }

            return OperationResult<ExternalDefinition>.Fail(SharedParamErrorCode.ParameterNotFound);
        }

        /// <summary>
        /// Resolves each built-in category against the document and fails on the first one that is
        /// missing or has AllowsBoundParameters set to false. No partial set is returned on
        /// failure.
        /// </summary>
        private static OperationResult<CategorySet> CreateCategorySet(
            Autodesk.Revit.ApplicationServices.Application application,
            Document document,
            IReadOnlyList<BuiltInCategory> categories)
        {
            CategorySet categorySet = application.Create.NewCategorySet();
            foreach (BuiltInCategory bic in categories)
            {
                OperationResult<Category> categoryResult = GetDocumentCategory(document, bic);
                if (!categoryResult.Success)
                {
                    return OperationResult<CategorySet>.Fail(categoryResult.ErrorCode, categoryResult.ErrorMessage, categoryResult.Exception);
                }

                if (!categoryResult.Data!.AllowsBoundParameters)
                {
                    return OperationResult<CategorySet>.Fail(SharedParamErrorCode.CategoryNotBindable);
                }

                categorySet.Insert(categoryResult.Data);
            }

            return OperationResult<CategorySet>.Ok(categorySet);
        }

        /// <summary>
        /// A null result and a thrown exception from the category lookup both become BindingFailed
        /// with the built-in category in the message. Only the exception case keeps the exception.
        /// </summary>
        private static OperationResult<Category> GetDocumentCategory(Document document, BuiltInCategory builtInCategory)
        {
            try
            {
                Category category = document.Settings.Categories.get_Item(builtInCategory);
                if (category == null)
                {
                    return OperationResult<Category>.Fail(SharedParamErrorCode.BindingFailed, $"Category không tồn tại trong document: {builtInCategory}");
                }

                return OperationResult<Category>.Ok(category);
            }
            catch (Exception ex)
            {
                return OperationResult<Category>.Fail(SharedParamErrorCode.BindingFailed, $"Category không tồn tại trong document: {builtInCategory}", ex);
            }
        }

        /// <summary>
        /// Both out values are reset to null first, so a false return never leaves values from an
        /// earlier call. An empty GUID or a missing binding map simply gives false.
        /// </summary>
        private static bool TryFindExistingBinding(Document document, Guid parameterGuid, out Definition? existingDefinition, out ElementBinding? existingBinding)
        {
            existingDefinition = null;
            existingBinding = null;

            if (document == null || parameterGuid == Guid.Empty)
            {
                return false;
            }

            BindingMap? map = document.ParameterBindings;

            if (map == null)
            {
                return false;
            }

            // The definition comes from the document's own shared parameter element, not from the
            // shared parameter file. This is the key the binding map is indexed by.
            if (!TryGetDefinitionByGuid(document, parameterGuid, out existingDefinition))
            {
                return false;
            }

            if (!map.Contains(existingDefinition))
            {
                return false;
            }

            // The cast means a stored binding that is not an ElementBinding counts as not found.
            existingBinding = map[existingDefinition] as ElementBinding;
            return existingBinding != null;
        }

        /// <summary>
        /// Scans every SharedParameterElement in the document and returns the definition of the
        /// first one whose GuidValue matches. Any exception during the scan is swallowed and
        /// reported as false.
        /// </summary>
        private static bool TryGetDefinitionByGuid(Document document, Guid parameterGuid, out Definition? definition)
        {
            definition = null;

            if (document == null || parameterGuid == Guid.Empty)
            {
                return false;
            }

            try
            {
                FilteredElementCollector collector = new FilteredElementCollector(document);
                var candidates = collector.OfClass(typeof(SharedParameterElement));
                foreach (Element? element in candidates)
                {
                    if (element is not SharedParameterElement spe)
                    {
                        continue;
                    }

                    if (spe.GuidValue != parameterGuid)
                    {
                        continue;
                    }

                    definition = spe.GetDefinition();
                    // Stops at the first GUID match even when its definition is null, so later
                    // elements are never checked.
                    return definition != null;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Type bindings pass straight through as success. Instance bindings always have the flag
        /// written, so passing false explicitly clears a vary-between-groups setting that was
        /// turned on before.
        /// </summary>
        private static OperationResult<bool> ApplyVaryBetweenGroups(
            Document document, 
            Guid parameterGuid, 
            bool isInstance, 
            bool varyBetweenGroups)
        {
            if (!isInstance)
            {
                return OperationResult<bool>.Ok(true);
            }

            if (document == null || parameterGuid == Guid.Empty)
            {
                return OperationResult<bool>.Fail(SharedParamErrorCode.BindingFailed);
            }

            if (!TryGetDefinitionByGuid(document, parameterGuid, out Definition? definition) || definition == null)
            {
                return OperationResult<bool>.Fail(
                    SharedParamErrorCode.BindingFailed, 
                    "Không tìm thấy Definition cho Guid trong ParameterBindings");
            }

            try
            {
                // The flag can only be set through InternalDefinition, so any other definition
                // type is reported as BindingFailed rather than ignored.
                if (definition is not InternalDefinition internalDefinition)
                {
                    return OperationResult<bool>.Fail(
                        SharedParamErrorCode.BindingFailed,
                        "Definition không phải InternalDefinition nên không thể đặt AllowVaryBetweenGroups");
                }

                // This call changes the document, which is why it runs inside the bind transaction
                // (or the caller's) and after the binding has been inserted.
                internalDefinition.SetAllowVaryBetweenGroups(document, varyBetweenGroups);
                return OperationResult<bool>.Ok(true);
            }
            catch (Exception ex)
            {
                return OperationResult<bool>.Fail(
                    SharedParamErrorCode.BindingFailed,
                    "Không thể cập nhật AllowVaryBetweenGroups cho parameter",
                    ex);
            }
        }

        /// <summary>
        /// Union of two category sets keyed on category id, with existing categories inserted first
        /// and null entries skipped. For example, {Walls, Doors} merged with {Doors, Floors} gives
        /// {Walls, Doors, Floors}, and Doors is added only once.
        /// </summary>
        private static CategorySet MergeCategorySets(
            Autodesk.Revit.ApplicationServices.Application application,
            CategorySet existing,
            CategorySet incoming)
        {
            CategorySet merged = application.Create.NewCategorySet();
            var added = new HashSet<long>();

            MergeSetInto(existing);
            MergeSetInto(incoming);

            return merged;

            void MergeSetInto(CategorySet source)
            {
                foreach (Category c in source)
                {
                    if (c != null && added.Add(c.Id.AsLong()))
                    {
                        merged.Insert(c);
                    }
                }
            }
        }

        /// <summary>
        /// Counts by enumerating the set, and treats null as zero. The count is only compared with
        /// the filtered list when unbinding.
        /// </summary>
        private static int CountCategories(CategorySet? categories)
        {
            if (categories == null)
            {
                return 0;
            }
            int count = 0;
            foreach (object _ in categories)
            {
                count++;
            }
            return count;
        }

        /// <summary>
        /// A blank path means no shared parameter file is set (NoFileOpen). A non-blank path that
        /// does not exist on disk gives FileNotFound, with the path added to the standard
        /// description.
        /// </summary>
        private static OperationResult<bool> ValidateSharedParameterFile(string? sharedParameterFile)
        {
            if (string.IsNullOrWhiteSpace(sharedParameterFile))
            {
                return OperationResult<bool>.Fail(SharedParamErrorCode.NoFileOpen);
            }
            
            if (!File.Exists(sharedParameterFile))
            {
                return OperationResult<bool>.Fail(
                    SharedParamErrorCode.FileNotFound,
                    $"{SharedParamErrorCodeInfo.GetFullDescription(SharedParamErrorCode.FileNotFound)}: '{sharedParameterFile}'");
            }

            return OperationResult<bool>.Ok(true);
        }
    
        /// <summary>
        /// Carries the error code, message and exception of a bool-typed failure over to a result
        /// of another type, so the validation failures can be returned from methods with different
        /// result types.
        /// </summary>
        private static OperationResult<T> Fail<T>(OperationResult<bool> source)
        {
            return OperationResult<T>.Fail(source.ErrorCode, source.ErrorMessage, source.Exception);
        }
    }
}

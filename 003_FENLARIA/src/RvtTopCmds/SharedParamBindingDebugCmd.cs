/*
 * Lets a licensed user pick a shared parameter file and one definition from it, then bind that
 * parameter to one of three duct categories, remove it from one, or just list its current category
 * bindings. Execute runs as one linear chain: license and document checks, a file dialog, parsing
 * through SharedParamFileService, a filterable WPF picker, and then a series of TaskDialog
 * prompts, any of which can end the command as Cancelled. While the operations run, the
 * application's shared parameter filename points at the chosen file, and a finally block restores
 * the previous value on every exit path. IsCommandAvailable enables the command only when a
 * document is open and a license is present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using FENLARIA.DL.DataServices.SharedParameters;
using FENLARIA.DL.DataServices.SharedParameters.Models;
using FENLARIA.SL;

namespace FENLARIA.RvtTopCmds
{
    /// <summary>
    /// Manual transaction mode means Revit opens no transaction around Execute, so any model change
    /// must run inside a transaction started by the code called here.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public sealed class SharedParamBindingDebugCmd : IExternalCommand, IExternalCommandAvailability
    {
        /// <summary>
        /// Cancel is also the result for every dialog outcome other than the three command links,
        /// such as the Cancel button or closing the dialog.
        /// </summary>
        private enum DebugAction
        {
            Cancel,
            Bind,
            Remove,
            ShowBindings
        }

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // The license is checked before any UI appears, and the command ends quietly as
            // Cancelled with no message.
            if (!Protect.HasLicense()) return Result.Cancelled;

            // Every use of the dialog service goes through ?. so a missing service never throws.
            // In that case the file dialog call yields null, and the check after it returns
            // Cancelled.
            IApplicationDialogsService? dialogs = HostApp.GetSrv<IApplicationDialogsService>();
            UIApplication uiApp = commandData.Application;
            if (uiApp.ActiveUIDocument?.Document == null)
            {
                dialogs?.Error("Нет активного документа.");
                return Result.Cancelled;
            }

            string? fileName = dialogs?.ShowLoadFileDialog(
                "Выберите shared parameter file для отладки",
                true,
                true,
                false,
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                "Shared parameter files (*.txt)|*.txt|All files (*.*)|*.*");
            // An empty or whitespace-only path, which includes a cancelled dialog, ends the
            // command before any file is parsed.
            if (string.IsNullOrWhiteSpace(fileName)) return Result.Cancelled;

            SharedParamFileService fileService = new();
            OperationResult<bool> openResult = fileService.OpenSharedParameterFile(fileName);
            // Failures while opening or listing the file show the service's message and return
            // Failed rather than Cancelled.
            if (!openResult.Success)
            {
                dialogs?.Error(openResult.ErrorMessage);
                return Result.Failed;
            }

            OperationResult<List<SharedParameterDefinition>> listResult = fileService.GetAllParameters();
            if (!listResult.Success)
            {
                dialogs?.Error(listResult.ErrorMessage);
                return Result.Failed;
            }

            SharedParamPickerWindow picker = new(listResult.Data);
            bool? pickerResult = picker.ShowDialog();
            // Submit sets Selected and DialogResult = true together, so both checks pass only
            // after a real selection. The Cancel button or closing the window leaves the command
            // Cancelled.
            if (pickerResult != true || picker.Selected == null) return Result.Cancelled;

            SharedParameterDefinition selectedDefinition = picker.Selected;
            RevitSharedParamBindingService bindingService = new();
            // The original filename is captured outside the try block so that the finally block
            // can always put it back, including after the early returns and exceptions below.
            string originalSharedParamFilename = uiApp.Application.SharedParametersFilename;

            try
            {
                // The assignment sits inside the try block, so the finally block restores the
                // original value even if this setter throws.
                uiApp.Application.SharedParametersFilename = fileName;

                DebugAction action = PromptDebugAction();
                if (action == DebugAction.Cancel) return Result.Cancelled;

                // Listing bindings needs only the Guid, so this branch returns before the
                // category, binding type and visibility prompts.
                if (action == DebugAction.ShowBindings)
                {
                    OperationResult<List<Category>> bindingsResult = bindingService.GetParameterBindings(uiApp, selectedDefinition.Guid);
                    if (!bindingsResult.Success)
                    {
                        dialogs?.Error(bindingsResult.ErrorMessage);
                        return Result.Failed;
                    }

                    // For example, a parameter bound to two categories shows their two names on
                    // separate lines. A null entry in the list is shown as "<null>" instead of
                    // throwing.
                    string bindingsText = bindingsResult.Data.Count == 0
                        ? "Параметр не привязан ни к одной категории."
                        : string.Join(Environment.NewLine, bindingsResult.Data.Select(c => c?.Name ?? "<null>"));

                    dialogs?.Info($"Привязки для параметра '{selectedDefinition.Name}'", bindingsText);
                    return Result.Succeeded;
                }

                // Each prompt below returns null when cancelled, and the command then ends as
                // Cancelled before any binding call is made.
                BuiltInCategory? category = PromptCategory();
                if (!category.HasValue) return Result.Cancelled;

                bool? instanceBinding = PromptBindingType();
                if (!instanceBinding.HasValue) return Result.Cancelled;
                // The visibility prompt appears only for instance bindings, and type bindings
                // always pass false.
                bool? visibleParameter = instanceBinding.Value ? PromptVisibility() : false;
                if (!visibleParameter.HasValue) return Result.Cancelled;
                // The group is fixed rather than prompted, and the same value is passed to both
                // the bind and the remove calls.
                ForgeTypeId groupType = GetParameterGroup();

                if (action == DebugAction.Bind)
                {
                    OperationResult<bool> bindResult = bindingService.AddParameterToCategory(
                        uiApp,
                        selectedDefinition.Guid,
                        category.Value,
                        groupType,
                        instanceBinding.Value,
                        visibleParameter.Value);

                    if (!bindResult.Success)
                    {
                        dialogs?.Error(bindResult.ErrorMessage);
                        return Result.Failed;
                    }

                    dialogs?.Info("Параметр успешно привязан к категории.");
                    return Result.Succeeded;
                }

                if (action == DebugAction.Remove)
                {
                    // Remove passes only the Guid, category and group. The binding-type and
                    // visibility answers given earlier are not used on this path.
                    OperationResult<bool> removeResult = bindingService.RemoveParameterFromCategory(
                        uiApp,
                        selectedDefinition.Guid,
                        category.Value,
                        groupType);

                    if (!removeResult.Success)
                    {
                        dialogs?.Error(removeResult.ErrorMessage);
                        return Result.Failed;
                    }

                    dialogs?.Info("Параметр успешно удален из категории.");
                    return Result.Succeeded;
                }

                return Result.Cancelled;
            }
            catch (Exception ex)
            {
                // Any exception shows only its message and returns Failed. The finally block still
                // restores the shared parameter filename afterwards.
                dialogs?.Error(ex.Message);
                return Result.Failed;
            }
            finally
            {
                uiApp.Application.SharedParametersFilename = originalSharedParamFilename;
            }
        }

        /// <summary>
        /// The license check can throw, so the whole expression is guarded, and any exception
        /// disables the command instead of surfacing an error.
        /// </summary>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            try
            {
                return applicationData?.ActiveUIDocument?.Document != null && Protect.HasLicense();
            }
            catch
            {
                return false;
            }
        }

        private static DebugAction PromptDebugAction()
        {
            TaskDialog dialog = new("Отладка привязки параметров")
            {
                MainInstruction = "Выберите действие",
                MainContent = "При нажатии OK выполнится выбранная операция с категорией."
            };
            dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Привязать (вкладка Данные)");
            dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "Удалить (вкладка Данные)");
            dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink3, "Только посмотреть привязки");
            dialog.CommonButtons = TaskDialogCommonButtons.Cancel;

            TaskDialogResult result = dialog.Show();
            // A Cancel click or closing the dialog falls through to the default arm and returns
            // Cancel.
            return result switch
            {
                TaskDialogResult.CommandLink1 => DebugAction.Bind,
                TaskDialogResult.CommandLink2 => DebugAction.Remove,
                TaskDialogResult.CommandLink3 => DebugAction.ShowBindings,
                _ => DebugAction.Cancel
            };
        }

        private static BuiltInCategory? PromptCategory()
        {
            TaskDialog dialog = new("Отладка привязки параметров")
            {
                MainInstruction = "Выберите категорию для операции"
            };
            dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Воздуховоды (Ducts)");
            dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "Гибкие воздуховоды (FlexDucts)");
            dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink3, "Системы воздуховодов (DuctSystem)");
            dialog.CommonButtons = TaskDialogCommonButtons.Cancel;

            TaskDialogResult result = dialog.Show();
            // Only these three categories can be chosen. Any other dialog result becomes null,
            // which the caller treats as cancel.
            return result switch
            {
                TaskDialogResult.CommandLink1 => BuiltInCategory.OST_DuctCurves,
                TaskDialogResult.CommandLink2 => BuiltInCategory.OST_FlexDuctCurves,
                TaskDialogResult.CommandLink3 => BuiltInCategory.OST_DuctSystem,
                _ => null
            };
        }

        /// <summary>
        /// Returns true for an instance binding, false for a type binding, and null on cancel or
        /// close, and the caller then cancels the command.
        /// </summary>
        private static bool? PromptBindingType()
        {
            TaskDialog dialog = new("Отладка привязки параметров")
            {
                MainInstruction = "Выберите тип привязки"
            };
            dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Экземпляр (Instance)");
            dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "Тип (Type)");
            dialog.CommonButtons = TaskDialogCommonButtons.Cancel;

            TaskDialogResult result = dialog.Show();
            return result switch
            {
                TaskDialogResult.CommandLink1 => true,
                TaskDialogResult.CommandLink2 => false,
                _ => null
            };
        }

        private static bool? PromptVisibility()
        {
            TaskDialog dialog = new("Отладка привязки параметров")
            {
                MainInstruction = "Параметр будет со světility?",
                MainContent = "Да = видимый параметр, Нет = невидимый параметр."
            };
            dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Да");
            dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "Нет");
            dialog.CommonButtons = TaskDialogCommonButtons.Cancel;

            TaskDialogResult result = dialog.Show();
            // The first link returns true for a visible parameter, the second returns false, and
            // Cancel or close returns null.
            return result switch
            {
                TaskDialogResult.CommandLink1 => true,
                TaskDialogResult.CommandLink2 => false,
                _ => null
            };
        }

        private static ForgeTypeId GetParameterGroup()
        {
            return GroupTypeId.Data;
        }

        /// <summary>
        /// A modal picker built in code without XAML. It holds the full definition list and
        /// rebuilds the visible ListBox from it whenever the filter text changes.
        /// </summary>
        private sealed class SharedParamPickerWindow : Window
        {
            private readonly List<SharedParameterDefinition> _allDefinitions;
            private readonly System.Windows.Controls.TextBox _filterTextBox;
            private readonly ListBox _listBox;
            /// <summary>
            /// Stays null until Submit succeeds, so callers must check it together with the
            /// ShowDialog result.
            /// </summary>
            public SharedParameterDefinition? Selected { get; private set; }

            public SharedParamPickerWindow(List<SharedParameterDefinition> definitions)
            {
                // A null list becomes empty, so Refresh can always enumerate without a null check.
                _allDefinitions = definitions ?? new List<SharedParameterDefinition>();

                Title = "Выбор параметра (отладка)";
                Width = 720;
                Height = 520;
                WindowStartupLocation = WindowStartupLocation.CenterScreen;

                DockPanel root = new() { LastChildFill = true, Margin = new Thickness(10) };

                _filterTextBox = new System.Windows.Controls.TextBox
                {
                    Margin = new Thickness(0, 0, 0, 8)
                };
                // Every keystroke rebuilds the whole list from _allDefinitions, so filtering never
                // narrows an already filtered list.
                _filterTextBox.TextChanged += (_, _) => Refresh();
                DockPanel.SetDock(_filterTextBox, Dock.Top);
                root.Children.Add(_filterTextBox);

                _listBox = new ListBox();
                // A double-click submits whatever item is selected, the same path the OK button
                // uses.
                _listBox.MouseDoubleClick += (_, _) => Submit();
                root.Children.Add(_listBox);

                StackPanel buttons = new()
                {
                    Orientation = System.Windows.Controls.Orientation.Horizontal,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                    Margin = new Thickness(0, 8, 0, 0)
                };

                System.Windows.Controls.Button ok = new() { Content = "OK", Width = 90, Margin = new Thickness(0, 0, 8, 0) };
                ok.Click += (_, _) => Submit();

                System.Windows.Controls.Button cancel = new() { Content = "Отмена", Width = 90 };
                cancel.Click += (_, _) =>
                {
                    // Setting DialogResult to false makes ShowDialog return false, which the
                    // command treats as cancel.
                    DialogResult = false;
                    Close();
                };

                buttons.Children.Add(ok);
                buttons.Children.Add(cancel);
                DockPanel.SetDock(buttons, Dock.Bottom);
                root.Children.Add(buttons);

                Content = root;
                // TextChanged has not fired yet at this point, so this first call fills the list
                // with every definition before the window is shown.
                Refresh();
            }

            private void Refresh()
            {
                // The filter is trimmed before matching. For example, "  duct " matches any name
                // containing "duct", in any letter case.
                string filter = (_filterTextBox.Text ?? string.Empty).Trim();
                IEnumerable<SharedParameterDefinition> source = _allDefinitions;

                if (!string.IsNullOrWhiteSpace(filter))
                {
                    // The filter also searches the Guid's string form, so typing a fragment of a
                    // Guid finds its definition even when the name differs.
                    source = _allDefinitions.Where(p =>
                        (p?.Name ?? string.Empty).IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0 ||
                        p.Guid.ToString().IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0);
                }

                _listBox.Items.Clear();
                foreach (SharedParameterDefinition? p in source.OrderBy(p => p.Name))
                {
                    if (p == null) continue;
                    // Tag keeps the definition object so Submit can recover it. The Content text,
                    // "name  |  guid  |  group", is only for display.
                    _listBox.Items.Add(new ListBoxItem
                    {
                        Content = $"{p.Name}  |  {p.Guid}  |  {p.GroupName}",
                        Tag = p
                    });
                }

                // The first match is preselected, so OK immediately submits the top result. An
                // empty list leaves nothing selected.
                if (_listBox.Items.Count > 0)
                    _listBox.SelectedIndex = 0;
            }

            private void Submit()
            {
                // With no selected item, or an item whose Tag is not a definition, Submit returns
                // and the window stays open.
                if (_listBox.SelectedItem is not ListBoxItem item || item.Tag is not SharedParameterDefinition p)
                    return;

                Selected = p;
                DialogResult = true;
                Close();
            }
        }
    }
}

/*
 * Opens the add-in's windows and dialogs and tracks whether a top-level window is open through the
 * StatusManager. ShowWindow gets a window from HostApp, sets its owner and DataContext, and passes
 * the loose data arguments to the matching view model. It then shows the window without blocking
 * and hooks Closing, so onWindowClosing can undo what ShowWindow changed. A hidden owner is made
 * visible again, or the service flag is cleared when the window had no dialog owner. The other
 * methods wrap WinForms file and folder dialogs and Revit TaskDialogs, each turning the user's
 * choice into a string, bool or enum.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

using Autodesk.Revit.UI;

using FENLARIA.BL.BuisinessServices;
using FENLARIA.PL.DocPaneViewModels;
using FENLARIA.PL.Helpers;
using FENLARIA.PL.Models;
using FENLARIA.PL.ViewModels;
using FENLARIA.PL.Windows;

namespace FENLARIA.SL
{
    /// Contains the implementation for the interface <see cref="IApplicationDialogsService"/> can be used to show various dialogs windows.
    public class ApplicationDialogsService : IApplicationDialogsService
    {
        /// <summary>
        /// Resolved once in the constructor; ShowWindow sets its IsService flag and onWindowClosing
        /// clears it.
        /// </summary>
        private readonly StatusManager _StatusManager;
        public ApplicationDialogsService()
        {
            _StatusManager = HostApp.GetSrv<StatusManager>();
        }

        /// <strong>Shows any dialog window</strong><br></br>
        /// This method can be used to show any dialog window
        /// <param name="dataContext">A dataContext NB: dataContext can be null</param>
        /// <param name="owner">The host window</param>
        /// <param name="data">Data to set in the window</param>
        /// <returns>Returns the created window to allow subsequent subscription to any specific event inside the window if needed.</returns>
        public T ShowWindow<T>(object dataContext = null, Window owner = null, params object[] data)
            where T : BaseDialogWindow
        {
            // The window comes from HostApp rather than being constructed here, so its DataContext
            // may already be set; the type checks in the switch depend on that.
            var window = HostApp.GetSrv<T>();

            // A null dataContext keeps whatever DataContext the resolved window already had.
            if (dataContext != null)
                window.DataContext = dataContext;

            if (owner != null)
            {
                window.Owner = owner;

                // The owner stays hidden while this window is open; onWindowClosing makes it
                // visible again.
                owner.Visibility = Visibility.Hidden;
            }

            // Each window type pulls only the data items whose type it recognises and ignores the
            // rest. When several items match, later ones overwrite earlier ones: passing two
            // BuildingPM objects b1 and b2 leaves Building set to b2. Nothing is assigned if the
            // DataContext is not the expected view model.
            switch (window)
            {
                case CopyNotActiveProjectAreaPlansWindow _:
                    {
                        if (window.DataContext is CopyNotActiveProjectAreaPlansViewModel _CopyNotActiveProjectAreaPlansViewModel)
                            foreach (var item in data)
                                if (item is BuildingPM buildingPM)
                                    _CopyNotActiveProjectAreaPlansViewModel.Building = buildingPM;
                        break;
                    }
                case AreaPlanSettingsWindow _:
                    {
                        // One data array can set both AreaPlan, from a single BaseAreaPlanPM, and
                        // SelectedAreaPlans, from an ObservableCollection of them. The match is on
                        // that exact collection type, so other kinds of collection are ignored.
                        if (window.DataContext is AreaPlanSettingsViewModel _AreaPlanSettingsViewModel)
                            foreach (var item in data)
                                if (item is BaseAreaPlanPM _areaPlanPM)
                                    _AreaPlanSettingsViewModel.AreaPlan = _areaPlanPM;
                                else if (item is System.Collections.ObjectModel.ObservableCollection<BaseAreaPlanPM> _areaPlanPMs)
                                    _AreaPlanSettingsViewModel.SelectedAreaPlans = _areaPlanPMs;
                        break;
                    }
                case SheetsManagerWindow _:
                    {
                        // Only an ObservableCollection<BaseAreaPlanPM> is accepted; a List of the
                        // same items would be skipped.
                        if (window.DataContext is AreaSheetsManagerViewModel _areaSheetsManagerViewModel)
                            foreach (var item in data)
                                if (item is System.Collections.ObjectModel.ObservableCollection<BaseAreaPlanPM> _AreaPlans)
                                    _areaSheetsManagerViewModel.AreaPlans = _AreaPlans;
                        break;
                    }
                case AreaSettingsWindow _:
                    {
                        // The match is on ObservableCollection<BaseAreaPM>, and it is assigned to
                        // SelectedAreas.
                        if (window.DataContext is AreaSettingsViewModel _areaSettingsViewModel)
                            foreach (var item in data)
                                if (item is System.Collections.ObjectModel.ObservableCollection<BaseAreaPM> _AreaPlans)
                                    _areaSettingsViewModel.SelectedAreas = _AreaPlans;
                        break;
                    }
                case EditBuildingWindow _:
                    {
                        if (window.DataContext is EditBuildingViewModel _editBuildingViewModel)
                            foreach (var item in data)
                                if (item is BuildingPM buildingPM)
                                    _editBuildingViewModel.Building = buildingPM;
                        break;
                    }
                case CreatePlansWindow _:
                    {
                        if (window.DataContext is CreatePlansViewModel _createPlansViewModel)
                            foreach (var item in data)
                                if (item is BuildingPM buildingPM)
                                    _createPlansViewModel.Building = buildingPM;
                        break;
                    }

                case SheetRenamingWindow _:
                    {
                        // Unlike the other cases, the first usable item wins. The inner breaks
                        // leave the foreach, not the switch, and the break after the block leaves
                        // the switch.
                        if (window.DataContext is SheetRenamingViewModel _SheetRenamingViewModel)
                        {
                            foreach (var item in data)
                            {
                                if (item is SheetPM _Sheet)
                                {
                                    // A single SheetPM is taken as is, and later data items are
                                    // not looked at.
                                    _SheetRenamingViewModel.SheetToRename = _Sheet;
                                    break;
                                }
                                else if (item is IEnumerable<SheetPM> _Sheets)
                                {
                                    // Reuses the sequence when it is already an IList; otherwise
                                    // it is copied once so Count and indexing can be used.
                                    var _List = _Sheets as IList<SheetPM> ?? _Sheets.ToList();
                                    // An empty collection is skipped and the loop goes on to the
                                    // next data item. For data {emptyList, [s1, s2]},
                                    // SheetToRename becomes s1.
                                    if (_List.Count >= 1)
                                    {
                                        _SheetRenamingViewModel.SheetToRename = _List[0];
                                        break;
                                    }
                                }
                            }
                        }
                        break;
                    }
                case AreaIslandSplitWindow _:
                    // Each matching IEnumerable of Revit Areas is copied into a new list, so a
                    // later match replaces an earlier one.
                    foreach (var item in data)
                        if (window.DataContext is AreaIslandSplitViewModel _areaIslandSplitViewModel)
                            if (item is IEnumerable<Autodesk.Revit.DB.Area> _Areas)
                                _areaIslandSplitViewModel.selectedAreas = _Areas.ToList();
                    break;
                case AutoAreaBoundaryWindow _:
                    _ = window.DataContext;
                    break;
            }

            // Only a window without an owner marks the service state. Child windows leave the flag
            // as the top-level window set it.
            if (owner == null && !_StatusManager.IsService)
                _StatusManager.IsService = true;
            // Show is modeless and returns at once, so the caller gets the window back while it is
            // still open and can subscribe to its events.
            window.Show();
            window.Closing += onWindowClosing;
            return window;
        }

        /// <summary>
        /// show Save File Dialog
        /// </summary>
        /// <param name="title"></param>
        /// <param name="fileName"></param>
        /// <param name="filter"></param>
        /// <returns>Selected File Name</returns>
        public string ShowSaveFileDialog(string title, string fileName, string initialDirectory, string filter)
        {
            // On cancel this returns string.Empty rather than null, so callers can test with
            // string.IsNullOrEmpty.
            var _SaveFileDialog = new System.Windows.Forms.SaveFileDialog
            {
                Filter = filter,
                Title = title,
                FileName = fileName,
                InitialDirectory = initialDirectory,
            };

            if (_SaveFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return string.Empty;

            return _SaveFileDialog.FileName;
        }
        /// <summary>
        /// show Load File Dialog 
        /// </summary>
        /// <param name="title"></param>
        /// <param name="multiselect"></param>
        /// <param name="filter"></param>
        /// <returns>Selected File Name</returns>

        public string ShowLoadFileDialog(string title, bool checkFileExist, bool checkPathExist, bool multiselect, string initialDirectory, string filter)
        {
            var _OpenFileDialog = new System.Windows.Forms.OpenFileDialog
            {
                Filter = filter,
                Title = title,
                CheckFileExists = checkFileExist,
                CheckPathExists = checkPathExist,
                Multiselect = multiselect,
                InitialDirectory = initialDirectory,

            };
            // The dialog result is not checked. FileName is returned whatever the user chose, and
            // it stays empty when no file was picked, because it is never preset. With Multiselect
            // on, FileName holds only the first selected file.
            _OpenFileDialog.ShowDialog();
            return _OpenFileDialog.FileName;
        }

        public string ShowFolderBrowserDialog(string description, bool showNewFolderButton)
        {
            var _Path = string.Empty;
            // The using block disposes the dialog before returning. _Path stays string.Empty
            // unless the user confirms with OK.
            using (var _Dlg = new System.Windows.Forms.FolderBrowserDialog())
            {
                _Dlg.ShowNewFolderButton = showNewFolderButton;
                _Dlg.Description = description;

                var _Results = _Dlg.ShowDialog();
                if (_Results == System.Windows.Forms.DialogResult.OK)
                    _Path = _Dlg.SelectedPath;
            }
            return _Path;
        }
        /// <summary>
        /// Show information message
        /// </summary>
        /// <param name="msg"></param>
        public void Info(string msg)
        {
            // Each overload uses its own Id, for example "TaskDialog_Info" here and
            // "TaskDialog_Info_msg2" in the two-argument version, so the dialogs can be told
            // apart.
            var _Id = $"TaskDialog_{nameof(Info)}";
            new TaskDialog(ResourceEmbeddedSrv.Instance.GetResource(SD.WINDOW_TITLE))
            {
                // TitleAutoPrefix is off so the caption is exactly the embedded WINDOW_TITLE
                // resource. Here msg becomes the bold main instruction, with no body text.
                TitleAutoPrefix = false,
                MainIcon = TaskDialogIcon.TaskDialogIconInformation,
                Id = _Id,
                MainInstruction = msg,
                FooterText = SD.HTML_HELP_URL,
                CommonButtons = TaskDialogCommonButtons.Ok
            }.Show();
        }

        /// <summary>
        /// Show information message
        /// </summary>
        /// <param name="msg"></param>
        public void Info(string msg, string msg2)
        {
            var _Id = $"TaskDialog_{nameof(Info)}_{nameof(msg2)}";
            new TaskDialog(ResourceEmbeddedSrv.Instance.GetResource(SD.WINDOW_TITLE))
            {
                // The first message is the heading and the second is the body text under it.
                TitleAutoPrefix = false,
                MainIcon = TaskDialogIcon.TaskDialogIconInformation,
                Id = _Id,
                MainInstruction = msg,
                MainContent = msg2,
                CommonButtons = TaskDialogCommonButtons.Ok,
                FooterText = SD.HTML_HELP_URL,
            }.Show();
        }
        /// <summary>
        /// show warning message
        /// </summary>
        /// <param name="msg"></param>
        public void Warning(string msg)
        {
            var _Id = $"TaskDialog_{nameof(Warning)}";
            new TaskDialog(ResourceEmbeddedSrv.Instance.GetResource(SD.WINDOW_TITLE))
            {
                // Unlike Info, the heading is fixed to "Warning" and msg goes into the body.
                TitleAutoPrefix = false,
                MainIcon = TaskDialogIcon.TaskDialogIconWarning,
                Id = _Id,
                MainInstruction = "Warning",
                MainContent = msg,
                CommonButtons = TaskDialogCommonButtons.Ok,
                FooterText = SD.HTML_HELP_URL,
            }.Show();
        }

        /// <summary>
        /// show error message
        /// </summary>
        /// <param name="msg"></param>
        public void Error(string msg)
        {
            var _Id = $"TaskDialog_{nameof(Error)}";
            new TaskDialog(ResourceEmbeddedSrv.Instance.GetResource(SD.WINDOW_TITLE))
            {
                // Same layout as Warning, with a fixed "Error" heading and the error icon.
                TitleAutoPrefix = false,
                MainIcon = TaskDialogIcon.TaskDialogIconError,
                Id = _Id,
                MainInstruction = "Error",
                MainContent = msg,
                CommonButtons = TaskDialogCommonButtons.Ok,
                FooterText = SD.HTML_HELP_URL,
            }.Show();
        }

        /// <summary>
        /// show question Yes No Dialog 
        /// </summary>
        /// <param name="msg"></param>
        /// <returns>True for Yes and False for No</returns>

        public bool QuestionYesNo(string msg)
        {
            var _Id = $"TaskDialog_{nameof(QuestionYesNo)}";
            var _Result = false;
            var _Dlg = new TaskDialog(ResourceEmbeddedSrv.Instance.GetResource(SD.WINDOW_TITLE))
            {
                TitleAutoPrefix = false,
                MainIcon = TaskDialogIcon.TaskDialogIconNone,
                Id = _Id,
                MainInstruction = "Question?",
                MainContent = msg,
                FooterText = SD.HTML_HELP_URL
            };
            // Command links are used instead of Yes/No buttons. Their results are CommandLink1 and
            // CommandLink2, not TaskDialogResult.Yes or No.
            _Dlg.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Yes");
            _Dlg.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "No");
            var _TaskResult = _Dlg.Show();
            // Any result other than the first link, such as closing the dialog, counts as No and
            // returns false.
            if (TaskDialogResult.CommandLink1 == _TaskResult)
            {
                _Result = true;
            }
            else
            {
                _Result = false;
            }
            return _Result;

        }
        /// <summary>
        /// Show group handling option dialog
        /// </summary>
        /// <param name="groupCount">Number of groups</param>
        /// <param name="nestedGroupCount">Number of nested groups</param>
        /// <returns>Selected group handling option</returns>
        public GroupHandlingOption ShowGroupHandlingDialog(int groupCount, int nestedGroupCount)
        {
            var _Id = $"TaskDialog_{nameof(ShowGroupHandlingDialog)}";
            var _Dlg = new TaskDialog(ResourceEmbeddedSrv.Instance.GetResource(SD.WINDOW_TITLE))
            {
                TitleAutoPrefix = false,
                MainIcon = TaskDialogIcon.TaskDialogIconNone,
                Id = _Id,
                MainInstruction = "Groups Detected",
                MainContent = $"Selection contains {groupCount} group{(groupCount == 1 ? "" : "s")}" +
                    (nestedGroupCount > 0 ? $" with {nestedGroupCount} nested group{(nestedGroupCount == 1 ? "" : "s")}" : "") +
                                 ".\n\nHow would you like to proceed?",
                FooterText = SD.HTML_HELP_URL,
                AllowCancellation = true
            };

            // The CommandLink ids are what the switch below maps to enum values, so an option's
            // position and its mapping must change together.
            _Dlg.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Process In-Place", "Create Areas inside groups without ungrouping");
            _Dlg.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "Ungroup & Process", "Temporarily ungroup to create Areas, then restore groups");
            _Dlg.AddCommandLink(TaskDialogCommandLinkId.CommandLink3, "Skip Groups", "Process only non-grouped elements");
            _Dlg.AddCommandLink(TaskDialogCommandLinkId.CommandLink4, "Cancel", "Abort without creating any Areas");

            // AllowCancellation lets the user close the dialog without choosing a link. That
            // result falls to the default arm and is treated as Cancel.
            var _Result = _Dlg.Show();

            return _Result switch
            {
                TaskDialogResult.CommandLink1 => GroupHandlingOption.ProcessInPlace,
                TaskDialogResult.CommandLink2 => GroupHandlingOption.UngroupAndProcess,
                TaskDialogResult.CommandLink3 => GroupHandlingOption.Skip,
                TaskDialogResult.CommandLink4 => GroupHandlingOption.Cancel,
                _ => GroupHandlingOption.Cancel
            };
        }

        /// <summary>
        /// Show information about group processing completion
        /// </summary>
        /// <param name="result">Processing result</param>
        public void ShowGroupProcessingInfo(GroupProcessingResult result)
        {
            var _Messages = new List<string>();

            // The area count line always appears, even for zero ("Successfully generated 0
            // Areas"). The other lines are added only when they have something to report.
            _Messages.Add($"Successfully generated {result.Areas.Count} Area{(result.Areas.Count != 1 ? "s" : "")}");

            // With 3 areas, no processed groups and 1 duplicate removed, the text is "Successfully
            // generated 3 Areas" and then "Removed 1 duplicate area".
            if (result.GroupsProcessed.Any())
                _Messages.Add($"Processed {result.GroupsProcessed.Count} group{(result.GroupsProcessed.Count != 1 ? "s" : "")}");

            if (result.DuplicatesRemoved > 0)
                _Messages.Add($"Removed {result.DuplicatesRemoved} duplicate area{(result.DuplicatesRemoved != 1 ? "s" : "")}");

            // Sent through the one-argument Info, so the lines, joined with newlines, form the
            // dialog's main instruction.
            Info(string.Join("\n", _Messages));
        }
        /// <summary>
        /// Handles the closing of a dialog window: makes the owner dialog visible again,
        /// or ends the service state when the window has no dialog owner.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onWindowClosing(object sender, CancelEventArgs e)
        {
            // An owner of any other kind was hidden in ShowWindow too, so it is shown again here.
            if (sender is Window _Closing && _Closing.Owner != null && !(_Closing.Owner is BaseDialogWindow))
                _Closing.Owner.Visibility = Visibility.Visible;

            // A parent dialog hidden by ShowWindow is shown again, and the service flag stays set
            // because the top-level window is still open. Otherwise the flag is cleared, for a
            // window with no owner or one whose owner is not a BaseDialogWindow.
            if (sender is Window && ((Window)sender).Owner is BaseDialogWindow _ParentWindow)
            {
                _ParentWindow.Visibility = Visibility.Visible;
            }
            else if (_StatusManager.IsService)
                _StatusManager.IsService = false;
        }
    }
}

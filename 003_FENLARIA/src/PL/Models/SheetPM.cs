/*
 * Represents one sheet as a node in the project tree, with localized menu and tooltip texts, its
 * number, size and viewport count, and the actions the tree invokes on it. Show activates the
 * sheet's view. Remove deletes every selected sheet inside one transaction group after
 * confirmation. Refresh swaps this node in its parent's children for a freshly built one. Export
 * checks the folder, optionally gathers project warnings touching this sheet's viewports, prepares
 * those viewports and exports the sheet, sending domain errors and the gathered warnings to the
 * notification page. Validation maps the node to the business sheet and stores its errors.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using FENLARIA.BL.Models;
using FENLARIA.DL.RevitAccess.Helpers;
using FENLARIA.Exceptions;
using FENLARIA.PL.Helpers;
using FENLARIA.PL.Pages;
using FENLARIA.PL.Windows;
using FENLARIA.SL;

namespace FENLARIA.PL.Models
{
    public class SheetPM : BasePM
    {
        #region Page UI strings.
        /// <summary>
        /// Each text is fetched from the embedded resources with the property's own name as the
        /// key, so renaming a property changes which resource is read.
        /// </summary>
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_OPEN_SHEET =>
            ResourceEmbeddedSrv.Instance.GetResource(
                nameof(TREE_VIEW_PAGE_MENU_ITEM_HEADER_OPEN_SHEET));
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_REFRESH =>
            ResourceEmbeddedSrv.Instance.GetResource(
                nameof(TREE_VIEW_PAGE_MENU_ITEM_HEADER_REFRESH));
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_SHEET_EXPORT =>
            ResourceEmbeddedSrv.Instance.GetResource(
                nameof(TREE_VIEW_PAGE_MENU_ITEM_HEADER_SHEET_EXPORT));
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_REMOVE =>
            ResourceEmbeddedSrv.Instance.GetResource(
                nameof(TREE_VIEW_PAGE_MENU_ITEM_HEADER_REMOVE));
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_EXPAND_CHLIDRN =>
            ResourceEmbeddedSrv.Instance.GetResource(
                nameof(TREE_VIEW_PAGE_MENU_ITEM_HEADER_EXPAND_CHLIDRN));
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_COLLAPSE_CHLIDRN =>
            ResourceEmbeddedSrv.Instance.GetResource(
                nameof(TREE_VIEW_PAGE_MENU_ITEM_HEADER_COLLAPSE_CHLIDRN));
        public string TREE_VIEW_PAGE_IMG_TOOLTIP_SHEET =>
            ResourceEmbeddedSrv.Instance.GetResource(nameof(TREE_VIEW_PAGE_IMG_TOOLTIP_SHEET));
        public string TREE_VIEW_PAGE_IMG_TOOLTIP_DBL_CLICK_OPEN_SHEET =>
            ResourceEmbeddedSrv.Instance.GetResource(
                nameof(TREE_VIEW_PAGE_IMG_TOOLTIP_DBL_CLICK_OPEN_SHEET));
        public string TREE_VIEW_PAGE_IMG_TOOLTIP_SHEET_NAME =>
            ResourceEmbeddedSrv.Instance.GetResource(nameof(TREE_VIEW_PAGE_IMG_TOOLTIP_SHEET_NAME));
        #endregion

        /// <summary>
        /// Number, Height, Width and ViewsCount share one pattern: SetProperty updates the backing
        /// field, then OnPropertyChanged is raised explicitly for the same property name.
        /// </summary>
        private string _number;
        public string Number
        {
            get { return _number; }
            set
            {
                SetProperty(ref _number, value);
                OnPropertyChanged(nameof(Number));
            }
        }

        private double _height;
        public double Height
        {
            get { return _height; }
            set
            {
                SetProperty(ref _height, value);
                OnPropertyChanged(nameof(Height));
            }
        }

        private double _width;
        public double Width
        {
            get { return _width; }
            set
            {
                SetProperty(ref _width, value);
                OnPropertyChanged(nameof(Width));
            }
        }

        private int _viewsCount;
        public int ViewsCount
        {
            get { return _viewsCount; }
            set
            {
                SetProperty(ref _viewsCount, value);
                OnPropertyChanged(nameof(ViewsCount));
            }
        }

        /// <summary>
        /// Activates the view with this sheet's Id. Because the method is async void, it catches
        /// every exception itself, and the handler clears the loading flag so a failed activation
        /// does not leave the busy state on.
        /// </summary>
        public override async void ShowItem(object obj)
        {
            try
            {
                await ViewsManager.SetActiveView(Id);
            }
            catch (Exception ex)
            {
                StatusManager.IsLoading = false;
                WriteError(ex);
            }
        }

        public override async void RemoveItem(object obj)
        {
            // Only a Page as command parameter triggers removal; any other argument makes the call
            // a no-op.
            if (obj is not Page)
            {
                return;
            }

            try
            {
                // Removal covers every selected SheetPM in the tree, not just this node, and their
                // Ids go to SelectElements before the question is shown.
                var selectedItems = this.GetSelectedItems<SheetPM>();
                await ViewsManager.SelectElements(selectedItems.Select(x => x.Id).ToList());

                // Names are joined with a comma, so sheets named A101 and A102 appear as "A101,
                // A102" between the two question texts.
                var type = string.Join(", ", selectedItems.Select(x => x.Name));
                var question = $"{ResourceEmbeddedSrv.Instance.GetResource(nameof(Properties.ApplicationText.DW_REMOVE_QUESTION))}" +
                               $"\n{type}" +
                               $"{ResourceEmbeddedSrv.Instance.GetResource(nameof(Properties.ApplicationText.DW_REMOVE_QUESTION_BRANCH))}" +
                               "\n";
                if (await ConfirmActionHelper.ShowConfirmPage(question))
                {
                    // Progress is sized to the selection count and advanced once per deleted
                    // sheet, e.g. three selected sheets give three UpdateProgress calls.
                    StatusManager.StartLong(selectedItems.Count, true);
                    // All deletions run inside a single transaction group named by the
                    // TG_REMOVE_SHEETS resource, and each Delete is awaited before the next
                    // starts.
                    await new TransactionHelper().UsingTransactionGroupAsync(
                        ResourceEmbeddedSrv.Instance.GetResource(
                            nameof(Properties.ApplicationText.TG_REMOVE_SHEETS)),
                        async () =>
                        {
                            foreach (var item in selectedItems)
                            {
                                await ProjectService.Delete(item.Id);
                                StatusManager.UpdateProgress();
                            }
                        });
                }
            }
            catch (Exception ex)
            {
                StatusManager.IsLoading = false;
                WriteError(ex);
            }
            finally
            {
                // StopLong runs on every path, including when the user declines and StartLong was
                // never called.
                StatusManager.StopLong();
            }
        }

        public override async Task Export(object obj)
        {
            StatusManager.IsLoading = true;

            // A missing export folder stops the export: the user gets a warning and the export
            // settings window so a valid path can be chosen.
            if (!Directory.Exists(
                ApplicationSettingsService.ApplicationSettings.ExportSettings.ExportPath))
            {
                StatusManager.IsLoading = false;
                StatusManager.Warning(
                    ResourceEmbeddedSrv.Instance.GetResource(
                        nameof(Properties.ExceptionText.EX_EXPORT_PATH_NOT_EXIST)));
                ApplicationDialogsService.ShowWindow<ExportSettingsWindow>();
                return;
            }

            List<string> sheetIds = new() {
                Id
            };

            // MuniType comes from the nearest ProjectPM ancestor; without one the method returns
            // before anything is exported.
            ProjectPM? projectPM = InheritanceHelper.GetParent<ProjectPM>(this);
            if (projectPM is null)
            {
                return;
            }
            var muniType = projectPM.Data.MuniType;

            var warningsOnSheet = new ObservableCollection<WarningPM>();
            try
            {
                //Validation report creation.
                if (ApplicationSettingsService.ApplicationSettings.ExportSettings.IsValidateBeforeExport == true)
                {
                    // After CheckProject, a project warning is kept if it belongs to the project
                    // node, to one of this sheet's children, or to an item whose parent is one of
                    // those children; the continue statements keep a warning from being added
                    // twice.
                    ProjectService.ActiveProject.CheckProject();
                    foreach (var warning in ProjectService.ActiveProject.Warnings)
                    {
                        if (warning.Item is ProjectPM)
                        {
                            warningsOnSheet.Add(warning);
                            continue;
                        }

                        if (Children.Any(x => warning.Item.Id == x.Id))
                        {
                            warningsOnSheet.Add(warning);
                            continue;
                        }

                        if (Children.Any(x => warning.Item.Parent.Id == x.Id))
                        {
                            warningsOnSheet.Add(warning);
                        }
                    }

                    // Project-level data errors are recognized by comparing message text with two
                    // resource strings; any match aborts before views are prepared, and the
                    // handler below shows the notification page.
                    if (warningsOnSheet.Any(x => x.Exception.Message == ResourceEmbeddedSrv.Instance.GetResource(nameof(Properties.ExceptionText.EX_DATAERR_PROJECT))
                                              || x.Exception.Message == ResourceEmbeddedSrv.Instance.GetResource(nameof(Properties.ExceptionText.EX_DATAERR_PROJECT_VALIDATION))))
                    {
                        throw new AAreaException(
                            ResourceEmbeddedSrv.Instance.GetResource(
                                nameof(Properties.ExceptionText.EX_EXPORT_CANT_BASE_ON_PRJ_ERROR)));
                    }
                }



                //Views creation and preparation to print.
                var childrenViewsIds = Children.Select(c => c.Id).ToList();
                // The children's views are prepared first, then ExportSheet is awaited for this
                // sheet's Id alone.
                await ProjectService.PrepareViewsToExport(childrenViewsIds);

                //Sheets creation.
                await ProjectService.ExportSheet(muniType, sheetIds);

                StatusManager.Info(
                    ResourceEmbeddedSrv.Instance.GetResource(
                        nameof(Properties.ApplicationText.PROCESS_COMPLETED)));

                if (ApplicationSettingsService.ApplicationSettings.ExportSettings.IsOpenExport)
                {
                    // With IsOpenExport set, Windows Explorer opens at the export folder once the
                    // export has completed.
                    System.Diagnostics.Process.Start(
                        "explorer.exe",
                        ApplicationSettingsService.ApplicationSettings.ExportSettings.ExportPath);
                }

                // Non-blocking warnings are reported only after the export finished: this
                // AAreaException routes them to the notification page even though the sheet was
                // already exported.
                if (warningsOnSheet.Count > 0)
                {
                    throw new AAreaException(
                        ResourceEmbeddedSrv.Instance.GetResource(
                            nameof(Properties.ExceptionText.EX_DATAERR_PROJECT_SHEET_PROBLEMS)));
                }

                StatusManager.IsLoading = false;
            }
            catch (AAreaException aex)
            {
                StatusManager.IsLoading = false;

                string exMessage = string.Empty;
                // The log gets the full exception text with stack trace only when IsLogStackTrace
                // is true; the page always gets just the message.
                if (ApplicationSettingsService.ApplicationSettings.IsLogStackTrace == true)
                {
                    exMessage = aex.ToString();
                }
                else
                {
                    exMessage = aex.Message;
                }

                LogSrv.Instance.Error(exMessage);

                exMessage = aex.Message ?? string.Empty;
                PageManager.SetActivePage<NotificationPage>(exMessage, warningsOnSheet);
            }
            catch (Exception ex)
            {
                StatusManager.IsLoading = false;
                WriteError(ex);
            }
        }

        public override void RefreshItem()
        {
            // UpdateSheetById builds a fresh node for this Id from the active project under the
            // same parent; a null result makes the node be removed from the tree below.
            var refreshedSheet = ProjectService.UpdateSheetById(Id, ProjectService.ActiveProject, Parent);

            // The position is found by this sheet's Id. When nothing matches, the index is -1 and
            // the tree is left unchanged.
            var treeItem = Parent.Children.IndexOf(Parent.Children.FirstOrDefault(x => x.Id == Id));

            if (treeItem == -1)
            {
                return;
            }

            if (refreshedSheet != null)
            {
                Parent.Children[treeItem] = refreshedSheet;
                // The new node takes over the expanded state so the tree keeps its open branches
                // after the refresh.
                refreshedSheet.IsExpanded = IsExpanded;
            }
            else
            {
                Parent.Children.RemoveAt(treeItem);
            }
        }

        public override void OpenSettings(object obj)
        {
            try
            {
                ObservableCollection<SheetPM> sheetPMs = new()
                {
                    this
                };

                var window = (System.Windows.Window)ApplicationDialogsService.ShowWindow<SheetRenamingWindow>(null, null, sheetPMs);
                window.Closing += (sender, arg) => { };
            }
            catch (Exception ex)
            {
                StatusManager.IsService = false;
                WriteError(ex);
            }
        }

        public override void Validation()
        {
            base.Validation();

            // Every child is cast to ViewportPM, so a child of another type throws
            // InvalidCastException here; the viewport Ids feed SheetValidationData.
            List<string> viewportIds = Children.Cast<ViewportPM>().Select(ch => ch.Id).ToList();
            var sheetValidationData = new SheetValidationData(viewportIds);
            Exceptions = new ObservableCollection<Exception>(FENLARIA.Mappers.SheetMapper.ToBusiness(this).Valid(sheetValidationData));
            // The sheet counts as verified only when business validation returned no errors; their
            // messages are joined with commas, e.g. "A, B".
            IsVerified = !Exceptions.Any();
            ExceptionMessages = String.Join(", ", Exceptions.Select(x => x.Message));
        }
    }
}

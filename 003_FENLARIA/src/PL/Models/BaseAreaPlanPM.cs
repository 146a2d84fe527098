/*
 * Presentation model for one area-plan node in the tree view. It supplies localized menu and
 * tooltip text, bindable plan properties, and the commands the tree runs on the node: open the
 * view, open settings, swap the usage types of its areas, copy, remove and refresh. The
 * data-filled flag is computed from the area children, copied onto the viewport node that shares
 * this plan's Id, and then recomputed on each ancestor in turn. A refresh replaces this object in
 * the parent's Children with a freshly loaded instance, so later UI state must be read from that
 * new object. Long operations report progress through StatusManager inside one transaction group.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using FENLARIA.BL.BuisinessServices;
using FENLARIA.Mappers;
using FENLARIA.DL.Models;
using FENLARIA.DL.RevitAccess.Helpers;
using FENLARIA.PL.Helpers;
using FENLARIA.PL.Windows;
using FENLARIA.SL;
using FENLARIA.Utils;

#endregion

namespace FENLARIA.PL.Models
{
    public class BaseAreaPlanPM : BasePM
    {
        
        /// <summary>
        /// Each header and tooltip below is looked up from the embedded resource service on every
        /// read, keyed by GetPropertyName(); nothing is cached in this class.
        /// </summary>
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_OPEN_AREA_PLAN =>
            ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_AREA_PLAN_SETTINGS =>
            ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_REFRESH =>
            ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_COPY =>
            ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_SET_AREA_APART_NUM =>
            ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_REMOVE =>
            ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_EXPAND_CHLIDRN =>
            ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_COLLAPSE_CHLIDRN =>
            ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        
        public string WRN_IMAGE_CLICK_TO_SHOW_WRN =>
            ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string TREE_VIEW_PAGE_IMG_TOOLTIP_AREA_PLAN =>
            ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        
        public string TREE_VIEW_PAGE_IMG_DBL_CLICK_PLAN =>
            ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        
        public string TREE_VIEW_PAGE_IMG_TOOLTIP_PLAN_ON_SHEET =>
            ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        
        public string TREE_VIEW_PAGE_IMG_TOOLTIP_DBL_CLICK_EXPAND =>
            ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        
        public string TREE_VIEW_PAGE_IMG_TOOLTIP_VIRTUAL_AREA_PLANS =>
            ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        
        public string TREE_VIEW_PAGE_TEXT_TOOLTIP_PLAN_NAME =>
            ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        
        public string TREE_VIEW_PAGE_TEXT_TOOLTIP_DBL_CLICK_PLAN_SETTINGS =>
            ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        
        public string TREE_VIEW_PAGE_TEXT_TOOLTIP_PLAN_ELEVATION =>
            ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        private bool _isTemplate;
        public bool IsTemplate
        {
            get => _isTemplate;
            set
            {
                // OnPropertyChanged() runs after SetProperty whatever SetProperty did, so every
                // assignment raises a notification, even one that leaves the value unchanged.
                SetProperty(ref _isTemplate, value);
                OnPropertyChanged();
            }
        }

        private double _elevation;
        public double Elevation
        {
            get => _elevation;
            set
            {
                SetProperty(ref _elevation, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Elevation is stored in feet. The project's ElevationDelta is subtracted, the difference
        /// is rounded to two decimals while still in feet, and only then converted to meters. For
        /// example, Elevation 13.28 and delta 3.28 give 10.0, shown as "+" followed by the meter
        /// value. Negative values keep their own minus sign, and exactly zero shows "+0".
        /// </summary>
        public string ConvertedElevation
        {
            get
            {
                var delta = ProjectService.ActiveProject?.Data.ElevationDelta;
                if (delta != null)
                {
                    var result = Math.Round(Elevation - delta.GetValueOrDefault(), 2);
                    if (result > 0)
                    {
                        return $"+{UnitsConverter.FeetsToMeters(result)}";
                    }

                    if (result < 0)
                    {
                        return UnitsConverter.FeetsToMeters(result).ToString();
                    }

                    return $"+{0}";
                }

                // With no active project the delta is null, so the raw feet value is returned
                // without rounding or a sign.
                return Elevation.ToString();
            }
        }

        private string _levelId;

        public string LevelId
        {
            get => _levelId;
            set
            {
                SetProperty(ref _levelId, value);
                OnPropertyChanged();
            }
        }

        private string _floorName;

        public string FloorName
        {
            get => _floorName;
            set
            {
                SetProperty(ref _floorName, value);
                OnPropertyChanged();
            }
        }
        
        private string _building;
        /// <summary>
        /// Unlike the other properties, this setter raises no change notification; being virtual,
        /// derived plans can replace both accessors.
        /// </summary>
        public virtual string Building
        {
            get => _building;
            set => _building = value;
        }

        /// <summary>
        /// "-1" marks a plan with no sheet, and the field starts at that value, so a new instance
        /// counts as off-sheet until SheetId is set.
        /// </summary>
        public bool IsOnSheet => SheetId != "-1";
        public string IsOnSheetIndicator => IsOnSheet ? "Y" : "N";

        private string _sheetId = "-1";


        public string SheetId
        {
            get => _sheetId;
            set
            {
                // IsOnSheet and IsOnSheetIndicator are computed from SheetId, so the setter
                // notifies them too so that bound views refresh.
                SetProperty(ref _sheetId, value);
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsOnSheet));
                OnPropertyChanged(nameof(IsOnSheetIndicator));
            }
        }


        /// <summary>
        /// Does nothing if Children is null or no project is active.
        /// </summary>
        public override void DataFilledValidation()
        {
            if (Children is null)
            {
                return;
            }

            if (ProjectService.ActiveProject is null)
            {
                return;
            }
            
            

            if (Children.Count == 0)
            {
                IsDataFilled = true;
            }

            // Only BaseAreaPM children count, so nested plans never affect the flag. All() on an
            // empty sequence is true, which gives the same result as the empty-children branch
            // above. Example: two areas, one not filled, gives false.
            IsDataFilled = Children
                .Where(child => child is BaseAreaPM)
                .All(child => child.IsDataFilled);

            // Virtual plans nested under this plan are collected so they can be shown under the
            // matching viewport node.
            List<BaseAreaPlanPM>? virtualChildren = Children
                .OfType<BaseAreaPlanPM>()
                .Where(x => x.IsVirtual)
                .ToList();

            if (ProjectService.ActiveProject is null)
            {
                return;
            }

            // Searches the whole active project tree for the viewport whose Id equals this plan's
            // Id. Its Children collection is replaced each time, not appended to, so repeated
            // calls do not build up duplicates.
            List<ViewportPM>? viewports = InheritanceHelper.GetAllChildren<ViewportPM>(ProjectService.ActiveProject);

            if (viewports != null)
            {
                ViewportPM? viewport = viewports.FirstOrDefault(a => a.Id == Id);

                if (viewport != null)
                {
                    if (virtualChildren != null && virtualChildren.Count > 0)
                    {
                        viewport.ContainsVirtual = true;
                        viewport.Children = new ObservableCollection<BasePM>(virtualChildren.Cast<BasePM>());
                    }
                    else
                    {
                        viewport.ContainsVirtual = false;
                        viewport.Children = new ObservableCollection<BasePM>();
                    }

                    viewport.IsDataFilled = IsDataFilled;
                }
            }

            // Recursing into the parent lets each ancestor recompute its own flag from its updated
            // children. The chain stops at the root, whose Parent is null.
            if (Parent == null)
            {
                return;
            }

            Parent.DataFilledValidation();
        }

        /// <summary>
        /// Reads the configured double-click action for area-plan nodes and falls back to SHOW when
        /// no entry exists. Because the method is async void, the SHOW branch catches its own
        /// errors. Any argument that is not a Page makes the call a no-op.
        /// </summary>
        public override async void DoubleClick(object obj)
        {
            if (obj is not Page page) return;

            DL.Models.NODE_EVENTS action = ApplicationSettingsService.ApplicationSettings.UserInterfaceSettings.TreeViewEvents.DoubleClickNodeEvents.FirstOrDefault(x => x.Name == NODE_NAME.AREA_PLAN)?.Event ?? NODE_EVENTS.SHOW;

            switch (action)
            {
                case DL.Models.NODE_EVENTS.SHOW:
                    try
                    {
                        await ViewsManager.SetActiveView(Id);
                    }
                    catch (Exception e)
                    {
                        WriteError(e);
                    }

                    break;
                case DL.Models.NODE_EVENTS.SETTINGS:
                    OpenSettings(page);

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The window gets this plan plus every selected plan. When the window closes, this node
        /// refreshes and re-sorts itself.
        /// </summary>
        public override void OpenSettings(object obj)
        {
            if (obj is not Page page) return;

            try
            {
                ObservableCollection<BaseAreaPlanPM> selected = GetSelected();
                var window = ApplicationDialogsService.ShowWindow<AreaPlanSettingsWindow>(null, null, this, selected);

                window.Closing += (_, _) => {
                    RefreshItem();
                    SortChildren();
                };
            }
            catch (Exception e)
            {
                // A failure to open the window also clears the service flag on the status manager.
                StatusManager.IsService = false;
                WriteError(e);
            }
        }
        
        /// <summary>
        /// Gathers every plan in the active project whose IsSelected is true. If none is selected,
        /// the result is a list holding only this plan, so the settings window always has at least
        /// one target.
        /// </summary>
        private ObservableCollection<BaseAreaPlanPM> GetSelected()
        {
            IApplicationDialogsService? service = HostApp.GetSrv<IApplicationDialogsService>();
            IProjectService? projectService = HostApp.GetSrv<IProjectService>();
            var result = new ObservableCollection<BaseAreaPlanPM>(
                   InheritanceHelper.GetAllChildren<BaseAreaPlanPM>(projectService.ActiveProject)
                       .Where(x => x.IsSelected == true)
                       .ToList());

            if (result.Count < 1)
            {
                result = new ObservableCollection<BaseAreaPlanPM> { this };
            }

            return result;
        }

       
        
        
        /// <summary>
        /// Needs a ProjectPM ancestor; without one it returns at once. Progress is sized by the
        /// number of area children, and each area is saved once, inside a single transaction group.
        /// </summary>
        public override async void OpenSettings2(object obj)
        {
            if (InheritanceHelper.GetParent<ProjectPM>(this) == null)
            {
                return;
            }
            try
            {
                StatusManager.StartLong(Children.Where(x=>x is BaseAreaPM).ToList().Count, true);
                await new TransactionHelper().UsingTransactionGroupAsync(
                    ResourceEmbeddedSrv.Instance.GetResource("TransOpenViewTransactionName"), async () => {
                        // Ids are copied first and each area is then looked up again in the
                        // current Children, so an id that is no longer present is skipped, not
                        // used stale.
                        List<string>? areaIds = Children.Select(x=>x.Id).ToList();
                        foreach (string id in areaIds)
                        {
                            BasePM? area = Children.FirstOrDefault(x => x.Id == id);

                            if (area == null)
                            {
                                continue;
                            }
                        
                            if (area is not BaseAreaPM)
                            {
                                continue;
                            }
                        
                            var temp = (BaseAreaPM) area;

                            switch (area)
                            {
                                // The guard keeps Common2AreaPM instances out of this case so that
                                // they reach their own case below. Each case swaps UsageTypeNew
                                // with UsageTypePrev, so running the command twice restores the
                                // original values.
                                case CommonAreaPM commonAreaPm when commonAreaPm is not Common2AreaPM:
                                    {
                                        (commonAreaPm.Data.UsageTypeNew, commonAreaPm.Data.UsageTypePrev) =
                                            (commonAreaPm.Data.UsageTypePrev, commonAreaPm.Data.UsageTypeNew);
                                        break;
                                    }
                                case Common2AreaPM common2AreaPm:
                                    {
                                        (common2AreaPm.Data.UsageTypeNew, common2AreaPm.Data.UsageTypePrev) =
                                            (common2AreaPm.Data.UsageTypePrev, common2AreaPm.Data.UsageTypeNew);
                                        break;
                                    }
                                case JerusalemAreaPM jerusalemAreaPm:
                                    {
                                        (jerusalemAreaPm.Data.UsageTypeNew, jerusalemAreaPm.Data.UsageTypePrev) =
                                            (jerusalemAreaPm.Data.UsageTypePrev, jerusalemAreaPm.Data.UsageTypeNew);
                                        break;
                                    }
                                case TelAvivAreaPM telAvivAreaPm:
                                    {
                                        (telAvivAreaPm.Data.UsageTypeNew, telAvivAreaPm.Data.UsageTypePrev) =
                                            (telAvivAreaPm.Data.UsageTypePrev, telAvivAreaPm.Data.UsageTypeNew);
                                        break;
                                    }

                            }

                            // Every area is saved, including area types that matched no case and
                            // so were left unchanged.
                            await ProjectService.SaveAreaData(temp);
                            StatusManager.UpdateProgress();
                        }
                    });
            }
            catch (Exception e)
            {
                StatusManager.IsService = false;
                WriteError(e);
            }
            finally
            {
                StatusManager.StopLong();
            }
        }

        /// <summary>
        /// Activates the view whose Id matches this plan. Failures are logged and not rethrown,
        /// since this is async void.
        /// </summary>
        public override async void ShowItem(object obj)
        {
            try
            {
                await ViewsManager.SetActiveView(Id);
            }
            catch (Exception e)
            {
                WriteError(e);
            }
        }

        /// <summary>
        /// After the copy, the refresh flag is set and the page's tree is rebuilt so the new plan
        /// appears.
        /// </summary>
        public override async void Copy(object obj)
        {
            if (obj is not Page page) return;

            try
            {
                await ProjectService.Copy(Id);
                StatusManager.IsNeedRefresh = true;
                RefreshTree(page);
            }
            catch (Exception e)
            {
                WriteError(e);
            }
        }

        /// <summary>
        /// Lists the names of the selected plans, joined by "; ", in a confirmation prompt. Only
        /// after the user confirms are they deleted, one by one, inside a single transaction group
        /// with per-item progress. The finally block calls StopLong on every path, including when
        /// the user declines.
        /// </summary>
        public override async void RemoveItem(object obj)
        {
            if (obj is not Page page)
            {
                return;
            }
            
            try
            {
                var selectedItems = this.GetSelectedItems<BaseAreaPlanPM>();

                string? names = string.Join("; ", selectedItems.Select(x => x.Name));
                string mainBodyText = $@"{ResourceEmbeddedSrv.Instance.GetResource("TEXT_WRN_REMOVE_1")}{names}. {ResourceEmbeddedSrv.Instance.GetResource("TEXT_WRN_REMOVE_2")}";

                if (await ConfirmActionHelper.ShowConfirmPage(mainBodyText))
                {
                    StatusManager.StartLong(selectedItems.Count, true);
                    await new TransactionHelper().UsingTransactionGroupAsync(
                        ResourceEmbeddedSrv.Instance.GetResource("Transaction_Removing_Area_Plans"), async () => {
                            foreach (BaseAreaPlanPM item in selectedItems)
                            {
                               await ProjectService.Delete(item.Id);
                                StatusManager.UpdateProgress();
                            }
                        });
                }
            }
            catch (Exception e)
            {
                StatusManager.IsLoading = false;
                WriteError(e);
            }
            finally
            {
                StatusManager.StopLong();
            }
        }

        /// <summary>
        /// Requires a non-null Parent. The reload happens before the index lookup. If this node's
        /// Id is no longer among the parent's children, nothing changes. If the reload returns
        /// null, the node is removed from the tree.
        /// </summary>
        public override async Task RefreshItemAsync()
        {
            // Получаем обновлённый план из ProjectService
            BaseAreaPlanPM? refreshedPlan = await ProjectService.UpdateAreaPlanById(Id, ProjectService.ActiveProject, Parent);

            int index = Parent.Children.IndexOf(Parent.Children.FirstOrDefault(x => x?.Id == Id));
            if (index == -1)
            {
                return;
            }

            if (refreshedPlan != null)
            {
                // Заменяем элемент в дереве на обновлённый
                Parent.Children[index] = refreshedPlan;

                // Группируем проекты
                if (Parent is ProjectPM project)
                {
                    project.GroupProjectChildren();
                }
                
                // Применяем автоматическую проверку, если включена
                if (ApplicationSettingsService.ApplicationSettings.BehavioursSettings.IsAutomaticCheck)
                {
                    // The plan and each of its area children are validated only when automatic
                    // checking is enabled.
                    refreshedPlan.Validation();

                    foreach (BasePM child in refreshedPlan.Children)
                    {
                        if (child is BaseAreaPM areaPm)
                        {
                            areaPm.Validation();
                        }
                    }
                    
                }
                // Восстанавливаем состояния
                refreshedPlan.IsExpanded = IsExpanded;
                refreshedPlan.IsSelected = IsSelected;
                refreshedPlan.SortChildren();
            }
            else
            {
                Parent.Children.RemoveAt(index);
            }
        }
        
        /// <summary>
        /// Also matches on elevation. The project's ElevationDelta is subtracted (zero without a
        /// ProjectPM ancestor), the result is converted to centimeters, and the search text is
        /// looked for as a case-insensitive substring of that number. For example, if the value is
        /// 300, searching "30" matches. A blank search never matches on elevation.
        /// </summary>
        public override bool IsMatchFilter(string search)
        {
            bool result = base.IsMatchFilter(search);

            double bottomElevation = InheritanceHelper.GetParent<ProjectPM>(this) != null ? InheritanceHelper.GetParent<ProjectPM>(this).Data.ElevationDelta : 0;
            double convertedElevation = UnitsConverter.FeetsToCentimeters(Elevation - bottomElevation);
            
            bool isElevationMatch = !string.IsNullOrWhiteSpace(search)
                                    && convertedElevation.ToString().ToLower().Contains(search.ToLower());

            if (isElevationMatch)
            {
                // An elevation hit shows every child and expands all ancestors, so the matching
                // plan is visible in the tree.
                ShowAllChildren();
                
                ExpandAllParents(this);
                
            }

            IsFiltered = result || isElevationMatch;

            return IsFiltered;
        }

        /// <summary>
        /// Validation runs on the business model. IsVerified is true only when Valid() returns no
        /// exceptions, and the messages are joined with newlines for display.
        /// </summary>
        public override void Validation()
        {
            base.Validation();

           
            Exceptions = new ObservableCollection<Exception>(this.ToBuisiness().Valid());
            IsVerified = !Exceptions.Any();
            ExceptionMessages = string.Join("\n", Exceptions.Select(x => x.Message));
        }

        /// <summary>
        /// Validates this plan and then each BaseAreaPM child. Other children, such as nested
        /// plans, are not validated.
        /// </summary>
        public void ValidateChildren()
        {
            Validation();
            if (Children == null)
            {
                return;
            }

            foreach (BasePM child in Children)
            {
                if (child is BaseAreaPM area)
                {
                    if (area is BaseAreaPM bpm)
                    {
                        bpm.Validation();
                    }
                }
            }
        }

        /// <summary>
        /// Returns Name or Elevation depending on the plan sort setting, with Name as the default.
        /// Because the key is an object, ordering uses the default comparer of the boxed string or
        /// double.
        /// </summary>
        public override object GetSortKey()
        {
            PLAN_SORT_ORDER_BY planSortBy = ApplicationSettingsService.ApplicationSettings.UserInterfaceSettings.PlanSortBy;

            return planSortBy switch
            {
                PLAN_SORT_ORDER_BY.NAME => Name,
                PLAN_SORT_ORDER_BY.ELEVATION => Elevation,
                _ => Name
            };
        }
        
        /// <summary>
        /// Requires Children to be non-null. Area children come first, in key order, followed by
        /// all other children in their existing order. For example, [PlanX, AreaB, AreaA] sorted by
        /// name becomes [AreaA, AreaB, PlanX]. Except also drops repeated entries. Children is
        /// assigned a new collection, so bindings must follow the property, not the old collection.
        /// </summary>
        public override void SortChildren()
        {
            var key = Children.Where(x => x is BaseAreaPM).OrderBy(x => x.GetSortKey());
            IEnumerable<BasePM> nonKeyAreas = Children.Except(key);
            var sortedAreas = new List<BasePM>();
            sortedAreas.AddRange(key);
            sortedAreas.AddRange(nonKeyAreas);
            Children = new ObservableCollection<BasePM>(sortedAreas);
        }
        
        /// <summary>
        /// Tab-separated so the name and the converted elevation line up as two columns of text.
        /// </summary>
        public override string ToString()
        {
            return Name + "\t" + ConvertedElevation;
        }
    }
}

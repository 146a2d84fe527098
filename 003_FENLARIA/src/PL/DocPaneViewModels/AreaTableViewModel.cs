/*
 * Builds the WPF view model behind a page that lists the Revit area elements of the active project
 * in a table that can be searched, filtered by column values and grouped. Loading gets the project
 * from the project service and copies the area children of each area plan into Items. Items is
 * wrapped in a default collection view whose filter combines the free-text search with the column
 * filters, and totals and error counts are recomputed from the rows that view shows. Commands pass
 * user actions to the services: editing and saving selected areas, spreadsheet export and import,
 * grouping, and showing areas on a model view. Revit document-changed and selection-changed
 * handlers are detached before each load and attached again afterwards, and they patch Items and
 * the project tree in place instead of rebuilding them.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using FENLARIA.BL.BuisinessServices;
using FENLARIA.DL.Helpers;
using FENLARIA.DL.RevitAccess;
using FENLARIA.Exceptions;
using FENLARIA.Mappers;
using FENLARIA.PL.Helpers;
using FENLARIA.PL.Models;
using FENLARIA.PL.Models.Enums;
using FENLARIA.PL.Pages;
using FENLARIA.PL.ViewModels;
using FENLARIA.PL.Windows;
using FENLARIA.SL;
using FENLARIA.Utils;

namespace FENLARIA.PL.DocPaneViewModels
{
   /// <summary>
   /// Also implements IGroupExpansionStateProvider by remembering which groups the user collapsed.
   /// The key combines the grouping column and the group name, so an expansion state survives a
   /// view refresh, a reload and switching between groupings.
   /// </summary>
   public class AreaTableViewModel : BasePageViewModel, IGroupExpansionStateProvider
    {
        #region Dependecy Injections
        /// <summary>
        /// Taken from the HostApp service locator in the constructor rather than passed in with the
        /// other services.
        /// </summary>
        private readonly PageManager _pageManager;
        /// <summary>
        /// Supplies the active project tree, the municipality code lists, single-area and plan
        /// re-reads and area persistence. Every load, reload, save, import and live update in this
        /// class goes through it.
        /// </summary>
        private readonly IProjectService _projectServise;
        private readonly IApplicationSettingsService _applicationSettingsService;
        /// <summary>
        /// Used in both directions: ExcelExport writes the projected rows to a file, and
        /// ExcelImport reads rows back as lists of cell values.
        /// </summary>
        private readonly ITableExportService _excelExportService;
        private readonly IViewsManager _viewsManager;
        /// <summary>
        /// Raises the document-changed and selection-changed events this page subscribes to. It
        /// also exposes the ids of the current Revit selection, which IsSelectedInRevit reads when
        /// the page loads.
        /// </summary>
        private readonly IRevitDataProvider _revitDataProvider;
        /// <summary>
        /// Opens the save and load file dialogs and the project-settings and area-settings windows.
        /// </summary>
        private readonly IApplicationDialogsService _applicationDialogsService;
        /// <summary>
        /// ShowAreas passes its argument to the first entry only. When the collection is empty,
        /// that call does nothing.
        /// </summary>
        public  ObservableCollection<BasePM> SelectedElements
        {
            get => _selectedElements;
            set
            {
                SetProperty(ref _selectedElements, value);
                OnPropertyChanged(nameof(SelectedElements));
            }
        }
        private ObservableCollection<BasePM> _selectedElements = new ObservableCollection<BasePM>();
        #endregion
        #region properties
        /// <summary>
        /// The setter raises a change only when the value really differs, and it updates neither
        /// SelectedGroupingName nor IsGrouping. ApplyGroupBy sets the name afterwards, and that
        /// recomputes IsGrouping. The value lives in a field, so it survives reloads, and
        /// ApplySavedGrouping applies it again to each new view.
        /// </summary>
        public ColumnName SelectedGrouping
        {
            get=> _selectedGrouping;
            set
            {
                if (_selectedGrouping != value)
                {
                    _selectedGrouping = value;
                    OnPropertyChanged(nameof(SelectedGrouping));
                }
            }
        }

        /// <summary>
        /// A derived flag. The SelectedGroupingName setter writes it as SelectedGrouping != None,
        /// so it tracks the grouping column only once the name has been assigned.
        /// </summary>
        public bool IsGrouping
        {
            get => _isGrouping;
            set
            {
                SetProperty(ref _isGrouping, value);
                OnPropertyChanged(nameof(IsGrouping));
            }
        }
        private bool _isGrouping;

        /// <summary>
        /// Setting this also recomputes IsGrouping from SelectedGrouping, not from the text passed
        /// in. SelectedGrouping must therefore be updated before the name is set, which is the
        /// order ApplyGroupBy follows.
        /// </summary>
        public string SelectedGroupingName
        {
            get=> _selectedGroupName;
            set
            {
                SetProperty(ref _selectedGroupName, value);
                OnPropertyChanged(nameof(SelectedGroupingName));
                IsGrouping = SelectedGrouping != ColumnName.None;
            }
        }

        /// <summary>
        /// The column the user is building a value filter for. NextColumn lists the distinct values
        /// of this column, and ApplyFilterBy stores the checked ones under it and then resets it to
        /// None for the next round.
        /// </summary>
        public ColumnName SelectedFiltering
        {
            get=> _selectedFiltering;
            set
            {
                SetProperty(ref _selectedFiltering, value);
                OnPropertyChanged(nameof(SelectedFiltering));
            }
        }

        /// <summary>
        /// The active column filters: each key maps to the list of accepted values, and ApplyFilter
        /// requires a row to satisfy every key. An empty dictionary means no column filtering.
        /// ApplyFilterBy and RemoveFilterColumn change the dictionary in place, so this setter is
        /// not involved in those updates.
        /// </summary>
        public Dictionary<ColumnName, List<string>> SelectedFilterColumns
        {
            get => _selectedFilterColumns;
            set
            {
                SetProperty(ref _selectedFilterColumns, value);
                OnPropertyChanged(nameof(SelectedFilterColumns));
            }
        }

        /// <summary>
        /// The display texts of the keys in SelectedFilterColumns, rebuilt after each change.
        /// RemoveFilterColumn maps a text back to its column with GetColumn, so GetText and
        /// GetColumn have to round-trip for a filter to be removable.
        /// </summary>
        public ObservableCollection<string> SelectedFilterColumnColl
        {
            get => _selectedFilterColumnColl;
            set
            {
                SetProperty(ref _selectedFilterColumnColl, value);
                OnPropertyChanged(nameof(SelectedFilterColumnColl));
            }
        }

        /// <summary>
        /// True while at least one column filter is stored. ApplyFilterBy and RemoveFilterColumn
        /// recompute it after each change.
        /// </summary>
        public bool IsFilteringByColumn
        {
            get => _isFilteringByColumn;
            set
            {
                SetProperty(ref _isFilteringByColumn, value);
                OnPropertyChanged(nameof(IsFilteringByColumn));
            }
        }

        /// <summary>
        /// One checkbox per distinct value of the selected column. NextColumn builds it from the
        /// rows ItemsView currently shows, and ApplyFilterBy reads the checked names back.
        /// </summary>
        public ObservableCollection<CheckBoxItem> FilterByColumnNameItems
        {
            get => _filterByColumnNameItems;
            set
            {
                SetProperty(ref _filterByColumnNameItems, value);
                OnPropertyChanged(nameof(FilterByColumnNameItems));
            }
        }

        /// <summary>
        /// Setting this checks or unchecks every value checkbox through FilterByValueSelectAll.
        /// That also happens when UpdateIsAllValueFilterSelected assigns it in code, not only when
        /// the user clicks it.
        /// </summary>
        public bool IsAllFilterValueSelected
        {
            get => _isAllFilterValueSelected;
            set
            {
                SetProperty(ref _isAllFilterValueSelected, value);
                OnPropertyChanged(nameof(IsAllFilterValueSelected));
                FilterByValueSelectAll(IsAllFilterValueSelected);
            }
        }

        /// <summary>
        /// Switches the filter panel's content. It is true at start, after ApplyFilterBy and
        /// whenever the panel collapses, and false after NextColumn has built the value list.
        /// </summary>
        public bool IsFilterContent1
        {
            get => _isFilterContent1;
            set
            {
                SetProperty(ref _isFilterContent1, value);
                OnPropertyChanged(nameof(IsFilterContent1));
            }
        }
        /// <summary>
        /// Collapsing forces IsFilterContent1 back to true. The next time the panel opens, it
        /// starts at column selection instead of showing a stale value list.
        /// </summary>
        public bool IsFilterCBExpanded
        {
            get => _isFilterCBExpanded;
            set
            {
                SetProperty(ref _isFilterCBExpanded, value);
                OnPropertyChanged(nameof(IsFilterCBExpanded));
                if (!IsFilterCBExpanded)
                {
                    IsFilterContent1 = true;
                }
            }
        }
        #endregion

        #region localization textavalues

        /// <summary>
        /// Each localized getter takes its resource key from its own runtime method name through
        /// GetPropertyName, so the property name decides which text appears. Renaming a property
        /// changes the resource it reads. The lookup runs on every read, with no caching in this
        /// class.
        /// </summary>
        public string AREA_TABLE_RADIO_BTN_NONE { get=> ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_RADIO_BTN_STATUS { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_RADIO_BTN_AREA_SF { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_RADIO_BTN_AREA { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_RADIO_BTN_NAME { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_RADIO_BTN_NUM { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_RADIO_BTN_BUILDING_NO { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_RADIO_BTN_FLOOR_NAME { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_RADIO_BTN_USAGE_NEW { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_RADIO_BTN_USAGE_PREV { get=> ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_RADIO_BTN_BUILD_NUM { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_RADIO_BTN_ASSET { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_RADIO_BTN_ASSETS { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_RADIO_BTN_MANUAL_AREA { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_RADIO_BTN_BUILD_NAME { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_RADIO_BTN_HEIGHT_1 { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_RADIO_BTN_HEIGHT_2 { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_RADIO_BTN_APART_NUM { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_RADIO_BTN_AREA_ID_NUM { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_RADIO_BTN_APART { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_RADIO_BTN_HEIGHT { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_RADIO_BTN_HETER { get=> ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_DROP_BTN_GROUP_BY { get=> ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_BTN_APPLY { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_BTN_FILTER_BY { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_BTN_NEXT { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string BTN_SELECT_ALL { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_BTN_EXPORT_TO_EXCEL { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_BTN_IMPORT_FROM_EXCEL { get=> ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_BTN_TEXT_DIR { get=> ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string CONTEXT_MENU_BTN_OPEN { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string CONTEXT_MENU_BTN_EDIT { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string CONTEXT_MENU_BTN_DELETE { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string CONTEXT_MENU_BTN_SWAP { get=> ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string CONTEXT_MENU_BTN_REFRESH { get=> ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_DATA_GRID_COL_AREA_PLAN_NAME { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_DATA_GRID_COL_NAME { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_DATA_GRID_COL_NUM { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_DATA_GRID_COL_BUILD_NUM { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_DATA_GRID_COL_NEW_AREA_USAGE { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_DATA_GRID_COL_PREV_AREA_USAGE { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_DATA_GRID_COL_AREA_SF { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_DATA_GRID_COL_AREA_MANUAL { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_DATA_GRID_COL_AREA_ASSETS { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_DATA_GRID_COL_AREA_HEIGHT1 { get=> ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_DATA_GRID_COL_AREA_HEIGHT2 { get=> ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_DATA_GRID_COL_AREA_APART_NUM { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_DATA_GRID_COL_AREA_ID_NUM { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_DATA_GRID_COL_AREA_APART { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_DATA_GRID_COL_AREA_HETER { get=> ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string TREE_VIEW_PAGE_BTN_TOOLTIP_CHECK_PROJ { get=> ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }

        public string WRN_IMAGE_WARNINGS { get=> ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string WRN_IMAGE_CLICK_TO_SHOW_WRN { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_DROPDOWN_BTN_VALIDATION_CONFIG { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_DROPDOWN_BTN_GROUP_AREAS { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_DROPDOWN_BTN_FILTER_AREAS { get=> ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        #endregion
        public string AREA_TABLE_BORDER_TEXT_DISPLAYED_OF { get=> ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_BORDER_TEXT_ROWS { get=> ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_BORDER_TEXT_ERROR_ROWS { get=> ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_BORDER_TEXT_TOTAL_AREA { get=> ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_BTN_TOOLTIP_REFRESH { get=> ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_BTN_TOOLTIP_CHECK_PROJ { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_BTN_TOOLTIP_TEXT_DIRECTION { get => ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_BTN_TOOLTIP_EXPORT_REPORT { get=> ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_BTN_TOOLTIP_IMPORT_REPORT { get=> ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        public string AREA_TABLE_BTN_TOOLTIP_SHOW_SELECTED_AREA { get=> ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName()); }
        #region PageViewModel properties

        /// <summary>
        /// The area column header, rebuilt by SetHeader to include the area unit symbol. The
        /// private setter raises no change notification, so SetHeader raises it itself after
        /// assigning.
        /// </summary>
        public string AreaHeader
        {
            get => _areaHeader;
            private set => _areaHeader = value;
        }
       
        /// <summary>
        /// The three visibility flags read the municipality type of the active project, and all are
        /// false when there is none. COMMON and COMMON_2 share one set of columns, while JERUSALEM
        /// and TEL_AVIV each get their own.
        /// </summary>
        public bool IsCommonVisible => ActiveAreaSchema?.Data.MuniType is MUNI_TYPE.COMMON or MUNI_TYPE.COMMON_2;
       
        public bool IsJerusalemVisible => ActiveAreaSchema?.Data.MuniType is MUNI_TYPE.JERUSALEM;
       
        public bool IsTelAvivVisible => ActiveAreaSchema?.Data.MuniType is MUNI_TYPE.TEL_AVIV;
      
        /// <summary>
        /// A presentation copy of the stored settings, read again on every PageLoaded. CheckProject
        /// converts it back with ToData and saves it, and the BehavioursSettings flags here gate
        /// validation, automatic updates and renaming.
        /// </summary>
        public ApplicationSettingsPM ApplicationSettings
        {
            get => _applicationSettings;
            set
            {
                SetProperty(ref _applicationSettings, value);
                OnPropertyChanged(nameof(ApplicationSettings));
            }
        }
        #endregion
        #region Page properties
        /// <summary>
        /// A flat list of the area elements under every area plan of the active project, sorted by
        /// GetSortKey on load. PageLoad replaces it as a whole, and the document-change handlers
        /// and RevitRefreshItem patch it in place. Replacing it also requires a new ItemsView,
        /// because a view wraps one specific collection.
        /// </summary>
        public ObservableCollection<BaseAreaPM> Items 
        { 
            get => _items;
            set
            {
                SetProperty(ref _items, value);
                OnPropertyChanged(nameof(Items));
            }
        }
        private ObservableCollection<BaseAreaPM> _items = new ObservableCollection<BaseAreaPM>();

        /// <summary>
        /// The default collection view over Items, with ApplyFilter as its filter. Grouping,
        /// search, column filters and totals all work on this view rather than on Items. It stays
        /// null until PageLoad first runs, so members that call Refresh on it depend on a load
        /// having finished.
        /// </summary>
        public ICollectionView ItemsView
        {
            get => _itemsView;
            set
            {
                SetProperty(ref _itemsView, value);
                OnPropertyChanged(nameof(ItemsView));
            }
        }
        /// <summary>
        /// Codes_1 and Codes_2 are built from the same municipality code list, each sorted by Code.
        /// ExcelImport checks new-usage names against Codes_1 and previous-usage names against
        /// Codes_2.
        /// </summary>
        public ObservableCollection<MuniCodePM> Codes_1
        {
            get => _codes_1;
            set
            {
                SetProperty(ref _codes_1, value);
                OnPropertyChanged(nameof(Codes_1));
            }
        }
        public ObservableCollection<MuniCodePM> Codes_2
        {
            get => _codes_2;
            set
            {
                SetProperty(ref _codes_2, value);
                OnPropertyChanged(nameof(Codes_2));
            }
        }
        /// <summary>
        /// The rows that match the current Revit selection. It is set on load from
        /// IsSelectedInRevit and rebuilt by SelectionChanged. SaveAreaData, EditAreas and
        /// ShowSelectedItems act on this collection, not on the grid's own selection.
        /// </summary>
        public ObservableCollection<BaseAreaPM> SelectedAreas
        {
            get => _selectedAreas;
            set
            {
                SetProperty(ref _selectedAreas, value);
                OnPropertyChanged(nameof(SelectedAreas));
            }
        }
        /// <summary>
        /// The sum of Area over the rows ItemsView currently shows, set by CalculateTotal. For
        /// example, with visible rows of 12.5 and 30 and a row of 8 filtered out, it is 42.5.
        /// </summary>
        public double TotalArea
        {
            get => _totalArea;
            set
            {
                SetProperty(ref _totalArea, value);
                OnPropertyChanged(nameof(TotalArea));
            }
        }
        /// <summary>
        /// The number of visible rows whose IsVerified is false, set by CalculateTotal. TitleCheck
        /// turns it into the status text.
        /// </summary>
        public int ErrorItemsCount
        {
            get => _errorItemsCount;
            set
            {
                SetProperty(ref _errorItemsCount, value);
                OnPropertyChanged(nameof(ErrorItemsCount));
            }
        }
        /// <summary>
        /// Every change runs the view filter again and then recomputes the totals, so the summary
        /// follows the typed text at once. Refresh must come first, because CalculateTotal reads
        /// the rows that pass the filter.
        /// </summary>
        public string SearchQuery
        {
            get => _searchQuery; set
            {
                SetProperty(ref _searchQuery, value);
                OnPropertyChanged(nameof(SearchQuery));
                ItemsView.Refresh();
                CalculateTotal();
            }
        }
        /// <summary>
        /// These three search-text setters raise a change without the equality check SetProperty
        /// performs, so assigning the same text still notifies bindings.
        /// </summary>
        public string GroupingSearchText
        {
            get => _groupingSearchText;
            set
            {
                _groupingSearchText = value;
                OnPropertyChanged(nameof(GroupingSearchText));
            }
        }
        public string FilteringSearchText
        {
            get => _filteringSearchText;
            set
            {
                _filteringSearchText = value;
                OnPropertyChanged(nameof(FilteringSearchText));
            }
        }

        public string FilteringValueSearchText
        {
            get => _filteringValueSearchText;
            set
            {
                _filteringValueSearchText = value;
                OnPropertyChanged(nameof(FilteringValueSearchText));
            }
        }

        #endregion
        #region PageViewModel Commands
        /// <summary>
        /// Each command property is assigned once in the constructor. The private setters keep the
        /// bound instances fixed for the lifetime of the view model.
        /// </summary>
        public ICommand UpdateDataCommand
        {
            get => _updateDataCommand;
            private set => _updateDataCommand = value; 
        }
        public ICommand SaveAreaDataCommand
        {
            get=> _saveAreaDataCommand;
            private set=> _saveAreaDataCommand = value; 
        }
        public ICommand ExcelExportCommand
        {
            get=> _excelExportCommand;
            private set=> _excelExportCommand = value; 
        }
        public ICommand ExcelImportCommand
        {
            get=> _excelImportCommand;
            private set=> _excelImportCommand = value; 
        }
        public ICommand ShowOnViewCommand
        {
            get=> _showOnViewCommand;
            private set=> _showOnViewCommand = value; 
        }
        public ICommand ChangeTextDirectionCommand
        {
            get=> _changeTextDirectionCommand;
            private set=> _changeTextDirectionCommand = value; 
        }
        public ICommand CheckProjectCommand
        {
            get=> _checkProjectCommand;
            private set=> _checkProjectCommand = value; 
        }
        public ICommand EditAreasCommand
        {
            get => _editAreasCommand;
            private set => _editAreasCommand = value;
        }
        public ICommand ShowAreasCommand
        {
            get=> _showAreasCommand;
            private set=> _showAreasCommand = value; 
        }
        public ICommand RemoveGroupCommand
        {
            get => _removeGroupCommand;
            private set => _removeGroupCommand = value;
        }
        public ICommand ApplyGroupByCommand
        {
            get => _applyGroupByCommand;
            private set => _applyGroupByCommand = value;
        }
        public ICommand ApplyFilterByCommand
        {
            get => _applyFilterByCommand;
            private set => _applyFilterByCommand = value;
        }
        public ICommand NextFilterByCommand
        {
            get => _nextFilterByCommand;
            private set => _nextFilterByCommand = value;
        }
        public ICommand RemoveFilterColumnCommand
        {
            get => _removeFilterColumnCommand;
            private set => _removeFilterColumnCommand = value;
        }
        #endregion
        #region
        private ColumnName _selectedGrouping;

        private string _selectedGroupName;

        private ColumnName _selectedFiltering;

        private bool _isFilteringByColumn;

        private bool _isAllFilterValueSelected;

        private bool _isFilterCBExpanded;

        private ApplicationSettingsPM _applicationSettings;

        private ICollectionView _itemsView;

        private ObservableCollection<MuniCodePM> _codes_1;

        private ObservableCollection<MuniCodePM> _codes_2;

        private double _totalArea;

        private int _errorItemsCount;

        private string _groupingSearchText;

        private string _filteringSearchText;

        private string _filteringValueSearchText;

        private ICommand _updateDataCommand;
        private ICommand _saveAreaDataCommand;
        private ICommand _excelExportCommand;
        private ICommand _excelImportCommand;
        private ICommand _showOnViewCommand;
        private ICommand _changeTextDirectionCommand;
        private ICommand _checkProjectCommand;
        private ICommand _editAreasCommand;
        private ICommand _showAreasCommand;
        private ICommand _removeGroupCommand;
        private ICommand _applyGroupByCommand;
        private ICommand _applyFilterByCommand;
        private ICommand _nextFilterByCommand;
        private ICommand _removeFilterColumnCommand;

        /// <summary>
        /// The remembered expansion state of each group, keyed by the lower-cased "column:name"
        /// built in GroupExpansionKey. A missing key reads as expanded. Nothing here clears it, so
        /// states persist across reloads and across switches between groupings.
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> _groupExpansionCache = new ConcurrentDictionary<string, bool>();

        private Dictionary<ColumnName, List<string>> _selectedFilterColumns = new Dictionary<ColumnName, List<string>>();

        private ObservableCollection<string> _selectedFilterColumnColl = new ObservableCollection<string>();

        private ObservableCollection<CheckBoxItem> _filterByColumnNameItems = new ObservableCollection<CheckBoxItem>();

        /// <summary>
        /// Starts on the column-selection content of the filter panel.
        /// </summary>
        private bool _isFilterContent1 = true;

        /// <summary>
        /// Only an initial value. SetHeader overwrites it with the area text and unit symbol on
        /// every load and reload.
        /// </summary>
        private string _areaHeader = ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod().Name.GetPropertyName());

        private ObservableCollection<BaseAreaPM> _selectedAreas = new ObservableCollection<BaseAreaPM>();

        /// <summary>
        /// Empty at start, which ApplyFilter treats as no text search, so every row passes until
        /// the user types.
        /// </summary>
        private string _searchQuery = string.Empty;
        
        /// <summary>
        /// Stores the services and wires each command to its handler; no data is loaded until
        /// PageLoaded runs. SaveAreaData and ShowSelectedItems use AsyncRelayCommand, so the
        /// command object awaits their tasks. The other handlers run synchronously or as async void
        /// methods, which catch their own exceptions.
        /// </summary>
        public AreaTableViewModel(IProjectService projectService, IApplicationSettingsService applicationSettingsService, ITableExportService excelExportService, IViewsManager viewsManager, IRevitDataProvider revitDataProvider, IApplicationDialogsService applicationDialogsService)
        {
            _projectServise = projectService;
            _applicationSettingsService = applicationSettingsService;
            _excelExportService = excelExportService;
            _viewsManager = viewsManager;
            _revitDataProvider = revitDataProvider;
            _applicationDialogsService = applicationDialogsService;
            _pageManager = HostApp.GetSrv<PageManager>();
            UpdateDataCommand = new RelayCommand<object>(PageReloaded);
            SaveAreaDataCommand = new AsyncRelayCommand<object>(SaveAreaData);
            ExcelExportCommand = new RelayCommand(ExcelExport);
            ExcelImportCommand = new RelayCommand(ExcelImport);
            ShowOnViewCommand = new AsyncRelayCommand(ShowSelectedItems);
            ChangeTextDirectionCommand = new RelayCommand<object>(ChangeTextDirection);
            CheckProjectCommand = new RelayCommand(ProjectCheck);
            EditAreasCommand = new RelayCommand(EditAreas);
            ShowAreasCommand = new RelayCommand<object>(x=>ShowAreas(x));
            RemoveGroupCommand = new RelayCommand(RemoveGroupBy);
            ApplyGroupByCommand = new RelayCommand(ApplyGroupBy);
            NextFilterByCommand = new RelayCommand(NextColumn);
            ApplyFilterByCommand = new RelayCommand(ApplyFilterBy);
            RemoveFilterColumnCommand = new RelayCommand<string>(RemoveFilterColumn);
        }
        /// <summary>
        /// Groups default to expanded: an unknown key returns true, and only a stored false
        /// collapses a group. For example, after SetGroupExpanded("Name", "Lobby", false),
        /// GetGroupExpanded("name", "LOBBY") returns false, because both calls fold to the same
        /// key.
        /// </summary>
        public bool GetGroupExpanded(string groupingKey, object groupName)
        {
            string cacheKey = GroupExpansionKey(groupingKey, groupName);
            return !_groupExpansionCache.TryGetValue(cacheKey, out bool bValue) || bValue;
        }

        /// <summary>
        /// Overwrites any earlier state for the same key, so the last toggle wins.
        /// </summary>
        public void SetGroupExpanded(string groupingKey, object groupName, bool isExpanded)
        {
            string cacheKey = GroupExpansionKey(groupingKey, groupName);
            _groupExpansionCache[cacheKey] = isExpanded;
        }
        /// <summary>
        /// Builds a case-insensitive key. A null name becomes "(null)", strings are used as they
        /// are, and other objects go through ToString. For ("AreaPlan", 12) the key is
        /// "areaplan:12". Because case is folded, two groups whose names differ only in case share
        /// one state.
        /// </summary>
        private static string GroupExpansionKey(string groupingKey, object groupName)
        {
            string name = groupName == null ? "(null)" : groupName as string ?? groupName.ToString() ?? "(null)";
            return (groupingKey + ":" + name).ToLowerInvariant();
        }
        #region Comands Methods
        /// <summary>
        /// Runs validation only when at least one validation rule is ticked in the settings.
        /// Otherwise it shows a notification page and leaves the rows and their verification flags
        /// unchanged.
        /// </summary>
        private void ProjectCheck()
        {
            if (!ApplicationSettings.BehavioursSettings.ValidationConfiguration.Any(config => config.IsChecked))
            {
                string text = ResourceEmbeddedSrv.Instance.GetResource("NOT_SELECT_VALIDATION_WRN_TEXT");
                PageMngr.SetActivePage<NotificationPage>(text);
                return;
            }
            CheckProject();
        }
        /// <summary>
        /// Passes the command argument to the first entry of SelectedElements. With no entries, the
        /// null-conditional makes this a no-op.
        /// </summary>
        private void ShowAreas(object a)
        {
            SelectedElements.FirstOrDefault()?.ShowItem(a);
        }
        /// <summary>
        /// Runs when the page appears. Handlers are detached first so a repeated load cannot
        /// subscribe twice, and the finally block attaches them again, even after an early return
        /// or an error. Only a WPF Page argument continues. With no active project, or when the
        /// service's cached ActiveProject id differs from the project just fetched, a full reload
        /// rebuilds the tree; otherwise PageLoad reuses the cached project.
        /// </summary>
        public override async void PageLoaded(object obj)
        {
            try
            {
                RemoveEventHandlers();
                if (obj is not System.Windows.Controls.Page)
                {
                    return;
                }
                StatusManager.StartLong();
                SetHeader();
                ApplicationSettings = _applicationSettingsService.ApplicationSettings.ToPresentation();
                var project = _projectServise.GetActiveProject();
                ActiveAreaSchema = _projectServise.ActiveProject;
                if (project == null || ActiveAreaSchema?.Id != project?.Id)
                {
                    await PageReloaded();
                    return;
                }

                await PageLoad();
            }
            catch (Exception e)
            {
                StatusManager.IsLoading = false;
                string text = ResourceEmbeddedSrv.Instance.GetResource("GENERAL_WRN_TEXT");
                var message = ExceptionMsg.GetMsg(e);
                PageMngr.SetActivePage<NotificationPage>(text);
                LogSrv.Instance.Error(message);
                if(e.Message == ResourceEmbeddedSrv.Instance.GetResource("NO_CURRENT_PROJECT_EXEPT_MSG") || e.Message == ResourceEmbeddedSrv.Instance.GetResource("CURRENT_PROJECT_NOT_SET_AREA_DICTIONARIES_EXEPT_MSG"))
                {
                    _applicationDialogsService.ShowWindow<ProjectSettigsWindow>(null);;
                }
            }
            finally
            {
                TitleCheck();
                AddEventHandlers();
                StatusManager.StopLong();
            }
        }
        /// <summary>
        /// The refresh command handler. It always rebuilds from the service through the private
        /// overload and then empties the list of displayed filter column names. The catch and
        /// finally blocks mirror PageLoaded, so handlers are attached again whether or not the
        /// reload succeeds.
        /// </summary>
        public async void PageReloaded(object obj)
        {
            try
            {
                SetHeader();
                StatusManager.StartLong();
                RemoveEventHandlers();
                await PageReloaded();
                SelectedFilterColumnColl.Clear();
            }
            catch (Exception e)
            {
                StatusManager.IsLoading = false;
                string text = ResourceEmbeddedSrv.Instance.GetResource("TREEVIEW_DATA_ERROR_WARNING");
                var message = ExceptionMsg.GetMsg(e);
                PageMngr.SetActivePage<NotificationPage>(text);
                LogSrv.Instance.Error(message);
                if (e.Message == ResourceEmbeddedSrv.Instance.GetResource("NO_CURRENT_PROJECT_EXEPT_MSG") || e.Message == ResourceEmbeddedSrv.Instance.GetResource("CURRENT_PROJECT_NOT_SET_AREA_DICTIONARIES_EXEPT_MSG"))
                {
                    _applicationDialogsService.ShowWindow<ProjectSettigsWindow>(null); ;
                }
            }
            finally
            {
                TitleCheck();
                AddEventHandlers();
                StatusManager.StopLong();
            }
        }
        /// <summary>
        /// Builds the area header from the localized column text and the project's area unit
        /// symbol. For example, a symbol "m²" gives the column text, a space and "m²". A blank
        /// symbol gives the text alone, and only that branch guards against a missing resource with
        /// an empty string.
        /// </summary>
        private void SetHeader()
        {
            var areaSymbol = UnitsHelper.GetAreaSymbol();
            if (string.IsNullOrWhiteSpace(areaSymbol))
            {
                AreaHeader = ResourceEmbeddedSrv.Instance.GetResource("AREA_TABLE_DATA_GRID_COL_AREA") ?? "";
            }
            else
            {
                AreaHeader = ResourceEmbeddedSrv.Instance.GetResource("AREA_TABLE_DATA_GRID_COL_AREA") + " " + areaSymbol;
            }
            OnPropertyChanged(nameof(AreaHeader));
        }
        /// <summary>
        /// Writes the status line from ErrorItemsCount. One error uses the singular resource and
        /// more use the plural, both prefixed by the count, so three errors give "3" followed by
        /// the plural text. Zero errors show the no-errors message as info rather than error.
        /// </summary>
        private void TitleCheck()
        {
            if (ErrorItemsCount > 0)
            {
                if (ErrorItemsCount == 1)
                {
                    StatusManager.Error($"{ErrorItemsCount}{ResourceEmbeddedSrv.Instance.GetResource("STATUS_ROW_1_HAS_ERROR")}");
                }
                else
                {
                    StatusManager.Error($"{ErrorItemsCount}{ResourceEmbeddedSrv.Instance.GetResource("STATUS_ROW1S_HAVE_ERROR")}");
                }
                
                return;
            }
            StatusManager.Info(ResourceEmbeddedSrv.Instance.GetResource("STATUS_NO_ERRORS_FOUND"));
        }
        /// <summary>
        /// A full rebuild. The service initializes the project again (argument false), its children
        /// are grouped, and PageLoad then builds new rows and a new view. Validation and a view
        /// refresh follow, so the totals and status reflect freshly checked rows.
        /// </summary>
        private async Task PageReloaded()
        {
            var project = await _projectServise.InitializeProject(false);
            ActiveAreaSchema = project;
            ActiveAreaSchema.GroupProjectChildren();
            await PageLoad();
            CheckProject();
            ItemsView.Refresh();
        }
        /// <summary>
        /// Fetches the codes for the project's municipality type, falling back to the enum's
        /// default when there is no project data. Areas are collected two levels deep: direct
        /// area-plan children of the project, then their area children, skipping anything else.
        /// Because Items is a new collection, GetDefaultView returns a new view, and the filter and
        /// total handlers are attached to it here.
        /// </summary>
        private async Task PageLoad()
        {
            var muniData = await _projectServise.GetMuniTypes(ActiveAreaSchema?.Data?.MuniType ?? default);
            Codes_1 = new ObservableCollection<MuniCodePM>(muniData.Codes.OrderBy(x => x.Code));
            Codes_2 = new ObservableCollection<MuniCodePM>(muniData.Codes.OrderBy(x => x.Code));
            var areas = new List<BaseAreaPM>();
            foreach (var child in ActiveAreaSchema.Children)
            {
                if (child is not BaseAreaPlanPM areaPlan)
                {
                    continue;
                }
                foreach (var planChild in areaPlan.Children)
                {
                    if (planChild is BaseAreaPM area)
                    {
                        areas.Add(area);
                    }
                }
            }
            // Sorting here fixes the initial row order. Later live additions append to the end
            // instead of re-sorting.
            Items = new ObservableCollection<BaseAreaPM>(areas.OrderBy(x => x.GetSortKey()));
            ItemsView = CollectionViewSource.GetDefaultView(Items);
            ItemsView.Filter = ApplyFilter;
            ItemsView.CollectionChanged += OnItemsViewCollectionChanged;
            ItemsView.CurrentChanged += OnItemsViewCurrentChanged;
            ItemsView.CurrentChanged += ApplyFilter_CurrentChanged;
            
            ItemsView.Refresh();
            ChangeSelectedIsEditable(Items);

            // The first selection comes from whatever Revit has selected now, so the table matches
            // the model without waiting for a selection event.
            SelectedAreas = new ObservableCollection<BaseAreaPM>(Items.Where(IsSelectedInRevit));
            // Explicit notifications let bindings read the totals that the view's change handlers
            // recomputed while the view was being built.
            OnPropertyChanged(nameof(TotalArea));
            OnPropertyChanged(nameof(ErrorItemsCount));
            OnPropertyChanged(nameof(ItemsView));
            // Restores the grouping kept from before the reload on the new view.
            // ApplySavedGrouping also checks that the column fits the current municipality.
            ApplySavedGrouping();
            CheckProject();
            ItemsView.Refresh();
        }
        /// <summary>
        /// Applies SelectedGrouping again to a freshly built view. General columns always apply.
        /// Municipality-specific columns apply only when the project's type matches; otherwise
        /// control falls out of the switch and the selection resets to None without grouping. For
        /// example, Height1 on a TEL_AVIV project resets the grouping to None, while Height1 on a
        /// JERUSALEM project groups by height.
        /// </summary>
        private void ApplySavedGrouping()
        {
            switch (SelectedGrouping)
            {
                case ColumnName.None:
                    GroupingNone();
                    return;
                case ColumnName.Name:
                    GroupingName();
                    return;
                case ColumnName.StatusColumn:
                    GroupingStatus();
                    return;
                case ColumnName.AreaSF:
                    GroupingAreaSF();
                    return;
                case ColumnName.AreaPlan:
                    GroupingAreaPlan();
                    return;
                case ColumnName.BuildingNo:
                    GroupingBuildingNo();
                    return;
                case ColumnName.Number:
                    GroupingNumber();
                    return;
                case ColumnName.FloorName:
                    GroupingFloorName();
                    return;
                case ColumnName.CodeNew:
                    GroupingCodeNew();
                    return;
                case ColumnName.CodePrev:
                    GroupingCodePrev();
                    return;
                case ColumnName.CommonAreaByUser:
                    if (ActiveAreaSchema.Data.MuniType == MUNI_TYPE.COMMON || ActiveAreaSchema.Data.MuniType == MUNI_TYPE.COMMON_2)
                    {
                        GroupingCommonAreaByUser();
                        return;
                    }
                    break;
                case ColumnName.JerusalemAreaByUser:
                    if (ActiveAreaSchema.Data.MuniType == MUNI_TYPE.JERUSALEM)
                    {
                        GroupingJerusalemAreaByUser();
                        return;
                    }
                    break;
                case ColumnName.Asset:
                    if (ActiveAreaSchema.Data.MuniType == MUNI_TYPE.COMMON || ActiveAreaSchema.Data.MuniType == MUNI_TYPE.COMMON_2)
                    {
                        GroupingAsset();
                        return;
                    }
                    break;
                case ColumnName.Height1:
                    if (ActiveAreaSchema.Data.MuniType == MUNI_TYPE.JERUSALEM)
                    {
                        GroupingJerusalemHeight1();
                        return;
                    }
                    break;
                case ColumnName.Height2:
                    if (ActiveAreaSchema.Data.MuniType == MUNI_TYPE.JERUSALEM)
                    {
                        GroupingJerusalemHeight2();
                        return;
                    }
                    break;
                case ColumnName.AppartmentNum:
                    if (ActiveAreaSchema.Data.MuniType == MUNI_TYPE.JERUSALEM)
                    {
                        GroupingJerusalemAppartmentNumber();
                        return;
                    }
                    break;
                case ColumnName.AreaIdNum:
                    if (ActiveAreaSchema.Data.MuniType == MUNI_TYPE.TEL_AVIV)
                    {
                        GroupingTelAvivAreaIdNum();
                        return;
                    }
                    break;
                case ColumnName.Apartment:
                    if (ActiveAreaSchema.Data.MuniType == MUNI_TYPE.TEL_AVIV)
                    {
                        GroupingTelAvivApartment();
                        return;
                    }
                    break;
                case ColumnName.Height:
                    if (ActiveAreaSchema.Data.MuniType == MUNI_TYPE.TEL_AVIV)
                    {
                        GroupingTelAvivHeight();
                        return;
                    }
                    break;
                case ColumnName.Heter:
                    if (ActiveAreaSchema.Data.MuniType == MUNI_TYPE.TEL_AVIV)
                    {
                        GroupingTelAvivHeter();
                        return;
                    }
                    break;
                case ColumnName.BuildingName:
                    if (ActiveAreaSchema.Data.MuniType == MUNI_TYPE.JERUSALEM)
                    {
                        GroupingCommonJerusBuildingName();
                        return;
                    }
                    break;
                case ColumnName.CommonBuildingNumber:
                    if (ActiveAreaSchema.Data.MuniType == MUNI_TYPE.COMMON || ActiveAreaSchema.Data.MuniType == MUNI_TYPE.COMMON_2)
                    {
                        GroupingCommonBuildingNumber();
                        return;
                    }
                    break;
                case ColumnName.TelAvivBuildingNumber:
                    if (ActiveAreaSchema.Data.MuniType == MUNI_TYPE.TEL_AVIV)
                    {
                        GroupingTelAvivBuildingNumber();
                        return;
                    }
                    break;
            }
            SelectedGrouping = ColumnName.None;
        }
        /// <summary>
        /// If the page is being replaced by a notification or confirmation page, it returns early
        /// and the handlers stay attached, so the table keeps following the model while that page
        /// is shown. In every other case the document and selection handlers are detached.
        /// </summary>
        public override void PageUnloaded(object obj)
        {
            if (PageMngr.ActivePage is NotificationPage || PageMngr.ActivePage is ConfirmationPage)
            {
                return;
            }
            RevitRefresh(Items);
            RemoveEventHandlers();
        }
        /// <summary>
        /// Removing a delegate that is not subscribed does nothing in C#. That lets PageLoaded and
        /// PageReloaded call this unconditionally before subscribing again, which prevents
        /// duplicate handlers.
        /// </summary>
        private void RemoveEventHandlers()
        {
            _revitDataProvider.OnDocumentChanged -= OnAreaTableDocumentChanged;
            _revitDataProvider.OnSelectionChanged -= SelectionChanged;
        }
        /// <summary>
        /// Called from the finally blocks of both load paths, so each completed or failed load
        /// leaves exactly one subscription per event.
        /// </summary>
        private void AddEventHandlers()
        {
            _revitDataProvider.OnDocumentChanged += OnAreaTableDocumentChanged;
            _revitDataProvider.OnSelectionChanged += SelectionChanged;
        }
        /// <summary>
        /// Expects a two-element list: [0] the edited data and [1] a bool that enables renaming.
        /// The data is cast with as to the type matching each area, so it must be the data class of
        /// that municipality. If UsageTypeNew is null the method returns before saving anything. If
        /// both entries are null, nothing is copied, but the save and the row refresh still run.
        /// </summary>
        private async Task SaveAreaData(object a)
        {
            if (a is not List<object> values)
            {
                return;
            }
            bool isRename = false;
            try
            {
                if (!values.All(x => x == null))
                {
                    var data = values[0] as BaseAreaDataPM;
                    isRename = (bool)values[1];
                    if (data.UsageTypeNew == null)
                    {
                        return;
                    }
                    StatusManager.Info(ResourceEmbeddedSrv.Instance.GetResource("DOC_PAGE_MODEL_SAVING_DATA_MSG"));
                    // Copies the shared usage fields into every selected area, plus the fields
                    // specific to its runtime type. With renaming on, each area's Name becomes the
                    // new usage type's name; otherwise the existing name is kept.
                    for (int i = 0; i < SelectedAreas.Count; i++)
                    {
                        var area = SelectedAreas[i];
                        if (area is CommonAreaPM commonArea)
                        {
                            var commonData = data as CommonAreaDataPM;
                            commonArea.Data.UsageTypeNew = data.UsageTypeNew;
                            commonArea.Data.UsageTypePrev = data.UsageTypePrev;
                            commonArea.Name = isRename ? data.UsageTypeNew.Name : commonArea.Name;
                            commonArea.Data.AreaByUser = commonData.AreaByUser;
                            commonArea.Data.Asset = commonData.Asset;
                        }
                        else if (area is JerusalemAreaPM jerusalemArea)
                        {
                            var jerusalemData = data as JerusalemAreaDataPM;
                            jerusalemArea.Data.UsageTypeNew = data.UsageTypeNew;
                            jerusalemArea.Data.UsageTypePrev = data.UsageTypePrev;
                            jerusalemArea.Name = isRename ? data.UsageTypeNew.Name : jerusalemArea.Name;
                            jerusalemArea.Data.AreaByUser = jerusalemData.AreaByUser;
                            jerusalemArea.Data.Height_1 = jerusalemData.Height_1;
                            jerusalemArea.Data.Height_2 = jerusalemData.Height_2;
                            jerusalemArea.Data.ApartmentNum = jerusalemData.ApartmentNum;
                        }
                        else if (area is TelAvivAreaPM telAvivArea)
                        {
                            var telAvivData = data as TelAvivAreaDataPM;
                            telAvivArea.Data.UsageTypeNew = data.UsageTypeNew;
                            telAvivArea.Data.UsageTypePrev = data.UsageTypePrev;
                            telAvivArea.Name = isRename ? data.UsageTypeNew.Name : telAvivArea.Name;
                            telAvivArea.Data.AreaIdNum = telAvivData.AreaIdNum;
                            telAvivArea.Data.Apartment = telAvivData.Apartment;
                            telAvivArea.Data.Heter = telAvivData.Heter;
                            telAvivArea.Data.Height = telAvivData.Height;
                        }
                    }
                }
                // Saves all selected areas with the rename flag, then re-reads every row through
                // RevitRefreshItem, so Items shows what the service stored rather than the
                // in-memory copies.
                await _projectServise.SaveAreasData(SelectedAreas, isRename);
                for (int i = 0; i < Items.Count; i++)
                {
                    var item = Items[i];
                    RevitRefreshItem(item);
                }
                StatusManager.Info(ResourceEmbeddedSrv.Instance.GetResource("DOC_PAGE_MODEL_EDITED_ITEMS_MSG"));
            }
            catch (Exception e)
            {
                foreach (var area in SelectedAreas)
                {
                    area.IsVerified = false;
                }
                StatusManager.IsLoading = false;
                string text = e.Message;
                StatusManager.Error(text);
                var message = ExceptionMsg.GetMsg(e);
                LogSrv.Instance.Error(message);
                ChangeSelectedIsEditable(SelectedAreas);
            }
        }
        /// <summary>
        /// Uses the parent plan of the first selected area as the view to show on and passes the
        /// ids of every selected area, wherever they sit. Failures only set an error status and log
        /// the exception.
        /// </summary>
        public async Task ShowSelectedItems()
        {
            try
            {
                if (SelectedAreas?.Count == 0)
                {
                    return;
                }
                var areaPlanIdStub = SelectedAreas[0].Parent.Id;
                List<string> selectedIds = SelectedAreas.Select(x => x.Id).ToList();
                await _viewsManager.ShowElementsOnView(areaPlanIdStub, selectedIds);
            }
            catch (Exception e)
            {
                StatusManager.IsLoading = false;
                string text = ResourceEmbeddedSrv.Instance.GetResource("DOC_PAGE_MODEL_SHOW_ON_VIEW_ERR_MSG");
                StatusManager.Error(text);
                var message = ExceptionMsg.GetMsg(e);
                LogSrv.Instance.Error(message);
            }
        }
        /// <summary>
        /// Projects each row to an anonymous object, and ExcelImport reads the resulting cells back
        /// by position. For COMMON the columns are 0 AreaPlan, 1 Name, 2 Number, 3 BuildingNumber,
        /// 4 CodeNew, 5 CodePrev, 6 Area, 7 AreaByUser, 8 Asset and 9 Id. Id comes last in every
        /// branch because the import matches rows by their last cell.
        /// </summary>
        public void ExcelExport()
        {
            IEnumerable<object> itemsExport = null;
            switch (ActiveAreaSchema.Data.MuniType)
            {
                case MUNI_TYPE.COMMON:
                    itemsExport = Items
                    .Select(a => 
                    {
                        CommonAreaPM b = a as CommonAreaPM;
                        return new { AreaPlan = a.Parent?.Name, a.Name, a.Number, a.BuildingNumber, CodeNew = b.Data.UsageTypeNew?.Name, CodePrev = b.Data.UsageTypePrev?.Name, a.Area, b.Data.AreaByUser, b.Data.Asset, a.Id };
                    })
                    .ToArray();
                    break;
                case MUNI_TYPE.COMMON_2:
                    itemsExport = Items
                    .Select(a =>
                    {
                        Common2AreaPM b = a as Common2AreaPM;
                        return new { AreaPlan = a.Parent?.Name, a.Name, a.Number, a.BuildingNumber, CodeNew = b.Data.UsageTypeNew?.Name, CodePrev = b.Data.UsageTypePrev?.Name, a.Area, b.Data.AreaByUser, b.Data.Asset, a.Id };
                    })
                    .ToArray();
                    break;
                case MUNI_TYPE.JERUSALEM:
                    itemsExport = Items
                    .Select(a =>
                    {
                        JerusalemAreaPM b = a as JerusalemAreaPM;
                        return new { AreaPlan = a.Parent?.Name, a.Name, a.Number, a.BuildingName, CodeNew = b.Data.UsageTypeNew?.Name, CodePrev = b.Data.UsageTypePrev?.Name, a.Area, b.Data.AreaByUser, b.Data.Height_1, b.Data.Height_2, b.Data.ApartmentNum, a.Id };
                    })
                    .ToArray();
                    break;
                case MUNI_TYPE.TEL_AVIV:
                    itemsExport = Items
                    .Select(a =>
                    {
                        TelAvivAreaPM b = a as TelAvivAreaPM;
                        return new { AreaPlan = a.Parent?.Name, a.Name, a.Number, b.BuildingNumber, CodeNew = b.Data.UsageTypeNew?.Name, CodePrev = b.Data.UsageTypePrev?.Name, a.Area, a.AreaByUser, b.Height_1, b.Height_2, b.Data.AreaIdNum, a.Id };
                    })
                    .ToArray();
                    break;
            }
            
            // Suggests a file name that starts with the project name and an underscore.
            // ExcelImport later refuses paths that do not contain the project name.
            const string sheetName = "Report";
            string dirPath = _applicationDialogsService.ShowSaveFileDialog(sheetName, ActiveAreaSchema.Name + "_", ApplicationSettings.ExportSettings.ExportPath, ResourceEmbeddedSrv.Instance.GetResource("EXL_FILTER"));
            try
            {
                // Export errors appear on a notification page and in the log. The finally block
                // clears the loading flag whether or not the export succeeded.
                StatusManager.IsLoading = true;
                _excelExportService.ExportTable(itemsExport, dirPath, true);
            }
            catch (Exception ex)
            {
                string text = ex.Message;
                PageMngr.SetActivePage<NotificationPage>(text);
                LogSrv.Instance.Error(text);
            }
            finally
            {
                StatusManager.IsLoading = false;
            }
        }
        /// <summary>
        /// Reads a sheet back and applies the changed cells to matching areas. For each field the
        /// cell text is compared with the current value's text, and only differences are applied.
        /// The first bad code or number throws AAreaException, which stops the import before
        /// anything is saved. The finally block then re-reads every row, replacing any in-memory
        /// edits made to earlier rows.
        /// </summary>
        public async void ExcelImport()
        {
            try
            {
                string sheetName = "Report";
                string dirPath = _applicationDialogsService.ShowLoadFileDialog(sheetName, true, true, false, ApplicationSettings.ExportSettings.ExportPath, ResourceEmbeddedSrv.Instance.GetResource("EXL_FILTER"));
                if (string.IsNullOrEmpty(dirPath))
                {
                    return;
                }
                // Refuses a file whose path does not contain the project name. This ties imports
                // to files exported from the same project and reports it as info, not as an error.
                if (!dirPath.Contains(ActiveAreaSchema.Name))
                {
                    StatusManager.Info(ResourceEmbeddedSrv.Instance.GetResource("DOC_PAGE_MODEL_BAD_FILE_IMPORT_ERR_MSG"));
                    return;
                }
                RevitRefresh(Items);
                // When renaming by type is on, a changed new-usage code also renames the area, and
                // the same flag is passed to SaveAreasData.
                bool defName = _applicationSettingsService.ApplicationSettings.BehavioursSettings.IsRenameAreaByType;
                List<BaseAreaPM> editedItems = new List<BaseAreaPM>();
                var data = _excelExportService.ImportTable(dirPath);
                for (int i = 0; i < data.Count; i++)
                {
                    List<object> element = data[i];
                    // The last cell is the area Id written by ExcelExport. Rows whose Id matches
                    // no current row are skipped without an error.
                    string id = element.Last().ToString();
                    BaseAreaPM item = Items.FirstOrDefault(x => x.Id == id);
                    if (item != null)
                    {
                        string usageCodeNew = element[4]?.ToString() ?? "";
                        string usageCodeOld = element[5]?.ToString() ?? "";
                        switch (item)
                        {
                            case CommonAreaPM commonItem:
                                bool commonEditItem = false;
                                string areaByUserCommon = element[7]?.ToString() ?? "";
                                string assetCommon = element[8]?.ToString() ?? "";
                                if (usageCodeNew != commonItem.Data.UsageTypeNew.Name)
                                {
                                    if (Codes_1.FirstOrDefault(x => usageCodeNew == x.Name) == null)
                                    {
                                        // The reported row is i + 2, which turns the zero-based
                                        // data index into a sheet row after one header row, so
                                        // data[0] is reported as row 2.
                                        throw new AAreaException($"{ResourceEmbeddedSrv.Instance.GetResource("DOC_PAGE_MODEL_BAD_CODE_UPDATE_ERR_MSG")}{usageCodeNew}{ResourceEmbeddedSrv.Instance.GetResource("DOC_PAGE_MODEL_BAD_CODE_UPDATE_ERR_MSG2")}{i + 2}");
                                    }
                                    // The fallback after ?? cannot apply here, because a missing
                                    // code has already thrown just above.
                                    commonItem.Data.UsageTypeNew = Codes_1.FirstOrDefault(x => usageCodeNew == x.Name) ?? commonItem.Data.UsageTypeNew;
                                    if (defName)
                                    {
                                        commonItem.Name = commonItem.Data.UsageTypeNew.Name;
                                    }
                                    commonEditItem = true;
                                }
                                if (usageCodeOld != commonItem.Data.UsageTypePrev.Name)
                                {
                                    if (Codes_2.FirstOrDefault(x => usageCodeOld == x.Name) == null)
                                    {
                                        throw new AAreaException($"{ResourceEmbeddedSrv.Instance.GetResource("DOC_PAGE_MODEL_BAD_CODE_UPDATE_ERR_MSG3")}'{usageCodeOld}{ResourceEmbeddedSrv.Instance.GetResource("DOC_PAGE_MODEL_BAD_CODE_UPDATE_ERR_MSG2")}'{i + 2}");
                                    }
                                    commonItem.Data.UsageTypePrev = Codes_2.FirstOrDefault(x => usageCodeOld == x.Name) ?? commonItem.Data.UsageTypePrev;
                                    commonEditItem = true;
                                }

                                // The comparison is on text: the stored double's ToString against
                                // the cell. A cell reading "12.50" differs from a stored 12.5, so
                                // it is parsed and stored and counts as an edit even though the
                                // number is equal. An empty cell fails TryParse and throws
                                // whenever the stored value prints as anything else.
                                if (areaByUserCommon != commonItem.Data.AreaByUser.ToString())
                                {
                                    double tmp = 0;
                                    if (double.TryParse(areaByUserCommon, out tmp))
                                    {
                                        commonItem.Data.AreaByUser = tmp;
                                        commonEditItem = true;
                                    }
                                    else
                                    {
                                        throw new AAreaException($"{ResourceEmbeddedSrv.Instance.GetResource("DOC_PAGE_MODEL_BAD_AREA_MANUAL_UPDATE_ERR_MSG")}'{areaByUserCommon}{ResourceEmbeddedSrv.Instance.GetResource("DOC_PAGE_MODEL_BAD_CODE_UPDATE_ERR_MSG2")}'{i + 2}");
                                    }
                                }

                                // Asset is plain text and is copied as it is, so an empty cell
                                // clears an existing asset.
                                if (assetCommon != commonItem.Data.Asset)
                                {
                                    commonItem.Data.Asset = assetCommon;
                                    commonEditItem = true;
                                }

                                if (commonEditItem)
                                {
                                    editedItems.Add(commonItem);
                                }
                                break;
                            case JerusalemAreaPM jerusalemItem:
                                bool jerusalemEditItem = false;
                                // Jerusalem rows read cells 7 to 10 as manual area, first height,
                                // second height and apartment number, matching the order
                                // ExcelExport writes for JERUSALEM.
                                string areaByUserJerusalem = element[7]?.ToString() ?? "";
                                string height_1Jerusalem = element[8]?.ToString() ?? "";
                                string height_2Jerusalem = element[9]?.ToString() ?? "";
                                string apartNumJerusalem = element[10]?.ToString() ?? "";
                                if (usageCodeNew != jerusalemItem.Data.UsageTypeNew.Name)
                                {
                                    if (Codes_1.FirstOrDefault(x => usageCodeNew == x.Name) == null)
                                    {
                                        throw new AAreaException($"{ResourceEmbeddedSrv.Instance.GetResource("DOC_PAGE_MODEL_BAD_CODE_UPDATE_ERR_MSG")}" + usageCodeNew + $"{ResourceEmbeddedSrv.Instance.GetResource("DOC_PAGE_MODEL_BAD_CODE_UPDATE_ERR_MSG2")}" + $"" + (i + 2));
                                    }
                                    jerusalemItem.Data.UsageTypeNew = Codes_1.FirstOrDefault(x => usageCodeNew == x.Name) ?? jerusalemItem.Data.UsageTypeNew;
                                    if (defName)
                                    {
                                        jerusalemItem.Name = jerusalemItem.Data.UsageTypeNew.Name;
                                    }
                                    jerusalemEditItem = true;
                                }
                                if (usageCodeOld != jerusalemItem.Data.UsageTypePrev.Name)
                                {
                                    if (Codes_2.FirstOrDefault(x => usageCodeOld == x.Name) == null)
                                    {
                                        throw new AAreaException($"{ResourceEmbeddedSrv.Instance.GetResource("DOC_PAGE_MODEL_BAD_CODE_UPDATE_ERR_MSG3")}" + usageCodeOld + $"{ResourceEmbeddedSrv.Instance.GetResource("DOC_PAGE_MODEL_BAD_CODE_UPDATE_ERR_MSG2")}" + $"" + (i + 2));
                                    }
                                    jerusalemItem.Data.UsageTypePrev = Codes_2.FirstOrDefault(x => usageCodeOld == x.Name) ?? jerusalemItem.Data.UsageTypePrev;
                                    jerusalemEditItem = true;
                                }
                                if (areaByUserJerusalem != jerusalemItem.Data.AreaByUser.ToString())
                                {
                                    double tmp = 0;
                                    if (double.TryParse(areaByUserJerusalem, out tmp))
                                    {
                                        jerusalemItem.Data.AreaByUser = tmp;
                                        jerusalemEditItem = true;
                                    }
                                    else
                                    {
                                        throw new AAreaException($"{ResourceEmbeddedSrv.Instance.GetResource("DOC_PAGE_MODEL_BAD_AREA_MANUAL_UPDATE_ERR_MSG")}" + areaByUserJerusalem + $"{ResourceEmbeddedSrv.Instance.GetResource("DOC_PAGE_MODEL_BAD_CODE_UPDATE_ERR_MSG2")}" + $"" + (i + 2));
                                    }
                                }
                                // The heights follow the same text-compare-then-parse rule as the
                                // manual area, so formatting differences alone count as edits, and
                                // a non-numeric or blank cell aborts the import.
                                if (height_1Jerusalem != jerusalemItem.Data.Height_1.ToString())
                                {
                                    double tmp = 0;
                                    if (double.TryParse(height_1Jerusalem, out tmp))
                                    {
                                        jerusalemItem.Data.Height_1 = tmp;
                                        jerusalemEditItem = true;
                                    }
                                    else
                                    {
                                        throw new AAreaException($"{ResourceEmbeddedSrv.Instance.GetResource("DOC_PAGE_MODEL_BAD_AREA_HEIGHT_1_UPDATE_ERR_MSG")}" + height_1Jerusalem + $"{ResourceEmbeddedSrv.Instance.GetResource("DOC_PAGE_MODEL_BAD_CODE_UPDATE_ERR_MSG2")}" + $"" + (i + 2));
                                    }
                                }
                                if (height_2Jerusalem != jerusalemItem.Data.Height_2.ToString())
                                {
                                    double tmp = 0;
                                    if (double.TryParse(height_2Jerusalem, out tmp))
                                    {
                                        jerusalemItem.Data.Height_2 = tmp;
                                        jerusalemEditItem = true;
                                    }
                                    else
                                    {
                                        throw new AAreaException($"{ResourceEmbeddedSrv.Instance.GetResource("DOC_PAGE_MODEL_BAD_AREA_HEIGHT_2_UPDATE_ERR_MSG")}" + height_2Jerusalem + $"{ResourceEmbeddedSrv.Instance.GetResource("DOC_PAGE_MODEL_BAD_CODE_UPDATE_ERR_MSG2")}" + $"" + (i + 2));
                                    }
                                }
                                // The apartment number is text and is taken from the cell as it
                                // is, so an empty cell clears it.
                                if (apartNumJerusalem != jerusalemItem.Data.ApartmentNum)
                                {
                                    jerusalemItem.Data.ApartmentNum = apartNumJerusalem;
                                    jerusalemEditItem = true;
                                }

                                if (jerusalemEditItem)
                                {
                                    editedItems.Add(jerusalemItem);
                                }
                                break;
                            case TelAvivAreaPM telAvivAreaItem:
                                bool telAvivEditItem = false;
                                // Tel Aviv rows read cells 7 to 10 as area id number, apartment,
                                // heter and height. The numeric fields are parsed, and the text
                                // fields are copied directly.
                                string areaIdNumTelAviv = element[7]?.ToString() ?? "";
                                string apartTelAviv = element[8]?.ToString() ?? "";
                                string heterTelAviv = element[9]?.ToString() ?? "";
                                string heightTelAviv = element[10]?.ToString() ?? "";
                                if (usageCodeNew != telAvivAreaItem.Data.UsageTypeNew.Name)
                                {
                                    if (Codes_1.FirstOrDefault(x => usageCodeNew == x.Name) == null)
                                    {
                                        throw new AAreaException($"{ResourceEmbeddedSrv.Instance.GetResource("DOC_PAGE_MODEL_BAD_CODE_UPDATE_ERR_MSG")}" + usageCodeNew + $"{ResourceEmbeddedSrv.Instance.GetResource("DOC_PAGE_MODEL_BAD_CODE_UPDATE_ERR_MSG2")}" + $"" + (i + 2));
                                    }
                                    telAvivAreaItem.Data.UsageTypeNew = Codes_1.FirstOrDefault(x => usageCodeNew == x.Name) ?? telAvivAreaItem.Data.UsageTypeNew;
                                    if (defName)
                                    {
                                        telAvivAreaItem.Name = telAvivAreaItem.Data.UsageTypeNew.Name;
                                    }
                                    telAvivEditItem = true;
                                }
                                if (usageCodeOld != telAvivAreaItem.Data.UsageTypePrev.Name)
                                {
                                    if (Codes_2.FirstOrDefault(x => usageCodeOld == x.Name) == null)
                                    {
                                        throw new AAreaException($"{ResourceEmbeddedSrv.Instance.GetResource("DOC_PAGE_MODEL_BAD_CODE_UPDATE_ERR_MSG3")}" + usageCodeOld + $"{ResourceEmbeddedSrv.Instance.GetResource("DOC_PAGE_MODEL_BAD_CODE_UPDATE_ERR_MSG2")}" + $"" + (i + 2));
                                    }
                                    telAvivAreaItem.Data.UsageTypePrev = Codes_2.FirstOrDefault(x => usageCodeOld == x.Name) ?? telAvivAreaItem.Data.UsageTypePrev;
                                    telAvivEditItem = true;
                                }
                                if (areaIdNumTelAviv != telAvivAreaItem.Data.AreaIdNum.ToString())
                                {
                                    double tmp = 0;
                                    if (double.TryParse(areaIdNumTelAviv, out tmp))
                                    {
                                        telAvivAreaItem.Data.AreaIdNum = tmp;
                                        telAvivEditItem = true;
                                    }
                                    else
                                    {
                                        throw new AAreaException($"{ResourceEmbeddedSrv.Instance.GetResource("DOC_PAGE_MODEL_BAD_AREA_ID_NUM_UPDATE_ERR_MSG")}" + areaIdNumTelAviv + $"{ResourceEmbeddedSrv.Instance.GetResource("DOC_PAGE_MODEL_BAD_CODE_UPDATE_ERR_MSG2")}" + $"" + (i + 2));
                                    }
                                }
                                if (apartTelAviv != telAvivAreaItem.Data.Apartment)
                                {
                                    telAvivAreaItem.Data.Apartment = apartTelAviv;
                                    telAvivEditItem = true;
                                }
                                if (heterTelAviv != telAvivAreaItem.Data.Heter)
                                {
                                    telAvivAreaItem.Data.Heter = heterTelAviv;
                                    telAvivEditItem = true;
                                }
                                if (heightTelAviv != telAvivAreaItem.Data.Height.ToString())
                                {
                                    double tmp = 0;
                                    if (double.TryParse(heightTelAviv, out tmp))
                                    {
                                        telAvivAreaItem.Data.Height = tmp;
                                        telAvivEditItem = true;
                                    }
                                    else
                                    {
                                        throw new AAreaException($"{ResourceEmbeddedSrv.Instance.GetResource("DOC_PAGE_MODEL_BAD_AREA_HEIGHT_UPDATE_ERR_MSG")}" + heightTelAviv + $"{ResourceEmbeddedSrv.Instance.GetResource("DOC_PAGE_MODEL_BAD_CODE_UPDATE_ERR_MSG2")}" + $"" + (i + 2));
                                    }
                                }

                                if (telAvivEditItem)
                                {
                                    editedItems.Add(telAvivAreaItem);
                                }
                                break;
                        }
                    }

                }

                // Nothing is saved when no row differs. Only the edited areas are passed to
                // SaveAreasData, not the whole table.
                if (editedItems.Count == 0)
                {
                    StatusManager.Info(ResourceEmbeddedSrv.Instance.GetResource("DOC_PAGE_MODEL_NO_CHANGES_MSG"));
                    return;
                }
                await _projectServise.SaveAreasData(editedItems, defName);

                StatusManager.Info(ResourceEmbeddedSrv.Instance.GetResource("DOC_PAGE_MODEL_EDITED_ITEMS_MSG") ?? "");
            }
            catch (AAreaException ex)
            {
                string text = "DOC_PAGE_MODEL_BAD_UPDATING_DATA" + ex.Message;
                StatusManager.Error(text);
                PageMngr.SetActivePage<NotificationPage>(text);
                string message = ExceptionMsg.GetMsg(ex);
                LogSrv.Instance.Error(message);
            }
            catch (Exception ex)
            {
                string text = "DOC_PAGE_MODEL_BAD_EXCEL_FILE_MSG";
                StatusManager.Error(text);
                PageMngr.SetActivePage<NotificationPage>(text);
                string message = ExceptionMsg.GetMsg(ex);
                LogSrv.Instance.Error(message);
            }
            finally
            {
                // Runs after success and failure alike. Every row is replaced with a fresh copy
                // from the service, so edits left unsaved by an aborted import do not stay on
                // screen.
                for (int i = 0; i < Items.Count; i++)
                {
                    var item = Items[i];
                    RevitRefreshItem(item);
                }
                ChangeSelectedIsEditable(Items);
            }
        }
        /// <summary>
        /// Flips the first DataGrid inside the given page between right-to-left and left-to-right.
        /// Any argument that is not a Page, or a page without a grid, is ignored.
        /// </summary>
        private void ChangeTextDirection(object a)
        {
            if (a is not System.Windows.Controls.Page page)
            {
                return;
            }
            if (page.FindChild<System.Windows.Controls.DataGrid>() is not System.Windows.Controls.DataGrid dataGrid)
            {
                return;
            }
            dataGrid.FlowDirection = dataGrid.FlowDirection == FlowDirection.RightToLeft ? FlowDirection.LeftToRight : FlowDirection.RightToLeft;
        }
        private void ChangeSelectedIsEditable(ObservableCollection<BaseAreaPM> items)
        {
        }
        private void SetRowColors(BaseAreaPM item)
        {
        }
        /// <summary>
        /// Replaces a row with a freshly read object in both Items and its plan's Children, at the
        /// same positions, so grouping and order stay put. A null result from the service removes
        /// the row from both lists instead. Validation runs on the new object only when automatic
        /// checking is on.
        /// </summary>
        private void RevitRefreshItem(BaseAreaPM item)
        {
            if (item == null)
            {
                return;
            }
            var parent = item.Parent as BaseAreaPlanPM;
            int itemIndex = Items.IndexOf(item);
            int parentPlanChildIndex = parent.Children.IndexOf(item);
            BaseAreaPM refreshItem = _projectServise.UpdateAreaById(item.ElementId, parent);
            if (refreshItem == null)
            {
                parent.Children?.Remove(Items[itemIndex]);
                Items.RemoveAt(itemIndex);
                return;
            }
            if (itemIndex != -1)
            {
                Items[itemIndex] = refreshItem;
            }
            if (parentPlanChildIndex != -1)
            {
                parent.Children[parentPlanChildIndex] = refreshItem;
            }
            if (ApplicationSettings.BehavioursSettings.IsAutomaticCheck)
            {
                refreshItem.Validation();
            }
            SetRowColors(refreshItem);
            return;
        }
        private void RevitRefresh(ObservableCollection<BaseAreaPM> items)
        {
        }
        /// <summary>
        /// Applies whatever column SelectedGrouping names, with no municipality check, and resets
        /// unknown values to None with grouping cleared. It then stores the display name, which
        /// also recomputes IsGrouping.
        /// </summary>
        private void ApplyGroupBy()
        {
            switch (SelectedGrouping)
            {
                case ColumnName.None:
                    GroupingNone();
                    break;
                case ColumnName.StatusColumn:
                    GroupingStatus();
                    break;
                case ColumnName.AreaPlan:
                    GroupingAreaPlan();
                    break;
                case ColumnName.Name:
                    GroupingName();
                    break;
                case ColumnName.Number:
                    GroupingNumber();
                    break;
                case ColumnName.BuildingNo:
                    GroupingBuildingNo();
                    break;
                case ColumnName.FloorName:
                    GroupingFloorName();
                    break;
                case ColumnName.CodeNew:
                    GroupingCodeNew();
                    break;
                case ColumnName.CodePrev:
                    GroupingCodePrev();
                    break;
                case ColumnName.AreaSF:
                    GroupingAreaSF();
                    break;
                case ColumnName.CommonBuildingNumber:
                    GroupingCommonBuildingNumber();
                    break;
                case ColumnName.CommonAreaByUser:
                    GroupingCommonAreaByUser();
                    break;
                case ColumnName.Asset:
                    GroupingAsset();
                    break;
                case ColumnName.BuildingName:
                    GroupingCommonJerusBuildingName();
                    break;
                case ColumnName.JerusalemAreaByUser:
                    GroupingJerusalemAreaByUser();
                    break;
                case ColumnName.Height1:
                    GroupingJerusalemHeight1();
                    break;
                case ColumnName.Height2:
                    GroupingJerusalemHeight2();
                    break;
                case ColumnName.AppartmentNum:
                    GroupingJerusalemAppartmentNumber();
                    break;
                case ColumnName.TelAvivBuildingNumber:
                    GroupingTelAvivBuildingNumber();
                    break;
                case ColumnName.AreaIdNum:
                    GroupingTelAvivAreaIdNum();
                    break;
                case ColumnName.Apartment:
                    GroupingTelAvivApartment();
                    break;
                case ColumnName.Heter:
                    GroupingTelAvivHeter();
                    break;
                case ColumnName.Height:
                    GroupingTelAvivHeight();
                    break;
                default:
                    SelectedGrouping = ColumnName.None;
                    GroupingNone();
                    break;
            }
            SelectedGroupingName = SelectedGrouping.GetText();
        }
        #region Filtering
        /// <summary>
        /// Builds the value checklist from the rows visible now, so values already hidden by the
        /// search or by other column filters do not appear. DistinctBy keeps one checkbox per value
        /// text. It then listens to row property changes, refreshes the select-all flag and
        /// switches the panel to value selection.
        /// </summary>
        private void NextColumn()
        {
            if (ItemsView != null && ItemsView.Cast<object>().Any())
            {
                FilterByColumnNameItems = new ObservableCollection<CheckBoxItem>(ItemsView.Cast<object>().Cast<BaseAreaPM>().Select(
                    u => new CheckBoxItem()
                    {
                        Name = u.GetPropByName(SelectedFiltering)
                    }).DistinctBy(a=>a.Name).ToList());
            }
            foreach (var item in Items)
            {
                item.PropertyChanged += OnIsCheckedChanging;
            }
            UpdateIsAllValueFilterSelected();
            IsFilterContent1 = false;
        }
        /// <summary>
        /// Sets every value checkbox to the given state. The IsAllFilterValueSelected setter
        /// triggers this, including when that flag is assigned in code.
        /// </summary>
        private void FilterByValueSelectAll(bool value)
        {
            foreach (var item in FilterByColumnNameItems)
            {
                item.IsChecked = value;
            }
        }
        /// <summary>
        /// Assigning through the property runs its setter, so this also pushes the computed state
        /// onto every value checkbox.
        /// </summary>
        private void UpdateIsAllValueFilterSelected()
        {
            IsAllFilterValueSelected = Items.All(i => i.IsChecked);
        }
        /// <summary>
        /// Re-evaluates the select-all flag when a row reports a change under that property's name.
        /// </summary>
        private void OnIsCheckedChanging(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsAllFilterValueSelected))
            {
                UpdateIsAllValueFilterSelected();
            }
        }
        /// <summary>
        /// Stores the checked values for SelectedFiltering, replacing any earlier list for that
        /// column, so applying the same column twice keeps only the latest choice. After the view
        /// refresh it updates the active-filter flag and names and resets the column to None for
        /// the next round.
        /// </summary>
        private void ApplyFilterBy()
        {
            List<string> SelectedFilterValues = FilterByColumnNameItems.Where(c => c.IsChecked).Select(c => c.Name).ToList();
            if (SelectedFilterColumns.ContainsKey(SelectedFiltering))
            {
                SelectedFilterColumns[SelectedFiltering] = SelectedFilterValues;
            }
            else
            {
                SelectedFilterColumns.Add(SelectedFiltering, SelectedFilterValues);
            }
            IsFilterContent1 = true;
            ItemsView.Refresh();
            IsFilteringByColumn = SelectedFilterColumns.Count > 0;
            SelectedFilterColumnColl = new ObservableCollection<string>(SelectedFilterColumns.Keys.Select(k=>k.GetText()).ToList());
            SelectedFiltering = ColumnName.None;
        }
        /// <summary>
        /// Maps the display text back to a column. Removing a column that is not stored changes
        /// nothing, but the view is still refreshed and the names rebuilt.
        /// </summary>
        private void RemoveFilterColumn(string parameter)
        {
            ColumnName column = parameter.GetColumn();
            if (SelectedFilterColumns.ContainsKey(column))
            {
                SelectedFilterColumns.Remove(column);
            }         
            ItemsView.Refresh();
            IsFilteringByColumn = SelectedFilterColumns.Count > 0;
            SelectedFilterColumnColl = new ObservableCollection<string>(SelectedFilterColumns.Keys.Select(k => k.GetText()).ToList());
        }
        #endregion
        #region Grouping 
        /// <summary>
        /// Clearing the descriptions shows the rows flat, without group headers.
        /// </summary>
        private void GroupingNone()
        {
            ItemsView.GroupDescriptions.Clear();
        }
        /// <summary>
        /// Each helper passes a property path and a guard, and SetGroupingProperty acts only when
        /// SelectedGrouping is the column that helper stands for.
        /// </summary>
        private void GroupingStatus()
        {
            SetGroupingProperty(nameof(BaseAreaPM.StatusColumn), SelectedGrouping == ColumnName.StatusColumn);
        }
        private void GroupingAreaSF()
        {
            SetGroupingProperty(nameof(BaseAreaPM.Area), SelectedGrouping == ColumnName.AreaSF);
        }
        private void GroupingAreaPlan()
        {
            // AreaPlan and FloorName both group by the parent's Name, so they give the same
            // groups.
            SetGroupingProperty(nameof(BaseAreaPM.Parent) + ".Name", SelectedGrouping == ColumnName.AreaPlan);
        }
        private void GroupingName()
        {
            SetGroupingProperty(nameof(BaseAreaPM.Name), SelectedGrouping == ColumnName.Name);
        }
        private void GroupingNumber()
        {
            SetGroupingProperty(nameof(BaseAreaPM.Number), SelectedGrouping == ColumnName.Number);
        }
        private void GroupingBuildingNo()
        {
            SetGroupingProperty(nameof(BaseAreaPM.BuildingNumber), SelectedGrouping == ColumnName.BuildingNo);
        }
        private void GroupingFloorName()
        {
            SetGroupingProperty(nameof(BaseAreaPM.Parent) + ".Name", SelectedGrouping == ColumnName.FloorName);
        }
        private void GroupingCodeNew()
        {
            // nameof gives only the last identifier, so the group path here is "UsageTypeNew"
            // looked up on the row object itself, not "Data.UsageTypeNew". The same holds for
            // every nameof(X.Data.Y) path below.
            SetGroupingProperty(nameof(CommonAreaPM.Data.UsageTypeNew), SelectedGrouping == ColumnName.CodeNew);
        }
        private void GroupingCodePrev()
        {
            SetGroupingProperty(nameof(CommonAreaPM.Data.UsageTypePrev), SelectedGrouping == ColumnName.CodePrev);
        }
        private void GroupingCommonAreaByUser()
        {
            SetGroupingProperty(nameof(CommonAreaPM.Data.AreaByUser), SelectedGrouping == ColumnName.CommonAreaByUser);
        }
        private void GroupingJerusalemAreaByUser()
        {
            SetGroupingProperty(nameof(JerusalemAreaPM.Data.AreaByUser), SelectedGrouping == ColumnName.JerusalemAreaByUser);
        }
        private void GroupingAsset()
        {
            SetGroupingProperty(nameof(CommonAreaPM.Data.Asset), SelectedGrouping == ColumnName.Asset);
        }
        private void GroupingJerusalemHeight1()
        {
            SetGroupingProperty(nameof(JerusalemAreaPM.Data.Height_1), SelectedGrouping == ColumnName.Height1);
        }
        private void GroupingJerusalemHeight2()
        {
            SetGroupingProperty(nameof(JerusalemAreaPM.Data.Height_2), SelectedGrouping == ColumnName.Height2);
        }
        private void GroupingJerusalemAppartmentNumber()
        {
            SetGroupingProperty(nameof(JerusalemAreaPM.Data.ApartmentNum), SelectedGrouping == ColumnName.AppartmentNum);
        }
        private void GroupingTelAvivAreaIdNum()
        {
            SetGroupingProperty(nameof(TelAvivAreaPM.Data.AreaIdNum), SelectedGrouping == ColumnName.AreaIdNum);
        }
        private void GroupingTelAvivApartment()
        {
            SetGroupingProperty(nameof(TelAvivAreaPM.Data.Apartment), SelectedGrouping == ColumnName.Apartment);
        }
        private void GroupingTelAvivHeight()
        {
            SetGroupingProperty(nameof(TelAvivAreaPM.Data.Height), SelectedGrouping == ColumnName.Height);
        }
        private void GroupingTelAvivHeter()
        {
            SetGroupingProperty(nameof(TelAvivAreaPM.Data.Heter), SelectedGrouping == ColumnName.Heter);
        }
        private void GroupingCommonJerusBuildingName()
        {
            SetGroupingProperty(nameof(BaseAreaPM.BuildingName), SelectedGrouping == ColumnName.BuildingName);
        }
        private void GroupingCommonBuildingNumber()
        {
            SetGroupingProperty(nameof(BaseAreaPM.BuildingNumber), SelectedGrouping == ColumnName.CommonBuildingNumber);
        }
        private void GroupingTelAvivBuildingNumber()
        {
            SetGroupingProperty(nameof(BaseAreaPM.BuildingNumber), SelectedGrouping == ColumnName.TelAvivBuildingNumber);
        }
        /// <summary>
        /// Only one group level at a time: existing descriptions are cleared before the new one is
        /// added. A false condition leaves the current grouping untouched.
        /// </summary>
        private void SetGroupingProperty(string propertyName, bool condition)
        {
            if (condition)
            {
                ItemsView.GroupDescriptions.Clear();
                ItemsView.GroupDescriptions.Add(new PropertyGroupDescription(propertyName));
            }
        }
        #endregion
        /// <summary>
        /// Validates every row, not only the visible ones, after clearing the service's warning
        /// marks and saving the current settings. It then recomputes the totals from the visible
        /// rows and updates the status line. Exceptions are only logged, and the loading flag is
        /// cleared in every case.
        /// </summary>
        private void CheckProject()
        {
            StatusManager.IsLoading = true;
            if (Items == null)
            {
                StatusManager.IsLoading = false;
                return;
            }
            try
            {
                RevitRefresh(Items);
                _projectServise.ClearWarningMarks();
                _applicationSettingsService.Save(ApplicationSettings.ToData());
                for (int i = 0; i < Items.Count; i++)
                {
                    Items[i].Validation();
                }
                CalculateTotal();
                TitleCheck();
            }
            catch (Exception e)
            {
                LogSrv.Instance.Error(e.Message);
            }
            finally
            {
                StatusManager.IsLoading = false;
                ChangeSelectedIsEditable(Items);
            }

        }
        /// <summary>
        /// Reads the rows that pass the current filter. For example, if rows of 10 and 20 are
        /// visible and the second is unverified, TotalArea is 30 and ErrorItemsCount is 1.
        /// </summary>
        private void CalculateTotal()
        {
            var items = ItemsView.Cast<BaseAreaPM>().ToList();
            TotalArea = items.Sum(x => x.Area);
            ErrorItemsCount = items.Count(x => !x.IsVerified);
        }
        /// <summary>
        /// The guard stops only when some selected entry is null. All returns true for an empty
        /// collection, so an empty selection still opens the window with no areas.
        /// </summary>
        private void EditAreas()
        {
            try
            {
                bool IsEditListEmpty = !SelectedAreas.All(x => x != null);
                if (IsEditListEmpty)
                {
                    return;
                }
                // A copy of the selection is passed, so later selection changes do not alter which
                // areas the window edits or which refresh on close.
                var areas = new ObservableCollection<BaseAreaPM>(SelectedAreas.Cast<BaseAreaPM>());
                var window = (System.Windows.Window)_applicationDialogsService.ShowWindow<AreaSettingsWindow>(null, null, areas);
                // When the window closes, each passed area refreshes itself.
                window.Closing += (sender, arg) => areas.ToList().ForEach(a => a.RefreshItem());
            }
            catch (Exception ex)
            {
                StatusManager.IsService = false;
                LogSrv.Instance.Error(ex.Message);
            }
        }
        #endregion
        #region Grouping Methods
        /// <summary>
        /// Resets the column to None and applies it again, which clears the groups and sets the
        /// displayed name.
        /// </summary>
        private void RemoveGroupBy()
        {
            SelectedGrouping = ColumnName.None;
            ApplyGroupBy();
        }
        /// <summary>
        /// Does nothing while the main dockable pane is hidden or automatic update is off, so model
        /// edits made in those states appear only after a later load. Otherwise the changed ids are
        /// turned into strings and processed as added, then modified, then deleted, and the view is
        /// refreshed once at the end. Errors go to the status line, a notification page and the
        /// log.
        /// </summary>
        public async void OnAreaTableDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            if (!DockablePaneService.Instance.Get<MainPanel>().IsShown())
            {
                return;
            }
            
            if (!ApplicationSettings.BehavioursSettings.IsAutomaticUpdate)
            {
                return;
            }
            try
            {
                var addedElementsList = e.GetAddedElementIds().Select(x => x.ToString()).ToList();
                var modifiedElementsList = e.GetModifiedElementIds().Select(x => x.ToString()).ToList();
                var deletedElementsList = e.GetDeletedElementIds().Select(x => x.ToString()).ToList();

                AddedElementSet(addedElementsList);
                await ModifiedElementSet(modifiedElementsList);
                await DeletedElementSet(deletedElementsList);
                ItemsView.Refresh();
            }
            catch (Exception ex)
            {
                StatusManager.IsLoading = false;
                StatusManager.Error(ex.Message);
                string message = ExceptionMsg.GetMsg(ex);
                PageMngr.SetActivePage<NotificationPage>(message);
                LogSrv.Instance.Error(message);
            }
        }
        /// <summary>
        /// Looks each id up in the project tree and skips ids not found. A changed project node
        /// triggers a full reload and abandons the remaining ids. A changed plan is rebuilt through
        /// ModifiedAreaPlanUpdate, and a changed area refreshes every row with that ElementId. If
        /// automatic update reads false at any check, the method returns and the remaining ids are
        /// dropped.
        /// </summary>
        async Task ModifiedElementSet(List<string> elementIds)
        {
            foreach (var elementId in elementIds)
            {
                BasePM modyfiedElement = InheritanceHelper.FindElementByElementId(ActiveAreaSchema, elementId);
                if (modyfiedElement is null)
                {
                    continue;
                }
                if (modyfiedElement is ProjectPM)
                {
                    if (!ApplicationSettings.BehavioursSettings.IsAutomaticUpdate)
                    {
                        return;
                    }
                    await PageReloaded();
                    return;
                }
                if (modyfiedElement is BaseAreaPlanPM)
                {
                    if (!ApplicationSettings.BehavioursSettings.IsAutomaticUpdate)
                    {
                        return;
                    }
                    await ModifiedAreaPlanUpdate(modyfiedElement);
                    continue;
                }
                if (modyfiedElement is BaseAreaPM)
                {
                    if (!ApplicationSettings.BehavioursSettings.IsAutomaticUpdate)
                    {
                        return;
                    }
                    var modyfiedElements = Items.Where(x => x.ElementId == elementId).ToList();
                    for (int i = 0; i < modyfiedElements.Count; i++)
                    {
                        var item = modyfiedElements[i];
                        RevitRefreshItem(item);
                    }
                    continue;
                }

            }
        }
        /// <summary>
        /// Swaps the plan node in its parent for a freshly read one and removes rows of that plan
        /// whose ids are gone. It then walks the new plan's areas in order: existing rows are
        /// replaced in place, and new ones are inserted after the last row already matched. For
        /// example, with Items [A, B, C] and a new plan [A, X, B], C is removed, A stays at 0, X
        /// goes in at 1 and B stays at 2.
        /// </summary>
        private async Task ModifiedAreaPlanUpdate(BasePM modyfiedElement)
        {
            var parent = modyfiedElement.Parent;
            int sheetElementIndex = parent.Children.IndexOf(modyfiedElement);
            if (sheetElementIndex == -1)
            {
                return;
            }
            var updatedAreaPlan = await _projectServise.UpdateAreaPlanById(modyfiedElement.ElementId, ActiveAreaSchema, modyfiedElement.Parent, false);
            parent.Children[sheetElementIndex] = updatedAreaPlan;
            var actualIds = updatedAreaPlan.Children.OfType<BaseAreaPM>().Select(x => x.Id).ToHashSet();
            foreach (var item in Items.Where(item =>
                !actualIds.Contains(item.Id) &&
                item.Parent.Id == updatedAreaPlan.Id)
                .ToList())
            {
                Items.Remove(item);
            }
            // Starts at 0, so a new area that comes before any existing one in the plan is
            // inserted at the very top of Items.
            int lastAddedIndex = 0;
            foreach (BasePM child in updatedAreaPlan.Children)
            {
                if (child is BaseAreaPM areaItem)
                {
                    if (ApplicationSettings.BehavioursSettings.IsAutomaticCheck)
                    {
                        areaItem.Validation();
                    }
                    var indexOf = Items.IndexOf(Items.FirstOrDefault(x => x.Id == areaItem.Id));
                    if (indexOf != -1)
                    {
                        lastAddedIndex = indexOf + 1;
                        Items[indexOf] = areaItem;
                    }
                    else
                    {
                        Items.Insert(lastAddedIndex, areaItem);
                        lastAddedIndex++;
                    }
                    SetRowColors(areaItem);
                }
            }
        }
        /// <summary>
        /// For each added id, the service reports whether it is an area and returns a parent id,
        /// which is matched against each plan's LevelId. Every plan on that level gets a freshly
        /// read area object. The plan's Children is replaced with a re-sorted collection, but the
        /// row is appended to the end of Items, so the table order follows sort keys again only
        /// after a full load.
        /// </summary>
        private void AddedElementSet(List<string> elementIds)
        {
            foreach (var elementId in elementIds)
            {
                var parentId = string.Empty;
                if (_projectServise.IsAreaExist(elementId, out parentId))
                {
                    if (!ApplicationSettings.BehavioursSettings.IsAutomaticUpdate)
                    {
                        return;
                    }
                    foreach (BaseAreaPlanPM parent in InheritanceHelper.GetAllChildren<BaseAreaPlanPM>(ActiveAreaSchema).Where(x => x.LevelId == parentId).ToList())
                    {
                        BaseAreaPM newAreaItem = _projectServise.UpdateAreaById(elementId, parent);
                        if (newAreaItem == null)
                        {
                            continue;
                        }
                        parent.Children.Add(newAreaItem);
                        parent.Children = new ObservableCollection<BasePM>(parent.Children.OrderBy(x => x.GetSortKey()));
                        Items.Add(newAreaItem);
                        SetRowColors(newAreaItem);
                        if (ApplicationSettings.BehavioursSettings.IsAutomaticCheck)
                        {
                            newAreaItem.Validation();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Deleted ids still resolve, because they are looked up in this page's own tree before it
        /// is trimmed. A deleted project clears the rows and reloads. A deleted plan removes its
        /// area rows, and a deleted area removes its row. In both of those cases the node is then
        /// detached from its parent's Children.
        /// </summary>
        private async Task DeletedElementSet(List<string> elementIds)
        {
            foreach (var elementId in elementIds)
            {
                BasePM modyfiedElement = InheritanceHelper.FindElementByElementId(ActiveAreaSchema, elementId);
                if (modyfiedElement == null)
                {
                    continue;
                }

                if (modyfiedElement is ProjectPM)
                {
                    Items.Clear();
                    await PageReloaded();
                    return;
                }

                if (modyfiedElement is BaseAreaPlanPM)
                {
                    foreach (var child in (modyfiedElement as BaseAreaPlanPM).Children)
                    {
                        if (child is BaseAreaPM item)
                        {
                            Items.Remove(item);
                        }
                    }
                }

                if (modyfiedElement is BaseAreaPM item1)
                {
                    Items.Remove(item1);
                }

                modyfiedElement.Parent.Children?.Remove(modyfiedElement);
            }
        }
        #endregion
        /// <summary>
        /// The three view handlers below keep TotalArea and ErrorItemsCount in step with the
        /// visible rows whenever the view's contents or current item change.
        /// </summary>
        private void OnItemsViewCollectionChanged(object s, System.Collections.Specialized.NotifyCollectionChangedEventArgs a)
        {
            CalculateTotal();
        }
        private void OnItemsViewCurrentChanged(object s, EventArgs a)
        {
            CalculateTotal();
        }
        private void ApplyFilter_CurrentChanged(object s, EventArgs a)
        {
            CalculateTotal();
        }
        #endregion
        /// <summary>
        /// The sender carries the selected unique ids as a List&lt;string&gt;. When nothing is
        /// selected, or nothing selected is a row here, the selection and row marks are cleared.
        /// Otherwise every row mark is cleared, then every tree element with one of those ids is
        /// marked, which can include non-row elements, and SelectedAreas is set to the matching
        /// rows.
        /// </summary>
        private void SelectionChanged(object s, EventArgs a)
        {
            var selectedElementsUniqueIds = s as List<string>;
            if (selectedElementsUniqueIds.Count == 0)
            {
                SelectedAreas = new ObservableCollection<BaseAreaPM>();
                ClearSelectedMarks(Items);
                return;
            }
            var selectedAreas = Items.Where(x => selectedElementsUniqueIds.Any(y => y == x.Id)).ToList();
            if (selectedAreas.Count == 0)
            {
                SelectedAreas = new ObservableCollection<BaseAreaPM>();
                ClearSelectedMarks(Items);
                return;
            }
            ClearSelectedMarks(Items);
            SetSelectedMarks(selectedElementsUniqueIds);
            SelectedAreas = new ObservableCollection<BaseAreaPM>(selectedAreas);
        }
        /// <summary>
        /// Resets IsSelected on every row, skipping null entries. Only rows are reset here; other
        /// tree elements keep their flags.
        /// </summary>
        private void ClearSelectedMarks(ObservableCollection<BaseAreaPM> items)
        {
            foreach (var item in items)
            {
                if (item == null)
                {
                    continue;
                }
                item.IsSelected = false;
                if (item.Children == null)
                {
                    continue;
                }
            }
        }
        /// <summary>
        /// Marks every element in the project tree found for each id, since FindElementsByUniqueId
        /// can return more than one.
        /// </summary>
        private void SetSelectedMarks(List<string> selectedElementsUniqueIds)
        {
            foreach (var id in selectedElementsUniqueIds)
            {
                var elements = InheritanceHelper.FindElementsByUniqueId(ActiveAreaSchema, id);
                foreach (BasePM element in elements)
                {
                    if (element == null)
                    {
                        continue;
                    }
                    element.IsSelected = true;
                }
            }
        }
        /// <summary>
        /// A row passes only if both tests pass: the search text matches at least one of the listed
        /// columns, and every active column filter accepts the row. Non-area objects are always
        /// hidden. For example, a row that matches the search by its number but whose Name is
        /// outside an active Name filter is hidden.
        /// </summary>
        private bool ApplyFilter(object a)
        {
            var x = a as BaseAreaPM;
            if (x == null)
            {
                return false;
            }
            // A fast path: with no search text and no column filters, every area row is shown
            // without any per-column checks.
            if (string.IsNullOrEmpty(SearchQuery) && SelectedFilterColumns.Count == 0)
            {
                return true;
            }
            if (!string.IsNullOrEmpty(SearchQuery))
            {
                if (!x.IsMatchFilterByText(ColumnName.AreaPlan, SearchQuery) &&
                !x.IsMatchFilterByText(ColumnName.Name, SearchQuery) &&
                !x.IsMatchFilterByText(ColumnName.Number, SearchQuery) &&
                !x.IsMatchFilterByText(ColumnName.BuildingNo, SearchQuery) &&
                !x.IsMatchFilterByText(ColumnName.CodeNew, SearchQuery) &&
                !x.IsMatchFilterByText(ColumnName.CodePrev, SearchQuery) &&
                !x.IsMatchFilterByText(ColumnName.AreaSF, SearchQuery) &&
                !x.IsMatchFilterByText(ColumnName.Name, SearchQuery) &&
                !x.IsMatchFilterByText(ColumnName.Asset, SearchQuery) &&
                !x.IsMatchFilterByText(ColumnName.JerusalemAreaByUser, SearchQuery) &&
                !x.IsMatchFilterByText(ColumnName.Height1, SearchQuery) &&
                !x.IsMatchFilterByText(ColumnName.Height2, SearchQuery) &&
                !x.IsMatchFilterByText(ColumnName.AppartmentNum, SearchQuery) &&
                !x.IsMatchFilterByText(ColumnName.AreaIdNum, SearchQuery) &&
                !x.IsMatchFilterByText(ColumnName.Apartment, SearchQuery) &&
                !x.IsMatchFilterByText(ColumnName.Heter, SearchQuery) &&
                !x.IsMatchFilterByText(ColumnName.Height, SearchQuery))
                {
                    return false;
                }
            }
            if (SelectedFilterColumns.Count > 0)
            {
                foreach (var filterColumn in SelectedFilterColumns)
                {
                    if (!x.IsMatchFilterByColumn(filterColumn.Key, filterColumn.Value))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Compares the row Id with the unique ids Revit reports as selected. PageLoad uses this
        /// for the first selection only, and later changes arrive through SelectionChanged.
        /// </summary>
        private bool IsSelectedInRevit(BaseAreaPM x)
        {
            return _revitDataProvider.SelectedElementsUniqueIds.Any(y => y == x.Id);
        }
    }
}

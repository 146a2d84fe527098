/*
 * Backs an area-plan properties page that edits one main plan, AreaPlan, and applies the edits to
 * every plan in SelectedAreaPlans. PageLoaded copies the main plan's stored values into text and
 * flag properties, lists its sibling plans, and picks a building only when all selected plans
 * share one. The IDataErrorInfo indexer checks fields as they change and keeps IsVerified current.
 * The add and remove commands move plans into or out of AreaPlan's Children as virtual plans and
 * journal each move; PageClosing reverses those moves unless Save ran. Save writes the fields into
 * each plan's Data and persists them in one transaction group.
 */
using Autodesk.Revit.DB;

using CommunityToolkit.Mvvm.Input;

using MahApps.Metro.Controls;

using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using FENLARIA.BL.BuisinessServices;
using FENLARIA.DL.Helpers;
using FENLARIA.DL.RevitAccess.Helpers;
using FENLARIA.Exceptions;
using FENLARIA.PL.Helpers;
using FENLARIA.PL.Models;
using FENLARIA.PL.Pages;
using FENLARIA.PL.ViewModels;
using FENLARIA.PL.Windows;
using FENLARIA.SL;
using FENLARIA.Utils;

using static System.Net.Mime.MediaTypeNames;


namespace FENLARIA.PL.DocPaneViewModels
{
    /// <summary>
    /// Implementing IDataErrorInfo lets bindings that validate data errors ask the indexer below
    /// for a message on each bound property.
    /// </summary>
    public class AreaPlanSettingsViewModel : BasePageViewModel, IDataErrorInfo
    {
        /// <summary>
        /// Injected through the constructor: the project service persists plan data, the settings
        /// service supplies behaviour settings, the dialogs service opens the add window, and the
        /// validator checks floor names.
        /// </summary>
        private readonly IProjectService _projectService;
        private readonly IApplicationSettingsService _applicationSettingsService;
        private readonly IApplicationDialogsService _applicationDialogsService;
        private readonly IRevitNamingValidator _revitNamingValidator;

        /// <summary>
        /// _addedPlans holds real plans moved under AreaPlan as virtual during this page session,
        /// and _removedPlans holds plans that were virtual before and were moved out.
        /// UndoAddRemoveVirtualPlans reverses both lists and PageClosing empties them.
        /// </summary>
        private List<BaseAreaPlanPM> _addedPlans = new List<BaseAreaPlanPM>();
        private List<BaseAreaPlanPM> _removedPlans = new List<BaseAreaPlanPM>();

        #region Resources
        /// <summary>
        /// Each localized label below is looked up again on every read. The property's own name,
        /// taken through nameof, is the resource key, so renaming a property changes the key it
        /// asks for.
        /// </summary>
        public string PROJ_SETTINGS_PROJ_PICK_POINT_ON_CANVAS_ACTIVE_PANEL { get => ResourceEmbeddedSrv.Instance.GetResource(nameof(PROJ_SETTINGS_PROJ_PICK_POINT_ON_CANVAS_ACTIVE_PANEL)); }
        public string PROJ_SETTINGS_PROJ_BTN_PICK_NOW { get => ResourceEmbeddedSrv.Instance.GetResource(nameof(PROJ_SETTINGS_PROJ_BTN_PICK_NOW)); }

        public string BASE_AREA_PLAN_PROP_CTRL_BOX_HEADER { get => ResourceEmbeddedSrv.Instance.GetResource(nameof(BASE_AREA_PLAN_PROP_CTRL_BOX_HEADER)); }
        public string BASE_AREA_PLAN_PROP_CTRL_TEXT_FLOOR_NAME { get => ResourceEmbeddedSrv.Instance.GetResource(nameof(BASE_AREA_PLAN_PROP_CTRL_TEXT_FLOOR_NAME)); }
        public string BASE_AREA_PLAN_PROP_CTRL_TEXT_ELEVATION { get => ResourceEmbeddedSrv.Instance.GetResource(nameof(BASE_AREA_PLAN_PROP_CTRL_TEXT_ELEVATION)); }

        public string COMMON_AREA_PLAN_PROP_CTRL_BOX_HEADER_COMMON_TYPE_PROPS { get => ResourceEmbeddedSrv.Instance.GetResource(nameof(COMMON_AREA_PLAN_PROP_CTRL_BOX_HEADER_COMMON_TYPE_PROPS)); }
        public string COMMON_AREA_PLAN_PROP_CTRL_TEXT_BUILD_NUM { get => ResourceEmbeddedSrv.Instance.GetResource(nameof(COMMON_AREA_PLAN_PROP_CTRL_TEXT_BUILD_NUM)); }
        public string COMMON_AREA_PLAN_PROP_CTRL_TEXT_LVL_UNDERGROUND { get => ResourceEmbeddedSrv.Instance.GetResource(nameof(COMMON_AREA_PLAN_PROP_CTRL_TEXT_LVL_UNDERGROUND)); }

        public string JERUSALEM_AREA_PLAN_PROP_CTRL_BOX_HEADER_TYPE_PROPS { get => ResourceEmbeddedSrv.Instance.GetResource(nameof(JERUSALEM_AREA_PLAN_PROP_CTRL_BOX_HEADER_TYPE_PROPS)); }
        public string EXPORT_SETTINGS_CTRL_TEXT_BUILD_NAME { get => ResourceEmbeddedSrv.Instance.GetResource(nameof(EXPORT_SETTINGS_CTRL_TEXT_BUILD_NAME)); }
        public string EXPORT_SETTINGS_CTRL_FLOOR_NUM { get => ResourceEmbeddedSrv.Instance.GetResource(nameof(EXPORT_SETTINGS_CTRL_FLOOR_NUM)); }
        public string EXPORT_SETTINGS_CTRL_AREA_UNDERGROUND { get => ResourceEmbeddedSrv.Instance.GetResource(nameof(EXPORT_SETTINGS_CTRL_AREA_UNDERGROUND)); }

        public string TELAVIV_AREA_PLAN_PROP_CTRL_BOX_HEADER_PROPS { get => ResourceEmbeddedSrv.Instance.GetResource(nameof(TELAVIV_AREA_PLAN_PROP_CTRL_BOX_HEADER_PROPS)); }
        public string TELAVIV_AREA_PLAN_PROP_CTRL_NEXT_BUILD_NUMBER { get => ResourceEmbeddedSrv.Instance.GetResource(nameof(TELAVIV_AREA_PLAN_PROP_CTRL_NEXT_BUILD_NUMBER)); }
        public string TELAVIV_AREA_PLAN_PROP_CTRL_NEXT_HEIGHT { get => ResourceEmbeddedSrv.Instance.GetResource(nameof(TELAVIV_AREA_PLAN_PROP_CTRL_NEXT_HEIGHT)); }
        public string TELAVIV_AREA_PLAN_PROP_CTRL_NEXT_HEIGHT_ABS { get => ResourceEmbeddedSrv.Instance.GetResource(nameof(TELAVIV_AREA_PLAN_PROP_CTRL_NEXT_HEIGHT_ABS)); }
        public string TELAVIV_AREA_PLAN_PROP_CTRL_NEXT_COORD_X { get => ResourceEmbeddedSrv.Instance.GetResource(nameof(TELAVIV_AREA_PLAN_PROP_CTRL_NEXT_COORD_X)); }
        public string TELAVIV_AREA_PLAN_PROP_CTRL_NEXT_COORD_Y { get => ResourceEmbeddedSrv.Instance.GetResource(nameof(TELAVIV_AREA_PLAN_PROP_CTRL_NEXT_COORD_Y)); }

        public string VIRTUAL_AREA_PLAN_BOX_HEADER_TEXT_VIRTUAL_PLANS { get => ResourceEmbeddedSrv.Instance.GetResource(nameof(VIRTUAL_AREA_PLAN_BOX_HEADER_TEXT_VIRTUAL_PLANS)); }
        public string BTN_CHECK_ALL { get => ResourceEmbeddedSrv.Instance.GetResource(nameof(BTN_CHECK_ALL)); }
        public string BTN_UNCHECK_ALL { get => ResourceEmbeddedSrv.Instance.GetResource(nameof(BTN_UNCHECK_ALL)); }
        public string VIRTUAL_AREA_PLAN_DATAGRID_HEADER_NAME { get => ResourceEmbeddedSrv.Instance.GetResource(nameof(VIRTUAL_AREA_PLAN_DATAGRID_HEADER_NAME)); }
        public string VIRTUAL_AREA_PLAN_DATAGRID_HEADER_ELEVATION { get => ResourceEmbeddedSrv.Instance.GetResource(nameof(VIRTUAL_AREA_PLAN_DATAGRID_HEADER_ELEVATION)); }

        public string BTN_OK { get => ResourceEmbeddedSrv.Instance.GetResource(nameof(BTN_OK)); }
        public string BTN_CANCEL { get => ResourceEmbeddedSrv.Instance.GetResource(nameof(BTN_CANCEL)); }
        public string AREA_PLAN_SETTINGS_BOX_HEADER_TYPICAL_FLOORS { get => ResourceEmbeddedSrv.Instance.GetResource(nameof(AREA_PLAN_SETTINGS_BOX_HEADER_TYPICAL_FLOORS)); }
        public string AREA_PLAN_SETTINGS_BTN_TOOLTIP_ADD_VIRTUAL_AREA_PLAN { get => ResourceEmbeddedSrv.Instance.GetResource(nameof(AREA_PLAN_SETTINGS_BTN_TOOLTIP_ADD_VIRTUAL_AREA_PLAN)); }
        public string AREA_PLAN_SETTINGS_BTN_TOOLTIP_REMOVE_VIRTUAL_AREA_PLAN { get => ResourceEmbeddedSrv.Instance.GetResource(nameof(AREA_PLAN_SETTINGS_BTN_TOOLTIP_REMOVE_VIRTUAL_AREA_PLAN)); }

        public string AREA_PLAN_SETTINGS_DATAGRID_HEADER_NAME { get => ResourceEmbeddedSrv.Instance.GetResource(nameof(AREA_PLAN_SETTINGS_DATAGRID_HEADER_NAME)); }
        public string AREA_PLAN_SETTINGS_DATAGRID_HEADER_ELEVATION { get => ResourceEmbeddedSrv.Instance.GetResource(nameof(AREA_PLAN_SETTINGS_DATAGRID_HEADER_ELEVATION)); }

        public string WATERMARK_PLEASE_FILL { get => ResourceEmbeddedSrv.Instance.GetResource(nameof(WATERMARK_PLEASE_FILL)); }

        public string AREA_PLAN_SETTINGS_TEXT_BUILDING { get => ResourceEmbeddedSrv.Instance.GetResource(nameof(AREA_PLAN_SETTINGS_TEXT_BUILDING)); }

        public string AREA_PLAN_SETTINGS_COLUMN_HEADER_AREA_PLAN { get => ResourceEmbeddedSrv.Instance.GetResource(nameof(AREA_PLAN_SETTINGS_COLUMN_HEADER_AREA_PLAN)); }
        public string AREA_PLAN_SETTINGS_COLUMN_HEADER_ELEVATION { get => ResourceEmbeddedSrv.Instance.GetResource(nameof(AREA_PLAN_SETTINGS_COLUMN_HEADER_ELEVATION)); }

        /// <summary>
        /// Set to true in the finally block of Save. PageClosing reads it to decide whether to undo
        /// the virtual-plan moves, then resets it to false.
        /// </summary>
        private bool _isSaved = false;
        public bool IsSaved
        {
            get => _isSaved;
            set
            {
                this.SetProperty(ref _isSaved, value, (nameof(IsSaved)));
                OnPropertyChanged(nameof(IsSaved));
            }
        }


        #region Add Plans
        /// <summary>
        /// Built in SetTitle from Title with a typical-floor suffix appended.
        /// </summary>
        private string _addPlansTitle;
        public string AddPlansTitle
        {
            get => _addPlansTitle;
            set
            {
                this.SetProperty(ref _addPlansTitle, value, (nameof(AddPlansTitle)));
                OnPropertyChanged(nameof(AddPlansTitle));
            }
        }
        #endregion


        #endregion

        #region MAIN PROPERTIES

        /// <summary>
        /// The three Is...Visible flags depend only on the runtime type of this value, so the
        /// setter raises them too. VirtualAreaPlans is not raised here; the commands that change
        /// Children refresh it.
        /// </summary>
        private BaseAreaPlanPM _areaPlan;
        public BaseAreaPlanPM AreaPlan
        {
            get => _areaPlan;
            set
            {
                this.SetProperty(ref _areaPlan, value, (nameof(AreaPlan)));
                OnPropertyChanged(nameof(AreaPlan));
                OnPropertyChanged(nameof(IsCommonVisible));
                OnPropertyChanged(nameof(IsJerusalemVisible));
                OnPropertyChanged(nameof(IsTelAvivVisible));
            }
        }

        /// <summary>
        /// LoadConcernedPlans fills this with the sibling plans of the selection. RealAreaPlans is
        /// computed from it, so the setter announces that property as well.
        /// </summary>
        private ObservableCollection<BaseAreaPlanPM> _areaPlans;
        public ObservableCollection<BaseAreaPlanPM> AreaPlans
        {
            get => _areaPlans;
            set
            {
                this.SetProperty(ref _areaPlans, value, (nameof(AreaPlans)));
                OnPropertyChanged(nameof(AreaPlans));
                OnPropertyChanged(nameof(VirtualAreaPlans));
                OnPropertyChanged(nameof(RealAreaPlans));
            }
        }

        /// <summary>
        /// GetCommonVariables takes this from the parent project's data. IsBuildingEnabled depends
        /// on it, but GetCommonVariables raises that property rather than this setter.
        /// </summary>
        private ObservableCollection<BuildingPM> _buildings;
        public ObservableCollection<BuildingPM> Buildings
        {
            get => _buildings;
            set
            {
                this.SetProperty(ref _buildings, value, (nameof(Buildings)));
                OnPropertyChanged(nameof(Buildings));
            }
        }

        /// <summary>
        /// Null when the selected plans span several buildings. On save, its Number, Id and Name
        /// become the plans' building fields, and RealAreaPlans offers only plans whose Building
        /// equals its Id.
        /// </summary>
        private BuildingPM _selectedBuilding;
        public BuildingPM SelectedBuilding
        {
            get => _selectedBuilding;
            set
            {
                this.SetProperty(ref _selectedBuilding, value, (nameof(SelectedBuilding)));
                OnPropertyChanged(nameof(SelectedBuilding));
            }
        }

        /// <summary>
        /// Builds a new collection from the area-plan children of AreaPlan on every read, so the
        /// list changes on screen only when a command raises PropertyChanged for it. A null
        /// AreaPlan yields an empty list. The items are the plan objects themselves, so IsChecked
        /// set on them persists across reads.
        /// </summary>
        public ObservableCollection<BaseAreaPlanPM> VirtualAreaPlans
        {
            get => new ObservableCollection<BaseAreaPlanPM>(AreaPlan?.Children.Where(x => x is BaseAreaPlanPM).Cast<BaseAreaPlanPM>() ?? Enumerable.Empty<BaseAreaPlanPM>());
        }

        /// <summary>
        /// Offers the plans that can become virtual: from AreaPlans it keeps those that are not
        /// virtual, whose Building equals SelectedBuilding's Id, and that have no virtual area-plan
        /// child of their own. Example: with SelectedBuilding Id "B1", a non-virtual "B1" plan with
        /// no virtual children is listed and a "B2" plan is not. With no SelectedBuilding, only
        /// plans whose Building is null match. Like VirtualAreaPlans, it is rebuilt on each read.
        /// </summary>
        public ObservableCollection<BaseAreaPlanPM> RealAreaPlans
        {
            get => new ObservableCollection<BaseAreaPlanPM>(AreaPlans?.Where(x => !x.IsVirtual && x.Building == SelectedBuilding?.Id).Where(x => !x.Children.Any(p => p is BaseAreaPlanPM && (p as BaseAreaPlanPM).IsVirtual)) ?? Enumerable.Empty<BaseAreaPlanPM>());
        }

        /// <summary>
        /// These type tests choose which property box is shown. A plan of a derived type also
        /// passes its base type's test.
        /// </summary>
        public bool IsCommonVisible
        {
            get => AreaPlan is CommonAreaPlanPM;
        }

        public bool IsJerusalemVisible
        {
            get => AreaPlan is JerusalemAreaPlanPM;
        }

        public bool IsTelAvivVisible
        {
            get => AreaPlan is TelAvivAreaPlanPM;
        }

        /// <summary>
        /// When Buildings is null, the lifted comparison null &gt; 0 is false, so the building
        /// choice stays disabled.
        /// </summary>
        public bool IsBuildingEnabled
        {
            get => Buildings?.Count > 0;
        }

        #endregion

        #region COMMON PROPERTIES

        /// <summary>
        /// These defaults are shown before loading. GetCommonVariables overwrites only FloorName
        /// and the fields of the loaded plan's type, so the other fields keep these values or
        /// earlier ones.
        /// </summary>
        private string _floorName = "Area_Plan";
        public string FloorName
        {
            get => _floorName;
            set
            {
                this.SetProperty(ref _floorName, value, (nameof(FloorName)));
                OnPropertyChanged(nameof(FloorName));
            }
        }

        private bool _isUnderGround = false;
        public bool IsUnderGround
        {
            get => _isUnderGround;
            set
            {
                this.SetProperty(ref _isUnderGround, value, (nameof(IsUnderGround)));
                OnPropertyChanged(nameof(IsUnderGround));
            }
        }

        #endregion

        #region SPECIFIC PROPERTIES

        public string _buildingNum = "01";
        public string BuildingNum
        {
            get => _buildingNum;
            set
            {
                this.SetProperty(ref _buildingNum, value, (nameof(BuildingNum)));
                OnPropertyChanged(nameof(BuildingNum));
            }
        }

        private string _floorNum = "1";
        public string FloorNum
        {
            get => _floorNum;
            set
            {
                this.SetProperty(ref _floorNum, value, (nameof(FloorNum)));
                OnPropertyChanged(nameof(FloorNum));
            }
        }

        private string _buildingName = "Building_1";
        public string BuildingName
        {
            get => _buildingName;
            set
            {
                this.SetProperty(ref _buildingName, value, (nameof(BuildingName)));
                OnPropertyChanged(nameof(BuildingName));
            }
        }

        /// <summary>
        /// Heights and coordinates are held as text so the indexer can reject unparsable input.
        /// UpdateAreaDataFromView converts them with double.Parse when saving.
        /// </summary>
        private string _height = "0";
        public string Height
        {
            get => _height;
            set
            {
                this.SetProperty(ref _height, value, (nameof(Height)));
                OnPropertyChanged(nameof(Height));
            }
        }

        private string _heightABS= "0";
        public string HeightABS
        {
            get => _heightABS;
            set
            {
                this.SetProperty(ref _heightABS, value, (nameof(HeightABS)));
                OnPropertyChanged(nameof(HeightABS));
            }
        }

        private string _coordinateX = "0";
        public string CoordinateX
        {
            get => _coordinateX;
            set
            {
                this.SetProperty(ref _coordinateX, value, (nameof(CoordinateX)));
                OnPropertyChanged(nameof(CoordinateX));
            }
        }

        private string _coordinateY = "0";
        public string CoordinateY
        {
            get => _coordinateY;
            set
            {
                this.SetProperty(ref _coordinateY, value, (nameof(CoordinateY)));
                OnPropertyChanged(nameof(CoordinateY));
            }
        }

        #endregion

        #region COMMANDS

        /// <summary>
        /// Each command is created once in the constructor. The object parameter is the window,
        /// plan or list key passed from the view, and each handler below tests it.
        /// </summary>
        public ICommand SaveAndReturnCommand { get; private set; }
        public ICommand OpenAddVirtualPlanCommand { get; private set; }
        public ICommand AddVirtualPlanCommand { get; private set; }
        public ICommand RemoveVirtualPlanCommand { get; private set; }
        public ICommand CheckAllCommand { get; private set; }
        public ICommand UncheckAllCommand { get; private set; }
        public ICommand PickPointCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        public event EventHandler AllValidationOptionsUnchecked;

        private ObservableCollection<ValidationOptionPM> _validationOptions;

        #endregion

        /// <summary>
        /// The object-level error is always empty; every message comes from the per-property
        /// indexer.
        /// </summary>
        public string Error => string.Empty;

        /// <summary>
        /// Returns the message for the one property being validated and also updates IsVerified for
        /// the whole form. A failing check on FloorName, Height, HeightABS, CoordinateX or
        /// CoordinateY sets IsVerified to false and returns at once. Otherwise SpecificVerification
        /// recomputes IsVerified from every field the plan type uses, so a valid edit can still
        /// leave IsVerified false when another field is bad.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if(columnName == nameof(FloorName))
                {
                    if(!_revitNamingValidator.IsValidRevitName(FloorName, out string errorMessage))
                    {
                        IsVerified = false;
                        return errorMessage;
                    }
                }

                // double.TryParse without a culture argument uses the current culture, so which
                // separator counts as the decimal point depends on the system settings.
                if (columnName == nameof(Height))
                {
                    if (!double.TryParse(Height, out double result))
                    {
                        IsVerified = false;
                        return ResourceEmbeddedSrv.Instance.GetResource("area_plan_error_invalid_height");
                    }
                }

                if(columnName == nameof(HeightABS))
                {
                    if (!double.TryParse(HeightABS, out double result))
                    {
                        IsVerified = false;
                        return ResourceEmbeddedSrv.Instance.GetResource("area_plan_error_invalid_height");
                    }
                }

                if (columnName == nameof(CoordinateX))
                {
                    if (!double.TryParse(CoordinateX, out double result))
                    {
                        IsVerified = false;
                        return ResourceEmbeddedSrv.Instance.GetResource("area_plan_error_invalid_height");
                    }
                }

                if (columnName == nameof(CoordinateY))
                {
                    if (!double.TryParse(CoordinateY, out double result))
                    {
                        IsVerified = false;
                        return ResourceEmbeddedSrv.Instance.GetResource("area_plan_error_invalid_height");
                    }
                }

                // Reached only when the named column passed its own check or is not one of the
                // checked columns.
                SpecificVerification();
                return string.Empty;
            }
        }

        /// <summary>
        /// Chooses the check by the runtime type of AreaPlan. When AreaPlan is null or of another
        /// type, IsVerified keeps its previous value.
        /// </summary>
        private void SpecificVerification()
        {
            if (AreaPlan is CommonAreaPlanPM)
            {
                IsVerified = CommonVerification();
            }
            else if(AreaPlan is JerusalemAreaPlanPM)
            {
                IsVerified = JerusalemVerification();
            }
            else if(AreaPlan is TelAvivAreaPlanPM)
            {
                IsVerified = TelAvivVerification();
            }
        }

        /// <summary>
        /// Returns whether FloorName passes the Revit naming check.
        /// </summary>
        private bool CommonVerification()
        {
            int.TryParse(BuildingNum, out var _);

            return _revitNamingValidator.IsValidRevitName(FloorName, out var _);
        }

        /// <summary>
        /// Returns whether FloorName passes the Revit naming check.
        /// </summary>
        private bool JerusalemVerification()
        {
            var _ = string.IsNullOrWhiteSpace(BuildingName);

            return _revitNamingValidator.IsValidRevitName(FloorName, out var _);

        }

        /// <summary>
        /// Valid only if FloorName passes the naming check and all four numeric fields parse as
        /// double. For example, Height "3.2" with CoordinateX "abc" gives false.
        /// </summary>
        private bool TelAvivVerification()
        {

            int.TryParse(BuildingNum, out var _);

            var isValidRevitName = _revitNamingValidator.IsValidRevitName(FloorName, out var _);
            var isValidHeight = double.TryParse(Height, out var _);
            var isValidHeightAbs = double.TryParse(HeightABS, out var _);
            var isValidCoordinateX = double.TryParse(CoordinateX, out var _);
            var isValidCoordinateY = double.TryParse(CoordinateY, out var _);

            return isValidRevitName && isValidHeight && isValidHeightAbs && isValidCoordinateX && isValidCoordinateY;
        }

        /// <summary>
        /// Wires the command handlers and subscribes to SelectedAreaPlans, which must already be
        /// non-null here because handlers are attached to it.
        /// </summary>
        public AreaPlanSettingsViewModel(
            IProjectService projectService,
            IApplicationSettingsService applicationSettingsService,
            IApplicationDialogsService applicationDialogsService,
            IRevitNamingValidator revitNamingValidator
            )
        {
            _projectService = projectService;
            _applicationSettingsService = applicationSettingsService;
            _applicationDialogsService = applicationDialogsService;
            _revitNamingValidator = revitNamingValidator;

            SaveAndReturnCommand = new AsyncRelayCommand<object>(Save);
            OpenAddVirtualPlanCommand = new RelayCommand<object>(OpenAddVirtualPlan);
            AddVirtualPlanCommand = new RelayCommand<object>(AddVirtualPlan);
            RemoveVirtualPlanCommand = new RelayCommand<object>(RemoveVirtualPlan);
            CheckAllCommand = new RelayCommand<object>(CheckAll);
            UncheckAllCommand = new RelayCommand<object>(UncheckAll);
            PickPointCommand = new RelayCommand(PickPoint);
            // Closes the window passed as the parameter; any other parameter does nothing. Because
            // IsSaved stays false, the add and remove moves are reversed if PageClosing runs
            // afterwards.
            CancelCommand = new RelayCommand<object>(a => (a as Window)?.Close());

            // A change in the selection can change which plan type and building apply, so the
            // dependent properties are raised again. The four handlers stay attached for the life
            // of this view model.
            SelectedAreaPlans.CollectionChanged += (s, a) => OnPropertyChanged(nameof(IsCommonVisible));
            SelectedAreaPlans.CollectionChanged += (s, a) => OnPropertyChanged(nameof(IsJerusalemVisible));
            SelectedAreaPlans.CollectionChanged += (s, a) => OnPropertyChanged(nameof(IsTelAvivVisible));
            SelectedAreaPlans.CollectionChanged += (s, a) => OnPropertyChanged(nameof(SelectedBuilding));
        }

        /// <summary>
        /// Loads the plan's values into the fields, then builds the title. With a null or unlisted
        /// AreaPlan, SetTitle throws and the exception leaves this method.
        /// </summary>
        public override void PageLoaded(object obj)
        {
            IsInitializing = true;
            GetCommonVariables();
            SetTitle();
            IsInitializing = false;
        }

        /// <summary>
        /// Without a save, the add and remove moves made in this session are reversed. The journals
        /// and IsSaved are then reset so the next opening starts from empty journals.
        /// </summary>
        public override void PageClosing(object obj)
        {
            if(!IsSaved)
            {
                UndoAddRemoveVirtualPlans();
            }

            _addedPlans.Clear();
            _removedPlans.Clear();
            IsSaved = false;
        }

        /// <summary>
        /// Appends the municipality type, written as the MUNI_TYPE enum name, to the base title.
        /// The switch arms are tried in order, so Common2AreaPlanPM is tested before
        /// CommonAreaPlanPM, and a null or unlisted plan reaches the throwing arm.
        /// </summary>
        public override void SetTitle()
        {
            base.SetTitle();

            MUNI_TYPE muni_type = AreaPlan switch
            {
                Common2AreaPlanPM => MUNI_TYPE.COMMON_2,
                CommonAreaPlanPM => MUNI_TYPE.COMMON,
                JerusalemAreaPlanPM => MUNI_TYPE.JERUSALEM,
                TelAvivAreaPlanPM => MUNI_TYPE.TEL_AVIV,
                _ => throw new InvalidOperationException(ResourceEmbeddedSrv.Instance.GetResource("municip_code_unknown"))
            };

            Title += $" - {ResourceEmbeddedSrv.Instance.GetResource("label_properties")} - {muni_type} {ResourceEmbeddedSrv.Instance.GetResource("label_properties")}";
            AddPlansTitle = Title + " - " + ResourceEmbeddedSrv.Instance.GetResource("label_typicalFloor");
        }

        /// <summary>
        /// Stops early, leaving every field unchanged, when there is no AreaPlan, no selection or
        /// no ProjectPM ancestor of AreaPlan. Otherwise it sets Buildings, rebuilds AreaPlans, then
        /// copies the main plan's values into the fields for its type.
        /// </summary>
        private void GetCommonVariables()
        {
            if (AreaPlan is null)
                return;
            if (SelectedAreaPlans is null)
                return;

            var project = InheritanceHelper.GetParent<ProjectPM>(AreaPlan);
            if(project is null)
                return;

            // A project with no building list gets an empty collection, so IsBuildingEnabled turns
            // false instead of reading null.
            Buildings = project?.Data?.Buildings != null ? project.Data.Buildings : new ObservableCollection<BuildingPM>();
            OnPropertyChanged(nameof(IsBuildingEnabled));

            LoadConcernedPlans();

            FloorName = AreaPlan.FloorName;

            // SelectedBuilding is looked up from the main plan's BuildingId only when every
            // selected plan shares one Building. With mixed buildings it is cleared, and saving
            // writes empty building fields to all selected plans unless a building is picked
            // first.
            switch (AreaPlan)
            {
                case CommonAreaPlanPM:
                    BuildingNum = (AreaPlan as CommonAreaPlanPM).Data.BuildingNum;
                    SelectedBuilding = SameBuilding(SelectedAreaPlans) ? Buildings.FirstOrDefault(x => x.Id == (AreaPlan as CommonAreaPlanPM).Data.BuildingId) : null;
                    IsUnderGround = (AreaPlan as CommonAreaPlanPM).Data.IsUnderGround;
                    break;

                case JerusalemAreaPlanPM:
                    FloorNum = (AreaPlan as JerusalemAreaPlanPM).Data.FloorNum;
                    BuildingName = (AreaPlan as JerusalemAreaPlanPM).Data.BuildingName;
                    IsUnderGround = (AreaPlan as JerusalemAreaPlanPM).Data.IsUnderGround;
                    SelectedBuilding = SameBuilding(SelectedAreaPlans) ? Buildings.FirstOrDefault(x => x.Id == (AreaPlan as JerusalemAreaPlanPM).Data.BuildingId) : null;
                    break;

                case TelAvivAreaPlanPM:
                    BuildingNum = (AreaPlan as TelAvivAreaPlanPM).Data.BuildingNum;
                    // Numbers become text in the current culture, the same culture that
                    // double.TryParse and double.Parse use to read them back.
                    Height = (AreaPlan as TelAvivAreaPlanPM).Data.Height.ToString();
                    HeightABS = (AreaPlan as TelAvivAreaPlanPM).Data.HeightABS.ToString();
                    CoordinateX = (AreaPlan as TelAvivAreaPlanPM).Data.CoordinateX.ToString();
                    CoordinateY = (AreaPlan as TelAvivAreaPlanPM).Data.CoordinateY.ToString();
                    SelectedBuilding = SameBuilding(SelectedAreaPlans) ? Buildings.FirstOrDefault(x => x.Id == (AreaPlan as TelAvivAreaPlanPM).Data.BuildingId) : null;
                    break;
            }
        }

        /// <summary>
        /// Parameter a must be the MetroWindow hosting the page, because the finally block casts it
        /// and closes it whatever the outcome. Only the main plan gets the new FloorName; every
        /// selected plan gets the other fields, and SaveAreaPlansAsync persists them inside one
        /// transaction group.
        /// </summary>
        private async Task Save(object a)
        {
            try
            {
                LogSrv.Instance.Info("Beginning of saving area plan.");
                // The progress total equals the number of selected plans, matching the single
                // UpdateProgress call per plan in the first loop of SaveAreaPlansAsync.
                StatusManager.StartLong(SelectedAreaPlans.Count, true);

                AreaPlan.FloorName = FloorName;
                foreach (var ap in SelectedAreaPlans)
                {
                    // A Tel Aviv field that fails double.Parse throws here, before the transaction
                    // group starts, and the general catch reports it.
                    UpdateAreaDataFromView(ap);
                }

                await new TransactionHelper().UsingTransactionGroupAsync(ResourceEmbeddedSrv.Instance.GetResource("update_area_plan_tran_name"), SaveAreaPlansAsync);

                // With automatic checking on, each selected plan is validated again after its data
                // is saved.
                if (_applicationSettingsService.ApplicationSettings.BehavioursSettings.IsAutomaticCheck)
                {
                    foreach (var vmodel in SelectedAreaPlans)
                    {
                        vmodel.Validation();
                    }
                }

                StatusManager.IsNeedRefresh = true;

                LogSrv.Instance.Info("End of saving area plan.");
            }
            catch (MuniDataException ex)
            {
                // Data exceptions also mark the form as unverified. All three handlers clear the
                // loading flag, show the exception text or a generic message on the notification
                // page, and log the detailed text.
                StatusManager.IsLoading = false;
                IsVerified = false;

                string msg = ex.Message;
                string errorMsg = ExceptionMsg.GetMsg(ex);
                PageMngr.SetActivePage<NotificationPage>(msg);
                LogSrv.Instance.Error(errorMsg);
            }
            catch (AAreaException ex)
            {
                StatusManager.IsLoading = false;

                string msg = ex.Message;
                string errorMsg = ExceptionMsg.GetMsg(ex);
                PageMngr.SetActivePage<NotificationPage>(msg);
                LogSrv.Instance.Error(errorMsg);
            }
            catch (Exception ex)
            {
                StatusManager.IsLoading = false;

                string userMsg = ResourceEmbeddedSrv.Instance.GetResource("error_save_area_plan_data");
                string errorMsg = ExceptionMsg.GetMsg(ex);
                PageMngr.SetActivePage<NotificationPage>(userMsg);
                LogSrv.Instance.Error(errorMsg);
            }
            finally
            {
                // Runs after both success and failure. IsSaved becomes true either way, so
                // PageClosing keeps the virtual-plan moves even when the save threw.
                StatusManager.StopLong();
                IsSaved = true;
                ((MetroWindow)a).Close();
            }
        }

        /// <summary>
        /// Needs the owner Window as its parameter. The current field values are first written into
        /// AreaPlan's Data, which throws for unparsable Tel Aviv numbers. When the add dialog
        /// closes, every plan in AreaPlans is unchecked so a later opening shows no leftover ticks,
        /// and VirtualAreaPlans is refreshed.
        /// </summary>
        private void OpenAddVirtualPlan(object a)
        {
            if (a is not Window aw)
                return;

            UpdateAreaDataFromView(AreaPlan);
            
            _applicationDialogsService.ShowWindow<AddVirtualAreaPlanWindow>(this, aw)
                .Closing += (_, _) =>
                {
                    foreach (var ap in AreaPlans)
                    {
                        ap.IsChecked = false;
                    }
                    OnPropertyChanged(nameof(VirtualAreaPlans));
                };
        }

        /// <summary>
        /// Moves every checked plan from RealAreaPlans under AreaPlan as a virtual child and
        /// records it in _addedPlans. The loop reads a single copy of RealAreaPlans, so moving
        /// plans between Children collections does not disturb the enumeration.
        /// </summary>
        private void AddVirtualPlan(object a)
        {
            try
            {
                if (a is not Window w)
                    return;

                UnsubscribeSelectedPlans();

                foreach (var plan in RealAreaPlans)
                {
                    if (plan.IsChecked)
                    {
                        // Clearing the tick before the move means the plan appears unchecked in
                        // the virtual list.
                        plan.IsChecked = false;

                        plan.IsVirtual = true;
                        plan.Parent.Children.Remove(plan);
                        plan.Parent = AreaPlan;
                        AreaPlan.Children.Add(plan);

                        _addedPlans.Add(plan);
                    }
                }

                OnPropertyChanged(nameof(VirtualAreaPlans));
                OnPropertyChanged(nameof(RealAreaPlans));
                w.Close();

            }
            catch (Exception ex)
            {
                (a as MetroWindow).Close();

                // Plans moved before a failure stay moved and stay in _addedPlans, so PageClosing
                // can still reverse them.
                string userMsg = ResourceEmbeddedSrv.Instance.GetResource("error_add_virtual_plans");
                string errorMsg = ExceptionMsg.GetMsg(ex);
                PageMngr.SetActivePage<NotificationPage>(userMsg);
                LogSrv.Instance.Error(errorMsg);
            }
        }

        /// <summary>
        /// Moves one virtual plan out of AreaPlan into AreaPlan's parent, which need not be the
        /// parent the plan came from. The journals net out: a plan added in this session is simply
        /// dropped from _addedPlans, so an add followed by a remove leaves nothing to undo. A plan
        /// that was virtual before the session is recorded in _removedPlans.
        /// </summary>
        private void RemoveVirtualPlan(object a)
        {
            if (a is not BaseAreaPlanPM plan)
                return;

            try
            {
                plan.IsVirtual = false;
                plan.Parent = AreaPlan.Parent;
                plan.Parent.Children.Add(plan);
                AreaPlan.Children.Remove(plan);

                if(!_addedPlans.Contains(plan))
                {
                    _removedPlans.Add(plan);
                }
                else
                {
                    _addedPlans.Remove(plan);
                }

                OnPropertyChanged(nameof(VirtualAreaPlans));
                OnPropertyChanged(nameof(RealAreaPlans));
            }
            catch (Exception ex)
            {
                string userMsg = ResourceEmbeddedSrv.Instance.GetResource("error_remove_virtual_plans");
                string errorMsg = ExceptionMsg.GetMsg(ex);
                PageMngr.SetActivePage<NotificationPage>(userMsg);
                LogSrv.Instance.Error(errorMsg);
            }
        }

        /// <summary>
        /// Writes the form into one plan's Data according to the plan's runtime type; plans of
        /// other types are left untouched. Building number, id and name come from SelectedBuilding,
        /// not from the BuildingNum or BuildingName text, and become empty strings when no building
        /// is selected.
        /// </summary>
        private void UpdateAreaDataFromView(BaseAreaPlanPM vmodel)
        {
            switch (vmodel)
            {
                case CommonAreaPlanPM:
                    (vmodel as CommonAreaPlanPM).Data.BuildingNum = SelectedBuilding?.Number ?? string.Empty;
                    (vmodel as CommonAreaPlanPM).Data.BuildingId = SelectedBuilding?.Id ?? string.Empty;
                    (vmodel as CommonAreaPlanPM).Data.IsUnderGround = IsUnderGround;
                    break;

                case JerusalemAreaPlanPM:
                    (vmodel as JerusalemAreaPlanPM).Data.FloorNum = FloorNum;
                    (vmodel as JerusalemAreaPlanPM).Data.BuildingName = SelectedBuilding?.Name ?? string.Empty;
                    (vmodel as JerusalemAreaPlanPM).Data.BuildingId = SelectedBuilding?.Id ?? string.Empty;
                    (vmodel as JerusalemAreaPlanPM).Data.IsUnderGround = IsUnderGround;
                    break;

                // Coordinates are stored as whole numbers: text such as "12.5" is truncated
                // toward zero, as PickPoint does, while the height fields keep decimals.
                case TelAvivAreaPlanPM:
                    (vmodel as TelAvivAreaPlanPM).Data.BuildingNum = SelectedBuilding?.Number ?? string.Empty;
                    (vmodel as TelAvivAreaPlanPM).Data.BuildingId = SelectedBuilding?.Id ?? string.Empty;
                    (vmodel as TelAvivAreaPlanPM).Data.Height = double.Parse(Height);
                    (vmodel as TelAvivAreaPlanPM).Data.HeightABS = double.Parse(HeightABS);
                    (vmodel as TelAvivAreaPlanPM).Data.CoordinateX = (int)double.Parse(CoordinateX);
                    (vmodel as TelAvivAreaPlanPM).Data.CoordinateY = (int)double.Parse(CoordinateY);
                    break;
            }
        }

        /// <summary>
        /// Copies a parent plan's template values into one child, chosen by the parent's type; a
        /// child of a different type is skipped. Building ids are not copied, and for Tel Aviv
        /// plans only the heights and coordinates are copied.
        /// </summary>
        private void UpdateSelectedAreaTemplateFromParent(BaseAreaPlanPM apvm, BaseAreaPlanPM parent)
        {
            switch (parent)
            {
                case CommonAreaPlanPM:
                    var cparent = parent as CommonAreaPlanPM;
                    var cap = apvm as CommonAreaPlanPM;
                    if (cap is null)
                        break;

                    cap.Data.BuildingNum = cparent.Data.BuildingNum;
                    cap.Data.IsUnderGround = cparent.Data.IsUnderGround;

                    break;

                case JerusalemAreaPlanPM:
                    var jparent = parent as JerusalemAreaPlanPM;
                    var jap = apvm as JerusalemAreaPlanPM;
                    if (jap is null)
                        break;

                    jap.Data.FloorNum = jparent.Data.FloorNum;
                    jap.Data.IsUnderGround = jparent.Data.IsUnderGround;
                    jap.Data.BuildingName = jparent.Data.BuildingName;

                    break;

                case TelAvivAreaPlanPM:
                    var tparent = parent as TelAvivAreaPlanPM;
                    var tap = apvm as TelAvivAreaPlanPM;
                    if (tap is null)
                        break;

                    tap.Data.Height = tparent.Data.Height;
                    tap.Data.HeightABS = tparent.Data.HeightABS;
                    tap.Data.CoordinateX = tparent.Data.CoordinateX;
                    tap.Data.CoordinateY = tparent.Data.CoordinateY;

                    break;
            }
        }

        /// <summary>
        /// The parameter selects the list: "plans" means RealAreaPlans and "virtual" means
        /// VirtualAreaPlans. Any other text does nothing, and a null parameter throws on ToString.
        /// Raising the property again rebuilds the list so the new ticks appear.
        /// </summary>
        private void CheckAll(object a)
        {
            if(a.ToString() == "plans")
            {
                foreach (var ap in RealAreaPlans)
                {
                    ap.IsChecked = true;
                }
                OnPropertyChanged(nameof(RealAreaPlans));
            }
            else if(a.ToString() == "virtual")
            {
                foreach (var ap in VirtualAreaPlans)
                {
                    ap.IsChecked = true;
                }
                OnPropertyChanged(nameof(VirtualAreaPlans));
            }
        }

        /// <summary>
        /// Mirrors CheckAll and takes the same parameter values.
        /// </summary>
        private void UncheckAll(object a)
        {
            if (a.ToString() == "plans")
            {
                foreach (var ap in RealAreaPlans)
                {
                    ap.IsChecked = false;
                }

                OnPropertyChanged(nameof(RealAreaPlans));
            }
            else if (a.ToString() == "virtual")
            {
                foreach (var ap in VirtualAreaPlans)
                {
                    ap.IsChecked = false;
                }

                OnPropertyChanged(nameof(VirtualAreaPlans));
            }
        }

        /// <summary>
        /// Asks Revit for a point in the coordinate system set in the behaviour settings; a null
        /// result leaves the fields as they were. The int cast truncates toward zero, so 12.7 gives
        /// "12" and -3.9 gives "-3". As an async void method, it returns no task to the command
        /// that starts it, so the command cannot observe an exception thrown here.
        /// </summary>
        private async void PickPoint()
        {
            var coords = await RevitCoordinationHelper.PickPoint(_applicationSettingsService.ApplicationSettings.BehavioursSettings.CoordSystem);
            if (coords is not null)
            {
                CoordinateX = ((int)coords[0]).ToString();
                CoordinateY = ((int)coords[1]).ToString();
            }
        }

        /// <summary>
        /// Reverses this session's moves. Plans added as virtual go back to AreaPlan's parent and
        /// lose the virtual flag; removed plans go back under AreaPlan as virtual. AreaPlan and its
        /// Parent must be non-null whenever _addedPlans is not empty.
        /// </summary>
        private void UndoAddRemoveVirtualPlans()
        {
            foreach(var plan in _addedPlans)
            {
                plan.IsChecked = false;
                plan.IsVirtual = false;
                plan.Parent = AreaPlan.Parent;
                AreaPlan.Parent.Children.Add(plan);
                AreaPlan.Children.Remove(plan);
            }

            foreach(var plan in _removedPlans)
            {
                plan.IsChecked = false;
                plan.IsVirtual = true;
                plan.Parent.Children.Remove(plan);
                plan.Parent = AreaPlan;
                AreaPlan.Children.Add(plan);
            }

            _addedPlans.Clear();
            _removedPlans.Clear();
        }

        /// <summary>
        /// A null or empty list gives false, a single plan gives true, and otherwise every Building
        /// must equal the first. For example, "B1", "B1", "B2" gives false, so GetCommonVariables
        /// leaves SelectedBuilding null.
        /// </summary>
        private bool SameBuilding(ObservableCollection<BaseAreaPlanPM> plans)
        {
            if (plans == null || plans.Count == 0)
                return false;

            if (plans.Count < 2)
                return true;

            string firstBuilding = plans.FirstOrDefault().Building;

            foreach (BaseAreaPlanPM plan in plans)
            {
                if (plan.Building != firstBuilding)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// For each selected plan, gathers the area plans that InheritanceHelper.GetChildren
        /// returns for that plan's parent, then removes duplicates and the main plan itself.
        /// Example: selecting two plans under the same parent yields that parent's plans once each,
        /// without AreaPlan but with the other selected plan.
        /// </summary>
        private void LoadConcernedPlans()
        {
            if (SelectedAreaPlans == null || SelectedAreaPlans.Count == 0)
                return;

            List<BaseAreaPlanPM> difPlans = new List<BaseAreaPlanPM>();
            foreach (BaseAreaPlanPM plan in SelectedAreaPlans)
            {
                if (plan == null)
                    continue;
                List<BaseAreaPlanPM> children = InheritanceHelper.GetChildren<BaseAreaPlanPM>(plan.Parent);
                difPlans.AddRange(children);
            }
            // Distinct uses the plans' default equality, so a plan reached through two selected
            // siblings appears once.
            difPlans = difPlans.Distinct().ToList();

            if (difPlans.Contains(AreaPlan))
                difPlans.Remove(AreaPlan);

            AreaPlans = new ObservableCollection<BaseAreaPlanPM>(difPlans);
            OnPropertyChanged(nameof(AreaPlans));
        }

        /// <summary>
        /// Saves the selected plans one after another and advances progress once per plan. A second
        /// pass pushes each selected plan's template values into its area-plan children and saves
        /// them as well. The children are copied with ToList first, so the loop walks a fixed list
        /// across the awaits.
        /// </summary>
        private async Task SaveAreaPlansAsync()
        {
            foreach (var ap in SelectedAreaPlans)
            {
                await _projectService.SaveAreaPlanData(ap);
                StatusManager.UpdateProgress();
            }

            // Only the main plan's Name follows FloorName, and it is set after that plan's data
            // has been saved.
            AreaPlan.Name = AreaPlan.FloorName;

            foreach (var ap in SelectedAreaPlans)
            {
                var children = ap.Children.ToList();
                foreach (var child in children)
                {
                    if (child is BaseAreaPlanPM childBAP)
                    {
                        UpdateSelectedAreaTemplateFromParent(childBAP, ap);
                        await _projectService.SaveAreaPlanData(childBAP);
                    }

                }
            }
        }
    }
}

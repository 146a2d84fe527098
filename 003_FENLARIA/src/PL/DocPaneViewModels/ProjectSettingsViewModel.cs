using Autodesk.Revit.DB.Events;
using CommunityToolkit.Mvvm.Input;
using MahApps.Metro.Controls;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Reflection;
using FENLARIA.BL.BuisinessServices;
using FENLARIA.DL.Helpers;
using FENLARIA.DL.RevitAccess;
using FENLARIA.DL.RevitAccess.Helpers;
using FENLARIA.Exceptions;
using FENLARIA.PL.CustomControls;
using FENLARIA.PL.Helpers;
using FENLARIA.PL.Models;
using FENLARIA.PL.Pages;
using FENLARIA.PL.ViewModels;
using FENLARIA.PL.Windows;
using FENLARIA.SL;
using FENLARIA.Utils;
using MahApps.Metro.Controls.Dialogs;
using ControlsHelper = FENLARIA.PL.Helpers.ControlsHelper;

namespace FENLARIA.PL.DocPaneViewModels
{
    /// <summary>
    /// Page view model for picking or creating a project and editing its settings. It also
    /// implements IDataErrorInfo, so field errors both feed the bindings and drive IsVerified.
    /// </summary>
    public class ProjectSettingsViewModel : BasePageViewModel, IDataErrorInfo
    {
        #region Fields

        private const string RequiredFieldResourceKey = "ErrMsg_RequiredField";
        private const string NotIntegerResourceKey = "ErrMsg_NotInteger";
        private const string ScaleMinResourceKey = "ErrMsg_ScaleMin";
        private const string NegativeValueResourceKey = "ErrMsg_NegativeValue";
        private const string WizardClosingErrorResourceKey = "ErrMsg_General";

        private readonly IInternalDataStorageProvider _intenalDataStorageProvider;
        private readonly IInternalDataRepository _internalDataRepository;
        private readonly IProjectService _projectService;
        private readonly IApplicationSettingsService _applicationSettingsService;
        private readonly IRevitDataProvider _revitDataProvider;
        private readonly IRevitNamingValidator _revitNamingValidator;
        private readonly IApplicationDialogsService _applicationDialogsService;

        private int _projectsCount;
        private ProjectInfoPM _projectInfo;
        private ObservableCollection<ProjectPM> _projects = new ObservableCollection<ProjectPM>();
        private ProjectPM _project;
        private int _selectedAreaSchemaId;
        private ObservableCollection<MUNI_TYPE> _muniTypes;
        private MUNI_TYPE _oldSelectedMuniType;
        private MUNI_TYPE _selectedMuniType;
        /// <summary>
        /// Holds the combobox value until the user confirms. SelectedMuniType changes only after
        /// the dialog, and it drives visibility and validation.
        /// </summary>
        private MUNI_TYPE _pendingSelectedMuniType;
        private string _scale;
        private string _projectName;
        private string _lotArea;
        private bool _assignBuildingNumber;
        private string _buildingNumber = string.Empty;
        private string _buildingHeight;
        private ObservableCollection<BaseAreaPlanPM> _viewTemplates;
        private BaseAreaPlanPM _selectedViewTemplate;
        private bool _isSelectViewTemplate;
        private string _coordX;
        private string _coordY;
        private bool _isUserPoint;
        private bool _isEnterPoint = true;
        private bool _isPickPoint;
        /// <summary>
        /// The field starts true without running the setter, so no coordinates are fetched until
        /// SetProjectAsync assigns IsProjectPoint.
        /// </summary>
        private bool _isProjectPoint = true;
        private bool _isLinkPoint;
        private ObservableCollection<LinkPM> _links;
        private LinkPM _selectedLink;
        private ObservableCollection<ElevationBaseEnum> _elevationBases;
        private ElevationBaseEnum _selectedElevationBase;
        private ObservableCollection<LevelPM> _levels;
        private LevelPM _selectedLevel;
        /// <summary>
        /// While true, SetMuniType returns at once. It is set around programmatic changes so they
        /// do not prompt the user.
        /// </summary>
        private bool _pageLoadInProgress;

        #endregion

        /// <summary>
        /// Gets a value indicating whether the build properties UI is visible.
        /// </summary>
        /// <value><c>true</c> if the build properties control should be visible; <c>false</c> if it should be hidden.</value>
        public bool IsBuildPropVisible =>
            SelectedMuniType == MUNI_TYPE.TEL_AVIV ||
            SelectedMuniType == MUNI_TYPE.NULL ||
            SelectedMuniType == MUNI_TYPE.COMMON_2;

        /// <summary>
        /// Gets a value indicating whether coordinate inputs are visible.
        /// </summary>
        /// <value><c>true</c> if coordinate inputs should be visible; <c>false</c> otherwise.</value>
        public bool IsCoordinatesVisible => SelectedMuniType == MUNI_TYPE.TEL_AVIV||
            SelectedMuniType == MUNI_TYPE.JERUSALEM;

        /// <summary>
        /// Gets a value indicating whether Jerusalem-specific properties are visible.
        /// </summary>
        public bool IsJerusalemPropVisible =>  SelectedMuniType== MUNI_TYPE.JERUSALEM;

        /// <summary>
        /// Gets a value indicating whether link base point selection is enabled.
        /// </summary>
        public bool IsLinkBasePointEnabled => SelectedLink != null;

        /// <summary>
        /// Gets a value indicating whether level selection controls are enabled.
        /// </summary>
        public bool IsLevelsEnabled => SelectedElevationBase == ElevationBaseEnum.RELATIVE;


        #region Resources

        /// <summary>
        /// Gets the OK button resource string for the current property name.
        /// </summary>
        public string BTN_OK => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary>
        /// Gets the Cancel button resource string for the current property name.
        /// </summary>
        public string BTN_CANCEL => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary>
        /// Gets the text for the DBL click opts dialog: text select area node event.
        /// This resource is used for the prompt in the double-click options dialog.
        /// </summary>
        public string DBL_CLICK_OPTS_DIALOG_TEXT_SELECT_AREA_NODE_EVENT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary>
        /// Gets the text for the DBL click opts dialog: column item.
        /// This resource is used to display the column item label in the options dialog.
        /// </summary>
        public string DBL_CLICK_OPTS_DIALOG_DATAGRID_HEADER_ITEM => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary>
        /// Gets the text for the DBL click opts dialog: column event.
        /// This resource is used to display the column event header in the options dialog.
        /// </summary>
        public string DBL_CLICK_OPTS_DIALOG_DATAGRID_HEADER_EVENT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary>
        /// Gets the municipality type label for the project settings UI.
        /// </summary>
        public string PROJ_SETTINGS_MUNI_TYPE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary>
        /// Gets the header text for the select/create project box.
        /// </summary>
        public string PROJ_SETTINGS_BOX_HEADER_SELECT_CREATE_PROJ => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string PROJ_SETTINGS_TEXT_WATERMARK_ACTIVE_PROJ=> ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        // --- Properties & General UI ---
        public string PROJ_SETTINGS_BOX_HEADER_PROPS=> ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string PROJ_SETTINGS_TEXT_SCALE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string PROJ_SETTINGS_TEXT_PROJ_NAME=> ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string PROJ_SETTINGS_TEXT_LOT_AREA=> ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string PROJ_SETTINGS_TEXT_BUILD_HEIGHT=> ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        // --- View Settings ---
        public string PROJ_SETTINGS_BOX_HEADER_VIEW_SWTTINGS=> ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string PROJ_SETTINGS_TEXT_VIEW_TEMPLATE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string PROJ_SETTINGS_TEXT_WATERMARK_DEF_VIEW_TEMPLATE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        // --- Build Props & Coords ---
        public string PROJ_SETTINGS_BOX_HEADER_BUILD_PROPS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string PROJ_SETTINGS_TEXT_ASSIGN_BUILD_NUM_TO_FLOORS=> ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string PROJ_SETTINGS_TEXT_BUILD_NUM=> ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string PROJ_SETTINGS_BOX_HEADER_COORD_POINT=> ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string PROJ_SETTINGS_BTN_PICK_POINT=> ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string PROJ_SETTINGS_TEXT_USER_BASE_POINT=> ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string PROJ_SETTINGS_TEXT_PROJ_BASE_POINT=> ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string PROJ_SETTINGS_TEXT_LINK_BASE_POINT=> ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string PROJ_SETTINGS_BOX_HEADER_ELEVATION_BASE=> ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string PROJ_SETTINGS_DROPDOWN_WATERMARK_ELEVATION_BASE=> ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string PROJ_SETTINGS_DROPDOWN_WATERMARK_RELATIVE_LVL=> ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string BTN_CONTINUE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string BTN_BACK => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string BTN_START => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());


        public string PROJ_SETTINGS_HEADER_BELOGNING_TO_MUNI_TYPE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string PROJ_SETTINGS_MUNICIPALITY => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string WATERMARK_PLEASE_FILL => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string PROJ_SETTINGS_SELECT_EXISTING_PROJ => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string WATERMARK_PLEASE_SELECT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string EDIT_PROJECT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string PROJ_SETTINGS_SET_VIEW_TEMPLATE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string PROJ_SETTINGS_SET_COORDINATES => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string PROJ_SETTINGS_PROJ_BASE_POINT_CURRENT_FILE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string PROJ_SETTINGS_PROJ_BASE_POINT_LINK_FILE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string PROJ_SETTINGS_PROJ_SELECT_LINK => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string PROJ_SETTINGS_PROJ_USER_DEFINED => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string PROJ_SETTINGS_PROJ_ENTER_COORDS_MANUALLY => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string PROJ_SETTINGS_PROJ_PICK_POINT_ON_CANVAS_ACTIVE_PANEL => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string PROJ_SETTINGS_PROJ_BTN_PICK_NOW => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        public string PROJ_SETTINGS_AUTOMATIC_NEW_AREA_SCHEME => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        #endregion

        #region Properties

        public ProjectInfoPM ProjectInfo
        {
            get => _projectInfo;
            set
            {
                SetProperty(ref _projectInfo, value, nameof(ProjectInfo));
                OnPropertyChanged(nameof(ProjectInfo));
            }
        }

        public ObservableCollection<ProjectPM> Projects
        {
            get => _projects;
            set
            {
                SetProperty(ref _projects, value, nameof(Projects));
                OnPropertyChanged(nameof(Projects));
            }
        }

        public ProjectPM Project
        {
            get => _project;
            set
            {
                SetProperty(ref _project, value, nameof(Project));
                OnPropertyChanged(nameof(Project));
            }
        }

        public int SelectedAreaSchemaId
        {
            get => _selectedAreaSchemaId;
            set
            {
                SetProperty(ref _selectedAreaSchemaId, value, nameof(SelectedAreaSchemaId));
                OnPropertyChanged(nameof(SelectedAreaSchemaId));
            }
        }

        public ObservableCollection<MUNI_TYPE> MuniTypes
        {
            get => _muniTypes;
            set
            {
                SetProperty(ref _muniTypes, value, nameof(MuniTypes));
                OnPropertyChanged(nameof(MuniTypes));
            }
        }

        public MUNI_TYPE OldSelectedMuniType
        {
            get => _oldSelectedMuniType;
            set => SetProperty(ref _oldSelectedMuniType, value, nameof(OldSelectedMuniType));
        }

        public MUNI_TYPE SelectedMuniType
        {
            get => _selectedMuniType;
            set
            {
                SetProperty(ref _selectedMuniType, value, nameof(SelectedMuniType));
                // Keep the pending selection in sync with the applied one
                if (!Equals(_pendingSelectedMuniType, value))
                {
                    _pendingSelectedMuniType = value;
                    OnPropertyChanged(nameof(PendingSelectedMuniType));
                }
                // The derived visibility flags are raised here because their getters read
                // SelectedMuniType and have no setters of their own.
                OnPropertyChanged(nameof(SelectedMuniType));
                OnPropertyChanged(nameof(IsJerusalemPropVisible));
                OnPropertyChanged(nameof(IsCoordinatesVisible));
                OnPropertyChanged(nameof(IsBuildPropVisible));
            }
        }

        public MUNI_TYPE PendingSelectedMuniType
        {
            get => _pendingSelectedMuniType;
            set
            {
                SetProperty(ref _pendingSelectedMuniType, value, nameof(PendingSelectedMuniType));
                OnPropertyChanged(nameof(PendingSelectedMuniType));
            }
        }

        public string Scale
        {
            get => _scale;
            set
            {
                SetProperty(ref _scale, value, nameof(Scale));
                OnPropertyChanged(nameof(Scale));
            }
        }

        public string ProjectName
        {
            get => _projectName;
            set
            {
                SetProperty(ref _projectName, value, nameof(ProjectName));
                OnPropertyChanged(nameof(ProjectName));
            }
        }

        public string LotArea
        {
            get => _lotArea;
            set
            {
                SetProperty(ref _lotArea, value, nameof(LotArea));
                OnPropertyChanged(nameof(LotArea));
            }
        }

        public bool AssignBuildingNumber
        {
            get => _assignBuildingNumber;
            set
            {
                SetProperty(ref _assignBuildingNumber, value, nameof(AssignBuildingNumber));
                OnPropertyChanged(nameof(AssignBuildingNumber));
            }
        }

        public string BuildingNumber
        {
            get => _buildingNumber;
            set
            {
                SetProperty(ref _buildingNumber, value, nameof(BuildingNumber));
                OnPropertyChanged(nameof(BuildingNumber));
            }
        }

        public string BuildingHeight
        {
            get => _buildingHeight;
            set
            {
                SetProperty(ref _buildingHeight, value, nameof(BuildingHeight));
                OnPropertyChanged(nameof(BuildingHeight));
            }
        }

        public ObservableCollection<BaseAreaPlanPM> ViewTemplates
        {
            get => _viewTemplates;
            set
            {
                SetProperty(ref _viewTemplates, value, nameof(ViewTemplates));
                OnPropertyChanged(nameof(ViewTemplates));
            }
        }

        /// <summary>
        /// Once set, the selection can never return to null through this setter;
        /// IsSelectViewTemplate is what turns the default template off.
        /// </summary>
        public BaseAreaPlanPM SelectedViewTemplate
        {
            get => _selectedViewTemplate;
            set
            {
                // Ignore clearing an existing selection (e.g. when the items source is refreshed)
                if (value == null && _selectedViewTemplate != null)
                    return;
                SetProperty(ref _selectedViewTemplate, value, nameof(SelectedViewTemplate));
                OnPropertyChanged(nameof(SelectedViewTemplate));
            }
        }

        public bool IsSelectViewTemplate
        {
            get => _isSelectViewTemplate;
            set
            {
                SetProperty(ref _isSelectViewTemplate, value, nameof(IsSelectViewTemplate));
                OnPropertyChanged(nameof(IsSelectViewTemplate));
            }
        }

        public string CoordX
        {
            get => _coordX;
            set
            {
                SetProperty(ref _coordX, value, nameof(CoordX));
                OnPropertyChanged(nameof(CoordX));
            }
        }

        public string CoordY
        {
            get => _coordY;
            set
            {
                SetProperty(ref _coordY, value, nameof(CoordY));
                OnPropertyChanged(nameof(CoordY));
            }
        }

        public bool IsUserPoint
        {
            get => _isUserPoint;
            set
            {
                SetProperty(ref _isUserPoint, value, nameof(IsUserPoint));
                OnPropertyChanged(nameof(IsUserPoint));
                OnPropertyChanged(nameof(IsCoordinateInputVisible));
                OnPropertyChanged(nameof(IsPickButtonVisisble));
            }
        }

        public bool IsEnterPoint
        {
            get => _isEnterPoint;
            set
            {
                SetProperty(ref _isEnterPoint, value, nameof(IsEnterPoint));
                OnPropertyChanged(nameof(IsEnterPoint));
                OnPropertyChanged(nameof(IsCoordinateInputVisible));
            }
        }

        /// <summary>
        /// Manual input shows only when the user-defined point is chosen and manual entry is
        /// selected.
        /// </summary>
        public bool IsCoordinateInputVisible => IsUserPoint && IsEnterPoint;

        public bool IsPickPoint
        {
            get => _isPickPoint;
            set
            {
                SetProperty(ref _isPickPoint, value, nameof(IsPickPoint));
                OnPropertyChanged(nameof(IsPickPoint));
                OnPropertyChanged(nameof(IsPickButtonVisisble));
            }
        }

        /// <summary>
        /// The pick button needs both the user-defined point and pick mode.
        /// </summary>
        public bool IsPickButtonVisisble => IsUserPoint && IsPickPoint;

        public bool IsProjectPoint
        {
            get => _isProjectPoint;
            set
            {
                SetProperty(ref _isProjectPoint, value, nameof(IsProjectPoint));
                OnPropertyChanged(nameof(IsProjectPoint));
                // Runs on every assignment of true, even when the value did not change, and
                // overwrites any entered coordinates.
                if (_isProjectPoint)
                {
                    UpdateProjectPoints();
                }
            }
        }

        public bool IsLinkPoint
        {
            get => _isLinkPoint;
            set
            {
                SetProperty(ref _isLinkPoint, value, nameof(IsLinkPoint));
                OnPropertyChanged(nameof(IsLinkPoint));
                if (_isLinkPoint)
                {
                    UpdateLinksPoints();
                }
            }
        }

        public ObservableCollection<LinkPM> Links
        {
            get => _links;
            set
            {
                SetProperty(ref _links, value, nameof(Links));
                OnPropertyChanged(nameof(Links));
            }
        }

        public LinkPM SelectedLink
        {
            get => _selectedLink;
            set
            {
                SetProperty(ref _selectedLink, value, nameof(SelectedLink));
                OnPropertyChanged(nameof(SelectedLink));
                OnPropertyChanged(nameof(IsLinkBasePointEnabled));
                // Link coordinates replace the current ones only while link mode is active.
                if (IsLinkPoint)
                {
                    UpdateLinksPoints();
                }
            }
        }

        public ObservableCollection<ElevationBaseEnum> ElevationBases
        {
            get => _elevationBases;
            set
            {
                SetProperty(ref _elevationBases, value, nameof(ElevationBases));
                OnPropertyChanged(nameof(ElevationBases));
            }
        }

        public ElevationBaseEnum SelectedElevationBase
        {
            get => _selectedElevationBase;
            set
            {
                SetProperty(ref _selectedElevationBase, value, nameof(SelectedElevationBase));
                OnPropertyChanged(nameof(SelectedElevationBase));
                OnPropertyChanged(nameof(IsLevelsEnabled));
                OnPropertyChanged(nameof(ElevationDelta));
            }
        }

        public ObservableCollection<LevelPM> Levels
        {
            get => _levels;
            set
            {
                SetProperty(ref _levels, value, nameof(Levels));
                OnPropertyChanged(nameof(Levels));
            }
        }

        /// <summary>
        /// Same rule as SelectedViewTemplate: after the first level is chosen, assigning null is
        /// ignored.
        /// </summary>
        public LevelPM SelectedLevel
        {
            get => _selectedLevel;
            set
            {
                // Ignore clearing an existing selection (e.g. when the items source is refreshed)
                if (value == null && _selectedLevel != null)
                    return;
                SetProperty(ref _selectedLevel, value, nameof(SelectedLevel));
                OnPropertyChanged(nameof(SelectedLevel));
                OnPropertyChanged(nameof(ElevationDelta));
            }
        }

        /// <summary>
        /// Gets the elevation offset that matches the selected elevation base.
        /// </summary>
        public double ElevationDelta
        {
            get
            {
                switch (SelectedElevationBase)
                {
                    case ElevationBaseEnum.RELATIVE:
                        // With no level selected the offset is 0.
                        return SelectedLevel?.Elevation ?? 0d;
                    case ElevationBaseEnum.PROJECT:
                        // This queries the project service on every read, which happens each time
                        // SelectedElevationBase or SelectedLevel raises a change.
                        return _projectService.GetProjectElevation();
                    case ElevationBaseEnum.ABSOLUTE:
                        return 0d;
                    default:
                        return 0d;
                }
            }
        }

        #endregion

        #region C'tors

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectSettingsViewModel"/> class.
        /// </summary>
        /// <param name="projectService">Project service used for project operations.</param>
        /// <param name="applicationSettingsService">Application settings service.</param>
        /// <param name="revitDataProvider">Revit data provider.</param>
        /// <param name="revitNamingValidator">Revit naming validator.</param>
        /// <param name="applicationDialogsService">Application dialogs service.</param>
        /// <param name="internalDataRepository">Internal data repository.</param>
        /// <param name="intenalDataStorageProvider">Intenal data storage provider.</param>
        public ProjectSettingsViewModel(IProjectService projectService,
            IApplicationSettingsService applicationSettingsService,
            IRevitDataProvider revitDataProvider, IRevitNamingValidator revitNamingValidator,
            IApplicationDialogsService applicationDialogsService, IInternalDataRepository internalDataRepository, IInternalDataStorageProvider intenalDataStorageProvider)
        {
            // SetTitle reads only resources and the base title, so it is safe to call before the
            // services are assigned.
            SetTitle();
            _projectService = projectService;
            _applicationSettingsService = applicationSettingsService;
            _revitDataProvider = revitDataProvider;
            _revitNamingValidator = revitNamingValidator;
            SaveAndReturnCommand = new AsyncRelayCommand<object>(SaveAndReturnAsync);
            PickPointCommand = new RelayCommand(PickPointAsync);
            SetMuniTypeCommand = new RelayCommand<object>(SetMuniType);
            SetEditProjectCommand = new AsyncRelayCommand<object>(SetEditProjectAsync);
            _applicationDialogsService = applicationDialogsService;
            _internalDataRepository = internalDataRepository;
            _intenalDataStorageProvider = intenalDataStorageProvider;
        }

        #endregion

        #region Overrides

        public override async Task PageLoadedAsync(object obj)
        {
            try
            {
                // The flag is cleared only after the whole load finishes, including the awaited
                // SetProjectAsync.
                IsInitializing = true;

                // --- Project List and Active Project (must be first) ---
                ProjectInfo = _projectService.GetProjectInfo();
                RefreshProjects();
                SetInitialProject();

                // --- Project data, levels and view templates ---
                await SetProjectAsync();

                IsInitializing = false;
            }
            catch (AAreaException ex)
            {
                var msg = ex.Message;
                PageMngr.SetActivePage<NotificationPage>(msg, null);
                LogSrv.Instance.Error(msg);
                // Only this resource message marks the page as not verified; other AAreaException
                // messages are just shown and logged.
                if (msg.Contains(ResourceEmbeddedSrv.Instance.GetResource("PowerAreaNew_ProjectError")))
                {
                    IsVerified = false;
                }
            }
            catch (Exception ex)
            {
                var msg = ResourceEmbeddedSrv.Instance.GetResource("ErrMsg_PageLoad");
                var msgFull = ExceptionMsg.GetMsg(ex);
                PageMngr.SetActivePage<NotificationPage>(msg, null);
                LogSrv.Instance.Error(msgFull);
            }
        }

        /// <summary>
        /// Every public property is re-announced, so each resource string is fetched again,
        /// IDataErrorInfo runs for bound fields and ElevationDelta may query the project service.
        /// </summary>
        public override void ContentRendered(object obj)
        {
            // Refreshes the UI bindings to match the current state of the underlying view models.  
            foreach (PropertyInfo prop in GetType().GetProperties())
            {
                OnPropertyChanged(prop.Name);
            }
        }

        public override void SetTitle()
        {
            base.SetTitle();
            // Each call appends another suffix to Title, so it runs once, from the constructor.
            Title = Title + " - " + ResourceEmbeddedSrv.Instance.GetResource("Title_ProjectSettings");
        }
        #endregion

        #region Validation

        /// <summary>
        /// There is no object-level error; all messages are per property through the indexer.
        /// </summary>
        public string Error => string.Empty;

        /// <summary>
        /// WPF calls this per bound property. Each failing field sets IsVerified to false. A
        /// passing field re-runs the whole-page check in UpdateIsVerified, so IsVerified reflects
        /// whichever field was evaluated last.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                int number;
                switch (columnName)
                {
                    // "0" fails with ScaleMin, "1.5" or "1,000" fails as not an integer, "25"
                    // passes. Parsing uses the current culture with default integer styles.
                    case nameof(Scale):
                        if (string.IsNullOrWhiteSpace(Scale))
                            return GetValidationError(RequiredFieldResourceKey);
                        if (!int.TryParse(Scale, out number))
                            return GetValidationError(NotIntegerResourceKey);
                        if (number < 1)
                            return GetValidationError(ScaleMinResourceKey);
                        break;

                    case nameof(ProjectName):
                        // The message comes straight from the validator rather than from
                        // resources, so IsVerified is cleared here instead of through
                        // GetValidationError.
                        if (!_revitNamingValidator.IsValidRevitName(ProjectName, out string nameError))
                        {
                            IsVerified = false;
                            return nameError;
                        }
                        break;

                    case nameof(LotArea):
                        if (string.IsNullOrWhiteSpace(LotArea))
                            return GetValidationError(RequiredFieldResourceKey);
                        if (!int.TryParse(LotArea, out number))
                            return GetValidationError(NotIntegerResourceKey);
                        break;

                    case nameof(BuildingHeight):
                        if (string.IsNullOrWhiteSpace(BuildingHeight))
                            return GetValidationError(RequiredFieldResourceKey);
                        if (!int.TryParse(BuildingHeight, out number))
                            return GetValidationError(NotIntegerResourceKey);
                        // Zero is allowed; "-1" fails with NegativeValue.
                        if (number < 0)
                            return GetValidationError(NegativeValueResourceKey);
                        break;

                    case nameof(CoordX):
                        if (string.IsNullOrWhiteSpace(CoordX))
                            return GetValidationError(RequiredFieldResourceKey);
                        if (!int.TryParse(CoordX, out number))
                            return GetValidationError(NotIntegerResourceKey);
                        break;

                    case nameof(CoordY):
                        if (string.IsNullOrWhiteSpace(CoordY))
                            return GetValidationError(RequiredFieldResourceKey);
                        if (!int.TryParse(CoordY, out number))
                            return GetValidationError(NotIntegerResourceKey);
                        break;
                }

                // Reached only when the evaluated field passed or is not validated here.
                UpdateIsVerified();
                return string.Empty;
            }
        }

        /// <summary>
        /// Marks the page as not verified and returns the localized error message.
        /// </summary>
        private string GetValidationError(string resourceKey)
        {
            // Any single failing field clears IsVerified until a later passing field re-runs the
            // page check.
            IsVerified = false;
            return ResourceEmbeddedSrv.Instance.GetResource(resourceKey);
        }

        /// <summary>
        /// Re-evaluates the whole page according to the selected municipality type.
        /// </summary>
        private void UpdateIsVerified()
        {
            // The rules differ by type: JERUSALEM checks scale, name, lot area and height but not
            // coordinates, and TEL_AVIV checks only coordinates.
            switch (SelectedMuniType)
            {
                case MUNI_TYPE.COMMON:
                    IsVerified = IsCommonValid();
                    return;
                case MUNI_TYPE.COMMON_2:
                    IsVerified = IsCommonValid();
                    return;
                case MUNI_TYPE.JERUSALEM:
                    IsVerified = IsJerusalemValid();
                    return;
                case MUNI_TYPE.TEL_AVIV:
                    IsVerified = IsTelAvivValid();
                    return;
                // Any other type, including NULL, can never be verified.
                default:
                    IsVerified = false;
                    return;
            }
        }

        /// <summary>
        /// COMMON and COMMON_2 have no page-level rules, so they pass whenever the last evaluated
        /// field passed.
        /// </summary>
        private bool IsCommonValid()
        {
            return true;
        }

        private bool IsJerusalemValid()
        {
            int number;
            bool isScaleValid = !string.IsNullOrWhiteSpace(Scale) && int.TryParse(Scale, out number) && number >= 1;
            bool isNameValid = _revitNamingValidator.IsValidRevitName(ProjectName, out string nameError);
            bool isLotAreaValid = !string.IsNullOrWhiteSpace(LotArea) && int.TryParse(LotArea, out number);
            bool isHeightValid = !string.IsNullOrWhiteSpace(BuildingHeight) && int.TryParse(BuildingHeight, out number) && number >= 0;
            bool isXValid = !string.IsNullOrWhiteSpace(CoordX) && int.TryParse(CoordX, out number);
            bool isYValid = !string.IsNullOrWhiteSpace(CoordY) && int.TryParse(CoordY, out number);
            // The non-short-circuit & runs every check, including the name validator, even after
            // an earlier one fails.
            return isScaleValid & isNameValid & isLotAreaValid & isHeightValid & isXValid & isYValid;
        }

        private bool IsTelAvivValid()
        {
            int number;
            bool isXValid = !string.IsNullOrWhiteSpace(CoordX) && int.TryParse(CoordX, out number);
            bool isYValid = !string.IsNullOrWhiteSpace(CoordY) && int.TryParse(CoordY, out number);
            // Both coordinates must be integers; "12.5" fails even though PickPoint would have
            // produced "12".
            return isXValid & isYValid;
        }

        #endregion

        #region Privates

        /// <summary>
        /// Sets up the list of projects, always ensuring a new blank project is available at the top.
        /// </summary>
        private void RefreshProjects()
        {
            // Get all projects from the service
            Projects = _projectService.GetProjects();

            // Always insert a new, unsaved project at the start of the list for new project creation
            var newProject = new ProjectPM
            {
                Name = "בחר תכנית חדשה", // "Select New Project" in Hebrew
                Id = Constants.NoneUniqueId
            };
            // The blank entry always sits at index 0 with NonSavedValue as its Id, so
            // Projects.Count is one more than the service returned.
            Projects.Insert(0, newProject);
        }

        /// <summary>
        /// Determines which project should be selected initially.
        /// Prefers the active project, otherwise picks the first non-blank project.
        /// </summary>
        private void SetInitialProject()
        {
            var activeProject = _projectService.ActiveProject;
            // RefreshProjects must run first because the search reads Projects. With no active
            // project, the first saved entry is chosen. If only the blank entry exists, the blank
            // entry is chosen.
            Project = Projects.FirstOrDefault(x => x.Id == activeProject?.Id)
                      ?? Projects.FirstOrDefault(x => x.Id != Constants.NoneUniqueId)
                      ?? Projects[0];
        }

        /// <summary>
        /// Asynchronously loads project data, levels, reference points and view templates for the currently selected project.
        /// Populates all relevant UI properties for editing a project.
        /// </summary>
        private async Task SetProjectAsync()
        {
            // For the blank entry every field keeps its previous value; nothing is loaded or
            // reset.
            if (Project.Id == Constants.NoneUniqueId)
            {
                return; // No project selected, skip further logic
            }

            // Drop step 2 to default
            IsProjectPoint = true;

            // --- Municipality Types and Elevation Bases ---
            MuniTypes = new ObservableCollection<MUNI_TYPE>(
                Enum.GetValues(typeof(MUNI_TYPE))
                    .Cast<MUNI_TYPE>().OrderBy(x => EnumHelper.GetDescription(x)).ToList()
            );
            // Elevation bases keep enum declaration order, while municipality types are sorted by
            // their description text.
            ElevationBases = new ObservableCollection<ElevationBaseEnum>(
                Enum.GetValues(typeof(ElevationBaseEnum)).Cast<ElevationBaseEnum>().ToList()
            );

            // --- Project Properties ---
            SelectedMuniType = Project.Data.MuniType;
            Scale = Project.Data.Scale.ToString();
            ProjectName = Project.Data.ProjectName;
            LotArea = Project.Data.LotArea.ToString();
            AssignBuildingNumber = Project.Data.AssignBuildingNumber;
            BuildingNumber = Project.Data.BuildingNum;
            BuildingHeight = Project.Data.BuildingHeight.ToString();

            // --- Coordinates & Link Points ---
            CoordX = Project.Data.CoordX.ToString();
            // The stored X and Y are loaded after IsProjectPoint = true on purpose. That setter
            // always writes the project base point into CoordX and CoordY, so the saved
            // coordinates must come second to win.
            CoordY = Project.Data.CoordY.ToString();
            Links = _projectService.GetLinks(_applicationSettingsService.ApplicationSettings.BehavioursSettings.CoordSystem);
            // If IsLinkPoint is true at this point, the SelectedLink setter overwrites CoordX and
            // CoordY with the first link's coordinates.
            SelectedLink = Links.FirstOrDefault();
            OnPropertyChanged(nameof(IsLinkBasePointEnabled));

            // --- Elevation Base & Levels ---
            Levels = await _projectService.GetLevels();
            // The stored relative level is preferred, otherwise the first level. An empty list
            // leaves the current selection, because the setter ignores null once a level is set.
            SelectedLevel = Levels.FirstOrDefault(IsCurrentLevel) ?? Levels.FirstOrDefault();
            SelectedElevationBase = Project.Data.ElevationBase;

            // --- View Template ---
            ViewTemplates = _projectService.GetAreaPlanTemplates();
            // When the page is reloaded and no template matches, the setter drops the null and
            // keeps the previous selection, so IsSelectViewTemplate still comes out true.
            SelectedViewTemplate = ViewTemplates.FirstOrDefault(IsDefaultViewTemplate);
            IsSelectViewTemplate = SelectedViewTemplate != null;
        }

        #endregion

        #region Commands

        public ICommand SaveAndReturnCommand { get; private set; }
        public ICommand PickPointCommand { get; private set; }
        public ICommand SetEditProjectCommand { get; private set; }
        public ICommand SetMuniTypeCommand { get; private set; }

        /// <summary>
        /// Saves the current project page settings and closes the window.
        /// </summary>
        /// <param name="obj">Expects the current MetroWindow as the parameter.</param>
        private async Task SaveAndReturnAsync(object obj)
        {
            try
            {
                // Prevent recursion from document changes triggered by saving
                _applicationData.OnDocumentChanged -= OnDocumentChanged;
                // The handler is detached before anything is written, because the save changes the
                // document and OnDocumentChanged would otherwise reload the page and overwrite the
                // values being saved. The finally block always attaches it again, on success and
                // on failure.
                LogSrv.Instance.Info("SaveAndReturn is called - OnDocumentChanged event is disabled");

                // --- Save UI values to Project.Data ---
                await _projectService.SaveActiveProject(Project.Id);
                // UI values are copied into Project.Data before SaveProjectDataAsync runs inside
                // the transaction group, so that group writes the values shown on the page.
                Project.Data.MuniType = SelectedMuniType;
                Project.Data.AssignBuildingNumber = AssignBuildingNumber;
                Project.Data.BuildingNum = BuildingNumber;
                // When templates are enabled but none is selected, the null-conditional stores
                // null rather than NonSavedValue.
                Project.Data.DefaultViewTemplateId = IsSelectViewTemplate
                    ? SelectedViewTemplate?.Id
                    : Constants.NoneUniqueId;
                Project.Data.ElevationBase = SelectedElevationBase;
                // With a RELATIVE base a level must be selected, because SelectedLevel.Id is read
                // directly. Any exception lands in the catch below, which closes the window and
                // shows the save error.
                Project.Data.RelativeLevelId = (SelectedElevationBase == ElevationBaseEnum.RELATIVE)
                    ? SelectedLevel.Id
                    : Constants.NoneUniqueId;
                if (SelectedMuniType == MUNI_TYPE.JERUSALEM)
                {
                    // int.Parse throws on text that is not an integer. The earlier IsVerified
                    // check is what keeps these values parseable; a throw here also goes to the
                    // catch.
                    Project.Data.Scale = int.Parse(Scale);
                    Project.Data.ProjectName = ProjectName;
                    Project.Data.LotArea = int.Parse(LotArea);
                    Project.Data.BuildingHeight = int.Parse(BuildingHeight);
                }
                // Coordinates are written only for JERUSALEM and TEL_AVIV, the same types for
                // which IsCoordinatesVisible shows the inputs. Other types keep their stored
                // coordinates.
                if (SelectedMuniType == MUNI_TYPE.JERUSALEM || SelectedMuniType == MUNI_TYPE.TEL_AVIV)
                {
                    Project.Data.CoordX = int.Parse(CoordX);
                    Project.Data.CoordY = int.Parse(CoordY);
                }

                // Save all settings in a single Revit transaction group for undo-safety
                await new TransactionHelper().UsingTransactionGroupAsync(
                    ResourceEmbeddedSrv.Instance.GetResource("Str_ExecuteProjectCreationOptions"),
                    SaveProjectDataAsync);

                // Update status and optionally validate project
                StatusManager.IsNeedRefresh = true;
                if (_applicationSettingsService.ApplicationSettings.BehavioursSettings.IsAutomaticCheck)
                {
                    Project.Validation();
                }

                LogSrv.Instance.Info("SaveAndReturn is finished - OnDocumentChanged event is enable");

                // Close the window
                ((MetroWindow)obj).Close();
            }
            catch (Exception ex)
            {
                // Handle errors and close window
                ((MetroWindow)obj).Close();
                var msg = ResourceEmbeddedSrv.Instance.GetResource("ErrMsg_SaveSettings");
                var msgFull = ExceptionMsg.GetMsg(ex);
                PageMngr.SetActivePage<NotificationPage>(msg, null);
                LogSrv.Instance.Error(msgFull);
            }
            finally
            {
                // Re-subscribe to document change events
                _applicationData.OnDocumentChanged += OnDocumentChanged;
            }
        }

        private async Task SaveProjectDataAsync()
        {
            await _projectService.SaveProjectData(Project);
        }

        /// <summary>
        /// Prompts the user to pick a point in the Revit model in the configured coordinate system
        /// and updates the UI coordinate fields when a point was picked.
        /// </summary>
        private async void PickPointAsync()
        {
            double[] point = await RevitCoordinationHelper.PickPoint(
                _applicationSettingsService.ApplicationSettings.BehavioursSettings.CoordSystem);

            if (point != null)
            {
                // The cast truncates toward zero: 123.9 becomes "123" and -123.9 becomes "-123",
                // so the text always passes the integer validation. A null result means no point
                // was picked and the fields stay unchanged.
                CoordX = ((int)point[0]).ToString();
                CoordY = ((int)point[1]).ToString();
            }
        }


        /// <summary>
        /// Updates coordinate fields from project point when "Project" point is selected.
        /// </summary>
        private void UpdateProjectPoints()
        {
            // The result is indexed as X at 0 and Y at 1 in the configured coordinate system.
            var coords = _projectService.GetProjectCoordXY(_applicationSettingsService.ApplicationSettings.BehavioursSettings.CoordSystem);
            CoordX = coords[0].ToString();
            CoordY = coords[1].ToString();
        }

        /// <summary>
        /// Updates coordinate fields from selected link point when "Link" point is selected.
        /// </summary>
        private void UpdateLinksPoints()
        {
            // Link mode with no links keeps whatever coordinates are already shown.
            if (SelectedLink == null)
                return;
            CoordX = SelectedLink.CoordX.ToString();
            CoordY = SelectedLink.CoordY.ToString();
        }

        /// <summary>
        /// Handles the user's request to switch the municipality type in the wizard UI.
        /// Displays a modal dialog that blocks the current UI until the user confirms or cancels the action.
        /// After showing the dialog, performs the logic based on the user's response.
        /// </summary>
        /// <param name="o">The combobox control that the command is attached to in the XAML.</param>
        private async void SetMuniType(object o)
        {
            // The guard stops the selection change raised by the revert or apply below from
            // opening a second dialog. It also stops one when SetProjectAsync reloads the page
            // under the same flag.
            if (_pageLoadInProgress)
                return;

            // Get the combobox control (the source of the selection change)
            if (o is HeaderedCombobox control)
            {
                // Find the parent window (so we can show a modal dialog over it)
                var window = ControlsHelper.FindParent<BaseDialogWindow>(control);
                if (window != null)
                {
                    var oldSelectedMuniType = SelectedMuniType;
                    var pendingSelectedMuniType = PendingSelectedMuniType;
                    // Nothing to confirm when the combobox already shows the applied type, for
                    // example after a revert.
                    if (oldSelectedMuniType.Equals(pendingSelectedMuniType))
                        return;
                    // Ask the user to confirm or cancel the municipality type change.
                    var resultDlg = await window.ShowAffirmativeAndNegativeMessageAsync(
                        ResourceEmbeddedSrv.Instance.GetResource("Str_DialogHeader_Attention") ?? "",
                        ResourceEmbeddedSrv.Instance.GetResource("Str_ProceedProjectChange") ?? ""
                    );

                    if (resultDlg == MessageDialogResult.Negative)
                    {
                        // User declined: Revert the pending selection without triggering further events
                        _pageLoadInProgress = true;
                        // Only the pending value is reverted; SelectedMuniType was never changed,
                        // so visibility and validation stay as they were.
                        PendingSelectedMuniType = oldSelectedMuniType;
                        _pageLoadInProgress = false;
                    }
                    else
                    {
                        // Apply the municipality type change
                        _pageLoadInProgress = true;
                        // Setting SelectedMuniType also syncs PendingSelectedMuniType and raises
                        // all visibility flags.
                        SelectedMuniType = pendingSelectedMuniType;
                        _pageLoadInProgress = false;
                    }
                }
            }
        }


        /// <summary>
        /// Handles the logic for editing a project.
        /// For a new project, hides the current window and opens the project creation wizard,
        /// restoring and closing the current window once the wizard closes.
        /// For a saved project with area scheme data, asks the user to confirm and reloads the project settings.
        /// </summary>
        /// <param name="o">Expects a UserControl hosted in the current dialog window.</param>
        private async Task SetEditProjectAsync(object o)
        {
            if (!(o is UserControl control))
                return;
            var window = ControlsHelper.FindParent<BaseDialogWindow>(control);
            if (window == null)
                return;
            try
            {
                // Ensure a project exists
                if (Project == null)
                {
                    return;
                }

                // Branch logic based on project saved status
                if (Project.Id == Constants.NoneUniqueId)
                {
                    // This window is only hidden, not closed, while the wizard is open. The
                    // Closing handler below shows it and then closes it, so it never outlives the
                    // wizard.
                    window.Visibility = Visibility.Collapsed;
                    var dialog = _applicationDialogsService.ShowWindow<ProjectCreationWizardWindow>();
                    dialog.Closing += (sender, args) =>
                    {
                        try
                        {
                            window.Visibility = Visibility.Visible;
                            window.Close();
                        }
                        catch (AAreaException ex)
                        {
                            var msg = ex.Message;
                            var msgFull = ExceptionMsg.GetMsg(ex);
                            PageMngr.SetActivePage<NotificationPage>(msg, null);
                            LogSrv.Instance.Error(msgFull);
                        }
                        catch (Exception ex)
                        {
                            var msg = ResourceEmbeddedSrv.Instance.GetResource(WizardClosingErrorResourceKey);
                            var msgFull = ExceptionMsg.GetMsg(ex);
                            PageMngr.SetActivePage<NotificationPage>(msg, null);
                            LogSrv.Instance.Error(msgFull);
                        }
                    };
                }
                else
                {
                    // A saved project without stored area scheme data for its Id is left as is,
                    // and no dialog is shown.
                    if (string.IsNullOrEmpty(_intenalDataStorageProvider.Load(SD.NEW_SCHEMA_GUID, nameof(DL.Models.AreaSchemaDataDM), Project.Id)))
                        return;

                    var resultDlg = await window.ShowAffirmativeAndNegativeMessageAsync(
                    ResourceEmbeddedSrv.Instance.GetResource("Str_DialogHeader_NewAreaSchemeCreation") ?? "",
                    ResourceEmbeddedSrv.Instance.GetResource("Str_ActiveAreaSchemeCreation") ?? ""
                );

                    // Only reload if user confirms (i.e., "Yes")
                    if (resultDlg == MessageDialogResult.Affirmative)
                    {
                        // The flag is held across the reload so the muni type assignment inside
                        // SetProjectAsync does not open the change-confirmation dialog.
                        _pageLoadInProgress = true;
                        await SetProjectAsync();
                        _pageLoadInProgress = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // The window is closed before the notification page is set, so the message is not
                // shown over a dialog that is going away.
                window.Close();
                // Handle and log errors
                var msg = ResourceEmbeddedSrv.Instance.GetResource("PowerAreaNew_EditExistingErr");
                var msgFull = ExceptionMsg.GetMsg(ex);
                PageMngr.SetActivePage<NotificationPage>(msg, null);
                LogSrv.Instance.Error(msgFull);
            }
        }


        #endregion

        /// <summary>
        /// Handles document change events for the project settings page.
        /// Reloads the page and, when the project list changed and no project is active,
        /// selects the project whose element was just added to the document.
        /// </summary>
        public override void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            // --- Get list of ElementId of the elements added to the Revit document
            var addedElements = e.GetAddedElementIds();
            // Added ids are read before the reload, then matched against the refreshed project
            // list.
            PageLoaded(null);

            // --- Only process if the number of projects has changed (could be added/removed)
            if (Projects.Count != _projectsCount)
            {
                // If no active project, but one now exists, select it
                if (_projectService.GetActiveProject() == null)
                {
                    // A project matches when its ElementId string equals the added ElementId's
                    // text form.
                    var addedProject = Projects.FirstOrDefault(x => addedElements.Any(y => x.ElementId == y.ToString()));
                    if (addedProject != null)
                    {
                        Project = addedProject;
                    }
                }
            }


        }
        /// <summary>
        /// Both predicates read Project.Data of the current Project, so they need a saved project
        /// with loaded data.
        /// </summary>
        private bool IsCurrentLevel(LevelPM l) => l.Id == Project.Data.RelativeLevelId;
        private bool IsDefaultViewTemplate(BaseAreaPlanPM a) => a.Id == Project.Data.DefaultViewTemplateId;


   }
}

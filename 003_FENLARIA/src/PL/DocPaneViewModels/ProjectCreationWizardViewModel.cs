using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FENLARIA.BL.BuisinessServices;
using FENLARIA.BL.Models;
using FENLARIA.DL.DataServices;
using FENLARIA.DL.Helpers;
using FENLARIA.DL.Models;
using FENLARIA.DL.RevitAccess;
using FENLARIA.DL.RevitAccess.Helpers;
using FENLARIA.PL.Helpers;
using FENLARIA.PL.ViewModels;
using FENLARIA.SL;
using FENLARIA.Utils;
using BaseAreaPlanPM = FENLARIA.PL.Models.BaseAreaPlanPM;
using BuildingPM = FENLARIA.PL.Models.BuildingPM;
using ElevationBaseEnum = FENLARIA.PL.Models.ElevationBaseEnum;
using LevelPM = FENLARIA.PL.Models.LevelPM;
using LinkPM = FENLARIA.PL.Models.LinkPM;
using MUNI_TYPE = FENLARIA.PL.Models.MUNI_TYPE;
using ProjectPM = FENLARIA.PL.Models.ProjectPM;

namespace FENLARIA.PL.DocPaneViewModels
{
    /// <summary> ViewModel для создания проекта </summary>
    public class ProjectCreationWizardViewModel : BasePageViewModel, IDataErrorInfo
    {
        #region Поля
        /// <summary> Сервис проекта </summary>
        private readonly IProjectService _projectService;

        /// <summary> Сервис данных </summary>
        private readonly IDataService _dataService;

        /// <summary> Сервис работы с настройками приложения </summary>
        private readonly IApplicationSettingsService _applicationSettingsService;

        /// <summary> Интерфейс работы со внешним API Revit </summary>
        private readonly IRevitDataProvider _revitDataProvider;

        /// <summary>  Сервис проверки имен на совпадение при создании элементов в модели </summary>
        private readonly IRevitNamingValidator _revitNamingValidator;

        /// <summary> Сервис работы с данными внутри Revit </summary>
        private readonly IInternalDataRepository _internalDataRepository;

        /// <summary> Коллекция типов муниципалитетов </summary>
        private ObservableCollection<MUNI_TYPE> _muniTypes;

        /// <summary> Выбранный тип муниципалитета </summary>
        private MUNI_TYPE? _selectedMuniType;

        /// <summary> _projects </summary>
        private ObservableCollection<ProjectPM> _projects = new ObservableCollection<ProjectPM>();

        /// <summary> Выбранный проект </summary>
        private ProjectPM _project;

        /// <summary> Коллекция шаблонов схем помещений </summary>
        private ObservableCollection<BaseAreaPlanPM> _viewTemplates;

        /// <summary> Выбранный шаблон схемы помещения </summary>
        private BaseAreaPlanPM _selectedViewTemplate;

        /// <summary> _scale </summary>
        private string _scale;

        /// <summary> _projectName </summary>
        private string _projectName;

        /// <summary> _lotArea </summary>
        private string _lotArea;

        /// <summary> _buildingHeight </summary>
        private string _buildingHeight;

        /// <summary> Коллекция зданий </summary>
        private ObservableCollection<BuildingNode> _buildings;

        /// <summary> Коллекция уровней </summary>
        private ObservableCollection<LevelPM> _levels;

        /// <summary> Признак указывает на то, что будет выбиратся вы существующий шаблон или создан новый </summary>
        private bool _isSelectViewTemplate;

        /// <summary> Признак указывает на то, что создание схемы будет выполнено автоматически </summary>
        private bool _automaticAreaSchema;

        /// <summary> Признак доступности выбора готового проекта(если выполняется автоматическое создание проекта, то выбор запрещен) </summary>
        public bool IsSelectProjectEnabled => !AutomaticAreaSchema;

        /// <summary> X </summary>
        private string _coordX;

        /// <summary> Y </summary>
        private string _coordY;

        /// <summary> _isUserPoint </summary>
        private bool _isUserPoint;
        
        /// <summary> _isEnterPoint </summary>
        private bool _isEnterPoint = true;

        /// <summary> _isPickPoint </summary>
        private bool _isPickPoint;

        /// <summary> _isProjectPoint </summary>
        private bool _isProjectPoint = true;

        /// <summary> _isLinkPoint </summary>
        private bool _isLinkPoint;

        /// <summary> Коллекция связей </summary>
        private ObservableCollection<LinkPM> _links;

        /// <summary> Выбранная связь </summary>
        private LinkPM _selectedLink;

        /// <summary>
        /// Типы системы отсчета высотных отметок
        /// </summary>
        private ObservableCollection<ElevationBaseEnum> _elevationBases;

        /// <summary>
        /// Выбранный тип системы отсчета высотных отметок
        /// </summary>
        private ElevationBaseEnum _selectedElevationBase;

        /// <summary> Выбранный уровень </summary>
        private LevelPM _selectedLevel;

        #endregion Поля

        #region Свойства
        /// <summary> Признак указывает, что для выбранного муниципалитета нужны координаты </summary>
        public bool IsCoordinatesVisible => SelectedMuniType == MUNI_TYPE.JERUSALEM || SelectedMuniType == MUNI_TYPE.TEL_AVIV;

        /// <summary> Признак указывает, что это Jerusalem </summary>
        public bool IsJerusalemPropVisible => SelectedMuniType == MUNI_TYPE.JERUSALEM;

        /// <summary> Признак указывает, что здание может быть удалено </summary>
        public bool IsCanRemmoveBuilding => Buildings?.Count > 1;

        /// <summary> Признак указывает, что можно перейти к следующему шагу </summary>
        public bool IsBuildingNextEnabled
        {
            get
            {
                // A missing or empty list keeps Next disabled. Otherwise every building must have
                // passed its own validation.
                if (Buildings?.Count > 0)
                {
                    if (Buildings.All(x => x.IsVerified))
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Признак указывает, что можно начать выполнение последнего действия для создания схемы помещения
        /// </summary>
        public bool IsCanStart
        {
            get
            {
                // True when any building has at least one checked level.
                var isBuildings = Buildings?.Any(x =>
                    x.Levels?.Any(b =>
                        b.IsChecked) == true) == true;

                // A new project has no existing plans, so only checked levels count.
                if (AutomaticAreaSchema)
                    return isBuildings;

                // With an existing project, a disabled level is one that already has a plan (see
                // EnableUseExistingPlan). That alone is enough to start, because its plan data
                // will be rewritten.
                var isExistSchema = Buildings?.Any(x =>
                    x.Levels?.Any(b =>
                        !b.IsEnabled) == true) == true;

                return isBuildings || isExistSchema;
            }
        }

        /// <summary> Признак указывает, что есть хотя бы одна связь </summary>
        public bool IsCanLinkPoint => Links?.Count > 0;

        /// <summary> Признак указывает, что базовый уровень может быть выбран </summary>
        public bool IsLevelsEnabled => SelectedElevationBase == ElevationBaseEnum.RELATIVE;

        /// <summary> Свойство для заголовка кнопки ОК в локализации </summary>
        public string BTN_OK => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> Свойство для заголовка кнопки ОТМЕНА в локализации </summary>
        public string BTN_CANCEL => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> Свойство для заголовка кнопки ПРОДОЛЖИТЬ в локализации </summary>
        public string BTN_CONTINUE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> Свойство для заголовка кнопки НАЗАД в локализации </summary>
        public string BTN_BACK => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> Свойство для заголовка кнопки ПУСК в локализации </summary>
        public string BTN_START => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> свойство для текста подсказки о доступном действии на элементе представления в локализации </summary>
        public string DBL_CLICK_OPTS_DIALOG_TEXT_SELECT_AREA_NODE_EVENT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> свойство для текста подсказки о доступном действии на элементе заголовка таблицы в локализации </summary>
        public string DBL_CLICK_OPTS_DIALOG_DATAGRID_HEADER_ITEM => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> свойство для текста подсказки о доступном действии на заголовке таблицы в локализации </summary>
        public string DBL_CLICK_OPTS_DIALOG_DATAGRID_HEADER_EVENT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> свойство для заголовка выбора типа муниципалитета в локализации </summary>
        public string PROJ_SETTINGS_MUNI_TYPE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> PROJ_SETTINGS_BOX_HEADER_SELECT_CREATE_PROJ </summary>
        public string PROJ_SETTINGS_BOX_HEADER_SELECT_CREATE_PROJ => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> свойство для текста визама Текущий проект в локализации </summary>
        public string PROJ_SETTINGS_TEXT_WATERMARK_ACTIVE_PROJ => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> свойство для заголовка секции свойств проекта в локализации </summary>
        public string PROJ_SETTINGS_BOX_HEADER_PROPS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> PROJ_SETTINGS_TEXT_SCALE </summary>
        public string PROJ_SETTINGS_TEXT_SCALE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> PROJ_SETTINGS_TEXT_PROJ_NAME </summary>
        public string PROJ_SETTINGS_TEXT_PROJ_NAME => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> PROJ_SETTINGS_TEXT_LOT_AREA </summary>
        public string PROJ_SETTINGS_TEXT_LOT_AREA => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> PROJ_SETTINGS_TEXT_BUILD_HEIGHT </summary>
        public string PROJ_SETTINGS_TEXT_BUILD_HEIGHT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> свойство для заголовка секции свойств вида схемы помещения в локализации </summary>
        public string PROJ_SETTINGS_BOX_HEADER_VIEW_SWTTINGS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> свойство для текста выбора шаблона схемы помещения в локализации </summary>
        public string PROJ_SETTINGS_TEXT_VIEW_TEMPLATE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> PROJ_SETTINGS_TEXT_WATERMARK_DEF_VIEW_TEMPLATE </summary>
        public string PROJ_SETTINGS_TEXT_WATERMARK_DEF_VIEW_TEMPLATE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> свойство для заголовка свойств здания в локализации </summary>
        public string PROJ_SETTINGS_BOX_HEADER_BUILD_PROPS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> свойство для текста определения номера здания на уровне в локализации </summary>
        public string PROJ_SETTINGS_TEXT_ASSIGN_BUILD_NUM_TO_FLOORS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> PROJ_SETTINGS_TEXT_BUILD_NUM </summary>
        public string PROJ_SETTINGS_TEXT_BUILD_NUM => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> свойство для заголовка секции точки координат в локализации </summary>
        public string PROJ_SETTINGS_BOX_HEADER_COORD_POINT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        ///<summary> свойство для кнопки выбора точки системы координат в локализации </summary>
        public string PROJ_SETTINGS_BTN_PICK_POINT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> PROJ_SETTINGS_TEXT_USER_BASE_POINT </summary>
        public string PROJ_SETTINGS_TEXT_USER_BASE_POINT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> PROJ_SETTINGS_TEXT_PROJ_BASE_POINT </summary>
        public string PROJ_SETTINGS_TEXT_PROJ_BASE_POINT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> PROJ_SETTINGS_TEXT_LINK_BASE_POINT </summary>
        public string PROJ_SETTINGS_TEXT_LINK_BASE_POINT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary>
        /// Параметры высотных отметок
        /// </summary>
        public string PROJ_SETTINGS_BOX_HEADER_ELEVATION_BASE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> виджет высотных отметок: абсолютные </summary>
        public string PROJ_SETTINGS_DROPDOWN_WATERMARK_ELEVATION_BASE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> PROJ_SETTINGS_DROPDOWN_WATERMARK_RELATIVE_LVL </summary>
        public string PROJ_SETTINGS_DROPDOWN_WATERMARK_RELATIVE_LVL => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary>
        /// Заголовок раздела настроек проекта, относящихся к типу муниципалитета
        /// </summary>
        public string PROJ_SETTINGS_HEADER_BELOGNING_TO_MUNI_TYPE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> PROJ_SETTINGS_MUNICIPALITY </summary>
        public string PROJ_SETTINGS_MUNICIPALITY => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> заготовка на случай если пользователь  не заполнил поле </summary>
        public string WATERMARK_PLEASE_FILL => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> свойство для текста выбора существующего проекта в локализации </summary>
        public string PROJ_SETTINGS_SELECT_EXISTING_PROJ => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary>
        /// заготовка если пользователь еще не выбрал
        /// </summary>
        public string WATERMARK_PLEASE_SELECT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> кнопка  </summary>
        public string EDIT_PROJECT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> PROJ_SETTINGS_SET_VIEW_TEMPLATE </summary>
        public string PROJ_SETTINGS_SET_VIEW_TEMPLATE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> свойство для заголовка координат точки вставки в локализации </summary>
        public string PROJ_SETTINGS_SET_COORDINATES => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> PROJ_SETTINGS_PROJ_BASE_POINT_CURRENT_FILE </summary>
        public string PROJ_SETTINGS_PROJ_BASE_POINT_CURRENT_FILE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> PROJ_SETTINGS_PROJ_BASE_POINT_LINK_FILE </summary>
        public string PROJ_SETTINGS_PROJ_BASE_POINT_LINK_FILE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> PROJ_SETTINGS_PROJ_SELECT_LINK </summary>
        public string PROJ_SETTINGS_PROJ_SELECT_LINK => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> свойство для  режимы ввода координат в локализации </summary>
        public string PROJ_SETTINGS_PROJ_USER_DEFINED => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> свойство для записи на панели ввода точки вставки ввод координат вручную в локализации </summary>
        public string PROJ_SETTINGS_PROJ_ENTER_COORDS_MANUALLY => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> свойство для записи на панели ввода точки вставки выбор точки на экране в локализации </summary>
        public string PROJ_SETTINGS_PROJ_PICK_POINT_ON_CANVAS_ACTIVE_PANEL => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> свойство для кнопки для выбора точки вставки в локализации </summary>
        public string PROJ_SETTINGS_PROJ_BTN_PICK_NOW => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> свойство для заголовка автоматического создания схемы и проекта в локализации </summary>
        public string PROJ_SETTINGS_AUTOMATIC_NEW_AREA_SCHEME => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> WATERMARK_MUST_SELECT_MUNI_AREA </summary>
        public string WATERMARK_MUST_SELECT_MUNI_AREA => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> свойство для текста выбора уровней с которых создавятся схемы в локализации </summary>
        public string PROJ_SETTINGS_SELECT_LVLS_TO_CREATE_AREA_PLANS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> свойство для заголовка выбора создания новой схемы в локализации </summary>
        public string PROJ_SETTINGS_SET_NEW_AREA_PLAN => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> свойство для текста колонки уровень в локализации </summary>
        public string PLANS_CREATION_WINDOW_COLUMN_HEADER_LEVEL => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        /// <summary> свойство для текста колонки высотная отметка в локализации </summary>
        public string PLANS_CREATION_WINDOW_COLUMN_HEADER_ELEVATION => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        #endregion Свойства

        #region Binding Свойства
        /// <summary> Коллекция типов муниципалитетов </summary>
        public ObservableCollection<MUNI_TYPE> MuniTypes
        {
            get { return _muniTypes; }
            set
            {
                SetProperty(ref _muniTypes, value);
                OnPropertyChanged(nameof(MuniTypes));
            }
        }

        /// <summary> Выбранный тип муниципалитета </summary>
        public MUNI_TYPE? SelectedMuniType
        {
            get { return _selectedMuniType; }
            set
            {
                // Once a value is chosen, a null write is ignored, so a bound selector that clears
                // its selection cannot erase the choice. Null is accepted only while nothing is
                // set yet.
                if (value == null && _selectedMuniType != null) return;

                SetProperty(ref _selectedMuniType, value);
                OnPropertyChanged(nameof(SelectedMuniType));
                OnPropertyChanged(nameof(IsCoordinatesVisible));
                OnPropertyChanged(nameof(IsJerusalemPropVisible));

                // The validation rules for these fields depend on the municipality type. Raising
                // their change notifications makes the bindings query the error indexer again.
                OnPropertyChanged(nameof(Scale));
                OnPropertyChanged(nameof(LotArea));
                OnPropertyChanged(nameof(BuildingHeight));
                OnPropertyChanged(nameof(CoordX));
                OnPropertyChanged(nameof(CoordY));
            }
        }

        /// <summary> Коллекция проектов </summary>
        public ObservableCollection<ProjectPM> Projects
        {
            get { return _projects; }
            set
            {
                SetProperty(ref _projects, value);
            }
        }

        /// <summary> Выбранный проект </summary>
        public ProjectPM Project
        {
            get { return _project; }
            set
            {
                // Same null guard: a chosen project is never replaced by null.
                if (value == null && _project != null) return;

                SetProperty(ref _project, value);
                OnPropertyChanged(nameof(Project));

                // A different project changes which levels already hold plans, so the level flags
                // are recomputed.
                EnableUseExistingPlan();
            }
        }

        /// <summary> Коллекция шаблонов схем помещения </summary>
        public ObservableCollection<BaseAreaPlanPM> ViewTemplates
        {
            get { return _viewTemplates; }
            set
            {
                SetProperty(ref _viewTemplates, value);
                OnPropertyChanged(nameof(ViewTemplates));
            }
        }

        /// <summary> Выбранный шаблон схемы помещения </summary>
        public BaseAreaPlanPM SelectedViewTemplate
        {
            get { return _selectedViewTemplate; }
            set
            {
                if (value == null && _selectedViewTemplate != null) return;

                SetProperty(ref _selectedViewTemplate, value);
                OnPropertyChanged(nameof(SelectedViewTemplate));
            }
        }

        /// <summary> Scale </summary>
        public string Scale
        {
            get
            {
                return _scale;
            }
            set
            {
                SetProperty(ref _scale, value);
                OnPropertyChanged(nameof(Scale));
            }
        }

        /// <summary> ProjectName </summary>
        public string ProjectName
        {
            get
            {
                return _projectName;
            }
            set
            {
                SetProperty(ref _projectName, value);
                OnPropertyChanged(nameof(ProjectName));
            }
        }

        /// <summary> LotArea </summary>
        public string LotArea
        {
            get
            {
                return _lotArea;
            }
            set
            {
                SetProperty(ref _lotArea, value);
                OnPropertyChanged(nameof(LotArea));
            }
        }

        /// <summary> BuildingHeight </summary>
        public string BuildingHeight
        {
            get
            {
                return _buildingHeight;
            }
            set
            {
                SetProperty(ref _buildingHeight, value);
                OnPropertyChanged(nameof(BuildingHeight));
            }
        }

        /// <summary> Коллекция зданий </summary>
        public ObservableCollection<BuildingNode> Buildings
        {
            get
            {
                return _buildings;
            }
            set
            {
                SetProperty(ref _buildings, value);
                OnPropertyChanged(nameof(Buildings));
            }
        }

        /// <summary> Коллекция уровней </summary>
        public ObservableCollection<LevelPM> Levels
        {
            get
            {
                return _levels;
            }
            set
            {
                SetProperty(ref _levels, value);
                OnPropertyChanged(nameof(Levels));
            }
        }

        /// <summary> Признак указывает на то, что необходимо выбрать шаблон схемы или создать его </summary>
        public bool IsSelectViewTemplate
        {
            get => _isSelectViewTemplate;
            set
            {
                SetProperty(ref _isSelectViewTemplate, value);
                OnPropertyChanged(nameof(IsSelectViewTemplate));
            }
        }

        /// <summary> Признак указывает на то, что создание схем и проекта будет выполнено автоматически </summary>
        public bool AutomaticAreaSchema
        {
            get { return _automaticAreaSchema; }
            set
            {
                SetProperty(ref _automaticAreaSchema, value);
                OnPropertyChanged(nameof(AutomaticAreaSchema));
                OnPropertyChanged(nameof(IsSelectProjectEnabled));

                // Switching between automatic and manual mode changes whether levels with existing
                // plans are locked.
                EnableUseExistingPlan();
            }
        }

        /// <summary> CoordX </summary>
        public string CoordX
        {
            get
            {
                return _coordX;
            }
            set
            {
                SetProperty(ref _coordX, value);
                OnPropertyChanged(nameof(CoordX));
            }
        }

        /// <summary> CoordY </summary>
        public string CoordY
        {
            get
            {
                return _coordY;
            }
            set
            {
                SetProperty(ref _coordY, value);
                OnPropertyChanged(nameof(CoordY));
            }
        }

        /// <summary> Признак указывает, что была выбрана пользовательская точка </summary>
        public bool IsUserPoint
        {
            get
            {
                return _isUserPoint;
            }
            set
            {
                SetProperty(ref _isUserPoint, value);
                OnPropertyChanged(nameof(IsUserPoint));
                // Raises the computed visibility flags that depend on this one.
                OnPropertyChanged(nameof(IsCoordinateInputVisible));
                OnPropertyChanged(nameof(IsPickButtonVisisble));
            }
        }

        /// <summary> Признак указывает, что выбран способ ввода точки вручную </summary>
        public bool IsEnterPoint
        {
            get 
            { 
                return _isEnterPoint; 
            }
            set 
            { 
                SetProperty(ref _isEnterPoint, value); 
                OnPropertyChanged(nameof(IsEnterPoint)); 
                OnPropertyChanged(nameof(IsCoordinateInputVisible));  
            }
        }

        /// <summary> Признак указывает, видима ли панель ввода координат </summary>
        public bool IsCoordinateInputVisible => IsUserPoint && IsEnterPoint;

        /// <summary> Признак указывает, что был выбран способ выбора точки "На экране" </summary>
        public bool IsPickPoint
        {
            get
            {
                return _isPickPoint;
            }
            set
            {
                SetProperty(ref _isPickPoint, value);
                OnPropertyChanged(nameof(IsPickPoint));
                OnPropertyChanged(nameof(IsPickButtonVisisble));
            }
        }

        /// <summary> Признак указывает, видима ли кнопка ввода точки из панели </summary>
        public bool IsPickButtonVisisble => IsUserPoint && IsPickPoint;

        /// <summary> Признак указывает, что была выбрана точка проекта </summary>
        public bool IsProjectPoint
        {
            get
            {
                return _isProjectPoint;
            }
            set
            {
                SetProperty(ref _isProjectPoint, value);
                OnPropertyChanged(nameof(IsProjectPoint));

                // Runs whenever the value is true, even if it was already true. Assigning true
                // again re-reads the project base point and overwrites the current coordinates.
                if (IsProjectPoint)
                    SetPointProject();
            }
        }

        /// <summary> Признак указывает, что была выбрана точка связи </summary>
        public bool IsLinkPoint
        {
            get
            {
                return _isLinkPoint;
            }
            set
            {
                SetProperty(ref _isLinkPoint, value);
                OnPropertyChanged(nameof(IsLinkPoint));

                // Same as IsProjectPoint: any assignment that leaves the flag true reapplies the
                // selected link's coordinates.
                if (IsLinkPoint)
                    SetPointLink();
            }
        }

        /// <summary> Коллекция связей </summary>
        public ObservableCollection<LinkPM> Links
        {
            get
            {
                return _links;
            }
            set
            {
                SetProperty(ref _links, value);
                OnPropertyChanged(nameof(Links));
                // IsCanLinkPoint depends on the link count.
                OnPropertyChanged(nameof(IsCanLinkPoint));
            }
        }

        /// <summary> Выбранная связь </summary>
        public LinkPM SelectedLink
        {
            get
            {
                return _selectedLink;
            }
            set
            {
                if (value == null && _selectedLink != null) return;

                SetProperty(ref _selectedLink, value);
                OnPropertyChanged(nameof(SelectedLink));

                // Switching the link while link mode is active moves the coordinates to the new
                // link's point.
                if (IsLinkPoint)
                    SetPointLink();
            }
        }

        /// <summary>
        /// Типы системы отсчета высотных отметок
        /// </summary>
        public ObservableCollection<ElevationBaseEnum> ElevationBases
        {
            get
            {
                return _elevationBases;
            }
            set
            {
                SetProperty(ref _elevationBases, value);
                OnPropertyChanged(nameof(ElevationBases));
            }
        }

        /// <summary>
        /// Выбранный тип системы отсчета высотных отметок
        /// </summary>
        public ElevationBaseEnum SelectedElevationBase
        {
            get
            {
                return _selectedElevationBase;
            }
            set
            {
                SetProperty(ref _selectedElevationBase, value);
                OnPropertyChanged(nameof(SelectedElevationBase));
                // Levels are selectable only for RELATIVE, and ElevationDelta depends on the base.
                OnPropertyChanged(nameof(IsLevelsEnabled));
                OnPropertyChanged(nameof(ElevationDelta));
            }
        }

        /// <summary> Выбранный уровень </summary>
        public LevelPM SelectedLevel
        {
            get
            {
                return _selectedLevel;
            }
            set
            {
                if (value == null && _selectedLevel != null) return;

                SetProperty(ref _selectedLevel, value);
                OnPropertyChanged(nameof(SelectedLevel));
                // Under RELATIVE, ElevationDelta uses this level's elevation.
                OnPropertyChanged(nameof(ElevationDelta));
            }
        }

        /// <summary>
        /// Определяет высотную отметку которая будет отнимаетья от  значений высотных отметок в планах
        /// </summary>
        public double ElevationDelta
        {
            get
            {
                switch (SelectedElevationBase)
                {
                    case ElevationBaseEnum.RELATIVE:
                        // Zero when no level is selected.
                        return SelectedLevel?.Elevation ?? 0;
                    case ElevationBaseEnum.PROJECT:
                        // Read from the service on every access, not cached.
                        return _projectService.GetProjectElevation();
                    case ElevationBaseEnum.ABSOLUTE:
                        return 0;
                    default:
                        return 0;
                }
            }
        }
        #endregion Binding Свойства

        #region IDataErrorInfo
        /// <summary> Ошибка </summary>
        public string Error => string.Empty;

        /// <summary> Возвращает ошибку для указанного столбца </summary>
        public string this[string columnName]
        {
            get
            {
                // Besides returning a message, each case updates IsVerified as a side effect. A
                // failing field sets it false and returns at once. A passing field falls through
                // to SetIsVerified, which rechecks the whole form for the current municipality.
                switch (columnName)
                {
                    case nameof(Scale):
                        // COMMON and COMMON_2 do not use the project properties, so any text in
                        // them passes.
                        if ((SelectedMuniType == MUNI_TYPE.COMMON || SelectedMuniType == MUNI_TYPE.COMMON_2))
                        {
                            IsVerified = true;
                            break;
                        }

                        if (string.IsNullOrWhiteSpace(Scale))
                        {
                            IsVerified = false;
                            return ResourceEmbeddedSrv.Instance.GetResource("WATERMARK_PLEASE_FILL");
                        }

                        // int.TryParse accepts surrounding whitespace and a leading sign, but not
                        // decimals or digit grouping, and it fails past the int range. For
                        // example, " 100 " passes, while "12.5" and "3000000000" fail as not an
                        // integer.
                        if (!int.TryParse(Scale, out var _))
                        {
                            IsVerified = false;
                            return ResourceEmbeddedSrv.Instance.GetResource("WATERMARK_MUST_BE_INT");
                        }
                        // Parse cannot throw here because TryParse succeeded just above. Scale
                        // must be at least 1, so "0" and "-5" are rejected.
                        if (int.Parse(Scale) < 1)
                        {
                            IsVerified = false;
                            return ResourceEmbeddedSrv.Instance.GetResource("WATERMARK_MUST_BE_POSITIVE");
                        }
                        break;

                    case nameof(ProjectName):
                        if (SelectedMuniType == MUNI_TYPE.COMMON || SelectedMuniType == MUNI_TYPE.COMMON_2)
                        {
                            IsVerified = true;
                            break;
                        }

                        if (!_revitNamingValidator.IsValidRevitName(ProjectName, out string msg))
                        {
                            IsVerified = false;
                            return msg;
                        }
                        break;

                    case nameof(LotArea):
                        if (SelectedMuniType == MUNI_TYPE.COMMON || SelectedMuniType == MUNI_TYPE.COMMON_2)
                        {
                            IsVerified = true;
                            break;
                        }

                        if (string.IsNullOrWhiteSpace(LotArea))
                        {
                            IsVerified = false;
                            return ResourceEmbeddedSrv.Instance.GetResource("WATERMARK_PLEASE_FILL");
                        }
                        // Any integer passes, including 0 and negative values.
                        if (!int.TryParse(LotArea, out var _))
                        {
                            IsVerified = false;
                            return ResourceEmbeddedSrv.Instance.GetResource("WATERMARK_MUST_BE_INT");
                        }
                        break;

                    case nameof(BuildingHeight):
                        if (SelectedMuniType == MUNI_TYPE.COMMON || SelectedMuniType == MUNI_TYPE.COMMON_2)
                        {
                            IsVerified = true;
                            break;
                        }
                        if (string.IsNullOrWhiteSpace(BuildingHeight))
                        {
                            IsVerified = false;
                            return ResourceEmbeddedSrv.Instance.GetResource("WATERMARK_PLEASE_FILL");
                        }
                        if (!int.TryParse(BuildingHeight, out var _))
                        {
                            IsVerified = false;
                            return ResourceEmbeddedSrv.Instance.GetResource("WATERMARK_MUST_BE_INT");
                        }

                        // Unlike Scale, zero is allowed for the height: "0" passes and "-1" fails.
                        if (int.Parse(BuildingHeight) < 0)
                        {
                            IsVerified = false;
                            return ResourceEmbeddedSrv.Instance.GetResource("WATERMARK_MUST_BE_NOT_NEGATIVE");
                        }
                        break;

                    case nameof(CoordX):
                        // The coordinate checks have no municipality-type shortcut, unlike the
                        // fields above.
                        if (string.IsNullOrWhiteSpace(CoordX))
                        {
                            IsVerified = false;
                            return ResourceEmbeddedSrv.Instance.GetResource("WATERMARK_PLEASE_FILL");
                        }
                        if (!int.TryParse(CoordX, out var _))
                        {
                            IsVerified = false;
                            return ResourceEmbeddedSrv.Instance.GetResource("WATERMARK_MUST_BE_INT");
                        }
                        break;

                    case nameof(CoordY):
                        if (string.IsNullOrWhiteSpace(CoordY))
                        {
                            IsVerified = false;
                            return ResourceEmbeddedSrv.Instance.GetResource("WATERMARK_PLEASE_FILL");
                        }
                        if (!int.TryParse(CoordY, out var _))
                        {
                            IsVerified = false;
                            return ResourceEmbeddedSrv.Instance.GetResource("WATERMARK_MUST_BE_INT");
                        }
                        break;
                }

                // Reached only when the requested field passed. Rechecking all fields stops one
                // valid field from marking the whole form verified.
                SetIsVerified();

                return string.Empty;
            }
        }

        /// <summary> Установить признак IsVerified </summary>
        private void SetIsVerified()
        {
            // With no municipality chosen, the form is never verified.
            if (SelectedMuniType == null)
            {
                IsVerified = false;
                return;
            }

            switch (SelectedMuniType)
            {
                case MUNI_TYPE.COMMON:
                    IsVerified = Verify_COMMON();
                    break;
                case MUNI_TYPE.COMMON_2:
                    IsVerified = Verify_COMMON();
                    break;
                case MUNI_TYPE.JERUSALEM:
                    IsVerified = Verify_Jerusalem();
                    break;
                case MUNI_TYPE.TEL_AVIV:
                    IsVerified = Verify_Tel_Aviv();
                    break;
                default:
                    IsVerified = false;
                    break;
            }
        }

        /// <summary> Признак VerifyParam для Общего </summary>
        private bool Verify_COMMON()
        {
            // The common types need no project properties or coordinates.
            return true;
        }

        /// <summary> Признак VerifyParam для Jerusalem </summary>
        private bool Verify_Jerusalem()
        {
            // These conditions mirror the Scale, ProjectName, LotArea, BuildingHeight, CoordX and
            // CoordY cases of the indexer. A rule changed in one place has to change in the other, or the two will
            // disagree about validity.
            bool isScaleCorrect = !string.IsNullOrWhiteSpace(Scale) && int.TryParse(Scale, out var _) && int.Parse(Scale) >= 1;
            bool isProjectNameVerify = _revitNamingValidator.IsValidRevitName(ProjectName, out string _);
            bool isLotArea = !string.IsNullOrWhiteSpace(LotArea) && int.TryParse(LotArea, out var _);
            bool isBuildingHeight = !string.IsNullOrWhiteSpace(BuildingHeight) && int.TryParse(BuildingHeight, out var _) && int.Parse(BuildingHeight) >= 0;
            bool isX = !string.IsNullOrWhiteSpace(CoordX) && int.TryParse(CoordX, out var _);
            bool isY = !string.IsNullOrWhiteSpace(CoordY) && int.TryParse(CoordY, out var _);

            return isScaleCorrect && isProjectNameVerify && isLotArea && isBuildingHeight && isX && isY;
        }

        /// <summary> Признак VerifyParam для Tel_Aviv </summary>
        private bool Verify_Tel_Aviv()
        {
            // Tel Aviv needs only the coordinate pair; the project properties are not checked.
            bool isX = !string.IsNullOrWhiteSpace(CoordX) && int.TryParse(CoordX, out var _);
            bool isY = !string.IsNullOrWhiteSpace(CoordY) && int.TryParse(CoordY, out var _);

            return isX && isY;
        }
        #endregion IDataErrorInfo

        #region [RelayCommand]

        /// <summary> Команда - Пуск </summary>
        public ICommand StartCommand { get; private set; }

        /// <summary>
        /// Add Building Command
        /// </summary>
        public ICommand AddBuildingCommand { get; private set; }

        /// <summary>
        /// Remove Building Command
        /// </summary>
        public ICommand RemoveBuildingCommand { get; private set; }

        /// <summary>
        /// Next Click Command
        /// </summary>
        public ICommand NextClickCommand { get; private set; }

        /// <summary>
        /// Back Click Command
        /// </summary>
        public ICommand BackClickCommand { get; private set; }

        /// <summary>
        /// Pick Point Command
        /// </summary>
        public ICommand PickPointCommand { get; private set; }

        /// <summary>
        /// Close Command
        /// </summary>
        public ICommand CloseCommand { get; private set; }

        /// <summary>
        /// Set Muni Type Command
        /// </summary>
        public ICommand SetMuniTypeCommand { get; private set; }

        /// <summary>
        /// Set Project Command
        /// </summary>
        public ICommand SetProjectCommand { get; private set; }
        #endregion [RelayCommand]

        #region Конструктор
        /// <summary> Конструктор </summary>
        public ProjectCreationWizardViewModel(
            IProjectService projectService,
            IDataService dataService,
            IApplicationSettingsService applicationSettingsService,
            IRevitDataProvider revitDataProvider,
            IRevitNamingValidator revitNamingValidator,
            IInternalDataRepository internalDataRepository)
        {
            // Uses only resources, not the injected services, so it can run before they are
            // assigned.
            SetTitle();

            _projectService = projectService;
            _dataService = dataService;
            _applicationSettingsService = applicationSettingsService;
            _revitDataProvider = revitDataProvider;
            _revitNamingValidator = revitNamingValidator;
            _internalDataRepository = internalDataRepository;

            // ########################################
            // # Инициализация команд

            // Command
            StartCommand = new RelayCommand<object>(StartCommand_Executed);
            // Add Building Command
            AddBuildingCommand = new RelayCommand<object>(AddBuildingCommand_Executed);
            // Remove Building Command
            RemoveBuildingCommand = new RelayCommand<object>(RemoveBuildingCommand_Executed);
            // Next Click Command
            NextClickCommand = new RelayCommand<object>(NextClickCommand_Executed);
            // Back Click Command
            BackClickCommand = new RelayCommand<object>(BackClickCommand_Executed);
            // Close Command
            CloseCommand = new RelayCommand<object>(Close);
            // Pick Point Command
            PickPointCommand = new RelayCommand(PickPointCommand_Executed);
            // Set Muni Type Command
            SetMuniTypeCommand = new RelayCommand<object>(SetMuniTypeCommand_Executed);
            // Set Project Command
            SetProjectCommand = new AsyncRelayCommand<object>(SetProjectCommand_Executed);

            // ########################################
        }
        #endregion Конструктор

        #region Методы

        /// <summary> Установка заголовка окна </summary>
        public override void SetTitle()
        {
            base.SetTitle();

            // Example: a base title "X" becomes "X_" followed by the localized task name.
            Title = Title + "_" + ResourceEmbeddedSrv.Instance.GetResource("TASK_CREATE_PROJ_PLAN_AREA");
        }

        /// <summary> Асинхронная команда </summary>
        public override async Task PageLoadedAsync(object obj = null)
        {
            // Selects the project base point first, which also fills CoordX and CoordY from it.
            IsProjectPoint = true;

            Projects = _projectService.GetProjects();
            // Buildings is still null here, so the level refresh this setter triggers does nothing
            // yet.
            AutomaticAreaSchema = true;
            // Null when the document has no projects. The setter accepts it because no project was
            // set before.
            Project = Projects.FirstOrDefault();

            // Ordered by each value's description text, so the list follows the display names
            // rather than enum order.
            MuniTypes = new ObservableCollection<MUNI_TYPE>(Enum.GetValues(typeof(MUNI_TYPE)).Cast<MUNI_TYPE>().OrderBy(x => EnumHelper.GetDescription(x)).ToList());
            ElevationBases = new ObservableCollection<ElevationBaseEnum>(Enum.GetValues(typeof(ElevationBaseEnum)).Cast<ElevationBaseEnum>().ToList());
            Levels = await _projectService.GetLevels();
            SelectedLevel = Levels?.FirstOrDefault();

            ViewTemplates = _projectService.GetAreaPlanTemplates();

            Links = _projectService.GetLinks(_applicationSettingsService.ApplicationSettings.BehavioursSettings.CoordSystem);
            // With no links this is null, and link mode stays unavailable through IsCanLinkPoint.
            SelectedLink = Links.FirstOrDefault();

            Buildings = new ObservableCollection<BuildingNode>();

            var building = new BuildingNode
            {
                Id = Guid.NewGuid().ToString(),
                Levels = new ObservableCollection<LevelPM>(Levels.Select(CopyLevel)),
                Name = "1",
                Number = "1",
            };

            building.PropertyChanged += Building_PropertyChanged;

            Buildings.Add(building);

            // Subscribed after the first building is added, so that initial Add raises no handler;
            // later adds and removals do.
            Buildings.CollectionChanged += OnBuildingCollectionChanged;

        }

        /// <summary> Загрузить настройки выбранного проекта </summary>
        private async Task LoadProjectData()
        {
            // Fills the coordinates from the project base point. The stored CoordX and CoordY
            // assigned below then overwrite them, so the saved values win.
            IsProjectPoint = true;

            MuniTypes = new ObservableCollection<MUNI_TYPE>(Enum.GetValues(typeof(MUNI_TYPE)).Cast<MUNI_TYPE>().ToList());
            ElevationBases = new ObservableCollection<ElevationBaseEnum>(Enum.GetValues(typeof(ElevationBaseEnum)).Cast<ElevationBaseEnum>().ToList());

            SelectedMuniType = Project.Data.MuniType;
            Scale = Project.Data.Scale.ToString();
            ProjectName = Project.Data.ProjectName;
            LotArea = Project.Data.LotArea.ToString();
            BuildingHeight = Project.Data.BuildingHeight.ToString();
            CoordX = Project.Data.CoordX.ToString();
            CoordY = Project.Data.CoordY.ToString();

            Links = _projectService.GetLinks(_applicationSettingsService.ApplicationSettings.BehavioursSettings.CoordSystem);
            SelectedLink = Links.FirstOrDefault();

            var resultLevels = await _projectService.GetLevels();

            Levels = resultLevels;
            // Falls back to the first level when the stored relative level is not in the model.
            SelectedLevel = Levels.FirstOrDefault(x => x.Id == Project.Data.RelativeLevelId)
                ?? Levels.FirstOrDefault();

            // Set after the level, so ElevationDelta is re-read with the restored level already in
            // place.
            SelectedElevationBase = Project.Data.ElevationBase;

            ViewTemplates = _projectService.GetAreaPlanTemplates();
            _selectedViewTemplate = null;
            SelectedViewTemplate = ViewTemplates.FirstOrDefault(x => x.Id == Project.Data.DefaultViewTemplateId);
            // The template checkbox follows whether a template is selected after the lookup.
            IsSelectViewTemplate = SelectedViewTemplate != null;
        }

        /// <summary> Команда - Пуск </summary>
        private async void StartCommand_Executed(object obj)
        {
            // The window arrives as the command parameter; any other parameter does nothing.
            if (obj is not Window window) return;

            try
            {
                // Blocks input while the async work runs. The finally block re-enables and closes
                // the window on every exit, including the early returns below.
                window.IsEnabled = false;

                // Manual mode writes into the project chosen in the list instead of creating a new
                // one.
                if (!AutomaticAreaSchema)
                {
                    await UpdateSelectedProject();
                    return;
                }

                if (SelectedMuniType == null) return;

                var result = _projectService.GetProjects();

                int i = 1;
                string projectName = string.Empty;
                var flag = false;
                // Picks the first unused "<type>_<n>" name, counting from 1. Example: with
                // JERUSALEM_1 and JERUSALEM_2 present, the new project is JERUSALEM_3; with only
                // JERUSALEM_2 present, it is JERUSALEM_1. The name comparison is exact and
                // case-sensitive.
                while (!flag)
                {
                    projectName = $"{ SelectedMuniType.ToString()}_{i}";
                    if (result.Any(x => x.Name == projectName))
                    {
                        i++;
                        continue;
                    }

                    flag = true;
                }
                var project = await _projectService.CreateNewProject(projectName, "AreaPlan_", (MUNI_TYPE)SelectedMuniType);
                // A null result means nothing was created; the window still closes.
                if (project is null) return;

                project.Data.MuniType = SelectedMuniType.GetValueOrDefault();
                // A template id is stored only when the template option is on; otherwise null.
                project.Data.DefaultViewTemplateId = IsSelectViewTemplate ? SelectedViewTemplate?.Id : null;

                project.Data.ElevationBase = SelectedElevationBase;
                // The relative level is stored only for RELATIVE, and SelectedLevel must be set in
                // that case. Other bases store null.
                project.Data.RelativeLevelId = SelectedElevationBase == ElevationBaseEnum.RELATIVE ? SelectedLevel.Id : null;

                // Only name, id and number are stored per building. The per-building level choices
                // are used by CreateAreaPlans and are not saved here.
                project.Data.Buildings = new ObservableCollection<BuildingPM>(
                Buildings.Select(x =>
                new BuildingPM
                {
                    Name = x.Name,
                    Id = x.Id,
                    Number = x.Number
                }));

                // Only Jerusalem stores these properties. int.Parse relies on the fields having
                // passed validation; a parse failure lands in the catch below.
                if (SelectedMuniType == MUNI_TYPE.JERUSALEM)
                {
                    project.Data.Scale = int.Parse(Scale);
                    project.Data.ProjectName = ProjectName;
                    project.Data.LotArea = int.Parse(LotArea);
                    project.Data.BuildingHeight = int.Parse(BuildingHeight);
                }

                // Jerusalem and Tel Aviv store the coordinate pair. The common types keep whatever
                // the new project already holds.
                if (SelectedMuniType == MUNI_TYPE.JERUSALEM || SelectedMuniType == MUNI_TYPE.TEL_AVIV)
                {
                    project.Data.CoordX = Int32.Parse(CoordX);
                    project.Data.CoordY = Int32.Parse(CoordY);
                }

                // Saving the data, making the project active and creating plans run in that order
                // inside one named transaction group. Plans are therefore created for a project
                // that is already saved and active.
                await new TransactionHelper().UsingTransactionGroupAsync(ResourceEmbeddedSrv.Instance.GetResource("TASK_CREATE_PROJ_PLAN_AREA_CREATE_NEW_PROJECT"), CreateProjectAction);

                // A local function declared after its use; it captures project from the enclosing
                // scope.
                async Task CreateProjectAction()
                {
                    await _projectService.SaveProjectData(project);
                    await _projectService.SaveActiveProject(project.Id);
                    await CreateAreaPlans(project);
                }
            }
            catch (Exception ex)
            {
                // The notification page receives only the title; the exception details go to the
                // log.
                var title = ResourceEmbeddedSrv.Instance.GetResource("TITLE_ERROR");
                var details = ExceptionMsg.GetMsg(ex);

                PageMngr.SetActivePage<PL.Pages.NotificationPage>(title, null);

                LogSrv.Instance.Error(details);
            }
            finally
            {
                window.IsEnabled = true;
                // The window closes after success and after failure alike.
                window.Close();
            }
        }

        /// <summary> Сохранение настроек в выбранный проект и создание планов </summary>
        private async Task UpdateSelectedProject()
        {
            // The chosen project becomes active before its data is changed and saved.
            await _projectService.SaveActiveProject(Project.Id);

            // GetValueOrDefault stores the default MUNI_TYPE value when no type is selected.
            Project.Data.MuniType = SelectedMuniType.GetValueOrDefault();
            Project.Data.DefaultViewTemplateId = IsSelectViewTemplate ? SelectedViewTemplate?.Id : null;

            Project.Data.ElevationBase = SelectedElevationBase;
            Project.Data.RelativeLevelId = SelectedElevationBase == ElevationBaseEnum.RELATIVE ? SelectedLevel.Id : null;

            Project.Data.Buildings = new ObservableCollection<BuildingPM>(
                Buildings.Select(x =>
                new BuildingPM
                {
                    Name = x.Name,
                    Id = x.Id,
                    Number = x.Number
                }));

            if (SelectedMuniType == MUNI_TYPE.JERUSALEM)
            {
                Project.Data.Scale = int.Parse(Scale);
                Project.Data.ProjectName = ProjectName;
                Project.Data.LotArea = int.Parse(LotArea);
                Project.Data.BuildingHeight = int.Parse(BuildingHeight);
            }

            if (SelectedMuniType == MUNI_TYPE.JERUSALEM || SelectedMuniType == MUNI_TYPE.TEL_AVIV)
            {
                Project.Data.CoordX = Int32.Parse(CoordX);
                Project.Data.CoordY = Int32.Parse(CoordY);
            }

            // Data is saved before plans are created. CreateAreaPlans reads SelectedMuniType and
            // the form fields, not the saved data.
            await _projectService.SaveProjectData(Project);
            await CreateAreaPlans(Project);

            // Validation runs only when the automatic-check setting is on, and only after the
            // plans exist.
            if (_applicationSettingsService.ApplicationSettings.BehavioursSettings.IsAutomaticCheck)
            {
                Project.Validation();
            }
        }

        /// <summary> Создание планов зданий и сохранение их данных </summary>
        private async Task CreateAreaPlans(ProjectPM project)
        {
            // Runs as its own named transaction group. On the automatic start path it runs inside
            // that path's group.
            await new TransactionHelper().UsingTransactionGroupAsync(ResourceEmbeddedSrv.Instance.GetResource("TASK_RES"), CreateAreaPlansAction);

            async Task CreateAreaPlansAction()
            {
                foreach (var building in Buildings)
                {
                    // A building with no checked level gets neither new plans nor rewritten data.
                    if (!building.Levels.Any(l => l.IsChecked))
                        continue;

                    var oldAreaPlanIds = new List<string>();
                    // Levels that EnableUseExistingPlan disabled already hold a plan in this
                    // project. Their existing plan ids are collected so the building data below is
                    // written onto those plans rather than onto new ones.
                    foreach (var level in building.Levels.Where(x => !x.IsEnabled).ToList())
                    {
                        var areaPlans = _projectService.GetAreaPlansByLevel(project.Id, level.Id);
                        oldAreaPlanIds.AddRange(areaPlans.Select(x => x.Id));
                    }

                    // New plans are made only for levels that are both enabled and checked.
                    // Example: L1 already has a plan (disabled), L2 is checked and L3 is
                    // unchecked. One plan is created for L2, L1's existing plans get the building
                    // data again, and L3 is left alone.
                    var levelIds = building.Levels.Where(x => x.IsEnabled).Where(x => x.IsChecked)
                                           .Select(x => x.Id).ToList();

                    var areaPlanIds = await _projectService.CreatePlans(project.Id, levelIds, false, building.Name);

                    // Existing ids are appended after the new ones, so both go through the same
                    // per-municipality save below.
                    areaPlanIds.AddRange(oldAreaPlanIds);

                    foreach (var areaPlanId in areaPlanIds)
                    {
                        // Each branch loads the plan's stored extension data, or starts a fresh
                        // record if there is none. It then overwrites only the building fields and
                        // saves the record back, so other fields already stored on the plan
                        // survive. A municipality type with no case here saves nothing.
                        switch (SelectedMuniType)
                        {
                            case MUNI_TYPE.COMMON:
                                var areaPlanData = _internalDataRepository.GetData<CommonAreaPlanDataDM>(SD.NEW_SCHEMA_GUID, nameof(CommonAreaPlanDataDM), areaPlanId) ?? new CommonAreaPlanDataDM();
                                areaPlanData.BuildingNum = building.Number;
                                areaPlanData.BuildingId = building.Id;
                                await _dataService.SaveAreaPlanData(string.Empty, areaPlanData, areaPlanId);
                                break;
                            case MUNI_TYPE.COMMON_2:
                                var areaPlanData2 =
                                    _internalDataRepository.GetData<Common2AreaPlanDataDM>(SD.NEW_SCHEMA_GUID,
                                        nameof(Common2AreaPlanDataDM), areaPlanId) ??
                                    new Common2AreaPlanDataDM();
                                areaPlanData2.BuildingNum = building.Number;
                                areaPlanData2.BuildingId = building.Id;
                                await _dataService.SaveAreaPlanData(string.Empty, areaPlanData2, areaPlanId);
                                break;
                            case MUNI_TYPE.JERUSALEM:
                                var jerusalemAreaPlanData = _internalDataRepository.GetData<JerusalemAreaPlanDataDM>(SD.NEW_SCHEMA_GUID, nameof(JerusalemAreaPlanDataDM), areaPlanId) ?? new JerusalemAreaPlanDataDM();
                                // Jerusalem records carry the building name. The other types carry
                                // the building number.
                                jerusalemAreaPlanData.BuildingName = building.Name;
                                jerusalemAreaPlanData.BuildingId = building.Id;
                                await _dataService.SaveAreaPlanData(string.Empty, jerusalemAreaPlanData, areaPlanId);
                                break;
                            case MUNI_TYPE.TEL_AVIV:
                                var telAvivAreaPlanData = _internalDataRepository.GetData<TelAvivAreaPlanDataDM>(SD.NEW_SCHEMA_GUID, nameof(TelAvivAreaPlanDataDM), areaPlanId) ?? new TelAvivAreaPlanDataDM();
                                telAvivAreaPlanData.BuildingNum = building.Number;
                                telAvivAreaPlanData.BuildingId = building.Id;
                                // Tel Aviv also stamps the current coordinates on every plan.
                                // int.Parse expects CoordX and CoordY to have passed their integer
                                // check.
                                telAvivAreaPlanData.CoordinateX = int.Parse(CoordX);
                                telAvivAreaPlanData.CoordinateY = int.Parse(CoordY);
                                await _dataService.SaveAreaPlanData(string.Empty, telAvivAreaPlanData, areaPlanId);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary> Команда - Выбор типа муниципалитета </summary>
        private void SetMuniTypeCommand_Executed(object obj)
        {
        }

        /// <summary>
        /// Команда - Выбор проекта
        /// </summary>
        private async Task SetProjectCommand_Executed(object obj)
        {
            // The view passes a UserControl; its parent window is needed to close it on failure.
            if (obj is not UserControl userControl) return;

            var window = ControlsHelper.FindParent<Window>(userControl);
            if (window == null) return;

            try
            {
                if (Project == null) return;

                // Overwrites every form field with the selected project's stored settings.
                await LoadProjectData();
            }
            catch (Exception ex)
            {
                // On failure the window closes first, then the error page is shown and the details
                // are logged.
                window.Close();

                var title = ResourceEmbeddedSrv.Instance.GetResource("TITLE_ERROR");
                var details = ExceptionMsg.GetMsg(ex);

                PageMngr.SetActivePage<PL.Pages.NotificationPage>(title, null);

                LogSrv.Instance.Error(details);
            }
        }

        /// <summary> Команда добавления здания </summary>
        private void AddBuildingCommand_Executed(object obj)
        {
            BuildingNode newBuilding = new BuildingNode();

            // Присвоение первого свободного имени
            bool flag = false;
            int i = 1;
            // Picks the first free name of the form "Building N<i>". With "Building N1" and
            // "Building N3" taken, the new one is "Building N2". The starting building is named
            // "1", so it never collides with this pattern.
            while (!flag)
            {
                newBuilding.Name = $"Building N{i}";
                if (Buildings.Any(x => x.Name == newBuilding.Name))
                {
                    i++;
                    continue;
                }

                flag = true;
            }

            // Присвоение первого свободного номера для нумерации
            flag = false;
            i = 1;
            // The number is chosen independently of the name, also the first free one counting
            // from 1. With numbers "1" and "2" taken, the new one is "3".
            while (!flag)
            {
                newBuilding.Number = $"{i}";
                if (Buildings.Any(x => x.Number == newBuilding.Number))
                {
                    i++;
                    continue;
                }

                flag = true;
            }

            newBuilding.Id = Guid.NewGuid().ToString();
            // Levels are copied from the current model list, each with its own check state for
            // this building.
            newBuilding.Levels = new ObservableCollection<LevelPM>(Levels.Select(CopyLevel));

            // Subscribed before the Add, so the Next button tracks this building's validation from
            // the start.
            newBuilding.PropertyChanged += Building_PropertyChanged;

            Buildings.Add(newBuilding);
        }

        /// <summary> Команда удаления здания </summary>
        private void RemoveBuildingCommand_Executed(object obj)
        {
            if (obj is not BuildingNode building) return;

            if (Buildings.Contains(building))
            {
                // Detaching the handler stops a removed building from refreshing the Next button.
                building.PropertyChanged -= Building_PropertyChanged;

                Buildings.Remove(building);
            }
        }

        /// <summary> Команда - следующий шаг </summary>
        private void NextClickCommand_Executed(object obj)
        {
            if (obj is not TabControl tabControl) return;

            // Buildings with a blank name are dropped before moving on. Each removal raises the
            // collection handler and refreshes the dependent flags.
            Buildings.Where(b => string.IsNullOrWhiteSpace(b.Name)).ToList()
                .ForEach(b => Buildings.Remove(b));

            tabControl.SelectedIndex += 1;
        }

        /// <summary> Команда - Назад </summary>
        private void BackClickCommand_Executed(object obj)
        {
            if (obj is not TabControl tabControl) return;

            tabControl.SelectedIndex -= 1;
        }

        /// <summary> Обработчик клика на кнопку Выбор точки </summary>
        private async void PickPointCommand_Executed()
        {
            var temp = await RevitCoordinationHelper.PickPoint(_applicationSettingsService.ApplicationSettings.BehavioursSettings.CoordSystem);

            // Null means no point was picked, so the coordinates stay as they are.
            if (temp == null)
                return;

            // If the values are floating-point, the cast drops the fractional part toward zero:
            // 1234.9 becomes 1234 and -5.7 becomes -5.
            CoordX = ((int)temp[0]).ToString();
            CoordY = ((int)temp[1]).ToString();
        }

        /// <summary>
        /// Определить, что можно выбрать существующий проект  по шаблону схем
        /// </summary>
        private void EnableUseExistingPlan()
        {
            try
            {
                // Called from setters that can fire before Buildings exists, for example while the
                // page loads. A missing or empty list makes this a no-op.
                if (Buildings == null || Buildings?.Count == 0)
                    return;

                foreach (var level in Buildings.FirstOrDefault().Levels)
                {

                    // A project being created automatically has no plans yet, so every level stays
                    // selectable.
                    if (AutomaticAreaSchema)
                    {
                        level.IsEnabled = true;
                        continue;
                    }

                    // For an existing project, a level that already has a plan is disabled and
                    // forced to checked. IsCanStart then counts it, and CreateAreaPlans rewrites
                    // data on its plans instead of creating new ones.
                    level.IsEnabled = !_projectService.IsLevelContainsPlan(Project.Id, level.Id);
                    // уровень с уже существующим планом отмечается выбранным
                    if (!level.IsEnabled)
                    {
                        level.IsChecked = true;
                    }
                }

                // The enabled and checked flags changed above, so the Start button state must be
                // read again.
                OnPropertyChanged(nameof(IsCanStart));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Установка точки на проект 
        /// </summary>
        private void SetPointProject()
        {
            int[] coordXY = _projectService.GetProjectCoordXY(_applicationSettingsService.ApplicationSettings.BehavioursSettings.CoordSystem);

            // Index 0 is X and index 1 is Y.
            CoordX = coordXY[0].ToString();
            CoordY = coordXY[1].ToString();
        }

        /// <summary> Установка точки на выбранный линк </summary>
        private void SetPointLink()
        {
            // With no link selected, the current coordinates are kept.
            if (SelectedLink == null)
                return;

            CoordX = SelectedLink.CoordX.ToString();
            CoordY = SelectedLink.CoordY.ToString();
        }

        /// <summary> Обработчик команды "закрытия окна" </summary>
        private void Close(object obj)
        {
            if (obj is not Window window) return;

            window.Close();
        }

        /// <summary> Обработчик события изменения свойства элемента коллекции - выбранный здания </summary>
        private void Building_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any building property change, including IsVerified set by its validation indexer,
            // re-evaluates the Next button.
            OnPropertyChanged(nameof(IsBuildingNextEnabled));
        }

        /// <summary> Обработчик события изменения свойства элемента коллекции - выбранный уровень </summary>
        private void Level_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Raised by the level copies made in CopyLevel, so ticking a level updates the Start
            // button.
            OnPropertyChanged(nameof(IsCanStart));
        }

        /// <summary> Реакция на добавления/удаления зданий </summary>
        private void OnBuildingCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(IsCanRemmoveBuilding));
            OnPropertyChanged(nameof(IsBuildingNextEnabled));

            // Adding or removing a building changes which levels need refreshing against existing
            // plans.
            EnableUseExistingPlan();
        }

        /// <summary> Создание копии уровня с подпиской на изменение его свойств </summary>
        private LevelPM CopyLevel(LevelPM level)
        {
            // Only identity, name and elevation are copied. The check and enable flags start at
            // their defaults for each building.
            var copy = new LevelPM
            {
                Id = level.Id,
                ElementId = level.ElementId,
                Name = level.Name,
                Elevation = level.Elevation
            };

            copy.PropertyChanged += Level_PropertyChanged;

            return copy;
        }
        #endregion Методы

        /// <summary> Модель представления "Здание" </summary>
        public class BuildingNode : BuildingPM, IDataErrorInfo
        {
            /// <summary> Коллекция уровней </summary>
            public ObservableCollection<LevelPM> Levels
            {
                get
                {
                    return _levels;
                }
                set
                {
                    SetProperty(ref _levels, value);
                    OnPropertyChanged(nameof(Levels));
                }
            }

            /// <summary> Ошибка </summary>
            public string Error => string.Empty;

            /// <summary> Метод проверки на ошибки </summary>
            public string this[string columnName]
            {
                get
                {
                    // Same pattern as the wizard indexer: a failing field sets IsVerified false
                    // and returns its message, and a passing field triggers a full recheck of name
                    // and number.
                    switch (columnName)
                    {
                        case nameof(Number):
                            // Number must parse as an int: "2" passes and "2A" fails.
                            if (!int.TryParse(Number, out var _))
                            {
                                IsVerified = false;
                                return ResourceEmbeddedSrv.Instance.GetResource("WATERMARK_MUST_BE_INT");
                            }
                            break;

                        case nameof(Name):
                            if (string.IsNullOrWhiteSpace(Name))
                            {
                                IsVerified = false;
                                return ResourceEmbeddedSrv.Instance.GetResource("WATERMARK_PLEASE_FILL");
                            }
                            break;

                    }

                    SetIsVerified();

                    return string.Empty;
                }
            }

            /// <summary> Установка IsVerified </summary>
            private void SetIsVerified()
            {
                bool isNumberOk = int.TryParse(Number, out var _);
                bool isNameOk = !string.IsNullOrWhiteSpace(Name);

                // Both fields must pass for the building to count as verified in
                // IsBuildingNextEnabled.
                IsVerified = isNameOk && isNumberOk;
            }

            /// <summary> _levels </summary>
            private ObservableCollection<LevelPM> _levels;
        }
    }
}

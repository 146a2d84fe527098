using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using FENLARIA.BL.AutoBoundary;
using FENLARIA.BL.BuisinessServices;
using FENLARIA.DL.Models;
using FENLARIA.SL;

namespace FENLARIA.PL.Models;

/// <summary>
/// This is the common base for every settings model. Both services are resolved in field
/// initializers, so the host's service container must be ready before any settings object is
/// constructed.
/// </summary>
public class BaseSettingsViewModel : ObservableObject
{
    public readonly IProjectService ProjectService = HostApp.GetSrv<IProjectService>();
    public readonly IApplicationSettingsService _applicationSettingsService = HostApp.GetSrv<IApplicationSettingsService>();

    private bool _isVerified;

    /// <summary>
    /// The property is virtual so that subclasses can replace the getter with a fixed result.
    /// </summary>
    public virtual bool IsVerified
    {
        get => _isVerified;
        set => _isVerified = value;
    }
}

/// <summary>
/// Настрйоки приложения
/// </summary>
public class ApplicationSettingsPM : BaseSettingsViewModel
{
    /// <summary>
    /// Replacing a nested settings object notifies views bound to this class. Changes inside a
    /// nested object are announced by that object, so views must bind through the property path to
    /// see them.
    /// </summary>
    private UserInterfaceSettingsPM _UserInterfaceSettings;
    private BehavioursSettingsPM _BehavioursSettings;
    private ExportSettingsPM _ExportSettings;
    private AutoAreaBoundarySettingsPM _AutoAreaBoundarySettings;
    private bool _IsLogStackTrace;
    private bool _IsDecryptData;
    private bool _IsIsolateWarningMark;
    private bool _IsShowEmptyBuildings;

    /// <summary>
    /// Only the getter is overridden. Assigning IsVerified still runs the base setter and stores
    /// the field, but reads on this type always return true.
    /// </summary>
    public override bool IsVerified => true;

    /// <summary>
    /// Настройки пользовательского интерфейса
    /// </summary>
    public UserInterfaceSettingsPM UserInterfaceSettings
    {
        get => _UserInterfaceSettings;
        set
        {
            SetProperty(ref _UserInterfaceSettings, value);
            OnPropertyChanged(nameof(UserInterfaceSettings));
        }
    }
    /// <summary>
    /// Настйрки поведения приложения: автоматическая проверка, автоматическое обновление и наименование помещений
    /// </summary>
    public BehavioursSettingsPM BehavioursSettings
    {
        get => _BehavioursSettings;
        set
        {
            SetProperty(ref _BehavioursSettings, value);
            OnPropertyChanged(nameof(BehavioursSettings));
        }
    }
    public ExportSettingsPM ExportSettings
    {
        get => _ExportSettings;
        set
        {
            SetProperty(ref _ExportSettings, value);
            OnPropertyChanged(nameof(ExportSettings));
            OnPropertyChanged("IsValidated");
        }
    }
    /// <summary>
    /// Настройки мощения
    /// </summary>
    public AutoAreaBoundarySettingsPM AutoAreaBoundarySettings
    {
        get => _AutoAreaBoundarySettings;
        set
        {
            SetProperty(ref _AutoAreaBoundarySettings, value);
            OnPropertyChanged(nameof(AutoAreaBoundarySettings));
        }
    }
    /// <summary>
    /// Показывить трайсбек в логах
    /// </summary>
    public bool IsLogStackTrace
    {
        get => _IsLogStackTrace;
        set
        {
            SetProperty(ref _IsLogStackTrace, value);
            OnPropertyChanged(nameof(IsLogStackTrace));
        }
    }
    /// <summary>
    /// Только для для разработчиков
    /// Расшифровать данные из БД 
    /// </summary>
    public bool IsDecryptData
    {
        get => _IsDecryptData;
        set
        {
            SetProperty(ref _IsDecryptData, value);
            OnPropertyChanged(nameof(IsDecryptData));
        }
    }
    /// <summary>
    /// Изолировать объекты (отметки) ошибок и подсказок на 3D виде
    /// </summary>
    public bool IsIsolateWarningMark
    {
        get => _IsIsolateWarningMark;
        set
        {
            SetProperty(ref _IsIsolateWarningMark, value);
            OnPropertyChanged(nameof(IsIsolateWarningMark));
        }
    }
    /// <summary>
    /// Показывать пустые здания в таблице
    /// </summary>
    public bool IsShowEmptyBuildings
    {
        get => _IsShowEmptyBuildings;
        set
        {
            SetProperty(ref _IsShowEmptyBuildings, value);
            OnPropertyChanged(nameof(IsShowEmptyBuildings));
        }
    }

    private void _ExportSettings_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        OnPropertyChanged("IsValidated");
    }
}

/// <summary>
/// Настрйоки пользовательского интерфейса
/// </summary>
public class UserInterfaceSettingsPM : BaseSettingsViewModel, IDataErrorInfo
{
    private TreeViewEventsPM _TreeViewEvents;
    private AreaNamingStructurePM _AreaNamingStructure;
    private PLAN_SORT_ORDER_BY _PlanSortBy;
    private AREA_NAME_STRUCTURE _AreaSortBy;
    private int _TreeViewFontSize;
    private TEXT_DIRECTION _TextDirection;
    private string _ErrorColor;
    private string _WarningColor;
    private bool _IsShowColorFillScheme;

    /// <summary>
    /// An empty string means there is no object-level error, so all validation happens per property
    /// in the indexer.
    /// </summary>
    public string Error => string.Empty;

    /// <summary>
    /// WPF calls this IDataErrorInfo lookup for bindings with validation enabled. Only
    /// TreeViewFontSize is checked, and only the value 0 is rejected, because zero would make all
    /// three icon sizes zero. The message text comes from an embedded resource looked up by key.
    /// </summary>
    public string this[string columnName]
    {
        get
        {
            if (columnName == nameof(TreeViewFontSize) &&
                   (TreeViewFontSize == 0))
            {
                return ResourceEmbeddedSrv.Instance.GetResource("ERR.UISETTINGSVM.0001");
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// События узлов дерева
    /// </summary>
    public TreeViewEventsPM TreeViewEvents
    {
        get => _TreeViewEvents;
        set
        {
            SetProperty(ref _TreeViewEvents, value);
            OnPropertyChanged(nameof(TreeViewEvents));
        }
    }
    /// <summary>
    /// Структура наименоывания помещений
    /// </summary>
    public AreaNamingStructurePM AreaNamingStructure
    {
        get => _AreaNamingStructure;
        set
        {
            SetProperty(ref _AreaNamingStructure, value);
            OnPropertyChanged(nameof(AreaNamingStructure));
        }
    }
    /// <summary>
    /// Порядок сортировки наименований в окне по уровням
    /// </summary>
    public PLAN_SORT_ORDER_BY PlanSortBy
    {
        get => _PlanSortBy;
        set
        {
            SetProperty(ref _PlanSortBy, value);
            OnPropertyChanged(nameof(PlanSortBy));
        }
    }
    public AREA_NAME_STRUCTURE AreaSortBy
    {
        get => _AreaSortBy;
        set
        {
            SetProperty(ref _AreaSortBy, value);
            OnPropertyChanged(nameof(AreaSortBy));
        }
    }
    /// <summary>
    /// Размер шрифта в дереве
    /// </summary>
    public int TreeViewFontSize
    {
        get => _TreeViewFontSize;
        set
        {
            // The three icon sizes are computed from this value. Their change notifications must
            // be raised here, or bound icons keep their old size.
            SetProperty(ref _TreeViewFontSize, value);
            OnPropertyChanged(nameof(TreeViewFontSize));
            OnPropertyChanged(nameof(LargeIconSize));
            OnPropertyChanged(nameof(SmallIconSize));
            OnPropertyChanged(nameof(IconSize));
        }
    }
    /// <summary>
    /// The scale starts at 1, meaning unscaled, and the setter keeps it within 0.5 to 5.
    /// </summary>
    private double _TreeViewScale = 1;
    /// <summary>
    /// Масштаб дерева области для удобного просмотра
    /// </summary>
    public double TreeViewScale
    {
        get => _TreeViewScale;
        set
        {
            // Out-of-range input is clamped rather than rejected. For example, 0.2 becomes 0.5 and
            // 7 becomes 5, and the clamped value is what SetProperty compares, stores and
            // announces.
            if (value < 0.5)
            {
                value = 0.5;
            }
            if (value > 5)
            {
                value = 5;
            }

            SetProperty(ref _TreeViewScale, value);
            OnPropertyChanged(nameof(TreeViewScale));
        }
    }
    /// <summary>
    /// Размер большей иконки
    /// </summary>
    public int LargeIconSize
    {
        // Icon sizes scale linearly with the font, using 12 as the base size. Multiplying before
        // the integer division keeps precision: font 12 gives 20, and font 10 gives 200 / 12 = 16
        // after truncation.
        get => 20 * TreeViewFontSize / 12;
    }
    /// <summary>
    /// Размер маленькой иконки
    /// </summary>
    public int SmallIconSize
    {
        // This equals the font size itself, because the factor is 12 / 12. For example, font 9
        // gives 108 / 12 = 9.
        get => 12 * TreeViewFontSize / 12;
    }
    public int IconSize
    {
        // Integer division truncates toward zero. For example, font 9 gives 135 / 12 = 11, and
        // font 12 gives 15.
        get => 15 * TreeViewFontSize / 12;
    }
    /// <summary>
    /// Направление текста в дереве
    /// </summary>
    public TEXT_DIRECTION TextDirection
    {
        get => _TextDirection;
        set
        {
            SetProperty(ref _TextDirection, value);
            OnPropertyChanged(nameof(TextDirection));
        }
    }
    /// <summary>
    /// Цвет отметки ошибки
    /// </summary>
    public string ErrorColor
    {
        get => _ErrorColor;
        set
        {
            SetProperty(ref _ErrorColor, value);
            OnPropertyChanged(nameof(ErrorColor));
        }
    }
    /// <summary>
    /// Цвет отметки предупреждения
    /// </summary>
    public string WarningColor
    {
        get => _WarningColor;
        set
        {
            SetProperty(ref _WarningColor, value);
            OnPropertyChanged(nameof(WarningColor));
        }
    }
    /// <summary>
    /// Показать окрашенные помещения по материалам отделки
    /// </summary>
    public bool IsShowColorFillScheme
    {
        get => _IsShowColorFillScheme;
        set
        {
            SetProperty(ref _IsShowColorFillScheme, value);
            OnPropertyChanged(nameof(IsShowColorFillScheme));
        }
    }
}

/// <summary>
/// Настрйоки мощения
/// </summary>
public class AutoAreaBoundarySettingsPM : BaseSettingsViewModel
{
    /// <summary>
    /// Every boundary option starts at its type's default value until settings are assigned. For
    /// example, MinimalArea is 0 and both include flags are false.
    /// </summary>
    private LocationLineOption _LinePosition;
    private double _WallGapAccuracy;
    private bool _IncludeLinks;
    private bool _IncludeInnerWalls;
    private double _MinimalArea;

    /// <summary>
    /// Где позиционировать линию мощения: в центре, внутренней, наружной
    /// </summary>
    public LocationLineOption LinePosition
    {
        get => _LinePosition;
        set
        {
            SetProperty(ref _LinePosition, value);
            OnPropertyChanged(nameof(LinePosition));
        }
    }
    /// <summary>
    /// Точнотсь совмещения по длине контура : например у двух последовательных отрезков могут отсутствовать общие вершины, но длина между ними может быть равна 0.2 - их соеденим принудительно
    /// </summary>
    public double WallGapAccuracy
    {
        get => _WallGapAccuracy;
        set
        {
            SetProperty(ref _WallGapAccuracy, value);
            OnPropertyChanged(nameof(WallGapAccuracy));
        }
    }
    /// <summary>
    /// Учитывать ли связанные модели
    /// </summary>
    public bool IncludeLinks
    {
        get => _IncludeLinks;
        set
        {
            SetProperty(ref _IncludeLinks, value);
            OnPropertyChanged(nameof(IncludeLinks));
        }
    }
    /// <summary>
    /// Учитывать ли перегородки и стены, которые не являются границей помещений
    /// </summary>
    public bool IncludeInnerWalls
    {
        get => _IncludeInnerWalls;
        set
        {
            SetProperty(ref _IncludeInnerWalls, value);
            OnPropertyChanged(nameof(IncludeInnerWalls));
        }
    }
    /// <summary>
    /// Минимальная площадь помещения
    /// </summary>
    public double MinimalArea
    {
        get => _MinimalArea;
        set
        {
            SetProperty(ref _MinimalArea, value);
            OnPropertyChanged(nameof(MinimalArea));
        }
    }
}

/// <summary>
/// События узлов дерева
/// </summary>
public class TreeViewEventsPM : BaseSettingsViewModel
{
    private ObservableCollection<NodeEventPM> _DoubleClickNodeEvents;

    /// <summary>
    /// Список событий для дабл-клика по каждому узлу
    /// </summary>
    public ObservableCollection<NodeEventPM> DoubleClickNodeEvents
    {
        // Assigning a new collection is announced here. Adding or removing events is announced by
        // the ObservableCollection itself.
        get => _DoubleClickNodeEvents;
        set
        {
            SetProperty(ref _DoubleClickNodeEvents, value);
            OnPropertyChanged(nameof(DoubleClickNodeEvents));
        }
    }
}

/// <summary>
/// Событие узов TreeView
/// </summary>
public class NodeEventPM : BaseSettingsViewModel
{
    private NODE_NAME _Name;
    private NODE_EVENTS _Event;

    /// <summary>
    /// Имя узла
    /// </summary>
    public NODE_NAME Name
    {
        get => _Name;
        set
        {
            SetProperty(ref _Name, value);
            OnPropertyChanged(nameof(Name));
        }
    }
    /// <summary>
    /// Название события
    /// </summary>
    public NODE_EVENTS Event
    {
        get => _Event;
        set
        {
            SetProperty(ref _Event, value);
            OnPropertyChanged(nameof(Event));
        }
    }
}

/// <summary>
/// Используется в UserInterfaceVM
/// Структура обозначения помещений - настройка в SettingsWindows
/// </summary>
public class AreaNamingStructurePM : BaseSettingsViewModel
{
    /// <summary>
    /// Both backing collections are also public fields. Writing to a field directly bypasses the
    /// setters below, so no change notification is raised.
    /// </summary>
    public ObservableCollection<AREA_NAME_STRUCTURE> _areaNameStructure;
    public ObservableCollection<NameBrickPM> _areaNameStructure2;

    /// <summary>
    /// The naming structure always reports itself as verified, whatever value is assigned.
    /// </summary>
    public override bool IsVerified => true;

    /// <summary>
    /// Показывать статичный код помещений - следует ли пользователю хотеть чтобы пользователь видел этот эелмент
    /// </summary>
    private bool _IsShowAreaCodeNumber = true;
    public bool IsShowAreaCodeNumber
    {
        get => _IsShowAreaCodeNumber;
        set
        {
            SetProperty(ref _IsShowAreaCodeNumber, value);
            OnPropertyChanged(nameof(IsShowAreaCodeNumber));
            OnPropertyChanged("IsValidated");
        }
    }
    /// <summary>
    /// The Old flags are stored separately from the current ones and default to shown as well.
    /// Every name part therefore starts visible until loaded settings switch it off.
    /// </summary>
    private bool _IsShowAreaCodeNumberOld = true;
    public bool IsShowAreaCodeNumberOld
    {
        get => _IsShowAreaCodeNumberOld;
        set
        {
            SetProperty(ref _IsShowAreaCodeNumberOld, value);
            OnPropertyChanged(nameof(IsShowAreaCodeNumberOld));
            OnPropertyChanged("IsValidated");
        }
    }

    /// <summary>
    /// Показывтаь имя помещения - следует ли пользователю хотеть чтобы пользователь видел этот эелмент
    /// </summary>
    private bool _IsShowAreaName = true;
    public bool IsShowAreaName
    {
        get => _IsShowAreaName;
        set
        {
            SetProperty(ref _IsShowAreaName, value);
            OnPropertyChanged(nameof(IsShowAreaName));
            OnPropertyChanged("IsValidated");
        }
    }
    private bool _IsShowAreaTypeName = true;
    /// <summary>
    /// Показывтаь имя типа помещения - следует ли пользователю хотеть чтобы пользователь видел этот эелмент
    /// </summary>
    public bool IsShowAreaTypeName
    {
        get => _IsShowAreaTypeName;
        set
        {
            SetProperty(ref _IsShowAreaTypeName, value);
            OnPropertyChanged(nameof(IsShowAreaTypeName));
            OnPropertyChanged("IsValidated");
        }
    }
    private bool _IsShowAreaTypeNameOld = true;
    public bool IsShowAreaTypeNameOld
    {
        get => _IsShowAreaTypeNameOld;
        set
        {
            SetProperty(ref _IsShowAreaTypeNameOld, value);
            OnPropertyChanged(nameof(IsShowAreaTypeNameOld));
            OnPropertyChanged("IsValidated");
        }
    }

    private bool _IsShowAreaNumber = true;
    /// <summary>
    /// Показывать порядковый номер - следует ли пользователю хотеть чтобы пользователь видел этот элемент
    /// </summary>
    public bool IsShowAreaNumber
    {
        get => _IsShowAreaNumber;
        set
        {
            SetProperty(ref _IsShowAreaNumber, value);
            OnPropertyChanged(nameof(IsShowAreaNumber));
            OnPropertyChanged("IsValidated");
        }
    }

    /// <summary>
    /// Текущий список с текущей структурой нименований кирпичиков, из которых будет строиться имя помещения
    /// </summary>
    public ObservableCollection<AREA_NAME_STRUCTURE> AreaNameStructure
    {
        // Reassigning the list is announced here, while reordering or editing its items is
        // reported by the collection itself.
        get => _areaNameStructure;
        set
        {
            SetProperty(ref _areaNameStructure, value);
            OnPropertyChanged(nameof(AreaNameStructure));
        }
    }
    public ObservableCollection<NameBrickPM> AreaNameStructure2
    {
        get => _areaNameStructure2;
        set
        {
            SetProperty(ref _areaNameStructure2, value);
            OnPropertyChanged(nameof(AreaNameStructure2));
        }
    }
}

/// <summary>
/// Используется в AreaNamingStructureVM
/// Для конфигурирования наименования помещений 
/// </summary>
public class NameBrickPM:BaseSettingsViewModel
{
    /// <summary>
    /// A name brick always reports itself as verified.
    /// </summary>
    public override bool IsVerified => true;

    #region Свойства динамического списка в WPF

    /// <summary>
    /// Статический индекс элемента для нули-иммаджик-значений
    /// </summary>
    private int _StaticIndex;
    /// <summary>
    /// The value is assigned without raising PropertyChanged, so bound views pick up a new index
    /// only when something else makes them refresh.
    /// </summary>
    public int StaticIndex
    {
        get => _StaticIndex; set
        {
            _StaticIndex = value;
        }
    }
    private bool _IsVisible;

    /// <summary>
    /// Видимость 
    /// </summary>
    public bool IsVisible
    {
        get => _IsVisible;
        set
        {
            SetProperty(ref _IsVisible, value);
            OnPropertyChanged(nameof(IsVisible));
            // Visibility drives the additional-option flag. Showing a brick marks it as an
            // additional option and hiding it clears the flag, and that setter also updates
            // IsntAdditionalOption.
            if (value == true)
            {
                IsAdditionalOption = true;
            }
            else
            {
                IsAdditionalOption = false;
            }

            // IsShowAdditionsl reads IsVisible, so its binding needs this notification to update
            // when the brick is shown or hidden.
            OnPropertyChanged(nameof(IsShow));
            OnPropertyChanged(nameof(IsShowAdditionsl));
        }
    }
    public bool IsShow
    {
        // This is false only for BODY and CODE_OLD bricks; every other Example value counts as
        // shown.
        get => Example != AREA_NAME_STRUCTURE.BODY &&
               Example != AREA_NAME_STRUCTURE.CODE_OLD;
    }
    public bool IsShowAdditionsl
    {
        // This is true only when the brick is visible and its Example is TYPE_NEW or TYPE_OLD.
        // Both conditions must hold.
        get => IsVisible &&
               (Example == AREA_NAME_STRUCTURE.TYPE_NEW ||
               Example == AREA_NAME_STRUCTURE.TYPE_OLD
               );
    }
    private string _Title;

    public string Title
    {
        get => _Title;
        set
        {
            // SetProperty is the only notification for the title, so it fires only when the text
            // actually changes.
            SetProperty(ref _Title, value);
        }
    }
    private AREA_NAME_STRUCTURE _example;

    /// <summary>
    /// Пример наименования или его не обязательная часть. Индекс присваивается в методе пересомблирования
    /// </summary>
    public AREA_NAME_STRUCTURE Example
    {
        get => _example;
        set
        {
            SetProperty(ref _example, value);
            OnPropertyChanged(nameof(Example));
            // IsShow and IsShowAdditionsl are both computed from Example, so they must be
            // re-announced whenever Example changes.
            OnPropertyChanged(nameof(IsShow));
            OnPropertyChanged(nameof(IsShowAdditionsl));
        }
    }
    private bool _isAdditionalOption;

    /// <summary>
    /// This is a derived inverse with no backing field. Its change notification is raised by the
    /// IsAdditionalOption setter.
    /// </summary>
    public bool IsntAdditionalOption
    {
        get => !IsAdditionalOption;
    }

    public bool IsAdditionalOption
    {
        get => _isAdditionalOption;
        set
        {
            SetProperty(ref _isAdditionalOption, value);
            OnPropertyChanged(nameof(IsAdditionalOption));
            // Without this line, bindings to IsntAdditionalOption would keep showing the previous
            // value after the flag changes.
            OnPropertyChanged(nameof(IsntAdditionalOption));
        }
    }
    #endregion
}

/// <summary>
/// Настйрки поведения приложения: автоматическая проверка, автоматическое обновление и наименование помещений
/// </summary>
public class BehavioursSettingsPM : BaseSettingsViewModel
{
    /// <summary>
    /// Renaming by type is on by default. The other behaviour flags start false, and the coordinate
    /// system starts at the enum's default value.
    /// </summary>
    private bool _isRenameAreaByType = true;
    private bool _IsAutomaticUpdate;
    private bool _IsAutomaticCheck;
    private bool _IsEnableAllValidations;
    private COORD_SYSTEM _CoordSystem;
    private bool _IsValidateOnActiveView;
    private bool _EnableTableViewDoubleClickNavigation;
    /// <summary>
    /// Assigning a new list is announced by the property. Adding or removing entries is announced
    /// by the ObservableCollection, and changes inside an entry depend on that entry's own
    /// notifications.
    /// </summary>
    private ObservableCollection<ValidationOptionPM> _ValidationConfiguration;

    public bool IsRenameAreaByType
    {
        get => _isRenameAreaByType;
        set
        {
            SetProperty(ref _isRenameAreaByType, value);
            OnPropertyChanged(nameof(IsRenameAreaByType));
        }
    }
    /// <summary>
    /// Автоматическое обновление -  область и суммарная область должны автоматически изменяться в соядветсвии с актуальным определением площади , которое производит программа
    /// </summary>
    public bool IsAutomaticUpdate
    {
        get => _IsAutomaticUpdate;
        set
        {
            SetProperty(ref _IsAutomaticUpdate, value);
            OnPropertyChanged(nameof(IsAutomaticUpdate));
        }
    }
    /// <summary>
    /// Автоматическая проверка - запустится ли автоматическая проверка при открытии модели 
    /// </summary>
    public bool IsAutomaticCheck
    {
        get => _IsAutomaticCheck;
        set
        {
            SetProperty(ref _IsAutomaticCheck, value);
            OnPropertyChanged(nameof(IsAutomaticCheck));
        }
    }
    /// <summary>
    /// Выполнять ли все проверки
    /// </summary>
    public bool IsEnableAllValidations
    {
        get => _IsEnableAllValidations;
        set
        {
            SetProperty(ref _IsEnableAllValidations, value);
            OnPropertyChanged(nameof(IsEnableAllValidations));
        }
    }
    /// <summary>
    /// Система корёординат
    /// </summary>
    public COORD_SYSTEM CoordSystem
    {
        get => _CoordSystem;
        set
        {
            SetProperty(ref _CoordSystem, value);
            OnPropertyChanged(nameof(CoordSystem));
        }
    }
    /// <summary>
    /// Выполнять проверки ТОЛЬКО на активном виде
    /// </summary>
    public bool IsValidateOnActiveView
    {
        get => _IsValidateOnActiveView;
        set
        {
            SetProperty(ref _IsValidateOnActiveView, value);
            OnPropertyChanged(nameof(IsValidateOnActiveView));
        }
    }
    /// <summary>
    /// Включить переход по такжли mми на TableView
    /// </summary>
    public bool EnableTableViewDoubleClickNavigation
    {
        get => _EnableTableViewDoubleClickNavigation;
        set
        {
            SetProperty(ref _EnableTableViewDoubleClickNavigation, value);
            OnPropertyChanged(nameof(EnableTableViewDoubleClickNavigation));
        }
    }
    /// <summary>
    /// Названия проверок и включены ли они
    /// </summary>
    public ObservableCollection<ValidationOptionPM> ValidationConfiguration
    {
        get => _ValidationConfiguration;
        set
        {
            SetProperty(ref _ValidationConfiguration, value);
            OnPropertyChanged(nameof(ValidationConfiguration));
        }
    }
}

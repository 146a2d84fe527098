using FENLARIA.BL.AutoBoundary;

namespace FENLARIA.DL.Models
{
    /// <summary>
    /// Every section is created by an initializer, so a new instance, or JSON that lacks a section,
    /// still has non-null defaults.
    /// </summary>
    public class ApplicationSettings
    {
        public string Version { get; set; } = "2.0.2.8";
        
        public UserInterfaceSettings UserInterfaceSettings { get; set; } = new UserInterfaceSettings();
        

        public BehavioursSettings BehavioursSettings { get; set; } = new BehavioursSettings();

        public ExportSettings ExportSettings { get; set; } = new ExportSettings();

        public AutoAreaBoundarySettings AutoAreaBoundarySettings { get; set; } = new AutoAreaBoundarySettings();
        
        public bool IsLogStackTrace { get; set; } = false;

        /// <summary>
        /// Раскодировать значение каждого из элементов MainRow, LinkRow и BuildingRow
        /// </summary>
        public bool IsDecryptData { get; set; } = false;
        
        /// <summary>
        /// Переводить ли предупредительную метку в изолированный режим?
        /// </summary>
        public bool IsIsolateWarningMark { get; set; } = false;

        /// <summary>
        /// Показывать ли в TreeView видов и спецификаций(Таблиц) пустые здания
        /// </summary>
        public bool IsShowEmptyBuildings { get; set; } = true;
    }

    public class UserInterfaceSettings
    {
        /// <summary>
        /// Как интерпретировать событие Double Click по узлу?
        /// </summary>
        public TreeViewEvents TreeViewEvents { get; set; } = new TreeViewEvents();
        
        /// <summary>
        ///  Показывать пояснительные значения для элементов имени для всех помещений
        ///  Какие аннотации добавлять к названию плана?
        /// </summary>
        public AreaNamingStructure AreaNamingStructure { get; set; } = new AreaNamingStructure();
        
        /// <summary>
        /// Сортиовка плана, уровни или высотки?
        /// </summary>
        public PLAN_SORT_ORDER_BY PlanSortBy { get; set; } = PLAN_SORT_ORDER_BY.ELEVATION; 
        
        /// <summary>
        /// Сортировка помещения по номеру или латинице?
        /// </summary>
        public AREA_NAME_STRUCTURE AreaSortBy { get; set; } = AREA_NAME_STRUCTURE.NAME; 
        
        public int TreeViewFontSize { get; set; } = 16;
        
        public double TreeViewScale { get; set; } = 1.00;
        
        /// <summary>
        /// There is no initializer, so this starts at the enum's zero value.
        /// </summary>
        public TEXT_DIRECTION TextDirection { get; set; }
        
        /// <summary>
        /// Colours are #AARRGGBB strings; an FF alpha means fully opaque.
        /// </summary>
        public string ErrorColor { get; set; } = "#FFFF0000";
        public string WarningColor { get; set; } = "#FFFFC000";
        public bool IsShowColorFillScheme { get; set; } = true;
    }

    /// <summary>
    /// Расположение автоматически создаваемых контурных линий для помещений
    /// </summary>
    public class AutoAreaBoundarySettings
    {
        /// <summary>
        /// There is no initializer, so this starts at the enum's zero value.
        /// </summary>
        public LocationLineOption LinePosition { get; set; }
        /// <summary>
        /// Учитывать ли внутренние стены как часть периметра?
        /// </summary>
        public bool IncludeInnerWalls { get; set; } = true;
        /// <summary>
        /// Учитывать ли стены из связанных моделей?
        /// </summary>
        public bool IncludeLinks { get; set; } = false;
        /// <summary>
        /// Добавить метки помещений? 
        /// </summary>
        public bool AddAreaTags { get; set; } = false;
        /// <summary>
        /// Пересоздать помещения? ВНИМАНИЕ! Уничтожает уже созданные помещения
        /// </summary>
        public bool CreateAreas { get; set; } = true;
        /// <summary>
        /// Минимальная площадь помещения для создания
        /// </summary>
        public double MinimalArea { get; set; } = 0.2;
        /// <summary>
        /// Допуск для расстояния между стенами
        /// Если больше допуска, то будет заполняться линией
        /// </summary>
        public double WallGapAccuracy { get; set; } = 50;
    }
    
    public class TreeViewEvents
    {
        /// <summary>
        /// Replace makes Json.NET put in the saved list; by default it would append the saved items
        /// to the two defaults the constructor already added, so entries would be duplicated.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Replace)]
        public List<NodeEvent> DoubleClickNodeEvents { get; set; }

        public TreeViewEvents()
        {
            DoubleClickNodeEvents = new List<NodeEvent>();
            DoubleClickNodeEvents.Add(new NodeEvent {Name = NODE_NAME.AREA, Event = NODE_EVENTS.SHOW});
            DoubleClickNodeEvents.Add(new NodeEvent {Name = NODE_NAME.AREA_PLAN, Event = NODE_EVENTS.SHOW});
        }
    }

    public class NodeEvent
    {
        public NODE_NAME Name { get; set; }
        public NODE_EVENTS Event { get; set; } 
    }
    
    public class AreaNamingStructure
    {
        public bool IsShowAreaCodeNumberNew { get; set; } = true;
        public bool IsShowAreaCodeNumberOld { get; set; } = true;
        public bool IsShowAreaName { get; set; } = true;
        public bool IsShowAreaTypeNameNew { get; set; } = true;
        public bool IsShowAreaTypeNameOld { get; set; } = true;
        public bool IsShowAreaNumber { get; set; } = true;
        /// <summary>
        /// For the same reason, the saved order replaces the six-item default instead of being
        /// appended to it.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Replace)]
        public List<AREA_NAME_STRUCTURE> AreaNameStructure { get; set; } = new List<AREA_NAME_STRUCTURE>{AREA_NAME_STRUCTURE.TYPE_NEW, AREA_NAME_STRUCTURE.CODE_NEW ,AREA_NAME_STRUCTURE.TYPE_OLD,
            AREA_NAME_STRUCTURE.CODE_OLD, AREA_NAME_STRUCTURE.NAME, AREA_NAME_STRUCTURE.NUMBER};
        /// <summary>
        /// The constructor runs before deserialization, so these bricks are first built from the
        /// default six-item order. If the JSON has this list, the whole list is then replaced.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Replace)]
        public List<NameBrick> AreaNameStructure2 { get; set; }

        public AreaNamingStructure()
        {
           AreaNameStructure2 = new List<NameBrick>();
           for (int i = 0; i < AreaNameStructure.Count; i++)
           {
                var brick = new NameBrick(AreaNameStructure[i]);
                // StaticIndex is the brick's position in the default order: TYPE_NEW 0, CODE_NEW
                // 1, TYPE_OLD 2, CODE_OLD 3, NAME 4, NUMBER 5.
                brick.StaticIndex = i;
                AreaNameStructure2.Add(brick);
           }

           foreach (var name in AreaNameStructure2)
           {
               // Only the two type bricks are forced visible here; the others keep whatever
               // NameBrick's constructor gives them.
               if (name.Example == AREA_NAME_STRUCTURE.TYPE_NEW || name.Example == AREA_NAME_STRUCTURE.TYPE_OLD) 
                   name.IsVisible = true;
           }
        }
    }
}

/*
 * Converts the stored settings model in DL.Models into presentation models for the view, and back
 * again, with one extension-method overload per settings type in each direction.
 * ApplicationSettings is the root. Its mapper calls the overload for each nested section, and
 * those map their own children down to NodeEvent, NameBrick, ValidationOption and
 * SheetConfiguration. Lists on the data side become ObservableCollection instances on the
 * presentation side. ToData turns them back into new List instances, so the two sides never share
 * a collection object. The methods keep no state and can be called in any order.
 */
using Autodesk.Revit.UI.Selection;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using FENLARIA.PL.Models;
using FENLARIA.PL.ViewModels;

namespace FENLARIA.Mappers
{
    /// <summary>
    /// Overloads are chosen by the static type of the argument. So a call such as
    /// ToPresentation(obj.ExportSettings) inside another method goes to the matching overload below
    /// instead of recursing into itself.
    /// </summary>
    public static class ApplicationSettingsMapper
    {
        #region To Presentation
        /// <summary>
        /// Builds a new ApplicationSettingsPM: the four sections go through their own overloads and
        /// the four flags are copied as they are. A null section reaches its overload as obj and
        /// throws a NullReferenceException on the first property read, so every section must be
        /// present.
        /// </summary>
        public static ApplicationSettingsPM ToPresentation(this DL.Models.ApplicationSettings obj)
        {
            var returnedObject = new ApplicationSettingsPM()
            {
                UserInterfaceSettings = ToPresentation(obj.UserInterfaceSettings),
                BehavioursSettings = ToPresentation(obj.BehavioursSettings),
                ExportSettings = ToPresentation(obj.ExportSettings),
                AutoAreaBoundarySettings = ToPresentation(obj.AutoAreaBoundarySettings),
                IsLogStackTrace = obj.IsLogStackTrace,
                IsDecryptData = obj.IsDecryptData,
                IsIsolateWarningMark = obj.IsIsolateWarningMark,
                IsShowEmptyBuildings = obj.IsShowEmptyBuildings
            };

            return returnedObject;
        }
        public static UserInterfaceSettingsPM ToPresentation(this DL.Models.UserInterfaceSettings obj)
        {
            // TreeViewEvents and AreaNamingStructure are mapped by their overloads. Sort orders,
            // font size, scale, text direction, both colors and the color fill flag are copied
            // directly.
            var returnedObject = new UserInterfaceSettingsPM()
            {
                TreeViewEvents = ToPresentation(obj.TreeViewEvents),
                AreaNamingStructure = ToPresentation(obj.AreaNamingStructure),
                PlanSortBy = obj.PlanSortBy,
                AreaSortBy = obj.AreaSortBy,
                TreeViewFontSize = obj.TreeViewFontSize,
                TreeViewScale = obj.TreeViewScale,
                TextDirection = obj.TextDirection,
                ErrorColor = obj.ErrorColor,
                WarningColor = obj.WarningColor,
                IsShowColorFillScheme = obj.IsShowColorFillScheme
            };

            return returnedObject;
        }
        public static AutoAreaBoundarySettingsPM ToPresentation(this DL.Models.AutoAreaBoundarySettings obj)
        {
            // The five boundary options are copied as they are. No range check is made on
            // MinimalArea or WallGapAccuracy here, so whatever the data model holds reaches the
            // view.
            var returnedObject = new AutoAreaBoundarySettingsPM()
            {
                IncludeInnerWalls = obj.IncludeInnerWalls,
                IncludeLinks = obj.IncludeLinks,
                MinimalArea = obj.MinimalArea,
                WallGapAccuracy = obj.WallGapAccuracy,
                LinePosition = obj.LinePosition,
            };

            return returnedObject;
        }
        public static TreeViewEventsPM ToPresentation(this DL.Models.TreeViewEvents obj)
        {
            var returnedObject = new TreeViewEventsPM();
            // The collection is created before the loop so each converted NodeEventPM has
            // somewhere to be added. An empty source list leaves it empty rather than null.
            returnedObject.DoubleClickNodeEvents = new ObservableCollection<NodeEventPM>();
            // Each data NodeEvent goes through the NodeEvent overload, giving a new NodeEventPM
            // per entry.
            obj.DoubleClickNodeEvents.ForEach(x => returnedObject.DoubleClickNodeEvents.Add(ToPresentation(x)));
            return returnedObject;
        }
        public static NodeEventPM ToPresentation(this DL.Models.NodeEvent obj)
        {
            var returnedObject = new NodeEventPM()
            {
                Name = obj.Name,
                Event = obj.Event
            };

            return returnedObject;
        }
        public static AreaNamingStructurePM ToPresentation(this DL.Models.AreaNamingStructure obj)
        {
            // The data model keeps New and Old variants of the code number and type name flags,
            // and the presentation side drops the New suffix. So IsShowAreaCodeNumberNew lands in
            // IsShowAreaCodeNumber and IsShowAreaTypeNameNew lands in IsShowAreaTypeName, while
            // the Old flags keep their names. ToData reverses exactly this pairing.
            var returnedObject = new AreaNamingStructurePM();
            returnedObject.IsShowAreaCodeNumber = obj.IsShowAreaCodeNumberNew;
            returnedObject.IsShowAreaCodeNumberOld = obj.IsShowAreaCodeNumberOld;
            returnedObject.IsShowAreaName = obj.IsShowAreaName;
            returnedObject.IsShowAreaTypeName = obj.IsShowAreaTypeNameNew;
            returnedObject.IsShowAreaTypeNameOld = obj.IsShowAreaTypeNameOld;
            returnedObject.IsShowAreaNumber = obj.IsShowAreaNumber;
            // AreaNameStructure items are DL.Models.AREA_NAME_STRUCTURE values and are put into
            // the new collection without conversion. AreaNameStructure2 items, by contrast, are
            // mapped one by one into NameBrickPM below.
            returnedObject.AreaNameStructure = new ObservableCollection<DL.Models.AREA_NAME_STRUCTURE>(obj.AreaNameStructure);
            returnedObject.AreaNameStructure2 = new ObservableCollection<NameBrickPM>();
            obj.AreaNameStructure2.ForEach(x => returnedObject.AreaNameStructure2.Add(ToPresentation(x)));
            return returnedObject;
        }
        public static NameBrickPM ToPresentation(this DL.Models.NameBrick obj)
        {
            // All five brick values, including Title, are copied onto the presentation object
            // through property setters.
            var returnedObject = new NameBrickPM()
            {
                StaticIndex = obj.StaticIndex,
                IsVisible = obj.IsVisible,
                Title = obj.Title,
                Example = obj.Example,
                IsAdditionalOption = obj.IsAdditionalOption
            };

            return returnedObject;
        }
        public static BehavioursSettingsPM ToPresentation(this DL.Models.BehavioursSettings obj)
        {
            // Validation options are converted one by one through the ValidationOption overload
            // into a new ObservableCollection, in the order of the source list.
            var returnedObject = new BehavioursSettingsPM()
            {
                IsRenameAreaByType = obj.IsRenameAreaByType,
                IsAutomaticUpdate = obj.IsAutomaticUpdate,
                IsAutomaticCheck = obj.IsAutomaticCheck,
                IsEnableAllValidations = obj.IsEnableAllValidations,
                CoordSystem = obj.CoordSystem,
                IsValidateOnActiveView = obj.IsValidateOnActiveView,
                ValidationConfiguration = new ObservableCollection<ValidationOptionPM>(obj.ValidationConfiguration.Select(x => ToPresentation(x)))
            };
            returnedObject.ValidationConfiguration = new ObservableCollection<ValidationOptionPM>(obj.ValidationConfiguration.Select(x => ToPresentation(x)));
            // EnableTableViewDoubleClickNavigation is set outside the initializer, on the same
            // object, before it is returned.
            returnedObject.EnableTableViewDoubleClickNavigation = obj.EnableTableViewDoubleClickNavigation;

            return returnedObject;
        }
        public static ExportSettingsPM ToPresentation(this DL.Models.ExportSettings obj)
        {
            // The export options are copied as they are. SheetConfiguration goes through its own
            // overload, so it must not be null.
            var returnedObject = new ExportSettingsPM()
            {
                ExportPath = obj.ExportPath,
                IsOpenExport = obj.IsOpenExport,
                IsUseBlocks = obj.IsUseBlocks,
                IsOpenExcelExport = obj.IsOpenExcelExport,
                IsUseModelDirectoryPath = obj.IsUseModelDirectoryPath,
                IsExportDwfx = obj.IsExportDwfx,
                IsInsertDwfx = obj.IsInsertDwfx,
                ElementProperties = obj.ElementProperties,
                ExportAreas = obj.ExportAreas,
                ExportTextures = obj.ExportTextures,
                ImageQuality = obj.ImageQuality,
                IsValidateBeforeExport = obj.IsValidateBeforeExport,
                SheetConfiguration = ToPresentation(obj.SheetConfiguration),
            };

            return returnedObject;
        }
        public static SheetConfigurationPM ToPresentation(this DL.Models.SheetConfiguration obj)
        {
            // Sheet limits and offsets are copied unchanged. The ToData overload below assigns the
            // same four properties in the other direction.
            var returnedObject = new SheetConfigurationPM()
            {
                MaxSheetHeight = obj.MaxSheetHeight,
                MaxSheetLength = obj.MaxSheetLength,
                HorizontalOffet = obj.HorizontalOffet,
                VerticalOffet = obj.VerticalOffet,
            };

            return returnedObject;
        }
        public static ValidationOptionPM ToPresentation(this DL.Models.ValidationOption obj)
        {
            // ValidationOptionPM is built through its constructor from Option and IsChecked rather
            // than through property setters.
            return new ValidationOptionPM(obj.Option, obj.IsChecked);
        }
        #endregion
        #region To Data
        public static DL.Models.ApplicationSettings ToData(this ApplicationSettingsPM obj)
        {
            // This is the reverse of the root mapping: each section goes through its ToData
            // overload and the four flags are copied. The resulting data object holds none of the
            // presentation collections.
            var returnedObject = new DL.Models.ApplicationSettings()
            {
                BehavioursSettings = ToData(obj.BehavioursSettings),
                ExportSettings = ToData(obj.ExportSettings),
                UserInterfaceSettings = ToData(obj.UserInterfaceSettings),
                AutoAreaBoundarySettings = ToData(obj.AutoAreaBoundarySettings),
                IsLogStackTrace = obj.IsLogStackTrace,
                IsDecryptData = obj.IsDecryptData,
                IsIsolateWarningMark = obj.IsIsolateWarningMark,
                IsShowEmptyBuildings = obj.IsShowEmptyBuildings
            };

            return returnedObject;
        }
        public static DL.Models.UserInterfaceSettings ToData(this UserInterfaceSettingsPM obj)
        {
            // Mirrors the presentation mapping field for field. The tree view events and the
            // naming structure are rebuilt by their ToData overloads.
            var returnedObject = new DL.Models.UserInterfaceSettings()
            {
                TreeViewEvents = ToData(obj.TreeViewEvents),
                AreaNamingStructure = ToData(obj.AreaNamingStructure),
                PlanSortBy = obj.PlanSortBy,
                AreaSortBy = obj.AreaSortBy,
                TreeViewFontSize = obj.TreeViewFontSize,
                TreeViewScale = obj.TreeViewScale,
                TextDirection = obj.TextDirection,
                ErrorColor = obj.ErrorColor,
                WarningColor = obj.WarningColor,
                IsShowColorFillScheme = obj.IsShowColorFillScheme
            };

            return returnedObject;
        }
        public static DL.Models.AutoAreaBoundarySettings ToData(this AutoAreaBoundarySettingsPM obj)
        {
            // The five boundary options are copied back as they are, with no check on their
            // values.
            var returnedObject = new DL.Models.AutoAreaBoundarySettings()
            {
                IncludeInnerWalls = obj.IncludeInnerWalls,
                IncludeLinks = obj.IncludeLinks,
                MinimalArea = obj.MinimalArea,
                WallGapAccuracy = obj.WallGapAccuracy,
                LinePosition = obj.LinePosition,
            };
            return returnedObject;
        }
        public static DL.Models.TreeViewEvents ToData(this TreeViewEventsPM obj)
        {
            var returnedObject = new DL.Models.TreeViewEvents()
            {
                DoubleClickNodeEvents = obj.DoubleClickNodeEvents.Select(x => ToData(x)).ToList()
            };

            return returnedObject;
        }
        public static DL.Models.NodeEvent ToData(this NodeEventPM obj)
        {
            var returnedObject = new DL.Models.NodeEvent()
            {
                Name = obj.Name,
                Event = obj.Event
            };

            return returnedObject;
        }
        public static DL.Models.AreaNamingStructure ToData(this AreaNamingStructurePM obj)
        {
            var returnedObject = new DL.Models.AreaNamingStructure()
            {
                IsShowAreaCodeNumberNew = obj.IsShowAreaCodeNumber,
                IsShowAreaCodeNumberOld = obj.IsShowAreaCodeNumberOld,
                IsShowAreaName = obj.IsShowAreaName,
                IsShowAreaTypeNameNew = obj.IsShowAreaTypeName,
                IsShowAreaTypeNameOld = obj.IsShowAreaTypeNameOld,
                IsShowAreaNumber = obj.IsShowAreaNumber,
                AreaNameStructure = obj.AreaNameStructure.ToList(),
                AreaNameStructure2 = obj.AreaNameStructure2.Select(x => ToData(x)).ToList()
            };

            return returnedObject;
        }
        public static DL.Models.NameBrick ToData(this NameBrickPM obj)
        {
            // The data brick receives Example through its constructor, then StaticIndex, IsVisible
            // and IsAdditionalOption through setters.
            var returnedObject = new DL.Models.NameBrick(obj.Example)
            {
                StaticIndex = obj.StaticIndex,
                IsVisible = obj.IsVisible,
                IsAdditionalOption = obj.IsAdditionalOption
            };

            return returnedObject;
        }

        public static DL.Models.BehavioursSettings ToData(this BehavioursSettingsPM obj)
        {
            var returnedObject = new DL.Models.BehavioursSettings()
            {
                IsRenameAreaByType = obj.IsRenameAreaByType,
                IsAutomaticUpdate = obj.IsAutomaticUpdate,
                IsAutomaticCheck = obj.IsAutomaticCheck,
                IsEnableAllValidations = obj.IsEnableAllValidations,
                CoordSystem = obj.CoordSystem,
                IsValidateOnActiveView = obj.IsValidateOnActiveView,
                ValidationConfiguration = obj.ValidationConfiguration.Select(x => ToData(x)).ToList(),
                EnableTableViewDoubleClickNavigation = obj.EnableTableViewDoubleClickNavigation
            };

            return returnedObject;
        }

        public static DL.Models.ExportSettings ToData(this ExportSettingsPM obj)
        {
            // The export options are copied back, and SheetConfiguration is rebuilt by its own
            // overload, so a null sheet configuration throws.
            var returnedObject = new DL.Models.ExportSettings()
            {
                ExportPath = obj.ExportPath,
                IsOpenExport = obj.IsOpenExport,
                IsUseBlocks = obj.IsUseBlocks,
                IsOpenExcelExport = obj.IsOpenExcelExport,
                IsUseModelDirectoryPath = obj.IsUseModelDirectoryPath,
                IsExportDwfx = obj.IsExportDwfx,
                IsInsertDwfx = obj.IsInsertDwfx,
                ElementProperties = obj.ElementProperties,
                ExportAreas = obj.ExportAreas,
                ExportTextures = obj.ExportTextures,
                ImageQuality = obj.ImageQuality,
                IsValidateBeforeExport = obj.IsValidateBeforeExport,
                SheetConfiguration = ToData(obj.SheetConfiguration)
            };

            return returnedObject;
        }
        public static DL.Models.SheetConfiguration ToData(this SheetConfigurationPM obj)
        {
            // Copies the four sheet values back without changing them.
            var returnedObject = new DL.Models.SheetConfiguration()
            {
                MaxSheetHeight = obj.MaxSheetHeight,
                MaxSheetLength = obj.MaxSheetLength,
                HorizontalOffet = obj.HorizontalOffet,
                VerticalOffet = obj.VerticalOffet
            };

            return returnedObject;
        }
        public static DL.Models.ValidationOption ToData(this ValidationOptionPM obj)
        {
            // The data option is built through its constructor from Option and IsChecked, like the
            // presentation side.
            return new DL.Models.ValidationOption(obj.Option, obj.IsChecked);
        }
        #endregion
    }
}

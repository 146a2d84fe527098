/*
 * Gathers the fixed strings the business services share. Most are log labels made of nameof plus a
 * space, so a label's value is its own identifier and a value can be appended straight after it. A
 * few carry no space, two are bound to SD.BUILDING_AUTOGENERATE_NAME, and the rest are plain
 * literals. NoneUniqueId differs from all of them: it is a property that translates the NONE key
 * on every read, so it is not a compile-time constant and cannot appear in a switch case or
 * attribute. LanguageConstProvider exposes the same building name as Auto.
 */
namespace FENLARIA
{
    /// <summary>
    /// Fixed values of the business services: ids and names, keys of translated texts, and the
    /// labels their debug log lines start with.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The label pattern: nameof yields the identifier text and the added space separates it
        /// from what is logged after it, so ActiveAreaSchemaDebug1 + "42" gives
        /// "ActiveAreaSchemaDebug1 42".
        /// </summary>
        public const string ActiveAreaSchemaDebug1 = nameof(ActiveAreaSchemaDebug1) + " ";
        public const string ActiveAreaSchemaDebug2 = nameof(ActiveAreaSchemaDebug2) + " ";
        public const string ActiveProject = nameof(ActiveProject) + " ";
        public const string ActiveProjectDebug1 = nameof(ActiveProjectDebug1) + " ";
        public const string AfterExportSheetToDxfDebug1 = nameof(AfterExportSheetToDxfDebug1) + " ";
        public const string AreaElementCurrent = nameof(AreaElementCurrent) + " ";
        public const string AreaElementIdDebug1 = nameof(AreaElementIdDebug1) + " ";
        public const string AreaSchemaIsMissing = nameof(AreaSchemaIsMissing) + " ";
        /// <summary>
        /// Unlike the labels around it, this value has no trailing space, so it equals its
        /// identifier exactly and text appended to it is not separated.
        /// </summary>
        public const string AreaSchemaNotFound = nameof(AreaSchemaNotFound);
        public const string AreaWithIdContainedInAreaPlanDebug2 = nameof(AreaWithIdContainedInAreaPlanDebug2) + " ";
        public const string AreaWithNameElementContainedInAreaPlanWIthIdDebug1 = nameof(AreaWithNameElementContainedInAreaPlanWIthIdDebug1) + " ";
        public const string AreaWithPlansBuldingNameDebug3 = nameof(AreaWithPlansBuldingNameDebug3) + " ";
        /// <summary>
        /// Holds the same value as LanguageConstProvider.BuildingDefaultString, since both come
        /// from the same SD constant; being const, it is copied into each assembly that uses it
        /// when that assembly is built.
        /// </summary>
        public const string Auto = SD.BUILDING_AUTOGENERATE_NAME;
        /// <summary>
        /// A literal rather than nameof, so its value is the text "Name" and does not follow the
        /// constant's identifier.
        /// </summary>
        public const string BuiltInParameterRoomName = "Name";
        public const string CheckForAAreaParametersDebug = nameof(CheckForAAreaParametersDebug) + " ";
        public const string CopyAreaPlanDebug1 = nameof(CopyAreaPlanDebug1) + " ";
        public const string CopyingElementDebug1 = nameof(CopyingElementDebug1) + " ";
        public const string CreateNewProject = nameof(CreateNewProject) + " ";
        public const string CreateNewProjectWithMuniType = nameof(CreateNewProjectWithMuniType) + " ";
        public const string CreatePlansDebug1 = nameof(CreatePlansDebug1) + " ";
        public const string CreatePlansDebug2 = nameof(CreatePlansDebug2) + " ";
        public const string CurrentFloorId = nameof(CurrentFloorId) + " ";
        public const string CurrentFloorName = nameof(CurrentFloorName) + " ";
        public const string CurrentSchemaId = nameof(CurrentSchemaId) + " ";
        public const string CurrentSchemaName = nameof(CurrentSchemaName) + " ";
        public const string DeleteAreaPlanDebug = nameof(DeleteAreaPlanDebug) + " ";
        public const string DeleteAreaPlanWithIdDebug = nameof(DeleteAreaPlanWithIdDebug) + " ";
        public const string DwfxPathDebug = nameof(DwfxPathDebug) + " ";
        public const string ExportSheetIdsDebug1 = nameof(ExportSheetIdsDebug1) + " ";
        /// <summary>
        /// These three export entries carry no trailing space, so each equals its identifier
        /// exactly and nothing is inserted between it and appended text.
        /// </summary>
        public const string ExportToDwgEstatesWithZArea = nameof(ExportToDwgEstatesWithZArea);
        public const string ExportToDwgEstatesWithZAreaUsedBy1 = nameof(ExportToDwgEstatesWithZAreaUsedBy1);
        public const string ExportToDwgEstatesWithZAreaUsedByArea = nameof(ExportToDwgEstatesWithZAreaUsedByArea);
        public const string GetMuniCodeByName = nameof(GetMuniCodeByName) + " ";
        public const string InitializeProjectWithIsSaveDataDebug = nameof(InitializeProjectWithIsSaveDataDebug) + " ";
        public const string IsOfProejctWithIdDebug2 = nameof(IsOfProejctWithIdDebug2) + " ";
        public const string ListOfAreaPlans = nameof(ListOfAreaPlans) + " ";
        public const string ListOfAreaSchemas = nameof(ListOfAreaSchemas) + " ";
        public const string ListOfAreas = nameof(ListOfAreas) + " ";
        public const string LogLisOfSheetsCurrentAreaPlan = nameof(LogLisOfSheetsCurrentAreaPlan) + " ";
        public const string LogSetProjectName = nameof(LogSetProjectName) + " ";
        public const string LogSetProjectNameDebug = nameof(LogSetProjectNameDebug) + " ";
        public const string MuniTypeDebug = nameof(MuniTypeDebug) + " ";
        /// <summary>The id an unset reference holds: the translated "none" the data models default to.</summary>
        public static string NoneUniqueId => FENLARIA.SL.TraduccionBL._(FENLARIA.SL.Language.NONE);
        public const string ProjectBasePointDelta = nameof(ProjectBasePointDelta) + " ";
        public const string RestoreViewsIdsDebug1 = nameof(RestoreViewsIdsDebug1) + " ";
        /// <summary>
        /// SHEETS and SHEETSNAME hold the same word in different case, so an ordinal comparison
        /// treats them as different strings; use the one whose casing the compared text has.
        /// </summary>
        public const string SHEETS = "Sheets";
        public const string SHEETSNAME = "SHEETS";
        public const string SaveAreaDataDebug1 = nameof(SaveAreaDataDebug1) + " ";
        public const string SaveAreaPlanDataDebug1 = nameof(SaveAreaPlanDataDebug1) + " ";
        public const string SaveAreaSchemaData = nameof(SaveAreaSchemaData) + " ";
        public const string SaveAreaSchemaDataDebug1 = nameof(SaveAreaSchemaDataDebug1) + " ";
        public const string SaveData = nameof(SaveData) + " ";
        public const string SetAreaPlanTemplateDebug1 = nameof(SetAreaPlanTemplateDebug1) + " ";
        public const string SetAreaPlanTemplateDebug2 = nameof(SetAreaPlanTemplateDebug2) + " ";
        public const string SetNameByAreaBelongingDebug = nameof(SetNameByAreaBelongingDebug) + " ";
        public const string SetNameByAreaBelongingDebug1 = nameof(SetNameByAreaBelongingDebug1) + " ";
        public const string SetNameByAreaBelongingDebug2 = nameof(SetNameByAreaBelongingDebug2) + " ";
        public const string SetTemplatesIdForAreaPlan = nameof(SetTemplatesIdForAreaPlan) + " ";
        public const string WithNameOfLisOfSheetsContainedInAreaPlanWIthIddDebug = nameof(WithNameOfLisOfSheetsContainedInAreaPlanWIthIddDebug) + " ";
        public const string edIsOfAreaPlanWithIdDebug = nameof(edIsOfAreaPlanWithIdDebug) + " ";
        public const string edIsOfProjectWithIdDebug = nameof(edIsOfProjectWithIdDebug) + " ";
        public const string СurrentAreasSchName = nameof(СurrentAreasSchName) + " ";
        public const string СurrentAreasSchemaId = nameof(СurrentAreasSchemaId) + " ";
    }

    /// <summary>Names given by the program, in one place.</summary>
    public static class LanguageConstProvider
    {
        /// <summary>Name of the building every area scheme gets for plans not given to another.</summary>
        public const string BuildingDefaultString = SD.BUILDING_AUTOGENERATE_NAME;
    }
}

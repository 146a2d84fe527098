/*
 * Exports one Revit sheet to a DXF file, and separately combines exported sheet files into one
 * index DXF. Export builds a new DxfExportBuilder and passes it to the sheet, plan and area
 * services from the factories. It then resolves a single scale from the sheet's area plans and
 * adds the title sheet, the plans with their areas, and an optional underlay. Last, it saves a
 * file named after the sheet. DxfBuider and MainSheet are instance state, so each Export or
 * ExportIndex call replaces what the previous call left behind. Each failure in Export comes out
 * as a plain Exception with a localized prefix.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FENLARIA.BL.BuisinessServices;
using FENLARIA.DL.LocalStorageServices;
using FENLARIA.DL.Models;
using FENLARIA.DL.RevitAccess;
using FENLARIA.Exceptions;
using FENLARIA.PL.Models;
using FENLARIA.Utils;
using View = Autodesk.Revit.DB.View;

namespace FENLARIA.SL.ExportDXF
{
    public class ExportDXFService : IExportDXFService
    {
        private readonly IRevitDataProvider dataProvider;
        private readonly IMuniDataService muniDataService;
        private readonly IInternalDataRepository dataService;
        private readonly IApplicationSettingsService applicationSettingsService;
        private readonly IDatSrv _datSrv;
        private readonly IExportSheetServiceFactory sheetServiceFactory;
        private readonly IExportPlanServiceFactory planServiceFactory;
        private readonly IExportAreaServiceFactory areaServiceFactory;

        /// <summary>
        /// These are set by InitializeExport (and DxfBuider also by ExportIndex); the helper
        /// methods read them without checks, so they are only valid after one of those calls.
        /// </summary>
        private DxfExportBuilder DxfBuider { get; set; }
        private ViewSheet MainSheet { get; set; }

        public ExportDXFService(
            IRevitDataProvider dataProvider,
            IMuniDataService muniDataService,
            IInternalDataRepository internalDataService,
            IApplicationSettingsService applicationSettingsService,
            IDatSrv datSrv,
            IExportSheetServiceFactory sheetServiceFactory,
            IExportPlanServiceFactory planServiceFactory,
            IExportAreaServiceFactory areaServiceFactory)
        {
            this.dataProvider = dataProvider;
            this.muniDataService = muniDataService;
            this.dataService = internalDataService;
            this.applicationSettingsService = applicationSettingsService;
            _datSrv = datSrv;
            this.sheetServiceFactory = sheetServiceFactory;
            this.planServiceFactory = planServiceFactory;
            this.areaServiceFactory = areaServiceFactory;
        }


        /// <summary>
        /// InitializeExport must run first because the service factories and the helpers read
        /// DxfBuider and MainSheet. AddSheet must run before AddViewports because the viewports are
        /// placed using the offsets the sheet service computes.
        /// </summary>
        public async Task<string> Export(MUNI_TYPE muniType, ViewSheet sheet, int number, string dwfxFilePath, double projectElevation, double elevationDelta)
        {
            try
            {
                InitializeExport(sheet);
                var exportServices = CreateExportServices(elevationDelta);

                var scale = ResolveSheetScale(sheet);
                // For BNEI_BRAQ and COMMON_2 this writes an elevation file based on the scale
                // before any DXF content is built.
                ValidateSheetScale(muniType, scale);

                // This changes the document's in-session print setup, which stays changed after
                // the export returns.
                ConfigurePrintSettings();

                var localMuniData = muniDataService.GetLocalMuniData(muniType);
                var sheetData = GetSheetData();
                // Only the first viewport's view decides the area scheme used for the Jerusalem
                // scale check and for the sheet.
                var areaScheme = ResolveAreaScheme(sheetData.viewports);

                ValidateAreaScale(muniType, scale, areaScheme);

                // The sheet length and X/Y offsets are read from the sheet service after
                // AddDxfSheet, so they reflect this sheet only.
                var sheetExportInfo = await AddSheet(
                    exportServices.sheetService,
                    sheet,
                    sheetData.titleBlock,
                    areaScheme,
                    scale,
                    localMuniData,
                    muniType,
                    number);

                await AddViewports(
                    sheetData.viewports,
                    exportServices.planService,
                    exportServices.areaService,
                    muniType,
                    localMuniData,
                    scale,
                    sheetExportInfo.offsetX,
                    sheetExportInfo.offsetY);

                AddUnderlayIfNeeded(dwfxFilePath, sheetExportInfo.lineLength, scale);

                return SaveExport();
            }
            catch (Exception ex)
            {
                // The original exception type, including AAreaException, is not kept; callers get
                // a plain Exception whose message is the localized prefix, a newline and the inner
                // message.
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("DXFExportException") + "\n" + ex.Message);
            }
        }

        private void InitializeExport(ViewSheet sheet)
        {
            MainSheet = sheet;
            DxfBuider = new DxfExportBuilder();
        }

        private (IExportSheetService sheetService, IExportPlanService planService, IExportAreaService areaService) CreateExportServices(double elevationDelta)
        {
            // All three services get the same builder, so the sheet, plans and areas all end up in
            // one DXF file.
            var sheetService = sheetServiceFactory.Create(DxfBuider);
            var planService = planServiceFactory.Create(DxfBuider, elevationDelta);
            var areaService = areaServiceFactory.Create(DxfBuider);

            return (sheetService, planService, areaService);
        }

        private int ResolveSheetScale(ViewSheet sheet)
        {
            try
            {
                return GetScale(sheet);
            }
            catch (Exception ex)
            {
                // This rethrows with the message only, which turns AAreaException from GetScale
                // into a plain Exception.
                throw new Exception(ex.Message);
            }
        }

        private void ValidateSheetScale(MUNI_TYPE muniType, int scale)
        {
            if (muniType == MUNI_TYPE.BNEI_BRAQ || muniType == MUNI_TYPE.COMMON_2)
            {
                SaveElevation(scale, MainSheet.Name);
            }
        }

        private (List<Viewport> viewports, Element titleBlock) GetSheetData()
        {
            // Both collectors are limited to the sheet's own view through MainSheet.Id, so they
            // return only viewports and title blocks placed on this sheet.
            var viewports = new FilteredElementCollector(dataProvider.ActiveDocument, MainSheet.Id)
                .OfCategory(BuiltInCategory.OST_Viewports)
                .WhereElementIsNotElementType()
                .Cast<Viewport>()
                .ToList();

            var titleBlock = new FilteredElementCollector(dataProvider.ActiveDocument, MainSheet.Id)
                .OfCategory(BuiltInCategory.OST_TitleBlocks)
                .WhereElementIsNotElementType()
                .ToList()
                .First();

            return (viewports, titleBlock);
        }

        private AreaScheme ResolveAreaScheme(List<Viewport> viewports)
        {
            if (viewports == null || viewports.Count == 0)
            {
                var message = $"{ResourceEmbeddedSrv.Instance.GetResource("InvalidScaleSheet")} {MainSheet.Name}\n\n{ResourceEmbeddedSrv.Instance.GetResource("PleaseMakeSure")}";
                throw new AAreaException(message);
            }

            // A sheet whose first viewport shows something other than a plan view is rejected with
            // the same message as a sheet with no viewports.
            var viewPlan = dataProvider.ActiveDocument.GetElement(viewports.FirstOrDefault()?.ViewId ?? new ElementId(-1L)) as ViewPlan;
            if (viewPlan == null)
            {
                var message = $"{ResourceEmbeddedSrv.Instance.GetResource("InvalidScaleSheet")} {MainSheet.Name}\n\n{ResourceEmbeddedSrv.Instance.GetResource("PleaseMakeSure")}";
                throw new AAreaException(message);
            }

            return viewPlan.AreaScheme;
        }

        private void ValidateAreaScale(MUNI_TYPE muniType, int scale, AreaScheme areaScheme)
        {
            if (muniType == MUNI_TYPE.JERUSALEM)
            {
                // For Jerusalem, a stored scale on the area scheme that differs from the sheet
                // scale does not stop the export. Instead it adds a warning at the front of the
                // active project's warnings, and creates that collection if it is missing.
                var prevScaleUpdate = dataService.GetData<AreaSchemaDataDM>(SD.NEW_SCHEMA_GUID, nameof(AreaSchemaDataDM), areaScheme.UniqueId);
                if (prevScaleUpdate.Scale != scale)
                {
                    ProjectPM prj = HostApp.GetSrv<IProjectService>().ActiveProject;
                    if (prj.Warnings == null)
                    {
                        prj.Warnings = new System.Collections.ObjectModel.ObservableCollection<WarningPM>();
                    }

                    prj.Warnings.Insert(0, new WarningPM(prj, new AAreaException(ResourceEmbeddedSrv.Instance.GetResource("ScaleDoesntMatch"))));
                }
            }
        }

        private async Task<(double lineLength, double offsetX, double offsetY)> AddSheet(
            IExportSheetService sheetExportSrv,
            ViewSheet sheet,
            Element titleBlock,
            AreaScheme areaSchema,
            int scale,
            MuniDataDM localMuniData,
            MUNI_TYPE muniType,
            int number
            )
        {
            await sheetExportSrv.AddDxfSheet(sheet, titleBlock, areaSchema, scale, localMuniData, muniType, number);

            return (sheetExportSrv.SheetLength, sheetExportSrv.OffsetX, sheetExportSrv.OffsetY);
        }

        private async Task AddViewports(
            List<Viewport> viewPorts,
            IExportPlanService planExportSrv,
            IExportAreaService areaExportSrv,
            MUNI_TYPE muniType,
            MuniDataDM localMuniData,
            int scale,
            double offsetX,
            double offsetY)
        {
            // Viewports whose view has no areas are skipped completely, so no plan is drawn for
            // them either.
            foreach (var viewPort in viewPorts)
            {
                var areasInViewPort = new FilteredElementCollector(this.dataProvider.ActiveDocument, viewPort.ViewId)
                    .OfCategory(BuiltInCategory.OST_Areas)
                    .WhereElementIsNotElementType()
                    .Cast<Area>()
                    .ToList();

                if (areasInViewPort == null || areasInViewPort.Count == 0)
                    continue;

                // Only Tel Aviv passes the area list to the plan service; every other type passes
                // null.
                if (muniType == MUNI_TYPE.TEL_AVIV)
                    await planExportSrv.AddDxfPlan(viewPort, muniType, localMuniData, scale, offsetX, offsetY, areasInViewPort);
                else
                    await planExportSrv.AddDxfPlan(viewPort, muniType, localMuniData, scale, offsetX, offsetY, null);

                foreach (var areaInViewPort in areasInViewPort)
                {
                    // The transforms are read after AddDxfPlan for this viewport, so each area
                    // uses the values the plan service holds for the viewport it belongs to.
                    Transform areaTransform = planExportSrv.AreaTransform;
                    Transform rotationInSheetTransform = planExportSrv.RotationOnSheetTransform;
                    Transform orientationTransform = planExportSrv.OrientationTransform;
                    Transform mainTransform = planExportSrv.MainTransform;

                    await areaExportSrv.AddDxfArea(muniType, localMuniData, areaTransform, rotationInSheetTransform, orientationTransform, mainTransform, areaInViewPort);
                }
            }
        }

        private void AddUnderlayIfNeeded(string dwfxFilePath, double lineLength, int scale)
        {
            // An empty or null path means no underlay, and the export still finishes.
            if (string.IsNullOrEmpty(dwfxFilePath))
                return;

            DxfBuider.AddUnderlay(dwfxFilePath, MainSheet.Name, lineLength, scale);
        }

        private string SaveExport()
        {
            // The output name comes from the sheet name, so exporting the same sheet twice targets
            // the same path.
            var filePath = ExportDXFServiceHelpers.BuildSheetExportPath(applicationSettingsService.ApplicationSettings.ExportSettings.ExportPath, MainSheet.Name);

            DxfBuider.SaveDxf(filePath);

            return filePath;
        }

        public string ExportIndex(MUNI_TYPE muniType, List<string> paths, string projectName)
        {
            var pathLog = string.Join("\n", paths);
            LogSrv.Instance.Debug($"--- ExportIndex---\nPaths:{pathLog}");
            // ExportIndex does not use MainSheet; it gets a fresh builder, which also replaces any
            // builder from an earlier Export.
            DxfBuider = new DxfExportBuilder();
            string filePath = ExportDXFServiceHelpers.BuildSheetExportPath(applicationSettingsService.ApplicationSettings.ExportSettings.ExportPath, projectName);
            try
            {
                // An existing index at the target path is deleted first, so the index is always
                // rebuilt from the given paths.
                DeleteExistingFile(filePath);
                var layerName = ResolveLayerName(muniType);
                // The index deletes every sheet it reads, so for BNEI_BRAQ and COMMON_2 the ArcGIS
                // sheets stay out of it. After the index is written, CreateArcGisIndexIfNeeded
                // deletes their scale sheets and renames the main one to projectName_ArcGIS.dxf.
                var arcGisSheets = muniType == MUNI_TYPE.BNEI_BRAQ || muniType == MUNI_TYPE.COMMON_2 ? ExportDXFServiceHelpers.FilterArcGisFeatures(paths) : new List<string>();
                DxfBuider.ExportIndex(filePath, paths.Except(arcGisSheets).ToList(), layerName);
                // This runs only after the index was written without error, so a failed index
                // leaves the ArcGIS sheets untouched.
                CreateArcGisIndexIfNeeded(arcGisSheets, projectName);
                LogSrv.Instance.Debug($"--- ExportIndex End---\nPaths:{pathLog}");
                return filePath;
            }
            catch (Exception ex)
            {
                LogSrv.Instance.Error($"Error in ExportDXFService ExportIndex: {ex.Message}");
                // The target path is included in the rethrown message, and the original type is
                // lost here as well.
                throw new Exception($"{ResourceEmbeddedSrv.Instance.GetResource("DXFCommonException")}\n{filePath}\n{ex.Message}");
            }
        }

        private void DeleteExistingFile(string filePath)
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        /// <summary>
        /// Only Jerusalem gets a layer name, taken from the local project frame layer; every other
        /// type passes an empty string to the index builder.
        /// </summary>
        private string ResolveLayerName(MUNI_TYPE muniType)
        {
            var layerName = string.Empty;
            if (muniType == MUNI_TYPE.JERUSALEM)
            {
                LogSrv.Instance.Debug($"Calling GetLocalMuniData, MuniType: {muniType.ToString()}");
                MuniDataDM localMuniData = muniDataService.GetLocalMuniData(muniType);
                LogSrv.Instance.Debug($"GetLocalMuniData Done, MuniType: {muniType.ToString()}");
                layerName = localMuniData.LayerNameProjectFrame;
                LogSrv.Instance.Debug($"Resulted LayerName: {layerName}");
            }
            return layerName;
        }

        private void CreateArcGisIndexIfNeeded(List<string> features, string projectName)
        {
            // With no ArcGIS sheets this does nothing, which covers every muni type except
            // BNEI_BRAQ and COMMON_2.
            if (features.Count > 0)
            {
                (string mainSheet, List<string> scaleSheets) = ExportDXFServiceHelpers.ParseArcGisSheets(features);

                foreach (var sheet in scaleSheets)
                {
                    if (File.Exists(sheet))
                    {
                        File.Delete(sheet);
                    }
                }

                // The rename is skipped when the parser found no main sheet, and in that case only
                // the scale sheets are removed.
                if (!string.IsNullOrEmpty(mainSheet))
                {
                    FileHelpers.RenameFile(mainSheet, projectName + "_ArcGIS.dxf");
                }
            }
        }

        private void SaveElevation(int scale, string sheetName)
        {
            // The scale is multiplied by 0.1 before conversion; for example, scale 100 passes 10.0
            // to ConvertScaleToMeters.
            string elevation = ExportDXFServiceHelpers.ConvertScaleToMeters(scale * 0.1);
            // The elevation file path is built from the same export folder as the DXF and is keyed
            // by the sheet name.
            string elevationFilepath = ExportDXFServiceHelpers.BuildElevationExportPath(applicationSettingsService.ApplicationSettings.ExportSettings.ExportPath, sheetName);
            _datSrv.Save(elevationFilepath, elevation);
        }

        private int GetScale(ViewSheet sheet)
        {
            // The sheet's own Document is used here rather than the provider's ActiveDocument.
            var viewPorts = new FilteredElementCollector(sheet.Document, sheet.Id)
                            .OfCategory(BuiltInCategory.OST_Viewports)
                            .WhereElementIsNotElementType()
                            .Cast<Viewport>().ToList();

            // Only plan views count toward the scale, so viewports showing other view types are
            // ignored.
            var elementViews = viewPorts.Select(vp => vp.Document.GetElement(vp.ViewId))
                                        .Where(x => x is ViewPlan)
                                        .Cast<View>()
                                        .ToList();

            var viewsOfAreaScheme = elementViews.Select(view =>
                {
                    ICollection<Element> areas = new FilteredElementCollector(view.Document, view.Id)
                    .OfCategory(BuiltInCategory.OST_Areas)
                    .WhereElementIsNotElementType()
                    .ToList();

                    // Plan views with no areas are dropped, so only views that show areas decide
                    // the sheet scale.
                    return (areas.Count() > 0) ? view : null;
                })
                .Where(x => x != null)
                .Cast<ViewPlan>()
                .ToList();

            var scaleList = viewsOfAreaScheme.Select(view => new ExportDXFServiceHelpers.ViewScaleInfo(view.Name, view.Scale))
                                             .ToList();

            // There are three outcomes. No scale at all throws InvalidScaleSheet, differing scales
            // throw a message listing the mismatched views, and otherwise the one shared scale is
            // returned.
            ExportDXFServiceHelpers.ScaleResolution result = ExportDXFServiceHelpers.ResolveScale(scaleList);
            if (!result.HasScale)
                throw new AAreaException($"{ResourceEmbeddedSrv.Instance.GetResource("InvalidScaleSheet")} {sheet.Name}\n\n{ResourceEmbeddedSrv.Instance.GetResource("PleaseMakeSure")}");

            if (result.IsValid)
                return result.Scale;

            throw new AAreaException($"{ResourceEmbeddedSrv.Instance.GetResource("ScalesDoesntMatch")}" + $" {string.Join("\n", result.MismatchedViews)}\n\n{ResourceEmbeddedSrv.Instance.GetResource("PleaseMakeSure")}");
        }

        private void ConfigurePrintSettings()
        {
            var printManager = dataProvider.ActiveDocument.PrintManager;

            // PrintParameters
            var printParams = printManager.PrintSetup.InSession.PrintParameters;

            // The print parameters use 100% zoom, lower-left paper placement and zero user-defined
            // margins, and they take effect only once Apply is called below.
            printParams.ZoomType = ZoomType.Zoom;
            printParams.Zoom = 100;

            printParams.PaperPlacement = PaperPlacementType.LowerLeft;

            printParams.MarginType = MarginType.UserDefined;
            printParams.UserDefinedMarginX = 0;
            printParams.UserDefinedMarginY = 0;

            // Important — apply changes
            printManager.Apply();
        }
    }
}

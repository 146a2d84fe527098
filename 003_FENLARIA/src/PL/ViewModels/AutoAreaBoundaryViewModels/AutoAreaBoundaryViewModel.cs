/*
 * Runs the window that builds area boundaries automatically in the active Revit plan view and
 * shows a preview of the result. On load, the stored settings are turned into two editable rule
 * lists: Revit data settings and algorithm rules. Wall lines are then taken from the model and a
 * result is computed and drawn on the canvas. Redraw recomputes that result through the external
 * event runner. Run recomputes it and, in one transaction group, removes earlier generated areas
 * and lines, creates new ones, tags them in the internal data store, can add area tags, saves the
 * settings and closes the window. The two rule collections and Result are the shared state, and
 * setting Result always redraws the preview.
 */
using Autodesk.Revit.DB;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using FENLARIA.BL.AutoBoundary;
using FENLARIA.BL.BuisinessServices;
using FENLARIA.DL.Helpers;
using FENLARIA.DL.Models;
using FENLARIA.DL.RevitAccess;
using FENLARIA.Mappers;
using FENLARIA.PL.AutoBoundary;
using FENLARIA.PL.ControlsBehavior;
using FENLARIA.PL.Windows;
using FENLARIA.SL;
using FENLARIA.Utils;
using Window = System.Windows.Window;
using AddAreaTagsRuleBusiness = FENLARIA.BL.AutoBoundary.AddAreaTagsRule;
using IncludeLinksRuleBusiness = FENLARIA.BL.AutoBoundary.IncludeLinksRule;
using CreateAreasRuleBusiness = FENLARIA.BL.AutoBoundary.CreateAreasRule;

namespace FENLARIA.PL.ViewModels.AutoAreaBoundaryViewModels;

/// <summary>
/// Nothing can be computed until GetOrLoadRulesList has filled RevitDataSettingsCollection, because
/// every wall-line query dereferences that collection with a null-forgiving operator.
/// </summary>
public class AutoAreaBoundaryViewModel : BasePageViewModel
{
    #region Public variables

    public string AUTO_AREA_BOUNDARY_BTN_CREATE_AREAS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string BTN_CANCEL => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string AUTO_AREA_BOUNDARY_BTN_REDRAW_PREVIEW => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string AUTO_AREA_BOUNDARY_INCLUDE_LINKED_FILES => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string AUTO_AREA_BOUNDARY_WALL_LINE_LOCATION => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string WATERMARK_PLEASE_SELECT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string AUTO_AREA_BOUNDARY_TAB_REVIT_DATA_SETTINGS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string AUTO_AREA_BOUNDARY_TAB_ALGORITHM_RULES => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string AUTO_AREA_BOUNDARY_BTN_ZOOM_TO_FIT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string AUTO_AREA_BOUNDARY_INCLUDE_INNER_WALLS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string AUTO_AREA_BOUNDARY_GAP_ACCURACY => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string AUTO_AREA_BOUNDARY_BTN_ADD_RULE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    #endregion

    /// <summary>
    /// Set from the load command's parameter. Every drawing, redraw and zoom step quietly does
    /// nothing while it is null.
    /// </summary>
    public Canvas? PreviewCanvas { get; set; }
    public ObservableCollection<LocationLineOption>? LineLocationOptions
    {
        get => field;
        set
        {
            SetProperty(ref field, value);
            OnPropertyChanged(nameof(LineLocationOptions));
        }
    }
    /// <summary>
    /// Setting this also writes the chosen position into every external-line-position rule in
    /// RevitDataSettingsCollection. The chosen combo value therefore reaches the business rules
    /// without a separate sync step.
    /// </summary>
    public LocationLineOption LineLocationOptionSelected
    {
        get;
        set
        {
            SetProperty(ref field, value);
            OnPropertyChanged(nameof(LineLocationOptionSelected));
            UpdateExternalLinePositionInCollections();
        }
    }
    /// <summary>
    /// Each assignment redraws the preview. This includes assignments made inside the external
    /// event lambdas, so the canvas follows every recompute.
    /// </summary>
    public AutoAreaBoundaryResult? Result
    {
        get;
        set
        {
            SetProperty(ref field, value);
            OnPropertyChanged(nameof(Result));
            UpdatePreview();
        }
    }
    public ObservableCollection<AlgorithmBaseRulePM>? AlgorithmRulesCollection
    {
        get => field;
        set
        {
            SetProperty(ref field, value);
            OnPropertyChanged(nameof(AlgorithmRulesCollection));
        }
    }
    public ObservableCollection<RevitDataSettingsBaseRulePM>? RevitDataSettingsCollection
    {
        get => field;
        set
        {
            SetProperty(ref field, value);
            OnPropertyChanged(nameof(RevitDataSettingsCollection));
        }
    }

    /// <summary>
    /// Filled on load with only the factory-supported types that the algorithm tab accepts. The
    /// field is readonly, so the bound collection instance never changes; only its contents do.
    /// </summary>
    private readonly ObservableCollection<RuleType> _availableRuleTypes = new();
    public ObservableCollection<RuleType> AvailableRuleTypes => _availableRuleTypes;

    /// <summary>
    /// Used by AddRuleExecute when the command parameter is not a RuleType. It starts as the first
    /// available type after load.
    /// </summary>
    public RuleType SelectedRuleType
    {
        get;
        set => SetProperty(ref field, value);
    }

    private readonly IProjectService _projectService;
    private readonly IRevitDataProvider _docService;
    private readonly ICanvasSrv _canvasService;
    private readonly IAutoAreaBoundarySrv _autoAreaBoundarySrv;
    private readonly IAutoAreaBoundaryRuleFactory _ruleFactory;
    private readonly IInternalDataRepository _internalDataRepository;
    private readonly IApplicationSettingsService _applicationSettingsService;

    /// <summary>
    /// The settings service is resolved from HostApp rather than injected. It is read on load and
    /// written by PersistSettings.
    /// </summary>
    public AutoAreaBoundaryViewModel(
        IProjectService projectService,
        IRevitDataProvider revitDataProvider,
        ICanvasSrv canvasService,
        IAutoAreaBoundarySrv autoAreaBoundarySrv,
        IAutoAreaBoundaryRuleFactory ruleFactory,
        IInternalDataRepository internalDataRepository)
    {
        _projectService = projectService;
        _docService = revitDataProvider;
        _canvasService = canvasService;
        _autoAreaBoundarySrv = autoAreaBoundarySrv;
        _ruleFactory = ruleFactory;
        _internalDataRepository = internalDataRepository;
        _applicationSettingsService = HostApp.GetSrv<IApplicationSettingsService>();

        WindowLoadedCommand = new AsyncRelayCommand<object>(WindowLoadedExecute);
        RunCommand = new AsyncRelayCommand<object>(Run);
        SetWallLineLocationCommand = new RelayCommand(UpdatePreview);
        RedrawPreviewCommand = new AsyncRelayCommand(RedrawPreviewExecute);
        ZoomToFitCommand = new RelayCommand(ZoomToFitExecute);
        DeleteRuleCommand = new RelayCommand<object>(DeleteRuleExecute);
        AddRuleCommand = new RelayCommand<object>(AddRuleExecute);
    }

    /// <summary>
    /// The algorithm tab accepts only two rule types, gap accuracy and minimal area. Both the add
    /// list and AddRuleExecute filter through this check.
    /// </summary>
    private static bool IsSupportedInAlgorithmTab(RuleType r)
        => r is RuleType.WALL_GAP_ACCURACY or RuleType.MINIMAL_AREA_AREA;

    #region Command implementations

    public IAsyncRelayCommand<object> WindowLoadedCommand { get; }

    /// <summary>
    /// Any error during loading is logged with the window title, and the long-status indicator is
    /// always stopped in the finally block.
    /// </summary>
    private async Task WindowLoadedExecute(object? obj)
    {
        try
        {
            StatusManager.StartLong();
            SetTitle();

            if (obj is Canvas canvas)
                PreviewCanvas = canvas;

            // Assigning Result here already draws once, because PreviewCanvas was set just above.
            // The reset and second draw that follow then fit the view to the new drawing.
            CalculateLines();

            AreaCanvasBehavior.Reset(PreviewCanvas);
            UpdatePreview();

            // Lists every LocationLineOption value in declaration order for the wall line location
            // selector.
            LineLocationOptions = new ObservableCollection<LocationLineOption>(Enum.GetValues(typeof(LocationLineOption)).Cast<LocationLineOption>());

            // Cleared first so that a repeated load does not duplicate entries. If the factory
            // supports neither algorithm type, the list stays empty and SelectedRuleType keeps its
            // default.
            _availableRuleTypes.Clear();
            foreach (var ruleType in _ruleFactory.Supported.Where(IsSupportedInAlgorithmTab))
                _availableRuleTypes.Add(ruleType);

            if (_availableRuleTypes.Count > 0)
                SelectedRuleType = _availableRuleTypes[0];
        }
        catch (Exception exception)
        {
            var errorText = ResourceEmbeddedSrv.Instance.GetResource("AUTO_AREA_BOUNDARY_WINDOW_LOADED_ERROR");
            LogSrv.Instance.Error($"{errorText}{Title}: {ExceptionMsg.GetMsg(exception)}");
        }
        finally
        {
            StatusManager.StopLong();
        }
    }
    public IRelayCommand<object> RunCommand { get; }


    public IRelayCommand SetWallLineLocationCommand { get; }

    public IAsyncRelayCommand RedrawPreviewCommand { get; }

    /// <summary>
    /// Recomputes the result from the current rule lists without touching the model. It then resets
    /// the canvas zoom and redraws, so a changed result is shown fitted to the view.
    /// </summary>
    private async Task RedrawPreviewExecute()
    {
        if (PreviewCanvas is null)
            return;

        try
        {
            StatusManager.StartLong();
            // Wall lines are gathered with only the Revit data settings rules. The full rule list,
            // algorithm rules included, goes to the boundary service.
            var wallLines = RvtHelpers.GetLines(RevitDataSettingsCollection!.Select(AutoAreaBoundaryRuleMapper.ToBusiness).ToList());
            // The service call runs through the external event runner, which keeps the Revit API
            // work in a valid API context. The Result setter, and so the preview redraw, fires
            // inside that callback.
            await _docService.ExternalEventRunner.Run(_ => Result = _autoAreaBoundarySrv.Execute(wallLines, CollectAllRulesFromTabs()));

            AreaCanvasBehavior.Reset(PreviewCanvas);
            UpdatePreview();
        }
        catch (Exception exception)
        {
            var errorText = ResourceEmbeddedSrv.Instance.GetResource("AUTO_AREA_BOUNDARY_REDARW_ERROR");
            LogSrv.Instance.Error($"{errorText}: {ExceptionMsg.GetMsg(exception)}");
        }
        finally
        {
            StatusManager.StopLong();
        }
    }

    public IRelayCommand ZoomToFitCommand { get; }

    /// <summary>
    /// Only resets the canvas transform and redraws the current Result; nothing is recomputed.
    /// </summary>
    private void ZoomToFitExecute()
    {
        if (PreviewCanvas is null)
            return;

        try
        {
            StatusManager.StartLong();

            AreaCanvasBehavior.Reset(PreviewCanvas);
            UpdatePreview();
        }
        catch (Exception exception)
        {
            var text = ResourceEmbeddedSrv.Instance.GetResource("AUTO_AREA_BOUNDARY_ZOOM_FIX_ERROR");
            LogSrv.Instance.Error($"{text}: {ExceptionMsg.GetMsg(exception)}");
        }
        finally
        {
            StatusManager.StopLong();
        }
    }

    public IRelayCommand<object> DeleteRuleCommand { get; }
    /// <summary>
    /// Only algorithm rules can be removed. Any other parameter, or a rule that is not in the
    /// collection, is ignored.
    /// </summary>
    private void DeleteRuleExecute(object? parameter)
    {
        try
        {
            if (parameter is not AlgorithmBaseRulePM rulePm)
                return;

            if (AlgorithmRulesCollection is not null && AlgorithmRulesCollection.Contains(rulePm))
                AlgorithmRulesCollection.Remove(rulePm);
        }
        catch (Exception exception)
        {
            var text = ResourceEmbeddedSrv.Instance.GetResource("AUTO_AREA_BOUNDARY_DELETE_RULE_ERROR");
            LogSrv.Instance.Error($"{text}: {ExceptionMsg.GetMsg(exception)}");
        }
    }

    public IRelayCommand<object> AddRuleCommand { get; }
    /// <summary>
    /// Appends a fresh default rule. Adding the same type twice gives two rules, and
    /// PersistSettings later saves only the first one of each type.
    /// </summary>
    private void AddRuleExecute(object? parameter)
    {
        try
        {
            // A boxed RuleType parameter wins over the selection. For example, a null parameter
            // with SelectedRuleType set to WALL_GAP_ACCURACY adds a default gap accuracy rule.
            var ruleType = parameter as RuleType? ?? SelectedRuleType;

            if (!IsSupportedInAlgorithmTab(ruleType))
                return;

            // A factory result that is not an algorithm presentation rule is dropped silently.
            if (_ruleFactory.CreateDefault(ruleType) is not AlgorithmBaseRulePM rulePm)
                return;

            AlgorithmRulesCollection ??= new ObservableCollection<AlgorithmBaseRulePM>();
            AlgorithmRulesCollection.Add(rulePm);
        }
        catch (Exception exception)
        {
            var text = ResourceEmbeddedSrv.Instance.GetResource("AUTO_AREA_BOUNDARY_ADD_RULE_ERROR");
            LogSrv.Instance.Error($"{text}: {ExceptionMsg.GetMsg(exception)}");
        }
    }
    #endregion

    #region Virtual methods
    /// <summary>
    /// Appends the localized tool name to whatever title the base class sets.
    /// </summary>
    public override void SetTitle()
    {
        base.SetTitle();
        Title += " " + ResourceEmbeddedSrv.Instance.GetResource("AUTO_AREA_BOUNDARY_TXT");
    }
    #endregion

    #region Private methods

    /// <summary>
    /// Failures while drawing are logged and swallowed, so a bad result never stops the window.
    /// </summary>
    private void UpdatePreview()
    {
        if (PreviewCanvas is null)
            return;

        try
        {
            // The margin is passed through in millimetres; the canvas service decides how it maps
            // to screen space.
            const double previewMarginMm = 10.0;
            _canvasService.DrawAutoBoundaryPreview(PreviewCanvas, Result, previewMarginMm);
        }
        catch (Exception exception)
        {
            var text = ResourceEmbeddedSrv.Instance.GetResource("AUTO_AREA_BOUNDARY_UPDATE_PREVIEW_ERROR");
            LogSrv.Instance.Error($"{text}: {ExceptionMsg.GetMsg(exception)}");
        }
    }

    /// <summary>
    /// Returns at once, with no save and no close, when the parameter is not the window or no
    /// preview result exists yet. Otherwise the finally block always saves settings, stops the
    /// status indicator and closes the window, even after an error.
    /// </summary>
    public async Task Run(object? obj)
    {
        AutoAreaBoundaryWindow? autoAreaBoundaryWindow = obj as AutoAreaBoundaryWindow;
        // The Result check only guards against running before the first computation. Result is
        // then recomputed from the current rules before anything is created.
        if (autoAreaBoundaryWindow is null || Result is null)
            return;

        try
        {
            StatusManager.StartLong();
            var boundaryToSave = new List<ModelCurve>();
            var areasToSave = new List<Area>();

            // Same input path as the redraw. The lists read below are snapshots taken from the
            // freshly computed Result, before the Revit callback uses them.
            List<BaseLine> wallLines = RvtHelpers.GetLines(RevitDataSettingsCollection!.Select(AutoAreaBoundaryRuleMapper.ToBusiness).ToList());
            await _docService.ExternalEventRunner.Run(_ => Result = _autoAreaBoundarySrv.Execute(wallLines, CollectAllRulesFromTabs()));
            List<Point2D>? points = Result.AreaPoints;
            List<BaseLine> external = Result.ExternalWallLines;
            List<BaseLine> interior = Result.InternalWallLines;
            List<BaseLine> balconyLines = Result.BalconyWallLines;
            List<Point2D> balconyPoints = Result.BalconyPoints;

            // Одна транзакция на Итог: все линии и все пространства в одном вызове Revit.
            {
                // All Revit changes happen inside one external event call. The elements it creates
                // are collected into boundaryToSave and areasToSave so they can be tagged in the
                // internal data store afterwards.
                await _docService.ExternalEventRunner.Run(_ =>
                {
                    using (var tg = new TransactionGroup(_docService.ActiveDocument))
                    {
                    tg.Start(ResourceEmbeddedSrv.Instance.GetResource("TRANSACTION_GROUP_NAME"));
                    // Earlier generated areas and lines are deleted inside the group before
                    // anything new is created. A rerun therefore replaces, rather than stacks on,
                    // previous output in the same view.
                    DeleteAppItems();

                    if (external is not null && external.Count > 0)
                    {
                        var modelCurves = CreateModelLinesAndAreaCurves(_docService.ActiveDocument, external);
                        boundaryToSave.AddRange(modelCurves);
                    }
                    if (interior is not null && interior.Count > 0)
                    {
                        var internalLines = CreateModelLinesAndAreaCurves(_docService.ActiveDocument, interior);
                        boundaryToSave.AddRange(internalLines);
                    }
                    if (balconyLines is not null && balconyLines.Count > 0)
                    {
                        var balconies = CreateModelLinesAndAreaCurves(_docService.ActiveDocument, balconyLines);
                        boundaryToSave.AddRange(balconies);
                    }
                    // When no create-areas rule is present, the default of true applies and areas
                    // are created. Boundary lines are created in every case.
                    if (RevitDataSettingsCollection?
                        .OfType<CreateAreasRulePM>()
                        .FirstOrDefault()?.CreateAreas ?? true)
                    {
                        if (points is not null && points.Count > 0)
                        {
                            // Ordinary areas come first and balcony areas second. Balcony
                            // placements that enclose nothing are removed inside CreateAreas.
                            var areas = CreateAreas(_docService.ActiveDocument, points, false);
                            areasToSave.AddRange(areas);
                        }
                        if (balconyPoints is not null && balconyPoints.Count > 0)
                        {
                            var areas = CreateAreas(_docService.ActiveDocument, balconyPoints, true);
                            areasToSave.AddRange(areas);
                        }
                    }

                    // Assimilate merges the inner transactions (deletion, each line list, each
                    // area) into a single undo step in Revit.
                    tg.Assimilate();
                    }
                });

                // Every created element gets this same marker. DeleteAppItems later recognises
                // generated elements by its APPLICATION creator value.
                var boundaryData = new AutoAreaBoundaryData()
                {
                    Creator = ElementCreator.APPLICATION
                };
                // Lines and areas use the same schema but different storage names. The saves run
                // one by one after the Revit callback has returned.
                foreach (var boundary in boundaryToSave)
                    await _internalDataRepository.SaveData(
                    SD.BOUNDARIES_LINE_SCHEMA_GUID,
                    SD.BOUNDARIES_LINE_SCHEMA_NAME,
                    boundary.UniqueId,
                    boundaryData,
                    "DATA_STORAGE_NAME");

                // If areas were disabled or none were placed, this loop does nothing, and any
                // later tagging call gets an empty id list.
                foreach (var area in areasToSave)
                    await _internalDataRepository.SaveData(
                        SD.BOUNDARIES_LINE_SCHEMA_GUID,
                        SD.BOUNDARIES_LINE_SCHEMA_NAME,
                        area.UniqueId,
                        boundaryData,
                        "DATA_STORAGE_AREA_STORE_NAME");

                // Проверяем, нужно ли добавлять тэги
                var addTagsRule = RevitDataSettingsCollection?.OfType<AddAreaTagsRulePM>().FirstOrDefault();
                // Tags are added only when the rule exists and is set. A tagging failure is logged,
                // and the lines and areas are kept.
                if (addTagsRule?.AddAreaTags == true)
                {
                    try
                    {
                        // Passes the active view's UniqueId together with the UniqueIds of the
                        // areas kept by this run.
                        await _projectService.AddAreaTagsToAreas(
                            _docService.ActiveDocument.ActiveView.UniqueId.ToString(),
                            areasToSave.Select(a => a.UniqueId).ToList());
                    }
                    catch (Exception ex)
                    {
                        string error = ExceptionMsg.GetMsg(ex);
                        string text = ResourceEmbeddedSrv.Instance.GetResource("AUTO_AREA_BOUNDARY_ADD_TAG_TO_AREAS_ERROR") + error;
                        LogSrv.Instance.Error(text);
                    }
                }

            }
        }
        catch (Exception exception)
        {
            var text = ResourceEmbeddedSrv.Instance.GetResource("AUTO_AREA_BOUNDARY_RUN_ERROR");
            LogSrv.Instance.Error(text + ": " + ExceptionMsg.GetMsg(exception));
        }
        finally
        {
            // The settings are saved from the current rule lists before the window closes, so
            // values edited in this session persist even when the run failed.
            PersistSettings();
            StatusManager.StopLong();
            autoAreaBoundaryWindow.Close();
        }
    }

    /// <summary>
    /// Opens its own transaction inside the caller's group and returns the boundary lines that were
    /// created. A line that fails is logged and skipped, and the rest of the list is still
    /// committed.
    /// </summary>
    private List<ModelCurve> CreateModelLinesAndAreaCurves(
        Document doc,
        List<BaseLine> lines)
    {
        var modelCurves = new List<ModelCurve>();

        using (Transaction tx = new(doc, ResourceEmbeddedSrv.Instance.GetResource("AUTO_AREA_BOUNDARY_CREATE_BOUNDARIES")))
        {
            tx.Start();
            var failureHandlingOptions = tx.GetFailureHandlingOptions();
            failureHandlingOptions.SetFailuresPreprocessor(new SupressWarningsHelper());
            tx.SetFailureHandlingOptions(failureHandlingOptions);

             // Every curve is placed on the active view's sketch plane and at the view origin's Z.
             // Only X and Y come from the computed lines.
             SketchPlane sketchPlane = doc.ActiveView.SketchPlane;

            foreach (var line in lines)
            {
                try
                {
                    Curve? curve = null;

                    if (line is DirectLine directLine)
                    {
						// Straight lines shorter than this threshold are skipped before any Revit
						// curve is built.
						if (directLine.Length < 0.0026042)
							continue;
                        XYZ start = new XYZ(directLine.StartPoint.X, directLine.StartPoint.Y, doc.ActiveView.Origin.Z);
                        XYZ end = new XYZ(directLine.EndPoint.X, directLine.EndPoint.Y, doc.ActiveView.Origin.Z);
                        curve = Line.CreateBound(start, end);
                    }
                    else if (line is ArcLine arcLine)
                    {
                        // Arcs are rebuilt from start, end and an interior point, so the computed
                        // arc direction is kept. Line types other than straight and arc leave
                        // curve null and are skipped.
                        XYZ start = new XYZ(arcLine.StartPoint.X, arcLine.StartPoint.Y, doc.ActiveView.Origin.Z);
                        XYZ end = new XYZ(arcLine.EndPoint.X, arcLine.EndPoint.Y, doc.ActiveView.Origin.Z);
                        XYZ onArc = new XYZ(arcLine.OnArcPoint.X, arcLine.OnArcPoint.Y, doc.ActiveView.Origin.Z);
                        curve = Arc.Create(start, end, onArc);
                    }

                    // NewAreaBoundaryLine is given the active view cast to ViewPlan, so the lines
                    // belong to that plan's area scheme.
                    if (curve is not null)
                    {
                            var line_ = doc.Create.NewAreaBoundaryLine(sketchPlane, curve, doc.ActiveView as ViewPlan);
                        modelCurves.Add(line_);
                    }
                }
                catch (Exception ex)
                {
                    string text = ResourceEmbeddedSrv.Instance.GetResource("AUTO_AREA_BOUNDARY_WALL_NOT_CREATING_ERROR");
                    LogSrv.Instance.Error(text + ": " + ExceptionMsg.GetMsg(ex));
                }
            }
            // One commit covers the whole list. The warning-suppressing preprocessor set above
            // applies to it.
            tx.Commit();

            return modelCurves;
        }
    }

    /// <summary>
    /// Each point gets its own transaction, so each area is committed, and its size is known,
    /// before the next one is placed.
    /// </summary>
    private List<Area> CreateAreas(Document doc, List<Point2D> points, bool isBalcony = false)
    {
        var areas = new List<Area>();
        ViewPlan plan = doc.ActiveView as ViewPlan;
        using (Transaction tx = new(doc))
        {
            foreach (Point2D p in points)
            {
                // The same Transaction object is started and committed again for every point, and
                // again for any undo, which Revit allows once the previous commit has finished.
                tx.Start("AUTO_AREA_BOUNDARY_CREATE_AREA");
                UV uv = new UV(p.X, p.Y);
                Area area = doc.Create.NewArea(plan, uv);
                var failureHandlingOptions = tx.GetFailureHandlingOptions();
                failureHandlingOptions.SetFailuresPreprocessor(new SupressWarningsHelper());
                tx.SetFailureHandlingOptions(failureHandlingOptions);
                tx.Commit();
                // Only balcony areas are checked for size; ordinary areas are kept whatever their
                // area.
                if (isBalcony)
                {
                    // An area with zero size enclosed no boundary and is deleted in a follow-up
                    // transaction. For example, with two balcony points where the second yields 0,
                    // one area is returned and the second no longer exists.
                    if ((doc.GetElement(area.Id) as Area).Area != 0)
                        areas.Add(area);
                    else
                    {
                        tx.Start("AUTO_AREA_BOUNDARY_CREATE_AREA_UNDO");
                        doc.Delete(area.Id);
                        tx.Commit();
                    }
                }
                else
                    areas.Add(area);
            }
        }
        return areas;
    }

    /// <summary>
    /// Matches on both the Type value and the presentation class, so a rule needs both to receive
    /// the new position.
    /// </summary>
    private void UpdateExternalLinePositionInCollections()
    {
        if (RevitDataSettingsCollection is null) return;

        foreach (var rule in RevitDataSettingsCollection.Where(rule => rule.Type == RuleType.EXTERNAL_LINE_POSITION).OfType<ExternalLinePositionRulePM>())
            rule.ExternalLinePosition = LineLocationOptionSelected;
    }

    /// <summary>
    /// Только правила окна: сначала вкладка Revit, затем вкладка Algorithm.
    /// </summary>
    private List<AutoAreaBoundaryBaseRule> CollectAllRulesFromTabs()
    {
        // An empty list comes back when both collections are null. The mapper converts each
        // presentation rule back into its business rule.
        var rules = new List<AutoAreaBoundaryBaseRule>();

        if (RevitDataSettingsCollection is not null)
            rules.AddRange(RevitDataSettingsCollection.Select(AutoAreaBoundaryRuleMapper.ToBusiness));

        if (AlgorithmRulesCollection is not null)
            rules.AddRange(AlgorithmRulesCollection.Select(AutoAreaBoundaryRuleMapper.ToBusiness));

        return rules;
    }

    /// <summary>
    /// Runs the first computation directly, not through the external event runner. The later redraw
    /// and run use the runner.
    /// </summary>
    private void CalculateLines()
    {
        // This must run first because it creates RevitDataSettingsCollection, which the next
        // wall-line query relies on.
        var postImportRules = GetOrLoadRulesList();
        var orchestrator = HostApp.GetSrv<IAutoAreaBoundarySrv>();
        // Wall lines are gathered through the presentation rules that were just built. The
        // business rules returned above drive the computation.
        var wallLines = RvtHelpers.GetLines(RevitDataSettingsCollection!.Select(AutoAreaBoundaryRuleMapper.ToBusiness).ToList());
        Result = orchestrator.Execute(wallLines, postImportRules.ToList());
    }

    /// <summary>
    /// Builds the default rule set from stored settings, fills both presentation collections from
    /// it, and returns the same rules in business form, Revit data settings first and algorithm
    /// rules second.
    /// </summary>
    private List<AutoAreaBoundaryBaseRule> GetOrLoadRulesList()
    {
        if (_applicationSettingsService.ApplicationSettings is null)
            _applicationSettingsService.Load();
        // If loading still gives no settings, a new settings object supplies its own defaults.
        // Nothing is written back here; only PersistSettings saves.
        AutoAreaBoundarySettings? autoAreaBoundarySettings = _applicationSettingsService.ApplicationSettings?.AutoAreaBoundarySettings ?? new AutoAreaBoundarySettings();

        // Five Revit data rules are created, each taking one stored flag or position and each at
        // high priority.
        var revitDataRules = new ObservableCollection<AutoAreaBoundaryBaseRule>()
        {
            new ExternalLinePositionRule()
            {
                Type = RuleType.EXTERNAL_LINE_POSITION,
                Name = EnumHelper.GetDescription(RuleType.EXTERNAL_LINE_POSITION),
                Priority = RulePriority.HIGH,
                ExternalLinePosition = autoAreaBoundarySettings.LinePosition
            },
            new IncludeInnerWallsRule()
            {
                Type = RuleType.INCLUDE_INNER_WALLS,
                Name = EnumHelper.GetDescription(RuleType.INCLUDE_INNER_WALLS),
                Priority = RulePriority.HIGH,
                IncludeInnerWalls = autoAreaBoundarySettings.IncludeInnerWalls
            },
            new IncludeLinksRule()
            {
                Type = RuleType.INCLUDE_LINKS,
                Name = EnumHelper.GetDescription(RuleType.INCLUDE_LINKS),
                Priority = RulePriority.HIGH,
                IncludeLinks = autoAreaBoundarySettings.IncludeLinks
            },
            new AddAreaTagsRule()
            {
                Type = RuleType.ADD_AREA_TAGS,
                Name = EnumHelper.GetDescription(RuleType.ADD_AREA_TAGS),
                Priority = RulePriority.HIGH,
                AddAreaTags = autoAreaBoundarySettings.AddAreaTags
            },
            new CreateAreasRule()
            {
                Type = RuleType.CREATE_AREAS,
                Name = EnumHelper.GetDescription(RuleType.CREATE_AREAS),
                Priority = RulePriority.HIGH,
                CreateAreas = autoAreaBoundarySettings.CreateAreas
            }
        };

		// The two algorithm rules get the stored gap accuracy and minimal area.
		var algorithmRules = new ObservableCollection<AutoAreaBoundaryBaseRule>()
        {
            new WallGapAccuracyRule()
            {
                Name = EnumHelper.GetDescription(RuleType.WALL_GAP_ACCURACY),
                Type = RuleType.WALL_GAP_ACCURACY,
                Priority = RulePriority.HIGH,
                GapAccuracy = autoAreaBoundarySettings.WallGapAccuracy
            },
            new MinimalAreaAreaRule()
            {
                Type = RuleType.MINIMAL_AREA_AREA,
                Name = EnumHelper.GetDescription(RuleType.MINIMAL_AREA_AREA),
                Priority = RulePriority.HIGH,
                MinimalArea = autoAreaBoundarySettings.MinimalArea
            }
        };
		
        // New collections replace any earlier ones, so reloading drops rules that the user added
        // or removed.
        RevitDataSettingsCollection = new ObservableCollection<RevitDataSettingsBaseRulePM>();
        foreach (var rule in revitDataRules)
            RevitDataSettingsCollection.Add(AutoAreaBoundaryRuleMapper.ToPresentation(rule)! as RevitDataSettingsBaseRulePM);

        AlgorithmRulesCollection = new ObservableCollection<AlgorithmBaseRulePM>();
        foreach (var rule in algorithmRules)
            AlgorithmRulesCollection.Add(AutoAreaBoundaryRuleMapper.ToPresentation(rule)! as AlgorithmBaseRulePM);

		// Assigning the selection also pushes it into the external-line-position rule created just
		// above.
		LineLocationOptionSelected = autoAreaBoundarySettings.LinePosition;
        // The description lookup serves only as a validity check. If the stored value makes it
        // throw, the selection falls back to WALL_CENTER and that value is pushed into the rules
        // again.
        try
        {
            EnumHelper.GetDescription(LineLocationOptionSelected);
        }
        catch
        {
            LineLocationOptionSelected = LocationLineOption.WALL_CENTER;
        }

        // The returned list is a copy. Changes to the presentation collections later do not affect
        // it.
        var allRules = new List<AutoAreaBoundaryBaseRule>();
        allRules.AddRange(revitDataRules);
        allRules.AddRange(algorithmRules);
        return allRules.ToList();
    }

    /// <summary>
    /// Takes the first rule of each kind from the collections and writes its value into the stored
    /// settings. A missing rule gets a fixed default, for example 0.2 when no minimal area rule is
    /// present. Errors are logged and not rethrown.
    /// </summary>
    public void PersistSettings()
    {
        try
        {
            if (_applicationSettingsService.ApplicationSettings is null)
                _applicationSettingsService.Load();
            var applicationSettings = _applicationSettingsService.ApplicationSettings;
            if (applicationSettings is null)
                return;

            // The assignment inside the coalesce attaches a new settings section to the
            // application settings when none exists, so the values below have somewhere to go.
            var autoAreaBoundarySettings = applicationSettings.AutoAreaBoundarySettings ?? (applicationSettings.AutoAreaBoundarySettings = new AutoAreaBoundarySettings());
            // A missing external-line-position rule saves the enum's default value, not the
            // current combo selection.
            var externalLinePosition = RevitDataSettingsCollection?.OfType<ExternalLinePositionRulePM>().FirstOrDefault()?.ExternalLinePosition ?? default;
            var includeInnerWalls = RevitDataSettingsCollection?.OfType<IncludeInnerWallsRulePM>().FirstOrDefault()?.IncludeInnerWalls ?? true;
            var createAreas = RevitDataSettingsCollection?.OfType<CreateAreasRulePM>().FirstOrDefault()?.CreateAreas ?? true;
            var includeLinks = RevitDataSettingsCollection?.OfType<IncludeLinksRulePM>().FirstOrDefault()?.IncludeLinks ?? false;
            var addAreaTags = RevitDataSettingsCollection?.OfType<AddAreaTagsRulePM>().FirstOrDefault()?.AddAreaTags ?? false;
            var wallGapAccuracy = AlgorithmRulesCollection?.OfType<WallGapAccuracyRulePM>().FirstOrDefault()?.GapAccuracy ?? 50d;
            var minimalArea = AlgorithmRulesCollection?.OfType<MinimalAreaAreaRulePM>().FirstOrDefault()?.MinimalArea ?? 0.2;

            autoAreaBoundarySettings.LinePosition = externalLinePosition;
            autoAreaBoundarySettings.IncludeInnerWalls = includeInnerWalls;
            autoAreaBoundarySettings.CreateAreas = createAreas;
            autoAreaBoundarySettings.IncludeLinks = includeLinks;
            autoAreaBoundarySettings.AddAreaTags = addAreaTags;
            autoAreaBoundarySettings.WallGapAccuracy = wallGapAccuracy;
            autoAreaBoundarySettings.MinimalArea = minimalArea;

            // The save happens once, after all seven values have been assigned.
            _applicationSettingsService.Save();
        }
        catch (Exception exception)
        {
            var text = "AUTO_AREA_BOUNDARY_SAVE_PROFILE_ERROR";
            LogSrv.Instance.Error(text + ": " + ExceptionMsg.GetMsg(exception));
        }
    }

    /// <summary>
    /// Finds the areas and area boundary lines in the active view that the internal data store
    /// marks as created by this tool and deletes them. Elements drawn by users carry no such marker
    /// and stay.
    /// </summary>
    public void DeleteAppItems()
    {
        // The collector is scoped to the active view, so generated elements in other views are
        // left alone.
        List<Element> areas = new FilteredElementCollector(_docService.ActiveDocument, _docService.ActiveDocument.ActiveView.Id)
            .OfCategory(BuiltInCategory.OST_Areas)
                .WhereElementIsNotElementType()
                .ToList();

        List<Element> boundaryLines = new FilteredElementCollector(_docService.ActiveDocument, _docService.ActiveDocument.ActiveView.Id)
                .OfCategory(BuiltInCategory.OST_AreaSchemeLines)
                .WhereElementIsNotElementType()
                .ToList();

        // Each element is looked up in the store by UniqueId. A missing record gives null, which
        // never equals APPLICATION.
        var areasToDelete = areas.Where(x => _internalDataRepository.GetData<AutoAreaBoundaryData>(SD.BOUNDARIES_LINE_SCHEMA_GUID, SD.BOUNDARIES_LINE_SCHEMA_NAME, x.UniqueId)?.Creator == ElementCreator.APPLICATION).ToList();
        var boundaryLinesToDelete = boundaryLines.Where(x => _internalDataRepository.GetData<AutoAreaBoundaryData>(SD.BOUNDARIES_LINE_SCHEMA_GUID, SD.BOUNDARIES_LINE_SCHEMA_NAME, x.UniqueId)?.Creator == ElementCreator.APPLICATION).ToList();

        // Returning early avoids opening a transaction when there is nothing to delete.
        if (areasToDelete.Count == 0 && boundaryLinesToDelete.Count == 0) return;

        using (Transaction tx = new(_docService.ActiveDocument))
        {
            tx.Start("AUTO_AREA_BOUNDARY_DELETING_LINES");
            // Areas are deleted before the boundary lines, and both deletions share one commit.
            _docService.ActiveDocument.Delete(areasToDelete.Select(x => x.Id).ToList());
            _docService.ActiveDocument.Delete(boundaryLinesToDelete.Select(x => x.Id).ToList());

            var failureHandlingOptions = tx.GetFailureHandlingOptions();
            failureHandlingOptions.SetFailuresPreprocessor(new SupressWarningsHelper());
            tx.SetFailureHandlingOptions(failureHandlingOptions);
            tx.Commit();
        }
    }
    #endregion
}

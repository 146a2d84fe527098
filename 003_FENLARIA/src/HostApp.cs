/*
 * Sets up the add-in when Revit starts: after a license check it loads helper assemblies, builds
 * the dependency-injection container and adds the ribbon tab with its area commands. Work that
 * needs a fully started Revit waits for the ApplicationInitialized event, which loads settings,
 * registers the main dockable pane and hooks the shared data provider to Revit's view, document,
 * dialog and selection events. The static service container is what later commands and panes reach
 * through GetSrv, so it must be built before any of them run. A ViewActivated handler then turns
 * the area boundary split button on only in area plan views.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using FENLARIA.BL.AutoBoundary;
using FENLARIA.BL.BuisinessServices;
using FENLARIA.DL.DataServices;
using FENLARIA.DL.Helpers;
using FENLARIA.DL.LocalStorageServices;
using FENLARIA.DL.RevitAccess;
using FENLARIA.Application.Services;
using FENLARIA.PL.DocPaneViewModels;
using FENLARIA.PL.Helpers;
using FENLARIA.PL.Pages;
using FENLARIA.PL.ViewModels;
using FENLARIA.PL.ViewModels.AutoAreaBoundaryViewModels;
using FENLARIA.PL.Windows;
using FENLARIA.RvtTopCmds;
using FENLARIA.SL;
using FENLARIA.SL.ExportDXF;
using FENLARIA.Utils;
using Autodesk.Windows;

namespace FENLARIA
{
    /// <summary>
    /// Revit loads this external application, calls OnStartup once when the session starts and
    /// OnShutdown when it ends.
    /// </summary>
    public class HostApp : IExternalApplication
    {
        /// <summary>
        /// Static, so the one set of registrations is built into the provider once in
        /// _registerServices.
        /// </summary>
        private static readonly ServiceCollection Services = new ServiceCollection();
        /// <summary>Host program and version the help pages are filed under.</summary>
        public static string HostName = "revit";
        public static string Year = "2025";
        /// <summary>
        /// Kept from OnStartup because the event handlers and ribbon builders that run later need
        /// the same application object.
        /// </summary>
        private UIControlledApplication _uiControlledApplication;
        public static DockablePaneProviderData CachedPaneData;
        /// <summary>
        /// Starts on the right-hand side.
        /// </summary>
        public static DockPosition CachedDocPanelPosition = DockPosition.Right;
        /// <summary>
        /// Holds the split button that groups the boundary, ellipse and spline commands, not the
        /// separate Auto Boundary push button. It stays null until CreateRibbon has run, and
        /// UpdateRibbonAreaLogic checks for that.
        /// </summary>
        private SplitButton _autoBoundaryButton;

        /// <summary>
        /// Detaches the two handlers this class added to application-level events. The data
        /// provider's subscriptions are left as they are.
        /// </summary>
        public Result OnShutdown(UIControlledApplication application)
        {
            application.DialogBoxShowing -= OnDialogBoxShowing;
            application.ViewActivated -= HostApp_ViewActivated;

            return Result.Succeeded;
        }

        /// <summary>
        /// Steps run in a fixed order. Services must be registered before ApplicationInitialized
        /// fires, because its handler resolves them. The tab must exist before CreateRibbon adds a
        /// panel to it.
        /// </summary>
        public Result OnStartup(UIControlledApplication application)
        {
            try
            {
                // Проверяем лицензию
                if (!Protect.HasLicense())
                {
                    return Result.Cancelled;
                }

                // A failure to load these assemblies is only logged, and startup goes on.
                ResolveDependencies();

                // Subscribed before _uiControlledApplication is stored. The handler does not use
                // that field.
                application.DialogBoxShowing += OnDialogBoxShowing;

                _uiControlledApplication = application;

                _registerServices();

                // Registration of the dockable pane and the event subscriptions is put off until
                // Revit reports that it is fully initialized.
                _uiControlledApplication.ControlledApplication.ApplicationInitialized += OnApplicationInitializedEvent;

                CreateRibbonTab();

                try
                {
                    CreateRibbon();
                }
                catch (Exception e)
                {
                    // Wraps a ribbon failure with the ribbon-exception prefix. The outer catch
                    // then logs it.
                    throw new Exception($"{SD.CREATE_RIBBON_EXCEPTION}{e.Message}");
                }
            }
            catch (Exception exception)
            {
                // Any exception from the steps above is logged under the same ribbon-exception
                // prefix and reported to Revit as Failed.
                LogSrv.Instance.Error($"{SD.CREATE_RIBBON_EXCEPTION}{exception.Message}");
                return Result.Failed;
            }
            return Result.Succeeded;
        }

        /// <summary>
        /// Acts only while the main dockable panel is shown. In that case the unjoin-walls task
        /// dialog is answered without waiting for the user, and every other dialog passes through
        /// untouched.
        /// </summary>
        private void OnDialogBoxShowing(object sender, DialogBoxShowingEventArgs args)
        {
            try
            {
                // The null-conditional makes a missing panel count as not shown, so the handler
                // returns early.
                if (DockablePaneService.Instance.Get<MainPanel>()?.IsShown() != true)
                {
                    return;
                }
                if (args is TaskDialogShowingEventArgs tdArgs && tdArgs.DialogId == "TaskDialog_Unjoin_Walls")
                {
                    // Overriding the result closes the dialog with that result, so the user never
                    // sees it.
                    args.OverrideResult(1002);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged so that a fault here never disturbs Revit's dialog
                // handling.
                LogSrv.Instance.Error($"OnDialogBoxShowing. {ex.Message}");
            }
        }

        /// <summary>
        /// Runs once after Revit has finished starting, and it depends on _registerServices having
        /// already configured the container.
        /// </summary>
        private void OnApplicationInitializedEvent(object sender, ApplicationInitializedEventArgs e)
        {
            LogSrv.Instance.Info("OnApplicationInitializedEvent.");
            // Settings are loaded before the pane is registered, so the pane and the providers can
            // read them from the start.
            GetSrv<IApplicationSettingsService>().Load();
            // The pane service must be initialized with the application before any pane type can
            // be registered on it.
            DockablePaneService.Initialization(_uiControlledApplication);
            DockablePaneService.Instance.Register<MainPanel>(MainPanel.Guid);

            // Registered as a singleton, so this one instance receives all four event streams
            // below and holds the state they share.
            var rvtDataProvider = GetSrv<IRevitDataProvider>();

            _uiControlledApplication.ViewActivated += rvtDataProvider.OnViewActivatedSubscriber;
            // Added here rather than in OnStartup, and removed again in OnShutdown.
            _uiControlledApplication.ViewActivated += HostApp_ViewActivated;
            _uiControlledApplication.ControlledApplication.DocumentChanged += rvtDataProvider.OnDocumentChangedSubscriber;
            _uiControlledApplication.DialogBoxShowing += rvtDataProvider.OnDialogBoxShowingSubscriber;
            _uiControlledApplication.SelectionChanged += rvtDataProvider.OnSelectionChangedSubscriber;
        }

        private void SetPanelToService()
        {
            RibbonControl ribbon = ComponentManager.Ribbon;

            RibbonTab areaTab = null;
            Autodesk.Windows.RibbonPanel areaSettingsPanel = null;
            Autodesk.Windows.RibbonItem areaSettingsButton = null;

            foreach (RibbonTab tab in ribbon.Tabs)
            {
                if (tab.Id != SD.RIBBON_NAME)
                {
                    continue;
                }
                areaTab = tab;
                foreach (var panel in tab.Panels)
                {
                    if (panel.Source.Title != SD.SERVICE_RIBBON_PANEL_NAME)
                    {
                        continue;
                    }
                    areaSettingsPanel = panel;

                    foreach (var button in areaSettingsPanel.Source.Items)
                    {
                        string key = button.Id;
                        if (key != $"CustomCtrl_%CustomCtrl_%{SD.RIBBON_NAME}%{SD.SERVICE_RIBBON_PANEL_NAME}%ServiceButton")
                        {
                            continue;
                        }
                        areaSettingsButton = button;
                        break;
                    }
                }
            }

            if (areaSettingsPanel != null && areaSettingsButton != null && areaTab != null)
            {
                int cnt = 0;
                foreach (var item in ComponentManager.QuickAccessToolBar.Items)
                {
                    if (!string.IsNullOrWhiteSpace(item.Id))
                    {
                        cnt++;
                        if (item.Id == "CustomCtrl_%CustomCtrl_%Revit%Modify%SelectToolbarTab")
                        {
                            break;
                        }
                    }
                }

                if (cnt < ComponentManager.QuickAccessToolBar.Items.Count)
                {
                    ComponentManager.QuickAccessToolBar.InsertStandardItem(cnt, areaSettingsButton);
                }
                else
                {
                    ComponentManager.QuickAccessToolBar.AddStandardItem(areaSettingsButton);
                }

                areaTab.Panels.Remove(areaSettingsPanel);
                if (areaTab.Panels.Count == 0)
                {
                    areaTab.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Looks the tab up by Id on the ribbon and creates it only if it is missing. This keeps
        /// the tab from being created twice, because the Revit API throws when a tab with that name
        /// already exists.
        /// </summary>
        private void CreateRibbonTab()
        {
            bool tabExists = false;
            foreach (var MyTab in ComponentManager.Ribbon.Tabs)
            {
                if (MyTab.Id == SD.RIBBON_NAME)
                {
                    tabExists = true;
                    break;
                }
            }
            if (!tabExists)
            {
                _uiControlledApplication.CreateRibbonTab(SD.RIBBON_NAME);
            }
        }

        /// <summary>
        /// Builds the add-in panel on the tab that CreateRibbonTab made. Buttons appear in the
        /// order they are added: pane toggle, island split, auto boundary, the boundary split
        /// button, add area, area tag and multi-area settings.
        /// </summary>
        private void CreateRibbon()
        {
            var areaSplitPanel = _uiControlledApplication.CreateRibbonPanel(SD.RIBBON_NAME, SD.RIBBON_PANEL_NAME);

            // Reads the buttons on the built-in Room & Area panel of Revit's Home tab, so that
            // their icons can be reused below.
            var buttons = RibbonInspector.GetButtonsOnRibbonPanel("Home", "Room & Area");

            var areaAddButton = new RibbonPushBtnData()
            {
                Name = SD.CMD_AAREA_PANEL_SHOW_HIDE_ID,
                Text = SD.RIBBON_CMD_AAREA_PANEL_SHOW,
                CmdType = typeof(DockPaneCmd),
                ImgName = "icon_0002",
                LargeImgName = "icon_0002_large"
            };
            RibbonHelper.AddRibbonCmd<DockPaneCmd>(areaSplitPanel, areaAddButton);
            var splitAreaButton = new RibbonPushBtnData()
            {
                Name = SD.CMD_AAREA_PANEL_ISLAND_SPLIT_ID,
                Text = SD.RIBBON_CMD_AAREA_PANEL_SPLIT_AREA,
                CmdType = typeof(AreaIslandSplitCmd),
                ImgName = "area_split_16",
                LargeImgName = "area_split_16"
            };
            RibbonHelper.AddRibbonCmd<AreaIslandSplitCmd>(areaSplitPanel, splitAreaButton);
            var autoBoundaryButton = new RibbonPushBtnData()
            {
                Name = "CmdAAreaPanel_BoundaryAuto_Id",
                Text = "Auto Boundary",
                CmdType = typeof(AutoBoundaryCmd),
                ImgName = "ImageAutoAreaBoundary16",
                LargeImgName = "ImageAutoAreaBoundary16"
            };
            RibbonHelper.AddRibbonCmd<AutoBoundaryCmd>(areaSplitPanel, autoBoundaryButton);

            // Не используется
            foreach (RibbonButton button in buttons)
            {
                if (button.AutomationName == SD.RIBBON_LIST_BUTTON_1_AUTOMATION_NAME)
                {
                    var img = button.Image;
                    var img32 = button.LargeImage;
                }
            }

            var setAreaBoundaryButton =
                new RibbonPushBtnData()
                {
                    Name = SD.CMD_AAREA_PANEL_AREA_BOUNDARY_ID,
                    Text = SD.RIBBON_CMD_AAREA_PANEL_AREA_BOUNDARY_TEXT,
                    CmdType = typeof(RvtAreaBoundaryCmd),
                    ImgName = "image1",
                    LargeImgName = "image1"
                };
            var ellipseAreaButton =
                new RibbonPushBtnData()
                {
                    Name = SD.CMD_AAREA_PANEL_ELLIPSE_ID,
                    Text = SD.RIBBON_CMD_AAREA_PANEL_ELLIPSE_TEXT,
                    CmdType = typeof(SplitEllipseCmd),
                    ImgName = "image2",
                    LargeImgName = "image2"
                };
            var splineAreaButton =
                new RibbonPushBtnData()
                {
                    Name = SD.CMD_AAREA_PANEL_SPLINE_ID,
                    Text = SD.RIBBON_CMD_AAREA_PANEL_SPLINE_TEXT,
                    CmdType = typeof(SplitSplineCmd),
                    ImgName = "image3",
                    LargeImgName = "image3"
                };
            var btnDataList =
                new List<RibbonPushBtnData>()
                {
                    setAreaBoundaryButton,
                    ellipseAreaButton,
                    splineAreaButton
                };
            // The returned split button holds the boundary, ellipse and spline commands in list
            // order. It is kept in a field so that view changes can enable or disable it.
            _autoBoundaryButton = RibbonHelper.AddSplitButtonCmd
            (
                areaSplitPanel,
                SD.CMD_AAREA_PANEL_AREA_BOUNDARY_ID,
                SD.RIBBON_CMD_AAREA_PANEL_AREA_BOUNDARY_TEXT,
                btnDataList
            );

            // Не используется
            foreach (RibbonButton button in buttons)
            {
                if (button.Id == SD.RIBBON_LIST_BUTTON_1_ID)
                {
                    var img = button.Image;
                    var img32 = button.LargeImage;
                }
            }
            var addAreaButton =
            new RibbonPushBtnData()
            {
                Name = SD.CMD_AAREA_PANEL_AREA_ADD_ID,
                Text = SD.RIBBON_CMD_AAREA_PANEL_AREA_ADD_TEXT,
                CmdType = typeof(RvtAreaAddCmd),
                ImgName = "icon_0015",
                LargeImgName = "icon_0015_large"
            };
            RibbonHelper.AddRibbonCmd<RvtAreaAddCmd>(areaSplitPanel, addAreaButton);
            // Stay null if no built-in button matches the area tag Id. If several match, the last
            // one's images are used.
            ImageSource icon16_image = null;
            ImageSource icon32_image = null;
            foreach (RibbonButton button in buttons)
            {
                if (button.Id == SD.RIBBON_LIST_BUTTON_1_ID_AREA_TAG)
                {
                    icon16_image = button.Image;
                    icon32_image = button.LargeImage;
                }
            }
            // Sets both the image sources borrowed from Revit's own area tag button and fallback
            // image names.
            var AreaTagButton =
                new RibbonPushBtnData()
                {
                    Name = SD.CMD_AAREA_PANEL_AREA_TAG_ID,
                    Text = SD.RIBBON_CMD_AAREA_PANEL_AREA_TAG_TEXT,
                    CmdType = typeof(RvtAreaTagCmd),
                    ImgSource = icon16_image,
                    LargeImgSource = icon32_image,
                    ImgName = "icon_0011",
                    LargeImgName = "icon_0011"
                };
            RibbonHelper.AddRibbonCmd<RvtAreaTagCmd>(areaSplitPanel, AreaTagButton);
            var multiAreaSettingsButton =
            new RibbonPushBtnData()
            {
                Name = SD.CMD_AAREA_PANEL_MULTI_AREA_SET_ID,
                Text = SD.RIBBON_CMD_AAREA_PANEL_MULTIAREA_SET,
                CmdType = typeof(MultiAreaSetCmd),
                ImgName = "icon_0014",
                LargeImgName = "icon_0014_large"
            };
            RibbonHelper.AddRibbonCmd<MultiAreaSetCmd>(areaSplitPanel, multiAreaSettingsButton);
        }

        /// <summary>
        /// Loads three third-party assemblies by file name through DllHelpers. Any exception is
        /// logged and startup goes on, so a missing file only surfaces later, when code that needs
        /// it runs.
        /// </summary>
        private void ResolveDependencies()
        {
            try
            {
                DllHelpers.Load("DotNetDBF.dll");
                DllHelpers.Load("MiniExcel.dll");
                DllHelpers.Load("SixLabors.Fonts.dll");
            }
            catch (Exception e)
            {
                LogSrv.Instance.Error($"ResolveDependencies error. {e.Message}");
            }
        }

        /// <summary>
        /// Catches and logs every exception, because an error thrown from an event handler would
        /// reach Revit's view switch.
        /// </summary>
        private void HostApp_ViewActivated(object sender, ViewActivatedEventArgs args)
        {
            // Если вид сменился, включаем/выключаем допом
            // кнопку авторазрезки участка
            try
            {
                // A null args gives a null view, which disables the button.
                UpdateRibbonAreaLogic(args?.CurrentActiveView);
            }
            catch (Exception ex)
            {
                LogSrv.Instance.Error($"HostApp_ViewActivated. {ExceptionMsg.GetMsg(ex)}");
            }
        }

        /// <summary>
        /// For example, switching to a floor plan sets Enabled to false, and switching to an area
        /// plan sets it to true. A null view counts as not an area plan.
        /// </summary>
        private void UpdateRibbonAreaLogic(View avtiveView)
        {
            // View activation can arrive before CreateRibbon has stored the button, or after it
            // has failed. In that case there is nothing to update.
            if (_autoBoundaryButton == null)
            {
                return;
            }

            bool isEnabled = avtiveView != null && avtiveView.ViewType == ViewType.AreaPlan;

            _autoBoundaryButton.Enabled = isEnabled;
        }

        #region Services

        /// <summary>
        /// Registers view models, windows and services. Transient types give a new instance on each
        /// resolve. Singletons such as the project service, settings service and data provider
        /// share one instance per session. The built provider is then handed to the
        /// CommunityToolkit Ioc.Default locator, which accepts configuration only once, so this
        /// must run a single time.
        /// </summary>
        private void _registerServices()
        {
            // Add View Models
            Services.AddTransient<WelcomePageViewModel>();
            Services.AddTransient<TreeViewPageViewModelNew>();
            Services.AddTransient<ApplicationSettingsViewModel>();
            Services.AddTransient<ProjectSettingsViewModel>();
            Services.AddTransient<CreateAreaSchemaViewModel>();
            Services.AddTransient<ProjectSettingsViewModel>();
            Services.AddTransient<AreaSettingsViewModel>();
            Services.AddTransient<AreaPlanSettingsViewModel>();
            Services.AddTransient<AreaSheetsManagerViewModel>();
            Services.AddTransient<AreaTableViewModel>();
            Services.AddTransient<CreatePlansViewModel>();
            Services.AddTransient<CopyNotActiveProjectAreaPlansViewModel>();
            Services.AddTransient<CreateBuildingViewModel>();
            Services.AddTransient<EditBuildingViewModel>();
            Services.AddTransient<EditBuildingViewModel>();
            Services.AddTransient<ProjectCreationWizardViewModel>();
            Services.AddTransient<SheetRenamingViewModel>();
            Services.AddTransient<AreaIslandSplitViewModel>();
            Services.AddTransient<AutoAreaBoundaryViewModel>();

            // Add Windows Layer Services
            Services.AddTransient<AddVirtualAreaPlanWindow>();
            Services.AddTransient<ApplicationSettingsWindow>();
            Services.AddTransient<AreaPlanSettingsWindow>();
            Services.AddTransient<AreaSettingsWindow>();
            Services.AddTransient<CopyNotActiveProjectAreaPlansWindow>();
            Services.AddTransient<CreateAreaSchemaWindow>();
            Services.AddTransient<CreatePlansWindow>();
            Services.AddTransient<DoubleClickOptionsDialog>();
            Services.AddTransient<EditAreaSchemaWindow>();
            Services.AddTransient<ExportProjectWindow>();
            Services.AddTransient<ExportSettingsWindow>();
            Services.AddTransient<ProjectSettigsWindow>();
            Services.AddTransient<SetAreaApartamentNumberWindow>();
            Services.AddTransient<SheetsManagerWindow>();
            Services.AddTransient<WarningsWindow>();
            Services.AddTransient<CreateBuildingWindow>();
            Services.AddTransient<EditBuildingWindow>();
            Services.AddTransient<ProjectCreationWizardWindow>();
            Services.AddTransient<SheetRenamingWindow>();
            Services.AddTransient<AreaIslandSplitWindow>();
            Services.AddTransient<AutoAreaBoundaryWindow>();

            // Add Business Layer Services
            Services.AddSingleton<IProjectService, ProjectService>();
            Services.AddSingleton<IApplicationDialogsService, ApplicationDialogsService>();
            Services.AddTransient<IViewsManager, ViewsManager>();
            Services.AddTransient<IDataService, DataService>();

            // Add Local Storage
            Services.AddTransient<IMuniDataService, MuniDataService>();

            // Add Data Access Layer Services
            Services.AddTransient<IRevitElementRepository, RevitElementRepository>();
            Services.AddTransient<IInternalDataRepository, InternalDataRepository>();
            Services.AddTransient<IExternalEventRunner, ExternalEventRunner>();

            // Add Internal Storage Services
            Services.AddTransient<IInternalDataStorageProvider, InternalDataStorageProvider>();
            Services.AddTransient<IJsonSrv, JsonSrv>();
            Services.AddTransient<IDatSrv, DatSrv>();
            Services.AddTransient<ITableExportService, TableExportService>();
            Services.AddTransient<IExportDXFService, ExportDXFService>();
            Services.AddTransient<IExportSheetServiceFactory, ExportSheetServiceFactory>();
            Services.AddTransient<IExportPlanServiceFactory, ExportPlanServiceFactory>();
            Services.AddTransient<IExportAreaServiceFactory, ExportAreaServiceFactory>();

            Services.AddTransient<IExportDWFXService, ExportDWFXService>();
            // A singleton, so the settings loaded in OnApplicationInitializedEvent are the same
            // ones every later consumer reads.
            Services.AddSingleton<IApplicationSettingsService, ApplicationSettingsService>();
            Services.AddTransient<IDataStorageConverter, DataStorageConverter>();
            Services.AddTransient<IAutoAreaBoundarySrv, AutoAreaBoundarySrv>();
            Services.AddTransient<IViewCropOnSheetOverlapService, ViewCropOnSheetOverlapService>();
            // Add Data Access Layer Services
            Services.AddSingleton<IRevitDataProvider, RevitDataProvider>();
            // Added View Manager
            Services.AddSingleton<PageManager>();
            Services.AddSingleton<StatusManager>();
            Services.AddSingleton<IRevitNamingValidator, RevitNamingValidator>();
            Services.AddSingleton<IRevitAreaSplitService, RevitAreaSplitService>();
            // Binds the interface to a class nested inside it.
            Services.AddSingleton<ICanvasSrv, ICanvasSrv.CanvasSrv>();
            Services.AddSingleton<IAutoAreaBoundaryRuleFactory, AutoAreaBoundaryRuleFactory>();

            Services.AddTransient<GroupElementProcessor>();

            // Builds the provider from everything registered above. Types added to Services after
            // this line are not resolvable.
            Ioc.Default.ConfigureServices(Services.BuildServiceProvider());
        }

        /// <summary>
        /// Resolves through the global locator. It returns null for a type that was never
        /// registered, and it works only after _registerServices has configured Ioc.Default.
        /// </summary>
        public static T GetSrv<T>() => Ioc.Default.GetService<T>();

        #endregion
    }
}

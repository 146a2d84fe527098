/*
 * Drives the main window of a Revit add-in: it builds every relay command, reads the application
 * settings and loads the catalog files, then answers each command by resolving a view and its view
 * model from the host's service container and placing that view in the work panel.
 * SetWorkPanelView is the single path for swapping panels; it wires the data context, sets the
 * child's Parent and hands the view to the MainVM the container returns. Most catalog-changing
 * commands end by calling the browser handler with the reset token, which reloads catalogs from
 * disk, rebuilds the tree from the active catalog and persists its Uid. Static fields hold the
 * last calculation result and the unit catalog across instances, so a report can be reshown
 * without recalculating.
 */
using Autodesk.Revit.UI;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using RENTERIX.DL;
using RENTERIX.PL.Models;
using RENTERIX.PL.Views;
using TCADCATCOM.DL.Models;
using TCADCATCOM.PL.Models;
using TCADCATCOM.SL;
using System;

namespace RENTERIX.PL.ViewModels
{
    /// <summary>
    /// Every CanExecute handler in this class returns true, so no command is ever disabled; the
    /// only guards sit inside the Executed handlers.
    /// </summary>
    public class MainVM : BaseVM
    {
        /// <summary>
        /// Order matters: commands are created first so bindings find them, and AppSettings must be
        /// read before LoadCatalogInfo, which reads AppSettings.CatalogsRootPath; swapping the last
        /// two calls would make that read fail, and the failure would only be logged.
        /// </summary>
        public MainVM()
        {
            TestComm();
            AppSettings = GetAppSettings();
            LoadCatalogInfo();
        }

        /// <summary>
        /// Resolves the data provider from the host container on each call and returns whatever
        /// AppSettingsRead yields, unchanged; LoadCatalogInfo and most commands dereference the
        /// result.
        /// </summary>
        private AppSettingsM GetAppSettings()
        {
            var dataProvider = HostApp.IHstApp.GetService<IDataProvider>();
            var appSettings = dataProvider.AppSettingsRead();
            return appSettings;
        }

        /// <summary>
        /// Reloads catalog data in three steps: the unit catalog from CalcProp.json beside the
        /// add-in, every catalog under the configured root, then the info list the provider builds
        /// from them. It runs at construction and again on each browser reset, so catalog files
        /// changed on disk are picked up.
        /// </summary>
        private void LoadCatalogInfo()
        {
            try
            {
                var path = Path.Combine(
                    HostApp.IHstApp.GetCurrentDir(),
                    "CalcProp.json");
                // UnitsRvtCatalogM is static, so this assignment is seen by every MainVM instance
                // and by any code that reads it through the class.
                UnitsRvtCatalogM = HostApp.IHstApp.GetService<IDataProvider>().LoadUnitsRvtCatalog(path);

                // A relative catalogs folder is taken under the add-in's directory, like CalcProp.json.
                var rootPath = Path.Combine(HostApp.IHstApp.GetCurrentDir(), AppSettings.CatalogsRootPath);
               // LoadAllCatalogs must run before GetCatalogInfoColl below, which reports the
               // catalogs this call loaded; an absolute CatalogsRootPath is used as it stands,
               // because Path.Combine drops the base directory in that case.
               HostApp.IHstApp.GetService<IDataProvider>().LoadAllCatalogs(rootPath);
                // A new collection replaces the old one instead of being refilled, so the setter
                // raises change notification and bindings switch to it; the settings dialog later
                // receives this same instance by reference.
                CatalogInfoMColl = new ObservableCollection<CatalogInfoM>(HostApp.IHstApp.GetService<IDataProvider>().GetCatalogInfoColl());
            }
            catch (Exception ex)
            {
                // Any failure, including a null AppSettings or a missing file, is only logged with
                // the fixed message plus the exception text. Steps that already succeeded keep
                // their new values, so UnitsRvtCatalogM can be fresh while CatalogInfoMColl is
                // still the previous list.
                HostApp.IHstApp.GetService<ILogSrv>().ERR("خطا در خواندن اطلاعات فایل های بانک اطلاعاتی\n" + ex.Message);
            }
        }

        #region Properties
        /// <summary>
        /// Static and without change notification, like the other static properties here: the value
        /// is shared by all instances, and a new value is not announced to bindings.
        /// </summary>
        private static string languageType;
        public static string LanguageType
        {
            get => languageType;
            set => languageType = value;
        }

        private bool isDebug;
        public bool IsDebug
        {
            get => isDebug;
            set
            {
                SetProperty(ref isDebug, value);
                OnPropertyChanged(nameof(IsDebug));
            }
        }

        private string mainTitleText;
        public string MainTitleText
        {
            get => mainTitleText;
            set
            {
                SetProperty(ref mainTitleText, value);
                OnPropertyChanged(nameof(MainTitleText));
            }
        }
        /// <summary>
        /// Called only from the ActiveCatalogInfo setter. The field initializer bypasses the
        /// setter, so MainTitleText stays null until ActiveCatalogInfo is first assigned. A null
        /// catalog gives the fixed no-catalog text; otherwise name and version are joined, e.g.
        /// Name "Base" and Version "2" give the prefix followed by "Base -&gt; 2".
        /// </summary>
        private void UpdateMainTitleText()
        {
            if(ActiveCatalogInfo is null)
            {
                MainTitleText = $"بدون بانک اطلاعاتی فعال";
                return;
            }
            MainTitleText = $"بانک اطلاعاتی فعال : {ActiveCatalogInfo.Name} -> {ActiveCatalogInfo.Version}";
        }

        private static CatalogM tmpCatalogMClone;
        public static CatalogM TmpCatalogMClone
        {
            get => tmpCatalogMClone;
            set => tmpCatalogMClone = value;
        }

        /// <summary>
        /// Every calculation, reshow and browser reset in this class sets this to false; nothing
        /// here sets it to true.
        /// </summary>
        private bool isShowLastCalculationReport;
        public bool IsShowLastCalculationReport
        {
            get => isShowLastCalculationReport;
            set
            {
                SetProperty(ref isShowLastCalculationReport, value);
                OnPropertyChanged(nameof(IsShowLastCalculationReport));
            }
        }

        /// <summary>
        /// Driven only by NotDeclaredCatIdsAnnounce through the NotDeclaredCatIds setter.
        /// </summary>
        private bool isShowNotDeclaredCatIds;
        public bool IsShowNotDeclaredCatIds
        {
            get => isShowNotDeclaredCatIds;
            set
            {
                SetProperty(ref isShowNotDeclaredCatIds, value);
                OnPropertyChanged(nameof(IsShowNotDeclaredCatIds));
            }
        }

        /// <summary>
        /// Holds the list returned by the last successful calculation, indexed as
        /// CalculateItemsCmd_Executed reads it. Because it is static, ShowLastCalculationCmd can
        /// reshow it from any instance. It stays null until a calculation returns data.
        /// </summary>
        private static List<object> dataBuffer;

        private List<string> notDeclaredCatIds = new List<string>();
        public List<string> NotDeclaredCatIds
        {
            get => notDeclaredCatIds;
            set
            {
                SetProperty(ref notDeclaredCatIds, value);
                OnPropertyChanged(nameof(NotDeclaredCatIds));
                // Every assignment, even of the same list, re-evaluates the indicator. Adding to
                // or removing from the list in place does not, because only this setter calls
                // NotDeclaredCatIdsAnnounce.
                NotDeclaredCatIdsAnnounce();

            }
        }
        /// <summary>
        /// Shows the missing-id indicator only for a non-null list with at least one entry: three
        /// ids give true, while an empty list or null gives false.
        /// </summary>
        private void NotDeclaredCatIdsAnnounce()
        {
            if (NotDeclaredCatIds != null && NotDeclaredCatIds.Count > 0)
            {
                IsShowNotDeclaredCatIds = true;
            }else
            {
                IsShowNotDeclaredCatIds = false;
            }
        }


        private ObservableCollection<CatalogInfoM> catalogInfoMColl = new ObservableCollection<CatalogInfoM>();
        public ObservableCollection<CatalogInfoM> CatalogInfoMColl
        {
            get => catalogInfoMColl;
            set
            {
                SetProperty(ref catalogInfoMColl, value);
                OnPropertyChanged(nameof(CatalogInfoMColl));
            }
        }

        private static ActiveViewDocument curDocument;
        public static ActiveViewDocument CurDocument
        {
            get => curDocument;
            set => curDocument = value;
        }

        /// <summary>
        /// Holds whatever is shown as the main work panel. SetWorkPanelView replaces it, and
        /// SaveSettingsCmd checks its type to reach the catalog tree.
        /// </summary>
        private BaseView workPanelView;
        public BaseView WorkPanelView
        {
            get => workPanelView;
            set
            {
                SetProperty(ref workPanelView, value);
                OnPropertyChanged(nameof(WorkPanelView));
            }
        }

        private AppSettingsM appSettings;
        public AppSettingsM AppSettings
        {
            get => appSettings;
            set
            {
                SetProperty(ref appSettings, value);
                OnPropertyChanged(nameof(AppSettings));
            }
        }

        private StatusBarVM statusBar = new StatusBarVM();
        public StatusBarVM StatusBar
        {
            get => statusBar;
            set
            {
                SetProperty(ref statusBar, value);
                OnPropertyChanged(nameof(StatusBar));
            }
        }

        private static UnitsRvtCatalogM unitsRvtCatalogM;
        public static UnitsRvtCatalogM UnitsRvtCatalogM
        {
            get => unitsRvtCatalogM;
            set => unitsRvtCatalogM = value;
        }
        /// <summary>
        /// Starts as an empty CatalogInfoM rather than null, so code reading it before the first
        /// browser load gets an object; the settings dialog can later set it to null.
        /// </summary>
        private CatalogInfoM activeCatalogInfo = new CatalogInfoM();
        public CatalogInfoM ActiveCatalogInfo
        {
            get => activeCatalogInfo;
            set
            {
                SetProperty(ref activeCatalogInfo, value);
                OnPropertyChanged(nameof(ActiveCatalogInfo));
                // Assigning here keeps the window title in step with the active catalog, including
                // the null case.
                UpdateMainTitleText();
            }
        }
        #endregion Properties

        #region Commands
        /// <summary>
        /// Command properties have private setters and raise no change notification, so TestComm
        /// must create all of them before any view binds to them.
        /// </summary>
        private RelayCommand<object> showCatBrowserCmd;
        public RelayCommand<object> ShowCatBrowserCmd
        {
            get => showCatBrowserCmd;
            private set => showCatBrowserCmd = value;
        }

        private RelayCommand testCmd;
        public RelayCommand TestCmd
        {
            get => testCmd;
            private set => testCmd = value;
        }

        private RelayCommand saveSettingsCmd;
        public RelayCommand SaveSettingsCmd
        {
            get => saveSettingsCmd;
            private set => saveSettingsCmd = value;
        }

        private RelayCommand<object> rvtParameterMapingCmd;
        public RelayCommand<object> RvtParameterMapingCmd
        {
            get => rvtParameterMapingCmd;
            private set => rvtParameterMapingCmd = value;
        }

        private RelayCommand imageToBase64Cmd;
        public RelayCommand ImageToBase64Cmd
        {
            get => imageToBase64Cmd;
            private set => imageToBase64Cmd = value;
        }

        private RelayCommand showSelectedItemsCmd;
        public RelayCommand ShowSelectedItemsCmd
        {
            get => showSelectedItemsCmd;
            private set => showSelectedItemsCmd = value;
        }

        private RelayCommand showAppSettingsFolderCmd;
        public RelayCommand ShowAppSettingsFolderCmd
        {
            get => showAppSettingsFolderCmd;
            private set => showAppSettingsFolderCmd = value;
        }

        private RelayCommand updateCatFromWebCmd;
        public RelayCommand UpdateCatFromWebCmd
        {
            get => updateCatFromWebCmd;
            private set => updateCatFromWebCmd = value;
        }

        private RelayCommand removeAllRvtMapSettingsCmd;
        public RelayCommand RemoveAllRvtMapSettingsCmd
        {
            get => removeAllRvtMapSettingsCmd;
            private set => removeAllRvtMapSettingsCmd = value;
        }

        private RelayCommand exportRvtMapSettingsCmd;
        public RelayCommand ExportRvtMapSettingsCmd
        {
            get => exportRvtMapSettingsCmd;
            private set => exportRvtMapSettingsCmd = value;
        }

        private RelayCommand importRvtMapSettingsCmd;
        public RelayCommand ImportRvtMapSettingsCmd
        {
            get => importRvtMapSettingsCmd;
            private set => importRvtMapSettingsCmd = value;
        }

        private RelayCommand catConvertFromXlsxToJsonWithSaveCmd;
        public RelayCommand CatConvertFromXlsxToJsonWithSaveCmd
        {
            get => catConvertFromXlsxToJsonWithSaveCmd;
            private set => catConvertFromXlsxToJsonWithSaveCmd = value;
        }

        private RelayCommand catConvertFromXlsxToJsonCmd;
        public RelayCommand CatConvertFromXlsxToJsonCmd
        {
            get => catConvertFromXlsxToJsonCmd;
            private set => catConvertFromXlsxToJsonCmd = value;
        }

        private RelayCommand catDecryptToJsonCmd;
        public RelayCommand CatDecryptToJsonCmd
        {
            get => catDecryptToJsonCmd;
            private set => catDecryptToJsonCmd = value;
        }

        private RelayCommand catEncryptToTcatCmd;
        public RelayCommand CatEncryptToTcatCmd
        {
            get => catEncryptToTcatCmd;
            private set => catEncryptToTcatCmd = value;
        }

        private RelayCommand showAppSettingsCmd;
        public RelayCommand ShowAppSettingsCmd
        {
            get => showAppSettingsCmd;
            private set => showAppSettingsCmd = value;
        }

        private RelayCommand showPropsOfSelectedItemCmd;
        public RelayCommand ShowPropsOfSelectedItemCmd
        {
            get => showPropsOfSelectedItemCmd;
            private set => showPropsOfSelectedItemCmd = value;
        }

        private RelayCommand calculateItemsCmd;
        public RelayCommand CalculateItemsCmd
        {
            get => calculateItemsCmd;
            private set => calculateItemsCmd = value;
        }

        private RelayCommand showLastCalculationCmd;
        public RelayCommand ShowLastCalculationCmd
        {
            get => showLastCalculationCmd;
            private set => showLastCalculationCmd = value;
        }

        private RelayCommand showNotDefinedElementsCmd;
        public RelayCommand ShowNotDefinedElementsCmd
        {
            get => showNotDefinedElementsCmd;
            private set => showNotDefinedElementsCmd = value;
        }

        private RelayCommand showDefinedElementsCmd;
        public RelayCommand ShowDefinedElementsCmd
        {
            get => showDefinedElementsCmd;
            private set => showDefinedElementsCmd = value;
        }

        private RelayCommand correctCatIdCmd;
        public RelayCommand CorrectCatIdCmd
        {
            get => correctCatIdCmd;
            private set => correctCatIdCmd = value;
        }
        #endregion Commands

        #region Methods
        /// <summary>
        /// Creates every command instance, pairing each with its Executed and CanExecute handlers;
        /// ShowCatBrowserCmd and RvtParameterMapingCmd use the generic form because their handlers
        /// take the command parameter.
        /// </summary>
        private void TestComm()
        {
            //---------------------------------------------------------------------------------View control section
            ShowCatBrowserCmd = new RelayCommand<object>(ShowCatBrowserCmd_Executed, ShowCatBrowserCmd_CanExecute);
            TestCmd = new RelayCommand(TestCmd_Executed, TestCmd_CanExecute);
            SaveSettingsCmd = new RelayCommand(SaveSettingsCmd_Executed, SaveSettingsCmd_CanExecute);
            RvtParameterMapingCmd = new RelayCommand<object>(RvtParameterMapingCmd_Executed, RvtParameterMapingCmd_CanExecute);
            ImageToBase64Cmd = new RelayCommand(ImageToBase64Cmd_Executed, ImageToBase64Cmd_CanExecute);
            ShowSelectedItemsCmd = new RelayCommand(ShowSelectedItemsCmd_Executed, ShowSelectedItemsCmd_CanExecute);
            ShowAppSettingsFolderCmd = new RelayCommand(ShowAppSettingsFolderCmd_Executed, ShowAppSettingsFolderCmd_CanExecute);
            UpdateCatFromWebCmd = new RelayCommand(UpdateCatFromWebCmd_Executed, UpdateCatFromWebCmd_CanExecute);
            RemoveAllRvtMapSettingsCmd = new RelayCommand(RemoveAllRvtMapSettingsCmd_Executed, RemoveAllRvtMapSettingsCmd_CanExecute);
            ExportRvtMapSettingsCmd = new RelayCommand(ExportRvtMapSettingsCmd_Executed, ExportRvtMapSettingsCmd_CanExecute);
            ImportRvtMapSettingsCmd = new RelayCommand(ImportRvtMapSettingsCmd_Executed, ImportRvtMapSettingsCmd_CanExecute);
            CatConvertFromXlsxToJsonWithSaveCmd = new RelayCommand(CatConvertFromXlsxToJsonWithSaveCmd_Executed, CatConvertFromXlsxToJsonWithSaveCmd_CanExecute);
            CatConvertFromXlsxToJsonCmd = new RelayCommand(CatConvertFromXlsxToJsonCmd_Executed, CatConvertFromXlsxToJsonCmd_CanExecute);
            ShowPropsOfSelectedItemCmd = new RelayCommand(ShowPropsOfSelectedItemCmd_Executed, ShowPropsOfSelectedItemCmd_CanExecute);
            CalculateItemsCmd = new RelayCommand(CalculateItemsCmd_Executed, CalculateItemsCmd_CanExecute);
            ShowLastCalculationCmd = new RelayCommand(ShowLastCalculationCmd_Executed, ShowLastCalculationCmd_CanExecute);
            ShowNotDefinedElementsCmd = new RelayCommand(ShowNotDefinedElementsCmd_Executed, ShowNotDefinedElementsCmd_CanExecute);
            ShowDefinedElementsCmd = new RelayCommand(ShowDefinedElementsCmd_Executed, ShowDefinedElementsCmd_CanExecute);
            CorrectCatIdCmd = new RelayCommand(CorrectCatIdCmd_Executed, CorrectCatIdCmd_CanExecute);
            ShowAppSettingsCmd = new RelayCommand(ShowAppSettingsCmd_Executed, ShowAppSettingsCmd_CanExecute);
            CatDecryptToJsonCmd = new RelayCommand(CatDecryptToJsonCmd_Executed, CatDecryptToJsonCmd_CanExecute);
            CatEncryptToTcatCmd = new RelayCommand(CatEncryptToTcatCmd_Executed, CatEncryptToTcatCmd_CanExecute);

        }

        /// <summary>
        /// Resolves the view T and the view model U from the host container, and throws if either
        /// cannot be resolved as a BaseView or BaseVM. The view model becomes the view's
        /// DataContext and its Parent is set to the container's MainVM. That MainVM's WorkPanelView
        /// is then replaced, so any previous panel is dropped. Callers read the view model back
        /// through DataContext.
        /// </summary>
        public static T SetWorkPanelView<T, U>()
        {
            var view = (object)HostApp.IHstApp.GetService<T>() as BaseView;
            var vm = (object)HostApp.IHstApp.GetService<U>() as BaseVM;
            if (view == null)
            {
                throw new Exception(typeof(T).ToString() + " could not be resolved");
            }
            if (vm == null)
            {
                throw new Exception(typeof(U).ToString() + " could not be resolved");
            }
            view.DataContext = vm;
            var mainVm = HostApp.IHstApp.GetService<MainVM>();
            vm.Parent = mainVm;
            mainVm.WorkPanelView = view;
            // Convert.ChangeType hands back the view object itself when it is already of type T.
            return (T)Convert.ChangeType(view, typeof(T));
        }
        #endregion Methods

        #region Relay Commands
        /// <summary>
        /// Receives the reset token from the web update, the conversion and settings commands.
        /// IsRefreshTree decides from that argument whether the tree is rebuilt.
        /// </summary>
        private void ShowCatBrowserCmd_Executed(object obj)
        {
            try
            {
                var dataProvider = HostApp.IHstApp.GetService<IDataProvider>();
                CatalogM cloneData = null;
                // The tree view is placed in the panel before the refresh check, so even a call
                // that does not reload still shows the browser.
                var vm = (CatalogBrowserTreeVM)SetWorkPanelView<CatalogBrowserTreeView, CatalogBrowserTreeVM>().DataContext;
                if (!vm.IsRefreshTree(obj))
                {
                    return;
                }
                // Clearing the missing-id list goes through the setter and hides its indicator;
                // the last-report indicator is hidden too, since the catalog behind it may change.
                NotDeclaredCatIds = new List<string>();
                IsShowLastCalculationReport = false;
                LoadCatalogInfo();
                // The lookup uses the Uid stored in settings, so AppSettings.ActiveCatalog must be
                // non-null; a null result falls through to the error path below.
                var catalogM = dataProvider.GetCatalogMById(AppSettings.ActiveCatalog.Uid);
                if (catalogM != null)
                {
                    // The tree and ActiveCatalogInfo work on the object Clone() returns rather
                    // than on the one the provider holds.
                    cloneData = (CatalogM)catalogM.Clone();
                    ActiveCatalogInfo = cloneData.CatalogInfo;
                    // The Uid is written back and persisted so the settings file matches the
                    // catalog actually shown.
                    AppSettings.ActiveCatalog.Uid = ActiveCatalogInfo.Uid;
                    HostApp.IHstApp.GetService<IDataProvider>().AppSettingsWrite(AppSettings);
                    vm.CatalogM = cloneData;
                    vm.CatalogUnitDefinitions = cloneData.CatalogInfo.CatalogConfiguration.CatalogUnitDefinitions;
                    // The display flags come from the settings after the catalog is set on the
                    // view model, because they are stored on the catalog object itself.
                    vm.CatalogM.IsRTL = AppSettings.IsRTL;
                    vm.CatalogM.IsShowId = AppSettings.IsShowId;
                    StatusBar.UpdateProgressBar("", false, false, true, 0, 0);
                    StatusBar.Message = "بانک اطلاعاتی" + ActiveCatalogInfo.Name + "بارگذاری و آماده نمایش شد";
                    return;
                }
                // With no catalog found, the panel switches to the description view carrying the
                // error, replacing the tree placed above.
                DescriptionVmSetErrMsg("هیچ فایلی از فایل های بانک اطلاعاتی انتخاب نشده است همچنین جدول های فایل بانک اطلاعاتی باید از فرمت استاندارد پیروی کنند");
                StatusBar.UpdateProgressBar("", false, false, true, 0, 0);
                StatusBar.Message = "هیچ فایلی از فایل های بانک اطلاعاتی انتخاب نشده است همچنین جدول های فایل بانک اطلاعاتی باید از فرمت استاندارد پیروی کنند";
            }
            catch (Exception ex)
            {
                // Exceptions from anywhere above, including view resolution, are logged with their
                // message and also shown to the user as a dialog.
                DescriptionVmSetErrMsg("مشکلی در مشاهده درخت بانک اطلاعاتی انتخاب شده وجود دارد");
                HostApp.IHstApp.GetService<ILogSrv>().ERR("مشکلی در مشاهده درخت بانک اطلاعاتی انتخاب شده وجود دارد\n" + ex.Message);
                HostApp.IHstApp.GetService<IRvtDlgSrv>().Error("مشکلی در مشاهده درخت بانک اطلاعاتی انتخاب شده وجود دارد");
            }
        }

        /// <summary>
        /// Switches the work panel to the description view and sets its error text; used on both
        /// the not-found path and the exception path of the browser.
        /// </summary>
        private void DescriptionVmSetErrMsg(string err)
        {
            // محتوای داشبورد
            var mainWorkPanelView = (MainDescriptionView)SetWorkPanelView<MainDescriptionView, MainDescriptionVM>();
            var mainVm = (MainDescriptionVM)mainWorkPanelView.DataContext;
            mainVm.ErrMassege = err;
        }

        private bool ShowCatBrowserCmd_CanExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// Forwards to the provider's TestRvtUiDoc with no arguments and no error handling at this
        /// level.
        /// </summary>
        private void TestCmd_Executed()
        {
            var dataProvider = HostApp.IHstApp.GetService<IDataProvider>();
            dataProvider.TestRvtUiDoc();
        }

        private bool TestCmd_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// Only a catalog tree that is currently shown gets the new RTL flag pushed to its catalog;
        /// IsShowId and the other settings take effect on the next browser reload. The settings are
        /// written whatever the panel is.
        /// </summary>
        private void SaveSettingsCmd_Executed()
        {
            if (WorkPanelView is CatalogBrowserTreeView)
            {
                var vm = (CatalogBrowserTreeVM)(WorkPanelView).DataContext;
                vm.CatalogM.IsRTL = AppSettings.IsRTL;
            }          
            HostApp.IHstApp.GetService<IDataProvider>().AppSettingsWrite(AppSettings);
        }

        private bool SaveSettingsCmd_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// obj must be an object array whose first four entries are, in order, the parameter
        /// collection, the tree item, the selected Revit element and the rule list; any other shape
        /// throws on the casts. ClearFields runs before the assignments, and FillFormulaFields runs
        /// only after all four are set.
        /// </summary>
        private void RvtParameterMapingCmd_Executed(object obj)
        {
            var objArray = obj as Object[];
            var workPanelView = (RvtParametersMaping)SetWorkPanelView<RvtParametersMaping, RvtParametersMapingVM>();
            var vm = (RvtParametersMapingVM)workPanelView.DataContext;
            vm.ClearFields();
            vm.ParametersColl = (ObservableCollection<ParameterM>)objArray[0];
            vm.CatItem = (TreeItemM)objArray[1];
            vm.RvtSelectedElmnt = (RvtSelectedElmntM)objArray[2];
            vm.RuleCalcListItemColl = (ObservableCollection<RuleCalcListItem>)objArray[3];
            vm.FillFormulaFields();
        }

        private bool RvtParameterMapingCmd_CanExecute(object obj)
        {
            return true;
        }

        private void ImageToBase64Cmd_Executed()
        {
            HostApp.IHstApp.GetService<IFileSrv>().ImageToBase64();
        }

        private bool ImageToBase64Cmd_CanExecute()
        {
            return true;
        }

        private void UpdateCatFromWebCmd_Executed()
        {
            // The tree is refreshed only when the provider reports a successful update. The reset
            // token makes IsRefreshTree reload it.
            if (HostApp.IHstApp.GetService<IDataProvider>().UpdataCatalogByWeb())
            {
                ShowCatBrowserCmd.Execute(Constants.ComVarables.SHOW_CAT_BROWSER_RESET);
            }
        }

        private bool UpdateCatFromWebCmd_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// Removal, export and import of the Revit mapping settings are delegated to the provider,
        /// and none of them reloads the browser afterwards.
        /// </summary>
        private void RemoveAllRvtMapSettingsCmd_Executed()
        {
            HostApp.IHstApp.GetService<IDataProvider>().RemoveAllRvtMapSettings();
        }

        private bool RemoveAllRvtMapSettingsCmd_CanExecute()
        {
            return true;
        }

        private void ExportRvtMapSettingsCmd_Executed()
        {
            HostApp.IHstApp.GetService<IDataProvider>().ExportRvtMap();
        }

        private bool ExportRvtMapSettingsCmd_CanExecute()
        {
            return true;
        }

        private void ImportRvtMapSettingsCmd_Executed()
        {
            HostApp.IHstApp.GetService<IDataProvider>().ImportRvtMap();
        }

        private bool ImportRvtMapSettingsCmd_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// The true argument is the only difference from CatConvertFromXlsxToJsonCmd. The reload
        /// afterwards calls the handler directly with the reset token rather than going through the
        /// command.
        /// </summary>
        private void CatConvertFromXlsxToJsonWithSaveCmd_Executed()
        {
            HostApp.IHstApp.GetService<IDataProvider>().CatConvertFromXlsxToJson(true);
            ShowCatBrowserCmd_Executed(Constants.ComVarables.SHOW_CAT_BROWSER_RESET);
        }

        private bool CatConvertFromXlsxToJsonWithSaveCmd_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// A failed conversion is logged and shown with the exception text appended; the reload is
        /// skipped in that case, since it follows the conversion inside the try.
        /// </summary>
        private void CatConvertFromXlsxToJsonCmd_Executed()
        {
            try
            {
                HostApp.IHstApp.GetService<IDataProvider>().CatConvertFromXlsxToJson(false);
                ShowCatBrowserCmd_Executed(Constants.ComVarables.SHOW_CAT_BROWSER_RESET);
            }
            catch (Exception ex)
            {
                HostApp.IHstApp.GetService<ILogSrv>().ERR("عملیات تبدیل فایل اکسل به فایل جیسون توسط برنامه با شکست مواجه شد" + ex.Message);
                HostApp.IHstApp.GetService<IRvtDlgSrv>().Error("عملیات تبدیل فایل اکسل به فایل جیسون توسط برنامه با شکست مواجه شد" + ex.Message);
            }
        }

        private bool CatConvertFromXlsxToJsonCmd_CanExecute()
        {
            return true;
        }

        private void ShowPropsOfSelectedItemCmd_Executed()
        {
            HostApp.IHstApp.GetService<IDataProvider>().GetRvtSelectedItemsProps();
        }

        private bool ShowPropsOfSelectedItemCmd_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// Asks for the selection type in a modal dialog preset with the stored choice, and
        /// calculates only if the dialog is confirmed.
        /// </summary>
        private void CalculateItemsCmd_Executed()
        {
            try
            {

                var view = new CalculateReportSelectionView();
                var vm = new CalculateReportSelectionVM();
                vm.SelectionType = AppSettings.SelectionType;
                var result = vm.ShowDialog(view, "انتخاب گزارش محاسبات", 400, 300, false, 700, 450, true);
                if (result)
                {
                    // The chosen selection type is saved before calculating, so it is kept even
                    // when the calculation returns nothing or throws.
                    AppSettings.SelectionType = vm.SelectionType;
                    HostApp.IHstApp.GetService<IDataProvider>().AppSettingsWrite(AppSettings);
                    // Calculte returns a list read by position: 0 holds item rows, 1 report rows,
                    // 2 start and end times, and 3 the missing catalog ids. Fewer than four
                    // entries or other types throw, and the error is only logged.
                    var data = HostApp.IHstApp.GetService<IDataProvider>().Calculte(vm.SelectionType);
                    // A null result leaves the current panel, the buffer and the indicators
                    // unchanged.
                    if (data == null)
                        return;
                    // توقف نمایش گزارش آخر شمارش جدول
                    IsShowLastCalculationReport = false;
                    // ذخیره آخرین گزارش
                    dataBuffer = data;
                    // محتوای داشبورد
                    var mainWorkPanelView = (CalculateItemsView)SetWorkPanelView<CalculateItemsView, CalculateItemsVM>();
                    var calculateItemsVm = (CalculateItemsVM)mainWorkPanelView.DataContext;
                    // تعیین راست چین یا چپ چین
                    calculateItemsVm.IsRTL = AppSettings.IsCalcViewRTL;
                    // گزارش قیمت
                    calculateItemsVm.CalculateItemCollM = (ObservableCollection<CalculateItemM>)data[0];
                    calculateItemsVm.Result1CollM = (ObservableCollection<CommonCalcReportM>)data[1];
                    calculateItemsVm.CalcReportStartEndTime = (CalcReportStartEndTimeM)data[2];
                    // مشخصات ناموجود
                    NotDeclaredCatIds = (List<string>)data[3];
                    // 1) به‌روزرسانی سریع عنوان‌ها با مقادیر جدید
                    calculateItemsVm.OnUpdateTitleCalculated();
                    // Titles are refreshed before the report is filled, and both run only after
                    // every collection above is set.
                    calculateItemsVm.FillReutReport();
                    StatusBar.Message = "محاسبه گزارش یا گزارشات با موفقیت انجام شد";
                }
            }
            catch (Exception ex)
            {
                // Calculation errors are logged only; no dialog is shown, unlike in the browser
                // and conversion handlers.
                HostApp.IHstApp.GetService<ILogSrv>().ERR("خطای محاسبه نرخ آیتم\n" + ex.Message);
            }
        }

        private bool CalculateItemsCmd_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// Reshows the buffered calculation without recalculating, and does nothing before the
        /// first successful calculation. Entry 3 and the RTL flag are not applied here, so the
        /// missing-id list keeps its current value. OnUpdateTitleSaved is called in place of
        /// OnUpdateTitleCalculated.
        /// </summary>
        private void ShowLastCalculationCmd_Executed()
        {
            if (dataBuffer == null)
                return;
            // محتوای داشبورد
            var mainWorkPanelView = (CalculateItemsView)SetWorkPanelView<CalculateItemsView, CalculateItemsVM>();
            var calculateItemsVm = (CalculateItemsVM)mainWorkPanelView.DataContext;
            // گزارش قیمت
            calculateItemsVm.CalculateItemCollM = (ObservableCollection<CalculateItemM>)dataBuffer[0];
            calculateItemsVm.Result1CollM = (ObservableCollection<CommonCalcReportM>)dataBuffer[1];
            calculateItemsVm.CalcReportStartEndTime = (CalcReportStartEndTimeM)dataBuffer[2];
            calculateItemsVm.OnUpdateTitleSaved();
            IsShowLastCalculationReport = false;
        }

        private bool ShowLastCalculationCmd_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// Both element display commands pass no arguments to the provider.
        /// </summary>
        private void ShowNotDefinedElementsCmd_Executed()
        {
            HostApp.IHstApp.GetService<IDataProvider>().OnShowRevitItemsWithoutData();
        }

        private bool ShowNotDefinedElementsCmd_CanExecute()
        {
            return true;
        }

        private void ShowDefinedElementsCmd_Executed()
        {
            HostApp.IHstApp.GetService<IDataProvider>().OnShowRevitItemsWithData();
        }

        private bool ShowDefinedElementsCmd_CanExecute()
        {
            return true;
        }

        private void CorrectCatIdCmd_Executed()
        {
            var dataProvider= HostApp.IHstApp.GetService<IDataProvider>();
        }

        private bool CorrectCatIdCmd_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// The dialog edits a clone of the settings, so cancelling leaves AppSettings untouched.
        /// The catalog list is passed by reference, and ActiveCatalogInfo as the current object.
        /// </summary>
        private void ShowAppSettingsCmd_Executed()
        {
            var dataProvider = HostApp.IHstApp.GetService<IDataProvider>();
            var view = new AppSettingsView();
            var cloneAppSettings = (AppSettingsM)AppSettings.Clone();
            var vm = new AppSettingsVM(cloneAppSettings);
            vm.CatalogInfoMColl = CatalogInfoMColl;
            vm.ActiveCatalogInfo = ActiveCatalogInfo;
            var result = vm.ShowDialog(view, "تنظیمات", 750, 500, true, 750, 500, true);
            if (result)
            {
                // On confirm the clone becomes the live settings, and the active catalog Uid
                // follows the dialog's choice, empty when none was chosen. The settings are saved
                // before the catalog info update and before the browser reset, which reloads using
                // that Uid.
                ActiveCatalogInfo = vm.ActiveCatalogInfo;
                AppSettings = cloneAppSettings;
                if (vm.ActiveCatalogInfo == null)
                {
                    AppSettings.ActiveCatalog.Uid = string.Empty;
                }
                else
                {
                    AppSettings.ActiveCatalog.Uid = vm.ActiveCatalogInfo.Uid;
                }
                dataProvider.AppSettingsWrite(AppSettings);
                if (ActiveCatalogInfo != null)
                {
                    // The name, description and version of the chosen catalog go to the provider
                    // only when a catalog is active.
                    dataProvider.UpdateCatalogInfo(ActiveCatalogInfo.Name, ActiveCatalogInfo.Description, ActiveCatalogInfo.Version);
                }
                StatusBar.Message = "تنظیمات با موفقیت ذخیره شده اند";
                ShowCatBrowserCmd_Executed(Constants.ComVarables.SHOW_CAT_BROWSER_RESET);
            }
        }

        private bool ShowAppSettingsCmd_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// The selected Revit elements are looked up before the panel switches, so a failing lookup
        /// leaves the previous panel in place.
        /// </summary>
        private void ShowSelectedItemsCmd_Executed()
        {
            var catItems = HostApp.IHstApp.GetService<IDataProvider>().GetCatElmsFromSelectedRvtObject();
            var vm = (SelectedCatalogItemsVM)SetWorkPanelView<SelectedCatalogItemsView, SelectedCatalogItemsVM>().DataContext;
            vm.SelectedCatalogItemMs = catItems;
        }

        private bool ShowSelectedItemsCmd_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// Opens Windows Explorer at the settings folder, built from the host's current directory
        /// and the folder constant.
        /// </summary>
        private void ShowAppSettingsFolderCmd_Executed()
        {
            var rootPath = Path.Combine(
                    HostApp.IHstApp.GetCurrentDir(),
                    Consts.APPSETTINGS_FOLDER);
            Process.Start("explorer.exe", rootPath);
        }

        private bool ShowAppSettingsFolderCmd_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// Both catalog file conversions are delegated entirely to the file service and, unlike the
        /// xlsx conversions, do not reload the browser afterwards.
        /// </summary>
        private void CatDecryptToJsonCmd_Executed()
        {
            HostApp.IHstApp.GetService<IFileSrv>().CatDecryptToJson();
        }

        private bool CatDecryptToJsonCmd_CanExecute()
        {
            return true;
        }

        private void CatEncryptToTcatCmd_Executed()
        {
            HostApp.IHstApp.GetService<IFileSrv>().JsonEncryptToCat();
        }

        private bool CatEncryptToTcatCmd_CanExecute()
        {
            return true;
        }
        #endregion Relay Commands
    }
}

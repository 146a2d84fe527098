/*
 * Runs as a Revit external application that, on startup, loads helper assemblies, captures Revit's
 * main window, switches on application events, builds a container of singleton services and views,
 * records the UI language, adds ribbon buttons, and binds the main panel view to its view model.
 * HostApp keeps this shared state in static properties, and other code reaches services through
 * the static IHstApp once OnStartup has assigned it. The order in OnStartup matters: the provider
 * must exist before the ribbon commands or the panel view can resolve anything. MsgHelper finds a
 * messenger assembly through a one-line config file and calls it by reflection, and Protect wraps
 * the licence checks around that messaging.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using Microsoft.Extensions.DependencyInjection;
using System.Diagnostics;
using System.Linq;
using System.Text;
using TCADCATCOM; 
using TCADCATCOM.SL;
using TCADCATCOM.Utils;
using RENTERIX.RVT.Commands;
using RENTERIX.RVT;
using RENTERIX.SL;
using RENTERIX.DL;
using RENTERIX.PL.Views;
using RENTERIX.PL.ViewModels;
using System.Reflection;
using System.IO;
using System.Windows.Controls;

namespace RENTERIX
{
    /// <summary>
    /// Acts both as the Revit entry point and as the service locator handed to other code through
    /// IHstApp.
    /// </summary>
    public class HostApp : IHostApp, IExternalApplication
    {
       
        /// <summary>
        /// Stays null until OnStartup succeeds past service registration, so code using it earlier
        /// gets a NullReferenceException.
        /// </summary>
        public static IHostApp IHstApp { get; set; } = null;
        /// <summary>
        /// Built once by RegisterServicies, and GetService resolves through it, so neither
        /// GetService overload works before OnStartup.
        /// </summary>
        public static IServiceProvider Services { get; private set; } = null;
        public static ServiceCollection ServicesColl { get; private set; } = null;
        public static RvtWindow RvtMainWindow { get; private set; }
        public static RvtEvents RvtAppEvents { get; private set; } = null;
        public static Ribbon RvtRibbon { get; private set; } = null;
        public static HostVM HostVM { get; set; } = null;
        public static HostView HostView { get; set; }
        
        /// <summary>
        /// Image subfolder passed together with AppPath to BitmapHelper when each ribbon icon is
        /// loaded.
        /// </summary>
        public static string _img_dir = @"opt_img";
        public static string CURR_DIR = string.Empty;
        
     
        /// <summary>
        /// Assembly file name used to locate embedded ribbon images and returned as-is by
        /// GetAppPath.
        /// </summary>
        public static string AppPath = @"TCADCATDEKEL.dll";
        /// <summary>
        /// Revit's main window handle, captured in OnStartup and wrapped as RvtNativeWindow.
        /// </summary>
        public static IntPtr WinHendler = 0;
        public static System.Windows.Forms.NativeWindow RvtNativeWindow;

           

        private readonly ILogSrv _logSrv;

     

        /// <summary>
        /// Takes the logger from the static LogSrv.App rather than the container, because the
        /// container does not exist yet when Revit constructs this class.
        /// </summary>
        public HostApp()
        {

            _logSrv = LogSrv.App;
            HostApp.CURR_DIR = HostApp.AssemblyDirectory;
        }

        /// <summary>
        /// If startup failed before InitApp, RvtAppEvents is still null, so Off throws, and the
        /// catch logs it and reports Failed.
        /// </summary>
        public Result OnShutdown(UIControlledApplication application)
        {
            try
            {
                HostApp.RvtAppEvents.Off();
            }
            catch (Exception ex)
            {
                _logSrv.ERR(ex.Message ?? "", false);
                return Result.Failed;
            }
            return Result.Succeeded;
        }

        /// <summary>
        /// Any exception in the sequence below is logged, shown in an error dialog and turned into
        /// Result.Failed, leaving the later steps undone.
        /// </summary>
        public Result OnStartup(UIControlledApplication application)
        {

            try
            {
               
                _logSrv.INF("Старт программы.");
            

                // Loads the helper assemblies up front, each load reporting through the logger,
                // before any code that depends on them runs.
                TCADCATCOM.Utils.DllHelper.Load("System.Diagnostics.Process.dll"       , _logSrv);
                TCADCATCOM.Utils.DllHelper.Load("RandomName.dll"                       , _logSrv);  
                TCADCATCOM.Utils.DllHelper.Load("eState.dll"                           , _logSrv);  
                TCADCATCOM.Utils.DllHelper.Load("TMessenger.dll"                       , _logSrv);  
                TCADCATCOM.Utils.DllHelper.Load("ThandleManager.dll"                   , _logSrv);   
                TCADCATCOM.Utils.DllHelper.Load("SlRevitAPI.dll"                       , _logSrv);

               
      
                HostApp.WinHendler = application.MainWindowHandle;
                HostApp.RvtNativeWindow = System.Windows.Forms.NativeWindow.FromHandle(WinHendler);

                // Creates the window wrapper and subscribes to Revit events before the container
                // is built.
                InitApp(application);
                
                // Must follow InitApp, because registration captures whatever HostVM and HostView
                // instances the static properties hold at that moment.
                InitRegistratorServicies();

                // Stores the name of Revit's language enum value, which becomes null if the value
                // has no name in LanguageType.
                var language = application.ControlledApplication.Language;
                MainVM.LanguageType = Enum.GetName(typeof(LanguageType), language);
                
                InitRibbon(application);

                // Assigned only after the provider exists, so anything reaching services through
                // IHstApp finds it ready.
                HostApp.IHstApp = this;
                // The return value is discarded; the call is made to bind the main view to its
                // view model and place it in HostVM.
                var _ = this.GetHostPanelView<MainView, MainVM>();

            }
            catch (Exception ex)
            {
                _logSrv.ERR(ex.Message ?? "", false);
                HostApp.MsgErr(ex.Message ?? "");
                return Result.Failed;
            }
            return Result.Succeeded;
        }

      
        /// <summary>
        /// Keeps the window wrapper and event hub in static properties so OnShutdown and other code
        /// can reach them later.
        /// </summary>
        private void InitApp(UIControlledApplication a)
        {
            HostApp.RvtMainWindow = new RvtWindow(a.MainWindowHandle);
            HostApp.RvtAppEvents = new RvtEvents(a);
            HostApp.RvtAppEvents.On();

            ShowHideMainAppPanelCmd.ExecuteByUIControlledApplication(a, "TElvaDex");
        }

        /// <summary>
        /// Creates the tab, then two panels, then one button in the first panel and three in the
        /// second, each tied to a command type and an icon from the image folder.
        /// </summary>
        private void InitRibbon(UIControlledApplication a)
        {

            HostApp.RvtRibbon = new Ribbon(a);
            HostApp.RvtRibbon.InitRibbon("TElvaDex");

            var rpMainPanel = HostApp.RvtRibbon.InitRibbonPanel("TElvaDex", "Базовая\nнастройка");
            var rpProj = HostApp.RvtRibbon.InitRibbonPanel("TElvaDex", "Работа с\nпроектом");

            // The same icon file path is passed as the last argument to every button below.
            var iimgPath = System.IO.Path.Combine(AssemblyDirectory, "icon_tdekel.png");
  
            // Both dimensions are 24, so each icon is requested at 24 by 24; the string id must
            // stay unique within the panel.
            HostApp.RvtRibbon.AddTopCmdPushButton(rpMainPanel, $@"spbActDckApp"  , RibbonPushButtonHelper.NormalizeButtonCmdText("Показать/Скрыть \n панель TElvaDex") , typeof(ShowHideMainAppPanelCmd), BitmapHelper.GetBitmapImage("icon_tdekel.png", HostApp.AppPath, HostApp._img_dir), 24d, 24d, $@"Показать | Скрыть Панель TDEKEL", iimgPath);


            HostApp.RvtRibbon.AddTopCmdPushButton(rpProj, $@"spbImpProjElm", RibbonPushButtonHelper.NormalizeButtonCmdText("Импорт\nкаталога")  , typeof(ImportProjElementsCmd), BitmapHelper.GetBitmapImage("imp_main_proj.png", HostApp.AppPath, HostApp._img_dir), 24d, 24d, $@"Импортировать из проекта", iimgPath);
            HostApp.RvtRibbon.AddTopCmdPushButton(rpProj, $@"spbExpProjElm", RibbonPushButtonHelper.NormalizeButtonCmdText("Экспорт\nкаталога")  , typeof(ExportProjElementsCmd), BitmapHelper.GetBitmapImage("export_main_proj.png", HostApp.AppPath, HostApp._img_dir), 24d, 24d, $@"Экспортировать в проект", iimgPath);
            HostApp.RvtRibbon.AddTopCmdPushButton(rpProj, $@"spbLoadRules"   , RibbonPushButtonHelper.NormalizeButtonCmdText("Загрузка индекса\nслучаев"), typeof(UpdateCatalogCmd), BitmapHelper.GetBitmapImage("load_rules.png", HostApp.AppPath, HostApp._img_dir), 24d, 24d, $@"Загрузить индекс случаев для каталога", iimgPath);

        }

        /// <summary>
        /// Uses GetRequiredService, so an unregistered type throws rather than returning null.
        /// </summary>
        public T GetService<T>()
        {
            var rtn = HostApp.Services.GetRequiredService<T>();
            return rtn;
        }

        public object GetService(Type serviceType)
        {
            return HostApp.Services.GetRequiredService(serviceType);
        }

        private void InitRegistratorServicies()
        {
            HostApp.Services = RegisterServicies();
        }

        /// <summary>
        /// Registers every service, view and view model as a singleton, so each resolution of a
        /// type returns the same instance for the whole Revit session.
        /// </summary>
        private IServiceProvider RegisterServicies()
        {
           

            ServiceCollection srvc = new ServiceCollection();

            srvc.AddSingleton<ILogSrv, LogSrv>();
            srvc.AddSingleton<IRvtDlgSrv, RvtDlgSrv>();
   
            srvc.AddSingleton<IJsonSrv , JsonSrv>();
            srvc.AddSingleton<IXlsxSrv, XlsxSrv>();
            srvc.AddSingleton<IAppSettingsSrv, AppSettingsSrv>();
            srvc.AddSingleton<IEncryptionSrv, EncryptionSrv>();
            srvc.AddSingleton<IDataProvider, DataProvider>();
            srvc.AddSingleton<IFileSrv, FileSrv>();
            srvc.AddSingleton<ICatalogSrv, CatalogSrv>();  
            srvc.AddSingleton<ICatalogCalculationSrv, CatalogCalculationSrv>();
            srvc.AddSingleton<ICalcMapinRulesSrv, CalcMapinRulesSrv>();
            srvc.AddSingleton<IWebServiceSrv, WebServiceSrv>();

            // Registers existing instances rather than types, so later changes to the static
            // properties are not seen by the container.
            srvc.AddSingleton<HostVM>(HostApp.HostVM);
            srvc.AddSingleton<HostView>(HostApp.HostView);

            srvc.AddSingleton<MainVM, MainVM>();
            srvc.AddSingleton<MainView, MainView>();

            srvc.AddSingleton<CatalogBrowserTreeVM, CatalogBrowserTreeVM>();
            srvc.AddSingleton<CatalogBrowserTreeView, CatalogBrowserTreeView>();

            srvc.AddSingleton<SelectedCatalogItemsVM, SelectedCatalogItemsVM>();
            srvc.AddSingleton<SelectedCatalogItemsView, SelectedCatalogItemsView>();

            srvc.AddSingleton<RvtParametersMaping,         RvtParametersMaping>();
            srvc.AddSingleton<RvtParametersMapingVM,       RvtParametersMapingVM>();

            srvc.AddSingleton<MainDescriptionView,         MainDescriptionView>();
            srvc.AddSingleton<MainDescriptionVM,           MainDescriptionVM>();

            srvc.AddSingleton<CalculateItemsView,          CalculateItemsView>();
            srvc.AddSingleton<CalculateItemsVM,            CalculateItemsVM>();


            srvc.AddSingleton<CorrectCatIdView,            CorrectCatIdView>();
            srvc.AddSingleton<CorrectCatIdVM,              CorrectCatIdVM>();

            srvc.AddSingleton<ILicenseIssueSrv, LicenseIssueSrv>();


            // The provider is built once; anything registered after this point would need a new
            // provider.
            return srvc.BuildServiceProvider();
        }

        /// <summary>
        /// Requires T to resolve to a BaseView and U to a BaseVM, otherwise it throws with the
        /// offending type name, so a wrong pairing fails at startup.
        /// </summary>
        private T GetHostPanelView<T, U>()
        {
            if (!(this.GetService<T>() is BaseView oView))
                throw new Exception(typeof(T).ToString() + "");

            if (!(this.GetService<U>() is BaseVM oVM))
                throw new Exception(typeof(U).ToString() + "");

            oView.DataContext = oVM;

            // Because HostVM is a singleton, setting MainPanelView here makes the bound view
            // available to everything that resolves HostVM.
            var ottt = this.GetService<HostVM>();
            ottt.MainPanelView = oView;
           
            // Casts the view back to T; since the object already is a T, the conversion returns it
            // unchanged.
            return (T)Convert.ChangeType(oView, (typeof(T)));
        }
        public string GetCurrentDir()
        {
            return HostApp.CURR_DIR;
        }

        public string GetAppPath()
        {
            return HostApp.AppPath;
        }

        /// <summary>
        /// Turns the executing assembly's Location into a Uri and unescapes its path, so characters
        /// escaped by Uri, such as spaces shown as %20, come back as written before the folder is
        /// taken.
        /// </summary>
        public static string AssemblyDirectory
        {
            get
            {
                string codeBase = System.Reflection.Assembly.GetExecutingAssembly().Location;
                UriBuilder uri = new UriBuilder(new Uri(codeBase));
                string path = Uri.UnescapeDataString(uri.Path);
                   return System.IO.Path.GetDirectoryName(path);
            }
        }

        /// <summary>
        /// Shows a modal Revit task dialog with an error icon and a single Ok button; the result is
        /// read but not used.
        /// </summary>
        public static void MsgErr(string msg)
        {
            string sMsgErrPanelAppId = @"tx567907032780467800";
            TaskDialog mainDialog = new TaskDialog("TElvaDex");
            mainDialog.TitleAutoPrefix = false;
            mainDialog.MainIcon = TaskDialogIcon.TaskDialogIconError;
            // A fixed Id lets Revit tell this dialog apart from others.
            mainDialog.Id = sMsgErrPanelAppId;
            mainDialog.MainInstruction = "Ошибка выполнения программы";

            mainDialog.MainContent = msg;
            TaskDialogCommonButtons buttons = TaskDialogCommonButtons.Ok;
            mainDialog.CommonButtons = buttons;
            TaskDialogResult tResult = mainDialog.Show();

        }
    }

    /// <summary>
    /// Sends text to an external messenger assembly that is located at run time rather than
    /// referenced.
    /// </summary>
    public static class MsgHelper
    {
        /// <summary>
        /// Every failure, whether a missing file, type or method, is caught and logged with the
        /// attempted path, so callers never see an exception from here.
        /// </summary>
        public static void SendClientMsg(string msg)
        {
            var sPath = "";
            try
            {
                
                sPath = GetTmessengerPath("7");

                // Loads the assembly from the resolved path, finds TMessenger.MsgHelper, and
                // invokes its static SendMsg(string) with the message.
                System.Reflection.Assembly assembly = System.Reflection.Assembly.LoadFrom(sPath);
                // GETTING THE CLASS
                Type type = assembly.GetType("TMessenger.MsgHelper");
                // GETTING THE METHOD
                System.Reflection.MethodInfo method = type.GetMethod("SendMsg", new Type[] { typeof(string) });
                // INVOKING THE METHOD
                method.Invoke(null, new object[] { msg });
            }
            catch (Exception)
            {
                LogSrv.App.ERR("dll оболочка TMessenger не найдена по пути : " + sPath, false);
            }
        }
        /// <summary>
        /// The config line names a folder, and the messenger is expected in a _dll folder beside
        /// it; for a line D:\App\bin the result is D:\App\_dll\TMessenger.dll.
        /// </summary>
        public static string GetTmessengerPath(string version)
        {
            var rtn = ReadCurrentMsgPath(version);

            DirectoryInfo dirInfo = new DirectoryInfo(rtn);
            var dirMessanger = string.Empty;
            
            // An empty path from ReadCurrentMsgPath makes DirectoryInfo throw before this line,
            // and SendClientMsg catches that.
            dirMessanger = System.IO.Path.Combine(dirInfo.Parent.FullName, @"_dll", @"TMessenger.dll");
            return dirMessanger;
        }

        /// <summary>
        /// Reads the per-version config file under the Revit add-ins folder and accepts it only
        /// when it holds exactly one line.
        /// </summary>
        private static string ReadCurrentMsgPath(string version)
        {
            var rtn = string.Empty;
            
            var sCurrentMsgPath = @"C:\ProgramData\Autodesk\Revit\Addins\" + version + @"\TCADCATDEKEL\_cfg\current_msg.txt";

            var lsPathBuffer = ReadFileLines(sCurrentMsgPath);
            
            // Zero or several lines give an empty string, and the file is then treated as
            // unusable.
            if (lsPathBuffer.Count == 1)
            {
                var sPath = lsPathBuffer[0];
                rtn = sPath;
            }
            return rtn;
        }

        /// <summary>
        /// Reads the file as UTF-8; a missing file throws and the exception reaches the caller.
        /// </summary>
        private static List<string> ReadFileLines(string sFile)
        {
            var rtn = new List<string>();
            
            var lines = System.IO.File.ReadAllLines(sFile, Encoding.UTF8);
            rtn = lines.ToList();
            return rtn;
        }
    }
    
    /// <summary>
    /// Static wrappers around Protection for the licence check, registration form and unlock.
    /// </summary>
    internal class Protect
    {
        /// <summary>
        /// Sends the caller's message first, then returns the licence result; when the licence is
        /// inactive it also sends a warning and opens the licence issue view.
        /// </summary>
        internal static bool CheckLicense(string mmsg)
        {
            var rtn = false;
            
            MsgHelper.SendClientMsg(mmsg);
            var bIsLic = Protection.GetLicense();

            if (bIsLic)
                rtn = true;
            else
            {
                MsgHelper.SendClientMsg("Лицензия не активна! Активируйте лицензию.");
                // Resolves through IHstApp, so this works only after OnStartup has set it.
                HostApp.IHstApp.GetService<ILicenseIssueSrv>().ShowLicenseIssueView($@"По не известным причинам лицензия не активна.", "Активируйте лицензию нажав на кнопку ниже.");

            }
            return rtn;

        }

        internal static bool ShowRegistration()
        {
            return Protection.ShowRegistrationForm();
        }

        /// <summary>
        /// The check before each Revit request: the licence alone, without messages or views.
        /// </summary>
        internal static bool CheckSM()
        {
            return Protection.GetLicense();
        }

        /// <summary>
        /// Does the same as ShowRegistration and returns that form's result.
        /// </summary>
        internal static bool Unlock()
        {
            return ShowRegistration();
        }
    }
}

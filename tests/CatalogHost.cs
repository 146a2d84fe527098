using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Autodesk.Revit.UI;
using Microsoft.Extensions.DependencyInjection;
using RENTERIX;
using RENTERIX.DL;
using RENTERIX.PL.ViewModels;
using RENTERIX.RVT;
using RENTERIX.SL;
using TCADCATCOM.DL.Models;
using TCADCATCOM.SL;

namespace Tests
{
    /// <summary>
    /// HostApp with the catalog manager's services (as RegisterServicies adds them, less the WPF
    /// views), working in a temporary add-in folder. Dialogs answer from <see cref="Dlg"/>.
    /// </summary>
    internal sealed class CatalogHost : IDisposable
    {
        public readonly string Dir = Directory.CreateTempSubdirectory("renterix").FullName;
        public readonly TestDlgSrv Dlg = new TestDlgSrv();
        public IServiceProvider Services;

        public CatalogHost(UIApplication uiapp, Action<CatalogHost> prepare = null)
        {
            Directory.CreateDirectory(Path.Combine(Dir, "catalogs"));
            HostApp.IHstApp = new HostApp();
            HostApp.CURR_DIR = Dir;
            prepare?.Invoke(this);
            var handler = new RvtRequestHandler();
            // HostVM's constructor takes a WPF Dispatcher, which can't load here: the object is
            // made without it and given its RvtDataProvider as the constructor would.
            HostApp.HostVM = (HostVM)RuntimeHelpers.GetUninitializedObject(typeof(HostVM));
            typeof(HostVM).GetField("<RvtDataProvider>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(HostApp.HostVM, new RvtDataProvider(ExternalEvent.Create(handler), handler) { RvtUIApp = uiapp });
            var srvc = new ServiceCollection();
            srvc.AddSingleton<ILogSrv, LogSrv>();
            srvc.AddSingleton<IRvtDlgSrv>(Dlg);
            srvc.AddSingleton<IJsonSrv, JsonSrv>();
            srvc.AddSingleton<IXlsxSrv, XlsxSrv>();
            srvc.AddSingleton<IAppSettingsSrv, AppSettingsSrv>();
            srvc.AddSingleton<IEncryptionSrv, EncryptionSrv>();
            srvc.AddSingleton<IDataProvider, DataProvider>();
            srvc.AddSingleton<IFileSrv, FileSrv>();
            srvc.AddSingleton<ICatalogSrv, CatalogSrv>();
            srvc.AddSingleton<ICatalogCalculationSrv, CatalogCalculationSrv>();
            srvc.AddSingleton<ICalcMapinRulesSrv, CalcMapinRulesSrv>();
            srvc.AddSingleton<IWebServiceSrv, WebServiceSrv>();
            srvc.AddSingleton<HostVM>(HostApp.HostVM);
            srvc.AddSingleton<MainVM, MainVM>();
            Services = srvc.BuildServiceProvider();
            typeof(HostApp).GetProperty(nameof(HostApp.Services)).SetValue(null, Services);
        }

        public T Get<T>() => HostApp.IHstApp.GetService<T>();

        /// <summary>Writes the settings file AppSettingsSrv reads, with the catalogs folder.</summary>
        public void WriteSettings(string activeCatalogUid)
        {
            var settings = new AppSettings { CatalogsRootPath = Path.Combine(Dir, "catalogs") };
            settings.ActiveCatalog.Uid = activeCatalogUid;
            Directory.CreateDirectory(Path.Combine(Dir, "settings"));
            new JsonSrv().Write(settings, Path.Combine(Dir, "settings", "app_settings.json"));
        }

        /// <summary>Writes an encrypted catalog file into the catalogs folder.</summary>
        public string WriteCatalog(Catalog catalog)
        {
            string path = Path.Combine(Dir, "catalogs", catalog.CatalogInfo.Name + ".cat.json");
            new JsonSrv().WriteEncryptedCat(new EncryptionSrv(), catalog, path);
            return path;
        }

        public void Dispose()
        {
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }

    internal sealed class TestDlgSrv : IRvtDlgSrv
    {
        public readonly List<string> Messages = new List<string>();
        /// <summary>The paths the file dialogs answer, one per dialog; none left is a cancel.</summary>
        public readonly Queue<string> Paths = new Queue<string>();
        public bool Yes = true;

        private string Next() => Paths.Count > 0 ? Paths.Dequeue() : string.Empty;
        public void Info(string msg, string title = "") => Messages.Add(msg);
        public void Warning(string msg, string title = "") => Messages.Add(msg);
        public void Error(string msg, string title = "") => Messages.Add(msg);
        public bool QuestionYesNo(string msg, string title = "") { Messages.Add(msg); return Yes; }
        public string SaveFileDialogShow(string titleOrFilter, string dirOrExtension, string fileName) => Next();
        public bool SelectFileDialog(out string filePath, string titleOrFilter, string filterOrExtension) { filePath = Next(); return filePath != string.Empty; }
        public string SelectFolder(string initialDirectory) => Next();
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.DependencyInjection;
using RENTERIX;
using RENTERIX.DL;
using RENTERIX.PL.ViewModels;
using RENTERIX.SL;
using TCADCATCOM.DL.Models;
using TCADCATCOM.SL;
using WebStub;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The jobs that download from a web server, against stubs/DataServer serving its www folder
    /// on 127.0.0.1.
    /// </summary>
    [Collection("HostApp")]
    public class DataServerJobTests : IDisposable
    {
        private const string CatUid = "5d2c7f0a-3b1e-4c8d-9a6f-2e4b8c1d7f30";

        private readonly string _dir = Directory.CreateTempSubdirectory("catweb").FullName;
        private readonly DataServer _server = new DataServer();
        private readonly Dialogs _dlg = new Dialogs();

        public void Dispose()
        {
            _server.Stop();
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// The add-in's folder as shipped (settings, units, one catalog), its settings pointing the
        /// web service at <paramref name="webUrl"/>, and the services HostApp registers for the
        /// catalog jobs (the dialogs answered by the test).
        /// </summary>
        private string StartCatalogManager(string webUrl)
        {
            string bin = AppContext.BaseDirectory;
            string catalogs = Directory.CreateDirectory(Path.Combine(_dir, "CATALOGS")).FullName;
            File.Copy(Path.Combine(bin, "CalcProp.json"), Path.Combine(_dir, "CalcProp.json"));
            File.Copy(Path.Combine(bin, "CATALOGS", "works.cat.json"), Path.Combine(catalogs, "works.cat.json"));
            var settings = JsonSrv.App.Read<AppSettings>(Path.Combine(bin, "settings", "app_settings.json"));
            settings.CatalogsRootPath = catalogs;
            settings.WebServiceUrl = webUrl;
            Directory.CreateDirectory(Path.Combine(_dir, "settings"));
            JsonSrv.App.Write(settings, Path.Combine(_dir, "settings", "app_settings.json"));

            var srvc = new ServiceCollection();
            srvc.AddSingleton<ILogSrv, LogSrv>();
            srvc.AddSingleton<IRvtDlgSrv>(_dlg);
            srvc.AddSingleton<IJsonSrv, JsonSrv>();
            srvc.AddSingleton<IAppSettingsSrv, AppSettingsSrv>();
            srvc.AddSingleton<IEncryptionSrv, EncryptionSrv>();
            srvc.AddSingleton<IDataProvider, DataProvider>();
            srvc.AddSingleton<ICatalogSrv, CatalogSrv>();
            srvc.AddSingleton<IWebServiceSrv, WebServiceSrv>();
            srvc.AddSingleton<MainVM, MainVM>();
            HostApp.IHstApp = new Host(srvc.BuildServiceProvider(), _dir);
            HostApp.IHstApp.GetService<MainVM>();
            return Path.Combine(catalogs, "works.cat.json");
        }

        private static Catalog ReadCatalog(string path) =>
            JsonSrv.App.ReadEncryptedCat<Catalog>(EncryptionSrv.Instance, path);

        [Fact]
        public void CatalogIsUpdatedFromTheWebService()
        {
            string url = _server.Start(Path.Combine(AppContext.BaseDirectory, "www"));
            string path = StartCatalogManager(url);

            Assert.True(HostApp.IHstApp.GetService<IDataProvider>().UpdataCatalogByWeb());

            var cat = ReadCatalog(path);
            Assert.Equal(CatUid, cat.CatalogInfo.Uid);
            Assert.Equal("1.1", cat.CatalogInfo.Version);
            Assert.Contains(cat.Data[1].Children, x => x.ItemId == "02.003");
            Assert.Contains("1.1", Assert.Single(_dlg.Questions));
            Assert.Single(Directory.GetFiles(Path.Combine(Path.GetDirectoryName(path), "backup")));
        }

        [Fact]
        public void CatalogStaysWhenTheWebServiceFails()
        {
            string url = _server.Start(Directory.CreateDirectory(Path.Combine(_dir, "empty")).FullName);
            string path = StartCatalogManager(url);

            Assert.False(HostApp.IHstApp.GetService<IDataProvider>().UpdataCatalogByWeb());

            Assert.Equal("1.0", ReadCatalog(path).CatalogInfo.Version);
            Assert.Empty(_dlg.Questions);
            Assert.Single(_dlg.Warnings);
        }

        private class Host : IHostApp
        {
            private readonly IServiceProvider _services;
            private readonly string _dir;
            public Host(IServiceProvider services, string dir) { _services = services; _dir = dir; }
            public T GetService<T>() => _services.GetRequiredService<T>();
            public object GetService(Type serviceType) => _services.GetRequiredService(serviceType);
            public string GetCurrentDir() => _dir;
        }

        /// <summary>The user: answers Yes, and keeps what was shown.</summary>
        private class Dialogs : IRvtDlgSrv
        {
            public List<string> Questions = new List<string>();
            public List<string> Warnings = new List<string>();
            public List<string> Errors = new List<string>();
            public void Info(string msg, string title = "") { }
            public void Warning(string msg, string title = "") => Warnings.Add(msg);
            public void Error(string msg, string title = "") => Errors.Add(msg);
            public bool QuestionYesNo(string msg, string title = "") { Questions.Add(msg); return true; }
            public string SaveFileDialogShow(string titleOrFilter, string dirOrExtension, string fileName) => string.Empty;
            public bool SelectFileDialog(out string filePath, string titleOrFilter, string filterOrExtension) { filePath = string.Empty; return false; }
            public string SelectFolder(string initialDirectory) => string.Empty;
        }
    }
}

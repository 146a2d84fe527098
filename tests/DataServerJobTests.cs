/*
 * Runs the download jobs against a DataServer stub on the local machine, which serves a folder
 * given to Start and returns its URL. The catalog tests start a catalog manager from its shipped
 * files and point its web service setting at that URL before the main view model is resolved. They
 * then check the catalog on disk, the dialog messages and the backup folder. The municipal data
 * tests use MuniDataService against the folder set in SD. That data server is the one AreaServices
 * starts when the assembly loads.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using FENLARIA;
using FENLARIA.DL.LocalStorageServices;
using RENTERIX.DL;
using RENTERIX.PL.ViewModels;
using TCADCATCOM.DL.Models;
using TCADCATCOM.SL;
using WebStub;
using Xunit;

// The add-ins' services (RENTERIX.HostApp's, Ioc.Default), the catalogs CatalogSrv holds and
// SD.GITHUB_DATA_FOLDER_URL are static: the test classes that set them must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The jobs that download from a web server, against stubs/DataServer on 127.0.0.1: the
    /// catalog web service (its www folder) and the municipal data folder (www/muni).
    /// </summary>
    public class DataServerJobTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own server, which
        /// Dispose stops.
        /// </summary>
        private readonly DataServer _server = new DataServer();

        public void Dispose() => _server.Stop();

        /// <summary>
        /// The catalog manager in an add-in folder as shipped (settings, units, one catalog), its
        /// settings pointing the web service at <paramref name="webUrl"/>.
        /// </summary>
        private static CatalogHost StartCatalogManager(string webUrl)
        {
            // The callback copies the shipped add-in files into the host folder, then rewrites the
            // web service URL in app_settings.json.
            var host = new CatalogHost(new UIApplication(new Application()), h =>
            {
                h.CopyShipped();
                string path = Path.Combine(h.Dir, "settings", "app_settings.json");
                var settings = JsonSrv.App.Read<AppSettings>(path);
                settings.WebServiceUrl = webUrl;
                JsonSrv.App.Write(settings, path);
            });
            host.Get<MainVM>();
            return host;
        }

        private static Catalog ReadCatalog(CatalogHost host) =>
            host.Get<IJsonSrv>().ReadEncryptedCat<Catalog>(host.Get<IEncryptionSrv>(), Path.Combine(host.Dir, "catalogs", "Example.cat.json"));

        [Fact]
        public void CatalogIsUpdatedFromTheWebService()
        {
            // The www folder under the test output holds a catalog for the same uid with version
            // 1.1.
            using var host = StartCatalogManager(_server.Start(Path.Combine(AppContext.BaseDirectory, "www")));

            Assert.True(host.Get<IDataProvider>().UpdataCatalogByWeb());

            var cat = ReadCatalog(host);
            Assert.Equal("5d0c7a43-2f0e-4b8e-9a55-0c3a9f1e7b21", cat.CatalogInfo.Uid);
            Assert.Equal("1.1", cat.CatalogInfo.Version);
            Assert.Contains(cat.Data[1].Children, x => x.ItemId == "20-200");
            Assert.Contains(host.Dlg.Messages, m => m.Contains("V: 1.1"));
            // One successful update leaves exactly one backup of the previous catalog.
            Assert.Single(Directory.GetFiles(Path.Combine(host.Dir, "catalogs", "backup")));
        }

        [Fact]
        public void CatalogStaysWhenTheWebServiceFails()
        {
            // An empty folder gives the server nothing to serve, so the update must fail.
            string empty = Directory.CreateTempSubdirectory("www").FullName;
            using var host = StartCatalogManager(_server.Start(empty));

            Assert.False(host.Get<IDataProvider>().UpdataCatalogByWeb());

            // On failure the shipped version 1.0 stays on disk and exactly one message is shown.
            Assert.Equal("1.0", ReadCatalog(host).CatalogInfo.Version);
            Assert.Equal("Обновление каталога не выполнено.", Assert.Single(host.Dlg.Messages));
            Directory.Delete(empty);
        }

        [Fact]
        public async Task MunicipalDataMissingFromTheLocalListComesDownAndIsListed()
        {
            var json = new FENLARIA.SL.JsonSrv();
            var service = new MuniDataService(json);
            // The first call fills the local data folder and metadata. The Tel Aviv file is then
            // removed both from the metadata list and from disk, so the next call has to download
            // it again and add it back to the list.
            await service.GetActualMuniData(FENLARIA.PL.Models.MUNI_TYPE.COMMON);
            string meta = Path.Combine(SD.APP_DATA_FOLDER_PATH, "metadata.aarea");
            var local = json.ReadDecr<MuniMetaData>(meta);
            local.Data.RemoveAll(x => x.Name == "tlv-data.aarea");
            json.WriteEnc(local, meta);
            File.Delete(Path.Combine(SD.APP_DATA_FOLDER_PATH, "tlv-data.aarea"));

            Assert.NotNull(await service.GetActualMuniData(FENLARIA.PL.Models.MUNI_TYPE.TEL_AVIV));
            Assert.Contains(json.ReadDecr<MuniMetaData>(meta).Data, x => x.Name == "tlv-data.aarea");
        }

        [Fact]
        public async Task BlocksTheExportInsertsComeDownOneAfterAnother()
        {
            // The three blocks and the metadata file are deleted first, so that each block has to
            // be downloaded.
            var blocks = new[] { SD.JERUSALEM_PROJECT_BLOCK_NAME, SD.JERUSALEM_FLOOR_BLOCK_NAME, SD.JERUSALEM_AREA_BLOCK_NAME };
            foreach (var name in blocks.Append("metadata.aarea"))
                if (File.Exists(Path.Combine(SD.APP_DATA_FOLDER_PATH, name)))
                    File.Delete(Path.Combine(SD.APP_DATA_FOLDER_PATH, name));
            var service = new MuniDataService(new FENLARIA.SL.JsonSrv());

            // Each block is awaited before the next one is requested, and its bytes must match the
            // file the server holds.
            foreach (var block in blocks)
                Assert.Equal(File.ReadAllBytes(Path.Combine(AreaServices.MuniDataFolder, block)), File.ReadAllBytes(await service.GetActualMuniBlockPath(block)));
        }
    }
}

using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RENTERIX.DL;
using RENTERIX.PL.ViewModels;
using RENTERIX.RVT;
using TCADCATCOM.PL.Models;
using TCADCATCOM.SL;
using TCADCATCOM.DL.Models.CalcSettings;
using TCADCATCOM.Utils;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The catalog manager (RENTERIX) over the Revit stand-in: a document with one wall type and
    /// one wall, active in a UI session.
    /// </summary>
    public class CatalogTests
    {
        private const string CatUid = "0f3b1f4e-8c1a-4a55-9d2b-6d1f0c1e2a77";

        private readonly UIApplication _uiapp;
        private readonly Document _doc;
        private readonly FamilyInstance _inst;
        private readonly FamilySymbol _type;

        public CatalogTests()
        {
            var app = new Application();
            _uiapp = new UIApplication(app);
            _doc = app.NewProjectDocument(UnitSystem.Metric);
            using (var t = new Transaction(_doc, "model"))
            {
                t.Start();
                _doc.ActiveView = new ViewPlan(_doc) { Name = "Level 1" };
                var family = new Family(_doc) { Name = "Wall", FamilyCategory = Category.GetCategory(_doc, BuiltInCategory.OST_Walls) };
                _type = new FamilySymbol(_doc, family) { Name = "Basic 200" };
                _inst = new FamilyInstance(_doc, _type);
                t.Commit();
            }
            _uiapp.ActiveUIDocument = new UIDocument(_doc);
        }

        /// <summary>Stores one catalog entry on the type and one on the instance.</summary>
        private void StoreEntries()
        {
            var handler = new RvtRequestHandler { ActiveDataObjectArgs = new List<object> { CatUid, "A-100", new List<long> { _inst.Id.Value }, RvtCmdType.Type } };
            RvtReqestCmds.Instance.AddCatalogDataById(_uiapp, handler);
            handler.ActiveDataObjectArgs = new List<object> { CatUid, "B-200", new List<long> { _inst.Id.Value }, RvtCmdType.Instance };
            RvtReqestCmds.Instance.AddCatalogDataById(_uiapp, handler);
        }

        private CatalogHost Host(CatalogHost host)
        {
            host.WriteSettings(CatUid);
            host.Get<MainVM>().ActiveCatalogInfo = new CatalogInfoM { Uid = CatUid, Name = "Doors" };
            MainVM.CurDocument = new TCADCATCOM.DL.Models.ActiveViewDocument(_doc);
            return host;
        }

        private List<CatalogElement> Stored(Element e) =>
            CatalogElement.GetCatElmntColl(new RvtExtDataStore(CatUid).GetData(_doc, e, true));

        [Fact]
        public void RevitRequestIsRefusedWhileTheLicenceCheckRefuses()
        {
            var handler = new RvtRequestHandler();
            var provider = new RvtDataProvider(ExternalEvent.Create(handler), handler);

            provider.UpdateCatalogDataById(CatUid, "A-100", new List<long> { _inst.Id.Value }, RvtCmdType.Instance);

            // The handler returned before taking the request: it is still pending and nothing was written.
            Assert.Equal(RvtRequestActionId.ADD_CATALOG_DATA_BY_ID, handler.Request.Take());
            Assert.Empty(Stored(_inst));
        }

        [Fact]
        public void CatalogItemIsAssignedToTheSelectionOnItsTypeOnce()
        {
            var handler = new RvtRequestHandler
            {
                ActiveDataObjectArgs = new List<object> { CatUid, "A-100", new List<long> { _inst.Id.Value, _inst.Id.Value }, RvtCmdType.Type }
            };

            RvtReqestCmds.Instance.AddCatalogDataById(_uiapp, handler);
            RvtReqestCmds.Instance.AddCatalogDataById(_uiapp, handler);

            var onType = Assert.Single(Stored(_type));
            Assert.Equal("A-100", onType.CatalogElementId);
            Assert.Empty(Stored(_inst));
        }
    
        [Fact]
        public void MappingSettingsAreExportedRemovedAndImportedAgain()
        {
            StoreEntries();
            using var host = Host(new CatalogHost(_uiapp));
            var rcm = Path.Combine(host.Dir, "doors.rcm");
            host.Dlg.Paths.Enqueue(rcm);

            host.Get<IDataProvider>().ExportRvtMap();
            var rules = host.Get<IJsonSrv>().ReadEncryptedCat<MappingRules>(host.Get<IEncryptionSrv>(), rcm);
            Assert.Equal(2, rules.RuleElements.Count);

            var handler = new RvtRequestHandler { ActiveDataObjectArgs = new List<object> { new List<Element> { _inst }, CatUid } };
            RvtReqestCmds.Instance.RemoveCatDataCommand(_uiapp, handler);
            Assert.Empty(Stored(_type));
            Assert.Empty(Stored(_inst));

            handler.ActiveDataObjectArgs = new List<object> { rules, new List<object> { _inst }, CatUid };
            RvtReqestCmds.Instance.ImportCatDataCommand(_uiapp, handler);
            Assert.Equal("A-100", Assert.Single(Stored(_type)).CatalogElementId);
            Assert.Equal("B-200", Assert.Single(Stored(_inst)).CatalogElementId);
        }

        [Fact]
        public void DefinedAndNotDefinedElementsAreShown()
        {
            FamilyInstance bare;
            using (var t = new Transaction(_doc, "model")) { t.Start(); bare = new FamilyInstance(_doc, _type); t.Commit(); }
            var handler = new RvtRequestHandler { ActiveDataObjectArgs = new List<object> { CatUid, "B-200", new List<long> { _inst.Id.Value }, RvtCmdType.Instance } };
            RvtReqestCmds.Instance.AddCatalogDataById(_uiapp, handler);
            using var host = Host(new CatalogHost(_uiapp));
            var selection = _uiapp.ActiveUIDocument.Selection;

            host.Get<IDataProvider>().OnShowRevitItemsWithData();
            Assert.Equal(new[] { _inst.Id }, selection.GetElementIds());

            host.Get<IDataProvider>().OnShowRevitItemsWithoutData();
            Assert.Equal(new[] { bare.Id }, selection.GetElementIds());
        }
    
        [Fact]
        public void XlsxCatalogIsConvertedToEncryptedJsonAndBack()
        {
            using var host = new CatalogHost(_uiapp, h =>
            {
                var catalog = new TCADCATCOM.DL.Models.Catalog();
                catalog.CatalogInfo.Uid = CatUid;
                catalog.CatalogInfo.Name = "Doors";
                h.WriteCatalog(catalog);
            });
            Host(host);
            string catPath = Path.Combine(host.Dir, "catalogs", "Doors.cat.json");
            string xlsx = Path.Combine(host.Dir, "doors.xlsx");
            var wb = new NPOI.XSSF.UserModel.XSSFWorkbook();
            var sheet = wb.CreateSheet("Catalog");
            string[][] rows = { new[] { "Id", "Description", "Unit", "Qty", "Price", "Category" }, new[] { "A-100", "Door leaf", "pcs", "1", "120.5", "Doors" } };
            for (int r = 0; r < rows.Length; r++)
            {
                var row = sheet.CreateRow(r);
                for (int c = 0; c < rows[r].Length; c++) row.CreateCell(c).SetCellValue(rows[r][c]);
            }
            using (var fs = File.Create(xlsx)) wb.Write(fs);

            host.Dlg.Paths.Enqueue(xlsx);
            host.Get<IDataProvider>().CatConvertFromXlsxToJson(false);
            var converted = host.Get<IJsonSrv>().ReadEncryptedCat<TCADCATCOM.DL.Models.Catalog>(host.Get<IEncryptionSrv>(), catPath);
            var item = converted.Data.SelectMany(x => x.Children.Prepend(x)).Single(x => x.ItemId == "A-100");
            Assert.Equal(120.5, item.Price);

            string json = Path.Combine(host.Dir, "doors.txt"), back = Path.Combine(host.Dir, "back.cat.json");
            host.Dlg.Paths.Enqueue(catPath);
            host.Dlg.Paths.Enqueue(json);
            host.Get<MainVM>().CatDecryptToJsonCmd.Execute(null);
            Assert.Contains("Door leaf", File.ReadAllText(json));
            host.Dlg.Paths.Enqueue(json);
            host.Dlg.Paths.Enqueue(back);
            host.Get<MainVM>().CatEncryptToTcatCmd.Execute(null);
            Assert.Equal(CatUid, host.Get<IJsonSrv>().ReadEncryptedCat<TCADCATCOM.DL.Models.Catalog>(host.Get<IEncryptionSrv>(), back).CatalogInfo.Uid);
        }

        [Fact]
        public void SettingsAreSavedAndReadBack()
        {
            using var host = Host(new CatalogHost(_uiapp));
            var dataProvider = host.Get<IDataProvider>();
            var settings = host.Get<MainVM>().AppSettings;
            settings.BrowserFontSize = 17;

            Assert.True(dataProvider.AppSettingsWrite(settings));
            Assert.Equal(17, dataProvider.AppSettingsRead().BrowserFontSize);
        }

        [Fact]
        public void MissingCatalogFileIsRefusedWithTheCodesMessage()
        {
            using var host = Host(new CatalogHost(_uiapp));
            host.Dlg.Paths.Enqueue(Path.Combine(host.Dir, "missing.cat.json"));

            host.Get<MainVM>().CatDecryptToJsonCmd.Execute(null);

            Assert.StartsWith("مشکل در رمزگشایی و تبدیل کاتالوگ", host.Dlg.Messages.Last());
        }
    }
}

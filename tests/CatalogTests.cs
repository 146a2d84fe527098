/*
 * Drives the catalog add-in's Revit request commands, data provider and view models against a
 * project document made here, with one wall family, type and instance, active in a UI session.
 * Catalog entries are written through RvtReqestCmds with a handler's argument list and read back
 * per element with Stored. CatalogHost builds a new service provider in its own temporary folder
 * and publishes it on HostApp's static members, and TestDlgSrv answers message boxes and file
 * dialogs from a queue. Because HostApp, HostVM and MainVM.CurDocument are static, a test builds
 * its host before asking for services, and Host sets the settings, active catalog and document
 * before any commands run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.Extensions.DependencyInjection;
using RENTERIX;
using RENTERIX.DL;
using RENTERIX.PL.ViewModels;
using RENTERIX.RVT;
using RENTERIX.SL;
using TCADCATCOM.DL.Models;
using TCADCATCOM.DL.Models.CalcSettings;
using TCADCATCOM.PL.Models;
using TCADCATCOM.SL;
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
        /// <summary>
        /// The catalog uid every test stores entries under and that Host makes the active catalog.
        /// </summary>
        private const string CatUid = "0f3b1f4e-8c1a-4a55-9d2b-6d1f0c1e2a77";
        /// <summary>The shipped example catalog.</summary>
        private const string ExampleUid = "5d0c7a43-2f0e-4b8e-9a55-0c3a9f1e7b21";

        private readonly UIApplication _uiapp;
        private readonly Document _doc;
        private readonly FamilyInstance _inst;
        private readonly FamilySymbol _type;

        /// <summary>
        /// The wall family, its type and its one instance are created in one transaction. The
        /// active view is set inside it, before the UI document is built.
        /// </summary>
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
            // Wrapping the document in a UIDocument makes its selection available to the commands
            // that read or set it.
            _uiapp.ActiveUIDocument = new UIDocument(_doc);
        }

        /// <summary>Stores one catalog entry on the type and one on the instance.</summary>
        private void StoreEntries()
        {
            // The arguments are, in order: catalog uid, item id, element id values, and where the
            // entry goes. With Type the entry ends up on the instance's type, as the test at 388
            // shows.
            var handler = new RvtRequestHandler { ActiveDataObjectArgs = new List<object> { CatUid, "A-100", new List<long> { _inst.Id.Value }, RvtCmdType.Type } };
            RvtReqestCmds.Instance.AddCatalogDataById(_uiapp, handler);
            // The same handler is reused with new arguments. An Instance entry stays on the
            // instance itself.
            handler.ActiveDataObjectArgs = new List<object> { CatUid, "B-200", new List<long> { _inst.Id.Value }, RvtCmdType.Instance };
            RvtReqestCmds.Instance.AddCatalogDataById(_uiapp, handler);
        }

        /// <summary>
        /// Writes the settings file with CatUid active, then sets the main view model's active
        /// catalog and the static current document. It returns the host it was given, so a test can
        /// wrap it in a using statement.
        /// </summary>
        private CatalogHost Host(CatalogHost host)
        {
            host.WriteSettings(CatUid);
            host.Get<MainVM>().ActiveCatalogInfo = new CatalogInfoM { Uid = CatUid, Name = "Doors" };
            MainVM.CurDocument = new TCADCATCOM.DL.Models.ActiveViewDocument(_doc);
            return host;
        }

        /// <summary>
        /// Reads the data stored under CatUid on one element and parses it into its catalog
        /// entries.
        /// </summary>
        private List<CatalogElement> Stored(Element e) =>
            CatalogElement.GetCatElmntColl(new RvtExtDataStore(CatUid).GetData(_doc, e, true));

        [Fact]
        public void RevitRequestIsRefusedWhileTheLicenceCheckRefuses()
        {
            // A handler with no arguments, because the request is expected never to be executed.
            var handler = new RvtRequestHandler();
            var provider = new RvtDataProvider(ExternalEvent.Create(handler), handler);

            provider.UpdateCatalogDataById(CatUid, "A-100", new List<long> { _inst.Id.Value }, RvtCmdType.Instance);

            // The handler returned before taking the request: it is still pending and nothing was written.
            Assert.Equal(RvtRequestActionId.ADD_CATALOG_DATA_BY_ID, handler.Request.Take());
            // Nothing was stored on the instance, confirming that the request did not run.
            Assert.Empty(Stored(_inst));
        }

        [Fact]
        public void CatalogItemIsAssignedToTheSelectionOnItsTypeOnce()
        {
            // The same element id is listed twice, and the command is run twice below. The type
            // still ends up with exactly one entry.
            var handler = new RvtRequestHandler
            {
                ActiveDataObjectArgs = new List<object> { CatUid, "A-100", new List<long> { _inst.Id.Value, _inst.Id.Value }, RvtCmdType.Type }
            };

            RvtReqestCmds.Instance.AddCatalogDataById(_uiapp, handler);
            RvtReqestCmds.Instance.AddCatalogDataById(_uiapp, handler);

            var onType = Assert.Single(Stored(_type));
            Assert.Equal("A-100", onType.CatalogElementId);
            // A Type request leaves no entry on the instance.
            Assert.Empty(Stored(_inst));
        }

        [Fact]
        public void SelectedTypeEntryIsWrittenOnTheElementsType()
        {
            using var host = Host(new CatalogHost(_uiapp));

            // The Instance_Ids initializer adds to the list the model already has rather than
            // replacing it.
            new SelectedCatalogItemsVM().SelectedElementCmd.Execute(new SelectedCatalogItemM { Definition = "Type", Catalog_id = "A-100", Instance_Ids = { _inst.Id.Value } });
            // The request the licence check holds back, run as the handler runs it behind the check.
            Assert.Equal(RvtRequestActionId.ADD_CATALOG_DATA_BY_ID, host.Handler.Request.Take());
            // Running the handler of the host's data provider shows that the command filled
            // host.Handler's arguments before the request was held back.
            RvtReqestCmds.Instance.AddCatalogDataById(_uiapp, host.Handler);

            Assert.Equal("A-100", Assert.Single(Stored(_type)).CatalogElementId);
            Assert.Empty(Stored(_inst));
        }
    
        [Fact]
        public void MappingSettingsAreExportedRemovedAndImportedAgain()
        {
            // Two entries are stored first: A-100 on the type and B-200 on the instance.
            StoreEntries();
            using var host = Host(new CatalogHost(_uiapp));
            var rcm = Path.Combine(host.Dir, "doors.rcm");
            // The queued path answers the save dialog that the export opens.
            host.Dlg.Paths.Enqueue(rcm);

            host.Get<IDataProvider>().ExportRvtMap();
            // The exported file is encrypted, so it is read back through the same decrypting
            // reader.
            var rules = host.Get<IJsonSrv>().ReadEncryptedCat<MappingRules>(host.Get<IEncryptionSrv>(), rcm);
            // There are two rules, one for each stored entry.
            Assert.Equal(2, rules.RuleElements.Count);

            // Only the instance is passed, yet both the instance's and its type's entries are
            // removed.
            var handler = new RvtRequestHandler { ActiveDataObjectArgs = new List<object> { new List<Element> { _inst }, CatUid } };
            RvtReqestCmds.Instance.RemoveCatDataCommand(_uiapp, handler);
            Assert.Empty(Stored(_type));
            Assert.Empty(Stored(_inst));

            // For import, the arguments are the rules, the elements, and the catalog uid.
            handler.ActiveDataObjectArgs = new List<object> { rules, new List<object> { _inst }, CatUid };
            RvtReqestCmds.Instance.ImportCatDataCommand(_uiapp, handler);
            Assert.Equal("A-100", Assert.Single(Stored(_type)).CatalogElementId);
            Assert.Equal("B-200", Assert.Single(Stored(_inst)).CatalogElementId);
        }

        [Fact]
        public void DefinedAndNotDefinedElementsAreShown()
        {
            // A second instance of the same type gets no catalog entry.
            FamilyInstance bare;
            using (var t = new Transaction(_doc, "model")) { t.Start(); bare = new FamilyInstance(_doc, _type); t.Commit(); }
            var handler = new RvtRequestHandler { ActiveDataObjectArgs = new List<object> { CatUid, "B-200", new List<long> { _inst.Id.Value }, RvtCmdType.Instance } };
            // Only _inst gets an entry, as an Instance entry, so the two show commands select
            // disjoint sets.
            RvtReqestCmds.Instance.AddCatalogDataById(_uiapp, handler);
            using var host = Host(new CatalogHost(_uiapp));
            var selection = _uiapp.ActiveUIDocument.Selection;

            host.Get<IDataProvider>().OnShowRevitItemsWithData();
            // The show command replaces the UI selection, which is then read back.
            Assert.Equal(new[] { _inst.Id }, selection.GetElementIds());

            host.Get<IDataProvider>().OnShowRevitItemsWithoutData();
            Assert.Equal(new[] { bare.Id }, selection.GetElementIds());
        }
    
        [Fact]
        public void XlsxCatalogIsConvertedToEncryptedJsonAndBack()
        {
            // The prepare callback runs before the services are built, so the Doors catalog file
            // already exists when they start.
            using var host = new CatalogHost(_uiapp, h =>
            {
                var catalog = new TCADCATCOM.DL.Models.Catalog();
                catalog.CatalogInfo.Uid = CatUid;
                catalog.CatalogInfo.Name = "Doors";
                h.WriteCatalog(catalog);
            });
            Host(host);
            // This is the path WriteCatalog wrote to (catalog name plus .cat.json), and the
            // conversion is read back from the same path.
            string catPath = Path.Combine(host.Dir, "catalogs", "Doors.cat.json");
            string xlsx = Path.Combine(host.Dir, "doors.xlsx");
            var wb = new NPOI.XSSF.UserModel.XSSFWorkbook();
            var sheet = wb.CreateSheet("Catalog");
            // A header row and one item row. Every cell is written as a string, including "1" and
            // "120.5".
            string[][] rows = { new[] { "Id", "Description", "Unit", "Qty", "Price", "Category" }, new[] { "A-100", "Door leaf", "pcs", "1", "120.5", "Doors" } };
            for (int r = 0; r < rows.Length; r++)
            {
                var row = sheet.CreateRow(r);
                for (int c = 0; c < rows[r].Length; c++) row.CreateCell(c).SetCellValue(rows[r][c]);
            }
            using (var fs = File.Create(xlsx)) wb.Write(fs);

            // The queued path answers the dialog that selects the workbook.
            host.Dlg.Paths.Enqueue(xlsx);
            host.Get<IDataProvider>().CatConvertFromXlsxToJson(false);
            var converted = host.Get<IJsonSrv>().ReadEncryptedCat<TCADCATCOM.DL.Models.Catalog>(host.Get<IEncryptionSrv>(), catPath);
            // Prepend puts each top-level item before its children, so Single finds A-100 at
            // either level.
            var item = converted.Data.SelectMany(x => x.Children.Prepend(x)).Single(x => x.ItemId == "A-100");
            // The price text "120.5" comes back as the number 120.5.
            Assert.Equal(120.5, item.Price);

            string json = Path.Combine(host.Dir, "doors.txt"), back = Path.Combine(host.Dir, "back.cat.json");
            // Decrypting asks for two paths: the encrypted source first, then the output file.
            host.Dlg.Paths.Enqueue(catPath);
            host.Dlg.Paths.Enqueue(json);
            host.Get<MainVM>().CatDecryptToJsonCmd.Execute(null);
            // The description appears as plain text in the output file.
            Assert.Contains("Door leaf", File.ReadAllText(json));
            // Encrypting asks for the plain source first, then the target file.
            host.Dlg.Paths.Enqueue(json);
            host.Dlg.Paths.Enqueue(back);
            host.Get<MainVM>().CatEncryptToTcatCmd.Execute(null);
            // The round trip keeps the catalog uid.
            Assert.Equal(CatUid, host.Get<IJsonSrv>().ReadEncryptedCat<TCADCATCOM.DL.Models.Catalog>(host.Get<IEncryptionSrv>(), back).CatalogInfo.Uid);
        }

        [Fact]
        public void SettingsAreSavedAndReadBack()
        {
            using var host = Host(new CatalogHost(_uiapp));
            var dataProvider = host.Get<IDataProvider>();
            var settings = host.Get<MainVM>().AppSettings;
            settings.BrowserFontSize = 17;

            // AppSettingsWrite returns true, and a new read returns the font size 17.
            Assert.True(dataProvider.AppSettingsWrite(settings));
            Assert.Equal(17, dataProvider.AppSettingsRead().BrowserFontSize);
        }

        [Fact]
        public void MissingCatalogFileIsRefusedWithTheCodesMessage()
        {
            using var host = Host(new CatalogHost(_uiapp));
            // Only the source path is queued, and that file does not exist.
            host.Dlg.Paths.Enqueue(Path.Combine(host.Dir, "missing.cat.json"));

            host.Get<MainVM>().CatDecryptToJsonCmd.Execute(null);

            // The error is taken from the last message the dialogs recorded.
            Assert.StartsWith("مشکل در رمزگشایی و تبدیل کاتالوگ", host.Dlg.Messages.Last());
        }
    
        /// <summary>Gives the instance a 10 m Length and assigns it the catalog item with the rule "[Length] * 2",
        /// through the Revit requests the program runs.</summary>
        private RvtRequestHandler MapLengthTwice(string catUid, string itemId)
        {
            using (var t = new Transaction(_doc, "length"))
            {
                t.Start();
                // Revit stores lengths in feet, so 10.0 / 0.3048 ≈ 32.81 ft is 10 m.
                _inst.AddParameter(new InternalDefinition("Length"), StorageType.Double, 10.0 / 0.3048);
                t.Commit();
            }
            // The item is assigned first. The update below then gives that entry the formula
            // "[Length] * 2".
            var handler = new RvtRequestHandler { ActiveDataObjectArgs = new List<object> { catUid, itemId, new List<long> { _inst.Id.Value }, RvtCmdType.Instance } };
            RvtReqestCmds.Instance.AddCatalogDataById(_uiapp, handler);
            handler.ActiveDataObjectArgs = new List<object> { RvtCmdType.Instance, new CatalogElement(catUid, itemId, "[Length] * 2"), _inst.UniqueId, catUid };
            RvtReqestCmds.Instance.UpdateCatDataCommand(_uiapp, handler);
            // The handler is returned so the caller can reuse it for further requests.
            return handler;
        }

        [Fact]
        public void CalculationReportIsComputedFromTheElementsAndExportedToExcel()
        {
            var handler = MapLengthTwice(ExampleUid, "10-100");
            // Z-999 is stored on the type. The test at 554 expects it to be reported as not
            // declared in the catalog.
            handler.ActiveDataObjectArgs = new List<object> { ExampleUid, "Z-999", new List<long> { _inst.Id.Value }, RvtCmdType.Type };
            RvtReqestCmds.Instance.AddCatalogDataById(_uiapp, handler);
            // The shipped catalog, loaded as the main view model loads it at start.
            using var host = new CatalogHost(_uiapp, h => h.CopyShipped());
            // Resolving the main view model builds it before the current document is set on the
            // next line.
            host.Get<MainVM>();
            MainVM.CurDocument = new TCADCATCOM.DL.Models.ActiveViewDocument(_doc);
            var skirting = host.Get<IJsonSrv>().ReadEncryptedCat<Catalog>(host.Get<IEncryptionSrv>(), Path.Combine(host.Dir, "catalogs", "Example.cat.json"))
                .Data.SelectMany(x => x.Children).Single(x => x.ItemId == "10-100");
            var calcSrv = host.Get<RENTERIX.SL.ICatalogCalculationSrv>();

            // The stages of DataProvider.Calculte, whose progress bar needs WPF.
            var rows = HostApp.HostVM.RvtDataProvider.GetRvtElements(GetRvtElementsRule.AllRvt, ExampleUid);
            Assert.Equal(new[] { "Z-999" }, calcSrv.GetNotDeclaredCatIds(rows));
            var result1 = calcSrv.Result1(rows);
            var items = RENTERIX.PL.Models.Mapper.MapToCalcItemM(calcSrv.CalculateData(result1));
            var report = RENTERIX.PL.Models.Mapper.MapToResult1(result1);

            var item = Assert.Single(items);
            Assert.Equal("10-100", item.Id);
            // 10 m × 2 from the formula gives 20. The comparison is to 6 decimal places.
            Assert.Equal(20, item.TotalValue, 6);
            // The sum is the total value times the catalog item's price.
            Assert.Equal(20 * skirting.Price, item.Sum, 6);
            Assert.Equal(_inst.Id.Value, Assert.Single(report).InstId);

            string xlsx = Path.Combine(host.Dir, "report.xlsx");
            Assert.True(host.Get<IDataProvider>().ExportCalculateItemToExcel(xlsx, items, "now", "Project1"));
            using var wb = new NPOI.XSSF.UserModel.XSSFWorkbook(xlsx);
            // Every row index of the first sheet is read, rows that return null are skipped, and
            // all cells are flattened to strings.
            var cells = Enumerable.Range(0, wb.GetSheetAt(0).LastRowNum + 1).Select(wb.GetSheetAt(0).GetRow).Where(r => r != null)
                .SelectMany(r => r.Cells).Select(c => c.ToString()).ToList();
            Assert.Contains("10-100", cells);
        }
    
        [Fact]
        public void ShippedCatalogIsBrowsedAsATree()
        {
            using var host = new CatalogHost(_uiapp, h => h.CopyShipped());

            // The stages of MainVM.ShowCatBrowserCmd, whose tree view needs WPF.
            host.Get<CatalogBrowserTreeVM>().LoadCatalogDataCmd.Execute(null);
            var mainVM = host.Get<MainVM>();
            var tree = host.Get<IDataProvider>().GetCatalogMById(mainVM.AppSettings.ActiveCatalog.Uid);

            Assert.Empty(host.Dlg.Messages);
            // Loading also fills the static units collection.
            Assert.NotEmpty(MainVM.UnitsRvtCatalogM.UnitsRvts);
            var catalog = host.Get<IJsonSrv>().ReadEncryptedCat<Catalog>(host.Get<IEncryptionSrv>(), Path.Combine(host.Dir, "catalogs", "Example.cat.json"));
            Assert.Equal(catalog.CatalogInfo.Name, Assert.Single(mainVM.CatalogInfoMColl).Name);
            Assert.NotEmpty(catalog.Data);
            // The top-level items and then their children must match the catalog file in the same
            // order.
            Assert.Equal(catalog.Data.Select(x => x.ItemId), tree.TreeItemsColl.Select(x => x.ItemId));
            Assert.Equal(catalog.Data.SelectMany(x => x.Children).Select(x => x.ItemId), tree.TreeItemsColl.SelectMany(x => x.Children).Select(x => x.ItemId));
        }

        [Fact]
        public void MappingFormulaIsEvaluatedWithTheCorrectedParameterValue()
        {
            MapLengthTwice(ExampleUid, "10-100");
            // The shipped data, its metre unit given a correction.
            using var host = new CatalogHost(_uiapp, h =>
            {
                h.CopyShipped();
                string units = Path.Combine(h.Dir, "CalcProp.json");
                // A plain text replace gives the metre unit the correction "* 1.1". If the text in
                // the file differs, nothing changes and the check at 612 fails.
                File.WriteAllText(units, File.ReadAllText(units).Replace("meters-1.0.1\", \"correction_formula\": \"\"", "meters-1.0.1\", \"correction_formula\": \"* 1.1\""));
            });
            var dataProvider = host.Get<IDataProvider>();
            // The example catalog is made active, so the lookups below read from it.
            host.Get<MainVM>().ActiveCatalogInfo = dataProvider.GetCatalogMById(ExampleUid).CatalogInfo;

            // The stages of FileM.AddCatalogData and of the mapping screen's check, whose view needs WPF.
            var catItem = host.Get<ICatalogSrv>().GetCatalogItemById(ExampleUid, "10-100");
            var parameters = dataProvider.GetPossibleParams(_inst.UniqueId, _type.UniqueId, catItem.UnitsCatalogM);
            var catElmnt = dataProvider.GetCatElmntFromRvtElmnt(RvtCmdType.Instance, _inst.UniqueId, "10-100");
            var rules = TCADCATCOM.PL.Models.Mapper.MapToRuleCalcItems(catElmnt.GetCalculationElementColl(), parameters, false);

            // The stored 10 m, corrected by × 1.1, gives 11.
            Assert.Equal(11, parameters.Single(p => p.ParameterName == "Length").ConvertParamValue, 6);
            // The expression shown to the user keeps the parameter name, not the value.
            Assert.Equal("[Length] * 2", RvtMapHelper.BuildForShowMathExpression(rules));
            // The corrected 11 × 2 gives 22.
            Assert.Equal(22, RvtMapHelper.CalculateMathExpression(RvtMapHelper.BuildForCalculationMathExpression(rules)), 6);
        }

        /// <summary>
        /// Records each licence message instead of showing a view.
        /// </summary>
        private sealed class TestLicenseIssueSrv : RENTERIX.SL.ILicenseIssueSrv
        {
            public readonly List<string> Shown = new List<string>();
            public void ShowLicenseIssueView(string message, string title) => Shown.Add(message);
        }

        [Fact]
        public void RibbonCommandIsRefusedWhileTheLicenceCheckRefuses()
        {
            var licenceIssue = new TestLicenseIssueSrv();
            // Registered through the replace callback, after the defaults, so this instance is the
            // one the container resolves.
            using var host = Host(new CatalogHost(_uiapp, null, s => s.AddSingleton<RENTERIX.SL.ILicenseIssueSrv>(licenceIssue)));
            host.Dlg.Paths.Enqueue(Path.Combine(host.Dir, "doors.rcm"));
            string message = null;

            // The command runs with no element set and a message passed by reference.
            var result = new RENTERIX.RVT.Commands.ImportProjElementsCmd().Execute(new ExternalCommandData(_uiapp), ref message, null);

            Assert.Equal(Result.Cancelled, result);
            Assert.Single(licenceIssue.Shown);
            // The queued path is still there, so the command returned before opening any dialog.
            Assert.Single(host.Dlg.Paths);
        }
    }

    /// <summary>
    /// HostApp with the catalog manager's services (as RegisterServicies adds them, less the WPF
    /// views), working in a temporary add-in folder. Dialogs answer from <see cref="Dlg"/>.
    /// </summary>
    internal sealed class CatalogHost : IDisposable
    {
        /// <summary>
        /// Each host gets its own new temporary folder, which is deleted on Dispose.
        /// </summary>
        public readonly string Dir = Directory.CreateTempSubdirectory("renterix").FullName;
        public readonly TestDlgSrv Dlg = new TestDlgSrv();
        /// <summary>
        /// The same handler backs the RvtDataProvider, so tests can take its pending request.
        /// </summary>
        public readonly RvtRequestHandler Handler = new RvtRequestHandler();
        public IServiceProvider Services;

        /// <summary>
        /// The order matters: the folders and HostApp's static path are set first, so prepare can
        /// write files there before any service reads them. The callback that replaces
        /// registrations runs after all the defaults.
        /// </summary>
        public CatalogHost(UIApplication uiapp, Action<CatalogHost> prepare = null, Action<ServiceCollection> replace = null)
        {
            Directory.CreateDirectory(Path.Combine(Dir, "catalogs"));
            HostApp.IHstApp = new HostApp();
            HostApp.CURR_DIR = Dir;
            prepare?.Invoke(this);
            // HostVM's constructor takes a WPF Dispatcher, which can't load here: the object is
            // made without it and given its RvtDataProvider as the constructor would.
            HostApp.HostVM = (HostVM)RuntimeHelpers.GetUninitializedObject(typeof(HostVM));
            // Sets the read-only RvtDataProvider property through its backing field, since the
            // constructor is skipped.
            typeof(HostVM).GetField("<RvtDataProvider>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(HostApp.HostVM, new RvtDataProvider(ExternalEvent.Create(Handler), Handler) { RvtUIApp = uiapp });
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
            srvc.AddSingleton<CatalogBrowserTreeVM, CatalogBrowserTreeVM>();
            // Registrations added here come after the defaults, so the container resolves them in
            // place of those.
            replace?.Invoke(srvc);
            Services = srvc.BuildServiceProvider();
            // Services has no public setter, so reflection stores the provider on HostApp's static
            // property.
            typeof(HostApp).GetProperty(nameof(HostApp.Services)).SetValue(null, Services);
        }

        /// <summary>
        /// Services are resolved through HostApp.IHstApp, as the program resolves them.
        /// </summary>
        public T Get<T>() => HostApp.IHstApp.GetService<T>();

        /// <summary>Writes the settings file AppSettingsSrv reads, with the catalogs folder.</summary>
        public void WriteSettings(string activeCatalogUid)
        {
            var settings = new AppSettings { CatalogsRootPath = Path.Combine(Dir, "catalogs") };
            settings.ActiveCatalog.Uid = activeCatalogUid;
            Directory.CreateDirectory(Path.Combine(Dir, "settings"));
            // The settings file is written where AppSettingsSrv reads it, and it points the
            // catalogs root at this host's folder.
            new JsonSrv().Write(settings, Path.Combine(Dir, "settings", "app_settings.json"));
        }

        /// <summary>Copies the shipped units, settings (active catalog: Example) and Example catalog.</summary>
        public void CopyShipped()
        {
            foreach (var file in new[] { "CalcProp.json", Path.Combine("settings", "app_settings.json"), Path.Combine("catalogs", "Example.cat.json") })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Dir, file)));
                // The files are copied from the test output folder. File.Copy throws if a source
                // file is missing or a target already exists.
                File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(Dir, file));
            }
        }

        /// <summary>Writes an encrypted catalog file into the catalogs folder.</summary>
        public string WriteCatalog(Catalog catalog)
        {
            // The file name comes from the catalog name, for example Doors.cat.json.
            string path = Path.Combine(Dir, "catalogs", catalog.CatalogInfo.Name + ".cat.json");
            new JsonSrv().WriteEncryptedCat(new EncryptionSrv(), catalog, path);
            return path;
        }

        public void Dispose()
        {
            // Deletion is best effort: an IOException, such as a file still open, is ignored.
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }

    internal sealed class TestDlgSrv : IRvtDlgSrv
    {
        /// <summary>
        /// Every info, warning, error and question text, in the order it was shown.
        /// </summary>
        public readonly List<string> Messages = new List<string>();
        /// <summary>The paths the file dialogs answer, one per dialog; none left is a cancel.</summary>
        public readonly Queue<string> Paths = new Queue<string>();
        /// <summary>
        /// The answer QuestionYesNo gives, yes unless a test changes it.
        /// </summary>
        public bool Yes = true;

        /// <summary>
        /// An empty queue gives an empty string, which the dialogs treat as a cancel.
        /// </summary>
        private string Next() => Paths.Count > 0 ? Paths.Dequeue() : string.Empty;
        public void Info(string msg, string title = "") => Messages.Add(msg);
        public void Warning(string msg, string title = "") => Messages.Add(msg);
        public void Error(string msg, string title = "") => Messages.Add(msg);
        public bool QuestionYesNo(string msg, string title = "") { Messages.Add(msg); return Yes; }
        public string SaveFileDialogShow(string titleOrFilter, string dirOrExtension, string fileName) => Next();
        /// <summary>
        /// It returns false when no path is left.
        /// </summary>
        public bool SelectFileDialog(out string filePath, string titleOrFilter, string filterOrExtension) { filePath = Next(); return filePath != string.Empty; }
        public string SelectFolder(string initialDirectory) => Next();
    }
}

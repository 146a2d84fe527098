using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RENTERIX.RVT;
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
                var family = new Family(_doc) { Name = "Door" };
                _type = new FamilySymbol(_doc, family) { Name = "90x210" };
                _inst = new FamilyInstance(_doc, _type);
                t.Commit();
            }
            _uiapp.ActiveUIDocument = new UIDocument(_doc);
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
    }
}

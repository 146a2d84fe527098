/*
 * Checks the catalog library end to end through its public calls: encrypted catalog files, tree
 * items read from spreadsheet rows, formula rules built from parameter values, and the rule that
 * decides when a catalog counts as newer. Each test builds its own objects and touches no shared
 * state except one temporary file, which is deleted in a finally block.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using Newtonsoft.Json;
using TCADCATCOM.DL.Models;
using TCADCATCOM.DL.Models.CalcSettings;
using TCADCATCOM.PL.Models;
using TCADCATCOM.SL;
using TCADCATCOM.Utils;
using Xunit;

namespace Tests
{
    /// <summary>The catalog library (TCADCATCOM) as the catalog manager uses it.</summary>
    public class CatalogLibraryTests
    {
        [Fact]
        public void EncryptedCatalogReadsBackAsWritten()
        {
            var catalog = new Catalog();
            catalog.CatalogInfo.Uid = "c1";
            catalog.CatalogInfo.Name = "Plumbing";
            catalog.CatalogInfo.Version = "1.2";
            // The unit is registered before the child item so that CatUnitId can point at it; the
            // lookup at the end of the test resolves that id back to "m2".
            int unitId = catalog.CatalogInfo.TryToAddUnits("m2");
            catalog.Data.Add(new TreeItem { ItemId = "1", Description = "Pipes", IsExpanded = true });
            catalog.Data[0].Children.Add(new TreeItem { ItemId = "1.1", Description = "Pipe 20", Unit = "m2", CatUnitId = unitId, Price = 12.5, Quantity = 1 });
            catalog.CatalogInfo.CatalogConfiguration.CatalogUnitDefinitions.Add(new CatalogUnitDefinition { UnitValue = "m2", CalcTypeUid = "AREA", CalcTypeUnitsUid = "u1" });

            IEncryptionSrv encryption = new RENTERIX.SL.EncryptionSrv();
            IJsonSrv json = new JsonSrv();
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".cat.json");
            try
            {
                json.WriteEncryptedCat(encryption, catalog, path);
                // The catalog name must not appear as plain text once the file is encrypted.
                Assert.DoesNotContain("Plumbing", File.ReadAllText(path));

                var read = json.ReadEncryptedCat<Catalog>(encryption, path);

                // Both objects are compared as serialized JSON, so every field that is serialized
                // must survive the round trip.
                Assert.Equal(JsonConvert.SerializeObject(catalog), JsonConvert.SerializeObject(read));
                Assert.Equal("m2", read.CatalogInfo.FindeUnitCatalogById(read.Data[0].Children[0].CatUnitId).UnitValue);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void TreeItemsAreReadFromTheConfiguredColumns()
        {
            // Columns as the xlsx reader makes them: unnamed, in sheet order.
            var table = new DataTable();
            for (int i = 0; i < 6; i++) table.Columns.Add();
            table.Rows.Add("Price", "Code", "Name", "Unit", "Qty", "Category");
            // The price cell uses a space as thousands separator and a comma as decimal mark, so
            // "1 250,50" must parse to 1250.50; the code cell " 1.2 " must come back trimmed as
            // "1.2".
            table.Rows.Add("1 250,50", " 1.2 ", "Valve", "pcs", "2", "Fittings");
            // A row with no price, such as a note line, gives Price 0 and IsPrice false.
            table.Rows.Add("", "1.3", "Note line", "", "", "");
            // The numbers are zero-based column indexes, so Price = 0 reads the first column and
            // Code = 1 reads the second.
            var conf = new ExcelConfiguration { ItemId = 1, Description = 2, Unit = 3, Quantity = 4, Price = 0, ItemCategoryName = 5 };

            var item = new TreeItem(table.Rows[1], conf);
            var note = new TreeItem(table.Rows[2], conf);

            Assert.Equal("1.2", item.ItemId);
            Assert.Equal("Valve", item.Description);
            Assert.Equal("pcs", item.Unit);
            Assert.Equal(2, item.Quantity);
            Assert.Equal(1250.50, item.Price);
            Assert.True(item.IsPrice);
            Assert.Equal("Fittings", item.ItemCategoryName);
            Assert.False(note.IsPrice);
            Assert.Equal(0, note.Price);
            // The header row has text where numbers belong: the converter logs and skips it.
            Assert.ThrowsAny<FormatException>(() => new TreeItem(table.Rows[0], conf));

            // Each distinct unit gets one id in the catalog.
            var info = new CatalogInfo();
            // Ids are handed out in order of first sight: "pcs" gets 0, the note row's unit gets
            // 1, "pcs" again returns 0, and id 2 is never assigned, so its lookup gives null.
            Assert.Equal(0, info.TryToAddUnits(item.Unit));
            Assert.Equal(1, info.TryToAddUnits(note.Unit));
            Assert.Equal(0, info.TryToAddUnits("pcs"));
            Assert.Null(info.FindeUnitCatalogById(2));
        }

        [Fact]
        public void FormulaRulesEvaluateWithParameterValuesAndCorrection()
        {
            var parameters = new ObservableCollection<ParameterM>
            {
                new ParameterM { ParameterName = "Area", ConvertParamValue = 2.5 },
                new ParameterM { ParameterName = "Unconnected Height", ConvertParamValue = 3 },
            };

            // As typed on the mapping screen: parameter names plain, split at Tab / Space.
            var actions = CatalogHelper.SplitFormulaToActions("(Area + [Unconnected Height])*2 - 0.5", parameters);
            var rules = Mapper.MapToRuleCalcItems(actions, parameters, false);

            // Known parameter names are wrapped in brackets, so plain Area becomes [Area], and
            // numbers and operators stay separate tokens.
            Assert.Equal(new[] { "(", "[Area]", "+", "[Unconnected Height]", ")", "*", "2", "-", "0.5" }, actions);
            Assert.Equal("( [Area] + [Unconnected Height] ) * 2 - 0.5", RvtMapHelper.BuildForShowMathExpression(rules));
            // Traced: (2.5 + 3) * 2 - 0.5 = 10.5.
            Assert.Equal(10.5, RvtMapHelper.CalcValue(rules), 10);

            // A stored formula (CatalogElement) gives the same rows again.
            var stored = new CatalogElement("c1", "1.2", RvtMapHelper.BuildForOutputMathExpression(rules));
            Assert.Equal(10.5, RvtMapHelper.CalcValue(Mapper.MapToRuleCalcItems(stored.GetCalculationElementColl(), parameters, false)), 10);

            // The unit correction is appended to the converted value.
            Assert.Equal(2.75, RvtMapHelper.CalculateMathExpression(2.5.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + "* 1.1"), 10);
            // An empty token list evaluates to 0 and does not throw.
            Assert.Equal(0, RvtMapHelper.CalcValue(Mapper.MapToRuleCalcItems(new System.Collections.Generic.List<string>(), parameters, false)));
            // An expression that ends on an operator throws.
            Assert.ThrowsAny<Exception>(() => RvtMapHelper.CalculateMathExpression("2 * "));
        }

        [Fact]
        public void NewerCatalogIsByVersionThenDate()
        {
            var local = new CatalogInfo { Version = "1.9", CreatedDate = "25-03-01" };

            // Versions compare by number, not as text: 1.10 is newer than 1.9 even with an earlier
            // date.
            Assert.True(local.IsNewerCatalog(new CatalogInfo { Version = "1.10", CreatedDate = "25-01-01" }));
            // A lower version is never newer, even when its date is later.
            Assert.False(local.IsNewerCatalog(new CatalogInfo { Version = "1.8", CreatedDate = "26-01-01" }));
            // With equal versions the later date decides.
            Assert.True(local.IsNewerCatalog(new CatalogInfo { Version = "1.9", CreatedDate = "25-04-01" }));
            Assert.False(local.IsNewerCatalog(new CatalogInfo { Version = "1.9", CreatedDate = "25-03-01" }));
        }
    }
}

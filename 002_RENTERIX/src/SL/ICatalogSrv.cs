/*
 * Declares the catalog service: it loads catalogs from a directory, looks them up by id, and
 * returns tree items by catalog and item id.
 */
using System.Collections.Generic;
using RENTERIX.PL.Models;
using TCADCATCOM.PL.Models;
using TCADCATCOM.DL.Models;

namespace RENTERIX.SL
{
  public interface ICatalogSrv
  {
    CatalogM GetCatalogM(string fullPath);

    void LoadAllCatalogs(string dirPath);

    void UpdateCatalogUnitDefinitions(CatalogInfoM catalogInfoM);

    UnitsRvtCatalogM LoadUnitsRvtCatalog(string fileFullPass);

    UnitsRvtCatalogM GetUnitsRvtCatalog();

    CatalogM GetCatalogMById(string catalogId);

    Catalog GetCatalogById(string catalogId);

    CatalogM GetFirstCatalogM();

    List<CatalogInfoM> GetCatalogInfoColl();

    TreeItemM GetCatalogItemById(string _catId, string _itemId);

    /// <summary>
    /// Unlike GetCatalogItemById, which returns a single TreeItemM, this returns a list for the
    /// same pair of ids.
    /// </summary>
    List<TreeItemM> GetCatItemCollById(
      string _catId,
      string _itemId);

    /// <summary>
    /// Returns a CatalogM for one catalog filtered by the search criteria.
    /// </summary>
    CatalogM SearchTree(string _catId, string searchCriteria);
  }
}

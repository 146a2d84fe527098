/*
 * Defines the catalog service: loading all catalogs from a directory and a units catalog from a
 * file, looking catalogs up by path, id or first entry, listing catalog info, fetching tree items
 * by catalog and item id, and searching one catalog's tree.
 */
using System.Collections.Generic;
using RENTERIX.PL.Models;
using TCADCATCOM.DL.Models;
using TCADCATCOM.PL.Models;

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

        /// <summary>
        /// Returns a single item, while GetCatItemCollById below returns a list for the same pair
        /// of ids.
        /// </summary>
        TreeItemM GetCatalogItemById(string _catId, string _itemId);

        List<TreeItemM> GetCatItemCollById(string _catId, string _itemId);

        /// <summary>
        /// The search result comes back as a whole CatalogM, not as a list of matching items.
        /// </summary>
        CatalogM SearchTree(string _catId, string searchCriteria);
    }
}

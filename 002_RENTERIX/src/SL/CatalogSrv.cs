/*
 * Loads encrypted catalog files from a folder and answers lookups over them. Each file is read,
 * decrypted by EncryptionSrv, deserialized through IJsonSrv and kept in two static lists. The raw
 * catalog serves case-insensitive id lookup and the writing of unit definitions back to its file.
 * A mapped CatalogM serves the tree, item and info queries. The lists and the cached units model
 * are static, so all instances share them, and LoadAllCatalogs must run before lookups return
 * anything but null or empty results.
 */
using System.Collections.Generic;
using System.Linq;
using TCADCATCOM.PL.Models;
using RENTERIX.PL.Models;
using Mapper = RENTERIX.PL.Models.Mapper;

namespace RENTERIX.SL
{
    public class CatalogSrv : ICatalogSrv

    {
        /// <summary>
        /// Mapped catalogs in load order; the first one is what GetFirstCatalogM and empty-id
        /// lookups return.
        /// </summary>
        private static List<CatalogM> _catalogsM = new List<CatalogM>();
        private static List<TCADCATCOM.DL.Models.Catalog> _catalogs = new List<TCADCATCOM.DL.Models.Catalog>();
        /// <summary>
        /// Stays null until LoadUnitsRvtCatalog succeeds once, since its failure path returns a
        /// fallback without storing it.
        /// </summary>
        private static UnitsRvtCatalogM _unitsRvtCatalogM;

        public CatalogM GetCatalogM(string fullPath)
        {
            var catalog = new TCADCATCOM.DL.Models.Catalog();
            try
            {
                var es = EncryptionSrv.Instance;
                var fileData = System.IO.File.ReadAllText(fullPath);

                fileData = es.DecryptCatalog(fileData);
                catalog = HostApp.IHstApp.GetService<TCADCATCOM.SL.IJsonSrv>().DeserializeObject<TCADCATCOM.DL.Models.Catalog>(fileData);
                catalog.CatalogInfo.CatalogFullPath = fullPath;
                _catalogs.Add(catalog);
            }
            catch (System.Exception ex)
            {
                // Read, decrypt and parse failures are rethrown as a plain Exception with the path
                // and the original message; LoadAllCatalogs catches them per file.
                throw new System.Exception(@"بروز مشکل در پردازش فایل کاتالوگ
" + fullPath + $"\n {ex.Message} ");
            }
            return Mapper.Map(catalog, catalog.CatalogInfo.CatalogConfiguration.CatalogUnitDefinitions);
        }

        public UnitsRvtCatalogM LoadUnitsRvtCatalog(string fileFullPass)
        {
            try
            {
                // The units catalog is read as plain JSON, not decrypted like catalog files; a
                // null read is turned into an exception so it reaches the fallback below.
                var unitsRvtCatalog = HostApp.IHstApp.GetService<TCADCATCOM.SL.IJsonSrv>().Read<TCADCATCOM.DL.Models.UnitsRvtCatalog>(fileFullPass);
                if (unitsRvtCatalog == null) throw new System.Exception("خطای فایل جیسون کاتالوگ واحدها");
                _unitsRvtCatalogM = Mapper.Map(unitsRvtCatalog);
                return _unitsRvtCatalogM;
            }
            catch (System.Exception ex)
            {
                var log = HostApp.IHstApp.GetService<TCADCATCOM.SL.ILogSrv>();
                log.ERR($"\nمشکل در فایل {fileFullPass} :\n{ex}");
                // Callers always get a non-null model: the last cached one, otherwise a fresh
                // empty one.
                return _unitsRvtCatalogM ?? (new UnitsRvtCatalogM());
            }
        }

        public UnitsRvtCatalogM GetUnitsRvtCatalog()
        {
            return _unitsRvtCatalogM;
        }

        public void LoadAllCatalogs(string dirPath)
        {
            try
            {
                // Only the top directory is searched, and the order of the returned names, which
                // decides which catalog counts as first, is not guaranteed.
                var catalogPaths = System.IO.Directory.GetFiles(dirPath, "*.cat.json");
                // Clearing happens only after GetFiles succeeds, so a missing folder is logged
                // below and the previous catalogs stay loaded.
                _catalogsM.Clear();
                _catalogs.Clear();
                foreach (var catalogPath in catalogPaths)
                {
                    try
                    {
                        _catalogsM.Add(GetCatalogM(catalogPath));
                    }
                    catch (System.Exception e)
                    {
                        // A bad file is reported and skipped; the remaining files still load.
                        HostApp.IHstApp.GetService<TCADCATCOM.SL.IRvtDlgSrv>().Error("بروز مشکل در پردازش فایل کاتالوگ" + "\n" + catalogPath + $"\n {e.Message} ");
                    }
                }
            }
            catch (System.Exception ex)
            {
                HostApp.IHstApp.GetService<TCADCATCOM.SL.ILogSrv>().ERR($"مشکل در پردازش مسیرهای فایل کاتالوگ\n {ex.Message} ");
            }
        }

        /// <summary>
        /// Precondition: catalogInfoM.Uid must match, ignoring case, a loaded catalog, or Find
        /// returns null and the assignment below throws. The raw catalog's unit definitions are
        /// replaced and it is rewritten encrypted to the path recorded at load; the mapped copy in
        /// _catalogsM is not changed here.
        /// </summary>
        public void UpdateCatalogUnitDefinitions(TCADCATCOM.PL.Models.CatalogInfoM catalogInfoM)
        {
            //Find catalog based on Uid
            // change CatalogUnitDefinitions
            // encrypt file json

            var catalog = _catalogs.Find(x => x.CatalogInfo.Uid.Equals(catalogInfoM.Uid, System.StringComparison.OrdinalIgnoreCase));
            var unitsCatalogCollections = Mapper.MapCatUnitDefColl( catalogInfoM.Units.UnitsCatalogs);
            catalog.CatalogInfo.CatalogConfiguration.CatalogUnitDefinitions = unitsCatalogCollections;
            var es = HostApp.IHstApp.GetService<TCADCATCOM.SL.IEncryptionSrv>();
            HostApp.IHstApp.GetService<TCADCATCOM.SL.IJsonSrv>().WriteEncryptedCat<TCADCATCOM.DL.Models.Catalog>(es, catalog, catalog.CatalogInfo.CatalogFullPath);
        }

        public CatalogM GetFirstCatalogM()
        {
            try
            {
                if (_catalogsM.Count > 0)
                {
                    return _catalogsM.First();
                }
                return null;
            }
            catch (System.Exception ex)
            {
                HostApp.IHstApp.GetService<TCADCATCOM.SL.ILogSrv>().ERR($"مشکل در پردازش فایل کاتالوگ\n {ex.Message} ");
                return _catalogsM.First();
            }
        }

        public TCADCATCOM.DL.Models.Catalog GetCatalogById(string catalogId)
        {
            if (_catalogs.Count == 0)
            {
                return null;
            }
            var catalog = _catalogs.Find(x => x.CatalogInfo.Uid.Equals(catalogId, System.StringComparison.OrdinalIgnoreCase));

            return catalog;
        }

        /// <summary>
        /// Fallbacks: nothing loaded gives null, a null or empty id gives the first catalog, an
        /// exact case-sensitive Uid match wins, and if none matches a lone loaded catalog is still
        /// returned. Example: with only "A" loaded, "B" returns "A"; with "A" and "C" loaded, "B"
        /// and "a" both return null.
        /// </summary>
        public CatalogM GetCatalogMById(string catalogId)
        {
            try
            {
                //-we may have one catalog
                //if there is no catalogId return First
                if (_catalogsM.Count == 0)
                {
                    return null;
                }
                if (string.IsNullOrEmpty(catalogId))
                {
                    return _catalogsM.First();
                }
                foreach (var d in _catalogsM)
                {
                    if (d.CatalogInfo.Uid == catalogId)
                    {
                        return d;
                    }
                }
                if (_catalogsM.Count == 1)
                {
                    return _catalogsM.First();
                }
            }
            catch (System.Exception ex)
            {
                HostApp.IHstApp.GetService<TCADCATCOM.SL.ILogSrv>().ERR($"بروز مشکل در پردازش فایل کاتالوگ" + $"\n {ex.Message} ");
            }
            return null;
        }

        /// <summary>
        /// Never returns null: if no catalog resolves or the item is not found, the TreeItemM
        /// created here is returned; otherwise it returns the found item, given the unit catalog
        /// whose id equals its CatUnitId.
        /// </summary>
        public TreeItemM GetCatalogItemById(string _catId, string _itemId)
        {
            CatalogM activeCat = null;
            activeCat = GetCatalogMById(_catId);
            TreeItemM res = new TreeItemM();
            if (activeCat == null) return res;

            FindTreeItemById(activeCat.TreeItemsColl, _itemId, ref res);
            foreach (var itm in activeCat.CatalogInfo.Units.UnitsCatalogs)
            {
                if (itm.id == res.CatUnitId)
                {
                    res.UnitsCatalogM = itm;
                    break;
                }
            }
            return res;
        }

        /// <summary>
        /// Depth-first search that writes a match into res. The break stops only the level holding
        /// the match, so a hit inside an earlier sibling's subtree does not end the search, and
        /// with duplicate ids a later hit replaces it.
        /// </summary>
        private static void FindTreeItemById(System.Collections.ObjectModel.ObservableCollection<TreeItemM> obsItem, string itemId, ref TreeItemM res)
        {
            if (obsItem != null)
                foreach (var treeItem in obsItem)
                {
                    if (treeItem.ItemId.Equals(itemId))
                    {
                        res = treeItem;
                        break;
                    }
                    else
                    {
                        FindTreeItemById(treeItem.Children, itemId, ref res);
                    }
                }
        }

        /// <summary>
        /// Empty when nothing is loaded; otherwise it holds one CatalogInfo per model, in load
        /// order.
        /// </summary>
        public List<TCADCATCOM.PL.Models.CatalogInfoM> GetCatalogInfoColl()
        {
            List<TCADCATCOM.PL.Models.CatalogInfoM> lst = new List<TCADCATCOM.PL.Models.CatalogInfoM>();
            try
            {
                foreach (var itm in _catalogsM)
                {
                    lst.Add(itm.CatalogInfo);
                }
            }
            catch (System.Exception ex)
            {
                HostApp.IHstApp.GetService<TCADCATCOM.SL.ILogSrv>().ERR($"بروز مشکل در پردازش فایل کاتالوگها" + $"\n {ex.Message} ");
            }

            return lst;
        }

        public List<TreeItemM> GetCatItemCollById(string _catId, string _itemId)
        {
            List<TreeItemM> resLst = new List<TreeItemM>();
            try
            {
                var simWorkCat = GetCatalogMById(_catId);
                // When no catalog resolves, this throws on null; the catch logs it and the empty
                // list is returned.
                FindCatalogElementsById(simWorkCat.TreeItemsColl, _itemId, ref resLst);
                foreach (var res in resLst)
                {
                    // A CatUnitId with no matching unit catalog leaves UnitsCatalogM null.
                    var unitsCatalogM = simWorkCat.CatalogInfo.Units.UnitsCatalogs.ToList().Find(x => x.id == res.CatUnitId);
                    res.UnitsCatalogM = unitsCatalogM;
                }
            }
            catch (System.Exception ex)
            {
                HostApp.IHstApp.GetService<TCADCATCOM.SL.ILogSrv>().ERR($"بروز مشکل در خوانش المانهای تبلیغات " + $"\n {ex.Message} ");
            }
            return resLst;
        }

        /// <summary>
        /// Collects items that are catalog elements and whose ItemId starts with itemId, without
        /// searching their children. Every other item, including a prefix match that is not an
        /// element, is searched below. Example: itemId "12" collects elements "12" and "123" but
        /// not "312", and an empty itemId collects every topmost element.
        /// </summary>
        private static void FindCatalogElementsById(System.Collections.ObjectModel.ObservableCollection<TreeItemM> obsItem, string itemId, ref List<TreeItemM> resLst)
        {
            if (obsItem != null)

                foreach (var treeItem in obsItem)
                {
                    if (treeItem.ItemId.StartsWith(itemId) && treeItem.IsCatalogElement)
                    {
                        resLst.Add(treeItem);
                    }
                    else
                    {
                        FindCatalogElementsById(treeItem.Children, itemId, ref resLst);
                    }
                }
        }

        public CatalogM SearchTree(string _catId, string searchCriteria)
        {
            TCADCATCOM.DL.Models.Catalog simWorkCat = GetCatalogById(_catId);
            return null;
        }
    }
}

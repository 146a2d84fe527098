/*
 * Converts between the data-layer objects of the catalog, settings, tree, unit, selection and
 * calculation layers and the observable view models the UI binds to, mostly through overloaded Map
 * extension methods that run in both directions. Catalog mapping chains down from Catalog to
 * CatalogInfo, Units and each UnitsCatalog, where every unit row is paired with a Revit unit type
 * and calculation unit found through the catalog's unit definitions and the unit types held in
 * MainVM.UnitsRvtCatalogM. Tree items are mapped recursively and given folder, note or file icons
 * built from HostApp paths. Dynamic result rows are cast field by field into calculation, report,
 * selection and element view models, and Revit parameters are wrapped with a value converted by
 * ICatalogCalculationSrv.
 */
using CMLAPI.Common;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using RENTERIX.PL.Models;
using RENTERIX.PL.ViewModels;
using RENTERIX.SL;
using TCADCATCOM;
using TCADCATCOM.DL.Models;
using TCADCATCOM.PL.Models;
using TCADCATCOM.SL;
using TCADCATCOM.Utils;

namespace RENTERIX.PL.Models
{
    /// <summary>
    /// Holds only static mapping methods; the state it reads is owned by HostApp (services, app
    /// path, image folder, note text) and MainVM (the loaded Revit unit types).
    /// </summary>
    public static class Mapper
    {
        /// <summary>
        /// Maps the catalog info, then builds the tree from model.Data through the list overload,
        /// which passes the catalog and unit definitions down so each leaf can be classed as a note
        /// or a file.
        /// </summary>
        public static CatalogM Map(this Catalog model, System.Collections.Generic.List<CatalogUnitDefinition> catalogUnitDefinitions)
        {
            return new()
            {
                CatalogInfo = model.CatalogInfo.Map(),
                TreeItemsColl = new ObservableCollection<TreeItemM>(model.Data.Map(model, catalogUnitDefinitions))
            };
        }
        /// <summary>
        /// Mirror of the AppSettingsM-to-AppSettings overload below; both copy the same nine
        /// values.
        /// </summary>
        public static AppSettingsM Map(this AppSettings model)
        {
            // ActiveCatalog uses a nested initializer without new, so it sets Uid on the
            // ActiveCatalog object the new settings object already holds; that object must exist
            // after construction or the assignment throws.
            return new()
            {
                ActiveCatalog =
                {
                    Uid = model.ActiveCatalog.Uid,
                },
                IsRTL = model.IsRTL,
                IsCalcViewRTL = model.IsCalcViewRTL,
                SelectionType = model.SelectionType,
                IsShowId = model.IsShowId,
                IsShowItemCategoryName = model.IsShowItemCategoryName,
                IsOnSelectShowOrSelectElements = model.IsOnSelectShowOrSelectElements,
                BrowserFontSize = model.BrowserFontSize,
                CatalogsRootPath = model.CatalogsRootPath,
            };
        }
        /// <summary>
        /// Reverse of the overload above, copying the same values back for saving.
        /// </summary>
        public static AppSettings Map(this AppSettingsM model)
        {
            return new()
            {
                ActiveCatalog =
                {
                    Uid = model.ActiveCatalog.Uid,
                },
                IsRTL = model.IsRTL,
                IsCalcViewRTL = model.IsCalcViewRTL,
                SelectionType = model.SelectionType,
                IsShowId = model.IsShowId,
                IsShowItemCategoryName = model.IsShowItemCategoryName,
                IsOnSelectShowOrSelectElements = model.IsOnSelectShowOrSelectElements,
                BrowserFontSize = model.BrowserFontSize,
                CatalogsRootPath = model.CatalogsRootPath,
            };
        }
        /// <summary>
        /// Any exception during the recursive mapping is logged and swallowed, so the caller gets
        /// the items mapped before the failure, which can be a partial tree, or an empty list when
        /// the input is null.
        /// </summary>
        public static System.Collections.Generic.List<TreeItemM> Map(this System.Collections.Generic.List<TreeItem> treeItems, Catalog catalog,
                                                                     System.Collections.Generic.List<CatalogUnitDefinition> catalogUnitDefinitions)
        {
            // Collects into an ObservableCollection because modelToModelVM adds to the same
            // collection type that TreeItemM.Children uses.
            ObservableCollection<TreeItemM> items = [];
            try { modelToModelVM(treeItems, items, catalog, catalogUnitDefinitions); }
            catch (Exception ex) { HostApp.IHstApp.GetService<ILogSrv>().ERR($"Error Mapping: {ex.Message}"); }
            return items.ToList();
        }
        /// <summary>
        /// Walks the tree depth first: each node is mapped on its own and added to the target
        /// collection, then its children are mapped into that new node's Children, so the output
        /// keeps the input's nesting and order.
        /// </summary>
        private static void modelToModelVM(System.Collections.Generic.List<TreeItem> treeItems, ObservableCollection<TreeItemM> treeItemMs, Catalog catalog, 
            System.Collections.Generic.List<CatalogUnitDefinition> catalogUnitDefinitions)
        {
            // A null list, including a node with no Children list, ends that branch without adding
            // anything.
            if (treeItems != null)
            {
                foreach (var item in treeItems)
                {
                    TreeItemM x = new();
                    x = item.Map(catalog, catalogUnitDefinitions);
                    treeItemMs.Add(x);
                    // The single-item Map does not copy children, so this recursive call is what
                    // fills x.Children.
                    modelToModelVM(item.Children, x.Children, catalog, catalogUnitDefinitions);
                }
            }
        }
        /// <summary>
        /// Only these seven values go back to the data model; Unit, the folder flag and children
        /// are not carried.
        /// </summary>
        public static TreeItem Map(this TreeItemM model)
        {
            return new()
            {
                CatUnitId = model.CatUnitId,
                ItemId = model.ItemId,
                Description = model.Description,
                Quantity = model.Quantity,
                Price = model.Price,
                IsPrice = model.IsPrice,
                ItemCategoryName = model.ItemCategoryName,
            };
        }
        /// <summary>
        /// DisplayName is not passed here, unlike the list overload further down, which sets it
        /// after construction.
        /// </summary>
        public static UnitsCatalog Map(this UnitsCatalogM model)
        {
            return new(model.id, model.UnitValue, model.CalcType);
        }
        /// <summary>
        /// Maps each file-system entry in order; an entry that is neither a directory nor a file
        /// stops the loop with the exception from the dispatcher.
        /// </summary>
        public static System.Collections.Generic.List<TreeItemM> Map(this System.Collections.Generic.List<TreeFileSysData> obj)
        {
            System.Collections.Generic.List<TreeItemM> items = [];
            foreach (var item in obj)
            {
                var x = item.Map();
                items.Add(x);
            }
            return items;
        }
        /// <summary>
        /// Mapper for TreeItem i.e. (Folder, File etc).
        /// </summary>
        /// <param name="model"></param>
        /// <param name="catalog"></param>
        /// <param name="catalogUnitDefinitions"></param>
        /// <returns></returns>
        public static TreeItemM Map(this TreeItem model, Catalog? catalog, System.Collections.Generic.List<CatalogUnitDefinition> catalogUnitDefinitions)
        {
            // The view item always starts collapsed; model.IsExpanded is read only to decide
            // whether the item is a folder.
            TreeItemM item = new()
            {
                ItemId = model.ItemId,
                Description = model.Description,
                Unit = model.Unit,
                CatUnitId = model.CatUnitId,
                ItemCategoryName = model.ItemCategoryName,
                Quantity = model.Quantity,
                Price = model.Price,
                IsPrice = model.IsPrice,
                IsExpanded = false,
            };
            // IF IsExpanded is true, then it is a Directory/Folder
            if (model.IsExpanded)
            {
                // Icons are created anew for every mapped folder from the PNG resources under
                // HostApp.AppPath and the image folder.
                item.Data = new FolderM()
                {
                    ItemId = model.ItemId,
                    Description = model.Description,
                    IconClosed = BitmapHelper.CreateAppIcon(IconSourceType.PngRsrc, "folder_closed", HostApp.AppPath, HostApp._img_dir),
                    IconOpened = BitmapHelper.CreateAppIcon(IconSourceType.PngRsrc, "folder_opened", HostApp.AppPath, HostApp._img_dir),
                };
                // A folder whose description matches HostApp._not_text, ignoring case, is marked
                // as a note on both the item and its data object.
                if (item.Description.Equals(HostApp._not_text, StringComparison.OrdinalIgnoreCase))
                {
                    item.Data.IsNote = true;
                    item.IsNote = true;
                }
            }
            // Otherwise, when a Catalog is given, the item is a File (a note when its unit is of text type)
            else if (catalog is not null)
            {
                // Resolves the unit the item refers to in the catalog, then the catalog unit
                // definition whose UnitValue matches that unit.
                var unitCatalog = catalog.CatalogInfo.FindeUnitCatalogById(model.CatUnitId);
                var catUnitDef = catalogUnitDefinitions.getCatalogUnitDefinitionByUnitValue(unitCatalog);
                // Only a definition with the text calculation type gives a note; no matching
                // definition, or any other type, falls through to the plain file icon.
                if (catUnitDef is not null && catUnitDef.CalcType == CatalogHelper.CalcType.CalcTypeText)
                {
                    item.Data = new FileM()
                    {
                        ItemId = model.ItemId,
                        Description = model.Description,
                        IconClosed = BitmapHelper.CreateAppIcon(IconSourceType.PngRsrc, "comment_white-22_deactivated", HostApp.AppPath, HostApp._img_dir),
                        IconOpened = BitmapHelper.CreateAppIcon(IconSourceType.PngRsrc, "comment_white-22_deactivated", HostApp.AppPath, HostApp._img_dir),
                        IsNote = true
                    };
                    item.IsNote = true;
                }
                else 
                    item.Data = new FileM()
                    {
                        ItemId = model.ItemId,
                        Description = model.Description,
                        IconClosed = BitmapHelper.CreateAppIcon(IconSourceType.PngRsrc, "text_2", HostApp.AppPath, HostApp._img_dir),
                        IconOpened = BitmapHelper.CreateAppIcon(IconSourceType.PngRsrc, "text_2", HostApp.AppPath, HostApp._img_dir),
                    };
            }
            // When the item is not a folder and no catalog was given, Data is left as whatever
            // TreeItemM sets by default.
            return item;
        }
        /// <summary>
        /// Returns the first definition whose UnitValue equals the unit's UnitValue (exact,
        /// case-sensitive string match), or null when none matches.
        /// </summary>
        private static CatalogUnitDefinition? getCatalogUnitDefinitionByUnitValue(this System.Collections.Generic.List<CatalogUnitDefinition> catalogUnitDefinitions, UnitsCatalog unitsCatalog)
        {
            return catalogUnitDefinitions.Find(x => x.UnitValue.Equals(unitsCatalog.UnitValue));
        }
        /// <summary>
        /// Dispatches on the runtime type; TreeDirectoryData is tested first, and any other subtype
        /// throws an exception naming that type.
        /// </summary>
        public static TreeItemM Map(this TreeFileSysData obj)
        {
            if (obj is TreeDirectoryData)
                return (obj as TreeDirectoryData)!.Map();
            else if (obj is TreeFileData)
                return (obj as TreeFileData)!.Map();
            throw new Exception($"Unknown Tree Type: "+ obj.GetType());
        }
        /// <summary>
        /// Copies each Revit unit type in order, each with its own list of calculation units.
        /// </summary>
        public static UnitsRvtCatalogM Map(this UnitsRvtCatalog model)
        {
            UnitsRvtCatalogM item = new();
            foreach (var child in model.UnitsRvts)
            {
                item.UnitsRvts.Add(child.Map());
            }
            return item;
        }
        public static UnitsRvtM Map(this UnitsRvt model)
        {
            UnitsRvtM item = new()
            {
                Uid = model.Uid,
                Type = model.Type,
            };
            foreach (var child in model.Calculation_units)
            {
                item.Calculation_units.Add(child.Map());
            }
            return item;
        }
        /// <summary>
        /// Keeps both Revit mapping strings and carries correction_formula over as
        /// CorrectionFormula.
        /// </summary>
        public static CalculationUnitM Map(this CalculationUnit model)
        {
            return new()
            {
                Uid = model.Uid,
                Name = model.Name,
                rvt_mapping_2020 = model.rvt_mapping_2020,
                rvt_mapping_2023 = model.rvt_mapping_2023,
                CorrectionFormula = model.correction_formula,
            };
        }
        /// <summary>
        /// The tree item's ItemId and Description are both the directory name, while the FolderM's
        /// Description holds the full path.
        /// </summary>
        public static TreeItemM Map(this TreeDirectoryData obj)
        {
            TreeItemM item = new();
            item.ItemId = obj.Name;
            item.Description = item.ItemId!;
            item.Data = new FolderM()
            {
                ItemId = obj.Name,
                Description = obj.FullName,
                IconClosed = BitmapHelper.CreateAppIcon(IconSourceType.PngRsrc, "folder_closed", HostApp.AppPath, HostApp._img_dir),
                IconOpened = BitmapHelper.CreateAppIcon(IconSourceType.PngRsrc, "folder_opened", HostApp.AppPath, HostApp._img_dir),
            };
            // Each child goes back through the TreeFileSysData dispatcher, so subfolders recurse
            // through this method and files through the TreeFileData overload.
            foreach (var child in obj.Childs)
            {
                item.Children.Add(child.Map());
            }

            return item;
        }
        /// <summary>
        /// The catalog's own unit definitions are used both to attach Revit types to the units and
        /// as the configuration's definition list.
        /// </summary>
        public static CatalogInfoM Map(this CatalogInfo model)
        {
            return new()
            {
                Uid = model.Uid,
                Name = model.Name,
                Version = model.Version,
                CreatedDate = model.CreatedDate,
                Description = model.Description,
                Img_base_64 = model.Img_base_64,
                CatalogFullPath = model.CatalogFullPath,
                Units = model.Units.Map(model.CatalogConfiguration.CatalogUnitDefinitions),
                CatalogConfiguration =
                {
                    CatalogUnitDefinitions = model.CatalogConfiguration.CatalogUnitDefinitions,
                    ExcelConfiguration = model.CatalogConfiguration.ExcelConfiguration,
                },
            };
        }
        /// <summary>
        /// Reverse of the Units overload below; the Revit type and calculation unit attached on the
        /// way in are not part of Units and are dropped.
        /// </summary>
        public static Units Map(this UnitsM model)
        {
            return new()
            {
                Units_system = model.Units_system,
                CatalogUnits = model.UnitsCatalogs.Map(),
            };
        }
        public static System.Collections.Generic.List<UnitsCatalog> Map(this ObservableCollection<UnitsCatalogM> model)
        {
            System.Collections.Generic.List<UnitsCatalog> items = [];
            foreach (var item in model)
            {
                // The constructor gets CalcTypeUnknown, but the initializer runs after it and
                // overwrites CalcType with the row's value, so the stored type is the edited one.
                UnitsCatalog unitsCatalog = new(item.id, item.UnitValue, CatalogHelper.CalcType.CalcTypeUnknown)
                {
                    CalcType = item.CalcType,
                    DisplayName = item.DisplayName
                };
                items.Add(unitsCatalog);
            }
            return items;
        }
        /// <summary>
        /// Overwrite the Catalog info of the edited Catalog with the Catalog info of the existing Catalog.
        /// </summary>
        /// <param name="newCat">Generated/edited by user Catalog.</param>
        /// <param name="existingCat">Exsisting Catalog.</param>
        /// <returns>Generated/edited Catalog.</returns>
        public static Catalog OverwriteCatalog(this Catalog newCat, Catalog existingCat)
        {
            // Changes newCat in place and returns the same instance; its tree data is untouched,
            // and only the listed CatalogInfo values are replaced.
            newCat.CatalogInfo.CatalogConfiguration.ExcelConfiguration = existingCat.CatalogInfo.CatalogConfiguration.ExcelConfiguration;
            newCat.CatalogInfo.Uid = existingCat.CatalogInfo.Uid;
            newCat.CatalogInfo.Name = existingCat.CatalogInfo.Name;
            newCat.CatalogInfo.Version = existingCat.CatalogInfo.Version;
            newCat.CatalogInfo.CreatedDate = existingCat.CatalogInfo.CreatedDate;
            newCat.CatalogInfo.Description = existingCat.CatalogInfo.Description;
            newCat.CatalogInfo.Img_base_64 = existingCat.CatalogInfo.Img_base_64;
            newCat.CatalogInfo.CatalogFullPath = existingCat.CatalogInfo.CatalogFullPath;
            // The configuration object itself, including its unit definitions, stays the edited
            // catalog's own; only the ExcelConfiguration set above is taken from the existing one.
            return newCat;
        }
        /// <summary>
        /// Passes the catalog's unit definitions down so each unit row can be matched to its Revit
        /// unit type and calculation unit.
        /// </summary>
        public static UnitsM Map(this Units model, System.Collections.Generic.List<CatalogUnitDefinition> _catalogUnitDefinitions)
        {
            return new()
            {
                Units_system = model.Units_system,
                UnitsCatalogs = model.CatalogUnits.Map(_catalogUnitDefinitions),
            };
        }
        /// <summary>
        /// For each unit, looks up the catalog unit definition with the same UnitValue, finds the
        /// Revit unit type whose Uid equals that definition's CalcTypeUid, and, unless the type is
        /// text, url or note, the calculation unit whose Uid equals CalcTypeUnitsUid.
        /// </summary>
        public static ObservableCollection<UnitsCatalogM> Map(this System.Collections.Generic.List<UnitsCatalog> model, System.Collections.Generic.List<CatalogUnitDefinition> _catalogUnitDefinitions)
        {
            System.Collections.ObjectModel.ObservableCollection<UnitsCatalogM> items = [];
            foreach (var item in model)
            {
                UnitsCatalogM unitsCatalog = new()
                {
                    id = item.id,
                    UnitValue = item.UnitValue,
                };

                // Every row is given the unit types held by MainVM.UnitsRvtCatalogM as its
                // choices, so those types must be loaded before catalogs are mapped.
                unitsCatalog.UnitsRvts = MainVM.UnitsRvtCatalogM.UnitsRvts;

                var unitsRvtM = getUnitRvtTypeByUnitVal(item.UnitValue, _catalogUnitDefinitions);
                // With no matching definition or type, UnitsRvt and CalculationUnit stay at their
                // defaults for this row.
                if (unitsRvtM is not null)
                {
                    unitsCatalog.UnitsRvt = unitsRvtM;
                    // Type is compared case-sensitively here; text, url and note types carry no
                    // calculation unit.
                    if (!unitsRvtM.Type.Equals("text") && !unitsRvtM.Type.Equals("url") && !unitsRvtM.Type.Equals("note"))
                    {
                        // The lookup can still return null when no calculation unit has the
                        // definition's CalcTypeUnitsUid, in which case CalculationUnit is null.
                        unitsCatalog.CalculationUnit = getCalculateRvtUnitById(item.UnitValue, unitsRvtM, _catalogUnitDefinitions)!;
                    }
                }
                // CalcType and DisplayName are copied last, independent of whether the Revit
                // lookups found anything.
                unitsCatalog.CalcType = item.CalcType;
                unitsCatalog.DisplayName = item.DisplayName;
                items.Add(unitsCatalog);
            }
            return items;
        }
        /// <summary>
        /// Two-step lookup: first the definition by exact UnitValue, then the first loaded unit
        /// type whose Uid equals its CalcTypeUid; either miss returns null.
        /// </summary>
        private static UnitsRvtM? getUnitRvtTypeByUnitVal(string unitValue, System.Collections.Generic.List<CatalogUnitDefinition> _catalogUnitDefinitions)
        {
            var catUnitDef = _catalogUnitDefinitions.Find(x => x.UnitValue.Equals(unitValue));
            if (catUnitDef is null) return null;

            return MainVM.UnitsRvtCatalogM.UnitsRvts.ToList().Find(x => x.Uid.Equals(catUnitDef.CalcTypeUid));
        }
        /// <summary>
        /// Repeats the definition lookup by UnitValue, then scans the type's calculation units for
        /// one whose Uid equals CalcTypeUnitsUid ignoring case.
        /// </summary>
        private static CalculationUnitM? getCalculateRvtUnitById(string unitValue, UnitsRvtM unitsRvtM, System.Collections.Generic.List<CatalogUnitDefinition> _catalogUnitDefinitions)
        {
            var catUnitDef = _catalogUnitDefinitions.Find(x => x.UnitValue.Equals(unitValue));
            if (catUnitDef is null) return null;
            foreach (CalculationUnitM item in unitsRvtM.Calculation_units)
            {
                if (item.Uid.Equals(catUnitDef.CalcTypeUnitsUid, StringComparison.OrdinalIgnoreCase))
                    return item;
            }
            return null;
        }
        /// <summary>
        /// Maps exactly four levels: top items, their children, types (flagged IsRvtObj and IsType)
        /// and instances (flagged IsInstance and IsRvtObj); all are made visible, and anything
        /// below the fourth level is not mapped.
        /// </summary>
        public static ObservableCollection<SelectedTreeViewItemM> Map(this SelectedCatalogTreeViewItem model)
        {
            ObservableCollection<SelectedTreeViewItemM> items = [];
            foreach (var item in model.SelectedTreeViewItems)
            {
                // The single-item Map copies titles, ids and catalog ids but not Childs, so the
                // loops below build each level.
                var item1 = item.Map();
                item1.IsVisible = true;
                foreach (var item2 in item.Childs)
                {
                    var item3 = item2.Map();
                    item3.IsVisible = true;
                    item1.Childs.Add(item3);
                    foreach (var item4 in item2.Childs)
                    {
                        var item5 = item4.Map();
                        item5.IsVisible = true;
                        item5.IsRvtObj = true;
                        item5.IsType = true;
                        item3.Childs.Add(item5);
                        foreach (var item6 in item4.Childs)
                        {
                            var item7 = item6.Map();
                            item7.IsVisible = true;
                            item7.IsInstance = true;
                            item7.IsRvtObj = true;
                            item5.Childs.Add(item7);
                        }
                    }
                }
                items.Add(item1);
            }
            return items;
        }
        public static SelectedTreeViewItemM Map(this SelectedTreeViewItem model)
        {
            SelectedTreeViewItemM item = new()
            {
                Title = model.Title,
                RvtObjId = model.RvtObjId,
                Type_Uid = model.Type_Uid,
                Inst_UId = model.Inst_UId,
                Inst_Category_Name = model.Inst_Category_Name,
                Type_FamilyName = model.Type_FamilyName,
                Type_Name = model.Type_Name,
            };
            // Each catalog id becomes a new CatalogIdM holding only the Id.
            foreach (var catalogItem in model.CatalogIds)
            {
                CatalogIdM catalogIdM = new() { Id = catalogItem.Id };
                item.CatalogIds.Add(catalogIdM);
            }
            return item;
        }
        /// <summary>
        /// Mapper for TreeItem i.e. File.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static TreeItemM Map(this TreeFileData obj)
        {
            TreeItemM item = new();
            item.ItemId = obj.Name;
            item.Description = item.ItemId!;
            item.Data = new FileM()
            {
                ItemId = item.ItemId,
                Description = obj.FullName,
                IconClosed = BitmapHelper.CreateAppIcon(IconSourceType.PngRsrc, "catalogic_excel", HostApp.AppPath, HostApp._img_dir),
                IconOpened = BitmapHelper.CreateAppIcon(IconSourceType.PngRsrc, "catalogic_blue_plus_yellowfolder", HostApp.AppPath, HostApp._img_dir),
            };

            return item;
        }
        /// <summary>
        /// Converts the edited catalog ids back, one CatalogItem per id, in order.
        /// </summary>
        public static System.Collections.Generic.List<CatalogItem> Map(this ObservableCollection<CatalogIdM> model)
        {
            System.Collections.Generic.List<CatalogItem> items = [];
            foreach (var item in model)
            {
                items.Add(item.Map());
            }
            return items;
        }

        public static CatalogItem Map(this CatalogIdM model)
        {
            return new(model.Id);
        }
        /// <summary>
        /// Rows with no Revit unit type, or with the UI_NONE_UNIT placeholder, are left out, so
        /// only units linked to a type become definitions.
        /// </summary>
        public static System.Collections.Generic.List<CatalogUnitDefinition> MapCatUnitDefColl(this ObservableCollection<UnitsCatalogM> model)
        {
            System.Collections.Generic.List<CatalogUnitDefinition> items = [];
            foreach (var item in model)
            {
                if (!string.IsNullOrEmpty(item.UnitsRvt.Uid) && !item.UnitsRvt.Uid.Equals(GlobalVariables.UI_NONE_UNIT))
                {
                    items.Add(item.MapCatUnitDef());
                }
            }
            return items;
        }
        /// <summary>
        /// Inverse of the unit lookup above: the type's Uid becomes CalcTypeUid, and
        /// CalcTypeUnitsUid is the type name for text, url and note (matched ignoring case) or the
        /// chosen calculation unit's Uid otherwise.
        /// </summary>
        public static CatalogUnitDefinition MapCatUnitDef(this UnitsCatalogM model)
        {
            CatalogUnitDefinition unitDefinition = new();
            unitDefinition.UnitValue = model.UnitValue;
            unitDefinition.CalcTypeUid = model.UnitsRvt.Uid;
            if (model.UnitsRvt.Uid.Equals("text", StringComparison.OrdinalIgnoreCase))
            {
                unitDefinition.CalcTypeUnitsUid = "text";
            }
            else if (model.UnitsRvt.Uid.Equals("url", StringComparison.OrdinalIgnoreCase))
            {
                unitDefinition.CalcTypeUnitsUid = "url";
            }
            else if (model.UnitsRvt.Uid.Equals("note", StringComparison.OrdinalIgnoreCase))
            {
                unitDefinition.CalcTypeUnitsUid = "note";
            }
            else unitDefinition.CalcTypeUnitsUid = model.CalculationUnit.Uid;
            return unitDefinition;
        }
        /// <summary>
        /// Copies the rows into a new list first, then maps each one; a row that fails is still
        /// added, with only the fields set before the failure.
        /// </summary>
        public static ObservableCollection<CalculateItemM> MapToCalcItemM(this System.Collections.Generic.List<dynamic> modelObj)
        {
            ObservableCollection<CalculateItemM> result = [];
            System.Collections.Generic.List<dynamic> list = [.. modelObj];
            foreach (var model in list) result.Add(_mapToCalcItemM(model));
            return result;
        }
        /// <summary>
        /// Fields are cast one by one in this order; a missing member or failed cast is logged and
        /// stops the copying, leaving the remaining fields at their defaults.
        /// </summary>
        private static CalculateItemM _mapToCalcItemM(dynamic model)
        {
            CalculateItemM calculateItemM = new();
            try
            {
                calculateItemM.Id = (string)model.Id;
                // Units is filled from the row's UnitDekelValue member.
                calculateItemM.Units = (string)model.UnitDekelValue;
                calculateItemM.Price = (double)model.UnitPrice;
                calculateItemM.Sum = (double)model.TotalPrice;
                calculateItemM.TotalValue = (double)model.TotalValue;
                calculateItemM.ItemCategoryName = (string)model.ItemCategoryName;
                calculateItemM.Quantity = (int)model.Qty;
                calculateItemM.Description = (string)model.Description;
                calculateItemM.InstanceList = (System.Collections.Generic.List<long>)model.InstanceList;
            }
            catch (Exception ex) { HostApp.IHstApp.GetService<ILogSrv>().ERR("_mapToResult : " + ex.Message); }

            return calculateItemM;
        }
        /// <summary>
        /// Unlike the calculation-item mapper, there is no catch here, so one row with a missing
        /// member or bad cast throws out of the whole call and no result is returned.
        /// </summary>
        public static ObservableCollection<CommonCalcReportM> MapToResult1(this System.Collections.Generic.List<dynamic> modelObj)
        {
            ObservableCollection<CommonCalcReportM> result = [];
            System.Collections.Generic.List<dynamic> list = [.. modelObj];
            foreach (var model in list)
            {
                CommonCalcReportM item = new();
                item.Uid = (string)model.Uid;
                item.CatalogId = (string)model.CatalogId;
                item.Units = (string)model.Units;
                item.UnitPrice = (double)model.UnitPrice;
                item.Qty = (double)model.Qty;
                item.TotalPrice = (double)model.TotalPrice;
                item.Description = (string)model.Description;
                item.InstId = (long)model.InstId;
                item.UnitDekelValue = (string)model.UnitDekelValue;
                item.ItemCategoryName = (string)model.ItemCategoryName;
                item.Room_name = (string)model.Room_name;
                item.Room_number = (string)model.Room_number;
                item.Inst_Category_Name = (string)model.Inst_Category_Name;
                item.Type_FamilyName = (string)model.Type_FamilyName;
                item.Type_Name = (string)model.Type_Name;
                result.Add(item);
            }
            return result;
        }
        /// <summary>
        /// Builds selection items from rows with InstId, Type_Id and CatalogId: a (Type_Id,
        /// CatalogId) group is kept only when its row count equals the number of distinct
        /// instances. Example: instances 101 and 102, both Type_Id 7 with CatalogId c1, give a
        /// count of 2, the group (7, c1) has 2 rows, so one item with Instance_Ids [101, 102] is
        /// added.
        /// </summary>
        public static ObservableCollection<SelectedCatalogItemM> MapToSelectedCatItems(this System.Collections.Generic.List<dynamic> modelObj)
        {
            ObservableCollection<SelectedCatalogItemM> result = [];
            System.Collections.Generic.List<dynamic> list = [.. modelObj];
            // Number of distinct instances
            var columnCount = list.GroupBy(x => x.InstId).ToList().Count();
            // Same elmnt type in all rooms can become into one Item With Instance Ids
            var sameElmntInstsInMoreThanOneRoomM = list.GroupBy(x => new { x.InstId, x.CatalogId }).ToList();
            var sameElmntInEvryRoomInstsM = list.GroupBy(x => new { x.Type_Id, x.CatalogId }).ToList();
            // With one row per instance and catalog id, these groups hold a single row each, so
            // this loop adds nothing once there are two or more instances.
            foreach (var group in sameElmntInstsInMoreThanOneRoomM)
            {
                // With a single instance every such group is also kept by the loop below.
                if (columnCount > 1 && group.Count() == columnCount)
                {
                    // The first row of the group supplies all the item's values.
                    SelectedCatalogItemM item = MapToSelectedCatItem(group.First());
                    result.Add(item);
                }
            }
            foreach (var group in sameElmntInEvryRoomInstsM)
            {
                if (group.Count() == columnCount)
                {
                    SelectedCatalogItemM item = MapToSelectedCatItem(group.First());
                    // Collects the InstId of every row in the group, in row order; repeated rows
                    // give repeated ids.
                    item.Instance_Ids = getAllInstanceIds([.. group]);
                    result.Add(item);
                }
            }
            return result;
        }
        private static System.Collections.Generic.List<long> getAllInstanceIds(System.Collections.Generic.List<dynamic> elmnts)
        {
            System.Collections.Generic.List<long> result = [];
            foreach (var items in elmnts)
            {
                result.Add(items.InstId);
            }
            return result;
        }
        /// <summary>
        /// Reads Type_Id, CatalogId, UnitDekelValue, Description, UnitPrice and Definition from the
        /// row; a missing member or failed cast throws to the caller.
        /// </summary>
        private static SelectedCatalogItemM MapToSelectedCatItem(dynamic model)
        {
            SelectedCatalogItemM item = new();
            item.Type_Id = (long)model.Type_Id;
            item.Catalog_id = (string)model.CatalogId;
            item.UnitCatValue = (string)model.UnitDekelValue;
            item.Description = (string)model.Description;
            item.Unit_price = (double)model.UnitPrice;
            item.Definition = (string)model.Definition;
            return item;
        }
        /// <summary>
        /// Treats the dynamic model as a string-keyed dictionary, which holds for ExpandoObject
        /// rows; any other kind of object fails the cast rather than returning false.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        private static bool isContainProp(dynamic model, string propName)
        {
            if (((System.Collections.Generic.IDictionary<string, dynamic>)model).ContainsKey(propName))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Builds a copy shown expanded, visible and matching the search; Data is assigned, not
        /// rebuilt, so the copy and the source share one data object.
        /// </summary>
        public static TreeItemM MapToTreeM(this TreeItemM model)
        {
            TreeItemM item = new()
            {
                ItemId = model.ItemId,
                Description = model.Description,
                Unit = model.Unit,
                CatUnitId = model.CatUnitId,
                Quantity = model.Quantity,
                Price = model.Price,
                IsPrice = model.IsPrice,
                IsExpanded = true,
                IsMatchSearchCriteria = true,
                IsVisible = true,
                Data = model.Data,
                IsNote = model.IsNote,
            };
            item.Data.IsNote = model.Data.IsNote;
            return item;
        }
        /// <summary>
        /// Wraps every parameter in order, using the same Revit mapping and correction formula for
        /// all of them.
        /// </summary>
        public static ObservableCollection<ParameterM> Map(this System.Collections.Generic.List<Autodesk.Revit.DB.Parameter> model, string rvt_mapping, string correctionFormula)
        {
            ObservableCollection<ParameterM> paramsM = [];
            foreach (var item in model)
            {
                paramsM.Add(item.Map(rvt_mapping, correctionFormula));
            }
            return paramsM;
        }
        private static ParameterM Map(this Autodesk.Revit.DB.Parameter model, string rvt_mapping, string correctionFormula)
        {
            // The calculation service is resolved for each parameter from HostApp.
            var calcSrv = HostApp.IHstApp.GetService<ICatalogCalculationSrv>();
            ParameterM item = new()
            {
                ParameterName = model.Definition.Name,
                StringValue = model.AsValueString(),
            };
            if (RvtVersionHelper.IsBuildInParameter(model)) item.IsBuiltInParameter = true;
            // The converted value comes from the calculation service, given the mapping, the
            // correction formula and the parameter itself, while StringValue keeps Revit's own
            // display string.
            item.ConvertParamValue = calcSrv.ConvertParamValue(rvt_mapping, correctionFormula, model);
            item.Rvt_Mapping = rvt_mapping;
            // Keeps the Revit parameter itself so later code can work with it directly.
            item.RvtParameterObj = model;
            return item;
        }
        /// <summary>
        /// Takes only category, family, type name and instance uid from the row; a missing member
        /// throws to the caller.
        /// </summary>
        public static RvtSelectedElmntM MapToRvtSelectedElement(dynamic model)
        {
            RvtSelectedElmntM item = new();
            item.CategoryName = (string)model.Inst_Category_Name;
            item.FamilyName = (string)model.Type_FamilyName;
            item.TypeName = (string)model.Type_Name;
            item.Inst_UId = (string)model.Inst_UId;

            return item;
        }
        /// <summary>
        /// Copies each Excel layout setting field by field into the data model.
        /// </summary>
        public static ExcelConfiguration Map(this ExcelConfigurationM model)
        {
            return new()
            {
                IndexShit = model.IndexShit,
                StartRow = model.StartRow,
                MaxAmountColumns = model.MaxAmountColumns,
                ItemId = model.ItemId,
                Description = model.Description,
                Unit = model.Unit,
                Quantity = model.Quantity,
                Price = model.Price,
                ItemCategoryName = model.ItemCategoryName,
            };
        }
    }
}

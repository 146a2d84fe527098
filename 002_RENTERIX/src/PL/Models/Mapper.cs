/*
 * Converts between the stored catalog, settings and unit data models and the observable models the
 * UI binds to, in both directions, mostly as static extension methods named Map. A catalog tree is
 * mapped top-down: Map(Catalog) maps the catalog info, then modelToModelVM walks each TreeItem's
 * Children recursively and picks folder or file data, icons and note flags for each node. For that
 * choice it looks up the node's catalog unit in the supplied unit definitions. Unit mapping reads
 * the shared MainVM.UnitsRvtCatalogM, so that catalog must be loaded before catalog units are
 * mapped. The RibbonCommands helpers take List<object> rows and read their properties by name at
 * runtime through dynamic, so a row without an expected property makes the runtime binder throw.
 */
using Autodesk.Revit.DB;
using static RENTERIX.HostApp;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TCADCATCOM.DL.Models;
using TCADCATCOM.PL.Models;
using TCADCATCOM.SL;
using TCADCATCOM.Utils;
using RENTERIX.PL.ViewModels;
using RENTERIX.SL;
using Units = TCADCATCOM.DL.Models.Units;
namespace RENTERIX.PL.Models
{
    public static class Mapper
    {
        /// <summary>
        /// The definitions list is passed down to every tree node and decides which leaf rows
        /// become notes.
        /// </summary>
        public static CatalogM Map(this Catalog model, List<CatalogUnitDefinition> catalogUnitDefinitions)
        {
            var catVm = new CatalogM();
            // Units inside the catalog info are mapped with the catalog's own unit definitions,
            // not with the catalogUnitDefinitions argument.
            catVm.CatalogInfo = model.CatalogInfo.Map();
            // Tree mapping logs and swallows its own exceptions, so an error here yields a
            // truncated tree rather than a failed catalog.
            catVm.TreeItemsColl = new ObservableCollection<TreeItemM>(model.Data.Map(model, catalogUnitDefinitions));
            return catVm;
        }//Map



        /// <summary>
        /// Only ActiveCatalog.Uid is assigned, so the new AppSettingsM must already hold an
        /// ActiveCatalog object. The copied field set must match the reverse Map below, or a save
        /// and reload round trip drops settings.
        /// </summary>
        public static AppSettingsM Map(this AppSettings model)
        {
            var vm = new AppSettingsM();
            vm.ActiveCatalog.Uid = model.ActiveCatalog.Uid;
            vm.IsRTL = model.IsRTL;
            vm.IsCalcViewRTL = model.IsCalcViewRTL;
            vm.SelectionType = model.SelectionType;
            vm.IsShowId = model.IsShowId;
            vm.IsShowItemCategoryName = model.IsShowItemCategoryName;
            vm.IsOnSelectShowOrSelectElements = model.IsOnSelectShowOrSelectElements;
            vm.BrowserFontSize = model.BrowserFontSize;
            vm.CatalogsRootPath = model.CatalogsRootPath;
            vm.WebServiceUrl = model.WebServiceUrl;
            return vm;
        }//Map

        /// <summary>
        /// Reverse of the mapping above. It also writes into the ActiveCatalog object of the new
        /// AppSettings instead of replacing it.
        /// </summary>
        public static AppSettings Map(this AppSettingsM model)
        {
            var vm = new AppSettings();
            vm.ActiveCatalog.Uid = model.ActiveCatalog.Uid;
            vm.IsRTL = model.IsRTL;
            vm.IsCalcViewRTL = model.IsCalcViewRTL;
            vm.SelectionType = model.SelectionType;
            vm.IsShowId = model.IsShowId;
            vm.IsShowItemCategoryName = model.IsShowItemCategoryName;
            vm.IsOnSelectShowOrSelectElements = model.IsOnSelectShowOrSelectElements;
            vm.BrowserFontSize = model.BrowserFontSize;
            vm.CatalogsRootPath = model.CatalogsRootPath;
            vm.WebServiceUrl = model.WebServiceUrl;
            return vm;
        }//Map


        /// <summary>
        /// The nodes are collected in an ObservableCollection so the recursion can add children
        /// straight into each TreeItemM.Children, then copied to a List. On any exception the error
        /// is logged, and the nodes mapped before the failure are returned.
        /// </summary>
        public static List<TreeItemM> Map(this List<TreeItem> treeItems, Catalog catalog, List<CatalogUnitDefinition> catalogUnitDefinitions)
        {
            var items = new ObservableCollection<TreeItemM>();

            try
            {
                modelToModelVM(treeItems, items, catalog, catalogUnitDefinitions);
            }//try
            catch (Exception ex)
            {
                IHstApp.GetService<ILogSrv>().ERR("Mapper.Map: " + ex.Message);
            }//catch
            return items.ToList();
        }//Map

        /// <summary>
        /// Depth-first: each item is added to its parent's collection before its own Children are
        /// mapped into the new node's Children, so the output keeps the input order at every level.
        /// A null list, at the root or as any item's Children, simply ends that branch.
        /// </summary>
        private static void modelToModelVM(List<TreeItem> treeItems, ObservableCollection<TreeItemM> treeItemMs, Catalog catalog, List<CatalogUnitDefinition> catalogUnitDefinitions)
        {
            if (treeItems != null)
            {
                foreach (var item in treeItems)
                {
                    var itemVM = new TreeItemM();
                    itemVM = Map(item, catalog, catalogUnitDefinitions);
                    treeItemMs.Add(itemVM);
                    // Recursion depth equals tree depth. The same catalog and definitions reach
                    // every level.
                    modelToModelVM(item.Children, itemVM.Children, catalog, catalogUnitDefinitions);
                }//foreach
            }
        }

        /// <summary>
        /// Reverse mapping copies only these six fields. Unit, IsExpanded, Data and Children are
        /// not carried back to the stored TreeItem.
        /// </summary>
        public static TreeItem Map(this TreeItemM model)
        {
            var vm = new TreeItem();
            vm.CatUnitId = model.CatUnitId;
            vm.ItemId = model.ItemId;
            vm.Description = model.Description;
            vm.Quantity = model.Quantity;
            vm.Price = model.Price;
            vm.ItemCategoryName = model.ItemCategoryName;
            return vm;
        }//Map

        public static UnitsCatalog Map(this UnitsCatalogM model)
        {
            var vm = new UnitsCatalog(model.id, model.UnitValue, model.CalcType);
            return vm;
        }//Map

        /// <summary>
        /// Each entry is dispatched by its runtime type. An entry that is neither a directory nor a
        /// file throws and stops the whole list.
        /// </summary>
        public static List<TreeItemM> Map(this List<TreeFileSysData> obj)
        {
            var tList = new List<TreeItemM>();
            foreach (var o in obj)
            {
                var t = Map(o);
                tList.Add(t);
            }
            return tList;
        }//Map

        /// <summary>
        /// On the stored item, IsExpanded marks a folder row. The UI node itself always starts
        /// collapsed.
        /// </summary>
        public static TreeItemM Map(this TreeItem model, Catalog catalog, List<CatalogUnitDefinition> catalogUnitDefinitions)
        {
            var vm = new TreeItemM();
            vm.ItemId = model.ItemId;
            vm.Description = model.Description;
            vm.Unit = model.Unit;
            vm.CatUnitId = model.CatUnitId;
            vm.ItemCategoryName = model.ItemCategoryName;
            vm.Quantity = model.Quantity;
            vm.Price = model.Price;
            vm.IsExpanded = false;
            if (model.IsExpanded)
            {
                vm.Data = new FolderM()
                {
                    ItemId = model.ItemId,
                    Description = model.Description,
                    IconClosed = BitmapHelper.CreateAppIcon(IconSourceType.File, "folder_16px.ico", HostApp.AppPath, HostApp._img_dir, ""),
                    IconOpened = BitmapHelper.CreateAppIcon(IconSourceType.File, "folder_16px.ico", HostApp.AppPath, HostApp._img_dir, "")
                };
                // A folder whose description equals this fixed label, ignoring case, is flagged as
                // a note on both its FolderM data and the tree node.
                if (vm.Description.Equals("הערה", StringComparison.OrdinalIgnoreCase))
                {
                    vm.Data.IsNote = true;
                    vm.IsNote = true;
                }
            }// if IsExpended=true
            else
            {
                // With no catalog, a leaf node gets no Data object at all.
                if (catalog != null)
                {
                    // If the unit lookup yields nothing, the helper below returns null, so the row
                    // falls into the plain-file branch.
                    var catUnit = catalog.CatalogInfo.FindeUnitCatalogById(model.CatUnitId);
                    var catUnitDef = getCatalogUnitDefinitionByUnitValue(catalogUnitDefinitions, catUnit);
                    // Only a unit whose definition has the noteCalc calculation type turns a leaf
                    // into a note row with the blue text icon. Any other unit, or none, gives the
                    // plain file icon.
                    if (catUnitDef != null && catUnitDef.CalcType == CatalogHelper.CalcType.noteCalc)
                    {
                        vm.Data = new FileM()
                        {
                            ItemId = model.ItemId,
                            Description = model.Description,
                            IconClosed = BitmapHelper.CreateAppIcon(IconSourceType.File, "file_blue_text_16px.png", HostApp.AppPath, HostApp._img_dir, ""),
                            IconOpened = BitmapHelper.CreateAppIcon(IconSourceType.File, "file_blue_text_16px.png", HostApp.AppPath, HostApp._img_dir, ""),
                            IsNote = true
                        };
                        vm.IsNote = true;
                    }//שורת כיתוב
                    else
                    {
                        vm.Data = new FileM()
                        {
                            ItemId = model.ItemId,
                            Description = model.Description,
                            IconClosed = BitmapHelper.CreateAppIcon(IconSourceType.File, "file_16px.png", HostApp.AppPath, HostApp._img_dir, ""),
                            IconOpened = BitmapHelper.CreateAppIcon(IconSourceType.File, "file_16px.png", HostApp.AppPath, HostApp._img_dir, "")
                        };
                    }//else ItemFile

                }
            }// else IsExpended=false

            return vm;
        }//Map

        /// <summary>
        /// Matches on UnitValue with case-sensitive Equals. Find returns the first match, so a
        /// duplicate UnitValue resolves to the earliest definition.
        /// </summary>
        private static CatalogUnitDefinition getCatalogUnitDefinitionByUnitValue(this List<CatalogUnitDefinition> catalogUnitDefinitions, UnitsCatalog? unitsCatalog)
        {
            if (unitsCatalog == null)
                return null;
            return catalogUnitDefinitions.Find(x => x.UnitValue.Equals(unitsCatalog.UnitValue));
        }//Map

        /// <summary>
        /// TreeDirectoryData is tested first. Both branches call the typed overloads below, which
        /// build the folder or file node.
        /// </summary>
        public static TreeItemM Map(this TreeFileSysData obj)
        {
            if (obj is TreeDirectoryData)
            {
                var model = obj as TreeDirectoryData;
                return Map(model);
            }
            else if (obj is TreeFileData)
            {
                var model = obj as TreeFileData;
                return Map(model);
            }
            else
            {
                // The message carries the runtime type name so the unhandled kind can be
                // identified from the log.
                throw new Exception($"Mapper.Map: Unknowen object type. Type={obj.GetType()}");
            }
        }//Map

        /// <summary>
        /// Deep maps the Revit unit type catalog: every UnitsRvt and each of its calculation units
        /// becomes a new view-model object.
        /// </summary>
        public static UnitsRvtCatalogM Map(this UnitsRvtCatalog model)
        {
            var vm = new UnitsRvtCatalogM();
            foreach (var item in model.UnitsRvts)
            {
                vm.UnitsRvts.Add(item.Map());
            }//foreach
            return vm;
        }//Map
        public static UnitsRvtM Map(this UnitsRvt model)
        {
            var vm = new UnitsRvtM();
            vm.Uid = model.Uid;
            vm.Type = model.Type;
            foreach (var item in model.Calculation_units)
            {
                vm.Calculation_units.Add(item.Map());
            }//foreach
            return vm;
        }//Map

        /// <summary>
        /// Both Revit mapping fields are carried unchanged. The lower-case correction_formula feeds
        /// CorrectionFormula.
        /// </summary>
        public static CalculationUnitM Map(this CalculationUnit model)
        {
            var vm = new CalculationUnitM();
            vm.Uid = model.Uid;
            vm.Name = model.Name;
            vm.rvt_mapping_2020 = model.rvt_mapping_2020;
            vm.rvt_mapping_2023 = model.rvt_mapping_2023;
            vm.CorrectionFormula = model.correction_formula;
            return vm;
        }//Map

        /// <summary>
        /// ItemId and Description hold the short directory name. The full path is kept only in the
        /// FolderM's Description.
        /// </summary>
        public static TreeItemM Map(this TreeDirectoryData obj)
        {
            var vm = new TreeItemM();
            vm.ItemId = obj.Name;
            vm.Description = vm.ItemId;
            vm.Data = new FolderM()
            {
                ItemId = obj.Name,
                Description = obj.FullName,
                IconClosed = BitmapHelper.CreateAppIcon(IconSourceType.File, "folder_16px.ico", HostApp.AppPath, HostApp._img_dir, ""),
                IconOpened = BitmapHelper.CreateAppIcon(IconSourceType.File, "folder_16px.ico", HostApp.AppPath, HostApp._img_dir, "")
            };

            // Each child goes back through Map(TreeFileSysData), so nested directories are mapped
            // to any depth, and an unknown child type throws.
            foreach (var item in obj.Childs)
            {
                vm.Children.Add(Map(item));
            }//foreach
            return vm;
        }//Map

        /// <summary>
        /// Unit rows are resolved against this catalog's own CatalogUnitDefinitions, so each row's
        /// Revit unit type and calculation unit come from the same configuration that is assigned
        /// below.
        /// </summary>
        public static CatalogInfoM Map(this CatalogInfo model)
        {
            var vm = new CatalogInfoM();
            vm.Uid = model.Uid;
            vm.Name = model.Name;
            vm.Version = model.Version;
            vm.CreatedDate = model.CreatedDate;
            vm.Description = model.Description;
            vm.Img_base_64 = model.Img_base_64;
            vm.CatalogFullPath = model.CatalogFullPath;
            vm.Units = model.Units.Map(model.CatalogConfiguration.CatalogUnitDefinitions);
            vm.CatalogConfiguration.CatalogUnitDefinitions = model.CatalogConfiguration.CatalogUnitDefinitions;
            vm.CatalogConfiguration.ExcelConfiguration = model.CatalogConfiguration.ExcelConfiguration;
            return vm;
        }//Map

        public static Units Map(this UnitsM model)
        {
            var vm = new Units();
            vm.Units_system = model.Units_system;
            vm.CatalogUnits = model.UnitsCatalogs.Map();
            return vm;
        }//Map
        /// <summary>
        /// Only id, UnitValue, CalcType and DisplayName are kept. The Revit unit type and
        /// calculation unit chosen in the UI are persisted separately through MapCatUnitDefColl.
        /// </summary>
        public static List<UnitsCatalog> Map(this ObservableCollection<UnitsCatalogM> model)
        {
            var list = new List<UnitsCatalog>();
            foreach (var item in model)
            {
                var y = new UnitsCatalog(item.id, item.UnitValue);
                y.CalcType = item.CalcType;
                y.DisplayName = item.DisplayName;
                list.Add(y);
            }//foreach
            return list;
        }//Map

        /// <summary>
        /// Mutates and returns newCat: it keeps newCat's tree data but takes identity, description,
        /// image, path and configuration from existingCat. Only CreatedDate is reset, to today's
        /// date formatted yy-MM-dd.
        /// </summary>
        public static Catalog OverwriteCatalog(this Catalog newCat, Catalog existingCat)
        {
            newCat.CatalogInfo.CatalogConfiguration.ExcelConfiguration = existingCat.CatalogInfo.CatalogConfiguration.ExcelConfiguration;
            newCat.CatalogInfo.Uid = existingCat.CatalogInfo.Uid;
            newCat.CatalogInfo.Name = existingCat.CatalogInfo.Name;
            newCat.CatalogInfo.Version = existingCat.CatalogInfo.Version;
            newCat.CatalogInfo.CreatedDate = DateTime.Now.ToString("yy-MM-dd");
            newCat.CatalogInfo.Description = existingCat.CatalogInfo.Description;
            newCat.CatalogInfo.Img_base_64 = existingCat.CatalogInfo.Img_base_64;
            newCat.CatalogInfo.CatalogFullPath = existingCat.CatalogInfo.CatalogFullPath;
            // The whole configuration object, including the unit definitions, is replaced with the
            // existing catalog's.
            newCat.CatalogInfo.CatalogConfiguration = existingCat.CatalogInfo.CatalogConfiguration;
            return newCat;
        }

        public static UnitsM Map(this Units model, List<CatalogUnitDefinition> _catalogUnitDefinitions)
        {
            var vm = new UnitsM();
            vm.Units_system = model.Units_system;
            vm.UnitsCatalogs = model.CatalogUnits.Map(_catalogUnitDefinitions);
            return vm;
        }//Map

        /// <summary>
        /// Builds one UnitsCatalogM per stored unit and resolves its Revit unit type and
        /// calculation unit from the definitions through MainVM's shared catalog.
        /// </summary>
        public static ObservableCollection<UnitsCatalogM> Map(this List<UnitsCatalog> model, List<CatalogUnitDefinition> _catalogUnitDefinitions)
        {
            var colVm = new ObservableCollection<UnitsCatalogM>();
            foreach (var item in model)
            {
                var vm = new UnitsCatalogM();
                vm.id = item.id;
                vm.UnitValue = item.UnitValue;
                // Every row gets the same collection of Revit unit types from MainVM as its choice
                // list.
                vm.UnitsRvts = MainVM.UnitsRvtCatalogM.UnitsRvts;
                // When no definition matches the row's UnitValue, UnitsRvt and CalculationUnit are
                // left unset.
                var unitRvt = getUnitRvtTypeByUnitVal(item.UnitValue, _catalogUnitDefinitions);
                if (unitRvt != null)
                {
                    vm.UnitsRvt = unitRvt;
                    // Types "Note", "none" and the empty string carry no calculation unit. These
                    // comparisons are case-sensitive.
                    if (!unitRvt.Type.Equals("Note") && !unitRvt.Type.Equals("none") && !unitRvt.Type.Equals(""))
                    {
                        vm.CalculationUnit = getCalculateRvtUnitById(item.UnitValue, unitRvt, _catalogUnitDefinitions);
                    }
                }// if unit is found in _catalogUnitDefinitions
                vm.CalcType = item.CalcType;
                vm.DisplayName = item.DisplayName;
                colVm.Add(vm);
            }//foreach
            return colVm;
        }//Map

        /// <summary>
        /// Two-step lookup: UnitValue to CatalogUnitDefinition, then the definition's CalcTypeUid
        /// to a UnitsRvtM in MainVM's catalog. It returns null if either step finds nothing.
        /// </summary>
        private static UnitsRvtM? getUnitRvtTypeByUnitVal(string unitValue, List<CatalogUnitDefinition> _catalogUnitDefinitions)
        {
            var catUnitDef = _catalogUnitDefinitions.Find(x => x.UnitValue.Equals(unitValue));
            if (catUnitDef == null)
                return null;
            else
            {
                var unitRvt = MainVM.UnitsRvtCatalogM.UnitsRvts.ToList().Find(x => x.Uid.Equals(catUnitDef.CalcTypeUid));
                return unitRvt;
            }
        }//Map
        /// <summary>
        /// The definition is looked up again by UnitValue, then its CalcTypeUnitsUid is matched
        /// case-insensitively against the unit type's calculation units. For example,
        /// CalcTypeUnitsUid "LEN" matches a unit whose Uid is "len". The first match wins, and null
        /// means none matched.
        /// </summary>
        private static CalculationUnitM? getCalculateRvtUnitById(string unitValue, UnitsRvtM unitsRvtM, List<CatalogUnitDefinition> _catalogUnitDefinitions)
        {
            var catUnitDef = _catalogUnitDefinitions.Find(x => x.UnitValue.Equals(unitValue));
            if (catUnitDef == null)
            {
                return null;
            }
            else
            {
                foreach (CalculationUnitM item in unitsRvtM.Calculation_units)
                {
                    if (item.Uid.Equals(catUnitDef.CalcTypeUnitsUid, StringComparison.OrdinalIgnoreCase))
                        return item;
                }// foreach
                return null;
            }

        }//Map 

        /// <summary>
        /// Rebuilds up to four levels of the selection tree and flags each level by depth. Level 1
        /// and level 2 nodes are only made visible. Level 3 nodes are marked as Revit objects and
        /// types, and level 4 nodes as Revit objects and instances. Nothing below level 4 is
        /// mapped, because the single-item Map does not copy Childs.
        /// </summary>
        public static ObservableCollection<SelectedTreeViewItemM> Map(this SelectedCatalogTreeViewItem model)
        {
            var colVm = new ObservableCollection<SelectedTreeViewItemM>();
            foreach (var item in model.SelectedTreeViewItems)
            {
                var parentItem = item.Map();

                parentItem.IsVisible = true; //element category
                foreach (var childItem in item.Childs)
                {
                    var childVm = childItem.Map();

                    childVm.IsVisible = true;//Type name

                    parentItem.Childs.Add(childVm);
                    foreach (var childItem2 in childItem.Childs)
                    {
                        var childVm2 = childItem2.Map();
                        childVm2.IsVisible = true;
                        childVm2.IsRvtObj = true;//Instance name
                        childVm2.IsType = true;//Type name
                        childVm.Childs.Add(childVm2);
                        foreach (var childItem3 in childItem2.Childs)
                        {
                            var childVm3 = childItem3.Map();
                            childVm3.IsVisible = true;
                            childVm3.IsInstance = true; //element name
                            childVm3.IsRvtObj = true;
                            childVm2.Childs.Add(childVm3);
                        }
                    }
                }
                colVm.Add(parentItem);
            }
            return colVm;
        }//Map

        /// <summary>
        /// Copies the identifying fields and builds a new CatalogIdM for each catalog id. Childs
        /// are not copied here.
        /// </summary>
        public static SelectedTreeViewItemM Map(this SelectedTreeViewItem model)
        {
            var vm = new SelectedTreeViewItemM();
            vm.Title = model.Title;
            vm.RvtObjId = model.RvtObjId;
            vm.Type_Uid = model.Type_Uid;
            vm.Inst_UId = model.Inst_UId;
            vm.Inst_Category_Name = model.Inst_Category_Name;
            vm.Type_FamilyName = model.Type_FamilyName;
            vm.Type_Name = model.Type_Name;
            foreach (var item in model.CatalogIds)
            {
                var catId = new CatalogIdM()
                {
                    Id = item.Id
                };
                vm.CatalogIds.Add(catId);
            }//foreach
            return vm;
        }//Map


        /// <summary>
        /// A file node shows a blue text icon when closed and a green one when opened. Its
        /// Description keeps the full path.
        /// </summary>
        public static TreeItemM Map(this TreeFileData obj)
        {
            var vm = new TreeItemM();
            vm.ItemId = obj.Name;
            vm.Description = vm.ItemId;
            vm.Data = new FileM()
            {
                ItemId = vm.ItemId,
                Description = obj.FullName,
                IconClosed = BitmapHelper.CreateAppIcon(IconSourceType.File, "file_blue_text_16px.ico", HostApp.AppPath, HostApp._img_dir, ""),
                IconOpened = BitmapHelper.CreateAppIcon(IconSourceType.File, "file_green_text_16px.ico", HostApp.AppPath, HostApp._img_dir, "")
            };
            return vm;
        }//Map


        /// <summary>
        /// Order is preserved. Each id becomes a new CatalogItem.
        /// </summary>
        public static List<CatalogItem> Map(this ObservableCollection<CatalogIdM> model)
        {
            var vm = new List<CatalogItem>();
            foreach (var item in model)
            {
                vm.Add(item.Map());
            }//foreach
            return vm;
        }//Map

        public static CatalogItem Map(this CatalogIdM model)
        {
            var vm = new CatalogItem(model.Id);
            return vm;
        }//Map

        /// <summary>
        /// Rows whose Revit unit type Uid is null, empty or exactly "none" (case-sensitive) produce
        /// no definition, so they are not persisted. "Note" rows are kept. Every row must have a
        /// UnitsRvt.
        /// </summary>
        public static List<CatalogUnitDefinition> MapCatUnitDefColl(this ObservableCollection<UnitsCatalogM> model)
        {
            var catUnitDefs = new List<CatalogUnitDefinition>();

            foreach (var item in model)
            {
                if (!string.IsNullOrEmpty(item.UnitsRvt.Uid) && !item.UnitsRvt.Uid.Equals("none"))
                {
                    catUnitDefs.Add(item.MapCatUnitDef());
                }//if

            }//foreach
            return catUnitDefs;
        }//Map

        /// <summary>
        /// Note and none types store their own name as CalcTypeUnitsUid. For example, Uid "note"
        /// stores "Note". Any other type takes the selected CalculationUnit's Uid, so that row must
        /// have a calculation unit chosen.
        /// </summary>
        public static CatalogUnitDefinition MapCatUnitDef(this UnitsCatalogM model)
        {
            var vm = new CatalogUnitDefinition();
            vm.UnitValue = model.UnitValue;
            vm.CalcTypeUid = model.UnitsRvt.Uid;
            if (model.UnitsRvt.Uid.Equals("Note", StringComparison.OrdinalIgnoreCase))
            {
                vm.CalcTypeUnitsUid = "Note";
            }
            else if (model.UnitsRvt.Uid.Equals("none", StringComparison.OrdinalIgnoreCase))
            {
                vm.CalcTypeUnitsUid = "none";
            }
            else
            {
                vm.CalcTypeUnitsUid = model.CalculationUnit.Uid;
            }//else
            return vm;
        }//Map


        /// <summary>
        /// RibbonCommands
        /// </summary>
        /// <param name="modelObj"></param>

        public static ObservableCollection<TCADCATCOM.PL.Models.CalculateItemM> MapToCalcItemM(this List<object> modelObj)
        {
            // Each element is passed as dynamic, so the property reads in _mapToCalcItemM are
            // bound at runtime against the element's actual members.
            var colVm = new ObservableCollection<TCADCATCOM.PL.Models.CalculateItemM>();
            var elemList = modelObj.ToList();
            foreach (var item in elemList)
            {
                dynamic elem = item;
                colVm.Add(_mapToCalcItemM(elem));
            }//foreach
            return colVm;
        }//MapTo

        /// <summary>
        /// All reads share one try block. The first missing or incompatible property is logged, and
        /// the partly filled item is still returned and added. For example, a row with Id and Units
        /// but no Price yields an item with only Id and Units set.
        /// </summary>
        private static CalculateItemM _mapToCalcItemM(dynamic model)
        {
            var vm = new CalculateItemM();
            try
            {
                vm.Id = model.Id;
                vm.Units = model.Units;
                vm.Price = model.Price;
                vm.Sum = model.Sum;
                vm.TotalValue = model.TotalValue;
                vm.ItemCategoryName = model.ItemCategoryName;
                vm.Quantity = model.Quantity;
                vm.Description = model.Description;
                vm.InstanceList = model.InstanceList;
            }//try
            catch (Exception ex)
            {
                IHstApp.GetService<ILogSrv>().ERR("Mapper.MapToCalcItemVM:" + ex.Message);
            }//catch
            return vm;
        }//MapToCatalogItemVM


        /// <summary>
        /// Unlike _mapToCalcItemM there is no try block, so one row lacking a property throws and
        /// aborts the whole mapping. Qty and TotalPrice are explicitly cast to double, and the
        /// other values rely on implicit runtime conversion.
        /// </summary>
        public static ObservableCollection<TCADCATCOM.PL.Models.CommonCalcReportM> MapToResult1(this List<object> modelObj)
        {
            var colVm = new ObservableCollection<TCADCATCOM.PL.Models.CommonCalcReportM>();
            var elemList = modelObj.ToList();
            foreach (var item in elemList)
            {
                var vm = new CommonCalcReportM();
                dynamic obj = item;
                vm.Uid = obj.Uid;
                vm.CatalogId = obj.CatalogId;
                vm.Units = obj.Units;
                vm.UnitPrice = obj.UnitPrice;
                vm.Qty = (double)obj.Qty;
                vm.TotalPrice = (double)obj.TotalPrice;
                vm.Description = obj.Description;
                vm.InstId = obj.InstId;
                // The source property name differs from the target name. Each side keeps its own.
                vm.UnitDekelValue = obj.UnitElvadexValue;
                vm.ItemCategoryName = obj.ItemCategoryName;
                vm.Room_name = obj.Room_name;
                vm.Room_number = obj.Room_number;
                vm.Inst_Category_Name = obj.Inst_Category_Name;
                vm.Type_FamilyName = obj.Type_FamilyName;
                vm.Type_Name = obj.Type_Name;
                colVm.Add(vm);

            }//foreach
            return colVm;
        }//MapTo

        /// <summary>
        /// Keeps only entries shared by every selected instance. A group qualifies when its row
        /// count equals the number of distinct InstId values. For example, with instances 1, 2 and
        /// 3 each having one row with Title A, the Title A group has 3 rows and qualifies. If all
        /// three rows also share category and type name, that group qualifies too, and A is emitted
        /// once by the second loop with Instance_Ids 1, 2, 3.
        /// </summary>
        public static ObservableCollection<SelectedCatalogItemM> MapToSelectedCatItems(this List<object> modelObj)
        {
            var colVm = new ObservableCollection<SelectedCatalogItemM>();
            var elemList = modelObj.ToList();
            // Counts distinct InstId values, that is, the number of selected instances.
            var rowsCount = elemList.GroupBy(p => (p as dynamic).InstId).ToList().Count();
            var byCatalogEntry = elemList.GroupBy(p => new { ((dynamic)p).Title, ((dynamic)p).Description }).ToList();
            var byElementType = elemList.GroupBy(p => new { ((dynamic)p).Inst_Category_Name, ((dynamic)p).Type_Name }).ToList();
            // A row can qualify in both groupings. It is then left to the second loop, which
            // records the instances.
            var keptByElementType = byElementType.Where(g => g.Count() == rowsCount).SelectMany(g => g).ToHashSet();
            foreach (var item in byCatalogEntry)
            {
                // Skipped when every row of the group already belongs to a qualifying element-type
                // group, so the same entry is not added twice.
                if (item.Count() == rowsCount && !item.All(keptByElementType.Contains))
                {
                    dynamic firstElem = item.First();
                    var vmInst = MapToSelectedCatItem(firstElem);
                    colVm.Add(vmInst);
                }//if
            }//foreach
            foreach (var item in byElementType)
            {
                if (item.Count() == rowsCount)
                {
                    dynamic firstElem = item.First();
                    var vmInst = MapToSelectedCatItem(firstElem);
                    // The ids appear in the group's row order.
                    vmInst.Instance_Ids = getAllInstanceIds(item.ToList());
                    colVm.Add(vmInst);
                }//if
            }//foreach
            return colVm;
        }//MapTo
        /// <summary>
        /// Each InstId is converted to long at runtime. A value that cannot convert throws.
        /// </summary>
        private static List<long> getAllInstanceIds(List<object> elmnts)
        {
            var instIds = new List<long>();
            foreach (var item in elmnts)
            {
                instIds.Add((item as dynamic).InstId);
            }//foreach
            return instIds;
        }//Map
        /// <summary>
        /// Fills the entry from one representative row: Type_Id takes that row's InstId, Catalog_id
        /// its Title, and Unit_price its Price.
        /// </summary>
        private static SelectedCatalogItemM MapToSelectedCatItem(dynamic model)
        {

            var vm = new SelectedCatalogItemM();
            vm.Type_Id = model.InstId;
            vm.Catalog_id = model.Title;
            vm.UnitCatValue = model.Units;
            vm.Description = model.Description;
            vm.Unit_price = model.Price;
            vm.Definition = model.Definition;
            return vm;
        }//MapTo

        /// <summary>
        /// Works only for objects that implement IDictionary&lt;string, object&gt;, such as
        /// ExpandoObject. Any other object throws InvalidCastException on the cast.
        /// </summary>
        private static bool isContainProp(dynamic model, string propName)
        {
            var modelDictionary = (IDictionary<string, object>)model;
            if (modelDictionary.ContainsKey(propName))
            {
                return true;
            }
            return false;
        }//Map

        /// <summary>
        /// Copies a node for display and forces IsExpanded, IsMatchSearchCriteria and IsVisible to
        /// true. Children and ItemCategoryName are not copied, and the new node gets the source's
        /// Data object.
        /// </summary>
        public static TreeItemM MapToTreeM(this TreeItemM model)
        {
            var vm = new TreeItemM();
            vm.ItemId = model.ItemId;
            vm.Description = model.Description;
            vm.Unit = model.Unit;
            vm.CatUnitId = model.CatUnitId;
            vm.Quantity = model.Quantity;
            vm.Price = model.Price;
            vm.IsExpanded = true;
            vm.IsMatchSearchCriteria = true; //property to determine if the element match to search criteria
            vm.IsVisible = true; //property to determine the visibility of the element
            vm.Data = model.Data;
            vm.IsNote = model.IsNote;
            // Reads and writes through Data, so the source node must have Data set.
            vm.Data.IsNote = model.Data.IsNote;
            return vm;
        }

        /// <summary>
        /// Every parameter in the list is converted with the same Revit mapping and correction
        /// formula.
        /// </summary>
        public static ObservableCollection<ParameterM> Map(this List<Parameter> model, string? rvt_mapping, string? correctionFormula)
        {
            var colVm = new ObservableCollection<ParameterM>();
            foreach (var item in model)
            {
                colVm.Add(item.Map(rvt_mapping, correctionFormula));
            }//foreach
            return colVm;
        }//Map
        private static ParameterM Map(this Parameter model, string? rvt_mapping, string? correctionFormula)
        {
            // The calculation service is resolved from the host for each parameter.
            var catSrv = IHstApp.GetService<ICatalogCalculationSrv>();
            var vm = new ParameterM();
            vm.ParameterName = model.Definition.Name;
            // AsValueString gives the Revit display form of the value, including its units where
            // the parameter has them.
            vm.StringValue = model.AsValueString();
            if (RvtVersionHelper.IsBuildInParameter(model)) vm.IsBuiltInParameter = true;
            vm.ConvertParamValue = catSrv.ConvertParamValue(rvt_mapping, correctionFormula, model); //Convert the value with using the correction formula
            vm.Rvt_Mapping = rvt_mapping;
            // The live Revit Parameter is kept so later code can read it again.
            vm.RvtParameterObj = model;
            return vm;
        }

        // ribbonCommands
        /// <summary>
        /// RibbonCommands
        /// </summary>
        /// <param name="model"></param>
        public static RvtSelectedElmntM MapToRvtSelectedElement(dynamic model)
        {
            // Reads the four properties by name at runtime. A model lacking any of them throws.
            var vm = new RvtSelectedElmntM();
            vm.CategoryName = model.Inst_Category_Name;
            vm.FamilyName = model.Type_FamilyName;
            vm.TypeName = model.Type_Name;
            vm.Inst_UId = model.Inst_UId;
            return vm;
        }//MapTo

        /// <summary>
        /// Copies the Excel column layout field by field into a new ExcelConfiguration.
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

    }//Mapper
}//namespace

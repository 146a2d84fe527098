/*
 * Maps area schemes, which appear as projects in the presentation tree, and their buildings
 * between the Revit, business, presentation and data layers. Going to presentation builds the
 * whole project tree. Each floor plan becomes a node through AreaPlanMapper, and plans listed as
 * virtual by another plan are nested under that plan instead of sitting at the root. Sheets are
 * grouped under one collection node, and every root child is then parented to the project. Going
 * back to business reads only the project's Data settings and buildings, not its floors or sheets.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MiniExcelLibs;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using FENLARIA.BL.Models;
using FENLARIA.DL.Models;
using FENLARIA.PL.Helpers;
using FENLARIA.PL.Models;

namespace FENLARIA.Mappers
{
    public static class AreaSchemaMapper
    {
        /// <summary>
        /// Only the identity fields and name come from the Revit scheme; every other setting keeps
        /// its default.
        /// </summary>
        public static AreaSchemaBM ToBuisiness(this AreaScheme obj)
        {
            var vm = new AreaSchemaBM()
            {
                Id = obj.UniqueId,
                ElementId = obj.Id.ToString(),
                Name = obj.Name,
            };

            return vm;
        }

        /// <summary>
        /// Builds the root project node. Buildings become an empty collection when the business
        /// list is null.
        /// </summary>
        public static ProjectPM ToPresentation(this AreaSchemaBM obj)
        {
            var vm = new ProjectPM
            {
                Id = obj.Id,
                ElementId = obj.ElementId,
                Name = obj.Name,
                Data = new AreaSchemaDataPM
                {
                    MuniType = obj.MuniType,
                    Scale = obj.Scale,
                    ProjectName = obj.ProjectName,
                    LotArea = obj.LotArea,
                    AssignBuildingNumber = obj.AssignBuildingNumber,
                    BuildingNum = obj.BuildingNumber,
                    BuildingHeight = obj.BuildingHeght,
                    CoordX = obj.CoordX,
                    CoordY = obj.CoordY,
                    Description = obj.Description,
                    ElevationBase = obj.ElevationBase,
                    RelativeLevelId = obj.RelativeLevelId,
                    DefaultViewTemplateId = obj.DefaultViewTemplateId,
                    ElevationDelta = obj.ElevationDelta,
                    SheetSet = obj.SheetSet,

                    Buildings = obj.Buildings == null
                        ? new ObservableCollection<BuildingPM>()
                        : new ObservableCollection<BuildingPM>(obj.Buildings.Select(x => x.ToPresentation())),
                },
                Children = new ObservableCollection<BasePM>()
            };
            if (obj.Floors != null)
            {
                // Each floor converts to a fresh node. A floor that lists virtual plans also gets
                // a separate, second conversion of each listed floor as its child.
                foreach (var item in obj.Floors)
                {
                    var prColl = item.ToPesentation();
                    if (item.VirtualPlanIds?.Any() == true)
                    {
                        foreach (var fId in item.VirtualPlanIds)
                        {
                            // Virtual ids are matched against floor Ids, and an id with no
                            // matching floor is skipped. For example, floor A listing [B] receives
                            // a new B node marked IsVirtual under A.
                            var fItem = obj.Floors.FirstOrDefault(x => x.Id == fId)?.ToPesentation();
                            if (fItem != null)
                            {
                                fItem.Parent = prColl;
                                fItem.IsVirtual = true;
                                prColl.Children.Add(fItem);
                            }

                        }
                    }
                    // A floor is placed at the root only if no floor lists it as virtual. With A
                    // listing [B], B's own root node is built and then dropped, so B appears only
                    // under A.
                    if (!obj.Floors.Any(sf => sf.VirtualPlanIds?.Contains(item.Id) ?? false))
                    {
                        vm.Children.Add(prColl);
                    }
                }
            }

            if (obj.Sheets != null)
            {
                // All sheets go under a single collection node whose name and Id come from
                // constants.
                var sheetCollection = new SheetCollectionPM
                {
                    Name = Constants.SHEETS,
                    Id = Constants.SHEETSNAME,
                    Children = new ObservableCollection<BasePM>()
                };

                foreach (var item in obj.Sheets)
                {
                    var sheet = item.ToPresentation();
                    sheet.Parent = sheetCollection;

                    sheetCollection.Children.Add(sheet);
                }

                vm.Children.Add(sheetCollection);
            }

            // The parent links are set last, after floors and the sheet collection are added.
            // AreaPlanMapper later reads a top-level plan's Parent.Id as its ParentPlanId.
            foreach (BasePM item in vm.Children)
            {
                item.Parent = vm;
            }

            return vm;
        }


        /// <summary>
        /// Buildings convert by copying Id, Name and Number unchanged; the reverse and data
        /// mappings below do the same.
        /// </summary>
        public static BuildingPM ToPresentation(this BuildingBM obj)
        {
            return new BuildingPM
            {
                Id = obj.Id,
                Name = obj.Name,
                Number = obj.Number
            };
        }

        /// <summary>
        /// Only the project's identity and Data settings are read. Floors and Sheets are left unset
        /// on the business model.
        /// </summary>
        public static AreaSchemaBM ToBuisiness(this ProjectPM obj)
        {
            return new AreaSchemaBM()
            {
                Id = obj.Id,
                ElementId = obj.ElementId,
                Name = obj.Name,
                MuniType = obj.Data.MuniType,
                Scale = obj.Data.Scale,
                ProjectName = obj.Data?.ProjectName,
                LotArea = obj.Data.LotArea,
                AssignBuildingNumber = obj.Data.AssignBuildingNumber,
                BuildingNumber = obj.Data.BuildingNum,
                BuildingHeght = obj.Data.BuildingHeight,
                CoordX = obj.Data.CoordX,
                CoordY = obj.Data.CoordY,
                Description = obj.Data.Description,
                ElevationBase = obj.Data.ElevationBase,
                RelativeLevelId = obj.Data.RelativeLevelId,
                DefaultViewTemplateId = obj.Data.DefaultViewTemplateId,
                ElevationDelta = obj.Data.ElevationDelta,
                SheetSet = obj.Data.SheetSet,
                Buildings = obj.Data.Buildings.Select(x => x.ToBuisiness()).ToList(),
            };
        }

        public static BuildingBM ToBuisiness(this BuildingPM obj)
        {
            return new BuildingBM
            {
                Id = obj.Id,
                Name = obj.Name,
                Number = obj.Number
            };
        }

        public static BuildingBM ToBuisiness(this BuildingDM obj)
        {
            return new BuildingBM
            {
                Id = obj.Id,
                Name = obj.Name,
                Number = obj.Number
            };
        }

        /// <summary>
        /// Builds the stored settings for a scheme. Identity, floors and sheets are not part of
        /// this data object, and buildings are converted one by one.
        /// </summary>
        public static AreaSchemaDataDM ToData(this AreaSchemaBM obj)
        {
            var data = new AreaSchemaDataDM()
            {
                MuniType = obj.MuniType,
                Scale = obj.Scale,
                ProjectName = obj.ProjectName,
                LotArea = obj.LotArea,
                AssignBuildingNumber = obj.AssignBuildingNumber,
                BuildingNumber = obj.BuildingNumber,
                BuildingHeght = obj.BuildingHeght,
                CoordX = obj.CoordX,
                CoordY = obj.CoordY,
                Description = obj.Description,
                ElevationBase = obj.ElevationBase,
                RelativeLevelId = obj.RelativeLevelId,
                DefaultViewTemplateId = obj.DefaultViewTemplateId,
                SheetSet = obj.SheetSet,
                Buildings = obj.Buildings.Select(x => x.ToData()).ToList()
            };

            return data;
        }

        public static BuildingDM ToData(this BuildingBM obj)
        {
            return new BuildingDM()
            {
                Id = obj.Id,
                Name = obj.Name,
                Number = obj.Number
            };
        }
    }
}

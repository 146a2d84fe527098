/*
 * Converts area plans between Revit ViewPlan views, business models (BM), presentation tree nodes
 * (PM) and stored data models (DM). The municipality type, or the runtime subtype of the incoming
 * model, picks which concrete plan class is built and which extra fields are copied. In the
 * presentation tree a plan node holds its areas and any virtual plans as children. Going from
 * presentation to business reads that tree: parent project, parent plan, child areas and virtual
 * children. Going back rebuilds the area children and points each one's Parent at the new plan
 * node.
 */
using Autodesk.Revit.DB;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows.Controls;
using FENLARIA.BL.Models;
using FENLARIA.DL.Models;
using FENLARIA.PL.Helpers;
using FENLARIA.PL.Models;
using Document = Autodesk.Revit.DB.Document;

namespace FENLARIA.Mappers
{
    public static class AreaPlanMapper
    {
        /// <summary>
        /// Builds a business plan from a Revit view, with the subclass chosen by muniType;
        /// plan-specific fields such as building number are not read from the view here.
        /// </summary>
        public static BaseAreaPlanBM ToBuisiness(this ViewPlan obj, MUNI_TYPE muniType)
        {
            BaseAreaPlanBM planbm = null;
            switch (muniType)
            {
                case MUNI_TYPE.COMMON:
                    planbm = new CommonAreaPlanBM();
                    break;

                case MUNI_TYPE.COMMON_2:
                    planbm = new Common2AreaPlanBM();
                    break;

                case MUNI_TYPE.JERUSALEM:
                    planbm = new JerusalemAreaPlanBM();
                    break;

                case MUNI_TYPE.TEL_AVIV:
                    planbm = new TelAvivAreaPlanBM();
                    break;
            }

            // Id is the view's UniqueId, while ElementId is the numeric Revit id as a string;
            // other mappers match plans by Id.
            planbm.Id = obj.UniqueId;
            planbm.ElementId = obj.Id.ToString();
            planbm.Name = obj.Name;
            // ProjectId holds the owning area scheme's UniqueId, or an empty string when the view
            // has no area scheme.
            planbm.ProjectId = obj.AreaScheme?.UniqueId ?? string.Empty;
            planbm.IsTemplate = obj.IsTemplate;
            // FloorName starts out equal to the view name; only the presentation-side mapping can
            // give it a different value.
            planbm.FloorName = obj.Name;
            planbm.LevelId = obj.GenLevel?.UniqueId ?? string.Empty;
            // The sheet is looked up only when the view carries the LOCATION_VP parameter;
            // otherwise SheetId keeps its default.
            if (obj.ParametersMap.Contains(ParamConstants.LOCATION_VP))
            {
                // Finds the view's placement on a sheet by resolving each dependent element and
                // keeping the first Viewport whose SheetId is valid; an unplaced viewport is
                // skipped.
                var viewport = obj.GetDependentElements(null)
                    .Select(x => obj.Document.GetElement(x))
                    .Where(y => y is Viewport)
                    .Cast<Viewport>()
                    .Where(z => z.SheetId != ElementId.InvalidElementId)
                    .FirstOrDefault();

                // SheetId stores the sheet's UniqueId, not its numeric id, and stays unset when no
                // placed viewport exists.
                if (viewport != null)
                    planbm.SheetId = obj.Document.GetElement(viewport.SheetId).UniqueId;
            }

            return planbm;
        }

        /// <summary>
        /// Rebuilds a business plan from a tree node. Common2AreaPlanPM is tested before
        /// CommonAreaPlanPM, so if an object matched both types the Common2 branch wins.
        /// </summary>
        public static BaseAreaPlanBM ToBuisiness(this BaseAreaPlanPM obj)
        {
            BaseAreaPlanBM planbm = null;

            if (obj is Common2AreaPlanPM common2)
            {
                planbm = new Common2AreaPlanBM
                {
                    BuildingNum = common2.Data.BuildingNum,
                    IsUnderGround = common2.Data.IsUnderGround,
                    BuildingId = common2.Data.BuildingId
                };
            }
            else if (obj is CommonAreaPlanPM common)
            {
                planbm = new CommonAreaPlanBM
                {
                    BuildingNum = common.Data.BuildingNum,
                    IsUnderGround = common.Data.IsUnderGround,
                    BuildingId = common.Data.BuildingId
                };
            }
            else if (obj is JerusalemAreaPlanPM jerusalem)
            {
                planbm = new JerusalemAreaPlanBM
                {
                    FloorNum = jerusalem.Data.FloorNum,
                    IsUnderGround = jerusalem.Data.IsUnderGround,
                    BuildingName = jerusalem.Data.BuildingName,
                    BuildingId = jerusalem.Data.BuildingId
                };
            }
            else if (obj is TelAvivAreaPlanPM telAviv)
            {
                planbm = new TelAvivAreaPlanBM
                {
                    BuildingNum = telAviv.Data.BuildingNum,
                    Height = telAviv.Data.Height,
                    HeightABS = telAviv.Data.HeightABS,
                    CoordinateX = telAviv.Data.CoordinateX,
                    CoordinateY = telAviv.Data.CoordinateY,
                    BuildingId = telAviv.Data.BuildingId
                };
            }

            // These shared fields are copied after the type branch has created planbm.
            planbm.Id = obj.Id;
            planbm.ElementId = obj.ElementId;
            // ProjectId comes from the ProjectPM ancestor found by InheritanceHelper.GetParent, or
            // an empty string when none is found.
            planbm.ProjectId = InheritanceHelper.GetParent<ProjectPM>(obj)?.Id ?? string.Empty;
            planbm.Name = obj.Name;
            planbm.LevelId = obj.LevelId;
            planbm.FloorName = obj.FloorName;
            // Areas starts empty and is filled only from this node's area children below.
            planbm.Areas = new List<BaseAreaBM>();
            planbm.SheetId = obj.SheetId;
            // ParentPlanId is the Id of whatever node is the parent. For a top-level plan that is
            // the project node; for a virtual plan it is the plan that owns it in
            // AreaSchemaMapper.
            planbm.ParentPlanId = obj.Parent.Id;

            // Virtual plans are recorded only by Id. Each child plan flagged IsVirtual contributes
            // its Id, and non-virtual child plans are ignored.
            planbm.VirtualPlanIds = obj.Children.Where(x => x is BaseAreaPlanPM).Cast<BaseAreaPlanPM>().Where(y => y.IsVirtual).Select(z => z.Id).ToList();

            // Only area children are converted into Areas; plan children were already captured as
            // ids above.
            foreach (var item in obj.Children)
            {
                if (item is BaseAreaPM areaPM)
                {
                    planbm.Areas.Add(areaPM.ToBuisiness());
                }
            }

            return planbm;
        }

        /// <summary>
        /// Builds a presentation plan node from a business plan. The areas are converted first and
        /// shared by every branch; a null Areas list gives a node with no children.
        /// </summary>
        public static BaseAreaPlanPM ToPesentation(this BaseAreaPlanBM obj)
        {
            var id = obj.Id;
            var elementId = obj.ElementId;
            var name = obj.Name;
            var elevation = obj.Elevation;
            var floorName = obj.FloorName;
            // Each area is converted by its own ToPresentation; the resulting list becomes the new
            // node's Children.
            var vm = obj.Areas?.Select(x => x.ToPresentation()).ToList() ?? new List<BaseAreaPM>();
            var sheetId = obj.SheetId;


            // Common2AreaPlanBM is tested before CommonAreaPlanBM, as in the reverse mapping. Both
            // branches build their Data as CommonAreaPlanDataPM.
            if (obj is Common2AreaPlanBM common2)
            {
                var newObj = new Common2AreaPlanPM
                {
                    Id = id,
                    ElementId = elementId,
                    Name = name,
                    IsTemplate = obj.IsTemplate,
                    LevelId = obj.LevelId,
                    Elevation = elevation,
                    FloorName = floorName,
                    SheetId = sheetId,
                    Data = new CommonAreaPlanDataPM
                    {
                        BuildingId = obj.BuildingId,
                        BuildingNum = common2.BuildingNum,
                        IsUnderGround = common2.IsUnderGround
                    },
                    Children = new ObservableCollection<BasePM>(vm)
                };

                // Each child area's Parent must point at the new node, because the reverse mapping
                // and InheritanceHelper walk the tree upward through Parent.
                foreach (BasePM item in newObj.Children)
                {
                    item.Parent = newObj;
                }

                return newObj;
            }

            if (obj is CommonAreaPlanBM common)
            {
                var newObj = new CommonAreaPlanPM
                {
                    Id = id,
                    ElementId = elementId,
                    Name = name,
                    IsTemplate = obj.IsTemplate,
                    LevelId = obj.LevelId,
                    Elevation = elevation,
                    FloorName = floorName,
                    SheetId = sheetId,
                    Data = new CommonAreaPlanDataPM
                    {
                        BuildingId = obj.BuildingId,
                        BuildingNum = common.BuildingNum,
                        IsUnderGround = common.IsUnderGround
                    },
                    Children = new ObservableCollection<BasePM>(vm)
                    
                };

                foreach (BasePM item in newObj.Children)
                {
                    item.Parent = newObj;
                }
                return newObj;
            }

            if (obj is JerusalemAreaPlanBM jerusalem)
            {
                var newObj = new JerusalemAreaPlanPM
                {
                    Id = id,
                    ElementId = elementId,
                    Name = name,
                    IsTemplate = obj.IsTemplate,
                    LevelId = obj.LevelId,
                    Elevation = elevation,
                    FloorName = floorName,
                    SheetId = sheetId,
                    Data = new JerusalemAreaPlanDataPM
                    {
                        BuildingId = obj.BuildingId,
                        FloorNum = jerusalem.FloorNum,
                        IsUnderGround = jerusalem.IsUnderGround,
                        BuildingName = jerusalem.BuildingName,
                    },
                    Children = new ObservableCollection<BasePM>(vm)
                    
                };

                foreach (BasePM item in newObj.Children)
                {
                    item.Parent = newObj;
                }
                return newObj;
            }

            if (obj is TelAvivAreaPlanBM telAviv)
            {
                var newObj = new TelAvivAreaPlanPM
                {
                    Id = id,
                    ElementId = elementId,
                    Name = name,
                    IsTemplate = obj.IsTemplate,
                    LevelId = obj.LevelId,
                    Elevation = elevation,
                    FloorName = floorName,
                    SheetId = sheetId,
                    Data = new TelAvivAreaPlanDataPM
                    {
                        BuildingId = obj.BuildingId,
                        BuildingNum = telAviv.BuildingNum,
                        Height = telAviv.Height,
                        HeightABS = telAviv.HeightABS,
                        CoordinateX = telAviv.CoordinateX,
                        CoordinateY = telAviv.CoordinateY
                    },
                    Children = new ObservableCollection<BasePM>(vm)
                   
                };

                foreach (BasePM item in newObj.Children)
                {
                    item.Parent = newObj;
                }
                return newObj;
            }

            // A plan that is none of the four tested types yields an empty BaseAreaPlanPM with no
            // fields or children copied.
            return new BaseAreaPlanPM();
        }

        /// <summary>
        /// Produces the storage payload for a plan. It holds only plan-specific settings plus
        /// ParentPlanId and VirtualPlanIds; Id, Name and Areas are not part of it.
        /// </summary>
        public static BaseAreaPlanDataDM ToData(this BaseAreaPlanBM obj)
        {
            if (obj is CommonAreaPlanBM common)
            {
                return new CommonAreaPlanDataDM()
                {
                    BuildingNum = common.BuildingNum,
                    IsUnderGround = common.IsUnderGround,
                    ParentPlanId = common.ParentPlanId,
                    VirtualPlanIds = common.VirtualPlanIds,
                    BuildingId = obj.BuildingId
                };
            }

            if (obj is JerusalemAreaPlanBM jerusalem)
            {
                return new JerusalemAreaPlanDataDM()
                {
                    FloorNum = jerusalem.FloorNum,
                    IsUnderGround = jerusalem.IsUnderGround,
                    BuildingName = jerusalem.BuildingName,
                    ParentPlanId = jerusalem.ParentPlanId,
                    VirtualPlanIds = jerusalem.VirtualPlanIds,
                    BuildingId = obj.BuildingId
                };
            }

            if (obj is TelAvivAreaPlanBM telaviv)
            {
                return new TelAvivAreaPlanDataDM()
                {
                    BuildingNum = telaviv.BuildingNum,
                    Height = telaviv.Height,
                    HeightABS = telaviv.HeightABS,
                    CoordinateX = telaviv.CoordinateX,
                    CoordinateY = telaviv.CoordinateY,
                    ParentPlanId = telaviv.ParentPlanId,
                    VirtualPlanIds = telaviv.VirtualPlanIds,
                    BuildingId = obj.BuildingId
                };
            }


            // Any plan that is none of the three tested types gives null, so callers receive no
            // data object for it.
            return null;
        }

    }
}

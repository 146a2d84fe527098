/*
 * Acts as the data layer between the Revit model and the add-in's business models. It reads Revit
 * elements through the element repository and overlays values stored per element by the internal
 * data repository under SD.NEW_SCHEMA_GUID, keyed by a data type name and the element's UniqueId,
 * then maps the result to business objects. Project info, area schemes, area plans and areas all
 * follow the same sequence: read the element, fetch its stored data, fall back to defaults when
 * nothing is stored, and copy the fields onto the model. Elevations are shifted into the shared
 * frame using the project base point. Writes go back through SaveData, parameter setters or
 * repository calls, and DXF export, plan creation and plan copying also pass through here.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Autodesk.Revit.DB;

using FENLARIA.BL.Models;
using FENLARIA.DL.DataServices;
using FENLARIA.DL.LocalStorageServices;
using FENLARIA.DL.Models;
using FENLARIA.DL.RevitAccess;
using FENLARIA.DL.RevitAccess.Helpers;
using FENLARIA.Exceptions;
using FENLARIA.Mappers;
using FENLARIA.PL.Models;
using FENLARIA.SL;
using FENLARIA.SL.ExportDXF;
using FENLARIA.DL.Helpers;

using Area = Autodesk.Revit.DB.Area;
using Document = Autodesk.Revit.DB.Document;
using Line = Autodesk.Revit.DB.Line;
using ProjectInfo = Autodesk.Revit.DB.ProjectInfo;
using View = Autodesk.Revit.DB.View;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using System;

namespace FENLARIA.DL.DataServices
{
    /// <summary>
    /// Implements IDataService by combining seven injected collaborators. It keeps no state beyond
    /// those references, so every call reads the model and stored data again instead of relying on
    /// a cache.
    /// </summary>
    public class DataService : IDataService
    {
        /// <summary>
        /// Each field is set once in the constructor and never reassigned. Revit reads go through
        /// _revitDataProvider and _revitElementRepository, per-element stored data through
        /// _internalDataRepository, usage codes through _muniDataService, and file export through
        /// the two export services.
        /// </summary>
        private readonly IApplicationSettingsService _applicationSettingsService;
        private readonly IRevitDataProvider _revitDataProvider;
        private readonly IRevitElementRepository _revitElementRepository;
        private readonly IInternalDataRepository _internalDataRepository;
        private readonly IMuniDataService _muniDataService;
        private readonly IExportDXFService _exportDXFSrv;
        private readonly IExportDWFXService _exportDWFXService;
        /// <summary>
        /// Stores the injected services as given. Nothing is validated or called here, so a null
        /// dependency only surfaces when a method first uses it.
        /// </summary>
        public DataService(IRevitDataProvider revitDataProvider,
                           IRevitElementRepository revitElementRepository,
                           IInternalDataRepository internalDataRepository,
                           IMuniDataService muniDataService,
                           IExportDXFService exportDXFSrv,
                           IExportDWFXService exportDWFXService,
                           IApplicationSettingsService applicationSettingsService)
        {
            _revitDataProvider = revitDataProvider;
            _revitElementRepository = revitElementRepository;
            _internalDataRepository = internalDataRepository;
            _muniDataService = muniDataService;
            _exportDXFSrv = exportDXFSrv;
            _exportDWFXService = exportDWFXService;
            _applicationSettingsService = applicationSettingsService;
        }

        /// <summary>
        /// Assumes there is an active document with an active view. No null check is made on either
        /// before UniqueId is read.
        /// </summary>
        public string GetActiveViewUniqueId()
        {
            return _revitDataProvider.ActiveDocument.ActiveView.UniqueId;
        }

        /// <summary>
        /// Maps the Revit ProjectInfo element to a business model and overlays the active area
        /// scheme id, if one has been stored.
        /// </summary>
        public ProjectInfoBM GetProjectInfo()
        {
            ProjectInfo projectInfoREvit = _revitElementRepository.GetProjectInfo();
            ProjectInfoBM projectInfo = ProjectInfoMapper.ToBuisiness(projectInfoREvit);
            // Stored project data is keyed by the ProjectInfoDataDM type name and the ProjectInfo
            // element's UniqueId. SaveProjectInfoData writes under the same key, so the two must
            // stay in step.
            ProjectInfoDataDM projectInfoData = _internalDataRepository.GetData<ProjectInfoDataDM>(SD.NEW_SCHEMA_GUID,
                                                                                                   nameof(ProjectInfoDataDM), 
                                                                                                   projectInfoREvit.UniqueId);
            // When nothing has been saved yet, ActiveAreaSchemaId keeps whatever ProjectInfoMapper
            // produced.
            if (projectInfoData!= null)
            {
                projectInfo.ActiveAreaSchemaId = projectInfoData.ActiveAreaSchemaId;
            }
            return projectInfo;
        }

        /// <summary>
        /// Z of the host project base point in shared coordinates. Level and plan elevations
        /// elsewhere in this class add this value and subtract GetBasePointOriginElevation to move
        /// from project elevation into the shared frame.
        /// </summary>
        public double GetProjectBasePointSharedElevation() => 
            _revitElementRepository.GetProjectBasePoint().SharedPosition.Z;
        /// <summary>
        /// Z of the same base point in internal coordinates. It is subtracted so that an offset of
        /// the base point inside the internal frame does not count twice.
        /// </summary>
        public double GetBasePointOriginElevation() =>
            _revitElementRepository.GetProjectBasePoint().Position.Z;

        /// <summary>
        /// Builds one LinkBM per Revit link instance and reports where a reference point of the
        /// linked document lands in host coordinates. That point is the link's own base point for
        /// INTERNAL (internal position) or SHARED (shared position), and the link's internal origin
        /// for PROJECT. Only X and Y are copied; Z is dropped.
        /// </summary>
        public List<LinkBM> GetLinks(COORD_SYSTEM coordSystem)
        {
            List<LinkBM> result = new List<LinkBM>();
            List<RevitLinkInstance> links = _revitElementRepository.GetLinks();
            foreach (RevitLinkInstance link in links)
            {
                LinkBM item = LinkMapper.ToBuisiness(link);
                // The base point is read from the linked document, not from the host, so each link
                // uses its own base point.
                Autodesk.Revit.DB.BasePoint basePoint = _revitElementRepository.GetProjectBasePoint(link.Document);
                Transform totalT = link.GetTotalTransform();
                XYZ xyz = XYZ.Zero;
                // xyz starts at XYZ.Zero, so an enum value without a case behaves exactly like
                // PROJECT.
                switch (coordSystem)
                {
                    case COORD_SYSTEM.INTERNAL:
                        xyz = basePoint.Position;
                        break;
                    case COORD_SYSTEM.SHARED:
                        xyz = basePoint.SharedPosition;
                        break;
                    case COORD_SYSTEM.PROJECT:
                        xyz = XYZ.Zero;
                        break;
                }
                // GetTotalTransform maps link coordinates into host coordinates. For example, a
                // link translated by (5, 0, 0) with no rotation, whose base point sits at (10, 2,
                // 0), gives host X = 15 and Y = 2.
                XYZ xyz2 = totalT.OfPoint(xyz);
                item.CoordX = xyz2.X;
                item.CoordY = xyz2.Y;
                result.Add(item);
            }
            return result;
        }

        /// <summary>
        /// Returns [X, Y, Z] of a project base point in the chosen frame. When doc is left null it
        /// is passed on as null and the repository decides which document to read.
        /// </summary>
        public double[] GetProjectCoordinations(COORD_SYSTEM coordSystem, Document doc = null)
        {
            double[] coords = new double[3];
            Autodesk.Revit.DB.BasePoint basePoint = _revitElementRepository.GetProjectBasePoint(doc);
            // For PROJECT, and for any enum value without a case, the array stays all zeros
            // because new double[3] starts zeroed.
            switch (coordSystem)
            {
                case COORD_SYSTEM.INTERNAL:
                    coords[0] = basePoint.Position.X;
                    coords[1] = basePoint.Position.Y;
                    coords[2] = basePoint.Position.Z;
                    break;
                case COORD_SYSTEM.SHARED:
                    coords[0] = basePoint.SharedPosition.X;
                    coords[1] = basePoint.SharedPosition.Y;
                    coords[2] = basePoint.SharedPosition.Z;
                    break;
                case COORD_SYSTEM.PROJECT:
                    coords[0] = 0;
                    coords[1] = 0;
                    coords[2] = 0;
                    break;
            }
            return coords;
        }

        /// <summary>
        /// Lists every level with its elevation expressed in the shared frame. Units are returned
        /// as Revit gives them, with no conversion.
        /// </summary>
        public List<LevelBM> GetLevels()
        {
            List<LevelBM> result = new List<LevelBM>();
            List<Level> levels = _revitElementRepository.GetLevels();
            // Shared elevation is read once before the loop. The internal elevation is read again
            // for each level inside the lambda.
            double basePointElevation = GetProjectBasePointSharedElevation();
            levels.ForEach(l =>
            {
                LevelBM level = new LevelBM();
                level.Name = l.Name;
                level.Id = l.UniqueId;
                // Example: ProjectElevation 3.0, shared base Z 100 and internal base Z 0 give 3.0
                // + 100 − 0 = 103.0. The same formula appears in the area plan readers and in
                // Copy.
                level.Elevation = l.ProjectElevation + basePointElevation - GetBasePointOriginElevation();
                result.Add(level);
            });
            return result;
        }

        /// <summary>
        /// Builds one AreaSchemaBM per Revit area scheme. Each model is filled from the scheme's
        /// stored data, or from in-memory defaults when nothing is stored, and its building list is
        /// guaranteed to contain a default building.
        /// </summary>
        public List<AreaSchemaBM> GetAreaSchemas()
        {
            List<AreaSchemaBM> areaSchemasBM = new List<AreaSchemaBM>();
            List<AreaScheme> areaSchemas = _revitElementRepository.GetAreaSchemes();
            foreach (AreaScheme areaSchemaREvit in areaSchemas)
            {
                // Scheme data is keyed by the AreaSchemaDataDM type name and the scheme's
                // UniqueId. SaveMuniType and SaveAreaSchemaData write under the same key.
                AreaSchemaDataDM data = _internalDataRepository.GetData<AreaSchemaDataDM>(SD.NEW_SCHEMA_GUID,
                                                                                         nameof(AreaSchemaDataDM),
                                                                                         areaSchemaREvit.UniqueId);
                if(data == null)
                {
                    // First-time defaults are used only to shape the returned model and are not
                    // written back here. 30.48 is the number of centimetres in a foot, so a height
                    // in feet becomes rounded centimetres: 42.5 gives 1295.4, which rounds to
                    // 1295.
                    data = new AreaSchemaDataDM()
                    {
                        MuniType = MUNI_TYPE.COMMON,
                        Scale = 100,
                        Description = string.Empty,
                        RelativeLevelId = SD.BASE_POINT_ID,
                        ProjectName = areaSchemaREvit.Name,
                        BuildingNumber = "1",
                        BuildingHeght = (int)Math.Round(_revitElementRepository.GetBuildingHeight() * 30.48),
                        Buildings = new List<BuildingDM>()
                    };
                }
                AreaSchemaBM areaSchemaBM = AreaSchemaMapper.ToBuisiness(areaSchemaREvit);
                areaSchemaBM.MuniType = data.MuniType;
                areaSchemaBM.Scale = data.Scale;
                // Only an exact empty string falls back to the scheme's own name. A null
                // ProjectName is copied through unchanged.
                areaSchemaBM.ProjectName = data.ProjectName == string.Empty ? areaSchemaBM.Name : data.ProjectName; 
                areaSchemaBM.LotArea = data.LotArea;
                areaSchemaBM.AssignBuildingNumber = data.AssignBuildingNumber;
                areaSchemaBM.BuildingNumber = data.BuildingNumber;
                // A stored height of 0 counts as unset and is recomputed the same way as in the
                // defaults, so a real height of 0 cannot be kept.
                areaSchemaBM.BuildingHeght = data.BuildingHeght == 0 ? (int)Math.Round(_revitElementRepository.GetBuildingHeight() * 30.48) : data.BuildingHeght;
                areaSchemaBM.CoordX = data.CoordX;
                areaSchemaBM.CoordY = data.CoordY;
                areaSchemaBM.Description = data.Description;
                areaSchemaBM.ElevationBase = data.ElevationBase;
                areaSchemaBM.RelativeLevelId = data.RelativeLevelId;
                areaSchemaBM.DefaultViewTemplateId = data.DefaultViewTemplateId;
                areaSchemaBM.SheetSet = data.SheetSet;

                // Guarantees a building exists whose Name is the localized default string. With no
                // buildings at all, that default building gets Number "1" and a fresh Guid id.
                if(data.Buildings.Count == 0)
                {
                    data.Buildings.Add(new BuildingDM()
                    {
                        Id = Guid.NewGuid().ToString(),
                        Name = LanguageConstProvider.BuildingDefaultString,
                        Number = "1"
                    });
                }
                else if (data.Buildings.Count > 0) 
                {
                    // A default building is added only if none of the existing buildings already
                    // carries the localized default name.
                    if(!data.Buildings.Any(x => x.Name == LanguageConstProvider.BuildingDefaultString))
                    {
                        // Every Number must parse as an int, or int.Parse throws. Example:
                        // buildings numbered "1" and "3" give a new default numbered "4". The list
                        // is non-empty in this branch, so Max always has input.
                        var maxBuildingNumber = data.Buildings.Select(x => int.Parse(x.Number)).ToList().Max();
                        data.Buildings.Add(new BuildingDM()
                        {
                            Id = Guid.NewGuid().ToString(),
                            Name = LanguageConstProvider.BuildingDefaultString,
                            Number = $"{maxBuildingNumber + 1}"
                        });
                    }
                }

                // The mapped buildings include any default added above. That addition exists only
                // in this in-memory data unless a caller saves it later.
                areaSchemaBM.Buildings = data.Buildings.Select(x=> AreaSchemaMapper.ToBuisiness(x)).ToList();

                areaSchemasBM.Add(areaSchemaBM);
            }
            return areaSchemasBM;
        }

        /// <summary>
        /// Resolves the element before queuing any work and returns quietly if the id matches
        /// nothing. The rename runs through the external event runner inside a Transaction, because
        /// Revit only accepts model changes made inside a transaction opened from a valid API
        /// context.
        /// </summary>
        public async Task SetAreaSchemaName(string id, string newName)
        {
            var el = _revitDataProvider.ActiveDocument.GetElement(id);
            if (el is null)
            {
                return;
            }
            await _revitDataProvider.ExternalEventRunner.Run(uiapp =>
            {
                // The using declaration disposes the transaction at the end of the lambda.
                // Disposing a Revit transaction that was never committed rolls it back, so an
                // exception from the Name setter leaves the model unchanged.
                using var t = new Transaction(_revitDataProvider.ActiveDocument);
                t.Start(ResourceEmbeddedSrv.Instance.GetResource("#SetAreaSchemaNameTransaction"));
                el.Name = newName;
                t.Commit();
            });
        }

        /// <summary>
        /// Finds one area plan of the scheme, maps it for the given muni type, overlays the plan's
        /// stored data and reconciles its building link against projectData's buildings. Returns
        /// null when no plan matches or muniType has no case below. When isSaved is true and
        /// reconciliation changed something, the data is written back and the plan is renamed
        /// through SaveAreaPlanData.
        /// </summary>
        public async Task<BaseAreaPlanBM> GetAreaPlanByElementId(string elementId,
                                                                 string areaSchemaId,
                                                                 MUNI_TYPE muniType,
                                                                 AreaSchemaDataDM projectData = null,
                                                                 bool isSaved = false)
        {
            MuniDataDM codes = await _muniDataService.GetActualMuniData(muniType);
            // Either id form works: ElementId.ToString gives the numeric id, and UniqueId is the
            // stable string id.
            ViewPlan planView = _revitElementRepository.GetAreaPlanOfSchema(areaSchemaId).FirstOrDefault(x => string.Equals(x.Id.ToString(), elementId) || x.UniqueId == elementId);
            if (planView is null)
            {
                return null;
            }
            var areaPlan = AreaPlanMapper.ToBuisiness(planView, muniType);
            // The plan's generating level is shifted into the shared frame with the same formula
            // as GetLevels.
            double viewPlanElevation = planView.GenLevel.ProjectElevation + GetProjectBasePointSharedElevation() - GetBasePointOriginElevation();
            areaPlan.Elevation = viewPlanElevation;

            // The building whose name equals the localized default string is the fallback target
            // for plans without a building. It is null when projectData or its Buildings list is
            // null, or when no building has that name; in that case plans with no stored
            // BuildingId are left as stored.
            var building = projectData?.Buildings?.FirstOrDefault(x => x.Name == LanguageConstProvider.BuildingDefaultString);
            bool isWasChanged = false;
            switch (muniType)
            {
                case MUNI_TYPE.COMMON:

                    CommonAreaPlanDataDM commonData = _internalDataRepository.GetData<CommonAreaPlanDataDM>(SD.NEW_SCHEMA_GUID,
                                                                                                    nameof(CommonAreaPlanDataDM),
                                                                                                    planView.UniqueId);
                    // Plan data is keyed by the concrete data type name and the plan's UniqueId. A
                    // missing record is built in memory and is saved only through the isSaved path
                    // further down.
                    if (commonData == null)
                    {
                        commonData = new CommonAreaPlanDataDM();
                        // A building number from projectData is copied only when
                        // AssignBuildingNumber is true. Otherwise BuildingNum keeps the data
                        // type's own initial value.
                        commonData.BuildingNum = projectData?.AssignBuildingNumber != null && (bool)projectData?.AssignBuildingNumber ? projectData?.BuildingNumber ?? "" : commonData.BuildingNum;
                        // Elevation minus shared Z reduces to ProjectElevation minus the internal
                        // base Z. A level at −3.0 with internal Z 0 is therefore underground, and
                        // one at exactly 0 is not.
                        commonData.IsUnderGround = areaPlan.Elevation - GetProjectBasePointSharedElevation() < 0;
                        commonData.BuildingId = string.Empty;
                    }
                    // The as-cast gives null unless AreaPlanMapper returned the subtype that
                    // matches muniType. The assignments below depend on that match.
                    var commonAreaPlan = (areaPlan as CommonAreaPlanBM);
                    commonAreaPlan.BuildingNum = commonData.BuildingNum;
                    commonAreaPlan.IsUnderGround = commonData.IsUnderGround;
                    commonAreaPlan.ParentPlanId = commonData.ParentPlanId;
                    commonAreaPlan.VirtualPlanIds = commonData.VirtualPlanIds;
                    commonAreaPlan.BuildingId = commonData.BuildingId;
                // With no stored BuildingId and a default building available, the plan's
                // BuildingNum is matched against the project buildings. Example: BuildingNum "2"
                // with buildings numbered 1 and 2 links to building 2's id, while "7" or a blank
                // number falls back to the default building's id and number. Every path through
                // this block sets isWasChanged.
                if (string.IsNullOrWhiteSpace(commonAreaPlan.BuildingId))
                {
                    if (building != null)
                    {
                        if (!string.IsNullOrWhiteSpace(commonAreaPlan.BuildingNum))
                        {
                            var projectBuilding = projectData?.Buildings?.FirstOrDefault(x => x.Number == commonAreaPlan.BuildingNum);
                            if (projectBuilding != null)
                            {
                                commonAreaPlan.BuildingId = projectBuilding.Id;
                            }
                            else
                            {
                                commonAreaPlan.BuildingId = building.Id;
                                commonAreaPlan.BuildingNum = building.Number;
                            }
                        }
                        else
                        {
                            commonAreaPlan.BuildingId = building.Id;
                            commonAreaPlan.BuildingNum = building.Number;
                        }
                        isWasChanged = true;
                    }
                }
                else
                {
                    // With a BuildingId already stored, only the number is refreshed, and only
                    // when the linked building's number now differs from the stored one. An id
                    // that matches no building is left untouched.
                    var projectBuilding = projectData?.Buildings?.FirstOrDefault(x => x.Id == commonAreaPlan.BuildingId);
                    if (projectBuilding != null && projectBuilding.Number != commonData.BuildingNum)
                    {
                        commonAreaPlan.BuildingNum = projectBuilding.Number;
                        isWasChanged = true;
                    }
                }

                    // Writes back only when something changed and the caller asked for it.
                    // SaveAreaPlanData also writes the plan's current Name to the naming
                    // parameter.
                    if (isWasChanged && isSaved)
                    {
                        await SaveAreaPlanData(commonAreaPlan.Name, AreaPlanMapper.ToData(commonAreaPlan), commonAreaPlan.Id);
                    }

                    return commonAreaPlan;
                case MUNI_TYPE.COMMON_2:
                    // Same defaults and building reconciliation as the COMMON case, applied to the
                    // COMMON_2 data and model types.
                    Common2AreaPlanDataDM common2Data = _internalDataRepository.GetData<Common2AreaPlanDataDM>(SD.NEW_SCHEMA_GUID,
                                                                                                    nameof(Common2AreaPlanDataDM),
                                                                                                    planView.UniqueId);
                    if (common2Data == null)
                    {
                        common2Data = new Common2AreaPlanDataDM();
                        common2Data.BuildingNum = projectData?.AssignBuildingNumber != null && (bool)projectData?.AssignBuildingNumber ? projectData?.BuildingNumber ?? "" : common2Data.BuildingNum;
                        common2Data.IsUnderGround = areaPlan.Elevation - GetProjectBasePointSharedElevation() < 0;
                        common2Data.BuildingId = string.Empty;
                    }
                    var commonAreaPlan2 = (areaPlan as Common2AreaPlanBM);
                    commonAreaPlan2.BuildingNum = common2Data.BuildingNum;
                    commonAreaPlan2.IsUnderGround = common2Data.IsUnderGround;
                    commonAreaPlan2.ParentPlanId = common2Data.ParentPlanId;
                    commonAreaPlan2.VirtualPlanIds = common2Data.VirtualPlanIds;
                    commonAreaPlan2.BuildingId = common2Data.BuildingId;
                if (string.IsNullOrWhiteSpace(commonAreaPlan2.BuildingId))
                {
                    if (building != null)
                    {
                        if (!string.IsNullOrWhiteSpace(commonAreaPlan2.BuildingNum))
                        {
                            var projectBuilding = projectData?.Buildings?.FirstOrDefault(x => x.Number == commonAreaPlan2.BuildingNum);
                            if (projectBuilding != null)
                            {
                                commonAreaPlan2.BuildingId = projectBuilding.Id;
                            }
                            else
                            {
                                commonAreaPlan2.BuildingId = building.Id;
                                commonAreaPlan2.BuildingNum = building.Number;
                            }
                        }
                        else
                        {
                            commonAreaPlan2.BuildingId = building.Id;
                            commonAreaPlan2.BuildingNum = building.Number;
                        }
                        isWasChanged = true;
                    }
                }
                else
                {
                    var projectBuilding = projectData?.Buildings?.FirstOrDefault(x => x.Id == commonAreaPlan2.BuildingId);
                    if (projectBuilding != null && projectBuilding.Number != common2Data.BuildingNum)
                    {
                        commonAreaPlan2.BuildingNum = projectBuilding.Number;
                        isWasChanged = true;
                    }
                }

                    if (isWasChanged && isSaved)
                    {
                        await SaveAreaPlanData(commonAreaPlan2.Name, AreaPlanMapper.ToData(commonAreaPlan2), commonAreaPlan2.Id);
                    }

                    return commonAreaPlan2;
                case MUNI_TYPE.JERUSALEM:
                    // Jerusalem plans carry FloorNum and BuildingName instead of a building
                    // number. New data gets only IsUnderGround and an empty BuildingId; nothing is
                    // taken from projectData.
                    JerusalemAreaPlanDataDM jerusalemData = _internalDataRepository.GetData<JerusalemAreaPlanDataDM>(SD.NEW_SCHEMA_GUID,
                                                                                                    nameof(JerusalemAreaPlanDataDM),
                                                                                                    planView.UniqueId);
                    if (jerusalemData == null)
                    {
                        jerusalemData = new JerusalemAreaPlanDataDM()
                        {
                            IsUnderGround = areaPlan.Elevation - GetProjectBasePointSharedElevation() < 0,
                            BuildingId = string.Empty,
                        };
                    }
                    var jerusalemAreaPlan = (areaPlan as JerusalemAreaPlanBM);
                    jerusalemAreaPlan.FloorNum = jerusalemData.FloorNum;
                    jerusalemAreaPlan.BuildingName = jerusalemData.BuildingName;
                    jerusalemAreaPlan.IsUnderGround = jerusalemData.IsUnderGround;
                    jerusalemAreaPlan.ParentPlanId = jerusalemData.ParentPlanId;
                    jerusalemAreaPlan.VirtualPlanIds = jerusalemData.VirtualPlanIds;
                    jerusalemAreaPlan.BuildingId = jerusalemData.BuildingId;

               // Buildings are matched by Name rather than Number here. The fallback copies the
               // default building's Name along with its id.
               if (string.IsNullOrWhiteSpace(jerusalemAreaPlan.BuildingId))
               {
                   if (building != null)
                   {
                       if (!string.IsNullOrWhiteSpace(jerusalemAreaPlan.BuildingName))
                       {
                           var projectBuilding = projectData?.Buildings?.FirstOrDefault(x => x.Name == jerusalemAreaPlan.BuildingName);
                           if (projectBuilding != null)
                           {
                               jerusalemAreaPlan.BuildingId = projectBuilding.Id;
                           }
                           else
                           {
                               jerusalemAreaPlan.BuildingId = building.Id;
                               jerusalemAreaPlan.BuildingName = building.Name;
                           }
                       }
                       else
                       {
                           jerusalemAreaPlan.BuildingId = building.Id;
                           jerusalemAreaPlan.BuildingName = building.Name;
                       }
                       isWasChanged = true;
                   }
               }
               else
               {
                   var projectBuilding = projectData?.Buildings?.FirstOrDefault(x => x.Id == jerusalemAreaPlan.BuildingId);
                   // The stored name is refreshed when the linked building has since been renamed.
                   if (projectBuilding != null && projectBuilding.Name != jerusalemData.BuildingName)
                   {
                       jerusalemAreaPlan.BuildingName = projectBuilding.Name;
                       isWasChanged = true;
                   }
               }

                    if (isWasChanged && isSaved)
                    {
                        await SaveAreaPlanData(jerusalemAreaPlan.Name, AreaPlanMapper.ToData(jerusalemAreaPlan), jerusalemAreaPlan.Id);
                    }
                    return jerusalemAreaPlan;
                case MUNI_TYPE.TEL_AVIV:
                    // New Tel Aviv data takes the building number under the same
                    // AssignBuildingNumber rule as COMMON, plus coordinates copied from
                    // projectData (0 when projectData is null). This type has no IsUnderGround
                    // flag; instead it stores Height and HeightABS.
                    TelAvivAreaPlanDataDM telAvivData = _internalDataRepository.GetData<TelAvivAreaPlanDataDM>(SD.NEW_SCHEMA_GUID,
                                                                                                    nameof(TelAvivAreaPlanDataDM),
                                                                                                    planView.UniqueId);
                    if (telAvivData == null)
                    {
                        telAvivData = new TelAvivAreaPlanDataDM();
                        telAvivData.BuildingNum = projectData?.AssignBuildingNumber != null && (bool)projectData?.AssignBuildingNumber ? projectData?.BuildingNumber ?? "" : telAvivData.BuildingNum;
                        telAvivData.CoordinateX = projectData?.CoordX ?? 0;
                        telAvivData.CoordinateY = projectData?.CoordY ?? 0;
                        telAvivData.BuildingId = string.Empty;
                    }

                    var telAvivAreaPlan = (areaPlan as TelAvivAreaPlanBM);
                    telAvivAreaPlan.BuildingNum = telAvivData.BuildingNum;
                    telAvivAreaPlan.Height = telAvivData.Height;
                    telAvivAreaPlan.HeightABS = telAvivData.HeightABS;
                    telAvivAreaPlan.CoordinateX = telAvivData.CoordinateX;
                    telAvivAreaPlan.CoordinateY = telAvivData.CoordinateY;
                    telAvivAreaPlan.ParentPlanId = telAvivData.ParentPlanId;
                    telAvivAreaPlan.VirtualPlanIds = telAvivData.VirtualPlanIds;
                    telAvivAreaPlan.BuildingId = telAvivData.BuildingId;
                // Reconciliation matches by Number exactly as in the COMMON case.
                if (string.IsNullOrWhiteSpace(telAvivAreaPlan.BuildingId))
                {
                    if (building != null)
                    {
                        if (!string.IsNullOrWhiteSpace(telAvivAreaPlan.BuildingNum))
                        {
                            var projectBuilding = projectData?.Buildings?.FirstOrDefault(x => x.Number == telAvivAreaPlan.BuildingNum);
                            if (projectBuilding != null)
                            {
                                telAvivAreaPlan.BuildingId = projectBuilding.Id;
                            }
                            else
                            {
                                telAvivAreaPlan.BuildingId = building.Id;
                                telAvivAreaPlan.BuildingNum = building.Number;
                            }
                        }
                        else
                        {
                            telAvivAreaPlan.BuildingId = building.Id;
                            telAvivAreaPlan.BuildingNum = building.Number;
                        }
                        isWasChanged = true;
                    }
                }
                else
                {
                    var projectBuilding = projectData?.Buildings?.FirstOrDefault(x => x.Id == telAvivAreaPlan.BuildingId);
                    if (projectBuilding != null && projectBuilding.Number != telAvivData.BuildingNum)
                    {
                        telAvivAreaPlan.BuildingNum = projectBuilding.Number;
                        isWasChanged = true;
                    }
                }

                    if (isWasChanged && isSaved)
                    {
                        await SaveAreaPlanData(telAvivAreaPlan.Name, AreaPlanMapper.ToData(telAvivAreaPlan), telAvivAreaPlan.Id);
                    }

                    return telAvivAreaPlan;

            }

            // Reached only for a muni type that has no case above.
            return null;
        }

        /// <summary>
        /// Maps every area plan of a scheme and overlays its stored data like
        /// GetAreaPlanByElementId, but with looser reconciliation. A stored BuildingId that matches
        /// no building in projectData counts as missing. New data always starts from
        /// projectData.BuildingNumber, whatever AssignBuildingNumber says. Changed plans are saved
        /// only when isSaveData is true.
        /// </summary>
        public async Task<List<BaseAreaPlanBM>> GetAreaPlans(string areaSchemaId,
                                                       MUNI_TYPE muniType,
                                                       AreaSchemaDataDM projectData = null,
                                                       bool isSaveData = false)
        {
            MuniDataDM codes = await _muniDataService.GetActualMuniData(muniType);
            List<BaseAreaPlanBM> areaPlansBM = new List<BaseAreaPlanBM>();
            List<ViewPlan> areaPlans = _revitElementRepository.GetAreaPlanOfSchema(areaSchemaId);
            // The default building is looked up once and shared by every plan in the loop.
            var buildingDefault = projectData?.Buildings?.FirstOrDefault(x => x.Name == LanguageConstProvider.BuildingDefaultString);
            foreach (ViewPlan item in areaPlans)
            {
                BaseAreaPlanBM areaPlanBM = AreaPlanMapper.ToBuisiness(item, muniType);
                // Each plan's elevation is shifted into the shared frame as in GetLevels. Both
                // base point elevations are read again for every plan.
                double viewPlanElevation = item.GenLevel.ProjectElevation + GetProjectBasePointSharedElevation() - GetBasePointOriginElevation();
                areaPlanBM.Elevation = viewPlanElevation;
                // Reset for every plan, so a change on one plan never forces a save of the next.
                bool isWasChanged = false;
                switch (muniType)
                {
                    case MUNI_TYPE.COMMON:

                        CommonAreaPlanDataDM commonData = _internalDataRepository.GetData<CommonAreaPlanDataDM>(SD.NEW_SCHEMA_GUID,
                                                                                                        nameof(CommonAreaPlanDataDM),
                                                                                                        item.UniqueId);
                        // Unlike the single-plan reader, the number here comes from
                        // projectData.BuildingNumber with no AssignBuildingNumber check, and is
                        // empty when projectData is null.
                        if (commonData == null)
                        {
                            commonData = new CommonAreaPlanDataDM()
                            {
                                BuildingNum = projectData?.BuildingNumber ?? string.Empty,
                                IsUnderGround = areaPlanBM.Elevation - GetProjectBasePointSharedElevation() < 0,
                                BuildingId = string.Empty,
                            };
                        }
                        var commonAreaPlan = (areaPlanBM as CommonAreaPlanBM);
                        commonAreaPlan.IsUnderGround = commonData.IsUnderGround;
                        commonAreaPlan.ParentPlanId = commonData.ParentPlanId;
                        commonAreaPlan.VirtualPlanIds = commonData.VirtualPlanIds;
                        commonAreaPlan.BuildingId = commonData.BuildingId;
                        commonAreaPlan.BuildingNum = commonData.BuildingNum;
                        // Reconciliation runs when the id is blank or unknown to projectData. When
                        // projectData is null the lookup yields null, so every plan takes this
                        // path and is flagged as changed even though there is no default building
                        // to assign.
                        if (string.IsNullOrWhiteSpace(commonAreaPlan.BuildingId) || projectData?.Buildings?.FirstOrDefault(x => x.Id == commonAreaPlan.BuildingId) == null)
                        {
                            if (buildingDefault != null)
                            {
                                // A non-blank BuildingNum that matches a project building keeps
                                // that building. A blank or unmatched number moves the plan to the
                                // default building, for example "9" when only buildings 1 and 2
                                // exist.
                                if (!string.IsNullOrWhiteSpace(commonAreaPlan.BuildingNum))
                                {
                                    var projectBuilding = projectData?.Buildings?.FirstOrDefault(x => x.Number == commonAreaPlan.BuildingNum);
                                    if (projectBuilding != null)
                                    {
                                        commonAreaPlan.BuildingId = projectBuilding.Id;
                                    }
                                    else
                                    {
                                        commonAreaPlan.BuildingId = buildingDefault.Id;
                                        commonAreaPlan.BuildingNum = buildingDefault.Number;
                                    }
                                }
                                else
                                {
                                    commonAreaPlan.BuildingId = buildingDefault.Id;
                                    commonAreaPlan.BuildingNum = buildingDefault.Number;
                                }

                                // Whenever a default building is available, the whole scheme data
                                // is written from projectData, once for every plan that reaches
                                // this point and regardless of isSaveData.
                                await SaveAreaSchemaData(areaSchemaId, projectData);
                            }
                            // isWasChanged is set even when no default building existed. With
                            // isSaveData true, such plans are saved with their stored values
                            // unchanged.
                            isWasChanged = true;
                        }
                        else
                        {
                            // A known building id only refreshes the number, and only when it
                            // differs from the stored one.
                            var building = projectData?.Buildings?.FirstOrDefault(x => x.Id == commonAreaPlan.BuildingId);
                            if (building != null && building.Number != commonData.BuildingNum)
                            {
                                commonAreaPlan.BuildingNum = building.Number;
                                isWasChanged = true;
                            }
                        }

                        // Saving renames the plan to its Name and stores the reconciled data under
                        // the plan's id.
                        if (isSaveData && isWasChanged)
                        {
                            await SaveAreaPlanData(commonAreaPlan.Name, AreaPlanMapper.ToData(commonAreaPlan), commonAreaPlan.Id);
                        }

                        areaPlansBM.Add(commonAreaPlan);
                        break;
                    case MUNI_TYPE.COMMON_2:
                        // Same defaults and reconciliation as the COMMON case, applied to the
                        // COMMON_2 types.
                        Common2AreaPlanDataDM common2Data = _internalDataRepository.GetData<Common2AreaPlanDataDM>(SD.NEW_SCHEMA_GUID,
                                                                                                        nameof(Common2AreaPlanDataDM),
                                                                                                        item.UniqueId);
                        if (common2Data == null)
                        {
                            common2Data = new Common2AreaPlanDataDM()
                            {
                                BuildingNum = projectData?.BuildingNumber ?? "",
                                IsUnderGround = areaPlanBM.Elevation - GetProjectBasePointSharedElevation() < 0,
                                BuildingId = string.Empty,
                            };
                        }
                        var commonAreaPlan2 = (areaPlanBM as Common2AreaPlanBM);
                        commonAreaPlan2.IsUnderGround = common2Data.IsUnderGround;
                        commonAreaPlan2.ParentPlanId = common2Data.ParentPlanId;
                        commonAreaPlan2.VirtualPlanIds = common2Data.VirtualPlanIds;
                        commonAreaPlan2.BuildingId = common2Data.BuildingId;
                        commonAreaPlan2.BuildingNum = common2Data.BuildingNum;
                        if (string.IsNullOrWhiteSpace(commonAreaPlan2.BuildingId) || projectData?.Buildings?.FirstOrDefault(x => x.Id == commonAreaPlan2.BuildingId) == null)
                        {
                            if (buildingDefault != null)
                            {
                                if (!string.IsNullOrWhiteSpace(commonAreaPlan2.BuildingNum))
                                {
                                    var projectBuilding = projectData?.Buildings?.FirstOrDefault(x => x.Number == commonAreaPlan2.BuildingNum);
                                    if (projectBuilding != null)
                                    {
                                        commonAreaPlan2.BuildingId = projectBuilding.Id;
                                    }
                                    else
                                    {
                                        commonAreaPlan2.BuildingId = buildingDefault.Id;
                                        commonAreaPlan2.BuildingNum = buildingDefault.Number;
                                    }
                                }
                                else
                                {
                                    commonAreaPlan2.BuildingId = buildingDefault.Id;
                                    commonAreaPlan2.BuildingNum = buildingDefault.Number;
                                }

                                await SaveAreaSchemaData(areaSchemaId, projectData);
                            }
                            isWasChanged = true;
                        }
                        else
                        {
                            var building = projectData?.Buildings?.FirstOrDefault(x => x.Id == commonAreaPlan2.BuildingId);
                            if (building != null && building.Number != common2Data.BuildingNum)
                            {
                                commonAreaPlan2.BuildingNum = building.Number;
                                isWasChanged = true;
                            }
                        }

                        if (isSaveData && isWasChanged)
                        {
                            await SaveAreaPlanData(commonAreaPlan2.Name, AreaPlanMapper.ToData(commonAreaPlan2), commonAreaPlan2.Id);
                        }
                        areaPlansBM.Add(commonAreaPlan2);
                        break;
                    case MUNI_TYPE.JERUSALEM:
                        // Jerusalem plans reconcile by building Name instead of Number, and new
                        // data takes nothing from projectData except through the reconciliation
                        // step.
                        JerusalemAreaPlanDataDM jerusalemData = _internalDataRepository.GetData<JerusalemAreaPlanDataDM>(SD.NEW_SCHEMA_GUID,
                                                                                                        nameof(JerusalemAreaPlanDataDM),
                                                                                                        item.UniqueId);
                        if (jerusalemData == null)
                        {
                            jerusalemData = new JerusalemAreaPlanDataDM()
                            {
                                IsUnderGround = areaPlanBM.Elevation - GetProjectBasePointSharedElevation() < 0,
                                BuildingId = string.Empty,
                            };
                        }
                        var jerusalemAreaPlan = (areaPlanBM as JerusalemAreaPlanBM);
                        jerusalemAreaPlan.FloorNum = jerusalemData.FloorNum;
                        jerusalemAreaPlan.BuildingName = jerusalemData.BuildingName;
                        jerusalemAreaPlan.IsUnderGround = jerusalemData.IsUnderGround;
                        jerusalemAreaPlan.ParentPlanId = jerusalemData.ParentPlanId;
                        jerusalemAreaPlan.VirtualPlanIds = jerusalemData.VirtualPlanIds;
                        jerusalemAreaPlan.BuildingId = jerusalemData.BuildingId;
                        // A blank id, or one unknown to projectData, is re-resolved by name. For
                        // example, BuildingName "B" links to a building named "B" if one exists;
                        // otherwise the plan falls back to the default building's id and name.
                        if (string.IsNullOrWhiteSpace(jerusalemAreaPlan.BuildingId) || projectData?.Buildings?.FirstOrDefault(x => x.Id == jerusalemAreaPlan.BuildingId) == null)
                        {
                            if (buildingDefault != null)
                            {
                                if (!string.IsNullOrWhiteSpace(jerusalemAreaPlan.BuildingName))
                                {
                                    var projectBuilding = projectData?.Buildings?.FirstOrDefault(x => x.Name == jerusalemAreaPlan.BuildingName);
                                    if (projectBuilding != null)
                                    {
                                        jerusalemAreaPlan.BuildingId = projectBuilding.Id;
                                    }
                                    else
                                    {
                                        jerusalemAreaPlan.BuildingId = buildingDefault.Id;
                                        jerusalemAreaPlan.BuildingName = buildingDefault.Name;
                                    }
                                }
                                else
                                {
                                    jerusalemAreaPlan.BuildingId = buildingDefault.Id;
                                    jerusalemAreaPlan.BuildingName = buildingDefault.Name;
                                }

                                await SaveAreaSchemaData(areaSchemaId, projectData);
                            }
                            isWasChanged = true;
                        }
                        else
                        {
                            var building = projectData?.Buildings?.FirstOrDefault(x => x.Id == jerusalemAreaPlan.BuildingId);
                            if (building != null && building.Name != jerusalemData.BuildingName)
                            {
                                jerusalemAreaPlan.BuildingName = building.Name;
                                isWasChanged = true;
                            }
                        }
                        if (isSaveData && isWasChanged)
                        {
                            await SaveAreaPlanData(jerusalemAreaPlan.Name, AreaPlanMapper.ToData(jerusalemAreaPlan), jerusalemAreaPlan.Id);
                        }
                        areaPlansBM.Add(jerusalemAreaPlan);
                        break;
                    case MUNI_TYPE.TEL_AVIV:
                        // New Tel Aviv data copies the scheme's BuildingNumber and coordinates,
                        // each falling back to empty or 0 when projectData is null.
                        TelAvivAreaPlanDataDM telAvivData = _internalDataRepository.GetData<TelAvivAreaPlanDataDM>(SD.NEW_SCHEMA_GUID,
                                                                                                        nameof(TelAvivAreaPlanDataDM),
                                                                                                        item.UniqueId);
                        if (telAvivData == null)
                        {
                            telAvivData = new TelAvivAreaPlanDataDM()
                            {
                                BuildingNum = projectData?.BuildingNumber ?? "",
                                CoordinateX = projectData?.CoordX ?? 0,
                                CoordinateY = projectData?.CoordY ?? 0,
                                BuildingId = string.Empty,
                            };
                        }

                        var telAvivAreaPlan = (areaPlanBM as TelAvivAreaPlanBM);
                        telAvivAreaPlan.BuildingNum = telAvivData.BuildingNum;
                        telAvivAreaPlan.Height = telAvivData.Height;
                        telAvivAreaPlan.HeightABS = telAvivData.HeightABS;
                        telAvivAreaPlan.CoordinateX = telAvivData.CoordinateX;
                        telAvivAreaPlan.CoordinateY = telAvivData.CoordinateY;
                        telAvivAreaPlan.ParentPlanId = telAvivData.ParentPlanId;
                        telAvivAreaPlan.VirtualPlanIds = telAvivData.VirtualPlanIds;
                        telAvivAreaPlan.BuildingId = telAvivData.BuildingId;

                        // Reconciliation matches by Number exactly as in the COMMON case of this
                        // method, including the scheme save whenever a default building exists.
                        if (string.IsNullOrWhiteSpace(telAvivAreaPlan.BuildingId) || projectData?.Buildings?.FirstOrDefault(x => x.Id == telAvivAreaPlan.BuildingId) == null)
                        {
                            if (buildingDefault != null)
                            {
                                if (!string.IsNullOrWhiteSpace(telAvivAreaPlan.BuildingNum))
                                {
                                    var projectBuilding = projectData?.Buildings?.FirstOrDefault(x => x.Number == telAvivAreaPlan.BuildingNum);
                                    if (projectBuilding != null)
                                    {
                                        telAvivAreaPlan.BuildingId = projectBuilding.Id;
                                    }
                                    else
                                    {
                                        telAvivAreaPlan.BuildingId = buildingDefault.Id;
                                        telAvivAreaPlan.BuildingNum = buildingDefault.Number;
                                    }
                                }
                                else
                                {
                                    telAvivAreaPlan.BuildingId = buildingDefault.Id;
                                    telAvivAreaPlan.BuildingNum = buildingDefault.Number;
                                }

                                await SaveAreaSchemaData(areaSchemaId, projectData);
                            }
                            isWasChanged = true;
                        }
                        else
                        {
                            var building = projectData?.Buildings?.FirstOrDefault(x => x.Id == telAvivAreaPlan.BuildingId);
                            if (building != null && building.Number != telAvivData.BuildingNum)
                            {
                                telAvivAreaPlan.BuildingNum = building.Number;
                                isWasChanged = true;
                            }
                        }

                        if (isSaveData && isWasChanged) 
                        {
                            await SaveAreaPlanData(telAvivAreaPlan.Name, AreaPlanMapper.ToData(telAvivAreaPlan), telAvivAreaPlan.Id); 
                        }

                        areaPlansBM.Add(telAvivAreaPlan);
                        break;
                }

            }
            return areaPlansBM;
        }

        /// <summary>
        /// Filters the scheme's plans by the UniqueId of their generating level. Each plan is
        /// mapped as COMMON whatever the scheme's muni type, and no stored data is overlaid.
        /// </summary>
        public List<BaseAreaPlanBM> GetAreaPlansOfLevel(string areaSchemaId, string levelId)
        {
            var levels = _revitElementRepository.GetAreaPlanOfSchema(areaSchemaId)
                .Where(x => x.GenLevel.UniqueId == levelId).ToList();

            return levels.Select(x => AreaPlanMapper.ToBuisiness(x, MUNI_TYPE.COMMON)).ToList();
        }

        /// <summary>
        /// Maps the plans that the repository reports as open, for the given muni type. No stored
        /// data is overlaid, and the method awaits nothing, so it completes synchronously.
        /// </summary>
        public async Task<List<BaseAreaPlanBM>> GetOpenedAreaPlans(MUNI_TYPE muniType)
        {
            var result = new List<BaseAreaPlanBM>();
            var areaPlans = _revitElementRepository.GetOpenedAreaPlans();

            foreach (var areaPlan in areaPlans)
            {
                result.Add(AreaPlanMapper.ToBuisiness(areaPlan, muniType));
            }

            return result ?? new List<BaseAreaPlanBM>();
        }

        /// <summary>
        /// Matches only the numeric ElementId text, not a UniqueId. On a miss it returns false and
        /// areaSchemaId stays empty; on a hit areaSchemaId receives the UniqueId of the plan's area
        /// scheme.
        /// </summary>
        public bool IsAreaPlanEsixt(string id, out string areaSchemaId)
        {
            areaSchemaId = string.Empty;
            var viewPlan = _revitElementRepository.GetAreaPlans().FirstOrDefault(x => x.Id.ToString() == id);
            if (viewPlan == null) { return false; }
            areaSchemaId = viewPlan.AreaScheme.UniqueId;
            return true;
        }

        /// <summary>
        /// Maps every area plan template as COMMON, with no stored data.
        /// </summary>
        public List<BaseAreaPlanBM> GetAreaPlanTemplates()
        {
            var result = new List<BaseAreaPlanBM>();
            _revitElementRepository.GetAreaPlansTemplates().ForEach(x => result.Add(AreaPlanMapper.ToBuisiness(x, MUNI_TYPE.COMMON)));
            return result;
        }
        /// <summary>
        /// Finds one sheet of the scheme by ElementId text or UniqueId, counts the views placed on
        /// it and sizes it from its outline. Returns null when no sheet matches.
        /// </summary>
        public SheetBM GetSheetByElementId(string areaSchemaId, string elementId)
        {
            var sheet = _revitElementRepository.GetSheets(areaSchemaId).FirstOrDefault(x => x.Id.ToString() == elementId || x.UniqueId == elementId);
            if (sheet is null)
            {
                return null;
            }

            var result = SheetMapper.ToBuisiness(sheet);
            var viewsOnSheet = _revitElementRepository.GetViewsOnSheet(result.Id);
            result.ViewsCount = viewsOnSheet.Count;

            // Outline is a UV box in sheet space: width is the U span and height is the V span,
            // each converted from internal length by UnitsHelper. A box from (0, 0) to (3, 2)
            // gives a raw width of 3 and a raw height of 2 before conversion.
            var outline = sheet.Outline;
            var width = outline.Max.U - outline.Min.U;
            var height = outline.Max.V - outline.Min.V;

            result.Height = UnitsHelper.ConvertFromInternalLength(height);
            result.Width = UnitsHelper.ConvertFromInternalLength(width);

            return result;
        }

        /// <summary>
        /// Read-only counterpart of GetAreas for a single area. It finds the area on the plan by
        /// ElementId text or UniqueId, branches on the plan's runtime type, overlays stored data or
        /// defaults, and never saves. Returns null when the area is not on the plan or the plan
        /// type has no branch.
        /// </summary>
        public BaseAreaBM GetAreaByElementId(BaseAreaPlanBM areaPlan, string elementId)
        {
            var area = _revitElementRepository.GetAreasOnView(areaPlan.Id).FirstOrDefault(x => string.Equals(x.Id.ToString(), elementId) || x.UniqueId == elementId);
            if (area == null)
            {
                return null;
            }
            // Each branch looks up the usage code whose Code is 0 in the local muni data and uses
            // it wherever a usage type is missing or reset.
            var codeDeafult = 0;
            // The type checks run in this order, and the first match wins.
            if (areaPlan is Common2AreaPlanBM)
            {
                Common2AreaDataDM data = _internalDataRepository.GetData<Common2AreaDataDM>(SD.NEW_SCHEMA_GUID, nameof(Common2AreaDataDM), area.UniqueId);

                var notDefaultMunicodes = _muniDataService.GetLocalMuniData(MUNI_TYPE.COMMON_2).Codes;
                var defaultCode = notDefaultMunicodes.FirstOrDefault(x => x.Code == codeDeafult);

                // Defaults for an area with no stored data: no user area, an empty asset, and the
                // default code for both usage types.
                if (data is null)
                {
                    data = new Common2AreaDataDM()
                    {
                        AreaByUser = 0,
                        Asset = "",
                        UsageTypeNew = defaultCode,
                        UsageTypePrev = defaultCode
                    };
                }

                // Stored data may carry null usage types. They are replaced with the default code
                // before mapping so that Name can be read for the colours.
                data.UsageTypeNew = data.UsageTypeNew == null ? defaultCode : data.UsageTypeNew;
                data.UsageTypePrev = data.UsageTypePrev == null ? defaultCode : data.UsageTypePrev;

                var areaBM = AreaMapper.ToBuisiness(area, MUNI_TYPE.COMMON_2) as Common2AreaBM;

                // Data stored under another muni type keeps its other fields, but both usage codes
                // are reset to the default. Unlike GetAreas, nothing is looked up by name here.
                if (data.MuniTypeName != MUNI_TYPE.COMMON_2)
                {
                    data.UsageTypeNew = defaultCode;
                    data.UsageTypePrev = defaultCode;
                }

                areaBM.UsageTypeNew = MuniMapper.ToBuisiness(data.UsageTypeNew);
                areaBM.UsageTypePrev = MuniMapper.ToBuisiness(data.UsageTypePrev);
                areaBM.AreaByUser = data.AreaByUser;
                areaBM.Asset = data.Asset;

                // Colours come from the plan's colour fill for each usage type's name, or are
                // empty when that setting is off.
                areaBM.HexColorNew = GetAreaTypeHexColor(areaPlan, area.UniqueId, areaBM.UsageTypeNew.Name);
                areaBM.HexColorPrev = GetAreaTypeHexColor(areaPlan, area.UniqueId, areaBM.UsageTypePrev.Name);

                return areaBM;
            }
            else if (areaPlan is CommonAreaPlanBM)
            {
                CommonAreaDataDM data = _internalDataRepository.GetData<CommonAreaDataDM>(SD.NEW_SCHEMA_GUID, nameof(CommonAreaDataDM), area.UniqueId);

                var notDefaultMunicodes = _muniDataService.GetLocalMuniData(MUNI_TYPE.COMMON).Codes;
                var defaultCode = notDefaultMunicodes.FirstOrDefault(x => x.Code == codeDeafult);


                if (data is null)
                {
                    data = new CommonAreaDataDM()
                    {
                        AreaByUser = 0,
                        Asset = "",
                        UsageTypeNew = defaultCode,
                        UsageTypePrev = defaultCode
                    };
                }
                data.UsageTypeNew = data.UsageTypeNew == null ? defaultCode : data.UsageTypeNew;
                data.UsageTypePrev = data.UsageTypePrev == null ? defaultCode : data.UsageTypePrev;
                var areaBM = AreaMapper.ToBuisiness(area, MUNI_TYPE.COMMON) as CommonAreaBM;

                if (data.MuniTypeName != default)
                {
                    data.UsageTypeNew = defaultCode;
                    data.UsageTypePrev = defaultCode;
                }
                areaBM.UsageTypeNew = MuniMapper.ToBuisiness(data.UsageTypeNew);
                areaBM.UsageTypePrev = MuniMapper.ToBuisiness(data.UsageTypePrev);
                areaBM.AreaByUser = data.AreaByUser;
                areaBM.Asset = data.Asset;

                areaBM.HexColorNew = GetAreaTypeHexColor(areaPlan, area.UniqueId, areaBM.UsageTypeNew.Name);
                areaBM.HexColorPrev = GetAreaTypeHexColor(areaPlan, area.UniqueId, areaBM.UsageTypePrev.Name);

                return areaBM;
            }
            else if (areaPlan is JerusalemAreaPlanBM)
            {
                // New Jerusalem data takes the apartment number from the Revit area's Number, with
                // heights at 0.
                JerusalemAreaDataDM data = _internalDataRepository.GetData<JerusalemAreaDataDM>(SD.NEW_SCHEMA_GUID, nameof(JerusalemAreaDataDM), area.UniqueId);

                var notDefaultMunicodes = _muniDataService.GetLocalMuniData(MUNI_TYPE.JERUSALEM).Codes;
                var defaultCode = notDefaultMunicodes.FirstOrDefault(x => x.Code == codeDeafult);
               
                if (data is null)
                {
                    data = new JerusalemAreaDataDM()
                    {
                        AreaByUser = 0,
                        Height_1 = 0,
                        Height_2 = 0,
                        ApartmentNum = area.Number,
                        UsageTypeNew = defaultCode,
                        UsageTypePrev = defaultCode
                    };
                }

                data.UsageTypeNew = data.UsageTypeNew == null ? defaultCode : data.UsageTypeNew;
                data.UsageTypePrev = data.UsageTypePrev == null ? defaultCode : data.UsageTypePrev;

                if (data.MuniTypeName != MUNI_TYPE.JERUSALEM)
                {
                    data.UsageTypeNew = defaultCode;
                    data.UsageTypePrev = defaultCode;
                }

                var areaBM = AreaMapper.ToBuisiness(area, MUNI_TYPE.JERUSALEM) as JerusalemAreaBM;

                areaBM.UsageTypeNew = MuniMapper.ToBuisiness(data.UsageTypeNew);
                areaBM.UsageTypePrev = MuniMapper.ToBuisiness(data.UsageTypePrev);
                areaBM.AreaByUser = data.AreaByUser;
                areaBM.Height_1 = data.Height_1;
                areaBM.Height_2 = data.Height_2;
                areaBM.ApartmentNum = data.ApartmentNum;

                areaBM.HexColorNew = GetAreaTypeHexColor(areaPlan, area.UniqueId, areaBM.UsageTypeNew.Name);
                areaBM.HexColorPrev = GetAreaTypeHexColor(areaPlan, area.UniqueId, areaBM.UsageTypePrev.Name);

                return areaBM;
            }
            else if (areaPlan is TelAvivAreaPlanBM)
            {
                // New Tel Aviv data takes the apartment from the Revit area's Number, with height
                // 0, an empty Heter and AreaIdNum 0.
                TelAvivAreaDataDM data = _internalDataRepository.GetData<TelAvivAreaDataDM>(SD.NEW_SCHEMA_GUID, nameof(TelAvivAreaDataDM), area.UniqueId);
                
                var notDefaultMunicodes = _muniDataService.GetLocalMuniData(MUNI_TYPE.TEL_AVIV).Codes;
                var defaultCode = notDefaultMunicodes.FirstOrDefault(x => x.Code == codeDeafult);
               
                if (data is null)
                {
                    data = new TelAvivAreaDataDM()
                    {
                        AreaIdNum = 0,
                        Apartment = area.Number,
                        Height = 0,
                        Heter = string.Empty,
                        UsageTypeNew = defaultCode,
                        UsageTypePrev = defaultCode
                    };
                }

                data.UsageTypeNew = data.UsageTypeNew == null ? defaultCode : data.UsageTypeNew;
                data.UsageTypePrev = data.UsageTypePrev == null ? defaultCode : data.UsageTypePrev;
                var areaBM = AreaMapper.ToBuisiness(area, MUNI_TYPE.TEL_AVIV) as TelAvivAreaBM;

                if (data.MuniTypeName != MUNI_TYPE.TEL_AVIV)
                {
                    data.UsageTypeNew = defaultCode;
                    data.UsageTypePrev = defaultCode;
                }

                areaBM.UsageTypeNew = MuniMapper.ToBuisiness(data.UsageTypeNew);
                areaBM.UsageTypePrev = MuniMapper.ToBuisiness(data.UsageTypePrev);
                areaBM.AreaIdNum = data.AreaIdNum;
                areaBM.Apartment = data.Apartment;
                areaBM.Height = data.Height;
                areaBM.Heter = data.Heter;

                areaBM.HexColorNew = GetAreaTypeHexColor(areaPlan, area.UniqueId, areaBM.UsageTypeNew.Name);
                areaBM.HexColorPrev = GetAreaTypeHexColor(areaPlan, area.UniqueId, areaBM.UsageTypePrev.Name);

                return areaBM;
            }
            // Reached when the plan is none of the four known subtypes.
            return null;
        }

        /// <summary>
        /// Returns an empty string when the colour fill scheme setting is off, which skips the
        /// repository lookup entirely. Otherwise the repository is asked for the colour by plan id,
        /// area UniqueId and usage type name.
        /// </summary>
        private string GetAreaTypeHexColor(BaseAreaPlanBM areaPlan, string areaUniqueId, string areaTypeName)
        {
            if (!_applicationSettingsService.ApplicationSettings.UserInterfaceSettings.IsShowColorFillScheme)
            {
                return string.Empty;
            }
            return _revitElementRepository.GetAreaTypeHexColor(areaPlan.Id, areaUniqueId, areaTypeName);
        }

        /// <summary>
        /// Maps every area on the plan, overlays its stored data and migrates data stored under
        /// another muni type. On migration the previous usage code is reset to the default, the new
        /// one is looked up again from the area's name unless it already equals the default, and
        /// MuniTypeName is set to the plan's type. Migrated areas are saved when isSaveData is
        /// true; with the rename setting on, the area type parameter is set too and the model takes
        /// the usage name.
        /// </summary>
        public async Task<List<BaseAreaBM>> GetAreas(BaseAreaPlanBM areaPlan, bool isSaveData = false)
        {
            List<BaseAreaBM> result = new List<BaseAreaBM>();
            List<Area> areas = _revitElementRepository.GetAreasOnView(areaPlan.Id);

            int codeDeafult = 0;

            bool isWasChanged = false;
            // Read once before the loop, so a settings change while the loop runs has no effect on
            // this call.
            bool isSaveName = _applicationSettingsService.ApplicationSettings.BehavioursSettings.IsRenameAreaByType;

            foreach (var area in areas)
            {
                // Reset for every area, so one area's migration does not force saving the next.
                isWasChanged = false;

                if (areaPlan is Common2AreaPlanBM)
                {
                    Common2AreaDataDM data = _internalDataRepository.GetData<Common2AreaDataDM>(SD.NEW_SCHEMA_GUID, nameof(Common2AreaDataDM), area.UniqueId);

                    var notDefaultMunicodes = _muniDataService.GetLocalMuniData(MUNI_TYPE.COMMON_2).Codes;
                    // The default code must exist in the local muni data, because its Code is
                    // compared below.
                    var defaultCode = notDefaultMunicodes.FirstOrDefault(x => x.Code == codeDeafult);

                    if (data is null)
                    {
                        data = new Common2AreaDataDM()
                        {
                            AreaByUser = 0,
                            Asset = "",
                            UsageTypeNew = defaultCode,
                            UsageTypePrev = defaultCode
                        };
                    }

                    data.UsageTypeNew = data.UsageTypeNew == null ? defaultCode : data.UsageTypeNew;
                    data.UsageTypePrev = data.UsageTypePrev == null ? defaultCode : data.UsageTypePrev;

                    var areaBM = AreaMapper.ToBuisiness(area, MUNI_TYPE.COMMON_2) as CommonAreaBM;

                    // Example: data saved under JERUSALEM with new code 12 and loaded on a
                    // COMMON_2 plan gets its new code looked up from area.Name in the COMMON_2
                    // codes, its previous code set to code 0, and MuniTypeName set to COMMON_2.
                    if (data.MuniTypeName != MUNI_TYPE.COMMON_2 && !isWasChanged)
                    {
                        // A new usage type that is already the default is kept as the default
                        // instead of being looked up by name.
                        if (data.UsageTypeNew.Code != defaultCode.Code)
                        {
                           data.UsageTypeNew = _muniDataService.GetMuniCodeByName(area.Name, MUNI_TYPE.COMMON_2);
                        }
                        data.UsageTypePrev = defaultCode;
                        data.MuniTypeName = MUNI_TYPE.COMMON_2;
                        isWasChanged = true;
                    }

                    areaBM.UsageTypeNew = MuniMapper.ToBuisiness(data.UsageTypeNew);
                    areaBM.UsageTypePrev = MuniMapper.ToBuisiness(data.UsageTypePrev);
                    areaBM.AreaByUser = data.AreaByUser;
                    areaBM.Asset = data.Asset;

                    // What gets saved is the model converted back by AreaMapper.ToData, so it
                    // reflects exactly the values just copied onto areaBM.
                    if (isWasChanged & isSaveData)
                    {
                        await SaveAreaData(AreaMapper.ToData(areaBM), areaBM.Id, isSaveName);
                        // The model's Name is updated only after SaveAreaData, which writes the
                        // type parameter through SetTypeNameIfNotComon when isSaveName is true.
                        if (isSaveName)
                        {
                            areaBM.Name = areaBM.UsageTypeNew.Name;
                        }
                    }

                    // Colours are resolved after any migration, so they follow the migrated usage
                    // names.
                    areaBM.HexColorNew = GetAreaTypeHexColor(areaPlan, area.UniqueId, areaBM.UsageTypeNew.Name);
                    areaBM.HexColorPrev = GetAreaTypeHexColor(areaPlan, area.UniqueId, areaBM.UsageTypePrev.Name);

                    result.Add(areaBM);
                }
                else if (areaPlan is CommonAreaPlanBM)
                {
                    // COMMON areas follow the same default, migration and save sequence as the
                    // COMMON_2 branch, using COMMON codes and data types.
                    CommonAreaDataDM data = _internalDataRepository.GetData<CommonAreaDataDM>(SD.NEW_SCHEMA_GUID, nameof(CommonAreaDataDM), area.UniqueId);

                    var notDefaultMunicodes = _muniDataService.GetLocalMuniData(MUNI_TYPE.COMMON).Codes;
                    var defaultCode = notDefaultMunicodes.FirstOrDefault(x => x.Code == codeDeafult);


                    if (data is null)
                    {
                        data = new CommonAreaDataDM()
                        {
                            AreaByUser = 0,
                            Asset = "",
                            UsageTypeNew = defaultCode,
                            UsageTypePrev = defaultCode
                        };
                    }
                    data.UsageTypeNew = data.UsageTypeNew == null ? defaultCode : data.UsageTypeNew;
                    data.UsageTypePrev = data.UsageTypePrev == null ? defaultCode : data.UsageTypePrev;
                    var areaBM = AreaMapper.ToBuisiness(area, MUNI_TYPE.COMMON) as CommonAreaBM;

                    if (data.MuniTypeName != default && !isWasChanged)
                    {
                        if (data.UsageTypeNew.Code != defaultCode.Code)
                        {                          
                           data.UsageTypeNew = _muniDataService.GetMuniCodeByName(area.Name, MUNI_TYPE.COMMON);
                        }
                        data.UsageTypePrev = defaultCode;
                        data.MuniTypeName = MUNI_TYPE.COMMON;
                        isWasChanged = true;
                    }
                    areaBM.UsageTypeNew = MuniMapper.ToBuisiness(data.UsageTypeNew);
                    areaBM.UsageTypePrev = MuniMapper.ToBuisiness(data.UsageTypePrev);
                    areaBM.AreaByUser = data.AreaByUser;
                    areaBM.Asset = data.Asset;

                    if (isWasChanged & isSaveData)
                    {
                        await SaveAreaData(AreaMapper.ToData(areaBM), areaBM.Id, isSaveName);
                        if (isSaveName)
                        {
                            areaBM.Name = areaBM.UsageTypeNew.Name;
                        }
                    }

                    areaBM.HexColorNew = GetAreaTypeHexColor(areaPlan, area.UniqueId, areaBM.UsageTypeNew.Name);
                    areaBM.HexColorPrev = GetAreaTypeHexColor(areaPlan, area.UniqueId, areaBM.UsageTypePrev.Name);

                    result.Add(areaBM);
                }
                else if (areaPlan is JerusalemAreaPlanBM)
                {
                    // Jerusalem areas follow the same sequence, with apartment number and two
                    // heights as their extra fields.
                    JerusalemAreaDataDM data = _internalDataRepository.GetData<JerusalemAreaDataDM>(SD.NEW_SCHEMA_GUID, nameof(JerusalemAreaDataDM), area.UniqueId);
                    var notDefaultMunicodes = _muniDataService.GetLocalMuniData(MUNI_TYPE.JERUSALEM).Codes;
                    var defaultCode = notDefaultMunicodes.FirstOrDefault(x => x.Code == codeDeafult);
                    if (data is null)
                    {
                        data = new JerusalemAreaDataDM()
                        {
                            AreaByUser = 0,
                            Height_1 = 0,
                            Height_2 = 0,
                            ApartmentNum = area.Number,
                            UsageTypeNew = defaultCode,
                            UsageTypePrev = defaultCode
                        };
                    }

                    data.UsageTypeNew = data.UsageTypeNew == null ? defaultCode : data.UsageTypeNew;
                    data.UsageTypePrev = data.UsageTypePrev == null ? defaultCode : data.UsageTypePrev;

                    if (data.MuniTypeName != MUNI_TYPE.JERUSALEM && !isWasChanged)
                    {
                        if (data.UsageTypeNew.Code != defaultCode.Code)
                        {                         
                          data.UsageTypeNew = _muniDataService.GetMuniCodeByName(area.Name, MUNI_TYPE.JERUSALEM);
                        }
                        data.UsageTypePrev = defaultCode;
                        data.MuniTypeName = MUNI_TYPE.JERUSALEM;
                        isWasChanged = true;
                    }
                    // The Revit area is mapped only after migration, so the model receives the
                    // corrected usage types.
                    var jerusalemArea = AreaMapper.ToBuisiness(area, MUNI_TYPE.JERUSALEM) as JerusalemAreaBM;
                    jerusalemArea.UsageTypeNew = MuniMapper.ToBuisiness(data.UsageTypeNew);
                    jerusalemArea.UsageTypePrev = MuniMapper.ToBuisiness(data.UsageTypePrev);
                    jerusalemArea.AreaByUser = data.AreaByUser;
                    jerusalemArea.Height_1 = data.Height_1;
                    jerusalemArea.Height_2 = data.Height_2;
                    jerusalemArea.ApartmentNum = data.ApartmentNum;

                    // The save also sets the type parameter when the rename setting is on, and
                    // only then is the model's Name replaced.
                    if (isWasChanged & isSaveData)
                    {
                        await SaveAreaData(AreaMapper.ToData(jerusalemArea), jerusalemArea.Id, isSaveName);
                        if (isSaveName)
                        {
                            jerusalemArea.Name = jerusalemArea.UsageTypeNew.Name;
                        }
                    }

                    jerusalemArea.HexColorNew = GetAreaTypeHexColor(areaPlan, area.UniqueId, jerusalemArea.UsageTypeNew.Name);
                    jerusalemArea.HexColorPrev = GetAreaTypeHexColor(areaPlan, area.UniqueId, jerusalemArea.UsageTypePrev.Name);

                    result.Add(jerusalemArea);
                }
                else if (areaPlan is TelAvivAreaPlanBM)
                {
                    // Tel Aviv areas follow the same sequence, with area id number, apartment,
                    // height and Heter as their extra fields.
                    TelAvivAreaDataDM data = _internalDataRepository.GetData<TelAvivAreaDataDM>(SD.NEW_SCHEMA_GUID, nameof(TelAvivAreaDataDM), area.UniqueId);
                    var notDefaultMunicodes = _muniDataService.GetLocalMuniData(MUNI_TYPE.TEL_AVIV).Codes;
                    var defaultCode = notDefaultMunicodes.FirstOrDefault(x => x.Code == codeDeafult);
                    if (data is null)
                    {
                        data = new TelAvivAreaDataDM()
                        {
                            AreaIdNum = 0,
                            Apartment = area.Number,
                            Height = 0,
                            Heter = string.Empty,
                            UsageTypeNew = defaultCode,
                            UsageTypePrev = defaultCode
                        };
                    }

                    data.UsageTypeNew = data.UsageTypeNew == null ? defaultCode : data.UsageTypeNew;
                    data.UsageTypePrev = data.UsageTypePrev == null ? defaultCode : data.UsageTypePrev;

                    if (data.MuniTypeName != MUNI_TYPE.TEL_AVIV && !isWasChanged)
                    {
                        if (data.UsageTypeNew.Code != defaultCode.Code)
                        {                          
                          data.UsageTypeNew = _muniDataService.GetMuniCodeByName(area.Name, MUNI_TYPE.TEL_AVIV);
                        }
                        data.UsageTypePrev = defaultCode;
                        data.MuniTypeName = MUNI_TYPE.TEL_AVIV;
                        isWasChanged = true;
                    }

                    // Mapped after migration, as in the Jerusalem branch.
                    var telAvivArea = AreaMapper.ToBuisiness(area, MUNI_TYPE.TEL_AVIV) as TelAvivAreaBM;
                    telAvivArea.UsageTypeNew = MuniMapper.ToBuisiness(data.UsageTypeNew);
                    telAvivArea.UsageTypePrev = MuniMapper.ToBuisiness(data.UsageTypePrev);
                    telAvivArea.AreaIdNum = data.AreaIdNum;
                    telAvivArea.Apartment = data.Apartment;
                    telAvivArea.Height = data.Height;
                    telAvivArea.Heter = data.Heter;

                    if (isWasChanged & isSaveData)
                    {
                        await SaveAreaData(AreaMapper.ToData(telAvivArea), telAvivArea.Id, isSaveName);
                        if (isSaveName)
                        {
                            telAvivArea.Name = telAvivArea.UsageTypeNew.Name;
                        }
                    }

                    telAvivArea.HexColorNew = GetAreaTypeHexColor(areaPlan, area.UniqueId, telAvivArea.UsageTypeNew.Name);
                    telAvivArea.HexColorPrev = GetAreaTypeHexColor(areaPlan, area.UniqueId, telAvivArea.UsageTypePrev.Name);

                    result.Add(telAvivArea);
                }
            }

            return result;
        }

        /// <summary>
        /// Looks up an area by numeric ElementId text and reports which level id to use for it. An
        /// area whose level name equals the literal compared below is redirected: to the active
        /// view's level when that view is a ViewPlan, otherwise to BASE_POINT_ID. Any other area
        /// reports its own level's UniqueId. Returns false with an empty levelId when the area is
        /// not found.
        /// </summary>
        public bool IsAreaExist(string id, out string levelId)
        {
            levelId = string.Empty;
            var area = _revitElementRepository.GetAreas().FirstOrDefault(x => x.Id.ToString() == id);
            if (area == null) { return false; }
            // The active view is read only after the area has been found.
            var av = _revitDataProvider.ActiveDocument.ActiveView;

            if (av is ViewPlan)
            {
                levelId = area.Level.Name == "Основной уровень" ? av.GenLevel.UniqueId : area.Level.UniqueId;
            }
            else
            {
                levelId = area.Level.Name == "Основной уровень" ? SD.BASE_POINT_ID : area.Level.UniqueId;
            }

            return true;
        }

        /// <summary>
        /// Maps every sheet of the scheme with its view count and size, computed the same way as in
        /// GetSheetByElementId.
        /// </summary>
        public List<SheetBM> GetSheets(string areaSchemaId)
        {
            var result = new List<SheetBM>();
            var sheets = _revitElementRepository.GetSheets(areaSchemaId);
            foreach (var item in sheets)
            {
                var sheetBM = SheetMapper.ToBuisiness(item);
                var viewsOnSheet = _revitElementRepository.GetViewsOnSheet(sheetBM.Id);
                sheetBM.ViewsCount = viewsOnSheet.Count;

                var outline = item.Outline;
                var width = outline.Max.U - outline.Min.U;
                var height = outline.Max.V - outline.Min.V;

                sheetBM.Height = UnitsHelper.ConvertFromInternalLength(height);
                sheetBM.Width = UnitsHelper.ConvertFromInternalLength(width);

                result.Add(sheetBM);
            }
            return result;
        }

        /// <summary>
        /// Maps every title block type the repository returns.
        /// </summary>
        public List<FamilyTypeBM> GetTitleBlockTypes()
        {
            var result = new List<FamilyTypeBM>();
            _revitElementRepository.GetTitleBlockTypes().ForEach(x => result.Add(FamilyTypeMapper.ToBuisiness(x)));
            return result;
        }

        /// <summary>
        /// Collects the areas of every view placed on the sheet, mapped as COMMON with no stored
        /// data. Results are not de-duplicated across views.
        /// </summary>
        public List<BaseAreaBM> GetAreasOnSheet(string sheetId)
        {
            var result = new List<BaseAreaBM>();
            var viewOnsheet = _revitElementRepository.GetViewsOnSheet(sheetId);
            foreach (var viewItem in viewOnsheet)
            {
                var areasOnView = _revitElementRepository.GetAreasOnView(viewItem.UniqueId);
                areasOnView.ForEach(x => result.Add(AreaMapper.ToBuisiness(x, MUNI_TYPE.COMMON)));
            }
            return result;
        }

        /// <summary>
        /// Returns the boundary segments of an area in the active document, measured at the
        /// boundary centre line and including free boundary faces. Segments the mapper tags with
        /// BASE_POINT_ID as their Id are resolved to a concrete area boundary line by geometric
        /// comparison. Throws AAreaException when the id does not resolve to an Area.
        /// </summary>
        public List<BaseAreaBoundaryLine> GetAreaBoundary(string areaId)
        {
            var result = new List<BaseAreaBoundaryLine>();

            var area = _revitDataProvider.ActiveDocument.GetElement(areaId) as Area;
            if (area is null)
            {
                throw new AAreaException(ResourceEmbeddedSrv.Instance.GetResource("#ConetxtException_AreaNotLocatedInView") + ":" + areaId + ":"
                                 + ResourceEmbeddedSrv.Instance.GetResource("#DontExist"), null);
            }

            var opt = new SpatialElementBoundaryOptions()
            {
                SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Center,
                StoreFreeBoundaryFaces = true
            };

            // GetBoundarySegments returns one list per closed loop, outer boundary and any holes
            // alike. All segments are flattened into one result in loop order.
            foreach (var contours in area.GetBoundarySegments(opt))
            {
                foreach (var seg in contours)
                {
                    BaseAreaBoundaryLine baseBound = LinesMapper.Map(seg);

                    if (baseBound.Id == SD.BASE_POINT_ID)
                    {
                        // Candidate views are area plans on the area's level and in its area
                        // scheme. The search is repeated for every tagged segment.
                        var viewPlan = new FilteredElementCollector(_revitDataProvider.ActiveDocument).OfCategory(BuiltInCategory.OST_Views).WhereElementIsNotElementType()
                            .Where(x => x is ViewPlan).Cast<ViewPlan>()
                            .Where(x => x.ViewType == ViewType.AreaPlan).ToList().Where(x =>
                                   x.GenLevel.Id == area.LevelId && x.AreaScheme.UniqueId == area.AreaScheme.UniqueId).ToList();

                        foreach (var viewItem in viewPlan)
                        {
                            // A view-scoped collector returns only the area boundary lines owned
                            // by or visible in that view.
                            var modelLines = new FilteredElementCollector(_revitDataProvider.ActiveDocument, viewItem.Id).OfCategory(BuiltInCategory.OST_AreaSchemeLines).Cast<ModelCurve>().ToList();

                            foreach (var lineItem in modelLines)
                            {
                                Curve line = (lineItem.Location as LocationCurve).Curve;
                                SetComparisonResult result_intersect = seg.GetCurve().Intersect(line);
                                // Equal, Subset or Superset means the curves lie along each other,
                                // not merely cross, so that line is taken as the segment's source.
                                // The break leaves only the inner loop, so a match in a later view
                                // overwrites one found earlier.
                                if (result_intersect == SetComparisonResult.Equal || result_intersect == SetComparisonResult.Subset || result_intersect == SetComparisonResult.Superset)
                                {
                                    baseBound.Id = lineItem.UniqueId;
                                    break;
                                }
                            }
                        }
                    }

                    result.Add(baseBound);
                }
            }
            return result;
        }

        /// <summary>
        /// Counts the non-template area plans whose view-scoped collector includes the area.
        /// Returns 0 for no active document, a blank id, or an id that is not an Area. Each plan
        /// runs its own collector, so the cost grows with the number of area plans.
        /// </summary>
        public int GetNumberOfPlansContainingArea(string areaUniqueId)
        {
            int numberOfPlansContainingArea = 0;
            Document doc = _revitDataProvider.ActiveDocument;
            if (doc == null || string.IsNullOrWhiteSpace(areaUniqueId))
            {
                return 0;
            }

            if (!(doc.GetElement(areaUniqueId) is Area area)) { return 0; }

            List<ViewPlan> viewPlans = new FilteredElementCollector(doc).OfClass(typeof(ViewPlan)).Cast<ViewPlan>()
                .Where(vp => vp.ViewType == ViewType.AreaPlan && !vp.IsTemplate).ToList();

            foreach (ViewPlan viewPlan in viewPlans)
            {
                bool isAreaExists = new FilteredElementCollector(doc, viewPlan.Id)
                                                    .OfClass(typeof(Area))
                                                    .ToElementIds()
                                                    .Contains(area.Id);
                if (isAreaExists)
                {
                    numberOfPlansContainingArea++;
                }
            }
            return numberOfPlansContainingArea;
        }

        /// <summary>
        /// Maps the boundary curves the repository returns for every area except the given one.
        /// Arcs and straight lines each get their own boundary type, and any other curve kind, such
        /// as a spline, is dropped.
        /// </summary>
        public List<BaseAreaBoundaryLine> GetAreaBoundariesExcept(string areaId)
        {
            List<BaseAreaBoundaryLine> result = new List<BaseAreaBoundaryLine>();
            List<ModelCurve> curves = _revitElementRepository.GetAreaBoundariesExcept(areaId);
            foreach (var curve in curves)
            {
                Curve geometryCurve = curve.GeometryCurve;
                if (geometryCurve is Arc)
                {
                    ArcAreaBoundaryLine baseBound = LinesMapper.MapArc(curve);
                    result.Add(baseBound);
                }
                else if (geometryCurve is Line)
                {
                    DirectAreaBoundaryLine baseBound = LinesMapper.MapLine(curve);
                    result.Add(baseBound);
                }
            }
            return result;
        }

        /// <summary>
        /// Writes a fresh ProjectInfoDataDM holding only the active scheme id, under the same key
        /// GetProjectInfo reads.
        /// </summary>
        public async Task SaveProjectInfoData(string activeAreaSchemaId)
        {
            var pojectInfo = _revitElementRepository.GetProjectInfo();
            var data = new ProjectInfoDataDM();
            data.ActiveAreaSchemaId = activeAreaSchemaId;
            var transactionName = ResourceEmbeddedSrv.Instance.GetResource("#SaveProjectInfoDataTransactionText");
            await _internalDataRepository.SaveData(SD.NEW_SCHEMA_GUID, nameof(ProjectInfoDataDM), pojectInfo.UniqueId, data, transactionName);
        }

        /// <summary>
        /// Builds a new AreaSchemaDataDM carrying only muni type, scale, elevation base and
        /// relative level. Every other property in the object passed to SaveData keeps the type's
        /// own initial value.
        /// </summary>
        public async Task SaveMuniType(string selectedAreSchemaId, int scale, MUNI_TYPE muniType, ElevationBaseEnum selectedElevationBas, string relatveLevelId)
        {
            var data = new AreaSchemaDataDM();

            data.MuniType = muniType;
            data.Scale = scale;
            data.ElevationBase = selectedElevationBas;
            data.RelativeLevelId = relatveLevelId;
            var transactionName = ResourceEmbeddedSrv.Instance.GetResource("#TransactionDescriptionTest");
            await _internalDataRepository.SaveData<AreaSchemaDataDM>(SD.NEW_SCHEMA_GUID,
                                                                     nameof(AreaSchemaDataDM),
                                                                     selectedAreSchemaId,
                                                                     data,
                                                                     transactionName);
        }

        /// <summary>
        /// Saves the full scheme data object under the scheme id. GetAreaPlans calls this to
        /// persist projectData.
        /// </summary>
        public async Task SaveAreaSchemaData(string selectedAreSchemaId, AreaSchemaDataDM data)
        {
            var transactionName = ResourceEmbeddedSrv.Instance.GetResource("#TransactionDescriptionTest");
            await _internalDataRepository.SaveData(SD.NEW_SCHEMA_GUID,
                                                   nameof(AreaSchemaDataDM),
                                                   selectedAreSchemaId,
                                                   data,
                                                   transactionName);
        }

        /// <summary>
        /// Writes newName to the plan naming parameter, skipping null or empty names, then stores
        /// data under the type name that matches its runtime type. Data of any other runtime type
        /// is not stored; only the rename happens.
        /// </summary>
        public async Task SaveAreaPlanData(string newName, BaseAreaPlanDataDM data, string areaPlanId)
        {
            var transactionHelper = new TransactionHelper();
            if (!string.IsNullOrEmpty(newName))
            {
                await SetStringParameterValue(newName, SD.PARAMETER_FOR_NAMING_PLAN, areaPlanId).ConfigureAwait(false);
            }      

            var transactionName = ResourceEmbeddedSrv.Instance.GetResource("#SaveAreaPlanDataText");
            if (data is CommonAreaPlanDataDM commonData)
            {
                await _internalDataRepository.SaveData(SD.NEW_SCHEMA_GUID,
                                                       nameof(CommonAreaPlanDataDM),
                                                       areaPlanId,
                                                       commonData,
                                                       transactionName).ConfigureAwait(false);
            }
            else if (data is JerusalemAreaPlanDataDM jerusalemData)
            {
                await _internalDataRepository.SaveData(SD.NEW_SCHEMA_GUID,
                                                       nameof(JerusalemAreaPlanDataDM),
                                                       areaPlanId,
                                                       jerusalemData,
                                                       transactionName).ConfigureAwait(false);
            }
            else if (data is TelAvivAreaPlanDataDM teAvivData)
            {
                await _internalDataRepository.SaveData(SD.NEW_SCHEMA_GUID,
                                                       nameof(TelAvivAreaPlanDataDM),
                                                       areaPlanId,
                                                       teAvivData,
                                                       transactionName).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Sets the area type parameter first when isSetName is true, then stores the data by the
        /// area id under its runtime type name. Data of other runtime types is not stored.
        /// </summary>
        public async Task SaveAreaData(BaseAreaDataDM data, string areaId, bool isSetName)
        {
            var transactionHelper = new TransactionHelper();

            await SetTypeNameIfNotComon(isSetName, data, areaId);

            var transactionName = ResourceEmbeddedSrv.Instance.GetResource("#SaveAreaDataText");
            if (data is CommonAreaDataDM commonData)
            {
                await _internalDataRepository.SaveData(SD.NEW_SCHEMA_GUID,
                                                       nameof(CommonAreaDataDM),
                                                       areaId,
                                                       commonData,
                                                       transactionName).ConfigureAwait(false);
            }
            else if (data is JerusalemAreaDataDM jerusalemData)
            {
                await _internalDataRepository.SaveData(SD.NEW_SCHEMA_GUID,
                                                       nameof(JerusalemAreaDataDM),
                                                       areaId,
                                                       jerusalemData,
                                                       transactionName).ConfigureAwait(false);
            }
            else if (data is TelAvivAreaDataDM teAvivData)
            {
                await _internalDataRepository.SaveData(SD.NEW_SCHEMA_GUID,
                                                       nameof(TelAvivAreaDataDM),
                                                       areaId,
                                                       teAvivData,
                                                       transactionName).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Saves the areas one at a time: optional type parameter, then the number parameter from
        /// the model's Number, then the stored data. No transaction group wraps the loop.
        /// </summary>
        public async Task SaveAreasData(IList<BaseAreaBM> areas, bool isSetName)
        {
            var transactionHelper = new TransactionHelper();

            foreach (var item in areas)
            {
                var data = AreaMapper.ToData(item);
                var areaId = item.Id;

                await SetTypeNameIfNotComon(isSetName, data, areaId);

                await SetStringParameterValue(item.Number, SD.PARAMETER_AREA_NUMBER, areaId);

                var transactionName = ResourceEmbeddedSrv.Instance.GetResource("#SaveAreaDataText");
                if (data is CommonAreaDataDM commonData)
                {
                    await _internalDataRepository.SaveData(SD.NEW_SCHEMA_GUID,
                                                           nameof(CommonAreaDataDM),
                                                           areaId,
                                                           commonData,
                                                           transactionName).ConfigureAwait(false);
                }
                else if (data is JerusalemAreaDataDM jerusalemData)
                {
                    await _internalDataRepository.SaveData(SD.NEW_SCHEMA_GUID,
                                                           nameof(JerusalemAreaDataDM),
                                                           areaId,
                                                           jerusalemData,
                                                           transactionName).ConfigureAwait(false);
                }
                else if (data is TelAvivAreaDataDM teAvivData)
                {
                    await _internalDataRepository.SaveData(SD.NEW_SCHEMA_GUID,
                                                           nameof(TelAvivAreaDataDM),
                                                           areaId,
                                                           teAvivData,
                                                           transactionName).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Does nothing unless isSetName is true and GetNameTypeByMuniCode finds a non-default
        /// usage name.
        /// </summary>
        private async Task SetTypeNameIfNotComon(bool isSetName, BaseAreaDataDM data, string areaId)
        {
            if(isSetName)
            {
                var muniName = GetNameTypeByMuniCode(data);
                if(muniName != null)
                {
                    await SetStringParameterValue(muniName, SD.PARAMETER_AREA_TYPE, areaId);
                }
            }
        }

        /// <summary>
        /// Prefers the new usage type, then the previous one, and skips code 0 in both. New 0 with
        /// previous 15 gives the previous name; both 0 gives null. Both usage types must be
        /// non-null.
        /// </summary>
        private string GetNameTypeByMuniCode(BaseAreaDataDM data)
        {
            if (data.UsageTypeNew.Code != 0)
            {
                return data.UsageTypeNew.Name;
            }
            if (data.UsageTypePrev.Code != 0)
            {
                return data.UsageTypePrev.Name;
            }
            return null;
        }


        /// <summary>
        /// Loads the current muni codes for the type and lets the repository create the scheme with
        /// them. The returned Revit scheme is mapped without any stored data.
        /// </summary>
        public async Task<AreaSchemaBM> CreateNewAreaSchema(string name, string description, MUNI_TYPE muniType)
        {
            var transactionHelper = new TransactionHelper();
            var codes = (await _muniDataService.GetActualMuniData(muniType)).Codes;
            var schema = await _revitElementRepository.CreateNewAreaSchema(name, 
                                                                                muniType, 
                                                                                codes)
                .ConfigureAwait(false);
            return AreaSchemaMapper.ToBuisiness(schema);
        }

        /// <summary>
        /// Rejects a blank parameter name, and the BASE_POINT_ID id, with AAreaException before
        /// delegating. The value itself is passed on unchecked, including null or empty.
        /// </summary>
        public async Task SetStringParameterValue(string value, string parameterName, string id)
        {
            if (string.IsNullOrWhiteSpace(parameterName))
            {
                throw new AAreaException(ResourceEmbeddedSrv.Instance.GetResource("#ContextException_IncorrectParameterName"), null);
            }

            if (id == SD.BASE_POINT_ID)
            {
                throw new AAreaException(ResourceEmbeddedSrv.Instance.GetResource("#ConetxtException_BasePointOnActiveView"), null);
            }

            await _revitElementRepository.SetParameterValue(value, parameterName, id);
        }

        public async Task Delete(string id)
        {
            await _revitElementRepository.DeleteElement(id);
        }

        /// <summary>
        /// Duplicates the element and, when the copy is a ViewPlan, maps it and overlays the data
        /// stored under the copy's UniqueId, falling back to defaults. No building reconciliation
        /// or saving happens here. Returns null when the copy is not a ViewPlan or the type has no
        /// case.
        /// </summary>
        public async Task<BaseAreaPlanBM> Copy(string uniqId, MUNI_TYPE muniType)
        {
            if (!(await _revitElementRepository.CopyElement(uniqId) is ViewPlan newViewPlan))
            {
                return null;
            }

            var result = AreaPlanMapper.ToBuisiness(newViewPlan, muniType);

            // Elevation uses the same shared-frame formula as GetLevels.
            double viewPlanElevation = newViewPlan.GenLevel.ProjectElevation + GetProjectBasePointSharedElevation() - GetBasePointOriginElevation();
            result.Elevation = viewPlanElevation;

            switch (muniType)
            {

                case MUNI_TYPE.COMMON:
                    CommonAreaPlanDataDM commonData = _internalDataRepository.GetData<CommonAreaPlanDataDM>(SD.NEW_SCHEMA_GUID,
                        nameof(CommonAreaPlanDataDM),
                        newViewPlan.UniqueId);
                    if (commonData == null)
                    {
                        // These defaults mirror the plan readers but take nothing from scheme
                        // data, so BuildingNum keeps the data type's initial value.
                        commonData = new CommonAreaPlanDataDM()
                        {
                            IsUnderGround = result.Elevation - GetProjectBasePointSharedElevation() < 0,
                            BuildingId = string.Empty,
                        };
                    }
                    (result as CommonAreaPlanBM).BuildingNum = commonData.BuildingNum;
                    (result as CommonAreaPlanBM).IsUnderGround = commonData.IsUnderGround;
                    (result as CommonAreaPlanBM).ParentPlanId = commonData.ParentPlanId;
                    (result as CommonAreaPlanBM).VirtualPlanIds = commonData.VirtualPlanIds;
                    (result as CommonAreaPlanBM).BuildingId = commonData.BuildingId;
                    return result as CommonAreaPlanBM;
                case MUNI_TYPE.COMMON_2:
                    Common2AreaPlanDataDM common2Data = _internalDataRepository.GetData<Common2AreaPlanDataDM>(SD.NEW_SCHEMA_GUID,
                        nameof(Common2AreaPlanDataDM),
                        newViewPlan.UniqueId);
                    if (common2Data == null)
                    {
                        common2Data = new Common2AreaPlanDataDM()
                        {
                            IsUnderGround = result.Elevation - GetProjectBasePointSharedElevation() < 0,
                            BuildingId = string.Empty,
                        };
                    }
                    (result as Common2AreaPlanBM).BuildingNum = common2Data.BuildingNum;
                    (result as Common2AreaPlanBM).IsUnderGround = common2Data.IsUnderGround;
                    (result as Common2AreaPlanBM).ParentPlanId = common2Data.ParentPlanId;
                    (result as Common2AreaPlanBM).VirtualPlanIds = common2Data.VirtualPlanIds;
                    (result as Common2AreaPlanBM).BuildingId = common2Data.BuildingId;
                    return result as Common2AreaPlanBM;
                case MUNI_TYPE.JERUSALEM:
                    JerusalemAreaPlanDataDM jerusalemData = _internalDataRepository.GetData<JerusalemAreaPlanDataDM>(SD.NEW_SCHEMA_GUID,
                        nameof(JerusalemAreaPlanDataDM),
                        newViewPlan.UniqueId);
                    if (jerusalemData == null)
                    {
                        jerusalemData = new JerusalemAreaPlanDataDM()
                        {
                            IsUnderGround = result.Elevation - GetProjectBasePointSharedElevation() < 0,
                            BuildingId = string.Empty,
                        };
                    }
                    (result as JerusalemAreaPlanBM).FloorNum = jerusalemData.FloorNum;
                    (result as JerusalemAreaPlanBM).BuildingName = jerusalemData.BuildingName;
                    (result as JerusalemAreaPlanBM).IsUnderGround = jerusalemData.IsUnderGround;
                    (result as JerusalemAreaPlanBM).ParentPlanId = jerusalemData.ParentPlanId;
                    (result as JerusalemAreaPlanBM).VirtualPlanIds = jerusalemData.VirtualPlanIds;
                    (result as JerusalemAreaPlanBM).BuildingId = jerusalemData.BuildingId;
                    return result as JerusalemAreaPlanBM;
                case MUNI_TYPE.TEL_AVIV:
                    TelAvivAreaPlanDataDM telAvivData = _internalDataRepository.GetData<TelAvivAreaPlanDataDM>(SD.NEW_SCHEMA_GUID,
                        nameof(TelAvivAreaPlanDataDM),
                        newViewPlan.UniqueId);
                    if (telAvivData == null)
                    {
                        // Tel Aviv defaults set only an empty BuildingId; number, heights and
                        // coordinates keep their initial values.
                        telAvivData = new TelAvivAreaPlanDataDM()
                        {
                            BuildingId = string.Empty,
                        };
                    }
                    (result as TelAvivAreaPlanBM).BuildingNum = telAvivData.BuildingNum;
                    (result as TelAvivAreaPlanBM).Height = telAvivData.Height;
                    (result as TelAvivAreaPlanBM).HeightABS = telAvivData.HeightABS;
                    (result as TelAvivAreaPlanBM).CoordinateX = telAvivData.CoordinateX;
                    (result as TelAvivAreaPlanBM).CoordinateY = telAvivData.CoordinateY;
                    (result as TelAvivAreaPlanBM).ParentPlanId = telAvivData.ParentPlanId;
                    (result as TelAvivAreaPlanBM).VirtualPlanIds = telAvivData.VirtualPlanIds;
                    (result as TelAvivAreaPlanBM).BuildingId = telAvivData.BuildingId;
                    return result as TelAvivAreaPlanBM;
            }

            return null;
        }

        /// <summary>
        /// Exports each sheet to DXF and returns one result path: an index file built by the
        /// exporter when there are several sheets, otherwise the single sheet's file. Throws on a
        /// null list or no active document and returns an empty string for an empty list. Any
        /// exception is logged and rethrown.
        /// </summary>
        public async Task<string> ExportSheetToDxf(List<string> sheetIds, MUNI_TYPE muniType, string dwfxFolderPath, double elevationDelta, string projectName)
        {
            var outResult = string.Empty;
            if (sheetIds == null)
            {
                throw new ArgumentNullException(nameof(sheetIds));
            }

            if (sheetIds.Count == 0)
            {
                return outResult;
            }

            var document = _revitDataProvider.ActiveDocument
                ?? throw new InvalidOperationException(ResourceEmbeddedSrv.Instance.GetResource("#ContextException_ActiveDocumentIsNull"));

            // The shared base elevation is read once and passed, together with elevationDelta, to
            // every sheet export.
            double projectElevation = GetProjectBasePointSharedElevation();
            var exportedPaths = new List<string>(sheetIds.Count);

            try
            {
                // The handler is attached before the loop and detached in finally, so it answers
                // only dialogs raised during this export and never outlives the call.
                _revitDataProvider.OnDialogBoxShowing += DialogBoxShowingHandler;

                for (int i = 0; i < sheetIds.Count; i++)
                {
                    var sheetId = sheetIds[i];

                    // An id that is not a ViewSheet stops the whole export with an exception;
                    // sheets exported before it stay on disk.
                    if (!(document.GetElement(sheetId) is ViewSheet element))
                    {
                        throw new InvalidOperationException( ResourceEmbeddedSrv.Instance.GetResource("#ContextException_ElementWith") + sheetId + ResourceEmbeddedSrv.Instance.GetResource("#Context_NotViewSheet"));
                    }

                    // The target is the folder plus the sheet name plus .dxf. When that file
                    // already exists, its path is handed to the exporter; otherwise an empty
                    // string is passed.
                    var filePath = System.IO.Path.Combine(dwfxFolderPath, element.Name + ".dxf");
                    var dwfxFile = string.Empty;

                    if (System.IO.File.Exists(filePath))
                    {
                        dwfxFile = filePath;
                    }
                    // Sheets are numbered from 1 in list order, so the third id gets 3.
                    var outPath = await _exportDXFSrv.Export(muniType, element, i + 1, dwfxFile,  projectElevation,  elevationDelta);
                    exportedPaths.Add(outPath);
                }

				// The index is built from every exported path, in export order.
				if (sheetIds.Count > 1)
                {
                    outResult = _exportDXFSrv.ExportIndex(muniType, exportedPaths, projectName);
                }
                else
                {
                    outResult = exportedPaths.FirstOrDefault() ?? string.Empty;
                }
                return outResult;
            }
            catch (Exception ex)
            {
                LogSrv.Instance.Debug("#GenericEror" + ex.Message);
                // A bare throw rethrows the original exception with its stack trace intact.
                throw; 
            }
            finally
            {
                _revitDataProvider.OnDialogBoxShowing -= DialogBoxShowingHandler;
            }
        }

        /// <summary>
        /// Overrides every dialog raised while attached with result value 1, so the export does not
        /// wait for user input.
        /// </summary>
        private void DialogBoxShowingHandler(object sender, DialogBoxShowingEventArgs e)
        {
            e.OverrideResult(1);
        }

		public async Task<string> ExportSheetToDwfx(List<string> sheetIds)
		{
            return await _exportDWFXService.Export(sheetIds);		
        }

		/// <summary>
		/// Passes the scheme's stored default view template to the repository, or BASE_POINT_ID
		/// when nothing is stored, and returns the UniqueIds of the created plans.
		/// </summary>
		public async Task<List<string>> CreatePlans(string areaSchemaId,
                                                    List<string> levelIds,
                                                    bool isCreateColorSchema,
                                                    string buildingName = "")
        {
            var defaultPlanTemplate = SD.BASE_POINT_ID;
            var  data = _internalDataRepository.GetData<AreaSchemaDataDM>(SD.NEW_SCHEMA_GUID, nameof(AreaSchemaDataDM), areaSchemaId);
            if(data != null)
            {
                defaultPlanTemplate = data.DefaultViewTemplateId;
            }
            var areaPlans = await _revitElementRepository.CreatePlans(areaSchemaId,
                                                       levelIds,
                                                       defaultPlanTemplate,
                                                       isCreateColorSchema,
                                                       buildingName);

            return areaPlans.Select(x=> x.UniqueId).ToList();
        }

        /// <summary>
        /// Rebuilds existing area plans of the active document in the target scheme. For each
        /// source plan it creates a plan on the same level, copies the area boundary lines, places
        /// a new area at each old area's location and copies that area's stored data. All of this
        /// runs in one transaction group, and the ElementId text of each new plan is returned.
        /// </summary>
        public async Task<List<string>> CopyAreaPlanFromAnotherProjects(string areaSchemaId, List<string> planIds)
        {
            var result = new List<string>();     
            TransactionHelper transactionHelper = new TransactionHelper();
            var id = ResourceEmbeddedSrv.Instance.GetResource("#CopyPlanFromProjectTransaction");
            await transactionHelper.UsingTransactionGroupAsync(id,
                                                               async () =>
            {
                // Scheme data is read inside the group. Its MuniType decides which area data type
                // is copied, and when no scheme data exists no area data is copied.
                var data = _internalDataRepository.GetData<AreaSchemaDataDM>(SD.NEW_SCHEMA_GUID, nameof(AreaSchemaDataDM), areaSchemaId);
                string planViewTemplate = SD.BASE_POINT_ID;
                if(data != null)
                {
                    planViewTemplate = data.DefaultViewTemplateId;
                }

                foreach (string viewPlanId in planIds)
                {
                    // Ids that do not resolve to a ViewPlan in the active document are skipped, so
                    // source plans must already be in this document.
                    if (!(_revitDataProvider.ActiveDocument.GetElement(viewPlanId) is ViewPlan copyViewPlan))
                    {
                        continue;
                    }

                    // Ids of the area boundary lines are collected before the new plan exists, so
                    // lines created later are not included.
                    var newticket = new FilteredElementCollector(_revitDataProvider.ActiveDocument, copyViewPlan.Id)
                        .OfCategory(BuiltInCategory.OST_AreaSchemeLines)
                        .WhereElementIsNotElementType()
                        .ToElementIds().ToList();

                    var oldCommentedAreas = new FilteredElementCollector(_revitDataProvider.ActiveDocument, copyViewPlan.Id)
                        .OfCategory(BuiltInCategory.OST_Areas)
                        .WhereElementIsNotElementType()
                        .ToElementIds()
                        .ToList();

                    // The new plan uses the source plan's level and the scheme's default template.
                    ViewPlan newViewPlan = (await _revitElementRepository.CreatePlan(areaSchemaId, 
                                                                            copyViewPlan.GenLevel.UniqueId,
                                                                            planViewTemplate))
                        ;
                    if (newViewPlan == null) { continue; }

                    // This returns ElementId text, unlike CreatePlans, which returns UniqueIds.
                    result.Add(newViewPlan.Id.ToString());

                    // Boundary lines are copied before any area is placed, so each new area is
                    // placed inside the copied boundaries.
                    if (newticket.Count > 0) { await _revitElementRepository.CopyElementsOnView(copyViewPlan, newViewPlan, newticket); }

                    if (oldCommentedAreas.Count > 0)
                    {
                        foreach (var commnetedArea in oldCommentedAreas)
                        {
                            if (!(_revitDataProvider.ActiveDocument.GetElement(commnetedArea) is Area areaOnViewToCopy))
                            {
                                continue;
                            }

                            // The area's location point supplies X and Y as the UV placement on
                            // the new plan; Z is dropped.
                            var locPoint = areaOnViewToCopy.Location as LocationPoint;

                            XYZ locPointElementOnSheet = locPoint.Point;

                            UV uvElementOnSheet = new UV(locPointElementOnSheet.X, locPointElementOnSheet.Y);

                            Area areaHasBeenInserted = await _revitElementRepository.CreateArea(newViewPlan, uvElementOnSheet);

                            if (areaHasBeenInserted == null) { continue; }

                            // Stored data is read from the source area and saved under the new
                            // area's UniqueId, using the type chosen by the scheme's muni type. A
                            // source area with no stored data passes null on to SaveData.
                            if (data?.MuniType == MUNI_TYPE.COMMON_2)
                            {
                                Common2AreaDataDM areaData = _internalDataRepository.GetData<Common2AreaDataDM>(SD.NEW_SCHEMA_GUID,
                                                                                                           nameof(Common2AreaDataDM),
                                                                                                           areaOnViewToCopy.UniqueId);

                                await _internalDataRepository.SaveData(SD.NEW_SCHEMA_GUID,
                                                                      nameof(Common2AreaDataDM),
                                                                      areaHasBeenInserted.UniqueId,
                                                                      areaData,
                                                                      null);
                            }
                            else if (data?.MuniType == MUNI_TYPE.COMMON)
                            {
                                CommonAreaDataDM areaData = _internalDataRepository.GetData<CommonAreaDataDM>(SD.NEW_SCHEMA_GUID, 
                                                                                                         nameof(CommonAreaDataDM), 
                                                                                                         areaOnViewToCopy.UniqueId);

                                await _internalDataRepository.SaveData(SD.NEW_SCHEMA_GUID, 
                                                                       nameof(CommonAreaDataDM), 
                                                                       areaHasBeenInserted.UniqueId, 
                                                                       areaData,
                                                                       null);

                            }
                            else if (data?.MuniType == MUNI_TYPE.JERUSALEM)
                            {
                                JerusalemAreaDataDM areaData = _internalDataRepository.GetData<JerusalemAreaDataDM>(SD.NEW_SCHEMA_GUID, 
                                                                                                               nameof(JerusalemAreaDataDM), 
                                                                                                               areaOnViewToCopy.UniqueId);

                                await _internalDataRepository.SaveData(SD.NEW_SCHEMA_GUID, 
                                                                      nameof(JerusalemAreaDataDM), 
                                                                      areaHasBeenInserted.UniqueId, 
                                                                      areaData, 
                                                                      null);
                            }
                            else if (data?.MuniType == MUNI_TYPE.TEL_AVIV)
                            {
                                TelAvivAreaDataDM areaData = _internalDataRepository.GetData<TelAvivAreaDataDM>(SD.NEW_SCHEMA_GUID, 
                                                                                                           nameof(TelAvivAreaDataDM), 
                                                                                                           areaOnViewToCopy.UniqueId);

                                await _internalDataRepository.SaveData(SD.NEW_SCHEMA_GUID,
                                                                       nameof(TelAvivAreaDataDM), 
                                                                       areaHasBeenInserted.UniqueId, 
                                                                       areaData, 
                                                                       null);
                            }
                        }
                    }
                }
            });
            return result;
        }

        /// <summary>
        /// Delegates view preparation to the repository. RestoreViewsAfterExport is its counterpart
        /// for the same ids.
        /// </summary>
        public async Task PrepareViewsToExport(List<string> viewIds)
        {
            await _revitElementRepository.PrepareViewsToExport(viewIds);
        }

        /// <summary>
        /// Wraps the tagging in a transaction group so the tags are added as one grouped change.
        /// </summary>
        public async Task AddAreaTagsToAreas(string viewId, List<string> areaId)
        {
            TransactionHelper transactionHelper = new TransactionHelper();
            var id = ResourceEmbeddedSrv.Instance.GetResource("#AddAreaTagViewTransaction");
            await transactionHelper.UsingTransactionGroupAsync(id,
                                                               async () =>
            {
                await _revitElementRepository.AddAreaTagsToAreas(viewId, areaId);
            });
        }

        /// <summary>
        /// Finds every non-type element in the Lines category that has a non-blank string stored
        /// under WARNING_MARK_EXCEED, and deletes them inside one TransactionGroup. Assimilate
        /// merges the inner transactions into a single undo step. When nothing matches, it returns
        /// before any group starts.
        /// </summary>
        public async Task ClearWarningMarks()
        {
            List<string> marksToDelete = new List<string>();
            var doc = _revitDataProvider.ActiveDocument;

            IList<Element> allMarks = new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_Lines)
                .WhereElementIsNotElementType()
                .ToElements();


            var name = SD.WARNING_MARK_EXCEED;

            foreach (Element element in allMarks)
            {
                // Ids are collected first and deleted afterwards, so the element list is never
                // iterated while elements are being removed.
                string value = _internalDataRepository.GetString(SD.NEW_SCHEMA_GUID, name, element.UniqueId);
                if (string.IsNullOrWhiteSpace(value)) { continue; }

                marksToDelete.Add(element.UniqueId);
            }

            if (marksToDelete.Count == 0) { return; }

            using (TransactionGroup tg = new TransactionGroup(doc))
            {
                tg.Start(ResourceEmbeddedSrv.Instance.GetResource("0DeleteWarningTransactionTest"));

                foreach (var mark in marksToDelete)
                {
                    await _revitElementRepository.DeleteElement(mark);
                }

                tg.Assimilate();
            }
        }

        /// <summary>
        /// Returns a new list holding the same Line objects the repository returned.
        /// </summary>
        public List<Line> GetViewCropBoundaries(string viewId)
        {
            var cropsBoundaries = _revitElementRepository.GetViewCropBoundaries(viewId);
            var result = cropsBoundaries.Select(line => line).ToList();
            return result;
        }

        /// <summary>
        /// Returns the repository's viewport for the view id as is, with no mapping.
        /// </summary>
        public Viewport GetViewport(string viewId)
        {
            return _revitElementRepository.GetViewport(viewId);
        }

        /// <summary>
        /// Delegates to the repository to undo what PrepareViewsToExport changed for the same view
        /// ids.
        /// </summary>
        public async Task RestoreViewsAfterExport(List<string> viewIds)
        {
            await _revitElementRepository.RestoreViewsAfterExport(viewIds);
        }
    }
}

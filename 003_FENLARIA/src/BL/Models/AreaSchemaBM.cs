/*
 * Holds the settings of one area schema and turns them into municipality-specific output, with
 * MuniType choosing the branch in every method. Valid adds Jerusalem-only checks on lot area,
 * building height and scale when data validation is switched on. GetDataDict builds the key/value
 * parameters that GetDataText joins into one string. For Jerusalem, GetDataDict first calls
 * CalculateElevationDelta, which looks up a level or the project base point through the data
 * service and stores the result in ElevationDelta. GetActualBlockPath and the two symbol offset
 * methods pick a block name or fixed offsets per type, and throw for any type they do not list.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Microsoft.Extensions.DependencyInjection;
using MiniExcelLibs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using FENLARIA.BL.Validators;
using FENLARIA.DL;
using FENLARIA.DL.DataServices;
using FENLARIA.DL.LocalStorageServices;
using FENLARIA.Exceptions;
using FENLARIA.PL.Models;
using FENLARIA.SL;
using FENLARIA.Utils;
#nullable disable
namespace FENLARIA.BL.Models
{
    public class AreaSchemaBM : BaseBM
    {
        public MUNI_TYPE MuniType { get; set; }

        public int Scale { get; set; }
        public string ProjectName { get; set; }
        public int LotArea { get; set; }
        public bool AssignBuildingNumber { get; set; } = false;
        public string BuildingNumber { get; set; }
        public int BuildingHeght { get; set; }
        public int CoordX { get; set; }
        public int CoordY { get; set; }

        public List<BuildingBM> Buildings { get; set; }
        public List<BaseAreaPlanBM> Floors { get; set; }

        public List<SheetBM> Sheets { get; set; }
        public string Description { get; set; }
        public ElevationBaseEnum ElevationBase { get; set; }
        /// <summary>
        /// Used only when ElevationBase is RELATIVE; an id that matches no level makes the delta 0.
        /// </summary>
        public string RelativeLevelId { get; set; }
        public string DefaultViewTemplateId { get; set; }
        /// <summary>
        /// Holds the last value computed by CalculateElevationDelta, so it stays 0 until that
        /// method runs or the property is set.
        /// </summary>
        public double ElevationDelta { get; set; } = 0;

        public Dictionary<string, string> SheetSet;



        /// <summary>
        /// Validate the instance data
        /// </summary>
        /// <returns>List of errors</returns>
        public override List<Exception> Valid(BaseValidationData validationData = null)
        {
            List<Exception> result = base.Valid();
            // Both switches must be on for the checks below; First throws if the configuration has
            // no DATA_VALIDATION entry.
            if (!ApplicationSettings.BehavioursSettings.IsEnableAllValidations ||
                ApplicationSettings.BehavioursSettings.
                ValidationConfiguration.First(x => x.Option == DL.Models.VALIDATION_OPTION.DATA_VALIDATION).IsChecked == false)
            {
                return result;
            }
            switch (MuniType)
            {
                case MUNI_TYPE.JERUSALEM:
                    // Each failed check turns the manager's current error text into a separate
                    // AAreaException, so all three failures can be reported together.
                    if (!ValidationManager.Instance.Validate<AreaProjLotAreaValidation>(LotArea))
                    {
                        result.Add(new AAreaException(ValidationManager.Instance.GetErrorContent()));
                    }

                    if (!ValidationManager.Instance.Validate<AreaProjBuildingHeightValidationRules>(BuildingHeght))
                    {
                        result.Add(new AAreaException(ValidationManager.Instance.GetErrorContent()));
                    }

                    if (!ValidationManager.Instance.Validate<AreaProjScaleValidationRule>(Scale))
                    {
                        result.Add(new AAreaException(ValidationManager.Instance.GetErrorContent()));
                    }
                    break;

                // COMMON and TEL_AVIV, like any unlisted type, add nothing beyond the base errors.
                case MUNI_TYPE.COMMON:
                    break;

                case MUNI_TYPE.TEL_AVIV:
                    break;
            }

            return result;
        }
        /// <summary>
        /// Writes the resolved offset into ElevationDelta and returns it; an ElevationBase value
        /// not handled below leaves the previous value untouched.
        /// </summary>
        public double CalculateElevationDelta()
        {
            IDataService dataService = HostApp.GetSrv<IDataService>();
            switch (ElevationBase)
            {
                case ElevationBaseEnum.RELATIVE:
                    // Reloads all levels on each call and matches by id, so a level with Elevation
                    // 12.5 gives a delta of 12.5.
                    LevelBM levelEl = dataService.GetLevels().FirstOrDefault(a => a.Id == RelativeLevelId);
                    ElevationDelta = levelEl != null ? levelEl.Elevation : 0;
                    break;

                case ElevationBaseEnum.PROJECT:
                    // Get project's base point vertical offset from shared coordinates
                    ElevationDelta = dataService.GetProjectBasePointSharedElevation();
                    break;

                case ElevationBaseEnum.ABSOLUTE:
                    ElevationDelta = 0;
                    break;
            }

            return ElevationDelta;
        }
        /// <summary>
        /// The number argument only fills the single level key for COMMON, COMMON_2 and TEL_AVIV.
        /// Jerusalem ignores it and emits seven project keys, and any other type yields an empty
        /// dictionary.
        /// </summary>
        public Dictionary<string, string> GetDataDict(double number)
        {
            Dictionary<string, string> dataDict = new Dictionary<string, string>();
            if (MuniType == MUNI_TYPE.COMMON)
            {
                dataDict["level"] = number.ToString();
            }
            else if (MuniType == MUNI_TYPE.COMMON_2)
            {
                dataDict["level"] = number.ToString();
            }
            else if (MuniType == MUNI_TYPE.TEL_AVIV)
            {
                dataDict["level"] = number.ToString();
            }
            else if (MuniType == MUNI_TYPE.JERUSALEM)
            {
                double offset = CalculateElevationDelta();
                dataDict["ProjName"] = ProjectName ?? string.Empty;
                dataDict["BldH"] = BuildingHeght.ToString() ?? string.Empty;
                dataDict["CoordX"] = CoordX.ToString() ?? string.Empty;
                dataDict["CoordY"] = CoordY.ToString() ?? string.Empty;
                // The offset is converted from feet and rounded to a whole number, so a converted
                // 106.68 is written as 107.
                dataDict["Elevs"] = UnitsConverter.FeetsToCentimeters(offset).ToString("F0");
                dataDict["EzorArea"] = LotArea.ToString() ?? string.Empty;
                dataDict["Scale"] = Scale.ToString() ?? string.Empty;
            }
            return dataDict;
        }
        public string GetDataText(double number)
        {
            Dictionary<string, string> dataDict = GetDataDict(number);
            // Each pair becomes key, value separator, value, and the pairs are joined with the
            // parameter separator; a single COMMON entry gives level, VALUE_SEPARATOR, 3.
            return string.Join(SD.PARAMETER_SEPARATOR, dataDict.Select(kvp => kvp.Key + SD.VALUE_SEPARATOR + kvp.Value));
        }
        /// <summary>
        /// COMMON, COMMON_2 and TEL_AVIV share the common block name while Jerusalem has its own.
        /// The path comes from the municipality data service, and any other type throws.
        /// </summary>
        public virtual async Task<string> GetActualBlockPath()
        {
            IMuniDataService localDataService = HostApp.GetSrv<IMuniDataService>();
            string path = string.Empty;
            switch (MuniType)
            {
                case MUNI_TYPE.COMMON:
                    path = await localDataService.GetActualMuniBlockPath(SD.COMMON_PROJECT_BLOCK_NAME);
                    break;

                case MUNI_TYPE.COMMON_2:
                    path = await localDataService.GetActualMuniBlockPath(SD.COMMON_PROJECT_BLOCK_NAME);
                    break;

                case MUNI_TYPE.JERUSALEM:
                    path = await localDataService.GetActualMuniBlockPath(SD.JERUSALEM_PROJECT_BLOCK_NAME);
                    break;

                case MUNI_TYPE.TEL_AVIV:
                    path = await localDataService.GetActualMuniBlockPath(SD.COMMON_PROJECT_BLOCK_NAME);
                    break;

                default:
                    throw new Exception($"Please implement GetActualBlockPath for {MuniType}");
            }
            return path;
        }
        /// <summary>
        /// The offset depends on whether export uses blocks. COMMON and COMMON_2 give 10 without
        /// blocks and 5 with them, Jerusalem and Tel Aviv give 10 either way, and other types
        /// throw.
        /// </summary>
        public virtual double GetSymbolOffsetX()
        {
            IApplicationSettingsService settings = HostApp.GetSrv<IApplicationSettingsService>();
            if (MuniType == MUNI_TYPE.COMMON)
            {
                return settings.ApplicationSettings.ExportSettings.IsUseBlocks == false ? 10 : 5;
            }
            else if (MuniType == MUNI_TYPE.COMMON_2)
            {
                return settings.ApplicationSettings.ExportSettings.IsUseBlocks == false ? 10 : 5;
            }
            else if (MuniType == MUNI_TYPE.JERUSALEM)
            {
                return settings.ApplicationSettings.ExportSettings.IsUseBlocks == false ? 10 : 10;
            }
            else if (MuniType == MUNI_TYPE.TEL_AVIV)
            {
                return settings.ApplicationSettings.ExportSettings.IsUseBlocks == false ? 10 : 10;
            }
            else
            {
                throw new Exception($"Please implement GetActualBlockPath for {MuniType}");
            }
        }
        /// <summary>
        /// Without blocks, COMMON, COMMON_2 and TEL_AVIV give 30 and Jerusalem gives 230. With
        /// blocks, COMMON and COMMON_2 drop to 5 while the other two keep their values, and other
        /// types throw.
        /// </summary>
        public virtual double GetSymbolOffsetY()
        {
            IApplicationSettingsService settings = HostApp.GetSrv<IApplicationSettingsService>();
            if (MuniType == MUNI_TYPE.COMMON)
            {
                return settings.ApplicationSettings.ExportSettings.IsUseBlocks == false ? 30 : 5;
            }
            else if (MuniType == MUNI_TYPE.COMMON_2)
            {
                return settings.ApplicationSettings.ExportSettings.IsUseBlocks == false ? 30 : 5;
            }
            else if (MuniType == MUNI_TYPE.JERUSALEM)
            {
                return settings.ApplicationSettings.ExportSettings.IsUseBlocks == false ? 230 : 230;
            }
            else if (MuniType == MUNI_TYPE.TEL_AVIV)
            {
                return settings.ApplicationSettings.ExportSettings.IsUseBlocks == false ? 30 : 30;
            }
            else
            {
                throw new Exception($"Please implement GetActualBlockPath for {MuniType}");
            }
        }
    }
}

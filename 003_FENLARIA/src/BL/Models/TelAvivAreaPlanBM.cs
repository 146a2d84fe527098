/*
 * Extends the base area-plan model with a building number, height, absolute height and integer X/Y
 * coordinates, and feeds these into validation and export. Valid starts from the base errors and,
 * when validation is enabled, adds rule checks on the building number and floor name. GetDataDict
 * builds on the base dictionary, adds these fields and a floor sub-table of elevations and names,
 * and appends entries for linked virtual plans fetched from the data service. The block path and
 * symbol offsets come from the muni data and application settings services.
 */
using Autodesk.Revit.DB;

using Microsoft.Extensions.DependencyInjection;

using Newtonsoft.Json;

using NLog;

using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading.Tasks;

using FENLARIA.BL.Validators;
using FENLARIA.DL;
using FENLARIA.DL.DataServices;
using FENLARIA.DL.LocalStorageServices;
using FENLARIA.DL.Models;
using FENLARIA.Exceptions;
using FENLARIA.PL.Models;
using FENLARIA.SL;
using FENLARIA.Utils;



namespace FENLARIA.BL.Models
{
    public class TelAvivAreaPlanBM : BaseAreaPlanBM
    {
        private string _buildingNum;
        private double _height;
        private double _heightABS;
        private int _coordinate_X;
        private int _coordinate_Y;

        public string BuildingNum
        {
            get { return _buildingNum; }
            set { _buildingNum = value; }
        }

        public double Height
        {
            get { return _height; }
            set { _height = value; }
        }

        public double HeightABS
        {
            get { return _heightABS; }
            set { _heightABS = value; }
        }

        public int CoordinateX
        {
            get { return _coordinate_X; }
            set { _coordinate_X = value; }
        }

        public int CoordinateY
        {
            get { return _coordinate_Y; }
            set { _coordinate_Y = value; }
        }



        public override List<Exception> Valid(BaseValidationData? validationData = null)
        {
            List<Exception> exs = base.Valid();

            // With the master validation switch off, only the errors from the base model are
            // returned.
            if (!ApplicationSettings.BehavioursSettings.IsEnableAllValidations)
                return exs;

            #region data validation
            // First throws if the configuration has no DATA_VALIDATION entry; the flag is read
            // once and gates both checks below.
            bool isDataValidationSettingChecked = ApplicationSettings.BehavioursSettings.ValidationConfiguration.First(x => x.Option == VALIDATION_OPTION.DATA_VALIDATION).IsChecked;
            // The error text is read from the shared ValidationManager right after the failing
            // call, so each added exception carries that check's message.
            if (isDataValidationSettingChecked && !ValidationManager.Instance.Validate<AreaProjBuildingNumberValidationRules>(BuildingNum))
                exs.Add(new AAreaException(ValidationManager.Instance.GetErrorContent()));


            if (isDataValidationSettingChecked && !ValidationManager.Instance.Validate<SafeNameValidation>(FloorName))
                exs.Add(new AAreaException(ValidationManager.Instance.GetErrorContent()));

            #endregion

            return exs;
        }

        public override async Task<Dictionary<string, string>> GetDataDict(double elevationDelta)
        {
            IDataService dataService = HostApp.GetSrv<IDataService>();


            Dictionary<string, string> result = await base.GetDataDict(elevationDelta);

            result[nameof(SD.BUILDING_NUM)] = BuildingNum ?? string.Empty;
            result[nameof(SD.HEIGHT)] = Height.ToString() ?? string.Empty;
            result[nameof(SD.HEIGHT_ABS)] = HeightABS.ToString() ?? string.Empty;
            result[nameof(SD.COORDINATE_X)] = CoordinateX.ToString() ?? string.Empty;
            result[nameof(SD.COORDINATE_Y)] = CoordinateY.ToString() ?? string.Empty;
            // Elevation is shifted by elevationDelta before the feet-to-meters conversion; for
            // example, 32.8 ft with a delta of 0 gives about 10 m, formatted with the elevation
            // format.
            result[nameof(SD.SUBTABLE_ELEVATION)] = UnitsConverter.FeetsToMeters(Elevation - elevationDelta).ToString(SD.NUMBER_TEXT_FORMATTER_FOR_ELEVATION);
            result[nameof(SD.SUBTABLE_FLOOR_NAME)] = Name;

            // With no virtual plans, the data service is not called and the sub-table holds only
            // this plan's own elevation and name.
            if (VirtualPlanIds.Count > 0)
            {
                List<BaseAreaPlanBM> areaPlans = await dataService.GetAreaPlans(ProjectId, MUNI_TYPE.TEL_AVIV);

                // The result keeps the order of VirtualPlanIds, and ids that match no fetched plan
                // are dropped.
                var currPlans = VirtualPlanIds.Select(x => areaPlans.FirstOrDefault(y => y.Id == x)).Where(x => x != null).ToList();

                List<string> Name = currPlans.Select(x => x.Name).ToList();
                List<string> Elevations = currPlans.Select(x => UnitsConverter.FeetsToMeters(x.Elevation - elevationDelta).ToString(SD.NUMBER_TEXT_FORMATTER_FOR_ELEVATION)).ToList();
                // This plan's own value comes first, then each virtual plan's value, all joined by
                // SPLIT_MESSAGE. Elevations and names are built from the same list, so entries at
                // the same position belong to the same plan.
                result[nameof(SD.SUBTABLE_ELEVATION)] = result[nameof(SD.SUBTABLE_ELEVATION)] + SD.SPLIT_MESSAGE + string.Join(SD.SPLIT_MESSAGE, Elevations);
                result[nameof(SD.SUBTABLE_FLOOR_NAME)] = result[nameof(SD.SUBTABLE_FLOOR_NAME)] + SD.SPLIT_MESSAGE + string.Join(SD.SPLIT_MESSAGE, Name);
            }

            return result;
        }

        public override async Task<string> GetActualBlockPath()
        {
            return await HostApp.GetSrv<IMuniDataService>().GetActualMuniBlockPath(SD.TELAVIV_FLOOR_BLOCK_NAME);
        }

        public override double GetSymbolOffsetX()
        {
            // The X offset is 230 when blocks are used and 870 when they are not. The Y offset
            // below is 60 with blocks and 230 without.
            return HostApp.GetSrv<IApplicationSettingsService>().ApplicationSettings.ExportSettings.IsUseBlocks ? 230 : 870;
        }

        public override double GetSymbolOffsetY()
        {
            return !HostApp.GetSrv<IApplicationSettingsService>().ApplicationSettings.ExportSettings.IsUseBlocks ? 230 : 60;
        }
    }
}

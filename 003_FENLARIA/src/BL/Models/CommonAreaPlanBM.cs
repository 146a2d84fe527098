/*
 * Adds a building number and an underground flag to the base area plan for the common municipality
 * type. Valid adds data checks on top of the base result. GetDataDict fills the export keys and
 * lists linked virtual plans in the elevation and room-name entries. The remaining overrides pick
 * the common floor block and the symbol offsets from the export settings.
 */
using MiniExcelLibs;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using FENLARIA.BL.Validators;
using FENLARIA.DL.Models;
using FENLARIA.Utils;
using FENLARIA.DL.DataServices;
using FENLARIA.DL.LocalStorageServices;
using FENLARIA.PL.Models;
using FENLARIA.SL;
using FENLARIA.Exceptions;

namespace FENLARIA.BL.Models;

public class CommonAreaPlanBM : BaseAreaPlanBM
{
    public string BuildingNum { get; set; }

    public bool IsUnderGround { get; set; }

    /// <summary>
    /// Starts from the base list and returns it unchanged when all validations are off. Otherwise
    /// each failed data check appends one AAreaException with the manager's error content, so every
    /// failure is reported. First throws if the configuration has no DATA_VALIDATION entry.
    /// </summary>
    public override List<Exception> Valid(BaseValidationData validationData = null)
    {
        var exceptions = base.Valid();

        if (!ApplicationSettings.BehavioursSettings.IsEnableAllValidations)
            return exceptions;

        var isDataEnable = ApplicationSettings.BehavioursSettings.ValidationConfiguration
            .First(x => x.Option == VALIDATION_OPTION.DATA_VALIDATION).IsChecked;
        if (isDataEnable)
        {
            if (!ValidationManager.Instance.Validate<AreaProjBuildingNumberValidationRules>(BuildingNum))
                exceptions.Add(new AAreaException(ValidationManager.Instance.GetErrorContent()));

            if (!ValidationManager.Instance.Validate<SafeNameValidation>(FloorName))
                exceptions.Add(new AAreaException(ValidationManager.Instance.GetErrorContent()));
        }
        return exceptions;
    }

    public override async Task<Dictionary<string, string>> GetDataDict(double elevationDelta)
    {
        var dataService = HostApp.GetSrv<IDataService>();
        var data = await base.GetDataDict(elevationDelta);
        data[SD.BUILDING_NUM] = BuildingNum ?? string.Empty;
        data[SD.ELEVATION] = UnitsConverter.FeetsToMeters(Elevation - elevationDelta).ToString("F2");
        data[SD.ROOM_NAME] = Name;
        data[SD.IS_UNDERGROUND] = IsUnderGround ? "1" : "0";

        // Virtual plans are looked up among all common plans of the project, and ids with no match
        // are dropped. The rest keep VirtualPlanIds order and go on their own lines after the main
        // value: "1.20" with virtual elevations "4.20" and "7.20" becomes "1.20", NEW_LINE,
        // "4.20", NEW_LINE, "7.20".
        if (VirtualPlanIds.Count > 0)
        {
            var areaPlans = await dataService.GetAreaPlans(ProjectId, MUNI_TYPE.COMMON, null, false);
            var vPlans = VirtualPlanIds.Select(x => areaPlans.FirstOrDefault(y => y.Id == x)).Where(x => x != null).ToList();
            var names = vPlans.Select(x => x.Name).ToList();
            var elevations = vPlans.Select(x => UnitsConverter.FeetsToMeters(x.Elevation - elevationDelta).ToString("F2")).ToList();

            data[SD.ELEVATION] = data[SD.ELEVATION] + SD.NEW_LINE + string.Join(SD.NEW_LINE, elevations);
            data[SD.ROOM_NAME] = data[SD.ROOM_NAME] + SD.NEW_LINE + string.Join(SD.NEW_LINE, names);
        }

        return data;
    }

    public override async Task<string> GetActualBlockPath()
    {
        var service = HostApp.GetSrv<IMuniDataService>();
        return await service.GetActualMuniBlockPath(SD.COMMON_FLOOR_BLOCK_NAME);
    }

    public override double GetSymbolOffsetX()
    {
        return HostApp.GetSrv<IApplicationSettingsService>().ApplicationSettings.ExportSettings.IsUseBlocks ? 5 : 10;
    }

    public override double GetSymbolOffsetY()
    {
        return HostApp.GetSrv<IApplicationSettingsService>().ApplicationSettings.ExportSettings.IsUseBlocks ? 5 : 40;
    }
}

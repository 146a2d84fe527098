/*
 * Jerusalem variant of the area plan model, carrying a floor number, a building name and an
 * underground flag. Valid adds building-name and floor-name checks to the base result. GetDataDict
 * writes these fields plus the elevation in meters and lists linked virtual plans line by line.
 * The other overrides pick the Jerusalem floor block and the symbol offsets.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FENLARIA.BL.Validators;
using FENLARIA.DL.DataServices;
using FENLARIA.DL.LocalStorageServices;
using FENLARIA.DL.Models;
using FENLARIA.PL.Models;
using FENLARIA.SL;
using FENLARIA.Utils;
using System.Collections.Generic;
using FENLARIA.Exceptions;

namespace FENLARIA.BL.Models;

public class JerusalemAreaPlanBM : BaseAreaPlanBM
{
    public string FloorNum { get; set; }

    public bool IsUnderGround { get; set; }

    public string BuildingName { get; set; }

    /// <summary>
    /// Uses the same gating as the other plan types: nothing is added when all validations are
    /// disabled or the data option is unchecked, and each failed rule adds its own exception.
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
            if (!ValidationManager.Instance.Validate<AreaPlanBuildingNameValidationRules>(BuildingName))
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
        data[SD.FLOOR_NUM] = FloorNum ?? string.Empty;
        // Elevation is made relative by subtracting elevationDelta before conversion. It is then
        // formatted with two decimals in the current culture, so 3.456 becomes "3.46".
        data[SD.ELEVATION] = UnitsConverter.FeetsToMeters(Elevation - elevationDelta).ToString("F2");
        data[SD.ROOM_NAME] = Name;
        data[SD.BUILDING_NAME] = BuildingName ?? string.Empty;
        // Jerusalem encodes the flag as "2" for underground and "1" otherwise, unlike the "1"/"0"
        // of the common and Tababuli plans.
        data[SD.IS_UNDERGROUND] = IsUnderGround ? "2" : "1";

        // If every virtual id is missing from the fetched plans, the join yields an empty string
        // and both entries end with a bare NEW_LINE.
        if (VirtualPlanIds.Count > 0)
        {
            var areaPlans =
                await dataService.GetAreaPlans(ProjectId, MUNI_TYPE.JERUSALEM, null, false);
            var vPlans = VirtualPlanIds.Select(x => areaPlans.FirstOrDefault(y => y.Id == x)).Where(x => x != null)
                .ToList();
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
        return await service.GetActualMuniBlockPath(SD.JERUSALEM_FLOOR_BLOCK_NAME);
    }

    public override double GetSymbolOffsetX()
    {
        return HostApp.GetSrv<IApplicationSettingsService>().ApplicationSettings.ExportSettings.IsUseBlocks ? 25 : 140;
    }

    public override double GetSymbolOffsetY()
    {
        // Both branches give 180, so only the X offset depends on IsUseBlocks.
        return HostApp.GetSrv<IApplicationSettingsService>().ApplicationSettings.ExportSettings.IsUseBlocks ? 180 : 180;
    }
}

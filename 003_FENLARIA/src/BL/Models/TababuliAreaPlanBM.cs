/*
 * Tababuli variant of the area plan model, holding a building number, a development name and
 * number, and an underground flag. The three string properties are set through the base
 * SetProperty, while IsUnderGround is a plain auto-property. Valid checks those strings instead of
 * the floor name. GetDataDict maps the development values onto the real-building-number and
 * building-name keys, then lists linked virtual plans below the main elevation and name.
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

public class TababuliAreaPlanBM : BaseAreaPlanBM
{
    private string _buildingNum;
    public string BuildingNum
    {
        get => _buildingNum;
        set { SetProperty(ref _buildingNum, value); }
    }

    private string _developmentName;
    public string DevelopmentName
    {
        get => _developmentName;
        set { SetProperty(ref _developmentName, value); }
    }

    private string _developmentNum;
    public string DevelopmentNum
    {
        get => _developmentNum;
        set { SetProperty(ref _developmentNum, value); }
    }

    public bool IsUnderGround { get; set; }

    /// <summary>
    /// Unlike the other plan types, FloorName is not checked here. DevelopmentNum reuses the
    /// building-number rules and DevelopmentName the building-name rules, and each failure adds one
    /// exception.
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
            if (!ValidationManager.Instance.Validate<AreaPlanBuildingNameValidationRules>(DevelopmentName))
                exceptions.Add(new AAreaException(ValidationManager.Instance.GetErrorContent()));
            if (!ValidationManager.Instance.Validate<AreaProjBuildingNumberValidationRules>(DevelopmentNum))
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
        // Name is coalesced to an empty string, so the room-name entry is never null, whether or
        // not virtual plans follow.
        data[SD.ROOM_NAME] = Name ?? string.Empty;
        data[SD.IS_UNDERGROUND] = IsUnderGround ? "1" : "0";
        // The development number is written under the real-building-number key and the development
        // name under the building-name key, next to the plain building number above.
        data[SD.BUILDING_NUM_REAL] = DevelopmentNum ?? string.Empty;
        data[SD.BUILDING_NAME] = DevelopmentName ?? string.Empty;
        if (VirtualPlanIds.Count > 0)
        {
            // Only Tababuli plans of this project are searched, so a virtual id pointing to a plan
            // of another type is dropped without notice.
            var areaPlans =
                await dataService.GetAreaPlans(ProjectId, MUNI_TYPE.TABABULI, null, false);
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
        return await service.GetActualMuniBlockPath(SD.TABABULI_FLOOR_BLOCK_NAME);
    }

    /// <summary>
    /// Offsets match the Jerusalem plan: 25 or 140 on X depending on IsUseBlocks, and 180 on Y
    /// either way.
    /// </summary>
    public override double GetSymbolOffsetX()
    {
        return HostApp.GetSrv<IApplicationSettingsService>().ApplicationSettings.ExportSettings.IsUseBlocks ? 25 : 140;
    }

    public override double GetSymbolOffsetY()
    {
        return HostApp.GetSrv<IApplicationSettingsService>().ApplicationSettings.ExportSettings.IsUseBlocks ? 180 : 180;
    }
}

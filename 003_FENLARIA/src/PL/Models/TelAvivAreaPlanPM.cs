/*
 * Wraps Tel Aviv plan data and exposes its building id as the building.
 */
namespace FENLARIA.PL.Models;

public class TelAvivAreaPlanPM : BaseAreaPlanPM {
    private TelAvivAreaPlanDataPM _data;

    /// <summary>
    /// Empty string if Data or BuildingId is null.
    /// </summary>
    public override string? Building => Data?.BuildingId ?? string.Empty;

    public TelAvivAreaPlanDataPM Data
    {
        get => _data;
        set
        {
            SetProperty(ref _data, value, nameof(Data));
            OnPropertyChanged(nameof(Data));
        }
    }
}

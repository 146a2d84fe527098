/*
 * Base plan-data model holding a nullable building id with change notification.
 */
namespace FENLARIA.PL.Models;

using CommunityToolkit.Mvvm.ComponentModel;

public class BaseAreaPlanDataPM : ObservableObject
{
    private string? _buildingId;

    public string? BuildingId
    {
        get => _buildingId;
        set
        {
            SetProperty(ref _buildingId, value, nameof(BuildingId));
            // Raised even when SetProperty found the value unchanged.
            OnPropertyChanged(nameof(BuildingId));
        }
    }
}

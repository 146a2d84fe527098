/*
 * Extends the base building id with floor number, underground flag and building name, all
 * observable properties whose setters notify listeners on every assignment, even an unchanged one.
 */
namespace FENLARIA.PL.Models;

public class JerusalemAreaPlanDataPM : BaseAreaPlanDataPM
{
    /// <summary>
    /// Stored as a string; no numeric check is made.
    /// </summary>
    private string? _floorNum;

    private bool _isUnderGround;

    private string? _buildingName;

    public string? FloorNum
    {
        get => _floorNum;
        set
        {
            SetProperty(ref _floorNum, value, nameof(FloorNum));
            OnPropertyChanged(nameof(FloorNum));
        }
    }

    public bool IsUnderGround
    {
        get => _isUnderGround;
        set
        {
            SetProperty(ref _isUnderGround, value, nameof(IsUnderGround));
            OnPropertyChanged(nameof(IsUnderGround));
        }
    }

    public string? BuildingName
    {
        get => _buildingName;
        set
        {
            SetProperty(ref _buildingName, value, nameof(BuildingName));
            OnPropertyChanged(nameof(BuildingName));
        }
    }
}

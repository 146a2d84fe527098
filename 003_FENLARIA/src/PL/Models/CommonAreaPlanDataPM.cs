/*
 * Adds a building number and an underground flag to the base building id, each notifying listeners
 * on every assignment, including assignments of an equal value.
 */
namespace FENLARIA.PL.Models;

public class CommonAreaPlanDataPM : BaseAreaPlanDataPM
{
    public string? _buildingNum;

    private bool _isUnderGround;

    public string? BuildingNum
    {
        get => _buildingNum;
        set
        {
            SetProperty(ref _buildingNum, value, nameof(BuildingNum));
            OnPropertyChanged(nameof(BuildingNum));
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
}

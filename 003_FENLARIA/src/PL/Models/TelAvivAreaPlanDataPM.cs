/*
 * Extends the base building id with a building number, two heights and integer X/Y coordinates,
 * each an observable property whose setter notifies listeners on every assignment, including
 * repeats of the current value.
 */
namespace FENLARIA.PL.Models;

public class TelAvivAreaPlanDataPM : BaseAreaPlanDataPM
{
    public string? _buildingNum;

    private double _height;
    
    /// <summary>
    /// Kept separately from Height; neither is derived from the other here.
    /// </summary>
    private double _heightABS;
    
    /// <summary>
    /// Integers, unlike the double heights; fractional values must be converted before assignment.
    /// </summary>
    private int _coordinateX;
    
    private int _coordinateY;

    public string? BuildingNum
    {
        get => _buildingNum;
        set
        {
            SetProperty(ref _buildingNum, value, nameof(BuildingNum));
            OnPropertyChanged(nameof(BuildingNum));
        }
    }

    public double Height
    {
        get => _height;
        set
        {
            SetProperty(ref _height, value, nameof(Height));
            OnPropertyChanged(nameof(Height));
        }
    }

    public double HeightABS
    {
        get => _heightABS;
        set
        {
            SetProperty(ref _heightABS, value, nameof(HeightABS));
            OnPropertyChanged(nameof(HeightABS));
        }
    }

    public int CoordinateX
    {
        get => _coordinateX;
        set
        {
            SetProperty(ref _coordinateX, value, nameof(CoordinateX));
            OnPropertyChanged(nameof(CoordinateX));
        }
    }

    public int CoordinateY
    {
        get => _coordinateY;
        set
        {
            SetProperty(ref _coordinateY, value, nameof(CoordinateY));
            OnPropertyChanged(nameof(CoordinateY));
        }
    }
}

using System.ComponentModel;

namespace FENLARIA.BL.AutoBoundary
{
    /// <summary>
    /// There is only one member, so the default value is WALL_CENTER.
    /// </summary>
    public enum LocationLineOption
    {
        [Description("Wall Center")]
        WALL_CENTER,
    }
}

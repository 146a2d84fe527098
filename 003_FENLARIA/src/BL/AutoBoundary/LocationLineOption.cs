using System.ComponentModel;

namespace FENLARIA.BL.AutoBoundary
{
    /// <summary>
    /// WALL_CENTER comes first, so it is the default value.
    /// </summary>
    public enum LocationLineOption
    {
        [Description("Wall Center")]
        WALL_CENTER,
        [Description("External by Full")]
        ExternalByFull,
    }
}

namespace FENLARIA.PL.Models
{
    /// <summary>
    /// Status images of the area table: one for a verified area, one for an area with errors.
    /// </summary>
    public static class Consts
    {
        public const string IMAGE_LINK_GOOD = "pack://application:,,,/FENLARIA;component/Images/AppImages/status_good.png";
        public const string IMAGE_LINK = "pack://application:,,,/FENLARIA;component/Images/AppImages/status_error.png";
    }
}

/*
 * Keeps three shared icon sizes in static fields, readable and writable from anywhere through
 * public properties.
 */
namespace FENLARIA.PL.Pages
{
    public static class Settings
    {
        public static int IconSize
        {
            get => Settings._iconSize;
            set => Settings._iconSize = value;
        }

        public static int IconSizeSmall
        {
            get => _iconSizeSmall;
            set => _iconSizeSmall = value;
        }

        public static int IconSizeLarge
        {
            get => _iconSizeLarge;
            set => _iconSizeLarge = value;
        }

        /// <summary>
        /// Defaults 16, 12 and 20 hold until a setter runs; setters accept any int, zero or
        /// negative, unchecked.
        /// </summary>
        private static int _iconSize = 16;
        private static int _iconSizeSmall = 12;
        private static int _iconSizeLarge = 20;
    }
}

/*
 * Reports license state: HasLicense returns true exactly when Protection.GetLicense returns true,
 * otherwise false.
 */
namespace FENLARIA
{
    internal class Protect
    {
        public static string Code = @"j34g2aa";
        internal static bool HasLicense()
        {
            bool lics = true;
            if (!Protection.GetLicense())
                lics = false;
            else
                lics = true;
            return lics;
        }
    }
}

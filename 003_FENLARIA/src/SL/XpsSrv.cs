/*
 * Declares an empty class with no members or behavior.
 */
namespace FENLARIA.SL
{
    public class XpsSrv
    {
    }
}

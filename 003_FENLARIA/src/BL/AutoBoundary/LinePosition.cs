/*
 * Marks a line as external or internal; EXTERNAL is first, so it is the default value.
 */
namespace FENLARIA.BL.AutoBoundary
{
    public enum LinePosition
    {
        EXTERNAL,
        INTERNAL
    }
}

/*
 * Two boundary kinds, cut and projection, with explicit numeric values 0 and 1.
 */
namespace FENLARIA.BL.AutoBoundary
{
    public enum BoundaryType
    {
        CUT = 0,
        PROJECTION = 1
    }
}

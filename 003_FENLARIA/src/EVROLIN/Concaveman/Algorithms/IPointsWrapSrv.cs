/*
 * Takes a list of points and returns the points that form their boundary.
 */
using System.Collections.Generic;

namespace EVROLIN.Concaveman.Algorithms
{
    public interface IPointsWrapSrv
    {
        List<Point> GetBoundary(List<Point> points);
    }
}

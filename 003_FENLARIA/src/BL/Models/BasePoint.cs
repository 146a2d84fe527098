using System;

namespace FENLARIA.BL.Models;

public class BasePoint
{
    public double X { get; set; }
    public double Y { get; set; }

    public BasePoint(double x, double y)
    {
        X = x;
        Y = y;
    }

    public override int GetHashCode()
    {
        // Equality uses a tolerance, so points that compare equal must all share one hash code.
        return 0;
    }

    /// <summary>
    /// Coordinates are equal within a tolerance of 0.02 on each axis, e.g. (1.00, 2.00) equals
    /// (1.015, 1.99) but not (1.02, 2.00).
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj is BasePoint other)
        {
            var isXEqual = Math.Abs(X - other.X) < 0.02;
            var isYEqual = Math.Abs(Y - other.Y) < 0.02;
            return isXEqual && isYEqual;
        }
        else
            return false;
    }

    public bool IsOnLine(BaseAreaBoundaryLine line)
    {
        if (line == null) throw new ArgumentNullException(nameof(line));

        // Check if the line endpoints match our point
        if (line.StartPoint.Equals(this) || line.EndPoint.Equals(this))
        {
            return true;
        }

        // This is reached only when neither endpoint matches within 0.02. Line types other than
        // direct and arc return false.
        if (line is DirectAreaBoundaryLine directLine)
        {
            return IsOnDirectLine(directLine);
        }
        else if (line is ArcAreaBoundaryLine arcLine)
        {
            return IsOnArcLine(arcLine);
        }

        return false;
    }

    private bool IsOnDirectLine(DirectAreaBoundaryLine line)
    {
        var start = line.StartPoint;
        var end = line.EndPoint;

        // Vector from start to end
        double dx = end.X - start.X;
        double dy = end.Y - start.Y;

        // Cross product to check if point is on the same line
        double cross = (Y - start.Y) * dx - (X - start.X) * dy;
        const double epsilon = 0.02;

        // The cross value is the segment length times the perpendicular offset, so the limit
        // applies to that product. On a 10-unit segment, an offset of 0.001 gives 0.01 and passes.
        if (Math.Abs(cross) > epsilon)
        {
            return false;
        }

        // Check if point is within line segment bounds
        double dot = (X - start.X) * dx + (Y - start.Y) * dy;
        double squaredLength = dx * dx + dy * dy;

        // A dot product from 0 to the squared length places the projection between start and end,
        // inclusive.
        if (dot < 0 || dot > squaredLength)
        {
            return false;
        }

        return true;
    }

    private bool IsOnArcLine(ArcAreaBoundaryLine line)
    {
        const double epsilon = 0.02;

        // Center of the arc
        var center = line.PointOnArc;

        // Radius calculation
        double dxRadius = line.StartPoint.X - center.X;
        double dyRadius = line.StartPoint.Y - center.Y;
        // The radius comes from the start point alone.
        double radius = Math.Sqrt(dxRadius * dxRadius + dyRadius * dyRadius);

        // Distance from the point to the center
        double dxPoint = X - center.X;
        double dyPoint = Y - center.Y;
        double distanceToCenter = Math.Sqrt(dxPoint * dxPoint + dyPoint * dyPoint);

        // Check if the point is on the circle defined by the arc
        if (Math.Abs(distanceToCenter - radius) > epsilon)
        {
            return false;
        }

        // Normalize an angles to the range [0, 2π)
        static double NormalizeAngle(double angle)
            => (angle % (2 * Math.PI) + 2 * Math.PI) % (2 * Math.PI);

        // Angles run counter-clockwise from start to end. When start exceeds end the range wraps
        // through 0, e.g. start 5.5 and end 0.5 accept 6.0 and 0.2 but reject 3.0.
        static bool IsAngleBetween(double angle, double start, double end)
        {
            if (start <= end)
                return angle >= start && angle <= end;
            return angle >= start || angle <= end;
        }

        // Calculate the angle of the point relative to the center
        double pointAngle = NormalizeAngle(Math.Atan2(dyPoint, dxPoint));

        // Calculate the angles for the start and end points of the arc
        double startAngle = NormalizeAngle(Math.Atan2(line.StartPoint.Y - center.Y, line.StartPoint.X - center.X));
        double endAngle = NormalizeAngle(Math.Atan2(line.EndPoint.Y - center.Y, line.EndPoint.X - center.X));

        // Check if the point angle adheres to the arc range
        if (IsAngleBetween(pointAngle, startAngle, endAngle))
        {
            return true;
        }

        return false;
    }
}

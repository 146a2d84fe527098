using System;
using FENLARIA.SL;

namespace FENLARIA.BL.AutoBoundary
{
    public static class PointExtensions
    {
        /// <summary>Direction angle from <paramref name="origin"/> to <paramref name="point"/>, in (-π, π].</summary>
        public static double GetAngleRadians(Point2D origin, Point2D point) => Math.Atan2(point.Y - origin.Y, point.X - origin.X);
    }
}

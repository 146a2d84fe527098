/*
 * Geometry helpers for BaseLine collections: sampling points along lines, point-on-segment tests
 * with a fixed 0.01 tolerance, finding endpoints no other line touches, dropping overlapping
 * duplicates, and splitting arcs that sweep more than half a turn. Arcs are described by a start,
 * an end and an on-arc point. Their sweep comes from the atan2 angles of those points about the
 * circle centre, wrapped by Normalize2PI, Sweep, NormPi and OnArc. IsDuplicate builds on IsOnLine
 * and GetFreePoints on IsOnLineInsert. RemoveDuplicates edits its list in place, while the other
 * methods return new lists.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;
using FENLARIA.SL;

namespace FENLARIA.BL.AutoBoundary
{
    public static partial class LineExtensions
    {
        /// <summary>
        /// Full turn in radians; every angle wrap below adds or subtracts whole multiples of this
        /// value.
        /// </summary>
        private const double TwoPI = 6.283185307179586;

        /// <summary>
        /// 根据线段生成点位数组
        /// </summary>
        /// <param name="lines"></param>
        /// <param name="minDistance"></param>
        /// <returns></returns>
        public static List<Point2D> GetPoints(this List<BaseLine> lines, double minDistance)
        {
            // Walks the lines in order, adding one endpoint per line followed by the points
            // LineHelpers.GetPointsBetween returns for it. Null or empty input returns an empty
            // list after a warning.
            var logger = LogSrv.Instance;
            logger.Debug(D("SpTcvJR5JKxDqGie1h5Kp+Ba/1C2zTDzn+c0kt6k3zQbE9K5KNZkQTAQwOuq9BvqQ3y6qODr9VpxHxVfwzwW3NdQ==") + (lines?.Count ?? 0) + D("MuXjDMGgborUjC/SnoFdV9VWnx//6ofZv/Y9185sz7pqN+9oVk7yPhyy5FoEBbvx6lVx2ENRXX9hYtdz") + minDistance.ToString(D("TWeRsKnhTCqngzUM9jDBew=="), CultureInfo.InvariantCulture));

            if (lines == null || lines.Count == 0)
            {
                LogSrv.Instance.Warn(D("Zd1dJEhKZR11RGjsxvwP7adBclaAX8RyBD509Ki0eJKsN1MvJPVhJibFhp+pdAKOB5PN4KD9f5uI/faSbkR/eiLWrtBF8z7NYFO6ybc2B40="));
                return [];
            }

            var points = new List<Point2D>();

            foreach (var line in lines)
            {
                // A null line or null endpoint is skipped with a warning instead of failing the
                // whole call.
                if (line == null || line.StartPoint == null || line.EndPoint == null)
                {
                    LogSrv.Instance.Warn(D("HVDfxYqq57+5TXWmPXdeWuEF2xkSuOVnxLNdKDu6RQby8p88GK0ajNKePrLTUmNfDYhoGP0XNlWfmPmkqWbv0JC/rQGocXCHJtkvqrrvsuE="));
                    continue;
                }

                // Only the two endpoints and minDistance are passed, so an arc's on-arc point
                // plays no part in the sampled points.
                var pts = LineHelpers.GetPointsBetween(line.StartPoint, line.EndPoint, minDistance);

                // 先添加起点，再逐步添加排序后的点
                // 检查起点是否已存在，避免添加首位重复点位
                var pt1 = line.StartPoint;
                var pt2 = line.EndPoint;
                // The start is added unless an equal point is already in the list; in that case
                // the end is added instead. For example, after (0,0)-(1,0), a line (0,0)-(0,1)
                // contributes (0,1). Each check scans the whole list, so cost grows with the
                // square of the point count.
                if (points.Any(p => p.IsEqualTo(pt1)))
                {
                    points.Add(pt2);
                }
                else
                {
                    points.Add(pt1);
                }

                // The intermediate points follow whichever endpoint was chosen, with no duplicate
                // check of their own.
                points.AddRange(pts);
            }
            logger.Debug(D("OVkSVQl1KjpVa2yKpC1GLZpv96INIXl0zdKN78/BUgQG9aFFXKPNHZP5SvrUhel3mWf3cUM7LmGSSt81Cw==") + points.Count);

            return points;
        }

        /// <summary>
        /// 判断某一点是否在线上
        /// </summary>
        public static bool IsOnLine(this Point2D point, BaseLine line)
        {
            if (point == null || line?.StartPoint == null || line.EndPoint == null)
                return false;

            var p1 = line.StartPoint;
            var p2 = line.EndPoint;
            double minDistance = 0.01; // 设置阈值为0.01（单位：米）

            // This is the cross product divided by the segment length, which is the perpendicular
            // distance. It is compared against the 0.01 m limit.
            double distance = Math.Abs((point.Y - p1.Y) * (p2.X - p1.X) - (point.X - p1.X) * (p2.Y - p1.Y))
                / Math.Sqrt((p2.X - p1.X) * (p2.X - p1.X) + (p2.Y - p1.Y) * (p2.Y - p1.Y));
            if (distance > minDistance)
                return false;

            // The dot product of start→point with start→end is the projection scaled by the
            // segment length. So the 0.01 slack at either end is in squared-length units, not
            // metres. For (0,0)-(10,0), squaredLength is 100: (10.0005,0) gives 100.005 and
            // passes, while (10.005,0) gives 100.05 and fails. The real slack here is 0.01/10 =
            // 0.001 m.
            double innerProduct = (point.X - p1.X) * (p2.X - p1.X) + (point.Y - p1.Y) * (p2.Y - p1.Y);
            if (innerProduct < -minDistance)
                return false;

            double squaredLength = (p2.X - p1.X) * (p2.X - p1.X) + (p2.Y - p1.Y) * (p2.Y - p1.Y);
            if (innerProduct > squaredLength + minDistance) // 检查点是否超出线段的端点
                return false;

            return true;
        }
        /// <summary>
        /// 判断点是否位于线段上，同时判断线段端点是否重复
        /// </summary>
        /// <param name="point"></param>
        /// <param name="line"></param>
        /// <returns></returns>
        public static bool IsOnLineInsert(this Point2D point, BaseLine line)
        {
            if (point == null || line == null || line.StartPoint == null || line.EndPoint == null) return false;

            // Rejecting points equal to either endpoint is the only difference from IsOnLine. A
            // true result therefore means the point touches the segment's interior within the same
            // 0.01 tolerances.
            if (point.IsEqualTo(line.StartPoint) || point.IsEqualTo(line.EndPoint)) return false;

            var p1 = line.StartPoint;
            var p2 = line.EndPoint;
            double minDistance = 0.01;

            double distance = Math.Abs((point.Y - p1.Y) * (p2.X - p1.X) - (point.X - p1.X) * (p2.Y - p1.Y))
                / Math.Sqrt((p2.X - p1.X) * (p2.X - p1.X) + (p2.Y - p1.Y) * (p2.Y - p1.Y));
            if (distance > minDistance)
                return false;

            double innerProduct = (point.X - p1.X) * (p2.X - p1.X) + (point.Y - p1.Y) * (p2.Y - p1.Y);
            if (innerProduct < -minDistance)
                return false;

            double squaredLength = (p2.X - p1.X) * (p2.X - p1.X) + (p2.Y - p1.Y) * (p2.Y - p1.Y);
            if (innerProduct > squaredLength + minDistance) // 检查点是否超出线段的端点
                return false;

            return true;
        }

        /// <summary>
        /// 获取线的两个端点中是否存在自由点，并返回其点
        /// </summary>
        /// <param name="line"></param>
        /// <param name="lines"></param>
        /// <returns></returns>
        public static List<Point2D> GetFreePoints(this BaseLine line, List<BaseLine> lines)
        {
            // Returns zero, one or two points, start before end: the endpoints of line that no
            // other line in lines touches. A null line or list logs a warning and returns the
            // empty list. A null endpoint throws InvalidOperationException.
            var result = new List<Point2D>();
            if (line == null)
            {
                LogSrv.Instance.Warn(D("TqVebbfmAWHnCkDvVezHBnnTwU/Cc4u2fIstVyV7dBalMHQ+bUI31/aozq5mmG7FXj25M6F2I9r2scII64RDamtvuuUqL34D7wk="));
                return result;
            }
            if (lines == null)
            {
                LogSrv.Instance.Warn(D("Zd1cPIV4OSu+Xk+TD2JM4X76WAgOd/zmv7v66BxOnQuveO3D49BhHGrs2U0hUxXD39oEJEfqtbR07ZCLadFwFI4xyvk3VtGgrDk=") + line.ElementId + D("asqubjfILTlGrTcVY7w/5w=="));
                return result;
            }

            var point1 = line.StartPoint ?? throw new InvalidOperationException(D("2SaCV1uaU9h08BCbokEC9d1MkOGZODnu42/xMDwSEGOyrKx7OIDD3iN+1tx9OjZTrzo2wHfxj1jWuM1aHc7RXTH9oyUWLNt0/xM=") + line.ElementId + D("eT1Nl9Cgv0WcMo+8b1zlvg=="));
            var point2 = line.EndPoint ?? throw new InvalidOperationException(D("2SaCV1uaU9h08BCbokEC9d1MkOGZODnu42/xMDwSEGOyrKx7OIDD3iN+1tx9OjZTrzo2wHfxj1jWuM1aHc7RXTH9oyUWLNt0/xM=") + line.ElementId + D("7XIR3f8nyouwkkXEGmt2Yw=="));

            // 统计当前线的端点是否和其他线段的端点或中间点重合
            int count1 = 0, count2 = 0;

            // The line itself is skipped by reference, so a distinct object with equal coordinates
            // still counts as touching. Every other line's body is tested as the straight segment
            // between its endpoints, arcs included, because IsOnLineInsert reads only StartPoint
            // and EndPoint.
            foreach (var otherLine in lines)
            {
                if (ReferenceEquals(otherLine, line)) continue;

                // 判断当前线的端点是否有与其他线端点或位于其他线上的情况
                if (point1.IsEqualTo(otherLine.StartPoint)
                    || point1.IsEqualTo(otherLine.EndPoint)
                    || point1.IsOnLineInsert(otherLine))
                {
                    count1++;
                }
                if (point2.IsEqualTo(otherLine.StartPoint)
                    || point2.IsEqualTo(otherLine.EndPoint)
                    || point2.IsOnLineInsert(otherLine))
                {
                    count2++;
                }
            }

            if (count1 == 0) result.Add(point1);
            if (count2 == 0) result.Add(point2);

            if (result.Count > 0)
            {
                var logger = LogSrv.Instance;
                logger.Debug(D("L/0JuAZXUBPfiqPxd/lnVH2YdNbYNH5InPB0msPgdDno9vL9VXsikqwG6zma1IAqY/0QXZYBumVWYE+BWq1PUjA==") + result.Count + D("aIxrfr3lCj83EebueUMokB/Agg6OP3gXlsd8hMfBaII=") + (line.ElementId ?? D("QETC8L8MAhKnW+WCtr0lpg==")) + D("asqubjfILTlGrTcVY7w/5w==") );
            }

            return result;
        }


        /// <summary>
        /// 批量去重
        /// </summary>
        /// <param name="lines"></param>
        /// <returns></returns>
        public static void RemoveDuplicates(this List<BaseLine> lines)
        {
            // Null lists and lists with fewer than two lines are left untouched.
            if (lines == null || lines.Count < 2)
            {
                LogSrv.Instance.Debug(D("EZXT0ZV1qjxkK0AioMKp3R+gAruQQZqgu4ZCcxlN23Q="));
                return;
            }

            int initialCount = lines.Count;
            // Lines are marked by reference in a set and removed once after the scan. This keeps
            // indexes stable during the loops and lets already-marked lines be skipped.
            var toRemove = new HashSet<BaseLine>();

            for (int i = 0; i < lines.Count; i++)
            {
                if (toRemove.Contains(lines[i])) continue; // 已标记为删除的线段跳过重复检查
                for (int j = i + 1; j < lines.Count; j++)
                {
                    if (toRemove.Contains(lines[j])) continue; // 已标记为删除的线段跳过重复检查
                    // For straight lines, IsDuplicate asks whether the first lies on the second,
                    // so both orders are checked to catch either line containing the other. For
                    // example, (0,0)-(2,0) and (0,0)-(5,0) match only as IsDuplicate(short, long).
                    if (IsDuplicate(lines[i], lines[j]) || IsDuplicate(lines[j], lines[i]))
                    {
                        var lengthA = lines[i].Length;
                        var lengthB = lines[j].Length;

                        // 保留较长的线
                        if (lengthA + 0.01 < lengthB)
                        {
                            // When lines[i] is shorter by more than 0.01 it is marked, and the
                            // inner loop stops because lines[i] needs no further comparison. For
                            // example, lengths 2 and 5 drop the line of length 2.
                            toRemove.Add(lines[i]); // 保留0.01米内较长的线
                            break;
                        }
                        else if (lengthB + 0.01 < lengthA)
                        {
                            // Here lines[i] is kept and the scan goes on to mark more of its
                            // duplicates. Lengths within 0.01 of each other, such as 5.000 and
                            // 5.005, fall to the branch below.
                            toRemove.Add(lines[j]); // 保留0.01米内较长的线
                        }
                        else
                        {
                            toRemove.Add(lines[j]); // 长度相同则删除后者
                        }
                    }
                }
            }

            // 删除标记为重复的线段
            lines.RemoveAll(toRemove.Contains);

            // 输出去重结果
            int removedCount = initialCount - lines.Count;
            var logger = LogSrv.Instance;
            logger.Debug(D("X7SHn5/D01S0sicu8uOgKtXfl1iKNaU6tVfcYcnC4squcqaJ9nY+BSECaUBAcclWCXdWInqqFQ8QdZ8lx5q0cXK8m+76CDE=") + removedCount + D("wRx9XkUlp2JEl7nJbqRj8acp4ozUKEn6N7ZZaxTZ100=") + lines.Count + D("8yoU4n82DjJdKf6efUuFvQ=="));
        }

        /// <summary>
        /// 判断两条线是否相同
        /// </summary>
        /// <param name="line1"></param>
        /// <param name="line2"></param>
        /// <returns></returns>
        public static bool IsDuplicate(this BaseLine line1, BaseLine line2)
        {
            // Two straight lines match when both endpoints of line1 lie within IsOnLine's
            // tolerances of line2, in either direction, so line1 may be a shorter piece of line2.
            // Mixed types, or types other than DirectLine and ArcLine, give false.
            if (line1 is DirectLine l1 && line2 is DirectLine l2)
            {
                if (l1.StartPoint.IsOnLine(l2) && l1.EndPoint.IsOnLine(l2)) return true;
            }
            else if (line1 is ArcLine a1 && line2 is ArcLine a2)
            {
                if ((a1.StartPoint.IsEqualTo(a2.StartPoint) && a1.EndPoint.IsEqualTo(a2.EndPoint)
                    || a1.StartPoint.IsEqualTo(a2.EndPoint) && a1.EndPoint.IsEqualTo(a2.StartPoint)))
                {
                    // Arcs need equal endpoints, in either order, plus equal on-arc points. Two
                    // arcs over the same ends with different on-arc points therefore never match.
                    if (a1.OnArcPoint.IsEqualTo(a2.OnArcPoint)) return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 拆分钝圆弧为两个劣弧（包括钝弧和重合起点结束点的弧）
        /// </summary>
        /// <param name="arc">要拆分的圆弧</param>
        /// <returns>拆分后的圆弧列表（如果是劣弧则返回原圆弧）</returns>
        public static List<ArcLine> SplitIfLargeArc(this ArcLine arc, double tolAngle = 1e-12)
        {
            // A null arc logs a warning and yields an empty list.
            if (arc == null)
            {
                LogSrv.Instance.Warn(D("WDmC/pyAJb8gRGsk9ze1+0x+G988jWsadkNLLDuSRdo="));
                return new List<ArcLine>();
            }

            // 记录原弧线信息
            LogSrv.Instance.Debug(D("NQRWSkdMo55IEtmIaL4zns2w5RTHxBWOBQlW1eETAk62UWT5hDqU3/IXXoiGXKMGeWJLjXLcZ6/B6OpNVzYmOl6vkR6o10BBOMIoa0nJwag=") + (arc.ElementId ?? D("QETC8L8MAhKnW+WCtr0lpg==")) + D("KhPd/hpJcAxHXG+Hak1NG+9jJSwOY8MrNEi13PP9kn8AuVKR6HJulbeXOOhd5I60") + tolAngle.ToString(D("TWeRsKnhTCqngzUM9jDBew=="), CultureInfo.InvariantCulture)); 

            // 获取圆心和半径
            var center = arc.GetCircleCenter();
            // The split points are rebuilt from this centre and radius, while the original start
            // and end are reused unchanged.
            double radius = arc.GetRadius();
            
            // 计算起点、终点和中间点的角度（统一到 [0, 2π)）
            double a0 = Normalize2PI(Math.Atan2(arc.StartPoint.Y - center.Y, arc.StartPoint.X - center.X));
            double a1 = Normalize2PI(Math.Atan2(arc.EndPoint.Y - center.Y, arc.EndPoint.X - center.X));
            double am = Normalize2PI(Math.Atan2(arc.OnArcPoint.Y - center.Y, arc.OnArcPoint.X - center.X));
            
            // 统一计算差值和方向
            double sweepCcw = Sweep(a0, a1);  // 逆时针扫过范围 [0, 2π)

            // 选择弧段方向：如果中点在逆时针路径上，用逆时针差；否则用顺时针差
            double deltaSigned = Sweep(a0, am) <= sweepCcw + 1e-12
                                ? sweepCcw                // 在：中点位于逆时针弧上 ⇒ 用逆时针扫角
                                : -(TwoPI - sweepCcw);    // 不在：中点在另一侧 ⇒ 用顺时针扫角

            // The sweep sign follows the on-arc point. Take start 0, end π/2 and on-arc point π:
            // sweepCcw is π/2, but the on-arc point lies beyond it, so deltaSigned = -(2π - π/2) =
            // -3π/2. When start and end coincide, sweepCcw is 0 and any other on-arc point gives
            // -2π, a full clockwise circle.
            double sweepAbs = Math.Abs(deltaSigned);  // 弧的绝对扫过角度

            // tolAngle keeps a half circle in one piece despite rounding; sweeps up to π +
            // tolAngle return the original arc.
            if (sweepAbs <= Math.PI + tolAngle)
            {
                // 这是劣弧或半圆弧，无需拆分
                LogSrv.Instance.Debug(D("ma7sNBS5227TeS2i5iDMYv9Z6tOQCjIqIqK6On7GRCfuop9549xGCGQh8+d/l1lVltgKGj/ri4d8iXfzBhyxdg==") + sweepAbs.ToString(D("TWeRsKnhTCqngzUM9jDBew=="), CultureInfo.InvariantCulture));
                return [arc]; // 保留原始弧，无需拆分
            }
            else  // 这是钝弧或重合起点结束点的弧
            {
                // 计算分割点 - 使用角度平均分配，确保两段弧的角度都不大于PI
                
                double am1 = a0 + deltaSigned / 2;  // 中间点
                // am1 halves the sweep and becomes the shared split point; am2 and am3 are quarter
                // points used as the on-arc points of the two halves. Continuing the example,
                // -3π/2 gives am1 = 5π/4, am2 = 13π/8 and am3 = 7π/8 after wrapping. Each half
                // then sweeps 3π/4.
                double am2 = a0 + deltaSigned / 4;  // 第一段的中点
                double am3 = a0 + (deltaSigned * 3) / 4;  // 第二段的中点
                
                // 规范化角度到[0, TwoPI)
                am1 = Normalize2PI(am1);
                am2 = Normalize2PI(am2);
                am3 = Normalize2PI(am3);

                // 计算分割点坐标
                var am1Point = PointOnCircleAtAngle(center, radius, am1);
                var am2Point = PointOnCircleAtAngle(center, radius, am2);
                var am3Point = PointOnCircleAtAngle(center, radius, am3);
                
                // 创建两段新的弧
                var arc1 = new ArcLine(arc.ElementId + D("/wRZ9ioA1yht4tCmzT86t4QE+Z0gJq10OvisO0V7NRI="), arc.StartPoint, am1Point, am2Point, arc.Offset);
                // arc2 starts where arc1 ends, so the halves join at am1Point. Both copy Offset
                // and extend the original ElementId.
                var arc2 = new ArcLine(arc.ElementId + D("7kaobbvhnOGwV7sIKaR3N4QE+Z0gJq10OvisO0V7NRI="), am1Point, arc.EndPoint, am3Point, arc.Offset);
                
                LogSrv.Instance.Debug(D("mLuYlz0Flo4UPcus0AV6BF1Uob9ju+ZZOyovX25ud05t1f1c209rDU+5SAseX/JIR4N4HqI02FD2BvkAM0t2lA==") + (arc.ElementId ?? D("QETC8L8MAhKnW+WCtr0lpg==")) + D("ud9dSHhbTu2VUdaYJ6r3vmxgdq3jA2kMMg7/TXmNmFU="));
                
                return [arc1, arc2];
            }
        }

        /// <summary>
        /// 计算圆弧的扫描角度（弧度）
        /// </summary>
        /// <param name="arc">要计算的圆弧</param>
        /// <returns>圆弧扫描角度（弧度），始终返回正值</returns>
        public static double ArcSweep(this ArcLine arc)
        {
            // 获取圆心
            var center = arc.GetCircleCenter();
            
            // 计算起点、终点和中间点的角度
            double a0 = Math.Atan2(arc.StartPoint.Y - center.Y, arc.StartPoint.X - center.X);
            // Gives the absolute sweep in radians by the same rule as SplitIfLargeArc, using
            // NormPi and OnArc. The signed start-to-end span is kept when the on-arc point lies on
            // the counter-clockwise path; otherwise it is replaced by its clockwise complement.
            double a1 = Math.Atan2(arc.EndPoint.Y - center.Y, arc.EndPoint.X - center.X);
            double am = Math.Atan2(arc.OnArcPoint.Y - center.Y, arc.OnArcPoint.X - center.X);
            
            // 计算起始角和终止角的范围内的弧度
            double deltaSigned = NormPi(a1 - a0); // (-π, π]

            // 如果中间点不在a0->a1的逆时针弧上，则是顺时针弧
            if (!OnArc(a0, a1, am))
            {
                // For example, with start 0, end π/2 and on-arc point π, deltaSigned is π/2 and
                // OnArc is false. It becomes π/2 - 2π, and the result is 3π/2. Equal start and end
                // with the on-arc point elsewhere give a full 2π.
                if (deltaSigned > 0) deltaSigned -= TwoPI;
                else if (deltaSigned == 0) deltaSigned = -TwoPI; // 完整圆：选顺时针
            }
            else if (deltaSigned < 0) deltaSigned += TwoPI;
            return Math.Abs(deltaSigned); // 扫越角度绝对值
        }

        /// <summary>
        /// 将角度规范化到 [0, 2π)
        /// </summary>
        internal static double Normalize2PI(double angle)
        {
            while (angle < 0) angle += TwoPI;
            while (angle >= TwoPI) angle -= TwoPI;
            // Whole turns are added or removed one at a time, so -π/2 becomes 3π/2 and 2π becomes
            // 0.
            return angle;
        }

        /// <summary>
        /// 计算从 from 到 to 的逆时针扫角，范围 [0, 2π)
        /// </summary>
        internal static double Sweep(double from, double to)
        {
            // Equal angles give 0, never 2π. For example, from 3π/2 to π/2 the raw delta of -π
            // wraps to π.
            double delta = to - from;
            while (delta < 0) delta += TwoPI;
            while (delta >= TwoPI) delta -= TwoPI;
            return delta;
        }

        /// <summary>
        /// 计算圆上指定角度处的点
        /// </summary>
        internal static Point2D PointOnCircleAtAngle(Point2D center, double radius, double angle)
        {
            // The angle is measured counter-clockwise from the +X axis, matching the atan2 angles
            // used above.
            return new Point2D(center.X + radius * Math.Cos(angle), center.Y + radius * Math.Sin(angle));
        }

        /// <summary>
        /// 将角度规范化到 (-π, π]
        /// </summary>
        internal static double NormPi(double angle)
        {
            while (angle <= -Math.PI) angle += TwoPI;
            while (angle > Math.PI) angle -= TwoPI;
            // The interval is open at -π, so -π itself maps to π.
            return angle;
        }

        /// <summary>
        /// 判断角度 mid 是否位于 start→end 的逆时针弧上
        /// </summary>
        internal static bool OnArc(double start, double end, double mid)
        {
            // Both span and offset are moved into [0, 2π), so mid is on the arc when its
            // counter-clockwise distance from start is at most end's, ends included. When start
            // equals end the span is 0, so any distinct mid fails; this sends ArcSweep's
            // equal-ends case to a full circle.
            double span = NormPi(end - start);
            double offset = NormPi(mid - start);
            if (span < 0) span += TwoPI;
            if (offset < 0) offset += TwoPI;
            return offset >= 0 && offset <= span;
        }
    }
}

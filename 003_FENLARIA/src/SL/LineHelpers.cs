using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using EVROLIN.Concaveman.Algorithms;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using FENLARIA.BL.AutoBoundary;
namespace FENLARIA.SL {
    #region define
    /// <summary>
    /// point 2 dimession
    /// </summary>
    public class Point2D {
        /// <summary>
        /// Immutable: the operators and helpers always return new instances.
        /// </summary>
        private readonly double x;
        private readonly double y;
        public double X => this.x;
        public double Y => this.y;
        public Point2D(double x, double y) {
            this.x = x;
            this.y = y;
        }
        public static Point2D operator +(Point2D a, Point2D b) => new Point2D(a.X + b.X, a.Y + b.Y);
        public static Point2D operator -(Point2D a, Point2D b) => new Point2D(a.X - b.X, a.Y - b.Y);
        public static Point2D operator *(Point2D a, double k) => new Point2D(a.X * k, a.Y * k);
        /// <summary>
        /// Squared length avoids Math.Sqrt when only sizes are compared.
        /// </summary>
        public double LengthSquared() => X * X + Y * Y;
    }

    /// <summary>
    /// Line
    /// </summary>
    public class BaseLine {
        private readonly string elementId;
        private Point2D startPoint;
        private Point2D endPoint;

        public string ElementId => this.elementId;
        public Point2D StartPoint { get => this.startPoint; set => this.startPoint = value; }
        public Point2D EndPoint { get => this.endPoint; set => this.endPoint = value; }
        public double WallThickness { get; }
        /// <summary>Offset of the wall's location line, (X, Y) in plan; carried along with the line.</summary>
        public (double X, double Y) Offset { get; }
        public BoundaryType BoundaryType { get; set; }
        /// <summary>
        /// Straight distance between the endpoints. ArcLine overrides it with the length along the
        /// arc.
        /// </summary>
        public virtual double Length => this.StartPoint.GetDistanceTo(this.EndPoint);

        /// <summary>
        /// Midpoint of the chord between StartPoint and EndPoint. This also holds for ArcLine,
        /// where it is not the circle centre.
        /// </summary>
        public Point2D CenterPoint => new Point2D((this.StartPoint.X + this.EndPoint.X) * 0.5, (this.StartPoint.Y + this.EndPoint.Y) * 0.5);

        public BaseLine(string id,Point2D startPoint, Point2D endPoint, double wallThickness = 0, (double X, double Y) offset = default) { 
            this.elementId = id;
            this.startPoint = startPoint;
            this.endPoint = endPoint;
            this.WallThickness = wallThickness;
            this.Offset = offset;
        }

        /// <summary>
        /// get direction 
        /// </summary>
        /// <returns></returns>
        public Point2D GetDirection() {
            // Null endpoints give a zero vector. Coincident endpoints give NaN components because
            // length is 0.
            if(this.StartPoint == null || this.EndPoint == null) {
                return new Point2D(0, 0);
            }

            // Giải phương trình đường thẳng vuông góc
            double delX = this.EndPoint.X - this.StartPoint.X;
            double delY = this.EndPoint.Y - this.StartPoint.Y;

            // Tính toán hệ số hướng của đường thẳng
            double length = Math.Sqrt(delX*delX + delY*delY);

            // Tính toán tọa độ của hai điểm
            double x = delX / length;
            // Unit vector. Example: (0,0) to (3,4) has length 5 and direction (0.6, 0.8).
            double y = delY / length;

            return new Point2D(x, y);

        }
    }

    /// <summary>
    /// Direct line
    /// </summary>
    public class DirectLine: BaseLine {
        /// <summary>
        /// Same value as the base Length, computed inline.
        /// </summary>
        public override double Length => Math.Sqrt(Math.Pow(this.EndPoint.X - this.StartPoint.X, 2) + Math.Pow(this.EndPoint.Y - this.StartPoint.Y, 2));

        public DirectLine(string ElementId, Point2D StartPoint, Point2D EndPoint, double wallThickness = 0, (double X, double Y) offset = default) : base(ElementId,StartPoint,EndPoint,wallThickness,offset) {

        }
    }
    /// <summary>
    /// Arc line
    /// </summary>
    public class ArcLine: BaseLine {
        private readonly Point2D onArcPoint;
        /// <summary>
        /// Last centre found. GetCircleCenter returns it unchanged for collinear points, so before
        /// any success it is (0,0).
        /// </summary>
        private Point2D circleCenter = new Point2D(0,0);
        public Point2D OnArcPoint => this.onArcPoint;

        public ArcLine(string ElementId,Point2D StartPoint,Point2D EndPoint,Point2D middlePoint, (double X, double Y) offset = default) : base(ElementId, StartPoint, EndPoint, 0, offset) {
            this.onArcPoint = middlePoint;
        }
        /// <summary>Length along the arc: radius times the sweep from start to end through OnArcPoint.</summary>
        public override double Length {
            get {
                Point2D c = GetCircleCenter();
                double a0 = Math.Atan2(StartPoint.Y - c.Y, StartPoint.X - c.X);
                // Atan2 differences lie in (-2π, 2π). C# % keeps the dividend's sign, so adding 4π
                // keeps both angles in [0, 2π), measured counter-clockwise from StartPoint.
                double sweep = (Math.Atan2(EndPoint.Y - c.Y, EndPoint.X - c.X) - a0 + 4 * Math.PI) % (2 * Math.PI);
                double toMid = (Math.Atan2(OnArcPoint.Y - c.Y, OnArcPoint.X - c.X) - a0 + 4 * Math.PI) % (2 * Math.PI);
                // If OnArcPoint falls inside the counter-clockwise sweep, the arc runs that way.
                // Otherwise it takes the other side. Example: start (1,0), end (0,1), middle
                // (-1,0) give centre (0,0), sweep π/2 and toMid π, so the length is 1·(2π − π/2) =
                // 3π/2.
                return GetRadius() * (toMid <= sweep ? sweep : 2 * Math.PI - sweep);
            }
        }
        /// <summary>
        /// get direction from OnArcPoint to Center point
        /// </summary>
        /// <returns></returns>
        public Point2D GetOnArcPointDirection() {
            // CenterPoint is the chord midpoint, so the result points from the chord midpoint
            // toward OnArcPoint, on the bulge side.
            if (this.CenterPoint == null || this.OnArcPoint == null) {
                return new Point2D(0, 0);
            }

            // Giải phương trình đường thẳng vuông góc
            double delX = this.OnArcPoint.X - this.CenterPoint.X;
            double delY = this.OnArcPoint.Y - this.CenterPoint.Y;

            // Tính toán hệ số hướng của đường thẳng
            double length = Math.Sqrt(delX * delX + delY * delY);

            // Tính toán tọa độ của hai điểm
            double x = delX / length;
            double y = delY / length;

            // An OnArcPoint lying at the chord midpoint gives NaN components.
            return new Point2D(x, y);
        }
        /// <summary>
        /// Circumcentre of StartPoint, EndPoint and OnArcPoint, found by solving the two
        /// perpendicular-bisector equations. Example: (1,0), (0,1) and (-1,0) give z1 = z2 = 0 and
        /// m1 = 4, so the centre is (0,0).
        /// </summary>
        public Point2D GetCircleCenter() {
            // tính toán
            double area_x1 = EndPoint.X - StartPoint.X;
            double area_y1 = EndPoint.Y - StartPoint.Y;
            double area_x2 = OnArcPoint.X - StartPoint.X;
            double area_y2 = OnArcPoint.Y - StartPoint.Y;
            double z1 = area_x1 * (StartPoint.X + EndPoint.X) + area_y1 * (StartPoint.Y + EndPoint.Y);
            double z2 = area_x2 * (StartPoint.X + OnArcPoint.X) + area_y2 * (StartPoint.Y + OnArcPoint.Y);
            double m1 = 2 * (area_x1 * (OnArcPoint.Y - EndPoint.Y) - area_y1 * (OnArcPoint.X - EndPoint.X));

            // kiểm tra
            if (Math.Abs(m1) < 0.00001) {
                // m1 is near zero when the three points are collinear. No circle exists then, and
                // the previously stored centre is returned.
                return this.circleCenter;
            }

            double output_x = (area_y2 * z1 - area_y1 * z2) / m1;
            double output_y = (area_x1 * z2 - area_x2 * z1) / m1;

            // lưu
            circleCenter = new Point2D(output_x, output_y);
            return circleCenter;
        }

        public double GetRadius() {
            // Radius is measured to StartPoint. Each GetCircleCenter call recomputes the centre
            // and updates the stored one.
            return Math.Sqrt(Math.Pow(this.StartPoint.X-GetCircleCenter().X,2) + Math.Pow(this.StartPoint.Y - GetCircleCenter().Y, 2));
        }
    }
    #endregion

    /// <summary>
    /// support for line
    /// </summary>
    public static class LineHelpers {

        #region get corner point 
        /// <summary>
        /// get corner point between 2 lines
        /// </summary>
        /// <param name="line1"></param>
        /// <param name="line2"></param>
        /// <returns></returns>
        public static Point2D GetCornerPoint(this BaseLine line1,BaseLine line2) {
            // tính hệ số góc đường thẳng 1
            double line1_a = Math.Abs(line1.EndPoint.X - line1.StartPoint.X) > 1e-10 ? (line1.EndPoint.Y - line1.StartPoint.Y) / (line1.EndPoint.X - line1.StartPoint.X) : double.PositiveInfinity;
            // Intersection of the two infinite lines, not the segments, so the point may lie
            // outside both. For a vertical line the slope is +∞ and b becomes ±∞ or NaN. That b is
            // never used, because the vertical branches take x from the line itself.
            double line1_b = line1.StartPoint.Y - (line1_a * line1.StartPoint.X);

            // tính hệ số góc đường thẳng 2
            double line2_a = Math.Abs(line2.EndPoint.X - line2.StartPoint.X) > 1e-10 ? (line2.EndPoint.Y - line2.StartPoint.Y) / (line2.EndPoint.X - line2.StartPoint.X) : double.PositiveInfinity;
            double line2_b = line2.StartPoint.Y - (line2_a * line2.StartPoint.X);

            // Kiểm tra xem hai đường thẳng có song song không
            if (Math.Abs(line1_a - line2_a) < 0.001) {
                // Slopes within 0.001 count as parallel, and no corner is returned.
                return null;
            }

            // hành tọa độ giao điểm
            double x = 0;
            double y = 0;

            // kiểm tra xem đường thẳng có thẳng đứng hay không
            if (double.IsInfinity(line1_a) && double.IsInfinity(line2_a)) {
                // Two vertical lines reach this point because ∞ − ∞ is NaN, which fails the slope
                // test above.
                return null;
            }
            else if (double.IsInfinity(line1_a)) {
                // Only line1 is vertical. Its start and end X differ by at most 1e-10.
                x = line1.EndPoint.X;
                y = (line2_a * x) + line2_b;
            }
            else if (double.IsInfinity(line2_a)) {
                x = line2.EndPoint.X;
                y = (line1_a * x) + line1_b;
            }
            else {
                // Example: (0,0)-(2,2) gives a = 1, b = 0, and (0,2)-(2,0) gives a = −1, b = 2.
                // Then x = (2 − 0)/(1 + 1) = 1 and y = 1.
                x = (line2_b - line1_b) / (line1_a - line2_a);
                y = (line1_a * x) + line1_b;
            }

            // Return trả giao điểm từ chung này
            return new Point2D(x, y);
        }
        #endregion

        #region compare 2 points
        /// <summary>
        /// tìm điểm có nằm trên đường line nhưng không nằm tại hoành 2 đỉnh của nó hay không
        /// </summary>
        /// <param name="point"></param>
        /// <param name="line"></param>
        /// <returns></returns>
        public static bool IsOnLineInsert(this Point2D point,BaseLine line) {
            // có trống
            if(point == null || line == null) {
                // True only for points near the segment that are not within the IsEqualTo box of
                // either endpoint.
                return false;
            }

            // check
            if(point.IsEqualTo(line.StartPoint) || point.IsEqualTo(line.EndPoint)) {
                return false; 
            }

            Point2D lineStart = line.StartPoint;
            Point2D lineEnd = line.EndPoint;

            // độ chênh lệch rất nhỏ
            double tolerance = 0.02;

            // Kiểm tra khoảng cách giữa điểm và đường thẳng
            if (Math.Abs((point.Y - lineStart.Y) * (lineEnd.X - lineStart.X) - (point.X - lineStart.X) * (lineEnd.Y - lineStart.Y))
                / Math.Sqrt((lineEnd.X - lineStart.X) * (lineEnd.X - lineStart.X) + (lineEnd.Y - lineStart.Y) * (lineEnd.Y - lineStart.Y)) > tolerance) {
                // |cross| / |AB| is the perpendicular distance to the infinite line through the
                // segment. Points farther than 0.02 fail.
                return false;
            }

            // Kiểm tra xem điểm có nằm trong đoạn thẳng không
            double dot = (point.X - lineStart.X) * (lineEnd.X - lineStart.X) + (point.Y - lineStart.Y) * (lineEnd.Y - lineStart.Y);

            // signer <0 mean outside of start point
            if (dot < -tolerance) {
                // dot equals |AB| times the projected distance from StartPoint, so it is in
                // squared units, and the 0.02 slack at each end is not a length.
                return false;
            }

            // Tính 
            double squaredLengthBA = (lineEnd.X - lineStart.X) * (lineEnd.X - lineStart.X) + (lineEnd.Y - lineStart.Y) * (lineEnd.Y - lineStart.Y);

            // kiểm tra
            if (dot > squaredLengthBA + tolerance) {
                // A dot above |AB|² means the projection falls beyond EndPoint.
                return false;
            }
            return true;
        }

        /// <summary>
        /// compate 2 point
        /// </summary>
        /// <param name="point1"></param>
        /// <param name="point2"></param>
        /// <returns></returns>
        public static bool IsEqualTo(this Point2D point1, Point2D point2) {
            // check
            if (point1 == null || point2 == null) {
                // Null never equals anything, not even another null.
                return false;
            }
            // compare
            if (Math.Abs(point1.X - point2.X) <= 0.02 && Math.Abs(point1.Y - point2.Y) <= 0.02) {
                // Per-axis box, inclusive. Example: (0,0) and (0.02,0.02) count as equal although
                // they are about 0.028 apart.
                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// tìm điểm
        /// </summary>
        /// <param name="point"></param>
        /// <param name="line"></param>
        /// <returns></returns>
        public static bool IsOnLine(this Point2D point,BaseLine line) {
            // có trống
            if (point == null || line == null) {
                // Same test as IsOnLineInsert, except that points at the endpoints count as on the
                // line.
                return false;
            }

            Point2D lineStart = line.StartPoint;
            Point2D lineEnd = line.EndPoint;

            // độ chênh lệch rất nhỏ
            double tolerance = 0.02;

            // Kiểm tra khoảng cách giữa điểm và đường thẳng
            if (Math.Abs((point.Y - lineStart.Y) * (lineEnd.X - lineStart.X) - (point.X - lineStart.X) * (lineEnd.Y - lineStart.Y))
                / Math.Sqrt((lineEnd.X - lineStart.X) * (lineEnd.X - lineStart.X) + (lineEnd.Y - lineStart.Y) * (lineEnd.Y - lineStart.Y)) > tolerance) {
                return false;
            }

            // Kiểm tra xem điểm có nằm trong đoạn thẳng không
            double dot = (point.X - lineStart.X) * (lineEnd.X - lineStart.X) + (point.Y - lineStart.Y) * (lineEnd.Y - lineStart.Y);

            // signer <0 mean outside of start point
            if (dot < -tolerance) {
                return false;
            }

            // Tính 
            double squaredLengthBA = (lineEnd.X - lineStart.X) * (lineEnd.X - lineStart.X) + (lineEnd.Y - lineStart.Y) * (lineEnd.Y - lineStart.Y);

            // kiểm tra
            if (dot > squaredLengthBA + tolerance) {
                return false;
            }
            return true;
        }
        #endregion

        #region get,insert,mapping point from line
        /// <summary>
        /// get distance between 2 points
        /// </summary>
        /// <param name="point1"></param>
        /// <param name="point2"></param>
        /// <returns></returns>
        public static double GetDistanceTo(this Point2D point1, Point2D point2) {
            // There is no null check, so a null point throws.
            return Math.Sqrt(Math.Pow(point2.X - point1.X, 2) + Math.Pow(point2.Y - point1.Y, 2));
        }

        /// <summary>
        /// map lines to points
        /// </summary>
        /// <param name="lines"></param>
        /// <returns></returns>
        public static List<Point2D> GetPoints(this List<BaseLine> lines,double minDistance) { 
            // tạo list
            List<Point2D> points = new List<Point2D>();
            // for each
            foreach(BaseLine line in lines) {
                // lấy mid
                List<Point2D> midPoints = line.StartPoint.GetPointsBetween(line.EndPoint, minDistance);
                // Each line contributes one endpoint: its start, or its end when the start is
                // already in the list within 0.02. This way a corner shared by chained lines
                // appears once. The interior points follow, always in start-to-end order.
                Point2D startPoint = line.StartPoint;
                Point2D endPoint = line.EndPoint;
                // check
                if (points.Any(p => p.IsEqualTo(startPoint))) {
                    points.Add(endPoint);
                }
                else {
                    points.Add(startPoint);
                }
                // insert
                points.AddRange(midPoints);
            }
            // return
            return points;  
        }
        /// <summary>
        /// Insert points between two points
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="minDistance"></param>
        /// <returns></returns>
        public static List<Point2D> GetPointsBetween(this Point2D start, Point2D end,double minDistance) {
            // Tạo danh sách mới để lưu các điểm kết quả
            List<Point2D> points = new List<Point2D>();

            // Tính khoảng cách giữa hai điểm
            double distance = Math.Sqrt(Math.Pow(end.X - start.X, 2) + Math.Pow(end.Y - start.Y, 2));

            // check
            if (minDistance <= 0 || distance <= minDistance) {
                // Returns empty when minDistance is not positive or the segment is no longer than
                // minDistance. Endpoints are never included.
                return points;
            }

            // update
            int n = (int)(distance/minDistance);

            // Tính tỉ lệ tọa độ của mỗi đoạn
            double ratioX = (end.X - start.X) / (n + 1);
            // n = floor(distance / minDistance) points split the segment into n + 1 equal parts,
            // so the spacing is below minDistance. Example: distance 10 and minDistance 3 give n =
            // 3 and points at 2.5, 5 and 7.5 along the segment.
            double ratioY = (end.Y - start.Y) / (n + 1);

            // Tạo các điểm mới và thêm vào danh sách kết quả
            for (int i = 1; i <= n; i++) {
                // tọa độ X
                double newX = start.X + (ratioX * i);
                // tọa độ Y
                double newY = start.Y + (ratioY * i);
                // thêm vào danh sách
                points.Add(new Point2D(newX, newY));
            }
            // return
            return points;
        }

        /// <summary>
        /// map point2d to pointRevit
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public static List<global::EVROLIN.Concaveman.Algorithms.Point> MapToPoint(this List<Point2D> points) {
            // output
            List<global::EVROLIN.Concaveman.Algorithms.Point>? output = new List<global::EVROLIN.Concaveman.Algorithms.Point>();
            // for each
            foreach(Point2D point in points) {
                // tạo point
                global::EVROLIN.Concaveman.Algorithms.Point newPoint = new global::EVROLIN.Concaveman.Algorithms.Point(point.X, point.Y);
                // thêm vào
                output.Add(newPoint);
            }
            // return
            return output;
        }
        #endregion

        #region support for sorting line
        /// <summary>
        /// sắp xếp lại function
        /// </summary>
        /// <param name="lines"></param>
        public static void SortLine(this List<BaseLine> lines) {
            // tạo tmpList
            List<BaseLine> tmpList = new List<BaseLine> ();
            // Reorders lines in place into connected chains: the list is emptied and refilled, and
            // no line is reversed. Each outer pass builds one chain. A chain starts at a line's
            // single free end when it has one, otherwise at its StartPoint.
            Point2D nodeP = null;
            // Open end of the last walked chain. It is used to pick where the next chain starts.
            Point2D endP = null;
            // logic
            while (lines.Count > 0) {
                // create output List
                List<BaseLine> outputList = new List<BaseLine> ();
                
                // lưu node line
                BaseLine nodeline = null;

                // check
                Point2D nearestPoint = null;
                // After the first chain, the next chain starts at the remaining free end closest
                // to a free end of the last sorted line. If nothing is found, a line with exactly
                // one free end starts it, else lines[0].
                if(tmpList.Count > 0) {
                    // get last line in tmpList
                    BaseLine lastLineInTmpList = tmpList.Last();
                    // get free point
                    List<Point2D> freep = lastLineInTmpList.GetFreePoints(tmpList);
                    // lastLineInTmpList là line xa nhất
                    if(freep.Count == 1) {
                        nearestPoint = freep.FirstOrDefault();
                    }
                    // 2 điểm trống
                    else {
                        // distance
                        double distance = double.MinValue;
                        // With two free ends, the one farther from endP is taken. With none,
                        // nearestPoint stays null and the fallback below applies.
                        foreach (Point2D point in freep) {
                            double thisDistance = point.GetDistanceTo(endP);
                            if(thisDistance > distance) {
                                distance = thisDistance;
                                nearestPoint = point;
                            }
                        }
                    }
                }

                // check
                if (nearestPoint != null) {
                    // tìm 2 line cần nối cùng chung điểm nearestpoint
                    List<BaseLine> twoLines = lines.Where(l => l.GetFreePoints(lines).Count > 0).ToList();
                    // tìm điểm tự do
                    List<Point2D> twoLinesFreePoint = new List<Point2D>();
                    // for each
                    foreach (var line in twoLines) {
                        // Free ends are counted against the remaining lines only. GetFreePoints
                        // scans the whole list and runs per line, so each pass is quadratic in the
                        // line count.
                        List<Point2D> freePoints = line.GetFreePoints(lines);
                        // check
                        if (freePoints.Count != 0) {
                            twoLinesFreePoint.AddRange(freePoints);
                        }
                    }
                    // initial
                    double nearestDistance = double.MaxValue;
                    // Closest free end among the remaining lines. The line owning it begins the
                    // next chain.
                    Point2D foundPoint = null;
                    foreach (Point2D point in twoLinesFreePoint) {
                        // khoảng cách
                        double tmpNearestDistance = point.GetDistanceTo(nearestPoint);
                        // check
                        if (tmpNearestDistance < nearestDistance) {
                            nearestDistance = tmpNearestDistance;
                            foundPoint = point;
                        }
                    }
                    // lưu
                    nodeline = twoLines.Where(l => l.StartPoint.IsEqualTo(foundPoint) || l.EndPoint.IsEqualTo(foundPoint)).FirstOrDefault();
                }
                // không cần thiết phải kết nối
                if(nodeline == null) {
                    // find line which have only one free point
                    nodeline = lines.Where(x => x.GetFreePoints(lines).Count == 1).FirstOrDefault() ?? lines[0];
                }

                // check
                if (nodeline.GetFreePoints(lines).Count == 1) {
                    // lưu điểm
                    nodeP = nodeline.GetFreePoints(lines).First();
                    // lưu
                    endP = nodeline.StartPoint.IsEqualTo(nodeP) ? nodeline.EndPoint : nodeline.StartPoint;
                }
                else {
                    // lưu điểm
                    nodeP = nodeline.StartPoint;
                    // lưu
                    endP = nodeline.EndPoint;
                }
                // working
                lines.Remove(nodeline);
                // thêm vào danh sách
                outputList.Add(nodeline);
                // initial
                bool breaking = false;
                // logic
                while (!breaking) {
                    // find next node
                    BaseLine nextNodeLine = lines.FirstOrDefault(l => l.StartPoint.IsEqualTo(endP) || l.EndPoint.IsEqualTo(endP));
                    // check
                    if (nextNodeLine == null) {
                        // Open chain: no remaining line touches endP.
                        break;
                    }
                    // remove
                    lines.Remove(nextNodeLine);
                    // Thêm vào danh sách
                    outputList.Add(nextNodeLine);
                    // change endPoint
                    if (nextNodeLine.StartPoint.IsEqualTo(endP)) {
                        // Only endP moves to the far end of the joined line. The line keeps its
                        // own direction.
                        endP = nextNodeLine.EndPoint;
                    }else if (nextNodeLine.EndPoint.IsEqualTo(endP)) {
                        endP = nextNodeLine.StartPoint;
                    }
                    // check comback start point
                    if (endP.IsEqualTo(nodeP)) {
                        // Closed loop: the walk is back at nodeP.
                        breaking = true;
                    }
                }
                // add to tmpList
                tmpList.AddRange(outputList);
            }

            // add point to lines
            lines.AddRange(tmpList);
        }

        /// <summary>
        /// lấy cho lại điểm trống
        /// </summary>
        /// <param name="line"></param>
        /// <param name="lines"></param>
        /// <returns></returns>
        public static List<Point2D> GetFreePoints(this BaseLine line, List<BaseLine> lines) {
            // danh sách điểm tự do
            List<Point2D> freePoints = new List<Point2D>();
            // property
            int startIndex = 0;
            // An endpoint is free when no other line touches it, either at that line's endpoint or
            // in its interior. Other lines are excluded by reference, so line need not be in
            // lines.
            int endIndex = 0;

            Point2D startPoint = line.StartPoint;
            Point2D endPoint = line.EndPoint;

            // for each
            foreach (var l in lines) {
                // khác nhau
                if (l != line) {
                    // compare startpoint
                    if (startPoint.IsEqualTo(l.StartPoint) || startPoint.IsEqualTo(l.EndPoint) || startPoint.IsOnLineInsert(l)) {
                        startIndex++;
                    }
                    // compare endpoint
                    if (endPoint.IsEqualTo(l.StartPoint) || endPoint.IsEqualTo(l.EndPoint) || endPoint.IsOnLineInsert(l)) {
                        endIndex++;
                    }
                }
            }

            // kiểm tra
            if (startIndex == 0) {
                // The result has 0, 1 or 2 points, with start before end.
                freePoints.Add(startPoint);
            }
            // kiểm tra
            if (endIndex == 0) {
                freePoints.Add(endPoint);
            }
            return freePoints;
        }
        /// <summary>
        /// map point2s to points
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public static List<Point2D> MapToPoint2D(this List<global::EVROLIN.Concaveman.Algorithms.Point> points) {
            // output
            List<Point2D>? output = new List<Point2D>();
            // for each
            foreach (global::EVROLIN.Concaveman.Algorithms.Point point in points) {
                // tạo point
                Point2D newPoint = new Point2D(point.X, point.Y);
                // thêm vào
                output.Add(newPoint);
            }
            // return
            return output;
        }

        /// <summary>
        /// trả lại điểm gần line hơn
        /// </summary>
        /// <param name="line"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static Point2D GetNearPoint(this BaseLine line,Point2D point) {
            // lấy 2 điểm ở line
            Point2D linePoint1 = line.StartPoint;
            // Returns the endpoint object itself, not a copy.
            Point2D linePoint2 = line.EndPoint;
            // so sánh
            double point1Distance = Math.Sqrt(Math.Pow(linePoint1.X - point.X, 2) + Math.Pow(linePoint1.Y - point.Y, 2));
            double point2Distance = Math.Sqrt(Math.Pow(linePoint2.X - point.X, 2) + Math.Pow(linePoint2.Y - point.Y, 2));
            // khoảng cách gần nhất
            if (point1Distance < point2Distance) {
                // Ties return EndPoint.
                return linePoint1;
            }
            else {
                return linePoint2;
            }
        }
        #endregion
    }
}

/*
 * Represents a planar strip between two parallel rails, lines starting at From and To along a
 * shared direction, and intersects such strips in pairs. The static Intersect cuts each strip's
 * rails with the other strip's plane and tests the hits with IsWithin. When the planes are
 * parallel, it falls back to the closest points of the two end rails.
 */
using System;
using GraphData;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace BradeNor
{
    public class LinePlaneSegment
    {
        internal readonly Plane Plane;
        private Line _firstLine;
        private Line _endLine;

        internal double Length;

        internal Point3d From;
        internal Point3d To;

        public LinePlaneSegment(Point3d firstPoint, Point3d endPoint, Vector3d direction)
        {
            From = firstPoint;
            To = endPoint;
            // The plane spans the rail direction and the From–To chord; other strips intersect
            // against it.
            Plane = new Plane(firstPoint, direction, endPoint - firstPoint);
            // Line(Point3d, Vector3d) makes each rail as long as direction, but the intersection
            // and distance calls below treat the rails as unbounded.
            _firstLine = new Line(firstPoint, direction);
            _endLine = new Line(endPoint, direction);
            Length = firstPoint.DistanceTo(endPoint);
        }

        private bool IsPointInside(Point3d point, double tolerance)
        {
            // Projects the point onto both unbounded rails and measures its distance to the finite
            // segment between the two projections.
            var t1 = _firstLine.ClosestPoint(point, false);
            var t2 = _endLine.ClosestPoint(point, false);
            var l = new Line(t1, t2);

            return Math.Abs(l.DistanceTo(point, true)) < tolerance;
        }

        private Line Intersect(LinePlaneSegment other)
        {
            // Returns Line.Unset when the rails run parallel to the other plane; otherwise returns
            // the line joining the points where each rail crosses that plane, with its To end on
            // the end rail.
            if (this._firstLine.Direction.IsPerpendicularTo(other.Plane.Normal,
                        RhinoDoc.ActiveDoc.ModelAngleToleranceRadians))
                return Line.Unset;
            Intersection.LinePlane(_firstLine, other.Plane, out var a);
            Intersection.LinePlane(_endLine, other.Plane, out var b);
            return new Line(_firstLine.PointAt(a), _endLine.PointAt(b));
        }

        public static void Intersect(LinePlaneSegment segment1, LinePlaneSegment segment2, double tolerance,
                out Point3d point1, out Point3d point2, out bool first, out bool second)
        {
            var plane = segment1.Plane;
            var z = plane.ZAxis;
            // For non-parallel planes, first tells whether segment1's end-rail hit lies inside
            // segment2, and second the reverse. When only one strip can cut the other, that side's
            // flag is true and the other point is Unset; if neither can, the method throws.
            if (z.IsParallelTo(segment2.Plane.ZAxis, tolerance) == 0)
            {
                var l1 = segment1.Intersect(segment2);
                var l2 = segment2.Intersect(segment1);
                if (l1.IsValid)
                    if (l2.IsValid)
                    {
                        first = segment2.IsWithin(l1.To, tolerance);
                        second = segment1.IsWithin(l2.To, tolerance);
                        point1 = l1.To;
                        point2 = l2.To;
                        return;
                    }
                    else
                    {
                        first = true;
                        second = false;
                        point1 = l1.To;
                        point2 = Point3d.Unset;
                        return;
                    }

                if (l2.IsValid)
                {
                    first = false;
                    second = true;
                    point1 = Point3d.Unset;
                    point2 = l2.To;
                    return;
                }

                throw new InvalidOperationException();
            }

            // For parallel planes, the closest points of the two unbounded end rails are returned
            // and both flags are set.
            Intersection.LineLine(segment1._endLine, segment2._endLine, out var a, out var b, tolerance,
                    false);
            first = true;
            second = true;
            point1 = segment1._endLine.PointAt(a);
            point2 = segment2._endLine.PointAt(b);
        }

        internal bool IsWithin(Point3d p, double tolerance)
        {
            // A point between the rails has distances to them that add up to their spacing, which
            // equals Length when the direction is perpendicular to the chord: with rails 5 apart,
            // distances 2 and 3 pass, while 7 and 2 sum to 9 and fail.
            return Math.Abs(_firstLine.DistanceTo(p, false) + _endLine.DistanceTo(p, false) - Length) <=
                   tolerance;
        }

        public override string ToString()
        {
            // Writes the strip's four corners in loop order as C# Polyline source text.
            return "new Polyline(){" +
                   string.Format("new Point3d({0}),", _firstLine.From) +
                   string.Format("new Point3d({0}),", _firstLine.To) +
                   string.Format("new Point3d({0}),", _endLine.To) +
                   string.Format("new Point3d({0}),", _endLine.From) +
                   " }\r\n";
        }
    }
}

/*
 * Builds a locked miter between two parts. Union computes a seven-point stepped outline from p1 to
 * p2, with offsets taken from the depth and width factors and the parts' thicknesses, and writes
 * that same outline to both paths with CreatePath.
 */
using Rhino.Geometry.Intersect;

namespace BradeNor
{
    internal class LockMiteredMap : ModifiedManifoldMiteredMap
    {
        double _depth;
        double _width;

        public LockMiteredMap(MiteredMap map, double depth, double width) : base(map)
        {
            _depth = depth;
            _width = width;
            CheckForInvalidCrossSection = true;
        }

        internal override void Union(Rhino.Geometry.Point3d p1, Rhino.Geometry.Point3d p2, CrossSectionPath positive, CrossSectionPath negative)
        {

            var u1 = -positive.Axis;
            // u2 and n point from p1 toward the positive and negative axial planes respectively;
            // u1 runs against the positive axis.
            var u2 = (positive.AxialPlane.DistanceTo(p1) > 0) ? (-positive.AxialPlane.Normal) : (positive.AxialPlane.Normal);
            var n = (negative.AxialPlane.DistanceTo(p1) > 0) ? (-negative.AxialPlane.Normal) : (negative.AxialPlane.Normal);

            Rhino.Geometry.Line l1 = new Rhino.Geometry.Line(p2, p1);
            Rhino.Geometry.Line l2 = new Rhino.Geometry.Line(p1, u1);
            var pt1 = p1 + (_depth * negative.Thickness * n);
            Rhino.Geometry.Line l3 = new Rhino.Geometry.Line(pt1, negative.Axis);
            var pt2 = p1 + (_width * positive.Thickness * u2);
            Rhino.Geometry.Line l4 = new Rhino.Geometry.Line(pt2, u1);

            Rhino.Geometry.Point3d ip1;
            Rhino.Geometry.Point3d ip2;

            if (!positive.IsCoplanarWith(negative))
            {
                // Whichever of p1 and pt2 lies farther from l3 decides which line is intersected
                // with l3; the other corner is then the projection of that intersection onto the
                // remaining line.
                if (l3.DistanceTo(pt2, false) > l3.DistanceTo(p1, false))
                {
                    double a, b;
                    Intersection.LineLine(l2, l3, out a, out b);
                    ip1 = l2.PointAt(a);
                    ip2 = l4.ClosestPoint(ip1, false);
                }
                else
                {
                    double a, b;
                    Intersection.LineLine(l4, l3, out a, out b);
                    ip2 = l4.PointAt(a);
                    ip1 = l2.ClosestPoint(ip2, false);
                }
            }
            else
            {
                ip1 = p1 + (_depth * negative.Thickness * u1);
                ip2 = ip1 + (_width * positive.Thickness * u2);
            }

            // The second step repeats the first: p11 goes back from ip2 by the depth already
            // stepped, and p12 widens by one more width.
            var d = p1.DistanceTo(ip1);
            var p11 = ip2 - d * u1;
            var p12 = p11 + (_width * positive.Thickness * u2);

            Rhino.Geometry.Line l5 = new Rhino.Geometry.Line(p12, u1);

            {
                double a, b;
                // ip3 closes the outline where the line through p12 parallel to u1 meets the
                // infinite line through p1 and p2.
                Intersection.LineLine(l1, l5, out a, out b);
                Rhino.Geometry.Point3d ip3 = l1.PointAt(a);

                CreatePath(negative, p1, ip1, ip2, p11, p12, ip3, p2);
                CreatePath(positive, p1, ip1, ip2, p11, p12, ip3, p2);
            }
        }
    }
}

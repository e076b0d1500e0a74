/*
 * Builds the male outline of a half lap on a butt joint. GetMaleSection steps the extended path
 * toward its neighbour by a depth scaled by the neighbour's thickness, shortens the butt face by
 * the width factor, and writes the resulting points to the path with CreatePath.
 */
using System;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
namespace BradeNor
{
    internal class HalfLapJointMap : ModifiedButtMap
    {
        double _depth;
        double _width;

        public HalfLapJointMap(ButtJointMap buttJointMap, double depth, double width) : base(buttJointMap)
        {
            _depth = depth;
            _width = width;
            CheckForInvalidCrossSection = true;
        }

        /// <summary>
        /// The step is built in a local frame: u points from p1 across the neighbour's axial plane
        /// (into the neighbour, as the lap joints step) and v runs along the neighbour's axis.
        /// </summary>
        internal override void GetMaleSection(Point3d p1, Point3d p2, CrossSectionPath male, CrossSectionPath female)
        {
            var pl = female.AxialPlane;


            var u = (pl.DistanceTo(p1) > 0) ? (-pl.Normal) : (pl.Normal);
            var v = female.Axis;

            // For coplanar parts the frame turns a quarter: u runs along the neighbour's axis, and
            // v runs along the former u reversed.
            if (male.IsCoplanarWith(female))
            {
                var temp = u;
                u = v;
                v = -temp;
            }

            var angle = Vector3d.VectorAngle(male.Axis, female.Axis);

            // The step's length along v is the uncovered share of the butt edge; an edge of length
            // 10 with a width factor of 0.4 gives 6.
            var d = p1.DistanceTo(p2) * (1 - _width);
            var pp1 = p1 - v * d;
            var pp2 = p1 + _depth * female.Thickness * u;
            var l1 = new Line(pp2, v);
            var l2 = new Line(p2, male.Axis);

            double a, b;
            Intersection.LineLine(l1, l2, out a, out b);
            var ip2 = l1.PointAt(a);

            // With an obtuse axis angle the outline ends on the depth line: pt is kept only when
            // it lies beyond ip2 along l1; otherwise pp1 joins ip2 directly.
            if (angle > Math.PI / 2)
            {
                var pt = pp1 + u * _depth * female.Thickness;
                if (l1.ClosestParameter(pt) > l1.ClosestParameter(ip2))
                {
                    CreatePath(male, p1, pp1, pt, ip2);
                    return;
                }
                else
                {
                    CreatePath(male, p1, pp1, ip2);
                    return;
                }
            }

            Line l3 = new Line(pp1, male.Axis);

            Intersection.LineLine(l1, l3, out a, out b);
            var ip1 = l1.PointAt(a);

            Line l4 = new Line(p1, p2);
            // ip3 projects ip2 back onto the infinite butt line, so the outline returns to p2
            // along that line.
            var ip3 = l4.ClosestPoint(ip2, false);

            CreatePath(male, p1, pp1, ip1, ip2, ip3, p2);

        }
    }
}

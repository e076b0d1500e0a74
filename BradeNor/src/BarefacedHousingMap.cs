/*
 * Builds the male cross-section for a barefaced housing as a stepped polyline. One contact point
 * is offset by _width times the distance between the contact points, and a step of _depth times
 * the female thickness is taken toward the female. For coplanar parts the two step directions are
 * swapped and one is negated.
 */
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;

namespace BradeNor
{
    internal class BarefacedHousingMap : ModifiedButtMap
    {
        readonly double _width;
        readonly double _depth;
        public BarefacedHousingMap(ButtJointMap map, double width, double depth) : base(map) 
        {
            _width = width;
            _depth = depth;
            CheckForInvalidCrossSection = true;
        }

        internal override void GetMaleSection(Point3d p1, Point3d p2, CrossSectionPath male, CrossSectionPath female)
        {
            Vector3d targetAxis1, targetAxis2;
            Plane fPlane = female.AxialPlane;
            // Points from p1's side of the female axial plane toward that plane.
            Vector3d femaleDir = fPlane.DistanceTo(p1) > 0 ? -fPlane.Normal : fPlane.Normal;

            targetAxis1 = femaleDir;
            targetAxis2 = female.Axis;
            if (male.IsCoplanarWith(female))
            {
                Vector3d temp = targetAxis1;
                targetAxis1 = targetAxis2;
                targetAxis2 = -temp;
            }

            Point3d offp1 = p1 - targetAxis2 * p1.DistanceTo(p2) * _width;
            Point3d wp1, wp2;
            // An obtuse angle between the axes anchors the depth step at p1, and an acute one
            // anchors it at the offset point. The sign of the intersection parameter t1 decides
            // whether the extra corner wp2 or wp1 enters the path.
            if (Vector3d.VectorAngle(male.Axis, female.Axis) > Math.PI / 2)
            {
                wp1 = p1 + targetAxis1 * female.Thickness * _depth;
                Line l1 = new Line(wp1, targetAxis2);
                Line l2 = new Line(offp1, male.Axis);
                Intersection.LineLine(l1, l2, out double t1, out double t2);
                wp2 = l1.PointAt(t1);
                if (t1 < 0) CreatePath(male, new Point3d[] { p1, wp1, wp2 , offp1, p2});
                else CreatePath(male, new Point3d[] { p1, wp1, offp1, p2 });
            }
            else
            {
                wp2 = offp1 + targetAxis1 * female.Thickness * _depth;
                Line l1 = new Line(wp2, targetAxis2);
                Line l2 = new Line(p1, male.Axis);
                Intersection.LineLine(l1, l2, out double t1, out double t2);
                wp1 = l1.PointAt(t1);
                if (t1 > 0) CreatePath(male, new Point3d[] { p1, wp1, wp2, offp1, p2 });
                else CreatePath(male, new Point3d[] { p1, wp2, offp1, p2 });
            }
        }
    }
}

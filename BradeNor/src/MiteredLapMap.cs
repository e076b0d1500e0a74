/*
 * Builds a mitered lap between two parts by writing the same outline to both paths. Coplanar parts
 * get a straight edge; otherwise the outline runs p1, an offset corner pt, the point where the
 * female-parallel line through pt meets the p1 to p2 line, and p2.
 */
using System;
using Rhino.Geometry;


namespace BradeNor
{
    internal class MiteredLapMap : ModifiedManifoldMiteredMap
    {
        MiteredMap miteredMap;
        double _depth;

        public MiteredLapMap(MiteredMap map, double depth) : base(map)
        {
            miteredMap = map;
            _depth = depth;
        }

        internal override void Union(Point3d p1, Point3d p2, CrossSectionPath male, CrossSectionPath female)
        {
            if (male.IsCoplanarWith(female))
            {
                this.CreatePath(female, p1, p2);
                this.CreatePath(male, p1, p2);
            }
            else
            {

                Point3d pt;

                var l1 = new Line(p1, p2);
                Line l2;
                var angle = Vector3d.VectorAngle(male.Axis, female.Axis);
                // For angles up to 90 degrees the corner steps back along the male axis by the
                // depth divided by the sine; for obtuse angles it moves straight toward the female
                // axial plane.
                if (angle <= Math.PI / 2)
                {

                    var d = _depth * female.Thickness / Math.Sin(angle);
                    var pt2 = p1 - d * male.Axis;
                    l2 = new Line(pt2, female.Axis);
                    pt = pt2;
                }
                else
                {

                    var n = female.AxialPlane.DistanceTo(p1) > 0 ? -female.AxialPlane.Normal : female.AxialPlane.Normal;

                    var pt3 = p1 + _depth * female.Thickness * n;
                    l2 = new Line(pt3, female.Axis);
                    pt = pt3;
                }

                {
                    double a, b;
                    // Both lines are treated as infinite, so ip1 can lie beyond the p1 to p2
                    // segment.
                    Rhino.Geometry.Intersect.Intersection.LineLine(l1, l2, out a, out b);
                    var ip1 = l1.PointAt(a);
                    CreatePath(female, p1, pt, ip1, p2);
                    CreatePath(male, p1, pt, ip1, p2);

                }
            }

        }
    }
}

/*
 * Builds the male outline of a half-blind lap on a butt joint. GetMaleSection, called from the
 * inherited Build, replaces the straight edge between the butt end points p1 and p2 with a stepped
 * chain of five edges on the extended path.
 */
using Rhino.Geometry;
using System;

namespace BradeNor
{
    internal class HalfBlindLapMap : ModifiedButtMap
    {
        /// <summary>
        /// These are factors, not lengths: depth is scaled by the other path's thickness, and both
        /// widths by the extended path's thickness.
        /// </summary>
        double _depth;
        double _width1;
        double _width2;

        public HalfBlindLapMap(ButtJointMap map, double depth, double width1, double width2) : base(map)
        {
            _depth = depth;
            _width1 = width1;
            _width2 = width2;
        }

        internal override void GetMaleSection(Point3d p1, Point3d p2, CrossSectionPath pathToExtend, CrossSectionPath otherPath)
        {
            double w1 = _width1 * pathToExtend.Thickness;
            double w2 = _width2 * pathToExtend.Thickness;
            double d = _depth * otherPath.Thickness;
            double d1 = otherPath.Thickness;

            if (!otherPath.IsCoplanarWith(pathToExtend))
            {
                // For skewed parts each offset is divided by the sine of the axis angle so that it
                // keeps its intended perpendicular size; at 30 degrees every offset doubles.
                var sine = Math.Sin(Vector3d.VectorAngle(otherPath.Axis, pathToExtend.Axis));
                (w1, w2, d, d1) = (w1 / sine, w2 / sine, d / sine, d1 / sine);

            }


            var p0 = p1 - (d * pathToExtend.Axis);
            var p01 = p0 - (w1 * otherPath.Axis);
            var p02 = p1 - w1 * otherPath.Axis;
            var p11 = p2 + w2 * otherPath.Axis;
            var p12 = p11 - d1 * pathToExtend.Axis;
            var p21 = p2 - d1 * pathToExtend.Axis;
            pathToExtend.Add(AddEdgeIfUnique(p0, p01));
            pathToExtend.Add(AddEdgeIfUnique(p01, p02));
            pathToExtend.Add(AddEdgeIfUnique(p02, p11));
            pathToExtend.Add(AddEdgeIfUnique(p11, p12));
            pathToExtend.Add(AddEdgeIfUnique(p12, p21));

        }
    }
}

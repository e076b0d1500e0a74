/*
 * Builds, for each part meeting at a joint, a capped triangular prism filling the corner between
 * that part and the part before it in the start cross-section map. GetGeoms walks the map's paths
 * in order, pairs each with its predecessor (the first wraps to the last), and takes as apex the
 * node at the path's start, or at its end when the path is reversed. createExtrusion turns each
 * pair into a solid between offset start and end planes.
 */
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace BradeNor
{
    public class ButtRubJoint : Mitered_Joint
    {
        double _depth;
        public ButtRubJoint(int edgeIndex, int config, double gap, bool joinCoplanarParts, double depth) : base(edgeIndex, config, gap, joinCoplanarParts, 0.5)
        {
            _depth = depth;
        }

        public override Joint Create(int edgeIndex)
        {
            return new ButtRubJoint(edgeIndex, Config, Gap, JoinCoplanarParts, _depth);
        }

        public override GeometryBase[] GetGeoms()
        {
            var xSecMap = GetCrossSectionMap(JointEnd.Start);
            var paths = xSecMap.PathArray;
            var breps = new Brep[PartCount];
            for (int c = 0; c < PartCount; c++)
            {
                var prev = (c == 0) ? PartCount - 1 : c - 1;
                var path1 = (CrossSectionPath)paths[c];
                var path2 = (CrossSectionPath)paths[prev];
                var apex = (path1.IsPathRevesed) ? xSecMap.GetNodeByKey(path1[path1.Count - 1]).Value : xSecMap.GetNodeByKey(path1[0]).Value;
                breps[c] = createExtrusion(apex, path1, path2, xSecMap.SortPlane);
            }

            return breps;
        }

        Brep createExtrusion(Point3d apex, CrossSectionPath path1, CrossSectionPath path2, Plane plane)
        {
            var angle = Vector3d.VectorAngle(path1.Axis, path2.Axis, plane);
            // Only angles above pi plus the model angle tolerance give a wedge; any other pair
            // leaves a null entry in the array GetGeoms returns.
            if (angle < Math.PI + RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) return null;
            // The legs are long enough to reach depth across the bisector: at 240 degrees,
            // cos(120°) is -0.5, so length is 2 × depth.
            var length = Math.Abs(_depth / Math.Cos(angle / 2));
            var t1 = apex + length * path1.Axis;
            var t2 = apex + length * path2.Axis;

            var triangle = new PolylineCurve(new List<Point3d>() { apex, t1, t2, apex });
            #region offsetting on planes
            var offsetLength1 = findOffset(JointEnd.Start, (p) => { return length; });
            var offsetLength2 = findOffset(JointEnd.End, (p) => { return length; });
            var plane1 = Helpers.OffsetPlane(StartPlane, offsetLength1);
            var plane2 = Helpers.OffsetPlane(EndPlane, offsetLength2);
            // The triangle is moved onto the offset start plane, then extruded by the vector from
            // there to the apex's projection on the offset end plane.
            triangle.Translate(plane1.ClosestPoint(apex) - apex);
            var vector = plane2.ClosestPoint(apex) - triangle.PointAtStart;
            #endregion
            return Surface.CreateExtrusion(triangle, vector).ToBrep().CapPlanarHoles(PlanarityTolerance);
        }
    }
}

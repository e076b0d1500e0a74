/*
 * Trims each part with its own plane through two bottom points at independent factors x[i] and
 * x[i+1]. The plane's normal is crossed with the part's normal, so the plane contains the normal
 * direction. Each part uses two variables.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace BradeNor.Nodes
{
    public class TrimOptimizerOrtho : TrimOptimizer1
    {
        public TrimOptimizerOrtho(List<Tuple<VertexSolver, VertexSolver, Curve[]>> vertices, double gradTolerance,
            double modelTolerance) : base(vertices, gradTolerance, modelTolerance)
        {
        }

        internal override int numComponents => 2;

        internal override Plane GetPlane(double[] x, VertexSolver vs, int i)
        {
            Point3d t1 = vs.BottomCorner + vs.Vector1 * x[i], t2 = vs.BottomCorner + vs.Vector2 * x[i + 1];
            return new Plane(t1, Vector3d.CrossProduct(t2 - t1, vs.Normal));
        }

        internal override double GetArea(double[] x, VertexSolver vs, int i)
        {
            var v1 = x[i];
            var v2 = x[i + 1];

            var l1 = new Line(vs.BottomCorner + v1 * vs.Vector1, vs.BottomCorner + v2 * vs.Vector2);
            var plane = GetPlane(x, vs, i);
            var t1 = new Line(vs.TopCorner, vs.Vector1);
            var t2 = new Line(vs.TopCorner, vs.Vector2);
            Intersection.LinePlane(t1, plane, out var ct1);
            Intersection.LinePlane(t2, plane, out var ct2);
            var p2 = t1.PointAt(ct1);
            var p3 = t2.PointAt(ct2);

            // Trapezoid area: the mean of the base segment and of the segment where the plane
            // meets the lines from the top corner along Vector1 and Vector2, times Thickenss.
            // Lengths 3 and 5 with a thickness of 2 give 8.
            return (l1.Length + p2.DistanceTo(p3)) * vs.Thickenss / 2;
        }

        internal override bool isValidPlane(double[] x, int index)
        {
            for (var i = 0; i < numComponents; i++)
            {
                if (x[i + index] < 2 * _modelTolerance) return false;
            }

            return true;
        }
    }
}

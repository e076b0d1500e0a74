/*
 * Trims every part with a plane through its top corner and two bottom points at one shared factor
 * x[0] along Vector1 and Vector2. The whole node therefore has a single variable, and the index
 * argument is unused.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace BradeNor.Nodes
{
    public class TrimOptimizer2Symmetric : TrimOptimizer1
    {
        public TrimOptimizer2Symmetric(List<Tuple<VertexSolver, VertexSolver, Curve[]>> vertices, double gradTolerance, double modelTolerance) : base(vertices, gradTolerance, modelTolerance)
        {
        }

        internal override int numComponents => 1;
        internal override int numVariables => 1;

        internal override Plane GetPlane(double[] x, VertexSolver vs, int i)
        {
            var t0 = vs.TopCorner;
            var t1 = vs.BottomCorner + x[0] * vs.Vector1;
            var t2 = vs.BottomCorner + x[0] * vs.Vector2;
            return new Plane(t0, Vector3d.CrossProduct(t1 - t0, t2 - t0));
        }

        internal override double GetArea(double[] x, VertexSolver vs, int i)
        {
            var v1 = x[0];

            var l1 = new Line(vs.BottomCorner + v1 * vs.Vector1, vs.BottomCorner + v1 * vs.Vector2);
            // Half the base length times the top corner's distance to the unbounded base line,
            // which is the area of the triangle spanned by the three plane points.
            return 0.5 * l1.Length * l1.DistanceTo(vs.TopCorner, false);
        }

        internal override bool CutTopCorner => false;
        internal override bool isValidPlane(double[] x, int index)
        {
            return x[0] > 2 * _modelTolerance;
        }
    }
}

/*
 * Trims each part with its own plane through the part's top corner and two bottom points placed by
 * independent factors. Each part owns two variables starting at index i, so the variable count
 * grows with the number of parts. The area to minimise is the triangle those three points span.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace BradeNor.Nodes
{
    public class TrimOptimizer2 : TrimOptimizer1
    {
        public TrimOptimizer2(List<Tuple<VertexSolver, VertexSolver, Curve[]>> vertices, double gradTolerance,
            double modelTolerance) : base(vertices, gradTolerance, modelTolerance)
        {
        }

        internal override int numComponents => 2;

        internal override Plane GetPlane(double[] x, VertexSolver vs, int i)
        {
            var t0 = vs.TopCorner;
            var t1 = vs.BottomCorner + x[i] * vs.Vector1;
            var t2 = vs.BottomCorner + x[i + 1] * vs.Vector2;
            return new Plane(t0, Vector3d.CrossProduct(t1 - t0, t2 - t0));
        }

        internal override double GetArea(double[] x, VertexSolver vs, int i)
        {
            var v1 = x[i];
            var v2 = x[i + 1];

            var l1 = new Line(vs.BottomCorner + v1 * vs.Vector1, vs.BottomCorner + v2 * vs.Vector2);
            return 0.5 * l1.Length * l1.DistanceTo(vs.TopCorner, false);
        }

        internal override bool CutTopCorner => false;

        internal override bool isValidPlane(double[] x, int index)
        {
            for (var i = 0; i < numComponents; i++)
            {
                // The test is strict less-than, so a factor of exactly twice the model tolerance
                // still counts as valid.
                if (x[i + index] < 2 * _modelTolerance) return false;
            }

            return true;
        }
    }
}

using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace BradeNor.Nodes
{
    /// <summary>
    /// One shared factor sets both points from the bottom corner, and the plane contains the normal,
    /// so the cut stays square to the panel.
    /// </summary>
    public class TrimOptimizerOrthoSymmetric : TrimOptimizer1
    {
        public TrimOptimizerOrthoSymmetric(List<Tuple<VertexSolver, VertexSolver, Curve[]>> vertices,
            double gradTolerance, double modelTolerance) : base(vertices, gradTolerance, modelTolerance)
        {
        }

        internal override int numComponents => 1;

        internal override int numVariables => 1;

        internal override Plane GetPlane(double[] x, VertexSolver vs, int i)
        {
            Point3d t1 = vs.BottomCorner + vs.Vector1 * x[0], t2 = vs.BottomCorner + vs.Vector2 * x[0];
            return new Plane(t1, Vector3d.CrossProduct(t2 - t1, vs.Normal));
        }

        internal override double GetArea(double[] x, VertexSolver vs, int i)
        {
            var l = new Line(vs.BottomCorner + x[0] * vs.Vector1, vs.BottomCorner + x[0] * vs.Vector2);
            // Cut area is the base line length times the panel thickness.
            return l.Length * vs.Thickenss;
        }

        internal override bool isValidPlane(double[] x, int index)
        {
            return x[0] > 2 * _modelTolerance;
        }
    }
}

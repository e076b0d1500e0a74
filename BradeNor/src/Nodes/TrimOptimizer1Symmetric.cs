/*
 * Trims a node with one plane shape shared by every part, using two variables in total. x[0]
 * slides a top point from the top corner along the bisector, and x[1] places both base points at
 * the same factor along Vector1 and Vector2. The index argument is ignored, so every part reads
 * the same two values.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace BradeNor.Nodes
{
    public class TrimOptimizer1Symmetric : TrimOptimizerBase
    {
        public TrimOptimizer1Symmetric(List<Tuple<VertexSolver, VertexSolver, Curve[]>> vertices, double solverTolerance,
            double modelTolerance) : base(vertices, solverTolerance, modelTolerance)
        {
        }

        internal override int numComponents => 2;

        internal override int numVariables => 2;

        internal override Plane GetPlane(double[] x, VertexSolver vs, int i)
        {
            Point3d t0 = vs.TopCorner + vs.Bisector * x[0], t1 = vs.BottomCorner + vs.Vector1 * x[1], t2 = vs.BottomCorner + vs.Vector2 * x[1];
            return new Plane(t0, Vector3d.CrossProduct(t1 - t0, t2 - t0));
        }

        internal override double GetArea(double[] x, VertexSolver vs, int i)
        {
            var bisectorOffset = x[0];
            var baseFactor = x[1];

            var l1 = new Line(vs.BottomCorner + baseFactor * vs.Vector1, vs.BottomCorner + baseFactor * vs.Vector2);
            // Triangle area, taken as half the base length times the moved top point's distance to
            // the unbounded base line; a base of 4 and a distance of 5 give 10.
            return 0.5 * l1.Length * l1.DistanceTo(vs.TopCorner + bisectorOffset * vs.Bisector, false);
        }

        internal override bool CutTopCorner => true;

        internal override bool isValidPlane(double[] x, int index)
        {
            return x[1] > 2 * _modelTolerance;
        }
    }
}

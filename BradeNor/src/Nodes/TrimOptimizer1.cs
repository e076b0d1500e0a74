/*
 * Fits one cutting plane per VertexSolver from three consecutive entries of the parameter array x.
 * The first is a height along the bisector from the top corner, and the other two are offsets
 * along Vector1 and Vector2 from the bottom corner. GetArea measures the cut face that this plane
 * makes, and isValidPlane rejects offsets that are too small.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace BradeNor.Nodes
{
    public class TrimOptimizer1 : TrimOptimizerBase
    {
        List<Func<double[], double>> negativeFuncs = new List<Func<double[], double>>();
        public TrimOptimizer1(List<Tuple<VertexSolver, VertexSolver, Curve[]>> vertices, double solverTolerance, double modelTolerance) : base(vertices, solverTolerance, modelTolerance)
        {

        }

        internal override int numComponents => 3;

        /// <summary>
        /// The plane passes through all three points: its origin is TopCorner plus h along
        /// Bisector, and its normal is the cross product of the two bottom points taken relative to
        /// that origin, so colinear points give a zero normal.
        /// </summary>
        internal override Plane GetPlane(double[] x, VertexSolver vs, int i)
        {
            var origin = vs.TopCorner + vs.Bisector * x[i];
            var p1 = vs.BottomCorner + vs.Vector1 * x[i + 1];
            var p2 = vs.BottomCorner + vs.Vector2 * x[i + 2];
            return new Plane(origin, Vector3d.CrossProduct(p1 - origin, p2 - origin));
        }

        /// <summary>
        /// Intersects the lines from TopCorner along Vector1 and Vector2 with the plane, then
        /// applies the trapezoid formula. The bottom edge and the p1–p2 edge act as the parallel
        /// sides, and p1's distance to the unbounded bottom line is the height; for example, bottom
        /// 4, top 2 and height 3 give 9.
        /// </summary>
        internal override double GetArea(double[] x, VertexSolver vs, int i)
        {
            var h = x[i];
            var a = x[i + 1];
            var b = x[i + 2];
            var bottomLine = new Line(vs.BottomCorner + a * vs.Vector1, vs.BottomCorner + b * vs.Vector2);
            var plane = GetPlane(x, vs, i);
            var line1 = new Line(vs.TopCorner, vs.Vector1);
            var line2 = new Line(vs.TopCorner, vs.Vector2);
            Rhino.Geometry.Intersect.Intersection.LinePlane(line1, plane, out double t1);
            Rhino.Geometry.Intersect.Intersection.LinePlane(line2, plane, out double t2);

            var p1 = line1.PointAt(t1);
            var p2 = line2.PointAt(t2);
            double height = bottomLine.DistanceTo(p1, false);
            return (bottomLine.Length + p1.DistanceTo(p2)) * height / 2;
        }




        internal override bool CutTopCorner => true;

        /// <summary>
        /// Only the two offsets x[index+1] and x[index+2] are checked, and each must be at least
        /// twice the model tolerance: with a tolerance of 0.01, a value of 0.015 fails. The height
        /// x[index] is not checked.
        /// </summary>
        internal override bool isValidPlane(double[] x, int index)
        {
            for (int i = 1; i < numComponents; i++)
            {
                if (x[i + index] < 2 * _modelTolerance)
                {
                    return false;
                }
            }
            return true;
        }
    }
}

/*
 * Chooses trimming planes for the parts meeting at a node by constrained minimisation. The
 * constructor gives each distinct part a slot and turns every usable intersection curve between
 * two parts into a nonlinear inequality on the plane variables. Solve then minimises the
 * subclasses' summed GetArea under those inequalities, using an augmented Lagrangian around
 * bounded L-BFGS, and trims the parts on success. Subclasses define how variables map to a plane
 * and an area; slot k reads its values from index k * numComponents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Accord.Math.Differentiation;
using Accord.Math.Optimization;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace BradeNor.Nodes
{
    public abstract class TrimOptimizerBase
    {
        /// <summary>
        /// Slot order is the order in which parts are first seen in the constructor, and the first
        /// VertexSolver met for a part is the one kept.
        /// </summary>
        internal List<VertexSolver> _vertices;
        internal List<int> _partIndex;

        #region Constrains

        private List<NonlinearConstraint> _constrains;


        internal readonly double _solverTolerance;
        internal readonly double _gradTolerance;
        internal readonly double _modelTolerance;

        /// <summary>
        /// The largest distance from a bottom corner to an end of any kept intersection curve;
        /// Solve starts every variable at this value. It stays 0 when no curve is kept.
        /// </summary>
        private double maxDist;

        internal abstract bool CutTopCorner { get; }

        internal abstract int numComponents { get; }
        /// <summary>
        /// This is read in the base constructor through the subclass override, after all slots are
        /// registered. Overrides must not rely on subclass fields, which are not yet set at that
        /// point.
        /// </summary>
        internal virtual int numVariables => _partIndex.Count * numComponents;

        #endregion

        public TrimOptimizerBase(List<Tuple<VertexSolver, VertexSolver, Curve[]>> intersections,
            double solverTolerance, double modelTolerance)
        {
            _solverTolerance = solverTolerance;
            _modelTolerance = modelTolerance;

            _vertices = new List<VertexSolver>();
            _partIndex = new List<int>();

            // Registering every part first fixes _partIndex.Count, and so numVariables, before any
            // constraint is sized.
            foreach (var i in intersections)
            {
                IndexOf(i.Item1);
                IndexOf(i.Item2);
            }


            _constrains = new List<NonlinearConstraint>();
            // The other optimizers' planes pass through or next to the top corner and cannot clear it; the ortho ones, set
            // from the bottom corner, can, and a neighbour's top corner lying inside the form must be held like any point.
            var hinged = !(this is TrimOptimizerOrtho || this is TrimOptimizerOrthoSymmetric);
            foreach (var i in intersections)
            {
                var ivCut = i.Item1;
                var ivOwner = i.Item2;

                foreach (var intersection in i.Item3)
                {
                    // Intersection pieces that are too short, or that touch either top corner of
                    // hinged planes, produce no constraint.
                    if (intersection.GetLength() < modelTolerance) continue;

                    if (hinged && intersection.PointAtStart.EpsilonEquals(ivOwner.TopCorner, 2 * _modelTolerance)) continue;
                    if (hinged && intersection.PointAtEnd.EpsilonEquals(ivOwner.TopCorner, 2 * _modelTolerance)) continue;
                    if (hinged && intersection.PointAtStart.EpsilonEquals(ivCut.TopCorner, 2 * _modelTolerance)) continue;
                    if (hinged && intersection.PointAtEnd.EpsilonEquals(ivCut.TopCorner, 2 * _modelTolerance)) continue;

                    var d1 = Math.Max(intersection.PointAtStart.DistanceTo(ivCut.BottomCorner),
                        intersection.PointAtEnd.DistanceTo(ivCut.BottomCorner));
                    if (d1 > maxDist) maxDist = d1;

                    var d2 = Math.Max(intersection.PointAtStart.DistanceTo(ivOwner.BottomCorner),
                        intersection.PointAtEnd.DistanceTo(ivOwner.BottomCorner));
                    if (d2 > maxDist) maxDist = d2;

                    var i1 = IndexOf(ivCut);
                    var i2 = IndexOf(ivOwner);

                    var f = linePlane(new Line(intersection.PointAtStart, intersection.PointAtEnd), i1, i2);

                    // The constraint value f is evaluated on the full variable vector and must
                    // stay at or above twice the model tolerance. Its gradient comes from forward
                    // differences with a step of modelTolerance/10.
                    var forwardDifferences = new FiniteDifferences(numVariables, f, h: _modelTolerance/10);
                    
                    _constrains.Add(new NonlinearConstraint(numVariables, 
                        function:f, 
                        shouldBe: ConstraintType.GreaterThanOrEqualTo, 
                        value: 2 * modelTolerance, 
                        gradient:forwardDifferences.Gradient));
                }
            }
        }

        /// <summary>
        /// Returns the slot of vs's part, appending the part and this solver when the part is new.
        /// Parts are matched by PartIndex, not by solver instance.
        /// </summary>
        private int IndexOf(VertexSolver vs)
        {
            var i = _partIndex.IndexOf(vs.PartIndex);

            if (i == -1)
            {
                i = _partIndex.Count;
                _partIndex.Add(vs.PartIndex);
                _vertices.Add(vs);
            }

            return i;
        }


        /// <summary>
        /// Works with signed distances to p. When the segment crosses p, the endpoint on the
        /// positive side is moved to the crossing, so p1 and p2 bound the negative part, and the
        /// negative endpoint's distance is returned; distances 3 and -1 give -1, with p1 at the
        /// crossing. Otherwise the segment stays whole and the mean distance is returned.
        /// </summary>
        private double negativeSide(Line l, Plane p, out Point3d p1, out Point3d p2)
        {

            var d1 = p.DistanceTo(l.From);
            var d2 = p.DistanceTo(l.To);
            p1 = l.From;
            p2 = l.To;

            if (d1 >= 0)
            {
                if (d2 >= 0)
                    return (d1 + d2) / 2;

                Intersection.LinePlane(l, p, out var t);
                p1 = l.PointAt(t);
                return d2;
            }

            if (d2 > 0)
            {
                Intersection.LinePlane(l, p, out var t);
                p2 = l.PointAt(t);
                return d1;
            }

            return (d1 + d2) / 2;
        }

        /// <summary>
        /// Applies the same sign rule without clipping: it returns the mean when both distances are
        /// positive or neither is, otherwise the non-positive one; 2 and -0.5 give -0.5.
        /// </summary>
        private double checkPoints(Plane p, Point3d p1, Point3d p2)
        {
            var d1 = p.DistanceTo(p1);
            var d2 = p.DistanceTo(p2);

            if (d1 > 0)
            {
                if (d2 > 0) return (d1 + d2) / 2;
                return d2;
            }

            if (d2 > 0)
            {
                return d1;
            }

            return (d1 + d2) / 2;
        }


        /// <summary>
        /// Builds the constraint value for one intersection segment. The part of l on the negative
        /// side of slot i's plane is measured against slot j's plane, and the two results are
        /// combined.
        /// </summary>
        private Func<double[], double> linePlane(Line l, int i, int j)
        {
            return x =>
            {
                var v1 = _vertices[i];
                var p1 = GetPlane(x, v1, i * numComponents);

                var v2 = _vertices[j];
                var p2 = GetPlane(x, v2, j * numComponents);

                var d2 = negativeSide(l, p1, out var p3, out var p4);
                var d1 = checkPoints(p2, p3, p4);

                double f;

                // When both results are negative, or d2 is non-negative and d1 positive, the mean
                // is used; otherwise the non-negative one is. d2 = -1 with d1 = 0.5 gives 0.5, and
                // d2 = 3 with d1 = -2 gives 3.
                if (d2 < 0)
                {
                    if (d1 < 0)
                        f = (d2 + d1) / 2;
                    else
                    {
                        f = d1;
                    }
                }
                else if (d1 > 0)
                    f = (d2 + d1) / 2;
                else
                {
                    f = d2;
                }

                return f;
            };
        }


        internal abstract Plane GetPlane(double[] x, VertexSolver vs, int i);

        internal abstract double GetArea(double[] x, VertexSolver vs, int i);

        internal abstract bool isValidPlane(double[] x, int index);
        /// <summary>
        /// Returns true only when the augmented Lagrangian converges. optimum holds the solver's
        /// solution even when it does not converge, and is null when no part was registered.
        /// </summary>
        public bool Solve(double modelTolerance, double gap, out double[] optimum, Messenger messages)
        {

            // If no intersection was found, there is nothing to do
            if (_vertices.Count == 0)
            {
                optimum = null;
                return false;
            }

            Func<double[], double> fn = x =>
            {
                var sum = 0.0;
                for (var i = 0; i < _vertices.Count; i++)
                {
                    var vc = _vertices[i];
                    sum += GetArea(x, vc, i * numComponents);
                }

                return sum;
            };


            var forwardDifferences = new FiniteDifferences(numVariables, fn, h: modelTolerance / 10);
            var f = new NonlinearObjectiveFunction(numVariables, fn, forwardDifferences.Gradient);


            var maxD = Enumerable.Repeat(maxDist, numVariables).ToArray();

            // The inner bounded solver keeps every variable at or above modelTolerance, and both
            // of its tolerances scale with the model tolerance and the problem size.
            var lbfgs = new BoundedBroydenFletcherGoldfarbShanno(numVariables)
            {
                FunctionTolerance = numComponents * _modelTolerance * _modelTolerance,
                LowerBounds = Enumerable.Repeat(modelTolerance, numVariables).ToArray(),
                GradientTolerance = Math.Sqrt(numVariables) * _modelTolerance * _solverTolerance
            };

            var alm = new AugmentedLagrangian(lbfgs, f, _constrains)
            {
                NumberOfVariables = numVariables,
                MaxEvaluations = 100
            };

            alm.Minimize(maxD);

            optimum = alm.Solution;

            if (alm.Status == AugmentedLagrangianStatus.Converged)
            {
                for (var i = 0; i < _vertices.Count; i++)
                {
                    var vs = _vertices[i];
                    var pl = GetPlane(optimum, vs, i * numComponents);
                    pl = pl.OffsetPlane(-gap/2);


                    // Parts that CanTrim refuses are left untouched. When a slot's optimum fails
                    // isValidPlane, the fallback plane through the top corner is offset and used
                    // instead.
                    if (vs.CanTrim(pl))
                        if (isValidPlane(optimum, i * numComponents))
                            vs.Trim(pl);
                        else
                            vs.Trim(getZeroPlane(vs).OffsetPlane(-gap/2));
                }

                return true;
            }

            // The warning names the node through the first registered vertex.
            messages.Add($"Unable to resolve node {_vertices[0].VertexIndex}", WarningLevel.Warning);
            return false;
        }

        /// <summary>
        /// Builds a plane through the top corner, spanned by the direction to the bottom corner and
        /// by the bisector crossed with the normal.
        /// </summary>
        private Plane getZeroPlane(VertexSolver vs)
        {
            var n = Vector3d.CrossProduct(vs.Bisector, vs.Normal);
         return new Plane(vs.TopCorner, vs.BottomCorner - vs.TopCorner , n);
        }

        private double totalArea(double[] x)
        {
            var sum = 0.0;
            for (var i = 0; i < _vertices.Count; i++)
            {
                var vc = _vertices[i];
                sum += GetArea(x, vc, i * numComponents);
            }

            return sum;
        }
    }
}

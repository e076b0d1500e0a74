/*
 * Resolves overlap between parts at a vertex by trimming back the non-reflex parts. Resolve runs
 * CleanUp and stops if no pairs are left. Otherwise it cuts each non-reflex solver with a plane
 * through its top corner. It then makes repeated passes, moving the trim planes of each clashing
 * pair back by the step, until no pair intersects or 100 passes have run. GetCutter moves the base
 * cutting plane so its origin sits midway between the stock's faces. The node returns no breps of
 * its own.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace BradeNor
{
    /// <summary>
    /// Remove the cube created by the overlap of two edges.
    /// </summary>
    public class OrthogonalNode : BasicNode
    {
        double _step;

        /// <summary>
        /// The base constructor gets 0 as its third argument; _step is the distance a trim plane
        /// moves back on each pass.
        /// </summary>
        public OrthogonalNode(int vertIndex, int config, double offset, bool cleanup,double step) : base(vertIndex, config, 0,cleanup, offset)
        {
            _step = step;
        }

        public override Node Create(int vertIndex)
        {
            return new OrthogonalNode(vertIndex, Config, VertexOffset, CleanUpNode, _step);
        }

        public override Brep[] GetBreps()
        {
            return new Brep[]{};
        }

        internal override Plane GetCutter(VertexSolver cutter, VertexSolver stock, int topOrBottom)
        {
            var plane = base.GetCutter(cutter,stock, topOrBottom);
            Intersection.PlanePlane(plane, stock.TopPlane, out var topline);
            Intersection.PlanePlane(plane, stock.BottomPlane, out var bottomLine);
            // Averaging the start points of the top and bottom lines puts the origin between the
            // two faces; the plane holds the top line's direction and the stock normal.
            var from = 0.5 * (topline.From + bottomLine.From);
            var target = new Plane(from, topline.Direction, stock.Normal);
            // Flipped when needed so its normal faces the same way as the base cutter's.
            if (target.Normal * plane.Normal < 0) target.Flip();
            return target;
        }


        internal override void Resolve(Messenger messages)
        {
            var notCleans = CleanUp(messages);
            if (notCleans.Count == 0) return;//no change required.

            var trimmed = new Dictionary<int, Plane>();

            foreach (var v in Solvers.Values)
            {
                if (v.AngleType == AngleType.NonReflex)
                {
                    var trim = new Plane(v.TopCorner, Vector3d.CrossProduct(v.Bisector, v.Normal), v.Normal);
                    // If the bottom corner lies on the positive side, the origin moves to it, so
                    // neither corner ends up on the positive side of the trim plane.
                    if (trim.DistanceTo(v.BottomCorner) > 0) trim.Origin = v.BottomCorner;
                    trimmed.Add(v.PartIndex, trim);
                    v.Trim(trimmed[v.PartIndex]);
                }
            }

            var maxPasses = 100;
            var pass = 0;
            while (notCleans.Count > 0 && pass < maxPasses)
            {//break the loop if not all can be satisified in 100 iterations.

                var t = 0;
                pass++;
                // A copy is looped over so pairs can be removed from notCleans; t is the current
                // pair's index in the shrinking list and advances only when a pair stays.
                foreach (var pair in new List<Tuple<VertexSolver, VertexSolver>>(notCleans))
                {
                    var solver1 = pair.Item1;
                    var solver2 = pair.Item2;

                    // Intersect finds no clash where what is left of the first form lies wholly inside the second
                    // one's sides, so both orders are asked.
                    var intersects = VertexSolver.Intersect(solver1, solver2, out Curve[] pln) || VertexSolver.Intersect(solver2, solver1, out pln);
                    if (intersects)
                    {
                        if (solver1.AngleType == AngleType.NonReflex)
                        {
                            // The stored plane is offset by -_step and the solver retrimmed; if
                            // this alone clears the pair, the second solver is not trimmed on this
                            // pass.
                            trimmed[solver1.PartIndex] = Helpers.OffsetPlane(trimmed[solver1.PartIndex], -_step);
                            solver1.Trim(trimmed[solver1.PartIndex]);

                            if (!VertexSolver.Intersect(solver1, solver2, out pln) && !VertexSolver.Intersect(solver2, solver1, out pln))
                            {
                                notCleans.RemoveAt(t);
                                continue;
                            }
                        }

                        if (solver2.AngleType == AngleType.NonReflex)
                        {
                            trimmed[solver2.PartIndex] = Helpers.OffsetPlane(trimmed[solver2.PartIndex], -_step);
                            solver2.Trim(trimmed[solver2.PartIndex]);
                        }
                        t++;
                    }
                    else
                    {
                        notCleans.RemoveAt(t);
                    }
                }
            }
        }


    }
}

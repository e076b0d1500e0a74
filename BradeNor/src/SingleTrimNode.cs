/*
 * A node whose joints are resolved by trimming the parts that collide at its vertex. Resolve takes
 * the interfering solver pairs from CleanUp, intersects each pair, and picks one of six trim
 * optimizers from the cutOrtho, cutTop and symmetricCut flags. When the optimizer succeeds in
 * symmetric mode, it also trims every remaining non-reflex solver with a plane derived from the
 * optimizer results. This node type produces no breps of its own.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using BradeNor.Nodes;

namespace BradeNor
{
    public class SingleTrimNode: BasicNode
    {
        /// <summary>
        /// Tolerance handed to whichever trim optimizer is chosen, alongside the absolute
        /// tolerance.
        /// </summary>
        double _funcTol;

        bool _cutTop;

        bool _cutOrtho;

        bool _symmetricCut;

        public SingleTrimNode(int vertIndex,int config, double offset, bool cleanup, double vertexOffset,
            double funcTol,bool cutTop,bool cutOrtho,bool symmetricCut)
            : base(vertIndex, config, offset, cleanup, vertexOffset)
        {
            _funcTol = funcTol;
            _cutOrtho = cutOrtho;
            _cutTop = cutTop;
            _symmetricCut = symmetricCut;
        }




        /// <summary>
        /// Copies every setting of this node into a new node for another vertex index.
        /// </summary>
        public override Node Create(int vertIndex)
        {
            return new SingleTrimNode( vertIndex,  Config,  Gap,  CleanUpNode, VertexOffset,  _funcTol,  _cutTop, _cutOrtho, _symmetricCut);
        }

        public override Brep[] GetBreps()
        {
            return new Brep[0];
        }

        /// <summary>
        /// Treats two solvers as equal when they share a PartIndex; the hash is that index, so
        /// equal solvers hash alike.
        /// </summary>
        class vertexSolverComparer : IEqualityComparer<VertexSolver>
        {
            public bool Equals(VertexSolver x, VertexSolver y)
            {
                return x.PartIndex == y.PartIndex;
            }

            public int GetHashCode(VertexSolver obj)
            {
                return obj.PartIndex;
            }
        }
        internal override void Resolve(Messenger messages)
        {
            //cleanup

            var cuts = CleanUp(messages);
            // With no interfering pairs there is nothing to trim.
            if (cuts.Count == 0)
                return;

            //now add all of  them together.

            TrimOptimizerBase trimOptimizerBase;
            var intersections = new List<Tuple<VertexSolver, VertexSolver, Curve[]>>();
            foreach (var cut in cuts)
            {
                Curve[] crvs;
                // Only pairs whose intersection succeeds, together with their intersection curves,
                // reach the optimizer.
                if (VertexSolver.IntersectOLD(cut.Item1, cut.Item2, out crvs))
                {
                    intersections.Add(new Tuple<VertexSolver, VertexSolver, Curve[]>(cut.Item1, cut.Item2, crvs));
                }
            }

            // cutOrtho takes precedence over cutTop, and symmetricCut picks the symmetric variant
            // of each optimizer. For example, cutOrtho false, cutTop true and symmetricCut true
            // gives TrimOptimizer1Symmetric.
            if (_cutOrtho)
            {
                if (_symmetricCut)
                    trimOptimizerBase = new TrimOptimizerOrthoSymmetric(intersections,_funcTol, AbsoluteTolerance);
                else
                    trimOptimizerBase = new TrimOptimizerOrtho(intersections,_funcTol, AbsoluteTolerance);

            }
            else
            {
                if (_cutTop)
                {
                    if (_symmetricCut)
                        trimOptimizerBase = new TrimOptimizer1Symmetric(intersections, _funcTol, AbsoluteTolerance);
                    else
                        trimOptimizerBase = new TrimOptimizer1(intersections, _funcTol, AbsoluteTolerance);
                }
                else
                {
                    if ( _symmetricCut)
                        trimOptimizerBase = new TrimOptimizer2Symmetric(intersections, _funcTol, AbsoluteTolerance);
                    else
                        trimOptimizerBase = new TrimOptimizer2(intersections, _funcTol, AbsoluteTolerance);
                }

            }

            double[] results;
            // The optimizer writes its solution values into results, which are reused below to
            // build planes for the solvers it did not cover.
            var solved = trimOptimizerBase.Solve(AbsoluteTolerance, Gap, out results, messages);

            if (solved && _symmetricCut)
            {
                //now we know all the other vertices are symmetric
                foreach (var s in Solvers.Values)
                {
                    // Only non-reflex solvers whose part the optimizer did not handle get the
                    // extra trim.
                    if (s.AngleType == AngleType.NonReflex && !trimOptimizerBase._partIndex.Contains(s.PartIndex))
                    {
                        var plane = trimOptimizerBase.GetPlane(results,s,0);
                        

                        // Shifts the plane back by half the gap, giving a clearance of Gap/2 on
                        // this side.
                        plane = Helpers.OffsetPlane(plane,-Gap/2);

                        // A plane that cannot trim this solver is skipped without comment. A trim
                        // that is attempted and fails produces a warning instead of an exception,
                        // and the remaining solvers are still processed.
                        if (s.CanTrim(plane))
                        {
                            if (!s.Trim(plane))
                                messages.Add(string.Format("Unable to resolve node {0} of part {1}. You may increase the gap amount and try again.", VertexIndex, s.PartIndex), WarningLevel.Warning);
                            
                        }
                        
                    }
                }
            }
        }

    }
}

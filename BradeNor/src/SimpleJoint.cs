using Rhino.Geometry;
using BradeNor.Simulation;
using System.Collections.Generic;

namespace BradeNor
{
    public abstract class SimpleJoint : Joint
    {
        protected SimpleJoint(int edgeIndex, int config, double gap, double extension, bool joinCoplanarParts, double angleTolerance) : base(edgeIndex, config, gap, extension, joinCoplanarParts, angleTolerance)
        {
        }

        internal override IEnumerable<Brep> GetGeometry(VertexSolver start, VertexSolver end, out Curve top, out Curve bottom, ref Messenger messenger)
        {
            // Geometry always comes from the cross-section map of the start end, looked up by the
            // start vertex's part.
            var breps = ((CrossSectionPath)GetCrossSectionMap(JointEnd.Start).GetPathByKey(start.PartIndex)).GetBreps(start.OutgoingPlane,
                end.IncomingPlane, out LineCurve topEdge, out LineCurve bottomEdge);

            top = topEdge;
            bottom = bottomEdge;

            return breps;
        }

        public override GeometryBase[] GetGeoms()
        {
            return null;
        }

        public override IFittingSpace GetFittingSpace(int movingpart, int fixedPart)
        {
            return base.GetFittingSpace(movingpart, fixedPart);
        }

        /// <summary>
        /// Computes the fitting space between two parts of the joint. The second fitting pass will position the second part of the connection, the fitting space is used to match it to the first part.
        /// </summary>
        /// <param name="movingpart">The part that should be moved.</param>
        /// <param name="fixedPart">The part that is static and not moving in the connection.</param>
        /// <returns>Returns a set of fitting solutions that can be used for the second positioning pass of the construction sequence simulation.</returns>
        internal IFittingSpace ButtJointBasedFittingSpace(int movingpart, int fixedPart)
        {
            // The base fitting space is narrowed further only when the moving part is not placed
            // before the fixed part.
            IFittingSpace fs = getFittingSpace(movingpart, fixedPart);

            //Determine if top or bottom side of part should be connecting.
            var pathA = (CrossSectionPath)GetCrossSectionMap(JointEnd.Start).GetPathByKey(movingpart);
            var pathB = (CrossSectionPath)GetCrossSectionMap(JointEnd.Start).GetPathByKey(fixedPart);
            var aAxis = pathA.Axis;

            if (!IsBefore(movingpart, fixedPart))
            {
                // The face of the fixed part whose normal runs with the moving part's axis decides
                // the contact side.
                if (aAxis * pathB.BottomPlane.Normal > 0)
                {
                    fs = fs.Add(pathB.BottomPlane.Normal);
                }
                else
                {
                    fs = fs.Add(pathB.TopPlane.Normal);
                }
            }

            return fs;
        }
    }
}

/*
 * Supplies the orthogonal variant of a finger joint. Each base-map hook builds a butt-joint
 * cross-section map, either by wrapping a ButtJointMap in OrthogonalButtMap or by calling
 * CrossSectionFactory.CreateOrthoButtJointManifoldMap. Create copies the joint's settings to a new
 * edge index. GetFittingSpace collects directions for a moving part against a fixed part from the
 * fitting direction, the joint direction and the cross-section axes at the joint's start.
 */
using System.Linq;

using Rhino;
using Rhino.Geometry;

namespace BradeNor
{
    public class OrthogonalFingerJoint : FingerJoint
    {
        public OrthogonalFingerJoint(int edgeIndex, int config, double gap, double extension, bool joinCoplanarParts, double angleTolerance, int count, double spacing, bool keepConsistency)
            :base(edgeIndex, config, gap, extension, joinCoplanarParts, angleTolerance, count, spacing, keepConsistency)
        {}

        internal override CrossSectionMap CreateBaseMap(CrossSectionMap map)
        {
            return (new OrthogonalButtMap(new ButtJointMap(map)));
        }

        internal override CrossSectionMap CreateBaseMap(Part[] parts)
        {
            var map = new ButtJointMap(parts, this, JoinCoplanarParts, Gap, Extension, false, false, AngleTolerance);
            return (new OrthogonalButtMap(map));
        }

        internal override CrossSectionMap CreateNonManifoldBaseMap(ref Messenger messenger)
        {
            return CrossSectionFactory.CreateOrthoButtJointManifoldMap(ref messenger,
                Parts.Values.ToArray(), this, Config, JoinCoplanarParts, Gap, Extension,
                AngleTolerance);
        }

        internal override CrossSectionMap CreateManifoldBaseMap(ref Messenger messenger)
        {
            // The manifold and non-manifold hooks make the same factory call, so both cases
            // produce the same kind of map.
            return CrossSectionFactory.CreateOrthoButtJointManifoldMap(ref messenger,
                Parts.Values.ToArray(), this, Config, JoinCoplanarParts, Gap, Extension,
                AngleTolerance);
        }

        public override Joint Create(int edgeIndex)
        {
            // The finger count, spacing and consistency flag are passed on, so the joint built for
            // edgeIndex keeps these settings.
            return new OrthogonalFingerJoint(edgeIndex, Config, Gap, Extension, JoinCoplanarParts, AngleTolerance, _fingerCount, _spacing, _keepConsistency);
        }

        /// <summary>
        /// With a single cross-section map the base class answers; otherwise allowed directions
        /// come from the moving part's fitting direction or, lacking one, both ways along the joint
        /// direction.
        /// </summary>
        public override Simulation.IFittingSpace GetFittingSpace(int movingPart, int fixedPart)
        {
            if (CrossSectionMaps.Count == 1)
                return base.GetFittingSpace(movingPart, fixedPart);

            var fittingDirection = Parts[movingPart].FittingDirection;
            // The space starts empty, and the value returned by each Add is assigned back to it.
            Simulation.IFittingSpace space = new Simulation.FittingSpace();

            if (fittingDirection.Length > 0.0)
            {
                // The recorded direction is perpendicular to both the fitting direction and the
                // moving part's normal; only this one sense is added.
                Vector3d x =
                    Vector3d.CrossProduct(fittingDirection, Parts[movingPart].Normal);
                space = space.Add(x);
            }
            else
            {
                // Without a fitting direction, both senses along JointDirection are recorded.
                space = space.Add(JointDirection);
                space = space.Add(-JointDirection);
            }

            //the axis that prevent moving  the moving part
            var csMap_start = GetCrossSectionMap(JointEnd.Start);
            // Both paths come from the map at the joint's start; the casts throw if a path is
            // another type.
            var fixedPartCSPath = (CrossSectionPath) csMap_start.GetPathByKey(fixedPart);
            var movingPartCSPath = (CrossSectionPath) csMap_start.GetPathByKey(movingPart);
            // Moving against the fixed part's axis would push into it, so that direction is
            // recorded.
            space = space.Add(-fixedPartCSPath.Axis);

            //the axis that prevent moving of out of the joint
            if (Vector3d.VectorAngle(fixedPartCSPath.Axis, movingPartCSPath.Axis) < RhinoMath.HalfPI)
            {
                // Axes less than 90 degrees apart: if the moving axis has a positive dot product
                // with the fixed top normal, that top normal is recorded; otherwise the bottom
                // normal is.
                if (movingPartCSPath.Axis * fixedPartCSPath.TopPlane.Normal > 0.0)
                {
                    space = space.Add(fixedPartCSPath.TopPlane.Normal);
                }
                else
                {
                    space = space.Add(fixedPartCSPath.BottomPlane.Normal);
                }
            }
            else
            {
                // Axes 90 degrees or more apart: the moving part's own axis is recorded instead.
                space = space.Add(movingPartCSPath.Axis);
            }

            return space;
        }
    }
}

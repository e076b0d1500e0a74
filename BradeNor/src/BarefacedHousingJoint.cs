using System.Linq;
using BradeNor.Simulation;

namespace BradeNor
{
    /// <summary>
    /// Housing joint with bareface support.
    /// </summary>
    public class BarefacedHousingJoint : SimpleJoint
    {
        /// <summary>
        /// Joint width and depth, which Create copies to new joints.
        /// </summary>
        private readonly double _width;
        private readonly double _depth;

        /// <summary>
        /// Creates a new Joint Object.
        /// </summary>
        /// <param name="edgeIndex">The index of the connecting edge of the joint object.</param>
        /// <param name="config">The configuration of the joint</param>
        /// <param name="gap">The gap between the two segments.</param>
        /// <param name="extension">Segment extension at ends of the joint path.</param>
        /// <param name="joinCoplanarParts">Should neighbouring parts with parallel normals joint coplanar or maintain a relative angel with each other?</param>
        /// <param name="angleTolerance">Angle Tolerance.</param>
        /// <param name="width">The width of the joint</param>
        /// <param name="depth">The depth of the joint (from inner side to outer side!)</param>
        public BarefacedHousingJoint(int edgeIndex, int config, double gap, double extension, bool joinCoplanarParts, double angleTolerance, double width, double depth) :
            base(edgeIndex, config, gap, extension, joinCoplanarParts, angleTolerance)
        {
            _depth = depth;
            _width = width;
        }

        /// <summary>
        /// Creates a new joint object of the same type.
        /// </summary>
        public override Joint Create(int edgeIndex)
        {
            return new BarefacedHousingJoint(edgeIndex, Config, Gap, Extension, JoinCoplanarParts, AngleTolerance, _width, _depth);
        }

        /// <summary>
        /// A single barefaced housing map under key 0 covers the entire joint.
        /// </summary>
        internal override void GenerateCrossSection(ref Messenger messenger)
        {
            CrossSectionMaps.Add(0, CrossSectionFactory.CreateBarefacedHousingMap(ref messenger, Parts.Values.ToArray(), this, Config, JoinCoplanarParts, Gap, Extension, _width, _depth, AngleTolerance));
        }

        /// <summary>
        /// Fitting uses the butt-joint fitting space.
        /// </summary>
        public override IFittingSpace GetFittingSpace(int movingpart, int fixedPart)
        {
            return ButtJointBasedFittingSpace(movingpart, fixedPart);
        }
    }
}

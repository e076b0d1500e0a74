/*
 * Butt joint for parts that meet at right angles. Create copies the settings to another edge
 * index, GenerateCrossSection stores one map under key 0 built by the factory from all parts, and
 * GetFittingSpace always throws.
 */
using System.Linq;

using Rhino.Geometry;
namespace BradeNor
{
    /// <summary>
    /// For matching to faces, while faces are orthogonal to each other
    /// </summary>
    public class OrthogonalButt_Joint : SimpleJoint
    {
        public OrthogonalButt_Joint(int edgeIndex, int config, double gap, double extension, bool joinCoplanarParts, double angleTolerance)
            :base(edgeIndex, config, gap, extension, joinCoplanarParts, angleTolerance)
        {}
        public override Joint Create(int edgeIndex)
        {
            return new OrthogonalButt_Joint(edgeIndex, Config, Gap, Extension, JoinCoplanarParts, AngleTolerance);
        }
        /// <summary>
        /// Key 0 holds the single map that the factory builds from every part of the joint.
        /// </summary>
        internal override void GenerateCrossSection(ref Messenger messenger)
        {
            CrossSectionMaps.Add(0, CrossSectionFactory.CreateOrthoButtJointManifoldMap(ref messenger,
                Parts.Values.ToArray(), this, Config, JoinCoplanarParts, Gap, Extension,
                AngleTolerance));
        }

        public override Simulation.IFittingSpace GetFittingSpace(int movingpart, int fixedPart)
        {
            throw new EndoskeletonExceptions("Simulation of Orthogonl Butt Joint is not implemented!");
        }
    }
}

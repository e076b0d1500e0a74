/*
 * Builds a joint from two custom profiles, one per segment list, both generated over the joint
 * length with the same fixed-length flag and profile count. GetGeoms joins the breps of the first
 * two stored profiles into one set; fitting-space simulation is not supported.
 */
using Rhino.Geometry;
using System.Collections.Generic;
using System.Linq;
using BradeNor.Simulation;

namespace BradeNor
{
    public class Hybrid_Joint : AbstractCustomProfile_Joint
    {
        JointProfileSegment[] _segments1;
        JointProfileSegment[] _segments2;
        public Hybrid_Joint(int edgeIndex, int config, double gap, double extension, bool joinCoplanarParts,
            double angleTolerance, IEnumerable<JointProfileSegment> segments1, IEnumerable<JointProfileSegment> segments2,
            bool fixedLength, int count)
            : base(edgeIndex, config, gap, extension, joinCoplanarParts, angleTolerance)
        {
            // Segment sequences are read into arrays here, and Create passes these same arrays to
            // each new joint.
            _segments1 = segments1.ToArray();
            _segments2 = segments2.ToArray();
            FixedLength = fixedLength;
            ProfileCount = count;
        }

        public override Joint Create(int edgeIndex)
        {
            return new Hybrid_Joint(edgeIndex, Config, Gap, Extension, JoinCoplanarParts, AngleTolerance, _segments1, _segments2, FixedLength, ProfileCount);
        }
        public override GeometryBase[] GetGeoms()
        {
            // Null until JointProfiles exists; after that at least two profiles are expected,
            // taken in the order of its Values.
            if (JointProfiles == null) return null;
            var profiles = JointProfiles.Values.ToArray();
            var breps1 = profiles[0].GetBreps(true);
            var breps2 = profiles[1].GetBreps(true);
            return Brep.JoinBreps(breps1.Concat(breps2), AbsoluteTolerance);
        }

        internal override void BuildJointProfiles(out IProfile profile1, out IProfile profile2)
        {
            profile1 = CustomProfileJoint.GenerateProfile(_segments1, Length, FixedLength, ProfileCount, AbsoluteTolerance, null);
            profile2 = CustomProfileJoint.GenerateProfile(_segments2, Length, FixedLength, ProfileCount, AbsoluteTolerance, null);
        }
        public override IFittingSpace GetFittingSpace(int movingpart, int fixedPart)
        {
            // Every call throws EndoskeletonExceptions.
            throw new EndoskeletonExceptions("Simulation of Hybrid Joint is not implemented!");
        }

    }
}

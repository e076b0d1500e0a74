/*
 * A joint profile segment built directly from a supplied curve. Its height is fixed at 1 and
 * rebuilding does nothing, so the curve given at construction, or copied from another segment,
 * stays as the base curve.
 */
using Rhino.Geometry;

namespace BradeNor
{
    public class CustomFullSegment : JointProfileSegment
    {
        public CustomFullSegment(SegmentType type, Curve curve) : base(type, curve)
        { }

        public CustomFullSegment(CustomFullSegment cs) : base(cs)
        {}

        internal override JointProfileSegment Clone()
        {
            return new CustomFullSegment(this);
        }

        internal override void ReBuildBaseCurve()
        {
        }

        internal override double Height
        {
            get
            {
                return 1;
            }
        }
    }
}

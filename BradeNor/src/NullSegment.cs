/*
 * A Zero-type segment for a plain span: a line along X of the given length, refitted as a straight
 * line between any two points, with height 0 and nothing to rebuild. Height 0 is what
 * ArrayJointProfile.HasMiteredSegment counts as mitered.
 */
using Rhino.Geometry;

namespace BradeNor
{
    public class NullSegment : JointProfileSegment
    {
        public NullSegment(double length) : 
            base(SegmentType.Zero, 
                    new LineCurve(Point3d.Origin, Point3d.Origin + length * Vector3d.XAxis)){}
        internal override double Height
        {
            get
            {
                return 0;
            }
        }
        internal override void ReBuildBaseCurve()
        {
        }

        public NullSegment(NullSegment seg) : base(seg)
        {
        }

        protected override void Fit(Point3d p1, Point3d p2)
        {
            BaseCurve = new LineCurve(p1, p2);
        }

        internal override JointProfileSegment Clone()
        {
            return new NullSegment(this);
        }

        internal override void ReBuildSegment(Messenger messages)
        {
        }
    }
}

/*
 * A joint profile segment defined by a supplied curve and a chosen height. Its middle curve is
 * refitted between two points, and its solid is assembled from face sets picked by segment type,
 * joined, and trimmed by the cutter plane.
 */
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System.Collections.Generic;

namespace BradeNor
{
    public class CustomHalfSegment : JointProfileSegment
    {
        public CustomHalfSegment(SegmentType type, Curve curve,double height) : base(type, curve)
        {
            _height = height; 
        }

        public CustomHalfSegment(CustomHalfSegment cs) : base(cs)
        {
            _height = cs._height;
        }

        internal override JointProfileSegment Clone()
        {
            return new CustomHalfSegment(this);
        }

        internal override void ReBuildBaseCurve()
        {
        }

        internal override double Height 
        {
            get
            {
                return _height;
            }
        }


        double _height = 1;

        protected override void Fit(Point3d p1, Point3d p2)
        {
            // Points closer than the tolerance leave no usable span, so both curves are cleared
            // before the exception is thrown.
            if (p1.DistanceTo(p2) > AbsoluteTolerance)
            {
                MidCurve = MidCurve.Fit(p1, p2);
                BaseCurve = MidCurve.ToCurve();
            }
            else
            {
                MidCurve = null;
                BaseCurve = null;
                throw new EndoskeletonExceptions_InvalidJointProfile("", "Segment is too short", -1);
            }
        }

        internal override Brep GetGeometry(out Curve intersectionCurve, bool backface)
        {
            List<Brep> SegmentGeometry = new List<Brep>();
            // A Positive segment of height 1 omits its back face, and a Negative one omits the
            // top. The bottom is added only for non-Positive segments when backface is true.
            if (SegmentType != SegmentType.Positive || Height != 1)
            {
                SegmentGeometry.AddRange(BackFace);
            }
            SegmentGeometry.AddRange(FrontFace);
            if (SegmentType != SegmentType.Negative)
            {
                SegmentGeometry.AddRange(TopFace);
            }
            if (SegmentType != SegmentType.Positive && backface)
            {
                SegmentGeometry.AddRange(BottomFace);
            }

            var joinedGeometry = Brep.JoinBreps(SegmentGeometry, AbsoluteTolerance);
            // Anything other than exactly one joined solid returns null with no intersection
            // curve.
            if (joinedGeometry == null || joinedGeometry.Length != 1)
            {
                intersectionCurve = null;
                return null;
            }

            Curve[] profileIntersection;
            Point3d[] pp;

            Intersection.BrepPlane(joinedGeometry[0], Cutter, AbsoluteTolerance, out profileIntersection, out pp);

            var joinedIntersectionCurve = Curve.JoinCurves(profileIntersection, AbsoluteTolerance);

            // The cutter section must join into one curve, which is then closed with a line to
            // form the outline.
            if (joinedIntersectionCurve == null || joinedIntersectionCurve.Length != 1)
            {
                throw new EndoskeletonExceptions_InvalidJointProfile("JointProfile.GetGeometry()", "Unable to create geometry", -1);
            }

            intersectionCurve = Helpers.CloseByLine(joinedIntersectionCurve[0], AbsoluteTolerance, out LineCurve tempJoinLine);

            // Only the first trimmed piece is kept, and it is stored as Geometry.
            var trims = joinedGeometry[0].Trim(Cutter, AbsoluteTolerance);

            Geometry = trims[0];

            return Geometry;
        }
        
    }
}

/*
 * Declares a joint profile made of JointProfileSegment items. Segments can be appended or pushed
 * and the first and last read back. The profile can be flipped, or transformed with positive,
 * negative and zero Transforms, a cutter plane and an offset, reporting through a Messenger. It
 * returns Breps, its top and bottom Poly_Curves, termination planes per JointEnd and a
 * HasMiteredSegment flag.
 */
using System.Collections.Generic;
using Rhino.Geometry;

namespace BradeNor
{
    public interface IProfile
    {
        List<Brep> GetGeometry(out Poly_Curve top, out Poly_Curve bottom, out List<Curve> intersectionCurves);
        double Length { get; }
        Point3d Origin { get; }
        Plane Cutter { get; }
        Plane GetTerminationPlane(JointEnd jointEnd);
        JointProfileSegment FirstSegment { get; }
        JointProfileSegment LastSegment { get; }
        IProfile Flip();
        void TransformTo(Transform positiveTR, Transform negativeTR, Transform zeroTR, Plane cutter, double profileOffset, Messenger messages);
        void Append(JointProfileSegment segment);
        void Push(JointProfileSegment segment);
        IEnumerable<Brep> GetBreps(bool positive);
        double AbsoluteTolerance { get; set; }
        Poly_Curve ToPoly_Curve();
        bool HasMiteredSegment { get; }

    }

    public enum IsFlipped
    {
        No,
        Yes
    }
}

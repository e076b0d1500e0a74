/*
 * Builds a finger from the cross-section's own breps cut between two planes, each half a finger
 * from midPoint along the joint axis, in place of side and base planes. Planar caps come from the
 * regions where this profile and the next finger's profile differ. The top and bottom outline
 * curves from GetBreps are appended to the shared curves. Offset alternates the sign of the size
 * change from one finger to the next.
 */
using System;
using System.Collections.Generic;

using Rhino;
using Rhino.Geometry;

namespace BradeNor
{
    public class GenericFinger : FingerBase
    {
        internal double _gap;

        public GenericFinger(CrossSectionPath crossSection, Vector3d translation, Vector3d fittingDirection, double size, bool edgeValue, double planarityTolerance, double distanceTolerance) : base(crossSection, translation, fittingDirection, size, edgeValue, planarityTolerance, distanceTolerance)
        {
        }

        /// <summary>
        /// Closes each profile into a region by running far out along Axis through a top and a
        /// bottom corner. The two differences then hold only the area where the two profiles
        /// disagree.
        /// </summary>
        private void createCaps(List<Brep> result, FingerBase next)
        {
            var thickness = CrossSection.Thickness;
            // The reach is the thickness plus ten times the distance between the front and back
            // limits: with thickness 2 and limits 5 apart it is 52.
            var dist = thickness +
                       Math.Abs(CrossSection.FrontLimit.DistanceTo(CrossSection.BackLimit.Origin)) * 10;
            var topCorner = TopPlane.ClosestPoint(CrossSection.CrossSectionPlane.Origin) + dist * CrossSection.Axis;
            var bottomCorner = BottomPlane.ClosestPoint(topCorner);

            Polyline continuation1 = new Polyline {CrossSection.OffsetProfile.PointAtStart, topCorner, bottomCorner, CrossSection.OffsetProfile.PointAtEnd};

            // The corner order is reversed from continuation1, so the polyline runs from the next
            // profile's end back to its start.
            Polyline continuation2 = new Polyline {next.CrossSection.OffsetProfile.PointAtEnd, bottomCorner, topCorner, next.CrossSection.OffsetProfile.PointAtStart};

            var closedCrv1 = Curve.JoinCurves(new List<Curve>
                {CrossSection.OffsetProfile, continuation1.ToPolylineCurve()}, DistanceTolerance);

            var closedCrv2 = Curve.JoinCurves(new List<Curve>
                {next.CrossSection.OffsetProfile, continuation2.ToPolylineCurve()}, DistanceTolerance);

            var diff = Curve.CreateBooleanDifference(closedCrv1[0], closedCrv2[0], DistanceTolerance);
            if (diff != null && diff.Length != 0)
            {
                var result1 = Brep.CreatePlanarBreps(diff, PlanarityTolerance);
                if (result1 != null)
                {
                    // The profiles are untranslated, so the caps move by Translation plus half a
                    // finger along the joint axis to sit on the finger's far face.
                    Array.ForEach(result1,
                        b => { b.Translate(Translation + 0.5 * FingerSize * JointAxis); });
                    result.AddRange(result1);
                }
            }

            var diff1 = Curve.CreateBooleanDifference(closedCrv2[0], closedCrv1[0], DistanceTolerance);
            if (diff1 != null && diff1.Length != 0)
            {
                var result2 = Brep.CreatePlanarBreps(diff1, PlanarityTolerance);
                if (result2 != null)
                {
                    Array.ForEach(result2, b =>
                    {
                        // The reverse difference is flipped so its normals face the other way from
                        // the first set of caps.
                        b.Flip();
                        b.Translate(Translation + 0.5 * FingerSize * JointAxis);
                    });
                    result.AddRange(result2);
                }
            }
        }

        public override List<Brep> BuildGeometry(FingerBase next,
            ref Poly_Curve topPolylineCurve, ref Poly_Curve bottomPolylineCurve)
        {
            var results = new List<Brep>();

            // midPoint already includes Translation, so these two planes bracket the finger at ∓
            // half its size along the joint axis.
            var firstCrossSection = Helpers.CopyAndMove(CrossSection.CrossSectionPlane,
                midPoint - 0.5 * FingerSize * JointAxis);
            var secondCrossSection = Helpers.CopyAndMove(CrossSection.CrossSectionPlane,
                midPoint + 0.5 * FingerSize * JointAxis);

            results.AddRange(CrossSection.GetBreps(firstCrossSection, secondCrossSection,
                out LineCurve outlineCurveStart, out LineCurve outlineCurveEnd));

            if (!(outlineCurveStart is null))
            {
                topPolylineCurve.Append(outlineCurveStart, out LineCurve _);
            }

            if (!(outlineCurveEnd is null))
            {
                bottomPolylineCurve.Append(outlineCurveEnd, out LineCurve _);
            }

            createCaps(results, next);
            return results;
        }

        /// <summary>
        /// The same as the middle overload, except the body starts at startPlane in place of the
        /// near half-size plane.
        /// </summary>
        public override List<Brep> BuildGeometry(Plane startPlane, FingerBase second,
            ref Poly_Curve topPolylineCurve, ref Poly_Curve bottomPolylineCurve)
        {
            var results = new List<Brep>();


            var secondCrossSection = Helpers.CopyAndMove(CrossSection.CrossSectionPlane,
                midPoint + 0.5 * FingerSize * JointAxis);

            results.AddRange(
                CrossSection.GetBreps(startPlane, secondCrossSection, out LineCurve outlineCurveStart,
                    out LineCurve outlineCurveEnd)
            );
            if (!(outlineCurveStart is null))
            {
                topPolylineCurve.Append(outlineCurveStart, out LineCurve _);
            }

            if (!(outlineCurveEnd is null))
            {
                bottomPolylineCurve.Append(outlineCurveEnd, out LineCurve _);
            }

            createCaps(results, second);
            return results;
        }

        /// <summary>
        /// The last finger runs from its near plane to endPlane and gets no caps, since no next
        /// profile exists.
        /// </summary>
        public override List<Brep> BuildGeometry(Plane endPlane, ref Poly_Curve topPolylineCurve,
            ref Poly_Curve bottomPolylineCurve)
        {
            var results = new List<Brep>();
            var firstCrossSection = Helpers.CopyAndMove(CrossSection.CrossSectionPlane,
                midPoint - 0.5 * FingerSize * JointAxis);

            results.AddRange(
                CrossSection.GetBreps(firstCrossSection, endPlane, out LineCurve outlineCurveStart,
                    out LineCurve outlineCurveEnd)
            );

            if (!(outlineCurveStart is null))
            {
                topPolylineCurve.Append(outlineCurveStart, out LineCurve _);
            }

            if (!(outlineCurveEnd is null))
            {
                bottomPolylineCurve.Append(outlineCurveEnd, out LineCurve _);
            }

            return results;
        }

        /// <summary>
        /// The previous finger must be a GenericFinger or the cast throws. Each finger takes the
        /// negated _gap of the one before, so a first _gap of 0.2 on size 10 gives 10.2, 9.8, 10.2
        /// and so on.
        /// </summary>
        public override void Offset(FingerBase previous, double gap)
        {
            if (previous != null)
            {
                var previousFinger = (GenericFinger) previous;
                _gap = -previousFinger._gap;
            }

            FingerSize += _gap;
        }

        /// <summary>
        /// This finger kind needs no base or side plane, so both return Plane.Unset.
        /// </summary>
        internal override Plane ConstructBasePlane()
        {
            return Plane.Unset;
        }

        internal override Plane ConstructSidePlane()
        {
            return Plane.Unset;
        }
    }
}

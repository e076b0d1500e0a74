/*
 * Holds the state shared by all finger kinds: tolerances, the cross-section path with its axes and
 * top and bottom planes, the edge flag, the finger size, and the planes and corners that
 * subclasses fill. The constructor builds SectionLine from the offset profile's endpoints, moves
 * it by the translation, and puts midPoint at half its length, which the subclasses measure their
 * planes from.
 */
using System.Collections.Generic;

using Rhino;
using Rhino.Geometry;

namespace BradeNor
{
    public abstract class FingerBase
    {
        /// <summary>
        /// Read from the active Rhino document on every access, so an active document is required.
        /// </summary>
        internal static double AngleTolerance { get { return RhinoDoc.ActiveDoc.ModelAngleToleranceRadians; } }
        internal readonly double PlanarityTolerance;
        internal readonly double DistanceTolerance;
        internal Plane sidePlane;
        internal Plane basePlane;
        internal Point3d midPoint;
        internal readonly bool _edgeValue;
        internal Vector3d FittingDirection;
        internal readonly CrossSectionPath CrossSection;
        internal Vector3d Axis { get { return CrossSection.Axis; } }
        internal Vector3d JointAxis { get { return CrossSection.JointAxis; } }
        internal readonly LineCurve SectionLine;
        /// <summary>
        /// Not readonly, because GenericFinger.Offset changes it.
        /// </summary>
        internal double FingerSize;
        internal virtual Plane TopPlane { get { return CrossSection.TopPlane; } }
        internal virtual Plane BottomPlane { get { return CrossSection.BottomPlane; } }
        /// <summary>
        /// Top and bottom corners of the finger's side, which subclasses compute and the next
        /// finger's BuildGeometry reads.
        /// </summary>
        internal Point3d point1;
        internal Point3d point2;
        internal readonly Vector3d Translation;

        /// <summary>
        /// The three overloads cover a finger followed by another, a finger starting at a plane,
        /// and a last finger ending at a plane.
        /// </summary>
        public abstract List<Brep> BuildGeometry(FingerBase next, ref Poly_Curve topPolylineCurve,
            ref Poly_Curve bottomPolylineCurve);

        public abstract void Offset(FingerBase previous, double gap);

        public abstract List<Brep> BuildGeometry(Plane startPlane, FingerBase second, ref Poly_Curve top,
            ref Poly_Curve bottom);

        public abstract List<Brep> BuildGeometry(Plane endPlane, ref Poly_Curve topLine, ref Poly_Curve bottomLine);
        internal abstract Plane ConstructSidePlane();
        internal abstract Plane ConstructBasePlane();
        protected FingerBase(CrossSectionPath crossSection, Vector3d translation, Vector3d fittingDirection, double size, bool edgeValue, double planarityTolerance, double distanceTolerance)
        {
            PlanarityTolerance = planarityTolerance;
            DistanceTolerance = distanceTolerance;
            _edgeValue = edgeValue;
            FittingDirection = fittingDirection;
            CrossSection = crossSection;
            Translation = translation;
            FingerSize = size;

            SectionLine = new LineCurve(CrossSection.OffsetProfile.PointAtStart, CrossSection.OffsetProfile.PointAtEnd);
            SectionLine.Translate(translation);
            midPoint = SectionLine.PointAtNormalizedLength(0.5);
        }
    }
}

/*
 * Builds one rectangular finger of a finger joint. Each finger takes a side plane that holds the
 * translated section line and the joint axis, and a base plane set half a finger before the
 * section midpoint. The corners point1 and point2 are where both planes meet the top and bottom
 * planes. The constructor computes the planes and then the corners, and Offset may move the base
 * plane by half a gap and recompute the corners. The three BuildGeometry overloads handle a middle
 * pair, a pair that starts at a plane, and a last finger that ends at a plane; each appends
 * segments to the shared top and bottom curves and returns planar faces.
 */
using System.Collections.Generic;
using System.Linq;

using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace BradeNor
{
    public class BoxFinger : FingerBase
    {
        /// <summary>
        /// The x axis starts as the cross-section Axis and the y axis as the top plane normal. A
        /// section fitting direction replaces x only if it is neither parallel nor antiparallel to
        /// the top normal or to the joint axis, which is what IsParallelTo returning 0 means.
        /// </summary>
        internal override Plane ConstructBasePlane()
        {
            Vector3d xAxis = Axis;
            Vector3d yAxis = TopPlane.Normal;

            Vector3d sectionFittingDirection = CrossSection.FittingDirection;
            if (sectionFittingDirection.Length > DistanceTolerance)
            {
                if (sectionFittingDirection.IsParallelTo(TopPlane.Normal, AngleTolerance) == 0 &&
                    sectionFittingDirection.IsParallelTo(JointAxis, AngleTolerance) == 0)
                {
                    xAxis = sectionFittingDirection;
                }
            }

            // A finger fitting direction that is not perpendicular to the top normal and not
            // parallel to x becomes y, and x becomes F×J. The plane normal x×y = (F×J)×F is then
            // the part of the joint axis that is perpendicular to F.
            if (FittingDirection.Length > DistanceTolerance)
            {
                if (!FittingDirection.IsPerpendicularTo(TopPlane.Normal, AngleTolerance) &&
                    FittingDirection.IsParallelTo(xAxis, AngleTolerance) == 0)
                {
                    yAxis = FittingDirection;
                    xAxis = Vector3d.CrossProduct(FittingDirection, JointAxis);
                }
            }

            // The origin is the point on the unbounded line through the cross-section origin along
            // the joint axis that lies closest to midPoint. The flip makes the normal point along
            // JointAxis, so the shift below always moves back half a finger: with FingerSize 10,
            // the plane moves 5 units against the joint axis.
            Plane plane = new Plane(new Line(CrossSection.CrossSectionPlane.Origin, JointAxis).ClosestPoint(midPoint, false), xAxis, yAxis);
            if (plane.Normal * JointAxis < 0) plane.Flip();

            plane.Origin += -0.5 * FingerSize * JointAxis;
            return plane;
        }

        /// <summary>
        /// The plane holds the section line direction and the joint axis through midPoint, and it
        /// is flipped so its normal does not point against Axis.
        /// </summary>
        internal override Plane ConstructSidePlane()
        {
            Vector3d direction = SectionLine.PointAtEnd - SectionLine.PointAtStart;
            Vector3d normal = JointAxis;

            Plane plane = new Plane(midPoint, direction, normal);

            if (plane.Normal * Axis < 0) plane.Flip();
            return plane;
        }

        /// <summary>
        /// Without a previous finger the corners from the constructor stay as they are. The base
        /// plane moves only for edge fingers with a positive gap, and the sign follows the side of
        /// this side plane on which the previous side plane origin lies. With gap 0.4 the plane
        /// moves by 0.2 either way.
        /// </summary>
        public override void Offset(FingerBase previous, double gap)
        {
            if (previous == null) return;
            if (_edgeValue && gap > 0)
            {
                if (sidePlane.DistanceTo(previous.sidePlane.Origin) > 0)
                {
                    basePlane = Helpers.OffsetPlane(basePlane, gap / 2);
                }
                else
                {
                    basePlane = Helpers.OffsetPlane(basePlane, -gap / 2);
                }
            }
            // The corners are recomputed whenever a previous finger exists, even if the base plane
            // did not move.
            Intersection.PlanePlanePlane(TopPlane, basePlane, sidePlane, out point1);
            Intersection.PlanePlanePlane(BottomPlane, basePlane, sidePlane, out point2);
        }

        /// <summary>
        /// pt1 and pt2 are where this side plane meets the next finger's base plane at the top and
        /// bottom, so they close this finger against the next one.
        /// </summary>
        public override List<Brep> BuildGeometry(FingerBase second,
            ref Poly_Curve topPolylineCurve, ref Poly_Curve bottomPolylineCurve)
        {
            double areaTolerance = DistanceTolerance * DistanceTolerance;
            Intersection.PlanePlanePlane(sidePlane, second.basePlane, TopPlane, out Point3d pt1);
            Intersection.PlanePlanePlane(sidePlane, second.basePlane, BottomPlane, out Point3d pt2);
            var breps = new List<Brep>();
            Polyline outlinePoints;
            if (_edgeValue)
            {
                // The wall face between the two base planes is made only for an edge finger.
                Polyline poly = new Polyline {point1, point2, pt2, pt1, point1};
                var result = Brep.CreatePlanarBreps(poly.ToPolylineCurve(), PlanarityTolerance);
                if (result != null) breps.AddRange(result);
            }

            // This outline spans from this finger's side to the next finger's corners, and welding
            // merges points that are closer than the tolerance.
            outlinePoints = new Polyline {pt1, pt2, second.point2, second.point1, pt1};
            outlinePoints = Helpers.Weld(outlinePoints, DistanceTolerance);

            // When welding leaves three points or fewer, the step has collapsed, so only the
            // segments up to pt1 and pt2 are appended further down.
            if (outlinePoints.Count > 3)
            {
                if (second._edgeValue || _edgeValue)
                {
                    if (outlinePoints.IsValid)
                    {
                        var result = Brep.CreatePlanarBreps(outlinePoints.ToPolylineCurve(), PlanarityTolerance);
                        // The face is kept only if exactly one brep results and its area exceeds
                        // the squared tolerance, for example 0.0001 when the tolerance is 0.01.
                        if (result != null && result.Length == 1 && result[0].GetArea(DistanceTolerance, DistanceTolerance) > areaTolerance)
                            breps.AddRange(result);
                    }
                }

                // The top curve runs point1 → pt1 → next.point1 and the bottom curve does the same
                // with the bottom corners, which continues each outline into the next finger.
                topPolylineCurve.Append(new PolylineCurve(new List<Point3d> { point1, pt1, second.point1 }),
                    out LineCurve _);
                bottomPolylineCurve.Append(new PolylineCurve(new List<Point3d> { point2, pt2, second.point2 }),
                    out LineCurve _);
            }
            else
            {
                topPolylineCurve.Append(new PolylineCurve(new List<Point3d> { point1, pt1 }), out LineCurve _);
                bottomPolylineCurve.Append(new PolylineCurve(new List<Point3d> { point2, pt2 }), out LineCurve _);
            }

            return breps;
        }

        /// <summary>
        /// Like the middle overload, but the finger starts at startPlane. pt1 and pt2 projected
        /// onto that plane take the place of point1 and point2 as the starting corners.
        /// </summary>
        public override List<Brep> BuildGeometry(Plane startPlane, FingerBase second, ref Poly_Curve top,
            ref Poly_Curve bottom)
        {
            double areaTolerance = DistanceTolerance * DistanceTolerance;
            Intersection.PlanePlanePlane(sidePlane, second.basePlane, TopPlane, out Point3d pt1);
            Intersection.PlanePlanePlane(sidePlane, second.basePlane, BottomPlane, out Point3d pt2);

            var point11 = startPlane.ClosestPoint(pt1);
            var point22 = startPlane.ClosestPoint(pt2);

            var breps = new List<Brep>();
            Polyline outlinePoints;
            if (_edgeValue)
            {
                Polyline edgePoints = new Polyline {point11, point22, pt2, pt1, point11};
                edgePoints = Helpers.Weld(edgePoints, DistanceTolerance);
                if (edgePoints.IsValid)
                {
                    var result = Brep.CreatePlanarBreps(edgePoints.ToPolylineCurve(), PlanarityTolerance);
                    if (result != null)
                        breps.AddRange(result);
                }
            }

            outlinePoints = new Polyline {pt1, pt2, second.point2, second.point1, pt1};
            outlinePoints = Helpers.Weld(outlinePoints, DistanceTolerance);
            // Here the step segments to the second finger are appended only when the outline
            // survives welding, is valid, and one of the two fingers has the edge flag. Otherwise
            // the code falls through to the single segments.
            if (outlinePoints.Count > 3 && outlinePoints.IsValid)
            {
                if (second._edgeValue || _edgeValue)
                {
                    var result = Brep.CreatePlanarBreps(outlinePoints.ToPolylineCurve(), PlanarityTolerance);
                    if (result != null && result.Length == 1 && result[0].GetArea(DistanceTolerance, DistanceTolerance) > areaTolerance)
                        breps.AddRange(result);
                    top.Append(new PolylineCurve(new List<Point3d> { point11, pt1, second.point1 }), out LineCurve _);
                    bottom.Append(new PolylineCurve(new List<Point3d> { point22, pt2, second.point2 }), out LineCurve _);
                    return breps;
                }
            }

            top.Append(new PolylineCurve(new List<Point3d> { point11, pt1 }), out LineCurve _);
            bottom.Append(new PolylineCurve(new List<Point3d> { point22, pt2 }), out LineCurve _);
            return breps;
        }

        /// <summary>
        /// The finger closes at endPlane: the corners projected onto it end the top and bottom
        /// curves. An edge finger also returns its closing wall when the polyline is valid and
        /// gives exactly one brep; otherwise the list is empty.
        /// </summary>
        public override List<Brep> BuildGeometry(Plane endPlane, ref Poly_Curve topLine,
            ref Poly_Curve bottomLine)
        {
            var point11 = endPlane.ClosestPoint(point1);
            var point22 = endPlane.ClosestPoint(point2);

            topLine.Append(new LineCurve(point1, point11), out LineCurve _);
            bottomLine.Append(new LineCurve(point2, point22), out LineCurve _);

            if (_edgeValue)
            {
                var points = new Polyline {point1, point2, point22, point11, point1};
                if (points.IsValid)
                {
                    var result = Brep.CreatePlanarBreps(new PolylineCurve(points), PlanarityTolerance);
                    if (result != null && result.Length == 1)
                    {
                        return result.ToList();
                    }

                    else return new List<Brep>();
                }
                else return new List<Brep>();
            }
            else
            {
                return new List<Brep>();
            }
        }

        public BoxFinger(CrossSectionPath crossSection, Vector3d translation, Vector3d fittingDirection, double size, bool edgeValue, double planarityTolerance, double distanceTolerance) : base(crossSection, translation, fittingDirection, size, edgeValue, planarityTolerance, distanceTolerance)
        {
            // Order matters: both planes must exist before the corners are intersected from them.
            sidePlane = ConstructSidePlane();
            basePlane = ConstructBasePlane();
            Intersection.PlanePlanePlane(TopPlane, basePlane, sidePlane, out point1);
            Intersection.PlanePlanePlane(BottomPlane, basePlane, sidePlane, out point2);
        }
    }
}

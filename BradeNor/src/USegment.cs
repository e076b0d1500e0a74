/*
 * Builds a U-shaped joint profile segment: the base line becomes a four-point polyline with two
 * sides of a given height and angles, and ReBuildSegment splits it into left, middle and right
 * curves. A positive radius fillets the two inner corners. A negative radius on a Negative segment
 * cuts circular reliefs around them and adds its size to the reported height. When rounding fails,
 * a warning is added and the plain three-line split is used.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;

namespace BradeNor
{
    public class USegment : JointProfileSegment
    {
        /// <summary>
        /// The initial base curve is a straight line from the origin along X, which
        /// ReBuildBaseCurve replaces.
        /// </summary>
        public USegment(SegmentType segmentType, double height, double length, double angle1, 
                            double angle2, double radius) : 
                    base(segmentType, new LineCurve(Point3d.Origin, new Point3d(length, 0, 0)))
        {
            _length = length;
            _height = height;
            _angle1 = angle1;
            _angle2 = angle2;
            _radius = radius;
        }

        public USegment(USegment segment) : base(segment)
        {
            _height = segment._height;
            _length = segment._length;
            _angle1 = segment._angle1;
            _angle2 = segment._angle2;
            _radius = segment._radius;
        }
        internal override void ReBuildBaseCurve()
        {
            p1 = StartPoint;
            p4 = EndPoint;
            // Each side rises by height along the segment direction and leans sideways by
            // |direction| * sin(angle) along the plane's X axis; an angle of 0 gives no lean.
            p2 = p1 + _segmentDirection.Length * Math.Sin(_angle1) * _segmentPlane.XAxis + _height * _segmentDirection;
            p3 = p4 + _segmentDirection.Length * Math.Sin(_angle2) * _segmentPlane.XAxis + _height * _segmentDirection;
            BaseCurve = new PolylineCurve(new List<Point3d>() { p1, p2, p3, p4 });
        }

        internal override double Height
        {
            get
            {
                // A negative radius adds its size to the height: height 2 with radius -0.5 reports
                // 2.5.
                return _height + (_radius < 0 ? -_radius : 0);
            }
        }
        
        internal override JointProfileSegment Clone()
        {
            return new USegment(this);
        }

        internal override void ReBuildSegment(Messenger messages)
        {
            if (_radius > AbsoluteTolerance)
            {
                var roundedCurve = Curve.CreateFilletCornersCurve(BaseCurve, _radius, AbsoluteTolerance, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians);

                var plc = Poly_Curve.ExplodeCurve(roundedCurve, AbsoluteTolerance);

                // Filleting two corners should yield five pieces (line, arc, line, arc, line),
                // which are split two, one and two into left, middle and right; any other count
                // means a corner could not be rounded.
                if (plc.Count == 5)
                {
                    BaseCurve = roundedCurve;
                    LeftCurve = plc.GetSubPolyCurve(0, 2, AbsoluteTolerance);
                    RightCurve = plc.GetSubPolyCurve(3, 2, AbsoluteTolerance);
                    MidCurve = plc.GetSubPolyCurve(2, 1, AbsoluteTolerance);
                    return;
                }
                else
                {
                    messages.Add("Unable to create round corner in U-Segment. Radius is too large.", WarningLevel.Warning);
                }
            }

            else if (_radius < -AbsoluteTolerance && SegmentType == SegmentType.Negative)
            {
                // Each leg must be longer than the radius, and the middle longer than twice the
                // radius, so that the two reliefs do not overlap.
                var rad = Math.Abs(_radius);
                Polyline polyline = ((PolylineCurve)BaseCurve).ToPolyline();
                var A = polyline[0].DistanceTo(polyline[1]);
                var B = polyline[3].DistanceTo(polyline[2]);

                if (A > rad && B > rad)
                {
                    if (polyline[1].DistanceTo(polyline[2]) > 2 * rad)
                    {
                        var offA1 = rad * (polyline[2] - polyline[1]) / polyline[2].DistanceTo(polyline[1]);
                        var offA2 = rad * (polyline[0] - polyline[1]) / A;
                        var offB1 = -offA1;
                        var offB2 = rad * (polyline[3] - polyline[2]) / B;

                        // All five points lie at distance rad from polyline[1], so Arc1 and Arc2
                        // are parts of one circle centred on that corner. The arc runs from the
                        // left leg through p2, just past the corner on the extended middle line,
                        // to the middle line. Points p5 to p9 repeat this at polyline[2].
                        var p0 = polyline[1] + offA2;
                        var p1 = polyline[1] + rad * (offA2 - offA1) / (offA2 - offA1).Length;
                        var p2 = polyline[1] - offA1;
                        var p3 = polyline[1] + rad * (offA1 - offA2) / (offA1 - offA2).Length;
                        var p4 = polyline[1] + offA1;

                        var p5 = polyline[2] + offB2;
                        var p6 = polyline[2] + rad * (offB2 - offB1) / (offB2 - offB1).Length;
                        var p7 = polyline[2] - offB1;
                        var p8 = polyline[2] + rad * (offB1 - offB2) / (offB1 - offB2).Length;
                        var p9 = polyline[2] + offB1;

                        var Arc1 = new ArcCurve(new Arc(p0, p1, p2));
                        var Arc2 = new ArcCurve(new Arc(p2, p3, p4));
                        var Arc3 = new ArcCurve(new Arc(p9, p8, p7));
                        var Arc4 = new ArcCurve(new Arc(p7, p6, p5));

                        var line1 = new LineCurve(polyline[0], p0);
                        var line2 = new LineCurve(p4, p9);
                        var line3 = new LineCurve(p5, polyline[3]);

                        LeftCurve = new Poly_Curve(line1, AbsoluteTolerance);
                        LeftCurve.Add(Arc1);
                        RightCurve = new Poly_Curve(Arc4, AbsoluteTolerance);
                        RightCurve.Add(line3);
                        MidCurve = new Poly_Curve(Arc2, AbsoluteTolerance);
                        MidCurve.Add(line2);
                        MidCurve.Add(Arc3);

                        // BaseCurve uses one three-point arc per relief on the same circle, while
                        // the sub-curves keep the split arcs so each relief is shared between
                        // neighbouring parts.
                        BaseCurve = Curve.JoinCurves(new List<Curve>() { line1, new ArcCurve(new Arc(p0, p2, p4)), line2, new ArcCurve(new Arc(p9, p7,p5)), line3 }, AbsoluteTolerance)[0];
                        return;
                    }
                }
                // Reached when a size check fails; execution then falls through to the straight
                // split.
                messages.Add("Unable to create round corner in U-Segment. Radius is too large.", WarningLevel.Warning);
            }

            // Straight fallback: vertices 0 to 1, 1 to 2 and 2 to 3 give left, middle and right,
            // which requires BaseCurve to still be the polyline from ReBuildBaseCurve.
            var u = ((PolylineCurve)BaseCurve).ToPolyline();
            LeftCurve = new Poly_Curve(new LineCurve(u[0], u[1]), AbsoluteTolerance);
            MidCurve = new Poly_Curve(new LineCurve(u[1], u[2]), AbsoluteTolerance);
            RightCurve = new Poly_Curve(new LineCurve(u[2], u[3]), AbsoluteTolerance);
        }

        double _angle1;
        double _angle2;
        double _radius;
        double _length;
        /// <summary>
        /// Corner points from the last ReBuildBaseCurve; the locals p0 to p9 in ReBuildSegment
        /// shadow these and leave them unchanged.
        /// </summary>
        Point3d p1;
        Point3d p2;
        Point3d p3;
        Point3d p4;
        double _height = 1;
    }
}

/*
 * Builds solid profile Breps (U channel, two kinds of L angle, T section and a box) by drawing a
 * profile in world XY, extruding it along Z and moving the solid onto a caller-supplied sketch
 * plane. Create_U and the first Create_L draw an open centreline and pass it to Offset, which
 * widens it into four boundary curves according to BaseLineLocation before
 * Helpers.CreateSolidExtrusion turns them into a solid. The other builders draw closed outlines
 * directly. Every builder returns null instead of throwing when an offset or extrusion step does
 * not give exactly one result.
 */
using System.Collections.Generic;
using Rhino.Geometry;

namespace BradeNor
{
    public class GeometryUtility
    {
        private static Plane XY = Plane.WorldXY;
        /// <summary>
        /// Spans the X and Z axes, so its normal (X cross Z) points along negative Y.
        /// </summary>
        private static Plane XZ = new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.ZAxis);
        /// <summary>
        /// Spans Y and Z, so its normal (Y cross Z) points along positive X.
        /// </summary>
        private static Plane YZ = new Plane(Point3d.Origin, Vector3d.YAxis, Vector3d.ZAxis);

        /// <summary>
        /// Widens an open polyline into the boundary of a strip of the given thickness in the XY
        /// plane. On success the list holds the two long sides first, then a line joining their
        /// start points and a line joining their end points. pointInside and pointOutside only pick
        /// the side that Curve.Offset moves toward.
        /// </summary>
        private static bool Offset(
            Curve poly,
            BaseLineLocation baseLineLocation,
            Point3d pointInside,
            Point3d pointOutside,
            double thickness,
            double tolerance,
            out List<Curve> offsetCurves
        )
        {
            offsetCurves = new List<Curve>();

            switch (baseLineLocation)
            {
                // The base line runs down the middle, so each side is offset by half the
                // thickness. For example, with thickness 6 the two sides lie 3 on either side of
                // poly.
                case BaseLineLocation.Center:
                {
                    Curve[] o1 = poly.Offset(
                        pointInside,
                        Vector3d.ZAxis,
                        thickness / 2,
                        tolerance,
                        CurveOffsetCornerStyle.Sharp
                    );
                    Curve[] o2 = poly.Offset(
                        pointOutside,
                        Vector3d.ZAxis,
                        thickness / 2,
                        tolerance,
                        CurveOffsetCornerStyle.Sharp
                    );

                    // A sharp-corner offset can split or fail. Anything other than exactly one
                    // curve per side is treated as failure, because the end lines below pair up
                    // one start and one end per side.
                    if (o1 == null || o2 == null || o1.Length != 1 || o2.Length != 1)
                    {
                        return false;
                    }
                    offsetCurves.Add(o1[0]);
                    offsetCurves.Add(o2[0]);
                    break;
                }
                // The base line is one face of the wall, so poly itself stays as a side and the
                // full thickness goes toward pointInside.
                case BaseLineLocation.In:
                {
                    Curve[] o1 = poly.Offset(
                        pointInside,
                        Vector3d.ZAxis,
                        thickness,
                        tolerance,
                        CurveOffsetCornerStyle.Sharp
                    );

                    if (o1 == null || o1.Length != 1)
                    {
                        return false;
                    }
                    offsetCurves.Add(poly);
                    offsetCurves.Add(o1[0]);
                    break;
                }
                // Same as In, but the wall grows toward pointOutside.
                case BaseLineLocation.Out:
                {
                    Curve[] o1 = poly.Offset(
                        pointOutside,
                        Vector3d.ZAxis,
                        thickness,
                        tolerance,
                        CurveOffsetCornerStyle.Sharp
                    );

                    if (o1 == null || o1.Length != 1)
                    {
                        return false;
                    }
                    offsetCurves.Add(poly);
                    offsetCurves.Add(o1[0]);
                    break;
                }
            }
            
            // Joins matching endpoints of the two sides. This relies on the offset keeping poly's
            // direction, so that start pairs with start.
            LineCurve l1 = new LineCurve(offsetCurves[0].PointAtStart, offsetCurves[1].PointAtStart);
            LineCurve l2 = new LineCurve(offsetCurves[0].PointAtEnd, offsetCurves[1].PointAtEnd);
            
            offsetCurves.Add(l1);
            offsetCurves.Add(l2);
            
            return true;
        }
        
        /// <summary>
        /// Creates a U channel whose base runs from x = -length/2 to length/2 along the X axis,
        /// with legs of heights leg1 and leg2 rising in +Y at each end. For example, length 10,
        /// leg1 4 and leg2 3 give the centreline (-5,4) to (-5,0) to (5,0) to (5,3). The result is
        /// extruded by depth along Z.
        /// </summary>
        public static Brep Create_U(
            double leg1,
            double leg2,
            double length,
            double thickness,
            double depth,
            Plane sketchPlane,
            BaseLineLocation baseLineLocation,
            double tolerance
        )
        {
            List<Curve> offsetCurves;
            if (
                !Offset(
                    new PolylineCurve(
                        new List<Point3d>
                        {
                            new Point3d(-length / 2, leg1, 0),
                            new Point3d(-length / 2, 0, 0),
                            new Point3d(length / 2, 0, 0),
                            new Point3d(length / 2, leg2, 0)
                        }
                    ),
                    baseLineLocation,
                    new Point3d(0, leg1, 0),
                    new Point3d(0, -leg1, 0),
                    thickness,
                    tolerance,
                    out offsetCurves
                )
            )
            {
                return null;
            }

            // Extrudes the four boundary curves from Offset by depth along world Z. Anything but a
            // single Brep counts as failure.
            Brep[] exts = Helpers.CreateSolidExtrusion(offsetCurves, depth * Vector3d.ZAxis, tolerance);

            if (exts == null || exts.Length != 1)
            {
                return null;
            }

            Brep brep = exts[0];
            // The profile was built in world XY coordinates. This change of basis between
            // sketchPlane and world XY remaps the finished solid onto the sketch plane.
            Transform transform = Transform.ChangeBasis(sketchPlane, Plane.WorldXY);
            brep.Transform(transform);
            return brep;
        }

        /// <summary>
        /// Creates an L angle of uniform wall thickness from a corner centreline: up the Y axis to
        /// leg1, and along the X axis to leg2.
        /// </summary>
        public static Brep Create_L(
            double leg1,
            double leg2,
            double thickness,
            double depth,
            Plane sketchPlane,
            BaseLineLocation baseLineLocation,
            double tolerance
        )
        {
            List<Curve> offsetCurves;
            if (
                !Offset(
                    new PolylineCurve(
                        new List<Point3d>
                        {
                            new Point3d(0, leg1, 0),
                            new Point3d(0, 0, 0),
                            new Point3d(leg2, 0, 0)
                        }
                    ),
                    baseLineLocation,
                    new Point3d(leg2 / 2, leg1 / 2, 0),
                    new Point3d(-leg2 / 2, -leg1 / 2, 0),
                    thickness,
                    tolerance,
                    out offsetCurves
                )
            )
            {
                return null;
            }

            Brep[] exts = Helpers.CreateSolidExtrusion(offsetCurves, depth * Vector3d.ZAxis, tolerance);

            if (exts == null || exts.Length != 1)
            {
                return null;
            }

            Brep brep = exts[0];
            Transform transform = Transform.ChangeBasis(sketchPlane, Plane.WorldXY);
            brep.Transform(transform);
            return brep;
        }
        
        /// <summary>
        /// Creates an L angle whose two legs can have different thicknesses. thickness1 is the
        /// width of the vertical leg along X, and thickness2 is the height of the horizontal leg
        /// along Y. The closed outline is written out point by point instead of offset.
        /// </summary>
        public static Brep Create_L(
            double leg1,
            double leg2,
            double thickness1,
            double thickness2,
            double depth,
            Plane sketchPlane,
            BaseLineLocation baseLineLocation,
            double tolerance
        )
        {
            PolylineCurve lProfile;

            switch (baseLineLocation)
            {
                // Each leg straddles its axis by half its thickness. The outline ends where it
                // started, so the polyline is closed.
                case BaseLineLocation.Center:
                    lProfile = new PolylineCurve(
                        new List<Point3d>
                        {
                            new Point3d(-thickness1 / 2, leg1, 0),
                            new Point3d(thickness1 / 2, leg1, 0),
                            new Point3d(thickness1 / 2, thickness2/2, 0),
                            new Point3d(leg2, thickness2/2, 0),
                            new Point3d(leg2, -thickness2/2, 0),
                            new Point3d(-thickness1/2, -thickness2/2, 0),
                            new Point3d(-thickness1 / 2, leg1, 0)
                        }
                    );
                    break;
                // Walls grow into the +X/+Y quadrant. For example, leg1 100, leg2 50, thickness1 5
                // and thickness2 8 give (0,100), (5,100), (5,8), (50,8), (50,0), (0,0).
                case BaseLineLocation.In:
                    lProfile = new PolylineCurve(
                        new List<Point3d>
                        {
                            new Point3d(0, leg1, 0),
                            new Point3d(thickness1, leg1, 0),
                            new Point3d(thickness1, thickness2, 0),
                            new Point3d(leg2, thickness2, 0),
                            new Point3d(leg2, 0, 0),
                            new Point3d(0, 0, 0),
                            new Point3d(0, leg1, 0)
                        }
                    );
                    break;
                // Walls grow behind the axes, so the legs' inner faces lie on the axes and the
                // outer corner sits at (-thickness1, -thickness2).
                case BaseLineLocation.Out:
                    lProfile = new PolylineCurve(
                        new List<Point3d>
                        {
                            new Point3d(-thickness1, leg1, 0),
                            new Point3d(0, leg1, 0),
                            new Point3d(0, 0, 0),
                            new Point3d(leg2, 0, 0),
                            new Point3d(leg2, -thickness2, 0),
                            new Point3d(-thickness1, -thickness2, 0),
                            new Point3d(-thickness1, leg1, 0)
                        }
                    );
                    break;
                // Any location other than the three handled yields no solid.
                default:
                    return null;
            }

            Brep[] exts = Helpers.CreateSolidExtrusion(new List<Curve> { lProfile }, depth * Vector3d.ZAxis, tolerance);

            if (exts == null || exts.Length != 1)
            {
                return null;
            }

            Brep brep = exts[0];
            Transform transform = Transform.ChangeBasis(sketchPlane, Plane.WorldXY);
            brep.Transform(transform);
            return brep;
        }

        /// <summary>
        /// Creates a T section whose stem rises from y = 0 and whose head spans -head/2 to head/2
        /// at the top. leg is the overall height including the head. For example, leg 20 and
        /// headThickness 3 put the underside of the head, and the top of the stem, at y = 17.
        /// </summary>
        public static Brep Create_T(
            double leg,
            double head,
            double legThickness,
            double headThickness,
            double depth,
            Plane sketchPlane
        )
        {
            // Extrusion.Create with cap true gives a closed solid from the closed nine-point
            // outline. The null-conditional keeps a failed extrusion as null, which is checked
            // next.
            Brep tBrep = Extrusion.Create(
                new PolylineCurve(
                    new List<Point3d>
                    {
                        new Point3d(-head / 2, leg, 0),
                        new Point3d(-head / 2, leg - headThickness, 0),
                        new Point3d(-legThickness / 2, leg - headThickness, 0),
                        new Point3d(-legThickness / 2, 0, 0),
                        new Point3d(legThickness / 2, 0, 0),
                        new Point3d(legThickness / 2, leg - headThickness, 0),
                        new Point3d(head / 2, leg - headThickness, 0),
                        new Point3d(head / 2, leg, 0),
                        new Point3d(-head / 2, leg, 0)
                    }
                ),
                depth,
                true
            )?.ToBrep();

            if (tBrep == null)
            {
                return null;
            }
            
            Transform transform = Transform.ChangeBasis(sketchPlane, Plane.WorldXY);
            tBrep.Transform(transform);

            return tBrep;
        }
        /// <summary>
        /// Creates a rectangular block of width by height whose length runs from start to end, with
        /// BaseLineLocation deciding how it sits across that segment.
        /// </summary>
        public static Brep Create_Box(
            Point3d start,
            Point3d end,
            double width,
            double height,
            Plane sketchPlane,
            BaseLineLocation baseLineLocation
        )
        {
            // The x axis is the sketch normal crossed with (end - start), and the y axis is the
            // sketch normal. Their cross product works out to the part of end - start that is
            // perpendicular to the normal, so the rectangle stands across the segment at start:
            // width runs sideways and height runs along the sketch normal.
            Plane windowPlane = new Plane(start, Vector3d.CrossProduct(sketchPlane.Normal, end - start), sketchPlane.Normal);
            Rectangle3d rectangle3D = new Rectangle3d(windowPlane, width, height);
            switch (baseLineLocation)
            {
                // In leaves the whole width on the +XAxis side of the segment, Out moves it
                // entirely to the other side, and Center splits it. For example, width 0.3 shifts
                // by 0.15.
                case BaseLineLocation.In:
                    break;
                case BaseLineLocation.Out:
                    rectangle3D.Transform(Transform.Translation(-windowPlane.XAxis * width));
                    break;
                case BaseLineLocation.Center:
                    rectangle3D.Transform(Transform.Translation(-windowPlane.XAxis * width/2));
                    break;
            }
            // The rectangle is extruded by the start-to-end distance. A null extrusion is passed
            // on as a null Brep.
            Extrusion extrusion = Extrusion.Create(rectangle3D.ToNurbsCurve(), start.DistanceTo(end), true);
            if (extrusion == null)
                return null;
            return extrusion.ToBrep();
        }
    }
}

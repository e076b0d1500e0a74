/*
 * Models one part's cross-section at a joint. The constructor derives an axial frame from the
 * joint and the part. setOffsetProfile then stores a profile polyline and calls Build, which
 * derives the front and back limit planes from the profile's extent along Axis and the top and
 * bottom edge lines along JointAxis. GetBreps, both Extrude overloads, GetClosedCrossSection and
 * Depth all read OffsetProfile or the limits, so they need a profile to have been set first.
 * Static helpers find where two paths' axial planes meet and decide whether two paths are oriented
 * alike, while ValidateProfile welds a raw profile and trims it against the top and bottom planes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GraphData;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace BradeNor
{
    public class CrossSectionPath : GraphPath
    {
        public readonly double AbsoluteTolerance;
        public readonly double PlanarityTolerance;
        internal readonly Plane AxialPlane;
        public readonly Plane TopPlane;
        public readonly Plane BottomPlane;
        public readonly double Thickness;
        public readonly Plane CrossSectionPlane;
        internal readonly Transform CoordSys;

        /// <summary>
        /// Key of a path lying in the same plane, or -1 when there is none; IsCoplanarWith compares
        /// it against the other path's Key.
        /// </summary>
        internal int IsCoplanar = -1;
        /// <summary>
        /// AreOriented returns this flag for coplanar pairs instead of computing orientation from
        /// the axes.
        /// </summary>
        internal bool IsOriented = true;
        public PolylineCurve OriginalProfile;
        /// <summary>
        /// Edge indices, as returned by GetEdge, whose segments GetBreps leaves out; both
        /// constructors start it as a fresh empty list.
        /// </summary>
        public List<int> FalseEdges;
        public PolylineCurve ValidProfile;

        private readonly int edgeIndex;
        internal readonly Vector3d FittingDirection;
        internal readonly BasePlaneLocation BasePlaneLocation;
        /// <summary>
        /// Static, so every instance shares it: BuildCuttingProfile scales the end segment vectors
        /// by it to lengthen both ends of a polyline.
        /// </summary>
        public static double BaseOffset = 2;

        private PolylineCurve offsetCurve;

        public LinePlaneSegment[] Segments;

        private List<Curve> sideProfiles;

        public PolylineCurve OffsetProfile => offsetCurve;

        /// <summary>
        /// Assigning the profile rebuilds the limits and edges on every call, so they stay in step
        /// with it; writing offsetCurve directly would leave them stale.
        /// </summary>
        internal void setOffsetProfile(ref Messenger messenger, PolylineCurve value)
        {
            offsetCurve = value;
            Build(ref messenger);
        }

        private Line _topEdge;

        private Line _bottomEdge;

        private Line _topLine;

        private Line _bottomLine;

        internal Plane _frontLimit;

        internal Plane _backLimit;

        public Line TopEdge => _topEdge;

        public Line BottomEdge => _bottomEdge;

        public Line TopLine => _topLine;

        public Line BottomLine => _bottomLine;

        internal Point3d Origin => this.CrossSectionPlane.Origin;
        public Vector3d Axis => this.AxialPlane.YAxis;

        public Plane FrontLimit => _frontLimit;

        public Plane BackLimit => _backLimit;

        /// <summary>
        /// True when the profile's start-to-end chord points more than 90 degrees away from
        /// ProfileDirection; a chord exactly opposite gives an angle of pi. OriginalProfile must be
        /// set before this is read.
        /// </summary>
        public bool IsPathRevesed =>
                Vector3d.VectorAngle(OriginalProfile.PointAtEnd - OriginalProfile.PointAtStart, ProfileDirection) >
                Math.PI / 2;

        public Vector3d ProfileDirection => AxialPlane.ZAxis;

        internal bool CanJoin = true;

        public CrossSectionPath(Joint joint, Part part)
        {
            PlanarityTolerance = joint.PlanarityTolerance;
            AbsoluteTolerance = joint.AbsoluteTolerance;
            edgeIndex = joint.EdgeIndex;
            Vector3d inFace = joint.DirectionInFace(part.PartIndex);
            // IsParallelTo returns 0 when the vectors are not parallel, so the top plane's X axis
            // is picked as the partner direction unless the joint runs along X, in which case Y is
            // used.
            Vector3d yAxis = joint.JointDirection.IsParallelTo(part.TopPlane.XAxis, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) == 0
                    ? part.TopPlane.XAxis
                    : part.TopPlane.YAxis;
            var joinPlane = new Plane(joint.StartPoint, inFace, part.TopPlane.ZAxis);

            // Flips yAxis so that stepping along it from the joint start never lands on the
            // positive side of joinPlane, which is spanned by the in-face direction and the part
            // normal.
            if (joinPlane.DistanceTo(joint.StartPoint + yAxis) > 0)
            {
                yAxis = -yAxis;
            }
            // The origin is the joint start projected onto the part's center plane; Rhino makes
            // yAxis perpendicular to the joint direction, and the resulting ZAxis is
            // ProfileDirection.
            this.AxialPlane = new Plane(part.CenterPlane.ClosestPoint(joint.StartPoint), joint.JointDirection, yAxis);
            this.TopPlane = part.TopPlane;
            this.BottomPlane = part.BottomPlane;
            this.Thickness = part.Thickness;
            this.CrossSectionPlane = joint.BasePlane;
            // Maps world points into the AxialPlane frame; ComparePoints and GetYInLocalCoordSys
            // read the Y coordinate in that frame.
            this.CoordSys = Transform.ChangeBasis(Plane.WorldXY, AxialPlane);
            FittingDirection = part.FittingDirection;
            BasePlaneLocation = part.BasePlaneLocation;
            CanJoin = part.CanJoin;
            FalseEdges = new List<int>();
        }

        /// <summary>
        /// Copies frames, tolerances and flags, but not the profiles, Segments, limits or edges,
        /// and starts with no false edges. A profile must be set through setOffsetProfile before
        /// the copy's geometry methods are used.
        /// </summary>
        public CrossSectionPath(CrossSectionPath path)
        {
            AxialPlane = path.AxialPlane;
            edgeIndex = path.edgeIndex;
            TopPlane = path.TopPlane;
            BottomPlane = path.BottomPlane;
            Thickness = path.Thickness;
            CrossSectionPlane = path.CrossSectionPlane;
            CoordSys = path.CoordSys;
            FittingDirection = path.FittingDirection;
            BasePlaneLocation = path.BasePlaneLocation;
            CanJoin = path.CanJoin;
            IsCoplanar = path.IsCoplanar;
            IsOriented = path.IsOriented;
            AbsoluteTolerance = path.AbsoluteTolerance;
            PlanarityTolerance = path.PlanarityTolerance;
            FalseEdges = new List<int>();
        }

        /// <summary>
        /// Orders points by descending local Y: p1 at Y=3 and p2 at Y=1 make CompareTo return 1,
        /// which is negated to -1, so p1 sorts first.
        /// </summary>
        internal int ComparePoints(Point3d p1, Point3d p2)
        {
            var localPoint1 = new Point3d(p1);
            var localPoint2 = new Point3d(p2);
            localPoint1.Transform(this.CoordSys);
            localPoint2.Transform(this.CoordSys);
            return -localPoint1.Y.CompareTo(localPoint2.Y);
        }

        internal double GetYInLocalCoordSys(Point3d p)
        {
            var localPoint = new Point3d(p);
            localPoint.Transform(this.CoordSys);
            return localPoint.Y;
        }

        /// <summary>
        /// The two signed distances multiply to a positive value only when both points are strictly
        /// on the same side; a point lying on AxialPlane gives 0 and therefore false.
        /// </summary>
        public bool AreOnTheSameSide(Point3d p1, Point3d p2)
        {
            return this.AxialPlane.DistanceTo(p1) * this.AxialPlane.DistanceTo(p2) > 0.0;
        }

        /// <summary>
        /// A negative IsCoplanar means there is no coplanar partner, so the result is false even
        /// against a path whose Key is negative.
        /// </summary>
        public bool IsCoplanarWith(CrossSectionPath otherPath)
        {
            return IsCoplanar >= 0 && IsCoplanar == otherPath.Key;
        }

        internal bool HasFalseEdge => FalseEdges.Any();
        public Vector3d JointAxis => CrossSectionPlane.Normal;

        internal static Point3d Intersect(CrossSectionPath path1, CrossSectionPath path2, out Vector3d path1Scale,
                out Vector3d path2Scale)
        {
            Point3d intersection;
            // The point is where both axial planes meet path1's cross-section plane. Each scale
            // vector lies along the other path's axis, sized by its own path's thickness over
            // sin(angle): at 90 degrees a thickness of 10 gives 10, at 30 degrees it gives 20.
            // When the three planes do not meet in one point, the method throws.
            if (Intersection.PlanePlanePlane(path1.AxialPlane, path2.AxialPlane, path1.CrossSectionPlane, out intersection))
            {
                double angle = Vector3d.VectorAngle(path1.Axis, path2.Axis);
                path2Scale = path1.Axis * path2.Thickness / Math.Sin(angle);
                path1Scale = path2.Axis * path1.Thickness / Math.Sin(angle);
                return intersection;
            }

            throw new EndoskeletonExceptions_InvalidJoint("CorssSectionPath.Intersect()",
                    "Could not find intersection at this joint", -1);
        }

        /// <summary>
        /// Needs OffsetProfile to be set. It takes the limits from the profile's bounding box in a
        /// frame with Axis as X and the top normal as Y. It then finds the side part of the profile
        /// between the top and bottom faces and places the edge lines through its ends along
        /// JointAxis.
        /// </summary>
        internal void Build(ref Messenger messenger)
        {
            this.sideProfiles = new List<Curve>();


            var localPlane = new Plane(CrossSectionPlane.Origin, Axis, TopPlane.Normal);

            OffsetProfile.GetBoundingBox(localPlane, out var box);
            var corners = box.GetCorners();

            // The first two box corners lie at the low and high ends along Axis, so FrontLimit
            // sits at the low end facing -Axis and BackLimit at the high end facing +Axis.
            this._frontLimit = new Plane(corners[0], -Axis);
            this._backLimit = new Plane(corners[1], Axis);

            _topLine = new Line(OffsetProfile.PointAtStart, JointAxis);
            _bottomLine = new Line(OffsetProfile.PointAtEnd, JointAxis);
            // A one-span profile is a single straight segment; it counts as a side profile only if
            // it is not parallel to the top normal.
            if (OffsetProfile.SpanCount == 1)
            {
                if (TopPlane.Normal.IsParallelTo(OffsetProfile.PointAtStart - OffsetProfile.PointAtEnd,
                            RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) == 0)
                    sideProfiles.Add(OffsetProfile);
            }
            else
            {
                var polyline = OffsetProfile.ToPolyline();
                if (polyline.Count == 2)
                {
                    if (TopPlane.Normal.IsParallelTo(OffsetProfile.PointAtStart - OffsetProfile.PointAtEnd,
                                RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) == 0)
                        sideProfiles.Add(OffsetProfile);
                }
                else
                {
                    // Keeps the stretch from the last vertex on the top plane to the first vertex
                    // on the bottom plane. With vertices 0 and 1 on top, 2 on neither and 3 on
                    // bottom, lastTop is 1, firstBottom is 3 and the range covers vertices 1 to 3.
                    // Last and First throw if no vertex lies on the respective plane.
                    var lastTop = Enumerable.Range(0, polyline.Count)
                            .Last(i => Math.Abs(TopPlane.DistanceTo(polyline[i])) < AbsoluteTolerance);
                    var firstBottom = Enumerable.Range(0, polyline.Count)
                            .First(i => Math.Abs(BottomPlane.DistanceTo(polyline[i])) < AbsoluteTolerance);
                    var range = polyline.GetRange(lastTop, firstBottom - lastTop + 1).ToList();
                    // A one-point range has no segment; a longer range is kept when Split against
                    // FrontLimit returns any piece.
                    if (range.Count > 1)
                        if (Split(range, _frontLimit).Count > 0)
                            sideProfiles.Add(new PolylineCurve(range));
                }
            }


            // With a side profile the edges come from its ends. The branch for three or more
            // profiles uses an end only when it lies on the face plane, and otherwise takes the
            // point where the cross-section plane, that face and FrontLimit meet.
            if (sideProfiles.Any())
            {
                if (sideProfiles.Count < 3)
                    _topEdge = new Line(sideProfiles[0].PointAtStart, JointAxis);
                else
                {
                    if (Math.Abs(TopPlane.DistanceTo(sideProfiles[0].PointAtStart)) < AbsoluteTolerance)
                        _topEdge = new Line(sideProfiles[0].PointAtStart, JointAxis);
                    else
                    {
                        Intersection.PlanePlanePlane(CrossSectionPlane, TopPlane, _frontLimit, out var intersection);
                        _topEdge = new Line(intersection, JointAxis);
                    }
                }

                if (sideProfiles.Count < 3)
                    _bottomEdge = new Line(sideProfiles[sideProfiles.Count - 1].PointAtEnd, JointAxis);
                else
                {
                    if (Math.Abs(BottomPlane.DistanceTo(sideProfiles[sideProfiles.Count - 1].PointAtEnd)) < this.AbsoluteTolerance)
                        _bottomEdge = new Line(sideProfiles[sideProfiles.Count - 1].PointAtEnd, JointAxis);
                    else
                    {
                        Intersection.PlanePlanePlane(CrossSectionPlane, BottomPlane, _frontLimit, out var intersection);
                        _bottomEdge = new Line(intersection, JointAxis);
                    }
                }
            }
            else
            {
                // With no side profile, the edges fall back to the profile's own ends, the same
                // points that TopLine and BottomLine use.
                _topEdge = new Line(OffsetProfile.PointAtStart, JointAxis);
                _bottomEdge = new Line(OffsetProfile.PointAtEnd, JointAxis);
            }
        }

        private Curve BuildCuttingProfile(Polyline poly)
        {
            var result = new Polyline(poly);
            // Lengthens both ends by BaseOffset times the adjoining segment vector, not a unit
            // vector: with poly[0]=(0,0,0), poly[1]=(0,0,-1) and BaseOffset 2, result[0] becomes
            // (0,0,2). The polyline needs at least two points.
            result[0] += CrossSectionPath.BaseOffset * (poly[0] - poly[1]);
            result[poly.Count - 1] += CrossSectionPath.BaseOffset * (poly[poly.Count - 1] - poly[poly.Count - 2]);
            return result.ToPolylineCurve();
        }

        public Curve GetClosedCrossSection(double length)
        {
            // Closes the profile with a return path: from its start to the plane offset from
            // BackLimit by length, across to the end point's projection on that plane, and back to
            // its end. Returns null unless joining gives exactly one curve.
            var plane = Helpers.OffsetPlane(_backLimit, length);
            var p1 = plane.ClosestPoint(OffsetProfile.PointAtStart);
            var p2 = plane.ClosestPoint(OffsetProfile.PointAtEnd);
            var poly = new Polyline
            {
                    OffsetProfile.PointAtStart,
                    p1,
                    p2,
                    OffsetProfile.PointAtEnd
            };
            var joined = Curve.JoinCurves(new List<Curve>
                    {
                            OffsetProfile,
                            poly.ToPolylineCurve()
                    },
                    AbsoluteTolerance);
            if (joined == null || joined.Length != 1) return null;
            return joined[0];
        }

        /// <summary>
        /// Splits polyline at the intersection plane junctions
        /// </summary>
        /// <param name="polyline">Profile</param>
        /// <param name="plane">split plane</param>
        private List<Polyline> Split(List<Point3d> polyline, Plane plane)
        {
            var result = new List<Polyline>();
            int left = 0;
            int right = polyline.Count;
            bool offPlaneSeen = false;

            // Each vertex from index 1 that lies on the plane closes the piece that began at left.
            // A multi-step piece is always kept; a single step between two on-plane vertices is
            // kept only before any off-plane vertex has been seen. For A and B off the plane, C on
            // it and D off it, the loop adds [A,B,C] at C, and the tail [C,D] is added after the
            // loop.
            for (int i = 1; i < right; i++)
            {
                Point3d p = polyline[i];
                if (Math.Abs(plane.DistanceTo(p)) < AbsoluteTolerance)
                {
                    if (i - left > 1)
                    {
                        result.Add(new Polyline(polyline.GetRange(left, i - left + 1)));
                        offPlaneSeen = true;
                    }
                    else
                    {
                        if (!offPlaneSeen) result.Add(new Polyline(polyline.GetRange(left, 2)));
                    }

                    left = i;
                }
                else
                {
                    offPlaneSeen = true;
                }
            }

            // Adds the remaining tail unless the last vertex itself closed a piece.
            if (left != polyline.Count - 1)
                result.Add(new Polyline(polyline.GetRange(left, polyline.Count - left)));

            return result;
        }

        public IEnumerable<Brep> GetBreps(Plane start, Plane end, out LineCurve top, out LineCurve bottom)
        {
            // dir runs from the start plane to the end plane's origin. The top and bottom rails
            // start from the ends of the start copy along dir, and the end copy is then extruded
            // back along the reversed dir.
            var dir = end.Origin - start.ClosestPoint(end.Origin);
            var crossSectionStart = Helpers.CopyAndMove(OffsetProfile, start.ClosestPoint(OffsetProfile.PointAtStart));
            var crossSectionEnd =
                Helpers.CopyAndMove(OffsetProfile, end.ClosestPoint(OffsetProfile.PointAtStart));
            top = new LineCurve(new Line(crossSectionStart.PointAtStart, dir));
            bottom = new LineCurve(new Line(crossSectionStart.PointAtEnd, dir));
            dir.Reverse();
            // A single-span profile yields one surface, or none at all if any false edge is
            // recorded.
            if (crossSectionStart.SpanCount == 1)
            {
                if (!HasFalseEdge)
                {
                    var surf = Surface.CreateExtrusion(crossSectionEnd, dir);
                    return surf != null ? new[] { surf.ToBrep() } : new Brep[0];
                }

                return new Brep[0];
            }

            // Each segment of the end copy is extruded unless GetEdge maps its index to a false
            // edge, and null extrusions are dropped. The query is lazy, so FalseEdges is read when
            // the result is enumerated, not when GetBreps returns.
            return crossSectionEnd.DuplicateSegments().Select((x, i) => new { i, Value = x })
                    .Where(i => !FalseEdges.Contains(GetEdge(i.i))).Select(i =>
                            Surface.CreateExtrusion(i.Value, dir))
                    .Where(e => e != null).Select(e => e.ToBrep());
        }

        private Brep Extrude(Curve curve, Plane start, Plane end, double angle)
        {
            var startPoint = start.ClosestPoint(curve.PointAtStart);
            var ang = Math.Tan(angle);
            // The start copy is pulled back by tan(angle) times Depth, and twice that amount is
            // added to the extrusion vector, so the surface overhangs both planes by that
            // distance: an angle of 45 degrees with Depth 10 gives an overhang of 10 at each end.
            var extrusionIncline = Math.Abs(ang * Math.Abs(this.BackLimit.DistanceTo(this.FrontLimit.Origin)));
            var startCurve = Helpers.CopyAndMove(curve, startPoint - start.Normal * extrusionIncline);
            var line = new Line(startPoint, start.Normal);
            // The line along the start normal meets the end plane at p2, which gives the span from
            // plane to plane.
            Intersection.LinePlane(line, end, out var intersection);
            var p2 = line.PointAt(intersection);

            return Surface.CreateExtrusion(startCurve, p2 - startPoint + 2 * extrusionIncline * start.Normal)
                    .ToBrep();
        }

        public static bool AreOriented(CrossSectionPath path1, CrossSectionPath path2)
        {
            // Coplanar pairs reuse the stored flag. Otherwise Vector3d * Vector3d is a dot
            // product, and the pair counts as oriented when path1's axis against path2's normal
            // and path2's axis against path1's normal have the same sign; a zero on either side
            // gives false.
            if (path1.IsCoplanarWith(path2)) return path1.IsOriented;
            return path1.Axis * path2.TopPlane.Normal * (path2.Axis * path1.TopPlane.Normal) > 0.0;
        }

        public Curve GetOffsetProfile(double offset)
        {
            // Moves each inner segment that is parallel to the faces by offset along the top
            // normal, then rebuilds its two end vertices from the lines of its neighbours so the
            // polyline stays connected. The first and last segments never move. With four vertices
            // only segment 1 is checked; with three or fewer the loop does not run and the profile
            // comes back unchanged.
            var polyline = this.OffsetProfile.ToPolyline();

            for (int i = 1, end = polyline.Count; i < end - 2; i++)
            {
                int k = i + 1;
                var p0 = polyline[i];
                var p1 = polyline[k];
                var v = p0 - p1;

                if (v.IsPerpendicularTo(TopPlane.Normal, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians))
                {
                    var line = polyline.SegmentAt(i);
                    line.Transform(Transform.Translation(offset * TopPlane.Normal));

                    // previousSegment is read after earlier iterations may have moved vertex i, so
                    // a vertex already shifted for the previous segment is the one used here.
                    var previousSegment = polyline.SegmentAt(i - 1);
                    var nextSegment = polyline.SegmentAt(k);

                    Intersection.LineLine(line, previousSegment, out var a, out var b);
                    polyline[i] = line.PointAt(a);

                    Intersection.LineLine(line, nextSegment, out a, out b);
                    polyline[k] = line.PointAt(a);
                }
            }

            return polyline.ToPolylineCurve();
        }

        public double Depth
        {
            get
            {
                // The extent of the profile along Axis, measured from BackLimit to FrontLimit's
                // origin; it is valid only after Build.
                return Math.Abs(BackLimit.DistanceTo(FrontLimit.Origin));
            }
        }

        /// <summary>
        /// Extrudes a curve between two planes and truncates it along the plane normal
        /// </summary>
        public Brep Extrude(Curve curve, Plane startPlane, Plane endPlane, double joinTolerance,
                out Curve startCurve)
        {
            // The start curve is pulled back, and the extrusion lengthened, by tan of the angle
            // between the plane normals times Depth; with parallel planes the angle is 0 and
            // nothing is added.
            var angle = Vector3d.VectorAngle(startPlane.Normal, endPlane.Normal);

            var startPoint = startPlane.ClosestPoint(curve.PointAtStart);
            var ang = Math.Tan(angle);
            var extrusionIncline = Math.Abs(ang * Math.Abs(this.BackLimit.DistanceTo(this.FrontLimit.Origin)));
            startCurve = Helpers.CopyAndMove(curve, startPoint - startPlane.Normal * extrusionIncline);
            var line = new Line(startPoint, startPlane.Normal);
            Intersection.LinePlane(line, endPlane, out var intersection);
            var p2 = line.PointAt(intersection);

            // Segments are extruded one by one and joined with joinTolerance, and only the first
            // joined brep is returned. A curve with no segments is extruded whole.
            var edges = startCurve.DuplicateSegments();

            if (edges.Length == 0)
                return Surface.CreateExtrusion(startCurve,
                        p2 - startPoint + 2 * extrusionIncline * startPlane.Normal).ToBrep();
            return Brep.JoinBreps(edges.Select(s => Surface.CreateExtrusion(s,
                                    p2 - startPoint + 2 * extrusionIncline * startPlane.Normal).ToBrep()),
                    joinTolerance)[0];
        }

        internal PolylineCurve ValidateProfile(PolylineCurve plc, double weldTolerance, out bool needsUpdate)
        {
            needsUpdate = false;
            Polyline profile = plc.ToPolyline();
            int oldCount = profile.Count;
            Helpers.Weld(profile, AbsoluteTolerance);
            if (profile.Count != oldCount) needsUpdate = true;
            // Distances are signed, so only vertices beyond tolerance on the positive side of
            // TopPlane trigger a trim against the flipped plane; BottomPlane is handled the same
            // way with its own normal.
            if (profile.Any(p => TopPlane.DistanceTo(p) > AbsoluteTolerance))
            {
                var plane = new Plane(TopPlane);
                plane.Flip();
                plc = Helpers.TrimAnJoint(plc, plane, this.AbsoluteTolerance);
                needsUpdate = true;
            }

            if (profile.Any(p => BottomPlane.DistanceTo(p) > AbsoluteTolerance))
            {
                var plane = new Plane(BottomPlane);
                plane.Flip();
                plc = Helpers.TrimAnJoint(plc, plane, this.AbsoluteTolerance);
                needsUpdate = true;
            }

            // The curve is reversed only when neither its start nor its end matches the welded
            // profile's first and last points. If no trim happened, plc is still the caller's
            // curve, so this reverses that object.
            if (!plc.PointAtStart.EpsilonEquals(profile.First, AbsoluteTolerance))
                if (!plc.PointAtEnd.EpsilonEquals(profile.Last, AbsoluteTolerance))
                    plc.Reverse();

            // Any change re-welds the result with weldTolerance, which can differ from the
            // AbsoluteTolerance used for the first weld.
            if (needsUpdate)
            {
                profile = plc.ToPolyline();
                profile = Helpers.Weld(profile, weldTolerance);
                plc = profile.ToPolylineCurve();
            }

            return plc;
        }
    }
}

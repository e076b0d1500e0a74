/*
 * Builds the solid corner where two joints of one shell part meet at a vertex, and answers
 * geometric queries about it. The constructor orients both joint vectors relative to the vertex
 * and reads this part's cross section at each joint end. It then sorts the corner into straight,
 * reflex or non-reflex, and derives corner points, limit planes and, except for a straight corner,
 * a joined side brep and a form brep. Build comes next: it pushes the incoming and outgoing planes
 * past the form, trims the form with them, removes the top and bottom caps and keeps their
 * outlines in topPoly and bottomPoly, which GetPolyLine reads. The static helpers compare two
 * solvers: they classify the shared vertex, compute a bisecting plane, and test or compute their
 * overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;


namespace BradeNor
{
    

    /// <summary>
    /// There is one instance per corner of one part. The constructor fixes most results; only
    /// _brep, the profiles, the incoming and outgoing planes, the outlines and the trim flags
    /// change later, through Build, Trim(Plane) and ExchangeFace.
    /// </summary>
    public class VertexSolver
    {
        /// <summary>
        /// Direction of joint1 as seen from this vertex: JointDirection is negated when the vertex
        /// sits at the joint's end. Both vectors follow the same rule, so their sum, or its
        /// negation, can serve as Bisector.
        /// </summary>
        public readonly Vector3d Vector1;
        public readonly Vector3d Vector2;
        /// <summary>
        /// Unit vector chosen by angle type: the first cross section's axis for a straight corner,
        /// the normalised sum of the two joint vectors for a non-reflex one, and the negated sum
        /// for a reflex one.
        /// </summary>
        public readonly Vector3d Bisector;
        /// <summary>
        /// Taken from joint1 only, as its start or end point depending on StartEnd1.
        /// </summary>
        public readonly Point3d Vertex;
        public readonly double Thickenss;
        /// <summary>
        /// Copies of the first cross section's planes; the second section's planes are never read.
        /// The constructor ends by moving their origins to the corners, except for a straight
        /// corner, which returns earlier.
        /// </summary>
        public readonly Plane BottomPlane;
        public readonly Plane TopPlane;
        /// <summary>
        /// Edge indices of both joints; MayIntersect compares them to tell whether two non-reflex
        /// solvers share a joint.
        /// </summary>
        public readonly int Joint1Index;
        public readonly int Joint2Index;
        /// <summary>
        /// Joined side surfaces of both cross sections. The value stays null for a straight corner
        /// and when the join returns null. Intersect(out Curve[]) trims another solver's form with
        /// a flipped copy of it.
        /// </summary>
        public readonly Brep Sides;

        /// <summary>
        /// Which end of each joint touches this vertex. It fixes the sign of Vector1 and Vector2
        /// and picks the cross section map for that end. In SetJointPlane it also decides whether
        /// the joint's start plane or end plane is replaced.
        /// </summary>
        internal readonly JointEnd StartEnd1;
        internal readonly JointEnd StartEnd2;
        /// <summary>
        /// Joint vectors scaled by joint length, oriented like Vector1 and Vector2. Their lengths
        /// drive the depth and offset heuristics, and they span the start planes, the corner edges
        /// and the prism in dummyForm.
        /// </summary>
        internal readonly Vector3d joint_1_direction;
        internal readonly Vector3d joint_2_direction;


        /// <summary>
        /// Top and bottom points of each side on its start plane, set only for non-straight
        /// corners. Build finds the cap faces by which of these their loops pass through, and
        /// CanTrim tests all four against a plane.
        /// </summary>
        Point3d pT1;
        Point3d pT2;
        Point3d pB1;
        Point3d pB2;
        public readonly bool DisJoint;
        /// <summary>
        /// This part's cross section paths at the vertex end of each joint, looked up by PartIndex
        /// in the two maps.
        /// </summary>
        public readonly CrossSectionPath CrossSection1;
        public readonly CrossSectionPath CrossSection2;

        /// <summary>
        /// Planes two joint vectors beyond the chosen corner, with normals facing back toward it.
        /// The side extrusions start on them, and Build ignores form vertices on them when it
        /// pushes the incoming and outgoing planes outward.
        /// </summary>
        readonly Plane startPlane1;
        readonly Plane startPlane2;
        /// <summary>
        /// Distance tolerance for every intersection, trim, join and side test. PlanarityTolerance
        /// is used only for planar brep construction and planarity checks.
        /// </summary>
        private readonly double AbsoluteTolerance;
        private readonly double PlanarityTolerance;
        /// <summary>
        /// Outlines of the top and bottom caps, reset and filled by Build. Either can remain null,
        /// for instance when a straight corner's two end points coincide or a cap cut fails.
        /// GetPolyLine needs them to be set.
        /// </summary>
        public PolylineCurve topPoly;
        public PolylineCurve bottomPoly;


        /// <summary>
        /// The solid around the corner. It is null for a straight corner and whenever the
        /// constructor's final join does not give exactly one piece. Build and Trim(Plane) replace
        /// it with trimmed versions.
        /// </summary>
        public Brep Form => _brep;
        private Brep _brep;
        public int Id;
        public Polyline IncomingProfile;
        public Polyline OutgoingProfile;
        /// <summary>
        /// Cross section maps for the vertex end of each joint; GetGeometry looks up false edges
        /// and their nodes in them.
        /// </summary>
        private readonly CrossSectionMap map1;
        private readonly CrossSectionMap map2;
        /// <summary>
        /// Minimum depth for offsetting the incoming and outgoing planes, never below twice the
        /// tolerance. With tolerance 0.01, an offset of 0 becomes 0.02 and an offset of 0.5 stays
        /// 0.5.
        /// </summary>
        private readonly double _vertexOffset;
        public readonly AngleType AngleType;
        /// <summary>
        /// Angle from joint_2_direction to joint_1_direction, measured in the shell's base plane,
        /// so it covers a full turn and can tell a reflex corner from a non-reflex one.
        /// </summary>
        public readonly double Angle;
        /// <summary>
        /// Corners on the top plane. For a straight corner they come from the miter plane and the
        /// chosen outer or inner limit. Otherwise they are where the two front limits, or the two
        /// back limits, meet the top plane.
        /// </summary>
        public readonly Point3d OuterTopCorner;
        public readonly Point3d InnerTopCorner;

        /// <summary>
        /// These breps should be subtracted from final geometry
        /// </summary>
        public List<Brep> cutters;
        /// <summary>
        /// OnFace when both paths are butt based and can be offset, OnVertex when neither can, and
        /// OnEdge when exactly one can.
        /// </summary>
        public VertexLocation Location;

        /// <summary>
        /// Classifies Vertex by its signed distance from TopPlane. More than the tolerance on the
        /// normal side gives Bottom, more than the tolerance on the other side gives Top, and
        /// anything within the band gives Mid. With tolerance 0.01, distances 0.5, -0.5 and 0.004
        /// give Bottom, Top and Mid.
        /// </summary>
        internal BasePlaneLocation BasePlaneLocation
        {
            get
            {
                var dis = TopPlane.DistanceTo(Vertex);
                if (dis > AbsoluteTolerance)
                    return BasePlaneLocation.Bottom;
                else if (dis < -AbsoluteTolerance)
                    return BasePlaneLocation.Top;
                else
                    return BasePlaneLocation.Mid;
            }
        }

        /// <summary>
        /// Placeholders until the constructor sets both indices from its arguments.
        /// </summary>
        public readonly int VertexIndex = -1;
        public readonly int PartIndex = -1;
        /// <summary>
        /// Stays true until Build finishes with a form.
        /// </summary>
        internal bool IsEmpty = true;

        /// <summary>
        /// Meeting points of the lines through the first points of both offset profiles, and
        /// through their last points, along the joint vectors. The constructor uses them as apexes
        /// of the non-reflex caps, and Build as the middle points of the reflex outlines.
        /// </summary>
        private Point3d _topPoint;
        private Point3d _bottomPoint;
        /// <summary>
        /// First set to the projections of Vertex onto the top and bottom planes. Both are then
        /// replaced by points on the first section's top and bottom edges: on the miter plane for a
        /// straight corner, otherwise where the edges of both sections meet.
        /// </summary>
        public readonly Point3d TopCorner;
        public readonly Point3d BottomCorner;

        public Vector3d Normal => TopPlane.Normal;
        public readonly Plane SidePlane1;
        public readonly Plane SidePlane2;
        /// <summary>
        /// Rebuilt on every read from the current TopCorner with Bisector and Normal as axes, so
        /// its normal is perpendicular to both; it is the miter plane of a straight corner.
        /// </summary>
        public Plane BisecPlane => new Plane(TopCorner, Bisector, Normal);
        /// <summary>
        /// Planes that end the joints at this corner, with normals along joint_1_direction and
        /// joint_2_direction. They stay unset until the constructor runs; Build then moves them
        /// outward, and SetJointPlane hands them to the joints.
        /// </summary>
        public Plane IncomingPlane = Plane.Unset;
        public Plane OutgoingPlane = Plane.Unset;
        /// <summary>
        /// Caches for the five bounding planes used by intersect and the five corner edges used by
        /// Intersect(VertexSolver, double). Each is built from the corners on first use and never
        /// refreshed.
        /// </summary>
        Plane[] _planes;
        Line[] _edges;
        /// <summary>
        /// Set by ExchangeFace when a corner of this solver lies beyond a neighbour's bottom or top
        /// plane.
        /// </summary>
        internal bool TrimTop;
        internal bool TrimBottom;
        /// <summary>
        /// Cache behind DummyForm.
        /// </summary>
        private Brep _dummyForm;

        /// <summary>
        /// Both joints must end at this vertex. Vertex is read from joint1 alone, while each
        /// joint's end is found separately through StartOrEnd.
        /// </summary>
        public VertexSolver
            (
                int partIndex,
                int vertexIndex,
                Shell shell,
                Joint joint1,
                Joint joint2,
                double offset,
                double absoluteTolerance,
                double planarityTolerance,
                ref Messenger messenger
            )
        {
            AbsoluteTolerance = absoluteTolerance;
            PlanarityTolerance = planarityTolerance;

            PartIndex = partIndex;
            VertexIndex = vertexIndex;
            Thickenss = shell.Thickness;
            Joint1Index = joint1.EdgeIndex;
            Joint2Index = joint2.EdgeIndex;
            _vertexOffset = Math.Max(2 * AbsoluteTolerance, offset);

            StartEnd1 = joint1.StartOrEnd(VertexIndex);
            StartEnd2 = joint2.StartOrEnd(VertexIndex);


            Vector1 = (StartEnd1 == JointEnd.Start) ? joint1.JointDirection : -joint1.JointDirection;
            Vector2 = (StartEnd2 == JointEnd.Start) ? joint2.JointDirection : -joint2.JointDirection;

            joint_1_direction = Vector1 * joint1.Length;
            joint_2_direction = Vector2 * joint2.Length;

            Vertex = (StartEnd1 == JointEnd.Start) ? joint1.StartPoint : joint1.EndPoint;

            map1 = joint1.GetCrossSectionMap(StartEnd1);
            map2 = joint2.GetCrossSectionMap(StartEnd2);



            CrossSection1 = map1.GetPathByKey(PartIndex) as CrossSectionPath;
            CrossSection2 = map2.GetPathByKey(PartIndex) as CrossSectionPath;

            // A side counts as offset only when its joint is butt based and its map allows
            // offsetting this path; the two flags together choose Location.
            bool offsetPath1 = map1.JointBase == JointBase.Butt && map1.CanOffsetPath(CrossSection1);
            bool offsetPath2 = map2.JointBase == JointBase.Butt && map2.CanOffsetPath(CrossSection2);

            if (offsetPath1 && offsetPath2)
                Location = VertexLocation.OnFace;
            else if (!offsetPath1 && !offsetPath2)
                Location = VertexLocation.OnVertex;
            else
                Location = VertexLocation.OnEdge;

            TopPlane = new Plane(CrossSection1.TopPlane);
            BottomPlane = new Plane(CrossSection1.BottomPlane);

            // Provisional corners. BisecPlane is built from TopCorner, so a straight corner's
            // profile projection and its outer and inner corners use this projected point before
            // TopCorner moves onto the miter.
            TopCorner = TopPlane.ClosestPoint(Vertex);
            BottomCorner = BottomPlane.ClosestPoint(Vertex);


            // Profiles as polylines. For a straight corner they are projected onto the miter
            // plane, and Build later moves them onto the final incoming and outgoing planes.
            IncomingProfile = CrossSection1.OffsetProfile.ToPolyline();
            OutgoingProfile = CrossSection2.OffsetProfile.ToPolyline();


            // Example: joint vectors a quarter turn apart give about π/2 or 3π/2, depending on
            // their order around the base plane normal, which makes the corner non-reflex or
            // reflex.
            Angle = Vector3d.VectorAngle(joint_2_direction, joint_1_direction, shell.BasePlane);
            // Within the tolerance of π the joints continue in a line. Each profile is then
            // projected along its own joint vector onto the miter plane, so both end on one shared
            // section.
            if (Math.Abs(Angle - Math.PI) < AbsoluteTolerance)
            {
                AngleType = AngleType.Straight;
                Bisector = CrossSection1.Axis;

                IncomingProfile = Helpers.Project(IncomingProfile, BisecPlane, Vector1);
                OutgoingProfile = Helpers.Project(OutgoingProfile, BisecPlane, Vector2);

            }
            else if (Angle - Math.PI > -AbsoluteTolerance)
            {
                // The straight band has already been taken, so Angle − π > −tolerance here means
                // the angle exceeds π by at least the tolerance. The plain sum bisects the smaller
                // angle between the vectors, so it is negated to point into the reflex opening.
                AngleType = AngleType.Reflex;
                Bisector = -1 * (Vector1 + Vector2);
                Bisector.Unitize();
            }
            else
            {
                // The sum of the two joint vectors points between them, into the corner.
                AngleType = AngleType.NonReflex;
                Bisector = (Vector1 + Vector2);
                Bisector.Unitize();
            }



            if (AngleType == AngleType.Straight)
            {
                // The outer front limit is picked by taking the second section's front limit when
                // its origin lies on the positive side of the first. The back limits are compared
                // the opposite way to pick the inner limit.
                Plane pp1 = CrossSection1.FrontLimit;
                Plane pp2 = CrossSection2.FrontLimit;
                Plane outerLimit = (pp1.DistanceTo(pp2.Origin) > 0) ? CrossSection2.FrontLimit : CrossSection1.FrontLimit;

                pp1 = CrossSection1.BackLimit;
                pp2 = CrossSection2.BackLimit;
                Plane innerLimit = (pp1.DistanceTo(pp2.Origin) < 0) ? CrossSection2.BackLimit : CrossSection1.BackLimit;
                
                Intersection.PlanePlanePlane(TopPlane, outerLimit, BisecPlane, out OuterTopCorner);
                Intersection.PlanePlanePlane(TopPlane, innerLimit, BisecPlane, out InnerTopCorner);

                // Both planes pass through the inner corner. The joint vectors run in opposite
                // directions, so the two planes coincide and differ only in the sign of their
                // normals.
                IncomingPlane = new Plane(InnerTopCorner, joint_1_direction);
                OutgoingPlane = new Plane(InnerTopCorner, joint_2_direction);

                // The final corners are where the first section's top and bottom edges cross the
                // miter plane. The parameter is on the infinite line, so the point can lie beyond
                // the edge's ends.
                Intersection.LinePlane(CrossSection1.TopEdge, BisecPlane, out double p);
                TopCorner = CrossSection1.TopEdge.PointAt(p);

                Intersection.LinePlane(CrossSection1.BottomEdge, BisecPlane, out p);
                BottomCorner = CrossSection1.BottomEdge.PointAt(p);

                // A straight corner stops here. No side breps, start planes, side planes or form
                // are built, so Sides and Form stay null, and TopPlane and BottomPlane keep the
                // first section's origins.
                return;
            }





            Intersection.PlanePlanePlane(TopPlane, CrossSection1._frontLimit, CrossSection2._frontLimit, out OuterTopCorner);
            Intersection.PlanePlanePlane(TopPlane, CrossSection1._backLimit, CrossSection2._backLimit, out InnerTopCorner);


            // offset planes to design IncomingPlane & OutgoingPlane

            var depth1 = Math.Min(Math.Max(_vertexOffset, joint_1_direction.Length / 100), joint_1_direction.Length / 4);
            var depth2 = Math.Min(Math.Max(_vertexOffset, joint_2_direction.Length / 100), joint_2_direction.Length / 4);

            // The planes are offset from the outer corner of a reflex corner and from the inner
            // corner otherwise. Each depth is _vertexOffset clamped between 1% and 25% of the
            // joint length. With _vertexOffset 0.02, a length of 10 gives max(0.02, 0.1) = 0.1,
            // while a length of 0.04 gives min(0.02, 0.01) = 0.01, so the 25% cap wins for short
            // joints.
            Point3d visual = (AngleType == AngleType.Reflex) ? OuterTopCorner : InnerTopCorner;
            IncomingPlane = new Plane(visual + depth1 * Vector1, joint_1_direction);
            OutgoingPlane = new Plane(visual + depth2 * Vector2, joint_2_direction);


            // actual corners to trim top & bottom edges of crosssections

            Intersection.LineLine(CrossSection1.TopEdge, CrossSection2.TopEdge, out double C1p_t, out double C2p_t);
            // Closest points of the infinite lines through both top edges; the point on the first
            // section's edge becomes TopCorner. The bottom edges are handled the same way.
            TopCorner = CrossSection1.TopEdge.PointAt(C1p_t);

            Intersection.LineLine(CrossSection1.BottomEdge, CrossSection2.BottomEdge, out double C1p_b, out double C2p_b);
            BottomCorner = CrossSection1.BottomEdge.PointAt(C1p_b);






            // planes for cutting discontinuities at start surface

            startPlane1 = new Plane(visual + 2 * joint_1_direction, -joint_1_direction);
            // Each start plane sits twice the joint vector out from the chosen corner and faces
            // back toward it, so each side extrusion starts beyond its joint and runs back to the
            // end plane.
            startPlane2 = new Plane(visual + 2 * joint_2_direction, -joint_2_direction);

            // planes for cutting discontinuities at end surface


            Plane ep1 = Plane.Unset;
            // End planes where each side's extrusion stops: a reflex corner stops each side at the
            // other section's back limit, and a non-reflex one at the other section's front limit.
            Plane ep2 = Plane.Unset;
            switch (AngleType)
            {

                case AngleType.Reflex:
                    
                    ep1 = CrossSection2.BackLimit;
                    ep2 = CrossSection1.BackLimit;
                    break;

                case AngleType.NonReflex:

                    ep1 = CrossSection2.FrontLimit;
                    ep2 = CrossSection1.FrontLimit;
                    break;

                case AngleType.Straight:

                    ep1 = ep2 = BisecPlane;
                    break;

            }


            IEnumerable<Brep> remaining1, remaining2;
            // When both offset profiles are single segments, each side is a flat quad from the
            // corner edge TopCorner–BottomCorner out to that edge's projection on the start plane,
            // so no extrusion or trimming is needed.
            if (CrossSection1.OffsetProfile.PointCount == 2 && CrossSection2.OffsetProfile.PointCount == 2)
            {
                pT1 = startPlane1.ClosestPoint(TopCorner);
                pT2 = startPlane2.ClosestPoint(TopCorner);
                pB1 = startPlane1.ClosestPoint(BottomCorner);
                pB2 = startPlane2.ClosestPoint(BottomCorner);

                Brep quad = Brep.CreateFromCornerPoints(BottomCorner, TopCorner, pT1, pB1, PlanarityTolerance);
                Brep quad2 = Brep.CreateFromCornerPoints(TopCorner, BottomCorner, pB2, pT2, PlanarityTolerance);

                remaining1 = new List<Brep>() { quad };
                remaining2 = new List<Brep> { quad2 };
            }
            else
            {
                // cutters is created only on this branch, so it stays null for two-point profiles
                // unless the join check below replaces it.
                cutters = new List<Brep>();
                // Each side is extruded twice: once from its profile and once from a copy offset
                // by 2×tolerance (−2×tolerance for the second side). Trim uses the offset copies
                // only as alternate cutters, for faces parallel to the top plane.
                Brep extrudeSrv1 = Extrude
                    (
                        CrossSection1.OffsetProfile,
                        startPlane1,
                        ep1,
                        Bisector,
                        CrossSection1.Depth,
                        AbsoluteTolerance
                        , out Curve s1
                    );

                Brep extrudeSrv1Alt = Extrude
                    (
                        CrossSection1.GetOffsetProfile(2 * AbsoluteTolerance),
                        startPlane1,
                        ep1,
                        Bisector,
                        CrossSection1.Depth,
                        AbsoluteTolerance
                        , out Curve tmp
                    );

                // Extrude sets its start curve before it can fail, so these points exist even when
                // the extrusion itself is null.
                pT1 = s1.PointAtStart;
                pB1 = s1.PointAtEnd;

                if (extrudeSrv1 != null)   // in case Extrude fails
                {
                    // Reflex extrusions are reversed, together with their alternate cutters,
                    // before they are used.
                    if (AngleType == AngleType.Reflex)
                    {
                        extrudeSrv1.Flip();
                        extrudeSrv1Alt.Flip();
                    }

                    cutters.Add(extrudeSrv1);
                }



                Brep extrudeSrv2 = Extrude
                    (
                        CrossSection2.OffsetProfile,
                        startPlane2,
                        ep2,
                        Bisector,
                        CrossSection2.Depth,
                        AbsoluteTolerance
                        , out Curve s2
                    );

                Brep extrudeSrv2Alt = Extrude
                    (
                        CrossSection2.GetOffsetProfile(-2 * AbsoluteTolerance),
                        startPlane2,
                        ep2,
                        Bisector,
                        CrossSection2.Depth,
                        AbsoluteTolerance
                        , out Curve ts
                    );

                pT2 = s2.PointAtStart;
                pB2 = s2.PointAtEnd;

                if (extrudeSrv2 != null)   // in case Extrude fails
                {
                    if (AngleType == AngleType.Reflex)
                    {
                        extrudeSrv2.Flip();
                        extrudeSrv2Alt.Flip();
                    }
                        
                    cutters.Add(extrudeSrv2);
                }

                if (AngleType == AngleType.Straight)
                {
                    remaining1 = new List<Brep> { extrudeSrv1 };
                    remaining2 = new List<Brep> { extrudeSrv2 };
                }
                else
                {
                    // Each side is cut by the other side's extrusion so that the two meet at the
                    // corner. Trim decides per face whether the main or the alternate cutter
                    // applies.
                    remaining1 = Trim(extrudeSrv1, extrudeSrv2, extrudeSrv2Alt);
                    remaining2 = Trim(extrudeSrv2, extrudeSrv1, extrudeSrv1Alt);
                }
            }

            // planes to cut preview section
            SidePlane1 = new Plane(TopCorner, Vector1, BottomCorner - TopCorner);
            // SidePlane1 spans Vector1 and the downward corner edge, and SidePlane2 spans Vector2
            // and the upward edge. Reversing the second axis between them sets which side each
            // normal faces.
            SidePlane2 = new Plane(TopCorner, Vector2, TopCorner - BottomCorner);

            List<Brep> all = remaining1.Concat(remaining2).ToList();

            // joint the results together
            Brep[] joined = Brep.JoinBreps(all, AbsoluteTolerance);
            // A null join leaves Sides null. For a non-reflex corner, more than one piece means
            // the sides did not close: the error is reported and the pieces replace cutters, while
            // Sides still takes the first piece.
            if (joined != null)
            {
                if (joined.Length > 1 && AngleType == AngleType.NonReflex)
                {
                    messenger.Add($"Unable to create geometry in part {PartIndex} at vertex {VertexIndex}.\r\n You may need to adjust the model tolerance.", WarningLevel.Error);
                    
                    cutters = new List<Brep>(joined);

                }

                Sides = joined[0];

            }




            // Lines through the first and last point of each offset profile, along the joint
            // vectors. Crossing the two first-point lines gives _topPoint and crossing the two
            // last-point lines gives _bottomPoint, both taken on the first joint's line.
            Line l1 = new Line(CrossSection1.OffsetProfile.PointAtStart, joint_1_direction);
            Line l2 = new Line(CrossSection2.OffsetProfile.PointAtStart, joint_2_direction);

            Line l1t = new Line(CrossSection1.OffsetProfile.PointAtEnd, joint_1_direction);
            Line l2t = new Line(CrossSection2.OffsetProfile.PointAtEnd, joint_2_direction);

            Intersection.LineLine(l1, l2, out double _tmp, out double _tmp2);
            _topPoint = l1.PointAt(_tmp);
            Intersection.LineLine(l1t, l2t, out _tmp, out _tmp2);
            _bottomPoint = l1t.PointAt(_tmp);

            // A non-reflex form gets triangular top and bottom caps from the two start-plane
            // points to the crossing point; a reflex form gets no caps here.
            if (AngleType == AngleType.NonReflex)
            {
                Brep brep1 = Brep.CreateFromCornerPoints(pT1, _topPoint, pT2, AbsoluteTolerance);
                Brep brep2 = Brep.CreateFromCornerPoints(pB2, _bottomPoint, pB1, AbsoluteTolerance);
                
                all.Add(brep1);
                all.Add(brep2);
            }
            else if (AngleType != AngleType.Reflex) // Straight
            {
                double finalMiter = Math.Max(joint_1_direction.Length, joint_2_direction.Length);

                Point3d pp1 = TopCorner + finalMiter * Bisector;
                Point3d pp2 = BottomCorner + finalMiter * Bisector;

                Polyline incomingOutline = IncomingProfile.Duplicate();
                incomingOutline.Insert(0, pp1);
                incomingOutline.Add(pp2);
                incomingOutline.Add(pp1);

                Polyline outgoingOutline = OutgoingProfile.Duplicate();
                outgoingOutline.Insert(0, pp1);
                outgoingOutline.Add(pp2);
                outgoingOutline.Add(pp1);

                Curve cs1 = incomingOutline.ToPolylineCurve();
                Curve cs2 = outgoingOutline.ToPolylineCurve();


                Curve[] result1 = Curve.CreateBooleanDifference(cs1, cs2, AbsoluteTolerance);
                if (result1 != null && result1.Length != 0)
                {
                    Brep[] bs1 = Brep.CreatePlanarBreps(result1, AbsoluteTolerance);
                    if (bs1 != null && bs1.Length != 0)
                        all.AddRange(bs1);
                }


                Curve[] result2 = Curve.CreateBooleanDifference(cs2, cs1, AbsoluteTolerance);
                if (result2 != null && result2.Length != 0)
                {
                    Brep[] bs2 = Brep.CreatePlanarBreps(result2, AbsoluteTolerance);
                    if (bs2 != null && bs2.Length != 0)
                        all.AddRange(bs2);
                }
            }

            // The form is kept only when everything joins into one brep. Otherwise _brep is null,
            // and Build throws for this corner.
            Brep[] joinedForm = Brep.JoinBreps(all, AbsoluteTolerance);
            if (joinedForm != null && joinedForm.Length == 1)
            {
                _brep = joinedForm[0];
            }
            else
            {
                _brep = null;
                
            }

            // Reflex forms are reversed so their orientation matches the flipped reflex
            // extrusions.
            if (AngleType != AngleType.NonReflex && _brep != null)
                _brep.Flip();

            // update the orgins of the top & bottom faces
            TopPlane.Origin = TopCorner;
            // Both plane origins now lie on the final corners; GetPolyLine starts its closing line
            // from these origins.
            BottomPlane.Origin = BottomCorner;
        }

        /// <summary>
        /// Extrudes a profile from the start plane to the end plane. The profile is moved so its
        /// first point lands on the start plane, then each segment is extruded along the start
        /// plane normal by the distance to the end plane plus twice an overshoot. Faces are flipped
        /// so their normal does not point along the bisector. startCurve returns the moved profile,
        /// and the result is null when the extruded segments fail to join.
        /// </summary>
        private static Brep Extrude(
            Curve curve,
            Plane startPlane,
            Plane endPlane,
            Vector3d bisector,
            double depth,
            double joinTolerance,
            out Curve startCurve)
        {
            double ang = Vector3d.VectorAngle(startPlane.Normal, endPlane.Normal);

            Point3d startPoint = startPlane.ClosestPoint(curve.PointAtStart);
            // The overshoot covers the tilt between the planes across the profile depth, plus the
            // tolerance. For example, normals 30° apart and depth 10 give |tan 30°|·10 + tol ≈
            // 5.77 + tol, and this amount is added twice to the extrusion vector.
            double ext = Math.Abs(Math.Tan(ang) * depth) + joinTolerance;

            startCurve = Helpers.CopyAndMove(curve, startPoint);

            // The line from the moved start point along the start normal meets the end plane at
            // endPoint; the parameter is taken on the infinite line.
            Line l = new Line(startPoint, startPlane.Normal);

            Intersection.LinePlane(l, endPlane, out double par);
            Point3d endPoint = l.PointAt(par);

            Curve[] curves = startCurve.DuplicateSegments();



            // A curve that reports no segments is extruded whole, as a single surface.
            if (curves.Length == 0)
            {
                // single edge can be extruded
                Brep b1 = Surface.CreateExtrusion(startCurve, endPoint - startPoint + 2 * ext * startPlane.Normal).ToBrep();
                // A positive dot product means the face normal points along the bisector, so the
                // face is reversed to point away from it.
                if (b1.Faces[0].NormalAt(0, 0) * bisector > 0)
                    b1.Flip();

                return b1;
            }

            // split the edges
            // extrude each edge 
            Brep[] breps = curves.Select(s =>
            {
                Brep bb = Surface.CreateExtrusion(s, endPoint - startPoint + 2 * ext * startPlane.Normal).ToBrep();
                if (bb.Faces[0].NormalAt(0, 0) * bisector > 0)
                    bb.Flip();

                return bb;
            }).ToArray();


            // Only the first joined piece is returned; a null join gives null.
            Brep[] joined = Brep.JoinBreps(breps, joinTolerance);
            if (joined != null)
            {
                return joined[0];
            }
            else
            {
                return null;
            }

        }

        private IEnumerable<Brep> Trim(Brep stock, Brep cutter, Brep alternateCutter)
        {
            // A single planar cutter is replaced by its plane, through its first vertex with its
            // face normal, so the stock is cut by a plane directly.
            if (cutter.Faces.Count == 1 && cutter.Faces[0].IsPlanar(PlanarityTolerance))
            {
                Plane pl = new Plane(cutter.Vertices[0].Location, cutter.Faces[0].NormalAt(0, 0));
                return stock.Trim(pl, AbsoluteTolerance);
            }


            // Otherwise each stock face is trimmed on its own. Faces not parallel to the top plane
            // normal use the cutter; faces parallel to it, in either direction, use the alternate
            // cutter. A face whose trim returns nothing is kept whole, and the angle tolerance
            // comes from the active Rhino document.
            return stock.Faces.SelectMany(f =>
            {
                Brep b = f.DuplicateFace(false);
                Vector3d v = f.NormalAt(0, 0);

                if (v.IsParallelTo(Normal, Rhino.RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) == 0)
                {
                    var par1 = b.Trim(cutter, AbsoluteTolerance);
                    return (par1 != null && par1.Length != 0) ? par1 : new Brep[] { b };
                }

                var par2 = b.Trim(alternateCutter, AbsoluteTolerance);
                return (par2 != null && par2.Length != 0) ? par2 : new Brep[] { b };
            });
        }

        /// <summary>
        /// Compares this solver's corners with a neighbour's planes. If either corner lies more
        /// than the tolerance on the normal side of the neighbour's bottom plane, TrimBottom is set
        /// and the top plane is skipped; otherwise the same test against the top plane sets
        /// TrimTop. Corners at or behind both planes set nothing, and this method never clears a
        /// flag.
        /// </summary>
        internal void ExchangeFace(VertexSolver vs)
        {
            if (vs.BottomPlane.DistanceTo(BottomCorner) > AbsoluteTolerance ||
                vs.BottomPlane.DistanceTo(TopCorner) > AbsoluteTolerance)
            {
                TrimBottom = true;
                return;
            }


            if (vs.TopPlane.DistanceTo(BottomCorner) > AbsoluteTolerance ||
                   vs.TopPlane.DistanceTo(TopCorner) > AbsoluteTolerance)
            {
                TrimTop = true;
                return;
            }
        }

        /// <summary>
        /// Non-parallel normals are classified by projecting each bisector onto the other solver's
        /// normal: both negative gives Convex, both positive gives Concave, and mixed signs or a
        /// zero give NonManifold. For example, −0.3 and −0.5 give Convex. Normals parallel in the
        /// same direction give Flat, and opposite normals give NonManifold.
        /// </summary>
        internal static VertexType GetVertexType(VertexSolver vs1, VertexSolver vs2)
        {
            double ang = Rhino.RhinoDoc.ActiveDoc.ModelAngleToleranceRadians;

            // either convex - concave or flat
            if (vs1.Normal.IsParallelTo(vs2.Normal, ang) == 0)
            {
                double proj12 = vs1.Bisector * vs2.Normal;
                double proj21 = vs2.Bisector * vs1.Normal;

                if (proj12 < 0 && proj21 < 0)
                    return VertexType.Convex;

                else if (proj12 > 0 && proj21 > 0)
                    return VertexType.Concave;

                else
                    return VertexType.NonManifold;

            }
            else if (vs1.Normal.IsParallelTo(vs2.Normal, ang) == 1)
                return VertexType.Flat;
            else
                return VertexType.NonManifold;

        }

        /// <summary>
        /// Computes the bisector of the two vertex solvers.
        /// Pay attention to the order of arguments: 
        /// vs2 is the solver which its normal is 
        /// closer to (vs1.TopCorner - vs2.TopCorner)
        /// </summary>
        /// <param name="vs1"></param>
        /// <param name="vs2"></param>
        /// <returns></returns>
        internal static Plane GetBisector2(VertexSolver vs1, VertexSolver vs2)
        {
            // The plane passes through the mean of both solvers' four corners. bis, the sum of the
            // normals, is the fallback axis when the two tangents turn out parallel.
            Vector3d bis = vs1.Normal + vs2.Normal;
            Point3d cen = (vs1.TopCorner + vs2.TopCorner + vs1.BottomCorner + vs2.BottomCorner) / 4;

            Vector3d d1 = Vector3d.Unset;
            Vector3d d2 = Vector3d.Unset;
            Vector3d ch1 = Vector3d.Unset;
            Vector3d ch2 = Vector3d.Unset;

            Vector3d ch3 = Vector3d.Unset;
            Vector3d ch4 = Vector3d.Unset;

            // Pairs the joint vectors to combine. At a non-manifold vertex each Vector1 goes with
            // the other solver's Vector1; otherwise Vector1 goes with the other's Vector2. A
            // parallel or opposite pair would sum to a doubled or vanishing vector, so its tangent
            // becomes a normal crossed with the first vector: vs1's normal when vs1 is straight,
            // otherwise vs2's.
            if (GetVertexType(vs1, vs2) == VertexType.NonManifold)
            {
                ch1 = vs1.Vector1;
                ch2 = vs2.Vector1;

                ch3 = vs1.Vector2;
                ch4 = vs2.Vector2;
            }
            else
            {
                ch1 = vs1.Vector1;
                ch2 = vs2.Vector2;

                ch3 = vs1.Vector2;
                ch4 = vs2.Vector1;
            }


            // first tangent 
            if (ch1.IsParallelTo(ch2, Rhino.RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) != 0)
                d1 = Vector3d.CrossProduct
                    (
                        vs1.AngleType == AngleType.Straight ?
                        vs1.Normal : vs2.Normal,
                        ch1
                    );
            else
                d1 = ch1 + ch2;


            // second tangent
            if (ch3.IsParallelTo(ch4, Rhino.RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) != 0)
                d2 = Vector3d.CrossProduct(
                    vs1.AngleType == AngleType.Straight ? vs1.Normal : vs2.Normal,
                    ch3);
            else
                d2 = ch3 + ch4;


            // Two parallel tangents cannot span a plane, so the normal sum and the first tangent
            // are used instead.
            if (d1.IsParallelTo(d2, Rhino.RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) != 0)
            {
                return new Plane(cen, bis, d1);
            }
            else
                return new Plane(cen, d1, d2);
        }

        /// <summary>
        /// Returns trimmed top surface based on adjacency normals provided by planes
        /// The order of planes in the list determines the order of trimming
        /// </summary>
        /// <param name="brep"></param>
        /// <param name="planes"></param>
        /// <returns></returns>
        private Brep Trim(Brep brep, List<Plane> planes)
        {
            // Trims by the first plane and recurses on the rest. Each step must leave exactly one
            // piece, or the result is null; an invalid piece throws. Planes are removed from the
            // caller's list as they are used, until one is left.
            var pieces = brep.Trim(planes[0], AbsoluteTolerance);

            if (pieces != null && pieces.Length == 1)
            {
                var res = pieces[0];

                if (!res.IsValid)
                {
                    throw new EndoskeletonExceptions_InvalidNode("VertexSolver.Trim()",
                                  "Trim function returned an invalid Brep. Try to change GAP/Thickness parameters or reduce the model tolerance.",
                                  VertexIndex, PartIndex);

                }


                if (planes.Count == 1)
                    return res;


                planes.RemoveAt(0);
                return Trim(res, planes);
            }

            return null;
        }

        /// <summary>
        /// Moves the plane along its normal so that every given point lies at or behind it, with
        /// offset as extra clearance. For example, signed distances 0.3 and −1 with offset 0.1 give
        /// a shift of 0.4. When no distance is positive the plane stays put and false is returned.
        /// points must not be empty, since Max throws on an empty sequence.
        /// </summary>
        private bool updatePlane(ref Plane plane, IEnumerable<Point3d> points, double offset, out double maxDistance)
        {
            var p = new Plane(plane);
            maxDistance = points.Select(tt => p.DistanceTo(tt)).Max();
            if (maxDistance > 0)
            {
                maxDistance += offset;
                plane = new Plane(plane.Origin + 1.0 * maxDistance * plane.Normal, plane.Normal);
                return true;
            }

            return false;
        }

        internal void Build(Node n, ref Messenger messenger)
        {
            topPoly = bottomPoly = null;
            // A straight corner has no form. Each outline is the single segment between the points
            // where the two sections' lines cross the incoming and outgoing planes, or null when
            // those points coincide within tolerance.
            if (AngleType == AngleType.Straight)
            {
                Intersection.LinePlane(CrossSection1.TopLine, IncomingPlane, out double par1);
                Point3d point1 = CrossSection1.TopLine.PointAt(par1);

                Intersection.LinePlane(CrossSection2.TopLine, OutgoingPlane, out double par2);
                Point3d point2 = CrossSection2.TopLine.PointAt(par2);

                if (!point1.EpsilonEquals(point2, AbsoluteTolerance))
                    topPoly = new PolylineCurve(new List<Point3d> { point1, point2 });


                Intersection.LinePlane(CrossSection1.BottomLine, IncomingPlane, out par1);
                Point3d point3 = CrossSection1.BottomLine.PointAt(par1);

                Intersection.LinePlane(CrossSection2.BottomLine, OutgoingPlane, out par2);
                Point3d point4 = CrossSection2.BottomLine.PointAt(par2);

                if (!point3.EpsilonEquals(point4, AbsoluteTolerance))
                    bottomPoly = new PolylineCurve(new List<Point3d> { point3, point4 });

                return;


            }



            // Clearance past the outermost form vertex: 1% of the joint length, but at least twice
            // the tolerance.
            double offset_1 = Math.Max(AbsoluteTolerance * 2, joint_1_direction.Length / 100);
            double offset_2 = Math.Max(AbsoluteTolerance * 2, joint_2_direction.Length / 100);

            if (_brep == null)
                throw new EndoskeletonExceptions_InvalidNode("Build node",
                                     "Unable to create geometry around the vertex.",
                                     VertexIndex, PartIndex);

            // Form vertices on either start plane are left out, so each plane is pushed only past
            // the corner region. The later trims keep the side behind each plane, which cuts off
            // the long extrusions that reach toward the start planes.
            List<Point3d> modelPoints = _brep.Vertices.
                Select(v => v.Location).
                Where(p => Math.Abs(startPlane1.DistanceTo(p)) > AbsoluteTolerance && Math.Abs(startPlane2.DistanceTo(p)) > AbsoluteTolerance).
                ToList();

            updatePlane(ref IncomingPlane, modelPoints, offset_1, out double _tmp);
            updatePlane(ref OutgoingPlane, modelPoints, offset_2, out _tmp);



            // Reflex outlines run from the first section's plane point, through the crossing
            // point, to the second section's plane point; each is passed through Helpers.Weld
            // before conversion.
            if (AngleType == AngleType.Reflex)
            {
                Intersection.LinePlane(CrossSection1.TopLine, IncomingPlane, out double p11);
                Intersection.LinePlane(CrossSection2.TopLine, OutgoingPlane, out double p21);
                Point3d pp11 = CrossSection1.TopLine.PointAt(p11);
                Point3d pp21 = CrossSection2.TopLine.PointAt(p21);

                Intersection.LinePlane(CrossSection1.BottomLine, IncomingPlane, out double p12);
                Intersection.LinePlane(CrossSection2.BottomLine, OutgoingPlane, out double p22);
                Point3d pp12 = CrossSection1.BottomLine.PointAt(p12);
                Point3d pp22 = CrossSection2.BottomLine.PointAt(p22);

                Polyline topPl = new Polyline(new List<Point3d>() { pp11, _topPoint, pp21 });
                topPl = Helpers.Weld(topPl, AbsoluteTolerance);

                topPoly = topPl.ToPolylineCurve();

                Polyline bottomPl = new Polyline(new List<Point3d>() { pp12, _bottomPoint, pp22 });
                bottomPl = Helpers.Weld(bottomPl, AbsoluteTolerance);

                bottomPoly = bottomPl.ToPolylineCurve();


                // The form is trimmed by the incoming plane and then by the outgoing one. A step
                // is kept only when it yields exactly one piece, and the outgoing trim runs only
                // after a successful incoming trim.
                var br = _brep.Trim(IncomingPlane, AbsoluteTolerance);

                if (br != null && br.Length == 1)
                {
                    _brep = br[0];

                    var br2 = br[0].Trim(OutgoingPlane, AbsoluteTolerance);

                    if (br2 != null && br2.Length == 1)
                    {
                        _brep = br2[0];
                    }
                }

                // Each profile is translated so its first point lies on its final plane, placing
                // the end sections where the form was cut.
                IncomingProfile = Helpers.CopyAndMove(IncomingProfile, IncomingPlane.ClosestPoint(IncomingProfile.First));
                OutgoingProfile = Helpers.CopyAndMove(OutgoingProfile, OutgoingPlane.ClosestPoint(OutgoingProfile.First));

                IsEmpty = (_brep == null);


                return;
            }

            // Points where each section's top and bottom lines cross that section's own plane.
            Intersection.LinePlane(CrossSection1.TopLine, IncomingPlane, out double p1);
            Intersection.LinePlane(CrossSection2.TopLine, OutgoingPlane, out double p2);
            Point3d pp1 = CrossSection1.TopLine.PointAt(p1);
            Point3d pp2 = CrossSection2.TopLine.PointAt(p2);

            Intersection.LinePlane(CrossSection1.BottomLine, IncomingPlane, out double p3);
            Intersection.LinePlane(CrossSection2.BottomLine, OutgoingPlane, out double p4);
            Point3d pp3 = CrossSection1.BottomLine.PointAt(p3);
            Point3d pp4 = CrossSection2.BottomLine.PointAt(p4);

            // Brings both cuts to a common outline. If the outgoing points stick out past the
            // incoming plane, that plane is pushed by the largest excess r and the incoming points
            // move with it; only when nothing sticks out are the incoming points tested against
            // the outgoing plane, so at most one plane moves. For example, pp2 at 0.2 and pp4 at
            // −0.1 from the incoming plane give r = 0.2.
            if (updatePlane(ref IncomingPlane, new List<Point3d>() { pp2, pp4 }, 0, out double r))
            {
                pp1 += r * IncomingPlane.Normal;
                pp3 += r * IncomingPlane.Normal;
            }
            else if (updatePlane(ref OutgoingPlane, new List<Point3d>() { pp1, pp3 }, 0, out r))
            {
                pp2 += r * OutgoingPlane.Normal;
                pp4 += r * OutgoingPlane.Normal;
            }


            // the face we are about to remove
            var topFace = _brep.Faces.FirstOrDefault(f => Helpers.PointOnLoop(f, pT1, AbsoluteTolerance) && Helpers.PointOnLoop(f, pT2, AbsoluteTolerance) && !Helpers.PointOnLoop(f, pB1, AbsoluteTolerance));
            // The top cap is the face whose loop passes through both start-plane top points, but not
            // a bottom one (the end face between the start planes passes through all four). Its
            // outline is cut back to the end plane and kept, and then the face is removed.
            if (topFace != null)
            {

                // The cap's first loop is cut by a plane through pp1 that contains the top normal
                // and the direction to pp2, so the kept outline ends along the line joining the
                // two plane points.
                Curve top = topFace.
                    DuplicateFace(false).Loops.FirstOrDefault().To3dCurve();
                Plane upperCut = new Plane(pp1, Normal, pp1 - pp2);


                var res3 = Helpers.TryTrim(top, upperCut, AbsoluteTolerance);

                // If the cut fails, an error is reported and the outline stays null; an outline
                // whose first piece is not a polyline is also left unset. The face is removed in
                // every case.
                if (res3 == null)
                {
                    messenger.Add($"Unable to resolve the vertex {VertexIndex} at part {PartIndex}.", WarningLevel.Error);
                }
                else if (res3[0].TryGetPolyline(out Polyline pp))
                {
                    topPoly = pp.ToPolylineCurve();
                }

                _brep.Faces.RemoveAt(topFace.FaceIndex);


            }


            // The bottom cap is searched again after the top face has been removed, because face
            // indices shift; the end face passes through the top points too.
            var bottomFace = _brep.Faces.FirstOrDefault(f => Helpers.PointOnLoop(f, pB1, AbsoluteTolerance) && Helpers.PointOnLoop(f, pB2, AbsoluteTolerance) && !Helpers.PointOnLoop(f, pT1, AbsoluteTolerance));
            if (bottomFace != null)
            {
                Curve bottom = bottomFace.DuplicateFace(false).Loops.FirstOrDefault().To3dCurve();
                // Built the same way as the top cut plane, through the bottom plane points pp3 and
                // pp4.
                Plane lowerCut = new Plane(pp3, Normal, pp3 - pp4);


                var res3 = Helpers.TryTrim(bottom, lowerCut, AbsoluteTolerance);

                if (res3 == null)
                {
                    messenger.Add($"Unable to resolve the vertex {VertexIndex} at part {PartIndex}.", WarningLevel.Error);
                }
                else if (res3[0].TryGetPolyline(out Polyline pp))
                {
                    bottomPoly = pp.ToPolylineCurve();
                }

                _brep.Faces.RemoveAt(bottomFace.FaceIndex);
            }

            // Same two-step trim as for a reflex corner.
            var incomingTrim = _brep.Trim(IncomingPlane, AbsoluteTolerance);

            if (incomingTrim != null && incomingTrim.Length == 1)
            {
                _brep = incomingTrim[0];

                var outgoingTrim = incomingTrim[0].Trim(OutgoingPlane, AbsoluteTolerance);
                if (outgoingTrim != null && outgoingTrim.Length == 1)
                {
                    _brep = outgoingTrim[0];

                }
            }


            IncomingProfile = Helpers.CopyAndMove(IncomingProfile, IncomingPlane.ClosestPoint(IncomingProfile.First));
            OutgoingProfile = Helpers.CopyAndMove(OutgoingProfile, OutgoingPlane.ClosestPoint(OutgoingProfile.First));

            // IsEmpty turns false only when a form survived.
            if (_brep != null)
                IsEmpty = false;
        }

        /// <summary>
        /// Without false edges the whole form is returned. Otherwise every edge flagged false in
        /// either map becomes its node points, projected onto the incoming or outgoing plane. Each
        /// face that holds the first two of these points is dropped, and the remaining faces come
        /// back as separate breps.
        /// </summary>
        public IEnumerable<Brep> GetGeometry()
        {
            if (CrossSection1.HasFalseEdge || CrossSection2.HasFalseEdge)
            {
                IEnumerable<Point3d[]> falseEdges1 = map1.GetEdgesByPath(CrossSection1)
                    .Where(e => !e.Value)
                    .Select(e => map1.GetNodesByEdge(e)
                    .Select(n => IncomingPlane.ClosestPoint(n.Value))
                    .ToArray());

                IEnumerable<Point3d[]> falseEdges2 = map2.GetEdgesByPath(CrossSection2)
                    .Where(e => !e.Value)
                    .Select(e => map2.GetNodesByEdge(e)
                    .Select(n => OutgoingPlane.ClosestPoint(n.Value))
                    .ToArray());

                IEnumerable<Point3d[]> falseEdges = falseEdges1.Concat(falseEdges2);

                return _brep.Faces.
                    Where(f => ! falseEdges.Any(ps => Helpers.PointOnFace(f, ps[0], AbsoluteTolerance) && Helpers.PointOnFace(f, ps[1], AbsoluteTolerance))).
                    Select(f => f.DuplicateFace(false));
            }

            return new Brep[] { _brep };
        }

        /// <summary>
        /// A reflex or straight solver on either side always may intersect; two non-reflex solvers
        /// count as possibly intersecting only when they share no joint edge index.
        /// </summary>
        public bool MayIntersect(VertexSolver vs)
        {
            if (AngleType != AngleType.NonReflex || vs.AngleType != AngleType.NonReflex)
            {
                return true;
            }

            return Joint1Index != vs.Joint1Index && Joint1Index != vs.Joint2Index && Joint2Index != vs.Joint1Index && Joint2Index != vs.Joint2Index;
        }

        /// <summary>
        /// Cuts the form with Helpers.CutByPlane and keeps the result only when exactly one piece
        /// remains; otherwise the form is unchanged and false is returned.
        /// </summary>
        public bool Trim(Plane plane)
        {
            Brep[] rems = Helpers.CutByPlane(_brep, plane, AbsoluteTolerance, AbsoluteTolerance, PlanarityTolerance);

            if (rems != null && rems.Length == 1)
            {
                _brep = rems[0];
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only a non-reflex solver can be trimmed, and only when all four start-plane points lie
        /// strictly on the negative side of the plane.
        /// </summary>
        public bool CanTrim(Plane plane)
        {
            if (AngleType != AngleType.NonReflex)
            {
                return false;
            }

            double d1 = plane.DistanceTo(pT1);
            double d2 = plane.DistanceTo(pT2);
            double d3 = plane.DistanceTo(pB2);
            double d4 = plane.DistanceTo(pB1);

            return d1 < 0 && d2 < 0 && d3 < 0 && d4 < 0;
        }

        /// <summary>
        /// Null when there is no form.
        /// </summary>
        public IEnumerable<BrepFace> GetNewFaces()
        {
            return Form?.Faces;
        }

        /// <summary>
        /// Expects the same joints as the constructor, because StartEnd1 and StartEnd2 were read
        /// from them. At each joint's vertex end, the incoming or outgoing plane replaces the
        /// joint's start or end plane only when that plane's origin lies behind the new plane.
        /// </summary>
        public void SetJointPlane(Joint joint1, Joint joint2)
        {

            if (StartEnd1 == JointEnd.Start)
            {
                if (IncomingPlane.DistanceTo(joint1.StartPlane.Origin) < 0)
                    joint1.StartPlane = IncomingPlane;
            }
            else
            {
                // we introduce a new end plane for it
                if (IncomingPlane.DistanceTo(joint1.EndPlane.Origin) < 0)
                    joint1.EndPlane = IncomingPlane;
            }

            if (StartEnd2 == JointEnd.Start)
            {
                if (OutgoingPlane.DistanceTo(joint2.StartPlane.Origin) < 0)
                    joint2.StartPlane = OutgoingPlane;
            }
            else
            {
                // we introduce a new end plane for it
                if (OutgoingPlane.DistanceTo(joint2.EndPlane.Origin) < 0)
                    joint2.EndPlane = OutgoingPlane;
            }
        }

        public Polyline GetPolyLine(int topOrBottom)
        {
            // A value of 0 selects the top outline; any other value selects the bottom outline.
            // Build removed both faces from Form and kept their outlines.
            var plane = (topOrBottom == 0) ? TopPlane : BottomPlane;
            // Lines from the plane origin along both joint vectors. The closing line joins their
            // far ends, and segments whose two ends both lie within tolerance of it are dropped,
            // leaving the outline around the corner.
            Line startingPl1 = new Line(plane.Origin, joint_1_direction);
            Line startingPl2 = new Line(plane.Origin, joint_2_direction);

            Line closingLine = new Line(startingPl1.To, startingPl2.To);
            var segments = ((topOrBottom == 0) ? topPoly : bottomPoly).DuplicateSegments();

            var outlineSegments = segments.Where(c => closingLine.DistanceTo(c.PointAtStart, limitToFiniteSegment: true) > AbsoluteTolerance || closingLine.DistanceTo(c.PointAtEnd, limitToFiniteSegment: true) > AbsoluteTolerance).ToArray();
            // The remaining segments are chained by their start points plus the last end point, so
            // they must be in order and at least one must remain. The result is reversed unless it
            // starts on the first joint's line.
            var outlinePoints = outlineSegments.Select(s => s.PointAtStart).Append(outlineSegments[outlineSegments.Length - 1].PointAtEnd);


            var pl = new Polyline(outlinePoints);
            if (startingPl1.DistanceTo(pl.First, limitToFiniteSegment: false) >= AbsoluteTolerance)
                pl.Reverse();

            return pl;
        }

        /// <summary>
        /// true picks the top lines and false the bottom lines. leftOrRight 0 picks the first
        /// section with IncomingPlane; any other value picks the second with OutgoingPlane. The
        /// point is where that line, taken as infinite, crosses the plane.
        /// </summary>
        public Point3d GetPointAt(bool topOrBottom, int leftOrRight)
        {
            var crossline = topOrBottom ? (leftOrRight == 0 ? CrossSection1.TopLine : CrossSection2.TopLine) : (leftOrRight == 0 ? CrossSection1.BottomLine : CrossSection2.BottomLine);
            var plane = leftOrRight == 0 ? IncomingPlane : OutgoingPlane;

            Intersection.LinePlane(crossline, plane, out double p);
            return crossline.PointAt(p);

        }

        /// <summary>
        /// Inside means strictly on the negative side of TopPlane and BottomPlane, and no more than
        /// the tolerance in front of either front limit.
        /// </summary>
        public bool ISWithinLimits(Point3d point)
         {
            if(TopPlane.DistanceTo(point) < 0)
                if(BottomPlane.DistanceTo(point) < 0)
                    if(CrossSection1.FrontLimit.DistanceTo(point) < AbsoluteTolerance)
                        if(CrossSection2.FrontLimit.DistanceTo(point) < AbsoluteTolerance)
                            return true;
            
            return false;

        }

        /// <summary>
        /// Same region test as ISWithinLimits, but points may also lie up to the tolerance in front
        /// of the top and bottom planes, so points on a face count as inside.
        /// </summary>
        private bool Include(Point3d point)
        {
            if (TopPlane.DistanceTo(point) < AbsoluteTolerance)
                if (BottomPlane.DistanceTo(point) < AbsoluteTolerance)
                    if (CrossSection1.FrontLimit.DistanceTo(point) < AbsoluteTolerance)
                        if (CrossSection2.FrontLimit.DistanceTo(point) < AbsoluteTolerance)
                            return true;

            return false;
        }

        /// <summary>
        /// Intersects the line with the top plane, the bottom plane and both front limits in turn,
        /// and reports the first hit that Include accepts. Only parameters of 0 or more count, so
        /// the line acts as a ray from From that may run past To.
        /// </summary>
        private bool Intersect(Line line)
        {
            Intersection.LinePlane(line, TopPlane, out var p1);
            if(p1 >= 0)
            {
                Point3d ip1 = line.PointAt(p1);
                if (Include(ip1))
                    return true;
            }

            Intersection.LinePlane(line, BottomPlane, out var p2);
            if (p2 >= 0)
            {
                Point3d ip1 = line.PointAt(p2);
                if (Include(ip1))
                    return true;
            }

            Intersection.LinePlane(line, CrossSection1.FrontLimit, out var p3);
            if (p3 >= 0)
            {
                Point3d ip1 = line.PointAt(p3);
                if (Include(ip1))
                    return true;
            }

            Intersection.LinePlane(line, CrossSection2.FrontLimit, out var p4);
            if (p4 >= 0)
            {
                Point3d ip1 = line.PointAt(p4);
                if (Include(ip1))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Collects every accepted hit instead of stopping at the first; the same point can be
        /// added twice where planes meet.
        /// </summary>
        private void Intersect(Line line, ref List<Point3d> points)
        {
            Intersection.LinePlane(line, TopPlane, out var p1);
            if (p1 >= 0)
            {
                Point3d ip1 = line.PointAt(p1);
                if (Include(ip1))
                    points.Add(ip1);
            }

            Intersection.LinePlane(line, BottomPlane, out var p2);
            if (p2 >= 0)
            {
                Point3d ip1 = line.PointAt(p2);
                if (Include(ip1))
                    points.Add(ip1);
            }

            Intersection.LinePlane(line, CrossSection1.FrontLimit, out var p3);
            if (p3 >= 0)
            {
                Point3d ip1 = line.PointAt(p3);
                if (Include(ip1))
                    points.Add(ip1);
            }

            Intersection.LinePlane(line, CrossSection2.FrontLimit, out var p4);
            if (p4 >= 0)
            {
                Point3d ip1 = line.PointAt(p4);
                if (Include(ip1))
                    points.Add(ip1);
            }
        }

        /// <summary>
        /// Casts rays from each solver's top and bottom corners along both of its joint vectors and
        /// clips them against the other solver's region, testing vs2's rays first. Returns whether
        /// any point was found.
        /// </summary>
        public static bool Intersect(VertexSolver vs1, VertexSolver vs2, out List<Point3d> points)
        {
            var vs1_tc = new Line(vs1.TopCorner, vs1.Vector1);
            var vs1_tc2 = new Line(vs1.TopCorner, vs1.Vector2);
            var vs1_bc = new Line(vs1.BottomCorner, vs1.Vector1);
            var vs1_bc2 = new Line(vs1.BottomCorner, vs1.Vector2);

            var vs2_tc = new Line(vs2.TopCorner, vs2.Vector1);
            var vs2_tc2 = new Line(vs2.TopCorner, vs2.Vector2);
            var vs2_bc = new Line(vs2.BottomCorner, vs2.Vector1);
            var vs2_bc2 = new Line(vs2.BottomCorner, vs2.Vector2);

            points = new List<Point3d>();
            vs1.Intersect(vs2_tc, ref points);
            vs1.Intersect(vs2_tc2, ref points);
            vs1.Intersect(vs2_bc, ref points);
            vs1.Intersect(vs2_bc2, ref points);

            
            vs2.Intersect(vs1_tc, ref points);
            vs2.Intersect(vs1_tc2, ref points);
            vs2.Intersect(vs1_bc, ref points);
            vs2.Intersect(vs1_bc2, ref points);

            return points.Any();
         
        }

        /// <summary>
        /// Uses the same eight rays as the collecting overload, but tests vs1's first and returns
        /// at the first hit.
        /// </summary>
        public static bool Intersect(VertexSolver vs1, VertexSolver vs2)
        {
            var vs1_tc = new Line(vs1.TopCorner, vs1.Vector1);
            if (vs2.Intersect(vs1_tc))
                return true;

            var vs1_tc2 = new Line(vs1.TopCorner, vs1.Vector2);
            if (vs2.Intersect(vs1_tc2))
                return true;


            var vs1_bc = new Line(vs1.BottomCorner, vs1.Vector1);
            if (vs2.Intersect(vs1_bc))
                return true;

            var vs1_bc2 = new Line(vs1.BottomCorner, vs1.Vector2);
            if (vs2.Intersect(vs1_bc2))
                return true;

            var vs2_tc = new Line(vs2.TopCorner, vs2.Vector1);
            if (vs1.Intersect(vs2_tc))
                return true;

            var vs2_tc2 = new Line(vs2.TopCorner, vs2.Vector2);
            if (vs1.Intersect(vs2_tc2))
                return true;

            var vs2_bc = new Line(vs2.BottomCorner, vs2.Vector1);
            if (vs1.Intersect(vs2_bc))
                return true;

            var vs2_bc2 = new Line(vs2.BottomCorner, vs2.Vector2);
            if (vs1.Intersect(vs2_bc2))
                return true;

            return false;
        }

        /// <summary>
        /// Builds a simple closed prism from the corners and joint vectors. A non-reflex corner
        /// gives a triangle with corners TopCorner, TopCorner + joint_2_direction and TopCorner +
        /// joint_1_direction. Otherwise both far sides are extended along Bisector, giving a
        /// five-sided section. Returns null when the faces do not join into one piece.
        /// </summary>
        private Brep dummyForm()
        {
            // Example: joint lengths 3 and 5 give finalMiter 5, so the extension faces reach 10
            // along Bisector.
            double finalMiter = Math.Max(joint_1_direction.Length, joint_2_direction.Length);

            Point3d tc1 = TopCorner;
            Point3d tc2 = TopCorner + joint_2_direction;
            Point3d tc3 = tc2 + 2 * finalMiter * Bisector;
            Point3d tc4 = TopCorner + joint_1_direction;
            Point3d tc5 = tc4 + 2 * finalMiter * Bisector;

            Point3d bc1 = BottomCorner;
            Point3d bc2 = BottomCorner + joint_2_direction;
            Point3d bc3 = bc2 + 2 * finalMiter * Bisector;
            Point3d bc4 = BottomCorner + joint_1_direction;
            Point3d bc5 = bc4 + 2 * finalMiter * Bisector;

            Brep topB = AngleType == AngleType.NonReflex ?
                Brep.CreatePlanarBreps(new PolylineCurve(new List<Point3d>() { tc1, tc2, tc4, tc1 }), PlanarityTolerance)[0]:
                Brep.CreatePlanarBreps(new PolylineCurve(new List<Point3d>() { tc1, tc2, tc3, tc5, tc4, tc1 }), PlanarityTolerance)[0];

            Brep bottomB = AngleType == AngleType.NonReflex ?
                Brep.CreatePlanarBreps(new PolylineCurve(new List<Point3d>() { bc1, bc4, bc2, bc1 }), PlanarityTolerance)[0]:
                Brep.CreatePlanarBreps(new PolylineCurve(new List<Point3d>() { bc1, bc4, bc5, bc3, bc2, bc1 }), PlanarityTolerance)[0];


            Brep vs1_Side = Brep.CreatePlanarBreps(new PolylineCurve(new List<Point3d>() { tc1, tc4, bc4, bc1, tc1 }), PlanarityTolerance)[0];
            Brep vs1_Ext = Brep.CreatePlanarBreps(new PolylineCurve(new List<Point3d>() { tc4, tc5, bc5, bc4, tc4 }), PlanarityTolerance)[0];

            Brep vs2_Side = Brep.CreatePlanarBreps(new PolylineCurve(new List<Point3d>() { bc1, bc2, tc2, tc1, bc1 }), PlanarityTolerance)[0];
            Brep vs2_Ext = Brep.CreatePlanarBreps(new PolylineCurve(new List<Point3d>() { bc2, bc3, tc3, tc2, bc2 }), PlanarityTolerance)[0];

            Brep[] joined = AngleType == AngleType.NonReflex ?
                Brep.JoinBreps(new List<Brep>() { topB, bottomB, vs1_Side, vs2_Side }, AbsoluteTolerance) :
                Brep.JoinBreps(new List<Brep>() { topB, bottomB, vs1_Side, vs1_Ext, vs2_Side, vs2_Ext }, AbsoluteTolerance);

            if (joined == null || joined.Length > 1)
                return null;

            return joined[0];
        }

        /// <summary>
        /// Built on first access; a null result is not cached, so it is rebuilt on every later
        /// read.
        /// </summary>
        public Brep DummyForm
        {
            get
            {
                if (_dummyForm == null)
                {
                    _dummyForm = dummyForm();
                }

                
                return _dummyForm;
            }
        }

        /// <summary>
        /// Intersects the two forms, using DummyForm for a solver without one, and throws when a
        /// solver has neither. On success it returns the edges of the first intersection piece; an
        /// empty or failed intersection returns false with an empty array.
        /// </summary>
        public static bool IntersectOLD(VertexSolver vs1, VertexSolver vs2, out Curve[] curves)
        {
            Brep b1 = vs1.Form == null ? vs1.DummyForm : vs1.Form;
            Brep b2 = vs2.Form == null ? vs2.DummyForm : vs2.Form;

            if (b1 == null || b2 == null)
                throw new Exception($"Unable to compute intersection of Node {vs1.PartIndex} & {vs2.PartIndex}");

            var intersection = Brep.CreateBooleanIntersection(b1, b2, vs1.AbsoluteTolerance);
            if (intersection == null || intersection.Length == 0)
            {
                curves = new Curve[] { };
                return false;
            }

            curves = intersection[0].Edges.Where(e => e.EdgeIndex >= 0).Select(e => e.EdgeCurve).ToArray();
            return true;
        }

        /// <summary>
        /// Returns false when neither solver has a form. Otherwise the solvers are swapped so vs1
        /// has a form, and a reflex vs1 gives way to vs2 when both have forms. vs1's form is then
        /// cut by vs2's top and bottom planes; a failed cut is tolerated only when vs1's top corner
        /// lies within the tolerance of that plane or behind it.
        /// </summary>
        public static bool Intersect(VertexSolver vs1, VertexSolver vs2, out Curve[] intersecting)
        {
            intersecting = null;
            if (vs1.Form == null && vs2.Form == null)
                return false;


            // vs1 ends up as the node with a form, and a reflex vs1 is swapped away when vs2 has
            // a form too.
            if (vs1.Form == null || (vs1.AngleType == AngleType.Reflex && vs2.Form != null))
                Helpers.Swap(ref vs1, ref vs2);

            Brep b = vs1.Form;


            Brep[] i1 = b.Trim(vs2.TopPlane, vs1.AbsoluteTolerance);
            if (i1 == null || i1.Length == 0)
            {
                if (vs2.TopPlane.DistanceTo(vs1.TopCorner) > vs1.AbsoluteTolerance)
                {
                    return false;
                }

            }
            else
                b = i1[0];


            i1 = b.Trim(vs2.BottomPlane, vs1.AbsoluteTolerance);
            if (i1 == null || i1.Length == 0)
            {
                if (vs2.BottomPlane.DistanceTo(vs1.TopCorner) > vs1.AbsoluteTolerance)
                {
                    return false;
                }
            }
            else
                b = i1[0];


            // A reflex or straight vs2 has no Sides, so the remainder is clipped by vs2's outer
            // front limit, picked as in the constructor's straight case, and the edges of the
            // first piece are returned.
            if (vs2.AngleType != AngleType.NonReflex)
            {
                Plane pp1 = vs2.CrossSection1.FrontLimit;
                Plane pp2 = vs2.CrossSection2.FrontLimit;
                Plane outerLimit = (pp1.DistanceTo(pp2.Origin) > 0) ? vs2.CrossSection2.FrontLimit : vs2.CrossSection1.FrontLimit;

                var i2 = b.Trim(outerLimit, vs1.AbsoluteTolerance);
                if (i2 == null || i2.Length == 0)
                {
                    // If the trim fails, it means this vertex solver is invisible inside
                    // of the form
                    return false;
                }
                else
                {
                    intersecting = i2[0].Edges.Where(e => e.EdgeIndex >= 0).Select(e => e.EdgeCurve).ToArray();
                    return true;
                }
            }


            // The sides are duplicated before flipping so vs2's own Sides keep their orientation.
            Brep s1 = vs2.Sides.DuplicateBrep();


            s1.Flip();
            var i3 = b.Trim(s1, vs1.AbsoluteTolerance);

            if (i3 != null && i3.Length > 0)
            {
                Brep sb1 = i3[0];
                sb1.JoinNakedEdges(vs1.AbsoluteTolerance);
                intersecting = sb1.Edges.Where(e => e.EdgeIndex >= 0).Select(e => e.EdgeCurve).ToArray();
                return true;
            }

            // If the trim leaves nothing, the curves where vs2's sides cross the remaining form
            // are returned instead; finding no curves counts as no intersection.
            if (Intersection.BrepBrep(vs2.Sides, b, vs1.AbsoluteTolerance, out Curve[] result, out Point3d[] _))
            {
                if (result.Length == 0)
                    return false;

                intersecting = result;
                return true;
            }

            return false;


        }

        /// <summary>
        /// Clips the segment against the region bounded by five planes. Each plane hit is clamped
        /// to the segment's ends: a parameter below 0 gives From and one above 1 gives To. A hit is
        /// kept only if it lies no more than the tolerance in front of all five planes and is not
        /// within tolerance of a point already found. The method returns true as soon as a third
        /// distinct point appears, otherwise whether any point was found.
        /// </summary>
        private bool intersect(Line line, out List<Point3d> points, double tolerance)
        {
            int count = 0;
            points = new List<Point3d>();


            if (_planes == null)
            {
                _planes = new Plane[5];
                // The plane passes through TopCorner with axes along the downward corner edge and
                // Bisector. Turning it a quarter turn about that edge makes the old normal its Y
                // axis and the Bisector component its negative normal, so the plane faces against
                // Bisector. The other four planes are TopPlane, BottomPlane and the two side
                // planes.
                Plane p1 = new Plane(TopCorner, BottomCorner - TopCorner, Bisector);
                p1.Rotate(0.5 * Math.PI, p1.XAxis);

                _planes[0] = p1;
                _planes[1] = TopPlane;
                _planes[2] = SidePlane1;
                _planes[3] = BottomPlane;
                _planes[4] = SidePlane2;
            }

            for (int i = 0; i < 5; i++)
            {
                bool res = Intersection.LinePlane(line, _planes[i], out double par);


                if (res)
                {
                    Point3d p;
                    if (par < 0)
                    {
                        p = line.From;
                    }
                    else if (par > 1)
                    {
                        p = line.To;
                    }
                    else
                        p = line.PointAt(par);



                    bool onPlaneWithinBounds(Point3d point)
                    {
                        for (int j = 0; j < 5; j++)
                        {
                            if (_planes[j].DistanceTo(point) > tolerance)
                                return false;
                        }

                        return true;

                    }

                    if (onPlaneWithinBounds(p))
                    {
                        if (!points.Any(q => p.EpsilonEquals(q, tolerance)))
                        {
                            points.Add(p);
                            if (++count > 2)
                                return true;

                        }
                    }

                }
            }

            return count > 0;
        }

        /// <summary>
        /// Tests this solver's corner edges against v's region: four joint edges from the top and
        /// bottom corners, plus the edge between the two corners. Edges no longer than the
        /// tolerance are skipped, and points within tolerance of one already found are merged.
        /// </summary>
        public List<Point3d> Intersect(VertexSolver v, double tolerance)
        {
            List<Point3d> output = new List<Point3d>();

            if (_edges == null)
            {
                _edges = new Line[5];
                _edges[0] = new Line(TopCorner, joint_1_direction);
                _edges[1] = new Line(BottomCorner, joint_1_direction);
                _edges[2] = new Line(BottomCorner, joint_2_direction);
                _edges[3] = new Line(TopCorner, joint_2_direction);
                _edges[4] = new Line(TopCorner, BottomCorner);
            }

            for (int i = 0; i < 5; i++)
            {
                Line l = _edges[i];
                if (l.IsValid && l.Length > tolerance)
                {
                    var res = v.intersect(l, out var points, tolerance);
                    if (res)
                    {
                        foreach (Point3d p in points)
                        {
                            if (!output.Any(q => q.EpsilonEquals(p, tolerance)))
                            {
                                output.Add(p);
                            }
                        }
                    }

                }
            }

            return output;
        }
    }
}

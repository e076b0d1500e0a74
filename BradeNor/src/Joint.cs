using Rhino;
using Rhino.Geometry;
using BradeNor.Simulation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BradeNor
{
    /// <summary>
    /// An abstract class describing the basic properties of connections between neighboring parts.
    /// </summary>
    public abstract class Joint
    {
        /// <summary>
        /// The joint will join more that two parts if they are compatible.
        /// </summary>
        public readonly bool JoinCoplanarParts = true;
        /// <summary>
        /// These four dictionaries are keyed by part index and are recreated empty whenever
        /// PartCount is set.
        /// </summary>
        public Dictionary<int, Curve[]> Curves;
        public Dictionary<int, Brep[]> Breps;
        public Dictionary<int, Part> Parts;
        /// <summary>
        /// Records, per part, whether that part's winding runs from VertexIndices[0] (Start) or
        /// from VertexIndices[1].
        /// </summary>
        internal Dictionary<int, JointEnd> jointEnds;
        /// <summary>
        /// A 2-component array with the indices of the start and end points of the joint respectively.
        /// </summary>
        public int[] VertexIndices;
        /// <summary>
        /// Start plane of the joint.
        /// </summary>
        public Plane StartPlane;
        /// <summary>
        /// End plane of the joint.
        /// </summary>
        public Plane EndPlane;
        /// <summary>
        /// Base plane of the joint.
        /// </summary>
        public Plane BasePlane;
        /// <summary>
        /// Index of the edge in its parent mesh.
        /// </summary>
        public readonly int EdgeIndex;
        /// <summary>
        /// The order in which the branches of the joint is shown in the middle.
        /// </summary>
        public readonly int Config;
        /// <summary>
        /// Gap between the two parts.
        /// </summary>
        public readonly double Gap;
        /// <summary>
        /// Type of the joint (angle, corner, ...)
        /// </summary>
        public JointType JointType;
        internal double AbsoluteTolerance;
        internal double PlanarityTolerance;
        /// <summary>
        /// If the two parts are not parallel, the angle is not flat and therefore joint will not form a Planar Brep.
        /// So we need to extend the profiles enough to be able to create a closed shape.
        /// </summary>
        internal double AngleTolerance;
        /// <summary>
        /// The extra extension in each direction to solve naked edges and avoid zero thickness plates.
        /// </summary>
        internal double Extension;
        /// <summary>
        /// The middle curve of the joint.
        /// </summary>
        public Curve EdgeCurve;
        /// <summary>
        /// If the joint is linear.
        /// </summary>
        public bool IsLinear;
        /// <summary>
        /// The direction of the joint.
        /// </summary>
        public Vector3d JointDirection;
        /// <summary>
        /// The Start point of the joint.
        /// </summary>
        public Point3d StartPoint;
        /// <summary>
        /// The End point of the joint.
        /// </summary>
        public Point3d EndPoint;
        /// <summary>
        /// The length of the joint (same as EdgeCurve.GetLength())
        /// </summary>
        public double Length;
        /// <summary>
        /// The rotation matrix to go from the axis of the joint to the world.
        /// </summary>
        internal Transform AxisCoordSys;
        /// <summary>
        /// A dictionary of cross-section profiles based on the location of the joint relative to its neighbours in the system.
        /// </summary>
        public Dictionary<float, CrossSectionMap> CrossSectionMaps;
        /// <summary>
        /// This is useful to understand if it is worthwhile to optimize this angle.
        /// </summary>
        [Obsolete("This is obsolete")]
        internal bool IsConvex = true;

        /// <summary>
        /// Number of parts around the joint.
        /// </summary>
        public int PartCount { get => Parts.Count; set { jointEnds = new Dictionary<int, JointEnd>(value); Parts = new Dictionary<int, Part>(value); Breps = new Dictionary<int, Brep[]>(value); Curves = new Dictionary<int, Curve[]>(value); CrossSectionMaps = new Dictionary<float, CrossSectionMap>(); } }

        /// <summary>
        /// Only per-joint settings are stored here; geometry fields stay unset until SetVertices
        /// runs, and the dictionaries stay null until PartCount is assigned.
        /// </summary>
        protected Joint(int edgeIndex, int config, double gap, double extension, bool joinCoplanarParts, double angleTolerance)
        {
            JoinCoplanarParts = joinCoplanarParts;
            EdgeIndex = edgeIndex;
            Config = config;
            Gap = gap;
            AngleTolerance = angleTolerance;
            Extension = extension;
        }

        /// <summary>
        /// Creates joint by edgeIndex.
        /// </summary>
        /// <param name="edgeIndex">The index of the edge in its parent mesh.</param>
        /// <returns></returns>
        public abstract Joint Create(int edgeIndex);

        /// <summary>
        /// Creates the geometry of the joint.
        /// </summary>
        /// <param name="start">Start Vertex</param>
        /// <param name="end">End Vertex</param>
        /// <param name="top">Top Curve</param>
        /// <param name="bottom">Bottom Curve</param>
        /// <returns></returns>
        internal abstract IEnumerable<Brep> GetGeometry(VertexSolver start, VertexSolver end, out Curve top, out Curve bottom, ref Messenger messenger);

        /// <summary>
        /// Creates the profiles and cross-section planes for the joints.
        /// </summary>
        internal abstract void GenerateCrossSection(ref Messenger messenger);

        /// <summary>
        /// Returns all the geometries associated with this joint
        /// </summary>
        /// <returns></returns>
        public abstract GeometryBase[] GetGeoms();

        /// <summary>
        /// System uses this hashcode to distinguish the joints by their index in the mesh edges.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Joints hash and compare equal by EdgeIndex alone, so two joints on the same mesh
            // edge are treated as one key in sets and dictionaries.
            return -1092019688 + EdgeIndex.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            return (obj is Joint) && EdgeIndex == ((Joint)obj).EdgeIndex;
        }

        /// <summary>
        /// Creates the Rhino geometry (Breps) for the joint.
        /// </summary>
        internal virtual void GenerateBreps(ref Messenger messenger)
        {
            // For each part, this adds one entry to Breps and to Curves; calling it twice throws
            // on the duplicate key.
            foreach (var part in Parts.Values)
            {
                VertexSolver start = part.VertexSolvers[GetStartIndexInPart(part.PartIndex)];
                VertexSolver end = part.VertexSolvers[GetEndIndexInPart(part.PartIndex)];

                Curve centerLineStart, centerLineEnd;
                var result = GetGeometry(start, end, out centerLineStart, out centerLineEnd, ref messenger);
                if (result != null)
                    Breps.Add(part.PartIndex, result.ToArray());
                else
                {
                    // On failure an empty array is stored, so later lookups by part index still
                    // find a key.
                    Breps.Add(part.PartIndex, new Brep[0]);
                    messenger.Add($"Unable to create geometry for joit {EdgeIndex}", WarningLevel.Error);
                }
                Curves.Add(part.PartIndex, new Curve[] { centerLineStart, centerLineEnd });

                // Curved edges also get a planar patch between the curve and its chord, extruded
                // to the part thickness. It becomes solid or void depending on which side of the
                // cross plane its centroid lies.
                if (!IsLinear)
                {
                    Plane crossPlane = new Plane(StartPoint, DirectionInFace(part.PartIndex), part.TopPlane.Normal);
                    LineCurve lineEnd = new LineCurve(EndPoint, StartPoint);

                    List<Curve> crvs = new List<Curve>();
                    crvs.Add(EdgeCurve);
                    crvs.Add(lineEnd);

                    foreach (var edgeBrep in Brep.CreatePlanarBreps(crvs, PlanarityTolerance))
                    {
                        var outlines = edgeBrep.DuplicateNakedEdgeCurves(true, false);
                        var outline = Curve.JoinCurves(outlines, AbsoluteTolerance);
                        if (outline != null && outline.Length == 1)
                        {
                            Curve finalOutLine = outline[0];
                            // Orients the outline with the part's top normal, so the extrusion
                            // goes the same way for every part.
                            if (edgeBrep.Faces[0].NormalAt(0, 0) * part.TopPlane.Normal < 0)
                                finalOutLine.Reverse();

                            AreaMassProperties areaMass = AreaMassProperties.Compute(edgeBrep);
                            if (areaMass != null)
                            {
                                Point3d brepCenter = areaMass.Centroid;

                                double thickness = part.Thickness;
                                Extrusion solid = Extrusion.Create(finalOutLine, thickness, true);
                                if (solid != null)
                                {
                                    Brep finalBrep = solid.ToBrep();
                                    // Moves the extrusion so its centroid lands on the bottom
                                    // plane, which puts the slab between the bottom and top faces.
                                    Vector3d moveVector = (part.BottomPlane.ClosestPoint(brepCenter) - brepCenter);
                                    finalBrep.Translate(moveVector);
                                    if (crossPlane.DistanceTo(brepCenter) > 0)
                                        part.Solids.Add(finalBrep);
                                    else
                                        part.Voids.Add(finalBrep);
                                }
                            }
                        }
                    }
                }
            }
        }

        public VertexSolver GetSolver(Part part, JointEnd jointEnd)
        {
            // The end is read in this part's recorded orientation, as GetStartIndexInPart and
            // GetEndIndexInPart do.
            return part.VertexSolvers[jointEnds[part.PartIndex] == jointEnd ? VertexIndices[0] : VertexIndices[1]];
        }

        /// <summary>
        /// Creates the CrossSectionMap for the joint. One will be created if it is an open joint
        /// and two will be there if it is supposed to be a corner joint.
        /// </summary>
        internal virtual void GenerateCrossSections(ref Messenger messenger)
        {
            // A joint with a single part is open and gets a null map under key 0; otherwise the
            // subclass builds the maps.
            if (!IsOpen())
            {
                GenerateCrossSection(ref messenger);
            }
            else
            {
                CrossSectionMaps.Add(0, CrossSectionFactory.CreateNullJointMap(ref messenger, Parts.Values.ToArray(), this));
                return;
            }
        }

        public virtual IFittingSpace GetFittingSpace(int movingpart, int fixedPart)
        {
            return getFittingSpace(movingpart, fixedPart);
        }

        internal virtual bool IsBrepEngaged(Brep fixedBrep, int fixedIndex, int movingIndex)
        {
            Brep[] movingBreps = Breps[movingIndex];

            // Allows for the gap, measured diagonally: with a gap of 1 and a tolerance of 0.01,
            // the tolerance becomes about 1.424.
            double tol = AbsoluteTolerance + Gap * Math.Sqrt(2);
            foreach (var fixVert in fixedBrep.Vertices)
            {
                foreach (var movBrep in movingBreps)
                {
                    foreach (var movVert in movBrep.Vertices)
                    {
                        if (movVert.Location.EpsilonEquals(fixVert.Location, tol))
                            return true;
                    }
                }
            }
            return false;
        }

        internal IFittingSpace getFittingSpace(int movingIndex, int fixedIndex)
        {

            IFittingSpace outSpace = new FittingSpace();
            var fixedBreps = Breps[fixedIndex];

            // For multi-part joints, only fixed breps that share a vertex with the moving part add
            // normals. For other joints, every face of every fixed brep adds one, except a face in
            // the fixed part's own top or bottom plane, which touches no other part.
            if(JointType == JointType.Multi)
            { 
                foreach (var engagedBrep in fixedBreps.Where((b) => IsBrepEngaged(b, fixedIndex, movingIndex)))
                {
                    foreach (var face in engagedBrep.Faces)
                    {
                        // Each face normal is sampled once, at the middle of its parameter domain.
                        var normalF = face.NormalAt(face.Domain(0).Mid, face.Domain(1).Mid);
                        outSpace = outSpace.Add(normalF);
                    }
                }
            }
            else
            { 
                foreach (var engagedBrep in fixedBreps)
                {
                    foreach (var face in engagedBrep.Faces)
                    {
                        var loop = face.OuterLoop.To3dCurve();
                        if (loop.IsInPlane(Parts[fixedIndex].TopPlane, AbsoluteTolerance) || loop.IsInPlane(Parts[fixedIndex].BottomPlane, AbsoluteTolerance))
                            continue;
                        var normalF = face.NormalAt(face.Domain(0).Mid, face.Domain(1).Mid);
                        outSpace = outSpace.Add(normalF);
                    }
                }
            }
            return outSpace;
        }

        /// <summary>
        /// This sets the mutual information required for different joints.
        /// </summary>
        /// <param name="polygonMesh">Mother polygon mesh.</param>
        /// <param name="v1">Index of the start point of the joint</param>
        /// <param name="v2">Index of the end point of the joint</param>
        /// <param name="partIndex">Index of part at which the joint is currently set.</param>
        /// <param name="edgeCurve">The middle curve of the joint.</param>
        internal void SetVertices(PolygonMesh polygonMesh, int v1, int v2, int partIndex, Curve edgeCurve)
        {
            // The first call fixes the orientation for all parts; later calls only record this
            // part's end.
            if (VertexIndices == null)
            {
                Point3d ref1 = polygonMesh.GetNodeByKey(v1).Value;
                Vector3d dir = polygonMesh.GetNodeByKey(v2).Value - ref1;

                // Orders the ends so the dominant axis component of the edge points positive.
                // Equal components fall to the later axis: X equal to Y goes to Y, and Y equal to
                // Z goes to Z. This way every part sharing the edge picks the same start vertex,
                // whatever order it passes v1 and v2 in.
                if (Math.Abs(dir.X) > Math.Abs(dir.Y))
                {
                    if (Math.Abs(dir.X) > Math.Abs(dir.Z))
                    {
                        if (dir.X < 0)
                            VertexIndices = new int[] { v2, v1 };
                        else VertexIndices = new int[] { v1, v2 };
                    }
                    else
                    {
                        if (dir.Z < 0)
                            VertexIndices = new int[] { v2, v1 };
                        else VertexIndices = new int[] { v1, v2 };
                    }
                }
                else
                {
                    if (Math.Abs(dir.Y) > Math.Abs(dir.Z))
                    {
                        if (dir.Y < 0)
                            VertexIndices = new int[] { v2, v1 };
                        else VertexIndices = new int[] { v1, v2 };
                    }
                    else
                    {
                        if (dir.Z < 0)
                            VertexIndices = new int[] { v2, v1 };
                        else VertexIndices = new int[] { v1, v2 };
                    }
                }

                // Reverses the curve when its start tangent opposes the chosen start-to-end
                // direction, so EdgeCurve runs from VertexIndices[0] to VertexIndices[1].
                if ((polygonMesh.GetNodeByKey(VertexIndices[1]).Value - polygonMesh.GetNodeByKey(VertexIndices[0]).Value) * edgeCurve.TangentAtStart < 0)
                {
                    EdgeCurve = Helpers.CreateRevese(edgeCurve);
                }
                else
                {
                    EdgeCurve = edgeCurve;
                }

                IsLinear = EdgeCurve.IsLinear(AbsoluteTolerance);
                Length = EdgeCurve.GetLength();

                StartPoint = EdgeCurve.PointAtStart;
                EndPoint = EdgeCurve.PointAtEnd;

                JointDirection = EndPoint - StartPoint;
                JointDirection.Unitize();

                BasePlane = new Plane(StartPoint, JointDirection);
                StartPlane = new Plane(BasePlane);
                AxisCoordSys = Transform.ChangeBasis(Plane.WorldXY, BasePlane);

                // The end plane faces back along the joint, opposite to the start plane.
                EndPlane = new Plane(EndPoint, -JointDirection);
            }
            if (v1 == VertexIndices[0])
                jointEnds[partIndex] = JointEnd.Start;
            else
                jointEnds[partIndex] = JointEnd.End;
        }

        /// <summary>
        /// Return VertexIndex at the Start of the joint for specific part.
        /// </summary>
        public int GetStartIndexInPart(int partIndex)
        {
            return jointEnds[partIndex] == JointEnd.Start ? VertexIndices[0] : VertexIndices[1];
        }

        /// <summary>
        /// Return VertexIndex at the End of the joint for specific part.
        /// </summary>
        public int GetEndIndexInPart(int partIndex)
        {
            return jointEnds[partIndex] == JointEnd.Start ? VertexIndices[1] : VertexIndices[0];
        }

        /// <summary>
        /// Adds a part to the joint (if not already in it).
        /// </summary>
        /// <param name="part"></param>
        internal void AddPart(Part part)
        {
            if (JointType != JointType.Multi)
            {
                // Promotes the type one step per added part until it reaches Multi. This relies on
                // the enum values being ordered by part count.
                JointType = JointType + 1;
            }
            // A second add of the same part means two nodes merged at one location, so this is
            // reported as a modelling error.
            if (Parts.ContainsKey(part.PartIndex))
                throw new EndoskeletonExceptions_InvalidJoint("Invalid part, check your tolerance and seet if there multiple nodes at the same location in PPS", EdgeIndex, part.PartIndex);
            Parts.Add(part.PartIndex, part);
        }

        /// <summary>
        /// Returns the direction of the joint for specified part. This might be different from the main JointDirection if we want a clip configuration rather than tenon and mortis.
        /// </summary>
        /// <param name="partIndex"></param>
        /// <returns></returns>
        public Vector3d DirectionInFace(int partIndex)
        {
            return jointEnds[partIndex] == JointEnd.Start ? JointDirection : -JointDirection;
        }

        internal JointEnd StartOrEnd(int vertIndex)
        {
            if (VertexIndices[0] == vertIndex)
                return JointEnd.Start;
            return JointEnd.End;
        }

        internal bool IsOpen()
        {
            // Open means only one part uses this edge, so the joint lies on a naked boundary.
            return PartCount == 1;
        }

        /// <summary>
        /// Returns true if the two joints are connected.
        /// </summary>
        /// <param name="joint"></param>
        /// <returns></returns>
        public bool IsConnected(Joint joint)
        {
            return VertexIndices[0] == joint.VertexIndices[0] || VertexIndices[1] == joint.VertexIndices[0] || VertexIndices[0] == joint.VertexIndices[1] || VertexIndices[1] == joint.VertexIndices[1];
        }

        public CrossSectionMap GetCrossSectionMap(JointEnd jointEnd)
        {
            // The end map falls back to key 0 when only one map exists, which is the case for open
            // joints.
            if (jointEnd == JointEnd.Start)
                return CrossSectionMaps[0];
            else
            if (CrossSectionMaps.Keys.Count == 1)
                return CrossSectionMaps[0];
            else return CrossSectionMaps[1];
        }

        #region Find Offset
        internal double findOffset(JointEnd jointEnd, Func<Part, double> func)
        {
            return Parts.Values.Select(p => findOffset(p, jointEnd, func)).Max();
        }

        internal double findOffset(Part part, JointEnd jointEnd, Func<Part, double> func)
        {
            var adjacentJoint = part.GetAdjacentJoint(this, jointEnd);
            var edgeOffset_ThisEnd = findEdgeOffset(part, func);
            // If the adjacent joint is open, this end's offset is reused for the other end.
            var edgeOffset_OtherEnd = adjacentJoint.IsOpen() ? edgeOffset_ThisEnd : adjacentJoint.findEdgeOffset(part, func);

            Vector3d v1 = DirectionInFace(part.PartIndex);
            Vector3d v2 = -adjacentJoint.DirectionInFace(part.PartIndex);
            // If the two edges at the corner are collinear, either parallel or antiparallel, no
            // corner offset is needed.
            if (v1.IsParallelTo(v2, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) != 0)
                return 0;

            //Angle between the two vectors
            var angle = Vector3d.VectorAngle(v1, v2);
            return findOffset(angle, edgeOffset_ThisEnd, edgeOffset_OtherEnd);
        }

        private double findEdgeOffset(Part part, Func<Part, double> func)
        {
            // Only the first other part is used, so joints with three or more parts base the
            // offset on one neighbour. A lone part yields 0.
            var otherPart = Parts.Values.FirstOrDefault(p => p.PartIndex != part.PartIndex);
            if (otherPart == null)
                return 0;
            if (otherPart.Normal.IsParallelTo(part.Normal, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) == 0)
            {
                // This is the dihedral angle between the plates: coplanar normals give pi, and
                // would not reach here because parallel normals return 0.
                var angle = Math.PI - Vector3d.VectorAngle(otherPart.Normal, part.Normal);
                return findOffset(angle, func(part), func(otherPart));
            }
            return 0;
        }

        /// <summary>
        /// Computes how far to set back for thicknesses t1 and t2 meeting at this angle. Example:
        /// at 60 degrees with t1 = t2 = 1, 1/sin gives about 1.155 and 1/tan gives about 0.577, for
        /// about 1.732 in total. At 90 degrees or more, only t2/sin is used. An angle of 0 divides
        /// by zero.
        /// </summary>
        internal double findOffset(double angle, double t1, double t2)
        {
            double sinTerm = t2 / Math.Sin(angle);
            if (angle >= Math.PI / 2)
                return sinTerm;
            double tanTerm = t1 / Math.Tan(angle);

            return sinTerm + tanTerm;
        }
        #endregion

        internal bool IsBefore(int part1, int part2)
        {
            var map = GetCrossSectionMap(JointEnd.Start);
            // A part missing from Config has index -1, so it sorts as before every other part.
            int index1 = Array.IndexOf(map.Config, part1);
            int index2 = Array.IndexOf(map.Config, part2);
            return index1 < index2;
        }

        public Curve GetRawCut(int partIndex, List<Brep> breps)
        {
            var top = Parts[partIndex].TopPlane;
            var bottom = Parts[partIndex].BottomPlane;
            var path = (CrossSectionPath)GetCrossSectionMap(JointEnd.Start).GetPathByKey(partIndex);
            Plane reference = path.CrossSectionPlane;
            Plane axial = path.AxialPlane;

            double minDist = double.PositiveInfinity;
            List<Point3d> pts = new List<Point3d>();

            foreach (var brep in breps)
            {
                brep.GetBoundingBox(axial, out Box cbbox);
                // minDist is computed but not used by the result below.
                double minY = cbbox.Y.Min;
                if (minY < minDist)
                {
                    minDist = minY;
                }


                foreach (BrepFace face in brep.Faces)
                {
                    Helpers.EvalFace(face, out Vector3d normal);
                    // Only faces that run along the joint axis contribute cut points, which are
                    // projected onto the cross-section plane.
                    if (normal.IsPerpendicularTo(path.JointAxis, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians))
                    {
                        foreach (var vertex in face.DuplicateFace(false).Vertices)
                        {
                            Point3d pp = reference.ClosestPoint(vertex.Location);
                            if (!pts.Any(q => q.EpsilonEquals(pp, AbsoluteTolerance)))
                            {
                                pts.Add(pp);
                            }
                        }
                    }
                }
            }

            // Two distinct points already define the cut as a single segment.
            if (pts.Count == 2)
                return new LineCurve(pts[0], pts[1]);

            // Adds far points on the top and bottom planes along the path axis. This lets the hull
            // close toward the plate, and its edges lying on those planes are dropped below.
            Point3d center = reference.Origin + 1000 * path.Thickness * path.Axis;
            Point3d endTop = top.ClosestPoint(center);
            Point3d endBottom = bottom.ClosestPoint(center);
            pts.Add(endTop);
            pts.Add(endBottom);

            Transform cof = Transform.ChangeBasis(Plane.WorldXY, reference);
            cof.TransformList(pts);

            pts = Helpers.ConvexHull2D(pts.ToArray());

            cof = Transform.ChangeBasis(reference, Plane.WorldXY);
            cof.TransformList(pts);

            Polyline hull = new Polyline(pts);
            List<LineCurve> crvs = new List<LineCurve>();
            // The loop stops two short of the end, so the polyline's closing segment and the last
            // hull edge are skipped.
            for (int i = 0; i < hull.Count - 2; i++)
            {
                Point3d pointA = hull[i], pointB = hull[i + 1];
                bool startA = Math.Abs(top.DistanceTo(pointA)) < AbsoluteTolerance;
                bool endA = Math.Abs(top.DistanceTo(pointB)) < AbsoluteTolerance;
                bool startB = Math.Abs(bottom.DistanceTo(pointA)) < AbsoluteTolerance;
                bool endB = Math.Abs(bottom.DistanceTo(pointB)) < AbsoluteTolerance;
                // Segments with both ends on the top or bottom faces, or spanning the two, are
                // plate faces rather than cut edges.
                bool isPlateFace = ((startA && endA) || (startB && endB) || (startA && endB) || (startB && endA));

                if (!isPlateFace)
                    crvs.Add(new LineCurve(pointA, pointB));
            }

            var result = Curve.JoinCurves(crvs, AbsoluteTolerance);
            // Only the first joined curve is returned; an empty join throws here.
            return result[0];
        }

        public List<Surface> GetSurfaces(int partIndex, ref string message)
        {
            // Returns null when the part has no breps, as opposed to an empty list when the breps
            // yield no surfaces.
            if (!Breps.ContainsKey(partIndex))
                return null;
            var breps = Breps[partIndex];
            var thisNormal = Parts[partIndex].Normal;
            List<Surface> result = new List<Surface>();
            foreach (var brep in breps)
            {
                foreach (var face in brep.Faces)
                {
                    var s = Helpers.GetSurface(face, thisNormal, AbsoluteTolerance, out string m);
                    if (s != null)
                        result.Add(s);
                    if (!string.IsNullOrEmpty(m))
                        message += $"Problem in making surface along the edge {EdgeIndex} in shell {partIndex} : {m}\r\n";
                }
            }
            return result;
        }
        public static IEnumerable<Brep> GetOpenJointBreps(VertexSolver startSolver, VertexSolver endSolver, double planarityTolerance, out Curve top, out Curve bottom)
        {
            var startProfile = startSolver.OutgoingProfile;
            var endProfile = endSolver.IncomingProfile;

            top = new LineCurve(startProfile.First, endProfile.First);
            bottom = new LineCurve(startProfile.Last, endProfile.Last);

            // Builds a planar face from the start profile, the top line, the end profile and the
            // bottom line. The profiles' first and last points are joined into top and bottom
            // edges.
            return Brep.CreatePlanarBreps(new List<Curve>() { startProfile.ToPolylineCurve(), top, endProfile.ToPolylineCurve(), bottom }, planarityTolerance);
        }

        public int[] GetSortedPartIndices()
        {
            return GetCrossSectionMap(JointEnd.Start).PathArray.Select(p => p.Key).ToArray();
        }

        public double[] GetAngles()
        {
            var map = GetCrossSectionMap(JointEnd.Start);

            // Two parts yield one unsigned angle. More parts yield signed angles around the
            // cross-section plane, with the last one wrapping to the first.
            if (PartCount == 2)
            {
                var path1 = map.PathArray[0] as CrossSectionPath;
                var path2 = map.PathArray[1] as CrossSectionPath;
                return new double[] { Vector3d.VectorAngle(path1.Axis, path2.Axis) };
            }
            else
            {
                var angles = new double[PartCount];
                for (int i = 0; i < PartCount; i++)
                {
                    int nextIndex = i < PartCount - 1 ? i + 1 : 0;
                    var path1 = map.PathArray[i] as CrossSectionPath;
                    var path2 = map.PathArray[nextIndex] as CrossSectionPath;
                    angles[i] = Helpers.SignedAngle(path1.Axis, path2.Axis, map.CrossSectionPlane);
                }
                return angles;
            }
        }

        /// <summary>
        /// All the joints (except open joints) are butt joints at their outer planes. This function adds
        /// the normal of these planes to the butt outer outer planes.
        /// </summary>
        /// <param name="subSpace"></param>
        /// <param name="movingPart"></param>
        /// <param name="fixPart"></param>
        public void updateButtJoinetBasedFittingSpace(ref IFittingSpace subSpace, int movingPart, int fixPart)
        {
            var map = GetCrossSectionMap(JointEnd.Start);
            int i1 = Array.IndexOf(map.Config, movingPart);
            int i2 = Array.IndexOf(map.Config, fixPart);

            // The butt face normal is added only when the moving part comes before the fixed part
            // in the configuration order. It uses the fixed part's top or bottom face, whichever
            // the moving axis points toward.
            if (i1 < i2)
            {
                var movingAxis = ((CrossSectionPath)map.GetPathByKey(movingPart)).Axis;
                if (Parts[fixPart].TopPlane.Normal * movingAxis > 0)
                    subSpace = subSpace.Add(Parts[fixPart].TopPlane.Normal);
                else
                    subSpace = subSpace.Add(Parts[fixPart].BottomPlane.Normal);
            }
        }
    }
}

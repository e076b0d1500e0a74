/*
 * Models one plate-like part cut from a shell over a polygon with one or more vertex loops, loop 0
 * being the outer boundary. The constructor records each loop's vertex indices. AddBoundaryEdge
 * then fills in the joint for each edge. GenerateVertexSolvers builds one solver per vertex from
 * its two neighbouring joints, and GenerateSolid collects solver faces, joint faces and planar top
 * and bottom faces into Breps[0]. GetBrep joins these into one solid and caps, bridges, fillets,
 * unions Solids and subtracts Voids; ComputeRawPart and ExtractConvexEdges derive outlines and
 * faces from that, while Join merges adjacent parts by cancelling their shared boundary edges.
 */
using GraphData;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BradeNor
{

    /// <summary>
    /// Equality and hashing use PartIndex alone, so a clone made with the copy constructor compares
    /// equal to its source.
    /// </summary>
    public class Part
    {
        /// <summary>
        /// Total vertex count over all loops, summed in the constructor and used as the initial
        /// capacity of VertexSolvers and Joints.
        /// </summary>
        public readonly int Count;
        public Vector3d Normal => _shell.TopPlane.Normal;
        /// <summary>
        /// Key used in Joint.Breps, Joint.Curves and Node.Solvers to select this part's share of
        /// shared data.
        /// </summary>
        public readonly int PartIndex = -1;
        public readonly int NgonIndex = -1;
        /// <summary>
        /// Read from the shell's axial plane origin rather than computed from the part's geometry.
        /// </summary>
        public Point3d CenterOfMass => _shell.AxialPlane.Origin;
        public Point3d CenterOfFace => _shell.BasePlane.Origin;
        public Plane TopPlane => _shell.TopPlane;
        public Plane BottomPlane => _shell.BottomPlane;
        public double Thickness => _shell.Thickness;
        public Materials.Material Material => _shell.ShellMaterial;
        public BasePlaneLocation BasePlaneLocation => _shell.PlaneLocation;
        public Plane CenterPlane => _shell.AxialPlane;
        /// <summary>
        /// Outer-boundary graph: nodes are keyed by vertex index, and edges are keyed by joint edge
        /// index and hold the joint. Join removes edges that both parts hold, so after merging the
        /// graph traces the combined outline.
        /// </summary>
        public MapGraph<int, Joint> BoundaryEdges = new MapGraph<int, Joint>();


        /// <summary>
        /// Supplies the planes, thickness, material and fitting direction; the copy constructor
        /// shares this same instance.
        /// </summary>
        readonly Shell _shell;
        internal readonly double AbsoluteTolerance;
        /// <summary>
        /// The shell's fitting direction flattened into the top plane and rescaled to unit length
        /// by the constructor.
        /// </summary>
        public readonly Vector3d FittingDirection;
        //A flag for if part is joinable to adjacent parts
        public bool CanJoin = true;

        internal readonly double PlanarityTolerance;

        /// <summary>
        /// Face groups that GetBrep flattens and joins. GenerateSolid clears and refills index 0,
        /// so it relies on an entry already being there. Join appends the other part's groups.
        /// </summary>
        internal List<List<Brep>> Breps = new List<List<Brep>>();

        /// <summary>
        /// Joint per edge index, filled by AddBoundaryEdge for every loop and searched by
        /// GetAdjacentJoint.
        /// </summary>
        public Dictionary<int, Joint> Joints;

        /// <summary>
        /// One poly curve per loop, rebuilt by GenerateSolid and used as the boundaries of the
        /// planar bottom and top faces.
        /// </summary>
        public Poly_Curve[] BottomPolyCurve;
        public Poly_Curve[] TopPolyCurve;

        /// <summary>
        /// Extra closed curves grouped by Guid. GenerateSolid passes them with the loop curves, so
        /// they end up as holes or extra regions in the planar faces. They are read without null
        /// checks, so they are assigned before GenerateSolid runs.
        /// </summary>
        public Dictionary<Guid, List<Curve>> BottomPockets;
        public Dictionary<Guid, List<Curve>> TopPockets;
        /// <summary>
        /// Faces grouped by Guid that GenerateSolid appends unchanged to Breps[0].
        /// </summary>
        public Dictionary<Guid, List<Brep>> ExtraFaces;

        /// <summary>
        /// Solver per vertex index. After Join it also holds the other part's solvers for vertices
        /// not already present.
        /// </summary>
        public Dictionary<int, VertexSolver> VertexSolvers;

        /// <summary>
        /// Per loop, the vertex indices in loop order. EdgeIndices[loop][k] holds the edge between
        /// vertex k and vertex k+1, and the last slot closes back to vertex 0, which is how
        /// GenerateVertexSolvers pairs them.
        /// </summary>
        public int[][] VertexIndices;
        public int[][] EdgeIndices;


        /// <summary>
        /// Indexes of parts absorbed by Join. They are read by ComputeRawPart to choose which
        /// part's faces to use, by IsMergedWidht and by GetMergedParts.
        /// </summary>
        public List<int> MergedParts = new List<int>();

        /// <summary>
        /// Copies the tolerances and shell, sizes the per-loop arrays from the polygon, registers
        /// the polygon with the shell and seeds BoundaryEdges with the outer loop's vertices.
        /// </summary>
        public Part(Polygon ngon, Shell shell, int partIndex, double planarityTolerance, double absoluteTolerance)
        {

            PlanarityTolerance = planarityTolerance;
            AbsoluteTolerance = absoluteTolerance;
            _shell = shell;
            PartIndex = partIndex;

            NgonIndex = shell.NgonIndex;
            TopPolyCurve = new Poly_Curve[ngon.Loops.Count];
            BottomPolyCurve = new Poly_Curve[ngon.Loops.Count];
            Solids = new List<Brep>();
            Voids = new List<Brep>();
            // Count starts at zero and grows by each loop's vertex count in the loop below.
            Count = 0;

            VertexIndices = new int[ngon.Loops.Count][];
            EdgeIndices = new int[ngon.Loops.Count][];
            for (int i = 0; i < ngon.Loops.Count; i++)
            {
                GraphPath loop = ngon.Loops[i];
                // The last entry of each path is dropped. A path of 5 entries yields 4 vertices
                // and 4 edge slots, so the final entry is treated as the return to the start.
                int setCount = loop.Count - 1;
                VertexIndices[i] = loop.Take(setCount).ToArray();
                // Edge slots start as 0 and are overwritten by AddBoundaryEdge.
                EdgeIndices[i] = new int[setCount];
                Count += setCount;
            }

            // The shell receives the polygon here, ahead of the reads of its fitting direction and
            // TopPlane below.
            shell.SetNgon(ngon);

            VertexSolvers = new Dictionary<int, VertexSolver>(Count);
            Joints = new Dictionary<int, Joint>(Count);

            FittingDirection = shell.FittingDirection;
            // Planar projection removes the component along Normal, and Unitize restores unit
            // length. For example, (1,0,1) with a top-plane normal of Z becomes (1,0,0).
            FittingDirection.Transform(Transform.PlanarProjection(TopPlane));
            FittingDirection.Unitize();

            // Only loop 0 gets graph nodes, so inner loops never appear in BoundaryEdges.
            foreach (int index in ngon.Loops[0])
                BoundaryEdges.AddNodeAt(index, index);
        }

        /// <summary>
        /// Only the two poly-curve arrays are rebuilt, each entry passed through the Poly_Curve
        /// constructor into a new array. Every other list, dictionary, array and graph reference is
        /// shared with toClone, so Join or GenerateSolid on either object changes what the other
        /// sees.
        /// </summary>
        public Part(Part toClone)
        {
            PartIndex = toClone.PartIndex;
            NgonIndex = toClone.NgonIndex;
            Count = toClone.Count;
            _shell = toClone._shell;
            BoundaryEdges = toClone.BoundaryEdges;
            AbsoluteTolerance = toClone.AbsoluteTolerance;
            FittingDirection = toClone.FittingDirection;
            CanJoin = toClone.CanJoin;
            PlanarityTolerance = toClone.PlanarityTolerance;
            Breps = toClone.Breps;
            MergedParts = toClone.MergedParts;
            EdgeIndices = toClone.EdgeIndices;
            Joints = toClone.Joints;
            BottomPolyCurve = toClone.BottomPolyCurve
                .Select(p => new Poly_Curve(p))
                .ToArray();
            TopPolyCurve = toClone.TopPolyCurve
                .Select(p => new Poly_Curve(p))
                .ToArray();
            BottomPockets = toClone.BottomPockets;
            TopPockets = toClone.TopPockets;
            ExtraFaces = toClone.ExtraFaces;
            VertexSolvers = toClone.VertexSolvers;
            VertexIndices = toClone.VertexIndices;
            Voids = toClone.Voids;
            Solids = toClone.Solids;
        }

        /// <summary>
        /// Absorbs a neighbouring part by combining merged indices, face groups, vertex solvers,
        /// solids and voids. Boundary graphs are combined so that an edge held by both is deleted.
        /// For example, boundary edges 1,2,3,4 joined with 4,5,6,7 give 1,2,3,5,6,7, with edge 4
        /// becoming interior. The return value is always true.
        /// </summary>
        internal bool Join(Part part)
        {
            MergedParts.Add(part.PartIndex);
            MergedParts.AddRange(part.MergedParts);
            // The other part records this index too, so IsMergedWidht answers the same from either
            // side.
            if (!part.MergedParts.Contains(PartIndex))
                part.MergedParts.Add(PartIndex);

            Breps.AddRange(part.Breps);
            foreach (var vertexSolver in part.VertexSolvers)
            {
                // An existing solver wins, so the other part's solver for a shared vertex index is
                // dropped.
                if (!VertexSolvers.ContainsKey(vertexSolver.Key))
                    VertexSolvers.Add(vertexSolver.Key, vertexSolver.Value);
            }

            foreach (var node in part.BoundaryEdges.Nodes)
            {
                if (BoundaryEdges.GetNodeByKey(node.Key) == null)
                    BoundaryEdges.AddNodeAt(node.Key, node.Key);
            }

            foreach (var edge in part.BoundaryEdges.Edges)
            {
                // An edge key present in both graphs is the joint the two parts share. It stops
                // being boundary and is deleted; any other edge is copied across with its joint
                // and end nodes.
                var sharedEdge = BoundaryEdges.GetEdgeByKey(edge.Key);
                if (sharedEdge != null)
                {
                    BoundaryEdges.DeleteEdge(sharedEdge);
                }
                else
                    BoundaryEdges.AddEdgeAt(edge.Key, edge.Value, edge.Node1, edge.Node2);
            }

            Solids.AddRange(part.Solids);
            Voids.AddRange(part.Voids);
            return true;
        }

        /// <summary>
        /// Returns the other joint of this part that meets the given end of joint. The JointEnd
        /// value indexes the joint's vertex pair, and the first joint in Joints with a different
        /// edge index that touches that vertex is returned.
        /// </summary>
        public Joint GetAdjacentJoint(Joint joint, JointEnd jointEnd)
        {
            var vertIndex = joint.VertexIndices[(int)jointEnd];
            return Joints.Values.First(j => j.EdgeIndex != joint.EdgeIndex && (j.VertexIndices[0] == vertIndex || j.VertexIndices[1] == vertIndex));
        }

        /// <summary>
        /// Builds one VertexSolver per vertex of every loop from the joint before the vertex and
        /// the joint after it. Each solver is registered here and in the node's Solvers under
        /// PartIndex. Joints are looked up by EdgeIndices, so AddBoundaryEdge must have filled
        /// them. solverId is incremented before use: with 7 on entry and four vertices the ids are
        /// 8 to 11, and 11 is handed back through ref.
        /// </summary>
        public void GenerateVertexSolvers(Dictionary<int, Node> nodes,
            Dictionary<int, Joint> joints, ref int solverId, ref Messenger messenger)
        {
            for (int loopCounter = 0; loopCounter < VertexIndices.Length; loopCounter++)
            {
                for (int vertCounter = 0; vertCounter < VertexIndices[loopCounter].Length; vertCounter++)
                {
                    // The previous edge wraps around, so vertex 0 of a 4-vertex loop pairs edge
                    // slot 3 with slot 0.
                    var prevVertCounter = vertCounter == 0 ? VertexIndices[loopCounter].Length - 1 : vertCounter - 1;
                    int e0 = EdgeIndices[loopCounter][prevVertCounter];
                    int e1 = EdgeIndices[loopCounter][vertCounter];
                    int vertIndex = VertexIndices[loopCounter][vertCounter];
                    var joint0 = joints[e0];
                    var joint1 = joints[e1];
                    var solver =
                        new VertexSolver(PartIndex, vertIndex, _shell, joint0, joint1, nodes[vertIndex].VertexOffset, AbsoluteTolerance, PlanarityTolerance, ref messenger);
                    solverId++;
                    solver.Id = solverId;
                    // Dictionary.Add throws on a repeated vertex index, so each vertex gets one
                    // solver per part.
                    VertexSolvers.Add(vertIndex, solver);
                    nodes[vertIndex].Solvers[PartIndex] = solver;
                }
            }

        }

        /// <summary>
        /// Rebuilds Breps[0]. For each loop it walks the vertices in order, adding the solver's
        /// faces and corner segments and then the faces and top/bottom curves of the joint leaving
        /// that vertex. This makes each poly curve alternate corner, edge, corner, edge around the
        /// loop. All top loops plus the top pockets then form planar top faces, and likewise for
        /// the bottom; ExtraFaces are appended last.
        /// </summary>
        public void GenerateSolid(Dictionary<int, Joint> joints)
        {
            var breps = Breps[0];
            // Clearing first makes a repeat call replace the faces instead of accumulating them.
            breps.Clear();

            for (int loopCounter = 0; loopCounter < VertexIndices.Length; loopCounter++)
            {
                var topPolyCurve = TopPolyCurve[loopCounter] = new Poly_Curve(AbsoluteTolerance);
                var bottomPolyCurve = BottomPolyCurve[loopCounter] = new Poly_Curve(AbsoluteTolerance);

                int count = VertexIndices[loopCounter].Length;

                for (int vertexCounter = 0; vertexCounter < count; vertexCounter++)
                {
                    int edgeIndex = EdgeIndices[loopCounter][vertexCounter];
                    Joint neighborJoint = joints[edgeIndex];
                    int vertex = VertexIndices[loopCounter][vertexCounter];
                    var solver = VertexSolvers[vertex];
                    if (!solver.IsEmpty)
                        breps.AddRange(solver.GetGeometry());

                    if (solver.topPoly != null)
                        topPolyCurve.Add(solver.topPoly);

                    if (solver.bottomPoly != null)
                        bottomPolyCurve.Add(solver.bottomPoly);

                    // Curves index 0 is the joint's top edge and index 1 its bottom edge, matching
                    // the poly curves they extend. Both are skipped when the joint has no faces
                    // for this part.
                    var connections = neighborJoint.Breps[PartIndex];
                    if (connections != null)
                    {
                        foreach (var connection in connections)
                            breps.Add(connection);

                        topPolyCurve.Add(neighborJoint.Curves[PartIndex][0]);
                        bottomPolyCurve.Add(neighborJoint.Curves[PartIndex][1]);
                    }
                }

            }

            // The outer loop, the inner loops and the pocket curves are passed together, so nested
            // curves become holes in the planar faces. A null result simply adds no top face.
            var topPocketSrfs = Brep.CreatePlanarBreps(
                this.TopPolyCurve
                    .SelectMany(p => p)
                    .Concat(this.TopPockets.Values.SelectMany(c=>c))
                    ,AbsoluteTolerance
                );

            if (topPocketSrfs != null)
                breps.AddRange(topPocketSrfs);

            var bottomPocketSrfs = Brep.CreatePlanarBreps(
                this.BottomPolyCurve
                    .SelectMany(p => p)
                    .Concat(this.BottomPockets.Values.SelectMany(c => c))
                    , AbsoluteTolerance
                );

            if (bottomPocketSrfs != null)
                breps.AddRange(bottomPocketSrfs);

            breps.AddRange(ExtraFaces.Values.SelectMany(b=>b));


        }

        /// <summary>
        /// Stores joint as the edge leaving vertex vertCounter in loop loopCounter and records it
        /// in Joints by edge index. Only outer-loop edges enter BoundaryEdges, linking the joint's
        /// two vertex nodes.
        /// </summary>
        public void AddBoundaryEdge(Joint joint, int loopCounter, int vertCounter)
        {
            EdgeIndices[loopCounter][vertCounter] = joint.EdgeIndex;
            Joints[joint.EdgeIndex] = joint;
            if (loopCounter == 0)
                BoundaryEdges.AddEdgeAt(joint.EdgeIndex, joint, joint.VertexIndices[0], joint.VertexIndices[1]);
        }

        /// <summary>
        /// Join writes both parts' MergedParts lists, so this is symmetric after a join in either
        /// direction.
        /// </summary>
        public bool IsMergedWidht(Part part)
        {
            return MergedParts.Contains(part.PartIndex);
        }
        /// <summary>
        /// Gets the unique name of this part
        /// This unique name can be used to put each type of parts onto one stock material
        /// </summary>
        /// <returns></returns>
        public string GetUniqueName()
        {
            // A part without a material falls back to a thickness label, for example "Undefined
            // material 18 thk" for thickness 18, so such parts still group by thickness.
            if (Material != null)
                return Material.GetUniqueName();
            else
                return $"Undefined material {Thickness} thk";
        }

        /// <summary>
        /// Computes the raw part
        /// The raw part is a prismatic solid which envelops all of the exporting material for this part
        /// </summary>
        /// <returns></returns>
        public void ComputeRawPart(out Polyline result,out List<Brep> rawCuts,  bool computeRawCuts = true)
        {

            // Builds the raw outline as a closed polyline on the top plane. Consecutive boundary
            // joints with parallel directions become one BoundaryEdge, each gets a raw plane, and
            // each corner is where two neighbouring raw planes meet TopPlane. Raw cuts are the raw
            // profiles swept along the outline segments. Only the first loop of the boundary graph
            // is used, which after Join is the combined outline.
            var loop = BoundaryEdges.ExtractLoops().First();

            rawCuts = new List<Brep>();
            List<int> parts = new List<int>(MergedParts);

            parts.Add(PartIndex);

            List<BoundaryEdge> boundaryEdges = new List<BoundaryEdge>();
            bool first = true;
            var currentEdgeIndex = 0;//the current edge thaed created
            for (int j = 0; j < loop.Count - 1; j++)
            {
                var rawEdge = BoundaryEdges.GetEdgeByKey(loop.GetEdge(j));
                var rawJoint = rawEdge.Value;
                // Intersect keeps the order of parts, so a merged part's index is preferred over
                // PartIndex when the joint touches both.
                var partId = parts.Intersect(rawJoint.Parts.Keys).First();
                var rawBreps = rawJoint.Breps[partId];
                var boundaryEdge = new BoundaryEdge(this, partId, rawJoint);



                if (first)
                {
                    boundaryEdges.Add(boundaryEdge);
                    first = false;
                    continue;
                }

                // currentEdgeIndex indexes the boundary edge currently being built. Consecutive joints whose
                // directions are parallel are combined into one straight raw edge. A new edge
                // starts only when the direction changes.
                if (boundaryEdges[currentEdgeIndex].Direction.IsParallelTo(rawJoint.JointDirection, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) != 0)
                    boundaryEdges[currentEdgeIndex].Merge(boundaryEdge);
                else
                {
                    boundaryEdges.Add(new BoundaryEdge(this, partId, rawJoint));
                    currentEdgeIndex++;
                }

                // On the last joint, a direction parallel to edge 0 means the walk started
                // mid-side, so the current edge is folded into edge 0 and removed. For example, a
                // rectangle traced as side A, B, C, D and then the rest of A gives five edges
                // before this step and four after.
                if (j == loop.Count - 2)
                {
                    if (boundaryEdges[0].Direction.IsParallelTo(rawJoint.JointDirection, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) != 0)
                    {
                        boundaryEdges[0].Merge(boundaryEdges[currentEdgeIndex]);
                        boundaryEdges.RemoveAt(currentEdgeIndex);
                    }
                }
            }

            foreach (var be in boundaryEdges)
            {
                be.ComputeRawCurve(AbsoluteTolerance);
                be.ComputeRawPlane();
            }

            result = new Polyline();
            for (int j = 0; j < boundaryEdges.Count; j++)
            {
                // Corner j joins edge j-1 to edge j, with corner 0 using the last edge, so
                // polyline segment j runs along boundaryEdges[j].
                int n = (j == 0 ? boundaryEdges.Count - 1 : j - 1);
                BoundaryEdge prev = boundaryEdges[n];
                BoundaryEdge next = boundaryEdges[j];

                Intersection.PlanePlanePlane(prev.RawPlane, next.RawPlane, TopPlane, out Point3d corner);

                result.Add(corner);
            }

            // Repeating the first corner closes the polyline and makes the segment count equal
            // boundaryEdges.Count.
            result.Add(result.First);
            if (computeRawCuts)
            {
                for(int i = 0; i < result.Count - 1; i++)
                {
                    Vector3d vector = result[i + 1] - result[i];
                    var boundaryEdge = boundaryEdges[i];
                    // Each raw profile is swept along its whole segment and then moved so that its
                    // start lies on the plane through the segment start perpendicular to the
                    // segment, lining the cut up with that corner.
                    var rawCut = Surface.CreateExtrusion(boundaryEdge.RawProfile, vector).ToBrep();
                    var plane = new Plane(result[i], vector);
                    rawCut.Translate(plane.ClosestPoint(boundaryEdge.RawProfile.PointAtStart) - boundaryEdge.RawProfile.PointAtStart);
                    rawCuts.Add(rawCut);
                }
            }

            // vec1 is the first segment not parallel to segment 0. For an outline counterclockwise
            // about Normal their cross product points along Normal, so an antiparallel result (-1)
            // reverses the polyline.
            var vec0 = result.SegmentAt(0).Direction;
            var vec1 = result.GetSegments().First(l => l.Direction.IsParallelTo(vec0, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) == 0).Direction;

            if (Vector3d.CrossProduct(vec0, vec1).IsParallelTo(Normal, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) == - 1)
                result.Reverse();
        }
        /// <summary>
        /// Overrides the Equal method
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Only PartIndex is compared, so parts with the same index are equal whatever their
            // geometry; GetHashCode returns that index to stay consistent.
            if (obj == null)
                return false;

            return obj is Part m && this.PartIndex == m.PartIndex;
        }

        /// <summary>
        /// Overrides the GetHashCode method
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return PartIndex;
        }

        /// <summary>
        /// Geometry unioned with (Solids) or subtracted from (Voids) the joined solid at the end of
        /// GetBrep. AddGroove adds to Voids, and Join appends the other part's lists.
        /// </summary>
        internal List<Brep> Voids;
        internal List<Brep> Solids;

        /// <summary>
        /// Same plane as the TopPlane property.
        /// </summary>
        public Plane GetPlane()
        {
            return _shell.TopPlane;
        }

        /// <summary>
        /// The edge index must be an outer-boundary edge in BoundaryEdges; otherwise an error is
        /// reported and nothing is added. The groove geometry is built on that edge's joint and
        /// lands in Voids, which GetBrep cuts away.
        /// </summary>
        public void AddGroove(int edgeIndex, double width, double depth, double startOffset, double endOffset, Messenger messages)
        {
            if (BoundaryEdges.GetEdgeByKey(edgeIndex) == null)
                messages.Add($"The given edge {edgeIndex} does not exist in part {PartIndex}",WarningLevel.Error);
            else Voids.AddRange(new AddGroove(width, depth, startOffset, endOffset, 0, 0, 0).ConstructGeometry(this, BoundaryEdges.GetEdgeByKey(edgeIndex).Value));
            return;
        }

        /// <summary>
        /// Decides whether a solid edge may be filleted and classes it as NonReflex (convex) or
        /// Reflex. It rejects edges without exactly two faces, edges between non-planar or parallel
        /// faces, top or bottom edges unless surface filleting is on, and edges with an end vertex
        /// carrying more than three edges. On rejection angleType stays Straight.
        /// </summary>
        private bool CanFilletEdge(
            BrepEdge edge, bool filletConvexEdges, bool filletConcaveEdges, bool filletSurfaceEdges, double convexRadius,
            double concaveRadius,
            BitArray convexEdges,
            out AngleType angleType)
        {
            var length = edge.GetLength();
            angleType = AngleType.Straight;

            var adjacentFaces = edge.AdjacentFaces();
            if (adjacentFaces.Length != 2)
                return false;
            
            var face0 = edge.Brep.Faces[adjacentFaces[0]];

            var face1 = edge.Brep.Faces[adjacentFaces[1]];

            if (!face0.TryGetPlane(out Plane plane0, PlanarityTolerance) || !face1.TryGetPlane(out Plane plane1, PlanarityTolerance))
                return false;
            if (plane0.Normal.IsParallelTo(plane1.Normal, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) != 0)
                return false;

            var angleFaceEdge = Vector3d.VectorAngle(face0.NormalAt(0, 0), face1.NormalAt(0, 0));
            // tangent is |tan((π − θ)/2)| for the angle θ between the face normals, capped at
            // 0.50001. For θ = π/2, tan(π/4) = 1 is capped to 0.50001; for θ = 5π/6, tan(π/12) ≈
            // 0.268 stays.
            var tangent = Math.Abs(Math.Tan((Math.PI - angleFaceEdge) / 2));
            tangent = Math.Min(0.50001, tangent);

            if (edge.IsInPlane(TopPlane, AbsoluteTolerance) || edge.IsInPlane(BottomPlane, AbsoluteTolerance))//check if the edge is extude sdge
            {
                if (!filletSurfaceEdges)
                    return false;
            }

            var edgesIndicesOnV0 = edge.StartVertex.EdgeIndices();
            var edgesIndicesOnV1 = edge.EndVertex.EdgeIndices();

            if (edgesIndicesOnV0.Length > 3 || edgesIndicesOnV1.Length > 3)
                return false;

            if (convexEdges[edge.EdgeIndex])
            {
                angleType = AngleType.NonReflex;
                // Every edge at either end vertex that also bounds one of the two faces, this edge
                // included, must be at least radius/tangent long. For example, radius 2 needs
                // about 4 at a right angle and about 7.5 at θ = 5π/6.
                if (edgesIndicesOnV0.Concat(edgesIndicesOnV1).Intersect(face0.AdjacentEdges().Concat(face1.AdjacentEdges())).Any(e =>
                    edge.Brep.Edges[e].GetLength() < convexRadius / tangent))
                    return false;

                return filletConvexEdges;
            }
            // Any edge not set in convexEdges falls into the reflex branch.
            angleType = AngleType.Reflex;
            if (edgesIndicesOnV0.Concat(edgesIndicesOnV1).Intersect(face0.AdjacentEdges().Concat(face1.AdjacentEdges())).Any(e =>
                    edge.Brep.Edges[e].GetLength() < concaveRadius / tangent))
                return false;

            return filletConcaveEdges;
        }

        /// <summary>
        /// Tries to close an open brep by adding faces across gaps between its naked edges. The
        /// first route adds triangles where two naked edges meet and their far ends sit one above
        /// the other, and it is accepted only if the capped join is solid. The second route runs
        /// when the counts of top and bottom naked edges are equal and non-zero: it lofts between
        /// the top and bottom naked edges met by each side naked edge. Otherwise singleBrep is
        /// returned with false.
        /// </summary>
        private bool BridgeHoles(Brep singleBrep, out Brep result)
        {
            var nakedEdges = singleBrep.Edges.Where(e => e.AdjacentFaces().Length == 1).ToList();
            var topEdges = nakedEdges.Where(e => e.IsInPlane(TopPlane, AbsoluteTolerance))
                                                .Select(e => e.EdgeIndex).ToArray();

            var btEdges = nakedEdges.Where(e => e.IsInPlane(BottomPlane, AbsoluteTolerance))
                                        .Select(e => e.EdgeIndex).ToArray();

            var sidedEdges = nakedEdges.Select(e => e.EdgeIndex).Except(topEdges.Concat(btEdges)).ToArray();

            List<Brep> bridgeBreps = new List<Brep>();
            var visited = new BitArray(singleBrep.Edges.Count);
            // Every naked edge, not only the top ones, is tried as the first leg, paired with each
            // unvisited naked edge sharing one of its vertices.
            foreach (var topEdge in nakedEdges)
            {
                var possibleEdges = topEdge.EndVertex.EdgeIndices().Concat(topEdge.StartVertex.EdgeIndices()).ToList();
                foreach (var sidedEdge in possibleEdges)
                {
                    if (sidedEdge == topEdge.EdgeIndex || visited[sidedEdge])
                        continue;

                    var sidedBrepEdge = singleBrep.Edges[sidedEdge];
                    if (sidedBrepEdge.AdjacentFaces().Length != 1)
                        continue;

                    // start is the shared vertex, end the far end of the first edge and otherEnd
                    // the far end of the neighbouring edge. The four branches cover the four ways
                    // the two edges' start and end vertices can coincide.
                    Point3d start, end, otherEnd = Point3d.Unset;
                    if (topEdge.StartVertex.VertexIndex == sidedBrepEdge.StartVertex.VertexIndex)//vertex indices for top and sidedge are the same, each edge has only two vertex
                    {
                        start = topEdge.StartVertex.Location;
                        end = topEdge.EndVertex.Location;
                        otherEnd = sidedBrepEdge.EndVertex.Location;
                    }
                    else if (topEdge.StartVertex.VertexIndex == sidedBrepEdge.EndVertex.VertexIndex)//vertex indices for top and sidedge are the same, each edge has only two vertex
                    {
                        start = topEdge.StartVertex.Location;
                        end = topEdge.EndVertex.Location;
                        otherEnd = sidedBrepEdge.StartVertex.Location;
                    }
                    else if (topEdge.EndVertex.VertexIndex == sidedBrepEdge.StartVertex.VertexIndex)
                    {
                        //end connected with startVertex
                        start = topEdge.EndVertex.Location;
                        end = topEdge.StartVertex.Location;
                        otherEnd = sidedBrepEdge.EndVertex.Location;
                    }
                    else//vertex indices for top and sidedge are the same, each edge has only two vertex
                    {
                        //end connected with endVertex
                        start = topEdge.EndVertex.Location;
                        end = topEdge.StartVertex.Location;
                        otherEnd = sidedBrepEdge.StartVertex.Location;
                    }

                    // A triangle is added only when end minus otherEnd is parallel or antiparallel
                    // to Normal, and both edges are then marked visited so they are not used
                    // again.
                    var verticalVector = end - otherEnd;
                    if (verticalVector.IsParallelTo(TopPlane.Normal) != 0)
                    {
                        bridgeBreps.Add(Brep.CreateFromCornerPoints(start, end, otherEnd, PlanarityTolerance));
                        visited[topEdge.EdgeIndex] = visited[sidedBrepEdge.EdgeIndex] = true;
                    }
                }
            }

            if (bridgeBreps.Count > 0)
            {
                bridgeBreps.Add(singleBrep);
                var allBreps = Brep.JoinBreps(bridgeBreps, AbsoluteTolerance);
                // The list is cleared after joining so that the loft route below starts empty and
                // works on the unbridged brep.
                bridgeBreps.Clear();
                if (allBreps != null && allBreps.Length == 1)
                {
                    // A bridged brep is accepted here only if capping makes it a solid. Otherwise
                    // the loft route below is tried on the unbridged brep, whose edges it indexes.
                    var capped = allBreps[0].CapPlanarHoles(PlanarityTolerance);
                    if (capped != null && capped.IsSolid)//we know that return it as a solid
                    {
                        result = capped;
                        return true;
                    }
                }
            }
            if (topEdges.Length != 0 && topEdges.Length == btEdges.Length)
            {

                foreach (var sidedEdge in sidedEdges)
                {
                    var sidedBrepEdge = singleBrep.Edges[sidedEdge];
                    int sidedEdgeEnd = sidedBrepEdge.EndVertex.VertexIndex;
                    int sidedEdgeStart = sidedBrepEdge.StartVertex.VertexIndex;

                    // Swap so that sidedEdgeStart is the end lying on the top plane and
                    // sidedEdgeEnd the other end.
                    if (Math.Abs(TopPlane.DistanceTo(singleBrep.Vertices[sidedEdgeStart].Location)) > AbsoluteTolerance)
                    {
                        var inter = sidedEdgeEnd;
                        sidedEdgeEnd = sidedEdgeStart;
                        sidedEdgeStart = inter;
                    }

                    var topC = topEdges.FirstOrDefault(e =>
                        (singleBrep.Edges[e].StartVertex.VertexIndex == sidedEdgeStart) ||
                        (singleBrep.Edges[e].EndVertex.VertexIndex == sidedEdgeStart));

                    var btC = btEdges.FirstOrDefault(e =>
                        singleBrep.Edges[e].StartVertex.VertexIndex == sidedEdgeEnd ||
                        singleBrep.Edges[e].EndVertex.VertexIndex == sidedEdgeEnd);

                    var tc = singleBrep.Edges[topC].EdgeCurve;
                    var bc = singleBrep.Edges[btC].EdgeCurve;

                    // Both curves are reversed as needed to start at the side edge, so the
                    // straight loft rules run between matching ends of the top and bottom edges.
                    if (singleBrep.Edges[topC].StartVertex.VertexIndex != sidedEdgeStart)
                        tc.Reverse();
                    if (singleBrep.Edges[btC].StartVertex.VertexIndex != sidedEdgeEnd)
                        bc.Reverse();

                    var extraFaces = Brep.CreateFromLoft(new List<Curve>() { tc, bc }, Point3d.Unset, Point3d.Unset, LoftType.Straight, false);

                    if (extraFaces != null)
                        bridgeBreps.AddRange(extraFaces);
                }
                bridgeBreps.Add(singleBrep);
                var allBreps = Brep.JoinBreps(bridgeBreps, AbsoluteTolerance);

                if (allBreps == null || allBreps.Length != 1)
                {
                    result = null;
                    return false;
                }

                result = allBreps[0];

                // Capping is attempted, but its solidity is not checked; true is returned for any
                // single joined brep.
                if (!result.IsSolid)
                {
                    var capped = result.CapPlanarHoles(AbsoluteTolerance);
                    if (capped != null)
                        result = capped;
                }
                return true;
            }

            result = singleBrep;
            return false;
        }
        /// <summary>
        /// Fillets and chamfers edges chosen by CanFilletEdge, skipping edges that touch a vertex
        /// solver corner. Positive convex radii and concave radii go to a rolling-ball fillet.
        /// Negative convex radii instead subtract pipes along slightly extended edges. The result
        /// is false if the fillet or the subtraction does not give exactly one brep, or if an open
        /// fillet result cannot be closed.
        /// </summary>
        private bool FilletEdges(Brep singleBrep, double convexRadius, double concaveRadius, double surfaceRadius, out Brep result)
        {

            // A radius at or below twice the tolerance disables its class; with tolerance 0.01 a
            // radius must exceed 0.02. A negative convex radius counts by its magnitude and
            // selects the pipe branch.
            bool filletConvexEdges = Math.Abs(convexRadius) > 2.0 * AbsoluteTolerance;
            bool filletConcaveEdges = concaveRadius > 2.0 * AbsoluteTolerance;
            bool filletSurfaceEdges = surfaceRadius > 2.0 * AbsoluteTolerance;

            Helpers.ExtractEdgeTypes(singleBrep, out BitArray convexEdges, out BitArray concaveEdges,
                out BitArray tangentEdges, AbsoluteTolerance, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians);

            List<int> edgeIndexToFillet = new List<int>();
            List<Line> chamferEdges = new List<Line>();
            List<double> radii = new List<double>();
            result = null;

            foreach (var edge in singleBrep.Edges)
            {
                if (VertexSolvers.Values.Any(vs => vs.TopCorner.EpsilonEquals(edge.PointAtEnd, AbsoluteTolerance) ||
                vs.TopCorner.EpsilonEquals(edge.PointAtStart, AbsoluteTolerance) ||
                vs.BottomCorner.EpsilonEquals(edge.PointAtEnd, AbsoluteTolerance) ||
                vs.BottomCorner.EpsilonEquals(edge.PointAtStart, AbsoluteTolerance)))
                    continue;

                if (CanFilletEdge(edge, filletConvexEdges, filletConcaveEdges, filletSurfaceEdges, convexRadius,
                    concaveRadius,
                    convexEdges, out AngleType angleType))
                {//try to overcome connectionFaces

                    if (angleType == AngleType.NonReflex)
                    {
                        if (convexRadius > 0)//Convex radius nath are filleted normal
                        {
                            radii.Add(convexRadius);
                            edgeIndexToFillet.Add(edge.EdgeIndex);
                        }
                        else
                        {//Convex with negative radius needs to be shortened to be filleted
                            Vector3d direction = new Vector3d(edge.PointAtEnd - edge.PointAtStart);
                            direction.Unitize();
                            if (!direction.IsPerpendicularTo(TopPlane.Normal, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians))
                            {
                                var angle = Math.Abs(direction * TopPlane.Normal);
                                // angle is the cosine of the angle φ between the edge and Normal,
                                // so the extension at each end is r·tan φ + 10·tolerance. For a
                                // 45° edge with convex radius −2, angle ≈ 0.7071 and each end
                                // grows by 2 plus ten tolerances.
                                Vector3d offset = (((-convexRadius) * Math.Sqrt(1 - angle * angle) / angle) + (10 * AbsoluteTolerance)) * direction;
                                chamferEdges.Add(new Line(edge.PointAtStart - offset, edge.PointAtEnd + offset));
                            }
                        }
                    }
                    else if (angleType == AngleType.Reflex)
                    {
                        edgeIndexToFillet.Add(edge.EdgeIndex);
                        radii.Add(concaveRadius);
                    }
                    else
                    {//surface edge type
                        edgeIndexToFillet.Add(edge.EdgeIndex);
                        radii.Add(surfaceRadius);
                    }
                }
            }


            if (edgeIndexToFillet.Count > 0)
            {
                // The same radius list is passed for both ends, giving constant-radius
                // rolling-ball fillets.
                var filletedBreps = Brep.CreateFilletEdges(singleBrep, edgeIndexToFillet, radii, radii,
                    BlendType.Fillet, RailType.RollingBall, AbsoluteTolerance);

                if (filletedBreps != null && filletedBreps.Length == 1)
                {
                    result = filletedBreps[0];

                    if (!result.IsSolid)
                    {
                        // If the fillet leaves the brep open, each joined loop of naked edges is
                        // filled with an edge surface from its segments and joined back, and a
                        // single joined brep is required.
                        var closedBreps = Brep.JoinBreps(Curve.JoinCurves(result.DuplicateNakedEdgeCurves(true, false), AbsoluteTolerance)
                            .Select(c => Brep.CreateEdgeSurface(c.DuplicateSegments())).Where(b => b != null).Append(result), AbsoluteTolerance);

                        if (closedBreps != null && closedBreps.Length == 1)
                            result = closedBreps[0];
                        else
                            return false;
                    }
                }
                else
                {
                    result = null;
                    return false;
                }
            }
            else
                result = singleBrep;

            if (chamferEdges.Count > 0)
            {
                result = result ?? singleBrep;
                // Pipes with radius −convexRadius and flat caps along the extended lines are
                // subtracted from the filleted or original brep in one boolean difference.
                var chamfers = chamferEdges.SelectMany(l =>
                       Brep.CreatePipe(new LineCurve(l), -convexRadius, false, PipeCapMode.Flat, false, AbsoluteTolerance, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians)).ToArray();
                var chamferedBreps = Brep.CreateBooleanDifference(new List<Brep>() { result },
                    chamfers, AbsoluteTolerance);
                if (chamferedBreps != null && chamferedBreps.Length == 1)
                {
                    result = chamferedBreps[0];
                    return true;
                }
                else
                    return false;
            }
            return true;

        }

        /// <summary>
        /// Joins all face groups into one brep, merges coplanar faces and edges, and repairs the
        /// result if it is invalid. An open result is capped and then bridged if needed. Fillets
        /// are applied when any radius exceeds twice the tolerance, and inward solids are flipped.
        /// Finally Solids are unioned and Voids subtracted. A success returns an array with one
        /// brep; several failures return the loose faces instead, so callers can tell by the count.
        /// </summary>
        public IEnumerable<Brep> GetBrep(double filletConvexEdges, double filletConcaveEdges, double filletSurfaceEdges, ref Messenger message)
        {
            if (Breps.Count == 0)
            {
                message.Add($"No geometry was created for shell {PartIndex}", WarningLevel.Error);
                return null;
            }

            double zTol = AbsoluteTolerance;

            var breps = Breps.SelectMany(bs => bs.Select(b => b));

            if (!breps.Any())
            {
                message.Add($"No geometry was created for shell {PartIndex}", WarningLevel.Error);
                return null;
            }

            var singleBrepMade = Brep.JoinBreps(breps, zTol);

            if (singleBrepMade == null)
            {
                message.Add($"Unable to join the surfaces in shell {PartIndex}, this shell is left as open shell.", WarningLevel.Warning);
                return breps;
            }

            if (singleBrepMade.Length != 1)
            {
                message.Add($"Unable to join the surfaces in shell {PartIndex}, this shell is left as open shell.", WarningLevel.Warning);
                return breps;
            }

            var singleBrep = singleBrepMade[0];
            // Coplanar faces and then edges are merged before the validity and solidity checks
            // that follow.
            singleBrep.MergeCoplanarFaces(PlanarityTolerance);
            singleBrep.Edges.MergeAllEdges(RhinoDoc.ActiveDoc.ModelAngleToleranceRadians);

            if (!singleBrep.IsValid)
            {
                singleBrep.Repair(AbsoluteTolerance);
                if (!singleBrep.IsValid)
                {
                    message.Add($"Invalid brep at {PartIndex}, this shell is left as open shell.", WarningLevel.Warning);
                    return breps;
                }
            }

            // Capping comes first. If it fails outright, bridging is tried on the uncapped brep;
            // if it gives a non-solid, the capped brep is kept and bridging is tried on it. A
            // failed bridge keeps whichever brep was current.
            if (!singleBrep.IsSolid)
            {
                var capped = singleBrep.CapPlanarHoles(AbsoluteTolerance);

                if (capped == null)
                {
                    if (BridgeHoles(singleBrep, out Brep bridged))
                        singleBrep = bridged;
                }
                else
                {
                    if (capped.IsSolid)
                        singleBrep = capped;
                    else
                    {
                        singleBrep = capped;
                        if (!capped.IsSolid && BridgeHoles(capped, out Brep bridged))
                            singleBrep = bridged;
                    }
                }
            }

            // These are the same thresholds FilletEdges applies per edge class. A failed fillet
            // keeps the unfilleted brep and only adds a warning.
            if (Math.Abs(filletConvexEdges) > 2.0 * zTol || filletConcaveEdges > 2.0 * zTol ||
                filletSurfaceEdges > 2.0 * zTol)
            {
                if (FilletEdges(singleBrep, filletConvexEdges, filletConcaveEdges, filletSurfaceEdges, out Brep filletedBrep))
                    singleBrep = filletedBrep;
                else
                {
                    message.Add($"Unable to fillet edges of the shell {PartIndex}.", WarningLevel.Warning);
                }
            }

            if (!singleBrep.IsValid)
            {
                message.Add($"Unable to join the surfaces in shell {PartIndex}, this shell is left as open shell.", WarningLevel.Warning);
                return breps;
            }

            if (!singleBrep.IsSolid)
                message.Add($"Unable to join the surfaces in shell {PartIndex}, this shell is left as open shell.", WarningLevel.Warning);
            else if (singleBrep.SolidOrientation == BrepSolidOrientation.Inward)
                singleBrep.Flip();


            if (Solids.Count > 0)
            {
                // Solids and the part brep must union into exactly one brep; otherwise the union
                // is abandoned with an error and the part brep stays as it was.
                var unionBreps = Brep.CreateBooleanUnion(new List<Brep>(Solids).Append(singleBrep), AbsoluteTolerance);
                if (unionBreps != null && unionBreps.Length == 1)
                {
                    singleBrep = unionBreps[0];
                    singleBrep.MergeCoplanarFaces(PlanarityTolerance);
                }
                else
                    message.Add($"Unable to build geometry for the curved open edges in shell {PartIndex}, some curved edges are converted to straight edge.", WarningLevel.Error);
            }

            if (Voids.Count > 0)
            {
                // Each void is subtracted in turn. A difference that does not give exactly one
                // brep is skipped, leaving the previous solid in place.
                foreach (var voidsBrep in Voids)
                {
                    var differences = Brep.CreateBooleanDifference(singleBrep,
                        voidsBrep, AbsoluteTolerance);
                    if (differences != null && differences.Length == 1)
                        singleBrep = differences[0];
                }
            }

            return new Brep[] { singleBrep };
        }

        /// <summary>
        /// Rebuilds the solid without fillets and collects its convex edges that are not
        /// perpendicular to Normal, each pointed along Normal. Planar side faces contribute signed
        /// areas used to decide whether topPlane is flipped to the opposite side. The faces
        /// returned are the non-planar faces plus planar faces not parallel to the top plane that
        /// do not lie within a raw cut, joined and with coplanar faces merged.
        /// </summary>
        public void ExtractConvexEdges(List<Brep> rawCuts, out List<Line> convexEdges, out Brep[] faces, out Plane topPlane, out Brep solid, Messenger messages)
        {
            convexEdges = new List<Line>();
            List<Brep> topOrBottomFaces = new List<Brep>();

            var breps = GetBrep(0, 0, 0, ref messages);
            topPlane = TopPlane;
            // GetBrep returns loose faces when it cannot make one solid, so any count other than
            // one means failure here.
            if (breps == null || breps.Count() != 1)
            {
                convexEdges = null;
                faces = null;
                solid = null;
                messages.Add("\r\nUnable to extract the convex edges.", WarningLevel.Warning);
                return;
            }

            var brep = breps.First();
            solid = brep;
            Helpers.ExtractEdgeTypes(brep, out BitArray convex, out BitArray concave,
                   out BitArray tangent, AbsoluteTolerance, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians);

            foreach (var edge in brep.Edges)
                if (convex[edge.EdgeIndex])
                {
                    var line = new Line(edge.PointAtStart, edge.PointAtEnd);
                    var direction = line.Direction;
                    if (!direction.IsPerpendicularTo(TopPlane.Normal, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians))
                    {
                        // A negative dot product with Normal means the edge points downward, so it
                        // is flipped to run from the bottom side to the top side.
                        if (line.Direction * TopPlane.Normal < 0)
                            line.Flip();
                        convexEdges.Add(line);
                    }
                }

            double reverseModelOrientation = 0;
            foreach (var face in brep.Faces)
            {

                if (face.TryGetPlane(out Plane plane, AbsoluteTolerance))
                {
                    var COM = Helpers.EvalFace(face, out Vector3d orientation);//center of mass

                    // Faces that are not parallel to the top plane, or whose centre lies off both
                    // the top and bottom planes, add area × (orientation · Normal) to the sum. A
                    // clearly negative total means these faces mostly face against Normal.
                    if (orientation.IsParallelTo(TopPlane.Normal, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) == 0 ||
                        (Math.Abs(TopPlane.DistanceTo(COM)) > AbsoluteTolerance && Math.Abs(BottomPlane.DistanceTo(COM)) > AbsoluteTolerance))
                    {
                        double factor = orientation * TopPlane.Normal;
                        reverseModelOrientation += factor * face.DuplicateFace(false).GetArea(AbsoluteTolerance, AbsoluteTolerance);
                    }

                    var direction = plane.Normal;
                    //check if the face is intersecting with the top face or not

                    if (direction.IsParallelTo(TopPlane.Normal, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) == 0)
                    {
                        bool insideRawCut = false;
                        foreach (var rc in rawCuts)
                        {
                            BrepFace rawFace = rc.Faces[0];
                            var rawCOM = Helpers.EvalFace(rawFace, out Vector3d rawOrientation);
                            //raw faces and face are on one line
                            if (Helpers.IsConinsideWith(new Plane(rawCOM, rawOrientation), plane, AbsoluteTolerance))
                            {
                                if (face.AdjacentEdges().All(e => rawFace.OuterLoop.To3dCurve().
                                    Contains(brep.Edges[e].PointAtStart, plane, AbsoluteTolerance) != PointContainment.Outside))
                                {
                                    insideRawCut = true;
                                    break;
                                }
                            }
                        }
                        if (!insideRawCut)
                            topOrBottomFaces.Add(face.DuplicateFace(false));
                    }
                }
                else
                {
                    topOrBottomFaces.Add(face.DuplicateFace(false));
                }
            }

            if (reverseModelOrientation < -AbsoluteTolerance)
            {
                // Rotating by π about the plane's own X axis reverses its normal, and the
                // translation then moves it Thickness along that reversed normal, away from the
                // original top side.
                topPlane.Transform(Transform.Rotation(Math.PI, topPlane.XAxis, TopPlane.Origin));
                topPlane.Translate(Thickness * topPlane.Normal);
            }

            faces = Brep.JoinBreps(topOrBottomFaces, AbsoluteTolerance);
            if (faces != null)
                foreach (var f in faces)
                    f.MergeCoplanarFaces(PlanarityTolerance);

        }

        /// <summary>
        /// Lazily yields each distinct merged part reachable through the joints on the current
        /// boundary. A merged part that no longer shares a boundary edge with this part is not
        /// yielded.
        /// </summary>
        public IEnumerable<Part> GetMergedParts()
        {
            List<int> parts = new List<int>();
            foreach (var edge in BoundaryEdges.EdgeArray)
            {
                var joint = edge.Value;
                foreach (var part in joint.Parts.Values)
                {
                    if (MergedParts.Contains(part.PartIndex) && !parts.Contains(part.PartIndex))
                    {
                        parts.Add(part.PartIndex);
                        yield return part;
                    }
                }
            }
        }
    }

}

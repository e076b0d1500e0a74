/*
 * Builds a planar-polygon surface as a graph whose nodes are points and whose edges are curves,
 * with a dictionary of Polygon objects whose loops refer to those nodes and edges by key. It
 * starts either from the ngons of a Rhino mesh or from planar regions. Construct welds the regions
 * into shared nodes, cuts them against each other, rebuilds them as polygons, repairs T-junctions,
 * then merges coplanar neighbours while dropping straight-through vertices. The angle copy
 * constructor splits polygons along diagonals at sharp corners and merges back pairs that allow
 * it. hasInvisibleEdge tracks edges that may belong to no polygon, for the visibility queries.
 */
using Grasshopper.Kernel.Types;
using GraphData;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;


namespace BradeNor
{
    /// <summary>
    /// Nodes hold vertex positions and edges hold the curve between two nodes; the same edge key
    /// can appear in the loops of two polygons, which is how neighbouring polygons are found
    /// (GetPolygonsByEgde, PartCount).
    /// </summary>
    public class PolygonMesh : Graph<Point3d, Curve>
    {
        //-------------------
        public readonly double PlanarityTolerance;
        /// <summary>
        /// Weld distance: points closer than this share one node and spans shorter than this are
        /// dropped. It is also the tolerance for the containment and intersection tests used when
        /// choosing diagonals.
        /// </summary>
        public readonly double ProximityTolerance;
        /// <summary>
        /// Both length properties scan every edge curve on each call and return 0 for a graph with
        /// no edges.
        /// </summary>
        public double MinEdgeLenght => Edges.Any() ? Edges.Min(e => e.Value.GetLength()) : 0;
        public double MaxEdgeLength => Edges.Any() ? Edges.Max(e => e.Value.GetLength()) : 0;


        /// <summary>
        /// Keyed by Polygon.Key; AddPolygon keeps the dictionary key and the polygon's own key
        /// equal, and MergePolygons replaces an entry in place under the surviving key.
        /// </summary>
        public readonly Dictionary<int, Polygon> Polygons;

        /// <summary>
        /// Number of mesh ngons dropped as non-planar by the mesh constructor; the angle copy
        /// constructor carries it over and the region constructors leave it at 0.
        /// </summary>
        public readonly int NonPlanar;

        /// <summary>
        /// Reads the user strings of the document object a Grasshopper brep refers to, so they
        /// travel with the regions made from it; an empty collection is returned when the active
        /// document has no object with that ID.
        /// </summary>
        private NameValueCollection GetUserData(GH_Brep obj)
        {
            RhinoObject r = RhinoDoc.ActiveDoc.Objects.Find(obj.ReferenceID);
            if (r == null)
            { return new NameValueCollection(); }
            return r.Attributes.GetUserStrings();
        }

 
        /// <summary>
        /// Turns each mesh ngon or plain face into one polygon whose outer loop follows the ngon
        /// boundary and whose holes are loops found among the ngon's other vertices. Each boundary
        /// edge is looked up before being added, so neighbouring ngons share edges.
        /// </summary>
        public PolygonMesh(Mesh mesh, double planarityTolerance, double proximityTolerance)
        {
            PlanarityTolerance = planarityTolerance;
            ProximityTolerance = proximityTolerance;
            Polygons = new Dictionary<int, Polygon>();


            // ComputeNormals provides the face normals read at the orientation step below.
            mesh.Normals.ComputeNormals();
            mesh.TopologyVertices.SortEdges();

            List<MeshNgon> ngons = mesh.GetNgonAndFacesEnumerable().ToList();

            // One node per topology vertex, placed at its first mesh vertex, so coincident mesh
            // vertices share a node. Later lookups call GetNodeByKey with a topology vertex index,
            // so the code relies on node keys following this same 0-based order.
            int tot = mesh.TopologyVertices.Count;
            for (int i = 0; i < tot; i++)
            {
                Point3d p = new Point3d(mesh.Vertices[mesh.TopologyVertices.MeshVertexIndices(i)[0]]);
                AddNode(p);
            }

            List<GraphPath> loops = null;

            foreach (MeshNgon ngon in ngons)
            {
                mesh.Ngons.NgonBoundaryVertexList(ngon, true);

                uint[] vertexIndexList = ngon.BoundaryVertexIndexList();

                int n = ngon.BoundaryVertexCount;

                GraphPath outerPath = new GraphPath();

                for (int k = 0; k < n; k++)
                {
                    // Index of the next boundary vertex, wrapping from the last back to 0; for a
                    // 4-vertex boundary the pairs are 0-1, 1-2, 2-3 and 3-0.
                    int u = k == n - 1 ? 0 : k + 1;

                    // Boundary indices are mesh vertex indices; converting them to topology
                    // indices maps welded corners to the same node.
                    int i = mesh.TopologyVertices.TopologyVertexIndex((int)vertexIndexList[k]);
                    int j = mesh.TopologyVertices.TopologyVertexIndex((int)vertexIndexList[u]);

                    GraphNode<Point3d> node1 = GetNodeByKey(i);
                    GraphNode<Point3d> node2 = GetNodeByKey(j);

                    // An edge already made by a neighbouring ngon is reused, so a shared boundary
                    // becomes one edge used by both polygons.
                    GraphEdge<Curve> edge = GetEdgesByNodes(node1, node2).FirstOrDefault();

                    if (edge == null)
                    { edge = AddEdge(new LineCurve(node1.Value, node2.Value), node1, node2); }

                    outerPath.Add(edge);
                }

                // Enumerating a GraphPath yields node keys, so the boundary polyline is built from
                // the node positions.
                Polyline polyline = new Polyline(outerPath.Select(i => GetNodeByKey(i).Value));

                Brep[] boundaryBreps = Brep.CreatePlanarBreps(polyline.ToPolylineCurve(), PlanarityTolerance);

                // Zero or several breps means the loop is not planar within tolerance; the ngon is
                // counted and dropped, so the mesh can have holes there. Its edges stay in the graph
                // with no polygon, hidden.
                if (boundaryBreps == null || boundaryBreps.Length != 1)
                {
                    NonPlanar++;
                    hasInvisibleEdge = true;
                    continue;

                }

                // The plane normal comes from the face normal of the ngon's first face. If the
                // planar brep's normal does not point the same way (IsParallelTo returns 0 or -1),
                // the loop is reversed so the polygon's orientation follows the mesh.
                Plane plane = new Plane(polyline.CenterPoint(), mesh.FaceNormals[(int)ngon.FaceIndexList()[0]]);

                if (plane.Normal.IsParallelTo(boundaryBreps[0].Faces[0].NormalAt(0, 0), RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) != 1)
                { outerPath.Reverse(); }

                // Topology vertices of the ngon's faces that are not on the outer boundary; if any
                // remain, the ngon has inner loops to find.
                List<int> nodeindices = ngon.FaceIndexList().SelectMany(f => mesh.TopologyVertices.IndicesFromFace((int)f)).Where(v => !outerPath.Contains(v)).Distinct().ToList();


                if (nodeindices.Count == 0)
                {
                    AddPolygon(new Polygon(boundaryBreps[0], plane, new List<GraphPath>() { outerPath }, new NameValueCollection()));
                    continue;
                }

                List<GraphPath> innerPaths = new List<GraphPath>();
                // Each pass takes the loops through the first remaining vertex as hole loops and
                // removes their vertices; it stops when no vertices remain or GetLoops finds
                // nothing.
                while (nodeindices.Count > 0)
                {
                    GetLoops(GetNodeByKey(nodeindices[0]), out loops);

                    if (loops.Count == 0)
                    { break; }

                    // everythin inside a loop is not part of the polygon
                    foreach (GraphPath loop in loops)
                    {
                        nodeindices = nodeindices.Except(loop).ToList();
                        innerPaths.Add(loop);
                    }
                }

                AddPolygon(new Polygon(boundaryBreps[0], plane, Helpers.Concat(outerPath, innerPaths).ToList(), new NameValueCollection()));
            }

            // Topology vertices used by no ngon would otherwise stay as unconnected nodes; those of
            // skipped non-planar ngons stay with their hidden edges.
            DeleteIsolatedNodes();
        }

        /// <summary>
        /// Shared by the brep and region constructors, and the order matters. First the original
        /// borders are traced so their edges get the lowest keys. Then the faces are cut against
        /// each other and the pieces become polygons on the same welded nodes. Next T-junctions are
        /// repaired. Last, coplanar neighbours are merged and straight-through vertices removed,
        /// repeating while progress is made.
        /// </summary>
        private void Construct(PlanarRegion[] faces, Messenger messages)
        {

            // split the faces into smaller regions
            foreach (PlanarRegion face in faces)
            {
                foreach (Curve border in face.Loops)
                {
                    // Each span of a border loop becomes one edge between welded nodes; node0
                    // carries the end of one span to the start of the next, so consecutive edges
                    // share a node.
                    GraphNode<Point3d> node0 = AddNodeIfUnique(border.PointAtStart, ProximityTolerance);
                    for (int i = 0; i < border.SpanCount; i++)
                    {
                        Curve edge = border.Trim(border.SpanDomain(i));
                        // A span shorter than the weld distance is skipped without moving node0,
                        // so the next kept span starts from the same node.
                        if (edge.GetLength() < ProximityTolerance) { continue; }

                        Point3d p1 = edge.PointAtEnd;
                        GraphNode<Point3d> node1 = AddNodeIfUnique(p1, ProximityTolerance);

                        AddEdgeIfUnique(edge, node0, node1, out _);

                        node0 = node1;
                    }
                }
            }

            // Edges with keys below this count are the original borders; the merge loop later
            // skips them, so only edges introduced by the cutting can be removed there.
            int borderEdgeCount = EdgeCount;

            List<PlanarRegion> regions = new List<PlanarRegion>();
            // Each face is cut by every other face in turn, the pieces of one cut feeding the
            // next. With three faces, face 0 is cut by face 1 and those pieces by face 2, giving
            // n·(n−1) cutter passes in all.
            for (int i = 0; i < faces.Length; i++)
            {
                List<PlanarRegion> pieces = new List<PlanarRegion>() { faces[i] };

                for (int j = 0; j < faces.Length; j++)
                {
                    if (i == j) { continue; }
                    pieces = subDivide(pieces, faces[j], messages);
                }

                regions.AddRange(pieces);
            }


            

            // construct polygons from subdivided faces
            foreach (PlanarRegion region in regions)
            {
                List<GraphPath> brepBorders = new List<GraphPath>();
                foreach (Curve border in region.Loops)
                {
                    GraphNode<Point3d> node0 = AddNodeIfUnique(border.PointAtStart, ProximityTolerance);

                    GraphPath borderPath = new GraphPath();

                    bool first = true;

                    bool reversed = false;

                    for (int i = 0; i < border.SpanCount; i++)
                    {
                        Curve edge = border.Trim(border.SpanDomain(i));
                        if (edge.GetLength() < ProximityTolerance) { continue; }

                        Point3d p1 = edge.PointAtEnd;
                        GraphNode<Point3d> node1 = AddNodeIfUnique(p1, ProximityTolerance);

                        // AddEdgeIfUnique returns the existing edge, with existed set, when these
                        // two nodes are already joined.
                        GraphEdge<Curve> e = AddEdgeIfUnique(edge, node0, node1, out bool existed);

                        // Only the first edge decides orientation: if it already existed and its
                        // stored direction ends at a node other than node1, the whole path is
                        // reversed after the walk.
                        if (first && existed && e.Node2 != node1.Key) { reversed = true; }

                        borderPath.Add(e);

                        node0 = node1;

                        first = false;
                    }


                    // degenerate loop, or loop with less than four edges: only this loop is skipped
                    if (borderPath.Count < 4) { continue; }

                    // ensure orintation of border
                    if (reversed) { borderPath.Reverse(); }

                    brepBorders.Add(borderPath);
                }
                // A region whose loops were all skipped produces no polygon.
                if (brepBorders.Count > 0)
                { AddPolygon(new Polygon(region.Surface, region.Plane, brepBorders, region.UserData)); }
            }

            // create a list off free edges
            List<int> edgesToDelete = new List<int>();

            // T-junction repair. A node lying on an edge within tolerance but at neither end
            // splits that edge in every polygon containing both ends, and two shorter edges to the
            // ends are added. An edge found this way that belongs to no polygon is collected for
            // deletion.
            foreach (GraphNode<Point3d> n in Nodes)
            {
                // edges that contain node
                foreach (GraphEdge<Curve> ed in Edges.Where(e => e.Value.ClosestPoint(n.Value, out _, ProximityTolerance) && !e.Connects(n)).ToList())
                {
                    bool containsEdge = false;

                    foreach (Polygon poly in Polygons.Values)
                    {

                        // is the edge part one of the polygons?
                        if (poly.ContainsVert(ed.Node1) && poly.ContainsVert(ed.Node2))
                        {
                            containsEdge = true;

                            AddEdgeIfUnique(new LineCurve(n.Value, GetNodeByKey(ed.Node1).Value), n, GetNodeByKey(ed.Node1), out _);
                            AddEdgeIfUnique(new LineCurve(n.Value, GetNodeByKey(ed.Node2).Value), n, GetNodeByKey(ed.Node2), out _);

                            // add node to the polygon
                            if (poly.InsertNode(this, n, ed))
                            {
                                hasInvisibleEdge = true;
                            }

                        }
                    }

                    // The key is recorded once even if several nodes lie on the same free edge.
                    if (!containsEdge && !edgesToDelete.Contains(ed.Key))
                    { edgesToDelete.Add(ed.Key); }
                }
            }

            foreach (int edgeKey in edgesToDelete)
            { DeleteEdge(GetEdgeByKey(edgeKey)); }

            // delete edges which are not connected to a polygon

            // edges that have been removed from the polygons
            List<GraphEdge<Curve>> edgesToRetry = new List<GraphEdge<Curve>>();
            bool repeat = false;

            // Each pass tries to merge coplanar neighbours across cut edges, then removes nodes
            // where a polygon runs straight through. Edges whose merge failed are retried alone on
            // the next pass; when there are none, the pass checks every edge.
            do
            {
                edgesToDelete = new List<int>();

                GraphEdge<Curve>[] edgesToCheck;
                if (edgesToRetry.Count > 0)
                {
                    edgesToCheck = edgesToRetry.ToArray();
                    edgesToRetry.Clear();
                }
                else
                { edgesToCheck = EdgeArray; }

                foreach (GraphEdge<Curve> edge in edgesToCheck)
                {
                    // the edges that have been removed from polygons = these are either free edges (no polygon)  
                    // or these are interrier edges (two polygons) and could change into perimeter edges (one polygon)
                    // therefore we have to check the number of polygons later in the loop of these edges
                    // only the newly added lines must be checked
                    if (edge.Key < borderEdgeCount) { continue; }

                    Polygon[] polygons = Polygons.Values.ToArray().Where(p => p.ContainsEdge(edge.Key)).ToArray();



                    // no polygons sharing the edge: therfore we can remove it! 
                    if (polygons.Length == 0)
                    { DeleteEdge(edge); }

                    // two polygons
                    if (polygons.Length == 2)
                    {
                        // are polygons differant, but oreinted the same way?  
                        Plane check = polygons[0].BasePlane;
                        Vector3d norm = check.Normal;

                        // Only neighbours whose normals point the same way are merged. The limit
                        // of π plus the angle tolerance lets each joined corner be convex or
                        // straight but not reflex: 100° + 80° = 180° passes, while 120° + 90°
                        // fails.
                        if (norm.IsParallelTo(polygons[1].BasePlane.Normal, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) == 1)
                        {
                            if (MergePolygons(edge, polygons[0], polygons[1], Math.PI + RhinoDoc.ActiveDoc.ModelAngleToleranceRadians))
                            {
                                edgesToDelete.Add(edge.Key);
                            }
                            else
                            {
                                // add edge to edges after next round
                                edgesToRetry.Add(edge);
                            }
                        }
                    }
                }

                if (edgesToDelete.Count > 0)
                {
                    hasInvisibleEdge = true;

                    // we want to delete the edges later, to make sure that 
                    // polygons areconnected for the next pass 
                    foreach (int edgeIndex in edgesToDelete)
                    {
                        DeleteEdge(GetEdgeByKey(edgeIndex));
                    }
                }


                List<GraphNode<Point3d>> nodesRemove = new List<GraphNode<Point3d>>(); // nodes that have been removed from the polygons

                foreach (GraphNode<Point3d> node in Nodes)
                {
                    IEnumerable<GraphNode<Point3d>> neighbours = GetNeighbourNodes(node);

                    // A node with exactly two neighbours whose directions are parallel
                    // (IsParallelTo not 0, either sense) lies on a straight run or a fold-back.
                    // Each polygon is asked to drop it, and it leaves the graph only if some
                    // polygon did.
                    if (neighbours.Count() == 2)
                    {
                        GraphNode<Point3d>[] ns = neighbours.ToArray();

                        Vector3d a = ns[0].Value - node.Value;
                        Vector3d b = ns[1].Value - node.Value;

                        if (a.IsParallelTo(b, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) != 0)
                        {
                            bool nodeDeleted = false;
                            foreach (Polygon poly in Polygons.Values)
                            {
                                nodeDeleted = poly.DeleteNode(this, node, out GraphEdge<Curve> ee) || nodeDeleted;
                            }
                            if (nodeDeleted) { nodesRemove.Add(node); }
                        }
                    }

                }

                // Nodes are deleted after the scan so that Nodes is not changed while it is
                // enumerated.
                foreach (GraphNode<Point3d> node in nodesRemove)
                {
                    DeleteNode(node);
                }

                // Another pass runs only when some merges failed and some nodes were removed,
                // because removing a straight-through node changes the interior angles that
                // blocked those merges.
                repeat = edgesToRetry.Count > 0 && nodesRemove.Count > 0;

            } while (repeat);
        }



        /// <summary>
        /// Regions are taken from every brep, each carrying the user strings of its document
        /// object, then Construct welds, cuts and merges them.
        /// </summary>
        public PolygonMesh(List<GH_Brep> planarBreps, double planarityTolerance, double weldTolerance, Messenger messages)
        {
            PlanarityTolerance = planarityTolerance;
            ProximityTolerance = weldTolerance;
            Polygons = new Dictionary<int, Polygon>();

            // split billt planar polygons with eachotehr
            PlanarRegion[] faces = planarBreps.SelectMany(pb => PlanarRegion.GetRegions(pb.Value, GetUserData(pb), PlanarityTolerance, ProximityTolerance, "", 0)).ToArray();

            Construct(faces, messages);
        }

        /// <summary>
        /// Same as the brep constructor, but with regions the caller already made.
        /// </summary>
        public PolygonMesh(PlanarRegion[] regions, double planarityTolerance, double weldTolerance, Messenger messages)
        {
            PlanarityTolerance = planarityTolerance;
            ProximityTolerance = weldTolerance;
            Polygons = new Dictionary<int, Polygon>();
            Construct(regions, messages);
        }

        // filtered shallow copy
        public PolygonMesh(PolygonMesh polygonMesh, List<int> polygons, List<int> edges, List<int> nodes) : base(polygonMesh)
        {
            // A polygon is kept if its key is listed, it uses a listed edge, or it has a listed
            // vertex; the kept Polygon objects are the same instances as in the source.
            Polygons = new Dictionary<int, Polygon>();

            foreach (Polygon poly in polygonMesh.Polygons.Values)
            {
                if (
                    polygons.Contains(poly.Key) ||
                    edges.Any(e => poly.ContainsEdge(e)) ||
                    nodes.Any(n => poly.ContainsVert(n)))
                {
                    AddPolygon(poly);
                }
            }
            PlanarityTolerance = polygonMesh.PlanarityTolerance;
            ProximityTolerance = polygonMesh.ProximityTolerance;
            // Polygons may have been dropped while the graph came from the source, so visibility
            // must be checked against polygon membership instead of treating every edge as
            // visible.
            hasInvisibleEdge = true;
        }
        // shallow copy to get edge info
        public PolygonMesh(PolygonMesh polygonMesh, double angle, out List<int> edges) : base(polygonMesh)
        {
            // Receives the keys of diagonals added by Split; after merging, it keeps only those
            // still dividing two polygons.
            edges = new List<int>();
            Polygons = new Dictionary<int, Polygon>();

            List<Polygon> splitted = new List<Polygon>();
            PlanarityTolerance = polygonMesh.PlanarityTolerance;
            ProximityTolerance = polygonMesh.ProximityTolerance;
            NonPlanar = polygonMesh.NonPlanar;

            // Split always puts at least one polygon into newPolys, either the polygon itself or
            // its pieces, so newPolys[0] exists; any further pieces are added only after every
            // polygon has contributed its first.
            foreach (Polygon p in polygonMesh.Polygons.Values)
            {
                List<Polygon> newPolys = new List<Polygon>();
                Split(p, newPolys, angle, edges);
                AddPolygon(newPolys[0]);
                if (newPolys.Count > 1)
                { splitted.AddRange(newPolys.GetRange(1, (newPolys.Count - 1))); }
            }

            foreach (Polygon p in splitted) { AddPolygon(p); }


            List<int> edgeTodelete = new List<int>();

            // A diagonal is merged back only if exactly two polygons have it on their outer loop
            // and the combined corner angles at both ends stay below the same threshold Split
            // uses, so a merge cannot recreate a corner Split would cut.
            foreach (int edgeIndex in edges)
            {
                List<KeyValuePair<int, Polygon>> parts = Polygons.Where(p => p.Value.Loops[0].HasEdge(edgeIndex)).ToList();

                if (parts.Count == 2)
                {
                    Polygon p1 = parts[0].Value;
                    Polygon p2 = parts[1].Value;

                    GraphEdge<Curve> c = GetEdgeByKey(edgeIndex);

                    if (MergePolygons(c, p1, p2, angle))
                    {
                        edgeTodelete.Add(edgeIndex);
                    }
                }
            }

            // Diagonals that were merged back stay in the graph but belong to no polygon, so they
            // are reported as hidden, like the hidden edges copied from the source.
            hasInvisibleEdge = polygonMesh.hasInvisibleEdge || edgeTodelete.Count > 0;

            // Merged diagonals are removed from the output list, leaving only those still
            // separating two polygons.
            foreach (int edgeIndex in edgeTodelete)
            {
                edges.Remove(edgeIndex);
            }
        }

        /// <summary>
        /// Joins two polygons across a shared edge when, at both edge ends, their interior angles
        /// (taken on the outer loops around each polygon's own normal) sum to less than angle. The
        /// result keeps poly1's key and orientation, gains the holes of both and combines their
        /// user data. poly2 is removed, while the edge stays in the graph for the caller to delete.
        /// </summary>
        private bool MergePolygons(GraphEdge<Curve> edge, Polygon poly1, Polygon poly2, double angle)
        {
            int n1 = edge.Node1;
            int n2 = edge.Node2;

            // check interior angles
            double a1 = InteriorAngle(poly1.Loops[0], poly1.BasePlane.Normal, n1);
            double a2 = InteriorAngle(poly1.Loops[0], poly1.BasePlane.Normal, n2);

            double a3 = InteriorAngle(poly2.Loops[0], poly2.BasePlane.Normal, n1);
            double a4 = InteriorAngle(poly2.Loops[0], poly2.BasePlane.Normal, n2);

            if (a1 + a3 < angle && a2 + a4 < angle)
            {
                // If the outer loops do not merge into exactly one loop, nothing changes and false
                // is returned.
                List<GraphPath> mergedLoop = MergeLoops(new List<GraphPath>() { poly1.Loops[0], poly2.Loops[0] });

                if (mergedLoop.Count == 1)
                {
                    IEnumerable<GraphPath> rest = poly1.Loops.Skip(1).Concat(poly2.Loops.Skip(1)).ToList();

                    // NameValueCollection.Add appends instead of replacing, so a key with
                    // differing values keeps both: "x" from poly1 and "y" from poly2 read back as
                    // "x,y" through Get. Equal values are not repeated.
                    NameValueCollection userData = new NameValueCollection(poly1.UserData);
                    // append new userdata
                    foreach (string key in poly2.UserData.AllKeys)
                    {
                        string existing = userData.Get(key);
                        if (existing == null || existing.Length == 0)
                        {
                            userData.Add(key, poly2.UserData[key]);
                        }
                        else
                        {
                            if (existing != poly2.UserData[key])
                            { userData.Add(key, poly2.UserData[key]); }
                        }
                    }

                    // The polygon is rebuilt from graph loops, so its base plane is recomputed and
                    // may face the other way; Flip restores poly1's direction.
                    Polygon newPoly = new Polygon(this, Helpers.Concat(mergedLoop[0], rest), userData);

                    newPoly.Key = poly1.Key;

                    if (newPoly.BasePlane.Normal.IsParallelTo(poly1.BasePlane.Normal, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) != 1)
                    {
                        newPoly = newPoly.Flip();
                    }

                    Polygons[poly1.Key] = newPoly;
                    Polygons.Remove(poly2.Key);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A key of -1 means none is assigned yet, and the polygon gets one above the largest in
        /// use: keys {0, 3} give 4. A polygon with a key keeps it, and Dictionary.Add throws if
        /// that key is already present.
        /// </summary>
        public int AddPolygon(Polygon polygon)
        {
            if (polygon.Key == -1)
            {
                int key = Polygons.Count > 0 ? Polygons.Max(poly => poly.Key) + 1 : 0;
                polygon.Key = key;
            }

            Polygons.Add(polygon.Key, polygon);
            return polygon.Key;
        }

        /// <summary>
        /// Cuts every region by one cutter; a region the cutter returns no pieces for passes
        /// through unchanged.
        /// </summary>
        private List<PlanarRegion> subDivide(List<PlanarRegion> regions, PlanarRegion cutter, Messenger messages)
        {
            List<PlanarRegion> newFaces = new List<PlanarRegion>();

            foreach (PlanarRegion region in regions)
            {
                region.Split(cutter, out List<PlanarRegion> regs, PlanarityTolerance, ProximityTolerance, messages);

                if (regs.Count == 0)
                { newFaces.Add(region); }
                else
                { newFaces.AddRange(regs); }
            }

            return newFaces;
        }

        /// <summary>
        /// Linear search for a node within weldTolerance of the point; the first match is reused,
        /// so nearby points collapse onto one node. Each call scans all nodes.
        /// </summary>
        private GraphNode<Point3d> AddNodeIfUnique(Point3d point, double weldTolerance)
        {
            GraphNode<Point3d> existing = Nodes.FirstOrDefault(n => n.Value.EpsilonEquals(point, weldTolerance));

            if (existing == null)
            { return AddNode(point); }

            return existing;

        }

        /// <summary>
        /// Reports edges shared by polygons whose normals point opposite ways. The nested loops
        /// compare pairs in both orders and a polygon with itself, which gives 1 rather than -1 and
        /// so never flags; Distinct removes repeats.
        /// </summary>
        public IEnumerable<int> CheckBadEdges()
        {
            List<int> edgeTodelete = new List<int>();
            foreach (GraphEdge<Curve> edge in Edges)
            {
                Polygon[] polygons = GetPolygonsByEgde(edge.Key).ToArray();

                for (int i = 0; i < polygons.Length; i++)
                {
                    for (int j = 1; j < polygons.Length; j++)
                    {
                        Plane check = polygons[i].BasePlane;
                        Vector3d norm = check.Normal;

                        if (norm.IsParallelTo(polygons[j].BasePlane.Normal, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) == -1)
                        { edgeTodelete.Add(edge.Key); }
                    }
                }

            }

            return edgeTodelete.Distinct();
        }

        /// <summary>
        /// 1 means a border edge, 2 an edge between two polygons, 0 an edge used by none.
        /// </summary>
        public int PartCount(int edgeIndex)
        {
            return Polygons.Count(p => p.Value.ContainsEdge(edgeIndex));
        }


        public Polygon[] GetPolygonsByEgde(int edgeIndex)
        {
            return Polygons.Values.Where(p => p.ContainsEdge(edgeIndex)).ToArray();
        }


        /// <summary>
        /// Straight line between the edge curve's ends; any curvature of the edge is ignored.
        /// </summary>
        public Line EdgeLine(int edgeIndex)
        {
            Curve c = GetEdgeByKey(edgeIndex).Value;
            return new Line(c.PointAtStart, c.PointAtEnd);
        }

        /// <summary>
        /// Unweighted average of the base-plane normals of every polygon using the vertex: normals
        /// (0,0,1) and (1,0,0) give about (0.707,0,0.707). Returns Vector3d.Unset when no polygon
        /// uses the vertex.
        /// </summary>
        public Vector3d VertexNormal(int nodeKey)
        {
            IEnumerable<Polygon> polygons = Polygons.Values.Where(p => p != null && p.ContainsVert(nodeKey));

            if (!polygons.Any()) { return Vector3d.Unset; }

            Vector3d n = Vector3d.Zero;

            foreach (Polygon poly in polygons)
            {
                n += poly.BasePlane.Normal;
            }
            n.Unitize();
            return n;
        }

        /// <summary>
        /// Neighbours of a vertex in a path, wrapping at both ends. For a closed path, u treats the
        /// last key as a repeat of the first and skips it: for closed [a,b,c,a] at a, next is b and
        /// previous is c. Both stay -1 if the vertex is not in the path.
        /// </summary>
        private void GetAdjacentVertices(GraphPath path, int vertIndex, out int previous, out int next)
        {

            int p = path.FindIndex(i => i == vertIndex);
            next = -1;
            previous = -1;

            int u = path.IsClosed() ? 1 : 0;

            if (p > -1)
            {
                next = path[p < (path.Count - 1) ? p + 1 : u];
                previous = path[p > 0 ? p - 1 : (path.Count - 1 - u)];
            }
        }

        /// <summary>
        /// Vectors from the vertex to its previous and next neighbours in the path; returns false
        /// with Unset vectors when the vertex is not in the path.
        /// </summary>
        private bool GetVectors(GraphPath path, int vertIndex, out Vector3d previous, out Vector3d next)
        {
            GetAdjacentVertices(path, vertIndex, out int previousKey, out int nextKey);

            Point3d p = GetNodeByKey(vertIndex).Value;

            if (nextKey > -1 && previousKey > -1)
            {
                previous = GetNodeByKey(previousKey).Value - p;
                next = GetNodeByKey(nextKey).Value - p;
                return true;
            }

            previous = Vector3d.Unset;
            next = Vector3d.Unset;
            return false;
        }


        /// <summary>
        /// Angle at a vertex measured around the given normal from the next-neighbour direction to
        /// the previous one, in the range 0 to 2π, so corners above π are reflex for a loop running
        /// the expected way; 0 when the vertex is not in the path.
        /// </summary>
        private double InteriorAngle(GraphPath path, Vector3d vector, int vertIndex)
        {

            if (GetVectors(path, vertIndex, out Vector3d a, out Vector3d b))
            {
                return Vector3d.VectorAngle(b, a, vector);
            }

            return 0;

        }

        /// <summary>
        /// Shortens the segment by gap at each end, so (0,0,0)–(10,0,0) with gap 1 becomes
        /// (1,0,0)–(9,0,0) and tests on it ignore contact at the endpoints.
        /// </summary>
        private static Line CreateLineWithGap(Point3d point1, Point3d point2, double gap)
        {
            Vector3d vec = point2 - point1;
            vec.Unitize();
            return new Line(point1 + gap * vec, point2 - gap * vec);
        }

        /// <summary>
        /// Candidate partners for a diagonal from node. A candidate must be a path vertex other
        /// than node, not already joined to it, and its gapped line must have its midpoint inside
        /// the outer border, outside every hole, and cross no border curve. The result is a lazy
        /// query, so each enumeration repeats the intersection tests.
        /// </summary>
        private IEnumerable<GraphNode<Point3d>> ValidNodeToConnect(GraphPath path, Plane plane, Curve[] curves, GraphNode<Point3d> node)
        {

            IEnumerable<GraphNode<Point3d>> nodes = GetNodesByPath(path).Where(n =>
            {
                LineCurve lc = new LineCurve(CreateLineWithGap(node.Value, n.Value, 2 * ProximityTolerance));

                bool containsInside(Curve c)
                {
                    // A midpoint outside (or on) the outer border, the first curve, rejects the
                    // candidate, and so does one inside (or on) a hole loop.
                    if (c.Contains((lc.PointAtStart + lc.PointAtEnd) / 2, plane, ProximityTolerance) != (c == curves[0] ? PointContainment.Inside : PointContainment.Outside))
                    { return true; }

                    CurveIntersections intersections = Intersection.CurveCurve(c, lc, ProximityTolerance, ProximityTolerance);

                    if (intersections.Count == 0) { return false; }

                    // allow coincidence at start and end
                    return intersections.Any(r =>
                    {
                        bool atStart = r.PointB.EpsilonEquals(lc.PointAtStart, ProximityTolerance);
                        return !r.PointB.EpsilonEquals(lc.PointAtEnd, ProximityTolerance) && !atStart;
                    });

                }

                return n.Key != node.Key && !GetEdgesByNodes(node, n).Any() && !curves.Any(c => containsInside(c));

            });

            return nodes;
        }



        /// <summary>
        /// Scores each candidate by how evenly the diagonal splits the corner at each end.
        /// |a−b|/(a+b) is 0 when it bisects the corner and nears 1 as it hugs one side: a 120°
        /// corner split 60/60 scores 0, and split 100/20 scores about 0.67. The lowest sum wins;
        /// First throws on an empty list.
        /// </summary>
        private GraphNode<Point3d> BestNodeToConnect(GraphPath path, Vector3d normal, IEnumerable<GraphNode<Point3d>> testNodes, GraphNode<Point3d> node)
        {
            return testNodes.OrderBy(getAngle).First();

            double getAngle(GraphNode<Point3d> n)
            {
                GetVectors(path, n.Key, out Vector3d a, out Vector3d b);

                Vector3d toNode = node.Value - n.Value;

                double aRadians = Vector3d.VectorAngle(toNode, a, normal);
                double bRadians = Vector3d.VectorAngle(b, toNode, normal);

                double angle1 = Math.Abs(aRadians - bRadians) / (aRadians + bRadians);

                GetVectors(path, node.Key, out Vector3d c, out Vector3d d);

                // toNode now points from node toward the candidate, the diagonal's direction as
                // seen from node.
                toNode.Reverse();

                double cRadians = Vector3d.VectorAngle(toNode, c, normal);
                double dRadians = Vector3d.VectorAngle(d, toNode, normal);

                double angle2 = Math.Abs(cRadians - dRadians) / (cRadians + dRadians);

                return angle1 + angle2;
            }
        }

        /// <summary>
        /// Recursively cuts a polygon at the first vertex whose interior angle exceeds angle,
        /// joining it to the best valid vertex of the same loop and splitting both halves again.
        /// Only the first loop with such a vertex is handled per call. New diagonals go to edges,
        /// pieces go to output, and true means a cut happened.
        /// </summary>
        private bool Split(Polygon polygon, List<Polygon> output, double angle, List<int> edges)
        {
            Curve[] outerCurves = polygon.GetAllBorders(this);

            foreach (GraphPath path in polygon.Loops)
            {
                GraphNode<Point3d> node = GetNodesByPath(path).FirstOrDefault(n => InteriorAngle(path, polygon.BasePlane.Normal, n.Key) > angle);
                if (node == null) { continue; }

                IEnumerable<GraphNode<Point3d>> testNodes = ValidNodeToConnect(path, polygon.BasePlane, outerCurves, node);

                // Without a valid diagonal, the polygon is output whole and its other loops are
                // not tried.
                if (!testNodes.Any())
                {
                    output.Add(polygon);
                    return false;
                }
                GraphNode<Point3d> n2 = BestNodeToConnect(path, polygon.BasePlane.Normal, testNodes, node);

                GraphEdge<Curve> edge2 = GetEdgesByNodes(node, n2).FirstOrDefault();

                if (edge2 == null)
                {
                    edge2 = AddEdge(new LineCurve(node.Value, n2.Value), node, n2);
                    edges.Add(edge2.Key);
                }

                polygon.Split(this, edge2, out Polygon polygon1, out Polygon polygon2, PlanarityTolerance);

                Split(polygon1, output, angle, edges);
                Split(polygon2, output, angle, edges);

                return true;
            }

            output.Add(polygon);
            return false;
        }

        /// <summary>
        /// Set whenever some edge may belong to no polygon; while false, every edge counts as
        /// visible without searching the polygons.
        /// </summary>
        private bool hasInvisibleEdge;

        public bool IsEdgeVisible(int edgeIndex)
        {
            if (!hasInvisibleEdge) { return true; }

            return Polygons.Any(p => p.Value != null && p.Value.ContainsEdge(edgeIndex));
        }

        /// <summary>
        /// Indexed by edge key, so its length is the largest key plus one and the keys of deleted
        /// edges stay false; a bit is set only for an edge in no polygon.
        /// </summary>
        public BitArray GetHiddenEdges()
        {
            BitArray hiddenEdges = new BitArray(1 + Edges.Max(e => e.Key));
            if (!hasInvisibleEdge) { return hiddenEdges; }

            foreach (GraphEdge<Curve> e in Edges)
            {
                hiddenEdges[e.Key] = !IsEdgeVisible(e.Key);
            }
            return hiddenEdges;
        }

        /// <summary>
        /// Normals pointing the same way mean the orientations agree, and opposite normals mean
        /// they disagree. Otherwise each polygon's EdgeNormal at the shared edge is dotted with the
        /// other polygon's normal (Vector3d * Vector3d is a dot product). The orientations agree
        /// when both products have the same sign.
        /// </summary>
        public bool ArePolygonsOriented(int edgeIndex, Polygon poly1, Polygon poly2, double angleTolerance)
        {
            int u = poly1.BasePlane.Normal.IsParallelTo(poly2.BasePlane.Normal, angleTolerance);
            if (u == 1) { return true; }
            if (u == -1) { return false; }

            Vector3d n1 = poly1.EdgeNormal(this, edgeIndex);
            Vector3d n2 = poly2.EdgeNormal(this, edgeIndex);

            return n1 * poly2.BasePlane.Normal * (n2 * poly1.BasePlane.Normal) > 0;
        }

        /// <summary>
        /// True only for an edge shared by exactly two polygons whose normals are parallel in
        /// either sense within the tolerance; border edges and edges of three or more polygons give
        /// false.
        /// </summary>
        public bool IsEdgeFlat(int edgeIndex, double angleTolerance)
        {
            Polygon[] p = GetPolygonsByEgde(edgeIndex);

            if (p.Length != 2) { return false; }

            Plane check = p[0].BasePlane;
            Vector3d norm = check.Normal;
            if (norm.IsParallelTo(p[1].BasePlane.Normal, angleTolerance) == 0) { return false; }

            return true;
        }

        public override string ToString()
        {
            return $"Polygon-Surface with {Polygons.Count} planar polygons , {EdgeCount} edges and {NodeCount} vertices.";
        }

    }
}

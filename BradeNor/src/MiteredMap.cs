/*
 * Builds the node-and-edge graph for a mitered joint cross-section, one path per part, and the
 * node sequence along each path. Build sorts the paths by angle around the joint. SetEndPoints
 * then visits each neighbouring pair in a closed ring and puts a shared end node on the bisector
 * of their intersection. It also adds a second node further in along the same bisector. Inner
 * edges and links to isolated nodes are added next, and each path's shortest path is built and
 * trimmed. Coplanar neighbours are recorded in CoPlanarParts during the ring pass and get their
 * own nodes from TreatCoplanarParts afterwards. Two paths take a separate branch.
 */
using Rhino;
using Rhino.Geometry;
using System;
using System.Linq;
using GraphData;

namespace BradeNor
{
    class MiteredMap : CrossSectionMap
    {
        #region Properties
        public override JointBase JointBase => JointBase.Mitered;

        #endregion

        #region Fields

        /// <summary>
        /// Scales the second bisector node in SetEndPoints. That node sits at ip + 0.5 * _factor *
        /// bisector while the end node sits at ip + 0.5 * bisector. With a factor of 0.5 and a
        /// bisector of (2,0,0), the end node is at ip+(1,0,0) and the inner node at ip+(0.5,0,0).
        /// </summary>
        private readonly double _factor;

        #endregion

        #region Constructor
        public MiteredMap(Part[] parts, Joint joint, bool joinCoplanarParts, double gap, double factor)
            : base(parts, joint, joinCoplanarParts, gap,RhinoDoc.ActiveDoc.ModelAngleToleranceRadians)
        {
            CheckForInvalidCrossSection = true;
            _factor = factor;
        }
        #endregion

        #region Methods

        /// <summary>
        /// With two paths there is nothing to choose, so the result is empty. Otherwise config
        /// picks one subset of the path keys through Helpers.ElemenetAtWrap and Helpers.SubSetsOf.
        /// </summary>
        public override int[] GetConfiguration(int config)
        {
            if (NumPaths == 2)
                return new int[0];
            return Helpers.ElemenetAtWrap(Helpers.SubSetsOf((PathArray.Select(p => p.Key))), config)
                .ToArray();
        }

        public override void Build(ref Messenger messenger)
        {
            var paths = PathArray;
            //Rearrange paths by angular sorting
            Vector3d baseVector = (paths[0] as CrossSectionPath).Axis;
            // Each path is measured as a signed angle from path 0's axis in SortPlane. SortPaths
            // orders the paths by these angles, which makes consecutive paths angular neighbours;
            // the ring pass below depends on that.
            double[] angles = paths
                .Select(p => Helpers.SignedAngle(baseVector, (p as CrossSectionPath).Axis, SortPlane))
                .ToArray();
            SortPaths(angles);
            // For two paths that are not coplanar, one edge is centred on their intersection
            // point. It runs from ip + half the bisector to ip - half the bisector.
            if (NumPaths == 2)
            {
                CrossSectionPath p1 = paths[0] as CrossSectionPath;
                CrossSectionPath p2 = paths[1] as CrossSectionPath;
                if (!p1.IsCoplanarWith(p2))
                {
                    Point3d ip = CrossSectionPath.Intersect(p1, p2, out Vector3d v1, out Vector3d v2);
                    Point3d p = ip + 0.5 * (v1 + v2);
                    Point3d q = ip - 0.5 * (v1 + v2);
                    GraphNode<Point3d> np = AddNode(p);
                    GraphNode<Point3d> nq = AddNode(q);
                    GraphEdge<bool> e = AddEdge(true, np, nq);
                    // IsParallelTo returns 0 only when the vectors are neither parallel nor
                    // antiparallel. The edge is added only to a path whose axis it crosses, never
                    // to one it runs along.
                    if (p1.Axis.IsParallelTo(p - q, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) == 0)
                        p1.Add(e);
                    if (p2.Axis.IsParallelTo(p - q, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) == 0)
                        p2.Add(e);
                }
                else
                {
                    // For two coplanar paths no intersection is used. The pair is stored, and
                    // TreatCoplanarParts builds the nodes around the CPlane origin.
                    CoPlanarParts = new Tuple<CrossSectionPath, CrossSectionPath>(p1, p2);
                    TreatCoplanarParts();
                }
                return;
            }
            //traverse the paths and create node points and ednges.
            for (int k = 0; k < NumPaths - 1; k++)
                SetEndPoints(paths[k], paths[k + 1]);
            // This closes the ring with the last-to-first pair, so three paths give the pairs
            // (0,1), (1,2) and (2,0).
            SetEndPoints(paths[NumPaths - 1], paths[0]);
            if (CoPlanarParts != null)
                TreatCoplanarParts();

            // Each vertex is taken as the second node of an existing edge. For edges from
            // SetEndPoints, that is the node placed at the _factor offset.
            GraphNode <Point3d>[] vertices = EdgeArray
                .Select(e => GetNodesByEdge(e)[1]).ToArray();
            //It may be that the two paths around the vertex is co-linear in which case the above
            //vertices turn out to be empty. 
            if (vertices.Length == 0)
            {
                //In this case I take the mean of all distinct nodes and make it a node.
                GraphNode<Point3d>[] distinctNodes = PathArray.SelectMany(p => GetNodesByPath(p))
                    .GroupBy(n => n.Key).Select(g => g.FirstOrDefault()).ToArray();
                // Aggregate has no seed, so it needs at least one node. For example, nodes (0,0),
                // (2,0) and (1,3) sum to (3,3), and dividing by 3 puts the center at (1,1).
                Point3d total = distinctNodes.Select(n => n.Value)
                    .Aggregate((p1, p2) => p1 + p2);
                //add the node to corresponding position in pathCollection.
                GraphNode<Point3d> center = AddNode(total / (double)distinctNodes.Length);
                // Every distinct node gets an edge to the center, forming a star.
                foreach (GraphNode<Point3d> each in distinctNodes)
                    AddEdge(true, center, each);
            }
            else
            {
                //Vertices are already sorted as per the edgeArray.
                //This gets the array of nodes to create edges for dome erference.
                //sort nodes as per the angle.
                CrossSectionMap.SortNodes(vertices);
                // Consecutive vertices are chained without closing the loop, so n vertices give
                // n-1 edges.
                for (int k = 0; k < vertices.Length - 1; ++k)
                {
                    GraphNode<Point3d> first = vertices[k];
                    GraphNode<Point3d> second = vertices[k + 1];
                    AddEdge(true, first, second);
                }
                // An end node whose path key is not in Config got no extension edge in
                // SetEndPoints. Such nodes are linked to their nearest vertex so that a shortest
                // path can reach them.
                GraphNode<Point3d>[] isolatedNodes = GetIsolatedNodes();

                for (int i = 0; i < isolatedNodes.Length; ++i)
                {
                    GraphNode<Point3d> isolatedNode = isolatedNodes[i];
                    GraphNode<Point3d> nearestVertex = vertices
                        .OrderBy(n => n.Value.DistanceTo(isolatedNode.Value)).FirstOrDefault();
                    AddEdge(true, isolatedNode, nearestVertex);
                    
                }
            }
            foreach (var path in PathArray)
            {
                this.BuildShortestPath(path);
                // After the shortest path is built, a first segment that is parallel or
                // antiparallel to the path's axis is dropped by removing the first node. Both
                // checks need the path to hold at least two nodes.
                if ((path as CrossSectionPath).Axis.IsParallelTo(GetNodeByKey((path as CrossSectionPath)[0]).Value-
                    GetNodeByKey((path as CrossSectionPath)[1]).Value,RhinoDoc.ActiveDoc.ModelAngleToleranceRadians)!=0)
                    (path as CrossSectionPath).RemoveFirst();
                // The same test is applied to the last segment, which is removed from the end.
                if ((path as CrossSectionPath).Axis.IsParallelTo(base.GetNodeByKey((path as CrossSectionPath).Last).Value-
                    base.GetNodeByKey((path as CrossSectionPath)[(path as CrossSectionPath).Count-2]).Value, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) != 0)
                    (path as CrossSectionPath).RemoveLast();
            }
        }

        /// <summary>
        /// Adds one shared end node between two angular neighbours. A coplanar, oriented pair is
        /// only recorded, and a later pair overwrites an earlier one, so only the last stays. A
        /// coplanar pair that is not oriented throws.
        /// </summary>
        private void SetEndPoints(GraphPath previousPath, GraphPath nextPath)
        {
            CrossSectionPath previousCrossSection = previousPath as CrossSectionPath;
            CrossSectionPath nextCrossSection = nextPath as CrossSectionPath;
            bool isCoplanar = previousCrossSection.IsCoplanarWith(nextCrossSection);
            if (isCoplanar && previousCrossSection.IsOriented)
            {
                CoPlanarParts = new Tuple<CrossSectionPath, CrossSectionPath>(previousCrossSection, nextCrossSection);
                return;
            }
            else if (isCoplanar && !previousCrossSection.IsOriented)
                throw new EndoskeletonExceptions_InvalidJoint("", "Two faces around teh edge are co-planar but not oriented.", -1);
            Vector3d v1, v2;
            //Find the intersection point between the 2 path-curves.
            Point3d ip = CrossSectionPath.Intersect(previousCrossSection, nextCrossSection, out v1, out v2);
            // v1 + v2 is the bisector. It is reversed when the angle from the previous axis to the
            // next, measured in SortPlane, exceeds π.
            Vector3d bisector = v1 + v2;
            if (Vector3d.VectorAngle(previousCrossSection.Axis, nextCrossSection.Axis, SortPlane) > Math.PI)
                bisector = -bisector;
            //offset the intersection point by distancetobranch amount in the bisector direction.
            Point3d np1 = ip + 0.5 * bisector;
            var node1 = AddNode(np1);
            //This is done to extend the edge into the polygon so as to ensure it 
            //is fully inside the polygon for solid difference.
            ip += 0.5 * _factor * bisector;
            // This node is reused if one already exists at the point.
            var node2 = AddNodeIfUnique(ip);
            // The inner edge is added only for a previous path whose key is in Config. Otherwise
            // node1 is left without an edge until Build links it.
            if(Config.Contains(previousPath.Key))
                AddEdge(true, node1, node2);
            // The same node is added to both paths, so neighbouring paths share their end point.
            previousPath.Add(node1);
            nextPath.Add(node1);
        }

        /// <summary>
        /// Adds nodes for the coplanar pair recorded in CoPlanarParts, which must be set before
        /// this is called.
        /// </summary>
        internal void TreatCoplanarParts()
        {
            if (NumPaths == 2)
            {
                // If the two paths are coplanar we need two nodes at 
                //the center of the CPlanes
                CrossSectionPath path0 = CoPlanarParts.Item1;
                CrossSectionPath path1 = CoPlanarParts.Item2;
                //Add a node at the origin of the CPlane
                var center = AddNode(CrossSectionPlane.Origin);
                // Both coplanar nodes are projections of the CPlane origin onto each path's
                // BottomPlane. Each is joined to a center node placed at that origin.
                var node0 = AddNode(path0.BottomPlane.ClosestPoint(CrossSectionPlane.Origin));
                var node1 = AddNodeIfUnique(path1.BottomPlane.ClosestPoint(CrossSectionPlane.Origin));
                var edge1 = AddEdge(true, node0, center);
                path0.Add(edge1);
                // AddNodeIfUnique can return node0 itself when both projections coincide. In that
                // case the single edge is shared by both paths.
                if (node0.Key != node1.Key)
                {
                    var edge2 = AddEdge(true, node1, center);
                    path1.Add(edge2);
                }
                else
                    path1.Add(edge1);
            }
            else
            {
                CrossSectionPath path0 = CoPlanarParts.Item1;
                CrossSectionPath path1 = CoPlanarParts.Item2;

                // If a path's first node lies on its TopPlane within tolerance, the node appended
                // is the origin's projection on the BottomPlane. Otherwise it is the projection on
                // the TopPlane, so the new node is on the face opposite the start.
                if (Math.Abs(path0.TopPlane.DistanceTo(GetNodeByKey(path0[0]).Value))
                    < AbsoluteModelTolerance)
                {
                    var node1 = AddNodeIfUnique(path0.BottomPlane.ClosestPoint(CrossSectionPlane.Origin));
                    path0.Add(node1);
                }
                else
                {
                    var node1 = AddNodeIfUnique(path0.TopPlane.ClosestPoint(CrossSectionPlane.Origin));
                    path0.Add(node1);
                }

                if (Math.Abs(path1.TopPlane.DistanceTo(GetNodeByKey(path1[0]).Value))
                    < AbsoluteModelTolerance)
                {
                    var node2 = AddNodeIfUnique(path1.BottomPlane.ClosestPoint(CrossSectionPlane.Origin));
                    path1.Add(node2);
                }
                else
                {
                    var node2 = AddNodeIfUnique(path1.TopPlane.ClosestPoint(CrossSectionPlane.Origin));
                    path1.Add(node2);
                }
            }
        }
        #endregion
    }
}

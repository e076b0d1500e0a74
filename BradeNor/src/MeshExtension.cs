/*
 * Extension methods on Rhino meshes that answer topology questions, such as edge flatness,
 * boundary vertices, angles around vertices, petal edges and faces, and bisector directions, and
 * use them to rebuild ngon structure. Most queries take topology vertex and edge indexes, while
 * the ngon methods take mesh vertex indexes read from MeshNgon boundary lists. MergeFaces builds
 * on IsEdgeFlat and MergeNgons to grow ngons one edge at a time. Simplify chains TryWeld,
 * HealNakedEdges and planar ngon detection. When vertex removal is requested, it also rebuilds
 * each ngon through planar Breps, keeping only corner vertices found with ExtractNgon and the ngon
 * overload of GetVertexAngle.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BradeNor
{
    public static class MeshExtension
    {
        /// <summary>
        /// Check if a mesh edge is flat with a threshold angle
        /// </summary>
        /// <param name="_mesh"></param>
        /// <param name="_edgeIndex"></param>
        /// <returns></returns>
        public static bool IsEdgeFlat(this Rhino.Geometry.Mesh _mesh, int _edgeIndex, double threshold)
        {
            // Threshold is compared against VectorAngle, so it is in radians. An edge on the
            // boundary has fewer than two connected faces and is never flat. For an edge with more
            // than two faces, only the first two normals are compared. Example: two faces whose
            // normals differ by 0.01 rad count as flat with threshold 0.02.
            var faceIndexes = _mesh.TopologyEdges.GetConnectedFaces(_edgeIndex);

            if (faceIndexes.Length < 2) return false;

            var f1 = new Rhino.Geometry.Vector3d(_mesh.FaceNormals[faceIndexes[0]]);
            var f2 = new Rhino.Geometry.Vector3d(_mesh.FaceNormals[faceIndexes[1]]);

            return Rhino.Geometry.Vector3d.VectorAngle(f1, f2) <= threshold;
        }


        /// <summary>
        /// Check if a mesh vertex is a boundary vertex
        /// </summary>
        /// <param name="_mesh"></param>
        /// <param name="_vertIndex"></param>
        /// <returns></returns>
        public static bool IsBoundaryVertex(this Rhino.Geometry.Mesh _mesh, int _vertIndex)
        {
            // Around an interior manifold vertex, faces and edges alternate in a closed fan, so
            // their counts are equal. An open fan at the boundary has one face fewer than edges.
            // Example: a corner of a lone quad has 2 edges and 1 face, so it is a boundary vertex.
            return _mesh.TopologyVertices.ConnectedFaces(_vertIndex).Length ==
                _mesh.TopologyVertices.ConnectedEdgesCount(_vertIndex) - 1;
        }

        /// <summary>
        /// Compute the sum of angles around a vertex
        /// </summary>
        /// <param name="_mesh"></param>
        /// <param name="_vertIndex"></param>
        /// <returns></returns>
        public static double GetVertexAngle(this Rhino.Geometry.Mesh _mesh, int _vertIndex)
        {
            // The discarded SortEdges call orders the vertex's edges, so the neighbour list read
            // next runs around the vertex and consecutive entries are adjacent.
            _ = _mesh.TopologyVertices.SortEdges(_vertIndex);
            int[] connectedVertices = _mesh.TopologyVertices.ConnectedTopologyVertices(_vertIndex);
            int count = connectedVertices.Length;
            var vertPoint = (Rhino.Geometry.Point3d)_mesh.TopologyVertices[_vertIndex];
            double sum = 0;
            for (int i = 0; i < count; i++)
            {
                // j wraps to 0 on the last neighbour, so the pair (last, first) is also counted;
                // at a boundary vertex that pair spans the open side. Example: an interior vertex
                // on a flat grid with four neighbours at 90° gives 4 × π/2 = 2π.
                int j = i < (count - 1) ? i + 1 : 0;

                var v1 = (Rhino.Geometry.Point3d)_mesh.TopologyVertices[connectedVertices[i]] - vertPoint;
                var v2 = (Rhino.Geometry.Point3d)_mesh.TopologyVertices[connectedVertices[j]] - vertPoint;
                double ang = Rhino.Geometry.Vector3d.VectorAngle(v1, v2);

                sum += Math.Abs(ang);
            }

            return sum;
        }

        /// <summary>
        /// Compute the internal angle of face given Ngon and vertIndex
        /// </summary>
        /// <param name="_mesh"></param>
        /// <param name="ngon"></param>
        /// <param name="_vertIndex"></param>
        /// <returns></returns>
        public static double GetVertexAngle(this Rhino.Geometry.Mesh _mesh, Rhino.Geometry.MeshNgon ngon, uint _vertIndex)
        {
            // Works on the mesh vertex indexes of the ngon's boundary loop, so _vertIndex must be
            // a mesh vertex index, not a topology index. A vertex not on the loop yields 0.
            uint[] verts = ngon.BoundaryVertexIndexList();
            int currentIndex = Array.IndexOf(verts, _vertIndex);

            if (currentIndex == -1)
            {
                return 0;
            }

            // These are the previous and next boundary neighbours with wrap-around: for a 4-vertex
            // loop at position 0, vid0 is 3 and vid1 is 1.
            int vid1 = currentIndex == verts.Length - 1 ? 0 : currentIndex + 1;
            int vid0 = currentIndex == 0 ? verts.Length - 1 : currentIndex - 1;
            Rhino.Geometry.Point3f vertPt0 = _mesh.Vertices[(int)verts[vid0]];
            Rhino.Geometry.Point3f vertPt1 = _mesh.Vertices[(int)verts[vid1]];
            Rhino.Geometry.Point3f vertPt = _mesh.Vertices[(int)_vertIndex];
            Rhino.Geometry.Vector3f v1 = vertPt0 - vertPt;
            Rhino.Geometry.Vector3f v2 = vertPt1 - vertPt;
            // VectorAngle lies in [0, π], so a straight-through boundary vertex gives π and a
            // reflex corner is reported as 2π minus its true angle. Simplify uses the distance
            // from π to detect corners.
            return Math.Abs(Rhino.Geometry.Vector3d.VectorAngle(v2, v1));
        }

        /// <summary>
        /// Get the edges connected to a vertex, sorted around it.
        /// </summary>
        /// <param name="_mesh"></param>
        /// <param name="_vertIndex"></param>
        /// <returns></returns>
        public static int[] GetPetalEdges(this Rhino.Geometry.Mesh _mesh, int _vertIndex)
        {
            // Sorting reorders the vertex's edges in the topology, so ConnectedEdges then returns
            // them in cyclic order around the vertex.
            _ = _mesh.TopologyVertices.SortEdges(_vertIndex);
            return _mesh.TopologyVertices.ConnectedEdges(_vertIndex);
        }

        public static int GetFaceByEdges(this Rhino.Geometry.Mesh _mesh, int edge1, int edge2)
        {
            // A face bounded by both edges appears in both connected-face lists. The first shared
            // face in faces1 order is returned, and -1 means the edges share no face.
            var faces1 = _mesh.TopologyEdges.GetConnectedFaces(edge1);
            var faces2 = _mesh.TopologyEdges.GetConnectedFaces(edge2);

            var items = faces1.Intersect(faces2);

            if (items.Any())
            {
                return items.First();
            }

            return -1;
        }
        /// <summary>
        /// reture the direction of the edge from the vertex.
        /// </summary>
        /// <param name="_mesh"></param>
        /// <param name="_vertIndex"></param>
        /// <param name="_edgeIndex"></param>
        /// <returns></returns>
        [Obsolete("This method is deprectated, Use GetEdgeDirection( int _vertIndex, int _edgeIndex) instead")]
        public static Rhino.Geometry.Vector3d GetEdgeDirectionFromVertex(this Rhino.Geometry.Mesh _mesh, int _vertIndex, int _edgeIndex)
        {
            // Same logic as GetEdgeDirection(_vertIndex, _edgeIndex); both indexes are topology
            // indexes.
            var top = _mesh.TopologyEdges.GetTopologyVertices(_edgeIndex);
            if (top.I == _vertIndex)
            {
                var direction = _mesh.TopologyVertices[top.J] - _mesh.TopologyVertices[_vertIndex];
                direction.Unitize();
                return direction;
            }
            else if (top.J == _vertIndex)
            {
                var direction = _mesh.TopologyVertices[top.I] - _mesh.TopologyVertices[_vertIndex];
                direction.Unitize();
                return direction;
            }
            return Rhino.Geometry.Vector3d.Unset;
        }


        /// <summary>
        /// reture the direction of the edge from the vertex.
        /// </summary>
        /// <param name="_mesh"></param>
        /// <param name="_vertIndex"></param>
        /// <param name="_edgeIndex"></param>
        /// <returns></returns>
        public static Rhino.Geometry.Vector3d GetEdgeDirection(this Rhino.Geometry.Mesh _mesh, int _vertIndex, int _edgeIndex)
        {
            // Picks the end of the edge opposite _vertIndex and returns the unit vector toward it.
            // Vector3d.Unset means _vertIndex is not an endpoint. Example: edge (I=2, J=7) with
            // _vertIndex 7 gives the unit vector from vertex 7 to vertex 2.
            var top = _mesh.TopologyEdges.GetTopologyVertices(_edgeIndex);
            if (top.I == _vertIndex)
            {
                var direction = _mesh.TopologyVertices[top.J] - _mesh.TopologyVertices[_vertIndex];
                direction.Unitize();
                return direction;
            }
            else if (top.J == _vertIndex)
            {
                var direction = _mesh.TopologyVertices[top.I] - _mesh.TopologyVertices[_vertIndex];
                direction.Unitize();
                return direction;
            }
            return Rhino.Geometry.Vector3d.Unset;
        }
        /// <summary>
        /// return the direction of the edge from its start vertex to its end vertex.
        /// </summary>
        /// <param name="_mesh"></param>
        /// <param name="_edgeIndex"></param>
        /// <returns></returns>
        public static Rhino.Geometry.Vector3d GetEdgeDirection(this Rhino.Geometry.Mesh _mesh,  int _edgeIndex)
        {
            var top = _mesh.TopologyEdges.GetTopologyVertices(_edgeIndex);

            var direction = _mesh.TopologyVertices[top.J] - _mesh.TopologyVertices[top.I];
            direction.Unitize();
            return direction;
        }

        public static Rhino.Geometry.Vector3d GetFaceBisectorAtVertex(this Rhino.Geometry.Mesh _mesh, int _faceIndex, int _vertIndex)
        {
            // The face's two edges that meet at the vertex are the ones found in both the petal
            // edges and the face's edges. The face must touch the vertex, or reading edges[1]
            // fails. Adding the two unit directions gives the corner bisector: (1,0,0) and (0,1,0)
            // sum to (1,1,0), which unitizes to about (0.707, 0.707, 0).
            var petals = GetPetalEdges(_mesh, _vertIndex);
            var faceEdges = _mesh.TopologyEdges.GetEdgesForFace(_faceIndex);
            var edges = petals.Intersect(faceEdges).ToList();

            var v1 = GetEdgeDirection(_mesh, _vertIndex, edges[0]);
            var v2 = GetEdgeDirection(_mesh, _vertIndex, edges[1]);
            var b = v1 + v2;
            b.Unitize();
            return b;
        }

        public static Rhino.Geometry.Vector3d GetEdgesBisector(this Rhino.Geometry.Mesh _mesh,  int _edge1, int _edge2)
        {
            var e1 = _mesh.TopologyEdges.GetTopologyVertices(_edge1);
            var e2 = _mesh.TopologyEdges.GetTopologyVertices(_edge2);
            int vertIndex = -1;

            // The shared endpoint is found by comparing both ends of each edge. Edges with no
            // common vertex return Vector3d.Unset; otherwise the bisector is the unitized sum of
            // the two edge directions from that vertex.
            if (e1.I == e2.I || e1.I == e2.J) { vertIndex  = e1.I; }
            else if (e1.J == e2.I || e1.J == e2.J) { vertIndex = e1.J; }
            else return Rhino.Geometry.Vector3d.Unset;

            var v1 = GetEdgeDirection(_mesh, vertIndex, _edge1);
            var v2 = GetEdgeDirection(_mesh, vertIndex, _edge2);
            var b = v1 + v2;
            b.Unitize();
            return b;
        }



        /// <summary>
        /// Get the normal direction of a mesh edge
        /// </summary>
        /// <param name="mesh"></param>
        /// <param name="edgeIndex"></param>
        /// <returns></returns>
        public static Rhino.Geometry.Plane GetEdgeBisector(this Rhino.Geometry.Mesh mesh, int edgeIndex)
        {
            // faces[0] is read before the count check, so the edge needs at least one connected
            // face and face normals must be present.
            var faces = mesh.TopologyEdges.GetConnectedFaces(edgeIndex);
            var line = mesh.TopologyEdges.EdgeLine(edgeIndex);
            var edgeDirection = line.Direction;
            var n1 = (Rhino.Geometry.Vector3d)mesh.FaceNormals[faces[0]];

            // On a boundary edge, the plane is spanned by the edge direction and the single face
            // normal.
            if (faces.Length == 1)
            {
                return new Rhino.Geometry.Plane(line.From, edgeDirection, n1);
            }

            var n2 = (Rhino.Geometry.Vector3d)mesh.FaceNormals[faces[1]];

            // For an interior edge, the second axis is the sum of the two normals, which points
            // between the faces. When the normals cancel, the plane falls back to one whose normal
            // is n1.
            var b = n1 + n2;

            if (b.IsZero)
            {
                return new Rhino.Geometry.Plane(line.From, n1);
            }

            return new Rhino.Geometry.Plane(line.From, edgeDirection, b);
        }


        /// <summary>
        /// Corner faces share at least one vertex with the face but no edge. Each vertex's fan is
        /// scanned, the face itself removed, duplicates skipped, and any face with an edge in
        /// common discarded. In a regular quad grid, an interior quad gets its four diagonal
        /// neighbours.
        /// </summary>
        public static List<int> GetCornerFaces(this Rhino.Geometry.Mesh _mesh, int _faceIndex)
        {
            List<int> cornerFaces = new List<int>();
            var faceEdges = _mesh.TopologyEdges.GetEdgesForFace(_faceIndex);

            var faceVertices = _mesh.TopologyVertices.IndicesFromFace(_faceIndex);
            for (int i = 0; i < faceVertices.Length; i++)
            {
                var faces = _mesh.TopologyVertices.ConnectedFaces(faceVertices[i]).ToList();
                faces.Remove(_faceIndex);
                for (int j = 0; j < faces.Count; j++)
                {
                    if (!cornerFaces.Contains(faces[j]))
                    {
                        var edges = _mesh.TopologyEdges.GetEdgesForFace(faces[j]);
                        if (!faceEdges.Intersect(edges).Any())
                        {
                            cornerFaces.Add(faces[j]);
                        }
                    }
                }
            }
            return cornerFaces;
        }
        public static List<int> GetPetalFaces(this Rhino.Geometry.Mesh _mesh, int vertIndex)
        {
            // ConnectedEdges is not sorted here, so the walk assumes the vertex's edges are
            // already in cyclic order, for instance after GetPetalEdges. The result has one entry
            // per edge.
            int[] edgeIndexes = _mesh.TopologyVertices.ConnectedEdges(vertIndex);
            int count = edgeIndexes.Length;

            List<int> petalFaces = new List<int>();

            // The walk starts from the first face of the first edge and, at each following edge,
            // steps to the face on its other side.
            int[] faceIndexes = _mesh.TopologyEdges.GetConnectedFaces(edgeIndexes[0]);
            petalFaces.Add(faceIndexes[0]);
            int current = faceIndexes[0];

            for (int i = 1; i < count; i++)
            {
                int edge = edgeIndexes[i];
                faceIndexes = _mesh.TopologyEdges.GetConnectedFaces(edge);
                // A boundary edge with one face either re-enters the fan (current is -1 or a
                // different face) or leaves it, which is recorded as -1. Example for a boundary
                // vertex with edges e0 (face A only), e1 (A and B) and e2 (B only): start at A, e1
                // gives B, and e2 matches current B, so -1 is added, giving [A, B, -1].
                if (faceIndexes.Length == 1)
                {
                    if (current == -1) { current = faceIndexes[0]; }
                    else if (current != faceIndexes[0]) { current = faceIndexes[0]; }
                    else { current = -1; }


                }
                else
                {
                    if (current == faceIndexes[0]) { current = faceIndexes[1]; }
                    else { current = faceIndexes[0]; }


                }
                petalFaces.Add(current);
            }
            return petalFaces;
        }

        public static double SumOfInternalAngles(this Rhino.Geometry.Mesh _mesh, Rhino.Geometry.MeshNgon _ngon)
        {
            // Boundary vertices are read by mesh vertex index, and the sum is delegated to the
            // internal overload through a position lookup.
            var verts = _ngon.BoundaryVertexIndexList();
            var vertCount = verts.Length;
            var normal = _mesh.FaceNormals[(int)_ngon.FaceIndexList()[0]];

            return SumOfInternalAngles(
                                vertexLocation: i => new Rhino.Geometry.Vector3d(_mesh.Vertices[(int)verts[i]]),
                                vertCount: vertCount,
                                normal: normal);

        }

        /// <summary>
        /// For each of the vertCount boundary vertices, sums the angle between the vectors to its
        /// previous and next neighbours. Vertex 0 is handled first with neighbour vertCount-1. The
        /// loop covers vertices 1 to vertCount-2, reusing the previous edge vector negated, and the
        /// tail handles the last vertex, wrapping to 0. A square gives 4 × π/2 = 2π, matching
        /// (n−2)π. Because each angle is at most π, a reflex corner counts as its complement: an
        /// L-shaped hexagon with five 90° corners and one 270° corner sums to 540° rather than
        /// 720°.
        /// </summary>
        internal static double SumOfInternalAngles(Func<int, Rhino.Geometry.Vector3d> vertexLocation, int vertCount, Rhino.Geometry.Vector3d normal)
        {
            var v0 = vertexLocation(vertCount - 1);
            var v1 = vertexLocation(0);
            var v2 = vertexLocation(1);
            var v0v1 = v0 - v1;
            var v1v2 = v2 - v1;

            double sum = Rhino.Geometry.Vector3d.VectorAngle(v1v2, v0v1);
            for (int i = 1; i < vertCount - 1; i++)
            {
                v1 = v2;
                v0v1 = -v1v2;
                v2 = vertexLocation(i + 1);
                v1v2 = v2 - v1;
                sum += Rhino.Geometry.Vector3d.VectorAngle(v1v2, v0v1);
            }

            v0v1 = -v1v2;
            v1 = v2;
            v2 = vertexLocation(0);
            v1v2 = v2 - v1;
            sum += Rhino.Geometry.Vector3d.VectorAngle(v1v2, v0v1);

            return sum;
        }

        /// <summary>
        /// Generate polyline from ngon of mesh.
        /// </summary>
        /// <param name="_mesh"></param>
        /// <param name="ngon"></param>
        /// <returns></returns>
        public static Rhino.Geometry.Polyline NgonBoundary(this Rhino.Geometry.Mesh _mesh, Rhino.Geometry.MeshNgon ngon)
        {
            // The first point is appended again so the polyline is closed.
            var pts = ngon.BoundaryVertexIndexList().Select(i => (Rhino.Geometry.Point3d)_mesh.Vertices[(int)i]).ToList();
            pts.Add(pts[0]);
            return new Rhino.Geometry.Polyline(pts);
        }
        /// <summary>
        /// Merge two MeshNgons into one. MesNgons must be connected.
        /// </summary>
        /// <param name="_mesh"></param>
        /// <param name="_ngon1"></param>
        /// <param name="_ngon2"></param>
        /// <returns></returns>
        public static Rhino.Geometry.MeshNgon MergeNgons(this Rhino.Geometry.Mesh _mesh, Rhino.Geometry.MeshNgon _ngon1, Rhino.Geometry.MeshNgon _ngon2)
        {
            // The ngons must share at least two boundary vertex indexes, compared as mesh vertex
            // indexes, so duplicated unwelded vertices do not count as shared. Otherwise null is
            // returned.
            var boundary1 = _ngon1.BoundaryVertexIndexList();
            var boundary2 = _ngon2.BoundaryVertexIndexList();

            var intersection = boundary1.Intersect(boundary2).ToList();

            // A shared run of k vertices keeps its two ends once and drops its k−2 inner vertices
            // from both loops, so 2(k−1) are removed. Example: two quads sharing one edge (k = 2)
            // give 4 + 4 − 2 = 6 vertices.
            int finalVNum = boundary1.Length + boundary2.Length - (2 * (intersection.Count - 1));

            if (intersection.Count < 2)
            {
                return null;
            }

            int boundaryIndex = 0;
            // The walk must start on a vertex not on the seam; boundary1 needs at least one such
            // vertex, or the index runs past its end.
            while (intersection.Contains(boundary1[boundaryIndex]))
            {
                boundaryIndex++;
            }

            var vertList = new List<int>();
            int addedVert = 0;
            var b1 = boundary1;
            var b2 = boundary2;

            // Walks the current loop and jumps to the other loop at each vertex found on both, so
            // the outline goes around the seam. The loop ends only once finalVNum distinct
            // vertices are collected. Trace for quads [0,1,4,3] and [1,2,5,4]: 0, 1 (switch), 2,
            // 5, 4 (switch), 3, giving [0,1,2,5,4,3].
            while (addedVert < finalVNum)
            {

                uint vid = b1[boundaryIndex];

                if (!vertList.Contains((int)vid))
                {
                    vertList.Add((int)vid);
                    addedVert++;
                }

                int otherIndex = Array.IndexOf(b2, vid);

                if (otherIndex >= 0)
                {
                    var temp = b1;
                    b1 = b2;
                    b2 = temp;
                    boundaryIndex = otherIndex;
                }

                boundaryIndex++;

                if (boundaryIndex == b1.Length)
                {
                    boundaryIndex = 0;
                }
            }



            var faces1 = _ngon1.FaceIndexList().Select(f => (int)f);
            var faces2 = _ngon2.FaceIndexList().Select(f => (int)f);

            // The merged ngon owns the faces of both inputs.
            var faces = faces1.Concat(faces2).ToList();


            return Rhino.Geometry.MeshNgon.Create(vertList, faces);
        }


        public static void MergeFaces(this Rhino.Geometry.Mesh _mesh, int _edgeIndex, double threshold, Rhino.FileIO.TextLog log)
        {
            //check if the connected faces are not boundary edges
            if (_mesh.IsEdgeFlat(_edgeIndex, threshold))
            {
                // Only a flat edge reaches here, and IsEdgeFlat is false for edges with fewer than
                // two faces, so faceIndexes[1] exists.
                int[] faceIndexes = _mesh.TopologyEdges.GetConnectedFaces(_edgeIndex);
                var f1 = _mesh.Faces[faceIndexes[0]];
                var f2 = _mesh.Faces[faceIndexes[1]];

                Rhino.Geometry.MeshNgon ngon1 = null;
                Rhino.Geometry.MeshNgon ngon2 = null;
                bool isNgon1 = false;
                bool isNgon2 = false;

                // Each side becomes either the ngon already holding the face, flagged for later
                // removal, or a temporary single-face ngon built from the face's mesh vertex
                // indexes. This lets MergeNgons treat both cases alike.
                var n1Index = _mesh.Ngons.NgonIndexFromFaceIndex(faceIndexes[0]);

                if (n1Index >= 0)
                {
                    ngon1 = _mesh.Ngons[n1Index];
                    isNgon1 = true;
                }
                else
                {
                    ngon1 = Rhino.Geometry.MeshNgon.Create(f1.IsQuad ? new List<int> { f1.A, f1.B, f1.C, f1.D } : new List<int> { f1.A, f1.B, f1.C }, new List<int> { faceIndexes[0] });
                }

                var n2Index = _mesh.Ngons.NgonIndexFromFaceIndex(faceIndexes[1]);

                if (n2Index >= 0)
                {
                    ngon2 = _mesh.Ngons[n2Index];
                    isNgon2 = true;
                }
                else
                {
                    ngon2 = Rhino.Geometry.MeshNgon.Create(f2.IsQuad ? new List<int> { f2.A, f2.B, f2.C, f2.D } : new List<int> { f2.A, f2.B, f2.C }, new List<int> { faceIndexes[1] });
                }

                // Both faces already belong to one ngon, so there is nothing to merge.
                if (n1Index == n2Index && n1Index != -1)
                {
                    return;
                }

                //check if the intersection of the edges of the ngons are empty
                var ngon1Edges = ngon1.FaceIndexList().SelectMany(f => _mesh.TopologyEdges.GetEdgesForFace((int)f));
                var ngon2Edges = ngon2.FaceIndexList().SelectMany(f => _mesh.TopologyEdges.GetEdgesForFace((int)f));

                // Edges common to both ngons besides _edgeIndex are the rest of their seam. Any
                // non-flat one cancels the merge, so a crease is never absorbed into an ngon.
                var sharedEdges = ngon1Edges.Intersect(ngon2Edges).Except(new List<int>() { _edgeIndex }).ToList();

                if (sharedEdges.Count > 0)
                {
                    foreach (var edge in sharedEdges)
                    {
                        if (!_mesh.IsEdgeFlat(edge, threshold))
                        {
                            return;
                        }
                    }
                }

                // When the merge returns null, the old ngons stay as they are.
                var newNgon = _mesh.MergeNgons(ngon1, ngon2);

                if (newNgon == null)
                {
                    return;
                }

                //remove ngons and add the merged one.
                if (isNgon1)
                {
                    _mesh.Ngons.RemoveAt(n1Index);
                }

                if (isNgon2)
                {
                    // Removing n1Index first shifts the later indexes down by one.
                    _mesh.Ngons.RemoveAt(isNgon1 && n1Index < n2Index ? n2Index - 1 : n2Index);
                }

                // The merged ngon is appended after the removals, and its validity report is
                // written to log.
                var index = _mesh.Ngons.AddNgon(newNgon);
                _mesh.Ngons.IsValid(index, log);
            }
        }


        /// <summary>
        /// Extract a mesh from the ngon.
        /// </summary>
        /// <param name="_mesh"></param>
        /// <param name="ngon"></param>
        /// <returns></returns>
        public static Rhino.Geometry.Mesh ExtractNgon(this Rhino.Geometry.Mesh _mesh, Rhino.Geometry.MeshNgon ngon)
        {
            // The whole mesh is copied so the source faces' vertex indexes stay valid. Only the
            // ngon's faces are then re-added and unused vertices culled, which renumbers vertices,
            // so indexes in the result do not match the source.
            Rhino.Geometry.Mesh newmesh = new Rhino.Geometry.Mesh();
            newmesh.CopyFrom(_mesh);
            newmesh.Faces.Clear();
            newmesh.Faces.AddFaces(ngon.FaceIndexList().Select(i => _mesh.Faces[(int)i]));
            newmesh.Vertices.CullUnused();

            return newmesh;
        }


        public static Rhino.Geometry.Mesh TryWeld(this Rhino.Geometry.Mesh mesh, double tolerance)
        {
            // Maps each topology vertex index to its index in the welded vertex list.
            Dictionary<int, int> OldToNew = new Dictionary<int, int>();

            // Resolves a mesh vertex to its topology vertex and then to the welded index, so
            // duplicates already merged by topology collapse too.
            Func<int, int> getIndex = i => {
                int v = mesh.TopologyVertices.TopologyVertexIndex(i);
                if (OldToNew.ContainsKey(v))
                {
                    return OldToNew[v];
                }
                else
                {
                    return v;
                }
            };

            var Weldedmesh = new Rhino.Geometry.Mesh();
            var verts = mesh.Vertices.ToPoint3dArray();
            var topVerts = new List<Rhino.Geometry.Point3d>();
            int newIndex = 0;
            for (int i = 0; i < mesh.TopologyVertices.Count; i++)
            {
                Rhino.Geometry.Point3d vert = mesh.TopologyVertices[i];
                // EpsilonEquals compares coordinates one by one, so points merge when every
                // coordinate differs by at most tolerance. The first point of a cluster is kept,
                // and later ones map to it. Example: with tolerance 0.001, topology vertices at x
                // = 0 and x = 0.0005 (same y and z) both map to new index 0. The search is linear,
                // so this pass is quadratic in vertex count.
                int index = topVerts.FindIndex((Rhino.Geometry.Point3d p) => p.EpsilonEquals(vert, tolerance));
                if (index == -1)
                {
                    topVerts.Add(vert);
                    OldToNew.Add(i, newIndex);
                    newIndex++;
                }
                else
                {
                    OldToNew.Add(i, index);
                }
            }

            Weldedmesh.Vertices.AddVertices(topVerts);
            // Faces keep their count, order and quad or triangle shape; only their vertex indexes
            // change.
            Weldedmesh.Faces.Capacity = mesh.Faces.Count;
            foreach (Rhino.Geometry.MeshFace face in mesh.Faces)
            {
                if (face.IsQuad)
                {
                    var mf = new Rhino.Geometry.MeshFace(getIndex(face.A), getIndex(face.B), getIndex(face.C), getIndex(face.D));
                    Weldedmesh.Faces.AddFace(mf);
                }
                else
                {
                    var mf = new Rhino.Geometry.MeshFace(getIndex(face.A), getIndex(face.B), getIndex(face.C));
                    Weldedmesh.Faces.AddFace(mf);
                }
            }


            // Culling drops welded vertices that no face uses, and vertex normals are then
            // recomputed for the new vertex list.
            Weldedmesh.Vertices.CullUnused();
            Weldedmesh.Normals.ComputeNormals();

            return Weldedmesh;
        }

        /// <summary>
        /// Simplify a mesh by converting Triangle and quad meshes into equilant Ngon Meshes and attempt to merge planar coplanar polygons.
        /// This is attempted despite any non planar or concave vertices in the mesh. This returns a triangulated mesh as the output.
        /// Note That This operation might fail for Complex Ngons.
        /// </summary>
        /// <param name="_mesh"></param>
        /// <param name="removeVertices"></param>
        /// <param name="mergeCoplanar"></param>
        /// <param name="distanceTolerance"></param>
        /// <param name="planarityTolerance"></param>
        /// <param name="angleTolerance"></param>
        public static Rhino.Geometry.Mesh Simplify(this Rhino.Geometry.Mesh _mesh, bool weldvertices, bool removeVertices, bool mergeCoplanar, bool closeHoles, double distanceTolerance, double planarityTolerance, double angleTolerance, double closeHolesTolerance)
        {
            // The working mesh is always a new mesh, either welded or copied, so the later steps
            // leave _mesh unchanged.
            Rhino.Geometry.Mesh mod;

            if (weldvertices)
            {
                mod = _mesh.TryWeld(distanceTolerance);
            }
            else
            {
                mod = new Rhino.Geometry.Mesh();
                mod.CopyFrom(_mesh);
            }



            if (closeHoles)
            {
                mod.HealNakedEdges(closeHolesTolerance);
            }


            // Existing ngons are dropped and rebuilt from planar face groups, so later steps see
            // only planarity-based ngons.
            if (mergeCoplanar)
            {
                mod.Ngons.Clear();
                mod.Ngons.AddPlanarNgons(planarityTolerance);
            }


            if (removeVertices)
            {
                // vertPoly is filled with each ngon's boundary vertex indexes, and its GetCount
                // later decides which vertices stay as corners.
                var vertPoly = new Topological_Element<uint, Rhino.Geometry.MeshNgon>();

                // The enumerable covers the mesh's ngons together with faces not in any ngon, and
                // it is walked twice: once to fill vertPoly and once to rebuild.
                var ngons = mod.GetNgonAndFacesEnumerable();

               

                var nMesh = new Rhino.Geometry.Mesh();

                foreach (var ngon in ngons)
                {
                    var vertIndexes = ngon.BoundaryVertexIndexList();
                    vertPoly.AddRange(vertIndexes, ngon);
                }

                // SimplePlanes asks for planar faces to be meshed with as few triangles as
                // possible. Curvature is off, and the grid and edge-length settings are zeroed.
                var mp = new Rhino.Geometry.MeshingParameters();
                mp.ComputeCurvature = false;
                mp.SimplePlanes = true;
                mp.GridAmplification = 0;
                mp.GridAngle = 0;
                mp.GridAspectRatio = 0;
                mp.GridMaxCount = 0;
                mp.GridMinCount = 0;
                mp.MaximumEdgeLength = 0;
                mp.MinimumEdgeLength = 0;


                foreach (var ngon in ngons)
                {
                    // A boundary vertex is kept as a corner when vertPoly's count for it exceeds
                    // 2, or when its angle in this ngon departs from a straight π by more than
                    // angleTolerance. Example: a vertex midway along a straight side at π − 0.001,
                    // with angleTolerance 0.01, is dropped unless its count exceeds 2.
                    var cornerVertices = ngon.BoundaryVertexIndexList().Where(i => vertPoly.GetCount(i) > 2 || Math.Abs(mod.GetVertexAngle(ngon, i) - Math.PI) > angleTolerance).ToList();

                    var ngonMesh = mod.ExtractNgon(ngon);

                    // A single face needs no simplification and is appended as extracted.
                    if (ngonMesh.Faces.Count == 1)
                    {
                        nMesh.Append(ngonMesh);
                    }
                    else
                    {
                        // boundary[0] is taken as the outer loop and replaced by the polyline
                        // through the corner vertices only. The remaining naked loops only have
                        // their colinear segments merged.
                        var boundary = ngonMesh.GetNakedEdges();
                        var bc = boundary.Length;

                        var surfaceBoundary = new Rhino.Geometry.Polyline(cornerVertices.Select(i => new Rhino.Geometry.Point3d(mod.Vertices[(int)i])));

                        // The corner polyline is closed by repeating its first point if needed.
                        if (!surfaceBoundary.IsClosed)
                        {
                            surfaceBoundary.Add(surfaceBoundary.First);
                        }

                        boundary[0] = surfaceBoundary;

                        for (int i = 1; i < bc; i++)
                        {
                            boundary[i].MergeColinearSegments(angleTolerance, true);
                        }


                        // The loops must yield exactly one planar Brep; otherwise InvalidGeometry
                        // is called with the step name before breps[0] is read.
                        var breps = Rhino.Geometry.Brep.CreatePlanarBreps(boundary.Select(i => i.ToPolylineCurve()), planarityTolerance);

                        if(breps == null || breps.Length != 1 )
                        {
                            EndoskeletonExceptions.InvalidGeometry("Simplified Mesh->CreateInstance planar Breps.", "Unable to create planar brep.");
                        }

                        var brep = breps[0];
                        brep.CullUnusedVertices();

                        // The Brep is meshed with the parameters set above and must give exactly
                        // one mesh.
                        var meshfromBreps = Rhino.Geometry.Mesh.CreateFromBrep(brep, mp);

                        if(meshfromBreps==null || meshfromBreps.Length != 1)
                        {
                            EndoskeletonExceptions.InvalidGeometry("Simplified Mesh->CreateInstance mesh from brep.", "Unable to convert Brep to Mesh");
                        }

                        nMesh.Append(meshfromBreps[0]); 
                    }
                }

                // After every ngon is rebuilt, the combined mesh is healed, welded and regrouped
                // with the same flags and tolerances as the first pass.
                if (closeHoles)
                {
                    nMesh.HealNakedEdges(closeHolesTolerance);
                }

                if (weldvertices)
                {
                    // Weld with π as the angle tolerance merges coincident vertices whatever their
                    // normals. TryWeld then merges near-coincident ones within distanceTolerance,
                    // and UnifyNormals makes face orientation consistent.
                    nMesh.Weld(Math.PI);
                    nMesh = nMesh.TryWeld(distanceTolerance);
                    nMesh.UnifyNormals();
                }

                if (mergeCoplanar)
                {
                    nMesh.Ngons.Clear();
                    nMesh.Ngons.AddPlanarNgons(planarityTolerance);
                }

                // Vertices left unused by the rebuild are culled, and face normals are computed,
                // since methods such as IsEdgeFlat read FaceNormals.
                nMesh.Vertices.CullUnused();
                nMesh.FaceNormals.ComputeFaceNormals();
                return nMesh;
            }
            else
            {
                // Without vertex removal, the copy is returned after whichever weld, heal and
                // regroup steps were enabled.
                return mod;
            }
        }

        // investigating creating Breps from shared edges and planar curves before merging breps and attempting to create meshes.
        public static Rhino.Geometry.Brep[] GetPlanarSurface(this Rhino.Geometry.Mesh _mesh, Rhino.Geometry.MeshNgon ngon, double tolerance)
        {
            // Every edge of every face in the ngon becomes a line curve, so interior edges appear
            // twice and the planar Brep builder receives the full edge network, not just the
            // outline.
            var lines = ngon.FaceIndexList().SelectMany(f => _mesh.TopologyEdges.GetEdgesForFace((int)f)).Select(e => new Rhino.Geometry.LineCurve(_mesh.TopologyEdges.EdgeLine(e)));

            return Rhino.Geometry.Brep.CreatePlanarBreps(lines, tolerance);
        }

    }
}

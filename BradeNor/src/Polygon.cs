/*
 * Represents one planar face of a polygon mesh in two ways: as geometry (a Brep face and a base
 * plane) and as topology (a list of graph paths over mesh node keys). Loops[0] is treated as the
 * outer boundary and later loops as inner ones, which GetOuterBorder and Split rely on. Geometry
 * is rebuilt from the mesh: edge curves along each loop are oriented to follow the path, joined
 * and turned into a planar Brep. Edits such as splitting and node insertion or removal are handed
 * to the PolygonMesh. Lookup helpers search the loops in order and throw when no loop matches.
 */
namespace BradeNor
{
    using GraphData;
    using Rhino.Geometry;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;

    public class Polygon
    {
        #region Fileds

        /// <summary>
        /// Starts at -1 until a caller assigns it; Flip carries it over to the flipped copy.
        /// </summary>
        public int Key { get; set; } = -1;

        public readonly NameValueCollection UserData;
        public readonly Plane BasePlane;
        public readonly Curve Border;
        public readonly Brep Face;
        /// <summary>
        /// The first path is the outer border; any further paths are inner loops.
        /// </summary>
        public List<GraphPath> Loops;
        #endregion

        #region Constructors

        /// <summary>
        /// Stores the given face, plane and paths as they are, with no check that they agree; Flip
        /// and Split use it after computing these themselves.
        /// </summary>
        public Polygon(Brep face, Plane pl, List<GraphPath> paths, NameValueCollection userData)
        {
            BasePlane = pl;
            Loops = paths;
            Face = face;
            UserData = userData;
        }

        public Polygon(PolygonMesh polygonMesh, IEnumerable<GraphPath> loops, NameValueCollection userData)
        {
            Loops = loops.ToList();
            UserData = userData;


            // Joining the outer and inner loops lets one planar Brep carry the holes.
            var breps = Brep.CreatePlanarBreps(GetAllBorders(polygonMesh), polygonMesh.PlanarityTolerance);


            // Zero or several Breps means the loops did not close into a single planar region.
            if (breps == null || breps.Length != 1)
            {
                throw new EndoskeletonExceptions("Polygon()", "Unable to create a planar surface");
            }

            Face = breps[0];
            // The plane origin is the area centroid, or the bounding-box centre if that cannot be
            // computed; the normal is taken from the face at parameter (0,0).
            var massProperties = AreaMassProperties.Compute(Face);
            if (massProperties != null)
            {
                BasePlane = new Plane(massProperties.Centroid, Face.Faces[0].NormalAt(0, 0));
            }
            else
            {
                BasePlane = new Plane(Face.GetBoundingBox(true).Center, Face.Faces[0].NormalAt(0, 0));
            }
        }

        #endregion
        #region Methods

        public Polygon Flip()
        {
            // Works on a duplicate so this polygon's face is left unflipped; each loop is reversed
            // to match the flipped normal.
            var brep = Face.DuplicateBrep();
            brep.Flip();
            return new Polygon(brep, Helpers.GetFliped(BasePlane), Loops.Select(p => p.CreateReversed()).ToList(), UserData) { Key = this.Key };
        }


        public bool ContainsEdge(int edgeIndex) => Loops.Any(p => p.HasEdge(edgeIndex));

        public bool ContainsVert(int vertIndex) => Loops.Any(p => p.Contains(vertIndex));

        IEnumerable<Curve> GetCurvesAlongPath(PolygonMesh mesh, GraphPath path)
        {
            // The Vector3d product here is a dot product. An edge curve is kept when it runs the
            // same way as the step from path[i] to path[i+1]; otherwise a reversed copy is used.
            // For example, a curve from (1,0,0) to (0,0,0) on a step from (0,0,0) to (1,0,0) gives
            // -1, so it is reversed.
            return mesh.GetEdgesByPath(path)
                .Select((e, i) => (e.Value.PointAtEnd - e.Value.PointAtStart) * (mesh.GetNodeByKey(path[i + 1]).Value - mesh.GetNodeByKey(path[i]).Value) > 0 ? e.Value : Helpers.CreateRevese(e.Value));
        }


        public Curve GetOuterBorder(PolygonMesh mesh)
        {
            var crvs = Curve.JoinCurves(GetCurvesAlongPath(mesh, Loops[0]), mesh.ProximityTolerance);
            return crvs[0];
        }

        public Curve[] GetAllBorders(PolygonMesh mesh)
        {
            // The final true keeps curve directions while joining, so the orientation set per path
            // survives.
            return Curve.JoinCurves(Loops.SelectMany(p => GetCurvesAlongPath(mesh, p)), mesh.ProximityTolerance, true);
        }

        public IEnumerable<int> GetAllVertices() =>
            Loops.SelectMany(p => p);

        public IEnumerable<GraphEdge<Curve>> GetAllEdges(PolygonMesh mesh) =>
            Loops.SelectMany(p => mesh.GetEdgesByPath(p));

        public void Split(PolygonMesh mesh, GraphEdge<Curve> edge, out Polygon polygon1, out Polygon polygon2, double planarityTolerance)
        {
            var proximity = mesh.ProximityTolerance;

            // Only the outer loop is cut; the third output is discarded.
            Loops[0].SplitByEdge(edge, out GraphPath path1, out GraphPath path2, out _);

            // Each half is rebuilt from straight segments between node points, not from the
            // original edge curves. Its plane keeps the parent's normal so both halves face the
            // same way.
            var crv1 = new PolylineCurve(mesh.GetNodesByPath(path1).Select(n => n.Value));
            var b1 = Brep.CreatePlanarBreps(crv1, planarityTolerance)[0];
            var pl1 = new Plane(AreaMassProperties.Compute(b1).Centroid, this.BasePlane.Normal);

            var crv2 = new PolylineCurve(mesh.GetNodesByPath(path2).Select(n => n.Value));
            var b2 = Brep.CreatePlanarBreps(crv2, planarityTolerance)[0];
            var pl2 = new Plane(AreaMassProperties.Compute(b2).Centroid, this.BasePlane.Normal);

            // An inner loop goes to a half only when its first node lies strictly inside that
            // half's outline. Both halves share this polygon's UserData object, and their Key
            // stays -1.
            polygon1 = new Polygon(b1, pl1, Helpers.Concat(path1, Loops.Skip(1).Where(p => crv1.Contains(mesh.GetNodeByKey(p[0]).Value, BasePlane, proximity) == PointContainment.Inside)).ToList(), UserData);
            polygon2 = new Polygon(b2, pl2, Helpers.Concat(path2, Loops.Skip(1).Where(p => crv2.Contains(mesh.GetNodeByKey(p[0]).Value, BasePlane, proximity) == PointContainment.Inside)).ToList(), UserData);
        }


        public bool InsertNode(PolygonMesh mesh, GraphNode<Point3d> node, GraphEdge<Curve> edge)
        {
            // Stops at the first loop the mesh accepts the node into.
            foreach (var path in this.Loops)
                if (mesh.InsertNode(path, node, edge))
                    return true;
            return false;
        }

        public bool DeleteNode(PolygonMesh mesh, GraphNode<Point3d> node, out GraphEdge<Curve> edge)
        {
            edge = null;
            foreach (var path in this.Loops)
            {
                // The out edge is overwritten on every pass; the first loop that yields an edge
                // ends the search.
                mesh.DeleteNodeFromPath(path, node, out edge);
                if (edge != null)
                {

                    // A merged edge without a curve gets a straight line between its two end
                    // nodes.
                    if (edge.Value == null)
                        edge.Value = new LineCurve(mesh.GetNodeByKey(edge.Node1).Value, mesh.GetNodeByKey(edge.Node2).Value);
                    return true;
                }

            }
            return false;
        }
        #endregion
        #region Helpers

        public Vector3d EdgeDiretion(PolygonMesh pps, int edgeIndex)
        {
            int[] nodes = null;
            foreach (var path in Loops)
            {
                nodes = path.GetNodesByEdge(edgeIndex);
                if (nodes != null) break;
            }
            if (nodes == null)
                throw new Exception("Invalid edge index");
            // Points from the first to the second node that the path reports for the edge, scaled
            // to unit length.
            var dir = pps.GetNodeByKey(nodes[1]).Value - pps.GetNodeByKey(nodes[0]).Value;
            dir.Unitize();
            return dir;
        }
        public Vector3d EdgeNormal(PolygonMesh pps, int edgeIndex)
        {
            var edgeDir = EdgeDiretion(pps, edgeIndex);
            // Normal crossed with direction gives an in-plane perpendicular; a Z normal and an X
            // direction yield Y.
            var dir = Vector3d.CrossProduct(BasePlane.Normal, edgeDir);
            dir.Unitize();
            return dir;
        }

        public int[] GetAdjacentNodes(int nodeIndex)
        {
            int n1 = -1, n2 = -1;
            // Keeps searching until some loop reports both neighbours of the node.
            foreach (var path in Loops)
            {
                path.GetAdjacentNodes(nodeIndex, out n1, out n2);
                if (n1 > -1 && n2 > -1) break;
            }
            if (n1 == -1 || n2 == -1)
                throw new Exception("Invalid node index");
            return new int[] { n1, n2 };
        }
        public int[] GetEdgesByNode(int nodeIndex)
        {
            int n1 = -1, n2 = -1;
            foreach (var path in Loops)
            {
                path.GetEdgesByNode(nodeIndex, out n1, out n2);
                if (n1 > -1 && n2 > -1) break;
            }
            if (n1 == -1 || n2 == -1)
                throw new Exception("Invalid node index");
            return new int[] { n1, n2 };

        }
        public int[] GetNodesByEdge(int edgeIndex)
        {
            int[] idx = null;
            foreach (var path in Loops)
            {
                idx = path.GetNodesByEdge(edgeIndex);
                if (idx != null) break;
            }
            if (idx == null)
                throw new Exception("Invalid edge index");
            return idx;
        }
        #endregion
    }
}

/*
 * Turns a mesh's ngons and faces into a compact vertex numbering, per-polygon vertex lists,
 * per-corner rest angles and one constraint per boundary vertex, then scores positions stored in a
 * flat double vector. FillVector lays out that vector by giving each constraint, in compact-index
 * order, its VectorIndex offset. The other methods read vertex positions from the vector through
 * each constraint's GetValue. Planarity3 and EdgeLength turn a vector into a scalar error, and
 * UpdateMesh writes its positions back into a mesh.
 */
using BradeNor.Optimizations;
using Rhino;
using Rhino.Geometry;
using System.Collections.Generic;
using System.Linq;

namespace BradeNor
{
    public class PolyMesh
    {
        #region Private Field
        Mesh _mesh;
        /// <summary>
        /// Maps a mesh vertex index to a compact index, numbered in the order vertices are first
        /// met on polygon boundaries; PolyToMesh is its inverse.
        /// </summary>
        internal Dictionary<int, int> MeshToPoly;
        internal Dictionary<int, int> PolyToMesh;
        internal Topological_Element<int, int> Polygons;
        private Topological_Element<int, double> Angles;
        /// <summary>
        /// Keyed by mesh vertex index; only vertices on some polygon boundary get an entry.
        /// </summary>
        internal Dictionary<int, Constrain> Constrains;
        #endregion

        #region Int
        public PolyMesh(Mesh mesh, List<Constrain> constrains)
        {
            _mesh = mesh;

            MeshToPoly = new Dictionary<int, int>();
            PolyToMesh = new Dictionary<int, int>();
            Constrains = new Dictionary<int, Constrain>();
            Polygons = new Topological_Element<int, int>();
            Angles = new Topological_Element<int, double>();

            IEnumerable<MeshNgon> meshNgons = mesh.GetNgonAndFacesEnumerable();

            int numberOfPolyVertices = 0;
            int polyCounter = 0;

            foreach (var polygon in meshNgons)
            {
                uint[] polyIndices = polygon.BoundaryVertexIndexList();

                foreach (var i in polyIndices)
                {
                    int index = (int)i;

                    if (!MeshToPoly.ContainsKey(index))
                    {
                        MeshToPoly.Add(index, numberOfPolyVertices);
                        PolyToMesh.Add(numberOfPolyVertices, index);

                        // Every new vertex starts free; a user constraint whose MeshPoint lies
                        // within the document's absolute tolerance replaces it, and if several
                        // match, the last one in the list wins.
                        Constrains[index] = new ReleasedPoint(mesh.Vertices[index], index);

                        foreach (var c in constrains)
                        {
                            if (new Point3d(mesh.Vertices[index]).EpsilonEquals(c.MeshPoint, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance))
                                Constrains[index] = c.Assign(index);
                        }

                        numberOfPolyVertices++;
                    }

                    // Added for every occurrence, so a vertex shared by several polygons appears
                    // in each of their lists.
                    Polygons.Add(polyCounter, index);
                }

                // Corner angles are added in boundary order so the i-th angle belongs to the i-th
                // vertex; for a quad a,b,c,d this first one is at a, between d and b.
                var prev = (Point3d)mesh.Vertices[(int)polyIndices[polyIndices.Length - 1]];
                var current = (Point3d)mesh.Vertices[(int)polyIndices[0]];
                var next = (Point3d)mesh.Vertices[(int)polyIndices[1]];

                var angle = Vector3d.VectorAngle(prev - current, next - current);
                Angles.Add(polyCounter, angle);

                for (int i = 1; i < polyIndices.Length - 1; i++)
                {
                    prev = (Point3d)mesh.Vertices[(int)polyIndices[i - 1]];
                    current = (Point3d)mesh.Vertices[(int)polyIndices[i]];
                    next = (Point3d)mesh.Vertices[(int)polyIndices[i + 1]];

                    angle = Vector3d.VectorAngle(prev - current, next - current);
                    Angles.Add(polyCounter, angle);
                }

                // After the loop, current and next are the last two boundary vertices, so this
                // last corner sits at d, between c and the wrap-around back to a.
                prev = current;
                current = next;
                next = (Point3d)mesh.Vertices[(int)polyIndices[0]];

                angle = Vector3d.VectorAngle(prev - current, next - current);
                Angles.Add(polyCounter, angle);

                polyCounter++;
            }
        }

        #endregion

        #region Methods

        public double[] FillVector()
        {
            int numberOfPolyIndices = MeshToPoly.Count;

            int polyIndex = 0;
            int vectorCount = 0;

            // Example: if the first two constraints have Size 3 and 1, they get offsets 0 and 3
            // and the third starts at 4.
            while (polyIndex < numberOfPolyIndices)
            {
                int meshIndex = PolyToMesh[polyIndex];
                var constrain = Constrains[meshIndex];
                constrain.VectorIndex = vectorCount;

                vectorCount += constrain.Size;

                polyIndex++;
            }

            return new double[vectorCount];
        }


        public Point3d GetVertexLocation(double[] v, int meshIndex)
        {
            // Throws if meshIndex has no entry, that is, if the vertex lies on no polygon
            // boundary.
            return Constrains[meshIndex].GetValue(v);
        }

        public void UpdateMesh(Mesh mesh, double[] v)
        {
            foreach (var c in Constrains.Values)
            {
                var referencePoint = c.GetValue(v);
                // Only constrained vertices are written, and their coordinates are narrowed to
                // single precision.
                mesh.Vertices[c.MeshIndex] = new Point3f((float)referencePoint.X, (float)referencePoint.Y, (float)referencePoint.Z);
            }
        }

        public double Planarity3(double[] v, double angleForce)
        {
            double error = 0;

            // Get points of individual polygons
            foreach (var polygon in Polygons.Keys)
            {

                var currentPoly = Polygons[polygon].Select(i => GetVertexLocation(v, i)).ToArray();

                // Fit a plane to those points
                Plane.FitPlaneToPoints(currentPoly, out Plane plane);

                for (int i = 0; i < currentPoly.Length; i++)
                {
                    // Find distance from each point to the plane
                    var p = currentPoly[i];
                    // Squared distances to the least-squares plane are summed, so a flat polygon
                    // adds nothing here.
                    double deviation = plane.DistanceTo(p);
                    error += deviation * deviation;

                    if (angleForce > 0)
                    {
                        int next = i == currentPoly.Length - 1 ? 0 : i + 1;
                        int prev = i == 0 ? currentPoly.Length - 1 : i - 1;

                        double originalAngle = Angles[polygon][i];

                        var nextPoint = currentPoly[next];
                        var prevPoint = currentPoly[prev];
                        var currentPoint = currentPoly[i];

                        var currentAngle = Vector3d.VectorAngle(prevPoint - currentPoint, nextPoint - currentPoint);

                        // Angles are radians from Vector3d.VectorAngle; a corner that opens from
                        // 1.5 to 1.6 adds angleForce times 0.01.
                        var angleDistance = currentAngle - originalAngle;

                        error += angleForce * (angleDistance * angleDistance);

                    }
                }
            }

            return error;
        }

        public double EdgeLength(double[] v)
        {
            int edgeCount = _mesh.TopologyEdges.Count;
            double error = 0;

            for (int i = 0; i < edgeCount; ++i)
            {
                var vertices = _mesh.TopologyEdges.GetTopologyVertices(i);
                // The rest length is read from _mesh's current vertices, so it stays the
                // construction-time length only while _mesh itself is not passed to UpdateMesh.
                var edgeLength = _mesh.TopologyEdges.EdgeLine(i).Length;

                var p0 = GetVertexLocation(v, _mesh.TopologyVertices.MeshVertexIndices(vertices.I)[0]);
                var p1 = GetVertexLocation(v, _mesh.TopologyVertices.MeshVertexIndices(vertices.J)[0]);

                double currentLength = p0.DistanceTo(p1);
                // Example: rest length 2 and current length 2.5 give a relative change of 0.25 and
                // add 0.0625.
                double relativeChange = (currentLength - edgeLength) / edgeLength;

                error += relativeChange * relativeChange;

            }

            return error;
        }
        #endregion

    }
}

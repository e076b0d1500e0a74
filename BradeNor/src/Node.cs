using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace BradeNor
{
    public enum Config : int { Closed=0, Open=1, Trimmed=2}

    /// <summary>
    /// A node is the shared edge between the faces comming to a single vertex.
    /// Nodes are the basic part of a net and mostly algirithmic, however there are 
    /// user settings for basic node configurations. Subclasses of the nodes are 
    /// available in the library to be used by the user.
    /// </summary>
    public abstract class Node
    {
        internal double AbsoluteTolerance;

        internal double PlanarityTolerance;

        public readonly int VertexIndex = -1;

        public double VertexOffset;

        private Point3d _vertex;

        private Vector3d _normal;

        private Vector3d _vertexNormal;

        internal Dictionary<int, double> Offsets;

        /// <summary>
        /// Each solver corresponds to one $m2m segment at this vertex.
        /// These store the geometric properties of the joint on that $m2m.
        /// </summary>
        public Dictionary<int, VertexSolver> Solvers = new Dictionary<int, VertexSolver>();

        #region properties       

        /// <summary>
        /// Return the polygon vertex point of this node.
        /// </summary>
        public Point3d Vertex
        { get { return _vertex; } }

        /// <summary>
        /// This is the combined normal of all the two plane normals shared 
        /// between incoming edges at this vertex. 
        /// This is used for calculating the handles (in 99% of the cases).
        /// </summary>
        public Vector3d Normal
        { get { return _normal; } }

        /// <summary>
        /// This is the combined normal of all the three plane  
        /// between incoming neighbors at this vertex.
        /// If the polygon is convex it will be similar to the node normal.
        /// Otherwise it has a flatter direction. This is used for creating 
        /// the interlocking toggle joints.
        /// </summary>
        public Vector3d VertexNormal
        { get { return _vertexNormal; } }

        #endregion

        /// <summary>
        /// Constructor of an abstract node, subclasses are concrete classes.
        /// </summary>
        /// <param name="vertexIndex">Index of the vertex in the polygon.</param>
        /// <param name="offset">Joint material clearance.</param>
        
        protected Node(int vertexIndex, double offset)
        {
            VertexIndex = vertexIndex;
            VertexOffset = offset;
        }

        /// <summary>
        /// In this step we find the plane normals of the faces at 
        /// this vertex for making the vertex and vertex normal.
        /// </summary>
        internal void Finalize(Messenger messages)
        {
            // Solvers must hold at least one entry before Finalize runs; First() throws on an
            // empty dictionary, and every solver here shares the same vertex point.
            _vertex = Solvers.Values.First().Vertex;

            // Sums the top plane normals of all solvers and unitizes the result; opposing normals
            // can cancel to a zero vector, which Unitize leaves unchanged.
            _normal = Solvers.Values.ToArray().Select(vs => vs.TopPlane.Normal).Aggregate((v1, v2) => v1 + v2);
            _normal.Unitize();

            // The negated sum of each solver's first edge vector points away from the incoming
            // edges; if those vectors cancel to under AbsoluteTolerance, the node normal is used
            // instead so the vector never ends up zero.
            _vertexNormal = -Solvers.Values.Select(vs => vs.Vector1).Aggregate((v1, v2) => v1 + v2);
            if(_vertexNormal.Length < AbsoluteTolerance)        
                _vertexNormal = _normal;
            else
                _vertexNormal.Unitize();
         
            // Resolve runs last because subclasses read Vertex, Normal and VertexNormal, which are
            // set only in the steps above.
            Resolve(messages);
            
        }

        public abstract Node Create(int vertIndex);

        #region resolving joints with collision

        /// <summary>
        /// This function will be called internally.
        /// </summary>
        /// <param name="messages">It is used for reporting all the interferences, not currenlty.</param>
        internal abstract void Resolve(Messenger messages);

        #endregion

        #region Breps

        /// <summary>
        /// Get a surface out of the planar faces.
        /// </summary>
        public List<Surface> GetSurfaces(int partIndex, ref string message)
        {
            // Throws KeyNotFoundException when partIndex is not a key in Solvers.
            var solver = Solvers[partIndex];
            var newFaces = solver.GetNewFaces();
            if (newFaces == null) return null;

            List<Surface> surfaces = new List<Surface>();
            foreach (BrepFace face in newFaces)
            {
                string msg;
                Surface closedSrf = Helpers.GetSurface(face, solver.TopPlane.Normal, AbsoluteTolerance, out msg);
                if (closedSrf != null) surfaces.Add(closedSrf);
                // Surface problems are added to the shared message text rather than thrown, so one
                // bad face does not stop the remaining faces from being built.
                if (!msg.Equals(string.Empty))
                    message += string.Format("Problem in creating the surface at node {0} in shell {1} : {2}\r\n", VertexIndex, partIndex, msg);
            }
            return surfaces;
        }

        public abstract Brep[] GetBreps();

        #endregion  

        public Plane GetNodePlane()
        {
            Plane pl = new Plane(Vertex, VertexNormal);
            var allPolys = Solvers.Values.Select(s => new List<Polyline>(){s.GetPolyLine(0), s.GetPolyLine(1)}).
                SelectMany(p=>p).ToArray();

            // Takes the second and second-to-last point of each polyline, which are the points
            // next to the vertex at both ends; each polyline needs at least two points.
            var ptSet = allPolys.SelectMany(p => new List<Point3d>() { p[1], p[p.Count - 2] }).ToArray();

            double[] dist = ptSet.Select(p => pl.DistanceTo(p)).ToArray();

            // Sorts ptSet by signed distance to the vertex plane, so the last element is the point
            // farthest along VertexNormal and the plane is moved to it.
            Array.Sort(dist, ptSet);

            return Helpers.CopyAndMove(pl, ptSet[ptSet.Length - 1]);
        }

        #region utility functions

        /// <summary>
        /// Gives each unordered pair of solvers once, with i &lt; j; a nonzero shift rotates the
        /// starting solver, which changes which member of a pair comes first.
        /// </summary>
        public List<Tuple<VertexSolver, VertexSolver>> GetIntersectingCorners(int shift)
        {
            List<Tuple<VertexSolver, VertexSolver>> intersectingResult = new List<Tuple<VertexSolver, VertexSolver>>();

            int count = Solvers.Count;
            VertexSolver[] solvers = shift == 0 ? Solvers.Values.ToArray() : Helpers.ElemenetAtWrap(Helpers.Permute(Solvers.Values), shift).ToArray();

            //now lets start comparing one by one and add them to the intersecting result
            for (int i = 0; i < count; i++)
					{
            for (int j = i+1; j < count; j++)
            {
                var a = solvers[i];
                var b = solvers[j];

                if (a.MayIntersect(b))
                    intersectingResult.Add(new Tuple<VertexSolver, VertexSolver>(a, b));


            }
					}

            return intersectingResult;
        }

        #endregion

    }
}

/*
 * Turns a polygon mesh assembly into parts, joints and nodes, then joins coplanar parts. The
 * constructor does the building and must run first. It creates one Part per polygon and one Joint
 * per edge key, shared by every part on that edge. It then makes cross-sections, numbers vertex
 * solvers across all parts, finalizes each node that touches a part and builds its solvers, and
 * finally generates joint breps. DisAssemble then builds each part's solid and uses a graph of
 * false edges to join parts across joints that allow it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino.Geometry;
using GraphData;

namespace BradeNor
{

    public class Disassemble
    {
        public readonly double PlanarityTolerance;
        public readonly double AbsoluteTolerance;

        /// <summary>
        /// The parts generated from the Polygon. This dictionary is generated internally so no need to keep track of its keys.
        /// You should keep track of the original Shell index in order to generate the correct joints.
        /// </summary>
        public Dictionary<int, Part> Parts;
        /// <summary>
        /// Maps each polygon vertex key to the keys of the parts using it; its keys decide which
        /// nodes are finalized.
        /// </summary>
        Topological_Element<int, int> VertexToPart;
        public Dictionary<int, Joint> Joints;
        public Dictionary<int, Node> Nodes;
        public int TotalVertexSolvers;

        public void Reset(Guid guid)
        {
            foreach (var part in Parts.Values)
            {
                // Each call replaces only this guid's lists, leaving other guids' pockets and
                // faces alone; it relies on the dictionaries the constructor creates.
                part.TopPockets[guid] = new List<Curve>();
                part.BottomPockets[guid] = new List<Curve>();
                part.ExtraFaces[guid] = new List<Brep>();
            }
        }

        public Disassemble(PolygonMesh assembly, Dictionary<int, Shell> shells, Dictionary<int, Joint> jointTypes, Dictionary<int, Node> nodeTypes,ref Messenger messenger)
        {
            PlanarityTolerance = assembly.PlanarityTolerance;
            AbsoluteTolerance = assembly.ProximityTolerance;
            TotalVertexSolvers = 0;
            VertexToPart = new Topological_Element<int, int>();
            Joints = new Dictionary<int, Joint>();
            this.Nodes = new Dictionary<int, Node>();
            Parts = new Dictionary<int, Part>();
            GenerateParts(assembly, jointTypes, shells);
            foreach (var j in Joints.Values)
            {
                // Closed joints shorter than twice the tolerance are rejected; open joints skip
                // this check.
                if (!j.IsOpen() && j.Length < j.AbsoluteTolerance*2) throw new Exception("Edge cannot be shorter than tolerance. Please check the Polygon-Surface.");
                j.GenerateCrossSections(ref messenger);
            }
            // count is passed by reference, so vertex solver numbers run on from one part to the
            // next instead of restarting at zero.
            var count = 0;
            foreach (var p in Parts.Values)
            {
                p.GenerateVertexSolvers(nodeTypes,Joints,ref count, ref messenger);
                p.Breps.Add(new List<Brep>()); 
                p.TopPockets = new Dictionary<Guid, List<Curve>>();
                p.BottomPockets = new Dictionary<Guid, List<Curve>>();
                p.ExtraFaces = new Dictionary<Guid, List<Brep>>();
            }
            TotalVertexSolvers = count;
            foreach (var key in VertexToPart.Keys)
            {
                var node = nodeTypes[key];
                node.PlanarityTolerance = PlanarityTolerance;
                node.AbsoluteTolerance = AbsoluteTolerance;

                node.Finalize(messenger);
                foreach(var solver in node.Solvers.Values)
                {
                    solver.Build(node, ref messenger);
                    // Each solver's joint plane is set after Build, from the joints named by its
                    // two joint indices.
                    solver.SetJointPlane(Joints[solver.Joint1Index],Joints[solver.Joint2Index]);
                }

                Nodes[key] = node;
            }

            foreach(var joint in Joints.Values)
            {
                joint.GenerateBreps(ref messenger);
            }

        }
        public void DisAssemble()
        {
            foreach (var part in Parts.Values)
            {
                part.GenerateSolid(Joints);
            }
            var g = new Graph<int, bool>();
            //Link; Combine Co-Planar pieces;
            foreach (var p in Parts.Keys)
            {
                var part = Parts[p];
                if (part == null) continue;
                g.AddNodeAt(p, p);
            }
            foreach (var j in Joints.Values)
            {
                // Only joints marked to join coplanar parts add links; each false edge links the
                // part keys of its two paths.
                if (!j.JoinCoplanarParts) continue;
                foreach (var map in j.CrossSectionMaps.Values)
                {
                    foreach (var k in map.FalseEdges)
                    {
                        var paths = map.GetPathByEdge(map.GetEdgeByKey(k)).ToArray();
                        g.AddEdgeIfUnique(false, g.GetNodeByKey(paths[0].Key), g.GetNodeByKey(paths[1].Key), out _);
                    }
                }
            }
            // Parts with no links are removed, leaving only groups that need merging.
            g.DeleteIsolatedNodes();
            while(g.NodeCount>0)
            {
                var connectedParts = g.GetAllConnectedNodes(g.Nodes.First()).ToList();

                // The first part of each connected group survives; each other part that Join
                // accepts is redirected to it by key, so Parts can hold one object under several
                // keys.
                var survivingPart = Parts[connectedParts[0].Value];
                g.DeleteNode(connectedParts[0]);

                for(int i=1;i<connectedParts.Count;i++ )
                {
                    var mergedPart = Parts[connectedParts[i].Value];
                    if (survivingPart.Join(mergedPart))
                    {
                        Parts[mergedPart.PartIndex] = survivingPart;
                    }
                    // Nodes are deleted whether or not Join succeeded, so each pass removes a
                    // whole group and the loop ends.
                    g.DeleteNode(connectedParts[i]);
                }
            }
        }
        private void GenerateParts(PolygonMesh assembly, Dictionary<int, Joint> jointTypes, Dictionary<int, Shell> shells)
        {
            foreach(Polygon poly in assembly.Polygons.Values)
            {
                if (poly == null) continue;
                var key = poly.Key;
                var part = new Part(poly, shells[key], key, this.PlanarityTolerance, this.AbsoluteTolerance);
                this.Parts.Add(key, part);
                

                int edgeIndex = 0;
                foreach ( var loop in poly.Loops)
                {
                    int segment = 0;
                    foreach (var stepKeys in loop.GetKeyEnumerable())
                    {
                        int vertIndex = stepKeys[0];
                        int nextVertIndex = stepKeys[1];
                        int edgeKey = stepKeys[2];
                        var template = jointTypes[edgeKey];
                        var edge = assembly.GetEdgeByKey(edgeKey);

                        template.AbsoluteTolerance = this.AbsoluteTolerance;
                        template.PlanarityTolerance = PlanarityTolerance;

                        // One template object serves every polygon on this edge key; PartCount is
                        // set only on first registration, while every polygon adds itself and its
                        // vertices.
                        if (!Joints.ContainsKey(edgeKey)) {
                            template.PartCount = assembly.PartCount(edgeKey);
                            Joints.Add(edgeKey, template);
                        }
                        template.AddPart(part);
                        template.SetVertices(assembly, vertIndex, nextVertIndex, key, edge.Value);
                        part.AddBoundaryEdge(template, edgeIndex,segment);
                        segment++;
                    }

                    // edgeIndex counts loops, so VertexIndices is indexed per loop when vertices
                    // are recorded.
                    VertexToPart.AddRange(part.VertexIndices[edgeIndex], key);
                    edgeIndex++;
                }
        }

        }

        public Joint[] GetJoints()
        {
            return Helpers.ToArrayKeyAsIndex(this.Joints);
        }

        public Node[] GetNodes()
        {
            return Helpers.ToArrayKeyAsIndex(this.Nodes);
        }

        public IEnumerable<Part> GetParts()
        {
            if (Parts.Count == 0) return new Part[] { };
            // Returns only entries whose key equals the part's own index, which skips keys
            // redirected to a surviving part after a merge.
            return Parts.Where(kpv => kpv.Key==kpv.Value.PartIndex).Select(kpv => kpv.Value);
        }
    }
 
  
}

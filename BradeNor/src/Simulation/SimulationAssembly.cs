/*
 * Simulates taking a set of parts apart in order to derive a placement sequence. The constructor
 * turns parts into graph nodes, folding merged parts into one node, and turns each closed joint
 * between distinct nodes into an edge. Assemble repeatedly removes a part whose Span is not empty.
 * When every part is blocked, it finds a cluster that can leave together, welds that cluster into
 * one composite node holding its own subgraph, and recurses into the subgraph. Removed nodes are
 * deleted from the simulator's own graph, so a run consumes it.
 */
using GraphData;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace BradeNor.Simulation
{
    public class AssemblySimulator
    {
        private delegate void AssemblyCallBack(Graph<CompositePart, SingleJoint> assemblyGraph, AsyncOperation asyncOperation, int state);

        private double squaredTolerance;
        private IndexedBitArray visitedNodes;
        private Disassemble _assembly;
        private Graph<CompositePart, SingleJoint> _assemblyGraph;
        private List<List<int>> _failedSequences;
        private readonly SendOrPostCallback assemblyCompletedCallBack;
        /// <summary>
        /// Simulate Disassembling processs
        /// </summary>
        /// <param name="assembly">The inital State</param>
        public AssemblySimulator(Disassemble assembly)
        {
            _assemblyGraph = new Graph<CompositePart, SingleJoint>();
            assemblyCompletedCallBack = new SendOrPostCallback(assemblyCompleted);

            squaredTolerance = assembly.AbsoluteTolerance * assembly.AbsoluteTolerance;

            _assembly = assembly;

            foreach (var item in assembly.Parts)
            {

                Part part = item.Value;

                // Only entries whose key equals their own PartIndex get a node. Other parts are
                // reached through MergedParts below.
                if (item.Key == part.PartIndex)
                {
                    _assemblyGraph.AddNodeAt(item.Key, new CompositePart(item.Key));

                }

            }
            foreach (var node in _assemblyGraph.NodeArray)
            {

                var part = _assembly.Parts[node.Key];

                if (part.MergedParts.Any())
                {
                    node.Value.AddCoplanarParts(part.MergedParts);
                }

            } //Add CoplanarPart

            foreach (var joint in assembly.Joints.Values)
            {


                if (!joint.IsOpen())
                {
                    var parts = joint.Parts.Values.ToArray();

                    for (int i = 0; i < parts.Length; i++)
                    {
                        for (int j = i + 1; j < parts.Length; j++)
                        {
                            var part1 = parts[i];
                            var part2 = parts[j];

                            if (!part1.IsMergedWidht(part2))
                            {
                                var node1 = _assemblyGraph.GetNodeByKey(part1.PartIndex);
                                var node2 = _assemblyGraph.GetNodeByKey(part2.PartIndex);

                                // A part without a node of its own is represented by the node of
                                // the first entry in its MergedParts.
                                if (node1 == null)
                                {
                                    var index1 = part1.MergedParts.First();
                                    node1 = _assemblyGraph.GetNodeByKey(index1);
                                }

                                if (node2 == null)
                                {
                                    var index2 = part2.MergedParts.First();
                                    node2 = _assemblyGraph.GetNodeByKey(index2);
                                }

                                // Pairs that resolve to the same node get no edge, so no edge
                                // loops back onto a single node.
                                if (node1.Key != node2.Key)
                                {
                                    SingleJoint _joint = new SingleJoint(joint, part1.PartIndex, part2.PartIndex);

                                    var edge = _assemblyGraph.AddEdge(_joint, node1, node2);

                                    node1.Value.AddEdge(edge);

                                    node2.Value.AddEdge(edge);
                                }
                            }

                        }
                    }
                }

            }
        }

        public int GetNumberOfParts()
        {
            return _assemblyGraph.NodeCount;

        }
        /// <summary>
        /// Parts are collected in removal order, starting from the zero position. Reverse is
        /// applied to the root cluster before its Children are returned.
        /// </summary>
        public void Assemble(int start, out List<Cluster> sequence)
        {
            var c = new Cluster();

            Assemble(_assemblyGraph, start, Vector3d.Zero, ref c);

            c.Reverse();

            sequence = c.Children;
        }

        /// <summary>
        /// A cluster can leave as one unit when the fitting spaces of all joints crossing its
        /// border still intersect in a non-empty set. Each edge contributes the space oriented from
        /// its end inside the cluster. FittingSpace starts the fold because adding to it returns
        /// the other space.
        /// </summary>
        static Func<Graph_Cluster<CompositePart, SingleJoint>, bool> searchFunction = cl =>
        {
            IFittingSpace space = new FittingSpace();

            foreach (var edge in cl.GetOutGoingEdges())
            {

                var currentSpace = cl.ContainsNode(edge.Node1) ? edge.Value.Part1ToPart2 : edge.Value.Part2ToPart1;

                space = space + currentSpace;


            }


            return !(space is FittingNullSpace);
        };

        private Graph_Cluster<CompositePart, SingleJoint> findCluster(Graph<CompositePart, SingleJoint> assemblyGraph, GraphNode<CompositePart> startNode)
        {
            var g = new Graph_Cluster<CompositePart, SingleJoint>(assemblyGraph, startNode);

            return g.BFS(searchFunction);
        }

        private void Assemble(Graph<CompositePart, SingleJoint> assemblyGraph, int start, Vector3d pos, ref Cluster parts)
        {
            #region Single Thread

            while (assemblyGraph.Nodes.Any())
            {
                // Picks the first part whose combined fitting space is not empty, meaning it can
                // be removed on its own.
                var node = assemblyGraph.Nodes.FirstOrDefault(n => !(n.Value.Span is FittingNullSpace));

                // Every remaining part is blocked, so a group that can move together is sought,
                // starting from the node at index start.
                if (node == null)
                {
                    var currentNode = assemblyGraph.Nodes.ElemenetAtWrap(start);

                    var cluster = findCluster(assemblyGraph, currentNode);

                    // With no movable cluster, the remaining parts stay in the graph and are left
                    // out of the sequence.
                    if (cluster == null) break;

                    var g = cluster.ToGraph();

                    foreach (var _node in cluster.GetOuterNodes())
                    {

                        // Spans of the cluster's border parts are recomputed against the subgraph,
                        // which is assembled later on its own.
                        g.GetNodeByKey(_node.Key).Value.UpdateSpan(g);

                    }

                    assemblyGraph.Weld(cluster.GetAllNodes());

                    // currentNode then stands for the welded group: it gets a new CompositePart, a
                    // Span computed on the welded graph, and the subgraph as Children.
                    node = currentNode;

                    node.Value = new CompositePart(currentNode.Value);
                    node.Value.UpdateSpan(assemblyGraph);
                    node.Value.Children = g;
                }

                Cluster s = new Cluster(node.Value);

                s.FittingDirection = node.Value.Span.Direction;

                s.Position = pos;

                parts.Children.Add(s);


                if (node.Value.Children != null)
                {
                    // Children are added to the same flat list right after their composite,
                    // positioned one fitting direction further along.
                    Assemble(node.Value.Children, -1, pos + s.FittingDirection, ref parts);
                }

                // Neighbours drop their joints to this node before it is deleted.
                foreach (var edge in assemblyGraph.GetEdgesByNode(node))
                {
                    assemblyGraph.GetOppositeNode(edge, node).Value.RemoveEdge(edge);
                }

                assemblyGraph.DeleteNode(node);
            }
            #endregion


        }


        private void Explorer_ProcessFailed(object sender, EventArgs e)
        {

            var explorer = (GraphExplorer<CompositePart, SingleJoint>)sender;
            // _failedSequences is never initialized here, so this handler needs it set beforehand.
            _failedSequences.Add(explorer.Explored.ToList());

        }
        public event EventHandler<AssemblyCompletedAsynchArgs> AssmeblyCompleted;
        protected void OnAssmeblyCompleted(AssemblyCompletedAsynchArgs e)
        {
            AssmeblyCompleted?.Invoke(this, e);
        }

        /// <summary>
        /// state must be an AssemblyCompletedAsynchArgs, or the cast throws.
        /// </summary>
        private void assemblyCompleted(object state)
        {

            OnAssmeblyCompleted((AssemblyCompletedAsynchArgs)state);

        }

    }

    public class AssemblyCompletedAsynchArgs : AsyncCompletedEventArgs
    {
        public AssemblyCompletedAsynchArgs(Exception exception, bool cancelled, int userState, List<int> sequences, List<Vector3d> directions) : base(exception, cancelled, userState)
        {
            this.Sequences = sequences;
            this.Directions = directions;
        }

        public List<int> Sequences { get; private set; }
        public List<Vector3d> Directions { get; private set; }
    }
}

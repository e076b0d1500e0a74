using System;
using System.Collections.Generic;
using System.Linq;

namespace GraphData
{
    /// <summary>
    /// A class to cluster a graph into smaller graphs starting at one node.
    /// </summary>
    /// <typeparam name="T1">The type to use as payload for the nodes</typeparam>
    /// <typeparam name="T2">The type to use as payload for the edges</typeparam>
    public class Graph_Cluster<T1, T2>
    {
        /// <summary>
        /// OuterEdges touch the cluster but are not yet part of it; InnerEdges belong to it. An
        /// edge is never in both sets.
        /// </summary>
        HashSet<int> OuterEdges;
        HashSet<int> InnerEdges;
        HashSet<int> Nodes;
        public Graph<T1, T2> Graph;
        /// <summary>
        /// A class to cluster a graph into smaller graphs starting at one node.
        /// </summary>
        /// <param name="node">The starting node of this graph.</param>
        public Graph_Cluster(Graph<T1, T2> graph, GraphNode<T1> node)
        {
            InnerEdges = new HashSet<int>();
            // The starting node's edges begin as outer edges, and no edge is inner yet.
            OuterEdges = new HashSet<int>(node.Edges);
            Nodes = new HashSet<int>() { node.Key };
            this.Graph = graph;
        }
        public Graph_Cluster(Graph_Cluster<T1, T2> toClone)
        {
            InnerEdges = new HashSet<int>(toClone.InnerEdges);
            OuterEdges = new HashSet<int>(toClone.OuterEdges);
            Nodes = new HashSet<int>(toClone.Nodes);
            this.Graph = toClone.Graph;
        }

        /// <summary>
        /// Only a newly added node contributes its edges. Edges already inside the cluster are not
        /// re-added as outer.
        /// </summary>
        private void addNode(int nodeKey)
        {
            if (!Nodes.Contains(nodeKey))
            {
                Nodes.Add(nodeKey);
                var node = Graph.NodesDic[nodeKey];
                foreach (var edge in node.Edges)
                    if (!InnerEdges.Contains(edge) && !OuterEdges.Contains(edge))
                        OuterEdges.Add(edge);
            }

        }
        /// <summary>
        /// Expand all the edges and nodes to the graph.
        /// </summary>
        public void Expand()
        {
            // Works on a snapshot, so edges that become outer during this pass wait for the next
            // call.
            int[] edges = OuterEdges.ToArray();
            foreach (int edgeIndex in edges)
            {
                InnerEdges.Add(edgeIndex);

                var edge = Graph.EdgesDic[edgeIndex];
                addNode(edge.Node1);
                addNode(edge.Node2);

                OuterEdges.Remove(edgeIndex);

            }
        }
        /// <summary>
        /// Generates one new cluster for each outgoing edge of this cluster, with that edge and its nodes added to it.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Graph_Cluster<T1, T2>> Propogate()
        {
            // Each child copies this cluster and moves exactly one outer edge inward, so children
            // differ by a single edge.
            foreach (var edgeIndex in OuterEdges)
            {
                Graph_Cluster<T1, T2> result = new Graph_Cluster<T1, T2>(this);
                result.InnerEdges.Add(edgeIndex);

                var edge = Graph.EdgesDic[edgeIndex];
                result.addNode(edge.Node1);
                result.addNode(edge.Node2);
                result.OuterEdges.Remove(edgeIndex);
                yield return result;
            }


        }

        /// <summary>
        /// Explore this graph breadth first.
        /// </summary>
        /// <param name="testFunction">A method used tests each graph generated. This method takes the graph its testing as a parameter, and returns whether the method ends the search.</param>
        /// <returns>The first graph for which testFunction returns true. Null if testFunction is false for every graph.</returns>
        public Graph_Cluster<T1, T2> BFS(Func<Graph_Cluster<T1, T2>, bool> testFunction)
        {

            // Clusters are not deduplicated. The same cluster can be reached along different edge
            // orders and be tested more than once, and the queue keeps growing until testFunction
            // succeeds.
            Queue<Graph_Cluster<T1, T2>> remaining = new Queue<Graph_Cluster<T1, T2>>();
            remaining.Enqueue(this);
            while (remaining.Count > 0)
            {
                Graph_Cluster<T1, T2> cluster = remaining.Dequeue();
                if (testFunction(cluster))
                    return cluster;
                foreach (var child in cluster.Propogate())
                    remaining.Enqueue(child);
            }
            return null;
        }

        /// <summary>
        /// convert this object to a graph object
        /// </summary>
        /// <returns></returns>
        public Graph<T1, T2> ToGraph()
        {
            Graph<T1, T2> newGraph = new Graph<T1, T2>();
            foreach (int nodeKey in Nodes)
            {
                // Nodes keep their keys from the source graph, so edge endpoints still match in
                // the new graph.
                newGraph.AddNodeAt(nodeKey, Graph.NodesDic[nodeKey].Value);
            }
            foreach (int edgeKey in InnerEdges)
            {
                var edge = Graph.EdgesDic[edgeKey];
                newGraph.AddEdgeAt(edgeKey, edge.Value, edge.Node1, edge.Node2);
            }
            return newGraph;
        }

        public IEnumerable<GraphNode<T1>> GetOuterNodes()
        {
            // At least one end of an outer edge lies in the cluster, and the node returned is an
            // end that is inside. Nodes can repeat when they share several outer edges.
            foreach (var edgeKey in OuterEdges)
            {
                var edge = Graph.EdgesDic[edgeKey];
                if (Nodes.Contains(edge.Node1))
                    yield return Graph.NodesDic[edge.Node1];
                else
                    yield return Graph.NodesDic[edge.Node2];
            }
        }
        public IEnumerable<GraphNode<T1>> GetAllNodes()
        {
            foreach (var nodeKey in Nodes)
                yield return Graph.NodesDic[nodeKey];
        }
        public IEnumerable<GraphEdge<T2>> GetOutGoingEdges()
        {
            foreach (var edge in OuterEdges)
                yield return Graph.EdgesDic[edge];
        }
        public IEnumerable<GraphEdge<T2>> GetInnerEdges()
        {
            foreach (var edge in InnerEdges)
                yield return Graph.EdgesDic[edge];
        }

        public bool ContainsNode(int nodeKey)
        {
            return Nodes.Contains(nodeKey);
        }
    }

}

using System.Collections.Generic;

namespace GraphData
{
    /// <summary>
    /// A directed edge from Node1 to Node2, referring to its end nodes by key.
    /// Identity is Id alone, as for GraphNode.
    /// </summary>
    public class GraphEdge<T>
    {
        public int Key { get => Id; }
        /// <summary>
        /// Stays at -1 until the owning graph assigns a key.
        /// </summary>
        internal int Id = -1;
        public int Node1 { get; private set; }
        public int Node2 { get; private set; }
        public IEnumerable<int> Nodes { get => new int[] { Node1, Node2 }; }
        public T Value { set; get; }

        public GraphEdge(T value, int node1, int node2)
        {
            this.Value = value;
            this.Node1 = node1;
            this.Node2 = node2;
        }
        public GraphEdge(int node1, int node2) : this(default(T), node1, node2)
        {
        }
        public GraphEdge(GraphEdge<T> edge) : this(edge.Value, edge.Node1, edge.Node2)
        {
            this.Id = edge.Id;
        }

        public int GetOppositeNodeId<TN>(GraphNode<TN> node)
        {
            if (node.Id == Node1)
                return Node2;
            if (node.Id == Node2)
                return Node1;
            return -1;
        }
        public bool IsNode1<TN>(GraphNode<TN> node)
        {
            return node.Id == Node1;
        }
        public bool IsNode2<TN>(GraphNode<TN> node)
        {
            return node.Id == Node2;
        }
        public bool Connects<TN>(GraphNode<TN> node)
        {
            return IsNode1(node) || IsNode2(node);
        }
        /// <summary>
        /// True when the two edges share an end node; an edge does not connect to itself.
        /// </summary>
        public bool Connects(GraphEdge<T> edge)
        {
            if (edge.Id == Id)
                return false;
            return edge.Node1 == Node1 || edge.Node1 == Node2 || edge.Node2 == Node1 || edge.Node2 == Node2;
        }
        /// <summary>
        /// True when the other edge starts where this edge ends.
        /// </summary>
        public bool ConnectAtNode2(GraphEdge<T> other)
        {
            return other.Node1 == Node2;
        }
        /// <summary>
        /// True when the other edge ends where this edge starts.
        /// </summary>
        public bool ConnectAtNode1(GraphEdge<T> other)
        {
            return other.Node2 == Node1;
        }

        public override string ToString()
        {
            return string.Format("Edge Id:{0} {1}->{2} Value:{3}", Id, Node1, Node2, Value);
        }
        public override bool Equals(object obj)
        {
            if (obj is GraphEdge<T>)
            {
                GraphEdge<T> other = (GraphEdge<T>)obj;
                return this.Id == other.Id;
            }
            else
                return false;
        }
        public override int GetHashCode()
        {
            return Id;
        }
    }
}

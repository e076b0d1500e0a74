/*
 * Holds a node's payload and the ids of its edges, with an id that stays -1 until set within the
 * assembly.
 */
using System.Collections.Generic;

namespace GraphData
{
    public class GraphNode<T>
    {
        internal List<int> Edges;
        public int Key { get => Id; }
        internal int Id = -1;
        public int NumEdges { get => Edges.Count; }
        public T Value { set; get; }

        public GraphNode(T value)
        {
            Edges = new List<int>();
            this.Value = value;
        }
        /// <summary>
        /// Copies the edge id list into a new list, so later edge changes on either node leave the
        /// other untouched.
        /// </summary>
        public GraphNode(GraphNode<T> node)
        {
            this.Edges = new List<int>(node.Edges);
            this.Value = node.Value;
            this.Id = node.Id;
        }

        public override string ToString()
        {
            return string.Format("Node Id:{0} Value:{1}", Id, Value);
        }
        internal void AddEdge<T1>(GraphEdge<T1> edge)
        {
            if (!Edges.Contains(edge.Id))
                Edges.Add(edge.Id);
        }
        /// <summary>
        /// Equality and hashing use only the id, so two nodes still at -1 compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is GraphNode<T>)
            {
                GraphNode<T> other = (GraphNode<T>)obj;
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

using System;
using System.Collections.Generic;
using System.Linq;

namespace GraphData
{
    /// <summary>
    /// The base list holds node keys and EdgeList holds edge keys. For a connected path, the number
    /// of nodes is always one more than the number of edges.
    /// </summary>
    public class GraphPath : List<int>
    {
        /// <summary>
        /// Contains the edges that are included in this path. Guaranteed not to be null.
        /// </summary>
        internal List<int> EdgeList;
        /// <summary>
        /// A class representing a path made up of Edges. Note that this path functions as a Dictionary Value, any changes to this will not be reflected in any graph.
        /// </summary>
        public GraphPath()
        {
            EdgeList = new List<int>();

        }
        /// <summary>
        /// Get an edge at an index.
        /// </summary>
        /// <param name="index">the zero based index of the edge.</param>
        /// <returns>The key for the edge used the Graph that created this.</returns>
        public int GetEdge(int index)
        {
            return EdgeList[index];
        }
        internal int Id = -1;
        public int Key { get => Id; }
        /// <summary>
        /// Hidden so callers go through Add(GraphEdge) or Add(GraphNode), which keep the nodes and
        /// edges in step.
        /// </summary>
        protected new void Add(int nodeKey)
        {
            base.Add(nodeKey);
        }
        protected new void AddRange(IEnumerable<int> nodeKeys)
        {
            base.AddRange(nodeKeys);
        }
        /// <summary>
        /// The last edge in the path.
        /// </summary>
        public int LastEdge
        {
            get
            {
                int count = EdgeList.Count;
                return count == 0 ? -1 : EdgeList[count - 1];
            }
        }
        /// <summary>
        /// The last node in the path.
        /// </summary>
        public int Last { get { int count = base.Count; return count == 0 ? -1 : base[count - 1]; } }
        /// <summary>
        /// The first node in the path.
        /// </summary>
        public new int First { get => Count > 0 ? base[0] : -1; }
        /// <summary>
        /// reverse the nodes and edges in this path
        /// </summary>
        public new void Reverse()
        {
            base.Reverse();
            EdgeList.Reverse();
        }
        /// <summary>
        /// Return a new graph path that is opposite to this. This method won't affect this path.
        /// </summary>
        /// <returns></returns>
        public GraphPath CreateReversed()
        {
            // Uses the copy constructor, so the new path has its own node and edge lists.
            GraphPath reversed = new GraphPath(this);
            reversed.Reverse();
            return reversed;
        }
        public new void Clear()
        {
            base.Clear();
            EdgeList.Clear();

        }
        private void AddRangeByCommonEdge(GraphPath other)
        {
            int count = other.Count;
            // The other path's first edge and its last edge are dropped, and so are its first two
            // nodes. For example, other = nodes 1,2,3,4 with edges a,b,c adds edge b and nodes
            // 3,4.
            EdgeList.AddRange(other.EdgeList.GetRange(1, count - 2));
            base.AddRange(other.GetRange(2, count - 2));
        }
        private void AddRangeByCommonNode(GraphPath other)
        {
            int count = other.Count;
            EdgeList.AddRange(other.EdgeList);
            // The shared node appears once: other's first node is skipped, and all of its edges
            // are kept.
            base.AddRange(other.GetRange(1, count - 1));
        }
        public bool Join(GraphPath other, out GraphPath joined)
        {
            // Shared-edge cases are tested first; only if no end edges match are the end nodes
            // compared. Each case orients the two paths so that the shared end sits in the middle
            // of the joined path.
            if (this.LastEdge == other.LastEdge)
            {
                joined = new GraphPath(this);
                GraphPath reversedPath = new GraphPath(other);
                reversedPath.Reverse();
                joined.AddRangeByCommonEdge(reversedPath);
                return true;
            }
            else if (this.LastEdge == other.EdgeList[0])
            {
                joined = new GraphPath(this);
                joined.AddRangeByCommonEdge(other);
                return true;

            }
            else if (this.EdgeList[0] == other.EdgeList[0])
            {
                joined = new GraphPath(other);
                joined.Reverse();
                joined.AddRangeByCommonEdge(this);
                return true;
            }
            else if (this.EdgeList[0] == other.LastEdge)
            {
                joined = new GraphPath(other);
                joined.AddRangeByCommonEdge(this);
                return true;
            }
            else if (this[Count - 1] == other[other.Count - 1])
            {
                joined = new GraphPath(this);
                GraphPath reversedPath = new GraphPath(other);
                reversedPath.Reverse();
                joined.AddRangeByCommonNode(reversedPath);
                return true;
            }
            else if (this[Count - 1] == other[0])
            {
                joined = new GraphPath(this);
                joined.AddRangeByCommonNode(other);
                return true;
            }
            else if (this[0] == other[0])
            {
                joined = new GraphPath(other);
                joined.Reverse();
                joined.AddRangeByCommonNode(this);
                return true;

            }
            else if (this[0] == other[other.Count - 1])
            {
                joined = new GraphPath(other);
                joined.AddRangeByCommonNode(this);
                return true;
            }
            else
            {

                joined = null;
                return false;
            }

        }
        public void SplitByNode(int nodeKey, out GraphPath path1, out GraphPath path2)
        {
            // If nodeKey is not on the path, nodeIx is -1 and the GetRange calls throw.
            int nodeIx = this.FindIndex(i => i == nodeKey);
            // The split node ends path1 and also starts path2.
            path1 = new GraphPath(GetRange(0, nodeIx + 1));
            path1.EdgeList = this.EdgeList.GetRange(0, nodeIx);

            path2 = new GraphPath(GetRange(nodeIx, Count - nodeIx));
            path2.EdgeList = this.EdgeList.GetRange(nodeIx, Count - nodeIx - 1);
        }
        public bool SplitByEdge<T>(GraphEdge<T> edge, out GraphPath path1, out GraphPath path2, out GraphPath path3)
        {
            int index1 = this.IndexOf(edge.Node1);
            int index2 = this.IndexOf(edge.Node2);
            path1 = new GraphPath();
            path2 = new GraphPath();
            path3 = new GraphPath();
            if (index1 < 0 || index2 < 0)
                return false;
            int firstIndex, secondIndex;
            if (index1 > index2)
            {
                firstIndex = index2;
                secondIndex = index1;
            }
            else
            {
                secondIndex = index2;
                firstIndex = index1;
            }

            // For a closed path, the segment that wraps past the start is added back onto path1,
            // so only two pieces are produced and path3 stays empty.
            bool closed = IsClosed();
            bool found1 = false;
            bool found2 = false;

            // Walks each node together with the edge that leaves it; the final node is handled
            // after the loop.
            int count = Count - 1;
            for (int i = 0; i < count; i++)
            {
                int nodeKey = base[i];
                int edgeKey = EdgeList[i];
                if (!found1 && i == firstIndex)
                {
                    found1 = true;
                    path1.Add(nodeKey);
                    path1.EdgeList.Add(edge.Id);
                }
                if (!found2 && i == secondIndex)
                {
                    found2 = true;
                    path2.Add(nodeKey);
                    // The edge closes path2 on a closed path; on an open path it ends path1 here.
                    if (closed)
                    {
                        path2.EdgeList.Add(edge.Id);
                        path2.Add(base[firstIndex]);
                    }
                    else
                        path1.Add(nodeKey);
                }
                if (!found1)
                {
                    path1.Add(nodeKey);
                    path1.EdgeList.Add(edgeKey);

                }
                else if (!found2)
                {
                    path2.Add(nodeKey);
                    path2.EdgeList.Add(edgeKey);
                }
                else if (closed)
                {
                    path1.Add(nodeKey);
                    path1.EdgeList.Add(edgeKey);
                }
                else
                {
                    path3.Add(nodeKey);
                    path3.EdgeList.Add(edgeKey);
                }
            }

            if (!closed)
            {
                // An edge that ends at the last node is not met in the loop, which stops before
                // that node.
                if (!found2)
                {
                    path1.Add(this.Last);
                    path2.Add(this.Last);
                }
                path3.Add(this.Last);
            }
            else
                path1.Add(path1[0]);
            return true;
        }
        /// <summary>
        /// Returns false when the edge touches neither end of the path; the edge is still appended
        /// in that case, leaving the path disconnected.
        /// </summary>
        public bool Add<T>(GraphEdge<T> edge)
        {
            if (Count == 0)
            {
                base.Add(edge.Node1); base.Add(edge.Node2); EdgeList.Add(edge.Id);
                return true;
            }
            else if (base[Count - 1] == edge.Node1)
            {
                EdgeList.Add(edge.Id); base.Add(edge.Node2);
                return true;
            }
            else if (base[Count - 1] == edge.Node2)
            {
                EdgeList.Add(edge.Id); base.Add(edge.Node1);
                return true;
            }
            else if (base[0] == edge.Node2)
            {
                // Inserting at the front keeps the edge at index i lying between node i and node
                // i+1.
                EdgeList.Insert(0, edge.Id); Insert(0, edge.Node1);
                return true;
            }
            else if (base[0] == edge.Node1)
            {
                EdgeList.Insert(0, edge.Id); Insert(0, edge.Node2);
                return true;
            }
            else
            {
                EdgeList.Add(edge.Id); base.Add(edge.Node1); base.Add(edge.Node2);
                return false;
            }
        }
        public bool Add<T>(GraphNode<T> node)
        {
            if (node.Id == -1)
                return false;
            // Refuses to add the same node twice in a row. The node is added without any edge.
            if (node.Id == Last)
                return false;
            base.Add(node.Id);
            return true;

        }
        public int Remove<T>(GraphEdge<T> edge)
        {
            return EdgeList.RemoveAll(i => i == edge.Id);
        }
        public void RemoveLast()
        {
            // For a closed path, the shared start and end node is removed from both ends, together
            // with both end edges.
            if (IsClosed())
            {
                RemoveAt(0);
                RemoveAt(Count - 1);
                EdgeList.RemoveAt(0);
                if (EdgeList.Count > 0)
                    EdgeList.RemoveAt(EdgeList.Count - 1);
            }
            else
            {
                RemoveAt(Count - 1);
                if (EdgeList.Count > 0)
                    EdgeList.RemoveAt(EdgeList.Count - 1);
            }
        }
        public void RemoveFirst()
        {
            if (IsClosed())
            {
                RemoveAt(0);
                RemoveAt(Count - 1);
                EdgeList.RemoveAt(0);
                if (EdgeList.Count > 0)
                    EdgeList.RemoveAt(EdgeList.Count - 1);
            }
            else
            {
                RemoveAt(0);
                if (EdgeList.Count > 0)
                    EdgeList.RemoveAt(0);
            }
        }
        internal bool SameOrder(GraphPath path)
        {
            int lastIndex = -1;
            foreach (int key in path)
            {
                // Nodes that this path does not contain are ignored. Only the relative order of
                // the shared nodes is checked.
                int index = IndexOf(key);
                if (index == -1)
                    continue;
                else if (index < lastIndex)
                    return false;
                lastIndex = index;
            }
            return true;
        }
        public GraphPath(GraphPath path) : base(path)
        {
            EdgeList = new List<int>(path.EdgeList);
        }
        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;

            if (obj is GraphPath other)
            {
                // Comparison uses the node sequence only, so two paths with the same nodes but
                // different edges count as equal.
                return ToString().Equals(other.ToString());
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Determines wether this path loops back to its first node. The path has to have 3 nodes or more to be considered closed
        /// </summary>
        /// <returns></returns>
        public bool IsClosed()
        {
            if (Count < 3)
                return false;
            return base[0] == base[Count - 1];
        }
        /// <summary>
        /// Determines wether any node has itseft as an interior node
        /// </summary>
        /// <returns></returns>
        public bool IsIntersecting()
        {
            if (Count < 4)
                return false;
            // The first node may repeat once, because it reappears as the last node when the path
            // is closed.
            return this.GroupBy(x => x).Any(g => g.Count() > (g.Key == First && IsClosed() ? 2 : 1));
        }
        /// <summary>
        /// Determines wether this path uses one edge more than once.
        /// </summary>
        /// <returns></returns>
        public bool Overlapping()
        {
            if (Count < 2)
                return false;
            return EdgeList.GroupBy(x => x).Any(g => g.Count() > 1);

        }
        public override string ToString()
        {
            return string.Join(",", this);
        }
        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
        protected GraphPath(IEnumerable<int> indices) : base(indices)
        {
        }
        public static GraphPath Init<T>(GraphEdge<T> edge)
        {
            GraphPath path = new GraphPath();
            path.Add(edge);
            return path;
        }
        public bool IsCoincide(GraphPath path)
        {
            // Throws rather than returning false when either path has fewer than two nodes.
            if (Count < 2 || path.Count < 2)
                throw new Exception("Invalid Path");
            if (Count != path.Count)
                return false;

            if (Equals(path))
                return true;
            else if (IsClosed())
            {
                if (path.IsClosed())
                    return ToString().Equals(path.CreateReversed().ToString());
                else
                    return false;

            }

            else
            {
                int startIndex = path.FindIndex(i => i == base[0]);
                if (startIndex == -1)
                    return false;

                int			nextIndex = path.FindIndex(i => i == base[1]);
                if (nextIndex == -1)
                    return false;

                // Direction is +1 or -1 when base[0] and base[1] are adjacent in path. Indexes
                // wrap within 1..Count-2, which skips the repeated end node of a loop.
                int direction = nextIndex - startIndex;
                int index = nextIndex + direction;

                for (int i = 2; i < Count; i++)
                {
                    if (index > Count - 1)
                        index = 1;
                    if (index < 0)
                        index = Count - 2;
                    if (this[i] != path[index])
                        return false;
                    index += direction;
                }

            }

            return true;
        }
        public bool IncludeEdges(GraphPath path)
        {
            return path.EdgeList.All(i => this.EdgeList.Contains(i));
        }
        public bool HasEdge(int edgeKey)
        {
            return this.EdgeList.Contains(edgeKey);
        }
        public bool IncludeNodes(GraphPath path)
        {
            return path.All(i => Contains(i));
        }

        public bool DoesOverlap(GraphPath path)
        {
            return EdgeList.Intersect(path.EdgeList).Any();
        }

        internal IComparer<int> GetEdgeComparer()
        {
            return new PathEdgeComparer(this);
        }
        private class PathEdgeComparer : IComparer<int>
        {
            List<int> _edgeList;
            bool _isClosed;
            int _lastIndex = 0;

            public PathEdgeComparer(GraphPath path)
            {
                _edgeList = path.EdgeList;
                _isClosed = path.IsClosed();
                // The index of the last edge: a path with N nodes has N-2 as its final edge index.
                _lastIndex = path.Count - 2;
            }
            public int Compare(int x, int y)
            {
                int xindex = _edgeList.IndexOf(x);
                int yindex = _edgeList.IndexOf(y);
                // On a closed path, the first edge sorts after the last edge so that the
                // wrap-around is ordered correctly.
                if (xindex == 0 && yindex == _lastIndex && _isClosed)
                {
                    return 1;
                }
                else if (xindex == _lastIndex && yindex == 0 && _isClosed)
                {
                    return -1;
                }
                else if (xindex == -1)
                {
                    if (yindex == -1)
                        return 0;
                    else
                        return 1;
                }
                else
                {
                    if (yindex == -1)
                        return -1;
                    else
                    {
                        if (xindex > yindex)
                            return 1;
                        else if (xindex < yindex)
                            return -1;
                        else
                            return 0;
                    }

                }
            }
        }
        public void Turncate(int nodeKey)
        {
            int index = this.IndexOf(nodeKey);
            if (index == -1)
                return;
            if (index == Count - 1)
                return;
            RemoveRange(index + 1, Count - index - 1);
            // Edges from index onward are dropped, so the kept node at index becomes the last node
            // and has no outgoing edge.
            if (EdgeList.Count > 0)
                EdgeList.RemoveRange(index, EdgeList.Count - index);
        }
        /// <summary>
        /// Generates an enumerator that goes through the graph path, yielding nodes in order from first to last. The functionality of this method is limited if the graph path is intersecting.
        /// </summary>
        /// <returns>
        ///      An enumerable of a 3 containers containing both indexes of nodes that pass through an edge, in that order. The third container is the index of the edge. 
        /// </returns>
        public IEnumerable<int[]> GetKeyEnumerable()
        {
            for (int i = 0; i < this.Count - 1; i++)
            {
                // Relies on EdgeList[i] being the edge that joins node i to node i+1.
                yield return new int[] { this[i], this[i + 1], EdgeList[i] };
            }
        }
        public int[] GetNodesByEdge(int edgeKey)
        {
            int edgeIx = EdgeList.IndexOf(edgeKey);
            if (edgeIx == -1)
                return null;
            return new[] { this[edgeIx], this[edgeIx + 1] };
        }
        /// <summary>
        /// Gets the adjacent nodes of a node along this path.
        /// </summary>
        /// <param name="nodeKey">The node whose adjacent nodes will be returned</param>
        /// <param name="previous">Gets the node that comes before the given node. If either the given node does not belong to this path, or if there is no node before the given node in this path, this value will be set to -1. For closed paths where the given node is the first and last node in the path, this value will be the second to last node of this path (<seealso cref="IsClosed"/>).</param>
        /// <param name="next">Gets the node that comes after the given node. If either the given node does not belong to this path, or if there is no node after the given node in this path, this value will be set to -1. For closed paths where the given node is the first and last node in the path, this value will be the second node in this path because it is located after the first node if the path is defined without looping back, <seealso cref="IsClosed"/></param>
        public void GetAdjacentNodes(int nodeKey, out int previous, out int next)
        {
            int index = IndexOf(nodeKey);
            previous = -1;
            next = -1;
            if (index == -1)
                return;
            bool closed = IsClosed();
            int nextIx = index + 1;
            if (nextIx == Count)
            {
                //Found Node at End
                if (closed)
                    next = this[1];
            }
            else
            {
                next = this[nextIx];
            }

            int previousIx = index - 1;
            if (previousIx == -1)//First Node
            {
                if (closed)
                {
                    // Count-2 is used because Count-1 holds the first node again.
                    previous = this[Count - 2];
                }
            }
            else
            {
                previous = this[previousIx];
            }
        }

        public void GetEdgesByNode(int nodeKey, out int previous, out int next)
        {
            int index = IndexOf(nodeKey);
            previous = -1;
            next = -1;
            if (index == -1)
                return;
            bool closed = IsClosed();
            int nextIx = index;
            int length = EdgeList.Count;

            // Node index i leaves by edge i, so a node at the edge count is the last node and has
            // no next edge unless the path is closed.
            if (nextIx == length)
            {
                //Found Node at End
                if (closed)
                    next = EdgeList[0];
            }
            else
            {
                next = EdgeList[nextIx];
            }
            int previousIx = index - 1;
            if (previousIx == -1)//First Node
            {
                if (closed)
                {

                    previous = EdgeList[length - 1];
                }
            }
            else
            {
                previous = EdgeList[previousIx];
            }
        }
    }
}

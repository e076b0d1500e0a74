using System;
using System.Collections.Generic;
using System.Linq;

namespace GraphData
{
    /// <summary>
    /// A graph that also holds paths made up of its edges.
    /// </summary> 
    public class MapGraph<T1, T2> : Graph<T1, T2>
    {
        internal Dictionary<int, GraphPath> Paths;

        public MapGraph() : base()
        {
            Paths = new Dictionary<int, GraphPath>();
        }
        public int NumPaths { get => Paths.Count; }
        public GraphPath[] PathArray { get => Paths.Values.ToArray(); }
        int _lastPathKeyAdded = -1;
        public int AddPath(int key, GraphPath path)
        {
            // Only paths that have edges are checked against the graph; a path with no edges is
            // always accepted.
            if (path.EdgeList.Any())
                if (!Check(path))
                    throw new Exception("One or multiple segments are not part of this graph");

            // A path that already has an Id belongs to some graph, so a copy is stored instead and
            // the original's Id is left unchanged.
            if (!(path.Id == -1))
                path = new GraphPath(path);
            path.Id = key;
            // Throws if the key is already in use.
            Paths.Add(key, path);
            if (_lastPathKeyAdded < key)
                _lastPathKeyAdded = key;
            // Returns the largest key added so far, which is not necessarily the key given.
            return _lastPathKeyAdded;
        }
        public void DeletePath(GraphPath path)
        {
            if (!Paths.ContainsKey(path.Id))
                return;
            Paths.Remove(path.Id);
        }
        /// <summary>
        /// Returns all the paths that use the given edge
        /// </summary>
        /// <param name="edge"></param>
        /// <returns>The paths that use that edge. Throws if the graph does not contain that edge</returns>
        public IEnumerable<GraphPath> GetPathByEdge(GraphEdge<T2> edge)
        {
            if (!this.EdgesDic.ContainsKey(edge.Id))
                throw new Exception("Edge does not belong to the graph");
            return Paths.Values.Where(p => p.EdgeList.Contains(edge.Id));
        }
        /// <summary>
        /// Returns all the paths that use the given node
        /// </summary>
        /// <param name="node"></param>
        /// <returns>The paths that use the given node. Throws if the graph does not contain that node</returns>
        public IEnumerable<GraphPath> GetPathByNode(GraphNode<T1> node)
        {
            if (!NodesDic.ContainsKey(node.Id))
                throw new Exception("Node does not belong to the graph");
            return Paths.Values.Where(p => p.Contains(node.Id));
        }

        public GraphPath GetPathByKey(int key)
        {
            return Paths[key];
        }

        public override int DeleteEdge(GraphEdge<T2> edge)
        {
            foreach (GraphPath path in PathArray)
            {
                // Removes only the edge keys from each path; the node lists are left unchanged.
                path.EdgeList.RemoveAll(i => i == edge.Id);
            }
            return base.DeleteEdge(edge);
        }
        public void SortPaths<T>(T[] keys)
        {
            GraphPath[] paths = PathArray;
            // keys must have the same length as Paths. Paths are reinserted in sorted order, and
            // enumeration order follows that order only as long as no paths are removed
            // afterwards.
            Array.Sort(keys, paths);
            Paths.Clear();
            foreach (GraphPath path in paths)
                Paths.Add(path.Id, path);
        }
    }

}

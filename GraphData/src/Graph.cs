/*
 * Stores a generic graph with T1 values on nodes and T2 values on edges, in two dictionaries keyed
 * by integer ids. Each node keeps a list of its edge ids and each edge names its two end nodes
 * (Node1, Node2), so every add and delete updates both sides. Automatic keys are taken one past
 * the highest key handed out, and markers for the first and last keys are kept current. Path
 * routines work on GraphPath, a list of node keys paired with an EdgeList of edge ids, to find
 * loops, connect nodes by short paths and splice or shrink paths. Loop extraction runs on a copy
 * made by the copy constructor and deletes from that copy as it goes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GraphData
{
	
	public class Graph<T1, T2>
	{
		/// <summary>
		/// Equality and hashing use only this id. Each instance gets a fresh one, including copies
		/// made by the copy constructor, so a copy never equals its source.
		/// </summary>
		private readonly string graphId = Guid.NewGuid().ToString();
		internal Dictionary<int, GraphNode<T1>>      NodesDic = null;
		internal Dictionary<int, GraphEdge<T2>>      EdgesDic = null;

		/// <summary>
		/// Both key helpers take the highest existing key plus one; Max throws on an empty
		/// dictionary, so they need at least one entry.
		/// </summary>
		private int NextNodeKey => (NodesDic.Keys.Max() + 1);
		private int NextEdgeKey => (EdgesDic.Keys.Max() + 1);

		#region Properties
		/// <summary>
		/// Highest node key handed out so far, or -1 when there is none; AddNode(value) takes this
		/// plus one. Example: an empty graph gives key 0, and after AddNodeAt(10, v) the next
		/// automatic key is 11.
		/// </summary>
		public int            LastNodeKeyAdded { get; private set; } = -1;

		/// <summary>
		/// Same -1 convention as LastNodeKeyAdded, for edge keys and for the first keys added;
		/// FirstEdge, LastEdge and FirstNode read these markers.
		/// </summary>
		int  _lastEdgeKeyAdded = -1;
		int  _firstEdgeKeyAdded = -1;
		int  _firstNodeKeyAdded = -1;

		public GraphNode<T1>[] NodeArray { get => NodesDic.Values.ToArray(); }
		public GraphEdge<T2>[] EdgeArray { get => EdgesDic.Values.ToArray(); }
		#endregion
		// <!-- Constructors Section -->
		public Graph()
		{
			NodesDic = new Dictionary<int, GraphNode<T1>>();
			EdgesDic = new Dictionary<int, GraphEdge<T2>>();
		}

		public Graph(Graph<T1, T2> graph)
		{
			// New node and edge objects are built through the GraphNode and GraphEdge copy
			// constructors and keyed by their Id. The key markers are copied too, so automatic
			// keys continue from the same point.
			NodesDic = graph.NodesDic.Values.ToDictionary(n => n.Id, n => new GraphNode<T1>(n));
			EdgesDic = graph.EdgesDic.Values.ToDictionary(e => e.Id, e => new GraphEdge<T2>(e));
			LastNodeKeyAdded = graph.LastNodeKeyAdded;
			_lastEdgeKeyAdded = graph._lastEdgeKeyAdded;
			_firstEdgeKeyAdded = graph._firstEdgeKeyAdded;
			_firstNodeKeyAdded = graph._firstNodeKeyAdded;
		}

		// <!-- Getting Nodes Section -->
		public GraphNode<T1>[] GetNodesByEdge(GraphEdge<T2> edge)
		{
			// Always returns two entries, in Node1, Node2 order, with null for an end node that is
			// not in this graph; AddEdge relies on this null check.
			return new[] {
						  NodesDic.ContainsKey(edge.Node1)? NodesDic[edge.Node1] : null,
						  NodesDic.ContainsKey(edge.Node2)? NodesDic[edge.Node2] : null
						} ;
		}

		public IEnumerable<GraphNode<T1>> GetNodesByPath(GraphPath path)
		{
			// Node keys of the path that are not in this graph are skipped silently, so the result
			// can be shorter than the path.
			return path.Where(i => NodesDic.ContainsKey(i)).Select(i=>NodesDic[i]);
		}

		public GraphNode<T1> GetNodeByKey(int nodeKey)
		{
			if (NodesDic.ContainsKey(nodeKey))
				return NodesDic[nodeKey];
			return null;
		}

		public IEnumerable<GraphNode<T1>> GetNodesByValue(T1 value)
		{
			return NodesDic.Values.Where(n => n.Value.Equals(value));
		}

		public IEnumerable<GraphNode<T1>> Nodes => NodesDic.Values;
		public IEnumerable<GraphEdge<T2>> Edges => EdgesDic.Values;

		public GraphEdge<T2> GetEdgeByKey(int edgeKey)
		{
			if (EdgesDic.ContainsKey(edgeKey))
				return EdgesDic[edgeKey];
			return null;
		}
		// <!-- Getting Edges Section -->
		public IEnumerable<GraphEdge<T2>> GetEdgesByNode(GraphNode<T1> node)
		{
			// Uses the id list stored on the node passed in, keeping only ids that exist in this
			// graph, so stale ids or ids from another graph are dropped.
			return node.Edges.Where(edgeId=>EdgesDic.ContainsKey(edgeId)).Select(edgeId => EdgesDic[edgeId]);
		}

		/// <summary>
		/// Returns only edges with both ends among the given nodes. A bit per edge key records the
		/// first sighting, and an edge is yielded when it is met again from its other end. The bit
		/// array starts at EdgeCount bits and grows when a key is past its end; that branch is
		/// always a first sighting. Example: for nodes {1,2} and edge 5 joining them, node 1 sets
		/// bit 5 and node 2 yields edge 5.
		/// </summary>
		private IEnumerable<GraphEdge<T2>> GetEdgesWithinNodes(IEnumerable<GraphNode<T1>> nodes)
		{
			var bits = new System.Collections.BitArray(EdgeCount);
			foreach (var n in nodes)
			{
				IEnumerable<GraphEdge<T2>> edges = GetEdgesByNode(n);
				foreach (var e in edges)
				{
					int k = e.Key;
					if (k > bits.Count - 1)
					{
						bits.Length = k + 1;
					}
					else if (bits[k]) // then this edge was already enumerated
					{
						yield return e;
					}
					bits[e.Key] = true;
				}
			}
		}

		public IEnumerable<GraphEdge<T2>> GetEdgesByNodes(IEnumerable<GraphNode<T1>> nodes, bool restrict = true)
		{
			// With restrict false, every edge touching any of the nodes is returned once;
			// otherwise only edges inside the node set are returned.
			if (!restrict)
				return nodes.SelectMany(n => GetEdgesByNode(n)).Distinct();
			else
			{
				return GetEdgesWithinNodes(nodes);
			}
		}

		/// <summary>
		/// Yields edges met exactly once over the nodes' edge lists, that is edges with only one
		/// end in the set. The first sighting stores 0 and each later one adds 1, so only a count
		/// of 0 passes. Example: edge 5 at nodes A and B, both listed, ends at 1 and is left out.
		/// </summary>
		public IEnumerable<GraphEdge<T2>> GetNonCommonEdgesByNodes(IEnumerable<GraphNode<T1>> nodes)
		{
			var counter = new Dictionary<int, int>();

			foreach(var n in nodes)
			{
				foreach (var edgeIndex in n.Edges)
				{
					if (counter.ContainsKey(edgeIndex))
						counter[edgeIndex]++;
					else
						counter.Add(edgeIndex, 0);
				}
			}

			foreach (var kpv in counter)
			{
				if (kpv.Value == 0)
					yield return EdgesDic[kpv.Key];
			}
		}

		public IEnumerable<GraphEdge<T2>> GetEdgesByPath(GraphPath path)
		{
			return path.EdgeList.Where(i => EdgesDic.ContainsKey(i)).Select(i => EdgesDic[i]);
		}

		public IEnumerable<GraphEdge<T2>> GetEdgesByNodes(GraphNode<T1> node1, GraphNode<T1> node2)
		{
			// Edges shared by both nodes' edge lists, in either direction; GetDirectEdgesByNodes
			// keeps only edges running from node1 to node2.
			return node1.
				   Edges.
				   Where(edgeId => EdgesDic.ContainsKey(edgeId)).
				   Intersect(node2.Edges.Where(edgeId=>EdgesDic.ContainsKey(edgeId))).
				   Select(edgeId => EdgesDic[edgeId]);
		}

		public IEnumerable<GraphEdge<T2>> GetDirectEdgesByNodes(GraphNode<T1> node1, GraphNode<T1> node2)
		{
			return node1.Edges.Where(edgeId => EdgesDic.ContainsKey(edgeId) && EdgesDic[edgeId].Node1 == node1.Key && EdgesDic[edgeId].Node2 == node2.Key).
						Select(edgeId => EdgesDic[edgeId]);
		}
		#region Getters

		public int EdgeCount => EdgesDic.Count;
		public int NodeCount => NodesDic.Count;
		/// <summary>
		/// The first/last properties map the -1 marker to null and otherwise look the key up in the
		/// dictionary.
		/// </summary>
		public GraphNode<T1> LastNode => LastNodeKeyAdded == -1 ? null : NodesDic[LastNodeKeyAdded];
		public GraphEdge<T2> LastEdge => _lastEdgeKeyAdded == -1 ? null : EdgesDic[_lastEdgeKeyAdded];
		public GraphEdge<T2> FirstEdge => _firstEdgeKeyAdded == -1 ? null : EdgesDic[_firstEdgeKeyAdded];
		public GraphNode<T1> FirstNode => _firstNodeKeyAdded == -1 ? null : NodesDic[_firstNodeKeyAdded];
		#endregion

		#region "node"
		// <!-- Adding nodes Section -->
		internal virtual int AddNode(GraphNode<T1> node)
		{
			// With Id -1 the node object itself is stored under a new automatic key. With an
			// explicit Id a copy is stored, and -1 is returned when that key is already taken.
			if (node.Id == -1)
			{
				node.Id = ++LastNodeKeyAdded;
				if (_firstNodeKeyAdded == -1)
					_firstNodeKeyAdded = node.Id;
				NodesDic.Add(node.Id, node);
				return LastNodeKeyAdded;
			}
			else
			{
				GraphNode<T1> nodeCopy = new GraphNode<T1>(node);
				if (NodesDic.ContainsKey(node.Id))
					return -1;
				// As in AddNodeAt, the last key only moves upward, so a later -1 insert takes a free
				// key.
				if (LastNodeKeyAdded < nodeCopy.Id)
					LastNodeKeyAdded = nodeCopy.Id;
				if (_firstNodeKeyAdded == -1)
					_firstNodeKeyAdded = node.Id;
				NodesDic.Add(node.Id, nodeCopy);
				return node.Id;
			}
		}

		
		public void AddNode(Graph<T1, T2> parentGraph, GraphNode<T1> node)
		{
			// The node keeps its key from parentGraph and AddNodeAt returns null if that key is
			// taken, hence the throw. Each parent edge is then copied with its own key, but only
			// when its other end is already here. Adding nodes one by one therefore rebuilds the
			// edges among them, each edge appearing when its second end arrives.
			GraphNode<T1> n = AddNodeAt(node.Key, node.Value);
			if (n == null)
				throw new Exception("node already exist");
			foreach (int edgeIndex in node.Edges)
			{
				if (parentGraph.EdgesDic.ContainsKey(edgeIndex))
				{
					GraphEdge<T2> edge = parentGraph.EdgesDic[edgeIndex];
					int oppositeNodeId = edge.GetOppositeNodeId(node);
					if (NodesDic.ContainsKey(oppositeNodeId))
					{
						AddEdgeAt(edgeIndex, edge.Value, edge.Node1, edge.Node2);
					}
				}
			}
		}

		public GraphNode<T1> AddNodeAt(int key, T1 value)
		{
			// Returns null instead of throwing for a taken key. Raising LastNodeKeyAdded keeps
			// later automatic keys clear of this one.
			if (NodesDic.ContainsKey(key))
				return null;
			GraphNode<T1> node = new GraphNode<T1>(value);
			node.Id = key;
			if (_firstNodeKeyAdded == -1)
				_firstNodeKeyAdded = node.Id;
			if (LastNodeKeyAdded < key)
				LastNodeKeyAdded = key;
			NodesDic.Add(node.Id, node);
			return node;
		}

		public GraphNode<T1> AddNode(T1 value)
		{
			GraphNode<T1> node = new GraphNode<T1>(value);
			// The new key is always past every key handed out, since AddNodeAt, AddNode and
			// DeleteNode keep LastNodeKeyAdded at or above the highest live key.
			node.Id = ++LastNodeKeyAdded;
			if (_firstNodeKeyAdded == -1)
				_firstNodeKeyAdded = node.Id;
			NodesDic.Add(node.Id, node);
			return node;
		}
		#endregion

		#region "edge"
		// <!-- Adding edges Section -->
		internal virtual int AddEdge(GraphEdge<T2> edge)
		{
			// Throws when either end node is missing or the explicit Id is taken. Id -1 takes the
			// next automatic key. The edge object passed in is stored and registered on both end
			// nodes.
			GraphNode<T1>[] nodes = GetNodesByEdge(edge);
			if (nodes[0] == null || nodes[1] == null)
				throw new Exception("One or both nodes of this edge do not exist in the graph");

			if (edge.Id != -1)
			{
				if (EdgesDic.ContainsKey(edge.Id))
					throw new Exception("Edge with the same key exist");
				if (edge.Id > _lastEdgeKeyAdded)
				{
					_lastEdgeKeyAdded = edge.Id;
				}
			}
			else
			{
				edge.Id = ++_lastEdgeKeyAdded;
			}
			if (_firstEdgeKeyAdded == -1)
				_firstEdgeKeyAdded = edge.Id;
			EdgesDic.Add(edge.Id, edge);
			nodes[0].AddEdge(edge);
			nodes[1].AddEdge(edge);
			return edge.Id;
		}

		public bool AddEdgeAt(int key, T2 value, int node1Key, int node2Key)
		{
			// Returns false rather than throwing, on a taken key or a missing end node; Weld and
			// AddNode(parentGraph, node) reuse freed or existing keys through this method.
			if (EdgesDic.ContainsKey(key))
				return false;
			if (!NodesDic.ContainsKey(node1Key) || !NodesDic.ContainsKey(node2Key))
				return false;
			GraphEdge<T2> edge = new GraphEdge<T2>(value, node1Key, node2Key);
			edge.Id = key;
			if (_firstEdgeKeyAdded == -1)
				_firstEdgeKeyAdded = key;
			EdgesDic.Add(key, edge);
			NodesDic[node1Key].AddEdge(edge);
			NodesDic[node2Key].AddEdge(edge);
			if (_lastEdgeKeyAdded < key)
				_lastEdgeKeyAdded = key;
			return true;
		}

		
		public GraphEdge<T2> AddEdge(T2 value, GraphNode<T1> node1, GraphNode<T1> node2)
		{
			// NodeExist checks the key and the value, so node objects from another graph with the
			// same key and value pass. The new edge id is recorded on the two node objects passed
			// in.
			if (!NodeExist(node1) || !NodeExist(node2))
				throw new Exception("Node does not exist in the graph");

			GraphEdge<T2> edge = new GraphEdge<T2>(value, node1.Id, node2.Id);
			edge.Id = ++_lastEdgeKeyAdded;
			if (_firstEdgeKeyAdded == -1)
				_firstEdgeKeyAdded = edge.Id;
			EdgesDic.Add(edge.Id, edge);
			node1.AddEdge(edge);
			node2.AddEdge(edge);
			return edge;
		}

		public GraphEdge<T2> AddEdgeIfUnique(T2 value, GraphNode<T1> node1, GraphNode<T1> node2, out bool exist)
		{
			// Any existing edge between the two nodes, in either direction, counts as a match;
			// exist tells the caller whether the returned edge was found or newly made.
			GraphEdge<T2> edge = GetEdgesByNodes(node1, node2).FirstOrDefault();
			if (edge == null)
			{
				exist = false;
				return AddEdge(value, node1, node2);
			}
			exist = true;
			return edge;
		}

		public bool NodeExist(GraphNode<T1> node)
		{
			if (NodesDic.ContainsKey(node.Id))
				return NodesDic[node.Id].Value.Equals(node.Value);
			return false;
		}
		// <!-- Deleting nodes Section -->
		public int DeleteNode(GraphNode<T1> node)
		{
			// The edge ids are copied first because DeleteEdge removes ids from node.Edges, and
			// changing a List while a foreach walks it throws.
			List<int> connectedEdges = new List<int>(node.Edges);
			foreach (var i in connectedEdges)
			{
				DeleteEdge(EdgesDic[i]);
			}
			NodesDic.Remove(node.Id);

			if (LastNodeKeyAdded == node.Id)
			{
				if (NodesDic.Count == 0)
					LastNodeKeyAdded = -1;
				else
					LastNodeKeyAdded = NodesDic.Keys.Max();
			}

			// The new first marker is whatever key the dictionary enumerates first, which is not
			// necessarily the smallest key.
			if (_firstNodeKeyAdded == node.Id)
			{
				if (NodesDic.Count == 0)
					_firstNodeKeyAdded = -1;
				else
					_firstNodeKeyAdded = NodesDic.Keys.FirstOrDefault();
			}
			return node.Id;
		}

		public void DeleteNodeAt(int index)
		{
			if (NodesDic.ContainsKey(index))
				DeleteNode(NodesDic[index]);
		}

		protected void DeleteNodes(List<int> nodeKeys)
		{
			// GroupBy removes duplicate edge keys; it reads its whole source on the first step of
			// the foreach, so the EdgesDic scan is finished before DeleteEdge starts removing
			// entries.
			var edges = nodeKeys.SelectMany(i => EdgesDic.Where(e => e.Value.Node1 == i || e.Value.Node2 == i)).GroupBy(k => k.Key).Select(i => i.Key);
			foreach (var i in edges)
			{
				DeleteEdge(EdgesDic[i]);
			}
			foreach (var i in nodeKeys.Where(i => NodesDic.ContainsKey(i)))
			{
				NodesDic.Remove(i);
			}

		}

		// <!-- Deleting edges Section -->
		public virtual int DeleteEdge(GraphEdge<T2> edge)
		{
			// The edge id is removed from both end nodes' lists before the dictionary entry, so
			// nodes never keep an id for a deleted edge; both end nodes must be present.
			GraphNode<T1>[] nodes = GetNodesByEdge(edge);
			nodes[0].Edges.Remove(edge.Id);
			nodes[1].Edges.Remove(edge.Id);
			EdgesDic.Remove(edge.Id);

			// When the highest edge key is deleted, the marker drops to the highest remaining key,
			// or -1 when no edges remain, so automatic keys restart just above it.
			if (_lastEdgeKeyAdded == edge.Id)
			{
				if (EdgesDic.Count == 0)
					_lastEdgeKeyAdded = -1;
				else
					_lastEdgeKeyAdded = EdgesDic.Keys.Max();
			}

			if (_firstEdgeKeyAdded == edge.Id)
			{
				if (EdgesDic.Count == 0)
					_firstEdgeKeyAdded = -1;
				else
					_firstEdgeKeyAdded = EdgesDic.Keys.FirstOrDefault();
			}
			return edge.Id;
		}

		public void DeleteIsolatedNodes()
		{
			// GetIsolatedNodes returns an array, so deleting nodes during the loop does not
			// disturb the enumeration.
			var nodes = GetIsolatedNodes();
			foreach (var node in nodes)
			{
				// DeleteNode also moves the first and last node markers off a removed node.
				DeleteNode(node);
			}
		}
		#endregion

		#region relations
		public bool EdgeExist(GraphEdge<T2> edge)
		{
			// An edge counts as present only when its key exists and the stored value equals the
			// given value.
			if (EdgesDic.ContainsKey(edge.Id))
				return EdgesDic[edge.Id].Value.Equals(edge.Value);
			return false;
		}

		public GraphNode<T1> GetOppositeNode(GraphEdge<T2> edge, GraphNode<T1> node)
		{
			// A -1 from GetOppositeNodeId is returned as null; any other id is looked up directly
			// and must exist.
			int id = edge.GetOppositeNodeId(node);
			if (id == -1)
				return null;
			return NodesDic[id];
		}

		public IEnumerable<GraphNode<T1>> GetNeighbourNodes(GraphNode<T1> node)
		{
			IEnumerable<GraphEdge<T2>> edges = GetEdgesByNode(node);
			// Distinct keeps a neighbour reached through several parallel edges only once.
			return edges.Select(e => GetOppositeNode(e, node)).Distinct();
		}

		public IEnumerable<GraphEdge<T2>> GetNeighbourEdges(GraphEdge<T2> edge) 
		{
			// The three edge-relation queries scan every edge and compare it with the GraphEdge
			// methods Connects, ConnectAtNode2 or ConnectAtNode1.
			return EdgesDic.Values.Where(e => e.Connects(edge));
		}

		public IEnumerable<GraphEdge<T2>> GetOutgoingEdges(GraphEdge<T2> edge) // edge is the source edge
		{
			return EdgesDic.Values.Where(e => edge.ConnectAtNode2(e));
		}

		public IEnumerable<GraphEdge<T2>> GetIncominEdges(GraphEdge<T2> edge)
		{
			return EdgesDic.Values.Where(e => edge.ConnectAtNode1(e));
		}
		#endregion

		public IEnumerable<GraphNode<T1>> GetAllConnectedNodes(GraphNode<T1> node)
		{
			// Bits are indexed by node key, so the array spans 0 to the highest key, and the graph
			// must not be empty. The start node is marked only when a neighbour reaches back to
			// it, so an isolated start node returns an empty result. Example: with edge A-B, B is
			// marked first, then A from B.
			System.Collections.BitArray connectedNodes = new System.Collections.BitArray(NodesDic.Keys.Max() + 1);
			findAllConnectedNodes(node, connectedNodes);
			return NodesDic.Where(kpv => connectedNodes[kpv.Key]).Select(kpv => kpv.Value);
		}

		public void GetLoops(GraphNode<T1> node, out List<GraphPath> closedLoops)
		{
			// Each edge at the node seeds a one-edge path, and FindLoops grows these paths until
			// closed loops are found.
			var paths = GetEdgesByNode(node).Select(GraphPath.Init).ToList();
			closedLoops = new List<GraphPath>();
			FindLoops(paths, closedLoops);
		}

		// <!-- Path Restoration -->
		public GraphNode<T1>[] GetIsolatedNodes()
		{
			return NodesDic.Values.Where(n => n.Edges.Count == 0).ToArray();
		}

		public void SortEdges(GraphPath path)
		{
			// An open path sorts the edge lists of all its nodes but the last; a closed path sorts
			// every entry. The sort changes the order in which GetEdgesByNode returns those edges.
			int len = path.IsClosed() ? 0 : 1;
			var comparer = path.GetEdgeComparer();
			for (var i = 0; i < path.Count - len; i++)
			{ 
				var node = NodesDic[path[i]];
				node.Edges.Sort(comparer);
			}
				
		}

		#region paths handling
		// <!-- Path Related functions  -->
		// <!-- Extracting loops from graph -->
		private void findAllConnectedNodes(GraphNode<T1> node, System.Collections.BitArray connectedNodesKeys)
		{
			// Recursive depth-first marking; a node's bit is set before recursing into it, so each
			// node is expanded at most once.
			var neighbourNodes = GetNeighbourNodes(node);
			foreach (var neighbourNode in neighbourNodes)
			{
				if (!connectedNodesKeys[neighbourNode.Key])
				{
					connectedNodesKeys[neighbourNode.Key] = true;
					findAllConnectedNodes(neighbourNode, connectedNodesKeys);
				}
			}
		}

		public List<GraphPath> ExtractLoops()
		{
			// Works on a copy so the deletions below leave this graph's dictionaries alone. Each
			// round loops from the first remaining node, then removes those loops' nodes and any
			// nodes left isolated. Every round deletes at least one node, so the loop ends.
			Graph<T1, T2> copy = new Graph<T1, T2>(this);
			List<GraphPath> paths = new List<GraphPath>();
			copy.DeleteIsolatedNodes();
			while (copy.NodesDic.Values.Any())
			{
				List<GraphPath> loops;
				copy.GetLoops(copy.NodesDic.Values.First(), out loops);
				// A first node that reaches no loop lies in a loop-free part; it is deleted so the
				// next round starts from another node.
				if (loops.Count == 0)
					copy.DeleteNode(copy.NodesDic.Values.First());
				paths.AddRange(loops);
				foreach(var path in loops)
				{
					copy.DeleteNodes(path);
				}
				copy.DeleteIsolatedNodes();
			}
			return paths;
		}

		public List<GraphPath> ExtractShortLoops()
		{
			var loops = ExtractLoops();
			int count = loops.Count;
			if (count < 2)
				return loops;

			// A loop is dropped when some shorter loop's nodes are all among its own nodes,
			// keeping the smaller loops.
			loops.RemoveAll(l => loops.Any(l1 => l.Count > l1.Count && l.IncludeNodes(l1)));

			return loops;
		}

		internal bool Check(GraphPath path)
		{
			// True when every edge id of the path exists here; the node keys are not checked.
			return path.EdgeList.All(i => EdgesDic.ContainsKey(i));
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			var graph = obj as Graph<T1, T2>;
			if (graph != null)
			{
				return graph.graphId == graphId;
			}
			return false;
		}

		protected bool Equals(Graph<T1, T2> other)
		{
			return string.Equals(graphId, other.graphId);
		}

		public override int GetHashCode()
		{
			return (graphId != null ? graphId.GetHashCode() : 0);
		}

		public Graph<T1, T2> SubGraph(IEnumerable<GraphNode<T1>> nodes)
		{
			// Edges are copied only when both ends are in the node set, with their original keys
			// and direction.
			var subGraph = new Graph<T1, T2>();
			// add nodes to new graph with same Key.
			foreach (var n in nodes)
			{
				subGraph.AddNodeAt(n.Key, n.Value);
			}

			var edges = GetEdgesByNodes(nodes);
			foreach (var e in edges)
			{
				subGraph.AddEdgeAt(e.Key, e.Value, e.Node1, e.Node2);
			}
			return subGraph;
		}

		public void Weld(IEnumerable<GraphNode<T1>> source, GraphNode<T1> target = null)
		{
			// With no target, the first source node becomes the target. Each edge of a source node
			// is deleted, and an edge to a node outside the welded set is re-added with the same
			// key, value and direction, now at the target. Edges among source nodes or to the
			// target disappear. Example: edge 7 from X to source S becomes edge 7 from X to the
			// target.
			if (target == null)
			{
				target = source.First();
				source = source.Skip(1);
			}

			foreach (var node in source)
			{
				var edges = GetEdgesByNode(node).ToList();
				foreach (var e in edges)
				{
					var other = GetOppositeNode(e, node);
					DeleteEdge(e);
					if (!source.Contains(other) && !(other.Equals(target)))
					{
						// copy edge to target
						if (e.Node1 == other.Id)
							AddEdgeAt(e.Id, e.Value, other.Id, target.Id);
						else
							AddEdgeAt(e.Id, e.Value, target.Id, other.Id);
					}
				}
			}
			foreach (var node in source)
			{
				DeleteNode(node);
			}
		}

		public void Weld(GraphNode<T1> source, GraphNode<T1> target)
		{
			// Same as the list version for one source node; an edge between source and target is
			// dropped rather than moved.
			var edges = GetEdgesByNode(source).ToList();
			foreach (var e in edges)
			{
				var other = GetOppositeNode(e, source);
				DeleteEdge(e);
				if (!(other.Equals(target)))
				{
					// copy edge to target
					if (e.Node1 == other.Id)
						AddEdgeAt(e.Id, e.Value, other.Id, target.Id);
					else
						AddEdgeAt(e.Id, e.Value, target.Id, other.Id);
				}
			}
			DeleteNode(source);
		}

		/// <summary>
		/// Splits the given nodes into groups linked through edges whose ends are among those
		/// nodes. Work is done on a copy of the list. Each cluster is an iterative depth-first
		/// search: all unvisited neighbours join the cluster at once, the search goes on from one
		/// of them, and the rest wait on a stack of pending branches. Clusters are yielded lazily,
		/// one per outer round.
		/// </summary>
		public IEnumerable<IList<GraphNode<T1>>> Cluster(IList<GraphNode<T1>> nodes)
		{
			List<GraphNode<T1>> copy = new List<GraphNode<T1>>(nodes);
			List<GraphNode<T1>> cluster = new List<GraphNode<T1>>();
			while (copy.Any())
			{
				GraphNode<T1> current = copy.First();
				copy.RemoveAt(0);
				cluster.Add(current);
				Stack<Stack<GraphNode<T1>>> depthSearch = new Stack<Stack<GraphNode<T1>>>();
				Stack<GraphNode<T1>> branchSearch = null;

				do
				{
					branchSearch = new Stack<GraphNode<T1>>();
					IEnumerable<GraphEdge<T2>> edges = GetEdgesByNode(current);
					foreach (GraphEdge<T2> e in edges)
					{
						GraphNode<T1> neighbour = GetOppositeNode(e, current);
						if (copy.Contains(neighbour))
						{
							branchSearch.Push(neighbour);
						}
					}

					if (branchSearch.Count > 0)
					{
						cluster.AddRange(branchSearch);
						copy.RemoveAll(n => branchSearch.Contains(n));
						current = branchSearch.Pop();
						if (branchSearch.Count > 0)
							depthSearch.Push(branchSearch);
					}
					else
					{
						current = null;
						// With no new neighbours, pending branches are popped until one still
						// holds a node; when none are left, current stays null and the cluster is
						// finished.
						while (depthSearch.Count > 0 && current == null)
						{
							branchSearch = depthSearch.Pop();
							if (branchSearch.Count > 0)
							{
								current = branchSearch.Pop();
								if (branchSearch.Count > 0)
									depthSearch.Push(branchSearch);
							}
						}
					}

				} while (current != null);
				yield return cluster;
				cluster = new List<GraphNode<T1>>();
			}
		}

		// return: whether the path can be connected
		public virtual bool BuildShortestPath(GraphPath path)
		{
			// path must hold node keys to connect and no edges yet. The search starts from the
			// listed node with the fewest edges. The ?? throw is reached only when path lists no
			// nodes, since a node without edges gives an empty list.
			if (path.EdgeList.Count > 0)
				throw new Exception("Path is not empty.");
			List<GraphEdge<T2>> minEdges = (path.Select(i => GetEdgesByNode(NodesDic[i])).
								OrderBy(edges => edges.Count()).FirstOrDefault() ?? throw new Exception("Node is isolated")).ToList();

			var paths = minEdges.Select(GraphPath.Init).ToList();
			// For two nodes, a single edge joining them is taken directly without a search.
			if (path.Count == 2)
			{
				GraphPath connectAtStart = paths.FirstOrDefault(p => p.IncludeNodes(path));
				if (connectAtStart != null)
				{
					path.EdgeList.Add(connectAtStart.EdgeList[0]);
					return true;
				}
			}

			// ExtendPath grows a path only from its last node, so reversed copies let growth start
			// from either end of each seed edge.
			paths.AddRange(paths.Select(p => p.CreateReversed()).ToList());
			GraphPath foundPath = FindPaths(paths, path);
			if (foundPath != null)
			{
				// On success the path's nodes are replaced by the found path's nodes and its edges
				// are appended to the empty EdgeList.
				path.Clear();
				path.AddRange(foundPath);
				path.EdgeList.AddRange(foundPath.EdgeList);
				return true;
			}

			return false;
		}

		internal GraphPath FindPaths(List<GraphPath> inputPaths, GraphPath nodesToConnect)
		{
			// One breadth-first step: every path grows by one edge, and inputPaths is emptied and
			// refilled with the paths still worth growing. Closed or overlapping paths are
			// dropped. Each recursion adds one edge, so the first path found that covers all the
			// nodes has the fewest edges among the paths grown here. Null is returned when nothing
			// is left to grow.
			List<GraphPath> expandedPaths = inputPaths.SelectMany(ExtendPath).ToList();
			inputPaths.Clear();
			foreach (var path in expandedPaths)
			{
				if (path.IncludeNodes(nodesToConnect))
					return path;
				if ((path.IsClosed()) || path.Overlapping())
				{
				}
				else
					inputPaths.Add(path);
			}
			if (inputPaths.Count > 0)
				return FindPaths(inputPaths, nodesToConnect);
			return null;
		}

		public List<GraphPath> ExtendPath(GraphPath path)
		{
			int last = path[path.Count - 1];
			if (!NodesDic.ContainsKey(last))
				throw new Exception("Path cannot be extend. The last segment could not be found in this graph");

			GraphNode<T1> current = NodesDic[last];

			var edges = GetEdgesByNode(current);
			// The edges are materialised once so Any and the Where below do not enumerate twice.
			var arr = edges as GraphEdge<T2>[] ?? edges.ToArray();
			if (arr.Any())
			{
				// The edge just used is skipped so a path never goes straight back along it; each
				// remaining edge gives a separate copy of the path.
				return arr.Where(e => e.Id != path.LastEdge).
					Select(e => {
						var extended = new GraphPath(path);
						extended.Add(e);
						return extended;
					}
					).ToList();
			}
			return new List<GraphPath>();
		}

		public bool IsValidPath(GraphPath path)
		{
			// Needs at least two nodes, exactly one edge fewer than nodes, and each edge touching
			// both nodes it sits between. Example: nodes [1,2,3] with edges [a,b] need a touching
			// 1 and 2, and b touching 2 and 3.
			if (path.Count < 2)
				return false;
			int n = path.Count;
			GraphNode<T1> prev = GetNodeByKey(path[0]);
			if (prev == null)
				return false;
			if (path.EdgeList.Count != n - 1)
				return false;
			for (int i = 1; i < n; i++)
			{
				GraphNode<T1> node = GetNodeByKey(path[i]);
				if (node == null)
					return false;

				GraphEdge<T2> edge = GetEdgeByKey(path.EdgeList[i - 1]);
				if (edge == null)
					return false;

				if (!edge.IsNode1(node) && !edge.IsNode2(node))
					return false;
				if (!edge.IsNode1(prev) && !edge.IsNode2(prev))
					return false;
				prev = node;
			}
			return true;
		}

		public bool TryMakeValidPath(GraphPath path)
		{
			int edgeCount = path.EdgeList.Count;
			var edges = GetEdgesByPath(path);
			// With one edge, the nodes become that edge's two ends in Node1, Node2 order, and the
			// saved edge list is assigned back after Clear.
			if (edgeCount == 1)
			{
				GraphNode<T1>[] nodes = GetNodesByEdge(edges.First());
				List<int> edgeList = path.EdgeList;
				path.Clear();
				path.AddRange(nodes.Select(n => n.Id));
				path.EdgeList = edgeList;
				return true;
			}
			else if (edgeCount > 0)
			{
				// extract unique nodes from edges in path
				var nodeList = edges.
						Select(e => e.Nodes).
						SelectMany(n => n).
						GroupBy(n => n).
						Select(g => g.FirstOrDefault()).
						ToList();
				GraphPath rebuiltPath = new GraphPath(path);
				rebuiltPath.Clear();
				rebuiltPath.AddRange(nodeList);
				var successful = BuildShortestPath(rebuiltPath);

				if (successful)
				{
					path.Clear();
					path.AddRange(rebuiltPath);
					path.EdgeList = rebuiltPath.EdgeList;
					return true;
				}
				return false;
			}
			else
			{
				throw new Exception("Not impelmented yet!");
			}
		}

		public void Purge(GraphPath path)
		{
			// delete nodes from path if does not have adjecent edges in the path!

			path.RemoveAll(i => !GetEdgesByNode(GetNodeByKey(i)).Any(e => path.EdgeList.Contains(e.Id)));
		}


		internal void FindLoops(List<GraphPath> paths, List<GraphPath> loops)
		{
			// Grows every path by one edge per call. A path that contains all edges of a known
			// loop is dropped. A closed path becomes a loop. A path whose last node repeats an
			// earlier node is split there, and its closed part is kept unless it coincides with a
			// known loop. Other paths are grown again in the next recursive call.
			List<GraphPath> expandedPaths = paths.SelectMany(ExtendPath).ToList();
			paths.Clear();
			foreach (var expandedPath in expandedPaths)
			{
				if (loops.Any(l => expandedPath.IncludeEdges(l)))
				{
					continue;
				}
				else if (expandedPath.IsClosed())
				{
					loops.Add(expandedPath);
					continue;
				}
				else if (expandedPath.IsIntersecting())
				{
					expandedPath.SplitByNode(expandedPath[expandedPath.Count - 1], out GraphPath open, out GraphPath close);
					if (!loops.Any(p => p.IsCoincide(close)))
						loops.Add(close);
					continue;
				}
				else
				{
					paths.Add(expandedPath);
				}
			}
			if (paths.Count > 0)
				FindLoops(paths, loops);



		}

		public void BuildPathFromNode(GraphPath path, bool addMissingEdges)
		{
			// Rebuilds EdgeList from consecutive node pairs; each pair must share exactly one
			// edge, otherwise it throws.
			path.EdgeList.Clear();
			int count = path.Count;
			for (int i = 0; i < count - 1; i++)
			{
				int startIndex = path[i];
				int endIndex = path[i + 1];
				if (!NodesDic.ContainsKey(startIndex) || !NodesDic.ContainsKey(endIndex))
					throw new Exception("Could not find the node in this graph");
				GraphNode<T1> node1 = NodesDic[startIndex];
				GraphNode<T1> node2 = NodesDic[endIndex];
				List<int> commonEdges = node1.Edges.Intersect(node2.Edges).ToList();
				if (commonEdges.Count == 0)
					throw new Exception("Could not find an edge connecting nodes of the path");
				if (commonEdges.Count > 1)
					throw new Exception("More than one edges found between two nodes");
				path.EdgeList.Add(commonEdges[0]);
			}
		}


		public void SortNodesInPath(GraphPath path, Func<T1, T1, int> comparer)
		{
			// Only the node keys are reordered; EdgeList keeps its previous order.
			path.Sort((i, j) => comparer(GetNodeByKey(i).Value, GetNodeByKey(j).Value));
		}

		public void Insert(GraphPath path, int nodeIndex, GraphPath pathToInsert, out GraphEdge<T2> edge1, out GraphEdge<T2> edge2)
		{
			// nodeIndex is the path node after which pathToInsert goes, with -1 meaning before the
			// start. Joints are bridged by an existing edge or by a new one that takes the value
			// of the path edge it replaces; new edges are reported in edge1 and edge2. A shared
			// end node appears only once.
			if (nodeIndex < -1 || nodeIndex > path.Count - 1)
				throw new Exception("Index is out of range");
			// assume pathToInsert passed is valid
			edge1 = edge2 = null;

			if (path.Count == 0)
			{
				path.AddRange(pathToInsert);
				path.EdgeList = new List<int>(pathToInsert.EdgeList);
			}
			else if (nodeIndex == -1)           // insert at beginning
			{
				// Inserting at the start needs at least one edge in the path, for the value of a
				// bridging edge. Example: nodes [5,6] with edges [a], inserting [1,2] with edges
				// [x] and a new edge n from 2 to 5, gives nodes [1,2,5,6] and edges [x,n,a].
				T2 edgeValue = EdgesDic[path.EdgeList[0]].Value;
				path.EdgeList.InsertRange(0, pathToInsert.EdgeList);
				if (pathToInsert.Last != path[0])
				{
					GraphEdge<T2> edgeNew = GetEdgesByNodes(NodesDic[pathToInsert.Last], NodesDic[path[0]]).FirstOrDefault();
					if (edgeNew == null)
					{
						edgeNew = AddEdge(edgeValue, NodesDic[pathToInsert.Last], NodesDic[path[0]]);
						edge2 = edgeNew;
					}
					path.EdgeList.Insert(pathToInsert.EdgeList.Count, edgeNew.Key);
					path.InsertRange(0, pathToInsert);
				}
				else
				{
					path.RemoveAt(0);
					path.InsertRange(0, pathToInsert);
				}
			}
			else if (nodeIndex == path.Count - 1)            // insert at the end
			{
				// When the inserted path starts at the last node, that node is removed once so it
				// is not repeated; otherwise a bridge from the last node to the inserted start is
				// found or made.
				if (pathToInsert[0] != path.Last)
				{
					GraphEdge<T2> edgeNew = GetEdgesByNodes(NodesDic[path.Last], NodesDic[pathToInsert[0]]).FirstOrDefault();
					if (edgeNew == null)
					{
						edgeNew = AddEdge(EdgesDic[path.EdgeList[path.EdgeList.Count - 1]].Value, NodesDic[path.Last], NodesDic[pathToInsert[0]]);
						edge2 = edgeNew;
					}
					path.EdgeList.Add(edgeNew.Key);
					path.EdgeList.AddRange(pathToInsert.EdgeList);
					path.AddRange(pathToInsert);
				}
				else
				{
					path.EdgeList.AddRange(pathToInsert.EdgeList);
					path.RemoveAt(path.Count - 1);
					path.AddRange(pathToInsert);
				}
			}
			else if (pathToInsert[0] == path[nodeIndex])
			{
				// The inserted path starts at path[nodeIndex], so the edge that followed it is
				// replaced. Example: nodes [1,2,3], edges [a,b], nodeIndex 1, inserting [2,7] with
				// edges [x]: b is removed, 2 is removed once, a bridge n from 7 to 3 is added,
				// giving nodes [1,2,7,3] and edges [a,x,n].
				T2 edgeValue = EdgesDic[path.EdgeList[nodeIndex]].Value;
				path.EdgeList.RemoveAt(nodeIndex);
				path.EdgeList.InsertRange(nodeIndex, pathToInsert.EdgeList);
				path.RemoveAt(nodeIndex);
				if (pathToInsert.Last == path[nodeIndex])
				{
					path.RemoveAt(nodeIndex);
					path.InsertRange(nodeIndex, pathToInsert);
				}
				else
				{
					GraphEdge<T2> edgeNew = GetEdgesByNodes(NodesDic[pathToInsert.Last], NodesDic[path[nodeIndex]]).FirstOrDefault();
					if (edgeNew == null)
					{
						edgeNew = AddEdge(edgeValue, NodesDic[pathToInsert.Last], NodesDic[path[nodeIndex]]);
						edge2 = edgeNew;
					}
					path.EdgeList.Insert(nodeIndex + pathToInsert.EdgeList.Count, edgeNew.Key);
					path.InsertRange(nodeIndex, pathToInsert);
				}
			}
			else
			{
				// find the edge between path[index] and newpath[0] and insert.
				T2 edgeValue = EdgesDic[path.EdgeList[nodeIndex]].Value;
				// The edge after path[nodeIndex] is replaced by a bridge to the inserted start,
				// then the inserted edges, then a bridge to the old next node. Example: nodes
				// [1,2,3], edges [a,b], nodeIndex 0, inserting [7,8] with edges [x] gives nodes
				// [1,7,8,2,3] and edges [n1,x,n2,b].
				GraphEdge<T2> edgeNew = GetEdgesByNodes(NodesDic[path[nodeIndex]], NodesDic[pathToInsert[0]]).FirstOrDefault();
				if (edgeNew == null)
				{
					edgeNew = AddEdge(edgeValue, NodesDic[path[nodeIndex]], NodesDic[pathToInsert[0]]);
					edge1 = edgeNew;
				}
				path.EdgeList.RemoveAt(nodeIndex);
				path.EdgeList.Insert(nodeIndex, edgeNew.Key);
				path.EdgeList.InsertRange(nodeIndex + 1, pathToInsert.EdgeList);

				// find pair to insert pathToInsert.last
				// find the edge between pathToInsert[last] and  path[index+1] and insert.
				if (pathToInsert.Last == path[nodeIndex + 1])
				{
					path.RemoveAt(nodeIndex + 1);
					path.InsertRange(nodeIndex + 1, pathToInsert);
				}
				else
				{
					GraphEdge<T2> edgeNewEnd = GetEdgesByNodes(NodesDic[pathToInsert.Last], NodesDic[path[nodeIndex + 1]]).FirstOrDefault();
					if (edgeNewEnd == null)
					{
						edgeNewEnd = AddEdge(edgeValue, NodesDic[pathToInsert.Last], NodesDic[path[nodeIndex + 1]]);
						edge2 = edgeNewEnd;
					}
					path.EdgeList.Insert(pathToInsert.Count + nodeIndex, edgeNewEnd.Key);
					path.InsertRange(nodeIndex + 1, pathToInsert);
				}
			}
		}

		public bool InsertNode(GraphPath path, GraphNode<T1> node, GraphEdge<T2> edge)
		{
			// The node is placed between the two path nodes around edge. It must share exactly one
			// edge with each of them, and those two edge ids replace the old one in EdgeList,
			// which stays in the graph. Example: nodes [1,3], edges [a], inserting 2 with edges p
			// and q gives nodes [1,2,3] and edges [p,q].
			int index = path.EdgeList.IndexOf(edge.Id);
			if (index == -1)
				return false;
			if (!NodesDic.ContainsKey(node.Id))
				return false;
			GraphNode<T1> node1 = GetNodeByKey(path[index]);
			GraphNode<T1> node2 = GetNodeByKey(path[index + 1]);
			if (node1 == null || node2 == null)
				return false;
			GraphEdge<T2>[] edges1 = GetEdgesByNodes(node1, node).ToArray();
			GraphEdge<T2>[] edges2 = GetEdgesByNodes(node2, node).ToArray();
			if (edges1.Length != 1 || edges2.Length!=1)
				return false;
			path.Insert(index + 1, node.Id);
			path.EdgeList.RemoveAt(index);
			path.EdgeList.InsertRange(index, new List<int> { edges1[0].Id, edges2[0].Id });
			return true;
		}

		public bool CreatePath(out GraphPath path, params GraphNode<T1>[] nodes)
		{
			// Consecutive nodes must exist and share exactly one edge. On false, path keeps what
			// was added before the failing step.
			path = new GraphPath();
			if (nodes.Length < 2)
				return false;
			GraphNode<T1> first = nodes[0];
			path.Add(first.Id);
			if (!NodesDic.ContainsKey(first.Id))
				return false;
			GraphNode<T1> previous = first;
			for (int i = 1; i < nodes.Length; i++)
			{
				GraphNode<T1> node2 = nodes[i];
				if (!NodesDic.ContainsKey(node2.Id))
					return false;
				var edges = GetEdgesByNodes(previous, node2);
				if (edges.Count() != 1)
					return false;
				path.Add(node2.Id);
				path.EdgeList.Add(edges.First().Id);
				previous = node2;
			}
			return true;
		}

		public List<GraphPath> MergeLoops (List <GraphPath> paths)
		{
			// First do a union of all edges paths (possibly duplicate edges)

			// do a group by to extract common edges

			Graph<T1, T2> graph = new Graph<T1, T2>();

			// Find unique edges (not common edges)
			var edges = paths.SelectMany(p => p.EdgeList).
						GroupBy(i=>i).
						Where(g1=>g1.Count() == 1).
						Select(g2=>g2.Key);

			// rebuild graph based on edges of the path and we may break the loops to get simpler loops!
			GraphEdge<T2> edge;
			// Edges used by exactly one path remain, so an edge shared by two loops cancels out.
			// End nodes go through the internal AddNode, which stores copies and turns away a key
			// already present, so shared endpoints are added once; each remaining edge object is
			// then added under its own key before the short loops are extracted.
			foreach (var e in edges)
			{
				edge = GetEdgeByKey(e);
				graph.AddNode(GetNodeByKey(edge.Node1));
				graph.AddNode(GetNodeByKey(edge.Node2));
				graph.AddEdge(edge);
			}
			return graph.ExtractShortLoops();
		}

		public void DeleteNodeFromPath(GraphPath path, GraphNode<T1> node, out GraphEdge<T2> edge)
		{
			edge = null;
			// IndexOf finds the first occurrence, so for a closed path the repeated start node is
			// found at index 0.
			int index = path.IndexOf(node.Id);
			if (index == -1)
				return;
			if (path.IsClosed())
			{
				// Closed path: the two edges at the node are removed and its neighbours are
				// bridged with an existing or new edge. Example: nodes [1,2,3,4,1], edges
				// [a,b,c,d], deleting 2 gives nodes [1,3,4,1] and edges [n,c,d] with n joining 1
				// and 3.
				int preIndex = (index-1);
				int preIndex1 = preIndex;
				if (preIndex<0)
				{
					preIndex = path.EdgeList.Count - 1;
					preIndex1 = 0;
				}
				path.EdgeList.RemoveAt(preIndex);
				path.EdgeList.RemoveAt(preIndex1);
				if (index==0 || index == path.Count-1)
				{
					// Deleting the start of a closed path moves the start to the old second node.
					// Example: nodes [1,2,3,4,1] with edges [a,b,c,d] become [2,3,4,2] with edges
					// [b,c,n], where n joins 4 and 2.
					var nodePreIndex = path.Count - 2;
					var nodePostIndex = 1;
					GraphNode<T1> nodePre = GetNodeByKey(path[nodePreIndex]);
					GraphNode<T1> nodePost = GetNodeByKey(path[nodePostIndex]);

					edge = GetEdgesByNodes(nodePre, nodePost).FirstOrDefault();
					if (edge==null)
					{
						edge = new GraphEdge<T2>(nodePre.Id, nodePost.Id);
						AddEdge(edge);
					}
					path.EdgeList.Add(edge.Id);
					path.RemoveAt(index);
					path.RemoveAt(path.Count-1);
					path.Add(path[0]);
				}
				else
				{
					int preNodeIndex = index - 1;
					int postNodeIndex = index + 1;
					GraphNode<T1> preNode = GetNodeByKey(path[preNodeIndex]);
					GraphNode<T1> postNode = GetNodeByKey(path[postNodeIndex]);

					edge = GetEdgesByNodes(preNode, postNode).FirstOrDefault();
					if (edge == null)
					{
						edge = new GraphEdge<T2>(preNode.Id, postNode.Id);
						AddEdge(edge);
					}
					path.EdgeList.Insert(index - 1, edge.Id);
					path.RemoveAt(index);
				}
			}
			else
			{
				// Open path: an end node loses its one edge, and an interior node loses both edges
				// and gets a bridge. Example: nodes [1,2,3] with edges [a,b], deleting 2, give
				// nodes [1,3] and edges [n]; deleting 3 gives nodes [1,2] and edges [a].
				int preIndex = index - 1;
				if (index > 0)
				{ 
					path.EdgeList.RemoveAt(preIndex);
				}
				else
				{
					preIndex = index;
				}
				if (index < path.Count - 1)
					path.EdgeList.RemoveAt(preIndex);
				if (index > 0 && index < path.Count - 1)
				{
					GraphNode<T1> nodePre = GetNodeByKey(path[index - 1]);
					GraphNode<T1> nodePost = GetNodeByKey(path[index + 1]);
					edge = GetEdgesByNodes(nodePre, nodePost).FirstOrDefault();
					if (edge == null)
					{
						edge = new GraphEdge<T2>(nodePre.Id, nodePost.Id);
						AddEdge(edge);
					}
					int insertIndex = index - 1;
					path.EdgeList.Insert(insertIndex, edge.Id);
				}	
				path.RemoveAt(index);
			}
		}
		#endregion
	}
}

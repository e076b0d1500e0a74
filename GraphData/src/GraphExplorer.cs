/*
 * Walks a graph depth first from a start node, asking a caller's test whether each newly reached
 * node may join the walk and undoing the steps the test rejects. Two independent walks share the
 * class. The first keeps a stack of keys plus the neighbours tried from each node, driven by Next,
 * Previous and Reverse inside Explore(Func<bool>). The second keeps a linked list of ExplorerInfo
 * steps plus a visited bit set, is seeded by Begin and is driven by Explore(Func<GraphNode,
 * bool>).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace GraphData
{
    /// <summary>
    /// One step of the linked-list walk: the node reached and the neighbour keys still to be tried
    /// from it.
    /// </summary>
    class ExplorerInfo
    {
        public int Key { get; private set; }
        public List<int> NextNodes { set; get; }
        public ExplorerInfo(int node,List<int>adjacent)
        {
            Key = node;
            NextNodes = adjacent;
        }

        public List<int> GetNext(BitArray visited)
        {
            // Overwrites the candidate list with only the unvisited keys, so neighbours visited
            // elsewhere since this step was made are dropped for good.
            NextNodes = NextNodes.Where(i => !visited[i]).ToList();
            return NextNodes;
        }
    }
    public class GraphExplorer<T1,T2>
    {
        internal BitArray Visited;
        Graph<T1, T2> _graph;

        Stack<int> stack;
        Stack<ExplorerInfo> steps;
        List<int> explored;
        /// <summary>
        /// Chooses among open candidates; the default takes the smallest key, so with candidates 5,
        /// 2 and 9 the walk moves to 2.
        /// </summary>
        public Func<IEnumerable<int>,int> GetNextKey { set; get; } = (IEnumerable<int> keys) => keys.Min();
        public GraphExplorer(Graph<T1, T2> graph)
        {
            _graph = graph;
            stack = new Stack<int>();
            explored = new List<int>();
            visitedNodes = new Dictionary<int, List<int>>();
           
            // Keys index the bit set directly, so it covers keys 0 through LastNodeKeyAdded at
            // construction; a larger key later makes the BitArray indexer throw.
            Visited = new BitArray(_graph.LastNodeKeyAdded + 1);
            Steps = new LinkedList<ExplorerInfo>();
        }
        public bool Next()
        {
            // Peek throws on an empty stack, so a key must already be on the stack when this is
            // called.
            int current = stack.Peek();
            var adjacentPoints = _graph.GetNeighbourNodes(_graph.GetNodeByKey(current));
            // A neighbour is open only if no branch has explored it and it has not yet been tried
            // from the current node.
            var unExploredPoints = adjacentPoints.Where(n => !explored.Contains(n.Key) && (!visitedNodes.ContainsKey(current) || !visitedNodes[current].Contains(n.Key)));
            if (unExploredPoints.Any())
            {
                int key = GetNextKey(unExploredPoints.Select(n => n.Id));

                if (visitedNodes.ContainsKey(current))
                {
                    visitedNodes[current].Add(key);
                }
                else
                {
                    visitedNodes.Add(current, new List<int> { key });
                }
                stack.Push(key);
                explored.Add(key);

                return true;
            }
            else
            {
                return false;
            }
        }

        public bool Previous()
        {
            // With one entry left, the start node is popped and false reports that the stack is
            // now empty.
            if (stack.Count == 1)
            {
                stack.Pop();
                return false;
            }
            else
            {
                stack.Pop();
                int top = stack.Peek();

                if (visitedNodes.ContainsKey(top))
                {
                    // Copied to an array because entries are removed during the loop. Keys that
                    // Reverse took out of explored are forgotten here, so the restored top may try
                    // them again.
                    int[] triedNodes = visitedNodes[top].ToArray();
                    foreach (int other in triedNodes)
                        if (!explored.Contains(other))
                            visitedNodes[top].Remove(other);
                }

                return true;
            }
        }
        public bool Reverse()
        {
            if (stack.Count == 1)
            {
                stack.Pop();
                return false;
            }
            else
            {
                // Unlike Previous, this undoes the popped node: its own key and every key it tried
                // leave explored, so they can be reached again by another route.
                int top = stack.Pop();
                if (visitedNodes.ContainsKey(top))
                {
                    foreach (int key in visitedNodes[top])
                    {
                        explored.Remove(key);
                    }
                    visitedNodes[top].Clear();
                }
                explored.Remove(top);
                return true;
            }

        }
        public void Explore(Func<bool> func)
        {
            bool forwarding = true;
            while (stack.Count > 0 && explored.Count < _graph.NodeCount)
            {
                // CurrentNode reads the last entry of Steps, so Begin must have added a step
                // before this loop runs.
                _previousNode = this.CurrentNode;
                if (Next())
                {

                    if (func())
                    {
                        forwarding = true;
                        continue;
                    }
                    else
                    {
                        if (ProcessFailed != null)
                            ProcessFailed.Invoke(this, new EventArgs());
                        Reverse();
                        forwarding = false;
                    }

                }
                else
                {
                    // After a forward move, a dead end only backtracks and keeps the branch
                    // explored; after a rejection, dead ends keep undoing nodes with Reverse until
                    // a candidate is accepted again.
                    if (forwarding)
                        Previous();
                    else
                    {
                        this.Reverse();
                        continue;
                    }
                }

            }
        }
        /// <summary>
        /// Returns the explored list itself rather than a copy, so later walks change what callers
        /// hold.
        /// </summary>
        public List<int> Result { get => explored; }
        GraphNode<T1> _previousNode;
        public GraphNode<T1> CurrentNode { get => _graph.GetNodeByKey(Steps.Last.Value.Key); }
        public GraphNode<T1> PreviousNode { get => _previousNode; }
        public IEnumerable<int> Explored { get => Steps.Select(s => s.Key); }

        LinkedList<ExplorerInfo> Steps;
        LinkedListNode<ExplorerInfo> _currentStep;
        Dictionary<int, List<int>> visitedNodes;

        public event EventHandler ProcessFailed;
        /// <summary>
        /// Must run before Explore(Func&lt;GraphNode&lt;T1&gt;, bool&gt;), which otherwise has no
        /// current step.
        /// </summary>
        public void Begin(GraphNode<T1> startNode)
        {
            Steps.AddLast(new ExplorerInfo(startNode.Key, NextNodes(startNode)));
            Visited[startNode.Key] = true;
            _currentStep = Steps.Last;
        }
        private List<int> NextNodes(GraphNode<T1> node)
        {
            return _graph.GetNeighbourNodes(node).Where(n => !Visited[n.Key]).Select(n => n.Key).ToList();

        }
        public void Explore(Func<GraphNode<T1>, bool> func)
        {
            while(true)
            {
                List<int> nextNodes = _currentStep.Value.GetNext(Visited);
                if (nextNodes.Count > 0)
                {
                    int key = GetNextKey(nextNodes);
                    GraphNode<T1> node = _graph.GetNodeByKey(key);

                    // Removing the key from this step's candidates means a rejected node is not
                    // offered again from the same step.
                    _currentStep.Value.NextNodes.Remove(key);
                    List<int> unvisitedNeighbours = NextNodes(node);
                    if (func(node))
                    {
                        Visited[key] = true;
                        Steps.AddLast(new ExplorerInfo(key, unvisitedNeighbours));
                        _currentStep = Steps.Last;
                    }
                    else
                    {
                        ProcessFailed?.Invoke(this, new EventArgs());
                        // Rolls back every step added after the current one, clearing their
                        // visited marks. The current step itself is also removed and unmarked, so
                        // the walk resumes from the step before it, or ends when it was the start.
                        int currentStepKey = _currentStep.Value.Key;
                        int visitedNode;
                        do
                        {
                            visitedNode = Steps.Last.Value.Key;
                            Visited[visitedNode] = false;
                            Steps.RemoveLast();

                        } while (!(currentStepKey == visitedNode));
                        _currentStep = Steps.Last;
                        if (_currentStep == null)
                            break;
                    }

                }
                else
                {
                    // With no candidates left, the walk ends once Steps holds as many entries as
                    // the graph has nodes, or when the first step is reached. Otherwise it backs
                    // up one step but keeps the later steps, so their nodes stay visited.
                    if (Steps.Count == _graph.NodeCount || _currentStep.Previous==null)
                        break;
                    else
                        _currentStep = _currentStep.Previous;
                }
            }
        }
    }
}

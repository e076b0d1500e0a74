/*
 * Represents a group of parts keyed by its first part number, optionally holding a sub-graph of
 * child parts. It tracks the fitting space that each incident joint allows. Each joint's
 * contribution is stored by edge key in Spans and combined into Span with the + operator. Join
 * combines two parts' spans while dropping joints that both of them record.
 */
using GraphData;
using System.Collections.Generic;

namespace BradeNor.Simulation
{
    public class CompositePart
    {
        public Dictionary<int, IFittingSpace> Spans;
        public IFittingSpace Span;

        public Graph<CompositePart, SingleJoint> Children;

        public List<int> Parts;

        /// <summary>
        /// Both constructors start Parts with one element, and later calls only append to it or
        /// share it, so the first part stays the key.
        /// </summary>
        public int Key
        {
            get
            {
                return Parts[0];
            }
        }

        public IFittingSpace FittingSpace;

        public CompositePart(int mainPart)
        {
            Parts = new List<int>() { mainPart };
            this.FittingSpace = new FittingNullSpace();
            Children = null;
            Spans = new Dictionary<int, IFittingSpace>();
            Span = new FittingSpace();
        }
        /// <summary>
        /// Shares rather than copies toClone's Parts list and Children graph, so AddCoplanarParts
        /// on either one affects both; spans start empty.
        /// </summary>
        public CompositePart(CompositePart toClone)
        {
            Parts = toClone.Parts;
            this.FittingSpace = new FittingNullSpace();
            Children = toClone.Children;
            Spans = new Dictionary<int, IFittingSpace>();
            Span = new FittingSpace();
        }

        /// <summary>
        /// Takes the joint as seen from this part: Part1ToPart2 when this part is Node1, otherwise
        /// Part2ToPart1. Adding the same edge key twice makes Dictionary.Add throw.
        /// </summary>
        public void AddEdge(GraphEdge<SingleJoint> edge)
        {
            IFittingSpace fitting = edge.Node1 == Key ? edge.Value.Part1ToPart2 : edge.Value.Part2ToPart1;
            Span = Span + fitting;
            Spans.Add(edge.Key, fitting);
        }

        public void RemoveEdge(GraphEdge<SingleJoint> edge)
        {
            if (Spans.ContainsKey(edge.Key))
            {
                Spans.Remove(edge.Key);
            }
            // Span is rebuilt from the remaining entries rather than having the removed entry
            // taken back out.
            Span = new FittingSpace();
            foreach (var span in Spans.Values)
            {
                Span = Span + span;
            }
        }

        public void UpdateSpan(Graph<CompositePart, SingleJoint> graph)
        {
            ResetSpans();
            foreach (var edge in graph.GetEdgesByNode(graph.GetNodeByKey(Key)))
            {
                AddEdge(edge);
            }
        }

        public void ResetSpans()
        {
            Spans = new Dictionary<int, IFittingSpace>();
            Span = new FittingSpace();
        }

        /// <summary>
        /// The result shares this part's Parts list, takes subGraph as its children, and collects
        /// spans from the edges of this key in mainGraph.
        /// </summary>
        public CompositePart Merge(Graph<CompositePart, SingleJoint> mainGraph, Graph<CompositePart, SingleJoint> subGraph)
        {
            var part = new CompositePart(Key);
            part.Parts = Parts;
            part.Children = subGraph;
            var node = mainGraph.GetNodeByKey(Key);
            foreach (var e in mainGraph.GetEdgesByNode(node))
            {
                part.AddEdge(e);
            }
            return part;
        }

        public void AddCoplanarParts(List<int> parts)
        {
            Parts.AddRange(parts);
        }

        public bool IsSingle
        {
            get
            {
                return Parts.Count == 1;
            }
        }

        public static IFittingSpace Join(CompositePart part1, CompositePart part2)
        {
            IFittingSpace fitting = new FittingSpace();
            foreach (var span in part1.Spans)
            {
                if (!part2.Spans.ContainsKey(span.Key))
                {
                    fitting += span.Value;
                }
            }
            foreach (var span in part2.Spans)
            {
                if (!part1.Spans.ContainsKey(span.Key))
                {
                    fitting += span.Value;
                }
            }
            return fitting;
        }
    }
}

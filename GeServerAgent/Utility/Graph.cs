/*
 * Stores a directed graph as two lists: the nodes in the order they were added, and every edge in
 * the order it was created. Each node also keeps its own list of outgoing edges. Callers see only
 * the read-only INode and IEdge views, while the private classes keep the setters for the graph's
 * own use.
 */
using System.Collections.Generic;

namespace GeServerAgent.Utility
{
    /// <summary>A directed graph whose nodes and edges carry values. Nodes are numbered in the order they are added.</summary>
    public class Graph<TNode, TEdge>
    {
        public interface INode
        {
            int Index { get; }
            TNode Value { get; }
            /// <summary>The edges leaving this node.</summary>
            IEnumerable<IEdge> Edges { get; }
        }

        public interface IEdge
        {
            TEdge Value { get; }
            INode From { get; }
            INode To { get; }
        }

        private class Node : INode
        {
            public readonly List<IEdge> edges = new List<IEdge>();
            public int Index { get; set; }
            public TNode Value { get; set; }
            public IEnumerable<IEdge> Edges => edges;
        }

        private class Edge : IEdge
        {
            public TEdge Value { get; set; }
            public INode From { get; set; }
            public INode To { get; set; }
        }

        /// <summary>
        /// A node's Index equals its position in this list, which is how AddEdge finds it.
        /// </summary>
        private readonly List<Node> nodes = new List<Node>();
        private readonly List<IEdge> edges = new List<IEdge>();

        public IEnumerable<INode> Nodes => nodes;
        public IEnumerable<IEdge> Edges => edges;

        public INode AddNode(TNode value)
        {
            var node = new Node { Index = nodes.Count, Value = value };
            nodes.Add(node);
            return node;
        }

        public IEdge AddEdge(int from, int to, TEdge value)
        {
            // from and to are node indices; an index not yet added makes the list indexer throw
            // before anything is stored.
            var edge = new Edge { Value = value, From = nodes[from], To = nodes[to] };
            // The edge goes both into the source node's list and into the graph-wide list, so
            // Edges on either one sees it.
            nodes[from].edges.Add(edge);
            edges.Add(edge);
            return edge;
        }
    }
}

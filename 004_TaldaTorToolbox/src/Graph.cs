/*
 * Stores distinct elements as nodes of an undirected weighted graph whose edges are computed, not
 * given. Each Add asks nodeConnector for a weight between the new element and every existing one,
 * and links both ways when the weight is zero or more. Elements are matched through the supplied
 * comparer, or the default one, both when finding nodes and as keys of each node's connection
 * dictionary. FindShortestWay runs a queue-based relaxation over those connections and walks
 * predecessor links back to build the way, and Remove detaches a node from its neighbours before
 * dropping it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TaldaTor.Toolbox
{
    public class Graph<T> : ICollection<T>
    {
        /// <summary>
        /// Called as nodeConnector(newItem, existing) once for each pair. A negative or NaN result
        /// means there is no edge.
        /// </summary>
        private Func<T, T, double> nodeConnector;
        private IEqualityComparer<T> elementComparer;
        private NodeEqualityComparer nodeComparer;

        public Graph(Func<T, T, double> nodeConnector, IEnumerable<T> nodes = null, IEqualityComparer<T> comparer = null)
        {
            this.nodeConnector = nodeConnector ?? throw new ArgumentNullException(nameof(nodeConnector));
            elementComparer = comparer ?? EqualityComparer<T>.Default;
            nodeComparer = new NodeEqualityComparer(elementComparer);
            // This works because the nodes field initializer has already run before the
            // constructor body. Each element goes through Add, so duplicates are ignored.
            nodes?.Let(Add);
        }

        private ICollection<Node> nodes = new List<Node>();

        /// <summary>
        /// Linear scan over all nodes. Comparing hashes first skips the full Equals call on most
        /// nodes. Returns null when the element is absent.
        /// </summary>
        private Node Find(T element)
        {
            var hash = elementComparer.GetHashCode(element);
            return nodes.FirstOrDefault(node =>
            {
                var it = node.Element;
                return elementComparer.GetHashCode(it) == hash && elementComparer.Equals(it, element);
            });
        }

        public bool FindShortestWay(T start, T end, out List<T> way, out double length)
        {
            var startNode = Find(start) ?? throw new ArgumentException("Graph doesn't contain start element");
            var endNode = Find(end) ?? throw new ArgumentException("Graph doesn't contain end element");
            // Find returns the stored node instance, so equal elements give the same reference
            // here.
            if (startNode == endNode)
            {
                throw new ArgumentException("Start and end are the same");
            }

            // Holds the best known length to each node reached so far. Nodes that are never
            // reached stay absent.
            IDictionary<Node, double> distances = new Dictionary<Node, double>(nodeComparer) { [startNode] = 0 };
            // The node through which each distance was last lowered; the way back follows it.
            IDictionary<Node, Node> previous = new Dictionary<Node, Node>(nodeComparer);
            Queue<Node> queue = new Queue<Node>();
            queue.Enqueue(startNode);
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                // Reads the current distance, not the one at enqueue time, so a stale queue entry
                // still expands with the lowered value. Example: with A-B 1, B-C 1 and A-C 5,
                // starting from A, C first gets 5, then 2 through B, and both queue entries for C
                // expand with 2.
                var currentLength = distances[current];
                foreach (var pair in current.Connections)
                {
                    var node = pair.Key;
                    var connection = pair.Value;
                    // An edge that does not shorten the way to its node is skipped, even when that
                    // node was expanded before; a shorter route lowers its distance again.
                    if (distances.TryGetValue(node, out var dist) && dist <= currentLength + connection)
                    {
                        continue;
                    }
                    distances[node] = currentLength + connection;
                    previous[node] = current;
                    // A node is enqueued each time its distance drops, so it may be dequeued and
                    // expanded several times.
                    queue.Enqueue(node);
                }
            }

            way = new List<T>();
            var target = endNode;
            // An unreachable end leaves length at 0 and way empty, and returns false. In the
            // example above, the end C gives way [A, B, C] and length 2.
            if (!distances.TryGetValue(target, out length))
            {
                return false;
            }
            for (; ; )
            {
                // Inserting at the front turns the backward walk into start-to-end order.
                way.Insert(0, target.Element);
                if (target == startNode)
                {
                    break;
                }
                // Steps back to the neighbour that gave the node its final distance, so zero-weight
                // edges and large weights need no matching of lengths.
                target = previous[target];
            }
            return true;
        }

        public int Count => nodes.Count;
        public bool IsReadOnly => nodes.IsReadOnly;

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return nodes.Select(it => it.Element).GetEnumerator();
        }

        public void Add(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }
            if (Find(item) != null)
            {
                return;
            }
            // The new node is added before the loop, so the loop has to skip it by reference.
            var newNode = new Node(item, nodeComparer);
            nodes.Add(newNode);
            foreach (var node in nodes)
            {
                if (newNode == node)
                {
                    continue;
                }
                var connectionWeight = nodeConnector(item, node.Element);
                // The negated test also skips NaN, since every comparison with NaN is false.
                // Stored weights are therefore never negative, which keeps the search from
                // lowering distances without end.
                if (!(connectionWeight >= 0))
                {
                    continue;
                }
                // Each edge is stored on both ends with the same weight.
                newNode.Connections[node] = connectionWeight;
                node.Connections[newNode] = connectionWeight;
            }
        }

        public void Add(IEnumerable<T> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }
            foreach (var item in items)
            {
                Add(item);
            }
        }

        public void Clear()
        {
            nodes.Clear();
        }

        public bool Contains(T item)
        {
            // A null item is reported as absent and never reaches the comparer.
            return item != null && Find(item) != null;
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            nodes.Select(it => it.Element).ToArray().CopyTo(array, arrayIndex);
        }

        public bool Remove(T item)
        {
            if (item == null)
            {
                return false;
            }

            var node = Find(item);
            if (node == null)
            {
                return false;
            }
            // Edges are symmetric, so the node's own neighbours are the only nodes holding a link
            // back to it.
            foreach (var it in node.Connections.Keys)
            {
                it.Connections.Remove(node);
            }
            nodes.Remove(node);
            return true;
        }

        private class Node
        {
            public T Element { get; }
            public IDictionary<Node, double> Connections { get; }

            public Node(T element, IEqualityComparer<Node> comparer)
            {
                Element = element;
                Connections = new Dictionary<Node, double>(comparer);
            }
        }

        /// <summary>
        /// Lets the Connections dictionaries treat two nodes as the same key when their elements
        /// are equal under the graph's comparer.
        /// </summary>
        private class NodeEqualityComparer : IEqualityComparer<Node>
        {
            private IEqualityComparer<T> comparer;

            public NodeEqualityComparer(IEqualityComparer<T> comparer)
            {
                this.comparer = comparer;
            }

            public bool Equals(Node x, Node y)
            {
                if (x == null || y == null)
                {
                    return x == y;
                }
                return comparer.Equals(x.Element, y.Element);
            }

            public int GetHashCode(Node obj)
            {
                return comparer.GetHashCode(obj.Element);
            }
        }
    }
}

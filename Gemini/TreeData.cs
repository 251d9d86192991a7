/*
 * Stores a forest in two parallel serializable lists, nodes and values, where a node's index is
 * its position in both lists and links are kept as parent and child indices. Reads go through the
 * read-only node interface, with depth-first and breadth-first walks from a root and a walk over
 * every tree. Add appends a node, and Attach and Detach relink nodes with a cycle check. Remove
 * deletes one node, turns its children into roots and renumbers every index above it so positions
 * stay dense.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace Gemini
{
    public interface ISerializableTreeNode
    {
        int Index { get; }
        bool HasParent { get; }
        int Parent { get; }
        bool HasChild { get; }
        IEnumerable<int> Children { get; }
    }

    [System.Serializable]
    public class SerializableTreeNode : ISerializableTreeNode
    {
        public int index;
        public int Index { get { return index; } }
        /// <summary>
        /// -1 means no parent; HasParent tests for a non-negative value.
        /// </summary>
        public int parent = -1;
        public int Parent { get { return parent; } }
        public bool HasParent { get { return parent >= 0; } }
        public bool HasChild { get { return children.Count > 0; } }
        public IEnumerable<int> Children { get { return children; } }
        /// <summary>
        /// Child order matters: both walks visit children in this order.
        /// </summary>
        public List<int> children = new List<int>();
        public SerializableTreeNode(int index) { this.index = index; }
    }

    [System.Serializable]
    public class SerializableTree<T>
    {
        /// <summary>
        /// nodes[i] and values[i] describe the same element, and nodes[i].index equals i; Add and
        /// Remove change both lists together to keep this.
        /// </summary>
        [SerializeField] private List<SerializableTreeNode> nodes = new List<SerializableTreeNode>();
        [SerializeField] private List<T> values = new List<T>();

        public int Count { get { return nodes.Count; } }

        public ISerializableTreeNode this[int i]
        {
            get { return nodes[i]; }
        }

        #region Enumerable
        public IEnumerator<ISerializableTreeNode> GetEnumerator()
        {
            foreach (var node in nodes)
            {
                yield return node;
            }
        }
        public T GetValue(int i)
        {
            return values[i];
        }
        public T GetValue(ISerializableTreeNode node)
        {
            return values[node.Index];
        }
        public IEnumerable<T> Values { get { return values; } }

        /// <summary>
        /// Roots are yielded in index order, including nodes orphaned by Remove.
        /// </summary>
        public IEnumerable<ISerializableTreeNode> Roots
        {
            get
            {
                foreach (var node in nodes)
                {
                    if (!node.HasParent)
                    {
                        yield return node;
                    }
                }
            }
        }

        public IEnumerable<ISerializableTreeNode> AllTrees
        {
            get
            {
                foreach (var root in Roots)
                {
                    foreach (var node in Tree(root.Index))
                    {
                        yield return node;
                    }
                }
            }
        }

        public IEnumerable<ISerializableTreeNode> Tree(int rootIndex)
        {
            // The explicit stack gives a pre-order walk; children are pushed last to first so they
            // pop in list order. For example, root 0 with children [1, 2], where 1 has child [3],
            // yields 0, 1, 3, 2.
            var stack = new Stack<int>();
            stack.Push(rootIndex);
            while (stack.Count > 0)
            {
                var node = nodes[stack.Pop()];
                yield return node;
                for (int i = node.children.Count - 1; i >= 0; i--)
                {
                    stack.Push(node.children[i]);
                }
            }
        }
        public IEnumerable<T> TreeValues(int rootIndex)
        {
            foreach (var node in Tree(rootIndex))
            {
                yield return this.GetValue(node);
            }
        }

        public IEnumerable<ISerializableTreeNode> BfsTree(int rootIndex)
        {
            // Yields level by level; for the same tree as above it gives 0, 1, 2, 3.
            var queue = new Queue<int>();
            queue.Enqueue(rootIndex);
            while (queue.Count > 0)
            {
                var node = nodes[queue.Dequeue()];
                yield return node;
                foreach (var child in node.children)
                {
                    queue.Enqueue(child);
                }
            }
        }
        public IEnumerable<T> BfsTreeValues(int rootIndex)
        {
            foreach (var node in BfsTree(rootIndex))
            {
                yield return this.GetValue(node);
            }
        }
        #endregion

        #region Mutate
        public ISerializableTreeNode Add(T value)
        {
            // The new node's index is the current count, matching the position where both lists
            // append it.
            var node = new SerializableTreeNode(nodes.Count);
            nodes.Add(node);
            values.Add(value);
            return node;
        }
        public ISerializableTreeNode Add(int parentIndex, T value)
        {
            // The node is added before Attach runs, so it exists even if Attach refuses the link.
            var node = Add(value);
            Attach(parentIndex, node.Index);
            return node;
        }
        public void Remove(int index)
        {
            var node = nodes[index];
            if (node.HasParent)
            {
                // 親のリストから除去
                nodes[node.parent].children.Remove(index);
            }
            // 子の親情報をクリア
            foreach (var i in node.children)
            {
                nodes[i].parent = -1;
            }

            // Removing shifts every later element down by one, so the loop below decrements every
            // stored index, parent and child greater than index. For example, removing 2 from
            // nodes 0..4 turns old 3 and 4 into 2 and 3.
            nodes.RemoveAt(index);
            values.RemoveAt(index);

            // index 、 children を変更
            foreach (var n in nodes)
            {
                if (n.index > index) { n.index--; }
                if (n.parent > index) { n.parent--; }
                for (int i = 0; i < n.children.Count; i++)
                {
                    if (n.children[i] > index) { n.children[i]--; }
                }
            }
        }
        public void RemoveTree(int rootIndex)
        {
            // ToList takes the whole walk up front, since each Remove changes the lists. Reading
            // child.Index at removal time gives the node's renumbered position, because Remove
            // updates these same node objects.
            foreach (var child in Tree(rootIndex).ToList())
            {
                Remove(child.Index);
            }
        }
        public bool Attach(int parentIndex, int childIndex)
        {
            {
                // 循環構造にならないかチェック
                var p = parentIndex;
                // Walks upward from the new parent; meeting the child means the child is the
                // parent or one of its ancestors, so linking would create a cycle. For example,
                // with 0 → 1, Attach(1, 0) visits 1 then 0 and returns false.
                while (p >= 0)
                {
                    if (p == childIndex) { return false; }
                    p = nodes[p].parent;
                }
            }

            // Detaching first removes the child from any old parent's list, so reattaching to the
            // same parent moves it to the end of that list instead of listing it twice.
            Detach(childIndex);

            nodes[parentIndex].children.Add(childIndex);
            nodes[childIndex].parent = parentIndex;
            return true;
        }
        public void Detach(int childIndex)
        {
            var child = nodes[childIndex];
            // A root is left as it is.
            if (!child.HasParent)
            {
                return;
            }
            nodes[child.parent].children.Remove(childIndex);
            child.parent = -1;
        }

        #endregion

    }

}

/*
 * Implements an intrusive generic tree. Each node stores its preorder successor (Next), its
 * parent, a previous-sibling link that wraps from the first child to the last, and the final node
 * of its own subtree (LastLeaf). Depth-first iteration follows Next until the node after LastLeaf.
 * Siblings form a circular chain, so NextSibling of the last child returns the first. The Push,
 * Insert and Detach methods splice whole subtrees into or out of the preorder chain, then walk up
 * the ancestors to fix LastLeaf where a subtree's end moved.
 */
using System.Collections.Generic;

namespace Gemini
{
	//Smart tree node that provides useful operations such as iteration.
	public class TreeNode<T> where T : TreeNode<T>
	{
			#region Linked list implementation
		public T Next { get; private set; }
		public T Parent { get; private set; }
		public T PrevSibling { get; private set; }
		public T LastLeaf { get; private set; }
		#endregion

		#region Constructors
		public TreeNode()
		{
			Next = null;
			Parent = null;
			// A lone node is its own previous sibling and its own last leaf, which is what makes
			// IsLeaf true.
			PrevSibling = this as T;
			LastLeaf = this as T;
		}
		#endregion
	
		#region Properties
		public bool IsRoot { get { return Parent == null; } }
		public bool IsLeaf { get { return LastLeaf == this; } }
		/// <summary>
		/// This is the preorder predecessor: a first child follows its parent, and any other node
		/// follows the last leaf of its previous sibling.
		/// </summary>
		public T Prev { get { return IsRoot || Parent.Next == this ? Parent : PrevSibling.LastLeaf; } }
		public T FirstChild { get { return IsLeaf ? null : Next; } }
		public T LastChild { get { return IsLeaf ? null : Next.PrevSibling; } }
		public T NextSibling { get { return IsRoot ? PrevSibling : (LastLeaf.Next != null && LastLeaf.Next.Parent == Parent ? LastLeaf.Next : Parent.FirstChild); } }
		public T Root { get { TreeNode<T> node=this as T; while(!node.IsRoot) node = node.Parent; return node as T; } }
		public int Level
		{
			get {
				int l = 0;
				for(TreeNode<T> node = this; !node.IsRoot; node = node.Parent)
					l++;
				return l;
			}
		}
		#endregion
		
		public bool Contains(TreeNode<T> node)
		{
			for(TreeNode<T> n=node; n!=null; n=n.Parent)
				if(n == this)
					return true;
			return false;
		}

		public IEnumerator<T> GetEnumerator()
		{
			return Tree.GetEnumerator();
		}

		//DFS(Depth-first search)
		public IEnumerable<T> Tree
		{
			get{
				T node = this as T;
				// end is null for the last subtree in the whole chain, so iteration then runs to
				// the end of the list.
				T end = LastLeaf.Next;
				for(T n=node; n!=end; n=n.Next)
					yield return n;
			}
		}
		//BFS(Breadth-first search)
		public IEnumerable<T> BfsTree
		{
			get
			{
				Queue<T> nodes = new Queue<T>();
				nodes.Enqueue(this as T);
				while(nodes.Count>0)
				{
					T node = nodes.Dequeue();
					yield return node;
					foreach(T child in node.Children)
						nodes.Enqueue(child);
				}
			}
		}

		public IEnumerable<T> Siblings
		{
			get
			{
				yield return this as T;
				// Stops once the walk returns to this node, relying on the sibling chain being
				// circular.
				for(T n=NextSibling; n!=this; n=n.NextSibling)
					yield return n;
			}
		}

		public IEnumerable<T> Children
		{
			get{
				if(!IsLeaf)
				{
					T first = FirstChild;
					foreach(T c in first.Siblings)
						yield return c;
				}
			}
		}
		
		public bool PushBack(T node)			//apppends
		{
			// Rejects this node itself or any of its ancestors, since attaching one would create a
			// cycle.
			if(node == null || node.Contains(this))
				return false;

			node.Detach();
			T first = FirstChild;					//remember for later
			T last = LastChild;
			T end = LastLeaf;
			node.Parent = this as T;
			// A sole child links to itself; otherwise the new last child points back to the old
			// last one.
			node.PrevSibling = last != null ? last : node;	//done
			node.LastLeaf.Next = end.Next;				//update end
			end.Next = node;							//update end
			LastLeaf = node.LastLeaf;					//update end
			// The first child's wrap-around link now reaches the new last child.
			if(first != null)
				first.PrevSibling = node;
			//update familial tree
			for(T p = Parent; p != null; p = p.Parent)
			{
				// Only ancestors whose subtree ended at the old end share that end, so the walk
				// stops at the first one that does not.
				if(p.LastLeaf != end)
					break;
				p.LastLeaf = LastLeaf;
			}
			return true;
		}

		public bool PushFront(T node)			//preppends
		{
			if(node == null || node.Contains(this))
				return false;

			node.Detach();
			node.Parent = this as T;				//done
			node.LastLeaf.Next = Next;				//done
			if(IsLeaf)	//leaf node
			{
				node.PrevSibling = node;			//done
				Next = node;						//done
				LastLeaf = node.LastLeaf;			//done
				for(T p = Parent; p != null; p = p.Parent)	//update end
				{
					if(p.LastLeaf != this)
						break;
					p.LastLeaf = LastLeaf;
				}
			}else		//internal node
			{
				// The new first child takes over the wrap-around link to the last child, and the
				// old first child now points back to it.
				node.PrevSibling = LastChild;		//done
				Next.PrevSibling = node;			//done
				Next = node;						//done
			}
			return true;
		}
	
		public bool InsertBack(T node)		//inserts after
		{
			if(node == null || node.Contains(this) || IsRoot)
				return false;

			node.Detach();
			T ns = NextSibling;
			// For the last child, NextSibling wraps to the first child, so the node is appended to
			// the parent instead.
			if(ns != Parent.FirstChild)
				ns.InsertFront(node);
			else
				Parent.PushBack(node);
			return true;
		}

		public bool InsertFront(T node)		//inserts before
		{
			if(node == null || node.Contains(this) || IsRoot)
				return false;

			node.Detach();
			// Prev.Next is this node itself, so the new subtree is spliced between this node's
			// predecessor and this node.
			T pe = Prev.Next;
			T p = Prev;
			node.Parent = Parent;				//done
			node.PrevSibling = PrevSibling;		//done
			node.LastLeaf.Next = pe;			//done
			p.Next = node;						//done
			PrevSibling = node;					//done
			return true;
		}

		public void Detach()
		{
			if(IsRoot)
				return;

			T prev = Prev;
			NextSibling.PrevSibling = PrevSibling;	//update siblings
			// Unlinks the whole subtree from the preorder chain by joining its predecessor to
			// whatever followed its last leaf.
			prev.Next = LastLeaf.Next;				//update spine
			//update end
			for(T p = Parent; p != null; p = p.Parent)
			{
				if(p.LastLeaf != LastLeaf)
					break;
				// Ancestors whose subtree ended inside this subtree now end at the predecessor.
				p.LastLeaf = prev;
			}
			Parent = null;
			PrevSibling = this as T;
			// Terminates the detached subtree's own chain at its last leaf.
			LastLeaf.Next = null;
		}

		//removes first child from collection
		public T PopFront()
		{
			if(IsLeaf)
				return null;

			T first = FirstChild;
			first.Detach();			//perform all adjustments
			return first;
		}
		
		//removes last child from colleciton
		public T PopBack()
		{
			if(IsLeaf)
				return null;

			T last = LastChild;
			last.Detach();			//perform all adjustments
			return last;
		}
		
		public void Clear()
		{
			Detach();
			// Each removed child keeps its own descendants attached.
			while(!IsLeaf)
				PopFront();
		}
	}
}

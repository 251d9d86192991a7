/*
 * Spatial index over a fixed rectangle. Each object is filed by a key rectangle into the deepest
 * quadrant node whose bounds Contains it, at most four levels below the root. Child nodes are
 * created only when a key fits them. Queries walk from the root into children whose bounds meet
 * the query and return every object stored on the visited nodes, so results are candidates, not
 * exact matches.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Gemini
{
	public class QuadTree<T>
	{
		Node root;
		int MaxLevel;

		public Rect Bounds { get { return root.bounds; } }

		public QuadTree(Rect bounds)
		{
			root = new Node(bounds);
			// The root's Add starts at 4 and each descent passes one less. A node reached at 0
			// stores the object itself.
			MaxLevel = 4;
		}

		public void Add(T obj, Rect key)
		{
			root.Add(obj, key, MaxLevel);
		}

		public IEnumerable<T> Find(Rect key)
		{
			return root.Find(key);
		}
		public IEnumerable<T> Find(Vector2 key)
		{
			return root.Find(key);
		}

		public IEnumerable<T> FindX(float x)
		{
			return root.FindX(x);
		}

		public IEnumerable<T> FindY(float y)
		{
			return root.FindY(y);
		}

		public void Reset()
		{
			// Drops all objects and nodes but keeps the bounds.
			root = new Node(root.bounds);
		}

		/// <summary>
		/// 4分木ノード
		/// </summary>
		private class Node
		{
			public Rect bounds;
			public Node[] nodes = new Node[4];
			public List<T> objects = new List<T>();

			public Node(Rect bounds)
			{
				this.bounds = bounds;
			}

			public void Add(T obj, Rect key, int level)
			{
				// 指定された矩形が分割した矩形に収まったら分割した矩形で再度ノードを作る
				// ※収まらない場合はこのノードのオブジェクトリストに格納される

				if (level > 0)
				{
					for (var i = 0; i < 4; i++)
					{
						// 既に存在するノードに含まれるなら再帰処理
						if (nodes[i] != null)
						{
							// An existing child is checked before a new node is made for the same
							// quadrant.
							if (nodes[i].bounds.Contains(key))
							{
								nodes[i].Add(obj, key, --level);
								return;
							}
						}
						else
						{
							// ノードを分割して、指定された矩形が収まったら新規にノードを作成
							var subBounds = SplitBounds(i);
							if (subBounds.Contains(key))
							{
								nodes[i] = new Node(subBounds);
								nodes[i].Add(obj, key, --level);
								return;
							}
						}
					}
				}
				// どの分割矩形にも収まらなかった
				objects.Add(obj);
			}

			/// <summary>
			/// Lazy iterator: the tree is walked only when the result is enumerated, so objects
			/// added in between are included.
			/// </summary>
			public IEnumerable<T> Find(Rect key)
			{
				// このノードに含まれるオブジェクトを先に返す
				foreach (var t in objects)
				{
					// Objects on this node are returned whatever their own key, including keys
					// outside every quadrant, which stay on the root.
					yield return t;
				}
				// 子ノードを再帰的に探査していく
				foreach (var t in nodes.Where(n => n != null && n.bounds.Overlaps(key)))
				{
					foreach (var v in t.Find(key))
					{
						yield return v;
					}
				}
			}

			public IEnumerable<T> Find(Vector2 key)
			{
				foreach (var t in objects)
				{
					yield return t;
				}
				foreach (var t in nodes.Where(n => n != null && n.bounds.Contains(key)))
				{
					foreach (var v in t.Find(key))
					{
						yield return v;
					}
				}
			}

			public IEnumerable<T> FindX(float x)
			{
				foreach (var t in objects)
				{
					yield return t;
				}
				// Edges are inclusive, so an x on a shared border visits both neighbouring
				// children.
				foreach (var t in nodes.Where(n => n != null && n.bounds.xMin <= x && x <= n.bounds.xMax))
				{
					foreach (var v in t.FindX(x))
					{
						yield return v;
					}
				}
			}

			public IEnumerable<T> FindY(float y)
			{
				foreach (var t in objects)
				{
					yield return t;
				}
				foreach (var t in nodes.Where(n => n != null && n.bounds.yMin <= y && y <= n.bounds.yMax))
				{
					foreach (var v in t.FindY(y))
					{
						yield return v;
					}
				}
			}

			private Rect SplitBounds(int i)
			{
				var size = bounds.size * 0.5f;
				switch (i)
				{
					// For bounds (0,0,100,100), quadrant 0 starts at (0,0), 1 at (50,0), 2 at
					// (0,50) and 3 at (50,50), each 50 by 50.
					case 0: return new Rect(bounds.position, size);
					case 1: return new Rect(bounds.position + new Vector2(size.x, 0), size);
					case 2: return new Rect(bounds.position + new Vector2(0, size.y), size);
					case 3: return new Rect(bounds.position + size, size);
					// Only reached for an index outside 0–3, which the Add loop never passes.
					default: return Rect.zero;
				}
			}
		}
	}
}

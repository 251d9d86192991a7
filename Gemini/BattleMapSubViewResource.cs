/*
 * Supplies the sprites, rotations and positions for drawing a battle map graph's nodes, edges,
 * events and units, using sprites and sizes set on the asset. A node's sprite and rotation both
 * come from a four-direction adjacency array in the order up, left, down, right. The number of
 * true entries picks the shape, and the rotation turns it into place. Positions lay nodes on a
 * grid whose step is node size plus edge length (edgeSize.y). With fitting on, sizes shrink to fit
 * MapParentSize and the map is shifted to centre. Fitted node position calls refresh the centring
 * offset that fitted edge positions reuse.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.BattleMap;
using GeServerAgent.Utility;

namespace Gemini
{
	[CreateAssetMenu(menuName = "Gemini/BattleMapSubViewResource")]
	public class BattleMapSubViewResource : ScriptableObject
	{
		/// <summary>
		/// Serialized defaults. NodeSize and EdgeSize below are the working copies that fitting
		/// scales, and SetDefaultSize restores them from these.
		/// </summary>
		[SerializeField] private Vector2 nodeSize;
		[SerializeField] private Vector2 edgeSize;

		[SerializeField] private Sprite edge;

		[SerializeField] private Node normal;
		[SerializeField] private Node start;
		[SerializeField] private Node goal;

		/// <summary>
		/// One sprite per adjacency shape. GetNodeRotation supplies the turn, so each sprite covers
		/// every orientation of its shape.
		/// </summary>
		[System.Serializable]
		private class Node
		{
			public Sprite path1;
			public Sprite path2I;
			public Sprite path2L;
			public Sprite path3;
			public Sprite path4;

			public Sprite GetSprite(bool[] adj)
			{
				switch (adj.Count(b => b))
				{
					case 1: return path1;
					// With two edges, exactly one of up and down means the edges meet at a corner
					// (L). Up+down or left+right both give equal adj[0] and adj[2], which means a
					// straight piece (I).
					case 2: return (adj[0] != adj[2]) ? path2L : path2I;
					case 3: return path3;
					case 4: return path4;
				}
				// A node with no adjacent edges gets no sprite.
				return null;
			}
		}

		[SerializeField] private List<UnityEngine.Sprite> units;
		[SerializeField] private List<Event> events;

		[System.Serializable]
		private class Event
		{
			public BattleMapEventSubType eventType;
			public Sprite sprite;
			public int blockadeType;
		}

		/// <summary>
		/// ノードを起点に上下左右に上記のエッジが存在するかを調べる
		/// それぞれ上、左、下、右の順番でtrue or falseを返す
		/// </summary>
		private bool[] GetAdjacents(Graph<BattleMapNodeValue, BattleMapEdgeValue>.INode node)
		{
			return new[]
				{
					node.Edges.Any(e => e.IsUp()),
					node.Edges.Any(e => e.IsLeft()),
					node.Edges.Any(e => e.IsDown()),
					node.Edges.Any(e => e.IsRight())
				};
		}

		/// <summary>
		/// 上下左右にエッジが存在するかどうかを元にノードの回転角度を取得する
		/// </summary>
		private float GetNodeRotation(bool[] adj)
		{
			switch (adj.Count(b => b))
			{
				case 1:
					if (adj[0])
						return 0f;
					if (adj[1])
						return 90f;
					if (adj[2])
						return 180f;
					if (adj[3])
						return 270f;
					break;

				case 2:
					if (adj[0] && adj[2])
						return 0f;
					if (adj[1] && adj[3])
						return 90f;
					// For corner pairs, up+right is the unrotated L, and each step around the
					// sides adds 90, so left+down gives 180.
					if (adj[0] && adj[3])
						return 0f;
					if (adj[0] && adj[1])
						return 90f;
					if (adj[1] && adj[2])
						return 180f;
					if (adj[2] && adj[3])
						return 270f;
					break;

				case 3:
					// With three edges, the angle is set by the single missing side; for example,
					// no left edge gives 90.
					if (!adj[0])
						return 0f;
					if (!adj[1])
						return 90f;
					if (!adj[2])
						return 180f;
					if (!adj[3])
						return 270f;
					break;
			case 4:
				return 0f;
			}
			// Zero edges and the four-edge cross both end here with no turn.
			return 0f;
		}

		public Vector2 NodeSize { get; set; }
		public Vector2 EdgeSize { get; set; }

		/// <summary>
		/// Grid dimensions in nodes, used by fitting to measure the whole map.
		/// </summary>
		public Vector2 NodeCount { get; set; } = new Vector2(0f,0f);

        public Vector2 MapParentSize { get; set; } = new Vector2(0f, 0f);

        /// <summary>
        /// The smallest grid coordinate, subtracted from every node position so the map starts at
        /// (0,0).
        /// </summary>
        public Vector2 NodeMinPositon { get; set; } = new Vector2(0f, 0f);

		/// <summary>
		/// Offset that moves the fitted map centre onto the parent centre; only CalcMapSize writes
		/// it.
		/// </summary>
		private Vector2 mapMoveDistance;


		/// <summary>
		/// 各コンポーネントのサイズを初期化する
		/// </summary>
		public void Initialize()
        {
			// Resets sizes to the defaults so a later fit starts from unscaled values rather than
			// compounding an earlier scale.
			SetDefaultSize();
			NodeCount = new Vector2(0f, 0f);
            NodeMinPositon = new Vector2(0f, 0f);
            MapParentSize = new Vector2(0f, 0f);
        }

		/// <summary>
		/// 各コンポーネントのサイズを初期化する
		/// </summary>  
		public void SetDefaultSize()
		{
            NodeSize = nodeSize;
            EdgeSize = edgeSize;
        }

        /// <summary>
        /// コンポーネントのサイズをマップサイズから算出で
		/// サイズの変更を行う
        /// </summary>
        private void ChangeComponentSize()
        {

			// Full map extent is n nodes plus n-1 gaps; for example, 5 nodes of 100 with edge 50
			// gives 4*150+100 = 700.
			Vector2 scrollAreaSize = new Vector2((NodeSize.x + EdgeSize.y) * (NodeCount.x - 1f) + NodeSize.x, (NodeSize.y + EdgeSize.y) * (NodeCount.y - 1f) + NodeSize.y);
			// The factor starts at 1, only ever shrinks, and takes the tighter axis; for example,
			// a parent 560 wide against a 700-wide map gives 0.8.
			float conefficient = 1f;
			if(MapParentSize.x < scrollAreaSize.x)
			{
				conefficient = Mathf.Min(conefficient, MapParentSize.x / scrollAreaSize.x);
			}
			if (MapParentSize.y < scrollAreaSize.y)
			{
				conefficient = Mathf.Min(conefficient, MapParentSize.y / scrollAreaSize.y);
			}

			// NodeSize and EdgeSize are scaled in place, so the next call starts from the already
			// scaled values.
			EdgeSize = new Vector2(EdgeSize.x * conefficient, EdgeSize.y * conefficient);
			NodeSize = new Vector2(NodeSize.x * conefficient, NodeSize.y  * conefficient);
			scrollAreaSize = new Vector2((NodeSize.x + EdgeSize.y) * (NodeCount.x - 1f) + NodeSize.x, (NodeSize.y + EdgeSize.y) * (NodeCount.y - 1f) + NodeSize.y);
		}


		/// <summary>
		/// マップ内の位置を取得する
		/// </summary>
		public Vector2 GetNodePosition(float x,float y, bool isAdjustMapSize)
        {
            // With fitting off, the serialized sizes are used and any scaling is ignored.
            var nSize = isAdjustMapSize ? NodeSize : nodeSize;
            var eSize = isAdjustMapSize ? EdgeSize : edgeSize;

            // Centre of the cell at grid (x, y); for example, node 100, edge 50 and x = 2 give 50
            // + 2*150 = 350.
            return new Vector2(
				0.5f * nSize.x + x * (nSize.x + eSize.y),
				0.5f * nSize.y + y * (nSize.y + eSize.y)
				);
		}
        public Vector2 GetNodePosition(Vector2 p)
        {
            // Unfitted position for a raw grid point, shifted by NodeMinPositon.
            return GetNodePosition(p.x - NodeMinPositon.x, p.y - NodeMinPositon.y, false);
        }
        /// <summary>
        /// マップの移動距離を算出する
        /// </summary>
        private void CalcMapSize()
		{
			ChangeComponentSize();

			float MapWidth = (NodeSize.x + EdgeSize.y) * (NodeCount.x - 1f) + NodeSize.x; 
			float MapHeight = (NodeSize.y + EdgeSize.y) * (NodeCount.y - 1f) + NodeSize.y;
			Vector2 MapCenter = new Vector2(MapWidth / 2.0f, MapHeight / 2.0f);
			Vector2 MapPanelCenter = new Vector2(MapParentSize.x/2.0f, MapParentSize.y/2.0f);
			// Parent centre minus map centre; for example, a parent 800 wide and a map 700 wide
			// give an x shift of 50.
			mapMoveDistance = MapPanelCenter - MapCenter;
		}

		/// <summary>
		/// マップ内の位置を取得する
		/// </summary>
		public Vector2 GetNodePosition(Graph<BattleMapNodeValue, BattleMapEdgeValue>.INode node, bool isAdjustMapSize)
        {
            if (isAdjustMapSize)
            {
                // Recomputes the scale and centring offset on every fitted call, so the result
                // follows the current NodeCount and MapParentSize.
                CalcMapSize();
                return GetNodePosition(node.Value.Position.x - NodeMinPositon.x, node.Value.Position.y - NodeMinPositon.y, isAdjustMapSize) + mapMoveDistance;
            }
            else
            {
                return GetNodePosition(node.Value.Position.x - NodeMinPositon.x, node.Value.Position.y - NodeMinPositon.y, isAdjustMapSize);
            }
        }
        /// <summary>
        /// ノードの回転を取得する
        /// </summary>
        public Quaternion GetNodeRotation(Graph<BattleMapNodeValue, BattleMapEdgeValue>.INode node)
		{
			var adj = GetAdjacents(node);
			var z = GetNodeRotation(adj);

			return Quaternion.Euler(0f, 0f, z);
		}

		/// <summary>
		/// ノードのスプライトを取得する
		/// </summary>
		public Sprite GetNodeSprite(Graph<BattleMapNodeValue, BattleMapEdgeValue>.INode node)
		{
			if(node.Value.IsEvent(BattleMapEventType.START))
			{
				return start.GetSprite(GetAdjacents(node));
			}
			if (node.Value.IsEvent(BattleMapEventType.GOAL))
			{
				return goal.GetSprite(GetAdjacents(node));
			}
            return normal.GetSprite(GetAdjacents(node));
		}

		/// <summary>
		/// エッジのスプライトを取得する
		/// </summary>
		public Sprite GetEdgeSprite(Graph<BattleMapNodeValue, BattleMapEdgeValue>.IEdge edge)
		{
			return this.edge;
		}

		/// <summary>
		/// エッジの位置を取得する
		/// </summary>
		public Vector2 GetEdgePosition(Graph<BattleMapNodeValue, BattleMapEdgeValue>.IEdge edge,  bool isAdjustMapSize)
		{
			Vector2 position = new Vector2(0f, 0f);
			// An edge sits halfway between its two nodes: it takes one end node's cell centre and
			// adds half a grid step along the edge's axis.
			if (edge.IsUp() || edge.IsDown())
			{
				var p = edge.IsUp() ? edge.From.Value.Position : edge.To.Value.Position;
				position  = GetNodePosition(p.x - NodeMinPositon.x, p.y - NodeMinPositon.y, isAdjustMapSize) + new Vector2(0f, 0.5f * (NodeSize.y + EdgeSize.y));
			}
			else
			{
				var p = edge.IsRight() ? edge.From.Value.Position : edge.To.Value.Position;
				position = GetNodePosition(p.x - NodeMinPositon.x, p.y - NodeMinPositon.y, isAdjustMapSize) + new Vector2(0.5f * (NodeSize.x + EdgeSize.y), 0f);
			}
            // mapMoveDistance is set only by fitted node position calls, so a fitted edge position
            // depends on one of those having run first.
            if (isAdjustMapSize)
                return position + mapMoveDistance;
            else
                return position;
		}

		/// <summary>
		/// エッジの回転を取得する
		/// </summary>
		public Quaternion GetEdgeRotation(Graph<BattleMapNodeValue, BattleMapEdgeValue>.IEdge edge)
		{
			if (edge.IsUp() || edge.IsDown())
			{
				// The edge sprite is drawn vertical, and horizontal edges turn it 90 degrees.
				return Quaternion.identity;
			}
			else
			{
				return Quaternion.Euler(0f, 0f, 90f);
			}
		}

		/// <summary>
		/// ノードのイベントからスプライトを取得する
		/// </summary>
		public Sprite GetEventSprite(BattleMapEvent ev)
		{
			// Blockade events are matched on the event's block value and all others on their
			// subtype; with no match the result is null.
			if(ev.EventType == BattleMapEventType.BLOCK)
			{
				var blockadeType = (int)((BattleMapBlockEvent)ev).Block;
				return events.FirstOrDefault(x => (int)x.eventType == 600 && x.blockadeType == blockadeType)?.sprite;
			}
			else
			{
				return events.FirstOrDefault(x => x.eventType == ev.EventSubType)?.sprite;
			}
		}

		/// <summary>
		/// ユニットのスプライトを取得する
		/// </summary>
		public Sprite GetUnitSprite(BattleMapUnitGroup unitGroup)
		{
			// Guests take the sprite at index 5, and squads map SquadNumber 1 to index 0; an index
			// outside the list throws.
			if(unitGroup.IsGuest)
			{
				return units[5];
			}
			return units[unitGroup.SquadNumber - 1];
		}
	}
}

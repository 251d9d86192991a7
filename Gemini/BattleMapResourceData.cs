/*
 * Resolves sprites for battle map events and supplies layout for the map grid.
 * BattleMapEventResourceData is an asset that holds one default sprite set per event kind.
 * BattleMapEventResource takes that asset from BattleMapResourceManager the first time it loads.
 * It then builds a cache keyed by spot key, where each sprite comes from the shared atlas by
 * resource id and falls back to the default when the id is empty or not found. Lookups read the
 * cache first and the defaults second. BattleMapResourceData turns grid coordinates into world
 * positions and picks weighted random decorations.
 */
using UnityEngine;
using UnityEngine.U2D;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Gemini
{
	using Gemini.Resource;
	using GeServerAgent.Utility;
	using GeServerAgent.Model.Service;
	using GeServerAgent.Model.Entity.Define;
	using GeServerAgent.Model.Entity.ViewModel;
	using GeServerAgent.Model.Entity.ViewModel.BattleMap;
	using BattleMap = GeServerAgent.Model.Entity.ViewModel.BattleMap.BattleMap;

	[CreateAssetMenu(menuName = "Gemini/BattleMapEventResourceData")]
	public class BattleMapEventResourceData : ScriptableObject
	{
		/// <summary>
		/// type is compared with the block value cast to int when one of blockadeEventSprites is
		/// chosen.
		/// </summary>
		[Serializable]
		public class EventSprite
		{
			public Sprite sprite;
			public Sprite completedSprite;
			public Sprite balloonSprite;
			public Sprite icon;
			public int type;
			public bool isBack;
		}

		public Sprite balloonSprite;
		public Vector3 balloonPosition = new Vector3(1f, 1f, 0f);
		public float  balloonScale     = 2f;
		public Vector3 balloonLocalCenter = new Vector3(0.4f, 0.48f, 0f);

		public EventSprite startMainEventSprite;
		public EventSprite startSubEventSprite;
		public EventSprite flagEventSprite;
		public EventSprite goalEventSprite;

		public EventSprite enemyEventSprite;
		public EventSprite bossEventSprite;

		public EventSprite treasureBoxEventSprite;     // ツボ
		public EventSprite treasureTakeEventSprite;    // ビン
		public EventSprite treasureMineEventSprite;    // 採掘場
		public EventSprite treasureFruitEventSprite;   // 果物
		public EventSprite treasureExtractEventSprite; // 抽出物

		public EventSprite blockadeEventSprite;

		public EventSprite  warpStartEventSprite;
		public EventSprite  warpEndEventSprite;

		public EventSprite scenarioEventSprite;
		public EventSprite trapEventSprite;
		public EventSprite healEventSprite;
		public EventSprite statusEventSprite;

		/// <summary>
		/// Variants for each block kind, searched before the single blockadeEventSprite.
		/// </summary>
		public List<EventSprite> blockadeEventSprites;
	}

	[CreateAssetMenu(menuName = "Gemini/BattleMapEventResource")]
	public class BattleMapEventResource : ScriptableObject
	{
		/// <summary>
		/// Cache filled by LoadMapEvent and emptied at the start of each LoadMapAsync.
		/// </summary>
		private Dictionary<string, BattleMapEventResourceData.EventSprite> eventSprites = new Dictionary<string, BattleMapEventResourceData.EventSprite>();

		public BattleMapEventResourceData Data { get; private set; }

		/// <summary>
		/// Data is set only once, and later calls return at once. Nothing is awaited, so the call
		/// completes synchronously. If the manager gives null, Data stays null and the next call
		/// tries again.
		/// </summary>
		public async Task LoadDefaultAsync()
		{
			if (Data != null)
			{
				return;
			}
			Data = BattleMapResourceManager.Instance.DefaultEventResourceData;
		}

		public async Task LoadMapAsync(BattleMap map)
		{
			await LoadDefaultAsync();
			// Emptied first so that spot keys from an earlier map don't remain after the new map
			// loads.
			eventSprites.Clear();

			// マップイベント
			foreach (var ev in map.Graph.Events)
			{
				LoadMapEvent( ev );
			}
		} 


		//	マップイベントの個別ロード
		public void LoadMapEvent(BattleMapEvent ev)
		{
			// The default must be non-null, because the fallbacks below read its fields for every
			// slot.
			var defaultSprite = GetDefaultEventSprite(ev);

			var sprite = new BattleMapEventResourceData.EventSprite();

			// イベントスプライト
			sprite.sprite = LoadSprite( ev.ResourceId ) ?? defaultSprite.sprite;

			// 吹き出しスプライト
			sprite.balloonSprite = LoadSprite( ev.BalloonResourceId ) ?? defaultSprite.balloonSprite;

			// アイコンスプライト
			sprite.icon = LoadSprite( ev.IconResourceId ) ?? defaultSprite.icon;

			sprite.completedSprite = LoadSprite( ev.CompletedResourceId ) ?? defaultSprite.completedSprite;
			// type and isBack always come from the default set, never from the event.
			sprite.type = defaultSprite.type;
			sprite.isBack = defaultSprite.isBack;

			// Indexer assignment, so an event with the same spot key replaces the earlier entry.
			eventSprites[ev.SpotKey] = sprite;
		}


		/// <summary>
		/// Returns a new copy of the four sprite fields only, so type and isBack stay 0 and false.
		/// The default for subType must exist.
		/// </summary>
		public async Task<BattleMapEventResourceData.EventSprite> LoadEventIcon( BattleMapEventSubType subType )
		{
			await LoadDefaultAsync();
			var ev = GetDefaultEventSprite( subType );
			return new BattleMapEventResourceData.EventSprite()
			{
				sprite    = ev.sprite, 
				balloonSprite = ev.balloonSprite,
				icon      = ev.icon,
				completedSprite = ev.completedSprite
			};
		}

		/// <summary>
		/// With no icon id, this returns the default icon, or null for an unmapped subtype. With an
		/// id, it returns only the atlas result, which can be null, with no default fallback.
		/// </summary>
		public async Task<Sprite> LoadEventIconAsync(CommonQuestService.EventSpotData ev)
		{
			if (ev == null)
			{
				return null;
			}
			await LoadDefaultAsync();
			if (string.IsNullOrEmpty(ev.IconResourceId))
			{
				return GetDefaultEventSprite(ev.EventSubType)?.icon;
			}
			return LoadSprite(ev.IconResourceId);
		}

		/// <summary>
		/// An empty id gives null without an atlas lookup or a warning. A missing sprite logs a
		/// warning and gives null, which callers' ?? then replaces with the default.
		/// </summary>
		private Sprite LoadSprite( string resourceId )
		{
			if (string.IsNullOrEmpty(resourceId))
			{
				return null;
			}

			var sprite = BattleMapResourceManager.Instance.EventSpriteAtlas.GetSprite(resourceId);
			if (sprite == null)
			{
				GeLogger.Warning($"BattleMapEventResource : スプライト({resourceId})をAtlasから取得できませんでした");
			}

			return sprite;
		}

		public BattleMapEventResourceData.EventSprite GetEventSprite(BattleMapEvent ev)
		{
			if (ev == null)
			{
				return null;
			}
			// Events never passed to LoadMapEvent still get their default sprite set here.
			return FindEventSprite(ev.SpotKey) ?? GetDefaultEventSprite(ev);
		}

		public Sprite GetTreasureIcon(BattleMapTreasureType treasure)
		{
			switch (treasure)
			{
				case BattleMapTreasureType.Box:
					return GetDefaultEventSprite(BattleMapEventSubType.TreasureBox ).icon;
				case BattleMapTreasureType.Take:
					return GetDefaultEventSprite(BattleMapEventSubType.TreasureTake ).icon;
				case BattleMapTreasureType.Mine:
					return GetDefaultEventSprite(BattleMapEventSubType.TreasureMine ).icon;
				case BattleMapTreasureType.Fruit:
					return GetDefaultEventSprite(BattleMapEventSubType.TreasureFruit ).icon;
				case BattleMapTreasureType.Extract:
					return GetDefaultEventSprite(BattleMapEventSubType.TreasureExtract ).icon;
				// Battle items and drives share the box icon.
				case BattleMapTreasureType.BattleItem:
				case BattleMapTreasureType.Drive:
					return GetDefaultEventSprite(BattleMapEventSubType.TreasureBox ).icon;
				// Unlisted treasure kinds have no icon.
				default:
					return null;
			}
		}

		private BattleMapEventResourceData.EventSprite FindEventSprite( string spotKey)
		{
			if ( !eventSprites.TryGetValue(spotKey, out var sprite) )
			{
				return null;
			}

			return sprite;
		}

		// マップイベント情報に基づくデフォルトスプライトの取得
		private BattleMapEventResourceData.EventSprite GetDefaultEventSprite(BattleMapEvent ev)
		{
			// Blockade events are cast to BattleMapBlockEvent to read their block kind. For
			// example, a block value of 2 picks the first entry whose type is 2. If the list is
			// null or has no match, the single blockade sprite is used.
			if (ev.EventSubType == BattleMapEventSubType.Blockade)
			{
				var blockadeEvent = ev as BattleMapBlockEvent;
				return Data.blockadeEventSprites?.FirstOrDefault(s => s.type == (int)blockadeEvent.Block) ?? Data.blockadeEventSprite;
			}
			return GetDefaultEventSprite(ev.EventSubType);
		}

		// マップイベントタイプに基づくデフォルトスプライトの取得
		private BattleMapEventResourceData.EventSprite GetDefaultEventSprite( BattleMapEventSubType type)
		{
			switch (type)
			{
				case BattleMapEventSubType.StartMain:		return Data.startMainEventSprite;
				case BattleMapEventSubType.StartSub:		return Data.startSubEventSprite;
				case BattleMapEventSubType.Flag:			return Data.flagEventSprite;
				case BattleMapEventSubType.Goal:			return Data.goalEventSprite;

				case BattleMapEventSubType.Enemy:			return Data.enemyEventSprite;
				// Both boss subtypes share one sprite, and both status subtypes further down share
				// statusEventSprite.
				case BattleMapEventSubType.EnemyBoss:      return Data.bossEventSprite;
				case BattleMapEventSubType.EnemyBossAlpha: return Data.bossEventSprite;

				case BattleMapEventSubType.TreasureBox:    return Data.treasureBoxEventSprite; //ツボ
				case BattleMapEventSubType.TreasureTake:   return Data.treasureTakeEventSprite; // ビン
				case BattleMapEventSubType.TreasureMine:  return Data.treasureMineEventSprite; //採掘場
				case BattleMapEventSubType.TreasureFruit:    return Data.treasureFruitEventSprite;//果物
				case BattleMapEventSubType.TreasureExtract:  return Data.treasureExtractEventSprite;//抽出物

				case BattleMapEventSubType.WarpStart:		return Data.warpStartEventSprite;
				case BattleMapEventSubType.WarpEnd:		return Data.warpEndEventSprite;

				case BattleMapEventSubType.Scenario:        return Data.scenarioEventSprite;
				case BattleMapEventSubType.Trap:            return Data.trapEventSprite;
				case BattleMapEventSubType.Heal:            return Data.healEventSprite;
				case BattleMapEventSubType.StatusRecover:     return Data.statusEventSprite;
				case BattleMapEventSubType.StatusRecoverAll:  return Data.statusEventSprite;
				// Reached only when a caller passes the subtype directly, so the variants for each
				// block kind are skipped.
				case BattleMapEventSubType.Blockade :        return Data.blockadeEventSprite;

				// Unmapped subtypes give null, which callers that read fields at once cannot
				// accept.
				default:                              return null;
			}
		}
	}

	[CreateAssetMenuAttribute(menuName = "Gemini/BattleMapResourceData")]
	public class BattleMapResourceData : ScriptableObject
	{
		[Serializable]
		public class MapObject
		{
			public Sprite  sprite;
			public bool    isBack;
			public bool    isFixed;

			public float   radius = 0.2f;
			public float   minScale = 1f;
			public float   maxScale = 1f;
			/// <summary>
			/// Relative chance used by PickMapObject, so a weight of 3 is picked three times as
			/// often as a weight of 1.
			/// </summary>
			public float   weight = 1f;
			public Vector2 fixedPosition = Vector2.zero;
		}

		public Sprite nodeSprite;
		public Sprite vEdgeSprite;
		public Sprite hEdgeSprite;
		public SpriteAtlas spriteAtlas;

		public List<MapObject> mapObjects = new List<MapObject>();

		public int MapObjectCountMin = 2;
		public int MapObjectCountMax = 4;

		/// <summary>
		/// Grid basis vectors, one step in grid x and one step in grid y.
		/// </summary>
		public Vector2 nodeUnitX = new Vector2(2.966f, -1.413f);
		public Vector2 nodeUnitY = new Vector2(3.016f,  1.445f);
		public Vector3 edgeHPosition = new Vector3(1.92f, -0.813f, -0.1f);
		public Vector3 edgeVPosition = new Vector3(1.11f,  0.657f, 0.6f);
		public Vector2 nodeLocalCenter = new Vector2(-0.12f, 0.12f);
		public Vector2 nodeLocalSize = new Vector2(0.32f, 0.32f);

		/// <summary>
		/// Plane position is x*nodeUnitX + y*nodeUnitY, and z is y - x for depth. For example,
		/// (1,0) gives (2.966, -1.413, -1) and (0,1) gives (3.016, 1.445, 1).
		/// </summary>
		public Vector3 GetNodePosition(float x, float y) { return (Vector3)(x * nodeUnitX + y * nodeUnitY) + (y - x) * Vector3.forward; }

		public Vector3 GetNodePosition(Vector2 p) { return GetNodePosition(p.x, p.y); }

		/// <summary>
		/// Offset inside a node, scaled by nodeLocalSize around nodeLocalCenter and run through the
		/// same grid mapping. For example, (0,0) maps grid (-0.12, 0.12) to about (0.006, 0.343,
		/// 0.24).
		/// </summary>
		public Vector3 GetLocalPositionOnNode(float x, float y) { return GetNodePosition(nodeLocalCenter + new Vector2(x * nodeLocalSize.x, y * nodeLocalSize.y)); }

		public Vector3 GetLocalPositionOnNode(Vector2 p) { return GetLocalPositionOnNode(p.x, p.y); }

		/// <summary>
		/// Adds the node and local results, so their z depth terms also add.
		/// </summary>
		public Vector3 GetPositionOnNode(Vector2 world, Vector2 local) { return GetNodePosition(world) + GetLocalPositionOnNode(local); }

		/// <summary>
		/// Anchors at edgeBegin only when both deltas are non-negative, and otherwise at edgeEnd,
		/// then adds the vertical offset when x is unchanged. For example, (2,3)→(2,2) has a delta
		/// of (0,-1), so it anchors at (2,2) with edgeVPosition.
		/// </summary>
		public Vector3 GetEdgePosition(Vector2 edgeBegin, Vector2 edgeEnd)
		{
			var diff = edgeEnd - edgeBegin;
			var p = (diff.x >= 0f && diff.y >= 0f) ? edgeBegin : edgeEnd;
			return GetNodePosition(p) + ((diff.x == 0f) ? edgeVPosition : edgeHPosition);
		}

		public Sprite NodeSprite { get { return nodeSprite; } }

		/// <summary>
		/// A change in x means a horizontal edge sprite. Anything else, including equal points,
		/// uses the vertical sprite.
		/// </summary>
		public Sprite GetEdgeSprite(Vector2 from, Vector2 to) { return (from.x != to.x) ? hEdgeSprite : vEdgeSprite; }

		public List<MapObject> MapObjects { get { return mapObjects; } }

		/// <summary>
		/// Draws w from 0 to the total weight and subtracts each weight until w reaches 0 or less.
		/// For example, weights 1 and 3 with w = 2.5 go to 1.5 and then -0.5, so the second object
		/// is picked. Last() covers float rounding, and an empty list throws there.
		/// </summary>
		public MapObject PickMapObject()
		{
			var w = UnityEngine.Random.Range(0f, mapObjects.Sum(o => o.weight));
			foreach (var o in mapObjects)
			{
				w -= o.weight;
				if (w <= 0f)
				{
					return o;
				}
			}
			return mapObjects.Last();
		}
	}
}

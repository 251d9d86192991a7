/*
 * Renders a battle map graph as scene objects and keeps the rendering in step with the model. Bind
 * creates a root object and queues a preload step. That step builds node and edge objects, adds
 * point lights and event markers, then subscribes to model streams that rebuild, add or complete
 * events, or fade hidden pieces in. The nodes, edges and events dictionaries map model values to
 * the objects created for them, so later stream callbacks can find those objects. Every
 * subscription is added to Disposables.
 */
namespace Gemini
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using GeServerAgent.Model.Entity.Define;
	using GeServerAgent.Model.Entity.ViewModel.BattleMap;
	using GeServerAgent.Utility;
	using UniRx;
	using UnityEngine;

	public class BattleMapStageBinder : DefaultBinder
	{
		private class Node : IStageObject
		{
			public BattleMapNodeValue value;

			public BattleMapChipObject nodeObject;
			public List<BattleMapChipObject> chipObjects = new List<BattleMapChipObject>();

		#region IStageObject
			public IEnumerable<GameObject> gameObjects {
				// Yields the node sprite first, followed by the decoration chips placed on the
				// node.
				get { return new[] { this.nodeObject.gameObject }.Concat( chipObjects.Select(x => x.gameObject) ); }
			}

			/// <summary>
			/// Tints the node sprite and every chip together, so a fade moves them as one.
			/// </summary>
			public void SetColor(Color color) {
				this.nodeObject.SetColor(color);
				chipObjects.ForEach(c => c.SetColor(color));
			}
		#endregion

			public void SetActive(bool active) {
				this.nodeObject.gameObject.SetActive(active);
				chipObjects.ForEach(c => c.gameObject.SetActive(active));
			}
		}

		private class Edge : IStageObject
		{
			public BattleMapEdgeValue value;

			public BattleMapChipObject edgeObject;

		#region IStageObject
			/// <summary>
			/// An edge is drawn as one sprite, so only that object is exposed.
			/// </summary>
			public IEnumerable<GameObject> gameObjects {
				get { return new[] { this.edgeObject.gameObject }; }
			}

			public void SetColor(Color color) {
				this.edgeObject.SetColor(color);
			}
		#endregion

			public void SetActive(bool active) {
				this.edgeObject.gameObject.SetActive(active);
			}
		}

		private class Event : IStageObject
		{
			/// <summary>
			/// Holds the event model along with the node that carries it; the events dictionary is
			/// keyed by that node value.
			/// </summary>
			public BattleMapEvent value;
			public BattleMapNodeValue nodeValue;

			public BattleMapEventObject eventObject;

		#region IStageObject
			public IEnumerable<GameObject> gameObjects {
				get { return new[] { this.eventObject.gameObject }; }
			}

			public void SetColor(Color color) {
				this.eventObject.SetColor(color);
			}
		#endregion

			public void SetActive(bool active) {
				this.eventObject.gameObject.SetActive(active);
			}
		}

		private const int NoDroppedTreasureSubType = 500;

		[SerializeField]
		private BattleMapChipObject nodeObjectPrefab;

		[SerializeField]
		private BattleMapChipObject hEdgeObjectPrefab;

		[SerializeField]
		private BattleMapChipObject vEdgeObjectPrefab;

		[SerializeField]
		private BattleMapChipObject chipObjectPrefab;

		[SerializeField]
		private BattleMapEventObject eventObjectPrefab;

		[SerializeField]
		private GameObject treasureAnimationPrefab;

		[SerializeField]
		private Sprite[] outlineSprites;

		private GameObject root;

		/// <summary>
		/// Opaque white with zero alpha: hidden pieces use it, and Show lerps from it to plain
		/// white.
		/// </summary>
		private Color HideColor {
			get { return new Color(1f, 1f, 1f, 0f); }
		}

		private Dictionary<BattleMapNodeValue, Node> nodes = new Dictionary<BattleMapNodeValue, Node>();
		private Dictionary<BattleMapEdgeValue, Edge> edges = new Dictionary<BattleMapEdgeValue, Edge>();
		private Dictionary<BattleMapNodeValue, Event> events = new Dictionary<BattleMapNodeValue, Event>();

		private Node FindNode(BattleMapNodeValue key) {
			Node n;
			if( !nodes.TryGetValue(key, out n) ) {
				return null;
			}

			return n;
		}

		private Edge FindEdge(BattleMapEdgeValue key) {
			Edge e;
			// The key can be null when OnShowMapEdge finds no reverse edge, so null is handled
			// before the dictionary lookup.
			if( key == null || !edges.TryGetValue(key, out e) ) {
				return null;
			}

			return e;
		}

		private Event FindEvent(BattleMapNodeValue key) {
			Event ev;
			if( !events.TryGetValue(key, out ev) ) {
				return null;
			}

			return ev;
		}

		private void SetEnemyGroupActive(BattleMapModel map, Vector2 nodePosition, bool active) {
			map.EnemyGroups.FirstOrDefault(x => x.NodePosition == nodePosition).IsActive = active;
		}

		private void AddEvent(BattleMapModel map, BattleMapNodeValue nodeValue) {
			var evObj = MakeEvent(map, nodeValue);

			MoveIn(evObj, new Vector3(20, 20, 0));
		}

		private void CompleteEvent(BattleMapModel map, BattleMapNodeValue nodeValue) {
			this.FindEvent(nodeValue)?.eventObject.Complete();
		}

		public override void Bind(SceneModel model) {
			var map = model.FindModel<BattleMapModel>();

			this.root = new GameObject("BattleMapRoot");
			this.root.transform.position = Vector3.zero;
			this.root.transform.SetParent(transform);

			var loader = model.FindModel<BattleMapPreloader>();
			// Building waits for the preloader, so map objects exist only after it runs; the event
			// streams below then find nothing until that point.
			loader.PushPreloader(async () => {
				this.Build(map);
				this.AddPointLights(map);

				// Build is incremental, so a rebuild on each map update adds only the nodes and
				// edges that are new.
				map.OnUpdateMap.Subscribe(flag => this.Build(map)).AddTo(Disposables);

				// Nodes that have already completed events also get a marker, which MakeEvent
				// shows in its completed state.
				foreach( var node in map.Graph.Nodes.Where(n => n.Value.HasEvent || n.Value.CompletedEvent != null) ) {
					this.AddEvent(map, node.Value);
				}

				foreach( var ug in map.UnitGroups ) {
					ug.OnWorking.Subscribe(evNode => {
						var ev = this.FindEvent(evNode);
						if( ev == null ) {
							return;
						}

						var triggerCount = ug.squad.SquadAbility.FindTriggerCount(evNode.Event);
						if( triggerCount == null ) {
							return;
						}

						// While a unit works an event, the marker shows the full trigger count
						// until half the work is done, then one less. Example: a count of 3 at
						// progress 0.7 displays 2.
						ev.eventObject.SetTriggerCount(evNode.Event.WorkingProgress < 0.5f ? triggerCount.Value : triggerCount.Value - 1);
					}).AddTo(Disposables);
				}
			});

			map.OnAddEvent.Subscribe(key => this.AddEvent(map, key)).AddTo(Disposables);
			map.OnRemoveEvent.Subscribe(key => this.CompleteEvent(map, key)).AddTo(Disposables);
			// Only hidden nodes and edges fade in when first reached; the others are already white.
			map.OnShowMapNode.Where(key => key.Hide).Subscribe(key => Show(FindNode(key))).AddTo(Disposables);
			// Edge objects exist only for the upward or rightward direction, as MakeEdge shows. So
			// the reverse edge is looked up as well, and whichever direction has an object gets
			// faded in.
			map.OnShowMapEdge.Where(e => e.Value.Hide).Subscribe(e => {
				var fromToEdge = map.Graph.Edges.FirstOrDefault(e0 => e0.From == e.To && e0.To == e.From);

				this.Show(FindEdge(e.Value));
				this.Show(FindEdge(fromToEdge?.Value));
			}).AddTo(Disposables);
		}

		/// <summary>
		/// Fades the object from transparent to white over 0.5 seconds, timed with the map time
		/// node's delta. A null object, such as a missing edge, is ignored.
		/// </summary>
		private void Show(IStageObject obj) {
			if( obj == null ) {
				return;
			}

			var duration = 0.5f;
			var co = CoroutineUtil.Move<Color>(
				c => obj.SetColor(c),
				t => Color.Lerp(HideColor, Color.white, t),
				duration,
				() => TimeNode.Map.Delta
			);

			Observable.FromCoroutine(_ => co).Subscribe().AddTo(Disposables);
		}

		/// <summary>
		/// Records the current position as the target, shifts the object by delta, then eases it
		/// back over 3 seconds with cubic ease-out on map time. Example: an object at (5,5,0) with
		/// delta (20,20,0) starts at (25,25,0).
		/// </summary>
		private void MoveIn(GameObject obj, Vector3 delta) {
			if( obj == null ) {
				return;
			}

			const float time = 3.0f;

			var to = obj.transform.position;
			obj.transform.position += delta;

			Observable.FromCoroutine(_ => obj.transform.MoveTo(to, CurveUtil.CubicEaseOut, time, TimeNode.Map)).Subscribe(_ => { }).AddTo(Disposables);
		}

		/// <summary>
		/// The node sprite and each chip slide in with the same offset, so they arrive together.
		/// The node is then activated.
		/// </summary>
		private void MoveIn(Node node, Vector3 delta) {
			this.MoveIn(node.nodeObject.gameObject, delta);
			node.chipObjects.ForEach(c => MoveIn(c.gameObject, delta));

			node.SetActive(true);
		}

		private void MoveIn(Edge edge, Vector3 delta) {
			this.MoveIn(edge.edgeObject.gameObject, delta);

			edge.SetActive(true);
		}

		private void MoveIn(Event ev, Vector3 delta) {
			this.MoveIn(ev.eventObject.gameObject, delta);

			ev.SetActive(true);
		}

		/// <summary>
		/// Lights are placed at event positions in a fixed priority order, and only the first four
		/// get lights. In battle state the first candidate is the average position of all enemy
		/// event nodes, followed by single-user, multi-user, auto-trigger and treasure events.
		/// </summary>
		public void AddPointLights(BattleMapModel map) {
			var w = map.Graph.Width;
			var h = map.Graph.Height;
			var range = 10.0f;

			var nodePosList = new List<Vector3>();
			if( map.State == BattleMapState.Battle ) {
				var enemyEvents = map.Graph.EventNodes(BattleMapEventType.Enemy).Select(n => map.Resource.GetNodePosition(n.Value.Position.toUnity()));
				nodePosList.Add(enemyEvents.Aggregate((sum, p) => sum + p) / enemyEvents.Count());
			}
			nodePosList.AddRange(map.Graph.EventNodes(BattleMapEventType.SingleUser).Select(n => map.Resource.GetNodePosition(n.Value.Position.toUnity())));
			nodePosList.AddRange(map.Graph.EventNodes(BattleMapEventType.MultiUser).Select(n => map.Resource.GetNodePosition(n.Value.Position.toUnity())));
			nodePosList.AddRange(map.Graph.EventNodes(BattleMapEventType.AutoTrigger).Select(n => map.Resource.GetNodePosition(n.Value.Position.toUnity())));
			nodePosList.AddRange(map.Graph.EventNodes(BattleMapEventType.Treasure).Select(n => map.Resource.GetNodePosition(n.Value.Position.toUnity())));

			foreach( var pos in nodePosList.Take(4) ) {
				var lightObj = new GameObject("PointLight");
				var light = lightObj.AddComponent<Light>();
				light.type = LightType.Point;
				light.color = Color.white;
				light.range = range;
				light.intensity = 1.25f;
				lightObj.transform.position = pos;
				lightObj.transform.SetParent(this.root.transform);
			}
		}

		/// <summary>
		/// Creates the node sprite at the resource position for the node's grid coordinate,
		/// decorates it, and registers it in nodes.
		/// </summary>
		private Node MakeNode(BattleMapModel map, Graph<BattleMapNodeValue, BattleMapEdgeValue>.INode graphNode) {
			var n = new Node();
			n.value = graphNode.Value;

			var z = new Vector3(0, 0, 0);

			var nodePos = map.Resource.GetNodePosition(graphNode.Value.Position.toUnity());
			n.nodeObject = GameObject.Instantiate(this.nodeObjectPrefab, this.root.transform);
			n.nodeObject.transform.position = nodePos + z;
			n.nodeObject.SetSprite(map.Resource.NodeSprite);

			// Decorations are added only to nodes with no event and no completed event, and only
			// when the resource defines map objects.
			if( graphNode.Value.Event == null && graphNode.Value.CompletedEvent == null && map.Resource.MapObjects.Any() ) {
				// A placement stored earlier in the model is reused, so a node keeps the same
				// decorations across rebuilds.
				var placeOnNode = map.FindMapObjects(graphNode.Index);
				if( placeOnNode == null ) {
					placeOnNode = new List<BattleMapModel.MapObject>();

					var positions = new[]{
						new Vector2(-1, 1), new Vector2(1, 1), new Vector2(-1, -1), new Vector2(1, -1)
					};
					positions.Shuffle();

					// The int overload of Random.Range excludes its maximum, so the count runs
					// from MapObjectCountMin up to MapObjectCountMax minus one.
					var mapObjCount = UnityEngine.Random.Range(map.Resource.MapObjectCountMin, map.Resource.MapObjectCountMax);
					var existPositionList = new List<Vector3>();
					for( var i = 0; i < mapObjCount; ++i ) {
						var data = map.Resource.PickMapObject();
						var scale = UnityEngine.Random.Range(data.minScale, data.maxScale);
						var radius = scale * data.radius;
						// A non-fixed object goes to a shuffled corner, pulled inward by its
						// radius. Example: a scale of 0.5 and a data radius of 0.4 give a radius
						// of 0.2, so corner (1,1) becomes (0.8,0.8).
						var place = data.isFixed ? data.fixedPosition : positions[i] * (1 - radius);

						// Each accepted placement is kept as (x, y, radius). A candidate closer
						// than the sum of both radii to any kept placement is dropped, so fewer
						// objects than mapObjCount can appear.
						if( !existPositionList.Any(r => Vector2.Distance(place, r.XY()) < radius + r.z) ) {
							existPositionList.Add(new Vector3(place.x, place.y, radius));
							placeOnNode.Add(map.AddMapObject(graphNode.Index, data.sprite, place, scale, data.isBack));
						}
					}
				}

				foreach( var mapObject in placeOnNode ) {
					var chipObject = GameObject.Instantiate(this.chipObjectPrefab, this.root.transform);
					chipObject.SetSprite(mapObject.sprite);
					// Objects marked isBack get sort order -1 and draw behind the node's other
					// sprites.
					chipObject.SetSpriteOrder(mapObject.isBack ? -1 : 0);
					chipObject.transform.position = map.Resource.GetPositionOnNode(graphNode.Value.Position.toUnity(), mapObject.place);
					chipObject.transform.localScale = mapObject.scale * Vector3.one;

					n.chipObjects.Add(chipObject);
				}
			}

			var nodeValue = graphNode.Value;
			if( nodeValue.Hide ) {
				n.SetColor(this.HideColor);
			}
			else {
				n.SetColor(Color.white);
			}

			this.nodes[graphNode.Value] = n;

			return n;
		}

		BattleMapStageBinder.Edge MakeEdge(BattleMapModel map, Graph<BattleMapNodeValue, BattleMapEdgeValue>.IEdge graphEdge) {
			var e = new Edge();
			e.value = graphEdge.Value;

			var fromPos = graphEdge.From.Value.Position.toUnity();
			var toPos = graphEdge.To.Value.Position.toUnity();
			var z = new Vector3(0, 0, 0);

			var edgePos = map.Resource.GetEdgePosition(fromPos, toPos);
			// Only unit steps choose a prefab. Example: (2,3) to (2,4) differs by up and gets the
			// vertical prefab. Any other difference, including down or left, returns null without
			// registering anything.
			if( toPos - fromPos == Vector2.up ) {
				e.edgeObject = GameObject.Instantiate(this.vEdgeObjectPrefab, this.root.transform);
			}
			else if( toPos - fromPos == Vector2.right ) {
				e.edgeObject = GameObject.Instantiate(this.hEdgeObjectPrefab, this.root.transform);
			}
			else {
				return null;
			}
			e.edgeObject.transform.position = edgePos + z;
			e.edgeObject.SetSprite(map.Resource.GetEdgeSprite(fromPos, toPos));

			var edgeValue = graphEdge.Value;
			if( edgeValue.Hide ) {
				e.SetColor(this.HideColor);
			}
			else {
				e.SetColor(Color.white);
			}

			this.edges[graphEdge.Value] = e;

			return e;
		}

		Event MakeEvent(BattleMapModel map, BattleMapNodeValue nodeValue) {
			var eventPos = map.Resource.GetPositionOnNode(nodeValue.Position.toUnity(), Vector2.zero);

			var ev = new Event();
			ev.nodeValue = nodeValue;
			ev.eventObject = GameObject.Instantiate(this.eventObjectPrefab, this.root.transform);
			ev.eventObject.SetBalloon(
				map.EventResource.Data.balloonSprite,
				map.EventResource.Data.balloonPosition,
				map.EventResource.Data.balloonScale,
				map.EventResource.Data.balloonLocalCenter
			);
			ev.eventObject.transform.position = eventPos;
			// A node can carry either an active or a completed event, and whichever one is present
			// drives the sprites.
			var mapEvent = nodeValue.Event ?? nodeValue.CompletedEvent;
			var eventSprite = map.EventResource.GetEventSprite(mapEvent);
			ev.eventObject.SetSprite(eventSprite.sprite, eventSprite.completedSprite, eventSprite.balloonSprite, GetOutlineSprite(mapEvent.EventType));
			ev.eventObject.SetSpriteOrder(eventSprite.isBack ? -1 : 0);
			ev.SetColor(Color.white);

			// Completed events switch straight to the completed look. Otherwise, a treasure event
			// gets the treasure animation only if its subtype is not NoDroppedTreasureSubType and
			// particle systems are enabled in the options.
			if( nodeValue.CompletedEvent != null ) {
				ev.eventObject.Complete();
			}
			else if (mapEvent.EventType == BattleMapEventType.Treasure && (int)mapEvent.EventSubType != NoDroppedTreasureSubType && GeServerAgent.Model.Service.OptionService.Instance.OptionData.IsEnabledParticleSystem) {
				ev.eventObject.SetAnimation(this.treasureAnimationPrefab);
			}

			// Assigning by key means a second event on the same node replaces the registry entry.
			this.events[nodeValue] = ev;

			return ev;
		}

		/// <summary>
		/// Enemy events use outline 0, auto-trigger events outline 1, single-user events no
		/// outline, and all other types outline 2.
		/// </summary>
		private Sprite GetOutlineSprite(BattleMapEventType eventType) {
			switch( eventType ) {
				case BattleMapEventType.Enemy:
					return outlineSprites[0];

				case BattleMapEventType.AutoTrigger:
					return outlineSprites[1];

				case BattleMapEventType.SingleUser:
					return null;

				default:
					return outlineSprites[2];
			}
		}

		/// <summary>
		/// New graph nodes are assumed to be appended, so creation starts at the count already
		/// built. Example: with 10 nodes built and 12 in the graph, indices 10 and 11 are created,
		/// and only edges touching index 10 or higher are added.
		/// </summary>
		private void Build(BattleMapModel map) {
			var nodeCount = this.nodes.Count;

			for( var i = nodeCount; i < map.Graph.Nodes.Count(); ++i ) {
				var graphNode = map.Graph.Nodes.ElementAt(i);

				var n = MakeNode(map, graphNode);

				MoveIn(n, new Vector3(20, 20, 0));
			}

			foreach( var e in map.Graph.Edges.Where(e => e.From.Index >= nodeCount || e.To.Index >= nodeCount) ) {
				var edge = MakeEdge(map, e);
				if( edge != null ) {
					MoveIn(edge, new Vector3(20, 20, 0));
				}
			}
		}

		/// <summary>
		/// Show works only through SetColor, so nodes, edges and events can all fade the same way.
		/// </summary>
		interface IStageObject
		{
			void SetColor(Color color);
			IEnumerable<GameObject> gameObjects { get; }
		}
	}
}

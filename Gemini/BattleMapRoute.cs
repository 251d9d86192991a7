/*
 * Describes one route of a battle map. The constructor looks up the route entity by number, takes
 * the start node from the map, and collects the graph events that match the route's spots in spot
 * order. It takes the battle attribute of the first enemy returned for the route's first enemy
 * event, or keeps Strength.
 */
using System.Linq;
using UnityEngine;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.BattleMap;
using GeServerAgent.Model.Entity.ViewModel.Enemy;
using GeServerAgent.Utility;
using GeServerAgent.Model.Service;

namespace Gemini
{ 
		public class BattleMapRoute
		{
			public string RouteName { get; private set; }
			/// <summary>ルート内のユニットが初期位置地点とするノードの番号</summary>
			public int StartNodeIndex { get; private set; }
			public Vector2 StartPosition { get; private set; }
			public BattleMapEvent[] Events { get; private set; }
			public bool IsMain { get; private set; }
			/// <summary>
			/// Strength stays unless the constructor finds an enemy for the route's first enemy
			/// event.
			/// </summary>
			public BattleAttribute BattleAttribute { get; private set; } = BattleAttribute.Strength;

			/// <summary>ルートの番号から添え字におけるイベントの事前確認と期待値計算や初期ユニット設置場所地点の特定をする</summary>
			public BattleMapRoute(GeServerAgent.Model.Entity.ViewModel.BattleMap.BattleMap map, int routeNumber)
			{
			    // First throws if the map has no route with this number.
			    var matchRoute = map.Entity.Routes.First(r => r.Number == routeNumber);
			    var firstNode = map.GetStartNode(routeNumber);
			    RouteName = matchRoute.Name;
			    StartNodeIndex = firstNode.Index;
			    StartPosition = firstNode.Value.Position.toUnity();
			    IsMain = matchRoute.RouteType == BattleMapRouteType.Main;

			    // まずはマップを上から植え付けたグラフから戦闘出現場所を引き当てる
			    // 次にグラフの出現スポットと一致するルートのスポットを見つける
			    // 次にスポット詳細をマップで取ってくる
			    Events = matchRoute.Spots
			        .Select(s => map.Graph.Events.FirstOrDefault(ev => ev.SpotKey == s.SpotKey))
			        .Where(ev => ev != null)
			        .ToArray();
			    // 先頭に戦闘があるルートは、出現予定の敵の属性を持つ
			    var firstBattleMapEvent = Events.FirstOrDefault(ev => ev.EventType == BattleMapEventType.Enemy);
			    // Both checks are needed: a route may have no enemy event, and the service may
			    // return no enemies for that spot.
			    if (firstBattleMapEvent != null)
			    {
			        var enemyEntity = CommonQuestService.Instance.GetEnemiesByCurrentStage(firstBattleMapEvent.SpotKey).FirstOrDefault();
			        if (enemyEntity != null)
			        {
			            BattleAttribute = enemyEntity.BattleAttribute;
			        }
			    }
			}
			
	        /// <summary>
	        /// Returns the first node whose event has the given spot key, or null if there is none.
	        /// Nodes without an event are skipped.
	        /// </summary>
	        private Graph<BattleMapNodeValue, BattleMapEdgeValue>.INode FindNode(GeServerAgent.Model.Entity.ViewModel.BattleMap.BattleMap map, string spotKey)
			{
				return map.Graph.Nodes.FirstOrDefault(n => n.Value.Event != null && n.Value.Event.SpotKey == spotKey);
			}

		}

    
}

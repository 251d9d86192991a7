/*
 * Draws a miniature battle map: one chip per map node, one image per map edge and one marker per
 * unit group, all placed through the shared BattleMapSubViewResource. InitializeOnMain sets up the
 * resource, records the lowest node coordinates, creates chips and edges, and then creates unit
 * markers. Later UpdateMap calls add only the chips and edges that do not yet exist. Every frame,
 * Update moves each marker to its group's map position and hides markers whose group is not alive.
 */
using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Entity.ViewModel.BattleMap;
using GeServerAgent.Utility;
using UnityEngine;

namespace Gemini
{
    public class BattleMapSubView : MonoBehaviour
    {
        [SerializeField] protected BattleMapSubViewResource resource;
        [SerializeField] protected BattleMapSubViewNode chipPrefab;
        [SerializeField] protected BattleMapSubViewEdge edgePrefab;
        [SerializeField] private BattleMapSubViewUnit unitPrefab;
        [SerializeField] protected RectTransform chipParent;
        [SerializeField] private RectTransform unitParent;

        /// <summary>
        /// These lists are the only record of what has been drawn, and lookups scan them linearly.
        /// </summary>
        protected List<BattleMapSubViewNode> nodes = new List<BattleMapSubViewNode>();
        protected List<BattleMapSubViewEdge> edges = new List<BattleMapSubViewEdge>();
        protected List<BattleMapSubViewUnit> units = new List<BattleMapSubViewUnit>();

        protected BattleMapSubViewNode FindNode(BattleMapNodeValue nodeValue)
        {
            // Chips are matched by node value, so AddEvent and RemoveEvent must be given a value
            // equal to the chip's node value.
            return nodes.FirstOrDefault(n => n.Node.Value == nodeValue);
        }

        protected BattleMapSubViewEdge FindEdge(Graph<BattleMapNodeValue, BattleMapEdgeValue>.IEdge edge)
        {
            return edges.FirstOrDefault(e => e.Edge == edge);
        }

        /// <summary>
        /// Virtual so subclasses can change how chips are built; a node with an event gets its
        /// event sprite immediately.
        /// </summary>
        protected virtual void MakeNode(Graph<BattleMapNodeValue, BattleMapEdgeValue>.INode node)
        {
            var battleMapSubViewNode = Instantiate(chipPrefab, chipParent);
            battleMapSubViewNode.Initialize(node, resource);
            nodes.Add(battleMapSubViewNode);

            if (node.Value.HasEvent)
            {
                battleMapSubViewNode.SetEventSprite(resource.GetEventSprite(node.Value.Event));
            }
        }

        protected virtual void MakeEdge(Graph<BattleMapNodeValue, BattleMapEdgeValue>.IEdge edge)
        {
            var battleMapSubViewEdge = Instantiate(edgePrefab, chipParent);
            battleMapSubViewEdge.Initialize(edge, resource);
            edges.Add(battleMapSubViewEdge);
        }

        private void MakeUnit(BattleMapModel map, BattleMapUnitGroup unitGroup)
        {
            var battleMapSubViewUnit = Instantiate(unitPrefab, unitParent);
            // The marker's starting position comes from the same resource lookup that Update uses
            // every frame.
            battleMapSubViewUnit.Initialize(unitGroup, resource.GetNodePosition(unitGroup.MapPosition), resource.GetUnitSprite(unitGroup));
            units.Add(battleMapSubViewUnit);
        }

        /// <summary>
        /// Only prepares the resource; no chips, edges or units are created here.
        /// </summary>
        public void Initialize(BattleMapModel map)
        {
            resource.Initialize();
        }

        /// <summary>
        /// Order matters: the resource is initialized and its minimum node position set before
        /// chips and edges are placed, and markers come last.
        /// </summary>
        public void InitializeOnMain(BattleMapModel map)
        {
            Initialize(map);
            SetResourceInfo(map);
            UpdateMap(map);

            foreach (var unitGroup in map.UnitGroups)
            {
                MakeUnit(map, unitGroup);
            }
        }

        /// <summary>
        /// Scans every node in the graph data for the smallest x and y; with no nodes both stay at
        /// float.MaxValue. For example, nodes at (2,5) and (-1,8) give (-1,5).
        /// </summary>
        private void SetResourceInfo(BattleMapModel map)
        {
            var maxXPosition = float.MinValue;
            var maxYPosition = float.MinValue;
            var minXPosition = float.MaxValue;
            var minYPosition = float.MaxValue;

            foreach (var node in map.Graph.Data.NodeList)
            {
                maxXPosition = Mathf.Max(maxXPosition, node.Position.x);
                maxYPosition = Mathf.Max(maxYPosition, node.Position.y);
                minXPosition = Mathf.Min(minXPosition, node.Position.x);
                minYPosition = Mathf.Min(minYPosition, node.Position.y);
            }

            resource.NodeMinPositon = new Vector2(minXPosition, minYPosition);
        }

        public void UpdateMap(BattleMapModel map)
        {
            // The default size is reset before any new chip or edge is sized.
            resource.SetDefaultSize();

            // Make Node
            foreach (var node in map.Graph.MiniBattleMapNodes.Where(n => FindNode(n.Value) == null))
            {
                MakeNode(node);
            }

            // Make Edge
            foreach (var edge in map.Graph.MiniBattleMapEdges.Where(e => FindEdge(e) == null))
            {
                MakeEdge(edge);
            }
        }

        public void AddEvent(BattleMapModel map, BattleMapNodeValue nodeValue)
        {
            // Does nothing when no chip matches the node value.
            FindNode(nodeValue)?.SetEventSprite(resource.GetEventSprite(nodeValue.Event));
        }

        public void RemoveEvent(BattleMapModel map, BattleMapNodeValue nodeValue)
        {
            // A null sprite hides the event image.
            FindNode(nodeValue)?.SetEventSprite(null);
        }

        /// <summary>
        /// Hidden markers stay in the list, so a marker shows again if its group becomes alive
        /// again.
        /// </summary>
        public void Update()
        {
            foreach (var unit in units)
            {
                unit.gameObject.SetActive(unit.UnitGroup.IsAlive);
                unit.rectTransform.anchoredPosition = resource.GetNodePosition(unit.UnitGroup.MapPosition);
            }
        }
    }
}

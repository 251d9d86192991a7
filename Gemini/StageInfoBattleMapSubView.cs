/*
 * Builds a chart of the mini battle map from a graph and places node and edge views under
 * chipParent. InitializeOnMain saves the shared resource's NodeMinPositon and runs the base
 * Initialize. It then writes layout bounds computed from the mini-map nodes into the resource and
 * adds the views. RestoreParameters writes the saved minimum back. UpdateMap creates views only
 * for nodes and edges that FindNode or FindEdge does not yet find, so calling it again after the
 * graph changes adds only the new elements.
 */
using UnityEngine;
using GeServerAgent.Utility;
using GeServerAgent.Model.Entity.ViewModel.BattleMap;
using System.Linq;

namespace Gemini
{
    /// <summary>
    /// クエスト情報のチャート表示
    /// </summary>
    public class StageInfoBattleMapSubView : BattleMapSubView
    {
        /// <summary> 配置する要素の位置を算出するときに0地点を指定するデータ </summary>
        private Vector2 beforeNodeMinPositon;

        protected override void MakeNode(Graph<BattleMapNodeValue, BattleMapEdgeValue>.INode node)
        {
            // The view is added to nodes so that FindNode sees it on later UpdateMap calls. An
            // event sprite is set only when the node has an event.
            var nodeView = Instantiate(chipPrefab, chipParent);
            nodeView.Initialize(node, resource, isStageInfoBattleMap: true);
            nodes.Add(nodeView);

            if (node.Value.Event != null)
            {
                nodeView.SetEventSprite(resource.GetEventSprite(node.Value.Event));
            }
        }

        protected override void MakeEdge(Graph<BattleMapNodeValue, BattleMapEdgeValue>.IEdge edge)
        {
            var edgeView = Instantiate(edgePrefab, chipParent);
            edgeView.Initialize(edge, resource, isAdjustMapSize: true);
            edges.Add(edgeView);
        }

        /// <summary>
        /// メインの方を生成する
        /// </summary>
        /// <param name="map">クエスト情報</param>
        public void InitializeOnMain(BattleMapModel map, BattleMapGraph graph)
        {
            // The shared minimum is saved before InitializeResource overwrites it, so
            // RestoreParameters can put it back.
            beforeNodeMinPositon = resource.NodeMinPositon;
            Initialize(map);

            // The bounds are written to the resource before UpdateMap creates any view.
            InitializeResource(graph.MiniBattleMapNodes, resource);
            UpdateMap(graph);
        }

        /// <summary>
        /// 現在地の確認モーダルで使われるため、ノードのタイプが変化するなどしていたら、タイプ追加による場所の変更を反映させる
        /// </summary>
        public void UpdateMap(BattleMapGraph graph)
        {
            foreach (var node in graph.MiniBattleMapNodes.Where(n => FindNode(n.Value) == null))
            {
                MakeNode(node);
            }

            foreach (var edge in graph.MiniBattleMapEdges.Where(e => FindEdge(e) == null))
            {
                MakeEdge(edge);
            }
        }

        /// <summary>
        /// この要素で書き換えたパラメータを戻す
        /// </summary>
        public void RestoreParameters()
        {
            resource.NodeMinPositon = beforeNodeMinPositon;
        }

        /// <summary>
        /// この要素上で表示するための情報を生成する
        /// </summary>
        /// <param name="nodeList">ノードリスト</param>
        /// <param name="reource">リソース</param>
        private void InitializeResource(System.Collections.Generic.IEnumerable<Graph<BattleMapNodeValue, BattleMapEdgeValue>.INode> nodeList, BattleMapSubViewResource reource)
        {
            // The bounds grow from the opposite extremes. For nodes at x 2..5 and y 1..3, the
            // minimum is (2,1) and NodeCount is (4,3), counting cells inclusively. An empty list
            // leaves the extremes at float.MinValue and float.MaxValue.
            var maxX = float.MinValue;
            var maxY = float.MinValue;
            var minX = float.MaxValue;
            var minY = float.MaxValue;
            foreach(var v in nodeList)
            {
                maxX = Mathf.Max(maxX, v.Value.Position.x);
                maxY = Mathf.Max(maxY, v.Value.Position.y);
                minX = Mathf.Min(minX, v.Value.Position.x);
                minY = Mathf.Min(minY, v.Value.Position.y);
            }
            resource.NodeMinPositon = new Vector2(minX, minY);
            resource.NodeCount = new Vector2(maxX + 1 - minX, maxY + 1 - minY);
            // The map parent size is copied from chipParent's sizeDelta.
            resource.MapParentSize = new Vector2(chipParent.sizeDelta.x, chipParent.sizeDelta.y);
        }
    }
}

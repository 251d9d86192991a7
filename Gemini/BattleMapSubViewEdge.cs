/*
 * Places one edge image on the mini-map. Initialize stores the graph edge, which BattleMapSubView
 * uses to avoid duplicates, and takes position, rotation, size and sprite from the resource.
 */
using GeServerAgent.Model.Entity.ViewModel.BattleMap;
using GeServerAgent.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class BattleMapSubViewEdge : MonoBehaviour
    {
        [SerializeField] private Image image;

        public Graph<BattleMapNodeValue, BattleMapEdgeValue>.IEdge Edge { get; private set; }

        public RectTransform rectTransform => image.rectTransform;

        /// <summary>
        /// isAdjustMapSize defaults to false and is only passed on to the position lookup.
        /// </summary>
        public void Initialize(Graph<BattleMapNodeValue, BattleMapEdgeValue>.IEdge edge, BattleMapSubViewResource res, bool isAdjustMapSize = false)
        {
            Edge = edge;
            rectTransform.anchoredPosition = res.GetEdgePosition(edge, isAdjustMapSize);
            rectTransform.rotation = res.GetEdgeRotation(edge);
            rectTransform.sizeDelta = res.EdgeSize;
            image.sprite = res.GetEdgeSprite(edge);
        }
    }
}

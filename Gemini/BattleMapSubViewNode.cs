/*
 * Represents one node chip on the mini-map. Initialize stores the graph node for lookups by
 * BattleMapSubView and takes position, size, rotation and sprite from the resource. SetEventSprite
 * shows or hides an overlay for the node's event.
 */
using GeServerAgent.Model.Entity.ViewModel.BattleMap;
using GeServerAgent.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class BattleMapSubViewNode : MonoBehaviour
    {
        [SerializeField] private Image image;
        [SerializeField] private Image eventImage;

        public Graph<BattleMapNodeValue, BattleMapEdgeValue>.INode Node { get; private set; }
        /// <summary>
        /// Fetched with GetComponent on every access.
        /// </summary>
        public RectTransform rectTransform => GetComponent<RectTransform>();

        public void Initialize(
            Graph<BattleMapNodeValue, BattleMapEdgeValue>.INode node,
            BattleMapSubViewResource res,
            bool isStageInfoBattleMap = false
            )
        {
            Node = node;
            // The stage-info flag defaults to false and is only passed on to the position lookup.
            rectTransform.anchoredPosition = res.GetNodePosition(node, isStageInfoBattleMap);
            rectTransform.sizeDelta = res.NodeSize;
            // Only the inner image is rotated, not the chip's own RectTransform.
            image.rectTransform.localRotation = res.GetNodeRotation(node);
            image.sprite = res.GetNodeSprite(node);
        }

        public void SetEventSprite(Sprite sprite)
        {
            eventImage.sprite = sprite;
            eventImage.gameObject.SetActive(sprite != null);
        }
    }
}

/*
 * Sets the Image on the same object from the UI sprite cache by GraphicName, on Start and on each
 * enable. Both run on first activation, so the lookup happens twice then. If there is no Image or
 * the lookup returns null, the current sprite is kept.
 */
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class GraphicNameComponent : MonoBehaviour
    {
        /// <summary>
        /// 表示するグラフィック名
        /// </summary>
        [SerializeField] private string graphicName = "";

        public string GraphicName
        {
            get { return graphicName; }
            set { graphicName = value; }
        }

        private void Start()
        {
            Refresh();
        }

        private void OnEnable()
        {
            Refresh();
        }

        /// <summary>
        /// Public so callers can apply a new GraphicName right away instead of waiting for the next
        /// enable.
        /// </summary>
        public void Refresh()
        {
            Image image = GetComponent<Image>();
            if (image != null)
            {
                Sprite sprite = SpriteAtlasCache.Instance.GetUISprite(GraphicName);
                if (sprite != null)
                {
                    image.sprite = sprite;
                }
            }
        }
    }
}

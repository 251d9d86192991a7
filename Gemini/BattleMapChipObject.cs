/*
 * Thin MonoBehaviour that forwards sprite, sorting order, colour and alpha changes to its one
 * serialized SpriteRenderer.
 */
using UnityEngine;

namespace Gemini
{
    public class BattleMapChipObject : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer spriteRenderer;

        public void SetSprite(Sprite sprite) => spriteRenderer.sprite = sprite;
        public void SetSpriteOrder(int order) => spriteRenderer.sortingOrder = order;
        public void SetColor(Color color) => spriteRenderer.color = color;
        public void SetAlpha(float alpha) => spriteRenderer.SetAlpha(alpha);
    }
}

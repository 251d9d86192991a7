/*
 * A scroller item that shows text next to one rank image. Refresh turns on only the image that
 * matches the 1-based Rank and sets the text's width to its preferred width. SetAlpha fades that
 * image along with the text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    class FishingScrolleObject : BaseScrolleObject
    {
        int index;
        [SerializeField] public Image[] images;
        private RectTransform Rect { get; set; }
        public override void Refresh(TextScroller.ScrolleObjectInfo info)
        {
            text.text = info.Text;
            // Rank 1 maps to images[0] and rank 3 to images[2]. A rank outside the array hides
            // every image and leaves index at its earlier value.
            var rank = info.Rank - 1;
            for (int i = 0; i < images.Length; i++)
            {
                images[i].gameObject.SetActive(rank == i);
                if (rank == i) index = i;
            }
            var textRect = text.GetComponent<RectTransform>();
            // The height is kept, and the width comes from the base class's preferred-width
            // measure of the text.
            var sizeDelta = new Vector2(base.Width(), textRect.sizeDelta.y);
            textRect.sizeDelta = sizeDelta;
        }

        public override void SetAlpha(float alpha)
        {
            text.SetAlpha(alpha);
            // Fades the image at index, which Refresh sets to the shown rank image.
            images[index].SetAlpha(alpha);
        }

        public virtual float Width()
        {
            return Rect.sizeDelta.x;
        }
    }
}

/*
 * Wraps a ScrollRect whose content carries a layout group of type T. It tracks the content's child
 * RectTransforms, reports whether the content overflows the viewport, and sets the vertical
 * scrollbar's alpha. Initialize must run first, because it takes the content, view rect and layout
 * group from the scroll view and creates the tracking lists. Update does nothing while no T was
 * found on the content.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Gemini
{
    public class CommonScrollViewPool<T> where T : LayoutGroup
    {
        private ScrollRect scrollView { get; set; }
        private RectTransform viewRect { get; set; }
        private RectTransform mainContentRect { get; set; }
        private T layoutGroupe { get; set; }

        private List<RectTransform> rectItems;
        private List<Vector3> itemsLocalPos;

        public T MainLayoutGroupe { get { return layoutGroupe; } }

        public RectTransform MainContentRect
        {
            get { return mainContentRect; }
            set
            {
                // Null assignments are ignored, so the content rect keeps its last value.
                if (value == null) { return; }
                mainContentRect = value;
            }
        }

        public void Initialize(ScrollRect inScrollView)
        {
            scrollView = inScrollView;
            mainContentRect = scrollView.content;
            viewRect = scrollView.transform as RectTransform;

            layoutGroupe = scrollView.content.GetComponent<T>();
            rectItems = new List<RectTransform>();
            itemsLocalPos = new List<Vector3>();
        }

        public void Update()
        {
            if (layoutGroupe == null)
            { return; }

            RectTransform content = mainContentRect;
            List<RectTransform> _items = new List<RectTransform>();
            // Takes a fresh snapshot of the direct children, in sibling order, on every call.
            foreach (Transform child in content)
            {
                RectTransform rect = child.gameObject.transform as RectTransform;
                _items.Add(rect);
            }

            //変更あるかどうか
            if (rectItems.Count > 0 && (rectItems.Count == _items.Count))
            {
                for (int i = 0; i < rectItems.Count; i++)
                {
                    if (rectItems[i] == null ||
                        rectItems[i] != _items[i])
                    {
                        Reload(_items);
                        break;
                    }
                }
            }
            else
            {
                Reload(_items);
            }

            Move();
        }
        void Reload(List<RectTransform> inItemsRect)
        {

        }
        void Move()
        {

        }

        public bool IsShowScrollbar()
        {
            if (scrollView == null) { return false; }

            // Both bounds are built from local rects, so only their sizes matter for the
            // comparison below.
            var contentBounds = new Bounds(scrollView.content.rect.center, scrollView.content.rect.size);
            var viewableRect = new Bounds(scrollView.viewport.rect.center, scrollView.viewport.rect.size);

            // Only the vertical direction is checked. The 0.01 margin keeps equal heights with
            // float rounding from counting as overflow.
            return contentBounds.size.y > viewableRect.size.y + 0.01f;
        }

        public void SetScrollbarSliderAlpha(float alpha = 1f)
        {
            // Color is a struct, so it is copied, changed and then assigned back.
            var verticalScrollbarSliderColor = scrollView.verticalScrollbar.targetGraphic.color;
            verticalScrollbarSliderColor.a = alpha;
            scrollView.verticalScrollbar.targetGraphic.color = verticalScrollbarSliderColor;
        }
        public void DestroyAllItems()
        {
            foreach (Transform child in mainContentRect)
            {
                // Destroy is deferred to the end of the frame, so the children still exist right
                // after this call.
                GameObject.Destroy(child.gameObject);
            }
        }
    }
}

/*
 * Scrolls a ScrollRect continuously while an up or down button is held, by moving a Scrollbar's
 * value. PushUpButton and PushDownButton start a coroutine through SetType. OnButtonUp switches to
 * Neutral, which ends that coroutine's loop. Scroll converts a distance in content units into the
 * scrollbar's 0–1 range, using how far the content exceeds the viewport.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine.UI;
using UnityEngine;
using Gemini.Resource.Sound;

namespace Gemini
{
    public class CommonScrollbar : MonoBehaviour
    {
        [SerializeField]
        private Button upButton;

        [SerializeField]
        private Button downButton;

        [SerializeField]
        private Scrollbar scrollbar;

        [SerializeField]
        private float scrollSpeed = 400;

        public Button UpButton { get { return upButton; } }
        public Button DownButton { get { return downButton; } }

        public Scrollbar ScrollBar { get { return scrollbar; } }

        private IDisposable stream;

        [SerializeField]
        private ScrollRect scrollRect;

        void SetType(ScrollType inType)
        {
            // A different mode disposes the running coroutine and starts a new one, while
            // repeating the current mode keeps it. A Neutral request starts a coroutine that sets
            // the mode and exits at once.
            if (stream != null && scrollMode != inType)
            {
                stream.Dispose();
                stream = null;
            }

            if (stream == null)
            {
                stream = Observable.FromCoroutine(_ => MoveScroll(inType))
                    .Subscribe(_ => { });
            }
        }

        IEnumerator MoveScroll(ScrollType inType)
        {
            scrollMode = inType;

            while (scrollMode != ScrollType.Neutral)
            {
                // Down moves by a negative amount. The distance per frame is UI delta times
                // scrollSpeed, so 0.02 s at 400 gives 8 units.
                Scroll(((scrollMode == ScrollType.Down) ? -1 : 1) * TimeNode.UI.Delta * scrollSpeed);
                yield return null;
            }
        }

        private ScrollType scrollMode
        {
            get;
            set;
        }

        public ScrollRect ScrollRect
        {
            get { return scrollRect; }
            private set { scrollRect = value; }
        }

        public void ShowButton(bool show)
        {
            UpButton.gameObject.SetActive(show);
            DownButton.gameObject.SetActive(show);
        }

        public void PushUpButton()
        {
            AudioManager.Instance.PlaySe(SystemSE.Button);
            SetType(ScrollType.Up);
        }
        public void PushDownButton()
        {
            AudioManager.Instance.PlaySe(SystemSE.Button);
            SetType(ScrollType.Down);
        }
        public void OnButtonUp()
        {
            SetType(ScrollType.Neutral);
        }

        public void Initialize(ScrollRect inScrollView)
        {
            // A ScrollRect assigned in the inspector takes precedence. The argument is used only
            // when none is set.
            if (ScrollRect == null)
            {
                ScrollRect = inScrollView;
            }
        }

        public void Scroll(float distance)
        {
            // height is how far the content can travel. Content 1000 with viewport 600 gives 400,
            // so 8 units move the value by 0.02. Content that fits does not scroll.
            float height = ScrollRect.content.rect.height - ScrollRect.viewport.rect.height;
            if (height <= 0) { return; }

            ScrollPosition += distance / height;
        }

        public float ScrollPosition
        {
            get
            {
                return scrollbar.value;
            }
            set
            {
                // The clamp keeps repeated scrolling from pushing the value past either end.
                scrollbar.value = Mathf.Clamp(value, 0f, 1f);
            }
        }
    }
}

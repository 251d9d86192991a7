/*
 * Shows sprites one at a time in a column that scrolls up as each new image arrives, fading each
 * image out after a set time. Push only queues a sprite. Update moves at most one sprite per frame
 * into view, and only while no scroll tween is running. If maxCount images are already shown,
 * Update pops the oldest one instead and tries again on a later frame. Show places the image below
 * the others, scrolls the container by its height, fades it in and schedules Pop after showTime.
 * Pop dequeues the oldest item and destroys it once its fade-out ends.
 */
using System;
using System.Collections.Generic;
using Gemini.UI.Anim;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    //画像をキュー方式でスクロールして流す
    public class QueueImageScroller : MonoBehaviour
    {
        /// <summary>
        /// Pairs a shown image with the handle of its pending fade-in, delay and Pop chain.
        /// </summary>
        private class Item
        {
            public Image image;
            public IDisposable disposable;
        }

        [SerializeField]
        private float fadeTime = 0.250f;

        [SerializeField]
        private float showTime = 2;

        [SerializeField]
        private RectTransform container;

        [SerializeField]
        private int maxCount = 3;

        private Queue<Item> items = new Queue<Item>();
        private Queue<Sprite> waits = new Queue<Sprite>();
        private IDisposable moveDisposable;
        /// <summary>
        /// Running total of the shown image heights. It only grows, so the container keeps
        /// climbing. With heights 40 then 60, images are placed at y -40 and -100 and the container
        /// moves to 40 and then 100, leaving the newest image at the container's origin.
        /// </summary>
        private Vector2 moveGoal = Vector2.zero;

        //追加要求
        public void Push(Sprite sprite)
        {
            waits.Enqueue(sprite);
        }
        //削除要求
        public void Pop()
        {
            if (items.Count == 0)
            {
                return;
            }

            var item = items.Dequeue();
            // Cancelling the scheduled chain matters when Pop is called early: otherwise that
            // chain's Pop would later dequeue another, newer item.
            item.disposable?.Dispose();

            item.image.Anim().FadeOut(fadeTime).Subscribe(_ =>
            {
                // The image may already be destroyed by the time the fade ends, so it is checked
                // before Destroy.
                if (item.image)
                {
                    Destroy(item.image.gameObject);
                }
            }).AddTo(item.image);
        }

        //追加
        private void Show(Sprite sprite)
        {
            //要素
            var go = new GameObject();
            go.transform.SetParent(container);
            var image = go.AddComponent<Image>();
            image.sprite = sprite;
            image.SetAlpha(0);
            image.SetNativeSize();
            var tf = go.GetComponent<RectTransform>();
            tf.localScale = Vector3.one;

            // With a bottom-centre pivot, the anchored position sets the image's bottom edge.
            tf.pivot = new Vector2(0.5f, 0);

            //スクロール処理
            //移動
            moveGoal += new Vector2(0, tf.rect.height);
            tf.anchoredPosition = -moveGoal;
            // Any scroll still in progress is cancelled, and the new tween heads for the updated
            // cumulative goal.
            moveDisposable?.Dispose();
            moveDisposable = container.Anim().MoveTo(moveGoal, fadeTime, CurveUtil.Easing.CubicEaseInOut, TimeNode.Battle)
                .Subscribe(_ =>
            {
                // Clearing the handle when the scroll completes is what lets Update resume taking
                // sprites from waits.
                moveDisposable = null;
            }).AddTo(container.gameObject);

            //表示処理
            var item = new Item();
            item.image = image;
            // The showTime delay is timed on TimeNode.Root, while the scroll uses TimeNode.Battle.
            item.disposable = image.Anim().FadeIn(fadeTime).Delay(showTime, TimeNode.Root).Subscribe(_ =>
            {
                Pop();
            }).AddTo(image.gameObject);

            items.Enqueue(item);
        }

        private void Update()
        {
            if (moveDisposable != null)
            {
                return;
            }

            if (waits.Count > 0)
            {
                // When the screen is full, this frame only pops. The sprite stays in waits and is
                // shown on a later frame, once the scroll check passes.
                if (items.Count >= maxCount)
                {
                    Pop();
                    return;
                }

                var sprite = waits.Dequeue();
                Show(sprite);
            }
        }
    }
}

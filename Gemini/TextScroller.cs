/*
 * Scrolls a queue of text entries across a frame, one at a time, using one of two display objects
 * chosen per entry. Callers fill the queue through Enqueue or from a fixed list, then call Start.
 * Run takes one entry and chains these steps: fade out, switch the display object, reset its
 * layout, fade in, scroll, and pause. When that chain emits, Run calls itself again, and the fixed
 * list refills the queue whenever it runs dry. The field stream holds the current link of the
 * chain, so Stop and Start dispose only that one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;
using UniRx.Triggers;

namespace Gemini
{
    public class TextScroller : MonoBehaviour
    {
        public enum InstanceType { Basic, Fishing }

        // インスペクタから設定出来るフィールド
        [SerializeField]
        private float fadeTime = 1f;
        [SerializeField]
        private float startWaitTime = 5f;
        /// <summary>
        /// Not serialized; ActiveScrolleObject overwrites it with each entry's WaitTime, and
        /// ScrollText reads it for the pause after scrolling.
        /// </summary>
        private float waitTime = 3f;
        [SerializeField]
        private float scrollSpeed = 100f;

        private InstanceType _currentType;

        /// <summary>
        /// Picks the display object by _currentType rather than by which GameObject is active; the
        /// two only match after ActiveScrolleObject runs.
        /// </summary>
        private BaseScrolleObject _current
        {
            get
            {
                return _currentType == InstanceType.Basic ? (BaseScrolleObject)basic : (BaseScrolleObject)fishing;
            }
        }

        // 流すテキストのキュー
        private Queue<ScrolleObjectInfo> queue = new Queue<ScrolleObjectInfo>();

        // スクロールさせるオブジェクト
        [SerializeField]
        private BasicScrolleObject basic;
        [SerializeField]
        private FishingScrolleObject fishing;
        [SerializeField]
        private RectTransform frame;

        private ScrolleObjectInfo[] fixedTexts;

        private IDisposable stream;

        // 直前に表示した文字列
        private ScrolleObjectInfo beforeText;

        // スクロールさせるオブジェクトの情報
        public class ScrolleObjectInfo
        {
            public InstanceType InstanceType { get; set; }
            public float WaitTime { get; set; } = 3f;
            public string Text { get; set; }
            public int Rank { get; set; }
        }

        /// <summary>
        /// Every entry built here uses the Basic style and the default WaitTime of 3. The same
        /// instances are enqueued again on each refill, so later reference comparisons against
        /// beforeText can match.
        /// </summary>
        public void SetFixedTexts(IEnumerable<string> newTexts)
        {
            var ret = new List<ScrolleObjectInfo>();

            foreach (var text in newTexts)
            {
                var info = new ScrolleObjectInfo();
                info.Text = text;
                info.InstanceType = InstanceType.Basic;
                ret.Add(info);
            }

            fixedTexts = ret.ToArray();
        }

        // テキストをキューに詰め込む
        public void StartNewStreamByFixedText(IEnumerable<string> newTexts)
        {
            Clear();
            SetFixedTexts(newTexts);

            EnqueueFixed();
            Start();
        }

        public void Enqueue(ScrolleObjectInfo info)
        {
            queue.Enqueue(info);
        }

        public void EnqueueFixed()
        {
            // Does nothing unless the queue is empty, so calling it repeatedly never duplicates
            // the fixed list.
            if (queue.Count >= 1)
                return;

            foreach (var text in fixedTexts)
            {
                Enqueue(text);
            }
        }

        // テキストのキューをクリアする
        public void Clear()
        {
            queue.Clear();
        }

        // 流し始める
        public void Start()
        {
            if (queue.Any())
            {
                _current.SetAlpha(0);
                stream?.Dispose();

                // With no fixed list, Start still hides the current object and disposes the old
                // stream, but nothing is run.
                if (fixedTexts == null || fixedTexts.Length == 0)
                    return;

                stream = Run();
            }
        }

        // 流すのを止める
        public void Stop()
        {
            stream?.Dispose();
        }

        internal void ActiveScrolleObject(ScrolleObjectInfo info)
        {
            if (info == null)
                return;

            var param = info;
            // The wait is stored before the style switch, so an entry with an unknown type still
            // changes waitTime even though its display is left as it was.
            waitTime = param.WaitTime;

            switch (param.InstanceType)
            {
                case InstanceType.Basic:
                    _currentType = InstanceType.Basic;
                    basic.gameObject.SetActive(true);
                    fishing.gameObject.SetActive(false);
                    break;
                case InstanceType.Fishing:
                    _currentType = InstanceType.Fishing;
                    basic.gameObject.SetActive(false);
                    fishing.gameObject.SetActive(true);
                    break;
                default:
                    return;
            }

            _current.Refresh(param);
        }

        private IDisposable Run()
        {
            if (queue.Count < 1)
                EnqueueFixed();

            // The rect is taken after ActiveScrolleObject switches styles, so it belongs to the
            // object being shown.
            var info = queue.Dequeue();
            var stream = Observable.ReturnUnit();

            // キューから要素を取り出したとき、表示する要素が直前に表示した要素でなければ、
            // 文字列を流し終わった要素をフェードアウトさせる。
            if (info != beforeText)
            {
                // Compared by reference: when a one-item fixed list loops, the same instance comes
                // back and the fade-out is skipped, so the text does not blink between passes.
                stream = stream.SelectMany(_ => _current.FadeTo(0, fadeTime));
            }

            stream = stream
                .Do(_ =>
                {
                    // すべてのフェードアウトが完了したらスクロールするゲームオブジェクトを表示・非表示する
                    ActiveScrolleObject(info);

                    var rect = _current.GetComponent<RectTransform>();
                    // Anchors and pivot are pinned to the left edge and x is reset to 0. This lets
                    // ScrollText treat anchoredPosition.x plus the width as the text's right edge.
                    rect.anchorMin = new Vector2(0, rect.anchorMin.y);
                    rect.anchorMax = new Vector2(0, rect.anchorMax.y);
                    rect.pivot = new Vector2(0, rect.pivot.y);
                    rect.SetWidth(_current.Width());
                    rect.anchoredPosition = new Vector2(0, rect.anchoredPosition.y);
                })
                .SelectMany(_ => _current.FadeTo(1, fadeTime))
                .SelectMany(_ => ScrollText())
                .SelectMany(_ => TimeNode.UI.Wait(1));

            return stream
                .Subscribe(_ =>
                {
                    beforeText = info;
                    // The next Run starts from inside this callback, which makes the loop endless
                    // until Stop, Start or destroying the GameObject disposes the subscription.
                    this.stream = Run();
                }).AddTo(this.gameObject);
        }

        // テキストをスクロールさせるコルーチン
        private IEnumerator ScrollText()
        {
            float time = startWaitTime;
            var rect = _current.GetComponent<RectTransform>();

            // Scrolling only happens when the text overflows the frame. For example, with a frame
            // 500 wide and text 800 wide, it waits startWaitTime and then moves left at 100 per
            // second until x reaches -300, which takes about 3 seconds.
            if (frame.rect.width < rect.anchoredPosition.x + _current.Width())
            {
                while (time > 0)
                {
                    time -= TimeNode.UI.Delta;
                    yield return null;
                }

                while (frame.rect.width < rect.anchoredPosition.x + _current.Width())
                {
                    var x = rect.anchoredPosition.x - scrollSpeed * TimeNode.UI.Delta;

                    rect.anchoredPosition = new Vector2(x, rect.anchoredPosition.y);
                    yield return null;
                }
            }

            // The closing pause uses the current entry's WaitTime, and it runs whether or not the
            // text scrolled.
            time = waitTime;
            while (time > 0)
            {
                time -= TimeNode.UI.Delta;
                yield return null;
            }
        }
    }
}

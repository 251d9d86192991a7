/*
 * Runs a layer's show and hide transitions and tracks whether it is visible, leaving the animation
 * itself to subclasses through MakeShowObservable and MakeHideObservable. Show and Hide each
 * subscribe to one of those observables and keep the subscription in a single field. A request in
 * the other direction disposes the running one and starts from wherever that animation stopped.
 * While either transition runs, the CanvasGroup does not take raycasts, and IsVisible changes only
 * when a transition completes.
 */
using System;
using UniRx;
using UnityEngine;

namespace Gemini {
    /// <summary>
    /// UIレイヤーの表示/非表示切り替えパーツ
    /// 親切り替えがないと画面が開いた状態で他のウィンドウに切り替わったらそのままなので、オーバーライドして調整する
    /// </summary>
    public abstract class ViewLayerSwitchBase : MonoBehaviour, IViewLayerSwitch {

        /// <summary>
        /// レイヤーを構成するUI要素のルートキャンバス
        /// </summary>
        CanvasGroup group;
        protected CanvasGroup Group {
            get {
                if (group == null) {
                    group = GetComponent<CanvasGroup>();
                    if (group == null) {
                        group = gameObject.AddComponent<CanvasGroup>();
                    }
                    // The first access also sets alpha to 0, so content stays invisible until a
                    // fade raises it or a subclass sets it to 1.
                    group.alpha = 0;
                }
                return group;
            }
        }

        RectTransform rect;
        protected RectTransform Rect {
            get {
                if(rect == null) {
                    rect = GetComponent<RectTransform>();
                }
                return rect;
            }
        }

        /// <summary>
        /// 表示状態
        /// </summary>
        bool isShowing;
        bool isHiding;
        /// <summary>
        /// Created lazily by the IsVisible getter and replaced by Initialize. OnChangeVisible is
        /// null until one of them has run, and subscriptions taken before Initialize stay on the
        /// replaced property.
        /// </summary>
        ReactiveProperty<bool> changeVisible;
        public bool IsVisible {
            get
            {
                if (changeVisible == null)
                {
                    changeVisible = new ReactiveProperty<bool>(false);
                }
                return changeVisible.Value;
            }
            private set { changeVisible.Value = value; }
        }
        public IObservable<bool> OnChangeVisible { get { return changeVisible; } }

        /// <summary>
        /// 表示処理中断用ストリーム(非表示)
        /// </summary>
        IDisposable stream;

        ViewLayer view;
        protected ViewLayer View {
            get {
                if(view == null) {
                    // Expected on the same object; Hide switches its LayerCanvas.
                    view = GetComponent<ViewLayer>();
                }
                return view;
            }
        }

        private void OnDestroy()
        {
            // Stops a transition still in flight, so its completion callback does not run after
            // destruction.
            if(stream != null)
            {
                stream.Dispose();
            }
        }

        public virtual void Initialize() {
            // Discards the previous visibility, so after Initialize the layer counts as hidden
            // regardless of what is on screen.
            changeVisible = new ReactiveProperty<bool>(false);
            this.EnableCanvasIncludingChildren(false);
        }

        void EnableCanvasIncludingChildren(bool isEnabled) {
            // Includes inactive children and this object's own Canvas.
            var canvass = this.GetComponentsInChildren<Canvas>(true);

            foreach(var canvas in canvass) {
                // && binds tighter than ||, so a canvas is flipped only when isActiveAndEnabled
                // differs from the target. A canvas on an inactive object reports false: hiding
                // leaves its enabled flag as it was, while showing sets it to true.
                if (canvas.isActiveAndEnabled && !isEnabled || !canvas.isActiveAndEnabled && isEnabled) {      //有効中に消す場合と無効中に表示する場合
                    canvas.enabled = isEnabled;
                }
            }
        }

        public void Show() {

            // A running hide is cancelled, and the show starts from the current state.
            if (isHiding)
            {
                stream.Dispose();
                isHiding = false;
            }
            // 現在進行形で表示処理中なら無視
            else if (isShowing || this.IsVisible) {
                return;
            }

            isShowing = true;
            // The group takes no raycasts until the show completes, so its controls do not react
            // mid-animation.
            Group.blocksRaycasts = false;
            EnableCanvasIncludingChildren(true);
            this.stream = this.MakeShowObservable().Subscribe(_ => {
                this.isShowing = false;

                // visible のフラグ操作はフェード前後で致したほうがよろしい。
                Group.blocksRaycasts = true;
                // Set only after the animation finishes, so IsVisible and OnChangeVisible report
                // the settled state.
                this.IsVisible = true;
            });
        }
        public void Hide() {
            // A running show is cancelled, and the hide starts from wherever the show had reached.
            if (isShowing)
            {
                stream.Dispose();
                isShowing = false;
            }
            else if (isHiding || !this.IsVisible)
            {
                return;
            }

            isHiding = true;
            Group.blocksRaycasts = false;
            EnableCanvasIncludingChildren(false);
            // Child canvases, including the layer's own, were just disabled. The layer canvas
            // alone is turned back on so the layer stays drawn while it animates out, then
            // switched off in the completion callback.
            View.LayerCanvas.enabled = true;
            this.stream = this.MakeHideObservable().Subscribe(_ => {
                this.isHiding = false;
                View.LayerCanvas.enabled = false;
                this.IsVisible = false;
            });
        }

        /// <summary>
        /// The completion callback runs on the first value the observable emits; the
        /// FromCoroutine-based implementations emit once, when their coroutine ends.
        /// </summary>
        protected abstract IObservable<Unit> MakeShowObservable();
        protected abstract IObservable<Unit> MakeHideObservable();
    }
}

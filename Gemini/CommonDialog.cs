/*
 * A popup dialog that is set up once by Initialize from a CommonDialogArgs value and lives until
 * Close destroys its game object. Initialize picks the button set, applies optional layout and
 * style switches, and fills the body in one of two ways. It either puts text, a sprite or flow
 * content into the scroll view, or it instantiates a prefab that replaces the scroll view and
 * sizes the dialog around itself. Every button and the dimmer route through the ok and cancel
 * fields, and isHide decides whether the close button and dimmer also close the dialog. With
 * animation the dialog starts hidden, FadeInDialog scales it in one frame later, and Close scales
 * it out with FadeOutDialog before destroying it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using GeServerAgent.Model.Service;
using Gemini.UI.Anim;
using Gemini.Resource.Sound;

namespace Gemini
{
    public class CommonDialog : MonoBehaviour
    {
        /// <summary>
        /// Fallback button labels, used when the args give no label of their own.
        /// </summary>
        [SerializeField] private string defaultOkButtonText = "OK";
        [SerializeField] private string defaultCancelButtonText = "キャンセル";
        [SerializeField] private string defaultCloseButtonText = "閉じる";
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private Text title;
        public Text Title => title;
        [SerializeField] private Image titleImage;
        public Image TitleImage => titleImage;
        [SerializeField] private GameObject titleImprtant;
        [SerializeField] private ScrollRect scrollView;
        [SerializeField] private Scrollbar scrollBar;
        [SerializeField] private FlowTextPanel flowTextPanel;
        [SerializeField] private Button okButton;
        public Button OkButton => okButton;
        [SerializeField] private Text okButtonText;
        [SerializeField] private Button cancelButton;
        public Button CancelButton => cancelButton;
        [SerializeField] private Text cancelButtonText;
        [SerializeField] private Button closeButton;
        public Button CloseButton => closeButton;
        [SerializeField] private Text closeButtonText;
        [SerializeField] private RectTransform dialog;
        [SerializeField] private Image baseTexture;
        [SerializeField] private Button dimmerButton;
        public Button DimmerButton => dimmerButton;
        [SerializeField] private Color OkEnableTextColor;
        [SerializeField] private Color DisableTextColor;

        /// <summary>
        /// Callbacks that the buttons and dimmer invoke; in the prefab path they are wrappers that
        /// run the caller's callback and then Close.
        /// </summary>
        private System.Action ok;
        private System.Action cancel;
        /// <summary>
        /// Copied from args; when false, the close button and dimmer only run their callback and
        /// leave the dialog open.
        /// </summary>
        private bool isHide;
        /// <summary>
        /// Copied from args and checked by FadeInDialog and FadeOutDialog; when false, both return
        /// without touching the scale.
        /// </summary>
        private bool dialogAnimation;

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="model"></param>
        /// <param name="args"></param>
        public void Initialize(SceneModel model, SceneViewModel.CommonDialogArgs args)
        {
            // With a bottom-to-top scrollbar, a value of 1 is the top of the content, which
            // ScrollToTop relies on.
            scrollBar.SetDirection(Scrollbar.Direction.BottomToTop, false);
            // An animated dialog starts inactive, so nothing is drawn before FadeInDialog has set
            // its scale to zero and reactivated it.
            dialog.gameObject.SetActive(!args.animation);

            // Zero offsets put the handle's edges exactly on its anchors.
            handle.gameObject.GetComponent<RectTransform>().offsetMin = new Vector2(0, 0);
            handle.gameObject.GetComponent<RectTransform>().offsetMax = new Vector2(0, 0);
            var viewRectTransform = scrollView.GetComponent<RectTransform>();

            // Confirm dialogs show OK and Cancel; others show only the close button, which
            // isNotCloseActive can hide as well.
            if (args.confirm)
            {
                okButton.gameObject.SetActive(true);
                cancelButton.gameObject.SetActive(true);
                closeButton.gameObject.SetActive(false);
            }
            else
            {
                okButton.gameObject.SetActive(false);
                cancelButton.gameObject.SetActive(false);
                closeButton.gameObject.SetActive(true);
            }

            if(args.isNotCloseActive)
            {
                closeButton.gameObject.SetActive(false);
            }

            if(args.isNotTitle)
            {
                titleImage.gameObject.SetActive(false);
            }

            // Anchors, pivot and position all at zero pin the close button's lower-left corner to
            // the lower-left corner of its parent.
            if (args.isAnchorsUnderLeftClick)
            {
                var closeRect = closeButton.GetComponent<RectTransform>();
                closeRect.anchorMin = Vector2.zero;
                closeRect.anchorMax = Vector2.zero;
                closeRect.pivot = Vector2.zero;
                closeRect.anchoredPosition = Vector2.zero;
            }

            // Keeps the base texture's tint but makes it fully transparent.
            if (args.isTransparentBackground)
            {
                var color = baseTexture.color;
                baseTexture.color = new Color(color.r, color.g, color.b, 0f);
            }

            // Re-anchors the dialog to the middle of its parent, but only on Android and iOS
            // players.
            if (args.isCenterPositionForSmartPhone &&
                (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer))
            {
                var center = new Vector2(0.5f, 0.5f);
                dialog.anchorMin = center;
                dialog.anchorMax = center;
                dialog.pivot = center;
                dialog.anchoredPosition = Vector2.zero;
            }

            var rectTransform = flowTextPanel.GetComponent<RectTransform>();
            // The margin is the space the dialog layout keeps around the scroll view, plus 5,
            // measured before any resize; it turns content height into dialog height and back.
            var margin = dialog.rect.height - viewRectTransform.rect.height + 5;

            // The text dialog's height is clamped to this range. With a margin of 205, content 50
            // high gives 255, which is raised to 300; content 500 high gives 705, which is lowered
            // to 600.
            var minHeight = 300;
            var maxHeight = 600;

            this.title.text = args.title;
            this.isHide = args.isHide;
            this.dialogAnimation = args.animation;

            // Width defaults to 640 when the args leave it unset; the prefab path ignores it and
            // sizes the dialog from the prefab.
            var width = args.dialogWidth.HasValue ? args.dialogWidth.Value : 640;

            // Keeps the text area tall enough that the dialog reaches at least minHeight.
            flowTextPanel.MinHeight = minHeight - margin;
            cancelButtonText.text = args.cancelButtonText ?? defaultCancelButtonText;
            okButtonText.text = args.okButtonText ?? defaultOkButtonText;
            closeButtonText.text = args.cancelButtonText ?? defaultCloseButtonText;

            flowTextPanel.Clear();

            // Without a prefab the body is laid out in the scroll view. When more than one is set,
            // text wins over sprite, and sprite wins over flow text.
            if (args.prefab == null)
            {
                dialog.SetWidth(width);
                flowTextPanel.gameObject.SetActive(true);
                scrollView.gameObject.SetActive(true);

                scrollView.content = flowTextPanel.transform as RectTransform;

                if (args.text != null)
                {
                    flowTextPanel.AddLineFeed(args.anchorX);
                    flowTextPanel.AddTextLine(args.text, ParagraphLayout.AnchorY.Center, args.textAnchor);
                }
                else if (args.sprite != null)
                {
                    flowTextPanel.AddLineFeed(args.anchorX);
                    flowTextPanel.AddImage(args.sprite, -1, -1, ParagraphLayout.AnchorY.Center);
                }
                else if (args.flowText != null)
                {
                    flowTextPanel.Add(args.flowText);
                }

                // Gives every Text under the panel, inactive ones included, an enabled Outline,
                // adding the component where it is missing.
                if (args.isEnableTextOutline)
                {
                    foreach (var text in flowTextPanel.GetComponentsInChildren<Text>(true))
                    {
                        var outline = text.GetComponent<Outline>();
                        if (outline == null)
                        {
                            outline = text.gameObject.AddComponent<Outline>();
                        }
                        outline.enabled = true;
                    }
                }

                // Layout must run before the panel's height is read for the dialog height below.
                flowTextPanel.DoLayout();

                dialog.SetHeight(Mathf.Clamp(rectTransform.rect.height + margin, minHeight, maxHeight));
                ok = args.ok;
                cancel = args.cancel;
            }
            else
            {
                // With a prefab the scroll view is hidden and the prefab is placed beside it under
                // the same parent.
                flowTextPanel.gameObject.SetActive(false);
                scrollView.gameObject.SetActive(false);

                // Fixed padding around the prefab. For a 400 by 300 prefab the dialog becomes 520
                // wide (400 + 60 + 60) and 460 high (300 + 100 + 60).
                var side = 60;
                var top = 60;
                var footer = 100;
                var bottom = 60;

                var container = Instantiate(args.prefab, scrollView.transform.parent);
                var viewRect = container.GetComponent<RectTransform>();

                dialog.SetWidth(viewRect.rect.width + side + top);
                dialog.SetHeight(viewRect.rect.height + footer + bottom);

                // Lower-left anchoring lets the anchored position below place the prefab 60 in
                // from the left and 100 up from the bottom.
                viewRect.anchorMax = Vector2.zero;
                viewRect.anchorMin = Vector2.zero;
                viewRect.pivot = Vector2.zero;

                viewRect.anchoredPosition = new Vector2(side, footer);

                this.ok = () =>
                {
                    if (args.ok != null) args.ok();
                    Close();
                };

                this.cancel = () =>
                {
                    if (args.cancel != null) args.cancel();
                    Close();
                };

                // The prefab receives its instance and two callbacks. The first runs ok and closes
                // only when isHide is set; the second runs cancel and then Close.
                if (args.onInstantiate != null)
                {
                    args.onInstantiate(container, () =>
                    {
                        ok();
                        if (args.isHide)
                        {
                            Close();
                        }
                    }, () =>
                    {
                        cancel();
                        Close();
                    });
                }
            }

            // The fade starts one frame later, after the content above has been laid out.
            if (args.animation)
            {
                Observable.ReturnUnit().DelayFrame(1).SelectMany(_ => FadeInDialog()).Subscribe();
            }

            // After one frame's layout pass the scroll view is reset to the top; the subscription
            // is tied to this object's lifetime.
            Observable.ReturnUnit().DelayFrame(1).Subscribe(_ =>
            {
                scrollView.verticalNormalizedPosition = 1.0f;
            }).AddTo(this);

            // OK closes first, then runs the ok callback, then plays the button sound.
            okButton.OnClickAsObservable()
                .Subscribe(_ =>
                {
                    Close();
                    if (ok != null) ok();
                    AudioManager.Instance.PlaySe(SystemSE.Button);
                })
                .AddTo(this);

            // Cancel runs its callback before playing the sound and closing.
            cancelButton.OnClickAsObservable()
                .Subscribe(_ =>
                {
                    if (cancel != null) cancel();
                    AudioManager.Instance.PlaySe(SystemSE.Cancel);
                    Close();
                })
                .AddTo(this);

            // The close button reuses the ok callback, not cancel, and closes only when isHide is
            // set.
            closeButton.OnClickAsObservable()
                .Subscribe(_ =>
                {
                    if (ok != null) ok();
                    AudioManager.Instance.PlaySe(SystemSE.Cancel);
                    if (isHide)
                    {
                        Close();
                    }
                })
                .AddTo(this);

            disposables?.Dispose();
            disposables = new CompositeDisposable();
            // Unless isBlockClose is set, tapping the dimmer acts like Cancel on confirm dialogs
            // and like the close button otherwise, closing only when isHide is set.
            if (args.isBlockClose == false)
            {
                dimmerButton.OnClickAsObservable()
                .Subscribe(_ =>
                {
                    if (args.confirm)
                    {
                        cancel?.Invoke();
                    }
                    else
                    {
                        ok?.Invoke();
                    }
                    AudioManager.Instance.PlaySe(SystemSE.Cancel);
                    if (isHide)
                    {
                        Close();
                    }
                })
                .AddTo(this);
            }

            // Important dialogs show the extra title object and recolor every outline on the title
            // text with one fixed color.
            titleImprtant.SetActive(args.isImportant);
            if (args.isImportant)
            {
                foreach (var outline in title.GetComponents<Outline>())
                {
                    outline.effectColor = new Color(0.57421875f, 0.10546875f, 0.19921875f, 1.0f);
                }
            }
        }

        /// <summary>
        /// A value of 1 is the top because of the scrollbar direction set in Initialize.
        /// </summary>
        public void ScrollToTop()
        {
            scrollBar.value = 1;
        }

        /// <summary>
        /// 閉じる
        /// </summary>
        public void Close()
        {
            // Interaction is switched off at once, so no button can fire again while the dialog
            // fades out.
            canvasGroup.interactable = false;

            // The fade-out runs first, then one frame passes, then the game object is destroyed.
            // Because the chain is tied to this object, it is disposed if the object is destroyed
            // earlier.
            Observable.ReturnUnit().SelectMany(_ => FadeOutDialog()).DelayFrame(1).Do(_ =>
            {
                if (this.gameObject != null)
                {
                    Destroy(this.gameObject);
                }
            }).Subscribe().AddTo(this);
        }

        /// <summary>
        /// Scales the dialog from zero up to its current scale over 0.2 seconds with a back
        /// ease-out, pinning the scroll view to the top on each step; does nothing when animation
        /// is off.
        /// </summary>
        protected IEnumerator FadeInDialog()
        {
            if (dialogAnimation && dialog != null)
            {
                RectTransform rect = this.dialog.gameObject.GetComponent<RectTransform>();

                var goal = rect.localScale;
                var from = new Vector3(0, 0, 0);
                rect.localScale = from;

                dialog.gameObject.SetActive(true);
                yield return CoroutineUtil.Move((t) =>
                  {
                      rect.localScale = Vector3.Lerp(from, goal, t);
                      scrollView.verticalNormalizedPosition = 1.0f;
                  }, CurveUtil.MakeEasing(CurveUtil.Easing.BackEaseOut), 0.2f, () => Time.deltaTime);
            }
        }

        /// <summary>
        /// Scales the dialog from its current scale down to zero over 0.2 seconds with a back
        /// ease-in; without animation it returns at once, so Close goes straight on to destruction.
        /// </summary>
        protected IEnumerator FadeOutDialog()
        {
            if(dialog != null && dialog.gameObject != null)
            {
                if (dialogAnimation)
                {
                    RectTransform rect = this.dialog.gameObject.GetComponent<RectTransform>();

                    var goal = new Vector3(0, 0, 0);
                    var from = rect.localScale;

                    yield return CoroutineUtil.Move((t) =>
                    {
                        rect.localScale = Vector3.Lerp(from, goal, t);
                    }, CurveUtil.MakeEasing(CurveUtil.Easing.BackEaseIn), 0.2f, () => Time.deltaTime);
                }
            }
        }

        /// <summary>
        /// Okボタンの表示
        /// </summary>
        /// <param name="isInteractable"></param>
        public void InteractableOkButton(bool isInteractable)
        {
            // Besides the button's interactivity, every outline on the OK label switches between
            // the enabled and disabled colors.
            okButton.interactable = isInteractable;
            var outlines = okButtonText.GetComponents<Outline>();
            var color = isInteractable ? this.OkEnableTextColor : this.DisableTextColor;
            foreach (var outline in outlines) outline.effectColor = color;
        }

        private CompositeDisposable disposables = new CompositeDisposable();
        [SerializeField] private GameObject handle;
    }
}

/*
 * The top overlay canvas, which controls screen-wide UI across layers: a black transition fade,
 * several input blockers, the loading screen, a tutorial blocker, an exception dialog and click
 * effects. Awake makes the fade fully transparent and attaches the canvas to the camera of the
 * "UICamera" object. AllowBlocker gates Block and ClientBlock: while it is false, setting them
 * does nothing. Those two setters post their change to the main thread, while the other setters
 * apply at once.
 */
namespace Gemini
{
    using System;
    using UnityEngine;
    using UnityEngine.UI;
    /// <summary>
    /// 最もトップに表示される、各レイヤーにまとめて干渉するもの
    /// </summary>
    public class ViewScreen : MonoBehaviour
    {
        [SerializeField]
        private Image transitionImage;
        [SerializeField]
        private Image blocker;
        [SerializeField]
        private GameObject sceneLoadingBlocker;
        [SerializeField]
        private Image nonAnimBlocker;
        [SerializeField]
        private RectTransform loadingScreenParent;
        [SerializeField]
        private LoadingScreenBase loadingScreen;
        [SerializeField]
        private BlockerForTutorial blockerForTutorial;
        [SerializeField]
        private ExceptionDialog exceptionDialog;
        [SerializeField]
        private MouseActionEffect mouseActionEffect;
        /// <summary>
        /// When the raycaster is disabled, this canvas's graphics stop receiving pointer events.
        /// </summary>
        [SerializeField]
        private UnityEngine.UI.GraphicRaycaster rayCast;
        [SerializeField]
        private Image clientBlocker;
        [SerializeField]
        private GameObject clientBlockerAnimation;

        public ILoadingScreen LoadingScreen
        {
            get
            {
                return this.loadingScreen;
            }
        }

        public BlockerForTutorial BlockerForTutorial
        {
            get
            {
                return this.blockerForTutorial;
            }
        }

        public ExceptionDialog ExceptionDialog
        {
            get
            {
                return this.exceptionDialog;
            }
        }

        public GameObject ClientBlockerAnimation
        {
            get
            {
                return this.clientBlockerAnimation;
            }
        }

        public void OnActiveRayCast(bool isEnable)
        {
            this.rayCast.enabled = isEnable;
        }

        public void Awake()
        {
            // A value of 1 gives an alpha of 0, so the fade starts transparent.
            this.SetTransitionValue(1);

            // let UICamera handle this canvas
            var uiCam = GameObject.Find("UICamera").GetComponent<Camera>();
            GetComponent<Canvas>().worldCamera = uiCam;
        }

        bool _allowBlocker = true;
        public bool AllowBlocker
        {
            get
            {
                return _allowBlocker;
            }
            set
            {
                _allowBlocker = value;
                // Only the main blocker is hidden here, and it is hidden immediately;
                // clientBlocker keeps its current state.
                if (!value)
                {
                    this.blocker.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// ガチャ演出のモードを設定
        /// </summary>
        /// <param name="isGachaMode"></param>
        public void SetGachaAnimationMode(bool isGachaMode)
        {
            this.mouseActionEffect.IsGachaAnim = isGachaMode;
        }

        /// <summary>
        /// ガチャカメラのセット
        /// </summary>
        /// <param name="gachaCam"></param>
        public void SetGachaCamera(Camera gachaCam)
        {
            this.mouseActionEffect.GachaCamera = gachaCam;
        }

        public void SetTransitionValue(float value)
        {
            // The alpha is 1 - value, so SetTransitionValue(0.25) gives 0.75 and 0 gives full
            // black.
            this.transitionImage.color = new Color(0, 0, 0, 1 - value);
        }

        /// <summary>
        /// Blockerの表示/非表示
        /// </summary>
        public bool Block
        {
            get
            {
                // The getter reads the current state at once, so right after a set it may still
                // report the old value until the posted action has run.
                return this.blocker.IsActive();
            }

            set
            {

                // While AllowBlocker is false, requests are dropped, not queued for later.
                if (AllowBlocker)
                {
                    MainThreadContext.Instance.PostMainThread(() =>
                    {
                        this.blocker.gameObject.SetActive(value);
                    });
                }
            }
        }

        public bool SceneLoadingBlock
        {
            set
            {
                // Unlike Block, this setter is not gated by AllowBlocker and applies immediately.
                this.sceneLoadingBlocker.SetActive(value);
            }
        }

        public bool ClientBlock
        {
            get
            {
                return this.clientBlocker.IsActive();
            }

            set
            {
                if (this.AllowBlocker)
                {
                    MainThreadContext.Instance.PostMainThread(() =>
                    {
                        this.clientBlocker.gameObject.SetActive(value);
                    });
                }
            }

        }


        public bool BlockNonAnimated
        {
            get
            {
                return this.nonAnimBlocker.IsActive();
            }

            set
            {
                // Applies immediately on the calling thread and ignores AllowBlocker.
                this.nonAnimBlocker.gameObject.SetActive(value);
            }
        }

        public void ChangeLoadingScreen(LoadingScreenBase loadingScreenPrefab)
        {
            if (this.loadingScreen != null)
            {
                // Unity defers Destroy until the end of the frame. The new instance is parented
                // under loadingScreenParent and starts inactive.
                UnityEngine.Object.Destroy(this.loadingScreen.gameObject);
            }
            this.loadingScreen = UnityEngine.Object.Instantiate(loadingScreenPrefab, this.loadingScreenParent);
            this.loadingScreen.gameObject.SetActive(false);
        }
    }
}

/*
 * Prepares a full-screen UI layer and forwards show, hide and visibility queries to a switch
 * component on the same object. Its Background, Rect and LayerCanvas getters each fetch or add a
 * component on first use and configure it once. Awake touches all three so the layer is set up
 * before anything else uses it. The switch is found through IViewLayerSwitch, or a fading
 * ViewLayerSwitch is added when none exists, so Initialize, Show, Hide and IsVisible have a switch
 * to call.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini {
    /// <summary>
    /// UIレイヤー
    /// 
    /// 基本的な画面要素を除いてこのクラスが結びつけられる
    /// 派生クラスはUIマネージャーで管理されない画面要素
    /// （ボタンの追従なども扱う）
    /// </summary>
    public class ViewLayer : MonoBehaviour {

        /// <summary>
        /// Flags
        /// Inspectorで登録する
        /// </summary>
        [SerializeField, ListFlag("ViewLayerFlagValues")]
        ListFlag flag = null;
        public ListFlag Flag {
            get { return flag; }
        }

        RectTransform rect;
        Image background;
        Canvas layerCanvas;
        [SerializeField]
        bool noBackground = false;
        [SerializeField]
        Color backgroundColor;
        [SerializeField]
        bool blockRaycast = false;

        public Image Background {
            get {
                // With noBackground set, the getter returns null and no Image is fetched or added.
                if(noBackground) {
                    return null;
                }

                if(background == null) {
                    background = GetComponent<Image>();
                    if(background == null) {
                        background = gameObject.AddComponent<Image>();
                    }
                    // Colour and raycast blocking are applied only on first access, so changing
                    // backgroundColor or blockRaycast later does not update the cached Image.
                    background.color = backgroundColor;
                    background.raycastTarget = blockRaycast;
                }
                return background;
            }
        }
        public Canvas LayerCanvas {
            get {
                if(layerCanvas == null) {
                    layerCanvas = GetComponent<Canvas>();
                    if(layerCanvas == null) {
                        layerCanvas = gameObject.AddComponent<Canvas>();
                    }
                    // The Canvas starts disabled whether it was found or added;
                    // ViewLayerSwitchBase turns it on during a hide animation and off again when
                    // the animation completes.
                    layerCanvas.enabled = false;
                    // The GraphicRaycaster is added only here, on the same first access that
                    // caches the Canvas.
                    gameObject.AddComponent<GraphicRaycaster>();
                }
                return layerCanvas;
            }
        }

        public RectTransform Rect {
            get {
                if(rect == null) {
                    rect = GetComponent<RectTransform>();
                    // Stretches the layer over its parent: anchors at the corners, a centred pivot
                    // and zero size delta make it match the parent rect exactly.
                    rect.anchorMin = new Vector2(0, 0);
                    rect.anchorMax = new Vector2(1, 1);
                    rect.pivot = new Vector2(0.5f, 0.5f);
                    rect.anchoredPosition = Vector2.zero;
                    rect.sizeDelta = Vector2.zero;
                }
                return rect;
            }
        }

        IViewLayerSwitch layerSwitch;
        
        IViewLayerSwitch LayerSwitch {
            get {
                if(layerSwitch == null) {
                    // An existing switch, such as a move, rotate or scale variant, takes priority;
                    // a plain fading ViewLayerSwitch is added only when none is present.
                    layerSwitch = GetComponent<IViewLayerSwitch>() ?? gameObject.AddComponent<ViewLayerSwitch>();
                }
                return layerSwitch;
            }
        }

        public void Awake() {
            // The results are discarded; the getters are called only for their first-access setup.
            _ = Background;
            _ = Rect;
            _ = LayerCanvas;
        }

        public void Initialize() {
            // Delegated unchanged; with ViewLayerSwitchBase this resets visibility to false and
            // disables child canvases.
            LayerSwitch.Initialize();
        }
        public void Show() {
            LayerSwitch.Show();
        }
        public void Hide() {
            LayerSwitch.Hide();
        }
        public bool IsVisible { get { return LayerSwitch.IsVisible; } }
    }
}

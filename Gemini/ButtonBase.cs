/*
 * Sets up a Unity UI button from the common component sprite atlas and keeps exactly one of its
 * blue, red or lock labels visible. Subclasses only name the sprites for each color through the
 * three abstract methods. Initialize must run first, because it stores _color, picks _text and
 * installs the sprite-swap states. After that, ChangeIntaractableButtonTextColor swaps the visible
 * label, and the Text property resolves the current blue or red label from _color.
 */
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.U2D;

namespace Gemini
{
    /// <summary>
    /// 共通のボタンコンポーネントの基本となるクラス
    /// </summary>
    public abstract class ButtonBase : MonoBehaviour
    {
        /// <summary>
        /// ボタンのUIコンポーネント
        /// </summary>
        [SerializeField]
        protected Button button = default;

        /// <summary>
        /// ボタンのテキスト(青)
        /// </summary>
        [SerializeField]
        protected Text textForBlue = default;

        /// <summary>
        /// ボタンのテキスト(赤)
        /// </summary>
        [SerializeField]
        protected Text textForRed = default;

        /// <summary>
        /// ボタンのテキスト(ロック中)
        /// </summary>
        [SerializeField]
        protected Text textForLock = default;

        /// <summary>
        /// ボタンの色(ON/OFF両方)
        /// </summary>
        protected ButtonColor _color = default;

        /// <summary>
        /// ボタンのテキスト
        /// </summary>
        private Text _text;

        /// <summary>
        /// ボタンの色(ON)のスプライト名を取得する
        /// </summary>
        /// <param name="color">色</param>
        /// <returns>スプライト名</returns>
        public abstract string GetOnSpriteName(ButtonColor color);

        /// <summary>
        /// ボタンの色(OFF)のスプライト名を取得する
        /// </summary>
        /// <param name="color">色</param>
        /// <returns>スプライト名</returns>
        public abstract string GetOffSpriteName(ButtonColor color);

        /// <summary>
        /// ボタンがロック中のスプライト名を取得する
        /// </summary>
        /// <returns>スプライト名</returns>
        public abstract string GetDisabledSpriteName();


        /// <summary>
        /// ボタンのUIコンポーネント
        /// </summary>
        public Button Button { get { return this.button; } }

        /// <summary>
        /// ボタンがロック中のテキスト
        /// </summary>
        public Text DisabledText { get { return this.textForLock; } }

        /// <summary>
        /// ボタンの色別のテキスト
        /// </summary>
        public Text Text
        {
            get
            {
                // Red resolves to textForRed only when one is assigned; every other value of
                // _color, or Red with no red label, resolves to textForBlue.
                if( (ButtonColor.Red == this._color) && (null != this.textForRed) )
                {
                    return this.textForRed;
                }

                return this.textForBlue;
            }
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        /// <param name="color">初期色</param>
        public void Initialize(ButtonColor color)
        {
            this._color = color;

            // Both colored labels are hidden first, so the single label activated near the end of
            // this method is the only one visible.
            if(null != this.textForBlue)
            {
                this.textForBlue.gameObject.SetActive(false);

                if (null != this.textForRed)
                {
                    this.textForRed.gameObject.SetActive(false);
                }

                this._text = textForBlue;

                // Uses the same fallback rule as the Text property, so _text and Text agree right
                // after initialization.
                if ((ButtonColor.Red == this._color) && (null != this.textForRed))
                {
                    this._text = textForRed;
                }
            }


            // SpriteSwap makes the button show the sprites from the SpriteState below for its
            // disabled, highlighted and pressed states instead of tinting it.
            this.button.transition = Selectable.Transition.SpriteSwap;

            SpriteAtlas atlas = SpriteAtlasCache.Instance.CommonComponentAtlas;
            this.button.image.sprite = atlas.GetSprite(this.GetOffSpriteName(color));            // 通常時のボタン

            // Highlighted and pressed both use the on sprite, so the button looks the same when
            // focused as when held down.
            SpriteState state = new SpriteState
            {
                disabledSprite   = atlas.GetSprite(this.GetDisabledSpriteName()),   // 押せないときのボタン
                highlightedSprite = atlas.GetSprite(this.GetOnSpriteName(color)),   // 枠で囲われたときに表示されるボタン
                pressedSprite    = atlas.GetSprite(this.GetOnSpriteName(color)),    // 押したときのボタン
            };

            // The lock label starts hidden; only ChangeIntaractableButtonTextColor with Lock shows
            // it.
            this.DisabledText.gameObject.SetActive(false);
            this._text.gameObject.SetActive(true);

            this.button.spriteState = state;
        }

        /// <summary>
        /// 押下できるときのボタンの色を変えるときに使用
        /// </summary>
        /// <param name="color">色</param>
        public void ChangeIntaractableButtonTextColor( ButtonColor color )
        {
            // The current label is hidden before the switch; a color not listed below leaves _text
            // unchanged, so the same label is shown again.
            this._text.gameObject.SetActive( false );

            switch( color )
            {
                case ButtonColor.Blue : this._text = this.textForBlue;  this._color = color;  break;
                // Mirrors the fallback in Initialize: when there is no red label, the blue label
                // is shown while _color still records Red.
                case ButtonColor.Red  : this._text = (null != this.textForRed) ? this.textForRed : this.textForBlue;  this._color = color;  break;
                // Lock changes only the visible label, not _color, so the Text property still
                // returns the label for the last blue or red color.
                case ButtonColor.Lock : this._text = this.textForLock;  break;
            }

            this._text.gameObject.SetActive( true );
        }
    }
}

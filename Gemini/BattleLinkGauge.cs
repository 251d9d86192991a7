/*
 * Shows the link rate as a row of images. A displayed value, uiValue, moves toward the integer
 * Value at guageSpeed units per second. Each image's alpha is that value minus its index, and
 * images past the integer part get 0. For example, at 2.5, image 2 gets 0.5, image 3 gets 0, and
 * images 0 and 1 get values above 1. ResetValue sets both values at once with no animation.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    /// <summary>
    /// リンクゲージ
    /// </summary>
    public class BattleLinkGauge : MonoBehaviour
    {

	    [SerializeField]
	    private float guageSpeed = 8;

        /// <summary>
        /// ゲージに使われている画像
        /// </summary>
        [SerializeField] private Image[] contents;
        
        /// <summary>
        /// リンクレート
        /// </summary>
	    public int Value { get; set; }

        /// <summary>
        /// 画像配列の数を最大値テキストの表示値となる値を返す
        /// </summary>
	    public int MaxValue => contents.Length;

	    private float uiValue;

        /// <summary>
        /// リンクレートを表示するベースとなる箱
        /// </summary>
        public RectTransform rectTransform => transform as RectTransform;

        private void Start()
        {
            // On screens wider than the default aspect, the gauge is scaled by the shared
            // wide-screen factor.
            if(ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
            }
        }

        /// <summary>
        /// 引数の画像のポジション
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public Vector2 ContentPosition(int i) {
			return contents[i].rectTransform.position;
		}

        /// <summary>
        /// バトルの値を参照して、ゲージ最大値のリセット
        /// </summary>
        /// <param name="value"></param>
        public void ResetValue(int value) {
			Value = value;
			uiValue = value;
			UpdateGuage();
		}

        /// <summary>
        /// ゲージ本体にリンクレートに応じた数画像を差し込む
        /// </summary>
        public void UpdateGuage() {
			var v = uiValue;
			var intPart = Mathf.Floor(v);
			
			for (int i = 0; i < contents.Length; i++) {
				contents[i].color = new Color(1, 1, 1, i <= intPart ? v - i : 0);
			}
		}

        void Update() {
			if (uiValue == Value) {
				return;
			}

			var diff = Value - uiValue;
			var dv = guageSpeed * Time.deltaTime;
			// Steps toward Value by guageSpeed × deltaTime, and lands exactly on Value once the
			// remaining gap is no larger than one step.
			uiValue = dv < Mathf.Abs(diff) ? uiValue + Mathf.Sign(diff) * dv : Value;

			UpdateGuage();
		}
	}
}

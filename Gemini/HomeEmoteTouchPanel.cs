/*
 * Sends a left click on the character graphic to an eye, mouth, bust or other callback. It
 * projects the emote player's three markers through the main camera and compares their screen
 * distance to the click.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Gemini.Config;
namespace Gemini {
    /// <summary>
    /// 立ち絵の当たり判定クラス
    /// </summary>
    public class HomeEmoteTouchPanel : EmptyGraphic,
        IPointerClickHandler
    {
        // 目や口などのマーカーを持つのに使ってる
        public EmotePlayer player;

        // 目や口、身体などのTouch時に呼ばれる関数　AddListener
        public Action<Vector2> OnMouthClick;
        /// <summary>
        /// Each callback receives the click's screen position; an unset callback is skipped.
        /// </summary>
        public Action<Vector2> OnEyeClick;
        public Action<Vector2> OnBustClick;
        public Action<Vector2> OnOtherClick;


        // Touch時の目／口／バスト/のエリア範囲
        public float  eyeRange = 100;
        /// <summary>
        /// Ranges are in screen pixels, because distances are measured between screen points.
        /// </summary>
        public float  mouthRange = 100;
        public float  bustRange = 100;

        // pointerEventData.position より入力座標が取れる
        /// <summary>
        /// 目・顔・身体マーカーの情報を見るのに他の３つの範囲より触られた位置が一番近いものを取れるようにして
        ///  それに対して、Touch時のイベント関数AddListener(xxxx).Invoke(); で呼び出し
        /// </summary>
        /// <param name="pointerEventData"></param>
        public  void  OnPointerClick(PointerEventData pointerEventData)
        {
            // Nothing happens without a player or for non-left buttons.
            if( player==null
            ||( pointerEventData.button != PointerEventData.InputButton.Left ) )
                return;

            {
                var InputPosition = pointerEventData.position;

                // The markers are converted to screen space so they can be compared with the
                // pointer position.
                var WorldEye = Camera.main.WorldToScreenPoint (player.GetCharaMarker("eye"));
                    var WorldMouth  = Camera.main.WorldToScreenPoint(player.GetCharaMarker("mouth"));
                    var WorldBust   = Camera.main.WorldToScreenPoint(player.GetCharaMarker("bust"));

                    {
                    var EyeDistance  = Vector2.Distance(WorldEye,   InputPosition);
                    var MouthDistance= Vector2.Distance(WorldMouth, InputPosition);
                    var BustDistance = Vector2.Distance(WorldBust,  InputPosition);

                    // Eye needs to be in range and strictly closest; mouth only has to beat bust;
                    // bust only needs to be in range. Example: eye 80, mouth 60, bust 200 with
                    // ranges of 100 gives mouth.
                    if (EyeDistance < eyeRange &&
                        EyeDistance < MouthDistance &&
                        EyeDistance < BustDistance)
                    {
                        OnEyeClick?.Invoke(InputPosition);
                        return;
                    }
                    if (MouthDistance < mouthRange &&
                        MouthDistance < BustDistance)
                    {
                        OnMouthClick?.Invoke(InputPosition);
                        return;
                    }
                    if (BustDistance < bustRange)
                    {
                        OnBustClick?.Invoke(InputPosition);
                        return;
                    }

                    // Reached when no marker qualifies, including when all three are out of range.
                    OnOtherClick?.Invoke(InputPosition);
                }
            }
        }
    }
}

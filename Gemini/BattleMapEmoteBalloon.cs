/*
 * Shows an emote icon over a unit and animates its size. Show and Hide build scale sequences and
 * hand them to seq; these change balloonScale through ScaleTo. Every frame, Update turns
 * balloonScale into the sprite's real scale, adding a pulse. Clear drops seq, after which Show and
 * Hide do nothing.
 */
using static GeServerAgent.Model.Entity.ViewModel.BattleMap.BattleMapData;
using UnityEngine;
using System.Collections;
using UniRx;

namespace Gemini
{
    public class BattleMapEmoteBalloon : MonoBehaviour
    {
        [SerializeField] Sprite[] emoteIcons;
        [SerializeField] SpriteRenderer spriteRenderer;
        SequentialStream seq = new SequentialStream();

        float balloonScale;
        float balloonTime = 0;

        private void SetSprite(BattleMapUnitEmoteType emote)
        {
            var emoteNum = (int)emote;
            // An emote value outside the icon array clears the sprite rather than throwing.
            spriteRenderer.sprite = 0 <= emoteNum && emoteNum < emoteIcons.Length ? emoteIcons[emoteNum] : null;
        }
        public void Clear()
        {
            seq?.Stop();
            seq = null;
        }
        public void Update()
        {
            // A scale of zero or less hides the sprite and leaves the pulse timer unchanged.
            if (balloonScale <= 0)
            {
                spriteRenderer.transform.localScale = Vector3.zero;
                return;
            }

            balloonTime += TimeNode.Map.Delta;
            // The pulse multiplies the scale by a factor between 0.8 and 1.2; with balloonScale
            // 1.25, the sprite ranges from 1.0 to 1.5 in size.
            spriteRenderer.transform.localScale =
                balloonScale * (1f + 0.2f * Mathf.Cos(balloonTime * 4)) * Vector3.one;
        }

        public void SetEmote(BattleMapUnitEmoteType emote)
        {
            Hide();
            Show(emote);
        }


        public void Show(BattleMapUnitEmoteType emote)
        {
            // None produces no sequence, so SetEmote(None) only hides the current balloon.
            if (emote == BattleMapUnitEmoteType.None)
            {
                return;
            }

            seq?.Run(
                Observable
                    .ReturnUnit()
                    .Do(_ => SetSprite(emote))
                    .SelectMany(ScaleTo(1.25f, 0.2f))
                    .Delay(0.8f, TimeNode.Map)
            );
        }

        public void Hide()
        {
            seq?.Run(
                Observable
                    .ReturnUnit()
                    .SelectMany(ScaleTo(0f, 0.2f))
                    .Do(_ =>
                    {
                        balloonTime = 0;
                    })
            );
        }

        IEnumerator ScaleTo(float to, float time)
        {
            // 毎回フレーム前にバルーンの大きさをリセットすると画面が一瞬大きくなってしまうので
            // 最初のフレームは現在の状態に見えるように待ってくれる
            yield return null;

            // The start value is read after the wait, so a scale changed by a sequence that is
            // still running is taken as the starting point. The loop eases it with a quintic curve
            // and ends exactly on the target.
            var from = balloonScale;
            if (from == to)
            {
                yield break;
            }

            for (var t = 0f; t < time; t += TimeNode.Map.Delta)
            {
                balloonScale = Mathf.Lerp(from, to, CurveUtil.QuintEaseInOut(t / time));
                yield return null;
            }
            balloonScale = to;
        }
    }
}

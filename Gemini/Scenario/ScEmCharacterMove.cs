/*
 * Moves an E-mote character by a screen-space offset over a time in milliseconds, run as a UniRx
 * coroutine that OnExecute starts once. With moveType "move" the command advances as soon as the
 * coroutine begins, so later commands run during the move. With "leave" it advances only after the
 * move ends. Moves on the same slot take turns through the slot's IsMoveAnim flag: a new move
 * waits until the flag clears, sets it while it runs and clears it at the end.
 */
using System;
using System.Collections;
using UnityEngine;
using UniRx;
using Gemini.ScenarioEditor;
using Newtonsoft.Json;

namespace Gemini.Scenario
{
    public class ScEmCharacterMove : ScenarioCommand
    {
        private string moveType;
        [SerializeField, Tooltip("対象E-moteSlot番号(略:可)")] private int slot;
        [SerializeField, Tooltip("移動時間(略:可)")] private float moveTime;
        [SerializeField, Tooltip("X座標の移動方向(略：可)")] private float moveX;
        [SerializeField, Tooltip("Y座標の移動方向(略：可)")] private float moveY;

        private Vector2 move;
        IDisposable stream;

        public ScEmCharacterMove() { }
        public ScEmCharacterMove(string inMoveType, int inSlot, float inMoveTime, float moveValueX, float moveValueY)
        {
            this.moveType = inMoveType;
            this.slot = inSlot;
            this.moveTime = inMoveTime;
            this.moveX = moveValueX;
            this.moveY = moveValueY;
            // The offset is stored with Y negated: (100, 50) becomes (100, -50).
            this.move = new Vector2(this.moveX, -this.moveY);
        }

        public override void InitializeConstructor()
        {
            move = new Vector2(moveX, -moveY);
        }

        public override void OnExecute(ScenarioMainModel model, float delta)
        {
            // The ??= starts the coroutine only once; the completion callback disposes it and
            // clears the field.
            stream ??= Observable.FromCoroutine(_ => MoveAnimation(model)).Subscribe(_ => { }, () =>
            {
                if (stream != null)
                {
                    stream.Dispose();
                    stream = null;
                }
            });
        }

        public override void OnFinish(ScenarioMainModel model)
        {
            // For "leave", a move still running is disposed when the command finishes.
            if (moveType == "leave")
            {
                if (stream != null)
                {
                    stream.Dispose();
                    stream = null;
                }
            }
            ToNextState();
        }

        private IEnumerator MoveAnimation(ScenarioMainModel model)
        {
            if (moveType == "move")
            {
                ToNextState();
            }
            // Another move on this slot holds IsMoveAnim; skipping ends the wait early.
            while (model.ScenarioMainEmotePlayer.EmotePlayers[slot].IsMoveAnim && !model.IsSkip)
            {
                if (this == null || model == null) yield break;
                yield return null;
            }
            model.ScenarioMainEmotePlayer.EmotePlayers[slot].IsMoveAnim = true;
            // Milliseconds to seconds: 800 becomes 0.8.
            var moveSeconds = moveTime / 1000;
            var canvasRect = model.ScenarioCanvas.GetComponent<RectTransform>();
            // The offset plus the canvas position plus half the screen size is converted to a
            // world point through the UI camera. That point, added to the current local position,
            // becomes the target.
            var imagePos = new Vector2(
                canvasRect.transform.position.x + move.x + ScenarioUtil.ScreenWidthHalf,
                canvasRect.transform.position.y + move.y + ScenarioUtil.ScreenHeightHalf);
            Vector3 worldPos = Vector3.zero;
            RectTransformUtility.ScreenPointToWorldPointInRectangle(canvasRect, imagePos, model.UICamera, out worldPos);
            worldPos.z = 0;
            var modelPos = model.ScenarioMainEmotePlayer.EmotePlayer
                .Invoke(slot).transform.localPosition;
            var fromPos = modelPos;
            var toPos = worldPos + modelPos;
            // A time of zero or less skips the loop, so the character jumps straight to the target
            // below.
            if (moveSeconds > 0f)
            {
                for (float t = 0f; t < moveSeconds; t += TimeNode.Scenario.Delta)
                {
                    if (this == null || model == null) yield break;
                    modelPos = MoveCurve(fromPos, toPos, t / moveSeconds);
                    model.ScenarioMainEmotePlayer.EmotePlayer
                        .Invoke(slot).transform.localPosition = modelPos;
                    yield return null;
                    // A skip exits the loop, and the lines below place the character at the
                    // target.
                    if (model.IsSkip) break;
                }
            }
            model.ScenarioMainEmotePlayer.EmotePlayers[slot].IsMoveAnim = false;
            // Snaps to the exact target, since the loop's last t stays below moveSeconds.
            modelPos = MoveCurve(fromPos, toPos, 1);
            model.ScenarioMainEmotePlayer.EmotePlayer
                .Invoke(slot).transform.localPosition = modelPos;
            
            if (moveType == "leave")
            {
                ToNextState();
            }
        }

        private Vector3 MoveCurve(Vector3 fromPos, Vector3 toPos, float t)
        {
            return Vector3.Lerp(fromPos, toPos, t);
        }
    }
}

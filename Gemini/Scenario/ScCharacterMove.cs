/*
 * Moves the character in one slot by an offset over a time given in milliseconds. It uses the
 * E-mote mover or the standing-image mover depending on the slot's IsEmote flag. The command
 * advances right after starting the move, so the commands that follow run while the character is
 * still moving.
 */
using UnityEngine;
using UniRx;
using Gemini.ScenarioEditor;
using Newtonsoft.Json;

namespace Gemini.Scenario
{
    [ScenarioCommand(Category = "Character", DisplayName = "Character Move Setting", SimpleDescription = "キャラクターの移動設定(移動完了前に次のコマンド)")]
    public class ScCharacterMove : ScenarioCommand
    {
        [SerializeField, Tooltip("対象CharacterSlot(略：可)")] private int slot;
        [SerializeField, Tooltip("X座標の移動方向(略：可)")] private float moveX;
        [SerializeField, Tooltip("Y座標の移動方向(略：可)")] private float moveY;
        [SerializeField, Tooltip("移動時間:ミリ秒(略：可)")] private float moveTime;

        private Vector2 movePos;
        /// <summary>
        /// Move duration in seconds: a moveTime of 750 becomes 0.75.
        /// </summary>
        private float mainTime;

        public ScCharacterMove() { }
        public ScCharacterMove(int slot, float moveTime, float moveValueX, float moveValueY)
        {
            this.slot = slot;
            this.moveTime = moveTime;
            this.mainTime = moveTime / 1000;
            this.moveX = moveValueX;
            this.moveY = moveValueY;
            // The constructor negates Y, as InitializeConstructor below does, so both
            // paths move in the same vertical direction.
            this.movePos = new Vector2(moveValueX, -moveValueY);
        }

        public override void InitializeConstructor()
        {
            mainTime = moveTime / 1000;
            // Y is negated here as in the constructor.
            movePos = new Vector2(moveX, -moveY);
        }

        public override void OnStart(ScenarioMainModel model)
        {
            var character = model.CharacterSlotManager.GetSlotCharacter(slot);
            if (character.IsEmote)
            {
                CharacterMoveAnimationBase emoteMove = 
                    new EmoteCharacterMove(model);
                // The transform is null when the slot has no emote, and the mover receives it as
                // it is.
                emoteMove.MoveCharacter(character.Emote?.transform, mainTime, movePos);
            }
            else
            {
                CharacterMoveAnimationBase standMove = 
                    new StandCharacterMove(model);
                standMove.MoveCharacter(character.Stand?.rectTransform, mainTime, movePos);
            }
            ToNextState();             
        }
    }
}

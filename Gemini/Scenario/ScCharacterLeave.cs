/*
 * Moves the character in one slot, either an E-mote or a stand portrait, by a fixed offset over
 * moveTime. OnStart calls ToNextState once itself. The move animation calls it again through
 * OnCompleted when it ends, so the command waits on that callback.
 */
using UnityEngine;
using UniRx;
using Gemini.ScenarioEditor;
using Newtonsoft.Json;

namespace Gemini.Scenario
{
    /// <summary>
    /// Moves a character by moveX/moveY over moveTime milliseconds.
    /// </summary>
    [ScenarioCommand(Category = "Character", DisplayName = "Character Leave Setting", SimpleDescription = "キャラクターの移動設定(移動完了後に次のコマンド)")]
    public class ScCharacterLeave : ScenarioCommand
    {
        [SerializeField, Tooltip("対象CharacterSlot(略：可)")] private int slot;
        [SerializeField, Tooltip("X座標の移動方向(略：可)")] private float moveX;
        [SerializeField, Tooltip("Y座標の移動方向(略：可)")] private float moveY;
        [SerializeField, Tooltip("移動時間:ミリ秒(略：可)")] private float moveTime;

        private Vector2 movePos;
        /// <summary>
        /// Seconds, derived from moveTime; for example 1500 ms gives 1.5.
        /// </summary>
        private float mainTime;

        public ScCharacterLeave() { }
        public ScCharacterLeave(int slot, float moveTime, float moveX, float moveY)
        {
            this.slot = slot;
            this.moveX = moveX;
            this.moveY = moveY;
            // Y is negated so a positive moveY moves the character down.
            this.movePos = new Vector2(moveX, -moveY);
            this.moveTime = moveTime;
            this.mainTime = moveTime / 1000;
        }

        /// <summary>
        /// Recomputes movePos and mainTime from the serialized fields, since the parameterless
        /// constructor sets neither.
        /// </summary>
        public override void InitializeConstructor()
        {
            movePos = new Vector2(moveX, -moveY);
            mainTime = moveTime / 1000;
        }

        public override void OnStart(ScenarioMainModel model)
        {
            var character = model.CharacterSlotManager.GetSlotCharacter(slot);
            // IsEmote picks the target: the E-mote's transform or the stand's RectTransform,
            // passed as null if that object is missing.
            if (character.IsEmote)
            {
                CharacterMoveAnimationBase emoteMove = 
                    new EmoteCharacterMove(model) 
                    { OnCompleted = () => ToNextState() };
                emoteMove.MoveCharacter(character.Emote?.transform, mainTime, movePos);
            }
            else
            {
                CharacterMoveAnimationBase standMove = 
                    new StandCharacterMove(model)
                    { OnCompleted = () => ToNextState() };
                standMove.MoveCharacter(character.Stand?.rectTransform, mainTime, movePos);
            }
            // Goes on to Running only; the move's completion callback finishes the command.
            ToNextState();
        }

        /// <summary>
        /// Nothing runs per frame; after OnStart, only the move's OnCompleted callback advances the
        /// state.
        /// </summary>
        public override void OnExecute(ScenarioMainModel model, float delta)
        {
            // 何もしない
        }
    }
}

/*
 * Hides characters in one slot, in a comma-separated list of slots, or in every slot, by fading
 * each one's alpha to zero and then clearing the slot. OnStart starts the fades and adds each
 * fade's Skip call to a shared multicast delegate. OnExecute counts the fade time down and fires
 * those skip calls when the countdown expires or the model is skipping. OnFinish clears the same
 * targets in the slot manager, and when all characters were hidden it refreshes the manager
 * instead.
 */
using System;
using UnityEngine;
using UniRx;
using Gemini.Resource;
using Gemini.ScenarioEditor;
using Newtonsoft.Json;

namespace Gemini.Scenario
{
    [ScenarioCommand(Category = "Character", DisplayName = "Character Clear Setting", SimpleDescription = "キャラクターの非表示設定")]
    public class ScCharacterClear : ScenarioCommand
    {
        /// <summary>
        /// Milliseconds; any negative value, including the default -1, becomes a 0.2 second fade in
        /// InitializeConstructor.
        /// </summary>
        [SerializeField, Tooltip("キャラクターのフェードイン時間(ミリ秒)(略 : 可)")] private float fadeoutTime = -1;
        [SerializeField, Tooltip("対象CharacterSlot(略：可)")] private int slot;
        [SerializeField, Tooltip("カンマ区切り複数対象CharacterSlot(略：可)")] private string slots;
        [SerializeField, Tooltip("全てのCharacterの非表示(略：可)")] private bool isAllHideCharacters;

        /// <summary>
        /// The combined Skip calls of every fade started by HideCharacter; it is set to null after
        /// firing so the same calls are not fired twice.
        /// </summary>
        private Action onSkip;
        /// <summary>
        /// Fade length in seconds: a fadeoutTime of 300 gives 0.3.
        /// </summary>
        private float _fadeTime = -1;
        private float _fadeTimer;

        public ScCharacterClear() { }
        public ScCharacterClear(int slot, bool isAllHide)
        {
            this.slot = slot;
            this.isAllHideCharacters = isAllHide;
        }

        public override void InitializeConstructor()
        {
            _fadeTime = fadeoutTime < 0 ? 0.2f : fadeoutTime / 1000;
        }

        public override void OnStart(ScenarioMainModel model)
        {
            // The countdown is reset on every start, so OnExecute measures this run's fade.
            _fadeTimer = _fadeTime;
            if (isAllHideCharacters)
            {
                AllHideCharacters(model);
            }
            else if (slots == null || slots.Length == 0)
            {
                // Neither all-hide nor a slot list is set, so only the single slot field is used.
                var character = model.CharacterSlotManager.GetSlotCharacter(slot);
                HideCharacter(character, model);
            }
            else
            {
                slotsParseProcess((clear) => 
                {
                    var character = model.CharacterSlotManager.GetSlotCharacter(clear);
                    HideCharacter(character, model);
                });                    
            }

            ToNextState();
        }

        public override void OnExecute(ScenarioMainModel model, float delta)
        {
            // The countdown uses the scenario clock rather than the delta argument.
            _fadeTimer -= TimeNode.Scenario.Delta;
            if (_fadeTimer <= 0)
            {
                onSkip?.Invoke();
                onSkip = null;
                ToNextState();
            }
            else if (model.IsSkip)
            {
                // Skipping ends the fades early, but the state only advances once the countdown
                // reaches zero.
                onSkip?.Invoke();
                onSkip = null;
            }
        }

        private void AllHideCharacters(ScenarioMainModel model)
        {
            var characters = model.CharacterSlotManager.GetAllCharacters();
            foreach (var character in characters)
            {
                HideCharacter(character, model);
            }
        }

        public override void OnFinish(ScenarioMainModel model)
        {
            if (isAllHideCharacters)
            {
                model.CharacterSlotManager.Refresh();
            }
            else if (slots == null || slots.Length == 0)
            {
                var character = model.CharacterSlotManager.GetSlotCharacter(slot);
                character.Clear();
            }
            else
            {
                slotsParseProcess((clear) =>
                {
                    var character = model.CharacterSlotManager.GetSlotCharacter(clear);
                    character.Clear();
                });
            }
            base.OnFinish(model);
        }

        /// <summary>
        /// Appends to the multicast delegate, so every fade started in one OnStart is skipped
        /// together.
        /// </summary>
        private void Skip(Action act)
        {
            if (onSkip == null)
                onSkip = act;
            else onSkip += act;
        }

        private void HideCharacter(CharacterSlotManager.CharacterStandInfo character, ScenarioMainModel model)
        {
            // The file name is blanked before any fade, whether or not an emote or stand is
            // present.
            character.FileName = "";
            if (character.IsEmote)
            {
                var emote = character.Emote;
                if (emote != null)
                {
                    CharacterFadeAnimationBase emoteFadeAnim = 
                        new EmoteCharacterFadeAnimation(emote).SetMainModel(model);
                    Skip(() => emoteFadeAnim?.Skip());
                    var fromColor = emote.mainColor;
                    var toColor = fromColor;
                    toColor.a = 0;
                    emoteFadeAnim.PlayFadeAnimation(fromColor, toColor, _fadeTime, () =>
                    {
                        // The finished emote fade frees player entries by the command's own slot
                        // settings, not by an index read from the character.
                        if (slots == null || slots.Length == 0)
                        {
                            model.ScenarioMainEmotePlayer.EmotePlayers[slot] = null;
                        }
                        else
                        {
                            slotsParseProcess((clear) => 
                            {
                                model.ScenarioMainEmotePlayer.EmotePlayers[clear] = null;    
                            });
                        }
                        EmoteManager.Instance.DestroyEmotePlayer(emote);
                    });
                }
            }
            else
            {
                var stand = character.Stand;
                if (stand != null)
                {
                    CharacterFadeAnimationBase standFadeAnim = 
                        new StandCharacterFadeAnimation(stand).SetMainModel(model);
                    Skip(() => standFadeAnim?.Skip());
                    var fromColor = new MonoSepiaMaterial(stand.material).GetColor();
                    var toColor = fromColor;
                    toColor.a = 0;
                    standFadeAnim.PlayFadeAnimation(fromColor, toColor, _fadeTime, () =>
                    {
                        // A stand is deactivated rather than destroyed once it is fully
                        // transparent.
                        stand.gameObject.SetActive(false);
                    });
                }
            }
        }

        /// <summary>
        /// Splits slots on commas and passes on each entry that parses as an int. For "1, 3,x" it
        /// calls back with 1 and 3, because TryParse accepts surrounding spaces. The x and any
        /// empty entries are ignored.
        /// </summary>
        private void slotsParseProcess(Action<int> callback)
        {
            if (slots == null) return;
            string[] entries = slots.Split(',');
            foreach (string entry in entries)
            {
                int slotNumber;
                if (int.TryParse(entry, out slotNumber))
                {
                    callback.Invoke(slotNumber);
                }
            }
        }
    }
}

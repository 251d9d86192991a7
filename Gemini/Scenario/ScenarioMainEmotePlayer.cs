/*
 * Manages up to three scenario character emote players held in a slot-indexed array, plus the
 * voice playback that goes with them. Initialize must run first, because every slot-based method
 * reads players through the EmotePlayer delegate it creates. SetPSBFileForPlayer fades a slot's
 * current player out and swaps in a player from EmoteManager. It registers that player with the
 * model's slot manager, loads its data from a given or lazily loaded asset bundle, and then hands
 * the player to the caller. OnPlayVoice loads a voice clip asynchronously, plays it on a scenario
 * audio source and reports the playing state through a callback until the clip ends.
 */
using GeServerAgent.Model.Entity.ViewModel.Resource;
using UniRx;
using System;
using System.Collections;
using GeServerAgent.Model.Entity.ViewModel.Option;
using Gemini.Config;

namespace Gemini.Scenario
{
    /// <summary>
    /// シナリオ差分画像や音声を扱う処理を記述します。 
    /// </summary>
    public class ScenarioMainEmotePlayer : UnityEngine.MonoBehaviour
    {
        [UnityEngine.SerializeField]
        private UnityEngine.Transform emotePlayerRoot;

        /// <summary>
        /// VoiceRefresh stops this controller's fade coroutine and then clears the reference.
        /// </summary>
        private ScenarioBgvVolumeController _bgvVolumeController;

        public Func<int, global::EmotePlayer> EmotePlayer { get; private set; }
        /// <summary>
        /// Indexed by character slot 0 to 2, with null entries for empty slots; any other slot
        /// index throws when a method reads this array.
        /// </summary>
        private PlayerInfo[] emotePlayers = new PlayerInfo[3];
        public PlayerInfo[] EmotePlayers => emotePlayers;

        /// <summary>
        /// One-shot callback: SetPSBFiles invokes it with a lazily loaded bundle and then clears
        /// it, so it must be set again before each load that should report.
        /// </summary>
        public Action<UnityEngine.AssetBundle> CallBackEmoteData { get; set; }
        public ScenarioMainDialogPanel ScenarioMainDialogPanel { get; set; }

        /// <summary>
        /// ScenarioMainControllerが配置されているGameObjectのStart()で呼び出される。
        /// ScenarioMainEmotePlayerを使用する際は、必ず一度このメソッドを呼び出す必要があります。
        /// </summary>
        public void Initialize()
        {
            // Returns null for an empty slot instead of throwing; before Initialize runs, and
            // after OnResetData, the delegate itself is null.
            this.EmotePlayer = (characterSlot) => this.emotePlayers[characterSlot]?.Emote;
        }

        public void OnUnloadEmotePlayers()
        {
            // Only asks Unity to unload unreferenced assets; the players in the slots are not
            // touched.
            UnityEngine.Resources.UnloadUnusedAssets();
        }

        public void OnEmotePlayerAnimationPass(int characterSlot)
        {
            if (this.IsEnableEmoteOrScenarioEditor(characterSlot))
            {
                this.EmotePlayer(characterSlot)?.Pass();
            }
        }

        public bool IsEmoteTimelinePlaying(int characterSlot, string animationName)
        {
            // Short-circuits to false when the gate fails, so the timeline is queried only when
            // the gate passes.
            return this.IsEnableEmoteOrScenarioEditor(characterSlot) && this.EmotePlayer(characterSlot).IsTimelinePlaying(animationName);
        }

        public void OnEmoteAnimationName(int characterSlot, int emoteSlot, string animationName)
        {
            if (this.IsEnableEmoteOrScenarioEditor(characterSlot))
            {
                // emoteSlot 0 to 3 maps to diffTimelineSlot1 to 4, and any other value changes
                // nothing. Writing an empty string first means the second assignment always
                // changes the value, even when animationName equals the current one.
                switch (emoteSlot)
                {
                    case 0: this.EmotePlayer(characterSlot).diffTimelineSlot1 = ""; break;
                    case 1: this.EmotePlayer(characterSlot).diffTimelineSlot2 = ""; break;
                    case 2: this.EmotePlayer(characterSlot).diffTimelineSlot3 = ""; break;
                    case 3: this.EmotePlayer(characterSlot).diffTimelineSlot4 = ""; break;
                }
                switch (emoteSlot)
                {
                    case 0: this.EmotePlayer(characterSlot).diffTimelineSlot1 = animationName; break;
                    case 1: this.EmotePlayer(characterSlot).diffTimelineSlot2 = animationName; break;
                    case 2: this.EmotePlayer(characterSlot).diffTimelineSlot3 = animationName; break;
                    case 3: this.EmotePlayer(characterSlot).diffTimelineSlot4 = animationName; break;
                }
            }
        }
        public void OnEmoteAnimationSpeed(int slot, float speed)
        {
            if (this.IsEnableEmoteOrScenarioEditor(slot))
            {
                var target = this.EmotePlayer(slot);
                // The speed is written only when it differs from the current value.
                if (target == null || target.speed != speed)
                {
                    this.EmotePlayer(slot).speed = speed;
                }
            }
        }
        public void SetEmoteFaceName(int slot, string faceName)
        {
            //表情アニメーションの場合
            GeServerAgent.Utility.GeLogger.Warning(GeServerAgent.Model.Service.OptionService.Instance.OptionData.IsEnabledEmoteAnimation.ToString());
            // This method has no option gate: the option flag is logged at warning level on each
            // call, and the label is written only when a player exists and its current label
            // differs.
            if (this.EmotePlayer(slot) != null && this.EmotePlayer(slot).mainTimelineLabel != faceName)
            {
                this.EmotePlayer(slot).mainTimelineLabel = faceName;
            }
        }
        public void SetEmotionName(int slot, string emotionName)
        {
            try
            {
                var configType = typeof(Config.ScenarioCommandConfig);
                var property = configType.GetProperty(emotionName);
            }
            catch (Exception)
            {
                GeServerAgent.Utility.GeLogger.Warning("ScenarioCommand: [emotion] [" + emotionName + "] is not defined.");
            }
        }
        private void VoiceRefresh()
        {
            // Stops any BGV fade, then stops and detaches the lip-sync clip of every occupied
            // slot, then stops the voice manager's voice.
            _bgvVolumeController?.StopFadeVolumeCoroutine();
            _bgvVolumeController = null;
            // 音声のクリア処理
            foreach (var player in this.emotePlayers)
            {
                if (player == null)
                {
                    continue;
                }

                player.LipSynch.Stop();
                player.LipSynch.clip = null;
            }

            SingletonMonoBehaviour<Resource.Sound.VoiceManager>.Instance.StopVoice();
        }

        public void OnPlayVoice(string slotNumber, string voiceName, Action<bool> onPlayVoiceTime = null, bool useSlotNumber = true)
        {
            // A null voiceName or a name shorter than 10 characters is rejected here.
            if (voiceName == null || voiceName.Length < 10)
            {
                if (onPlayVoiceTime != null)
                {
                    onPlayVoiceTime(false);
                }
                return;
            }

            if (onPlayVoiceTime != null)
            {
                onPlayVoiceTime(true);
            }

            if (string.IsNullOrEmpty(voiceName))
            {
                if (onPlayVoiceTime != null)
                {
                    onPlayVoiceTime(false);
                }
                return;
            }

            // Line breaks are stripped so that a slot value carried with a trailing "\r\n", e.g.
            // "1\r\n", parses as 1.
            var slotNum = slotNumber.Replace("\n", "").Replace("\r", "");


            UnityEngine.AudioSource source = null;
            if (useSlotNumber)
            {
                int slot = -1;

                // An unparsable slot falls back to -1 for the lookup. With useSlotNumber false,
                // the cleaned string itself is the lookup key.
                if (!int.TryParse(slotNum, out slot))
                {
                    slot = -1;
                }

                source = ScenarioMainDialogPanel.ScenarioMainModel.ScenarioAudioSourceManager.FindAudioSource(slot);
            }
            else
            {
                source = ScenarioMainDialogPanel.ScenarioMainModel.ScenarioAudioSourceManager.FindAudioSource(slotNum);
            }

            // The load and play run in an async lambda pushed through Observable.ReturnUnit and
            // bound with AddTo to this component, so the subscription is disposed together with
            // it.
            Action<UniRx.Unit> act = async _ =>
            {
                var voiceClip = await SingletonMonoBehaviour<Resource.Sound.VoiceManager>.Instance.LoadVoice(Config.VoiceConfig.GetVoiceAssetUrl(voiceName, false));
                // Uses Unity's overloaded null check: if this component was destroyed while the
                // load was awaited, nothing is played and the callback is not called.
                if (this == null ||
                    this.gameObject == null)
                {
                    return;
                }

                if (voiceClip == null)
                {
                    if (onPlayVoiceTime != null)
                    {
                        onPlayVoiceTime(false);
                    }
                    return;
                }
                var option = GeServerAgent.Model.Service.OptionService.Instance.OptionData;
                var audioManager = SingletonMonoBehaviour<Resource.Sound.AudioManager>.Instance;
                var voiceManager = SingletonMonoBehaviour<Resource.Sound.VoiceManager>.Instance;
                // Both managers' volumes are refreshed from the current options before playing, so
                // the source picks up the latest voice volume.
                audioManager.SetVolume(option);
                voiceManager.SetVolume(option);
                var volume = voiceManager.VoiceVolume;
                source.volume = volume;

                source.clip = voiceClip;
                source.Play();
                // The coroutine is awaited as a yield instruction, so the lambda finishes only
                // when playback has finished.
                await this.PlayVoiceCoroutine(source, onPlayVoiceTime).ToYieldInstruction();
            };
            Observable.ReturnUnit().Subscribe(act).AddTo(this);
        }

        private IEnumerator PlayVoiceCoroutine(UnityEngine.AudioSource source, Action<bool> onPlayVoiceTime)
        {
            // Reports true once, then again each frame while the source plays. Once the source
            // stops or is destroyed, it reports false and stops the source.
            if (onPlayVoiceTime != null)
            {
                onPlayVoiceTime(true);
            }
            while (source != null && source.isPlaying)
            {
                if (source != null)
                {
                    if (onPlayVoiceTime != null)
                    {
                        onPlayVoiceTime(true);
                    }
                    yield return null;
                }
            }

            if (onPlayVoiceTime != null)
            {
                onPlayVoiceTime(false);
            }

            if (source != null)
            {
                source.Stop();
            }
        }

        public void SetEmotePlayerLocalPosition(int characterSlot, UnityEngine.Vector3 localPosition)
        {
            if (this.IsEnableEmoteOrScenarioEditor(characterSlot))
            {
                // PlayerInfo sits on the same GameObject as the emote player, so this moves the
                // character itself.
                this.emotePlayers[characterSlot].transform.localPosition = localPosition;
            }
        }

        /// <summary>
        /// キャラクターエモートの反転
        /// </summary>
        /// <param name="characterSlot"></param>
        /// <param name="isReverse"></param>
        public void OnReverseEmotePlayer(int characterSlot, bool isReverse)
        {
        }

        public void OnReset()
        {
            if (this.emotePlayers != null)
            {
                foreach (var player in this.emotePlayers)
                {
                    if (player != null)
                    {
                        // Hides each occupied player by zeroing the alpha of its main colour; the
                        // players stay loaded.
                        var color = player.Emote.mainColor;
                        color.a = 0f;
                        player.Emote.mainColor = color;
                    }
                }
            }
        }

        public void SetPSBFileForPlayer(int characterSlot, long unitId, int variationNo, Action<global::EmotePlayer> onCompleted, ScenarioMainModel model, UnityEngine.AssetBundle emoteData)
        {
            var emote = this.EmotePlayer(characterSlot);
            // With no player in the slot, the fade starts from white; either way it ends fully
            // transparent after 0.1 seconds.
            var presentColor = emote?.mainColor ?? ScenarioColorType.white.GetColor();
            var alphaColor = presentColor;
            alphaColor.a = 0f;
            var duration = 0.1f;
            new EmoteCharacterFadeAnimation(emote).SetMainModel(model).PlayFadeAnimation(presentColor, alphaColor, duration, () =>
            {
                // The slot is cleared before the old player is destroyed, so the array never
                // points at a destroyed player.
                this.emotePlayers[characterSlot] = null;
                SingletonMonoBehaviour<Resource.EmoteManager>.Instance.DestroyEmotePlayer(emote);

                // 必要なものを設定
                var emoteFromCache = SingletonMonoBehaviour<Resource.EmoteManager>.Instance.GetEmotePlayer(0, true);
                // The replacement renders into a render texture on the UIScenario layer under
                // emotePlayerRoot.
                emoteFromCache.mapToRenderTexture = true;

                emoteFromCache.gameObject.layer = UnityEngine.LayerMask.NameToLayer("UIScenario");
                emoteFromCache.transform.SetParent(this.emotePlayerRoot);

                PlayerInfo emoteAudio = emoteFromCache.GetComponent<PlayerInfo>();
                // Lip sync is bound to the scenario audio source with the same slot index, so it
                // follows the voice played on that slot.
                emoteAudio.SetLipSyncAudioSource(SingletonMonoBehaviour<Resource.Sound.VoiceManager>.Instance.GetScenarioAudioSource(characterSlot));

                this.emotePlayers[characterSlot] = emoteAudio;

                // Registered under a key that ScenarioConfig combines from the unit id and
                // variation number.
                model.CharacterSlotManager.Set(characterSlot, ScenarioConfig.CombineUnitIdVariationNo(unitId, variationNo), emoteFromCache);

                this.SetPSBFiles(emoteFromCache, unitId, variationNo, onCompleted, emoteData);
            });
        }
        private void SetPSBFiles(global::EmotePlayer inPlayer, long unitId, int variationNo, Action<global::EmotePlayer> onCompleted, UnityEngine.AssetBundle emoteData = null)
        {
            // A negative unit id or variation leaves the new player transparent and returns
            // without calling onCompleted.
            if (unitId < 0 || variationNo < 0)
            {
                var presentColor = inPlayer.mainColor;
                presentColor.a = 0f;
                inPlayer.mainColor = presentColor;
                return;
            }

            var assetName = EmoteResourceConfig.GetEmoteType2AssetName(unitId, variationNo, "mid");

            // The player stays transparent while its data loads.
            var color = inPlayer.mainColor;
            color.a = 0f;
            inPlayer.mainColor = color;

            if (emoteData != null)
            {
                this.LoadEmoteData(inPlayer, assetName, unitId, variationNo, emoteData, onCompleted);
            }
            else
            {
                var setting = UnitEmoteType2Setting.CreateUnitInstance(unitId, assetName);
                // Without a supplied bundle, the bundle is lazily loaded; it is passed to
                // CallBackEmoteData first, then loaded into the player.
                setting.LazyLoadTo((sender) =>
                {
                    this.CallBackEmoteData?.Invoke(sender);
                    this.CallBackEmoteData = null;
                    this.LoadEmoteData(inPlayer, assetName, unitId, variationNo, sender, onCompleted);
                });
            }
        }
        private void LoadEmoteData(global::EmotePlayer emotePlayer, string assetName, long unitId, int variationNo, UnityEngine.AssetBundle emoteData, Action<global::EmotePlayer> onCompleted)
        {
            // A null bundle skips loading and layout, but onCompleted still runs with the player.
            if (emoteData != null)
            {
                emotePlayer.LoadData(assetName, emoteData);

                emotePlayer.transformAlignment = global::EmotePlayer.TransformAlignment.BOTTOM;
                // Base scale is 5.5 on every axis before the per-unit percentage is applied.
                var modelScale = UnityEngine.Vector3.one * 5.5f;


                var modelHeight = emotePlayer.charaHeight;
                // キャラ調整系DB情報があったら入れ入れ
                var settings = GeServerAgent.ServerProvider.Model.Resource.GetUnitResourceViewSetting(unitId, variationNo);
                if (settings != null)
                {
                    var emotePos = UnityEngine.Vector3.zero;
                    // Offsets are divided by 100, so an EmoteResourceOffsetX of 250 gives x = 2.5.
                    // The result is also stored as PlayerInfo's base position.
                    emotePos.x = settings.EmoteResourceOffsetX / 100f;
                    emotePos.y = settings.EmoteResourceOffsetY / 100f;
                    emotePlayer.transform.localPosition = emotePos;
                    var playerInfo = emotePlayer.GetComponent<PlayerInfo>();
                    if (playerInfo != null)
                    {
                        playerInfo.UnitBaseLocalPosition = emotePos;
                    }

                    // A positive ScenarioEmoteScale is a percentage floored at 30: 20 becomes 30,
                    // giving 0.3 and 1.65 per axis, while 80 gives 0.8 and 4.4. Zero or below uses
                    // EmoteManager.PlayerDefaultScale. Without settings, position and scale are
                    // left as they were.
                    if (0 < settings.ScenarioEmoteScale)
                    {
                        float scale = settings.ScenarioEmoteScale;
                        if (scale <= 0f)
                        {
                            scale = 100f;
                        }
                        else if (scale <= 30f)
                        {
                            scale = 30f;    // 縮小率の下限は30%にしておく.
                        }

                        scale = scale / 100f;
                        emotePlayer.transform.localScale = new UnityEngine.Vector3(modelScale.x * scale, modelScale.y * scale, modelScale.z * scale);
                    }
                    else
                    {
                        emotePlayer.transform.localScale = Resource.EmoteManager.PlayerDefaultScale;
                    }
                }

                // Every loaded player starts on fixed default labels for the main timeline and
                // diff slot 4.
                emotePlayer.mainTimelineLabel = "平常";
                emotePlayer.diffTimelineSlot4 = "待機00";
            }

            if (onCompleted != null)
            {
                onCompleted(emotePlayer);
            }
        }

        public void OnResetData()
        {
            // Destroys every occupied player through EmoteManager; afterwards both the delegate
            // and the array are null.
            this.EmotePlayer = null;
            foreach (var player in this.emotePlayers)
            {
                if (player == null)
                {
                    continue;
                }
                SingletonMonoBehaviour<Resource.EmoteManager>.Instance.DestroyEmotePlayer(player.Emote);
            }
            this.emotePlayers = null;
        }

        private bool IsEnableEmoteOrScenarioEditor(int characterSlot)
        {
            // Returns true when options are unavailable or are not a PlayerOption. Otherwise it
            // returns true only when emote animation is enabled and the slot holds a player.
            var option = GeServerAgent.Model.Service.OptionService.Instance?.OptionData as PlayerOption;
            if (option == null || 
                option.IsEnabledEmoteAnimation && this.EmotePlayer(characterSlot) != null)
            {
                return true;
            }

            return false;
        }
    }
}

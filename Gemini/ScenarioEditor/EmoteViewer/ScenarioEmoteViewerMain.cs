/*
 * Drives a three-slot emote preview. After the scenario editor environment is initialized, it
 * creates three emote players placed side by side, seeds each input controller with a starting
 * unit and scale, and then wires the controllers' reactive values to the players. Unit or
 * variation changes load an asset bundle into the slot's player, scale or offset changes rescale
 * and reposition it, and clear unloads it. Index i of InputControllers, emotePlayers and
 * DefaultEmotePlayerPosition refers to the same slot, so the controller list needs at least three
 * entries.
 */
using System.Collections.Generic;
using UnityEngine;
using GeServerAgent;
using GeServerAgent.Model.Entity.ViewModel.Resource;
using Gemini.Bootstrap;
using Gemini.Config;
using Gemini.Resource;
using Gemini.Resource.Sound;
using Gemini.Scenario;
using System.Linq;
using System.Threading.Tasks;
using UniRx;

namespace Gemini.ScenarioEditor.EmoteViewer
{
    public class ScenarioEmoteViewerMain : MonoBehaviour
    {
        public GameObject EmoteRoot;
        public List<ScenarioEmoteViewerInputController> InputControllers;
        public ScenarioEmoteViewerBgController BgController;

        /// <summary>
        /// Start reads one entry per controller, so more than three controllers would index past
        /// this array.
        /// </summary>
        private static readonly long[] InitialUnitIds = {5004040100L, 0L, 0L};
        private static readonly int InitialVariation = 0;
        private static readonly float InitialScale = 100f;
        private static readonly float InitialOffsetX = 0f;
        private static readonly float InitialOffsetY = 0f;
        /// <summary>
        /// Base local positions for slots 0, 1 and 2: centre, then six units to the right, then six
        /// to the left.
        /// </summary>
        private static readonly Vector3[] DefaultEmotePlayerPosition = {Vector3.zero, new Vector3(6, 0, 0), new Vector3(-6, 0, 0)};

        private List<EmotePlayer> emotePlayers = new List<EmotePlayer>();

        public async void Start()
        {
            GameInitializer.Instance.InjectScenarioEditor();
            await GameInitializer.Instance.InitializedScenarioEditor();

            // Null makes Load fall back to whatever the background field already contains.
            BgController.Load(null);
            InitializeEmotePlayers();
            {
                int counter = 0;
                foreach (var controller in InputControllers)
                {
                    var UnitId = InitialUnitIds[counter++];

                    // Prefers the server's per-unit scenario scale and uses 100 when no view
                    // setting exists for this unit and variation.
                    var scale = ServerProvider.Model.Resource.GetUnitResourceViewSetting(UnitId, InitialVariation)?.ScenarioEmoteScale ?? InitialScale;
                    controller.Initialize(UnitId, InitialVariation, scale, InitialOffsetX, InitialOffsetY);
                }
            }
            // ReactiveProperty emits its current value to new subscribers, so binding after
            // seeding immediately triggers the first load and transform for each slot.
            Bind();
        }

        private void Bind()
        {
            for (int slotNo = 2; slotNo >= 0; slotNo--)
            {
                var controller = InputControllers[slotNo];
                var ep = emotePlayers[slotNo];

                controller.Scale.CombineLatest(
                    controller.OffsetX,
                    controller.OffsetY,
                    (scale, offsetX, offsetY) => (scale, offsetX, offsetY)
                ).Subscribe(
                    obs => SetEmoteTransform(ep, obs.Item1, obs.Item2, obs.Item3)
                );

                // A for loop has one slotNo variable for all iterations, so a lambda capturing it
                // would see -1 once the loop ends; the copy pins this iteration's slot. ep is
                // declared inside the loop and needs no copy.
                var currentSlotNo = slotNo; //slotNoは参照みたい
                controller.UnitId.CombineLatest(
                    controller.Variation,
                    (unitId, variationNo) => (unitId, variationNo)
                ).Subscribe(
                    obs => LoadEmoteResource(ep, obs.Item1, obs.Item2, currentSlotNo)
                );

                controller.OnClearSubject.Subscribe(_ =>
                {
                    ep.UnloadData();
                });
            }
        }

        private void InitializeEmotePlayers()
        {
            for (int slotNo = 0; slotNo < 3; slotNo++)
            {
                var emotePlayer = EmoteManager.Instance.GetEmotePlayer(0, true);
                emotePlayer.mapToRenderTexture = true;
                emotePlayer.gameObject.layer = LayerMask.NameToLayer("UIScenario");

                this.emotePlayers.Add(emotePlayer);
                InitializeEmotePlayer(emotePlayer, slotNo);
            }
        }

        private void InitializeEmotePlayer(EmotePlayer emotePlayer, int slotNo)
        {
            var parent = EmoteRoot.transform;
            if (emotePlayer.transform.parent != parent)
            {
                emotePlayer.transform.SetParent(parent, false);
            }
            var emotePlayerInfo = emotePlayer.GetComponent<PlayerInfo>();
            emotePlayerInfo.SetLipSyncAudioSource(VoiceManager.Instance.GetScenarioDefaultAudioSource());
            // UnitBaseLocalPosition is the anchor that SetEmoteTransform adds the user offsets to.
            emotePlayerInfo.UnitBaseLocalPosition = DefaultEmotePlayerPosition[slotNo];
            emotePlayer.transform.localPosition = emotePlayerInfo.UnitBaseLocalPosition;
        }

        private async Task LoadEmoteResource(EmotePlayer emotePlayer, long unitId, int variationNo, int slotNo)
        {
            var emotePlayerInfo = emotePlayer.GetComponent<PlayerInfo>();
            // Bundle and asset names derive from the unit id, and the "mid" asset of the chosen
            // variation is the one that gets loaded.
            var bundleName = EmoteResourceConfig.GetEmoteType2AssetBundleName(unitId);
            UnitEmoteType2Manager.Instance.SetSaveAssetBundleName(bundleName);
            var assetName = EmoteResourceConfig.GetEmoteType2AssetName(unitId, variationNo, "mid");
            var emoteSetting = UnitEmoteType2Setting.CreateUnitInstance(unitId, assetName);
            try
            {
                var taskCompletionSource = new TaskCompletionSource<bool>();
                // The callback receives the loaded bundle, and the task completes only after the
                // bundle is found to contain the expected asset and the data has been applied.
                emoteSetting.LazyLoadTo(sender =>
                {
                    if (sender == null) { return; }
                    if (emotePlayerInfo == null) { return; }
                    //指定アセットを含むAssetがあるか・・
                    if (!sender.GetAllAssetNames().Any(name => name.Contains(assetName))) { return; }

                    emotePlayerInfo.Emote.LoadData(assetName, sender);
                    emotePlayerInfo.Emote.diffTimelineSlot3 = EmoteAnimationConfig.GetHomeEmoteAnimationNameSlot3();
                    emotePlayer.mainTimelineLabel = "平常";
                    emotePlayer.diffTimelineSlot4 = "待機00";
                    var emotePlayerViewSetting = GeServerAgent.ServerProvider.Model.Resource.GetUnitResourceViewSetting(unitId, variationNo);
                    if (emotePlayerViewSetting != null)
                    {
                        // Server offsets are in hundredths of a unit, like the input fields. For
                        // example, OffsetX 50 in slot 1 gives a base of (6.5, 0, 0).
                        emotePlayerInfo.UnitBaseLocalPosition = new Vector3(
                            emotePlayerViewSetting.EmoteResourceOffsetX / 100f,
                            emotePlayerViewSetting.EmoteResourceOffsetY / 100f,
                            0f
                        ) + DefaultEmotePlayerPosition[slotNo];
                        // A changed Scale value fires the Scale subscription, which reapplies the
                        // position from this new base.
                        InputControllers[slotNo].Initialize(emotePlayerViewSetting?.ScenarioEmoteScale ?? InitialScale);
                    }
                    else
                    {
                        emotePlayerInfo.UnitBaseLocalPosition = DefaultEmotePlayerPosition[slotNo];
                        var iconResource = GeServerAgent.ServerProvider.Model.Unit.FindIconResouce(unitId);
                        Debug.LogWarning($"ユニット[{unitId}:{iconResource?.UnitName ?? "null"}] に対応するunit_resource_view_settingsが登録されていないため、正確な初期位置が取得できませんでした");
                    }

                    Debug.Log("ロード成功！ " + assetName);
                    taskCompletionSource.SetResult(true);
                });
                await taskCompletionSource.Task;
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Scale is a percentage of a 5.5 base size, and offsets are hundredths of a unit added to
        /// UnitBaseLocalPosition.
        /// </summary>
        private void SetEmoteTransform(EmotePlayer emotePlayer, float scale, float offsetX, float offsetY)
        {
            // A non-positive scale, including the 0 from an unparsable field, means 100%, and
            // anything above 0 up to 30 is raised to 30. For example, 50 gives 0.5 and a
            // localScale of 2.75, 10 gives 1.65, and 0 gives 5.5.
            if (scale <= 0)
            {
                scale = 100;
            }
            else if (scale <= 30)
            {
                scale = 30;
            }

            scale /= 100f;

            var basicEmoteScale = Vector3.one * 5.5f;
            emotePlayer.transform.localScale = new Vector3(
                basicEmoteScale.x * scale,
                basicEmoteScale.y * scale,
                basicEmoteScale.z * scale
            );
            var playerInfo = emotePlayer.GetComponent<PlayerInfo>();
            // An offset of 150 moves the player 1.5 units from its base.
            emotePlayer.transform.localPosition = playerInfo.UnitBaseLocalPosition + new Vector3(
                offsetX / 100f,
                offsetY / 100f,
                0f
            );
        }
    }
}

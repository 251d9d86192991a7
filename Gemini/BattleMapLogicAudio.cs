/*
 * Chooses the map's music and voice by map state. During the preloader it builds the map BGM from
 * the stage's resource id and preloads it together with the goal jingle and the result BGM. When a
 * scenario ends, it plays the result BGM and the goal jingle in Goal or Clear, and otherwise the
 * map BGM. The map BGM is replayed when a battle event ends, and entering Ready creates a
 * map-select voice for a random unit group's leader.
 */
using System.Linq;
using GeServerAgent.Model.Entity.Define;
using UniRx;
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// マップのBGMとボイスを処理する
    /// </summary>
    public class BattleMapLogicAudio : DefaultBinder
    {
        [SerializeField] private BgmSetting battleEventJingle; // バトルに入るイベント発生
        [SerializeField] private BgmSetting goalEventJingle; // ゴールイベント発生
        [SerializeField] private BgmSetting stageResultBgm; // ステージリザルト(凱旋)

        public override void Bind(SceneModel model)
        {
            var map = model.FindModel<BattleMapModel>();
            var preloader = model.FindModel<BattleMapPreloader>();

            // Captured by the closures below; it stays null until the preloader runs, which the
            // null-conditional Play calls tolerate.
            BgmSetting bgm = null;

            preloader.PushPreloader(async () =>
            {
                bgm = BgmSetting.CreateInstance(map.Stage.CurrentMap.MapBgmResourceId);
                await bgm.Preload();
                await goalEventJingle.Preload();
                await stageResultBgm.Preload();
            });

            map.OnEndScenario
                .Subscribe(_ =>
                {
                    // A scenario ending in Goal or Clear is the clear scenario, so the result
                    // music replaces the map BGM.
                    if (map.State == BattleMapState.Goal || map.State == BattleMapState.Clear)
                    {
                        stageResultBgm?.Play();
                        goalEventJingle?.Play();
                    }
                    else
                    {
                        bgm?.Play();
                    }
                })
                .AddTo(Disposables);

            map.OnState
                .Where(s => s == BattleMapState.EndEvent && map.CurrentEvent?.EventType == BattleMapEventType.Battle)
                .Subscribe((s) => bgm?.Play())
                .AddTo(Disposables);

            map.OnState
                .Where(f => f == BattleMapState.Ready)
                .Subscribe(w =>
                {
                    var allUnitGroup = map.UnitGroups;
                    // The int overload of Random.Range excludes the maximum, so index ranges over
                    // 0..Count-1.
                    var index = UnityEngine.Random.Range(0, allUnitGroup.Count);

                    VoiceSetting.CreateInstance(allUnitGroup[index].Leader.UnitId.ToString(),
                        VoiceType.MapSelectLeader_01_67
                    );
                })
                .AddTo(Disposables);
        }
    }
}

/*
 * Preloads the battle BGM and three jingles, then subscribes to scene and battle streams so sound
 * follows the battle's progress. When loading finishes for the battle scene, a coroutine plays the
 * boss jingle (boss battles only), waits for it to end and starts looping BGM; outside tutorials a
 * start voice follows. During tutorials the start voice comes from loading-screen hides instead,
 * until the win handler sets the shared isTutorialBattleEnd flag. Win and lose states play
 * jingles, and each unit swap attaches per-unit voice playback. Every subscription is added to
 * Disposables.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;
using Gemini.Resource.Sound;
using UnityEngine;
using UniRx;

namespace Gemini
{
  //========================================================================
  /// \brief バトルの音制御系

  //========================================================================
  public class BattleLogicAudio : DefaultBinder, IScenePreloader
  {
    //--------------------------------------------------
    // Editor用インスペクタ変数
    //--------------------------------------------------
    [SerializeField] private BgmSetting bossJingle;
    [SerializeField] private BgmSetting winJingle;
    [SerializeField] private BgmSetting loseJingle;

    //----------------------------------------------------------------------
    /// \brief 初期化

    //----------------------------------------------------------------------
    public override void Bind(SceneModel model)
    {
    }

    //----------------------------------------------------------------------
    /// \brief ロード処理

    //----------------------------------------------------------------------
    public async Task Preload(SceneModel model)
    {
      var battle = model.FindModel<BattleModel>();

      // BGMのリソース先読み
      var bgm = BgmSetting.CreateInstance(battle.Context.BgmResourceId);
      // Preloading is awaited before any subscription is registered, so the handlers below always
      // find resources already requested.
      await bgm.Preload();

      // ジングルのリソース先読み
      await bossJingle.Preload();
      await winJingle.Preload();
      await loseJingle.Preload();

      // Wrapped as a delegate so the tutorial state is read each time an event arrives, not once
      // at preload.
      var isTutorialActive = new System.Func<bool>(() => TutorialInfo.Instance.IsTutorialActive());

      // 敵襲来表示が消えた直後にバトル突入音再生
      model.Loader.OnLoadCompleted
        .Where(f => f == SceneFlag.Battle)
        .SelectMany(_ => PlayBattleBgm(bgm, battle.IsBossBattle ? bossJingle : null))
        .Where(_ => !isTutorialActive())
        .Subscribe(_ => PlayBattleStartVoice(battle))
        .AddTo(Disposables);

      // Captured by both the win handler and the tutorial stream below; once set, tutorial start
      // voices stop for this scene.
      var isTutorialBattleEnd = false;
      // Skip counts only events that pass the filter, so the first two hides during an active
      // tutorial are ignored and the third and later ones play a start voice.
      model.View.OnHideLoadingScreen
        .Where(_ => (isTutorialActive() && !isTutorialBattleEnd))
        .Skip(2)
        .Subscribe(_ => PlayBattleStartVoice(battle))
        .AddTo(Disposables);

      // 勝利時
      battle.OnState
        .Where(s => s == BattleLogicState.Win)
        .Subscribe(_ =>
        {
          isTutorialBattleEnd = true;
          winJingle?.Play(false, false);  // ジングル再生
          PlayBattleWinVoice(battle);
        })
        .AddTo(Disposables);

      // 敗北時
      battle.OnState
        .Where(s => s == BattleLogicState.Lose && battle.IsLastUnitGroup)
        .Subscribe(_ =>
        {
          // The lose jingle plays only when the battle reports its last unit group, so earlier
          // group losses stay silent.
          loseJingle?.Play(false, false);  // ジングル再生
        })
        .AddTo(Disposables);

      // バトルキャラクターの交換時
      battle.OnChangeBattleUnits
        .Subscribe(_ =>
        {
          // Every swap subscribes again for each unit that has resources; the returned handles go
          // to both Disposables and the battle's dispose list.
          foreach (var unit in battle.Units.Where(u => u.Resource.HasUnitResource))
          {
            // Per-unit list shared by that unit's voice callbacks, so a new voice stops the unit's
            // earlier ones.
            var ctrls = new List<ISoundController>();
            var disposable = unit.OnPlayVoice.Subscribe(
              async (voiceType) =>
              {
                // ここで音声リソースをロードする
                var resourceId = unit.Entity.ResourceUnitId.Value.Value.ToString();
                var clip = await VoiceSetting.CreateInstance(resourceId, voiceType).Preload();
                // A missing clip returns before stopping anything, so the current voice keeps
                // playing.
                if (clip == null) { return; }

                foreach (var ctrl in ctrls)
                {
                  ctrl.Stop();
                }
                // Stopped controllers are pruned here, keeping the list from growing with every
                // voice.
                ctrls.RemoveAll(x => !x.IsPlaying);

              var newCtrl = VoiceManager.Instance.MakeVoiceController(clip);
              newCtrl.Play();
                newCtrl.Stoppable = true;
                ctrls.Add(newCtrl);
              }
          ).AddTo(Disposables);
              battle.unitVoiceDisposeList.Add(disposable);
          }
          })
        .AddTo(Disposables);
    }

    //----------------------------------------------------------------------
    /// \brief バトルBGMとジングル再生

    //----------------------------------------------------------------------
    private IEnumerator PlayBattleBgm(BgmSetting bgm, BgmSetting jingle)
    {
      if (jingle != null && !TutorialService.Instance.IsTutorialActive()) // ★チュートリアル演出で被り対策
      {
        jingle.Play(false, false);  // ジングル再生
        // Waits while the audio manager reports any BGM playing, which is the jingle just started,
        // before switching to looping BGM.
        yield return new WaitWhile(() => AudioManager.Instance.IsPlayingBgm); // ジングル終了待ち
      }

      // バトルBGM
        bgm?.Play(true, false);
      // Completing the coroutine lets the load-complete chain continue to the start voice.
      yield return null;
    }

    //----------------------------------------------------------------------
    /// \brief バトル開始時ボイス再生

    //----------------------------------------------------------------------
    private void PlayBattleStartVoice(BattleModel battle)
    {
      var actionUnit = RandomUtil.Pick(battle.Characters.Where(u => u.IsAlive)); // ランダムで選択
      // Boss battles always use the boss line; otherwise one of two start lines is chosen at
      // random.
      var voiceType = battle.IsBossBattle ?
        VoiceType.BattleStartBoss :
        (RandomUtil.Bool() ?
          VoiceType.BattleStart1 :
          VoiceType.BattleStart2);

      actionUnit.PlayVoice(voiceType);
    }

    //----------------------------------------------------------------------
    /// \brief バトル勝利時ボイス再生

    //----------------------------------------------------------------------
    private void PlayBattleWinVoice(BattleModel battle)
    {
      var actionUnit = battle.LastActionUnit;
      // Falls back to a random living character when there was no last actor or it has died.
      if (actionUnit == null || actionUnit.IsDead)
      { // 最終行動者がいない場合や死者の場合は、生存キャラクターから選んで喋る
        actionUnit = RandomUtil.Pick(battle.Characters.Where(u => u.IsAlive));
      }

      actionUnit.PlayVoice(VoiceType.Victory);
    }


    //----------------------------------------------------------------------
    /// \brief バトル終了時にサウンド削除

    //----------------------------------------------------------------------
    public void Dispose()
    {
    }
  }
}

/*
 * Drives the world-space view of a picture-book unit. Bind subscribes to the
 * PictureBookAnimationModel's events and routes them to background swaps, unit or emote loading,
 * unloading and action playback. For Spine units, LoadUnit creates the skeletons and their
 * bone-following shadows. StopAction puts the units back in place and starts the wait action, and
 * PlayAction builds one or two CommonActionPlayer instances whose coroutines form the active
 * stream, wrapped in a background blackout for index 3. For emote animations, an EmotePlayer's
 * main timeline label is switched per action index. The units, origins, players and shadows fields
 * are filled by LoadUnit, read by the playback methods and cleared by Unload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GeServerAgent.Model.Entity.Define;
using static Gemini.ParagraphLayout;
using Spine.Unity.Gemini;
using UnityEngine;
using UnityEngine.Rendering;
using UniRx;
using println = GeServerAgent.Utility.GeLogger;
using GeServerAgent.Model.Entity.ViewModel.Resource;
using Gemini.Resource;
using Gemini.Resource.Sound;
using GeServerAgent.Model.Service;
using Spine.Unity;
using Object = UnityEngine.Object;

namespace Gemini
{
  public class PictureBookAnimationWorldLayer : DefaultBinder
  {
    /// <summary>
    /// Cancel flag for the latest background swap; disposing it makes an in-flight fade or load
    /// skip its remaining steps.
    /// </summary>
    private IDisposable bgDisposable = null;

    [SerializeField]
    private SpriteRenderer background;

    /// <summary>
    /// Filled from pic.UnitPrefabs in order, so index i lines up with UnitPrefabs[i], origins[i],
    /// shadows[i] and shadowSprites[i].
    /// </summary>
    List<SkeletonAnimation> units;
    /// <summary>
    /// Home positions written by ResetCharacterPosition and handed to every CommonActionPlayer.
    /// </summary>
    Vector3[] origins;

    [SerializeField]
    private GameObject target;
    /// <summary>
    /// Offset from the target transform to its sprite bounds center, computed once at the end of
    /// Bind.
    /// </summary>
    private Vector3 targetCenter;
    [SerializeField]
    private Transform unitOrigin;
    [SerializeField]
    private BoneFollowerEx boneShadowPrefab;
    private GameObject[] shadows;
    private SpriteRenderer[] shadowSprites;
    /// <summary>
    /// Subscription to the running action sequence; disposing it aborts playback.
    /// </summary>
    IDisposable stream;
    /// <summary>
    /// Sized to 2 for two-for-one units, else 1; StopAction nulls the slots, so a non-null entry
    /// means an action player is assigned.
    /// </summary>
    CommonActionPlayer[] players;
    /// <summary>
    /// Player for pic.WaitAction, restarted by StopAction between actions.
    /// </summary>
    CommonActionPlayer waitPlayer;

    [SerializeField]
    Transform emotePlayerParent;
    EmotePlayer emotePlayer;

    [SerializeField]
    BattleField field;

    CancellationTokenSource voiceLoadingTokenSource = null;
    /// <summary>
    /// Set when a Spine action starts and cleared when its stream completes; combined with
    /// IsPlayers to drop play requests mid-action.
    /// </summary>
    private bool isSpineAnimPlaying;

    #region MonoBehaviour Implementations

    /// <summary>
    /// シャドウスプライト取得
    /// </summary>
    SpriteRenderer ShadowSprite(int index)
    {
      // ElementAtOrDefault yields null for an out-of-range index, so callers null-check instead of
      // bounds-checking.
      return shadowSprites.ElementAtOrDefault(index);
    }

    public bool IsPlayers(PictureBookAnimationModel pic)
    {
      // Because of short-circuiting, slot 1 is consulted only when slot 0 is empty and the unit is
      // two-for-one.
      return players != null &&
        (players[0] != null || (pic.Unit.IsTwoForOne && players[1] != null));
    }

    #endregion

    #region Implementations for DefaultBinder

    SceneModel sceneModel;
    public override void Bind(SceneModel model)
    {
      sceneModel = model;

      // Hidden until OnShowAnimationLayer fires; Unload hides it again.
      gameObject.SetActive(false);

      var pic = model.FindModel<PictureBookAnimationModel>();
      // Captured on show and restored on unload; both closures share this local.
      var prevCameraSize = 0f;

      pic.OnShowAnimationLayer.Subscribe(_ =>
      {
        gameObject.SetActive(true);
        // Background and target start fully transparent; the background fades in on
        // OnSetBackground and the target in LoadUnit.
        background.color = new Color(1, 1, 1, 0);
        target.GetComponent<SpriteRenderer>().color = new Color(1,1,1,0);
        prevCameraSize = model.Camera.Main.orthographicSize;
        model.Camera.Reset();
        // Fixed camera pose looking at the world origin; ResetCharacterPosition later orients
        // units from Camera.main's rotation.
        model.Camera.Main.transform.position =
          new Vector3(0, 35.35534f, -35.35534f);
        model.Camera.Main.transform.LookAt(Vector3.zero, Vector3.up);
      }).AddTo(Disposables);

      pic.OnSetBackground.Subscribe(i =>
      {
        // Each request disposes the previous flag, and the async chain checks its own flag after
        // every await, so with rapid requests only the latest assigns a sprite.
        bgDisposable?.Dispose();
        var cancel = new BooleanDisposable();
        bgDisposable = cancel;
        Observable.ReturnUnit()
          .Subscribe(async _ =>
        {
          // Sequence: fade out over 0.25s, load the sprite, then fade back in over 0.25s, all on
          // UI time.
          await background.FadeTo(0, .25f, TimeNode.UI);
          if (cancel.IsDisposed) return;
          var sprite = await pic.GetBackground(i).Load(true);
          if (cancel.IsDisposed) return;
          background.sprite = sprite;
          await background.FadeTo(1, .25f, TimeNode.UI);
        });
      }).AddTo(Disposables);

      pic.OnLoadUnit.Subscribe(_ =>
      {
        // Checked independently, so a model flagged as both would load a Spine unit and an emote.
        if (pic.IsSpineAnimation)
        {
          LoadUnit(model, pic);
        }
        if (pic.IsEmoteAnimation)
        {
          LoadEmote(model, pic);
        }
      }).AddTo(Disposables);

      pic.OnUnload.Subscribe(_ =>
      {
        Unload(pic);
        model.Camera.Reset(prevCameraSize);
      }).AddTo(Disposables);

      // 再生
      pic.OnPlayAction.Where(_ => pic.IsEmoteAnimation)
        .Subscribe(i =>
          PlayEmoteMotion(i)).AddTo(Disposables);
      pic.OnStopAction.Where(_ => pic.IsEmoteAnimation)
        .Subscribe(_ => StopEmoteMotion()).AddTo(Disposables);
      pic.OnPlayAction.Where(_ => pic.IsSpineAnimation).
        Subscribe(i =>
        {
          // A new play is ignored while the flag is set and a player is assigned; if StopAction
          // already cleared the players, the request goes through.
          if (isSpineAnimPlaying && IsPlayers(pic))
            return;

          isSpineAnimPlaying = true;

          // Tears down the previous stream and players and resets positions before the voice and
          // new stream start.
          StopAction(model, pic);
          PlayActionVoice(pic, i);
          // Index 3 passes blackout, which wraps the action in a fade to black and back.
          stream = Observable.ReturnUnit()
            .SelectMany(PlayAction(model, pic, pic.GetAction(i), pic.Unit.BattleAttribute, i == 3))
            .Subscribe(_ =>
            {
              // On completion, return to the wait state through StopAction.
              isSpineAnimPlaying = false;
              StopAction(model, pic);
            });
        }).AddTo(Disposables);
      pic.OnStopAction.Where(_ => pic.IsSpineAnimation)
        .Subscribe(_ =>
        {
          // A stop only takes effect when no action player is assigned.
          if (IsPlayers(pic))
            return;

          StopAction(model, pic);
        }).AddTo(Disposables);

      targetCenter = target.GetComponent<SpriteRenderer>().bounds.center - target.transform.position;
    }


    public void Unload(PictureBookAnimationModel pic)
    {
      // The stream is disposed before its players so playback ends before the players are
      // released.
      bgDisposable?.Dispose();
      bgDisposable = null;
      stream?.Dispose();
      if (players != null)
      {
        players[0]?.Dispose();
        if (pic.Unit.IsTwoForOne)
          players[1]?.Dispose();
      }
      waitPlayer?.Dispose();
      stream = null;
      players = null;
      waitPlayer = null;
      // Unit objects are destroyed; origins and shadowSprites keep their old arrays.
      if (units != null)
      {
        foreach (var unit in units)
        {
          if (unit != null && unit.gameObject != null)
            Destroy(unit.gameObject);
        }
        units = null;
      }
      if (shadows != null)
      {
        foreach (var shadow in shadows)
        {
          if (shadow != null)
            Destroy(shadow);
        }
      }
      shadows = null;
      if (emotePlayer != null && emotePlayer.gameObject != null)
      {
        Destroy(emotePlayer.gameObject);
        emotePlayer = null;
      }

      gameObject.SetActive(false);
    }

    public void LoadUnit(SceneModel model, PictureBookAnimationModel pic)
    {
      try
      {
        // Previous skeletons are destroyed first; with no prefabs the method returns after that.
        if (units != null)
        {
          foreach (var unit in units)
          {
            if (unit != null && unit.gameObject != null)
              Destroy(unit.gameObject);
          }
        }
        if (pic.UnitPrefabs == null)
          return;

        units = new List<SkeletonAnimation>();

        foreach (var prefab in pic.UnitPrefabs)
        {
          // Each skeleton runs on the root timer, joins the Character group and starts transparent
          // so the fade below can reveal it.
          var unit = Instantiate(prefab, transform).GetComponent<SkeletonAnimation>();
          unit.AttachTimer(TimeNode.Root);
          units.Add(unit);
          var renderer = unit.GetComponent<MeshRenderer>();
          sceneModel.World.SetGroup(unit.transform, SceneWorld.Group.Character);
          renderer.sortingOrder = 0;
          unit.skeleton.SetColor(new Color(1,1,1,0));
        }

        // Sized before StopAction, which fills it through ResetCharacterPosition.
        origins = new Vector3[units.Count];

        StopAction(model, pic);

        // シャドウ作成
        if (shadows != null)
        {
          foreach (var shadow in shadows)
          {
            Destroy(shadow);
          }
        }

        // Two characters for two-for-one units, which needs units to hold at least that many
        // entries.
        var charaNum = (pic.Unit.IsTwoForOne) ? 2 : 1;
        players = new CommonActionPlayer[charaNum];
        shadows = new GameObject[charaNum];
        shadowSprites = new SpriteRenderer[charaNum];
        for (int i = 0; i < charaNum; i++)
        {
          // Copy of i so each constraint closure keeps its own index.
          var r = i;
          var shadow = Instantiate(boneShadowPrefab, units[i].transform.parent);
          shadow.skeletonRenderer = units[i];
          shadow.boneName = UnitNodeUtility.GetShadowBoneName(units[i]);
          // Pins the shadow to y = 0 and to the unit's z plus 0.01, keeping the bone's x.
          shadow.constraint = t =>
          {
            t.position = new Vector3(t.position.x, 0, units[r].transform.position.z + .01f);
          };
          // An immediate LateUpdate places the shadow before the first rendered frame.
          shadow.Initialize();
          shadow.LateUpdate();
          shadows[i] = shadow.gameObject;
          shadowSprites[i] = shadow.transform.GetComponentInChildren<SpriteRenderer>();
        }

        var targetRenderer = target.GetComponent<SpriteRenderer>();
        var shadowRenderer = target.GetComponentInChildren<SpriteRenderer>();
        // Linear curve over 0.5s of UI time: alpha goes 0 to 1 for the target, its child renderer
        // and every unit.
        Observable.FromCoroutine(() =>
        {
          var curve = new CurveUtil.Curve<float>(t => t);
          return CoroutineUtil.Move<float>(t =>
            {
              targetRenderer.color = new Color(1, 1, 1, t);
              shadowRenderer.color = new Color(1, 1, 1, t);
              foreach (var unit in units)
              {
                if (unit != null)
                {
                  unit.skeleton.SetColor(new Color(1, 1, 1, t));
                }
              }
            }, curve, .5f, () => TimeNode.UI.Delta);
        }).Subscribe();
      }
      catch (Exception e)
      {
        // Errors are logged here rather than passed on to the subscriber.
        println.Error(e);
      }
    }

    public void LoadEmote(SceneModel model, PictureBookAnimationModel pic)
    {
      // Built under emotePlayerParent on the UI layer and rendered into a 2048x2048 render
      // texture.
      var go = new GameObject("EmotePlayer");
      go.transform.SetParent(emotePlayerParent);
      go.layer = LayerMask.NameToLayer("UI");

      emotePlayer = go.AddComponent<EmotePlayer>();
      emotePlayer.LoadData(pic.EmoteAssetName, pic.EmoteAssetBundle);
      emotePlayer.transformAlignment = EmotePlayer.TransformAlignment.BOTTOM;
      emotePlayer.mapToRenderTexture = true;
      emotePlayer.renderTextureMargin = 1.0f;
      emotePlayer.texWidth = 2048;
      emotePlayer.texHeight = 2048;

      // Viewport x 0.5 and y -0.05 places the parent centered and just below the UI camera's
      // bottom edge, at a depth equal to the camera position's magnitude; the parent is also given
      // the camera's rotation.
      emotePlayerParent.transform.position = model.Camera.Ui.ViewportToWorldPoint(new Vector3(0.5f, -0.05f, model.Camera.Ui.transform.position.magnitude));
      emotePlayerParent.transform.rotation = model.Camera.Ui.transform.rotation;

      var unitViewSetting = ResourceService.Instance.GetUnitResourceViewSetting(pic.Unit.UnitId, pic.Unit.VariationNumber);
      // Offsets and scale from the view setting are multiplied by 0.01; e.g. an X offset of 150
      // becomes 1.5 local units.
      emotePlayer.transform.localPosition = new Vector3((float)unitViewSetting.EmoteResourceOffsetX, (float)unitViewSetting.EmoteResourceOffsetY, 0f) * 0.01f;
      emotePlayer.transform.localRotation = Quaternion.identity;
      emotePlayer.transform.localScale = (0.01f * unitViewSetting.EmoteScale) * EmoteManager.PlayerDefaultScale;
      // Starts on the same main label that StopEmoteMotion restores.
      emotePlayer.mainTimelineLabel = "平常";
      emotePlayer.diffTimelineLabel = "待機00";
    }

    /// <summary>
    /// Indices 0 to 4 map to fixed labels; any other index falls back to the default main label.
    /// </summary>
    private string GetEmoteMotionLabel(int index)
    {
      switch (index)
      {
        case 0:
          return "喜ぶ00";
        case 1:
          return "楽しい01";
        case 2:
          return "楽しい02";
        case 3:
          return "頬染め01";
        case 4:
          return "哀しい02";
        default:
          return "平常";
      }
    }

    private void PlayEmoteMotion(int index)
    {
      emotePlayer.mainTimelineLabel = GetEmoteMotionLabel(index);
    }

    private void StopEmoteMotion()
    {
      emotePlayer.mainTimelineLabel = "平常";
    }

    void StopAction(SceneModel model, PictureBookAnimationModel pic)
    {
      if (stream != null)
      {
        stream.Dispose();
        stream = null;
      }
      if (players != null)
      {
        players[0]?.Stop(0);
        players[0] = null;
        if (pic.Unit.IsTwoForOne)
        {
          players[1]?.Stop(0);
          players[1] = null;
        }
      }
      // Restores white in case a blackout tint was cut short.
      background.color = Color.white;

      // Needs units to be non-null, so LoadUnit must have run.
      for (int i = 0; i < units.Count; i++)
      {
        ResetCharacterPosition(pic, i);
      }

      // Uses the wait action if the model has one, otherwise loops the "stand" animation on track
      // 0.
      if (pic.WaitAction != null)
      {
        waitPlayer?.Stop(0);
        waitPlayer = MakePlayer(model, pic, pic.WaitAction, true);
        Observable.ReturnUnit().Subscribe(async _ =>
        {
          await waitPlayer.PlayAsync();
        });
      }
      else
      {
        foreach (var unit in units)
        {
          unit.state.SetAnimation(0, "stand", true);
        }
      }
    }

    private void ResetCharacterPosition(PictureBookAnimationModel pic, int characterIndex)
    {
      var unit = units[characterIndex];

      // Worked numbers: side is 0.48 for one character and 0.48 / 0.5 = 0.96 for two-for-one, so a
      // prefab localPosition of (1,0,0) sits 0.96 units along the camera's right axis.
      var unitScale = 0.48f;

      var rot = Camera.main.transform.rotation;
      var partnerDist = unitScale;
      var side = partnerDist;
      if (pic.Unit.IsTwoForOne)
        side = side / .5f;
      var pos = unitOrigin.transform.position + rot * (side * (pic.UnitPrefabs[characterIndex].transform.localPosition));
      unit.transform.position = pos;
      unit.transform.rotation = rot;
      unit.transform.localScale = unitScale * Vector3.one;
      origins[characterIndex] = pos;

    }

    /// <summary>
    /// Fills slots 0 and 1 as separate players and runs both coroutines at once; the result
    /// completes when both finish.
    /// </summary>
    IObservable<Unit> PlayTwice(SceneModel model, PictureBookAnimationModel pic,
      PictureBookAnimationModel.ActionData data, BattleAttribute attribute)
    {
      MakeActionPlayer(model, pic, data.MainAction, attribute, true);
      MakeActionPlayer(model, pic, data.SubAction, attribute, true, true);

      var subj0 = Observable.FromCoroutine(_ =>
      {
       return players[0].Play(isSecond: false);
      });
      var subj1 = Observable.FromCoroutine(_ =>
      {
        return players[1].Play(isSecond: true);
      });

      return Observable.WhenAll(subj0, subj1);
    }

    void MakeActionPlayer(SceneModel model, PictureBookAnimationModel pic, ActionEffectData actionEffectData, BattleAttribute attribute, bool isSeparate = false, bool isSecond = false)
    {
      // Slot 1 is used only when the player is both separate and second.
      var index = (isSecond && isSeparate) ? 1 : 0;
      players[index] = MakePlayer(model, pic, actionEffectData, false, isSeparate, isSecond);
      // Hit particles and hit sound are picked by the battle attribute.
      players[index].HitParticleSystem = actionEffectData.GetHitParticleSystem(attribute);
      players[index].HitSe = actionEffectData.GetHitSe(attribute);
    }

    void SetUserColor(PictureBookAnimationModel pic, bool isSeparate, bool isSecond, int i, Color color)
    {
      // In separate mode only character 0 is colored, mapped to shadow 1 for the second player;
      // e.g. second player, i = 0 colors shadowSprites[1].
      if (isSeparate)
      {
        if (i != 0) return;

        var index = isSecond ? (i + 1) : (i);
        if (ShadowSprite(index) != null)
        {
          ShadowSprite(index).color = color;
        }
      }
      else
      {
        if (i == 0 && ShadowSprite(i) != null)
          ShadowSprite(i).color = color;
        else if (pic.Unit.IsTwoForOne && i == 1 && ShadowSprite(i) != null)
          ShadowSprite(i).color = color;
      }
    }

    /// <summary>
    /// Lerps from the colors captured when the list is built toward `to` over `time` seconds of
    /// root time, then snaps to `to`; with a time of 0 or less only the snap runs.
    /// </summary>
    IEnumerator MoveTargetColor(Color to, float time, ActionEffectData.TargetType targetType)
    {
      var actions = MakeMoveColorActionList(targetType, to);

      for (float t = 0; t < time; t += TimeNode.Root.Delta)
      {
        var s = t / time;
        actions.ForEach(action =>
        {
          action.SetColor(action.Lerp(s));
        });
        yield return null;
      }
      actions.ForEach(action =>
      {
        action.SetColor(to);
      });
    }

    /// <summary>
    /// Captures the start color at construction, so Lerp always interpolates from the color before
    /// the move.
    /// </summary>
    class MoveColorAction
    {
      public Action<Color> SetColor { get; private set; }
      public Func<float, Color> Lerp { get; private set; }
      public MoveColorAction(SpriteRenderer sp, Color to)
      {
        var from = sp.color;
        SetColor = c => sp.color = c;
        Lerp = s => Color.Lerp(from, to, s);
      }
      public MoveColorAction(SkeletonAnimation sk, SpriteRenderer sp, Color to)
      {
        var from = sk.skeleton.GetColor();
        SetColor = c =>
        {
          sk.skeleton.SetColor(c);
          // The shadow sprite is optional and, when present, gets the same color as the skeleton.
          if (sp != null)
            sp.color = c;
        };
        Lerp = s => Color.Lerp(from, to, s);
      }
    }

    /// <summary>
    /// The target type can select several groups at once; each group adds its own entry.
    /// </summary>
    List<MoveColorAction> MakeMoveColorActionList(ActionEffectData.TargetType targetType, Color to)
    {
      var list = new List<MoveColorAction>();
      if (targetType.IsTargetedBackground())
      {
        list.Add(new MoveColorAction(background.GetComponent<SpriteRenderer>(), to));
      }
      if (targetType.IsTargetedUser())
      {
        // i advances only for non-null units, so shadows pair with the non-null units in order.
        int i = 0;
        foreach (var unit in units)
        {
          if (unit != null)
            list.Add(new MoveColorAction(unit, ShadowSprite(i++), to));
        }
      }
      if (targetType.IsTargetedTarget())
      {
        list.Add(new MoveColorAction(target.GetComponent<SpriteRenderer>(), to));
      }
      return list;
    }

    IObservable<Unit> PlayAction(SceneModel model, PictureBookAnimationModel pic, PictureBookAnimationModel.ActionData data, BattleAttribute attribute, bool blackout = false)
    {
      // Stops the idle player so it does not compete with the action.
      waitPlayer?.Stop(0);
      IObservable<Unit> coroutine = null;

      // The two-player path needs both main and sub actions; otherwise one player drives all units
      // with the main action.
      if (pic.Unit.IsTwoForOne && data.MainAction != null && data.SubAction != null)
      {
        coroutine = PlayTwice(model, pic, data, attribute);
      }
      else
      {
        MakeActionPlayer(model, pic, data.MainAction, attribute);
        coroutine = Observable.FromCoroutine(_ =>
        {
          return players[0].Play(isSecond: false);
        });
      }

      if (!blackout)
        return coroutine;

      var bg1 = Observable.FromCoroutine(_ =>
      {
        return background.TintTo(Color.black, .5f, TimeNode.Root);
      });
      var bg2 = Observable.FromCoroutine(_ =>
      {
        return background.TintTo(Color.white, .5f, TimeNode.Root);
      });
      // Single-value observables chained with SelectMany run in sequence: 0.5s tint to black, the
      // action, then 0.5s back to white.
      return bg1.SelectMany(coroutine).SelectMany(bg2);
    }

    CommonActionPlayer MakePlayer(SceneModel model, PictureBookAnimationModel pic, ActionEffectData data, bool isWait, bool isSeparate = false, bool isSecond = false)
    {
      var index = (isSecond && isSeparate) ? 1 : 0;

      // In separate mode the player gets only its own unit, while origins is always passed as the
      // full array.
      var units = this.units.Select(u => u.transform).ToArray();
      var playerUnits = isSeparate ? new[] { units[index] } : units;

      var player = new CommonActionPlayer(model, data, playerUnits, origins, TimeNode.Root);
      player.TargetOrigin = target.transform.position;
      player.TargetCenterOffset = targetCenter;

      player.Center = field.Center;
      player.GroupCenter = field.GroupCenter;
      player.EnemyGroupCenter = field.EnemyGroupCenter;
      player.OnErrorCallback = e =>
      {
        model.View.ShowMessageDialog("再生エラー", e.Message, () => { });
      };

      player.DefaultSkeletonPrefab = pic.UnitPrefabs[index];
      // The flip rotation and default prefab scale are fixed values passed to every player.
      player.FlipRotation = Quaternion.AngleAxis(180, new Vector3(0, 1, 1));
      player.DefaultSkeletonPrefabScale = 0.48f;
      // The layer group is chosen by !isWait, so wait and action players set different layers.
      var group = UnitNodeUtility.SetActiveLayer(!isWait, this.units.Where(unit => unit != null).Select(unit => unit.transform), model);
      player.NormalLayerGroup = group;
      player.SetUserColor = (i, color) => SetUserColor(pic, isSeparate, isSecond, i, color);
      player.MoveTargetColor = MoveTargetColor;

      if (isSeparate)
      {
        var anotherUnits = units.Select(t =>
        {
          return t?.GetComponent<SkeletonAnimation>();
        }).ToArray();
        // Each separate player receives its partner: the first gets units[1], the second units[0].
        player.AnotherSkeleton = isSecond ? anotherUnits[0] : anotherUnits[1];
      }

      return player;
    }

    void PlayActionVoice(PictureBookAnimationModel pic, int i)
    {
      // Index 0 picks INIT_05 or 06, 1 picks 07 or 08, 2 picks 09 or 10, and any other index picks
      // 16 or 17, choosing at random within the pair.
      var voiceType = i == 0
        ? (RandomUtil.Bool() ? VoiceType.INIT_05 : VoiceType.INIT_06)
        : i == 1
          ? (RandomUtil.Bool() ? VoiceType.INIT_07 : VoiceType.INIT_08)
          : i == 2
            ? (RandomUtil.Bool() ? VoiceType.INIT_09 : VoiceType.INIT_10)
            : (RandomUtil.Bool() ? VoiceType.INIT_16 : VoiceType.INIT_17);

      // Stops the current voice and cancels any pending load, so only the latest request plays.
      StopActionVoice();
      voiceLoadingTokenSource = new CancellationTokenSource();
      var token = voiceLoadingTokenSource.Token;
      Observable.ReturnUnit().Subscribe(async _ =>
      {
        var clip = await VoiceSetting.CreateInstance(pic.Unit.UnitId.Value.ToString(), voiceType)
                  .Preload();
        // The clip is still loaded after cancellation, but it is no longer played.
        if (!token.IsCancellationRequested)
          VoiceManager.Instance.PlayVoice(clip, 1f);
      });
    }

    private void StopActionVoice()
    {
      VoiceManager.Instance.StopVoice();
      if (voiceLoadingTokenSource != null)
      {
        // Cancel before Dispose so a waiting load sees the request before the source is released.
        voiceLoadingTokenSource.Cancel();
        voiceLoadingTokenSource.Dispose();
        voiceLoadingTokenSource = null;
      }
    }

    #endregion
  }
}

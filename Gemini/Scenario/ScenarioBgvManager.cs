/*
 * Plays a looping background voice (BGV) for a unit and cross-fades between it and a character's
 * voice AudioSource during a scenario. LoadAndPlayBgv lazily creates a BgvSetting and loads the
 * clip asynchronously; when the clip arrives, it builds a looping controller from VoiceManager. A
 * request counter drops results that a newer load or Clear has superseded. Teardown steps are
 * collected as a multicast delegate in _onDispose, which Clear invokes once and then discards.
 * SwitchAudioVolume runs a frame-driven coroutine that lerps the target source's volume, and the
 * controller's OnUpdate handler then holds voice volume on the active side.
 */
namespace Gemini.Scenario
{
  using System;
  using System.Collections;
  using Gemini.Resource.Sound;
  using UniRx;
  using UnityEngine;

  /// <summary>
  /// シナリオ画面BGV再生管理
  /// </summary>
  public class ScenarioBgvManager
  {
    /// <summary>
    /// シナリオの参照
    /// </summary>
    ScenarioMainModel _scenarioMainModel;

    /// <summary>
    /// BGV再生中キャッシュ
    /// </summary>
    BgvSetting _bgvCache;

    /// <summary>
    /// 破棄関数
    /// </summary>
    System.Action _onDispose;

    /// <summary>
    /// BGV再生中のサウンドコントローラー
    /// </summary>
    ISoundController _bgvSoundController;
    
    /// <summary>
    /// 音声読み込みストリーム
    /// </summary>
    IDisposable _loadBgvClipStream;

    /// <summary>
    /// 音声読み込み要求番号
    /// </summary>
    int _loadBgvRequestId;

    /// <summary>
    /// 音声切り替え処理
    /// </summary>
    IDisposable _updateTargetVolumeCoroutine;

    /// <summary>
    /// 音量操作完了時処理
    /// </summary>
    System.Action _completedAction;

    /// <summary>
    /// 操作対象ソース
    /// </summary>
    AudioSource _targetSource;

    /// <summary>
    /// 切り替え状態用の列挙
    /// </summary>
    public enum SwitchSource
    {
      /// <summary>
      /// The BGV fades to 0 while the target voice source rises from 0 to voice volume.
      /// </summary>
      BgvToTarget,
      /// <summary>
      /// The target stays at voice volume; after the fade finishes and the target stops playing,
      /// OnUpdate raises the BGV back to voice volume.
      /// </summary>
      TargetToBgv,
    }

    /// <summary>
    /// 現在の切り替え状態
    /// </summary>
    SwitchSource _currentState;

    /// <summary>
    /// このクラスの音量調整処理終了フラグ
    /// </summary>
    bool _isCompletedBgvVolumeFading = false;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="model">シナリオクラス</param>
    public ScenarioBgvManager(ScenarioMainModel model)
    {
      _scenarioMainModel = model;
    }

    /// <summary>
    /// 初期化
    /// </summary>
    void Initialize()
    {
      // Registered when the BgvSetting is created. When _onDispose runs, it disposes any pending
      // clip-load subscription and aborts the current controller.
      SetDispose(() =>
      {
        _loadBgvClipStream?.Dispose();
        _loadBgvClipStream = null;
        StopBgv();
      });
    }

    /// <summary>
    /// 破棄関数設定
    /// </summary>
    /// <param name="item">破棄関数</param>
    /// <returns>void</returns>
    void SetDispose(System.Action item)
    { 
      // Delegates are combined, not replaced, so every registered teardown runs in registration
      // order when _onDispose is invoked.
      if (_onDispose == null)
      {
        _onDispose = item;
      }
      else
      {
        _onDispose += item;
      }
    }

    /// <summary>
    /// BGVの読み込みと再生
    /// </summary>
    /// <param name="unitId">ユニットID</param>
    /// <param name="isPantHigh">絵柄の有無</param>
    /// <param name="onCompleted">再生開始時処理</param>
    public void LoadAndPlayBgv(long unitId, bool isPantHigh, Action onCompleted)
    {
      // The setting and its teardown are created on first use only. Clear nulls _onDispose but
      // keeps _bgvCache, so later loads do not rerun Initialize.
      if (_bgvCache == null)
      {
        _bgvCache = BgvSetting.CreateInstance();
        Initialize();
      }

      _isCompletedBgvVolumeFading = false;

      _loadBgvClipStream?.Dispose();
      _loadBgvClipStream = null;
      // Each call takes a fresh ID, and the clip callback compares it with the current counter, so
      // only the latest request starts playback. Clear also increments the counter. Example: if
      // loads 1 and 2 overlap, the callback for load 1 sees counter 2 and only calls onCompleted.
      int requestId = ++_loadBgvRequestId;
      // ReturnUnit emits once and runs the async lambda. Disposing this subscription does not stop
      // an await already in progress, so the request ID check is what discards stale clips.
      _loadBgvClipStream = Observable.ReturnUnit()
      .Subscribe(async _ =>
      {
        try
        {
          // 指定されたユニットIDの音声を再生する
          await _bgvCache.SetParam(unitId, isPantHigh).LoadBgvClip(clip =>
          {
            // A superseded request still reports completion to its caller, without touching
            // playback.
            if (requestId != _loadBgvRequestId)
            {
              onCompleted?.Invoke();
              return;
            }
            // 再生中のコントローラーは破棄時にも停止する
            Gemini.Resource.Sound.ISoundController prev = _bgvSoundController;
            // The closure shares the prev variable with the code below, which aborts and nulls it
            // once the new controller exists.
            SetDispose(() =>
            {
              if (prev != null)
              {
                prev.Abort();
              }
              prev = null;
            });

            // VoiceManagerから、音声コントローラを生成する。
            _bgvSoundController = VoiceManager.Instance.MakeVoiceController(clip);
            // The controller is marked not stoppable and looping; in this class it ends only
            // through Abort, in StopBgv or in the teardown list.
            _bgvSoundController.Stoppable = false;
            _bgvSoundController.Loop = true;

            // 再生中を停止する
            prev?.Abort();
            prev = null;

            // Runs on each controller update and acts only in TargetToBgv. While the target voice
            // plays, the target is held at voice volume. Once the target has stopped and the fade
            // coroutine has finished, the BGV is set back to voice volume.
            _bgvSoundController.OnUpdate += (now, length) =>
            {
              if (_currentState == SwitchSource.TargetToBgv)
              {
                if (_targetSource != null && _targetSource.isPlaying)
                {
                  _targetSource.volume = VoiceManager.Instance.VoiceVolume;
                }
                else
                {
                  if (_isCompletedBgvVolumeFading)
                  {
                    _bgvSoundController.Volume = VoiceManager.Instance.VoiceVolume;
                  }
                }
              }
            };

            // 再生
            _bgvSoundController.Play();

            // The unit ID is matched as a substring of the stand resource IDs. With no match,
            // FindAudioSource returns the default scenario source, so a playing default source
            // also mutes the BGV immediately (ChangeVolume with time 0) and becomes the target.
            AudioSource targetSource = _scenarioMainModel.ScenarioAudioSourceManager.FindAudioSource($"{unitId}");
            if (targetSource != null && targetSource.isPlaying)
            {
              _bgvSoundController?.ChangeVolume(0, 0);
              _targetSource = targetSource;
            }

            onCompleted?.Invoke();

            _loadBgvClipStream?.Dispose();
            _loadBgvClipStream = null;
          });
        }
        catch (Exception e)
        {
          // On a load failure, the exception is logged and onCompleted still runs, so callers are
          // notified on both the success path and the failure path.
          GeServerAgent.Utility.GeLogger.Warning($"[ScenarioBGVManager] exception {e}");
          _loadBgvClipStream?.Dispose();
          _loadBgvClipStream = null;
          onCompleted?.Invoke();
        }
        
      });
    }

    /// <summary>
    /// BGV再生停止
    /// </summary>
    /// <returns>void</returns>
    public void StopBgv()
    {
      _bgvSoundController?.Abort();
      _bgvSoundController = null;
    }

    /// <summary>
    /// キャッシュ済みのユニットID検査
    /// </summary>
    /// <param name="unitPath"></param>
    /// <returns></returns>
    public bool IsMatchUnitId(string unitPath)
    {
      // Same lazy creation as in LoadAndPlayBgv, so UnitId can be read before any load has
      // happened.
      if (_bgvCache == null)
      {
        _bgvCache = BgvSetting.CreateInstance();
        Initialize();
      }

      if (string.IsNullOrEmpty(unitPath))
      {
        return false;
      }

      return unitPath.Contains($"{_bgvCache.UnitId}");
    }

    /// <summary>
    /// BGV再生用音量操作
    /// </summary>
    /// <param name="targetSource"></param>
    /// <param name="switchTime"></param>
    /// <param name="switchSourceType"></param>
    /// <param name="onCompleted"></param>
    public void SwitchAudioVolume(AudioSource targetSource, float switchTime, SwitchSource switchSourceType, Action onCompleted)
    {
      _targetSource = targetSource;
      _currentState = switchSourceType;
      _isCompletedBgvVolumeFading = false;

      // BgvToTarget fades the BGV to 0 over switchTime and raises the target from 0. TargetToBgv
      // keeps the target at voice volume for switchTime; OnUpdate restores the BGV once the target
      // stops.
      if (switchSourceType == SwitchSource.BgvToTarget)
      {
        _bgvSoundController?.ChangeVolume(0, switchTime);
        UpdateTargetVolume(targetSource, 0, VoiceManager.Instance.VoiceVolume, switchTime, onCompleted);
      }
      else
      {
        UpdateTargetVolume(targetSource, VoiceManager.Instance.VoiceVolume, VoiceManager.Instance.VoiceVolume, switchTime, onCompleted);
      }
    }

    /// <summary>
    /// フェーズ音量切り替え
    /// </summary>
    void UpdateTargetVolume(AudioSource targetSource, float fromVolume, float toVolume, float switchTime, Action onCompleted)
    {
      // Any running fade is cancelled first, so only one fade coroutine is alive at a time.
      StopAudioSourceSwitcher();
      _updateTargetVolumeCoroutine = Observable.FromMicroCoroutine(() =>
      {
        return FadeTargetVolume(targetSource, fromVolume, toVolume, switchTime, onCompleted);
      }).Subscribe();
    }

    /// <summary>
    /// フェーズ音量切り替え
    /// </summary>
    IEnumerator FadeTargetVolume(AudioSource targetSource, float fromVolume, float toVolume, float switchTime, Action onCompleted)
    {
      // Time advances by the scenario time node's delta each frame, and the loop includes time ==
      // switchTime. Example: with switchTime 1.0 and delta 0.25, passes at 0, 0.25, 0.5, 0.75 and
      // 1.0 set fractions 0 through 1.
      float time = 0.0f;

      // フェードする時間が経つまでループする
      for (; time <= switchTime; time += TimeNode.Scenario.Delta)
      {
        // ソースが存在している場合は、音量を少しづつ変えていく
        if (targetSource != null)
        {
          targetSource.volume = Mathf.Lerp(fromVolume, toVolume, CalcTimeValueZeroOne(time, switchTime));
        }
        yield return null;
      }

      // Completion is signalled only when the loop ends by itself. If StopAudioSourceSwitcher
      // disposes the coroutine, onCompleted is skipped and _isCompletedBgvVolumeFading stays
      // false.
      onCompleted?.Invoke();

      // This is set after onCompleted; in TargetToBgv, OnUpdate waits for it before restoring the
      // BGV volume.
      _isCompletedBgvVolumeFading = true;

      _updateTargetVolumeCoroutine?.Dispose();
      _updateTargetVolumeCoroutine = null;
    }

    /// <summary>
    /// 秒数から、音量調整するための数値算出
    /// 0.0～1.0の数値に補正
    /// </summary>
    /// <param name="switchTime"></param>
    /// <returns></returns>
    private float CalcTimeValueZeroOne(float timer, float switchTime)
    {
      // Float division by zero gives Infinity or NaN rather than throwing, so both are handled
      // explicitly. For x > 0, x/0 is Infinity and maps to 1; 0/0 is NaN and maps to 0. Otherwise
      // the value is clamped to 0–1, e.g. 0.3/0.6 gives 0.5.
      try
      {
        float time = timer / switchTime;
        if (float.IsInfinity(time))
        {
          return 1.0f;
        }
        if (float.IsNaN(time))
        {
          return 0.0f;
        }

        return Mathf.Clamp01(time);
      }
      catch (DivideByZeroException)
      {
        return 1.0f;
      }
    }

    /// <summary>
    /// 音量調整途中の場合に停止する処理
    /// </summary>
    public void StopAudioSourceSwitcher()
    {
      // _completedAction is invoked on every stop, even when no fade was running.
      _updateTargetVolumeCoroutine?.Dispose();
      _updateTargetVolumeCoroutine = null;

      _completedAction?.Invoke();
    }

    /// <summary>
    /// 再生を完全に停止する
    /// </summary>
    public void Clear()
    {
      // _completedAction is nulled before stopping, so Clear runs no completion callback. All
      // teardowns then run, and bumping the counter makes any clip still loading be discarded when
      // it arrives.
      _completedAction = null;
      StopAudioSourceSwitcher();
      _onDispose?.Invoke();
      _onDispose = null;
      _loadBgvRequestId++;
    }
  }
}

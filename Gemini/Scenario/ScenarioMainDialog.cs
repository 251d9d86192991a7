/*
 * Hosts the scenario player panel as a dialog. On deploy it creates the panel once and makes the
 * dimmer fully transparent. On show it copies the show parameters into the panel and starts
 * playback. On undeploy it may stop scenario voices, then drops the panel. The show parameters are
 * kept in _param so that undeploy can read IsAudioStop, and ContinuousPlay forwards to the panel.
 */
namespace Gemini.Scenario
{
  using System.Collections.Generic;
  using System.Threading.Tasks;
  using Gemini.Resource;
  using Gemini.Resource.Sound;
  using GeServerAgent;
  using GeServerAgent.Utility;
  using UniRx;
  using UnityEngine;
  using UnityEngine.Events;
  using UnityEngine.UI;

  /// <summary>
  /// シナリオのダイアログレイヤー
  /// </summary>
  public class ScenarioMainDialog : DialogComponentBase<ScenarioMainDialog.ShowParameterType>
  {
    /// <summary>
    /// シナリオメインダイアログパネルプレハブ
    /// </summary>
    [SerializeField]
    ScenarioMainDialogPanel scenarioMainDialogPanelPrefab;

    /// <summary>
    /// UIガード用画像
    /// </summary>
    [SerializeField]
    Image uiGuardImage;

    /// <summary>
    /// シナリオメインパネル
    /// </summary>
    ScenarioMainDialogPanel _scenarioMainDialogPanel;

    /// <summary>
    /// DeployのパラメータをHideでも使い回すため
    /// </summary>
    ShowParameterType _param;

    /// <summary>
    /// 実行中のシナリオコマンド
    /// </summary>
    public ScenarioCommand CurrentExecutingCommand
    {
      get
      {
        // Null while no panel is deployed, for example after OnDialogUndeploy.
        return _scenarioMainDialogPanel?.CurrentExecutingCommand;
      }
    }

    /// <summary>
    /// シナリオメインダイアログデプロイ処理
    /// </summary>
    protected override async Task OnDialogDeploy()
    {
      if (_scenarioMainDialogPanel == null)
      {
        // The panel is created only while the field is null. OnDialogUndeploy resets it, so a
        // later deploy creates a new one.
        _scenarioMainDialogPanel =
            await scenarioMainDialogPanelPrefab.Deploy<ScenarioMainDialogPanel>(
            scenarioMainDialogPanelPrefab,
            this);
      }

      if (Dimmer != null)
      {
        Color dimmerColor = Dimmer.Image.color;
        // Only alpha is set to 0; the dimmer keeps its RGB but shows nothing over the scenario.
        Dimmer.Image.color = new Color(dimmerColor.r, dimmerColor.g, dimmerColor.b, 0.0f);
      }
    }

    /// <summary>
    /// シナリオメインダイアログ非表示処理
    /// </summary>
    protected override void OnDialogHide()
    {
    }

    /// <summary>
    /// シナリオ再生中表示前の準備処理
    /// </summary>
    /// <param name="param">シナリオ再生中に必要な情報の構造体</param>
    protected override void OnDialogShow(ShowParameterType param)
    {
      // If show happens before the panel exists, nothing is started and _param is not updated.
      if (_scenarioMainDialogPanel != null)
      {
        // シナリオメインダイアログパネルの各パラメータを格納する
        _scenarioMainDialogPanel.IsTutorialFlag = param.IsTutorialFlag;
        _scenarioMainDialogPanel.IsBackSceneFlag = param.IsBackSceneFlag;
        _scenarioMainDialogPanel.OnScenarioEnd = param.OnScenarioEnd;
        _scenarioMainDialogPanel.OnContinuousPlay = param.OnContinuousPlay;
        // Both continuous-play callbacks receive the same OnContinuousPlay delegate.
        _scenarioMainDialogPanel.OnSaveContinuousPlay = param.OnContinuousPlay;
        // Button denial follows tutorial state: it is true whenever this is not a tutorial. The
        // parameter's own IsDenialSystem is not read here.
        _scenarioMainDialogPanel.IsDenialSystem = !param.IsTutorialFlag;
        _scenarioMainDialogPanel.IsAprilEvent = param.IsAprilEvent;
        _scenarioMainDialogPanel.scenarioResourceIdList = param.ScenarioResourceIdList;

        // Playback starts only after every flag and callback has been assigned, so the panel has
        // them from its first command.
        _scenarioMainDialogPanel.PlayScenario(param.ScenarioResourceId, param.CommandList);

        // Stored after PlayScenario has been called.
        _param = param;
      }
    }

    /// <summary>
    /// 破棄するときに行う処理
    /// </summary>
    protected override void OnDialogUndeploy()
    {
      // With the default IsAudioStop true, all voices are stopped and the scenario audio sources
      // are cleared; false leaves them as they are.
      if (_param.IsAudioStop)
      {
        VoiceManager.Instance.StopVoice();
        VoiceManager.Instance.ClearScenarioAudioSource();
      }

      _scenarioMainDialogPanel = null;
    }

    /// <summary>
    /// シナリオ再生中のパネルの連続再生関数呼び出し
    /// </summary>
    public async Task<string> ContinuousPlay()
    {
      // Awaits the panel's continuous play and passes its string result on unchanged.
      return await _scenarioMainDialogPanel.ContinuousPlay();
    }

    /// <summary>
    /// シナリオ再生中ダイアログ表示に必要なデータ
    /// </summary>
    public class ShowParameterType
    {
      /// <summary>
      /// シナリオ再生中パネルに必要なシナリオのリソースID
      /// </summary>
      public string ScenarioResourceId { get; set; }

      /// <summary>
      /// シナリオ再生中パネルに必要な今回見ているシナリオのリソースIDのリスト
      /// </summary>
      public List<string> ScenarioResourceIdList { get; set; }

      /// <summary>
      /// 戻りシーンかどうか
      /// </summary>
      public bool IsBackSceneFlag { get; set; }

      /// <summary>
      /// 再生後処理
      /// </summary>
      public System.Action OnScenarioEnd { get; set; }

      /// <summary>
      /// 連続再生処理
      /// </summary>
      public System.Action OnContinuousPlay { get; set; }

      /// <summary>
      /// チュートリアルかどうか
      /// </summary>
      public bool IsTutorialFlag { get; set; }

      /// <summary>
      /// ボタン操作拒否かどうか
      /// </summary>
      public bool IsDenialSystem { get; set; }

      /// <summary>
      /// エイプリルフールかどうか
      /// </summary>
      public bool IsAprilEvent { get; set; }

      /// <summary>
      /// シナリオ情報
      /// </summary>
      public List<ScenarioCommand> CommandList { get; set; }

      /// <summary>
      /// 破棄時音声停止
      /// </summary>
      public bool IsAudioStop { get; set; } = true;

      /// <summary>
      /// 引数付きデフォルトコンストラクタの定義
      /// </summary>
      /// <param name="isAudio">音声停止するフラグ</param>
      public ShowParameterType(bool isAudio = true)
      {
        // IsAudioStop already defaults to true; passing false, as in new ShowParameterType(false),
        // keeps voices from being stopped at undeploy.
        IsAudioStop = isAudio;
      }
    }
  }
}

namespace Gemini.Scenario
{
  using System;

  /// <summary>
  /// シナリオのシステムフラグ管理
  /// </summary>
  public class ScenarioFlagManager
  {
    /// <summary>
    /// スキップ再生フラグ
    /// </summary>
    /// <value>true=スキップ再生, false=スキップ解除</value>
    bool isSkipping;

    /// <summary>
    /// スキップ再生フラグ
    /// </summary>
    /// <value>true=スキップ再生, false=スキップ解除</value>
    public bool IsSkipping
    {
      get
      {
        return isSkipping;
      }
    }

    /// <summary>
    /// スキップ再生フラグセット
    /// </summary>
    /// <param name="flag">true=スキップ再生, false=スキップ解除</param>
    public void SetSkippingPlayFlag(bool flag)
    {
      // Listeners are told on every set, even when the value does not change.
      isSkipping = flag;

      // シナリオ再生中の処理。シナリオ再生中表示をするために呼んでいる
      OnSetSkippingFlag?.Invoke(flag);
    }

    /// <summary>
    /// スキップ再生のES通知
    /// </summary>
    /// <typeparam name="System.Action<bool>">bool型を受け取るdelegateなAction</typeparam>
    public Action<bool> OnSetSkippingFlag { get; set; }

    /// <summary>
    /// 選択後のAuto再生フラグ
    /// </summary>
    /// <value>選択後のAuto再生フラグ true=ON/false=OFF</value>
    public bool IsContinuedAutoModeAfterChoices { get; set; }

    /// <summary>
    /// オート再生フラグ
    /// </summary>
    /// <value>true=オート再生, false=フリー再生</value>
    bool isAutoPlay;

    /// <summary>
    /// オート再生フラグ
    /// </summary>
    /// <value>true=オート再生, false=フリー再生</value>
    public bool IsAutoPlay
    {
      get
      {
        return isAutoPlay;
      }
    }

    /// <summary>
    /// オート再生
    /// </summary>
    /// <returns>void</returns>
    public void SetAutoPlayFlag(bool flag)
    {
      // Listeners are told on every set, even when the value does not change.
      isAutoPlay = flag;

      // シナリオ再生中の処理。シナリオ再生中表示
      OnSetAutoFlag?.Invoke(flag);
    }

    /// <summary>
    /// オート再生のES通知
    /// </summary>
    /// <typeparam name="System.Action<bool>">bool型を受け取るdelegateなAction</typeparam>
    public Action<bool> OnSetAutoFlag { get; set; }

    /// <summary>
    /// クリック待ちフラグ
    /// </summary>
    public bool WaitClick { get; set; }

    /// <summary>
    /// ボイス自動再生フラグ
    /// </summary>
    /// <value>true=自動再生, false=自動再生しない</value>
    bool isAutoPlayVoice { get; set; }

    /// <summary>
    /// ボイス自動再生フラグ
    /// </summary>
    /// <value>true=自動再生, false=自動再生しない</value>
    public bool IsAutoPlayVoice
    {
      get
      {
        return isAutoPlayVoice;
      }
    }

    /// <summary>
    /// シナリオのボイス自動再生
    /// </summary>
    /// <returns>void</returns>
    public void SetAutoPlayVoiceFlag(bool flag)
    {
      // Listeners are told on every set, even when the value does not change.
      isAutoPlayVoice = flag;

      // シナリオ再生中の処理。シナリオ再生中表示
      OnSetAutoPlayVoiceFlag?.Invoke(flag);
    }

    /// <summary>
    /// シナリオのボイス自動再生のES通知
    /// </summary>
    /// <typeparam name="System.Action<bool>">bool型を受け取るdelegateなAction</typeparam>
    public Action<bool> OnSetAutoPlayVoiceFlag { get; set; }

    /// <summary>
    /// 倍速操作可能かどうか
    /// </summary>
    /// <typeparam name="bool">true=可能, false=不可能</typeparam>
    public bool CanHighSpeed { get; set; } = true;

    /// <summary>
    /// ログの表示切り替え可能かどうか
    /// </summary>
    /// <typeparam name="bool">シナリオの可不可能</typeparam>
    public bool CanVisibleLogPanel { get; set; } = true;
  }
}

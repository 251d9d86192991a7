/*
 * Connects the sample's two buttons and HP label to SampleModel. Clicks call Attack or Reset, and
 * the model's HP and flag streams set which button is usable and what the label says. At 0 HP or
 * below the label reads "She died" and only reset is usable.
 */
namespace Gemini
{
  using System;
  using UnityEngine;
  using UnityEngine.UI;
  using UniRx;

  /// <summary>
  /// 動作サンプル
  /// </summary>
  // View の参照を含めて良いのはMonoBehaviour派生であって、Modelからは参照してはならない
  public class SampleView : DefaultBinder
  {
    [SerializeField] private Button attackButton;
    [SerializeField] private Button resetButton;
    [SerializeField] private Text hpText;

    /// <summary>
    /// HP and the flag are ReactiveProperty values, which emit their current value on subscribe, so
    /// button states and text are set as soon as Bind runs.
    /// </summary>
    public override void Bind(SceneModel model)
    {
      // 参照はModelを通して扱う
      var sample = model.FindModel<SampleModel>();

      // 以下はModelの参照から不要になったイベントを外しているだけの処理
      // ボタンが押されたらModelを通じて射撃実行
      this.attackButton.OnClickAsObservable()
        .Subscribe(_ => sample.Attack())
        .AddTo(this.attackButton);

      // ボタンが押されたらModelを通じてリセット
      this.resetButton.OnClickAsObservable()
        .Subscribe(_ => sample.Reset())
        .AddTo(this.resetButton);

      // 攻撃可能かどうかでボタンのinteractable切り替え
      sample.OnCanAttack
        .Subscribe(b => this.attackButton.interactable = b)
        .AddTo(this.attackButton);

      // 敵が死んでたらリセットだけができる
      sample.OnEnemyHp
        .Subscribe(hp => this.resetButton.interactable = hp <= 0)
        .AddTo(this.resetButton);

      // 敵のHPのテキスト変更
      sample.OnEnemyHp
        .Subscribe(hp => this.hpText.text = hp > 0 ? $"HP : {hp} / {sample.EnemyMaxHp}" : "She died")
        .AddTo(this.hpText);
    }
  }
}

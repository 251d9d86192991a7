/*
 * Binds the battle auto-play buttons to a BattleModel. Each button sprite is set from the current
 * state and kept in sync through the model's change streams, and each click cycles its value.
 * Subscriptions and the menu animation are tied to Disposables. The auto menu is shown or
 * collapsed by scaling buttonParent's Y between 1 and 0.
 */
using Gemini.Config;
using Gemini.UI.Anim;
using GeServerAgent.Model.Entity.Define;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini {
public class BattleAutoBinder : DefaultBinder {

  [SerializeField]
  Button autoMenuButton;

  [SerializeField]
  Image autoMenuButtonImage;

  [SerializeField]
  RectTransform buttonParent;

  [SerializeField]
  Button speedButton;

  [SerializeField]
  Image speedButtonImage;

  [SerializeField]
  Button burstButton;

  [SerializeField]
  Image burstButtonImage;

  [SerializeField]
  Button autoButton;

  [SerializeField]
  Image autoButtonImage;

  [SerializeField]
  Button guardianButton;

  [SerializeField]
  Image guardianButtonImage;

  /// <summary>
  /// Each sprite array is indexed by its value: the menu by closed (0) or open (1), speed by speed
  /// minus 1, and the auto, burst and guardian arrays by their enum's integer value.
  /// </summary>
  [SerializeField]
  private Sprite[] menuButtonSprites;

  [SerializeField]
  private Sprite[] speedButtonSprites;

  [SerializeField]
  private Sprite[] autoButtonSprites;

  [SerializeField]
  private Sprite[] burstButtonSprites;

  [SerializeField]
  private Sprite[] guardianButtonSprites;


  public override void Bind(SceneModel model) {
    var battle = model.FindModel<BattleModel>();

    SetAutoMenuButton(battle.BattleAutoMenu);
    SetSpeedButton(battle.BattleSpeed);
    SetAutoButton(battle.AutoBattle);
    SetAutoBurstButton(battle.AutoBattleBurst);
    SetAutoGurdianButton(battle.AutoBattleGuardian);

    battle.OnBattleSpeed.Subscribe(s => {
      SetSpeedButton(s);
    }).AddTo(Disposables);

    battle.OnAutoBattle.Subscribe(b => {
      SetAutoButton(b);
    }).AddTo(Disposables);

    battle.OnAutoBattleBurst.Subscribe(b => {
      SetAutoBurstButton(b);
    }).AddTo(Disposables);

    battle.OnAutoBattleGuardian.Subscribe(b => {
      SetAutoGurdianButton(b);
    }).AddTo(Disposables);

    speedButton.OnClick(_ => {
      // Speed steps from 1 up to SpeedLimit and wraps back to 1; with a limit of 3 the sequence is
      // 1, 2, 3, 1.
      battle.BattleSpeed = battle.BattleSpeed >= battle.SpeedLimit ? 1 : battle.BattleSpeed + 1;
    });

    autoButton.OnClick(_ => {
      // The auto mode cycles through four values. The screen is kept awake while auto is on, and
      // the system sleep setting returns when it is OFF.
      battle.AutoBattle = (BattleAutoType)(((int)battle.AutoBattle + 1) % 4);
      battle.UpdateCurrentAuto();
      Screen.sleepTimeout = battle.AutoBattle == BattleAutoType.OFF ? SleepTimeout.SystemSetting : SleepTimeout.NeverSleep;
    });

    burstButton.OnClick(_ => {
      // Burst and guardian modes each cycle through three values.
      battle.AutoBattleBurst = (BattleAutoBurstType)(((int)battle.AutoBattleBurst + 1) % 3);
    });

    guardianButton.OnClick(_ => {
      battle.AutoBattleGuardian = (BattleAutoGuardianType)(((int)battle.AutoBattleGuardian + 1) % 3);
    });

    // Holds the running menu animation, which is disposed before a new one starts, so rapid taps
    // never run two scale animations at once.
    System.IDisposable menuDisposable = null;
    autoMenuButton.OnClick(_ => {
      battle.BattleAutoMenu = !battle.BattleAutoMenu;
      if (menuDisposable != null) menuDisposable.Dispose();
      menuDisposable = buttonParent
        .Anim()
        .ScaleTo(new Vector2(1, battle.BattleAutoMenu ? 1 : 0), 0.25f, CurveUtil.Easing.CubicEaseInOut)
        .Subscribe()
        .AddTo(Disposables);

      SetAutoMenuButton(battle.BattleAutoMenu);
    });

    // The initial menu scale is set directly, with no animation.
    buttonParent.localScale = new Vector3(1, battle.BattleAutoMenu ? 1 : 0, 1);

    TutorialInfo.Instance.SwitchActivateButton(speedButton);
    TutorialInfo.Instance.SwitchActivateButton(guardianButton);
    TutorialInfo.Instance.SwitchActivateButton(burstButton);
    TutorialInfo.Instance.SwitchActivateButton(autoButton);
    // The auto button is dimmed while a tutorial is active.
    autoButtonImage.color =  TutorialInfo.Instance.IsTutorialActive()
      ? ButtonColorConfig.DisableColor
      : ButtonColorConfig.White;
  }

  void SetAutoMenuButton(bool b)
  {
    autoMenuButtonImage.sprite = menuButtonSprites[b ? 1 : 0];
  }

  
  void SetSpeedButton(float speed)
  {
    // The speed is truncated to an int, so speed 1 reads sprite 0.
    speedButtonImage.sprite = speedButtonSprites[(int) speed - 1];
  }

  void SetAutoGurdianButton(BattleAutoGuardianType b)
  {
    guardianButtonImage.sprite = guardianButtonSprites[(int)b];
  }

  void SetAutoBurstButton(BattleAutoBurstType b)
  {
    burstButtonImage.sprite = burstButtonSprites[(int) b];
  }

  void SetAutoButton(BattleAutoType b)
  {
    autoButtonImage.sprite = autoButtonSprites[(int) b];
  }
}
}

/*
 * Wires three footer buttons to scene changes. Each click plays the button sound, then awaits the
 * loader for the Mission, UnitDetail or GuardianDetail scene. Every subscription is added to its
 * own button, so it is disposed when that button's GameObject is destroyed.
 */
namespace Gemini
{
  using System;
  using Gemini.Resource.Sound;
  using UnityEngine;
  using UnityEngine.UI;
  using UniRx;

  public class SampleHomeFooterBinder : DefaultBinder
  {
    [SerializeField] private Button toMission;
    [SerializeField] private Button toUnit;
    [SerializeField] private Button toGuardian;

    public override void Bind(SceneModel model)
    {
      this.toMission.OnClickAsObservable()
        .Subscribe(async _ =>
        {
          AudioManager.Instance.PlaySe(SystemSE.Button, 1f);
          await model.Loader.Load(SceneFlag.Mission, true);
        })
        .AddTo(this.toMission);

      this.toUnit.OnClickAsObservable()
        .Subscribe(async _ =>
        {
          AudioManager.Instance.PlaySe(SystemSE.Button, 1f);
          await model.Loader.Load(SceneFlag.UnitDetail, true);
        })
        .AddTo(this.toUnit);

      this.toGuardian.OnClickAsObservable()
        .Subscribe(async _ =>
        {
          AudioManager.Instance.PlaySe(SystemSE.Button, 1f);
          await model.Loader.Load(SceneFlag.GuardianDetail, true);
        })
        .AddTo(this.toGuardian);
    }
  }
}

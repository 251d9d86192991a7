/*
 * Wires the header's home button: a click plays the button sound and awaits loading the Home
 * scene, and the subscription is disposed together with the button.
 */
using Gemini;

namespace Gemini
{
  using System;
  using Gemini.Resource.Sound;
  using UnityEngine;
  using UnityEngine.UI;
  using UniRx;

  public class SampleHomeHeaderBinder : DefaultBinder
  {
    [SerializeField] private Button toHome;

    public override void Bind(SceneModel model)
    {
      this.toHome.OnClickAsObservable()
        .Subscribe(async _ =>
        {
          AudioManager.Instance.PlaySe(SystemSE.Button, 1f);
          await model.Loader.Load(SceneFlag.Home, true);
        })
        .AddTo(this.toHome);
    }
  }
}

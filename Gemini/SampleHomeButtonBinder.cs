/*
 * Sends the player to the quest scene. A click plays the button sound and then awaits the scene
 * loader with the Quest flag; the subscription is disposed along with the button.
 */
namespace Gemini
{
  using System;
  using Gemini.Resource.Sound;
  using UnityEngine;
  using UnityEngine.UI;
  using UniRx;

  public class SampleHomeButtonBinder : DefaultBinder
  {
    [SerializeField] private Button toQuest;

    public override void Bind(SceneModel model)
    {
      this.toQuest.OnClickAsObservable()
        .Subscribe(async _ =>
        {
          AudioManager.Instance.PlaySe(SystemSE.Button, 1f);
          await model.Loader.Load(SceneFlag.Quest, true);
        })
        .AddTo(this.toQuest);
    }
  }
}

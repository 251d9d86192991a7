/*
 * Times each attack on SampleModel. Attacking is disabled at once, the hit lands 0.7 s later, and
 * one second after that attacking comes back only if the enemy still has HP.
 */
namespace Gemini
{
  using System;
  using UniRx;

  public class SampleLogic : DefaultBinder
  {
    public override void Bind(SceneModel model)
    {
      var sample = model.FindModel<SampleModel>();

      sample.OnAttack
        .Do(_ => sample.CanAttack = false)
        .Delay(TimeSpan.FromSeconds(0.7f))
        .Do(_ => sample.Hit())
        .Delay(TimeSpan.FromSeconds(1))
        .Subscribe(_ => sample.CanAttack = sample.EnemyHp > 0)
        .AddTo(this.Disposables);
    }
  }
}

/*
 * Plays the Spine animations and effects of the sample fight in response to SampleModel events.
 * Each frame a finished clip sends a character back to the looping stand clip, the enemy only
 * while alive. An attack plays the attacker's one-shot clip. A hit plays the enemy's damage clip
 * and a particle, and the fatal hit also fades the enemy out. A reset plays a clip on the enemy
 * and fades it back in.
 */
namespace Gemini
{
  using UnityEngine;
  using Spine.Unity;
  using UniRx;
  using UniRx.Triggers;
  using System.Collections;

  /// <summary>
  /// キャラクタ制御
  /// </summary>
  public class SampleWorld : DefaultBinder
  {
    [SerializeField] private SkeletonAnimation olivia;
    [SerializeField] private SkeletonAnimation enemy;
    [SerializeField] private ParticleSystem hitParticlePrefab;

    public override void Bind(SceneModel model)
    {
      this.enemy.skeleton.FlipX = true;

      var sample = model.FindModel<SampleModel>();

      this.olivia.UpdateAsObservable()
        .Subscribe(_ =>
        {
          // Once track 0's current entry has played through, stand is set as a looping clip.
          if (this.olivia.state.GetCurrent(0).IsComplete)
          {
            this.olivia.state.SetAnimation(0, "stand", true);
          }
        })
        .AddTo(this.olivia);

      // The HP check keeps a defeated enemy on its last damage clip instead of returning to stand.
      this.enemy.UpdateAsObservable()
        .Where(_ => sample.EnemyHp > 0)
        .Subscribe(_ =>
        {
          if (this.enemy.state.GetCurrent(0).IsComplete)
          {
            this.enemy.state.SetAnimation(0, "stand", true);
          }
        })
        .AddTo(this.enemy);

      sample.OnAttack.Subscribe(_ =>
      {
        this.olivia.state.SetAnimation(0, "red_medal", false);
      })
      .AddTo(this.olivia);

      // Hit lowers HP before OnHit fires, so these filters see the new value. From 3 HP, the first
      // two hits leave 2 and 1 and come here; the third leaves 0 and takes the fatal branch below.
      sample.OnHit
        .Where(_ => sample.EnemyHp > 0)
        .Subscribe(_ =>
        {
          this.enemy.state.SetAnimation(0, "damage", false);
          this.PlayHitParticle(model);
        })
        .AddTo(this.olivia);

      // SelectMany runs the fade coroutine as an observable, and the empty Subscribe is what
      // starts the chain.
      sample.OnHit
        .Where(_ => sample.EnemyHp <= 0)
        .Do(_ =>
        {
          this.enemy.state.SetAnimation(0, "damage", false);
          this.PlayHitParticle(model);
        })
        .SelectMany(_ => EnemyFadeTo(0f))
        .Subscribe(_ => { })
        .AddTo(this.enemy);

      sample.OnReset.Do(_ =>
      {
        this.enemy.state.SetAnimation(0, "blue_medal", false);
      })
      .SelectMany(_ => this.EnemyFadeTo(1f))
      .Subscribe(_ => { })
      .AddTo(this.enemy);
    }

    private void PlayHitParticle(SceneModel model)
    {
      // Spawns the particle one unit above the enemy's position, timed by the root time node.
      model.World.PlayParticleSystem(this.hitParticlePrefab, this.enemy.transform.position + new Vector3(0f, 1f, 0f), null, TimeNode.Root);
    }

    private IEnumerator EnemyFadeTo(float to)
    {
      // The fade starts from the current alpha, so an interrupted fade carries on from where it
      // stopped. Color.white times the lerp scales all four channels, so halfway from 1 to 0 the
      // colour is (0.5, 0.5, 0.5, 0.5) and the enemy darkens as it fades.
      var from = this.enemy.skeleton.GetColor().a;
      return CoroutineUtil.Move(c => this.enemy.skeleton.SetColor(c), s => Color.white * Mathf.Lerp(from, to, s), 0.5f,
        () => TimeNode.Root.Delta);
    }
  }
}

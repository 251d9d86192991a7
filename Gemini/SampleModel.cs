/*
 * Holds the minimal sample's state: enemy HP and an attack-allowed flag as reactive properties,
 * plus attack, hit and reset event streams. Attack only raises its event; Hit lowers HP and then
 * raises its own; Reset restores full HP and allows attacking again. Initialize must run before
 * anything reads the HP or the flag, because it creates both properties.
 */
namespace Gemini
{
  using System;
  using UnityEngine;
  using UniRx;

  /// <summary>
  /// 最小サンプル用モデル
  /// </summary>
  public class SampleModel : MonoBehaviour, ISceneModel
  {
    private Subject<Unit> attack = new Subject<Unit>();
    private Subject<Unit> hit = new Subject<Unit>();
    private Subject<Unit> reset = new Subject<Unit>();

    /// <summary>
    /// Null until Initialize, which creates it at EnemyMaxHp (3).
    /// </summary>
    private ReactiveProperty<int> enemyHp;
    private ReactiveProperty<bool> canAttack;

    public IObservable<int> OnEnemyHp => this.enemyHp;

    public IObservable<bool> OnCanAttack => this.canAttack;

    public IObservable<Unit> OnAttack => this.attack;

    public IObservable<Unit> OnHit => this.hit;

    public IObservable<Unit> OnReset => this.reset;

    public int EnemyHp => this.enemyHp.Value;

    public int EnemyMaxHp { get; private set; }

    public bool CanAttack
    {
      get => this.canAttack.Value;
      set => this.canAttack.Value = value;
    }


    public void Attack()
    {
      this.attack.OnNext(Unit.Default);
    }

    public void Hit()
    {
      // HP drops before the event fires, so OnHit subscribers already read the new value. Nothing
      // clamps it, so a hit at 0 gives -1.
      --this.enemyHp.Value;
      this.hit.OnNext(Unit.Default);
    }

    public void Reset()
    {
      // The HP and flag subscribers are notified before OnReset fires.
      this.enemyHp.Value = this.EnemyMaxHp;
      this.canAttack.Value = true;
      this.reset.OnNext(Unit.Default);
    }

    public void Initialize(SceneModel model)
    {
      this.EnemyMaxHp = 3;
      this.enemyHp = new ReactiveProperty<int>(this.EnemyMaxHp);
      this.canAttack = new ReactiveProperty<bool>(true);
    }

    public void Finalize(SceneModel model)
    {
    }

    public void Load(SceneModel model)
    {
    }
  }
}

/*
 * Drives the battle link gauge from battle state changes. Bind slides the gauge in on Command (or
 * on Link during auto battle) and out three seconds after Action. On Link with no link type or in
 * auto battle, it syncs the value and advances to Action. Otherwise it shows the type's link
 * animation and runs ShowLinkGaugeAnimation, which may fly particles into the gauge through
 * GoToGauge, then updates the value and sets Action. moveDisposable holds the running slide so a
 * newer one replaces it.
 */
using System;
using System.Collections;
using System.Linq;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;
using UnityEngine;
using Gemini.Resource.Sound;
using Gemini.UI.Anim;
using UniRx;

namespace Gemini
{
	public class BattleLinkGaugeLayer : DefaultBinder
	{
		[SerializeField]
		private BattleLinkGauge gauge;

		[SerializeField]
		private ParticleSystem linkPsPrefab;

		[SerializeField]
		private BattleLinkAnimation PowerLinkAnimation;

		[SerializeField]
		private BattleLinkAnimation BlessLinkAnimation;

		[SerializeField]
		private BattleLinkAnimation TechniqueLinkAnimation;

		private IDisposable moveDisposable;

		public override void Bind(SceneModel model)
		{
			BattleModel battle = model.FindModel<BattleModel>();

			gauge.ResetValue(0);
			// The gauge starts at the current link point and off screen at hidePos; only
			// SetGaugeVisible moves it afterwards.
			gauge.Value = battle.QuestContext.LinkPoint.Value;
			gauge.rectTransform.anchoredPosition = hidePos;

			// リンク演出なし
			battle.OnState.Where(s => s == BattleLogicState.Link)
				.Where(_ => battle.ComputedResult.LinkType == BattleLinkType.None || battle.IsAutoBattle)
				.Do(_ =>
				{
					this.gauge.Value = battle.QuestContext.LinkPoint.Value;
				})
				.DelayFrame(1)
				.Subscribe(_ =>
				{
					// Action is set one frame after the Link notification, not inside it.
					battle.State = BattleLogicState.Action;
				}).AddTo(Disposables);

			// リンク発動
			battle.OnState.Where(s => s == BattleLogicState.Link)
				.Where(_ => battle.ComputedResult.LinkType != BattleLinkType.None && !battle.IsAutoBattle)
				.Do(_ =>
				{
					BattleLinkAnimation anim = this.GetLinkAnimation(battle.ComputedResult.LinkType);
					// The gauge still holds the previous value here, because
					// ShowLinkGaugeAnimation assigns the new one only at its end, so both old and
					// new values are passed.
					anim.SetFormationText(this.gauge.Value, battle.QuestContext.LinkPoint.Value);
					anim.gameObject.SetActive(true);
				})
				.SelectMany(_ => this.ShowLinkGaugeAnimation(battle, battle.QuestContext.LinkPoint.Value, this.GetLinkAnimation(battle.ComputedResult.LinkType)))
				.Subscribe(s =>
				{
					// Runs after the coroutine completes, which hides the type's animation again.
					this.GetLinkAnimation(battle.ComputedResult.LinkType).gameObject.SetActive(false);
				})
				.AddTo(Disposables);

			// 通常の表示
			battle.OnState.Where(s => s == BattleLogicState.Command)
				.Subscribe(_ => this.SetGaugeVisible(true))
				.AddTo(Disposables);

			// オートバトル時の表示
			battle.OnState.Where(s => s == BattleLogicState.Link && battle.IsAutoBattle)
				.Subscribe(_ => this.SetGaugeVisible(true))
				.AddTo(Disposables);

			// 非表示
			battle.OnState.Where(s => s == BattleLogicState.Action)
				.Delay(3f, TimeNode.Battle)
				.Subscribe(_ => this.SetGaugeVisible(false))
				.AddTo(Disposables);
		}

		public void SetGaugeVisible(bool isVisible)
		{
			if (this.moveDisposable != null)
			{
				// Cancels any slide still running so two tweens never drive anchoredPosition at
				// once.
				this.moveDisposable.Dispose();
			}

			const float moveTime = 0.25f;
			var easing = CurveUtil.Easing.SinEaseInOut;

			this.moveDisposable =
				this.gauge.rectTransform.Anim()
					.MoveTo(
						isVisible ? showPos : hidePos,
						moveTime,
						easing,
						TimeNode.UI)
					.Subscribe();
		}

		private Vector2 showPos = new Vector2(0f, 0f);
		private Vector2 hidePos = new Vector2(-150f, 0f);

		private BattleLinkAnimation GetLinkAnimation(BattleLinkType linkType)
		{
			switch (linkType)
			{
				case BattleLinkType.Power:
					return this.PowerLinkAnimation;
				case BattleLinkType.Bless:
					return this.BlessLinkAnimation;
				case BattleLinkType.Technique:
					return this.TechniqueLinkAnimation;
				default:
					// Returns null for None, which the link branch in Bind filters out before
					// calling.
					return null;
			}
		}

		private IEnumerator ShowLinkGaugeAnimation(BattleModel battle, int newValue, BattleLinkAnimation anim)
		{
			if (gauge.Value == newValue)
			{
				// With no change there is no sound or particles, only a 2.5 second pause before
				// Action.
				yield return new WaitForSeconds(2.5f);
				battle.State = BattleLogicState.Action;
				yield break;
			}

			AudioManager.Instance.PlaySe("se_576");

			if (OptionService.Instance.OptionData.IsEnabledParticleSystem)
			{
				// Target slot is zero-based, e.g. newValue 3 aims at content position 2.
				Vector2 goal = gauge.ContentPosition(newValue - 1);

				ParticleSystem ps = this.linkPsPrefab.PlayOnce(Vector3.zero, this.transform, 1.75f, TimeNode.Battle);
				// The wait lets the prefab emit before its child systems' particles are captured.
				yield return TimeNode.Battle.Wait(0.8f);

				var p0 = ps.transform.Find("ef_link_A").GetComponent<ParticleSystem>();
				// The three flights are not awaited; the 0.5 second wait below matches GoToGauge's
				// length.
				Observable.FromCoroutine(x => this.GoToGauge(p0, goal))
					.Subscribe();

				var p1 = ps.transform.Find("ef_link_B").GetComponent<ParticleSystem>();
				Observable.FromCoroutine(x => this.GoToGauge(p1, goal))
					.Subscribe();

				var p2 = ps.transform.Find("ef_link_C").GetComponent<ParticleSystem>();
				Observable.FromCoroutine(x => this.GoToGauge(p2, goal))
					.Subscribe();
			}

			yield return TimeNode.Battle.Wait(0.5f);
			// The value changes only after the particles have had time to arrive.
			this.gauge.Value = newValue;
			battle.State = BattleLogicState.Action;
		}

		private IEnumerator GoToGauge(ParticleSystem ps, Vector3 goal)
		{
			ParticleSystem.Particle[] particles = new ParticleSystem.Particle[ps.main.maxParticles];
			// Only the first count entries are live, so only those are moved and written back.
			int count = ps.GetParticles(particles);
			Vector3[] starts = particles.Select(p => p.position).ToArray();

			float length = 0.5f;
			for (float time = 0f; time < length; time += TimeNode.Battle.Delta)
			{
				float t = time / length;
				for (int i = 0; i < count; i++)
				{
					ParticleSystem.Particle p = particles[i];

					Vector3 dir = starts[i].normalized;
					// Doubling y biases the curve vertically, e.g. start (1,1,0) becomes direction
					// about (0.45,0.89,0), passed to CurveUtil.Cubic with the particle's velocity.
					dir = new Vector3(dir.x, dir.y * 2f, dir.z).normalized;
					p.position = CurveUtil.Cubic(starts[i], goal, p.velocity, -dir * 100f, t);

					particles[i] = p;
				}
				ps.SetParticles(particles, count);
				yield return null;
			}

			// The loop ends before t reaches 1, so particles are snapped to goal and stopped here.
			for (int i = 0; i < count; i++)
			{
				ParticleSystem.Particle p = particles[i];
				p.position = goal;
				p.velocity = Vector3.zero;
				particles[i] = p;
			}
			ps.SetParticles(particles, count);
		}
	}
}

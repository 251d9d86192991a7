/*
 * Splits a battle's playable commands into groups and plays each group as Unity coroutines,
 * driving voice, camera, blackout, guardian cut-ins, action playback, status-effect animations and
 * the return of units to their places. The constructor builds the groups once. Play walks them in
 * order and runs every command of a group at the same time through UniRx. A shared array of hit
 * flags lets each command start only after the one before it has landed its hit. Every stage
 * checks the cancellation token and stops early when it is set.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GeServerAgent.Model.Entity.Define;
using Spine.Unity;
using UniRx;

namespace Gemini
{
	public class BattleLogicPlayer
	{
		/// <summary>
		/// Starts with one empty group so Last() is always valid while building; Play skips empty
		/// groups.
		/// </summary>
		private List<List<BattleCommand>> commandGroups = new List<List<BattleCommand>>() { new List<BattleCommand>() };

		//-------------------------------------------------------------------------------
		#region Constructor

		public BattleLogicPlayer(List<BattleCommand> cmds, BattleModel battle)
		{
			// Example: A(ally, sync), B(ally, sync), C(enemy, no sync), D(enemy, sync) gives [],
			// [A,B], [C], [], [D], because A and D each meet an empty last group and open a new
			// one.
			foreach (var cmd in cmds.Where(cmd => cmd.CanPlay))
			{
				if (!cmd.CanSync(battle.IsSkipping, battle.IsSimpleBurstEffect))
				{
					// 同時に演出できないコマンドは単独で演出する
					commandGroups.Add(new List<BattleCommand>() { cmd });
					// The trailing empty group stops the next command from joining the solo group.
					commandGroups.Add(new List<BattleCommand>());
				}
				else if (commandGroups.Last().Count > 0 && commandGroups.Last().Last().User.IsEnemy == cmd.User.IsEnemy)
				{
					// 一つ前と陣営が同じなら同時に演出可能
					commandGroups.Last().Add(cmd);
				}
				else
				{
					// 一つ前と陣営が違うなら異なるグループにする
					commandGroups.Add(new List<BattleCommand>() { cmd });
				}
			}
		}

		#endregion
		//-------------------------------------------------------------------------------
		#region Play

		public IEnumerator Play(BattleModel battle, CancellationToken token)
		{
			foreach (var group in commandGroups)
			{
				if (group.Count == 0)
					continue;

				var firstCommand = group.First();

				// Only the first command's user picks the side whose layer is raised for the whole
				// group; a group led by a userless command skips this.
				if (firstCommand.User != null)
				{
					foreach (var u in (firstCommand.User.IsAlly ? battle.Characters : battle.Enemies))
					{
						u.ActiveLayer = true;
					}
				}

				// Status effects are merged and played once around the whole group only when
				// skipping and the group holds more than one command; otherwise each command plays
				// its own.
				var skipEffect = battle.IsSkipping && group.Count > 1;

				if (skipEffect)
				{
					// Aggregate folds every list into the first one through Merge, so the first
					// command's list is changed in place.
					var statusEffects = group.Select(cmd => cmd.Result.GetPrevStatusEffects()).Aggregate((x, y) => Merge(x, y));
					yield return PlayStatusEffects(battle, statusEffects, token);
					if (token.IsCancellationRequested)
						yield break;
				}

				// Shared by every command coroutine in the group: entry i is set by command i's
				// hit callback, and command i+1 waits on it.
				var lastHits = Enumerable.Repeat(false, group.Count).ToArray();

				var actions = group.Select((cmd, i) =>
				{
					return Observable.FromCoroutine(_ => PlayCommand(cmd, battle, i, lastHits, skipEffect, token));
				});

				yield return Observable.WhenAll(actions).StartAsCoroutine();
				if (token.IsCancellationRequested)
					yield break;

				if (skipEffect)
				{
					var statusEffects = group.Select(cmd => cmd.Result.GetPostStatusEffects()).Aggregate((x, y) => Merge(x, y));
					yield return PlayStatusEffects(battle, statusEffects, token);
					if (token.IsCancellationRequested)
						yield break;
				}

				if (firstCommand.User != null)
				{
					foreach (var u in (firstCommand.User.IsAlly ? battle.Characters : battle.Enemies))
					{
						u.ActiveLayer = false;
					}
				}
			}

			yield return null;
		}

		/// <summary>
		/// Folds list1 into list0 by unit: a unit already in list0 receives the other entry's
		/// effects through its Add, and a new unit is appended, so each unit keeps one entry; list0
		/// is changed and returned.
		/// </summary>
		private List<BattleCommandResult.StatusEffect> Merge(List<BattleCommandResult.StatusEffect> list0, List<BattleCommandResult.StatusEffect> list1)
		{
			foreach (var x in list1)
			{
				var y = list0.FirstOrDefault(y => x.unit == y.unit);
				if (y == null)
				{
					list0.Add(x);
				}
				else
				{
					y.Add(x.statusEffects);
				}
			}
			return list0;
		}

		private IEnumerator PlayCommand(BattleCommand cmd, BattleModel battle, int index, bool[] lastHits, bool skipEffect, CancellationToken token)
		{
			// Command 0 starts at once. When skipping, later ones are staggered by 0.1 s per index
			// (index 3 waits 0.3 s); otherwise each waits for the previous command's hit.
			if (index > 0)
			{
				if (skipEffect)
				{
					yield return TimeNode.Battle.Wait(0.1f * index, token);
				}
				else
				{
					yield return new WaitUntil(() => lastHits[index - 1] || token.IsCancellationRequested);
				}

				if (token.IsCancellationRequested)
					yield break;
			}

			if (cmd.IsMedalCommand && cmd.User.Resource.HasUnitResource)
			{
				// Burst medals pick voice 07 or 08, attack medals 05 or 06, heal medals 01 or 02,
				// and any other medal 03 or 04, each with even odds.
				var voiceType = (cmd.Medal.IsBurstMedal) ? (RandomUtil.Bool(0.5f) ? VoiceType.BattleEffect08 : VoiceType.BattleEffect07)
					: (cmd.Medal.BattleMedalType == BattleMedalType.Attack) ? (RandomUtil.Bool(0.5f) ? VoiceType.BattleEffect06 : VoiceType.BattleEffect05)
					: (cmd.Medal.BattleMedalType == BattleMedalType.Heal) ? (RandomUtil.Bool(0.5f) ? VoiceType.BattleEffect02 : VoiceType.BattleEffect01)
					: (RandomUtil.Bool(0.5f) ? VoiceType.BattleEffect04 : VoiceType.BattleEffect03);

				cmd.User.PlayVoice(voiceType);
			}

			// && binds tighter than ||, so guardian commands always show the name, while burst
			// medals show it unless simple burst mode meets a short effect; the same test later
			// hides it.
			if (cmd.IsGuardianCommand || cmd.IsBurstMedalCommand && (!battle.IsSimpleBurstEffect || !cmd.HasShortEffect))
			{
				battle.View.ShowBurstSkillName(cmd.Medal.Name);
			}

			// カメラのセットアップ
			if (cmd.IsBurstMedalCommand && cmd.User.IsAlly)
			{
				// Full ally burst: the camera follows the user at cut-in zoom, waits 0.5 s, then
				// plays the burst reaction for 1.5 s before it is disposed.
				if (!battle.IsSimpleBurstEffect || !cmd.HasShortEffect)
				{
					battle.Camera.Target = () => cmd.User.Node.PositionConsiderMultiple(cmd.User);
					battle.Camera.Zoom = battle.Camera.DefaultCutinZoom;
					yield return TimeNode.Battle.Wait(0.5f, token);

					if (token.IsCancellationRequested)
						yield break;

					using (var reaction = BattleActionPlayer.Play(battle, cmd.User, cmd.User.Resource.Reactions.GetEffect(BattleUnitReactions.Type.Burst), true, new BattleActionPlayer.TwoForOneActionFlags(cmd.User.Node.IsTwoForOne, false, false)))
					{
						yield return TimeNode.Battle.Wait(1.5f, token);
					}

					if (token.IsCancellationRequested)
						yield break;
				}
			}

			battle.Camera.ResetCamera();

			// 必殺不使用の時は、使用者以外を暗転させる
			GameObject cutin = null;
			// Blackout is turned on only here, and turned off at the end under the same condition
			// written in its negated form.
			if (!battle.IsSimpleBurstEffect || !cmd.HasShortEffect)
			{
				yield return PlayBlackout(battle, cmd, true, token);

				if (token.IsCancellationRequested)
					yield break;
			}

			// ガーディアンの場合
			if (cmd.IsGuardianCommand)
			{
				// ガーディアンのオブジェクトを生成
				cutin = UnityEngine.Object.Instantiate(cmd.Guardian.SpineAnimation, battle.Field.Transform);
				// The guardian is placed at the group centre, faces the main camera, loops
				// "stand", starts fully transparent and fades in over 0.25 s.
				battle.Model.World.SetGroup(cutin.transform, SceneWorld.Group.Character, false);
				cutin.GetComponent<MeshRenderer>().sortingOrder = 1024; // どの剣より前面へ
				cutin.transform.position = battle.Field.GroupCenter;
				cutin.transform.rotation = Camera.main.transform.rotation;
				var skelton = cutin.GetComponent<Spine.Unity.SkeletonAnimation>();
				skelton.state.SetAnimation(0, "stand", true);
				skelton.skeleton.SetColor(new Color(1f, 1f, 1f, 0f));
				skelton.AttachTimer(TimeNode.Battle);
				yield return skelton.skeleton.FadeTo(1f, 0.25f, TimeNode.Battle, token);

				if (token.IsCancellationRequested)
					yield break;
			}

			// 勲章名の表示
			if (cmd.IsMedalCommand)
			{
				battle.View.ShowMedalLabel(cmd.User, cmd.Medal);
			}

			// 使用前の状態異常
			if (!skipEffect)
			{
				yield return PlayStatusEffects(battle, cmd.Result.GetPrevStatusEffects(), token);

				if (token.IsCancellationRequested)
					yield break;
			}

			// Null-conditional because userless status-effect commands reach this point.
			cmd.User?.Wait(BattleUnit.WaitType.Stop);

			// アクション再生
			if (cmd.IsGuardianCommand)
			{
				// Guardian actions have no real user, so they use index (-1, false), the cut-in as
				// their only object and the support attribute.
				using (var player = new BattleActionPlayer(battle, cmd.Result, cmd.Effect, index, null))
				{
					yield return player.Play(
						new BattleUnitIndex(-1, false),
						new GameObject[] { cutin },
						BattleAttribute.Support,
						() => { lastHits[index] = true; },
						TimeNode.Battle,
						token: token);
				}
			}
			else if (cmd.IsStatusEffectCommand && cmd.User == null)
			{
				using (var player = new BattleActionPlayer(battle, cmd.Result, cmd.Effect, index, null))
				{
					yield return player.Play(null, () => { lastHits[index] = true; }, token: token);
				}
			}
			else if (cmd.User.Node.IsTwoForOne && cmd.SubEffect != null)
			{
				// Two-for-one units run the main and sub effects at the same time; only the main
				// player sets the hit flag and gets a hit sound.
				using (var player = new BattleActionPlayer(battle, cmd.Result, cmd.Effect, index, cmd.SubEffect))
				using (var subPlayer = new BattleActionPlayer(battle, cmd.Result, cmd.SubEffect, index, cmd.SubEffect))
				{
					player.HitParticleSystem = cmd.Effect.GetHitParticleSystem(cmd.User.BattleAttribute);
					player.HitSe = cmd.Effect.GetHitSe(cmd.User.BattleAttribute);
					subPlayer.HitParticleSystem = cmd.SubEffect.GetHitParticleSystem(cmd.User.BattleAttribute);

					var action = Observable.FromCoroutine(_ => player.Play(
						cmd.User.Index, 
						cmd.User.Node.Objects, 
						cmd.User.BattleAttribute, 
						() => { lastHits[index] = true; }, 
						cmd.User.Timer, 
						twoForOneActionFlags: new BattleActionPlayer.TwoForOneActionFlags(false, true, false), 
						token: token));
					var subAction = Observable.FromCoroutine(_ => subPlayer.Play(
						cmd.User.Index, 
						cmd.User.Node.Objects, 
						cmd.User.BattleAttribute, 
						null, 
						cmd.User.Timer, 
						twoForOneActionFlags: new BattleActionPlayer.TwoForOneActionFlags(false, true, true), 
						token: token));

					yield return Observable.WhenAll(action, subAction).ToYieldInstruction();
				}
			}
			else
			{
				// In simple burst mode the short effect is preferred when present, but hit
				// particles and sound still come from the full effect.
				var effect = !battle.IsSimpleBurstEffect ? cmd.Effect : (cmd.ShortEffect ?? cmd.Effect);

				using (var player = new BattleActionPlayer(battle, cmd.Result, effect, index, null))
				{
					player.HitParticleSystem = cmd.Effect.GetHitParticleSystem(cmd.User.BattleAttribute);
					player.HitSe = cmd.Effect.GetHitSe(cmd.User.BattleAttribute);
					yield return player.Play(cmd.User, () => { lastHits[index] = true; }, token);
				}
			}

			if (token.IsCancellationRequested)
				yield break;

			if (cmd.IsGuardianCommand || cmd.IsBurstMedalCommand && (!battle.IsSimpleBurstEffect || !cmd.HasShortEffect))
			{
				battle.View.HideBurstSkillName();
				yield return TimeNode.Battle.Wait(0.4f, token);

				if (token.IsCancellationRequested)
					yield break;
			}
			
			// The user is moved back to its origin in 0.1 s per unit of distance (5 units away
			// takes 0.5 s); a two-for-one pair moves both objects to the origin plus their own
			// offsets at once.
			if (cmd.User != null)
			{
				// 使用者を元に戻す
				var userNode = cmd.User.Node.GetObject(0);
				if (userNode != null)
				{
					var origin = battle.Field.GetOrigin(cmd.User.Index);
					var d = Vector3.Distance(origin, userNode.transform.position);
					if (cmd.User.Node.IsTwoForOne && cmd.User.Node.GetObject(1) != null)
					{
						var a = Observable.FromCoroutine(_ => userNode.transform.MoveTo(origin + cmd.User.Node.OriginOffsets[0], d * 0.1f, TimeNode.Battle, token));
						var b = Observable.FromCoroutine(_ => cmd.User.Node.GetObject(1).transform.MoveTo(origin + cmd.User.Node.OriginOffsets[1], d * 0.1f, TimeNode.Battle, token));
						yield return Observable.WhenAll(a, b).ToYieldInstruction();
					}
					else
					{
						yield return userNode.transform.MoveTo(origin, d * 0.1f, TimeNode.Battle, token);
					}
				}

				cmd.User.Wait(BattleUnit.WaitType.ActionEffect);
			}

			// 使用後の状態異常
			if (!skipEffect)
			{
				yield return PlayStatusEffects(battle, cmd.Result.GetPostStatusEffects(), token);

				if (token.IsCancellationRequested)
					yield break;
			}

			// The cut-in fades out over 0.25 s and is destroyed afterwards; the null check covers
			// an object destroyed during the fade.
			if (cmd.IsGuardianCommand && cutin != null)
			{
				var skelton = cutin.GetComponent<Spine.Unity.SkeletonAnimation>();
				yield return skelton.skeleton.FadeTo(0f, 0.25f, TimeNode.Battle, token);

				if (cutin != null)
					UnityEngine.Object.Destroy(cutin);

				if (token.IsCancellationRequested)
					yield break;
			}

			if (cmd.IsBurstMedalCommand)
			{
				cmd.User.BurstGage = 0;
				cmd.User.BurstGage = cmd.TriggerAbilityBurstValue;
			}

			// 暗転を解除する
			if (!(battle.IsSimpleBurstEffect && cmd.HasShortEffect))
			{
				yield return PlayBlackout(battle, cmd, false, token);
			}
		}

		/// <summary>
		/// Runs as many steps as the longest effect list; step k plays every unit's k-th effect
		/// together. Example: U1 with 3 effects and U2 with 1 play both at step 0 and only U1 at
		/// steps 1 and 2. An empty list returns at once.
		/// </summary>
		private IEnumerator PlayStatusEffects(BattleModel battle, List<BattleCommandResult.StatusEffect> statusEffects, CancellationToken token)
		{
			if (statusEffects.Count == 0)
				yield break;

			var stepCount = statusEffects.Max(x => x.statusEffects.Count());
			for (var step = 0; step < stepCount; step++)
			{
				yield return PlayStatusEffect(battle, statusEffects, step, token);

				if (token.IsCancellationRequested)
					yield break;
			}
		}

		private IEnumerator PlayStatusEffect(BattleModel battle, List<BattleCommandResult.StatusEffect> statusEffects, int step, CancellationToken token)
		{
			var isAudioEnabled = true;

			var actions = new List<IObservable<Unit>>();
			// Units are played in index order and dead units are skipped; only the first living
			// unit of a step plays audio, so each step makes one sound.
			foreach (var se in statusEffects.Where(x => step < x.statusEffects.Count).OrderBy(x => x.unit.Index))
			{
				if (se.unit.IsDead)
					continue;

				// Copied before the lambda because the coroutine runs later, after isAudioEnabled
				// has been cleared.
				var audioEnabled = isAudioEnabled;
				actions.Add(Observable.FromCoroutine(_ => PlayStatusEffect(battle, se.unit, se.statusEffects[step], audioEnabled, token)));
				isAudioEnabled = false;
			}

			if (actions.Count > 0)
				yield return Observable.WhenAll(actions).StartAsCoroutine();
		}

		private IEnumerator PlayStatusEffect(BattleModel battle, BattleUnit unit, BattleStatusEffectSubType statusEffect, bool isAudioEnabled, CancellationToken token)
		{
			// With no resource for the effect, nothing plays and no add-status event is raised.
			var effect = battle.Resource.StatusEffectResource.Find(statusEffect);
			if (effect == null)
			{
				yield break;
			}

			unit.InvokeAddStatusEffectEvent(statusEffect);

			using (
				var player = BattleActionPlayer.Play(battle, unit, effect.data, true, new BattleActionPlayer.TwoForOneActionFlags(unit.Node.IsTwoForOne, false, false)))
			{
				player.IsAudioEnabled = isAudioEnabled;
				// Polls once per frame until playback ends; on cancel it stops the player before
				// leaving.
				while (player != null && player.IsPlaying)
				{
					if (token.IsCancellationRequested)
					{
						player.Stop();
						yield break;
					}
					yield return null;
				}
			}
		}


		/// <summary>
		/// Does nothing without a medal or with blackout type None. The background fades to black
		/// when enabling and to white when disabling, over 0.5 s.
		/// </summary>
		private IEnumerator PlayBlackout(BattleModel battle, BattleCommand cmd, bool enabled, CancellationToken token)
		{
			if (cmd.Medal == null || cmd.Medal.BlackoutType == BurstSkillBlackoutType.None)
				yield break;
			
			// 一旦背景を黒くする
			battle.ChangeBackgroundColor(enabled ? Color.black : Color.white, 0.5f);


			Predicate<BattleUnit> isUser = u => u == cmd.User;
			Predicate<BattleUnit> isTarget = u => cmd.Result.GetAllStepResults().Any(r => u == r.Unit);
			// The user's side means allies for guardian or ally-user commands and enemies
			// otherwise.
			Predicate<BattleUnit> isAlly = u => cmd.IsGuardianCommand || cmd.User.IsAlly ? u.IsAlly : u.IsEnemy;

			var units = battle.Characters.Concat(battle.Enemies).Where(u => u.IsAlive);
			IEnumerable<BattleUnit> targetUnits = null;

			// User dims every living unit except the user and the targets; AllyNotUser dims the
			// user's side except the user; Enemy dims the other side except the targets; All
			// leaves units alone.
			switch (cmd.Medal.BlackoutType)
			{
				case BurstSkillBlackoutType.User:			// 使用者以外暗転
					targetUnits = units.Where(u => !isUser(u) && !isTarget(u));
					break;

				case BurstSkillBlackoutType.AllyNotUser:	// 使用者以外の味方暗転
					targetUnits = units.Where(u => !isUser(u) && isAlly(u));
					break;

				case BurstSkillBlackoutType.Enemy:			// 敵暗転
					targetUnits = units.Where(u => !isAlly(u) && !isTarget(u));
					break;

				case BurstSkillBlackoutType.All:			// 全暗転
					break;
			}

			// All, or any unlisted type, only waits out the 0.5 s background fade.
			if (targetUnits == null)
			{
				yield return TimeNode.Battle.Wait(0.5f, token);
				yield break;
			}

			// Enabling fades each chosen unit's effect color from white to clear black, and
			// disabling reverses it, over 0.5 s on the battle timer.
			var from = enabled ? Color.white : new Color(0f, 0f, 0f, 0f);
			var to = enabled ? new Color(0f, 0f, 0f, 0f) : Color.white;

			var actions = targetUnits.Select(u =>
			{
				return Observable.FromCoroutine(_ =>
				{
					var curve = new CurveUtil.Curve<Color>(t => Color.Lerp(from, to, t));
					return CoroutineUtil.Move(color => u.EffectColor = color, curve, 0.5f, timer: () => TimeNode.Battle.Delta, token: token);
				});
			});

			// Dimmed units are held in the Stop wait state, and released to ActionEffect when the
			// blackout ends.
			foreach (var u in targetUnits)
			{
				if (enabled)
				{
					u.Wait(BattleUnit.WaitType.Stop);
				}
				else
				{
					u.Wait(BattleUnit.WaitType.ActionEffect);
				}
			}

			yield return Observable.WhenAll(actions).StartAsCoroutine();
		}

		#endregion
	}
}

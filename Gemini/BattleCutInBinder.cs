/*
 * Drives the battle screen's cut-in presentations from a BattleModel: Bind subscribes to the
 * model's state and View streams and adds every subscription to Disposables. When the state first
 * reaches Start, it plays the start cut-in, or skips it under an active tutorial, and then sets
 * TurnStartAnim. Each TurnStartAnim plays an optional raid pursuit animation and then the
 * turn-number cut-in before setting Standby, so this binder is what moves the battle through those
 * states. Medal skill labels, the burst skill name, timed messages and the change transition
 * respond to View events, and animator speeds follow TimeNode.BattleUI.Scale.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.BattleMedal;
using GeServerAgent.Model.Service;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using static Gemini.Util;
using Gemini.UI.Anim;

namespace Gemini
{
	public class BattleCutInBinder : DeployerBinder
	{
		//カットイン用
		private const int _labelSlideValue = 54;
		[SerializeField]
		private GameObject medalLabelPrefab;
		[SerializeField]
		private GameObject medalCutin;
		[SerializeField]
		private GameObject startCutinAnim;
		[SerializeField]
		private GameObject bossCutinAnim;
		[SerializeField]
		private GameObject bigBossCutinAnim;
		[SerializeField]
		private GameObject raidBossCutinAnim;
		[SerializeField]
		private Image bossImage;
		[SerializeField]
		private Image bigBossImage;
		[SerializeField]
		private Image raidBossImage;
		/// <summary>
		/// Labels currently on screen, oldest first: ShowMedalLabel appends and PopMedalLabel
		/// removes from index 0, so both ends must keep that order.
		/// </summary>
		private List<MedalSkillLabel> medalLabels = new List<MedalSkillLabel>();
		[SerializeField]
		private GameObject messageCutin;
		[SerializeField]
		private Text messageText;
		/// <summary>
		/// Three turn cut-ins chosen by how many digits the turn number has (see TurnCutinAnim), so
		/// this array needs at least three entries.
		/// </summary>
		[SerializeField]
		private BattleTurnAnimation[] turnCutinAnims;
		[SerializeField]
		private UnitRarityIconSet unitRarityIconSet;
		[SerializeField]
		private CanvasGroup burstMedalSkillLabel;
		[SerializeField]
		private Text burstMedalSkillLabelText;
		//変転の章用
		[SerializeField]
		private Image changeTransitionImagePrefab;
		/// <summary>
		/// Created from changeTransitionImagePrefab on the first ShowChangeTransition and reused
		/// afterwards.
		/// </summary>
		private Image changeTransitionImage;
		[SerializeField]
		private RaidBossPursueAnimation pursueAnimation;
		[SerializeField]
		private GameObject escapeAnimationPrefab;
		/// <summary>
		/// A single escape animation instance, created lazily by whichever of the OnEscapeAnimation
		/// handler or ShowChangeTransition runs first, and shared by both.
		/// </summary>
		private GameObject escapeAnimationInstance;

		[SerializeField]
		private Image cutInImage;

		public override void Bind(SceneModel model)
		{
			this.SceneModel = model;
			BattleModel battle = this.SceneModel.FindModel<BattleModel>();

			// Under an active tutorial the start cut-in is skipped; First() reacts only to the
			// first Start, and DelayFrame(1) sets the next state one frame later instead of while
			// the Start notification is still being delivered.
			if (TutorialService.Instance.IsTutorialActive()) {
				battle.OnState
					.Where(s => s == BattleLogicState.Start)
					.First()
					.DelayFrame(1)
					.Subscribe(_ =>
				{
					//開始カットインをせず、ターン開始演出に移行する
					battle.State = BattleLogicState.TurnStartAnim;
				}).AddTo(Disposables);
			} else {
				// SelectMany waits for PlayStartCutin's sequence to emit, about three seconds of
				// BattleUI time, before moving to TurnStartAnim.
				battle.OnState
					.Where(s => s == BattleLogicState.Start)
					.First()
					.SelectMany(_ => PlayStartCutin(battle))
					.Subscribe(_ =>
					{
						//ターン開始演出
						battle.State = BattleLogicState.TurnStartAnim;
					}).AddTo(Disposables);
			}

			//-------------------
			// View
			//-------------------
			battle.View.OnShowMedalLabel
				.Subscribe(x => ShowMedalLabel(x.unit, x.medalEntity))
				.AddTo(Disposables);

			battle.View.OnHideMedalLabel
				.Subscribe(x => HideLabel())
				.AddTo(Disposables);

			battle.View.OnShowBurstSkillName
				.Subscribe(name => ShowBurstSkillName(name))
				.AddTo(Disposables);

			battle.View.OnHideBurstSkillName
				.Subscribe(name => HideBurstSkillName())
				.AddTo(Disposables);

			// ShowMessage is a coroutine that SelectMany runs as an observable; the empty
			// Subscribe is needed because nothing runs until something subscribes.
			battle.View.OnShowMessage
				.SelectMany(msg => ShowMessage(msg))
				.Subscribe(_ => {})
				.AddTo(Disposables);

			// The bool carried by this event reaches ShowChangeTransition as its reverse argument.
			battle.View.OnShowChangeTransition
				.SelectMany(toValue => ShowChangeTransition(battle, toValue))
				.Subscribe(_ => {})
				.AddTo(Disposables);

			battle.OnEscapeAnimation
				.Subscribe(s => {
					// ShowChangeTransition may already have created this instance and parented it
					// under the transition image.
					if (escapeAnimationInstance == null) {
						escapeAnimationInstance = Instantiate(escapeAnimationPrefab, this.transform);
					}
					//戦闘動作倍率の適用
					Animator anim = escapeAnimationInstance.GetComponent<Animator>();
					if (anim != null)
					{
						anim.speed = TimeNode.BattleUI.Scale;
					}

					escapeAnimationInstance.SetActive(true);
				})
				.AddTo(Disposables);

			//ターン開始演出を行うイベント
			battle.OnState
				.Where(s => s == BattleLogicState.TurnStartAnim)
				.SelectMany(s =>
				{
					//レイドかつ追撃ターンならば追撃演出を行う
					if (battle.IsPursuitTarn && RaidService.Instance.IsLimitedRaid())
					{
						// The pursuit animation runs only on a pursuit turn of a limited raid;
						// otherwise a single Unit is returned at once so the turn cut-in still
						// follows. Unlike the Start handlers this chain has no First(), so it
						// repeats on every TurnStartAnim.
						return PursueAnim();
					}
					else
					{
						//go to next logic
						return Observable.Return(Unit.Default).Do(_ => {});
					}
				})
				.SelectMany(_ => TurnCutinAnim())
				.Subscribe(_ =>
				   {
					   //ターン開始演出完了イベント
					   battle.State = BattleLogicState.Standby;
				   }).AddTo(Disposables);
		}

		/// <summary>
		/// Shows the turn-number cut-in, waits 2 seconds on TimeNode.BattleUI, then deactivates
		/// every turn cut-in; the Do steps run only when the sequence is subscribed, not when this
		/// method is called.
		/// </summary>
		private IObservable<Unit> TurnCutinAnim()
		{
			var battle = this.SceneModel.FindModel<BattleModel>();

			return Observable.Return(Unit.Default)
				.Do(_ =>
				{
					// Raid battles show CurrentTurn, other battles TotalTurn.
					int turn = battle.Context.IsRaid ? battle.CurrentTurn : battle.TotalTurn;
					// Chooses the cut-in by digit count: turn 7 gives 0, 42 gives 1, 150 gives 2,
					// and 1000 or more also gives 2.
					int Index = (turn < 10 ? 0 : (turn < 100 ? 1: 2));
					BattleTurnAnimation turnCutin = turnCutinAnims[Index];

					turnCutin.SetTurnNumber(turn);
					//戦闘動作倍率の適用
					if (turnCutin.Anim != null)
					{
						turnCutin.Anim.speed = TimeNode.BattleUI.Scale;
					}

					turnCutin.gameObject.SetActive(true);
				})
				.Delay(2f, TimeNode.BattleUI)
				.Do(_ =>
				{
					// Hides all entries, not only the one shown, so no turn cut-in stays visible.
					foreach(var turnAnim in turnCutinAnims) {
						turnAnim.gameObject.SetActive(false);
					}
				});
		}

		/// <summary>
		/// Shows the pursuit animation with the ally squad number for 2 seconds of BattleUI time,
		/// then hides it.
		/// </summary>
		private IObservable<Unit> PursueAnim()
		{
			var battle = this.SceneModel.FindModel<BattleModel>();

			return Observable.Return(Unit.Default)
				.Do(_ =>
				{
					// Deactivating before the setup means the later SetActive(true) always
					// switches it from hidden to shown, even if it was left active.
					pursueAnimation.gameObject.SetActive(false);
					pursueAnimation.SetSquadNumber(battle.Context.AllyBattleSquad.SquadNumber);
					//戦闘動作倍率の適用
					Animator tAninator = pursueAnimation.GetComponent<Animator>();
					if (tAninator != null)
					{
						tAninator.speed = TimeNode.BattleUI.Scale;
					}
					pursueAnimation.gameObject.SetActive(true);
				})
				.Delay(2f, TimeNode.BattleUI)
				.Do(_ =>
				{
					pursueAnimation.gameObject.SetActive(false);
				});
		}

		//--------------------------------------------
		// カットイン
		//--------------------------------------------
		private void PopMedalLabel()
		{
			// Nothing to remove when no label is shown.
			if (medalLabels.Count == 0)
			{
				return;
			}

			// The oldest label leaves the list at once, so later calls no longer see it, while its
			// fade-out keeps running.
			MedalSkillLabel label = medalLabels[0];
			medalLabels.RemoveAt(0);
			label.SetAlpha(0, 0.25f);

			// Each LateUpdate checks whether the fade has reached exactly 0 and then destroys the
			// label; AddTo(label.gameObject) ends this check once the label object is destroyed.
			label.LateUpdateAsObservable()
				.Subscribe(_ =>
				{
					if (label.Alpha == 0)
					{
						Destroy(label.gameObject);
					}
				}).AddTo(label.gameObject);
		}

		private void SlideMedalLabel()
		{
			// Moves each existing label down from the prefab's anchored position by 54 units per
			// place counted from the end: with two labels, index 0 goes 108 below and index 1 goes
			// 54 below, over 0.25 seconds.
			RectTransform lt = medalLabelPrefab.GetComponent<RectTransform>();
			for (int i = 0; i < medalLabels.Count; ++i)
			{
				medalLabels[i].SetPosition(lt.anchoredPosition - new Vector2(0, (medalLabels.Count - i) * _labelSlideValue), 0.25f);
			}
		}

		/// <summary>
		/// 発動者の名前を表示する
		/// </summary>
		private void ShowMedalLabel(BattleUnit unit, MedalEntity medalEntity) //Skill | medal
		{
			// Slides the existing labels down before adding, leaving the prefab's own position
			// free for the new label.
			SlideMedalLabel();
			MedalSkillLabel skillLabel = Instantiate(medalLabelPrefab, medalCutin.transform).GetComponent<MedalSkillLabel>();

			skillLabel.InitLabel(medalEntity.Name, unit.IsEnemy);
			skillLabel.SetAlpha(1, 0.25f);

			// Allies get an icon built from rarity, battle attribute and burst-level-max state;
			// other units only get their resource icon sprite on MonsterIcon.
			if (unit.IsAlly)
			{
				var entity = unit.Entity.GetUnit();
				unitRarityIconSet.SetIcon(skillLabel.Icon, unit.Resource.Icon, entity.Rarity, entity.BattleAttribute, entity.IsBurstLevelMax);
			}
			else
			{
				skillLabel.MonsterIcon.sprite = unit.Resource.Icon;
			}

			// Appended last so PopMedalLabel, which takes index 0, removes the oldest first.
			medalLabels.Add(skillLabel);
		}

		/// <summary>
		/// Hide all instances
		/// </summary>
		private void HideLabel()
		{
			// Each PopMedalLabel call removes one entry, so the loop ends with the list empty
			// while the removed labels finish fading.
			while (medalLabels.Count > 0)
			{
				PopMedalLabel();
			}
		}

		//--------------------------------------
		// バーストスキル名称
		//--------------------------------------

		void ShowBurstSkillName(string name)
		{
			burstMedalSkillLabelText.text = name;
			burstMedalSkillLabel.gameObject.SetActive(true);
			// Alpha is reset to 0 before FadeIn so the fade always starts from invisible, even if
			// a name was still shown.
			burstMedalSkillLabel.alpha = 0;

			burstMedalSkillLabel.Anim().FadeIn(0.25f)
				.Subscribe();
		}

		void HideBurstSkillName()
		{
			// The object is deactivated only after the fade-out emits.
			burstMedalSkillLabel.Anim().FadeOut(0.25f)
				.Subscribe(_ =>
				{
					burstMedalSkillLabel.gameObject.SetActive(false);
				});
		}

		/// <summary>
		/// Applies the sprite at native size and anchors it at the bottom, top or centre of its
		/// parent with a matching pivot; other position types leave the anchors as they were.
		/// </summary>
		private void SetImagePosition(Image image, Sprite sprite, ResourcePositionType posType)
		{

			image.sprite = sprite;
			image.SetNativeSize();

			RectTransform imageRect = image.rectTransform;
			Vector2 position;

			switch (posType)
			{

				case ResourcePositionType.Bottom:
					imageRect.anchorMin = position = imageRect.anchorMax = imageRect.pivot = new Vector2(0.5f, 0.0f);
					break;
				case ResourcePositionType.Top:
					imageRect.anchorMin = position = imageRect.anchorMax = imageRect.pivot = new Vector2(0.5f, 1.0f);
					break;
				case ResourcePositionType.Center:
					imageRect.anchorMin = position = imageRect.anchorMax = imageRect.pivot = new Vector2(0.5f, 0.5f);
					break;
			}

			// Keeps the horizontal offset and clears the vertical one; for Bottom this puts the
			// sprite's bottom edge on the parent's bottom edge.
			imageRect.anchoredPosition = new Vector2(imageRect.anchoredPosition.x, 0);
		}

		/// <summary>
		/// Used for enemies with a unit resource: stretches the image to the parent's full height
		/// (anchors 0 to 1, zero height delta) and keeps its aspect ratio, leaving the horizontal
		/// anchors and width unchanged.
		/// </summary>
		private void SetUnitImagePosition(Image image, Sprite sprite)
		{

			image.sprite = sprite;
			image.preserveAspect = true;

			RectTransform imageRect = image.rectTransform;
			imageRect.anchorMin = new Vector2(imageRect.anchorMin.x, 0);
			imageRect.anchorMax = new Vector2(imageRect.anchorMax.x, 1);

			imageRect.sizeDelta = new Vector2(imageRect.sizeDelta.x, 0);
		}

		/// <summary>
		/// 開始カットインの演出
		/// </summary>
		private IObservable<Unit> PlayStartCutin(BattleModel battle)
		{
			// Stays the generic start cut-in when EnemyType is none of Boss, BigBoss or RaidBoss,
			// and then no enemy image is set.
			GameObject cutInAnim = startCutinAnim; //Start cutin

			// Chooses the boss with the smallest SquadMemberId, keeping the earlier one on a tie
			// because the comparison is strict, or the first enemy when there is no boss; Enemies
			// must not be empty, since First() would throw.
			var enemy = battle.Enemies.Any(x => x.Entity.IsBoss)
				? battle.Enemies.Where(member => member.Entity.IsBoss).Aggregate((result, next) =>
					next.Entity.SquadMemberId < result.Entity.SquadMemberId ? next : result)
				: battle.Enemies.First();

			// Unit-resource enemies are centred, monsters use the position type looked up by their
			// id; the value is used only on the SetImagePosition path.
			ResourcePositionType posType = enemy.Resource.HasUnitResource
				? GeServerAgent.Model.Entity.Define.ResourcePositionType.Center
				: UnitService.Instance.GetMonsterResourcePositionType(enemy.Entity.Id.Value);

			switch (battle.EnemyType)
			{
				case BattleMapEnemyType.Boss:
					{
						cutInAnim = bossCutinAnim;

						if (enemy.Resource.HasUnitResource)
						{
							SetUnitImagePosition(bossImage, enemy.Resource.Image);
						}
						else
						{
							SetImagePosition(bossImage, enemy.Resource.Image, posType);
						}
						break;
					}
				case BattleMapEnemyType.BigBoss:
					{
						cutInAnim = bigBossCutinAnim;

						if (enemy.Resource.HasUnitResource)
						{
							SetUnitImagePosition(bigBossImage, enemy.Resource.Image);
						}
						else
						{
							SetImagePosition(bigBossImage, enemy.Resource.Image, posType);
						}
						break;
					}
				case BattleMapEnemyType.RaidBoss:
					{
						cutInAnim = raidBossCutinAnim;

						if (enemy.Resource.HasUnitResource)
						{
							SetUnitImagePosition(raidBossImage, enemy.Resource.Image);
						}
						else
						{
							SetImagePosition(raidBossImage, enemy.Resource.Image, posType);
						}
						break;
					}
			}

			//戦闘動作倍率の適用
			Animator anim = cutInAnim.GetComponent<Animator>();
			// Speed is set before the cut-in is activated, so it plays at the current battle UI
			// speed from its first frame.
			if (anim != null)
			{
				anim.speed = TimeNode.BattleUI.Scale;
			}

			// The image setup above runs when this method is called; the returned sequence waits 1
			// second, shows the cut-in for 2 seconds, then hides it and emits once, all on
			// TimeNode.BattleUI time.
			return Observable.Return(Unit.Default)	//STARTカットイン
				.Delay(1f, TimeNode.BattleUI)
				.Do(_ =>
				{
					cutInAnim.SetActive(true);
				}).Delay(2f, TimeNode.BattleUI).Do(_ =>
				{
					cutInAnim.SetActive(false);
				});
		}

		//--------------------------------------
		// メッセージ表示
		//--------------------------------------

		private IEnumerator ShowMessage(string message)
		{
			// The 2-second wait uses WaitForSeconds, so it follows Unity's scaled time rather than
			// TimeNode.BattleUI.
			messageText.text = message;
			messageCutin.SetActive(true);

			yield return new WaitForSeconds(2.0f);//2秒後に非表示

			messageCutin.SetActive(false);
		}

		private IEnumerator ShowChangeTransition(BattleModel battle, bool reverse)
		{
			// Instantiates the transition image once and gives it its own copy of the material, so
			// the shader writes below change only this instance and not the prefab's shared
			// material.
			if (changeTransitionImage == null) {
				changeTransitionImage = Instantiate(changeTransitionImagePrefab, transform);
				changeTransitionImage.material = Instantiate(changeTransitionImage.material);
			}

			// Shares the lazily created escape animation with the OnEscapeAnimation handler.
			if (escapeAnimationInstance == null) {
				escapeAnimationInstance = Instantiate(escapeAnimationPrefab, this.transform);
			}
			//戦闘動作倍率の適用
			Animator anim = escapeAnimationInstance.GetComponent<Animator>();
			if (anim != null)
			{
				anim.speed = TimeNode.BattleUI.Scale;
			}

			// 3000 is Unity's transparent render queue.
			changeTransitionImage.material.renderQueue = 3000;
			changeTransitionImage.material.SetFloat("_Expand", 1);
			changeTransitionImage.material.SetColor("_MainColor", new Color(0, 0, 0, 1));
			changeTransitionImage.material.SetFloat("_ExpandReverse", reverse ? 1 : 0);
			changeTransitionImage.material.SetFloat("_WaveRange", 0.7f);
			changeTransitionImage.material.SetFloat("_WaveCounter", 200f);
			changeTransitionImage.gameObject.SetActive(true);
			// On a reverse transition with ShowEscapeAnim set, the escape animation is shown and
			// moved under the transition image in the hierarchy.
			if (reverse && battle.ShowEscapeAnim) {
				escapeAnimationInstance.SetActive(true);
				escapeAnimationInstance.transform.SetParent(changeTransitionImage.transform);
			}

			// Over 0.6 seconds of Time.deltaTime, _Expand = |Lerp(-1, 0, t)| = 1 - t, for example
			// 0.75 at t = 0.25, reaching 0 at the end.
			yield return CoroutineUtil.Move(t =>
			{
				changeTransitionImage.material.SetFloat("_Expand", Mathf.Abs(Mathf.Lerp(-1, 0, t)));
			}, s => s, 0.6f, () => Time.deltaTime);

			// Not yielded, so the coroutine finishes when the expansion ends, and the escape
			// animation is hidden 1 second of BattleUI time later.
			Observable.ReturnUnit().Delay(1f, TimeNode.BattleUI)
				.Subscribe(x => {
					escapeAnimationInstance.gameObject.SetActive(false);
				});
		}
	}
}

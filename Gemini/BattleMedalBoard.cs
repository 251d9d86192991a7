/*
 * Shows one medal button per battle character and keeps the buttons in step with the battle
 * model's selection state. Initialize builds the buttons, subscribes to selection changes and
 * tutorial events, then runs UpdateMedal. A short tap toggles a medal in the shared SelectedMedal.
 * Each change places order-number images on the chosen medals, and once enough medals are chosen
 * the ordered commands go to the battle. Tutorial events can mask, focus and animate medals, or
 * call public methods of this board by name through reflection.
 */
using System.Collections.Generic;
using System.Linq;
using Gemini.Config;
using Gemini.Resource;
using Gemini.Resource.Cache;
using Gemini.Resource.Sound;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Battle;
using GeServerAgent.Model.Service;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Gemini.Scenario;
using UniRx;
using System.Reflection;

namespace Gemini
{
	public class BattleMedalBoard : MonoBehaviour
	{
		[SerializeField] private BattleMedalButton medalPrefab;
		[SerializeField] private GameObject layout;
		[SerializeField] private Image[] numbers = new Image[3];
		[SerializeField] private Canvas canvas;
		/// <summary>
		/// Slot i holds the button for battle.Characters[i]; AddMedal and UpdateMedal both depend
		/// on this alignment.
		/// </summary>
		private List<BattleMedalButton> medals = new List<BattleMedalButton>();
		private SelectedMedal selectedMedal;
		private BattleModel Battle;

		public bool IsBurstMedalSelectable { get; private set; }
		private float ShowBurstDelayInterval => 0.04f;

		/// <summary>
		/// Holds the last focus message so the restore event can undo it; it is cleared after the
		/// restore.
		/// </summary>
		private ScenarioFocusMedalBoard _cacheFocusMedalBoard;
		private IEnumerable<int> _hideMedals;
		/// <summary>
		/// Images reported by tutorial focus callbacks, grouped by animation type, are kept here
		/// until the focus animation event plays them.
		/// </summary>
		private Dictionary<ScenarioFocusAnimationType, List<Image>> _imageTable = new Dictionary<ScenarioFocusAnimationType, List<Image>>();
		
		public void Initialize(BattleModel battle)
		{
			var option = OptionService.Instance.OptionData;

			//ここから先はBattleModelで1回だけすればよい
			selectedMedal = battle.SelectedMedal;
			Battle = battle;
			var characterCount = battle.Characters.Count();
			for (var i = 0; i < characterCount; i++)
			{
				AddMedal(i);
			}

			// Every change to the selection re-places the order numbers and may commit the
			// command.
			selectedMedal.OnValueChanged.Subscribe(
				selectedMedal =>
				{
					OnSelectMedal(battle);
				});
			
			BindForTutorial(battle);

			UpdateMedal(battle);
		}

		public void RefreshBoard()
		{
			//medalをnumberから親にしているため、全不活性→再活性化
			for(int i = 0;i<numbers.Length;i++)
			{
				numbers[i].gameObject.SetActive(false);
				numbers[i].transform.SetParent(transform);
			}
			foreach(var button in medals)
			{
				Destroy(button.gameObject);
			}
			medals.Clear();

			var characterCount = Battle.Characters.Count();
			for(var i = 0; i < characterCount; i++)
			{
				AddMedal(i);
			}
		}

		/// <summary>
		/// index must equal medals.Count before the call, because the new button is read back as
		/// medals[index] right after it is added.
		/// </summary>
		public void AddMedal(int index)
		{
			var option = OptionService.Instance.OptionData;
			selectedMedal = Battle.SelectedMedal;

			medals.Add(Instantiate(medalPrefab, layout.transform));
			// Clicks are handled only while the battle is in the Command state.
			medals[index].Button.OnClickTimerAsObservable(1.0f).Where(_ => Battle.State == BattleLogicState.Command).Subscribe(

				//BattleMedalButtonがクリックされた挙動
				//各キャラのメダルにアクセスするときはindexを使ったほうがいい
				//user操作とindexの対象に齟齬が出る可能性がある
				clickTime =>
				{
					// A click time below 1.0 toggles the medal's selection; any other value opens
					// the detail dialog, which is skipped while a tutorial is active.
					if(clickTime < 1.0f)
					{
						if(!Battle.Tutorial.CanClickMedals)
						{
							return;
						}
						medals[index].PlayClickAnimation();
						// Toggle returning false is handled as a deselect, so the button goes back
						// to its burst or skill face.
						if(Battle.SelectedMedal.Toggle(Battle.Characters[index], medals[index].Medal))
						{
							SingletonMonoBehaviour<AudioManager>.Instance.PlaySe("se_564");
						}
						else
						{
							OnDeselectMedal(medals[index]);
							SingletonMonoBehaviour<AudioManager>.Instance.PlaySe("se_566");
						}
						return;
					}
					if (TutorialInfo.Instance.IsTutorialActive())
					{
						return;
					}
					SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(SystemSE.Button);
					Battle.View.ShowMedalDetailDialog(medals[index].Medal);
					return;
				}
			).AddTo(medals[index]);

			medals[index].IsShowMedalType = option.IsVisibleMedalTypeName;
			
		}
		/// <summary>
		/// Medalの盤面整理
		/// </summary>
		public void UpdateMedal(BattleModel battle)
		{
			//盤面に差異があるならリフレッシュ
			if(battle.Characters.Count != medals.Count)
			{
				RefreshBoard();
			}

			ResetOrderNumber();

			IsBurstMedalSelectable = false;

			// SetMedal reloads each button and resets it to the skill face, which matches clearing
			// IsBurstMedalSelectable above; dead characters' buttons are hidden but keep their
			// slot.
			for (var i = 0; i < medals.Count; i++)
			{
				var character = battle.Characters[i];
				medals[i].SetMedal(character);
				medals[i].gameObject.SetActive(!character.IsDead);
			}
		}

		// 勲章のタイプ名表示設定
		public void ShowMedalType(bool show)
		{
			foreach (var medal in medals)
			{
				medal.IsShowMedalType = show;
			}
		}

		public void OnSelectMedal(BattleModel battle)
		{
			RefreshOrderNumber();

			//メダルの数が動員できるメンバーの数より多くなった 
			var characterCount = selectedMedal.Medals.Count();
			var activeCharacterCount = battle.ActionableCharacterCount;
			// The command is committed only when the selected count reaches the actionable count.
			// For example, with two actionable characters the first pick only places a number, and
			// the second gives 2 >= 2, blocks further input and sends both commands sorted by
			// Order.
			if (characterCount >= activeCharacterCount && activeCharacterCount > 0)
			{
				//選択済みメダル以外選択不能に
				battle.View.CommandBlock = true;
				
				//そのなかでも選択番号ごとに分割
				battle.ComputeCommand(selectedMedal.Medals
					.OrderBy(m => m.Order)
					.Select(m => new BattleCommandEntity(m.BattleUnit.Entity, m.MedalEntity)));
			}
		}

		/// <summary>
		/// 全員分選択し終わる前にCancelした場合
		/// </summary>
		public void OnDeselectMedal(BattleMedalButton medal)
		{
			if (IsBurstMedalSelectable)
			{
				medal.ShowBurstMedal(0);
			}
			else
			{
				medal.ShowSkillMedal();
			}
		}

		public void SetOrderNumber(int orderNumber, BattleUnitIndex unitIndex)
		{
			// First throws if no button holds a unit with this index; orderNumber must be a valid
			// index into numbers, which has three slots by default.
			var parentImage = medals
				.Where(m => m.Unit != null)
				.First(m => m.Unit.Index == unitIndex)
				.ImageCenter;

			numbers[orderNumber].transform.position = parentImage.position;
			numbers[orderNumber].gameObject.transform.SetParent(parentImage);
			numbers[orderNumber].gameObject.SetActive(true);

			// Making it the last sibling draws the number above the medal image it is parented to.
			numbers[orderNumber].transform.SetAsLastSibling();
		}

		public void ResetOrderNumber()
		{
			foreach(var item in numbers)
			{
				item.gameObject.SetActive(false);
			}
		}

		public void RefreshOrderNumber()
		{
			ResetOrderNumber();
			foreach(var item in selectedMedal.Medals)
			{
				SetOrderNumber(item.Order, item.BattleUnit.Index);
			}
		}
		public void SetBurstMedalSelectable(bool isBurstMedalSelectable)
		{
			// Returning early on an unchanged value keeps the staggered reveal from being
			// replayed.
			if (IsBurstMedalSelectable == isBurstMedalSelectable)
			{
				return;
			}

			IsBurstMedalSelectable = isBurstMedalSelectable;

			var interval = 0f;
			// Only medals not yet selected switch faces. Each burstable one starts 0.04 s after
			// the one before, so the first three reveal at 0, 0.04 and 0.08 s.
			foreach (var medal in this.medals.Where(m => !this.selectedMedal.IsSelected(m.Unit)))
			{
				if (IsBurstMedalSelectable && medal.IsBurstable)
				{
					medal.ShowBurstMedal(interval);
					interval += ShowBurstDelayInterval;
				}
				else
				{
					medal.ShowSkillMedal();
				}
			}
		}
		
		// 奥義->技のアニメーションが再生中に更新されると発生
		public void HideBurstMedal()
		{
			if (medals == null)
				return;

			foreach(var medal in medals)
			{
				if (medal != null)
				{
					// 強制的に技表示に戻す
					medal.ShowSkillMedal();
				}
			}
		}
		
		/// <summary>
		/// Returns the slots 0 to 5 that are not in removeList; for example, {0, 2} gives {1, 3, 4,
		/// 5}. The Where is deferred, so removeList is read each time the result is enumerated.
		/// </summary>
		private IEnumerable<int> GetFiletrMedalIconList(IEnumerable<int> removeList)
		{
			return new List<int>() { 0, 1, 2, 3, 4, 5 }.Where(num => !removeList.Contains(num));
		}

		private void BindForTutorial(BattleModel battleModel)
		{
			BindForTutorialOldCommand(battleModel);
			BindForTutorialMedalBoard(battleModel);
			BindForTutorialBattleMedal(battleModel);
		}

		private void BindForTutorialMedalBoard(BattleModel battleModel)
		{
			// These subscriptions are tied to both this board and the battle model.
			battleModel.Tutorial.OnScenarioFocusMedalBoard.Subscribe(message =>
			{
				_cacheFocusMedalBoard = message;
				_cacheFocusMedalBoard.FocusMedalBoard(canvas);
			}).AddTo(this).AddTo(battleModel);

			battleModel.Tutorial.OnScenarioRestoreMedalBoard.Subscribe(_ =>
			{
				_cacheFocusMedalBoard?.RestoreMedalBoard();
				_cacheFocusMedalBoard = null;
			}).AddTo(this).AddTo(battleModel);
		}

		private void BindForTutorialBattleMedal(BattleModel battleModel)
		{
			battleModel.Tutorial.OnScenarioFocusBattleMedal.Subscribe(message =>
			{
				// Focus targets outside the current medal range are ignored.
				if (this.medals.Count > message.FocusTarget)
				{
					var find = this.medals[message.FocusTarget];

					find.ShowDisableMaskForTutorial(false);
					message.VisibleBattleMedalButton(find,sender => VisibleBattleMedalBoard(message, sender));
				}
				
			}).AddTo(this).AddTo(battleModel);
			
			battleModel.Tutorial.OnScenarioFocusBattleMedalAnimation.Subscribe(_ =>
			{
				// Only the first animation type in the table is played, and the table is cleared
				// when that animation completes. If the table is empty, the default pair with a
				// null list is passed.
				var cacheData = _imageTable.FirstOrDefault();
				ScenarioPlayerManager.Instance.Model.PlayImageAnimation(new ScenarioFocusAnimationMessage(cacheData.Key, cacheData.Value,()=> { _imageTable.Clear(); }));
			}).AddTo(this).AddTo(battleModel);

			
			battleModel.Tutorial.OnScenarioFocusBattleMedalAnimationStop.Subscribe(_ => 
			{
				ScenarioPlayerManager.Instance.Model.StopFocusAnimation();
			}).AddTo(this).AddTo(battleModel);

			battleModel.Tutorial.OnRemoveSquadNumberList.Subscribe(list =>
			{
				_hideMedals = GetFiletrMedalIconList(list);
				// Slots left after the filter that have a button get the tutorial mask, so the
				// listed slots are the ones that stay usable.
				_hideMedals.Where(num=> num< this.medals.Count).CallBackTarget(num=> this.medals[num].ShowDisableMaskForTutorial(true));
			}).AddTo(this).AddTo(battleModel);
		}

		private void VisibleBattleMedalBoard(ScenarioFocusBattleMedal message, Image img)
		{
			if (_imageTable.ContainsKey(message.AnimationType))
			{
				_imageTable[message.AnimationType].Add(img);
			}
			else
			{
				_imageTable.Add(message.AnimationType,new List<Image>{img});
			}
		}

		private void BindForTutorialOldCommand(BattleModel battleModel)
		{
			battleModel.Tutorial.OnInvokeMethod.Subscribe(arg =>
			{
				if (arg == null)
				{
					return;
				}
				
				// Looks up a public instance method of this type by name; when no method matches,
				// nothing is invoked. ObjectType, when present, is passed as the only argument,
				// and otherwise the method is called with no arguments.
				var getMethod = GetType().GetMethod(arg.MethodName);
				var param = arg.ObjectType != null ? new object[] { arg.ObjectType } : null;
				getMethod?.Invoke(this, param);
				
			}).AddTo(this).AddTo(battleModel);
		}
		/// <summary>
		/// Meant as a reflection target: the argument must be an Action&lt;Canvas&gt;, which then
		/// receives this board's canvas; any other object is ignored.
		/// </summary>
		public void SendMedalBoardCanvasToScenario(object obj)
		{
			(obj as System.Action<Canvas>)?.Invoke(canvas);
		}
		/// <summary>
		/// The scenario callback receives a copied array of the current buttons.
		/// </summary>
		public void SendBattleMedalsToScenario(object obj)
		{
			(obj as System.Action<BattleMedalButton[]>)?.Invoke(medals.ToArray());
		}
	}

}

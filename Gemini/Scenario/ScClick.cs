/*
 * Makes one chosen tutorial element clickable during a scenario: the home gacha, mission or unit
 * buttons, gacha page buttons, the header home button, or the battle medal board. It advances the
 * scenario once the interaction completes. Each Invoke override asks a page's tutorial model, by
 * method name, to send back its button or canvas through a callback. That callback wires a click
 * action and registers cleanup with SetDispose. Nearly every action is set to null after its first
 * run, so it fires at most once even when a click, an event and disposal all try to trigger it.
 * ToNextState is what advances the scenario.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading;
using Gemini.ScenarioEditor;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Scenario
{
	[ScenarioCommand(Category = "Other", DisplayName = "Click Button Setting", SimpleDescription = "対象ボタンをクリック可能にする設定")]
	public class ScClick : ScUIActionCommandBase
	{
		/// <summary>
		/// Pending step, filled only by the header home button flow. It runs at most once, from
		/// either the home-button-deployed event or OnExecute, whichever comes first, because both
		/// null it after running.
		/// </summary>
		private Action act;

		public ScClick()
		{
		}

		public ScClick(string sceneType, string command, string value)
			: base(sceneType, command, value)
		{
		}

		/// <summary>
		/// Runs the pending step only while the Home scene is current. Until then it stays stored.
		/// </summary>
		public override void OnExecute(ScenarioMainModel model, float delta)
		{
			if (act != null && model.SceneModel.Loader.CurrentScene == SceneFlag.Home)
			{
				act?.Invoke();
				act = null;
			}
		}

		/// <summary>
		/// Requests the footer gacha button right away if Home is already loaded. Otherwise it
		/// waits for the home-button-deployed event. In the first case the action is cleared before
		/// the subscription exists, so that subscription later finds nothing to run. SetDispose
		/// disposes it either way.
		/// </summary>
		protected override void InvokeHomeGachaButton(HomeModel homeModel)
		{
			SetMaskAlpha(0.6f);
			IDisposable deployHomeButtonStream = null;
			SetDispose(delegate
			{
				deployHomeButtonStream?.Dispose();
				deployHomeButtonStream = null;
			});
			Action<Button> callBackHomeGachaButton = CallBackHomeGachaButton;
			Action invokeGachaHomeButton = delegate
			{
				deployHomeButtonStream?.Dispose();
				deployHomeButtonStream = null;
				homeModel.TutorialModel.Invoke(new HomeInvokeMethodInfo
				{
					MethodName = "SendFooterGachaButtonToScenario",
					ObjectType = callBackHomeGachaButton
				});
			};
			if (model.SceneModel.Loader.CurrentScene == SceneFlag.Home)
			{
				invokeGachaHomeButton?.Invoke();
				invokeGachaHomeButton = null;
			}
			if (deployHomeButtonStream == null)
			{
				deployHomeButtonStream = homeModel.TutorialModel.OnDeployedHomeButtonBinder.Subscribe(delegate
				{
					invokeGachaHomeButton?.Invoke();
					invokeGachaHomeButton = null;
				});
			}
		}

		/// <summary>
		/// The click marks the tutorial as playing and starts a blocker. The flow then waits for
		/// the Gacha scene load and then for the gacha page deployment. Next it asks the gacha
		/// tutorial to switch to the gem tab, passing toNextState. That callback stops the blocker,
		/// clears Block and advances.
		/// </summary>
		private void CallBackHomeGachaButton(Button btn)
		{
			HomeModel homeModel = this.FindModel<HomeModel>();
			homeModel.TutorialModel.RemoveButtonClickList(btn);
			IDisposable blockerStream = null;
			SetClickAction(btn, delegate
			{
				homeModel.TutorialModel.IsPlayingTutorial = true;
				blockerStream = Observable.FromMicroCoroutine((CancellationToken _) => BlockerActiveCoroutine(model.SceneModel.View)).Subscribe(delegate
				{
				});
			});
			SetDispose(delegate
			{
			});
			IDisposable gachaLoadStream = null;
			Action act = delegate
			{
				GachaPageModel gachaModel = this.FindModel<GachaPageModel>();
				IDisposable gachaGemBtnStream = null;
				gachaGemBtnStream = gachaModel.Tutorial.OnDeployedGachaPageBinder.Subscribe(delegate
				{
					gachaGemBtnStream?.Dispose();
					gachaGemBtnStream = null;
					toNextState = delegate
					{
						blockerStream?.Dispose();
						blockerStream = null;
						model.SceneModel.View.Block = false;
						ToNextState();
					};
					gachaModel.Tutorial.Invoke(new GachaInvokeMethodInfo
					{
						MethodName = "OnSwitchGemTab",
						ObjectType = toNextState
					});
				});
				gachaLoadStream?.Dispose();
				gachaLoadStream = null;
			};
			gachaLoadStream = model.SceneModel.Loader.OnLoadCompleted.Where((SceneFlag s) => s == SceneFlag.Gacha).Subscribe(delegate
			{
				act?.Invoke();
				act = null;
			});
			// If the command is disposed before the Gacha load fires, act still runs at that point
			// and subscribes to the page-deployed event.
			SetDispose(delegate
			{
				act?.Invoke();
				act = null;
			});
		}

		/// <summary>
		/// Sets Block to true every frame, so any other code that clears it in between is
		/// overridden. The loop only stops when its subscription is disposed.
		/// </summary>
		private IEnumerator BlockerActiveCoroutine(SceneViewModel view)
		{
			while (true)
			{
				view.Block = true;
				yield return null;
			}
		}

		protected override void InvokeHomePanelMissionButton(HomeModel homeModel)
		{
			SetMaskAlpha(0.6f);
			Action<Button> callBackHomePanelMissionButton = CallBackHomePanelMissionButton;
			homeModel.TutorialModel.Invoke(new HomeInvokeMethodInfo
			{
				MethodName = "SendHomePanelMissionButtonToScenario",
				ObjectType = callBackHomePanelMissionButton
			});
		}

		private void CallBackHomePanelMissionButton(Button btn)
		{
			SetClickBlocker(btn);
		}

		protected override void InvokeHomeFooterUnitButton(HomeModel homeModel)
		{
			SetMaskAlpha(0.6f);
			Action<Button> callBackHomeUnitButton = CallBackHomeUnitButton;
			homeModel.TutorialModel.Invoke(new HomeInvokeMethodInfo
			{
				MethodName = "SendFooterUnitButtonToScenario",
				ObjectType = callBackHomeUnitButton
			});
		}

		private void CallBackHomeUnitButton(Button btn)
		{
			SetClickBlocker(btn);
		}

		/// <summary>
		/// Finds the ScFocus in the loader's DisposeList whose Tag equals this command's Tag.
		/// Either a click on the button or a click on the message window blocker runs act once. Act
		/// removes that focus from the list, disposes it, advances, and disposes both streams.
		/// Disposing the command also runs act, so it advances in that case too.
		/// </summary>
		private void SetClickBlocker(Button btn)
		{
			ScFocus focus = (from f in (from l in commandLoader.DisposeList.Where((IDisposable l) => l.GetType() == typeof(ScFocus))
					select l as ScFocus)
				where f.Tag == Tag
				select f).FirstOrDefault();
			CompositeDisposable btnStream = new CompositeDisposable();
			IDisposable blockerStream = null;
			Action act = delegate
			{
				if (focus != null)
				{
					commandLoader.DisposeList.Remove(focus);
					focus?.Dispose();
					focus = null;
				}
				ToNextState();
				blockerStream?.Dispose();
				blockerStream = null;
				btnStream?.Dispose();
				btnStream = null;
			};
			SetDispose(delegate
			{
				act?.Invoke();
				act = null;
			});
			btn.OnClickNoSe(delegate
			{
				act?.Invoke();
				act = null;
			}, 0.5f, btnStream);
			blockerStream = model.ScenarioMainMessageWindowPanel.Blocker.OnClickAsObservable().Subscribe(delegate
			{
				act?.Invoke();
				act = null;
			});
		}

		protected override void InvokeGemMulGachaButton(GachaPageModel gachaModel)
		{
			Action<Button> callBackGemMulGachaButton = CallBackGemMulGachaButton;
			gachaModel.Tutorial.Invoke(new GachaInvokeMethodInfo
			{
				MethodName = "SendGemMultiGachaButtonToScenario",
				ObjectType = callBackGemMulGachaButton
			});
		}

		private void CallBackGemMulGachaButton(Button btn)
		{
			GachaPageModel gachaModel = this.FindModel<GachaPageModel>();
			gachaModel.Tutorial.RemoveButtonClickList(btn);
			gachaModel.Tutorial.isTutorial = true;
			SetClickAction(btn, delegate
			{
				ToNextState();
			});
		}

		protected override void InvokeConfirmationOkButton(GachaPageModel gachaModel)
		{
			Action<Button> callBackConfirmationOkButton = CallBackConfirmationOkButton;
			gachaModel.Tutorial.Invoke(new GachaInvokeMethodInfo
			{
				MethodName = "SendGachaConfirmationDialogPanelOkButtonToScenario",
				ObjectType = callBackConfirmationOkButton
			});
		}

		/// <summary>
		/// The click subscribes to the gacha animation start. When the animation begins, the
		/// tutorial is asked to run SetUndeployedGachaAnimationPanel with a callback that advances.
		/// The subscription disposes itself after its first event.
		/// </summary>
		private void CallBackConfirmationOkButton(Button btn)
		{
			GachaPageModel gachaModel = this.FindModel<GachaPageModel>();
			gachaModel.Tutorial.RemoveButtonClickList(btn);
			Action startGachaAct = delegate
			{
				Action toNextState = delegate
				{
					ToNextState();
				};
				gachaModel.Tutorial.Invoke(new GachaInvokeMethodInfo
				{
					MethodName = "SetUndeployedGachaAnimationPanel",
					ObjectType = toNextState
				});
			};
			Action onClick = delegate
			{
				IDisposable gachaAnimationStream = null;
				gachaAnimationStream = gachaModel.Tutorial.OnStartGachaAnimation.Subscribe(delegate
				{
					startGachaAct?.Invoke();
					startGachaAct = null;
					gachaAnimationStream?.Dispose();
					gachaAnimationStream = null;
				});
			};
			SetClickAction(btn, async delegate
			{
				onClick?.Invoke();
				onClick = null;
				model.SceneModel.View.Block = true;
				model.SceneModel.View.Block = false;
			});
		}

		protected override void InvokeGachaResultCloseButton(GachaPageModel gachaModel)
		{
			Action<Button> callBackGachaCloseButton = CallBackGachaCloseButton;
			gachaModel.Tutorial.Invoke(new GachaInvokeMethodInfo
			{
				MethodName = "SendCloseButtonToScenario",
				ObjectType = callBackGachaCloseButton
			});
		}

		/// <summary>
		/// Turns skip and auto-play off before advancing, so the scenario after the gacha result
		/// plays normally.
		/// </summary>
		private void CallBackGachaCloseButton(Button btn)
		{
			this.FindModel<GachaPageModel>().Tutorial.RemoveButtonClickList(btn);
			SetClickAction(btn, delegate
			{
				model.IsSkip = false;
				model.IsAutoPlay = false;
				ToNextState();
			});
		}

		protected override void InvokeHeaderHomeButton()
		{
			HomeModel homeModel = this.FindModel<HomeModel>();
			Action<Button> callBackGachaHeaderHomeButton = CallBackGachaHeaderHomeButton;
			homeModel.TutorialModel.Invoke(new HomeInvokeMethodInfo
			{
				MethodName = "SendHeaderHomeButtonToScenario",
				ObjectType = callBackGachaHeaderHomeButton
			});
		}

		/// <summary>
		/// The click starts the blocker and stores the advance step in the act field. That step
		/// runs when the home buttons deploy or, through OnExecute, once Home is current. It then
		/// releases Block and disposes both streams.
		/// </summary>
		private void CallBackGachaHeaderHomeButton(Button btn)
		{
			HomeModel homeModel = this.FindModel<HomeModel>();
			homeModel.TutorialModel.RemoveButtonClickList(btn);
			SetClickAction(btn, delegate
			{
				IDisposable homeLoadStream = null;
				IDisposable blockerStream = null;
				blockerStream = Observable.FromMicroCoroutine((CancellationToken _) => BlockerActiveCoroutine(model.SceneModel.View)).Subscribe(delegate
				{
				});
				act = delegate
				{
					blockerStream?.Dispose();
					blockerStream = null;
					model.SceneModel.View.Block = false;
					ToNextState();
					homeLoadStream?.Dispose();
					homeLoadStream = null;
				};
				homeLoadStream = homeModel.TutorialModel.OnDeployedHomeButtonBinder.Subscribe(delegate
				{
					act?.Invoke();
					act = null;
				});
			});
		}

		/// <summary>
		/// The medal callback raises the board canvas to the ScenarioCanvas sorting layer, the
		/// UIScenario layer and order 10. It also enables medal clicks and stores a closure that
		/// restores MainCanvas, the UI layer and order 0. On the first OnComputeCommand the battle
		/// waits, the mask clears and the canvas is restored. When the battle then reaches Action,
		/// the scenario advances.
		/// </summary>
		protected override void InvokeBattleMedals(BattleModel battleModel)
		{
			Action restorationCanvas = null;
			Action<Canvas> callBackMedal = delegate(Canvas canvas)
			{
				canvas.overrideSorting = true;
				canvas.sortingLayerName = "ScenarioCanvas";
				canvas.gameObject.layer = LayerMask.NameToLayer("UIScenario");
				canvas.sortingOrder = 10;
				battleModel.Tutorial.CanClickMedals = true;
				restorationCanvas = delegate
				{
					canvas.sortingLayerName = "MainCanvas";
					canvas.gameObject.layer = LayerMask.NameToLayer("UI");
					canvas.sortingOrder = 0;
					canvas.overrideSorting = false;
				};
			};
			bool once = false;
			IDisposable medalLinkStream = null;
			IDisposable battleStream = null;
			// The focus matched here uses the tag sceneType + command. It is taken out of
			// DisposeList and disposed by invokeAction instead.
			ScFocus focus = (from l in commandLoader.DisposeList.Where((IDisposable d) => d.GetType() == typeof(ScFocus))
				select l as ScFocus into c
				where c.Tag == sceneType + command
				select c).FirstOrDefault();
			if (focus != null)
			{
				commandLoader.DisposeList.Remove(focus);
			}
			SetMaskAlpha(0.6f);
			Action invokeAction = delegate
			{
				if (once)
				{
					return;
				}
				once = true;
				model.BattleState = BattleModelLogicState.Wait;
				SetMaskAlpha(0f);
				// Called without a null check, so the medal canvas callback must already have run
				// before the first OnComputeCommand.
				restorationCanvas();
				IDisposable battleNextState = null;
				battleNextState = (from s in battleModel.OnState
					where s == BattleLogicState.Action
					select s).Subscribe(delegate
				{
					model.BattleState = BattleModelLogicState.Action;
					battleNextState?.Dispose();
					battleNextState = null;
					ToNextState();
				});
				battleStream?.Dispose();
				battleStream = null;
				medalLinkStream?.Dispose();
				medalLinkStream = null;
				focus?.Dispose();
				focus = null;
			};
			battleStream = battleModel.OnComputeCommand.Subscribe(delegate
			{
				invokeAction?.Invoke();
				invokeAction = null;
			});
			battleModel.Tutorial.Invoke(new BattleTutorialModel.BattleInvokeMethodInfo
			{
				MethodName = "SendMedalBoardCanvasToScenario",
				ObjectType = callBackMedal
			});
		}

		protected override void InvokePartyEnhanceButton1(Party.PartyPageModel partyPageModel)
		{
		}

		protected override void InvokePartyEnhanceButton2(Party.PartyPageModel partyPageModel)
		{
		}

		/// <summary>
		/// Enabling raycastTarget lets the button receive clicks. btnAct runs once, from either the
		/// click or disposal of the command, and the button's click stream is disposed right after.
		/// </summary>
		private void SetClickAction(Button btn, Action btnAct)
		{
			CompositeDisposable buttonStream = new CompositeDisposable();
			btn.targetGraphic.raycastTarget = true;
			Action act = delegate
			{
				btnAct?.Invoke();
				buttonStream?.Dispose();
				buttonStream = null;
			};
			SetDispose(delegate
			{
				act?.Invoke();
				act = null;
			});
			btn.OnClickNoSe(delegate
			{
				act?.Invoke();
				act = null;
			}, 0.5f, buttonStream);
		}
	}
}

/*
 * Acts as a scene-wide message hub: scene code calls its setters and methods, and each call is
 * pushed through a UniRx Subject that view components observe through the matching On... property.
 * It tracks view-layer navigation in a history stack, raises blocker flags, reference-counts the
 * loading screen, animates a screen-mask value through a coroutine, and carries dialog requests as
 * argument objects. Only ViewLayerHistories, LoadingCount, the mask value and the stored flags
 * keep state; every other notification is sent once and not kept. Show and hide calls for the
 * loading screen and the mask are expected to come in pairs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using UnityEngine;
using UniRx;

namespace Gemini
{
	/// <summary>
	/// シーン上のViewの状態を管理するモデル
	/// </summary>
	public class SceneViewModel : MonoBehaviour
	{
		/// <summary>
		/// パネル全体のアニメ速度
		/// </summary>
		public static readonly float ScreenMaskTime = 0.25f;
		/// <summary>
		/// スクリーン全体を暗転時間
		/// </summary>
		public static readonly float HideScreenMaskTime = 0.5f;

		/// <summary>
		/// Sets ClientBlock to true when created and to false when disposed, so it can wrap code in
		/// a using block; scopes are not counted, so disposing any one of them clears the flag even
		/// if another scope is still open.
		/// </summary>
		public class ClientBlockerScope : IDisposable
		{
			SceneViewModel model;

			public ClientBlockerScope(SceneViewModel model)
			{
				this.model = model;
				// Goes through the ClientBlock property, so OnClientBlock subscribers are notified
				// at construction.
				this.model.ClientBlock = true;
			}
			public void Dispose()
			{
				this.model.ClientBlock = false;
			}
		}

		// Unityのオブジェクトにより初期化されているイベント
		[SerializeField]
		SceneEventModel events;
		/// <summary>
		/// Unityのオブジェクトにより初期化されているイベントコレクション
		/// </summary>
		public SceneEventModel Events { get { return events; } }

		///////////////////////////////////////
		/// フラグ: 画面遷移

		Subject<bool> block = new Subject<bool>();

		/// <summary>
		/// Unlike the other blockers, this subject has no stored flag behind it, so its current
		/// state cannot be read back.
		/// </summary>
		Subject<bool> sceneLoadingBlock = new Subject<bool>();

		Subject<bool> clientBlock = new Subject<bool>();

		Subject<bool> nonAnimationBlock = new Subject<bool>();

		/// <summary>
		/// 現在の画面フラグ
		/// </summary>
		public ViewLayerFlagName CurrentFlagName { get { return (ViewLayerHistories.Count > 0) ? ViewLayerHistories.Peek() : ViewLayerFlagName.None; } }

		/// <summary>
		/// Emits on every assignment to LayerFlag or LayerFlagWithoutHistory, including repeats of
		/// the current value.
		/// </summary>
		Subject<ViewLayerFlagName> layerFlag = new Subject<ViewLayerFlagName>();

		Subject<ViewLayerFlagName> layerLeave = new Subject<ViewLayerFlagName>();

		/// <summary>
		/// Carries layer names as strings, as handed to ShowLayers and HideLayers; the list is
		/// passed on as given.
		/// </summary>
		Subject<List<string>> showLayers = new Subject<List<string>>();

		Subject<List<string>> hideLayers = new Subject<List<string>>();

		Subject<UniRx.Unit> _playerCoreDataUpdated = new Subject<UniRx.Unit>();

		Subject<UiSceneType> _playingUiTutorialComplete = new Subject<UiSceneType>();

		Subject<BlockerForTutorialInfo> _invokeBlockerForTutorial = new Subject<BlockerForTutorialInfo>();

		Subject<ScreenLoaderForTutorialInfo> _invokeScreenLoaderForTutorial = new Subject<ScreenLoaderForTutorialInfo>();

		public IObservable<BlockerForTutorialInfo> OnInvokeBlockerForTutorial { get { return this._invokeBlockerForTutorial; } }
		/// <summary>
		/// Sends info to current subscribers only; a subscriber that attaches later does not
		/// receive it.
		/// </summary>
		public void InvokeBlockerForTutorial (BlockerForTutorialInfo info) { this._invokeBlockerForTutorial.OnNext(info); }

		public IObservable<ScreenLoaderForTutorialInfo> OnInvokeScreenLoaderForTutorial { get { return this._invokeScreenLoaderForTutorial; } }
		public void InvokeScreenLoaderForTutorial(ScreenLoaderForTutorialInfo info) { this._invokeScreenLoaderForTutorial.OnNext(info); }

		/// <summary>
		/// 画面遷移時のレイヤーフラグ制御
		/// </summary>
		public Stack<ViewLayerFlagName> ViewLayerHistories = new Stack<ViewLayerFlagName>();

		/// <summary>
		/// These two subjects fire only when LoadingCount moves between zero and non-zero, not on
		/// every show or hide call.
		/// </summary>
		Subject<UniRx.Unit> showLoadingScreen = new Subject<UniRx.Unit>();

		Subject<UniRx.Unit> hideLoadingScreen = new Subject<UniRx.Unit>();

		Subject<float> loadingProgress = new Subject<float>();

		Subject<string> loadingMessage = new Subject<string>();

		///////////////////////////////////////

		ReactiveProperty<float> screenMaskValue { get; } = new ReactiveProperty<float>(1f);

		Subject<bool> _clickEffectGachaMode = new Subject<bool>();

		Subject<Camera> _changeGachaCamera = new Subject<Camera>();


		Subject<CanvasSenderParam> _canvasSender = new Subject<CanvasSenderParam>();

		/// <summary>
		/// Every ShowMessageDialog, ShowConfirmDialog and ShowDialogAsync variant ends by emitting
		/// on this subject.
		/// </summary>
		Subject<CommonDialogArgs> commonDialog = new Subject<CommonDialogArgs>();

		Subject<UniRx.Unit> commonDialogHide = new Subject<UniRx.Unit>();


		Subject<DialogArgs> showDialog = new Subject<DialogArgs>();

		Subject<DialogArgs> hideDialog = new Subject<DialogArgs>();

		Subject<ExceptionDialogArgs> showExceptionDialog = new Subject<ExceptionDialogArgs>();

		Tutorial.SceneViewModelForTutorial _tutorial = new Tutorial.SceneViewModelForTutorial();

		public IObservable<bool> OnBlock { get { return block; } }

		public IObservable<bool> OnSceneLoadingBlock { get{ return sceneLoadingBlock; } }

		public IObservable<bool> OnClientBlock { get { return clientBlock; } }

		public IObservable<bool> OnNonAnimBlock { get { return nonAnimationBlock; } }

		public IObservable<ViewLayerFlagName> OnLayerFlag { get { return layerFlag; } }

		/// <summary>
		/// Narrows OnLayerFlag to one value; repeated assignments of that value each pass the
		/// filter.
		/// </summary>
		public IObservable<ViewLayerFlagName> OnLayerChangeTo(ViewLayerFlagName layerFlagName)
		{
			return OnLayerFlag.Where(lf => lf == layerFlagName);
		}

		/// <summary>
		/// Matches any value in layerFlags; an empty array lets nothing through.
		/// </summary>
		public IObservable<ViewLayerFlagName> OnLayerChangeTo(params ViewLayerFlagName[] layerFlags)
		{
			return OnLayerFlag.Where(lf => Array.IndexOf(layerFlags, lf) >= 0);
		}

		public IObservable<ViewLayerFlagName> OnLayerLeave { get { return layerLeave; } }

		public IObservable<ViewLayerFlagName> OnLayerLeaveFrom(ViewLayerFlagName layerFlagName)
		{
			return OnLayerLeave.Where(lf => lf == layerFlagName);
		}

		public IObservable<ViewLayerFlagName> OnLayerLeaveFrom(params ViewLayerFlagName[] layerFlags)
		{
			return OnLayerLeave.Where(lf => Array.IndexOf(layerFlags, lf) >= 0);
		}

		/// <summary>
		/// Passes every leave event except those for layerFlagName.
		/// </summary>
		public IObservable<ViewLayerFlagName> OnLayerLeaveFromExcept(ViewLayerFlagName layerFlagName)
		{
			return OnLayerLeave.Where(lf => lf != layerFlagName);
		}

		public IObservable<ViewLayerFlagName> OnLayerLeaveFrom(ViewLayerFlagName layerFlagName, ViewLayerFlagName orLayerFlagName)
		{
			return OnLayerLeave.Where(lf => lf == layerFlagName || lf == orLayerFlagName);
		}

		public IObservable<List<string>> OnShowLayers { get { return showLayers; } }

		public IObservable<List<string>> OnHideLayers { get { return hideLayers; } }

		public IObservable<UniRx.Unit> OnPlayerCoreDataUpdated { get { return _playerCoreDataUpdated; } }

		public IObservable<UiSceneType> OnPlayingUiTutorialComplete { get { return this._playingUiTutorialComplete; } }

		/// <summary>
		/// Write-only; read the current layer through CurrentFlagName. The value is pushed unless
		/// it already sits on top, so the stack never gains two identical entries in a row from
		/// this setter. For example, with stack [A], assigning A leaves [A] and assigning B gives
		/// [A, B]. Either way the value is emitted.
		/// </summary>
		public ViewLayerFlagName LayerFlag
		{
			set
			{
				if (ViewLayerHistories.Count > 0)
				{
					if (ViewLayerHistories.Peek() != value)
						ViewLayerHistories.Push(value);
				}
				else
				{
					ViewLayerHistories.Push(value);
				}
				layerFlag.OnNext(value);
			}
		}

		/// <summary>
		/// Notifies layer subscribers without touching ViewLayerHistories, so CurrentFlagName keeps
		/// reporting the previous top.
		/// </summary>
		public ViewLayerFlagName LayerFlagWithoutHistory
		{
			set { layerFlag.OnNext(value); }
		}

		/// <summary>
		/// Publishes oldFlag to OnLayerLeave and the OnLayerLeaveFrom filters above.
		/// </summary>
		public void InvokeLayerLeave(ViewLayerFlagName oldFlag, ViewLayerFlagName newFlag)
		{
			layerLeave.OnNext(oldFlag);
		}

		public void ShowLayers(List<string> layerList)
		{
			showLayers.OnNext(layerList);
		}

		public void HideLayers(List<string> layerList)
		{
			hideLayers.OnNext(layerList);
		}


		bool isBlock;
		/// <summary>
		/// 画面遷移ブロッカーフラグ
		/// </summary>
		public bool Block
		{
			get { return isBlock; }
			// Stores the value and emits it even when it matches the stored value, so subscribers
			// may see true twice in a row.
			set
			{
				isBlock = value;
				block.OnNext(value);
			}
		}

		/// <summary>
		/// Set-only: the value goes straight to subscribers with nothing stored.
		/// </summary>
		public bool SceneLoadingBlock
		{
			set
			{
				sceneLoadingBlock.OnNext(value);
			}
		}

		bool _isClientBlock;
		/// <summary>
		/// クライアント操作ブロッカーフラグ
		/// </summary>
		public bool ClientBlock
		{
			get { return _isClientBlock; }
			set
			{
				_isClientBlock = value;
				clientBlock.OnNext(value);
			}
		}

		/// <summary>
		/// Creating the scope raises ClientBlock at once; dispose it to lower the flag.
		/// </summary>
		public ClientBlockerScope MakeClientBlockerScope()
		{
			return new ClientBlockerScope(this);
		}

		bool isNonAnimBlock;
		/// <summary>
		/// コンポーネントアニメブロッカーフラグ
		/// </summary>
		public bool NonAnimationBlock
		{
			get { return isNonAnimBlock; }
			// Stores the value first, so a subscriber that reads NonAnimationBlock during the
			// emission sees the new value.
			set
			{
				isNonAnimBlock = value;
				nonAnimationBlock.OnNext(value);
			}
		}

		/// <summary>
		/// ビューのバック時処理 (true: バック可, false: そのまま)
		/// </summary>
		public Func<Task<bool>> ContextBackAction { get; set; }

		/// <summary>
		/// Returns false and emits nothing when there is at most one entry. Otherwise it pops the
		/// current layer, pops the previous one and reassigns it through LayerFlag, which pushes it
		/// back and emits it. Example: [A, B, C] becomes [A, B] with B emitted, and the method
		/// returns true.
		/// </summary>
		public bool ViewLayerHistoryBack()
		{
			if (ViewLayerHistories.Count <= 1)
			{
				return false;
			}
			ViewLayerHistories.Pop();
			// The second Pop is needed because LayerFlag pushes the value again; without it, B
			// would sit on the stack twice.
			LayerFlag = ViewLayerHistories.Pop();
			return true;
		}

		/// <summary>
		/// Removes entries without emitting anything. A count of zero or less does nothing, and a
		/// count larger than the stack makes Stack.Pop throw InvalidOperationException.
		/// </summary>
		public void ViewLayerHistoryPop(int count = 1)
		{
			for(var i = 0; i < count; ++i) ViewLayerHistories.Pop();
		}

		public void InvokePlayerCoreDataUpdated()
		{
			_playerCoreDataUpdated.OnNext(UniRx.Unit.Default);
		}

		public void InvokePlayingUiTutorialComplete(UiSceneType sceneType)
		{
			this._playingUiTutorialComplete.OnNext(sceneType);
		}

		/// <summary>
		/// A plain flag with no notification; subscribers are not told when it changes.
		/// </summary>
		public bool IsUiTutorialPlaying { get; set; } = false;

		/// <summary>
		/// Counts outstanding ShowLoadingScreen calls, so nested loaders share one screen.
		/// </summary>
		public int LoadingCount { get; private set; } = 0;
		public bool HasLoadingScreen => this.LoadingCount > 0;
		public void ShowLoadingScreen()
		{
			// Post-increment compares the old value, so only the 0 to 1 step emits. Two callers
			// showing give a count of 2 and a single emission.
			if (this.LoadingCount++ == 0)
			{
				this.showLoadingScreen.OnNext(UniRx.Unit.Default);
			}
		}
		public IObservable<UniRx.Unit> OnShowLoadingScreen { get { return this.showLoadingScreen; } }
		public void HideLoadingScreen()
		{
			// Hide is emitted only when the count reaches exactly zero. A hide with no matching
			// show takes the count from 0 to -1, emits nothing, and the line below clamps it back
			// to 0.
			var loadingCount = --this.LoadingCount;
			if (loadingCount == 0)
			{
				this.hideLoadingScreen.OnNext(UniRx.Unit.Default);
			}
			// Keeps unmatched hides from driving the count negative, which would otherwise absorb
			// a later show's emission.
			this.LoadingCount = (this.LoadingCount < 0 ? 0 : this.LoadingCount);
		}
		public IObservable<UniRx.Unit> OnHideLoadingScreen { get { return this.hideLoadingScreen; } }

		public void SetLoadingProgress(float progress)
		{
			this.loadingProgress.OnNext(progress);
		}
		public IObservable<float> OnLoadingProgress { get { return this.loadingProgress; } }

		public void SetLoadingMessage(string message)
		{
			this.loadingMessage.OnNext(message);
		}
		public IObservable<string> OnLoadingMessage { get { return this.loadingMessage; } }


		/// <summary>
		/// Uses the default ScreenMaskTime of 0.25 seconds.
		/// </summary>
		public async Task ShowScreenMaskAsync(bool block = false)
		{
			await ShowScreenMaskAsync(ScreenMaskTime, block);
		}

		/// <summary>
		/// Block is raised before the fade starts, so input is held for the whole transition.
		/// Showing moves the mask value toward 0.
		/// </summary>
		public async Task ShowScreenMaskAsync(float time, bool block = false)
		{
			if (block) this.Block = true;
			// Waits until the coroutine from MoveScreenMaskValue has finished.
			await MoveScreenMaskValue(0, time);
		}

		public async Task HideScreenMaskAsync(bool block = false)
		{
			await HideScreenMaskAsync(ScreenMaskTime, block);
		}

		/// <summary>
		/// Hiding moves the mask value toward 1, which is also its starting value. Block is
		/// released only after the fade completes.
		/// </summary>
		public async Task HideScreenMaskAsync(float time, bool block = false)
		{
			await MoveScreenMaskValue(1, time);
			if (block) this.Block = false;
		}

		/// <summary>
		/// Shows the mask, runs action, then hides it, using the same time and block setting for
		/// both fades. If action throws, the hide step never runs, so the mask stays shown and
		/// Block stays set when it was requested.
		/// </summary>
		public async Task DoOnScreeMaskAsync(float time, bool block, Action action)
		{
			await ShowScreenMaskAsync(time, block);
			action();
			await HideScreenMaskAsync(time, block);
		}

		/// <summary>
		/// Same sequence as the Action overload, but awaits actionAsync before hiding the mask.
		/// </summary>
		public async Task DoOnScreeMaskAsync(float time, bool block, Func<Task> actionAsync)
		{
			await ShowScreenMaskAsync(time, block);
			await actionAsync();
			await HideScreenMaskAsync(time, block);
		}

		/// <summary>
		/// Backed by a ReactiveProperty, so a new subscriber receives the current mask value at
		/// once and then every step of each fade.
		/// </summary>
		public IObservable<float> OnScreenMaskValue { get { return screenMaskValue; } }

		/// <summary>
		/// The start value is read at call time, so a fade begun part-way continues from where the
		/// value is. For example, hiding from 0.4 interpolates from 0.4 to 1. The delta supplied
		/// each step is Time.unscaledDeltaTime, which ignores Time.timeScale.
		/// </summary>
		IEnumerator MoveScreenMaskValue(float value, float time)
		{
			var beg = screenMaskValue.Value;
			return CoroutineUtil.Move(v => screenMaskValue.Value = v, (float t) => Mathf.Lerp(beg, value, t), time, () => Time.unscaledDeltaTime);
		}

		public IObservable<bool> OnClickEffectGachaMode { get { return _clickEffectGachaMode; } }
		public void SetClickEffectGachaMode(bool useGachaMode)
		{
			_clickEffectGachaMode.OnNext(useGachaMode);
		}

		public IObservable<Camera> OnChangeGachaCamera { get { return _changeGachaCamera; } }
		/// <summary>
		/// Forwards the camera to subscribers as given.
		/// </summary>
		public void SetGachaCamera(Camera gachaCamera)
		{
			_changeGachaCamera.OnNext(gachaCamera);
		}
		public IObservable<CanvasSenderParam> OnCanvasSender { get { return _canvasSender; } }
		/// <summary>
		/// The subscriber is expected to pick a canvas by Order and hand it back through
		/// SendCanvas.
		/// </summary>
		public void InvokeCanvasSender(CanvasSenderParam arg)
		{
			_canvasSender.OnNext(arg);
		}

		public IObservable<CommonDialogArgs> OnCommonDialog { get { return commonDialog; } }

		public IObservable<UniRx.Unit> OnCommonDialogHide { get { return commonDialogHide; } }

		public IObservable<DialogArgs> OnShowDialog { get { return showDialog; } }

		public IObservable<DialogArgs> OnHideDialog { get { return hideDialog; } }

		public IObservable<ExceptionDialogArgs> OnShowExceptionDialog { get { return showExceptionDialog; } }

		/// <summary>
		/// Copies the parameters into CommonDialogArgs. displayClose is inverted into
		/// isNotCloseActive, and confirm is false, so the dialog is a one-button message.
		/// </summary>
		public void ShowMessageDialog(
			string title,
			string text,
			Action ok = null,
			string cancelButtonText = null,
			bool isHide = true,
			TextAnchor? textAnchor = null,
			ParagraphLayout.AnchorX? anchorX = null,
			bool isAnim = true,
			bool blockClose = false,
			bool important = false,
			int? dialogWidth = null,
			bool isEnableTextOutline = false,
			bool displayClose = true,
			bool isAnchorsUnderLeftClick = false
		)
		{
			var args = new CommonDialogArgs() {
				title = title,
				text = text,
				ok = ok,
				confirm = false,
				cancelButtonText = cancelButtonText,
				isHide = isHide,
				animation = isAnim,
				isBlockClose = blockClose,
				isImportant = important,
				dialogWidth = dialogWidth,
				isEnableTextOutline = isEnableTextOutline,
				isNotCloseActive = !displayClose,
				isAnchorsUnderLeftClick = isAnchorsUnderLeftClick,
			};
			// textAnchor and anchorX overwrite the args defaults (MiddleCenter and Center) only
			// when a value is supplied.
			if (textAnchor.HasValue) args.textAnchor = textAnchor.Value;
			if (anchorX.HasValue) args.anchorX = anchorX.Value;
			commonDialog.OnNext(args);
		}

		/// <summary>
		/// Sprite variant; isHide is fixed to true and the other options keep the CommonDialogArgs
		/// defaults.
		/// </summary>
		public void ShowMessageDialog(
			string title,
			Sprite sprite,
			Action ok,
			string cancelButtonText = null,
			bool isAnim = true
		)
		{
			commonDialog.OnNext(new CommonDialogArgs() {
				title = title,
				sprite = sprite,
				ok = ok,
				confirm = false,
				cancelButtonText = cancelButtonText,
				isHide = true,
				animation = isAnim,
			});
		}

		/// <summary>
		/// FlowText variant; adds isImportant and isBlockClose on top of the sprite variant's
		/// options.
		/// </summary>
		public void ShowMessageDialog(
			string title,
			FlowText flowText,
			Action ok,
			string cancelButtonText = null,
			bool isAnim = true,
			bool isImportant = false,
			bool isBlockClose = false
		)
		{
			commonDialog.OnNext(new CommonDialogArgs()
			{
				title = title,
				flowText = flowText,
				ok = ok,
				confirm = false,
				cancelButtonText = cancelButtonText,
				isHide = true,
				animation = isAnim,
				isImportant = isImportant,
				isBlockClose = isBlockClose,
			});
		}

		public void ShowMessageDialog(
			string title,
			GameObject prefab,
			Action ok,
			Action<GameObject, Action> onInstantiate,
			string cancelButtonText = null,
			bool isHide = true,
			bool isAnim = true,
			bool isBlockClose = false,
			bool isFixedClose = false,
			bool isShowCloseButton = true,
			bool isTransparentBackground = false,
			bool isDialogDisplayAwaysInFront = false,
			bool isCenterPositionForSmartPhone = false
		)
		{
			// The two-argument onInstantiate is wrapped to fit the three-argument field; the third
			// action it receives is dropped.
			commonDialog.OnNext(new CommonDialogArgs() {
				title = title,
				prefab = prefab,
				ok = ok,
				confirm = false,
				onInstantiate = (obj, a, b) => onInstantiate(obj,a),
				cancelButtonText = cancelButtonText,
				isHide = isHide,
				animation = isAnim,
				// A fixed close leaves the dialog to its own buttons: taps on the dimmer do nothing.
				isBlockClose = isBlockClose || isFixedClose,
				isNotCloseActive = !isShowCloseButton,
				isTransparentBackground = isTransparentBackground,
				isDialogDisplayAwaysInFront = isDialogDisplayAwaysInFront,
				isCenterPositionForSmartPhone = isCenterPositionForSmartPhone,
			});
		}

		/// <summary>
		/// The positional arguments set textAnchor and anchorX to null, and isAnim, blockClose and
		/// important to true. Every other option keeps the ShowMessageDialog defaults.
		/// </summary>
		public void ShowImportantMessageDialog(
			string title,
			string text,
			Action ok = null,
			string cancelButtonText = null,
			bool isHide = true
		)
		{
			ShowMessageDialog(title, text, ok, cancelButtonText, isHide, null, null, true, true, true);
		}

		/// <summary>
		/// Completes when the dialog is closed by either button; which button was used is not
		/// reported.
		/// </summary>
		public async Task ShowMessageDialogAsync(string title, string text)
		{
			var args = new CommonDialogArgs {
				title = title,
				text = text,
				confirm = false,
				isHide = true,
			};
			await ShowDialogAsync(args);
		}

		/// <summary>
		/// The ok and cancel handlers are filled in by ShowDialogAsync. animation is left at the
		/// args default of false.
		/// </summary>
		public async Task ShowMessageDialogAsync(string title, GameObject prefab, Action<GameObject, Action> onInstantiate, string cancelButtonText = null)
		{
			var args = new CommonDialogArgs {
				title = title,
				prefab = prefab,
				confirm = false,
				onInstantiate = (obj, a, b) => onInstantiate(obj,a),
				cancelButtonText = cancelButtonText,
			};
			await ShowDialogAsync(args);
		}

		/// <summary>
		/// confirm = true asks for a two-button dialog that reports ok or cancel.
		/// </summary>
		public void ShowConfirmDialog(
			string title,
			string text,
			Action ok = null,
			Action cancel = null,
			string okButtonText = null,
			string cancelButtonText = null,
			bool isAnim = true,
			int? dialogWidth = null
		)
		{
			commonDialog.OnNext(new CommonDialogArgs() {
				title = title,
				text = text,
				ok = ok,
				cancel = cancel,
				confirm = true,
				okButtonText = okButtonText,
				cancelButtonText = cancelButtonText,
				isHide = true,
				animation = isAnim,
				dialogWidth = dialogWidth,
			});
		}

		public void ShowConfirmDialog(
			string title,
			Sprite sprite,
			Action ok,
			Action cancel,
			string okButtonText = null,
			string cancelButtonText = null,
			bool isAnim = true
		)
		{
			commonDialog.OnNext(new CommonDialogArgs() {
				title = title,
				sprite = sprite,
				ok = ok,
				cancel = cancel,
				confirm = true,
				okButtonText = okButtonText,
				cancelButtonText = cancelButtonText,
				isHide = true,
				animation = isAnim,
			});
		}

		public void ShowConfirmDialog(
			string title,
			FlowText flowText,
			Action ok,
			Action cancel,
			string okButtonText = null,
			string cancelButtonText = null,
			bool isAnim = true
		)
		{
			commonDialog.OnNext(new CommonDialogArgs()
			{
				title = title,
				flowText = flowText,
				ok = ok,
				cancel = cancel,
				confirm = true,
				okButtonText = okButtonText,
				cancelButtonText = cancelButtonText,
				isHide = true,
				animation = isAnim,
			});
		}

		/// <summary>
		/// onInstantiate is passed through unchanged, so the prefab code receives both the ok and
		/// cancel actions.
		/// </summary>
		public void ShowConfirmDialog(
			string title,
			GameObject prefab,
			Action ok,
			Action cancel,
			Action<GameObject, Action, Action> onInstantiate,
			string okButtonText = null,
			string cancelButtonText = null,
			bool isAnim = true
		)
		{
			commonDialog.OnNext(new CommonDialogArgs() {
				title = title,
				prefab = prefab,
				ok = ok,
				cancel = cancel,
				confirm = true,
				onInstantiate = onInstantiate,
				okButtonText = okButtonText,
				cancelButtonText = cancelButtonText,
				isHide = true,
				animation = isAnim,
			});
		}

		/// <param name="isNotCloseActive">At Close Dialog, Don't Call "prefab.SetActive(false)"</param>
		public void ShowConfirmDialog(
			bool isNotTitle,
			GameObject prefab,
			Action<GameObject, Action, Action> onInstantiate,
			bool isAnim = true
		)
		{
			// No title text is sent, confirm is false, and isNotCloseActive is always set,
			// whatever the caller wants.
			commonDialog.OnNext(new CommonDialogArgs()
			{
				isNotTitle = isNotTitle,
				prefab = prefab,
				confirm = false,
				onInstantiate = onInstantiate,
				isHide = true,
				isNotCloseActive = true,
				animation = isAnim
			});
		}

		/// <summary>
		/// Returns true only when the ok action runs; cancel gives false. These async variants
		/// leave animation false.
		/// </summary>
		public async Task<bool> ShowConfirmDialogAsync(string title, string text)
		{
			var args = new CommonDialogArgs {
				title = title,
				text = text,
				confirm = true,
				isHide = true,
			};
			return await ShowDialogAsync(args);
		}

		public async Task<bool> ShowConfirmDialogAsync(string title, FlowText text)
		{
			var args = new CommonDialogArgs {
				title = title,
				flowText = text,
				confirm = true,
				isHide = true,
			};
			return await ShowDialogAsync(args);
		}

		public async Task<bool> ShowConfirmDialogAsync(string title, GameObject prefab, Action<GameObject, Action, Action> onInstantiate)
		{
			var args = new CommonDialogArgs {
				title = title,
				prefab = prefab,
				onInstantiate = onInstantiate,
				confirm = true,
				isHide = true,
			};
			return await ShowDialogAsync(args);
		}

		/// <summary>
		/// Replaces any ok or cancel already in args with local closures, emits the request, and
		/// waits until one of them runs. The result is true only if ok ran. If no subscriber ever
		/// calls either action, the returned task never completes.
		/// </summary>
		public async Task<bool> ShowDialogAsync(CommonDialogArgs args)
		{
			var closed = false;
			var isOk = false;
			args.ok = () =>
			{
				closed = true;
				isOk = true;
			};
			args.cancel = () =>
			{
				closed = true;
			};
			commonDialog.OnNext(args);
			// WaitUntil re-checks closed each frame, so the task resumes no earlier than the frame
			// after the button is pressed.
			await new WaitUntil(() => closed);
			return isOk;
		}

		public void ShowDialog(string dialogName, object args = null)
		{
			showDialog.OnNext(new DialogArgs(dialogName, args));
		}

		/// <summary>
		/// Sends null as the dialog name, leaving subscribers to identify the dialog from args
		/// alone.
		/// </summary>
		public void ShowDialog(object args)
		{
			showDialog.OnNext(new DialogArgs(null, args));
		}

		public void HideDialog(string dialogName, object args = null)
		{
			hideDialog.OnNext(new DialogArgs(dialogName, args));
		}

		public void HideDialog(object args)
		{
			hideDialog.OnNext(new DialogArgs(null, args));
		}

		/// <summary>
		/// Closes through a separate subject, so it does not invoke the ok or cancel actions; a
		/// pending ShowDialogAsync keeps waiting.
		/// </summary>
		public void HideCommonDialog()
		{
			commonDialogHide.OnNext(UniRx.Unit.Default);
		}

		/// <summary>
		/// Exception dialogs use their own subject and argument type, apart from the common dialog.
		/// </summary>
		public void ShowExceptionDialog(string title, string message, Action close = null, string buttonLabel = null)
		{
			showExceptionDialog.OnNext(new ExceptionDialogArgs()
			{
				title = title,
				message = message,
				close = close,
				buttonLabel = buttonLabel,
			});
		}

		public Tutorial.SceneViewModelForTutorial Tutorial { get { return this._tutorial; } }

		/// <summary>
		/// Pairs a SceneView.Order with a callback that receives the matching Canvas from whichever
		/// subscriber handles the request.
		/// </summary>
		public class CanvasSenderParam
		{
			public SceneView.Order Order { get; set; }
			public Action<Canvas> SendCanvas { get; set; }
		}

		/// <summary>
		/// One options bag shared by every common-dialog variant; fields a variant does not set
		/// keep these defaults. Note that animation defaults to false while the synchronous helpers
		/// pass true.
		/// </summary>
		public class CommonDialogArgs
		{
			public string title = null;
			public string text = null;
			public Sprite sprite = null;
			public FlowText flowText = null;
			public GameObject prefab = null;
			public bool confirm = false;
			public Action ok = null;
			public Action cancel = null;
			public Action<GameObject, Action, Action> onInstantiate = null; // obj, ok=button1, cancel=button2
			public string okButtonText = null;
			public string cancelButtonText = null;
			public bool animation = false;
			public int? dialogWidth = null;
			public bool isHide = true;
			public bool isBlockClose = false;
			public bool isImportant = false;
			public bool isNotCloseActive = false;
			public bool isNotTitle = false;
			public bool isEnableTextOutline = false;
			/// <summary>
			/// Puts the close button at the dialog's lower-left corner.
			/// </summary>
			public bool isAnchorsUnderLeftClick = false;
			public bool isTransparentBackground = false;
			/// <summary>
			/// Brings the dialog layer in front of every other layer when the dialog opens.
			/// </summary>
			public bool isDialogDisplayAwaysInFront = false;
			/// <summary>
			/// On a phone the dialog is placed at the centre of the screen.
			/// </summary>
			public bool isCenterPositionForSmartPhone = false;
			/// <summary>
			/// Default text alignment; ShowMessageDialog overwrites it only when textAnchor is
			/// given.
			/// </summary>
			public TextAnchor textAnchor = TextAnchor.MiddleCenter;
			public ParagraphLayout.AnchorX anchorX = ParagraphLayout.AnchorX.Center;
		}


		/// <summary>
		/// Names a dialog for ShowDialog and HideDialog; name is null when the object-only
		/// overloads are used.
		/// </summary>
		public class DialogArgs
		{
			public string name;
			public object args;

			public DialogArgs(string name, object args)
			{
				this.name = name;
				this.args = args;
			}
		}

		/// <summary>
		/// Carries the text, the optional close callback and the button label for
		/// ShowExceptionDialog.
		/// </summary>
		public class ExceptionDialogArgs
		{
			public string title;
			public string message;
			public Action close;
			public string buttonLabel;
		}
	}
}

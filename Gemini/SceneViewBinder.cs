/*
 * Connects a SceneModel's view events to the SceneView on the same GameObject and to a ViewScreen
 * created from screenPrefab. Bind creates the screen and binds every ISceneBinder beneath it. It
 * then subscribes handlers that switch layers by flag, show or hide named layers, set the screen's
 * block states, drive the loading screen and the exception dialog, and hand out canvases on
 * request. The loading screen prefab is swapped after the first Title load, after the first Home
 * load, and possibly once when the tutorial ends.
 */
using System;
using UnityEngine;
using UniRx;
using Gemini.Resource;

namespace Gemini
{
	/// <summary>
	/// シーン管理クラスです。
	/// シーンの読み込み完了を判定し、読み込み中画面の制御を行います。
	/// </summary>
	public class SceneViewBinder :DefaultBinder
	{
		[SerializeField]
		private ViewScreen screenPrefab = default;

		private ViewScreen screen;

		[SerializeField]
		private LoadingScreenBase secondLoadingScreenPrefab = default;

		[SerializeField]
		private LoadingScreenBase loadingScreenPrefab = default;

		[SerializeField]
		public ListFlagValues layerFlagValues = default;

		public override void Bind(SceneModel model)
		{
			var view = GetComponent<SceneView>();

			// The screen must exist before the subscriptions below, since every handler writes to
			// it.
			this.screen = Instantiate<ViewScreen>(screenPrefab);
			foreach (var item in this.screen.transform.GetComponentsInChildren<ISceneBinder>())
			{
				item.Bind(model);
			}

			model.View.OnClickEffectGachaMode
				.Subscribe( use => {
					this.screen.SetGachaAnimationMode( use );
				})
				.AddTo( this.Disposables );

			model.View.OnChangeGachaCamera
				.Subscribe( gachaCam =>
				{
					this.screen.SetGachaCamera( gachaCam );
				})
				.AddTo( this.Disposables );

			// ビューが人に見せる有効な状態
			model.View.OnLayerFlag
				.Subscribe(flagName =>
				{
					// The enum name is looked up in layerFlagValues to get its integer mask.
					// History is recorded before ChangeLayer, and it only records when some
					// currently registered layer carries the flag.
					var flag = layerFlagValues.Find(flagName.ToString());
					view.RecordViewHistory(flagName);
					view.ChangeLayer(flag.Value);
				}).AddTo(this.Disposables);

			// Buffer(2, 1) pairs each flag with the one before it, so A, B, C gives [A, B] and
			// then [B, C]; the first flag alone triggers nothing. PopLast runs first, so PopFirst
			// then reads the older value.
			model.View.OnLayerFlag.Buffer(2, 1)
				.Subscribe(flags =>
					{
						var newFlag = flags.PopLast();
						var oldFlag = flags.PopFirst();

						model.View.InvokeLayerLeave(oldFlag , newFlag) ;
					}).AddTo(this.Disposables);

			model.View.OnShowLayers
				.Subscribe(layerNameList =>
				{
					foreach (var layerName in layerNameList)
					{
						view.ShowLayer(layerName);
					}
				}).AddTo(Disposables);

			model.View.OnHideLayers
				.Subscribe(layerNameList =>
				{
					foreach (var layerName in layerNameList)
					{
						view.HideLayer(layerName);
					}
				}).AddTo(Disposables);

			// ブロック状態
			model.View.OnBlock
				.Subscribe(x =>
				{
					screen.Block = x;
					// The client blocker animation is active only while the general block is off.
					screen.ClientBlockerAnimation.gameObject.SetActive(!x);
				}).AddTo(this.Disposables);

			// ブロック状態 : シーン読み込みのみ
			model.View.OnSceneLoadingBlock
				.Subscribe(x =>
				{
					screen.SceneLoadingBlock = x;
				}).AddTo(this.Disposables);

			// ブロック状態
			model.View.OnClientBlock
				.Subscribe(x =>
				{
					screen.ClientBlock = x;
				}).AddTo(this.Disposables);

			// アニメーションを含まないブロック状態
			model.View.OnNonAnimBlock
				.Subscribe(x =>
				{
					screen.BlockNonAnimated = x;
				}).AddTo(this.Disposables);

			// 例外発生ダイアログ表示
			model.View.OnShowExceptionDialog
				.Subscribe(args =>
				{
					screen.ExceptionDialog.Show(args.title, args.message, args.close, args.buttonLabel);

					// block : 解除
					screen.ClientBlock = false;
				}).AddTo(this.Disposables);



			// ローディング画面表示 : ブロッカー解除
			model.View.OnShowLoadingScreen
				.Subscribe(_ =>
				{
					// Showing and hiding bracket the loading screen in mirror order: the blocker
					// is disallowed and then the screen is shown; the screen is hidden and then
					// the blocker is allowed again.
					screen.AllowBlocker = false;
					screen.LoadingScreen.Show();
				}).AddTo(this.Disposables);

			// ローディング画面非表示 : ブロッカー適応
			model.View.OnHideLoadingScreen
				.Subscribe(_ =>
				{
					screen.LoadingScreen.Hide();
					screen.AllowBlocker = true;
				}).AddTo(this.Disposables);

			// スクリーンマスク割合
			model.View.OnScreenMaskValue
				.Subscribe(value =>
				{
					screen.SetTransitionValue(value);
				}).AddTo(this.Disposables);

			// ローディング : 進捗
			model.View.OnLoadingProgress
				.Subscribe(x =>
				{
					screen.LoadingScreen.Progress = x;
				}).AddTo(this.Disposables);

			// ローディング : メッセージ
			model.View.OnLoadingMessage
				.Subscribe(x =>
				{
					screen.LoadingScreen.Message = x;
				}).AddTo(this.Disposables);

			// The tutorial callback captures this action and nulls it on its first run. The switch
			// to loadingScreenPrefab therefore happens at most once, and only if a tutorial is
			// active at that moment.
			Action switchLoadScreenForTutorial = () => { screen.ChangeLoadingScreen(loadingScreenPrefab); };

			ScenarioPlayerManager.Instance.OnEndTutorialOnce = () =>
			{
				if ( TutorialInfo.Instance.IsTutorialActive() )
					switchLoadScreenForTutorial?.Invoke();

				switchLoadScreenForTutorial = null;
			};

			// Where plus First make each of these two subscriptions fire on the first matching
			// load only, after which it completes; neither is added to Disposables.
			model.Loader.OnLoadCompleted
				.Where(f => SceneFlag.Title == f)
				.First().Subscribe(_ =>
					{
						screen.ChangeLoadingScreen(secondLoadingScreenPrefab);
					});

			model.Loader.OnLoadCompleted
				.Where(f => SceneFlag.Home == f)
				.First().Subscribe(_ =>
					{
						screen.ChangeLoadingScreen(loadingScreenPrefab);
					});

			model.View.OnCanvasSender
				.Subscribe(arg =>
			{
				// A null arg skips the call entirely, and an arg whose Order has no value gets the
				// Main canvas.
				arg?.SendCanvas?.Invoke(view.GetLayerCanvas(arg?.Order ?? SceneView.Order.Main));
			}).AddTo(this.Disposables);

			// The tutorial blocker binds last, after the screen's child binders and all handlers
			// are in place.
			screen.BlockerForTutorial.Bind(model);

		}
	}
}

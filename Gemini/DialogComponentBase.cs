/*
 * Turns a deployable component into a modal dialog on a shared dialog layer. DeployAsDialog finds
 * or caches that layer through DialogPrefabCache, brings it to the front and deploys the dialog
 * full-screen into it. OnDeploy keeps the dialog inactive and adds a dimmer button behind it; Show
 * or FadeIn then fills the content through OnDialogShow and makes it visible, optionally scaling
 * DeployPanel up from zero. Hide, reached directly or after FadeOut, runs OnDialogHide and the
 * registered hide callback, then undeploys the dialog and removes it from the layer.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UniRx;
using GeServerAgent.Utility;
using System.Collections;

namespace Gemini
{
	/// <summary>
	/// ダイアログのベースとなるクラス
	/// </summary>
	public abstract class DialogComponentBase<ShowParameterType>
		: DeployableComponentBase, IPageDialogComponent<ShowParameterType>
	{
		/// <summary>
		/// Set once per deployment by OnDeploy and cleared in OnUndeploy.
		/// </summary>
		DialogDimmerButton _dimmer;
		public DialogDimmerButton Dimmer { get { return _dimmer; } }

		/// <summary>
		/// ダイアログ(Rootが透明なので)の中にあるパネルの大元
		/// アニメーションさせる起点になる
		/// </summary>
		public DeployableComponentBase DeployPanel { get; set; }

		//--------------------------------------
		// Easing
		//--------------------------------------
		/// <summary>
		/// イージング指定
		/// </summary>
		public virtual CurveUtil.Easing Easing { get { return CurveUtil.Easing.None; } }

		/// <summary>
		/// アニメーション有無
		/// </summary>
		public virtual bool Animation { get { return false; } }

		public Action OnCloseButtonClick;

		/// <summary>
		/// ユーザーが操作してクローズしようとした時に呼ばれます
		/// </summary>
		public Func<bool> OnCloseConfirm;

		/// <summary>
		/// Holds a single callback; each call to OnHide replaces the previous one.
		/// </summary>
		private Action _onHideCallback;

		/// <summary>
		/// A non-null override replaces the default dimmer behaviour (raise OnCloseButtonClick,
		/// then fade out or hide).
		/// </summary>
		protected virtual Action onDimmerClick { get; } = null;
		protected virtual bool IsDeployDimmerButton { get; } = true;

		protected abstract Task OnDialogDeploy();

		protected abstract void OnDialogUndeploy();

		protected abstract void OnDialogShow(ShowParameterType param);

		protected abstract void OnDialogHide();

		public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
		{
			// The dialog stays inactive after deployment until Show or FadeInDialog activates it.
			this.gameObject.SetActive(false);

			// モーダル背景マスク生成
			if ((null == _dimmer) && IsDeployDimmerButton)
			{
				_dimmer = await SingletonMonoBehaviour<Gemini.Resource.Cache.DialogPrefabCache>.Instance.DeployDialogDimmerButton(this);
				if (null == onDimmerClick)
				{
					// The default dimmer click closes the dialog the same way the close flow does,
					// animated when Animation is true.
					_dimmer.OnClick = () =>
					{
						OnCloseButtonClick?.Invoke();
						if (this.Animation) { FadeOut(); }
						else { this.Hide(); }
					};
				}
				else
				{
					_dimmer.OnClick = onDimmerClick;
				}
			}

			await OnDialogDeploy();

			// panelは初期非表示にしておく（透明にしておく）
			if (null != DeployPanel && this.Animation)
			{
				// With animation, the panel stays hidden so that FadeInDialog can scale it up from
				// zero when it appears.
				DeployPanel.gameObject.SetActive(false);
			}
		}

		public override void OnUndeploy()
		{
			// The reference is dropped here so that the next OnDeploy creates a new dimmer.
			_dimmer = null;
			OnDialogUndeploy();
		}

		public static async Task<PrefabType> DeployAsDialog<PrefabType>(PrefabType prefab
			, IDeployerComponent deployer
			, PageDialogViewLayer pageDialogViewLayer = null
			, Transform parent = null) where PrefabType : DeployableComponentBase
		{
			// The layer is looked up in the cache first; only when it is not cached is it taken
			// from the argument or found through the SceneRoot's layer of that name, and then
			// stored.
			PageDialogViewLayer targetPageDialogViewLayer = SingletonMonoBehaviour<Gemini.Resource.Cache.DialogPrefabCache>.Instance.GetPageDialogViewLayer();
			if (null == targetPageDialogViewLayer)
			{
				if (null == pageDialogViewLayer)
				{
					SceneRoot root = deployer.SceneModel.Loader.GetComponentInParent<SceneRoot>();
					ViewLayer layer = root.GetLayer(nameof(PageDialogViewLayer));
					targetPageDialogViewLayer = layer.GetComponentInParent<PageDialogViewLayer>();

					if (null != targetPageDialogViewLayer)
					{
						SingletonMonoBehaviour<Gemini.Resource.Cache.DialogPrefabCache>.Instance.SetPageDialogViewLayer(targetPageDialogViewLayer);
					}
				}
				else
				{
					targetPageDialogViewLayer = pageDialogViewLayer;
					SingletonMonoBehaviour<Gemini.Resource.Cache.DialogPrefabCache>.Instance.SetPageDialogViewLayer(targetPageDialogViewLayer);
				}
				if (null == targetPageDialogViewLayer)
				{
					GeLogger.Warning("targetPageDialogViewLayer is null");
				}
			}
			else
			{
				// A cached layer may have been hidden earlier, so its Canvas is enabled again and
				// its CanvasGroup is made opaque.
				var canvas = targetPageDialogViewLayer.GetComponent<Canvas>();
				if (null != canvas)
				{
					canvas.enabled = true;
				}

				var canvasGroup = targetPageDialogViewLayer.GetComponent<CanvasGroup>();
				if (null != canvasGroup)
				{
					canvasGroup.alpha = 1;
				}
			}
			// Moving the layer to the last sibling draws it above the other layers.
			targetPageDialogViewLayer.transform.SetAsLastSibling();

			// Dialogs are always deployed with Fill, covering the whole layer or the given parent.
			return await prefab.Deploy(prefab, deployer, new LayoutOption { Fill = true }, parent ?? targetPageDialogViewLayer.transform);
		}

		/// <summary>
		/// ダイアログ表示
		/// </summary>
		public void Show(ShowParameterType param)
		{
			try
			{
				// Subclass content is set first, and the layer is shown before the dialog is
				// activated.
				OnDialogShow(param);

				// ダイアログが属するレイヤーを表示
				var targetPageDialogViewLayer = SingletonMonoBehaviour<Gemini.Resource.Cache.DialogPrefabCache>.Instance.GetPageDialogViewLayer();

				targetPageDialogViewLayer.Show(this);

				this.gameObject.SetActive(true);

				// The fade-in starts on the next frame, after the dialog has become active.
				if (Animation)
				{
					// アニメーション
					Observable.NextFrame().Subscribe(async __ =>
					{
						await FadeInDialog();
					});
				}
			}
			catch (Exception e)
			{
				SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
			}
		}

		/// <summary>
		/// ダイアログ非表示
		/// </summary>
		public void Hide()
		{
			try
			{
				// Unity's equality operator treats a destroyed component as null, so a dialog that
				// was already destroyed is ignored.
				if (this == null) return;

				if (this.gameObject != null)
				{
					this.gameObject.SetActive(false);
				}
				else
				{
					// ゲームオブジェクトが無ければ処理しない
					return;
				}

				OnDialogHide();

				// OnDialogHide and the hide callback may destroy the dialog, so it is checked
				// again after each of them.
				if ((this == null) || (this.gameObject == null)) return;

				// The hide callback runs only while this component is enabled.
				if (this.enabled)
				{
					_onHideCallback?.Invoke();
				}

				if ((this == null) || (this.gameObject == null)) return;

				// Passing true also removes the dialog from its deployer's DeployedComponents.
				Undeploy(true);

			}
			catch (Exception e)
			{
				SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
			}
		}

		public override void Undeploy(bool removeFromDeployer = false)
		{
			base.Undeploy(removeFromDeployer);

			// After the base teardown, the dialog is removed from the shared layer if that layer
			// still exists.
			var targetPageDialogViewLayer = SingletonMonoBehaviour<Gemini.Resource.Cache.DialogPrefabCache>.Instance.GetPageDialogViewLayer();
			if ((null != targetPageDialogViewLayer) && (null != targetPageDialogViewLayer.gameObject))
			{
				targetPageDialogViewLayer.Hide(this);
			}
		}

		/// <summary>
		/// ダイアログ表示 フェードイン
		/// </summary>
		public void FadeIn(ShowParameterType param)
		{
			try
			{
				// Unlike Show, this neither activates the dialog nor shows the layer itself;
				// FadeInDialog does both once DeployPanel is set.
				OnDialogShow(param);

				Observable.NextFrame().Subscribe(async __ =>
				{
					await FadeInDialog();
				});
			}
			catch (Exception e)
			{
				SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
			}
		}

		/// <summary>
		/// ダイアログ非表示 フェードアウト
		/// </summary>
		public void FadeOut()
		{
			// Starts FadeOutAsync without waiting for it, so callers such as the dimmer click
			// return at once.
			Observable.ReturnUnit().Subscribe(async _ =>
			{
				await FadeOutAsync();
			});
		}

		/// <summary>
		/// ダイアログ非表示 フェードアウト
		/// </summary>
		public async Task FadeOutAsync()
		{
			try
			{
				// Hide, and with it the undeploy, runs only after the shrink animation has
				// finished.
				await FadeOutDialog().ToObservable();
				this.Hide();
			}
			catch (Exception e)
			{
				SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
			}
		}

		public void SetPanel(DeployableComponentBase panel)
		{
			this.DeployPanel = panel;
		}

		/// <summary>
		/// ダイアログフェードイン
		/// </summary>
		protected IEnumerator FadeInDialog()
		{
			if (null == DeployPanel) yield break;

			RectTransform panelRect = DeployPanel.gameObject.GetComponent<RectTransform>();
			// The panel's current scale is the target; starting from zero, BackEaseOut grows it
			// over 0.2 seconds, overshooting slightly before it settles.
			var goalScale = panelRect.localScale;
			var fromScale = new Vector3(0, 0, 0);
			panelRect.localScale = fromScale;

			var targetPageDialogViewLayer = SingletonMonoBehaviour<Gemini.Resource.Cache.DialogPrefabCache>.Instance?.GetPageDialogViewLayer();
			if (null == targetPageDialogViewLayer)
			{
				yield break;
			}

			// 通常ではPage追加の時にOnDeployしているので、非表示になっているので注意
			targetPageDialogViewLayer.Show(this);

			this.gameObject.SetActive(true);
			DeployPanel.gameObject.SetActive(true);

			var curve = CurveUtil.MakeEasing(CurveUtil.Easing.BackEaseOut);
			// Time.deltaTime advances the animation, so it follows the game's time scale.
			yield return CoroutineUtil.Move<float>((t) =>
			{
				panelRect.localScale = Vector3.Lerp(fromScale, goalScale, t);
			}, curve, 0.2f, () => { return Time.deltaTime; });
		}

		/// <summary>
		/// フェードアウト
		/// </summary>
		protected IEnumerator FadeOutDialog()
		{
			if (null == DeployPanel) yield break;

			RectTransform panelRect = DeployPanel.gameObject.GetComponent<RectTransform>();
			var goalScale = new Vector3(0, 0, 0);
			// Shrinks from the current scale to zero over 0.2 seconds using BackEaseIn.
			var fromScale = panelRect.localScale;

			var curve = CurveUtil.MakeEasing(CurveUtil.Easing.BackEaseIn);
			yield return CoroutineUtil.Move<float>((t) =>
			{
				panelRect.localScale = Vector3.Lerp(fromScale, goalScale, t);
			}, curve, 0.2f, () => { return Time.deltaTime; });
		}

		public GameObject GameObject => this.gameObject;
		
		public void OnHide(Action callback)
		{
			_onHideCallback = callback;
		}
	}
}

/*
 * Base for UI components that are cloned from a prefab into a parent and tracked in that parent's
 * list of children. Deploy instantiates the clone and positions its RectTransform from a
 * LayoutOption. It can add a frame window, then wires SceneModel and Deployer into the clone,
 * awaits the clone's OnDeploy and records it in the deployer's DeployedComponents. Undeploy runs
 * in the opposite direction: the subclass's OnUndeploy first, then every recorded child, then the
 * GameObject is destroyed. Subscriptions added to Disposables live until the component is
 * destroyed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GeServerAgent.Utility;
using UniRx;
using UnityEngine;

namespace Gemini
{
	/// <summary>
	/// Cloneして配置することが可能なコンポーネントのベース
	/// </summary>
	public abstract class DeployableComponentBase
		: MonoBehaviour, IDeployableComponent, IDeployerComponent
	{
		/// <summary>
		/// Created in the constructor so it exists before any Unity callback, and disposed in
		/// OnDestroy, so subscriptions added here end with the GameObject.
		/// </summary>
		protected CompositeDisposable Disposables { get; private set; }

		public IDeployerComponent Deployer { get; set; }

		public virtual bool UseFrameWindow { get; protected set; } = false;

		/// <summary>
		/// Filled by Deploy when this component is the deployer; created lazily there, so it stays
		/// null until the first child is deployed.
		/// </summary>
		public List<IDeployableComponent> DeployedComponents { get; set; }
		public SceneModel SceneModel { get; set; }


		public DeployableComponentBase()
		{
			Disposables = new CompositeDisposable();
		}

		private void OnDestroy()
		{
			Disposables.Dispose();
		}


		public RectTransform GetRect()
		{
			return this.gameObject.GetComponent<RectTransform>();
		}

		/// <summary>
		/// Returns the configured clone, not this instance; the instance it is called on (often the
		/// prefab itself) only lends its SceneModel and UseFrameWindow value.
		/// </summary>
		public virtual async Task<PrefabType> Deploy<PrefabType>(PrefabType original
			, IDeployerComponent deployer
			, LayoutOption layoutOption = null
			, Transform parentTransform = null) where PrefabType : Component, IDeployableComponent, IDeployerComponent
		{
			// 指定が無ければPrefabの大きさのまま配置する
			layoutOption = layoutOption ?? new LayoutOption();

			this.SceneModel = deployer.SceneModel;

			if (null == parentTransform)
			{
				parentTransform = deployer.GetTransform();
			}

			// The clone is parented to parentTransform when given, otherwise to the deployer's own
			// transform.
			var clone = Instantiate<PrefabType>(original, parentTransform);

			var rect = (clone as IDeployableComponent).GetRect();

			if (layoutOption.Fill)
			{
				// 自身を全画面になるように設定する
				rect.anchorMin = Vector2.zero;
				// Fill stretches the anchors across the whole parent with zero offsets, so the
				// clone matches the parent's rect and Resize is skipped.
				rect.anchorMax = new Vector2(1, 1);
				rect.pivot = new Vector2(0, 1);
				rect.offsetMin = Vector2.zero;
				rect.offsetMax = Vector2.zero;
			}
			else if (!layoutOption.RectAsIs)
			{
				// 生成時のPrefabのアンカー設定を尊重する
				Vector2 baseAnchorMin = rect.anchorMin;
				Vector2 baseAnchorMax = rect.anchorMax;
				Vector2 basePivot = rect.pivot;

				// Example with UseRightAnchor, MarginRight 20 and Width 300: both anchors and the
				// pivot sit at x = 1 and the offsets go from 0 to -20, and Resize then sets the
				// width to 300 while keeping the pivot at -20, so the right edge is 20 units
				// inside the parent's right edge.
				if (layoutOption.UseBottomAnchor || layoutOption.UseRightAnchor)
				{
					float anchorMinX = rect.anchorMin.x;
					float anchorMinY = rect.anchorMin.y;
					float anchorMaxX = rect.anchorMax.x;
					float anchorMaxY = rect.anchorMax.y;
					float pivotX = basePivot.x;
					float pivotY = basePivot.y;

					int marginLeft = layoutOption.MarginLeft;
					float marginBottomTop = rect.offsetMin.y;
					int marginRighLeft = (layoutOption.Width + layoutOption.MarginLeft);
					float marginRightTop = rect.offsetMax.y;

					if (layoutOption.UseRightAnchor)
					{
						anchorMinX = 1;
						anchorMaxX = 1;
						pivotX = 1;
						marginLeft = 0;
						marginRighLeft = -1 * layoutOption.MarginRight;
					}

					// A bottom anchor pins the bottom edge MarginBottom above the parent's bottom;
					// otherwise the prefab's vertical anchors and bottom offset are kept and only
					// the top moves down by MarginTop.
					if (layoutOption.UseBottomAnchor)
					{
						anchorMinY = 0;
						anchorMaxY = 0;
						pivotY = 0;
						marginBottomTop = layoutOption.MarginBottom;
						marginRightTop = layoutOption.MarginTop;
					}
					else
					{
						marginRightTop = -1 * layoutOption.MarginTop;
					}

					rect.anchorMin = new Vector2(anchorMinX, anchorMinY);
					rect.anchorMax = new Vector2(anchorMaxX, anchorMaxY);
					rect.pivot = new Vector2(pivotX, pivotY);
					rect.offsetMin = new Vector2(marginLeft, marginBottomTop);
					rect.offsetMax = new Vector2(marginRighLeft, marginRightTop);

					// リサイズ
					Resize(layoutOption, original.gameObject, rect);
				}
				else if (layoutOption.UseCenterAnchor)
				{

					// Middle寄せ
					if (0 == layoutOption.MarginLeft && 0 == layoutOption.Width)
					{
						// アンカーとピポットを中央に固定する場合はオフセット値を無視して初期化
						rect.anchorMin = new Vector2(0.5f, 0.5f);
						// With no horizontal margin or width, the clone is centred on the parent
						// at the size that Resize takes from the prefab or from Width and Height.
						rect.anchorMax = new Vector2(0.5f, 0.5f);
						rect.pivot = new Vector2(0.5f, 0.5f);
						rect.offsetMin = Vector2.zero;
						rect.offsetMax = Vector2.zero;
					}
					else
					{
						// 横方向のみ指定がある場合はRelative
						rect.anchorMin = new Vector2(baseAnchorMin.x, 0.5f);
						rect.anchorMax = new Vector2(baseAnchorMax.x, 0.5f);
						rect.pivot = new Vector2(basePivot.x, 0.5f);

						rect.offsetMin = new Vector2(layoutOption.MarginLeft, layoutOption.MarginBottom);
						// Horizontal anchors stay as in the prefab; only the vertical anchors move
						// to the middle.
						rect.offsetMax = new Vector2(layoutOption.Width + layoutOption.MarginLeft, layoutOption.MarginTop * 2);
					}

					// リサイズ
					Resize(layoutOption, original.gameObject, rect);
				}
				else if (layoutOption.StretchHeight)
				{
					// 可変の高さはAnchorはResizeする前の値を設定する
					if (layoutOption.Width <= 0)
					{
						// 横サイズの指定が無い場合はオブジェクトと同じ値にする（基本的には1920）
						layoutOption.Width = (int)rect.rect.width;
					}

					// リサイズ
					Resize(layoutOption, original.gameObject, rect);

					// The vertical anchors span the whole parent, so the height follows the parent
					// minus MarginBottom and MarginTop.
					rect.anchorMin = new Vector2(baseAnchorMin.x, 0);
					rect.anchorMax = new Vector2(baseAnchorMax.x, 1);

					// 特殊対応
					if (5 == (int)(10 * baseAnchorMin.x) && 5 == (int)(10 * baseAnchorMax.x))
					{
						// アンカーが0.5,0.5だった場合、サイズ指定した横位置を中央になるように調整する
						float width = 0.5f * layoutOption.Width;

						// Example: Width 400, MarginLeft 0 and an anchor x of 0.5 (10 * 0.5 gives
						// 5) give offsets from -200 to 200, so the clone is centred on the anchor.
						rect.offsetMin = new Vector2(layoutOption.MarginLeft - width, layoutOption.MarginBottom);
						rect.offsetMax = new Vector2(width + layoutOption.MarginLeft, -1 * layoutOption.MarginTop);
					}
					else
					{
						rect.offsetMin = new Vector2(layoutOption.MarginLeft, layoutOption.MarginBottom);
						rect.offsetMax = new Vector2(layoutOption.Width + layoutOption.MarginLeft, -1 * layoutOption.MarginTop);
					}

					// 最大の高さ設定がある場合は、アンカーをセンターに変更して制限をかける
					if (0 < layoutOption.MaxHeight && (float)layoutOption.MaxHeight < rect.rect.height)
					{
						// rect.rect.height is read after stretching; when it exceeds MaxHeight,
						// the anchors collapse to the vertical middle and the height is fixed at
						// MaxHeight.
						rect.anchorMin = new Vector2(rect.anchorMin.x, 0.5f);
						rect.anchorMax = new Vector2(rect.anchorMax.x, 0.5f);
						rect.sizeDelta = new Vector2(layoutOption.Width, layoutOption.MaxHeight);
					}
				}
				else
				{
					// 生成時点での親との関係性より、幅の指定で配置する
					rect.offsetMin = new Vector2(layoutOption.MarginLeft, layoutOption.MarginBottom);
					// Keeps the prefab's anchors and places the clone by margins and Width
					// relative to them.
					rect.offsetMax = new Vector2(layoutOption.Width + layoutOption.MarginLeft, -1 * layoutOption.MarginTop);

					// リサイズ
					Resize(layoutOption, original.gameObject, rect);
				}
			}
			// Moving the clone to the first sibling draws it behind its siblings, since the UI
			// renders earlier siblings first.
			if (layoutOption.Background)
			{
				// 背景を作る
				clone.transform.SetAsFirstSibling();
			}

			// A non-null value in the option overrides this instance's UseFrameWindow.
			if (layoutOption.UseFrameWindow ?? UseFrameWindow)
			{
				// 必要であればモーダル背景を配置
				await SingletonMonoBehaviour<Gemini.Resource.Cache.FrameWindowPrefabCache>.Instance.DeployFrameWindow(clone, new LayoutOption { Fill = true, Background = true });
			}

			var deployableComponent = clone as IDeployableComponent;
			// SceneModel and Deployer are set before OnDeploy, so subclasses can already use them
			// during their initialisation.
			deployableComponent.SceneModel = this.SceneModel;
			deployableComponent.Deployer = deployer;
			await clone.OnDeploy(deployer, layoutOption);

			// 配置したリストに格納しておく
			if (null == deployer.DeployedComponents)
			{
				deployer.DeployedComponents = new List<IDeployableComponent>();
			}
			// Recording the clone here is what lets the deployer's UndeployComponents remove it
			// later.
			deployer.DeployedComponents.Add(clone);

			return clone;
		}

		/// <summary>
		/// 配置されたコンポーネントを削除
		/// </summary>
		public virtual void UndeployComponents()
		{
			// Children are undeployed with removeFromDeployer left false, so none of them removes
			// itself from the list while it is being enumerated; the list is cleared afterwards.
			if (null != DeployedComponents)
			{
				foreach (var deployableComponent in DeployedComponents)
				{
					deployableComponent?.Undeploy();
				}
				DeployedComponents.Clear();
			}
		}

		public virtual void Undeploy(bool removeFromDeployer = false)
		{
			// Runs the subclass's cleanup first, then the children's, then detaches this component
			// from its deployer and destroys it.
			OnUndeploy();

			UndeployComponents();

			if (removeFromDeployer)
			{
				if (null != Deployer && null != Deployer.DeployedComponents)
				{
					Deployer.DeployedComponents.Remove(this);
				}
			}
			Deployer = null;

			// Unity's equality operator reports a destroyed object as null, so this skips Destroy
			// when the object is already gone.
			if ((this != null) && (this.gameObject != null))
			{
				Destroy(this.gameObject);
			}
		}

		/// <summary>
		/// Width and height come from the prefab's sizeDelta unless the option gives a positive
		/// value; e.g. Width 0 and Height 120 on a 300×80 prefab give 300×120.
		/// </summary>
		private void Resize(LayoutOption layoutOption, GameObject original, RectTransform targetRect)
		{
			var originalRect = original.GetComponent<RectTransform>();

			// リサイズ
			var width = originalRect.sizeDelta.x;
			if (0 < layoutOption.Width)
			{
				width = layoutOption.Width;
			}
			var height = originalRect.sizeDelta.y;
			if (0 < layoutOption.Height)
			{
				height = layoutOption.Height;
			}

			// With StretchHeight, the height is set afterwards by the anchors and offsets, so no
			// fixed height is applied here.
			if (layoutOption.StretchHeight) { height = 0; } // 固定のサイズ指定が不要の場合は0で初期化しておく

			targetRect.sizeDelta = new Vector2(width, height);
		}

		/// <summary>
		/// 配置後の初期化
		/// 子があれば、ここでInitializeすればいいかと。
		/// </summary>
		public abstract Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption);

		public abstract void OnUndeploy();


		public Transform GetTransform()
		{
			return transform;
		}
	}
}

/*
 * Confirmation popup for changing the favorite unit. Initialize shows icons and names for the
 * current and new unit, and uses the new unit's current limit-break entry to decide whether the
 * special-image toggle is offered. OnDeploy wires the buttons; OK turns the toggle into a
 * variation number, passes a HomeUnitEntity to the stored callback and hides the popup, while
 * cancel and the dimmer only hide it. ProfileFavoriteChangePanel keeps this popup and calls
 * Initialize again for every unit picked.
 */
using GeServerAgent;
using GeServerAgent.Model.Entity.ViewModel.Profile;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
	/// <summary>
	/// 得意ユニット変更画面で開く、変更するユニットの特別演出があるかの確認を行うポップアップ
	/// </summary>
	class ProfileFavoriteChangeComponent : DeployableComponentBase
	{
		[SerializeField]
		private RectTransform BeforeUnitParent;

		[SerializeField]
		private Text BeforeUnitName;

		[SerializeField]
		private RectTransform AfterUnitParent;

		[SerializeField]
		private Text AfterUnitName;

		[SerializeField]
		public Toggle IsGodStandImageCheck;

		[SerializeField]
		public Button OkButton;

		[SerializeField]
		public Button CancelButton;

		private DialogDimmerButton _dimmer;

		private Func<HomeUnitEntity, Task> OnChange;

		//変更実行のため、ユニット情報を一時保存
		GeServerAgent.Model.Entity.ViewModel.Unit.UnitEntity afterUnitInfo;

		public override bool UseFrameWindow => true;

		public void Initialize(GeServerAgent.Model.Entity.ViewModel.Unit.UnitEntity beforeUnit, GeServerAgent.Model.Entity.ViewModel.Unit.UnitEntity afterUnit, Func<HomeUnitEntity, Task> onChange = null)
		{
			//ユニット情報後で使う。画面生成の前でもOK。
			var afterUncapInfo = LimitBreakService.Instance.GetCurrentUncapEntity(afterUnit);

			// Old icons are destroyed before new ones are added, because the same popup is
			// reinitialized for each pick.
			foreach (Transform item in BeforeUnitParent.transform)
			{
				Destroy(item.gameObject);
			}

			foreach (Transform item in AfterUnitParent.transform)
			{
				Destroy(item.gameObject);
			}
			UnitIcon.GetInstance(
					unit: beforeUnit,
					parent: BeforeUnitParent,
					useFavoriteFrame: true
					);

			UnitIcon.GetInstance(
					unit: afterUnit,
					parent: AfterUnitParent,
					useFavoriteFrame: true
					).IsLongClickable = false;

			BeforeUnitName.text = beforeUnit.UnitName;
			AfterUnitName.text = afterUnit.UnitName;

			// With no uncap entry, or a variation number of 0, the toggle is hidden, off and
			// disabled; with a variation of 2 it is shown, enabled and on by default.
			var isGodStand = afterUncapInfo != null
				//最強に関する限界突破かどうか（＝ヴァリエーションが0以外か）
				&& afterUncapInfo.VariationNumber > 0;

			IsGodStandImageCheck.interactable = isGodStand;

			IsGodStandImageCheck.isOn = isGodStand;

			//カスタムイメージに対応しているかどうか
			IsGodStandImageCheck.gameObject.SetActive(isGodStand);

			OnChange = onChange;

			afterUnitInfo = afterUnit;
		}

		public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
		{

			CancelButton.OnClick(_ =>
				{
					this.gameObject.SetActive(false);
				}, interval: 0.5f);

			OkButton.OnClick(_ =>
			{
				try
				{
					// Sends VariationNo 1 when the toggle is on and 0 otherwise. The Task returned
					// by OnChange is not awaited, so this catch only sees exceptions thrown before
					// the callback's first await.
					var isGodStand = IsGodStandImageCheck.isOn ? 1 : 0;
					var favoriteUnit = new HomeUnitEntity {UnitId = (long)afterUnitInfo.UnitId, VariationNo = isGodStand};

					OnChange?.Invoke(favoriteUnit);
					this.gameObject.SetActive(false);
				}
				catch (Exception ex)
				{
					ExceptionHandler.Instance.Handle(ex);
				}
			}, interval: 0.5f);
			// The dimmer is created on the first deploy only and, like cancel, just hides the
			// popup.
			if (_dimmer == null)
			{
				_dimmer = await SingletonMonoBehaviour<Resource.Cache.DialogPrefabCache>.Instance.DeployDialogDimmerButton(this);

				_dimmer.OnClick = () =>
				{
					this.gameObject.SetActive(false);
				};
			}
		}

		public override void OnUndeploy()
		{
		}
	}
}

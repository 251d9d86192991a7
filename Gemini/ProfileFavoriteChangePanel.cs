/*
 * Unit picker for the favorite unit. OnPanelDeploy builds a single-select unit list, hooks the
 * filter component's sort and filter callbacks to it and wires the close button. Initialize then
 * loads the units, marks the current favorite and makes each click open the confirmation popup
 * through FavoriteUniteChange. The popup is deployed on first use and reused afterwards.
 */
using GeServerAgent;
using GeServerAgent.Model.Entity.ViewModel.Profile;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using static GeServerAgent.ServerProvider;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
	/// <summary>
	/// 得意ユニット変更画面でユニットを選択する
	/// </summary>
	class ProfileFavoriteChangePanel : DialogPanelBase<ProfileFavoriteChangeDialog, ProfileFavoriteChangeDialog.ShowParameterType>
	{
		[SerializeField]
		ProfileFavoriteChangeComponent profileFavoriteChangeComponentPrefab;

		ProfileFavoriteChangeComponent _profileFavoriteChangeComponent;

		[SerializeField]
		Button closeButton;

		/// <summary>
		/// ユニットのソートや絞り込みを行う
		/// </summary>
		[SerializeField] ListFilterComponent listFilterComponent;

		/// <summary>
		/// ユニットの配置場所
		/// </summary>
		[SerializeField] RectTransform unitListRect;

		/// ユニットの配置場所
		WrapUnitList unitList;



		public override bool UseDialogFrame => true;

		protected override async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
		{
			// ユニット一覧の配置
			var unitList = await SingletonMonoBehaviour<Resource.Cache.ListPrefabCache>.Instance.DeployWrapUnitList(this,
					   new ListLayoutOption
					   {
						   Width = (int)(unitListRect.rect.width),
					   }, unitListRect);
			this.unitList = unitList;
			unitList.IsMultiSelectable = false; // 複数のアイテムを選択させない

			this.unitList.ListBody.GridLayoutGroup.childAlignment = TextAnchor.UpperCenter;

			await listFilterComponent.OnDeploy(this.Deployer, new LayoutOption());

			listFilterComponent.Reset(PlayerDataType.UnitAlbum, null);
			listFilterComponent.SetDialogCenter();
			listFilterComponent.OnApplySort = OnApplyUnitSort;
			listFilterComponent.OnApplyFilters = unitList.ApplyFilters;
			listFilterComponent.GetCurrentSortType(GetType().Name, PlayerDataSortType.RarityDesc);


			closeButton.OnClick(_ =>
					   {
						   _parentDialog.Hide();
					   }, interval: 0.5f);
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public void Initialize(UnitEntity favoriteUnitInfo, System.Func<HomeUnitEntity, Task> onChange)
		{

			var solidUnits = ServerProvider.Model.Unit.GetSimpleUnitsForFavorite(); // 所持ユニットを取得
			var units = unitList.InitializeUnits(solidUnits, WrapUnitListViewData.UsingSituationEnum.Gallery, false);
			foreach (var data in units)
			{
				// Only the unit whose id equals the current favorite's id is flagged.
				data.IsFavourite = data.Unit.UnitId.Value == favoriteUnitInfo.UnitId.Value;
				data.OnClick = async _ =>
				{
					// Sets the clicked unit's abilities before it goes to the popup; the popup's
					// OK then calls the onChange given in the dialog parameters.
					ServerProvider.Model.Unit.SetUnitAbilities(data.Unit);
					await FavoriteUniteChange(favoriteUnitInfo, data.Unit, onChange);
				};
				data.IsLongClickable = false;
			}
		}

		/// <summary>
		/// 得意ユニットの変更
		/// </summary>
		public async Task FavoriteUniteChange(UnitEntity beforeUnit, UnitEntity afterUnit, System.Func<HomeUnitEntity, Task> onChange)
		{
			// Deploys the popup once; later clicks reactivate it and call Initialize again,
			// because its buttons and dimmer only deactivate it.
			if (_profileFavoriteChangeComponent == null)
			{
				_profileFavoriteChangeComponent = await profileFavoriteChangeComponentPrefab.Deploy(this);
			}
			_profileFavoriteChangeComponent.gameObject.SetActive(true);
			_profileFavoriteChangeComponent.Initialize(beforeUnit, afterUnit, onChange);
		}


		/// <summary>
		/// ユニットのカスタムソートを決定した時の処理を登録
		/// </summary>
		private void OnApplyUnitSort(PlayerDataSortType sortType)
		{
			// 1. 名前順
			// 2. 属性順
			// 3. 選択したソートタイプ
			unitList.ApplyMutipleSort(new[] { PlayerDataSortType.NameAsc, PlayerDataSortType.BattleAttribute, sortType });
		}

		protected override void OnPanelUndeploy()
		{
		}
	}
}

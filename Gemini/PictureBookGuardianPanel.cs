/*
 * Fills the guardian picture-book list. OnDeploy deploys a single-select list with one icon per
 * picture-book guardian, enables clicks only for guardians the player owns, and attaches a sorting
 * and filtering component once. Clicking an owned guardian writes it to
 * PictureBookModel.SelectedGuardian. InitializeGuardianList reapplies the current sort and needs
 * the filter component from OnDeploy.
 */
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using static GeServerAgent.ServerProvider;
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini
{
	public class PictureBookGuardianPanel : DeployableComponentBase
	{
		private GuardianList _guardianList = null;
		private ListFilterComponent _listFilterComponent = null;
		private PictureBookModel _pictureBookModel = null;
		public override bool UseFrameWindow => true;

		public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
		{
			if (ScreenUtil.ScreenIsWiderAspectThanDefault())
			{
				this.gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
				// On wide screens the panel is also shifted 405 units to the left after scaling.
				ScreenUtil.SetPosition(this.gameObject, new Vector3(-405, 0, 0));
			}

			var listLayoutOption = new ListLayoutOption()
			{
				Width = 1030,
				MarginLeft = 40,
				MarginTop = 110,
				MarginBottom = 37,
				SpacingScrollbarForSide = 12
			};

			_guardianList = await SingletonMonoBehaviour<Resource.Cache.ListPrefabCache>.Instance.DeployGuardianList(this, listLayoutOption);
			_guardianList.IsMultiSelectable = false;

			var allRarityGuardianEntities = GeServerAgent.ServerProvider.Model.Guardian.GetGuardiansForPictureBook();

			foreach (var guardianEntity in allRarityGuardianEntities)
			{
				var guardianIcon = _guardianList.AddIcon(guardianEntity, GuardianIcon.UsingSituation.Illustration);

				// ガーデイアンアルバムではまだリストを開くことが出来ないため長押し不可に
				guardianIcon.LongClickAble = false;
				guardianIcon.gameObject.SetLongPointerEnable(guardianIcon.LongClickAble);

				// A PlayerGuardianId of zero or less marks an unowned guardian. Its icon is
				// disabled and gets no click handler.
				if (guardianEntity.PlayerGuardianId.Value <= 0)
				{
					guardianIcon.SetInteractable(false);
				}
				else
				{
					guardianIcon.OnClick = delegate (GuardianIcon _icon)
					{
						// The model is looked up on the first click and cached until OnUndeploy
						// clears it.
						if (null == _pictureBookModel)
						{
							_pictureBookModel = SceneModel.FindModel<PictureBookModel>();
						}
						_pictureBookModel.SelectedGuardian = _icon.Guardian;
					};
				}
			}

			// This check prevents deploying a second filter while the reference is still set.
			// OnUndeploy clears the reference, so the next deploy creates a new filter.
			if (_listFilterComponent == null)
			{
				var listFilterComponent = await SingletonMonoBehaviour<Resource.Cache.ListPrefabCache>.Instance.DeployListFilter(this, new LayoutOption { MarginLeft = 785, MarginTop = 39 });
				_listFilterComponent = listFilterComponent;
				_listFilterComponent.Reset(PlayerDataType.GuardianAlbum);
				// Sort requests route through ApplyGuardianListSort, while filters go straight to
				// the list.
				_listFilterComponent.OnApplySort = ApplyGuardianListSort;
				_listFilterComponent.OnApplyFilters = _guardianList.ApplyFilter;
			}
		}

		/// <summary>
		/// ガーデイアンリストを初期化する
		/// </summary>
		public void InitializeGuardianList()
		{
			// The sort type is looked up by this class's name, so the stored sort belongs to this
			// panel type.
			var sortType = _listFilterComponent.GetCurrentSortType(this.GetType().Name);
			ApplyGuardianListSort(sortType);
		}

		private void ApplyGuardianListSort(PlayerDataSortType sortType)
		{
			_guardianList.ApplyMultiSort(sortType);
		}

		public void Reset()
		{
			_guardianList.ScrollToTop();
			_guardianList.UnselectAll();
		}

		public override void OnUndeploy()
		{
			_guardianList = null;
			_listFilterComponent = null;
			_pictureBookModel = null;
		}
	}
}

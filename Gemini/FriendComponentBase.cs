/*
 * Base for the friend tab panels. On deploy it creates a list filter and a friend icon list, wires
 * the filter's sort and filter callbacks to the list, and hides the filter until the list has
 * items. Subclasses fill _friendList and call Sort, which toggles the filter by item count and
 * applies the current sort type. OnUndeploy drops both references, which is why subclasses check
 * _friendList for null before using it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using GeServerAgent.Model.Entity.ViewModel.Friend;
using GeServerAgent.Model.Entity.ViewModel.Profile;
using GeServerAgent.Model.Entity;
using System.Threading.Tasks;
using Gemini.Resource.Cache;

namespace Gemini
{
	public abstract class FriendComponentBase : DeployableComponentBase
	{
		protected FriendIconList _friendList;
		protected ListFilterComponent _listFilter;

		/// <summary>
		///     フレンドリスト
		/// </summary>
		public FriendIconList FriendList => _friendList;

		/// <summary>
		///     フレンドタブの種類
		/// </summary>
		protected abstract FriendTabType tabType { get; }

		public ListFilterComponent ListFilter => _listFilter;

		public abstract void Initialize(SceneModel model, FriendModel friendModel);

		/// <summary>
		///     フレンドリストをリセットする
		/// </summary>
		protected void Reset(UniRx.ReactiveCollection<FriendEntity> friendList)
		{
			// Clears both the model collection and the on-screen icons so the two stay in step.
			friendList.Clear();
			_friendList.Clear();
		}


		public virtual Task OnChangeTab(FriendModel friendModel)
		{

			if (null != _friendList)
			{
				RefreshListEmptyText();
			}
			
			return Task.CompletedTask;
		}

		/// <summary>
		///     配置時処理
		/// </summary>
		/// <param name="deployer">配置者</param>
		public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
		{
			// Order matters here: the filter is deployed and reset, then the list is awaited, and
			// only after that are the callbacks wired, because they bind to methods of
			// _friendList.
			_listFilter = await ListPrefabCache.Instance.DeployListFilter(this, new LayoutOption
			{
				MarginLeft = 933,
				MarginBottom = 420,
				UseBottomAnchor = true,
			}, transform);

			_listFilter.Reset(PlayerDataType.Friend);
			await InitializeList();

			//リストフィルターのソート種類を見てソートする処理を渡す
			_listFilter.OnApplySort = _friendList.ApplySort;
			//リストフィルターのフィルタをかける
			_listFilter.OnApplyFilters = _friendList.ApplyFilter;

			// Starts hidden; SwitchFilterState shows it once the list has at least one icon.
			_listFilter.gameObject.SetActive(false);
		}

		public override void OnUndeploy()
		{
			_friendList = null;
			_listFilter = null;
		}

		/// <summary>
		///     リストの初期化
		/// </summary>
		private async Task InitializeList()
		{
			ListLayoutOption listLayoutOption = new ListLayoutOption
			{
				Width = 1028,
				MarginLeft = 45,
				MarginTop = 65,
				MarginBottom = 34
			};

			_friendList = await ListPrefabCache.Instance.DeployFriendIconList(this, listLayoutOption);

			RefreshListEmptyText();
		}

		/// <summary>
		///     フレンドアイコンをタッチして開く「フレンドの編成を見る」
		/// </summary>
		protected async void IconButtonOnClick(FriendEntity friend)
		{
			await FriendSquadDialog.ShowDialog(new FriendSquadDialog.DialogArgs
			{
				Friend = friend
			}, this);
		}

		/// <summary>
		///     空のリストの場合に表示するテキストを更新する
		/// </summary>
		private void RefreshListEmptyText()
		{
			// Any enum value not listed here leaves the list's current empty text unchanged.
			switch (tabType)
			{
				case FriendTabType.Search:
					_friendList.SetEmptyText("プレイヤーがいません");
					break;
				case FriendTabType.List:
					_friendList.SetEmptyText(_friendList.DefaultEmptyText);
					break;
				case FriendTabType.Waiting:
					_friendList.SetEmptyText("承認待ちのプレイヤーがいません");
					break;
				case FriendTabType.Offering:
					_friendList.SetEmptyText("申請中のプレイヤーがいません");
					break;
			}
		}

		/// <summary>
		/// ソート処理
		/// </summary>
		protected void Sort()
		{
			SwitchFilterState();
			if (_friendList.Count > 0)
			{
				// The sort type comes from the filter, looked up with this panel's concrete class
				// name and LastLoginDesc as the default argument. Sorting is skipped when the list
				// is empty.
				_friendList.ApplySort(_listFilter.GetCurrentSortType(GetType().Name, PlayerDataSortType.LastLoginDesc));
			}
		}

		/// <summary>
		/// ソートメニューの状態切り替え
		/// </summary>
		protected void SwitchFilterState()
		{
			_listFilter.gameObject.SetActive(_friendList.Count > 0);
		}
	}
}

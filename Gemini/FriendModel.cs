using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Player;
using GeServerAgent.Model.Service;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;

namespace Gemini
{
    public class FriendModel : MonoBehaviour, ISceneModel, ISceneAsyncModel
    {
		public int friendMax;
		/// <summary>
		/// Placeholder until InitializeAsync reads the real id from the social status.
		/// </summary>
		public ulong myId = 9999999999ul;
		public List<GeServerAgent.Model.Entity.ViewModel.Friend.FriendEntity> myFriends = new List<GeServerAgent.Model.Entity.ViewModel.Friend.FriendEntity>();
		public List<GeServerAgent.Model.Entity.ViewModel.Friend.FriendEntity> pendingFriends = new List<GeServerAgent.Model.Entity.ViewModel.Friend.FriendEntity>();
		public List<GeServerAgent.Model.Entity.ViewModel.Friend.FriendEntity> applicatingFriends = new List<GeServerAgent.Model.Entity.ViewModel.Friend.FriendEntity>();
		public ReactiveCollection<GeServerAgent.Model.Entity.ViewModel.Friend.FriendEntity> searchedFriends = new ReactiveCollection<GeServerAgent.Model.Entity.ViewModel.Friend.FriendEntity>();

		//---------------------------------------------
		// フレンド一覧更新処理
		//---------------------------------------------
		public Action refreshFriendList;
		public Action refreshFriendAppendList;
		public Action refreshFriendApplicationList;
		public Action refreshFriendCount;
		/// <summary>
		/// Derived from myFriends, so it changes only when that list is edited or replaced.
		/// </summary>
		public int FriendCount
		{
			get
			{
				return myFriends.Count;
			}
		}
		public Subject<Unit> idSearchButtonSubject = new Subject<Unit>();
		public Subject<Unit> randomSearchButtonSubject = new Subject<Unit>();
		public Subject<List<GeServerAgent.Model.Entity.ViewModel.Friend.FriendEntity>> viewResults = new Subject<List<GeServerAgent.Model.Entity.ViewModel.Friend.FriendEntity>>();

		public Subject<Unit> inputChanged = new Subject<Unit>();
		public ReactiveProperty<string> inputId = new ReactiveProperty<string>();
		private SceneModel sceneModel;
		//お知らせ
		public ReactiveProperty<bool> Notice = new ReactiveProperty<bool>();
		/// <summary>
		/// A tab to open on the next Bind; null means the default tab.
		/// </summary>
		public System.Nullable<int> SpecifyIndex;

		public void Initialize(SceneModel model)
		{
			sceneModel = model;
		}

		public void Finalize(SceneModel model)
		{
		}

		/// <summary>
		/// Copies the notice flag kept by HomeModel, so the badge matches the home screen before
		/// any friend data loads.
		/// </summary>
		public void Load(SceneModel model)
		{
			var homeModel = model.FindModel<HomeModel>();
			Notice.Value = homeModel.FriendNotice;
		}

		public async Task InitializeAsync(SceneModel model)
		{
            try {
                // When the social status is missing, the friend service is initialized once and
                // the status is read again.
                var status = FriendService.Instance.GetSocialStatus();
                if (null == status) {
                    await FriendService.Instance.InitializeFriend();
                    status = FriendService.Instance.GetSocialStatus();
                }

                myId = (ulong)status.FriendId;
                friendMax = LimitInfoService.Instance.LimitInfo.FriendCountLimit;
            } catch(Exception e) {
                ExceptionHandler.Instance.Handle(e);
            }
        }

		public Task LoadAsync(SceneModel model)
		{
			// モデルのロードに非同期処理は必要ない。
			return Task.CompletedTask;
		}
		/// <summary>
		/// One request fetches every relation, which is then split by status; entries with any
		/// other status are dropped.
		/// </summary>
		public async Task LoadFriendsAsync() {
			var requestList = await FriendService.Instance.GetFriends(FriendRequestStatusType.None);
			var friendList = new List<GeServerAgent.Model.Entity.ViewModel.Friend.FriendEntity>();
			var pendingList = new List<GeServerAgent.Model.Entity.ViewModel.Friend.FriendEntity>();
			var applicationList = new List<GeServerAgent.Model.Entity.ViewModel.Friend.FriendEntity>();
			foreach (var entity in requestList) {
				switch (entity.FriendRequestStatus) {
					case FriendRequestStatusType.Approve:
						friendList.Add(entity);
						break;
					case FriendRequestStatusType.Pending:
						pendingList.Add(entity);
						break;
					case FriendRequestStatusType.Application:
						applicationList.Add(entity);
						break;
				}
			}
			// The lists are replaced rather than changed in place, so earlier references to the
			// old lists no longer follow updates.
			myFriends = friendList;
			pendingFriends = pendingList;
			applicatingFriends = applicationList;

			// Refreshes are invoked after all three lists are set, so each view reads consistent
			// data.
			refreshFriendList?.Invoke();
			refreshFriendCount?.Invoke();
			refreshFriendAppendList?.Invoke();
			refreshFriendApplicationList?.Invoke();
			UpdateNoticeIcon();
		}
		public void RefreshFriendCountForRemove() {
			refreshFriendCount?.Invoke();
		}
		public void RefreshFriendListForApproval() {
			refreshFriendList?.Invoke();
			refreshFriendCount?.Invoke();
		}
		public void RefreshListForApplication() {
			refreshFriendApplicationList?.Invoke();
		}
		/// <summary>
		/// Only Pending and Approve can be marked checked; any other type returns without a server
		/// call.
		/// </summary>
		public async Task CheckFriendAsync(FriendRequestStatusType type) {
			try {
				IEnumerable<GeServerAgent.Model.Entity.ViewModel.Friend.FriendEntity> target;
				switch (type) {
					case FriendRequestStatusType.Pending:
						target = pendingFriends;
						break;
					case FriendRequestStatusType.Approve:
						target = myFriends;
						break;
					default:
						return;
				}
				// The server is updated only if something is unchecked, which avoids a request on
				// every tab change.
				if (FriendService.Instance.IsExistsUncheckedFriend(target, type)) {
					await FriendService.Instance.UpdateFriendCheckedAt(type);
					UpdateNoticeIcon();
				}
			} catch(Exception e) {
				ExceptionHandler.Instance.Handle(e);
			}
		}

		public void UpdateNoticeIcon() {
			var homeModel = this.sceneModel.FindModel<HomeModel>();
			// Writes the same flag to both the home screen and this model so the two badges stay
			// in step.
			homeModel.FriendNotice = Notice.Value = HasUncheckedFriends();
		}

		//新着のフレンドがあるか
		bool HasUncheckedFriends()
		{
			// The badge shows when there are new approved friends or new pending requests.
			return FriendService.Instance.IsExistsUncheckedFriend(myFriends, FriendRequestStatusType.Approve) ||
				FriendService.Instance.IsExistsUncheckedFriend(pendingFriends, FriendRequestStatusType.Pending);
		}
	}
}

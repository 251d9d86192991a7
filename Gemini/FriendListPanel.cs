using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini {
	public class FriendListPanel : FriendComponentBase {
		[SerializeField]
		private FriendIcon BasePrefab;

		protected override FriendTabType tabType {
			get {
				return FriendTabType.List;
			}
		}
		/// <summary>
		/// The refresh callback is stored on the model so a later LoadFriendsAsync or approval
		/// rebuilds this panel.
		/// </summary>
		public override void Initialize( SceneModel model, FriendModel friendModel ) {
			friendModel.refreshFriendList = () => {
				friendListRefresh(model, friendModel);
			};
			friendListRefresh(model, friendModel);
		}
		private void friendListRefresh( SceneModel model, FriendModel friendModel ) {
			// Does nothing until _friendList exists; otherwise it clears all icons, recreates one
			// per friend and sorts again.
			if( null != _friendList ) {
				_friendList.Clear();
				foreach( var friend in friendModel.myFriends ) {
					GenerateFriend( model, friendModel, friend );
				}
				Sort();
			}
		}
		/// <summary>
		/// Reapplies the filter state each time the tab becomes visible again, once the list
		/// exists.
		/// </summary>
		private void OnEnable() {
			if( null != _friendList ) {
				SwitchFilterState();
			}
		}
		private void GenerateFriend( SceneModel model, FriendModel friendModel, GeServerAgent.Model.Entity.ViewModel.Friend.FriendEntity friend ) {
			//---------------------------------------------
			// View生成
			//---------------------------------------------
			var icon = _friendList.AddIcon( friend, tabType, Deployer );

			//---------------------------------------------
			// コールバック
			//---------------------------------------------
			// 詳細画面
			icon.IconButton.OnClick(_=>IconButtonOnClick(friend));
			// フレンド一覧から外す
			icon.CancelButton.OnClick(_ => {
				// 確認モーダルを表示
				model.View.ShowConfirmDialog("確認", friend.Name + "さんをフレンド解除しますか？", async () => {
					try {
						// Local state changes only when the server reports success, so a failed
						// removal keeps the friend on screen and in the count.
						if (await FriendService.Instance.RemoveFriend(friend.FriendId)) {
							friendModel.myFriends.Remove(friend);
							_friendList.Remove(friend.FriendId.ToString());
							_friendList.ScrollToTop();
							// Must run after myFriends.Remove, since the shown count is read from
							// myFriends.Count.
							friendModel.RefreshFriendCountForRemove();
						}
					} catch(Exception e) {
						ExceptionHandler.Instance.Handle(e);
					}
				});
			});
			// Called once per icon added, so a full refresh ends scrolled to the top.
			_friendList.ScrollToTop();
		}
		/// <summary>
		/// Opening this tab marks approved friends as checked, which can clear the notice badge.
		/// </summary>
		public override async Task OnChangeTab(FriendModel friendModel) {
			await base.OnChangeTab(friendModel);
			await friendModel.CheckFriendAsync(FriendRequestStatusType.Approve);
		}
    }
}

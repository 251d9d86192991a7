/*
 * Shows the friend requests that wait for this player's approval, with accept and reject buttons
 * on each icon, built from friendModel.pendingFriends. Initialize stores a refresh delegate on the
 * model so other code can rebuild the list, then rebuilds it once. A rebuild does nothing until
 * OnDeploy in the base class has created _friendList. On success, accept and reject remove the
 * entry from the model and the screen; an accepted friend also moves into myFriends.
 */
using System;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Friend;
using GeServerAgent.Model.Service;

namespace Gemini
{
	/// <summary>
	///     検索からの追加のフレンドリスト
	/// </summary>
	public class FriendAppendPanel : FriendComponentBase
	{
		[SerializeField] protected FriendAppendPrefab BasePrefab;

		/// <summary>
		///     フレンドタブの種類
		/// </summary>
		protected override FriendTabType tabType => FriendTabType.Waiting;

		/// <summary>
		///     初期化
		/// </summary>
		public override async void Initialize(SceneModel model, FriendModel friendModel)
		{
			try
			{
				//検索からのフレンドリストを更新
				friendModel.refreshFriendAppendList = () => friendListRefresh(model, friendModel);

				//検索からのフレンドリストを更新
				friendListRefresh(model, friendModel);
			}
			catch (Exception ex)
			{
				ExceptionHandler.Instance.Handle(ex);
			}
		}
		/// <summary>
		///     フレンドリストを更新する
		/// </summary>
		private void friendListRefresh(SceneModel model, FriendModel friendModel)
		{
			// すでにリストができていたらいったんリセットする
			if(_friendList != null)
            {
				_friendList.Clear();

				foreach (var friend in friendModel.pendingFriends)
				{
					GenerateFriend(model, friendModel, friend);
				}

				Sort();
			}
		}

		private void OnEnable()
		{
			// Makes the filter's visibility match the current icon count when the panel is shown
			// again; before deployment there is no list, so nothing happens.
			if(_friendList != null)
			{
				SwitchFilterState();
			}
		}

			/// <summary>
			///     フレンドを生成して追加する処理
			/// </summary>
		private void GenerateFriend(SceneModel model, FriendModel friendModel, FriendEntity friend)
		{
			FriendIcon friendIcon = _friendList.AddIcon(friend, tabType, Deployer);
			
			friendIcon.IconButton.OnClick(_ =>
			{
				IconButtonOnClick(friend);
			});

			//追加処理
			friendIcon.AppendOfferButton.OnClick(async _ =>
			{
				// Accepting is blocked once the count GetFriends returns for the close status
				// reaches the limit. With a limit of 30 and 30 such friends, the dialog appears
				// and no request is sent.
				int limitFriendCount = LimitInfo.FriendCountLimit;
				if( (await FriendService.Instance.GetFriends(FriendRequestStatusType.close)).Count() >= limitFriendCount)
				{
					model.View.ShowMessageDialog("確認", "フレンド上限を超える承認はできません。");
					return;
				}


				try
				{
					var response = await FriendService.Instance.Accept(friend.FriendId);
					// An empty or null response means the accept succeeded; any other string is
					// treated as the server's message and shown unchanged.
					if(string.IsNullOrEmpty(response))
                    {
						friendModel.pendingFriends.Remove(friend);
						_friendList.Remove(friend.FriendId.ToString());
						_friendList.ScrollToTop();

						// The same entity object moves from pendingFriends to myFriends, with
						// CreatedAt set to the server's current time.
						friend.CreatedAt = TimeService.Instance.NowOnServer;
						friendModel.myFriends.Add(friend);

						friendModel.UpdateNoticeIcon();
						friendModel.RefreshFriendListForApproval();
					}
					else
                    {
						model.View.ShowMessageDialog("確認", response);
					}
				}
				catch (Exception ex)
				{
					ExceptionHandler.Instance.Handle(ex);
				}
			});

			//取消処理
			friendIcon.AppendCancelButton.OnClick(async _ =>
			{
				try
				{
					bool result = await FriendService.Instance.RemoveRequest(friend.FriendId);

					// On false the icon stays in the list and no message is shown.
					if (result == true)
					{
						friendModel.pendingFriends.Remove(friend);
						_friendList.Remove(friend.FriendId.ToString());
						_friendList.ScrollToTop();
					}
				}
				catch (Exception ex)
				{
					ExceptionHandler.Instance.Handle(ex);
				}
			});

			_friendList.ScrollToTop();
		}

		public override async System.Threading.Tasks.Task OnChangeTab(FriendModel friendModel)
		{
			await base.OnChangeTab(friendModel);

			// メニューボタン通知
			await friendModel.CheckFriendAsync(FriendRequestStatusType.ready);
		}
	}
}

/*
 * Shows the friend requests this player has sent, on the Offering tab, built from
 * friendModel.applicatingFriends. Initialize registers a refresh delegate on the model and
 * rebuilds the list once; the rebuild does nothing until the base class has deployed _friendList.
 * Each icon's cancel button asks for confirmation first. The request leaves the model and the list
 * only after the player confirms and RemoveRequest returns true.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model;
using GeServerAgent.Model.Entity.ViewModel.Friend;
using GeServerAgent.Model.Service;

namespace Gemini
{
	/// <summary>
	///     検索からの追加のフレンドリスト
	/// </summary>
	public class FriendApplicationPanel : FriendComponentBase
	{
		[SerializeField] protected FriendIcon BasePrefab;

		/// <summary>
		///     フレンドタブの種類
		/// </summary>
		protected override FriendTabType tabType => FriendTabType.Offering;

		/// <summary>
		///     初期化
		/// </summary>
		public override async void Initialize(SceneModel model, FriendModel friendModel)
		{
			try
			{
				//検索からのフレンドリストを更新
				friendModel.refreshFriendApplicationList = () => friendListRefresh(model, friendModel);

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
			if (_friendList != null)
			{
				_friendList.Clear();

				foreach (var friend in friendModel.applicatingFriends)
				{
					GenerateFriend(model, friendModel, friend);
				}

				Sort();
			}
		}

		private void OnEnable()
		{
			if (_friendList != null)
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

			friendIcon.CancelButton.OnClick(_ =>
			{
				model.View.ShowConfirmDialog("確認", $"{friend.Name}さんのフレンド申請を取消しますか？", async () =>
				{
					try
					{
						// Runs inside the confirm callback, so declining the dialog sends nothing.
						bool result = await FriendService.Instance.RemoveRequest(friend.FriendId);

						if (result == true)
						{
							friendModel.applicatingFriends.Remove(friend);
							_friendList.Remove(friend.FriendId.ToString());
							_friendList.ScrollToTop();
						}
					}
					catch (Exception ex)
					{
						ExceptionHandler.Instance.Handle(ex);
					}
				});

			});

			_friendList.ScrollToTop();
		}
	}
}
